using System.Collections.Concurrent;
using Tools.CQ.LI.Logging;

namespace Tools.CQ.LI.Service
{
    /// <summary>
    /// Key 日志源 —— 作为 KeyLogger 的输出（<c>.WriteTo.Custom(collection)</c>）排队记录，由 LogKeyViewer 取走显示
    /// </summary>
    /// <remarks>
    /// Write is called from the logger's flushing thread, often its timer, so records wait in a
    /// thread-safe queue until the view model takes them on the UI thread.
    /// </remarks>
    public class LogKeyCollection : ConcurrentQueue<LogRecord>, ILogOutput
    {
        public void Write(LogRecord record)
        {
            Enqueue(record);
        }

        public void Flush()
        {
            // 记录已在队列中，无需 flush
        }

        public void Dispose()
        {
            // 队列由查看器取空，无需释放
        }
    }
}
