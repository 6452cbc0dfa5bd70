/*
 * Keeps a named set of signals that share one data type, one dimension list and one time axis
 * inside a disk recording, and moves their sample data between caller memory and the recording's
 * data stream. A group is built in one of three ways: empty from a name, copied from another
 * signal group, or rebuilt from a GroupStructure descriptor followed by a DataType descriptor.
 * Read and Write go through the open recording's shared dataFileStream one signal after another,
 * using a flat copy for scalar samples and a recursive pointer walk when Dimensions is non-empty.
 * Setters refuse changes while isLocked is set, and IsConfigured reports whether the signals, time
 * axis, type and dimensions are all set.
 */
using System;
using System.IO;
using PRIROLOR.Platform.Data;
using DescriptorReadWrite = PRIROLOR.Platform.Storage.DescriptorReadWrite;

namespace PRIROLOR.BasicEnv.Storage
{
  using PRIROLOR.Platform.Utility.DotNETExtensions.System.IO;

  using PRIROLOR.Platform.Utility;
  using System.Runtime.InteropServices;

  /// <summary>
  /// Disk signal group.
  /// </summary>
  [Capability("Modify", false)]
  [Capability("Seek", false)]
  public class DiskSignalGroup: IStorageSignalGroup
  {
    /// *********************************************************************************
    /// <summary>
    /// Destructor.
    /// </summary>
    /// *********************************************************************************
    ~DiskSignalGroup()
    {
      // Runs with false from the finalizer, so Close is skipped and only the disposed flag is set.
      Dispose(false);
    }

    #region private Methods

    /// **********************************************************************************
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="openRecording"> </param>
    /// <param name="name"> </param>
    /// **********************************************************************************
    public DiskSignalGroup( DiskOpenRecording openRecording, string name)
    {
      if (openRecording == null)
      {
        throw new System.NullReferenceException("DiskSignalGroup must reference an open recording");
      }
      if (name == null)
      {
        throw new System.NullReferenceException("DiskSignalGroup must have a name");
      }
      this.openRecording = openRecording;
      this.name = name;
      // The new time axis starts with period -1 and start DateTime.MinValue, so IsConfigured stays
      // false until both are set.
      timeAxis = new DiskTimeAxis(this);
      signals = new SignalCollection();
      // Undefined type and null dimensions also keep IsConfigured false until the caller sets
      // DataType and Dimensions.
      dataType = PRIROLOR.Platform.Data.DataType.Undefined;
      dimensions = null;
    }

    /// **********************************************************************************
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="openRecording"> </param>
    /// <param name="signalGroup"> </param>
    /// **********************************************************************************
    public DiskSignalGroup( DiskOpenRecording openRecording, ISignalGroup signalGroup)
    {
      if (openRecording == null)
      {
        throw new System.NullReferenceException("DiskSignalGroup must reference an open recording");
      }
      if (signalGroup.Name == null)
      {
        throw new System.NullReferenceException("DiskSignalGroup must have a name");
      }
      this.openRecording = openRecording;
      // The period and start time are taken from the source group's time axis.
      timeAxis = new DiskTimeAxis(this, signalGroup.TimeAxis);
      signals = new SignalCollection();
      foreach (ISignal signal in signalGroup.Signals)
      {
        // Each source signal is wrapped in a new DiskSignal owned by this group, keeping the
        // source's order.
        DiskSignal newSignal = new DiskSignal(this, signal);
        signals.Add(newSignal);
      }
      dataType = signalGroup.DataType;
      // Cloned, so later changes to the source's array do not change this group's layout.
      dimensions = (int[])signalGroup.Dimensions.Clone();
      name = signalGroup.Name;
    }

