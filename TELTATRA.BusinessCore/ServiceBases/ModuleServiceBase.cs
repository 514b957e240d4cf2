using System.ServiceProcess;
using System.Threading.Tasks;

namespace TELTATRA.BusinessCore.ServiceBases
{
    /// <summary>
    /// A module run as a Windows service: start and stop run its module initialization.
    /// </summary>
    public abstract class ModuleServiceBase : ServiceBase
    {
        protected abstract ModuleInitialization ModuleInitialization { get; set; }

        protected override void OnStart(string[] args)
        {
            // The start waits for the required modules, so it runs beside the service control.
            Task.Run(() => ModuleInitialization.Start(args));
        }

        protected override void OnStop()
        {
            ModuleInitialization.Stop();
        }
    }
}
