/*
 * Tests the item alarm runtime two ways. AlarmJobTests stores a source, its health alarm and a
 * Level item in the database and starts a SourceConnection against a simulated OPC UA or classic
 * DA server. Once the item's alarm loads it swaps in a RecordingDispatcher, then changes the
 * server value to follow raise, ack, clear, expiry, re-raise, unsubscribe and deletion.
 * AlarmRuleTests drive one alarm through AlarmUnderTest without a server, feeding values directly
 * to check operators, value kinds, bit pick, deadband, delay, ack, ack sync and value
 * substitution.
 */
using System;
using System.Collections;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using TELTATRA.BusinessCore.DataAccess;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.DataCore.EF;
using TELTATRA.Source.Opc.Business.Enumerations;
using TELTATRA.Source.Opc.Business.Interfaces;
using TELTATRA.Source.Opc.Business.Items;
using TELTATRA.Source.Opc.Business.Resources;
using TELTATRA.Source.Opc.Business.Sources;
using TELTATRA.Source.Opc.DataAccess.EF;
using TELTATRA.Source.Opc.DataAccess.EF.Entities;
using TELTATRA.Stubs.OpcServers;
using Xunit;

namespace TELTATRA.Tests.Runtime
{
    /// <summary>
    /// The item alarm job as the runtime runs it: an OPC UA source stored in the database (behind
    /// the licence), loaded by a SourceConnection over the OpcLabs stand-in and a simulated server;
    /// the Dispatcher is a recording stand-in put into each loaded alarm.
    /// </summary>
    [Collection("DataPortal")]
    public class AlarmJobTests
    {
        /// <summary>
        /// Node path of the temperature variable: the UA item id prefixes it with ns=2;s=, the DA
        /// item id uses it as is.
        /// </summary>
        private const string Temperature = "Plant.Line1.Temperature";

        /// <summary>
        /// RunClassConstructor does nothing if the static constructor has already run, so whichever
        /// class starts first sets the folder once.
        /// </summary>
        static AlarmJobTests()
        {
            // One database folder for the test run: the one the database tests set up.
            RuntimeHelpers.RunClassConstructor(typeof(OpcDatabase.OpcDatabaseTests).TypeHandle);
        }

        public AlarmJobTests()
        {
            // Points the data layer at the EF factory, then empties the database so each test
            // starts with no sources or items.
            DalFactoryBase.DalFactoryType = typeof(DalFactory).AssemblyQualifiedName;
            Assert.True(DataLayer<OpcModel>.Purge());
        }

