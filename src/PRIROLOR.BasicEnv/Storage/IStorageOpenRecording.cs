using System;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;

namespace PRIROLOR.BasicEnv.Storage
{
  /// <summary>
  /// Storage open recording.
  /// </summary>
  public interface IStorageOpenRecording : IStorageOpenNode
  {
    #region Public Methods 

    /// <summary>
    /// Configures the recording creation.
    /// </summary>
    /// <remarks> Will save signal groups. </remarks>
    void CreateEnd();
    
    /// <summary>
    /// Creates a signal group in the open recording.
    /// </summary>
    /// <param name="name"> Name. </param>
    IStorageSignalGroup CreateSignalGroup( string name);
    
    /// <summary>
    /// Adds an IStorageSignalGroup to the ISignalGroup.
    /// </summary>
    IStorageSignalGroup AddSignalGroup( ISignalGroup iSignalGroup);
    
    /// <summary>
    /// Skips past a signal group.
    /// </summary>
    /// <param name="signalGroup"> Signal group. </param>
    bool SkipSignalGroup( IStorageSignalGroup signalGroup);

    /// <summary>
    /// Skip to signal group name.
    /// </summary>
    /// <param name="name"> Name. </param>
    /// <param name="signalGroup"> SignalGroup. </param>
    bool SkipToSignalGroupName(IStorageSignalGroupCollection signalGroupCollection, String name, out IStorageSignalGroup signalGroup);

    /// <summary>
    /// Reads a descriptor.
    /// </summary>
    /// <param name="descriptor"> The descriptor. </param>
    /// <param name="time"> Time. </param>
    /// <param name="entryNumber"> Entry number (index). </param>
    bool ReadDescriptor(out IDataDescriptor descriptor, out long time, out long entryNumber);
    
    /// <summary>
    /// Unreads a descriptor.
    /// </summary>
    /// <param name="descriptor"> The descriptor. </param>
    /// <param name="time"> Time. </param>
    /// <param name="entryNumber"> Entry number (index). </param>
    void UnreadDescriptor(IDataDescriptor descriptor, long time, long entryNumber);

    /// <summary>
    /// Writes a descriptor.
    /// </summary>
    /// <param name="descriptor"> The descriptor. </param>
    /// <param name="time"> Time. </param>
    /// <param name="entryNumber"> Entry number (index). </param>
    void WriteDescriptor(IDataDescriptor descriptor, long time, long entryNumber);

    /// <summary>
    /// Writes a descriptor.
    /// </summary>
    /// <param name="descriptor"> The descriptor. </param>
    void WriteDescriptor(IDataDescriptor descriptor);

    /// <summary>
    /// Reads data.
    /// </summary>
    /// <param name="ptrs"> Pointers. </param>
    bool ReadData(IntPtr[] ptrs);

    /// <summary>
    /// Writes data.
    /// </summary>
    /// <param name="ptrs"> Pointers. </param>
    void WriteData(IntPtr[] ptrs);

    /// <summary>
    /// Writes a parameter.
    /// </summary>
    /// <param name="parameter"> Parameter. </param>
    void WriteParameter(IParameter parameter);

    /// <summary>
    /// Reads parameter from a signal.
    /// </summary>
    /// <param name="signal"> Signal. </param>
    /// <param name="parameter"> Parameter. </param>
    bool ReadParameter(IStorageSignal signal, IParameter parameter);
    
    /// <summary>
    /// Reads a parameter with a particular name from a signal.
    /// </summary>
    /// <param name="name"> Name. </param>
    /// <param name="signal"> Signal. </param>
    /// <param name="parameter"> Parameter. </param>
    bool ReadParameter( string name, IStorageSignal signal, out IParameter parameter);

    /// <summary>
    /// Reads parameters from a parameterCollection.
    /// </summary>
    /// <param name="parameterCollection"> ParameterCollection. </param>
    /// <param name="recordingDescriptors"> DataDescriptor. </param>
    /// <param name="time"> Time. </param>
    bool Read( IParameterCollection parameterCollection, IDataDescriptorCollection 
      recordingDescriptors, out long time);

