using System;
using System.Threading.Tasks;

namespace ObsaDex.CloudServices.Sdk.Common
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Runs the continuation on the source task's result. A faulted source faults the returned task with
        /// its original inner exceptions, a cancelled one cancels it, and an exception thrown by the
        /// continuation faults it.
        /// </summary>
        public static Task<TResult> ContinueAndPropagateExceptions<T, TResult>(this Task<T> task, Func<T, TResult> continuation)
        {
            var completion = new TaskCompletionSource<TResult>();
            task.ContinueWith(source =>
            {
                if (source.IsFaulted)
                    completion.TrySetException(source.Exception.InnerExceptions);
                else if (source.IsCanceled)
                    completion.TrySetCanceled();
                else
                {
                    try
                    {
                        completion.TrySetResult(continuation(source.Result));
                    }
                    catch (Exception e)
                    {
                        completion.TrySetException(e);
                    }
                }
            }, TaskContinuationOptions.ExecuteSynchronously);
            return completion.Task;
        }
    }
}