        [Fact]
        public async Task ValueOnTheServerRaisesAckClearsReRaisesSilencesAndInvalidatesTheItemsAlarm()
        {
            // The server starts at 21.5, below the limit of 30, so the first value loads the item
            // without raising it.
            var space = AddressSpace.Parse("{ 'Plant': { 'Line1': { 'Temperature': { 'type': 'double', 'value': 21.5 } } } }");
            // Port 0 lets the server take a free port; server.Port then supplies it for the stored
            // address.
            using (var server = SimulatedOpcServer.StartUa(space, "opc.tcp://127.0.0.1:0/TELTATRA/OpcSimulator"))
            {
                var (sourceId, itemId) = await Store($"opc.tcp://127.0.0.1:{server.Port}/TELTATRA/OpcSimulator");
                var source = (await SourceView.FetchAsync(sourceId)).Result;
                var connection = RuntimeTypes.New("SourceConnection.SourceConnection");
                // Start reports success as a bool; the connection must be stopped and disposed
                // whatever happens after.
                Assert.True(await RuntimeTypes.Call<bool>(connection, "Start", source));
                try
                {
                    // The item loads on its first value; its one enabled alarm gets the recording Dispatcher.
                    var alarms = RuntimeTypes.Get<IDictionary>(connection, "Alarms");
                    // Store enables only the HiLevel detail, so exactly one alarm is expected to
                    // load.
                    await RuntimeTypes.Until(() => alarms.Count == 1);
                    var alarm = alarms.Values.Cast<object>().Single();
                    var dispatcher = new RecordingDispatcher();
                    // Swapped in after loading and before any value crosses the limit, so the
                    // first recorded event is the raise.
                    RuntimeTypes.Set(alarm, "DispatcherProxy", dispatcher);
                    AlarmEvent Current() => RuntimeTypes.Get<AlarmEvent>(alarm, "WorkingAlarmEvent");
                    // Acks through the connection by lifetime id, the way a client request
                    // arrives.
                    Task<GenericResult> Ack(string id) => RuntimeTypes.Call<GenericResult>(connection, "Acknowledge",
                        new AckRequestData { AlarmId = new UniqueAlarmId { AlarmLifetimeId = id }, Actor = "Operator", Comment = "seen" });

                    // 35 exceeds 30: one dispatch, active and unacked, with value "35", the
                    // condition name and Store's active text.
                    space.Set(Temperature, 35.0);
                    await RuntimeTypes.Until(() => dispatcher.Events.Count == 1);
                    var raised = dispatcher.Dispatched.Single();
                    Assert.Equal((true, false, "35", "Hi Level", "Temperature high"),
                        (raised.State.IsActive, raised.State.IsAcked, raised.Vtq.Value, raised.Condition.Name, raised.Condition.Description));
                    Assert.True((await Ack(raised.AlarmLifetimeId)).Succeeded);
                    // A second ack of the same lifetime must fail since it is already acked.
                    Assert.False((await Ack(raised.AlarmLifetimeId)).Succeeded);

                    // 20 clears it; by then four events: raise, ack, clear and an expiry, since
                    // the alarm is both inactive and acked.
                    space.Set(Temperature, 20.0);
                    await RuntimeTypes.Until(() => dispatcher.Events.Count == 4);
                    // 36 raises again, the fifth event, under a new lifetime id.
                    space.Set(Temperature, 36.0);
                    await RuntimeTypes.Until(() => dispatcher.Events.Count == 5);
                    Assert.Equal(new[] { "dispatch", "dispatch", "dispatch", "expire", "dispatch" }, dispatcher.Kinds);
                    // Dispatched states in order: raised (true, false), acked (true, true),
                    // cleared (false, true), re-raised (true, false).
                    Assert.Equal(new[] { (true, false), (true, true), (false, true), (true, false) },
                        dispatcher.Dispatched.Select(e => (e.State.IsActive, e.State.IsAcked)));
                    var again = dispatcher.Dispatched.Last().AlarmLifetimeId;
                    Assert.NotEqual(raised.AlarmLifetimeId, again);

                    // Unsubscribed, the alarm follows the value but sends nothing; deleting the item invalidates it.
                    RuntimeTypes.Invoke(connection, "Unsubscribe", again);
                    space.Set(Temperature, 19.0);
                    // Waits on the working event rather than the recorder, since no event should
                    // arrive; the count must stay at five.
                    await RuntimeTypes.Until(() => !Current().State.IsActive);
                    Assert.Equal(5, dispatcher.Events.Count);
                    // Takes the stored item's id from Store; the last event must invalidate the
                    // current lifetime.
                    await (Task)RuntimeTypes.Invoke(connection, "InformItemDeleted", itemId);
                    Assert.Equal(("invalidate", again), (dispatcher.Events.Last().Kind, dispatcher.Events.Last().LifetimeId));
                }
                finally
                {
                    // Runs even after a failed assertion, and the connection is stopped and
                    // disposed before the using block disposes the server.
                    await (Task)RuntimeTypes.Invoke(connection, "Stop");
                    ((IDisposable)connection).Dispose();
                }
            }
        }

