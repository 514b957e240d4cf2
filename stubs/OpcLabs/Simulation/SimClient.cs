// Stands in for the connection and subscription engine inside QuickOPC's EasyDAClient and EasyUAClient:
// opens connections to the simulated servers on demand, keeps the subscriptions, raises the client events
// in order on one background queue, and on a lost connection reports it and reconnects and resubscribes.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using OpcLabs.BaseLib.OperationModel;

namespace TELTATRA.Stubs.OpcServers
{
    /// <summary>What a client turns into its own exceptions and events.</summary>
    internal interface ISimClientEvents
    {
        Exception Wrap(Exception error);
        void OnData(object state, JObject data, Exception error);
        void OnConnection(string endpoint, bool connected, Exception error);
        void OnFailure(Exception error);
        void OnLog(EventLogEntryType entryType, string message);
    }

    internal sealed class SimClient : IDisposable
    {
        private const int ReconnectDelayMs = 2000;
        private static int _lastHandle;

        private sealed class Subscription
        {
            public int Handle;
            public string Host, Key;
            public int Port;
            public JObject Request;
            public object State;
        }

        private readonly object _lock = new object();
        private readonly object _queueLock = new object();
        private readonly Dictionary<string, SimConnection> _connections = new Dictionary<string, SimConnection>();
        private readonly ConcurrentDictionary<int, Subscription> _subscriptions = new ConcurrentDictionary<int, Subscription>();
        private readonly ISimClientEvents _owner;
        private readonly string _kind;
        private Task _queue = Task.CompletedTask;
        private Timer _reconnect;
        private bool _disposed;

        /// <param name="kind">"DA" or "UA": the server checks it on connecting.</param>
        public SimClient(ISimClientEvents owner, string kind)
        {
            _owner = owner;
            _kind = kind;
        }

        public JObject Call(string host, int port, JObject request) => Wrapped(() => Connection(host, port).Call(request));

        /// <summary>Subscribes (request op "sub" with node and rate); pushes for the returned handle go to OnData with state.</summary>
        public int Subscribe(string host, int port, JObject request, object state)
        {
            var subscription = new Subscription { Handle = Interlocked.Increment(ref _lastHandle), Host = host, Port = port, Key = host + ":" + port, Request = request, State = state };
            request["handle"] = subscription.Handle;
            return Wrapped(() =>
            {
                var connection = Connection(host, port);
                _subscriptions[subscription.Handle] = subscription;
                try
                {
                    connection.Call(request);
                }
                catch
                {
                    _subscriptions.TryRemove(subscription.Handle, out _);
                    throw;
                }
                return subscription.Handle;
            });
        }

        public void Unsubscribe(int handle)
        {
            if (_subscriptions.TryRemove(handle, out var subscription))
                Wrapped(() => OpenConnection(subscription.Key)?.Call(new JObject { ["op"] = "unsub", ["handle"] = handle }));
        }

        public void UnsubscribeAll()
        {
            _subscriptions.Clear();
            SimConnection[] open;
            lock (_lock) open = _connections.Values.ToArray();
            foreach (var connection in open)
                Wrapped(() => connection.Call(new JObject { ["op"] = "unsuball" }));
        }

        public void Dispose()
        {
            SimConnection[] open;
            lock (_lock)
            {
                _disposed = true;
                open = _connections.Values.ToArray();
                _connections.Clear();
                _reconnect?.Dispose();
            }
            _subscriptions.Clear();
            foreach (var connection in open)
                connection.Dispose();
        }

        private T Wrapped<T>(Func<T> call)
        {
            try
            {
                return call();
            }
            catch (Exception e) when (!(e is OperationException))
            {
                throw _owner.Wrap(e);
            }
        }

        private SimConnection OpenConnection(string key)
        {
            lock (_lock) return _connections.TryGetValue(key, out var connection) ? connection : null;
        }

        /// <summary>The open connection to host:port, else a new one (its subscriptions are renewed on it).</summary>
        private SimConnection Connection(string host, int port)
        {
            var key = host + ":" + port;
            lock (_lock)
            {
                if (_disposed)
                    throw new ObjectDisposedException("The OPC client is disposed.");
                if (_connections.TryGetValue(key, out var open))
                    return open;
                var connection = new SimConnection(host, port);
                connection.Start(Push, error => Dropped(key, connection, error));
                try
                {
                    // The hello exchange makes the server refuse a client of the other kind ("DA"
                    // against a UA server, or the reverse) with an error. Real OPC DA clients use
                    // COM and OPC UA clients use opc.tcp, so neither can reach the other kind's
                    // server at all.
                    connection.Call(new JObject { ["op"] = "hello", ["kind"] = _kind });
                }
                catch
                {
                    connection.Dispose();
                    throw;
                }
                _connections[key] = connection;
                Post(() => _owner.OnLog(EventLogEntryType.Information, $"Connected to {key}."));
                Post(() => _owner.OnConnection(key, true, null));
                foreach (var subscription in _subscriptions.Values.Where(s => s.Key == key))
                {
                    try
                    {
                        connection.Call(subscription.Request);
                    }
                    catch (Exception e)
                    {
                        var error = _owner.Wrap(e);
                        Post(() => _owner.OnData(subscription.State, null, error));
                    }
                }
                return connection;
            }
        }

        private void Push(JObject message)
        {
            if (_subscriptions.TryGetValue((int)message["handle"], out var subscription))
                Post(() => _owner.OnData(subscription.State, message, null));
        }

        private void Dropped(string key, SimConnection connection, Exception cause)
        {
            lock (_lock)
            {
                if (_disposed || !_connections.TryGetValue(key, out var open) || open != connection)
                    return;
                _connections.Remove(key);
                _reconnect ??= new Timer(_ => Reconnect());
                _reconnect.Change(ReconnectDelayMs, Timeout.Infinite);
            }
            var error = _owner.Wrap(cause);
            Post(() => _owner.OnLog(EventLogEntryType.Warning, $"Connection to {key} lost: {cause.Message}"));
            Post(() => _owner.OnConnection(key, false, error));
            Post(() => _owner.OnFailure(error));
            foreach (var subscription in _subscriptions.Values.Where(s => s.Key == key))
                Post(() => _owner.OnData(subscription.State, null, error));
        }

        /// <summary>Reconnects every endpoint that still has subscriptions, retrying until it answers.</summary>
        private void Reconnect()
        {
            var retry = false;
            foreach (var lost in _subscriptions.Values.GroupBy(s => s.Key).Select(g => g.First()).Where(s => OpenConnection(s.Key) == null))
            {
                try
                {
                    Connection(lost.Host, lost.Port);
                }
                catch (Exception e)
                {
                    retry = true;
                    Post(() => _owner.OnLog(EventLogEntryType.Information, $"Reconnecting to {lost.Key} failed: {e.Message}"));
                }
            }
            lock (_lock)
                if (retry && !_disposed)
                    _reconnect.Change(ReconnectDelayMs, Timeout.Infinite);
        }

        /// <summary>Runs the event handlers one after another, off the connection threads; a failing handler is logged.</summary>
        private void Post(Action raise)
        {
            lock (_queueLock)
                _queue = _queue.ContinueWith(_ =>
                {
                    try
                    {
                        raise();
                    }
                    catch (Exception e)
                    {
                        _owner.OnLog(EventLogEntryType.Error, "An event handler failed: " + e.Message);
                    }
                }, TaskScheduler.Default);
        }
    }
}
