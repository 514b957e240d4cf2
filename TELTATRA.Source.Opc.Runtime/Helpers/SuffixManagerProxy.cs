/*
 * Pushes a new lifetime suffix Guid to the peer coordinator services by calling SetSuffixAsync
 * through the Invoker helper's all-peers call.
 */
using System;
using System.Threading.Tasks;
using TELTATRA.BusinessCore.Discovery;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.Source.Opc.Business;
using TELTATRA.Source.Opc.Runtime.OpcPeerCoordinatorService;

namespace TELTATRA.Source.Opc.Runtime.Helpers
{
    /// <summary>
    /// Class used to communicate with peer services
    /// </summary>
    public class SuffixManagerProxy : ISuffixManagerProxy
    {
        public async Task SetSuffixOnPeers(Guid newSuffix)
        {
            // Every invoked peer receives the same Guid, and the call is tagged with System module
            // information.
            await Invoker<IOpcPeerCoordinatorService, OpcPeerCoordinatorServiceClient>.TryInvokeAllPeersAsync(
                service => service.SetSuffixAsync(newSuffix), new BusinessCore.MessageData.ModuleInformation(ModuleInfo.System)
            );
        }
    }
}
