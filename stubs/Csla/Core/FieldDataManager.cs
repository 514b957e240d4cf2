// Stands in for CSLA .NET (assembly Csla), which is not served here: written from its callers in this repository.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Csla.Core
{
    /// <summary>
    /// The value of one managed property.
    /// </summary>
    public interface IFieldData
    {
        string Name { get; }
        object Value { get; }
    }

    /// <summary>
    /// Holds a managed property's value in a typed field, so that it survives NetDataContractSerializer
    /// under Mono (a primitive boxed in an <c>object</c> member does not).
    /// </summary>
    [Serializable]
    public class FieldData<T> : IFieldData
    {
        public FieldData(string name, T value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public T Value { get; set; }

        object IFieldData.Value => Value;
    }

    /// <summary>
    /// The state (and status) of an object that can hold unsaved changes.
    /// </summary>
    public interface ITrackStatus
    {
        bool IsValid { get; }
        bool IsDirty { get; }
        bool IsBusy { get; }
    }

    /// <summary>
    /// Stores the managed property values of one object and reaches its child objects, whose changes
    /// it tells to its owner when that is a business object.
    /// </summary>
    [Serializable]
    public class FieldDataManager
    {
        private readonly List<IFieldData> _fields = new List<IFieldData>();
        [NonSerialized] private BusinessBase _owner;

        // The owner reaches every child through its FieldManager, which hands itself in here.
        internal FieldDataManager For(ManagedObjectBase owner)
        {
            _owner = owner as BusinessBase;
            return this;
        }

        /// <summary>Whether the property was ever loaded or set (used for lazy loading).</summary>
        public bool FieldExists(IPropertyInfo property) => Find(property.Name) != null;

        /// <summary>
        /// Saves every editable child (object or list) held in a managed property, passing the parameters
        /// to its Child_Insert, Child_Update or Child_DeleteSelf method.
        /// </summary>
        public void UpdateChildren(params object[] parameters)
        {
            foreach (var child in Children.ToList())
                DataPortal.UpdateChild(child, parameters);
        }

        internal IEnumerable<ITrackStatus> Children => _fields.Select(f => f.Value).OfType<ITrackStatus>();

        internal P Read<P>(PropertyInfo<P> property) =>
            Find(property.Name) is FieldData<P> field ? field.Value : property.DefaultValue;

        internal object Read(IPropertyInfo property) => Find(property.Name) is { } field ? field.Value : property.DefaultValue;

        internal void Load<P>(PropertyInfo<P> property, P value)
        {
            if (Find(property.Name) is FieldData<P> field)
            {
                Hook(field.Value, false);
                field.Value = value;
            }
            else
                _fields.Add(new FieldData<P>(property.Name, value));
            Hook(value, true);
        }

        /// <summary>Listens to a child object's PropertyChanged or a child list's ChildChanged (or stops listening).</summary>
        private void Hook(object value, bool on)
        {
            switch (value)
            {
                case BusinessBase child:
                    child.PropertyChanged -= OnChildChanged;
                    if (on) child.PropertyChanged += OnChildChanged;
                    break;
                case IEditableCollection list:
                    list.ChildChanged -= OnChildChanged;
                    if (on) list.ChildChanged += OnChildChanged;
                    break;
            }
        }

        private void OnChildChanged(object sender, EventArgs e) => _owner?.OnChildChanged();

        // Serialization drops event handlers.
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context) => _fields.ForEach(f => Hook(f.Value, true));

        private IFieldData Find(string name) => _fields.Find(f => f.Name == name);
    }
}
