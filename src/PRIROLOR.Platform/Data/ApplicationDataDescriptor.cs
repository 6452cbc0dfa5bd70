/*
 * Carries two strings, an application name and a free-form info string, on top of the category,
 * group and index from DataDescriptorBase. It saves them through .NET serialization, BKXml
 * elements or the chained 44-byte binary records. Each format writes the base fields first, then a
 * version short and the two strings, and readers accept only version 1. In the binary form each
 * string is a 32-bit length followed by two bytes per character, so the data usually overflows the
 * first record's 8 free bytes into extension records, whose count the base class derives from
 * DataLength. GetInfoString pulls one value out of the info string when it is written as
 * name=value pairs separated by semicolons.
 */
using System;
using System.Xml;
using System.Runtime.Serialization;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization;
using System.Runtime.InteropServices;
using System.IO;
using PRIROLOR.Platform.Utility;
using SerializationException = PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization.SerializationException;

namespace PRIROLOR.Platform.Data
{
	[Serializable]
	public class ApplicationDataDescriptor : DataDescriptorBase
	{
		#region Constants
		/// <summary>
		/// Type code placed in each binary record header and returned by Type.
		/// </summary>
		public const long DescriptorType = 14;

		/// <summary>
		/// Covers only the version short; DataLength adds the strings' lengths and characters to
		/// it.
		/// </summary>
		private const short descriptorDataLength = 2;

		// Serialization class version tags
		protected const short version = 1;
		#endregion
		#region Fields

		private string applicationName;
		private string applicationDataInfo;

		#endregion Fields
		#region Methods

		#region Clone
		public override Object Clone()
		{
			// Both strings are passed as they are; the name is set again to
			// "ApplicationDataDescriptor" by the constructor.
			return new ApplicationDataDescriptor(category, groupIndex, index,
				applicationName, applicationDataInfo);
		}
		#endregion Clone

		#region Serialization
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Save our data

			base.GetObjectData(info, context);

			info.AddValue("Version", version);

			info.AddValue("ApplicationName", applicationName);
			info.AddValue("ApplicationDataInfo", applicationDataInfo);

		}

		public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
		{
			// Save our data

			base.BKXmlSerialize(xmlTextWriter);

			BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Version", version);

			BKXmlSerializationUtil.WriteElement(xmlTextWriter, "ApplicationName", applicationName);
			BKXmlSerializationUtil.WriteElement(xmlTextWriter, "ApplicationDataInfo", applicationDataInfo);

		}
		#endregion

		#region Equals
		public override bool Equals(System.Object obj)
		{
			if (!base.Equals(obj))
				return false;

			// Reached only when base.Equals found the same runtime type, so the cast succeeds. A
			// null applicationName or applicationDataInfo on this object throws
			// NullReferenceException below.
			ApplicationDataDescriptor d = (ApplicationDataDescriptor)obj;

			if (!applicationName.Equals(d.applicationName))
				return false;
			if (!applicationDataInfo.Equals(d.applicationDataInfo))
				return false;

			return true;

		}
		#endregion

		#region GetHashCode
		public override int GetHashCode()
		{
			// The hash uses only the name, which stays consistent with Equals.
			return base.GetHashCode();
		}
		#endregion

        #region Public Methods
        public override long Type
		{
			get
			{
				return DescriptorType;
			}
		}

		#region Serialization methods
		/// <summary>
		/// byteArray must already contain the first record. After the header, the strings continue
		/// across extension records: GetByteArray checks each finished record's checksum and reads
		/// the next 44 bytes from stream. Returns true on end of file and false when everything was
		/// read.
		/// </summary>
		public override bool Read(Stream stream, byte[] byteArray)
		{
			this.stream = stream;
			this.byteArray = byteArray;

			Read();

			short version;
			// A short read inside a string, or a string length larger than what remains, throws
			// InvalidOperationException, which is caught below and reported as end of file.
			try
			{
				version = GetInt16();

				if (version == ApplicationDataDescriptor.version)
				{
					applicationName = GetString();
					applicationDataInfo = GetString();
				}
			}
			catch (InvalidOperationException)
			{
				// End of file
				return true;
			}

			if (version != ApplicationDataDescriptor.version)
				throw new SerializationException(
					string.Format("Cannot .NET de-serialize 'ApplicationDataDescriptor' object - expected version: {0}, serialized data has version: {1}",
					ApplicationDataDescriptor.version, version));

			// Only the last record read is still in byteArray, so this checks that one;
			// GetByteArray checked the earlier records as it left them.
			CalculateCheckSum();
			CheckSumCheck();

			return false;
		}

