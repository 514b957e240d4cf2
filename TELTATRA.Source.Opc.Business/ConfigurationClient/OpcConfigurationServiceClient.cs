/*
 * Defines the service contract the OPC runtime serves for configuration notices and a proxy that
 * forwards each operation to its channel. RuntimeNotifier sends one notice to every runtime
 * endpoint of the OPC module in this peer group. It blocks until the send finishes and only logs a
 * failure, so a save that has already been stored never fails because the runtime could not be
 * told.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using TELTATRA.BusinessCore.Discovery;
using TELTATRA.BusinessCore.Extensions;
using TELTATRA.BusinessCore.Helpers;
using TELTATRA.BusinessCore.MessageData;

namespace TELTATRA.Source.Opc.Business.ConfigurationClient
{
    /// <summary>
    /// The runtime's configuration notifications, as its IOpcConfigurationService serves them.
    /// </summary>
    [ServiceContract(Name = "IOpcConfigurationService")]
    public interface IOpcConfigurationService
    {
        /// <summary>
        /// Each notice carries only ids. The runtime is expected to reread the stored
        /// configuration, so the records must be saved before the notice is sent.
        /// </summary>
        [OperationContract]
        Task InformSourceCreated(Guid id);

        [OperationContract]
        Task InformSourceUpdated(Guid id);

        [OperationContract]
        Task InformSourceDeleted(Guid id);

        /// <summary>
        /// Carries the source id as well, along with the health alarm's id.
        /// </summary>
        [OperationContract]
        Task InformHealthAlarmUpdated(Guid id, Guid sourceId);

        /// <summary>
        /// The watchdog notices carry the project id as well as the watchdog id.
        /// </summary>
        [OperationContract]
        Task InformWatchdogCreated(Guid id, Guid projectId);

        [OperationContract]
        Task InformWatchdogUpdated(Guid id, Guid projectId);

        [OperationContract]
        Task InformWatchdogDeleted(Guid id, Guid projectId);

        [OperationContract]
        Task InformItemsUpdated(Guid sourceId);

        [OperationContract]
        Task InformItemDeleted(Guid itemId, Guid sourceId);

        [OperationContract]
        Task InformCertificateAcceptancePolicyUpdated();

        /// <summary>
        /// Unlike the notices, the caller awaits this operation to learn when the runtime has no
        /// configuration change pending, as WaitUntilNotBusyCommand does.
        /// </summary>
        [OperationContract]
        Task WaitUntilNotBusy();
    }

    /// <summary>
    /// Holds no state beyond the ClientBase channel; the binding and address come from whoever
    /// constructs it.
    /// </summary>
    public class OpcConfigurationServiceClient : ClientBase<IOpcConfigurationService>, IOpcConfigurationService
    {
        public OpcConfigurationServiceClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public Task InformSourceCreated(Guid id) => Channel.InformSourceCreated(id);

        public Task InformSourceUpdated(Guid id) => Channel.InformSourceUpdated(id);

        public Task InformSourceDeleted(Guid id) => Channel.InformSourceDeleted(id);

        public Task InformHealthAlarmUpdated(Guid id, Guid sourceId) => Channel.InformHealthAlarmUpdated(id, sourceId);

        public Task InformWatchdogCreated(Guid id, Guid projectId) => Channel.InformWatchdogCreated(id, projectId);

        public Task InformWatchdogUpdated(Guid id, Guid projectId) => Channel.InformWatchdogUpdated(id, projectId);

        public Task InformWatchdogDeleted(Guid id, Guid projectId) => Channel.InformWatchdogDeleted(id, projectId);

        public Task InformItemsUpdated(Guid sourceId) => Channel.InformItemsUpdated(sourceId);

        public Task InformItemDeleted(Guid itemId, Guid sourceId) => Channel.InformItemDeleted(itemId, sourceId);

        public Task InformCertificateAcceptancePolicyUpdated() => Channel.InformCertificateAcceptancePolicyUpdated();

        public Task WaitUntilNotBusy() => Channel.WaitUntilNotBusy();
    }

    /// <summary>
    /// Tells the runtime of this module's peer group that stored configuration changed.
    /// </summary>
    internal static class RuntimeNotifier
    {
        /// <summary>
        /// RunSync blocks the calling thread until every endpoint has been tried, so a save returns
        /// only after the runtime was told or the attempt failed.
        /// </summary>
        public static void Inform(Func<IOpcConfigurationService, Task> call)
        {
            var result = Invoker<IOpcConfigurationService, OpcConfigurationServiceClient>
                .TryInvokeAllAsync(call, new ModuleInformation(ModuleInfo.System, "OPC", ModuleInfo.PeerGroup, "")).RunSync();
            if (!result.Succeeded)
            {
                // The error is only logged; the caller never learns of the failure.
                Logger.Log(LogType.Warning, "The runtime was not told of the configuration change: " + result.Error);
            }
        }
    }
}
