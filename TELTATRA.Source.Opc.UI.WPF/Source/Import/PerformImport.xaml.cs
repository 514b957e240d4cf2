/*
 * Code-behind for the import progress view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace TELTATRA.Source.Opc.UI.WPF.Source.Import
{
    /// <summary>
    /// The import's progress.
    /// </summary>
    public partial class PerformImport : UserControl
    {
        public PerformImport()
        {
            InitializeComponent();
        }
    }
}
