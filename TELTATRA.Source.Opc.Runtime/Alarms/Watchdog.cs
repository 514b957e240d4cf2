using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using NeoSmart.AsyncLock;
using TELTATRA.Source.Opc.Runtime.Helpers;
using TELTATRA.Source.Opc.Runtime.Health;
using TELTATRA.Source.Opc.Business;
using TELTATRA.Source.Opc.Business.Sources;
using TELTATRA.Source.Opc.Business.Enumerations;
using TELTATRA.BusinessCore.Enumerations;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.BusinessCore.MessageData.Reporting;
using TELTATRA.Source.Opc.Runtime.Proxies;
using TELTATRA.Source.Opc.Business.Resources;
using TELTATRA.Source.Opc.Runtime.OpcUaClient;

namespace TELTATRA.Source.Opc.Runtime.Alarms
{
	public class Watchdog : IWatchdog, ISupportAlarmRequest, IDisposable
	{
		public const string HealthWatchdogName = "Status";

		private readonly AsyncLock _lock = new AsyncLock();

		private System.Threading.Timer _timer;

		private readonly System.TimeSpan _timeoutLimit;

		private readonly string _activeDescription;
		private readonly string _inactiveDescription;

		private readonly Guid _notificationPolicyId;
		private readonly IAlarmLifetimeIdGenerator _alarmLifetimeIdGenerator;

		private IDispatcherProxy _dispatcherProxy;
		public Guid InstanceId { get; private set; }
		public Guid BusinessObjectId { get; }
		public Guid SourceId { get; }
		public string ItemId { get; }

		public bool IsSilenced { get; set; }
		public AlarmEvent WorkingAlarmEvent { get; private set; }
		/// <summary>
		/// Acked and inactive means the alarm cycle is over. The initial and reset states are acked
		/// and inactive too, so an idle watchdog counts as terminal.
		/// </summary>
		public bool IsTerminalState => WorkingAlarmEvent.State.IsAcked && !WorkingAlarmEvent.State.IsActive;

		public IDispatcherProxy DispatcherProxy
		{
			get => _dispatcherProxy ?? (_dispatcherProxy = new DispatcherProxy());
			set => _dispatcherProxy = value;
		}

		public Watchdog(IWatchdogEdit watchdog, Guid sourceId, string sourceName, IAlarmLifetimeIdGenerator alarmLifetimeIdGenerator)
		{
			InstanceId = Guid.NewGuid();
			BusinessObjectId = watchdog.Id;
			SourceId = sourceId;
			ItemId = watchdog.ItemId;
			IsSilenced = false;
			_activeDescription = watchdog.ActiveDescription;
			_inactiveDescription = watchdog.InactiveDescription;

			_notificationPolicyId = watchdog.NotificationPolicyId;
			_alarmLifetimeIdGenerator = alarmLifetimeIdGenerator;

			// The lifetime id is built from SourceId, BusinessObjectId and InstanceId, so these
			// and the generator must be assigned before this call.
			// Timeout is in seconds; for example, 30 gives a due time and period of 00:00:30.
			// It is the event's Condition.Limit, so it is set first too.
			_timeoutLimit = System.TimeSpan.FromSeconds(watchdog.Timeout);
			InitializeAlarmEvent(watchdog, sourceName);
			// The countdown starts at construction, so the alarm fires if no first value arrives
			// within the timeout.
			_timer = new System.Threading.Timer(TimeoutCallback, state: null, _timeoutLimit, _timeoutLimit);
		}

		public async Task UpdateWatchdogValue(ClientReceivedDataDto clientReceivedDataDto)
		{
			using (await _lock.LockAsync())
			{
				UpdateVtqChanges(clientReceivedDataDto);
				// The deadline is pushed out on every value, even while the alarm is inactive.
				ResetTimer();

				// An expired watchdog transitions back to inactive upon submission of new data
				if (!WorkingAlarmEvent.State.IsActive) return;

				// Only the active-to-inactive transition is dispatched. Data arriving on an
				// inactive watchdog sends nothing.
				UpdateActiveState(false);
				ComputeChanges(activeChanged: true);

				await DispatchAlarm();
			}
		}

		public async Task<GenericResult> Acknowledge(string actor, string ackComment)
		{
			using (await _lock.LockAsync())
			{
				// Allow ack on inactive (expired) watchdog

				if (WorkingAlarmEvent.State.IsAcked)
					return new GenericResult(string.Format(OpcStringResources.Message_WatchdogIsAlreadyAckedBy, WorkingAlarmEvent.Actor));

				// Acking an inactive (expired) alarm makes it terminal, so DispatchAlarm expires
				// and resets it.
				WorkingAlarmEvent.State.IsAcked = true;
				WorkingAlarmEvent.Actor = actor;
				WorkingAlarmEvent.Comment = ackComment;
				ComputeChanges(ackChanged: true);

				return await DispatchAlarm();
			}
		}

