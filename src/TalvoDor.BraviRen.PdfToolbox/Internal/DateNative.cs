using System;
using System.Runtime.InteropServices;

namespace TalvoDor.BraviRen.PdfToolbox.Internal
{
	/// <summary>
	/// A date as the native library reads and writes it; the offset is in minutes east of UTC.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal class DateNative
	{
		public int Year;
		public int Month;
		public int Day;
		public int Hour;
		public int Minute;
		public int Second;
		public int OffsetMinutes;

		public DateTimeOffset ToManaged()
		{
			return new DateTimeOffset(Year, Month, Day, Hour, Minute, Second, TimeSpan.FromMinutes(OffsetMinutes));
		}

		public static DateNative FromManaged(DateTimeOffset? value)
		{
			if (!value.HasValue)
				return null;
			DateTimeOffset date = value.Value;
			return new DateNative
			{
				Year = date.Year,
				Month = date.Month,
				Day = date.Day,
				Hour = date.Hour,
				Minute = date.Minute,
				Second = date.Second,
				OffsetMinutes = (int)date.Offset.TotalMinutes,
			};
		}
	}
}
