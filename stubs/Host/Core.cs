// Stands in for the product's Core: the required `Core` module (IModuleInformation), its licence service
// (ILicenseService, which always refuses) and module discovery: when it starts, and again whenever the runtime comes
// back after being unreachable, it asks the runtime's IModuleInformation for its module and services and pushes the
// endpoints of every module (the runtime's, the Core's, the Dispatcher's and the Reporting runtime's) to the runtime
// with SetModuleEntryPoints, so that the runtime's Invoker finds them in its ServiceEndpointCache.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using TELTATRA.BusinessCore.Discovery;
using TELTATRA.BusinessCore.Enumerations;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.BusinessCore.MessageData;
using WcfTaskSupport;

namespace TELTATRA.Stubs.Host
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    internal sealed class Core : IModuleInformation, ILicenseService, IDisposable
    {
        private static volatile List<ServiceInformation> _runtimeServices;

        private readonly List<ServiceHost> _hosts = new List<ServiceHost>();
        private readonly ManualResetEvent _stopping = new ManualResetEvent(false);
        private readonly string _runtimeAddress = ConfigurationManager.AppSettings["RuntimeModuleInformationAddress"];
        private volatile string _system = ConfigurationManager.AppSettings["System"];

        private Core()
        {
        }

        /// <summary>Opens the Core's services beside the given hosts of the other parts, then discovers the runtime in the background.</summary>
        public static Core Start(params ServiceHost[] modules)
        {
            var core = new Core();
            try
            {
                core._hosts.AddRange(modules);
                core._hosts.Add(Open(core, "CoreBaseAddress"));
            }
            catch
            {
                core.Dispose();
                throw;
            }
            new Thread(core.Discover) { IsBackground = true }.Start();
            return core;
        }

        /// <summary>Hosts the service at the base address of the setting, one endpoint per contract it implements, named after the contract.</summary>
        internal static ServiceHost Open(object service, string baseAddressSetting)
        {
            var host = new ServiceHost(service, new Uri(ConfigurationManager.AppSettings[baseAddressSetting].TrimEnd('/') + "/"));
            foreach (var contract in service.GetType().GetInterfaces().Where(i => i.IsDefined(typeof(ServiceContractAttribute), false)))
                host.AddServiceEndpoint(contract, Bindings.Create(), contract.Name.Substring(1));
            TaskSupport.Attach(host);
            host.Open();
            foreach (var endpoint in host.Description.Endpoints)
                Console.WriteLine($"{service.GetType().Name}: {endpoint.Contract.Name} at {endpoint.Address.Uri}");
            return host;
        }

        /// <summary>Calls the runtime's service of the contract, at the address its GetModuleServices reported, through a client of its own.</summary>
        internal static void CallRuntime<TContract>(Func<TContract, Task> call)
        {
            var location = _runtimeServices?.FirstOrDefault(s => s.ContractName?.Split('.').Last() == typeof(TContract).Name)?.Location
                ?? throw new InvalidOperationException($"The runtime has not reported a {typeof(TContract).Name} endpoint (yet).");
            var factory = new ChannelFactory<TContract>(Bindings.Create(), new EndpointAddress(location));
            TaskSupport.Attach(factory.Endpoint);
            try
            {
                call(factory.CreateChannel()).GetAwaiter().GetResult();
                factory.Close();
            }
            catch
            {
                factory.Abort();
                throw;
            }
        }

        public ModuleInformation GetModuleInfo() => Module(typeof(Core));

        public List<ServiceInformation> GetModuleServices() =>
            _hosts.SelectMany(h => h.Description.Endpoints)
                .Select(e => new ServiceInformation { ContractName = e.Contract.ContractType.FullName, Location = e.Address.Uri.ToString() })
                .ToList();

        public Task SetModuleEntryPoints(List<ServiceEndpointCacheItem> cacheItems)
        {
            Console.WriteLine($"Core: got {cacheItems?.Count ?? 0} endpoints; the Core keeps its own list.");
            return Task.CompletedTask;
        }

        public Task<GenericResult<LicenseData>> GetModuleLicense(ModuleInformation module)
        {
            var error = $"Core licence service: the module {module?.FriendlyName ?? module?.Type} is not licensed.";
            Console.WriteLine(error);
            return Task.FromResult(new GenericResult<LicenseData>(false, error));
        }

        public void Dispose()
        {
            _stopping.Set();
            foreach (var host in _hosts)
            {
                try
                {
                    host.Close();
                }
                catch (Exception)
                {
                    host.Abort();
                }
            }
        }

        /// <summary>A part of this program as a module of the runtime's system; the Core is the Core module.</summary>
        private ModuleInformation Module(Type part) =>
            new ModuleInformation(_system, part.Name, "", part.Name) { ModuleGroupType = part == typeof(Core) ? ModuleGroupType.Core : ModuleGroupType.System };

        private void Discover()
        {
            var interval = TimeSpan.FromSeconds(int.Parse(ConfigurationManager.AppSettings["DiscoveryIntervalSecs"]));
            bool? reachable = null;
            do
            {
                var client = new ModuleInformationClient(Bindings.Create(), new EndpointAddress(_runtimeAddress));
                TaskSupport.Attach(client.Endpoint);
                try
                {
                    var runtime = client.GetModuleInfo();
                    var services = _runtimeServices = client.GetModuleServices();
                    if (reachable != true)
                        Push(client, runtime, services);
                    reachable = true;
                    client.Close();
                }
                catch (Exception e)
                {
                    client.Abort();
                    if (reachable != false)
                        Console.WriteLine($"Core: waiting for the runtime at {_runtimeAddress} ({e.Message}); trying every {interval.TotalSeconds} s.");
                    reachable = false;
                }
            }
            while (!_stopping.WaitOne(interval));
        }

        private void Push(ModuleInformationClient client, ModuleInformation runtime, List<ServiceInformation> services)
        {
            if (!string.IsNullOrEmpty(runtime.System))
                _system = runtime.System;
            var items = services.Select(s => new ServiceEndpointCacheItem { Module = runtime, ContractName = s.ContractName, Location = s.Location })
                .Concat(_hosts.SelectMany(h => h.Description.Endpoints.Select(e => new ServiceEndpointCacheItem
                {
                    Module = Module(h.Description.ServiceType),
                    ContractName = e.Contract.ContractType.FullName,
                    Location = e.Address.Uri.ToString()
                })))
                .ToList();
            client.SetModuleEntryPoints(items).GetAwaiter().GetResult();
            Console.WriteLine($"Core: found the runtime {runtime.System}/{runtime.Type}/{runtime.PeerGroup} ({runtime.FriendlyName}); pushed {items.Count} endpoints:");
            foreach (var item in items)
                Console.WriteLine($"  {item.Module.Type,-10} {item.ContractName} at {item.Location}");
        }
    }
}