    /// **********************************************************************************
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="openRecording"> </param>
    /// <param name="descriptorReadWrite"> </param>
    /// <param name="periodTime"> </param>
    /// <param name="startTime"> </param>
    /// **********************************************************************************
    public DiskSignalGroup( DiskOpenRecording openRecording, DescriptorReadWrite descriptorReadWrite, long periodTime, DateTime startTime)
    {
      // Reads exactly two descriptors in a fixed order, GroupStructure and then DataType; any
      // other type at either step throws ArgumentException.
      this.openRecording = openRecording;
      timeAxis = new DiskTimeAxis( this, periodTime, startTime);
      signals = new SignalCollection();

      // Descriptor retrieval, must get one (and only one)GroupStructure descriptor
      long descTime;
      long entryNumber;
      IDataDescriptor descriptor;

      descriptorReadWrite.ReadDescriptor(out descriptor, out descTime, out entryNumber);
      if (descriptor.Type != GroupStructureDescriptor.DescriptorType)
      {
        throw new System.ArgumentException("GroupStructure descriptor expected, found: " + descriptor.Name);
      }
      // Signals are created for indices 0 to NumberOfSignals - 1, each named from the descriptor,
      // so signal order matches the stored order.
      int numberOfSignals = ((GroupStructureDescriptor)descriptor).NumberOfSignals;
      name = ((GroupStructureDescriptor)descriptor).GroupName;
      for (int Xi = 0; Xi < numberOfSignals; Xi++)
      {
        DiskSignal newSignal = new DiskSignal(this, ((GroupStructureDescriptor)descriptor).GetSignalName(Xi));
        signals.Add(newSignal);
      }
      int signalEntrySize = ((GroupStructureDescriptor)descriptor).SignalEntrySize;

      // Descriptor retrieval, must get one (and only one) DataType descriptor
      descriptorReadWrite.ReadDescriptor(out descriptor, out descTime, out entryNumber);
      if (descriptor.Type != DataTypeDescriptor.DescriptorType)
      {
        throw new System.ArgumentException("DataType descriptor expected, found: " + descriptor.Name);
      }
      dataType = ((DataTypeDescriptor)descriptor).DataType;
      dimensions = ((DataTypeDescriptor)descriptor).Dimensions;
    }

    /// **********************************************************************************
    /// <summary>
    /// Initialize offsets for the signal group.
    /// </summary>
    /// <param name="blockSize"> </param>
    /// <param name="theOffset"> </param>
    /// **********************************************************************************
    internal void InitializeOffsets(int blockSize, ref int theOffset)
    {
      // The running offset is passed by reference through every signal in order, so each signal's
      // offset follows the one before it, and the caller gets back the offset after the last
      // signal to continue with the next group.
      int numberOfSignals = signals.Count;
      for (int Xi = 0; Xi < numberOfSignals; Xi++)
      {
        ((DiskSignal)signals[Xi]).InitializeOffsets(blockSize, ref theOffset);
      }
    }

    /// **********************************************************************************
    /// <summary>
    /// Gets the DataFilePath property which the returns the complete 
    /// path of the data file.
    /// </summary>
    /// **********************************************************************************
    private string DataFilePath
    {
      get
      {  // The file name is the name of the signal group, the extension is dat
        // The device path and the node's full path are joined by plain concatenation, then the
        // group name with every colon replaced by an underscore gets a .dat extension; for
        // example, a group named A:B gives A_B.dat, because colons are not allowed in Windows file
        // names.
        return Path.Combine(((DiskDevice)openRecording.Node.Device).DevicePath + openRecording.Node.FullPath, name.Replace(":", "_") + ".dat");
      }
    }

    
    #endregion // private Methods

    #region IStorageSignalGroup Members
    /// ********************************************************************************
    /// <summary>
    /// Opens the signal group.
    /// </summary>
    /// ********************************************************************************
    public void Open()
    {
    }
    /// ********************************************************************************
    /// <summary>
    /// Creates the signal group.
    /// </summary>
    /// ********************************************************************************
    public void Create()
    {
    }
    /// ********************************************************************************
    /// <summary>
    /// Closes the signal group.
    /// </summary>
    /// ********************************************************************************
    public void Close()
    {
    }

    /// ********************************************************************************
    /// <summary>
    /// Disposes the signal group.
    /// </summary>
    /// ********************************************************************************
    public void Dispose()
    {
      // Suppressing finalization first means the finalizer will not call Dispose(false) after this
      // explicit dispose.
      GC.SuppressFinalize(this);
      Dispose(true);
    }
    protected bool disposed;
    protected void Dispose(bool disposing)
    {
      // The disposed flag turns every call after the first into a no-op.
      if (!this.disposed) // only should happen once
      {
        if (disposing)
        {
          // Close is only called on explicit disposal, not from the finalizer.
          this.Close();
        }
        this.disposed = true;
      }
    }

