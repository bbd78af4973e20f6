/*
 * Edits one address record and its first phone number, with an option to fill the street fields
 * from the device position. Init loads or creates the Address, attaches the company and phone, and
 * builds the validation rules. FindAddress starts a location request on a background task that
 * waits up to 20 seconds on asyncWait. A location update leads to a reverse geocode, which either
 * fills the fields or offers a picker; errors and timeouts show an alert. Save validates, persists
 * the address and phone, triggers a sync, raises PostSave and closes the view.
 */
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;
using Cirrious.MvvmCross.Plugins.Location;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;
using Ixnovik.Core.Validations;
using System;
using System.Linq.Expressions;
using System.Windows.Input;
using Cyroto.Geocoder.Google;
using Cyroto.MvxPlugins.UI.Core;
using System.Collections.Generic;
using System.Linq;
using Ixnovik.Core.Signals;
using Ixnovik.Core.Providers;
using System.Threading;
using Cyroto.MvxPlugins.Net.Core;

namespace Ixnovik.Core
{
	/// <summary>
	/// PostSave, from IPostSaveSignal, is raised only after DoSave has stored the data, just before
	/// the view model closes.
	/// </summary>
	public class AddressEditViewModel : BaseViewModel, IFormValidate, IPostSaveSignal
	{
		FormValidation validation = null;
		private OverlayMessage overlayMessage;
		private Phone _phone;

		public event Action<IMvxViewModel> PostSave;

		public Dictionary<String, ValidationItem> Errors { get; set; }

		public bool IsValid
		{
			get
			{
                // Runs every rule again on each read, so the result tracks the current field
                // values; validation exists only after Init has run.
                return validation.Validate();
			}
		}

		/// <summary>
		/// Set to false while the locating overlay is shown and back to true when it is hidden, so
		/// a second lookup cannot start during one.
		/// </summary>
		public bool EnableItsHere { get; set; }
	
		public Address Address { get; set; }

		public string CanonicalAddress
		{
			get
			{
				return Address.CanonicalAddress;
			}
		}

		public string Phone
		{
			get
			{
				// Reads and writes go to the Phone object chosen in Init, not to the Address.
				return _phone.PhoneNumber;
			}

			set
			{
				_phone.PhoneNumber = value;
			}
		}

		public ICommand FindAddress
		{
			get
			{
				// Each read of a command property builds a new MvxCommand; the commands hold no
				// state of their own.
				return new MvxCommand(RequestLocation);
			}
		}

		public ICommand ShowOnMap
		{
			get
			{
				return new MvxCommand(() =>
				{
					// The map view gets the address by its local id, sent as a string, plus its
					// name as the title.
					var parameters = new Dictionary<string, string>();
					parameters.Add("LocalAddressId", Address.LocalId.ToString());
					parameters.Add("Title", Address.Name);

                    Mvx.Resolve<IMvxViewDispatcher>().ShowViewModel(
					    new MvxViewModelRequest(typeof(MapViewModel), new MvxBundle(parameters), null, null)
                    );
				});
			}
		}

		public ICommand SelectState
		{
			get
			{
				return new MvxCommand(DoSelectState);
			}
		}

		public ICommand Save
		{
			get
			{
				return new MvxCommand(DoSave);
			}
		}

		/// <summary>
		/// Created unsignalled and shared across threads: the location error handlers, or the
		/// geocode task, signal it to end the 20-second wait in RequestLocation.
		/// </summary>
		private AutoResetEvent asyncWait = new AutoResetEvent(false);

		public AddressEditViewModel()
		{
            this.EnableItsHere = true;
		}

		public virtual void Init(int LocalAddressId, int LocalCompanyId)
		{
            // An id with no stored record gives a new blank Address, so the same view both edits
            // and creates.
            this.Address = Db.GetWithChildren<Address>(LocalAddressId) ?? new Address();

            if (this.Address.Company == null)
            {
				// The company id is used only when the loaded address has no company yet.
				this.Address.Company = Db.Get<Company>(LocalCompanyId);
            }

            if (this.Address.LocalId > 0)
            {
                // Only a stored address (LocalId above 0) can have phones; only the first is
                // edited, and a blank Phone is used when none exists.
                this._phone = this.Address.GetPhones().FirstOrDefault() ?? new Phone();
            }
            else
            {
                this._phone = new Phone();
            }

            this.SetupValidation();
		}

