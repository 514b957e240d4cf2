/*
 * Builds one ItemDataProvider for each pending report key whose item can be loaded, and turns each
 * key that is left over into an error data item. CreateDataProviders looks up all pending item ids
 * in a single search. It keeps only valid items that match a key and whose source id appears in
 * the source map, loads their alarm details, builds alarm info and lets GetDataProvider pick the
 * provider variant. Matched keys are removed from the caller's pendingReportKeys, so afterwards
 * that collection holds only the failed keys, and dataItems gains one read-error item for each of
 * them. Logger and AlarmFactory are created on first read if nothing was assigned.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using TELTATRA.BusinessCore.Factories;
using TELTATRA.BusinessCore.Helpers;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.BusinessCore.MessageData.Reporting;
using TELTATRA.Source.Opc.Business.Items;
using TELTATRA.Source.Opc.Runtime.Alarms;
using TELTATRA.Source.Opc.Runtime.Helpers;
using TELTATRA.Source.Opc.Runtime.SourceConnection;

namespace TELTATRA.Source.Opc.Runtime.DataProviders
{
    internal class DataProviderFactory : IDataProviderFactory
    {
        /// <summary>
        /// Maps a source id to its source name; an item whose SourceId is not a key here is skipped
        /// and later reported as a read error.
        /// </summary>
        private readonly Dictionary<Guid, string> _sourcesInfo;
        private ILogger _logger;
        private IAlarmFactory _alarmFactory;

        public ILogger Logger
        {
            get => _logger ?? (_logger = new RuntimeLogger());
            set => _logger = value;
        }

        public IAlarmFactory AlarmFactory
        {
            get => _alarmFactory ?? (_alarmFactory = new AlarmFactory());
            set => _alarmFactory = value;
        }

        public IObjectCollectionFactory<IItemEdit> ItemEditCollectionFactory { get; set; } = new GenericCollectionFactory<ItemEdit, ItemEditCollection, IItemEdit>();

        public DataProviderFactory(Dictionary<Guid, string> sourcesInfo)
        {
            _sourcesInfo = sourcesInfo;

        }

        public async Task<List<IDataProvider>> CreateDataProviders(Collection<ReportItemKey> pendingReportKeys, Collection<DataItem> dataItems)
        {
            var dataProviders = new List<IDataProvider>();
            var itemIds = pendingReportKeys.Select(r => r.Id).ToList();
            var updateListResult = await ItemEditCollectionFactory.SearchAsync(itemIds);
            // If the search fails, no providers are built and every pending key falls through to
            // the error loop below.
            if (updateListResult.Succeeded == true)
            {
                foreach (var itemEdit in updateListResult.Result)
                {
                    if (itemEdit.IsBusinessObjectValid())
                    {
                        // When several keys share an Id, each returned item matches only the first
                        // such key still in the collection; the others stay pending.
                        var reportKey = pendingReportKeys.FirstOrDefault(p => p.Id == itemEdit.Id);
                        if (reportKey == null)
                        {
                            continue;
                        }
                        // Getting the source name
                        if (!_sourcesInfo.TryGetValue(itemEdit.SourceId, out var sourceName))
                        {
                            continue;
                        }

                        await itemEdit.LoadAlarmDetails();
                        var alarmItemInfo = AlarmFactory.CreateAlarmItemInfo(itemEdit, sourceName);
                        // create ItemDataProvider and add to dataProviders 
                        var provider = GetDataProvider(alarmItemInfo, itemEdit, reportKey);
                        dataProviders.Add(provider);

                        // Removing the key marks it as served; whatever remains in
                        // pendingReportKeys is treated as failed below. The loop walks the search
                        // result, not this collection, so removal here is allowed.
                        pendingReportKeys.Remove(reportKey);
                    }
                }
            }
            // Example: with three pending keys and two valid, mapped items, two providers are
            // returned and one error item carrying the third key's Index is added to dataItems.
            foreach (var reportKey in pendingReportKeys)
            {
                var errorDataItem = ErrorReportItemGenerator.DataItemReadError(reportKey.Index);
                dataItems.Add(errorDataItem);
            }

            return dataProviders;
        }

        /// <summary>
        /// Returns a substituting provider only for Boolean or ValueMatch alarms with substitution
        /// enabled, using that alarm's substitution item id; any other alarm type, or a disabled
        /// flag, gets a plain provider with an empty substitution id.
        /// </summary>
        private ItemDataProvider GetDataProvider(AlarmItemInfo alarmItemInfo, IItemEdit itemEdit, ReportItemKey reportKey)
        {
            switch (alarmItemInfo.AlarmType)
            {
                case Business.Enumerations.AlarmType.Boolean:

                    if (itemEdit.BooleanAlarmEdit.EnableValueSubstitution)
                    {
                        return new ItemDataProvider(alarmItemInfo, reportKey, true, itemEdit.BooleanAlarmEdit.ValueSubstitutionItemId);
                    }
                    break;
                case Business.Enumerations.AlarmType.ValueMatch:
                    if (itemEdit.ValueMatchAlarmEdit.EnableValueSubstitution)
                    {
                        return new ItemDataProvider(alarmItemInfo, reportKey, true, itemEdit.ValueMatchAlarmEdit.ValueSubstitutionItemId);
                    }
                    break;
            }
            return new ItemDataProvider(alarmItemInfo, reportKey, false, "");
        }
    }
}
