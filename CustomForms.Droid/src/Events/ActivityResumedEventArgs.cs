/*
 * Declares the callback signature for delivering permission request results.
 */
using Android.Content.PM;
using Android.Runtime;
using Java.Interop;

namespace CustomForms.Droid.Events
{
	public delegate void OnPermissionsResult(object sender, PermissionsResultArgs args);
}
