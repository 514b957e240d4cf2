/*
 * A WCF probe service and client, plus helpers that host any service contract on a loopback HTTP
 * address and build clients for it, with the Task support attached on both sides. Open gets an
 * address from FreeAddress, adds an endpoint with the binding from Bindings.Create, attaches
 * TaskSupport to the host and opens it. Client builds a ProbeClient with a binding from the same
 * factory and attaches TaskSupport to the client endpoint. Every ProbeService call records the
 * address it was reached on in a static queue that all calls and tests share.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using TELTATRA.BusinessCore.Discovery;
using WcfTaskSupport;

namespace TELTATRA.Tests.BusinessCore
{
    [ServiceContract(Namespace = "urn:tests")]
    public interface IProbe
    {
        [OperationContract]
        Task<string> Echo(string text);
    }

    /// <summary>
    /// Answers with the address it was reached on; "fail" makes it throw.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
    public class ProbeService : IProbe
    {
        /// <summary>
        /// Static, and nothing here clears it, so it collects the addresses of every per-call
        /// instance across all tests; readers should look for their own address rather than count
        /// entries.
        /// </summary>
        public static readonly ConcurrentQueue<string> Calls = new ConcurrentQueue<string>();

        public async Task<string> Echo(string text)
        {
            // Outside an operation context, or without a To header, address stays null and the
            // reply ends in a bare "@".
            var address = OperationContext.Current?.IncomingMessageHeaders.To?.ToString();
            // Forces the rest of the method to run as a continuation, so the task handed back to
            // the dispatcher is not already completed.
            await Task.Yield();
            // Recorded before the "fail" check, so failing calls also appear in Calls.
            Calls.Enqueue(address);
            if (text == "fail")
            {
                throw new InvalidOperationException("probe failed");
            }

            return text + "@" + address;
        }
    }

    public class ProbeClient : ClientBase<IProbe>, IProbe
    {
        public ProbeClient(Binding binding, EndpointAddress address) : base(binding, address)
        {
        }

        public Task<string> Echo(string text) => Channel.Echo(text);
    }

    public static class WcfTestHost
    {
        public static ProbeClient Client(string address)
        {
            var client = new ProbeClient(Bindings.Create(), new EndpointAddress(address));
            TaskSupport.Attach(client.Endpoint);
            return client;
        }

        public static string FreeAddress()
        {
            // Port 0 lets the operating system pick a free port; the listener only exists to read
            // that port and is stopped at once.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return $"http://127.0.0.1:{port}/probe";
        }

        /// <summary>
        /// Opens a host of the service on a free address, with the Task support attached.
        /// </summary>
        public static ServiceHost Open<TService, TContract>(out string address)
        {
            address = FreeAddress();
            var host = new ServiceHost(typeof(TService));
            host.AddServiceEndpoint(typeof(TContract), Bindings.Create(), address);
            // Attached before Open, because the host applies its endpoint and behavior description
            // when it opens.
            TaskSupport.Attach(host);
            host.Open();
            return host;
        }
    }
}
