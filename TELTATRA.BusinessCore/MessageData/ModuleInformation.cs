using System;
using System.Runtime.Serialization;
using TELTATRA.BusinessCore.Enumerations;

namespace TELTATRA.BusinessCore.MessageData
{
    /// <summary>
    /// Names a module of the system: its system, type, peer group and group type.
    /// </summary>
    [DataContract]
    public class ModuleInformation
    {
        public ModuleInformation(string system)
        {
            System = system;
        }

        public ModuleInformation(string system, string type, string peerGroup, string friendlyName) : this(system)
        {
            Type = type;
            PeerGroup = peerGroup;
            FriendlyName = friendlyName;
        }

        [DataMember] public string System { get; set; }
        [DataMember] public string Type { get; set; }
        [DataMember] public string PeerGroup { get; set; }
        [DataMember] public string FriendlyName { get; set; }
        [DataMember] public Version Version { get; set; }
        [DataMember] public ModuleGroupType ModuleGroupType { get; set; }
    }

    /// <summary>
    /// The health of a module as it reports it.
    /// </summary>
    [DataContract]
    public class ModuleStatus
    {
        public ModuleStatus(ModuleInformation module, StartupStatus status, string details)
        {
            Module = module;
            Status = status;
            Details = details;
        }

        [DataMember] public ModuleInformation Module { get; set; }
        [DataMember] public StartupStatus Status { get; set; }
        [DataMember] public string Details { get; set; }
    }

    /// <summary>
    /// A service that a program hosts: its contract and address.
    /// </summary>
    [DataContract]
    public class ServiceInformation
    {
        [DataMember] public string ContractName { get; set; }
        [DataMember] public string Location { get; set; }
    }

    /// <summary>
    /// An endpoint of a module, as discovery hands it to every module.
    /// </summary>
    [DataContract]
    public class ServiceEndpointCacheItem
    {
        [DataMember] public ModuleInformation Module { get; set; }
        [DataMember] public string ContractName { get; set; }
        [DataMember] public string Location { get; set; }
    }
}
