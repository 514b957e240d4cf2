/*
 * Starts a TestModule whose overrides log each lifecycle step into Steps. A core module hosted
 * over WCF is put into the endpoint cache so that the module's required Core group can be found.
 * The test calls the module's own probe host while it runs, then stops the module and checks the
 * order of the steps and the probe host's state at the logic and stop steps.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.Threading.Tasks;
using TELTATRA.BusinessCore.Discovery;
using TELTATRA.BusinessCore.Enumerations;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.BusinessCore.Licensing;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.BusinessCore.ServiceBases;
using Xunit;

namespace TELTATRA.Tests.BusinessCore
{
    [Collection("DataPortal")]
    public class ModuleInitializationTests
    {
        /// <summary>
        /// Served over WCF as the Core module. It reports the Core group type and no services.
        /// </summary>
        public class CoreModule : IModuleInformation
        {
            public ModuleInformation GetModuleInfo() => new ModuleInformation("Plant", "Core", "", "Core") { ModuleGroupType = ModuleGroupType.Core };

            public List<ServiceInformation> GetModuleServices() => new List<ServiceInformation>();

            public Task SetModuleEntryPoints(List<ServiceEndpointCacheItem> cacheItems) => Task.CompletedTask;
        }

        private class TestLicense : LicenseBase
        {
            public override string ModuleFriendlyName => "Test";
        }

        private class TestModule : ModuleInitialization
        {
            public readonly List<string> Steps = new List<string>();
            public readonly TestLicense License = new TestLicense();
            /// <summary>
            /// Chosen before Start, so the test knows where the probe host will listen.
            /// </summary>
            public string ProbeAddress = WcfTestHost.FreeAddress();
            public ServiceHost Probe;

            /// <summary>
            /// Core is the only required group, and the cache item below supplies it.
            /// </summary>
            protected override IReadOnlyCollection<ModuleGroupType> RequiredModules => new[] { ModuleGroupType.Core };
            public override string LocalServiceName => "Test";
            protected override string StartingServiceMessage => "starting";
            protected override string ServiceStartedMessage => "started";
            protected override string StoppingServiceMessage => "stopping";
            protected override string ServiceStoppedMessage => "stopped";

            protected override LicenseBase LocalLicenseInstance()
            {
                Steps.Add("license");
                return License;
            }

            protected override void InitializeHighPriorityServiceHosts(Collection<ServiceHost> hosts) => Steps.Add("high-priority hosts");

            protected override void InitializeServiceHosts()
            {
                Steps.Add("hosts");
                // Added to the base's ServiceHosts. The recorded steps show it Opened by the logic
                // step and Closed by OnServicesStopped.
                Probe = new ServiceHost(typeof(ProbeService));
                Probe.AddServiceEndpoint(typeof(IProbe), Bindings.Create(), ProbeAddress);
                ServiceHosts.Add(Probe);
            }

            protected override Task<GenericResult> StartLogicDependentFromModules()
            {
                // The probe's state shows whether the hosts were opened before this step.
                Steps.Add("logic " + Probe.State);
                return base.StartLogicDependentFromModules();
            }

            protected override void OnServicesStopped() => Steps.Add("stopped " + Probe.State);
        }

        [Fact]
        public async Task Start_WaitsForTheCoreThenOpensTheHostsAndStopClosesThem()
        {
            ModuleState.Initialize(new ModuleInformation("Plant", "OPC", "A", ""));
            // Disposing the core host at the end of the block closes it.
            using (var core = WcfTestHost.Open<CoreModule, IModuleInformation>(out var coreAddress))
            {
                await ModuleInformationHelper.SaveCacheItemsAsync(new[]
                {
                    new ServiceEndpointCacheItem
                    {
                        // The item needs the Core group type and the IModuleInformation contract
                        // so the module can find the core.
                        Module = new ModuleInformation("Plant", "Core", "", "") { ModuleGroupType = ModuleGroupType.Core },
                        ContractName = typeof(IModuleInformation).FullName,
                        Location = coreAddress
                    }
                });
                var module = new TestModule();

                module.Start(null);
                // The probe host answers once Start has returned.
                var echo = await WcfTestHost.Client(module.ProbeAddress).Echo("hi");
                module.Stop();

                Assert.StartsWith("hi@", echo);
                // The license is asked for between the high-priority hosts and the regular hosts.
                Assert.Equal(new[] { "high-priority hosts", "license", "hosts", "logic Opened", "stopped Closed" }, module.Steps);
                // TestLicense is never granted, so IsLicensed stays false, yet every step still
                // ran.
                Assert.False(module.License.IsLicensed);
            }
        }
    }
}
