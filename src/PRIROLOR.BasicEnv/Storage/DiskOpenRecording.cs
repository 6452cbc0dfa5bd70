/*
 * Reads and writes a recording kept as two files in a device directory: Recording.recdesc holds
 * descriptors through DescriptorReadWrite, and Recording.recdata holds fixed-size entry records
 * grouped into blocks of blockSize entries. To create a recording, construct it with
 * FileMode.Create, add signal groups, set the block size and time axis, and then call CreateEnd,
 * which writes the structure descriptors and creates both files; FileMode.Open instead reads the
 * structure back and opens the data file for reading. One set of instance state serves two modes:
 * sequential calls such as Read, ReadData, WriteData, ReadParameter and WriteParameter need
 * randomAccess false, while block calls such as CloseBlock, SeekTime, NextRecord and GetTimes need
 * the random-access mode that only Rewind turns on. readInfo and writeInfo are the read and write
 * cursors; each holds a block buffer and a fixed time/entry pair, and an entry's time is (entry -
 * fixedEntry) * PeriodTime + fixedTime.
 */
using System;
using System.IO;
using System.Collections;

using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;

using PRIROLOR.Platform.Data;

using DebugPrint = PRIROLOR.BasicEnv.DebugTraces.DebugPrint;
using File = PRIROLOR.Platform.Utility.DotNETExtensions.System.IO.File;
using FileStreamWin32 = PRIROLOR.Platform.Utility.DotNETExtensions.System.IO.FileStreamWin32;
using DescriptorReadWrite = PRIROLOR.Platform.Storage.DescriptorReadWrite;

namespace PRIROLOR.BasicEnv.Storage
{
	/// <summary>
	/// DiskOpenRecording encapsulates an OpenNode containing a DiskRecording
	/// </summary>
	public class DiskOpenRecording : DiskOpenDirectoryNode, IStorageOpenRecording
	{
		/// <summary>
		/// Read-side cursor: the block of records now in buffer, one pushed-back descriptor, the
		/// descriptors that apply to the current entry, and the fixed time/entry anchor from which
		/// the current entry's time is derived.
		/// </summary>
		struct ReadInfo
		{
			public long currentPosition;			// used by DescriptorReadWrite
			/// <summary>
			/// -1 means no disk block is held in buffer; LoadData reads from disk only when the
			/// block it needs differs from this number, so setting it to -1 forces the next load to
			/// read again.
			/// </summary>
			public long currentBlockNumber;
			public byte[] buffer;
			/// <summary>
			/// Single pushback slot, filled by UnreadDescriptor; InternalReadDescriptor hands it
			/// out before reading the file again, and SeekTime and Rewind clear it.
			/// </summary>
			public IDataDescriptor unreadDescriptor;
			public long unreadTime;
			public long unreadEntryNumber;
			/// <summary>
			/// Refilled by LoadData for every entry with the descriptors at exactly that entry,
			/// apart from type 3 and type 5 ones; GetChangedDataDescriptors returns this same
			/// collection object.
			/// </summary>
			public IDataDescriptorCollection currentDataDescriptors;
			public long currentTime;
			public long currentEntryNumber;
			/// <summary>
			/// Set by LoadData when a type 5 descriptor sits at the current entry; NextRecord then
			/// jumps to the first entry of the next block instead of stepping by one.
			/// </summary>
			public bool blockEnd;
			/// <summary>
			/// True when a type 3 descriptor was found at the current entry; GetTime reports it
			/// next to currentTime.
			/// </summary>
			public bool currentTimeFixed;
			/// <summary>
			/// Together with fixedTime, the anchor for time: with fixedEntryNumber 10, fixedTime
			/// 5000 and PeriodTime 100, entry 13 gets 5000 + 3 * 100 = 5300.
			/// </summary>
			public long fixedEntryNumber;
			public long fixedTime;
		}

		
		/// <summary>
		/// Write-side cursor: the block being filled in buffer, the next free entry slot in it, and
		/// the anchor used to time written descriptors.
		/// </summary>
		struct WriteInfo
		{
			/// <summary>
			/// The entry being written is currentBlockNumber * blockSize + blockEntryNumber; after
			/// opening for read both are -1, so LoadData never matches a read block to the write
			/// buffer.
			/// </summary>
			public long currentBlockNumber;
			public int blockEntryNumber;
			/// <summary>
			/// Moved by SetTime to the entry and time of each discontinuity; GetTimes, CloseBlock
			/// and WriteDescriptor(descriptor) all compute times from it.
			/// </summary>
			public long fixedEntryNumber;
			public long fixedTime;
			public byte[] buffer;
			/// <summary>
			/// Set by every SetSignalValue overload and cleared only by WriteBlock; CloseRecord and
			/// CloseBlock do nothing while it is false.
			/// </summary>
			public bool isDirty;
			/// <summary>
			/// Set by CloseBlock, so the first SetTime after a block is closed always writes a
			/// fixed-time descriptor even when the time continues the period.
			/// </summary>
			public bool newBlock;
			/// <summary>
			/// Both start at long.MinValue, so the first WriteDescriptor always passes the ordering
			/// check.
			/// </summary>
			public long lastDescriptorTime;
			public long lastDescriptorEntryNumber;
		}

		/// <summary>
		/// Written into the recording structure descriptor; ReadStructureDescriptors refuses a file
		/// with any other value.
		/// </summary>
		const int RecordingVersion = 1;
		/// <summary>
		/// CloseBlock fills the unused entry slots of every signal in a partial block with this
		/// byte.
		/// </summary>
		public const byte NoDataByte = 102;			// 'f'
		/// <summary>
		/// Set by every write path; when true, Close stamps both files with the current system
		/// time.
		/// </summary>
		bool isModified;

		/// <summary>
		/// Also the number of entries moved per ReadData or WriteData call; on open it is
		/// overwritten from the structure descriptor, and Read works only when it is 1.
		/// </summary>
		int blockSize = 1;						// The number of records per block

		SignalGroupCollection signalGroups;
		/// <summary>
		/// Becomes true at the end of CreateEnd or InternalOpen; from then on signal groups can no
		/// longer be added.
		/// </summary>
		bool isCreated;
		/// <summary>
		/// Bytes of one entry across all groups: the sum of type size * signals * array elements.
		/// One double group with 3 signals and dimensions {2} gives 8 * 3 * 2 = 48.
		/// </summary>
		int recordSize;

		/// <summary>
		/// Only carried between the structure descriptor and this field; nothing else here reads
		/// it.
		/// </summary>
		bool useDataChecksum;
		
		/// <summary>
		/// Holds period, start time, time zone and daylight-saving flag; it is written as the
		/// second structure descriptor and the PeriodTime, StartTime, TimeZone and
		/// UseDaylightSaving properties read and write it.
		/// </summary>
		TimeAxisDescriptor timeAxisDescriptor;

		ReadInfo readInfo = new ReadInfo();
		WriteInfo writeInfo = new WriteInfo();
		/// <summary>
		/// SetTime compares each new time with this plus PeriodTime; it starts at 0.
		/// </summary>
		long lastSetTime;			// last time passed to Recording.SetTime()
		/// <summary>
		/// When true, WriteBlock flushes both files after every block it writes.
		/// </summary>
		bool autoFlush;

		/// <summary>
		/// null means the recording is not open; Close returns early in that case, which makes
		/// repeated Close calls do nothing.
		/// </summary>
		internal FileStreamWin32 dataFileStream;
		internal string	dataFilePath;
		internal FileMode	dataFileMode;
		internal FileAccess dataFileAccess;
		internal FileShare	dataFileShare;

		/// <summary>
		/// Reader and writer for Recording.recdesc; it is created by InternalOpen or CreateEnd and
		/// set to null by Close.
		/// </summary>
		DescriptorReadWrite descriptorReadWrite;
		
		/// <summary>
		/// Set only by Rewind and cleared by Close; RequireRandomAccess compares each caller's need
		/// with it.
		/// </summary>
		bool randomAccess;

		/// <summary>
		/// Writes, all at time 0 and entry 0, the recording structure descriptor, then the time
		/// axis descriptor, then for each group in order a group structure descriptor with its
		/// signal names and bytes per signal, followed by a data type descriptor.
		/// ReadStructureDescriptors expects the first two in exactly this order.
		/// </summary>
		private void WriteStructureDescriptors()
		{
			int numberOfGroups = signalGroups.Count;

			RecordingStructureDescriptor recordingStructureDescriptor = new
				RecordingStructureDescriptor(
				DataDescriptorCategory.Recording,
				0,
				0,
				RecordingVersion,
				useDataChecksum,
				numberOfGroups,
				blockSize);

			descriptorReadWrite.WriteDescriptor(
				recordingStructureDescriptor,
				0L,
				0L);

			descriptorReadWrite.WriteDescriptor(
				timeAxisDescriptor,
				0L,
				0L);

			for (int group = 0; group < numberOfGroups; group++)
			{
				IStorageSignalGroup signalGroup = signalGroups[group];
				
				ISignalCollection signals = signalGroup.Signals;

				int numberOfSignals = signals.Count;
		
				int[] dimensions = signalGroup.Dimensions;

				// dimensions determines number of array elements
				int numberOfDimensions = dimensions.Length;
				// Product of all dimensions; an empty dimensions array leaves it at 1, so a scalar
				// group stores one element per signal. Dimensions {3, 4} give 12.
				int numberOfArrayElements = 1;
				for (int index = 0; index < numberOfDimensions; index++)
					numberOfArrayElements *= dimensions[index];

				// size in bytes of an element in a bus used for this data type
				int sizeOfDataType = DataFormatUtil.SizeOfDataType(signalGroup.DataType);

				// size in bytes of all array elements of a signal in this signal group
				int sizeOfSignals = sizeOfDataType * numberOfArrayElements;
				
				// The group's position in signalGroups is written as its index; descriptors later
				// refer back to groups by this index.
				GroupStructureDescriptor groupStructureDescriptor = new
					GroupStructureDescriptor(
					signalGroup.Name,
					DataDescriptorCategory.SignalGroup,
					group,
					0,
					numberOfSignals,
					sizeOfSignals);

				// Signal names are stored by position, so signal order in the group must stay
				// stable between writing and reading.
				for (int index = 0; index < numberOfSignals; index++)
					groupStructureDescriptor.AddSignalName(index, signals[index].Name);

				descriptorReadWrite.WriteDescriptor(
					groupStructureDescriptor,
					0L,
					0L);

				DataTypeDescriptor dataTypeDescriptor = new
					DataTypeDescriptor(
					DataDescriptorCategory.SignalGroup,
					group,
					0,
					signalGroup.DataType,
					dimensions);

				descriptorReadWrite.WriteDescriptor(
					dataTypeDescriptor,
					0L,
					0L);
			}
			// Marks the files modified, so Close updates their last-write time.
			isModified = true;
		}

