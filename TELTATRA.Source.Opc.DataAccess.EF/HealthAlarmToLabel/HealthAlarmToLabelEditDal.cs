/*
 * Declares data-access classes for health-alarm-to-label associations against OpcModel: one for a
 * single edit object, one for a collection. Neither adds members, so all behaviour comes from
 * EditDalBase and ListDalBase.
 */
using System.Collections.Concurrent;
using TELTATRA.Source.Opc.Business.AssociationObjects;
using TELTATRA.Source.Opc.DataAccess.EF.Entities;
using TELTATRA.BusinessCore.Helpers;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.Source.Opc.Business.Interfaces;
using TELTATRA.DataCore.EF;

namespace TELTATRA.Source.Opc.DataAccess.EF.HealthAlarmToLabel
{
	public class HealthAlarmToLabelEditDal : EditDalBase<HealthAlarmToLabelEdit, HealthAlarmToLabelEntity, OpcModel>
	{
	}

	public class HealthAlarmToLabelEditCollectionDal : ListDalBase<HealthAlarmToLabelEditCollection, HealthAlarmToLabelEdit, HealthAlarmToLabelEntity, OpcModel>
	{
	}
}
