/*
 * Builds runtime alarm objects from configured items and watchdogs after checking their inputs.
 * One call turns an item into an info object, and another expands that item into a list of alarm
 * objects, one per applicable condition. Invalid input is logged and returns an empty list for
 * item alarms, or null for watchdogs and item info. Every method logs through the same lazily
 * created logger.
 */
using System;
using System.Collections.Generic;
using TELTATRA.BusinessCore.Helpers;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.BusinessCore.MessageData.Reporting;
using TELTATRA.Source.Opc.Business;
using TELTATRA.Source.Opc.Business.Enumerations;
using TELTATRA.Source.Opc.Business.Items;
using TELTATRA.Source.Opc.Business.Sources;
using TELTATRA.Source.Opc.Runtime.Helpers;
using TELTATRA.Source.Opc.Runtime.SourceConnection;

namespace TELTATRA.Source.Opc.Runtime.Alarms
{
    internal class AlarmFactory: IAlarmFactory
    {
        private ILogger _logger;
        /// <summary>
        /// A logger is created on first read when none has been assigned. Assigning null makes the
        /// next read create a new one.
        /// </summary>
        public ILogger Logger
        {
            get => _logger ?? (_logger = new RuntimeLogger());
            set => _logger = value;
        }

        /// <summary>
        /// Returns an empty list, never null, when the input is invalid or the type produces no
        /// alarms. The error message uses a null-conditional, so a null item still yields a log
        /// line.
        /// </summary>
        public List<IAlarm> CreateAlarm(IItemEdit itemEdit, AlarmItemInfo alarmItem, IClientProvider clientProvider)
        {
            var alarms = new List<IAlarm>();

            if(!itemEdit.IsBusinessObjectValid()|| alarmItem == null || clientProvider == null)
            {
                Logger.Log(LogType.Error, 0, 
                    $"ItemEdit Object with name {itemEdit?.Name} and/or AlarmItemInfo and/or ClientProvider object is null or invalid and is ignored for alarm configuration");
                return alarms;
            }

            switch (itemEdit.Type)
            {
                // ValueMatch and Boolean items always yield exactly one alarm; their EnableAlarm
                // flag is not checked here.
                case AlarmType.ValueMatch:
                    alarms.Add(new Alarm(itemEdit.ValueMatchAlarmEdit, alarmItem, clientProvider));
                    break;
                case AlarmType.Boolean:
                    alarms.Add(new Alarm(itemEdit.BooleanAlarmEdit, alarmItem, clientProvider));
                    break;
                // Level items yield zero to four alarms, added in the order HiHi, Hi, Lo, LoLo,
                // and only for limits whose EnableAlarm is set. For example, with only Hi and Lo
                // enabled, the list holds two alarms in that order. Other types, such as Report,
                // hit no case and leave the list empty.
                case AlarmType.Level:
                    if (itemEdit.HiHiAlarmEdit.EnableAlarm)
                        alarms.Add(new Alarm(itemEdit.HiHiAlarmEdit, alarmItem, clientProvider));
                    if (itemEdit.HiAlarmEdit.EnableAlarm)
                        alarms.Add(new Alarm(itemEdit.HiAlarmEdit, alarmItem, clientProvider));
                    if (itemEdit.LoAlarmEdit.EnableAlarm)
                        alarms.Add(new Alarm(itemEdit.LoAlarmEdit, alarmItem, clientProvider));
                    if (itemEdit.LoLoAlarmEdit.EnableAlarm)
                        alarms.Add(new Alarm(itemEdit.LoLoAlarmEdit, alarmItem, clientProvider));
                    break;
            }

            return alarms;
        }

        /// <summary>
        /// Returns null rather than throwing when validation fails, so callers must check the
        /// result. sourceId is passed through without any check.
        /// </summary>
        public IWatchdog CreateAlarm(IWatchdogEdit watchdogEdit, Guid sourceId, string sourceName, IAlarmLifetimeIdGenerator alarmLifetimeIdGenerator)
        {
            if (watchdogEdit.IsBusinessObjectValid() &&
                !string.IsNullOrEmpty(sourceName) && alarmLifetimeIdGenerator != null)
                return new Watchdog(watchdogEdit, sourceId, sourceName, alarmLifetimeIdGenerator);

            Logger.Log(LogType.Error, 0, $"WatchdogEdit Object with name {watchdogEdit?.Name} and/or sourceName and/or AlarmLifetimeIdGenerator is null or invalid and is ignored for watchdog configuration");
            return null;
        }

        /// <summary>
        /// Returns null on invalid input, which callers must handle before passing the result to
        /// CreateAlarm.
        /// </summary>
        public AlarmItemInfo CreateAlarmItemInfo(IItemEdit itemEdit, string sourceName)
        {
            if (itemEdit.IsBusinessObjectValid() && !string.IsNullOrEmpty(sourceName))
                return new AlarmItemInfo(itemEdit, sourceName);

            Logger.Log(LogType.Error, 0, $"ItemEdit Object with name {itemEdit?.Name} and/or sourceName is null or invalid and is ignored for alarm configuration");
            return null;
        }
    }
}
