using Cirrious.MvvmCross.Commands;
using Cirrious.MvvmCross.Plugins.Location;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;
using System.Threading.Tasks;
using System.Threading;
using System;
using Cirrious.CrossCore;

namespace Ixnovik.Core
{
    /// <summary>
    /// Provides a way to execute an action only once, within a defined
    /// interval (DebounceWait). Whenever a consecutive Set() operation
    /// occur on interval, they are delayed to the end of the interval.
    /// </summary>
    class SearchDebounce
    {
        /// <summary>
        /// Debounce state is per instance, so each SearchDebounce instance has its own timer and
        /// pending run.
        /// </summary>
        static readonly TimeSpan DebounceWait = TimeSpan.FromSeconds(1.3);
        AutoResetEvent debounceEvent = new AutoResetEvent(false);
        ManualResetEvent filteringEvent = new ManualResetEvent(false);
        object debounceLock = new object();
        Task debounceTask;

        internal SearchDebounce(Action callback) {
            Callback = callback;
        }

        internal SearchDebounce() {}

        /// <summary>
        /// The callback that must be executed once.
        /// </summary>
        public Action Callback { get; set; }

        /// <summary>
        /// Allows a callback to be run. If the callback is being executed, the execution
        /// is delayed to next DebounceWait interval.
        /// </summary>
        public void Set()
        {
            lock(debounceLock)
            {
                // A new run starts when none has existed yet or when the previous run has passed
                // its wait, as shown by filteringEvent being set.
                if (debounceTask == null || filteringEvent.WaitOne(0))
                {
                    filteringEvent.Reset();
                    debounceTask = new Task(Run);
                    debounceTask.Start();
                }
                else
                {
                    // While a run is still waiting, this restarts its 1.3 s quiet period instead
                    // of queuing another run.
                    debounceEvent.Set();    
                }
            }
        }

        /// <summary>
        /// Waits for at least one DebounceWait interval with no Set() call before
        /// executing the Callback.
        /// </summary>
        private void Run()
        {
            try
            {
                // The loop keeps going while Set() calls keep arriving within 1.3 s, and exits
                // after one full quiet interval.
                do
                {
                    
                } while (debounceEvent.WaitOne(DebounceWait));

                // This is set before the callback runs, so a Set() during the callback starts a
                // fresh run rather than extending this one.
                filteringEvent.Set();
            
                Callback.Invoke();
            }
            catch (Exception ex)
            {
                Mvx.Error("FilterDebounce.Run : " + ex.ToString());
                throw ex;
            }
            
        }
    }
}
