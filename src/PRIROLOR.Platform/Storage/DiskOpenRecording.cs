using System;
using System.Runtime.CompilerServices;
using System.IO;

using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Storage;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;
using PRIROLOR.Platform.Utility.Win32;
using File = PRIROLOR.Platform.Utility.DotNETExtensions.System.IO.File;

namespace PRIROLOR.Platform.Storage
{
	/// <summary>
	/// Only disk-backed recordings can be opened, because the constructor casts the recording to
	/// DiskDirectoryNode and later code casts Node.Device to DiskDevice.
	/// </summary>
	public class DiskOpenRecording : DiskOpenDirectoryNode, IStorageOpenRecording
	{
		/// <summary>
		/// Written into the recording structure descriptor by WriteStructureDescriptors and
		/// compared for exact equality on open, so a file with any other version makes
		/// ReadStructureDescriptors throw.
		/// </summary>
		private const int RecordingVersion = 1;

		/// <summary>
		/// CreateNew leaves isCreated false so signal groups can still be added before CreateEnd;
		/// Open reads the files at once; any other FileMode throws ArgumentOutOfRangeException.
		/// </summary>
		public DiskOpenRecording(IStorageRecording recording, FileAccess access, FileMode fileMode)
			:	base((DiskDirectoryNode)recording, access)
		{
			// Starts empty; on open ReadStructureDescriptors fills it, and on create the Add
			// methods fill it until CreateEnd.
			signalGroups = new SignalGroupCollection();
			isCreated = false;
			useDataChecksum = false;
			// LoadData clears and refills this collection, so it has to exist before the first
			// Rewind or SeekTime.
			readInfo.currentDataDescriptors = new DataDescriptorCollection();
			// A placeholder time axis with period 0 and start DateTime.MinValue, so the
			// PeriodTime, StartTime, TimeZone and UseDaylightSaving setters work before CreateEnd;
			// on open it is replaced by the descriptor read from the file.
			timeAxisDescriptor = new TimeAxisDescriptor(DataDescriptorCategory.Recording,
				0, 0, DateTime.MinValue, -1, false, 0);
			switch (fileMode)
			{
				case FileMode.CreateNew:
					// Should be created with CreateStart() and CreateEnd()
					break;
				case FileMode.Open:
					InternalOpen(access);
					break;
				default :
					throw new ArgumentOutOfRangeException("fileMode", fileMode,
						"DiskOpenRording constructor. FileMode must be create or open");
			}
		}

		/// <summary>
		/// Opens an existing recording: parses the structure, computes the record size, lays out
		/// signal offsets, opens the data file and resets both cursors so that Rewind or sequential
		/// reading can start from entry 0.
		/// </summary>
		private void InternalOpen(FileAccess access)
		{
			lock(this)
			{
				// Any access other than Read is rejected before either file is touched.
				if (access != FileAccess.Read)
				{
					throw new ArgumentOutOfRangeException("access", access,
						"OpenRecording.InternalOpen: Currently only read access is possible");
				}
				string str;

				// The device path and the node's full path are joined by plain concatenation, and
				// only the file name goes through Path.Combine.
				str = Path.Combine(((DiskDevice)Node.Device).DevicePath + Node.FullPath, "Recording.recdesc");
				descriptorReadWrite = new DescriptorReadWrite(str, FileMode.Open, access);
				if (descriptorReadWrite == null)
				{
					throw new IOException("DiskRecording.Open: Could not open '" + str + "'");
				}

				// This has to run before the size loop below, because it sets blockSize and
				// creates the signal groups that the loop measures.
				ReadStructureDescriptors();

				// recordSize is the byte count of one entry across all groups: the sum of type
				// size * signal count * product of dimensions. For example, a group of 3 signals
				// with dimensions {4} and a type size of 2 adds 2 * 3 * 4 = 24 bytes; a rank-0
				// group has an empty Dimensions array, so its product stays 1.
				int groupCount = signalGroups.Count;
				int entryNumber = 0;
				recordSize = 0;
				for (int group = 0; group < groupCount; group++)
				{
					DiskSignalGroup signalGroup = (DiskSignalGroup)signalGroups[group];
					int dimensionsCount = 1;
					int rank = signalGroup.Dimensions.Length;
					for (int n = 0; n < rank; n++)
					{
						dimensionsCount *= signalGroup.Dimensions[n];
					}
					recordSize += DataFormatUtil.SizeOfDataType(signalGroup.DataType) *
						signalGroup.Signals.Count * dimensionsCount;
					// entryNumber is passed by ref and shared across groups, so each group's
					// offsets continue from where the previous group left the counter.
					signalGroup.InitializeOffsets(blockSize, ref entryNumber);
				}
				dataFilePath = Path.Combine(((DiskDevice)Node.Device).DevicePath + Node.FullPath, "Recording.recdata");
				dataFileMode = FileMode.Open;
				this.dataFileAccess = access;
				// The share mode mirrors the access mode, so a read-only open still lets other
				// readers open the data file.
				switch (dataFileAccess)
				{
					case FileAccess.Read:
						dataFileShare = FileShare.Read;
						break;
					case FileAccess.ReadWrite :
						dataFileShare = FileShare.ReadWrite;
						break;
					case FileAccess.Write :
						dataFileShare = FileShare.Write;
						break;
				}
				dataFileStream = new FileStream(dataFilePath, dataFileMode, dataFileAccess, dataFileShare, 4096);
				if (dataFileStream == null)
				{
					throw new IOException("DiskRecording.Open: Could not open '" + dataFilePath + "'");
				}
				// Initialize for opened recording
				writeInfo.currentBlockNumber = -1;
				writeInfo.blockEntryNumber = -1;
				writeInfo.fixedEntryNumber = 0;
				writeInfo.fixedTime = 0;
				// MinValue lets the first WriteDescriptor pass the ordering check whatever its
				// time and entry number.
				writeInfo.lastDescriptorTime = Int64.MinValue;
				writeInfo.lastDescriptorEntryNumber = Int64.MinValue;
				writeInfo.newBlock = false;
				readInfo.unreadDescriptor = null;
				readInfo.currentEntryNumber = 0;
				readInfo.fixedEntryNumber = 0;
				readInfo.fixedTime = 0;
				readInfo.currentBlockNumber = -1;
				// The read buffer holds exactly one block: recordSize bytes for each of blockSize
				// entries.
				readInfo.buffer = new byte[recordSize * blockSize];
				// The reader now stands just after the structure descriptors; storing that
				// position as the oldest lets Rewind return to the first data descriptor and skip
				// the header.
				readInfo.currentPosition = descriptorReadWrite.Position;
				descriptorReadWrite.OldestDescriptorPosition = readInfo.currentPosition;
				// Marks the structure as fixed, so CreateSignalGroup and AddSignalGroup now throw.
				isCreated = true;
				// Opening alone leaves the files' last-write times as they are on Close.
				isModified = false;
			} // end lock
		}

		/// <summary>
		/// Finishes a recording built with FileMode.CreateNew: signal groups, BlockSize and the
		/// time axis must already be set, because offsets, buffers and the structure header are all
		/// computed here from their current values.
		/// </summary>
		public void CreateEnd()
		{
			lock(this)
			{
				if(signalGroups == null)
				{
					throw new InvalidOperationException("Cannot create empty recording");
				}
				int entryNumber = 0;
				int groupCount = signalGroups.Count;
				int periodTime = (int)signalGroups[0].TimeAxis.PeriodTime;
				// Each group gets its offsets laid out against blockSize and receives the
				// recording-level period and start time on its own time axis.
				for (int group = 0; group < groupCount; group++)
				{
					((DiskSignalGroup)signalGroups[group]).InitializeOffsets(blockSize, ref entryNumber);
					IStorageTimeAxis timeAxis = (IStorageTimeAxis)signalGroups[group].TimeAxis;
					timeAxis.PeriodTime = timeAxisDescriptor.PeriodTime;
					timeAxis.StartTime = timeAxisDescriptor.StartTime;
				}
				string descriptorsPath = Path.Combine(((DiskDevice)Node.Device).DevicePath +
					Node.FullPath, "Recording.recdesc");
				
				// Any existing descriptor file is removed and a new one created, so a previous
				// recording in this directory is replaced and not appended to.
				if (File.Exists(descriptorsPath))
				{
					File.Delete(descriptorsPath);
				}
				descriptorReadWrite = new DescriptorReadWrite(descriptorsPath, FileMode.Create,
					FileAccess.ReadWrite);
				if (descriptorReadWrite == null)
				{
					throw new IOException("DiskRecording.Create: Could not create '" + descriptorsPath + "'");
				}
				// Writes the header that InternalOpen parses on a later open, so the order of
				// descriptors written there has to match the order read in
				// ReadStructureDescriptors.
				WriteStructureDescriptors();
				dataFilePath = Path.Combine(((DiskDevice)Node.Device).DevicePath + Node.FullPath, "Recording.recdata");
				// FileMode.Create truncates any existing data file, matching the fresh descriptor
				// file.
				dataFileMode = FileMode.Create;
				this.dataFileAccess = FileAccess.ReadWrite;
				dataFileShare = FileShare.ReadWrite;
				dataFileStream = new FileStream(dataFilePath, dataFileMode, dataFileAccess, dataFileShare, 4096);
				readInfo.unreadDescriptor = null;
				readInfo.currentEntryNumber = 0;
				readInfo.fixedEntryNumber = 0;
				readInfo.fixedTime = 0;
				readInfo.currentBlockNumber = -1;
				// Writing starts at block 0, entry 0; because writeInfo.currentBlockNumber is 0
				// here, LoadData serves entries of block 0 from the write buffer until WriteBlock
				// moves on.
				writeInfo.currentBlockNumber = 0;
				writeInfo.blockEntryNumber = 0;
				writeInfo.fixedEntryNumber = 0;
				writeInfo.fixedTime = 0;
				writeInfo.lastDescriptorTime = Int64.MinValue;
				writeInfo.lastDescriptorEntryNumber = Int64.MinValue;
				writeInfo.newBlock = false;
				// Same record size formula as in InternalOpen, so a recording created here and
				// opened later computes the same block layout.
				recordSize = 0;
				for (int group = 0, groupCountCount = signalGroups.Count; group < groupCountCount; group++)
				{
					IStorageSignalGroup signalGroup = signalGroups[group];
					int dimensionsCount = 1;
					int rank = signalGroup.Dimensions.Length;
					for (int n = 0; n < rank; n++)
					{
						dimensionsCount *= signalGroup.Dimensions[n];
					}
					recordSize += DataFormatUtil.SizeOfDataType(signalGroup.DataType) *
						signalGroup.Signals.Count * dimensionsCount;
				}
				// Write and read buffers are separate arrays of one block each; LoadData copies
				// the write buffer into the read buffer when the current entry is still in the
				// block being written.
				writeInfo.buffer = new byte[recordSize * blockSize];
				writeInfo.isDirty = false;
				readInfo.buffer = new byte[recordSize * blockSize];
				// After the header is written, the file length is where the first data descriptor
				// will go, so Rewind starts reading there.
				readInfo.currentPosition = descriptorReadWrite.Length;
				descriptorReadWrite.OldestDescriptorPosition = readInfo.currentPosition;
				// Flushing puts the structure header on disk before any data arrives.
				descriptorReadWrite.Flush();
				isCreated = true;
				// Set so that Close stamps both files with a new last-write time.
				isModified = true;
			}	// end lock
		}

