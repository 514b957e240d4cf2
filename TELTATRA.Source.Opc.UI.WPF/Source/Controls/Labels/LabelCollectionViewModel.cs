/*
 * Collection view model for LabelViewCollection that takes all its behaviour from
 * Win911CollectionViewModelBase unchanged.
 */
using TELTATRA.PresentationCore.ViewModels;
using TELTATRA.Source.Opc.Business.Label;

namespace TELTATRA.Source.Opc.UI.WPF.Source.Controls.Labels
{
    public class LabelCollectionViewModel : Win911CollectionViewModelBase<LabelCollectionViewModel, LabelViewCollection>
    {
    }
}
