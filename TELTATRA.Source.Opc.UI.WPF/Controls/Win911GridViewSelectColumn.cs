/*
 * Column for multiple row selection in a RadGridView that gives each cell element it creates a
 * settable Name, taken from CheckBoxName.
 */
using System.Windows;
using Telerik.Windows.Controls.GridView;

namespace TELTATRA.Source.Opc.UI.WPF.Controls
{
    /// <summary>
    /// Specialized column that is used for multiple selection in RadGridView
    /// </summary>
    public class Win911GridViewSelectColumn : Telerik.Windows.Controls.GridViewSelectColumn
    {
        public string CheckBoxName { get; set; } = "CheckBoxName";

        public override FrameworkElement CreateCellElement(GridViewCell cell, object dataItem)
        {
            FrameworkElement cellElement = base.CreateCellElement(cell, dataItem);
            // Every cell in this column gets the same name, which defaults to "CheckBoxName"
            // unless the property is set.
            cellElement.Name = this.CheckBoxName;
            return cellElement;
        }
    }
}
