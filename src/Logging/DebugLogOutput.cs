namespace Tools.CQ.LI.Logging
{
    /// <summary>
    /// 调试窗口输出 —— 每条记录以 System.Diagnostics.Debug.WriteLine 写出
    /// </summary>
    public class DebugLogOutput : ILogOutput
    {
        public void Write(LogRecord record)
        {
            System.Diagnostics.Debug.WriteLine(record.ToString());
        }

        public void Flush()
        {
            // 直接写出，无需 flush
        }

        public void Dispose()
        {
            // 无需释放资源
        }
    }
}
