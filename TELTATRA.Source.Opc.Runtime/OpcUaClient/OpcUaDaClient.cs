/*
 * Connects an OPC UA server to the base data-access client by wrapping one isolated EasyUAClient
 * and one endpoint descriptor built at construction from the connection settings. Start attaches
 * the connection, eventing-failure and data-change handlers and then browses the Server object, so
 * an unreachable or misconfigured endpoint makes Start return false. The base class drives reads,
 * writes and subscriptions through the GetValue, WriteItemValue, Subscribe and Unsubscribe
 * overrides, and each data change is filtered by success, quality and the shared AlarmMap before
 * being forwarded as a ClientReceivedDataDto. Stop detaches the handlers, clears the alarm map and
 * drops all monitored items, and Dispose releases the EasyUAClient.
 */
using JetBrains.Annotations;
using OpcLabs.BaseLib;
using OpcLabs.BaseLib.Communication;
using OpcLabs.BaseLib.IdentityModel.User;
using OpcLabs.EasyOpc.UA;
using OpcLabs.EasyOpc.UA.AddressSpace;
using OpcLabs.EasyOpc.UA.AddressSpace.Standard;
using OpcLabs.EasyOpc.UA.Engine;
using OpcLabs.EasyOpc.UA.OperationModel;
using System;
using System.Collections.Generic;
using System.Linq;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.Source.Opc.Business.DTOs;
using TELTATRA.Source.Opc.Business.Enumerations;
using TELTATRA.Source.Opc.Business.Resources;
using TELTATRA.Source.Opc.Business.Sources;
using TELTATRA.Source.Opc.Runtime.OpcUaClient.AlarmMapping;
using TELTATRA.Source.Opc.Runtime.Services.Dto;
using LogType = TELTATRA.BusinessCore.Helpers.LogType;

namespace TELTATRA.Source.Opc.Runtime.OpcUaClient
{
    /// <summary>
    /// Adapts the OPC UA client to the base data-access contract, which supplies the alarm map,
    /// logging and the events this class raises.
    /// </summary>
    internal class OpcUaDaClient : Win911OpcDaClient
    {
        /// <summary>
        /// Node id whose notifications are not forwarded when they map to exactly one alarm; the
        /// ConnectionDto constructor leaves it null, so that skip never matches a non-null item id.
        /// </summary>
        private readonly string _heartbeatItemName;
        /// <summary>
        /// Created with Isolated set to true and owned by this instance, which disposes it.
        /// </summary>
        private readonly EasyUAClient _easyUaClient;
        private readonly UAEndpointDescriptor _endpointDescriptor;

        /// <summary>
        /// Builds the endpoint straight from a ConnectionDto and always enables the base
        /// good-quality filter, with no heartbeat item.
        /// </summary>
        public OpcUaDaClient(ConnectionDto connectionDto)
            : base(true, connectionDto.SourceName)
        {
            _endpointDescriptor = CreateUaEndpointDescriptor(connectionDto);
            _easyUaClient = new EasyUAClient { Isolated = true };
        }

        /// <summary>
        /// Copies the source's connection and security settings into a ConnectionDto so that both
        /// constructors share CreateUaEndpointDescriptor, and takes the quality filter and
        /// heartbeat item from the source.
        /// </summary>
        public OpcUaDaClient(ISourceEdit opcUaSource)
            : base(opcUaSource.OnlyGoodQuality, opcUaSource.Name)
        {
            var connectionDto = new ConnectionDto()
            {
                Username = opcUaSource.Username,
                Password = opcUaSource.Password,
                FileName = opcUaSource.FileName,
                MessageSecurityPreference = opcUaSource.MessageSecurityPreference,
                RejectObsoleteSecurityPolicies = opcUaSource.RejectObsoleteSecurityPolicies,
                RequireAuthentication = opcUaSource.RequireAuthentication,
                RequireConfidentiality = opcUaSource.RequireConfidentiality,
                RequireIntegrity = opcUaSource.RequireIntegrity,
                ServerAddress = opcUaSource.ServerAddress,
                AuthenticationType = opcUaSource.Authentication,
                EndpointSelectionPolicyType = opcUaSource.EndpointSelectionPolicy
            };

            _heartbeatItemName = opcUaSource.HeartbeatItemName;
            _endpointDescriptor = CreateUaEndpointDescriptor(connectionDto);
            _easyUaClient = new EasyUAClient { Isolated = true };
        }

