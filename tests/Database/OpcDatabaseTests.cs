/*
 * Drives the OPC module's real data path, from business object through data portal, DalFactory and
 * EF DAL to OpcModel, on one SQLite file in a per-run temporary folder that the static constructor
 * makes the AppDomain's DataDirectory. The constructor selects the OPC DalFactory and purges every
 * table, so each test starts empty. Tests put sources straight into OpcModel with StoredSource,
 * because the licence refuses SourceEditDal's insert, and save items, watchdogs and health alarms
 * through Saved, which loads ParentId the way a DAL does. Counts reads the eight tables in a fixed
 * order that the assertions compare against.
 */
using System;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TELTATRA.BusinessCore.Business;
using TELTATRA.BusinessCore.DataAccess;
using TELTATRA.BusinessCore.SearchCriteria;
using TELTATRA.DataCore.EF;
using TELTATRA.Source.Opc.AppServer.Services;
using TELTATRA.Source.Opc.Business;
using TELTATRA.Source.Opc.Business.Enumerations;
using TELTATRA.Source.Opc.Business.Items;
using TELTATRA.Source.Opc.Business.Sources;
using TELTATRA.Source.Opc.DataAccess.EF;
using TELTATRA.Source.Opc.DataAccess.EF.Entities;
using TELTATRA.Source.Opc.DataAccess.EF.ItemToLabel;
using TELTATRA.Source.Opc.DataAccess.EF.Migrations;
using TELTATRA.Source.Opc.DataAccess.EF.Source;
using Xunit;

