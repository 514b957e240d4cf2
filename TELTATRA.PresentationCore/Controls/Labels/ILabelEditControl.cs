using System.Collections.ObjectModel;
using System.Windows.Input;
using TELTATRA.BusinessCore.Interfaces;

namespace TELTATRA.PresentationCore.Controls.Labels
{
    /// <summary>
    /// A view model whose object carries labels, which the user adds from a label window and
    /// removes.
    /// </summary>
    public interface ILabelEditControl
    {
        ObservableCollection<ILabel> Labels { get; }

        ICommand AddLabelCommand { get; }

        void ShowLabelWindow();

        void AddLabel(ILabel label);

        void RemoveLabel(ILabel label);
    }
}
