// Stands in for Telerik's Spreadsheet model (Telerik.Windows.Documents.Spreadsheet.Model): one cell of a worksheet,
// its value and format.
using System.Globalization;

namespace Telerik.Windows.Documents.Spreadsheet.Model
{
    public class CellSelection
    {
        private readonly Worksheet _worksheet;
        private readonly (int Row, int Column) _index;

        internal CellSelection(Worksheet worksheet, int rowIndex, int columnIndex)
        {
            _worksheet = worksheet;
            _index = (rowIndex, columnIndex);
        }

        public void SetValue(string value)
        {
            Cell.Value = value;
        }

        public void SetValue(double value)
        {
            Cell.Value = value;
        }

        public void SetValue(bool value)
        {
            Cell.Value = value;
        }

        public void SetIsBold(bool value)
        {
            Cell.IsBold = value;
        }

        public RangePropertyValue<ICellValue> GetValue()
        {
            _worksheet.CellsByIndex.TryGetValue(_index, out CellData cell);
            return new RangePropertyValue<ICellValue>(new CellValue(cell?.Value));
        }

        private CellData Cell
        {
            get
            {
                if (!_worksheet.CellsByIndex.TryGetValue(_index, out CellData cell))
                {
                    cell = _worksheet.CellsByIndex[_index] = new CellData();
                }

                return cell;
            }
        }
    }

    /// <summary>
    /// The value a cell holds.
    /// </summary>
    public interface ICellValue
    {
        /// <summary>
        /// The value as text: a string as it is, a number in the invariant culture, TRUE or FALSE, empty for no value.
        /// </summary>
        string RawValue { get; }
    }

    internal class CellValue : ICellValue
    {
        private readonly object _value;

        public CellValue(object value)
        {
            _value = value;
        }

        public string RawValue => _value switch
        {
            bool value => value ? "TRUE" : "FALSE",
            double value => value.ToString(CultureInfo.InvariantCulture),
            _ => (string)_value ?? string.Empty
        };
    }

    /// <summary>
    /// A property's value read from a range of cells.
    /// </summary>
    public class RangePropertyValue<T>
    {
        internal RangePropertyValue(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }

    /// <summary>
    /// A rectangle of cells, from its top-left to its bottom-right cell.
    /// </summary>
    public class CellRange
    {
        public CellRange(CellIndex fromIndex, CellIndex toIndex)
        {
            FromIndex = fromIndex;
            ToIndex = toIndex;
        }

        public CellIndex FromIndex { get; }

        public CellIndex ToIndex { get; }

        public int ColumnCount => ToIndex.ColumnIndex - FromIndex.ColumnIndex + 1;

        /// <summary>
        /// The range's last row.
        /// </summary>
        public CellRange GetLastRow()
        {
            return new CellRange(new CellIndex(ToIndex.RowIndex, FromIndex.ColumnIndex), ToIndex);
        }
    }

    /// <summary>
    /// A cell's zero-based row and column.
    /// </summary>
    public class CellIndex
    {
        public CellIndex(int rowIndex, int columnIndex)
        {
            RowIndex = rowIndex;
            ColumnIndex = columnIndex;
        }

        public int RowIndex { get; }

        public int ColumnIndex { get; }
    }
}
