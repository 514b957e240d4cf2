namespace TELTATRA.Source.Opc.DataAccess.EF.CommonCertificate
{
  using Business.Sources;
  using DataCore.EF;
  using Entities;

  /// <summary>
  /// The EF data access layer for the <see cref="CommonCertificateEditCollection">CommonCertificates object</see>.
  /// </summary>
  public class CommonCertificateEditCollectionDal : ListDalBase<CommonCertificateEditCollection, CommonCertificateEdit, CommonCertificateEntity, OpcModel> { }
}
