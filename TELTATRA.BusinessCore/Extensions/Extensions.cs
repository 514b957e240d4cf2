using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TELTATRA.BusinessCore.Helpers;
using TELTATRA.BusinessCore.MessageData;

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

        /// <summary>
        /// The screens' UI thread, set by the screen framework when a workspace is created on it.
        /// </summary>
        public static SynchronizationContext UIContext { get; set; }

        /// <summary>
        /// Runs the work on the UI thread (on the caller's thread when there is none) and completes
        /// when it has run.
        /// </summary>
        public static Task OnUI(Action work)
        {
            var context = UIContext;
            if (context == null || context == SynchronizationContext.Current)
            {
                work();
                return Task.CompletedTask;
            }

            var done = new TaskCompletionSource<bool>();
            context.Post(_ =>
            {
                try
                {
                    work();
                    done.SetResult(true);
                }
                catch (Exception ex)
                {
                    done.SetException(ex);
                }
            }, null);
            return done.Task;
        }
    }

    public static class GenericResultExtensions
    {
        /// <summary>
        /// One result for several: succeeded when all did, with the errors of those that failed.
        /// </summary>
        public static GenericResult AppendFailed(this GenericResult[] results) =>
            new GenericResult(results.All(r => r.Succeeded))
            {
                Error = string.Join(Environment.NewLine, results.Where(r => !r.Succeeded).Select(r => r.Error))
            };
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
