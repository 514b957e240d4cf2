// Stands in for Telerik's RadObservableCollection<T> (Telerik.Windows.Data): an observable collection whose
// notifications can be suspended, so a range of changes is announced once as a reset.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Telerik.Windows.Data
{
    public class RadObservableCollection<T> : ObservableCollection<T>
    {
        private bool _notificationsSuspended;
        private bool _changedWhileSuspended;

        /// <summary>
        /// Adds the items, announced as one reset.
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            bool wasSuspended = _notificationsSuspended;
            SuspendNotifications();
            foreach (T item in items)
            {
                Add(item);
            }

            if (!wasSuspended)
            {
                ResumeNotifications();
            }
        }

        /// <summary>
        /// Removes the items, announced as one reset.
        /// </summary>
        public void RemoveRange(IEnumerable<T> items)
        {
            bool wasSuspended = _notificationsSuspended;
            SuspendNotifications();
            foreach (T item in items)
            {
                Remove(item);
            }

            if (!wasSuspended)
            {
                ResumeNotifications();
            }
        }

        /// <summary>
        /// Holds back change notifications until ResumeNotifications.
        /// </summary>
        public void SuspendNotifications()
        {
            _notificationsSuspended = true;
        }

        /// <summary>
        /// Announces the changes made while suspended as one reset.
        /// </summary>
        public void ResumeNotifications()
        {
            _notificationsSuspended = false;
            if (_changedWhileSuspended)
            {
                _changedWhileSuspended = false;
                Reset();
            }
        }

        /// <summary>
        /// Announces that the whole collection changed.
        /// </summary>
        public void Reset()
        {
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (_notificationsSuspended)
            {
                _changedWhileSuspended = true;
                return;
            }

            base.OnCollectionChanged(e);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (!_notificationsSuspended)
            {
                base.OnPropertyChanged(e);
            }
        }
    }
}
