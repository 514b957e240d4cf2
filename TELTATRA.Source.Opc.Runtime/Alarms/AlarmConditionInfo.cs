/*
 * Holds a read-only copy of one alarm condition's settings, taken from an alarm detail business
 * object at construction. It turns the stored type and comparison operator into display text and
 * picks the active or inactive description for a given state. It also decides whether the
 * condition holds from the sign of a comparison result, either with the instance's own operator or
 * with any operator passed to the static overload.
 */
using System;
using TELTATRA.Source.Opc.Business.Enumerations;
using TELTATRA.Source.Opc.Business.Items;

namespace TELTATRA.Source.Opc.Runtime.Alarms
{
    internal class AlarmConditionInfo : IAlarmDetailEdit
    {
        public Guid BusinessObjectId { get; }
        public AlarmDetailsType Type { get; }
        public bool EnableAlarm { get; }
        public string AlarmConditionValue { get; }
        public ComparisionOperator Operator { get; }
        public string ActiveDescription { get; }
        public string InactiveDescription { get; }
        public int Severity { get; }
        public bool EnableAckSync { get; }
        public string AckSyncReadItemId { get; }
        public string AckSyncWriteItemId { get; }
        public string AckSyncWriteAckedValue { get; }
        public string AckSyncReadAckedValue { get; }
        public bool EnableValueSubstitution { get; }
        public string ValueSubstitutionItemId { get; }

        /// <summary>
        /// Each value is copied once, so later changes to the source object do not reach this
        /// instance. The two acknowledged values are trimmed of surrounding whitespace, so " 1 " is
        /// stored as "1".
        /// </summary>
        public AlarmConditionInfo(IAlarmDetailEdit alarmDetailBO)
        {
            BusinessObjectId = alarmDetailBO.BusinessObjectId;
            Type = alarmDetailBO.Type;
            EnableAlarm = alarmDetailBO.EnableAlarm;
            AlarmConditionValue = alarmDetailBO.AlarmConditionValue;
            Operator = alarmDetailBO.Operator;
            ActiveDescription = alarmDetailBO.ActiveDescription;
            InactiveDescription = alarmDetailBO.InactiveDescription;
            Severity = alarmDetailBO.Severity;
            EnableAckSync = alarmDetailBO.EnableAckSync;
            AckSyncReadItemId = alarmDetailBO.AckSyncReadItemId;
            AckSyncWriteItemId = alarmDetailBO.AckSyncWriteItemId;
            AckSyncWriteAckedValue = alarmDetailBO.AckSyncWriteAckedValue.Trim();
            AckSyncReadAckedValue = alarmDetailBO.AckSyncReadAckedValue.Trim();
            EnableValueSubstitution = alarmDetailBO.EnableValueSubstitution;
            ValueSubstitutionItemId = alarmDetailBO.ValueSubstitutionItemId;
        }

        /// <summary>
        /// Gives a readable label for the level or kind of condition. Any type without a case here
        /// yields an empty string rather than an exception.
        /// </summary>
        public string GetAlarmDetailTypeName()
        {
            switch (this.Type)
            {
                case AlarmDetailsType.HiHiLevel:
                    return "HiHi Level";
                case AlarmDetailsType.HiLevel:
                    return "Hi Level";
                case AlarmDetailsType.LoLevel:
                    return "Lo Level";
                case AlarmDetailsType.LoLoLevel:
                    return "LoLo Level";
                case AlarmDetailsType.Boolean:
                    return "Boolean";
                case AlarmDetailsType.ValueMatch:
                    return "ValueMatch";
            }

            return string.Empty;
        }

        public string GetConditionDescription(bool isActive)
        {
            return isActive? ActiveDescription : InactiveDescription;
        }

        /// <summary>
        /// Gives the operator as a symbol for display. The "≤" and "≥" results are single non-ASCII
        /// characters, not two-character ASCII pairs. An operator without a case yields an empty
        /// string.
        /// </summary>
        public string GetLimitOperator()
        {
            switch (this.Operator)
            {
                case ComparisionOperator.LessThan:
                    return "<";
                case ComparisionOperator.LessOrEqual:
                    return "≤";
                case ComparisionOperator.Equals:
                    return "==";
                case ComparisionOperator.DoesntEqual:
                    return "!=";
                case ComparisionOperator.GreaterOrEqual:
                    return "≥";
                case ComparisionOperator.GreaterThan:
                    return ">";
            }

            return string.Empty;
        }

        /// <summary>
        /// Applies the operator configured for this condition to the caller's comparison result.
        /// </summary>
        public bool CheckAlarmCondition(int valueCompareResult)
        {
            return CheckAlarmCondition(Operator, valueCompareResult);
        }

        /// <summary>
        /// Reads valueCompareResult by sign only, in the CompareTo style: negative means less, zero
        /// means equal, positive means greater. For example, -1 with LessOrEqual gives true, and -1
        /// with GreaterThan gives false. Any magnitude works, so -7 counts the same as -1.
        /// </summary>
        public static bool CheckAlarmCondition(ComparisionOperator _operator, int valueCompareResult)
        {
            switch (_operator)
            {
                case ComparisionOperator.LessThan:
                    return valueCompareResult < 0;
                case ComparisionOperator.LessOrEqual:
                    return valueCompareResult <= 0;
                case ComparisionOperator.Equals:
                    return valueCompareResult == 0;
                case ComparisionOperator.DoesntEqual:
                    return valueCompareResult != 0;
                case ComparisionOperator.GreaterOrEqual:
                    return valueCompareResult >= 0;
                case ComparisionOperator.GreaterThan:
                    return valueCompareResult > 0;
            }
            
            // An operator value that matches no case never fires the condition.
            return false;
        }
    }
}
