namespace TELTATRA.Source.Opc.DataAccess.EF.Source
{
  using Business.Sources;
  using DataCore.EF;
  using Entities;

  /// <summary>
  /// The EF data access layer for the <see cref="SourceViewCollection">source child views</see>.
  /// </summary>
  public class SourceViewCollectionDal : ListDalBase<SourceViewCollection, SourceView, SourceEntity, OpcModel> { }
}
