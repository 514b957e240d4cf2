// Stands in for CSLA .NET (assembly Csla), which is not served here: written from its callers in this repository.
using System;

namespace Csla
{
    /// <summary>
    /// A list of read-only objects, filled by its DataPortal_Fetch or Child_Fetch.
    /// </summary>
    [Serializable]
    public abstract class ReadOnlyListBase<T, C> : Core.ObservableBindingList<C> where T : ReadOnlyListBase<T, C> { }
}
