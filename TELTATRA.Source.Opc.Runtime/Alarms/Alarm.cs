/*
 * Tracks one configured condition on one OPC item as an alarm, turning received item values into
 * active, acknowledged or cleared alarm events that are sent to a dispatcher. ProcessAlarmUpdate
 * is the entry point for subscription data: it compares the value against the condition, updates
 * the shared WorkingAlarmEvent under _lock, and calls DispatchAlarm, which throttles value-only
 * changes, sends a clone and resets the alarm once it is both acked and inactive.
 * AcknowledgeAlarm, Invalidate and the ack sync handlers change the same WorkingAlarmEvent under
 * the same lock. Optional features (alarm delay, deadband, bit picking, value substitution, ack
 * sync read/write items) each hook into this one path.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NeoSmart.AsyncLock;
using TELTATRA.BusinessCore.Enumerations;
using TELTATRA.BusinessCore.Helpers;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.BusinessCore.MessageData.Reporting;
using TELTATRA.Source.Opc.Business;
using TELTATRA.Source.Opc.Business.Enumerations;
using TELTATRA.Source.Opc.Business.Interfaces;
using TELTATRA.Source.Opc.Business.Items;
using TELTATRA.Source.Opc.Business.Resources;
using TELTATRA.Source.Opc.Runtime.Helpers;
using TELTATRA.Source.Opc.Runtime.OpcUaClient;
using TELTATRA.Source.Opc.Runtime.Proxies;
using TELTATRA.Source.Opc.Runtime.SourceConnection;

#endregion

namespace TELTATRA.Source.Opc.Runtime.Alarms;

/// <summary>
/// One instance per alarm condition; WorkingAlarmEvent is the single mutable state and most reads
/// and writes of it happen inside _lock, with DispatchAlarm always working on a clone.
/// </summary>
internal class Alarm : IAlarm, ISupportAlarmRequest, IDisposable
{
    /// <summary>
    /// Cancels the alarm delay wait; it is created once and never replaced, so after Invalidate or
    /// Dispose every later delay wait ends at once.
    /// </summary>
    private readonly CancellationTokenSource _cancellationTokenSource;
    private readonly AsyncLock _lock = new();
    /// <summary>
    /// Starts at the default DateTime, so the first value-only change is far enough from it to pass
    /// the frequency check.
    /// </summary>
    private readonly Concurrent<DateTime> _lastDispatchTime = new(new DateTime());

    /// <summary>
    ///     Signifies that we received initial event from the server, but initial event is delayed
    ///     for the duration of alarm delay period.
    /// </summary>
    private readonly Concurrent<bool> _pendingInitialEvent;

    /// <summary>
    /// Set by updates that arrive while an initial event is delayed; true means the condition went
    /// false again during the delay, and the delayed event is dropped.
    /// </summary>
    private readonly Concurrent<bool> _pendingEventBecomesInactive;
    /// <summary>
    /// Holds the latest received data; updating it is the first step of every update and a failed
    /// update discards the data.
    /// </summary>
    private readonly Concurrent<ClientReceivedDataDto> _previousEvent;
    private IDispatcherProxy _dispatcherProxy;
    private IAlarmLifetimeIdGenerator _alarmLifetimeIdGenerator;
    private ILogger _logger;

    
    /// <summary>
    /// Fields and info objects must be assigned before InitializeAlarmEvent runs, because it reads
    /// AlarmItemInfo, AlarmConditionInfo, BusinessObjectId and InstanceId.
    /// </summary>
    public Alarm(IAlarmDetailEdit alarmEdit, AlarmItemInfo alarmItemInfo,
        IClientProvider clientProvider)
    {
        _cancellationTokenSource = new CancellationTokenSource();
        _pendingInitialEvent = new Concurrent<bool>(false);
        _pendingEventBecomesInactive = new Concurrent<bool>(false);
        // Seeded with an empty item id so it is never null before the first update.
        _previousEvent = new Concurrent<ClientReceivedDataDto>(new ClientReceivedDataDto(string.Empty) {ItemId = String.Empty});
        InstanceId = Guid.NewGuid();
        BusinessObjectId = alarmEdit.BusinessObjectId;
        IsSilenced = false;
        AlarmItemInfo = alarmItemInfo;
        AlarmConditionInfo = new AlarmConditionInfo(alarmEdit);
        ClientProvider = clientProvider;
        InitializeAlarmEvent();
    }

    /// <summary>
    /// Replaced on every reset, which also gives the alarm a new lifetime id.
    /// </summary>
    public Guid InstanceId { get; private set; }

    public Guid BusinessObjectId { get; }
    public bool IsSilenced { get; set; }

    public AlarmItemInfo AlarmItemInfo { get; }
    public AlarmConditionInfo AlarmConditionInfo { get; }

    public AlarmEvent WorkingAlarmEvent { get; private set; }
    public IClientProvider ClientProvider { get; }

    /// <summary>
    /// A new alarm starts acked and inactive, so it begins in this state; ResetAlarm returns it
    /// here.
    /// </summary>
    public bool IsTerminalState =>
        WorkingAlarmEvent.State.IsAcked && !WorkingAlarmEvent.State.IsActive;

    private bool IsActive => WorkingAlarmEvent.State.IsActive;

    /// <summary>
    /// Created on first use unless a different proxy is assigned; the same lazy pattern applies to
    /// the generator and logger below.
    /// </summary>
    public IDispatcherProxy DispatcherProxy
    {
        get => _dispatcherProxy ?? (_dispatcherProxy = new DispatcherProxy());
        set => _dispatcherProxy = value;
    }

    public IAlarmLifetimeIdGenerator AlarmLifetimeIdGenerator
    {
        // The constructor reads this before any setter can run, so the first lifetime id always
        // comes from the default generator.
        get => _alarmLifetimeIdGenerator ?? (_alarmLifetimeIdGenerator = new AlarmLifetimeIdGenerator());
        set => _alarmLifetimeIdGenerator = value;
    }

    public ILogger Logger
    {
        get => _logger ?? (_logger = new RuntimeLogger());
        set => _logger = value;
    }

    /// <summary>
    /// Returns the event to the acked, inactive state with a new InstanceId and lifetime id, so the
    /// next activation is reported as a new alarm lifetime.
    /// </summary>
    public async Task ResetAlarm()
    {
        using (await _lock.LockAsync())
        {
            // Clearing both delay flags keeps a later activation from being treated as already
            // pending or already inactive.
            _pendingInitialEvent.TryUpdate((old) => false);
            _pendingEventBecomesInactive.TryUpdate((old) => false);
            InstanceId = Guid.NewGuid();
            WorkingAlarmEvent.AlarmLifetimeId = AlarmLifetimeIdGenerator.CreateAlarmLifetimeId(
                AlarmItemInfo.SourceId, BusinessObjectId, InstanceId);
            WorkingAlarmEvent.Actor = string.Empty;
            WorkingAlarmEvent.Comment = string.Empty;
            WorkingAlarmEvent.State.IsActive = false;
            WorkingAlarmEvent.State.IsAcked = true;
            // The ack sync read item is only subscribed while an alarm waits for acknowledgement,
            // so it is released here.
            if (AlarmConditionInfo.EnableAckSync)
                ClientProvider.UnsubscribeItem(AlarmConditionInfo.AckSyncReadItemId,
                    BusinessObjectId);
        }
    }

    /// <summary>
    /// Fails with a message naming the previous actor if already acked; with ack sync on, the
    /// server write must be confirmed before the local state changes.
    /// </summary>
    public async Task<GenericResult> AcknowledgeAlarm(string actor, string ackComment = "")
    {
        using (await _lock.LockAsync())
        {
            if (WorkingAlarmEvent.State.IsAcked)
                return new GenericResult(string.Format(OpcStringResources.Message_AlarmIsAlreadyAckedBy,
                    WorkingAlarmEvent.Actor));

            if (AlarmConditionInfo.EnableAckSync)
                if (!await ProcessAckSyncAckRequest())
                    return new GenericResult(OpcStringResources.Message_ErrorAckAlarmTryAgain);

            WorkingAlarmEvent.State.IsAcked = true;
            WorkingAlarmEvent.Actor = actor;
            WorkingAlarmEvent.Comment = ackComment;
            // Only the ack flag is marked as changed, so the frequency check always lets this
            // dispatch through; if the alarm is already inactive, the dispatch also makes it
            // terminal and resets it.
            ComputeChanges(true);
            return await DispatchAlarm();
        }
    }

    /// <summary>
    /// Returns true only when the update reached the dispatch step or was an ack sync update that
    /// acked or was ignored in terminal state; dropped, invalid or delayed updates return false.
    /// </summary>
    public async Task<bool> ProcessAlarmUpdate(
        ClientReceivedDataDto clientReceivedDataDto)
    {
        if (!_previousEvent.TryUpdate((old) => clientReceivedDataDto))
            return false;

        // Updates for the ack sync read item arrive on the same subscription path and are handled
        // as acknowledgement signals, not as alarm values.
        if (AlarmConditionInfo.EnableAckSync &&
            IsEqualValue(clientReceivedDataDto.ItemId, AlarmConditionInfo.AckSyncReadItemId))
            return await ProcessAckSyncValueUpdate(clientReceivedDataDto);

        // Bit picking applies to every condition of the item. A failed pick drops the update without
        // touching alarm state.
        if (AlarmItemInfo.BitPickType != BitPickOption.Off)
        {
            var result = clientReceivedDataDto.SetBitPickValue(AlarmItemInfo.BitPickType,
                AlarmItemInfo.BitIndex);
            if (!result.Succeeded)
            {
                Logger.Log(LogType.Error,
                    $"Unable to process alarm update for Alarm '{WorkingAlarmEvent.Alarm.Name}', Item Id '{clientReceivedDataDto.ItemId}', " +
                    $"failed to pick bit for value '{clientReceivedDataDto.Value}', BitPickType {AlarmItemInfo.BitPickType}, BitIndex {AlarmItemInfo.BitIndex}:\n\n{result.Error}");
                return false;
            }
        }

        // Yields a compare result for CheckAlarmCondition; a value that cannot be compared drops
        // the update.
        if (!TryCompare(clientReceivedDataDto, out var receivedValueCompareResult))
            return false;

        var alarmConditionCheck = AlarmConditionInfo.CheckAlarmCondition(receivedValueCompareResult);

        // Checked before taking _lock because the thread running the alarm delay holds the lock;
        // later updates only record whether the condition has cleared and return.
        if (_pendingInitialEvent.Value)
        {
            // Wait for Alarm Delay time to expire, before dispatching/processing alarm
            _pendingEventBecomesInactive.TryUpdate((a) => !alarmConditionCheck);
            return false;
        }

        // Everything below reads and changes WorkingAlarmEvent, so it runs under the lock.
        using (await _lock.LockAsync())
        {
            if (!ShouldProcess(alarmConditionCheck))
                return false;

            // A terminal alarm that passed ShouldProcess is becoming active again, so this starts
            // a new activation.
            if (IsTerminalState)
            {
                if (AlarmItemInfo.HasAlarmDelay)
                {
                    // Set inside the lock before the blocking delay, so concurrent updates see it
                    // and take the early return above.
                    _pendingInitialEvent.TryUpdate((old) => true);

                    // Blocks this thread for AlarmDelay while holding _lock; false means the
                    // condition cleared, the wait was cancelled or it failed.
                    if (!ShouldProcessItemWithAlarmDelay())
                    {
                        _pendingEventBecomesInactive.TryUpdate((old) => false);
                        return false;
                    }
                }

                WorkingAlarmEvent.State.IsAcked = false;
                WorkingAlarmEvent.ActiveTime = DateTime.Now;
                // May ack the new activation at once if the ack sync read item already shows the
                // acked value.
                SetUpAckSync();
            }

            // Must run before IsActive and the Vtq are overwritten, since it compares the old
            // state and old value with the new ones.
            ComputeChanges(false, WorkingAlarmEvent.State.IsActive != alarmConditionCheck,
                WorkingAlarmEvent.Vtq.Value != clientReceivedDataDto.Value.ToString());

            WorkingAlarmEvent.State.IsActive = alarmConditionCheck;
            WorkingAlarmEvent.Condition.LimitType = clientReceivedDataDto.ValueType?.ToString();
            UpdateVtqChanges(clientReceivedDataDto);
            await DispatchAlarm();
        }

        return true;
    }

    /// <summary>
    /// Cancels before waiting for the lock so a running alarm delay, which holds the lock, ends and
    /// frees it.
    /// </summary>
    public async Task Invalidate()
    {
        _cancellationTokenSource.Cancel();

        using (await _lock.LockAsync())
        {
            // A terminal alarm has nothing open at the dispatcher, so only a live alarm is
            // invalidated and reset.
            if (IsTerminalState)
                return;

            await DispatcherProxy.InvalidateEvent(WorkingAlarmEvent.UniqueAlarmId);
            await ResetAlarm();
        }
    }

    /// <summary>
    /// Only the clone is taken under the lock; the report item is built from that copy outside it.
    /// </summary>
    public async Task<AlarmItem> CreateReportAlarmItem(int index)
    {
        AlarmEvent alarmEventClone;
        using (await _lock.LockAsync())
        {
            alarmEventClone = WorkingAlarmEvent.Clone() as AlarmEvent;
        }

        return alarmEventClone.CreateReportAlarmItem(index);
    }

    /// <summary>
    /// Matches only live alarms whose flags fit alarmState and severity; an empty labelIds list
    /// matches any label set, otherwise at least one label id must be shared.
    /// </summary>
    public async Task<GenericResult<AlarmEvent>> TryGetCopyOfMatchingAlarmEvent(
        AlarmState alarmState, int severity, List<Guid> labelIds)
    {
        var found = new GenericResult<AlarmEvent> {Succeeded = false};
        using (await _lock.LockAsync())
        {
            if (IsTerminalState)
            {
                return found;
            }

            if (!this.WorkingAlarmEvent.DoesAlarmRequestFlagsMatch(alarmState, severity))
            {
                return found;
            }

            var clone = this.WorkingAlarmEvent.Clone() as AlarmEvent;
            // The clone is returned in Result even when the label check fails, with Succeeded left
            // false.
            found.Result = clone;
            if (labelIds.Count > 0)
            {
                found.Succeeded = clone != null && clone.Labels.Any(l => labelIds.Contains(l.Id));
                return found;
            }

            found.Succeeded = (clone != null);
        }

        return found;
    }

    #region AckSync Methods

    /// <summary>
    /// Run on each new activation; if the ack sync read item already holds the acked value, the
    /// alarm is acked by "OPC SCADA" without subscribing, otherwise the item is subscribed so its
    /// updates reach ProcessAckSyncValueUpdate.
    /// </summary>
    private void SetUpAckSync()
    {
        if (!AlarmConditionInfo.EnableAckSync)
            return;

        if (TryReadValueFor(AlarmConditionInfo.AckSyncReadItemId, out var value))
            if (IsEqualValue(value, AlarmConditionInfo.AckSyncReadAckedValue))
            {
                WorkingAlarmEvent.Actor = "OPC SCADA";
                WorkingAlarmEvent.Comment = OpcStringResources.Message_AckedViaAckSyncReadItem;
                WorkingAlarmEvent.State.IsAcked = true;
                WorkingAlarmEvent.Changes.ChangeAcked = true;
                return;
            }

        ClientProvider.SubscribeToItem(AlarmConditionInfo.AckSyncReadItemId,
            new List<Guid> {BusinessObjectId});
    }

    /// <summary>
    /// Writes the acked value to the write item, reads it back to confirm, then checks the read
    /// item for the acked value; any failed step or exception returns false and the caller reports
    /// that the ack should be retried.
    /// </summary>
    private async Task<bool> ProcessAckSyncAckRequest()
    {
        try
        {
            var opcWriteResult =
                ClientProvider.WriteValue(AlarmConditionInfo.AckSyncWriteItemId,
                    AlarmConditionInfo.AckSyncWriteAckedValue);
            if (!opcWriteResult.Succeeded)
                return false;

            if (!TryReadValueFor(AlarmConditionInfo.AckSyncWriteItemId, out var valueInWrite))
                return false;
            // Reads back after the write because a successful write call alone does not prove the
            // server holds the value.
            if (!IsEqualValue(valueInWrite, AlarmConditionInfo.AckSyncWriteAckedValue))
            {
                Logger.Log(LogType.Error, 0,
                    "Error acknowledging alarm with ItemName: " + AlarmItemInfo.ItemName +
                    " and Condition Type: " + AlarmConditionInfo.GetAlarmDetailTypeName() +
                    ". Unable to verify successful write on the server.");
                return false;
            }

            // When both items are the same, the read-back value is also the read item's value, so
            // no wait is needed; the configured acked values must then be equal.
            if (IsEqualValue(AlarmConditionInfo.AckSyncWriteItemId,
                    AlarmConditionInfo.AckSyncReadItemId))
            {
                //Have match between AckSyncWriteItem and AckSyncReadItem? They can only match if they are the same. Alarm moves to Ack state immediately and await is not required as no need to 
                //wait to confirm successfull write.
                var isMatched =
                    IsEqualValue(AlarmConditionInfo.AckSyncReadAckedValue, valueInWrite);
                if (!isMatched)
                    Logger.Log(LogType.Error, 0, "AckSync Configuration for Alarm Type: " +
                                                 AlarmConditionInfo.GetAlarmDetailTypeName() +
                                                 " on Item with Name: " + AlarmItemInfo.ItemName +
                                                 " looks incorrect. " +
                                                 "When AckSyncRead and AckSyncWrite point to same ItemId" +
                                                 " Acked values need to be same.");

                return isMatched;
            }

            // Necessary wait to see if alarm was acked, before sending notification
            // AckSyncWriteEnabled on the server will indicate to unack the alarm as soon as it is acked via AckSyncWriteItem.
            // To prevent a false alarm sent out as Acked ActiveAlarm, wait for change on the AckSyncRead item.
            await Task.Delay(TimeSpan.FromMilliseconds(300));
            // After the wait, the read item decides: only its acked value counts as a successful
            // acknowledgement.
            if (!TryReadValueFor(AlarmConditionInfo.AckSyncReadItemId, out var valueInRead))
                return false;

            return IsEqualValue(AlarmConditionInfo.AckSyncReadAckedValue,
                valueInRead);
        }
        catch (Exception e)
        {
            Logger.LogException(e, 0,
                "Error occurred while processing ack sync request for and alarm with ItemName: " +
                AlarmItemInfo.ItemName + " and Condition Type: " +
                AlarmConditionInfo.GetAlarmDetailTypeName() + ".");
        }

        return false;
    }

    /// <summary>
    /// Handles a value change on the ack sync read item; a terminal alarm ignores it and returns
    /// true.
    /// </summary>
    private async Task<bool> ProcessAckSyncValueUpdate(ClientReceivedDataDto clientReceivedDataDto)
    {
        using (await _lock.LockAsync())
        {
            if (IsTerminalState)
                return true;

            var valueAsString = GetReceivedValueAsString(clientReceivedDataDto);
            var valueMatchesAckValue =
                IsEqualValue(AlarmConditionInfo.AckSyncReadAckedValue, valueAsString);
            // The subscription is dropped once it has served its purpose, whether the alarm was
            // acked locally or by the read item; both operands are plain bools.
            if (WorkingAlarmEvent.State.IsAcked | valueMatchesAckValue)
                ClientProvider.UnsubscribeItem(AlarmConditionInfo.AckSyncReadItemId,
                    BusinessObjectId);

            // Already acked, or a value other than the acked value, leaves the alarm unchanged.
            if (WorkingAlarmEvent.State.IsAcked || !valueMatchesAckValue)
                return false;

            WorkingAlarmEvent.Actor = "OPC SCADA";
            WorkingAlarmEvent.Comment = OpcStringResources.Message_AckedViaAckSyncReadItem;
            WorkingAlarmEvent.State.IsAcked = true;
            // Marks only the ack change, so the dispatch is not throttled by the value update
            // frequency.
            ComputeChanges(true);
            await DispatchAlarm();
            return true;
        }
    }

    /// <summary>
    /// Returns the trimmed server value; boolean items are turned into "1" or "0" so they compare
    /// against configured values, for example "True" becomes "1".
    /// </summary>
    private bool TryReadValueFor(string opcItemId, out string value)
    {
        var opcResult = ClientProvider.ReadValue(opcItemId);
        if (opcResult.Succeeded)
        {
            value = opcResult.Result.Value.Trim();
            if (opcResult.Result.ValueType == typeof(bool) &&
                TryConvertBoolToString(typeof(bool), value, out var boolAsString))
                value = boolAsString;

            return true;
        }

        value = null;
        return false;
    }

    /// <summary>
    /// Compares case-insensitively with the invariant culture; a null first value throws inside, is
    /// logged and gives false.
    /// </summary>
    private bool IsEqualValue(string value1, string value2)
    {
        try
        {
            return value1.Equals(value2, StringComparison.InvariantCultureIgnoreCase);
        }
        catch (Exception e)
        {
            Logger.LogException(e, 0,
                "Error occurred while comparing values value1: " + value1 + " and value2: " +
                value2);
        }

        return false;
    }

    #endregion

    #region Alarm Calculation Methods

    /// <summary>
    ///     Initialize AlarmEvent object that we will be processing together with configured alarm item and
    ///     alarm condition.
    /// </summary>
    private void InitializeAlarmEvent()
    {
        // The event starts acked and inactive, which is the terminal state that ProcessAlarmUpdate
        // expects before a first activation.
        WorkingAlarmEvent = new AlarmEvent
        {
            AlarmLifetimeId = AlarmLifetimeIdGenerator.CreateAlarmLifetimeId(
                AlarmItemInfo.SourceId, BusinessObjectId, InstanceId),
            ActiveTime = DateTime.Now,
            Actor = string.Empty,
            Comment = string.Empty,
            Alarm = new AlarmEntityInfo
            {
                NativeId = AlarmItemInfo.OpcItemId,
                Name = AlarmItemInfo.ItemName,
                SourceName = AlarmItemInfo.SourceName,
                Area = string.Empty,
                Description = AlarmItemInfo.Description,
                //I wonder if this is really the correct way to retrieve the system.  Seems too much overloading of what we are storing.
                System = ModuleInfo.System ?? string.Empty,
                SubSystem = ModuleInfo.PeerGroup ?? string.Empty,
                SourceType = "OPC"
            },
            Condition = new ConditionInfo
            {
                Name = AlarmConditionInfo.GetAlarmDetailTypeName(),
                Category = AlarmItemInfo.GetAlarmTypeName(),
                Description = string.Empty,
                NativeSeverity = string.Empty,
                Severity = AlarmConditionInfo.Severity,
                Limit = AlarmConditionInfo.AlarmConditionValue,
                LimitType = string.Empty,
                LimitOperator = AlarmConditionInfo.GetLimitOperator(),
                EngineeringUnits = AlarmItemInfo.Units
            },
            State = new StateFlags
            {
                IsAcked = true,
                IsActive = false,
                IsSuppressed = false
            },
            Vtq = new VTQ
            {
                Value = string.Empty,
                ValueType = string.Empty,
                EventTime = DateTime.Now,
                Quality = string.Empty
            }
        };
        // With default arguments all change flags are cleared and LastStateChangeTime is left as
        // it is.
        ComputeChanges();
        foreach (var labelId in AlarmItemInfo.LabelIds)
            WorkingAlarmEvent.Labels.Add(new LabelInfo {Id = labelId});
    }

    /// <summary>
    /// Throttles dispatches whose only change is the value; any other combination, including no
    /// change at all, passes and records now as the last dispatch time.
    /// </summary>
    private GenericResult IsChangeWithinFrequency(AlarmEvent alarm)
    {
        var result = new GenericResult(true);
        if (!alarm.Changes.ChangeValue || alarm.Changes.ChangeAcked || alarm.Changes.ChangeActive)
        {
            // everything other change always processes
            _lastDispatchTime.TryUpdate(oldTime => DateTime.Now);
            return result;
        }

        var isDispatched =
            false; // if value changed only within frequency timespan, we ignore it

        var frequency = Settings.ValueUpdateFrequency;
        var lastDispatchTime = default(DateTime);
        // Reads and updates the last dispatch time in one TryUpdate call; with a 5 s frequency and
        // the last dispatch at 0 s, a value change stamped at 3 s is dropped and one at 6 s is
        // sent and moves the last dispatch time to now.
        _lastDispatchTime.TryUpdate(lastTime =>
        {
            lastDispatchTime = lastTime;
            isDispatched = (alarm.Changes.LastStateChangeTime - lastDispatchTime) >= frequency;
            return isDispatched ? DateTime.Now : lastTime;
        });

        if (isDispatched)
        {
            return result;
        }

        var errorMessage =
            $"Not dispatching alarm '{alarm.Alarm.NativeId}', due to dispatch of value change outside of frequency range of '{frequency}'." +
            $"\n\nLast dispatch time {lastDispatchTime}." +
            $"\n\nLast alarm state change time {alarm.Changes.LastStateChangeTime}.";

        result.Succeeded = false;
        result.Error = errorMessage;
        Logger.Log(LogType.Development, errorMessage);
        return result;
    }

    /// <summary>
    /// Sends a clone of WorkingAlarmEvent so substitution and description changes never touch the
    /// working state; callers hold _lock.
    /// </summary>
    private async Task<GenericResult> DispatchAlarm()
    {
        // Two changes have been added to control the updates sent to the Dispatcher when alarm value updates are first detected by the OPC subscription.
        // 1. Step1: Value Update Frequency setting. When a update is processed that results in a value change only, dispatch changes based on time since last value change. 
        var alarmEventClone = WorkingAlarmEvent.Clone() as AlarmEvent;
        // A throttled value change returns its failure result here and nothing is sent or reset.
        var isWithinFreq = IsChangeWithinFrequency(alarmEventClone);
        if (!isWithinFreq.Succeeded)
            return isWithinFreq;

        if (AlarmConditionInfo.EnableValueSubstitution)
            SubstituteValue(alarmEventClone);

        // Stays a failure result when the alarm is silenced, since no dispatcher call is made.
        var result = new GenericResult(false);
        if (alarmEventClone == null)
            return result;

        // The description depends on whether the cloned state is active.
        alarmEventClone.Condition.Description = AlarmConditionInfo.GetConditionDescription(alarmEventClone.State.IsActive);
        if (!IsSilenced)
            result = await DispatcherProxy.InvokeDispatcher(alarmEventClone,
                AlarmItemInfo.NotificationPolicyId);

        // Once an alarm is acked and inactive it is expired at the dispatcher and reset, so the
        // next activation starts a new lifetime.
        if (IsTerminalState)
        {
            await DispatcherProxy.ExpireAlarm(alarmEventClone.UniqueAlarmId);
            await ResetAlarm();
        }

        return result;
    }

    /// <summary>
    /// Waits AlarmDelay synchronously on the shared cancellation token, then reports whether the
    /// condition stayed true; the finally block clears the pending flag on every exit so later
    /// updates are processed again.
    /// </summary>
    private bool ShouldProcessItemWithAlarmDelay()
    {
        try
        {
            Task.Delay(AlarmItemInfo.AlarmDelay, _cancellationTokenSource.Token).Wait();

            if (_pendingEventBecomesInactive.Value)
            {
                Logger.Log(LogType.Development, 0,
                    "Alarm Name: {0}-{1} with Alarm Delay of ({2}) seconds is already inactive before sending initial event. Ignoring the alarm.",
                    AlarmItemInfo.ItemName, AlarmConditionInfo.GetAlarmDetailTypeName(),
                    AlarmItemInfo.AlarmDelay.Seconds);
                return false;
            }
        }
        catch (Exception e)
        {
            // Cancellation from Invalidate or Dispose ends up here as an exception from Wait and
            // is logged as a development message, not an error.
            if (_cancellationTokenSource.IsCancellationRequested)
                Logger.Log(LogType.Development, 0, "Alarm delay task cancelled.");
            else
                Logger.LogException(e, 0, "Error while waiting for alarm delay");

            return false;
        }
        finally
        {
            _pendingInitialEvent.TryUpdate((old) => false);
        }

        return true;
    }

    /// <summary>
    /// Replaces only the clone's value with the substitution item's current value; a failed read
    /// keeps the received value.
    /// </summary>
    private void SubstituteValue(AlarmEvent alarm)
    {
        var opcSubstituteValueResult =
            ClientProvider.ReadValue(AlarmConditionInfo.ValueSubstitutionItemId);
        if (!opcSubstituteValueResult.Succeeded)
            return;

        alarm.Vtq.Value = opcSubstituteValueResult.Result.Value;
        alarm.Vtq.ValueType = opcSubstituteValueResult.Result.ValueType.ToString();
    }

    private void UpdateVtqChanges(ClientReceivedDataDto clientReceivedDataDto)
    {
        WorkingAlarmEvent.Vtq.EventTime = clientReceivedDataDto.Timestamp;
        WorkingAlarmEvent.Vtq.Quality = clientReceivedDataDto.Quality;
        WorkingAlarmEvent.Vtq.Value = clientReceivedDataDto.Value.ToString();
        WorkingAlarmEvent.Vtq.ValueType = clientReceivedDataDto.ValueType?.ToString();
    }

    /// <summary>
    ///     Determine what properties changed for Alarm Event, so we do not send the same alarm to
    ///     the server constantly.
    /// </summary>
    private void ComputeChanges(bool ackChanged = false, bool activeChanged = false,
        bool valueChanged = false)
    {
        WorkingAlarmEvent.Changes.ChangeAcked = ackChanged;
        WorkingAlarmEvent.Changes.ChangeActive = activeChanged;
        WorkingAlarmEvent.Changes.ChangeQuality = false;
        WorkingAlarmEvent.Changes.ChangeCondition = false;
        WorkingAlarmEvent.Changes.ChangeValue = valueChanged;
        WorkingAlarmEvent.Changes.ChangeSuppressed = false;
        if (ackChanged | activeChanged | valueChanged)
            WorkingAlarmEvent.Changes.LastStateChangeTime = DateTime.Now;
    }

    /// <summary>
    /// Outside the terminal state every compared update is processed, so a live alarm also sees
    /// clearing and value changes.
    /// </summary>
    private bool ShouldProcess(bool alarmConditionCheck)
    {
        // Process alarming items that are in alarming state but are in terminal state. This is due to alarm being cleared and we need to process it.
        // For example, threshold set at 50, alarm in terminal state is 55, and alarm is set into alarming state once value moves to 45
        if (IsTerminalState)
            return alarmConditionCheck;

        return true;
    }

    /// <summary>
    /// Produces an ordering of received value against condition value (negative, 0, positive) for
    /// CheckAlarmCondition; a missing condition value or a null received value fails.
    /// </summary>
    private bool TryCompare(ClientReceivedDataDto clientReceivedDataDto,
        out int result)
    {
        result = 0;
        if (string.IsNullOrEmpty(AlarmConditionInfo.AlarmConditionValue) ||
            clientReceivedDataDto?.Value == null)
        {
            Logger.Log(LogType.Error,
                $"Unable to compare values for Item Id {AlarmItemInfo.OpcItemId}, Item Id condition value '{AlarmConditionInfo.AlarmConditionValue}', received value '{clientReceivedDataDto?.Value}'");
            return false;
        }

        // For boolean items the value becomes "1" or "0" and is compared as text; note the
        // operands are condition then received, the reverse of the numeric path below; a
        // non-boolean value falls through to the other paths.
        if ((AlarmItemInfo.AlarmType == AlarmType.BooleanTransition) &&
            TryConvertBoolToString(clientReceivedDataDto.ValueType,
                clientReceivedDataDto.Value, out var convertedValue))
        {
            result = string.Compare(AlarmConditionInfo.AlarmConditionValue, convertedValue,
                StringComparison.InvariantCultureIgnoreCase);
            return true;
        }

        // Value match alarms use their own operator-aware comparison and always succeed here.
        if (AlarmItemInfo.AlarmType == AlarmType.ValueMatch)
        {
            result = ValueMatchAlarmResult(clientReceivedDataDto.ValueType,
                clientReceivedDataDto.Value);
            return true;
        }

        // Numeric path: both sides must parse as decimal; the condition value may be shifted by
        // the deadband.
        if (!TryGetConditionValue(out var conditionValue) ||
            !TryGetReceivedValue(clientReceivedDataDto, out var receivedValue))
            return false;

        if (receivedValue == conditionValue)
            result = 0;
        else if (receivedValue > conditionValue) result = 1;
        else result = -1;

        return true;
    }


    /// <summary>
    /// The deadband applies only while the alarm is active and the band is nonzero, so it widens
    /// the clearing threshold without changing when the alarm first activates.
    /// </summary>
    private bool TryGetConditionValue(out decimal conditionValue)
    {
        if (!decimal.TryParse(AlarmConditionInfo.AlarmConditionValue, out conditionValue))
        {
            Logger.Log(LogType.Error, "Unable to compare values for Item Id " +
                                      AlarmItemInfo.OpcItemId +
                                      ", invalid Item Id condition value '" +
                                      AlarmConditionInfo.AlarmConditionValue + "'");
            return false;
        }

        var deadbandValue = Convert.ToDecimal(AlarmItemInfo.DeadbandValue);
        if (!IsActive || (deadbandValue == 0))
            return true;

        //Deadband values is calculated before modifying the condition value else Percentage minimum modification window gets affected as the deadband value becomes non-consistent
        deadbandValue = CalculateDeadband(conditionValue, deadbandValue);
        conditionValue = ApplyDeadband(conditionValue, deadbandValue);
        return true;
    }

    /// <summary>
    ///     Calculates the Deadband value using deadband configurations (Absolute or Percentage)
    /// </summary>
    private decimal CalculateDeadband(decimal conditionValue, decimal deadbandValue)
    {
        // Percentage takes that share of the condition value and absolute uses the band as given,
        // both made positive; any other option returns the band unchanged.
        switch (AlarmItemInfo.DeadbandOption)
        {
            case DeadbandOption.Percentage:
                deadbandValue = Math.Abs(deadbandValue / 100 * conditionValue);
                break;
            case DeadbandOption.Absolute:
                deadbandValue = Math.Abs(deadbandValue);
                break;
        }

        return deadbandValue;
    }

    /// <summary>
    ///     Applies Deadband by modifying the original configured threshold value with the calculated deadband value based on the
    ///     configured comparision operator
    /// </summary>
    private decimal ApplyDeadband(decimal conditionValue, decimal deadband)
    {
        // A threshold of 50 with a band of 5 becomes 45 for Greater or GreaterEquals and 55 for
        // Less or LessEquals, so an active alarm clears only once the value is back past the band.
        // Other operators leave it as it is.
        switch (AlarmConditionInfo.Operator)
        {
            case ComparisionOperator.GreaterEquals:
            case ComparisionOperator.Greater:
                conditionValue -= deadband;
                break;
            case ComparisionOperator.LessEquals:
            case ComparisionOperator.Less:
                conditionValue += deadband;
                break;
        }
        return conditionValue;
    }

    /// <summary>
    /// Parses the received value's text as decimal; failure is logged and stops the comparison.
    /// </summary>
    private bool TryGetReceivedValue(ClientReceivedDataDto clientReceivedDataDto,
        out decimal receivedValue)
    {
        if (decimal.TryParse(clientReceivedDataDto.Value.ToString(), out receivedValue))
            return true;

        Logger.Log(LogType.Error,
            $"Unable to compare values for Item Id {AlarmItemInfo.OpcItemId}, invalid received value '{receivedValue}'");
        return false;
    }

    /// <summary>
    /// Turns booleans into "1" or "0" so ack sync read values match configured acked values; any
    /// other type uses its plain text.
    /// </summary>
    internal static string GetReceivedValueAsString(
        ClientReceivedDataDto clientReceivedDataDto)
    {
        if (TryConvertBoolToString(clientReceivedDataDto.ValueType, clientReceivedDataDto.Value,
                out var convertedValue))
            return convertedValue;

        return clientReceivedDataDto.Value.ToString();
    }

    /// <summary>
    /// Succeeds only when the declared type is exactly bool and the text parses as a boolean;
    /// valueToConvert must not be null in that case.
    /// </summary>
    internal static bool TryConvertBoolToString(Type valueType,
        object valueToConvert, out string convertedString)
    {
        convertedString = null;
        if ((valueType != typeof(bool)) || !bool.TryParse(valueToConvert.ToString(), out var bValue))
            return false;

        convertedString = bValue ? "1" : "0";
        return true;
    }

    /// <summary>
    /// Tries, in order, a hex condition such as "0x1F" (31) against an integer server value, then
    /// both as long, then both as double, and finally an ordinal string compare.
    /// </summary>
    private int ValueMatchAlarmResult(Type valueType, object serverProvidedValue)
    {
        var configValue = AlarmConditionInfo.AlarmConditionValue;
        var serverValueString = serverProvidedValue.ToString();
        if (configValue.StartsWith("0x", StringComparison.InvariantCulture))
        {
            // If either hex or integer parse fails, the value falls through to the general paths
            // below with the "0x" text still in place.
            if (long.TryParse(configValue.Substring(2), System.Globalization.NumberStyles.AllowHexSpecifier, System.Globalization.CultureInfo.InvariantCulture, out var configValueInt) 
                && long.TryParse(serverValueString, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var serverValueInt))
                return CompareIntValue(serverValueInt, configValueInt);
        }

        if (TryConvertBoolToString(valueType, serverProvidedValue, out var serverValueStr))
            serverValueString = serverValueStr;

        if (long.TryParse(serverValueString, out var serverIntValue) &&
            long.TryParse(configValue, out var configIntValue))
            return CompareIntValue(serverIntValue, configIntValue);

        if (double.TryParse(serverValueString, out var serverValue) &&
            double.TryParse(configValue, out var configDoubleValue))
            return CompareDoubleValue(serverValue, configDoubleValue);

        return string.CompareOrdinal(serverValueString, configValue);
    }

    /// <summary>
    /// Both values are rounded to four places, and a difference under 0.01 counts as equal, so
    /// 50.005 against 50 with Greater returns 0.
    /// </summary>
    private int CompareDoubleValue(double serverProvidedValue, double userProvidedValue)
    {
        userProvidedValue = Math.Round(userProvidedValue, 4);
        serverProvidedValue = Math.Round(serverProvidedValue, 4);

        switch (AlarmConditionInfo.Operator)
        {
            case ComparisionOperator.Greater:
            case ComparisionOperator.GreaterEquals:
                if (Math.Abs(serverProvidedValue - userProvidedValue) < 0.01)
                    return 0;

                if (serverProvidedValue < userProvidedValue) return -1;

                return 1;
            // This operator only yields 0 for equal and 1 for different, never a negative result.
            case ComparisionOperator.NotEqualsDeprecate:
                if (Math.Abs(serverProvidedValue - userProvidedValue) <= 0.01)
                    return 0;

                return 1;
            // Equals yields 0 for a match and -1 otherwise, never 1.
            case ComparisionOperator.Equals:
                if (Math.Abs(serverProvidedValue - userProvidedValue) > 0.01)
                    return -1;

                return 0;
            case ComparisionOperator.Less:
            case ComparisionOperator.LessEquals:
                if (Math.Abs(serverProvidedValue - userProvidedValue) < 0.01)
                    return 0;

                if (serverProvidedValue > userProvidedValue) return 1;

                return -1;

            // Any other operator reports equality.
            default:
                return 0;
        }
    }

    /// <summary>
    /// The results here are shaped by the operator rather than a plain three-way compare: Greater
    /// never returns 0, and GreaterEquals maps equal values to 1.
    /// </summary>
    private int CompareIntValue(long serverProvidedValue, long userProvidedValue)
    {
        switch (AlarmConditionInfo.Operator)
        {
            case ComparisionOperator.Greater:
                if (serverProvidedValue <= userProvidedValue) return -1;

                return 1;
            case ComparisionOperator.GreaterEquals:
                if (serverProvidedValue < userProvidedValue) return -1;

                return 1;
            case ComparisionOperator.NotEqualsDeprecate:
                if (serverProvidedValue == userProvidedValue) return 0;

                return 1;
            case ComparisionOperator.Equals:
                if (serverProvidedValue != userProvidedValue)
                    return -1;

                return 0;
            // For Less an equal value maps to 1, and for LessEquals an equal value maps to -1,
            // like a smaller value.
            case ComparisionOperator.Less:
                if (serverProvidedValue >= userProvidedValue) return 1;

                return -1;
            case ComparisionOperator.LessEquals:
                if (serverProvidedValue > userProvidedValue) return 1;

                return -1;
            default:
                return 0;
        }
    }

    #endregion

    #region IDisposable Implementation

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only the cancellation source is released; cancelling first ends any alarm delay still
    /// waiting on it.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposing)
            return;

        _cancellationTokenSource.Cancel();
        _cancellationTokenSource.Dispose();
    }

    #endregion
}
