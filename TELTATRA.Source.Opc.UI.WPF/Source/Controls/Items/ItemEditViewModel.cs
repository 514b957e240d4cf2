using System.Linq;
using System.Threading.Tasks;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.PresentationCore;
using TELTATRA.Source.Opc.Business.Items;

namespace TELTATRA.Source.Opc.UI.WPF.Source.Controls.Items
{
    /// <summary>
    /// One row of the item grid: the item, and the text of its alarm details that the grid's
    /// search covers once they are loaded.
    /// </summary>
    public class ItemEditViewModel : Win911InstanceViewModelBase<ItemEditViewModel, ItemEdit>
    {
        private string _alarmDetailsText = string.Empty;

        /// <summary>
        /// The descriptions, limits and ack-sync item ids of the loaded alarm details.
        /// </summary>
        public string AlarmDetailsText
        {
            get => _alarmDetailsText;
            private set => SetProperty(ref _alarmDetailsText, value);
        }

        /// <summary>
        /// Loads the item's alarm details, then makes them searchable.
        /// </summary>
        public async Task<GenericResult> LoadAlarmDetails()
        {
            var result = await Model.LoadAlarmDetails();
            RebuildSearchableProperties();
            return result;
        }

        /// <summary>
        /// The loaded alarm details, which the row's details show.
        /// </summary>
        public AlarmDetailsEditCollection AlarmDetails => Model?.AlarmDetails;

        public void RebuildSearchableProperties()
        {
            OnPropertyChanged(nameof(AlarmDetails));
            AlarmDetailsText = Model?.AlarmDetails == null
                ? string.Empty
                : string.Join(" ", Model.AlarmDetails.SelectMany(d => new[]
                    { d.ActiveDescription, d.InactiveDescription, d.AlarmConditionValue, d.AckSyncReadItemId, d.AckSyncWriteItemId, d.ValueSubstitutionItemId })
                    .Where(text => !string.IsNullOrEmpty(text)));
        }

        protected override void OnRefreshed() => RebuildSearchableProperties();

        /// <summary>
        /// The item, for the grid to remove from its source.
        /// </summary>
        public ItemEdit CleanModel() => Model;
    }
}
