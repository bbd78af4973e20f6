/*
 * Edits a company and its email, phone, addresses and tag attributions, and saves them together.
 * The company's brand name and each address cell must be valid before a save is allowed. The save
 * runs as a long task. It stores the company first, adds an owner permission if the company is
 * new, then saves each child linked to the company. Email and phone models emptied by the user are
 * marked deleted. After the save, sync is published, PostSave is raised, the save is tracked, and
 * the view closes.
 */
using System;
using Ixnovik.Core.Validations;
using Ixnovik.Core.DataModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ixnovik.Core.Shared;
using Cirrious.MvvmCross.ViewModels;
using System.Windows.Input;
using System.Linq.Expressions;
using Ixnovik.Core.Signals;

namespace Ixnovik.Core
{
	public class CompanyEditViewModel : CompanyViewModel, IFormValidate, IPostSaveSignal
    {
		private FormValidation validation;
        public event Action<IMvxViewModel> PostSave;

		public CompanyEditViewModel() 
		{
			this.SetupValidation();
		}

		public Dictionary<string, ValidationItem> Errors { get; set; }

        private ObservableCollection<AddressCellViewModel> _addresses;
        public ObservableCollection<AddressCellViewModel> Addresses
        {
            get
            {
                // Copies the inherited addresses into an observable collection on first read.
                // Added and removed cells change only this copy until a save.
                this._addresses = this._addresses ?? new ObservableCollection<AddressCellViewModel>(base.Addresses);
                return this._addresses;
            }
            set
            {
                this._addresses = value;
            }
        }

        private ObservableCollection<TagAttribution> _tagAttributions;
		public ObservableCollection<TagAttribution> TagAttributions
		{
			get
			{
				// Loaded on first read only. DoPerformSave checks the backing field, so tags the
				// user never touched are not saved again.
				this._tagAttributions = this._tagAttributions ?? new ObservableCollection<TagAttribution>(TagAttribution.GetFor(this.Company));
				return this._tagAttributions;
			}
			set
			{
				this._tagAttributions = value;
			}
		}

		public override List<Tag> Tags
		{
			get
			{
				return Tag.GetCompanyTags();
			}
		}

		private void SetupValidation()
		{
			this.validation = new FormValidation(this);
			this.validation.AddValidation(new StringValidation(() => this.BrandName));
		}

		/// <summary>
		/// The first invalid item ends the check: the brand-name rule first, then each address cell
		/// in order.
		/// </summary>
		public bool Validate()
		{
			if(!this.validation.Validate())
			{
				return false;
			}
			foreach(var addressCell in this.Addresses)
			{
				if(!addressCell.IsValid)
				{
					return false;
				}
			}
			return true;
		}

        private MvxCommand _saveCommand;
		public ICommand Save
        {
            get { 
                _saveCommand = _saveCommand ?? new MvxCommand(DoSave);
                return this._saveCommand; 
            }
        }

        private MvxCommand _addAddress;
        public ICommand AddAddress
        {
            get
            {
                _addAddress = _addAddress ?? new MvxCommand(DoAddAddress);
                return _addAddress;
            }
        }

        private void DoAddAddress()
        {
            var address = new AddressCellViewModel();

            // The handler captures this cell, so the remove button deletes exactly the address it
            // belongs to.
            address.DoRemoveItem += () => {
                this.Addresses.Remove(address);
                this.RaisePropertyChanged(() => this.Addresses);                
            };

            this.Addresses.Add(address);
            RaisePropertyChanged(() => Addresses);
        }

		private void DoSave()
		{
			if(!this.Validate())
			{				
				return;
			}
			this.PerformLongTask(() => DoPerformSave());
		}

		private void DoPerformSave()
		{
            bool created = false;
            // A LocalAccountId of zero marks a company not yet stored. Only then are the account
            // and creator set, and an owner permission is added after the save.
            if (Company.LocalAccountId == 0) 
            {
                Company.Account = IxnovikInfo.GetAccount();
                Company.CreatedBy = IxnovikInfo.GetUser();
                created = true;
            }
            Company.Website = Website.Website;
			// Saved before the email, phone, addresses and tags, because each of them links to
			// this company.
			Company.Save();
            if (created)
            {
                CreatePermission();
            }

            this.SaveCompanyEmail();
            this.SaveCompanyPhone();

            foreach (AddressCellViewModel cell in this.Addresses)
            {
                this.SaveAddress(cell);
            }
            if (_tagAttributions != null) {
                // Skips attributions that are both new (LocalId 0) and deleted, so nothing is
                // stored for a tag added and removed before the first save. ToList takes a
                // snapshot before saving.
                foreach (TagAttribution tagAtt in _tagAttributions.Where(ta => ta.LocalId != 0 || !ta.WasDeleted).ToList()) {
                    tagAtt.Company = Company;
                    tagAtt.Save();
                }
            }

			SyncService.PublishNow();

            if (this.PostSave != null) {
                PostSave(this);
            }
            SegmentHelper.TrackEvent(created ? "Empresa Criada" : "Empresa Editada");
			this.Close(this);
		}

        private void CreatePermission()
        {            
            // Grants the creating user access to the new company, so they still see it when
            // company permissions are on.
            User user = IxnovikInfo.GetUser();

            CompanyPermission permission = new CompanyPermission 
            {
                Account = Company.Account,
                Company = Company,
                User = user,
                CreatedBy = user,
                CreationTimestamp = DateTime.Now,
            };

            permission.Save();
        }

        private void SaveCompanyEmail()
        {
            // A non-empty address is saved and linked to the company. An empty one is marked
            // deleted, but only if it was stored before (LocalId not zero); an empty new model is
            // not saved.
            if (!string.IsNullOrEmpty(this.Email.Model.EmailAddress))
            {
                var model = this.Email.Model;
                model.Account = this.Company.Account;
                model.Company = this.Company;
                model.Save();
            }
            else if (this.Email.Model.LocalId != 0)
            {
                var model = this.Email.Model;
                // User cleaned the email and saved
                model.WasDeleted = true;
                model.Save();
            }
        }

        private void SaveCompanyPhone()
        {
            if (!string.IsNullOrEmpty(this.Phone.Model.PhoneNumber))
            {
                var model = this.Phone.Model;
                model.Account = this.Company.Account;
                model.Company = this.Company;
                model.Save();
            }
            else if (this.Phone.Model.LocalId != 0)
            {
                var model = this.Phone.Model;
                // User cleaned the phone and saved
                model.WasDeleted = true;
                model.Save();
            }
        }

        private void SaveAddress(AddressCellViewModel cell)
        {
            var address = cell.Address;
            address.Account = this.Company.Account;
            address.Company = this.Company;
            address.Save();

            SaveAddressPhone(address, cell.PhoneObject);
        }

		private void SaveAddressPhone(Address address, Phone addressPhone)
		{
			// Works like SaveCompanyPhone, but uses IsNullOrWhiteSpace, so a phone of only spaces
			// counts as empty and is deleted or skipped.
			if(!string.IsNullOrWhiteSpace(addressPhone.PhoneNumber))
			{
				addressPhone.Account = address.Account;
				addressPhone.Address = address;
				addressPhone.Save();
			}
			else if(addressPhone.LocalId != 0)			
			{
				addressPhone.WasDeleted = true;
				addressPhone.Save();
			}
		}
	}
}
