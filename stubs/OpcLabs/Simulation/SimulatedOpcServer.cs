// Stands in for the OPC servers of the device: a simulated OPC DA server (machine + ProgID) and a simulated
// OPC UA server (opc.tcp://host:port/path) over one AddressSpace, answering the protocol described in Wire.cs.
// DA item ids are the dotted paths; UA node ids are "ns=2;s=<path>" under the Objects folder (i=85), beside
// the Server object (i=2253) with its ServiceLevel property (i=2267).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace TELTATRA.Stubs.OpcServers
{
    public sealed class SimulatedOpcServer : IDisposable
    {
        private const uint BadCommunicationError = 0x80050000, BadServiceUnsupported = 0x800B0000, BadNodeIdUnknown = 0x80340000,
            BadNotReadable = 0x803A0000, BadNotWritable = 0x803B0000, BadTypeMismatch = 0x80740000, ClassNotRegistered = 0x80040154;

        private readonly AddressSpace _space;
        private readonly string _kind;
        private readonly string[] _progIds;
        private readonly SimNode _root;
        private readonly Dictionary<string, SimNode> _nodes = new Dictionary<string, SimNode>();
        private readonly Dictionary<SimNode, string> _ids = new Dictionary<SimNode, string>();
        private readonly TcpListener _listener;
        private readonly List<TcpClient> _clients = new List<TcpClient>();

        private SimulatedOpcServer(AddressSpace space, string kind, string host, int port, string[] progIds, SimNode root, Func<SimNode, string> id)
        {
            _space = space;
            _kind = kind;
            _progIds = progIds;
            _root = root;
            Index(root, id);
            var address = Wire.ResolveHost(host);
            _listener = new TcpListener(IPAddress.TryParse(address, out var ip) ? ip : Dns.GetHostAddresses(address).First(a => a.AddressFamily == AddressFamily.InterNetwork), port);
            _listener.Start();
            Name = kind == "DA" ? $"OPC DA server {string.Join(", ", progIds)} on {address}:{Port}" : $"OPC UA server on opc.tcp://{address}:{Port}";
            new Thread(Accept) { IsBackground = true, Name = Name }.Start();
        }

        public string Name { get; }
        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        /// <summary>Starts an OPC DA server on address:port (port 0: any free port) serving the given ProgIDs.</summary>
        public static SimulatedOpcServer StartDa(AddressSpace space, string address, int port, params string[] progIds) =>
            new SimulatedOpcServer(space, "DA", address, port, progIds, space.Root, node => node.Path);

        /// <summary>Starts an OPC UA server listening on the host and port of the endpoint URL (port 0: any free port).</summary>
        public static SimulatedOpcServer StartUa(AddressSpace space, string endpointUrl)
        {
            var (host, port) = Wire.UaEndpoint(endpointUrl);
            var objects = new SimNode("Objects", "", "", NodeKind.Folder);
            var server = new SimNode("Server", "", "/Server", NodeKind.Folder);
            // ServiceLevel is a fixed int 255 in this stub. In OPC UA it is a Byte that the server
            // updates to show how well it can serve, with 255 the best.
            server.Children.Add(new SimNode("ServiceLevel", "", "/Server/ServiceLevel", NodeKind.Property, typeof(int), 255));
            objects.Children.Add(server);
            objects.Children.AddRange(space.Root.Children);
            var builtIn = new Dictionary<string, string> { ["Objects"] = "i=85", ["/Server"] = "i=2253", ["/Server/ServiceLevel"] = "i=2267" };
            return new SimulatedOpcServer(space, "UA", host, port, new string[0], objects,
                node => node.Path.Length > 0 ? "ns=2;s=" + node.Path : builtIn[node.BrowsePath.Length > 0 ? node.BrowsePath : node.Name]);
        }

        public void Dispose()
        {
            _listener.Stop();
            lock (_clients)
                foreach (var client in _clients.ToArray())
                    client.Close();
        }

        private void Index(SimNode node, Func<SimNode, string> id)
        {
            _ids[node] = id(node);
            _nodes[_ids[node]] = node;
            foreach (var child in node.Children)
                Index(child, id);
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                lock (_clients) _clients.Add(client);
                new Thread(() => Serve(client)) { IsBackground = true, Name = Name + " client" }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            var subscriptions = new Dictionary<int, Timer>();
            var stream = client.GetStream();
            var reader = new StreamReader(stream, Encoding.UTF8);
            var writer = new StreamWriter(stream, new UTF8Encoding(false));
            void Send(JObject message)
            {
                lock (writer)
                {
                    try { Wire.Write(writer, message); }
                    catch (Exception) { } // the client went away; Serve ends on its own
                }
            }
            try
            {
                for (JObject request; (request = Wire.Read(reader)) != null;)
                {
                    JObject reply;
                    try
                    {
                        reply = Handle(request, subscriptions, Send);
                        reply["ok"] = true;
                    }
                    catch (SimCallException e)
                    {
                        reply = new JObject { ["ok"] = false, ["code"] = e.Code, ["error"] = e.Message };
                    }
                    reply["id"] = request["id"];
                    Send(reply);
                }
            }
            catch (Exception)
            {
                // connection broken
            }
            finally
            {
                lock (subscriptions)
                    foreach (var timer in subscriptions.Values)
                        timer.Dispose();
                client.Close();
                lock (_clients) _clients.Remove(client);
            }
        }

        private JObject Handle(JObject request, Dictionary<int, Timer> subscriptions, Action<JObject> send)
        {
            var op = (string)request["op"];
            if (op == "hello")
                return (string)request["kind"] == _kind ? new JObject { ["server"] = Name }
                    : throw new SimCallException(BadCommunicationError, $"{Name} is not an OPC {request["kind"]} server.");
            if (op == "servers")
                return new JObject { ["servers"] = new JArray(_progIds.Select(p => new JObject { ["progId"] = p, ["description"] = "Simulated OPC DA server " + p, ["vendor"] = "TELTATRA stand-in" })) };
            // A DA request names its server by ProgID in srv, and this listener refuses it with
            // ClassNotRegistered if it does not serve that ProgID. Real OPC DA instead creates the
            // COM server registered on the machine rather than opening a TCP connection.
            if (_kind == "DA" && op != "unsub" && op != "unsuball" && !_progIds.Contains((string)request["srv"]))
                throw new SimCallException(ClassNotRegistered, $"The OPC server '{request["srv"]}' is not registered on this machine.");
            switch (op)
            {
                case "browse":
                    var kinds = request["kinds"].Values<string>().ToList();
                    return new JObject
                    {
                        ["nodes"] = new JArray(Node(request, false).Children.Where(c => kinds.Contains(c.Kind.ToString())).Select(c =>
                            new JObject { ["id"] = _ids[c], ["name"] = c.Name, ["path"] = c.BrowsePath, ["kind"] = c.Kind.ToString() }))
                    };
                case "read":
                    return Data(Node(request, true).State);
                case "write":
                    Write(Node(request, true), request["value"]);
                    return new JObject();
                case "sub":
                    Subscribe(Node(request, true), (int)request["handle"], Math.Max(50, (int?)request["rate"] ?? 1000), subscriptions, send);
                    return new JObject();
                case "unsub":
                case "unsuball":
                    lock (subscriptions)
                        foreach (var handle in op == "unsub" ? new[] { (int)request["handle"] } : subscriptions.Keys.ToArray())
                            if (subscriptions.TryGetValue(handle, out var timer))
                            {
                                timer.Dispose();
                                subscriptions.Remove(handle);
                            }
                    return new JObject();
                default:
                    throw new SimCallException(BadServiceUnsupported, $"Unknown operation '{op}'.");
            }
        }

        private SimNode Node(JObject request, bool withValue)
        {
            var id = (string)request["node"] ?? "";
            if (!_nodes.TryGetValue(id, out var node))
                throw new SimCallException(BadNodeIdUnknown, $"The node '{id}' is unknown to {Name}.");
            // Reading a folder gives BadNotReadable in this stub, whereas an OPC UA server answers
            // a Value read on an object node with BadAttributeIdInvalid.
            if (withValue && node.Kind == NodeKind.Folder)
                throw new SimCallException(BadNotReadable, $"The node '{id}' is a folder and has no value.");
            return node;
        }

        private void Write(SimNode node, JToken value)
        {
            if (node.Kind != NodeKind.Item)
                throw new SimCallException(BadNotWritable, $"The node '{_ids[node]}' is not writable.");
            try
            {
                _space.Set(node, value.Type == JTokenType.Null ? null : ((JValue)value).Value);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                throw new SimCallException(BadTypeMismatch, $"The value '{value}' cannot be written to '{_ids[node]}' of type {node.Type.Name}.");
            }
        }

        /// <summary>
        /// Samples the item every rate ms and pushes its state when it changed; the first time after one period, as a
        /// server's first callback follows the subscription's reply rather than racing it.
        /// </summary>
        private static void Subscribe(SimNode node, int handle, int rate, Dictionary<int, Timer> subscriptions, Action<JObject> send)
        {
            long sent = -1;
            lock (subscriptions)
            {
                if (subscriptions.TryGetValue(handle, out var old))
                    old.Dispose();
                subscriptions[handle] = new Timer(_ =>
                {
                    var state = node.State;
                    if (Interlocked.Exchange(ref sent, state.Version) == state.Version)
                        return;
                    var message = Data(state);
                    message["ev"] = "data";
                    message["handle"] = handle;
                    send(message);
                }, null, rate, rate);
            }
        }

        private static JObject Data(ItemState state) => new JObject
        {
            ["value"] = Wire.Token(state.Value),
            ["type"] = state.Value?.GetType().Name,
            ["q"] = state.Quality.ToString(),
            ["ts"] = state.TimestampUtc.Ticks
        };
    }
}