    /// <summary>
    /// Gets old and new times.
    /// </summary>
    /// <param name="oldestTime"> OldestTime. </param>
    /// <param name="newestTime"> NewestTime. </param>
    bool GetTimes(out long oldestTime, out long newestTime);

    /// <summary>
    /// Gets fixed times.
    /// </summary>
    System.Collections.ArrayList GetFixedTimes();
    
    /// <summary>
    /// Sets time.
    /// </summary>
    void SetTime(long time);

    /// <summary>
    /// Configures a Int8 signal with a value. 
    /// </summary>
    /// <param name="signal"> Signal to configure. </param>
    /// <param name="val"> Value. </param>
    void SetSignalValue(IStorageSignal signal, Byte val);

    /// <summary>
    /// Configures a Int8 array signal with a value.
    /// </summary>
    /// <param name="signal"> Signal to configure. </param>
    /// <param name="val"> Value. </param>
    void SetSignalValue(IStorageSignal signal, Byte[] val);

    /// <summary>
    /// Configures a Int16 signal with a value.
    /// </summary>
    /// <param name="signal"> Signal to configure. </param>
    /// <param name="val"> Value. </param>
    void SetSignalValue(IStorageSignal signal, Int16 val);

    /// <summary>
    /// Configures a Int16 array signal with a value.
    /// </summary>
    /// <param name="signal"> Signal to configure. </param>
    /// <param name="val"> Value. </param>
    void SetSignalValue(IStorageSignal signal, Int16[] val);

    /// <summary>
    /// Configures a Int32 signal with a value.
    /// </summary>
    /// <param name="signal"> Signal to configure. </param>
    /// <param name="val"> Value. </param>
    void SetSignalValue(IStorageSignal signal, Int32 val);
    
    /// <summary>
    /// Configures a Int32 array signal with a value.
    /// </summary>
    /// <param name="signal"> Signal to configure. </param>
    /// <param name="val"> Value. </param>
    void SetSignalValue(IStorageSignal signal, Int32[] val);
                                       
    /// <summary>
    /// Configures a Double signal with a value.
    /// </summary>
    /// <param name="signal"> Signal to configure. </param>
    /// <param name="val"> Value. </param>
    void SetSignalValue(IStorageSignal signal, Double val);
    
    /// <summary>
    /// Configures a DATE signal with a DateTimeZone.
    /// </summary>
    /// <param name="signal"> Signal to configure. </param>
    /// <param name="val"> Value. </param>
    void SetSignalValue(IStorageSignal signal, DateTimeZone val);
    
    /// <summary>
    /// Gets a timespan value.
    /// </summary>
    /// <param name="signal"> Signal to get value from. </param>
    /// <param name="val"> TimeSpan to get. </param>
    void GetSignalValue(IStorageSignal signal, out TimeSpan val);

    /// <summary>
    /// Gets a DateTimeZone value.
    /// </summary>
    /// <param name="signal"> Signal to get value from. </param>
    /// <param name="val"> DateTimeZone to get. </param>
    void GetSignalValue(IStorageSignal signal, out DateTimeZone val);
    
    /// <summary>
    /// Gets a double value.
    /// </summary>
    /// <param name="signal"> Signal to get value from. </param>
    /// <param name="val"> Double to get. </param>
    void GetSignalValue(IStorageSignal signal, out Double val);
    
    /// <summary>
    /// Gets a boolean value.
    /// </summary>
    /// <param name="signal"> Signal to get value from. </param>
    /// <param name="val"> Boolean to get. </param>
    void GetSignalValue(IStorageSignal signal, out Boolean val);

    /// <summary>
    /// Closes the record.
    /// </summary>
    void CloseRecord();

    /// <summary>
    /// Closes a block from reading.
    /// </summary>
    void CloseBlock();

    /// <summary>
    /// Gets a time.
    /// </summary>
    /// <param name="time"> Time. </param>
    /// <param name="timeFixed"> TimeFixed. </param>
    void GetTime(out long time, out bool timeFixed);