        /// <summary>
        /// Returns true only if every handler is attached and the Server-object browse succeeds;
        /// otherwise the exception is logged and false is returned.
        /// </summary>
        public override bool Start()
        {
            try
            {
                // Handlers are attached before the first server call so that condition changes
                // raised by that call are already observed.
                _easyUaClient.ServerConditionChanged += OnOpcServerConditionChanged;
                _easyUaClient.EventingFailure += OnEasyOpcUaEventingFailure;
                _easyUaClient.DataChangeNotification += OnEasyOpcUaDataChangeNotification;
                ToolkitLogger.LogLicenseInformation(_easyUaClient.LicenseInfo["Multipurpose.SerialNumber"]);
                // Browsing the Server object's properties makes a real round trip to the endpoint,
                // so a bad address, security mismatch or credential failure throws here and Start
                // reports failure.
                _easyUaClient.BrowseProperties(_endpointDescriptor, UAObjectIds.Server);
                Logger.Log(LogType.ProcessParameter, 0,
                    $"{AppName}: OPC Data Access client started.");
                return true;
            }
            catch (Exception e)
            {
                Logger.LogException(e, 0, $"{AppName}: Error while trying to start Easy OPC Data Access client.");
                return false;
            }
        }

        /// <summary>
        /// Detaches the handlers first, so no notification arrives while the alarm map is being
        /// cleared, and then removes every monitored item; errors are logged and not rethrown.
        /// </summary>
        public override void Stop()
        {
            try
            {
                _easyUaClient.ServerConditionChanged -= OnOpcServerConditionChanged;
                _easyUaClient.DataChangeNotification -= OnEasyOpcUaDataChangeNotification;
                _easyUaClient.EventingFailure -= OnEasyOpcUaEventingFailure;
                AlarmMap.RemoveAll();
                _easyUaClient.UnsubscribeAllMonitoredItems();
            }
            catch (Exception e)
            {
                Logger.LogException(e, 0, "Error while trying to unsubscribe Easy OPC Data Access client.");
            }
        }

        /// <summary>
        /// Walks the server's address space from the data nodes returned by BrowseDataNodes and
        /// returns one DTO per Variable node found; on failure Succeeded stays unset and Error
        /// holds the exception message.
        /// </summary>
        public override GenericResult<List<BrowseItemDto>> BrowseItems()
        {
            var result = new GenericResult<List<BrowseItemDto>>();

            try
            {
                var nodes = _easyUaClient.BrowseDataNodes(_endpointDescriptor);

                var resultNodes = BrowseNodes(nodes);

                result.Result = GetBrowseItemDtos(resultNodes);

                result.Succeeded = true;
            }
            catch (Exception e)
            {
                result.Error = e.Message;
                Logger.LogException(e, 0, "Error while trying to browse items Easy OPC Data Access client.");
            }

            return result;
        }

        /// <summary>
        /// Uses the same Server-object browse as Start as its reachability probe; success returns a
        /// successful GenericResult and any exception becomes an error result.
        /// </summary>
        public override GenericResult TestConnection()
        {
            try
            {
                _easyUaClient.BrowseProperties(_endpointDescriptor, UAObjectIds.Server);
                return new GenericResult(true);
            }
            catch (UAException e)
            {
                var errorMsg = OpcStringResources.Message_ConnectionTestFail;
                // An untrusted server certificate gets a dedicated message formatted with the
                // rejected-store path and the instance trusted-store path taken from the shared
                // application manifest; every other UA failure uses the generic connection-test
                // message.
                if (e.GetBaseException() is UAServiceException opcException &&
                    opcException.ServiceResult == UACodeBits.BadCertificateUntrusted)
                {
                    errorMsg = string.Format(OpcStringResources.Message_ConnectionTestFailServerCertTrust,
                        EasyUAClient.SharedParameters.EngineParameters.ApplicationParameters.ApplicationManifest
                            .RejectedStorePath,
                        EasyUAClient.SharedParameters.EngineParameters.ApplicationParameters.ApplicationManifest
                            .InstanceTrustedStorePath);
                }

                return new GenericResult(errorMsg);
            }
            catch (Exception e)
            {
                return new GenericResult(e.Message);
            }
        }

