// Stands in for the Dispatcher's business assembly (TELTATRA.Dispatcher.Business), an outside program's: its
// notification policies and labels as other modules read them, fetched from the Dispatcher's configuration service
// (served by the Dispatcher stand-in of stubs/Host).
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using Csla;
using TELTATRA.BusinessCore.Business;
using TELTATRA.BusinessCore.Discovery;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.BusinessCore.ServiceBases;

namespace TELTATRA.Dispatcher.Business
{
    /// <summary>
    /// A notification policy or a label of the Dispatcher.
    /// </summary>
    [DataContract]
    public class DispatcherListItem
    {
        [DataMember] public Guid Id { get; set; }
        [DataMember] public string Name { get; set; }
    }

    /// <summary>
    /// The Dispatcher's notification policies and labels.
    /// </summary>
    [ServiceContract]
    public interface IDispatcherConfiguration
    {
        [OperationContract]
        List<DispatcherListItem> GetNotificationPolicies();

        [OperationContract]
        List<DispatcherListItem> GetLabels();
    }

    public class DispatcherConfigurationClient : ClientBase<IDispatcherConfiguration>, IDispatcherConfiguration
    {
        public DispatcherConfigurationClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public List<DispatcherListItem> GetNotificationPolicies() => Channel.GetNotificationPolicies();

        public List<DispatcherListItem> GetLabels() => Channel.GetLabels();
    }

    /// <summary>
    /// Reads a list of the Dispatcher of this module's system, found in the service endpoint cache.
    /// </summary>
    public static class DispatcherLists
    {
        public static async Task<List<DispatcherListItem>> FetchAsync(Func<IDispatcherConfiguration, List<DispatcherListItem>> list)
        {
            List<DispatcherListItem> items = null;
            var result = await new Invoker<IDispatcherConfiguration, DispatcherConfigurationClient>(new ModuleInformation(ModuleState.CurrentModule?.System))
                .TryInvokePreferredAsync(dispatcher => Task.FromResult(items = list(dispatcher)));
            return result.Succeeded ? items : throw new InvalidOperationException(result.Error);
        }
    }
}

namespace TELTATRA.Dispatcher.Business.NotificationPolicy
{
    [Serializable]
    public class NotificationPolicyView : Win911ReadOnlyBase<NotificationPolicyView>
    {
        public static readonly PropertyInfo<string> NameProperty = RegisterProperty<string>(c => c.Name);

        public string Name => GetProperty(NameProperty);
    }
}

namespace TELTATRA.Dispatcher.Business.Label
{
    [Serializable]
    public class LabelView : Win911ReadOnlyBase<LabelView>, ILabel
    {
        public static readonly PropertyInfo<string> NameProperty = RegisterProperty<string>(c => c.Name);

        public string Name => GetProperty(NameProperty);
    }
}
