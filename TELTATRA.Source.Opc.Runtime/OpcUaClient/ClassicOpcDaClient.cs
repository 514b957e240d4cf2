/*
 * Connects to a classic OPC Data Access server through one EasyDAClient, using a fixed machine and
 * server address for every browse, read, write and subscription. Start attaches the change and
 * failure handlers, then probes the server by browsing its root branches. Stop detaches the
 * handlers, clears the alarm map and drops all subscriptions. Subscribed item changes arrive in
 * OnEasyOpcDaItemChanged, which drops failed, bad-quality or unmapped updates and passes the rest,
 * tagged with the item's alarm ids, to InvokeClientReceivedData. BrowseItems walks the address
 * space recursively and returns only leaf items as BrowseItemDto objects.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using OpcLabs.BaseLib.OperationModel;
using OpcLabs.EasyOpc;
using OpcLabs.EasyOpc.DataAccess;
using OpcLabs.EasyOpc.DataAccess.AddressSpace;
using OpcLabs.EasyOpc.DataAccess.OperationModel;
using TELTATRA.BusinessCore.Helpers;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.Source.Opc.Business.DTOs;
using TELTATRA.Source.Opc.Business.Resources;
using TELTATRA.Source.Opc.Business.Sources;
using TELTATRA.Source.Opc.Runtime.Helpers;
using TELTATRA.Source.Opc.Runtime.Services.Dto;
using ILogger = TELTATRA.BusinessCore.Interfaces.ILogger;

namespace TELTATRA.Source.Opc.Runtime.OpcUaClient
{
    internal class ClassicOpcDaClient : Win911OpcDaClient
    {
        #region === Private Variables ===

        /// <summary>
        /// Machine name and server address are passed unchanged to every EasyDAClient call and are
        /// not validated here.
        /// </summary>
        private readonly string _machine;
        private readonly string _serverAddress;

        /// <summary>
        /// One toolkit client serves all calls; this object owns it and disposes it in Dispose.
        /// </summary>
        private readonly EasyDAClient _easyDaClient;

        #endregion

        #region === Constructors ===

        public ClassicOpcDaClient(ISourceEdit sourceEdit) : base(sourceEdit.OnlyGoodQuality, sourceEdit.Name)
        {
            _machine = sourceEdit.Machine;
            _serverAddress = sourceEdit.ServerAddress;

            _easyDaClient = new EasyDAClient();
        }

        /// <summary>
        /// Clients built from a ConnectionDto always pass true, so only good-quality updates are
        /// forwarded.
        /// </summary>
        public ClassicOpcDaClient(ConnectionDto connectionDto) : base(true, connectionDto.SourceName)
        {
            _machine = connectionDto.Machine;
            _serverAddress = connectionDto.ServerAddress;

            _easyDaClient = new EasyDAClient();
        }
        #endregion

        #region === Public Methods ===

        public override bool Start()
        {
            try
            {
                _easyDaClient.EventingFailure += OnEasyOpcDaEventingFailure;
                _easyDaClient.ItemChanged += OnEasyOpcDaItemChanged;
                // The license entry is read from LicenseInfo cast to a dictionary. A missing key
                // or a different type throws, and like any other failure in this block it makes
                // Start return false.
                ToolkitLogger.LogLicenseInformation(((Dictionary<string, object>)_easyDaClient.LicenseInfo)["Multipurpose.SerialNumber"]);
                // Browsing the root branches serves as a connectivity check whose result is
                // discarded; an unreachable server throws here.
                _easyDaClient.BrowseBranches(_machine, _serverAddress, "");
                Logger.Log(LogType.Security, AppName + ": Classic OpcDa client started.");
                return true;
            }
            catch (Exception exception)
            {
                Logger.LogException(exception, LogType.Debug, $"{AppName}: Error while trying to create Easy OPC DA client, possibly an invalid machine or server address or DCOM connection is blocked.");
                return false;
            }
        }

        public override void Stop()
        {
            try
            {
                // Handlers are detached first, so change events raised while subscriptions are
                // torn down are no longer handled.
                _easyDaClient.ItemChanged -= OnEasyOpcDaItemChanged;
                _easyDaClient.EventingFailure -= OnEasyOpcDaEventingFailure;
                // The alarm map is emptied before the server subscriptions are released; an
                // exception at either step is logged and swallowed.
                AlarmMap.RemoveAll();
                _easyDaClient.UnsubscribeAllItems();
            }
            catch (Exception exception)
            {
                Logger.LogException(exception, LogType.Debug, "Error while trying to unsubscribe Easy OPC DA client.");
            }
        }

        /// <summary>
        /// On failure Succeeded is not set to true, Error holds the exception message and no
        /// partial list is assigned to Result.
        /// </summary>
        public override GenericResult<List<BrowseItemDto>> BrowseItems()
        {
            var listOfNodes = new List<DANodeElement>();
            var result = new GenericResult<List<BrowseItemDto>>();
            try
            {
                BrowseFromNode("", listOfNodes);

                result.Result = GetBrowseItemDtos(listOfNodes?.ToArray());
                result.Succeeded = true;
            }
            catch (Exception exception)
            {
                result.Error = exception.Message;
                Logger.LogException(exception, LogType.Debug, "Error while trying to browse items Easy OPC DA client.");
            }

            return result;
        }

        /// <summary>
        /// Uses the same root-branch browse as Start but leaves handlers and license logging alone;
        /// only here is a null machine name replaced by an empty string.
        /// </summary>
        public override GenericResult TestConnection()
        {
            try
            {
                var node = _machine ?? string.Empty;
                _easyDaClient.BrowseBranches(node, _serverAddress, "");
                return new GenericResult(true);
            }
            catch (Exception exception)
            {
                Logger.LogException(exception, LogType.Debug,
                    $"Error while testing connection to the server: {_serverAddress} with machine name: {_machine}.");
                // Every failure maps to one resource message; the exception detail goes only to
                // the debug log.
                return new GenericResult(OpcStringResources.Error_UnableToConnectToSpecifiedServer);
            }
        }

        /// <summary>
        /// Has no effect in this client.
        /// </summary>
        public override void HeartbeatItemUpdated(string newOpcItemId, string oldOpcItemId, Guid alarmDetailEditId) { }


        #endregion

        #region === Private Methods ===

        /// <summary>
        /// Synchronous read of one item's current value; toolkit exceptions propagate to the
        /// caller.
        /// </summary>
        protected override object GetValue(string opcItemId)
        {
            return _easyDaClient.ReadItemValue(_machine, _serverAddress, opcItemId);
        }

        protected override void WriteItemValue(string opcItemId, string valueToWrite)
        {
            _easyDaClient.WriteItemValue(_machine, _serverAddress, opcItemId, valueToWrite);
        }

        /// <summary>
        /// Returns the toolkit item handle that Unsubscribe later takes; 1000 is the requested
        /// update rate in milliseconds.
        /// </summary>
        protected override int Subscribe(string opcItemId)
        {
            return _easyDaClient.SubscribeItem(_machine, _serverAddress, opcItemId, 1000);
        }

        protected override void Unsubscribe(int itemHandle)
        {
            _easyDaClient.UnsubscribeItem(itemHandle);
        }

        /// <summary>
        /// Depth-first walk in which each branch is fully descended before its later siblings and
        /// only leaves are collected. Example: a root holding branch A (leaves a1, a2) followed by
        /// leaf b yields [a1, a2, b].
        /// </summary>
        private void BrowseFromNode(DANodeDescriptor parentNodeDescriptor, List<DANodeElement> listElements)
        {
            // DABrowseFilter.All returns branches and leaves in one call, so the loop can separate
            // them.
            var browseParameters = new DABrowseParameters(DABrowseFilter.All);
            // The descriptor itself is browsed, so a branch known only by its browse path is not taken for the root.
            var nodeDescriptor = parentNodeDescriptor ?? "";

            foreach (var item in _easyDaClient.BrowseNodes(_machine, _serverAddress, nodeDescriptor, browseParameters))
            {
                if (item == null)
                {
                    continue;
                }

                if (item.IsBranch)
                {
                    BrowseFromNode(new DANodeDescriptor(item), listElements);
                }
                else
                {
                    listElements.Add(item);
                }
            }
        }

        /// <summary>
        /// Creates one DTO per element, copying item id, name and node path, in the same order as
        /// the input.
        /// </summary>
        private List<BrowseItemDto> GetBrowseItemDtos(DANodeElement[] nodes)
        {
            var browseItemDtos = new List<BrowseItemDto>();
            foreach (var element in nodes)
            {
                var browseItemDto = new BrowseItemDto
                {
                    ItemId = element.ItemId,
                    Name = element.Name,
                    Path = element.NodePath
                };

                browseItemDtos.Add(browseItemDto);
            }

            return browseItemDtos;
        }

        /// <summary>
        /// Only logs the failure at error level; no subscription or state is changed.
        /// </summary>
        private void OnEasyOpcDaEventingFailure([NotNull] object sender,
            [NotNull] OpcLabs.BaseLib.FailureEventArgs e)
        {
            Logger.Log(LogType.Error,
                $"TELTATRA OPC Classic Data Access client with name: {AppName} received the Eventing Failure message from OPC Data Access server. " +
                $"This might cause TELTATRA OPC Data Access Runtime to not function properly. " +
                $"Event Detail: {e}");
        }

        /// <summary>
        /// Filters run in this order: failed or value-less events, then bad quality when only good
        /// quality is wanted, then items with no mapped alarms. Each rejected event is logged and
        /// dropped.
        /// </summary>
        private void OnEasyOpcDaItemChanged([NotNull] object sender, [NotNull] EasyDAItemChangedEventArgs e)
        {
            if (!e.Succeeded || e.Vtq == null)
            {
                Logger.Log(LogType.Communication,
                    $"{AppName}: Received an event with null vtq or was marked unsuccessful from OPC Data Access Server. This event is ignored. Event received: {e}");
                return;
            }

            // With the flag off, Bad and Uncertain values still pass and are labelled below.
            if (IsGoodQualityOnly && !e.Vtq.Quality.IsGood)
            {
                Logger.Log(LogType.Security,
                    $"{AppName}: Ignoring bad Quality event.");
                return;
            }

            // The lookup uses the item id from the subscription descriptor; an entry with an empty
            // alarm id list counts as unmonitored.
            var alarmMapItem = GetAlarmMap(e.Arguments.ItemDescriptor.ItemId);
            if (alarmMapItem == null || alarmMapItem.AlarmIds.Count < 1)
            {
                Logger.Log(LogType.Security,
                    $"{AppName}: Ignoring un-monitored Item with ItemId: {e.Arguments.ItemDescriptor.ItemId}.");
                return;
            }

            ToolkitLogger.LogEventInformation(e);
            // Quality text is Bad if bad, else Good if good, else Uncertain. AlarmIds is a new
            // list, so later changes to the map entry do not alter this DTO.
            var clientReceivedDto = new ClientReceivedDataDto(e.Vtq.Value)
            {
                ItemId = e.Arguments.ItemDescriptor.ItemId,
                Timestamp = e.Vtq.TimestampLocal,
                IsGoodQuality = e.Vtq.Quality.IsGood,
                Quality = e.Vtq.Quality.IsBad ? "Bad" : e.Vtq.Quality.IsGood ? "Good" : "Uncertain",
                AlarmIds = new List<Guid>(alarmMapItem.AlarmIds)
            };

            InvokeClientReceivedData(clientReceivedDto);
        }

        /// <summary>
        /// With disposing false nothing is released and base.Dispose is not called; otherwise the
        /// toolkit client is disposed before the base.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            _easyDaClient?.Dispose();
            base.Dispose(true);
        }
        #endregion
    }
}
