/*
 * An Android service that holds a Google Play Services client, registers circular geofences for
 * RegionRadar objects and turns geofence transition intents into entered or left callbacks.
 * RegionManager calls AddGeofence and RemoveGeofence through the binder, and these keep
 * registeredReceivers keyed by radar identifier. OnHandleIntent is reached through the
 * PendingIntent those registrations use, and it finds the radar by the geofence request id.
 */
using Android.App;
using Android.Content;
using Cyroto.MvxPlugins.Location.Core;
using Android.Gms.Common.Apis;
using System.Collections.Generic;
using System.Linq;
using Android.Gms.Location;
using System;
using Android.OS;

namespace Cyroto.MvxPlugins.Location.Droid.Services
{
	[Service]
	public class GeofenceIntentService : IntentService
	{
		internal IGoogleApiClient client;
		internal Dictionary<string, RegionRadar> registeredReceivers = new Dictionary<string, RegionRadar>();

		public GeofenceIntentService()
		{
		}

		public override void OnCreate()
		{
			base.OnCreate();
			// The client starts connecting asynchronously here; WhenConnected covers calls made
			// before the connection finishes.
			client = new GoogleApiClientBuilder(this).AddApi(LocationServices.Api).Build();
			client.Connect();
		}


		protected override void OnHandleIntent(Intent intent)
		{
			var geofencingEvent = GeofencingEvent.FromIntent(intent);

			// Events that report an error are dropped without a callback.
			if (geofencingEvent.HasError)
			{
				return;
			}

			var t = new DateTime(1970, 1, 1) + TimeSpan.FromMilliseconds(geofencingEvent.TriggeringLocation.Time);

			// Accuracy is in metres, so a fix worse than 100 m is ignored and a vague location
			// fires no callback.
			if (geofencingEvent.TriggeringLocation.Accuracy > 100)
			{
				return;
			}

			// Only the first triggering geofence is dispatched, even when one event reports
			// several.
			var triggeringGeofences = geofencingEvent.TriggeringGeofences.First();
			if (triggeringGeofences == null)
			{
				return;
			}

			if (geofencingEvent.TriggeringLocation.Accuracy > 100)
			{
				return;
			}

			RegionRadar radar;
			// A request id with no registered radar, such as one already removed, is ignored.
			if (!registeredReceivers.TryGetValue(triggeringGeofences.RequestId, out radar))
			{
				return;
			}
			if (geofencingEvent.GeofenceTransition == Geofence.GeofenceTransitionEnter)
			{
				radar.PerformRegionEntered();
			}
			else if (geofencingEvent.GeofenceTransition == Geofence.GeofenceTransitionExit)
			{
				radar.PerformRegionLeft();
			}
		}

		public override IBinder OnBind(Intent intent)
		{
			return new GeofenceServiceBinder(this);
		}

		private GeofencingRequest.Builder MakeRequest()
		{
			// The initial triggers ask for an enter or exit event as soon as the geofence is
			// added, depending on where the device already is, so the radar learns its starting
			// state.
			return new GeofencingRequest.Builder().SetInitialTrigger(GeofencingRequest.InitialTriggerEnter | GeofencingRequest.InitialTriggerExit);
		}

		private IGeofence MakeGeofence(RegionRadar radar)
		{
			// An expiration of -1 keeps the geofence until it is removed; the identifier becomes
			// the request id that OnHandleIntent later matches.
			return new GeofenceBuilder().SetRequestId(radar.Identifier).SetCircularRegion(radar.Region.Latitude, radar.Region.Longitude, radar.Region.Radius).SetExpirationDuration(-1).SetTransitionTypes(Geofence.GeofenceTransitionEnter | Geofence.GeofenceTransitionExit).Build();
		}

		/// <summary>
		/// Play Services calls need a connected client; BlockingConnect must not run on the UI thread,
		/// which adds and removes geofences, so a client still connecting is waited for on a worker.
		/// </summary>
		private void WhenConnected(Action call)
		{
			if (client.IsConnected)
			{
				call();
				return;
			}
			// BlockingConnect waits on a thread-pool task, so the add or remove runs on that
			// thread once the client is connected.
			System.Threading.Tasks.Task.Run(() =>
			{
				client.BlockingConnect();
				call();
			});
		}

		public void AddGeofence(RegionRadar radar)
		{
			var gf = MakeGeofence(radar);
			var request = MakeRequest();
			request.AddGeofence(gf);

			var requestIntent = new Intent(this, typeof(GeofenceIntentService));
			// Request code 0 with UpdateCurrent reuses one PendingIntent for every geofence, and
			// all of them deliver back to this service.
			var pendingIntent = PendingIntent.GetService(this, 0, requestIntent, PendingIntentFlags.UpdateCurrent);

			WhenConnected(() => LocationServices.GeofencingApi.AddGeofences(client, request.Build(), pendingIntent));
			lock (registeredReceivers)
			{
				// Dictionary.Add throws if the identifier is already registered.
				registeredReceivers.Add(radar.Identifier, radar);
			}
		}

		public void RemoveGeofence(RegionRadar radar)
		{
			// Unknown identifiers are skipped, so a second removal makes no Play Services call.
			if (registeredReceivers.ContainsKey(radar.Identifier))
			{
				WhenConnected(() => LocationServices.GeofencingApi.RemoveGeofences(client, new List<string>() { radar.Identifier }));
				lock (registeredReceivers)
				{
					registeredReceivers.Remove(radar.Identifier);
				}
			}
		}
	}
}
