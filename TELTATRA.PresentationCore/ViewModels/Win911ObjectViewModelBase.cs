using System;
using System.ComponentModel;
using System.Threading.Tasks;
using TELTATRA.BusinessCore.Business;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.PresentationCore.Enumerations;
using TELTATRA.PresentationCore.Helpers;
using TELTATRA.PresentationCore.Licensing;
using TELTATRA.PresentationCore.Resources;
using TELTATRA.PresentationCore.ViewModels.Behaviors;

namespace TELTATRA.PresentationCore.ViewModels
{
    /// <summary>
    /// The view model of the business object that a workspace edits: it holds the model, loads it
    /// through a factory, saves it through the model's SaveAsync, follows its validity and tells
    /// the workspace while it is busy.
    /// </summary>
    public abstract class Win911ObjectViewModelBase<TSelf, TModel, TLicense> : PropertySetter, IBusyViewModel
        where TSelf : Win911ObjectViewModelBase<TSelf, TModel, TLicense>, new()
        where TModel : Win911BusinessBase<TModel>
        where TLicense : class
    {
        private readonly ModelChangedBehavior _modelChanged;
        private TModel _model;
        private bool _isValid;
        private bool _isBusy;
        private string _uiBusyText;

        protected Win911ObjectViewModelBase()
        {
            _modelChanged = new ModelChangedBehavior((sender, e) => ModelPropertyChanged(sender, e));
        }

        /// <summary>
        /// The module's licence, as the screens see it.
        /// </summary>
        public abstract LicenseInfoBase<TLicense> ModuleLicenseInfo { get; }

        public TModel Model
        {
            get => _model;
            private set
            {
                _model = value;
                _modelChanged.Attach(value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Whether the model may be saved: it follows the model's own validity.
        /// </summary>
        public virtual bool IsValid
        {
            get => _isValid;
            protected set => SetProperty(ref _isValid, value);
        }

        public bool IsBusy
        {
            get => _isBusy;
            private set => SetProperty(ref _isBusy, value);
        }

        /// <summary>
        /// The text shown while the view model is busy.
        /// </summary>
        public string UiBusyText
        {
            get => _uiBusyText;
            set => SetProperty(ref _uiBusyText, value);
        }

        /// <summary>
        /// Called for every property change of the model.
        /// </summary>
        protected virtual void ModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IsValid = Model?.IsValid == true;
        }

        /// <summary>
        /// Called after a model was loaded or saved.
        /// </summary>
        protected virtual void OnRefreshed()
        {
            IsValid = Model?.IsValid == true;
        }

        /// <summary>
        /// Loads the model that the factory gives; the factory throws when it cannot give one.
        /// </summary>
        protected virtual async Task<TModel> RefreshAsync<TF>(Func<Task<TModel>> factory)
        {
            Model = await factory();
            OnRefreshed();
            return Model;
        }

        /// <summary>
        /// Saves the model; the saved object becomes the model unless replaceModel is false. A
        /// failure is shown to the user.
        /// </summary>
        protected virtual async Task ExecuteSaveAsync(bool replaceModel = true)
        {
            if (Model == null)
            {
                return;
            }

            await ExecuteBusyAsync(async () =>
            {
                var result = await Model.SaveAsync();
                if (result.Succeeded && replaceModel)
                {
                    Model = result.Result;
                    OnRefreshed();
                }

                return result;
            }, true, StringResources.Error_Saving);
        }

        /// <summary>
        /// Runs the work while the view model is busy; a failure or exception becomes a failed
        /// result, shown to the user under errorTitle when displayError is set.
        /// </summary>
        protected async Task<GenericResult> ExecuteBusyAsync(Func<Task<GenericResult>> work, bool displayError, string errorTitle)
        {
            GenericResult result;
            IsBusy = true;
            try
            {
                result = await work();
            }
            catch (Exception ex)
            {
                result = new GenericResult(ex);
            }
            finally
            {
                IsBusy = false;
            }

            if (!result.Succeeded && displayError)
            {
                DisplayDialog(errorTitle, result.Error, DialogStyle.Error);
            }

            return result;
        }

        /// <summary>
        /// Runs the work on a pool thread while the view model is busy.
        /// </summary>
        protected Task<GenericResult> ExecuteBusyOnBackgroundAsync(Func<Task<GenericResult>> work) =>
            ExecuteBusyAsync(() => Task.Run(work), false, null);

        protected void DisplayDialog(string title, string message, DialogStyle style) => DialogHelper.DisplayDialog(title, message, style);

        /// <summary>
        /// Loads the model from the factory, busy; the failure is shown to the user.
        /// </summary>
        internal Task<GenericResult> LoadAsync(Func<Task<TModel>> factory) =>
            ExecuteBusyAsync(async () =>
            {
                await RefreshAsync<TModel>(factory);
                return new GenericResult(true);
            }, true, StringResources.Error_LoadingRecord);

        internal Task SaveAsync() => ExecuteSaveAsync();
    }
}
