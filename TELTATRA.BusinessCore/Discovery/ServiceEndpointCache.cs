using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using TELTATRA.BusinessCore.Helpers;
using TELTATRA.BusinessCore.MessageData;

namespace TELTATRA.BusinessCore.Discovery
{
    /// <summary>
    /// The endpoints of every module of the system, as discovery handed them over; kept in a file
    /// under ProgramData so that each program of the module reads the same list.
    /// </summary>
    public class ServiceEndpointCache
    {
        internal const string CacheFileName = "ServiceEndpointCache.xml";

        private static readonly DataContractSerializer Serializer = new DataContractSerializer(typeof(List<ServiceEndpointCacheItem>));

        private volatile List<ServiceEndpointCacheItem> _items;

        public static ServiceEndpointCache Singleton { get; } = new ServiceEndpointCache();

        public IReadOnlyList<ServiceEndpointCacheItem> Items => _items ?? (_items = Load());

        /// <summary>
        /// Reloads the endpoints from the cache file.
        /// </summary>
        public void Refresh()
        {
            _items = Load();
        }

        private static List<ServiceEndpointCacheItem> Load()
        {
            var file = ProgramDataFolder.PathOf(CacheFileName);
            if (!File.Exists(file))
            {
                return new List<ServiceEndpointCacheItem>();
            }

            using (var stream = File.OpenRead(file))
            {
                return (List<ServiceEndpointCacheItem>)Serializer.ReadObject(stream);
            }
        }

        internal static Task Save(IEnumerable<ServiceEndpointCacheItem> items)
        {
            using (var stream = File.Create(ProgramDataFolder.PathOf(CacheFileName)))
            {
                Serializer.WriteObject(stream, new List<ServiceEndpointCacheItem>(items));
            }

            return Task.CompletedTask;
        }
    }

    public static class ModuleInformationHelper
    {
        /// <summary>
        /// Writes the endpoints to the cache file that ServiceEndpointCache.Refresh reads.
        /// </summary>
        public static Task SaveCacheItemsAsync(IEnumerable<ServiceEndpointCacheItem> cacheItems) => ServiceEndpointCache.Save(cacheItems);
    }
}
