// Stands in for CSLA .NET (assembly Csla), which is not served here: written from its callers in this repository.
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Csla
{
    /// <summary>
    /// An editable business object (root or child) with managed properties, rules and the data portal's
    /// DataPortal_Create/Fetch/Insert/Update/DeleteSelf or Child_Create/Fetch/Insert/Update/DeleteSelf methods.
    /// </summary>
    [Serializable]
    public abstract class BusinessBase<T> : Core.BusinessBase where T : BusinessBase<T>
    {
        /// <summary>Registers a managed property named by a lambda such as <c>c =&gt; c.Name</c>.</summary>
        protected static PropertyInfo<P> RegisterProperty<P>(Expression<Func<T, object>> property, string friendlyName = null, P defaultValue = default) =>
            RegisterProperty(typeof(T), PropertyName(property), friendlyName, defaultValue);

        /// <summary>Inserts, updates or deletes the object as its state says and returns the saved object.</summary>
        public virtual T Save() => CheckSavable() ? DataPortal.Update((T)this) : (T)this;

        /// <inheritdoc cref="Save"/>
        public virtual async Task<T> SaveAsync() => CheckSavable() ? await DataPortal.UpdateAsync((T)this) : (T)this;
    }
}
