/*
 * Runs the OPC module as a Windows service, supplying its module initialization lazily.
 */
using System.ServiceProcess;
using TELTATRA.BusinessCore.ServiceBases;

namespace TELTATRA.Source.Opc.Runtime
{
    internal class OpcRuntimeService : ModuleServiceBase
    {
        private ModuleInitialization _moduleInitialization;
        protected override ModuleInitialization ModuleInitialization 
        { 
            // Creates a new OpcModuleRuntimeHost on first read unless one was assigned.
            get => _moduleInitialization ??= new OpcModuleRuntimeHost();
            set => _moduleInitialization = value;
        }
    }
}
