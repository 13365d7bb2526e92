/*
 * Adapts one LogRecord for a key-viewer row, reading each field from the record on every get.
 */
using System;
using Tools.CQ.LI.Controls;
using Tools.CQ.LI.Logging;
using Tools.CQ.LI.Service;

namespace Tools.CQ.LI.ViewModels
{
    /// <summary>
    /// LogKeyViewer 的一行 —— 只读地呈现一条 LogRecord，级别转换为 LogKeyLevel
    /// </summary>
    public class LogEntryViewModel
    {
        private readonly LogRecord _record;

        public LogEntryViewModel(LogRecord record)
        {
            _record = record;
        }

        public DateTime Timestamp => _record.Timestamp;
        public string Key => _record.Key;
        /// <summary>
        /// Convert maps the level by name. The tests show that a name LogKeyLevel lacks falls back
        /// to Debug unless another default is passed.
        /// </summary>
        public LogKeyLevel Level => _record.Level.Convert();
        public string Message => _record.Message;
        public int Repeat => _record.Repeat;
    }
}
