/*
 * Defines service contracts and proxies for the OPC runtime's connection test, certificate store
 * and browsing, plus the data contracts of the browse results. RuntimeServices picks the OPC
 * runtime of this peer group and calls one contract on its preferred endpoint, and it returns
 * either the answer or the reason the call failed. The commands use it from the app server.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using TELTATRA.BusinessCore.Discovery;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.Source.Opc.Business.Commands;
using TELTATRA.Source.Opc.Business.DTOs;

namespace TELTATRA.Source.Opc.Business.ConfigurationClient
{
    /// <summary>
    /// The runtime's connection test, as its IOpcConnectService serves it.
    /// </summary>
    [ServiceContract(Name = "IOpcConnectService")]
    public interface IOpcConnectService
    {
        /// <summary>
        /// Returns the runtime's own verdict on the connection; TestConnectionCommand wraps this
        /// verdict inside the call's result.
        /// </summary>
        [OperationContract]
        Task<GenericResult> Connect(ConnectionDto connectionDto);
    }

    /// <summary>
    /// The runtime's OPC UA certificate list, as its ICertificateService serves it.
    /// </summary>
    [ServiceContract(Name = "ICertificateService")]
    public interface ICertificateService
    {
        /// <summary>
        /// Both certificate operations are synchronous, unlike Connect, and callers wrap them in
        /// Task.FromResult.
        /// </summary>
        [OperationContract]
        GenericResult<List<CertificateInfo>> FetchAllCertificateInfos();

        [OperationContract]
        GenericResult TrustCertificate(CertificateInfo certificateInfo);
    }

    /// <summary>
    /// The runtime's browsing of machines, OPC DA servers and server items, as its IOpcBrowseService serves it.
    /// </summary>
    [ServiceContract(Name = "IOpcBrowseService")]
    public interface IOpcBrowseService
    {
        [OperationContract]
        BrowseServerInfoResult GetServerInfoForMachine(string machineName);

        [OperationContract]
        BrowseLeavesResult BrowseLeavesForMachine(ConnectionDto connectionDto);

        [OperationContract]
        NetworkBrowseResult GetMachineNames();
    }

    /// <summary>
    /// The data contract namespace must equal the runtime's namespace, or deserialized members come
    /// back empty. BrowseItemDto alone uses the ".Dto" suffix.
    /// </summary>
    [DataContract(Namespace = RuntimeServices.Namespace)]
    public class OpcDaServerInfo
    {
        [DataMember] public string Description { get; set; }
        [DataMember] public string ProgId { get; set; }
        [DataMember] public string Vendor { get; set; }
        [DataMember] public string ServerClass { get; set; }
    }

    [DataContract(Namespace = RuntimeServices.Namespace)]
    public class BrowseServerInfoResult
    {
        /// <summary>
        /// Pairs with Succeeded; the list is meaningful only when Succeeded is true.
        /// </summary>
        [DataMember] public List<OpcDaServerInfo> ServerInfos { get; set; }
        [DataMember] public bool Succeeded { get; set; }
    }

    [DataContract(Namespace = RuntimeServices.Namespace + ".Dto")]
    public class BrowseItemDto
    {
        [DataMember] public string ItemId { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string DataType { get; set; }
        [DataMember] public string Path { get; set; }
    }

    [DataContract(Namespace = RuntimeServices.Namespace)]
    public class BrowseLeavesResult
    {
        [DataMember] public List<BrowseItemDto> Leaves { get; set; }
        [DataMember] public bool Succeeded { get; set; }
    }

    [DataContract(Namespace = RuntimeServices.Namespace)]
    public class NetworkBrowseResult
    {
        /// <summary>
        /// Despite the name ServerInfos, GetMachineNames fills this list with plain strings. Only
        /// this result type carries an ErrorMessage.
        /// </summary>
        [DataMember] public List<string> ServerInfos { get; set; }
        [DataMember] public bool Succeeded { get; set; }
        [DataMember] public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// The connect proxy forwards to its channel and keeps no state, as do the other two proxies
    /// below.
    /// </summary>
    public class OpcConnectServiceClient : ClientBase<IOpcConnectService>, IOpcConnectService
    {
        public OpcConnectServiceClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public Task<GenericResult> Connect(ConnectionDto connectionDto) => Channel.Connect(connectionDto);
    }

    public class CertificateServiceClient : ClientBase<ICertificateService>, ICertificateService
    {
        public CertificateServiceClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public GenericResult<List<CertificateInfo>> FetchAllCertificateInfos() => Channel.FetchAllCertificateInfos();

        public GenericResult TrustCertificate(CertificateInfo certificateInfo) => Channel.TrustCertificate(certificateInfo);
    }

    public class OpcBrowseServiceClient : ClientBase<IOpcBrowseService>, IOpcBrowseService
    {
        public OpcBrowseServiceClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public BrowseServerInfoResult GetServerInfoForMachine(string machineName) => Channel.GetServerInfoForMachine(machineName);

        public BrowseLeavesResult BrowseLeavesForMachine(ConnectionDto connectionDto) => Channel.BrowseLeavesForMachine(connectionDto);

        public NetworkBrowseResult GetMachineNames() => Channel.GetMachineNames();
    }

    /// <summary>
    /// Calls a service of the runtime of this module's peer group, as the commands do on the app server.
    /// </summary>
    internal static class RuntimeServices
    {
        /// <summary>
        /// The data contract namespace of the runtime's browse results.
        /// </summary>
        public const string Namespace = "http://schemas.datacontract.org/2004/07/TELTATRA.Source.Opc.Runtime.Services";

        /// <summary>
        /// Every read builds a new description from the current ModuleInfo system and peer group
        /// with the module name "OPC".
        /// </summary>
        public static ModuleInformation Runtime => new ModuleInformation(ModuleInfo.System, "OPC", ModuleInfo.PeerGroup, "");

        /// <summary>
        /// The answer of the first runtime endpoint that answers, or why none did.
        /// </summary>
        public static async Task<GenericResult<T>> CallAsync<TContract, TClient, T>(Func<TContract, Task<T>> call)
            where TContract : class
            where TClient : ClientBase<TContract>
        {
            // The lambda captures this variable and fills it. If the call never completed, it
            // keeps its default value, which is read only on success.
            var answer = default(T);
            // Only the preferred endpoint's answer is kept, whereas RuntimeNotifier and
            // WaitUntilNotBusyCommand call all endpoints.
            var result = await new Invoker<TContract, TClient>(Runtime).TryInvokePreferredAsync(async service => answer = await call(service));
            // On failure the invoker's result is wrapped, so the caller sees its error. For
            // example, an unreachable runtime gives Succeeded false, while an answered call gives
            // Succeeded true with the service's reply as Result.
            return result.Succeeded ? new GenericResult<T>(answer) : new GenericResult<T>(result);
        }
    }
}
