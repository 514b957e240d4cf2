/*
 * Exports the OPC source management workspace under "/Alarming/OPC" with SourceWorkspaceInfo as
 * its info type. The constructor builds one SourceEditForm, which serves as both the edit form and
 * the view form, and forwards its navigation requests. It relabels the delete button and turns on
 * a test button. Clicking that button copies the current source's connection settings into a
 * ConnectionDto, runs TestConnectionCommand asynchronously and shows the reason in an alert styled
 * by the outcome.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Telerik.Windows.Controls;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.Source.Opc.Business;
using TELTATRA.Source.Opc.Business.Commands;
using TELTATRA.Source.Opc.Business.DTOs;
using TELTATRA.Source.Opc.Business.Licensing;
using TELTATRA.Source.Opc.Business.Sources;
using TELTATRA.Source.Opc.UI.WPF.Resources;
using TELTATRA.PresentationCore.Attributes;
using TELTATRA.PresentationCore.Controls;
using TELTATRA.PresentationCore.Interfaces;
using TELTATRA.PresentationCore.Resources;
using TELTATRA.PresentationCore.Workspaces;

namespace TELTATRA.Source.Opc.UI.WPF.Source
{
    [EditorWorkspaceExport(Path = "/Alarming/OPC", PathRank = 1000, WorkspaceInfoType = typeof(SourceWorkspaceInfo))]
    public class SourceManagementWorkspace : ManagementWorkspace<LicenseView>
    {
        /// <summary>
        /// Set in the constructor, so it refers to the most recently created workspace.
        /// </summary>
        public static   SourceManagementWorkspace   Instance;
        private readonly SourceEditForm                 _editForm;

        public override string Module => "OPC";

        public SourceManagementWorkspace() : base(LicenseInfo.Singleton)
        {
            Instance = this;

            _editForm = new SourceEditForm();
            // Navigation requests from the form are re-raised as this workspace's own.
            _editForm.NavigationRequested += (o, e) => { OnNavigationRequested(e); };

            CollectionEditor                = new SourceCollectionEditor();
            // The same form instance serves as both edit and view form, so both modes share one
            // state.
            EditorForm                      = new EditorForm(true) {EditForm = _editForm, ViewForm = _editForm };

            HasCopyButton = false;

            SetupDeleteButton();
            SetupTestButton();
        }

        //--------------------------------------------------------------------------------------------------

        public override void OnNavigatedTo()
        {
            base.OnNavigatedTo();
            // The base navigation runs first, then the form is notified.
            _editForm.OnNavigatedTo();
        }

        //--------------------------------------------------------------------------------------------------
        // in the absence of ability to override resources or to use other ways of aliasing Delete to whatever is needed
        // we set it up manually

        void SetupDeleteButton()
        {
            DeleteButton.Content = OpcStringResources.Label_DeleteSource;
        }

        //--------------------------------------------------------------------------------------------------

        void SetupTestButton()
        {
            TestButton.Content = StringResources.Label_TestConnection;
            TestButton.Click  += BtnTestConnection_Click;
            TestButton.Visibility = Visibility.Visible;

            // Enables the button from the DataContext's CanTestConnection. The fallback of false
            // keeps it disabled while that path can't be resolved.
            var binding = new Binding("CanTestConnection") { Mode = BindingMode.OneWay, FallbackValue = false };
            TestButton.SetBinding(IsEnabledProperty, binding);
        }

        //--------------------------------------------------------------------------------------------------

        private async void BtnTestConnection_Click(object sender, RoutedEventArgs eventArgs)
        {
            var viewModel = DataContext as SourceEditVm;

            // Without a source model there is nothing to test, and the busy flag is left
            // untouched.
            if (viewModel?.Model == null)
                return;

            viewModel.IsBusyTesting = true;
            viewModel.IsBusyTestingContent = OpcStringResources.BusyContent_TestingConnection;
            // The DTO is a snapshot taken before the await, so later edits do not affect this
            // test.
            GenericResult<TestConnectionCommand> commandResult = await TestConnectionCommand.ExecuteAsync(GetConnectionDto(viewModel));

            if (commandResult.Succeeded)
            {
                DialogParameters window = new DialogParameters
                {
                    OkButtonContent = StringResources.Command_OK,
                    Content = new System.Windows.Controls.TextBlock()
                    {
                        TextWrapping = TextWrapping.Wrap,
                        MaxWidth = 360,
                        Text = commandResult.Result.Reason,
                        VerticalAlignment = VerticalAlignment.Center
                    },
                    Header = StringResources.Label_ConnectionResult,
                    Owner = this
                };

                // The result is a nullable bool. True gives the success style, false the error
                // style, and null keeps the default style.
                if (commandResult.Result.Result == true)
                {
                    window.ContentStyle = Win911ThemeManager.AlertSuccessStyle;
                }
                else if (commandResult.Result.Result == false)
                {
                    window.ContentStyle = Win911ThemeManager.AlertErrorStyle;
                }

                // The busy flag is cleared before the alert is shown. The final assignment also
                // clears it when the command did not succeed and no dialog appears.
                viewModel.IsBusyTesting = false;
                RadWindow.Alert(window);
            }

            viewModel.IsBusyTesting = false;
        }

        //--------------------------------------------------------------------------------------------------

        private ConnectionDto GetConnectionDto(SourceEditVm viewModel)
        {
            // Most values come from the model, but IsUAServer is read from the view model itself.
            ConnectionDto result = new ConnectionDto
            {
                SourceId                      = viewModel.Model.Id,
                SourceName                    = viewModel.Model.Name,
                IsUAServer                    = viewModel.IsUaServer,
                Machine                       = viewModel.Model.Machine,
                ServerAddress                 = viewModel.Model.ServerAddress,
                AuthenticationType            = viewModel.Model.Authentication,
                EndpointSelectionPolicyType   = viewModel.Model.EndpointSelectionPolicy,
                Username                      = viewModel.Model.Username,       
                Password                      = viewModel.Model.Password,
                FileName                      = viewModel.Model.FileName,
                MessageSecurityPreference     = viewModel.Model.MessageSecurityPreference,
                RejectObsoleteSecurityPolicies= viewModel.Model.RejectObsoleteSecurityPolicies,
                RequireAuthentication         = viewModel.Model.RequireAuthentication,
                RequireConfidentiality        = viewModel.Model.RequireConfidentiality,
                RequireIntegrity              = viewModel.Model.RequireIntegrity
            };

            return result;
        }
    }
}
