namespace TELTATRA.Source.Opc.DataAccess.EF.Watchdog
{
  using Business.Sources;
  using DataCore.EF;
  using Entities;
  
  /// <summary>
  /// The EF data access layer for the <see cref="WatchdogEdit">watchdog object</see>.
  /// </summary>
  public class WatchdogEditDal : EditDalBase<WatchdogEdit, WatchdogEntity, OpcModel> { }
}
