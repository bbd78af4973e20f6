/*
 * Supplies a searchable, toggleable list of addresses for one company. Search normalizes the term
 * into SearchTerm, then filters the Address table with FilterByCompany or FilterByOffice depending
 * on FilterOffices. Toggled flips FilterOffices to switch between the customer and office
 * segments. Results are ordered by name with CaseInsensitiveComparer and wrapped in
 * AddressCellViewModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;

using Cirrious.CrossCore;

using Cyroto.MvxPlugins.Extensions.Core;

using SQLite;

namespace Ixnovik.Core.Providers
{
	public class AddressSearchProvider : ISearchProvider 
	{
		private Company company;

		protected bool FilterOffices { get; set; }

		protected string SearchTerm { get; set; }

		private IStringExtensions stringExtension = Mvx.Resolve<IStringExtensions>();

		public AddressSearchProvider (Company company)
		{
			this.company = company;

			OnItemSelected = (obj) => { };

			SearchTerm = string.Empty;
		}

		public IEnumerable<BaseCellViewModel> Search (string term)
		{
			// The normalized term is stored in SearchTerm because the filter methods read it from
			// there. Both the term and each name pass through RemoveAccents and ToLower, so they
			// are compared in the same form.
			SearchTerm = stringExtension.RemoveAccents(term).ToLower ();
			
			using(IxnovikDatabase conn = IxnovikDatabase.GetConnection())
			{
				var query = conn.Table<Address> ();

				IEnumerable<Address> enumerableQuery = Enumerable.Empty<Address>();

				if (FilterOffices) 
				{
					// A method group cannot become an expression tree, so this Where runs the
					// filter in memory over the table rows rather than as SQL.
					enumerableQuery = query.Where (FilterByOffice);
				}
				else 
				{
					enumerableQuery = query.Where (FilterByCompany);
				}
				
				return enumerableQuery.OrderBy (address => address.Name, new CaseInsensitiveComparer()).Select (address => new AddressCellViewModel (address)).Evaluate ();
			}
		}

		public int Count 
		{
			get {
				using(IxnovikDatabase conn = IxnovikDatabase.GetConnection())
				{
					var query = conn.Table<Address>().Where(address => address.WasDeleted == false && address.LocalCompanyId == company.LocalId);
					// Counts every non-deleted address of the company, ignoring SearchTerm and the
					// office toggle.
					return conn.Count<Address>(query);
				}
			}
		}

		public System.Type ReceivePostSaveFrom
		{
			get {
				return typeof(AddressEditViewModel);
			}
		}

		public Action AddAction { get; set; }

		public Action<BaseCellViewModel> OnItemSelected { get; set; }

		public Action<Cirrious.MvvmCross.ViewModels.IMvxViewModel> OnItemAdded { get; set; }

		public bool CloseOnItemAdded { get; set; }

		public bool ToggleList 
		{
			get {
				return true;
			}
		}

		public string FirstSegmentTitle 
		{
			get {
				return Localization.LocalizeText ("customer");
			}
		}

		public string SecondSegmentTitle 
		{
			get {
				return Localization.LocalizeText ("office");
			}
		}

		public bool SearchOnItemAdded 
		{
			get {
				return AddAction != null && OnItemAdded == null && !CloseOnItemAdded;
			}
		}

		public void Toggled ()
		{
			FilterOffices = !FilterOffices;
		}

		private bool FilterByCompany (Address address)
		{
			var name = stringExtension.RemoveAccents(address.Name).ToLower();

			return !address.WasDeleted
				&& address.LocalCompanyId == company.LocalId
				&& name.Contains(SearchTerm);
		}

		private bool FilterByOffice (Address address)
		{
			var name = stringExtension.RemoveAccents(address.Name).ToLower();

			// Offices are addresses linked to no company, so both LocalCompanyId and
			// GlobalCompanyId must be 0. The empty SearchTerm set by the constructor matches every
			// name.
			return !address.WasDeleted
				&& address.LocalCompanyId == 0
				&& address.GlobalCompanyId == 0
				&& name.Contains(SearchTerm);
		}
	}
}
