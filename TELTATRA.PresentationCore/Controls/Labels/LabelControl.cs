/*
 * Opens a window for adding labels to a control. A new view model is refreshed first, and on
 * failure an error dialog appears and nothing else happens. Otherwise a multi-select list shows
 * the fetched labels that the control lacks, compared by Id, and after the dialog is confirmed
 * each selected label is passed to the control's AddLabel.
 */
using System.Collections;
using System.Linq;
using System.Windows.Controls;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.PresentationCore.Enumerations;
using TELTATRA.PresentationCore.Helpers;
using TELTATRA.PresentationCore.Layouts.Elements;
using TELTATRA.PresentationCore.Resources;
using TELTATRA.PresentationCore.ViewModels;

namespace TELTATRA.PresentationCore.Controls.Labels
{
    /// <summary>
    /// The label window: lists the labels that the collection view model fetches, less those the
    /// control already has, and hands the ones the user picks to the control.
    /// </summary>
    public class LabelControl<TLabel, TVm, TColl>
        where TLabel : ILabel
        where TVm : Win911CollectionViewModelBase<TVm, TColl>, new()
        where TColl : class
    {
        public async void ShowLabelWindow(ILabelEditControl control)
        {
            var viewModel = new TVm();
            // A fresh TVm is created and refreshed on every call, so the list always reflects the
            // labels stored now, not an earlier fetch.
            var result = await viewModel.RefreshAsync();
            if (!result.Succeeded)
            {
                DialogHelper.DisplayDialog(viewModel.DisplayName, result.Error, DialogStyle.Error);
                return;
            }

            var list = new ListBox
            {
                DisplayMemberPath = nameof(ILabel.Name),
                SelectionMode = SelectionMode.Extended,
                MinWidth = 300,
                MinHeight = 300,
                ItemsSource = ((IEnumerable)viewModel.Collection).OfType<TLabel>().Where(label => control.Labels.All(had => had.Id != label.Id)).ToList()
            };
            // Any result other than true from the dialog leaves the control unchanged.
            if (!Navigation.ShowDialog(StringResources.Label_Labels, new ChildDialog(list)))
            {
                return;
            }

            // The selection is copied to a list first, so the AddLabel calls do not enumerate the
            // live SelectedItems while they run.
            foreach (var label in list.SelectedItems.OfType<TLabel>().ToList())
            {
                control.AddLabel(label);
            }
        }
    }
}
