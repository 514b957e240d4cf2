/*
 * Binds WatchdogToLabelEdit link objects and their collection to WatchdogToLabelEntity rows in
 * OpcModel; both classes are empty and rely on EditDalBase and ListDalBase.
 */
using TELTATRA.BusinessCore.Criteria;
using TELTATRA.DataCore.Criteria;
using TELTATRA.DataCore.EF;
using TELTATRA.Source.Opc.Business.AssociationObjects;
using TELTATRA.Source.Opc.DataAccess.EF.Entities;

namespace TELTATRA.Source.Opc.DataAccess.EF.WatchdogToLabel
{
    public class WatchdogToLabelEditDal : EditDalBase<WatchdogToLabelEdit, WatchdogToLabelEntity, OpcModel>
    {
    }

    public class WatchdogToLabelEditCollectionDal : ListDalBase<WatchdogToLabelEditCollection, WatchdogToLabelEdit, WatchdogToLabelEntity, OpcModel>
    {
    }
}
