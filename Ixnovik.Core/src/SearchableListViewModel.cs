/*
 * Drives a searchable, selectable list whose data and behaviour come from an ISearchProvider
 * resolved from the container. Typed text goes through LoadItems into a SearchDebounce that later
 * calls Search. Toggles and post-save reloads instead run Search at once on a background task.
 * Search fills Items and sets the IsFetching, IsEmpty and ShowLimitMessage flags that together
 * decide ShowList. Selecting an item hands it to the provider and closes the view. When the
 * provider asks to close after an add, PostSaveReceiver only marks IsNewItemAdded and OnShow does
 * the closing.
 */
using System;
using System.Windows.Input;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.CrossCore;
using Ixnovik.Core.Shared;
using Ixnovik.Core.Search;
using Ixnovik.Core.Providers;

namespace Ixnovik.Core
{
	public class SearchableListViewModel : BaseViewModel
	{
		private SearchDebounce searchDebounce;

		IEnumerable<BaseCellViewModel> _items = null;
		bool isFetching = false;
		bool showLimitMessage = false;
		bool isEmpty = false;
		string SearchText { get; set; } = "";
		ISearchProvider searchProvider;
		public bool IsNewItemAdded { get; private set; }
		public bool CloseOnItemAdded => searchProvider.CloseOnItemAdded;

		public IEnumerable<BaseCellViewModel> Items {
			get
			{
				// Replaces null with an empty list so the getter never returns null; this
				// replacement raises no change notification.
				_items = _items ?? new List<BaseCellViewModel>();				
				return _items;
			}
			set
			{
				_items = value;
				RaisePropertyChanged(() => Items);
			}
		}

		// Add Item
		public Action AddAction => searchProvider.AddAction;
		public ICommand AddCommand => new MvxCommand(searchProvider.AddAction);
		public bool ShowAddButton => searchProvider.AddAction != null;
		public bool IsFetching 
		{
			get { return isFetching; }
			set { 
				isFetching = value;
				RaisePropertyChanged(() => IsFetching);
			}
		}
		public bool ToggleList => searchProvider.ToggleList;
		public string FirstSegmentTitle => searchProvider.FirstSegmentTitle;
		public string SecondSegmentTitle => searchProvider.SecondSegmentTitle;

		public bool ShowLimitMessage
		{
			get { return showLimitMessage; }
			set { 
				showLimitMessage = value;
				RaisePropertyChanged(() => ShowLimitMessage);
			}
		}

		public string EmptyListMessage => Localization.LocalizeText("empty_list_message");
		/// <summary>
		/// When true, searches shorter than two characters show the limit message instead of
		/// results.
		/// </summary>
		public bool IsLimitExceed => searchProvider.Count > Constants.Views.LIST_LIMIT_DISPLAY;
		public string LimitMessage => Localization.LocalizeText("limit_list_message").FormatString(Constants.Views.LIST_LIMIT_DISPLAY);
		/// <summary>
		/// Derived from three flags whose setters do not raise it, so Search raises it explicitly
		/// after changing them.
		/// </summary>
		public bool ShowList => !IsEmpty && !IsFetching && !ShowLimitMessage;

		public bool IsEmpty 
		{
			get { return isEmpty; }
			set { 
				isEmpty = value;
				RaisePropertyChanged(() => IsEmpty);
			}
		}

		public SearchableListViewModel ()
		{
			searchProvider = Mvx.Resolve<ISearchProvider>();
			// Created before LoadItems below, which calls Set on it.
			searchDebounce = new SearchDebounce (() => Search ());
			IsNewItemAdded = false;
			// With too many items the list starts empty behind the limit message; otherwise an
			// empty-text search is queued through the debounce.
			if (IsLimitExceed) {
				ShowLimitMessage = true;
			}
			else
			{
				LoadItems ("");
			}
		}

		public override void OnCreate ()
		{
			base.OnCreate ();

			if(searchProvider.ReceivePostSaveFrom != null)
			{
				ConnectPostSave(PostSaveReceiver, searchProvider.ReceivePostSaveFrom);
			}
		}

		public void ToggledItemsSource()
		{
			searchProvider.Toggled();
			ReloadItemsImmediately ();
		}

		public void ReloadItemsImmediately ()
		{  
			// Runs Search on a background task without waiting for the debounce.
			Task.Factory.StartNew(() => Search());
		}

		public void LoadItems (string searchText)
		{
			SearchText = searchText;
			searchDebounce.Set ();
		}

		void Search ()
		{
			// With the limit exceeded, text "" or "a" clears the list and shows the limit message.
			// Without the limit, a single character only clears the list, and empty text goes on
			// to the provider.
			if (IsLimitExceed && SearchText.Length < 2)
			{
				// Prompt to title search
				Items = new List<BaseCellViewModel> ();
				ShowLimitMessage = true;
				return;
			}

			if (SearchText.Length == 1) {
				Items = new List<BaseCellViewModel> ();
				return;
			}

            try
            {
				// The flags are reset before the provider call so the view shows the fetching
				// state; IsEmpty is then recomputed from the returned items.
				ShowLimitMessage = false;
                IsFetching = true;
				IsEmpty = false;
                RaisePropertyChanged(() => ShowList);
                Items = searchProvider.Search(SearchText);
                IsFetching = false;
				IsEmpty = Items.Count() == 0;
				RaisePropertyChanged(() => ShowList);
            }
            catch (Exception ex)
            {
                Mvx.Error($"SearchableListViewModel.LoadItems : {ex.ToString()}");
                throw ex;
            }

		}

		public ICommand SelectItem => new MvxCommand<BaseCellViewModel>(DoSelectItem);		

		/// <summary>
		/// The provider handles the selection before this view model closes.
		/// </summary>
		private void DoSelectItem(BaseCellViewModel item)
		{
			searchProvider.OnItemSelected(item);
			Close (this);
		}

		/// <summary>
		/// Runs after a connected save. Depending on the provider, it may pass on the saved view
		/// model, search again, or mark the list for closing.
		/// </summary>
		public void PostSaveReceiver(IMvxViewModel viewModel)
		{
			if(searchProvider.OnItemAdded != null)
			{
				searchProvider.OnItemAdded(viewModel);
			}

			if(searchProvider.SearchOnItemAdded)
			{
				ReloadItemsImmediately();
			}

			if(searchProvider.CloseOnItemAdded)
			{
				// Only the flag is set here; OnShow closes the view when it is next shown.
				IsNewItemAdded = true;
			}
		}

		public override void OnShow ()
		{
			base.OnShow ();
			if (IsNewItemAdded && searchProvider.CloseOnItemAdded)
			{
				Close (this);
			}
		}

	}
}
