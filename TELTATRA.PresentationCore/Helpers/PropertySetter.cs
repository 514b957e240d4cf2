using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TELTATRA.PresentationCore.Helpers
{
    /// <summary>
    /// The base of the bindable classes: sets a property's field and tells the bindings.
    /// </summary>
    public abstract class PropertySetter : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Sets the field and raises PropertyChanged when the value differs; true when it did.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
