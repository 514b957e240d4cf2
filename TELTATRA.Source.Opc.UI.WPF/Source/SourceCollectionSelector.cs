/*
 * Combo-box selector over source collection view models bound to SourceEditCollection; its only
 * addition is setting the localized source label on the selector.
 */
using TELTATRA.PresentationCore.Controls;
using TELTATRA.PresentationCore.Controls.CollectionSelector;
using TELTATRA.PresentationCore.ViewModels;
using TELTATRA.Source.Opc.Business.Sources;
using TELTATRA.Source.Opc.UI.WPF.Resources;

namespace TELTATRA.Source.Opc.UI.WPF.Source
{
    public class SourceCollectionSelector : ComboBoxCollectionSelector<SourceCollectionVm, SourceEditCollection>
    {
        public SourceCollectionSelector()
        {
            SelectorLabel.Content = OpcStringResources.Label_Source;
        }
    }
}
