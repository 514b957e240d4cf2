/*
 * Checks OPC business objects over in-memory DALs, and the licence check against a licence service
 * hosted through WCF. OpcTestDalFactory, set in the constructor, resolves the MemoryDal classes
 * below, whose static Rows tables the tests fill before fetching; rows persist across tests, so
 * each test keys its rows with fresh Guids. CardinalityHelperTests hosts RefusingLicenseService
 * with WcfTestHost and registers its address in the endpoint cache under a Core module. It then
 * expects both inserts and updates to be refused, with the service's message kept in
 * License.Instance.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using TELTATRA.BusinessCore.DataAccess;
using TELTATRA.BusinessCore.Discovery;
using TELTATRA.BusinessCore.Enumerations;
using TELTATRA.BusinessCore.Factories;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.BusinessCore.ServiceBases;
using TELTATRA.Source.Opc.Business.AssociationObjects;
using TELTATRA.Source.Opc.Business.Enumerations;
using TELTATRA.Source.Opc.Business.Items;
using TELTATRA.Source.Opc.Business.Licensing;
using TELTATRA.Source.Opc.Business.Sources;
using TELTATRA.Tests.BusinessCore;
using Xunit;

namespace TELTATRA.Tests.OpcBusiness
{
    /// <summary>
    /// The OPC business objects' rules and alarm details over in-memory DALs, and the licence check
    /// of source inserts against a licence service that refuses.
    /// </summary>
    [Collection("DataPortal")]
    public class OpcBusinessTests
    {
        public OpcBusinessTests()
        {
            DalFactoryBase.DalFactoryType = typeof(OpcTestDalFactory).AssemblyQualifiedName;
        }

        [Fact]
        public async Task WatchdogRulesAreTheEntitysRequiredLengthAndRanges()
        {
            var watchdog = (await WatchdogEdit.CreateAsync()).Result;
            // A new watchdog breaks rules on Name and Timeout only.
            Assert.Equal(new[] { "Name", "Timeout" }, watchdog.BrokenRulesCollection.Select(r => r.Property).OrderBy(p => p));

            watchdog.Name = "Status";
            watchdog.Timeout = 5;
            Assert.True(watchdog.IsValid);
            // The limits are traced at their edges: a 4001-character Name fails and 4000 passes,
            // Timeout 901 fails and 900 passes, Severity -1 fails and 1000 passes.
            watchdog.Name = new string('n', 4001);
            Assert.False(watchdog.IsValid);
            watchdog.Name = new string('n', 4000);
            watchdog.Timeout = 901;
            Assert.False(watchdog.IsValid);
            watchdog.Timeout = 900;
            watchdog.Severity = -1;
            Assert.False(watchdog.IsValid);
            watchdog.Severity = 1000;
            Assert.True(watchdog.IsValid);
        }

        [Fact]
        public async Task ItemAnswersEachAlarmDetailOfItsTypeOnceLoaded()
        {
            var itemId = Guid.NewGuid();
            ItemEditDal.Rows[itemId] = new ItemRecord { Id = itemId, Name = "Tank level", ItemId = "Tank.Level", Type = AlarmType.Level };
            var types = new[] { AlarmDetailsType.OnHoldState, AlarmDetailsType.Value_Match, AlarmDetailsType.HiHiLevel, AlarmDetailsType.HiLevel, AlarmDetailsType.LoLevel, AlarmDetailsType.LoLoLevel };
            var details = types.ToDictionary(t => t, t => Guid.NewGuid());
            foreach (var detail in details)
            {
                AlarmDetailsEditCollectionDal.Rows[detail.Value] = new DetailRecord { Id = detail.Value, ParentId = itemId, Type = detail.Key };
            }

            var other = Guid.NewGuid();
            // A detail with another parent, which must not be loaded for this item.
            AlarmDetailsEditCollectionDal.Rows[other] = new DetailRecord { Id = other, ParentId = Guid.NewGuid(), Type = AlarmDetailsType.Boolean };

            // The item is fetched without its details, so BooleanAlarmEdit is still null until
            // LoadAlarmDetails runs.
            var item = (await new GenericObjectFactory<ItemEdit, IItemEdit>().FetchAsync(itemId)).ValidResult;
            Assert.Null(item.BooleanAlarmEdit);
            Assert.True((await item.LoadAlarmDetails()).Succeeded);

            // Paired by position with types: BooleanAlarmEdit answers the OnHoldState detail,
            // ValueMatchAlarmEdit the Value_Match one, and each level property its level.
            var answers = new[] { item.BooleanAlarmEdit, item.ValueMatchAlarmEdit, item.HiHiAlarmEdit, item.HiAlarmEdit, item.LoAlarmEdit, item.LoLoAlarmEdit };
            Assert.Equal(types.Select(t => details[t]), answers.Select(a => a.BusinessObjectId));
            // No label rows exist for this item, so LabelIds is empty.
            Assert.Empty(item.LabelIds);
        }
    }

    [Collection("DataPortal")]
    public class CardinalityHelperTests
    {
        public class RefusingLicenseService : ILicenseService
        {
            /// <summary>
            /// Refuses every request with a violation message that names the requesting module's
            /// type.
            /// </summary>
            public Task<GenericResult<LicenseData>> GetModuleLicense(ModuleInformation module) =>
                Task.FromResult(new GenericResult<LicenseData>(new LicenseData { ViolationMessages = "No licence for " + module.Type }));
        }

        [Fact]
        public async Task SourcesAreNeitherInsertedNorUpdatedWhenTheLicenceServiceRefuses()
        {
            // The module type "OPC" is what the refusal message shows.
            ModuleState.Initialize(new ModuleInformation("Plant", "OPC", "A", ""));
            using (WcfTestHost.Open<RefusingLicenseService, ILicenseService>(out var address))
            {
                // Points the Core module's ILicenseService contract at the hosted address.
                await ModuleInformationHelper.SaveCacheItemsAsync(new[]
                {
                    new ServiceEndpointCacheItem
                    {
                        Module = new ModuleInformation("Plant", "Core", "", "") { ModuleGroupType = ModuleGroupType.Core },
                        ContractName = typeof(ILicenseService).FullName,
                        Location = address
                    }
                });
                // Refreshed so that the cache reads the item just saved.
                ServiceEndpointCache.Singleton.Refresh();

                // The refusal also leaves the service's message in License.Instance.
                Assert.False(await CardinalityHelper.IsInsertAllowed(0));
                Assert.Equal("No licence for OPC", License.Instance.ViolationMessages);
                Assert.False(await CardinalityHelper.IsUpdateAllowed());
            }
        }
    }

    public class OpcTestDalFactory : DalFactoryBase<OpcTestDalFactory>
    {
    }

    public class ItemRecord
    {
        public Guid Id { get; set; }
        public Guid ParentId { get; set; }
        public string Name { get; set; }
        public string ItemId { get; set; }
        public AlarmType Type { get; set; }
        public int Version { get; set; }
    }

    public class DetailRecord
    {
        public Guid Id { get; set; }
        public Guid ParentId { get; set; }
        public AlarmDetailsType Type { get; set; }
        public int Version { get; set; }
    }

    public class LabelRecord
    {
        public Guid Id { get; set; }
        public Guid ItemId { get; set; }
        public Guid LabelId { get; set; }
        public int Version { get; set; }
    }

    public class ItemEditDal : MemoryDal<ItemEdit, ItemRecord>
    {
    }

    public class AlarmDetailsEditCollectionDal : MemoryDal<AlarmDetailsEdit, DetailRecord>
    {
    }

    public class ItemToLabelEditCollectionDal : MemoryDal<ItemToLabelEdit, LabelRecord>
    {
    }
}
