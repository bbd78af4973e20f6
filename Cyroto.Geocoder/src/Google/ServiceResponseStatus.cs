/*
 * Outcome codes of a geocode reply; Ok is -1, Unknown the zero default.
 */
namespace Cyroto.Geocoder.Google
{
    public enum ServiceResponseStatus
    {
        Unknown = 0,
        Ok = -1,
        InvalidRequest = 1,
        ZeroResults = 2,
        OverQueryLimit = 3,
        RequestDenied = 4
    }
}
