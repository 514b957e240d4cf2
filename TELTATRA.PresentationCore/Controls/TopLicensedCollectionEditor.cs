using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using TELTATRA.BusinessCore.Business;
using TELTATRA.BusinessCore.Commands;
using TELTATRA.BusinessCore.DataAccess;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.PresentationCore.Commands;
using TELTATRA.PresentationCore.Enumerations;
using TELTATRA.PresentationCore.Helpers;
using TELTATRA.PresentationCore.Interfaces;
using TELTATRA.PresentationCore.Licensing;
using TELTATRA.PresentationCore.Resources;
using TELTATRA.PresentationCore.ViewModels;

namespace TELTATRA.PresentationCore.Controls
{
    /// <summary>
    /// The collection editor of a workspace's top-level objects, whose number the module's licence
    /// limits: it lists the collection in its selector, edits the selected object in a new view
    /// model, adds an object while the licence allows one more, and deletes after its prompt.
    /// </summary>
    public abstract class TopLicensedCollectionEditor<TVm, TModel, TColl, TLicense> : CollectionEditorBase
        where TVm : Win911ObjectViewModelBase<TVm, TModel, TLicense>, new()
        where TModel : Win911BusinessBase<TModel>
        where TColl : class
        where TLicense : class
    {
        /// <summary>
        /// Names stored in every object, which a copy does not take over.
        /// </summary>
        private static readonly string[] NotCopied = { "Id", "CreatedDate", "LastModifiedDate", "Version" };

        private readonly ICollectionSelector _selector;
        private bool _isSelectionFollowed = true;

        protected TopLicensedCollectionEditor(ICollectionSelector selector)
        {
            _selector = selector;
            _selector.SelectedItemChanged += async (sender, e) => await HandleSelectedItemChanged();
            AddButton.Command = new AsyncCommand(AddAsync);
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add((UIElement)selector);
            panel.Children.Add(AddButton);
            Content = panel;
        }

        public Button AddButton { get; } = new Button { Content = StringResources.Label_Add, Margin = new Thickness(4, 0, 0, 0), MinWidth = 75 };

        /// <summary>
        /// The module's licence.
        /// </summary>
        protected abstract LicenseInfoBase<TLicense> LicenseInfoProvider { get; }

        /// <summary>
        /// How many objects the licence allows.
        /// </summary>
        protected abstract uint CollectionLimit { get; }

        /// <summary>
        /// The list type whose stored records are counted against the limit.
        /// </summary>
        protected virtual string CollectionType => typeof(TColl).Name;

        /// <summary>
        /// The DAL factory through which the records are counted.
        /// </summary>
        protected virtual string DalFactoryType => null;

        /// <summary>
        /// Whether the stored records are counted on the server before an add; otherwise the
        /// listed objects are counted.
        /// </summary>
        protected virtual bool VerifySourceInfo => false;

        protected virtual string SystemName => null;

        private TVm Current => CurrentViewModel as TVm;

        protected virtual DeletePrompt GetDeletePrompt() => new DeletePrompt(true, StringResources.Message_ConfirmDeletion);

        /// <summary>
        /// Fetches the licence away from the screen's thread; Add is off until it is known.
        /// </summary>
        protected async void InitializeLicensing()
        {
            AddButton.IsEnabled = false;
            await Task.Run(() => LicenseInfoProvider.License);
            AddButton.IsEnabled = true;
        }

        /// <summary>
        /// Edits a new object, unless the licence allows no more: then the user is told why.
        /// </summary>
        public override async Task AddAsync()
        {
            var limit = await Task.Run(() => CollectionLimit);
            if (await CountAsync() >= limit)
            {
                DialogHelper.DisplayDialog(StringResources.Label_TELTATRA, string.Format(StringResources.Message_CollectionLimitReached, limit), DialogStyle.Error);
                return;
            }

            await EditNewAsync(model => { });
        }

        /// <summary>
        /// Edits a new object holding the values of the current one; the licence limit applies.
        /// </summary>
        public override async Task CopyAsync()
        {
            var source = Current?.Model;
            if (source == null)
            {
                return;
            }

            var limit = await Task.Run(() => CollectionLimit);
            if (await CountAsync() >= limit)
            {
                DialogHelper.DisplayDialog(StringResources.Label_TELTATRA, string.Format(StringResources.Message_CollectionLimitReached, limit), DialogStyle.Error);
                return;
            }

            await EditNewAsync(model =>
            {
                IManagedValues from = source, to = model;
                foreach (var name in from.PropertyNames.Except(NotCopied))
                {
                    to.LoadValue(name, from.GetValue(name));
                }
            });
        }

        /// <summary>
        /// After the prompt, when there is one, deletes the current object (a new one is only
        /// dropped) and lists the collection again.
        /// </summary>
        public override async Task DeleteAsync()
        {
            var model = Current?.Model;
            if (model == null)
            {
                return;
            }

            var prompt = GetDeletePrompt();
            if (prompt.IsPromptShown && !await DialogHelper.PromptUserAsync(prompt.Message))
            {
                return;
            }

            if (!model.IsNew)
            {
                model.Delete();
                var result = await model.SaveAsync();
                if (!result.Succeeded)
                {
                    DialogHelper.DisplayDialog(StringResources.Label_TELTATRA, result.Error, DialogStyle.Error);
                    return;
                }
            }

            CurrentViewModel = null;
            await ListAsync(null);
        }

        /// <summary>
        /// Saves the current object; once saved it is listed and loaded anew as a refresh does, a
        /// failed save keeps the edits.
        /// </summary>
        public override async Task SaveAsync()
        {
            var current = Current;
            if (current?.Model == null)
            {
                return;
            }

            await current.SaveAsync();
            if (current.Model.IsNew || current.Model.IsDirty)
            {
                await ListAsync(current.Model.Id);
                return;
            }

            await RefreshAsync();
        }

        /// <summary>
        /// Lists the collection again and loads the current object anew in a new view model; with
        /// none, the first listed object becomes the current one.
        /// </summary>
        public override async Task RefreshAsync()
        {
            var current = Current;
            await ListAsync(current?.Model?.Id);
            if (current?.Model != null && !current.Model.IsNew)
            {
                await EditAsync(current.Model.Id);
            }
            else if (current == null && _selector.Items?.Count > 0)
            {
                _selector.SelectedItem = _selector.Items[0];
            }
        }

        private async Task HandleSelectedItemChanged()
        {
            if (_isSelectionFollowed && _selector.SelectedItem is IWin911BusinessBase selected)
            {
                await EditAsync(selected.Id);
            }
        }

        /// <summary>
        /// Fetches the object of this id into a new view model, which becomes the current one.
        /// </summary>
        private async Task EditAsync(Guid id)
        {
            var viewModel = new TVm();
            if ((await viewModel.LoadAsync(() => FetchAsync(id))).Succeeded)
            {
                CurrentViewModel = viewModel;
            }
        }

        private async Task EditNewAsync(Action<TModel> fill)
        {
            var viewModel = new TVm();
            var result = await viewModel.LoadAsync(async () =>
            {
                var created = await Win911BusinessBase<TModel>.CreateAsync();
                var model = created.Succeeded ? created.Result : throw new InvalidOperationException(created.Error);
                fill(model);
                return model;
            });
            if (result.Succeeded)
            {
                _isSelectionFollowed = false;
                _selector.SelectedItem = null;
                _isSelectionFollowed = true;
                CurrentViewModel = viewModel;
            }
        }

        /// <summary>
        /// Lists the collection again and selects the object of this id, without loading it.
        /// </summary>
        private async Task ListAsync(Guid? selectedId)
        {
            _isSelectionFollowed = false;
            try
            {
                await _selector.RefreshAsync();
                _selector.SelectedItem = _selector.Items?.OfType<IWin911BusinessBase>().FirstOrDefault(item => item.Id == selectedId);
            }
            finally
            {
                _isSelectionFollowed = true;
            }
        }

        /// <summary>
        /// The number of objects counted against the limit: the stored records when
        /// VerifySourceInfo asks for it and the count succeeds, otherwise the listed objects.
        /// </summary>
        private async Task<int> CountAsync()
        {
            if (VerifySourceInfo)
            {
                var counted = await GetBusinessObjectTotalCountCommand.ExecuteAsync(CollectionType, DalFactoryType, false, SystemName);
                if (counted.Succeeded)
                {
                    return counted.Result.TotalRecordCount;
                }
            }

            return _selector.Items?.Count ?? 0;
        }

        private static async Task<TModel> FetchAsync(Guid id)
        {
            var fetched = await Win911BusinessBase<TModel>.FetchAsync(id);
            return fetched.Succeeded ? fetched.Result : throw new InvalidOperationException(fetched.Error);
        }
    }
}
