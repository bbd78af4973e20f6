/*
 * Shows the appointments screen: OnCreateView first sets the binding context, then inflates the
 * layout with bindings against the view model.
 */
using Android.OS;
using Android.Views;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Cirrious.MvvmCross.Droid.FullFragging.Fragments;
using Ixnovik.Core;

namespace Ixnovik.Android.Fragments
{
	/// <summary>
	/// Inflates AppointmentsView with MvvmCross bindings against this fragment's AppointmentsViewModel.
	/// </summary>
	public class AppointmentsFragment : MvxBaseFragment
	{
		protected View contentView;

		public new AppointmentsViewModel ViewModel {
			get { return base.ViewModel as AppointmentsViewModel; }
			set { base.ViewModel = value; }
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// BindingInflate binds each inflated view through this context, so the context must be
			// set before inflating.
			this.EnsureBindingContextIsSet (savedInstanceState);
			this.contentView = this.BindingInflate(Resource.Layout.AppointmentsView, null);
			return contentView;
		}
	}
}
