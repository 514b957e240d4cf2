namespace TELTATRA.Source.Opc.DataAccess.EF.Source
{
  using Business.Sources;
  using DataCore.EF;
  using Entities;

  /// <summary>
  /// The EF data access layer for the <see cref="SourceView">source child view</see>.
  /// </summary>
  public class SourceViewDal : ViewDalBase<SourceView, SourceEntity, OpcModel> { }
}
