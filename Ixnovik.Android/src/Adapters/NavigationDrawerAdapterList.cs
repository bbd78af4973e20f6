/*
 * Plain BaseAdapter for the navigation drawer: each row shows an item's icon, its title and, when
 * enabled, a notification count. Items must be assigned before the list asks for Count or for
 * rows.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;

namespace Ixnovik.Android.Adapters
{
	public class NavigationDrawerAdapterList : BaseAdapter
    {
		public Context Context
		{
			get;
			internal set;
		}
		public List<NavigationDrawerItem> Items
		{
			get; set;
		}

		public NavigationDrawerAdapterList(Context context)
		{
			Context = context;
		}

		public override Java.Lang.Object GetItem(int position)
		{
			return Items[position];
		}

		public override long GetItemId(int position)
		{
			// Positions double as ids.
			return position;
		}

		public override int Count
		{
			get
			{
				return Items.Count;
			}
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			// A row is inflated only when Android passes no recycled convertView to reuse.
			if (convertView == null)
			{
				convertView = ((LayoutInflater)Context.GetSystemService(Context.LayoutInflaterService)).Inflate(Resource.Layout.drawer_list_item, null);
			}

			NavigationDrawerItem item = Items[position];

			var icon = convertView.FindViewById<ImageView>(Resource.Id.drawer_item_image_icon);
			var title = convertView.FindViewById<TextView>(Resource.Id.drawer_item_title);
			var counter = convertView.FindViewById<TextView>(Resource.Id.notification_counter);

			icon.SetImageResource(item.Icon);
			title.Text = item.Title;

			if (!item.IsCounterVisible )
			{
				// Hidden counters are collapsed with Gone, so they take no space in the row.
				counter.Visibility = ViewStates.Gone;
			}
			else
			{
				counter.Text = item.Count.ToString();
			}

			// Keeps the counter text in step with Count: each PropertyChanged from the item
			// rewrites it. A handler is added on every GetView call.
			item.PropertyChanged += (sender, e)=>
			{
				counter.Text = item.Count.ToString();
			};

			return convertView;
		}
	}
}
