/*
 * Runs the business bases end to end. SampleEdit and its SampleChildList go through the data
 * portal, and every save, fetch and search lands in MemoryDal, whose subclasses the DAL factory
 * set up in the constructor picks out. The tests check rule breaking, the new, dirty and deleted
 * state, and version counting across saves. They also check that deleted children and rules
 * survive a NetDataContractSerializer round trip, that a parent reports its children's changes,
 * and the generic factories' fetch and search paths. Rows live in static dictionaries that every
 * test shares, so checks on stored data use ids or containment, not totals.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Xml;
using Csla;
using Csla.Rules;
using Csla.Rules.CommonRules;
using TELTATRA.BusinessCore.Business;
using TELTATRA.BusinessCore.DataAccess;
using TELTATRA.BusinessCore.Factories;
using TELTATRA.BusinessCore.SearchCriteria;
using Xunit;

namespace TELTATRA.Tests.BusinessCore
{
    /// <summary>
    /// The business bases over the CSLA stand-in, stored by in-memory DALs found by their names.
    /// </summary>
    [Collection("DataPortal")]
    public class BusinessLayerTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test. The shared
        /// DataPortal collection keeps these tests from running in parallel with others that change
        /// the same static setting.
        /// </summary>
        public BusinessLayerTests()
        {
            DalFactoryBase.DalFactoryType = typeof(TestDalFactory).AssemblyQualifiedName;
        }

        [Fact]
        public async Task RuleBreaksAndUnbreaksAndIsValidFollows()
        {
            var sample = (await SampleEdit.CreateAsync()).Result;
            // A fresh object breaks only Required on Name, at Error severity, and that alone makes
            // IsValid false.
            var broken = Assert.Single(sample.BrokenRulesCollection);
            Assert.Equal(("Name", RuleSeverity.Error, false), (broken.Property, broken.Severity, sample.IsValid));

            sample.Name = "Pump";
            Assert.True(sample.IsValid);
            // "Pump station 12" has 15 characters, which is over the MaxLength of 10.
            sample.Name = "Pump station 12";
            Assert.False(sample.IsValid);
            sample.Name = "Pump";
            // A new child starts with an empty Label, which breaks its Required rule. The parent's
            // IsValid includes its children, so it turns false and the save does not succeed.
            var child = sample.Children.AddNew();
            Assert.False(sample.IsValid);
            Assert.False((await sample.SaveAsync()).Succeeded);
            child.Label = "a";
            Assert.True(sample.IsValid);
        }

        [Fact]
        public async Task StateFollowsEditSaveAndDelete()
        {
            var sample = (await SampleEdit.CreateAsync()).Result;
            sample.Name = "Pump";
            Assert.True(sample.IsNew && sample.IsDirty && sample.IsSavable);

            // Insert stores Version 1 and loads it back into the object. Each Update adds one to
            // the object's current Version, so the second save gives 2.
            sample = (await sample.SaveAsync()).Result;
            Assert.False(sample.IsNew || sample.IsDirty);
            Assert.Equal(1, sample.Version);
            sample.Name = "Valve";
            Assert.True(sample.IsDirty);
            sample = (await sample.SaveAsync()).Result;
            Assert.Equal(("Valve", 2), ((await SampleEdit.FetchAsync(sample.Id)).Result.Name, sample.Version));

            // Delete only marks the object. The row goes away when SaveAsync runs, and after that,
            // fetching the same Id fails.
            sample.Delete();
            Assert.True(sample.IsDeleted);
            sample = (await sample.SaveAsync()).Result;
            Assert.False((await SampleEdit.FetchAsync(sample.Id)).Succeeded);
        }

        [Fact]
        public async Task ListKeepsRemovedChildrenAcrossSerializationAndSaveDeletesThem()
        {
            var sample = (await SampleEdit.FetchAsync((await Saved("Pump", "a", "b")).Id)).Result;
            // Fetched children come back as old, clean objects, so the parent is not dirty.
            Assert.Equal((2, false), (sample.Children.Count, sample.IsDirty));

            var removed = sample.Children[0];
            // A fetched child that is removed moves to DeletedList and is marked deleted. A child
            // that was never saved is simply dropped, so DeletedList holds one item.
            sample.Children.Remove(removed);
            sample.Children.Remove(sample.Children.AddNew());
            Assert.Same(removed, Assert.Single(sample.Children.DeletedList));
            Assert.True(removed.IsDeleted && sample.IsDirty);

            // The round trip has to carry DeletedList along, or the save could not delete the
            // removed child's row.
            sample = RoundTrip(sample);
            sample = (await sample.SaveAsync()).Result;
            Assert.Empty(sample.Children.DeletedList);
            // Filtering the static Rows by ParentId ignores children stored by other tests and
            // leaves only this parent's remaining child.
            Assert.Equal(new[] { sample.Children[0].Id }, MemoryDal<SampleChild, SampleChildRecord>.Rows.Values.Where(c => c.ParentId == sample.Id).Select(c => c.Id));
        }

        [Fact]
        public async Task ObjectRoundTripsThroughNetDataContractSerializer()
        {
            var sample = (await SampleEdit.CreateAsync()).Result;
            sample.Name = "Pump";
            sample.Delay = TimeSpan.FromSeconds(5);
            sample.Children.AddNew().Label = "a";
            sample.Children.AddNew();

            var copy = RoundTrip(sample);
            // The copy keeps Id, Name, Delay and Severity's default of 500. The second child's
            // Label is empty, so the copy is also invalid.
            Assert.Equal((sample.Id, "Pump", 500, TimeSpan.FromSeconds(5)), (copy.Id, copy.Name, copy.Severity, copy.Delay));
            Assert.Equal(new[] { "a", "" }, copy.Children.Select(c => c.Label));
            Assert.True(copy.IsNew && copy.IsDirty && !copy.IsValid);
            // Rules still run after deserialization: filling the Label clears the child's break,
            // and 1001 exceeds the MaxValue of 1000.
            copy.Children[1].Label = "b";
            Assert.True(copy.IsValid);
            copy.Severity = 1001;
            Assert.False(copy.IsValid);
        }

        [Fact]
        public async Task ParentTellsOfChildChangesAlsoAfterSerialization()
        {
            var sample = (await SampleEdit.CreateAsync()).Result;
            sample.Children.AddNew();
            // Subscribing only after the round trip checks that the deserialized children still
            // notify their parent.
            sample = RoundTrip(sample);
            var changed = new List<string>();
            sample.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

            sample.Children[0].Label = "a";
            sample.Children.AddNew();
            // The edit and the added child each raise IsDirty, IsValid and IsSavable on the
            // parent, in that order, so six names arrive.
            Assert.Equal(new[] { "IsDirty", "IsValid", "IsSavable", "IsDirty", "IsValid", "IsSavable" }, changed);
        }

        [Fact]
        public async Task FactoriesAndListsFetchAllByIdsAndByCriteria()
        {
            // Other tests also store "Pump" rows in the shared dictionaries, so the name search is
            // checked by containment, not by count.
            var pump = await Saved("Pump");
            var valve = await Saved("Valve");

            var byIds = await new GenericCollectionFactory<SampleEdit, SampleEditCollection, SampleEdit>().SearchAsync(new List<Guid> { valve.Id });
            Assert.Equal(new[] { "Valve" }, byIds.ValidResult.Select(s => s.Name));
            var byName = await SampleEditCollection.SearchAsync(new SearchCriteria<SampleEdit>(new SearchCriterion(SampleEdit.NameProperty, "Pump", "=")));
            Assert.Contains(pump.Id, byName.Result.Select(s => s.Id));
            Assert.DoesNotContain(valve.Id, byName.Result.Select(s => s.Id));
            Assert.Equal("Valve", (await new GenericObjectFactory<SampleEdit, SampleEdit>().FetchAsync(valve.Id)).ValidResult.Name);
            // An unknown id makes MemoryDal.Fetch return null, which shows here as a null
            // ValidResult.
            Assert.Null((await new GenericObjectFactory<SampleEdit, SampleEdit>().FetchAsync(Guid.NewGuid())).ValidResult);
        }

        /// <summary>
        /// Adds one child per label, saves, and returns the saved object, whose Id later fetches
        /// use.
        /// </summary>
        private static async Task<SampleEdit> Saved(string name, params string[] labels)
        {
            var sample = (await SampleEdit.CreateAsync()).Result;
            sample.Name = name;
            foreach (var label in labels)
            {
                sample.Children.AddNew().Label = label;
            }

            return (await sample.SaveAsync()).Result;
        }

        private static T RoundTrip<T>(T data)
        {
            var serializer = new NetDataContractSerializer();
            var stream = new MemoryStream();
            // The writer is disposed before stream.ToArray so that all its bytes are flushed. The
            // reader takes maximal quotas so a large graph is not cut off by the default limits.
            using (var writer = XmlDictionaryWriter.CreateBinaryWriter(stream))
            {
                serializer.WriteObject(writer, data);
            }

            using (var reader = XmlDictionaryReader.CreateBinaryReader(stream.ToArray(), XmlDictionaryReaderQuotas.Max))
            {
                return (T)serializer.ReadObject(reader);
            }
        }
    }

    [Serializable]
    public class SampleEdit : Win911BusinessBase<SampleEdit>
    {
        public static readonly PropertyInfo<string> NameProperty = RegisterProperty<string>(c => c.Name);
        public static readonly PropertyInfo<int> SeverityProperty = RegisterProperty<int>(c => c.Severity, defaultValue: 500);
        public static readonly PropertyInfo<TimeSpan> DelayProperty = RegisterProperty<TimeSpan>(c => c.Delay);
        public static readonly PropertyInfo<SampleChildList> ChildrenProperty = RegisterProperty<SampleChildList>(c => c.Children);

        public string Name { get => GetProperty(NameProperty); set => SetProperty(NameProperty, value); }
        public int Severity { get => GetProperty(SeverityProperty); set => SetProperty(SeverityProperty, value); }
        public TimeSpan Delay { get => GetProperty(DelayProperty); set => SetProperty(DelayProperty, value); }
        public SampleChildList Children => GetProperty(ChildrenProperty);

        protected override void AddBusinessRules()
        {
            BusinessRules.AddRule(new Required(NameProperty));
            BusinessRules.AddRule(new MaxLength(NameProperty, 10));
            BusinessRules.AddRule(new MaxValue<int>(SeverityProperty, 1000));
        }

        /// <summary>
        /// The data portal calls this on create. It gives a new Guid and an empty child list, so
        /// AddNew works on a fresh object.
        /// </summary>
        private void DataPortal_Create()
        {
            LoadProperty(IdProperty, Guid.NewGuid());
            LoadProperty(ChildrenProperty, DataPortal.CreateChild<SampleChildList>());
        }

        /// <summary>
        /// Passes this object's Id as the parent key when the child list is fetched.
        /// </summary>
        protected override void FetchChildren() => LoadProperty(ChildrenProperty, DataPortal.FetchChild<SampleChildList>(Id));
    }

    [Serializable]
    public class SampleEditCollection : Win911BusinessListBase<SampleEditCollection, SampleEdit>
    {
    }

    [Serializable]
    public class SampleChildList : Win911BusinessListBase<SampleChildList, SampleChild>
    {
    }

    [Serializable]
    public class SampleChild : Win911BusinessBase<SampleChild>
    {
        public static readonly PropertyInfo<Guid> ParentIdProperty = RegisterProperty<Guid>(c => c.ParentId);
        public static readonly PropertyInfo<string> LabelProperty = RegisterProperty<string>(c => c.Label);

        public Guid ParentId => GetProperty(ParentIdProperty);
        public string Label { get => GetProperty(LabelProperty); set => SetProperty(LabelProperty, value); }

        /// <summary>
        /// An empty Label breaks this rule, and that is what keeps a parent with a new child
        /// invalid.
        /// </summary>
        protected override void AddBusinessRules() => BusinessRules.AddRule(new Required(LabelProperty));
    }

    /// <summary>
    /// Store fills these properties from managed values of the same name. A property without a
    /// matching value keeps its default.
    /// </summary>
    public class SampleRecord
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public int Severity { get; set; }
        public TimeSpan Delay { get; set; }
        public int Version { get; set; }
    }

    public class SampleChildRecord
    {
        public Guid Id { get; set; }
        public Guid ParentId { get; set; }
        public string Label { get; set; }
        public int Version { get; set; }
    }

    public class TestDalFactory : DalFactoryBase<TestDalFactory>
    {
    }

    /// <summary>
    /// Keeps the records of a business type in memory, mapped by property name.
    /// </summary>
    public class MemoryDal<TBusiness, TRecord> : IEditDal<TBusiness>, IListDal where TRecord : new()
    {
        /// <summary>
        /// A static field exists once per closed generic type, so SampleEditDal and
        /// SampleEditCollectionDal share one dictionary, as do the two child DALs. Rows outlive
        /// each test.
        /// </summary>
        public static readonly Dictionary<Guid, TRecord> Rows = new Dictionary<Guid, TRecord>();

        private static Guid IdOf(TRecord record) => (Guid)typeof(TRecord).GetProperty("Id").GetValue(record);

        /// <summary>
        /// A missing id gives null instead of throwing.
        /// </summary>
        public object Fetch(Guid id) => Rows.TryGetValue(id, out var row) ? (object)row : null;

        public void Insert(TBusiness obj) => Store(obj, 1);

        /// <summary>
        /// Adds one to the version the object already holds, so 1 becomes 2 on the first update.
        /// </summary>
        public void Update(TBusiness obj) => Store(obj, (int)((IManagedValues)obj).GetValue("Version") + 1);

        public void Delete(Guid id) => Rows.Remove(id);

        /// <summary>
        /// Builds a new record every time. It copies each record property whose name is among the
        /// object's managed values, then sets Version on both the record and the object. It stores
        /// the record under its Id, replacing any row already there.
        /// </summary>
        private static void Store(TBusiness obj, int version)
        {
            var values = (IManagedValues)obj;
            var record = new TRecord();
            foreach (var property in typeof(TRecord).GetProperties().Where(p => values.PropertyNames.Contains(p.Name)))
            {
                property.SetValue(record, values.GetValue(property.Name));
            }

            typeof(TRecord).GetProperty("Version").SetValue(record, version);
            values.LoadValue("Version", version);
            Rows[IdOf(record)] = record;
        }

        public IEnumerable<object> FetchAll() => Rows.Values.Cast<object>().ToList();

        /// <summary>
        /// Unknown ids are skipped, and the rest come back in the order the ids were given.
        /// </summary>
        public IEnumerable<object> Search(IEnumerable<Guid> ids) => ids.Where(Rows.ContainsKey).Select(id => (object)Rows[id]).ToList();

        /// <summary>
        /// A record matches only when every criterion's Value equals, by Equals, the record
        /// property of that name. With no criteria, every row matches.
        /// </summary>
        public IEnumerable<object> Search(SearchCriteria criteria) => Rows.Values
            .Where(r => criteria.Criteria.All(c => Equals(typeof(TRecord).GetProperty(c.PropertyName).GetValue(r), c.Value))).Cast<object>().ToList();

        /// <summary>
        /// A record type without a ParentId property gives null here, and null never equals a Guid,
        /// so such a DAL returns no children.
        /// </summary>
        public IEnumerable<object> FetchChildren(Guid parentId) => Rows.Values
            .Where(r => Equals(typeof(TRecord).GetProperty("ParentId")?.GetValue(r), parentId)).Cast<object>().ToList();

        public int RecordCount() => Rows.Count;
    }

    public class SampleEditDal : MemoryDal<SampleEdit, SampleRecord>
    {
    }

    public class SampleEditCollectionDal : MemoryDal<SampleEdit, SampleRecord>
    {
    }

    public class SampleChildDal : MemoryDal<SampleChild, SampleChildRecord>
    {
    }

    public class SampleChildListDal : MemoryDal<SampleChild, SampleChildRecord>
    {
    }
}
