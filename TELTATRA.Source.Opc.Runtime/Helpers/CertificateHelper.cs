/*
 * Builds a list of the certificates found in the OPC UA directory stores, and lets a caller trust
 * one of them by copying it into the trusted store. LoadCertificates clears and refills three
 * pieces of shared state: the certificate collection used for thumbprint lookups, the
 * CertificateInfo views keyed by thumbprint, and the accumulated per-store error text.
 * TrustCertificate depends on that state and reloads once when a thumbprint is not found. Store
 * paths come from the application manifest in the shared EasyUAClient engine parameters, with
 * fixed defaults when the manifest leaves them empty.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using Opc.Ua;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.BusinessCore.Logging;
using TELTATRA.Source.Opc.Business.Commands;
using TELTATRA.BusinessCore.Helpers;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.Source.Opc.Business.Resources;
using TELTATRA.Source.Opc.Runtime.Contracts;
using OpcLabs.EasyOpc.UA;
using OpcLabs.EasyOpc.UA.Engine;
using LogType = TELTATRA.BusinessCore.Helpers.LogType;

namespace TELTATRA.Source.Opc.Runtime.Helpers
{
    public class CertificateHelper : ICertificateHelper
    {
        private ILogger _logger;
        /// <summary>
        /// Holds the certificates themselves; FindByThumbprint on this collection both rejects
        /// duplicates during loading and resolves the certificate to trust.
        /// </summary>
        private readonly CertificateIdentifierCollection _identifiers = new CertificateIdentifierCollection();
        /// <summary>
        /// The view objects returned to callers, one per thumbprint.
        /// </summary>
        private readonly ConcurrentDictionary<string, CertificateInfo> _certificateInfos = new ConcurrentDictionary<string, CertificateInfo>();
        /// <summary>
        /// Collects one line for each store that failed to open or enumerate; the text is returned
        /// as the message of an otherwise successful load.
        /// </summary>
        private readonly StringBuilder _errors = new StringBuilder();
        public ILogger Logger
        {
            // Created lazily on first read; assigning null makes the next read create a new
            // RuntimeLogger.
            get { return _logger ?? (_logger = new RuntimeLogger()); }
            set { _logger = value; }
        }
        public GenericResult<List<CertificateInfo>> LoadCertificates()
        {
            try
            {
                // All three are reset together so that a reload never mixes entries from an
                // earlier pass.
                _identifiers.Clear();
                _certificateInfos.Clear();
                _errors.Clear();

                var listOfStores = GetListOfStores();
                foreach (string store in listOfStores)
                {
                    var certificateStoreId = new CertificateStoreIdentifier
                    {
                        StoreType = CertificateStoreType.Directory,
                        StorePath = store
                    };
                    // A failing store is recorded in _errors and the loop moves on to the next
                    // store.
                    LoadCertificateFromStore(certificateStoreId);
                }
            }
            catch (Exception exception)
            {
                Logger.LogException(exception, LoggingCategory.GENERAL, "Error while fetching certificate information.");
                // Only failures outside the per-store handling end up here as a failed result, for
                // example an error while building the store list.
                return new GenericResult<List<CertificateInfo>>(exception);
            }
            // The load succeeds even if some stores failed, and their messages travel in the error
            // text. Example: one unreadable store out of three yields the certificates of the
            // other two plus one error line.
            return new GenericResult<List<CertificateInfo>>(true, _errors.ToString())
            {
                Result = _certificateInfos.Values.ToList()
            };
        }
        public GenericResult TrustCertificate(CertificateInfo certificateInfoView)
        {
            if (certificateInfoView == null)
            {
                return new GenericResult(OpcStringResources.Error_CertificateInfoViewObjectIsNullOrEmpty);
            }

            // _identifiers is filled only by LoadCertificates, so on a first call, or after the
            // stores have changed, the lookup can miss.
            var certificate = _identifiers.FindByThumbprint(certificateInfoView.Thumbprint);
            if (certificate == null)
            {
                // Reloads once; this also rebuilds _certificateInfos and _errors, and the reload's
                // own result is ignored.
                LoadCertificates();
                certificate = _identifiers.FindByThumbprint(certificateInfoView.Thumbprint);
                if (certificate == null)
                {
                    return new GenericResult(String.Format(OpcStringResources.Error_UnableFindCertificateWithName, certificateInfoView.SubjectName, certificateInfoView.Thumbprint));
                }
            }

            return TrustSelectedCertificate(certificate);
        }

        private List<string> GetListOfStores()
        {
            var listOfStores = new List<string>
            {
                CertStoreConstants.Win911ApplicationCertsDefaultStorePath, //DEFAULT_TRUSTED_STORE_PATH
                CertStoreConstants.Win911MachineCertsDefaultStorePath, //DEFAULT_STORE_PATH
                CertStoreConstants.Win911RejectedCertDefaultStorePath, //DEFAULT_REJECTED_STORE_PATH
            };

            // Move the trusted store from the manifest to the front (if not default)
            var trustedStorePath = GetTrustedStorePath();
            // Order matters because AddCertificateToCollection keeps only the first copy of each
            // thumbprint. Example: a certificate in both the trusted and the rejected store is
            // seen first in the trusted store, so it is listed with IsTrusted true. An index of -1
            // (path not in the list) or 0 (already first) leaves the order unchanged.
            var instanceTrustedStoreIndex = listOfStores.IndexOf(trustedStorePath);
            if (instanceTrustedStoreIndex > 0)
            {
                listOfStores.RemoveAt(instanceTrustedStoreIndex);
                listOfStores.Insert(0, trustedStorePath);
            }
            return listOfStores;
        }

        private void LoadCertificateFromStore(CertificateStoreIdentifier certificateStoreId)
        {
            // StoreType and StorePath must both be set before OpenStore; an incomplete identifier
            // is logged and skipped without adding to _errors.
            if (certificateStoreId == null || string.IsNullOrEmpty(certificateStoreId.StoreType) || string.IsNullOrEmpty(certificateStoreId.StorePath))
            {
                Logger.Log(LogType.ERROR, LoggingCategory.GENERAL, "Certificate store path or type is null or empty");
                return;
            }
            try
            {
                // An ordinal string comparison with the manifest path decides IsTrusted for every
                // certificate from this store.
                var isTrusted = certificateStoreId.StorePath.Equals(GetTrustedStorePath());
                // The using block disposes the store even when enumeration throws.
                using (var store = certificateStoreId.OpenStore())
                {
                    foreach (var certificate in store.Enumerate())
                    {
                        AddCertificateToCollection(certificate, isTrusted);
                    }
                }
            }
            catch (Exception exception)
            {
                var errorEntry = string.Format(OpcStringResources.Error_FetchingCertificate,
                    certificateStoreId.StorePath);
                _errors.AppendLine(errorEntry);
                Logger.LogException(exception, LoggingCategory.GENERAL, "Error fetching certificate from certificate store with path " + certificateStoreId.StorePath);
            }
        }

        private void AddCertificateToCollection(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate, bool isTrusted)
        {
            if (certificate == null || string.IsNullOrEmpty(certificate.Thumbprint))
            {
                Logger.Log(LogType.ERROR, LoggingCategory.GENERAL, "Certificate is not added to collection. Certificate is null or Thumbprint is null or empty.");
                return;
            }

            // Earlier stores win: a repeated thumbprint from a later store is logged and skipped.
            if (_identifiers.FindByThumbprint(certificate.Thumbprint) != null)
            {
                Logger.Log(LogType.ERROR, LoggingCategory.GENERAL, "Certificate is not added to collection. Certificate is already added to the collection.");
                return;
            }

            _identifiers.Add(certificate);

            var certificateInfo = new CertificateInfo
            {
                SubjectName = certificate.Subject,
                Thumbprint = certificate.Thumbprint,
                ExpiresOn = certificate.NotAfter,
                IsTrusted = isTrusted,
                RawData = certificate.RawData
            };

            // Because duplicates return earlier, this call normally just adds; the update delegate
            // would replace the entry with the new view.
            _certificateInfos.AddOrUpdate(certificate.Thumbprint, certificateInfo, (s, info) => certificateInfo);
        }


        /// <summary>
        /// Adds the certificate to the trusted store, as defined inside UAManifest.xml
        /// </summary>
        private GenericResult TrustSelectedCertificate(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
        {
            var trustedStorePath = GetTrustedStorePath();

            CertificateStoreIdentifier
                trustStoreId = new CertificateStoreIdentifier { StorePath = trustedStorePath, StoreType = CertificateStoreType.Directory };
            // Opened outside the try, so an exception while opening reaches the caller; once the
            // store is open, the finally block closes it whether Add succeeds or not.
            ICertificateStore trustStore = trustStoreId.OpenStore();
            try
            {
                trustStore.Add(certificate);
            }
            catch(Exception exception)
            {
                Logger.LogException(exception, LoggingCategory.GENERAL, "Error occurred when removing certificate from Rejected store. " + Environment.NewLine +
                    " Please move the certificate with Name: " + certificate.Subject + " Thumbprint: " + certificate.Thumbprint + " " + Environment.NewLine +
                    " from: " + GetWellKnownStorePath(GetRejectedStorePath()) + " to: " + GetWellKnownStorePath(trustedStorePath) + ".");

                // The error message gives the certificate's identity and both store paths in
                // display form, so the certificate can be moved by hand.
                return new GenericResult(String.Format(OpcStringResources.Error_TrustingCertificate,
                    certificate.Subject , certificate.Thumbprint, GetWellKnownStorePath(GetRejectedStorePath()), GetWellKnownStorePath(trustedStorePath)));
            }
            finally
            {
                trustStore.Close();
            }

            // Adding to the trusted store does not touch _certificateInfos; the IsTrusted flag
            // there changes only on the next LoadCertificates.
            return new GenericResult(true);
        }

        private string GetTrustedStorePath()
        {
            // The cast assumes the shared engine parameters are UAClientServerEngineParameters,
            // and any other type throws InvalidCastException. The warning below is logged on every
            // call that finds the path empty.
            var trustedStorePath = ((UAClientServerEngineParameters)EasyUAClient.SharedParameters.EngineParameters).ApplicationParameters.ApplicationManifest.InstanceTrustedStorePath;
            if (!string.IsNullOrEmpty(trustedStorePath))
            {
                return trustedStorePath;
            }
            Logger.Log(LogType.WARNING, LoggingCategory.GENERAL, "Error trying to retrieve store path. Falling back to the well known store path %CommonApplicationData%\\TELTATRA Software\\CertificateStores\\UA Applications");
            return CertStoreConstants.Win911ApplicationCertsDefaultStorePath;
        }

        private string GetRejectedStorePath()
        {
            // Used only to build the display paths in the trust error.
            var rejectedStorePath = ((UAClientServerEngineParameters)EasyUAClient.SharedParameters.EngineParameters).ApplicationParameters.ApplicationManifest.RejectedStorePath;
            if (!string.IsNullOrEmpty(rejectedStorePath))
            {
                return rejectedStorePath;
            }
            Logger.Log(LogType.WARNING, LoggingCategory.GENERAL, "Error trying to retrieve store path. Falling back to the well known store path %CommonApplicationData%\\TELTATRA Software\\CertificateStores\\RejectedCertificates");
            return CertStoreConstants.Win911RejectedCertDefaultStorePath;
        }

        /// <summary>
        /// Certificate store paths from manifest xml will contain CommonApplicationData, if it falls back to using the well known path, it will use ProgramData
        /// </summary>

        private static string GetWellKnownStorePath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }

            // Example: "%CommonApplicationData%\Stores\Trusted" becomes
            // "%ProgramData%\Stores\Trusted"; a path without that token is returned unchanged, and
            // null or empty input comes back as it was.
            return path.Replace("%CommonApplicationData%", "%ProgramData%");
        }
    }
}
