/*
 * Holds application-wide, bindable caches of notification policies, labels and OPC browse items,
 * with async methods that reload them. Each policy or label refresh fetches first and changes its
 * collection only on success. Browse items are different: they are cleared before the fetch. The
 * last connection that browsed successfully is kept, so browse items are reloaded only when the
 * list is empty or the server differs.
 */
using Telerik.Windows.Controls;
using Telerik.Windows.Data;
using TELTATRA.BusinessCore.Extensions;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.BusinessCore.Business;
using System.Threading.Tasks;
using System.Linq;
using TELTATRA.BusinessCore.Enumerations;
using TELTATRA.PresentationCore.Controls.Labels;
using TELTATRA.Dispatcher.Business.Label;
using TELTATRA.Dispatcher.Business.NotificationPolicy;
using TELTATRA.Source.Opc.Business.DTOs;
using TELTATRA.Source.Opc.Business.Label;
using TELTATRA.Source.Opc.Business.NotificationPolicy;
using TELTATRA.Source.Opc.Business.OpcItemBrowse;
using TELTATRA.Source.Opc.UI.WPF.Source.Controls.Labels;

namespace TELTATRA.Source.Opc.UI.WPF.Helpers;

public static class SharedItemsProvider
{
    private static ConnectionDto _connectionDto;

    /// <summary>
    /// Both lists load at the same time, and their two results are merged into one GenericResult
    /// with AppendFailed.
    /// </summary>
    public static async Task<GenericResult> Refresh() =>
        (await Task.WhenAll(RefreshNotificationPolicies(), RefreshLabels())).AppendFailed();

    public static async Task<GenericResult> RefreshNotificationPolicies()
    {
        var result = await Win911ReadOnlyListBase<NotificationPolicyViewCollection, NotificationPolicyView>.FetchAllAsync();
        
        if (result.Succeeded)
        {
            // If the fetch fails, the previous list stays in place; if it succeeds, the list is
            // replaced and sorted by name.
            NotificationPolicies.Clear();
            NotificationPolicies.AddRange(result.Result.OrderBy(p => p.Name));
        }

        return result;
    }

    public static readonly RadObservableCollection<NotificationPolicyView> NotificationPolicies = new();

    public static async Task<GenericResult> RefreshLabels()
    {
        var result = await Win911ReadOnlyListBase<LabelViewCollection, LabelView>.FetchAllAsync();
        
        if (result.Succeeded)
        {
            Labels.Clear();
            Labels.AddRange(result.Result.OrderBy(p => p.Name));
        }

        return result;
    }

    public static readonly RadObservableCollection<LabelView> Labels = new();

    public static LabelControl<LabelView, LabelCollectionViewModel, LabelViewCollection> LabelControl { get; } = new LabelControl<LabelView, LabelCollectionViewModel, LabelViewCollection>();
    
    public static readonly RadObservableCollection<string> Nodes = new();

    /// <summary>
    /// A refresh runs when there are no items, when no connection has browsed yet (a null
    /// _connectionDto makes the test not true), or when the server properties differ; otherwise it
    /// reports success without browsing.
    /// </summary>
    public static async Task<GenericResult> RefreshBrowseItemsIfEmptyOrDifferentSource(ConnectionDto connectionDto) =>
        !BrowseItems.Any() || _connectionDto?.ServerPropertiesEqual(connectionDto) is not true
            ? await RefreshBrowseItems(connectionDto)
            : new GenericResult(true);

    public static async Task<GenericResult> RefreshBrowseItems(ConnectionDto connectionDto)
    {
        // The list is cleared first, so a failed browse leaves it empty and the next conditional
        // refresh tries again.
        BrowseItems.Clear();
        var result = await BrowseItemCommand.ExecuteAsync(connectionDto);

        if (result.Succeeded)
        {
            BrowseItems.AddRange(result.Result.Items.OrderBy(i => i));
            // The connection is stored only after success, so
            // RefreshBrowseItemsIfEmptyOrDifferentSource can compare against it.
            _connectionDto = connectionDto;
        }

        return result;
    }

    public static readonly RadObservableCollection<BrowseItemView> BrowseItems = new();
}
