/*
 * Presents one opportunity with its accepted invitees and its proposals, and opens screens to edit
 * the opportunity, add a proposal or view a proposal. Init, or the two-argument constructor, sets
 * the opportunity, and the invite and proposal cell lists are built from it. OnCreate subscribes
 * to post-save signals from the edit and proposal screens. A save only sets a stale flag; the next
 * OnShow reloads the opportunity, rebuilds both lists and refreshes every binding.
 */
using System;
using Ixnovik.Core.DataModel;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;
using Ixnovik.Core.Shared;

namespace Ixnovik.Core
{
	public class OpportunityViewModel : BaseViewModel
    {
        #region Private State

        /// <summary>
        /// Set by any subscribed post-save signal and cleared once OnShow has reloaded, so several
        /// saves while the screen is hidden lead to a single reload.
        /// </summary>
        private bool IsStale;
		private bool _allowProposalCreation;
		private Opportunity _opportunity;
        private List<Tag> tags;
		private List<InviteCellViewModel> _invites;
		private List<ProposalCellViewModel> _proposals;

		#endregion

		#region Constructors

		public virtual void Init(int LocalOpportunityId, int LocalCompanyId)
        {
            // An id with no row falls back to an empty Opportunity. The company is read from
            // LocalCompanyId only when the loaded record has none. The opportunity must be set
            // before the two Load calls, which read it.
            _opportunity = Db.GetWithChildren<Opportunity>(LocalOpportunityId) ?? new Opportunity();
			if (_opportunity.Company == null)
			{
				_opportunity.Company = Db.Get<Company>(LocalCompanyId);
			}
			LoadInvites();
			LoadProposals();
            AllowProposalCreation = IxnovikInfo.GetAccount().AllowProposalsCreation;
        }

		public OpportunityViewModel()
		{
		}

		public OpportunityViewModel(Company company, Opportunity opportunity)
		{
			// A LocalId of 0 marks an unsaved opportunity, which is used as given; a saved one is
			// reloaded with its children. In both cases the company argument replaces the record's
			// own company.
			if (opportunity.LocalId != 0)
			{
				_opportunity = Db.GetWithChildren<Opportunity>(opportunity);
			}
			else
			{
				_opportunity = opportunity;
			}
			_opportunity.Company = company;
			AllowProposalCreation = IxnovikInfo.GetAccount().AllowProposalsCreation;
		}

		#endregion

		#region Overriden Methods

		public override void OnCreate()
        {
            base.OnCreate();
            // These three subscriptions must stay paired with the three disconnects in OnClose.
            ConnectPostSave(PostSaveReceiver, typeof(OpportunityEditViewModel));
			ConnectPostSave(PostSaveReceiver, typeof(ProposalEditViewModel));
			ConnectPostSave(PostSaveReceiver, typeof(ProposalViewModel));
		}

		public override void OnShow()
        {
            base.OnShow();
            if (IsStale)
            {
                ReloadData();
                // Invites and Proposals raise no change of their own, so this full refresh is what
                // updates their bindings.
                RaiseAllPropertiesChanged();
                IsStale = false;
            }
        }

		public override void OnClose()
        {
            DisconnectPostSave(PostSaveReceiver, typeof(OpportunityEditViewModel));
			DisconnectPostSave(PostSaveReceiver, typeof(ProposalEditViewModel));
			DisconnectPostSave(PostSaveReceiver, typeof(ProposalViewModel));
            base.OnClose();
        }

        private void PostSaveReceiver(IMvxViewModel viewModel)
        {
            IsStale = true;
        }

        private void ReloadData()
        {
            // Re-reads the current opportunity with its children through the setter, which raises
            // change for Opportunity. The lists are then rebuilt from the new record.
            Opportunity = Db.GetWithChildren<Opportunity>(Opportunity);
			LoadInvites();
			LoadProposals();
        }

		protected void LoadInvites()
		{
			if (Opportunity.OpportunityInvites != null)
			{
                // Keeps only accepted invites that do not belong to the owner. Each is reloaded
                // with its children so that InviteCellViewModel.InvitesName can read the invited
                // person. A null collection gives an empty list.
                _invites = new List<InviteCellViewModel>(Opportunity.OpportunityInvites.Where(invite => invite.Status == OpportunityInviteStatus.ACCEPTED && invite.IsOpportunityOwner == false).Select((invite) =>
				{
					invite = Db.GetWithChildren<OpportunityInvite>(invite);
					return new InviteCellViewModel(invite);
				})).ToList();
			}
			else
			{
				_invites = new List<InviteCellViewModel>();
			}
		}

