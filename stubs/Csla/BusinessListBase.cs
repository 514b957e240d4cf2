// Stands in for CSLA .NET (assembly Csla), which is not served here: written from its callers in this repository.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace Csla
{
    /// <summary>
    /// An editable list of child objects. Every item added becomes a child; an item removed that was
    /// already saved is marked deleted and kept in <see cref="DeletedList"/> until the list is saved.
    /// </summary>
    [Serializable]
    public abstract class BusinessListBase<T, C> : Core.ObservableBindingList<C>, Core.ITrackStatus, Core.IEditableCollection
        where T : BusinessListBase<T, C>
        where C : Core.BusinessBase
    {
        private readonly List<C> _deletedList = new List<C>();
        private bool _isChild;

        /// <summary>Raised when an item is added or removed, or an item's property changes.</summary>
        [field: NonSerialized]
        public event EventHandler ChildChanged;

        /// <summary>Removed items waiting to be deleted by the next save.</summary>
        public List<C> DeletedList => _deletedList;

        public bool IsChild => _isChild;

        public bool IsDirty => _deletedList.Count > 0 || this.Any(c => c.IsDirty);

        public bool IsValid => this.All(c => c.IsValid);

        public bool IsBusy => this.Any(c => c.IsBusy);

        public bool IsSavable => IsDirty && IsValid && !IsBusy && !IsChild;

        protected void MarkAsChild() => _isChild = true;

        /// <summary>Creates a child through its Child_Create, adds it and returns it.</summary>
        public C AddNew()
        {
            var child = DataPortal.CreateChild<C>();
            Add(child);
            return child;
        }

        protected override void InsertItem(int index, C item)
        {
            item.MarkAsChild();
            item.PropertyChanged += OnItemChanged;
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            DeleteChild(this[index]);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var item in this) DeleteChild(item);
            base.ClearItems();
        }

        private void DeleteChild(C item)
        {
            item.PropertyChanged -= OnItemChanged;
            item.MarkDeleted();
            if (!item.IsNew) _deletedList.Add(item);
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);
            ChildChanged?.Invoke(this, e);
        }

        private void OnItemChanged(object sender, EventArgs e) => ChildChanged?.Invoke(sender, e);

        // Serialization drops event handlers.
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            foreach (var item in this) item.PropertyChanged += OnItemChanged;
        }

        /// <summary>
        /// Saves the children: deletes the removed ones, then inserts or updates the others; the parameters
        /// go to their Child_XYZ methods. A root list calls this from its DataPortal_Update.
        /// </summary>
        protected virtual void Child_Update(params object[] parameters)
        {
            foreach (var item in _deletedList) DataPortal.UpdateChild(item, parameters);
            _deletedList.Clear();
            foreach (var item in this) DataPortal.UpdateChild(item, parameters);
        }

        /// <summary>Saves the root list through its DataPortal_Update and returns the saved list.</summary>
        public virtual T Save() => CheckSavable() ? DataPortal.Update((T)this) : (T)this;

        /// <inheritdoc cref="Save"/>
        public virtual async Task<T> SaveAsync() => CheckSavable() ? await DataPortal.UpdateAsync((T)this) : (T)this;

        private bool CheckSavable()
        {
            if (IsChild) throw new InvalidOperationException("A child list is saved through its parent.");
            if (!IsValid) throw new InvalidOperationException("The list is not valid and can not be saved.");
            return IsDirty;
        }

        void Core.IEditableCollection.MarkAsChild() => MarkAsChild();

        void Core.IEditableCollection.UpdateChildren(object[] parameters) => Child_Update(parameters);
    }
}

namespace Csla.Core
{
    /// <summary>What the data portal calls on an editable list without knowing its item type.</summary>
    internal interface IEditableCollection : ITrackStatus
    {
        event EventHandler ChildChanged;
        void MarkAsChild();
        void UpdateChildren(object[] parameters);
    }
}
