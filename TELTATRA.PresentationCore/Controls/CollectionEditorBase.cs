using System;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace TELTATRA.PresentationCore.Controls
{
    /// <summary>
    /// The part of a workspace that lists its collection and adds, copies, deletes, saves and
    /// refreshes its items; the view model of the item being edited is its current view model.
    /// </summary>
    public abstract class CollectionEditorBase : UserControl
    {
        private object _currentViewModel;

        public event EventHandler CurrentViewModelChanged;

        public object CurrentViewModel
        {
            get => _currentViewModel;
            protected set
            {
                _currentViewModel = value;
                CurrentViewModelChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public abstract Task AddAsync();

        public abstract Task CopyAsync();

        public abstract Task DeleteAsync();

        public abstract Task SaveAsync();

        public abstract Task RefreshAsync();
    }
}
