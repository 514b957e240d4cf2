/*
 * WCF contract for handing a peer a new Guid suffix.
 */
using System;
using System.ServiceModel;
using System.Threading.Tasks;

namespace TELTATRA.Source.Opc.Runtime.Contracts
{
	[ServiceContract]
	public interface IOpcPeerCoordinatorService
	{
		[OperationContract]
		Task SetSuffix(Guid newId);
	}
}