		/// <summary>
		/// Does nothing unless the data file is open, so a second call is harmless. In
		/// random-access mode it first pads and writes any partly filled block, then closes the
		/// groups, the descriptor file, the data file and the base node in that order, and stamps
		/// the last-write time if anything changed.
		/// </summary>
		public override void Close()
		{
			lock (this)
			{
				if (dataFileStream != null)
				{
					try
					{
						if (randomAccess)
						{
							// We need to close any partially written blocks
							CloseBlock();
						}
						if (signalGroups != null)
						{
							for (int index = 0, groupCount = signalGroups.Count; index < groupCount; index++)
							{
								signalGroups[index].Close();
							}
						}
						// After closing, SignalGroups returns an empty collection instead of the
						// closed groups.
						signalGroups = new SignalGroupCollection();
						if (descriptorReadWrite != null)
						{
							descriptorReadWrite.Close();
						}
						if (dataFileStream != null)
						{
							dataFileStream.Close();
						}
						base.Close();
						if (isModified)
						{
							// The recording has been altered.
							// Set the last write time to UTC system time
							DateTime now = Time.GetSystemDateTime();
							string descriptorsPath = Path.Combine(((DiskDevice)Node.Device).DevicePath +
								Node.FullPath, "Recording.recdesc");
							string dataPath = Path.Combine(((DiskDevice)Node.Device).DevicePath +
								Node.FullPath, "Recording.recdata");

							File.SetLastWriteTimeBkUtc(descriptorsPath, now);
							File.SetLastWriteTimeBkUtc(dataPath, now);
						}
					}
					finally
					{
						// Cleared in finally so that even after a failure a later Close finds
						// dataFileStream null and returns at once, and the object leaves
						// random-access mode.
						descriptorReadWrite = null;
						dataFileStream = null;
						randomAccess = false;
					}
				}
			}
		}
		
		/// <summary>
		/// Close runs only once, guarded by the disposed flag, and base.Dispose runs in finally so
		/// that an exception from Close does not stop the base cleanup.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!disposed)
			{
				try
				{
					lock (this)
					{
						Close();
					}
				}
				finally
				{
					base.Dispose (disposing);
				}
			}
		}
		
		/// <summary>
		/// Writes the header in a fixed order: one recording structure descriptor, the time axis
		/// descriptor, then for each group a group structure descriptor followed by a data type
		/// descriptor. All carry time 0 and entry 0 and go straight to descriptorReadWrite, so the
		/// ordering check in WriteDescriptor is not involved.
		/// </summary>
		private void WriteStructureDescriptors()
		{
			int signalGroupCount = signalGroups.Count;
			RecordingStructureDescriptor recordingStructureDescriptor =
				new RecordingStructureDescriptor(DataDescriptorCategory.Recording,
				0, 0, RecordingVersion, useDataChecksum, signalGroupCount, blockSize);

			descriptorReadWrite.WriteDescriptor(recordingStructureDescriptor, 0, 0);
			descriptorReadWrite.WriteDescriptor(timeAxisDescriptor, 0, 0);

			for (int signalGroupIndex = 0; signalGroupIndex < signalGroupCount; signalGroupIndex++)
			{
				IStorageSignalGroup signalGroup = signalGroups[signalGroupIndex];
				ISignalCollection signalCollection = signalGroup.Signals;
				int signalCount = signalCollection.Count;
				int[] dimensions = signalGroup.Dimensions;
				int rank = dimensions.Length;
				int dimensionsCount = 1;
				for (int rankIndex = 0; rankIndex < rank; rankIndex ++)
				{
					dimensionsCount *= dimensions[rankIndex];
				}
				// signalSize is the bytes one signal takes per entry; for a type size of 2 with
				// dimensions {3, 4} it is 2 * 12 = 24.
				int signalSize = DataFormatUtil.SizeOfDataType(signalGroup.DataType) * dimensionsCount;
				
				GroupStructureDescriptor groupStructureDescriptor =
					new GroupStructureDescriptor(signalGroup.Name, DataDescriptorCategory.SignalGroup,
					signalGroupIndex, 0, signalCount, signalSize);
				for (int signalIndex = 0; signalIndex < signalCount; signalIndex++)
				{
					// Signal names are stored by index, so their order here is the order of
					// signals when the recording is opened again.
					groupStructureDescriptor.AddSignalName(signalIndex, signalCollection[signalIndex].Name);
				}
				descriptorReadWrite.WriteDescriptor(groupStructureDescriptor, 0, 0);

				DataTypeDescriptor dataTypeDescriptor =
					new DataTypeDescriptor(DataDescriptorCategory.SignalGroup,
					signalGroupIndex, 0, signalGroup.DataType, dimensions);

				descriptorReadWrite.WriteDescriptor(dataTypeDescriptor, 0, 0);
			}
			// Sets isModified because writing the header alone already changes the files.
			isModified = true;
		}

		/// <summary>
		/// Reads the first two header descriptors itself and takes from them the checksum flag,
		/// blockSize and the group count, then hands the reader to one new DiskSignalGroup per
		/// group for the remaining header. A wrong descriptor type throws ArgumentException and a
		/// version mismatch throws InvalidOperationException, leaving the recording unopened.
		/// </summary>
		private void ReadStructureDescriptors()
		{
			long entryNumber;
			long time;
			IDataDescriptor descriptor;

			descriptorReadWrite.ReadDescriptor(out descriptor, out time, out entryNumber);
			if (descriptor.Type != RecordingStructureDescriptor.DescriptorType)
			{
				throw new ArgumentException("RecordingStructure descriptor expected, found: " +
					descriptor.Name);
			}
			int version = ((RecordingStructureDescriptor)descriptor).RecordingVersion;
			if (version != RecordingVersion)
			{
				throw new InvalidOperationException("Recording: Cannot read a recording with version " +
					version);
			}
			useDataChecksum = ((RecordingStructureDescriptor)descriptor).UseDataChecksum;
			// blockSize is replaced by the stored entries-per-block, so any value set through
			// BlockSize before opening has no effect on an opened recording.
			blockSize = ((RecordingStructureDescriptor)descriptor).EntriesPerBlock;
			int signalGroupCount = ((RecordingStructureDescriptor)descriptor).NumberOfGroups;

			descriptorReadWrite.ReadDescriptor(out descriptor, out time, out entryNumber);
			if (descriptor.Type != TimeAxisDescriptor.DescriptorType)
			{
				throw new ArgumentException("TimeAxis descriptor expected, found: " +
					descriptor.Name);
			}
			timeAxisDescriptor = (TimeAxisDescriptor)descriptor;
			for (int signalGroupIndex = 0; signalGroupIndex < signalGroupCount; signalGroupIndex++)
			{
				// Each group is built with the recording's period and start time, so all groups
				// share one time axis.
				DiskSignalGroup signalGroup = new DiskSignalGroup(this,
					descriptorReadWrite, timeAxisDescriptor.PeriodTime,
					timeAxisDescriptor.StartTime);
				signalGroups.Add(signalGroup);
			}
		}

		#region IStorageRecording Members
		/// <summary>
		/// Only allowed before the structure is fixed by CreateEnd or by opening; afterwards it
		/// throws InvalidOperationException.
		/// </summary>
		public IStorageSignalGroup CreateSignalGroup(string name)
		{
			if (isCreated)
			{
				throw new InvalidOperationException("Cannot add signal group to already created recording");
			}

			DiskSignalGroup signalGroup = new DiskSignalGroup(this, name);
			signalGroups.Add(signalGroup);
			return signalGroup;
		}

