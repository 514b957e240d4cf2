using System.Windows.Controls;

namespace TELTATRA.PresentationCore.Controls
{
    /// <summary>
    /// The framework's combo box.
    /// </summary>
    public class Win911ComboBox : ComboBox
    {
    }
}
