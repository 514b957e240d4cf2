using System;
using System.Threading.Tasks;
using TELTATRA.BusinessCore.Business;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.PresentationCore.Helpers;

namespace TELTATRA.PresentationCore
{
    /// <summary>
    /// The view model of one business object inside a screen (a child such as a watchdog, or an
    /// object of its own): it holds the model and loads it again by id.
    /// </summary>
    public abstract class Win911InstanceViewModelBase<TSelf, TModel> : PropertySetter
        where TSelf : Win911InstanceViewModelBase<TSelf, TModel>, new()
        where TModel : Win911BusinessBase<TModel>
    {
        private TModel _model;

        public TModel Model
        {
            get => _model;
            private set => SetProperty(ref _model, value);
        }

        /// <summary>
        /// A view model over the model given, which may be null.
        /// </summary>
        public static TSelf CreateFromModel(TModel model)
        {
            var viewModel = new TSelf();
            viewModel.Load(model);
            return viewModel;
        }

        /// <summary>
        /// Loads the model again by its id.
        /// </summary>
        public virtual Task<GenericResult> RefreshVM() => RefreshVM(Model?.Id ?? Guid.Empty);

        /// <summary>
        /// Fetches the object of this id and makes it the model.
        /// </summary>
        public virtual async Task<GenericResult> RefreshVM(Guid id) => await RefreshVM(await Win911BusinessBase<TModel>.FetchAsync(id));

        /// <summary>
        /// Makes the object fetched or saved the model; a failed result leaves the model as it is.
        /// </summary>
        public async Task<GenericResult> RefreshVM(GenericResult<TModel> result) => result.Succeeded ? await RefreshVM(result.Result) : result;

        public Task<GenericResult> RefreshVM(TModel model)
        {
            Load(model);
            return Task.FromResult(new GenericResult(true));
        }

        /// <summary>
        /// Called after a model was loaded.
        /// </summary>
        protected virtual void OnRefreshed()
        {
        }

        private void Load(TModel model)
        {
            Model = model;
            OnRefreshed();
        }
    }
}
