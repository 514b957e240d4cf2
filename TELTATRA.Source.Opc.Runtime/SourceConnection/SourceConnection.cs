using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Linq;
using System.Threading.Tasks;
using TELTATRA.BusinessCore.Enumerations;
using TELTATRA.BusinessCore.EventArguments;
using TELTATRA.BusinessCore.Factories;
using TELTATRA.BusinessCore.Helpers;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.BusinessCore.MessageData.Reporting;
using TELTATRA.Source.Opc.Business.Enumerations;
using TELTATRA.Source.Opc.Business.Interfaces;
using TELTATRA.Source.Opc.Business.Items; 
using TELTATRA.Source.Opc.Business.Resources; 
using TELTATRA.Source.Opc.Business.Sources;
using TELTATRA.Source.Opc.Runtime.Alarms;
using TELTATRA.Source.Opc.Runtime.DataProviders;
using TELTATRA.Source.Opc.Runtime.Helpers;
using TELTATRA.Source.Opc.Runtime.Heartbeat;
using TELTATRA.Source.Opc.Runtime.OpcUaClient;

namespace TELTATRA.Source.Opc.Runtime.SourceConnection
{
    /// <summary>
    /// Class used for creating and maintaining connections to all sources that are configured, and
    /// retrieving necessary information (input values, output values, configured alarms, etc.) for
    /// communicating with those sources. This class handles managing and maintaining the OPC(UA) Client for a
    /// specific source as well
    /// </summary>
    internal class SourceConnection : ISourceConnection, IDisposable, IClientProvider
    {
        /// <summary>
        /// The OPC Client used for connecting to the source
        /// </summary>
        private IWin911OpcDaClient _opcClient;

        /// <summary>
        /// Used for lock when modifying watchdogs
        /// </summary>
        private readonly object _watchdogsLock = new object();

        /// <summary>
        /// AlarmId field created by Watchdog is unique across all watchdogs
        /// </summary>
        public ConcurrentDictionary<Guid, IWatchdog> Watchdogs { get; } = new ConcurrentDictionary<Guid, IWatchdog>();

        /// <summary>
        /// AlarmId field created by Alarm is unique across all Alarms
        /// </summary>
        public ConcurrentDictionary<Guid, IAlarm> Alarms { get; } = new ConcurrentDictionary<Guid, IAlarm>();
        /// <summary>
        /// Keyed by the item's BusinessObjectId. An entry exists only for items whose full ItemEdit
        /// has been loaded and produced at least one alarm.
        /// </summary>
        public ConcurrentDictionary<Guid, AlarmItemInfo> AlarmItemInfos { get; } = new ConcurrentDictionary<Guid, AlarmItemInfo>();
        /// <summary>
        /// Lightweight views of items that are subscribed but not yet loaded from the database,
        /// keyed by item Id. An entry leaves this collection when the first data update for one of
        /// its alarms triggers LoadItem, or when the item is invalidated.
        /// </summary>
        public ConcurrentDictionary<Guid, IItemLightView> ItemsPendingToLoad { get; } = new ConcurrentDictionary<Guid, IItemLightView>();

        /// <summary>
        /// Gets or sets the public identifier for the source
        /// </summary>
        public Guid SourceId { get; private set; }

        /// <summary>
        /// Gets or sets the public name for the source
        /// </summary>
        public string SourceName { get; private set; }

        /// <summary>
        /// Gets or sets the health alarm object
        /// </summary>
        public HealthAlarm HealthAlarm { get; private set; }

        /// <summary>
        /// Gets or sets the heartbeat object
        /// </summary>
        public IHeartbeat Heartbeat { get; private set; }

        public IObjectFactory<IHealthAlarmEdit> HealthAlarmEditFactory { get; set; } = new GenericObjectFactory<HealthAlarmEdit, IHealthAlarmEdit>();
        public IObjectFactory<IWatchdogEdit> WatchdogEditFactory { get; set; } = new GenericObjectFactory<WatchdogEdit, IWatchdogEdit>();
        public IObjectFactory<ISourceEdit> SourceViewFactory { get; set; } = new GenericObjectFactory<SourceView, ISourceEdit>();
        public IObjectFactory<IItemEdit> ItemEditFactory { get; set; } = new GenericObjectFactory<ItemEdit, IItemEdit>();
        public ILogger Logger
        {
            get
            {
                // If a logger hasn't been injected, create a default one
                return _logger ?? (_logger = new RuntimeLogger());
            }
            set => _logger = value;
        }

        /// <summary>
        /// Gets or sets the client factory
        /// </summary>
        public IClientFactory ClientFactory 
        { 
            get
            {
                return _clientFactory ?? (_clientFactory = new ClientFactory());
            } 
            set => _clientFactory = value; 
        }
    
        /// <summary>
        /// Gets or sets the alarm factory
        /// </summary>
        public IAlarmFactory AlarmFactory 
        { 
            get
            {
                return _alarmFactory ?? (_alarmFactory = new AlarmFactory());
            } 
            set => _alarmFactory = value; 
        }

        /// <summary>
        /// Gets or sets the alarm id generator
        /// </summary>
        public IAlarmLifetimeIdGenerator AlarmLifetimeIdGenerator 
        { 
            get
            {
                return _alarmLifetimeIdGenerator ?? (_alarmLifetimeIdGenerator = new AlarmLifetimeIdGenerator());
            } 
            set => _alarmLifetimeIdGenerator = value; 
        }

        /// <summary>
        /// Gets or sets func for creating health alarm.
        /// </summary>
        public Func<IHealthAlarmEdit, string, HealthAlarm> CreateHealthAlarmInstance { get; set; } =
            (healthAlarmEdit, sourceName) => new HealthAlarm(
                healthAlarmEdit, 
                sourceName 
            );

        /// <summary>
        /// Gets or sets func for creating heartbeat.
        /// </summary>
        public Func<ISourceEdit, IClientProvider, IHeartbeat> CreateHeartbeatInstance { get; set; } =
            (sourceEdit, clientProvider) => new Heartbeat.Heartbeat(
                sourceEdit,
                clientProvider
            );

