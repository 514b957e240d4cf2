using System;
using System.CodeDom.Compiler;
using System.ServiceModel;
using System.Threading.Tasks;
using TELTATRA.BusinessCore.MessageData;

namespace TELTATRA.Source.Opc.Runtime.DispatcherEventSink
{
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "TELTATRA.BusinessCore.Interfaces", ConfigurationName = "DispatcherEventSink.IEventSink")]
    public interface IEventSink
    {
        [OperationContract(Action = "TELTATRA.BusinessCore.Interfaces/IEventSink/DispatchEvent", ReplyAction = "TELTATRA.BusinessCore.Interfaces/IEventSink/DispatchEventResponse")]
        void DispatchEvent(Guid strategyId, AlarmEvent alarmEventData);

        [OperationContract(Action = "TELTATRA.BusinessCore.Interfaces/IEventSink/DispatchEvent", ReplyAction = "TELTATRA.BusinessCore.Interfaces/IEventSink/DispatchEventResponse")]
        Task DispatchEventAsync(Guid strategyId, AlarmEvent alarmEventData);

        [OperationContract(Action = "TELTATRA.BusinessCore.Interfaces/IEventSink/InvalidateEvent", ReplyAction = "TELTATRA.BusinessCore.Interfaces/IEventSink/InvalidateEventResponse")]
        void InvalidateEvent(UniqueAlarmId alarmId);

        [OperationContract(Action = "TELTATRA.BusinessCore.Interfaces/IEventSink/InvalidateEvent", ReplyAction = "TELTATRA.BusinessCore.Interfaces/IEventSink/InvalidateEventResponse")]
        Task InvalidateEventAsync(UniqueAlarmId alarmId);

        [OperationContract(Action = "TELTATRA.BusinessCore.Interfaces/IEventSink/InvalidateAllEvents", ReplyAction = "TELTATRA.BusinessCore.Interfaces/IEventSink/InvalidateAllEventsResponse")]
        void InvalidateAllEvents(string sourceType, string subSystem, string minorSystem);

        [OperationContract(Action = "TELTATRA.BusinessCore.Interfaces/IEventSink/InvalidateAllEvents", ReplyAction = "TELTATRA.BusinessCore.Interfaces/IEventSink/InvalidateAllEventsResponse")]
        Task InvalidateAllEventsAsync(string sourceType, string subSystem, string minorSystem);

        [OperationContract(Action = "TELTATRA.BusinessCore.Interfaces/IEventSink/ExpireAlarm", ReplyAction = "TELTATRA.BusinessCore.Interfaces/IEventSink/ExpireAlarmResponse")]
        void ExpireAlarm(UniqueAlarmId alarmId);

        [OperationContract(Action = "TELTATRA.BusinessCore.Interfaces/IEventSink/ExpireAlarm", ReplyAction = "TELTATRA.BusinessCore.Interfaces/IEventSink/ExpireAlarmResponse")]
        Task ExpireAlarmAsync(UniqueAlarmId alarmId);
    }
}
