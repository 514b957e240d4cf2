using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace TELTATRA.BusinessCore.MessageData.Reporting
{
    /// <summary>
    /// Names one reported item: its id, the index of its value and its type.
    /// </summary>
    [DataContract]
    public class ReportItemKey
    {
        [DataMember] public Guid Id { get; set; }
        [DataMember] public int Index { get; set; }
        [DataMember] public string Type { get; set; }
    }

    /// <summary>
    /// The current value of an item, as delivered to the Reporting runtime.
    /// </summary>
    [DataContract]
    public class DataItem
    {
        [DataMember] public string Type { get; set; }
        [DataMember] public int Index { get; set; }
        [DataMember] public string EngineeringUnits { get; set; }
        [DataMember] public AlarmEntityInfo ItemInfo { get; set; } = new AlarmEntityInfo();
        [DataMember] public VTQ Vtq { get; set; } = new VTQ();
        [DataMember] public List<LabelInfo> Labels { get; set; } = new List<LabelInfo>();
        [DataMember] public GenericResult GenericResult { get; set; } = new GenericResult();
    }

    /// <summary>
    /// The current state of an alarm, as delivered to the Reporting runtime.
    /// </summary>
    [DataContract]
    public class AlarmItem
    {
        [DataMember] public string Type { get; set; }
        [DataMember] public int Index { get; set; }
        [DataMember] public string EngineeringUnits { get; set; }
        [DataMember] public string Actor { get; set; }
        [DataMember] public string Comment { get; set; }
        [DataMember] public AlarmEntityInfo ItemInfo { get; set; } = new AlarmEntityInfo();
        [DataMember] public VTQ Vtq { get; set; } = new VTQ();
        [DataMember] public ConditionInfo ConditionInfo { get; set; }
        [DataMember] public StateFlags State { get; set; }
        [DataMember] public GenericResult GenericResult { get; set; } = new GenericResult();
    }
}
