/*
If data is read directly from the recorder using this interface, it will only be one vector pr log,
i.e.all logs has the same data element count. This is done for efficiency. Note that data descriptors
will thus not need the ctBwConcatDataElements and ctBwDataElementsPerRecord in this case (StartTime is
hoewever used for time calculation).

If when accessing e.g OCRA signal data is reeceived in a recording, data is written using the method
WriteData(...). Note though that WriteData should is used to write
concatenated vectors of the data descriptor. This means that the descriptor count should be one for concatenated vectors for each
record. That is if the descriptor specifies 2 dataconcat elements pr record, any
other number than two will result in an error for the recording.
*/
using System;

using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;

using PRIROLOR.Platform.Data;

namespace PRIROLOR.Platform.Storage
{
	/// <summary>
	/// Prepare for arrival of data from a (recorder), create initial record and prepare
	/// for actual recording by addition of signal groups using CreateSignalGroup. Note
	/// that the implementing class is the recording interface receiving the actual data from
	/// the applications using the recording.
	/// </summary>
	public interface IStorageOpenRecording : IStorageOpenNode
	{
		/// <summary>
		/// All signal groups/signals to be recorded to the recording will be added from the
		/// time CreateBegin is callend and untill CreateEnd is called.
		/// </summary>
		void CreateEnd();

		int BlockSize {get;set;}

		long PeriodTime {get;set;}

		/// <summary>
		/// When data is read straight from the recorder, StartTime is still used for time
		/// calculation, as the note at the top of this file says.
		/// </summary>
		DateTime StartTime {get;set;}

		// TimeZone specifies the offset from UTC
		BKTimeZone TimeZone {get;set;}
		bool UseDaylightSaving {get;set;}

		/// <summary>
		/// CreateSignalGroup makes a new group by name, and AddSignalGroup adds one built from an
		/// existing ISignalGroup. Both belong between CreateBegin and CreateEnd.
		/// </summary>
		IStorageSignalGroup CreateSignalGroup(string name);
		IStorageSignalGroup AddSignalGroup(ISignalGroup iSignalGroup);

		IStorageSignalGroupCollection SignalGroups {get;}

		bool IsCreated {get;}
		bool AutoFlush {get;set;}

		// SkipSignalGroup should be called during reading when data for a signal group should be
		// destroyed (not read). This is used in DDE clients for example if one signal group is not
		// available for example because of too low update rate (depending on data sample period).
		bool SkipSignalGroup(IStorageSignalGroup signalGroup);

		/// <summary>
		/// Should be called before reading of records in a recording whe descriptors, and where
		/// applicable data, should be read. The method will with the next call of NextRecord, and thus
		/// reading of new log data available, CheckForChangedDataDescriptors to see if some of the
		/// descriptors has changed. ReadDescriptor should have been called before reading the first
		/// log(s), though reading the descriptor after the date will result in the same changed
		/// descruptors status.
		/// </summary>
		/// <param name="descriptor"></param>
		/// <param name="time"></param>
		/// <param name="entryNumber"></param>
		/// <returns></returns>
		bool ReadDescriptor(out IDataDescriptor descriptor, out long time, out long entryNumber);

		/// <summary>
		/// Takes the same descriptor, time and entry number that ReadDescriptor hands out.
		/// </summary>
		void UnreadDescriptor(IDataDescriptor descriptor, long time, long entryNumber);
		/// <summary>
		/// This overload writes the descriptor with an explicit time and entry number, matching the
		/// values ReadDescriptor returns.
		/// </summary>
		void WriteDescriptor(IDataDescriptor descriptor, long time, long entryNumber);

		void WriteDescriptor(IDataDescriptor descriptor);

		/// <summary>
		/// If reading signal groups with multiple signals or a signal group with a vector signal
		/// the return data type is the pointer to the start of the vector (native) in the IntPtr
		/// </summary>
		/// <param name="ptrs"></param>
		/// <returns></returns>
		bool ReadData(IntPtr[] ptrs);

		/// <summary>
		/// Each pointer carries the concatenated vectors of one descriptor for one record. A
		/// concatenation count other than the descriptor's puts the recording in error, as the note
		/// at the top of this file explains.
		/// </summary>
		void WriteData(IntPtr[] ptrs);

		/// <summary>
		/// Parameters will be verified if the descriptor for the parameter exists before
		/// they are written. The parameter will then be added to the meta table. Note that
		/// only known parameters will be written to the infrastructure file. An exception
		/// will be thrown when if the parameter is unknown.
		/// </summary>
		/// <param name="parameter"></param>
		void WriteParameter(IParameter parameter);

		// Returns true if a value with this time and entry number has been found
		bool ReadParameter(IStorageSignal signal, IParameter parameter);

		/// <summary>
		/// Looks the parameter up by name and hands out a parameter object. The overload above
		/// fills a parameter the caller already has.
		/// </summary>
		bool ReadParameter(string name, IStorageSignal signal, out IParameter parameter);