    private bool isOpen = false;
    private bool isLocked;
    private DiskOpenRecording openRecording;
    private DiskTimeAxis timeAxis;
    private SignalCollection signals;
    private DataType dataType;
    private int[] dimensions;
    private String name;
    /// <summary>
    /// Set by Read once a read returns fewer bytes than requested, and reported by Eof in read
    /// modes.
    /// </summary>
    private bool readEof;
    /// <summary>
    /// Zero or less means no limit, so Eof never becomes true while writing.
    /// </summary>
    private int maxNumberOfRecords;
    /// <summary>
    /// Grows by count on each Write call.
    /// </summary>
    private int numberOfRecords;

    /// ********************************************************************************
    /// <summary>
    /// Gets the Eof property which returns if the end of the signal group has been reached.
    /// </summary>
    /// ********************************************************************************
    public bool Eof
    {
      get
      {
        // Read and ReadWrite report the short-read flag; only pure Write access uses the record
        // count.
        if (openRecording.Access == FileAccess.Read || 
          openRecording.Access == FileAccess.ReadWrite)
        {
          return readEof;
        }
        else
        { // When writing, the end is reached once the maximum number of records has been written
          // With MaxNumberOfRecords 100, Eof becomes true once 100 records have been counted; with
          // 0 it stays false.
          return maxNumberOfRecords > 0 && numberOfRecords >= maxNumberOfRecords; 
        }
      }
    }

    public int MaxNumberOfRecords
    {
      get
      {
        return maxNumberOfRecords;
      }
      set
      {
        maxNumberOfRecords = value;
      }
    }
    
    /// ********************************************************************************
    /// <summary>
    /// Reads from the signal group.
    /// </summary>
    /// <param name="ptrs"> Pointers</param>
    /// <param name="count"> Count </param>
    /// ********************************************************************************
    public int Read(IntPtr[] ptrs, int count)
    {
      // The stream belongs to the open recording and is shared by all of its groups; null means
      // the recording has no data stream open.
      FileStreamWin32 stream = openRecording.dataFileStream;
      if (stream == null)
      {
        throw new System.InvalidOperationException("Cannot read from signal group that isnt opened for reading");

      }
      int numberOfSignals = this.Signals.Count;
      unsafe
      {
        // Array-valued samples: each ptrs entry is treated as a table of count pointers, one per
        // sample, and each pointer is handed to the recursive reader.
        if (dimensions.Length > 0)
        {
          for (int Xi = 0; Xi < numberOfSignals; Xi++)
          {
            float** signalPointer = (float**)ptrs[Xi];
            for (int Xj = 0; Xj < count; Xj++)
            {
              if (Read( new IntPtr(signalPointer[Xj]), dimensions, 0) == 0)
              {
                // A short read stops at once; signals and samples before this point are already
                // filled and the stream has already moved forward.
                return 0;
              }
            }
          }
          return count;
        }
        else
        {
          // Scalar samples are stored per signal as one block: with 2 signals, count 3 and a
          // 4-byte type, 12 bytes are read for signal 0 and then 12 bytes for signal 1.
          int dataCount = count * DataFormatUtil.SizeOfDataType(dataType);
          // One buffer is reused for every signal because each block has the same size.
          Byte[] dataArray = new Byte[dataCount];
          for (int Xi = 0; Xi < numberOfSignals; Xi++)
          {
            int byteCount = stream.Read(dataArray, 0, dataCount);
            if (byteCount < dataCount)
            {  // Not enough bytes to read, either error or end of file!
              // A short read sets readEof and returns 0 even if some bytes were read, so the
              // caller sees no partial result.
              readEof = true;
              return 0;
            }
            Marshal.Copy(dataArray, 0, ptrs[Xi], dataCount);
          }
          return count;
        }
      }
    }
    /// <summary>
    /// Works through the dimension list from dimIdx: at the last dimension it reads dim contiguous
    /// elements into ptr, and at earlier ones ptr is a table of dim pointers and each is visited
    /// one level deeper. For dimensions [2,3] with a 4-byte type, two 12-byte reads fill the two
    /// inner arrays. Returns 1 on success and 0 on a short read.
    /// </summary>
    unsafe private int Read( IntPtr ptr, int[] dimensions, int dimIdx)
    {
      FileStreamWin32 stream = openRecording.dataFileStream;
      if (stream == null)
      {
        throw new System.InvalidOperationException("Cannot read from signal group that isnt opened for reading");
      }
      int dim = dimensions[dimIdx];
      // Compares against the group's Dimensions property, which is the same array the public Read
      // passes in.
      if (dimIdx == Dimensions.Length - 1)
      {
        int dataCount = dim * DataFormatUtil.SizeOfDataType(dataType);
        Byte[] dataArray = new Byte[dataCount];
        int byteCount = stream.Read(dataArray, 0, dataCount);
        if (byteCount < dataCount)
        {  // Not enough bytes to read, either error or end of file!
          readEof = true;
          return 0;
        }
        Marshal.Copy(dataArray, 0, ptr, dataCount);
        return 1;
      }
      else
      {
        // Only pointer size matters at inner levels, so the float** cast works for any element
        // type.
        float** p = (float**)ptr;
        for (int Xi = 0; Xi < dim; Xi++)
        {
          if (Read( new IntPtr(p[Xi]), dimensions, dimIdx + 1) == 0)
          {
            return 0;
          }
        }
        return 1;
      }
    }
    
