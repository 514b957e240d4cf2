/*
 * Drives the configuration screens' commands end to end. Each test hosts the runtime service it
 * needs in this process and registers its endpoint in the kit's endpoint cache. The command then
 * runs through a Csla data portal, whose proxy factory the constructor points at a WCF proxy over
 * the hosted OpcWcfPortal. A new RuntimeJobKit per test instance gives every test fresh hosts,
 * cache and data, and Dispose puts the original proxy factory back for the rest of the DataPortal
 * collection. Simulated servers, planted certificates, the dispatcher host and module state are
 * set up inside each test and undone in using or finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Opc.Ua;
using TELTATRA.BusinessCore.Business;
using TELTATRA.BusinessCore.DataAccess;
using TELTATRA.BusinessCore.Discovery;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.BusinessCore.ServiceBases;
using TELTATRA.Dispatcher.Business;
using TELTATRA.Dispatcher.Business.Label;
using TELTATRA.Dispatcher.Business.NotificationPolicy;
using TELTATRA.Source.Opc.Business;
using TELTATRA.Source.Opc.Business.AssociationObjects;
using TELTATRA.Source.Opc.Business.Commands;
using TELTATRA.Source.Opc.Business.DTOs;
using TELTATRA.Source.Opc.Business.Enumerations;
using TELTATRA.Source.Opc.Business.Items;
using TELTATRA.Source.Opc.Business.Label;
using TELTATRA.Source.Opc.Business.Licensing;
using TELTATRA.Source.Opc.Business.NotificationPolicy;
using TELTATRA.Source.Opc.Business.OpcDaBrowse;
using TELTATRA.Source.Opc.Business.OpcItemBrowse;
using TELTATRA.Source.Opc.Business.Resources;
using TELTATRA.Source.Opc.Business.Sources;
using TELTATRA.Source.Opc.Runtime;
using TELTATRA.Source.Opc.Runtime.Contracts;
using TELTATRA.Source.Opc.Runtime.Services;
using TELTATRA.Stubs.Host;
using TELTATRA.Stubs.OpcServers;
using TELTATRA.Tests.BusinessCore;
using WcfTaskSupport;
using Xunit;

namespace TELTATRA.Tests.Runtime
{
    /// <summary>
    /// The configuration screens' commands and lists, sent as the screens send them: through a remote data portal to the
    /// runtime's OpcWcfPortal, where they call the runtime's own services (and the Dispatcher) found in the endpoint cache.
    /// </summary>
    [Collection("DataPortal")]
    public class UiCommandTests : IDisposable
    {
        /// <summary>
        /// Owns the hosts, the endpoint cache and the stored sources used by every test. It is
        /// disposed only after the proxy factory has been restored.
        /// </summary>
        private readonly RuntimeJobKit _kit = new RuntimeJobKit();
        /// <summary>
        /// Read while the field initialisers run, before the constructor replaces the factory, so
        /// Dispose can restore the factory the collection started with.
        /// </summary>
        private readonly Func<Csla.DataPortalClient.IDataPortalProxy> _previous = Csla.DataPortal.ProxyFactory;

        public UiCommandTests()
        {
            // Hosted once per test instance; the factory lambda below captures this portal.
            var portal = _kit.Host<OpcWcfPortal, IWcfPortal>();
            // The screens' flow only goes remote; the portal, serving in this process, stays local.
            var client = new AsyncLocal<bool> { Value = true };
            // Calls from the test's own async flow see Value true and get the WCF proxy. The
            // portal's server-side calls run on threads that never received this value, so they
            // get null and do not loop back into the portal.
            Csla.DataPortal.ProxyFactory = () => client.Value ? new WcfPagedDataPortalProxy(portal) : null;
        }

        public void Dispose()
        {
            // The factory is restored before the kit shuts its hosts down, so no later test builds
            // a proxy to a portal that is going away.
            Csla.DataPortal.ProxyFactory = _previous;
            _kit.Dispose();
        }

        [Fact]
        public async Task TestConnectionConnectsToAUaAndADaServerAndGivesTheRuntimesReasonForAnUnreachableOne()
        {
            // Only the connect service is registered. The UA case uses the kit's own endpoint, and
            // the unreachable case uses port 1, where nothing listens.
            await Serve<OpcConnectService, IOpcConnectService>();
            // Port 0 lets the simulator take a free port, read back as da.Port and joined to the
            // machine as host:port.
            using (var da = SimulatedOpcServer.StartDa(_kit.Space, "127.0.0.1", 0, "TELTATRA.OpcSimulator.1"))
            {
                var ua = (await TestConnectionCommand.ExecuteAsync(Ua(_kit.Endpoint))).Result;
                var classic = (await TestConnectionCommand.ExecuteAsync(new ConnectionDto { Machine = "127.0.0.1:" + da.Port, ServerAddress = "TELTATRA.OpcSimulator.1" })).Result;
                var unreachable = (await TestConnectionCommand.ExecuteAsync(Ua("opc.tcp://127.0.0.1:1/Nowhere"))).Result;

                // The reason is checked only for the UA connection; for the classic server only
                // the success flag is asserted.
                Assert.Equal((true, OpcStringResources.Message_ConnectionTestSucceeded, true), (ua.Result, ua.Reason, classic.Result));
                Assert.Equal((false, OpcStringResources.Message_ConnectionTestFail), (unreachable.Result, unreachable.Reason));
            }
        }

        [Fact]
        public async Task BrowseCommandsListTheMachinesTheServersOfAMachineAndTheItemsOfAServer()
        {
            // Only the browse service is registered, so all four commands reach the same runtime
            // service.
            await Serve<OpcBrowseService, IOpcBrowseService>();
            using (var da = SimulatedOpcServer.StartDa(_kit.Space, "127.0.0.1", 0, "TELTATRA.OpcSimulator.1"))
            {
                var machines = (await NetworkComputerCommand.ExecuteAsync()).Result;
                var servers = (await OpcDaServerCommand.ExecuteAsync("127.0.0.1:" + da.Port)).Result;
                // The items are sorted by their default ordering here, and the first assertion on
                // them checks that this ordering agrees with ordinal order of ItemId.
                var items = (await BrowseItemCommand.ExecuteAsync(Ua(_kit.Endpoint))).Result.Items.OrderBy(i => i).ToList();
                // The whole result is kept rather than its Result, because a failed browse is read
                // through Succeeded and Error.
                var unreachable = await BrowseItemCommand.ExecuteAsync(Ua("opc.tcp://127.0.0.1:1/Nowhere"));

                // Mono has no WinNT directory provider: the runtime lists no machine and gives its reason.
                Assert.Equal((false, 0, true), (machines.Result, machines.Items.Count, machines.Reason.Contains("Exception")));
                // Assert.Single also fails if the simulator reports more than one server on that
                // port.
                Assert.Equal("TELTATRA.OpcSimulator.1", Assert.Single(servers.Items).ProgId);
                Assert.Equal(items.Select(i => i.ItemId).OrderBy(id => id, StringComparer.Ordinal), items.Select(i => i.ItemId));
                Assert.Contains("ns=2;s=Plant.Level", items.Select(i => i.ItemId));
                Assert.Equal((false, OpcStringResources.Error_UnableToConnectToSpecifiedServer), (unreachable.Succeeded, unreachable.Error));
            }
        }

        [Fact]
        public async Task CertificatesAreListedAndTrustedThroughTheCommands()
        {
            // The certificate service reads the stores from disk, so the test plants a rejected
            // certificate there directly.
            await Serve<CertificateService, ICertificateService>();
            var certificate = ServiceJobTests.RejectedCertificate;
            // The stores sit under the common application data folder. Adding to the rejected
            // store gives the service exactly one untrusted certificate with a known thumbprint.
            var stores = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TELTATRA Software", "CertificateStores");
            new CertificateStoreIdentifier { StoreType = CertificateStoreType.Directory, StorePath = Path.Combine(stores, "RejectedCertificates") }.OpenStore().Add(certificate);
            try
            {
                // Matching on the thumbprint finds the planted certificate among any others, and
                // fails if it is listed twice.
                var rejected = (await FetchCertificatesCommand.ExecuteAsync()).Result.CertificateInfos.Single(c => c.Thumbprint == certificate.Thumbprint);
                // The trust command is given the info object from the first fetch; the second
                // fetch must then report it as trusted.
                var trust = (await TrustCertificateCommand.ExecuteAsync(rejected)).Result;
                var fetched = (await FetchCertificatesCommand.ExecuteAsync()).Result;

                Assert.Equal((false, true, null), (rejected.IsTrusted, trust.Success, trust.Reason));
                // TimeValidTo is converted to UTC before comparing, so the expected time holds in
                // any time zone. ApplicationUris is expected to be empty for this certificate.
                Assert.Equal(("CN=SimUA", "3B177B2367256E130A5304760FB7791DB47146CD", new DateTime(2126, 11, 20, 20, 15, 53), ""), (rejected.IssuerName, rejected.SerialNumber, rejected.TimeValidTo.ToUniversalTime(), rejected.ApplicationUris));
                Assert.True(fetched.Success);
                Assert.True(fetched.CertificateInfos.Single(c => c.Thumbprint == certificate.Thumbprint).IsTrusted);
            }
            finally
            {
                // Removes every file carrying the thumbprint anywhere below the store root,
                // including any copy the trust step wrote outside the rejected store.
                foreach (var file in Directory.GetFiles(stores, "*" + certificate.Thumbprint + "*", SearchOption.AllDirectories))
                {
                    File.Delete(file);
                }
            }
        }

        [Fact]
        public async Task WaitUntilNotBusyReturnsOnceTheRuntimeIsIdleAndFailsWithoutARuntime()
        {
            // Runs before any service is registered, so the command finds no endpoint in the cache
            // and fails with the error asserted below.
            var missing = await WaitUntilNotBusyCommand.ExecuteAsync();
            await Serve<OpcConfigurationService, IOpcConfigurationService>();

            Assert.True((await WaitUntilNotBusyCommand.ExecuteAsync()).Succeeded);
            Assert.Equal("No endpoint of IOpcConfigurationService is known.", missing.Error);
        }

        [Fact]
        public async Task DatabaseConnectionNamesTheServerOfTheOpcDatabase()
        {
            // No service is hosted for this command. The expected connection uses the
            // |DataDirectory| placeholder rather than an absolute path.
            Assert.Equal("|DataDirectory|/OPC.db", (await DatabaseConnectionCommand.Execute()).Result.ServerConnection);
        }

        [Fact]
        public async Task NotificationPoliciesAndLabelsComeFromTheDispatcher()
        {
            // A real dispatcher configuration, read from the dispatcher.json beside the test
            // binaries, so the policy and label lists have known content.
            var host = new ServiceHost(new DispatcherConfiguration(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dispatcher.json")));
            var address = WcfTestHost.FreeAddress();
            host.AddServiceEndpoint(typeof(IDispatcherConfiguration), Bindings.Create(), address);
            TaskSupport.Attach(host);
            host.Open();
            // Saved so finally can put it back; the test re-initialises the module as OPC in this
            // peer group while the lists look up the dispatcher.
            var module = ModuleState.CurrentModule;
            try
            {
                ModuleState.Initialize(new ModuleInformation(ModuleInfo.System, "OPC", ModuleInfo.PeerGroup, ""));
                // Registers the address as the Dispatcher module's IDispatcherConfiguration
                // endpoint, which the two list fetches then use.
                await _kit.Cache("Dispatcher", "IDispatcherConfiguration", address);

                var policies = await Win911ReadOnlyListBase<NotificationPolicyViewCollection, NotificationPolicyView>.FetchAllAsync();
                var labels = await Win911ReadOnlyListBase<LabelViewCollection, LabelView>.FetchAllAsync();

                // Compared as a sequence, so the policies must come back in the file's order.
                Assert.Equal(new[] { "Operators", "Maintenance" }, policies.Result.Select(p => p.Name));
                Assert.Equal((3, "Line 1", new Guid("aeb73c38-d09e-492f-b550-b21118bb8d90")), (labels.Result.Count, labels.Result[0].Name, labels.Result[0].Id));
            }
            finally
            {
                // Module state is restored first; Abort closes the host at once rather than
                // waiting for open channels.
                ModuleState.Initialize(module);
                host.Abort();
            }
        }

        [Fact]
        public async Task ScreensAddAndDuplicateItemsAndLoadASourcesItemsWatchdogsAndHealthAlarm()
        {
            // A stored source gives the watchdog and both items a parent id.
            var sourceId = _kit.Source();
            var label = Guid.NewGuid();
            var watchdog = (await WatchdogEdit.CreateAsync(Guid.NewGuid())).Result;
            (watchdog.ParentId, watchdog.Name, watchdog.Timeout) = (sourceId, "Pump", 30);
            var association = (await WatchdogToLabelEdit.CreateAsync(Guid.NewGuid())).Result;
            (association.LabelId, association.WatchdogId) = (label, watchdog.Id);
            // The label association belongs to the watchdog's collection, so it is saved by the
            // watchdog's SaveAsync.
            watchdog.LabelsAssociation.Add(association);
            Assert.True((await watchdog.SaveAsync()).Succeeded);
            // CreateWithChildrenAsync gives the item its condition children, which is why six
            // alarm details come back after the load.
            var item = (await ItemEdit.CreateWithChildrenAsync(Guid.NewGuid())).Result;
            (item.ParentId, item.Name, item.ItemId, item.HiAlarm.EnableAlarm) = (sourceId, "Level", "ns=2;s=Plant.Level", true);
            item.LabelsAssociation.AddNew().LabelId = label;
            // The copy is made from the unsaved item. It keeps the enabled Hi alarm and the label,
            // but must get its own Id, as the last assertion checks.
            var copy = (await ItemEdit.CreateAsync(item)).Result;
            copy.Name = "Level copy";
            Assert.True((await item.SaveAsync()).Succeeded);
            Assert.True((await copy.SaveAsync()).Succeeded);

            var source = (await SourceEdit.FetchAsync(sourceId)).Result;
            // AreItemsLoaded is read before LoadItems, so the tuple records false after the fetch,
            // then whether the load succeeded.
            var loaded = (source.AreItemsLoaded, (await source.LoadItems()).Succeeded);
            var stored = source.Items.Single(i => i.Name == "Level copy");
            // The copy's alarm details are loaded on their own before they are compared with what
            // was saved.
            await stored.LoadAlarmDetails();

            // Two items mean both the original and the copy were stored. The watchdog's single
            // label is the one associated before saving, and the health alarm property loads as
            // true.
            Assert.Equal((false, true, 2, label, true), (loaded.Item1, loaded.Item2, source.Items.Count, source.Watchdogs.Single().Labels.Single(), source.LoadEnableHealthAlarmProperty()));
            Assert.Equal((6, true, false, label), (stored.AlarmDetails.Count, stored.HiAlarm.EnableAlarm, stored.LoAlarm.EnableAlarm, stored.LabelIds.Single()));
            Assert.NotEqual(item.Id, stored.Id);
        }

        /// <summary>
        /// Fetched through the same remote portal; the assertion expects a server limit of 0.
        /// </summary>
        [Fact]
        public void ScreensSeeTheModuleUnlicensed() => Assert.Equal(0u, Csla.DataPortal.Fetch<LicenseView>().ServerLimit);

        /// <summary>
        /// An anonymous UA connection that uses the given URL as it is. It serves both the kit's
        /// endpoint and the unreachable address.
        /// </summary>
        private static ConnectionDto Ua(string endpoint) => new ConnectionDto
        {
            IsUAServer = true, SourceName = "Plant", ServerAddress = endpoint, AuthenticationType = AuthenticationTypes.Anonymous, EndpointSelectionPolicyType = EndpointSelectionPolicyTypes.ConnectUsingUrlOnly
        };

        /// <summary>
        /// Hosts the runtime's service and puts it into the endpoint cache as the runtime of this module's peer group.
        /// </summary>
        private Task Serve<TService, TContract>() => _kit.Cache("OPC", typeof(TContract).Name, _kit.Host<TService, TContract>(), ModuleInfo.PeerGroup);
    }
}
