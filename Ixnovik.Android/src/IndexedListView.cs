/*
 * MvxListView built on an IndexedAdapter with an IndexScroller overlay: it forwards drawing, size
 * changes and touches to the scroller, lets the scroller consume touches on its bar, and passes
 * item clicks on for normal item rows only.
 */
using Android.Graphics;
using Android.Views;
using Android.Widget;

using Cirrious.MvvmCross.Binding.Droid.Views;
using Android.Content;
using Android.Util;
using Ixnovik.Android.Adapters;
using CustomForms.Droid;

namespace Ixnovik.Android
{
	public class IndexedListView : MvxListView
	{
		public string IndexColumn { get; set; }
		internal IndexScroller indexScroller;

		/// <summary>
		/// The scroller reads this list's adapter in its own constructor, so it is created only
		/// after the base constructor has run with the IndexedAdapter.
		/// </summary>
		public IndexedListView(Context context, IAttributeSet attributeSet) : base(context, attributeSet, new IndexedAdapter(context))
		{			
			this.indexScroller = new IndexScroller(context, this);
            Divider = null;
		}

		public override void Draw(Canvas canvas)
		{
			base.Draw(canvas);
			// Overlay index bar
			if (this.indexScroller != null)
			{
				// Sections are reread from the current adapter on each draw, so an adapter set
				// after construction is reflected in the bar.
				this.indexScroller.SetAdapter(Adapter);
				this.indexScroller.Draw(canvas);
			}
		}

		public override bool OnTouchEvent(MotionEvent ev)
		{
			// Intercept ListView's touch event
			if (this.indexScroller != null && this.indexScroller.onTouchEvent(ev))
				return true;

			return base.OnTouchEvent(ev);
		}

		protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
		{
			base.OnSizeChanged(w, h, oldw, oldh);
			// Keeps the bar's rectangle in step with the list's new width and height.
			this.indexScroller.OnSizeChanged(w, h, oldw, oldh);
		}

		public override bool PerformItemClick (View view, int position, long id)
		{
            IndexedAdapter indexedAdapter = Adapter as IndexedAdapter;
            // Only item rows (IndexedAdapter.VIEW_TYPE_NORMAL) are clicked through. Other row types return
            // false without a click.
            if (indexedAdapter.GetItemViewType(position) == IndexedAdapter.VIEW_TYPE_NORMAL)
            {                
                return base.PerformItemClick(view, position, id);
            }
            else
            {
                return false;
            }
		}
	}
}
