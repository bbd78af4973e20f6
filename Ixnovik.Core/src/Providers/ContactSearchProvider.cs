/*
 * Supplies the pick list of one company's contacts. Search opens a connection, keeps the company's
 * non-deleted contacts whose name contains the term, sorts them by name and wraps each in a cell
 * view model. Count applies the same company and deletion filter without the term. The list has no
 * segments, so Toggled does nothing and both titles are empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ixnovik.Core.DataModel;

namespace Ixnovik.Core.Providers
{
	/// <summary>
	/// Pick-list source for one company's non-deleted contacts.
	/// </summary>
	public class ContactSearchProvider : ISearchProvider 
	{
		/// <summary>
		/// Set once by the constructor; Search and Count both match on its LocalId, so it must not
		/// be null.
		/// </summary>
		Company company;

		public ContactSearchProvider (Company company)
		{
			this.company = company;

			// A no-op default lets callers invoke OnItemSelected without a null check.
			OnItemSelected = (obj) => { };
		}

		public IEnumerable<BaseCellViewModel> Search (string term)
		{
			using (IxnovikDatabase conn = IxnovikDatabase.GetConnection ()) 
			{
				// Unlike the address and company searches, this match is case- and
				// accent-sensitive; the sort alone ignores case.
				var query = 
					conn.Table<Contact> ()
					    .Where (contact => contact.WasDeleted == false && contact.LocalCompanyId == company.LocalId && contact.Name.Contains(term))
						.OrderBy (contact => contact.Name, new Ixnovik.Core.DataModel.CaseInsensitiveComparer())
						.Select (contact => new ContactCellViewModel (contact))
						.Evaluate ();

				return query;
			}
		}

		/// <summary>
		/// Counts every non-deleted contact of the company, whatever search term is active.
		/// </summary>
		public int Count 
		{
			get {
				using(IxnovikDatabase conn = IxnovikDatabase.GetConnection())
				{
					var query = conn.Table<Contact>().Where(contact => contact.WasDeleted == false && contact.LocalCompanyId == company.LocalId);
					return conn.Count<Contact>(query);
				}
			}
		}

		public System.Type ReceivePostSaveFrom
		{
			get {
				return typeof(ContactEditViewModel);
			}
		}

		/// <summary>
		/// Never assigned here, so SearchOnItemAdded stays false until a caller sets it.
		/// </summary>
		public Action AddAction { get; set; }

		public Action<BaseCellViewModel> OnItemSelected { get; set; }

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
				// For example, AddAction set, OnItemAdded null and CloseOnItemAdded false gives
				// true; any other combination gives false.
				return AddAction != null && OnItemAdded == null && !CloseOnItemAdded;
			}
		}

		public void Toggled ()
		{
		}
	}
}