    /// <summary>
    /// Seeks a particular time in the given direction. 
    /// </summary>  
    /// <param name = "time">Time.</param> 
    /// <param name="seekForward">True: seek forward. False: seek backward.</param>
    /// <param name="readFromDisk">True: Read from the disk. False: use cache.</param>
    /// <return>Returns TRUE if no errors. If false, then POSSIBLY the end of the data stream has been reached.</return>    
    bool SeekTime(long time, bool seekForward, bool readFromDisk);

    /// <summary>
    /// Seeks a particular time in the given direction. 
    /// </summary>  
    /// <param name = "time">Time.</param>     
    /// <param name="seekForward">True: seek forward. False: seek backward.</param>
    bool SeekTime(long time, bool seekForward);

    /// <summary>
    /// Rewinds the recording to the beginning.
    /// </summary>
    void Rewind();

    /// <summary>
    /// Advances to next record from reading.
    /// </summary>
    /// <returns>Returns TRUE if no errors. If false, then POSSIBLY the end of the data stream has been reached.</returns>
    bool NextRecord();

    /// <summary>
    /// Gets the changed data descriptors.
    /// </summary>
    IDataDescriptorCollection GetChangedDataDescriptors();

    /// <summary>
    /// Gets a byte value.
    /// </summary>
    /// <param name="signal"> Signal to get value from. </param>
    /// <param name="val"> Byte to get. </param>
    void GetSignalValue(IStorageSignal signal, out Byte val);

    /// <summary>
    /// Gets a byte array value.
    /// </summary>
    /// <param name="signal"> Signal to get value from. </param>
    /// <param name="val"> Byte array to fill. </param>
    void GetSignalValue(IStorageSignal signal, ref Byte[] val);

    /// <summary>
    /// Gets a Int16 value.
    /// </summary>
    /// <param name="signal"> Signal to get value from. </param>
    /// <param name="val"> Int16 to get. </param>
    void GetSignalValue(IStorageSignal signal, out Int16 val);

    /// <summary>
    /// Gets a Int16 array value.
    /// </summary>
    /// <param name="signal"> Signal to get value from. </param>
    /// <param name="val"> Int16 array to fill. </param>
    void GetSignalValue(IStorageSignal signal, ref Int16[] val);

    /// <summary>
    /// Gets a Int32 value.
    /// </summary>
    /// <param name="signal"> Signal to get value from. </param>
    /// <param name="val"> Int32 to get. </param>
    void GetSignalValue(IStorageSignal signal, out Int32 val);

    /// <summary>
    /// Gets a Int32 array value.
    /// </summary>
    /// <param name="signal"> Signal to get value from. </param>
    /// <param name="val"> Int32 array to fill. </param>
    void GetSignalValue(IStorageSignal signal, ref Int32[] val);
    #endregion

    #region Public properties 

    /// <summary>
    /// Gets or sets the block size.
    /// </summary>
    int BlockSize { get;set;}
    
    /// <summary>
    /// Get/sets period time.
    /// </summary>
    long PeriodTime { get; set; }
   
   
    /// <summary>
    /// Get/sets start time.
    /// </summary>
    DateTime StartTime { get; set; }
    
    /// <summary>
    /// Get/sets time zone.
    /// </summary>
    BKTimeZone TimeZone { get; set; }

    /// <summary>
    /// Get/sets Use Daylight Saving.
    /// </summary>
    /// <value>Value whether to use daylight saving or not when converting between utc and local time. Default is False.</value>
    bool UseDaylightSaving { get; set; }

    /// <summary>
    /// Gets the signal group collection.
    /// </summary>
    IStorageSignalGroupCollection SignalGroups { get;}

    /// <summary>
    /// Gets the IsCreated property.
    /// </summary>
    bool IsCreated { get;}

    /// <summary>
    /// Gets or sets AutoFlush.
    /// true: sets the signal group to automatically flushes all data, false: sets the signal group not to. ¶
    /// </summary>
    bool AutoFlush { get; set;}
    #endregion
  }
}
