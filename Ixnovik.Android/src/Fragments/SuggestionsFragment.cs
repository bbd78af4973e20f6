/*
 * Shows the suggestions screen, setting the binding context before inflating the layout so its
 * bindings reach the view model.
 */
using Android.OS;
using Android.Views;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Cirrious.MvvmCross.Droid.FullFragging.Fragments;
using Ixnovik.Core;

namespace Ixnovik.Android.Fragments
{
	/// <summary>
	/// Inflates SuggestionsView with MvvmCross bindings against this fragment's SuggestionsViewModel.
	/// </summary>
	public class SuggestionsFragment : MvxBaseFragment
	{
		protected View contentView;

		public new SuggestionsViewModel ViewModel {
			get { return base.ViewModel as SuggestionsViewModel; }
			set { base.ViewModel = value; }
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			this.EnsureBindingContextIsSet (savedInstanceState);
			// The layout is inflated with no parent; Android attaches the returned view to the
			// fragment's container itself.
			this.contentView = this.BindingInflate(Resource.Layout.SuggestionsView, null);
			return contentView;
		}
	}
}
