/*
 * WCF service contract offering two certificate operations remotely: fetching all certificate
 * infos and trusting one of them.
 */
using System.Collections.Generic;
using System.ServiceModel;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.Source.Opc.Business.Commands;

namespace TELTATRA.Source.Opc.Runtime.Contracts
{
	[ServiceContract]
	public interface ICertificateService
	{
		[OperationContract]
		GenericResult<List<CertificateInfo>> FetchAllCertificateInfos();

		[OperationContract]
		GenericResult TrustCertificate(CertificateInfo certificateInfo);
	}
}
