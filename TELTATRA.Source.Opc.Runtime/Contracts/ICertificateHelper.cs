/*
 * Loads certificate infos and trusts a given certificate, returning GenericResult outcomes and
 * logging through a settable logger.
 */
using System.Collections.Generic;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.Source.Opc.Business.Commands;

namespace TELTATRA.Source.Opc.Runtime.Contracts
{
	public interface ICertificateHelper
	{
		ILogger Logger { get; set; }
		GenericResult<List<CertificateInfo>> LoadCertificates();
		GenericResult TrustCertificate(CertificateInfo certificateInfoView);
	}
}
