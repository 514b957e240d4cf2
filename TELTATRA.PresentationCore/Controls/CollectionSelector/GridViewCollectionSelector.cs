using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Data;
using Telerik.Windows.Controls;
using TELTATRA.PresentationCore.ViewModels;
using GridViewColumn = Telerik.Windows.Controls.GridViewColumn;

namespace TELTATRA.PresentationCore.Controls.CollectionSelector
{
    /// <summary>
    /// Lists a collection in a read-only grid with the columns its caller gives.
    /// </summary>
    public class GridViewCollectionSelector<TVm, TColl> : CollectionSelectorBase<TVm, TColl>
        where TVm : Win911CollectionViewModelBase<TVm, TColl>, new()
        where TColl : class
    {
        private readonly RadGridView _gridView = new RadGridView { AutoGenerateColumns = false, IsReadOnly = true };

        /// <summary>
        /// With refreshOnLoaded the collection is fetched each time the selector is shown.
        /// </summary>
        public GridViewCollectionSelector(bool refreshOnLoaded)
        {
            _gridView.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(ViewModel.Collection)));
            _gridView.SelectionChanged += (sender, e) => OnSelectedItemChanged();
            Content = _gridView;
            if (refreshOnLoaded)
            {
                Loaded += async (sender, e) => await RefreshAsync();
            }
        }

        public override object SelectedItem
        {
            get => _gridView.SelectedItem;
            set => _gridView.SelectedItem = value;
        }

        public object GetSelectedItem() => SelectedItem;

        /// <summary>
        /// Shows these columns, and lets the user select one item or several.
        /// </summary>
        public void UpdateGridViewColumnsAndMode(Collection<GridViewColumn> columns, CollectionSelectorMode mode)
        {
            _gridView.Columns.Clear();
            foreach (var column in columns)
            {
                _gridView.Columns.Add(column);
            }

            _gridView.SelectionMode = mode == CollectionSelectorMode.Single ? DataGridSelectionMode.Single : DataGridSelectionMode.Extended;
        }

        /// <summary>
        /// A column showing the property under the header.
        /// </summary>
        public static GridViewColumn NewColumn(PropertyInfo property, string header) =>
            new GridViewDataColumn { DataMemberBinding = new Binding(property.Name), Header = header };

        /// <summary>
        /// The property of T that the registered business property names.
        /// </summary>
        public static PropertyInfo GetPropertyInfo<T>(Csla.Core.IPropertyInfo propertyInfo) => typeof(T).GetProperty(propertyInfo.Name);
    }
}
