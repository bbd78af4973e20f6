/*
 * Lists a company's contacts as cells and keeps the list current from ContactMessage messages
 * received on the main thread. The list is loaded in Init and again in OnCreate, and after each
 * load or update the cells are handed to a SyncCellStateUpdater, which keeps checking them until
 * OnClose stops it and ends the subscription. Commands open a chosen contact, or a blank edit form
 * for a new contact of this company.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Threading.Tasks;

using Cirrious.MvvmCross.ViewModels;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;

using Ixnovik.Core.DataModel;
using Ixnovik.Core.Messages;
using Ixnovik.Core.Shared;

namespace Ixnovik.Core
{
	public class ContactsViewModel : BaseViewModel
	{
		private IMvxMessenger messenger;
		private MvxSubscriptionToken token;

		public void Init(int LocalCompanyId)
		{
			_company = Db.Get<Company>(LocalCompanyId);
			LoadContacts();
		}

		private Company _company;
		private SyncCellStateUpdater stateUpdater = new SyncCellStateUpdater();

		public ContactsViewModel()
		{
		}

		public ContactsViewModel (Company company)
		{
			_company = company;
		}

		public override void OnCreate()
		{
			base.OnCreate();

			messenger = Mvx.Resolve<IMvxMessenger>();
			// The token is kept because OnClose needs it to unsubscribe.
			token = messenger.SubscribeOnMainThread<ContactMessage>(HandleContactSaved);

			LoadContacts();
		}

		public override void OnClose()
		{
			stateUpdater.StopChecking();
			messenger.Unsubscribe<ContactMessage>(token);

			base.OnClose();
		}

		public Company Company
		{
			get
			{
				return _company;
			}
			set
			{
				_company = value;
			}
		}

		private List<ContactCellViewModel> _contacts = new List<ContactCellViewModel>();
		public List<ContactCellViewModel> Contacts
		{
			get
			{
				// Each read of Contacts also raises ShowEmptyMessage, so the empty-state flag is
				// refreshed whenever the list is bound.
				RaisePropertyChanged(() => ShowEmptyMessage);
				return _contacts;
			}
		}

		public bool ShowEmptyMessage
		{
			get
			{
				return _contacts.Count == 0;
			}
		}

		private async void PostSaveReceiver(IMvxViewModel viewModel)
		{
			await Task.Factory.StartNew(LoadContacts);
		}

		private void LoadContacts()
		{
			try
			{
				// A new list replaces _contacts, and the checker is restarted on it so it follows
				// the new cells.
				_contacts = (from x in Contact.GetContactsFor(_company) select new ContactCellViewModel(x)).ToList();
				stateUpdater.StartChecking<ContactCellViewModel>(_contacts);
				RaisePropertyChanged(() => Contacts);
			}
			catch (Exception ex)
			{
				Mvx.Error("ContactsViewModel.LoadContacts: " + ex.ToString());
				throw ex;
			}
		}

		private MvxCommand<ContactCellViewModel> _showContact;

		public ICommand ShowContact
		{
			get
			{
				_showContact = _showContact ?? new MvxCommand<ContactCellViewModel>(DoShowContact);
				return _showContact;
			}
		}

		private void DoShowContact(ContactCellViewModel item)
		{
			ShowViewModel<ContactViewModel>(new {
				LocalCompanyId = Company.LocalId,
				LocalContactId = item.Contact.LocalId
			});
		}

		private MvxCommand<ContactCellViewModel> _newContact;

		public ICommand NewContact
		{
			get
			{
				_newContact = _newContact ?? new MvxCommand<ContactCellViewModel>(DoNewContact);
				return _newContact;
			}
		}

		private void DoNewContact(ContactCellViewModel item)
		{
			ShowViewModel<ContactEditViewModel>(new { LocalCompanyId = Company.LocalId });
		}

		private void HandleContactSaved(ContactMessage message)
		{
			Contact contact = message.Sender;
			// Messages about contacts of other companies are ignored.
			if (contact.LocalCompanyId != _company.LocalId)
			{
				return;
			}

			if (message.Created)
			{
				// A new contact is appended here and put in place by the sort below.
				Contacts.Add(new ContactCellViewModel(contact));
			}
			else
			{
				// An existing contact that is not found gives an index of -1, and the change is
				// ignored.
				int index = Contacts.FindIndex(cell => cell.LocalId == contact.LocalId);
				if (index < 0)
				{
					return;
				}

				if (contact.WasDeleted)
				{
					Contacts.RemoveAt(index);
				}
				else
				{
					ContactCellViewModel cellToUpdate = new ContactCellViewModel(contact);
					Contacts[index] = cellToUpdate;
				}
			}

			// The list is re-sorted by Name ignoring case, so "bob" comes before "Carl", then the
			// checker is restarted on the sorted list and every property is raised.
			_contacts = Contacts.OrderBy(cell => cell.Name, new CaseInsensitiveComparer()).Evaluate();
			stateUpdater.StartChecking<ContactCellViewModel>(_contacts);
			this.RaiseAllPropertiesChanged();
		}
	}
}
