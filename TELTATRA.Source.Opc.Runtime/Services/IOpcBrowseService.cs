/*
 * WCF browsing contract: it lists machine names, gets server info for one machine by name, and
 * browses leaves over a connection.
 */
using Csla.Serialization;
using System.ServiceModel;
using TELTATRA.Source.Opc.Business.DTOs;

namespace TELTATRA.Source.Opc.Runtime.Services
{
    [ServiceContract]
    public interface IOpcBrowseService
    {
        [OperationContract]
        BrowseServerInfoResult GetServerInfoForMachine(string machineName);
        
        [OperationContract]
        BrowseLeavesResult BrowseLeavesForMachine(ConnectionDto connectionDto);

        [OperationContract]
        NetworkBrowseResult GetMachineNames();
    }
}
