/*
 * A user control that shows a LogKeyCollection through its LogViewerViewModel and keeps following
 * the newest rows. Setting LogCollection attaches the collection to the view model and starts a
 * 200 ms background-priority timer; clearing it or unloading the control stops the timer. Each
 * tick checks whether the grid's ScrollViewer is within 2 px of the bottom. If it is not,
 * following pauses; if it is, pending entries are flushed into the view model, excess entries are
 * trimmed and the view scrolls to the end. The next tick interval depends on whether anything is
 * pending or was flushed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Tools.CQ.LI.Service;
using Tools.CQ.LI.ViewModels;

namespace Tools.CQ.LI.Controls
{
    public partial class LogKeyViewer : UserControl
    {
        public static readonly DependencyProperty LogCollectionProperty =
            DependencyProperty.Register(nameof(LogCollection), typeof(LogKeyCollection), typeof(LogKeyViewer),
                new PropertyMetadata(null, OnLogCollectionChanged));

        public LogKeyCollection LogCollection
        {
            get => (LogKeyCollection)GetValue(LogCollectionProperty);
            set => SetValue(LogCollectionProperty, value);
        }

        /// <summary>
        /// Created before InitializeComponent so that XAML bindings to it find an instance.
        /// </summary>
        public LogViewerViewModel ViewModel { get; }

        /// <summary>
        /// 自动跟随状态：用户浏览上方后为 false，滚回到底部后恢复 true。
        /// </summary>
        private bool _isAutoFollowing = true;

        private readonly DispatcherTimer _refreshTimer;
        private bool _timerStarted;
        private ScrollViewer? _listScrollViewer;

        // 距离底部 ≤ 2px 视为已到达底部
        private const double AutoFollowThreshold = 2.0;

        public LogKeyViewer()
        {
            ViewModel = new LogViewerViewModel();
            InitializeComponent();
            _refreshTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(200), DispatcherPriority.Background, OnTimerTick, Dispatcher);
            Unloaded += OnUnloaded;
        }

        /// <summary>
        /// Attach runs for every new value, null included. _timerStarted keeps Start and Stop from
        /// being issued twice.
        /// </summary>
        private static void OnLogCollectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var viewer = (LogKeyViewer)d;
            viewer.ViewModel.Attach(e.NewValue as LogKeyCollection);

            if (e.NewValue != null && !viewer._timerStarted)
            {
                viewer._refreshTimer.Start();
                viewer._timerStarted = true;
            }
            else if (e.NewValue == null && viewer._timerStarted)
            {
                viewer._refreshTimer.Stop();
                viewer._timerStarted = false;
            }
        }

        private void OnTimerTick(object? sender, System.EventArgs e)
        {
            bool isAtBottom = IsNearBottom();

            if (!isAtBottom)
            {
                // 用户向上滚动 → 标记为浏览模式，暂不自动滚动
                _isAutoFollowing = false;
                // While paused, the timer polls every 100 ms if the view model has pending entries
                // and every 300 ms otherwise.
                _refreshTimer.Interval = TimeSpan.FromMilliseconds(ViewModel.HasPending ? 100 : 300);
                return;
            }

            // 到达底部 → 恢复自动跟随
            bool fromPause = !_isAutoFollowing;
            _isAutoFollowing = true;

            // On the first tick back at the bottom after a pause, FlushPendingBulk is called with
            // 2000. A tick that was already following calls FlushPending with 500.
            var flushed = fromPause
                ? ViewModel.FlushPendingBulk(2000)
                : ViewModel.FlushPending(500);
            ViewModel.TrimExcessEntries();

            // ScrollToEnd is queued at Loaded priority so it runs after the newly added rows are
            // laid out and sees the new extent.
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                _listScrollViewer?.ScrollToEnd();
            }), DispatcherPriority.Loaded);

            // When the flush returns true, the next tick comes after 16 ms, about one frame, so a
            // backlog drains quickly; otherwise it comes after 100 ms.
            _refreshTimer.Interval = flushed ? TimeSpan.FromMilliseconds(16) : TimeSpan.FromMilliseconds(100);
        }

        /// <summary>
        /// Until this handler runs, _listScrollViewer is null and IsNearBottom reports true.
        /// </summary>
        private void LogListView_Loaded(object sender, RoutedEventArgs e)
        {
            _listScrollViewer = FindVisualChild<ScrollViewer>(logDataGrid);
        }

        private bool IsNearBottom()
        {
            // With no ScrollViewer yet, or nothing to scroll, the list counts as at the bottom.
            // Example: ScrollableHeight 500 and offset 498.5 leave 1.5 ≤ 2, which counts as at the
            // bottom; offset 497 leaves 3, which does not.
            if (_listScrollViewer == null) return true;
            return _listScrollViewer.ScrollableHeight <= 0 ||
                   (_listScrollViewer.ScrollableHeight - _listScrollViewer.VerticalOffset) <= AutoFollowThreshold;
        }

        /// <summary>
        /// Clearing _timerStarted here lets a later non-null LogCollection start the timer again.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (_timerStarted)
            {
                _refreshTimer.Stop();
                _timerStarted = false;
            }
        }

        /// <summary>
        /// Mirrors the grid's selection into the view model; any item that is not a
        /// LogEntryViewModel sets null.
        /// </summary>
        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is DataGrid dataGrid)
                ViewModel.SelectedEntry = dataGrid.SelectedItem as LogEntryViewModel;
        }

        /// <summary>
        /// A depth-first search that returns the first descendant of type T; the parent itself is
        /// not tested.
        /// </summary>
        private static T? FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T result) return result;
                var nested = FindVisualChild<T>(child);
                if (nested != null) return nested;
            }
            return null;
        }

        private void ComboBox_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
        }

        /// <summary>
        /// FindKey runs first, and whatever SelectedEntry holds afterwards is scrolled into view in
        /// the grid.
        /// </summary>
        private void ComboBox_DropDownClosed(object sender, System.EventArgs e)
        {
            ViewModel.FindKey();
            if (ViewModel.SelectedEntry != null)
                logDataGrid.ScrollIntoView(ViewModel.SelectedEntry);
        }
    }
}
