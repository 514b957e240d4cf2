using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using TELTATRA.Source.Opc.Business.Enumerations;
using TELTATRA.Source.Opc.Business.Interfaces;

namespace TELTATRA.Source.Opc.Business.DTOs
{
    /// <summary>
    /// The light view of an item; its alarm list is kept by reference, so alarms added to the list
    /// after it is set belong to the item.
    /// </summary>
    public class ItemLightDto : IItemLightView
    {
        public Guid Id { get; set; }

        public string ItemId { get; set; }

        public string Name { get; set; }

        public AlarmType Type { get; set; }

        public BitPickOption BitPick { get; set; }

        public DateTime LastModifiedDate { get; set; }

        public IEnumerable<IAlarmLightView> Alarms { get; set; }
    }

    public class AlarmLightDto : IAlarmLightView
    {
        public Guid Id { get; set; }

        public AlarmDetailsType Type { get; set; }

        public string AlarmConditionValue { get; set; }

        public ComparisionOperator Operator { get; set; }
    }

    /// <summary>
    /// The module's health as the runtime reports it (serialized as JSON).
    /// </summary>
    public class ModuleHealthStatus
    {
        public DateTime LastUpdateTime { get; set; }

        public string Details { get; set; }

        public ErrorCode ErrorCode { get; set; }

        public string Value { get; set; }
    }

    /// <summary>
    /// How to reach an OPC server, for a connection test, a browse or a read without a stored source.
    /// </summary>
    [DataContract]
    public class ConnectionDto
    {
        [DataMember] public Guid SourceId { get; set; }
        [DataMember] public string SourceName { get; set; }
        [DataMember] public bool IsUAServer { get; set; }
        [DataMember] public bool IsLocalServer { get; set; }
        [DataMember] public string Machine { get; set; }
        [DataMember] public string ServerAddress { get; set; }
        [DataMember] public string Username { get; set; }
        [DataMember] public string Password { get; set; }
        [DataMember] public string FileName { get; set; }
        [DataMember] public bool MessageSecurityPreference { get; set; }
        [DataMember] public bool RejectObsoleteSecurityPolicies { get; set; }
        [DataMember] public bool RequireAuthentication { get; set; }
        [DataMember] public bool RequireConfidentiality { get; set; }
        [DataMember] public bool RequireIntegrity { get; set; }
        [DataMember] public AuthenticationTypes AuthenticationType { get; set; }
        [DataMember] public EndpointSelectionPolicyTypes EndpointSelectionPolicyType { get; set; }

        /// <summary>
        /// Whether the other reaches the same server the same way (the source it is for aside).
        /// </summary>
        public bool ServerPropertiesEqual(ConnectionDto other) =>
            other != null && (IsUAServer, IsLocalServer, Machine, ServerAddress, Username, Password, FileName, MessageSecurityPreference, RejectObsoleteSecurityPolicies,
                RequireAuthentication, RequireConfidentiality, RequireIntegrity, AuthenticationType, EndpointSelectionPolicyType)
            .Equals((other.IsUAServer, other.IsLocalServer, other.Machine, other.ServerAddress, other.Username, other.Password, other.FileName, other.MessageSecurityPreference,
                other.RejectObsoleteSecurityPolicies, other.RequireAuthentication, other.RequireConfidentiality, other.RequireIntegrity, other.AuthenticationType, other.EndpointSelectionPolicyType));
    }

    /// <summary>
    /// Which item to read, how to pick its bit, and the item whose value substitutes it.
    /// </summary>
    [DataContract]
    public class ReadItemValueArgsDto
    {
        [DataMember] public string ItemId { get; set; }
        [DataMember] public BitPickOption BitPick { get; set; }
        [DataMember] public int BitIndex { get; set; }
        [DataMember] public string ValueSubstitutionItemId { get; set; }
    }

    /// <summary>
    /// The values read of an item and of its substitution item.
    /// </summary>
    [DataContract]
    public class ReadItemValueDto
    {
        [DataMember] public string CurrentValue { get; set; }
        [DataMember] public string CurrentValueSubstitution { get; set; }
    }
}
