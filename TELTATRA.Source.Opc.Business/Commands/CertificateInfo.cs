using System;
using System.Runtime.Serialization;

namespace TELTATRA.Source.Opc.Business.Commands
{
    /// <summary>
    /// An OPC UA server certificate as the runtime lists it, and whether it is trusted.
    /// </summary>
    [DataContract]
    public class CertificateInfo
    {
        [DataMember] public string SubjectName { get; set; }
        [DataMember] public string Thumbprint { get; set; }
        [DataMember] public DateTime ExpiresOn { get; set; }
        [DataMember] public bool IsTrusted { get; set; }
    }
}