		/// <summary>
		/// Same rule as CreateSignalGroup, but the new disk group is built from an existing
		/// ISignalGroup.
		/// </summary>
		public IStorageSignalGroup AddSignalGroup(ISignalGroup iSignalGroup)
		{
			if (isCreated)
			{
				throw new InvalidOperationException("Cannot add signal group to already created recording");
			}
			DiskSignalGroup newSignalGroup = new DiskSignalGroup(this, iSignalGroup);
			signalGroups.Add(newSignalGroup);
			return newSignalGroup;
		}
		public IStorageSignalGroupCollection SignalGroups { get { return signalGroups; } }
		/// <summary>
		/// False for a recording with no groups, and false as soon as any group reports itself
		/// unconfigured.
		/// </summary>
		public bool IsConfigured
		{
			get
			{
				if (signalGroups == null || signalGroups.Count == 0)
				{
					return false;
				}
				int count = signalGroups.Count;
				for (int index = 0; index < count; index++)
				{
					if (!((DiskSignalGroup)signalGroups[index]).IsConfigured)
					{
						return false;
					}
				}
				return true;
			}
		}
		public bool IsCreated { get { return isCreated; } }
		/// <summary>
		/// Read by CreateEnd to size buffers and offsets, so it must be set before CreateEnd; on
		/// open the value stored in the file replaces it.
		/// </summary>
		public int BlockSize { get { return blockSize; } set { blockSize = value; } }
		/// <summary>
		/// The getter reads the recording's time axis descriptor, which every time calculation in
		/// this class uses; the setter also pushes the value into each group's own time axis so
		/// both stay equal.
		/// </summary>
		public long PeriodTime
		{
			get
			{
				return timeAxisDescriptor.PeriodTime;
			}
			set
			{
				timeAxisDescriptor.PeriodTime = value;
				int count = signalGroups.Count;
				for (int index = 0; index < count; index++)
				{
					((IStorageTimeAxis)((ISignalGroup)signalGroups[index]).TimeAxis).PeriodTime = value;
				}
			}
		}
		/// <summary>
		/// Like PeriodTime, the setter keeps the recording descriptor and each group's time axis
		/// equal.
		/// </summary>
		public DateTime StartTime
		{
			get { return timeAxisDescriptor.StartTime; }
			set
			{
				timeAxisDescriptor.StartTime = value;
				int count = signalGroups.Count;
				for (int index = 0; index < count; index++)
				{
					((IStorageTimeAxis)((ISignalGroup)signalGroups[index]).TimeAxis).StartTime = value;
				}
			}
		}
		/// <summary>
		/// Stored only on the recording's time axis descriptor; unlike PeriodTime and StartTime it
		/// is not copied to the groups.
		/// </summary>
		public BKTimeZone TimeZone
		{
			get { return timeAxisDescriptor.TimeZone; }
			set { timeAxisDescriptor.TimeZone = value; }
		}
		public bool UseDaylightSaving
		{
			get { return timeAxisDescriptor.UseDaylightSaving; }
			set { timeAxisDescriptor.UseDaylightSaving = value; }
		}
		public DateTime EndTime
		{
			get
			{
				RequireRandomAccess(true);
				
				return DateTime.MaxValue;
			}
		}
		/// <summary>
		/// Delivers the single pushed-back descriptor first if there is one, otherwise reads the
		/// next one from the file. The result means end of data; delivering a pushed-back
		/// descriptor always returns false.
		/// </summary>
		private bool InternalReadDescriptor(out IDataDescriptor descriptor, out long time, out long entryNumber)
		{
			bool retVal;

			lock(this)
			{
				if (readInfo.unreadDescriptor != null)
				{
					descriptor = readInfo.unreadDescriptor;
					time = readInfo.unreadTime;
					entryNumber = readInfo.unreadEntryNumber;
					readInfo.unreadDescriptor = null;
					retVal = false;
				}
				else
				{
					retVal = descriptorReadWrite.ReadDescriptor(out descriptor, out time, out entryNumber);
				}
			}	// end lock
			return retVal;
		}
		/// <summary>
		/// Sequential mode only: throws once Rewind has switched the recording to random access.
		/// </summary>
		public bool ReadDescriptor(out IDataDescriptor descriptor, out long time, out long entryNumber)
		{
			RequireRandomAccess(false);
			return InternalReadDescriptor(out descriptor, out time, out entryNumber);
		}
		/// <summary>
		/// There is one push-back slot, so a second UnreadDescriptor before the next read throws
		/// instead of losing the first.
		/// </summary>
		public void UnreadDescriptor(IDataDescriptor descriptor, long time, long entryNumber)
		{
			lock(this)
			{
				if (readInfo.unreadDescriptor != null)
				{
					throw new InvalidOperationException("Recording: Cannot unread a descriptor twice");
				}
				readInfo.unreadDescriptor = descriptor;
				readInfo.unreadTime = time;
				readInfo.unreadEntryNumber = entryNumber;
			}	// end lock
		}
		/// <summary>
		/// Time and entry number may stay equal but must not decrease. With the last write at (100,
		/// 5), writing (100, 5) or (120, 6) succeeds while (90, 6) throws; both values are recorded
		/// before the descriptor reaches the file.
		/// </summary>
		public void WriteDescriptor(IDataDescriptor descriptor, long time, long entryNumber)
		{
			lock(this)
			{
				if (time < writeInfo.lastDescriptorTime || entryNumber < writeInfo.lastDescriptorEntryNumber)
				{
					throw new InvalidOperationException(
						String.Format("DiskRecording.WriteDescriptor: Time or entry number running backwards ({0} < {1} or {2} < {3}, type = {4}",
						time, writeInfo.lastDescriptorTime, entryNumber, writeInfo.lastDescriptorEntryNumber, descriptor.Type));
				}
				writeInfo.lastDescriptorTime = time;
				writeInfo.lastDescriptorEntryNumber = entryNumber;
				descriptorReadWrite.WriteDescriptor(descriptor, time, entryNumber);
				isModified = true;
			}	// end lock
		}
		/// <summary>
		/// Derives the position from the write cursor. With blockSize 10, block 2 and
		/// blockEntryNumber 3 the entry is 23; with the anchor at entry 20, time 1000 and
		/// PeriodTime 10 the time is (23 - 20) * 10 + 1000 = 1030.
		/// </summary>
		public void WriteDescriptor(IDataDescriptor descriptor)
		{
			lock(this)
			{
				RequireRandomAccess(true);
				long entryNumber = writeInfo.currentBlockNumber * blockSize + writeInfo.blockEntryNumber;
				long time = (entryNumber - writeInfo.fixedEntryNumber) *
					PeriodTime + writeInfo.fixedTime;
				WriteDescriptor(descriptor, time, entryNumber);
			}
		}
		/// <summary>
		/// Returns the live collection, which the next LoadData clears and refills, so callers that
		/// keep it see it change after NextRecord or SeekTime.
		/// </summary>
		public IDataDescriptorCollection GetChangedDataDescriptors()
		{
			lock(this)
			{
				RequireRandomAccess(true);
				return readInfo.currentDataDescriptors;
			}	// end lock
		}
		/// <summary>
		/// Sequential mode: appends the parameter's raw bytes at the data stream's current position
		/// with BitConverter in machine byte order. The layout must match ReadParameter; a
		/// DateTimeZone scalar takes 8 bytes of ticks, then 4 bytes for the int and 1 byte for the
		/// boolean, 13 bytes in total.
		/// </summary>
		public void WriteParameter(IParameter parameter)
		{
			RequireRandomAccess(false);
			lock(this)
			{
				byte[] buf;
				if (parameter.Rank == 0)
				{
					switch (parameter.DataType)
					{
						case ParameterDataType.Int16 :
							buf = BitConverter.GetBytes(parameter.ValueInt16);
							dataFileStream.Write(buf, 0, buf.Length);
							break;
						case ParameterDataType.TimeSpan :
							buf = BitConverter.GetBytes(parameter.ValueTimeSpan.Ticks);
							dataFileStream.Write(buf, 0, buf.Length);
							break;
						case ParameterDataType.DateTime :
							buf = BitConverter.GetBytes(parameter.ValueDateTime.Ticks);
							dataFileStream.Write(buf, 0, buf.Length);
							break;
						case ParameterDataType.DateTimeZone :
							buf = BitConverter.GetBytes(parameter.ValueDateTime.Ticks);
							dataFileStream.Write(buf, 0, buf.Length);
							buf = BitConverter.GetBytes(parameter.ValueInt32);
							dataFileStream.Write(buf, 0, buf.Length);
							buf = BitConverter.GetBytes(parameter.ValueBoolean);
							dataFileStream.Write(buf, 0, buf.Length);
							break;
						case ParameterDataType.Boolean :
							buf = BitConverter.GetBytes(parameter.ValueBoolean);
							dataFileStream.Write(buf, 0, buf.Length);
							break;
						case ParameterDataType.Double :
							buf = BitConverter.GetBytes(parameter.ValueDouble);
							dataFileStream.Write(buf, 0, buf.Length);
							break;
						default :
							throw new NotImplementedException("WriteParameter: Parameter type : " +
								parameter.DataType + " not implemented as scalar");
					}
				}
				else if (parameter.Rank == 1)
				{
					switch (parameter.DataType)
					{
						case ParameterDataType.Int16 :
							object val = null;
							parameter.GetValue(ref val);
							short [] tab16 = (short[])val;
							// Byte count is element count times element width: 2 for short, 4 for
							// int and 8 for double below.
							int length16 = tab16.Length * 2;
							buf = new byte[length16];
							Buffer.BlockCopy(tab16, 0, buf, 0, length16);
							dataFileStream.Write(buf, 0, length16);
							break;
						case ParameterDataType.Int32 :
							object val32 = null;
							parameter.GetValue(ref val32);
							int [] tab32 = (int[])val32;
							int length32 = tab32.Length * 4;
							buf = new byte[length32];
							Buffer.BlockCopy(tab32, 0, buf, 0, length32);
							dataFileStream.Write(buf, 0, length32);
							break;
						case ParameterDataType.Double :
							object val64 = null;
							parameter.GetValue(ref val64);
							double [] tab64 = (double[])val64;
							int length64 = tab64.Length * 8;
							buf = new byte[length64];
							Buffer.BlockCopy(tab64, 0, buf, 0, length64);
							dataFileStream.Write(buf, 0, length64);
							break;
						default:
							throw new NotImplementedException("WriteParameter: Parameter type : " +
								parameter.DataType + " not implemented as vector");
					}
				}
				else
				{
					throw new ArgumentOutOfRangeException("Rank > 1 not supported when writing paramter");
				}

				isModified = true;
			}	// end lock
		}

		// Creates a parameter for use with ReadParameter
		private IParameter CreateParameter(string name, IStorageSignal signal)
		{
			IStorageSignalGroup signalGroup = (IStorageSignalGroup)signal.SignalGroup;
			IParameter parameter;
			int [] dimensions = signalGroup.Dimensions;
			int rank = dimensions.Length;
			if (rank > 1)
			{
				throw new ArgumentOutOfRangeException("signal.rank", rank,
					"CreateParameter does not support rank greater than 1");
			}
			parameter = ParameterFactory.CreateParameter(name, signalGroup.DataType, rank);
			if (rank == 1)
			{
				int length = dimensions[0];
				switch (signalGroup.DataType)
				{
					case DataType.Short :
						parameter.Value = new short [length];
						break;
					case DataType.Int :
						parameter.Value = new int [length];
						break;
					case DataType.Long :
						parameter.Value = new long [length];
						break;
					case DataType.Float :
						parameter.Value = new float [length];
						break;
					case DataType.Double :
						parameter.Value = new double [length];
						break;
					case DataType.TimeSpan :
						parameter.Value = new TimeSpan [length];
						break;
					case DataType.DateTime :
						parameter.Value = new DateTime [length];
						break;
					case DataType.DateTimeZone :
						parameter.Value = new DateTimeZone [length];
						break;
					case DataType.Boolean :
						parameter.Value = new bool [length];
						break;
					default :
						throw new NotImplementedException("CreateParameter does not support data type " +
							signalGroup.DataType);
				}
			}
			return parameter;
		}

