using System;

namespace TELTATRA.BusinessCore.Enumerations
{
    public enum ModuleGroupType
    {
        System,
        Core,
        Opc
    }

    /// <summary>
    /// Alarm states, combinable; the request strings of the Reporting runtime parse to them.
    /// </summary>
    [Flags]
    public enum AlarmState
    {
        Unk = 0,
        Active = 1,
        Inactive = 2,
        Acknowledged = 4,
        Unacknowledged = 8
    }

    public enum StartupStatus
    {
        RUNNING,
        DEGRADED
    }

    /// <summary>
    /// Where the continuation of a fetch runs.
    /// </summary>
    public enum FetchCallbackOn
    {
        LocalThread,
        THIS_COMMAND_PROPERTIES
    }
}
