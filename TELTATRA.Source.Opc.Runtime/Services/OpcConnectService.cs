/*
 * Tests an OPC connection described by a ConnectionDto and reports the outcome as a GenericResult.
 * Connect lets one caller in at a time and delegates to TestConnection, which gets a client from
 * the client factory; any exception becomes a logged error result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using TELTATRA.BusinessCore.Helpers;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.Source.Opc.Business.DTOs;
using TELTATRA.Source.Opc.Business.Resources;
using TELTATRA.Source.Opc.Runtime.Contracts;
using TELTATRA.Source.Opc.Runtime.OpcUaClient;

namespace TELTATRA.Source.Opc.Runtime.Services
{
    public class OpcConnectService : IOpcConnectService
    {
        /// <summary>
        /// Initial and maximum count of one, so concurrent Connect calls queue and one test runs at
        /// a time.
        /// </summary>
        private readonly SemaphoreSlim _semaphoreSlim= new SemaphoreSlim(1, 1);
        private IClientFactory _clientFactory;

        /// <summary>
        /// Creates a default ClientFactory on first read unless one was assigned earlier.
        /// </summary>
        public IClientFactory ClientFactory { get => _clientFactory ?? (_clientFactory = new ClientFactory()); set => _clientFactory = value; }

        public async Task<GenericResult> Connect(ConnectionDto connectionDto)
        {
            try
            {
                await _semaphoreSlim.WaitAsync();
                return await TestConnection(connectionDto);
            }
            catch (Exception e)
            {
                Logger.LogException(e, exceptionMessage: "Error while testing OPC connection.");
                return new GenericResult(OpcStringResources.Error_TestingConnection);
            }
            finally
            {
                // Runs in finally, so the next waiting caller proceeds whether the test succeeded,
                // failed or threw.
                _semaphoreSlim.Release();
            }
        }

        private async Task<GenericResult> TestConnection(ConnectionDto connectionDto)
        {
            var client = ClientFactory.GetWin911OpcClient(connectionDto);
            // A null client yields an error result without trying to connect; the synchronous
            // TestConnection result is wrapped in a completed task.
            return client == null 
                ? new GenericResult(OpcStringResources.Error_UnableToCreateOpcClient) 
                : await Task.FromResult(client.TestConnection());
        }
    }
}
