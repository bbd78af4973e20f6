/*
 * Launcher activity that shows the SplashScreen layout in portrait through the MvvmCross splash
 * base class, while NoHistory keeps it off the back stack once left.
 */
using Android.App;
using Cirrious.MvvmCross.Droid.Views;

namespace Ixnovik.Android
{
	[Activity(
	    Theme = "@style/Ixnovik.Splash",
	    ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait,
	    NoHistory = true,
		MainLauncher = true)]
	public class MainSplashScreen : MvxSplashScreenActivity
	{
		public MainSplashScreen() : base(Resource.Layout.SplashScreen) { }
		protected override void OnCreate(global::Android.OS.Bundle bundle)
		{
			base.OnCreate(bundle);
		}
	}
}
