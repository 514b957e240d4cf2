/*
 * Builds the OPC client for a source, choosing the UA client when IsUAServer is set and the
 * classic DA client otherwise. Both overloads return null instead of throwing, either when the
 * input is rejected up front or when a constructor throws, in which case the error is logged with
 * the client type and source name.
 */
using System;

using TELTATRA.BusinessCore.Helpers;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.Source.Opc.Business.DTOs;
using TELTATRA.Source.Opc.Business.Sources;
using TELTATRA.Source.Opc.Runtime.Helpers;

namespace TELTATRA.Source.Opc.Runtime.OpcUaClient
{
    internal class ClientFactory : IClientFactory
    {
        private ILogger _logger;
        /// <summary>
        /// Created on first use unless one was assigned through the setter.
        /// </summary>
        public ILogger Logger { get => _logger ?? (_logger = new RuntimeLogger()); set => _logger = value; }

        public IWin911OpcDaClient GetWin911OpcClient(ISourceEdit sourceEdit)
        {
            // An invalid source definition yields null without any log entry.
            if (!sourceEdit.IsBusinessObjectValid())
            {
                return null;
            }

            IWin911OpcDaClient easyDaClient;
            try
            {
                // The cast gives the conditional expression one common type for both client
                // classes.
                easyDaClient = sourceEdit.IsUAServer
                    ? (IWin911OpcDaClient)new OpcUaDaClient(sourceEdit)
                    : new ClassicOpcDaClient(sourceEdit);
            }
            catch (Exception exception)
            {
                var clientType = sourceEdit.IsUAServer ? "OPC UA Easy Client" : "OPC DA Easy Client";
                Logger.LogException(exception, LogType.Debug, $"Error creating {clientType} with source name: {sourceEdit.Name}");
                easyDaClient = null;
            }

            return easyDaClient;
        }

        /// <summary>
        /// Only null is rejected here; the ConnectionDto is not otherwise validated before a client
        /// is built.
        /// </summary>
        public IWin911OpcDaClient GetWin911OpcClient(ConnectionDto connectionDto)
        {
            if (connectionDto == null)
            {
                return null;
            }

            IWin911OpcDaClient easyDaClient;
            try
            {
                easyDaClient = connectionDto.IsUAServer
                    ? (IWin911OpcDaClient)new OpcUaDaClient(connectionDto)
                    : new ClassicOpcDaClient(connectionDto);
            }
            catch (Exception exception)
            {
                var clientType = connectionDto.IsUAServer ? "OPC UA Easy Client" : "OPC DA Easy Client";
                Logger.LogException(exception, LogType.Debug, $"Error creating {clientType} with source name: {connectionDto.SourceName}");
                easyDaClient = null;
            }

            return easyDaClient;
        }
    }
}
