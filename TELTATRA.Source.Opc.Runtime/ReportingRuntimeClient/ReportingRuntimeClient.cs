namespace TELTATRA.Source.Opc.Runtime.ReportingRuntimeClient
{
    using System;
    using System.Diagnostics;
    using System.ServiceModel;
    using System.Threading.Tasks;
    using TELTATRA.BusinessCore.MessageData;
    using TELTATRA.BusinessCore.MessageData.Reporting;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ReportingRuntimeClient : System.ServiceModel.ClientBase<IReportingRuntime>, IReportingRuntime {
        
        public ReportingRuntimeClient() {
        }
        
        public ReportingRuntimeClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public ReportingRuntimeClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ReportingRuntimeClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ReportingRuntimeClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public void PushReport(string reportEventId, System.Guid reportId, System.Guid connectionId, string connectionType) {
            base.Channel.PushReport(reportEventId, reportId, connectionId, connectionType);
        }
        
        public System.Threading.Tasks.Task PushReportAsync(string reportEventId, System.Guid reportId, System.Guid connectionId, string connectionType) {
            return base.Channel.PushReportAsync(reportEventId, reportId, connectionId, connectionType);
        }
        
        public void InformReportPushResult(string reportEventId, TELTATRA.BusinessCore.MessageData.GenericResult result) {
            base.Channel.InformReportPushResult(reportEventId, result);
        }
        
        public System.Threading.Tasks.Task InformReportPushResultAsync(string reportEventId, TELTATRA.BusinessCore.MessageData.GenericResult result) {
            return base.Channel.InformReportPushResultAsync(reportEventId, result);
        }
        
        public void PullReportByName(string reportName, string requestId, string connectionType) {
            base.Channel.PullReportByName(reportName, requestId, connectionType);
        }
        
        public System.Threading.Tasks.Task PullReportByNameAsync(string reportName, string requestId, string connectionType) {
            return base.Channel.PullReportByNameAsync(reportName, requestId, connectionType);
        }
        
        public void PullReportByNumber(int reportNumber, string requestId, string connectionType) {
            base.Channel.PullReportByNumber(reportNumber, requestId, connectionType);
        }
        
        public System.Threading.Tasks.Task PullReportByNumberAsync(int reportNumber, string requestId, string connectionType) {
            return base.Channel.PullReportByNumberAsync(reportNumber, requestId, connectionType);
        }
        
        public void PullReportItemsByName(string reportName, string requestId, string connectionType, int[] reportItems) {
            base.Channel.PullReportItemsByName(reportName, requestId, connectionType, reportItems);
        }
        
        public System.Threading.Tasks.Task PullReportItemsByNameAsync(string reportName, string requestId, string connectionType, int[] reportItems) {
            return base.Channel.PullReportItemsByNameAsync(reportName, requestId, connectionType, reportItems);
        }
        
        public void PullReportItemsByNumber(int reportNumber, string requestId, string connectionType, int[] reportItems) {
            base.Channel.PullReportItemsByNumber(reportNumber, requestId, connectionType, reportItems);
        }
        
        public System.Threading.Tasks.Task PullReportItemsByNumberAsync(int reportNumber, string requestId, string connectionType, int[] reportItems) {
            return base.Channel.PullReportItemsByNumberAsync(reportNumber, requestId, connectionType, reportItems);
        }
        
        public void DeliverReportDataItems(string requestId, TELTATRA.BusinessCore.MessageData.Reporting.DataItem[] items) {
            base.Channel.DeliverReportDataItems(requestId, items);
        }
        
        public System.Threading.Tasks.Task DeliverReportDataItemsAsync(string requestId, TELTATRA.BusinessCore.MessageData.Reporting.DataItem[] items) {
            return base.Channel.DeliverReportDataItemsAsync(requestId, items);
        }
        
        public void DeliverReportAlarmItems(string requestId, TELTATRA.BusinessCore.MessageData.Reporting.AlarmItem[] items) {
            base.Channel.DeliverReportAlarmItems(requestId, items);
        }
        
        public System.Threading.Tasks.Task DeliverReportAlarmItemsAsync(string requestId, TELTATRA.BusinessCore.MessageData.Reporting.AlarmItem[] items) {
            return base.Channel.DeliverReportAlarmItemsAsync(requestId, items);
        }
        
        public void RequestAlarms(string requestId, string connectionType, string state, int severity) {
            base.Channel.RequestAlarms(requestId, connectionType, state, severity);
        }
        
        public System.Threading.Tasks.Task RequestAlarmsAsync(string requestId, string connectionType, string state, int severity) {
            return base.Channel.RequestAlarmsAsync(requestId, connectionType, state, severity);
        }
        
        public void RequestAlarmsWithLabel(string requestId, string connectionType, string state, int severity, string[] labelNames) {
            base.Channel.RequestAlarmsWithLabel(requestId, connectionType, state, severity, labelNames);
        }
        
        public System.Threading.Tasks.Task RequestAlarmsWithLabelAsync(string requestId, string connectionType, string state, int severity, string[] labelNames) {
            return base.Channel.RequestAlarmsWithLabelAsync(requestId, connectionType, state, severity, labelNames);
        }
        
        public void RequestAlarmsWithLabelIds(string requestId, string connectionType, string state, int severity, System.Guid[] labelIds) {
            base.Channel.RequestAlarmsWithLabelIds(requestId, connectionType, state, severity, labelIds);
        }
        
        public System.Threading.Tasks.Task RequestAlarmsWithLabelIdsAsync(string requestId, string connectionType, string state, int severity, System.Guid[] labelIds) {
            return base.Channel.RequestAlarmsWithLabelIdsAsync(requestId, connectionType, state, severity, labelIds);
        }
        
        public void DeliverAlarmRequest(string requestId, string connectionType, TELTATRA.BusinessCore.MessageData.AlarmEvent[] events, bool isFinalResult) {
            base.Channel.DeliverAlarmRequest(requestId, connectionType, events, isFinalResult);
        }
        
        public System.Threading.Tasks.Task DeliverAlarmRequestAsync(string requestId, string connectionType, TELTATRA.BusinessCore.MessageData.AlarmEvent[] events, bool isFinalResult) {
            return base.Channel.DeliverAlarmRequestAsync(requestId, connectionType, events, isFinalResult);
        }
        
        public void DeliverEmptyAlarmRequest(string requestId, string connectionType, string description) {
            base.Channel.DeliverEmptyAlarmRequest(requestId, connectionType, description);
        }
        
        public System.Threading.Tasks.Task DeliverEmptyAlarmRequestAsync(string requestId, string connectionType, string description) {
            return base.Channel.DeliverEmptyAlarmRequestAsync(requestId, connectionType, description);
        }
    }
}
