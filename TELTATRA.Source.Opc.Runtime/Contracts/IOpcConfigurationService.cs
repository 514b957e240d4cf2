/*
 * WCF contract of change notifications, each keyed by ids. It covers sources, health alarms,
 * heartbeats, watchdogs, items and the certificate acceptance policy. It also offers
 * WaitUntilNotBusy, which callers await as a task.
 */
using System;
using System.ServiceModel;
using System.Threading.Tasks;

namespace TELTATRA.Source.Opc.Runtime.Contracts
{
	[ServiceContract]
	public interface IOpcConfigurationService
	{
		[OperationContract]
		Task InformSourceCreated(Guid id);

		[OperationContract]
		Task InformSourceUpdated(Guid id);

		[OperationContract]
		Task InformSourceDeleted(Guid id);

		[OperationContract]
		Task InformHealthAlarmUpdated(Guid id, Guid sourceId);

		[OperationContract]
		Task InformHeartbeatUpdated(Guid sourceId);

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

		[OperationContract]
		Task WaitUntilNotBusy();
	}
}
