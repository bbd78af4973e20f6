using System;

namespace Mirevo.MvxPlugins.Connectivity
{
    /// <summary>
    /// Tells when the device's network connection comes up or goes down.
    /// </summary>
    public interface IConnectivity
    {
        event EventHandler ConnectionEstablished;
        event EventHandler ConnectionLost;
    }
}
