namespace TELTATRA.Source.Opc.DataAccess.EF.ServiceInformation
{
  using BusinessCore.ModuleInformationBOs;
  using DataCore.EF;
  using Entities;
  
  /// <summary>
  /// The EF data access layer for the <see cref="ServiceInformationEdit">module information object</see>.
  /// </summary>
  public class ServiceInformationEditDal : EditDalBase<ServiceInformationEdit, ServiceInformationEntity, OpcModel> { }
}
