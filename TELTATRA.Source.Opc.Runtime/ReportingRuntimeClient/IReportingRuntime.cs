namespace TELTATRA.Source.Opc.Runtime.ReportingRuntimeClient {
    using System.ServiceModel;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="TELTATRA.BusinessCore.Interfaces", ConfigurationName="ReportingRuntimeClient.IReportingRuntime")]
    public interface IReportingRuntime {
        
        [System.ServiceModel.OperationContractAttribute(Action="TELTATRA.BusinessCore.Interfaces/IReportingRuntime/PushReport", ReplyAction="TELTATRA.BusinessCore.Interfaces/IReportingRuntime/PushReportResponse")]
        void PushReport(string reportEventId, System.Guid reportId, System.Guid connectionId, string connectionType);
        
        [System.ServiceModel.OperationContractAttribute(Action="TELTATRA.BusinessCore.Interfaces/IReportingRuntime/PushReport", ReplyAction="TELTATRA.BusinessCore.Interfaces/IReportingRuntime/PushReportResponse")]
        System.Threading.Tasks.Task PushReportAsync(string reportEventId, System.Guid reportId, System.Guid connectionId, string connectionType);
        
        [System.ServiceModel.OperationContractAttribute(Action="TELTATRA.BusinessCore.Interfaces/IReportingRuntime/InformReportPushResult", ReplyAction="TELTATRA.BusinessCore.Interfaces/IReportingRuntime/InformReportPushResultResponse")]
        void InformReportPushResult(string reportEventId, TELTATRA.BusinessCore.MessageData.GenericResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="TELTATRA.BusinessCore.Interfaces/IReportingRuntime/InformReportPushResult", ReplyAction="TELTATRA.BusinessCore.Interfaces/IReportingRuntime/InformReportPushResultResponse")]
        System.Threading.Tasks.Task InformReportPushResultAsync(string reportEventId, TELTATRA.BusinessCore.MessageData.GenericResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="TELTATRA.BusinessCore.Interfaces/IReportingRuntime/PullReportByName", ReplyAction="TELTATRA.BusinessCore.Interfaces/IReportingRuntime/PullReportByNameResponse")]
        void PullReportByName(string reportName, string requestId, string connectionType);
        
        [System.ServiceModel.OperationContractAttribute(Action="TELTATRA.BusinessCore.Interfaces/IReportingRuntime/PullReportByName", ReplyAction="TELTATRA.BusinessCore.Interfaces/IReportingRuntime/PullReportByNameResponse")]
        System.Threading.Tasks.Task PullReportByNameAsync(string reportName, string requestId, string connectionType);
        
        [System.ServiceModel.OperationContractAttribute(Action="TELTATRA.BusinessCore.Interfaces/IReportingRuntime/PullReportByNumber", ReplyAction="TELTATRA.BusinessCore.Interfaces/IReportingRuntime/PullReportByNumberResponse")]
        void PullReportByNumber(int reportNumber, string requestId, string connectionType);
        
        [System.ServiceModel.OperationContractAttribute(Action="TELTATRA.BusinessCore.Interfaces/IReportingRuntime/PullReportByNumber", ReplyAction="TELTATRA.BusinessCore.Interfaces/IReportingRuntime/PullReportByNumberResponse")]
        System.Threading.Tasks.Task PullReportByNumberAsync(int reportNumber, string requestId, string connectionType);
        
        [System.ServiceModel.OperationContractAttribute(Action="TELTATRA.BusinessCore.Interfaces/IReportingRuntime/PullReportItemsByName", ReplyAction="TELTATRA.BusinessCore.Interfaces/IReportingRuntime/PullReportItemsByNameResponse")]
        void PullReportItemsByName(string reportName, string requestId, string connectionType, int[] reportItems);
        
        [System.ServiceModel.OperationContractAttribute(Action="TELTATRA.BusinessCore.Interfaces/IReportingRuntime/PullReportItemsByName", ReplyAction="TELTATRA.BusinessCore.Interfaces/IReportingRuntime/PullReportItemsByNameResponse")]
        System.Threading.Tasks.Task PullReportItemsByNameAsync(string reportName, string requestId, string connectionType, int[] reportItems);
        
        [System.ServiceModel.OperationContractAttribute(Action="TELTATRA.BusinessCore.Interfaces/IReportingRuntime/PullReportItemsByNumber", ReplyAction="TELTATRA.BusinessCore.Interfaces/IReportingRuntime/PullReportItemsByNumberResponse")]
        void PullReportItemsByNumber(int reportNumber, string requestId, string connectionType, int[] reportItems);
        
        [System.ServiceModel.OperationContractAttribute(Action="TELTATRA.BusinessCore.Interfaces/IReportingRuntime/PullReportItemsByNumber", ReplyAction="TELTATRA.BusinessCore.Interfaces/IReportingRuntime/PullReportItemsByNumberResponse")]
        System.Threading.Tasks.Task PullReportItemsByNumberAsync(int reportNumber, string requestId, string connectionType, int[] reportItems);
        
        [System.ServiceModel.OperationContractAttribute(Action="TELTATRA.BusinessCore.Interfaces/IReportingRuntime/DeliverReportDataItems", ReplyAction="TELTATRA.BusinessCore.Interfaces/IReportingRuntime/DeliverReportDataItemsResponse")]
        void DeliverReportDataItems(string requestId, TELTATRA.BusinessCore.MessageData.Reporting.DataItem[] items);
        
        [System.ServiceModel.OperationContractAttribute(Action="TELTATRA.BusinessCore.Interfaces/IReportingRuntime/DeliverReportDataItems", ReplyAction="TELTATRA.BusinessCore.Interfaces/IReportingRuntime/DeliverReportDataItemsResponse")]
        System.Threading.Tasks.Task DeliverReportDataItemsAsync(string requestId, TELTATRA.BusinessCore.MessageData.Reporting.DataItem[] items);
        
        [System.ServiceModel.OperationContractAttribute(Action="TELTATRA.BusinessCore.Interfaces/IReportingRuntime/DeliverReportAlarmItems", ReplyAction="TELTATRA.BusinessCore.Interfaces/IReportingRuntime/DeliverReportAlarmItemsResponse")]
        void DeliverReportAlarmItems(string requestId, TELTATRA.BusinessCore.MessageData.Reporting.AlarmItem[] items);
        
        [System.ServiceModel.OperationContractAttribute(Action="TELTATRA.BusinessCore.Interfaces/IReportingRuntime/DeliverReportAlarmItems", ReplyAction="TELTATRA.BusinessCore.Interfaces/IReportingRuntime/DeliverReportAlarmItemsResponse")]
        System.Threading.Tasks.Task DeliverReportAlarmItemsAsync(string requestId, TELTATRA.BusinessCore.MessageData.Reporting.AlarmItem[] items);
        
        [System.ServiceModel.OperationContractAttribute(Action="TELTATRA.BusinessCore.Interfaces/IReportingRuntime/RequestAlarms", ReplyAction="TELTATRA.BusinessCore.Interfaces/IReportingRuntime/RequestAlarmsResponse")]
        void RequestAlarms(string requestId, string connectionType, string state, int severity);
        
        [System.ServiceModel.OperationContractAttribute(Action="TELTATRA.BusinessCore.Interfaces/IReportingRuntime/RequestAlarms", ReplyAction="TELTATRA.BusinessCore.Interfaces/IReportingRuntime/RequestAlarmsResponse")]
        System.Threading.Tasks.Task RequestAlarmsAsync(string requestId, string connectionType, string state, int severity);
        
        [System.ServiceModel.OperationContractAttribute(Action="TELTATRA.BusinessCore.Interfaces/IReportingRuntime/RequestAlarmsWithLabel", ReplyAction="TELTATRA.BusinessCore.Interfaces/IReportingRuntime/RequestAlarmsWithLabelResponse")]
        void RequestAlarmsWithLabel(string requestId, string connectionType, string state, int severity, string[] labelNames);
        
        [System.ServiceModel.OperationContractAttribute(Action="TELTATRA.BusinessCore.Interfaces/IReportingRuntime/RequestAlarmsWithLabel", ReplyAction="TELTATRA.BusinessCore.Interfaces/IReportingRuntime/RequestAlarmsWithLabelResponse")]
        System.Threading.Tasks.Task RequestAlarmsWithLabelAsync(string requestId, string connectionType, string state, int severity, string[] labelNames);
        
        [System.ServiceModel.OperationContractAttribute(Action="TELTATRA.BusinessCore.Interfaces/IReportingRuntime/RequestAlarmsWithLabelIds", ReplyAction="TELTATRA.BusinessCore.Interfaces/IReportingRuntime/RequestAlarmsWithLabelIdsResponse")]
        void RequestAlarmsWithLabelIds(string requestId, string connectionType, string state, int severity, System.Guid[] labelIds);
        
        [System.ServiceModel.OperationContractAttribute(Action="TELTATRA.BusinessCore.Interfaces/IReportingRuntime/RequestAlarmsWithLabelIds", ReplyAction="TELTATRA.BusinessCore.Interfaces/IReportingRuntime/RequestAlarmsWithLabelIdsResponse")]
        System.Threading.Tasks.Task RequestAlarmsWithLabelIdsAsync(string requestId, string connectionType, string state, int severity, System.Guid[] labelIds);
        
        [System.ServiceModel.OperationContractAttribute(Action="TELTATRA.BusinessCore.Interfaces/IReportingRuntime/DeliverAlarmRequest", ReplyAction="TELTATRA.BusinessCore.Interfaces/IReportingRuntime/DeliverAlarmRequestResponse")]
        void DeliverAlarmRequest(string requestId, string connectionType, TELTATRA.BusinessCore.MessageData.AlarmEvent[] events, bool isFinalResult);
        
        [System.ServiceModel.OperationContractAttribute(Action="TELTATRA.BusinessCore.Interfaces/IReportingRuntime/DeliverAlarmRequest", ReplyAction="TELTATRA.BusinessCore.Interfaces/IReportingRuntime/DeliverAlarmRequestResponse")]
        System.Threading.Tasks.Task DeliverAlarmRequestAsync(string requestId, string connectionType, TELTATRA.BusinessCore.MessageData.AlarmEvent[] events, bool isFinalResult);
        
        [System.ServiceModel.OperationContractAttribute(Action="TELTATRA.BusinessCore.Interfaces/IReportingRuntime/DeliverEmptyAlarmRequest", ReplyAction="TELTATRA.BusinessCore.Interfaces/IReportingRuntime/DeliverEmptyAlarmRequestResponse")]
        void DeliverEmptyAlarmRequest(string requestId, string connectionType, string description);
        
        [System.ServiceModel.OperationContractAttribute(Action="TELTATRA.BusinessCore.Interfaces/IReportingRuntime/DeliverEmptyAlarmRequest", ReplyAction="TELTATRA.BusinessCore.Interfaces/IReportingRuntime/DeliverEmptyAlarmRequestResponse")]
        System.Threading.Tasks.Task DeliverEmptyAlarmRequestAsync(string requestId, string connectionType, string description);
    }
}
