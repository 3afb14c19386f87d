/*
 * Races a task against a delay. If the task wins, the delay is cancelled and awaiting the task
 * returns its result or rethrows its exception. Otherwise a TimeoutException is thrown and the
 * task itself is left running.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ZalriTra.KzdLib.Foundation
{
    public static class TaskExtension
    {
        public static async Task<T> TimeoutAfter<T>(this Task<T> task, TimeSpan timeout)
        {
            using (var timeoutCancellationTokenSource = new CancellationTokenSource())
            {
                var completedTask = await Task.WhenAny(task, Task.Delay(timeout, timeoutCancellationTokenSource.Token));
                if (completedTask == task)
                {
                    timeoutCancellationTokenSource.Cancel();
                    return await task;
                }
                throw new TimeoutException("The operation has timed out.");
            }
        }
    }
}