        [Fact]
        public async Task ValueOnAClassicDaServerRaisesTheItemsAlarm()
        {
            var space = AddressSpace.Parse("{ 'Plant': { 'Line1': { 'Temperature': { 'type': 'double', 'value': 21.5 } } } }");
            using (var server = SimulatedOpcServer.StartDa(space, "127.0.0.1", 0, "TELTATRA.OpcSimulator.1"))
            {
                // The ProgID goes in as server address and host:port as machine, which marks the
                // source as not UA and drops the ns=2;s= prefix from the item id.
                var (sourceId, _) = await Store("TELTATRA.OpcSimulator.1", $"127.0.0.1:{server.Port}");
                var connection = RuntimeTypes.New("SourceConnection.SourceConnection");
                Assert.True(await RuntimeTypes.Call<bool>(connection, "Start", (await SourceView.FetchAsync(sourceId)).Result));
                try
                {
                    var alarms = RuntimeTypes.Get<IDictionary>(connection, "Alarms");
                    await RuntimeTypes.Until(() => alarms.Count == 1);
                    var dispatcher = new RecordingDispatcher();
                    RuntimeTypes.Set(alarms.Values.Cast<object>().Single(), "DispatcherProxy", dispatcher);

                    space.Set(Temperature, 35.0);
                    await RuntimeTypes.Until(() => dispatcher.Events.Count == 1);
                    // Over DA the raise must be active and carry the value "35".
                    Assert.Equal((true, "35"), (dispatcher.Dispatched.Single().State.IsActive, dispatcher.Dispatched.Single().Vtq.Value));
                }
                finally
                {
                    await (Task)RuntimeTypes.Invoke(connection, "Stop");
                    ((IDisposable)connection).Dispose();
                }
            }
        }

        /// <summary>
        /// A source with a Level item (Hi: above 30) and a disabled health alarm: an OPC UA endpoint, or a DA ProgID on a
        /// machine. The source is put into the database behind the licence; the item and its six alarm details are saved
        /// through the business objects as the screens save them, their ack-sync values left unset.
        /// </summary>
        private static async Task<(Guid, Guid)> Store(string serverAddress, string daMachine = null)
        {
            // One timestamp serves the created and modified dates of both rows.
            var now = DateTime.Now;
            // IsUAServer follows from whether a DA machine was given; Machine is empty for UA.
            var source = new SourceEntity
            {
                Id = Guid.NewGuid(), Name = "UA", Description = "", ServerAddress = serverAddress, Username = "", Password = "", FileName = "",
                EndpointSelectionPolicy = EndpointSelectionPolicyTypes.ConnectUsingUrlOnly, Machine = daMachine ?? "", IsUAServer = daMachine == null, IsLocalServer = true,
                HeartbeatItemName = "", WriteInterval = 1, CreatedDate = now, LastModifiedDate = now, Version = 1
            };
            // The source and its health alarm are written through the EF context directly, while
            // the item goes through the business objects below so their save rules apply.
            using (var context = new OpcModel())
            {
                context.SourceEntities.Add(source);
                context.HealthAlarmEntities.Add(new HealthAlarmEntity { Id = Guid.NewGuid(), Description = "UA server unreachable", NotificationPolicyId = Guid.NewGuid(), ParentId = source.Id, Severity = 900, CreatedDate = now, LastModifiedDate = now, Version = 1 });
                context.SaveChanges();
            }

            var item = (await ItemEdit.CreateAsync()).Result;
            (item.Name, item.ItemId, item.Type, item.NotificationPolicyId, item.Description, item.Units) =
                ("Temperature", (daMachine == null ? "ns=2;s=" : "") + Temperature, AlarmType.Level, Guid.NewGuid(), "Line 1 temperature", "C");
            // Existing details are loaded before the six new ones are added.
            await item.LoadAlarmDetails();
            // One detail per type; only HiLevel is enabled, with limit 30, and the rest get limit
            // 1.
            foreach (var type in new[] { AlarmDetailsType.Boolean, AlarmDetailsType.ValueMatch, AlarmDetailsType.HiHiLevel, AlarmDetailsType.HiLevel, AlarmDetailsType.LoLevel, AlarmDetailsType.LoLoLevel })
            {
                var detail = item.AlarmDetails.AddNew();
                (detail.Type, detail.EnableAlarm, detail.AlarmConditionValue, detail.Operator, detail.ActiveDescription, detail.InactiveDescription, detail.Severity) =
                    (type, type == AlarmDetailsType.HiLevel, type == AlarmDetailsType.HiLevel ? "30" : "1", ComparisionOperator.GreaterThan, "Temperature high", "Normal", 700);
            }

            ((IManagedValues)item).LoadValue("ParentId", source.Id);
            // Save must succeed, with its error shown otherwise; the saved item's id is returned
            // for the deletion step.
            var saved = await item.SaveAsync();
            Assert.True(saved.Succeeded, saved.Error);
            return (source.Id, saved.Result.Id);
        }
    }

