using System;
using System.Threading.Tasks;
using TELTATRA.BusinessCore.MessageData;

namespace TELTATRA.BusinessCore.Interfaces
{
    /// <summary>
    /// Calls a contract on the endpoints that discovery knows for a module.
    /// </summary>
    public interface IInvoker<TContract, TClient>
    {
        /// <summary>
        /// Calls every endpoint; the result fails when there is none or when any call fails.
        /// </summary>
        Task<GenericResult> TryInvokeAllAsync(Func<TContract, Task> call);

        /// <summary>
        /// Calls the endpoints one after another until one call succeeds.
        /// </summary>
        Task<GenericResult> TryInvokePreferredAsync(Func<TContract, Task> call);
    }
}
