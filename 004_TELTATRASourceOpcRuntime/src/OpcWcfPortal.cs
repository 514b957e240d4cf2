using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Csla.Rules;
using Csla.Server;
using Csla.Server.Hosts;
using Csla.Server.Hosts.WcfChannel;
using TELTATRA.BusinessCore.Helpers;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.BusinessCore.ServiceBases;
using TELTATRA.BusinessCore.Extensions;

namespace TELTATRA.Source.Opc.Runtime
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall), AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class OpcWcfPortal : WcfPortal, TELTATRA.BusinessCore.Interfaces.IWcfPortal
    {
        public const int BytesPerPage = 50000000;
        private static readonly ConcurrentDictionary<Guid, ConcurrentDictionary<int, byte[]>> UpdateRequests = new();
        private static readonly ConcurrentDictionary<Guid, MemoryStream> FetchRequests = new();
        
        public async Task<byte[]?> UpdatePagedAsync(PagedRequest pagedRequest)
        {
            int totalPages = pagedRequest.TotalPages;
            byte[] pageData = pagedRequest.PageData;
            Guid requestId = pagedRequest.RequestId;
            int page = pagedRequest.Page;

            if (totalPages == 1)
            {
                var respuesta = await ProcessUpdateRequest(pageData);
                var responseConvertido = await ProcessUpdateResponse(respuesta);
                return await SerializeResponse(responseConvertido);
            }

            var allPages = UpdateRequests.AddOrUpdate(requestId, 
                id => new ConcurrentDictionary<int, byte[]>(), 
                (id, pages) =>
                {
                    return pages;
                });
            allPages.AddOrUpdate(page, pageData, (id, data) => pageData);

            if (page != totalPages - 1)
                return null;
            
            UpdateRequests.TryRemove(requestId, out _);

            if (allPages.Count != totalPages)
            {
                var emsg = $"Can not process request, expected pages {totalPages}, current request pages {allPages.Count}";
                return await SerializeResponse(new WcfResponse(new DataPortalException(emsg,new Exception(emsg), null)));
            }
            Logger.Log(MessageType.Debug, 0, $"Processing {allPages.Count} pages");
            var response = await ProcessUpdateRequest(GetBytes(allPages));
            response = await ProcessUpdateResponse(response);
            return await SerializeResponse(response);
        }

        private byte[] GetBytes(ConcurrentDictionary<int, byte[]> request)
        {
            byte[] result = new byte[request.Values.Sum(d => d.Length)];
            var currentIdx = 0;
            var orderedValues = request.OrderBy(r => r.Key).Select(r => r.Value);
            foreach (var value in orderedValues)
            {
                value.CopyTo(result,currentIdx);
                currentIdx = currentIdx + value.Length;
            }

            return result;
        }

        private async Task<WcfResponse> ProcessUpdateResponse(WcfResponse previousResponse)
        {
            if (previousResponse.Result is not DataPortalResult dataPortalResult
                || dataPortalResult.ReturnObject is not IWin911BusinessBase businessBase)
                return previousResponse;

            if (dataPortalResult.Error != null)
            {
                return new WcfResponse(new DataPortalException(dataPortalResult.Error.Message, dataPortalResult.Error, new DataPortalResult(null)));
            }
            
            var response = await businessBase.FetchNewInstance();
                    
            if (response.Succeeded)
                return new WcfResponse(new DataPortalResult(response.Result));
            
            return new WcfResponse(new DataPortalException(response.Error, new Exception(response.Error), new DataPortalResult(null)));
        }

        private async Task<WcfResponse> ProcessUpdateRequest(byte[] request)
        {
            try
            {
                UpdateRequest? updateRequest = await DeserializeData<UpdateRequest>(request, false);
                if (updateRequest?.Object is not IWin911BusinessBase { IsDeleted: true, })
                {
                    var getBrokenRulesObject = updateRequest?.Object as IGetAllBrokenRules;
                    if(getBrokenRulesObject != null)
                    {
                        await getBrokenRulesObject.WaitUntilNotBusy();
                        if (getBrokenRulesObject.IsValid == false)
                        {
                            BrokenRulesCollection brokenRules = getBrokenRulesObject.RebuildAllBrokenRules();
                            
                            StringBuilder sb = new StringBuilder("Unable to update, object is invalid. \n\n");

                            foreach (var rule in brokenRules)
                            {
                                sb.AppendLine($"{rule.Description} | {rule.OriginProperty} | {rule.Property} | {rule.RuleName} | {rule.Severity}");
                            }

                            var msg = sb.ToString();
                            var e = new Exception(msg);
                            return new WcfResponse( new DataPortalException(msg,e, new DataPortalResult(null)));
                        }
                    }
                }

                return await Update(updateRequest);
            }
            catch (Exception ex)
            {
                var msg = "Unable to process update paged request";
                Logger.LogException(ex, message: msg);
                return new WcfResponse(new DataPortalException(msg, ex, new DataPortalResult(null)));
            }
        }
        private async Task<byte[]> SerializeResponse(object response)
        {
            try
            {
                using var stream = await SerializeData(response, false, null);
                return stream.ToArray();
            }
            catch (Exception e)
            {
                Logger.LogException(e, message: "Unable to serialize response");
                throw;
            }
        }

        public virtual async Task<PagedRequest> FetchPagedAsync(PagedRequest pagedRequest)
        {
            if (pagedRequest.RequestId == Guid.Empty)
            {
                return await ProcessFirstRequest(pagedRequest);
            }

            if (pagedRequest.Page == pagedRequest.TotalPages - 1)
            {
                // last item
                FetchRequests.TryRemove(pagedRequest.RequestId, out var stream);
                pagedRequest.PageData = ReadFetchPage(stream, pagedRequest.Page, true);
                stream?.Dispose();
            }
            else
            {
                FetchRequests.TryGetValue(pagedRequest.RequestId, out var stream);
                pagedRequest.PageData = ReadFetchPage(stream, pagedRequest.Page, false);
            }


            return pagedRequest;
        }

        protected virtual async Task<PagedRequest> ProcessFirstRequest(PagedRequest pagedRequest)
        {
            var stream = await ProcessFetchRequest(pagedRequest.PageData);

            pagedRequest.Page = 0;

            if (stream.Length <= BytesPerPage)
            {
                pagedRequest.PageData = stream.ToArray();
                pagedRequest.TotalPages = 1;
                stream.Dispose();
            }
            else
            {
                pagedRequest.RequestId = Guid.NewGuid();
                pagedRequest.TotalPages = Convert.ToInt32(Math.Ceiling(stream.Length / (double)BytesPerPage));
                pagedRequest.PageData = ReadFetchPage(stream, 0, false);
                FetchRequests.TryAdd(pagedRequest.RequestId, stream);
            }

            return pagedRequest;
        }

        protected virtual async Task<MemoryStream> ProcessFetchRequest(byte[] request)
        {
            try
            {
                var upRequest = await DeserializeData<FetchRequest>(request, false);
                var result = await Fetch(upRequest);
                return await SerializeData(result, false, null);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, message: "Unable to process fetch paged request");
                throw;
            }
        }

        protected virtual byte[] ReadFetchPage(MemoryStream? stream, int page, bool isLastPage)
        {
            int offset = Convert.ToInt32(page * BytesPerPage);
            int count = isLastPage
                ? Convert.ToInt32(stream?.Length - offset)
                : BytesPerPage;
            byte[] chunk = isLastPage ? new byte[count] : new byte[BytesPerPage];

            if (stream != null)
            {
                stream.Position = offset;
                stream.Read(chunk, 0, count);
            }

            return chunk;
        }

        protected virtual async Task<T?> DeserializeData<T>(byte[] data, bool runInBackground)
        {
            return await Deserialize<T>(data, runInBackground);
        }

        protected virtual async Task<MemoryStream> SerializeData<T>(T data, bool runInBackground, Action<T>? beforeSerializing)
        {
            return await Serialize(data!, runInBackground, beforeSerializing);
        }

        public static async Task<T?> Deserialize<T>(byte[] byteArray, bool runInBackground)
        {
            if (byteArray == null)
                return default;

            var result = await Run.Execute(runInBackground, () =>
            {
                var dcSerializer = new NetDataContractSerializer();
                using var memStream = new MemoryStream(byteArray);
                using var reader = XmlDictionaryReader.CreateBinaryReader(memStream, XmlDictionaryReaderQuotas.Max);

                return (T?)dcSerializer.ReadObject(reader);
            });

            return result;
        }

        public static async Task<MemoryStream> Serialize<T>(T data, bool runInBackground, Action<T>? beforeSerializing)
        {
            var result = await Run.Execute(runInBackground, () =>
            {
                beforeSerializing?.Invoke(data);
                var dcSerializer = new NetDataContractSerializer();
                var serStream = new MemoryStream();
                using (var writer = XmlDictionaryWriter.CreateBinaryWriter(serStream, null, null, false))
                {
                    dcSerializer.WriteObject(writer, data);
                    writer.Flush();
                }

                return serStream;
            });

            return result;
        }
    }
}
