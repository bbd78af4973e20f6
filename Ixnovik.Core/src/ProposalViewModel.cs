/*
 * Shows one proposal and lets the user move it out of the open state or record a new appraisal.
 * Init loads the proposal with its children and builds the extra-info rows. The display properties
 * derive their text from the proposal's status, dates, value and latest appraisal. ChangeStatus
 * and Appraise open list pickers; each selection is persisted, published through SyncService and
 * announced through PostSave, which the opportunity screen listens for. Both actions do nothing
 * unless the status is "O".
 */
using System;
using Ixnovik.Core.DataModel;
using System.Collections.Generic;
using System.Windows.Input;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using Ixnovik.Core.Shared;
using Ixnovik.Core.Signals;

namespace Ixnovik.Core
{
	public class ProposalViewModel : BaseViewModel, IPostSaveSignal
	{
		public event Action<IMvxViewModel> PostSave;

        public event Action StatusChanged;

		private bool _allowProposalCreation;

		private Proposal _proposal;
        private MvxCommand _changeStatus;
        private MvxCommand _appraise;

        public void Init(int LocalProposalId)
        {
            // An unknown id yields an empty Proposal rather than null, so the getters below still
            // have an object to read.
            _proposal = Db.GetWithChildren<Proposal>(LocalProposalId) ?? new Proposal();
            if (Proposal.ExtraInfos != null)
            {
                SetupExtraInfo();
            }
            AllowProposalCreation = IxnovikInfo.GetAccount().AllowProposalsCreation;
        }

		public List<ExtraInfoViewModel> _extraInfo = new List<ExtraInfoViewModel>();

		
        public ProposalViewModel()
        {
        }

        public bool AllowProposalCreation
		{
			get { return _allowProposalCreation; }
			set
			{
				_allowProposalCreation = value;
				RaisePropertyChanged(() => AllowProposalCreation);
			}
		}

        public bool CanChangeStatus
        {
            get
            {
                // Requires both the account's permission and an open proposal.
                return AllowProposalCreation && Proposal.Status == "O";
            }
        }

		public Proposal Proposal
		{
			get { return _proposal; }
			set
			{
				_proposal = value;
				RaisePropertyChanged(() => Proposal);
			}
		}

		public Opportunity Opportunity
		{
			get { return Proposal.Opportunity; }
		}

		public string OpenByName
		{
            get { return Proposal.OpenBy.FirstName + " " + Proposal.OpenBy.LastName; }
            set { }
		}

        public string ExternalAppCode
        {
            get { return Proposal.ExternalAppCode; }
            set { }
        }

        public string StatusText
        {
            get
            {
                DateTime timestamp;
                string text;

                if (Proposal.Status == "O") {
                    timestamp = Proposal.CreatedAt;
                } else if (Proposal.Status == "E") {
                    timestamp = Proposal.ExpiresOn == default(DateTime)
                            ? Proposal.CreatedAt.Date + TimeSpan.FromDays(30)
                            : Proposal.ExpiresOn;
                } else {
                    timestamp = Proposal.ModifiedAt;
                }

                switch(Proposal.Status) 
                {
                    case "O":
                        text = Localization.LocalizeText("proposal_open_on");
                        break;
                    case "A":
                        text = Localization.LocalizeText("proposal_accepted_on");
                        break;
                    case "C":
                        text = Localization.LocalizeText("proposal_canceled_on");
                        break;
                    case "D":
                        text = Localization.LocalizeText("proposal_denied_on");
                        break;
                    case "E":
                        text = Localization.LocalizeText("proposal_expired_on");
                        break;
                    // An unrecognized code is logged as an error and shown with the generic
                    // modified text instead of throwing.
                    default:
                        text = Localization.LocalizeText("proposal_modified_on");
                        Mvx.Error("Unknown Proposal Status: " + Proposal.Status);
                        break;
                }
                    
                // Each localized text is a format string whose placeholder receives the date in
                // day, month, year order.
                return string.Format(text, timestamp.ToString("dd/MM/yyyy"));
            }
            set { }
        }

		public bool IsValid {
			get { return Proposal.Status == "O"; }
		}

		public string ExpiresOn
		{
			get
			{
                // Uses the same 30-day fallback as StatusText: a proposal created on day D with no
                // ExpiresOn shows D plus 30 days.
                var expiresOn = Proposal.ExpiresOn == default(DateTime) ?
                    Proposal.CreatedAt.Date + TimeSpan.FromDays(30) :
                    Proposal.ExpiresOn;

				return expiresOn.ToString("dd/MM/yyyy");
			}
		}

		public string AppraisalText
		{
            // Falls back to the Probability of a new ProposalAppraisal when the proposal has no
            // appraisal yet.
            get { return ((Proposal.GetLastAppraisal() ?? new ProposalAppraisal()).Probability.ToString() + "%"); }
           	set { }
		}

		public string FormattedValue
		{
			get
            {
                // Zero is shown as an empty string; other values use the current culture's
                // currency format.
                if (Proposal.Value == 0) {
                    return string.Empty;
                }
                return $"{Proposal.Value:C}";
            }
			set { }
		}