    /// <summary>
    /// The rules of one item alarm (TELTATRA.Source.Opc.Runtime.Alarms.Alarm) as the OPC client
    /// feeds it: conditions, deadband, bit pick, alarm delay, ack, ack sync and value substitution.
    /// </summary>
    public class AlarmRuleTests
    {
        /// <summary>
        /// Builds a Level alarm with the given operator and limit; configure runs before the alarm
        /// is built, so deadband, delay and similar options take effect.
        /// </summary>
        private static AlarmUnderTest Level(ComparisionOperator op, string limit = "30", Action<Item> configure = null)
        {
            var item = new Item(AlarmType.Level, new Detail { Operator = op, AlarmConditionValue = limit });
            configure?.Invoke(item);
            return new AlarmUnderTest(item);
        }

        /// <summary>
        /// Each name is a ComparisionOperator member, and paired names must act alike. With limit
        /// 30, values 31, 30, 29 make e.g. GreaterOrEqual active for 31 and 30 only.
        /// </summary>
        [Theory]
        [InlineData("GreaterThan", "31 30 29", "1 0 0")]
        [InlineData("Greater", "31 30 29", "1 0 0")]
        [InlineData("GreaterOrEqual", "31 30 29", "1 1 0")]
        [InlineData("GreaterEquals", "31 30 29", "1 1 0")]
        [InlineData("LessThan", "31 30 29", "0 0 1")]
        [InlineData("Less", "31 30 29", "0 0 1")]
        [InlineData("LessOrEqual", "31 30 29", "0 1 1")]
        [InlineData("LessEquals", "31 30 29", "0 1 1")]
        [InlineData("Equals", "31 30 29", "0 1 0")]
        [InlineData("Equal", "31 30 29", "0 1 0")]
        [InlineData("DoesntEqual", "31 30 29", "1 0 1")]
        [InlineData("NotEqualsDeprecate", "31 30 29", "1 0 1")]
        public async Task LevelConditionFollowsItsOperatorUnderEitherName(string name, string values, string expected)
        {
            var op = (ComparisionOperator)Enum.Parse(typeof(ComparisionOperator), name);
            foreach (var (value, active) in values.Split(' ').Zip(expected.Split(' '), (v, a) => (double.Parse(v), a == "1")))
            {
                // A fresh alarm per value, so no earlier state or deadband affects the next.
                using (var alarm = Level(op))
                {
                    await alarm.Receive(value);
                    Assert.Equal(active, alarm.IsActive);
                }
            }
        }

