using System;

namespace Ixnovik.Core
{
	/// <summary>
	/// The running app (see App): whether it is paused, and its pause and resume events.
	/// </summary>
	public interface IIxnovikApp
	{
		bool IsPaused { get; }

		bool IsFirstLoad { get; set; }

		event EventHandler OnPause;
		event EventHandler OnResume;

		void Paused();

		void Resumed();
	}
}
