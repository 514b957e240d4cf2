// Stands in for Telerik's ViewModelBase (Telerik.Windows.Controls): a view model that raises PropertyChanged; it
// needs no WPF.
using System.ComponentModel;

namespace Telerik.Windows.Controls
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