		/// <summary>
		/// Reads from the storage file the latest version of each parameter in the collection and
		/// updates the collection with the latest value. Note that the parameters must have been created
		/// before being read. That is, that the descriptors of the parameters exist. Otherwise only
		/// the ordinary data sections will be possible to extract data information for. Alternatively the
		/// method IStorageOpenRecording.CreateParametersFromDescriptors(IParameterCollection parametersCollectionToCreateInto)
		/// can be called.
		/// 
		/// The time of the log from which the parameters are extracted is returned in the time reference.
		/// If parameters were stored with different times, the oldest parameters is returned. If no
		/// parameters can be read, a copy of the current time stamp is returned
		/// </summary>
		/// <param name="parameterCollection"></param>
		/// <param name="recordingDescriptors"></param>
		/// <returns>true if parameters has been successfully read. false if time is out of bounds</returns>
		bool Read(IParameterCollection parameterCollection, IDataDescriptorCollection recordingDescriptors, out long time);

		/// <summary>
		/// Returns the lowest and highest time of all the logs in a file
		/// </summary>
		/// <param name="oldestTime"></param>
		/// <param name="newestTime"></param>
		/// <returns></returns>
		bool GetTimes(out long oldestTime, out long newestTime);

		/// <summary>
		/// Sets the time of the next recording made in the file. This can be altered
		/// between the logs creation of any BwSignalGroup.
		/// </summary>
		/// <param name="time"></param>
		void SetTime(long time);


		/// <summary>
		/// This method sets the value of a signal to the new scalar value
		/// </summary>
		void SetSignalValue(IStorageSignal signal, Byte val);

		/// <summary>
		/// This method sets the value of a signal to the new array vector
		/// </summary>
		void SetSignalValue(IStorageSignal signal, Byte[] val);

		/// <summary>
		/// This method sets the value of a signal to the new scalar value
		/// </summary>
		void SetSignalValue(IStorageSignal signal, Int16 val);

		/// <summary>
		/// This method sets the value of a signal to the new array vector
		/// </summary>
		void SetSignalValue(IStorageSignal signal, Int16[] val);

		/// <summary>
		/// This method sets the value of a signal to the new scalar value
		/// </summary>
		void SetSignalValue(IStorageSignal signal, Int32 val);

		/// <summary>
		/// This method sets the value of a signal to the new array vector
		/// </summary>
		void SetSignalValue(IStorageSignal signal, Int32[] val);

		void CloseRecord();

		void CloseBlock();

		/// <summary>
		/// Reports the time of the current log, for example after SeekTime. timeFixed is returned
		/// alongside it.
		/// </summary>
		void GetTime(out long time, out bool timeFixed);

		/// <summary>
		/// Seeks the log closest to the time in the recording. The result is true, unless
		/// the time is out of range of the recording logs. The actual time of the log obtained
		/// can be retrieved by GetTime(out long time, out bool timeFixed).TimeFixed You can then
		/// subsequently read the next log to get the ordinary data vectors (the rest of this log, however,
		/// is already read during the seek).
		/// seekForward: This parameter is no longer important, but is left in order for no client
		/// code modification to have to be done. The search will always start at time zero (beginning
		/// of the recording.
		/// 
		/// Note that time is a long resembling Delphi double format date, normally found as result must be converted
		/// </summary>
		/// <param name="time"></param>
		/// <param name="seekForward"></param>
		/// <returns></returns>
		bool SeekTime(long time, bool seekForward, bool readFromDisk);
		/// <summary>
		/// Same seek without readFromDisk. seekForward has no effect, and the search starts at the
		/// beginning of the recording.
		/// </summary>
		bool SeekTime(long time, bool seekForward);

		void Rewind();
		/// <summary>
		/// After ReadDescriptor, the next NextRecord call checks for changed data descriptors.
		/// GetChangedDataDescriptors also calls NextRecord internally.
		/// </summary>
		bool NextRecord();

		// Get the changed data descriptors of the next reacord to be read using NextLog. Note that this
		// method calls NextRecord internally, but as the descriptors has been keps in buffer no signals are
		// read from the file during the call. Only one signals per log, the DataDescriptor, is kept in memory
		// during any time and as soon as another descriptor has been read that descriptor is destroyed thus
		// saving memory. If the descriptor is needed later, either CreateParameterDescriptorCopy or CreateCopy
		// should have been called before the NextLog function
		IDataDescriptorCollection GetChangedDataDescriptors();

		/// <summary>
		/// Array overloads take ref so an existing buffer can be passed in and may be replaced.
		/// Scalar overloads use out.
		/// </summary>
		void GetSignalValue(IStorageSignal signal, out Byte val);
		void GetSignalValue(IStorageSignal signal, ref Byte[] val);
		void GetSignalValue(IStorageSignal signal, out Int16 val);
		void GetSignalValue(IStorageSignal signal, ref Int16[] val);
		void GetSignalValue(IStorageSignal signal, out Int32 val);
		void GetSignalValue(IStorageSignal signal, ref Int32[] val);
	}
}
