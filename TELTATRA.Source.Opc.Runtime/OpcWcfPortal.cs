/*
 * Serves data-portal fetch and update calls whose payloads may exceed one message by splitting
 * them into pages of at most BytesPerPage bytes. Update pages from the client are gathered per
 * request id in a static cache. Once the last page arrives they are joined, deserialized,
 * validated and applied, and the answer carries a freshly fetched object. A large fetch result is
 * serialized once and kept in another static cache. It is then handed back page by page as the
 * client asks with the request id it got from the first call. Payloads use
 * NetDataContractSerializer over binary XML, and incoming types pass through a binder that accepts
 * only an allowed set.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Caching;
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
    /// <summary>
    /// PerCall gives every call a new portal instance, so pages that span calls can live only in
    /// the static caches.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall), AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class OpcWcfPortal : WcfPortal, TELTATRA.BusinessCore.Interfaces.IWcfPortal
    {
        /// <summary>
        /// Page size in bytes; a 120,000,000-byte fetch result makes Ceiling(2.4) = 3 pages: two of
        /// 50,000,000 and a last page of 20,000,000 from offset 100,000,000.
        /// </summary>
        public const int BytesPerPage = 50000000;
        // The pages of a paged request wait here between its calls; a request whose client stops
        // calling is dropped once it has been idle for the sliding expiration.
        private static readonly MemoryCache UpdateRequests = new(nameof(UpdateRequests));
        /// <summary>
        /// Holds the serialized result stream of each fetch whose result exceeds one page, keyed by
        /// request id.
        /// </summary>
        private static readonly MemoryCache FetchRequests = new(nameof(FetchRequests));
        private static readonly CacheItemPolicy PagedRequestPolicy = new() { SlidingExpiration = TimeSpan.FromMinutes(10) };
        
        /// <summary>
        /// Returns the serialized response only on the call that carries the last page, and null
        /// for every earlier page; the client must send the last page after all others, because it
        /// is the one that joins and removes the stored pages.
        /// </summary>
        public async Task<byte[]?> UpdatePagedAsync(PagedRequest pagedRequest)
        {
            int totalPages = pagedRequest.TotalPages;
            byte[] pageData = pagedRequest.PageData;
            Guid requestId = pagedRequest.RequestId;
            int page = pagedRequest.Page;

            // A one-page request skips the cache and is processed directly.
            if (totalPages == 1)
            {
                var respuesta = await ProcessUpdateRequest(pageData);
                var responseConvertido = await ProcessUpdateResponse(respuesta);
                return await SerializeResponse(responseConvertido);
            }

            var newPages = new ConcurrentDictionary<int, byte[]>();
            // AddOrGetExisting returns null when it stores the new dictionary and the existing one
            // otherwise, so concurrent pages of one request all land in the same dictionary; a
            // page sent twice replaces the earlier copy.
            var allPages = UpdateRequests.AddOrGetExisting(requestId.ToString(), newPages, PagedRequestPolicy) as ConcurrentDictionary<int, byte[]> ?? newPages;
            allPages.AddOrUpdate(page, pageData, (id, data) => pageData);

            if (page != totalPages - 1)
                return null;
            
            // Removed before the count check so that an incomplete request does not stay cached.
            UpdateRequests.Remove(requestId.ToString());

            // Any page that never arrived leaves the count short; the client gets an error
            // response instead of a partial object.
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

        /// <summary>
        /// Joins pages in page-number order, not arrival order: pages {1: 3 bytes, 0: 2 bytes} give
        /// 5 bytes with page 0 at offset 0 and page 1 at offset 2.
        /// </summary>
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

        /// <summary>
        /// Only a result whose returned object is an IWin911BusinessBase is changed: an error
        /// becomes a DataPortalException, otherwise the object is replaced by the instance
        /// FetchNewInstance returns, or by an exception carrying its error text.
        /// </summary>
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

        /// <summary>
        /// Deserialization, validation or update failures never throw out of here; they are logged
        /// and returned as a DataPortalException response.
        /// </summary>
        private async Task<WcfResponse> ProcessUpdateRequest(byte[] request)
        {
            try
            {
                UpdateRequest? updateRequest = await DeserializeData<UpdateRequest>(request, false);
                // Objects marked deleted skip validation, so an invalid object can still be
                // deleted.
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
                                // Each broken rule becomes one line: description, origin property,
                                // property, rule name and severity, joined by " | ".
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
        /// <summary>
        /// Unlike the request helpers, serialization failures are logged and rethrown to the
        /// caller.
        /// </summary>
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

        /// <summary>
        /// A call without a request id is a new fetch; later calls carry the id and a page number
        /// from 0 to TotalPages - 1, and reading the last page removes and disposes the cached
        /// stream, so no page can be read after it.
        /// </summary>
        public virtual async Task<PagedRequest> FetchPagedAsync(PagedRequest pagedRequest)
        {
            if (pagedRequest.RequestId == Guid.Empty)
            {
                return await ProcessFirstRequest(pagedRequest);
            }

            if (pagedRequest.Page == pagedRequest.TotalPages - 1)
            {
                // last item
                var stream = FetchRequests.Remove(pagedRequest.RequestId.ToString()) as MemoryStream;
                pagedRequest.PageData = ReadFetchPage(stream, pagedRequest.Page, true);
                stream?.Dispose();
            }
            else
            {
                // Each Get counts as an access, so a client that keeps reading pages keeps the
                // stream alive under the sliding expiration.
                var stream = FetchRequests.Get(pagedRequest.RequestId.ToString()) as MemoryStream;
                pagedRequest.PageData = ReadFetchPage(stream, pagedRequest.Page, false);
            }


            return pagedRequest;
        }

        /// <summary>
        /// A result that fits one page is returned whole with TotalPages 1 and the request id left
        /// empty; a larger one gets a new id, page 0 in this reply and its stream cached for the
        /// following calls.
        /// </summary>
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
                FetchRequests.Add(pagedRequest.RequestId.ToString(), stream, PagedRequestPolicy);
            }

            return pagedRequest;
        }

        /// <summary>
        /// Errors are logged and rethrown to the caller.
        /// </summary>
        protected virtual async Task<MemoryStream> ProcessFetchRequest(byte[] request)
        {
            try
            {
                var fetchRequest = await DeserializeData<FetchRequest>(request, false);
                var result = await Fetch(fetchRequest);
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
            // A request id that the portal does not hold (never given, finished or expired) has no data.
            if (stream == null)
                throw new InvalidOperationException("The paged fetch request is unknown or has expired.");

            // Page n starts at n * BytesPerPage; only the last page is sized to the bytes left
            // after that offset.
            int offset = Convert.ToInt32(page * BytesPerPage);
            int count = isLastPage
                ? Convert.ToInt32(stream?.Length - offset)
                : BytesPerPage;
            byte[] chunk = isLastPage ? new byte[count] : new byte[BytesPerPage];

            if (stream != null)
            {
                // Position is set explicitly because the serialized stream is left at its end
                // after writing, and earlier page reads move it.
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

        /// <summary>
        /// A null byte array yields default(T) without deserializing.
        /// </summary>
        public static async Task<T?> Deserialize<T>(byte[] byteArray, bool runInBackground)
        {
            if (byteArray == null)
                return default;

            var result = await Run.Execute(runInBackground, () =>
            {
                // Every type named in the payload is resolved through PortalTypeBinder, which
                // throws SerializationException for anything outside its allowed set.
                var dcSerializer = new NetDataContractSerializer { Binder = new PortalTypeBinder() };
                using var memStream = new MemoryStream(byteArray);
                using var reader = XmlDictionaryReader.CreateBinaryReader(memStream, XmlDictionaryReaderQuotas.Max);

                return (T?)dcSerializer.ReadObject(reader);
            });

            return result;
        }

        /// <summary>
        /// The returned stream is positioned at its end; callers use ToArray or set Position before
        /// reading, and they own its disposal.
        /// </summary>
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

        /// <summary>
        /// Binds only the types that the portal's messages carry: the product's own and CSLA's, and the
        /// framework's plain values, enums, arrays and generic collections of such types.
        /// </summary>
        private sealed class PortalTypeBinder : SerializationBinder
        {
            /// <summary>
            /// Resolves a type only from Csla, TELTATRA.* or the core framework assemblies, then
            /// checks the type itself; anything else throws rather than returning null.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                // The serializer writes mscorlib as "0".
                if (assemblyName == "0")
                    assemblyName = typeof(object).Assembly.FullName;
                var name = new AssemblyName(assemblyName).Name;
                var type = IsOwnAssembly(name) || IsFrameworkAssembly(name) ? Type.GetType($"{typeName}, {assemblyName}") : null;
                if (type == null || !IsAccepted(type))
                    throw new SerializationException($"Type '{typeName}, {assemblyName}' is not accepted by the portal.");
                return type;
            }

            private static bool IsOwnAssembly(string name) => name == "Csla" || name.StartsWith("TELTATRA.", StringComparison.Ordinal);

            private static bool IsFrameworkAssembly(string name) => name is "mscorlib" or "System" or "System.Core";

            /// <summary>
            /// Arrays are judged by their element type and generic types need every type argument
            /// accepted: List&lt;Guid&gt; passes, while a List of a type from another assembly
            /// fails.
            /// </summary>
            private static bool IsAccepted(Type type)
            {
                if (type.IsArray)
                    return IsAccepted(type.GetElementType()!);
                if (type.IsGenericType && !type.GetGenericArguments().All(IsAccepted))
                    return false;
                // Any type from Csla or TELTATRA assemblies is accepted; framework types must be
                // in the list below.
                if (IsOwnAssembly(type.Assembly.GetName().Name))
                    return true;
                return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(Guid)
                       || type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(TimeSpan) || type == typeof(object)
                       || type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(Nullable<>)
                                                 || type.Namespace is "System.Collections.Generic" or "System.Collections.ObjectModel");
            }
        }
    }
}
