/*
 * Returns a client built either from a source's configuration or from a connection DTO.
 */
using TELTATRA.Source.Opc.Business.DTOs;
using TELTATRA.Source.Opc.Business.Sources;

namespace TELTATRA.Source.Opc.Runtime.OpcUaClient
{
	public interface IClientFactory
	{
		IWin911OpcDaClient GetWin911OpcClient(ISourceEdit sourceEdit);
		IWin911OpcDaClient GetWin911OpcClient(ConnectionDto connectionDto);
    }
}
