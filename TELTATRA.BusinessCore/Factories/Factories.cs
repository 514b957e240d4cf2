/*
 * Factories that fetch CSLA objects or lists through the data portal and hand them back as an
 * interface type. Each fetch is wrapped by Portal.TryAsync, and the GenericResult is rebuilt for
 * the interface type with the fetched value copied across.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Csla;
using TELTATRA.BusinessCore.Business;
using TELTATRA.BusinessCore.Criteria;
using TELTATRA.BusinessCore.MessageData;

namespace TELTATRA.BusinessCore.Factories
{
    /// <summary>
    /// Fetches a business object, answering through its interface.
    /// </summary>
    public interface IObjectFactory<T>
    {
        Task<GenericResult<T>> FetchAsync(Guid id);
    }

    /// <summary>
    /// Fetches a list of business objects, answering through the items' interface.
    /// </summary>
    public interface IObjectCollectionFactory<T>
    {
        Task<GenericResult<IEnumerable<T>>> FetchAllAsync();

        Task<GenericResult<IEnumerable<T>>> SearchAsync(List<Guid> ids);
    }

    public class GenericObjectFactory<TObject, TInterface> : IObjectFactory<TInterface> where TObject : TInterface
    {
        public async Task<GenericResult<TInterface>> FetchAsync(Guid id)
        {
            var result = await Portal.TryAsync(() => DataPortal.FetchAsync<TObject>(id));
            // The constraint makes TObject assignable to TInterface, so the fetched object is
            // passed on as it is.
            return new GenericResult<TInterface>(result) { Result = result.Result };
        }
    }

    public class GenericCollectionFactory<TItem, TCollection, TInterface> : IObjectCollectionFactory<TInterface>
        where TCollection : IEnumerable<TItem>
        where TItem : TInterface
    {
        public Task<GenericResult<IEnumerable<TInterface>>> FetchAllAsync() => Fetch(null);

        public Task<GenericResult<IEnumerable<TInterface>>> SearchAsync(List<Guid> ids) => Fetch(new IdListCriteria(ids));

        private static async Task<GenericResult<IEnumerable<TInterface>>> Fetch(IdListCriteria criteria)
        {
            var result = await Portal.TryAsync(() => DataPortal.FetchAsync<TCollection>(criteria));
            // The items are cast and copied into a new list. When there is no result, Result stays
            // null.
            return new GenericResult<IEnumerable<TInterface>>(result) { Result = result.Result?.Cast<TInterface>().ToList() };
        }
    }
}