        /// <summary>
        /// The limit is a string read as decimal, hex (0x1F against 31), double, text, or "1"
        /// against true. Equals with 2.5 must match 2.504, so doubles compare within a tolerance of
        /// at least 0.004.
        /// </summary>
        [Theory]
        [InlineData(ComparisionOperator.GreaterThan, "5", 6, true)]
        [InlineData(ComparisionOperator.GreaterThan, "5", 5, false)]
        [InlineData(ComparisionOperator.GreaterOrEqual, "5", 5, true)]
        [InlineData(ComparisionOperator.GreaterOrEqual, "5", 4, false)]
        [InlineData(ComparisionOperator.LessThan, "5", 5, false)]
        [InlineData(ComparisionOperator.LessOrEqual, "5", 5, true)]
        [InlineData(ComparisionOperator.Equals, "0x1F", 31, true)]
        [InlineData(ComparisionOperator.NotEqual, "0x1F", 31, false)]
        [InlineData(ComparisionOperator.Equals, "2.5", 2.504, true)]
        [InlineData(ComparisionOperator.GreaterThan, "2.5", 2.6, true)]
        [InlineData(ComparisionOperator.Equals, "Idle", "Idle", true)]
        [InlineData(ComparisionOperator.DoesntEqual, "Idle", "Running", true)]
        [InlineData(ComparisionOperator.Equals, "1", true, true)]
        public async Task ValueMatchConditionComparesIntegersHexDoublesStringsAndBooleans(ComparisionOperator op, string limit, object value, bool active)
        {
            using (var alarm = new AlarmUnderTest(new Item(AlarmType.BooleanOff, new Detail { Type = AlarmDetailsType.OffHoldState, Operator = op, AlarmConditionValue = limit })))
            {
                await alarm.Receive(value);
                Assert.Equal(active, alarm.IsActive);
            }
        }

        /// <summary>
        /// A bool reads as 1 or 0: BooleanOn with limit 0 against false is active, and integer 1
        /// matches limit 1 like true does.
        /// </summary>
        [Theory]
        [InlineData(AlarmType.Boolean, "1", true, true)]
        [InlineData(AlarmType.BooleanOn, "1", false, false)]
        [InlineData(AlarmType.BooleanOn, "0", false, true)]
        [InlineData(AlarmType.Boolean, "1", 1, true)]
        public async Task BooleanConditionReadsABoolAsOneOrZero(AlarmType type, string limit, object value, bool active)
        {
            using (var alarm = new AlarmUnderTest(new Item(type, new Detail { Type = AlarmDetailsType.OnHoldState, Operator = ComparisionOperator.Equals, AlarmConditionValue = limit })))
            {
                await alarm.Receive(value);
                Assert.Equal(active, alarm.IsActive);
            }
        }

        /// <summary>
        /// Full interpretation takes the bit at the index: 4 is binary 100, so bit 2 is set; 3 is
        /// 011, so it is clear; "5" is parsed and has bit 0 set. Under reverse interpretation
        /// int.MinValue, with only the top bit set, is active at index 0 while 1 is not, so index 0
        /// counts from the top.
        /// </summary>
        [Theory]
        [InlineData(BitPickOption.BitPickWithFullBitIntepretation, 2, 4, true)]
        [InlineData(BitPickOption.BitPickWithFullBitIntepretation, 2, 3, false)]
        [InlineData(BitPickOption.BitPickWithFullBitIntepretation, 0, "5", true)]
        [InlineData(BitPickOption.BitPickWithReverseBitIntepretation, 0, int.MinValue, true)]
        [InlineData(BitPickOption.BitPickWithReverseBitIntepretation, 0, 1, false)]
        public async Task BitPickTakesOneBitOfTheValue(BitPickOption option, int index, object value, bool active)
        {
            var item = new Item(AlarmType.Boolean, new Detail { Type = AlarmDetailsType.Boolean, Operator = ComparisionOperator.Equals, AlarmConditionValue = "1" })
            {
                BitPick = option,
                BitIndex = index
            };
            using (var alarm = new AlarmUnderTest(item))
            {
                await alarm.Receive(value);
                Assert.Equal(active, alarm.IsActive);
            }
        }

