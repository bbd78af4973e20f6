using System;
using Cirrious.MvvmCross.Plugins.Location;

namespace Ixnovik.Core
{
	/// <summary>
	/// One shared position request (see LocationRequest); callers bind its events, then start it.
	/// </summary>
	public interface ILocationRequest
	{
		MvxGeoLocation LastLocation { get; }

		event EventHandler<LocationUpdateArgs> LocationUpdateEvent;
		event EventHandler<EventArgs> NoLocationEvent;
		event EventHandler<LocationRequestErrorArgs> LocationErrorEvent;
		event EventHandler<LocationRequestExceptionArgs> RequestExcepionEvent;

		void StartRequest();

		void Cancel();
	}
}
