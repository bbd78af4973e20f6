// Stands in for the SignaturePad control (Xamarin.Controls: SignaturePadView, SignaturePadCanvasView,
// ImageConstructionSettings): a pad that keeps its strokes; drawing is done through AddStroke and Clear,
// which raise the events a finger would; the image is a blank bitmap the size of the strokes' bounds.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Widget;

namespace Xamarin.Controls
{
    /// <summary>
    /// Keeps a pad's strokes in a list guarded by a lock, storing a copy of each array. AddStroke
    /// and Clear raise StrokeCompleted and Cleared, which SignaturePadView forwards, while
    /// LoadStrokes replaces the strokes without raising either.
    /// </summary>
    public class ImageConstructionSettings
    {
        public Android.Graphics.Color? BackgroundColor { get; set; }
        public Android.Graphics.Color? StrokeColor { get; set; }
    }

    public class SignaturePadCanvasView : Android.Views.View
    {
        readonly List<PointF[]> strokes = new List<PointF[]>();

        public SignaturePadCanvasView(Context context) : base(context)
        {
        }

        public event EventHandler StrokeCompleted;
        public event EventHandler Cleared;

        public PointF[][] Strokes { get { lock (strokes) { return strokes.ToArray(); } } }
        public bool IsBlank { get { lock (strokes) { return strokes.Count == 0; } } }

        public void AddStroke(PointF[] points)
        {
            if (points == null || points.Length == 0)
            {
                return;
            }
            lock (strokes)
            {
                strokes.Add(points.ToArray());
            }
            var completed = StrokeCompleted;
            if (completed != null)
            {
                completed(this, EventArgs.Empty);
            }
        }

        public void LoadStrokes(PointF[][] loadedStrokes)
        {
            lock (strokes)
            {
                strokes.Clear();
                strokes.AddRange(loadedStrokes.Where(s => s != null && s.Length > 0).Select(s => s.ToArray()));
            }
        }

        public void Clear()
        {
            lock (strokes)
            {
                strokes.Clear();
            }
            var cleared = Cleared;
            if (cleared != null)
            {
                cleared(this, EventArgs.Empty);
            }
        }

        /// <summary>Null for a blank pad; otherwise a bitmap covering the strokes' bounds (pixels are not drawn).</summary>
        public Bitmap GetImage(ImageConstructionSettings settings)
        {
            // The settings are ignored here, whereas the library paints its image with their
            // BackgroundColor and StrokeColor.
            var all = Strokes.SelectMany(s => s).ToArray();
            if (all.Length == 0)
            {
                return null;
            }
            var width = (int)Math.Ceiling(all.Max(p => p.X) - all.Min(p => p.X)) + 1;
            var height = (int)Math.Ceiling(all.Max(p => p.Y) - all.Min(p => p.Y)) + 1;
            return Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
        }
    }

    public class SignaturePadView : RelativeLayout
    {
        public SignaturePadView(Context context) : base(context)
        {
            SignaturePadCanvas = new SignaturePadCanvasView(context) { Id = 1 };
            Caption = new TextView(context) { LayoutParameters = new RelativeLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent) };
            ClearLabel = new TextView(context);
            ClearLabel.Click += (s, e) => SignaturePadCanvas.Clear();
            AddView(SignaturePadCanvas);
            AddView(Caption, Caption.LayoutParameters);
            AddView(ClearLabel);
        }

        public SignaturePadCanvasView SignaturePadCanvas { get; private set; }
        public TextView Caption { get; private set; }
        public TextView ClearLabel { get; private set; }

        public string ClearLabelText
        {
            get { return ClearLabel.Text; }
            set { ClearLabel.Text = value; }
        }

        public event EventHandler StrokeCompleted
        {
            add { SignaturePadCanvas.StrokeCompleted += value; }
            remove { SignaturePadCanvas.StrokeCompleted -= value; }
        }

        public event EventHandler Cleared
        {
            add { SignaturePadCanvas.Cleared += value; }
            remove { SignaturePadCanvas.Cleared -= value; }
        }

        public PointF[][] Strokes { get { return SignaturePadCanvas.Strokes; } }

        public void LoadStrokes(PointF[][] loadedStrokes) { SignaturePadCanvas.LoadStrokes(loadedStrokes); }

        public Bitmap GetImage(ImageConstructionSettings settings) { return SignaturePadCanvas.GetImage(settings); }
    }
}
