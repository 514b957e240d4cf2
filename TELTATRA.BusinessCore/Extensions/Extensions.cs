using System;
using System.Threading.Tasks;
using TELTATRA.BusinessCore.Helpers;

namespace TELTATRA.BusinessCore.Extensions
{
    /// <summary>
    /// Starts work off the caller's thread; a failure in the background is logged.
    /// </summary>
    public static class Run
    {
        public static Task Background(Func<Task> work)
        {
            return Task.Run(async () =>
            {
                try
                {
                    await work();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, message: "Background work failed.");
                }
            });
        }

        public static Task Background(Action work) => Background(() =>
        {
            work();
            return Task.CompletedTask;
        });

        public static Task<T> Execute<T>(bool runInBackground, Func<T> work)
        {
            return runInBackground ? Task.Run(work) : Task.FromResult(work());
        }
    }

    public static class TaskExtensions
    {
        /// <summary>
        /// Waits for the task and returns its result; the task's own exception is thrown.
        /// </summary>
        public static T RunSync<T>(this Task<T> task) => Task.Run(() => task).GetAwaiter().GetResult();
    }

    public static class GuidExtensions
    {
        public static bool IsEmpty(this Guid id) => id == Guid.Empty;
    }
}