		public void StopTimer()
		{
			// -1 (Timeout.Infinite) disables both the due time and the period. A disposed watchdog has no timer.
			_timer?.Change(-1, -1);
		}

		public async Task Invalidate()
		{
			using (await _lock.LockAsync())
			{
				// There is nothing to invalidate once the cycle has ended or never started.
				if (IsTerminalState) return;
				await DispatcherProxy.InvalidateEvent(WorkingAlarmEvent.UniqueAlarmId);
				// This gives the next activation a fresh InstanceId and lifetime id.
				await ResetAlarm();
			}
		}

		public async Task<AlarmItem> CreateReportAlarmItem(int index)
		{
			AlarmEvent alarmEventClone;

			using (await _lock.LockAsync())
			{
				// The clone is taken under the lock, and the report item is built from it outside
				// the lock.
				alarmEventClone = WorkingAlarmEvent.Clone() as AlarmEvent;
			}

			return alarmEventClone.CreateReportAlarmItem(index);
		}

		public async Task<GenericResult<AlarmEvent>> TryGetCopyOfMatchingAlarmEvent(AlarmState alarmState, int severity, List<Guid> labelIds)
		{
			// The result defaults to failed, so idle or non-matching alarms return failed.
			var result = new GenericResult<AlarmEvent>(false, string.Empty);
			using (await _lock.LockAsync())
			{
				if(IsTerminalState)
					return result;

				if (!WorkingAlarmEvent.DoesAlarmRequestFlagsMatch(alarmState, severity))
					return result;

				result.Result = WorkingAlarmEvent.Clone() as AlarmEvent;
				// An empty label list means no label filter. Otherwise any single shared label id
				// is enough.
				if (labelIds.Count > 0)
				{
					result.Succeeded = result.Result?.Labels.Any(l => labelIds.Contains(l.Id)) ?? false;
				}
				else
				{
					result.Succeeded = result.Result != null;
				}
			}
			return result;
		}
		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}
		#region Private Methods

		private void ResetTimer()
		{
			StopTimer();
			StartTimer();
		}

		private void StartTimer()
		{
			_timer?.Change(_timeoutLimit, _timeoutLimit);
		}

		private async void TimeoutCallback(object state)
		{
			// A callback already queued when the watchdog was disposed has nothing to time out.
			if (_timer == null) return;

			// Stop the timer while processing the timeout
			StopTimer();

			// The timer is not restarted here. It stays stopped until UpdateWatchdogValue delivers
			// data, so one outage produces one activation.
			using (await _lock.LockAsync())
			{
				WorkingAlarmEvent.ActiveTime = System.DateTime.Now;
				WorkingAlarmEvent.Vtq.EventTime = System.DateTime.Now;
				UpdateActiveState(true);
				// Each new activation requires a fresh acknowledgement and is not terminal while
				// active.
				WorkingAlarmEvent.State.IsAcked = false;
				ComputeChanges(activeChanged: true);

				await DispatchAlarm();
			}
		}

		/// <summary>
		/// Updates the active state of the alarm and updates the health status if this is the health watchdog
		/// </summary>
		/// <param name="isActive">The new state of the alarm</param>
		private void UpdateActiveState(bool isActive)
		{
			// Update the active state
			WorkingAlarmEvent.State.IsActive = isActive;

			// If this is a health watchdog, notify the app service of the status
			if (!WorkingAlarmEvent.Alarm.Name.Equals(HealthWatchdogName, System.StringComparison.InvariantCultureIgnoreCase)) return;
			// The name match ignores case, so "status" or "STATUS" also drive health. Deactivation
			// reports healthy with empty texts.
			if (isActive)
				HealthManager.Singleton.UpdateHealth(
					false,
					ErrorCode.HealthWatchdogAlarm,
					WorkingAlarmEvent.Alarm.SourceName + " Watchdog named 'Status' became active at " + WorkingAlarmEvent.Vtq.EventTime.ToShortTimeString() + ".",
					WorkingAlarmEvent.Vtq.EventTime.ToString(CultureInfo.CurrentCulture));
			else
				HealthManager.Singleton.UpdateHealth(true, ErrorCode.HealthWatchdogAlarm, "", "");
		}

