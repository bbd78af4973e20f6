using System;
using System.Collections.Generic;
using Cirrious.MvvmCross.ViewModels;

namespace Ixnovik.Core
{
	/// <summary>
	/// Source of a SearchableListViewModel: its items, its add action and what happens on a pick.
	/// </summary>
	public interface ISearchProvider
	{
		IEnumerable<BaseCellViewModel> Search(string term);

		int Count { get; }

		Type ReceivePostSaveFrom { get; }

		Action AddAction { get; }

		Action<BaseCellViewModel> OnItemSelected { get; }

		Action<IMvxViewModel> OnItemAdded { get; }

		bool CloseOnItemAdded { get; }

		bool ToggleList { get; }

		string FirstSegmentTitle { get; }

		string SecondSegmentTitle { get; }

		bool SearchOnItemAdded { get; }

		void Toggled();
	}
}