        /// <summary>
        /// Absolute 5 above 30: 31 raises, 27 holds (above 25), 24 clears. Percentage 10 of 30 is
        /// 3: 28 holds, 26 clears. For LessThan the band lies above: 34 holds under 35, 36 clears.
        /// Band 0 clears as soon as 30 no longer exceeds 30.
        /// </summary>
        [Theory]
        [InlineData(ComparisionOperator.GreaterThan, DeadbandOption.Absolute, 5, "31 27 24", "1 1 0")]
        [InlineData(ComparisionOperator.GreaterThan, DeadbandOption.Percentage, 10, "31 28 26", "1 1 0")]
        [InlineData(ComparisionOperator.LessThan, DeadbandOption.Absolute, 5, "29 34 36", "1 1 0")]
        [InlineData(ComparisionOperator.GreaterThan, DeadbandOption.Absolute, 0, "31 30", "1 0")]
        public async Task DeadbandHoldsAnActiveAlarmUntilTheValueIsBackPastTheBand(ComparisionOperator op, DeadbandOption option, double band, string values, string expected)
        {
            using (var alarm = Level(op, configure: i => (i.DeadbandOption, i.DeadbandValue) = (option, band)))
            {
                foreach (var (value, active) in values.Split(' ').Zip(expected.Split(' '), (v, a) => (double.Parse(v), a == "1")))
                {
                    await alarm.Receive(value);
                    Assert.Equal(active, alarm.IsActive);
                }
            }
        }

        [Fact]
        public async Task AlarmDelayDispatchesOnlyAConditionThatLastsThroughIt()
        {
            // Alarm delay of 1.5 s on a Level alarm above 30.
            using (var alarm = Level(ComparisionOperator.GreaterThan, configure: i => i.AlarmDelay = TimeSpan.FromMilliseconds(1500)))
            {
                // Runs on another task because Receive only returns once the delay has passed.
                var raised = Task.Run(() => alarm.Receive(31.0));
                await Task.Delay(300);
                Assert.False(await alarm.Receive(20.0)); // during the delay: only noted
                // The first Receive also reports false, since its condition did not last through
                // the delay, and nothing was dispatched.
                Assert.False(await raised);
                Assert.Empty(alarm.Dispatcher.Events);

                // A raise held through the delay returns true only after about 1500 ms; 1400
                // leaves room for timer slack.
                var start = DateTime.Now;
                Assert.True(await Task.Run(() => alarm.Receive(32.0)));
                Assert.True(DateTime.Now - start >= TimeSpan.FromMilliseconds(1400));
                Assert.True(alarm.Dispatcher.Dispatched.Single().State.IsActive);
            }
        }

        [Fact]
        public async Task AlarmIsRaisedAckedClearedExpiredAndRaisedAgainUnderANewLifetime()
        {
            using (var alarm = Level(ComparisionOperator.GreaterThan))
            {
                await alarm.Receive(35.0);
                var first = alarm.Event.AlarmLifetimeId;
                Assert.True((await alarm.Ack("Operator")).Succeeded);
                var again = await alarm.Ack("Other");
                // A second ack by another actor fails with the already-acked message naming the
                // first actor.
                Assert.Equal((false, string.Format(OpcStringResources.Message_AlarmIsAlreadyAckedBy, "Operator")), (again.Succeeded, again.Error));
                await alarm.Receive(20.0);
                await alarm.Receive(36.0);

                var events = alarm.Dispatcher.Events.ToList();
                Assert.Equal(new[] { "dispatch", "dispatch", "dispatch", "expire", "dispatch" }, events.Select(e => e.Kind));
                Assert.Equal(new[] { (true, false), (true, true), (false, true), (true, false) },
                    alarm.Dispatcher.Dispatched.Select(e => (e.State.IsActive, e.State.IsAcked)));
                // The ack dispatch carries the acking actor; the raise and clear carry the
                // detail's active and inactive texts.
                Assert.Equal(("Operator", "High", "Normal"), (events[1].Event.Actor, events[0].Event.Condition.Description, events[2].Event.Condition.Description));
                // The first four events share the first lifetime; the re-raise gets a new one.
                Assert.All(events.Take(4), e => Assert.Equal(first, e.LifetimeId));
                Assert.NotEqual(first, events[4].LifetimeId);
            }
        }

