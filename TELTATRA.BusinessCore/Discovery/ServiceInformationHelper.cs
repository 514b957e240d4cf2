using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.BusinessCore.ServiceBases;

namespace TELTATRA.BusinessCore.Discovery
{
    /// <summary>
    /// Reads the services a program hosts from the &lt;services&gt; of its config file.
    /// </summary>
    public static class ServiceInformationHelper
    {
        private const string MetadataExchangeContract = "IMetadataExchange";

        /// <summary>
        /// One entry per endpoint: its contract and its address, relative addresses joined to the
        /// service's base address. The metadata exchange endpoints are left out unless asked for;
        /// localhost is replaced by this machine's name when asked.
        /// </summary>
        public static IEnumerable<ServiceInformation> GetHostedServiceInformation(string configFileName, bool includeMetadataExchange, bool useMachineName)
        {
            var config = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, configFileName));
            foreach (var service in config.Descendants("services").Elements("service"))
            {
                var baseAddress = service.Element("host")?.Element("baseAddresses")?.Elements("add").Select(a => (string)a.Attribute("baseAddress")).FirstOrDefault();
                foreach (var endpoint in service.Elements("endpoint"))
                {
                    var contract = (string)endpoint.Attribute("contract");
                    if (!includeMetadataExchange && contract == MetadataExchangeContract)
                    {
                        continue;
                    }

                    var address = (string)endpoint.Attribute("address") ?? string.Empty;
                    var location = baseAddress == null || address.Length == 0 ? baseAddress ?? address : new Uri(new Uri(baseAddress.TrimEnd('/') + "/"), address).ToString();
                    yield return new ServiceInformation
                    {
                        ContractName = contract,
                        Location = useMachineName ? location.Replace("localhost", Environment.MachineName) : location
                    };
                }
            }
        }

        /// <summary>
        /// Drops incomplete entries and the entries of this module that its config no longer hosts.
        /// </summary>
        public static List<ServiceEndpointCacheItem> PruneItems(List<ServiceEndpointCacheItem> items, string configFileName)
        {
            var hosted = new HashSet<string>(GetHostedServiceInformation(configFileName, true, false).Select(s => s.Location));
            var self = ModuleState.CurrentModule;
            return items.Where(i => !string.IsNullOrEmpty(i.ContractName) && !string.IsNullOrEmpty(i.Location) && i.Module != null)
                .Where(i => self == null || !IsSameModule(i.Module, self) || hosted.Contains(i.Location))
                .ToList();
        }

        internal static bool IsSameModule(ModuleInformation a, ModuleInformation b) =>
            a.System == b.System && a.Type == b.Type && a.PeerGroup == b.PeerGroup;
    }
}
