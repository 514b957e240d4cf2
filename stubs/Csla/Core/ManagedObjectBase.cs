// Stands in for CSLA .NET (assembly Csla), which is not served here: written from its callers in this repository.
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Csla.Core
{
    /// <summary>
    /// The common base of business objects, read-only objects and commands: managed properties kept in a
    /// <see cref="FieldDataManager"/>, and property change notification.
    /// </summary>
    [Serializable]
    public abstract class ManagedObjectBase : INotifyPropertyChanged
    {
        private FieldDataManager _fieldManager;

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected FieldDataManager FieldManager => (_fieldManager ??= new FieldDataManager()).For(this);

        /// <summary>Registers a managed property by name.</summary>
        protected static PropertyInfo<P> RegisterProperty<P>(string name, string friendlyName = null, P defaultValue = default) =>
            new PropertyInfo<P>(name, friendlyName, defaultValue);

        /// <summary>Registers a managed property of the owner type, so that it is listed by <see cref="PropertyInfoManager"/>.</summary>
        private protected static PropertyInfo<P> RegisterProperty<P>(Type owner, string name, string friendlyName, P defaultValue) =>
            PropertyInfoManager.Register(owner, new PropertyInfo<P>(name, friendlyName, defaultValue));

        private protected static string PropertyName(LambdaExpression property) =>
            ((MemberExpression)(property.Body is UnaryExpression convert ? convert.Operand : property.Body)).Member.Name;

        protected P GetProperty<P>(PropertyInfo<P> property) => FieldManager.Read(property);

        protected P ReadProperty<P>(PropertyInfo<P> property) => FieldManager.Read(property);

        protected internal object ReadProperty(IPropertyInfo property) => FieldManager.Read(property);

        /// <summary>Sets a property value of any type without marking the object dirty or checking rules.</summary>
        protected void LoadProperty(IPropertyInfo property, object value) => ((IFieldLoader)property).Load(FieldManager, value);

        /// <summary>Sets a property value without marking the object dirty or checking rules.</summary>
        protected void LoadProperty<P>(PropertyInfo<P> property, P value) => FieldManager.Load(property, value);

        protected virtual void OnPropertyChanged(string propertyName) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
