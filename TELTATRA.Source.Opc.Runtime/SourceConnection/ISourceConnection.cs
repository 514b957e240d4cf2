/*
 * Internal, disposable contract for a live connection to one source. It is started from a source
 * edit and later stopped, and it answers acknowledgements and alarm queries. It is told of
 * watchdog, item, health alarm and heartbeat changes, and it supplies report data and alarm items.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using OpcLabs.EasyOpc.UA.OperationModel;
using OpcLabs.EasyOpc.DataAccess.OperationModel;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.Source.Opc.Business.Sources;
using TELTATRA.Source.Opc.Runtime.DataProviders;
using TELTATRA.BusinessCore.MessageData.Reporting;

namespace TELTATRA.Source.Opc.Runtime.SourceConnection
{
    interface ISourceConnection : IDisposable
    {
        Guid SourceId { get; }
        string SourceName { get; }

        /// <summary>
        /// Start returns a bool result, while Stop returns only a Task.
        /// </summary>
        Task<bool> Start(ISourceEdit source);
        Task Stop();

        Task<GenericResult> Acknowledge(AckRequestData ackRequestData);
        Task<IEnumerable<AlarmEvent>> RequestAlarms(string state, int severity,
            List<Guid> labels);
        void Unsubscribe(string alarmLifetimeId);

        Task InformWatchdogCreated(Guid watchdogId);
        Task InformWatchdogUpdated(Guid watchdogId);
        Task InformWatchdogDeleted(Guid watchdogId);

        Task InformItemsUpdated(Guid sourceId);
        Task InformItemDeleted(Guid itemId);

        Task InformHealthAlarmUpdated(Guid id);
        Task InformHeartbeatUpdated(Guid sourceId);


        /// <summary>
        /// The single data item lookup is synchronous, unlike the alarm item lookup below it.
        /// </summary>
        DataItem GetReportDataItem(ReportItemKey reportItem);
        Task<AlarmItem> GetReportAlarmItem(ReportItemKey reportItem);

        /// <summary>
        /// Returns data items for a group of data providers that share one Guid key.
        /// </summary>
        Collection<DataItem> GetReportDataItems(
            IGrouping<Guid, IDataProvider> group);
    }
}
