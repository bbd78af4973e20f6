/*
 * Draws and handles a fast-scroll index bar over a list whose adapter implements ISectionIndexer.
 * The owning list has to forward its size changes, drawing and touches: OnSizeChanged lays the bar
 * along the right edge, Draw paints the bar and its section labels plus a large centred preview of
 * the current section during a drag, and onTouchEvent maps touches on the bar to a section and
 * moves the list to that section's position. mCurrentSection and mIsIndexing carry the drag state
 * from touch events to Draw.
 */
using System;

using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

using Java.Lang;

namespace Ixnovik.Android
{
	public class IndexScroller
	{
		/// <summary>
		/// Bar width, bar margin and preview padding are all in pixels, derived from display
		/// density in the constructor.
		/// </summary>
		private float mIndexbarWidth;

		private float mIndexbarMargin;

		private float mPreviewPadding;

		private float mDensity;

		private float mScaledDensity;

		private int mListViewWidth;

		private int mListViewHeight;

		/// <summary>
		/// -1 means no section is being previewed, and Draw skips the preview.
		/// </summary>
		private int mCurrentSection = -1;

		/// <summary>
		/// Set only when a Down lands on the bar, so Move and Up are ignored for gestures that
		/// start elsewhere.
		/// </summary>
		private bool mIsIndexing = false;

		private ListView mListView = null;

		private ISectionIndexer mIndexer = null;

		private Java.Lang.Object[] mSections = null;

		/// <summary>
		/// Null until OnSizeChanged runs; Draw, Contains and GetSectionByPoint all read it.
		/// </summary>
		private RectF mIndexbarRect;

		public IndexScroller(Context context, ListView lv)
		{
			this.mDensity = context.Resources.DisplayMetrics.Density;
			this.mScaledDensity = context.Resources.DisplayMetrics.ScaledDensity;
			this.mListView = lv;
			// SetAdapter uses the adapter's sections at once, so the list must already hold an
			// ISectionIndexer adapter.
			this.SetAdapter(this.mListView.Adapter);
			// Sizes are given in dp and scaled: at density 2 the bar is 40 px wide, with a 20 px
			// margin and 10 px preview padding.
			this.mIndexbarWidth = 20 * this.mDensity;
			this.mIndexbarMargin = 10 * this.mDensity;
			this.mPreviewPadding = 5 * this.mDensity;
		}

		public void Draw(Canvas canvas)
		{
			// Draw the background
			Paint indexbarPaint = new Paint();
			indexbarPaint.Color = Color.Black;
			indexbarPaint.Alpha = 64;
			indexbarPaint.AntiAlias = true;
			// Translucent black, alpha 64 of 255, with corners of radius 5 dp.
			canvas.DrawRoundRect(this.mIndexbarRect, 5 * this.mDensity, 5 * this.mDensity, indexbarPaint);

			if (this.mSections != null && this.mSections.Length > 0)
			{
				// Preview is shown when mCurrentSection is set
				if (this.mCurrentSection >= 0)
				{
					Paint previewPaint = new Paint();
					previewPaint.Color = Color.Black;
					previewPaint.Alpha = 96;
					previewPaint.AntiAlias = true;
					previewPaint.SetShadowLayer(3, 0, 0, Color.Argb(64, 0, 0, 0));

					Paint previewTextPaint = new Paint();
					previewTextPaint.Color = Color.White;
					previewTextPaint.AntiAlias = true;
					previewTextPaint.TextSize = 50 * this.mScaledDensity;

					float previewTextWidth = previewTextPaint.MeasureText(this.mSections[this.mCurrentSection].ToString());
					// The preview is a square whose side is the text's ascent-to-descent height
					// plus padding on both sides; a 117 px text height with 10 px padding gives
					// 137 px, centred in the list.
					float previewSize = 2 * this.mPreviewPadding + previewTextPaint.Descent() - previewTextPaint.Ascent();
					RectF previewRect = new RectF((this.mListViewWidth - previewSize) / 2
							, (this.mListViewHeight - previewSize) / 2
							, (this.mListViewWidth - previewSize) / 2 + previewSize
							, (this.mListViewHeight - previewSize) / 2 + previewSize);

					canvas.DrawRoundRect(previewRect, 5 * this.mDensity, 5 * this.mDensity, previewPaint);
					// Text is centred horizontally in the square, with its baseline one padding
					// plus the ascent height below the top, moved one pixel left and down.
					canvas.DrawText(this.mSections[this.mCurrentSection].ToString(), previewRect.Left + (previewSize - previewTextWidth) / 2 - 1
							, previewRect.Top + this.mPreviewPadding - previewTextPaint.Ascent() + 1, previewTextPaint);
				}

				Paint indexPaint = new Paint();
				indexPaint.Color = Color.White;
				indexPaint.AntiAlias = true;
				indexPaint.TextSize = 12 * this.mScaledDensity;

				// The bar's height minus its top and bottom margins is split evenly: a 600 px bar
				// with 20 px margins and 26 sections gives 560 / 26, about 21.5 px per section.
				float sectionHeight = (this.mIndexbarRect.Height() - 2 * this.mIndexbarMargin) / this.mSections.Length;
				// Offset that centres each label's text height within its slot.
				float paddingTop = (sectionHeight - (indexPaint.Descent() - indexPaint.Ascent())) / 2;
				for (int i = 0; i < this.mSections.Length; i++)
				{
					float paddingLeft = (this.mIndexbarWidth - indexPaint.MeasureText(this.mSections[i].ToString())) / 2;
					canvas.DrawText(this.mSections[i].ToString(), this.mIndexbarRect.Left + paddingLeft
							, this.mIndexbarRect.Top + this.mIndexbarMargin + sectionHeight * i + paddingTop - indexPaint.Ascent(), indexPaint);
				}					
			}
		}

