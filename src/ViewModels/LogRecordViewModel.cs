/*
 * Adapts one LogRecord for a record-viewer row, passing its fields through unchanged.
 */
using System;
using Tools.CQ.LI.Logging;

namespace Tools.CQ.LI.ViewModels
{
    /// <summary>
    /// LogRecordViewer 的一行 —— 只读地呈现一条 LogRecord，列由这些属性生成
    /// </summary>
    public class LogRecordViewModel
    {
        private readonly LogRecord _record;

        public LogRecordViewModel(LogRecord record)
        {
            _record = record;
        }

        /// <summary>
        /// Each property reads the held record on every get, so a row shows the record's current
        /// values.
        /// </summary>
        public DateTime Timestamp => _record.Timestamp;
        public string Key => _record.Key;
        public LogLevel Level => _record.Level;
        public string Message => _record.Message;
        public int Repeat => _record.Repeat;
    }
}
