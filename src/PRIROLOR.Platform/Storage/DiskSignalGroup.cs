/*
 * A group of signals that share one data type, one dimensions array and one time axis, streamed
 * through the owning open recording's dataFileStream. It can be built empty by name, copied from
 * another group (its signals and description are duplicated), or read from an existing recording,
 * which needs a group-structure descriptor followed by a data-type descriptor. Read and Write move
 * records for every signal in collection order. Scalar groups store each signal's values
 * contiguously, and dimensioned groups walk a tree of pointers per record down to rows of values.
 * The configuration setters and CreateSignal throw while isLocked is set.
 */
using System;
using System.IO;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;
using DotNETExtensions = PRIROLOR.Platform.Utility.DotNETExtensions;

namespace PRIROLOR.Platform.Storage
{
	[Capability("Modify", false)]
	[Capability("Seek", false)]
	public class DiskSignalGroup: IStorageSignalGroup
	{
		~DiskSignalGroup()
		{
			Dispose(false);
		}

		// simplified disposable interface
		protected bool disposed=false;
		// state info
		bool isOpen = false;
		bool isLocked = false;
		/// <summary>
		/// Supplies the data stream, the access mode and the node path used by DataFilePath.
		/// </summary>
		private DiskOpenRecording openRecording = null;
		// data section
		DiskTimeAxis timeAxis = null;
		SignalCollection signals = null;
		DataType dataType = DataType.Undefined;
		/// <summary>
		/// Null until set. The setter turns null into an empty array, which selects the scalar
		/// layout in Read and Write.
		/// </summary>
		int[] dimensions = null;
		string name = null;
		// read/write info
		bool readEof = false;
		/// <summary>
		/// Zero means no limit, so Eof never reports true for a write-only recording.
		/// </summary>
		int maxNumberOfRecords = 0;
		int numberOfRecords = 0;

		public DiskSignalGroup(DiskOpenRecording openRecording, string name)
		{
			if (openRecording == null)
			{
				throw new NullReferenceException("DiskSignalGroup must reference an open recording");
			}
			if (name == null)
			{
				throw new NullReferenceException("DiskSignalGroup must have a name");
			}
			this.openRecording = openRecording;
			this.name = name;
			// A new group starts with an undefined type and null dimensions, so IsConfigured stays
			// false until both are set.
			this.timeAxis = new DiskTimeAxis(this);
			this.signals = new SignalCollection();
			this.dataType = DataType.Undefined;
			this.dimensions = null;
		}

		public DiskSignalGroup(DiskOpenRecording openRecording, ISignalGroup signalGroup)
		{
			if (openRecording == null)
			{
				throw new NullReferenceException("DiskSignalGroup must reference an open recording");
			}
			if (signalGroup.Name == null)
			{
				throw new NullReferenceException("DiskSignalGroup must have a name");
			}
			this.openRecording = openRecording;
			this.timeAxis = new DiskTimeAxis(this, signalGroup.TimeAxis);
			this.signals = new SignalCollection();
			// Duplicate all signals
			foreach (ISignal signalModel in signalGroup.Signals)
			{
				DiskSignal newSignal = new DiskSignal(this, signalModel);
				this.signals.Add(newSignal);
			}
			// Duplicate description
			this.dataType = signalGroup.DataType;
			// The array is cloned so that later changes to the source group's dimensions do not
			// alter this group's layout.
			this.dimensions = (int[])signalGroup.Dimensions.Clone();
			this.name = signalGroup.Name;
		}

