/*
 * Keeps a watchdog model's label associations and a displayed list of labels in step. Add and
 * remove work on LabelsAssociation, creating a WatchdogToLabelEdit that links the label id to the
 * watchdog id. RebuildLabels reads the label ids from Model.Labels and shows the matching shared
 * labels. OnRefreshed rebuilds and replaces the model's PropertyChanged handler, so later changes
 * to Labels rebuild the list.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using TELTATRA.BusinessCore.Extensions;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.PresentationCore;
using TELTATRA.PresentationCore.Controls.CollectionSelector;
using TELTATRA.PresentationCore.Controls.Labels;
using TELTATRA.Source.Opc.Business.AssociationObjects;
using TELTATRA.Source.Opc.Business.Sources;
using Telerik.Windows.Controls;
 
namespace TELTATRA.Source.Opc.UI.WPF.Source
{
    public class WatchdogEditVM : Win911InstanceViewModelBase<WatchdogEditVM, WatchdogEdit>, ILabelEditControl
    {
        public ObservableCollection<ILabel> Labels { get; } = [];
        /// <summary>
        /// Holds the handler last attached to the model, so the next refresh can detach exactly
        /// that one before attaching a new one.
        /// </summary>
        private System.ComponentModel.PropertyChangedEventHandler _modelChanged;
        /// <summary>
        /// Each read of this property builds a new command.
        /// </summary>
        public ICommand AddLabelCommand => new DelegateCommand(o => { ShowLabelWindow(); });
        public void ShowLabelWindow()
        {
            Helpers.SharedItemsProvider.LabelControl.ShowLabelWindow(this);
        }

        public async void AddLabel(ILabel alarmLabel)
        {
            if (alarmLabel == null || Model?.Labels == null) return;
            // A label that is already associated is ignored, so duplicates are never added.
            var item = Model.LabelsAssociation.FirstOrDefault(o => o.LabelId == alarmLabel.Id);
            if (item != null) return;
            // The new association gets a freshly generated id.
            var newAlarmToLabel = (await WatchdogToLabelEdit.CreateAsync(System.Guid.NewGuid())).ValidResult;
            newAlarmToLabel.LabelId = alarmLabel.Id;
            newAlarmToLabel.WatchdogId = Model.Id;
            Model.LabelsAssociation.Add(newAlarmToLabel);
            Labels.Add(alarmLabel);
        }

        public void RemoveLabel(ILabel alarmLabel)
        {
            if (alarmLabel == null || Model?.Labels == null) return;

            var item = Model.LabelsAssociation.FirstOrDefault(o => o.LabelId == alarmLabel.Id);

            if (item != null)
                Model.LabelsAssociation.Remove(item);

            // Removal from the displayed list uses the collection's equality on the passed object
            // rather than an Id match.
            Labels.Remove(alarmLabel);
        }

        private void RebuildLabels()
        {
            Labels.Clear();
            if (Model?.LabelsAssociation == null || Model.LabelsAssociation.Count == 0) return;

            var ids = new Collection<System.Guid>();
            // Model.Labels yields the ids themselves, so they are added directly.
            foreach (var i in Model.Labels) ids.Add(i);
            if (ids.Count == 0) return;

            // Display order follows SharedItemsProvider.Labels; ids with no shared label are not
            // shown.
            foreach (var l in Helpers.SharedItemsProvider.Labels.Where(l => ids.Contains(l.Id)))
                Labels.Add(l);
        }

        protected override void OnRefreshed()
        {
            // With no model, nothing is rebuilt and no handler is attached.
            if (Model == null) return;

            RebuildLabels();
            base.OnRefreshed();

            // Any change the model reports to Labels rebuilds the displayed list; a refresh with the
            // same model replaces the handler of the one before.
            Model.PropertyChanged -= _modelChanged;
            // The lambda reads Model when it runs, so it always rebuilds from the current model;
            // other property names are ignored.
            Model.PropertyChanged += _modelChanged = (sender, args) => {
                if (args == null) return;
                if (args.PropertyName == nameof(Model.Labels))
                {
                    RebuildLabels();
                }
            };

        }
    }
}
