/*
 * List view that loads more items when the user stops scrolling at the bottom. OnScroll records
 * whether the last item is visible. OnScrollStateChanged, on reaching idle, asks the
 * InfiniteListAdapter for the next page unless a fetch is already running.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Cirrious.MvvmCross.Binding.Droid.Views;
using Ixnovik.Android.Adapters;

namespace Ixnovik.Android
{
    public class InfiniteListView : MvxListView, AbsListView.IOnScrollListener
    {
        /// <summary>
        /// Re-types the base adapter. The getter returns null if the adapter was replaced by
        /// another type.
        /// </summary>
        public InfiniteListAdapter Adapter
        {
            get
            {
                return base.Adapter as InfiniteListAdapter;
            }
            set
            {
                base.Adapter = value;
            }
        }

        /// <summary>
        /// Set by OnScroll and read by OnScrollStateChanged.
        /// </summary>
        internal bool IsOnBottom = false;


        /// <summary>
        /// The view registers itself as its own scroll listener, so both callbacks below are driven
        /// by this list.
        /// </summary>
        public InfiniteListView(Context context, IAttributeSet attrs) : base(context, attrs, new InfiniteListAdapter(context))
        {
            SetOnScrollListener(this);
        }

        public void OnScroll(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount)
        {
            // An all-zero call, as during an empty layout, is skipped so it cannot mark the list
            // as being at the bottom.
            if (firstVisibleItem == 0 && visibleItemCount == 0 && totalItemCount == 0)
                return;
            // True when the last visible index reaches the end. For example, first 10 with 5
            // visible out of 15 gives true, but 10 with 4 visible gives false.
            IsOnBottom = firstVisibleItem + visibleItemCount == totalItemCount;
        }

        public void OnScrollStateChanged(AbsListView view, ScrollState scrollState)
        {
            if (Adapter.IsFetching)
                return;
            // Paging waits for scrolling to settle. Reaching the bottom during a fling does not
            // load until the list is idle.
            if(scrollState == ScrollState.Idle && IsOnBottom)
            {
                Adapter.NextPage();
                // Scrolls to the last index the adapter reports right after NextPage returns.
                SmoothScrollToPosition(Adapter.Count -  1);
            }
        }
    }
}
