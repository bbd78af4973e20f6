/*
 * Keeps a bounded, thread-safe list of recent log lines, each prefixed with its level tag. The
 * list is trimmed in batches and not on every add. Readers get a copy of the list, so they can
 * enumerate it while other threads keep logging.
 */
using Cirrious.CrossCore;
using System.Collections.Generic;
using System.Linq;

namespace Ixnovik.Core.Background
{
	internal class InMemoryLog
	{
		/// <summary>
		/// Number of newest lines kept after a trim.
		/// </summary>
		int maxLength;
		/// <summary>
		/// The count must go past this before a trim happens, so trimming is not done on every add.
		/// Defaults to 110; the int constructor uses maxLength plus a tenth, for example 50 gives
		/// 55.
		/// </summary>
		int dropThreshold;

		object listAccessLock = new object ();
		List<string> Log = new List<string>();

		public InMemoryLog() {
			maxLength = 100;
			dropThreshold = 110;
		}

		public InMemoryLog(int maxLength) {
			this.maxLength = maxLength;
			this.dropThreshold = maxLength + maxLength / 10;
		}

		public void Error (string message)
		{
			Add ("[ERROR] " + message);
		}

		public void Warning (string message)
		{
			Add ("[WARNING] " + message);
		}

		public void Info (string message)
		{
			Add ("[info] " + message);
		}

		public void Debug (string message)
		{
			Add ("[debug] " + message);
		}

		public void Verbose (string message)
		{
			Add ("[verbose] " + message);
		}
		private void Add(string message)
		{
			lock (listAccessLock) {
				Log.Add (message);
				DropExtraItems ();
			}
		} 

		/// <summary>
		/// Called only under listAccessLock. With the defaults, the 111th line triggers
		/// RemoveRange(0, 11), which drops the oldest lines and leaves the newest 100.
		/// </summary>
		private void DropExtraItems() {
			if (Log.Count > dropThreshold)
				Log.RemoveRange (0, Log.Count - maxLength);
		}

		public void Clear()
		{
			lock (listAccessLock)
				Log.Clear ();
		}

		/// <summary>
		/// Copies the list inside the lock, so callers enumerate a snapshot that later adds or
		/// trims cannot change.
		/// </summary>
		public IEnumerable<string> AsEnumerable() {
			lock(listAccessLock)
				return (new List<string>(Log)).AsEnumerable ();
		}
	}
}
