using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Tools.CQ.LI.Logging;

namespace Tools.CQ.LI.ViewModels
{
    /// <summary>
    /// LogRecordViewer 的视图模型 —— Entries 跟随所附加的 ObservableCollection&lt;LogRecord&gt;
    /// </summary>
    public class LogRecordViewerViewModel
    {
        /// <summary>
        /// The attached collection; its changes are followed on the thread that makes them.
        /// </summary>
        private ObservableCollection<LogRecord> _source;

        public ObservableCollection<LogRecordViewModel> Entries { get; } = new ObservableCollection<LogRecordViewModel>();

        public LogRecordViewModel SelectedEntry { get; set; }

        /// <summary>
        /// Stops following the previous collection and shows the new one; null clears the view.
        /// </summary>
        public void Attach(ObservableCollection<LogRecord> source)
        {
            if (_source != null)
                _source.CollectionChanged -= OnSourceChanged;
            _source = source;
            if (_source != null)
                _source.CollectionChanged += OnSourceChanged;
            Rebuild();
        }

        /// <summary>
        /// A single add or remove is mirrored at the same index; any other change rebuilds.
        /// </summary>
        private void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems.Count == 1)
                Entries.Insert(e.NewStartingIndex, new LogRecordViewModel((LogRecord)e.NewItems[0]));
            else if (e.Action == NotifyCollectionChangedAction.Remove && e.OldItems.Count == 1)
                Entries.RemoveAt(e.OldStartingIndex);
            else
                Rebuild();
        }

        private void Rebuild()
        {
            Entries.Clear();
            if (_source == null) return;
            foreach (var record in _source)
                Entries.Add(new LogRecordViewModel(record));
        }
    }
}
