namespace Tools.CQ.LI.Logging
{
    /// <summary>
    /// 日志级别 —— 按严重程度递增，低于最低级别的记录被丢弃
    /// </summary>
    public enum LogLevel
    {
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }
}