        /// <summary>
        /// DateTime, used for limiting re-fetching items on each 'UpdateItems' call
        /// </summary>
        private DateTime _lastItemsUpdate = new DateTime(2000, 1, 1);
        private IClientFactory _clientFactory;
        private PartitionedChannel<ClientReceivedDataDto> _partitionedVtqChannel;
        /// <summary>
        /// appSettings key read by InitializeVTQProducerConsumers. A missing, unparsable or
        /// out-of-range value falls back as described there.
        /// </summary>
        private const string ConsumerCountConfigurationKey = "VTQConsumerCount";
        private IAlarmFactory _alarmFactory;
        private IAlarmLifetimeIdGenerator _alarmLifetimeIdGenerator;
        private ILogger _logger;


        /// <summary>
        /// Starts the SourceAccessService
        /// </summary>
        /// <param name="source">Configuration of source to access</param>
        /// <returns>Whether it started successfully or not</returns>
        public async Task<bool> Start(ISourceEdit source)
        {
            // SourceId and SourceName are set first because CreateWatchdogs, CreateAlarms and the
            // health alarm read them.
            SourceId = source.Id;
            SourceName = source.Name;
            // The database retains the password so remove it here in case the returned message is logged.
            Logger.AddToRedactedList(source.Password);

            // A null client ends the start with false, before any handler is attached or the
            // channel exists.
            _opcClient = ClientFactory.GetWin911OpcClient(source);
            if (_opcClient == null)
            {
                return false;
            }
            
            // The data handler and the channel are set up before the client starts.
            // OnClientReceivedData enqueues into _partitionedVtqChannel without a null check, so
            // an update raised during Start would otherwise fail.
            _opcClient.ClientReceivedData += OnClientReceivedData;
            InitializeVTQProducerConsumers();
            if (!_opcClient.Start())
            {
                return false;
            }

            // The connection-status handler is attached only after the client has started
            // successfully.
            _opcClient.OpcServerConditionChanged += OnServerConnectionStatusChanged;
            await CreateItemAlarms();
            CreateWatchdogs(source.WatchdogCollection);

            // The heartbeat must exist before CreateHealthAlarm, which reads Heartbeat.IsEnabled
            // and Heartbeat.ItemName.
            Heartbeat = CreateHeartbeatInstance(source, this);
            Heartbeat.StartHeartbeat();

            // Only UA sources get a health alarm. When none is configured, FirstOrDefault passes
            // null.
            if (source.IsUAServer)
            {
                CreateHealthAlarm(source.HealthAlarmCollection.FirstOrDefault());
            }

            return true;
        }

        /// <summary>
        /// Initialize partitionedVtqChannel. PartitionedChannel manages the processing of ClientReceivedDataDto for alarms under an Item.
        /// </summary>
        private void InitializeVTQProducerConsumers()
        {
            // Configurable Consumer Count
            string partitionConsumerCount = ConfigurationManager.AppSettings.Get(ConsumerCountConfigurationKey);
            // Range rules: values below 1 become 1, and values above the processor count become
            // the processor count. A missing key or non-numeric text becomes 2, which is not
            // capped. On an 8-core host, "16" gives 8, "0" or "-3" gives 1, and "abc" gives 2.
            if (int.TryParse(partitionConsumerCount, out int consumerCount))
            {
                if (consumerCount < 1)
                {
                    // _logger is used directly here. It is non-null only because Start already
                    // read the Logger property when redacting the password.
                    _logger.Log(LogType.General, $"{partitionConsumerCount} less than 1, setting {ConsumerCountConfigurationKey} to 1");
                    consumerCount = 1;
                }
                else if (consumerCount > Environment.ProcessorCount)
                {
                    _logger.Log(
                        LogType.General,
                        $"{partitionConsumerCount} greater than number of processors, setting {ConsumerCountConfigurationKey} to {Environment.ProcessorCount}"
                    );
                    consumerCount = Environment.ProcessorCount;
                }
            }
            else
            {
                _logger.Log(LogType.General, $"Unable to parse {ConsumerCountConfigurationKey} value:{partitionConsumerCount}, setting to 2");
                consumerCount = 2;
            }

            // The partition key is the OPC item id, so every update for one item carries the same
            // key. Each dequeued dto is handled by HandleClientReceivedData.
            _partitionedVtqChannel = new PartitionedChannel<ClientReceivedDataDto>(consumerCount,
                (x) =>
                {
                    return x.ItemId;
                },
                HandleClientReceivedData
            );
        }

        /// <summary>
        /// Stops the SourceAccessService
        /// </summary>
        public async Task Stop()
        {
            // Handlers are detached and the consumers stopped before the client is stopped, so no
            // new updates are queued or processed during shutdown.
            // A source whose start failed has no client or channel yet.
            if (_opcClient != null)
            {
                _opcClient.OpcServerConditionChanged -= OnServerConnectionStatusChanged;
                _opcClient.ClientReceivedData -= OnClientReceivedData;
            }

            _partitionedVtqChannel?.StopConsumers();
            _opcClient?.Stop();

            //Stop all created alarms
            if(HealthAlarm != null) await HealthAlarm.Stop();
            Heartbeat?.Stop();
            IEnumerable<Guid> watchdogGuids;
            // ConcurrentDictionary.Keys returns a snapshot, so InvalidateWatchdogs can remove
            // entries while walking this list.
            lock (_watchdogsLock)
            {
                watchdogGuids = Watchdogs.Keys;
            }
            await InvalidateWatchdogs(watchdogGuids);
        }

        /// <summary>
        /// Acknowledge an alarm
        /// </summary>
        /// <param name="ackRequestData">AckRequestData message containing alarmId to ack, actor and comment.</param>
        /// <returns>Asynchronous result calling the function. Returns GenericResult indicating success or failure.</returns>
        public async Task<GenericResult> Acknowledge(AckRequestData ackRequestData)
        {
            // The health alarm is matched first, by lifetime id, ignoring case. With no health
            // alarm, the argument is null and Equals returns false, so the lookup falls through to
            // watchdogs and alarms.
            if (ackRequestData.AlarmId.AlarmLifetimeId.Equals(
                HealthAlarm?.CurrentAlarm.AlarmLifetimeId, StringComparison.InvariantCultureIgnoreCase))
            {
                return await AcknowledgeHealthAlarm(ackRequestData);
            }
            // Lifetime ids are mapped back to the business object id, which keys both Watchdogs
            // and Alarms. Watchdogs are checked before alarms.
            var alarmId = AlarmLifetimeIdGenerator.GetBusinessObjectId(ackRequestData.AlarmId.AlarmLifetimeId);

            if (Watchdogs.TryGetValue(alarmId, out var watchdog))
            {
                return await watchdog.Acknowledge(ackRequestData.Actor, ackRequestData.Comment);
            }

            if (!Alarms.TryGetValue(alarmId, out var alarm))
            {
                return new GenericResult(
                    string.Format(OpcStringResources.Error_UnableToFindAlarmWithAlarmLifeTimeId,
                                  ackRequestData.AlarmId.AlarmLifetimeId)
                );
            }

            return await alarm.AcknowledgeAlarm(ackRequestData.Actor, ackRequestData.Comment);
        }

