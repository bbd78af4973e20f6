// Stand-in for MvvmCross 3's Network plugin (Cirrious.MvvmCross.Plugins.Network.Rest): only imported by
// the app, so the namespace needs a type to exist.
namespace Cirrious.MvvmCross.Plugins.Network.Rest
{
    public interface IMvxRestClient
    {
    }
}
