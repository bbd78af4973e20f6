/*
 * A ListView that always uses an IndexedAdapter and overlays an IndexScroller on itself. Size
 * changes and drawing are forwarded to the scroller, and each touch goes to the scroller first;
 * the list handles it only when the scroller does not consume it. Item clicks go through only for
 * rows of view type 1.
 */
using Android.Widget;
using Android.Util;
using Android.Content;
using Android.Views;
using Android.Graphics;

namespace CustomForms.Droid
{
    public class IndexedListView : ListView
    {
		internal IndexScroller indexScroller;

		public string IndexColumn { get; set; }

		public IndexedListView (Context context) : this(context, null)
        {
        }

        public IndexedListView (Context context, IAttributeSet attributes) : base(context, attributes)
        {
			// The adapter is assigned before the scroller is built, because IndexScroller's
			// constructor reads its sections from the list's adapter.
			Adapter = new Adapters.IndexedAdapter(base.Context);
			indexScroller = new IndexScroller (context, this);
			Divider = null;
        }

        protected override void OnSizeChanged (int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged (w, h, oldw, oldh);
			indexScroller.OnSizeChanged (w, h, oldw, oldh);
        }

		public override void Draw (Canvas canvas)
		{
			base.Draw(canvas);
			// Sections are read again on every draw so the bar reflects the adapter's current
			// items.
			indexScroller.SetAdapter(this.Adapter);
			indexScroller.Draw(canvas);
		}

		public override bool OnTouchEvent (MotionEvent ev)
		{
			if (indexScroller != null && indexScroller.onTouchEvent(ev)) {
				return true;
			}
			return base.OnTouchEvent(ev);
		}

        public override bool PerformItemClick (View view, int position, long id)
        {
			var type = Adapter.GetItemViewType(position);
            // Rows of any other view type report no click and never reach the base handler.
            return type == 1 && base.PerformItemClick(view, position, id);
        }
    }
}
