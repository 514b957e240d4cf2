namespace TELTATRA.Source.Opc.DataAccess.EF.ModuleInformation
{
  using BusinessCore.ModuleInformationBOs;
  using DataCore.EF;
  using Entities;

  /// <summary>
  /// The EF data access layer for the <see cref="ModuleInformationViewCollection">modul information child views</see>.
  /// </summary>
  public class ModuleInformationViewCollectionDal : ListDalBase<ModuleInformationViewCollection, ModuleInformationView, ModuleInformationEntity, OpcModel> { }
}
