/*
 * Holds an alert's text and up to three buttons, each an AlertAction with a label, an availability
 * flag and a callback. The constructors that take a dismiss label create all three actions, but
 * only Negative is marked available. Positive and Neutral keep preset labels and no callback until
 * their Set method enables them, and each Set method overwrites an existing action in place.
 */
namespace Mirevo.MvxPlugins.Application
{
    using System;

    public class Alert
    {
        public bool Show { get; set; }
        public string Message { get; set; }
        public string Title { get; set; }

        public class AlertAction
        {
            /// <summary>
            /// Defaults to false, so Positive and Neutral stay unavailable after construction until
            /// their Set method runs.
            /// </summary>
            public bool IsAvailable;
            public string Label;
            public Action Callback;

            internal AlertAction(string label)
            {
                Label = label;
            }
        }

        public AlertAction Positive { get; private set; }
        public AlertAction Negative { get; private set; }
        public AlertAction Neutral { get; private set; }

        /// <summary>
        /// Leaves all three actions null, so the Set methods work only on an instance built with a
        /// dismiss label.
        /// </summary>
        public Alert()
        {
        }

        public Alert(string dismissLabel)
        {
            Positive = new AlertAction("OK");
            Neutral = new AlertAction("Don't bother me");
            Negative = new AlertAction(dismissLabel)
                       {
                           IsAvailable = true,
                           Callback = () => { }
                       };
        }

        public Alert(string dismissLabel, Action dismissCallback)
        {
            Positive = new AlertAction("OK");
            Neutral = new AlertAction("Don't bother me");
            Negative = new AlertAction(dismissLabel)
                       {
                           IsAvailable = true,
                           Callback = dismissCallback
                       };
        }

        public void SetNegativeAction(string label, Action callback)
        {
            Negative.IsAvailable = true;
            Negative.Label = label;
            Negative.Callback = callback;
        }

        public void SetPositiveAction(string label, Action callback)
        {
            Positive.IsAvailable = true;
            Positive.Label = label;
            Positive.Callback = callback;
        }

        public void SetNeutralAction(string label, Action callback)
        {
            Neutral.IsAvailable = true;
            Neutral.Label = label;
            Neutral.Callback = callback;
        }
    }
}
