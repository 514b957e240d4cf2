namespace TELTATRA.PresentationCore.Interfaces
{
    /// <summary>
    /// The title and icon under which the shell shows an exported workspace.
    /// </summary>
    public interface IWorkspaceInfo
    {
        string Title { get; }

        object Icon { get; }
    }
}
