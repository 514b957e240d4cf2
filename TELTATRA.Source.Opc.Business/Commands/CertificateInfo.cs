using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace TELTATRA.Source.Opc.Business.Commands
{
    /// <summary>
    /// An OPC UA server certificate as the runtime lists it, and whether it is trusted. The columns
    /// of the certificate list are read from the certificate itself (<see cref="RawData"/>).
    /// </summary>
    [DataContract]
    public class CertificateInfo
    {
        private X509Certificate2 _certificate;

        [DataMember] public string SubjectName { get; set; }
        [DataMember] public string Thumbprint { get; set; }
        [DataMember] public DateTime ExpiresOn { get; set; }
        [DataMember] public bool IsTrusted { get; set; }
        /// <summary>The DER encoding of the certificate.</summary>
        [DataMember] public byte[] RawData { get; set; }

        public int Version => Certificate.Version;
        public string SerialNumber => Certificate.SerialNumber;
        public string IssuerName => Certificate.Issuer;
        public DateTime TimeValidFrom => Certificate.NotBefore;
        public DateTime TimeValidTo => Certificate.NotAfter;
        public string ValidFromRaw => Certificate.GetEffectiveDateString();
        public string ValidToRaw => Certificate.GetExpirationDateString();
        public string ApplicationUris => string.Join(", ", AlternativeNames(0x86));
        public string IpAddresses => string.Join(", ", AlternativeNames(0x87, 0x82));
        public string SummaryApplicationUrl => AlternativeNames(0x86).FirstOrDefault();
        public string SummaryIp => AlternativeNames(0x87, 0x82).FirstOrDefault();

        private X509Certificate2 Certificate => _certificate ?? (_certificate = new X509Certificate2(RawData));

        /// <summary>
        /// The subject alternative names with the given GeneralName tags ([2] DNS name 0x82, [6] URI
        /// 0x86, [7] IP address 0x87), read from the DER of the extension (Mono formats URIs and IP
        /// addresses as unknown).
        /// </summary>
        private IEnumerable<string> AlternativeNames(params int[] tags)
        {
            var der = Certificate.Extensions["2.5.29.17"]?.RawData ?? new byte[2];
            for (int i = 1, length = Length(der, ref i); i < der.Length; i += length)
            {
                int tag = der[i++];
                length = Length(der, ref i);
                if (tags.Contains(tag))
                {
                    yield return tag == 0x87 ? new IPAddress(der.Skip(i).Take(length).ToArray()).ToString() : Encoding.ASCII.GetString(der, i, length);
                }
            }
        }

        /// <summary>Reads a DER length at <paramref name="i"/> and moves past it.</summary>
        private static int Length(byte[] der, ref int i)
        {
            int length = der[i++];
            if (length < 0x80)
            {
                return length;
            }
            var value = 0;
            for (var count = length & 0x7F; count > 0; count--)
            {
                value = value << 8 | der[i++];
            }
            return value;
        }
    }
}
