/*
 * Stores the overload flag of a period as a descriptor record: a header, an Int16 version, then
 * the flag. Read rejects any other version and checks the checksum after reading the flag. Clone
 * keeps the category and indexes.
 */
using System;
using System.IO;
using PRIROLOR.Platform.Data;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// Descriptor stored with a logged record when the overload state changed: the overload flag of the period.
	/// </summary>
	[Serializable]
	public class EnvOverloadDescriptor : DataDescriptorBase, IDataDescriptor
	{
		public const long DescriptorType = 632331735896623940L;

		/// <summary>
		/// The length is 2 bytes for the Int16 version plus 1 for the flag.
		/// </summary>
		private const short descriptorDataLength = 3;
		protected const short version = 1;

		private bool overload;

		public EnvOverloadDescriptor(DataDescriptorCategory category, int groupIndex, int index) : this()
		{
			this.category = category;
			this.groupIndex = groupIndex;
			this.index = index;
		}

		public EnvOverloadDescriptor() : base("EnvOverloadDescriptor", DataDescriptorCategory.Recording, 0, 0)
		{
		}

		/// <summary>True when the period had an overload.</summary>
		public bool Overload { get { return overload; } set { overload = value; } }

		public override object Clone()
		{
			EnvOverloadDescriptor clone = new EnvOverloadDescriptor(category, groupIndex, index);
			clone.overload = overload;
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
				actualVersion = GetInt16();
			}
			catch (InvalidOperationException)
			{
				// Returns true, with overload left unchanged, when the version cannot be read;
				// false follows a full read.
				return true;
			}
			if (actualVersion != version)
			{
				throw new PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization.SerializationException(String.Format("Cannot de-serialize 'EnvOverloadDescriptor' object - expected version: {0}, serialized data has version: {1}", version, actualVersion));
			}
			overload = GetBoolean();
			CalculateCheckSum();
			CheckSumCheck();
			return false;
		}

		public override void Write(Stream stream, long time, long entryNumber)
		{
			this.stream = stream;
			Write(time, entryNumber);
			PutInt16(version);
			// The flag is written after the version, the order Read expects.
			PutBoolean(overload);
			WriteRecord();
		}

		protected override short DataLength
		{
			get { return descriptorDataLength; }
		}
	}
}
