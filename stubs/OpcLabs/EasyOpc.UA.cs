// Stands in for QuickOPC's OpcLabs.EasyOpc.UA (.Engine, .AddressSpace, .AddressSpace.Standard, .OperationModel):
// endpoint/node descriptors and ids, attribute data, shared engine parameters, browse elements, arguments,
// results, exceptions and the data-change and server-condition event arguments.
using System;
using System.Collections.ObjectModel;
using OpcLabs.BaseLib;
using OpcLabs.BaseLib.Communication;
using OpcLabs.BaseLib.IdentityModel.User;
using OpcLabs.BaseLib.OperationModel;
using OpcLabs.EasyOpc.UA.AddressSpace;
using OpcLabs.EasyOpc.UA.Engine;

namespace OpcLabs.EasyOpc.UA
{
    /// <summary>An OPC UA endpoint: opc.tcp://host:port/path; the simulated server on host:port answers it.</summary>
    public class UAEndpointDescriptor
    {
        public UAEndpointDescriptor(string url) { Url = url; }

        public string Url { get; }
        /// <summary>
        /// UserIdentity and EndpointSelectionPolicy are only stored here. The client in this stub
        /// reaches the simulated server with the host and port of Url alone, whereas QuickOPC uses
        /// them to authenticate the user and to choose the server endpoint and its message
        /// security.
        /// </summary>
        public UserIdentity UserIdentity { get; set; }
        public UAEndpointSelectionPolicy EndpointSelectionPolicy { get; set; }

        public override string ToString() => Url;
    }

    public class UANodeId
    {
        public UANodeId(string expandedText) { ExpandedText = expandedText; }

        public string ExpandedText { get; }

        public override string ToString() => ExpandedText;

        public static implicit operator string(UANodeId nodeId) => nodeId?.ExpandedText;
    }

    public class UANodeDescriptor
    {
        public UANodeDescriptor(UANodeId nodeId) { NodeId = nodeId; }

        public UANodeDescriptor(string nodeIdExpandedText) : this(new UANodeId(nodeIdExpandedText)) { }

        public UANodeId NodeId { get; }
        public string BrowsePath { get; internal set; }
        public string ArgumentString => NodeId.ExpandedText;

        public override string ToString() => ArgumentString;

        public static implicit operator UANodeDescriptor(string nodeIdExpandedText) => new UANodeDescriptor(nodeIdExpandedText);
        public static implicit operator UANodeDescriptor(UANodeId nodeId) => new UANodeDescriptor(nodeId);
    }

    /// <summary>A value with its OPC UA status code and timestamps.</summary>
    public class UAAttributeData
    {
        public UAAttributeData(object value, uint statusCode, DateTime sourceTimestamp)
        {
            Value = value;
            StatusCode = statusCode;
            // In this stub the server timestamp is always the source timestamp and
            // ServerPicoseconds stays 0, while in OPC UA the server stamps each value with its own
            // time.
            SourceTimestamp = ServerTimestamp = sourceTimestamp;
        }

        public object Value { get; }
        public Type ValueType => Value?.GetType();
        public uint StatusCode { get; }
        public bool HasGoodStatus => (StatusCode & 0xC0000000) == 0;
        public bool HasBadStatus => (StatusCode & 0x80000000) != 0;
        public DateTime SourceTimestamp { get; }
        public DateTime SourceTimestampLocal => SourceTimestamp.ToLocalTime();
        public DateTime ServerTimestamp { get; }
        public int ServerPicoseconds { get; }

        public override string ToString() => $"{Value} @{SourceTimestampLocal:O}; 0x{StatusCode:X8}";
    }

    /// <summary>OPC UA status codes (values from the OPC UA specification).</summary>
    public static class UACodeBits
    {
        public const uint BadCertificateUntrusted = 0x801A0000;
    }

    public class UAMonitoringParameters
    {
        public UAMonitoringParameters(int samplingInterval) { SamplingInterval = samplingInterval; }

