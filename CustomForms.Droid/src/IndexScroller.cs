/*
 * Draws a vertical section index bar along the right edge of a ListView and handles touches on it,
 * and it also draws a large centred preview of the section under the finger. Sections come from
 * the adapter's ISectionIndexer. The bar rectangle is built in OnSizeChanged, which must run
 * before Draw or touch handling use it. A touch that starts inside the bar begins indexing, moves
 * jump the list to the section under the finger, and lifting the finger ends indexing. Sizes are
 * dp multiplied by density, and text sizes use scaled density.
 */
using System;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Android.Content;

namespace CustomForms.Droid
{
    public class IndexScroller
    {
        private float mIndexbarWidth;
        private float mIndexbarMargin;
        private float mPreviewPadding;
        private float mDensity;
        private float mScaledDensity;
        private int mListViewWidth;
        private int mListViewHeight;
        /// <summary>
        /// -1 means no section is being touched; Draw shows the preview only when this is 0 or
        /// more.
        /// </summary>
        private int mCurrentSection = -1;
        /// <summary>
        /// True from a Down inside the bar until the next Up.
        /// </summary>
        private bool mIsIndexing = false;
        private ListView mListView = null;
        private Android.Widget.ISectionIndexer mIndexer = null;
        private Java.Lang.Object[] mSections = null;
		private RectF mIndexbarRect;

        public IndexScroller (Context context, ListView lv)
        {
            mDensity = context.Resources.DisplayMetrics.Density;
            mScaledDensity = context.Resources.DisplayMetrics.ScaledDensity;
            mListView = lv;
            SetAdapter (mListView.Adapter);

            // With density 2 these give a 40 px bar, a 20 px margin and 10 px of preview padding.
            mIndexbarWidth = 20 * mDensity;
            mIndexbarMargin = 10 * mDensity;
            mPreviewPadding = 5 * mDensity;
        }

        public void Draw(Canvas canvas)
        {
            // Draw background
            var backgroundPaint = new Paint();
            backgroundPaint.Color = Color.Black;
            // Alpha 64 of 255 gives a translucent black background behind the letters.
            backgroundPaint.Alpha = 64;
            backgroundPaint.AntiAlias = true;
            canvas.DrawRoundRect(mIndexbarRect, 5 * mDensity, 5 * mDensity, backgroundPaint);

            // The bar background is drawn even when there are no sections; only the letters and
            // the preview need sections.
            if (mSections != null && mSections.Length > 0)
            {
                if (mCurrentSection >= 0)
                {
                    var backgroundPaint2 = new Paint();
                    backgroundPaint2.Color = Color.Black;
                    backgroundPaint2.Alpha = 96;
                    backgroundPaint2.AntiAlias = true;
                    backgroundPaint2.SetShadowLayer(3, 0, 0, Color.Argb(64, 0, 0, 0));

                    var previewPaint = new Paint();
                    previewPaint.Color = Color.White;
                    previewPaint.AntiAlias = true;
                    previewPaint.TextSize = 50 * mScaledDensity;

                    var previewTextWidth = previewPaint.MeasureText (mSections [mCurrentSection].ToString ());
                    // The preview is a square whose side is the text height plus padding on both
                    // sides.
                    var previewSize = 2 * mPreviewPadding + previewPaint.Descent () - previewPaint.Ascent ();
                    // Centres the square in the list view: (width - side) / 2 from the left and
                    // (height - side) / 2 from the top.
                    var previewRect = new RectF ((mListViewWidth - previewSize)/2,
                        (mListViewHeight - previewSize)/2,
                        (mListViewWidth - previewSize)/2 + previewSize,
                        (mListViewHeight - previewSize)/2 + previewSize);

                    canvas.DrawRoundRect (previewRect, 5 * mDensity, 5 * mDensity, backgroundPaint2);
                    canvas.DrawText (mSections [mCurrentSection].ToString (),
                        previewRect.Left + (previewSize - previewTextWidth) / 2 - 1,
                        previewRect.Top + mPreviewPadding - previewPaint.Ascent () + 1,
                        previewPaint);
                }

                var indexPaint = new Paint();
                indexPaint.Color = Color.White;
                indexPaint.AntiAlias = true;
                indexPaint.TextSize = 12 * mScaledDensity;

                // Splits the bar height minus the top and bottom margins evenly; for example, a
                // 400 px bar with 20 px margins and 10 sections gives (400 - 40) / 10 = 36 px per
                // section.
                var sectionHeight = (mIndexbarRect.Height() - 2 * mIndexbarMargin)/mSections.Length;
                // Padding that centres the text height vertically inside each section slot.
                var paddingTop = (sectionHeight - (indexPaint.Descent() -
                    indexPaint.Ascent()))/2;
                for (var i = 0; i < mSections.Length; i++)
                {
                    // Centres each label horizontally within the bar width.
                    var paddingLeft = (mIndexbarWidth - indexPaint.MeasureText(mSections[i].ToString()))/2;
                    canvas.DrawText(mSections[i].ToString(), mIndexbarRect.Left + paddingLeft,
                        mIndexbarRect.Top + mIndexbarMargin + sectionHeight * i + paddingTop - indexPaint.Ascent(), indexPaint);
                }
            }
        }

