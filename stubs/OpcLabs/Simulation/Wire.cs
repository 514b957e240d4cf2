// Stands in for the OPC transport (COM/DCOM for OPC DA, opc.tcp for OPC UA) between the QuickOPC stand-in
// and the simulated servers: one JSON object per line over TCP on this machine.
//   request  {"id":n,"op":"hello|servers|browse|read|write|sub|unsub|unsuball", "srv":ProgID (DA), "node":id, ...}
//   reply    {"id":n,"ok":true,...} or {"id":n,"ok":false,"code":status,"error":text}
//   push     {"ev":"data","handle":h,"value":v,"type":"Double","q":"Good|Uncertain|Bad","ts":utcTicks}
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TELTATRA.Stubs.OpcServers
{
    internal static class Wire
    {
        public const int TimeoutMs = 10000;
        public const int DefaultUaPort = 4840;
        public const int DefaultDaPort = 51340;

        /// <summary>This machine's names resolve to 127.0.0.1; any other name is used as given.</summary>
        public static string ResolveHost(string host) =>
            string.IsNullOrEmpty(host) || host == "." || host.Equals("localhost", StringComparison.OrdinalIgnoreCase)
            || host.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase) ? "127.0.0.1" : host;

        /// <summary>An OPC UA endpoint URL opc.tcp://host:port/path gives host and port (4840 when absent).</summary>
        public static (string Host, int Port) UaEndpoint(string url)
        {
            var match = Regex.Match(url, @"^opc\.tcp://([^/:]+)(?::(\d+))?(/.*)?$", RegexOptions.IgnoreCase);
            if (!match.Success)
                throw new FormatException($"'{url}' is not an opc.tcp://host:port/path URL.");
            return (ResolveHost(match.Groups[1].Value), match.Groups[2].Success ? int.Parse(match.Groups[2].Value) : DefaultUaPort);
        }

        /// <summary>
        /// An OPC DA machine name, optionally "machine:port"; without a port, appSettings "OpcDaServerPort"
        /// of the calling program, else 51340.
        /// </summary>
        public static (string Host, int Port) DaMachine(string machine)
        {
            var colon = machine?.LastIndexOf(':') ?? -1;
            if (colon >= 0 && int.TryParse(machine.Substring(colon + 1), out var port))
                return (ResolveHost(machine.Substring(0, colon)), port);
            return (ResolveHost(machine), int.TryParse(ConfigurationManager.AppSettings["OpcDaServerPort"], out port) ? port : DefaultDaPort);
        }

        public static JObject Read(TextReader reader)
        {
            var line = reader.ReadLine();
            return line == null ? null : JObject.Load(new JsonTextReader(new StringReader(line)) { DateParseHandling = DateParseHandling.None });
        }

        public static void Write(TextWriter writer, JObject message)
        {
            writer.WriteLine(message.ToString(Formatting.None));
            writer.Flush();
        }

        public static JToken Token(object value) => value == null ? JValue.CreateNull() : JToken.FromObject(value);

        public static object Value(JObject message) =>
            message["value"] == null || message["value"].Type == JTokenType.Null ? null : message["value"].ToObject(Type.GetType("System." + (string)message["type"], true));

        public static DateTime Timestamp(JObject message) => new DateTime((long)message["ts"], DateTimeKind.Utc);
    }

    /// <summary>An error answered by a simulated server: an OPC UA status code (or COM error) and its text.</summary>
    internal sealed class SimCallException : Exception
    {
        public SimCallException(uint code, string message) : base(message) { Code = code; }

        public uint Code { get; }
    }

    /// <summary>One TCP connection to a simulated server: calls wait for their reply; pushes go to a callback.</summary>
    internal sealed class SimConnection : IDisposable
    {
        private readonly TcpClient _tcp = new TcpClient();
        private readonly StreamReader _reader;
        private readonly StreamWriter _writer;
        private readonly ConcurrentDictionary<int, TaskCompletionSource<JObject>> _pending = new ConcurrentDictionary<int, TaskCompletionSource<JObject>>();
        private int _lastId;
        private volatile bool _closed;

        public SimConnection(string host, int port)
        {
            try
            {
                if (!_tcp.ConnectAsync(host, port).Wait(Wire.TimeoutMs))
                    throw new TimeoutException($"Connecting to {host}:{port} timed out.");
            }
            catch (AggregateException e)
            {
                _tcp.Close();
                throw e.GetBaseException();
            }
            var stream = _tcp.GetStream();
            _reader = new StreamReader(stream, Encoding.UTF8);
            _writer = new StreamWriter(stream, new UTF8Encoding(false));
        }

        /// <summary>Starts reading; dropped is called once when the server goes away (not after Dispose).</summary>
        public void Start(Action<JObject> push, Action<Exception> dropped) =>
            new Thread(() => ReadLoop(push, dropped)) { IsBackground = true, Name = "OPC stand-in connection" }.Start();

        public JObject Call(JObject request)
        {
            var id = Interlocked.Increment(ref _lastId);
            var reply = new TaskCompletionSource<JObject>(TaskCreationOptions.RunContinuationsAsynchronously);
            _pending[id] = reply;
            request["id"] = id;
            try
            {
                lock (_writer) Wire.Write(_writer, request);
                if (Task.WhenAny(reply.Task, Task.Delay(Wire.TimeoutMs)).Result != reply.Task)
                    throw new TimeoutException($"The server did not answer '{request["op"]}' in time.");
            }
            finally
            {
                _pending.TryRemove(id, out _);
            }
            var answer = reply.Task.GetAwaiter().GetResult();
            if ((bool?)answer["ok"] != true)
                throw new SimCallException((uint?)answer["code"] ?? 0x80000000, (string)answer["error"]);
            return answer;
        }

        private void ReadLoop(Action<JObject> push, Action<Exception> dropped)
        {
            Exception error = null;
            try
            {
                for (JObject message; (message = Wire.Read(_reader)) != null;)
                {
                    if (message["ev"] != null)
                        push(message);
                    else if (_pending.TryGetValue((int)message["id"], out var reply))
                        reply.TrySetResult(message);
                }
            }
            catch (Exception e)
            {
                error = e;
            }
            error = error ?? new IOException("The server closed the connection.");
            foreach (var reply in _pending.Values)
                reply.TrySetException(error);
            if (!_closed)
                dropped(error);
        }

        public void Dispose()
        {
            _closed = true;
            _tcp.Close();
        }
    }
}
