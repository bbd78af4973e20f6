/*
 * Turns Android outgoing-call and phone-state broadcasts into four events. StartMonitoring
 * registers the receiver for both actions, and OnReceive maps each broadcast to one event.
 * StopMonitoring unregisters the receiver and drops every handler. Plugin registers one instance
 * as the ITelephonyManager singleton.
 */
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Widget;
using System;
using System.Text;
using Devices = Android.OS;

using Cirrious.CrossCore;
using Cirrious.CrossCore.Plugins;
using Cyroto.MvxPlugins.Telephony.Core;
using Android.Telephony;

namespace Cyroto.MvxPlugins.Telephony.Droid
{
	public class TelephonyManager : BroadcastReceiver, ITelephonyManager
	{
		/// <summary>
		/// The backing fields always hold at least a no-op delegate from ResetEvents, so OnReceive
		/// raises them without a null check.
		/// </summary>
		event EventHandler<IncomingArgs> IncomingEvent;
		public event EventHandler<IncomingArgs> Incoming
		{
			add { lock (IncomingEvent) { IncomingEvent += value; } }
			remove { lock (IncomingEvent) { IncomingEvent -= value; } }
		}

		event EventHandler<RingingArgs> RingingEvent;
		public event EventHandler<RingingArgs> Ringing
		{
			add { lock (RingingEvent) { RingingEvent += value; } }
			remove { lock (RingingEvent) { RingingEvent -= value; } }
		}

		event EventHandler<InCallArgs> InCallEvent;
		public event EventHandler<InCallArgs> InCall
		{
			add { lock (InCallEvent) { InCallEvent += value; } }
			remove { lock (InCallEvent) { InCallEvent -= value; } }
		}

		event EventHandler<HangupArgs> HangupEvent;
		public event EventHandler<HangupArgs> Hangup
		{
			add { lock (HangupEvent) { HangupEvent += value; } }
			remove { lock (HangupEvent) { HangupEvent -= value; } }
		}

		bool isMonitoring;

		public void StartMonitoring()
		{
			// Keeps the same receiver from being registered twice.
			if (isMonitoring) return;

			var filter = new IntentFilter();
			filter.AddAction(Intent.ActionNewOutgoingCall);
			filter.AddAction(Android.Telephony.TelephonyManager.ActionPhoneStateChanged);
			Application.Context.RegisterReceiver(this, filter);

			isMonitoring = true;
		}

		public void StopMonitoring()
		{
			if (!isMonitoring) return;

			Application.Context.UnregisterReceiver(this);
			// Subscribers are removed here, so they must subscribe again after a later
			// StartMonitoring.
			ResetEvents();
			isMonitoring = false;
		}

		public TelephonyManager()
		{
			ResetEvents();
		}


		/// <summary>
		/// Starts null, so the first state broadcast always raises an event. After that, a repeated
		/// state is ignored: two RINGING broadcasts in a row raise Incoming once.
		/// </summary>
		string previousState;

		public override void OnReceive(Context context, Intent intent)
		{
			if (intent.Action == Intent.ActionNewOutgoingCall)
			{
				// Raises Ringing for a call the user places and leaves previousState unchanged.
				RingingEvent(this, new RingingArgs());
				return;
			}

			if (intent.Action == Android.Telephony.TelephonyManager.ActionPhoneStateChanged)
			{
				string currentState = intent.Extras.GetString(Android.Telephony.TelephonyManager.ExtraState);
				if (currentState == previousState)
					return;

				if (currentState == Android.Telephony.TelephonyManager.ExtraStateRinging)
				{
					IncomingEvent(this, new IncomingArgs());
				}
				else if (currentState == Android.Telephony.TelephonyManager.ExtraStateOffhook)
				{
					InCallEvent(this, new InCallArgs());
				}
				else if (currentState == Android.Telephony.TelephonyManager.ExtraStateIdle)
				{
					HangupEvent(this, new HangupArgs());
				}
				// Any state outside the three handled ones is still stored, so its next repeat is
				// ignored.
				previousState = currentState;
			}
		}


		void ResetEvents()
		{
			IncomingEvent = delegate { return; };
			RingingEvent = delegate { return; };
			InCallEvent = delegate { return; };
			HangupEvent = delegate { return; };
		}

	}


	public class Plugin : IMvxPlugin
	{
		public void Load()
		{
			// Creates the single instance that every resolve of ITelephonyManager returns.
			Mvx.RegisterSingleton<ITelephonyManager>(new TelephonyManager());
		}
	}
}
