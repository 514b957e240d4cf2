/*
 * Code-behind for a navigation section with no logic of its own; what it shows and binds comes
 * from the paired XAML markup.
 */
using TELTATRA.PresentationCore.Controls;
using TELTATRA.Source.Opc.Business.Sources;
using TELTATRA.Source.Opc.UI.WPF.SharedResources.UIElements;

namespace TELTATRA.Source.Opc.UI.WPF.Source.Sections
{
    /// <summary>
    /// Interaction logic for HealthAlarmsEditSection.xaml
    /// </summary>
    public partial class HealthAlarmsEditSection : NavigationControlBase
    {
        public HealthAlarmsEditSection()
        {
            // Builds the visual tree declared in the XAML, so it must run before the section is
            // used.
            InitializeComponent();
        }
    }
}
