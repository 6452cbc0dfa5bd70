/*
 * COM interface for one time-history sample: a timestamp, an object Value with typed accessors for
 * each supported data type, an undefined flag, a data-break flag, a user object slot, and text
 * formatting.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// The GUID is the COM interface identity, and an IUnknown interface is bound by member order,
    /// so changing either breaks COM clients built against it.
    /// </summary>
    [GuidAttribute("E9D17BD5-402E-4d74-9D63-4046248EF621")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ITimeHistoryRecord
    {
		bool DataBreak
		{
			get;
			set;
		}

		/// <summary>
		/// Index is the only member here without a setter.
		/// </summary>
		int Index 
		{
			get;
		}

        DateTimeZone Time
        {
            get;
			set;
        }

        bool Undefined
        {
            get;
			set;
        }

		object UserObject 
		{
			get;
			set;
		}

		object Value 
		{
			get;
			set;
		}

		bool ValueBoolean
		{
			get;
			set;
		}

		short ValueInt16
		{
			get;
			set;
		}

		int ValueInt32
		{
			get;
			set;
		}

		DateTime ValueDateTime
		{
			get;
			set;
		}

		DateTimeZone ValueDateTimeZone
		{
			get;
			set;
		}

		float ValueSingle
		{
			get;
			set;
		}

		double ValueDouble
		{
			get;
			set;
		}

		TimeSpan ValueTimeSpan
		{
			get;
			set;
		}

		IParameterMarkerData ValueMarker
		{
			get;
			set;
		}

        void SetValue(bool value);

        void SetValue(short value);

        void SetValue(DateTime value);

        void SetValue(DateTimeZone value);

        void SetValue(float value);

        void SetValue(TimeSpan value);

        void SetValue(short[] value);

        void SetValue(int[] value);

        /// <summary>
        /// The text can be produced with or without an explicit format string.
        /// </summary>
        string Text();

        string Text(string format);
    }
}
