using System;
using System.Collections;
using System.IO;

using PRIROLOR.Platform.Data;

namespace PRIROLOR.Platform.Storage
{
	/// <summary>
	/// The descriptor file of a disk recording (Recording.recdesc): a sequence of descriptor
	/// records of DataDescriptorBase.DescriptorRecordLength bytes each (a descriptor may use
	/// extension records), each with its time and entry number. Descriptors are always appended;
	/// reading goes on from Position.
	/// </summary>
	public class DescriptorReadWrite
	{
		// Offsets in the first record of a descriptor (see DataDescriptorBase.Write)
		private const int timePosition = 1;
		private const int entryNumberPosition = 9;
		private const int typePosition = 17;
		private const int categoryPosition = 27;
		private const int groupIndexPosition = 28;
		private const int indexPosition = 30;

		private static Hashtable descriptorTypes;

		private FileStream stream;
		private long position;
		private long oldestDescriptorPosition;

		static DescriptorReadWrite()
		{
			descriptorTypes = new Hashtable();
			descriptorTypes[RecordingStructureDescriptor.DescriptorType] = typeof(RecordingStructureDescriptor);
			descriptorTypes[GroupStructureDescriptor.DescriptorType] = typeof(GroupStructureDescriptor);
			descriptorTypes[TimeAxisDescriptor.DescriptorType] = typeof(TimeAxisDescriptor);
			descriptorTypes[FixedTimeDescriptor.DescriptorType] = typeof(FixedTimeDescriptor);
			descriptorTypes[DataTypeDescriptor.DescriptorType] = typeof(DataTypeDescriptor);
			descriptorTypes[BlockEndDescriptor.DescriptorType] = typeof(BlockEndDescriptor);
			descriptorTypes[InterpretationDescriptor.DescriptorType] = typeof(InterpretationDescriptor);
			descriptorTypes[TimeDomainDescriptor.DescriptorType] = typeof(TimeDomainDescriptor);
			descriptorTypes[AnalysisDescriptor.DescriptorType] = typeof(AnalysisDescriptor);
			descriptorTypes[AveragingDescriptor.DescriptorType] = typeof(AveragingDescriptor);
			descriptorTypes[PostProcessingDescriptor.DescriptorType] = typeof(PostProcessingDescriptor);
			descriptorTypes[QualityDescriptor.DescriptorType] = typeof(QualityDescriptor);
			descriptorTypes[MeasurementStateDescriptor.DescriptorType] = typeof(MeasurementStateDescriptor);
			descriptorTypes[AxisDescriptor.DescriptorType] = typeof(AxisDescriptor);
			descriptorTypes[ApplicationDataDescriptor.DescriptorType] = typeof(ApplicationDataDescriptor);
			descriptorTypes[UnknownDescriptor.DescriptorType] = typeof(UnknownDescriptor);
		}

		public DescriptorReadWrite(string path, FileMode mode, FileAccess access)
		{
			stream = new FileStream(path, mode, access, FileShare.ReadWrite, 4096);
			position = 0;
			oldestDescriptorPosition = 0;
		}

		/// <summary>
		/// Where the next ReadDescriptor reads.
		/// </summary>
		public long Position
		{
			get { return position; }
			set { position = value; }
		}

		/// <summary>
		/// Where the first descriptor after the structure descriptors is.
		/// </summary>
		public long OldestDescriptorPosition
		{
			get { return oldestDescriptorPosition; }
			set { oldestDescriptorPosition = value; }
		}

		public long Length
		{
			get { return stream.Length; }
		}

		public void Flush()
		{
			stream.Flush();
		}

		public void Close()
		{
			stream.Close();
		}

		/// <summary>
		/// Appends the descriptor to the file.
		/// </summary>
		public void WriteDescriptor(IDataDescriptor descriptor, long time, long entryNumber)
		{
			stream.Seek(0, SeekOrigin.End);
			descriptor.Write(stream, time, entryNumber);
		}

		/// <summary>
		/// Reads the descriptor at Position and moves Position past it. Returns true (end of data)
		/// when no complete descriptor is there.
		/// </summary>
		public bool ReadDescriptor(out IDataDescriptor descriptor, out long time, out long entryNumber)
		{
			long next;
			bool endOfData = ReadDescriptorAt(position, out descriptor, out time, out entryNumber, out next);
			if (!endOfData)
				position = next;
			return endOfData;
		}

		/// <summary>
		/// The first descriptor after the structure descriptors. Returns true when there is none.
		/// </summary>
		public bool GetOldestDescriptor(out IDataDescriptor descriptor, out long time, out long entryNumber)
		{
			long next;
			return ReadDescriptorAt(oldestDescriptorPosition, out descriptor, out time, out entryNumber, out next);
		}

		/// <summary>
		/// The last descriptor of the file. Returns true when there is none after the structure
		/// descriptors.
		/// </summary>
		public bool GetNewestDescriptor(out IDataDescriptor descriptor, out long time, out long entryNumber)
		{
			bool endOfData = true;
			descriptor = null;
			time = 0;
			entryNumber = 0;

			long at = oldestDescriptorPosition;
			IDataDescriptor readDescriptor;
			long readTime, readEntryNumber, next;
			while (!ReadDescriptorAt(at, out readDescriptor, out readTime, out readEntryNumber, out next))
			{
				endOfData = false;
				descriptor = readDescriptor;
				time = readTime;
				entryNumber = readEntryNumber;
				at = next;
			}
			return endOfData;
		}

		/// <summary>
		/// Sets Position to the last descriptor at or before the time (or to the oldest one when
		/// all are later). Returns true when there are no descriptors.
		/// </summary>
		public bool SeekTime(long time)
		{
			long at = oldestDescriptorPosition;
			long found = -1;
			IDataDescriptor descriptor;
			long readTime, entryNumber, next;
			while (!ReadDescriptorAt(at, out descriptor, out readTime, out entryNumber, out next))
			{
				if (found == -1 || readTime <= time)
					found = at;
				if (readTime > time)
					break;
				at = next;
			}
			if (found == -1)
				return true;
			position = found;
			return false;
		}

		private bool ReadDescriptorAt(long at, out IDataDescriptor descriptor, out long time, out long entryNumber, out long next)
		{
			descriptor = null;
			time = 0;
			entryNumber = 0;
			next = at;

			byte[] record = new byte[DataDescriptorBase.DescriptorRecordLength];
			stream.Position = at;
			int length = stream.Read(record, 0, record.Length);
			if (length != record.Length)
				return true;

			time = BitConverter.ToInt64(record, timePosition);
			entryNumber = BitConverter.ToInt64(record, entryNumberPosition);
			long type = BitConverter.ToInt64(record, typePosition);

			Type descriptorType = (Type)descriptorTypes[type];
			if (descriptorType == null)
			{
				// A type this program does not know: skip its records
				descriptor = new UnknownDescriptor((DataDescriptorCategory)record[categoryPosition],
					BitConverter.ToInt16(record, groupIndexPosition), BitConverter.ToInt16(record, indexPosition), type);
				long end = at + (1 + record[0]) * (long)DataDescriptorBase.DescriptorRecordLength;
				if (end > stream.Length)
					return true;
				next = end;
				return false;
			}

			descriptor = (IDataDescriptor)Activator.CreateInstance(descriptorType);
			if (descriptor.Read(stream, record))
			{
				// Not completely written yet
				descriptor = null;
				return true;
			}
			next = stream.Position;
			return false;
		}
	}
}
