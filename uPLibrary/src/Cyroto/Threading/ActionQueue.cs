/*
 * Runs queued Action delegates in FIFO order on one dedicated worker thread. Run enqueues under a
 * lock on the queue and signals an AutoResetEvent, and the worker dequeues and invokes actions
 * until the queue is empty, then waits on that event. Start must be called before anything runs,
 * and Stop ends the worker.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Cyroto.Threading
{
    public class ActionQueue
    {
        bool KeepRunning;

        Thread thread;

        Queue<Action> Actions;

        /// <summary>
        /// Auto-reset: a Set made while the worker is busy stays signalled, so its next wait
        /// returns at once and the queue is checked again.
        /// </summary>
        AutoResetEvent runEvent;

        public ActionQueue ()
        {
            KeepRunning = true;
            runEvent = new AutoResetEvent (false);
            thread = new Thread (new ThreadStart (Loop));
            Actions = new Queue<Action> ();
        }

        public void Start ()
        {
            thread.Start ();
        }

        void Loop ()
        {
            var cont = true;
            while (cont) {
                if (HasActions) {
                    cont = true;
                    Action run;
                    lock (Actions) {
                        run = Actions.Dequeue ();
                    }
                    // Invoked outside the lock, so Run is not blocked while an action executes.
                    run ();
                } else {
                    if (KeepRunning)
                        runEvent.WaitOne ();
                    else
                        cont = false;
                }
            }
        }

        bool HasActions {
            get {
                lock (Actions) {
                    return Actions.Count > 0;
                }
            }
        }

        public void Run (Action a)
        {
            lock (Actions) {
                Actions.Enqueue (a);
                runEvent.Set ();
            }
        }

        /// <summary>
        /// Actions queued before the call still run: the worker reads KeepRunning only when the
        /// queue is empty, so it drains the queue first. Join blocks
        /// until that happens.
        /// </summary>
        public void Stop ()
        {
            // Nothing to stop if Start was never called or the worker has already ended.
            if (thread == null || !thread.IsAlive)
                return;
            lock (runEvent) {
                KeepRunning = false;
                runEvent.Set ();
            }
            thread.Join ();
        }

    }
}
