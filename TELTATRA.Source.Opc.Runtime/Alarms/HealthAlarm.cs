/*
 * Tracks one health alarm for an OPC UA source and sends every change to a dispatcher proxy.
 * UpdateActiveState and WriteAcknowledgement change the active and acknowledged flags under one
 * async lock, rebuild CurrentAlarm as a new AlarmEvent snapshot, and then dispatch it. Stop calls
 * the two in turn to leave the alarm acknowledged and inactive. A lifetime begins when the alarm
 * goes active from that acknowledged, inactive state and ends when it returns there, at which
 * point the alarm is expired. TryGetCopyOfMatchingAlarmEvent answers alarm requests with a clone
 * of the current snapshot.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using TELTATRA.BusinessCore.Enumerations;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.BusinessCore.MessageData.Reporting;
using TELTATRA.Source.Opc.Business;
using TELTATRA.Source.Opc.Business.Resources;
using TELTATRA.Source.Opc.Business.Sources;
using TELTATRA.Source.Opc.Runtime.Helpers;
using TELTATRA.Source.Opc.Runtime.Proxies;
using NeoSmart.AsyncLock;

namespace TELTATRA.Source.Opc.Runtime.Alarms
{
	public class HealthAlarm : ISupportAlarmRequest
    {
        private IDispatcherProxy _dispatcherProxy = null;
		private readonly string _opcUaSourceName;

		/// <summary>
		/// Marks the start of the current lifetime. It is reset only when an acknowledged, inactive
		/// alarm goes active, and it feeds both ActiveTime and the lifetime id.
		/// </summary>
		private DateTime _activeTime = DateTime.Now;		
		private DateTime _eventTime = DateTime.Now;
		private string _actor = String.Empty;
		private string _comment = String.Empty;
		/// <summary>
		/// This is a deferred Select, so every snapshot that enumerates it gets new LabelInfo
		/// objects. It is null when the configuration has no label ids.
		/// </summary>
		private readonly IEnumerable<LabelInfo> _labelInfos;
		private readonly AsyncLock _lock = new AsyncLock();

		public Guid HealthAlarmId { get; }
		public bool IsAcked { get; private set; }
		public bool IsActive { get; private set; }
		public string Name => OpcStringResources.FriendlyName_HealthAlarm;
		public IDispatcherProxy DispatcherProxy
		{
			get => _dispatcherProxy ??= new DispatcherProxy();
			set => _dispatcherProxy = value;
		}
		
        /// <summary>
        /// Acknowledged and inactive means the lifetime is over, and the next dispatch expires the
        /// alarm.
        /// </summary>
        private bool IsTerminal => IsAcked && !IsActive;
		public AlarmEvent CurrentAlarm { get; private set; }
		/// <summary>
		/// While this equals the current lifetime id, changes are not sent to the dispatcher.
		/// </summary>
		private string UnsubscribedAlarmLifetimeId { get; set; }
		public int Severity { get; }
		public bool IsEnabled { get; }
		public string Description { get; }
		public Guid NotificationPolicyId { get; }
		
		public HealthAlarm(IHealthAlarmEdit configuration, string opcUaSourceName)
		{
			if (configuration == null)
				throw new ArgumentException(OpcStringResources.Message_NullHealthAlarmConfiguration, nameof(configuration));

			HealthAlarmId = configuration.Id;
			// Starting acknowledged and inactive means the first activation opens a new lifetime.
			IsAcked = true;
			Severity = configuration.Severity;
			Description = configuration.Description;
			IsEnabled = configuration.IsEnabled;
			IsActive = false;
			_opcUaSourceName = opcUaSourceName;
			NotificationPolicyId = configuration.NotificationPolicyId;
			_labelInfos = configuration.LabelIds?.Select(label => new LabelInfo { Id = label });
			// CurrentAlarm is still null here, so this first snapshot carries empty change flags.
			CurrentAlarm = BuildCurrentAlarmEvent();
		}

		public async Task Stop()
		{
			// Acknowledging first means the deactivation below reaches the terminal state, and its
			// dispatch then expires the alarm. Each step takes the lock on its own.
			if (!IsAcked)
			{
				await WriteAcknowledgement("TELTATRA", string.Empty);
			}
			
			if (IsActive)
			{
				await UpdateActiveState(false);
			}
		}

		public async Task UpdateActiveState(bool isActive)
		{
			using (await _lock.LockAsync())
			{
				if (IsActive == isActive)
				{
					return;
				}

				// Only activation from the terminal state starts a new lifetime. Going active
				// again while still unacknowledged keeps the old active time and lifetime id.
				if (IsTerminal && isActive)
				{
					_activeTime = DateTime.Now;
					IsAcked = false;
				}
					
				IsActive = isActive;
				_eventTime = DateTime.Now;

				// The snapshot is built before assignment so BuildChanges still compares against
				// the previous snapshot.
				CurrentAlarm = BuildCurrentAlarmEvent();
				
				await DispatchCurrentAlarm();
			}
		}

		public async Task<GenericResult> WriteAcknowledgement(string actor, string comment)
		{
			using (await _lock.LockAsync())
			{
				// Tests the last built snapshot. If the alarm is already acknowledged, it keeps
				// its earlier actor and comment and nothing is dispatched.
				if (CurrentAlarm.State.IsAcked)
				{
					return new GenericResult(OpcStringResources.Result_AlarmPreviouslyAcknowledged);
				}
				
				_actor = actor;
				_comment = comment;
				_eventTime = DateTime.Now;

				IsAcked = true;
				CurrentAlarm = BuildCurrentAlarmEvent();
				
				await DispatchCurrentAlarm();

				return new GenericResult(true);
			}
		}

		public void Unsubscribe(string unsubscribedAlarmLifetimeId)
		{
			using (_lock.Lock())
			{
				UnsubscribedAlarmLifetimeId = unsubscribedAlarmLifetimeId;
			}
		}

		public AlarmItem CreateReportAlarmItem(int index)
		{
			var alarmEvent = CurrentAlarm.Clone() as AlarmEvent;
			return alarmEvent.CreateReportAlarmItem(index);
		}

		/// <summary>
		/// Declines with an empty message when the alarm is disabled, terminal, or its flags don't
		/// match the request. When label ids are given, it succeeds only if the copy carries one of
		/// them, but Result holds the copy either way.
		/// </summary>
		public async Task<GenericResult<AlarmEvent>> TryGetCopyOfMatchingAlarmEvent(AlarmState alarmState, int severity, List<Guid> labelIds)
		{
			var result = new GenericResult<AlarmEvent>(false, string.Empty);
			
			if (!IsEnabled)
			{
				return result;
			}

			if (IsTerminal)
			{
				return result;
			}
			
			if (!CurrentAlarm.DoesAlarmRequestFlagsMatch(alarmState, severity))
			{
				return result;
			}
			
			var alarmEventCopy = CurrentAlarm.Clone() as AlarmEvent;
			result.Result = alarmEventCopy;
			
			if (labelIds.Count > 0)
			{
				result.Succeeded = alarmEventCopy != null
					? alarmEventCopy.Labels.Any(l => labelIds.Contains(l.Id))
					: false;
			}
			else
			{
				result.Succeeded = alarmEventCopy != null;
			}

			return result;
		}

		private AlarmEvent BuildCurrentAlarmEvent()
		{
			var alarmEvent = new AlarmEvent
			{
				ActiveTime = _activeTime,
				Actor = _actor,
				Comment = _comment,
				AlarmLifetimeId = BuildAlarmLifetimeId(),
				Changes = BuildChanges(),
				Alarm = BuildAlarmEntityInfo(),
				Condition = BuildConditionInfo(),
				State = BuildStateFlags(),
				Vtq = BuildVtq()
			};

			if (_labelInfos != null)
			{
				foreach (var label in _labelInfos)
				{
					alarmEvent.Labels.Add(label);
				}
			}

			return alarmEvent;
		}

		private VTQ BuildVtq()
		{
			return new VTQ(string.Empty, "NA", _eventTime, "GOOD");
		}

		private StateFlags BuildStateFlags()
		{
			return new StateFlags
			{
				IsAcked = IsAcked,
				IsActive = IsActive,
				IsSuppressed = false
			};
		}

		private ConditionInfo BuildConditionInfo()
		{
			return new ConditionInfo
			{
				Name = OpcStringResources.FriendlyName_QueueReadAlarm,
				Category = OpcStringResources.FriendlyName_HealthAlarm,
				Severity = Severity
			};
		}

		private AlarmEntityInfo BuildAlarmEntityInfo()
		{
			return new AlarmEntityInfo
			{
				Description = Description,
				Name = Name,
				NativeId = OpcStringResources.FriendlyName_ConnectionState,
				SourceName = _opcUaSourceName,
				SourceType = "OPC",
				SubSystem = ModuleInfo.PeerGroup,
				System = ModuleInfo.System
			};
		}

		/// <summary>
		/// XOR with the previous snapshot marks which flags this change flipped. For example,
		/// acknowledging an active alarm gives ChangeAcked true and ChangeActive false.
		/// </summary>
		private ChangeFlags BuildChanges()
		{
			if (CurrentAlarm != null)
			{
				return new ChangeFlags
				{
					ChangeAcked = IsAcked ^ CurrentAlarm.State.IsAcked,
					ChangeActive = IsActive ^ CurrentAlarm.State.IsActive
				};
			}

			return new ChangeFlags();
		}

		private string BuildAlarmLifetimeId()
		{
			// Invariant culture keeps the text the same whatever the machine's culture, so a
			// lifetime id handed back to Unsubscribe can compare equal.
			return Name + _activeTime.ToString(CultureInfo.InvariantCulture);
		}
		
		private async Task DispatchCurrentAlarm()
		{
			// An unsubscribed lifetime is not dispatched, but it is still expired once it reaches
			// the terminal state.
			if (UnsubscribedAlarmLifetimeId == CurrentAlarm.AlarmLifetimeId)
			{
				if (IsTerminal)
				{
					await DispatcherProxy.ExpireAlarm(CurrentAlarm.UniqueAlarmId);
				}

				return;
			}
			
			await DispatcherProxy.InvokeDispatcher(CurrentAlarm, NotificationPolicyId);

			if (IsTerminal)
			{
				await DispatcherProxy.ExpireAlarm(CurrentAlarm.UniqueAlarmId);
			}
		}
    }
}
