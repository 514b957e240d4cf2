// Stands in for Telerik's XlsxFormatProvider (Telerik.Windows.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx):
// reads and writes a Spreadsheet model workbook as an xlsx file through ClosedXML.
using System.IO;
using ClosedXML.Excel;
using Telerik.Windows.Documents.Spreadsheet.Model;

namespace Telerik.Windows.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx
{
    public class XlsxFormatProvider
    {
        /// <summary>
        /// Reads the workbook's sheets and their strings, numbers and booleans; any other value is read as its text.
        /// </summary>
        public Workbook Import(Stream input)
        {
            var workbook = new Workbook();
            using (var xlWorkbook = new XLWorkbook(input))
            {
                foreach (IXLWorksheet xlWorksheet in xlWorkbook.Worksheets)
                {
                    Worksheet worksheet = workbook.Worksheets.Add();
                    worksheet.Name = xlWorksheet.Name;
                    foreach (IXLCell xlCell in xlWorksheet.CellsUsed())
                    {
                        CellSelection cell = worksheet.Cells[xlCell.Address.RowNumber - 1, xlCell.Address.ColumnNumber - 1];
                        XLCellValue value = xlCell.Value;
                        if (value.IsNumber)
                        {
                            cell.SetValue(value.GetNumber());
                        }
                        else if (value.IsBoolean)
                        {
                            cell.SetValue(value.GetBoolean());
                        }
                        else
                        {
                            cell.SetValue(value.IsText ? value.GetText() : value.ToString());
                        }
                    }
                }
            }

            return workbook;
        }

        /// <summary>
        /// Writes the workbook's sheets, their cells' values and bold, and fits the columns marked to fit.
        /// </summary>
        public void Export(Workbook workbook, Stream output)
        {
            using (var xlWorkbook = new XLWorkbook())
            {
                foreach (Worksheet worksheet in workbook.Worksheets)
                {
                    IXLWorksheet xlWorksheet = xlWorkbook.Worksheets.Add(worksheet.Name);
                    foreach (var pair in worksheet.CellsByIndex)
                    {
                        IXLCell xlCell = xlWorksheet.Cell(pair.Key.Row + 1, pair.Key.Column + 1);
                        xlCell.Value = pair.Value.Value switch
                        {
                            double number => number,
                            bool boolean => boolean,
                            _ => (string)pair.Value.Value
                        };
                        xlCell.Style.Font.Bold = pair.Value.IsBold;
                    }

                    foreach (var (from, to) in worksheet.AutoFitColumns)
                    {
                        xlWorksheet.Columns(from + 1, to + 1).AdjustToContents();
                    }
                }

                xlWorkbook.SaveAs(output);
            }
        }
    }
}
