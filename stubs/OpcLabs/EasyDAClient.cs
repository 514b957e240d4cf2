// Stands in for QuickOPC's EasyDAClient (OPC Classic Data Access client). Machine + ProgID reach the simulated
// OPC DA server on that machine: "machine" or "machine:port", the port defaulting to appSettings
// "OpcDaServerPort" of the calling program, else 51340; "", ".", "localhost" and this machine's name are 127.0.0.1.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Newtonsoft.Json.Linq;
using OpcLabs.BaseLib;
using OpcLabs.BaseLib.ComponentModel;
using OpcLabs.BaseLib.Instrumentation;
using OpcLabs.BaseLib.OperationModel;
using OpcLabs.EasyOpc.DataAccess.AddressSpace;
using OpcLabs.EasyOpc.DataAccess.OperationModel;
using TELTATRA.Stubs.OpcServers;

namespace OpcLabs.EasyOpc.DataAccess
{
    public class EasyDAClient : IDisposable, ISimClientEvents
    {
        private readonly SimClient _client;

        public EasyDAClient() { _client = new SimClient(this, "DA"); }

        public static event EventHandler<LogEntryEventArgs> LogEntry;
        public event EventHandler<FailureEventArgs> EventingFailure;
        public event EventHandler<EasyDAItemChangedEventArgs> ItemChanged;

        public Dictionary<string, object> LicenseInfo => LicensingManagement.Instance.LicenseInfo;

        public ServerElementCollection BrowseServers(string machineName)
        {
            var (host, port) = Wire.DaMachine(machineName);
            var servers = new ServerElementCollection();
            foreach (JObject server in _client.Call(host, port, new JObject { ["op"] = "servers" })["servers"])
                servers.Add(new ServerElement
                {
                    ProgId = (string)server["progId"], ServerClass = (string)server["progId"],
                    Description = (string)server["description"], Vendor = (string)server["vendor"]
                });
            return servers;
        }

        public DANodeElementCollection BrowseBranches(string machineName, string serverClass, DANodeDescriptor parentNodeDescriptor) =>
            BrowseNodes(machineName, serverClass, parentNodeDescriptor, new DABrowseParameters(DABrowseFilter.Branches));

        public DANodeElementCollection BrowseNodes(string machineName, string serverClass, DANodeDescriptor parentNodeDescriptor, DABrowseParameters browseParameters)
        {
            var filter = browseParameters.BrowseFilter;
            var kinds = new JArray(new[] { filter != DABrowseFilter.Leaves ? "Folder" : null, filter != DABrowseFilter.Branches ? "Item" : null }.Where(k => k != null));
            var nodes = new DANodeElementCollection();
            foreach (JObject node in Call(machineName, serverClass, "browse", parentNodeDescriptor?.ItemId, new JObject { ["kinds"] = kinds })["nodes"])
                nodes.Add(new DANodeElement((string)node["id"], (string)node["name"], (string)node["path"], (string)node["kind"] == "Folder"));
            return nodes;
        }

        public object ReadItemValue(string machineName, string serverClass, string itemId) =>
            Wire.Value(Call(machineName, serverClass, "read", itemId, new JObject()));

        public void WriteItemValue(string machineName, string serverClass, string itemId, object value) =>
            Call(machineName, serverClass, "write", itemId, new JObject { ["value"] = Wire.Token(value) });

        /// <summary>Subscribes; ItemChanged reports the value now and at each change, sampled every requestedUpdateRate ms.</summary>
        public int SubscribeItem(string machineName, string serverClass, string itemId, int requestedUpdateRate)
        {
            var (host, port) = Wire.DaMachine(machineName);
            var arguments = new EasyDAItemSubscriptionArguments(new ServerDescriptor(machineName, serverClass), new DAItemDescriptor(itemId), new DAGroupParameters(requestedUpdateRate));
            return _client.Subscribe(host, port, new JObject { ["op"] = "sub", ["srv"] = serverClass, ["node"] = itemId, ["rate"] = requestedUpdateRate }, arguments);
        }

        public void UnsubscribeItem(int handle) => _client.Unsubscribe(handle);

        public void UnsubscribeAllItems() => _client.UnsubscribeAll();

        public void Dispose() => _client.Dispose();

        private JObject Call(string machineName, string serverClass, string op, string itemId, JObject request)
        {
            var (host, port) = Wire.DaMachine(machineName);
            request["op"] = op;
            request["srv"] = serverClass;
            request["node"] = itemId ?? "";
            return _client.Call(host, port, request);
        }

        Exception ISimClientEvents.Wrap(Exception error) => error as OperationException ?? new OperationException(error.Message, error);

        void ISimClientEvents.OnData(object state, JObject data, Exception error)
        {
            // Quality arrives from the simulated server as text and maps only to 0xC0 for Good,
            // 0x40 for Uncertain and 0 for anything else. Substatus and limit bits are therefore
            // always zero in this stub, unlike QuickOPC, which passes on the server's full quality
            // word.
            var quality = data == null ? null : new DAQuality((string)data["q"] == "Good" ? 0xC0 : (string)data["q"] == "Uncertain" ? 0x40 : 0);
            ItemChanged?.Invoke(this, new EasyDAItemChangedEventArgs((EasyDAItemSubscriptionArguments)state,
                data == null ? null : new DAVtq(Wire.Value(data), Wire.Timestamp(data), quality), error));
        }

        void ISimClientEvents.OnConnection(string endpoint, bool connected, Exception error) { }

        void ISimClientEvents.OnFailure(Exception error) => EventingFailure?.Invoke(this, new FailureEventArgs(error));

        void ISimClientEvents.OnLog(EventLogEntryType entryType, string message) => LogEntry?.Invoke(this, new LogEntryEventArgs(entryType, "OPC DA: " + message));
    }
}
