using System;
using System.Threading;
using System.Threading.Tasks;
using Cirrious.CrossCore;

namespace Ixnovik.Core.Background.Helpers
{
    /// <summary>
    /// Debouncer is a class that executes the callback method and then waits for a given time (delay).<br />
    /// If the Set method was called again during that time, the cycle is repeated.<br />
    /// <br />
    /// If the Set method is called faster than the delay, the callback method will be called only once per delay.<br />
    /// <br />
    /// After the last Set method call, the callback method is always called at least one more time.<br />
    /// </summary>
    public class Debouncer : IDisposable
    {
        private static readonly TimeSpan MAX_WAIT = TimeSpan.MaxValue;

        private readonly AutoResetEvent startEvent = new AutoResetEvent(false);
        private readonly AutoResetEvent debounceEvent = new AutoResetEvent(false);
        private readonly object taskStatusLock = new object();

        private Action Callback;
        private TimeSpan Delay;
        private bool KeepRunning;
        private bool isTaskRunning;

		public Debouncer(Action callback, TimeSpan delay)
		{
			// MAX_WAIT is only checked against the delay here and plays no part in the timing.
			Init(callback, delay, MAX_WAIT);
		}

        private void Init(Action callback, TimeSpan delay, TimeSpan maxWait)
		{
			if (callback == null)
			    throw new ArgumentException("callback should not be null");

            if (delay.TotalMilliseconds <= 0)
			    throw new ArgumentException("delay should be greater than 0 milliseconds");

            if (maxWait < delay)
			    throw new ArgumentException("maxWait should be equals to or greater than delay");

			Callback = callback;
			Delay = delay;

			KeepRunning = true;
		}

		public void Set()
		{
            // The lock keeps the start flag and the task state consistent with the check at the
            // end of each cycle in Debounce, so no Set call is lost.
            lock (taskStatusLock)
            {
                if (!KeepRunning)
                    throw new ObjectDisposedException("Dispose method was called.");

                // The event is raised before the task starts. A loop that is already running sees
                // it after its wait and runs one more cycle.
                startEvent.Set();
                StartTask();
            }
		}

        /// <summary>
        /// Must be called under taskStatusLock. Only one debounce task may run at a time.
        /// </summary>
        private void StartTask()
        {
            if (!isTaskRunning)
            {
                isTaskRunning = true;
                Task.Factory.StartNew(Debounce);
            }
        }

        private void Debounce()
        {
            while (KeepRunning)
            {
                // Any Set that happens before this reset is covered by the callback call that
                // follows.
                startEvent.Reset();

                SafeRunCallback();

                // Nothing sets debounceEvent except Dispose, so this waits the full Delay unless
                // the debouncer is disposed.
                debounceEvent.WaitOne(Delay);

                lock (taskStatusLock)
                {
                    if (!KeepRunning)
                    {
                        isTaskRunning = false;
                        return;
                    }

                    // If there were no Set calls during the delay, the loop ends. It runs again if
                    // there were.
                    if (!startEvent.WaitOne(0))
                    {
                        isTaskRunning = false; // Force to start the loop next time the method is called, if the thread has already exited 
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Exceptions are logged and swallowed, so a failing callback does not end the loop.
        /// </summary>
        private void SafeRunCallback()
        {
            try
            {
                Callback();
            }
            catch (Exception e)
            {
                Mvx.Error("Debouncer - Unhandled exception - " + e.ToString());
            }
		}

        /// <summary>
        /// This sets the flag outside the lock. Set calls made afterwards throw
        /// ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
            KeepRunning = false;
            startEvent.Set();
            debounceEvent.Set();
        }
		
	}
}
