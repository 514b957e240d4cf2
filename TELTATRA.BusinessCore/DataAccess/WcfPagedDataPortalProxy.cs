/*
 * A CSLA data portal proxy that talks to a WCF portal in pages of serialized bytes. Fetch and
 * Update serialize a request with NetDataContractSerializer over binary XML and exchange it page
 * by page on a fresh channel. The reply bytes are reassembled or kept, and Call turns them into a
 * DataPortalResult. Create runs through CSLA's local proxy, and Delete is not supported.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Xml;
using Csla.DataPortalClient;
using Csla.Server;
using Csla.Server.Hosts.WcfChannel;
using TELTATRA.BusinessCore.Discovery;
using TELTATRA.BusinessCore.Interfaces;
using WcfTaskSupport;

namespace TELTATRA.BusinessCore.DataAccess
{
    /// <summary>
    /// The data portal of a configuration client: fetches and updates travel to a module's paged
    /// portal (IWcfPortal) in pages; objects are created locally.
    /// </summary>
    public class WcfPagedDataPortalProxy : IDataPortalProxy
    {
        /// <summary>
        /// Update splits its request into pieces of at most this many bytes.
        /// </summary>
        public const int BytesPerPage = 50000000;

        private readonly string _address;

        public WcfPagedDataPortalProxy(string address)
        {
            _address = address;
        }

        public Task<DataPortalResult> Create(Type objectType, object criteria) => new LocalProxy().Create(objectType, criteria);

        public Task<DataPortalResult> Delete(Type objectType, object criteria) =>
            throw new NotSupportedException("The paged portal deletes an object through the update of the deleted object.");

        public Task<DataPortalResult> Fetch(Type objectType, object criteria) => Call(async portal =>
        {
            // The request fits in one page. The first answer gives the number of reply pages and
            // the request id that names the remaining ones.
            var request = new PagedRequest { PageData = Serialize(new FetchRequest(objectType, criteria)), TotalPages = 1 };
            var first = await portal.FetchPagedAsync(request);
            var pages = new List<byte[]> { first.PageData };
            for (var page = 1; page < first.TotalPages; page++)
            {
                pages.Add((await portal.FetchPagedAsync(new PagedRequest { RequestId = first.RequestId, Page = page, TotalPages = first.TotalPages })).PageData);
            }

            // Pages are joined in page order; replies of 50, 50 and 10 bytes give one 110-byte
            // array.
            return pages.SelectMany(p => p).ToArray();
        });

        public Task<DataPortalResult> Update(object obj) => Call(async portal =>
        {
            var data = Serialize(new UpdateRequest(obj));
            // This is a ceiling division: 120,000,000 bytes give (120,000,000 + 49,999,999) /
            // 50,000,000 = 3 pages, and an empty payload still sends one page.
            var totalPages = Math.Max(1, (data.Length + BytesPerPage - 1) / BytesPerPage);
            var requestId = Guid.NewGuid();
            byte[] response = null;
            for (var page = 0; page < totalPages; page++)
            {
                var pageData = data.Skip(page * BytesPerPage).Take(BytesPerPage).ToArray();
                response = await portal.UpdatePagedAsync(new PagedRequest { RequestId = requestId, Page = page, TotalPages = totalPages, PageData = pageData });
            }

            // Only the reply to the last page is returned.
            return response;
        });

        private async Task<DataPortalResult> Call(Func<IWcfPortal, Task<byte[]>> call)
        {
            var factory = new ChannelFactory<IWcfPortal>(Bindings.Create(), new EndpointAddress(_address));
            TaskSupport.Attach(factory.Endpoint);
            try
            {
                // The reply holds either a DataPortalResult or an Exception. Any other value, and
                // any error from the call, becomes a failed result rather than a thrown exception.
                var response = (WcfResponse)Deserialize(await call(factory.CreateChannel()));
                return response.Result as DataPortalResult
                       ?? new DataPortalResult(null, response.Result as Exception ?? new InvalidOperationException("The portal gave no result."));
            }
            catch (Exception ex)
            {
                return new DataPortalResult(null, ex);
            }
            finally
            {
                // The factory is aborted after every call, successful or not, so each call builds
                // and tears down its own channel.
                factory.Abort();
            }
        }

        private static byte[] Serialize(object value)
        {
            using (var stream = new MemoryStream())
            {
                // The writer is disposed before ToArray so that its buffered output reaches the
                // stream.
                using (var writer = XmlDictionaryWriter.CreateBinaryWriter(stream))
                {
                    new NetDataContractSerializer().WriteObject(writer, value);
                }

                return stream.ToArray();
            }
        }

        private static object Deserialize(byte[] data)
        {
            // Max quotas let the reader accept a reassembled multi-page payload that default
            // limits would reject.
            using (var reader = XmlDictionaryReader.CreateBinaryReader(data, XmlDictionaryReaderQuotas.Max))
            {
                return new NetDataContractSerializer().ReadObject(reader);
            }
        }
    }
}
