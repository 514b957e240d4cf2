/*
 * Holds one imported OPC item row with its alarm settings and turns them into display text for an
 * import view. Item-level values sit directly on AlarmImport, while the threshold or condition
 * details are held in up to six AlarmDetailImport objects, one per alarm kind. AlarmType decides
 * which of those detail objects AlarmTypeString and AlarmCondtionString read. The condition text
 * is built from each chosen detail's ComparisonOperatorString and AlarmConditionValue. Name and
 * NotificationPolicyName are read-only views over ItemName and NotificationPolicy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.Dispatcher.Business.NotificationPolicy;
using TELTATRA.Source.Opc.Business.Enumerations;
using TELTATRA.Source.Opc.Business.Items;
using TELTATRA.Source.Opc.UI.WPF.Resources;
using OpcBusinessResources = TELTATRA.Source.Opc.Business.Resources.OpcStringResources;

namespace TELTATRA.Source.Opc.UI.WPF.Source.Import
{
    /// <summary>
    /// OPC Item Import Class for when doing import / validations
    /// </summary>
    public class AlarmImport : IImportItemView
    {
        public string SourceName { get; set; }

        public string ItemId { get; set; }

        public string ItemName { get; set; }

        public string Description { get; set; }

        public string Units { get; set; }

        /// <summary>
        /// Deadband Value set from import
        /// </summary>
        public double DeadbandValue { get; set; }

        /// <summary>
        /// Deadband Option set from import
        /// </summary>
        public DeadbandOption DeadbandOption { get; set; }

        
        public TimeSpan AlarmDelay { get; set; }

        public ImportAlarmType AlarmType { get; set; }

        public BitPickOption BitPick { get; set; }

        public int BitIndex { get; set; }

        /// <summary>
        /// Starts as an empty list, so LabelsAsString yields an empty string until labels are
        /// added.
        /// </summary>
        public List<ILabel> Labels { get; set; } = new List<ILabel>();

        public string LabelsAsString
        {
            get
            {
                // Joins label names in list order, e.g. labels named "Pump" and "North" give
                // "Pump, North".
                return string.Join(", ", Labels.Select(l => l.Name));
            }
        }

        public AlarmDetailImport BooleanAlarm { get; set; }

        public AlarmDetailImport HiHiAlarm { get; set; }

        public AlarmDetailImport HiAlarm { get; set; }

        public AlarmDetailImport LoAlarm { get; set; }

        public AlarmDetailImport LoLoAlarm { get; set; }

        public AlarmDetailImport ValueMatchAlarm { get; set; }

        public NotificationPolicyView NotificationPolicy { get; set; }
        /// <summary>
        /// Null when no policy is assigned, because of the null-conditional access.
        /// </summary>
        public string NotificationPolicyName { get { return NotificationPolicy?.Name; } }
        public string ActiveDescription { get; set; }
        public string InactiveDescription { get; set; }
        public int Severity { get; set; }
        public int Timeout { get; set; }

        /// <summary>
        /// Returns the Alarm Type as a string
        /// </summary>
        public string AlarmTypeString
        {
            get
            {
                // Reporting maps to the no-alarm label, and any value outside the five listed
                // cases falls back to the enum member's name.
                switch (AlarmType)
                {
                    case ImportAlarmType.ValueMatch:
                        return OpcStringResources.Label_ValueMatch;

                    case ImportAlarmType.Boolean:
                        return OpcStringResources.Label_Boolean;

                    case ImportAlarmType.Level:
                        return OpcStringResources.Label_Level;

                    case ImportAlarmType.Reporting:
                        return OpcStringResources.Label_NoAlarm;

                    case ImportAlarmType.Watchdog:
                        // Watchdog text comes from the business resource set, while the other
                        // cases use the UI resources.
                        return OpcBusinessResources.Label_Watchdog;

                    default:
                        return AlarmType.ToString();
                }
            }
        }

        /// <summary>
        /// Returns the alarm value as a readable string
        /// </summary>
        public string AlarmCondtionString
        {
            get
            {
                // ValueMatch and Boolean read their detail object without a null check, so
                // BooleanAlarm or ValueMatchAlarm must be set when AlarmType selects it.
                switch (AlarmType)
                {
                    case ImportAlarmType.ValueMatch:
                        // For example, Operator GreaterThan with AlarmConditionValue "5" gives ">
                        // 5".
                        return ValueMatchAlarm.ComparisonOperatorString + " " + ValueMatchAlarm.AlarmConditionValue;

                    case ImportAlarmType.Boolean:
                        return BooleanAlarm.ComparisonOperatorString + " " + BooleanAlarm.AlarmConditionValue;

                    case ImportAlarmType.Level:

                        // Level builds one entry per enabled threshold, always in the fixed order
                        // HiHi, Hi, Lo, LoLo.
                        var alarms = new List<string>();

                        // The ?? false treats a missing detail object the same as a disabled one,
                        // so it is skipped.
                        if (HiHiAlarm?.EnableAlarm ?? false)
                        {
                            alarms.Add(OpcStringResources.Label_HiHi + " " + HiHiAlarm.ComparisonOperatorString + " " +
                                       HiHiAlarm.AlarmConditionValue);
                        }

                        if (HiAlarm?.EnableAlarm ?? false)
                        {
                            alarms.Add(OpcStringResources.Label_Hi + " " + HiAlarm.ComparisonOperatorString + " " +
                                       HiAlarm.AlarmConditionValue);
                        }

                        if (LoAlarm?.EnableAlarm ?? false)
                        {
                            alarms.Add(OpcStringResources.Label_Lo + " " + LoAlarm.ComparisonOperatorString + " " +
                                       LoAlarm.AlarmConditionValue);
                        }

                        if (LoLoAlarm?.EnableAlarm ?? false)
                        {
                            alarms.Add(OpcStringResources.Label_LoLo + " " + LoLoAlarm.ComparisonOperatorString + " " +
                                       LoLoAlarm.AlarmConditionValue);
                        }

                        // For example, Hi enabled with GreaterThanEqual "80" and Lo enabled with
                        // LessThan "10" give the Hi label and ">= 80", a comma, then the Lo label
                        // and "< 10"; with nothing enabled the result is an empty string.
                        return string.Join(", ", alarms.ToArray());

                    case ImportAlarmType.Reporting:
                        // A literal here, unlike AlarmTypeString, which uses a resource for
                        // Reporting.
                        return "No Alarm";

                    default:
                        // Watchdog and any other type have no condition text and get an empty
                        // string.
                        return "";
                }
            }
        }

        /// <summary>
        /// Read-only and always equal to ItemName.
        /// </summary>
        public string Name { get { return ItemName; } }
    }

    /// <summary>
    /// Settings for one alarm threshold or condition, including its comparison, descriptions,
    /// severity, and the item ids and values used for acknowledgement sync and value substitution.
    /// </summary>
    public class AlarmDetailImport
    {
        public bool EnableAlarm { get; set; }

        public bool EnableAckSync { get; set; }

        public bool EnableValueSubstitution { get; set; }

        public string ValueSubstitutionItemId { get; set; }

        public AlarmDetailsType AlarmDetailsType { get; set; }

        public ComparisionOperator Operator { get; set; }

        public string AlarmConditionValue { get; set; }

        public string ActiveDescription { get; set; }

        public string InactiveDescription { get; set; }

        public int Severity { get; set; }

        public string AckSyncReadItemId { get; set; }

        public string AckSyncWriteItemId { get; set; }

        public string AckSyncReadAckedValue { get; set; }

        public string AckSyncWriteAckedValue { get; set; }

        public string ComparisonOperatorString
        {
            get
            {
                // Equal and NotEqual are rendered as words and the ordering operators as symbols;
                // any other value falls back to the enum member's name.
                switch (Operator)
                {
                    case ComparisionOperator.Equal:
                        return "Equal To";
                    case ComparisionOperator.NotEqual:
                        return "Not Equal To";
                    case ComparisionOperator.GreaterThan:
                        return ">";
                    case ComparisionOperator.GreaterThanEqual:
                        return ">=";
                    case ComparisionOperator.LessThan:
                        return "<";
                    case ComparisionOperator.LessThanEqual:
                        return "<=";
                    default:
                        return Operator.ToString();
                }
            }
        }
    }
}
