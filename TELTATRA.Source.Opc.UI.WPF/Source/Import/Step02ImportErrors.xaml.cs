using System.Windows.Controls;

namespace TELTATRA.Source.Opc.UI.WPF.Source.Import
{
    /// <summary>
    /// The problems the import found (ImportViewModel.OpcImportIssues).
    /// </summary>
    public partial class Step02ImportErrors : UserControl
    {
        public Step02ImportErrors()
        {
            InitializeComponent();
        }
    }
}
