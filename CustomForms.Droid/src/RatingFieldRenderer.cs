/*
 * A labelled five-star rating bar that moves in whole-star steps. User changes go through
 * OnElementChanged into Value. At creation and on field changes, Field.Value is parsed as a float
 * and applied to the bar. Reading Value returns the bar's current rating.
 */
using System;
using CustomForms.Core.Fields;
using Android.Widget;
using Android.Content;
using Android.Views;

namespace CustomForms.Droid
{
    public class RatingFieldRenderer : FieldRenderer
    {
        private RatingBar ratingBar { get; set; }

        /// <summary>
        /// Only the getter is overridden, so assignments to Value still use the base setter, while
        /// reads come from the bar.
        /// </summary>
        public override object Value {
            get { return (Element as RatingBar).Rating; }
        }

        public RatingFieldRenderer (Context context, CustomField field) : base(context, field)
        {
            var container = RootElement as ViewGroup;
            var label = new ThemedTextView(context) { Text = this.Label };
            container.AddView(label);
            container.AddView(Element);
        }

        public override void OnElementChanged (object sender, EventArgs args)
        {
            Value = (args as RatingBar.RatingBarChangeEventArgs).Rating;
            base.OnElementChanged (sender, args);
        }

        protected override void CreateElement ()
        {
            ratingBar = new RatingBar (Context) {
                NumStars = 5,
                StepSize = 1f,
                LayoutParameters = new LinearLayout.LayoutParams (ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent),
            };
            ratingBar.RatingBarChange += OnElementChanged;

            Element = ratingBar;
            // Applies the stored field value to the new bar.
            UpdateElement ();
        }

        public override void OnFieldChanged (object sender, CustomForms.Core.Events.ValueChangedArgs args)
        {
            UpdateElement ();
        }

        private void UpdateElement ()
        {
            if (Field.Value == null)
                return;

            float value;
            // A null or non-numeric value leaves the rating unchanged; for example, "3" shows
            // three stars while "abc" is ignored.
            if (float.TryParse (Field.Value.ToString (), out value)) {

                (Element as RatingBar).Rating = value;
            }
        }

        protected override void Dispose (bool disposing)
        {
            ratingBar.RatingBarChange -= OnElementChanged;
            base.Dispose (disposing);
        }
    }
}
