// Stands in for Telerik's DataItemCollection (Telerik.Windows.Data): the items a grid shows after sorting and
// filtering, read through the grid's items view.
using System.Collections;
using System.Collections.Specialized;

namespace Telerik.Windows.Data
{
    public class DataItemCollection : IEnumerable, INotifyCollectionChanged
    {
        private readonly IList _view;

        public DataItemCollection(IList view)
        {
            _view = view;
            // The grid's handlers are told of a change by this collection, their sender.
            ((INotifyCollectionChanged)view).CollectionChanged += (sender, args) => CollectionChanged?.Invoke(this, args);
        }

        /// <summary>
        /// The number of items shown.
        /// </summary>
        public int Count => _view.Count;

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public IEnumerator GetEnumerator()
        {
            return _view.GetEnumerator();
        }
    }
}
