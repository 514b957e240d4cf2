/*
 * Exercises DataCore's EF6 base classes against SQLite files in a per-run temporary folder:
 * TrialModel is the context, TrialInitializer migrates it automatically through TrialMigrations,
 * and the Trial business objects reach their DALs through TrialDalFactory. The tests save objects
 * through the data portal with the Saved helper, then check the stored rows through the business
 * objects and directly through the DALs and DataLayer. TrialModel.DatabaseName is static state
 * that selects the file every new context opens, so a test that changes it puts it back in a
 * finally block. Most tests share one file, so their assertions use Contains rather than exact
 * sets.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Configuration;
using System.Data.Entity;
using System.Data.Entity.Migrations;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Csla;
using EntityFramework.SQLite;
using TELTATRA.BusinessCore.Business;
using TELTATRA.BusinessCore.DataAccess;
using TELTATRA.BusinessCore.SearchCriteria;
using TELTATRA.DataCore.EF;
using Xunit;

namespace TELTATRA.Tests.DataCore
{
    /// <summary>
    /// DataCore's EF6 layer on a temporary SQLite file: business objects stored through the data
    /// portal and DALs derived from the DataCore bases.
    /// </summary>
    [Collection("DataPortal")]
    public class DataCoreTests
    {
        static DataCoreTests()
        {
            // Registered once per AppDomain, before any TrialModel exists, so the first context
            // opened on a file migrates it.
            Database.SetInitializer(new TrialInitializer());
        }

        public DataCoreTests()
        {
            // Set before every test, because other classes in the "DataPortal" collection point
            // DalFactoryType at their own factories.
            DalFactoryBase.DalFactoryType = typeof(TrialDalFactory).AssemblyQualifiedName;
        }

        [Fact]
        public void InitializerMigratesAFreshFileToTheModel()
        {
            // A unique name guarantees the file does not exist yet, so the initializer starts from
            // an empty database.
            var name = "Fresh." + Guid.NewGuid().ToString("N");
            TrialModel.DatabaseName = name;
            try
            {
                using (var context = new TrialModel())
                {
                    new TrialInitializer().InitializeDatabase(context);
                    // TrialItemEntity declares only Label; the other expected columns, Id, the two
                    // dates, ParentId and Version, come from Win911ChildEntityBase.
                    var columns = context.Database.SqlQuery<string>("SELECT name FROM pragma_table_info('TrialItemEntities')").ToList();
                    Assert.Equal(new[] { "Id", "CreatedDate", "LastModifiedDate", "ParentId", "Label", "Version" }.OrderBy(c => c), columns.OrderBy(c => c));
                    // Running a count on Sources shows that the parent table was created too, and
                    // that it is empty.
                    Assert.Equal(0, context.Sources.Count());
                }
            }
            finally
            {
                // Restored even when an assertion fails, so later tests open the shared file
                // again.
                TrialModel.DatabaseName = TrialModel.Shared;
            }

            // The helper keeps the ".db" extension of Settings' data source and replaces only the
            // file name, so the file is Folder plus name plus ".db".
            Assert.True(File.Exists(Path.Combine(TrialModel.Folder, name + ".db")));
        }

        [Fact]
        public async Task ObjectIsStoredWithItsChildrenAndGetsIdDatesAndVersion()
        {
            var source = await Saved("Pump", TimeSpan.FromMilliseconds(1500), "a", "b");
            // A new object is stored with Version 1 and a LastModifiedDate equal to its
            // CreatedDate.
            Assert.Equal((1, source.CreatedDate), (source.Version, source.LastModifiedDate));
            Assert.NotEqual(default, source.CreatedDate);

            var fetched = (await TrialSource.FetchAsync(source.Id)).Result;
            // The TimeSpan of 1.5 s survives the round trip through the entity's Delay column.
            Assert.Equal(("Pump", TimeSpan.FromMilliseconds(1500), source.CreatedDate, 1), (fetched.Name, fetched.Delay, fetched.CreatedDate, fetched.Version));
            Assert.Equal(new[] { "a", "b" }, fetched.Items.Select(i => i.Label).OrderBy(l => l));
            // On save, children get their parent's Id as ParentId.
            Assert.All(fetched.Items, i => Assert.Equal(source.Id, i.ParentId));

            fetched.Name = "Valve";
            fetched.Items[0].Label = "c";
            // Changing the name and one child gives both the parent and the changed child Version
            // 2, while CreatedDate stays as it was on insert.
            var updated = (await fetched.SaveAsync()).Result;
            var stored = (TrialSourceEntity)new TrialSourceDal().Fetch(source.Id);
            Assert.Equal(("Valve", 2, source.CreatedDate, updated.LastModifiedDate), (stored.Name, stored.Version, stored.CreatedDate, stored.LastModifiedDate));
            Assert.Equal(2, updated.Version);
            Assert.Equal(2, updated.Items.Single(i => i.Label == "c").Version);

            // Delete only marks the object; the following save removes the row, and a later fetch
            // reports failure instead of throwing.
            updated.Delete();
            await updated.SaveAsync();
            Assert.False((await TrialSource.FetchAsync(source.Id)).Succeeded);
        }

        [Fact]
        public async Task UpdateOfARecordNoLongerStoredFails()
        {
            var source = await Saved("Pump", TimeSpan.Zero);
            // The row is deleted behind the object's back, so the update finds nothing to change:
            // the save reports failure and does not recreate the row.
            new TrialSourceDal().Delete(source.Id);
            source.Name = "Valve";

            Assert.False((await source.SaveAsync()).Succeeded);
            Assert.Null(new TrialSourceDal().Fetch(source.Id));
        }

        [Fact]
        public async Task ListsSearchByIdsAndByCriteria()
        {
            var pump = await Saved("Pump", TimeSpan.FromSeconds(1));
            var valve = await Saved("Valve", TimeSpan.FromSeconds(9));

            // An unknown id is ignored, and only records that exist are returned.
            Assert.Equal(new[] { valve.Id }, (await TrialSourceList.SearchAsync(new[] { valve.Id, Guid.NewGuid() })).Result.Select(s => s.Id));
            var byName = (await TrialSourceList.SearchAsync(Criteria(TrialSource.NameProperty, "Pump", "="))).Result.Select(s => s.Id).ToList();
            Assert.Contains(pump.Id, byName);
            Assert.DoesNotContain(valve.Id, byName);
            // The ">" criterion compares TimeSpans: 9 s is above 5 s, and 1 s is not.
            var longer = (await TrialSourceList.SearchAsync(Criteria(TrialSource.DelayProperty, TimeSpan.FromSeconds(5), ">"))).Result.Select(s => s.Id).ToList();
            Assert.Contains(valve.Id, longer);
            Assert.DoesNotContain(pump.Id, longer);
            // Checked with Contains because the shared file also keeps rows saved by other tests.
            Assert.Contains(pump.Id, (await TrialSourceList.FetchAllAsync()).Result.Select(s => s.Id));
            // RecordCount must agree with the number of rows FetchAll returns.
            Assert.Equal(new TrialSourceListDal().FetchAll().Count(), new TrialSourceListDal().RecordCount());

            // The list DAL refuses the "like" operator, and it refuses FetchChildren, which is
            // meant for child list DALs.
            Assert.Throws<NotSupportedException>(() => new TrialSourceListDal().Search(Criteria(TrialSource.NameProperty, "P", "like")));
            Assert.Throws<NotSupportedException>(() => new TrialSourceListDal().FetchChildren(pump.Id));
        }

        [Fact]
        public async Task ViewIsFetchedAndNeverWritten()
        {
            var source = await Saved("Pump", TimeSpan.Zero);

            var view = (await TrialSourceView.FetchAsync(source.Id)).Result;
            // The view reads the same entity table, so it sees the saved Name and the object's
            // LastModifiedDate.
            Assert.Equal(("Pump", source.LastModifiedDate), (view.Name, view.LastModifiedDate));
            // ViewDalBase is read-only: writes through it throw.
            Assert.Throws<NotSupportedException>(() => new TrialSourceViewDal().Delete(source.Id));
        }

        [Fact]
        public async Task PurgeDeletesEveryRecordAndTakesBackTheMark()
        {
            await Saved("Pump", TimeSpan.Zero, "a");
            // Marking succeeds, and undoing it clears the flag without deleting anything, so the
            // item rows are still there afterwards.
            Assert.True(DataLayer<TrialModel>.MarkForPurge());
            DataLayer<TrialModel>.UndoMarkForPurge();
            Assert.False(DataLayer<TrialModel>.IsMarkedForPurge);
            Assert.NotEqual(0, DataLayer<TrialModel>.RecordCount<TrialItemEntity>());

            Assert.True(DataLayer<TrialModel>.MarkForPurge());
            // Purging after a mark empties both tables and clears the mark.
            Assert.True(DataLayer<TrialModel>.Purge());
            Assert.False(DataLayer<TrialModel>.IsMarkedForPurge);
            Assert.Equal((0, 0), (DataLayer<TrialModel>.RecordCount<TrialSourceEntity>(), DataLayer<TrialModel>.RecordCount<TrialItemEntity>()));
        }

        [Fact]
        public void ConnectionStringNamesTheFileAfterTheModuleDatabase()
        {
            // The first argument is the module database name that replaces the file name; the
            // second names a connection string that is absent from the configuration.
            var helper = new ConnectionStringHelper("Sys.Peers.OPC", "NotConfigured");

            var settings = helper.ConnectionString(new ConnectionStringSettings("OpcModel", @"Data Source=C:\Data\OPC.sqlite;Version=3", "System.Data.SQLite.EF6"));
            Assert.Equal(("OpcModel", "System.Data.SQLite.EF6"), (settings.Name, settings.ProviderName));
            // Only the file name inside the data source changes: "OPC" becomes the module name,
            // and the folder, extension and Version key stay.
            Assert.Equal(@"Data Source=C:\Data\Sys.Peers.OPC.sqlite;Version=3", settings.ConnectionString, ignoreCase: true);
            // Also works on a |DataDirectory| path that has no extension.
            Assert.Equal("data source=|DataDirectory|/Sys.Peers.OPC", helper.ModifyConnectionString(new ConnectionStringSettings("OpcModel", "data source=|DataDirectory|/OPC")));
            // The parameterless overload throws here, where "NotConfigured" is not in the
            // configuration.
            Assert.Throws<ConfigurationErrorsException>(() => helper.ModifyConnectionString());
        }

        private static SearchCriteria<TrialSource> Criteria(Csla.Core.IPropertyInfo property, object value, string op) =>
            new SearchCriteria<TrialSource>(new SearchCriterion(property, value, op));

        /// <summary>
        /// Creates the object through the data portal, adds one child per label and saves. It
        /// returns the object from SaveAsync's result, which carries the stored Id, dates and
        /// Version.
        /// </summary>
        private static async Task<TrialSource> Saved(string name, TimeSpan delay, params string[] labels)
        {
            var source = (await TrialSource.CreateAsync()).Result;
            source.Name = name;
            source.Delay = delay;
            foreach (var label in labels)
            {
                source.Items.AddNew().Label = label;
            }

            return (await source.SaveAsync()).Result;
        }
    }

    /// <summary>
    /// The trial database: a file named after DatabaseName in a temporary folder, migrated by TrialInitializer.
    /// </summary>
    [DbConfigurationType(typeof(SqliteConfiguration))]
    public class TrialModel : DbContext
    {
        /// <summary>
        /// The default DatabaseName, which tests that switch to another file put back.
        /// </summary>
        public const string Shared = "Trial.Peers.DataCore";

        /// <summary>
        /// A new folder for each run, created when the type initializes.
        /// </summary>
        public static readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "datacore-" + Guid.NewGuid().ToString("N"))).FullName;

        /// <summary>
        /// Its "DataCore.db" gives the extension; the file name itself is replaced by DatabaseName
        /// in the constructor.
        /// </summary>
        private static readonly ConnectionStringSettings Settings = new ConnectionStringSettings("TrialModel", $"data source={Folder}/DataCore.db", SqliteConfiguration.ProviderName);

        /// <summary>
        /// DatabaseName is read on each construction, and passing true makes the context dispose
        /// the SQLiteConnection it is given.
        /// </summary>
        public TrialModel() : base(new SQLiteConnection(new ConnectionStringHelper(DatabaseName, "TrialModel").ModifyConnectionString(Settings)), true)
        {
        }

        public static string DatabaseName { get; set; } = Shared;

        public virtual DbSet<TrialSourceEntity> Sources { get; set; }

        public virtual DbSet<TrialItemEntity> Items { get; set; }
    }

    public sealed class TrialMigrations : DbMigrationsConfiguration<TrialModel>
    {
        public TrialMigrations()
        {
            // The schema is derived from the model, without migration classes.
            AutomaticMigrationsEnabled = true;
        }
    }

    public class TrialInitializer : DatabaseInitializerBase<TrialModel, TrialMigrations>
    {
        public TrialInitializer() : base("DataCore trial")
        {
        }
    }

    public class TrialSourceEntity : Win911EntityBase
    {
        [Required]
        public string Name { get; set; }

        public TimeSpan Delay { get; set; }
    }

    public class TrialItemEntity : Win911ChildEntityBase
    {
        public string Label { get; set; }
    }

    [Serializable]
    public class TrialSource : Win911BusinessBase<TrialSource>
    {
        public static readonly PropertyInfo<string> NameProperty = RegisterProperty<string>(c => c.Name);
        public static readonly PropertyInfo<TimeSpan> DelayProperty = RegisterProperty<TimeSpan>(c => c.Delay);
        public static readonly PropertyInfo<TrialItemList> ItemsProperty = RegisterProperty<TrialItemList>(c => c.Items);

        public string Name { get => GetProperty(NameProperty); set => SetProperty(NameProperty, value); }
        public TimeSpan Delay { get => GetProperty(DelayProperty); set => SetProperty(DelayProperty, value); }
        public TrialItemList Items => GetProperty(ItemsProperty);

        /// <summary>
        /// Hides the base method; the data portal finds it by name. It gives the new object a fresh
        /// Id and an empty child list.
        /// </summary>
        private new void DataPortal_Create()
        {
            LoadProperty(IdProperty, Guid.NewGuid());
            LoadProperty(ItemsProperty, DataPortal.CreateChild<TrialItemList>());
        }

        /// <summary>
        /// Loads the children whose ParentId is this object's Id.
        /// </summary>
        protected override void FetchChildren() => LoadProperty(ItemsProperty, DataPortal.FetchChild<TrialItemList>(Id));
    }

    [Serializable]
    public class TrialSourceList : Win911BusinessListBase<TrialSourceList, TrialSource>
    {
    }

    [Serializable]
    public class TrialItem : Win911BusinessBase<TrialItem>
    {
        public static readonly PropertyInfo<Guid> ParentIdProperty = RegisterProperty<Guid>(c => c.ParentId);
        public static readonly PropertyInfo<string> LabelProperty = RegisterProperty<string>(c => c.Label);

        /// <summary>
        /// No setter: the value is loaded from the stored record and set on child saves.
        /// </summary>
        public Guid ParentId => GetProperty(ParentIdProperty);
        public string Label { get => GetProperty(LabelProperty); set => SetProperty(LabelProperty, value); }
    }

    [Serializable]
    public class TrialItemList : Win911BusinessListBase<TrialItemList, TrialItem>
    {
    }

    [Serializable]
    public class TrialSourceView : Win911ReadOnlyBase<TrialSourceView>
    {
        public static readonly PropertyInfo<string> NameProperty = RegisterProperty<string>(c => c.Name);

        public string Name => GetProperty(NameProperty);
    }

    public class TrialDalFactory : DalFactoryBase<TrialDalFactory>
    {
    }

    public class TrialSourceDal : EditDalBase<TrialSource, TrialSourceEntity, TrialModel>
    {
    }

    public class TrialSourceListDal : ListDalBase<TrialSourceList, TrialSource, TrialSourceEntity, TrialModel>
    {
    }

    public class TrialItemDal : EditDalBase<TrialItem, TrialItemEntity, TrialModel>
    {
    }

    public class TrialItemListDal : ChildListDalBase<TrialItemList, TrialItem, TrialItemEntity, TrialModel>
    {
    }

    public class TrialSourceViewDal : ViewDalBase<TrialSourceView, TrialSourceEntity, TrialModel>
    {
    }
}
