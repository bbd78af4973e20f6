/*
 * Fragment that inflates the map layout with MvvmCross binding and, when Google Play services are
 * available, posts a transaction that places the MapViewModel's CyrotoMap fragment in the map_view
 * container; otherwise it shows the Play services error dialog. The inflated view is returned in
 * both cases.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Cirrious.MvvmCross.Droid.FullFragging;
using Cirrious.MvvmCross.Droid.FullFragging.Fragments;
using Ixnovik.Android.Fragments;
using Ixnovik.Core;

namespace Ixnovik.Android
{
    public class MapFragment : MvxBaseFragment
    {
        public override global::Android.Views.View OnCreateView(global::Android.Views.LayoutInflater inflater, global::Android.Views.ViewGroup container, global::Android.OS.Bundle savedInstanceState)
        {
            this.EnsureBindingContextIsSet(savedInstanceState);
            View view = this.BindingInflate(Resource.Layout.MapView, null);
            // Activity is the host the fragment is being created in, used both for the
            // availability check and for the dialog.
            var queryResult = global::Android.Gms.Common.GooglePlayServicesUtil.IsGooglePlayServicesAvailable(Activity);

            if (queryResult == global::Android.Gms.Common.ConnectionResult.Success)
            {
                using (var handler = new Handler())
                {
                    // The swap runs later from the message queue, after OnCreateView has returned;
                    // the fragment may have been detached by then, which is why Activity is
                    // checked first.
                    handler.Post(() => {

                        if (Activity == null)
                            return;

                        // ViewModel has to be a MapViewModel; MapView assigns its own view model
                        // before adding this fragment.
                        var viewModel = ViewModel as MapViewModel;
                        // The activity's FragmentManager is used, so map_view is looked up among
                        // the activity's views.
                        var transaction = Activity.FragmentManager.BeginTransaction();
                        var fragment = viewModel.CyrotoMap as global::Android.App.Fragment;
                        transaction.Replace(Resource.Id.map_view, fragment);
                        transaction.Commit();
                    });
                }
            }
            else
            {
                global::Android.Gms.Common.GooglePlayServicesUtil.GetErrorDialog(queryResult, this.Activity, 0).Show();
            }
            // The view is returned even when the dialog was shown, so the layout still appears
            // without a map.
            return view;
        }
    }
}
