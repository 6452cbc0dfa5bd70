/*
 * Serializes the start, stop and elapsed time of one logging period as a descriptor record. Write
 * puts the record header, a version and three tick counts. Read expects them back in the same
 * order, checks the version and then the checksum. Clone copies the three values into a new
 * descriptor with the same category and indexes.
 */
using System;
using System.IO;
using PRIROLOR.Platform.Data;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// Descriptor stored with a logged record whose period differs from the regular one: the start and stop time and the elapsed time of that logging period.
	/// </summary>
	[Serializable]
	public class EnvLogPeriodDescriptor : DataDescriptorBase, IDataDescriptor
	{
		public const long DescriptorType = 632304250450000000L;

		/// <summary>
		/// The length is the Int16 version plus three Int64 tick counts: 2 + 3 × 8 = 26.
		/// </summary>
		private const short descriptorDataLength = 26;
		protected const short version = 1;

		private DateTime startTime;
		private DateTime stopTime;
		private TimeSpan elapsedTime;

		/// <summary>
		/// this() first runs the parameterless constructor, whose base call sets category Recording
		/// and both indexes to 0; the three assignments then replace those values.
		/// </summary>
		public EnvLogPeriodDescriptor(DataDescriptorCategory category, int groupIndex, int index) : this()
		{
			this.category = category;
			this.groupIndex = groupIndex;
			this.index = index;
		}

		public EnvLogPeriodDescriptor() : base("EnvLogPeriodDescriptor", DataDescriptorCategory.Recording, 0, 0)
		{
		}

		/// <summary>Start of the logging period.</summary>
		public DateTime StartTime { get { return startTime; } set { startTime = value; } }

		/// <summary>End of the logging period.</summary>
		public DateTime StopTime { get { return stopTime; } set { stopTime = value; } }

		/// <summary>Measured (not paused) time of the logging period.</summary>
		public TimeSpan ElapsedTime { get { return elapsedTime; } set { elapsedTime = value; } }

		public override object Clone()
		{
			EnvLogPeriodDescriptor clone = new EnvLogPeriodDescriptor(category, groupIndex, index);
			clone.startTime = startTime;
			clone.stopTime = stopTime;
			clone.elapsedTime = elapsedTime;
			return clone;
		}

		public override long Type
		{
			get { return DescriptorType; }
		}

		public override bool Read(Stream stream, byte[] byteArray)
		{
			this.stream = stream;
			this.byteArray = byteArray;
			Read();
			short actualVersion;
			try
			{
				// A record too short to hold the version raises InvalidOperationException. The
				// method then returns true without filling any field; false means a complete read.
				actualVersion = GetInt16();
			}
			catch (InvalidOperationException)
			{
				return true;
			}
			if (actualVersion != version)
			{
				throw new PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization.SerializationException(String.Format("Cannot de-serialize 'EnvLogPeriodDescriptor' object - expected version: {0}, serialized data has version: {1}", version, actualVersion));
			}
			// Ticks are turned back into values with new DateTime(long), so DateTimeKind comes
			// back Unspecified whatever it was when written.
			startTime = new DateTime(GetInt64());
			stopTime = new DateTime(GetInt64());
			elapsedTime = new TimeSpan(GetInt64());
			CalculateCheckSum();
			CheckSumCheck();
			return false;
		}

		public override void Write(Stream stream, long time, long entryNumber)
		{
			this.stream = stream;
			Write(time, entryNumber);
			// The field order must match Read: version, start, stop, elapsed.
			PutInt16(version);
			PutInt64(startTime.Ticks);
			PutInt64(stopTime.Ticks);
			PutInt64(elapsedTime.Ticks);
			WriteRecord();
		}

		protected override short DataLength
		{
			get { return descriptorDataLength; }
		}
	}
}
