/*
 * Layout that wraps tag chips into rows that fit the screen width and keeps a TagAttribution
 * collection in step with which chips are checked. Setting Tags rebuilds the rows, and setting
 * TagAttributions refreshes each chip's checked state. A click on a chip flips its state, and
 * SetTagAttribution then adds, revives or marks deleted the matching attribution.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Ixnovik.Core.DataModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Ixnovik.Android
{
    public class TagLayout : LinearLayout
    {
        internal IEnumerable<Tag> tags;
        /// <summary>
        /// Each chip created by CreateTagView is added here, so ConfigureTagAttributions can update
        /// it.
        /// </summary>
        private List<TagTextView> tagViews = new List<TagTextView>();
        internal ObservableCollection<TagAttribution> tagAttributions;

        public IEnumerable<Tag> Tags
        {
            get
            {
                return tags;
            }
            // Each assignment redraws every row.
            set
            {
                tags = value;
                DrawTags();
            }
        }

        public ObservableCollection<TagAttribution> TagAttributions
        {
            get
            {
                return tagAttributions;
            }
            // Assigning a collection re-applies checked state to existing chips. Chips created
            // later read it in CreateTagView.
            set
            {
                tagAttributions = value;
                ConfigureTagAttributions();
            }
        }

        public TagLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Orientation = Orientation.Vertical;
            LayoutParameters = new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
        }

        /// <summary>
        /// Wraps tags greedily. With a maximum of 1000 px and a 10 px margin, tags of 400, 400 and
        /// 300 px give row one at 400, then 810 after the margin, and 300 starts row two because
        /// 1110 is at least 1000.
        /// </summary>
        private void DrawTags()
        {
            // Rows drawn earlier are removed before an empty tag set returns.
            RemoveAllViews();
            if (tags.Count() == 0) return;

            var tagRow = new LinearLayout(Context);
            IWindowManager windowManager = Context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();
            var size = new Point();
            // The full display width is used, not this view's own width.
            windowManager.DefaultDisplay.GetSize(size);

            int rowWidth = 0;
            int maxRowWidth = size.X - 2 * DpToPx(14.4F); // dp padding from sides
            int tagMargin = DpToPx(4); // dp margin between tags

            foreach (var t in tags)
            {
                var tagView = CreateTagView(t);
                // MeasuredWidth is valid here because TagTextView measures itself when it is
                // constructed.
                rowWidth += tagView.MeasuredWidth;
                // The check is made before this tag's margin is added, so the margin counts only
                // toward the next tag.
                if (rowWidth >= maxRowWidth)
                {
                    // tags don't fit on the current row, we will start a new row.
                    tagRow.SetPadding(0, 0, 0, tagMargin); // padding between tag rows.
                    AddView(tagRow); // add current row
                    tagRow = new LinearLayout(Context); // start the new row
                    tagRow.AddView(tagView);
                    rowWidth = tagView.MeasuredWidth;
                }
                else
                {
                    tagRow.AddView(tagView);
                }
                // Only a tag that is not first in its row gets the left margin.
                if(tagRow.ChildCount > 1)
                {
                    (tagView.LayoutParameters as LayoutParams).LeftMargin = tagMargin;
                    rowWidth += tagMargin;
                }
            }
            // The last row is added even if it holds only one tag.
            AddView(tagRow); // Don't forget the last one!
        }

        private TagTextView CreateTagView(Tag t)
        {
            // Chips are clickable only when this layout is.
            var tagView = new TagTextView(t, Context) { Clickable = this.Clickable };
            tagViews.Add(tagView);
            // Checked state is set before the chip is shown, from the attributions assigned so
            // far.
            ConfigureTagAttribution(tagView);
            tagView.PerformedClick += () =>
            {
                // By the time this runs, TagTextView.PerformClick has already flipped IsChecked,
                // so the new state is read.
                SetTagAttribution(tagView);
            };
            return tagView;
        }

        private void ConfigureTagAttributions()
        {
            if (tagViews.Count == 0) return;

            foreach (var tagView in tagViews)
            {
                ConfigureTagAttribution(tagView);
            }
        }

        private void ConfigureTagAttribution(TagTextView tagView)
        {
            // With no collection assigned, chips keep their current state.
            if (tagView == null || tagAttributions == null) return;
            var tag = tagView.TagModel;
            // A tag shows as checked when any attribution not marked WasDeleted carries its local
            // id.
            tagView.IsChecked = tagAttributions.Any(attr => attr.LocalTagId == tag.LocalId && !attr.WasDeleted);
        }

        private void SetTagAttribution(TagTextView tagView)
        {
            if (tagAttributions == null) return;
            var tag = tagView.TagModel;
            // Matches by local id even when the attribution is already marked deleted, so checking
            // again revives that same entry instead of adding a second one.
            var tagAttr = tagAttributions.FirstOrDefault(attr => attr.LocalTagId == tag.LocalId);
            if (!tagView.IsChecked)
            {
                // Unchecking keeps the attribution in the collection and marks it deleted, when a
                // matching attribution exists.
                if (tagAttr != null)
                {
                    tagAttr.UnattributionDate = System.DateTime.Now;
                    tagAttr.WasDeleted = true;
                }
            }
            else
            {
                if (tagAttr == null)
                {
                    tagAttr = new TagAttribution();
                    // Adding to the ObservableCollection raises its CollectionChanged event for
                    // anyone bound to it.
                    TagAttributions.Add(tagAttr);
                }
                tagAttr.AttributionDate = System.DateTime.Now;
                // Clearing the unattribution date undoes an earlier uncheck.
                tagAttr.UnattributionDate = default(DateTime);
                tagAttr.Tag = tag;
                tagAttr.LocalTagId = tag.LocalId;
                tagAttr.GlobalTagId = tag.GlobalId;
                tagAttr.WasDeleted = false;
            }
        }

        // Snippet from http://stackoverflow.com/questions/4605527/converting-pixels-to-dp
        public int DpToPx(float dp)
        {
            var displayMetrics = Context.Resources.DisplayMetrics;
            return (int)Math.Round(dp * (displayMetrics.Xdpi / (int)DisplayMetricsDensity.Default));
        }

    }
}
