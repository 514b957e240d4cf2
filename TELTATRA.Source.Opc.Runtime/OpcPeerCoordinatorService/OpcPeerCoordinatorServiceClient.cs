namespace TELTATRA.Source.Opc.Runtime.OpcPeerCoordinatorService
{
    using System;
    using System.Diagnostics;
    using System.ServiceModel;
    using System.Threading.Tasks;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class OpcPeerCoordinatorServiceClient : System.ServiceModel.ClientBase<IOpcPeerCoordinatorService>, IOpcPeerCoordinatorService {
        
        public OpcPeerCoordinatorServiceClient() {
        }
        
        public OpcPeerCoordinatorServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public OpcPeerCoordinatorServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public OpcPeerCoordinatorServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public OpcPeerCoordinatorServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public void SetSuffix(System.Guid newId) {
            base.Channel.SetSuffix(newId);
        }
        
        public System.Threading.Tasks.Task SetSuffixAsync(System.Guid newId) {
            return base.Channel.SetSuffixAsync(newId);
        }
    }
}
