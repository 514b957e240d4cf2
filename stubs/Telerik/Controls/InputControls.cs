// Stands in for Telerik's input and button controls (Telerik.Windows.Controls, .Input): each is the plain WPF control
// it is named after.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Telerik.Windows.Controls
{
    public class RadWatermarkTextBox : TextBox
    {
    }

    /// <summary>
    /// A button that Telerik draws with its path; the stand-in draws none, so without content it keeps a button's usual size, blank.
    /// </summary>
    public class RadPathButton : RadButton
    {
        public RadPathButton()
        {
            MinWidth = 22;
            MinHeight = 22;
        }
    }

    public class RadRadioButton : RadioButton
    {
    }

    public class RadExpander : Expander
    {
    }

    public class RadSlider : Slider
    {
    }

    public class Label : System.Windows.Controls.Label
    {
    }

    /// <summary>
    /// A password box.
    /// </summary>
    public class RadPasswordBox : ContentControl
    {
        public RadPasswordBox()
        {
            Content = new PasswordBox();
        }
    }

    /// <summary>
    /// A number edited as text within Minimum and Maximum.
    /// </summary>
    public class RadNumericUpDown : RangeBase
    {
        public RadNumericUpDown()
        {
            var text = new FrameworkElementFactory(typeof(TextBox));
            text.SetBinding(TextBox.TextProperty, new Binding(nameof(Value)) { RelativeSource = RelativeSource.TemplatedParent, Mode = BindingMode.TwoWay });
            Template = new ControlTemplate(typeof(RadNumericUpDown)) { VisualTree = text };
        }
    }
}
