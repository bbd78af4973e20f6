using System;
using Mirevo.MvxPlugins.Application;
using Cirrious.MvvmCross.Plugins.Location;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;

namespace Ixnovik.Core
{
	/// <summary>
	/// Event args for periodic location updates
	/// </summary>
	public class LocationUpdateArgs : EventArgs
	{
		/// <summary>
		/// The new location.
		/// </summary>
		/// <value>The location.</value>
		public MvxGeoLocation Location { get; set; }
	}

	/// <summary>
	/// Event args for lcoation error events
	/// </summary>
	public class LocationRequestErrorArgs : EventArgs
	{
		/// <summary>
		/// The error.
		/// </summary>
		/// <value>The error.</value>
		public MvxLocationError Error { get; set; }
	}

	/// <summary>
	/// Event args for location exception events
	/// </summary>
	public class LocationRequestExceptionArgs : EventArgs
	{
		/// <summary>
		/// The exception.
		/// </summary>
		/// <value>The exception.</value>
		public Exception Exception { get; set; }
	}
}
