/*
 * A log entry whose key, message, level and exception are fixed at construction. Null key or
 * message becomes an empty string, and LastRepeatTime starts equal to the timestamp. Repeat and
 * LastRepeatTime can be changed only within the assembly, where KeyLogger folds repeated messages
 * into the record.
 */
using System;

namespace Tools.CQ.LI.Logging
{
    /// <summary>
    /// 日志记录
    /// </summary>
    public class LogRecord
    {
        public DateTime Timestamp { get; }
        public string Key { get; }
        public string Message { get; }
        public LogLevel Level { get; }
        public Exception Exception { get; }
        public int Repeat { get; internal set; }
        public DateTime LastRepeatTime { get; internal set; }

        public LogRecord(DateTime timestamp, string key, string message, LogLevel level, Exception exception = null)
        {
            Timestamp = timestamp;
            Key = key ?? string.Empty;
            Message = message ?? string.Empty;
            Level = level;
            Exception = exception;
            LastRepeatTime = timestamp;
        }

        public override string ToString()
        {
            // Repeat counts occurrences beyond the first, so Repeat + 1 is printed: a message
            // logged three times has Repeat 2 and prints [Repeat:3, Last:…]. Only the time of day
            // is printed.
            var repeatPart = Repeat > 0 ? $" [Repeat:{Repeat + 1}, Last:{LastRepeatTime:HH:mm:ss.fff}]" : "";
            return $"{Timestamp:HH:mm:ss.fff}|{Key}|{Level}|{Message}{repeatPart}";
        }
    }
}
