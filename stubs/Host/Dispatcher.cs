// Stands in for the product's Dispatcher: serves the IEventSink contract that the runtime's DispatcherEventSink client
// calls and prints every dispatched, invalidated and expired alarm event; a person acknowledges through it. It serves
// its notification policies and labels (IDispatcherConfiguration) from its data file (DispatcherDataFile). Commands:
//   ack <alarmLifetimeId> [comment]      acknowledge the alarm through the runtime's ISourceRuntime.RequestAck
//   unsubscribe <alarmLifetimeId>        silence the alarm through ISourceRuntime.Unsubscribe
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.ServiceModel;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TELTATRA.Dispatcher.Business;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.Source.Opc.Runtime.DispatcherEventSink;

namespace TELTATRA.Stubs.Host
{
    /// <summary>The Dispatcher's notification policies and labels, read from its data file.</summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class DispatcherConfiguration : IDispatcherConfiguration
    {
        private readonly Dictionary<string, List<DispatcherListItem>> _lists;

        public DispatcherConfiguration(string dataFile)
        {
            _lists = JsonConvert.DeserializeObject<Dictionary<string, List<DispatcherListItem>>>(File.ReadAllText(dataFile));
        }

        public List<DispatcherListItem> GetNotificationPolicies() => _lists["NotificationPolicies"];

        public List<DispatcherListItem> GetLabels() => _lists["Labels"];
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    internal sealed class Dispatcher : DispatcherConfiguration, IEventSink
    {
        /// <summary>The source name of each dispatched alarm lifetime, the link name of its acknowledgement.</summary>
        private readonly ConcurrentDictionary<string, string> _sources = new ConcurrentDictionary<string, string>();

        private Dispatcher() : base(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["DispatcherDataFile"]))
        {
        }

        /// <summary>Opens the Dispatcher's service and adds its console commands.</summary>
        public static ServiceHost Open()
        {
            var dispatcher = new Dispatcher();
            Program.Commands["ack"] = dispatcher.Ack;
            Program.Commands["unsubscribe"] = args => Core.CallRuntime<ISourceRuntime>(async r =>
            {
                await r.Unsubscribe(new UniqueAlarmId { AlarmLifetimeId = Id(args, "unsubscribe <alarmLifetimeId>") });
                Console.WriteLine($"Unsubscribed {args[0]}");
            });
            return Core.Open(dispatcher, "DispatcherBaseAddress");
        }

        /// <summary>One line about an alarm event: lifetime, source and item, condition, state, value and severity.</summary>
        internal static string Describe(AlarmEvent e) =>
            $"{e.AlarmLifetimeId} {e.Alarm?.SourceName}/{e.Alarm?.Name} ({e.Alarm?.NativeId}) {e.Condition?.Name} {e.Condition?.Category} {e.Condition?.LimitOperator} {e.Condition?.Limit}: "
            + $"{(e.State?.IsActive == true ? "active" : "inactive")}, {(e.State?.IsAcked == true ? "acked" : "unacked")}{(e.State?.IsSuppressed == true ? ", suppressed" : "")}, "
            + $"value {e.Vtq?.Value} {e.Condition?.EngineeringUnits} ({e.Vtq?.Quality} at {e.Vtq?.EventTime:T}), severity {e.Condition?.Severity}"
            + (string.IsNullOrEmpty(e.Actor) ? "" : $", by {e.Actor}: {e.Comment}");

        public void DispatchEvent(Guid strategyId, AlarmEvent alarmEventData)
        {
            _sources[alarmEventData.AlarmLifetimeId] = alarmEventData.Alarm?.SourceName;
            Console.WriteLine($"Dispatcher: event {Describe(alarmEventData)}, notification policy {strategyId}");
        }

        public Task DispatchEventAsync(Guid strategyId, AlarmEvent alarmEventData)
        {
            DispatchEvent(strategyId, alarmEventData);
            return Task.CompletedTask;
        }

        public void InvalidateEvent(UniqueAlarmId alarmId) => Console.WriteLine($"Dispatcher: invalidated {alarmId?.AlarmLifetimeId} {alarmId?.LinkName}");

        public Task InvalidateEventAsync(UniqueAlarmId alarmId)
        {
            InvalidateEvent(alarmId);
            return Task.CompletedTask;
        }

        public void InvalidateAllEvents(string sourceType, string subSystem, string minorSystem) =>
            Console.WriteLine($"Dispatcher: invalidate all events of source type '{sourceType}', subsystem '{subSystem}', minor system '{minorSystem}'");

        public Task InvalidateAllEventsAsync(string sourceType, string subSystem, string minorSystem)
        {
            InvalidateAllEvents(sourceType, subSystem, minorSystem);
            return Task.CompletedTask;
        }

        public void ExpireAlarm(UniqueAlarmId alarmId) => Console.WriteLine($"Dispatcher: expired {alarmId?.AlarmLifetimeId} {alarmId?.LinkName}");

        public Task ExpireAlarmAsync(UniqueAlarmId alarmId)
        {
            ExpireAlarm(alarmId);
            return Task.CompletedTask;
        }

        private static string Id(string[] args, string usage) => args.Length > 0 ? args[0] : throw new ArgumentException("Usage: " + usage);

        /// <summary>Acknowledges as a person does at the Dispatcher: the user of this console is the actor.</summary>
        private void Ack(string[] args)
        {
            var id = Id(args, "ack <alarmLifetimeId> [comment]");
            _sources.TryGetValue(id, out var source);
            var request = new AckRequestData
            {
                AlarmId = new UniqueAlarmId { AlarmLifetimeId = id, LinkName = source },
                Actor = Environment.UserName,
                Comment = string.Join(" ", args, 1, args.Length - 1)
            };
            GenericResult result = null;
            Core.CallRuntime<ISourceRuntime>(async r => result = await r.RequestAck(request));
            Console.WriteLine(result.Succeeded ? $"Acknowledged {id} as {request.Actor}" : $"Not acknowledged {id}: {result.Error}");
        }
    }
}
