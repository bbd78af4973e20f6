/*
 * Carries the code of an aggregation to unload; the constructor rejects a null or empty code, so
 * AggregationCode is never empty.
 */
using Cirrious.MvvmCross.Plugins.Messenger;
using System;

namespace Ixnovik.Gamification
{
    internal class AggregationUnloadMessage : MvxMessage
    {
        internal string AggregationCode { get; private set; }
        
        internal AggregationUnloadMessage (object sender, string aggregationCode) : base(sender)
        {
            if (string.IsNullOrEmpty(aggregationCode))
            {
                throw new ArgumentNullException("aggregationCode");
            }
            AggregationCode = aggregationCode;
        }
    }
}
