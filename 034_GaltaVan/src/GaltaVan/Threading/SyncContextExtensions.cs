using System;
using System.Threading.Tasks;

namespace GaltaVan.Threading
{
    /// <summary>
    /// Runs work on a synchronization context and hands its outcome back as a task: the result,
    /// or the exception that the work threw.
    /// </summary>
    public static class SyncContextExtensions
    {
        /// <summary>
        /// Runs func on the context, waiting for it, and returns its result.
        /// </summary>
        public static T Invoke<T>(this ISyncContextEx context, Func<T> func)
        {
            T result = default(T);
            context.Invoke(() => result = func());
            return result;
        }

        public static Task<T> InvokeAsync<T>(this ISyncContextEx context, Func<T> func)
        {
            var completion = new TaskCompletionSource<T>();
            context.BeginInvokeIfRequired(() =>
            {
                try
                {
                    completion.SetResult(func());
                }
                catch (Exception e)
                {
                    completion.SetException(e);
                }
            });
            return completion.Task;
        }

        /// <summary>
        /// The task ends when the task that func starts on the context has ended.
        /// </summary>
        public static Task<T> InvokeAsync<T>(this ISyncContextEx context, Func<Task<T>> func)
        {
            var completion = new TaskCompletionSource<T>();
            context.BeginInvokeIfRequired(async () =>
            {
                try
                {
                    completion.SetResult(await func());
                }
                catch (Exception e)
                {
                    completion.SetException(e);
                }
            });
            return completion.Task;
        }

        public static Task InvokeAsync(this ISyncContextEx context, Func<Task> func)
        {
            return context.InvokeAsync<bool>(async () =>
            {
                await func();
                return true;
            });
        }
    }
}