		/// <summary>
		/// Sequential mode: moves the data stream past one group's data for a whole block without
		/// reading it. With blockSize 1, 4 signals, a type size of 8 and dimensions {2} the jump is
		/// 64 bytes. If the target would reach or pass the file length the position is left
		/// unchanged and true is returned.
		/// </summary>
		public bool SkipSignalGroup(IStorageSignalGroup signalGroup)
		{
			RequireRandomAccess(false);
			lock(this)
			{
				int size = DataFormatUtil.SizeOfDataType(signalGroup.DataType);
				int dimensions = 1;
				int count = signalGroup.Dimensions.Length;
				for (int n = 0; n < count; n++)
				{
					dimensions *= signalGroup.Dimensions[n];
				}
				long relativePosition = blockSize * signalGroup.Signals.Count * size * dimensions;
				long dataStreamPosition = dataFileStream.Position;
				long newDataStreamPosition = dataStreamPosition + relativePosition;
				if (newDataStreamPosition >= dataFileStream.Length)
				{
					// Reached end of valid data
					return true;
				}
				dataFileStream.Position = newDataStreamPosition;
			}	// end lock
			return false;
		}
		/// <summary>
		/// Checks that rank and data type of signal and parameter agree, then reads one value from
		/// the data stream's current position. Returns true when fewer bytes than needed are left,
		/// which means end of data, and false after a full value has been stored.
		/// </summary>
		public bool ReadParameter(IStorageSignal signal, IParameter parameter)
		{
			RequireRandomAccess(false);
			lock(this)
			{
				IStorageSignalGroup signalGroup = (IStorageSignalGroup)signal.SignalGroup;
				int signalRank = signalGroup.Dimensions.Length;
				int parameterRank = parameter.Rank;
				DataType signalDataType = signalGroup.DataType;
				DataType parameterDataType = parameter.DataFormatDataType;
				byte[] buf;
				if (signalRank != parameterRank)
				{
					throw new InvalidOperationException(String.Format("ReadParameter: Cannot read a rank {0} signal into a rank {1} parameter",
						signalRank, parameterRank));
				}
				if (signalGroup.DataType != parameterDataType)
				{
					throw new InvalidOperationException(String.Format("ReadParameter: Cannot read a {0} signal into a {1} parameter",
						signalDataType.ToString(), parameterDataType.ToString()));
				}

				if (parameterRank == 0)
				{
					int bufLen;
					switch (parameterDataType)
					{
						case DataType.Short :
							bufLen = 2;
							buf = new byte[bufLen];
							if (dataFileStream.Read(buf, 0, bufLen) != bufLen)
							{
								return true;
							}
							parameter.ValueInt16 = BitConverter.ToInt16(buf, 0);
							break;
						case DataType.TimeSpan :
							bufLen = 8;
							buf = new byte[bufLen];
							if (dataFileStream.Read(buf, 0, bufLen) != bufLen)
							{
								return true;
							}
							parameter.ValueTimeSpan = new TimeSpan(BitConverter.ToInt64(buf, 0));
							break;
						case DataType.DateTime :
							bufLen = 8;
							buf = new byte[bufLen];
							if (dataFileStream.Read(buf, 0, bufLen) != bufLen)
							{
								return true;
							}
							parameter.ValueDateTime = new DateTime(BitConverter.ToInt64(buf, 0));
							break;
						case DataType.DateTimeZone :
							// 13 bytes split as ticks at offset 0, an int at offset 8 and a
							// boolean at offset 12, the same layout WriteParameter writes.
							bufLen = 13;
							buf = new byte[bufLen];
							if (dataFileStream.Read(buf, 0, bufLen) != bufLen)
							{
								return true;
							}
							parameter.ValueDateTime = new DateTime(BitConverter.ToInt64(buf, 0));
							parameter.ValueInt32 = BitConverter.ToInt32(buf, 8);
							parameter.ValueBoolean = BitConverter.ToBoolean(buf, 12);
							break;
						case DataType.Boolean :
							bufLen = 1;
							buf = new byte[bufLen];
							if (dataFileStream.Read(buf, 0, bufLen) != bufLen)
							{
								return true;
							}
							parameter.ValueBoolean = BitConverter.ToBoolean(buf, 0);
							break;
						case DataType.Double :
							bufLen = 8;
							buf = new byte[bufLen];
							if (dataFileStream.Read(buf, 0, bufLen) != bufLen)
							{
								return true;
							}
							parameter.ValueDouble = BitConverter.ToDouble(buf, 0);
							break;
						default :
							throw new NotImplementedException("ReadParameter: Parameter type : " +
								parameterDataType + " not implemented as scalar");
					}
				}
				else if (parameter.Rank == 1)
				{
					object val = null;
					// The element count comes from the group's first dimension; if the parameter's
					// array has a different length a new array is made and assigned back to the
					// parameter.
					int cnt = signalGroup.Dimensions[0];
					switch (parameterDataType)
					{
						case DataType.Short :
							parameter.GetValue(ref val);
							if (((short[])val).Length != cnt)
							{
								val = new short[cnt];
							}
							short[] valShort = (short[])val;
							int bytes16 = 2;
							int length16 = bytes16 * cnt;
							buf = new byte[length16];
							if (dataFileStream.Read(buf, 0, length16) != length16)
							{
								return true;
							}
							for (int n16 = 0; n16 < cnt; n16++)
							{
								valShort[n16] = BitConverter.ToInt16(buf, bytes16 * n16);
							}
							parameter.Value = valShort;
							break;
						case DataType.Int :
							parameter.GetValue(ref val);
							if (((int[])val).Length != cnt)
							{
								val = new int[cnt];
							}
							int[] valInt = (int[])val;
							int bytes32 = 4;
							int length32 = bytes32 * cnt;
							buf = new byte[length32];
							if (dataFileStream.Read(buf, 0, length32) != length32)
							{
								return true;
							}
							for (int n32 = 0; n32 < cnt; n32++)
							{
								valInt[n32] = BitConverter.ToInt32(buf, bytes32 * n32);
							}
							parameter.Value = valInt;
							break;
						default :
							throw new NotImplementedException("ReadParameter: Parameter type : " +
								parameterDataType + " not implemented as vector");
					}
				}
				else
				{
					throw new ArgumentOutOfRangeException("Rank > 1 not supported when reading paramter");
				}
				return false;
			}	// end lock
		}

		/// <summary>
		/// Creates a matching parameter with CreateParameter and fills it; the parameter is
		/// returned even when the read hits end of data.
		/// </summary>
		public bool ReadParameter(string name, IStorageSignal signal, out IParameter parameter)
		{
			parameter = CreateParameter(name, signal);
			return ReadParameter(signal, parameter);
		}

		/// <summary>
		/// Sequential mode, block size 1 only: reads one record into parameters named
		/// "group.signal", reusing those already in the collection and adding new ones. It then
		/// applies every descriptor up to the current entry, pushes back the first later one,
		/// recomputes the time and advances the entry. Returns true at end of data, in which case
		/// the entry is not advanced.
		/// </summary>
		public bool Read(IParameterCollection parameterCollection, IDataDescriptorCollection recordingDescriptors, out long time)
		{
			int signalGroupCount = signalGroups.Count;
			// Parameters are kept by group and signal index so that descriptors, which address
			// their target by GroupIndex and Index, can find it below.
			IParameter[][] parameters = new IParameter[signalGroupCount][];
			RequireRandomAccess(false);
			lock(this)
			{
				if (blockSize != 1)
				{
					throw new NotImplementedException("Recording: Parameter read is only supported with blocksize 1");
				}
				// With the anchor at entry 100, time 5000, period 20 and current entry 103 the
				// time is 3 * 20 + 5000 = 5060; it is computed again after the descriptors because
				// a fixed-time descriptor can move the anchor.
				time = (readInfo.currentEntryNumber - readInfo.fixedEntryNumber) *
					timeAxisDescriptor.PeriodTime + readInfo.fixedTime;
				for (int signalGroupIndex = 0; signalGroupIndex < signalGroupCount; signalGroupIndex++)
				{
					IStorageSignalGroup signalGroup = signalGroups[signalGroupIndex];
					ISignalCollection signalCollection = signalGroup.Signals;
					int signalCount = signalCollection.Count;
					IParameter[] signalParameters = new IParameter[signalCount];
					parameters[signalGroupIndex] = signalParameters;
					for (int signalIndex = 0; signalIndex < signalCount; signalIndex++)
					{
						IStorageSignal signal = (IStorageSignal)signalCollection[signalIndex];
						string name = signalGroup.Name + "." + signal.Name;
						IParameter parameter = parameterCollection[name];
						if (parameter != null)
						{
							if (ReadParameter(signal, parameter))
							{
								return true;
							}
						}
						else if (ReadParameter(name, signal, out parameter))
						{
							return true;
						}
						else
						{
							// add new parameter
							parameterCollection.Add(parameter);
						}
						signalParameters[signalIndex] = parameter;

						// Only the first record gets the shared time axis descriptor; later
						// records reuse the same parameter objects, so it stays attached.
						if (readInfo.currentEntryNumber == 0)
						{
							// Add a reference to the common time axis descriptor
							parameter.Descriptors.Add(timeAxisDescriptor);
						}
					}
				}
				IDataDescriptor descriptor;
				long descriptorTime;
				long entryNumber;
				// Descriptors at or before the current entry are consumed; a descriptor for a
				// later entry is pushed back and waits for the record it belongs to.
				while (!InternalReadDescriptor(out descriptor,
					out descriptorTime, out entryNumber))
				{
					if (entryNumber > readInfo.currentEntryNumber)
					{
						// We have read too far - unread the descriptor and exit
						UnreadDescriptor(descriptor, descriptorTime, entryNumber);
						break;
					}
					// Only a fixed-time descriptor moves the read anchor; every descriptor, this
					// one included, is also filed by category below.
					if (descriptor.Type == FixedTimeDescriptor.DescriptorType)
					{
						readInfo.fixedTime = descriptorTime;
						readInfo.fixedEntryNumber = entryNumber;
						time = readInfo.fixedTime;
					}
					// Recording descriptors replace ones of the same type in recordingDescriptors.
					// Group descriptors replace ones of the same type on every
					// parameter of that group. Signal descriptors go to one signal.
					switch (descriptor.Category)
					{
						case DataDescriptorCategory.Recording :
						{
							if (recordingDescriptors != null)
							{
								IDataDescriptor collectionDescriptor = recordingDescriptors[descriptor.Type, descriptor.Category];
								if (collectionDescriptor != null)
								{
									recordingDescriptors.Remove(collectionDescriptor);
								}
								recordingDescriptors.Add(descriptor);
							}
							break;
						}
						case DataDescriptorCategory.SignalGroup :
						{
							IParameter[] groupParameters = parameters[descriptor.GroupIndex];
							int parameterCount = groupParameters.Length;
							for (int parameterIndex = 0; parameterIndex < parameterCount; parameterIndex++)
							{
								IDescriptorCollection descriptorCollection = groupParameters[parameterIndex].Descriptors;
								IDataDescriptor collectionDescriptor = descriptorCollection[descriptor.Type, descriptor.Category];
								if (collectionDescriptor != null)
								{
									descriptorCollection.Remove(collectionDescriptor);
								}
								descriptorCollection.Add(descriptor);
							}
							break;
						}
						case DataDescriptorCategory.Signal :
						{
							IDescriptorCollection descriptorCollection = parameters[descriptor.GroupIndex][descriptor.Index].Descriptors;
							IDataDescriptor collectionDescriptor = descriptorCollection[descriptor.Type, descriptor.Category];
							if (collectionDescriptor != null)
							{
								descriptorCollection.Remove(collectionDescriptor);
							}
							descriptorCollection.Add(descriptor);
							break;
						}
						default:
							// Ignore unknown categories in order to be forward compatible
							break;
					}
				}
				time = (readInfo.currentEntryNumber - readInfo.fixedEntryNumber) *
					timeAxisDescriptor.PeriodTime + readInfo.fixedTime;
				readInfo.currentEntryNumber++;
			}	// end lock
			return false;
		}

