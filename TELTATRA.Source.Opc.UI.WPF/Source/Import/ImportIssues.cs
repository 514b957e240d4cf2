/*
 * Pairs a line number, kept as text, with a description of one problem found during import.
 */
namespace TELTATRA.Source.Opc.UI.WPF.Source.Import
{
    public class ImportIssues
    {
        public string LineNumber { get; set; }
        public string Description { get; set; }

        public ImportIssues(string lineNumber, string description)
        {
            LineNumber = lineNumber;
            Description = description;
        }
    }
}
