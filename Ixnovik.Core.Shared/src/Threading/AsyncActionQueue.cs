/*
 * Runs queued actions one at a time, in the order they were added, on a background task. The task
 * is started only when needed and ends once the queue is empty. A flag guarded by its own lock
 * keeps two runners from being active at once. A failing action is logged and reported, and the
 * actions after it still run.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cirrious.CrossCore;
using Microsoft.AppCenter.Crashes;

namespace Ixnovik.Core.Shared.Threading
{
    public class AsyncActionQueue
    {
        Queue<Action> queue = new Queue<Action>();
        bool taskIsRunning;

        object taskRunStateLock = new object();

        public AsyncActionQueue()
        {
        }

        public void Enqueue(Action a)
        {
            lock (queue)
            {
                queue.Enqueue(a);
            }

            StartTask();
        }

        void StartTask()
        {
            // Checking and setting the flag under one lock means a burst of Enqueue calls starts
            // only one runner.
            lock (taskRunStateLock)
            {
                if (!taskIsRunning)
                {
                    taskIsRunning = true;
                    Task.Factory.StartNew(RunActions);
                }
            }
        }

        void RunActions()
        {
            while (true)
            {
                // The empty check and the clearing of the flag share StartTask's lock, so an item
                // added while the runner exits is either seen here or makes StartTask start a new
                // runner.
                lock (taskRunStateLock)
                {
                    if (!HasItems)
                    {
                        taskIsRunning = false;
                        break;
                    }
                }

                var action = Dequeue();
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Mvx.Error("AsyncActionQueue - Unhandled exception - " + ex.ToString());

                    Crashes.TrackError(ex);
                }
            }
        }

        bool HasItems 
        {
            get
            {
                lock (queue)
                {
                    return queue.Count > 0;
                }
            }
        }

        Action Dequeue()
        {
            lock (queue)
            {
                return queue.Dequeue();
            }
        }
    }
}
