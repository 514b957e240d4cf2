using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Telerik.Windows.Controls;
using TELTATRA.PresentationCore.Commands;
using TELTATRA.PresentationCore.Controls;
using TELTATRA.PresentationCore.Licensing;
using TELTATRA.PresentationCore.Resources;
using TELTATRA.PresentationCore.ViewModels;

namespace TELTATRA.PresentationCore.Workspaces
{
    /// <summary>
    /// A module's configuration workspace: its collection editor and the Copy, Delete, Save,
    /// Refresh and Test buttons above the editor form of the current item, which a busy indicator
    /// covers while the item's view model works. The current item's view model is the workspace's
    /// data context.
    /// </summary>
    public abstract class ManagementWorkspace<TLicense> : NavigationControlBase where TLicense : class
    {
        private readonly StackPanel _toolbar = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(4) };
        private readonly Button _copyButton = NewButton(StringResources.Label_Copy);
        private CollectionEditorBase _collectionEditor;
        private EditorForm _editorForm;
        private INotifyPropertyChanged _viewModel;

        protected ManagementWorkspace(LicenseInfoBase<TLicense> licenseInfo)
        {
            ModuleLicenseInfo = licenseInfo;
            Win911ThemeManager.Apply();
            // The workspace is created on the UI thread: work from the background is posted there.
            BusinessCore.Extensions.Run.UIContext ??= System.Threading.SynchronizationContext.Current;

            var saveButton = NewButton(StringResources.Label_Save);
            saveButton.SetBinding(IsEnabledProperty, new Binding("IsValid") { Mode = BindingMode.OneWay, FallbackValue = false });
            var refreshButton = NewButton(StringResources.Label_Refresh);
            TestButton.Visibility = Visibility.Collapsed;

            _copyButton.Command = new AsyncCommand(() => CollectionEditor?.CopyAsync() ?? Task.CompletedTask);
            DeleteButton.Command = new AsyncCommand(() => CollectionEditor?.DeleteAsync() ?? Task.CompletedTask);
            saveButton.Command = new AsyncCommand(() => CollectionEditor?.SaveAsync() ?? Task.CompletedTask);
            refreshButton.Command = new AsyncCommand(() => CollectionEditor?.RefreshAsync() ?? Task.CompletedTask);

            _toolbar.Children.Add(new ContentControl());
            _toolbar.Children.Add(_copyButton);
            _toolbar.Children.Add(DeleteButton);
            _toolbar.Children.Add(saveButton);
            _toolbar.Children.Add(refreshButton);
            _toolbar.Children.Add(TestButton);

            var panel = new DockPanel();
            DockPanel.SetDock(_toolbar, Dock.Top);
            panel.Children.Add(_toolbar);
            panel.Children.Add(BusyIndicator);
            Content = panel;
        }

        /// <summary>
        /// The module's licence.
        /// </summary>
        protected LicenseInfoBase<TLicense> ModuleLicenseInfo { get; }

        /// <summary>
        /// The module whose objects the workspace edits.
        /// </summary>
        public abstract string Module { get; }

        public Button DeleteButton { get; } = NewButton(StringResources.Label_Delete);

        /// <summary>
        /// A button for the module's own test; hidden until the module shows it.
        /// </summary>
        public Button TestButton { get; } = NewButton(StringResources.Label_TestConnection);

        public RadBusyIndicator BusyIndicator { get; } = new RadBusyIndicator();

        public bool HasCopyButton
        {
            get => _copyButton.Visibility == Visibility.Visible;
            set => _copyButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }

        public CollectionEditorBase CollectionEditor
        {
            get => _collectionEditor;
            set
            {
                if (_collectionEditor != null)
                {
                    _collectionEditor.CurrentViewModelChanged -= HandleCurrentViewModelChanged;
                }

                _collectionEditor = value;
                _toolbar.Children[0] = (UIElement)value ?? new ContentControl();
                if (value != null)
                {
                    value.CurrentViewModelChanged += HandleCurrentViewModelChanged;
                }
            }
        }

        public EditorForm EditorForm
        {
            get => _editorForm;
            set
            {
                _editorForm = value;
                BusyIndicator.Content = value;
            }
        }

        /// <summary>
        /// Lists the collection when the user comes to the workspace.
        /// </summary>
        public override async void OnNavigatedTo()
        {
            if (CollectionEditor != null)
            {
                await CollectionEditor.RefreshAsync();
            }
        }

        /// <summary>
        /// The current item's view model becomes the data context; its busy state shows in the
        /// busy indicator.
        /// </summary>
        private void HandleCurrentViewModelChanged(object sender, EventArgs e)
        {
            if (_viewModel != null)
            {
                _viewModel.PropertyChanged -= HandleViewModelPropertyChanged;
            }

            _viewModel = CollectionEditor.CurrentViewModel as INotifyPropertyChanged;
            if (_viewModel != null)
            {
                _viewModel.PropertyChanged += HandleViewModelPropertyChanged;
            }

            BusyIndicator.IsBusy = false;
            DataContext = CollectionEditor.CurrentViewModel;
        }

        private void HandleViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is IBusyViewModel && (e.PropertyName == nameof(IBusyViewModel.IsBusy) || e.PropertyName == nameof(IBusyViewModel.UiBusyText)))
            {
                var viewModel = (IBusyViewModel)sender;
                BusyIndicator.BusyContent = viewModel.UiBusyText;
                BusyIndicator.IsBusy = viewModel.IsBusy;
            }
        }

        private static Button NewButton(string text) => new Button { Content = text, MinWidth = 75, Margin = new Thickness(4, 0, 0, 0) };
    }
}
