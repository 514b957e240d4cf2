/*
 * Reports the OPC module's identity and hosted services to the module host, and accepts service
 * endpoint updates. Endpoint items are pruned against the runtime's config file, saved, and then
 * the in-process endpoint cache is refreshed. After that, the runtime is asked in the background
 * to refresh its own cache. If that request fails, a warning is logged and nothing else happens.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using TELTATRA.BusinessCore.Discovery;
using TELTATRA.BusinessCore.Enumerations;
using TELTATRA.BusinessCore.Extensions;
using TELTATRA.BusinessCore.Helpers;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.Source.Opc.AppServer.RuntimeInfo;
using TELTATRA.Source.Opc.Business;

namespace TELTATRA.Source.Opc.AppServer.Services
{
    public class ModuleInformationService : IModuleInformation
    {

        /// <summary>
        /// Built once per service instance, and GetModuleInfo hands out this same object on every
        /// call.
        /// </summary>
        private readonly ModuleInformation _moduleInfo = new ModuleInformation(ModuleInfo.System, "OPC", ModuleInfo.PeerGroup, ModuleInfo.ModuleFriendlyName)
        {
            Version = Assembly.GetExecutingAssembly().GetName().Version,
            ModuleGroupType = ModuleGroupType.System
        };

        /// <summary>
        /// GetModuleServices and SetModuleEntryPoints both resolve services against this one config
        /// file name.
        /// </summary>
        private const string RuntimeConfigFileName = "TELTATRA.Source.Opc.Runtime.exe.config";

        #region Contracts

        public ModuleInformation GetModuleInfo()
        {
            return _moduleInfo;
        }

        public List<ServiceInformation> GetModuleServices()
        {
            // ToList gives the caller a concrete list rather than a lazily evaluated sequence.
            return ServiceInformationHelper.GetHostedServiceInformation(RuntimeConfigFileName, false, false).ToList();
        }

        public async Task SetModuleEntryPoints(List<ServiceEndpointCacheItem> cacheItems)
        {
            // Only the pruned items are saved, and saving finishes before the cache refresh
            // begins.
            await ModuleInformationHelper.SaveCacheItemsAsync(ServiceInformationHelper.PruneItems(cacheItems, RuntimeConfigFileName));
            ServiceEndpointCache.Singleton.Refresh();
            // The runtime notice is not awaited here, so this method does not wait for the
            // runtime.
            Run.Background(InformRuntimeOfEndpointCacheUpdate);
        }

        #endregion

        private async Task InformRuntimeOfEndpointCacheUpdate()
        {
            // Success depends only on the Succeeded flag of the combined invoke-all result.
            bool success = (await Invoker<RuntimeInfo.IRuntimeInfo, RuntimeInfoClient>.TryInvokeAllAsync(service => service.RefreshServiceCacheAsync(), new ModuleInformation(ModuleInfo.System, "OPC", "", ""))).Succeeded;
            if (!success)
            {
                Logger.Log(LogType.Warning, LogCodes.System, $"Unable to inform runtime of service endpoint cache update. The runtime must be restarted for changes to take effect.");
            }
        }
    }
}
