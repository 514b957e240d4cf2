// Stands in for Telerik UI for WPF namespaces that 005 imports and uses nothing from.
namespace Telerik.Windows.Controls.TreeView
{
    /// <summary>
    /// Keeps the namespace in the assembly: 005's ImportViewModel imports it and uses nothing from it.
    /// </summary>
    internal static class NamespaceMarker { }
}
