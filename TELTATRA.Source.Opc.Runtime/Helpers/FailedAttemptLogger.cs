/*
 * Logs escalating messages when no OPC Data Access sources are configured and reschedules the
 * retry timer the caller passes in. NoOfAttempts selects the branch and is capped at 3, so later
 * calls log nothing and stay on the five-minute schedule. ShouldLog is cleared for callers to read
 * and is not checked here.
 */
using System;
using System.Threading;
using TELTATRA.BusinessCore.Enumerations;
using TELTATRA.BusinessCore.Helpers;
using TELTATRA.BusinessCore.Interfaces;

namespace TELTATRA.Source.Opc.Runtime.Helpers
{
    public class FailedAttemptLogger
    {
        #region Logger

        private ILogger _logger;

        public ILogger Logger
        {
            get => _logger ?? (_logger = new RuntimeLogger());
            set => _logger = value;
        }

        #endregion
        public int NoOfAttempts { get; set; }
        public bool ShouldLog { get; set; } = true;


        public void HandleFailedAttempt(Timer timer)
        {
            // Trace: attempt 0 logs a report and fires again after 2 ms, then every 2 minutes;
            // attempt 1 logs and keeps 2 minutes; attempt 2 logs an error and switches to 5
            // minutes.
            switch (NoOfAttempts)
            {
                case 0:
                    Logger.Log(LogType.Report, 0,
                        $"Could not find any configured OPC Data Access Sources. You must configure an OPC Data Access Source before you can receive alarm or report data.");
                    timer.Change(TimeSpan.FromMilliseconds(2), TimeSpan.FromMinutes(2));
                    break;
                case 1:
                    Logger.Log(LogType.Report, 0, 
                        $"Could not find any configured OPC Data Access Sources. You must configure an OPC Data Access Source before you can receive alarm or report data.\nAnother attempt to load sources will occur in 2 minutes.");
                    timer.Change(TimeSpan.FromMinutes(2), TimeSpan.FromMinutes(2));
                    break;
                case 2:
                    Logger.Log(LogType.Error, 0,
                        $"Could not find any configured OPC Data Access Sources. You must configure an OPC Data Access Source before you can receive alarm or report data.\nAnother attempt to load Sources will occur in 5 minutes \nbut no further loading attempts shall be logged.");
                    ShouldLog = false;
                    timer.Change(TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(5));
                    break;
                default:
                    ShouldLog = false;
                    timer.Change(TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(5));
                    break;
            }

            // Capping at 3 keeps later calls in the default branch and stops the counter from
            // growing.
            if (NoOfAttempts < 3)
            {
                NoOfAttempts += 1;
            }
        }
    }
    
}