		/// <summary>
		/// Reads the first two descriptors: the first must have Type 0 and gives version, checksum
		/// flag, entries per block and group count, and the second must have Type 2 and becomes
		/// timeAxisDescriptor. It then builds one DiskSignalGroup per group, giving each
		/// descriptorReadWrite and the time axis period and start.
		/// </summary>
		private void ReadStructureDescriptors()
		{
			long descriptorTime;
			long entryNumber;

			IDataDescriptor descriptor;
			descriptorReadWrite.ReadDescriptor(out descriptor, out descriptorTime, out entryNumber);

			// A file that starts with any other descriptor type is rejected before anything is
			// cast.
			if (descriptor.Type != 0)
				throw new ArgumentException("RecordingStructure descriptor expected, found: " + descriptor.Name);

			int recordingVersion = ((RecordingStructureDescriptor) descriptor).RecordingVersion;

			// Only the version this class writes can be read back; any other number throws.
			if (recordingVersion != RecordingVersion)
				throw new InvalidOperationException("Recording: Cannot read a recording with version " + recordingVersion.ToString());

			useDataChecksum = ((RecordingStructureDescriptor) descriptor).UseDataChecksum;

			// Replaces any BlockSize set before opening, because the data file layout depends on
			// the stored value.
			blockSize = ((RecordingStructureDescriptor) descriptor).EntriesPerBlock;

			int numberOfGroups = ((RecordingStructureDescriptor) descriptor).NumberOfGroups;

			descriptorReadWrite.ReadDescriptor(out descriptor, out descriptorTime, out entryNumber);

			if (descriptor.Type != 2)
				throw new ArgumentException("TimeAxis descriptor expected, found: " + descriptor.Name);

			timeAxisDescriptor = (TimeAxisDescriptor) descriptor;

			for (int group = 0; group < numberOfGroups; group++)
			{
				// Each group is handed the shared descriptor reader, which by now stands right
				// after the time axis descriptor.
				DiskSignalGroup signalGroup = new
					DiskSignalGroup(
					this,
					descriptorReadWrite,
					timeAxisDescriptor.PeriodTime,
					timeAxisDescriptor.StartTime);

				signalGroups.Add(signalGroup);
			}
		}

		/// <summary>
		/// With FileMode.Create only empty state is set up, and the caller must add groups and then
		/// call CreateEnd; with FileMode.Open the existing files are read at once. Any other mode
		/// throws ArgumentOutOfRangeException.
		/// </summary>
		public DiskOpenRecording(IStorageRecording recording, FileAccess access, FileMode fileMode) :
			base ((DiskDirectoryNode) recording, access)
		{
			signalGroups = new SignalGroupCollection();

			isCreated = false;
			useDataChecksum = false;

			// The struct's collection has to be created here, since readInfo starts with all
			// fields at their default values.
			readInfo.currentDataDescriptors = new DataDescriptorCollection();
			timeAxisDescriptor = new TimeAxisDescriptor(DataDescriptorCategory.Recording, 0, 0,
				DateTime.MinValue, -1, false, 0L);

			switch (fileMode)
			{
				case FileMode.Open				: InternalOpen(access); break;
				case FileMode.Create			: break;
				default							: throw new ArgumentOutOfRangeException("fileMode", 
					string.Format("DiskOpenRording constructor. FileMode: '{0}' must be create or open", fileMode.ToString()));
			}
		}

		/// <summary>
		/// Opens an existing recording for reading: reads the structure, adds up recordSize,
		/// assigns signal offsets, opens the data file and resets both cursors. Any access other
		/// than FileAccess.Read throws before any file is touched.
		/// </summary>
		private void InternalOpen(FileAccess access)
		{
			lock (this)
			{
				if (access != FileAccess.Read)
					throw new ArgumentOutOfRangeException("access", 
						string.Format("OpenRecording.InternalOpen: Currently only read access is possible - specified access is: '{0}'", 
						access.ToString()));
				
				// construct file path of recording structure file "Recording.recdesc"
				string recordingStructureFilePath = Path.Combine(((DiskDevice)Node.Device).DevicePath + Node.FullPath, "Recording.recdesc");

				// Opening here requires Recording.recdesc to exist, since FileMode.Open is used.
				descriptorReadWrite = new DescriptorReadWrite(recordingStructureFilePath, FileMode.Open, access);
				if (descriptorReadWrite == null)
					throw new IOException("DiskRecording.Open: Could not open '" + recordingStructureFilePath + "'");

				// Fills signalGroups, blockSize and timeAxisDescriptor, and leaves the descriptor
				// reader just past the time axis descriptor.
				ReadStructureDescriptors();
					
				int numberOfGroups = signalGroups.Count;
				// Passed by ref to every group in turn, so whatever value one group's
				// InitializeOffsets leaves it at is what the next group starts from.
				int blockNumber = 0;
				recordSize = 0;
			
				for (int index = 0; index < numberOfGroups; index++)
				{
					DiskSignalGroup signalGroup = (DiskSignalGroup) signalGroups[index];

					int numberOfSignals = signalGroup.Signals.Count;

					// number of array elements
					int numberOfDimensions = signalGroup.Dimensions.Length;
					int numberOfArrayElements = 1;
					for (int i = 0; i < numberOfDimensions; i++)
						numberOfArrayElements *= signalGroup.Dimensions[i];

					// size in bytes of every bus element allocated for signals in this signal group
					recordSize += DataFormatUtil.SizeOfDataType(signalGroup.DataType) * numberOfSignals * numberOfArrayElements;

					// Offsets must be assigned before any GetOffset call in the SetSignalValue or
					// GetSignalValue overloads.
					signalGroup.InitializeOffsets(blockSize, ref blockNumber);
				}

				// construct file path of the data file
				dataFilePath = Path.Combine(((DiskDevice)Node.Device).DevicePath + Node.FullPath, "Recording.recdata");

				// for now always open data files read-only
				dataFileMode = FileMode.Open;
				// Only Read reaches this point, so the share mode below always ends up as
				// FileShare.Read.
				dataFileAccess = access;
				
				switch (dataFileAccess)
				{
					case FileAccess.Read			: dataFileShare = FileShare.Read; break;
					case FileAccess.ReadWrite		: dataFileShare = FileShare.ReadWrite; break;
					case FileAccess.Write			: dataFileShare = FileShare.Write; break;
				}

				// Opened with a 4096-byte buffer; data is read one block at a time into
				// readInfo.buffer.
				dataFileStream = new FileStreamWin32(dataFilePath, dataFileMode, dataFileAccess, dataFileShare, 4096);
				if (dataFileStream == null)
					throw new IOException("DiskRecording.Open: Could not open '" + dataFilePath + "'");
				
				// -1 block and slot keep LoadData from ever taking its write-buffer branch on a
				// recording opened for reading.
				writeInfo.currentBlockNumber = -1; 
				writeInfo.blockEntryNumber = -1; 
				writeInfo.fixedEntryNumber = 0;
				writeInfo.fixedTime = 0;
				writeInfo.lastDescriptorTime = long.MinValue;
				writeInfo.lastDescriptorEntryNumber = long.MinValue;
				writeInfo.newBlock = false;

				readInfo.unreadDescriptor = null;
				readInfo.currentEntryNumber = 0;
				readInfo.fixedEntryNumber = 0;
				readInfo.fixedTime = 0;
				readInfo.currentBlockNumber = -1;

				// One full block: recordSize * blockSize bytes, for example 48 * 10 = 480.
				readInfo.buffer = new byte[recordSize * blockSize];
				// Data descriptors start right after the structure descriptors;
				// OldestDescriptorPosition is where Rewind and GetFixedTimes go back to.
				readInfo.currentPosition = descriptorReadWrite.Position;
				descriptorReadWrite.OldestDescriptorPosition = readInfo.currentPosition;

				isCreated = true;
				isModified = false;
			}
		}

		/// <summary>
		/// Completes a recording set up with FileMode.Create: assigns offsets, pushes the
		/// recording's period and start time to every group's time axis, recreates
		/// Recording.recdesc, writes the structure descriptors, creates Recording.recdata and
		/// allocates one-block read and write buffers. After this IsCreated is true and groups can
		/// no longer be added.
		/// </summary>
		public void CreateEnd()
		{
			lock (this)
			{
				if (signalGroups == null)
				{
					throw new InvalidOperationException("Cannot create empty recording");
				}

				// Threaded by ref through the groups in order, as in InternalOpen, so offsets are
				// assigned the same way on create and on open.
				int blockNumber = 0;			

				int numberOfGroups = signalGroups.Count;

				long period = ((ISignalGroup) signalGroups[0]).TimeAxis.PeriodTime;
				for (int index = 0; index < numberOfGroups; index++)
				{
					((DiskSignalGroup) signalGroups[index]).InitializeOffsets(blockSize, ref blockNumber);

					// Each group's time axis takes the recording-wide values, so all groups share
					// one period and start time.
					IStorageTimeAxis timeAxis = (IStorageTimeAxis) ((ISignalGroup) signalGroups[index]).TimeAxis;

					timeAxis.PeriodTime = timeAxisDescriptor.PeriodTime;
					timeAxis.StartTime = timeAxisDescriptor.StartTime;
				}

				// construct file path of recording structure file "Recording.recdesc"
				string recordingStructureFilePath = Path.Combine(((DiskDevice)Node.Device).DevicePath + Node.FullPath, "Recording.recdesc");

				// delete structure file to remove any previous data
				if (File.Exists(recordingStructureFilePath))
					File.Delete(recordingStructureFilePath);

				// FileMode.Create with ReadWrite, so the same object later appends data
				// descriptors and reads them back.
				descriptorReadWrite = new DescriptorReadWrite(recordingStructureFilePath, FileMode.Create, FileAccess.ReadWrite);
				if (descriptorReadWrite == null)
					throw new IOException("DiskRecording.Create: Could not create '" + recordingStructureFilePath + "'");

				// write all the other descriptors
				WriteStructureDescriptors();

				// construct file path of the data file, open it for read-write
				dataFilePath = Path.Combine(((DiskDevice)Node.Device).DevicePath + Node.FullPath, "Recording.recdata");
				// The data file is recreated from empty and opened for reading and writing with a
				// 32768-byte buffer.
				dataFileMode = FileMode.Create;
				dataFileAccess = FileAccess.ReadWrite;
				dataFileShare = FileShare.ReadWrite;

				// construct data file
				dataFileStream = new FileStreamWin32(dataFilePath, dataFileMode, dataFileAccess, dataFileShare, 32768);

				readInfo.unreadDescriptor = null;
				readInfo.currentEntryNumber = 0;
				readInfo.fixedEntryNumber = 0;
				readInfo.fixedTime = 0;
				readInfo.currentBlockNumber = -1;

				// The write cursor starts at block 0, slot 0, so LoadData serves entries of this
				// block from writeInfo.buffer until the block is written.
				writeInfo.blockEntryNumber = 0;
				writeInfo.currentBlockNumber = 0;
				writeInfo.fixedEntryNumber = 0;
				writeInfo.fixedTime = 0;
				// Reset so the first WriteDescriptor after creation passes the ordering check.
				writeInfo.lastDescriptorTime = long.MinValue;
				writeInfo.lastDescriptorEntryNumber = long.MinValue;
				writeInfo.newBlock = false;

				// Same formula as in InternalOpen; both must agree, or block positions in the data
				// file would differ between writing and reading.
				recordSize = 0;
				for (int index = 0; index < numberOfGroups; index++)
				{
					IStorageSignalGroup signalGroup = signalGroups[index];

					int numberOfSignals = signalGroup.Signals.Count;

					// number of array elements
					int numberOfDimensions = signalGroup.Dimensions.Length;
					int numberOfArrayElements = 1;
					for (int i = 0; i < numberOfDimensions; i++)
						numberOfArrayElements *= signalGroup.Dimensions[i];

					// size in bytes of a record with single entry
					recordSize += DataFormatUtil.SizeOfDataType(signalGroup.DataType) * numberOfSignals * numberOfArrayElements;
				}

				try
				{
					// allocate buffer for all records in a block
					writeInfo.buffer = new byte[recordSize * blockSize];
					writeInfo.isDirty = false;

					// allocate buffer for reading whole block
					readInfo.buffer = new byte[recordSize * blockSize];
					// Reading starts at the current end of the descriptor file, so reads see only
					// descriptors added after the structure ones.
					readInfo.currentPosition = descriptorReadWrite.Length;
					descriptorReadWrite.OldestDescriptorPosition = readInfo.currentPosition;
					// Pushes the structure descriptors to disk before any data is written.
					descriptorReadWrite.Flush();
				}
				catch (Exception e)
				{
					// The exception message goes to the debug trace before the exception is
					// rethrown to the caller.
					DebugPrint.Trace(e.Message);
					throw e;
				}
				// From here CreateSignalGroup and AddSignalGroup throw, and isModified makes Close
				// stamp the files.
				isCreated = true;
				isModified = true;
			}
		}