		/// <summary>
		/// Sequential mode: ptrs holds one pointer per signal for all groups in group order, and
		/// each group gets its slice to read up to blockSize entries. Reading stops at the first
		/// group that returns fewer, and the result is true when the last count was short. With no
		/// groups count stays 0, so the result is true.
		/// </summary>
		public bool ReadData(IntPtr[] ptrs)
		{
			RequireRandomAccess(false);
			lock(this)
			{
				int signalIndex = 0;
				int count = 0;
				for (int index = 0, groupCount = signalGroups.Count; index < groupCount; index++)
				{
					IStorageSignalGroup signalGroup = signalGroups[index];
					int signalCount = signalGroup.Signals.Count;
					IntPtr[] groupPtrs = new IntPtr[signalCount];
					for (int groupIndex = 0; groupIndex < signalCount; groupIndex++)
					{
						groupPtrs[groupIndex] = ptrs[signalIndex + groupIndex];
					}
					count = signalGroup.Read(groupPtrs, blockSize);
					if (count < blockSize)
					{
						// All data has not been read - group not complete
						break;
					}
					signalIndex += signalCount;
				}
				// The entry counter advances by a whole block even when a group returned fewer
				// entries.
				readInfo.currentEntryNumber += blockSize;
				return count < blockSize;
			}	// end lock
		}
		
		/// <summary>
		/// Sequential mode: splits the flat pointer array by group exactly as ReadData does and has
		/// each group write blockSize entries, then advances the shared entry counter by one block.
		/// </summary>
		public void WriteData(IntPtr[] ptrs)
		{
			IntPtr[] groupPtrs;
			int count;
			int signalIndex = 0;
			RequireRandomAccess(false);
			lock(this)
			{
				for (int index = 0, groupCount = signalGroups.Count; index < groupCount; index++)
				{
					IStorageSignalGroup signalGroup = signalGroups[index];
					count = signalGroup.Signals.Count;
					groupPtrs = new IntPtr[count];
					for (int groupIndex = 0; groupIndex < count; groupIndex++)
					{
						groupPtrs[groupIndex] = ptrs[signalIndex + groupIndex];
					}
					signalGroup.Write(groupPtrs, blockSize);
					signalIndex += count;
				}
				readInfo.currentEntryNumber += blockSize;
			}	// end lock
			isModified = true;
		}

		/// <summary>
		/// randomAccess is set only by Rewind and cleared only by Close, so sequential methods pass
		/// false and random-access methods pass true, and calling one kind while in the other mode
		/// throws InvalidOperationException.
		/// </summary>
		private void RequireRandomAccess(bool randomAccessRequired)
		{
			if (randomAccess != randomAccessRequired)
			{
				if (randomAccessRequired)
				{
					throw new InvalidOperationException("Random access is needed but rewind wasn't called");
				}
				else
				{
					throw new InvalidOperationException("Random access is needed but rewind wasn't called");
				}
			}
		}
		
		/// <summary>
		/// Flushes the descriptor file, then closes and reopens the data file with the same path,
		/// access and share mode so its buffered bytes reach the disk, and restores the stream
		/// position afterwards. It runs only from WriteBlock when AutoFlush is on.
		/// </summary>
		private void Flush()
		{
			if (descriptorReadWrite != null)
			{
				descriptorReadWrite.Flush();
			}
			if (dataFileStream != null)
			{
				long position = dataFileStream.Position;
				dataFileStream.Close();
				dataFileStream = new FileStream(dataFilePath, FileMode.Open, dataFileAccess, dataFileShare, 4096);
				if (dataFileStream == null)
				{
					throw new IOException("DiskRecording.Open: Could not open '" + dataFilePath + "'");
				}
				dataFileStream.Position = position;
			}
		}

		/// <summary>
		/// Appends the whole write buffer at the end of the data file whatever the stream's
		/// position is, then moves the write cursor to entry 0 of the next block. The buffer's
		/// bytes are kept, so values from this block stay in place until they are overwritten or
		/// padded by CloseBlock.
		/// </summary>
		private void WriteBlock()
		{
			RequireRandomAccess(true);
			dataFileStream.Seek(0, SeekOrigin.End);
			dataFileStream.Write(writeInfo.buffer, 0, writeInfo.buffer.Length);
			writeInfo.isDirty = false;
			writeInfo.currentBlockNumber++;
			writeInfo.blockEntryNumber = 0;
			if (autoFlush)
			{
				Flush();
			}
			isModified = true;
		}
		
		private bool LoadData()
		{
			return LoadData(true);
		}

		/// <summary>
		/// Loads the current entry: consumes every descriptor whose entry number equals it, moving
		/// the read anchor to each one, setting the fixed-time or block-end flag, or adding it to
		/// the current data descriptors. It then makes sure readInfo.buffer holds the entry's
		/// block. Returns true when the entry has no data yet or lies beyond the file.
		/// </summary>
		private bool LoadData(bool readFromDisk)
		{
			RequireRandomAccess(true);
			// The time formula counts entries forward from the anchor, so an entry before the
			// anchor would give a time earlier than fixedTime; that state throws instead.
			if (readInfo.currentEntryNumber < readInfo.fixedEntryNumber)
			{
				throw new InvalidOperationException(
					String.Format("DiskRecording.LoadData: currentEntryNumber ({0}) < fixedEntryNumber ({1})",
					readInfo.currentEntryNumber, readInfo.fixedEntryNumber));
			}
			readInfo.currentDataDescriptors.Clear();
			readInfo.currentTimeFixed = false;
			readInfo.currentTime = (readInfo.currentEntryNumber - readInfo.fixedEntryNumber) *
				this.PeriodTime + readInfo.fixedTime;
			readInfo.blockEnd = false;
			IDataDescriptor descriptor;
			long time;
			long entryNumber;
			bool endOfData = InternalReadDescriptor(out descriptor, out time, out entryNumber);
			while (!endOfData)
			{
				// The first descriptor for another entry is pushed back, so the next LoadData or
				// Read finds it again.
				if (entryNumber != readInfo.currentEntryNumber)
				{
					// Unread descriptor and exit loop
					UnreadDescriptor(descriptor, time, entryNumber);
					endOfData = true;
				}
				else
				{
					readInfo.fixedTime = time;
					readInfo.fixedEntryNumber = entryNumber;
					readInfo.currentTime = (readInfo.currentEntryNumber - readInfo.fixedEntryNumber) *
						this.PeriodTime + readInfo.fixedTime;
					if (descriptor.Type == FixedTimeDescriptor.DescriptorType)
					{
						readInfo.currentTimeFixed = true;
					}
					else if (descriptor.Type == BlockEndDescriptor.DescriptorType)
					{
						readInfo.blockEnd = true;
					}
					else
					{
						readInfo.currentDataDescriptors.AddReplace(descriptor);
					}
					endOfData = InternalReadDescriptor(out descriptor, out time, out entryNumber);
				}
			}
			// With blockSize 10 and current entry 23 the block is 2 and the entry sits at position
			// 3 within it.
			long currentBlockNumber = readInfo.currentEntryNumber / blockSize;
			if (currentBlockNumber == writeInfo.currentBlockNumber)
			{
				// Current entry is in write buffer
				readInfo.currentBlockNumber = -1;
				writeInfo.buffer.CopyTo(readInfo.buffer, 0);
				int blockEntryNumber = (int)(readInfo.currentEntryNumber -
					currentBlockNumber * blockSize);
				// With write block 2 and blockEntryNumber 3, entries 20 to 22 have been closed;
				// entry 23 gives position 3, which is not yet written, so true is returned.
				if (blockEntryNumber >= writeInfo.blockEntryNumber)
				{
					// Current entry is not valid (non-existing)
					return true;
				}
			}
			else
			{
				// When readFromDisk is false the buffer is left unchanged; a block already in the
				// buffer is not read again either.
				if (readFromDisk && currentBlockNumber != readInfo.currentBlockNumber)
				{
					// The block is not the same as stored in buffer - read it
					dataFileStream.Position = currentBlockNumber * blockSize * recordSize;
					int count = dataFileStream.Read(readInfo.buffer, 0, readInfo.buffer.Length);
					if (count < readInfo.buffer.Length)
					{
						// Reached end of valid data
						return true;
					}
					readInfo.currentBlockNumber = currentBlockNumber;
				}
			}

			return false;
		}