		public bool onTouchEvent(MotionEvent ev)
		{
			// If down event occurs inside index bar region, start indexing
			switch (ev.Action)
			{
				case MotionEventActions.Down:
					if (this.Contains(ev.GetX(), ev.GetY()))
					{
						// It demonstrates that the motion event started from index bar
						this.mIsIndexing = true;
						// Determine which section the point is in, and move the list to that section
						this.mCurrentSection = this.GetSectionByPoint(ev.GetY());
						// GetPositionForSection turns the section into the adapter position the
						// list jumps to.
						this.mListView.SetSelection(this.mIndexer.GetPositionForSection(mCurrentSection));
						return true;
					}
					break;
				case MotionEventActions.Move:
					if (this.mIsIndexing)
					{
						// If this event moves inside index bar
						if (this.Contains(ev.GetX(), ev.GetY()))
						{
							// Determine which section the point is in, and move the list to that section
							this.mCurrentSection = this.GetSectionByPoint(ev.GetY());
							this.mListView.SetSelection(this.mIndexer.GetPositionForSection(mCurrentSection));
						}
						// Once indexing, every Move is consumed, even one outside the bar, so the
						// list does not scroll under the finger.
						return true;
					}
					break;
				case MotionEventActions.Up:
					if (this.mIsIndexing)
					{
						// Reset values
						this.mIsIndexing = false;
						// Up clears the drag state, but the method still returns false, so the
						// list also receives the Up.
						this.mCurrentSection = -1;
					}
					break;
			}
			return false;
		}

		public void OnSizeChanged(int w, int h, int oldw, int oldh)
		{
			this.mListViewWidth = w;
			this.mListViewHeight = h;
			// The bar sits one margin inside the right, top and bottom edges: with w = 1080 at
			// density 3 it spans x from 990 to 1050.
			this.mIndexbarRect = new RectF(w - this.mIndexbarMargin - this.mIndexbarWidth
					, this.mIndexbarMargin
					, w - this.mIndexbarMargin
					, h - this.mIndexbarMargin);
		}

		public void SetAdapter(IListAdapter adapter)
		{
			// get the indexer section
            this.mIndexer = adapter as ISectionIndexer;
            // get indexer section string
			this.mSections = this.mIndexer.GetSections();
		}

		private bool Contains(float x, float y)
		{
			// Determine if the point is in index bar region, which includes the right margin of the bar
			return (x >= this.mIndexbarRect.Left && y >= this.mIndexbarRect.Top && y <= (this.mIndexbarRect.Top + this.mIndexbarRect.Height()));
		}

		private int GetSectionByPoint(float y)
		{
			if (this.mSections == null || this.mSections.Length == 0)
				return 0;
			// Touches in the top margin clamp to the first section and those in the bottom margin
			// to the last.
			if (y < this.mIndexbarRect.Top + this.mIndexbarMargin)
				return 0;
			if (y >= this.mIndexbarRect.Top + this.mIndexbarRect.Height() - this.mIndexbarMargin)
				return this.mSections.Length - 1;
			// Distance into the section area divided by the section height, truncated: with Top
			// 20, margin 20 and sections 21.5 px high, y = 100 gives 60 / 21.5 = 2.79, so section
			// 2.
			return (int) ((y - this.mIndexbarRect.Top - this.mIndexbarMargin) / ((this.mIndexbarRect.Height() - 2 * this.mIndexbarMargin) / this.mSections.Length));
		}
	}
}
