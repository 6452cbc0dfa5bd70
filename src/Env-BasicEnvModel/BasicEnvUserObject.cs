/*
 * Holds a template model's base name and round-trips it through .NET ISerializable and BK XML
 * serialization. Both writers store a "Version" value and then BaseLocalName. Each deserializing
 * constructor reads the version first and throws a SerializationException unless it equals the
 * class constant. When the version matches, it reads the name back.
 */
using System;
using System.Runtime.Serialization;
using System.Xml;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization;

using PRIROLOR.BasicEnv.Application;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	[Serializable]
	public class BasicEnvUserObject : ISerializable, IBKXmlSerializable
	{
		/// <summary>
		/// Written by both serializers and compared on read. Changing it makes previously
		/// serialized data unreadable by this class.
		/// </summary>
		protected const string version = "1";

		/// <summary>
		/// The name of the template model without path and extension
		/// </summary>
		public string BaseLocalName;

		#region ISerializable Members
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Version", version);
			info.AddValue("BaseLocalName", BaseLocalName);
		}
		#endregion

		#region IBKXmlSerializable Members
		public virtual void BKXmlSerialize(XmlTextWriter xmlTextWriter)
		{
			BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Version", version);
			// Uses the null-aware helper matching ReadElementStringWithNull in the XML
			// constructor, because the default constructor leaves the name null.
			BKXmlSerializationUtil.WriteElementWithNull(xmlTextWriter, "BaseLocalName", BaseLocalName);
		}
		#endregion

		#region Constructors

		public BasicEnvUserObject()
		{
			BaseLocalName = null;
		}

		public BasicEnvUserObject(string baseLocalName)
		{
			this.BaseLocalName = baseLocalName;
		}

		#endregion Constructors

		#region Serialization Constructors

		#region ISerializable Constructors
		public BasicEnvUserObject(SerializationInfo info, StreamingContext context)
		{
			// The key must match the one GetObjectData writes.
			string serializedVersion = info.GetString("Version");
			if (serializedVersion == version)
			{
				this.BaseLocalName = info.GetString("BaseLocalName");
			}
			else
			{
				// The message reads "Version" from info a second time to report the mismatching
				// value.
				throw new PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization.SerializationException(
					string.Format(
					"Cannot .NET de-serialize 'BasicEnvUserObject' object - expected version: {0}, serialized data has version: {1}",
					version, info.GetString("Version")));
			}
		}
		#endregion ISerializable Constructors

		#region IBKXmlSerializable Constructors
		public BasicEnvUserObject(BKXmlTextReader xmlReader)
		{
			// Elements are read in the same order BKXmlSerialize writes them: Version, then
			// BaseLocalName.
			string readVersion = BKXmlSerializationUtil.ReadElementString(xmlReader, "Version");
			if (readVersion == version)
			{
				// The null-aware read restores a name that was written as null.
				this.BaseLocalName = BKXmlSerializationUtil.ReadElementStringWithNull(xmlReader, "BaseLocalName");
			}
			else
			{
				throw new PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization.SerializationException(
					string.Format(
					"Cannot IBKXmlSerializable de-serialize 'BasicEnvUserObject' object - expected version: {0}, serialized data has version: {1}",
					version, readVersion));
			}
		}
		#endregion IBKXmlSerializable Constructors

		#endregion Serialization Constructors
	}
}
