using System;

namespace TELTATRA.BusinessCore.Interfaces
{
    /// <summary>
    /// A label that alarms are given, by its id and name.
    /// </summary>
    public interface ILabel
    {
        Guid Id { get; }

        string Name { get; }
    }
}
