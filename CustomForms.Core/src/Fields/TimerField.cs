/*
 * Elapsed-time field whose value is a JObject holding the start time, the elapsed span and a
 * stopped flag. The constructor either starts a new timer now or restores one from the stored
 * value. It then writes the value back and sets Label from LabelFormat. Unless the timer is
 * stopped or Interval is not positive, it also starts a loop that adds Interval milliseconds per
 * tick. Ticking ends when cancelationToken is cancelled by StopTimer, Dispose or the finalizer,
 * and the loop then stores the value once more.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CustomForms.Core.Abstractions;
using CustomForms.Core.Constants;
using CustomForms.Core.Events;
using CustomForms.Core.Expressions;
using CustomForms.Core.Extensions;
using Newtonsoft.Json.Linq;

namespace CustomForms.Core.Fields
{
    public class TimerField : CustomField
    {
        public const string STARTED_AT = "started-at";
        public const string TIMER = "timer";
        public const string STOPPED = "stopped";

        public string LabelFormat { get; private set; }
        public int Interval { get; private set; }
        public DateTime? InitialTime { get; private set; }

        private TimeSpan timer;
        private bool stopped;

        public new JObject Value
        {
            get 
            {
                return base.Value as JObject;
            }
        }

        private CancellationTokenSource cancelationToken = new CancellationTokenSource();

        public TimerField(Context context, string pageName, JToken fieldDefinition) : base(context, pageName, fieldDefinition)
        {
            // Milliseconds, as Task.Delay and UpdateTimer use it; a missing key gives 0, which
            // disables ticking.
            Interval = fieldDefinition.Value<int>("interval");
            LabelFormat = fieldDefinition.Value<string>("label-format");
            InitialTime = fieldDefinition.Value<DateTime?>("initial-time");
            
            // No stored value means a fresh timer: it starts now, and an empty object is stored
            // first so the field has a value.
            if (Value == null)
            {
                InitialTime = DateTime.Now;
                UpdateValue(new JObject(), Actor.Automatic);
            }
            else
            {
                // A running timer's span is recomputed from the clock, e.g. started 90 s ago gives
                // 00:01:30; a stopped one reads back its stored timer entry.
                InitialTime = Value.Value<DateTime>(STARTED_AT);
                stopped = Value.Value<bool>(STOPPED);

                if (!stopped)
                {
                    timer = DateTime.Now - InitialTime.GetValueOrDefault();
                }
                else
                {
                    timer = Value.Value<DateTime>(TIMER).TimeOfDay;
                }
            }

            // Writes start time, span and flag together so the stored value matches the new or
            // restored state.
            SetValue();

            // The span is the format's argument 0, e.g. "{0}" with 90 s shows 00:01:30.
            Label = string.Format(LabelFormat, timer);

            if (!stopped && Interval > 0)
                StartTimer();
        }

        /// <summary>
        /// Cancels the token when the object is finalized, ending a loop that is still running.
        /// </summary>
        ~TimerField()
        {
            if (cancelationToken != null)
            {
                cancelationToken.Cancel();
            }
        }

        /// <summary>
        /// A disposed page's timer stops ticking, as when StopTimer is called.
        /// </summary>
        public override void Dispose()
        {
            cancelationToken.Cancel();
            base.Dispose();
        }

        /// <summary>
        /// Stores the current state as a new JObject under the element actor, replacing the
        /// previous value object.
        /// </summary>
        private void SetValue()
        {
            var data = new JObject();
            data.UpdateKey(STARTED_AT, InitialTime);
            data.UpdateKey(TIMER, timer);
            data.UpdateKey(STOPPED, stopped);

            UpdateValue(data, Actor.Element);
        }

        /// <summary>
        /// Each pass waits Interval ms, then adds one Interval to the span, so the span counts
        /// ticks, not clock time. If cancellation comes during the wait, the exception is swallowed
        /// and that pass still adds one Interval. The loop then ends and stores the value.
        /// </summary>
        private async void StartTimer()
        {
            while (!cancelationToken.IsCancellationRequested)
            {
                try
                {
                    await Task.Delay(Interval, cancelationToken.Token);
                }
                catch (TaskCanceledException) { }
                
                UpdateTimer();
                
                Label = string.Format(LabelFormat, timer);
            }

            SetValue();
        }

        /// <summary>
        /// Records stopped as the manually argument, so the default call leaves stopped false and a
        /// later restore treats the timer as running.
        /// </summary>
        public void StopTimer(bool manually = false)
        {
            cancelationToken.Cancel();
            stopped = manually;
            SetValue();
        }

        /// <summary>
        /// Each tick adds exactly Interval and stores it, e.g. three 1000 ms ticks give 00:00:03.
        /// </summary>
        private void  UpdateTimer()
        {
            timer += TimeSpan.FromMilliseconds(Interval);
            SetValue();
        }
    }
}
