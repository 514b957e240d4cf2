/*
 * Source kinds for an import: Server, Csv, Excel and Db.
 */
namespace TELTATRA.Source.Opc.UI.WPF.Source.Import
{
    public enum ImportType
    {
        Server,
        Csv,
        Excel,
        Db
    }
}
