/*
 * Measures time intervals with the Windows high-resolution counter. init reads the counter
 * frequency and throws TimerException if none is available. start records a reference reading.
 * Each getElapsed call returns the time since the previous reading and then moves that reference
 * forward, so successive calls measure back-to-back laps.
 */
using System;
using System.Runtime.InteropServices;

namespace de.talviza.gui.control
{
	public class PerformanceCounter 
	{

		private long lastTime;
		private long currentTime;
		private long ticksPerSecond;

		/// <summary>
		/// Set only by init; start and getElapsedTicks call init first while it is false.
		/// </summary>
		private bool initialized;

		[DllImport ("kernel32")]
		private static extern bool QueryPerformanceFrequency (ref long Frequency);

		[DllImport ("kernel32")]
		private static extern bool QueryPerformanceCounter (ref long Count);

		#region Custom Exception Class


		public class TimerException : System.Exception 
		{

			public TimerException (string sMessage) : base (sMessage) 
			{

			}

		}//end TimerException - I built a error class for errors that could 
		 //                      arise during the call of the native functions
								
		#endregion

		public PerformanceCounter () 
		{
			this.init ();
		}

		public void init ()
		{
			// The frequency is written straight into ticksPerSecond; a false return means there is
			// no high-resolution counter.
			if (! QueryPerformanceFrequency (ref this.ticksPerSecond))
			{
				throw new TimerException ("Performance Counter not supported on this system!");
			}
			this.initialized = true;
			this.lastTime = 0;
			this.currentTime = 0;
		}

		public void start ()
		{
			if (! this.initialized)
			{
				this.init ();
			}
			QueryPerformanceCounter (ref this.lastTime);
		}

		public long getElapsedTicks ()
		{
			if (! this.initialized)
			{
				this.init ();
			}
			QueryPerformanceCounter (ref this.currentTime);
			// If start was never called, lastTime is still 0 from init, so the first result is the
			// raw counter value.
			long elapsedTicks = this.currentTime - this.lastTime;
			this.lastTime = this.currentTime;
			return elapsedTicks;
		}

		public double getElapsed_us ()
		{
			// Example: 3,000 ticks at 1,000,000 ticks per second is 0.003 s, which is 3,000
			// microseconds.
			return ((double) this.getElapsedTicks() / (double) this.ticksPerSecond) * 1000000;
		}
		public double getElapsed_ms ()
		{
			return ((double) this.getElapsedTicks() / (double) this.ticksPerSecond) * 1000;
		}
		public double getElapsed_s ()
		{
			return ((double) this.getElapsedTicks() / (double) this.ticksPerSecond);
		}

		public long TicksPerSecond
		{
			get { return this.ticksPerSecond; }
		}

	}
}
