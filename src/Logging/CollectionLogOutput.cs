using System;
using System.Collections.ObjectModel;
using System.Windows.Threading;

namespace Tools.CQ.LI.Logging
{
    /// <summary>
    /// 可观察集合输出 —— 通过 Dispatcher 把记录追加到集合末尾，超过上限时移除最旧的记录
    /// </summary>
    public class CollectionLogOutput : ILogOutput
    {
        private readonly ObservableCollection<LogRecord> _collection;
        private readonly int _maxEntries;
        /// <summary>
        /// The collection's own thread; records are written from the logger's flushing thread.
        /// </summary>
        private readonly Dispatcher _dispatcher;

        public CollectionLogOutput(ObservableCollection<LogRecord> collection, int maxEntries, Dispatcher dispatcher)
        {
            _collection = collection;
            _maxEntries = maxEntries;
            _dispatcher = dispatcher;
        }

        public void Write(LogRecord record)
        {
            _dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                _collection.Add(record);
                while (_collection.Count > _maxEntries)
                    _collection.RemoveAt(0);
            }));
        }

        public void Flush()
        {
            // 每条记录已交给 Dispatcher，无需 flush
        }

        public void Dispose()
        {
            // 集合属于调用方，不释放
        }
    }
}