		private void InitializeAlarmEvent(IWatchdogEdit watchdog, string sourceName)
		{
			WorkingAlarmEvent = new AlarmEvent
			{
				AlarmLifetimeId = _alarmLifetimeIdGenerator.CreateAlarmLifetimeId(SourceId, BusinessObjectId, InstanceId),
				ActiveTime = System.DateTime.MinValue,
				Actor = System.String.Empty,
				Comment = System.String.Empty,
				Alarm = new AlarmEntityInfo
				{
					NativeId = watchdog.ItemId,
					Name = watchdog.Name,
					SourceName = sourceName,
					Area = System.String.Empty,
					Description = watchdog.Description,
					SourceType = "OPC",
					System = ModuleInfo.System ?? string.Empty,
					SubSystem = ModuleInfo.PeerGroup ?? string.Empty
				},

				Condition = new ConditionInfo
				{
					Name = OpcStringResources.Watchdog_Condition,
					Category = "Watchdog",
					Description = System.String.Empty,
					NativeSeverity = System.String.Empty,
					Severity = watchdog.Severity,
					Limit = _timeoutLimit.ToString("g"), // Local convention, nothing to do with OPC
					LimitType = System.String.Empty,
					LimitOperator = ">"
				},
				State = new StateFlags
				{
					IsAcked = true,
					IsActive = false,
					IsSuppressed = false
				},
				Vtq = new VTQ
				{
					Value = System.String.Empty,
					ValueType = System.String.Empty,
					EventTime = System.DateTime.Now,
					Quality = System.String.Empty
				}
			};

			// With no flags set, all change flags are cleared and LastStateChangeTime is left
			// untouched.
			ComputeChanges();

			if (watchdog.Labels == null) return;
			foreach (var guid in watchdog.Labels)
			{
				WorkingAlarmEvent.Labels.Add(new LabelInfo { Id = guid });
			}
		}

		/// <summary>
		/// Reset the AlarmEvent object to the initial conditions corresponding to an inactive alarm
		/// </summary>
		private async Task ResetAlarm()
		{
			using (await _lock.LockAsync())
			{
				// Each alarm is assigned a unique lifetime id when it becomes active.
				InstanceId = Guid.NewGuid();
				// Each cycle gets its own lifetime id, so later messages are not tied to the
				// expired alarm.
				WorkingAlarmEvent.AlarmLifetimeId = _alarmLifetimeIdGenerator.CreateAlarmLifetimeId(SourceId, BusinessObjectId, InstanceId);

				WorkingAlarmEvent.Actor = System.String.Empty;
				WorkingAlarmEvent.Comment = System.String.Empty;
				UpdateActiveState(false);
				// This returns to the idle state: acked and inactive.
				WorkingAlarmEvent.State.IsAcked = true;
			}
		}

		/// <summary>
		/// Update the change flags onto the alarm message
		/// </summary>
		private void ComputeChanges(bool ackChanged = false, bool activeChanged = false, bool valueChanged = false)
		{
			// Every flag is rewritten, so the flags describe only the latest transition.
			WorkingAlarmEvent.Changes.ChangeAcked = ackChanged;
			WorkingAlarmEvent.Changes.ChangeActive = activeChanged;
			WorkingAlarmEvent.Changes.ChangeQuality = false;
			WorkingAlarmEvent.Changes.ChangeCondition = false;
			WorkingAlarmEvent.Changes.ChangeValue = valueChanged;
			WorkingAlarmEvent.Changes.ChangeSuppressed = false;

			if (ackChanged || activeChanged || valueChanged)
			{
				WorkingAlarmEvent.Changes.LastStateChangeTime = System.DateTime.Now;
			}
		}

		private void UpdateVtqChanges(ClientReceivedDataDto clientReceivedDataDto)
		{
			WorkingAlarmEvent.Vtq.EventTime = System.DateTime.Now;
			WorkingAlarmEvent.Vtq.Quality = clientReceivedDataDto.Quality;
			// A null value or type is stored as null, not as an empty string.
			WorkingAlarmEvent.Vtq.Value = clientReceivedDataDto.Value?.ToString();
			WorkingAlarmEvent.Vtq.ValueType = clientReceivedDataDto.ValueType?.ToString();
		}

		/// <summary>
		/// Make a copy of the alarm event, calculate the condition description, and dispatch it to the message bus
		/// </summary>
		private async Task<GenericResult> DispatchAlarm()
		{
			var result = new GenericResult(succeeded: false);

			// Clone the alarm event
			if (!(WorkingAlarmEvent.Clone() is AlarmEvent alarmEventClone)) return result;

			// Generate the description for the event
			alarmEventClone.Condition.Description = GetConditionDescription(alarmEventClone.State.IsActive);

			// When silenced, the result stays failed, but expiry and reset below still run.
			if(!IsSilenced)
				result = await DispatcherProxy.InvokeDispatcher(alarmEventClone, _notificationPolicyId);

			// This is checked after dispatch so the final acked or inactive message is sent before
			// the alarm expires.
			if (IsTerminalState)
			{
				await DispatcherProxy.ExpireAlarm(alarmEventClone.UniqueAlarmId);
				await ResetAlarm();
			}
			return result;
		}

		/// <summary>
		/// Choose the description to use based upon whether the alarm is active or inactive
		/// </summary>
		/// <param name="isActive">True if the alarm is active</param>
		/// <returns>The description according to the active state</returns>
		private string GetConditionDescription(bool isActive)
		{
			return !isActive ? _inactiveDescription : _activeDescription;
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!disposing)
				return;

			_timer?.Dispose();

			// This is cleared so that a second Dispose is a no-op.
			_timer = null;
		}
		#endregion Private Methods

	}
}
