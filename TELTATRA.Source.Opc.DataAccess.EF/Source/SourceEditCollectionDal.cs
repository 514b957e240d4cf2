namespace TELTATRA.Source.Opc.DataAccess.EF.Source
{
  using Business.Sources;
  using DataCore.EF;
  using Entities;

  /// <summary>
  /// The EF data access layer for the <see cref="SourceEditCollection">sources object</see>.
  /// </summary>
  public class SourceEditCollectionDal : ListDalBase<SourceEditCollection, SourceEdit, SourceEntity, OpcModel> { }
}
