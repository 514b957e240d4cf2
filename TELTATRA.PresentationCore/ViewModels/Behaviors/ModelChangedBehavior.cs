using System.ComponentModel;

namespace TELTATRA.PresentationCore.ViewModels.Behaviors
{
    /// <summary>
    /// Follows the property changes of a view model's current model: the handler hears the model
    /// attached last and no longer the one it replaced.
    /// </summary>
    public class ModelChangedBehavior
    {
        private readonly PropertyChangedEventHandler _handler;
        private INotifyPropertyChanged _model;

        public ModelChangedBehavior(PropertyChangedEventHandler handler)
        {
            _handler = handler;
        }

        public void Attach(object model)
        {
            if (_model != null)
            {
                _model.PropertyChanged -= _handler;
            }

            _model = model as INotifyPropertyChanged;
            if (_model != null)
            {
                _model.PropertyChanged += _handler;
            }
        }
    }
}
