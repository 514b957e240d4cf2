namespace TELTATRA.Source.Opc.AppServer.RuntimeInfo {
    using System.Diagnostics;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public sealed class RuntimeInfoClient : System.ServiceModel.ClientBase<IRuntimeInfo>, IRuntimeInfo, System.IDisposable {
        
        public RuntimeInfoClient() {
        }
        
        public RuntimeInfoClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public RuntimeInfoClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public RuntimeInfoClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public RuntimeInfoClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public void RefreshServiceCache() {
            base.Channel.RefreshServiceCache();
        }
        
        public System.Threading.Tasks.Task RefreshServiceCacheAsync() {
            return base.Channel.RefreshServiceCacheAsync();
        }
        
        public void Dispose() {

            if (State == System.ServiceModel.CommunicationState.Faulted)
            {
                BusinessCore.Helpers.Logger.Log(BusinessCore.Helpers.LogType.Warning, 0, GetType().FullName + " is being disposed of in the faulted state");
                Abort();
            }
            else
            {
                try
                {
                    Close();
                }
                catch (System.Exception e)
                {
                    BusinessCore.Helpers.Logger.LogException(e, BusinessCore.Helpers.LogType.Error);
                    Abort();
                }
            }
        }
    }
}
namespace TELTATRA.Source.Opc.AppServer.RuntimeInfo {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="TELTATRA.BusinessCore.Interfaces", ConfigurationName="RuntimeInfo.IRuntimeInfo")]
    public interface IRuntimeInfo {
        
        [System.ServiceModel.OperationContractAttribute(Action="TELTATRA.BusinessCore.Interfaces/IRuntimeInfo/RefreshServiceCache", ReplyAction="TELTATRA.BusinessCore.Interfaces/IRuntimeInfo/RefreshServiceCacheResponse")]
        void RefreshServiceCache();
        
        [System.ServiceModel.OperationContractAttribute(Action="TELTATRA.BusinessCore.Interfaces/IRuntimeInfo/RefreshServiceCache", ReplyAction="TELTATRA.BusinessCore.Interfaces/IRuntimeInfo/RefreshServiceCacheResponse")]
        System.Threading.Tasks.Task RefreshServiceCacheAsync();
    }
}