		public List<ExtraInfoViewModel> ExtraInfo
		{
			get => _extraInfo;
			set
			{
				_extraInfo = value;
				RaisePropertyChanged(() => ExtraInfo);
			}
		}

		private void SetupExtraInfo()
		{
			// Rows are appended to the existing list without a change notification. Entries whose
			// metadata id finds no record are skipped.
			foreach (var extraInfo in ProposalExtraInfo.GetFor(Proposal))
			{
				var metadata = Db.Get<ExtraInfoMetadata>(extraInfo.LocalMetadataId);
				if (metadata != null)
				{
					var viewModel = new ExtraInfoViewModel();
					viewModel.Title = metadata.Title;
					viewModel.Build(metadata.InfoType, metadata.Specification, extraInfo.Value);

					ExtraInfo.Add(viewModel);
				}
			}
		}

		public ICommand ChangeStatus
		{
			get
			{
				_changeStatus = _changeStatus ?? new MvxCommand(DoChangeStatus);
                return _changeStatus;
            }
		}
        private void DoChangeStatus()
        {
            if (Proposal.Status != "O")
            {
                return;
            }

            // The keys are the status codes as strings, which the selection handler casts back.
            // Only accept, cancel and deny are offered.
            var translations = new Dictionary<Object, string>();
            translations.Add("A", Localization.LocalizeText("proposal_accepted"));
            translations.Add("C", Localization.LocalizeText("proposal_canceled"));
            translations.Add("D", Localization.LocalizeText("proposal_denied"));

            var builder = Mvx.Resolve<Cyroto.MvxPlugins.UI.Core.IListItemPickerBuilder>();
            var picker = builder.Create();
            picker.Title = Localization.LocalizeText("change_proposal_status");
            picker.DismissText = Localization.LocalizeText("cancel");
            picker.Items = translations;
            picker.OnItemSelected += (obj) =>
            {
                HandleStatusSelected((string)obj);
            };
            builder.Show(picker);
        }

        private void HandleStatusSelected(string status)
        {
            var user = GetUser;
            // Only A, C and D are accepted; any other value throws before the proposal is
            // modified.
            switch (status)
            {
                case "A":
                case "C":
                case "D":
                    Proposal.Status = status;
                    break;
                default:
                    throw new InvalidOperationException("Unknown Proposal Status");
            }

            // StatusText shows ModifiedAt for these closed states, and ClosedBy records who made
            // the change.
            Proposal.ModifiedAt = DateTime.Now;
            Proposal.ClosedBy = user;

            // Saving requires a persisted proposal, and a LocalId of 0 throws here before Save is
            // called.
            if (Proposal.LocalId == 0)
            {
                throw new InvalidOperationException("Proposal.LocalId expected");
            }
            Proposal.Save();

            // Publishing and PostSave come after the save so that listeners reload persisted data.
            // StatusChanged and the StatusText refresh then update this screen.
            SyncService.PublishNow();
            if (PostSave != null)
            {
                PostSave(this);
            }

            if (StatusChanged != null)
            {
                StatusChanged();
            }
            RaisePropertyChanged(() => StatusText);
        }

        public ICommand Appraise
        {
            get
            {
                _appraise = _appraise ?? new MvxCommand(DoAppraise);
                return _appraise;
            }
        }

        private void DoAppraise()
        {
            if (Proposal.Status != "O")
            {
                return;
            }

            // The keys are boxed ints, which HandleAppraise casts back with (int). The
            // probabilities go from 0 to 100 in steps of 25.
            var translations = new Dictionary<Object, string>();
            translations.Add(0, "0%");
            translations.Add(25, "25%");
            translations.Add(50, "50%");
            translations.Add(75, "75%");
            translations.Add(100, "100%");

            var builder = Mvx.Resolve<Cyroto.MvxPlugins.UI.Core.IListItemPickerBuilder>();
            var picker = builder.Create();
            picker.Title = Localization.LocalizeText("appraise_proposal");
            picker.DismissText = Localization.LocalizeText("cancel");
            picker.Items = translations;
            picker.OnItemSelected += (obj) => HandleAppraise((int)obj);
            builder.Show(picker);
        }

        private void HandleAppraise(int probability)
        {
            var account = IxnovikInfo.GetAccount();
            var user = GetUser;

            var appraisal = new ProposalAppraisal();
            appraisal.Account = account;
            appraisal.Appraiser = user;
            appraisal.Date = DateTime.Now;
            appraisal.Proposal = Proposal;
            appraisal.Probability = probability;
            appraisal.Save();

            SyncService.PublishNow();
            if (PostSave != null)
            {
                PostSave(this);
            }

            // The saved appraisal is added to the loaded proposal's list so that this screen has
            // it without a reload, and AppraisalText is refreshed afterwards.
            Proposal.ProposalAppraisals.Add(appraisal);
            RaisePropertyChanged(() => AppraisalText);
        }
    }
}
