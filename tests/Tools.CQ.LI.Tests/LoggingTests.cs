/*
 * Drives the logging pipeline through its builder and checks level filtering, merging of identical
 * messages, per-key daily files, flushing by count and by timer, the Debug output, and a throwing
 * custom output. Each case builds a pipeline, logs, disposes it and then inspects what reached the
 * outputs, so the assertions rely on Dispose writing out everything still held.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Tools.CQ.LI.Logging;
using Tools.CQ.LI.Service;
using Xunit;

namespace Tools.CQ.LI.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void FileOutputWritesFilteredMergedRecordsPerKeyPerDayOnDispose()
        {
            // A fresh folder under the temp path keeps runs from appending to each other's files.
            var root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // A 60-second interval keeps the timer out of the way, so what is written comes from
            // Dispose.
            var logger = new LogPipeline().WriteTo.File(root).SetMinimumLevel(LogLevel.Info).SetFlushInterval(60000).Build();
            // Debug is below the Info minimum, so this never reaches Net.log.
            logger.Log("Net", "dropped", LogLevel.Debug);
            // No level is given here, and the expected "Info" in the file shows the level used by
            // default.
            logger.Log("Net", "up");
            logger.Log("Net", "up");
            logger.Log("Disk", "full", LogLevel.Error);
            logger.Dispose();

            // The day folder is three nested levels, year, month and day, as in the yyyy/MM/dd
            // layout.
            var day = Path.Combine(root, DateTime.Now.ToString("yyyy"), DateTime.Now.ToString("MM"), DateTime.Now.ToString("dd"));
            var net = File.ReadAllLines(Path.Combine(day, "Net.log"));
            // The two identical "up" calls come out as a single line with a Repeat count and the
            // time of the last call.
            Assert.Matches(@"^\d\d:\d\d:\d\d\.\d{3}\|Net\|Info\|up \[Repeat:2, Last:\d\d:\d\d:\d\d\.\d{3}\]$", Assert.Single(net));
            Assert.EndsWith("|Disk|Error|full", Assert.Single(File.ReadAllLines(Path.Combine(day, "Disk.log"))));

            // Flushes on several logging threads at once append to the same key's file.
            var busy = new LogPipeline().WriteTo.File(root).SetFlushCount(1).Build();
            // 8 threads of 200 distinct messages each, with a flush count of 1, make concurrent
            // flushes to one Busy.log. 8 × 200 = 1600 lines means no line was lost or merged.
            var threads = Enumerable.Range(0, 8).Select(t => new Thread(() =>
            {
                for (int i = 0; i < 200; i++)
                {
                    busy.Log("Busy", $"{t}-{i}");
                }
            })).ToList();
            threads.ForEach(thread => thread.Start());
            threads.ForEach(thread => thread.Join());
            busy.Dispose();
            Assert.Equal(1600, File.ReadAllLines(Path.Combine(day, "Busy.log")).Length);
        }

        [Fact]
        public void FlushesOnCountOfNewRecordsAndOnInterval()
        {
            var counted = new LogKeyCollection();
            using (var logger = new LogPipeline().WriteTo.Custom(counted).SetFlushCount(3).SetFlushInterval(60000).Build())
            {
                logger.Log("A", "one");
                // Three calls but only two distinct records, so the flush count of 3 is not yet
                // reached.
                logger.Log("A", "one");
                logger.Log("B", "two");
                Assert.True(counted.IsEmpty);
                // The third distinct record reaches the count, and the held records go out in
                // logging order.
                logger.Log("A", "three");
                Assert.Equal(new[] { "one", "two", "three" }, counted.Select(record => record.Message));
                Assert.Equal(1, counted.First().Repeat);
            }

            var timed = new LogKeyCollection();
            using (var logger = new LogPipeline().WriteTo.Custom(timed).SetFlushInterval(100).Build())
            {
                logger.Log("A", "timed");
                // Only the 100 ms timer can flush while the logger is still open, so the record
                // must appear within 5 seconds.
                Assert.True(SpinWait.SpinUntil(() => !timed.IsEmpty, 5000));
            }
        }

        [Fact]
        public void DebugOutputReachesTraceListeners()
        {
            var writer = new StringWriter();
            var listener = new TextWriterTraceListener(writer);
            // Debug.WriteLine goes to the same Trace.Listeners collection. The finally block
            // removes the listener so later tests are unaffected.
            Trace.Listeners.Add(listener);
            try
            {
                using (var logger = new LogPipeline().WriteTo.Debug().Build())
                {
                    logger.Log("Dbg", "hello", LogLevel.Warn);
                }
                listener.Flush();
                Assert.Contains("|Dbg|Warn|hello", writer.ToString());
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
        }

        [Fact]
        public void FailingCustomOutputGoesToSelfLogAndLaterRecordsGoOn()
        {
            var marker = Guid.NewGuid().ToString("N");
            var collection = new LogKeyCollection();
            // The throwing output is registered second, after the collection.
            using (var logger = new LogPipeline().WriteTo.Custom(collection).WriteTo.Custom(new ThrowingOutput(marker)).Build())
            {
                logger.Log("A", "first");
                logger.Log("B", "second");
            }

            // Both records still reach the collection, so the throwing output neither stops a
            // flush nor blocks later records.
            Assert.Equal(new[] { "first", "second" }, collection.Select(record => record.Message));
            // The marker is unique per run, so finding it proves this run's exception text went to
            // the dated file under Log in the working directory.
            var selfLog = Path.Combine(Environment.CurrentDirectory, "Log", $"{DateTime.Now:yyyy-MM-dd}.log");
            Assert.Contains(marker, File.ReadAllText(selfLog));
        }

        private sealed class ThrowingOutput : ILogOutput
        {
            private readonly string _message;

            public ThrowingOutput(string message)
            {
                _message = message;
            }

            /// <summary>
            /// Throws on every record, with the marker as the exception message.
            /// </summary>
            public void Write(LogRecord record) => throw new InvalidOperationException(_message);

            public void Flush()
            {
            }

            public void Dispose()
            {
            }
        }
    }
}