        /// <summary>
        /// To unsubscribe an alarm
        /// </summary>
        /// <param name="alarmLifetimeId">Unique String identifier</param>
        public void Unsubscribe(string alarmLifetimeId)
        {
            // Unsubscribing only sets IsSilenced on watchdogs and item alarms. The OPC
            // subscription itself stays in place.
            var alarmId = AlarmLifetimeIdGenerator.GetBusinessObjectId(alarmLifetimeId);
            if (Watchdogs.TryGetValue(alarmId, out var watchdog))
            {
                watchdog.IsSilenced = true;
                return;
            }

            if (Alarms.TryGetValue(alarmId, out var alarm))
            {
                alarm.IsSilenced = true;
                return;
            }
            // Unlike in Acknowledge, this health alarm comparison is exact and case-sensitive.
            if (HealthAlarm?.CurrentAlarm.AlarmLifetimeId == alarmLifetimeId)
            {
                HealthAlarm?.Unsubscribe(alarmLifetimeId);
            }
        }

        /// <summary>
        /// Returns a list of all the alarm events and their state, matching a specified priority and an extracted list of Igniter Name from the alarmEvents attributes.
        /// </summary>
        /// <param name="state">the request state mask, can be one of "UNK, SUREACK, UNSUREACK, UNSUREUNACK, UNACK, CLOSED"</param>
        /// <param name="severity">the lowest severity level the user want to see</param>
        /// <returns>A list of all the alarm events and their state, matching a specified priority and an extracted list of Igniter Name.</returns>
        public async Task<IEnumerable<AlarmEvent>> RequestAlarms(string state, int severity, List<Guid> labels)
        {
            // State is parsed ignoring case. An unknown or null state falls back to Unk, which the
            // log message describes as a request for all states.
            if (!Enum.TryParse(state, true, out AlarmState alarmState))
            {
                Logger.Log(LogType.General, 0, $"Failed to Parse AlarmState &apos;{state}&apos; - treating as request for all alarm states...");
                alarmState = AlarmState.Unk;
            }

            List<AlarmEvent> matchingAlarmEvents = new List<AlarmEvent>();
            var alarmRequestSupportedObjects = new List<ISupportAlarmRequest>();
            // ConcurrentDictionary.Values is a snapshot. Alarms and watchdogs added after this
            // point are not part of this request.
            alarmRequestSupportedObjects.AddRange(Alarms.Values);
            alarmRequestSupportedObjects.AddRange(Watchdogs.Values);

            await GetMatchingAlarmEvents(alarmState, severity, labels, alarmRequestSupportedObjects, matchingAlarmEvents);
            
            // The health alarm result, if it matches, is always appended after the alarm and
            // watchdog results.
            if (HealthAlarm != null)
            {
                GenericResult<AlarmEvent> healthResult = await HealthAlarm.TryGetCopyOfMatchingAlarmEvent(alarmState, severity, labels);
                if (healthResult.Succeeded)
                {
                    matchingAlarmEvents.Add(healthResult.Result);
                }
            }
            alarmRequestSupportedObjects.Clear();
            return matchingAlarmEvents;
        }

        /// <summary>
        /// Fetch the alarms matching the input conditions.
        /// </summary>
        /// <param name="alarmState"></param>
        /// <param name="severity"></param>
        /// <param name="labels"></param>
        /// <param name="alarmRequestSupportedObjects">all active alarms and failed watchdogs.</param>
        /// <param name="matchingAlarmEvents"></param>
        /// <returns></returns>
        private async Task GetMatchingAlarmEvents(AlarmState alarmState, int severity, List<Guid> labels, 
            List<ISupportAlarmRequest> alarmRequestSupportedObjects, List<AlarmEvent> matchingAlarmEvents)
        {
            // With an empty list, nothing is queried.
            if(alarmRequestSupportedObjects.Count == 0) return;
            const int parallelThreshold = 1000;
            // Below 1000 objects the queries run one after another. At 1000 or more they run in
            // parallel: 999 runs sequentially, 1000 runs in parallel.
            if (alarmRequestSupportedObjects.Count < parallelThreshold)
            {
                await ProcessWithRegularForeach(alarmState, severity, labels, alarmRequestSupportedObjects, matchingAlarmEvents);
            }
            else
            {
                await ProcessWithParallelForeach(alarmState, severity, labels, alarmRequestSupportedObjects, matchingAlarmEvents);
            }
        }

        /// <summary>
        /// Results are appended in the order of alarmRequestSupportedObjects.
        /// </summary>
        private async Task ProcessWithRegularForeach(AlarmState alarmState, int severity, List<Guid> labels, 
            List<ISupportAlarmRequest> alarmRequestSupportedObjects, List<AlarmEvent> matchingAlarmEvents)
        {
            foreach (var alarmRequestSupportedObject in alarmRequestSupportedObjects)
            {
                var result = await alarmRequestSupportedObject.TryGetCopyOfMatchingAlarmEvent(alarmState, severity, labels);
                if (result.Succeeded)
                {
                    matchingAlarmEvents.Add(result.Result);
                }
            }
        }
        
        private async Task ProcessWithParallelForeach(AlarmState alarmState, int severity, List<Guid> labels, 
            List<ISupportAlarmRequest> alarmRequestSupportedObjects, List<AlarmEvent> matchingAlarmEvents)
        {
            // The result order from this path is not tied to the input order.
            ConcurrentBag<AlarmEvent> concurrentBag;
            try
            {
                concurrentBag = new ConcurrentBag<AlarmEvent>();
                // Parallel.ForEach does not await async lambdas. Each query is therefore waited on
                // synchronously inside the body, so every result is in the bag when ForEach
                // returns.
                Parallel.ForEach(
                    alarmRequestSupportedObjects,
                    (alarmRequestSupportedObject) =>
                    {
                        var result = alarmRequestSupportedObject.TryGetCopyOfMatchingAlarmEvent(alarmState, severity, labels).GetAwaiter().GetResult();
                        if (result.Succeeded)
                        {
                            concurrentBag.Add(result.Result);
                        }
                    });
                
                // This line runs only after ForEach completes. If ForEach throws,
                // matchingAlarmEvents is still untouched, and the sequential retry below cannot
                // add duplicates.
                matchingAlarmEvents.AddRange(concurrentBag);
            }
            catch (Exception e)
            {
                // Parallel.ForEach reports failures as an AggregateException. The retry queries
                // every object again, one by one.
                Logger.LogException(e, 0, "Error occurred when processing alarm request in parallel. Retrying synchronously.");
                await ProcessWithRegularForeach(alarmState, severity, labels, alarmRequestSupportedObjects, matchingAlarmEvents);
            }
        }
        
