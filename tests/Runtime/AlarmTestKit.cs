/*
 * Provides a kit for driving one runtime alarm outside a server. RuntimeTypes reaches the
 * runtime's internal types by reflection. Detail and Item supply the configuration. Plant answers
 * reads and writes of other OPC items and records subscriptions, and RecordingDispatcher queues
 * every dispatch, expiry and invalidation in order. AlarmUnderTest builds the alarm from item,
 * detail and plant and swaps in the recorder as its dispatcher proxy. It then feeds values and
 * acks through the alarm's own methods, so tests judge outcomes by the working event and the
 * recorded queue.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.Source.Opc.Business.Enumerations;
using TELTATRA.Source.Opc.Business.Items;
using TELTATRA.Source.Opc.Runtime.Helpers;
using TELTATRA.Source.Opc.Runtime.OpcUaClient;
using TELTATRA.Source.Opc.Runtime.Proxies;
using TELTATRA.Source.Opc.Runtime.SourceConnection;

namespace TELTATRA.Tests.Runtime
{
    /// <summary>
    /// The runtime's alarm classes are internal: they are reached by name and reflection.
    /// </summary>
    internal static class RuntimeTypes
    {
        /// <summary>
        /// Instance members of any visibility, so internal properties, methods and constructors are
        /// found; static members are not searched.
        /// </summary>
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        /// <summary>
        /// The runtime assembly is located through a public type it contains.
        /// </summary>
        private static readonly Assembly Runtime = typeof(BitPickHelper).Assembly;

        /// <summary>
        /// The short name gets the runtime namespace prefix, e.g. "Alarms.Alarm" becomes
        /// TELTATRA.Source.Opc.Runtime.Alarms.Alarm. GetType with true throws when the name does
        /// not resolve, and the constructor is chosen by the argument types among non-public ones
        /// too.
        /// </summary>
        public static object New(string type, params object[] args) =>
            Activator.CreateInstance(Runtime.GetType("TELTATRA.Source.Opc.Runtime." + type, true), Any, null, args, null);

        /// <summary>
        /// GetProperty returns null for an unknown name, so a misspelt property fails with a null
        /// reference at the call.
        /// </summary>
        public static T Get<T>(object target, string property) => (T)target.GetType().GetProperty(property, Any).GetValue(target);

        public static void Set(object target, string property, object value) => target.GetType().GetProperty(property, Any).SetValue(target, value);

        /// <summary>
        /// Lookup is by name only, so an overloaded method name raises an ambiguity error instead
        /// of picking one.
        /// </summary>
        public static object Invoke(object target, string method, params object[] args) =>
            target.GetType().GetMethod(method, Any).Invoke(target, args);

        /// <summary>
        /// The returned object is cast directly, so the method must return exactly Task&lt;T&gt;; a
        /// plain Task fails the cast.
        /// </summary>
        public static Task<T> Call<T>(object target, string method, params object[] args) => (Task<T>)Invoke(target, method, args);

        /// <summary>Polls until the condition holds, by the clock, with room for a loaded machine (at most 30 s).</summary>
        public static async Task Until(Func<bool> condition)
        {
            // Measured by the clock rather than by counting polls, so slow condition checks still
            // count toward the limit.
            var watch = System.Diagnostics.Stopwatch.StartNew();
            while (!condition())
            {
                // Checked before each 20 ms wait; once 30 000 ms have passed the test fails
                // instead of looping forever.
                Assert(watch.ElapsedMilliseconds < 30000);
                await Task.Delay(20);
            }
        }

        private static void Assert(bool condition) => Xunit.Assert.True(condition, "Timed out waiting for the runtime.");
    }

    /// <summary>One alarm detail as the business object gives it.</summary>
    public class Detail : IAlarmDetailEdit
    {
        public Guid BusinessObjectId { get; set; } = Guid.NewGuid();
        /// <summary>
        /// Defaults describe an enabled Hi alarm, active above 30, with texts High and Normal and
        /// severity 700; tests override only what they need.
        /// </summary>
        public AlarmDetailsType Type { get; set; } = AlarmDetailsType.HiLevel;
        public bool EnableAlarm { get; set; } = true;
        public string AlarmConditionValue { get; set; } = "30";
        public ComparisionOperator Operator { get; set; } = ComparisionOperator.GreaterThan;
        public string ActiveDescription { get; set; } = "High";
        public string InactiveDescription { get; set; } = "Normal";
        public int Severity { get; set; } = 700;
        public bool EnableAckSync { get; set; }
        /// <summary>
        /// Ack sync and value substitution stay off unless a test enables them, and the ids then
        /// name entries in Plant.
        /// </summary>
        public string AckSyncReadItemId { get; set; } = "";
        public string AckSyncWriteItemId { get; set; } = "";
        public string AckSyncWriteAckedValue { get; set; } = "1";
        public string AckSyncReadAckedValue { get; set; } = "1";
        public bool EnableValueSubstitution { get; set; }
        public string ValueSubstitutionItemId { get; set; } = "";
    }

    /// <summary>One item as the business object gives it; its details are those of Detail.</summary>
    public class Item : IItemEdit
    {
        public Item(AlarmType type, Detail detail)
        {
            Type = type;
            Detail = detail;
        }

        /// <summary>
        /// The same Detail object backs all six alarm edits below, so whichever detail the runtime
        /// asks for, it gets this one.
        /// </summary>
        public Detail Detail { get; }
        public bool IsValid => true;
        public bool IsEmpty => false;
        public Guid Id { get; } = Guid.NewGuid();
        public Guid SourceId { get; } = Guid.NewGuid();
        /// <summary>
        /// Receive sends values under this id unless another is given.
        /// </summary>
        public string ItemId { get; set; } = "Plant.Value";
        public string Name => "Value";
        public AlarmType Type { get; }
        public string Description => "";
        public string Units => "";
        public BitPickOption BitPick { get; set; }
        public int BitIndex { get; set; }
        public TimeSpan AlarmDelay { get; set; }
        public Guid NotificationPolicyId { get; } = Guid.NewGuid();
        public double DeadbandValue { get; set; }
        public DeadbandOption DeadbandOption { get; set; }
        public IEnumerable<Guid> LabelIds => new Guid[0];
        public IAlarmDetailEdit BooleanAlarmEdit => Detail;
        public IAlarmDetailEdit ValueMatchAlarmEdit => Detail;
        public IAlarmDetailEdit HiHiAlarmEdit => Detail;
        public IAlarmDetailEdit HiAlarmEdit => Detail;
        public IAlarmDetailEdit LoAlarmEdit => Detail;
        public IAlarmDetailEdit LoLoAlarmEdit => Detail;
        /// <summary>
        /// Details are already in place, so loading reports success at once.
        /// </summary>
        public Task<GenericResult> LoadAlarmDetails() => Task.FromResult(new GenericResult(true));
    }

    /// <summary>The OPC items an alarm reads and writes (ack sync, value substitution).</summary>
    public class Plant : IClientProvider
    {
        /// <summary>
        /// Maps item id to current value; ReadValue answers from here and WriteValue stores here.
        /// </summary>
        public readonly ConcurrentDictionary<string, object> Values = new ConcurrentDictionary<string, object>();
        /// <summary>
        /// Collects every id the alarm subscribes to, repeats included; UnsubscribeItem ignores its
        /// call, so nothing is ever removed.
        /// </summary>
        public readonly ConcurrentBag<string> Subscribed = new ConcurrentBag<string>();

        /// <summary>Items that the plant resets after a write (an ack the plant does not take).</summary>
        public readonly HashSet<string> Refusing = new HashSet<string>();

        public void SubscribeToItem(string opcItemId, List<Guid> alarmDetailEditIds) => Subscribed.Add(opcItemId);

        public void UnsubscribeItem(string opcItemId, Guid alarmDetailEditId)
        {
        }

        /// <summary>
        /// An unknown id fails with a message. A known one returns the value's text and runtime
        /// type, e.g. true gives "True" with typeof(bool).
        /// </summary>
        public GenericResult<ItemValueReadResult> ReadValue(string opcItemId, BitPickOption bitPickOption = BitPickOption.None, int bitIndex = 0) =>
            Values.TryGetValue(opcItemId, out var value)
                ? new GenericResult<ItemValueReadResult>(new ItemValueReadResult(value.ToString(), value.GetType()))
                : new GenericResult<ItemValueReadResult>(false, "unknown item");

        public GenericResult WriteValue(string opcItemId, string valueToWrite)
        {
            // A refused item keeps its old value although the write still reports success, so a
            // read-back shows no change.
            if (!Refusing.Contains(opcItemId))
                Values[opcItemId] = valueToWrite;
            return new GenericResult(true);
        }
    }

    /// <summary>The Dispatcher as the alarms reach it: every dispatched, invalidated and expired event in order.</summary>
    public class RecordingDispatcher : IDispatcherProxy
    {
        /// <summary>
        /// Each entry holds the kind (dispatch, invalidate or expire), the event (null except for
        /// dispatch) and the lifetime id, in arrival order across threads.
        /// </summary>
        public readonly ConcurrentQueue<(string Kind, AlarmEvent Event, string LifetimeId)> Events = new ConcurrentQueue<(string, AlarmEvent, string)>();

        public ILogger Logger { get; set; }
        public IDispatcherProxyHelper Helper { get; set; }
        /// <summary>
        /// Dispatched and Kinds take a fresh snapshot of the queue on every read.
        /// </summary>
        public List<AlarmEvent> Dispatched => Events.Where(e => e.Kind == "dispatch").Select(e => e.Event).ToList();
        public List<string> Kinds => Events.Select(e => e.Kind).ToList();

        public Task InvalidateEvent(UniqueAlarmId id) => Record("invalidate", null, id.AlarmLifetimeId);

        public async Task<GenericResult> InvokeDispatcher(AlarmEvent alarmEvent, Guid strategyId)
        {
            await Record("dispatch", alarmEvent, alarmEvent.AlarmLifetimeId);
            return new GenericResult(true);
        }

        /// <summary>
        /// Application-wide and global invalidations are accepted but not recorded.
        /// </summary>
        public Task InvalidateApplicationEvents(string applicationName) => Task.CompletedTask;

        public Task InvalidateAllEvents() => Task.CompletedTask;

        public Task ExpireAlarm(UniqueAlarmId uniqueAlarmId) => Record("expire", null, uniqueAlarmId.AlarmLifetimeId);

        /// <summary>
        /// Completes synchronously, so awaiting any proxy call never yields here.
        /// </summary>
        private Task Record(string kind, AlarmEvent alarmEvent, string lifetimeId)
        {
            Events.Enqueue((kind, alarmEvent, lifetimeId));
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// One runtime Alarm built as AlarmFactory builds it, over a Plant and a RecordingDispatcher.
    /// </summary>
    public class AlarmUnderTest : IDisposable
    {
        /// <summary>
        /// Held as object since the Alarm type is internal; all access goes through RuntimeTypes.
        /// </summary>
        private readonly object _alarm;

        public AlarmUnderTest(Item item, Plant plant = null)
        {
            Item = item;
            Plant = plant ?? new Plant();
            // AlarmItemInfo is built from the item and the source name "Source", then the Alarm
            // from the detail, that info and the plant as client provider.
            var info = RuntimeTypes.New("Alarms.AlarmItemInfo", item, "Source");
            _alarm = RuntimeTypes.New("Alarms.Alarm", item.Detail, info, Plant);
            // Replaces the alarm's dispatcher proxy, so every later dispatch, expiry and
            // invalidation lands in Dispatcher.
            RuntimeTypes.Set(_alarm, "DispatcherProxy", Dispatcher);
        }

        public Item Item { get; }
        public Plant Plant { get; }
        public RecordingDispatcher Dispatcher { get; } = new RecordingDispatcher();
        /// <summary>
        /// Read fresh from the alarm on each access; IsActive follows its state.
        /// </summary>
        public AlarmEvent Event => RuntimeTypes.Get<AlarmEvent>(_alarm, "WorkingAlarmEvent");
        public bool IsActive => Event.State.IsActive;

        /// <summary>A value of the alarm's item (or of another item) as the OPC client hands it over.</summary>
        public Task<bool> Receive(object value, string itemId = null) =>
            RuntimeTypes.Call<bool>(_alarm, "ProcessAlarmUpdate",
                new ClientReceivedDataDto(value) { ItemId = itemId ?? Item.ItemId, Quality = "Good", IsGoodQuality = true, Timestamp = DateTime.Now });

        /// <summary>
        /// Acks with the given actor and an empty comment; the result tells whether the alarm
        /// accepted it.
        /// </summary>
        public Task<GenericResult> Ack(string actor = "Operator") => RuntimeTypes.Call<GenericResult>(_alarm, "AcknowledgeAlarm", actor, "");

        /// <summary>
        /// Only the alarm needs disposing; plant and recorder hold nothing to release.
        /// </summary>
        public void Dispose() => ((IDisposable)_alarm).Dispose();
    }
}
