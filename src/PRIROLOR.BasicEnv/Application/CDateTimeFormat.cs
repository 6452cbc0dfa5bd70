/*
 * Turns UTC or zone-carrying timestamps into display strings. The date, long-time, short-time and
 * decimal-point parameters are looked up once from the model's system parameters. Every public
 * Format, FormatDate and FormatTime overload converts to local time, then calls FormatLocalDate
 * and FormatLocalTime, which apply the configured pattern with the current thread's culture. An
 * undefined date or time parameter yields an empty string rather than an error.
 */
using System;
using System.Threading;

using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Collects all the settings for formatting dates and times.
	/// </summary>
	public class CDateTimeFormat
	{
		private IModel model;
		private IParameter dateFormatParam;
		private IParameter timeFormatLongParam;
		private IParameter timeFormatShortParam;
		private IParameter decimalSeparator;

		/// <summary>
		/// Only the parameter objects are kept; their Undefined flag and ValueString are read again
		/// at each call rather than cached as pattern strings.
		/// </summary>
		public CDateTimeFormat (IModel model)
		{
			this.model = model;
			dateFormatParam = model.SystemParameters ["DateFormat"];
			timeFormatLongParam = model.SystemParameters ["TimeFormat"];
			timeFormatShortParam = model.SystemParameters ["TimeFormatShort"];
			decimalSeparator = model.SystemParameters ["DecimalPoint"];
		}
		/// <summary>
		/// Date and time are always joined by one space, even when either half is empty, so an
		/// undefined date pattern gives a result that starts with a space.
		/// </summary>
		public string Format (DateTime utcDateTime, bool shortFormat)
		{
			DateTime localDateTime = utcDateTime.ToLocalTime ();
			return FormatLocalDate (localDateTime) + ' ' + FormatLocalTime (localDateTime, shortFormat);
		}

		public string Format (DateTimeZone dateTimeZone, bool shortFormat)
		{
			DateTime localDateTime = dateTimeZone.ToLocalTime ();
			return FormatLocalDate (localDateTime) + ' ' + FormatLocalTime (localDateTime, shortFormat);
		}

		public string Format (DateTimeZone dateTimeZone, bool shortFormat, bool showFraction)
		{
			DateTime localDateTime = dateTimeZone.ToLocalTime ();
			return FormatLocalDate (localDateTime) + ' ' + FormatLocalTime (localDateTime, shortFormat, showFraction);
		}

		public string FormatDate (DateTimeZone dateTimeZone)
		{
			return FormatLocalDate (dateTimeZone.ToLocalTime ());
		}

		public string FormatDate (DateTime utcDateTime)
		{
			return FormatLocalDate (utcDateTime.ToLocalTime ());
		}

		public string FormatTime (DateTimeZone dateTimeZone, bool shortFormat)
		{
			return FormatLocalTime (dateTimeZone.ToLocalTime (), shortFormat);
		}

		public string FormatTime (DateTimeZone dateTimeZone, bool shortFormat, bool showFraction)
		{
			DateTime localDateTime = dateTimeZone.ToLocalTime ();
			return FormatLocalTime (localDateTime, shortFormat, showFraction);
		}

		public string FormatTime (DateTime utcDateTime, bool shortFormat)
		{
			return FormatLocalTime (utcDateTime.ToLocalTime (), shortFormat);
		}

		public string ToShortString ()
		{
			return Format (DateTime.UtcNow, true);
		}

		public override string ToString ()
		{
			return Format (DateTime.UtcNow, false);
		}

		/// <summary>
		/// Returns an empty string instead of formatting when no date pattern is configured.
		/// </summary>
		public string FormatLocalDate (DateTime datTime)
		{
			if (dateFormatParam.Undefined) {
				return "";
			}
			return datTime.ToString (dateFormatParam.ValueString, Thread.CurrentThread.CurrentCulture);
		}

		public string FormatLocalTime (DateTime datTime, bool shortFormat)
		{
			return FormatLocalTime (datTime, shortFormat, false);
		}

		public string FormatLocalTime (DateTime datTime, bool shortFormat, bool showFraction)
		{
			string format = GetFormatString (shortFormat, showFraction);
			if (format.Length == 0)
				return "";
			return datTime.ToString (format, Thread.CurrentThread.CurrentCulture);
		}

		/// <summary>
		/// Chooses the short or long time pattern. With showFraction, it inserts the separator plus
		/// one f after the last s, so "HH:mm:ss" with "." becomes "HH:mm:ss.f" and shows tenths of
		/// a second. A pattern with no s gets the fraction at index 0, because LastIndexOf returns
		/// -1.
		/// </summary>
		public string GetFormatString (bool shortFormat, bool showFraction)
		{
			IParameter timeFormat = shortFormat ? timeFormatShortParam : timeFormatLongParam;
			if (timeFormat.Undefined)
				return "";
			string format = timeFormat.ValueString;
			if (showFraction)
				format = format.Insert (format.LastIndexOf ("s") + 1, decimalSeparator.ValueString + "f");
			return format;
		}
	}
}
