// Stands in for the Task-based operation support (Task and Task<T> operations on services and
// clients) that is missing from Mono's System.ServiceModel.
using System;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading.Tasks;

namespace WcfTaskSupport
{
    /// <summary>
    /// Lets the operations of an endpoint return Task or Task&lt;T&gt;: on the wire they look like the
    /// synchronous operation (T or void, no "Async" suffix); a service's task is waited for, and a
    /// client gets the reply back as a completed task.
    /// </summary>
    public class TaskOperationBehavior : IEndpointBehavior
    {
        private static readonly FieldInfo ActionField = typeof(MessageDescription).GetField("action", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>Rewrites the messages of every Task-returning operation into those of the synchronous one.</summary>
        public void Validate(ServiceEndpoint endpoint)
        {
            foreach (var operation in endpoint.Contract.Operations)
            {
                var resultType = ResultType(operation);
                if (resultType == null)
                    continue;
                var attribute = operation.SyncMethod.GetCustomAttribute<OperationContractAttribute>();
                var name = attribute.Name == null && operation.Name.EndsWith("Async")
                    ? operation.Name.Substring(0, operation.Name.Length - 5) : operation.Name;
                foreach (var message in operation.Messages)
                {
                    var isInput = message.Direction == MessageDirection.Input;
                    var suffix = isInput ? "" : "Response";
                    if ((isInput ? attribute.Action : attribute.ReplyAction) == null)
                        ActionField.SetValue(message, Rename(message.Action, operation.Name + suffix, name + suffix));
                    message.Body.WrapperName = Rename(message.Body.WrapperName, operation.Name + suffix, name + suffix);
                    if (!isInput)
                        message.Body.ReturnValue = new MessagePartDescription(name + "Result", message.Body.ReturnValue.Namespace) { Type = resultType };
                }
            }
        }

        /// <summary>Waits for the tasks of a service's Task-returning operations and sends failures as faults with their message.</summary>
        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            var errorHandlers = endpointDispatcher.ChannelDispatcher.ErrorHandlers;
            if (!errorHandlers.OfType<FaultProvider>().Any())
                errorHandlers.Add(new FaultProvider());
            foreach (var operation in endpoint.Contract.Operations.Where(o => ResultType(o) != null))
            {
                var dispatch = endpointDispatcher.DispatchRuntime.Operations[operation.Name];
                dispatch.Invoker = new TaskInvoker(dispatch.Invoker, operation.SyncMethod.ReturnType.GetProperty("Result"));
            }
        }

        /// <summary>Hands the replies of a client's Task-returning operations back as completed tasks.</summary>
        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            foreach (var operation in endpoint.Contract.Operations.Where(o => ResultType(o) != null))
            {
                var client = clientRuntime.Operations[operation.Name];
                client.Formatter = new TaskFormatter(client.Formatter, ResultType(operation));
            }
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        /// <summary>T for an operation returning Task&lt;T&gt;, void for Task, null for any other operation.</summary>
        private static Type ResultType(OperationDescription operation)
        {
            var type = operation.SyncMethod?.ReturnType;
            return type == typeof(Task) ? typeof(void)
                : type != null && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>) ? type.GetGenericArguments()[0] : null;
        }

        private static string Rename(string text, string oldEnd, string newEnd) =>
            text != null && text.EndsWith(oldEnd) ? text.Substring(0, text.Length - oldEnd.Length) + newEnd : text;

        private class TaskInvoker : IOperationInvoker
        {
            private readonly IOperationInvoker _inner;
            private readonly PropertyInfo _result;

            public TaskInvoker(IOperationInvoker inner, PropertyInfo result)
            {
                _inner = inner;
                _result = result;
            }

            public bool IsSynchronous => true;

            public object[] AllocateInputs() => _inner.AllocateInputs();

            public object Invoke(object instance, object[] inputs, out object[] outputs)
            {
                var task = (Task)_inner.Invoke(instance, inputs, out outputs);
                try
                {
                    task.Wait();
                }
                catch (AggregateException e)
                {
                    throw new TargetInvocationException(e.InnerException);
                }
                return _result?.GetValue(task);
            }

            public IAsyncResult InvokeBegin(object instance, object[] inputs, AsyncCallback callback, object state) => throw new NotSupportedException();

            public object InvokeEnd(object instance, out object[] outputs, IAsyncResult result) => throw new NotSupportedException();
        }

        /// <summary>Mono sends every failure as a fault without its message; this one sends the message.</summary>
        private class FaultProvider : IErrorHandler
        {
            public bool HandleError(Exception error) => false;

            public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
            {
                fault = Message.CreateMessage(version, MessageFault.CreateFault(new FaultCode("Receiver"), error.Message), null);
            }
        }

        private class TaskFormatter : IClientMessageFormatter
        {
            private readonly IClientMessageFormatter _inner;
            private readonly MethodInfo _fromResult;

            public TaskFormatter(IClientMessageFormatter inner, Type resultType)
            {
                _inner = inner;
                if (resultType != typeof(void))
                    _fromResult = typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(resultType);
            }

            public Message SerializeRequest(MessageVersion messageVersion, object[] parameters) => _inner.SerializeRequest(messageVersion, parameters);

            public object DeserializeReply(Message message, object[] parameters)
            {
                var result = _inner.DeserializeReply(message, parameters);
                return _fromResult == null ? Task.CompletedTask : _fromResult.Invoke(null, new[] { result });
            }
        }
    }
}
