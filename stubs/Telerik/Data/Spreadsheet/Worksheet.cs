// Stands in for Telerik's Spreadsheet model (Telerik.Windows.Documents.Spreadsheet.Model): a worksheet, its cells and
// columns.
using System.Collections.Generic;
using System.Linq;

namespace Telerik.Windows.Documents.Spreadsheet.Model
{
    public class Worksheet
    {
        internal Worksheet()
        {
            Cells = new Cells(this);
            Columns = new Columns(this);
        }

        public string Name { get; set; }

        public Cells Cells { get; }

        public Columns Columns { get; }

        /// <summary>
        /// From the first cell to the last row and column holding a cell; the first cell alone on an empty sheet.
        /// </summary>
        public CellRange UsedCellRange => CellsByIndex.Count == 0
            ? new CellRange(new CellIndex(0, 0), new CellIndex(0, 0))
            : new CellRange(new CellIndex(0, 0), new CellIndex(CellsByIndex.Keys.Max(index => index.Row), CellsByIndex.Keys.Max(index => index.Column)));

        /// <summary>
        /// The cells set so far, by zero-based row and column.
        /// </summary>
        internal Dictionary<(int Row, int Column), CellData> CellsByIndex { get; } = new Dictionary<(int Row, int Column), CellData>();

        /// <summary>
        /// The column ranges (zero-based, inclusive) whose width is fitted to their contents when written.
        /// </summary>
        internal List<(int From, int To)> AutoFitColumns { get; } = new List<(int From, int To)>();
    }

    /// <summary>
    /// A cell's value (a string, double or bool) and format.
    /// </summary>
    internal class CellData
    {
        public object Value { get; set; }

        public bool IsBold { get; set; }
    }

    public class Cells
    {
        private readonly Worksheet _worksheet;

        internal Cells(Worksheet worksheet)
        {
            _worksheet = worksheet;
        }

        public CellSelection this[int rowIndex, int columnIndex] => new CellSelection(_worksheet, rowIndex, columnIndex);
    }

    public class Columns
    {
        private readonly Worksheet _worksheet;

        internal Columns(Worksheet worksheet)
        {
            _worksheet = worksheet;
        }

        public ColumnSelection this[int fromIndex, int toIndex] => new ColumnSelection(_worksheet, fromIndex, toIndex);
    }

    public class ColumnSelection
    {
        private readonly Worksheet _worksheet;
        private readonly int _fromIndex;
        private readonly int _toIndex;

        internal ColumnSelection(Worksheet worksheet, int fromIndex, int toIndex)
        {
            _worksheet = worksheet;
            _fromIndex = fromIndex;
            _toIndex = toIndex;
        }

        /// <summary>
        /// Fits the columns' width to their contents (when the workbook is written).
        /// </summary>
        public void AutoFitWidth()
        {
            _worksheet.AutoFitColumns.Add((_fromIndex, _toIndex));
        }
    }
}
