using System;
using System.Threading.Tasks;
using System.Windows.Controls;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.PresentationCore.Helpers;

namespace TELTATRA.Source.Opc.UI.WPF.Source.Import.Common
{
    /// <summary>
    /// A step of the import wizard: its view, the work done when the user moves on (which may name
    /// a step to show next), and the work done when the step is shown.
    /// </summary>
    public class ImportStep : PropertySetter, IImportStep
    {
        private readonly Func<Task<GenericResult<ImportStep>>> _process;
        private readonly Action _onNavigatedTo;
        private bool _canGoBack;
        private bool _canGoNext;

        public ImportStep(UserControl view, Func<Task<GenericResult<ImportStep>>> process, Action onNavigatedTo)
        {
            View = view;
            _process = process;
            _onNavigatedTo = onNavigatedTo;
        }

        public UserControl View { get; }

        public bool CanGoBack
        {
            get => _canGoBack;
            set => SetProperty(ref _canGoBack, value);
        }

        public bool CanGoNext
        {
            get => _canGoNext;
            set => SetProperty(ref _canGoNext, value);
        }

        /// <summary>
        /// Runs the step's work; a step without work succeeds with no next step of its own.
        /// </summary>
        public Task<GenericResult<ImportStep>> ProcessStep() =>
            _process?.Invoke() ?? Task.FromResult(new GenericResult<ImportStep> { Succeeded = true });

        public void ProcessNavigatedToStep() => _onNavigatedTo?.Invoke();
    }
}