		// Create a DiskSignalGroup from an existing disk recording
		public DiskSignalGroup(DiskOpenRecording openRecording, DescriptorReadWrite descriptorReadWrite, long periodTime, DateTime startTime)
		{
			disposed = false;
			isOpen = false;
			isLocked = false;
			this.openRecording = null;
			this.timeAxis = null;
			this.signals = null;
			this.dataType = DataType.Undefined;
			this.dimensions = null;
			this.name = null;
			readEof = false;
			maxNumberOfRecords = 0;
			numberOfRecords = 0;

			this.openRecording = openRecording;
			this.timeAxis = new DiskTimeAxis(this, periodTime, startTime);
			this.signals = new SignalCollection();
			// Read the group structure and create signals accordingly
			long startPos = 0, endPos = 0;
			IDataDescriptor descriptor = null; 
			// The descriptors must come in a fixed order, group structure first and data type
			// second. Anything else raises ArgumentException naming the descriptor that was found.
			descriptorReadWrite.ReadDescriptor(out descriptor, out startPos, out endPos);
			if (descriptor.Type != GroupStructureDescriptor.DescriptorType)
			{
				throw new ArgumentException("GroupStructure descriptor expected, found: " + descriptor.Name);
			}
			GroupStructureDescriptor groupStructure = (GroupStructureDescriptor)descriptor;
			int numberOfSignals = groupStructure.NumberOfSignals;
			this.name = groupStructure.GroupName;
			for (int i = 0; i < numberOfSignals; i++)
			{
				// Signals are created in descriptor order, and that order later decides their data
				// layout and offsets.
				DiskSignal newSignal = new DiskSignal(this, groupStructure.GetSignalName(i));
				this.signals.Add(newSignal);
			}
			int signalEntrySize = groupStructure.SignalEntrySize;
			descriptorReadWrite.ReadDescriptor(out descriptor, out startPos, out endPos);
			if (descriptor.Type != DataTypeDescriptor.DescriptorType)
			{
				throw new ArgumentException("DataType descriptor expected, found: " + descriptor.Name);
			}
			DataTypeDescriptor dataTypeDescriptor = (DataTypeDescriptor)descriptor;
			this.dataType = dataTypeDescriptor.DataType;
			this.dimensions = dataTypeDescriptor.Dimensions;
		}

		internal void InitializeOffsets(int blockSize, ref int theOffset)
		{
			// Offsets are handed out in signal order through the shared theOffset. For example,
			// two signals with dataSize 8 and blockSize 10 starting at 0 get offsets 0 and 80, and
			// theOffset ends at 160.
			for (int b = signals.Count, i = 0; i < b; i++)
			{
				((DiskSignal)signals[i]).InitializeOffsets(blockSize, ref theOffset);
			}
		}

		private string DataFilePath
		{
			get
			{
				// The device path and the node path are joined without a separator. The group name
				// becomes the file name with colons replaced by underscores, so "a:b" becomes
				// "a_b.dat".
				return Path.Combine(((DiskDevice) openRecording.Node.Device).DevicePath + openRecording.Node.FullPath, name.Replace(":", "_") + ".dat");
			}
		}

		#region Open/Close/Create

		/// <summary>
		/// Does nothing here, because the stream is taken from openRecording.dataFileStream on each
		/// read or write.
		/// </summary>
		public void Open()
		{
		}

		public void Create()
		{
		}

		public void Close()
		{
		}

		#endregion


		#region IDisposable Members

		public void Dispose()
		{
			GC.SuppressFinalize(this);
			Dispose(true);
		}
		

