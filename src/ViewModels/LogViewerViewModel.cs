using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Tools.CQ.LI.Service;

namespace Tools.CQ.LI.ViewModels
{
    /// <summary>
    /// LogKeyViewer 的视图模型 —— 从 LogKeyCollection 分批取出记录显示，并按 Key 查找
    /// </summary>
    public class LogViewerViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Same cap as the Collection output's default.
        /// </summary>
        private const int MaxEntries = 10000;

        private LogKeyCollection _source;
        private ObservableCollection<LogEntryViewModel> _entries = new ObservableCollection<LogEntryViewModel>();
        private string _selectedKey;
        private LogEntryViewModel _selectedEntry;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Replaced whole by FlushPendingBulk, so bindings must follow PropertyChanged.
        /// </summary>
        public ObservableCollection<LogEntryViewModel> Entries
        {
            get => _entries;
            private set
            {
                _entries = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Every key taken so far, once each, in the order first seen.
        /// </summary>
        public ObservableCollection<string> Keys { get; } = new ObservableCollection<string>();

        public string SelectedKey
        {
            get => _selectedKey;
            set
            {
                _selectedKey = value;
                OnPropertyChanged();
            }
        }

        public LogEntryViewModel SelectedEntry
        {
            get => _selectedEntry;
            set
            {
                _selectedEntry = value;
                OnPropertyChanged();
            }
        }

        public bool HasPending => _source != null && !_source.IsEmpty;

        /// <summary>
        /// Replaces the source and clears what is shown; null detaches.
        /// </summary>
        public void Attach(LogKeyCollection source)
        {
            _source = source;
            Entries.Clear();
            Keys.Clear();
        }

        /// <summary>
        /// Adds up to max pending records one by one; true when any moved.
        /// </summary>
        public bool FlushPending(int max)
        {
            var taken = TakePending(max);
            foreach (var entry in taken)
                Entries.Add(entry);
            return taken.Count > 0;
        }

        /// <summary>
        /// Moves up to max pending records in one step: Entries becomes a new collection, with a
        /// single PropertyChanged instead of one change per entry.
        /// </summary>
        public bool FlushPendingBulk(int max)
        {
            var taken = TakePending(max);
            if (taken.Count == 0) return false;
            Entries = new ObservableCollection<LogEntryViewModel>(Entries.Concat(taken));
            return true;
        }

        /// <summary>
        /// Removes the oldest entries beyond the cap.
        /// </summary>
        public void TrimExcessEntries()
        {
            while (Entries.Count > MaxEntries)
                Entries.RemoveAt(0);
        }

        /// <summary>
        /// Selects the newest entry of SelectedKey; with no key, or none found, nothing changes.
        /// </summary>
        public void FindKey()
        {
            if (string.IsNullOrEmpty(SelectedKey)) return;
            var found = Entries.LastOrDefault(entry => entry.Key == SelectedKey);
            if (found != null)
                SelectedEntry = found;
        }

        private List<LogEntryViewModel> TakePending(int max)
        {
            var taken = new List<LogEntryViewModel>();
            while (_source != null && taken.Count < max && _source.TryDequeue(out var record))
            {
                if (!Keys.Contains(record.Key))
                    Keys.Add(record.Key);
                taken.Add(new LogEntryViewModel(record));
            }
            return taken;
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
