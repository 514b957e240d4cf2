/*
 * Sends alarm event operations to event sink services through a shared invoker and reduces each
 * outcome to its Succeeded flag. Every operation uses TryInvokeAllAsync; only dispatch also
 * reports its outcome to the health manager.
 */
using System;
using System.Threading.Tasks;

using TELTATRA.BusinessCore.Discovery;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.Source.Opc.Business;
using TELTATRA.Source.Opc.Runtime.DispatcherEventSink;
using TELTATRA.Source.Opc.Runtime.Health;

namespace TELTATRA.Source.Opc.Runtime.Proxies
{
    public class DispatcherProxyHelper : IDispatcherProxyHelper
    {
        private IInvoker<IEventSink, EventSinkClient> _invoker;
        /// <summary>
        /// Built on first access for IEventSink clients with module information for
        /// ModuleInfo.System; the setter can supply another invoker.
        /// </summary>
        public  IInvoker<IEventSink, EventSinkClient> Invoker { get => _invoker                  ?? (_invoker = new Invoker<IEventSink, EventSinkClient>(new ModuleInformation(ModuleInfo.System))); set => _invoker = value; }

        public async Task<bool> TryInvokeInvalidateApplicationEvents(string applicationName)
        {
            // Passes the literal OPC and this module's peer group along with the application name.
            var result = await Invoker.TryInvokeAllAsync(client => client.InvalidateAllEventsAsync("OPC", ModuleInfo.PeerGroup, applicationName));
            return result.Succeeded;
        }
        public async Task<bool> TryInvokeInvalidateAllEvents()
        {
            // Makes the same call as the application variant, with string.Empty as the application
            // name.
            return await TryInvokeInvalidateApplicationEvents(string.Empty);
        }

        public async Task<bool> TryInvalidateEvent(UniqueAlarmId id)
        {
            var result = await Invoker.TryInvokeAllAsync(client => client.InvalidateEventAsync(id));
            return result.Succeeded;
        }
        public async Task<bool> TryDispatchEvent(AlarmEvent alarmEvent, Guid strategyId)
        {
            var result = await Invoker.TryInvokeAllAsync(client => client.DispatchEventAsync(strategyId, alarmEvent));
            // The health manager receives every dispatch outcome, both success and failure.
            HealthManager.Singleton.UpdateTryDispatchResult(result.Succeeded);
            return result.Succeeded;
        }

        public async Task<bool> TryExpireAlarm(UniqueAlarmId alarmId)
        {
            var result = await Invoker.TryInvokeAllAsync(client => client.ExpireAlarmAsync(alarmId));
            return result.Succeeded;
        }
    }
}
