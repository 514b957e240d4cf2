using System;
using System.ComponentModel.Composition;
using System.Windows;

namespace TELTATRA.PresentationCore.Attributes
{
    /// <summary>
    /// Exports a workspace to the configuration shell (MEF): the shell imports every exported
    /// FrameworkElement and shows it at its Path, ordered by PathRank, with the title and icon of
    /// its WorkspaceInfoType.
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class EditorWorkspaceExportAttribute : ExportAttribute
    {
        public EditorWorkspaceExportAttribute() : base(typeof(FrameworkElement))
        {
        }

        /// <summary>
        /// Where the shell places the workspace, e.g. "/Alarming/OPC".
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// The order among the workspaces of the same path; lower comes first.
        /// </summary>
        public int PathRank { get; set; }

        /// <summary>
        /// An <see cref="Interfaces.IWorkspaceInfo"/> type with a parameterless constructor.
        /// </summary>
        public Type WorkspaceInfoType { get; set; }
    }
}