// Not TELTATRA.Tests.Database: that namespace would hide EF's Database class from the other test namespaces.
namespace TELTATRA.Tests.OpcDatabase
{
    /// <summary>
    /// The OPC database as the program reaches it (business object, data portal, DalFactory, DAL,
    /// OpcModel) on one SQLite file per test run, created and migrated on the first use of OpcModel
    /// by the initializer that the test assembly's config registers. Each test starts without data.
    /// </summary>
    [Collection("DataPortal")]
    public class OpcDatabaseTests
    {
        /// <summary>
        /// Unique per run, so no earlier file or migration history is reused.
        /// </summary>
        private static readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "opc-" + Guid.NewGuid().ToString("N"))).FullName;

        static OpcDatabaseTests()
        {
            // Set in the static constructor, before any OpcModel is built, so |DataDirectory| in
            // the connection string resolves to this folder.
            AppDomain.CurrentDomain.SetData("DataDirectory", Folder);
        }

        public OpcDatabaseTests()
        {
            DalFactoryBase.DalFactoryType = typeof(DalFactory).AssemblyQualifiedName;
            // Purge must succeed, or the test stops here instead of running on rows left by an
            // earlier test.
            Assert.True(DataLayer<OpcModel>.Purge());
        }

        [Fact]
        public void FreshFileIsMigratedToEveryTableAndColumnOfTheEntities()
        {
            // The file is named after the module's system and peer group followed by "OPC", in the
            // DataDirectory folder.
            Assert.True(File.Exists(Path.Combine(Folder, $"{ModuleInfo.System}.{ModuleInfo.PeerGroup}.OPC.db")));
            using (var context = new OpcModel())
            {
                var migrations = context.Database.SqlQuery<string>("SELECT MigrationId FROM __MigrationHistory ORDER BY MigrationId").ToList();
                // Take(2) pins the first two migrations in order and allows later ones.
                Assert.Equal(new[] { "202202082310211_Initial", "202209081958192_AddValueMatchAlarm" }, migrations.Take(2));
                // For every DbSet property, the table named after the property must have exactly
                // the entity type's property names as columns. An entity property with no column
                // therefore fails here.
                foreach (var set in typeof(OpcModel).GetProperties().Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(DbSet<>)))
                {
                    var columns = context.Database.SqlQuery<string>($"SELECT name FROM pragma_table_info('{set.Name}')").OrderBy(c => c);
                    Assert.Equal(set.PropertyType.GetGenericArguments()[0].GetProperties().Select(p => p.Name).OrderBy(c => c), columns);
                }
            }
        }

        [Fact]
        public async Task SourceWithItsChildrenIsStoredFetchedUpdatedAndDeletedWholeBehindTheLicence()
        {
            // The insert through SourceEdit is refused with this message, and SourceEntityCount
            // shows that no row was written.
            const string refusal = "The licence does not cover this number of nodes.";
            var refused = (await SourceEdit.CreateAsync()).Result;
            refused.ServerAddress = "opc.tcp://127.0.0.1:4840";
            var insert = await refused.SaveAsync();
            Assert.Equal((false, refusal, 0), (insert.Succeeded, insert.Error, SourceEditDal.SourceEntityCount));

            var sourceId = StoredSource("Plant");
            var item = await SavedItem(sourceId, "Level", AlarmType.Analog, (AlarmDetailsType.HiLevel, true), (AlarmDetailsType.LoLevel, false));
            var watchdog = (await WatchdogEdit.CreateAsync()).Result;
            (watchdog.Name, watchdog.ItemId, watchdog.Timeout) = ("Status", "Plant.Heartbeat", 5);
            await Saved(watchdog, sourceId);
            var healthAlarm = (await HealthAlarmEdit.CreateAsync()).Result;
            (healthAlarm.Description, healthAlarm.Severity, healthAlarm.IsEnabled) = ("Disconnected", 700, true);
            await Saved(healthAlarm, sourceId);

            // Labels are added to fetched objects, whose updates store them.
            var label = Guid.NewGuid();
            // The unknown Guid returns nothing, so Single also checks that only the item came
            // back.
            var items = (await ItemEditCollection.SearchAsync(new[] { item.Id, Guid.NewGuid() })).Result;
            items.Single().Name = "Tank level";
            // A label added to a fetched item is stored when the collection is saved, as is the
            // renamed Name.
            items.Single().LabelsAssociation.AddNew().LabelId = label;
            Assert.True((await items.SaveAsync()).Succeeded);
            var watchdogs = (await WatchdogEditCollection.SearchAsync(new SearchCriteria<WatchdogEdit>(new SearchCriterion(WatchdogEdit.NameProperty, "Status", "=")))).Result;
            watchdogs.Single().Timeout = 10;
            watchdogs.Single().LabelsAssociation.AddNew().LabelId = label;
            Assert.True((await watchdogs.SaveAsync()).Succeeded);
            healthAlarm = (await HealthAlarmEdit.FetchAsync(healthAlarm.Id)).Result;
            healthAlarm.Labels.AddNew().LabelId = label;
            Assert.True((await healthAlarm.SaveAsync()).Succeeded);

            // The view brings back the source with its watchdog, its health alarm and their
            // labels, as stored by the updates above.
            var view = (await SourceView.FetchAsync(sourceId)).Result;
            var storedWatchdog = Assert.Single(view.WatchdogCollection);
            var storedHealthAlarm = Assert.Single(view.HealthAlarmCollection);
            Assert.Equal(("Plant", "Status", 10, label), (view.Name, storedWatchdog.Name, storedWatchdog.Timeout, storedWatchdog.Labels.Single()));
            Assert.Equal(("Disconnected", 700, label), (storedHealthAlarm.Description, storedHealthAlarm.Severity, storedHealthAlarm.LabelIds.Single()));
            item = (await ItemEditCollection.SearchAsync(new[] { item.Id })).Result.Single();
            await item.LoadAlarmDetails();
            // The item is at Version 2 after one update, and it keeps the 2.5 s AlarmDelay that
            // SavedItem gives every item.
            Assert.Equal(("Tank level", TimeSpan.FromSeconds(2.5), 2, label), (item.Name, item.AlarmDelay, item.Version, item.LabelIds.Single()));
            Assert.Equal((true, false), (item.HiAlarmEdit.EnableAlarm, item.LoAlarmEdit.EnableAlarm));
            // In Counts order: 1 source, 1 item, 2 alarm details, 1 item label, 1 watchdog, 1
            // watchdog label, 1 health alarm and 1 health-alarm label.
            Assert.Equal(new[] { 1, 1, 2, 1, 1, 1, 1, 1 }, Counts());

            var source = (await SourceEdit.FetchAsync(sourceId)).Result;
            source.Name = "Renamed";
            // Updates of an existing source are refused with the same licence message.
            Assert.Equal(refusal, (await source.SaveAsync()).Error);
            // Deleting is allowed, and it removes the whole tree: all eight counts drop to zero.
            source.Delete();
            Assert.True((await source.SaveAsync()).Succeeded);
            Assert.Equal(new int[8], Counts());
        }

        [Fact]
        public async Task AddValueMatchAlarmGivesEachItemWithAlarmDetailsOneEnabledValueMatchNotZero()
        {
            var sourceId = StoredSource("Plant");
            var level = await SavedItem(sourceId, "Level", AlarmType.Analog, (AlarmDetailsType.HiLevel, true));
            var matched = await SavedItem(sourceId, "Matched", AlarmType.ValueMatch, (AlarmDetailsType.Value_Match, false));
            var bare = await SavedItem(sourceId, "Bare", AlarmType.Analog);

            // Up is run directly against the rows stored above.
            new AddValueMatchAlarm().Up();

            foreach (var item in new[] { level, matched, bare })
            {
                await item.LoadAlarmDetails();
            }

            var added = level.AlarmDetails.Single(d => d.Type == AlarmDetailsType.Value_Match);
            // The item with an analog detail gains an enabled Value_Match detail with NotEqual,
            // "0" and severity 500. The item that already had one keeps it disabled, and the item
            // without details gets none.
            Assert.Equal((2, true, ComparisionOperator.NotEqual, "0", 500), (level.AlarmDetails.Count, added.EnableAlarm, added.Operator, added.AlarmConditionValue, added.Severity));
            Assert.False(matched.AlarmDetails.Single().EnableAlarm);
            Assert.Empty(bare.AlarmDetails);
        }

        [Fact]
        public async Task ItemAlarmLightViewsAreTheItemsChangedAfterATimeWithTheEnabledAlarmsOfTheirType()
        {
            var sourceId = StoredSource("Plant");
            await SavedItem(sourceId, "Old", AlarmType.Analog, (AlarmDetailsType.HiLevel, true));
            // Taken between saves, so "Old" is older than since, while the items saved below are
            // newer.
            var since = DateTime.Now;
            await SavedItem(sourceId, "Level", AlarmType.Analog, (AlarmDetailsType.HiHiLevel, true), (AlarmDetailsType.HiLevel, true), (AlarmDetailsType.LoLevel, false), (AlarmDetailsType.OnHoldState, true));
            await SavedItem(sourceId, "On", AlarmType.BooleanOn, (AlarmDetailsType.OnHoldState, true), (AlarmDetailsType.OffHoldState, true));
            await SavedItem(sourceId, "Off", AlarmType.BooleanOff, (AlarmDetailsType.OnHoldState, true), (AlarmDetailsType.OffHoldState, true));
            await SavedItem(sourceId, "OnDisabled", AlarmType.BooleanOn, (AlarmDetailsType.OnHoldState, false));
            await SavedItem(sourceId, "OffDisabled", AlarmType.BooleanOff, (AlarmDetailsType.OffHoldState, false));
            await SavedItem(StoredSource("Other"), "Elsewhere", AlarmType.Analog, (AlarmDetailsType.HiLevel, true));

            // Maps each returned item name to its alarm types, sorted so the comparisons do not
            // depend on order.
            var views = (await ItemAlarmLightViewCollection.SearchAsync(sourceId, since)).Result.ToDictionary(v => v.Name, v => v.Alarms.Select(a => a.Type).OrderBy(t => t).ToArray());
            // Excluded: "Old", which changed before since; the two items whose only detail is
            // disabled; and the item of the other source.
            Assert.Equal(new[] { "Level", "Off", "On" }, views.Keys.OrderBy(n => n));
            // Level keeps only its enabled analog levels: LoLevel is disabled, and OnHoldState is
            // not one of an analog item's types.
            Assert.Equal(new[] { AlarmDetailsType.HiHiLevel, AlarmDetailsType.HiLevel }, views["Level"]);
            // Each Boolean item keeps only the hold state that matches its type, although both are
            // enabled.
            Assert.Equal(new[] { AlarmDetailsType.OnHoldState }, views["On"]);
            Assert.Equal(new[] { AlarmDetailsType.OffHoldState }, views["Off"]);
        }

        [Fact]
        public async Task ItemLabelsOfASourceAreTheStoredOnesOnEachLoad()
        {
            var sourceId = StoredSource("Plant");
            var itemId = (await SavedItem(sourceId, "Level", AlarmType.Analog)).Id;
            var dal = new ItemToLabelEditCollectionDal();
            using (var context = new OpcModel())
            {
                // Three loads in a row: one label, then a different label, then none. Each load
                // must show what is stored at that moment, not what an earlier load returned.
                foreach (var labels in new[] { new[] { Guid.NewGuid() }, new[] { Guid.NewGuid() }, new Guid[0] })
                {
                    // Rows are replaced straight through the context, bypassing the business
                    // objects.
                    context.ItemToLabelEntities.RemoveRange(context.ItemToLabelEntities);
                    context.ItemToLabelEntities.AddRange(labels.Select(label => new ItemToLabelEntity { Id = Guid.NewGuid(), ItemId = itemId, LabelId = label, CreatedDate = DateTime.Now, LastModifiedDate = DateTime.Now, Version = 1 }));
                    context.SaveChanges();
                    Assert.True(dal.LoadSourceItemLabels(sourceId).Succeeded);
                    Assert.Equal(labels, dal.GetItemLabels(itemId).Cast<ItemToLabelEntity>().Select(l => l.LabelId));
                }
            }
        }

        [Fact]
        public async Task DataLayerProxyPurgesTheModulesDataOnlyOnClear()
        {
            await SavedItem(StoredSource("Plant"), "Level", AlarmType.Analog, (AlarmDetailsType.HiLevel, true));
            var proxy = new DataLayerProxy();

            // SoftClear only marks for purge. UndoClear takes the mark back, and the source, item
            // and alarm detail remain.
            Assert.True(proxy.SoftClear());
            Assert.True(DataLayer<OpcModel>.IsMarkedForPurge);
            proxy.UndoClear();
            Assert.False(DataLayer<OpcModel>.IsMarkedForPurge);
            Assert.Equal(new[] { 1, 1, 1, 0, 0, 0, 0, 0 }, Counts());

            Assert.True(proxy.SoftClear());
            // Clear after a SoftClear purges every table and clears the mark.
            Assert.True(proxy.Clear());
            Assert.False(DataLayer<OpcModel>.IsMarkedForPurge);
            Assert.Equal(new int[8], Counts());
        }

        [Fact]
        public async Task SourceInfoCountsTheStoredSourcesAndAFailedFetchAsZero()
        {
            var service = new SourceInfoProviderService();
            StoredSource("A");
            Assert.Equal((true, 1), await Answer(service));
            StoredSource("B");
            StoredSource("C");
            Assert.Equal((true, 3), await Answer(service));

            // With a factory type that cannot be loaded, the fetch fails and the service answers
            // failure with a count of 0.
            DalFactoryBase.DalFactoryType = "Nowhere.DalFactory, Nowhere";
            Assert.Equal((false, 0), await Answer(service));
        }

        private static async Task<(bool, int)> Answer(SourceInfoProviderService service)
        {
            var answer = await service.GetSourceInfo();
            return (answer.Succeeded, answer.Result);
        }

        /// <summary>
        /// A source put into the database directly: the licence refuses SourceEditDal's insert.
        /// </summary>
        private static Guid StoredSource(string name)
        {
            // Every field, including the dates and Version 1, is set by hand, since no DAL fills
            // them on this path.
            var source = new SourceEntity { Id = Guid.NewGuid(), Name = name, ServerAddress = "opc.tcp://127.0.0.1:4840", WriteInterval = 1, CreatedDate = DateTime.Now, LastModifiedDate = DateTime.Now, Version = 1 };
            using (var context = new OpcModel())
            {
                context.SourceEntities.Add(source);
                context.SaveChanges();
            }

            return source.Id;
        }

        /// <summary>
        /// A new item of the source with its alarm details (type, enabled), stored as one object.
        /// </summary>
        private static async Task<ItemEdit> SavedItem(Guid sourceId, string name, AlarmType type, params (AlarmDetailsType Type, bool Enabled)[] details)
        {
            var item = (await ItemEdit.CreateAsync()).Result;
            (item.Name, item.ItemId, item.Type, item.AlarmDelay) = (name, "Plant." + name, type, TimeSpan.FromSeconds(2.5));
            // The details below are added to the collection this call loads.
            await item.LoadAlarmDetails();
            foreach (var detail in details)
            {
                // Every detail gets the condition value "1"; only its type and enabled flag vary.
                var alarm = item.AlarmDetails.AddNew();
                (alarm.Type, alarm.EnableAlarm, alarm.AlarmConditionValue) = (detail.Type, detail.Enabled, "1");
            }

            return await Saved(item, sourceId);
        }

        /// <summary>
        /// Stores a new object of a source; its ParentId has no setter and is loaded as a DAL loads it.
        /// </summary>
        private static async Task<T> Saved<T>(T obj, Guid sourceId) where T : Win911BusinessBase<T>
        {
            ((IManagedValues)obj).LoadValue("ParentId", sourceId);
            var saved = await obj.SaveAsync();
            // Passing the error as the message makes a failed save report why it failed.
            Assert.True(saved.Succeeded, saved.Error);
            return saved.Result;
        }

        /// <summary>
        /// The stored records: sources, items, alarm details, item labels, watchdogs, watchdog labels, health alarms, health-alarm labels.
        /// </summary>
        private static int[] Counts()
        {
            // A new context for each call, so the counts come from the file and not from tracked
            // entities.
            using (var c = new OpcModel())
            {
                return new[]
                {
                    c.SourceEntities.Count(), c.ItemEntities.Count(), c.AlarmDetailsEntities.Count(), c.ItemToLabelEntities.Count(),
                    c.WatchdogEntities.Count(), c.WatchdogToLabelEntities.Count(), c.HealthAlarmEntities.Count(), c.HealthAlarmToLabelEntities.Count()
                };
            }
        }
    }
}
