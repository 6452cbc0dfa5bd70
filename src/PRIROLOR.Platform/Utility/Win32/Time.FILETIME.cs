using System;

namespace PRIROLOR.Platform.Utility.Win32
{
	public partial class Time
	{
		public partial struct FILETIME
		{
			/// <summary>
			/// The 64-bit count of 100-ns ticks held in the two halves.
			/// </summary>
			public static explicit operator long(FILETIME fileTime)
			{
				return ((long)fileTime.dwHighDateTime << 32) | (uint)fileTime.dwLowDateTime;
			}

			/// <summary>
			/// Splits a 64-bit count of 100-ns ticks into the two halves.
			/// </summary>
			public static explicit operator FILETIME(long ticks)
			{
				FILETIME fileTime;
				fileTime.dwLowDateTime = unchecked((int)ticks);
				fileTime.dwHighDateTime = (int)(ticks >> 32);
				return fileTime;
			}
		}
	}
}
