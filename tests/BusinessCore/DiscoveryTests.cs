/*
 * Tests Invoker against live WCF hosts of ProbeService. Each test saves endpoint cache items that
 * point at those hosts, refreshes the singleton cache, and then checks which addresses were called
 * through ProbeService.Calls, a shared queue the tests empty before each step. Hosts opened
 * through Host are kept and aborted on disposal, so no listener outlives its test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using TELTATRA.BusinessCore.Discovery;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.BusinessCore.ServiceBases;
using Xunit;

namespace TELTATRA.Tests.BusinessCore
{
    [Collection("DataPortal")]
    public class DiscoveryTests : IDisposable
    {
        private readonly List<ServiceHost> _hosts = new List<ServiceHost>();

        private string Host()
        {
            // WcfTestHost.Open gives back the host and its listening address. The host is kept so
            // Dispose can abort it.
            _hosts.Add(WcfTestHost.Open<ProbeService, IProbe>(out var address));
            return address;
        }

        private static ServiceEndpointCacheItem Item(string peerGroup, string location, string contract = "Tests.IProbe") =>
            new ServiceEndpointCacheItem { Module = new ModuleInformation("Plant", "OPC", peerGroup, ""), ContractName = contract, Location = location };

        private static async Task Cache(params ServiceEndpointCacheItem[] items)
        {
            // Refresh follows the save so the singleton reads these items and not what an earlier
            // test cached.
            await ModuleInformationHelper.SaveCacheItemsAsync(items);
            ServiceEndpointCache.Singleton.Refresh();
        }

        [Fact]
        public async Task Invoker_CallsTheModulesEndpointsFromTheCache()
        {
            ModuleState.Initialize(new ModuleInformation("Plant", "OPC", "A", ""));
            string self = Host(), peer = Host(), otherSystem = Host();
            var otherSystemItem = Item("B", otherSystem);
            otherSystemItem.Module.System = "Other";
            // Of the four items, only the first two match system Plant and contract Tests.IProbe.
            // The third is in system Other and the fourth has another contract, so only self and
            // peer may be called.
            await Cache(Item("A", self), Item("B", peer), otherSystemItem, Item("B", Host(), "Tests.IOther"));
            var target = new ModuleInformation("Plant");
            var calls = ProbeService.Calls;
            while (calls.TryDequeue(out _)) { }

            Assert.True((await new Invoker<IProbe, ProbeClient>(target).TryInvokeAllAsync(p => p.Echo("all"))).Succeeded);
            // Call order is not fixed, so both sides are sorted before comparing.
            Assert.Equal(new[] { peer, self }.OrderBy(a => a), calls.OrderBy(a => a));
            while (calls.TryDequeue(out _)) { }

            string preferred = null;
            // Exactly one matching endpoint is called, and its reply starts with the sent text and
            // "@".
            Assert.True((await new Invoker<IProbe, ProbeClient>(target).TryInvokePreferredAsync(async p => preferred = await p.Echo("one"))).Succeeded);
            Assert.Single(calls);
            Assert.StartsWith("one@", preferred);
            while (calls.TryDequeue(out _)) { }

            // Peers leave out this module's own group A, so only group B's endpoint is called.
            Assert.True((await Invoker<IProbe, ProbeClient>.TryInvokeAllPeersAsync(p => p.Echo("peers"), target)).Succeeded);
            Assert.Equal(new[] { peer }, calls);
        }

        [Fact]
        public async Task Invoker_FailsWhenOneCallFailsOrNoEndpointIsKnown()
        {
            ModuleState.Initialize(new ModuleInformation("Plant", "OPC", "A", ""));
            // Nothing listens on group B's free address, so calls to it fail.
            await Cache(Item("A", Host()), Item("B", WcfTestHost.FreeAddress()));
            var invoker = new Invoker<IProbe, ProbeClient>(new ModuleInformation("Plant"));

            // Calling all fails because one endpoint is down, while a single preferred call still
            // succeeds.
            Assert.False((await invoker.TryInvokeAllAsync(p => p.Echo("x"))).Succeeded);
            Assert.True((await invoker.TryInvokePreferredAsync(p => p.Echo("x"))).Succeeded);
            // Only group A is targeted. The probe's failure for "fail" comes back in Error.
            var failed = await new Invoker<IProbe, ProbeClient>(new ModuleInformation("Plant", "", "A", "")).TryInvokeAllAsync(p => p.Echo("fail"));
            Assert.False(failed.Succeeded);
            Assert.Contains("probe failed", failed.Error);
            // A system with no cached endpoint also counts as a failure.
            Assert.False((await new Invoker<IProbe, ProbeClient>(new ModuleInformation("Nowhere")).TryInvokeAllAsync(p => p.Echo("x"))).Succeeded);
        }

        public void Dispose()
        {
            // Abort does not throw on faulted hosts, unlike Close.
            _hosts.ForEach(h => h.Abort());
        }
    }
}
