using System;

namespace Tools.CQ.LI.Logging
{
    /// <summary>
    /// 日志输出目标 —— KeyLogger 刷新时逐条 Write，随后 Flush；随 KeyLogger 一起 Dispose
    /// </summary>
    public interface ILogOutput : IDisposable
    {
        void Write(LogRecord record);

        void Flush();
    }
}