        /// <summary>
        /// Returning true consumes the event so the list does not scroll; false lets
        /// IndexedListView pass the event on to ListView.
        /// </summary>
        public bool onTouchEvent(MotionEvent ev)
        {
            switch (ev.Action)
            {
                case MotionEventActions.Down:
                    // Contains checks only the bar's left edge for x, so any point to the right of
                    // it, within the bar's height, counts as a hit.
                    if (Contains(ev.GetX(), ev.GetY()))
                    {
                        mIsIndexing = true;
                        mCurrentSection = GetSectionByPoint(ev.GetY());
                        mListView.SetSelection(mIndexer.GetPositionForSection(mCurrentSection));
                        return true;
                    }
                    break;
                case MotionEventActions.Move:
                    // Once indexing has started, moves outside the bar are still consumed but
                    // leave the section unchanged.
                    if (mIsIndexing)
                    {
                        if (Contains(ev.GetX(), ev.GetY()))
                        {
                            mCurrentSection = GetSectionByPoint(ev.GetY());
                            mListView.SetSelection(mIndexer.GetPositionForSection(mCurrentSection));
                        }
                        return true;
                    }
                    break;
                case MotionEventActions.Up:
                    if (mIsIndexing)
                    {
                        mIsIndexing = false;
                        // Up returns false even after indexing, so the list sees the Up event as
                        // well.
                        mCurrentSection = -1;
                    }
                    break;
            }
            return false;
        }

		public void OnSizeChanged(int w, int h, int oldw, int oldh)
		{
			mListViewWidth = w;
			mListViewHeight = h;
			// Worked example: with w = 1080 and density 2, the bar runs from x = 1020 to 1060 and
			// from y = 20 to h - 20.
			mIndexbarRect = new RectF (w - mIndexbarMargin - mIndexbarWidth, mIndexbarMargin, w - mIndexbarMargin, h - mIndexbarMargin);
		}

        /// <summary>
        /// Called on every draw by IndexedListView. The adapter must implement ISectionIndexer,
        /// because GetSections is called on the cast result.
        /// </summary>
        public void SetAdapter(IListAdapter adapter)
        {
            mIndexer = adapter as Android.Widget.ISectionIndexer;
            mSections = mIndexer.GetSections();
        }

        private bool Contains (float x, float y)
        {
            // Determine if the x, y is within the index bar region
            if (mSections.Length == 0)
                return false;
            return (x >= mIndexbarRect.Left && y >= mIndexbarRect.Top && y <= mIndexbarRect.Top + mIndexbarRect.Height());
        }

        /// <summary>
        /// Clamps to the first or last section near the ends. Worked example: top 20, margin 20,
        /// height 400 and 10 sections give y = 130 → (130 - 20 - 20) / 36 = 2.5, truncated to
        /// section 2.
        /// </summary>
        private int GetSectionByPoint(float y)
        {
            if (mSections == null || mSections.Length == 0)
                return 0;
            if (y < mIndexbarRect.Top + mIndexbarMargin)
                return 0;
            if (y >= mIndexbarRect.Top + mIndexbarRect.Height() - mIndexbarMargin)
                return mSections.Length - 1;
            return (int) ((y - mIndexbarRect.Top - mIndexbarMargin)/((mIndexbarRect.Height() - 2 * mIndexbarMargin)/mSections.Length));
        }
    }
}
