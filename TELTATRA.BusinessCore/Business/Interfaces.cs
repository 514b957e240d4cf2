using System;
using System.Threading.Tasks;
using Csla.Rules;
using TELTATRA.BusinessCore.MessageData;

namespace TELTATRA.BusinessCore.Interfaces
{
    /// <summary>
    /// A stored business object.
    /// </summary>
    public interface IWin911BusinessBase
    {
        Guid Id { get; }

        bool IsDeleted { get; }

        /// <summary>
        /// The object as it is stored now.
        /// </summary>
        Task<GenericResult<object>> FetchNewInstance();
    }

    /// <summary>
    /// A business object whose broken rules can be gathered before it is saved.
    /// </summary>
    public interface IGetAllBrokenRules
    {
        Task WaitUntilNotBusy();

        bool IsValid { get; }

        BrokenRulesCollection RebuildAllBrokenRules();
    }
}
