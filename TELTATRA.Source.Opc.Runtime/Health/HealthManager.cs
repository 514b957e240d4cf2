/*
 * Single process-wide health manager that adds two probes to the shared health set: a count of
 * consecutive failed dispatch attempts and a check of how much configuration exists. Both report
 * through UpdateHealth, so their results appear in GetHealthStatus alongside the base-class
 * probes.
 */
using System;
using System.Threading.Tasks;
using TELTATRA.BusinessCore.Logging;
using TELTATRA.BusinessCore.SearchCriteria;
using TELTATRA.Source.Opc.Business.Enumerations;
using TELTATRA.Source.Opc.Business.Sources;
using TELTATRA.Source.Opc.DataAccess.EF.Item;
using TELTATRA.Source.Opc.DataAccess.EF.Source;

namespace TELTATRA.Source.Opc.Runtime.Health
{
    public class HealthManager : AbstractHealthManager
    {
        /// <summary>
        /// Static initialization together with the private constructor yields exactly one instance,
        /// so every caller shares the same HealthEvents and the same failure counter.
        /// </summary>
        private static readonly HealthManager Instance = new HealthManager();
        public static HealthManager Singleton => Instance;

        private int _consecutiveTryDispatchFailures;

        private HealthManager()
        {
        }

        public void UpdateTryDispatchResult(bool isSuccessful)
        {
            if (!isSuccessful)
            {
                // Example: three failures in a row produce the message "3 consecutive attempts..."
                // with value "3", and each failure replaces the previous entry.
                _consecutiveTryDispatchFailures++;
                UpdateHealth(false, ErrorCode.TryDispatchFailure, $"{_consecutiveTryDispatchFailures} consecutive attempts to reach Dispatcher have failed.",_consecutiveTryDispatchFailures.ToString());
            }
            else
            {
                // A single success resets the run and clears the condition.
                _consecutiveTryDispatchFailures = 0;
                UpdateHealth(true, ErrorCode.TryDispatchFailure, string.Empty, string.Empty);
            }
        }

        public async Task TestConfiguration()
        {
            try
            {
                // The item and watchdog checks run only once at least one source exists; with no
                // sources, their codes keep whatever state they already had.
                if (SourceEditDal.SourceEntityCount > 0)
                {
                    UpdateHealth(true, ErrorCode.SourceNotConfigured);
                    if (ItemEditDal.ItemEntityCount > 0)
                    {
                        UpdateHealth(true, ErrorCode.NoItemsConfigured);
                    }
                    else
                    {
                        UpdateHealth(false, ErrorCode.NoItemsConfigured, "No Items configured");
                    }
                    // Looks for a watchdog whose name equals Status; if the search itself fails,
                    // WatchdogNotConfigured is left unchanged.
                    var watchDogResult = await WatchdogEditCollection.SearchAsync(new SearchCriteria<WatchdogEdit>(new SearchCriterion(WatchdogEdit.NameProperty, "Status", "=")));
                    if (watchDogResult.Succeeded)
                    {
                        if (watchDogResult.ValidResult.Count > 0)
                            UpdateHealth(true, ErrorCode.WatchdogNotConfigured);
                        else
                            UpdateHealth(false, ErrorCode.WatchdogNotConfigured, "OPC Data Watchdog named 'Status' not configured - define to monitor source for failover");
                    }
                }
                else
                {
                    UpdateHealth(false, ErrorCode.SourceNotConfigured, "OPC Data is not configured");
                }
            }
            catch (Exception exception)
            {
                // Errors are logged, not rethrown, and codes already updated during this call stay
                // updated.
                Logger.LogException(exception, LoggingCategory.GENERAL, "Error testing configuration.");
            }
        }
    }
}
