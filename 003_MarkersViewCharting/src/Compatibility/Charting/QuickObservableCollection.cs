/*
 * Bulk edits write straight to the inner Items list, so no per-item notification is raised; each
 * bulk edit then announces itself with one Reset through RaiseReset. Both notification overrides
 * check isSuspended. While suspended, property changes are dropped and collection changes only set
 * changedWhileSuspended, which clearing IsSuspended turns into one Reset. Subclasses that edit
 * Items themselves call CheckReentrancy before and RaiseReset after.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Markers.Compatibility.Charting
{
    /// <summary>
    /// ObservableCollection that changes many items with a single Reset notification. While
    /// IsSuspended is set it raises no events; resuming raises one Reset if anything changed meanwhile.
    /// </summary>
    public class QuickObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Only the collection-changed override sets this flag; only the IsSuspended setter reads
        /// and clears it.
        /// </summary>
        private bool isSuspended;
        private bool changedWhileSuspended;

        public QuickObservableCollection()
        {
        }

        public QuickObservableCollection(IEnumerable<T> collection) : base(collection)
        {
        }

        public bool IsSuspended
        {
            get { return isSuspended; }
            set
            {
                isSuspended = value;
                // Setting true again, or false with nothing changed meanwhile, raises nothing.
                if (!value && changedWhileSuspended)
                {
                    changedWhileSuspended = false;
                    RaiseReset();
                }
            }
        }

        public void AddRange(IEnumerable<T> items)
        {
            CheckReentrancy();
            // The input is copied first, so passing this collection itself, or a query over it, is
            // not enumerated while the list grows.
            foreach (T item in new List<T>(items))
                Items.Add(item);
            RaiseReset();
        }

        public void RemoveRange(IEnumerable<T> items)
        {
            CheckReentrancy();
            // Each entry removes at most its first equal item; entries not present are skipped
            // silently.
            foreach (T item in new List<T>(items))
                Items.Remove(item);
            RaiseReset();
        }

        /// <summary>
        /// Replaces the whole content with the given items.
        /// </summary>
        public void ResetRange(IEnumerable<T> items)
        {
            CheckReentrancy();
            // The copy is taken before Clear, so the items may come from this collection itself.
            var list = new List<T>(items);
            Items.Clear();
            foreach (T item in list)
                Items.Add(item);
            RaiseReset();
        }

        protected void RaiseReset()
        {
            // Count and the indexer are announced the way ObservableCollection does it, because
            // writing to Items skips those notifications.
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (isSuspended)
                changedWhileSuspended = true;
            else
                base.OnCollectionChanged(e);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (!isSuspended)
                base.OnPropertyChanged(e);
        }
    }
}
