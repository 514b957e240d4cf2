/*
 * Holds paths for certificate stores. There are four directory paths under a shared OPC folder and
 * four matching ones under the application's own folder, each beginning with the
 * %CommonApplicationData% placeholder. Three further paths point into the Windows LocalMachine
 * certificate stores. Every set covers the default machine store, UA applications and UA
 * certificate authorities, and the directory sets add a folder for rejected certificates.
 * DirectoryStoreType names the store type for the folder-based paths.
 */
namespace TELTATRA.Source.Opc.Runtime.Helpers
{
	public static class CertStoreConstants
	{
		public const string DirectoryStoreType = "Directory";
		public const string MachineCertsDefaultStorePath = @"%CommonApplicationData%\OPC Foundation\CertificateStores\MachineDefault";
		public const string ApplicationCertsDefaultStorePath = @"%CommonApplicationData%\OPC Foundation\CertificateStores\UA Applications";
		public const string UaCertAuthoritiesCertsDefaultStorePath = @"%CommonApplicationData%\OPC Foundation\CertificateStores\UA Certificate Authorities";
		public const string RejectedCertDefaultStorePath = @"%CommonApplicationData%\OPC Foundation\CertificateStores\RejectedCertificates";

		public const string WindowsDefaultCertStorePath = "LocalMachine\\My";
		public const string WindowsUaApplicationsDefaultCertStorePath = "LocalMachine\\UA Applications";
		public const string WindowsUaCertAuthoritiesDefaultCertStorePath = "LocalMachine\\UA Certificate Authorities";
		
		public const string Win911MachineCertsDefaultStorePath = @"%CommonApplicationData%\TELTATRA Software\CertificateStores\MachineDefault";
		public const string Win911ApplicationCertsDefaultStorePath = @"%CommonApplicationData%\TELTATRA Software\CertificateStores\UA Applications";
		public const string Win911UaCertAuthoritiesCertsDefaultStorePath = @"%CommonApplicationData%\TELTATRA Software\CertificateStores\UA Certificate Authorities";
		public const string Win911RejectedCertDefaultStorePath = @"%CommonApplicationData%\TELTATRA Software\CertificateStores\RejectedCertificates";
	}
}
