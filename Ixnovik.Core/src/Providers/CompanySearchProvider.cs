/*
 * Lists companies by brand name. When the current user is not a manager and the account has
 * company permissions enabled, only companies allowed for that user are used; otherwise all
 * active, non-deleted companies are searched. The user and the permission flag are read once in
 * the constructor, so Count and Search both follow the state at construction time. Results are
 * ordered with CaseInsensitiveComparer and wrapped in CompanyCellViewModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ixnovik.Core.DataModel;

namespace Ixnovik.Core.Providers
{
	public class CompanySearchProvider : ISearchProvider 
	{
		private User CurrentUser { get; set; }

		private bool CompanyPermissionEnabled { get; set; }

		public CompanySearchProvider ()
		{
			OnItemSelected = (obj) => {};
			CurrentUser = Shared.IxnovikInfo.GetUser();
			CompanyPermissionEnabled = Shared.IxnovikInfo.GetAccount().CompanyPermissionEnabled;
		}

		public System.Type ReceivePostSaveFrom
		{
			get {
				return typeof(CompanyEditViewModel);
			}
		}

		public Action AddAction { get; set; }

		public Action<BaseCellViewModel> OnItemSelected { get; set; }

		public int Count 
		{
			get {
				// Uses the same condition as Search, so the count covers the same set of
				// companies, but without applying any term.
				if ( ! CurrentUser.IsManager && CompanyPermissionEnabled) {
					return Company.CountAllowedActive ( CurrentUser );
				} else {
					return Company.CountActive();
				}
			}
		}
		
		public IEnumerable<BaseCellViewModel> Search (string term)
		{
			if ( ! CurrentUser.IsManager && CompanyPermissionEnabled) 
			{
				return SearchAllowed ( term );
			} 
			else 
			{
				return SearchAll ( term );
			}
		}

		private IEnumerable<BaseCellViewModel> SearchAll ( string term )
		{
			using(IxnovikDatabase conn = IxnovikDatabase.GetConnection())
			{
				var stringExtension = Cirrious.CrossCore.Mvx.Resolve<Cyroto.MvxPlugins.Extensions.Core.IStringExtensions>();

				return 
				conn.Table<Company>()
				.Where(
				(Company company, int index) =>
				{
					var currentCompanyName = stringExtension.RemoveAccents(company.BrandName).ToLower();
					term = stringExtension.RemoveAccents(term).ToLower();
					return  company.IsActive && !company.WasDeleted && currentCompanyName.Contains(term.ToLower());
				})
				.OrderBy ( company => company.BrandName, new Ixnovik.Core.DataModel.CaseInsensitiveComparer() )
				.Select (company => new CompanyCellViewModel ( company ))
				.Evaluate();
			}
		}

		private IEnumerable<BaseCellViewModel> SearchAllowed ( string term )
		{
			var stringExtension = Cirrious.CrossCore.Mvx.Resolve<Cyroto.MvxPlugins.Extensions.Core.IStringExtensions>();

			return
			Company.GetAllActiveAllowedToUser ( CurrentUser )
			.Where(
			(Company company, int index) =>
			{ 
				var currentCompanyName = stringExtension.RemoveAccents(company.BrandName).ToLower();
				term = stringExtension.RemoveAccents(term).ToLower();
				return currentCompanyName.Contains(term);
			})
			.OrderBy ( company => company.BrandName, new Ixnovik.Core.DataModel.CaseInsensitiveComparer() )
			.Select (company => new CompanyCellViewModel (company))
			.Evaluate();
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
				// True only when AddAction is set, OnItemAdded is null and CloseOnItemAdded is
				// false.
				return AddAction != null && OnItemAdded == null && !CloseOnItemAdded;
			}
		}

		public void Toggled ()
		{
		}
	}
}