        /// <summary>
        /// Moves the heartbeat subscription to a new node id under the same alarm detail id,
        /// unsubscribing the old id before subscribing the new one.
        /// </summary>
        public override void HeartbeatItemUpdated(string newOpcItemId, string oldOpcItemId, Guid alarmDetailEditId)
        {
            UnsubscribeItem(oldOpcItemId, alarmDetailEditId);
            SubscribeToItem(newOpcItemId, new List<Guid>() { alarmDetailEditId });
        }

        #region Internal Methods

        protected override object GetValue(string opcItemId)
        {
            return _easyUaClient.ReadValue(_endpointDescriptor, opcItemId);
        }

        protected override void WriteItemValue(string opcItemId, string valueToWrite)
        {
            _easyUaClient.WriteValue(_endpointDescriptor, opcItemId, valueToWrite);
        }

        /// <summary>
        /// Requests data-change monitoring with an interval of 1000 and returns the handle that
        /// Unsubscribe later takes.
        /// </summary>
        protected override int Subscribe(string opcItemId)
        {
            return _easyUaClient.SubscribeDataChange(_endpointDescriptor, opcItemId, 1000);
        }

        protected override void Unsubscribe(int itemHandle)
        {
            _easyUaClient?.UnsubscribeMonitoredItem(itemHandle);
        }

        #endregion Internal Methods

        #region Private Methods

        /// <summary>
        /// Builds the descriptor from the server address, then sets the user identity and endpoint
        /// selection policy, and finally copies the security flags onto that policy. The flags must
        /// be set after the policy is assigned, since they are written onto the assigned object.
        /// </summary>
        private UAEndpointDescriptor CreateUaEndpointDescriptor(ConnectionDto connectionDto)
        {
            var standardEndpointDescriptor = new UAEndpointDescriptor(connectionDto.ServerAddress);
            var userIdentity = GetUserIdentity(connectionDto);
            var endpointSelectionPolicy = GetEndpointSelectionPolicy(connectionDto.EndpointSelectionPolicyType);

            standardEndpointDescriptor.UserIdentity = userIdentity;
            standardEndpointDescriptor.EndpointSelectionPolicy = endpointSelectionPolicy;
            // The boolean preference becomes Sign.Positive when true and Sign.Zero when false.
            standardEndpointDescriptor.EndpointSelectionPolicy.MessageSecurityPreference =
                connectionDto.MessageSecurityPreference ? OpcLabs.BaseLib.Sign.Positive : OpcLabs.BaseLib.Sign.Zero;
            standardEndpointDescriptor.EndpointSelectionPolicy.RejectObsoleteSecurityPolicies =
                connectionDto.RejectObsoleteSecurityPolicies;
            standardEndpointDescriptor.EndpointSelectionPolicy.RequireAuthentication =
                connectionDto.RequireAuthentication;
            standardEndpointDescriptor.EndpointSelectionPolicy.RequireConfidentiality =
                connectionDto.RequireConfidentiality;
            standardEndpointDescriptor.EndpointSelectionPolicy.RequireIntegrity = connectionDto.RequireIntegrity;

            return standardEndpointDescriptor;
        }

