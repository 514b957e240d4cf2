/*
 * Data contracts for alarm messages exchanged between modules. AlarmEvent gathers one alarm state
 * from flat parts, each a MessagePart that copies itself member by member, and Clone builds a deep
 * copy from those part copies. The request types identify alarms by UniqueAlarmId, one per alarm
 * lifetime, for acknowledging and shelving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace TELTATRA.BusinessCore.MessageData
{
    /// <summary>
    /// One state of an alarm, as it is dispatched to the Dispatcher and reported.
    /// </summary>
    [DataContract]
    public class AlarmEvent : ICloneable
    {
        [DataMember] public string AlarmLifetimeId { get; set; }
        [DataMember] public DateTime ActiveTime { get; set; }
        [DataMember] public string Actor { get; set; }
        [DataMember] public string Comment { get; set; }
        /// <summary>
        /// New events start with empty parts rather than null. The data-contract serializer does
        /// not run these initializers, so a part missing from received data comes back null.
        /// </summary>
        [DataMember] public AlarmEntityInfo Alarm { get; set; } = new AlarmEntityInfo();
        [DataMember] public ConditionInfo Condition { get; set; } = new ConditionInfo();
        [DataMember] public StateFlags State { get; set; } = new StateFlags();
        [DataMember] public VTQ Vtq { get; set; } = new VTQ();
        [DataMember] public ChangeFlags Changes { get; set; } = new ChangeFlags();
        /// <summary>
        /// Labels starts as an empty list, and Clone copies it item by item.
        /// </summary>
        [DataMember] public List<LabelInfo> Labels { get; set; } = new List<LabelInfo>();

        /// <summary>
        /// It is built anew on each read from AlarmLifetimeId alone, and LinkName stays null.
        /// </summary>
        public UniqueAlarmId UniqueAlarmId => new UniqueAlarmId { AlarmLifetimeId = AlarmLifetimeId };

        /// <summary>
        /// A deep copy: the parts of the clone can be changed without touching this event.
        /// </summary>
        public object Clone()
        {
            // MemberwiseClone already copies the strings and times, which are immutable or values,
            // so only the reference parts below need copies.
            var clone = (AlarmEvent)MemberwiseClone();
            // The null-conditional keeps a null part null in the clone instead of throwing.
            clone.Alarm = (AlarmEntityInfo)Alarm?.Copy();
            clone.Condition = (ConditionInfo)Condition?.Copy();
            clone.State = (StateFlags)State?.Copy();
            clone.Vtq = (VTQ)Vtq?.Copy();
            clone.Changes = (ChangeFlags)Changes?.Copy();
            // A new list with a copy of each label, so changing the clone's labels or their
            // contents leaves this event untouched.
            clone.Labels = Labels?.Select(l => (LabelInfo)l.Copy()).ToList();
            // The clone is returned as object, as ICloneable requires, so callers cast it back to
            // AlarmEvent.
            return clone;
        }
    }

    /// <summary>
    /// The base of the flat parts of a message, which copy member by member.
    /// </summary>
    [DataContract]
    public abstract class MessagePart
    {
        /// <summary>
        /// A member-by-member copy is a full copy here because the derived parts hold only strings
        /// and value types.
        /// </summary>
        public object Copy() => MemberwiseClone();
    }

    [DataContract]
    public class AlarmEntityInfo : MessagePart
    {
        [DataMember] public string NativeId { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string SourceName { get; set; }
        [DataMember] public string Area { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public string System { get; set; }
        [DataMember] public string SubSystem { get; set; }
        [DataMember] public string SourceType { get; set; }
    }

    [DataContract]
    public class ConditionInfo : MessagePart
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public string Category { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public string NativeSeverity { get; set; }
        [DataMember] public string Limit { get; set; }
        [DataMember] public string LimitType { get; set; }
        [DataMember] public string LimitOperator { get; set; }
        [DataMember] public string EngineeringUnits { get; set; }
        [DataMember] public int Severity { get; set; }
    }

    [DataContract]
    public class StateFlags : MessagePart
    {
        [DataMember] public bool IsAcked { get; set; }
        [DataMember] public bool IsActive { get; set; }
        [DataMember] public bool IsSuppressed { get; set; }
    }

    /// <summary>
    /// Value, time and quality of an item.
    /// </summary>
    [DataContract]
    public class VTQ : MessagePart
    {
        /// <summary>
        /// This constructor is needed because declaring the other one removes the implicit one, and
        /// AlarmEvent creates an empty VTQ.
        /// </summary>
        public VTQ()
        {
        }

        public VTQ(string value, string valueType, DateTime eventTime, string quality)
        {
            Value = value;
            ValueType = valueType;
            EventTime = eventTime;
            Quality = quality;
        }

        [DataMember] public string Value { get; set; }
        [DataMember] public string ValueType { get; set; }
        [DataMember] public DateTime EventTime { get; set; }
        [DataMember] public string Quality { get; set; }
    }

    [DataContract]
    public class ChangeFlags : MessagePart
    {
        [DataMember] public bool ChangeAcked { get; set; }
        [DataMember] public bool ChangeActive { get; set; }
        [DataMember] public bool ChangeQuality { get; set; }
        [DataMember] public bool ChangeCondition { get; set; }
        [DataMember] public bool ChangeValue { get; set; }
        [DataMember] public bool ChangeSuppressed { get; set; }
        [DataMember] public DateTime LastStateChangeTime { get; set; }
    }

    [DataContract]
    public class LabelInfo : MessagePart
    {
        [DataMember] public Guid Id { get; set; }
    }

    /// <summary>
    /// Identifies one lifetime of an alarm across the modules.
    /// </summary>
    [DataContract]
    public class UniqueAlarmId
    {
        [DataMember] public string AlarmLifetimeId { get; set; }
        [DataMember] public string LinkName { get; set; }
    }

    [DataContract]
    public class AckRequestData
    {
        /// <summary>
        /// All three request types refer to alarms by UniqueAlarmId, so an id taken from
        /// AlarmEvent.UniqueAlarmId carries no LinkName.
        /// </summary>
        [DataMember] public UniqueAlarmId AlarmId { get; set; }
        [DataMember] public string Actor { get; set; }
        [DataMember] public string Comment { get; set; }
    }

    [DataContract]
    public class ShelveRequestData
    {
        [DataMember] public UniqueAlarmId AlarmId { get; set; }
    }

    [DataContract]
    public class ShelveGroupRequestData
    {
        [DataMember] public List<UniqueAlarmId> AlarmIds { get; set; }
    }
}
