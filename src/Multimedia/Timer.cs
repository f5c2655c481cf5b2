using System;
using System.Runtime.InteropServices;

namespace Multimedia
{
	/// <summary>
	/// Timer on the Windows multimedia timer (winmm). Tick is raised on the timer's own thread, so handlers that
	/// touch the UI must re-post to their dispatcher.
	/// </summary>
	public sealed class Timer : IDisposable
	{
		private delegate void TimeProc(int id, int msg, IntPtr user, IntPtr param1, IntPtr param2);

		[DllImport("winmm.dll")]
		private static extern int timeGetDevCaps(ref TimerCaps caps, int sizeOfTimerCaps);

		[DllImport("winmm.dll")]
		private static extern int timeSetEvent(int delay, int resolution, TimeProc proc, IntPtr user, int mode);

		[DllImport("winmm.dll")]
		private static extern int timeKillEvent(int id);

		private static TimerCaps caps;

		static Timer()
		{
			timeGetDevCaps(ref caps, Marshal.SizeOf(typeof(TimerCaps)));
		}

		// Held in a field so the delegate that winmm calls back is not collected while the timer runs.
		private readonly TimeProc timeProc;
		private int timerId;
		private volatile bool running;
		private bool disposed;
		private int period = 1;

		public Timer()
		{
			timeProc = TimerCallback;
			Mode = TimerMode.Periodic;
		}

		public event EventHandler Tick;

		public TimerMode Mode { get; set; }

		/// <summary>
		/// Period in milliseconds, within the bounds the device reports; it takes effect at the next Start.
		/// </summary>
		public int Period
		{
			get { return period; }
			set
			{
				if (value < caps.periodMin || value > caps.periodMax)
					throw new ArgumentOutOfRangeException("Period", value, string.Format("The period must lie between {0} and {1} ms.", caps.periodMin, caps.periodMax));
				period = value;
			}
		}

		public void Start()
		{
			if (disposed)
				throw new ObjectDisposedException("Timer");
			if (running)
				return;
			timerId = timeSetEvent(period, 1, timeProc, IntPtr.Zero, (int)Mode);
			if (timerId == 0)
				throw new InvalidOperationException("The multimedia timer could not be started.");
			running = true;
		}

		public void Stop()
		{
			if (!running)
				return;
			timeKillEvent(timerId);
			running = false;
		}

		public void Dispose()
		{
			if (disposed)
				return;
			Stop();
			disposed = true;
		}

		private void TimerCallback(int id, int msg, IntPtr user, IntPtr param1, IntPtr param2)
		{
			// A one-shot event is gone after it fired.
			if (Mode == TimerMode.OneShot)
				running = false;
			Tick?.Invoke(this, EventArgs.Empty);
		}
	}
}
