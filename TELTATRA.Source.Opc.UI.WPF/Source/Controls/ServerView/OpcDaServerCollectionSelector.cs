/*
 * Single-selection grid selector of OPC DA servers on one machine, with server class and ProgID
 * columns. The machine name passed to the constructor is handed to the view model, which uses it
 * when fetching.
 */
using System.Collections.ObjectModel;
using Telerik.Windows.Controls;
using TELTATRA.PresentationCore.Controls.CollectionSelector;
using TELTATRA.PresentationCore.Interfaces;
using TELTATRA.PresentationCore.Resources;
using TELTATRA.Source.Opc.Business.OpcDaBrowse;
using OpcStringResources = TELTATRA.Source.Opc.UI.WPF.Resources.OpcStringResources;

namespace TELTATRA.Source.Opc.UI.WPF.Source.Controls.ServerView
{
    public class OpcDaServerCollectionSelector : GridViewCollectionSelector<OpcDaServerViewCollectionVm, OpcDaServerViewCollection>
    {
        public OpcDaServerCollectionSelector(string machineName) : base(true)
        {
            // Set before any refresh, so the fetch in OpcDaServerViewCollectionVm targets this
            // machine.
            ViewModel.MachineName = machineName;
            UpdateGridViewColumnsAndMode(GetColumns(), CollectionSelectorMode.Single);
        }

        private static Collection<GridViewColumn> GetColumns()
        {
            return new Collection<GridViewColumn>
            {
                NewColumn(GetPropertyInfo<OpcDaServerView>(OpcDaServerView.ServerClassProperty), StringResources.Label_ServerClass),
                NewColumn(GetPropertyInfo<OpcDaServerView>(OpcDaServerView.ProgIdProperty), OpcStringResources.Label_ProgId)
            };
        }
    }
}
