/*
 * Full-screen list picker opened by BaseDynamicListFieldRenderer. It reads that renderer from the
 * static CurrentField, builds a vertical layout holding a toolbar, a loading view, an empty
 * message and an IndexedListView, and feeds the field's Source into the list's IndexedAdapter. A
 * data observer switches between list and empty message, and hides the loading view, whenever the
 * adapter reports a change. Tapping an item turns the list position into an index by subtracting
 * the section number, writes that index to the renderer, and closes the activity.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using System;
using static Android.Widget.AdapterView;
using Android.Database;
using CustomForms.Core.Fields;

namespace CustomForms.Droid
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait,
        LaunchMode = LaunchMode.SingleTask, Label = "", 
        AlwaysRetainTaskState = true)]
    public class DynamicListActivity : ActionBarActivity, IOnItemClickListener, View.IOnClickListener
    {
        protected LinearLayout root;
		protected IndexedListView list;
        protected View loadingItem;
        protected View emptyMessage;

        /// <summary>
        /// The renderer sets this right before starting the activity. It must be non-null when
        /// SetupDataSource and OnItemClick run, and OnDestroy clears it.
        /// </summary>
        public static BaseDynamicListFieldRenderer CurrentField { get; set; }

        /// <summary>
        /// Forwards the adapter's change notifications to a callback, after the base handling.
        /// </summary>
        internal class DataObserver : DataSetObserver
        {
            protected Action DataChanged;

            public DataObserver(Action callback)
            {
                DataChanged = callback;
            }

            public override void OnChanged()
            {
                base.OnChanged();
                DataChanged();
            }
        }

        void View.IOnClickListener.OnClick(View v)
        {
            // Any view that uses this activity as its click listener behaves like the back button.
            OnBackPressed();
        }

        private void SetLayout()
        {
            var lp = new LinearLayout.LayoutParams (ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            root = new LinearLayout (this) {
                LayoutParameters = lp,
                Orientation = Orientation.Vertical
            };

            var layoutInflater = LayoutInflater.From (this);
			var toolbar = layoutInflater.Inflate (Resource.Layout.default_toolbar, null);
			loadingItem = layoutInflater.Inflate (Resource.Layout.loading_item, null);
            // The loading view starts visible and the empty message hidden until the first data
            // change arrives.
            loadingItem.Visibility = ViewStates.Visible;
            emptyMessage = layoutInflater.Inflate(Resource.Layout.list_empty_message, null);
            emptyMessage.Visibility = ViewStates.Gone;

			root.AddView (toolbar);
			root.AddView (loadingItem);
            root.AddView (emptyMessage);
            this.SetContentView (root);
            // Runs after SetContentView so the list is appended to root below the other views.
            SetupDataSource ();
        }

        private async void SetupDataSource()
        {
			var lp = new ViewGroup.LayoutParams (ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

			list = new IndexedListView (this) {
				LayoutParameters = lp
            };

            list.OnItemClickListener = this;
			root.AddView (list);

			var adapter = list.Adapter as Adapters.IndexedAdapter;
            // The observer is registered before SetItemsSource so the first change notification is
            // not missed.
            adapter.RegisterDataSetObserver(new DataObserver(RefreshLayout));

			var items = (CurrentField.Field as BaseDynamicListField).Source;
			adapter.SetItemsSource(items);
        }

        private void RefreshLayout()
        {
            // Visibility is changed on the UI thread, whichever thread the adapter notified from.
            RunOnUiThread(() => {
                loadingItem.Visibility = ViewStates.Gone;
                if (list.Adapter.Count > 0) {
                    list.Visibility = ViewStates.Visible;
                    emptyMessage.Visibility = ViewStates.Gone;
                } else {
                    list.Visibility = ViewStates.Gone;
                    emptyMessage.Visibility = ViewStates.Visible;
                }
            });   
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetLayout();
        }

        protected override void OnDestroy ()
        {
            // Clearing the static reference stops it from holding the renderer after the activity
            // is gone.
            CurrentField = null;
            base.OnDestroy ();
        }

        #region IOnItemClickListener implementation

        void IOnItemClickListener.OnItemClick(AdapterView parent, View view, int position, long id)
        {
			var adapter = list.Adapter as Adapters.IndexedAdapter;
            var section = adapter.GetSectionForPosition(position);
			// Worked example: position 5 in section 2 gives index 5 - 2 = 3.
			var selectedIndex = position - section;

			CurrentField.SelectedIndex = selectedIndex;

			this.Finish();
        }
        #endregion
    }
}