		/// <summary>
		/// Returns at once when no data file is open. In random-access mode it first calls
		/// CloseBlock, so a partly filled block is padded and written with a block-end descriptor.
		/// It then closes the groups, the descriptor file, the data file and the base node, and, if
		/// anything was written, sets both files' last-write time to the current system time. The
		/// finally block clears the handles and randomAccess even when a step throws.
		/// </summary>
		public override void Close()
		{
			lock (this)
			{
				if (dataFileStream == null)
					return;

				try
				{
					// CloseBlock itself requires random access, so it is only called in that mode.
					if (randomAccess)
						CloseBlock();		// seeks to end of data

					// dispose signal groups first
					if (signalGroups != null)
					{
						int numberOfGroups = signalGroups.Count;
						for (int group = 0; group < numberOfGroups; group++)
							signalGroups[group].Close();
					}
					// After Close, SignalGroups returns an empty collection.
					signalGroups = new SignalGroupCollection();

					if (descriptorReadWrite != null)
						descriptorReadWrite.Close();

					if (dataFileStream != null)
						dataFileStream.Close();

					base.Close();

					if (isModified)
					{
						// The time stamp is taken after the files are closed, so later flushes do
						// not overwrite it.
						DateTime now = Platform.Utility.Win32.Time.GetSystemDateTime();
						string descFilePath = Path.Combine(((DiskDevice)Node.Device).DevicePath + Node.FullPath, "Recording.recdesc");
						string dataFilePath = Path.Combine(((DiskDevice)Node.Device).DevicePath + Node.FullPath, "Recording.recdata");

						File.SetLastWriteTimeBkUtc(descFilePath, now);
						File.SetLastWriteTimeBkUtc(dataFilePath, now);
					}
				}
				finally
				{
					descriptorReadWrite = null;

					dataFileStream = null;

					randomAccess = false;
				}
			}
		}

