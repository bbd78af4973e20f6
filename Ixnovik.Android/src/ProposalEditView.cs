/*
 * Screen for editing a proposal on an opportunity. The title is the opportunity name, and a save
 * menu item runs the view model's Save command.
 */
using Android.App;
using Android.Content.PM;
using Android.Support.V4.View;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Widget;
using Ixnovik.Core;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;

namespace Ixnovik.Android
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait, Label = "", AlwaysRetainTaskState = true, ParentActivity = typeof(OpportunityView), LaunchMode = global::Android.Content.PM.LaunchMode.SingleTop)]
    public class ProposalEditView : MvxActionBarActivity
    {
        /// <summary>
        /// Re-types the base view model without the new modifier. The getter returns null for any
        /// other model type.
        /// </summary>
        public ProposalEditViewModel ViewModel
        {
            get { return base.ViewModel as ProposalEditViewModel; }
            set { base.ViewModel = value; }
        }

        /// <summary>
        /// The layout and title are set after MvvmCross attaches the view model, so
        /// ViewModel.Opportunity is available.
        /// </summary>
        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            SetContentView(Resource.Layout.ProposalEditView);
            Title = ViewModel.Opportunity.Name;
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.proposal_edit, menu);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // After Save runs, the item still goes on to the base handler, and its result is
                // returned.
                case Resource.Id.save_proposal:
                    ViewModel.Save.Execute();
                    break;
            }
            return base.OnOptionsItemSelected(item);
        }
    }
}