		/// <summary>
		/// Writes into the write buffer at the signal's slot for the current block entry, widening
		/// the byte to the group's type: 4 bytes for Int, 2 for Short, 1 for Byte. It sets isDirty,
		/// which CloseRecord needs before it advances to the next entry.
		/// </summary>
		public void SetSignalValue(IStorageSignal signal, byte val)
		{
			lock (this)
			{
				int offset = ((DiskSignal)signal).GetOffset(writeInfo.blockEntryNumber);
				byte[] dataPtr = null;

				switch (signal.SignalGroup.DataType)
				{
					case DataType.Int:
					{
						int ldest = (int)val;
						dataPtr = BitConverter.GetBytes(ldest);
						dataPtr.CopyTo(writeInfo.buffer, offset);
						writeInfo.isDirty = true;
						break;
					}
					case DataType.Short:
					{
						short ldest = (short)val;
						dataPtr = BitConverter.GetBytes(ldest);
						dataPtr.CopyTo(writeInfo.buffer, offset);
						writeInfo.isDirty = true;
						break;
					}
					case DataType.Byte:
					{
						writeInfo.buffer[offset] = val;
						writeInfo.isDirty = true;
						break;
					}
					default:
						throw new NotSupportedException("SetSignalValue(IStorageSignal signal, byte val) only supports integer data types");
				}
			}
		}

		/// <summary>
		/// Widens each byte into a temporary short or int array and block-copies n times the
		/// element width bytes from the signal's offset; the array length decides how many elements
		/// are written.
		/// </summary>
		public void SetSignalValue(IStorageSignal signal, byte [] val)
		{
			lock (this)
			{
				int offset = ((DiskSignal)signal).GetOffset(writeInfo.blockEntryNumber);
				int bytelength;
				short[] sval = new short[val.Length];
				int[] ival = new int[val.Length];

				switch (signal.SignalGroup.DataType)
				{
					case DataType.Int:
					{
						for (int index = 0; index < val.Length; index++)
						{
							ival[index] = val[index];
						}
						bytelength = val.Length * 4;
						Buffer.BlockCopy(ival, 0, writeInfo.buffer, offset, bytelength);
						writeInfo.isDirty = true;
						break;
					}
					case DataType.Short:
					{
						for (int index = 0; index < val.Length; index++)
						{
							sval[index] = val[index];
						}
						bytelength = val.Length * 2;
						Buffer.BlockCopy(sval, 0, writeInfo.buffer, offset, bytelength);
						writeInfo.isDirty = true;
						break;
					}
					case DataType.Byte:
					{
						bytelength = val.Length;
						Buffer.BlockCopy(val, 0, writeInfo.buffer, offset, bytelength);
						writeInfo.isDirty = true;
						break;
					}
					default:
						throw new NotSupportedException("SetSignalValue(IStorageSignal signal, byte[] val) only supports integer data types");
				}
			}
		}

		/// <summary>
		/// For a Byte group the cast keeps only the low 8 bits of the value.
		/// </summary>
		public void SetSignalValue(IStorageSignal signal, short val)
		{
			lock (this)
			{
				int offset = ((DiskSignal)signal).GetOffset(writeInfo.blockEntryNumber);
				byte[] dataPtr = null;

				switch (signal.SignalGroup.DataType)
				{
					case DataType.Int:
					{
						int ldest = (int)val;
						dataPtr = BitConverter.GetBytes(ldest);
						dataPtr.CopyTo(writeInfo.buffer, offset);
						writeInfo.isDirty = true;
						break;
					}
					case DataType.Short:
					{
						dataPtr = BitConverter.GetBytes(val);
						dataPtr.CopyTo(writeInfo.buffer, offset);
						writeInfo.isDirty = true;
						break;
					}
					case DataType.Byte:
					{
						byte bdest = (byte)val;
						writeInfo.buffer[offset] = bdest;
						writeInfo.isDirty = true;
						break;
					}
					default:
						throw new NotSupportedException("SetSignalValue(IStorageSignal signal, short val) only supports integer data types");
				}
			}
		}

		/// <summary>
		/// Short values go in unchanged, are widened for Int and narrowed to their low 8 bits for
		/// Byte, with n elements taking n times 2, 4 or 1 bytes.
		/// </summary>
		public void SetSignalValue(IStorageSignal signal, short [] val)
		{
			lock (this)
			{
				int offset = ((DiskSignal)signal).GetOffset(writeInfo.blockEntryNumber);
				int bytelength;
				int[] ival = new int[val.Length];
				byte[] bval = new byte[val.Length];

				switch (signal.SignalGroup.DataType)
				{
					case DataType.Int:
					{
						for (int index = 0; index < val.Length; index++)
						{
							ival[index] = val[index];
						}
						bytelength = val.Length * 4;
						Buffer.BlockCopy(ival, 0, writeInfo.buffer, offset, bytelength);
						writeInfo.isDirty = true;
						break;
					}
					case DataType.Short:
					{
						bytelength = val.Length * 2;
						Buffer.BlockCopy(val, 0, writeInfo.buffer, offset, bytelength);
						writeInfo.isDirty = true;
						break;
					}
					case DataType.Byte:
					{
						for (int index = 0; index < val.Length; index++)
						{
							bval[index] = (byte)val[index];
						}
						bytelength = val.Length;
						Buffer.BlockCopy(bval, 0, writeInfo.buffer, offset, bytelength);
						writeInfo.isDirty = true;
						break;
					}
					default:
						throw new NotSupportedException("SetSignalValue(IStorageSignal signal, short[] val) only supports integer data types");
				}
			}
		}

		/// <summary>
		/// For a Short group the value is cast through ushort, keeping its low 16 bits; for Byte
		/// only the low 8 bits are kept.
		/// </summary>
		public void SetSignalValue(IStorageSignal signal, int val)
		{
			lock (this)
			{
				int offset = ((DiskSignal)signal).GetOffset(writeInfo.blockEntryNumber);
				byte[] dataPtr = null;

				switch (signal.SignalGroup.DataType)
				{
					case DataType.Int:
					{
						dataPtr = BitConverter.GetBytes(val);
						dataPtr.CopyTo(writeInfo.buffer, offset);
						writeInfo.isDirty = true;
						break;
					}
					case DataType.Short:
					{
						ushort ldest = (ushort)val;
						dataPtr = BitConverter.GetBytes(ldest);
						dataPtr.CopyTo(writeInfo.buffer, offset);
						writeInfo.isDirty = true;
						break;
					}
					case DataType.Byte:
					{
						byte bdest = (byte)val;
						writeInfo.buffer[offset] = bdest;
						writeInfo.isDirty = true;
						break;
					}
					default:
						throw new NotSupportedException("SetSignalValue(IStorageSignal signal, int val) only supports integer data types");
				}
			}
		}

		/// <summary>
		/// Each int is narrowed per element for Short and Byte groups; for Int the array is copied
		/// as it is.
		/// </summary>
		public void SetSignalValue(IStorageSignal signal, int [] val)
		{
			lock (this)
			{
				int offset = ((DiskSignal)signal).GetOffset(writeInfo.blockEntryNumber);
				int bytelength;
				short[] sval = new short[val.Length];
				byte[] bval = new byte[val.Length];

				switch (signal.SignalGroup.DataType)
				{
					case DataType.Int:
					{
						bytelength = val.Length * 4;
						Buffer.BlockCopy(val, 0, writeInfo.buffer, offset, bytelength);
						writeInfo.isDirty = true;
						break;
					}
					case DataType.Short:
					{
						for (int index = 0; index < val.Length; index++)
						{
							sval[index] = (short)val[index];
						}
						bytelength = val.Length * 2;
						Buffer.BlockCopy(sval, 0, writeInfo.buffer, offset, bytelength);
						writeInfo.isDirty = true;
						break;
					}
					case DataType.Byte:
					{
						for (int index = 0; index < val.Length; index++)
						{
							bval[index] = (byte)val[index];
						}
						bytelength = val.Length;
						Buffer.BlockCopy(bval, 0, writeInfo.buffer, offset, bytelength);
						writeInfo.isDirty = true;
						break;
					}
					default:
						throw new NotSupportedException("SetSignalValue(IStorageSignal signal, int[] val) only supports integer data types");
				}
			}
		}

		/// <summary>
		/// Reads from the block LoadData put in readInfo.buffer; the position inside the block is
		/// the current entry modulo blockSize, so entry 23 with blockSize 10 reads slot 3. Only
		/// Byte groups are accepted here.
		/// </summary>
		public void GetSignalValue(IStorageSignal signal, out byte val)
		{
			lock (this)
			{
				int blockEntryNumber = (int)(readInfo.currentEntryNumber % blockSize);
				int offset = ((DiskSignal)signal).GetOffset(blockEntryNumber);
				DataType data = signal.SignalGroup.DataType;

				switch (data)
				{
					case DataType.Byte:
					{
						val = readInfo.buffer[offset];
						break;
					}
					default:
						throw new NotSupportedException("GetSignalValue(IStorageSignal signal, out byte val) only supports byte data type");
				}
			}
		}

		/// <summary>
		/// The caller's array length sets how many consecutive bytes are read starting at the
		/// signal's offset.
		/// </summary>
		public void GetSignalValue(IStorageSignal signal, ref byte[] val)
		{
			lock (this)
			{
				int blockEntryNumber = (int)(readInfo.currentEntryNumber % blockSize);
				int offset = ((DiskSignal)signal).GetOffset(blockEntryNumber);
				int cnt = val.Length;
				DataType data = signal.SignalGroup.DataType;

				switch (data)
				{
					case DataType.Byte:
					{
						int bytes = 1;

						for (int index = 0; index < cnt; index++)
						{
							val[index] = readInfo.buffer[offset + (bytes * index)];
						}
						break;
					}
					default:
						throw new NotSupportedException("GetSignalValue(IStorageSignal signal, ref byte [] val) only supports byte data type");
				}
			}
		}