        [Theory]
        [InlineData("0", false)]
        [InlineData("1", true)]
        public async Task AckSyncReadItemAcksTheAlarmAtActivationOrOnItsLaterValue(string readAtActivation, bool ackedAtActivation)
        {
            // Read and write item are one, so an ack write shows up on read-back.
            var item = new Item(AlarmType.Level, new Detail { EnableAckSync = true, AckSyncReadItemId = "Plant.Acked", AckSyncWriteItemId = "Plant.Acked" });
            using (var alarm = new AlarmUnderTest(item))
            {
                // The read item's value at activation: true means the plant has already acked.
                alarm.Plant.Values["Plant.Acked"] = readAtActivation == "1";
                await alarm.Receive(31.0);
                Assert.Equal((true, ackedAtActivation), (alarm.IsActive, alarm.Dispatcher.Dispatched.Single().State.IsAcked));
                // The read item is subscribed only when the alarm still has to wait for an ack.
                Assert.Equal(!ackedAtActivation, alarm.Plant.Subscribed.Contains("Plant.Acked"));

                // A later true on the read item acks with actor OPC SCADA; if already acked, no
                // new dispatch follows and the count stays one.
                await alarm.Receive(true, "Plant.Acked");
                var last = alarm.Dispatcher.Dispatched.Last();
                Assert.Equal((true, "OPC SCADA"), (last.State.IsAcked, last.Actor));
                Assert.Equal(ackedAtActivation ? 1 : 2, alarm.Dispatcher.Dispatched.Count);
            }
        }

        /// <summary>
        /// Cases: the same item accepted by the plant (ack succeeds), the same item refused (it
        /// stays false, ack fails), and a separate write item that the read item never reflects
        /// (written, yet the ack fails).
        /// </summary>
        [Theory]
        [InlineData("Plant.Acked", false, true)]
        [InlineData("Plant.Acked", true, false)]
        [InlineData("Plant.AckWrite", false, false)]
        public async Task AckWritesTheWriteItemAndTakesEffectOnlyWhenThePlantShowsIt(string writeItem, bool plantRefuses, bool acked)
        {
            var item = new Item(AlarmType.Level, new Detail { EnableAckSync = true, AckSyncReadItemId = "Plant.Acked", AckSyncWriteItemId = writeItem });
            using (var alarm = new AlarmUnderTest(item))
            {
                alarm.Plant.Values["Plant.Acked"] = false;
                alarm.Plant.Values["Plant.AckWrite"] = false;
                if (plantRefuses)
                    alarm.Plant.Refusing.Add(writeItem);
                await alarm.Receive(31.0);

                var result = await alarm.Ack();
                // A failed ack carries the try-again message; a successful one has no error.
                Assert.Equal((acked, acked ? null : OpcStringResources.Message_ErrorAckAlarmTryAgain), (result.Succeeded, result.Error));
                Assert.Equal(acked, alarm.Event.State.IsAcked);
                // The write item holds "1", the detail's written ack value, unless the plant
                // refused it and it kept false.
                Assert.Equal(plantRefuses ? false : (object)"1", alarm.Plant.Values[writeItem]);
            }
        }

        [Fact]
        public async Task ValueSubstitutionDispatchesTheSubstituteItemsValue()
        {
            var item = new Item(AlarmType.Level, new Detail { EnableValueSubstitution = true, ValueSubstitutionItemId = "Plant.Text" });
            using (var alarm = new AlarmUnderTest(item))
            {
                // The dispatched event takes the substitute item's text, while the working event
                // keeps the real value 31.
                alarm.Plant.Values["Plant.Text"] = "Overheated";
                await alarm.Receive(31.0);
                Assert.Equal(("Overheated", "31"), (alarm.Dispatcher.Dispatched.Single().Vtq.Value, alarm.Event.Vtq.Value));
            }
        }
    }
}
