// Stands in for Microsoft App Center (Microsoft.AppCenter, .Crashes, .Analytics), a crash and
// analytics service that is not rebuilt: calls are written to the trace and sent nowhere.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        /// <summary>Traces which services the app starts with its secret.</summary>
        public static void Start(string appSecret, params Type[] services)
        {
            Trace.WriteLine("AppCenter.Start: " + string.Join(", ", services.Select(s => s.Name)));
        }

        /// <summary>Traces the id that later reports would carry.</summary>
        public static void SetUserId(string userId)
        {
            Trace.WriteLine("AppCenter.SetUserId: " + userId);
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
        /// <summary>Traces a handled error with its properties.</summary>
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            var details = properties == null ? "" : " " + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value));
            Trace.WriteLine("AppCenter.Crashes.TrackError: " + exception + details);
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    /// <summary>The analytics service, named when App Center is started.</summary>
    public class Analytics
    {
    }
}
