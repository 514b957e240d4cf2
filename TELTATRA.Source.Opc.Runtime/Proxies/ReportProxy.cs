/*
 * Delivers alarm request results and report items to the reporting runtime through an invoker.
 * Alarm request results go through TryInvokePreferredAsync, while data and alarm items go through
 * TryInvokeAllAsync. Any unsuccessful invocation is logged as an error and not rethrown.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using TELTATRA.BusinessCore.Discovery;
using TELTATRA.BusinessCore.Helpers;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.BusinessCore.MessageData.Reporting;
using TELTATRA.Source.Opc.Business;
using TELTATRA.Source.Opc.Business.Resources;

namespace TELTATRA.Source.Opc.Runtime.Proxies
{
    using TELTATRA.Source.Opc.Runtime.ReportingRuntimeClient;

    public class ReportProxy : IReportProxy
    {
        /// <summary>
        /// The logger is created with the object, unlike the invoker, which is built on first
        /// access.
        /// </summary>
        public ILogger Logger { get; set; } = new RuntimeLogger();

        private IInvoker<IReportingRuntime, ReportingRuntimeClient> _invoker;
        public IInvoker<IReportingRuntime, ReportingRuntimeClient> Invoker
        {
            // Built on first access for IReportingRuntime clients with module information for
            // ModuleInfo.System; the setter replaces it.
            get => _invoker ?? (_invoker =
                new Invoker<IReportingRuntime, ReportingRuntimeClient>(new ModuleInformation(ModuleInfo.System)));
            set => _invoker = value;
        }

        public async Task RequestReport(string requestId, string connectionType, List<AlarmEvent> alarms)
        {
            // An empty alarm list is sent as an empty-result delivery carrying the no-results
            // resource message; otherwise the list is copied to an array and sent with the flag
            // true. Example: zero alarms call DeliverEmptyAlarmRequestAsync, while three alarms
            // call DeliverAlarmRequestAsync with a three-element array.
            var result = await Invoker.TryInvokePreferredAsync(report =>
                alarms.Count == 0
                    ? report.DeliverEmptyAlarmRequestAsync(requestId, connectionType,
                        OpcStringResources.Error_AlarmRequestReturnedNoResults)
                    : report.DeliverAlarmRequestAsync(requestId, connectionType, alarms.ToArray(), true));

            if (!result.Succeeded)
            {
                Logger.Log(LogType.Error, "Unable to deliver alarm request result to Reporting Module.");
            }
        }

        public async Task DeliverReportDataItems(string requestId, Collection<DataItem> dataItems)
        {
            // A null collection returns without sending or logging; an empty one is still sent as
            // an empty array.
            if (dataItems == null)
            {
                return;
            }
            var result = await Invoker.TryInvokeAllAsync(client => client.DeliverReportDataItemsAsync(requestId, dataItems.ToArray()));
            if (!result.Succeeded)
            {
                Logger.Log(LogType.Error, $"Unable to report data items with request id {requestId}");
            }
        }

        public async Task DeliverReportAlarmItems(string requestId, Collection<AlarmItem> alarmItems)
        {
            // Null is handled as in DeliverReportDataItems: nothing is sent and nothing is logged.
            if (alarmItems == null)
            {
                return;
            }
            var result = await Invoker.TryInvokeAllAsync(client => client.DeliverReportAlarmItemsAsync(requestId, alarmItems.ToArray()));
            if (!result.Succeeded)
            {
                Logger.Log(LogType.Error, $"Unable to report alarm items with request id {requestId}");
            }
        }
    }
}
