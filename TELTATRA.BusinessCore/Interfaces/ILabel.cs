using System;

namespace TELTATRA.BusinessCore.Interfaces
{
    /// <summary>
    /// A label that alarms, items and watchdogs are tagged with.
    /// </summary>
    public interface ILabel
    {
        Guid Id { get; }

        string Name { get; }
    }
}