        /// <summary>
        /// Only SamplingInterval reaches the simulated server. The filter, queue and encoding
        /// properties have no setter and keep their defaults, whereas an OPC UA server applies a
        /// monitored item's queue size and data-change filter.
        /// </summary>
        public UADataChangeFilter DataChangeFilter { get; }
        public int SamplingInterval { get; }
        public bool DiscardOldest { get; }
        public int QueueSize { get; }
        public string EncodingName { get; }
    }

    public class UADataChangeFilter
    {
        public string DeadbandType { get; }
        public double DeadbandValue { get; }
        public string StandardName { get; }
        public string Trigger { get; }
    }

    public class UASubscriptionParameters
    {
        public UASubscriptionParameters(int publishingInterval) { PublishingInterval = publishingInterval; }

        public byte Priority { get; }
        public int PublishingInterval { get; }
        public string StandardName { get; }
    }

    public class UABrowseParameters
    {
        public UABrowseParameters(UANodeClass nodeClasses, UANodeId[] referenceTypeIds)
        {
            NodeClasses = nodeClasses;
            ReferenceTypeIds = referenceTypeIds;
        }

        public UANodeClass NodeClasses { get; }
        public UANodeId[] ReferenceTypeIds { get; }
    }

    /// <summary>Settings shared by every EasyUAClient of the process (kept as state).</summary>
    public class EasyUASharedParameters
    {
        public UAClientServerEngineParameters EngineParameters { get; } = new UAClientServerEngineParameters();
    }

    public class EasyUAServerConditionChangedEventArgs : OperationEventArgs
    {
        public EasyUAServerConditionChangedEventArgs(string endpoint, ConnectionState connectionState, Exception exception) : base(exception)
        {
            Endpoint = endpoint;
            ConnectionState = connectionState;
        }

        public string Endpoint { get; }
        public ConnectionState ConnectionState { get; }
        public bool Connected => ConnectionState == ConnectionState.Connected;

        public override string ToString() => $"{Endpoint}: {ConnectionState}" + (Succeeded ? "" : $" ({ErrorMessage})");
    }
}

namespace OpcLabs.EasyOpc.UA.Engine
{
    public class UAClientServerEngineParameters
    {
        public UACertificateAcceptancePolicy CertificateAcceptancePolicy { get; } = new UACertificateAcceptancePolicy();
        public UAApplicationParameters ApplicationParameters { get; } = new UAApplicationParameters();
    }

    public class UACertificateAcceptancePolicy
    {
        /// <summary>
        /// This policy and the manifest's store paths are only kept here, since the simulated
        /// servers talk over plain TCP without certificates. QuickOPC checks each server
        /// certificate against these settings and uses these stores.
        /// </summary>
        public Collection<string> TrustedEndpointUrlStrings { get; } = new Collection<string>();
        public bool AcceptAnyCertificate { get; set; }
        public bool AllowUserAcceptCertificate { get; set; }
        public bool AllowSha1SignedCertificates { get; set; }
        public int MinimumCertificateKeySize { get; set; }
    }

    public class UAApplicationParameters
    {
        public UAApplicationManifest ApplicationManifest { get; } = new UAApplicationManifest();
    }

    public class UAApplicationManifest
    {
        public string InstanceTrustedStorePath { get; set; }
        public string RejectedStorePath { get; set; }
        public string InstanceOwnStorePath { get; set; }
    }

    [Flags]
    public enum UAMessageSecurityModes { None = 1, Sign = 2, SignAndEncrypt = 4, Secure = Sign | SignAndEncrypt, All = None | Secure }

    public class UAEndpointSelectionPolicy
    {
        public UAEndpointSelectionPolicy(UAMessageSecurityModes allowedMessageSecurityModes) { AllowedMessageSecurityModes = allowedMessageSecurityModes; }

        public UAMessageSecurityModes AllowedMessageSecurityModes { get; }
        public Sign MessageSecurityPreference { get; set; }
        public bool RejectObsoleteSecurityPolicies { get; set; }
        public bool RequireAuthentication { get; set; }
        public bool RequireConfidentiality { get; set; }
        public bool RequireIntegrity { get; set; }
    }
}