    /// ********************************************************************************
    /// <summary>
    /// Writes to the signal group.
    /// </summary>
    /// <param name="ptrs"> Pointers. </param>
    /// <param name="count"> Count. </param>
    /// ********************************************************************************
    public void Write(IntPtr[] ptrs, int count)
    {
      FileStreamWin32 stream = openRecording.dataFileStream;
      if (stream == null)
      {
        throw new System.InvalidOperationException("Cannot write to signal group that isn't opened for write");
      }
      int numberOfSignals = this.Signals.Count;
      // The count is added before any data is written; Eof in write mode compares this total with
      // MaxNumberOfRecords.
      numberOfRecords += count;
      unsafe
      {
        if (dimensions.Length > 0)
        {
          for (int Xi = 0; Xi < numberOfSignals; Xi++)
          {
            float** signalPointer = (float**)ptrs[Xi];
            for (int Xj = 0; Xj < count; Xj++)
            {
              Write(new IntPtr(signalPointer[Xj]), dimensions, 0);
            }
          }
        }
        else
        {
          // Writes signal after signal in the same block layout Read expects, so data written with
          // the same type, dimensions and count reads back in the same order.
          int dataCount = count * DataFormatUtil.SizeOfDataType(dataType);
          Byte[] dataArray = new Byte[dataCount];
          for (int Xi = 0; Xi < numberOfSignals; Xi++)
          {
            Marshal.Copy(ptrs[Xi], dataArray, 0, dataCount);
            stream.Write(dataArray, 0, dataCount);
          }
        }
      }
    }
    /// <summary>
    /// Mirror of the recursive reader: it copies dim elements at the last dimension and otherwise
    /// follows dim nested pointers one level deeper.
    /// </summary>
    unsafe private void Write(IntPtr ptr, int[] dimensions, int dimIdx)
    {
      FileStreamWin32 stream = openRecording.dataFileStream;
      if (stream == null)
      {
        throw new System.InvalidOperationException("Cannot write to signal group that isn't opened for write");
      }
      int dim = dimensions[dimIdx];
      if (dimIdx == Dimensions.Length - 1)
      {
        int dataCount = dim * DataFormatUtil.SizeOfDataType(dataType);
        Byte[] dataArray = new Byte[dataCount];
        Marshal.Copy(ptr, dataArray, 0, dataCount);
        stream.Write(dataArray, 0, dataCount);
      }
      else
      {
        float** p = (float**)ptr;
        for (int Xi = 0; Xi < dim; Xi++)
        {
          Write( new IntPtr(p[Xi]), dimensions, dimIdx + 1);
        }
      }
    }
    /// ********************************************************************************
    /// <summary>
    /// Deletes the signal group.
    /// </summary>
    /// ********************************************************************************
    public void Delete()
    {
      if (isOpen)
      {
        throw new System.InvalidOperationException("Cannot delete an opened signal group");
      }
      throw new System.NotImplementedException("DiskSignalGroup Delete: Not implemented yet");
    }

    /// ********************************************************************************
    /// <summary>
    /// Gets the OpenRecording property.
    /// </summary>
    /// ********************************************************************************
    public IStorageOpenRecording OpenRecording
    {
      get
      {
        return openRecording;
      }
    }

