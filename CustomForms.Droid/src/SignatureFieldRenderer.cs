/*
 * Shows a signature pad under a title for a signature field, and keeps the field's value and
 * stroke list in step with the pad. CreateElement builds the pad, sizes it from the field's height
 * and fills it from saved strokes; the constructor adds a title and the pad to the root view
 * group. Each completed stroke or clear converts the pad to a white-background image for Value,
 * and to core points for Field.Strokes, before the base change handling runs.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Graphics;
using CustomForms.Core.Abstractions;
using CustomForms.Core.Fields;
using Xamarin.Controls;
using Point = CustomForms.Core.Abstractions.Point;

namespace CustomForms.Droid
{
    public class SignatureFieldRenderer : FieldRenderer
    {
        public new SignaturePadView Element
        {
            get { return base.Element as SignaturePadView; }
            protected set { base.Element = value; }
        }

        public new SignatureField Field => base.Field as SignatureField;

        public SignatureFieldRenderer(Context context, CustomField field) : base(context, field)
        {
            // Element is added here, so it must already exist once the base constructor has
            // returned.
            var group = RootElement as Android.Views.ViewGroup;
            
            var title = new ThemedTextView(context);
            title.Text = Label;
            group.AddView(title);

            group.AddView(Element);
            
            // Field.Height is truncated to whole pixels for the minimum height.
            group.SetMinimumHeight((int) Field.Height);
        }

        /// <summary>
        /// Value and Strokes are refreshed before the base call, so it sees the pad's current
        /// contents.
        /// </summary>
        public override void OnElementChanged(object sender, EventArgs args)
        {
            Value = ConvertImage();
            Field.Strokes = ConvertStrokes();

            base.OnElementChanged(sender, args);
        }

        protected override void CreateElement()
        {
            Element = new SignaturePadView(Context);
            Element.Caption.Text = Field.SignLabel;
            Element.ClearLabelText = Field.ClearLabel;

            UpdateLayout();

            LoadStrokes();

            // Subscribed after the saved strokes are loaded, so loading does not run the change
            // handler through these subscriptions.
            Element.Cleared += OnElementChanged;
            Element.StrokeCompleted += OnElementChanged;
        }

        protected override void Dispose(bool disposing)
        {
            Element.StrokeCompleted -= OnElementChanged;
            Element.Cleared -= OnElementChanged;

            base.Dispose(disposing);
        }

        private void UpdateLayout()
        {
            // Existing layout params are kept when present, otherwise the canvas fills its parent;
            // only the height is overridden.
            var parms = Element.SignaturePadCanvas.LayoutParameters ?? new Android.Views.ViewGroup.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.MatchParent);
            parms.Height = (int)Field.Height;

            Element.SignaturePadCanvas.LayoutParameters = parms;

            // The caption is placed below the canvas only when it sits in a RelativeLayout.
            if (Element.Caption.LayoutParameters is Android.Widget.RelativeLayout.LayoutParams rellay)
            {
                rellay.AddRule(Android.Widget.LayoutRules.Below, Element.SignaturePadCanvas.Id);
            }
        }

        private string ConvertImage()
        {
            var config = new ImageConstructionSettings
            {
                BackgroundColor = Color.White
            };

            // A null image leaves Value null instead of an encoded string.
            var image = Element.GetImage(config);

            if (image == null)
            {
                return null;
            }

            return image.ToBase64();
        }

        private Point[][] ConvertStrokes()
        {
            // Each stroke becomes its own array of core points, so stroke boundaries survive the
            // conversion.
            return Element.Strokes.Select(points => points.Select(point => new Point(point.X, point.Y)).ToArray()).ToArray();
        }

        private void LoadStrokes()
        {
            if (Field.Strokes == null)
            {
                return;
            }

            // Coordinates are narrowed to float for the System.Drawing points the pad loads.
            var doubleStrokes = Field.Strokes.Select(items => items.Select(item => new System.Drawing.PointF((float)item.X, (float)item.Y)).ToArray()).ToArray();
            
            Element.LoadStrokes(doubleStrokes);
        }
    }
}
