using System;
using System.Threading.Tasks;
using Csla;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.PresentationCore.Helpers;

namespace TELTATRA.PresentationCore.ViewModels
{
    /// <summary>
    /// The view model of a listed collection: it fetches the collection through a factory, by
    /// default the collection's own data-portal fetch.
    /// </summary>
    public abstract class Win911CollectionViewModelBase<TSelf, TColl> : PropertySetter
        where TSelf : Win911CollectionViewModelBase<TSelf, TColl>, new()
        where TColl : class
    {
        private TColl _collection;
        private bool _isBusy;

        /// <summary>
        /// What the collection is called on screen.
        /// </summary>
        public virtual string DisplayName => typeof(TColl).Name;

        public TColl Collection
        {
            get => _collection;
            private set => SetProperty(ref _collection, value);
        }

        public bool IsBusy
        {
            get => _isBusy;
            private set => SetProperty(ref _isBusy, value);
        }

        /// <summary>
        /// Fetches the collection; a failure leaves the previous one and carries the reason.
        /// </summary>
        public async Task<GenericResult> RefreshAsync()
        {
            IsBusy = true;
            try
            {
                await RefreshAsync<TColl>(() => DataPortal.FetchAsync<TColl>());
                return new GenericResult(true);
            }
            catch (Exception ex)
            {
                return new GenericResult(ex.InnerException?.Message ?? ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Makes the collection that the factory gives the listed one; the factory throws when it
        /// cannot give one.
        /// </summary>
        protected virtual async Task<TColl> RefreshAsync<TF>(Func<Task<TColl>> factory)
        {
            Collection = await factory();
            return Collection;
        }
    }
}