		/// <summary>
		/// Int values are narrowed to short and Byte values are widened.
		/// </summary>
		public void GetSignalValue(IStorageSignal signal, out short val)
		{
			lock (this)
			{
				int blockEntryNumber = (int)(readInfo.currentEntryNumber % blockSize);
				int offset = ((DiskSignal)signal).GetOffset(blockEntryNumber);

				switch (signal.SignalGroup.DataType)
				{
					case DataType.Int:
					{
						val = (short)BitConverter.ToInt32(readInfo.buffer, offset);
						break;
					}
					case DataType.Short:
					{
						val = BitConverter.ToInt16(readInfo.buffer, offset);
						break;
					}
					case DataType.Byte:
					{
						val = readInfo.buffer[offset];
						break;
					}
					default:
						throw new NotSupportedException("GetSignalValue(IStorageSignal signal, out short val) only supports integer data types");
				}
			}
		}

		/// <summary>
		/// Fills as many elements as the array holds, stepping through the buffer by the group's
		/// element width of 4, 2 or 1 bytes.
		/// </summary>
		public void GetSignalValue(IStorageSignal signal, ref short[] val)
		{
			lock (this)
			{
				int blockEntryNumber = (int)(readInfo.currentEntryNumber % blockSize);
				int offset = ((DiskSignal)signal).GetOffset(blockEntryNumber);
				int cnt = val.Length;
				switch (signal.SignalGroup.DataType)
				{
					case DataType.Int:
					{
						int bytes = 4;

						for (int index = 0; index < cnt; index++)
						{
							val[index] = (short)BitConverter.ToInt32(readInfo.buffer, offset + (bytes * index));
						}
						break;
					}
					case DataType.Short:
					{
						int bytes = 2;

						for (int index = 0; index < cnt; index++)
						{
							val[index] = BitConverter.ToInt16(readInfo.buffer, offset + (bytes * index));
						}
						break;
					}
					case DataType.Byte:
					{
						int bytes = 1;

						for (int index = 0; index < cnt; index++)
						{
							val[index] = readInfo.buffer[offset + (bytes * index)];
						}
						break;
					}
					default:
						throw new NotSupportedException("GetSignalValue(IStorageSignal signal, ref short [] val) only supports integer data types");
				}
			}
		}

		/// <summary>
		/// Short and Byte values are widened to int; nothing is narrowed here.
		/// </summary>
		public void GetSignalValue(IStorageSignal signal, out int val)
		{
			lock (this)
			{
				int blockEntryNumber = (int)(readInfo.currentEntryNumber % blockSize);
				int offset = ((DiskSignal)signal).GetOffset(blockEntryNumber);

				switch (signal.SignalGroup.DataType)
				{
					case DataType.Int:
					{
						val = BitConverter.ToInt32(readInfo.buffer, offset);
						break;
					}
					case DataType.Short:
					{
						val = BitConverter.ToInt16(readInfo.buffer, offset);
						break;
					}
					case DataType.Byte:
					{
						val = readInfo.buffer[offset];
						break;
					}
					default:
						throw new NotSupportedException("GetSignalValue(IStorageSignal signal, out int val) only supports integer data types");
				}
			}
		}

		public void GetSignalValue(IStorageSignal signal, ref int[] val)
		{
			lock (this)
			{
				int blockEntryNumber = (int)(readInfo.currentEntryNumber % blockSize);
				int offset = ((DiskSignal)signal).GetOffset(blockEntryNumber);
				int cnt = val.Length;

				switch (signal.SignalGroup.DataType)
				{
					case DataType.Int:
					{
						int bytes = 4;

						for (int index = 0; index < cnt; index++)
						{
							val[index] = BitConverter.ToInt32(readInfo.buffer, offset + (bytes * index));
						}
						break;
					}
					case DataType.Short:
					{
						int bytes = 2;

						for (int index = 0; index < cnt; index++)
						{
							val[index] = BitConverter.ToInt16(readInfo.buffer, offset + (bytes * index));
						}
						break;
					}
					case DataType.Byte:
					{
						int bytes = 1;

						for (int index = 0; index < cnt; index++)
						{
							val[index] = readInfo.buffer[offset + (bytes * index)];
						}
						break;
					}
					default:
						throw new NotSupportedException("GetSignalValue(IStorageSignal signal, ref int [] val) only supports integer data types");
				}
			}
		}

		/// <summary>
		/// Random-access mode: reports the oldest and newest recorded time. Newest is the last
		/// closed entry of a partly filled write block if there is one, otherwise the newest
		/// descriptor's time, extrapolated to the last full record in the data file unless that
		/// descriptor is a block end. Returns true with both times 0, or both equal to oldest, when
		/// there are no descriptors.
		/// </summary>
		public bool GetTimes(out long oldestTime, out long newestTime)
		{
			RequireRandomAccess(true);
			long descriptorEntryNumber;
			IDataDescriptor descriptor;

			bool endOfData = descriptorReadWrite.GetOldestDescriptor(out descriptor, out oldestTime,
				out descriptorEntryNumber);
			if (endOfData)
			{
				newestTime = oldestTime = 0;
				return true;
			}
			if (descriptorEntryNumber > 0)
			{
				// Then the first fixed time wasn't stored in interval 0 so it should be put back
				// to 0
				oldestTime = 0;
			}
			if (writeInfo.blockEntryNumber > 0)
			{
				// Last block is not complete - return time of last entry
				newestTime = ((writeInfo.currentBlockNumber * blockSize + (writeInfo.blockEntryNumber - 1)) -
					writeInfo.fixedEntryNumber) * PeriodTime + writeInfo.fixedTime;
			}
			else
			{
				long fixedEntryNumber;
				endOfData = descriptorReadWrite.GetNewestDescriptor(out descriptor, out newestTime,
					out fixedEntryNumber);
				if (endOfData)
				{
					newestTime = oldestTime;
					return true;
				}
				if (descriptor.Type != BlockEndDescriptor.DescriptorType)
				{
					// If the newest descriptor is at entry 100 with time 5000, a 2640-byte file
					// with recordSize 24 holds 110 entries, so the last is entry 109 and with
					// period 20 the time is 5000 + 9 * 20 = 5180.
					long fileLength = dataFileStream.Length;
					long entryCount = fileLength / recordSize;
					newestTime = newestTime + (entryCount - 1 - fixedEntryNumber) * PeriodTime;
				}
			}
			return false;
		}

		/// <summary>
		/// Writes a fixed-time descriptor anchored at the current write entry only when the time
		/// does not follow the previous call by exactly one period, or when CloseBlock has started
		/// a new block. With period 10 and a previous time of 1000, 1010 writes nothing while 1025
		/// writes an anchor.
		/// </summary>
		public void SetTime(long time)
		{
			// Set time if is has changed or a new block has been started
			if (writeInfo.newBlock || time != lastSetTime + PeriodTime)
			{
				writeInfo.fixedEntryNumber = writeInfo.currentBlockNumber * blockSize +
					writeInfo.blockEntryNumber;
				writeInfo.fixedTime = time;

				IDataDescriptor descriptor = new FixedTimeDescriptor(DataDescriptorCategory.Recording,
					0, 0);
				WriteDescriptor(descriptor, time, writeInfo.fixedEntryNumber);
				writeInfo.newBlock = false;
			}
			lastSetTime = time;
		}

		/// <summary>
		/// Ends the current record: once anything has been set in the block the entry index
		/// advances, and on reaching blockSize the full block is appended. isDirty is cleared only
		/// by WriteBlock, so after the first value in a block every CloseRecord advances the index.
		/// </summary>
		public void CloseRecord()
		{
			lock(this)
			{
				// Close current record
				if (writeInfo.isDirty)
				{
					writeInfo.blockEntryNumber++;
					if (writeInfo.blockEntryNumber == blockSize)
					{
						WriteBlock();
					}
				}
			}
		}

		#endregion

		#region IStorageIORecord Members

		/// <summary>
		/// Mutable struct held in a field and changed in place as readInfo.x; copying it into a
		/// local and changing the copy would leave the field untouched.
		/// </summary>
		private struct ReadInfo
		{
			public long currentPosition;

			/// <summary>
			/// Number of the disk block held in buffer, or -1 when the buffer holds none or holds
			/// write-buffer data.
			/// </summary>
			public long currentBlockNumber;
			public byte [] buffer;

			/// <summary>
			/// Single push-back slot used by InternalReadDescriptor and UnreadDescriptor; null
			/// means empty.
			/// </summary>
			public IDataDescriptor	unreadDescriptor;
			public long unreadTime;
			public long unreadEntryNumber;

			public IDataDescriptorCollection	currentDataDescriptors;
			public long	currentTime;
			/// <summary>
			/// Shared by the sequential methods and the random-access methods, so both modes
			/// advance the same counter.
			/// </summary>
			public long currentEntryNumber;
			/// <summary>
			/// Set by LoadData when the current entry carries a block-end descriptor; NextRecord
			/// then skips the rest of that block.
			/// </summary>
			public bool	blockEnd;
			public bool currentTimeFixed;
			/// <summary>
			/// Read anchor: the entry number and time of the last fixed-time point, from which
			/// LoadData and Read derive each entry's time.
			/// </summary>
			public long	fixedEntryNumber;
			public long	fixedTime;
		};
		private ReadInfo readInfo = new ReadInfo();

		private struct WriteInfo
		{
			public long	currentBlockNumber;		// For skipping into incomplete blocks
			/// <summary>
			/// Count of entries closed in the current write block; CloseRecord increments it and
			/// WriteBlock resets it to 0.
			/// </summary>
			public int	blockEntryNumber;		// 1, 2, 3 ...
			public long fixedEntryNumber;
			public long fixedTime;
			public byte [] buffer;
			public bool	isDirty;
			/// <summary>
			/// Set by CloseBlock so that the next SetTime writes a new anchor even when the time
			/// follows on evenly.
			/// </summary>
			public bool	newBlock;
			/// <summary>
			/// Time and entry number of the last descriptor written through WriteDescriptor, used
			/// to refuse descriptors that go backwards.
			/// </summary>
			public long	lastDescriptorTime;
			public long lastDescriptorEntryNumber;
		};
		private WriteInfo writeInfo = new WriteInfo();

