namespace TELTATRA.Source.Opc.Runtime.DispatcherEventSink
{
    using System;
    using System.Diagnostics;
    using System.ServiceModel;
    using System.Threading.Tasks;
    using TELTATRA.BusinessCore.MessageData;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class EventSinkClient : System.ServiceModel.ClientBase<IEventSink>, IEventSink {
        
        public EventSinkClient() {
        }
        
        public EventSinkClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public EventSinkClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public EventSinkClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public EventSinkClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public void DispatchEvent(System.Guid strategyId, TELTATRA.BusinessCore.MessageData.AlarmEvent alarmEventData) {
            base.Channel.DispatchEvent(strategyId, alarmEventData);
        }
        
        public System.Threading.Tasks.Task DispatchEventAsync(System.Guid strategyId, TELTATRA.BusinessCore.MessageData.AlarmEvent alarmEventData) {
            return base.Channel.DispatchEventAsync(strategyId, alarmEventData);
        }
        
        public void InvalidateEvent(TELTATRA.BusinessCore.MessageData.UniqueAlarmId alarmId) {
            base.Channel.InvalidateEvent(alarmId);
        }
        
        public System.Threading.Tasks.Task InvalidateEventAsync(TELTATRA.BusinessCore.MessageData.UniqueAlarmId alarmId) {
            return base.Channel.InvalidateEventAsync(alarmId);
        }
        
        public void InvalidateAllEvents(string sourceType, string subSystem, string minorSystem) {
            base.Channel.InvalidateAllEvents(sourceType, subSystem, minorSystem);
        }
        
        public System.Threading.Tasks.Task InvalidateAllEventsAsync(string sourceType, string subSystem, string minorSystem) {
            return base.Channel.InvalidateAllEventsAsync(sourceType, subSystem, minorSystem);
        }
        
        public void ExpireAlarm(TELTATRA.BusinessCore.MessageData.UniqueAlarmId alarmId) {
            base.Channel.ExpireAlarm(alarmId);
        }
        
        public System.Threading.Tasks.Task ExpireAlarmAsync(TELTATRA.BusinessCore.MessageData.UniqueAlarmId alarmId) {
            return base.Channel.ExpireAlarmAsync(alarmId);
        }
    }
}
