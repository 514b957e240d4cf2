/*
 * Keeps one process-wide registry of running source connections keyed by configuration id, builds
 * them from fetched configurations, and routes acknowledgements, alarm and report requests and
 * change notifications to the matching connection. Start prepares the shared OPC UA client
 * settings and log forwarding, then loads every configuration; if that load does not complete, a
 * timer drives further attempts through the same load path. Creation and deletion of connections
 * are serialized by one async lock, so a change notification and a timer retry cannot register the
 * same id twice. Report and alarm requests fan out over all registered connections and merge the
 * results before handing them to the report proxy.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NeoSmart.AsyncLock;
using OpcLabs.BaseLib.Instrumentation;
using OpcLabs.EasyOpc.DataAccess;
using OpcLabs.EasyOpc.UA;
using TELTATRA.BusinessCore.Factories;
using TELTATRA.BusinessCore.Helpers;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.BusinessCore.MessageData.Reporting;
using TELTATRA.BusinessCore.Resources;
using TELTATRA.Source.Opc.Business.Sources;
using TELTATRA.Source.Opc.Runtime.DataProviders;
using TELTATRA.Source.Opc.Runtime.Helpers;
using TELTATRA.Source.Opc.Runtime.OpcUaClient.ToolkitLogging;
using TELTATRA.Source.Opc.Runtime.Proxies;
using TELTATRA.Source.Opc.Runtime.SourceConnection;

namespace TELTATRA.Source.Opc.Runtime.Managers
{
    /// <summary>
    /// Used through the static Singleton; the private constructor means no other instance exists,
    /// so the registry, timer and busy counter are shared by every caller in the process.
    /// </summary>
    internal class SourceManager : ISourceManager, IDisposable
    {
        #region Fields

        private static readonly SourceManager _instance = new SourceManager();

        /// <summary>
        /// Held by CreateAndStartSource and InformSourceDeleted, so a connection is never started
        /// and removed under the same id at the same moment.
        /// </summary>
        private readonly AsyncLock _lock = new AsyncLock();
        /// <summary>
        /// True while a retry by the timer is pending; InformSourceCreated reads it so that a
        /// failed fetch does not re-arm a timer that is already scheduled.
        /// </summary>
        private readonly Concurrent<bool> _isTimerRunning = new Concurrent<bool>(false);
        /// <summary>
        /// Keyed by the configuration id; only connections whose Start returned true are ever added
        /// here.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, ISourceConnection> _sources =
                new ConcurrentDictionary<Guid, ISourceConnection>();

        /// <summary>
        /// Set by Stop before the timer is disabled, so a callback that is already running returns
        /// early instead of starting sources again.
        /// </summary>
        private bool _isStopped = false;
        private ILogger _logger;
        private FailedAttemptLogger _failedAttemptLogger;
        private Timer _sourceManagerTimer;
        private IDispatcherProxy _dispatcherProxy;
        private IToolkitLogger _toolkitLogger = null;
        /// <summary>
        /// Changed only with Interlocked by Start, InformSourceCreated and InformItemsUpdated, each
        /// pairing an increment with a decrement in finally so an exception cannot leave IsBusy
        /// stuck at true.
        /// </summary>
        private int _potentiallyLongRunningWorkCount = 0;

        #endregion Fields

        #region Property

        public static SourceManager Singleton
        {
            get { return _instance; }
        }
        /// <summary>
        /// The factories, delegate and proxies below are settable so they can be replaced before
        /// Start; the defaults are used when nothing is assigned.
        /// </summary>
        public IReportProxy ReportProxy { get; set; } = new ReportProxy();
        public IObjectCollectionFactory<ISourceEdit> SourceCollectionFactory { get; set; } =
            new GenericCollectionFactory<Business.Sources.SourceView?,
                SourceViewCollection?, ISourceEdit>();
        public IObjectCollectionFactory<ICommonCertificateEdit> CommonCertificateEditCollectionFactory { get; set; } =
            new GenericCollectionFactory<CommonCertificateEdit?,
                CommonCertificateEditCollection?, ICommonCertificateEdit>();
        public IObjectFactory<ISourceEdit> SourceFactory { get; set; } =
            new GenericObjectFactory<Business.Sources.SourceView?, ISourceEdit>();
        /// <summary>
        /// Called once for each configuration that is not yet registered; each call must return a
        /// new connection, because a failed one is stopped and disposed.
        /// </summary>
        public Func<ISourceConnection> CreateSourceDelegate { get; set; } =
            () => new SourceConnection.SourceConnection();
        public int SourceCount => _sources.Count;
        public ILogger Logger
        {
            get => _logger ?? (_logger = new RuntimeLogger());
            set => _logger = value;
        }
        public FailedAttemptLogger FailedAttemptLogger
        {
            get => _failedAttemptLogger ?? (_failedAttemptLogger = new FailedAttemptLogger());
            set => _failedAttemptLogger = value;
        }
        /// <summary>
        /// Created lazily with due time and period of -1 ms, which means disabled; it fires only
        /// after Start or InformSourceCreated calls Change.
        /// </summary>
        public Timer SourceManagerTimer
        {
            get =>
                _sourceManagerTimer ??
                    (_sourceManagerTimer = new Timer(TimerCallback, null, TimeSpan.FromMilliseconds(-1), TimeSpan.FromMilliseconds(-1)));
            set => _sourceManagerTimer = value;
        }
        public IDispatcherProxy DispatcherProxy
        {
            get => _dispatcherProxy ?? (_dispatcherProxy = new DispatcherProxy());
            set => _dispatcherProxy = value;
        }
        public IToolkitLogger ToolkitLogger
        {
            get => _toolkitLogger ?? (_toolkitLogger = new ToolkitLogger());
            set => _toolkitLogger = value;
        }
        /// <summary>
        /// True while at least one Start, InformSourceCreated or InformItemsUpdated call is still
        /// in progress.
        /// </summary>
        public bool IsBusy => _potentiallyLongRunningWorkCount > 0;

        #endregion Property

        #region Methods

        private SourceManager() { }

        /// <summary>
        /// The order matters: certificate store paths and the acceptance policy are written to the
        /// shared client parameters before any connection is created, so every source starts with
        /// them already in place.
        /// </summary>
        public async Task Start()
        {
            Interlocked.Increment(ref _potentiallyLongRunningWorkCount);

            try
            {
                Logger.Log(LogType.Milestone, 0, "Starting OPC Data Access Source Manager....");

                await DispatcherProxy.InvalidateAllEvents();

                // Cleared before anything else can schedule the timer, so a callback after a
                // restart is not dropped by a stale stopped flag.
                _isStopped = false;

                HookUpOpcClientLogEntry();

                SetOpcUaCertificateStoreDefaults();

                await SetOpcUaCommonCertificateAcceptancePolicy();

                // True means there is nothing left to do: either no configurations exist or every
                // configuration ended up registered. False covers an invalid configuration, an
                // exception, or a source that did not start.
                var completed = await LoadSourceConfigurations();
                if (completed)
                {
                    return;
                }

                _isTimerRunning.TryUpdate(value => true);

                // First retry after 1 second, then every 30 seconds; the callback disables the
                // timer again on each run so attempts never overlap.
                SourceManagerTimer.Change(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(30));
            }
            finally
            {
                Interlocked.Decrement(ref _potentiallyLongRunningWorkCount);
            }
        }

        /// <summary>
        /// Must be paired with Start, since Start adds the log handlers again on each call and they
        /// would otherwise be subscribed twice.
        /// </summary>
        public async Task Stop()
        {
            Logger.Log(LogType.Milestone, 0, "OPC Data Access Source Manager is stopping....");

            UnHookOpcClientLogEntry();

            _isStopped = true;

            // Disabling the timer here, after _isStopped is set, keeps any later callback from
            // reloading sources that CleanSources is about to stop.
            SourceManagerTimer.Change(-1, -1);

            _isTimerRunning.TryUpdate(value => false);

            await CleanSources();
        }

        public async Task<GenericResult> Acknowledge(AckRequestData? ackRequestData)
        {
            Logger.Log(LogType.DiagnosticAscending, 0,
                    "Entered Method: PerformAcknowledgement\n (" +
                        SerializationHelper.SerializeToXml(ackRequestData) + ")");

            // Rejects a null request, a null alarm id, or an empty lifetime id with a failed
            // result instead of throwing.
            if (string.IsNullOrEmpty(ackRequestData?.AlarmId?.AlarmLifetimeId))
            {
                return new GenericResult()
                {
                    Succeeded = false,
                    Error =
                            new ArgumentNullException(
                                    StringResources.Label_AckRequestData,
                                    StringResources.Error_AckRequestDataInvalid).ToString()
                };
            }

            // The connection is matched by the alarm's link name against the connection's
            // SourceName, not by id.
            var source = FindSource(ackRequestData);
            if (source != null)
            {
                return await source.Acknowledge(ackRequestData);
            }

            // Reached when no registered connection has that link name; the lifetime id is put
            // into the error text so the caller can see which alarm was not routed.
            return new GenericResult()
            {
                Succeeded = false,
                Error =
                        new ArgumentOutOfRangeException(
                                StringResources.Label_AckRequestData,
                                ackRequestData.AlarmId.AlarmLifetimeId,
                                StringResources.Error_AlarmLifetimeIdNotFound).ToString()
            };
        }

        /// <summary>
        /// A null classes argument becomes an empty list, so connections always receive a non-null
        /// filter.
        /// </summary>
        public async Task RequestAlarms(
                string requestId, string connectionType, string state, int severity,
                IEnumerable<Guid>? classes = null)
        {
            var alarms = new List<AlarmEvent>();
            var labelIds = classes == null ? new List<Guid>() : classes.ToList();
            // Iterates over a copy of the keys and looks each one up again, so a connection
            // deleted during an earlier await is skipped rather than queried. Connections are
            // queried one after another, and their alarms are appended in that order.
            foreach (var sourceId in _sources.Keys.ToList())
            {
                var sourceConnection = FindSource(sourceId);
                if (sourceConnection != null)
                {
                    alarms.AddRange(await sourceConnection.RequestAlarms(state, severity, labelIds));
                }
            }

            await ReportProxy.RequestReport(requestId, connectionType, alarms);
        }

        /// <summary>
        /// The lifetime id carries no source, so every connection is told and each one must ignore
        /// ids it does not own.
        /// </summary>
        public void Unsubscribe(string alarmLifetimeId)
        {
            foreach (var source in _sources.Values)
            {
                source.Unsubscribe(alarmLifetimeId);
            }
        }

        /// <summary>
        /// Empty requests and an empty registry are only logged; nothing is delivered to the report
        /// proxy in either case.
        /// </summary>
        public async Task RequestReportItems(string requestId, Collection<ReportItemKey> items)
        {
            if (string.IsNullOrEmpty(requestId) || items == null || items.Count == 0)
            {
                Logger.Log(LogType.Warning, 0,
                        "Invalid report request received. Report request will not be processed.");
                return;
            }

            if (_sources.IsEmpty)
            {
                Logger.Log(LogType.Warning, 0,
                    "None of configured source connection is ready to processes Report request. Please try later.");
                return;
            }

            var dataItems = new Collection<DataItem>();
            var alarmItems = new Collection<AlarmItem>();
            var pendingDataItems = new Collection<ReportItemKey>();

            var sourceIdAndNames = new Dictionary<Guid, string>();
            var sources = _sources.Values;

            // Dictionary.Add throws on a repeated key, so this assumes every registered connection
            // reports a distinct SourceId.
            foreach (var source in sources)
            {
                sourceIdAndNames.Add(source.SourceId, source.SourceName);
            }

            // Type is compared case-insensitively against Data and Alarm; an item of any other
            // type is neither resolved nor reported.
            foreach (var reportItem in items)
            {
                if (string.Equals(@"Data", reportItem.Type, StringComparison.InvariantCultureIgnoreCase))
                {
                    var dataItem = GetReportDataItem(sources, reportItem);
                    if (dataItem == null)
                    {
                        // Data items no connection can answer directly are collected here and
                        // resolved together through data providers after the loop.
                        pendingDataItems.Add(reportItem);
                    }
                    else
                    {
                        dataItems.Add(dataItem);
                    }
                }
                else if (string.Equals(@"Alarm", reportItem.Type, StringComparison.InvariantCultureIgnoreCase))
                {
                    var alarmItem = await GetReportAlarmItem(sources, reportItem);
                    alarmItems.Add(alarmItem);
                }
            }

            // Pending items must be resolved first, because they add to dataItems before that
            // collection is delivered.
            await ProcessPendingDataItems(sourceIdAndNames, pendingDataItems, dataItems);
            await ReportProxy.DeliverReportDataItems(requestId, dataItems);
            await ReportProxy.DeliverReportAlarmItems(requestId, alarmItems);
        }

        /// <summary>
        /// The first connection that returns an item wins; if none does, a not-found item is
        /// returned, so every requested alarm gets an entry in the report.
        /// </summary>
        private async Task<AlarmItem> GetReportAlarmItem(
                IEnumerable<ISourceConnection>? sources, ReportItemKey reportItem)
        {
            foreach (var source in sources)
            {
                var alarmItem = await source?.GetReportAlarmItem(reportItem);
                if (alarmItem != null)
                {
                    return alarmItem;
                }
            }

            return ErrorReportItemGenerator.AlarmItemNotFound(reportItem);
        }

        /// <summary>
        /// Unlike the alarm lookup, this returns null on a miss so the caller can try the provider
        /// path for that key.
        /// </summary>
        private DataItem? GetReportDataItem(IEnumerable<ISourceConnection>? sources, ReportItemKey reportItem)
        {
            foreach (var source in sources)
            {
                var dataItem = source?.GetReportDataItem(reportItem);
                if (dataItem != null)
                {
                    return dataItem;
                }
            }

            return null;
        }

        private async Task ProcessPendingDataItems(
                Dictionary<Guid, string> sourceIdAndNames, Collection<ReportItemKey> pendingReportKeys,
                Collection<DataItem> dataItems)
        {
            // Returns at once when nothing is pending, so no provider factory is built for
            // requests that were fully answered.
            if (pendingReportKeys.Count == 0)
            {
                return;
            }

            var dataProviderFactory = new DataProviderFactory(sourceIdAndNames);
            
            var dataProviders =
                    await dataProviderFactory.CreateDataProviders(pendingReportKeys, dataItems);

            // Providers are grouped by source so each connection is asked once for all of its
            // items.
            var dataProviderGroups = dataProviders.GroupBy(x => x.SourceId);

            foreach (var dataProviderGroup in dataProviderGroups)
            {
                var source = FindSource(dataProviderGroup.Key);
                // A group whose source is no longer registered still yields one not-found item per
                // key, so every requested key gets an entry.
                if (source == null)
                {
                    foreach (var dataProviderItem in dataProviderGroup)
                    {
                        dataItems.Add(ErrorReportItemGenerator.DataItemNotFound(dataProviderItem.ReportItemKey));
                    }

                    continue;
                }

                foreach (var dataItem in source.GetReportDataItems(dataProviderGroup))
                {
                    dataItems.Add(dataItem);
                }
            }
        }

        /// <summary>
        /// Reloads every configuration on each call, not only the missing ones; already registered
        /// ids are skipped inside CreateAndStartSource, so a retry only starts what is absent.
        /// </summary>
        private async Task<bool> LoadSourceConfigurations()
        {
            try
            {
                var response = await SourceCollectionFactory.FetchAllAsync();
                // A successful fetch with no configurations counts as complete, so no retry is
                // scheduled and only a warning is logged.
                if (response.Succeeded && !response.ValidResult.Any())
                {
                    Logger.Log(
                            LogType.Warning, 0,
                            "Could not find any configured OPC Data Access Sources. You must configure an OPC Data Access Source before you can receive alarm or report data.");
                    return true;
                }

                var configurations = response.ValidResult.ToList();
                var containsInvalidConfiguration =
                        configurations.Any(configuration => !configuration.IsBusinessObjectValid());
                // One invalid configuration stops the whole load before any source is created, and
                // the false result leaves the retry in charge.
                if (containsInvalidConfiguration)
                {
                    Logger.Log(
                            LogType.Warning, 0,
                            "OPC Data Access Source could not be created because the associated configuration is not valid or is empty.");
                    return false;
                }

                foreach (var configuration in configurations)
                {
                    await CreateAndStartSource(configuration);
                }

                // Compares the whole registry with the fetched list; for example 3 configurations
                // with 2 starting gives 2 against 3, so the result is false and another attempt
                // follows.
                if (SourceCount == configurations.Count)
                {
                    Logger.Log(LogType.Milestone, 0, "All OPC Data Access Sources are initiated.");
                    return true;
                }
            }
            catch (Exception e)
            {
                // The failed-attempt logger decides whether this exception is logged, so repeated
                // failures during retries may pass without a log entry.
                if (FailedAttemptLogger.ShouldLog)
                {
                    Logger.LogException(
                            e, 0,
                            "Occurred while loading OPC Data Access Sources. Please check that the OPC Data Access AppServer is running. Check error for more details");
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true for an id that is already registered, without starting anything, which
        /// makes repeated loads harmless.
        /// </summary>
        private async Task<bool> CreateAndStartSource(ISourceEdit configuration)
        {
            using (await _lock.LockAsync())
            {
                var existingSource = FindSource(configuration.Id, true);
                if (existingSource != null)
                {
                    return true;
                }

                // Events kept for this source name are invalidated before the new connection
                // starts, so it begins without earlier event state.
                await DispatcherProxy.InvalidateApplicationEvents(configuration.Name);

                var source = CreateSourceDelegate.Invoke();
                var isStarted = await source.Start(configuration);
                if (isStarted)
                {
                    _sources.TryAdd(configuration.Id, source);
                }
                else
                {
                    // A connection that failed to start is stopped and disposed here and never
                    // added, so nothing outside this method holds it.
                    await source.Stop();
                    source.Dispose();
                }

                return isStarted;
            }
        }

        /// <summary>
        /// As a timer callback this is async void, so exceptions it does not catch are not returned
        /// to any caller; LoadSourceConfigurations catches its own.
        /// </summary>
        private async void TimerCallback(object state)
        {
            Logger.LogTrace();
            // Disabled first so a long load cannot overlap the next tick; after a failed attempt
            // the timer stays disabled unless HandleFailedAttempt or another caller changes it.
            SourceManagerTimer.Change(-1, -1);

            if (_isStopped)
            {
                return;
            }

            var completed = await LoadSourceConfigurations();
            if (completed)
            {
                _isTimerRunning.TryUpdate(value => false);
                // A complete load resets the failed-attempt count and turns logging back on for
                // any later failure.
                FailedAttemptLogger.NoOfAttempts = 0;
                FailedAttemptLogger.ShouldLog = true;
            }
            else
            {
                _isTimerRunning.TryUpdate(value => true);
                FailedAttemptLogger.HandleFailedAttempt(SourceManagerTimer);
            }
        }

        private async Task CleanSources()
        {
            // Each connection is stopped before it is disposed, and the registry is cleared only
            // after all of them are done.
            foreach (var source in _sources.Values)
            {
                await source.Stop();
                source.Dispose();
            }

            _sources.Clear();
        }

        public async Task InformSourceCreated(Guid id)
        {
            Interlocked.Increment(ref _potentiallyLongRunningWorkCount);

            try
            {
                var response = await SourceFactory.FetchAsync(id);
                // A failed fetch or an invalid configuration does not create the source; it falls
                // back to the timer, whose next run reloads every configuration.
                if (!response.Succeeded || !response.Result.IsBusinessObjectValid())
                {
                    // When a retry is already pending only a warning is logged, so the timer
                    // schedule is left as it is.
                    if (_isTimerRunning.Value)
                    {
                        Logger.Log(
                                LogType.Warning, 0,
                                $"Could not load source with Id: {id}. Another attempt will be made soon.");
                        return;
                    }

                    _isTimerRunning.TryUpdate(value => true);
                    // The first retry comes after 30 seconds here, unlike Start, which retries
                    // after 1 second.
                    SourceManagerTimer.Change(TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(30));
                    Logger.Log(
                            LogType.Warning, 0,
                            $"Could not load source with Id: {id}. Another attempt will be made after 30 seconds.");
                    return;
                }

                await CreateAndStartSource(response.Result);
            }
            finally
            {
                Interlocked.Decrement(ref _potentiallyLongRunningWorkCount);
            }
        }


        /// <summary>
        /// Update is a delete followed by a create; each step takes the lock on its own, and the
        /// delete only logs a warning when the id was not registered.
        /// </summary>
        public async Task InformSourceUpdated(Guid id)
        {
            await InformSourceDeleted(id);
            await InformSourceCreated(id);
        }

        public async Task InformSourceDeleted(Guid id)
        {
            using (await _lock.LockAsync())
            {
                // Removed from the registry before it is stopped, so lookups during the awaits
                // below no longer find it.
                if (_sources.TryRemove(id, out var source))
                {
                    // The name is read before Stop and Dispose so it can still be used to
                    // invalidate the source's events afterwards.
                    var sourceName = source.SourceName;
                    await source.Stop();
                    source.Dispose();
                    await DispatcherProxy.InvalidateApplicationEvents(sourceName);
                    return;
                }

                Logger.Log(
                        LogType.Warning, 1,
                        "Unable to find active source connection for source Id for deletion.");
            }
        }

        /// <summary>
        /// This and the notifications below look up the connection by source id and return without
        /// error when it is not registered; FindSource still logs the miss.
        /// </summary>
        public async Task InformUpdateHealthAlarm(Guid id, Guid sourceId)
        {
            var source = FindSource(sourceId);
            if (source == null)
            {
                return;
            }

            await source.InformHealthAlarmUpdated(id);
        }


        public async Task InformHeartbeatUpdated(Guid sourceId)
        {
            var source = FindSource(sourceId);
            if (source == null)
            {
                return;
            }

            await source.InformHeartbeatUpdated(sourceId);
        }

        public async Task InformWatchdogCreated(Guid watchdogId, Guid sourceId)
        {
            var source = FindSource(sourceId);
            if (source == null)
            {
                return;
            }

            await source.InformWatchdogCreated(watchdogId);
        }

        public async Task InformWatchdogUpdated(Guid watchdogId, Guid sourceId)
        {
            var source = FindSource(sourceId);
            if (source == null)
            {
                return;
            }

            await source.InformWatchdogUpdated(watchdogId);
        }

        public async Task InformWatchdogDeleted(Guid watchdogId, Guid sourceId)
        {
            var source = FindSource(sourceId);
            if (source == null)
            {
                return;
            }

            await source.InformWatchdogDeleted(watchdogId);
        }

        /// <summary>
        /// Counted as busy work, unlike the other item and watchdog notifications.
        /// </summary>
        public async Task InformItemsUpdated(Guid sourceId)
        {
            Interlocked.Increment(ref _potentiallyLongRunningWorkCount);

            try
            {
                var source = FindSource(sourceId);
                if (source == null)
                {
                    return;
                }

                await source.InformItemsUpdated(sourceId);
            }
            finally
            {
                Interlocked.Decrement(ref _potentiallyLongRunningWorkCount);
            }
        }

        public async Task InformItemDeleted(Guid itemId, Guid sourceId)
        {
            var source = FindSource(sourceId);

            if (source == null)
            {
                return;
            }

            await source.InformItemDeleted(itemId);
        }

        /// <summary>
        /// Re-reads the stored policy and writes it into the shared client parameters, so it
        /// applies to every connection in the process.
        /// </summary>
        public async Task InformCommonCertificateAcceptancePolicyUpdated()
        {
            await SetOpcUaCommonCertificateAcceptancePolicy();
        }

        /// <summary>
        /// Linear scan using a case-sensitive comparison; if several connections share a name, the
        /// first one enumerated is returned.
        /// </summary>
        private ISourceConnection? FindSource(AckRequestData ackRequestData)
        {
            foreach (var source in _sources.Values)
            {
                if (source.SourceName == ackRequestData.AlarmId.LinkName)
                {
                    return source;
                }
            }

            Logger.Log(
                    LogType.Warning, 0,
                    "Could not found source with link name " + ackRequestData.AlarmId.LinkName);
            return null;
        }

        /// <summary>
        /// CreateAndStartSource passes suppressLog true, because a miss there is the expected case
        /// before creation.
        /// </summary>
        public ISourceConnection? FindSource(Guid sourceId, bool suppressLog = false)
        {
            if (_sources.TryGetValue(sourceId, out var source))
            {
                return source;
            }

            if (!suppressLog)
            {
                Logger.Log(LogType.Milestone, 0, $"Could not found source with connection id {sourceId}");
            }

            return null;
        }

        /// <summary>
        /// These are shared client parameters, so clearing the trusted endpoint list and setting
        /// the store paths affects every UA connection this process opens.
        /// </summary>
        private void SetOpcUaCertificateStoreDefaults()
        {
            EasyUAClient.SharedParameters.EngineParameters.CertificateAcceptancePolicy.TrustedEndpointUrlStrings
                    .Clear();
            EasyUAClient.SharedParameters.EngineParameters.ApplicationParameters.ApplicationManifest.InstanceTrustedStorePath =
                    @"%CommonApplicationData%\TELTATRA Software\CertificateStores\MachineDefault";
            EasyUAClient.SharedParameters.EngineParameters.ApplicationParameters.ApplicationManifest.RejectedStorePath =
                    @"%CommonApplicationData%\TELTATRA Software\CertificateStores\RejectedCertificates";
            EasyUAClient.SharedParameters.EngineParameters.ApplicationParameters.ApplicationManifest.InstanceOwnStorePath =
                    @"%CommonApplicationData%\TELTATRA Software\CertificateStores\UA Applications";
        }

        private async Task SetOpcUaCommonCertificateAcceptancePolicy()
        {
            var policy = await GetCommonCertificateEdit();
            // Used when no policy is stored; a stored policy overrides it with its own minimum key
            // size.
            var minKeySize = 1024;

            if (policy != null)
            {
                EasyUAClient.SharedParameters.EngineParameters.CertificateAcceptancePolicy.AcceptAnyCertificate =
                        policy.AcceptAnyCertificate;
                EasyUAClient.SharedParameters.EngineParameters.CertificateAcceptancePolicy.AllowUserAcceptCertificate =
                        policy.AllowUserAcceptCertificate;
                EasyUAClient.SharedParameters.EngineParameters.CertificateAcceptancePolicy
                        .AllowSha1SignedCertificates = policy.AllowSha1SignedCertificates;

                minKeySize = policy.MinimumCertificateKeySize;
            }
            else
            {
                EasyUAClient.SharedParameters.EngineParameters.CertificateAcceptancePolicy.AcceptAnyCertificate =
                        false;
                EasyUAClient.SharedParameters.EngineParameters.CertificateAcceptancePolicy.AllowUserAcceptCertificate =
                        true;
                EasyUAClient.SharedParameters.EngineParameters.CertificateAcceptancePolicy
                        .AllowSha1SignedCertificates = false;
            }

            EasyUAClient.SharedParameters.EngineParameters.CertificateAcceptancePolicy.MinimumCertificateKeySize =
                    minKeySize;
        }

        /// <summary>
        /// Only the first entry of the fetched collection is used; any exception is logged and
        /// turned into null, which makes the caller apply the defaults.
        /// </summary>
        private async Task<ICommonCertificateEdit?> GetCommonCertificateEdit()
        {
            try
            {
                var response = await CommonCertificateEditCollectionFactory.FetchAllAsync();
                return response.ValidResult?.FirstOrDefault();
            }
            catch (Exception e)
            {
                Logger.LogException(
                        e, 0,
                        "Error get CommonCertificateEdit to get CommonCertificateAcceptancePolicy and MinimumCertificateKeySize.");
            }

            return null;
        }

        /// <summary>
        /// These are static events shared by all clients in the process, so every client's log
        /// entries reach the toolkit logger under a DA or UA label.
        /// </summary>
        private void HookUpOpcClientLogEntry()
        {
            EasyDAClient.LogEntry += EasyDAClient_LogEntry;
            EasyUAClient.LogEntry += EasyUAClient_LogEntry;
        }

        private void UnHookOpcClientLogEntry()
        {
            EasyDAClient.LogEntry -= EasyDAClient_LogEntry;
            EasyUAClient.LogEntry -= EasyUAClient_LogEntry;
        }

        private void EasyDAClient_LogEntry(object sender, LogEntryEventArgs e)
        {
            ToolkitLogger.LogClientLogInformation(sender, e, "EasyDA Client");
        }

        private void EasyUAClient_LogEntry(object sender, LogEntryEventArgs e)
        {
            ToolkitLogger.LogClientLogInformation(sender, e, "EasyUA Client");
        }

        #endregion Methods

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Being async void, this returns at the first pending await, so the public Dispose can
        /// return while Stop is still running; the timer is disposed only after Stop finishes.
        /// </summary>
        private async void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            if (_sources != null)
            {
                await Stop();
            }

            SourceManagerTimer?.Dispose();
        }

        #endregion IDisposable
    }
}
