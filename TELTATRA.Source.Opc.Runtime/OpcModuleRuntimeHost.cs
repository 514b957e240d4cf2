/*
 * Hosts the OPC source module's runtime on top of ModuleInitialization, which asks it for the
 * license, the status messages, the only required module group (Core) and the WCF service hosts to
 * open. High-priority hosts go into the collection the base passes in, and the rest go into the
 * base's ServiceHosts. Both sets are also copied into _allServiceHosts, the list that
 * TestHostedServices checks. On start, the SourceManager singleton is started before
 * LifetimeSuffixManager is initialized, and the base's start logic runs last. On stop,
 * SourceManager is stopped before the list is cleared and the base is told.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using TELTATRA.BusinessCore.Enumerations;
using TELTATRA.BusinessCore.Licensing;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.BusinessCore.ServiceBases;
using TELTATRA.Source.Opc.AppServer.Services;
using TELTATRA.Source.Opc.Business.Enumerations;
using TELTATRA.Source.Opc.Business.Licensing;
using TELTATRA.Source.Opc.Business.Resources;
using TELTATRA.Source.Opc.Runtime.Services;
using ServiceHealth = TELTATRA.Source.Opc.Runtime.Health.HealthManager;
using LifetimeSuffixManager = TELTATRA.Source.Opc.Runtime.Helpers.LifetimeSuffixManager;

namespace TELTATRA.Source.Opc.Runtime
{
    internal  class OpcModuleRuntimeHost: ModuleInitialization
    {
        /// <summary>
        /// Holds the hosts from both initialize methods and is the only list TestHostedServices
        /// reads. A host missing from it is never reported as unreachable.
        /// </summary>
        private readonly List<ServiceHost> _allServiceHosts = new List<ServiceHost>();
        protected override IReadOnlyCollection<ModuleGroupType> RequiredModules { get; } = new[] { ModuleGroupType.Core };

        protected override LicenseBase LocalLicenseInstance()
        {
            return License.Instance;
        }

        /// <summary>
        /// Uses the runtime type's name, so it gives "OpcModuleRuntimeHost" here and a subclass's
        /// own name in a subclass.
        /// </summary>
        public override string LocalServiceName => GetType().Name;
        protected override string StartingServiceMessage => OpcStringResources.Message_StartingSourceSubscriptionService;
        protected override string ServiceStartedMessage => OpcStringResources.Message_SourceSubscriptionServiceStarted;
        protected override string StoppingServiceMessage => OpcStringResources.Message_StoppingSourceSubscriptionService;
        protected override string ServiceStoppedMessage => OpcStringResources.Message_SourceSubscriptionServiceStopped;
        

        /// <summary>
        /// AddRange copies everything the collection holds at this point, including any hosts the
        /// caller had already put in it.
        /// </summary>
        protected override void InitializeHighPriorityServiceHosts(Collection<ServiceHost> hosts)
        {
            hosts.Add(new ServiceHost(typeof(OpcWcfPortal)));
            hosts.Add(new ServiceHost(typeof(SourceInfoProviderService)));
            hosts.Add(new ServiceHost(typeof(ModuleInformationService)));
            hosts.Add(new ServiceHost(typeof(GuiHostService)));
            hosts.Add(new ServiceHost(typeof(RequestStatus)));

            _allServiceHosts.AddRange(hosts);
        }

        /// <summary>
        /// _allServiceHosts gets the whole ServiceHosts collection, so a host in ServiceHosts that
        /// was not added here is still counted.
        /// </summary>
        protected override void InitializeServiceHosts()
        {
            ServiceHosts.Add(new ServiceHost(typeof(OpcConnectService)));
            ServiceHosts.Add(new ServiceHost(typeof(RuntimeInfoService)));
            ServiceHosts.Add(new ServiceHost(typeof(OpcSourceRuntimeService)));
            ServiceHosts.Add(new ServiceHost(typeof(OpcConfigurationService)));
            ServiceHosts.Add(new ServiceHost(typeof(CertificateService)));
            ServiceHosts.Add(new ServiceHost(typeof(Services.OpcPeerCoordinatorService)));
            ServiceHosts.Add(new ServiceHost(typeof(OpcBrowseService)));
            ServiceHosts.Add(new ServiceHost(typeof(ItemValueReaderService)));

            _allServiceHosts.AddRange(ServiceHosts);
        }

        /// <summary>
        /// Each step is awaited in turn. If SourceManager.Start or LifetimeSuffixManager.Initialize
        /// throws, the exception reaches the caller and the base's start logic never runs.
        /// </summary>
        protected override async Task<GenericResult> StartLogicDependentFromModules()
        {
            await Managers.SourceManager.Singleton.Start();

            await LifetimeSuffixManager.Initialize();

            return await base.StartLogicDependentFromModules();
        }

        protected override void OnServicesStopped()
        {
            // The override is synchronous, so the stop is awaited by blocking.
            // GetAwaiter().GetResult() rethrows a failure as its own exception rather than as an
            // AggregateException, and a throw here skips the clearing and base.OnServicesStopped.
            Managers.SourceManager.Singleton.Stop().GetAwaiter().GetResult();
            // The closed hosts are dropped; a restart opens and lists new ones.
            _allServiceHosts.Clear();
            base.OnServicesStopped();
        }

        /// <summary>
        /// The query is lazy, so Any and string.Join each read the host states again. A host that
        /// changes state between the two reads can make the two results disagree.
        /// </summary>
        public void TestHostedServices()
        {
            //Checks to see if the wcf service hosts are running
            var stoppedHostAddresses = _allServiceHosts
                .Where(h => h.State != CommunicationState.Opened)
                .Select(h => h.BaseAddresses[0].ToString());
            if (stoppedHostAddresses.Any())
            {
                // For example, two hosts in the Faulted state with base addresses A and B give
                // "Hosted services: A,B not reachable.". The healthy branch below reports the same
                // error code with an empty message.
                ServiceHealth.Singleton.UpdateHealth(false, ErrorCode.CloudScadaError,
                    "Hosted services: " + string.Join(",", stoppedHostAddresses) + " not reachable.");
            }
            else
                ServiceHealth.Singleton.UpdateHealth(true, ErrorCode.CloudScadaError, string.Empty);
        }
    }
}
