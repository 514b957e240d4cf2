// Stands in for QuickOPC's OpcLabs.EasyOpc and OpcLabs.EasyOpc.DataAccess (.AddressSpace, .OperationModel):
// the server, item and node descriptors, browse elements, value-timestamp-quality and item-change event arguments.
using System;
using System.Collections.ObjectModel;
using OpcLabs.BaseLib.OperationModel;
using OpcLabs.EasyOpc.DataAccess.AddressSpace;

namespace OpcLabs.EasyOpc
{
    /// <summary>An OPC server registered on a machine, as browsed.</summary>
    public class ServerElement
    {
        public string Description { get; internal set; }
        public string ProgId { get; internal set; }
        public string Vendor { get; internal set; }
        public string ServerClass { get; internal set; }
    }

    public class ServerElementCollection : Collection<ServerElement> { }

    /// <summary>Identifies an OPC DA server: machine (host) and server class (ProgID).</summary>
    public class ServerDescriptor
    {
        public ServerDescriptor(string host, string serverClass)
        {
            Host = host;
            ServerClass = serverClass;
        }

        public string Host { get; }
        public string ServerClass { get; }
        public string ClsidString => "";
        public string Technology => "Classic";
        public string DescriptorString => $"opcda://{Host}/{ServerClass}";

        public override string ToString() => DescriptorString;
    }
}

namespace OpcLabs.EasyOpc.DataAccess
{
    /// <summary>Identifies a node (branch or leaf) by its item id; "" is the root.</summary>
    public class DANodeDescriptor
    {
        public DANodeDescriptor(string itemId) { ItemId = itemId ?? ""; }

        public DANodeDescriptor(DANodeElement nodeElement) : this(nodeElement.ItemId) { }

        public string ItemId { get; }

        public static implicit operator DANodeDescriptor(string itemId) => new DANodeDescriptor(itemId);
    }

    public class DAItemDescriptor : DANodeDescriptor
    {
        public DAItemDescriptor(string itemId) : base(itemId) { }

        public string NodeId => ItemId;
        /// <summary>
        /// NodePath, AccessPath, BrowsePath and RequestedDataType are never set in this stub and
        /// stay null, unlike QuickOPC's DAItemDescriptor, where they can be given.
        /// </summary>
        public string NodePath { get; }
        public string AccessPath { get; }
        public string ArgumentString => ItemId;
        public bool IsRoot => ItemId.Length == 0;
        public string BrowsePath { get; }
        public Type RequestedDataType { get; }
    }

    public class DAGroupParameters
    {
        public DAGroupParameters(int requestedUpdateRate) { RequestedUpdateRate = requestedUpdateRate; }

        /// <summary>
        /// StandardName is always null and Locale and PercentDeadband are always 0 in this stub,
        /// unlike QuickOPC's DAGroupParameters, where they can be set.
        /// </summary>
        public string StandardName { get; }
        public int Locale { get; }
        public float PercentDeadband { get; }
        public int RequestedUpdateRate { get; }
    }

    /// <summary>An OPC DA quality word: good is 0xC0 in the quality bits, bad 0x00, uncertain 0x40.</summary>
    public class DAQuality
    {
        public DAQuality(int statusCode) { StatusCode = statusCode; }

        public int StatusCode { get; }
        public bool IsGood => (StatusCode & 0xC0) == 0xC0;
        public bool IsBad => (StatusCode & 0xC0) == 0;

        public override string ToString() => $"{(IsGood ? "Good" : IsBad ? "Bad" : "Uncertain")} ({StatusCode})";
    }

    /// <summary>Value, timestamp and quality of an item.</summary>
    public class DAVtq
    {
        public DAVtq(object value, DateTime timestamp, DAQuality quality)
        {
            Value = value;
            Timestamp = timestamp;
            Quality = quality;
        }

        public object Value { get; }
        public bool HasValue => Value != null;
        public Type ValueType => Value?.GetType();
        public DateTime Timestamp { get; }
        public DateTime TimestampLocal => Timestamp.ToLocalTime();
        public DAQuality Quality { get; }

        public override string ToString() => $"{Value} @{TimestampLocal:O}; {Quality}";
    }
}

namespace OpcLabs.EasyOpc.DataAccess.AddressSpace
{
    public enum DABrowseFilter { All, Branches, Leaves }

    public class DABrowseParameters
    {
        public DABrowseParameters(DABrowseFilter browseFilter) { BrowseFilter = browseFilter; }

        public DABrowseFilter BrowseFilter { get; }
    }

    public class DANodeElement
    {
        internal DANodeElement(string itemId, string name, string nodePath, bool isBranch)
        {
            ItemId = itemId;
            Name = name;
            NodePath = nodePath;
            IsBranch = isBranch;
        }

        public string ItemId { get; }
        public string Name { get; }
        public string NodePath { get; }
        public bool IsBranch { get; }
    }

    public class DANodeElementCollection : Collection<DANodeElement> { }
}

namespace OpcLabs.EasyOpc.DataAccess.OperationModel
{
    public class EasyDAItemSubscriptionArguments
    {
        public EasyDAItemSubscriptionArguments(ServerDescriptor serverDescriptor, DAItemDescriptor itemDescriptor, DAGroupParameters groupParameters)
        {
            ServerDescriptor = serverDescriptor;
            ItemDescriptor = itemDescriptor;
            GroupParameters = groupParameters;
        }

        public ServerDescriptor ServerDescriptor { get; }
        public DAItemDescriptor ItemDescriptor { get; }
        public DAGroupParameters GroupParameters { get; }
    }

    /// <summary>A new value of a subscribed item, or (Vtq null, Exception set) the failure that replaced it.</summary>
    public class EasyDAItemChangedEventArgs : OperationEventArgs
    {
        public EasyDAItemChangedEventArgs(EasyDAItemSubscriptionArguments arguments, DAVtq vtq, Exception exception) : base(exception)
        {
            Arguments = arguments;
            Vtq = vtq;
        }

        public EasyDAItemSubscriptionArguments Arguments { get; }
        public DAVtq Vtq { get; }

        public override string ToString() => $"{Arguments.ServerDescriptor} [{Arguments.ItemDescriptor.ItemId}] " + (Succeeded ? Vtq?.ToString() : ErrorMessage);
    }
}