		/// <summary>
		/// Runs Close only once, guarded by the disposed flag, and calls base.Dispose even when
		/// Close throws.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!this.disposed)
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
					base.Dispose(disposing);
				}
			}
		}

		/// <summary>
		/// Adds a new, empty group; this is only possible before CreateEnd or before an open has
		/// completed.
		/// </summary>
		public IStorageSignalGroup CreateSignalGroup(string name)
		{
			if (isCreated)
				throw new InvalidOperationException("Cannot add signal group to already created recording");

			DiskSignalGroup signalGroup = new DiskSignalGroup(this, name);
			signalGroups.Add(signalGroup);

			return signalGroup;
		}

		/// <summary>
		/// Same rule as CreateSignalGroup, but the new DiskSignalGroup is built from an existing
		/// ISignalGroup.
		/// </summary>
		public IStorageSignalGroup AddSignalGroup(ISignalGroup iSignalGroup)
		{
			if (isCreated)
				throw new InvalidOperationException("Cannot add signal group to already created recording");

			DiskSignalGroup signalGroup = new DiskSignalGroup(this, iSignalGroup);
			signalGroups.Add(signalGroup);

			return signalGroup;
		}

		public IStorageSignalGroupCollection SignalGroups
		{
			get
			{
				return signalGroups; 
			}
		}

		/// <summary>
		/// False when there are no groups or when any group reports itself not configured; true
		/// only when every group is configured.
		/// </summary>
		public bool IsConfigured
		{
			get
			{
				if (signalGroups == null || signalGroups.Count == 0)
					return false;
				int numberOfGroups = signalGroups.Count;
				for (int group = 0; group < numberOfGroups; group++)
					if (!((DiskSignalGroup) signalGroups[group]).IsConfigured)
						return false;

				return true;
			}
		}

		public bool IsCreated
		{
			get
			{
				return isCreated;
			}
		}

		/// <summary>
		/// Has to be set before CreateEnd, which sizes both buffers and the file layout from it;
		/// changing it afterwards leaves those sizes unchanged.
		/// </summary>
		public int BlockSize
		{
			get
			{
				return blockSize;
			}
			set
			{
				blockSize = value;
			}
		}

        /// <summary>
        /// The setter also pushes the value into every group's time axis, so groups added later
        /// only get it through CreateEnd.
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
				int groupCount = signalGroups.Count;
				for (int index = 0; index < groupCount; index++)
					((IStorageTimeAxis) signalGroups[index].TimeAxis).PeriodTime = value;
			}
		}

		/// <summary>
		/// Like PeriodTime, the setter pushes the new start into every existing group's time axis.
		/// </summary>
		public DateTime StartTime
		{
			get
			{
				return timeAxisDescriptor.StartTime; 
			}
			set
			{
				timeAxisDescriptor.StartTime = value; 
				int groupCount = signalGroups.Count;
				for (int index = 0; index < groupCount; index++)
					((IStorageTimeAxis) signalGroups[index].TimeAxis).StartTime = value;
			}
		}

		/// <summary>
		/// Stored only in timeAxisDescriptor; group time axes are not updated.
		/// </summary>
		public BKTimeZone TimeZone
		{
			get
			{
				return timeAxisDescriptor.TimeZone;
			}
			set
			{
				timeAxisDescriptor.TimeZone = value;
			}
		}		
		
		public bool UseDaylightSaving
		{
			get
			{
				return timeAxisDescriptor.UseDaylightSaving;
			}
			set
			{
				timeAxisDescriptor.UseDaylightSaving = value;
			}
		}	

		/// <summary>
		/// Requires random-access mode and then always returns DateTime.MaxValue.
		/// </summary>
		public DateTime EndTime
		{
			get
			{
				RequireRandomAccess(true);

				return DateTime.MaxValue;
			}
		}

		/// <summary>
		/// Returns the pushed-back descriptor first, clearing the slot and returning false;
		/// otherwise reads the next descriptor from the file. A true result means end of the
		/// descriptor file, and every loop in this class stops on it.
		/// </summary>
		private bool InternalReadDescriptor(out IDataDescriptor descriptor, out long time, out long entryNumber)
		{
			lock (this)
			{
				if (readInfo.unreadDescriptor != null)
				{
					descriptor = readInfo.unreadDescriptor;
					time = readInfo.unreadTime;
					entryNumber = readInfo.unreadEntryNumber;

					readInfo.unreadDescriptor = null;
					return false;
				}
				return descriptorReadWrite.ReadDescriptor(out descriptor, out time, out entryNumber);
			}
		}

		/// <summary>
		/// Sequential-mode read that honours a pushed-back descriptor.
		/// </summary>
		public bool ReadDescriptor(out IDataDescriptor descriptor, out long time, out long entryNumber)
		{
			RequireRandomAccess(false);
			return InternalReadDescriptor(out descriptor, out time, out entryNumber);
		}

		/// <summary>
		/// Holds at most one descriptor; a second call before the slot is read throws, so callers
		/// must read before pushing back again.
		/// </summary>
		public void UnreadDescriptor(IDataDescriptor descriptor, long time, long entryNumber)
		{
			lock (this)
			{
				if (readInfo.unreadDescriptor != null)
					throw new InvalidOperationException("Recording: Cannot unread a descriptor twice");

				readInfo.unreadDescriptor = descriptor;
				readInfo.unreadTime = time;
				readInfo.unreadEntryNumber = entryNumber;
			}
		}

		/// <summary>
		/// Appends a descriptor after checking that neither time nor entry number goes backwards;
		/// equal values pass, so several descriptors may share one entry. After time 500 at entry
		/// 5, writing time 400 at entry 6 throws.
		/// </summary>
		public void WriteDescriptor(IDataDescriptor descriptor, long time, long entryNumber)
		{
			lock (this)
			{
				if (time < writeInfo.lastDescriptorTime ||
					entryNumber < writeInfo.lastDescriptorEntryNumber)
				{
					string msg = "DiskRecording.WriteDescriptor: Time or entry number running backwards ({0} < {1} or {2} < {3}, type = {4}";
					throw new InvalidOperationException(string.Format(msg,
						time, writeInfo.lastDescriptorTime,
						entryNumber, writeInfo.lastDescriptorEntryNumber,
						descriptor.Type));
				}
				
				writeInfo.lastDescriptorTime = time;
				writeInfo.lastDescriptorEntryNumber = entryNumber;
				
				descriptorReadWrite.WriteDescriptor(descriptor, time, entryNumber);

				isModified = true;
			}
		}

		/// <summary>
		/// Times a descriptor at the entry now being written. With blockSize 10, block 2 and slot 3
		/// the entry is 23; with fixedEntryNumber 20, fixedTime 1000 and PeriodTime 50 the time is
		/// 3 * 50 + 1000 = 1150.
		/// </summary>
		public void WriteDescriptor(IDataDescriptor descriptor)
		{
			lock (this)
			{
				long entryNumber;
				long time;

				RequireRandomAccess(true);

				entryNumber = writeInfo.currentBlockNumber * blockSize + writeInfo.blockEntryNumber;

				time = (entryNumber - writeInfo.fixedEntryNumber) * PeriodTime + writeInfo.fixedTime;

				WriteDescriptor(descriptor, time, entryNumber);
			}
		}

		/// <summary>
		/// Returns the live collection, not a copy; the next LoadData clears and refills it.
		/// </summary>
		public IDataDescriptorCollection GetChangedDataDescriptors()
		{
			IDataDescriptorCollection descriptors;

			lock (this)
			{
				RequireRandomAccess(true);

				descriptors = readInfo.currentDataDescriptors;
			}

			return descriptors;
		}

		/// <summary>
		/// Appends one parameter value at the data file's current position, in the layout
		/// ReadParameter reads back: scalars as BitConverter bytes, strings as an Int32 char count
		/// followed by two bytes per char, and rank-1 vectors as raw element bytes. Rank 2 and
		/// higher, and any type not handled here, throw.
		/// </summary>
		public void WriteParameter(IParameter parameter)
		{
			RequireRandomAccess(false);
			lock (this)
			{
				byte[] buffer;
				if (parameter.Rank == 0)
				{
					switch (parameter.DataType)
					{
						// Enum values are stored as their Int32 value, 4 bytes.
						case ParameterDataType.Enum:
							buffer = BitConverter.GetBytes(parameter.ValueInt32);
							dataFileStream.Write(buffer, 0, buffer.Length);
							break;
						case ParameterDataType.Int16:
							buffer = BitConverter.GetBytes(parameter.ValueInt16);
							dataFileStream.Write(buffer, 0, buffer.Length);
							break;
						case ParameterDataType.TimeSpan:
							buffer = BitConverter.GetBytes(parameter.ValueTimeSpan.Ticks);
							dataFileStream.Write(buffer, 0, buffer.Length);
							break;
						case ParameterDataType.DateTime:
						{
							DateTime dataTime = parameter.ValueDateTime;
							buffer = BitConverter.GetBytes(dataTime.Ticks);
							dataFileStream.Write(buffer, 0, buffer.Length);
							break;
						}
						// 13 bytes: 8 bytes of ticks, a 4-byte Int32 and a 1-byte boolean,
						// matching the 13-byte read in ReadParameter.
						case ParameterDataType.DateTimeZone:
							buffer = BitConverter.GetBytes(parameter.ValueDateTime.Ticks);
							dataFileStream.Write(buffer, 0, buffer.Length);
							buffer = BitConverter.GetBytes(parameter.ValueInt32);
							dataFileStream.Write(buffer, 0, buffer.Length);
							buffer = BitConverter.GetBytes(parameter.ValueBoolean);
							dataFileStream.Write(buffer, 0, buffer.Length);
							break;
						case ParameterDataType.Boolean:
							buffer = BitConverter.GetBytes(parameter.ValueBoolean);
							dataFileStream.Write(buffer, 0, buffer.Length);
							break;
						case ParameterDataType.Double:
							buffer = BitConverter.GetBytes(parameter.ValueDouble);
							dataFileStream.Write(buffer, 0, buffer.Length);
							break;
						case ParameterDataType.Int32:
							buffer = BitConverter.GetBytes(parameter.ValueInt32);
							dataFileStream.Write(buffer, 0, buffer.Length);
							break;
						case ParameterDataType.String:
						{
							// A string of N chars takes 4 + 2N bytes; "ab" is written as 4 count
							// bytes and then 4 char bytes, and SkipToSignalGroupName relies on
							// this size.
							int N = parameter.ValueString.Length;
							buffer = BitConverter.GetBytes(N);
							dataFileStream.Write(buffer, 0, buffer.Length);
							if (N > 0)
							{
								int siz = 2;
								int lng = siz * N;
								byte[] bytes = new byte [lng];
								int bi = 0;
								for (int j = 0; j < N; j++)
								{
									byte[] w = BitConverter.GetBytes(parameter.ValueString[j]);
									for (int m = 0; m < siz; m++)
										bytes[bi++] = w[m];
								}
								dataFileStream.Write(bytes, 0, bytes.Length);
							}
							break;
						}
						default:
							throw new NotImplementedException("WriteParameter: Parameter type : " + 
								parameter.DataType.ToString() + " not implemented as scalar");

					}
				}
				else if (parameter.Rank == 1)
				{
					switch (parameter.DataType)
					{
						case ParameterDataType.Int16:
						{
							object values = null;
							// GetValue fills values with the parameter's array, which is then cast
							// to the element type matching DataType.
							parameter.GetValue(ref values);
							short[] vs = (short[]) values;
							int lng = vs.Length * 2;
							byte[] bytes = new byte [lng];
							// Buffer.BlockCopy copies the raw element bytes, so a short[3] becomes
							// 6 bytes.
							Buffer.BlockCopy(vs, 0, bytes, 0, lng);
							dataFileStream.Write(bytes, 0, lng);
							break;
						}
						case ParameterDataType.Int32:
						{
							object values = null;
							parameter.GetValue(ref values);
							int[] vs = (int[]) values;
							int lng = vs.Length * 4;
							byte[] bytes = new byte [lng];
							Buffer.BlockCopy(vs, 0, bytes, 0, lng);
							dataFileStream.Write(bytes, 0, lng);
							break;
						}
						case ParameterDataType.Double:
						{
							object values = null;
							parameter.GetValue(ref values);
							double[] vs = (double[]) values;
							int lng = vs.Length * 8;
							byte[] bytes = new byte [lng];
							Buffer.BlockCopy(vs, 0, bytes, 0, lng);
							dataFileStream.Write(bytes, 0, lng);
							break;
						}
						default:
							throw new NotImplementedException("WriteParameter: Parameter type : " + 
								parameter.DataType.ToString() + " not implemented as vector");
					}
				}
				else
				{
					throw new ArgumentOutOfRangeException("Rank > 1 not supported when writing paramter");
				}
				// Reached only when a value was written, since every unsupported case throws
				// first.
				isModified = true;
			}
		}

		/// <summary>
		/// Builds a parameter that matches the signal group's type and rank; for rank 1 it
		/// preallocates an array of the first dimension's length, so ReadParameter has a value of
		/// the right shape to overwrite.
		/// </summary>
		private IParameter CreateParameter(string name, IStorageSignal signal)
		{
			IStorageSignalGroup signalGroup = (IStorageSignalGroup) signal.SignalGroup;
			int rank = signalGroup.Dimensions.Length;
			if (rank > 1)
				throw new ArgumentOutOfRangeException("signal.rank", 
					string.Format("CreateParameter does not support rank: '{0}'; rank must be less than or equal to 1", rank));

			IParameter parameter = ParameterFactory.CreateParameter(name, signalGroup.DataType, rank);

			if (rank == 1)
			{
				int width = signalGroup.Dimensions[0];
				switch (signalGroup.DataType)
				{
					case Platform.Data.DataType.Short		: parameter.Value = new Int16[width]; break;
					case Platform.Data.DataType.Int			: parameter.Value = new Int32[width]; break;
					case Platform.Data.DataType.Long		: parameter.Value = new Int64[width]; break;
					case Platform.Data.DataType.Float		: parameter.Value = new float[width]; break;
					case Platform.Data.DataType.Double		: parameter.Value = new double[width]; break;
					case Platform.Data.DataType.TimeSpan	: parameter.Value = new TimeSpan[width]; break;
					case Platform.Data.DataType.DateTime	: parameter.Value = new DateTime[width]; break;
					case Platform.Data.DataType.DateTimeZone	: parameter.Value = new DateTimeZone[width]; break;
					case Platform.Data.DataType.Boolean		: parameter.Value = new bool[width]; break;
					default:		throw new NotImplementedException(
						"CreateParameter does not support data type " + signalGroup.DataType.ToString());
				}
			}
			return parameter;
		}

		/// <summary>
		/// Moves the data position past one group's values: blockSize * signals * type size * array
		/// elements bytes. With blockSize 1, 4 short signals and a scalar group that is 1 * 4 * 2 *
		/// 1 = 8 bytes. Returns true without moving when the new position would be at or past the
		/// end of the file.
		/// </summary>
		public bool SkipSignalGroup(IStorageSignalGroup signalGroup)
		{
			RequireRandomAccess(false);
			lock (this)
			{
				int dataSize = DataFormatUtil.SizeOfDataType(signalGroup.DataType);

				// number of array elements
				int numberOfDimensions = signalGroup.Dimensions.Length;
				int numberOfArrayElements = 1;
				for (int i = 0; i < numberOfDimensions; i++)
					numberOfArrayElements *= signalGroup.Dimensions[i];

				// Computed in int before being stored in the long, so each factor stays within int
				// range.
				long skip = blockSize * signalGroup.Signals.Count * dataSize * numberOfArrayElements;
				long newPos = dataFileStream.Position + skip;
				if (newPos >= dataFileStream.Length)
					return true;
				dataFileStream.Position = newPos;
				return false;
			}
		}

		/// <summary>
		/// Reads one value from the current data position into an existing parameter, whose rank
		/// and data type must match the signal group. Returns true when fewer bytes than needed
		/// were read, and false after the value is set.
		/// </summary>
		public bool ReadParameter(IStorageSignal signal, IParameter parameter)
		{
			RequireRandomAccess(false);
			lock (this)
			{
				IStorageSignalGroup signalGroup = (IStorageSignalGroup) signal.SignalGroup;

				int signalGroupRank = signalGroup.Dimensions.Length;
				int parameterRank = parameter.Rank;
				Platform.Data.DataType parameterDataType = parameter.DataFormatDataType;
				// Rank and type are both checked before any bytes are read, so a mismatch throws
				// without moving the stream.
				if (signalGroupRank != parameterRank)
					throw new InvalidOperationException(
						string.Format("ReadParameter: Cannot read a rank {0} signal into a rank {1} parameter", 
						signalGroupRank, parameterRank));

				if (signalGroup.DataType != parameterDataType)
					throw new InvalidOperationException(
						string.Format("ReadParameter: Cannot read a {0} signal into a {1} parameter", 
						signalGroup.DataType.ToString(), parameterDataType.ToString()));

				// read scalar
				if (parameterRank == 0)
				{
					int byteCount;
					byte[] values;
					switch (parameterDataType)
					{
						case Platform.Data.DataType.Short:
						{
							byteCount = 2;
							values = new byte[byteCount];
							if (dataFileStream.Read(values, 0, byteCount) != byteCount)
								return true;
							parameter.ValueInt16 = BitConverter.ToInt16(values, 0);
							break;
						}
						case Platform.Data.DataType.TimeSpan:
						{
							byteCount = 8;
							values = new byte[byteCount];
							if (dataFileStream.Read(values, 0, byteCount) != byteCount)
								return true;
							parameter.ValueTimeSpan = new TimeSpan(BitConverter.ToInt64(values, 0));
							break;
						}
						case Platform.Data.DataType.DateTime:
						{
							byteCount = 8;
							values = new byte[byteCount];
							if (dataFileStream.Read(values, 0, byteCount) != byteCount)
								return true;
							parameter.ValueDateTime = new DateTime((BitConverter.ToInt64(values, 0)));
							break;
						}
						case Platform.Data.DataType.DateTimeZone:
						{
							// Same 13-byte layout WriteParameter uses: ticks at offset 0, the
							// Int32 at 8 and the boolean at 12.
							byteCount = 13;
							values = new byte[byteCount];
							if (dataFileStream.Read(values, 0, byteCount) != byteCount)
								return true;
							parameter.ValueDateTime = new DateTime((BitConverter.ToInt64(values, 0)));
							parameter.ValueInt32 = BitConverter.ToInt32(values, 8);
							parameter.ValueBoolean = BitConverter.ToBoolean(values, 12);
							break;
						}
						case Platform.Data.DataType.Boolean:
						{
							byteCount = 1;
							values = new byte[byteCount];
							if (dataFileStream.Read(values, 0, byteCount) != byteCount)
								return true;
							parameter.ValueBoolean = BitConverter.ToBoolean(values, 0);
							break;
						}
						case Platform.Data.DataType.Double:
						{
							byteCount = 8;
							values = new byte[byteCount];
							if (dataFileStream.Read(values, 0, byteCount) != byteCount)
								return true;
							parameter.ValueDouble = BitConverter.ToDouble(values, 0);
							break;
						}
						case Platform.Data.DataType.Int:
						{
							byteCount = 4;
							values = new byte[byteCount];
							if (dataFileStream.Read(values, 0, byteCount) != byteCount)
								return true;
							parameter.ValueInt32 = BitConverter.ToInt32(values, 0);
							break;
						}
						case Platform.Data.DataType.String:
						{
							byteCount = 4;
							values = new byte[byteCount];
							if (dataFileStream.Read(values, 0, byteCount) != byteCount)
								return true;
							// The count is in chars; N zero or negative gives an empty string
							// without reading further.
							int N = BitConverter.ToInt32(values, 0);
							if (N > 0)
							{
								int sizeofchar = 2;
								byteCount = N * sizeofchar;
								values = new byte[byteCount];
								if (dataFileStream.Read(values, 0, byteCount) != byteCount)
									return true;
								char[] chars = new char[N];
								for (int j = 0; j < N; j++)
									chars[j] = BitConverter.ToChar(values, j * sizeofchar);

								parameter.ValueString = new string(chars);
							}
							else
								parameter.ValueString = "";
							break;
						}
						case Platform.Data.DataType.Undefined:
						default:
							throw new NotImplementedException("ReadParameter: Parameter type : " + 
								parameterDataType.ToString() + " not implemented as scalar");
					}
				}
				else if (parameter.Rank == 1)
				{
					// The vector length comes from the group's first dimension, not from the
					// parameter's current value.
					int length = signalGroup.Dimensions[0];
					switch (parameterDataType)
					{
						case Platform.Data.DataType.Short:
						{
							short[] vs = new short[length];
							int siz = 2;
							
							int lng = siz * length;
							byte[] values = new byte[lng];
							if (dataFileStream.Read(values, 0, lng) != lng)
								return true;
							for (int j = 0; j < length; j++)
								vs[j] = BitConverter.ToInt16(values, siz * j);
							parameter.Value = vs;
							break;
						}
						case Platform.Data.DataType.Int:
						{
							int[] vs = new int[length];
							int siz = 4;
							
							int lng = siz * length;
							byte[] values = new byte[lng];
							if (dataFileStream.Read(values, 0, lng) != lng)
								return true;
							for (int j = 0; j < length; j++)
								vs[j] = BitConverter.ToInt32(values, siz * j);
							parameter.Value = vs;
							break;
						}
						case Platform.Data.DataType.Byte:
						{
							int lng = length;
							byte[] values = new byte[lng];
							
							if (dataFileStream.Read(values, 0, lng) != lng)
								return true;
							
							parameter.Value = values;
							break;
						}
						default:
							throw new NotImplementedException("ReadParameter: Parameter type : " + 
								parameterDataType.ToString() + " not implemented as vector");
					}
				}
				else
				{
					throw new ArgumentOutOfRangeException("Rank > 1 not supported when reading paramter");
				}

				return false;
			}
		}

		/// <summary>
		/// Walks the groups in order, adding each passed group's byte size to an offset counted
		/// from the start of the file, until a group named name is found or the last group is
		/// reached, and then seeks there. For string groups the size is read from the length prefix
		/// at the running offset, 4 + 2N bytes. Returns true when the name is not found or the
		/// offset is at or past the end of the file.
		/// </summary>
		public bool SkipToSignalGroupName(IStorageSignalGroupCollection signalGroupCollection, string name, out IStorageSignalGroup signalGroup)
		{
			RequireRandomAccess(false);
			lock (this)
			{
				long skipSinceBOF = 0;
				int indexSignalGroup = 0;
				// preassign output parameter to avoid unassigned variable error
				signalGroup = signalGroupCollection[indexSignalGroup];
				
				// Stops at the last index, so the last group is only compared by name after the
				// loop.
				while (indexSignalGroup < signalGroupCollection.Count - 1 && signalGroup.Name != name)
				{
					int sizeBytes;

					if (signalGroup.DataType != Platform.Data.DataType.String)
						sizeBytes = DataFormatUtil.SizeOfDataType(signalGroup.DataType);
					else
					{
						// The length prefix has to be read from the file because string groups
						// have no fixed size.
						dataFileStream.Seek(skipSinceBOF, SeekOrigin.Begin);
						byte[] bytes = new byte[4];
						dataFileStream.Read(bytes, 0, 4);
						sizeBytes = 4 + 2 * BitConverter.ToInt32(bytes, 0);
					}

					// number of array elements
					int numberOfDimensions = signalGroup.Dimensions.Length;
					int numberOfArrayElements = 1;
					for (int i = 0; i < numberOfDimensions; i++)
						numberOfArrayElements *= signalGroup.Dimensions[i];

					// For example, blockSize 1, 2 int signals and a scalar group add 1 * 2 * 4 * 1
					// = 8 bytes to the offset.
					long skip = blockSize * signalGroup.Signals.Count * sizeBytes * numberOfArrayElements;
					skipSinceBOF += skip;
					
					indexSignalGroup++;
					
					// check count here, not in the while condition, because we have to update the out parameter before exiting the loop
					if (indexSignalGroup < signalGroupCollection.Count)
						signalGroup = signalGroupCollection[indexSignalGroup];
				}

				// reached EOF or signal group was not found
				if (skipSinceBOF >= dataFileStream.Length || signalGroup.Name != name)
				{
					return true;
				}

				// move dataFileStream until the position where we need to read the signal group
				dataFileStream.Seek(skipSinceBOF, SeekOrigin.Begin);

				return false;
			}
		}

		/// <summary>
		/// Creates a parameter of the right shape with CreateParameter and fills it from the
		/// current data position.
		/// </summary>
		public bool ReadParameter(string name, IStorageSignal signal, out IParameter parameter)
		{
			parameter = CreateParameter(name, signal);

			return ReadParameter(signal, parameter);
		}

		/// <summary>
		/// Reads one entry in sequential mode, and only with blockSize 1. For each group and signal
		/// it reads a value into the parameter named "group.signal" in parameterCollection,
		/// creating and adding that parameter if it is absent. It then applies every descriptor up
		/// to the current entry to the matching parameters or recordingDescriptors, sets time and
		/// advances currentEntryNumber. Returns true at end of data.
		/// </summary>
		public bool Read(IParameterCollection parameterCollection, IDataDescriptorCollection recordingDescriptors, out long time)
		{
			int nGroups = signalGroups.Count;
			// Indexed by group and then by signal, so descriptors can find their parameters
			// through GroupIndex and Index.
			IParameter[][] signalParameterS = new IParameter[nGroups][];
			RequireRandomAccess(false);

			lock (this)
			{
				if (blockSize != 1)
					throw new NotImplementedException("Recording: Parameter read is only supported with blocksize 1");

				// Time before this entry's descriptors are applied; it is recomputed at the end in
				// case a type 3 descriptor moves the anchor.
				time = (readInfo.currentEntryNumber - readInfo.fixedEntryNumber) * timeAxisDescriptor.PeriodTime + readInfo.fixedTime;

				IDataDescriptor descriptor;
				long descriptorTime;
				long entryNumber;
				for (int g = 0; g < nGroups; g++)
				{
					IStorageSignalGroup signalGroup = signalGroups[g];
					ISignalCollection signals = signalGroup.Signals;
					int nSignals = signals.Count;
					IParameter[] parameters = new IParameter[nSignals];
					signalParameterS[g] = parameters;
					for (int s = 0; s < nSignals; s++)
					{
						IStorageSignal signal = (IStorageSignal) signals[s];
						string channelName = signalGroup.Name + "." + signal.Name;
						IParameter parameter = parameterCollection[channelName];
						if (parameter != null)
						{
							// An end of data inside any signal ends the whole call, leaving the
							// entry only partly read.
							if (ReadParameter(signal, parameter))
								return true;
						}
						else
						{
							if (ReadParameter(channelName, signal, out parameter))
								return true;
							parameterCollection.Add(parameter);
						}

						parameters[s] = parameter;
						// The time axis descriptor is attached only while reading entry 0.
						if (readInfo.currentEntryNumber == 0)
							parameter.Descriptors.Add(timeAxisDescriptor);
					}
				}

				// Consumes descriptors until end of file or until one belongs to a later entry;
				// that one is pushed back, so the next call sees it first.
				while (!InternalReadDescriptor(out descriptor, out descriptorTime, out entryNumber))
				{
					if (entryNumber > readInfo.currentEntryNumber)
					{
						// not unreading this would cause a side-effect upon the next call to NextChannelRecord (e.g. 'false positives').
						// so far, no such side-affect has been observed
						UnreadDescriptor(descriptor, descriptorTime, entryNumber);
						break;
					}

					// A type 3 descriptor moves the read anchor to its own time and entry.
					if (descriptor.Type == 3)
					{
						readInfo.fixedTime = descriptorTime;
						readInfo.fixedEntryNumber = entryNumber;

						time = readInfo.fixedTime;
					}

					// Each category goes to a different target, and an existing descriptor of the
					// same type and category is replaced, so every target keeps only the latest of
					// each kind.
					switch(descriptor.Category)
					{
						case DataDescriptorCategory.Recording:
							if (recordingDescriptors != null)
							{
								IDataDescriptor d = recordingDescriptors[descriptor.Type, descriptor.Category];
								if (d != null)
									recordingDescriptors.Remove(d);
								recordingDescriptors.Add(descriptor);
							}
							break;
						
						case DataDescriptorCategory.SignalGroup:
							IParameter[] groupParameters = signalParameterS[descriptor.GroupIndex];
							for (int s = 0, n = groupParameters.Length; s < n; s++)
							{
								IDescriptorCollection descriptors = groupParameters[s].Descriptors;
								IDataDescriptor d = descriptors[descriptor.Type, descriptor.Category];
								if (d != null)
									descriptors.Remove(d);
								descriptors.Add(descriptor);
							}
							break;
						case DataDescriptorCategory.Signal:
						{
							IDescriptorCollection descriptors = signalParameterS[descriptor.GroupIndex][descriptor.Index].Descriptors;
							IDataDescriptor d = descriptors[descriptor.Type, descriptor.Category];
							if (d != null)
								descriptors.Remove(d);
							descriptors.Add(descriptor);
							break;
						}
					}
				}

				// With fixedEntryNumber 5, fixedTime 2000, PeriodTime 10 and current entry 8, time
				// is 3 * 10 + 2000 = 2030.
				time = (readInfo.currentEntryNumber - readInfo.fixedEntryNumber) * timeAxisDescriptor.PeriodTime + readInfo.fixedTime;
				readInfo.currentEntryNumber++;
			}			
			return false;
		}

		/// <summary>
		/// Splits the flat ptrs array among the groups in order, each group taking the next
		/// Signals.Count pointers, and lets each group read blockSize entries. With groups of 2 and
		/// 3 signals, the first gets ptrs[0..1] and the second ptrs[2..4]. Stops at the first group
		/// that returns fewer entries, and then returns true.
		/// </summary>
		public bool ReadData(IntPtr[] ptrs)
		{
			RequireRandomAccess(false);
			int blockCounter;
			lock (this)
			{
				IntPtr[] tempPtr;
				int nPointers;

				int totalGroupPointers = 0;
				blockCounter = 0;

				int numberOfSignalGroups = signalGroups.Count;
				for (int group = 0; group < numberOfSignalGroups; group++)
				{
					IStorageSignalGroup signalGroup = signalGroups[group];

					// number of channel groups is numberOfGroups, but iData index starts at zero
					nPointers = signalGroup.Signals.Count;
					tempPtr = new IntPtr[nPointers];

					for (int ptr = 0; ptr < nPointers; ptr++)
						tempPtr[ptr] = ptrs[totalGroupPointers + ptr];

					blockCounter = signalGroup.Read(tempPtr, blockSize);
					if (blockCounter < blockSize)
						break;
					totalGroupPointers += nPointers;
				}
				// Advances by a full block even after a short read.
				readInfo.currentEntryNumber += blockSize;

				return (blockCounter < blockSize);
			}
		}
		
		/// <summary>
		/// Mirrors ReadData: the flat pointer array is split per group in the same order and each
		/// group writes blockSize entries.
		/// </summary>
		public void WriteData(IntPtr[] ptrs)
		{
			IntPtr[] tempPtr;
			int nPointers;

			int totalGroupPointers = 0;
			RequireRandomAccess(false);

			lock (this)
			{
				int numberOfGroups = signalGroups.Count;
				for (int group = 0; group < numberOfGroups; group++)
				{
					IStorageSignalGroup signalGroup = signalGroups[group];

					// number of channel groups is numberOfGroups, but iData index starts at zero
					nPointers = signalGroup.Signals.Count;
					tempPtr = new IntPtr[nPointers];

					for (int ptr = 0; ptr < nPointers; ptr++)
						tempPtr[ptr] = ptrs[totalGroupPointers + ptr];

					signalGroup.Write(tempPtr, blockSize);

					totalGroupPointers += nPointers;
				}
				// The read-side entry counter also counts written entries in sequential mode.
				readInfo.currentEntryNumber += blockSize;
			}
			isModified = true;
		}

		/// <summary>
		/// Throws whenever the caller's need differs from the current mode, both when random access
		/// is needed before Rewind and when a sequential call follows Rewind; both cases use the
		/// same message.
		/// </summary>
		private void RequireRandomAccess(bool randomAccessRequired)
		{
			if (randomAccessRequired == randomAccess)
				return;

			if (randomAccessRequired)
				throw new InvalidOperationException("Random access is needed but rewind wasn't called");
			else
				throw new InvalidOperationException("Random access is needed but rewind wasn't called");
		}

		/// <summary>
		/// Either file may already be closed, so each is checked before flushing.
		/// </summary>
		private void Flush()
		{
			if (descriptorReadWrite != null)
				descriptorReadWrite.Flush();

			if (dataFileStream != null)
				dataFileStream.Flush();
		}

		/// <summary>
		/// Appends the whole write buffer at the end of the data file, however many slots are
		/// filled, and moves the write cursor to slot 0 of the next block. The buffer keeps its
		/// bytes until SetSignalValue calls overwrite them.
		/// </summary>
		private void WriteBlock()
		{
			RequireRandomAccess(true);

			dataFileStream.Seek(0, SeekOrigin.End);

			// write buffered data
			dataFileStream.Write(writeInfo.buffer, 0, writeInfo.buffer.Length);
			
			writeInfo.isDirty = false;
			writeInfo.currentBlockNumber++;
			writeInfo.blockEntryNumber = 0;

			if (autoFlush)
				Flush();
			isModified = true;
		}

		private bool LoadData()
		{
			return LoadData(true);
		}

		/// <summary>
		/// Positions the read side on readInfo.currentEntryNumber: gathers the descriptors for
		/// exactly that entry, re-anchoring the time on each, and then loads the entry's block into
		/// readInfo.buffer, from the write buffer or from disk. Returns true at end of data.
		/// </summary>
		private bool LoadData(bool readFromDisk)
		{
			RequireRandomAccess(true);

			// The anchor can never lie after the entry being read.
			if (readInfo.currentEntryNumber < readInfo.fixedEntryNumber)
				throw new InvalidOperationException(
					string.Format("DiskRecording.LoadData: currentEntryNumber ({0}) < fixedEntryNumber ({1})",
					readInfo.currentEntryNumber, readInfo.fixedEntryNumber));
			
			readInfo.currentDataDescriptors.Clear();
			readInfo.currentTimeFixed = false;
			readInfo.currentTime = (readInfo.currentEntryNumber - readInfo.fixedEntryNumber) * PeriodTime + readInfo.fixedTime;
			readInfo.blockEnd = false;

			IDataDescriptor descriptor;
			long descriptorTime, entryNumber;
			// Descriptors must be consumed in entry order; the first one for another entry ends
			// the scan.
			bool eof = InternalReadDescriptor(out descriptor, out descriptorTime, out entryNumber);
			while(!eof)
			{
				// The first descriptor for any other entry goes back into the pushback slot for
				// the next call.
				if (entryNumber != readInfo.currentEntryNumber)
				{
					UnreadDescriptor(descriptor, descriptorTime, entryNumber);
					eof = true;
				}
				else
				{
					// Every descriptor at this entry becomes the new anchor, so the entry's time
					// is the descriptor's own time.
					readInfo.fixedTime = descriptorTime;
					readInfo.fixedEntryNumber = entryNumber;

					readInfo.currentTime = (readInfo.currentEntryNumber - readInfo.fixedEntryNumber) * PeriodTime + readInfo.fixedTime;

					// Type 3 and type 5 only set flags; every other type goes into
					// currentDataDescriptors, replacing any earlier one of the same kind.
					if (descriptor.Type == 3)
					{
						readInfo.currentTimeFixed = true;
					}
					else if (descriptor.Type == 5)
					{
						readInfo.blockEnd = true;
					}
					else
					{
						readInfo.currentDataDescriptors.AddReplace(descriptor);
					}
					eof = InternalReadDescriptor(out descriptor, out descriptorTime, out entryNumber);
				}
			}

			// Integer division gives the block; entry 23 with blockSize 10 is block 2.
			long blockNumber = readInfo.currentEntryNumber / blockSize;

			// The block still being filled lives only in writeInfo.buffer, so it is copied from
			// there rather than read from disk.
			if (blockNumber == writeInfo.currentBlockNumber)
			{
				// current block is currently in the write buffer - read from there
				readInfo.currentBlockNumber = -1;
				
				// readInfo.currentBlockNumber was set to -1 just before, so the next load of a
				// disk block reads it again.
				writeInfo.buffer.CopyTo(readInfo.buffer, 0);
			
				// Entry 23 in block 2 with blockSize 10 is slot 3; if only slots 0 to 2 were
				// closed, writeInfo.blockEntryNumber is 3 and the call returns true.
				int blockEntryNumber = (int) (readInfo.currentEntryNumber - (blockNumber * blockSize));
				if (blockEntryNumber >= writeInfo.blockEntryNumber)
					return true;
			}
			else
			{
				// read from disk, we need a new block
				if (readFromDisk && blockNumber != readInfo.currentBlockNumber)
				{
					// Byte offset of the block: blockNumber * blockSize * recordSize, for example
					// 2 * 10 * 48 = 960.
					dataFileStream.Position = blockNumber * blockSize * recordSize;

					// A block is read as a whole; a short read is reported as end of data.
					int numBytesRead = dataFileStream.Read(readInfo.buffer, 0, readInfo.buffer.Length);
					// also flag as EOF for partial block reads
					if (numBytesRead < readInfo.buffer.Length)
						return true;

					// Recorded only after a full read, so a failed read is tried again next time.
					readInfo.currentBlockNumber = blockNumber;
				}
			}
			return false;
		}

		/// <summary>
		/// Converts the value to the group's type and writes it into writeInfo.buffer at the
		/// signal's offset for the current write slot, then marks the buffer dirty. Nothing reaches
		/// disk until CloseRecord fills the block or CloseBlock runs.
		/// </summary>
		public void SetSignalValue(IStorageSignal signal, byte val)
		{
			lock (this)
			{
				int offset = (((DiskSignal)signal).GetOffset(writeInfo.blockEntryNumber));

				byte[] bytes = null;
				switch (signal.SignalGroup.DataType)
				{
					case Platform.Data.DataType.Int			: 
						int  intW = val;
						bytes = BitConverter.GetBytes(intW);
						bytes.CopyTo(writeInfo.buffer, offset);
						writeInfo.isDirty = true;
						break;
					case Platform.Data.DataType.Short		: 
						bytes = BitConverter.GetBytes(val);
						bytes.CopyTo(writeInfo.buffer, offset);
						writeInfo.isDirty = true;
						break;
					case Platform.Data.DataType.Byte			: 
						byte byteW = val;
						bytes = BitConverter.GetBytes((short)byteW);
						bytes.CopyTo(writeInfo.buffer, offset);
						writeInfo.isDirty = true;
						break;
					default					:
						throw new NotSupportedException("SetSignalValue(IStorageSignal signal, byte val) only supports integer data types");
				}
			}
		}

		/// <summary>
		/// Copies val.Length consecutive elements from the signal's offset, each widened or
		/// narrowed to the group type; the caller must size val to the group's array length.
		/// </summary>
		public void SetSignalValue(IStorageSignal signal, byte[] val)
		{
			lock (this)
			{
				int offset = (((DiskSignal)signal).GetOffset(writeInfo.blockEntryNumber));
				int byteCount;

				short[] shortVal = new Int16[val.Length];
				int[]	intVal = new int[val.Length];

				switch (signal.SignalGroup.DataType)
				{
					case Platform.Data.DataType.Int			: 
						for (int x = 0; x < val.Length; x++)
							intVal[x] = val[x];
						byteCount = (val.Length * 4);
						Buffer.BlockCopy(intVal, 0, writeInfo.buffer, offset, byteCount);
						writeInfo.isDirty = true;
						break;
					case Platform.Data.DataType.Short		: 
						for (int x = 0; x < val.Length; x++)
							shortVal[x] = val[x];
						byteCount = (val.Length * 2);
						Buffer.BlockCopy(shortVal, 0, writeInfo.buffer, offset, byteCount);
						writeInfo.isDirty = true;
						break;
					case Platform.Data.DataType.Byte		: 
						byteCount = (val.Length * 1);
						Buffer.BlockCopy(val, 0, writeInfo.buffer, offset, byteCount);
						writeInfo.isDirty = true;
						break;
					default					:
						throw new NotSupportedException("SetSignalValue(IStorageSignal signal, byte[] val) only supports integer data types");
				}
			}
		}

		public void SetSignalValue(IStorageSignal signal, short val)
		{
			lock (this)
			{
				int offset = (((DiskSignal)signal).GetOffset(writeInfo.blockEntryNumber));

				byte[] bytes = null;
				switch (signal.SignalGroup.DataType)
				{
					case Platform.Data.DataType.Int			: 
						int  intW = val;
						bytes = BitConverter.GetBytes(intW);
						bytes.CopyTo(writeInfo.buffer, offset);
						writeInfo.isDirty = true;
						break;
					case Platform.Data.DataType.Short		: 
						bytes = BitConverter.GetBytes(val);
						bytes.CopyTo(writeInfo.buffer, offset);
						writeInfo.isDirty = true;
						break;
					case Platform.Data.DataType.Byte			: 
						// The cast keeps only the low 8 bits, so 300 becomes 44.
						byte byteW = (byte)val;
						bytes = BitConverter.GetBytes((short)byteW);
						bytes.CopyTo(writeInfo.buffer, offset);
						writeInfo.isDirty = true;
						break;
					default					:
						throw new NotSupportedException("SetSignalValue(IStorageSignal signal, short val) only supports integer data types");
				}
			}
		}

		/// <summary>
		/// Same pattern as the byte[] overload, with short elements widened to int or narrowed to
		/// byte.
		/// </summary>
		public void SetSignalValue(IStorageSignal signal, short[] val)
		{
			lock (this)
			{
				int offset = (((DiskSignal)signal).GetOffset(writeInfo.blockEntryNumber));
				int byteCount;

				int[] intVal = new int[val.Length];
				byte[] byteVal = new byte[val.Length];
				
				switch (signal.SignalGroup.DataType)
				{
					case Platform.Data.DataType.Int			: 
						for (int x = 0; x < val.Length; x++)
							intVal[x] = val[x];
						byteCount = (val.Length * 4);
						Buffer.BlockCopy(intVal, 0, writeInfo.buffer, offset, byteCount);
						writeInfo.isDirty = true;
						break;
					case Platform.Data.DataType.Short		: 
						byteCount = (val.Length * 2);
						Buffer.BlockCopy(val, 0, writeInfo.buffer, offset, byteCount);
						writeInfo.isDirty = true;
						break;
					case Platform.Data.DataType.Byte		: 
						for (int x = 0; x < val.Length; x++)
							byteVal[x] = (byte)val[x];
						byteCount = (val.Length * 1);
						Buffer.BlockCopy(byteVal, 0, writeInfo.buffer, offset, byteCount);
						writeInfo.isDirty = true;
						break;
					default					:
						throw new NotSupportedException("SetSignalValue(IStorageSignal signal, short[] val) only supports integer data types");
				}
			}
		}
        
        public void SetSignalValue(IStorageSignal signal, int val)
		{
			lock (this)
			{
				int offset = (((DiskSignal)signal).GetOffset(writeInfo.blockEntryNumber));

				byte[] bytes = null;
				switch (signal.SignalGroup.DataType)
				{
					case Platform.Data.DataType.Int			: 
						bytes = BitConverter.GetBytes(val);
						bytes.CopyTo(writeInfo.buffer, offset);
						writeInfo.isDirty = true;
						break;
					case Platform.Data.DataType.Short		: 
						// The cast keeps only the low 16 bits, so 70000 becomes 4464.
						short shortW = (short)val;
						bytes = BitConverter.GetBytes(shortW);
						bytes.CopyTo(writeInfo.buffer, offset);
						writeInfo.isDirty = true;
						break;
					case Platform.Data.DataType.Byte			: 
						byte byteW = (byte)val;
						bytes = BitConverter.GetBytes((short)byteW);
						bytes.CopyTo(writeInfo.buffer, offset);
						writeInfo.isDirty = true;
						break;
					default					:
						throw new NotSupportedException("SetSignalValue(IStorageSignal signal, int val) only supports integer data types");
				}
			}
		}

		/// <summary>
		/// Int elements are copied directly for Int groups and narrowed element by element for
		/// Short and Byte groups.
		/// </summary>
		public void SetSignalValue(IStorageSignal signal, int[] val)
		{
			lock (this)
			{
				int offset = (((DiskSignal)signal).GetOffset(writeInfo.blockEntryNumber));
				int byteCount;

				short[] shortVal = new short[val.Length];
				byte[] byteVal = new byte[val.Length];
				
				switch (signal.SignalGroup.DataType)
				{
					case Platform.Data.DataType.Int			: 
						byteCount = (val.Length * 4);
						Buffer.BlockCopy(val, 0, writeInfo.buffer, offset, byteCount);
						writeInfo.isDirty = true;
						break;
					case Platform.Data.DataType.Short		: 
						for (int x = 0; x < val.Length; x++)
							shortVal[x] = (short)val[x];
						byteCount = (val.Length * 2);
						Buffer.BlockCopy(shortVal, 0, writeInfo.buffer, offset, byteCount);
						writeInfo.isDirty = true;
						break;
					case Platform.Data.DataType.Byte		: 
						for (int x = 0; x < val.Length; x++)
							byteVal[x] = (byte)val[x];
						byteCount = (val.Length * 1);
						Buffer.BlockCopy(byteVal, 0, writeInfo.buffer, offset, byteCount);
						writeInfo.isDirty = true;
						break;
					default					:
						throw new NotSupportedException("SetSignalValue(IStorageSignal signal, int[] val) only supports integer data types");
				}
			}
		}
		
		/// <summary>
		/// Only Double groups take a double; no conversion is done.
		/// </summary>
		public void SetSignalValue(IStorageSignal signal, double val)
		{
			lock (this)
			{
				int offset = (((DiskSignal)signal).GetOffset(writeInfo.blockEntryNumber));

				byte[] bytes = null;
				switch (signal.SignalGroup.DataType)
				{
					case Platform.Data.DataType.Double		: 
						bytes = BitConverter.GetBytes(val);
						bytes.CopyTo(writeInfo.buffer, offset);
						writeInfo.isDirty = true;
						break;
					default					:
						throw new NotSupportedException("SetSignalValue(IStorageSignal signal, double val) only supports the double data type");
				}
			}
		}

		public void SetSignalValue(IStorageSignal signal, DateTimeZone val)
		{			
			lock (this)
			{
				int offset = (((DiskSignal)signal).GetOffset(writeInfo.blockEntryNumber));

				byte[] bytes = null;
				switch (signal.SignalGroup.DataType)
				{
					case Platform.Data.DataType.DateTimeZone		: 
						// Same 13-byte layout as WriteParameter: ticks at offset 0, the time zone
						// index at 8 and the flag at 12.
						bytes = BitConverter.GetBytes(val.DateTime.Ticks);
						bytes.CopyTo(writeInfo.buffer, offset);
						bytes = BitConverter.GetBytes(val.TimeZone.Index);
						bytes.CopyTo(writeInfo.buffer, offset + 8);
						bytes = BitConverter.GetBytes(val.UseDaylightSaving);
						bytes.CopyTo(writeInfo.buffer, offset + 12);
						writeInfo.isDirty = true;
						break;
					default					:
						throw new NotSupportedException("SetSignalValue(IStorageSignal signal, DateTimeZone val) only supports the DateTimeZone data type");
				}
			}
		}

		/// <summary>
		/// Reads from readInfo.buffer, filled by LoadData, at the signal's offset for slot
		/// currentEntryNumber % blockSize; entry 23 with blockSize 10 reads slot 3.
		/// </summary>
		public void GetSignalValue(IStorageSignal signal, out byte val)
		{
			lock (this)
			{
				int blockEntryNumber = (int) (readInfo.currentEntryNumber % blockSize);
				int offset = (((DiskSignal)signal).GetOffset(blockEntryNumber));
                switch (signal.SignalGroup.DataType)
				{
					case Platform.Data.DataType.Byte			:
						val = readInfo.buffer[offset];
						break;
					default					:
						throw new NotSupportedException("GetSignalValue(IStorageSignal signal, out byte val) only supports byte data type");
				}
			}
		}
		
		public void GetSignalValue(IStorageSignal signal, ref byte[] val)
		{
			lock (this)
			{
				// val.Length sets how many consecutive elements are read; the caller allocates val
				// with the group's array length.
				int signalGroupEntryNumber = (int) (readInfo.currentEntryNumber % blockSize);
				int offset = (((DiskSignal)signal).GetOffset(signalGroupEntryNumber));
				int valsize = val.Length;
				switch (signal.SignalGroup.DataType)
				{
					case Platform.Data.DataType.Byte		:
						// Interleaved in signal group
						int stepsize = 1;
						for (int i = 0; i < valsize; i++)
							val[i] = readInfo.buffer[offset + stepsize * i];
						break;
					default					:
						throw new NotSupportedException("GetSignalValue(IStorageSignal signal, ref byte [] val) only supports byte data type");
				}
			}
		}

		public void GetSignalValue(IStorageSignal signal, out short val)
		{
			lock (this)
			{
				int blockEntryNumber = (int) (readInfo.currentEntryNumber % blockSize);
				int offset = (((DiskSignal)signal).GetOffset(blockEntryNumber));
				switch (signal.SignalGroup.DataType)
				{
					case Platform.Data.DataType.Int			:
						// The stored Int32 is narrowed to its low 16 bits.
						val = (short) BitConverter.ToInt32(readInfo.buffer, offset);
						break;
					case Platform.Data.DataType.Short		:
						val = BitConverter.ToInt16(readInfo.buffer, offset);
						break;
					case Platform.Data.DataType.Byte			:
						val = readInfo.buffer[offset];
						break;
					default					:
						throw new NotSupportedException("GetSignalValue(IStorageSignal signal, out short val) only supports integer data types");
				}
			}
		}

		/// <summary>
		/// As with the byte[] overload, elements are read at a step equal to the stored type's size
		/// and converted to short.
		/// </summary>
		public void GetSignalValue(IStorageSignal signal, ref short[] val)
		{
			lock (this)
			{
				int signalGroupEntryNumber = (int) (readInfo.currentEntryNumber % blockSize);
				int offset = (((DiskSignal)signal).GetOffset(signalGroupEntryNumber));
				int valsize = val.Length;
				int stepsize;
				switch (signal.SignalGroup.DataType)
				{
					case Platform.Data.DataType.Int			:
						// Interleaved in signal group
						stepsize = 4;
						for (int i = 0; i < valsize; i++)
							val[i] = (short) BitConverter.ToInt32(readInfo.buffer, offset + stepsize * i);
						break;
					case Platform.Data.DataType.Short		:
						// Interleaved in signal group
						stepsize = 2;
						for (int i = 0; i < valsize; i++)
							val[i] = BitConverter.ToInt16(readInfo.buffer, offset + stepsize * i);
						break;
					case Platform.Data.DataType.Byte			:
						// Interleaved in signal group
						stepsize = 1;
						for (int i = 0; i < valsize; i++)
							val[i] = readInfo.buffer[offset + stepsize * i];
						break;
					default					:
						throw new NotSupportedException("GetSignalValue(IStorageSignal signal, ref short [] val) only supports integer data types");
				}
			}
		}

		public void GetSignalValue(IStorageSignal signal, out int val)
		{
			lock (this)
			{
				int blockEntryNumber = (int) (readInfo.currentEntryNumber % blockSize);
				int offset = (((DiskSignal)signal).GetOffset(blockEntryNumber));
				switch (signal.SignalGroup.DataType)
				{
					case Platform.Data.DataType.Int			:
						val = BitConverter.ToInt32(readInfo.buffer, offset);
						break;
					case Platform.Data.DataType.Short		:
						val = BitConverter.ToInt16(readInfo.buffer, offset);
						break;
					case Platform.Data.DataType.Byte			:
						val = readInfo.buffer[offset];
						break;
					default					:
						throw new NotSupportedException("GetSignalValue(IStorageSignal signal, out int val) only supports integer data types");
				}
			}
		}

		/// <summary>
		/// Elements are read at a step of 4, 2 or 1 bytes according to the stored type and widened
		/// to int.
		/// </summary>
		public void GetSignalValue(IStorageSignal signal, ref int[] val)
		{
			lock (this)
			{
				int signalGroupEntryNumber = (int) (readInfo.currentEntryNumber % blockSize);
				int offset = (((DiskSignal)signal).GetOffset(signalGroupEntryNumber));
				int valsize = val.Length;
				int stepsize;
				switch (signal.SignalGroup.DataType)
				{
					case Platform.Data.DataType.Int			:
						// Interleaved in signal group
						stepsize = 4;
						for (int i = 0; i < valsize; i++)
							val[i] = BitConverter.ToInt32(readInfo.buffer, offset + stepsize * i);
						break;
					case Platform.Data.DataType.Short		:
						// Interleaved in signal group
						stepsize = 2;
						for (int i = 0; i < valsize; i++)
							val[i] = BitConverter.ToInt16(readInfo.buffer, offset + stepsize * i);
						break;
					case Platform.Data.DataType.Byte			:
						// Interleaved in signal group
						stepsize = 1;
						for (int i = 0; i < valsize; i++)
							val[i] = readInfo.buffer[offset + stepsize * i];
						break;
					default					:
						throw new NotSupportedException("GetSignalValue(IStorageSignal signal, ref int [] val) only supports integer data types");
				}
			}
		}

		public void GetSignalValue(IStorageSignal signal, out TimeSpan val)
		{
			lock (this)
			{
				int blockEntryNumber = (int) (readInfo.currentEntryNumber % blockSize);
				int offset = (((DiskSignal)signal).GetOffset(blockEntryNumber));
				switch (signal.SignalGroup.DataType)
				{
					case Platform.Data.DataType.TimeSpan		:
						val = new TimeSpan(BitConverter.ToInt64(readInfo.buffer, offset));
						break;
					default					:
						throw new NotSupportedException("GetSignalValue(IStorageSignal signal, out TimeSpan val) only supports TimeSpan data types");
				}
			}
		}

		public void GetSignalValue(IStorageSignal signal, out DateTimeZone val)
		{
			lock (this)
			{
				int blockEntryNumber = (int) (readInfo.currentEntryNumber % blockSize);
				int offset = (((DiskSignal)signal).GetOffset(blockEntryNumber));
				switch (signal.SignalGroup.DataType)
				{
					case Platform.Data.DataType.DateTimeZone		:
						DateTime dateTime = new DateTime(BitConverter.ToInt64(readInfo.buffer, offset));
						int timeZoneIndex = BitConverter.ToInt32(readInfo.buffer, offset + 8);
						bool useDayLightSaving = BitConverter.ToBoolean(readInfo.buffer, offset + 12);
						// The time zone is looked up by the stored index, so the index table must
						// match the one used when writing.
						val = new DateTimeZone(dateTime, BKTimeZone.GetTimeZoneByIndex(timeZoneIndex), useDayLightSaving);
						break;
					default					:
						throw new NotSupportedException("GetSignalValue(IStorageSignal signal, out DateTimeZone val) only supports DateTimeZone data types");
				}
			}
		}
		
		public void GetSignalValue(IStorageSignal signal, out bool val)
		{
			lock (this)
			{
				int blockEntryNumber = (int) (readInfo.currentEntryNumber % blockSize);
				int offset = (((DiskSignal)signal).GetOffset(blockEntryNumber));
				switch (signal.SignalGroup.DataType)
				{
					case Platform.Data.DataType.Boolean		:
						val = BitConverter.ToBoolean(readInfo.buffer, offset);
						break;
					default					:
						throw new NotSupportedException("GetSignalValue(IStorageSignal signal, out boolean val) only supports boolean data type");
				}
			}
		}

		public void GetSignalValue(IStorageSignal signal, out double val)
		{
			lock (this)
			{
				int blockEntryNumber = (int) (readInfo.currentEntryNumber % blockSize);
				int offset = (((DiskSignal)signal).GetOffset(blockEntryNumber));
				switch (signal.SignalGroup.DataType)
				{
					case Platform.Data.DataType.Double		:
						val = BitConverter.ToDouble(readInfo.buffer, offset);
						break;
					default					:
						throw new NotSupportedException("GetSignalValue(IStorageSignal signal, out double val) only supports double data type");
				}
			}
		}

		/// <summary>
		/// Reports the time range. The oldest time comes from the first descriptor and is forced to
		/// 0 when that descriptor is not at entry 0. The newest comes from the write cursor when a
		/// block is partly written; otherwise from the newest descriptor, extended by whole periods
		/// to the last record in the data file unless that descriptor has type 5. Returns true when
		/// no descriptors exist.
		/// </summary>
		public bool GetTimes(out long oldestTime, out long newestTime)
		{
			RequireRandomAccess(true);
			IDataDescriptor tmpDD;
			long tmpEN;

			// process oldest
			bool eof = descriptorReadWrite.GetOldestDescriptor(out tmpDD, out oldestTime, out tmpEN);
			// With no descriptors both times are 0.
			if (eof)
			{
				newestTime = oldestTime = 0;
				return true;
			}
			else if (tmpEN > 0)
			{
				oldestTime = 0;
			}

			// process newest
			// have new records been written (but no block end has been written)
			if (writeInfo.blockEntryNumber > 0)
			{
				// Last closed entry of the block in progress: with block 3, blockSize 10 and 4
				// filled slots that is entry 33.
				long entryNumber = writeInfo.currentBlockNumber * blockSize + (writeInfo.blockEntryNumber - 1);

				long fixedTimeBase = (entryNumber - writeInfo.fixedEntryNumber) * PeriodTime;
				newestTime = fixedTimeBase + writeInfo.fixedTime;
			}
			else
			{
				// Reached when no slot of the current block has been filled yet.
				eof = descriptorReadWrite.GetNewestDescriptor(out tmpDD, out newestTime, out tmpEN);
				if (eof)
				{
					newestTime = oldestTime;
					return true;
				}

				if (tmpDD.Type != 5)
				{
					// For example, data length 4800 and recordSize 48 give 100 records; a newest
					// descriptor at entry 90 and time 9000 with PeriodTime 10 gives 9000 + (100 -
					// 90 - 1) * 10 = 9090.
					long end = dataFileStream.Length;
					long arraySize = end / recordSize;
					newestTime += (arraySize - tmpEN - 1) * PeriodTime;
					if (newestTime < 0)
						newestTime = 0;
				}
			}
			return false;
		}

		/// <summary>
		/// The times of all fixed-time descriptors, oldest first. The read position of the
		/// descriptor file is kept.
		/// </summary>
		public ArrayList GetFixedTimes()
		{
			RequireRandomAccess(true);
			ArrayList fixedTimes = new ArrayList();
			// The pushback slot is not consulted, so a pending unread descriptor is neither
			// returned nor lost.
			long position = descriptorReadWrite.Position;
			descriptorReadWrite.Position = descriptorReadWrite.OldestDescriptorPosition;
			IDataDescriptor descriptor;
			long time, entryNumber;
			// Scans from the first data descriptor to end of file and keeps only the times of
			// fixed-time descriptors.
			while (!descriptorReadWrite.ReadDescriptor(out descriptor, out time, out entryNumber))
			{
				if (descriptor.Type == FixedTimeDescriptor.DescriptorType)
					fixedTimes.Add(time);
			}
			descriptorReadWrite.Position = position;
			return fixedTimes;
		}

		/// <summary>
		/// Call once per entry before its values are set. Writes a fixed-time descriptor and
		/// re-anchors the write side when a block was just closed or when the time is not exactly
		/// lastSetTime + PeriodTime. With PeriodTime 100, times 1000 and then 1100 continue the
		/// anchor, while 1250 re-anchors at the current entry.
		/// </summary>
		public void SetTime(long time)
		{
			// need to write FixedTimeDescriptor
			if (writeInfo.newBlock || time != lastSetTime + PeriodTime)
			{
				// The anchor is the entry about to be written, not the last closed one.
				writeInfo.fixedEntryNumber = writeInfo.currentBlockNumber * blockSize + (int) writeInfo.blockEntryNumber;
				writeInfo.fixedTime = time;
				IDataDescriptor descriptor = new FixedTimeDescriptor(DataDescriptorCategory.Recording, 0, 0);
				WriteDescriptor(descriptor, time, writeInfo.fixedEntryNumber);
				writeInfo.newBlock = false;
			}
			lastSetTime = time;
		}

		/// <summary>
		/// Ends the current entry by advancing the write slot and writes the block once it holds
		/// blockSize entries. isDirty stays set until WriteBlock clears it, so once any value is
		/// set in a block, every later CloseRecord advances the slot.
		/// </summary>
		public void CloseRecord()
		{
			lock (this)
			{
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

		/// <summary>
		/// Read by WriteBlock after each block; setting it does not flush anything at once.
		/// </summary>
		public bool AutoFlush
		{
			get
			{
				return autoFlush;
			}
			set
			{
				autoFlush = value;
			}
		}

		/// <summary>
		/// Closes a partly filled block: pads the remaining slots of every signal with NoDataByte,
		/// writes a block-end descriptor at the last filled entry, sets newBlock and writes the
		/// block. Does nothing when no value was set since the last block was written.
		/// </summary>
		public void CloseBlock()
		{
			RequireRandomAccess(true);
			lock (this)
			{
				if (writeInfo.isDirty)
				{
					// Dirty but with no closed slot, so nothing is written.
					if (writeInfo.blockEntryNumber == 0)
						return;		// null block

					// pad signal groups with NO_DATA entry number
					if (writeInfo.blockEntryNumber < blockSize)
					{
						int numberOfGroups = signalGroups.Count;
						for (int group = 0; group < numberOfGroups; group++)
						{
							DiskSignalGroup signalGroup = (DiskSignalGroup) signalGroups[group];
							int numberOfSignals = signalGroup.Signals.Count;
							for (int signal = 0; signal < numberOfSignals; signal++)
							{
								DiskSignal diskSignal = (DiskSignal) signalGroup.Signals[signal];

								// Padding runs from this slot's offset up to GetOffset(blockSize),
								// the offset just past the signal's last slot.
								int offset = diskSignal.GetOffset(writeInfo.blockEntryNumber);
								int nextSignalOffset = diskSignal.GetOffset(blockSize);

								for (int i = offset; i < nextSignalOffset; i++)
									writeInfo.buffer[i] = NoDataByte;
							}
						}
					}
					
					// Last closed entry: block 2, blockSize 10 and slot 4 give entry 23.
					long entryNumber = writeInfo.currentBlockNumber*blockSize + writeInfo.blockEntryNumber - 1;
					long fixedTimeBase = (entryNumber - writeInfo.fixedEntryNumber) * PeriodTime;
					long time = fixedTimeBase + writeInfo.fixedTime;
					IDataDescriptor descriptor = new BlockEndDescriptor(DataDescriptorCategory.Recording, 0, 0);
					// WriteDescriptor checks ordering, so a block end can never be dated before an
					// earlier descriptor.
					WriteDescriptor(descriptor, time, entryNumber);
					// Makes the next SetTime write a fixed-time descriptor for the new block.
					writeInfo.newBlock = true;
					
					// write buffered block to file
					WriteBlock();
				}
			}
		}

		/// <summary>
		/// Reports the time and fixed flag set by the last LoadData, not a fresh computation.
		/// </summary>
		public void GetTime(out long time, out bool timeFixed)
		{
			RequireRandomAccess(true);
			lock (this)
			{
				time = readInfo.currentTime;
				timeFixed = readInfo.currentTimeFixed;
			}
		}

		/// <summary>
		/// Seeks and then loads the block from disk.
		/// </summary>
		public bool SeekTime(long time, bool seekForward)
		{
			return SeekTime(time, seekForward, true);
		}

		/// <summary>
		/// Moves the read side to the entry for time. DescriptorReadWrite.SeekTime positions the
		/// descriptor file first; the descriptors before time are then read to find the latest
		/// anchor, and the entry is computed by rounding up. If that entry lies past a type 5
		/// descriptor's entry or reaches the next descriptor's entry, seekForward picks the next
		/// descriptor's entry, otherwise the block-end entry or the entry before. Ends with
		/// LoadData and returns true at end of data.
		/// </summary>
		public bool SeekTime(long time, bool seekForward, bool readFromDisk)
		{
			RequireRandomAccess(true);
			lock (this)
			{
				// Any pushed-back descriptor is dropped, since the descriptor file position is
				// about to change.
				readInfo.unreadDescriptor = null;
				bool eof;
				eof = descriptorReadWrite.SeekTime(time);
				if (eof)
					return true;
				readInfo.fixedEntryNumber = 0;
				readInfo.fixedTime = 0;

				IDataDescriptor tmpDD;
				long tmpTime, tmpEN;
				long entryNumber;

				long eofEntryNumber = long.MaxValue;
				long startPosition = descriptorReadWrite.Position;
				eof = InternalReadDescriptor(out tmpDD, out tmpTime, out tmpEN);
				// An exact time match anchors directly on that descriptor.
				if (!eof && tmpTime == time)
				{
					readInfo.fixedEntryNumber = tmpEN;
					readInfo.fixedTime = tmpTime;

					entryNumber = tmpEN;
				}
				else
				{
					while (!eof && tmpTime < time)
					{
						readInfo.fixedEntryNumber = tmpEN;
						readInfo.fixedTime = tmpTime;
						// Remembers the entry of the last type 5 descriptor passed, which limits
						// where data exists.
						if (tmpDD.Type == 5)
							eofEntryNumber = tmpEN;	
						eof = InternalReadDescriptor(out tmpDD, out tmpTime, out tmpEN);
					}

					// Rounds up to whole periods: with fixedTime 1000, fixedEntryNumber 10,
					// PeriodTime 100 and time 1250, (250 + 99) / 100 = 3, giving entry 13.
					entryNumber = (time - readInfo.fixedTime + PeriodTime - 1) / PeriodTime + readInfo.fixedEntryNumber;
					if (entryNumber > eofEntryNumber)
					{
						if (seekForward)
						{
							if (eof)
								return true;

							readInfo.fixedEntryNumber = tmpEN;
							readInfo.fixedTime = tmpTime;
							entryNumber = tmpEN;
						}
						else
						{
							// restore position and curDD
							entryNumber = eofEntryNumber;
							// Going back to the start position lets LoadData read the skipped
							// descriptors again.
							descriptorReadWrite.Position = startPosition;
							tmpDD = null;
						}
					}
					else if (!eof && entryNumber >= tmpEN)
					{
						if (seekForward)
						{
							readInfo.fixedEntryNumber = tmpEN;
							readInfo.fixedTime = tmpTime;
							entryNumber = tmpEN;
						}
						else
						{
							// There is no entry before entry 0, so this counts as end of data.
							if (tmpEN <= 0)
								return true;
							entryNumber = tmpEN - 1;
							// restore position and curDD
							descriptorReadWrite.Position = startPosition;
							tmpDD = null;
						}
					}
				}

				// The descriptor that ended the scan is pushed back so LoadData sees it.
				if (!eof && tmpDD != null)
					UnreadDescriptor(tmpDD, tmpTime, tmpEN);

				readInfo.currentEntryNumber = entryNumber;
				return LoadData(readFromDisk);
			}
		}

		/// <summary>
		/// Turns on random-access mode and moves to entry 0 and the first data descriptor, then
		/// loads the first block. The mode stays on until Close, and LoadData's end-of-data result
		/// is not returned.
		/// </summary>
		public void Rewind()
		{
			randomAccess = true; 
			lock (this)
			{
				readInfo.currentEntryNumber = 0;
				readInfo.unreadDescriptor = null;
				
				readInfo.fixedEntryNumber = 0;
				readInfo.fixedTime = 0;
				
				descriptorReadWrite.Position = descriptorReadWrite.OldestDescriptorPosition;
				LoadData();

			}			
		}

		/// <summary>
		/// Advances one entry, or after a block end to the first entry of the next block, and loads
		/// it. Entry 23 with blockSize 10 and blockEnd set moves by 10 - 3 = 7 to entry 30. Returns
		/// LoadData's end-of-data result.
		/// </summary>
		public bool NextRecord()
		{
			lock (this)
			{
				if (readInfo.blockEnd)
				{
					// after blockEnd, we continue in the next block
					int recPerBlock = blockSize;
					int entryNumberCorrection = recPerBlock - (int) (readInfo.currentEntryNumber % blockSize);
					readInfo.currentEntryNumber += entryNumberCorrection;
				}
				else
					// standard case, no blockEnd descriptor flagged, inside a block
					readInfo.currentEntryNumber++;

				return LoadData();
			}
		}
	}
}
