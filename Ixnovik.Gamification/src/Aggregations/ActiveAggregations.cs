/*
 * Holds the aggregations currently subscribed to the messenger. Load replaces the whole set with
 * fresh instances for the given codes, and an AggregationUnloadMessage removes one code. Clear
 * drops all of them and stops listening for unload messages. Each path locks the list, so they do
 * not interleave.
 */
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixnovik.Gamification.Aggregations
{
	public class ActiveAggregations
	{
		private IMvxMessenger Messenger;
		private List<AggregationBase> Aggregations = new List<AggregationBase>();
		private MvxSubscriptionToken UnloadSubscription;

		public ActiveAggregations(IMvxMessenger messenger)
		{
			Messenger = messenger;
			// Unload requests arrive on a thread-pool thread, possibly while Load runs, and Unload
			// takes the same lock.
			UnloadSubscription = messenger.SubscribeOnThreadPoolThread<AggregationUnloadMessage>(HandleUnloadRequest);
		}

		internal void Load(IEnumerable<string> aggregationCodes)
		{
			lock (Aggregations)
			{
				// A new factory per load yields new instances, so no instance unsubscribed by
				// ClearAggregations is reused.
				var factory = new AggregationsFactory();

				ClearAggregations();
				foreach (var aggregationCode in aggregationCodes)
				{
					var agg = factory.GetAggregation(aggregationCode);
					if (agg != null)
					{
						Load(agg);
					}
					else
					{
						Crashes.TrackError(new Exception($"Could not load aggregation with code {aggregationCode}"));
					}
				}
			}
		}

		private void Load(AggregationBase agg)
		{
			// A code already loaded is logged and skipped, so each code is subscribed once.
			if (!Aggregations.Any(x => x.Code == agg.Code))
			{
				agg.Subscribe(Messenger);
				Aggregations.Add(agg);
			}
			else
			{
				Mvx.Error("Tried to load aggregation more than once");
			}
		}

		private void HandleUnloadRequest(AggregationUnloadMessage message)
		{
			try
			{
				this.Unload(message.AggregationCode);
			}
			catch (Exception ex)
			{
				Mvx.Error("Unhandled Exception on HandleUnloadRequest");

				var metadata = new Dictionary<string, string> {
					{ "ActiveAggregations.HandleUnloadRequest", "Aborted" }
				};

				metadata["Aggregation"] = message.AggregationCode;
				
				Mvx.Error("  Aggregation:{0}", message.AggregationCode);

				Mvx.Error(ex.ToString());
				Crashes.TrackError(ex, metadata);
			}
		}

		private void Unload(string aggregationCode)
		{
			lock (Aggregations)
			{
				List<AggregationBase> found = Aggregations.Where(x => x.Code == aggregationCode).ToList();
				// Zero or several matches only log a warning; every match is still unsubscribed
				// and removed.
				if (found.Count != 1)
				{
					Mvx.Warning($"Not exactly one aggregation was found with code {aggregationCode}");
				}

				foreach (AggregationBase foundAggregation in found)
				{
					foundAggregation.Unsubscribe();
				}

				Aggregations.RemoveAll(x => x.Code == aggregationCode);
			}
		}

		/// <summary>
		/// Takes no lock itself; both callers already hold the lock on Aggregations.
		/// </summary>
		private void ClearAggregations()
		{
			foreach (AggregationBase agg in Aggregations)
			{
				agg.Unsubscribe();
			}
			Aggregations.Clear();
		}

		internal void Clear()
		{
			lock (Aggregations)
			{
				ClearAggregations();

				if (UnloadSubscription != null)
				{
					UnloadSubscription.Dispose();
					UnloadSubscription = null;
				}
			}
		}
	}
}
