/*
 * Buffers log records and writes them in batches to a single ILogOutput. Log drops levels below
 * the minimum and folds a message equal to the one pending for the same key into that record's
 * Repeat count; anything else is queued. When the queued count reaches the flush count, or the
 * timer fires every flush interval, FlushBuffer drains the queue and clears the pending map under
 * one lock, then writes outside it. Dispose stops the timer, flushes once more and disposes the
 * output.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Tools.CQ.LI.Logging
{
    /// <summary>
    /// Key 日志器
    /// </summary>
    /// <remarks>
    /// 通过 <see cref="LogPipeline"/> 构建，构造时注入 <see cref="ILogOutput"/> 实现输出解耦。
    /// </remarks>
    public class KeyLogger : IDisposable
    {
        private readonly ILogOutput _output;
        private readonly ConcurrentQueue<LogRecord> _buffer = new ConcurrentQueue<LogRecord>();
        /// <summary>
        /// Holds the latest record per key since the last flush, so only consecutive equal messages
        /// fold together: A, A, A for one key gives one record with Repeat 2, while A, B, A gives
        /// three records.
        /// </summary>
        private readonly Dictionary<string, LogRecord> _pending = new Dictionary<string, LogRecord>();
        private readonly object _pendingLock = new object();
        /// <summary>
        /// Lets one flush at a time drain and write, so two flushes never append to the same file
        /// at once and batches reach the outputs in order.
        /// </summary>
        private readonly object _flushLock = new object();
        private readonly LogLevel _minLevel;
        private readonly int _flushIntervalMs;
        private readonly int _flushCount;
        private readonly Timer _timer;
        /// <summary>
        /// Counts records queued since the last flush, not folded repeats; it is changed with
        /// Interlocked because Log and the flush run on different threads.
        /// </summary>
        private int _bufferedCount;
        private bool _disposed;

        internal KeyLogger(ILogOutput output, LogLevel minLevel, int flushIntervalMs, int flushCount)
        {
            _output = output;
            _minLevel = minLevel;
            _flushIntervalMs = flushIntervalMs;
            _flushCount = flushCount;
            // The first tick comes one interval after construction, and later ticks repeat at the
            // same interval.
            _timer = new Timer(_ => OnTimerFlush(), null, flushIntervalMs, flushIntervalMs);
        }

        public void Log(string key, string message, LogLevel level = LogLevel.Info, Exception exception = null)
        {
            if (_disposed) return;
            // The comparison relies on LogLevel's numeric order.
            if (level < _minLevel) return;

            var timestamp = DateTime.Now;
            // The lookup, map update and enqueue share a lock with the drain in FlushBuffer, so a
            // repeat is never folded into a record that a flush has already taken.
            lock (_pendingLock)
            {
                if (_pending.TryGetValue(key, out var existing) && existing.Message == message)
                {
                    existing.Repeat++;
                    existing.LastRepeatTime = timestamp;
                    return;
                }

                var record = new LogRecord(timestamp, key, message, level, exception);
                _pending[key] = record;
                _buffer.Enqueue(record);
            }

            // Example: with a flush count of 100, the call that queues the 100th new record since
            // the last flush writes the batch on the calling thread.
            if (Interlocked.Increment(ref _bufferedCount) >= _flushCount)
                Flush();
        }

        public void Flush()
        {
            if (_disposed) return;
            FlushBuffer();
        }

        /// <summary>
        /// Hands the buffered records to the outputs; Dispose calls it directly, once _disposed
        /// is set.
        /// </summary>
        private void FlushBuffer()
        {
            lock (_flushLock)
            {
                List<LogRecord> batch;
                lock (_pendingLock)
                {
                    batch = new List<LogRecord>();
                    while (_buffer.TryDequeue(out var record))
                        batch.Add(record);
                    _pending.Clear();
                    // The count is reset inside the same lock as the drain, so records queued
                    // after it are counted toward the next batch.
                    Interlocked.Exchange(ref _bufferedCount, 0);
                }

                if (batch.Count == 0) return;

                // Writes happen outside the pending lock so slow outputs do not block logging
                // threads; a failing record is reported and the rest go on.
                foreach (var record in batch)
                {
                    try
                    {
                        _output.Write(record);
                    }
                    catch (Exception ex)
                    {
                        SelfLog.Write($"[KeyLogger] 写入输出失败 Key={record.Key}", ex);
                    }
                }

                try
                {
                    _output.Flush();
                }
                catch (Exception ex)
                {
                    SelfLog.Write($"[KeyLogger] Flush 输出失败", ex);
                }
            }
        }

        /// <summary>
        /// This runs on a thread-pool thread; catching here keeps an exception from leaving the
        /// timer callback.
        /// </summary>
        private void OnTimerFlush()
        {
            try { Flush(); }
            catch (Exception ex) { SelfLog.Write("[KeyLogger] 定时 Flush 异常", ex); }
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;

            // Stops further ticks before the final flush; a tick already running finds _disposed
            // set and returns.
            _timer.Change(Timeout.Infinite, Timeout.Infinite);
            try
            {
                FlushBuffer();
            }
            catch (Exception ex)
            {
                SelfLog.Write("[KeyLogger] Dispose 时 Flush 异常", ex);
            }

            _timer.Dispose();

            // The output is disposed last, after the final batch has been written to it.
            try { _output.Dispose(); }
            catch (Exception ex) { SelfLog.Write("[KeyLogger] Dispose 输出时异常", ex); }
        }
    }
}
