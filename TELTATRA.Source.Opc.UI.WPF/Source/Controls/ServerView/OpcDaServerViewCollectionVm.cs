/*
 * Loads the OPC DA servers on MachineName through OpcDaServerCommand. It substitutes its own fetch
 * for the factory handed to the base refresh and turns a failed response into an exception.
 */
using System;
using System.Threading.Tasks;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.PresentationCore.ViewModels;
using TELTATRA.Source.Opc.Business.OpcDaBrowse;
using OpcStringResources = TELTATRA.Source.Opc.UI.WPF.Resources.OpcStringResources;

namespace TELTATRA.Source.Opc.UI.WPF.Source.Controls.ServerView
{
    public class OpcDaServerViewCollectionVm : Win911CollectionViewModelBase<OpcDaServerViewCollectionVm, OpcDaServerViewCollection>
    {
        /// <summary>
        /// Read at each fetch, so a change takes effect on the next refresh.
        /// </summary>
        public string MachineName { get; set; }

        public override string DisplayName => OpcStringResources.DisplayName_OpcDaServerViewCollectionVM;

        protected override Task<OpcDaServerViewCollection> RefreshAsync<TF>(Func<Task<OpcDaServerViewCollection>> factory)
        {
            return base.RefreshAsync<TF>(FetchOpcDaServerViewCollection);
        }

        private async Task<OpcDaServerViewCollection> FetchOpcDaServerViewCollection()
        {
            var response = await OpcDaServerCommand.ExecuteAsync(MachineName);
            // A failed command or an explicit false result throws. The message is the result's
            // reason, or else the command error, or else the no-server text; a null Result passes
            // through and returns null Items.
            if (!response.Succeeded || response.Result?.Result == false)
            {
                throw new Exception(string.IsNullOrWhiteSpace(response.Result?.Reason) ? (string.IsNullOrWhiteSpace(response.Error) ? OpcStringResources.Error_NoServerFound : response.Error) : response.Result.Reason);
            }

            return response.Result?.Items;
        }
    }
}
