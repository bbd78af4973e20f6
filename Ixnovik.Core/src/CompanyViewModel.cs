/*
 * Presents one company record for display. Init loads the company with its children from Db, or
 * starts a blank one, and wraps its first phone and email in cell view models that are kept for
 * the life of the screen; the website cell and tag list are built lazily on first read. Row taps
 * run the tapped cell's own command, and the other commands open related screens, passing the
 * company's LocalId. A save signalled by CompanyEditViewModel only marks the data stale, and the
 * reload waits for the next OnShow, so OnCreate connects the signal and OnClose disconnects it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Ixnovik.Core.DataModel;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Plugins.Messenger;
using Ixnovik.Core.Messages;
using Ixnovik.Core.Shared;
using System.Linq;
using Ixnovik.Core.Signals;
using Cyroto.MvxPlugins.IO.Core;
using Cyroto.MvxPlugins.UI.Core;
using Cirrious.CrossCore;

namespace Ixnovik.Core
{
	public class CompanyViewModel : BaseViewModel
	{
		/// <summary>
		/// Set by the post-save signal and cleared by OnShow after reloading, so a save made on the
		/// edit screen is applied when this screen is shown again rather than while it is hidden.
		/// </summary>
		private bool dataIsStale = false;

		public void Init(int LocalId)
		{
			// A LocalId of 0 or less means there is no stored company, so a fresh Company is used
			// and a new phone and email are bound to give the cells a model.
			if (LocalId > 0)
			{
				Company = Db.GetWithChildren<Company>(LocalId);
				LoadCompanyPhone();
				LoadCompanyEmail();
			}
			else
			{
				Company = new Company();
				phoneCell.Model = _phone = new Phone();
				emailCell.Model = _email = new Email();
			}
		}

		private WebsiteCellViewModel webSiteCell;
		private Phone _phone;
		private Email _email;
		/// <summary>
		/// These cells are created once and kept; loading only swaps their Model, so views bound to
		/// Phone and Email stay attached across reloads.
		/// </summary>
		private PhoneCellViewModel phoneCell = new PhoneCellViewModel();
		private EmailCellViewModel emailCell = new EmailCellViewModel();

		public CompanyViewModel()
		{
		}

		private void LoadCompanyPhone()
		{
			var phones = Company.GetPhones();

			// Only the first stored phone is shown; with none, a new unsaved Phone is bound so the
			// cell never has a null model.
			if (phones.Count > 0)
			{
				_phone = phones[0];
				// Fills the phone's Company relation from Db.
				Db.GetChild<Phone>(_phone, "Company");
			}
			else
			{
				_phone = new Phone();
			}

			phoneCell.Model = _phone;
		}

		private void LoadCompanyEmail()
		{
			var emails = Company.GetEmails();

			if (emails.Count > 0)
			{
				_email = emails[0];
			}
			else
			{
				_email = new Email();
			}

			emailCell.Model = _email;
		}

		public void PostSaveReceiver(IMvxViewModel viewModel)
		{
			dataIsStale = true;
		}

		public void ReloadData()
		{
			try
			{
				Company = Db.GetWithChildren<Company>(Company.LocalId);
				LoadCompanyPhone();
				LoadCompanyEmail();

				// Clearing the cached tags and website cell makes their lazy getters rebuild them
				// from the reloaded Company when RaiseAllPropertiesChanged makes the view read
				// them again.
				tags = null;
				webSiteCell = null;

				this.RaiseAllPropertiesChanged();
			}
			catch (Exception ex)
			{
				// Failures are logged and not rethrown, so the previous data stays on screen.
				Mvx.Error("CompanyViewModel: {0}\nStackTrace: {1}", ex.Message, ex.StackTrace);
			}
		}

		public Company Company { get; set; }

		public string BrandName
		{
			get
			{
				return Company.BrandName;
			}
			set
			{
				Company.BrandName = value;
				RaisePropertyChanged(() => BrandName);
			}
		}

		public string Description
		{
			get
			{
				return Company.Description;
			}
			set
			{
				Company.Description = value;
				RaisePropertyChanged(() => Description);
			}
		}

		public WebsiteCellViewModel Website
		{
			get
			{
				// Built once from Company.Website and cached until ReloadData clears it; the
				// setter below copies the value into Company but keeps the cached cell.
				webSiteCell = webSiteCell ?? new WebsiteCellViewModel {
					Website = this.Company.Website
				};
				return webSiteCell;
			}
			set
			{
				Company.Website = value.Website;
				RaisePropertyChanged(() => Website);
			}
		}

		public PhoneCellViewModel Phone
		{
			get
			{
				return phoneCell;
			}
			set
			{
				// Only the number is copied into the currently bound Phone; the cell object itself
				// is not replaced, and no change is raised.
				_phone.PhoneNumber = value.Model.PhoneNumber;
			}
		}

		public EmailCellViewModel Email
		{
			get
			{
				return emailCell;
			}
			set
			{
				_email.EmailAddress = value.Model.EmailAddress;
			}
		}

		public List<AddressCellViewModel> Addresses
		{
			get
			{
				Company.Addresses = Company.Addresses ?? new List<Address>();
				// Each read builds new cells and skips addresses flagged WasDeleted; an address
				// with LocalId above 0 is reloaded with its children from Db, while an unsaved one
				// with LocalId 0 is wrapped as it is.
				return Company.Addresses.Where(address => address.WasDeleted == false).Select(address => {
					if (address.LocalId > 0)
					{
						address = Db.GetWithChildren<Address>(address);
					}
					return new AddressCellViewModel(address);
				}).ToList();
			}
		}

		private List<Tag> tags;
		public virtual List<Tag> Tags
		{
			get
			{
				tags = tags ?? Tag.GetFor (Company);
				return tags;
			}
		}

		public bool HideFeed
		{
			get{
				// The feed is hidden while the company's GlobalId is still 0.
				return Company.GlobalId == 0;
			}
		}

		public ICommand ShowContacts
		{
			get
			{
				return new MvxCommand(() => {
					ShowViewModel<ContactsViewModel>(new { LocalCompanyId = Company.LocalId });
				});
			}
		}

		public ICommand ShowOpportunities
		{
			get
			{
				return new MvxCommand(() => {
					ShowViewModel<OpportunitiesViewModel>(new { LocalCompanyId = Company.LocalId });
				});
			}
		}

		public ICommand EditCompany
		{
			get
			{
				return new MvxCommand(() => {
					ShowViewModel<CompanyEditViewModel>(new { LocalId = Company.LocalId });
				});
			}
		}

		public ICommand ShowFeed
		{
			get
			{
				return new MvxCommand(() => {
					ShowViewModel<FeedViewModel>(new { LocalCompanyId = Company.LocalId });
				});
			}
		}

		public ICommand HandleRowClick
		{
			get
			{
				// Each check tests the tapped row's type and runs that cell's own action; an
				// object of any other type does nothing.
				return new MvxCommand<object>((obj) => 
					{
						if (obj is WebsiteCellViewModel)
						{
							(obj as WebsiteCellViewModel).OpenWebSite.Execute(null);
						}
						if (obj is PhoneCellViewModel)
						{
							(obj as PhoneCellViewModel).MakeCall.Execute(null);
						}
						if (obj is EmailCellViewModel)
						{
							(obj as EmailCellViewModel).SendMail.Execute(null);
						}
						if (obj is AddressCellViewModel)
						{
							(obj as AddressCellViewModel).ShowOnMap.Execute(null);
						}
					});
			}
		}

		public override void OnCreate()
		{
			base.OnCreate();
			ConnectPostSave(PostSaveReceiver, typeof(CompanyEditViewModel));
		}

		public override void OnShow()
		{
			base.OnShow();

			if (dataIsStale)
			{
				ReloadData();
				dataIsStale = false;
			}
		}

		public override void OnClose()
		{
			DisconnectPostSave(PostSaveReceiver, typeof(CompanyEditViewModel));
			base.OnClose();
		}
	}
}
