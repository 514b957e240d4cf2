/*
 * Two contracts for reaching an alarm dispatcher. IDispatcherProxy exposes task-returning
 * operations to dispatch, invalidate and expire alarm events. IDispatcherProxyHelper offers one
 * Try operation for each of these, reporting success as a bool instead.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.BusinessCore.MessageData;

namespace TELTATRA.Source.Opc.Runtime.Proxies
{
    public interface IDispatcherProxy
    {
        ILogger Logger { get; set; }
        IDispatcherProxyHelper Helper { get; set; }

        Task InvalidateEvent(UniqueAlarmId id);
        /// <summary>
        /// Only dispatch returns a GenericResult; the other four operations return a bare Task.
        /// </summary>
        Task<GenericResult> InvokeDispatcher(AlarmEvent alarmEvent, Guid strategyId);
        Task InvalidateApplicationEvents(string applicationName);
        Task InvalidateAllEvents();
        Task ExpireAlarm(UniqueAlarmId uniqueAlarmId);
    }

    public interface IDispatcherProxyHelper
    {
        Task<bool> TryInvokeInvalidateAllEvents();
        Task<bool> TryInvokeInvalidateApplicationEvents(
            string applicationName);
        Task<bool> TryInvalidateEvent(UniqueAlarmId id);
        Task<bool> TryDispatchEvent(AlarmEvent alarmEvent, Guid strategyId);
        Task<bool> TryExpireAlarm(UniqueAlarmId alarmId);
    }
}
