/*
 * A user control that shows an ObservableCollection of LogRecord through LogRecordViewerViewModel
 * and follows the bottom of the grid. Setting LogCollection attaches it to the view model and
 * starts a 200 ms background-priority timer; a null value or unloading stops the timer. Each tick
 * only tracks the scroll position: when the grid is within 2 px of the bottom, it queues
 * ScrollToEnd and polls every 100 ms; otherwise it leaves the view where it is and polls every 300
 * ms.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Tools.CQ.LI.Logging;
using Tools.CQ.LI.ViewModels;

namespace Tools.CQ.LI.Controls
{
    public partial class LogRecordViewer : UserControl
    {
        public static readonly DependencyProperty LogCollectionProperty =
            DependencyProperty.Register(nameof(LogCollection), typeof(ObservableCollection<LogRecord>), typeof(LogRecordViewer),
                new PropertyMetadata(null, OnLogCollectionChanged));

        public ObservableCollection<LogRecord> LogCollection
        {
            get => (ObservableCollection<LogRecord>)GetValue(LogCollectionProperty);
            set => SetValue(LogCollectionProperty, value);
        }

        /// <summary>
        /// Built before InitializeComponent so that XAML bindings find it.
        /// </summary>
        public LogRecordViewerViewModel ViewModel { get; }

        /// <summary>
        /// 自动跟随状态：用户浏览上方后为 false，滚回到底部后恢复 true。
        /// </summary>
        private bool _isAutoFollowing = true;

        private readonly DispatcherTimer _refreshTimer;
        private bool _timerStarted;
        private ScrollViewer? _listScrollViewer;

        // 距离底部 ≤ 2px 视为已到达底部
        private const double AutoFollowThreshold = 2.0;

        public LogRecordViewer()
        {
            ViewModel = new LogRecordViewerViewModel();
            InitializeComponent();
            _refreshTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(200), DispatcherPriority.Background, OnTimerTick, Dispatcher);
            Unloaded += OnUnloaded;
        }

        private static void OnLogCollectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var viewer = (LogRecordViewer)d;
            // Attach runs for each new value, null included; the flag below keeps the timer from
            // being started or stopped twice.
            viewer.ViewModel.Attach(e.NewValue as ObservableCollection<LogRecord>);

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

        // Following is re-evaluated on every tick, so scrolling back to the bottom resumes it at
        // the next tick.
        _isAutoFollowing = isAtBottom;

        if (isAtBottom)
        {
            // Loaded priority makes the scroll run after layout has picked up rows added since the
            // last tick.
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                _listScrollViewer?.ScrollToEnd();
            }), DispatcherPriority.Loaded);
        }

        // Polling is faster at the bottom so new rows are followed promptly; while the user
        // browses, it slows to 300 ms.
        _refreshTimer.Interval = TimeSpan.FromMilliseconds(isAtBottom ? 100 : 300);
    }

        /// <summary>
        /// The ScrollViewer inside the grid's template only exists once the grid is loaded; before
        /// that, IsNearBottom reports true.
        /// </summary>
        private void LogListView_Loaded(object sender, RoutedEventArgs e)
        {
            _listScrollViewer = FindVisualChild<ScrollViewer>(logDataGrid);
        }

        private bool IsNearBottom()
        {
            // No ScrollViewer, or no scrollable height, counts as at the bottom. Example:
            // ScrollableHeight 800 and offset 799 leave 1 ≤ 2, which counts as at the bottom.
            if (_listScrollViewer == null) return true;
            return _listScrollViewer.ScrollableHeight <= 0 ||
                   (_listScrollViewer.ScrollableHeight - _listScrollViewer.VerticalOffset) <= AutoFollowThreshold;
        }

        /// <summary>
        /// Resetting _timerStarted lets a later non-null LogCollection restart the timer.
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
        /// Copies the grid's selection into the view model; any item that is not a
        /// LogRecordViewModel becomes null.
        /// </summary>
        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is DataGrid dataGrid)
                ViewModel.SelectedEntry = dataGrid.SelectedItem as LogRecordViewModel;
        }

        /// <summary>
        /// A depth-first search for the first descendant of type T, not including parent itself.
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
    }
}
