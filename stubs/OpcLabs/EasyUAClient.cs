// Stands in for QuickOPC's EasyUAClient (OPC UA client). An endpoint opc.tcp://host:port/path is answered by the
// simulated OPC UA server listening on host:port ("localhost" and this machine's name are 127.0.0.1).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Newtonsoft.Json.Linq;
using OpcLabs.BaseLib;
using OpcLabs.BaseLib.Communication;
using OpcLabs.BaseLib.ComponentModel;
using OpcLabs.BaseLib.Instrumentation;
using OpcLabs.EasyOpc.UA.AddressSpace;
using OpcLabs.EasyOpc.UA.AddressSpace.Standard;
using OpcLabs.EasyOpc.UA.OperationModel;
using TELTATRA.Stubs.OpcServers;

namespace OpcLabs.EasyOpc.UA
{
    public class EasyUAClient : IDisposable, ISimClientEvents
    {
        private readonly SimClient _client;

        public EasyUAClient() { _client = new SimClient(this, "UA"); }

        public static EasyUASharedParameters SharedParameters { get; } = new EasyUASharedParameters();
        public static event EventHandler<LogEntryEventArgs> LogEntry;
        public event EventHandler<EasyUAServerConditionChangedEventArgs> ServerConditionChanged;
        public event EventHandler<FailureEventArgs> EventingFailure;
        public event EventHandler<EasyUADataChangeNotificationEventArgs> DataChangeNotification;

        /// <summary>Kept as state: every client has its own connections here.</summary>
        public bool Isolated { get; set; }
        public Dictionary<string, object> LicenseInfo => LicensingManagement.Instance.LicenseInfo;

        public UANodeElementCollection BrowseProperties(UAEndpointDescriptor endpointDescriptor, UANodeDescriptor nodeDescriptor) =>
            Browse(endpointDescriptor, nodeDescriptor, "Property");

        /// <summary>Objects and variables (not properties) under the Objects folder.</summary>
        public UANodeElementCollection BrowseDataNodes(UAEndpointDescriptor endpointDescriptor) =>
            Browse(endpointDescriptor, UAObjectIds.ObjectsFolder, "Folder", "Item");

        /// <summary>One browse per argument; a failed one gives a result holding its exception.</summary>
        public UANodeElementCollectionResult[] BrowseMultiple(UABrowseArguments[] argumentsArray) => argumentsArray.Select(arguments =>
        {
            // Only the Object and Variable flags of NodeClasses are used, and ReferenceTypeIds is
            // ignored, because the simulated server returns a node's direct children by kind. A
            // QuickOPC browse follows the reference types given.
            var classes = arguments.BrowseParameters.NodeClasses;
            try
            {
                return new UANodeElementCollectionResult(Browse(arguments.EndpointDescriptor, arguments.NodeDescriptor,
                    classes.HasFlag(UANodeClass.Object) ? "Folder" : null, classes.HasFlag(UANodeClass.Variable) ? "Item" : null, classes.HasFlag(UANodeClass.Variable) ? "Property" : null));
            }
            catch (UAException e)
            {
                return new UANodeElementCollectionResult(e);
            }
        }).ToArray();

        public object ReadValue(UAEndpointDescriptor endpointDescriptor, UANodeDescriptor nodeDescriptor) =>
            Wire.Value(Call(endpointDescriptor, "read", nodeDescriptor, new JObject()));

        public void WriteValue(UAEndpointDescriptor endpointDescriptor, UANodeDescriptor nodeDescriptor, object value) =>
            Call(endpointDescriptor, "write", nodeDescriptor, new JObject { ["value"] = Wire.Token(value) });

        /// <summary>Monitors the node's value; DataChangeNotification reports it now and at each change, sampled every samplingInterval ms.</summary>
        public int SubscribeDataChange(UAEndpointDescriptor endpointDescriptor, UANodeDescriptor nodeDescriptor, int samplingInterval)
        {
            var (host, port) = Endpoint(endpointDescriptor);
            var arguments = new EasyUAMonitoredItemArguments(endpointDescriptor, nodeDescriptor, new UAMonitoringParameters(samplingInterval), new UASubscriptionParameters(samplingInterval));
            return _client.Subscribe(host, port, new JObject { ["op"] = "sub", ["node"] = nodeDescriptor.NodeId.ExpandedText, ["rate"] = samplingInterval }, arguments);
        }

        public void UnsubscribeMonitoredItem(int handle) => _client.Unsubscribe(handle);

        public void UnsubscribeAllMonitoredItems() => _client.UnsubscribeAll();

        public void Dispose() => _client.Dispose();

        private UANodeElementCollection Browse(UAEndpointDescriptor endpointDescriptor, UANodeDescriptor nodeDescriptor, params string[] kinds)
        {
            var nodes = new UANodeElementCollection();
            foreach (JObject node in Call(endpointDescriptor, "browse", nodeDescriptor, new JObject { ["kinds"] = new JArray(kinds.Where(k => k != null)) })["nodes"])
                nodes.Add(new UANodeElement(new UANodeId((string)node["id"]), (string)node["name"],
                    (string)node["kind"] == "Folder" ? UANodeClass.Object : UANodeClass.Variable, (string)node["path"]));
            return nodes;
        }

        private JObject Call(UAEndpointDescriptor endpointDescriptor, string op, UANodeDescriptor nodeDescriptor, JObject request)
        {
            var (host, port) = Endpoint(endpointDescriptor);
            request["op"] = op;
            request["node"] = nodeDescriptor.NodeId.ExpandedText;
            return _client.Call(host, port, request);
        }

        private static (string Host, int Port) Endpoint(UAEndpointDescriptor endpointDescriptor)
        {
            try
            {
                return Wire.UaEndpoint(endpointDescriptor.Url);
            }
            catch (Exception e)
            {
                throw new UAException($"The endpoint URL '{endpointDescriptor.Url}' is not valid.", e);
            }
        }

        Exception ISimClientEvents.Wrap(Exception error) => error as UAException
            ?? new UAException(error.Message, error is SimCallException status ? new UAServiceException(status.Code, status.Message) : error);

        void ISimClientEvents.OnData(object state, JObject data, Exception error)
        {
            // Quality names map to bare severity codes: Good gives 0, Uncertain gives 0x40000000,
            // and anything else or no quality gives 0x80000000. QuickOPC instead passes on the
            // full status code the server sent.
            var status = (string)data?["q"] == "Good" ? 0u : (string)data?["q"] == "Uncertain" ? 0x40000000u : 0x80000000u;
            DataChangeNotification?.Invoke(this, new EasyUADataChangeNotificationEventArgs((EasyUAMonitoredItemArguments)state,
                data == null ? null : new UAAttributeData(Wire.Value(data), status, Wire.Timestamp(data)), error));
        }

        void ISimClientEvents.OnConnection(string endpoint, bool connected, Exception error) =>
            ServerConditionChanged?.Invoke(this, new EasyUAServerConditionChangedEventArgs("opc.tcp://" + endpoint, connected ? ConnectionState.Connected : ConnectionState.Disconnected, error));

        void ISimClientEvents.OnFailure(Exception error) => EventingFailure?.Invoke(this, new FailureEventArgs(error));

        void ISimClientEvents.OnLog(EventLogEntryType entryType, string message) => LogEntry?.Invoke(this, new LogEntryEventArgs(entryType, "OPC UA: " + message));
    }
}
