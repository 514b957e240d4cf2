// Stands in for CSLA .NET (assembly Csla), which is not served here: written from its callers in this repository.
using System;
using System.ServiceModel;
using System.Threading.Tasks;
using Csla.DataPortalClient;
using Csla.Server.Hosts.WcfChannel;

namespace Csla.Server.Hosts
{
    /// <summary>
    /// The data portal as a WCF service.
    /// </summary>
    [ServiceContract]
    public interface IWcfPortal
    {
        [OperationContract]
        Task<WcfResponse> Create(CriteriaRequest request);

        [OperationContract]
        Task<WcfResponse> Fetch(FetchRequest request);

        [OperationContract]
        Task<WcfResponse> Update(UpdateRequest request);

        [OperationContract]
        Task<WcfResponse> Delete(CriteriaRequest request);
    }

    /// <summary>
    /// Runs the requests through the local data portal of this process. Every answer's Result is a
    /// <see cref="DataPortalResult"/>; a failure (also a bad request) is its Error.
    /// </summary>
    public class WcfPortal : IWcfPortal
    {
        public Task<WcfResponse> Create(CriteriaRequest request) => Run(proxy => proxy.Create(Type.GetType(request.ObjectType, true), request.Criteria));

        public Task<WcfResponse> Fetch(FetchRequest request) => Run(proxy => proxy.Fetch(Type.GetType(request.ObjectType, true), request.Criteria));

        public Task<WcfResponse> Update(UpdateRequest request) => Run(proxy => proxy.Update(request.Object));

        public Task<WcfResponse> Delete(CriteriaRequest request) => Run(proxy => proxy.Delete(Type.GetType(request.ObjectType, true), request.Criteria));

        private static async Task<WcfResponse> Run(Func<LocalProxy, Task<DataPortalResult>> call)
        {
            try
            {
                return new WcfResponse(await call(new LocalProxy()).ConfigureAwait(false));
            }
            catch (Exception ex)
            {
                return new WcfResponse(new DataPortalResult(null, ex));
            }
        }
    }
}
