/*
 * Base classes for CSLA lists whose items come from a list DAL. Each static entry point sends a
 * criteria object through the data portal and wraps the outcome with Portal.TryAsync into a
 * GenericResult. CSLA routes the criteria to the DataPortal_Fetch overload of the matching type,
 * and every overload ends in Fill, which turns each DAL record into one item. The editable base
 * can also save, and a list fetched for a parent comes back marked as a child.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Csla;
using TELTATRA.BusinessCore.Criteria;
using TELTATRA.BusinessCore.DataAccess;
using TELTATRA.BusinessCore.Enumerations;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.BusinessCore.SearchCriteria;

namespace TELTATRA.BusinessCore.Business
{
    /// <summary>
    /// The base of the editable lists: fetched all, by ids, by criteria or as the children of a
    /// parent; saving stores every changed child and deletes the removed ones.
    /// </summary>
    [Serializable]
    public abstract class Win911BusinessListBase<TL, T> : BusinessListBase<TL, T>
        where TL : Win911BusinessListBase<TL, T>
        where T : Win911BusinessBase<T>
    {
        public static Task<GenericResult<TL>> FetchAllAsync(FetchCallbackOn callbackOn = FetchCallbackOn.LocalThread) =>
            Portal.TryAsync(() => DataPortal.FetchAsync<TL>());

        public static Task<GenericResult<TL>> SearchAsync(IEnumerable<Guid> ids) => Portal.TryAsync(() => DataPortal.FetchAsync<TL>(new IdListCriteria(ids)));

        public static Task<GenericResult<TL>> SearchAsync(SearchCriteria<T> criteria) => Portal.TryAsync(() => DataPortal.FetchAsync<TL>(criteria));

        /// <summary>
        /// The children of the parent, through the data portal (the screens' remote one too), as
        /// the child list that the parent holds.
        /// </summary>
        public static Task<GenericResult<TL>> FetchChildrenAsync(Guid parentId) =>
            Portal.TryAsync(() => DataPortal.FetchAsync<TL>(new ParentCriteria(parentId)));

        /// <summary>
        /// This hides CSLA's SaveAsync with `new`, so only calls made through TL or this class get
        /// the GenericResult wrapper. A call through a BusinessListBase reference still reaches
        /// CSLA's own method.
        /// </summary>
        public new Task<GenericResult<TL>> SaveAsync() => Portal.TryAsync(() => base.SaveAsync());

        /// <summary>
        /// It is resolved through Portal for the list type TL on every use, so all fetch overloads
        /// of one list ask the same kind of DAL.
        /// </summary>
        private IListDal Dal => Portal.Dal<IListDal>(typeof(TL));

        private void Fill(IEnumerable<object> records)
        {
            foreach (var record in records)
            {
                // DataPortal.FetchChild creates a T and hands the record to its Child_Fetch, so
                // each item loads itself. Items keep the order in which the DAL returns the
                // records.
                Add(DataPortal.FetchChild<T>(record));
            }
        }

        protected void DataPortal_Fetch() => Fill(Dal.FetchAll());

        protected void DataPortal_Fetch(IdListCriteria criteria) => Fill(Dal.Search(criteria.Ids));

        protected void DataPortal_Fetch(SearchCriteria.SearchCriteria criteria) => Fill(Dal.Search(criteria));

        /// <summary>
        /// A portal fetch by parent goes through Child_Fetch, so the list comes back marked as a
        /// child, just as when a parent loads it directly.
        /// </summary>
        protected void DataPortal_Fetch(ParentCriteria criteria) => Child_Fetch(criteria.ParentId);

        /// <summary>
        /// CSLA's child update of the list handles the removed items and then each remaining one,
        /// so a root save and a save through a parent take the same path.
        /// </summary>
        protected virtual void DataPortal_Update() => Child_Update();

        protected void Child_Fetch(Guid parentId)
        {
            // Marking comes first so that CSLA saves this list only through its parent and refuses
            // a direct Save.
            MarkAsChild();
            Fill(Dal.FetchChildren(parentId));
        }
    }

    /// <summary>
    /// The base of the read-only lists.
    /// </summary>
    [Serializable]
    public abstract class Win911ReadOnlyListBase<TL, T> : ReadOnlyListBase<TL, T> where TL : Win911ReadOnlyListBase<TL, T>
    {
        public static Task<GenericResult<TL>> FetchAllAsync(FetchCallbackOn callbackOn = FetchCallbackOn.LocalThread) =>
            Portal.TryAsync(() => DataPortal.FetchAsync<TL>());

        public static Task<GenericResult<TL>> SearchAsync(IEnumerable<Guid> ids) => Portal.TryAsync(() => DataPortal.FetchAsync<TL>(new IdListCriteria(ids)));

        private IListDal Dal => Portal.Dal<IListDal>(typeof(TL));

        private void Fill(IEnumerable<object> records)
        {
            foreach (var record in records)
            {
                Add(DataPortal.FetchChild<T>(record));
            }
        }

        protected void DataPortal_Fetch() => Fill(Dal.FetchAll());

        protected void DataPortal_Fetch(IdListCriteria criteria) => Fill(Dal.Search(criteria.Ids));

        protected void Child_Fetch(Guid parentId) => Fill(Dal.FetchChildren(parentId));
    }
}
