// Stands in for CSLA .NET (assembly Csla), which is not served here: written from its callers in this repository.
using System;
using System.Linq.Expressions;

namespace Csla
{
    /// <summary>
    /// A command object: sent through <see cref="DataPortal.Execute{T}"/>, which runs its DataPortal_Execute
    /// and returns it with the results in its properties.
    /// </summary>
    [Serializable]
    public abstract class CommandBase<T> : Core.ManagedObjectBase, Core.ICommandObject where T : CommandBase<T>
    {
        /// <summary>Registers a managed property named by a lambda such as <c>c =&gt; c.Result</c>.</summary>
        protected static PropertyInfo<P> RegisterProperty<P>(Expression<Func<T, object>> property, string friendlyName = null, P defaultValue = default) =>
            RegisterProperty(typeof(T), PropertyName(property), friendlyName, defaultValue);
    }
}

namespace Csla.Core
{
    /// <summary>Marks objects whose update is DataPortal_Execute.</summary>
    internal interface ICommandObject { }
}
