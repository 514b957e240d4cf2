/*
 * Read-only CSLA objects with an Id and a last-modified date. A root fetch asks the edit DAL of T
 * for the record of the id and loads it through Portal.Load, while a child fetch, as done by the
 * read-only list, loads a record it is handed. IManagedValues exposes the registered properties by
 * name.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Csla;
using TELTATRA.BusinessCore.DataAccess;
using TELTATRA.BusinessCore.MessageData;

namespace TELTATRA.BusinessCore.Business
{
    /// <summary>
    /// The base of the read-only business objects, loaded from the record of the same id.
    /// </summary>
    [Serializable]
    public abstract class Win911ReadOnlyBase<T> : ReadOnlyBase<T>, IManagedValues where T : Win911ReadOnlyBase<T>
    {
        public static readonly PropertyInfo<Guid> IdProperty = RegisterProperty<Guid>(c => c.Id);
        public static readonly PropertyInfo<DateTime> LastModifiedDateProperty = RegisterProperty<DateTime>(c => c.LastModifiedDate);

        public Guid Id => GetProperty(IdProperty);

        public DateTime LastModifiedDate => GetProperty(LastModifiedDateProperty);

        public static Task<GenericResult<T>> FetchAsync(Guid id) => Portal.TryAsync(() => DataPortal.FetchAsync<T>(id));

        protected void DataPortal_Fetch(Guid id)
        {
            // A missing record surfaces as a KeyNotFoundException naming the type and the id,
            // instead of as an empty object.
            Portal.Load(this, Portal.Dal<IEditDal<T>>(typeof(T)).Fetch(id) ?? throw new KeyNotFoundException($"{typeof(T).Name} {id} does not exist."));
        }

        protected void Child_Fetch(object record) => Portal.Load(this, record);

        /// <summary>
        /// A fresh list is built on each read from what Portal.Names returns for the runtime type.
        /// </summary>
        IEnumerable<string> IManagedValues.PropertyNames => new List<string>(Portal.Names(GetType()));

        object IManagedValues.GetValue(string name) => ReadProperty(Portal.Find(GetType(), name));

        /// <summary>
        /// LoadProperty sets the value without running business rules or authorization checks.
        /// </summary>
        void IManagedValues.LoadValue(string name, object value) => LoadProperty(Portal.Find(GetType(), name), value);
    }
}
