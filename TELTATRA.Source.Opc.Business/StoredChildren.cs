using System.Collections;
using Csla;

namespace TELTATRA.Source.Opc.Business
{
    /// <summary>
    /// Deletes the stored children of an object that is being deleted: the records are linked by
    /// plain id columns without foreign keys, so the database does not delete them with their parent.
    /// </summary>
    internal static class StoredChildren
    {
        /// <summary>
        /// Fetches the child list by the criteria (the parent's id, or a link's owner-id criterion),
        /// removes every child and saves the list, which deletes them, each with its own children.
        /// </summary>
        public static void Delete<TL>(object criteria) where TL : IList
        {
            var children = DataPortal.FetchChild<TL>(criteria);
            children.Clear();
            DataPortal.UpdateChild(children);
        }
    }
}
