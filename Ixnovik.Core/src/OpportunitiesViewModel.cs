/*
 * Lists one company's opportunities as cell view models and keeps that list current while the
 * screen is alive. OnCreate resolves the messenger, subscribes on the main thread to opportunity
 * and proposal messages and loads the list. OnClose stops the state updater and releases both
 * subscription tokens, so the two calls must pair. A saved opportunity is merged into the list and
 * the list is resorted by title. A saved proposal only refreshes its opportunity's cell. Managers
 * get every opportunity of the company; other users get the ones the query returns for them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Cirrious.MvvmCross.Plugins.Messenger;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Messages;

using Cirrious.MvvmCross.ViewModels;

namespace Ixnovik.Core
{
  public class OpportunitiesViewModel : BaseViewModel
  {
    /// <summary>
    /// When true, the next OnShow reloads the list once and clears the flag.
    /// </summary>
    private bool IsStale = false;
    private IMvxMessenger messenger;
    private MvxSubscriptionToken tokenOpportunity;
    private MvxSubscriptionToken tokenProposal;

    private DataModel.Company _company;

    /// <summary>
    /// LoadOpportunities and both message handlers read _company, so it must be set before they
    /// run.
    /// </summary>
    public void Init(int LocalCompanyId)
    {
      _company = Db.Get<Company>(LocalCompanyId);
    }
    /// <summary>
    /// Restarted with each new list and stopped in OnClose.
    /// </summary>
    private SyncCellStateUpdater stateUpdater = new SyncCellStateUpdater ();
    List<OpportunityCellViewModel> _opportunities = new List<OpportunityCellViewModel>();

    public OpportunitiesViewModel () : base()
    {
    }

    public OpportunitiesViewModel(Company company) : base()
    {
      _company = company;
    }

    public override void OnCreate() {
      base.OnCreate();
      messenger = Cirrious.CrossCore.Mvx.Resolve<IMvxMessenger>();

      tokenOpportunity = messenger.SubscribeOnMainThread<OpportunityMessage>(HandleOpportunitySaved);
      tokenProposal = messenger.SubscribeOnMainThread<ProposalMessage>(HandleProposalSaved);

      LoadOpportunities();
    }

    public override void OnShow()
    {
      base.OnShow();

      if (IsStale) {
        LoadOpportunities();
        IsStale = false;
      }
    }

    public override void OnClose()
    {
      stateUpdater.StopChecking ();
      messenger.Unsubscribe<OpportunityMessage>(tokenOpportunity);
      messenger.Unsubscribe<ProposalMessage>(tokenProposal);
      base.OnClose();
    }

    public Company Company
    {
      get { return _company; }
      set { _company = value; }
    }

    public List<OpportunityCellViewModel> Opportunities
    {
      get
      {
        // Each read of the list also signals ShowEmptyMessage, so the empty-message binding
        // refreshes whenever the list binding does.
        RaisePropertyChanged(() => ShowEmptyMessage);
        return _opportunities;
      }
    }

    public bool ShowEmptyMessage
    {
      get
      {
        return _opportunities.Count == 0;
      }
    }

    public MvxCommand<OpportunityCellViewModel> ShowOpportunity
    {
      get
      {
        // Navigates with both ids of the tapped cell's model, which OpportunityViewModel receives
        // in its Init.
        return new MvxCommand<OpportunityCellViewModel>(item =>
          ShowViewModel<OpportunityViewModel>(new { LocalOpportunityId = item.Model.LocalId, LocalCompanyId = item.Model.LocalCompanyId })
        );
      }
    }

    void PostSaveReceiver(IMvxViewModel viewModel)
    {
      IsStale = true;
    }

    public void LoadOpportunities()
    {
      try {
        List<Opportunity> opportunities;

        if (Shared.IxnovikInfo.UserIsManager ()) {
          opportunities = Opportunity.GetOpportunitiesFor (_company);
        } else {
          opportunities = Opportunity.GetOpportunitiesFor (_company, Shared.IxnovikInfo.GetUser ());
        }

        // The list is rebuilt as a new object, not changed in place, which is why the updater is
        // restarted on it next.
        _opportunities = opportunities.Select(x => new OpportunityCellViewModel(x)).ToList();

        stateUpdater.StartChecking (_opportunities);

        RaisePropertyChanged(() => Opportunities);
      } catch( Exception exc) {
        // The error is logged with the full exception and then thrown on to the caller.
        Cirrious.CrossCore.Mvx.Error ("OpportunitiesViewModel.LoadOpportunities : " + exc.ToString());
        throw exc;
      }
    }

    public ICommand NewOpportunity
    {
      get
      {
        return new MvxCommand(() => ShowViewModel<OpportunityEditViewModel>(new { LocalCompanyId = Company.LocalId } ));
      }
    }

    void HandleOpportunitySaved(OpportunityMessage message)
    {
      var opportunity = message.Sender;

      // Messages for other companies' opportunities are dropped.
      if (opportunity.LocalCompanyId != _company.LocalId) {
        return;
      }

      if (!opportunity.AllowedToUser (Shared.IxnovikInfo.GetUser ())) {
        return;
      }

      // A created opportunity is appended; the sort below moves it to its place.
      if (message.Created) {
        _opportunities.Add (new OpportunityCellViewModel (opportunity));
      } else {
        // FindIndex returns -1 when the cell is absent, so an update or delete for an unlisted
        // opportunity is ignored.
        var index = _opportunities.FindIndex (cell => cell.LocalId == opportunity.LocalId);
        if (index < 0) {
          return;
        }

        if (opportunity.WasDeleted) {
          _opportunities.RemoveAt (index);
        }
        else {
          var cell = new OpportunityCellViewModel (opportunity);
          _opportunities[index] = cell;
        }


      }

      // The list is reordered by title, ignoring case, and the sorted result replaces
      // _opportunities, e.g. "beta", "Alpha" becomes "Alpha", "beta".
      _opportunities = _opportunities.OrderBy (cell => cell.Title, new CaseInsensitiveComparer ()).Evaluate ();

      stateUpdater.StartChecking (_opportunities);
      // Raising every property rebinds both Opportunities and ShowEmptyMessage after adds and
      // removals.
      this.RaiseAllPropertiesChanged();
    }

    void HandleProposalSaved(ProposalMessage message)
    {
      var proposal = message.Sender;
      var opportunityCell = _opportunities.Find (cell => cell.LocalId == proposal.LocalOpportunityId);

      if (opportunityCell == null) {
        return;
      }

      // The list is not rebuilt here; only the matching cell's Details binding is refreshed, and
      // proposals of unlisted opportunities are ignored.
      opportunityCell.RaisePropertyChanged (() => opportunityCell.Details);
    }
  }
}
