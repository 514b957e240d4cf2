/*
 * Lists certificates in a grid and lets the user trust the selected one. Both actions raise the
 * busy indicator through StartBusy, run a command, and then lower it through StopBusy. On failure
 * they show a dialog built from the command's error or, when that is empty, from its result
 * reason. A successful trust calls the reload handler, so the grid is rebuilt from a fresh fetch.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using Csla.Core;
using Telerik.Windows.Controls;
using TELTATRA.Source.Opc.Business.Commands;
using TELTATRA.Source.Opc.UI.WPF.Resources;

namespace TELTATRA.Source.Opc.UI.WPF.Source.Controls
{
    public partial class CertificateControl
    {
        /// <summary>
        /// Bound through DataContext = this; the reload handler clears and refills this same
        /// instance instead of replacing it, so the grid keeps its binding.
        /// </summary>
        public ObservableCollection<CertificateViewModel> Certificates { get; set; } = new ObservableBindingList<CertificateViewModel>();

        public CertificateControl()
        {
            InitializeComponent();

            DataContext = this;

            // Loaded is never unsubscribed here, so the list is fetched again each time WPF raises
            // Loaded, such as when the control is re-added to the visual tree.
            Loaded += (sender, args) =>
            {
                ReloadCertificatesBtn_OnClick(null, null);
            };
        }

        private async void ReloadCertificatesBtn_OnClick(object sender, RoutedEventArgs e)
        {
            await StartBusy();

            // Cleared before the fetch, so a failed fetch leaves the grid empty rather than
            // showing stale entries.
            Certificates.Clear();
            var fetchResponse = await FetchCertificatesCommand.ExecuteAsync();
            if (fetchResponse.Succeeded && fetchResponse.Result.Success)
            {
                foreach (var certificateInfo in fetchResponse.Result.CertificateInfos)
                {
                    Certificates.Add(new CertificateViewModel(certificateInfo));
                }

                await StopBusy();
            }
            else
            {
                await StopBusy();
                var errorMessage = string.IsNullOrEmpty(fetchResponse.Error) ? fetchResponse.Result.Reason : fetchResponse.Error;
                PresentationCore.Helpers.DialogHelper.DisplayDialog(OpcStringResources.Label_LoadingCertificates, string.Format(OpcStringResources.Error_LoadingCertificates, errorMessage));
            }
        }

        private async void TrustCertificate_OnClick(object sender, RoutedEventArgs e)
        {
            var selectedItem = CertificatesGridView.SelectedItem;
            if (selectedItem is not CertificateViewModel certificateViewModel)
            {
                return;
            }

            await StartBusy(false);
            var trustResponse = await TrustCertificateCommand.ExecuteAsync(certificateViewModel.Certificate);

            if (trustResponse.Succeeded && trustResponse.Result.Success)
            {
                // The reload below replaces every view model, so this update only affects the
                // display until the new list arrives.
                certificateViewModel.UpdateIsTrusted(true);
                await StopBusy();
                ReloadCertificatesBtn_OnClick(null, null);
            }
            else
            {
                await StopBusy();
                var errorMessage = string.IsNullOrEmpty(trustResponse.Error) ? trustResponse.Result.Reason : trustResponse.Error;
                PresentationCore.Helpers.DialogHelper.DisplayDialog(OpcStringResources.Label_ErrorTrusting, string.Format(OpcStringResources.Error_TrustingCertificate, errorMessage));
            }
        }

        /// <summary>
        /// Both busy helpers wait 500 ms, so each load or trust takes about a second longer than
        /// the command itself.
        /// </summary>
        private async Task StopBusy()
        {
            RefreshIndicator.IsBusy = false;
            await Task.Delay(500);
        }

        private async Task StartBusy(bool refreshingCertificate = true)
        {
            RefreshIndicator.BusyContent = refreshingCertificate ? OpcStringResources.Label_BusyLoadingCertificates : OpcStringResources.Label_ProcessingTrustRequest;
            RefreshIndicator.IsBusy = true;
            await Task.Delay(500);
        }
    }
}
