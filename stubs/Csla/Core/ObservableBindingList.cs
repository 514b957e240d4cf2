// Stands in for CSLA .NET (assembly Csla), which is not served here: written from its callers in this repository.
using System;
using System.Collections.ObjectModel;

namespace Csla.Core
{
    /// <summary>
    /// The observable list under the business lists (and used by the UI as an ObservableCollection).
    /// </summary>
    [Serializable]
    public class ObservableBindingList<T> : ObservableCollection<T> { }
}
