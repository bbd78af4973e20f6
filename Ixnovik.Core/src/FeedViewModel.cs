/*
 * Pages feed items for an optional company into a bindable Paginator and loads each page on a
 * background task. The Feeds getter creates the paginator on first read and starts the first load.
 * RenewFeed replaces the paginator and loads again, and changing MineOnly calls it. Each page goes
 * through LoadData, which asks FeedService for items and copies the service's success flag into
 * FetchSuccess.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using Ixnovik.Core.Services;
using Ixnovik.Core.Shared;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Collections;

namespace Ixnovik.Core
{
    public class FeedViewModel : BaseViewModel
    {
        private FeedService feedService;

        public FeedViewModel() {
            // The service is seeded with the stored setting so the very first load already honours
            // it.
            feedService = new FeedService();
            feedService.MineOnly = this.MineOnly;
        }

        private bool _isLoading;

        private Paginator<Feed> _feeds;

        public BaseModel Model { get; set; }

        /// <summary>
        /// Backed by the persisted "feed_mine_only" setting, which defaults to false. Setting it
        /// saves the value, pushes it to the service and throws away the current pages through
        /// RenewFeed.
        /// </summary>
        public bool MineOnly
        {
            get { return IxnovikInfo.GetSetting<bool>("feed_mine_only", false); }
            set
            {
                IxnovikInfo.SetSetting("feed_mine_only", value);
                feedService.MineOnly = value;
                this.RenewFeed();
            }
        }

        public string Title
        {
            get
            {
                // Only a Company model supplies a brand name; a null Model or any other model type
                // falls back to the localized label.
                if (this.Model is Company)
                {
                    return (this.Model as Company).BrandName;
                }

                return Localization.LocalizeText("activities_bar_item");
            }
        }

        /// <summary>
        /// A company id of zero or less leaves Model as it was, which is null by default, so the
        /// feed is then requested without a model.
        /// </summary>
        public virtual void Init(int LocalCompanyId, int LocalOpportunityId)
        {
            if (LocalCompanyId > 0)
            {
                this.Model = Db.Get<Company>(LocalCompanyId);
            }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                RaisePropertyChanged(() => IsLoading);
            }
        }
        public System.Action OnFinished;

        public void RenewFeed()
        {
            // LoadData is handed to the paginator as a delegate, and the paginator is later passed
            // back into the service so the service can use its state.
            _feeds = new Paginator<Feed>(20, this.LoadData);
            LoadFeed();
        }

        public void LoadFeed()
        {
            // Runs on a thread pool thread, so the IsLoading, FetchSuccess and Feeds change
            // notifications are raised off the calling thread. OnFinished fires before IsLoading
            // is cleared.
            Task.Run(() =>
            {
                this.IsLoading = true;
                this._feeds.NextPage();
                OnFinished?.Invoke();
                IsLoading = false;

                RaisePropertyChanged(() => Feeds);
            });
        }

        /// <summary>
        /// On any exception it logs the error, marks FetchSuccess false and returns null instead of
        /// throwing to the paginator.
        /// </summary>
        private ICollection<Feed> LoadData()
        {
            try
            {
                var feeds = this.feedService.LoadData(this.Model, this._feeds);
                this.FetchSuccess = this.feedService.FetchSuccess;
                return feeds;
            }
            catch (Exception e)
            {
                Mvx.Error("Something went wrong when trying to fetch feeds", e);
                this.FetchSuccess = false;
                return null;
            }
        }

        private bool _fetchSuccess = true;

        public bool FetchSuccess
        {
            get { return _fetchSuccess; }
            set
            {
                _fetchSuccess = value;
                RaisePropertyChanged(() => FetchSuccess);
            }
        }

        public Paginator<Feed> Feeds
        {
            get
            {
                // Lazy creation means the first binding read starts a load; later reads return the
                // same paginator until RenewFeed or the setter replaces it.
                if (_feeds == null)
                {
                    _feeds = new Paginator<Feed>(20, this.LoadData);
                    LoadFeed();
                }

                return _feeds;
            }
            set
            {
                _feeds = value;
                RaisePropertyChanged(() => Feeds);
            }
        }
    }
}
