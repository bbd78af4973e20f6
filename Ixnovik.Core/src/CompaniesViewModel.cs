/*
 * Drives a searchable, permission-aware list of active companies and keeps it in step with saves
 * made elsewhere. The constructor counts the companies the user may see. OnCreate subscribes to
 * company messages and starts the first load. Changes to Search go through FilterCompanies and the
 * debounce to LoadCompanies. LoadCompanies chooses between a background load of every company and
 * a synchronous accent- and case-insensitive brand-name filter. A shared SyncCellStateUpdater is
 * reset before each load, restarted on each new list, and stopped in OnClose.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using Cirrious.MvvmCross.ViewModels;
using System.Windows.Input;
using Ixnovik.Core.Shared;
using Ixnovik.Core.DataModel;
using System.Threading.Tasks;
using Ixnovik.Core.Messages;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.CrossCore;
using Cyroto.MvxPlugins.Extensions.Core;

namespace Ixnovik.Core
{
	public class CompaniesViewModel : BaseViewModel
	{
        /// <summary>
        /// Built with LoadCompanies as its callback; FilterCompanies calls Set on it instead of
        /// loading directly.
        /// </summary>
        private SearchDebounce debounce;
        private IMvxMessenger messenger;
        private MvxSubscriptionToken token;
        private User CurrentUser { get; set; }
        private bool CompanyPermissionEnabled { get; set; }

        /// <summary>
        /// Counted once, in the constructor. Saves received later do not change it, so
        /// IsLimitExceed keeps its first answer for the life of the view model.
        /// </summary>
        private int _companyCount;
        /// <summary>
        /// Raised by each LoadCompanies run. LoadAllCompanies compares it with the value it
        /// captured, so an older background load cannot overwrite a newer result.
        /// </summary>
        private int _loadVersion;
        private readonly object _loadLock = new object();

        public event Action OnFilterResult;

		/// <summary>
		/// One updater is shared by every CompanyCellViewModel this class creates, so reload, start
		/// and stop apply to the whole list.
		/// </summary>
		private SyncCellStateUpdater stateUpdater = new SyncCellStateUpdater("Company");
        
		public CompaniesViewModel()
		{
            this.debounce = new SearchDebounce(LoadCompanies);
			this.CurrentUser = IxnovikInfo.GetUser();
			this.CompanyPermissionEnabled = IxnovikInfo.GetAccount().CompanyPermissionEnabled;
			
            // When company permissions are on, non-managers count only the companies they are
            // allowed to see. Managers and accounts without the feature count all active
            // companies.
            if (CompanyPermissionEnabled && !CurrentUser.IsManager) 
            {
                _companyCount = Company.CountAllowedActive(CurrentUser);
            } 
            else 
            {
                _companyCount = Company.CountActive();
            }

			Companies = new List<CompanyCellViewModel>();
            
		}

        public override void OnCreate()
		{
			base.OnCreate();
            this.messenger = Mvx.Resolve<IMvxMessenger>();
            // Main-thread delivery matters because HandleCompanySaved changes Companies and raises
            // bindings. FilterCompanies then starts the first load.
            token = messenger.SubscribeOnMainThread<CompanyMessage>(HandleCompanySaved);
            FilterCompanies();
		}

        public override void OnShow()
		{
			base.OnShow();
		}

        public override void OnClose()
		{
            // Stops state checks on the current cells and drops the subscription, so messages stop
            // reaching a closed view.
            this.stateUpdater.StopChecking();
            this.messenger.Unsubscribe<CompanyMessage>(token);
			base.OnClose();
		}



        public int CompanyCount
        {
            get { return _companyCount;}
        }

		private bool showEmptyMessage;
		public bool ShowEmptyMessage
		{
			get { return showEmptyMessage; }
			set
			{
				showEmptyMessage = value;
				this.RaisePropertyChanged(() => ShowEmptyMessage);
			}
		}

		public List<CompanyCellViewModel> Companies { get; set; }

        public bool ShowLimitMessage 
        {
            get
            {
                // The limit notice shows only while no real search is active. With a count above
                // the limit and Search "a", it is true; with Search "ab", a filtered list replaces
                // it.
                return IsLimitExceed && (string.IsNullOrEmpty(Search) || Search.Length < 2);
            }
        }

        public string LimitMessage 
        {
            get 
            {
                return string.Format(Localization.LocalizeText("company_limit_list"), Constants.Views.LIST_LIMIT_DISPLAY);
            }
        }

        public bool IsLimitExceed 
        {
            get 
            {
                return _companyCount > Constants.Views.LIST_LIMIT_DISPLAY;
            }
        }

		private MvxCommand<CompanyCellViewModel> _showCompany;
		public ICommand ShowCompany
		{
			get
			{
				// Created on first access and cached, so bindings always get the same command
				// instance.
				_showCompany = _showCompany ?? new MvxCommand<CompanyCellViewModel>(DoShowCompany);
				return _showCompany;
			}
		}
		private void DoShowCompany(CompanyCellViewModel item)
		{
            ShowViewModel<CompanyViewModel>(new { item.LocalId });
		}

		public ICommand NewCompany
		{
			get
			{
                // Unlike ShowCompany, a new command is built on every read.
                return new MvxCommand(() => ShowViewModel<CompanyEditViewModel>());	
            }
		}

        private string _search;
        public string Search 
        {
            get
            {
                return _search;
            }
            set
            {
                // Every assignment, even of the same text, schedules a reload.
                _search = value;
            	FilterCompanies();
            }
        }

		private void FilterCompanies()
		{
            // Over the limit, the empty message is hidden first, so the limit notice is the only
            // one shown until the load finishes.
            if (this.IsLimitExceed)
            {
                this.ShowEmptyMessage = false;
                RaisePropertyChanged(() => ShowLimitMessage);
            }
            debounce.Set();
		}

		private bool _isFetching;
		public bool IsFetching
		{
			get { return _isFetching; }
			set
			{ 
				_isFetching = value;
				RaisePropertyChanged(() => IsFetching);
			}
		}

        private void LoadCompanies()
		{
			try
			{	
                // Taken under the lock that LoadAllCompanies uses to publish results, so a
                // background load that is still running sees the new version.
                lock (_loadLock) { _loadVersion++; }
                // Searches shorter than two characters count as no search and load the unfiltered
                // list, which is empty when the limit is exceeded.
                if (string.IsNullOrEmpty(_search) || _search.Length < 2) 
                {
                	LoadAllCompanies();
                } 
                else 
                {
                    LoadCompanies(_search);
                }

				if (this.OnFilterResult != null) 
				{
					this.OnFilterResult();
				}
			}
			catch (Exception e) 
			{
				Mvx.Error("Error filtering companies: " + e.ToString());
			}
        }

        /// <summary>
        /// Runs synchronously on the caller's thread, unlike LoadAllCompanies. OnFilterResult is
        /// raised by the caller after it returns.
        /// </summary>
        private void LoadCompanies(string searchText)
        {
			try
			{
                // Stops tracking the old cells before Companies is replaced, then StartChecking
                // hooks the new ones.
                stateUpdater.ReloadAwaiting();
                IsFetching = true;
                ShowEmptyMessage = false;

                if (this.CompanyPermissionEnabled && !this.CurrentUser.IsManager) 
                {
                    FilterAllowedCompanies();
                } 
                else 
                {
                    FilterAllCompanies();
                }

                IsFetching = false;
                ShowEmptyMessage = this.Companies.Count == 0;
				stateUpdater.StartChecking(this.Companies);
				RaisePropertyChanged(() => Companies);
			}
			catch (Exception e) 
			{
				Mvx.Error("CompaniesViewModel.LoadCompanies : " + e.ToString());
				throw e;
			}        
        }

        private void FilterAllCompanies() 
		{        
			var stringExtension = Mvx.Resolve<IStringExtensions>();			
			using (IxnovikDatabase conn = IxnovikDatabase.GetConnection())

			{
				var query = conn.Table<Company>();
                // The filter works only on the fetched rows of the Company table, keeping those
                // that are active, not deleted, and whose brand name contains the search.
                var companies = query.Where(delegate (Company company,int index) 
				{
					string brandName = stringExtension.RemoveAccents(company.BrandName).ToLower();
					// Both sides lose accents and case, so "Café" matches "cafe". The normalized
					// text is written back into _search.
					_search = stringExtension.RemoveAccents(_search).ToLower();
				
					return company.IsActive && !company.WasDeleted && brandName.Contains(_search);
				})
				.OrderBy(t => t.BrandName, new CaseInsensitiveComparer())
				.Select(company => new CompanyCellViewModel(company, stateUpdater)).Evaluate();
				Companies = companies;
			}
		}

		private void FilterAllowedCompanies() 
		{
			var stringExtension = Mvx.Resolve<IStringExtensions>();			
			var allowedCompanies = Company.GetAllActiveAllowedToUser(CurrentUser);
			// The permission query has already chosen the rows, so only the brand-name match is
			// checked here.
			var companies = allowedCompanies.Where(delegate (Company company,int index) 
			{
				string brandName = stringExtension.RemoveAccents(company.BrandName).ToLower();
				_search = stringExtension.RemoveAccents(_search).ToLower();
                
                return brandName.Contains(_search);
            })
            .OrderBy(t => t.BrandName, new CaseInsensitiveComparer())
            .Select(company => new CompanyCellViewModel(company, stateUpdater)).Evaluate();
            Companies = companies;
        }

        private void LoadAllCompanies() 
        {
            // Captured before the task starts. After loading, the task publishes only if no newer
            // LoadCompanies run has changed the version.
            var version = _loadVersion;
            Task.Run(() =>
            {
                try
                {
                    List<CompanyCellViewModel> companies;
                    this.IsFetching = true;
                    this.ShowEmptyMessage = false;

                    stateUpdater.ReloadAwaiting();
            
                    // Over the limit, the full list is never fetched, and the user must search to
                    // see companies.
                    if (this.IsLimitExceed)
                    {
                        companies = new List<CompanyCellViewModel>();
                    } 
                    else 
                    {
                        if (this.CompanyPermissionEnabled && !this.CurrentUser.IsManager) 
                        {
							companies = Company.GetAllActiveAllowedToUser(CurrentUser)
                                                    .OrderBy(t => t.BrandName, new CaseInsensitiveComparer())
                                                    .Select(company => new CompanyCellViewModel(company, stateUpdater))
                                                    .Evaluate();		
                        } 
                        else 
                        {
                            companies = Company.GetAllActive()
                                                    .OrderBy(t => t.BrandName, new CaseInsensitiveComparer())
                                                    .Select(company => new CompanyCellViewModel(company, stateUpdater))
                                                    .Evaluate();    
                        }
                    }

                    // The version check and the assignment sit under one lock, so a newer load
                    // cannot begin between them.
                    lock (_loadLock)
                    {
                        // A newer load has started since this one; its result takes precedence.
                        if (version != _loadVersion)
                        {
                            return;
                        }
                        this.Companies = companies;
                        stateUpdater.StartChecking(this.Companies);
                    }
                    RaisePropertyChanged(() => Companies);
                    this.IsFetching = false;
                    // An empty list caused by the limit shows the limit notice, not the empty
                    // message.
                    this.ShowEmptyMessage = Companies.Count == 0 && !this.IsLimitExceed;
                    
					// Raised here, and also by LoadCompanies after it schedules this task, so
					// handlers may be invoked twice for one load.
					if (this.OnFilterResult != null) 
					{
						this.OnFilterResult();
					}
                }
				catch (Exception e) 
				{
					Mvx.Error("CompaniesViewModel.LoadAllCompanies : " + e.ToString());
					throw e;
				}
            });
        }

		/// <summary>
		/// Updates the list in place. Created companies are appended, deleted ones removed, and
		/// edited ones replaced by a fresh cell. Companies not in the list are ignored unless newly
		/// created.
		/// </summary>
		private void HandleCompanySaved(CompanyMessage message)
		{    
			var company = message.Sender;

			if(message.Created)
			{
				Companies.Add(new CompanyCellViewModel(company, stateUpdater));
			}
			else
			{
				var index = Companies.FindIndex(cell => cell.LocalId == company.LocalId);

				if(index >= 0)
				{
					if(company.WasDeleted)
					{
						Companies.RemoveAt(index);
					}
					else
					{
						var companyCell = new CompanyCellViewModel(company, stateUpdater);
						Companies[index] = companyCell;
					}
				}
			}

			// Re-sorts by brand name after the change, then raises every property, since both
			// Companies and the messages may be affected.
			Companies = Companies.OrderBy(cell => cell.BrandName, new CaseInsensitiveComparer()).Evaluate();
			this.RaiseAllPropertiesChanged();
		}
	}
}
