/*
 * Row-details toggle column for RadGridView that names every cell element it creates after
 * GridViewToggleButtonName, which defaults to "GridViewToggleButtonName".
 */
using System.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace TELTATRA.Source.Opc.UI.WPF.Controls;

public class Win911GridViewToggleRowDetailsColumn : GridViewToggleRowDetailsColumn
{
    public string GridViewToggleButtonName { get; set; } = "GridViewToggleButtonName";

    public override FrameworkElement CreateCellElement(GridViewCell cell, object dataItem)
    {
        var cellElement = base.CreateCellElement(cell, dataItem);
        cellElement.Name = GridViewToggleButtonName;
        return cellElement;
    }
}
