using System;
using System.Threading.Tasks;
using TELTATRA.BusinessCore.Discovery;
using TELTATRA.BusinessCore.Helpers;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.Source.Opc.Business;
using TELTATRA.Source.Opc.Runtime.OpcPeerCoordinatorService;

namespace TELTATRA.Source.Opc.Runtime.Helpers
{
    /// <summary>
    /// Assigns a unique Guid to each instance of the alarm service. The alarm service sets its own guid
    /// and propagates that Guid to all other instances of the service that are running. Since all service instances
    /// of hte alarm service share the same database. Each set of service instances must have a unique identifier in
    /// order to indicate that their work is finished. This class helps accomplish that.
    /// </summary>
    public static class LifetimeSuffixManager
    {
        private static readonly object _lock = new object();
        private static Guid _serviceLifetimeSuffix;

        public static Guid ServiceLifetimeSuffix
        {
            // The lock makes reads and writes visible across threads. A Guid is too large to be
            // written atomically without it.
            get { lock (_lock) return _serviceLifetimeSuffix; }
            set { lock (_lock) _serviceLifetimeSuffix = value; }
        }

        private static ISuffixManagerProxy _suffixManagerProxy;

        public static ISuffixManagerProxy SuffixManagerProxy
        {
            // The proxy is created lazily and can be replaced, so tests can avoid real service
            // calls.
            get => _suffixManagerProxy ?? (_suffixManagerProxy = new SuffixManagerProxy());
            set => _suffixManagerProxy = value;
        }

        /// <summary>
        /// Each call makes a new suffix, so calling it again starts a new run id for this service
        /// and its peers.
        /// </summary>
        public static async Task Initialize()
        {
            // create the Guid
            var suffix = Guid.NewGuid();
            // The local value is set before peers are told, so it is in place even if the peer
            // call fails or throws.
            ServiceLifetimeSuffix = suffix;

            // send the guid to all the alarm service configurators
            await SuffixManagerProxy.SetSuffixOnPeers(suffix);

        }

    }

    
}
