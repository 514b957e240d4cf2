/*
 * Keeps a health alarm model's label associations and a displayed list of labels in step. Adding
 * creates a HealthAlarmToLabelEdit that links the label id to the model id. Removing drops the
 * matching association and displayed entry. RebuildLabels refills the displayed list from the
 * shared labels whose ids appear in the model's associations. OnRefreshed rebuilds once and then
 * hooks the model's PropertyChanged, so later changes to Labels rebuild again.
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
    public class HealthAlarmEditVM : Win911InstanceViewModelBase<HealthAlarmEditVM, HealthAlarmEdit>, ILabelEditControl
    {
        /// <summary>
        /// Entries come from SharedItemsProvider.Labels, not from the model, so an associated id
        /// missing from the shared list is not shown.
        /// </summary>
        public ObservableCollection<ILabel> Labels { get; } = [];
        /// <summary>
        /// Each read of this property builds a new command.
        /// </summary>
        public ICommand AddLabelCommand => new DelegateCommand(o => { ShowLabelWindow(); });
        public void ShowLabelWindow()
        {
            Helpers.SharedItemsProvider.LabelControl.ShowLabelWindow(this);
        }

        /// <summary>
        /// Callers cannot await this method. The label appears in both lists only after CreateAsync
        /// completes.
        /// </summary>
        public async void AddLabel(ILabel label)
        {
            if (label == null || Model?.Labels == null) return;

            // A label that is already associated is ignored, so duplicates are never added.
            var item = Model.Labels?.FirstOrDefault(o => o.LabelId == label.Id);
            if (item != null) return;
            var createResult = await HealthAlarmToLabelEdit.CreateAsync();
            // If creation fails, neither list changes.
            if(!createResult.Succeeded)
            {
                return;
            }

            var newAlarmToLabel = createResult.Result;
            newAlarmToLabel.LabelId = label.Id;
            newAlarmToLabel.HealthAlarmId = Model.Id;

            Model.Labels?.Add(newAlarmToLabel);
            Labels.Add(label);
        }

        public void RemoveLabel(ILabel label)
        {
            if (label == null || Model?.Labels == null) return;

            // The displayed entry is matched by Id, not by reference, so a different instance of
            // the same label still removes it.
            var item = Model.Labels?.FirstOrDefault(o => o.LabelId == label.Id);

            if (item != null)
                Model.Labels.Remove(item);

            var displayedLabel = Labels.FirstOrDefault(o => o.Id.Equals(label.Id)); 
            Labels.Remove(displayedLabel);
        }

        private void RebuildLabels()
        {
            // Cleared first, so a model with no associations leaves the list empty.
            Labels.Clear();
            if (Model?.Labels == null || Model.Labels.Count == 0) return;

            var ids = new Collection<System.Guid>();
            foreach (var i in Model.Labels) ids.Add(i.LabelId);
            if (ids.Count == 0) return;

            // Display order follows the shared list, not the association order: with associations
            // [B, A] and shared labels [A, B, C], the result is [A, B].
            foreach (var l in Helpers.SharedItemsProvider.Labels.Where(l => ids.Contains(l.Id)))
                Labels.Add(l);
        }

        protected override void OnRefreshed()
        {
            // With no model, nothing is rebuilt, the base handler is not called and no
            // subscription is made.
            if (Model == null) return;

            RebuildLabels();
            base.OnRefreshed();

            // From now on, any model change to Labels rebuilds the displayed list; a refresh with the
            // same model subscribes once.
            Model.PropertyChanged -= OnModelPropertyChanged;
            Model.PropertyChanged += OnModelPropertyChanged;
        }

        /// <summary>
        /// Only Labels changes matter here; every other property name is ignored.
        /// </summary>
        private void OnModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e == null) return;
            if (e.PropertyName == nameof(Model.Labels))
            {
                RebuildLabels();
            }
        }

    }
}