		/// <summary>
		/// Write(time, entryNumber) derives the extension count from DataLength before any data is
		/// put, so DataLength must match exactly what the PutString calls write. Each PutString may
		/// flush full records, and the final WriteRecord flushes the last one.
		/// </summary>
		public override void Write(Stream stream, long time, long entryNumber)
		{
			this.stream = stream;
			Write(time, entryNumber);

			PutInt16(ApplicationDataDescriptor.version);
			PutString(applicationName);
			PutString(applicationDataInfo);

			WriteRecord();
		}
        #endregion
        #endregion
        #endregion

        #region Properties
        #region ApplicationName property
        public string ApplicationName
		{
			get
			{
				return applicationName;
			}
			set
			{
				applicationName = value;
			}
		}
		#endregion ApplicationName property
		#region ApplicationDataInfo property
		public string ApplicationDataInfo
		{
			get
			{
				return applicationDataInfo;
			}
			set
			{
				applicationDataInfo = value;
			}
		}
		#endregion ApplicationDataInfo property
		#endregion Properties
		#region Constructors
		/// <summary>
		/// Neither string is checked here; DataLength and PutString read both, so a null value
		/// fails only when the descriptor is written.
		/// </summary>
		public ApplicationDataDescriptor(DataDescriptorCategory category, int groupIndex, int index,
			 string applicationName, string applicationDataInfo)
			: base("ApplicationDataDescriptor", category, groupIndex, index)
		{
			this.applicationName = applicationName;
			this.applicationDataInfo = applicationDataInfo;
		}

		/// <summary>
		/// Empty strings let DataLength and PutString work on a new instance.
		/// </summary>
		public ApplicationDataDescriptor()
            : this(DataDescriptorCategory.Other, 0, 0, "", "")
		{
        }

		#region Serialize Constructor
		public ApplicationDataDescriptor(SerializationInfo info, StreamingContext context) :
			base(info, context)
		{
			// Get our saved data

			short version = info.GetInt16("Version");

			if (version == ApplicationDataDescriptor.version)
			{
				applicationName = info.GetString("ApplicationName");
				applicationDataInfo = info.GetString("ApplicationDataInfo");
			}
			else
				throw new SerializationException(
					string.Format("Cannot .NET de-serialize 'ApplicationDataDescriptor' object - expected version: {0}, serialized data has version: {1}",
					ApplicationDataDescriptor.version, version));
			return;
		}
		#endregion Serialize Constructor
		#region  BKXmlSerializable Constructor
		public ApplicationDataDescriptor(BKXmlTextReader xmlReader)
			: base(xmlReader)
		{
			// Get our saved data

			short version = BKXmlSerializationUtil.ReadElementInt16(xmlReader, "Version");

			if (version == ApplicationDataDescriptor.version)
			{
				applicationName = BKXmlSerializationUtil.ReadElementString(xmlReader, "ApplicationName");
				applicationDataInfo = BKXmlSerializationUtil.ReadElementString(xmlReader, "ApplicationDataInfo");
			}
			else
				throw new SerializationException(
					string.Format("Cannot BKXmlSerialize de-serialize 'ApplicationDataDescriptor' object - expected version: {0}, serialized data has version: {1}",
					ApplicationDataDescriptor.version, version));
			return;
		}
		#endregion  BKXmlSerializable Constructor
		#endregion Constructors

		#region DataLength
		protected override short DataLength
		{
			get
			{
				// Example: name "App" and info "k=v" give 2 + 4 + 6 + 4 + 6 = 22 bytes, matching
				// the version, two Int32 lengths and 2 bytes per character that Write puts.
				// Marshal.SizeOf of the boxed int length is 4. The base turns 22 into (22 - 8 - 1)
				// / 41 + 1 = 1 extension record.
				return (short)(descriptorDataLength
					+ Marshal.SizeOf(applicationName.Length)
					+ sizeof(char) * applicationName.Length
					+ Marshal.SizeOf(applicationDataInfo.Length)
					+ sizeof(char) * applicationDataInfo.Length);
			}
		}
		#endregion DataLength
		#region GetInfoString method
		/// <summary>
		/// Finds the first occurrence of name followed by '=' and returns the text up to the next
		/// ';' or to the end, or null when there is none. Example: for info "a=1;b=22" and name
		/// "b", "b=" is at 4, start becomes 6, no ';' follows, and the length 8 - 6 = 2 gives "22".
		/// The search is plain text, so the pair can also match at the end of a longer key such as
		/// "xb=".
		/// </summary>
		public string GetInfoString(string name)
		{
			int start = applicationDataInfo.IndexOf(name + "=");

			if (start < 0)
				return null;

			start = start + name.Length + 1;

			int end = applicationDataInfo.IndexOf(';', start);
			int len;
			if (end < 0)
				len = applicationDataInfo.Length - start;
			else
				len = end - start;

			return applicationDataInfo.Substring(start, len);
		}
		#endregion GetInfoString method
	}
}
