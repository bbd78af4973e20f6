namespace Cyroto.MvxPlugins.Net.Core
{
    /// <summary>
    /// No value is 0, so a request that never sets one keeps the platform's default version.
    /// </summary>
    public enum HttpProtocolVersion
    {
        Http10 = 10,
        Http11 = 11
    }
}
