/*
 * Feeds a list view with items split into first-letter groups, each preceded by a header row, and
 * lets a fast-scroll index jump between the groups. SetItemsSource builds a flat list of headers
 * and items along with a key-to-position map and a section array. The ISectionIndexer methods read
 * that map and array, while Count, the indexer and GetView read the flat list. Header rows and
 * item rows inflate different layouts, and item rows get a separator view added on a later pass of
 * the UI message loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Widget;
using Java.Lang;
using CustomForms.Droid.Extensions;

namespace CustomForms.Droid.Adapters
{
    public class IndexedAdapter : BaseAdapter<object>, ISectionIndexer
    {
        /// <summary>
        /// View type ids returned by GetItemViewType; they must stay between 0 and ViewTypeCount
        /// minus one.
        /// </summary>
        public const int VIEW_TYPE_HEADER = 0;
        public const int VIEW_TYPE_NORMAL = 1;
        /// <summary>
        /// Placeholder row for a group; its ToString yields the key, so GetView shows the letter
        /// the same way it shows an item's text.
        /// </summary>
        internal class HeaderItem
        {
            public string Key { get; protected set; }
            
            public HeaderItem(string key)
            {
                Key = key;
            }
            
            public override string ToString()
            {
                return Key;
            }
        }
        /// <summary>
        /// Runs one callback on the AsyncTask worker thread and the other afterwards on the UI
        /// thread; null is returned because no result passes between them.
        /// </summary>
        internal class LoadItemsTask : AsyncTask
        {
            internal Action doInBackground;
            internal Action onPostExecute;

            public LoadItemsTask(Action doInBackgroundCallback, Action onPostExecuteCallback)
            {
                doInBackground = doInBackgroundCallback;
                onPostExecute = onPostExecuteCallback;
            }

            protected override Java.Lang.Object DoInBackground(params Java.Lang.Object[] @params)
            {
                doInBackground();
                return null;
            }

            protected override void OnPostExecute(Java.Lang.Object result)
            {
                onPostExecute();
            }
        }
        /// <summary>
        /// Filled by SetItemsSource and null until then, so the section methods need that call
        /// first.
        /// </summary>
        internal Dictionary<string, int> sectionToPosition;
        internal Java.Lang.String[] sections;
        protected Context Context { get; set; }
        /// <summary>
        /// Bound to the looper of the thread that constructs the adapter; used to defer separator
        /// insertion until after GetView returns.
        /// </summary>
        internal Handler handler = new Handler();
        
        /// <summary>
        /// Starts empty so Count is 0 before any items are set.
        /// </summary>
        private IEnumerable<object> itemsSource;


        public IndexedAdapter(Context context)
        {
            Context = context;
            itemsSource = Array.Empty<object>();
        }

        /// <summary>
        /// Puts a HeaderItem before each group of items sharing a first letter and maps each
        /// header key to its position; with groups A (2 items) and B (3), A sits at 0 and B at 3.
        /// Items with the same header are expected to be adjacent, as in a sorted list.
        /// </summary>
        public void SetItemsSource(IEnumerable<object> items)
        {
            var newItems = new List<object>();
            var positions = new Dictionary<string, int>();

            // A null sequence clears the list, the same as an empty one.
            foreach (var item in items ?? Enumerable.Empty<object>())
            {
                var key = GetGroupHeader(item);
                // The first item of a new key records the header's index before the header is
                // added, so the key maps to the header row itself rather than to its first item.
                if (!positions.ContainsKey(key))
                {
                    positions.Add(key, newItems.Count);
                    newItems.Add(new HeaderItem(key));
                }
                newItems.Add(item);
            }

            sectionToPosition = positions;
            // Java strings are needed because GetSections hands Java objects to the fast-scroll
            // view.
            sections = positions.Keys.Select(key => new Java.Lang.String(key)).ToArray();
            itemsSource = newItems;
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Takes the first character. Anything that is not a letter groups under "#", and letters
        /// lose their accents and are upper-cased, so "é" and "E" share the header "E".
        /// </summary>
        private string GetGroupHeader(object item)
        {
            string groupHeader = item.ToString().Substring(0, 1);

            if (!char.IsLetter(groupHeader, 0))
                groupHeader = "#";

            return groupHeader.RemoveDiacritics().ToUpper();
        }

        public int GetPositionForSection(int sectionIndex)
        {
            // The keys are read in the same enumeration order that built the sections array, so
            // index n here matches sections[n].
            List<string> keyList = sectionToPosition.Keys.ToList();
            if (keyList.Count == 0)
            {
                return 0;
            }
            string key = keyList[sectionIndex];
            return sectionToPosition[key];
        }

        /// <summary>
        /// Counts the groups whose header row is at or before the given position, stopping at the
        /// first group that lies beyond it.
        /// </summary>
        public int GetSectionForPosition(int position)
        {
            int index = 0;

            foreach (var key in sectionToPosition)
            {
                if (key.Value > position)
                {
                    break;
                }

                index++;
            }

            return index;
        }

        public Java.Lang.Object[] GetSections()
        {
            return sections;
        }

        public override int GetItemViewType(int position)
        {
            var item = itemsSource.ElementAt(position);

            if (item.GetType() == typeof(HeaderItem))
            {
                return VIEW_TYPE_HEADER;
            }

            return VIEW_TYPE_NORMAL;
        }

        public override int ViewTypeCount
        {
            get { return 2; }
        }


        public override int Count => itemsSource.Count();

        /// <summary>
        /// Header and item rows each get their own layout, chosen by the header type check in
        /// GetItemViewType.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var inflater = LayoutInflater.From(Context);
            
            int viewType = GetItemViewType(position);
            View view;

            if(viewType == VIEW_TYPE_HEADER)
            {
                view = inflater.Inflate(Resource.Layout.custom_list_item_header, parent, false);
            }
            else
            {
                view = inflater.Inflate(Resource.Layout.custom_searchable_list_item, parent, false);

                // Only item rows get a separator; header rows keep their layout as inflated.
                AddSeparator(view);
            }

            // Both layouts are expected to have a ViewGroup root whose first child is a TextView;
            // it shows the item's ToString, or the letter for headers.
            var vg = view as ViewGroup;

            var tv = vg.GetChildAt(0) as TextView;
            tv.Text = GetItem(position).ToString();

            return view;
        }

        /// <summary>
        /// Posting delays the insertion until the current message finishes and the view has been
        /// returned. The lookup by id skips rows that already hold a separator, so a row never gets
        /// two.
        /// </summary>
        private void AddSeparator(View v)
        {
            handler.Post(() =>
            {
                if (v.FindViewById(Resource.Id.custom_form_list_item_separator) != null)
                {
                    return;
                }

                var vg = v as ViewGroup;
                var inflater = LayoutInflater.From(Context);

                var separator = inflater.Inflate(Resource.Layout.custom_form_list_item_separator, vg, false);

                // Full width and aligned to the parent's bottom, which only takes effect when the
                // row's root is a RelativeLayout.
                var lp = new RelativeLayout.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.WrapContent);
                lp.AddRule(LayoutRules.AlignParentBottom);
                vg.AddView(separator, lp);
            });
        }

        public override object this[int position] => itemsSource.ElementAt(position);

        /// <summary>
        /// Positions double as ids, so ids shift whenever SetItemsSource changes the list.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }
    }
}
