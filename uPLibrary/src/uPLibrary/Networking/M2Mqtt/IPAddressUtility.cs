/*
 * Extension method that returns an IPAddress's AddressFamily, callable as
 * ipAddress.GetAddressFamily().
 */
using System.Net;
using System.Net.Sockets;

namespace uPLibrary.Networking.M2Mqtt
{
    public static class IPAddressUtility
    {
        public static AddressFamily GetAddressFamily(this IPAddress ipAddress)
        {
            return ipAddress.AddressFamily;
        }
    }
}
