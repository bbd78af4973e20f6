/*
 * Reports a progress value to a callback about once a second on a background task until it is
 * stopped. A positive Progress value takes precedence; otherwise ProgressFunc is asked, and with
 * neither set the callback gets 0.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Ixnovik.Core.Background
{
	/// <summary>
	/// Manages a self-running thread that report progress to a callback every second.
	/// </summary>
	public class ProgressTask : IDisposable
	{
		public Func<float> ProgressFunc { get; set;}
		public float? Progress { get; set;}
	
		private readonly ManualResetEvent _wait = new ManualResetEvent(false);
		private bool keepRunning;
		private Task task;
		private Action<float> callback;

		/// <summary>
		/// The task is created only once, so Start works once per instance; starting it a second
		/// time throws InvalidOperationException.
		/// </summary>
		public ProgressTask()
		{
			task = new Task (Run);
		}

		private void Wait() {
			_wait.WaitOne(TimeSpan.FromSeconds(1.0f));
		}

		public void Start(Action<float> progressCallback)
		{
			callback = progressCallback;
			keepRunning = true;
			task.Start ();
		}

		private void Run()
		{
			while (keepRunning)
			{
				Wait ();

				float progress = 0f;
				if (Progress.HasValue && Progress.Value > 0f) {
					progress = Progress.Value;
				} else if (ProgressFunc != null) {
					progress = ProgressFunc.Invoke ();
				}

				callback.Invoke (progress);
			}
		}

		/// <summary>
		/// Blocks until the loop notices the flag, which can take up to the one-second wait plus
		/// one callback.
		/// </summary>
		public void Stop()
		{
			if (!keepRunning)
				return;

			keepRunning = false;
			task.Wait ();
		}

		public void Dispose()
		{
			Stop ();

			callback = null;
			ProgressFunc = null;
			Progress = null;
		}

	}

}
