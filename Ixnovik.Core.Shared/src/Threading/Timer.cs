/*
 * Starts calling the callback on the thread pool after dueTime, then again every period, until the
 * object is cancelled. Dispose only cancels.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Ixnovik.Core.Shared.Threading
{
    public delegate void TimerCallback(object state);

    public sealed class Timer : CancellationTokenSource, IDisposable
    {
        public Timer(TimerCallback callback, object state, TimeSpan dueTime, TimeSpan period)
        {
            // Cancelling before dueTime cancels the delay, and NotOnCanceled then skips the loop.
            _ = Task.Delay(dueTime, Token).ContinueWith(async (t, s) => 
            {
                var tuple = (Tuple<TimerCallback, object>)s;

#pragma warning disable CS4014
                while (true)
                {
                    if (IsCancellationRequested)
                        break;

                    // The callback is not awaited, so a callback slower than period can overlap
                    // the next one.
                    Task.Run(() => tuple.Item1(tuple.Item2));

                    await Task.Delay(period);
                }
#pragma warning restore CS4014
                
            }, Tuple.Create(callback, state), CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.NotOnFaulted, TaskScheduler.Default);
        }

        public new void Dispose() => Cancel();
    }

}
