/*
 * Template for starting and stopping a module's WCF hosts. A subclass supplies the hosts, the
 * licence, the required module groups and the log messages. Start runs these on the calling thread
 * in a fixed order, blocking on the asynchronous steps. Stop cancels any wait for a required
 * module, closes every host and clears both host collections.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using TELTATRA.BusinessCore.Discovery;
using TELTATRA.BusinessCore.Enumerations;
using TELTATRA.BusinessCore.Helpers;
using TELTATRA.BusinessCore.Licensing;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.BusinessCore.Resources;
using WcfTaskSupport;

namespace TELTATRA.BusinessCore.ServiceBases
{
    /// <summary>
    /// Starts and stops a module: the high-priority hosts first (those the other modules need to
    /// find this one), then the licence, the wait for the required modules, the other hosts and the
    /// logic that needs the other modules.
    /// </summary>
    public abstract class ModuleInitialization
    {
        /// <summary>
        /// Filled by InitializeHighPriorityServiceHosts at each Start and cleared by Stop.
        /// </summary>
        private readonly Collection<ServiceHost> _highPriorityServiceHosts = new Collection<ServiceHost>();
        /// <summary>
        /// Stop cancels this source to end a running WaitForModule loop.
        /// </summary>
        private CancellationTokenSource _stopping = new CancellationTokenSource();

        /// <summary>
        /// How long to wait between two tries to reach a required module.
        /// </summary>
        public TimeSpan RequiredModuleRetryInterval { get; set; } = TimeSpan.FromSeconds(2);

        protected abstract IReadOnlyCollection<ModuleGroupType> RequiredModules { get; }

        public abstract string LocalServiceName { get; }

        protected abstract string StartingServiceMessage { get; }

        protected abstract string ServiceStartedMessage { get; }

        protected abstract string StoppingServiceMessage { get; }

        protected abstract string ServiceStoppedMessage { get; }

        /// <summary>
        /// Filled by InitializeServiceHosts and opened only after every required module has
        /// answered.
        /// </summary>
        protected Collection<ServiceHost> ServiceHosts { get; } = new Collection<ServiceHost>();

        protected abstract LicenseBase LocalLicenseInstance();

        protected virtual void InitializeHighPriorityServiceHosts(Collection<ServiceHost> hosts)
        {
        }

        protected abstract void InitializeServiceHosts();

        protected virtual Task<GenericResult> StartLogicDependentFromModules() => Task.FromResult(new GenericResult(true));

        protected virtual void OnServicesStopped()
        {
        }

        public void Start(string[] args)
        {
            // A fresh source, so a module started again after Stop is not treated as already
            // stopping.
            _stopping = new CancellationTokenSource();
            Logger.Log(LogType.Milestone, StartingServiceMessage);

            InitializeHighPriorityServiceHosts(_highPriorityServiceHosts);
            Open(_highPriorityServiceHosts);

            var license = LocalLicenseInstance();
            // Start blocks until the licence is loaded, and a null licence skips this step.
            license?.LoadLocalLicense().GetAwaiter().GetResult();

            foreach (var module in RequiredModules)
            {
                if (!WaitForModule(module))
                {
                    // WaitForModule returns false only after Stop, so Start ends here without
                    // opening the remaining hosts or logging that it started.
                    return;
                }
            }

            InitializeServiceHosts();
            Open(ServiceHosts);

            // A failure here is logged, but the module still reports that it started.
            var result = StartLogicDependentFromModules().GetAwaiter().GetResult();
            if (!result.Succeeded)
            {
                Logger.Log(LogType.Error, result.Error);
            }

            Logger.Log(LogType.Milestone, ServiceStartedMessage);
        }

        public void Stop()
        {
            Logger.Log(LogType.Milestone, StoppingServiceMessage);
            _stopping.Cancel();
            // The regular hosts close before the high-priority ones, which stay reachable until
            // the end.
            foreach (var host in ServiceHosts.Concat(_highPriorityServiceHosts))
            {
                try
                {
                    host.Close();
                }
                catch (Exception)
                {
                    // When Close throws, for example on a faulted host, Abort tears the host down
                    // without waiting.
                    host.Abort();
                }
            }

            // Both collections are emptied so that the next Start fills them anew rather than
            // adding to closed hosts.
            ServiceHosts.Clear();
            _highPriorityServiceHosts.Clear();
            OnServicesStopped();
            Logger.Log(LogType.Milestone, ServiceStoppedMessage);
        }

        private static void Open(IEnumerable<ServiceHost> hosts)
        {
            foreach (var host in hosts)
            {
                try
                {
                    TaskSupport.Attach(host);
                    // Each host opens on its own: a failure is logged and the others still open.
                    // The failed host stays in its collection, so Stop still closes or aborts it.
                    host.Open();
                    Logger.Log(LogType.Info, $"{host.Description.ServiceType.Name} listens on {string.Join(", ", host.Description.Endpoints.Select(e => e.Address.Uri))}");
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, message: $"{host.Description.ServiceType.Name} could not be opened.");
                }
            }
        }

        /// <summary>
        /// Waits until a module of the group answers on its discovery endpoint; false when the
        /// module is stopped first.
        /// </summary>
        private bool WaitForModule(ModuleGroupType module)
        {
            var invoker = new Invoker<Interfaces.IModuleInformation, ModuleInformationClient>(
                new ModuleInformation(ModuleState.CurrentModule?.System) { ModuleGroupType = module });
            var logged = false;
            // Each try refreshes the endpoint cache and asks the group's preferred module for its
            // information. Only the first failure is logged, as a warning.
            while (!_stopping.IsCancellationRequested)
            {
                ServiceEndpointCache.Singleton.Refresh();
                if (invoker.TryInvokePreferredAsync(s => Task.FromResult(s.GetModuleInfo())).GetAwaiter().GetResult().Succeeded)
                {
                    Logger.Log(LogType.Milestone, string.Format(StringResources.Message_RequiredModuleAvailable, module));
                    return true;
                }

                if (!logged)
                {
                    Logger.Log(LogType.Warning, string.Format(StringResources.Message_WaitingForRequiredModule, module));
                    logged = true;
                }

                // Waiting on the token's handle wakes at once when Stop cancels. Otherwise, with
                // the default 2 seconds, a module that answers on the third try is reached after
                // about 4 seconds of waiting.
                _stopping.Token.WaitHandle.WaitOne(RequiredModuleRetryInterval);
            }

            return false;
        }
    }
}
