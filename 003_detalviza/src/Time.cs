/*
 * Wraps a DateTime as a time of day that is parsed and printed with the H:m:s pattern. A default
 * Time holds zero ticks, so Valid reports false for it.
 */
using System;

namespace de.talviza
{
	public struct Time
	{
		/// <summary>
		/// The single-letter fields drop leading zeros, so 09:05:07 prints as 9:5:7, while parsing
		/// accepts one or two digits.
		/// </summary>
		private const string TIME_FORMAT = "H:m:s";
		private DateTime dateTime;

		public static Time parse (string sTime)
		{
			DateTime dateTime = DateTime.ParseExact (sTime, Time.TIME_FORMAT, null);
			return new Time (dateTime);
		}

		public Time (DateTime dateTime)
		{
			this.dateTime = dateTime;
		}

		public override string ToString ()
		{
			return this.dateTime.ToString (TIME_FORMAT);
		}

		public DateTime DateTime
		{
			get { return this.dateTime; }
			set { this.dateTime = value; }
		}

		public bool Valid
		{
			// fehlerhafte Zeitangaben haben eine Ticks min_value
			get { return this.dateTime.Ticks > 0; }
		}

	}
}
