using System;
using System.Collections;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.PresentationCore.Enumerations;
using TELTATRA.PresentationCore.Helpers;
using TELTATRA.PresentationCore.Interfaces;
using TELTATRA.PresentationCore.ViewModels;

namespace TELTATRA.PresentationCore.Controls.CollectionSelector
{
    /// <summary>
    /// The base of the collection selectors: the view model that fetches the listed collection,
    /// and the selection kept across a refresh.
    /// </summary>
    public abstract class CollectionSelectorBase<TVm, TColl> : UserControl, ICollectionSelector
        where TVm : Win911CollectionViewModelBase<TVm, TColl>, new()
        where TColl : class
    {
        protected CollectionSelectorBase()
        {
            DataContext = ViewModel;
        }

        public event EventHandler SelectedItemChanged;

        public TVm ViewModel { get; } = new TVm();

        public IList Items => ViewModel.Collection as IList;

        public abstract object SelectedItem { get; set; }

        /// <summary>
        /// Fetches the collection anew and selects the item of the same id again; a failure is
        /// shown to the user.
        /// </summary>
        public async Task<GenericResult> RefreshAsync()
        {
            var selectedId = (SelectedItem as IWin911BusinessBase)?.Id;
            var result = await ViewModel.RefreshAsync();
            if (!result.Succeeded)
            {
                DialogHelper.DisplayDialog(ViewModel.DisplayName, result.Error, DialogStyle.Error);
            }
            else if (selectedId != null)
            {
                SelectedItem = Items?.OfType<IWin911BusinessBase>().FirstOrDefault(item => item.Id == selectedId);
            }

            return result;
        }

        protected void OnSelectedItemChanged() => SelectedItemChanged?.Invoke(this, EventArgs.Empty);
    }
}
