namespace TELTATRA.Source.Opc.DataAccess.EF.ModuleInformation
{
  using BusinessCore.ModuleInformationBOs;
  using DataCore.EF;
  using Entities;
  
  /// <summary>
  /// The EF data access layer for the <see cref="ModuleInformationEdit">module information object</see>.
  /// </summary>
  public class ModuleInformationEditDal : EditDalBase<ModuleInformationEdit, ModuleInformationEntity, OpcModel> { }
}
