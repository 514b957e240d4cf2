/*
 * Exposes certificate listing and trusting as a service by forwarding each call to an
 * ICertificateHelper, which is built on first use unless one was assigned through the
 * CertificateHelper property beforehand.
 */
using System.ServiceModel;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.Source.Opc.Business.Commands;
using TELTATRA.Source.Opc.Runtime.Contracts;
using TELTATRA.Source.Opc.Runtime.Helpers;

namespace TELTATRA.Source.Opc.Runtime.Services
{
    public class CertificateService : ICertificateService
    {
        private ICertificateHelper _certificateHelper;

        public ICertificateHelper CertificateHelper
        {
            // Creates the default helper only on the first read, so a helper assigned through the
            // setter before any call means the default is never built.
            get => _certificateHelper ?? (_certificateHelper = new CertificateHelper());
            set { _certificateHelper = value; }
        }

        public GenericResult<System.Collections.Generic.List<CertificateInfo>> FetchAllCertificateInfos()
        {
            return CertificateHelper.LoadCertificates();
        }

        public GenericResult TrustCertificate(CertificateInfo certificateInfo)
        {
            return CertificateHelper.TrustCertificate(certificateInfo);
        }
    }
}
