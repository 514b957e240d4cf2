/*
 * Builds, for each test, a world for the OPC runtime to run in. The constructor empties the OPC
 * database and parses a small address space under Plant. It serves that space from a simulated OPC
 * UA server, hosts one OutsidePrograms instance behind two WCF endpoints, and writes both
 * endpoints into the endpoint cache as the Dispatcher and the Reporting runtime. Tests then seed
 * rows with Source and Watchdog, start Manager, and poll what OutsidePrograms recorded through
 * Event or Until. Every host opened here is kept so Dispose can abort it. Dispose stops the
 * manager first, then the server and hosts, and finally empties the cache so no endpoint outlives
 * the test.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Threading.Tasks;
using TELTATRA.BusinessCore.DataAccess;
using TELTATRA.BusinessCore.Discovery;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.BusinessCore.MessageData.Reporting;
using TELTATRA.DataCore.EF;
using TELTATRA.Source.Opc.Business;
using TELTATRA.Source.Opc.Business.Enumerations;
using TELTATRA.Source.Opc.DataAccess.EF;
using TELTATRA.Source.Opc.DataAccess.EF.Entities;
using TELTATRA.Source.Opc.Runtime.Managers;
using TELTATRA.Source.Opc.Runtime.Services;
using TELTATRA.Stubs.OpcServers;
using TELTATRA.Tests.BusinessCore;
using TELTATRA.Tests.OpcDatabase;
using WcfTaskSupport;

namespace TELTATRA.Tests.Runtime
{
    /// <summary>
    /// The Dispatcher's event sink as the runtime's DispatcherEventSink client calls it (only the calls the tests watch).
    /// </summary>
    [ServiceContract(Namespace = RuntimeJobKit.Ns, Name = "IEventSink")]
    public interface IEventSinkProbe
    {
        /// <summary>
        /// WCF routes each incoming message by its Action. These strings, built from Ns and the
        /// IEventSink name, therefore have to equal what the runtime's client sends, or the call is
        /// not matched to this operation.
        /// </summary>
        [OperationContract(Action = RuntimeJobKit.Ns + "/IEventSink/DispatchEvent", ReplyAction = RuntimeJobKit.Ns + "/IEventSink/DispatchEventResponse")]
        void DispatchEvent(Guid strategyId, AlarmEvent alarmEventData);

        [OperationContract(Action = RuntimeJobKit.Ns + "/IEventSink/InvalidateEvent", ReplyAction = RuntimeJobKit.Ns + "/IEventSink/InvalidateEventResponse")]
        void InvalidateEvent(UniqueAlarmId alarmId);

        [OperationContract(Action = RuntimeJobKit.Ns + "/IEventSink/InvalidateAllEvents", ReplyAction = RuntimeJobKit.Ns + "/IEventSink/InvalidateAllEventsResponse")]
        void InvalidateAllEvents(string sourceType, string subSystem, string minorSystem);

        [OperationContract(Action = RuntimeJobKit.Ns + "/IEventSink/ExpireAlarm", ReplyAction = RuntimeJobKit.Ns + "/IEventSink/ExpireAlarmResponse")]
        void ExpireAlarm(UniqueAlarmId alarmId);
    }

    /// <summary>
    /// The Reporting runtime's deliveries as the runtime's ReportingRuntimeClient calls them.
    /// </summary>
    [ServiceContract(Namespace = RuntimeJobKit.Ns, Name = "IReportingRuntime")]
    public interface IReportingProbe
    {
        /// <summary>
        /// As with the event sink, dispatch goes by Action, here built from Ns and the
        /// IReportingRuntime name.
        /// </summary>
        [OperationContract(Action = RuntimeJobKit.Ns + "/IReportingRuntime/DeliverReportDataItems", ReplyAction = RuntimeJobKit.Ns + "/IReportingRuntime/DeliverReportDataItemsResponse")]
        void DeliverReportDataItems(string requestId, DataItem[] items);

        [OperationContract(Action = RuntimeJobKit.Ns + "/IReportingRuntime/DeliverReportAlarmItems", ReplyAction = RuntimeJobKit.Ns + "/IReportingRuntime/DeliverReportAlarmItemsResponse")]
        void DeliverReportAlarmItems(string requestId, AlarmItem[] items);

        [OperationContract(Action = RuntimeJobKit.Ns + "/IReportingRuntime/DeliverAlarmRequest", ReplyAction = RuntimeJobKit.Ns + "/IReportingRuntime/DeliverAlarmRequestResponse")]
        void DeliverAlarmRequest(string requestId, string connectionType, AlarmEvent[] events, bool isFinalResult);

        [OperationContract(Action = RuntimeJobKit.Ns + "/IReportingRuntime/DeliverEmptyAlarmRequest", ReplyAction = RuntimeJobKit.Ns + "/IReportingRuntime/DeliverEmptyAlarmRequestResponse")]
        void DeliverEmptyAlarmRequest(string requestId, string connectionType, string description);
    }

    /// <summary>
    /// What the Dispatcher and the Reporting runtime received, keyed by request id for the deliveries.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class OutsidePrograms : IEventSinkProbe, IReportingProbe
    {
        /// <summary>
        /// The host wraps one shared instance with concurrent calls allowed, so these collections
        /// are concurrent. Events keeps every dispatched event in arrival order and nothing removes
        /// them, so Event's FirstOrDefault finds the earliest match, even one that came before the
        /// wait began.
        /// </summary>
        public readonly ConcurrentQueue<AlarmEvent> Events = new ConcurrentQueue<AlarmEvent>();
        /// <summary>
        /// Data and alarm items are stored under the request id plus "/data" or "/alarm", and alarm
        /// requests under the bare id. A later delivery to the same key overwrites the earlier one,
        /// and an empty alarm request stores its description string instead of an array, so readers
        /// cast by key.
        /// </summary>
        public readonly ConcurrentDictionary<string, object> Deliveries = new ConcurrentDictionary<string, object>();

        public void DispatchEvent(Guid strategyId, AlarmEvent alarmEventData) => Events.Enqueue(alarmEventData);
        /// <summary>
        /// Accepted and dropped, so these calls succeed without leaving a trace.
        /// </summary>
        public void InvalidateEvent(UniqueAlarmId alarmId) { }
        public void InvalidateAllEvents(string sourceType, string subSystem, string minorSystem) { }
        public void ExpireAlarm(UniqueAlarmId alarmId) { }
        public void DeliverReportDataItems(string requestId, DataItem[] items) => Deliveries[requestId + "/data"] = items;
        public void DeliverReportAlarmItems(string requestId, AlarmItem[] items) => Deliveries[requestId + "/alarm"] = items;
        public void DeliverAlarmRequest(string requestId, string connectionType, AlarmEvent[] events, bool isFinalResult) => Deliveries[requestId] = events;
        public void DeliverEmptyAlarmRequest(string requestId, string connectionType, string description) => Deliveries[requestId] = description;
    }

    /// <summary>
    /// The runtime's surroundings for one test: an empty OPC database, a simulated OPC UA server, the Dispatcher and the
    /// Reporting runtime on free ports, found through the endpoint cache; the source manager is stopped at the end.
    /// </summary>
    public sealed class RuntimeJobKit : IDisposable
    {
        /// <summary>
        /// Shared by both probe contracts and every Action string, so one constant keeps them in
        /// step with what the runtime's clients send.
        /// </summary>
        public const string Ns = "TELTATRA.BusinessCore.Interfaces";

        /// <summary>
        /// Every host the kit opens, whether the outside host or hosts from Host, is aborted in
        /// Dispose.
        /// </summary>
        private readonly List<ServiceHost> _hosts = new List<ServiceHost>();
        /// <summary>
        /// Cache appends to this list and saves the whole list each time, so entries accumulate for
        /// the kit's lifetime until Dispose saves an empty one.
        /// </summary>
        private readonly List<ServiceEndpointCacheItem> _cache = new List<ServiceEndpointCacheItem>();

        static RuntimeJobKit()
        {
            // One database file per run: the folder the database tests chose.
            RuntimeHelpers.RunClassConstructor(typeof(OpcDatabaseTests).TypeHandle);
        }

        public RuntimeJobKit()
        {
            // The data access factory is pointed at the EF DalFactory before anything reaches the
            // database. Purge then empties the OPC model, so each test starts without sources,
            // watchdogs or stored policies.
            DalFactoryBase.DalFactoryType = typeof(DalFactory).AssemblyQualifiedName;
            DataLayer<OpcModel>.Purge();
            // These are the values the tests read back: Level 35 lies above the 30 used for the
            // high level alarm, Status 0 is the watchdog item, and Spare supplies the substitution
            // text "spare".
            Space = AddressSpace.Parse(@"{""Plant"":{""Level"":{""type"":""double"",""value"":35},""Status"":{""type"":""int"",""value"":0},""Heartbeat"":{""type"":""int"",""value"":-1},""Spare"":{""type"":""string"",""value"":""spare""}}}");
            // Port 0 lets the simulator take a free port. Endpoint is rebuilt from Server.Port, so
            // a test that restarts the server on Endpoint gets the same address back.
            Server = SimulatedOpcServer.StartUa(Space, "opc.tcp://127.0.0.1:0/Sim");
            Endpoint = $"opc.tcp://127.0.0.1:{Server.Port}/Sim";
            // One service object sits behind both endpoints, so Outside sees sink calls and
            // reporting calls alike.
            var outside = new ServiceHost(Outside);
            var address = WcfTestHost.FreeAddress();
            outside.AddServiceEndpoint(typeof(IEventSinkProbe), Bindings.Create(), address + "/sink");
            outside.AddServiceEndpoint(typeof(IReportingProbe), Bindings.Create(), address + "/reporting");
            Open(outside);
            // Blocking on the async Cache keeps the constructor synchronous and puts both entries
            // in the cache before any test starts the manager.
            Cache("Dispatcher", "IEventSink", address + "/sink").GetAwaiter().GetResult();
            Cache("Reporting", "IReportingRuntime", address + "/reporting").GetAwaiter().GetResult();
        }

        public AddressSpace Space { get; }
        /// <summary>
        /// Settable so a test can dispose the server and start a new one on the same Endpoint.
        /// Dispose then disposes whichever server is current.
        /// </summary>
        public SimulatedOpcServer Server { get; set; }
        public string Endpoint { get; }
        public OutsidePrograms Outside { get; } = new OutsidePrograms();

        /// <summary>
        /// The process's source manager, as the runtime's services reach it.
        /// </summary>
        public ISourceManager Manager { get; } = new OpcConfigurationService().SourceManager;

        /// <summary>
        /// Hosts a runtime service on a free address with the Task support; returns the address.
        /// </summary>
        public string Host<TService, TContract>()
        {
            // WcfTestHost chooses the free address. Keeping the host in _hosts ties its lifetime
            // to the kit.
            _hosts.Add(WcfTestHost.Open<TService, TContract>(out var address));
            return address;
        }

        public TContract Client<TContract>(string address)
        {
            // Same binding as the hosts. TaskSupport is attached to the factory's endpoint before
            // CreateChannel, so it is part of the channel's behaviour.
            var factory = new ChannelFactory<TContract>(Bindings.Create(), new EndpointAddress(address));
            TaskSupport.Attach(factory.Endpoint);
            return factory.CreateChannel();
        }

        /// <summary>
        /// Adds an endpoint of a module of this system to the endpoint cache.
        /// </summary>
        public async Task Cache(string module, string contract, string location, string peerGroup = "")
        {
            // The module is registered under ModuleInfo.System, with the module name passed in
            // both name positions and the contract prefixed with "Tests.". Saving the full list
            // replaces the stored cache, and Refresh makes the singleton pick up the save.
            _cache.Add(new ServiceEndpointCacheItem { Module = new ModuleInformation(ModuleInfo.System, module, peerGroup, module), ContractName = "Tests." + contract, Location = location });
            await ModuleInformationHelper.SaveCacheItemsAsync(_cache);
            ServiceEndpointCache.Singleton.Refresh();
        }

        /// <summary>
        /// An OPC UA source on the simulated server with its health alarm, put into the database behind the licence.
        /// </summary>
        public Guid Source(bool heartbeat = false, bool healthAlarm = true)
        {
            // WriteInterval 1 paces heartbeat writes when heartbeat is true, and the heartbeat
            // item is Plant.Heartbeat of Space. Its Id is set here, so it can be returned and used
            // as ParentId before the save.
            var source = new SourceEntity
            {
                Id = Guid.NewGuid(), Name = "Plant", Description = "", ServerAddress = Endpoint, IsUAServer = true, IsLocalServer = true, Machine = "",
                Username = "", Password = "", FileName = "", EndpointSelectionPolicy = EndpointSelectionPolicyTypes.ConnectUsingUrlOnly,
                EnableHeartbeat = heartbeat, HeartbeatItemName = "ns=2;s=Plant.Heartbeat", WriteInterval = 1,
                CreatedDate = DateTime.Now, LastModifiedDate = DateTime.Now, Version = 1
            };
            // One context per call, so the source and its health alarm go in with a single
            // SaveChanges.
            using (var context = new OpcModel())
            {
                context.SourceEntities.Add(source);
                if (healthAlarm)
                {
                    // Linked through ParentId. Its description and severity 900 are what the
                    // health alarm test expects on the raised event.
                    context.HealthAlarmEntities.Add(new HealthAlarmEntity { Id = Guid.NewGuid(), ParentId = source.Id, Description = "UA server unreachable", Severity = 900, IsEnabled = true, NotificationPolicyId = Guid.NewGuid(), CreatedDate = DateTime.Now, LastModifiedDate = DateTime.Now, Version = 1 });
                }

                context.SaveChanges();
            }

            return source.Id;
        }

        public Guid Watchdog(Guid sourceId, int timeout)
        {
            // Watches Plant.Status. Timeout is in seconds: a timeout of 5 shows up as the event
            // limit "0:00:05" in the watchdog test.
            var watchdog = new WatchdogEntity
            {
                Id = Guid.NewGuid(), ParentId = sourceId, Name = "Pump", ItemId = "ns=2;s=Plant.Status", Timeout = timeout, Severity = 500, Description = "",
                ActiveDescription = "Pump silent", InactiveDescription = "Pump alive", NotificationPolicyId = Guid.NewGuid(), CreatedDate = DateTime.Now, LastModifiedDate = DateTime.Now, Version = 1
            };
            using (var context = new OpcModel())
            {
                context.WatchdogEntities.Add(watchdog);
                context.SaveChanges();
            }

            return watchdog.Id;
        }

        /// <summary>
        /// The first dispatched event of the item (its native id) in the given active state.
        /// </summary>
        public Task<AlarmEvent> Event(string nativeId, bool active, int ms = 30000) =>
            Until(() => Outside.Events.FirstOrDefault(e => e.Alarm?.NativeId == nativeId && e.State.IsActive == active), ms);

        /// <summary>
        /// Calls probe before each 50 ms pause and returns its first non-null result. With the
        /// default 30000 ms that is about 600 tries. On timeout it throws TimeoutException rather
        /// than returning null, because null is the "not yet" signal; that is why T is a class and
        /// why callers return "" or a collection as a plain yes.
        /// </summary>
        public static async Task<T> Until<T>(Func<T> probe, int ms = 30000) where T : class
        {
            var watch = Stopwatch.StartNew();
            // The loop's step is the awaited delay, so elapsed time is checked again after every
            // pause, and a probe that is ready at once returns with no delay.
            for (T found; watch.ElapsedMilliseconds < ms; await Task.Delay(50))
            {
                if ((found = probe()) != null)
                {
                    return found;
                }
            }

            throw new TimeoutException($"Nothing came within {ms} ms.");
        }

        public void Dispose()
        {
            // Blocks until the manager has stopped, while the server and hosts it may be talking
            // to are still up.
            Manager.Stop().GetAwaiter().GetResult();
            // Null-conditional because Server is settable by tests.
            Server?.Dispose();
            foreach (var host in _hosts)
            {
                // Abort ends each host at once, without waiting on channels still open.
                host.Abort();
            }

            // An empty list removes every entry Cache saved, and the refresh clears them from the
            // singleton as well.
            ModuleInformationHelper.SaveCacheItemsAsync(new ServiceEndpointCacheItem[0]).GetAwaiter().GetResult();
            ServiceEndpointCache.Singleton.Refresh();
        }

        private void Open(ServiceHost host)
        {
            // TaskSupport goes on before Open, so it is part of the description the host opens
            // with.
            TaskSupport.Attach(host);
            host.Open();
            _hosts.Add(host);
        }
    }
}
