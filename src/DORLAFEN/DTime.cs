using System;
using System.Globalization;

namespace DORLAFEN
{
	/// <summary>
	/// A DateTime value as the data layer binds and formats it.
	/// </summary>
	public class DTime
	{
		DateTime value_;

		public DTime(DateTime value) { value_ = value; }

		public DateTime Value { get { return value_; } }

		/// <summary>
		/// "2026-12-18 09:05:00" with separator "-": the separator stands between the date parts.
		/// </summary>
		public static string Toyyyy_MM_ddHHmmSS(DTime t, string separator)
		{
			return string.Format(CultureInfo.InvariantCulture, "{0:yyyy}{1}{0:MM}{1}{0:dd} {0:HH:mm:ss}", t.Value, separator);
		}

		/// <summary>
		/// The time of day as "9:05 AM".
		/// </summary>
		public static string ToPM_AM_Time(TimeSpan time)
		{
			return new DateTime(time.Ticks).ToString("h:mm tt", CultureInfo.InvariantCulture);
		}
	}
}
