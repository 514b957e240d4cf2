namespace TELTATRA.Source.Opc.DataAccess.EF.Watchdog
{
  using Business.Sources;
  using DataCore.EF;
  using Entities;

  /// <summary>
  /// The EF data access layer for the <see cref="WatchdogEditCollection">watchdogs object</see>.
  /// </summary>
  public class WatchdogEditCollectionDal : ListDalBase<WatchdogEditCollection, WatchdogEdit, WatchdogEntity, OpcModel> { }
}
