/*
 * Shows one contact of a company. Init looks up the contact or starts a new one, attaches the
 * company, resolves the stored address and builds the email and phone cell collections. Address
 * changes go through the Address setter, which keeps Contact.Address in step and raises
 * AddressName and CanonicalAddress too. A save signalled by ContactEditViewModel only marks the
 * data stale; OnShow then reloads contact, company, address, emails and phones from Db and raises
 * every property, logging errors instead of throwing them.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;
using Cirrious.MvvmCross.Plugins.Messenger;
using Ixnovik.Core.Messages;
using Cyroto.MvxPlugins.UI.Core;
using Cirrious.CrossCore;
using Ixnovik.Core.Signals;

namespace Ixnovik.Core
{
	public class ContactViewModel : BaseViewModel
	{
		private bool dataIsStale = false;

		public void Init (int LocalCompanyId, int LocalContactId)
		{
			// A LocalContactId that finds no row gives a blank Contact, which the edit subclass
			// uses to create a new contact.
			_contact = Db.Get<Contact>(LocalContactId) ?? new Contact();

			_contact.Company = Db.Get<Company>(LocalCompanyId);

			// The address is only looked up for an id above 0; otherwise it stays null and the
			// address labels show their fallbacks.
			if (_contact.LocalAddressId > 0)
			{
				Address = Db.Get<Address>(_contact.LocalAddressId);
			}

			LoadEmails();
			LoadPhones();
		}

		private Contact _contact;
		private Address _address;

		private ObservableCollection<EmailCellViewModel> _emails;
		private ObservableCollection<PhoneCellViewModel> _phones;

		public ContactViewModel()
		{
		}

		private void LoadEmails()
		{
			List<Email> emails = _contact.GetEmails();
			// An empty list gets one blank Email so the collection always has a cell; LoadPhones
			// follows the same rule.
			if (emails.Count == 0)
			{
				emails.Add(new Email());
			}
			_emails = new ObservableCollection<EmailCellViewModel>(emails.Select(email => new EmailCellViewModel(email)));
		}

		private void LoadPhones()
		{
			List<Phone> phones = _contact.GetPhones();
			if (phones.Count == 0)
			{
				phones.Add(new Phone());
			}
			_phones = new ObservableCollection<PhoneCellViewModel>(phones.Select(phone => {
				// Each phone gets its Contact from Db, then that contact's Company, before its
				// cell is built.
				Db.GetChild<Phone>(phone, "Contact");
				Db.GetChild<Contact>(phone.Contact, "Company");
				return new PhoneCellViewModel(phone);
			}));
		}

		public override void OnCreate()
		{
			base.OnCreate();
			ConnectPostSave(PostSaveReceiver, typeof(ContactEditViewModel));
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
			DisconnectPostSave(PostSaveReceiver, typeof(ContactEditViewModel));
			base.OnClose();
		}

		public Contact Contact
		{
			get { return _contact; }
			set { _contact = value; }
		}

		public Company Company
		{
			get { return Contact.Company; }
			set { Contact.Company = value; }
		}

		public string Name
		{
			get { return Contact.Name; }
			set { 
				Contact.Name = value; 
				RaisePropertyChanged(() => Name); 
			}
		}

		public string JobDescription
		{
			get { return Contact.JobDescription; }
			set {
				Contact.JobDescription = value; 
				RaisePropertyChanged(() => JobDescription); 
			}
		}

		public Address Address
		{
			get { return _address; }
			set { 
				_address = value; 
				Contact.Address = value;

				RaisePropertyChanged(() => Address); 
				RaisePropertyChanged(() => AddressName); 
				RaisePropertyChanged(() => CanonicalAddress);
			}
		}

		public virtual ObservableCollection<EmailCellViewModel> Emails
		{
			get
			{
				return _emails;
			}
			set
			{
				_emails = value;
			}
		}

		public virtual ObservableCollection<PhoneCellViewModel> Phones
		{
			get
			{
				return _phones;
			}
			set
			{
				_phones = value;
			}
		}

		public string AddressName
		{
			get
			{
				// Fixed fallbacks apply when no address is set: "Address" here and "-" for
				// CanonicalAddress.
				if (_address != null)
				{
					return _address.Name;
				}
				else
				{
					return "Address";
				}
			}
		}

		public string CanonicalAddress
		{
			get
			{
				if (_address != null)
				{
					return _address.CanonicalAddress;
				}
				else
				{
					return "-";
				}
			}
		}

		private MvxCommand _editContact;
		public ICommand EditContact
		{
			get
			{
				// Cached so every read returns the same command instance.
				_editContact = _editContact ?? new MvxCommand(DoEditContact);
				return _editContact;
			}
		}

		public ICommand HandleRowClick
		{
			get
			{
				return new MvxCommand<object>((obj) =>
				{
					if (obj is PhoneCellViewModel)
					{
						(obj as PhoneCellViewModel).MakeCall.Execute(null);
					}
					if (obj is EmailCellViewModel)
					{
						(obj as EmailCellViewModel).SendMail.Execute(null);
					}
				});
			}
		}

		private void DoEditContact()
		{
			// Both ids are passed so the edit screen's Init loads the same contact and company.
			ShowViewModel<ContactEditViewModel>(new { LocalContactId = _contact.LocalId, LocalCompanyId = _contact.Company.LocalId });
		}

		private void PostSaveReceiver(IMvxViewModel viewModel)
		{
			dataIsStale = true;
		}

		private void ReloadData()
		{
			try
			{
				// The reload sets _contact and _address directly, bypassing the setters, so
				// RaiseAllPropertiesChanged below is what updates the view.
				_contact = Db.GetWithChildren<Contact>(_contact.LocalId);
				_contact.Company = Db.GetWithChildren<Company>(_contact.LocalCompanyId);
				_address = _contact.Address;
				LoadEmails();
				LoadPhones();
				this.RaiseAllPropertiesChanged();
			}
			catch (Exception ex)
			{
				Mvx.Error("ContactViewModel: {0}\nStackTrace: {1}", ex.Message, ex.StackTrace);
			}
		}
	}
}
