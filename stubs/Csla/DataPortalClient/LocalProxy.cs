// Stands in for CSLA .NET (assembly Csla), which is not served here: written from its callers in this repository.
using System;
using System.Threading.Tasks;
using Csla.Core;
using Csla.Server;

namespace Csla.DataPortalClient
{
    /// <summary>
    /// Sends data portal requests to where the objects' DataPortal_XYZ methods run. Results carry the
    /// object, or the error instead of throwing it.
    /// </summary>
    public interface IDataPortalProxy
    {
        Task<DataPortalResult> Create(Type objectType, object criteria);
        Task<DataPortalResult> Fetch(Type objectType, object criteria);
        Task<DataPortalResult> Update(object obj);
        Task<DataPortalResult> Delete(Type objectType, object criteria);
    }

    /// <summary>
    /// The in-process data portal: makes the object and calls its DataPortal_XYZ method (sync or async)
    /// on a pool thread. Update picks DataPortal_Insert, DataPortal_Update or DataPortal_DeleteSelf by the
    /// object's state (DataPortal_Execute for a command, DataPortal_Update for a list).
    /// </summary>
    public class LocalProxy : IDataPortalProxy
    {
        public Task<DataPortalResult> Create(Type objectType, object criteria) => Run(async () =>
        {
            var obj = Activator.CreateInstance(objectType, true);
            await MethodCaller.CallAsync(obj, "DataPortal_Create", Args(criteria), criteria == null);
            (obj as BusinessBase)?.BusinessRules.CheckRules();
            return obj;
        });

        public Task<DataPortalResult> Fetch(Type objectType, object criteria) => Run(async () =>
        {
            var obj = Activator.CreateInstance(objectType, true);
            await MethodCaller.CallAsync(obj, "DataPortal_Fetch", Args(criteria));
            (obj as BusinessBase)?.MarkOld();
            return obj;
        });

        public Task<DataPortalResult> Update(object obj) => Run(async () =>
        {
            switch (obj)
            {
                case BusinessBase item when item.IsDeleted:
                    if (!item.IsNew) await MethodCaller.CallAsync(item, "DataPortal_DeleteSelf", Args(null));
                    item.MarkNew();
                    break;
                case BusinessBase item:
                    await MethodCaller.CallAsync(item, item.IsNew ? "DataPortal_Insert" : "DataPortal_Update", Args(null));
                    item.MarkOld();
                    break;
                default:
                    await MethodCaller.CallAsync(obj, obj is ICommandObject ? "DataPortal_Execute" : "DataPortal_Update", Args(null));
                    break;
            }

            return obj;
        });

        public Task<DataPortalResult> Delete(Type objectType, object criteria) => Run(async () =>
        {
            await MethodCaller.CallAsync(Activator.CreateInstance(objectType, true), "DataPortal_Delete", Args(criteria));
            return null;
        });

        private static object[] Args(object criteria) => criteria == null ? new object[0] : new[] { criteria };

        private static Task<DataPortalResult> Run(Func<Task<object>> operation) => Task.Run(async () =>
        {
            try
            {
                return new DataPortalResult(await operation().ConfigureAwait(false));
            }
            catch (Exception ex)
            {
                return new DataPortalResult(null, ex);
            }
        });
    }
}
