// Stand-in for the Segment analytics library (Segment.Analytics and its Client): analytics is a
// service that is not rebuilt here, so calls are kept in memory and traced, and nothing is sent.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Segment
{
	public static class Analytics
	{
		public static Client Client { get; private set; }

		public static void Initialize(string writeKey)
		{
			Client = new Client(writeKey);
		}
	}

	public class Client
	{
		readonly List<string> calls = new List<string>();

		public Client(string writeKey)
		{
			WriteKey = writeKey;
		}

		public string WriteKey { get; private set; }

		/// <summary>The calls made on this client, oldest first, as "Kind userId name".</summary>
		public IList<string> Calls { get { lock (calls) return calls.ToArray(); } }

		public void Identify(string userId, IDictionary<string, object> traits)
		{
			Record("Identify", userId, null, traits);
		}

		public void Group(string userId, string groupId, IDictionary<string, object> traits)
		{
			Record("Group", userId, groupId, traits);
		}

		public void Track(string userId, string eventName, IDictionary<string, object> properties)
		{
			Record("Track", userId, eventName, properties);
		}

		public void Screen(string userId, string name, string category, IDictionary<string, object> properties, object options)
		{
			Record("Screen", userId, category == null ? name : category + "/" + name, properties);
		}

		void Record(string kind, string userId, string name, IDictionary<string, object> values)
		{
			var line = String.Format("{0} {1} {2}", kind, userId, name).TrimEnd();
			if (values != null && values.Count > 0)
			{
				var parts = new List<string>();
				foreach (var pair in values)
					parts.Add(pair.Key + "=" + pair.Value);
				line += " {" + String.Join(", ", parts) + "}";
			}
			lock (calls) calls.Add(line);
			Trace.WriteLine("Segment: " + line);
		}
	}
}