		public void RequestLocation()
		{			
			ILocationRequest locationRequest = Mvx.Resolve<ILocationRequest>();
			var cancelSource = new System.Threading.CancellationTokenSource();

			var task = new System.Threading.Tasks.Task(() =>
			{
				Mvx.Trace("AddressCellViewModel.RequestLocation - Requesting Location");

				this.ShowOverlay();
				this.BindLocationEvents(locationRequest);

				// The three handlers are bound before StartRequest so that an early result or
				// error still reaches this view model.
				locationRequest.StartRequest();

				this.asyncWait.Reset();
				Mvx.Trace("AddressCellViewModel.RequestLocation - Waiting to finish");
				// On a 20-second timeout the handlers are removed first, so a late location cannot
				// start a geocode after the alert.
				if (!this.asyncWait.WaitOne(TimeSpan.FromSeconds(20)))
				{
					Mvx.Trace("AddressCellViewModel.RequestLocation - Timed out");
					this.UnbindLocationEvents(locationRequest);
					locationRequest.Cancel();
					this.ShowAlertError();
					cancelSource.Cancel();
				}
				Mvx.Trace("AddressCellViewModel.RequestLocation - Finished");
			}, cancelSource.Token);
			task.Start();
		}

        private void DoSelectState()
        {
            var provider = new StateSearchProvider();
            // The callback writes the state code, not its name, into Address.State, then refreshes
            // every bound property.
            provider.OnItemSelected += delegate(BaseCellViewModel obj) {
                var state = obj as StateCellViewModel;
                Address.State = state.State.Code;
                RaiseAllPropertiesChanged();
            };
            // The provider is registered before navigation so that it is in place when the list
            // view is shown.
            Mvx.RegisterSingleton<ISearchProvider>(provider);
            ShowViewModel<SearchableListViewModel>();    
        }

		private void ShowOverlay()
		{
			EnableItsHere = false;
			IOverlayMessageBuilder builder = Mvx.Resolve<IOverlayMessageBuilder>();
			this.overlayMessage = builder.Create();
			this.overlayMessage.Message = Localization.LocalizeText("locating_position");
			builder.Show(this.overlayMessage);
		}

		private void HideOverlay()
		{
			this.EnableItsHere = true;
			if (this.overlayMessage != null)
			{
				this.overlayMessage.Close();
				this.overlayMessage = null;
			}
		}
		
        private void DoSave()
        {
            // An invalid form leaves the view open and stores nothing.
            if (!this.validation.Validate())
            {
                return;
            }

            var account = IxnovikInfo.GetAccount();
            this.Address.Account = account;
            this.Address.Save();

            if (!string.IsNullOrWhiteSpace(this._phone.PhoneNumber))
            {
                this._phone.Account = account;
				// The phone is saved after the address, so the address it points to has already
				// been stored.
				this._phone.Address = this.Address; // back to relationship to eventually acquire localid
                this._phone.Save();
            }
            else if (this._phone.LocalId != 0)
            {
                // A blank number on a stored phone marks it WasDeleted and saves it, instead of
                // removing the record; a blank new phone is skipped.
                this._phone.WasDeleted = true;
                this._phone.Save();
            }

            SyncService.PublishNow();
            if (PostSave != null)
            {
                PostSave(this);
            }
            this.Close(this);
        }

		private void ShowAlertError()
		{
			ShowAlertError("position_not_found");
		}

		private void ShowAlertError(MvxLocationErrorCode errorCode)
		{
			// Only ServiceUnavailable gets its own message; every other error code falls back to
			// position_not_found.
			if (errorCode == MvxLocationErrorCode.ServiceUnavailable)
			{
				ShowAlertError("location_service_unavailable");
				return;
			}

			ShowAlertError("position_not_found");
		}

		private void ShowAlertError(string messageResource)
		{
			// Every alert path closes the locating overlay first, so the form is usable again when
			// the alert shows.
			this.HideOverlay();

			IAlertDialogBuilder builder = Mvx.Resolve<IAlertDialogBuilder>();

			AlertDialog config = builder.Create();
			config.Title = Localization.LocalizeText("error");
			config.Message = Localization.LocalizeText(messageResource);

			builder.Show(config);
		}

		private void BindLocationEvents(ILocationRequest locationRequest)
		{
			locationRequest.LocationUpdateEvent += UpdatedVisitLocationEvent;
			locationRequest.LocationErrorEvent += this.LocationErrorEvent;
			locationRequest.RequestExcepionEvent += this.HandleRequestExceptionEvent;
		}

		private void UnbindLocationEvents(object sender)
		{
			(sender as ILocationRequest).LocationUpdateEvent -= UpdatedVisitLocationEvent;
			(sender as ILocationRequest).LocationErrorEvent -= this.LocationErrorEvent;
			(sender as ILocationRequest).RequestExcepionEvent -= this.HandleRequestExceptionEvent;
		}

		private void UpdatedVisitLocationEvent(object sender, LocationUpdateArgs e)
		{
			// No signal here: ReverseGeocode releases asyncWait itself once its task begins.
			UnbindLocationEvents(sender);
			ReverseGeocode(e.Location);
		}

