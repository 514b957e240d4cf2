/*
 * Checks the OPC runtime's jobs other than item alarms, end to end. Each test gets a fresh
 * RuntimeJobKit, seeds a source or watchdog, starts the source manager or hosts a single service
 * and calls it over WCF, then waits for what reached the simulated server or the OutsidePrograms
 * recorder. The tests touch state shared across the process: the database, the endpoint cache, the
 * data portal's proxy factory, the shared UA client parameters, and the culture file. For that
 * reason the class runs in the DataPortal collection, and tests put back what they change. Dispose
 * hands teardown to the kit.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Opc.Ua;
using OpcLabs.EasyOpc.UA;
using TELTATRA.BusinessCore.Discovery;
using TELTATRA.BusinessCore.Enumerations;
using TELTATRA.BusinessCore.Helpers;
using TELTATRA.BusinessCore.Licensing;
using TELTATRA.BusinessCore.Resources;
using TELTATRA.DataCore.EF;
using TELTATRA.Source.Opc.AppServer.Services;
using TELTATRA.Source.Opc.Business;
using TELTATRA.Source.Opc.Business.DTOs;
using TELTATRA.Source.Opc.Business.Licensing;
using TELTATRA.Source.Opc.DataAccess.EF.Entities;
using TELTATRA.Source.Opc.Runtime;
using TELTATRA.Source.Opc.Runtime.Helpers;
using System.Threading.Tasks;
using TELTATRA.BusinessCore.Business;
using TELTATRA.BusinessCore.DataAccess;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.BusinessCore.MessageData.Reporting;
using TELTATRA.Source.Opc.Business.Enumerations;
using TELTATRA.Source.Opc.Business.Items;
using TELTATRA.Source.Opc.Business.Resources;
using TELTATRA.Source.Opc.Business.Sources;
using TELTATRA.Source.Opc.Runtime.Contracts;
using TELTATRA.Source.Opc.Runtime.Services;
using TELTATRA.Stubs.OpcServers;
using Xunit;

namespace TELTATRA.Tests.Runtime
{
    /// <summary>
    /// The runtime's jobs beside the item alarms, through its source manager and its services as the runtime hosts them,
    /// over a simulated OPC UA server and the Dispatcher and Reporting runtime reached over WCF.
    /// </summary>
    [Collection("DataPortal")]
    public class ServiceJobTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new test class instance per test, so every test gets its own kit,
        /// database purge, server port and cached endpoints.
        /// </summary>
        private readonly RuntimeJobKit _kit = new RuntimeJobKit();

        /// <summary>
        /// A self-signed certificate that a UA server presented and the runtime rejected.
        /// </summary>
        internal static X509Certificate2 RejectedCertificate => new X509Certificate2(Convert.FromBase64String(
                "MIIBdzCCAR2gAwIBAgIUOxd7I2clbhMKUwR2D7d5HbRxRs0wCgYIKoZIzj0EAwIwEDEOMAwGA1UEAwwFU2ltVUEwIBcNMjYxMjE0MjAxNTUzWhgPMjEyNjExMjAyMDE1NTNaMBAxDjAMBgNVBAMMBVNpbVVBMFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAErE4Z9j3vmGkRExI1FtV51JXRBV0+CQon2tjaosu1X80WrFXAtEm1Pe3+geNIVOujMOoXgdgvjcBlrlMpT5FYb6NTMFEwHQYDVR0OBBYEFAj16Rt1OIzdRnutT8n1r4QGzrQJMB8GA1UdIwQYMBaAFAj16Rt1OIzdRnutT8n1r4QGzrQJMA8GA1UdEwEB/wQFMAMBAf8wCgYIKoZIzj0EAwIDSAAwRQIhAJ6UXsmCwEdPsCpP4ZXjQRt19yX4kAANI9M9QHwETrFBAiAebYAJsKke8x3oXL+2IZBC2qG6TV1LKLE8WKDnXS9eGQ=="));

        /// <summary>
        /// Stops the manager and releases the kit's server, hosts and cache entries after each
        /// test.
        /// </summary>
        public void Dispose() => _kit.Dispose();

        [Fact]
        public async Task WatchdogGoesActiveWhenItsItemStopsChangingAndClearsOnTheNextValue()
        {
            // Timeout 5 seconds. Nothing writes Plant.Status before the first wait, so the
            // watchdog can only go active by timing out.
            _kit.Watchdog(_kit.Source(), 5);
            await _kit.Manager.Start();

            var active = await _kit.Event("ns=2;s=Plant.Status", true);
            // Any new value counts as life. Writing 1, which differs from the initial 0, is
            // expected to clear the alarm with value "1".
            _kit.Space.Set("Plant.Status", 1);
            var cleared = await _kit.Event("ns=2;s=Plant.Status", false);
            // A value or a stop that reaches a watchdog after it was disposed (its source stopping) does nothing.
            var disposed = new TELTATRA.Source.Opc.Runtime.Alarms.Watchdog((await WatchdogEdit.CreateAsync()).Result, Guid.NewGuid(), "S", new TELTATRA.Source.Opc.Runtime.Alarms.AlarmLifetimeIdGenerator());
            disposed.Dispose();
            disposed.StopTimer();
            await disposed.UpdateWatchdogValue(new TELTATRA.Source.Opc.Runtime.OpcUaClient.ClientReceivedDataDto(1));

            // The limit is the timeout formatted as a time span (5 gives "0:00:05"), and the
            // raised event is not yet acknowledged.
            Assert.Equal(("Pump silent", "0:00:05", false, "Pump alive", "1"), (active.Condition.Description, active.Condition.Limit, active.State.IsAcked, cleared.Condition.Description, cleared.Vtq.Value));
        }

        [Fact]
        public async Task HeartbeatWritesItsCyclingValueEveryWriteInterval()
        {
            var written = new System.Collections.Concurrent.ConcurrentQueue<object>();
            // Changed fires for each written node. No other node is written in this test, so the
            // queue holds only the heartbeat's writes.
            _kit.Space.Changed += node => written.Enqueue(node.State.Value);
            _kit.Source(heartbeat: true);
            await _kit.Manager.Start();

            // Returning the queue once it holds two values serves as the non-null "done" for
            // Until.
            await RuntimeJobKit.Until(() => written.Count >= 2 ? written : null);
            // The heartbeat value cycles, and its first two writes are expected to be 0 and then
            // 1.
            Assert.Equal(new object[] { 0, 1 }, written.Take(2));
        }

        [Fact]
        public async Task HealthAlarmGoesActiveWhenTheServerStopsAndClearsWhenItIsBack()
        {
            // A 60 second timeout keeps the watchdog's own event quiet while the server is down.
            _kit.Watchdog(_kit.Source(), 60);
            await _kit.Manager.Start();

            // Dropping the server should raise the connection state alarm. Its native id is the
            // friendly name resource rather than a node id.
            _kit.Server.Dispose();
            var active = await _kit.Event(OpcStringResources.FriendlyName_ConnectionState, true);
            // Restarting on the kit's Endpoint reuses the port from the first start, so the
            // runtime can reconnect to the same address.
            _kit.Server = SimulatedOpcServer.StartUa(_kit.Space, _kit.Endpoint);
            var cleared = await _kit.Event(OpcStringResources.FriendlyName_ConnectionState, false);

            Assert.Equal(("UA server unreachable", 900, false), (active.Alarm.Description, active.Condition.Severity, active.State.IsAcked));
            // Raise and clear must carry the same AlarmLifetimeId, marking one lifetime of the
            // alarm.
            Assert.Equal(active.AlarmLifetimeId, cleared.AlarmLifetimeId);
        }

        [Fact]
        public async Task ReportItemsAndAlarmRequestsAreDeliveredToTheReportingRuntime()
        {
            var watchdogId = _kit.Watchdog(_kit.Source(), 5);
            await _kit.Manager.Start();
            // Waiting for the watchdog to go active first means the report has an active alarm to
            // return.
            await _kit.Event("ns=2;s=Plant.Status", true);
            // The runtime's source service is hosted in this process and reached over WCF like any
            // other caller.
            var runtime = _kit.Client<ISourceRuntime>(_kit.Host<OpcSourceRuntimeService, ISourceRuntime>());

            // Index is echoed back on each item. The second key names no known watchdog and is
            // still expected to produce an item, with index 4.
            await runtime.RequestReportItems("items", new Collection<ReportItemKey> { new ReportItemKey { Type = "Alarm", Id = watchdogId, Index = 3 }, new ReportItemKey { Type = "Alarm", Id = Guid.NewGuid(), Index = 4 } });
            // The answer goes to the Reporting endpoint the kit cached, under the request id
            // "alarms".
            await runtime.RequestAlarms("alarms", "email", "UNK", 0);

            // OutsidePrograms keys alarm items as request id plus "/alarm".
            var items = (AlarmItem[])await RuntimeJobKit.Until(() => _kit.Outside.Deliveries.TryGetValue("items/alarm", out var d) ? d : null);
            var alarms = (AlarmEvent[])await RuntimeJobKit.Until(() => _kit.Outside.Deliveries.TryGetValue("alarms", out var d) ? d : null);
            Assert.Equal((3, "Pump", true), (items[0].Index, items[0].ItemInfo.Name, items[0].State.IsActive));
            Assert.Equal(4, items[1].Index);
            // Only the one active watchdog is expected in the alarm request's answer.
            Assert.Equal("Pump", Assert.Single(alarms).Alarm.Name);
        }

        [Fact]
        public async Task SavedItemsAndWatchdogsReachTheRunningSourceWithoutARestart()
        {
            var sourceId = _kit.Source();
            await _kit.Manager.Start();
            var address = _kit.Host<OpcConfigurationService, IOpcConfigurationService>();
            // The configuration service is cached under the OPC module and its PeerGroup. Saves of
            // items and watchdogs are expected to reach the running source through it, without
            // restarting the manager.
            await _kit.Cache("OPC", "IOpcConfigurationService", address, TELTATRA.Source.Opc.Business.ModuleInfo.PeerGroup);

            // The item alarms on Plant.Level as a level alarm.
            var item = (await ItemEdit.CreateAsync()).Result;
            (item.Name, item.ItemId, item.Type) = ("Level", "ns=2;s=Plant.Level", AlarmType.Level);
            await item.LoadAlarmDetails();
            // Six details are added, but only HiLevel is enabled. Its condition is greater than
            // 30, so Level's 35 is expected to raise "Level high" with value "35".
            foreach (var type in new[] { AlarmDetailsType.Boolean, AlarmDetailsType.ValueMatch, AlarmDetailsType.HiHiLevel, AlarmDetailsType.HiLevel, AlarmDetailsType.LoLevel, AlarmDetailsType.LoLoLevel })
            {
                var detail = item.AlarmDetails.AddNew();
                (detail.Type, detail.EnableAlarm, detail.AlarmConditionValue, detail.Operator, detail.ActiveDescription) = (type, type == AlarmDetailsType.HiLevel, "30", ComparisionOperator.GreaterThan, "Level high");
                (detail.AckSyncReadAckedValue, detail.AckSyncWriteAckedValue) = ("1", "1");
            }

            // Saved sets ParentId to the source before saving.
            await Saved(item, sourceId);
            var raised = await _kit.Event("ns=2;s=Plant.Level", true);

            var watchdog = (await WatchdogEdit.CreateAsync()).Result;
            (watchdog.Name, watchdog.ItemId, watchdog.Timeout, watchdog.ActiveDescription) = ("Pump", "ns=2;s=Plant.Status", 5, "Pump silent");
            await Saved(watchdog, sourceId);
            // Waits until the configuration service has applied the watchdog, so the write to
            // Plant.Status below is watched by it.
            await _kit.Client<IOpcConfigurationService>(address).WaitUntilNotBusy();
            _kit.Space.Set("Plant.Status", 7);
            // After the 5 second timeout the active event carries the last value written, 7.
            var watched = await _kit.Event("ns=2;s=Plant.Status", true);

            Assert.Equal(("Level high", "35"), (raised.Condition.Description, raised.Vtq.Value));
            Assert.Equal(("Pump silent", "7"), (watched.Condition.Description, watched.Vtq.Value));
        }

        [Fact]
        public async Task WaitUntilNotBusyReturnsOnlyWhenACreatedSourceHasStarted()
        {
            var configuration = _kit.Client<IOpcConfigurationService>(_kit.Host<OpcConfigurationService, IOpcConfigurationService>());
            await _kit.Manager.Start();
            // The source row is added after Start, so the manager learns of it only through
            // InformSourceCreated.
            var sourceId = _kit.Source();

            await configuration.InformSourceCreated(sourceId);
            // WaitUntilNotBusy must not return before the created source has started, which
            // SourceCount 1 then shows.
            await configuration.WaitUntilNotBusy();

            Assert.Equal(1, _kit.Manager.SourceCount);
        }

        [Fact]
        public async Task RequestStatusAnswersTheModulesHealth()
        {
            // With no licence and no OPC data in the purged database, the expected status is
            // DEGRADED with those two notes, and no complaint about the database or reachability.
            var status = await _kit.Client<IModuleHealth>(_kit.Host<RequestStatus, IModuleHealth>()).GetModuleHealthStatus();

            Assert.Equal(StartupStatus.DEGRADED, status.Status);
            Assert.Contains(LicenseNotificationStrings.ModuleNotLicensed(License.Instance.ModuleFriendlyName), status.Details);
            Assert.Contains("OPC Data is not configured", status.Details);
            Assert.DoesNotContain("SQL Server unresponsive", status.Details);
            Assert.DoesNotContain("not reachable", status.Details);
        }

        [Fact]
        public async Task ConnectBrowseAndReadReachTheServers()
        {
            var connect = _kit.Client<IOpcConnectService>(_kit.Host<OpcConnectService, IOpcConnectService>());
            var browse = _kit.Client<IOpcBrowseService>(_kit.Host<OpcBrowseService, IOpcBrowseService>());
            var reader = _kit.Client<IItemValueReaderService>(_kit.Host<ItemValueReaderService, IItemValueReaderService>());
            // A DA simulator on a free port over the same address space, so browsing by host and
            // port finds exactly one server.
            using (var da = SimulatedOpcServer.StartDa(_kit.Space, "127.0.0.1", 0, "TELTATRA.OpcSimulator.1"))
            {
                Assert.True((await connect.Connect(Ua(_kit.Endpoint))).Succeeded);
                // Nothing is expected to listen on port 1, so this connect has to fail.
                Assert.False((await connect.Connect(Ua("opc.tcp://127.0.0.1:1/Nowhere"))).Succeeded);
                Assert.Equal("TELTATRA.OpcSimulator.1", Assert.Single(browse.GetServerInfoForMachine("127.0.0.1:" + da.Port).ServerInfos).ProgId);
                Assert.Contains("ns=2;s=Plant.Level", browse.BrowseLeavesForMachine(Ua(_kit.Endpoint)).Leaves.Select(l => l.ItemId));
                // The value is read from Level and the substitution text from Spare, giving "35"
                // and "spare".
                var read = reader.ReadValue(Ua(_kit.Endpoint), new ReadItemValueArgsDto { ItemId = "ns=2;s=Plant.Level", BitPick = BitPickOption.None, ValueSubstitutionItemId = "ns=2;s=Plant.Spare" });
                Assert.Equal((true, "35", "spare"), (read.Succeeded, read.ItemValue.CurrentValue, read.ItemValue.CurrentValueSubstitution));
            }
        }

        [Fact]
        public async Task CertificatesAreListedAndTrustedAndTheCommonPolicyIsAppliedToTheUaClients()
        {
            var certificate = RejectedCertificate;
            var stores = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TELTATRA Software", "CertificateStores");
            // The certificate is dropped into the directory store named RejectedCertificates,
            // under the common application data folder, where the service is expected to list it.
            new CertificateStoreIdentifier { StoreType = CertificateStoreType.Directory, StorePath = Path.Combine(stores, "RejectedCertificates") }.OpenStore().Add(certificate);
            var service = _kit.Client<ICertificateService>(_kit.Host<CertificateService, ICertificateService>());
            try
            {
                var rejected = service.FetchAllCertificateInfos().Result.Single(c => c.Thumbprint == certificate.Thumbprint);
                Assert.True(service.TrustCertificate(rejected).Succeeded);
                // The info fetched before trusting still reads untrusted, while a fresh fetch
                // reads trusted.
                Assert.Equal((false, true), (rejected.IsTrusted, service.FetchAllCertificateInfos().Result.Single(c => c.Thumbprint == certificate.Thumbprint).IsTrusted));
            }
            finally
            {
                // Removes every file carrying the thumbprint in any store under the folder, so the
                // trust does not carry over to later runs.
                foreach (var file in Directory.GetFiles(stores, "*" + certificate.Thumbprint + "*", SearchOption.AllDirectories))
                {
                    File.Delete(file);
                }
            }

            var policy = (await CommonCertificateEdit.CreateAsync()).Result;
            (policy.AcceptAnyCertificate, policy.MinimumCertificateKeySize) = (true, 2048);
            Assert.True((await policy.SaveAsync()).Succeeded);
            await _kit.Manager.InformCommonCertificateAcceptancePolicyUpdated();
            // The policy is read back from the shared engine parameters that the UA clients use.
            var applied = EasyUAClient.SharedParameters.EngineParameters.CertificateAcceptancePolicy;
            Assert.Equal((true, 2048), (applied.AcceptAnyCertificate, applied.MinimumCertificateKeySize));
            // The screens' policy control saves the stored policy taken from the fetched list.
            var stored = (await Win911BusinessListBase<CommonCertificateEditCollection, CommonCertificateEdit>.FetchAllAsync()).Result.First();
            // Only the key size changes on the fetched stored policy: 2048 becomes 4096, while
            // AcceptAnyCertificate stays true.
            stored.MinimumCertificateKeySize = 4096;
            Assert.True((await stored.SaveAsync()).Succeeded);
            await _kit.Manager.InformCommonCertificateAcceptancePolicyUpdated();
            Assert.Equal((true, 4096), (applied.AcceptAnyCertificate, applied.MinimumCertificateKeySize));
            // With the database purged there is no stored policy, and the expected fallback is
            // accept-any off with a minimum key size of 1024.
            DataLayer<OpcModel>.Purge();
            await _kit.Manager.InformCommonCertificateAcceptancePolicyUpdated();
            Assert.Equal((false, 1024), (applied.AcceptAnyCertificate, applied.MinimumCertificateKeySize));
        }

        [Fact]
        public async Task PeerCoordinatorTakesAPeersSuffix()
        {
            var suffix = Guid.NewGuid();
            await _kit.Client<IOpcPeerCoordinatorService>(_kit.Host<OpcPeerCoordinatorService, IOpcPeerCoordinatorService>()).SetSuffix(suffix);
            // SetSuffix is expected to land in the process-wide service lifetime suffix.
            Assert.Equal(suffix, LifetimeSuffixManager.ServiceLifetimeSuffix);
        }

        [Fact]
        public async Task PortalServesPagedFetchesAndUpdatesAndRefusesAnInvalidObjectWithItsBrokenRules()
        {
            var sourceId = _kit.Source();
            var address = _kit.Host<OpcWcfPortal, IWcfPortal>();
            // Saved so the finally block can put back the factory other tests rely on.
            var previous = Csla.DataPortal.ProxyFactory;
            // The configuration UI's path for this test's flow only; the portal itself, serving in this process, stays local.
            var client = new System.Threading.AsyncLocal<bool> { Value = true };
            // The AsyncLocal value flows only with this test's async context, so calls made from
            // here get the WCF proxy, while portal calls served on other flows see false and get
            // null.
            Csla.DataPortal.ProxyFactory = () => client.Value ? new WcfPagedDataPortalProxy(address) : null;
            try
            {
                var watchdog = (await WatchdogEdit.CreateAsync()).Result;
                (watchdog.Name, watchdog.ItemId, watchdog.Timeout) = ("Pump", "ns=2;s=Plant.Status", 5);
                // Saved through the proxy, then fetched back by its Id, so the edit below works on
                // the stored object.
                watchdog = (await WatchdogEdit.FetchAsync((await Saved(watchdog, sourceId)).Id)).Result;
                watchdog.Timeout = 30;
                watchdog = (await watchdog.SaveAsync()).Result;
                var stored = watchdog.Timeout;
                // Timeout 1 is expected to break a validation rule. The Update comes back with an
                // error naming Timeout instead of throwing.
                watchdog.Timeout = 1;
                var refused = await new WcfPagedDataPortalProxy(address).Update(watchdog);
                // An object of a type the portal does not accept; the reason is expected in the
                // inner exception.
                var foreign = await new WcfPagedDataPortalProxy(address).Update(new System.Text.StringBuilder("x"));
                // Asks for a page of a request id that was never started, which is expected to
                // fault.
                var unknownPage = await Record.ExceptionAsync(() => _kit.Client<IWcfPortal>(address).FetchPagedAsync(new PagedRequest { RequestId = Guid.NewGuid(), TotalPages = 2 }));

                Assert.Equal(30, stored);
                Assert.Contains("Timeout", refused.Error.Message);
                Assert.Contains("is not accepted by the portal", foreign.Error.InnerException?.Message);
                Assert.Contains("unknown or has expired", Assert.IsAssignableFrom<System.ServiceModel.FaultException>(unknownPage).Message);
            }
            finally
            {
                Csla.DataPortal.ProxyFactory = previous;
            }
        }

        [Fact]
        public async Task AppServerServicesAnswerModuleInformationEndpointsTheUiZipAndCultureChanges()
        {
            var info = _kit.Client<IModuleInformation>(_kit.Host<ModuleInformationService, IModuleInformation>());
            var refresh = _kit.Host<RefreshProbe, IRuntimeInfo>();
            var services = info.GetModuleServices();
            // Points the OPC module's IRuntimeInfo at RefreshProbe. Setting entry points is then
            // expected to call RefreshServiceCache on it.
            await info.SetModuleEntryPoints(new List<ServiceEndpointCacheItem> { new ServiceEndpointCacheItem { Module = new ModuleInformation(ModuleInfo.System, "OPC", "Peer", ""), ContractName = typeof(IRuntimeInfo).FullName, Location = refresh } });

            Assert.Equal("OPC", info.GetModuleInfo().Type);
            // Fourteen services are listed. The source runtime is expected at its fixed address on
            // port 8730.
            Assert.Equal(14, services.Count);
            Assert.Contains(services, s => s.ContractName == typeof(ISourceRuntime).FullName && s.Location == "http://127.0.0.1:8730/OpcSourceRuntimeService/SourceRuntime");
            Assert.Equal(refresh, Assert.Single(ServiceEndpointCache.Singleton.Items).Location);
            // Returning "" is only a non-null signal that the probe was called at least once.
            await RuntimeJobKit.Until(() => RefreshProbe.Calls > 0 ? "" : null);

            var gui = _kit.Client<IGuiHost>(_kit.Host<GuiHostService, IGuiHost>());
            var zip = await gui.GetZipFile();
            using (var archive = new System.IO.Compression.ZipArchive(new MemoryStream(zip.Result)))
            {
                // The zip served to the UI must carry the WPF UI assembly.
                Assert.Contains(archive.Entries, e => e.FullName == "TELTATRA.Source.Opc.UI.WPF.dll");
            }
            var file = ProgramDataFolder.PathOf("Culture.txt");
            // The culture file and both resource cultures are captured first. The finally block
            // restores them, deleting the file if it did not exist before.
            var before = (File.Exists(file) ? File.ReadAllText(file) : null, OpcStringResources.Culture, StringResources.Culture);
            try
            {
                Assert.True(gui.CultureCodeUpdated("de-DE"));
                Assert.Equal("de-DE", CultureManagerProgramData.CultureInfo.Name);
            }
            finally
            {
                if (before.Item1 == null) File.Delete(file); else File.WriteAllText(file, before.Item1);
                (OpcStringResources.Culture, StringResources.Culture) = (before.Item2, before.Item3);
            }
        }

        /// <summary>
        /// Anonymous connection by URL only, as the connect, browse and read services take it.
        /// </summary>
        private static ConnectionDto Ua(string endpoint) => new ConnectionDto
        {
            IsUAServer = true, SourceName = "Plant", ServerAddress = endpoint, AuthenticationType = AuthenticationTypes.Anonymous, EndpointSelectionPolicyType = EndpointSelectionPolicyTypes.ConnectUsingUrlOnly
        };

        /// <summary>
        /// Stores a new object of a source; its ParentId has no setter and is loaded as a DAL loads it.
        /// </summary>
        private static async Task<T> Saved<T>(T obj, Guid sourceId) where T : Win911BusinessBase<T>
        {
            ((IManagedValues)obj).LoadValue("ParentId", sourceId);
            // SaveAsync returns a result wrapper whose Result is the saved object; callers
            // continue with that object and not with obj.
            var saved = await obj.SaveAsync();
            // On failure, the save's error becomes the assertion message.
            Assert.True(saved.Succeeded, saved.Error);
            return saved.Result;
        }
    }

    /// <summary>
    /// The runtime's IRuntimeInfo as the module information service tells it to refresh its endpoint cache.
    /// </summary>
    public class RefreshProbe : IRuntimeInfo
    {
        /// <summary>
        /// Static because the hosted instance is out of the test's reach; Interlocked because WCF
        /// calls may arrive on any thread.
        /// </summary>
        public static int Calls;

        public Task RefreshServiceCache()
        {
            System.Threading.Interlocked.Increment(ref Calls);
            return Task.CompletedTask;
        }
    }
}
