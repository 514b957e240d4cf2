/*
 * Single request hook: returns a result holding a copy of the alarm event for the requested state,
 * severity and label ids.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TELTATRA.BusinessCore.Enumerations;
using TELTATRA.BusinessCore.MessageData;

namespace TELTATRA.Source.Opc.Runtime.Alarms
{
	internal interface ISupportAlarmRequest
	{
		Task<GenericResult<AlarmEvent>> TryGetCopyOfMatchingAlarmEvent(AlarmState alarmState, int severity, List<Guid> labelIds);
	}
}
