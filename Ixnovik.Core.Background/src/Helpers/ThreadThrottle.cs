using System;
using System.Threading;
using System.Threading.Tasks;
using Cirrious.CrossCore;

namespace Ixnovik.Core.Background.Helpers
{
	/// <summary>
	/// Thread throttle. This class is used to avoid sending more than 
	/// `X` number of requests at the same time.
	/// 
	/// This class starts a task and has a variable `CurrentThreadCount` to count the number
	/// of currently active tasks. Everytime the `Run' function is called it will check if 
	/// `CurrentThreadCount' is equal to `MaxThreads', if it is, the call will
	/// be blocked (because we have too many treads already running) until a previous task
	/// finishes.
	/// 
	/// NOTE: After done with the Run/WaitAll calls, remember to call the Dispose method.
	/// </summary>
	public class ThreadThrottle : IDisposable
	{
		private int CurrentThreadCount;
        /// <summary>
        /// By default at most 7 actions run at the same time.
        /// </summary>
        private int MaxThreads = 7;
        private readonly ManualResetEvent workAroundEvt = new ManualResetEvent(false);
        private readonly Object runLock = new Object();

        public ThreadThrottle()
        {}

        public ThreadThrottle(int maxThreads)
        {
            MaxThreads = maxThreads;
        }

        public void Run(Action a)
        {
            // Wait for a thread to free up
            lock (runLock)
            {
                while (CurrentThreadCount == MaxThreads)
                    Sleep(100);

                // The slot is taken before the lock is released, so no other caller sees it free.
                Interlocked.Increment(ref CurrentThreadCount);
            }

            new Task(() =>
            {
                try
                {
                    a();
                }
                catch (Exception e)
                {
                    Mvx.Error("ThreadThrottle.Run - the given action has thrown an exception: " + e.ToString());
                }
                finally
                {
                    // The slot is freed even when the action throws. Exceptions are only logged.
                    Interlocked.Decrement(ref CurrentThreadCount);
                }
            }).Start();
        }

		/// <summary>
		/// Polls every 100 ms until no action is running, including any started while it waits.
		/// </summary>
		public void WaitAll()
		{
			while (CurrentThreadCount > 0)
				Sleep (100);
		}

		/// <summary>
		/// Waits on an event that is never set, which gives a simple timed sleep.
		/// </summary>
		private void Sleep(int milliseconds)
		{
			workAroundEvt.WaitOne (milliseconds);
		}

		public void Dispose()
		{
			workAroundEvt.Dispose ();
		}
	}

}
