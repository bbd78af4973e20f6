/*
 * Uses one PhotoButton as both the root and the element, built from the field's label, current
 * value, resolution and quality. When a photo is taken, the button's Base64 text becomes Value. No
 * separate label view is added.
 */
using System;
using CustomForms.Core.Fields;
using Android.Widget;
using Android.Content;
using Android.Views;
using Android.Provider;

namespace CustomForms.Droid
{
    public class PhotoFieldRenderer : FieldRenderer
    {
        public PhotoField Field {
            get { return base.Field as PhotoField; }
        }

        public PhotoFieldRenderer (Context context, CustomField field) : base(context, field)
        {
        }

        public override void OnElementChanged (object sender, EventArgs args)
        {
            var button = sender as PhotoButton;
            Value = button.Base64;

            base.OnElementChanged (sender, args);
        }

        protected override void CreateRootElement ()
        {
            var button = new PhotoButton (Context, Field.Label, Field.Value) {
                Resolution = Field.Resolution,
                Quality = Field.Quality
            };

            // The PhotoTaken event passes the button as the sender, and OnElementChanged reads
            // Base64 from it.
            button.PhotoTaken += OnElementChanged;

            RootElement = button;
        }

        protected override void CreateElement ()
        {
            // Element and RootElement are the same PhotoButton.
            Element = RootElement;
        }

        protected override void Dispose (bool disposing)
        {
            var button = RootElement as PhotoButton;
            // The null check skips unsubscribing when the root is not a PhotoButton.
            if (button != null) {
                button.PhotoTaken -= OnElementChanged;
            }
            base.Dispose (disposing);
        }
    }
}
