// Stands in for Telerik's Spreadsheet model (Telerik.Windows.Documents.Spreadsheet.Model): a workbook and its
// worksheets.
using System.Collections;
using System.Collections.Generic;

namespace Telerik.Windows.Documents.Spreadsheet.Model
{
    public class Workbook
    {
        public WorksheetCollection Worksheets { get; } = new WorksheetCollection();
    }

    public class WorksheetCollection : IEnumerable<Worksheet>
    {
        private readonly List<Worksheet> _worksheets = new List<Worksheet>();

        /// <summary>
        /// Adds an empty worksheet named SheetN, N being its position.
        /// </summary>
        public Worksheet Add()
        {
            var worksheet = new Worksheet { Name = "Sheet" + (_worksheets.Count + 1) };
            _worksheets.Add(worksheet);
            return worksheet;
        }

        public IEnumerator<Worksheet> GetEnumerator()
        {
            return _worksheets.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
