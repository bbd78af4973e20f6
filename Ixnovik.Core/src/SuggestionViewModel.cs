/*
 * Shows one visit suggestion and lets the user accept it, refuse it, or open its company or
 * address. The suggestion is loaded from the database together with its address, which is loaded
 * separately with its own children. Acceptance happens in SuggestionAcceptViewModel. This screen
 * listens for that view model's post-save signal from OnCreate until OnClose, and closes itself
 * when it is shown again after an acceptance. Refusing publishes at once, raises PostSave and
 * closes.
 */
using Ixnovik.Core.DataModel;
using Cirrious.MvvmCross.ViewModels;
using System;
using System.Windows.Input;

namespace Ixnovik.Core
{
	public class SuggestionViewModel : BaseViewModel, Ixnovik.Core.Signals.IPostSaveSignal
	{
		/// <summary>
		/// The address is loaded again with its children because the derived address text needs
		/// them.
		/// </summary>
		public virtual void Init (int LocalId) {
			this.Suggestion = Db.GetWithChildren<Suggestion> (LocalId);
			this.Suggestion.Address = Db.GetWithChildren<Address> (this.Suggestion.Address.LocalId);
		}

		public SuggestionViewModel ()
		{
		}

		/// <summary>
		/// A suggestion with LocalId 0 or less has not been stored, so it is used as passed.
		/// Otherwise it is replaced with a fresh copy from the database.
		/// </summary>
		public SuggestionViewModel (Suggestion suggestion)
		{
			this.Suggestion = suggestion;
			if (Suggestion.LocalId > 0) {
				Suggestion = Db.GetWithChildren<Suggestion> (suggestion.LocalId);
				Suggestion.Address = Db.GetWithChildren<Address> (Suggestion.Address.LocalId);
			}
		}

		public override void OnCreate ()
		{
			base.OnCreate ();
			this.ConnectPostSave (SuggestionAccepted, typeof(SuggestionAcceptViewModel));
		}

		/// <summary>
		/// After an acceptance the user returns here, and this screen then closes so that it does
		/// not show a suggestion that has already been handled.
		/// </summary>
		public override void OnShow ()
		{
			base.OnShow ();
			if (suggestionWasAccepted)
				this.Close (this);
		}

		/// <summary>
		/// Disconnects the handler that OnCreate connected, with the same handler and type.
		/// </summary>
		public override void OnClose ()
		{
			this.DisconnectPostSave (SuggestionAccepted, typeof(SuggestionAcceptViewModel));
			base.OnClose ();
		}

		void SuggestionAccepted (IMvxViewModel viewModel)
		{
			suggestionWasAccepted = true;
		}

		public bool SuggestionWasAccepted { get { return suggestionWasAccepted; } }
		public Ixnovik.Core.DataModel.Suggestion Suggestion { get; set; }
		public string SuggestionCompany { get { return Suggestion.Company.BrandName; } }
		public string SuggestionAddress { get { return Suggestion.Address.CanonicalAddress; } }
		public string SuggestionDate { get { return string.Format ("{0:d}", Suggestion.SuggestionDate); } }
		bool suggestionWasAccepted;

		MvxCommand _refuseCommand;

		/// <summary>
		/// Created once and cached. The other commands below are created again on every read.
		/// </summary>
		public ICommand RefuseSuggestion {
			get {
				_refuseCommand = _refuseCommand ?? new MvxCommand (DoRefuseSuggestion);
				return _refuseCommand;
			}
		}

		/// <summary>
		/// Publishes right away so the refusal reaches the server. PostSave is raised only when it
		/// has subscribers.
		/// </summary>
		void DoRefuseSuggestion ()
		{
			Suggestion.RefuseSuggestion (Suggestion);
			SyncService.PublishNow ();
			if (PostSave != null)
				PostSave (this);
			Close (this);
		}

		public ICommand AcceptSuggestion {
			get {
				return new MvxCommand (
					() => ShowViewModel<SuggestionAcceptViewModel> (new { LocalId = Suggestion.LocalId })
				);
			}
		}

		public ICommand ShowCompany {
			get {
				return new MvxCommand (
					() => ShowViewModel<CompanyViewModel> (new { LocalId = Suggestion.LocalCompanyId })
				);
			}
		}

		/// <summary>
		/// Passes the company's brand name as the map title.
		/// </summary>
		public ICommand ShowAddress {
			get {
				return new MvxCommand (
					() => ShowViewModel<MapViewModel> (new { LocalAddressId = Suggestion.Address.LocalId, Title = Suggestion.Company.BrandName })
				);
			}
		}

		public event Action<IMvxViewModel> PostSave;
	}
}
