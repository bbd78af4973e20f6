using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Cirrious.CrossCore;

namespace Ixnovik.Core
{
    /// <summary>
    /// Starts tasks that run an action repeatedly, with optional delay, interval, duration and
    /// iteration limits.
    /// </summary>
    public static class PeriodicTaskFactory
    {
        /// <summary>
        /// Starts a new Task which will periodically invoke the specified action.
        /// </summary>
        /// <param name="action">The action to execute. It is a parameter so it can be easily changed for unit testing</param>
        /// <param name="intervalInMilliseconds">Interval between executions of the action whether synchronous or not. Default is -1 or only single execution of the action</param>
        /// <param name="delayInMilliseconds">Specifies the time delay before the first execution of the action</param>
        /// <param name="duration">How long to run executing the Task before finishing. Defaults to -1, or forever.</param>
        /// <param name="maxIterations">The maximum number of times to execute the action. Default is -1 or no limit placed on max executions.</param>
        /// <param name="synchronous">Whether or not execute the action synchronously. If true then next execution of action will only occur after the previous one finishes. Default is false.</param>
        /// <param name="cancelToken">CancellationToken from a CancellationTokenSource which can be used to manually cancel the Task, whether it's an infinite Task or a Task with a specified duration.</param>
        /// <param name="periodicTaskCreationOptions">Options used when creating internal subtasks.</param>
        /// <returns>A new Task</returns>
        public static Task Start(Action action,
                                int intervalInMilliseconds = Timeout.Infinite,
                                int delayInMilliseconds = 0,
                                int duration = Timeout.Infinite,
                                int maxIterations = -1,
                                bool synchronous = false,
                                CancellationToken cancelToken = new CancellationToken(),
                                TaskCreationOptions periodicTaskCreationOptions = TaskCreationOptions.None)
        {
            // Only time spent waiting for a synchronous run or on the interval wait is measured,
            // so the duration limit counts that time.
            Stopwatch stopWatch = new Stopwatch();

            //Wrapper action to be executed which performs a few operations.
            Action wrapperAction = () =>
            {
                CheckIfCancelled(cancelToken);
                //Execute the actual action.  Notice this is the only code that is executed synchronously/asynchronously because it is the only code in the main Task.  All the rest is done in subtasks.
                action();
            };

            //This is the main Task which will loop and schedule subtasks.  This should be a LongRunning Task because it will run for the duration of this method, and will schedule more Tasks which should be attached as children of this Task.
            Action mainPeriodicTaskAction = () =>
            {
                MainPeriodicTaskAction(intervalInMilliseconds, delayInMilliseconds, duration, maxIterations, cancelToken, stopWatch, synchronous, wrapperAction, periodicTaskCreationOptions);
            };

            //Start and return the "main" Task, specifying that it's a long running task because it will run for as long as needed.  Since it is the main Task it will also schedule subtasks when needed which should be attached to it so they are all kept track of.  This is acheived by StartNew because it starts a new task based on the period, only if needed.  It doesn't schedule a bunch of tasks all at once.
            return Task.Factory.StartNew(mainPeriodicTaskAction, cancelToken, TaskCreationOptions.LongRunning, TaskScheduler.Current);
        }

        /// <summary>
        /// Runs synchronously within the main task, so the returned Task tracks the whole loop,
        /// including the initial delay.
        /// </summary>
        private static void MainPeriodicTaskAction(int intervalInMilliseconds,
                                int delayInMilliseconds,
                                int duration,
                                int maxIterations,
                                CancellationToken cancelToken,
                                Stopwatch stopWatch,
                                bool synchronous,
                                Action wrapperAction,
                                TaskCreationOptions periodicTaskCreationOptions)
        {
            //Specifies how the TaskScheduler should schedule subtasks.
            TaskCreationOptions subTaskCreationOptions = TaskCreationOptions.AttachedToParent | periodicTaskCreationOptions;

            CheckIfCancelled(cancelToken);

            //If there was a specified delay before starting, then wait that amount of time before proceeding onto the loop.
            if (delayInMilliseconds > 0)
            {
                Task.Delay(delayInMilliseconds).Wait();
            }

            //This is an optimization to skip execution if it was specified to execute 0 times.  This essentially generates a no-op or empty Task.
            if (maxIterations == 0) return;

            int iterations = 0;

            using (ManualResetEventSlim periodResetEvent = new ManualResetEventSlim(false))
            {

                //This is the main loop.
                do
                {

                    CheckIfCancelled(cancelToken);

                    //Kick off the "main" Task to do actual work.  Start this within a sub-Task so the Task never actually accesses a Task object outside of its body (i.e. "Task.Current").  This is a bit more concise and robust than passing the main Task into the Action.
                    Task subTask = Task.Factory.StartNew(wrapperAction, cancelToken, subTaskCreationOptions, TaskScheduler.Current);

                    //If running synchronously, wait for this task to complete before continuing.
                    if (synchronous)
                    {
                        stopWatch.Start();

                        //Wait on the created Task here insead of in the Task body, which causes deadlocking
                        try
                        {
                            // Errors and cancellation from the action are swallowed, so one
                            // failing run does not stop the loop.
                            subTask.Wait(cancelToken);
                        }
                        catch { }
                        stopWatch.Stop();
                    }

                    //If running async and the interval was set to -1, then we don't want to loop through again -- only loop if running synchronously -- so exit the loop since we have a single async task which has been started.
                    if (intervalInMilliseconds == Timeout.Infinite) break;

                    //Check to see if we have no max iterations set.  If so then we skip the condition post/pre incrementation. Otherwise, we check to see if the post incremented iteration count has reached the max condition yet, and break if so.
                    else
                    {
                        iterations++;
                        // Counting after each run means maxIterations 3 stops after the third run,
                        // without a trailing wait.
                        if (maxIterations > 0 && iterations >= maxIterations) break;
                    }

                    //Wait for the specified interval before executing the next task.
                    try
                    {
                        stopWatch.Start();
                        // The event is never set, so this wait only ends by timeout or by
                        // cancellation, which throws and exits below.
                        periodResetEvent.Wait(intervalInMilliseconds, cancelToken);
                        stopWatch.Stop();
                    }
                    catch (Exception e)
                    {
                        //Task was cancelled or an exception occurred, so exit.
                        Mvx.Trace(e.Message);
                        stopWatch.Stop();
                        periodResetEvent.Dispose();
                        return;
                    }

                    //Reset the timer so it can be used again
                    periodResetEvent.Reset();

                    CheckIfCancelled(cancelToken);

                    //If a duration was specified then check our stopwatch to see if we've expired the alloted duration and exit accordingly if so.
                } while (duration <= 0 || stopWatch.ElapsedMilliseconds < duration); //End main loop

            } //End using
        }

        /// <summary>
        /// This is empty, so these checks do nothing; cancellation takes effect only through the
        /// token passed to StartNew and the waits.
        /// </summary>
        private static void CheckIfCancelled(CancellationToken cancellationToken)
        {
        }
    }
}
