/*
 * Plain event data bundling a view, a float slide offset and an integer state for drawer-related
 * events; it holds no logic.
 */
using System;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace Ixnovik.Android
{
	public class ActionBarDrawerEventArgs : EventArgs
	{
		public View DrawerView { get; set; }

		public float SlideOffset { get; set; }

		public int NewState { get; set; }
	}
}
