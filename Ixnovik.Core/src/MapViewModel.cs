/*
 * Shows a map of either one address or the current user's pending appointments and active
 * suggestions, each drawn as a coloured marker. The view model resolves the map when it is
 * constructed and does its marker work on the map's MapCreated event, by which point Init may have
 * set Address. In multi-marker mode, markers are built on a background task. They are rebuilt on
 * the next OnShow after a suggestion accept or appointment save has been signalled. All markers
 * derive from BaseMapMarker, whose constructor chooses the info-window action from the virtual
 * HasDetails: either an options picker or direct routing.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Ixnovik.Core.DataModel;
using Cyroto.MvxPlugins.UI.Core;
using Cyroto.MvxPlugins.UI.Core.Maps;
using Mirevo.MvxPlugins.Application;
using Cirrious.CrossCore;
using System.Collections.Generic;
using Ixnovik.Core.Services;
using Ixnovik.Core.Shared;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;

namespace Ixnovik.Core
{
    public class MapViewModel : BaseViewModel
    {
        /// <summary>
        /// Set by the post-save handlers and cleared by OnShow once the markers have been rebuilt.
        /// </summary>
        private bool MarkersAreStale;
        /// <summary>
        /// Makes the camera fit the markers only after the first load that gets that far, not on
        /// every reload.
        /// </summary>
        private bool IsCentralized;

        public ICyrotoMap CyrotoMap { get; set; }

        public Address Address { get; private set; }

        public string Title {
            get;
            set;
        }

        public virtual void Init(int LocalAddressId, string Title)
        {
            // The address is loaded with its children because its Locations are read later when
            // the marker is built.
            Address = DataModel.Db.GetWithChildren<Address>(LocalAddressId);
            this.Title = Title;
        }

        public MapViewModel()
        {
            CyrotoMap = Cirrious.CrossCore.Mvx.Resolve<ICyrotoMap>();

            var locationRequest = Mvx.Resolve<ILocationRequest>();

            // Without a known last location, the map keeps its own initial coordinates.
            if (locationRequest.LastLocation != null)
            {
                CyrotoMap.InitialLatitude = locationRequest.LastLocation.Coordinates.Latitude;
                CyrotoMap.InitialLongitude = locationRequest.LastLocation.Coordinates.Longitude;
            }

            // Address is read when the map reports creation, not when the constructor runs, so
            // single-address mode depends on Init having set it first.
            CyrotoMap.MapCreated +=
                () => {
                    if (this.Address != null)
                    {
                        ShowAddressOnMap();
                    }
                    else
                    {
                        LoadMarkers();
                    }
                };
        }

        private void LoadMarkers()
        {
            // Any exception from either pass is logged and swallowed. If it is thrown before
            // CentralizeMarkers, IsCentralized stays false and the next load tries to centralize
            // again.
            Task.Run(() => {
                try
                {
                    this.ShowAppointmentsOnMap();
                    this.ShowSuggestionsOnMap();
                    if (!this.IsCentralized)
                    {
                        CyrotoMap.CentralizeMarkers();
                        this.IsCentralized = true;
                    }
                }
                catch (Exception e)
                {
                    Mvx.Error("MapViewModel: Uncaught exception: " + e.ToString());
                }
            });
        }

        /// <summary>
        /// Each appointment is re-read with its visit and the visit's address so that Locations is
        /// populated. Only appointments whose address has at least one location become markers, and
        /// they are all added to the map in one batch.
        /// </summary>
        public void ShowAppointmentsOnMap()
        {
            List<Appointment> appointments = Appointment.GetAppointmentsToDo(GetUser);

            var list = new List<IMapMarker>();

            foreach (var appointment in appointments)
            {
                try
                {
                    Appointment appointmentAux = Db.GetWithChildren<Appointment>(appointment);

                    appointmentAux.Visit = Db.GetWithChildren<Visit>(appointmentAux.Visit);

                    appointmentAux.Visit.Address = Db.GetWithChildren<Address>(appointmentAux.Visit.Address);

                    if (appointmentAux.Visit.Address.Locations.Count > 0)
                    {
                        list.Add(new AppointmentMarker(appointmentAux));
                    }
                }
                catch (NullReferenceException e)
                {
                    // An appointment missing its visit or address is logged and skipped without
                    // stopping the others.
                    Mvx.Error("MapViewModel: Appointment model is incomplete: " + e.ToString());
                }
            }

            CyrotoMap.AddMarkerRangeSync(list);
        }

        /// <summary>
        /// Follows the same steps as the appointments but has no per-item catch. A failure on any
        /// suggestion therefore propagates to LoadMarkers and ends that pass, so no suggestion
        /// markers are added and the centralize step is skipped.
        /// </summary>
        private void ShowSuggestionsOnMap()
        {
            List<Suggestion> suggestions = Suggestion.GetActiveSuggestions(base.GetUser);

            var list = new List<IMapMarker>();

            foreach (var suggestion in suggestions)
            {
                Suggestion suggestionAux = Db.GetWithChildren<Suggestion>(suggestion);

                suggestionAux.Address = DataModel.Db.GetWithChildren<Address>(suggestionAux.Address);

                if (suggestionAux.Address.Locations.Count > 0)
                {
                    list.Add(new SuggestionMarker(suggestionAux));
                }
            }

            CyrotoMap.AddMarkerRangeSync(list);
        }

        private void ShowAddressOnMap()
        {
            // If the address has no stored location, no marker is added and the map does not pan.
            if (this.Address.Locations.Count > 0)
            {
                AddressMarker addressMarker = new AddressMarker(this.Address);
                CyrotoMap.AddMarker(addressMarker);
                CyrotoMap.PanTo(addressMarker);
            }

        }

        public override void OnCreate()
        {
            base.OnCreate();

            // Each handler connected here is disconnected with the same handler and type in
            // OnClose; the two lists must stay matched.
            this.ConnectPostSave(SuggestionAccepted, typeof(SuggestionAcceptViewModel));
            this.ConnectPostSave(AppointmentChanged, typeof(AppointmentViewModel));
        }

        void SuggestionAccepted (IMvxViewModel viewModel)
        {
            this.MarkersAreStale = true;
        }

        void AppointmentChanged (IMvxViewModel viewModel)
        {
            this.MarkersAreStale = true;
        }

        public override void OnShow()
        {
            base.OnShow();

            // Only multi-marker mode reloads. Existing markers are cleared first so the rebuilt
            // set is not added on top of the old one.
            if (this.MarkersAreStale && this.Address == null)
            {
                this.CyrotoMap.ClearMarkers();
                this.LoadMarkers();
                this.MarkersAreStale = false;
            }
        }

        public override void OnClose()
        {
            base.OnClose();
            this.DisconnectPostSave(SuggestionAccepted, typeof(SuggestionAcceptViewModel));
            this.DisconnectPostSave(AppointmentChanged, typeof(AppointmentViewModel));
        }
    }

    public class AddressMarker : BaseMapMarker
    {
        public Address Address { get; private set; }

        /// <summary>
        /// Returning false makes the base constructor assign RouteTo, so tapping this marker's info
        /// window starts routing directly.
        /// </summary>
        protected override bool HasDetails
        {
            get
            {
                return false;
            }
        }

        public AddressMarker(Address address)
        {
            this.Address = address;
            // Last() throws InvalidOperationException on an empty list, which is why callers check
            // Locations.Count first; the newest location entry sets the position.
            var location = address.Locations.Last();

            base.Latitude = location.Latitude;
            base.Longitude = location.Longitude;
            base.Title = address.Name;
            base.Snippet = address.CanonicalAddress;
            base.Color = MapMarkerColor.Orange;
        }

        public override void ShowDetails()
        {
        }
    }


    public class AppointmentMarker : BaseMapMarker
    {
        public Appointment Appointment { get; set; }

        public AppointmentMarker(Appointment appointment)
        {
            this.Appointment = appointment;

            Location location = appointment.Visit.Address.Locations.Last();
            Latitude = location.Latitude;
            Longitude = location.Longitude;
            Title = appointment.Name;
            Snippet = appointment.Visit.Address.CanonicalAddress;
            Color = MapMarkerColor.Green;

            // Replaces the options picker that the base constructor assigned, so tapping the info
            // window opens the appointment screen with the appointment's LocalId in the bundle.
            InfoWindowClick = () => {
                var dispatcher = Mvx.Resolve<IMvxViewDispatcher>();
                var bundle = new MvxBundle(new Dictionary<string, string> { { "LocalId", appointment.LocalId.ToString() } });

                dispatcher.ShowViewModel(new MvxViewModelRequest(typeof(AppointmentViewModel), bundle, null, null));
            };

        }

        public override void ShowDetails()
        {
        }

    } 

    public class BaseMapMarker : IMapMarker
    {
        public BaseMapMarker()
        {
            // HasDetails is virtual and is read here, before any derived constructor body has run,
            // so an override must not depend on fields that the derived constructor sets.
            if (HasDetails)
            {
                InfoWindowClick = ShowOptions;
            }
            else
            {
                InfoWindowClick = RouteTo;
            }
        }

        public System.Action InfoWindowClick { get; set; }
        public System.Action OnClick { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Title { get; set; }
        public string Snippet { get; set; }
        public MapMarkerColor Color { get; set; }

        protected virtual bool HasDetails
        {
            get
            {
                return true;
            }
        }

        private void ShowOptions()
        {
            // Offers two choices keyed 0 and 1, and the chosen key is converted to int before
            // dispatch. For example, picking the "trace_route" entry yields 1, which calls
            // RouteTo.
            var dictionary = new Dictionary<object, string> {
                {0, Localization.LocalizeText("show_more_details")},
                {1, Localization.LocalizeText("trace_route")}
            };

            IListItemPickerBuilder listItemPickerBuilder = Mvx.Resolve<IListItemPickerBuilder>();

            ListItemPicker listItemPicker = listItemPickerBuilder.Create();
            listItemPicker.DismissText = Localization.LocalizeText("close");
            listItemPicker.Items = dictionary;
            listItemPicker.OnItemSelected += obj => {
                switch (Convert.ToInt32(obj))
                {
                    case 0:
                        ShowDetails();
                        break;

                    case 1:
                        RouteTo();
                        break;
                }
            };

            listItemPickerBuilder.Show(listItemPicker);
        }

        protected void RouteTo()
        {
            IApplication application = Mvx.Resolve<IApplication>();

            var plugin = Cirrious.CrossCore.Mvx.Resolve<Cyroto.MvxPlugins.Extensions.Core.IStringExtensions>();

            // Accents are stripped from the title before it is passed to the platform routing call
            // together with the coordinates.
            application.RouteTo(this.Latitude, this.Longitude, plugin.RemoveAccents(this.Title));
        }

        /// <summary>
        /// Does nothing by default; markers that keep the options picker override it to open their
        /// own screen.
        /// </summary>
        public virtual void ShowDetails() { }
    }

    public class SuggestionMarker : BaseMapMarker
    {
        public Suggestion Suggestion { get; private set; }

        /// <summary>
        /// Keeps the base options picker, so the "show more details" choice runs ShowDetails below.
        /// Suggestion.Company must be loaded, because its brand name becomes the marker title.
        /// </summary>
        public SuggestionMarker(Suggestion suggestion)
        {
            this.Suggestion = suggestion;
            var location = suggestion.Address.Locations.Last();
            base.Latitude = location.Latitude;
            base.Longitude = location.Longitude;
            base.Title = suggestion.Company.BrandName;
            base.Snippet = suggestion.Address.CanonicalAddress;
            base.Color = MapMarkerColor.Blue;
        }

        public override void ShowDetails()
        {
            var dispatcher = Mvx.Resolve<IMvxViewDispatcher>();
            var bundle = new MvxBundle(new Dictionary<string, string> { { "LocalId", Suggestion.LocalId.ToString() } });
            dispatcher.ShowViewModel(new MvxViewModelRequest(typeof(SuggestionViewModel), bundle, null, null));
        }


    }

}
