/*
 * Declares a call-state monitor with start and stop methods and one event per call stage, each
 * carrying a timestamped argument.
 */
using System;

namespace Cyroto.MvxPlugins.Telephony.Core
{
    public interface ITelephonyManager
    {
        void StartMonitoring();
        void StopMonitoring();

        event EventHandler<IncomingArgs> Incoming;
        event EventHandler<RingingArgs> Ringing;
        event EventHandler<InCallArgs> InCall;
        event EventHandler<HangupArgs> Hangup;
    }
}
