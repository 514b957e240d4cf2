/*
 * Supplies the title and icon that the workspace export refers to. The title is read from the
 * module's friendly name on each access, and the icon is set once.
 */
using System.Windows;
using TELTATRA.Source.Opc.Business;
using TELTATRA.Source.Opc.UI.WPF.Resources;
using TELTATRA.PresentationCore.Interfaces;

namespace TELTATRA.Source.Opc.UI.WPF.Source
{
    public class SourceWorkspaceInfo : IWorkspaceInfo
    {
        public string    Title { get { return ModuleInfo.ModuleFriendlyName; } }
        public object    Icon  { get; } = PresentationCore.Resources.IconResources.AlarmSources;
    }
}
