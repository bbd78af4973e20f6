/*
 * Lists the opportunities of one company: all of them for a manager, and otherwise only those tied
 * to the given user, with the same split in Count and Search. The constructor sets AddAction to
 * open OpportunityEditViewModel for the company, and its private setter keeps outside code from
 * replacing it.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;

using Cirrious.CrossCore;
using Cirrious.MvvmCross.Views;
using Cirrious.MvvmCross.ViewModels;

namespace Ixnovik.Core.Providers
{
	public class OpportunitySearchProvider : ISearchProvider 
	{
		private Company company;

		private User user;

		public OpportunitySearchProvider (Company company, User user)
		{
			AddAction = () => 
			{ 
				// Passes the company's LocalId as a string parameter, so the edit view model
				// receives the company it belongs to.
				Mvx.Resolve<IMvxViewDispatcher>().ShowViewModel (new MvxViewModelRequest() { 
					ViewModelType = typeof(OpportunityEditViewModel), 
					ParameterValues = new System.Collections.Generic.Dictionary<string, string>() { 
						{ "LocalCompanyId", company.LocalId.ToString() } 
					} 
				}); 
			};

			OnItemSelected = (obj) => {};

			this.company = company;
			this.user = user;
		}

		public System.Type ReceivePostSaveFrom
		{
			get {
				return typeof(OpportunityEditViewModel);
			}
		}

		public Action AddAction 
		{
			get; private set;
		}

		public Action<BaseCellViewModel> OnItemSelected { get; set; }

		public int Count 
		{
			get {

				using(IxnovikDatabase conn = IxnovikDatabase.GetConnection())
				{
					// The manager check runs on every read rather than being cached.
					if(IxnovikInfo.UserIsManager ())
					{
						return Opportunity.GetOpportunitiesFor (company).Count;
					}

					return Opportunity.GetOpportunitiesFor (company, user).Count;
				}
			}
		}

		public IEnumerable<BaseCellViewModel> Search (string term)
		{
			using (IxnovikDatabase conn = IxnovikDatabase.GetConnection()) 
			{
				IEnumerable<Opportunity> filteredOpportunities;

				if (IxnovikInfo.UserIsManager()) 
				{
					filteredOpportunities = Opportunity.GetOpportunitiesFor (company);
				}
				else
				{
					filteredOpportunities = Opportunity.GetOpportunitiesFor (company, user);
				}

				// A null or empty term skips filtering and returns every opportunity. Otherwise
				// the match is a lowercase substring test on Name with no accent removal, so
				// "Deal" matches "Big deal" but "e" does not match "é".
				if (!string.IsNullOrEmpty (term)) 
				{
					var searchTerm = term.ToLower();
					filteredOpportunities = filteredOpportunities.Where (opportunity => opportunity.Name.ToLower().Contains(searchTerm));
				}

				var query = 
					filteredOpportunities
					.OrderBy (opportunity => opportunity.Name, new Ixnovik.Core.DataModel.CaseInsensitiveComparer())
					.Select (opportunity => new OpportunityCellViewModel (opportunity))
					.Evaluate ();

				return query;
			}
		}

		public Action<Cirrious.MvvmCross.ViewModels.IMvxViewModel> OnItemAdded { get; set; }

		public bool CloseOnItemAdded { get; set; }

		public bool ToggleList 
		{
			get {
				return false;
			}
		}

		public string FirstSegmentTitle 
		{
			get {
				return string.Empty;
			}
		}

		public string SecondSegmentTitle 
		{
			get {
				return string.Empty;
			}
		}

		public bool SearchOnItemAdded 
		{
			get {
				// The constructor always sets AddAction, so this is true exactly when OnItemAdded
				// is null and CloseOnItemAdded is false.
				return AddAction != null && OnItemAdded == null && !CloseOnItemAdded;
			}
		}

		public void Toggled ()
		{
		}
	}
}
