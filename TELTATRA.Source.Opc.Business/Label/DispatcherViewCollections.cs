using System;
using System.Threading.Tasks;
using Csla;
using TELTATRA.BusinessCore.Business;
using TELTATRA.Dispatcher.Business;
using TELTATRA.Dispatcher.Business.Label;
using TELTATRA.Dispatcher.Business.NotificationPolicy;

namespace TELTATRA.Source.Opc.Business.Label
{
    /// <summary>
    /// The Dispatcher's labels, which the module's items, watchdogs and health alarms are given.
    /// </summary>
    [Serializable]
    public class LabelViewCollection : Win911ReadOnlyListBase<LabelViewCollection, LabelView>
    {
        protected new async Task DataPortal_Fetch() => (await DispatcherLists.FetchAsync(d => d.GetLabels())).ForEach(l => Add(DataPortal.FetchChild<LabelView>(l)));
    }
}

namespace TELTATRA.Source.Opc.Business.NotificationPolicy
{
    /// <summary>
    /// The Dispatcher's notification policies, by which the module's alarms are sent.
    /// </summary>
    [Serializable]
    public class NotificationPolicyViewCollection : Win911ReadOnlyListBase<NotificationPolicyViewCollection, NotificationPolicyView>
    {
        protected new async Task DataPortal_Fetch() => (await DispatcherLists.FetchAsync(d => d.GetNotificationPolicies())).ForEach(p => Add(DataPortal.FetchChild<NotificationPolicyView>(p)));
    }
}
