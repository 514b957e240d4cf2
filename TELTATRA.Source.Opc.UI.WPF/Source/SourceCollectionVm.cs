/*
 * Collection view model for SourceEditCollection. It only overrides the display name, which it
 * takes from the localized OPC UA configuration collection text.
 */
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.PresentationCore.Commands;
using TELTATRA.PresentationCore.ViewModels;
using TELTATRA.PresentationCore.ViewModels.Behaviors;
using TELTATRA.Source.Opc.Business.Sources;
using TELTATRA.Source.Opc.UI.WPF.Resources;

namespace TELTATRA.Source.Opc.UI.WPF.Source
{
    public class SourceCollectionVm : Win911CollectionViewModelBase<SourceCollectionVm, SourceEditCollection>
    {
        public override string DisplayName => OpcStringResources.DisplayName_OpcUaConfigurationCollectionVM;
    }
}
