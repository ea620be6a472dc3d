using System.Threading;

namespace Welmetia.Timing
{
	/// <summary>
	/// A pause that another thread can cut short.
	/// </summary>
	public class WaitTimer
	{
		private object syncRoot = new object();

		/// <summary>
		/// Blocks for up to the given number of milliseconds, or until CancelIfWaiting is called.
		/// </summary>
		public void Wait(int milliseconds)
		{
			lock (syncRoot)
			{
				Monitor.Wait(syncRoot, milliseconds);
			}
		}

		/// <summary>
		/// Wakes a thread blocked in Wait at once; does nothing when no thread is waiting.
		/// </summary>
		public void CancelIfWaiting()
		{
			lock (syncRoot)
			{
				Monitor.PulseAll(syncRoot);
			}
		}
	}
}
