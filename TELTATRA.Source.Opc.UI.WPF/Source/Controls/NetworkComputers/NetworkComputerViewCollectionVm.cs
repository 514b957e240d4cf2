/*
 * Loads the network computer list by routing the base refresh through NetworkComputerCommand and
 * turning a failed response into an exception.
 */
using System;
using System.Threading.Tasks;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.PresentationCore.Resources;
using TELTATRA.PresentationCore.ViewModels;
using TELTATRA.Source.Opc.Business.OpcDaBrowse;
using OpcStringResources = TELTATRA.Source.Opc.UI.WPF.Resources.OpcStringResources;

namespace TELTATRA.Source.Opc.UI.WPF.Source.Controls.NetworkComputers
{
    public class NetworkComputerViewCollectionVm : Win911CollectionViewModelBase<NetworkComputerViewCollectionVm, NetworkComputerViewCollection>
    {
        public override string DisplayName => StringResources.DisplayName_NetworkComputerViewCollectionVM;

        /// <summary>
        /// The supplied factory is ignored: the base refresh always receives
        /// FetchNetworkComputerViewCollection instead, and TF is passed through unchanged.
        /// </summary>
        protected override Task<NetworkComputerViewCollection> RefreshAsync<TF>(Func<Task<NetworkComputerViewCollection>> factory)
        {
            return base.RefreshAsync<TF>(FetchNetworkComputerViewCollection);
        }

        private async Task<NetworkComputerViewCollection> FetchNetworkComputerViewCollection()
        {
            var response = await NetworkComputerCommand.ExecuteAsync();
            // Throws only when the command failed or Result.Result is explicitly false; a null
            // Result makes the comparison false, so execution falls through and returns null
            // Items.
            if (!response.Succeeded || response.Result?.Result == false)
            {
                // The message is the result's reason, or else the command error, or else the
                // no-server text, in that order.
                throw new Exception(string.IsNullOrWhiteSpace(response.Result?.Reason) ? (string.IsNullOrWhiteSpace(response.Error) ? OpcStringResources.Error_NoServerFound : response.Error) : response.Result.Reason);
            }

            return response.Result?.Items;
        }
    }
}
