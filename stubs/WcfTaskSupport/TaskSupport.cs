// Stands in for the Task-based operation support missing from Mono's System.ServiceModel: attaches
// TaskOperationBehavior where .NET would need nothing.
using System.ServiceModel;
using System.ServiceModel.Description;

namespace WcfTaskSupport
{
    /// <summary>Attaches <see cref="TaskOperationBehavior"/> to service and client endpoints.</summary>
    public static class TaskSupport
    {
        /// <summary>Attaches the behavior to every endpoint of the host; call before Open.</summary>
        public static void Attach(ServiceHostBase host)
        {
            foreach (var endpoint in host.Description.Endpoints)
                Attach(endpoint);
        }

        /// <summary>Attaches the behavior to one endpoint (a ClientBase's or ChannelFactory's Endpoint before its first call).</summary>
        public static void Attach(ServiceEndpoint endpoint)
        {
            if (endpoint.Behaviors.Find<TaskOperationBehavior>() == null)
                endpoint.Behaviors.Add(new TaskOperationBehavior());
        }
    }
}
