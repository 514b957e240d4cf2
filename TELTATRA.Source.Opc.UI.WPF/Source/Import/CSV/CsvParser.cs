using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;

namespace TELTATRA.Source.Opc.UI.WPF.Source.Import.CSV
{
    /// <summary>
    /// Reads an item CSV file: one item a line, "item id[,friendly name]", fields optionally in
    /// double quotes (a doubled quote inside is a quote). A missing name is the item id; blank
    /// lines are skipped.
    /// </summary>
    public static class CsvParser
    {
        public class CsvParseResult
        {
            public bool IsParseSuccessful { get; set; }
            public ObservableCollection<CsvParseItem> Items { get; } = new ObservableCollection<CsvParseItem>();
            public string ParseError { get; set; }
        }

        /// <summary>
        /// Parses every line; the parse succeeds when at least one item was read and no line is in
        /// error. With hasHeader the first line names the columns and is skipped.
        /// </summary>
        public static CsvParseResult ParseFile(FileInfo file, bool hasHeader)
        {
            var result = new CsvParseResult();
            var lines = File.ReadAllLines(file.FullName);
            for (var index = hasHeader ? 1 : 0; index < lines.Length; index++)
            {
                if (!string.IsNullOrWhiteSpace(lines[index]))
                {
                    result.Items.Add(ParseLine(lines[index], index + 1));
                }
            }

            if (result.Items.Count == 0)
            {
                result.ParseError = $"The file '{file.Name}' holds no items.";
            }

            result.IsParseSuccessful = result.Items.Count > 0 && result.Items.All(item => !item.IsError);
            return result;
        }

        private static CsvParseItem ParseLine(string line, int lineNumber)
        {
            var item = new CsvParseItem { LineNumber = lineNumber };
            var fields = SplitFields(line);
            if (fields == null)
            {
                item.Error = "A quoted field is not closed.";
            }
            else if (fields.Count > 2)
            {
                item.Error = $"Expected an item id and a name, found {fields.Count} fields.";
            }
            else if (string.IsNullOrWhiteSpace(fields[0]))
            {
                item.Error = "The item id is empty.";
            }
            else
            {
                item.ItemIdNodeId = fields[0].Trim();
                item.FriendlyTagName = fields.Count > 1 && !string.IsNullOrWhiteSpace(fields[1]) ? fields[1].Trim() : item.ItemIdNodeId;
            }

            item.IsError = item.Error != null;
            return item;
        }

        /// <summary>
        /// The comma-separated fields of the line, or null when a quote is left open.
        /// </summary>
        private static List<string> SplitFields(string line)
        {
            var fields = new List<string>();
            var field = new StringBuilder();
            var quoted = false;
            for (var i = 0; i < line.Length; i++)
            {
                var c = line[i];
                if (c == '"' && quoted && i + 1 < line.Length && line[i + 1] == '"')
                {
                    field.Append('"');
                    i++;
                }
                else if (c == '"')
                {
                    quoted = !quoted;
                }
                else if (c == ',' && !quoted)
                {
                    fields.Add(field.ToString());
                    field.Clear();
                }
                else
                {
                    field.Append(c);
                }
            }

            fields.Add(field.ToString());
            return quoted ? null : fields;
        }
    }
}
