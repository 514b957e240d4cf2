// Stands in for the device behind the OPC servers: a tree of folders and typed items with their values,
// loaded from a JSON data file and shared by the simulated OPC DA and OPC UA servers.
// File format: nested objects are folders; an object with "type" (bool, int, double, string) and "value" is an item.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace TELTATRA.Stubs.OpcServers
{
    public enum NodeKind { Folder, Item, Property }

    public enum ItemQuality { Good, Uncertain, Bad }

    /// <summary>One value state of an item; replaced as a whole on every change.</summary>
    public sealed class ItemState
    {
        internal ItemState(object value, ItemQuality quality, long version)
        {
            Value = value;
            Quality = quality;
            TimestampUtc = DateTime.UtcNow;
            Version = version;
        }

        public object Value { get; }
        public ItemQuality Quality { get; }
        public DateTime TimestampUtc { get; }
        public long Version { get; }
    }

    /// <summary>A folder, item or property; Path is the dotted item id, BrowsePath the slash-separated names.</summary>
    public sealed class SimNode
    {
        private readonly object _lock = new object();

        internal SimNode(string name, string path, string browsePath, NodeKind kind, Type type = null, object value = null)
        {
            Name = name;
            Path = path;
            BrowsePath = browsePath;
            Kind = kind;
            Type = type;
            if (type != null)
                State = new ItemState(ConvertTo(value, type), ItemQuality.Good, 0);
        }

        public string Name { get; }
        public string Path { get; }
        public string BrowsePath { get; }
        public NodeKind Kind { get; }
        public Type Type { get; }
        public List<SimNode> Children { get; } = new List<SimNode>();
        public ItemState State { get; private set; }

        internal void Set(object value, ItemQuality quality)
        {
            lock (_lock)
                State = new ItemState(ConvertTo(value, Type), quality, State.Version + 1);
        }

        /// <summary>Converts like a server does on a write ("1"/"0" are accepted for bool); throws FormatException etc.</summary>
        private static object ConvertTo(object value, Type type)
        {
            if (type == typeof(bool) && value is string text && (text.Trim() == "1" || text.Trim() == "0"))
                return text.Trim() == "1";
            return value == null && type == typeof(string) ? null : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }

    public sealed class AddressSpace
    {
        private static readonly Dictionary<string, Type> Types = new Dictionary<string, Type>
        {
            ["bool"] = typeof(bool), ["int"] = typeof(int), ["double"] = typeof(double), ["string"] = typeof(string)
        };

        private readonly Dictionary<string, SimNode> _items = new Dictionary<string, SimNode>();

        private AddressSpace(JObject folders)
        {
            Root = new SimNode("", "", "", NodeKind.Folder);
            Add(Root, folders);
        }

        public SimNode Root { get; }
        public IEnumerable<SimNode> Items => _items.Values.OrderBy(n => n.Path, StringComparer.Ordinal);

        /// <summary>Raised after an item's value or quality changed (by a client write or the operator).</summary>
        public event Action<SimNode> Changed;

        public static AddressSpace Load(string file) => Parse(File.ReadAllText(file));

        public static AddressSpace Parse(string json) => new AddressSpace(JObject.Parse(json));

        public SimNode Find(string path) =>
            _items.TryGetValue(path, out var node) ? node : throw new KeyNotFoundException($"No item '{path}'.");

        public void Set(SimNode node, object value, ItemQuality quality = ItemQuality.Good)
        {
            node.Set(value, quality);
            Changed?.Invoke(node);
        }

        public void Set(string path, object value) => Set(Find(path), value);

        public void SetQuality(string path, ItemQuality quality)
        {
            var node = Find(path);
            Set(node, node.State.Value, quality);
        }

        private void Add(SimNode parent, JObject children)
        {
            foreach (var child in children.Properties())
            {
                var path = parent.Path.Length == 0 ? child.Name : parent.Path + "." + child.Name;
                var browsePath = parent.BrowsePath + "/" + child.Name;
                var body = (JObject)child.Value;
                if (body["type"] is JValue type)
                {
                    if (!Types.TryGetValue((string)type, out var clrType))
                        throw new FormatException($"Item '{path}' has unknown type '{type}' (bool, int, double or string).");
                    var item = new SimNode(child.Name, path, browsePath, NodeKind.Item, clrType, ((JValue)body["value"])?.Value);
                    _items.Add(path, item);
                    parent.Children.Add(item);
                }
                else
                {
                    var folder = new SimNode(child.Name, path, browsePath, NodeKind.Folder);
                    parent.Children.Add(folder);
                    Add(folder, body);
                }
            }
        }
    }
}
