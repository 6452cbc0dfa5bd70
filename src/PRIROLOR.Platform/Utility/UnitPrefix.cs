using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Text;
using System.Globalization;

using PRIROLOR.Platform.Tools;
using PRIROLOR.Platform.Utility.COM;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Defines a unit prefix - intended for internal use in the UnitFactory - but may be used by client applications
    /// </summary>
    [Serializable]
    [ClassInterface(ClassInterfaceType.None)]	// No class interface is generated. The user has to support an as explicit interface
    [ComVisible(true)]	// TypeLibrary contains type
    [ComDefaultInterfaceAttribute(typeof(IUnitPrefixCOM))]
    [ProgId("BKPlatform.UnitPrefix")]
    [GuidAttribute("8517E2D1-71A7-4aef-908F-5A3F7BCA28F7")]	// Class id from IDL file
    public class UnitPrefix
        : IUnitPrefix, ICloneable, IUnitPrefixCOM, ISerializable
    {
        #region UnitPrefix private fields
        /// <summary>
        /// Written as "Version"; data without it is restored as version 1.
        /// </summary>
        private const string m_version = "1";
        private string m_name;
        /// <summary>
        /// Power of ten applied by the prefix: 3 means a factor of 1000, so 1.2 k is 1200.
        /// </summary>
        private int m_scale;
        /// <summary>
        /// When true, the name is treated as an ordinary name and not as a prefix.
        /// </summary>
        private bool m_notPrefix;
        private string m_description;
		#endregion


		#region Properties

		/// <summary>
		/// Gets or internally sets the Name of the prefix
		/// </summary>
		public virtual string Name
        {
            get { return m_name; }
            internal set
            {
                // Only null is rejected here; an empty name is accepted.
                if (value == null)
                {
                    throw new ArgumentNullException("Name", "The name must not be 'null'");
                }
                m_name = value;
            }
        }
        /// <summary>
        /// Gets or internally sets the Exponent to the ten e.g. 3 for the prefix 'K' (3 for Kilo, e.g. 1,2 K = 1200)
        /// </summary>
        public virtual int Scale
        {
            get { return m_scale; }
            internal set { m_scale = value; }
        }

        /// <summary>
        /// Gets or internally sets whether this unit is not a prefix but rather a normal name, e.g. Algem will by this property
        /// not be treated as a prefix
        /// </summary>
        public virtual bool NotPrefix
        {
            get { return m_notPrefix; }
            internal set { m_notPrefix = value; }
        }

        /// <summary>
        /// Gets or internally sets the description of this prefix
        /// </summary>
        public virtual string Description
        {
            get { return m_description; }
            internal set { m_description = value; }
        }
        #endregion

        #region COM IUnitPrefixCOM implementation

        /// <summary>
        /// Gets the index of the entry in the UnitPrefixTable. Always -1
        /// </summary>
        int IUnitPrefixCOM.Index { get { return -1; } }
		#endregion
		#region Methods
		/// <summary>
		/// Used internally for serialization of the UnitPrefix object. Populates a passed SerializationInfo object
		/// with the data necessary to serialize this UnitPrefix object
		/// </summary>
		/// <param name="info">SerializationInfo</param>
		/// <param name="context">StreamingContext</param>
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // All four fields are written; the restoring constructor reads all of them for any
            // version of 1 or higher.
            info.AddValue("Version", m_version);
            info.AddValue("name", m_name);
            info.AddValue("scale", m_scale);
            info.AddValue("notPrefix", m_notPrefix);
            info.AddValue("description", m_description);
        }

        #region ICloneable Members
        /// <summary>
        /// Gets a new IUnitPrefixCOM as a clone of this IUnitPrefixCOM
        /// </summary>
        /// <returns>UnitPrefix clone</returns>
        public virtual object Clone()
        {
            // The copy goes through the internal setters, so copying a prefix whose name is null
            // throws.
            return new UnitPrefix(this);
        }
        #endregion


        /// <summary>
        /// Indicates whether the specified object represents the same unit info
        /// </summary>
        /// <param name="obj">Object to compare to the UnitPrefix</param>
        /// <returns>true or false</returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            
            // Any IUnitPrefix implementation is compared through its interface properties, not
            // only UnitPrefix instances.
            IUnitPrefix prefix = obj as IUnitPrefix;
            if (prefix == null)
            {
                return false;
            }

            if (this.Name != prefix.Name)
            {
                return false;
            }
            if (this.Scale != prefix.Scale)
            {
                return false;
            }
            if (this.NotPrefix != prefix.NotPrefix)
            {
                return false;
            }
            if (this.Description != prefix.Description)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Serves as a hash function for a particular type
        /// </summary>
        /// <returns>Returns a value to be used for this ogject in hash tables</returns>
        public override int GetHashCode()
        {
            // Hashes only the name, which Equals also compares, so equal prefixes hash equal.
            return m_name.GetHashCode();
        }

        /// <summary>
        /// Returns a string representation of this UnitPrefix
        /// </summary>
        /// <returns>The name of the UnitPrefix</returns>
        public override string ToString()
        {
            return this.Name;
        }
        #endregion


        #region Constructors
        /// <summary>
        /// Initiates a new object of a <b>UnitPrefix</b>.
        /// </summary>
        internal UnitPrefix()
        {
        }

		/// <summary>
		/// Initiates a new object of a <b>UnitPrefix</b>.
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="scale">Scale</param>
		/// <param name="notPrefix">NotPrefix</param>
		/// <param name="description">Description</param>
		public UnitPrefix(string name, int scale, bool notPrefix, string description)
        {
            // Stored as given without checks, unlike the Name setter.
            m_name = name;
            m_scale = scale;
            m_notPrefix = notPrefix;
            m_description = description;
        }

        /// <summary>
        /// Used internally to deserialize the UnitPrefix object. Constructor is <b>protected</b> (private)
        /// because readonlypublic objects must be handled by the <b>UnitFactory</b>.
        /// </summary>
        /// <param name="info">SerializationInfo</param>
        /// <param name="context">StreamingContext</param>
        protected UnitPrefix(SerializationInfo info, StreamingContext context)
        {
            int dataVersion;
            try
            {
                // A missing or unparsable "Version" entry is treated as version 1.
                dataVersion = int.Parse(info.GetString("Version"), CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                dataVersion = 1;	// Version control too low
            }

            int datastructureVersion = int.Parse(m_version, CultureInfo.InvariantCulture);

            if ((1 <= dataVersion))
            {
                this.m_name = info.GetString("name");
                this.m_scale = info.GetInt32("scale");
                this.m_notPrefix = info.GetBoolean("notPrefix");
                this.m_description = info.GetString("description");
            }
        }

        /// <summary>
        /// Initiates a new instance of a <b>UnitPrefix</b> as a clone of 'UnitPrefix'
        /// </summary>
        /// <param name="info">UnitPrefix to clone</param>
        public UnitPrefix(UnitPrefix info)
        {
            this.Name = info.Name;
            this.Scale = info.Scale;
            this.NotPrefix = info.NotPrefix;
            this.Description = info.Description;
        }
        #endregion
    }
} 
