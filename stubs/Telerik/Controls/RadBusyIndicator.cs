// Stands in for Telerik's RadBusyIndicator: a content control that, while busy, covers its content with the busy content
// (its default text when none is given) and takes no input on it.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Telerik.Windows.Controls
{
    public class RadBusyIndicator : ContentControl
    {
        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.Register(nameof(IsBusy), typeof(bool), typeof(RadBusyIndicator));

        public static readonly DependencyProperty BusyContentProperty =
            DependencyProperty.Register(nameof(BusyContent), typeof(object), typeof(RadBusyIndicator), new PropertyMetadata("Loading...", null, (d, value) => value ?? "Loading..."));

        public RadBusyIndicator()
        {
            // The content, disabled and with the busy content centred over it while IsBusy holds.
            var grid = new FrameworkElementFactory(typeof(Grid));
            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.Name = "Content";
            grid.AppendChild(content);
            var busy = new FrameworkElementFactory(typeof(ContentPresenter));
            busy.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
            busy.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            busy.SetBinding(ContentPresenter.ContentProperty, new Binding(nameof(BusyContent)) { RelativeSource = RelativeSource.TemplatedParent });
            busy.SetBinding(VisibilityProperty, new Binding(nameof(IsBusy)) { RelativeSource = RelativeSource.TemplatedParent, Converter = new BooleanToVisibilityConverter() });
            grid.AppendChild(busy);
            var whileBusy = new Trigger { Property = IsBusyProperty, Value = true, Setters = { new Setter(IsEnabledProperty, false, content.Name) } };
            Template = new ControlTemplate(typeof(RadBusyIndicator)) { VisualTree = grid, Triggers = { whileBusy } };
        }

        public bool IsBusy
        {
            get => (bool)GetValue(IsBusyProperty);
            set => SetValue(IsBusyProperty, value);
        }

        public object BusyContent
        {
            get => GetValue(BusyContentProperty);
            set => SetValue(BusyContentProperty, value);
        }
    }
}
