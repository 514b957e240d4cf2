/*
 * Browses the leaf items of one OPC server connection through the runtime's browse service and
 * returns them as immutable BrowseItemView objects. BrowseItemCommand.ExecuteAsync loads the
 * ConnectionDto into the command and sends it through CommandPortal. DataPortal_Execute calls
 * BrowseLeavesForMachine and then either throws or fills Items. There is no Result flag as in the
 * DA browse commands, so a failed browse surfaces only as an InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Csla;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.Source.Opc.Business.Commands;
using TELTATRA.Source.Opc.Business.ConfigurationClient;
using TELTATRA.Source.Opc.Business.DTOs;
using TELTATRA.Source.Opc.Business.Items;
using TELTATRA.Source.Opc.Business.Resources;

namespace TELTATRA.Source.Opc.Business.OpcItemBrowse
{
    /// <summary>
    /// An item of an OPC server as a browse finds it; views sort by their item id.
    /// </summary>
    [Serializable]
    public class BrowseItemView : IImportItemView, IComparable<BrowseItemView>
    {
        public BrowseItemView(string itemId, string name, string dataType, string path)
        {
            ItemId = itemId;
            Name = name;
            DataType = dataType;
            Path = path;
        }

        public string ItemId { get; }

        public string Name { get; }

        public string DataType { get; }

        public string Path { get; }

        /// <summary>
        /// Compares ItemId ordinally, so case counts and "B" sorts before "a". A null other is
        /// compared as a null id, and CompareOrdinal places null before any string.
        /// </summary>
        public int CompareTo(BrowseItemView other) => string.CompareOrdinal(ItemId, other?.ItemId);
    }

    /// <summary>
    /// The items of an OPC server, as the runtime browses them.
    /// </summary>
    [Serializable]
    public class BrowseItemCommand : CommandBase<BrowseItemCommand>
    {
        public static readonly PropertyInfo<ConnectionDto> ConnectionProperty = RegisterProperty<ConnectionDto>(c => c.Connection);
        public static readonly PropertyInfo<List<BrowseItemView>> ItemsProperty = RegisterProperty<List<BrowseItemView>>(c => c.Items);

        public ConnectionDto Connection => ReadProperty(ConnectionProperty);

        public IEnumerable<BrowseItemView> Items => ReadProperty(ItemsProperty);

        public static Task<GenericResult<BrowseItemCommand>> ExecuteAsync(ConnectionDto connection)
        {
            var command = new BrowseItemCommand();
            command.LoadProperty(ConnectionProperty, connection);
            return CommandPortal.ExecuteAsync(command);
        }

        protected async Task DataPortal_Execute()
        {
            var answer = await RuntimeServices.CallAsync<IOpcBrowseService, OpcBrowseServiceClient, BrowseLeavesResult>(s => Task.FromResult(s.BrowseLeavesForMachine(Connection)));
            // The || short-circuit reads answer.Result only after the call itself succeeded.
            if (!answer.Succeeded || !answer.Result.Succeeded)
            {
                // answer.Error is used when it is set. Otherwise the message is the fixed resource
                // text.
                throw new InvalidOperationException(answer.Error ?? OpcStringResources.Error_UnableToConnectToSpecifiedServer);
            }

            // Makes one view per leaf, in the order the service gave them. The list is not sorted
            // here.
            LoadProperty(ItemsProperty, answer.Result.Leaves.Select(l => new BrowseItemView(l.ItemId, l.Name, l.DataType, l.Path)).ToList());
        }
    }
}
