/*
 * Fragment that inflates the companies layout through MvvmCross binding, so the layout's bindings
 * resolve against a CompaniesViewModel.
 */
using Android.App;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using Android.OS;

using Cirrious.MvvmCross.Binding.Droid.Views;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Cirrious.MvvmCross.Droid.FullFragging.Fragments;

using Ixnovik.Android.Fragments;
using Ixnovik.Core;

namespace Ixnovik.Android
{
	[Activity]
	public class CompaniesFragment : MvxBaseFragment
	{
		/// <summary>
		/// Root view from the most recent OnCreateView, also reachable from subclasses.
		/// </summary>
		protected View contentView;

		public new CompaniesViewModel ViewModel {
			get { return base.ViewModel as CompaniesViewModel; }
			set { base.ViewModel = value; }
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// The binding context has to exist before BindingInflate, which binds the inflated
			// views to it; the null root leaves attaching the view to the caller.
			this.EnsureBindingContextIsSet (savedInstanceState);
			this.contentView = this.BindingInflate(Resource.Layout.CompaniesView, null);
			return contentView;
		}
	}
}
