using System;
using System.Collections;
using System.Threading.Tasks;
using TELTATRA.BusinessCore.MessageData;

namespace TELTATRA.PresentationCore.Interfaces
{
    /// <summary>
    /// A control that lists a collection and lets the user pick an item of it.
    /// </summary>
    public interface ICollectionSelector
    {
        /// <summary>
        /// The listed collection, null until it was fetched.
        /// </summary>
        IList Items { get; }

        object SelectedItem { get; set; }

        event EventHandler SelectedItemChanged;

        /// <summary>
        /// Fetches the collection anew; the item of the same id stays selected.
        /// </summary>
        Task<GenericResult> RefreshAsync();
    }
}
