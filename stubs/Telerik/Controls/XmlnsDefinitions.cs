// Stands in for the XAML namespace of Telerik UI for WPF: http://schemas.telerik.com/2008/xaml/presentation names the
// stand-in's control namespaces.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls.GridView")]
