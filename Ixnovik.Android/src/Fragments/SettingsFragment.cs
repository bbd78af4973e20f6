/*
 * Shows the settings screen: OnCreateView sets up the binding context, then inflates the layout
 * bound to the view model.
 */
using Android.OS;
using Android.Views;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Cirrious.MvvmCross.Droid.FullFragging.Fragments;
using Ixnovik.Core;

namespace Ixnovik.Android.Fragments
{
	/// <summary>
	/// Inflates SettingsView with MvvmCross bindings against this fragment's SettingsViewModel.
	/// </summary>
	public class SettingsFragment : MvxBaseFragment
	{
		protected View contentView;

		public new SettingsViewModel ViewModel {
			// The as cast yields null when the base view model is not a SettingsViewModel.
			get { return base.ViewModel as SettingsViewModel; }
			set { base.ViewModel = value; }
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			this.EnsureBindingContextIsSet (savedInstanceState);
			this.contentView = this.BindingInflate(Resource.Layout.SettingsView, null);
			return contentView;
		}
	}
}
