using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Ixnovik.Core.Collections
{
	/// <summary>
	/// Page is the number of the page the next NextPage loads, from 0; loadData reads it (with
	/// ItemsPerPage) to ask for that page. A load that gives nothing (null or no items) leaves Page
	/// where it is, so the same page is asked for again.
	/// </summary>
	public class Paginator<T> : IPaginator, IEnumerable<T>
	{
		readonly Func<ICollection<T>> loadData;
		readonly List<T> items = new List<T>();
		readonly object pageLock = new object();

		public event PageChangedDelegate OnPageChanged;

		public Paginator(int itemsPerPage, Func<ICollection<T>> loadData)
		{
			ItemsPerPage = itemsPerPage;
			this.loadData = loadData;
		}

		public int Page { get; private set; }

		public int ItemsPerPage { get; private set; }

		public void NextPage()
		{
			int page;
			lock (pageLock)
			{
				var loaded = loadData();
				if (loaded == null || loaded.Count == 0)
				{
					return;
				}

				lock (items)
				{
					items.AddRange(loaded);
				}
				page = ++Page;
			}

			OnPageChanged?.Invoke(page);
		}

		public IEnumerator<T> GetEnumerator()
		{
			lock (items)
			{
				return items.ToArray().AsEnumerable().GetEnumerator();
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
