/*
 * Keeps a set of active health problems for the module, one per ErrorCode, and turns that set into
 * a ModuleStatus report. Callers report each condition through UpdateHealth: an unhealthy report
 * stores or replaces the entry for its code, and a healthy report removes it, so the dictionary
 * holds only the conditions that are currently failing. GetHealthStatus reads that shared
 * dictionary and answers RUNNING when it is empty, or DEGRADED with the entries serialized as
 * JSON. TestSqlConnection and CheckLicense run a check and feed the outcome back through
 * UpdateHealth under fixed codes.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TELTATRA.BusinessCore.Helpers;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.BusinessCore.ServiceBases;
using TELTATRA.Source.Opc.Business.DTOs;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.BusinessCore.Enumerations;
using TELTATRA.BusinessCore.Logging;
using TELTATRA.Source.Opc.Business.Enumerations;
using TELTATRA.BusinessCore.Licensing;
using TELTATRA.Source.Opc.Business.Licensing;
using TELTATRA.BusinessCore.ModuleInformationBOs;
using Environment = System.Environment;
using System.IO;
using TELTATRA.Source.Opc.DataAccess.EF.Item;
using TELTATRA.Source.Opc.DataAccess.EF.Source;
using TELTATRA.Source.Opc.Business.Sources;

namespace TELTATRA.Source.Opc.Runtime.Health
{
    public abstract class AbstractHealthManager
    {
        /// <summary>
        /// Defaults to a RuntimeLogger so UpdateHealth and the probes can log before any caller
        /// assigns one, and the setter lets a caller replace it.
        /// </summary>
        public ILogger Logger { get; set; } = new RuntimeLogger();
        /// <summary>
        /// Keyed by ErrorCode so that repeated reports of one condition collapse into a single
        /// entry; the concurrent dictionary lets probes and status reads run on different threads.
        /// </summary>
        protected ConcurrentDictionary<ErrorCode, ModuleHealthStatus> HealthEvents = new ConcurrentDictionary<ErrorCode, ModuleHealthStatus>();
        public void UpdateHealth(bool isHealthy, ErrorCode errorCode, string message = "", string value = "")
        {
            try
            {
                // None cannot stand for a real condition, so the call is dropped with a warning
                // and nothing changes.
                if (errorCode == ErrorCode.None)
                {
                    Logger.Log(LogType.WARNING, LoggingCategory.GENERAL, "Unable to update health status, ErrorCode value is None.");
                    return;
                }
                if (isHealthy)
                {
                    // Clearing a code that was never set does nothing, because TryRemove just
                    // returns false.
                    HealthEvents.TryRemove(errorCode, out _);
                }
                else
                {
                    var healthStatus = GetModuleHealthStatus(message, errorCode, value);
                    // A fresh status is built on every report and the update delegate ignores the
                    // old one, so the entry always carries the latest message, value and time.
                    // Example: reporting TryDispatchFailure with value 2 and then with value 3
                    // leaves one entry whose value is 3.
                    HealthEvents.AddOrUpdate(errorCode, healthStatus, (key, oldStatus) => healthStatus);
                }
            }
            catch (Exception exception)
            {
                // Failures are logged and swallowed, so callers never see an exception from a
                // health update.
                Logger.LogException(exception, LoggingCategory.GENERAL, "Error updating health status");
            }
        }
        public ModuleStatus GetHealthStatus()
        {
            if (HealthEvents.IsEmpty)
            {
                // With no active conditions the module reports RUNNING with empty details.
                return GetModuleStatus(StartupStatus.RUNNING, string.Empty);
            }
            // Example: with SqlServerUnresponsive and NoItemsConfigured active, the details are a
            // JSON array of those two ModuleHealthStatus objects.
            var serializedValue = GetSerializedModuleHeathStatus();
            return GetModuleStatus(StartupStatus.DEGRADED, serializedValue);
        }
        private string GetSerializedModuleHeathStatus()
        {
            using (var writer = new StringWriter())
            {
                var serializer = new JsonSerializer { Formatting = Formatting.None };
                // Values returns a snapshot of the entries, so concurrent updates do not disturb
                // the enumeration. Formatting.None keeps the JSON on one line, and the array order
                // follows the dictionary, so it is not defined.
                serializer.Serialize(writer, HealthEvents.Values.ToList());
                return writer.ToString();
            }
        }
        /// <summary>
        /// Virtual so that a derived manager can shape the stored entry; the default stamps local
        /// time through DateTime.Now.
        /// </summary>
        protected virtual ModuleHealthStatus GetModuleHealthStatus(string message, ErrorCode errorCode, string value)
        {
            return new ModuleHealthStatus
            {
                LastUpdateTime = DateTime.Now,
                Details = message,
                ErrorCode = errorCode,
                Value = value
            };
        }
        private static ModuleStatus GetModuleStatus(StartupStatus status, string details)
        {
            return new ModuleStatus(ModuleState.CurrentModule, status, details);
        }
        public async Task<GenericResult> TestSqlConnection()
        {
            // Fetching the module information view doubles as the database probe: its success flag
            // decides whether the SqlServerUnresponsive entry is set or cleared, and the same
            // result is returned so the caller can inspect it. An exception from the fetch is not
            // caught here.
            var testSqlConnectionResult = await ModuleInformationViewCollection.FetchAllAsync(FetchCallbackOn.THIS_COMMAND_PROPERTIES);
            if (!testSqlConnectionResult.Succeeded)
            {
                UpdateHealth(false, ErrorCode.SqlServerUnresponsive, "SQL Server unresponsive.");
            }
            else
            {
                UpdateHealth(true, ErrorCode.SqlServerUnresponsive);
            }
            return testSqlConnectionResult;
        }

        /// <summary>
        /// Check for license still applicable/valid, as of asking time
        /// </summary>
        public async Task CheckLicense()
        {
            try
            {
                // Three independent checks run in order, and each sets or clears its own code;
                // within each check, the license type only decides which string set formats the
                // message.
                var localLicense = License.Instance;
                if (!localLicense.IsLicensed)
                {
                    string licenseMessage;
                    if (localLicense.IsGELicenseType)
                    {
                        licenseMessage = GELicenseNotificationStrings.ModuleNotLicensed(localLicense.ModuleFriendlyName);
                    }
                    else if (localLicense.IsWonderwareLicenseType)
                    {
                        licenseMessage = WonderwareLicenseStrings.ModuleNotLicensed(localLicense.ModuleFriendlyName);
                    }
                    else
                    {
                        licenseMessage = LicenseNotificationStrings.ModuleNotLicensed(localLicense.ModuleFriendlyName);
                    }
                    UpdateHealth(false, ErrorCode.ModuleNotLicensed, licenseMessage);
                }
                else
                {
                    UpdateHealth(true, ErrorCode.ModuleNotLicensed);
                }
                // Runs before IsViolated and ViolationMessages are read below.
                await localLicense.LoadLocalLicenseMessages();
                if (localLicense.IsViolated)
                {
                    string licenseMessage;
                    if (localLicense.IsGELicenseType)
                    {
                        // The violation text is the type-specific headline, then a newline, then
                        // ViolationMessages.
                        licenseMessage = GELicenseNotificationStrings.ModuleLicenseInViolation(localLicense.ModuleFriendlyName) +
                                                     Environment.NewLine + localLicense.ViolationMessages;
                    }
                    else if(localLicense.IsWonderwareLicenseType)
                    {
                        licenseMessage = WonderwareLicenseStrings.ModuleLicenseInViolation(localLicense.ModuleFriendlyName) +
                                                     Environment.NewLine + localLicense.ViolationMessages;
                    }
                    else
                    {
                        licenseMessage = LicenseNotificationStrings.ModuleLicenseInViolation(localLicense.ModuleFriendlyName) +
                                                     Environment.NewLine + localLicense.ViolationMessages;
                    }
                    UpdateHealth(false, ErrorCode.ModuleLicenseInViolation, licenseMessage);
                }
                else
                {
                    UpdateHealth(true, ErrorCode.ModuleLicenseInViolation);
                }
                // ModuleEvaluationExpired is only touched for demo licenses; for any other license
                // its entry is left as it was.
                if (localLicense.IsDemo)
                {
                    if (localLicense.IsDemoExpired)
                    {
                        string licenseMessage;
                        if (localLicense.IsGELicenseType)
                        {
                            licenseMessage = GELicenseNotificationStrings.ModuleEvaluationExpired(localLicense.ModuleFriendlyName);
                        }
                        else if (localLicense.IsWonderwareLicenseType)
                        {
                            licenseMessage = WonderwareLicenseStrings.ModuleEvaluationExpired(localLicense.ModuleFriendlyName);
                        }
                        else
                        {
                            licenseMessage = LicenseNotificationStrings.ModuleEvaluationExpired(localLicense.ModuleFriendlyName);
                        }
                        UpdateHealth(false, ErrorCode.ModuleEvaluationExpired, licenseMessage);
                    }
                    else
                    {
                        UpdateHealth(true, ErrorCode.ModuleEvaluationExpired);
                    }
                }
            }
            catch (Exception exception)
            {
                // Codes set before the exception keep their new state, and the checks after the
                // exception are skipped for this call.
                Logger.LogException(exception, LoggingCategory.GENERAL, "Error checking license while updating health status");
            }
        }
    }
}
