/*
 * Alarm kinds an import works with: Boolean, Reporting, Level, ValueMatch and Watchdog.
 */
namespace TELTATRA.Source.Opc.UI.WPF.Source.Import;

public enum ImportAlarmType
{
    Boolean,
    Reporting,
    Level,
    ValueMatch,
    Watchdog
}