namespace OpcLabs.EasyOpc.UA.AddressSpace
{
    /// <summary>Node classes (values from the OPC UA specification).</summary>
    [Flags]
    public enum UANodeClass
    {
        Unspecified = 0, Object = 1, Variable = 2, Method = 4, ObjectType = 8, VariableType = 16, ReferenceType = 32, DataType = 64, View = 128, All = 255
    }

    public class UANodeElement
    {
        internal UANodeElement(UANodeId nodeId, string displayName, UANodeClass nodeClass, string browsePath)
        {
            NodeId = nodeId;
            DisplayName = displayName;
            NodeClass = nodeClass;
            BrowsePath = browsePath;
        }

        public UANodeId NodeId { get; }
        public string DisplayName { get; }
        public UANodeClass NodeClass { get; }
        public string BrowsePath { get; }

        public UANodeDescriptor ToUANodeDescriptor() => new UANodeDescriptor(NodeId) { BrowsePath = BrowsePath };
    }

    public class UANodeElementCollection : Collection<UANodeElement> { }
}

namespace OpcLabs.EasyOpc.UA.AddressSpace.Standard
{
    public static class UAObjectIds
    {
        public static UANodeId ObjectsFolder => new UANodeId("i=85");
        public static UANodeId Server => new UANodeId("i=2253");
    }

    public static class UAReferenceTypeIds
    {
        public static UANodeId References => new UANodeId("i=31");
    }
}

namespace OpcLabs.EasyOpc.UA.OperationModel
{
    public class UAException : OperationException
    {
        public UAException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>An error status answered by the server; ServiceResult is its OPC UA status code.</summary>
    public class UAServiceException : UAException
    {
        public UAServiceException(uint serviceResult, string message) : base(message, null) { ServiceResult = serviceResult; }

        public uint ServiceResult { get; }
    }

    public class UABrowseArguments
    {
        public UAEndpointDescriptor EndpointDescriptor { get; set; }
        public UANodeDescriptor NodeDescriptor { get; set; }
        public UABrowseParameters BrowseParameters { get; set; }
    }

    public class UANodeElementCollectionResult : OperationResult
    {
        private readonly UANodeElementCollection _value;

        public UANodeElementCollectionResult(UANodeElementCollection value) : base(null) { _value = value; }

        public UANodeElementCollectionResult(Exception exception) : base(exception) { }

        /// <summary>The nodes found; throws the operation's exception when it failed.</summary>
        public UANodeElementCollection Value => Succeeded ? _value : throw Exception;
    }

    public class EasyUAMonitoredItemArguments
    {
        public EasyUAMonitoredItemArguments(UAEndpointDescriptor endpointDescriptor, UANodeDescriptor nodeDescriptor, UAMonitoringParameters monitoringParameters, UASubscriptionParameters subscriptionParameters)
        {
            EndpointDescriptor = endpointDescriptor;
            NodeDescriptor = nodeDescriptor;
            MonitoringParameters = monitoringParameters;
            SubscriptionParameters = subscriptionParameters;
        }

        public UAEndpointDescriptor EndpointDescriptor { get; }
        public UANodeDescriptor NodeDescriptor { get; }
        public string AttributeId => "Value";
        public bool AutoConditionRefresh { get; }
        public UAMonitoringParameters MonitoringParameters { get; }
        public UASubscriptionParameters SubscriptionParameters { get; }
    }

    /// <summary>A new value of a monitored node, or (AttributeData null, Exception set) the failure that replaced it.</summary>
    public class EasyUADataChangeNotificationEventArgs : OperationEventArgs
    {
        public EasyUADataChangeNotificationEventArgs(EasyUAMonitoredItemArguments arguments, UAAttributeData attributeData, Exception exception) : base(exception)
        {
            Arguments = arguments;
            AttributeData = attributeData;
        }

        public EasyUAMonitoredItemArguments Arguments { get; }
        public UAAttributeData AttributeData { get; }

        public override string ToString() => $"{Arguments.EndpointDescriptor} [{Arguments.NodeDescriptor}] " + (Succeeded ? AttributeData?.ToString() : ErrorMessage);
    }
}
