/*
 * Builds alarm lifetime ids of the form "businessObjectId|suffix|sourceId|instanceId" and reads
 * the business object id back from the first segment.
 */
using System;
using TELTATRA.Source.Opc.Runtime.Helpers;

namespace TELTATRA.Source.Opc.Runtime.Alarms
{
    public class AlarmLifetimeIdGenerator : IAlarmLifetimeIdGenerator
    {
        public string CreateAlarmLifetimeId(Guid sourceId, Guid businessObjectId, Guid instanceId)
        {
            return $"{businessObjectId}|{LifetimeSuffixManager.ServiceLifetimeSuffix}|{sourceId}|{instanceId}";
        }

        public Guid GetBusinessObjectId(string alarmLifetimeId)
        {
            if (string.IsNullOrEmpty(alarmLifetimeId))
                return Guid.Empty;
            // Without this guard, IndexOf would return -1 and Substring(0, -1) would throw.
            bool hasDelimiter = alarmLifetimeId.Contains("|");
            if (!hasDelimiter)
                return Guid.Empty;
            // If parsing fails, result keeps its default, Guid.Empty.
            Guid.TryParse(alarmLifetimeId.Substring(0, alarmLifetimeId.IndexOf('|')), out var result);
            return result;
        }
    }
}
