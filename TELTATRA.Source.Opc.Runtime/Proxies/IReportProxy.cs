/*
 * Contract for passing report traffic to a reporting runtime. A report request carries a request
 * id, a connection type and a list of alarms, and data or alarm items are delivered under a
 * request id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.BusinessCore.MessageData.Reporting;
using TELTATRA.Source.Opc.Business.Enumerations;
using TELTATRA.Source.Opc.Runtime.ReportingRuntimeClient;

namespace TELTATRA.Source.Opc.Runtime.Proxies
{
    public interface IReportProxy
    {
        ILogger Logger { get; set; }
        /// <summary>
        /// Typed over the IReportingRuntime service contract and its client class.
        /// </summary>
        IInvoker<IReportingRuntime, ReportingRuntimeClient.ReportingRuntimeClient> Invoker { set; get; }
        Task RequestReport(string requestId, string connectionType, List<AlarmEvent> alarms);
        Task DeliverReportDataItems(string requestId, System.Collections.ObjectModel.Collection<DataItem> dataItems);
        Task DeliverReportAlarmItems(string requestId, System.Collections.ObjectModel.Collection<AlarmItem> alarmItems);
    }
}
