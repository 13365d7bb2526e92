/*
 * Checks the viewer models against real pipelines. It covers the key viewer draining a
 * LogKeyCollection in batches or in one bulk replacement, with its key list, lookup and trimming.
 * It also covers the record viewer following a capped Collection output that posts to a
 * dispatcher, and the name-based level conversion. A dispatcher loop on a background thread stands
 * in for the UI thread, and reads of the observed collection go through it so they run after the
 * posted adds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Tools.CQ.LI.Controls;
using Tools.CQ.LI.Logging;
using Tools.CQ.LI.Service;
using Tools.CQ.LI.ViewModels;
using Xunit;

namespace Tools.CQ.LI.Tests
{
    public class ViewModelTests
    {
        [Fact]
        public void LogViewerTakesKeyLogInBatchesAndFindsNewestOfKey()
        {
            var source = new LogKeyCollection();
            // Disposing the logger before attaching means all four records are already queued.
            using (var logger = new LogPipeline().WriteTo.Custom(source).Build())
            {
                logger.Log("Net", "up", LogLevel.Warn);
                logger.Log("Disk", "full", LogLevel.Fatal);
                logger.Log("Net", "down", LogLevel.Error);
                logger.Log("", "keyless");
            }
            var viewModel = new LogViewerViewModel();
            viewModel.Attach(source);

            // A batch of at most 2 leaves "down" and "keyless" pending, which HasPending reports.
            Assert.True(viewModel.FlushPending(2));
            Assert.Equal(new[] { "up", "full" }, viewModel.Entries.Select(entry => entry.Message));
            Assert.True(viewModel.HasPending);
            // The second batch takes the last two, and the third finds the queue empty.
            Assert.True(viewModel.FlushPending(10));
            Assert.False(viewModel.FlushPending(10));
            Assert.False(viewModel.HasPending);
            // Each key appears once in first-seen order, including the empty key.
            Assert.Equal(new[] { "Net", "Disk", "" }, viewModel.Keys);
            Assert.Equal(LogKeyLevel.Warn, viewModel.Entries[0].Level);

            viewModel.SelectedKey = "Net";
            viewModel.FindKey();
            // Entries[2] is "down", the later of the two Net entries, so FindKey picks the newest.
            Assert.Same(viewModel.Entries[2], viewModel.SelectedEntry);
            viewModel.SelectedKey = "";
            // An empty key and an unknown key both leave the earlier selection in place.
            viewModel.FindKey();
            viewModel.SelectedKey = "Lost";
            viewModel.FindKey();
            Assert.Same(viewModel.Entries[2], viewModel.SelectedEntry);

            viewModel.Attach(null);
            Assert.Empty(viewModel.Entries);
            Assert.False(viewModel.HasPending);
        }

        [Fact]
        public void LogViewerBulkFlushReplacesEntriesOnceAndTrimsToCap()
        {
            var source = new LogKeyCollection();
            using (var logger = new LogPipeline().WriteTo.Custom(source).Build())
            {
                // 10005 is five more than the viewer's cap of 10000.
                for (var i = 0; i < 10005; i++)
                    logger.Log("Bulk", "m" + i);
            }
            var viewModel = new LogViewerViewModel();
            viewModel.Attach(source);
            // A small batch goes first, so the bulk step must keep existing entries ahead of the
            // new ones.
            viewModel.FlushPending(5);
            var before = viewModel.Entries;
            var changes = new List<string>();
            viewModel.PropertyChanged += (sender, e) => changes.Add(e.PropertyName);

            // One PropertyChanged for Entries fires, and the old collection still has its 5 items,
            // so Entries was replaced and not changed in place.
            Assert.True(viewModel.FlushPendingBulk(20000));
            Assert.Equal(new[] { nameof(LogViewerViewModel.Entries) }, changes);
            Assert.Equal(5, before.Count);
            Assert.Equal(10005, viewModel.Entries.Count);
            Assert.False(viewModel.FlushPendingBulk(10));

            // Trimming drops the five oldest, m0 to m4, so m5 comes first.
            viewModel.TrimExcessEntries();
            Assert.Equal(10000, viewModel.Entries.Count);
            Assert.Equal("m5", viewModel.Entries[0].Message);
        }

        [Fact]
        public void RecordViewerFollowsCappedCollectionOutputUntilDetached()
        {
            var dispatcher = StartDispatcher();
            var records = new ObservableCollection<LogRecord>();
            var viewModel = new LogRecordViewerViewModel();
            viewModel.Attach(records);
            // With a cap of 2, "one" is removed when "three" arrives.
            using (var logger = new LogPipeline().WriteTo.Collection(records, dispatcher, 2).Build())
            {
                logger.Log("A", "one");
                logger.Log("B", "two", LogLevel.Error);
                logger.Log("A", "three");
            }

            // The read runs on the dispatcher after the adds the output posted, so the source and
            // the mirror both hold "two" and "three".
            var shown = OnDispatcher(dispatcher, () => records.Select(record => record.Message)
                .Concat(viewModel.Entries.Select(entry => entry.Message)).ToArray());
            Assert.Equal(new[] { "two", "three", "two", "three" }, shown);
            Assert.Equal(LogLevel.Error, viewModel.Entries[0].Level);

            // Once detached, a change made on the dispatcher thread no longer reaches Entries.
            viewModel.Attach(null);
            Assert.Equal(0, OnDispatcher(dispatcher, () =>
            {
                records.Add(new LogRecord(DateTime.Now, "C", "late", LogLevel.Info));
                return viewModel.Entries.Count;
            }));
            // Reattaching rebuilds from the collection as it now stands: "two", "three" and
            // "late".
            viewModel.Attach(records);
            Assert.Equal(3, viewModel.Entries.Count);
            Assert.Equal(0, OnDispatcher(dispatcher, () =>
            {
                // Clear raises a Reset, which is neither a single add nor a single remove, so the
                // mirror rebuilds to empty.
                records.Clear();
                return viewModel.Entries.Count;
            }));
        }

        [Fact]
        public void LogKeyLevelConverterFallsBackToDefaultForUnknownNames()
        {
            // Monday is not a LogKeyLevel name, so the default Debug is used, or the fallback when
            // one is passed.
            Assert.Equal(LogKeyLevel.Debug, DayOfWeek.Monday.Convert());
            Assert.Equal(LogKeyLevel.Error, DayOfWeek.Monday.Convert(LogKeyLevel.Error));
        }

        /// <summary>
        /// A background thread running a Dispatcher loop, standing in for the UI thread.
        /// </summary>
        private static Dispatcher StartDispatcher()
        {
            Dispatcher dispatcher = null;
            using (var ready = new ManualResetEventSlim())
            {
                // The thread is a background thread, so its never-ending loop does not keep the
                // test process alive.
                new Thread(() =>
                {
                    dispatcher = Dispatcher.CurrentDispatcher;
                    ready.Set();
                    Dispatcher.Run();
                }) { IsBackground = true }.Start();
                // Waiting for the signal ensures the dispatcher is set before it is returned.
                ready.Wait();
            }
            return dispatcher;
        }

        /// <summary>
        /// Runs work on the dispatcher after what was queued before it, and waits for its result.
        /// </summary>
        private static T OnDispatcher<T>(Dispatcher dispatcher, Func<T> work)
        {
            var result = default(T);
            using (var done = new ManualResetEventSlim())
            {
                // This is the same priority the Collection output posts at, so the work runs after
                // records queued earlier.
                dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    result = work();
                    done.Set();
                }));
                // The 5-second limit fails the test instead of hanging if the dispatcher never
                // runs the work.
                Assert.True(done.Wait(5000));
            }
            return result;
        }
    }
}
