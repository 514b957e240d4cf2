/*
 * WCF contract with one operation that connects using a ConnectionDto and returns a GenericResult.
 */
using System.ServiceModel;
using System.Threading.Tasks;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.Source.Opc.Business.DTOs;

namespace TELTATRA.Source.Opc.Runtime.Contracts
{
	[ServiceContract]
	public interface IOpcConnectService
	{
		[OperationContract]
		Task<GenericResult> Connect(ConnectionDto connectionDto);
	}
}
