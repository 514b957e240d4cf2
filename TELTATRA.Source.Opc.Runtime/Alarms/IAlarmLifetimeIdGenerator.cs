/*
 * Builds lifetime ids from three ids and extracts the business object id from one.
 */
using System;

namespace TELTATRA.Source.Opc.Runtime.Alarms
{
	public interface IAlarmLifetimeIdGenerator
	{
		string CreateAlarmLifetimeId(Guid sourceId, Guid businessObjectId, Guid instanceId);
		Guid GetBusinessObjectId(string alarmLifetimeId);
	}
}