        /// <summary>
        /// Maps the configured policy type to a security mode; ConnectUsingUrlOnly and any unlisted
        /// value both yield UAMessageSecurityModes.All.
        /// </summary>
        private UAEndpointSelectionPolicy GetEndpointSelectionPolicy(EndpointSelectionPolicyTypes endpointSelectionPolicyTypes)
        {
            switch (endpointSelectionPolicyTypes)
            {
                case EndpointSelectionPolicyTypes.FindSecure:
                    return new UAEndpointSelectionPolicy(UAMessageSecurityModes.Secure);
                case EndpointSelectionPolicyTypes.FindNoSecurity:
                    return new UAEndpointSelectionPolicy(UAMessageSecurityModes.None);
                case EndpointSelectionPolicyTypes.FindSign:
                    return new UAEndpointSelectionPolicy(UAMessageSecurityModes.Sign);
                case EndpointSelectionPolicyTypes.FindSignAndEncrypt:
                    return new UAEndpointSelectionPolicy(UAMessageSecurityModes.SignAndEncrypt);
                case EndpointSelectionPolicyTypes.ConnectUsingUrlOnly:
                    return new UAEndpointSelectionPolicy(UAMessageSecurityModes.All);
                default:
                    return new UAEndpointSelectionPolicy(UAMessageSecurityModes.All);
            }
        }

        /// <summary>
        /// Chooses the identity kind from the authentication type; the X509 case passes FileName as
        /// the certificate file together with Password, and any unlisted type falls back to
        /// anonymous.
        /// </summary>
        private UserIdentity GetUserIdentity(ConnectionDto connectionDto)
        {
            switch (connectionDto.AuthenticationType)
            {
                case AuthenticationTypes.Anonymous:
                    return UserIdentity.CreateAnonymousIdentity();
                case AuthenticationTypes.Kerberos:
                    return UserIdentity.CreateKerberosIdentity();
                case AuthenticationTypes.UserNameAndPassword:
                    return UserIdentity.CreateUserNameIdentity(connectionDto.Username, connectionDto.Password);
                case AuthenticationTypes.X509Certificate:
                    return UserIdentity.CreateX509CertificateIdentity(connectionDto.FileName, connectionDto.Password);
                default:
                    return UserIdentity.CreateAnonymousIdentity();
            }
        }

        /// <summary>
        /// Recursively browses every Object node in the collection with one BrowseMultiple call,
        /// keeps the Variable children of each result, and then recurses into those children. For
        /// example, a folder holding two variables and a sub-object yields the two variables plus
        /// whatever the sub-object's own browse produces.
        /// </summary>
        private UANodeElement[] BrowseNodes(UANodeElementCollection nodes)
        {
            var nodesResult = new List<UANodeElement>();
            var results = _easyUaClient?.BrowseMultiple(GetUABrowseArguments(nodes));

            // A null or empty result array ends the recursion at this level and yields an empty
            // array.
            if (results != null && results.Length != 0)
            {
                foreach (var result in results)
                {
                    foreach (var node in result.Value)
                    {
                        if (node.NodeClass == UANodeClass.Variable)
                            nodesResult.Add(node);
                    }

                    // Recursion passes every child, but GetUABrowseArguments keeps only the Object
                    // nodes among them.
                    nodesResult.AddRange(BrowseNodes(result.Value));
                }
            }

            return nodesResult.ToArray();
        }

        /// <summary>
        /// Produces one DTO per node in input order; DataType holds the node class name, not the
        /// value's data type.
        /// </summary>
        private List<BrowseItemDto> GetBrowseItemDtos(UANodeElement[] nodes)
        {
            var nodesResult = new List<BrowseItemDto>();
            foreach (var node in nodes)
            {
                var itemDto = new BrowseItemDto
                {
                    ItemId = node.NodeId.ToString(),
                    DataType = node.NodeClass.ToString(),
                    Name = node.DisplayName,
                    Path = node.BrowsePath.ToString()
                };
                nodesResult.Add(itemDto);
            }

            return nodesResult;
        }

        /// <summary>
        /// Builds one browse request per Object node, asking for all node classes over the generic
        /// References type; nodes of any other class are skipped.
        /// </summary>
        private UABrowseArguments[] GetUABrowseArguments(UANodeElementCollection nodes)
        {
            var args = new List<UABrowseArguments>();

            foreach (var node in nodes)
            {
                if (node.NodeClass == UANodeClass.Object)
                {
                    UABrowseArguments browseArgument = new UABrowseArguments()
                    {
                        NodeDescriptor = node.ToUANodeDescriptor(),
                        EndpointDescriptor = _endpointDescriptor,
                        BrowseParameters = new UABrowseParameters(UANodeClass.All,
                            new[] { UAReferenceTypeIds.References }),
                    };

                    args.Add(browseArgument);
                }
            }

            return args.ToArray();
        }