		/// <summary>
		/// Close runs only on an explicit Dispose. The finalizer path only sets the flag.
		/// </summary>
		protected void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					Close();
				}
				disposed = true;
			}
		}

    #endregion


    #region ISignalGroup Members

		public bool Eof
    {
      get
			{
				// Readable recordings report the short-read flag, and write-only recordings report
				// whether the record limit has been reached.
				if (openRecording.Access == FileAccess.Read || openRecording.Access == FileAccess.ReadWrite)
				{
					return this.readEof;
				}
				else
				{
					return (maxNumberOfRecords > 0 && numberOfRecords >= maxNumberOfRecords);
				}
			}
    }

    public int MaxNumberOfRecords
    {
      get { return maxNumberOfRecords; }
			set { maxNumberOfRecords = value; }
    }

    /// <summary>
    /// ptrs holds one pointer per signal. In the scalar case each pointer addresses count
    /// contiguous values, and otherwise each addresses count record pointers. Returns count on
    /// success and 0 as soon as any read comes up short.
    /// </summary>
    public unsafe int Read(IntPtr[] ptrs, int count)
    {
      FileStream stream = openRecording.dataFileStream;
      if (stream == null)
      {
	throw new InvalidOperationException("Cannot read from signal group that isnt opened for reading");
      }
      int noOfSignals = Signals.Count;
      if (dimensions.Length > 0)
			{
				for (int i = 0; i < noOfSignals; i++)
				{
					// The pointer is only read as an array of pointers, one per record, whatever
					// the data type.
					float**	p = (float**)(void*)ptrs[i];
					for (int j = 0; j < count; j ++)
					{
						if (Read((IntPtr)p[j], Dimensions, 0) == 0)
						{
							return 0;
						}
					}
				}
				return count;
			}
			else
			{
				// Example: count 100 with a 4-byte type gives 400 bytes per signal, stored as
				// signal 0's block, then signal 1's block, and so on.
				int bytes = count*DataFormatUtil.SizeOfDataType(dataType);
				byte[] buffer = new byte[bytes];
				for (int i = 0; i < noOfSignals; i++)
				{
					int noRead = stream.Read(buffer, 0, bytes);
					// Data already copied for earlier signals is left in place, and the stream is
					// not rewound.
					if (noRead < bytes) {  readEof = true;  return 0; }
					System.Runtime.InteropServices.Marshal.Copy(buffer, 0, ptrs[i], bytes);
				}
				return count;
			}
		}

		/// <summary>
		/// Recursive helper. At the last dimension it reads one row of dimensions[last] values
		/// straight into ptr. Otherwise ptr is an array of dimensions[dimIdx] pointers, each
		/// followed one level deeper. Example: {2,3} with 4-byte values reads two rows of 12 bytes,
		/// 24 bytes per record. Returns 1 on success and 0 on a short read.
		/// </summary>
		private unsafe int Read(IntPtr ptr, int[] dimensions, int dimIdx)
		{
			FileStream stream = openRecording.dataFileStream;
			if (stream == null)
			{
				throw new InvalidOperationException("Cannot read from signal group that isnt opened for reading");
			}
			int count = dimensions[dimIdx];
			if (dimIdx == Dimensions.Length - 1)
			{
				int bytes = count*DataFormatUtil.SizeOfDataType(dataType);
				byte[] buffer = new byte[bytes];
				int noRead = stream.Read(buffer, 0, bytes);
				if (noRead < bytes) {  readEof = true;  return 0; }
				System.Runtime.InteropServices.Marshal.Copy(buffer, 0, ptr, bytes);
				return 1;
			}
			else
			{
				float**	p = (float**)(void*)ptr;
				for (int j = 0; j < count; j ++)
				{
					if (Read((IntPtr)p[j], dimensions, dimIdx + 1) == 0)
					{
						return 0;
					}
				}
				return 1;
			}
		}
		
 
    public unsafe void Write(IntPtr[] ptrs, int count)
    {
      FileStream stream = openRecording.dataFileStream;
      if (stream == null)
      {
	throw new InvalidOperationException("Cannot write to signal group that isn't opened for write");
      }
      int noOfSignals = Signals.Count;
      // Counted once per call rather than once per signal, so Eof compares records and not signal
      // rows.
      numberOfRecords += count;	// Update this to correctly reflect the number of records that have been written
      if (dimensions.Length > 0)
			{
				for (int i = 0; i < noOfSignals; i++)
				{
					float**	p = (float**)(void*)ptrs[i];
					for (int j = 0; j < count; j ++)
					{
						Write((IntPtr)p[j], Dimensions, 0);
					}
				}
			}
			else
			{
				// Mirrors the scalar layout that Read expects, with each signal's count values
				// written back to back.
				int bytes = count*DataFormatUtil.SizeOfDataType(dataType);
				byte[] buffer = new byte[bytes];
				for (int i = 0; i < noOfSignals; i++)
				{
					System.Runtime.InteropServices.Marshal.Copy(ptrs[i], buffer, 0, bytes);
					stream.Write(buffer, 0, bytes);
				}
			}
		}

		/// <summary>
		/// Walks the same pointer tree as the recursive Read, writing one row at the innermost
		/// dimension. It has no short-write check.
		/// </summary>
		private unsafe void Write(IntPtr ptr, int[] dimensions, int dimIdx)
		{
			FileStream stream = openRecording.dataFileStream;
			if (stream == null)
			{
				throw new InvalidOperationException("Cannot write to signal group that isn't opened for write");
			}
			int count = dimensions[dimIdx];
			if (dimIdx == Dimensions.Length - 1)
			{
				int bytes = count*DataFormatUtil.SizeOfDataType(dataType);
				byte[] buffer = new byte[bytes];
				System.Runtime.InteropServices.Marshal.Copy(ptr, buffer, 0, bytes);
				stream.Write(buffer, 0, bytes);
			}
			else
			{
				float**	p = (float**)(void*)ptr;
				for (int j = 0; j < count; j ++)
				{
					Write((IntPtr)p[j], dimensions, dimIdx + 1);
				}
			}
		}
		
		#endregion

    #region IStorageSignalGroup Members

    public void Delete()
    {
			// An open group is rejected, and a closed one still ends in NotImplementedException.
			if (this.isOpen)
			{
				throw new InvalidOperationException("Cannot delete an opened signal group");
			}
			throw new NotImplementedException("DiskSignalGroup Delete: Not implemented yet");
    }

		public IStorageOpenRecording OpenRecording
		{
			get { return openRecording; }
		}

    #endregion

    #region ISignalGroup Members

    public IStorageSignal CreateSignal(string name)
    {
      if (isLocked)
			{
				throw new InvalidOperationException("Cannot create a signal in an already open signal group");
			}
      // Duplicate names are found by the linear, exact-match search in GetSignal.
      if (GetSignal(name) != null)
			{
				throw new ArgumentOutOfRangeException("Cannot create a signal with duplicate name: " + name);
			}
			DiskSignal newSignal = new DiskSignal(this, name);
			signals.Add(newSignal);
			return newSignal;
    }

    public IStorageSignal GetSignal(string name)
    {
      foreach (ISignal signal in signals)
      {
	if (signal.Name == name)
	{
	  return (IStorageSignal) signal;
	}
      }
      // Returns null when no signal has that name.
      return (IStorageSignal)null;
    }

    public ISignalCollection Signals
    {
      get { return signals; }
    }

    public DataType DataType
    {
      get { return dataType; }
			set
			{
				if (isLocked)
				{
					throw new InvalidOperationException("Cannot set data type in an already open signal group");
				}
				dataType = value;
			}
    }

    public int[] Dimensions
    {
      get { return dimensions; }
			set
			{
				if (isLocked)
				{
					throw new InvalidOperationException("Cannot set dimensions in an already open signal group");
				}
				if (value == null)
				{
					dimensions = new int[0];
				}
				else
				{
					// Cloned so that changes the caller makes to its array cannot alter the
					// layout.
					dimensions = (int[])value.Clone();
				}
			}
    }

    public string Name
    {
      get { return name; }
      set
			{
				if (isLocked)
				{
					throw new InvalidOperationException("Cannot set name in an already open signal group");
				}
				name = value;
			}
    }

    public ITimeAxis TimeAxis
    {
      get { return this.timeAxis; }
			// The cast throws InvalidCastException for any other time axis type, while null is
			// accepted as is.
			set { this.timeAxis = (DiskTimeAxis)value; }
    }

    #endregion

	#region IStorageSignalGroup Members

		public bool IsConfigured
		{
			get
			{
				// Each signal is cast to DiskSignal, so a signal of another type would throw here.
				foreach (DiskSignal signal in signals)
				{
					if (!signal.IsConfigured)
					{
						return false;
					}
				}
				// Empty dimensions count as configured, and only null fails the check.
				if (!timeAxis.IsConfigured || dataType == DataType.Undefined || dimensions == null)
				{
					return false;
				}
				return true;
			}
		}

		#endregion
#region ICapability Members

		public bool IsCapableOf(string capability)
		{
			// Answered from DiskDevice's capabilities rather than from this class's own
			// attributes.
			return Utility.Capability.IsCapableOf(typeof(DiskDevice), capability);
		}

		#endregion
	}

}
