/*
 * Single-selection grid selector of network computers that shows one name column, with its data
 * supplied by the NetworkComputerViewCollectionVm type argument.
 */
using System.Collections.ObjectModel;
using Telerik.Windows.Controls;
using TELTATRA.PresentationCore.Controls.CollectionSelector;
using TELTATRA.PresentationCore.Interfaces;
using TELTATRA.PresentationCore.Resources;
using TELTATRA.Source.Opc.Business.OpcDaBrowse;

namespace TELTATRA.Source.Opc.UI.WPF.Source.Controls.NetworkComputers
{
    public sealed class NetworkComputerCollectionSelector : GridViewCollectionSelector<NetworkComputerViewCollectionVm, NetworkComputerViewCollection>
    {
        public NetworkComputerCollectionSelector() : base(true)
        {
            // Columns are set after the base constructor runs, and Single mode lets the grid
            // select one computer at a time.
            UpdateGridViewColumnsAndMode(GetColumns(), CollectionSelectorMode.Single);
        }

        private static Collection<GridViewColumn> GetColumns()
        {
            return new Collection<GridViewColumn>
            {
                NewColumn(GetPropertyInfo<NetworkComputerView>(NetworkComputerView.NameProperty), StringResources.Label_Name),
            };
        }
    }
}
