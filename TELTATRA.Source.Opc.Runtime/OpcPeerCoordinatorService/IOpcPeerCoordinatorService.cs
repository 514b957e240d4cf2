using System.CodeDom.Compiler;
using System.ServiceModel;
using System.Threading.Tasks;

namespace TELTATRA.Source.Opc.Runtime.OpcPeerCoordinatorService
{
	[GeneratedCode("System.ServiceModel", "4.0.0.0")]
	[ServiceContract(ConfigurationName="OpcPeerCoordinatorService.IOpcPeerCoordinatorService")]
    public interface IOpcPeerCoordinatorService
    {
		[OperationContract(Action="http://tempuri.org/IOpcPeerCoordinatorService/SetSuffix", ReplyAction="http://tempuri.org/IOpcPeerCoordinatorService/SetSuffixResponse")]
		void SetSuffix(System.Guid newId);
		
		[OperationContract(Action="http://tempuri.org/IOpcPeerCoordinatorService/SetSuffix", ReplyAction="http://tempuri.org/IOpcPeerCoordinatorService/SetSuffixResponse")]
		Task SetSuffixAsync(System.Guid newId);
	}
}
