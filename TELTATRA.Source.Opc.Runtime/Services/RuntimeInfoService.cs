/*
 * Refreshes the shared service endpoint cache on request by handing the refresh to Run.Background
 * and returning an already completed task, so that task does not track the refresh.
 */
using System.Threading.Tasks;
using TELTATRA.BusinessCore.Discovery;
using TELTATRA.BusinessCore.Extensions;
using TELTATRA.BusinessCore.Interfaces;

namespace TELTATRA.Source.Opc.Runtime.Services
{
    public class RuntimeInfoService : IRuntimeInfo
    {        
        public Task RefreshServiceCache()
        {
            Run.Background(() =>
            {
                ServiceEndpointCache.Singleton.Refresh();
            });
            
            return Task.CompletedTask;
        }
    }
}
