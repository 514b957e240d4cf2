/*
 * Keeps a per-item snapshot of an item's identity, alarm type, display data, deadband, delay and
 * label ids, together with the source name supplied by the caller. It gives a readable alarm type
 * name and turns a read result into a report data item carrying this item's metadata and labels.
 * Alarm and condition objects take it as shared context for one monitored item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.BusinessCore.MessageData.Reporting;
using TELTATRA.Source.Opc.Business;
using TELTATRA.Source.Opc.Business.Enumerations;
using TELTATRA.Source.Opc.Business.Items;
using TELTATRA.Source.Opc.Runtime.OpcUaClient;

namespace TELTATRA.Source.Opc.Runtime.Alarms
{
    internal class AlarmItemInfo
    {
        public Guid BusinessObjectId { get; }
        public Guid SourceId { get; }
        public string OpcItemId { get; }
        public string ItemName { get; }
        public string SourceName { get; }
        public AlarmType AlarmType { get; }
        public string Description { get; }
        public string Units { get; }
        public BitPickOption BitPickType { get; }
        public int BitIndex { get; }
        public TimeSpan AlarmDelay { get; }
        /// <summary>
        /// Any non-zero span counts as a delay, including a negative one.
        /// </summary>
        public bool HasAlarmDelay => AlarmDelay != TimeSpan.Zero;
        public Guid NotificationPolicyId { get; }
        public double DeadbandValue { get; }
        public DeadbandOption DeadbandOption { get; }
        public List<Guid> LabelIds { get; }
        public List<Guid> AssociatedAlarmIds { get; }

        public AlarmItemInfo(IItemEdit itemEdit, string sourceName)
        {
            BusinessObjectId = itemEdit.Id;
            SourceId = itemEdit.SourceId;
            OpcItemId = itemEdit.ItemId;
            ItemName = itemEdit.Name;
            SourceName = sourceName;
            AlarmType = itemEdit.Type;
            Description = itemEdit.Description;
            Units = itemEdit.Units;
            BitPickType = itemEdit.BitPick;
            BitIndex = itemEdit.BitIndex;
            AlarmDelay = itemEdit.AlarmDelay;
            NotificationPolicyId = itemEdit.NotificationPolicyId;
            DeadbandValue = itemEdit.DeadbandValue;
            DeadbandOption = itemEdit.DeadbandOption;
            // The ids are copied into a new list, so later changes to the item's own collection do
            // not show up here.
            LabelIds = new List<Guid>();
            LabelIds.AddRange(itemEdit.LabelIds);
            // Starts empty; this class never fills it.
            AssociatedAlarmIds = new List<Guid>();
        }

        /// <summary>
        /// Types without a case, for example any added later, yield an empty string.
        /// </summary>
        public string GetAlarmTypeName()
        {
            switch (this.AlarmType)
            {
                case AlarmType.ValueMatch:
                    return "ValueMatch Alarm";
                case AlarmType.Boolean:
                    return "Boolean Alarm";
                case AlarmType.Report:
                    return "Report";
                case AlarmType.Level:
                    return "Level Alarm";
            }

            return string.Empty;
        }

        public DataItem CreateReportDataItem(int index, ItemValueReadResult itemValueReadResult)
        {
            // The nested ItemInfo and Vtq initializers have no "new", so they set properties on
            // the objects DataItem already exposes. Quality is always "Good", and EventTime is the
            // local time when this method runs, not when the value was read.
            var reportDataItem = new DataItem
            {
                Type = "Data",
                Index = index,
                ItemInfo =
                {
                    Area = "",
                    Description = Description,
                    Name = ItemName,
                    NativeId = OpcItemId,
                    SourceName = SourceName,
                    SourceType = "OPC",
                    System = ModuleInfo.System,
                    SubSystem = ModuleInfo.PeerGroup
                },
                Vtq =
                {
                    Value = itemValueReadResult.Value,
                    Quality = "Good",
                    EventTime = DateTime.Now,
                    ValueType = itemValueReadResult.ValueType.ToString()
                },
                EngineeringUnits = Units
            };

            // Each label id becomes a LabelInfo with only its Id set, and the order of LabelIds is
            // kept.
            foreach (var label in LabelIds.Select(labelId => new LabelInfo { Id = labelId }))
            {
                reportDataItem.Labels.Add(label);
            }

            // The item is marked as succeeded without any check on the read result.
            reportDataItem.GenericResult.Succeeded = true;

            return reportDataItem;
        }
    }
}
