namespace TELTATRA.Source.Opc.UI.WPF.Source.Import.CSV
{
    /// <summary>
    /// One line of an item CSV file: the item id (or UA node id) and its friendly name, or the
    /// error that kept the line from being read.
    /// </summary>
    public class CsvParseItem
    {
        public int LineNumber { get; set; }
        public string ItemIdNodeId { get; set; }
        public string FriendlyTagName { get; set; }
        public bool IsError { get; set; }
        public string Error { get; set; }
    }
}
