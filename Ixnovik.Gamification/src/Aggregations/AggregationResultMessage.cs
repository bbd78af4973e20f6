/*
 * Carries an aggregation's computed value, such as an int, double or TimeSpan, to subscribers; a
 * null value is rejected.
 */
using Cirrious.MvvmCross.Plugins.Messenger;
using System;

namespace Ixnovik.Gamification.Aggregations
{
    internal class AggregationResultMessage : MvxMessage
    {
		internal AggregationResultMessage(AggregationBase sender, object value)
		: base(sender)
		{
			if (value == null)
			{
				throw new ArgumentNullException(nameof(value));
			}

			Value = value;
		}

		public AggregationBase Aggregation => (AggregationBase)Sender;
		public object Value { get; private set; }
	}
}
