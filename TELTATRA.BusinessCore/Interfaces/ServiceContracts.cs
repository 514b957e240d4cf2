using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Threading.Tasks;
using TELTATRA.BusinessCore.DTOs;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.BusinessCore.MessageData.Reporting;

namespace TELTATRA.BusinessCore.Interfaces
{
    /// <summary>
    /// What a source module offers the Dispatcher and the Reporting runtime.
    /// </summary>
    [ServiceContract(Namespace = "TELTATRA.BusinessCore.Interfaces")]
    public interface ISourceRuntime
    {
        [OperationContract]
        Task<GenericResult> RequestAck(AckRequestData ackRequestData);

        [OperationContract]
        Task Unsubscribe(UniqueAlarmId uniqueAlarmId);

        [OperationContract]
        Task RequestReportItems(string requestId, Collection<ReportItemKey> items);

        [OperationContract]
        Task RequestAlarms(string requestId, string connectionType, string state, int severity);

        [OperationContract]
        Task RequestAlarmsWithClass(string requestId, string connectionType, string state, int severity, Collection<Guid> classes);
    }

    /// <summary>
    /// Shelving of alarms.
    /// </summary>
    [ServiceContract(Namespace = "TELTATRA.BusinessCore.Interfaces")]
    public interface IAlarmAction
    {
        [OperationContract]
        Task<GenericResult> Shelve(ShelveRequestData requestData);

        [OperationContract]
        Task<GenericResult> Unshelve(ShelveRequestData requestData);

        [OperationContract]
        Task<GenericResult> ShelveGroup(ShelveGroupRequestData requestData);

        [OperationContract]
        Task<GenericResult> UnshelveGroup(ShelveGroupRequestData requestData);
    }

    [ServiceContract(Namespace = "TELTATRA.BusinessCore.Interfaces")]
    public interface IRuntimeInfo
    {
        /// <summary>
        /// Tells the runtime that the service endpoint cache changed.
        /// </summary>
        [OperationContract]
        Task RefreshServiceCache();
    }

    /// <summary>
    /// Module discovery: who a module is, what it hosts, and the endpoints of every module.
    /// </summary>
    [ServiceContract(Namespace = "TELTATRA.BusinessCore.Interfaces")]
    public interface IModuleInformation
    {
        [OperationContract]
        ModuleInformation GetModuleInfo();

        [OperationContract]
        List<ServiceInformation> GetModuleServices();

        [OperationContract]
        Task SetModuleEntryPoints(List<ServiceEndpointCacheItem> cacheItems);
    }

    [ServiceContract(Namespace = "TELTATRA.BusinessCore.Interfaces")]
    public interface IGuiHost
    {
        [OperationContract]
        ModuleUiComponentDto GetZip();

        [OperationContract]
        Task<GenericResult<byte[]>> GetZipFile();

        [OperationContract]
        bool CultureCodeUpdated(string cultureCode);
    }

    [ServiceContract(Namespace = "TELTATRA.BusinessCore.Interfaces")]
    public interface ISourceInfoProvider
    {
        [OperationContract]
        Task<GenericResult<int>> GetSourceInfo();
    }

    /// <summary>
    /// The health of a module.
    /// </summary>
    [ServiceContract(Namespace = "TELTATRA.BusinessCore.Interfaces")]
    public interface IModuleHealth
    {
        [OperationContract]
        Task<ModuleStatus> GetModuleHealthStatus();
    }

    /// <summary>
    /// The Core's licence service: the licence of a module.
    /// </summary>
    [ServiceContract(Namespace = "TELTATRA.BusinessCore.Interfaces")]
    public interface ILicenseService
    {
        [OperationContract]
        Task<GenericResult<LicenseData>> GetModuleLicense(ModuleInformation module);
    }

    /// <summary>
    /// A module's licence as the Core grants it.
    /// </summary>
    [DataContract]
    public class LicenseData
    {
        [DataMember] public bool IsLicensed { get; set; }
        [DataMember] public bool IsDemo { get; set; }
        [DataMember] public bool IsDemoExpired { get; set; }
        [DataMember] public bool IsViolated { get; set; }
        [DataMember] public string ViolationMessages { get; set; }
        [DataMember] public int ServerLimit { get; set; }
    }

    /// <summary>
    /// The paged data portal: business objects too large for one message travel in pages.
    /// </summary>
    [ServiceContract(Namespace = "TELTATRA.BusinessCore.Interfaces")]
    public interface IWcfPortal
    {
        [OperationContract]
        Task<byte[]> UpdatePagedAsync(PagedRequest pagedRequest);

        [OperationContract]
        Task<PagedRequest> FetchPagedAsync(PagedRequest pagedRequest);
    }

    /// <summary>
    /// One page of a serialized data-portal request or response.
    /// </summary>
    [DataContract]
    public class PagedRequest
    {
        [DataMember] public int TotalPages { get; set; }
        [DataMember] public byte[] PageData { get; set; }
        [DataMember] public Guid RequestId { get; set; }
        [DataMember] public int Page { get; set; }
    }
}
