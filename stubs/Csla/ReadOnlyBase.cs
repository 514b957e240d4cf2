// Stands in for CSLA .NET (assembly Csla), which is not served here: written from its callers in this repository.
using System;
using System.Linq.Expressions;

namespace Csla
{
    /// <summary>
    /// A read-only business object: managed properties loaded by its DataPortal_Fetch or Child_Fetch.
    /// </summary>
    [Serializable]
    public abstract class ReadOnlyBase<T> : Core.ManagedObjectBase where T : ReadOnlyBase<T>
    {
        /// <summary>Registers a managed property named by a lambda such as <c>c =&gt; c.Name</c>.</summary>
        protected static PropertyInfo<P> RegisterProperty<P>(Expression<Func<T, object>> property, string friendlyName = null, P defaultValue = default) =>
            RegisterProperty(typeof(T), PropertyName(property), friendlyName, defaultValue);
    }
}
