using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Threading.Tasks;
using TELTATRA.BusinessCore.Enumerations;
using TELTATRA.BusinessCore.Helpers;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.BusinessCore.ServiceBases;
using WcfTaskSupport;

namespace TELTATRA.BusinessCore.Discovery
{
    /// <summary>
    /// Calls a contract through its generated client on the endpoints that the service endpoint
    /// cache holds for a module. The target names the module by system, type and peer group, each
    /// only where it is given, and by group type unless that is the whole System.
    /// </summary>
    public class Invoker<TContract, TClient> : IInvoker<TContract, TClient>
        where TContract : class
        where TClient : ClientBase<TContract>
    {
        private static readonly string ContractName = ContractDescription.GetContract(typeof(TContract)).Name;

        private readonly ModuleInformation _target;

        public Invoker(ModuleInformation target)
        {
            _target = target;
        }

        public Task<GenericResult> TryInvokeAllAsync(Func<TContract, Task> call) => TryInvokeAllAsync(call, _target);

        public async Task<GenericResult> TryInvokePreferredAsync(Func<TContract, Task> call)
        {
            var result = new GenericResult($"No endpoint of {ContractName} is known.");
            foreach (var item in Endpoints(_target, false))
            {
                result = await Invoke(item, call);
                if (result.Succeeded)
                {
                    break;
                }
            }

            return result;
        }

        public static Task<GenericResult> TryInvokeAllAsync(Func<TContract, Task> call, ModuleInformation target) =>
            InvokeAll(Endpoints(target, false), call);

        /// <summary>
        /// Calls the module's peers: its endpoints in the other peer groups.
        /// </summary>
        public static Task<GenericResult> TryInvokeAllPeersAsync(Func<TContract, Task> call, ModuleInformation target) =>
            InvokeAll(Endpoints(target, true), call);

        private static async Task<GenericResult> InvokeAll(IList<ServiceEndpointCacheItem> endpoints, Func<TContract, Task> call)
        {
            if (endpoints.Count == 0)
            {
                return new GenericResult($"No endpoint of {ContractName} is known.");
            }

            var results = await Task.WhenAll(endpoints.Select(e => Invoke(e, call)));
            var failed = results.Where(r => !r.Succeeded).ToList();
            return failed.Count == 0 ? new GenericResult(true) : new GenericResult(string.Join(Environment.NewLine, failed.Select(r => r.Error)));
        }

        private static IList<ServiceEndpointCacheItem> Endpoints(ModuleInformation target, bool peersOnly)
        {
            var self = ModuleState.CurrentModule;
            return ServiceEndpointCache.Singleton.Items
                .Where(i => i.ContractName?.Split('.').Last() == ContractName && i.Module != null)
                .Where(i => Matches(target.System, i.Module.System) && Matches(target.Type, i.Module.Type) && Matches(target.PeerGroup, i.Module.PeerGroup))
                .Where(i => target.ModuleGroupType == ModuleGroupType.System || i.Module.ModuleGroupType == target.ModuleGroupType)
                .Where(i => !peersOnly || self == null || i.Module.PeerGroup != self.PeerGroup)
                .ToList();
        }

        private static bool Matches(string wanted, string actual) => string.IsNullOrEmpty(wanted) || string.Equals(wanted, actual, StringComparison.OrdinalIgnoreCase);

        private static async Task<GenericResult> Invoke(ServiceEndpointCacheItem endpoint, Func<TContract, Task> call)
        {
            var client = (TClient)Activator.CreateInstance(typeof(TClient), Bindings.Create(), new EndpointAddress(endpoint.Location));
            TaskSupport.Attach(client.Endpoint);
            try
            {
                await call(client as TContract);
                return new GenericResult(true);
            }
            catch (Exception ex)
            {
                Logger.Log(LogType.Warning, $"Calling {ContractName} at {endpoint.Location} failed: {ex.Message}");
                return new GenericResult(ex);
            }
            finally
            {
                try
                {
                    ((IDisposable)client).Dispose();
                }
                catch (Exception)
                {
                    client.Abort();
                }
            }
        }
    }

    public static class Bindings
    {
        /// <summary>
        /// The binding of the modules' endpoints: basic HTTP (SOAP 1.1 text over HTTP) with room
        /// for large messages. Each request has its own connection: under Mono a kept-alive
        /// connection that the other side has dropped fails the next call.
        /// </summary>
        public static Binding Create() => new CustomBinding(
            new TextMessageEncodingBindingElement(MessageVersion.Soap11, System.Text.Encoding.UTF8) { ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max },
            new HttpTransportBindingElement { MaxReceivedMessageSize = int.MaxValue, MaxBufferSize = int.MaxValue, KeepAliveEnabled = false });
    }

    /// <summary>
    /// The client of a module's discovery service.
    /// </summary>
    public class ModuleInformationClient : ClientBase<IModuleInformation>, IModuleInformation
    {
        public ModuleInformationClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public ModuleInformation GetModuleInfo() => Channel.GetModuleInfo();

        public List<ServiceInformation> GetModuleServices() => Channel.GetModuleServices();

        public Task SetModuleEntryPoints(List<ServiceEndpointCacheItem> cacheItems) => Channel.SetModuleEntryPoints(cacheItems);
    }

    /// <summary>
    /// The client of the Core's licence service.
    /// </summary>
    public class LicenseServiceClient : ClientBase<ILicenseService>, ILicenseService
    {
        public LicenseServiceClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public Task<GenericResult<LicenseData>> GetModuleLicense(ModuleInformation module) => Channel.GetModuleLicense(module);
    }
}