		/// <summary>
		/// When true, WriteBlock calls Flush after each block so that every finished block is on
		/// disk.
		/// </summary>
		public bool AutoFlush
		{
			get	{ return autoFlush; }
			set { autoFlush = value; }
		}

		/// <summary>
		/// Random-access mode: finishes a partly filled block. It fills every signal's unused slots
		/// from the current entry to blockSize with NoDataByte, writes a block-end descriptor at
		/// the last written entry and appends the block. It does nothing if no value has been set
		/// since the last WriteBlock or no entry has been closed.
		/// </summary>
		public void CloseBlock()
		{
			RequireRandomAccess(true);
			lock(this)
			{
				if(!writeInfo.isDirty)
				{
					// This routine gets called to many times, when user home made loops do readsignaldata and writesignaldata back to back
					// atleast when CloseBlock was in middle of write and read signal data. Causing it to break with file already open.
					return;
				}
				if(writeInfo.blockEntryNumber == 0)
				{
					// Nothing to do
					return;
				}

				// Close any open blockEntries
				if(writeInfo.blockEntryNumber < blockSize)
				{
					for (int groupIndex = 0, count = signalGroups.Count; groupIndex < count; groupIndex++)
					{
						DiskSignalGroup signalGroup = (DiskSignalGroup)signalGroups[groupIndex];

						int signalCount = signalGroup.Signals.Count;
						for (int signalIndex = 0; signalIndex < signalCount; signalIndex++)
						{
							DiskSignal signal = (DiskSignal)signalGroup.Signals[signalIndex];
							int startOffset = signal.GetOffset(writeInfo.blockEntryNumber);
							// The slot of entry blockSize is the end of the signal's region in the
							// block, so the range from the current entry's slot up to it covers
							// exactly the unwritten entries.
							int endOffset = signal.GetOffset(blockSize);
							for (int index = startOffset; index < endOffset; index++)
							{
								writeInfo.buffer[index] = NoDataByte;
							}
						}
					}
				}

				// Write block ending
				long entryNumber = (writeInfo.currentBlockNumber * blockSize + writeInfo.blockEntryNumber - 1);
				long time = (entryNumber - writeInfo.fixedEntryNumber) *
					PeriodTime + writeInfo.fixedTime;
				IDataDescriptor descriptor = new BlockEndDescriptor(DataDescriptorCategory.Recording,
					0, 0);
				WriteDescriptor(descriptor, time, entryNumber);
				writeInfo.newBlock = true;
				WriteBlock();
			}
		}

		/// <summary>
		/// Random-access mode: returns the time and fixed flag that the last LoadData computed,
		/// without touching the files.
		/// </summary>
		public void GetTime(out long time, out bool timeFixed)
		{
			RequireRandomAccess(true);
			lock(this)
			{
				time = readInfo.currentTime;
				timeFixed = readInfo.currentTimeFixed;
			}	// end lock
		}

		/// <summary>
		/// Reads the located block from disk.
		/// </summary>
		public bool SeekTime(long time, bool seekForward)
		{
			return SeekTime(time, seekForward, true);
		}

		/// <summary>
		/// Random-access mode: lets the descriptor reader position itself for the target time, then
		/// walks descriptors older than the target, tracking the latest anchor and the last block
		/// end. The entry is computed from that anchor, adjusted when it falls after a closed block
		/// or reaches the next anchor, and loaded with LoadData, whose end-of-data flag is
		/// returned.
		/// </summary>
		public bool SeekTime(long time, bool seekForward, bool readFromDisk)
		{
			RequireRandomAccess(true);
			lock(this)
			{
				readInfo.unreadDescriptor = null;
				bool endOfData = descriptorReadWrite.SeekTime(time);
				if (endOfData)
				{
					return endOfData;
				}
				readInfo.fixedEntryNumber = 0;
				readInfo.fixedTime = 0;
				long lastBlockEnd = Int64.MaxValue;
				long startPosition = descriptorReadWrite.Position;
				long currentTime;
				long fixedEntryNumber;
				long currentEntryNumber;
				IDataDescriptor descriptor;
				// A descriptor exactly at the target time is used as the anchor directly and its
				// entry is the result.
				endOfData = InternalReadDescriptor(out descriptor, out currentTime, out fixedEntryNumber);
				if (!endOfData && currentTime == time)
				{
					readInfo.fixedEntryNumber = fixedEntryNumber;
					readInfo.fixedTime = currentTime;
					currentEntryNumber = fixedEntryNumber;
				}
				else
				{
					while (!endOfData && currentTime < time)
					{
						readInfo.fixedEntryNumber = fixedEntryNumber;
						readInfo.fixedTime = currentTime;
						if (descriptor.Type == BlockEndDescriptor.DescriptorType)
						{
							// Save last block end
							lastBlockEnd = fixedEntryNumber;
						}
						endOfData = InternalReadDescriptor(out descriptor, out currentTime, out fixedEntryNumber);
					}	// end while
					// Rounds up to the first entry at or after the target: with anchor time 1000
					// at entry 50, period 20 and target 1050, (50 + 19) / 20 = 3, giving entry 53.
					currentEntryNumber = (time - readInfo.fixedTime + PeriodTime - 1) /
						PeriodTime + readInfo.fixedEntryNumber;
					// Past the last block end there is only padding; seeking forward jumps to the
					// next anchor, or returns true if there is none, and seeking backward lands on
					// the block end entry itself.
					if (currentEntryNumber > lastBlockEnd)
					{
						if (seekForward)
						{
							if (endOfData)
							{
								// There is no forward time
								return true;
							}
							else
							{
								readInfo.fixedEntryNumber = fixedEntryNumber;
								readInfo.fixedTime = currentTime;
								currentEntryNumber = fixedEntryNumber;
							}
						}
						else
						{
							currentEntryNumber = lastBlockEnd;
							// Will not be used
							descriptorReadWrite.Position = startPosition;
							descriptor = null;
						}
					}
					else if (!endOfData && currentEntryNumber >= fixedEntryNumber)
					{
						if (seekForward)
						{
							readInfo.fixedEntryNumber = fixedEntryNumber;
							readInfo.fixedTime = currentTime;
							currentEntryNumber = readInfo.fixedEntryNumber;
						}
						else if (fixedEntryNumber <= 0)
						{
							// Cannot seek backwards in front of start of recording
							return true;
						}
						else
						{
							currentEntryNumber = fixedEntryNumber - 1;
							descriptorReadWrite.Position = startPosition;
							descriptor = null;
						}
					}
				}
				// The first descriptor not consumed by the walk is pushed back so LoadData can
				// apply it when its entry comes up.
				if (!endOfData && descriptor != null)
				{
					UnreadDescriptor(descriptor, currentTime, fixedEntryNumber);
				}
				readInfo.currentEntryNumber = currentEntryNumber;
				return LoadData(readFromDisk);
			}	// end lock
		}
		
		/// <summary>
		/// Switches the recording into random-access mode until Close, resets the read cursor and
		/// anchor, moves the descriptor reader to the first data descriptor and loads entry 0. The
		/// end-of-data result of LoadData is not returned.
		/// </summary>
		public void Rewind()
		{
			randomAccess = true;
			lock(this)
			{
				readInfo.currentEntryNumber = 0;
				readInfo.unreadDescriptor = null;
				readInfo.fixedEntryNumber = 0;
				readInfo.fixedTime = 0;
				descriptorReadWrite.Position = descriptorReadWrite.OldestDescriptorPosition;
				LoadData();
			}	// end lock
		}

		/// <summary>
		/// Advances the read cursor one entry, or, when the current entry ended a block, to the
		/// start of the next block. With blockSize 10 and entry 36 that is 10 - 6 = 4 entries,
		/// giving 40. Returns LoadData's end-of-data flag.
		/// </summary>
		public bool NextRecord()
		{
			lock(this)
			{
				// Assumptions called from signal group: 1) blockEnd descriptor always preceed fixed time descriptor
				if (readInfo.blockEnd)
				{
					int count = blockSize - (int)(readInfo.currentEntryNumber % blockSize);
					readInfo.currentEntryNumber += count;
				}
				else
				{
					readInfo.currentEntryNumber++;
				}
				return LoadData();
			}	// end lock
		}

		#endregion

		/// <summary>
		/// Set by any write so that Close stamps both files with a new last-write time.
		/// </summary>
		private bool	isModified = false;
		private SignalGroupCollection	signalGroups = null;
		private bool	isCreated = false;	// false or open
		/// <summary>
		/// Entries per block; 1 unless changed through BlockSize before CreateEnd or read from the
		/// file on open.
		/// </summary>
		private int		blockSize = 1;

		/// <summary>
		/// Path, mode, access and share are kept so that Flush can reopen the data file with the
		/// same settings.
		/// </summary>
		internal FileStream dataFileStream;
		internal string	dataFilePath;
		internal FileMode dataFileMode;
		internal FileAccess dataFileAccess;
		internal FileShare dataFileShare;

		/// <summary>
		/// Time passed to the previous SetTime call; a new anchor is written when the next time is
		/// not exactly one period later.
		/// </summary>
		private long	lastSetTime = 0;
		private bool	autoFlush = false;
		private bool	randomAccess = false;	// To assure proper use with random access for ReadData ...
		private DescriptorReadWrite descriptorReadWrite;

		private bool		useDataChecksum;
		private TimeAxisDescriptor	timeAxisDescriptor;
		/// <summary>
		/// Fill byte that CloseBlock writes into every slot of a block that was not given a value.
		/// </summary>
		public const byte NoDataByte = 0x66;
		/// <summary>
		/// Bytes per entry across all groups, computed in InternalOpen and CreateEnd and used for
		/// block positions and buffer sizes.
		/// </summary>
		private int			recordSize;
	}
}
