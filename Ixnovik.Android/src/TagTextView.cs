/*
 * Text view that shows one tag as a chip, with a normal or selected background depending on its
 * checked state. A click flips the state and raises PerformedClick, which TagLayout uses to update
 * attributions. Setting IsChecked changes only the background and raises no event.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Ixnovik.Core.DataModel;
using System;

namespace Ixnovik.Android
{
    public class TagTextView : TextView
    {
        /// <summary>
        /// Source of the chip text. TagLayout uses its LocalId and GlobalId.
        /// </summary>
        public Tag TagModel { get; set; }

        private bool isSelected;
        public bool IsChecked
        {
            get { return isSelected; }
            // Used by TagLayout to sync state without going through a click.
            set
            {
                isSelected = value;
                SetBackground();
            }
        }

        /// <summary>
        /// Starts with an empty handler so it can be raised even when no one has subscribed.
        /// </summary>
        public event Action PerformedClick = () => { };
        
        public TagTextView(Tag tag, Context context): base(context)
        {
            TagModel = tag;
            Text = TagModel.Value;
            SetTextColor(Color.White);

            int xPad = DpToPx(4);
            int yPad = DpToPx(2);
            SetPadding(xPad, yPad, xPad, yPad);
            SetBackgroundResource(Resource.Drawable.tag_background);
            // A zero spec is unspecified mode, so the chip measures its natural size. TagLayout
            // reads MeasuredWidth before any layout pass.
            Measure(0, 0);
        }

        /// <summary>
        /// Replaces the base click behaviour. The state flips before the event is raised, and true
        /// is always returned.
        /// </summary>
        public override bool PerformClick()
        {
            isSelected = !isSelected;
            SetBackground();
            PerformedClick();
            return true;
        }

        private void SetBackground()
        {
            if (!isSelected)
                SetBackgroundResource(Resource.Drawable.tag_background);
            else
                SetBackgroundResource(Resource.Drawable.tag_selected_background);
        }

        // Snippet from http://stackoverflow.com/questions/4605527/converting-pixels-to-dp
        public int DpToPx(int dp)
        {
            var displayMetrics = Context.Resources.DisplayMetrics;
            return (int)Math.Round(dp * (displayMetrics.Xdpi / (int)DisplayMetricsDensity.Default));
        }
    }
}