		protected void LoadProposals()
		{
			if (Opportunity.Proposals != null)
			{
				_proposals = new List<ProposalCellViewModel>(Opportunity.Proposals.Select((proposal) =>
				{
					return new ProposalCellViewModel(proposal);
				})).ToList();
			}
			else
			{
				_proposals = new List<ProposalCellViewModel>();
			}
		}

		#endregion

		#region Public Properties

		public bool AllowProposalCreation
		{
			get { return _allowProposalCreation; }
			set
			{
				_allowProposalCreation = value;
				RaisePropertyChanged(() => AllowProposalCreation);
			}
		}

		public Company Company
        {
            get { return Opportunity.Company; }
            set { Opportunity.Company = value; }
        }

        public Opportunity Opportunity
        {
            get { return _opportunity; }
            set
            {
                _opportunity = value;
                RaisePropertyChanged(() => Opportunity);
            }
        }

        public virtual List<Tag> Tags
        {
            get
            {
                tags = tags ?? Tag.GetFor(_opportunity); ;
                return tags;
            }
        }

        public string Name
        {
            get { return Opportunity.Name; }
            set
            {
                Opportunity.Name = value;
                RaisePropertyChanged(() => Name);
            }
        }

		public string CreatedAt
		{
			get { return $"{Opportunity.CreatedAt:d}"; }
		}

		public string CreatedBy
		{
			get
			{
				// Any exception while reading the opener, such as OpenBy being null, returns an
				// empty string instead of failing the binding.
				try
				{
					return Opportunity.OpenBy.FirstName + " " + Opportunity.OpenBy.LastName;
				}
				catch (Exception)
				{
					return string.Empty;
				}
			}
		}

		public List<InviteCellViewModel> Invites
		{
			get { return _invites; }
			set { _invites = value; }
		}

		public List<ProposalCellViewModel> Proposals
		{
			get { return _proposals; }
			set { _proposals = value; }
		}

		#endregion

		#region UI Actions

		public ICommand EditOpportunity
		{
			get
			{
				// The property names of the anonymous object are the navigation parameters, so
				// they must keep matching the target's Init parameters.
				return new MvxCommand(() => ShowViewModel<OpportunityEditViewModel>(new
				{
					LocalOpportunityId = _opportunity.LocalId,
					LocalCompanyId = _opportunity.LocalCompanyId
				}));
			}
		}

		public ICommand HandleRowClick
		{
			get
            {
                return new MvxCommand<object>((obj) => 
                {
					// Only proposal rows navigate, and a click on any other row type does nothing.
					// LocalProposalId matches the parameter of ProposalViewModel.Init.
					if(obj is ProposalCellViewModel)
					{
						ProposalCellViewModel viewModel = (obj as ProposalCellViewModel);
						ShowViewModel<ProposalViewModel>(new { LocalProposalId = viewModel.Proposal.LocalId });
					}
                    return;
                });
			}
		}

		public ICommand AddProposal
		{
            get
            {
                // LocalOpportunityId matches ProposalEditViewModel.Init, which creates the new
                // proposal for this opportunity.
                return new MvxCommand(() => ShowViewModel<ProposalEditViewModel>(new { LocalOpportunityId = _opportunity.LocalId }));
            }
		}
		#endregion


		/// <summary>
		/// Wraps an OpportunityInvite as a list cell. The typed property casts the shared Model
		/// with as, so a model of another type reads as null.
		/// </summary>
		public class InviteCellViewModel : BaseCellViewModel
		{
			public OpportunityInvite OpportunityInvite
			{
				get { return Model as OpportunityInvite; }
				set { Model = value; }
			}

			public string InvitesName
			{
				get
				{
					return OpportunityInvite.Invites.FirstName + " " + OpportunityInvite.Invites.LastName;
				}
			}

			public InviteCellViewModel(object model) : base(model) { }

			public InviteCellViewModel()
			{
				Model = new OpportunityInvite();
			}
		}

    }
}
