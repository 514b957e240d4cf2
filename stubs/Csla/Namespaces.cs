// Stands in for CSLA .NET (assembly Csla), which is not served here: written from its callers in this repository.
namespace Csla.Serialization
{
    /// <summary>
    /// Keeps the namespace in the assembly: 004's IOpcBrowseService.cs imports it and uses nothing from it.
    /// </summary>
    internal static class NamespaceMarker { }
}

namespace Csla.Xaml
{
    /// <summary>
    /// Keeps the namespace in the assembly: 005's SourceEditForm and SourceEditSection import it and use
    /// nothing from it (CSLA's WPF controls belong to the UI issue).
    /// </summary>
    internal static class NamespaceMarker { }
}