        /// <summary>
        /// Creates the health alarm object
        /// </summary>
        /// <param name="healthAlarm">The health alarm configuration</param>
        public void CreateHealthAlarm(IHealthAlarmEdit healthAlarm)
        {
            // The previous HealthAlarm reference is simply replaced here. InformHealthAlarmUpdated
            // stops the old instance before calling this.
            HealthAlarm = CreateHealthAlarmInstance(healthAlarm,SourceName);

            //Subscribe ONLY if Heartbeat and HealthAlarm is enabled
            if (HealthAlarm.IsEnabled && Heartbeat.IsEnabled)
            {
                SubscribeToItem(Heartbeat.ItemName, new List<Guid>() { healthAlarm.Id });
            }
        }

        /// <summary>
        /// This function creates the latest instance of health alarm from database if health alarm is still alive. 
        /// Call the stop health alarm first. If heartbeat and Health Alarm is enabled also unsubscribe from heartbeat item id. 
        /// Inform Health Alarm Updated.
        /// </summary>
        /// <param name="id">Unique identifier of a Health Alarm</param>
        /// <returns></returns>
        public async Task InformHealthAlarmUpdated(Guid id)
        {
            // A null configuration, whether invalid or from a failed fetch, leaves the current
            // health alarm running unchanged.
            var newHealthAlarmConfig = await FetchHealthAlarm(id);
            if(newHealthAlarmConfig == null) return;
            //create new Instance of Health alarm and Stop the old instance

            bool wasHealthAlarmActive = false;
            //Stop health alarm if it exists 
            if (HealthAlarm != null)
            {
                // The active state is captured before Stop so the new instance can be brought back
                // to it below.
                wasHealthAlarmActive = HealthAlarm.IsActive;
                await HealthAlarm.Stop();
                //unsubscribe heartbeat from healthAlarmId if new instance of health alarm is disabled 
                if (!newHealthAlarmConfig.IsEnabled && HealthAlarm.IsEnabled)
                {
                    UnsubscribeItem(Heartbeat.ItemName, HealthAlarm.HealthAlarmId);
                }
            }

            // create a new instance of health alarm.
            CreateHealthAlarm(newHealthAlarmConfig);

            // Buffer - if healthAlarm was previously active, re-activate it with updated configuration 
            if (HealthAlarm.IsEnabled)
            {
                await HealthAlarm.UpdateActiveState(wasHealthAlarmActive);
            }
            Logger.Log(LogType.Event, $"Health Alarm updated, id: {id}");
        }

        /// <summary>
        /// Acknowledge an alarm
        /// </summary>
        public async Task<GenericResult> AcknowledgeHealthAlarm(AckRequestData ackRequestData)
        {
            if (HealthAlarm == null)
            {
                return new GenericResult("Unable to acknowledge HealthAlarm. HealthAlarm is null or empty.");
            }
            return await HealthAlarm.WriteAcknowledgement(ackRequestData.Actor, ackRequestData.Comment);
        }

        /// <summary>
        /// Returns the latest instance of health alarm fetched from database
        /// </summary>
        /// <param name="healthAlarmId">Unique identifier of a Health Alarm</param>
        /// <returns></returns>
        public async Task<IHealthAlarmEdit> FetchHealthAlarm(Guid healthAlarmId)
        {
            try
            {
                // Invalid data and exceptions both make this method return null. Callers treat
                // null as "keep the current configuration".
                var newHealthAlarm = (await HealthAlarmEditFactory.FetchAsync(healthAlarmId)).ValidResult;
                if (newHealthAlarm.IsBusinessObjectValid())
                {
                    return newHealthAlarm;
                }
                Logger.Log(LogType.UserError, 0, $"HealthAlarm configuration with Id {healthAlarmId} is null or invalid.");
            }
            catch (Exception e)
            {
                Logger.Log(LogType.UserError, 0, $"Fetching HealthAlarm. Please make sure SQL running and reachable.", e);
            }
            return null;
        }

