/*
 * Fragment that inflates the feed layout with MvvmCross bindings and starts with its messages view
 * hidden. View-model lifecycle calls come from MvxBaseFragment.
 */
using Android.Runtime;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Cirrious.MvvmCross.Droid.FullFragging.Fragments;

namespace Ixnovik.Android.Fragments
{
    public class FeedFragment : MvxBaseFragment
    {
        protected global::Android.Views.View contentView;

        public override global::Android.Views.View OnCreateView(global::Android.Views.LayoutInflater inflater, global::Android.Views.ViewGroup container, global::Android.OS.Bundle savedInstanceState)
        {
            // The binding context must exist before BindingInflate, which binds the inflated views
            // to it.
            this.EnsureBindingContextIsSet(savedInstanceState);
            this.contentView = this.BindingInflate(Resource.Layout.feed_layout, null);

            this.contentView.FindViewById(Resource.Id.messages).Visibility = global::Android.Views.ViewStates.Gone;
			return this.contentView;
        }
    }
}
