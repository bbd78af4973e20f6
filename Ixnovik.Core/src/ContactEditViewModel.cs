/*
 * Turns the contact screen into an editable form. The phone and email lists always show at least
 * one row, rows can be added with a remove handler attached, and the address is chosen from the
 * company's addresses in a list picker. Save checks that Name is filled, then runs the writes as a
 * long task: first the contact, then each email and phone, which is saved, flagged deleted or
 * skipped depending on its text and LocalId. Publishing to sync follows, then the PostSave event,
 * and the screen closes last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cirrious.MvvmCross.ViewModels;
using Ixnovik.Core.DataModel;
using System.Windows.Input;
using Cirrious.CrossCore;
using Ixnovik.Core.Shared;
using Cirrious.MvvmCross.Plugins.Location;
using Cirrious.MvvmCross.Plugins.Messenger;
using Ixnovik.Core.Messages;
using Ixnovik.Core.Validations;
using Ixnovik.Core.Signals;
using Cyroto.MvxPlugins.UI.Core;
using System.Collections.ObjectModel;

namespace Ixnovik.Core
{
	public class ContactEditViewModel : ContactViewModel, IFormValidate, IPostSaveSignal
	{
		public event Action<IMvxViewModel> PostSave;

		private FormValidation validation;

		public ContactEditViewModel ()
		{
			// Rules are registered in the constructor, before Init runs; the rule reads Name
			// through a lambda, so it sees the value current at validation time.
			SetupValidation();
		}

		public Dictionary<string, ValidationItem> Errors { get; set; }

		public override ObservableCollection<EmailCellViewModel> Emails
		{
			get
			{
				// An empty list gets one blank cell when read, so the form always shows an input
				// row; save later skips that cell if it is still blank.
				if (base.Emails.Count == 0)
				{
					base.Emails.Add(new EmailCellViewModel());
				}

				return base.Emails;
			}
			set
			{
				base.Emails = value;
			}
		}

		public override ObservableCollection<PhoneCellViewModel> Phones
		{
			get
			{
				if (base.Phones.Count == 0)
				{
					base.Phones.Add(new PhoneCellViewModel());
				}

				return base.Phones;
			}
			set
			{
				base.Phones = value;
			}
		}

		public string AddressName
		{
			get
			{
				if (Address == null)
				{
					// Unlike the base AddressName, which returns a fixed label, this uses a
					// localized placeholder when no address is chosen.
					return Localization.LocalizeText("no_address_selected");
				}
				else
				{
					return Address.Name;
				}
			}
		}

		private void SetupValidation()
		{
			validation = new FormValidation(this);

			validation.AddValidation(new StringValidation(() => Name));
		}

		public ICommand AddPhone
		{
			get
			{
				return new MvxCommand(DoAddPhone);
			}
		}

		private void DoAddPhone()
		{
			PhoneCellViewModel phone = new PhoneCellViewModel();
			// The handler captures this cell, so removing it takes out exactly its own row; cells
			// loaded by Init get no handler here.
			phone.DoRemoveItem += () =>
			{
				Phones.Remove(phone);
				RaisePropertyChanged<ObservableCollection<PhoneCellViewModel>>(() => Phones);
			};
			Phones.Add(phone);
			RaisePropertyChanged<ObservableCollection<PhoneCellViewModel>>(() => Phones);
		}

		public ICommand AddEmail
		{
			get
			{
				return new MvxCommand(DoAddEmail);
			}
		}

		private void DoAddEmail()
		{
			EmailCellViewModel email = new EmailCellViewModel();
			email.DoRemoveItem += () =>
			{
				Emails.Remove(email);
				RaisePropertyChanged<ObservableCollection<EmailCellViewModel>>(() => Emails);
			};
			Emails.Add(email);
			RaisePropertyChanged<ObservableCollection<EmailCellViewModel>>(() => Emails);
		}

		private MvxCommand _saveCommand;

		public ICommand Save
		{
			get
			{
				_saveCommand = _saveCommand ?? new MvxCommand(DoSave);
				return _saveCommand;
			}
		}

		public bool Validate()
		{
			if (!validation.Validate())
			{
				return false;
			}

			return true;
		}

		public ICommand ShowAddressList
		{
			get
			{
				return new MvxCommand(() =>
				{
					var builder = Mvx.Resolve<IListItemPickerBuilder>();
					ListItemPicker picker = builder.Create();
					picker.Title = Localization.LocalizeText("address");

					picker.DismissText = Localization.LocalizeText("close");

					// Each Address object is the picker key and its Name the label; choosing one
					// sets Address, whose setter also updates Contact.Address and raises the
					// dependent labels.
					picker.Items = Address.GetAddressesFor(Company).ToDictionary(address => (object)address, address => address.Name);

					picker.OnItemSelected = (obj) =>
					{
						Address address = (Address)obj;
						Address = address;
					};

					builder.Show(picker);
				});
			}
		}

		private void DoSave()
		{
			if (!validation.Validate())
			{
				return;
			}

			// Validation runs on the calling thread, and only the database writes go through
			// PerformLongTask.
			PerformLongTask(DoPerformSave);
		}

		private void DoPerformSave()
		{
			// Account and CreatedBy are overwritten on every save with the current values from
			// IxnovikInfo.
			Contact.Account = IxnovikInfo.GetAccount();
			Contact.CreatedBy = IxnovikInfo.GetUser();

			// With no address, both address ids are reset to 0 so the stored contact keeps no
			// earlier link.
			if (Contact.Address == null)
			{
				Contact.LocalAddressId = 0;
				Contact.GlobalAddressId = 0;
			}

			// The contact is saved before its emails and phones, which are linked to it below.
			Contact.Save(overrideChanged: true);

			var emails = from cell in Emails select cell.Model;

			foreach (Email email in emails)
			{
				// Three cases per email: with text, it is linked to the contact and saved; blank
				// but already stored (LocalId not 0), it is flagged WasDeleted and saved; blank
				// and never stored, it is skipped. Phones follow the same rule below.
				if (!string.IsNullOrWhiteSpace(email.EmailAddress))
				{
					email.Account = Contact.Account;
					email.Contact = Contact;
					email.Save(overrideChanged: true);
				}
				else if (email.LocalId != default(int))
				{
					email.WasDeleted = true;
					email.Save(overrideChanged: true);
				}
			}

			var phones = from cell in Phones select cell.Model;

			foreach (Phone phone in phones)
			{
				if (!string.IsNullOrWhiteSpace(phone.PhoneNumber))
				{
					phone.Account = Contact.Account;
					phone.Contact = Contact;
					phone.Save(overrideChanged: true);
				}
				else if (phone.LocalId != default(int))
				{
					phone.WasDeleted = true;
					phone.Save(overrideChanged: true);
				}
			}

			SyncService.PublishNow();

			// Listeners hear of the save before Close runs.
			if (PostSave != null)
			{
				PostSave(this);
			}

			Close(this);
		}
	}
}
