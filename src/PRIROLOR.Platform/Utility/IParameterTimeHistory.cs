/*
 * Declares the COM-dual contract of a time-stamped record series. Records are read by index, UTC
 * DateTime or DateTimeZone; added or inserted with an optional value, data-break flag and user
 * object; and edited, found, moved, deleted or removed one at a time or by index or time range.
 * Capacity, CapacityTime and Period can be set, while the entry, data-break and non-equidistant
 * counts and the start, end and total times are read-only.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Summary description for IParameterTimeHistory.
    /// </summary>
    [Guid("85A338F9-FDD2-4d65-8DA9-93668423859D")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IParameterTimeHistory : IParameter, IParameterLock
    {
        /// <summary>
        /// Gets or sets the AllowEqualTimes. A value of True allows adding new records with repeated time values.
        /// </summary>
        bool AllowEqualTimes { get; set; }
        int Capacity { get; set; }
        TimeSpan CapacityTime { get; set; }
        DateTimeZone EndTime { get; }
        int NumberDataBreaks { get; }
        int NumberEntries { get; }
        int NumberNonEquidistant { get; }
        DateTimeZone StartTime { get; }
        TimeSpan Period { get; set; }
        TimeSpan TotalTime { get; }

        ITimeHistoryRecord Values(int index);
        ITimeHistoryRecord Values(DateTime utcDateTime);
        ITimeHistoryRecord Values(DateTimeZone time);

        void Add(DateTimeZone time, object value, bool dataBreak, object userObject);
        void Add(DateTimeZone time, object value, bool dataBreak);
        /// <summary>
        /// With a bool second argument, Add(time, x) binds to Add(time, bool dataBreak) below, not
        /// here; cast to object to store a boolean value.
        /// </summary>
        void Add(DateTimeZone time, object value);
        /// <summary>
        /// Add(time, true, false) does not compile, since it fits this overload and Add(time,
        /// object, bool) equally well, each needing one argument boxed.
        /// </summary>
        void Add(DateTimeZone time, bool dataBreak, object userObject);
        void Add(DateTimeZone time, bool dataBreak);
        void Add(DateTimeZone time);
        void Clear();
        int Create(DateTimeZone time, object value, bool dataBreak, object userObject);
        int Create(DateTimeZone time, bool dataBreak, object userObject);
        void Delete(int index, int count);
        void Delete(DateTime startTime, DateTime endTime);
        void Delete(DateTimeZone startTime, DateTimeZone endTime);
        void EditCreate(DateTimeZone time, object value, bool dataBreak, object userObject);
        void EditDelete(DateTimeZone time, object value);
        void Edit(DateTimeZone startTime, object value);
        ITimeHistoryRecord[] Find(DateTimeZone time, object value);
        int Insert(DateTimeZone time, object value, bool dataBreak, object userObject);
        int Insert(DateTimeZone time, bool dataBreak, object userObject);
        int Insert(ITimeHistoryRecord[] records, int numberRecords);
        int Move(int index, DateTimeZone newTime);
        void Remove(int index, int count);
        void Remove(DateTime startTime, DateTime endTime);
        void Remove(DateTimeZone startTime, DateTimeZone endTime);

        /// <summary>
        /// Overloaded functions.
        /// </summary>
        void Add(DateTimeZone time, bool value, bool dataBreak, object userObject);
        void Add(DateTimeZone time, short value, bool dataBreak, object userObject);
        void Add(DateTimeZone time, DateTime value, bool dataBreak, object userObject);
        /// <summary>
        /// An int or long value binds to this float overload, because both convert implicitly to
        /// float and float ranks above object; a double goes to the object overload.
        /// </summary>
        void Add(DateTimeZone time, float value, bool dataBreak, object userObject);
        void Add(DateTimeZone time, TimeSpan value, bool dataBreak, object userObject);
        void Add(DateTimeZone time, short[] value, bool dataBreak, object userObject);
        void Add(DateTimeZone time, int[] value, bool dataBreak, object userObject);
    };
}
