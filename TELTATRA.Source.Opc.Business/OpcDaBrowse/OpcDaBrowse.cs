/*
 * Asks the runtime's OPC browse service for the computers of the network, or for the OPC DA
 * servers of one machine, and turns each answer into read-only CSLA view lists. Each command is
 * started through its static ExecuteAsync, which hands it to CommandPortal. DataPortal_Execute
 * then calls the service through RuntimeServices.CallAsync and loads Result, Reason and Items from
 * the reply. Items is loaded on every path that returns: when the call fails or the reply has no
 * list, an empty list is used, so the collection is empty rather than null. The view collections
 * build one child per entry with DataPortal.FetchChild, in the order the service returned them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Csla;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.Source.Opc.Business.Commands;
using TELTATRA.Source.Opc.Business.ConfigurationClient;
using TELTATRA.Source.Opc.Business.Resources;

namespace TELTATRA.Source.Opc.Business.OpcDaBrowse
{
    /// <summary>
    /// A computer of the network, by name.
    /// </summary>
    [Serializable]
    public class NetworkComputerView : ReadOnlyBase<NetworkComputerView>
    {
        public static readonly PropertyInfo<string> NameProperty = RegisterProperty<string>(c => c.Name);

        public string Name => GetProperty(NameProperty);

        /// <summary>
        /// Called by DataPortal.FetchChild from NetworkComputerViewCollection with one name.
        /// LoadProperty is used because the read-only base offers no setter.
        /// </summary>
        protected void Child_Fetch(string name) => LoadProperty(NameProperty, name);
    }

    [Serializable]
    public class NetworkComputerViewCollection : ReadOnlyListBase<NetworkComputerViewCollection, NetworkComputerView>
    {
        /// <summary>
        /// Makes one view per name in list order, and duplicate names stay as separate entries. A
        /// null list would throw here, but the command always passes a list.
        /// </summary>
        protected void Child_Fetch(List<string> names) => names.ForEach(n => Add(DataPortal.FetchChild<NetworkComputerView>(n)));
    }

    /// <summary>
    /// An OPC DA server of a machine: its class id and ProgID.
    /// </summary>
    [Serializable]
    public class OpcDaServerView : ReadOnlyBase<OpcDaServerView>
    {
        public static readonly PropertyInfo<string> ServerClassProperty = RegisterProperty<string>(c => c.ServerClass);
        public static readonly PropertyInfo<string> ProgIdProperty = RegisterProperty<string>(c => c.ProgId);

        public string ServerClass => GetProperty(ServerClassProperty);

        public string ProgId => GetProperty(ProgIdProperty);

        /// <summary>
        /// Copies the class id and ProgID of one server info. It runs once per entry of
        /// OpcDaServerViewCollection.
        /// </summary>
        protected void Child_Fetch(OpcDaServerInfo server)
        {
            LoadProperty(ServerClassProperty, server.ServerClass);
            LoadProperty(ProgIdProperty, server.ProgId);
        }
    }

    [Serializable]
    public class OpcDaServerViewCollection : ReadOnlyListBase<OpcDaServerViewCollection, OpcDaServerView>
    {
        protected void Child_Fetch(List<OpcDaServerInfo> servers) => servers.ForEach(s => Add(DataPortal.FetchChild<OpcDaServerView>(s)));
    }

    /// <summary>
    /// The computers of the network, as the runtime finds them. Result is false when it found none
    /// (Reason says why).
    /// </summary>
    [Serializable]
    public class NetworkComputerCommand : CommandBase<NetworkComputerCommand>
    {
        public static readonly PropertyInfo<bool> ResultProperty = RegisterProperty<bool>(c => c.Result);
        public static readonly PropertyInfo<string> ReasonProperty = RegisterProperty<string>(c => c.Reason);
        public static readonly PropertyInfo<NetworkComputerViewCollection> ItemsProperty = RegisterProperty<NetworkComputerViewCollection>(c => c.Items);

        public bool Result => ReadProperty(ResultProperty);

        public string Reason => ReadProperty(ReasonProperty);

        public NetworkComputerViewCollection Items => ReadProperty(ItemsProperty);

        public static Task<GenericResult<NetworkComputerCommand>> ExecuteAsync() => CommandPortal.ExecuteAsync(new NetworkComputerCommand());

        protected async Task DataPortal_Execute()
        {
            // GetMachineNames is synchronous, so it is wrapped in Task.FromResult to fit
            // CallAsync's delegate. answer.Succeeded tells whether the call reached the service,
            // and answer.Result.Succeeded tells whether the browse itself worked.
            var answer = await RuntimeServices.CallAsync<IOpcBrowseService, OpcBrowseServiceClient, NetworkBrowseResult>(s => Task.FromResult(s.GetMachineNames()));
            // Result is true only when both levels succeed. The && short-circuit keeps
            // answer.Result from being read when the call failed.
            LoadProperty(ResultProperty, answer.Succeeded && answer.Result.Succeeded);
            // When the call went through, Reason is whatever ErrorMessage the reply carries, even
            // on success. When the call failed, Reason is the call's own error.
            LoadProperty(ReasonProperty, answer.Succeeded ? answer.Result.ErrorMessage : answer.Error);
            // The ?. and ?? turn a failed call or a missing list into an empty collection, so
            // callers can enumerate Items without a null check.
            LoadProperty(ItemsProperty, DataPortal.FetchChild<NetworkComputerViewCollection>(answer.Result?.ServerInfos ?? new List<string>()));
        }
    }

    /// <summary>
    /// The OPC DA servers of a machine (this one when it is empty), as the runtime finds them.
    /// Result is false when the runtime could not browse the machine (Reason says why).
    /// </summary>
    [Serializable]
    public class OpcDaServerCommand : CommandBase<OpcDaServerCommand>
    {
        public static readonly PropertyInfo<string> MachineProperty = RegisterProperty<string>(c => c.Machine);
        public static readonly PropertyInfo<bool> ResultProperty = RegisterProperty<bool>(c => c.Result);
        public static readonly PropertyInfo<string> ReasonProperty = RegisterProperty<string>(c => c.Reason);
        public static readonly PropertyInfo<OpcDaServerViewCollection> ItemsProperty = RegisterProperty<OpcDaServerViewCollection>(c => c.Items);

        public string Machine => ReadProperty(MachineProperty);

        public bool Result => ReadProperty(ResultProperty);

        public string Reason => ReadProperty(ReasonProperty);

        public OpcDaServerViewCollection Items => ReadProperty(ItemsProperty);

        /// <summary>
        /// Machine is loaded before the command goes to CommandPortal, so DataPortal_Execute reads
        /// it there.
        /// </summary>
        public static Task<GenericResult<OpcDaServerCommand>> ExecuteAsync(string machine)
        {
            var command = new OpcDaServerCommand();
            command.LoadProperty(MachineProperty, machine);
            return CommandPortal.ExecuteAsync(command);
        }

        protected async Task DataPortal_Execute()
        {
            // Machine is passed on unchanged, including when it is empty.
            var answer = await RuntimeServices.CallAsync<IOpcBrowseService, OpcBrowseServiceClient, BrowseServerInfoResult>(s => Task.FromResult(s.GetServerInfoForMachine(Machine)));
            LoadProperty(ResultProperty, answer.Succeeded && answer.Result.Succeeded);
            // Unlike NetworkComputerCommand, the reply's own message is not used. A failed browse
            // gives the fixed resource text, a successful one gives null, and a failed call gives
            // answer.Error.
            LoadProperty(ReasonProperty, answer.Succeeded ? (answer.Result.Succeeded ? null : OpcStringResources.Error_UnableToConnectToSpecifiedServer) : answer.Error);
            // Same fallback as above: without a reply or a list, Items is an empty collection.
            LoadProperty(ItemsProperty, DataPortal.FetchChild<OpcDaServerViewCollection>(answer.Result?.ServerInfos ?? new List<OpcDaServerInfo>()));
        }
    }
}
