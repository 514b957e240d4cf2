namespace TELTATRA.Source.Opc.DataAccess.EF.HealthAlarm
{
  using Business.Sources;
  using DataCore.EF;
  using Entities;

  /// <summary>
  /// The EF data access layer for the <see cref="HealthAlarmEditCollection">HealthAlarms object</see>.
  /// </summary>
  public class HealthAlarmEditCollectionDal : ListDalBase<HealthAlarmEditCollection, HealthAlarmEdit, HealthAlarmEntity, OpcModel> { }
}
