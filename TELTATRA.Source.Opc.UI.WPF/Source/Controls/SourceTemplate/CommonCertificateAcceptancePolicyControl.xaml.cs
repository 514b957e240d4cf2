/*
 * Edits the certificate acceptance settings held in a CommonCertificateEdit, in a dialog hosted in
 * a RadWindow. On first load it fetches the CommonCertificateEdit records and uses the first one,
 * creating a new one when there are none. It then copies that object's values into the checkboxes
 * and the key-size combo box. OK writes the controls back into the object and saves it, while a
 * load failure shows a dialog whose confirmation closes the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Telerik.Windows.Controls;
using TELTATRA.BusinessCore.Business;
using TELTATRA.BusinessCore.Enumerations;
using TELTATRA.BusinessCore.Helpers;
using TELTATRA.BusinessCore.Logging.Enumerations;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.PresentationCore.Enumerations;
using TELTATRA.PresentationCore.Helpers;
using TELTATRA.Source.Opc.Business.Sources;
using OpcStringResources = TELTATRA.Source.Opc.Business.Resources.OpcStringResources;

namespace TELTATRA.Source.Opc.UI.WPF.Source.Controls.SourceTemplate
{
    public partial class CommonCertificateAcceptancePolicyControl
    {
        /// <summary>
        /// Null until HandleLoaded succeeds; after that, OkBtn_OnClick writes to and saves this
        /// same object.
        /// </summary>
        private CommonCertificateEdit _commonCertificateEdit;

        /// <summary>
        /// The combo box index maps straight into this list, so its order ties the selection to the
        /// saved key size: index 2 means 2048.
        /// </summary>
        public List<int> MinimumCertificateKeySize { get; } = new List<int> { 0, 1024, 2048, 4096 };

        public CommonCertificateAcceptancePolicyControl()
        {
            InitializeComponent();
            DataContext = this;

            Loaded += HandleLoaded;
        }

        public async void HandleLoaded(object sender, EventArgs e)
        {
            // Unsubscribed first, so a later Loaded event does not fetch or create the record
            // again.
            Loaded -= HandleLoaded;

            var getCommonCertificateEditResponse = await Win911BusinessListBase<CommonCertificateEditCollection, CommonCertificateEdit>.FetchAllAsync(FetchCallbackOn.LocalThread);
            if (!getCommonCertificateEditResponse.Succeeded)
            {
                DialogHelper.DisplayDialog(OpcStringResources.Message_Error, string.Format(OpcStringResources.Error_UnableToLoadCommonCertificate, getCommonCertificateEditResponse.Error),
                    DialogStyle.Ok, (_, __) => Close());

                return;
            }

            // Only the first record is used, and any further ones are ignored.
            _commonCertificateEdit = getCommonCertificateEditResponse.Result?.FirstOrDefault();
            if (_commonCertificateEdit is null)
            {
                var createCommonCertificateResponse = await Win911BusinessBase<CommonCertificateEdit>.CreateAsync();
                if (!createCommonCertificateResponse.Succeeded)
                {
                    DialogHelper.DisplayDialog(OpcStringResources.Message_Error, string.Format(OpcStringResources.Error_UnableToLoadCommonCertificate, createCommonCertificateResponse.Error),
                        DialogStyle.Ok, (_, __) => Close());

                    return;
                }

                _commonCertificateEdit = createCommonCertificateResponse.Result;
            }

            AcceptAnyCertificateCheckBox.IsChecked = _commonCertificateEdit.AcceptAnyCertificate;
            AllowSha1SignedCertificatesCheckBox.IsChecked = _commonCertificateEdit.AllowSha1SignedCertificates;
            AllowUserAcceptCertificateCheckBox.IsChecked = _commonCertificateEdit.AllowUserAcceptCertificate;
            var index = MinimumCertificateKeySize.IndexOf(_commonCertificateEdit.MinimumCertificateKeySize);
            // An unlisted stored size falls back to 1024: a stored 3072 gives IndexOf -1, so the
            // box selects index 1.
            MinimumCertificateKeySizeComboBox.SelectedIndex = index >= 0 ? index : MinimumCertificateKeySize.IndexOf(1024);
        }

        private async void OkBtn_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // GetValue maps an indeterminate (null) checkbox to false.
                _commonCertificateEdit.AcceptAnyCertificate = GetValue(AcceptAnyCertificateCheckBox);
                _commonCertificateEdit.AllowSha1SignedCertificates = GetValue(AllowSha1SignedCertificatesCheckBox);
                _commonCertificateEdit.AllowUserAcceptCertificate = GetValue(AllowUserAcceptCertificateCheckBox);
                _commonCertificateEdit.MinimumCertificateKeySize = MinimumCertificateKeySize[MinimumCertificateKeySizeComboBox.SelectedIndex];

                // If saving throws, the window stays open, the message is logged and shown, and
                // the edited values stay on the object for another attempt.
                await _commonCertificateEdit.SaveAsync();
                Close();
            }
            catch (Exception exception)
            {
                Logger.Log(LogType.Error, exception.Message);
                DialogHelper.DisplayDialog(OpcStringResources.Message_Error, string.Format(OpcStringResources.Message_ErrorSaving, exception.Message), DialogStyle.Ok);
            }
        }

        private bool GetValue(System.Windows.Controls.CheckBox checkBox) => checkBox.IsChecked == true;

        private void CancelBtn_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Close()
        {
            RadWindow.GetParentRadWindow(this).Close();
        }
    }
}