        /// <summary>
        /// This function informs the listeners of heartbeat that heartbeat on this source has been updated
        /// </summary>
        /// <param name="sourceId">Unique public identifier for a source</param>
        public async Task InformHeartbeatUpdated(Guid sourceId)
        {
            try
            {
                var source = (await SourceViewFactory.FetchAsync(sourceId)).ValidResult;
                if (!source.IsBusinessObjectValid())
                {
                    Logger.Log(LogType.UserError, 0, $"Unable to update heartbeat for source: {SourceName}. Fetched Source object is null or invalid.");
                    return;
                }
                // The old name must be read before UpdateHeartbeat, which can change ItemName.
                var oldHeartbeatItemName = Heartbeat.ItemName;
                Heartbeat.UpdateHeartbeat(source);

                // The subscription is moved to the new item only when the name actually changed
                // and an enabled health alarm depends on it.
                if (oldHeartbeatItemName != Heartbeat.ItemName)
                {
                    if (HealthAlarm?.IsEnabled ?? false)
                    {
                        _opcClient.HeartbeatItemUpdated(Heartbeat.ItemName, oldHeartbeatItemName, HealthAlarm.HealthAlarmId);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, 0, $"Unable to update Heartbeat for source: {SourceName}. Error while fetching updated source information.");
            }
        }

        /// <summary>
        /// This function takes watchdogId as an input parameter, finds the fetches it from the database and creates new alarm.
        /// </summary>
        /// <param name="watchdogId">Guid watchdogId identifier for a watchdog</param>
        public async Task InformWatchdogCreated(Guid watchdogId)
        {
            try
            {
                var watchdog = (await WatchdogEditFactory.FetchAsync(watchdogId)).ValidResult;
                CreateWatchdogs(new List<IWatchdogEdit>(){watchdog});
            }
            catch (Exception e)
            {
                Logger.Log(LogType.UserError, 0, $"Fetching watchdog. Please make sure SQL running and reachable.", e);
            }
        }

        /// <summary>
        /// This function takes watchdogId as a input parameter, finds the exiting alarm, invalidates it and then fetches it from the database 
        /// and create a new alarm.
        /// </summary>
        /// <param name="watchdogId">Guid watchdogId identifier for a watchdog</param>
        public async Task InformWatchdogUpdated(Guid watchdogId)
        {
            try
            {
                // The configuration is validated before the existing watchdog is invalidated. An
                // invalid fetch therefore leaves the running watchdog in place.
                var watchdogEdit = (await WatchdogEditFactory.FetchAsync(watchdogId)).ValidResult;
                if (!watchdogEdit.IsBusinessObjectValid())
                {
                    Logger.Log(LogType.UserError, 0, $"Watchdog configuration with ID {watchdogId} is null or invalid.");
                    return;
                }
                // The old instance is invalidated and unsubscribed first, then re-created from the
                // fetched configuration under the same id.
                await InvalidateWatchdogs(new List<Guid>(){watchdogId});
                CreateWatchdogs(new List<IWatchdogEdit>(){watchdogEdit});
            }
            catch (Exception e)
            {
                Logger.Log(LogType.UserError, 0, $"Fetching watchdog. Please make sure SQL is running and reachable.", e);
            }
        }

        /// <summary>
        /// This function takes watchdogId as a input parameter, finds the exiting alarm and invalidates it.
        /// </summary>
        /// <param name="watchdogId">Guid watchdogId identifier for a watchdog</param>
        public async Task InformWatchdogDeleted(Guid watchdogId)
        {
            try
            {
                await InvalidateWatchdogs(new List<Guid>(){watchdogId});
            }
            catch (Exception e)
            {
                Logger.Log(LogType.UserError, 0, $"Fetching watchdog. Please make sure SQL is running and reachable.", e);
            }
        }

        /// <summary>
        /// Creates alarms for all enabled watchdogs configured with the source
        /// </summary>
        /// <param name="watchdogs">Watchdogs associated with the source</param>
        private void CreateWatchdogs(IEnumerable<IWatchdogEdit> watchdogs)
        {
            // A null collection creates nothing. The factory can also return null for a single
            // watchdog, which is then neither stored nor subscribed.
            if (watchdogs == null)
            {
                return;
            }
            foreach (var watchdogEdit in watchdogs)
            {
                var watchdog = AlarmFactory.CreateAlarm(watchdogEdit, SourceId, SourceName, AlarmLifetimeIdGenerator);
                if(watchdog == null) 
                {
                    continue;
                }
                // Stored under watchdogEdit.Id but subscribed with watchdog.BusinessObjectId.
                // HandleClientReceivedData finds watchdogs by the subscribed id, so the two must
                // be equal. AddOrUpdate replaces an existing watchdog with the same id.
                Watchdogs.AddOrUpdate(watchdogEdit.Id, watchdog, (guid, oldWatchdog) => watchdog);
                SubscribeToItem(watchdog.ItemId, new List<Guid>(){watchdog.BusinessObjectId});
            }
        }

        /// <summary>
        /// Invalidates watchdogs with Watchdog Ids given
        /// </summary>
        /// <param name="watchdogs">List of Watchdog Guids to invalidate</param>
        private async Task InvalidateWatchdogs(IEnumerable<Guid> watchdogs)
        {
            foreach (var watchdogId in watchdogs)
            {
                // An id that is not present is logged and skipped, and the remaining ids are still
                // processed.
                if (!Watchdogs.TryRemove(watchdogId, out var watchdog))
                {
                    Logger.Log(LogType.UserError, 0, "Error removing watchdog from the collection. Please try restarting runtime.");
                    continue;
                }
                // The timer is stopped before Invalidate, and ItemId and BusinessObjectId are read
                // for the unsubscribe after Dispose.
                watchdog.StopTimer();
                await watchdog.Invalidate();
                watchdog.Dispose();
                UnsubscribeItem(watchdog.ItemId, watchdog.BusinessObjectId);
            }
        }

        /// <summary>
        /// This function fetches the updated items from database and updates the subscription right away for the updated items. The items
        /// associated with the alarms are updated from the 'OnClientReceivedData' module.
        /// </summary>
        /// <param name="sourceId">Unique public identifier for a source</param>
        /// <returns></returns>
        public async Task InformItemsUpdated(Guid sourceId)
        {
            try
            {
                // The search is passed _lastItemsUpdate, the newest modification date seen so far.
                var result = await SearchLightItems(sourceId);

                //Update the last updated time
                if (!TryUpdateLastUpdateTime(result))
                {
                    return;
                }
                foreach (var updatedItem in result)
                {
                    // Each returned item is dropped (pending entry or loaded alarms) before it is
                    // re-subscribed. Its alarms are then loaded again lazily on the next data
                    // update.
                    await InvalidateItem(updatedItem.Id);
                    SubscribeToItemId(updatedItem);
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, 0, $"Unable to fetch Items for Source {SourceName}.");
            }
        }

        /// <summary>
        /// This function takes itemId (unique identifier for an Item) as an input parameter, invalidates it and unsubscribes associated alarms with item from OPC Client. (DEV NOTE: DO NOT UNSUBSCRIBE HEALTH ALARM)
        /// </summary>
        /// <param name="itemId">Unique public identifier for an Item</param>
        public async Task InformItemDeleted(Guid itemId)
        {
            await InvalidateItem(itemId);
        }

        /// <summary>
        /// Searches for and returns ItemEdits for all low-view items configured with the source
        /// </summary>
        /// <param name="sourceId">Public Id of the source</param>
        /// <returns>Collection of ItemViews</returns>
        private async Task<List<IItemLightView>> SearchLightItems(Guid sourceId)
        {
            return (await ItemAlarmLightViewCollection.SearchAsync(sourceId, _lastItemsUpdate)).ValidResult.Cast<IItemLightView>().ToList();
        }

        /// <summary>
        /// Creates Opc Items and instances of Alarms
        /// </summary>
        private async Task CreateItemAlarms()
        {
            try
            {
                // Clear alarms - further down these are re-created when the runtime starts, or when a source is updated
                Alarms.Clear();

                var result = await SearchLightItems(SourceId);

                //Update the last updated time
                if (!TryUpdateLastUpdateTime(result))
                {
                    return;
                }
                foreach (var itemView in result)
                {
                    // Items are only queued and subscribed here. Their full ItemEdit and alarms
                    // are created on the first data update, in LoadItem.
                    SubscribeToItemId(itemView);
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, 0, $"Unable to fetch Items for Source {SourceName}.");
            }
        }

        /// <summary>
        /// This function fetches the complete Item details from database.
        /// </summary>
        /// <param name="id">Unique public identifier for an Item</param>
        /// <returns>GenericResult<ItemEdit></returns>
        private async Task<GenericResult<IItemEdit>> FetchItem(Guid id)
        {
            try
            {
                return await ItemEditFactory.FetchAsync(id);
            }
            catch (Exception e)
            {
                Logger.LogException(e, 0, $"Error fetching ItemEdit with Id {id}");
                return new GenericResult<IItemEdit>(e);
            }
        }

        /// <summary>
        /// Update the last updated time of the collection
        /// </summary>
        /// <param name="itemEdits">Collection of ItemEdits</param>
        private bool TryUpdateLastUpdateTime(IEnumerable<IItemLightView> itemEdits)
        {
            // The sequence is materialized once, so it is not enumerated twice.
            var result = itemEdits.ToList();
            if (result.Count == 0)
            {
                Logger.Log(LogType.Event, 0, $"No items are configured on this source name {SourceName}");
                return false;
            }

            var lastModifiedDateMax = result.Max(s => s.LastModifiedDate);
            // _lastItemsUpdate starts at 2000-01-01 and only moves forward, to the newest
            // LastModifiedDate returned.
            if (lastModifiedDateMax > _lastItemsUpdate)
            {
                _lastItemsUpdate = lastModifiedDateMax;
            }

            return true;
        }

        /// <summary>
        /// This function adds item to the ItemsPendingToLoad if it is discrete or register and it already doesn't exist in the
        /// collection. Also it subscribes to the item Id and returns the subscription id which it got from OPC Client. For watchdog types
        /// it subscribes to item id and returns the subscription id ASAP.
        /// </summary>
        /// <param name="item"></param>
        private void SubscribeToItemId(IItemLightView item) 
        {
            // Only items with at least one alarm are queued and subscribed, with all their alarm
            // ids. A repeated item replaces its earlier pending entry.
            if (item.Alarms.Any())
            {
                ItemsPendingToLoad.AddOrUpdate(item.Id, item, (currentId, currentValue) => item);
                SubscribeToItem(item.ItemId, item.Alarms.Select(a => a.Id).ToList());
            }
            else
            {
                // Watchdog items produce no log here because CreateWatchdogs subscribes them.
                if(item.Type != AlarmType.Watchdog)
                {
                    Logger.Log(LogType.Event, 0, $"No alarms are enabled for item Name {item.Name}");
                }
            }
        }
        
        /// <summary>
        /// This function fetches the AlarmDetails if exists and then creates AlarmItemInfo object, subscribes to opc item id and then
        /// creates the AlarmDetailsType based on the items associated with them.
        /// </summary>
        /// <param name="itemEdit">ItemEdit instance</param>
        private async Task CreateAlarms(IItemEdit itemEdit)
        {
            await itemEdit.LoadAlarmDetails();
            var alarmItemInfo = AlarmFactory.CreateAlarmItemInfo(itemEdit, SourceName);
            if(alarmItemInfo == null) // Condition is unlikely to arrive here.
            {
                return;
            }
            // When AlarmItemInfos already holds this item, TryAdd fails and none of the created
            // alarms are registered.
            var alarms = AlarmFactory.CreateAlarm(itemEdit, alarmItemInfo, this);
            if (alarms.Count > 0)
            {
                if (AlarmItemInfos.TryAdd(alarmItemInfo.BusinessObjectId, alarmItemInfo))
                {
                    foreach (var alarm in alarms)
                    {
                        Alarms.AddOrUpdate(alarm.BusinessObjectId, alarm, (guid, oldAlarm) => alarm); 
                        alarmItemInfo.AssociatedAlarmIds.Add(alarm.BusinessObjectId);
                    }
                }
                else
                {
                    Logger.Log(LogType.UserError, 0, "Error adding AlarmItemInfo object to the collection.");
                    return;
                }
            }
            else
            {
                // An item that yields no alarms is not recorded in AlarmItemInfos, so
                // InvalidateItem later logs it as not found.
                if(itemEdit.Type != AlarmType.Watchdog)
                {
                    Logger.Log(LogType.Event, 0, $"No alarms are enabled for item Name {itemEdit.Name}");
                }
            }
        }
        
        /// <summary>
        /// This function checks whether the associated alarm detail of the item should be loaded or not.
        /// </summary>
        /// <param name="itemAlarmId">AlarmDetailId of the item</param>
        /// <param name="dto">ClientReceivedDataDto instance</param>
        /// <returns></returns>
        private bool ShouldLoadItem(Guid itemAlarmId, ClientReceivedDataDto dto)
        {
            // An alarm id that belongs to no pending item returns true. LoadItem then takes its
            // not-found path and unsubscribes the id.
            var item = ItemsPendingToLoad.Values.FirstOrDefault(i => i.Alarms.Any(a => a.Id == itemAlarmId));
            if (item != null)
            {
                // The alarm whose id arrived is examined.
                var matchingAlarm = item.Alarms.FirstOrDefault(a => a.Id == itemAlarmId);
                if (matchingAlarm != null &&
                    matchingAlarm.Type == AlarmDetailsType.Discrete &&
                    item.BitPick == BitPickOption.None)
                {
                    // A discrete item without bit picking stays pending, and is not fetched from
                    // the database, until its condition value is set, a value is present and the
                    // condition is met. Every other item loads on its first update.
                    return !string.IsNullOrEmpty(matchingAlarm.AlarmConditionValue) &&
                           dto?.Value != null &&
                           CheckLightweightBooleanAlarmCondition(matchingAlarm, dto);
                }
            }
            return true;
        }
        
        /// <summary>
        /// This function checks light-weight alarm is discrete and the alarm condition is met
        /// </summary>
        /// <param name="alarm">AlarmView</param>
        /// <param name="dto">ClientReceivedDataDto</param>
        /// <returns></returns>
        private bool CheckLightweightBooleanAlarmCondition(IAlarmLightView alarm, ClientReceivedDataDto dto)
        {
            string receivedValueInString = Runtime.Alarms.Alarm.GetReceivedValueAsString(dto);
            // The comparison ignores case, so condition "True" and received "true" give 0. Only
            // the sign of the result is meaningful to CheckAlarmCondition.
            var comparison = string.Compare(alarm.AlarmConditionValue, receivedValueInString,
                                            StringComparison.InvariantCultureIgnoreCase);
            return AlarmConditionInfo.CheckAlarmCondition(alarm.Operator, comparison);
        }

        /// <summary>
        /// This function iterates through ItemsPendingToLoad and checks whether the pending item consists the AlarmDetails for which
        /// the client has responded. If it is, then it fetches and populates all the data from the database and builds the ItemEdit
        /// object, removes it from ItemsPendingToLoad and creates new AlarmItemInfo and AlarmDetails object.
        /// </summary>
        /// <param name="alarmDetailId">Id of the AlarmDetails Edit object</param>
        /// <param name="itemId">OPC Item Id</param>
        /// <returns></returns>
        private async Task<bool> LoadItem(Guid alarmDetailId, string itemId)
        {
            // Removing entries from a ConcurrentDictionary while enumerating it does not throw.
            foreach (var item in ItemsPendingToLoad)
            {
                if (item.Value.Alarms.FirstOrDefault(a => a.Id == alarmDetailId) != null)
                {
                    // The item leaves the pending set before the fetch. If the fetch fails, it is
                    // neither pending nor loaded, and its later updates take the not-found path
                    // below.
                    ItemsPendingToLoad.TryRemove(item.Key, out var _);
                    Logger.Log(LogType.Event, $"Loading item '{item.Value.Name}' with id '{item.Key}'");
                    var fetchedItem = await FetchItem(item.Key);
                    if (!fetchedItem.Succeeded)
                    {
                        Logger.Log(LogType.UserError, 
                            $"Error processing alarm updates for {item.Value.ItemId}. Unable to load alarms for item with id {item.Key}:"
                            +$"\n\n{fetchedItem.Error}"
                        );
                        return false;
                    }
                    // Create AlarmItemInfo and Alarms
                    await CreateAlarms(fetchedItem.Result).ConfigureAwait(false);
                    return true;
                }
            }
            // Also reached from GetReportAlarmItem with an empty item id, for an id that is neither
            // pending, loaded, a watchdog nor the health alarm.
            Logger.Log(LogType.UserError, 0, $"Unable to find an alarm with id {alarmDetailId}, unsubscribing id for item id '{itemId}'");
            UnsubscribeItem(itemId, alarmDetailId);
            return false;
        }

        /// <summary>
        /// This function finds the item from ItemsPendingToLoad and removes it. If not, then it finds the AlarmItemInfo object
        /// based on itemId. Then it invalidates all the associated alarms and unsubscribes them from OPC Client.
        /// </summary>
        /// <param name="win911ItemId"></param>
        private async Task InvalidateItem(Guid win911ItemId)
        {
            try
            {
                // A still-pending item has no alarm objects yet, so only its alarm ids are
                // unsubscribed.
                if (ItemsPendingToLoad.TryRemove(win911ItemId, out var item))
                {
                    foreach (var alarm in item.Alarms)
                    {
                        UnsubscribeItem(item.ItemId, alarm.Id);
                    }
                    return;
                }

                // Items that were never loaded, or that yielded no alarms, end here with a logged
                // error.
                if (!AlarmItemInfos.TryRemove(win911ItemId, out var iteminfo))
                {
                    Logger.Log(LogType.UserError, 0, $"Error unable to remove AlarmItemInfo with Id: {win911ItemId}");
                    return;
                }

                foreach (var alarmId in iteminfo.AssociatedAlarmIds)
                {
                    if (!Alarms.TryRemove(alarmId, out var alarm))
                    {
                        Logger.Log(LogType.UserError, 0, $"Error unable to remove alarm with Id: {alarmId}");
                        continue;
                    }
                    Logger.Log(LogType.Event, 0, $"Invalidating Alarm with ItemName: {iteminfo.ItemName} AlarmType: {alarm.AlarmConditionInfo.GetAlarmDetailTypeName()}");
                    await alarm.Invalidate();
                    UnsubscribeItem(iteminfo.OpcItemId, alarmId);
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, 0, $"Error processing alarms invalidation for Item with Id: {win911ItemId}");
            }

        }

        public async Task<AlarmItem> GetReportAlarmItem(ReportItemKey reportItem)
        {
            // Lookup order: loaded alarms, then watchdogs, then the health alarm, then an on-demand
            // load. Returns null when none match.
            if (Alarms.TryGetValue(reportItem.Id, out var alarm)) // item Id for most alarms
            {
                return await alarm.CreateReportAlarmItem(reportItem.Index);
            }
            if (Watchdogs.TryGetValue(reportItem.Id, out var watchdog))
            {
                return await watchdog.CreateReportAlarmItem(reportItem.Index);
            }
            if (HealthAlarm != null && HealthAlarm.HealthAlarmId == reportItem.Id)
            {
                return HealthAlarm.CreateReportAlarmItem(reportItem.Index);
            }
            await LoadItem(reportItem.Id, ""); //attempt to load, normally on-demand
            if (Alarms.TryGetValue(reportItem.Id, out alarm))
            {
                return await alarm.CreateReportAlarmItem(reportItem.Index);
            }
            return null;
        }

        public Collection<DataItem> GetReportDataItems(IGrouping<Guid, IDataProvider> requestGroup)
        {
            Collection<DataItem> items = new Collection<DataItem>();
            foreach (IDataProvider dataProvider in requestGroup)
            {
                items.Add(dataProvider.RequestDataReportItem(this));
            }
            return items;
        }

        public DataItem GetReportDataItem(ReportItemKey reportItem)
        {
            if (!AlarmItemInfos.TryGetValue(reportItem.Id, out var alarmItemInfo))
            {
                return null;
            }

            GenericResult<ItemValueReadResult> readResult;
            // For Continuous and FormC items, only the first associated alarm is considered. With
            // value substitution enabled, the substitution item is read without bit picking
            // instead of the item itself.
            if (alarmItemInfo.AlarmType == AlarmType.Continuous || alarmItemInfo.AlarmType == AlarmType.FormC)
            {
                var alarm = Alarms.FirstOrDefault(a => a.Value.BusinessObjectId == alarmItemInfo.AssociatedAlarmIds.FirstOrDefault());

                // If the item info exists but its first alarm is no longer in Alarms, no report
                // item is produced.
                if (alarm.Value == null)
                {
                    return null;
                }

                if (alarm.Value.AlarmConditionInfo.EnableValueSubstitution)
                {
                    readResult = ReadValue(alarm.Value.AlarmConditionInfo.ValueSubstitutionItemId,
                        BitPickOption.None, 0);
                    if (readResult.Succeeded)
                    {
                        return alarmItemInfo.CreateReportDataItem(reportItem.Index, readResult.Result);
                    }
                    return ErrorReportItemGenerator.DataItemReadError(reportItem.Index);
                    
                }
            }

            // This reads the item's own OPC id, applying its bit pick and bit index.
            readResult = ReadValue(alarmItemInfo.OpcItemId, alarmItemInfo.BitPickType, alarmItemInfo.BitIndex);
            if (readResult.Succeeded)
            {
                return alarmItemInfo.CreateReportDataItem(reportItem.Index, readResult.Result);
            }
            return ErrorReportItemGenerator.DataItemReadError(reportItem.Index);
        }

        /// <summary>
        /// This function calls OPC Client's 'Subscribe' using delegate.
        /// </summary>
        /// <param name="opcItemId"></param>
        /// <param name="alarmDetailEditIds"></param>
        /// <returns>OPC Client's 'Subscribe's return value.</returns>
        public void SubscribeToItem(string opcItemId, List<Guid> alarmDetailEditIds)
        {
            _opcClient.SubscribeToItem(opcItemId, alarmDetailEditIds);
        }

        /// <summary>
        /// This function calls the OPC Client's 'Unsubscribe' using delegate.
        /// </summary>
        /// <param name="opcItemId"></param>
        /// <param name="alarmDetailEditId"></param>
        public void UnsubscribeItem(string opcItemId, Guid alarmDetailEditId)
        {
            _opcClient.UnsubscribeItem(opcItemId, alarmDetailEditId);
        }

        /// <summary>
        /// This function calls the OPC Client's 'ReadValue' using delegate.
        /// </summary>
        /// <param name="opcItemId"></param>
        /// <param name="bitPickOption"></param>
        /// <param name="bitIndex"></param>
        /// <returns>OPC Client's 'ReadValue</returns>
        public GenericResult<ItemValueReadResult> ReadValue(string opcItemId, BitPickOption bitPickOption, int bitIndex)
        {
            return _opcClient.ReadValue(opcItemId, bitPickOption, bitIndex);
        }

        /// <summary>
        /// This function calls the OPC Client's 'WriteValue' using delegate.
        /// </summary>
        /// <param name="opcItemId"></param>
        /// <param name="valueToWrite"></param>
        /// <returns>OPC Client's 'WriteValue</returns>
        public GenericResult WriteValue(string opcItemId, string valueToWrite)
        {
            return _opcClient.WriteValue(opcItemId, valueToWrite);
        }

        /// <summary>
        /// This function handles the OPC Client's 'ServerConnectionStatusChanged' event along with Heartbeat connection status. Updates
        /// alarms active status based on the server connection status.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="isConnected"></param>
        private async void OnServerConnectionStatusChanged(object sender, bool isConnected)
        {
            // The health alarm is active while the server is disconnected and inactive while it is
            // connected.
            if (HealthAlarm?.IsEnabled ?? false)
            {
                //health alarm is being made active if the conncstatus is false.
                await HealthAlarm.UpdateActiveState(!isConnected);
            }
        }

        /// <summary>
        /// This function handles the OPC Client's 'ClientReceivedData' event. It enqueues subscribed update facilitated by opc client
        /// in the partitioned channel. The collected data is then streamed out of channel and is processed by HandleClientReceivedData().
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void OnClientReceivedData(object sender, EventArgs<ClientReceivedDataDto> eventArgs)
        {
            Logger.Log(LogType.Event, 0, $"Processing update for alarms related to item {eventArgs.Item.ItemId}");
            // Only enqueues here. Alarm processing runs in HandleClientReceivedData on the
            // channel's consumers.
            _partitionedVtqChannel.Enqueue(eventArgs.Item);
        }

        /// <summary>
        /// This function handles the received items from OPC Client channel. It processes the alarms related to items that were
        /// subscribed and checks whether the updated items are for watchdog or alarms and calls their respective 'UpdateAlarm' and
        /// 'UpdateWatchdogValue' functions. Also it checks whether the updated item is included in the ItemsPendingToLoad and loads it
        /// from the database and then calls 'UpdateAlarm'.
        /// </summary>
        /// <param name="dto">Data received from OPC Client</param>
        /// <returns></returns>
        private async Task HandleClientReceivedData(ClientReceivedDataDto dto)
        {
            // One dto can carry several alarm ids for the same item. The same dto is passed to
            // each handler, and ResetValue runs before each one.
            foreach (var itemAlarmId in dto.AlarmIds)
            {
                dto.ResetValue();
                
                // Lookup order: watchdogs, then loaded alarms, then an on-demand load of a pending
                // item.
                if (Watchdogs.TryGetValue(itemAlarmId, out var watchdog))
                {
                    await watchdog.UpdateWatchdogValue(dto);
                    continue;
                }
                
                if (Alarms.TryGetValue(itemAlarmId, out var alarm))
                {
                    await alarm.ProcessAlarmUpdate(dto);
                    continue;
                }

                // The conditions short-circuit: LoadItem runs only when ShouldLoadItem allows it,
                // and the update is applied only when loading produced this alarm.
                if (ShouldLoadItem(itemAlarmId, dto) && await LoadItem(itemAlarmId, dto.ItemId)
                                                     && Alarms.TryGetValue(itemAlarmId, out var updatedAlarm))
                {
                    await updatedAlarm.ProcessAlarmUpdate(dto);
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // If not disposing then exit the Dispose function without
            // finalizing (which is not required since not
            // disposing means finalizer has already been invoked).
            if (!disposing) return;

            // The heartbeat is stopped before it is disposed. Only Alarms is disposed and cleared
            // in this method.
            Heartbeat?.Stop();
            Heartbeat?.Dispose();

            _opcClient?.Dispose();

            foreach (var alarm in Alarms)
            {
                alarm.Value.Dispose();
            }
            Alarms.Clear();
        }
    }
}
