namespace Ixnovik.Android.Views
{
	/// <summary>
	/// Raised by IxnovikActionBarDrawerToggle for each drawer callback.
	/// </summary>
	public delegate void ActionBarDrawerChangedEventHandler(object sender, ActionBarDrawerEventArgs e);
}
