/*
 * Offers three browse operations: computer names seen through the Windows NT directory provider,
 * OPC DA servers registered on a machine, and items exposed by a server reached through a
 * connection. Machine and server browsing run under one static lock, so across all instances only
 * one of them runs at a time. Each result is a data-contract type with a Succeeded flag; server
 * browsing logs an exception and reports failure, machine browsing keeps the exception text, and
 * item browsing has no catch, so client exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.DirectoryServices;
using System.Linq;
using System.Runtime.Serialization;
using System.Security;
using OpcLabs.EasyOpc;
using OpcLabs.EasyOpc.DataAccess;
using TELTATRA.BusinessCore.Helpers;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.Source.Opc.Business.DTOs;
using TELTATRA.Source.Opc.Runtime.OpcUaClient;
using TELTATRA.Source.Opc.Runtime.Services.Dto;

namespace TELTATRA.Source.Opc.Runtime.Services
{
    [DataContract]
    public class OpcDaServerInfo
    {
        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string ProgId { get; set; }

        [DataMember]
        public string Vendor { get; set; }

        [DataMember]
        public string ServerClass { get; set; }
    }

    [DataContract]
    public class BrowseServerInfoResult
    {
        [DataMember]
        public System.Collections.ObjectModel.Collection<OpcDaServerInfo> ServerInfos { get; set; }

        [DataMember]
        public bool Succeeded { get; set; }
    }

    [DataContract]
    public class BrowseLeavesResult
    {
        [DataMember]
        public System.Collections.ObjectModel.Collection<BrowseItemDto> Leaves { get; set; }

        [DataMember]
        public bool Succeeded { get; set; }
    }

    [DataContract]
    public class NetworkBrowseResult
    {
        [DataMember]
        public List<string> ServerInfos { get; set; }

        [DataMember]
        public bool Succeeded { get; set; }

        [DataMember]
        public string ErrorMessage { get; set; }                
    }

    public class OpcBrowseService : IOpcBrowseService
    {        
        private IClientFactory _clientFactory;
        /// <summary>
        /// Static, so the lock spans every service instance; TryGetServerInfos takes it again while
        /// GetServerInfoForMachine already holds it, which works because Monitor locks are
        /// reentrant on the same thread.
        /// </summary>
        private static readonly object _lock = new object();
        
        public IClientFactory ClientFactory
        {
            get => _clientFactory ?? (_clientFactory = new ClientFactory());
            set { _clientFactory = value; }
        }

        public NetworkBrowseResult GetMachineNames()
        {            
            NetworkBrowseResult result = new NetworkBrowseResult() { ServerInfos = new List<string>() };
            try
            {
                lock (_lock)
                {
                    // The WinNT provider root enumerates domains and workgroups, and the children
                    // of each hold computers among entries of other schema classes.
                    using (DirectoryEntry rootEntry = new DirectoryEntry("WinNT:"))
                    {
                        foreach (DirectoryEntry oDomain in rootEntry.Children)
                        {
                            using (oDomain)
                            {
                                // Materialized into a list so the same entries can be filtered and
                                // afterwards each disposed, including those that are not
                                // computers.
                                var entries = oDomain.Children.Cast<DirectoryEntry>().ToList();
                                result.ServerInfos.AddRange(entries
                                    .Where(entry => entry.SchemaClassName.Equals("Computer", StringComparison.InvariantCultureIgnoreCase))
                                    .Select(entry => string.Copy(entry.Name)));
                                entries.ForEach(entry => entry.Dispose());
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure discards names already gathered from earlier domains, so a partial
                // list is never returned together with an error.
                result.ServerInfos.Clear();
                result.ErrorMessage = e.ToString();
            }

            // Success needs at least one name and no error text, so a browse that finds no
            // computers and throws nothing still reports Succeeded as false.
            result.Succeeded = result.ServerInfos.Count > 0 && string.IsNullOrWhiteSpace(result.ErrorMessage);
            return result;
        }
        
        [SecurityCritical]
        public BrowseServerInfoResult GetServerInfoForMachine(string machineName)
        {
            lock (_lock)
            {
                BrowseServerInfoResult result = new BrowseServerInfoResult();
                Collection<OpcDaServerInfo> list = new Collection<OpcDaServerInfo>();
                // TryGetServerInfos only adds to the collection passed by ref and never reassigns
                // it; after a failure the list keeps the servers added before the exception.
                result.Succeeded = TryGetServerInfos(machineName, ref list);
                result.ServerInfos = list;
                return result;
            }
        }
        
        public BrowseLeavesResult BrowseLeavesForMachine(ConnectionDto connectionDto)
        {
            BrowseLeavesResult result = new BrowseLeavesResult();
            
                using (IWin911OpcDaClient opcDaClient = ClientFactory.GetWin911OpcClient(connectionDto))
                {
                    // A null client returns a result with Succeeded false and Leaves null.
                    if (opcDaClient == null) return result;

                    GenericResult<List<BrowseItemDto>> browseResult = opcDaClient.BrowseItems();
                    // After a failed browse Leaves stays null and Succeeded false, and the client
                    // is still stopped below.
                    if (browseResult.Succeeded)
                    {
                        result.Leaves = ToBrowseItemDtoCollection(browseResult.Result);
                        result.Succeeded = browseResult.Succeeded;

                    }

                    opcDaClient.Stop();
                }

                return result;
        }
        
        /// <summary>
        /// Returns true when the browse finishes and false after logging any exception; each server
        /// found is appended to infos, and a null infos just skips the additions.
        /// </summary>
        private bool TryGetServerInfos(string machineName, ref Collection<OpcDaServerInfo> infos)
        {
            try
            {
                lock (_lock)
                {
                    using (EasyDAClient client = new EasyDAClient())
                    {
                        // A null machine name is passed on as an empty host string.
                        string host = machineName ?? "";
                        Collection<ServerElement> serverElements = client.BrowseServers(host);

                        foreach (ServerElement serverElement in serverElements)
                        {
                            infos?.Add(new OpcDaServerInfo()
                            {
                                Description = serverElement.Description,
                                ProgId = serverElement.ProgId,
                                Vendor = serverElement.Vendor,
                                ServerClass = serverElement.ServerClass,
                            });
                        }
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                Logger.LogException(e);
                return false;
            }
        }
        
        /// <summary>
        /// Copies the list into a Collection for the data contract; a null list gives an empty
        /// collection, not null.
        /// </summary>
        private System.Collections.ObjectModel.Collection<BrowseItemDto> ToBrowseItemDtoCollection(List<BrowseItemDto> dtos)
        {
            System.Collections.ObjectModel.Collection<BrowseItemDto> collection = new System.Collections.ObjectModel.Collection<BrowseItemDto>();
            if (dtos == null) return collection;
            foreach (BrowseItemDto browseItemDto in dtos) collection.Add(browseItemDto);
            return collection;
        }
    }
}
