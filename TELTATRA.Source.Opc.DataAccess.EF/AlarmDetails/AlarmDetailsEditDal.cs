/*
 * Binds AlarmDetailsEdit business objects and their collection to AlarmDetailsEntity rows in
 * OpcModel; both classes are empty, so all loading and saving come from the generic bases.
 */
using TELTATRA.BusinessCore.Criteria;
using TELTATRA.DataCore.Criteria;
using TELTATRA.DataCore.EF;
using TELTATRA.Source.Opc.Business.Items;
using TELTATRA.Source.Opc.DataAccess.EF.Entities;

namespace TELTATRA.Source.Opc.DataAccess.EF.AlarmDetails
{
    public class AlarmDetailsEditDal : EditDalBase<AlarmDetailsEdit, AlarmDetailsEntity, OpcModel>
    {
    }

    public class AlarmDetailsEditCollectionDal : ListDalBase<AlarmDetailsEditCollection, AlarmDetailsEdit, AlarmDetailsEntity, OpcModel>
    {
    }
}
