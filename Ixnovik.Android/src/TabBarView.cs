/*
 * Main screen built around a navigation drawer of seven entries. Selecting an entry creates a new
 * fragment and view model from the entry's types, swaps it into content_frame and records it as
 * CurrentFragment. CurrentFragment drives the title, the action bar menu, back handling and the
 * menu actions, which run commands on its view model. The drawer, its items, counter bindings and
 * the hamburger toggle are rebuilt on every OnStart; the click handler and adapter are dropped on
 * OnStop. A "displayTab" value from the view model or a new intent picks the initial screen.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Cirrious.MvvmCross.Binding.BindingContext;
using Ixnovik.Android.Adapters;
using Ixnovik.Android.Fragments;
using Ixnovik.Android.ExtensionMethods;
using CustomForms.Droid.Extensions;
using Ixnovik.Core;
using Ixnovik.Core.Shared;

namespace Ixnovik.Android
{
	[Activity(
	    ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait,
	    LaunchMode = global::Android.Content.PM.LaunchMode.SingleTop,
	    AlwaysRetainTaskState = true)]
	public class TabBarView : MvxActionBarActivity
	{
        #region Instance variables
        ListView _drawerList;
        DrawerLayout _drawer;

        /// <summary>
        /// Created in SetupDrawer; OnConfigurationChanged and OnOptionsItemSelected use it without
        /// a null check, so they expect OnStart to have run.
        /// </summary>
        IxnovikActionBarDrawerToggle _drawerToggle;

        /// <summary>
        /// Null before the first OnStart and after OnStop; OnNewIntent uses this to skip ShowTab
        /// while the drawer is not set up.
        /// </summary>
        NavigationDrawerAdapterList menuAdapter;

        /// <summary>
        /// Kept as a field so back navigation can reselect the appointments screen.
        /// </summary>
        NavigationDrawerItem	AppointmentsNavigationItem;
        #endregion
        #region Public Properties
        public new TabBarViewModel ViewModel
        {
            get { return base.ViewModel as TabBarViewModel; }
            set { base.ViewModel = value; }
        }

        /// <summary>
        /// Set only by SelectItem; stays null until the first selection, which lets ShowTab tell a
        /// fresh start from a restart.
        /// </summary>
        MvxBaseFragment CurrentFragment { get; set; }
        #endregion
        #region Life cycle
        protected override void OnViewModelSet()
		{
			base.OnViewModelSet();

			SetContentView(Resource.Layout.TabBarView);
		}

		protected override void OnStart()
		{
			base.OnStart();

			// Binding del drawer.
			_drawerList = FindViewById<ListView>(Resource.Id.left_drawer);
			// Subscribed on each start and removed in OnStop, so the handler is never attached
			// twice.
			_drawerList.ItemClick += HandleDrawerItemClick;

			SetupDrawer();
		}

		protected override void OnStop()
		{
			base.OnStop();
			_drawerList.ItemClick -= HandleDrawerItemClick;
			// The next OnStart builds a new adapter and item set.
			menuAdapter = null;
		}

		public override void OnBackPressed()
		{
			// Back on the appointments screen backgrounds the app; on any other screen it returns
			// to appointments.
			var shouldMoveTaskToBack = CurrentFragment is AppointmentsFragment;
			if (shouldMoveTaskToBack)
			{
				MoveTaskToBack(true);
			}
			else
			{
				SelectItem(AppointmentsNavigationItem);
			}
		}

        #endregion

        #region Asignar los botones de la actionbar desde el menu
        public override bool OnPrepareOptionsMenu(IMenu menu)
		{
			// The menu is rebuilt for the current fragment each time; SelectItem's
			// InvalidateOptionsMenu triggers this method.
			menu.Clear();
			if (CurrentFragment is AppointmentsFragment)
			{
				this.MenuInflater.Inflate(Resource.Menu.AppointmentsActions, menu);
			}
			else if (CurrentFragment is SuggestionsFragment)
			{
				// No actions yet.
			}
			else if (CurrentFragment is FeedFragment)
			{
				SetupFeedActionsMenu(menu);
			}
			else if (CurrentFragment is CompaniesFragment)
			{
				this.MenuInflater.Inflate(Resource.Menu.Companies, menu);
			}
			else if (CurrentFragment is MapFragment)
			{
				// No actions yet.
			}
			else if (CurrentFragment is SettingsFragment)
			{
				// No actions yet.
			}

			// Returning true lets the menu show even when nothing was inflated.
			return true;
		}

		private void SetupCompanySearch(IMenuItem item)
		{
			var vm = CurrentFragment.ViewModel as CompaniesViewModel;
			var search = MenuItemCompat.GetActionView(item).JavaCast<global::Android.Support.V7.Widget.SearchView>();
			// Each text change writes the query straight to the companies view model's Search.
			search.QueryTextChange += (object sender, global::Android.Support.V7.Widget.SearchView.QueryTextChangeEventArgs e) => vm.Search = e.NewText;
		}

		/// <summary>
		/// These helpers run a parameterless command on the current fragment's model; the cast
		/// yields null when that model is of another type.
		/// </summary>
		private void NewCompany()
		{
			(CurrentFragment.ViewModel as CompaniesViewModel).NewCompany.Execute(null);
		}

		private void NewAppointment()
		{
			(CurrentFragment.ViewModel as AppointmentsViewModel).NewAppointment.Execute(null);
		}

        private void ShowGimmeBreakOptions()
		{
			(CurrentFragment.ViewModel as AppointmentsViewModel).ShowGimmeBreak.Execute(null);
		}

        #endregion
        #region Setup de Drawer
        private void SetupDrawer()
		{
			_drawer = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);

			// Only the appointments and suggestions entries show counters.
			AppointmentsNavigationItem =
			    MakeItem("appointments_bar_item", Resource.Drawable.Calendario_agenda, typeof(AppointmentsFragment), typeof(Core.AppointmentsViewModel));
			AppointmentsNavigationItem.IsCounterVisible = true;
			var suggestionsNavigationItem =
			    MakeItem("suggestions_bar_item", Resource.Drawable.Clip_pendientes, typeof(SuggestionsFragment), typeof(Core.SuggestionsViewModel));
			suggestionsNavigationItem.IsCounterVisible = true;

			var activitiesNavigationItem = MakeItem("activities_bar_item", Resource.Drawable.Icono_actividades, typeof(FeedFragment), typeof(Core.FeedViewModel));
			var companiesNavigationItem = MakeItem("companies_bar_item", Resource.Drawable.Contactos_empresas, typeof(CompaniesFragment), typeof(Core.CompaniesViewModel));
			var mapNavigationItem = MakeItem("map_bar_item", Resource.Drawable.Navegador_mapa, typeof(MapFragment), typeof(Core.MapViewModel));
			var myProgressNavigationItem = MakeItem("my_progress_bar_item", Resource.Drawable.Estadisticas_resultados, typeof(MyProgressFragment), typeof(Core.MyProgressViewModel));

			var settingsNavigationItem = MakeItem("settings_bar_item", Resource.Drawable.Configuracion_general, typeof(SettingsFragment), typeof(Core.SettingsViewModel));

			// Bindings for counters
			var set = this.CreateBindingSet<TabBarView, TabBarViewModel>();
			// One-way bindings write the view model counts into each item's Count, which then
			// raises PropertyChanged.
			set.Bind(AppointmentsNavigationItem).For(item => item.Count).To(vm => vm.AppointmentsCount);
			set.Bind(suggestionsNavigationItem).For(item => item.Count).To(vm => vm.SuggestionsCount);
			set.Apply();

			// List order fixes the positions used by ShowTab: 0 is appointments and 5 is my
			// progress.
			var items = new List<NavigationDrawerItem>
			{
				AppointmentsNavigationItem,
				suggestionsNavigationItem,
				activitiesNavigationItem,
				companiesNavigationItem,
				mapNavigationItem,
				myProgressNavigationItem,
				settingsNavigationItem
			};

			menuAdapter = new NavigationDrawerAdapterList(this) { Items = items };
			_drawerList.Adapter = menuAdapter;

			// Runs before the toggle exists; selection only needs _drawer and the adapter, both
			// set above.
			ShowTab();

			// The hamburger button
			_drawerToggle = new IxnovikActionBarDrawerToggle(this,
					 _drawer,
					 Resource.String.menu_open,
					 Resource.String.menu_close);

			// Registering the toggle as drawer listener lets drawer slides drive the hamburger
			// icon.
			_drawer.SetDrawerListener(_drawerToggle);

			// Counters refresh only once the drawer is fully open, not during the slide.
			_drawerToggle.DrawerOpened += (s, e) => {
				// If we execute this during the animation, it will be a mess.
				ViewModel.UpdateCounters();
			};

			// Aligns the hamburger icon with the drawer's current open or closed state.
			_drawerToggle.SyncState();

			SupportActionBar.SetDisplayHomeAsUpEnabled(true);
			SupportActionBar.SetHomeButtonEnabled(true);
		}

		/// <summary>
		/// "my_progress" selects position 5 once and is then cleared. Otherwise appointments is chosen only when no
		/// screen is shown yet, so a restart keeps the current screen.
		/// </summary>
		private void ShowTab()
		{
			if (ViewModel.DisplayTab == "my_progress")
			{
				// GetView with a null convertView builds a fresh row, and PerformItemClick fires
				// HandleDrawerItemClick for position 5. DisplayTab is then cleared so later
				// restarts do not force my progress again.
				_drawerList.PerformItemClick(menuAdapter.GetView(5, null, null), 5, menuAdapter.GetItemId(5));
				ViewModel.DisplayTab = null;
			}
			else if (CurrentFragment == null)
			{
				_drawerList.PerformItemClick(menuAdapter.GetView(0, null, null), 0, menuAdapter.GetItemId(0));
			}
		}


		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

            // The location permission is requested only on Marshmallow or newer.
            if (this.IsMarshmallowOrNewer())
            {
                this.GetLocationPermission();
            }
		}

		protected override void OnPostCreate(Bundle savedInstanceState)
		{
			base.OnPostCreate(savedInstanceState);

			// OnPostCreate follows OnStart, so the toggle normally exists here; syncing again
			// picks up restored drawer state.
			if(_drawerToggle != null)
				_drawerToggle.SyncState();
		}
        #endregion
        protected override void OnNewIntent(Intent intent)
		{
			base.OnNewIntent(intent);

			// With SingleTop, a repeat navigation to this activity arrives here rather than
			// creating a new one. If the drawer is not set up yet, the next SetupDrawer reads
			// DisplayTab instead.
			var requestParams = intent.GetMvvmCrossRequestParams();
			if (requestParams != null && requestParams.ContainsKey("displayTab"))
			{
				ViewModel.DisplayTab = requestParams["displayTab"];
				if (menuAdapter != null)
				{
					ShowTab();
				}
			}
		}

        public override void OnConfigurationChanged(global::Android.Content.Res.Configuration newConfig)
		{
			base.OnConfigurationChanged(newConfig);

			_drawerToggle.OnConfigurationChanged(newConfig);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			// The toggle consumes home clicks to open or close the drawer, so the base class's
			// home-as-back handling is not reached for them.
			if (_drawerToggle.OnOptionsItemSelected(item))
			{
				return true;
			}
			switch (item.ItemId)
			{
				case Resource.Id.timi_button:
					ShowGimmeBreakOptions();
					return true;
				case Resource.Id.new_appointment:
					NewAppointment();
					return true;
				case Resource.Id.new_company:
					NewCompany();
					return true;
				case Resource.Id.search_company:
					SetupCompanySearch(item);
					return true;
				case Resource.Id.feed_mine_only:
					ToggleMyActivities(item);
					return true;
			}
			return base.OnOptionsItemSelected(item);
		}

		private NavigationDrawerItem MakeItem(string entryKey, int iconResourceId, System.Type fragmentType, System.Type viewModelType)
		{
			return new NavigationDrawerItem(fragmentType, viewModelType)
			{
				Title = Localization.LocalizeText(entryKey),
				Icon = iconResourceId
			};
		}

		private void HandleDrawerItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			// Looks up the tapped entry through the adapter at the clicked position.
			var itemSelected = (sender as ListView).Adapter.GetItem(e.Position) as NavigationDrawerItem;
			SelectItem(itemSelected);
		}

		private void SelectItem(NavigationDrawerItem itemSelected)
		{
			// Each selection creates a new fragment and a new view model, so the previous screen's
			// state is not kept. Both types need parameterless constructors, and the fragment type
			// must derive from MvxBaseFragment.
			var fragment = System.Activator.CreateInstance(itemSelected.FragmentType) as MvxBaseFragment;
			fragment.ViewModel = System.Activator.CreateInstance(itemSelected.ViewModelType) as Ixnovik.Core.BaseViewModel;
			var fragmentTransaction = FragmentManager.BeginTransaction();
			fragmentTransaction.Replace(Resource.Id.content_frame, fragment);
			fragmentTransaction.Commit();

			CurrentFragment = fragment;

			// The feed title depends on its MineOnly filter; other screens use the entry's title.
			if (fragment is FeedFragment)
				SetFeedTitle();
			else
				SupportActionBar.Title = itemSelected.Title;

			_drawer.CloseDrawer(_drawerList);
			this.InvalidateOptionsMenu();
			// The window is reset to fill the screen after each swap.
			Window.SetLayout(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
		}

		private void SetFeedTitle()
		{
			// "?? false" binds before "?:", so a true MineOnly gives "my_activities_bar_item",
			// while false or a non-feed model gives "activities_bar_item".
			var key = (CurrentFragment.ViewModel as FeedViewModel)?.MineOnly ?? false ? "my_activities_bar_item" : "activities_bar_item";
			SupportActionBar.Title = Localization.LocalizeText(key);
		}

		private void SetupFeedActionsMenu(IMenu menu)
		{
			MenuInflater.Inflate(Resource.Menu.FeedActions, menu);
			var mineOnly = menu.FindItem(Resource.Id.feed_mine_only);
			if (mineOnly != null)
			{
				var text = Localization.LocalizeText("feed_only_mine");
				mineOnly.SetTitle(text);
				// The check mark mirrors the view model's current filter each time the menu is
				// rebuilt.
				mineOnly.SetChecked((CurrentFragment.ViewModel as FeedViewModel).MineOnly);
			}
		}

		private void ToggleMyActivities(IMenuItem item)
		{
			var vm = CurrentFragment.ViewModel as FeedViewModel;
			if (vm != null)
			{
				// IsChecked still holds the old state, so negating it flips the filter; for
				// example an unchecked item sets MineOnly true, becomes checked and switches the
				// title to my activities.
				vm.MineOnly = !item.IsChecked;
				item.SetChecked(vm.MineOnly);
				SetFeedTitle();
			}
		}
	}
}
