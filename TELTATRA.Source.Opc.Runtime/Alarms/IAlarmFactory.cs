/*
 * Factory contract in which one CreateAlarm overload turns item configuration into a list of
 * IAlarm on a given client provider, and the other builds a single IWatchdog from watchdog
 * configuration. CreateAlarmItemInfo derives an item's AlarmItemInfo.
 */
using System;
using System.Collections.Generic;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.Source.Opc.Business.Items;
using TELTATRA.Source.Opc.Business.Sources;
using TELTATRA.Source.Opc.Runtime.SourceConnection;

namespace TELTATRA.Source.Opc.Runtime.Alarms
{
    internal interface IAlarmFactory
    {
        ILogger Logger { get; set; }
        List<IAlarm> CreateAlarm(IItemEdit itemEdit,
            AlarmItemInfo alarmItem, 
            IClientProvider clientProvider);

        IWatchdog CreateAlarm(IWatchdogEdit watchdogEdit, Guid sourceId, string sourceName, IAlarmLifetimeIdGenerator alarmLifetimeIdGenerator);
        AlarmItemInfo CreateAlarmItemInfo(IItemEdit itemEdit, string sourceName);
    }
}
