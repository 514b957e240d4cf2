namespace TELTATRA.Source.Opc.DataAccess.EF.CommonCertificate
{
  using Business.Sources;
  using DataCore.EF;
  using Entities;
  
  /// <summary>
  /// The EF data access layer for the <see cref="CommonCertificateEdit">CommonCertificate object</see>.
  /// </summary>
  public class CommonCertificateEditDal : EditDalBase<CommonCertificateEdit, CommonCertificateEntity, OpcModel> { }
}
