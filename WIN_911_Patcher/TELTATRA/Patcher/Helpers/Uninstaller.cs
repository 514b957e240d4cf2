/*
 * Removes an installed product through WMI by its display name. The public entry points log, run
 * the WMI Uninstall method on the matching Win32_Product entries, then block the calling thread
 * for five seconds before returning.
 */
using System;
using System.IO;
using System.Linq;
using System.Management;
using System.ServiceProcess;
using System.Threading;
using Microsoft.Win32;

namespace TELTATRA.Patcher.Helpers
{
    internal static class Uninstaller
    {
        private static string _szDisplayName = "TELTATRA OPC Data Access";

        public static void UninstallModule()

        {
            Logger.WriteLogEntry("Uninstaller removing 5.22.11.0 target");
            
            RemoveModule();
        }

        public static void RemoveModule()
        {
            InvokeUninstallProgram(_szDisplayName);

            Thread.Sleep(5000);
        }

        private static void InvokeUninstallProgram(string programName)
        {
            // Win32_Product is queried by exact name, and the name is checked again below before
            // any uninstall is invoked.
            using var query = new ManagementObjectSearcher(string.Format("SELECT * FROM Win32_Product WHERE Name = '{0}'", programName));
            using var products = query.Get();

            foreach (ManagementObject product in products)
            {
                try
                {
                    if (product["Name"].ToString() == programName)
                    {
                        Logger.WriteLogEntry("Uninstaller attempting 5.22.11.0 uninstall");
                        var r = product.InvokeMethod("Uninstall", null);
                        // The method returns the installer's code: 0 is success, any other code a failure.
                        if (r != null && Convert.ToUInt32(r) != 0)
                            throw new InvalidOperationException($"The uninstall of {programName} failed with code {r}.");
                        // Returns after the first successful uninstall whose WMI relative path
                        // contains the version string; any other match lets the loop go on to the
                        // next product.
                        if (r != null && product.Path.RelativePath.Contains("5.22.11.0"))
                        {
                            Console.Beep(3000, 300);
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, including the nonzero return code above, is logged and
                    // rethrown, so it ends the loop and reaches the caller.
                    Logger.WriteLogEntry("Uninstaller EXCEPTION:  " + ex.Message);
                    throw;
                }
            }
        }
    }
}
