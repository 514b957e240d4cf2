/*
 * Wraps a CertificateInfo for the grid. IsTrusted reads through to it, and UpdateIsTrusted writes
 * the flag on that same CertificateInfo and raises change notification so bound views refresh.
 */
using Telerik.Windows.Controls;
using TELTATRA.Source.Opc.Business.Commands;

namespace TELTATRA.Source.Opc.UI.WPF.Source.Controls
{
    public class CertificateViewModel : ViewModelBase
    {
        public CertificateInfo Certificate { get; }

        public bool IsTrusted => Certificate.IsTrusted;

        public CertificateViewModel(CertificateInfo certificate)
        {
            Certificate = certificate;
        }

        public void UpdateIsTrusted(bool isTrusted)
        {
            Certificate.IsTrusted = isTrusted;
            OnPropertyChanged(nameof(IsTrusted));
        }
    }
}
