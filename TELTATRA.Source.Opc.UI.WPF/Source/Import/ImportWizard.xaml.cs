using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TELTATRA.PresentationCore.Resources;
using TELTATRA.Source.Opc.UI.WPF.Source.Import.Common;

namespace TELTATRA.Source.Opc.UI.WPF.Source.Import
{
    /// <summary>
    /// Runs the steps of an import: Next processes the shown step and shows the step it names, or
    /// else the following step of the import's list; past the last step it imports, then closes
    /// the dialog with the result true. Back shows the step before; Cancel closes with false.
    /// </summary>
    public partial class ImportWizard : UserControl
    {
        private readonly IImport _import;
        private readonly Stack<IImportStep> _previousSteps = new Stack<IImportStep>();
        private IImportStep _currentStep;
        private bool _isImported;

        public ImportWizard(IImport import)
        {
            _import = import;
            InitializeComponent();
            DataContext = import;
            ShowStep(import.Steps.First());
        }

        private void ShowStep(IImportStep step)
        {
            if (_currentStep != null)
            {
                _currentStep.PropertyChanged -= HandleStepChanged;
            }

            _currentStep = step;
            _currentStep.PropertyChanged += HandleStepChanged;
            StepContent.Content = step.View;
            step.ProcessNavigatedToStep();
            UpdateButtons();
        }

        private void HandleStepChanged(object sender, PropertyChangedEventArgs e) => UpdateButtons();

        private void UpdateButtons()
        {
            BackButton.IsEnabled = _previousSteps.Count > 0 && _currentStep.CanGoBack;
            NextButton.IsEnabled = _currentStep.CanGoNext;
        }

        private async void Next(object sender, RoutedEventArgs e)
        {
            if (_isImported)
            {
                Window.GetWindow(this).DialogResult = true;
                return;
            }

            BackButton.IsEnabled = NextButton.IsEnabled = false;
            var result = await _currentStep.ProcessStep();
            if (!result.Succeeded)
            {
                UpdateButtons();
                return;
            }

            var nextStep = result.Result ?? FollowingListedStep();
            if (nextStep != null)
            {
                _previousSteps.Push(_currentStep);
                ShowStep(nextStep);
                return;
            }

            _currentStep.PropertyChanged -= HandleStepChanged;
            StepContent.Content = _import.ImportingView;
            CancelButton.IsEnabled = false;
            await _import.Import();
            _isImported = true;
            NextButton.Content = StringResources.Command_Close;
            NextButton.IsEnabled = true;
        }

        /// <summary>
        /// The step after the latest listed step shown (a step a process named is not listed), or
        /// null after the last.
        /// </summary>
        private IImportStep FollowingListedStep()
        {
            var steps = _import.Steps;
            var index = steps.IndexOf(new[] { _currentStep }.Concat(_previousSteps).FirstOrDefault(steps.Contains));
            return index >= 0 && index + 1 < steps.Count ? steps[index + 1] : null;
        }

        private void Back(object sender, RoutedEventArgs e) => ShowStep(_previousSteps.Pop());

        private void Cancel(object sender, RoutedEventArgs e) => Window.GetWindow(this).DialogResult = false;
    }
}
