/*
 * Code-behind for an OPC source edit section that copies a chosen certificate file path and the
 * typed password into the model of its SourceEditVm data context. Each handler acts only when
 * DataContext is a SourceEditVm, and otherwise the input is not stored.
 */
using Csla;
using Csla.Xaml;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using TELTATRA.BusinessCore.Helpers;
using TELTATRA.PresentationCore.Controls;
using TELTATRA.Source.Opc.Business.Sources;

namespace TELTATRA.Source.Opc.UI.WPF.Source.Sections
{
    /// <summary>
    /// Interaction logic for SourceEditSection.xaml
    /// </summary>
    public partial class SourceEditSection : NavigationControlBase
    {
        /// <summary>
        /// One dialog instance serves every browse for this control's lifetime, and its filter
        /// restricts the choice to .cer files.
        /// </summary>
        readonly OpenFileDialog _openFileDialog = new OpenFileDialog()
        {
            Filter = "CERT files (*.cer) | *.cer",
            FilterIndex = 1
        };

        public SourceEditSection()
        {
            InitializeComponent();
        }

        void BrowseFile(object sender, RoutedEventArgs e)
        {
            try
            {
                // ShowDialog returns a nullable bool, and only true writes the path, so a
                // cancelled dialog leaves the model's FileName unchanged.
                if (_openFileDialog.ShowDialog() == true)
                {
                    if (DataContext is SourceEditVm vm)
                    {
                        vm.Model.FileName = _openFileDialog.FileName;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Exceptions are logged and swallowed, so a failure while browsing does not
                // propagate out of the click handler.
                Logger.Log(LogType.Error, $"{ex}");
            }
        }

        /// <summary>
        /// A password is not bindable, so each change typed into the password box is written to the
        /// model here.
        /// </summary>
        void PasswordTextBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // The OriginalSource check takes the password from the PasswordBox that raised the
            // event.
            if (DataContext is SourceEditVm vm && vm.Model != null && e.OriginalSource is PasswordBox passwordBox)
            {
                vm.Model.Password = passwordBox.Password;
            }
        }
    }
}
