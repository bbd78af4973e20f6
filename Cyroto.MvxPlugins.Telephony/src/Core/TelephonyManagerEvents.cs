/*
 * Event arguments for the four call stages, all sharing a timestamp from CallArgs.
 */
using System;

namespace Cyroto.MvxPlugins.Telephony.Core
{
    public abstract class CallArgs : EventArgs
    {
        public DateTime When { get; private set; }

        public CallArgs()
        {
            // Local time, taken when the argument object is constructed rather than when a handler
            // runs.
            When = DateTime.Now;
        }
    }

    public class IncomingArgs : CallArgs { }

    public class RingingArgs : CallArgs { }

    public class InCallArgs : CallArgs { }

    public class HangupArgs : CallArgs { }
}
