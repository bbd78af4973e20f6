/*
 * Edits or creates an opportunity together with its proposals and salesman invites, then writes
 * them to the local store in one long task. Invites and Proposals hide the base collections with
 * observable ones built on first read, and each invite row gets a remove action that moves it into
 * DeletedInvites. Save first checks the name rule and every proposal. DoPerformSave then stores
 * the opportunity and, for a new one, an accepted owner invite for the current user. Next come
 * proposals when the account allows them, invites added in this session, and revocations for
 * removed stored invites. Last it publishes the sync, raises PostSave and closes.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Providers;
using Ixnovik.Core.Signals;
using Ixnovik.Core.Validations;
using Cirrious.MvvmCross.ViewModels;
using System.Linq.Expressions;

namespace Ixnovik.Core
{

  public class OpportunityEditViewModel : OpportunityViewModel, IFormValidate, IPostSaveSignal
  {
    /// <summary>
    /// Built over this instance with one StringValidation rule on Name.
    /// </summary>
    FormValidation validation;
    public string ValidationMessage;

    #region Constructor
    public override void Init(int LocalOpportunityId, int LocalCompanyId)
    {
      base.Init(LocalOpportunityId, LocalCompanyId);
      // True only when the account allows proposal creation and the opportunity is new (LocalId
      // 0). Proposals caches its collection on first read using this flag, so it has to be set
      // before that read.
      AllowProposalCreation = Shared.IxnovikInfo.GetAccount().AllowProposalsCreation && this.Opportunity.LocalId == 0;
    }

    public OpportunityEditViewModel() : base()
    {
      validation = new FormValidation(this);
      validation.AddValidation(new StringValidation(() => Name));
    }

    public OpportunityEditViewModel(Company company, Opportunity opportunity) : base(company, opportunity)
    {
      validation = new FormValidation(this);
      validation.AddValidation(new StringValidation(() => Name));
    }
    #endregion

    #region  IFormValidate implementation
    public Dictionary<string, ValidationItem> Errors { get; set; }
    #endregion

    #region properties
    private ObservableCollection<InviteCellViewModel> _invites;
    public new ObservableCollection<InviteCellViewModel> Invites
    {
      get
      {
        // Built once from base.Invites with a remove action on each row; later reads return the
        // same collection, so adds and removes persist until the save.
        _invites = _invites ?? new ObservableCollection<InviteCellViewModel> (base.Invites.Select (WithRemoveAction));
        return _invites;

      }
      set
      {
        _invites = value;
      }
    }

    private bool _allowProposalCreation = false;
    public bool AllowProposalCreation {
      get {
        return _allowProposalCreation;
      }
      set {
        _allowProposalCreation = value;
        RaisePropertyChanged (() => AllowProposalCreation);
      }
    }
    
    private ObservableCollection<ProposalCellViewModel> _proposals;
    public new ObservableCollection<ProposalCellViewModel> Proposals
    {
      get
      {
        if (_proposals == null) {
          // When the flag is off the collection starts empty, so the base proposals are neither
          // shown nor saved from this screen.
          if (AllowProposalCreation) {
            _proposals = new ObservableCollection<ProposalCellViewModel> (base.Proposals);
          }
          else {
            _proposals = new ObservableCollection<ProposalCellViewModel>();
          }
        }

        return _proposals;

      }
      set
      {
        _proposals = value;
      }
    }

    public List<InviteCellViewModel> DeletedInvites { get; set; }
    #endregion

    public event System.Action<IMvxViewModel> PostSave;

    #region methods
    public bool Validate()
    {
      if (!validation.Validate()) {
        return false;
      }

      // The first invalid proposal stops the check; proposals are only reached when the name rule
      // passes.
      foreach (var proposal in Proposals) {
        if (!proposal.IsValid) {
          return false;
        }
      }

      return true;
    }

    public ICommand AddProposal
    {
      get
      {
        return new MvxCommand(DoAddProposal);
      }
    }

    void DoAddProposal()
    {
      var proposal = new ProposalCellViewModel();
      // The handler captures this proposal instance, so removing it takes out exactly that row.
      proposal.DoRemoveItem += () => { 
        Proposals.Remove(proposal);
        RaisePropertyChanged (() => Proposals);
      };

      Proposals.Add(proposal);
      RaisePropertyChanged (() => Proposals);
    }

    public ICommand InviteSalesman
    {
      get
      {
        return new MvxCommand(DoInviteSalesman);
      }
    }

    void DoInviteSalesman()
    {
      // Users already invited, the current user and the opener are excluded from the search.
      var alreadyInvitedUsers = Invites.Select (item => (item.Model as OpportunityInvite).Invites).ToList ();

      alreadyInvitedUsers.Add (GetUser);
      alreadyInvitedUsers.Add (Opportunity.OpenBy);

      var searchProvider = new UserSearchProvider {
        ExcludeUsers = alreadyInvitedUsers
      };

      searchProvider.OnItemSelected += item => {
        var invitedUser = item.Model as User;

        // The new invite is added through the main-thread dispatcher because Invites is bound to
        // the view.
        Cirrious.CrossCore.Mvx.Resolve<Cirrious.MvvmCross.Views.IMvxViewDispatcher>().RequestMainThreadAction(() => {
          Invites.Add (WithRemoveAction (new InviteCellViewModel (new OpportunityInvite {
            Invites = invitedUser,
            InvitedBy = GetUser
          })));
          RaisePropertyChanged (() => Invites);
        });
      };

      // The provider is registered as the ISearchProvider singleton just before the search list is
      // shown.
      Cirrious.CrossCore.Mvx.RegisterSingleton<ISearchProvider> (searchProvider);
      ShowViewModel<SearchableListViewModel> ();
    }

    InviteCellViewModel WithRemoveAction (InviteCellViewModel invite)
    {
      // A removed row is kept in DeletedInvites, so the save revokes it.
      invite.DoRemoveItem += () => {
        Invites.Remove (invite);
        DeletedInvites = DeletedInvites ?? new List<InviteCellViewModel> ();
        DeletedInvites.Add (invite);
        RaisePropertyChanged (() => Invites);
      };
      return invite;
    }

    MvxCommand _saveCommand;
    public ICommand Save
    {
      get
      {
        // Created once, so every read of Save returns the same command.
        _saveCommand = _saveCommand ?? new MvxCommand(DoSave);
        return _saveCommand;
      }
    }

    void DoSave()
    {
      if (!Validate()) {
        return;
      }

      // Validation runs first, so an invalid form never starts the long task.
      PerformLongTask(DoPerformSave);
    }

    void DoPerformSave()
    {
      var account = Shared.IxnovikInfo.GetAccount ();

      if (Opportunity.LocalAccountId == 0) {
        Opportunity.Account = account;
      }

      var user = GetUser;

      if (Opportunity.LocalId == 0) {
        Opportunity.CreatedAt = DateTime.Now;
      }
      if (Opportunity.OpenBy == null) {
        Opportunity.OpenBy = user;
      }

      // Taken before Opportunity.Save so the owner-invite step depends on the state before saving.
      var opportunityNew = Opportunity.LocalId == 0;

      if (opportunityNew) {
        Opportunity.Account = Shared.IxnovikInfo.GetAccount();
      }

      Opportunity.Save();
      if (opportunityNew) {
        // The creator is recorded as an already accepted owner invite to themselves.
        var opportunityInvite = new OpportunityInvite {
          Opportunity = Opportunity,
          InvitedBy = user,
          Invites = user,
          OpenDate = DateTime.Now,
          AcceptedDate = DateTime.Now,
          Status = OpportunityInviteStatus.ACCEPTED,
          IsOpportunityOwner = true
        };

        opportunityInvite.Save ();
      }

      // Guarded by the account setting alone; for an existing opportunity Proposals started empty,
      // so nothing is saved then.
      if (account.AllowProposalsCreation) {
        SaveProposals (user, account);
      }

      // Only invites with LocalId 0, the ones added in this session, are stamped accepted and
      // saved; stored invites are left alone.
      var invites = Invites.Select (cell => cell.Model as OpportunityInvite)
                           .Where (invite => invite.LocalId == 0)
                           .ToList ();

      foreach (var invite in invites) {
        invite.Opportunity = Opportunity;
        invite.OpenDate = DateTime.Now;
        invite.AcceptedDate = DateTime.Now;
        invite.Status = OpportunityInviteStatus.ACCEPTED;
        invite.Save ();
      }

      if (DeletedInvites != null) {
        // Only removed invites that were already stored (LocalId above 0) get a revoke record and
        // REVOKED status; a row added and removed before saving is simply dropped.
        var deletedInvites = DeletedInvites.Select (cell => cell.Model as OpportunityInvite)
                                           .Where (invite => invite.LocalId > 0)
                                           .ToList ();

        foreach (var deletedInvite in deletedInvites) {
          var revoke = new OpportunityRevoke ();
          revoke.Opportunity = Opportunity;
          revoke.RevokedBy = Shared.IxnovikInfo.GetUser ();
          revoke.Revokes = deletedInvite.Invites;
          revoke.RevokedDate = DateTime.Now;
          deletedInvite.Status = OpportunityInviteStatus.REVOKED;

          revoke.Save ();
          deletedInvite.Save ();
        }
      }

      // Runs after every local save, then PostSave listeners are told, then the screen closes.
      SyncService.PublishNow ();

      if (PostSave != null) {
        PostSave (this);
      }

      Close (this);
    }

    void SaveProposals (User user, Account account)
    {
      var proposals = Proposals.Select (cell => cell.Model as Proposal).ToList ();

      foreach (var proposal in proposals) {
        // Proposals without an ExternalAppCode are skipped without saving or reporting an error.
        if (string.IsNullOrEmpty (proposal.ExternalAppCode)) {
          continue;
        }

        proposal.Opportunity = Opportunity;
        proposal.Status = "O";
        // The opener and creation time are set only for proposals that have no opener yet, and the
        // account only when none is linked.
        if (proposal.LocalOpenById == 0) {
          proposal.OpenBy = user;
          proposal.CreatedAt = DateTime.Now;
        }
        if (proposal.LocalAccountId == 0) {
          proposal.Account = account;
        }
        proposal.Save ();
      }
    }
    
    #endregion
  }
}
