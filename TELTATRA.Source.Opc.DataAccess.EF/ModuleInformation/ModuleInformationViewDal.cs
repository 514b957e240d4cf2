namespace TELTATRA.Source.Opc.DataAccess.EF.ModuleInformation
{
  using BusinessCore.ModuleInformationBOs;
  using DataCore.EF;
  using Entities;

  /// <summary>
  /// The EF data access layer for the <see cref="ModuleInformationView">module information child view</see>.
  /// </summary>
  public class ModuleInformationViewDal : ViewDalBase<ModuleInformationView, ModuleInformationEntity, OpcModel> { }
}
