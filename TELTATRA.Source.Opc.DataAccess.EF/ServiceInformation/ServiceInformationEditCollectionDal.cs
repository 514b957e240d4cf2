namespace TELTATRA.Source.Opc.DataAccess.EF.ServiceInformation
{
  using BusinessCore.ModuleInformationBOs;
  using DataCore.EF;
  using Entities;

  /// <summary>
  /// The EF data access layer for the <see cref="ServiceInformationEditCollection">module informations object</see>.
  /// </summary>
  public class ServiceInformationEditCollectionDal : ListDalBase<ServiceInformationEditCollection, ServiceInformationEdit, ServiceInformationEntity, OpcModel> { }
}
