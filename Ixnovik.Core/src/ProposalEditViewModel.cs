/*
 * Creates a new proposal for an opportunity, validates its code and value, then saves it with an
 * optional first appraisal. Init loads the opportunity and attaches a new Proposal. The Save
 * command validates and then hands persistence to a long-running task. That task publishes the
 * sync and raises PostSave before closing, so listeners such as the opportunity screen can mark
 * themselves stale.
 */
using System;
using System.Linq;
using System.Globalization;
using Ixnovik.Core.DataModel;
using System.Collections.Generic;
using System.Windows.Input;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using Ixnovik.Core.Shared;
using Ixnovik.Core.Signals;
using Ixnovik.Core.Validations;

namespace Ixnovik.Core
{
    public class ProposalEditViewModel : BaseViewModel, IFormValidate, IPostSaveSignal
    {
		public event Action<IMvxViewModel> PostSave;

        private FormValidation validation;

		private Proposal _proposal;
        private int _appraisal;
        private MvxCommand _saveCommand;

		public Opportunity Opportunity { get; set; }
		public Proposal Proposal
		{
			get { return _proposal; }
			set
			{
				_proposal = value;
				RaisePropertyChanged(() => Proposal);
			}
		}

        public bool IsValid
        {
            get
            {
                return validation.Validate();
            }
        }

		public Dictionary<string, ValidationItem> Errors { get; set; }

		public string ExternalAppCode
		{
			get { return Proposal.ExternalAppCode; }
			set
			{
				Proposal.ExternalAppCode = value;
				RaisePropertyChanged(() => ExternalAppCode);
			}
		}

        public string ValueText
        {
            // Invariant culture in both directions keeps "." as the decimal point, so "1234.5"
            // stores 1234.5m. Empty or null text stores 0, and non-numeric text makes
            // decimal.Parse throw.
            get { return Proposal.Value.ToString(CultureInfo.InvariantCulture); }
            set { 
                if (string.IsNullOrEmpty(value))
                {
                    Proposal.Value = 0;
                }
                else
                {
                    Proposal.Value = decimal.Parse(value, CultureInfo.InvariantCulture);
                }

                RaisePropertyChanged(() => ValueText);
            }
        }

		public string ExpiresOn
		{
			get
			{
				return Proposal.ExpiresOn.ToString("dd/MM/yyyy");
			}
		}

        public int Appraisal
        {
            get
            {
                return _appraisal;
            }
            set
            {
                // AppraisalText is derived from this value, so both changes are raised; a value of
                // 50 shows as "50%".
                _appraisal = value;
                RaisePropertyChanged(() => Appraisal);
                RaisePropertyChanged(() => AppraisalText);
            }
        }

		public string AppraisalText
		{
			get 
			{ 
				return $"{_appraisal}%";
			}
			set 
			{
			}
		}

		public ProposalEditViewModel()
        {
            // The validators hold lambdas that read Proposal only when they run, so they see the
            // Proposal that Init assigns after this constructor.
            SetupValidation();
        }

		public void Init(int LocalOpportunityId)
		{
            Opportunity = Db.Get<Opportunity>(LocalOpportunityId);
            Proposal = new Proposal();
            Proposal.Opportunity = Opportunity;
        }

        private void SetupValidation()
        {
            validation = new FormValidation(this);
			validation.AddValidation(new Validations.StringValidation(() => Proposal.ExternalAppCode));
			validation.AddValidation(new Validations.NumberValidation(() => Proposal.Value));
		}

		public bool Validate()
		{
			if (!validation.Validate())
			{
				return false;
			}
			return true;
		}

		#region UI Actions

		public ICommand ShowExpirationPicker
        {
            get
            {
				return new MvxCommand(() =>
				{
					var message = Localization.LocalizeText("x_days");

					var builder = Mvx.Resolve<Cyroto.MvxPlugins.UI.Core.IListItemPickerBuilder>();
					var picker = builder.Create();
					picker.Title = Localization.LocalizeText("expires_on");
					// The keys are the TimeSpan choices themselves, and OnItemSelected casts them
					// back. Each label fills the localized x_days format with the span's
					// TotalDays.
					picker.Items = Proposal.ExpirationChoices.ToDictionary(item => (object)item, item => String.Format(message, item.TotalDays));
					picker.OnItemSelected = obj =>
					{
						var timeSpan = (TimeSpan)obj;
						// Counts from today's midnight, so picking a 30-day span gives a date 30
						// days ahead at 00:00.
						Proposal.ExpiresOn = DateTime.Now.Date + timeSpan;
						RaisePropertyChanged(() => ExpiresOn);
					};
					builder.Show(picker);
				});
            }
		}

		public ICommand Save
		{
			get
			{
                // Created once and reused on later reads.
                _saveCommand = _saveCommand ?? new MvxCommand(DoSave);
                return _saveCommand;
            }
		}

		private void DoSave()
		{
            // Invalid input ends the save silently, and nothing is persisted or closed.
            if (!Validate())
            {
                return;
            }
            PerformLongTask(DoPerformSave);
        }

        private void DoPerformSave()
        {
            var account = IxnovikInfo.GetAccount();

            // An account id of 0 means none is set yet, so the current account is attached; an
            // existing account is kept.
            if (Proposal.LocalAccountId == 0)
            {
                Proposal.Account = account;
            }

            var user = GetUser;

            // CreatedAt is stamped on every save, and the status is forced to "O", the open state
            // that ProposalViewModel treats as changeable.
            Proposal.CreatedAt = DateTime.Now;
            if (Proposal.OpenBy == null)
            {
                Proposal.OpenBy = user;
            }
            Proposal.Status = "O";
            Proposal.Save();

            // The proposal is saved first so that the appraisal can reference it; an appraisal of
            // 0 records none.
            if (_appraisal > 0)
            {
                var appraisal = new ProposalAppraisal
                {
                    Account = account,
                    Appraiser = user,
                    Date = DateTime.Now,
                    Proposal = Proposal,
                    Probability = _appraisal
                };
                appraisal.Save();
            }
            SyncService.PublishNow();
            if (PostSave != null)
            {
                PostSave(this);
            }

            Close(this);
        }
		#endregion
	}
}
