/*
 * Lists users for picking, optionally leaving out those in ExcludeUsers, and filters them by a
 * term matched against first or last name. Count and Search choose between User.GetExcept and
 * User.GetAll on each call, so a change to ExcludeUsers takes effect on the next call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ixnovik.Core.DataModel;

namespace Ixnovik.Core.Providers
{
	public class UserSearchProvider : ISearchProvider 
	{
		public List<User> ExcludeUsers { get; set; }

		public UserSearchProvider ()
		{
			OnItemSelected = (obj) => {};
		}

		public System.Type ReceivePostSaveFrom
		{
			get {
				return null;
			}
		}

		/// <summary>
		/// Nothing in the class assigns AddAction, OnItemAdded or CloseOnItemAdded, so they stay
		/// null, null and false, and SearchOnItemAdded is false.
		/// </summary>
		public Action AddAction { get; private set; }

		public Action<BaseCellViewModel> OnItemSelected { get; set; }

		public int Count 
		{
			get {
				using (IxnovikDatabase conn = IxnovikDatabase.GetConnection ()) 
				{
					var query = ExcludeUsers != null ? User.GetExcept(ExcludeUsers) : User.GetAll();
					return query.Count();
				}
			}
		}

		private IEnumerable<User> Query
		{
			get {
				return ExcludeUsers != null ? User.GetExcept(ExcludeUsers) : User.GetAll();
			}
		}

		public IEnumerable<BaseCellViewModel> Search (string term)
		{
			using (IxnovikDatabase conn = IxnovikDatabase.GetConnection ()) 
			{
				IEnumerable<User> users = ExcludeUsers != null ? User.GetExcept(ExcludeUsers) : User.GetAll();

				var query =
				users
				.Where( user => user.FirstName.Contains(term) || user.LastName.Contains(term) )
				.OrderBy (user => user.FirstName, new Ixnovik.Core.DataModel.CaseInsensitiveComparer())
				.Select (user => new UserCellViewModel(user))
				.Evaluate ();

				return query;
			}
		}

		public Action<Cirrious.MvvmCross.ViewModels.IMvxViewModel> OnItemAdded { get; private set; }

		public bool CloseOnItemAdded { get; private set; }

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
				return AddAction != null && OnItemAdded == null && !CloseOnItemAdded;
			}
		}

		public void Toggled ()
		{
		}
	}
}
