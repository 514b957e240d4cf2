/*
 * Sets the static lifetime suffix held by LifetimeSuffixManager to the given Guid; the work
 * happens synchronously and the returned task is already complete.
 */
using System;
using System.Threading.Tasks;
using TELTATRA.Source.Opc.Runtime.Contracts;
using TELTATRA.Source.Opc.Runtime.Helpers;

namespace TELTATRA.Source.Opc.Runtime.Services
{
    public class OpcPeerCoordinatorService : IOpcPeerCoordinatorService
    { 
        public async Task SetSuffix(Guid newId)
        {
            LifetimeSuffixManager.ServiceLifetimeSuffix = newId;
            await Task.CompletedTask;
        }
    }
}
