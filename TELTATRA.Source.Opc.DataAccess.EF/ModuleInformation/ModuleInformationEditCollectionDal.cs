namespace TELTATRA.Source.Opc.DataAccess.EF.ModuleInformation
{
  using BusinessCore.ModuleInformationBOs;
  using DataCore.EF;
  using Entities;

  /// <summary>
  /// The EF data access layer for the <see cref="ModuleInformationEditCollection">module informations object</see>.
  /// </summary>
  public class ModuleInformationEditCollectionDal : ListDalBase<ModuleInformationEditCollection, ModuleInformationEdit, ModuleInformationEntity, OpcModel> { }
}