        #endregion Private Methods

        #region Event Handlers

        /// <summary>
        /// Logs the new connection state and the full event detail, then passes only the connected
        /// flag to the base class.
        /// </summary>
        private void OnOpcServerConditionChanged([NotNull] object sender,
            [NotNull] EasyUAServerConditionChangedEventArgs e)
        {
            Logger.Log(LogType.ProcessParameter, 0,
                $"OPC UA Data Access client with name: {AppName} server connection status is updated to: {e.ConnectionState}");

            Logger.Log(LogType.DebugTracking, 0, $"OPC UA Data Access client with name: {AppName} server condition changed message detail: {e}");
            InvokeOpcServerConditionChanged(e.Connected);
        }

        /// <summary>
        /// Only logs the failure as a warning; no state changes and nothing is raised to the base
        /// class.
        /// </summary>
        private void OnEasyOpcUaEventingFailure([NotNull] object sender, [NotNull] FailureEventArgs e)
        {
            Logger.Log(LogType.Warning, 0,
                $"TELTATRA OPC UA Data Access client with name: {AppName} received the Eventing Failure message from OPC Data Access server. This might cause TELTATRA OPC Data Access Runtime to not function properly. Event Detail: {e}");
        }

        /// <summary>
        /// Forwards a notification only if it succeeded, carries attribute data, passes the
        /// optional good-quality filter and maps to at least one alarm id; each rejected case is
        /// logged and dropped.
        /// </summary>
        private void OnEasyOpcUaDataChangeNotification([NotNull] object sender,
            [NotNull] EasyUADataChangeNotificationEventArgs e)
        {
            if (e.Succeeded == false || e.AttributeData == null)
            {
                Logger.Log(LogType.DebugTracking, 0,
                        $"{AppName}: Received an event with null AttributeData or was marked unsuccessful from OPC Data Access Server. This event is ignored. Event received: {e}");
                return;
            }

            if (IsGoodQualityOnly && !e.AttributeData.HasGoodStatus)
            {
                Logger.Log(LogType.ProcessParameter, 0, $"{AppName}: Ignoring bad Quality event.");
                return;
            }

            // The alarm map is keyed by the node id string, the same id that was subscribed.
            var map = GetAlarmMap((string)e.Arguments.NodeDescriptor.NodeId);
            if (map == null || map.AlarmIds.Count < 1)
            {
                Logger.Log(LogType.ProcessParameter, 0, "{0}: Ignoring un-monitored Data with NodeId: {1}.",
                    AppName, e.Arguments.NodeDescriptor.NodeId);
                return;
            }

            ToolkitLogger.LogEventInformation(e);

            var item = new ClientReceivedDataDto(e.AttributeData.Value)
            {
                ItemId = (string)e.Arguments.NodeDescriptor.NodeId,
                Timestamp = e.AttributeData.SourceTimestampLocal,
                IsGoodQuality = e.AttributeData.HasGoodStatus,
                Quality = e.AttributeData.HasBadStatus
                    ? "Bad"
                    : e.AttributeData.HasGoodStatus
                        ? "Good"
                        : "Uncertain",
                AlarmIds = map.AlarmIds.ToList()
            };

            // A heartbeat notification that maps to a single alarm is dropped here, after the map
            // lookup and event logging have already run.
            if (item.ItemId == _heartbeatItemName && item.AlarmIds.Count == 1)
            {
                return;
            }

            InvokeClientReceivedData(item);
        }

        /// <summary>
        /// Does nothing on the finalizer path; on explicit disposal it releases the EasyUAClient
        /// and then lets the base class dispose its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposing)
                return;
            _easyUaClient?.Dispose();
            base.Dispose(true);
        }
        #endregion Event Handlers
    }
}