		private void LocationErrorEvent(object sender, LocationRequestErrorArgs e)
		{
			// Signalling first ends the 20-second wait in RequestLocation before the alert is
			// shown.
			this.asyncWait.Set();
			this.UnbindLocationEvents(sender);
			Mvx.Trace("AddressCellViewModel.LocationErrorEvent - " + e.Error);

			ShowAlertError(e.Error.Code);
		}

		private void HandleRequestExceptionEvent(object sender, LocationRequestExceptionArgs e)
		{
			this.asyncWait.Set();
			this.UnbindLocationEvents(sender);
			Mvx.Trace("AddressCellViewModel.RequestExceptionEvent");

			ShowAlertError();
		}

		private void ReverseGeocode(MvxGeoLocation location)
		{
			Mvx.Trace("AddressCellViewModel.ReverseGeocode - Started");

			var task = System.Threading.Tasks.Task.Run(() =>
			{
				// Waits up to half a second, then signals; the Set releases the thread still
				// waiting in RequestLocation, so it does not report a timeout.
				this.asyncWait.WaitOne(TimeSpan.FromSeconds(0.5));
				this.asyncWait.Set();

				Mvx.Trace("AddressCellViewModel.ReverseGeocode - Requesting");

				var request = new GeocodingRequest();
				request.Latitude   = location.Coordinates.Latitude;
				request.Longitude  = location.Coordinates.Longitude;

				GeocodeResponse response;
				try
				{
					var service = new GeocodeService();
					response = service.GetResponse(request);
				}
				catch (System.TimeoutException)
				{
					Mvx.Trace("AddressCellViewModel.ReverseGeocode - Request timeout");
					this.HideOverlay();
					ShowAlertError();
					return;
				}
				catch (Exception ex)
				{
					// Unexpected failures are logged and sent to App Center Crashes, and the user
					// still gets the generic position alert.
					Mvx.Error("AddressCellViewModel.ReverseGeocode - unexpected error: " + ex.ToString());
					Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
					this.HideOverlay();
					ShowAlertError();
					return;
				}
				this.HideOverlay();

				if (response.Status != ServiceResponseStatus.Ok)
				{
					Mvx.Trace("AddressCellViewModel.ReverseGeocode - Request failed");

					ShowAlertError();
					return;
				}

				Mvx.Trace("AddressCellViewModel.ReverseGeocode - Result OK");

				// Example: one accurate result fills the form at once; three accurate results open
				// a picker with those three.
				if (response.AccurateLocations.Count == 1) {
					var geocode = response.AccurateLocations.First();
					this.ConvertAddress(geocode);
					RaiseAllPropertiesChanged();
				} else if (response.AccurateLocations.Count > 1) {
					this.ShowAddressOptions(response.AccurateLocations);
				} else {
					// With no accurate result, the picker lists the inaccurate ones instead, so
					// the user can still choose.
					this.ShowAddressOptions(response.InaccurateLocations);
				}

				Mvx.Trace("AddressCellViewModel.ReverseGeocode - Finished");
			});

		}

		private void ShowAddressOptions(List<GeocodeResult> items) {
				// build the alert
			IListItemPickerBuilder builder = Mvx.Resolve<IListItemPickerBuilder>();

			ListItemPicker config = builder.Create();
			config.DismissText = Localization.LocalizeText("close");
			// At most five results are shown, each keyed by its GeocodeResult object and labelled
			// with its formatted address.
			config.Items = items  
				.Take(5)
				.ToDictionary(
					address => (object)address, 
					address => address.FormattedAddress
				);
			config.OnItemSelected =	(
				obj => {
					ConvertAddress(obj as GeocodeResult);
					RaiseAllPropertiesChanged();
				});
				
			builder.Show(config);
		}

		private void SetupValidation()
		{
			this.validation = new FormValidation(this);
            // Name, street, number, city and state are required; the tax id and zip code are
            // checked only when filled in.
            this.validation.AddValidation(new StringValidation(() => this.Address.Name));
			this.validation.AddValidation(new StringValidation(() => this.Address.StreetName));
			this.validation.AddValidation(new StringValidation(() => this.Address.Number));
            this.validation.AddValidation(new StringValidation(() => this.Address.City));
            this.validation.AddValidation(new StringValidation(() => this.Address.State));
            this.validation.AddValidation(new CNPJValidation(() => this.Address.VatIdentification) { WhenFilled = true });
            this.validation.AddValidation(new ZipCodeValidation(() => this.Address.ZipCode) { WhenFilled = true });
		}

		private void ConvertAddress(GeocodeResult location) {
			// Overwrites six location fields from the geocode result, including with empty values;
			// Name, VatIdentification and the phone are left unchanged.
			this.Address.StreetName = location.StreetAddress;
			this.Address.Number = location.StreetNumber;
			this.Address.ZipCode = location.PostalCode;
			this.Address.City = location.City;
			this.Address.State = location.State;
			this.Address.Country = location.Country;
		}
	}
}
