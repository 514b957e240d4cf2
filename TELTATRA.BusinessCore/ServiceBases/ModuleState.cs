using System.ServiceModel;
using System.Threading.Tasks;
using TELTATRA.BusinessCore.Enumerations;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.BusinessCore.MessageData;

namespace TELTATRA.BusinessCore.ServiceBases
{
    /// <summary>
    /// The module this program belongs to, and the base of the service that reports its health.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
    public class ModuleState : IModuleHealth
    {
        public static ModuleInformation CurrentModule { get; private set; }

        public static void Initialize(ModuleInformation module)
        {
            CurrentModule = module;
        }

        public virtual Task<ModuleStatus> GetModuleHealthStatus()
        {
            return Task.FromResult(new ModuleStatus(CurrentModule, StartupStatus.RUNNING, string.Empty));
        }
    }
}