    /// ********************************************************************************
    /// <summary>
    /// Creates a signal.
    /// </summary>
    /// <param name="name"> Name of the signal. </param>
    /// ********************************************************************************
    public IStorageSignal CreateSignal(string name)
    {
      // Signals can only be added while the group is unlocked, and names must be unique within the
      // group.
      if (isLocked)
      {
        throw new System.InvalidOperationException("Cannot create a signal in an already open signal group");
      }
      if (GetSignal(name) != null)
      {
        throw new System.ArgumentOutOfRangeException("Cannot create a signal with duplicate name: " + name);
      }
      DiskSignal newSignal = new DiskSignal(this, name);
      signals.Add(newSignal);
      return newSignal;
    }

    /// ********************************************************************************
    /// <summary>
    /// Gets the signal with the specified name.
    /// </summary>
    /// <param name="name"> Name of the signal. </param>
    /// ********************************************************************************
    public IStorageSignal GetSignal(string name)
    {
      // Linear scan using exact string equality; returns the first match, or null when no signal
      // has that name.
      foreach (ISignal signal in signals)
      {
        if (signal.Name == name)
        {
          return (IStorageSignal)signal;
        }
      }
      return null;
    }

    /// ********************************************************************************
    /// <summary>
    /// Gets the Signals property.
    /// </summary>
    /// ********************************************************************************
    public ISignalCollection Signals
    {
      get
      {
        return signals;
      }
    }

    /// ********************************************************************************
    /// <summary>
    /// Sets the DataType property.
    /// </summary>
    /// ********************************************************************************
    public DataType DataType
    {
      get
      {
        return dataType;
      }
      set
      {
        if (isLocked)
        {
          throw new System.InvalidOperationException("Cannot set data type in an already open signal group");
        }
        dataType = value;
      }
    }

    /// ********************************************************************************
    /// <summary>
    /// Sets the Dimensions property.
    /// </summary>
    /// ********************************************************************************
    public int[] Dimensions
    {
      get
      {
        return dimensions;
      }
      set
      {
        if (isLocked)
        {
          throw new System.InvalidOperationException("Cannot set dimensions in an already open signal group");
        }
        // A null value becomes an empty array, so Read and Write take the scalar path instead of
        // the recursive one.
        if (value == null)
        {
          dimensions = new int[0];
        }
        else
        {
          // Cloned, so the caller cannot change the group's layout through its own array
          // afterwards.
          dimensions = (int[])value.Clone();
        }
      }
    }

    /// ********************************************************************************
    /// <summary>
    /// Sets the Name property.
    /// </summary>
    /// ********************************************************************************
    public String Name
    {
      get
      {
        return name;
      }
      set
      {
        if (isLocked)
        {
          throw new System.InvalidOperationException("Cannot set name in an already open signal group");
        }
        name = value;
      }
    }


    /// ********************************************************************************
    /// <summary>
    /// Sets the TimeAxis property.
    /// </summary>
    /// ********************************************************************************
    public ITimeAxis TimeAxis
    {
      get
      {
        return timeAxis;
      }
      set
      {
        // Any time axis that is not a DiskTimeAxis makes this cast throw InvalidCastException.
        timeAxis = (DiskTimeAxis)value;
      }
    }

    /// ********************************************************************************
    /// <summary>
    /// Gets the IsConfigured property.
    /// </summary>
    /// ********************************************************************************
    public bool IsConfigured
    {
      get
      {
        // Every signal must report configured; a group with no signals passes this loop.
        foreach (DiskSignal signal in signals)
        {
          if (!signal.IsConfigured)
          {
            return false;
          }
        }
        if (!timeAxis.IsConfigured ||
          dataType == DataType.Undefined ||
          dimensions == null)
        {
          // An empty dimension array counts as configured; only null fails, and null is only
          // present when the name-only constructor is used and Dimensions has not been set yet.
          return false;
        }
        return true;
      }
    }

    /// ***************************************************************************
    /// <summary>
    /// Determines if a particular capability exists.
    /// </summary>
    /// <param name="capability"> Capability to check </param>
    /// ***************************************************************************
    public bool IsCapableOf(string capability)
    {
      // Capabilities are looked up on the DiskDevice type, not on this class's own Capability
      // attributes.
      return Capability.IsCapableOf(typeof(DiskDevice), capability);
    }
    #endregion
  }
}
