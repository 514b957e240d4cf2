using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Controls;
using TELTATRA.BusinessCore.MessageData;

namespace TELTATRA.Source.Opc.UI.WPF.Source.Import.Common
{
    /// <summary>
    /// A step supplies its own view and whether back and next are available. Being
    /// INotifyPropertyChanged, it can announce changes to these while shown. ProcessStep returns
    /// its outcome as a GenericResult of ImportStep.
    /// </summary>
    public interface IImportStep : INotifyPropertyChanged
    {
        /// <summary>
        /// Representing the View of the step to be displayed
        /// </summary>
        UserControl View { get; }

        /// <summary>
        /// Execute Step
        /// </summary>
        Task<GenericResult<ImportStep>> ProcessStep();

        /// <summary>
        /// Determines if the back button is displayed.
        /// </summary>
        bool CanGoBack { get; }

        /// <summary>
        /// Determines if the next button is displayed.
        /// </summary>
        bool CanGoNext { get; }

        /// <summary>
        /// Triggered when navigated to to perform setup
        /// </summary>
        void ProcessNavigatedToStep();
    }
}
