/*
 * Starts the OPC runtime module either as a Windows service or, with a "debug" argument, as a
 * console loop. Startup first records the module's identity, applies the stored culture to both
 * resource sets and sets the Windows principal policy. It then registers the OPC library license
 * and runs a client workaround, and the mode is chosen only after these steps. In console mode the
 * shared host is started and stopped repeatedly until the user chooses to quit.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Security.Principal;
using System.ServiceProcess;
using OpcLabs.BaseLib;
using OpcLabs.BaseLib.ComponentModel;
using OpcLabs.EasyOpc.DataAccess;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.BusinessCore.Resources;
using TELTATRA.BusinessCore.ServiceBases;
using TELTATRA.BusinessCore.Helpers;
using TELTATRA.Source.Opc.Business;
using TELTATRA.Source.Opc.Business.Resources;

namespace TELTATRA.Source.Opc.Runtime
{
    static class Program
    {
        public static OpcModuleRuntimeHost RuntimeHost => _host;
        
        /// <summary>
        /// The console loop starts and stops this instance; the service path builds its own host
        /// through OpcRuntimeService.
        /// </summary>
        private static readonly OpcModuleRuntimeHost _host = new OpcModuleRuntimeHost();
        
        private static void Main(string[] args)
        {
            ModuleState.Initialize(new ModuleInformation(
                ModuleInfo.System,
                "OPC",
                ModuleInfo.PeerGroup,
                ModuleInfo.ModuleFriendlyName)
                { ModuleGroupType = BusinessCore.Enumerations.ModuleGroupType.Opc});
            
            var cultureInfo = CultureManagerProgramData.CultureInfo;
            StringResources.Culture = cultureInfo;
            OpcStringResources.Culture = cultureInfo;
            
            // Threads of this domain then take the Windows identity of the process as their
            // principal.
            AppDomain.CurrentDomain.SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);
            
            ApplyOpcLicense();
            WorkaroundForOpcDaClientBug();

            if (args.Length == 0)
            {
                ServiceBase.Run(new OpcRuntimeService());
                return;
            }

            // Any first argument other than debug, in any letter case, exits without starting the
            // host.
            if (args[0].Equals("debug", StringComparison.OrdinalIgnoreCase) == false) 
                return;
            
            do
            {
                // Start receives null here; the host is stopped inside PromptForRestart, so each
                // pass starts a host that was stopped before.
                _host.Start(null);
            }
            while (PromptForRestart());
        }

        /// <summary>
        /// Escape means restart and any other key quits; the host is stopped in both cases before
        /// the answer is returned.
        /// </summary>
        private static bool PromptForRestart()
        {
            Console.WriteLine("Press ESC to Restart or Any other key to Quit:");
            bool shouldRestart = Console.ReadKey(true).Key == ConsoleKey.Escape;

            Console.WriteLine();
            Console.WriteLine(shouldRestart
                ? "Restarting..."
                : "Stopping...");
            
            _host.Stop();

            return shouldRestart;
        }
        
        /// <summary>
        ///     To resolve the known issue mentioned in the link below regarding OPC DA client.
        ///     https://support.opclabs.com/a/solutions/articles/12000078072
        /// </summary>
        private static void WorkaroundForOpcDaClientBug()
        {
            // The client is created only to attach an EventingFailure handler and is disposed at
            // once; a failure is written to the console, not logged, and startup continues.
            EasyDAClient opcClient = null;
            try
            {
                opcClient = new EasyDAClient();
                opcClient.EventingFailure += (_, _) => { };
            }
            catch (Exception e)
            {
                Console.WriteLine($"Following Error occurred while creating EasyOpcDaClient: {e}");
            }
            finally
            {
                opcClient?.Dispose();
            }
        }

        private static void ApplyOpcLicense()
        {
            try
            {
                // Registers the license file embedded in this assembly; a failure is logged and
                // startup continues.
                LicensingManagement.Instance.RegisterManagedResource
                    (
                        "QuickOPC",
                        "Multipurpose",
                        Assembly.GetExecutingAssembly(),
                        "TELTATRA.Source.Opc.Runtime.Resources.Key-Permanent-WebForm-1999427994-20220209.bin"
                    );
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, message:"Error applying Easy Opc license.");
            }
           
        }
    }
}
