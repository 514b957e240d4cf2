// Stands in for the product's Reporting runtime: serves the IReportingRuntime contract that the runtime's
// ReportingRuntimeClient calls and prints the alarm-request results, report data items and report alarm items that the
// runtime delivers (report pushing and pulling, which the runtime never calls, are not played). Commands:
//   report [data|alarm] <itemId>[:index] ...   ask the runtime for report items (ISourceRuntime.RequestReportItems)
//   alarms <state> <severity>                  ask the runtime for its alarms (ISourceRuntime.RequestAlarms)
//   status                                     ask the runtime for its health (IModuleHealth.GetModuleHealthStatus)
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.BusinessCore.MessageData.Reporting;
using TELTATRA.Source.Opc.Runtime.ReportingRuntimeClient;

namespace TELTATRA.Stubs.Host
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    internal sealed class Reporting : IReportingRuntime
    {
        private Reporting()
        {
        }

        /// <summary>Opens the Reporting runtime's service and adds its console commands.</summary>
        public static ServiceHost Open()
        {
            Program.Commands["report"] = RequestReportItems;
            Program.Commands["alarms"] = args =>
            {
                if (args.Length != 2)
                    throw new ArgumentException("Usage: alarms <state> <severity>, state Active, Inactive, Acknowledged or Unacknowledged (any other word: all)");
                var requestId = Guid.NewGuid().ToString();
                Core.CallRuntime<ISourceRuntime>(r => r.RequestAlarms(requestId, "", args[0], int.Parse(args[1])));
                Console.WriteLine($"Asked the runtime for its {args[0]} alarms of severity {args[1]} (request {requestId})");
            };
            Program.Commands["status"] = args => Core.CallRuntime<IModuleHealth>(async h =>
            {
                var status = await h.GetModuleHealthStatus();
                Console.WriteLine($"Runtime {status.Module?.FriendlyName} status {status.Status}: {status.Details}");
            });
            return Core.Open(new Reporting(), "ReportingBaseAddress");
        }

        public void DeliverAlarmRequest(string requestId, string connectionType, AlarmEvent[] events, bool isFinalResult)
        {
            Console.WriteLine($"Reporting: {events?.Length ?? 0} alarms for request {requestId}{(isFinalResult ? " (final)" : "")}");
            foreach (var e in events ?? new AlarmEvent[0])
                Console.WriteLine("  " + Dispatcher.Describe(e));
        }

        public Task DeliverAlarmRequestAsync(string requestId, string connectionType, AlarmEvent[] events, bool isFinalResult)
        {
            DeliverAlarmRequest(requestId, connectionType, events, isFinalResult);
            return Task.CompletedTask;
        }

        public void DeliverEmptyAlarmRequest(string requestId, string connectionType, string description) =>
            Console.WriteLine($"Reporting: no alarms for request {requestId}: {description}");

        public Task DeliverEmptyAlarmRequestAsync(string requestId, string connectionType, string description)
        {
            DeliverEmptyAlarmRequest(requestId, connectionType, description);
            return Task.CompletedTask;
        }

        public void DeliverReportDataItems(string requestId, DataItem[] items)
        {
            Console.WriteLine($"Reporting: {items?.Length ?? 0} data items for request {requestId}");
            foreach (var i in items ?? new DataItem[0])
                Console.WriteLine($"  {i.Type} {i.ItemInfo?.SourceName}/{i.ItemInfo?.Name} ({i.ItemInfo?.NativeId}) [{i.Index}] = {i.Vtq?.Value} {i.EngineeringUnits} ({i.Vtq?.Quality} at {i.Vtq?.EventTime:T}){Outcome(i.GenericResult)}");
        }

        public Task DeliverReportDataItemsAsync(string requestId, DataItem[] items)
        {
            DeliverReportDataItems(requestId, items);
            return Task.CompletedTask;
        }

        public void DeliverReportAlarmItems(string requestId, AlarmItem[] items)
        {
            Console.WriteLine($"Reporting: {items?.Length ?? 0} alarm items for request {requestId}");
            foreach (var i in items ?? new AlarmItem[0])
                Console.WriteLine($"  {i.Type} {i.ItemInfo?.SourceName}/{i.ItemInfo?.Name} ({i.ItemInfo?.NativeId}) [{i.Index}] {i.ConditionInfo?.Name} severity {i.ConditionInfo?.Severity}: "
                    + $"{(i.State?.IsActive == true ? "active" : "inactive")}, {(i.State?.IsAcked == true ? "acked" : "unacked")}, value {i.Vtq?.Value} {i.EngineeringUnits} ({i.Vtq?.Quality})"
                    + (string.IsNullOrEmpty(i.Actor) ? "" : $", by {i.Actor}: {i.Comment}") + Outcome(i.GenericResult));
        }

        public Task DeliverReportAlarmItemsAsync(string requestId, AlarmItem[] items)
        {
            DeliverReportAlarmItems(requestId, items);
            return Task.CompletedTask;
        }

        public void PushReport(string reportEventId, Guid reportId, Guid connectionId, string connectionType) => throw NotPlayed();

        public Task PushReportAsync(string reportEventId, Guid reportId, Guid connectionId, string connectionType) => throw NotPlayed();

        public void InformReportPushResult(string reportEventId, GenericResult result) => throw NotPlayed();

        public Task InformReportPushResultAsync(string reportEventId, GenericResult result) => throw NotPlayed();

        public void PullReportByName(string reportName, string requestId, string connectionType) => throw NotPlayed();

        public Task PullReportByNameAsync(string reportName, string requestId, string connectionType) => throw NotPlayed();

        public void PullReportByNumber(int reportNumber, string requestId, string connectionType) => throw NotPlayed();

        public Task PullReportByNumberAsync(int reportNumber, string requestId, string connectionType) => throw NotPlayed();

        public void PullReportItemsByName(string reportName, string requestId, string connectionType, int[] reportItems) => throw NotPlayed();

        public Task PullReportItemsByNameAsync(string reportName, string requestId, string connectionType, int[] reportItems) => throw NotPlayed();

        public void PullReportItemsByNumber(int reportNumber, string requestId, string connectionType, int[] reportItems) => throw NotPlayed();

        public Task PullReportItemsByNumberAsync(int reportNumber, string requestId, string connectionType, int[] reportItems) => throw NotPlayed();

        public void RequestAlarms(string requestId, string connectionType, string state, int severity) => throw NotPlayed();

        public Task RequestAlarmsAsync(string requestId, string connectionType, string state, int severity) => throw NotPlayed();

        public void RequestAlarmsWithLabel(string requestId, string connectionType, string state, int severity, string[] labelNames) => throw NotPlayed();

        public Task RequestAlarmsWithLabelAsync(string requestId, string connectionType, string state, int severity, string[] labelNames) => throw NotPlayed();

        public void RequestAlarmsWithLabelIds(string requestId, string connectionType, string state, int severity, Guid[] labelIds) => throw NotPlayed();

        public Task RequestAlarmsWithLabelIdsAsync(string requestId, string connectionType, string state, int severity, Guid[] labelIds) => throw NotPlayed();

        private static NotSupportedException NotPlayed() => new NotSupportedException("The Reporting stand-in only takes what the runtime delivers.");

        private static string Outcome(GenericResult result) => result == null || result.Succeeded ? "" : $", failed: {result.Error}";

        /// <summary>Asks for the items, keyed "id" or "id:index" (index 0 when left out), of the type in the first word (Data unless it is "alarm").</summary>
        private static void RequestReportItems(string[] args)
        {
            var type = args.FirstOrDefault()?.ToLowerInvariant();
            var keys = args.Skip(type == "data" || type == "alarm" ? 1 : 0).Select(a => a.Split(':'))
                .Select(k => new ReportItemKey { Id = Guid.Parse(k[0]), Index = k.Length > 1 ? int.Parse(k[1]) : 0, Type = type == "alarm" ? "Alarm" : "Data" })
                .ToList();
            if (keys.Count == 0)
                throw new ArgumentException("Usage: report [data|alarm] <itemId>[:index] ...");
            var requestId = Guid.NewGuid().ToString();
            Core.CallRuntime<ISourceRuntime>(r => r.RequestReportItems(requestId, new Collection<ReportItemKey>(keys)));
            Console.WriteLine($"Asked the runtime for {keys.Count} report items (request {requestId})");
        }
    }
}
