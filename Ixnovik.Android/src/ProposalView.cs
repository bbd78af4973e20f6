/*
 * Screen that shows one proposal. When the view model allows it, a menu offers changing status and
 * appraising. The screen listens to the view model's StatusChanged event from OnCreate until
 * OnDestroy and removes both items when the status changes.
 */
using Android.App;
using Android.Content.PM;
using Android.Support.V4.View;
using Ixnovik.Core;
using Ixnovik.Core.Shared;
using Android.Views;

namespace Ixnovik.Android
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait, Label = "", AlwaysRetainTaskState = true, ParentActivity = typeof(OpportunitiesView), LaunchMode = global::Android.Content.PM.LaunchMode.SingleTop)]
    public class ProposalView : MvxActionBarActivity
    {
        /// <summary>
        /// Kept only when the status items were added, so ProposalStatusChanged has a menu to
        /// remove them from.
        /// </summary>
        private IMenu Menu;

        public ProposalViewModel ViewModel
        {
            get { return base.ViewModel as ProposalViewModel; }
            set { base.ViewModel = value; }
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();
            SetContentView(Resource.Layout.ProposalView);
            Title = ViewModel.Opportunity.Name;
        }

        protected override void OnCreate(global::Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);
            // The subscription is removed in OnDestroy, so the view model does not keep calling
            // into a destroyed activity.
            ViewModel.StatusChanged += ProposalStatusChanged;
        }

        private void ProposalStatusChanged()
        {
            if(Menu != null)
            {
                // Removal is posted to the UI thread, since the menu may only be changed there.
                RunOnUiThread(() => {
                    Menu.RemoveItem(Resource.Id.accept_proposal);
                    Menu.RemoveItem(Resource.Id.decline_proposal);
                });
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // If the status cannot change, the menu stays empty. Returning true still shows the
            // empty options menu.
            if (ViewModel.CanChangeStatus)
            {
                MenuInflater.Inflate(Resource.Menu.proposal, menu);
                menu.FindItem(Resource.Id.accept_proposal).SetTitle(Localization.LocalizeText("change_proposal_status"));
                // The decline_proposal item carries the appraise title and, below, runs Appraise.
                menu.FindItem(Resource.Id.decline_proposal).SetTitle(Localization.LocalizeText("appraise_proposal"));
                Menu = menu;
            }
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.decline_proposal:
                    ViewModel.Appraise.Execute();
                    break;
                case Resource.Id.accept_proposal:
                    ViewModel.ChangeStatus.Execute();
                    break;
            }
            // Both handled items still reach the base handler, whose result is returned.
            return base.OnOptionsItemSelected(item);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            ViewModel.StatusChanged -= ProposalStatusChanged;
        }
    }
}
