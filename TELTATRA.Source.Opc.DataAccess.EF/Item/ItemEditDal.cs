/*
 * Binds ItemEdit objects to ItemEntity rows through the generic DAL bases; the collection uses
 * ChildListDalBase, in line with ItemEntity's child base class.
 */
using TELTATRA.BusinessCore.Criteria;
using TELTATRA.Source.Opc.Business.Interfaces;
using TELTATRA.Source.Opc.Business.Items;
using TELTATRA.Source.Opc.DataAccess.EF.Entities;
using TELTATRA.DataCore.Criteria;
using TELTATRA.DataCore.EF;

namespace TELTATRA.Source.Opc.DataAccess.EF.Item
{
    public class ItemEditDal : EditDalBase<ItemEdit, ItemEntity, OpcModel>
    {
        public static int ItemEntityCount
        {
            // Each read asks DataLayer for a fresh count; nothing is cached.
            get { return DataLayer<OpcModel>.RecordCount<ItemEntity>(); }
        }

    }

    public class ItemEditCollectionDal : ChildListDalBase<ItemEditCollection, ItemEdit, ItemEntity, OpcModel>
    {
    }
}
