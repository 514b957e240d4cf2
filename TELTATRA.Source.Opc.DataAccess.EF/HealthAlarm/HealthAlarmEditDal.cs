namespace TELTATRA.Source.Opc.DataAccess.EF.HealthAlarm
{
  using Business.Sources;
  using DataCore.EF;
  using Entities;
  
  /// <summary>
  /// The EF data access layer for the <see cref="HealthAlarmEdit">HealthAlarm object</see>.
  /// </summary>
  public class HealthAlarmEditDal : EditDalBase<HealthAlarmEdit, HealthAlarmEntity, OpcModel> { }
}
