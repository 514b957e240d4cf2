/*
 * Caches item-to-label association rows per item for one source at a time and serves them by item
 * id. The single-edit class adds nothing to its generic base. GetItemLabels only finds items whose
 * source was loaded by LoadSourceItemLabels, and entries persist on the instance across loads.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using TELTATRA.Source.Opc.Business.AssociationObjects;
using TELTATRA.Source.Opc.DataAccess.EF.Entities;
using TELTATRA.BusinessCore.Helpers;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.Source.Opc.Business.Interfaces;
using TELTATRA.DataCore.EF;

namespace TELTATRA.Source.Opc.DataAccess.EF.ItemToLabel
{
	public class ItemToLabelEditDal : EditDalBase<ItemToLabelEdit, ItemToLabelEntity, OpcModel>
	{
	}

	public class ItemToLabelEditCollectionDal : ListDalBase<ItemToLabelEditCollection, ItemToLabelEdit, ItemToLabelEntity, OpcModel>, IItemToLabelEditCollectionDal
	{
		/// <summary>
		/// Keyed by item id; each value holds that item's label entities boxed as objects.
		/// </summary>
		private ConcurrentDictionary<Guid, Object[]> ItemLabels { get; } = new ConcurrentDictionary<Guid, Object[]>();

		public GenericResult LoadSourceItemLabels(Guid sourceId)
		{
			try
			{
				using (var context = new OpcModel())
				{
					context.Configuration.AutoDetectChangesEnabled = false;

					// The inner join yields only labelled items of the source; for example, item A
					// with two labels and item B with none give two rows, both for A.
					var labels = context.ItemEntities.AsNoTracking()
						.Join(context.ItemToLabelEntities.AsNoTracking(), item => item.Id, label => label.ItemId, (item, label) => new { item, label })
										.Where(pair => pair.item.ParentId == sourceId)
										.Select(pair => pair.label)
										.ToList();

					// Items without labels get no entry, and lose the entry of an earlier load; the
					// entries of labelled items are replaced.
					var itemIds = context.ItemEntities.AsNoTracking().Where(item => item.ParentId == sourceId).Select(item => item.Id).ToList();
					foreach (var itemId in itemIds.Except(labels.Select(l => l.ItemId)))
						ItemLabels.TryRemove(itemId, out _);

					foreach (var labelGroup in labels.GroupBy(l => l.ItemId))
					{
						// Group the labels for each item into their own object array.
						ItemLabels[labelGroup.Key] = labelGroup.Cast<Object>().ToArray();
					}

					return new GenericResult(true);
				}
			}
			catch (Exception e)
			{
				Logger.LogException(e, $"Unable to fetch labels for all items with source id '{sourceId}'");
				// Failures are logged and returned in the result rather than thrown.
				return new GenericResult(e);
			}
		}

		public Object[] GetItemLabels(Guid itemId)
		{
			// Items never loaded, or without labels, get an empty array rather than null.
			return ItemLabels.TryGetValue(itemId, out object[] labels) ? labels : Array.Empty<Object>();
		}
	}
}
