/*
 * AsyncTask wrapper that runs one action on a background thread. Exceptions from the action are
 * logged and not rethrown, and nothing runs on the UI thread before or after.
 */
using System;
using Java.Lang;
using Android.OS;
using Android.Util;
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Widget;
using Android.Content;

namespace Ixnovik.Android
{
    public class LongRunningTask : AsyncTask<Java.Lang.Object, Java.Lang.Object, object>
    {
        /// <summary>
        /// Action that DoInBackground runs.
        /// </summary>
        System.Action backgroundTask;

        public LongRunningTask(Activity activity, System.Action action)
        {
            Init(activity, action, "saving");
        }

        public LongRunningTask(Activity activity, System.Action action, string textId)
        {
            Init(activity, action, textId);
        }

        /// <summary>
        /// Only the action is kept. The activity and textId arguments are not stored.
        /// </summary>
        void Init(Activity activity, System.Action action, string textId)
        {
            this.backgroundTask = action;
        }

        protected override void OnPreExecute()
        {
        }

        /// <summary>
        /// A failure in the action is logged under the "LongRunningTask" tag. OnPostExecute still
        /// runs with a null result either way.
        /// </summary>
        protected override Java.Lang.Object DoInBackground(params Java.Lang.Object[] native_parms)
        {
            try
            {
                backgroundTask();
            }
            catch(System.Exception e)
            {
                Log.Error("LongRunningTask", e.ToString());
            }
            return null;
        }
        //not used for strongly typed calls.
        protected override object RunInBackground(params Java.Lang.Object[] @params)
        {
            return null;
        }

        protected override void OnPostExecute(object result)
        {
        }

        public void OnDestroy()
        {
        }
    }
}
