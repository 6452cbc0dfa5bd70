using System;
using System.Xml;
using System.Runtime.Serialization;

using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization;
using SerializationException = PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization.SerializationException;

namespace PRIROLOR.Platform.Data
{
	/// <summary>
	/// Abstract base class for all descriptor deriviatives.
	/// </summary>
	/// This base class defines two methods and a property that are common to all iDescriptor-derived classes. The clone
	/// method instantiates a new copy of the descriptor and copies the property values from the referance descriptors to 
	/// the clone. The serialization member function stores the object's data member in a .Net serisalization stream and the 
	/// de-serialization constructor serializationinfo to retrieve the data members from a serialization stream.
	[Serializable]
	public abstract class DescriptorBase : IDescriptor
	{
		#region Constants
		/// <summary>
		/// Version of the fields this class serializes. In the binary record it is the byte at
		/// offset 25.
		/// </summary>
		protected const byte descriptorVersion = 1;
		#endregion

		#region Fields
		[CLSCompliant(false)]
		protected string name;
		#endregion

		#region Methods

        #region Public Methods
        #region Clone method
        /// <summary>
        /// Each concrete descriptor must return a new instance carrying its own fields.
        /// </summary>
        public abstract object Clone();
		#endregion Clone method

		public abstract long Type { get; }

		#region Serialization methods
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Save our data

			info.AddValue("DescriptorVersion", descriptorVersion);

			info.AddValue("Type", Type);
			info.AddValue("Name", Name);
		}

		public virtual void BKXmlSerialize(XmlTextWriter xmlTextWriter)
		{
			// Save our data

			BKXmlSerializationUtil.WriteElement(xmlTextWriter, "DescriptorVersion", descriptorVersion);

			BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Type", Type);
			BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Name", Name);
		}
		#endregion Serialization methods

		#region Equals method
		/// <summary>
		/// The exact runtime type must match, not just assignability. Derived Equals methods rely
		/// on this before casting.
		/// </summary>
		public override bool Equals(System.Object obj)
		{
			if (obj == null)
				return false;

			if (obj.GetType() != this.GetType())
				return false;

			DescriptorBase d = (DescriptorBase)obj;

			// name is never null once constructed through the string constructor, so this does not
			// throw.
			if (!this.name.Equals(d.name))
				return false;

			return true;
        }
        #endregion Equals method

        #region GetHashCode
        /// <summary>
        /// Only the name is hashed, which keeps hashes consistent with every derived Equals that
        /// adds fields.
        /// </summary>
        public override int GetHashCode()
		{
			return this.name.GetHashCode();
		}
		#endregion
		#endregion Public Methods
		#endregion

		#region Properties
		#region Name property
		/// Name of the data or configuration field that this descriptor represents
		/// <summary>
		/// Name of the data or configuration field that this descriptor represents
		/// </summary>
		public virtual string Name
		{
			get
			{
				return name;
			}
		}
		#endregion Name property
		#endregion Properties

		#region Constructors
		/// <summary>
		/// A blank name is rejected because Equals and GetHashCode dereference it.
		/// </summary>
		public DescriptorBase(string name)
		{

			if ((name == null) || (name.Length == 0))
				throw new ArgumentException("The name of a descriptor must not be blank");

			this.name = name;
		}

		#region Serialize Constructor
		public DescriptorBase(SerializationInfo info, StreamingContext context)
		{
			// Get our saved data

			byte version = info.GetByte("DescriptorVersion");

			if (version == DescriptorBase.descriptorVersion)
			{
				// The type value is read to keep the stream position, but it is not checked here,
				// unlike in the XML constructor.
				long type = info.GetInt64("Type");
				name = info.GetString("Name");
			}
			else
				throw new SerializationException(
					string.Format("Cannot .NET de-serialize 'DescriptorBase' object - expected version: {0}, serialized data has version: {1}",
					DescriptorBase.descriptorVersion, version));
		}
		#endregion Serialize Constructor
		#region  BKXmlSerializable Constructor
		public DescriptorBase(BKXmlTextReader xmlReader)
		{
			// Get our saved data

			byte version = BKXmlSerializationUtil.ReadElementByte(xmlReader, "DescriptorVersion");

			if (version == DescriptorBase.descriptorVersion)
			{
				long type = BKXmlSerializationUtil.ReadElementInt64(xmlReader, "Type");
				// Calls the virtual Type from a base constructor. Derived Type getters must
				// therefore return a constant and must not use derived fields.
				if (type != this.Type)
					throw new InvalidOperationException(
						string.Format("Descriptor base: Read type does not correspont to descriptor type ({0} != {1}",
						type, this.Type));
				name = BKXmlSerializationUtil.ReadElementString(xmlReader, "Name");
			}
			else
				throw new SerializationException(
					string.Format("Cannot IBKXmlSerializable de-serialize 'DescriptorBase' object - expected version: {0}, serialized data has version: {1}",
					DescriptorBase.descriptorVersion, version));
		}
		#endregion  BKXmlSerializable Constructor
		#endregion
	}
}
