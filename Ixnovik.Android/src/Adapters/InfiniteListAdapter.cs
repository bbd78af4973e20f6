/*
 * Paging list adapter. It keeps the first IPaginator it is given as items source and relays that
 * paginator's page changes through OnPageChanged. NextPage shows a loading row by appending the
 * inflated loading view as an extra item. It then, on a background task, asks the paginator for
 * the next page and reassigns the paginator as source, which replaces the placeholder. Every
 * source change is marshalled to the UI thread through the Context activity.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Binding.Droid.Views;
using Ixnovik.Core;
using Ixnovik.Core.Collections;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Ixnovik.Android.Adapters
{
	public class InfiniteListAdapter : MvxAdapter
	{
		public const int VIEW_TYPE_LOADING = 0;
		public const int VIEW_TYPE_NORMAL = 1;

        internal View loadingView;
		public bool IsFetching
		{
			get;
			internal set;
		}

		internal IPaginator _paginator;
		private IPaginator Paginator
		{
			get
			{
				return _paginator;
			}
		}

		public event PageChangedDelegate OnPageChanged = delegate {  };

		public InfiniteListAdapter(Context context) : base(context)
		{
			var inflater = LayoutInflater.From(Context);
			loadingView = inflater.Inflate(Resource.Layout.listview_row_loading_layout, null);
		}

		protected override void SetItemsSource(IEnumerable value)
		{
			(Context as Activity).RunOnUiThread(() => 
				{
					base.SetItemsSource(value);
					// Only the first paginator is captured and subscribed; later assignments keep
					// using it.
					if(value is IPaginator && _paginator == null)
					{
						_paginator = value as IPaginator;
						_paginator.OnPageChanged += page => OnPageChanged(page);
					}
				});
		}

		public void NextPage()
		{
			var currentItems = ItemsSource.Cast<object>().ToList();
			currentItems.Add(loadingView);
			ItemsSource = currentItems;


			Task.Run(new System.Action(()=>
				{
					IsFetching = true;

					Paginator.NextPage();
					// Setting ItemsSource from the worker goes back through SetItemsSource, which
					// posts to the UI thread.
					ItemsSource = Paginator;

					IsFetching = false;
				}));
		}

		public override int GetItemViewType(int position)
		{
			var item = GetRawItem(position);

			if (item is string)
			{
				return VIEW_TYPE_LOADING;
			}

			return VIEW_TYPE_NORMAL;
		}

		protected override View GetBindableView(View convertView, object dataContext, int templateId)
		{
			// The placeholder item is the loading view itself, so it is returned as is, without
			// binding.
			if (dataContext == loadingView)
			{
				return loadingView;
			}

			return base.GetBindableView(convertView, dataContext, templateId);
		}

		public override int ViewTypeCount
		{
			get
			{
				return 2;
			}
		}
    }
}
