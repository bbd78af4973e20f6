using Cirrious.CrossCore;

namespace Cyroto.MvxPlugins.UI.Core
{
    public static class UIUtils
    {
        /// <summary>
        /// Gets the UI builder that the platform plugin registered.
        /// </summary>
        public static T Resolve<T>() where T : class
        {
            return Mvx.Resolve<T>();
        }
    }
}
