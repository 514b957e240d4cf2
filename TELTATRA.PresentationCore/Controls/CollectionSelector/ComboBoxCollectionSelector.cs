/*
 * Builds a selector that shows a label beside a combo box listing the bound Collection, each entry
 * by its Name. Every change of the combo box selection is passed to the base class through
 * OnSelectedItemChanged, and SelectedItem reads and writes the combo box directly, so it keeps no
 * selection state of its own.
 */
using System.Windows.Controls;
using System.Windows.Data;
using TELTATRA.PresentationCore.ViewModels;

namespace TELTATRA.PresentationCore.Controls.CollectionSelector
{
    /// <summary>
    /// Lists a collection in a combo box beside a label, each item by its Name.
    /// </summary>
    public class ComboBoxCollectionSelector<TVm, TColl> : CollectionSelectorBase<TVm, TColl>
        where TVm : Win911CollectionViewModelBase<TVm, TColl>, new()
        where TColl : class
    {
        private readonly Win911ComboBox _comboBox = new Win911ComboBox { DisplayMemberPath = "Name", MinWidth = 200 };

        public ComboBoxCollectionSelector()
        {
            // The binding has no source, so the path Collection resolves against this control's
            // DataContext; the list stays empty until that DataContext exposes a Collection.
            _comboBox.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(ViewModel.Collection)));
            // Fires for user picks and for assignments through SelectedItem alike, so the base
            // class is told of both.
            _comboBox.SelectionChanged += (sender, e) => OnSelectedItemChanged();
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            // The label goes in first, so it sits to the left of the combo box in the horizontal
            // panel.
            panel.Children.Add(SelectorLabel);
            panel.Children.Add(_comboBox);
            Content = panel;
        }

        public Label SelectorLabel { get; } = new Label();

        /// <summary>
        /// Assigning here changes the combo box selection, which raises SelectionChanged and so
        /// reaches OnSelectedItemChanged; assigning the item already selected raises nothing.
        /// </summary>
        public override object SelectedItem
        {
            get => _comboBox.SelectedItem;
            set => _comboBox.SelectedItem = value;
        }
    }
}
