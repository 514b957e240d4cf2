/*
 * Holds certificate validation settings as flat columns: whether any, SHA-1 signed or
 * user-accepted certificates pass, and the minimum key size.
 */
using TELTATRA.DataCore.EF;

namespace TELTATRA.Source.Opc.DataAccess.EF.Entities
{
    public class CommonCertificateEntity : Win911EntityBase
    {
        public bool AcceptAnyCertificate { get; set; }

        public bool AllowSha1SignedCertificates { get; set; }

        public bool AllowUserAcceptCertificate { get; set; }

        public int MinimumCertificateKeySize { get; set; }
    }
}
