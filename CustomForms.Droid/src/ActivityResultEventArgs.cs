/*
 * Carries an activity result's request code, result code and returned intent to event handlers.
 */
using System;
using Android.App;
using Android.Content;

namespace CustomForms.Droid
{
    public class ActivityResultEventArgs : EventArgs
    {
        public int RequestCode { get; set; }
        public Result ResultCode { get; set; }
        public Intent Intent { get; set; }
    }
}
