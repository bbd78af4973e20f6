/*
 * Turns a flat MvvmCross item list into an indexed list for a fast-scroll ListView. SetItemsSource
 * inserts a header string before each run of items that share a first letter, records each
 * header's row in sectionToPosition and exposes the headers through the ISectionIndexer methods.
 * Header rows and item rows are told apart by whether the row object is a string, which picks both
 * the view type and the layout. Item rows get a separator view, added after layout through the
 * handler.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Widget;
using Cirrious.MvvmCross.Binding.Binders;
using Cirrious.MvvmCross.Binding.Droid.Binders;
using Cirrious.MvvmCross.Binding.Droid.Views;
using Cirrious.MvvmCross.Binding.JavaResourceWrapper;
using CustomForms.Droid.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Ixnovik.Android.Adapters
{
    public class IndexedAdapter : Cirrious.MvvmCross.Binding.Droid.Views.MvxAdapter, ISectionIndexer
    {
		public const int VIEW_TYPE_HEADER = 0;
		public const int VIEW_TYPE_NORMAL = 1;

		/// <summary>
		/// Maps each header to the row where it sits in the expanded list. Keys follow the order in
		/// which sections were added, which is also the order of the sections array.
		/// </summary>
		internal Dictionary<string, int> sectionToPosition;
		internal Java.Lang.String[] sections;
		internal Handler handler = new Handler();
        public IndexedAdapter(Context context) : base(context)
		{
			
		}

		protected override void SetItemsSource(IEnumerable list)
		{
			// Rebuilt on every assignment, including null, so sections from a previous list never
			// survive.
			sectionToPosition = new Dictionary<string, int>();
			int position = 0;
			int sectionIndex = 0;

			if (list == null)
			{
				base.SetItemsSource(null);
				return;
			}

			var newItems = new List<object>();
			var items = list.Cast<object>();

			var alphabeticalList = items.GroupBy(item => GetGroupHeader(item));
			// For "Anna","Alex","Bob" this gives A→2 and B→1. The loop below takes items by a
			// running offset, so items must already arrive ordered by header for each run to match
			// its count.
			var itemCountPerHeader = alphabeticalList.ToDictionary(groupKey => groupKey.Key, groupKey => items.Count(item => GetGroupHeader(item) == groupKey.Key));

			foreach (var kvp in itemCountPerHeader)
			{
				newItems.Add(kvp.Key);

				newItems.AddRange(items.Skip(position).Take(kvp.Value));
				// A header's row is the items before it plus the headers before it: A lands at 0
				// and B at 2+1=3, giving the rows "A",Anna,Alex,"B",Bob.
				sectionToPosition.Add(kvp.Key, position + sectionIndex++);
				position += kvp.Value;
			}

			sections = sectionToPosition.Keys.Select(item => new Java.Lang.String(item)).ToArray();
			base.SetItemsSource(newItems);
		}

		private string GetGroupHeader(object item)
		{
			// Any first character that is not a letter, such as a digit, goes under "#".
			string identifier = item.ToString().Substring(0, 1);
			if(!Char.IsLetter(identifier, 0))
			{
				identifier = "#";
			}

			return identifier.RemoveDiacritics().ToUpper();
		}

		public int GetPositionForSection(int sectionIndex)
		{
			var keyList = sectionToPosition.Keys.ToList();
			// With no sections, every index maps to row 0.
			if (keyList.Count == 0)
			{
				return 0;
			}
			var key = keyList[sectionIndex];
			return sectionToPosition[key];
		}

		/// <summary>
		/// Returns the index of the last section whose header lies at or before the position; with
		/// headers at 0 and 3, position 4 gives 1.
		/// </summary>
		public int GetSectionForPosition(int position)
		{
			int sectionIndex = 0;
			foreach (KeyValuePair<string, int> kvp in sectionToPosition)
			{
				if (kvp.Value > position)
				{
					break;
				}
				sectionIndex++;
			}
			return Math.Max(0, sectionIndex - 1);
		}

		public Java.Lang.Object[] GetSections()
		{
			return sections;
		}


		public override int GetItemViewType(int position)
		{
			// The inserted headers are strings, so any string row is typed as a header.
			var item = GetRawItem(position);

			if (item is string)
			{
				return VIEW_TYPE_HEADER;
			}

            return VIEW_TYPE_NORMAL;
		}

		public override int ViewTypeCount
		{
			get
			{
				return 2;
			}
		}

		protected override View GetBindableView(View convertView, object dataContext, int templateId)
		{
			View finalView;

			if (dataContext is string)
			{
				// Header strings always use the header layout and ignore templateId.
				finalView = base.GetBindableView(convertView, dataContext, Resource.Layout.listview_row_header_layout);
			}
			else
			{
				finalView = base.GetBindableView(convertView, dataContext, templateId);
				AddSeparator(finalView);
			}

			return finalView;
		}

		void AddSeparator(View v)
		{
			// Posted to the handler so it runs after the row's view hierarchy exists. The check
			// for an existing separator keeps a recycled row from getting a second one.
			handler.Post(() =>
			{
				var exists = v.FindViewById(Resource.Id.separator);

				if (exists != null)
				{
					return;
				}

				// Expects the row's first child to be a ViewGroup laid out as a RelativeLayout,
				// because the separator is pinned with a RelativeLayout bottom rule.
				var viewgroup = (v as ViewGroup).GetChildAt(0) as ViewGroup;

				var separatorView = LayoutInflater.From(Context).Inflate(Resource.Layout.listview_separator, viewgroup, false);
				var lp = new RelativeLayout.LayoutParams(separatorView.LayoutParameters);
				lp.AddRule(LayoutRules.AlignParentBottom);
				viewgroup.AddView(separatorView, lp);
			});
		}
    }
}
