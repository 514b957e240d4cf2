/*
 * Filters alarm events against a requested AlarmState flag set and a minimum severity, and turns
 * an event into an AlarmItem for a report. Each state dimension (active/inactive,
 * acknowledged/unacknowledged) goes through EvaluateFlags, which passes that dimension when the
 * request sets both of its two flags or neither of them.
 */
using System;
using TELTATRA.BusinessCore.Enumerations;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.BusinessCore.MessageData.Reporting;
using TELTATRA.Source.Opc.Runtime.DataProviders;

namespace TELTATRA.Source.Opc.Runtime.Helpers
{
    public static class AlarmEventExtension
    {
        public static bool DoesAlarmRequestFlagsMatch(this AlarmEvent alarmEvent, AlarmState alarmState, int severity)
        {
            // All three checks must pass, and a severity equal to the minimum passes. Example: a
            // request of Active with severity 500 matches an active event of severity 500, acked
            // or not, but not one of severity 499.
            return EvaluateFlags(alarmState, alarmEvent.State.IsActive, AlarmState.Active, AlarmState.Inactive) &&
                   EvaluateFlags(alarmState, alarmEvent.State.IsAcked, AlarmState.Acknowledged,
                       AlarmState.Unacknowledged) &&
                   !(alarmEvent.Condition.Severity < severity);
        }

        public static AlarmItem CreateReportAlarmItem(this AlarmEvent alarmEvent, int index)
        {
            if (alarmEvent == null)
            {
                // A null event still yields an item at the same index, built as an error entry.
                return ErrorReportItemGenerator.ErrorLoadingAlarmInformationAlarmItem(index);
            }

            var alarmItem = new AlarmItem
            {
                Type = "Alarm",
                Index = index,
                GenericResult =
                {
                    Succeeded = true
                },
                Vtq = alarmEvent.Vtq,
                EngineeringUnits = alarmEvent.Condition?.EngineeringUnits,
                ItemInfo = alarmEvent.Alarm,
                ConditionInfo = alarmEvent.Condition,
                State = alarmEvent.State,
                Actor = alarmEvent.Actor,
                Comment = alarmEvent.Comment
            };
            // Area is blanked on the item info after it is assigned from the event's alarm.
            alarmItem.ItemInfo.Area = "";

            return alarmItem;
        }

        #region Private API

        /// <summary>
        ///     Determines if two flags have a mutually corresponding value. If they do then their values become irrelevant.
        /// </summary>
        /// <param name="alarmState"></param>
        /// <param name="val"></param>
        /// <param name="trueState"></param>
        /// <param name="falseState"></param>
        /// <returns></returns>
        private static bool EvaluateFlags(AlarmState alarmState, bool val, AlarmState trueState, AlarmState falseState)
        {
            // With both flags set or both unset, the request does not constrain this dimension, so
            // it passes whatever the event's value is.
            if (alarmState.HasFlag(trueState) == alarmState.HasFlag(falseState))
            {
                return true; // irrelevant bit
            }

            return alarmState.HasFlag(val ? trueState : falseState);
        }

        #endregion
    }
}
