/*
 * Sends M2Mqtt client log calls both to the MvvmCross trace output and to an InMemoryLog, so
 * recent client activity can be read back later.
 */
using Cirrious.CrossCore;
using Mqtt.Plugin.M2Mqtt;
using System.Collections.Generic;

namespace Ixnovik.Core.Background
{
	internal class MqttClientLogger : IMqttLogger
	{
		/// <summary>
		/// Settable, so MqttService can swap in a fresh log when its connection thread starts.
		/// </summary>
		internal InMemoryLog Log { get; set; }

		public MqttClientLogger() {
			Log = new InMemoryLog ();
		}

		public void Error (string message)
		{
			Mvx.Error(message);
			Log.Error (message);
		}

		public void Warning (string message)
		{
			Mvx.Warning (message);
			Log.Warning (message);
		}

		public void Info (string message)
		{
			Mvx.Trace (message);
			Log.Info (message);
		}

		public void Debug (string message)
		{
			Mvx.Trace (message);
			Log.Debug (message);
		}

		/// <summary>
		/// Verbose lines go only to the in-memory log, never to the trace output.
		/// </summary>
		public void Verbose (string message)
		{
			Log.Verbose (message);
		}

		public void Clear()
		{
			Log.Clear ();
		}

		public IEnumerable<string> AsEnumerable() {
			return Log.AsEnumerable ();
		}
	}
}
