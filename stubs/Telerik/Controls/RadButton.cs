// Stands in for Telerik's RadButton: a plain WPF button.
namespace Telerik.Windows.Controls
{
    public class RadButton : System.Windows.Controls.Button
    {
    }
}
