/*
 * Backs one editable address row: it exposes the Address model's fields for binding, validates
 * them, and can fill them from the device position. Filling from position runs in stages.
 * RequestLocation shows a locating overlay, binds the location events and waits on the shared
 * asyncWait event for up to 20 seconds. A position update starts ReverseGeocode, whose Set ends
 * that wait; the error events set it themselves. The geocoder's answer is either copied straight
 * into the address or offered in a picker, and every failure path hides the overlay and shows a
 * localized error alert. The row can also open the map, a state picker, or a call to the address's
 * first phone.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Platform;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;
using System.Windows.Input;
using Ixnovik.Core.DataModel;
using System.Threading.Tasks;
using Cyroto.MvxPlugins.UI.Core;
using Cyroto.Geocoder.Google;
using System.Net.Http;
using Cirrious.MvvmCross.Plugins.Location;
using System.Threading;
using Cirrious.MvvmCross.Plugins.File;
using Ixnovik.Core.Providers;
using Ixnovik.Core.Shared;
using Microsoft.AppCenter.Crashes;


namespace Ixnovik.Core
{
	public class AddressCellViewModel
        : BaseCellViewModel, Validations.IFormValidate
	{
        /// <summary>
        /// Built once by SetupValidation in the constructor; IsValid reruns every rule each time it
        /// is read.
        /// </summary>
        private FormValidation validation;

        /// <summary>
        /// The overlay on screen while a position is being located, or null when none is shown;
        /// HideOverlay closes it and clears this field, so a second hide does nothing.
        /// </summary>
        private OverlayMessage overlayMessage = null;

        public Dictionary<string, Validations.ValidationItem> Errors { get; set; }

        public bool IsValid
        {
            get { return this.validation.Validate(); }
        }

        /// <summary>
        /// False while a location lookup shows its overlay and true again once the overlay is
        /// hidden; only the parameterless constructor sets it to true at creation, while the
        /// constructor taking an Address leaves it false.
        /// </summary>
        public bool EnableItsHere { get; set; }
        
        public Address Address
        {
            // Null when Model holds anything other than an Address, since the cast uses as.
            get { return this.Model as Address; }
            set { this.Model = value; }
        }

        public override string Title
        {
            get { return this.Address.Name; }
            set 
            { 
                this.Address.Name = value;
                this.RaisePropertyChanged(() => this.Title);
            }
        }

        public override string Detail
        {
            // The getter always returns the address's canonical text; the setter stores into the
            // base Detail and notifies HasDetail.
            get 
            {
                return this.Address.CanonicalAddress;
            }
            set
            {
                base.Detail = value;
                this.RaisePropertyChanged(() => this.HasDetail);
            }
        }

        public string CanonicalAddress 
        {
            get { return this.Address.CanonicalAddress; }
        }

        /// <summary>
        /// Cria um link de telefone com o nó do endereço
        /// </summary>
        private Phone _phone;
        /// <summary>
        /// Reads and writes the number of the phone chosen in the constructor, which is never null
        /// after construction.
        /// </summary>
        public string Phone
        {
            get { return this._phone.PhoneNumber; }
            set 
            { 
                this._phone.PhoneNumber = value;
                this.RaisePropertyChanged(() => this.Phone);
            }
        }

        public Phone PhoneObject
        {
            get { return this._phone; }
        }

        /// <summary>
        /// DO left here to support addresses created before search by map has
        /// been implemented
        /// </summary>
        public ICommand FindAddress
        {
            get
            {
                // A new command is built on each read; it starts the same position lookup as
                // calling RequestLocation directly.
                return new MvxCommand(this.RequestLocation);
            }
        }

        public ICommand ShowOnMap
        {
            get
            {
                return new MvxCommand(
                    () =>
                    {
                        // The map view model receives the address's local id and its name as
                        // string parameters, e.g. LocalAddressId "42".
                        var dic = new Dictionary<string, string>();
                        dic.Add("LocalAddressId", this.Address.LocalId.ToString());
                        dic.Add("Title", this.Address.Name);
                        var bundle = new MvxBundle(dic);
                        var viewModelRequest = new MvxViewModelRequest(typeof(MapViewModel), bundle, null, null);
                        Mvx.Resolve<IMvxViewDispatcher>().ShowViewModel(viewModelRequest);
                    });
            }
        }

        public ICommand MakeCall
        {
            get
            {
               return new MvxCommand(() => {
                    // Blank or whitespace numbers do nothing; otherwise the call goes through a
                    // PhoneCellViewModel around the same Phone, so that class's call tracking and
                    // its logging of the call as an appointment apply here too.
                    if (!string.IsNullOrWhiteSpace(this._phone.PhoneNumber))
                    {
                        var viewModel = new PhoneCellViewModel(this._phone);
                        viewModel.MakeCall.Execute(null);
                    }
                }); 
            }
        }

        public ICommand SelectState
        {
            get { return new MvxCommand(this.DoSelectState); }
        }

        public AddressCellViewModel()
            : this(new Address())
        {
            this.EnableItsHere = true;
        }
        
        public AddressCellViewModel(Address address)
            : base(address)
        {
            this.SetupValidation();

            // Only an address already stored locally (LocalId above zero) has phones to load; the
            // first one is used, or an empty Phone when it has none. The phone's Address and that
            // address's Company are then loaded, so a later call can be linked to the company.
            if ((address != null) && (address.LocalId > 0))
            {
                this._phone = address.GetPhones().FirstOrDefault() ?? new Phone();
                Db.GetChild(this._phone, "Address");
                Db.GetChild(this._phone.Address, "Company");
            }
            else
            {
                // New or null addresses get an empty Phone, so the Phone property never meets
                // null.
                this._phone = new Phone();
            }
        }

        ///<summary>
        /// Setups the property validations
        ///</summary>
        private void SetupValidation()
        {
            this.validation = new FormValidation(this);

            // Name, street, number, city and state must be filled; VAT identification (checked as
            // CNPJ) and zip code are checked only when they hold a value, so empty ones still
            // pass.
            this.validation.AddValidation(new Validations.StringValidation(() => this.Address.Name));
            this.validation.AddValidation(new Validations.StringValidation(() => this.Address.StreetName));
            this.validation.AddValidation(new Validations.StringValidation(() => this.Address.Number));
            this.validation.AddValidation(new Validations.StringValidation(() => this.Address.City));
            this.validation.AddValidation(new Validations.StringValidation(() => this.Address.State));
            this.validation.AddValidation(new Validations.CNPJValidation(() => this.Address.VatIdentification) { WhenFilled = true });
            this.validation.AddValidation(new Validations.ZipCodeValidation(() => this.Address.ZipCode) { WhenFilled = true });
        }

        /// <summary>
        /// Shared by the waiting task in RequestLocation, the location error handlers and
        /// ReverseGeocode; as an auto-reset event, each Set releases one waiter and then clears
        /// itself.
        /// </summary>
        private AutoResetEvent asyncWait = new AutoResetEvent(false);
        
        public void RequestLocation()
        {
            var locationRequest = Mvx.Resolve<ILocationRequest>();
            var cancelSource = new CancellationTokenSource();
            // The wait below blocks, so it runs on a separate task rather than on the caller's
            // thread.
            var task = new Task (
                () => 
            {
                Mvx.Trace(MvxTraceLevel.Diagnostic, "AddressCellViewModel.RequestLocation - Requesting Location");
                this.ShowOverlay();
                this.BindLocationEvents(locationRequest);
                locationRequest.StartRequest();
                // Clears any signal left over from an earlier lookup before waiting.
                asyncWait.Reset();
                Mvx.Trace(MvxTraceLevel.Diagnostic, "AddressCellViewModel.RequestLocation - Waiting to finish");
                
                // força o cancelamento do request se ele demorar demais
                if (!asyncWait.WaitOne(TimeSpan.FromSeconds(20)))
                {
                    // On timeout the handlers are detached first, so a late answer is ignored;
                    // then the request is cancelled and the generic not-found alert, which also
                    // hides the overlay, is shown.
                    Mvx.Trace(MvxTraceLevel.Diagnostic, "AddressCellViewModel.RequestLocation - Timed out");
                    UnbindLocationEvents(locationRequest);
                    locationRequest.Cancel();
                    this.ShowAlertError();
                    cancelSource.Cancel();    
                }
                
                Mvx.Trace(MvxTraceLevel.Diagnostic, "AddressCellViewModel.RequestLocation - Finished");
            }, cancelSource.Token);
            task.Start();
        }

        private void DoSelectState()
        {
            var provider = new StateSearchProvider();
            
            provider.OnItemSelected += (obj) =>
            {
                // The selected row's state code replaces Address.State, and all properties are
                // re-notified so every bound field refreshes.
                var cell = obj as StateCellViewModel;
                this.Address.State = cell.State.Code;
                this.RaiseAllPropertiesChanged();
            };

            // Registration replaces any earlier ISearchProvider singleton, so it is done before
            // the searchable list is shown.
            Mvx.RegisterSingleton<ISearchProvider>(provider);
            
            var viewModelRequest = new MvxViewModelRequest(typeof(SearchableListViewModel), null, null, null);
            Mvx.Resolve<IMvxViewDispatcher>().ShowViewModel(viewModelRequest);
        }

        private void ShowOverlay()
        {
            this.EnableItsHere = false;
            var builder = Mvx.Resolve<IOverlayMessageBuilder>();
            this.overlayMessage = builder.Create();
            this.overlayMessage.Message = Localization.LocalizeText("locating_position");
            builder.Show(this.overlayMessage);
        }
        
        private void HideOverlay()
        {
            this.EnableItsHere = true;
            
            // The null check makes repeated hides harmless, for instance when ReverseGeocode hides
            // the overlay and the alert path hides it again.
            if (this.overlayMessage != null)
            {
                this.overlayMessage.Close();
                this.overlayMessage = null;
            }
        }

        private void ShowAlertError()
        {
            this.ShowAlertError("position_not_found");
        }

        private void ShowAlertError(MvxLocationErrorCode errorCode)
        {
            // Only ServiceUnavailable gets its own message; every other error code shows the
            // generic position-not-found text.
            if (errorCode == MvxLocationErrorCode.ServiceUnavailable)
                this.ShowAlertError("location_service_unavailable");
            else
                this.ShowAlertError("position_not_found");
        }

        private void ShowAlertError(string messageResource)
        {
            // Every alert path passes through here, so showing an error always removes the
            // locating overlay first.
            this.HideOverlay();
            var alertBuilder = Mvx.Resolve<IAlertDialogBuilder>();
            var alertDialog = alertBuilder.Create();
            alertDialog.Title = Localization.LocalizeText("error");
            alertDialog.Message = Localization.LocalizeText(messageResource);
            alertBuilder.Show(alertDialog);
        }

        private void BindLocationEvents(ILocationRequest locationRequest)
        {
            locationRequest.LocationUpdateEvent += this.UpdatedVisitLocationEvent;
            locationRequest.LocationErrorEvent += this.LocationErrorEvent;
            locationRequest.RequestExcepionEvent += this.HandleRequestExceptionEvent;
        }

        /// <summary>
        /// Takes an object because the handlers pass their event sender and the timeout path passes
        /// the request itself.
        /// </summary>
        private void UnbindLocationEvents(object sender)
        {
            (sender as ILocationRequest).LocationUpdateEvent -= this.UpdatedVisitLocationEvent;
            (sender as ILocationRequest).LocationErrorEvent -= this.LocationErrorEvent;
            (sender as ILocationRequest).RequestExcepionEvent -= this.HandleRequestExceptionEvent;
        }

        private void UpdatedVisitLocationEvent(object sender, LocationUpdateArgs e)
        {
            // Detaches the handlers so repeated updates don't start more geocoding; releasing
            // asyncWait is left to ReverseGeocode.
            this.UnbindLocationEvents(sender);
            this.ReverseGeocode(e.Location);
        }

        /// <summary>
        /// Trata eventos de erro na atualização da localização
        /// Para de esperar pela finalização da requisição
        /// </summary>
        /// <param name="sender">Request Location Object</param>
        /// <param name="e">The e.</param>
        private void LocationErrorEvent(object sender, LocationRequestErrorArgs e)
        {
            // Releases the 20-second wait in RequestLocation at once, so its timeout alert is not
            // shown on top of this one.
            this.asyncWait.Set();
            this.UnbindLocationEvents(sender);
            Mvx.Trace(MvxTraceLevel.Diagnostic, "AddressCellViewModel.LocationErrorEvent - " + e.Error.ToString());
            this.ShowAlertError(e.Error.Code);
        }

        private void HandleRequestExceptionEvent(object sender, LocationRequestExceptionArgs e)
        {
            this.asyncWait.Set();
            this.UnbindLocationEvents(sender);
            Mvx.Trace(MvxTraceLevel.Diagnostic, "AddressCellViewModel.RequestExceptionEvent");
            this.ShowAlertError();
        }

        private void ReverseGeocode(MvxGeoLocation location)
        {
            Mvx.Trace(MvxTraceLevel.Diagnostic, "AddressCellViewModel.ReverseGeocode - Started");

            // Não pode ser greenthread porque expande os limites do "asyncWait"
            Task.Run(() =>
            {
                try
                {
                    // força a request a esperar pois pode ser que a área UI ainda esteja
                    // processando os eventos que vêm da biblioteca aninda
                    this.asyncWait.WaitOne(TimeSpan.FromSeconds(0.5));
                    // This Set releases the 20-second wait in RequestLocation, so the geocoding
                    // request below is not bound by that timeout.
                    this.asyncWait.Set();

                    Mvx.Trace(MvxTraceLevel.Diagnostic, "AddressCellViewModel.ReverseGeocode - Requesting");
                
                    var geoService = new GeocodeService();
                    var request = new GeocodingRequest();
                    request.Latitude = location.Coordinates.Latitude;
                    request.Longitude = location.Coordinates.Longitude;
                    var response = geoService.GetResponse(request);
                    
                    // The overlay is hidden before any branch, so the alerts and pickers below
                    // appear without it.
                    this.HideOverlay();

                    if (response.Status != ServiceResponseStatus.Ok)
                    {
                        Mvx.Trace(MvxTraceLevel.Diagnostic, "AddressCellViewModel.ReverseGeocode - Request failed");
                        this.ShowAlertError();
                    }
                    else
                    {
                        Mvx.Trace(MvxTraceLevel.Diagnostic, "AddressCellViewModel.ReverseGeocode - Result OK");

                        // Exactly one accurate match is applied without asking; several accurate
                        // matches, or the inaccurate ones when there are no accurate ones, go to a
                        // picker. For example, 3 accurate results open a picker with 3 entries.
                        if (response.AccurateLocations.Count == 1)
                        {
                            var firstResponse = response.AccurateLocations.First();

                            this.ConvertAddress(firstResponse);

                            this.RaiseAllPropertiesChanged();
                        }
                        else if (response.AccurateLocations.Count > 1)
                        {
                            this.ShowAddressOptions(response.AccurateLocations);
                        }
                        else
                        {
                            // This list may also be empty, and then the picker opens with no
                            // entries.
                            this.ShowAddressOptions(response.InaccurateLocations);
                        }
                            
                        Mvx.Trace(MvxTraceLevel.Diagnostic, "AddressCellViewModel.ReverseGeocode - Finished");
                    }
                }
                catch (TimeoutException)
                {
                    // A timeout only logs a warning; any other exception is also logged and
                    // reported to App Center crash tracking, and both paths end with the generic
                    // alert.
                    Mvx.Warning("AddressCellViewModel.ReverseGeocode WARNING - geocoding timeout");
                    this.HideOverlay();
                    this.ShowAlertError();
                }
                catch (Exception ex)
                {
                    Mvx.Error("AddressCellViewModel.ReverseGeocode ERROR - unhandled exception: " + ex.ToString());
                    Crashes.TrackError(ex);
                    this.HideOverlay();
                    this.ShowAlertError();
                }
            });
        }

        private void ShowAddressOptions(List<GeocodeResult> items)
        {
            var builder = Mvx.Resolve<IListItemPickerBuilder>();
            var msg = builder.Create();
            msg.DismissText = Localization.LocalizeText("close");
            // Offers at most the first 5 results, each keyed by the result object itself and shown
            // by its formatted address; the chosen key comes back to HandleOnLocationSelected.
            msg.Items = items.Take(5).ToDictionary(
                (address) => { return (object)address; },
                (address) => address.FormattedAddress);
            msg.OnItemSelected += this.HandleOnLocationSelected;
            builder.Show(msg);
        }

        private void HandleOnLocationSelected(object obj)
        {
            // The selected key is the GeocodeResult itself, so it converts straight back.
            this.ConvertAddress(obj as GeocodeResult);
            this.RaiseAllPropertiesChanged();
        }

        private void ConvertAddress(GeocodeResult location)
        {
            // Overwrites street, number, zip code, city, state and country; the address's name and
            // VAT identification are kept.
            this.Address.StreetName = location.StreetAddress;
            this.Address.Number = location.StreetNumber;
            this.Address.ZipCode = location.PostalCode;
            this.Address.City = location.City;
            this.Address.State = location.State;
            this.Address.Country = location.Country;
        }
	}
}
