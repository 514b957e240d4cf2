/*
 * Forwards alarm event operations to the dispatcher through a helper and turns the helper's
 * boolean outcome into log entries. Only InvokeDispatcher reports failure to its caller, as a
 * GenericResult with a resource message. The invalidate and expire calls log a warning and
 * complete normally.
 */
using System;
using System.Threading.Tasks;

using TELTATRA.BusinessCore.Helpers;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.Source.Opc.Business.Resources;

namespace TELTATRA.Source.Opc.Runtime.Proxies
{
    public class DispatcherProxy : IDispatcherProxy
    {
        private ILogger          _logger;
        private IDispatcherProxyHelper _helper;
        /// <summary>
        /// Logger and Helper are created on first access unless replaced through their setters.
        /// </summary>
        public  ILogger Logger { get => _logger ?? (_logger = new RuntimeLogger()); set => _logger = value; } 
        public IDispatcherProxyHelper Helper { get => _helper ?? (_helper = new DispatcherProxyHelper()); set => _helper = value; }

        public async Task InvalidateEvent(UniqueAlarmId id)
        {
            // A false result is logged with the alarm lifetime id and not rethrown.
            if (!await Helper.TryInvalidateEvent(id))
            {
                Logger.Log(LogType.Warning, $"Unable to invalidate event with alarm life time id {id.AlarmLifetimeId}");
            }
        }

        public async Task<GenericResult> InvokeDispatcher(AlarmEvent alarmEvent, Guid strategyId)
        {
            // This entry is written before the attempt, so every dispatch try is logged, whether
            // or not it succeeds.
            Logger.Log(LogType.Information, $"Attempting to dispatch event with alarm life time id {alarmEvent.AlarmLifetimeId}");
            if (await Helper.TryDispatchEvent(alarmEvent, strategyId))
            {
                return new GenericResult(true);
            }

            Logger.Log(LogType.Error, $"Unable to dispatch event with alarm life time id {alarmEvent.AlarmLifetimeId}");
            return new GenericResult(OpcStringResources.Error_UnableToDispatchEvent);
        }

        public async Task InvalidateApplicationEvents(string applicationName)
        {
            // The application name is handed to the helper unchanged.
            if (!await Helper.TryInvokeInvalidateApplicationEvents(applicationName))
            {
                Logger.Log(LogType.Warning, $"Unable to invalidate application event with application name {applicationName}");
            }
        }

        public async Task InvalidateAllEvents()
        {
            if (!await Helper.TryInvokeInvalidateAllEvents())
            {
                Logger.Log(LogType.Warning, $"Unable to invalidate all events");
            }
        }

        public async Task ExpireAlarm(UniqueAlarmId alarmId)
        {
            if (!await Helper.TryExpireAlarm(alarmId))
            {
                Logger.Log(LogType.Warning, $"Unable to expire event with alarm life time id {alarmId.AlarmLifetimeId}");
            }
        }
    }
}
