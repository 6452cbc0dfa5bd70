using System;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
using System.Globalization;

using PRIROLOR.Platform.Tools;
using PRIROLOR.Platform.Utility.COM;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Defines one unit information as given in the UnitDefintion.xml input file
    /// </summary>
    [Serializable]
    [ClassInterface(ClassInterfaceType.None)]	// No class interface is generated. The user has to support an as explicit interface
    [ComVisible(true)]	// TypeLibrary contains type
    [ProgId("BKPlatform.UnitInfo")]
    [GuidAttribute("19935641-7ECA-4977-8E71-77AA363EFFBC")]	// Class id from IDL file
    [ComDefaultInterfaceAttribute(typeof(IUnitInfoCOM))]
    public class UnitInfo
        : IUnitInfo, IUnitInfoCOM, ISerializable, ICloneable
    {
        #region UnitInfo private fields
        /// <summary>
        /// Starts non-null so Equals and GetHashCode work before a name is assigned.
        /// </summary>
        private string m_name = string.Empty;

        /// <summary>
        /// Version 2 added reduceType. The restoring constructor reads it only from data marked
        /// version 2 or higher.
        /// </summary>
        private const string m_version = "2";
        private UnitType m_type;
        /// <summary>
        /// None means "not set"; ReduceType then reports Type.
        /// </summary>
        private UnitType m_reduceType;
        /// <summary>
        /// Defaults: case sensitive, prefixes allowed, number 1.
        /// </summary>
        private bool m_caseSensitive = true;
        private bool m_noPrefix;
        private double m_number = 1.0;
        private string m_definition;
        private string m_description = string.Empty;
        private string[] m_representations;
        private ParseParameters[] m_parameters;
        private IPhysicalQuantity m_physicalQuantity;
        #endregion


        #region Properties
        /// <summary>
        /// Gets or internally sets the Name of unit. Cannot not be an empty string
        /// </summary>
        public virtual string Name
        {
            get { return m_name; }
            internal set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw ErrorUtility.NullBlankString("Name", "UnitInfo.Name (set)");
                }
                m_name = value;
            }
        }
        /// <summary>
        /// Gets or internally sets the Reduce type of unit as an enum member of the enumeration <b>UnitPrefix</b>.
        /// This reduce type is primarily used as a kind of 'dummy' type at reduction (normalization) in cases
        /// not affecting the units. Example: When reducing something like e^x it is illegal
        /// to reduce a unit like (V/m) inside the exponent. One will therefore use reduce type 'dimensionless'
        /// to avoid reduction. ReducType.Dimensionless Reductiontypes Micro - same as Milli, e.g. internally
        /// prefixes (eg. 'µ') of UnitType Micro will not be reduced as long as the ReducedType is Milli</summary>
        /// <remarks>Example. EquationExpression must not reduce 'eMicroV/m' to 'eV'. Reduction condition:
        /// reduction type 'dimensionless'</remarks>
        public virtual UnitType ReduceType
        {
            // Returns the effective reduce type: an unset (None) value falls back to Type, so
            // callers never see None unless Type is None.
            get { return (m_reduceType != UnitType.None) ? m_reduceType : this.Type;}
            internal set { m_reduceType = value; }
        }

        /// <summary>
        /// Gets or internally sets the Type of unit as an enum member of the enumeration <b>UnitPrefix</b>
        /// </summary>
        public virtual UnitType Type
        {
            get { return m_type; }
            internal set { m_type = value; }
        }

        /// <summary>
        /// Gets or internally sets whether the unit is parsed strictly case sensitive - default: true
        /// </summary>
        public virtual bool CaseSensitive
        {
            get { return m_caseSensitive; }
            internal set { m_caseSensitive = value; }
        }

        /// <summary>
        /// Gets or internally sets whether the unit can be prefixed - default: false (unit can
        /// be prefixed)
        /// </summary>
        public virtual bool NoPrefix
        {
            get { return m_noPrefix; }
            internal set { m_noPrefix = value; }
        }

        /// <summary>
        /// Gets or internally sets the unit definition as given in the XML input file: UnitDefinition.xml.
        /// This definition is a question of producing a string definition of the unit in SI-units to ensure compatibility
        /// with all other SI-units (prefixed or not). SI-based units are defined as: unit1^exponent1 x unit2^exponent2 x ...
        /// Example: Newton is defined as: Kilogram x Meter x Second^-2 where 'unit1', 'unit2' is replaced by the unit
        /// 'Kilogram', 'Meter', 'Second' and the exponents are retrieved from the corresponding physical quantity as defined
        /// in the PhysicalQuantities.xml file based on the 'PhysicalQuantityId' part of the 'UnitInput' input string</remarks>
        public virtual string Definition
        {
            get { return m_definition; }
            internal set { m_definition = value; }
        }

        /// <summary>
        /// Gets or internally sets the unit number - this is typically the "s" number of seconds in a day so that the
        /// definition "86400 * s" produces the unit day. Example: Dn is gotten in th the following way: Intensity[Bq/s]
        /// x 86400[s/day] x Time[s] x AbsorbedDoseGamma[Gy/(Bq/m³)] x VolumeAir[m³] = Dn[Gy] - i.e. the physical quantity
        /// dose equivalent is gotten as the product of: Intensity x 86400 x Time x AbsorbedDoseGamma x VolumeAir where
        /// 86400 is gotten as unit definition '86400 * s' and where the unit "day" gives the additional dimension 
        /// [s/day] of the value 86400</remarks>
        public virtual double Number
        {
            get { return m_number; }
            internal set { m_number = value; }
        }

        /// <summary>
        /// Gets or internally sets the list of alternative unit forms is an array of strings. Example 'Megahertz' is the same as
        /// 'Mhz'
        /// The attribute 'CaseSensitive' determines whether the unit and the first character of its prefix is case
        /// sensitive, strict
        /// If the unit is case insensitive, the parser will initially set all units and the first character of their
        /// prefixes to upper case 
        /// and do case insensitive comparisons
        /// This means that if a parsed unit is strict (non-case insensitive), the parser
        /// will initially convert all units and prefixes to upper case and do only
        /// case insensitive comparisons using the parsed units
        /// This means that the attribute caseSensitive is inherited by the parser
        /// </remarks>
        public virtual string[] Representations
        {
            get { return m_representations; }
            internal set { m_representations = value; }
        }


        /// <summary>
        /// Gets or internally gets the description of the unit - optional
        /// </summary>
        public virtual string Description
        {
            get { return m_description; }
            internal set { m_description = value; }
        }

        /// <summary>
        /// Gets or internally gets the IPhysicalQuantity (if any) of this unit - optional
        /// </summary>
        public virtual IPhysicalQuantity PhysicalQuantity
        {
            get { return m_physicalQuantity; }
            internal set { m_physicalQuantity = value; }
        }

        /// <summary>
        /// Gets or internally sets the ParseParameters (if any) of this unit
        /// </summary>
        public virtual ParseParameters [] Parameters
        {
            get { return m_parameters; }
            internal set { m_parameters = value; }
        }

        #endregion

        #region COM implementation

        #region COM IUnitInfoCOM

        /// <summary>
        /// Gets the index of the UnitInfo in the UnitTable. Always -1
        /// </summary>
        [DispIdAttribute(1610743809)]
        int	IUnitInfoCOM.Index { get { return -1; } }

        #endregion
		#endregion

		#region Methods
		/// <summary>
		/// Used internally for serialization of the UnitInfo object. Populates a passed SerializationInfo object
		/// with the data necessary to serialize this UnitInfo object
		/// </summary>
		/// <param name="info">SerializationInfo</param>
		/// <param name="context">StreamingContext</param>
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Parameters are not written, so a restored UnitInfo has Parameters null.
            info.AddValue("Version", m_version);
            info.AddValue("name", m_name);
            // Enum values are stored by name and read back with a case-insensitive Enum.Parse.
            // Renaming a UnitType member breaks loading older data, while reordering the members
            // does not.
            info.AddValue("type", m_type.ToString("G"));
            info.AddValue("reduceType", m_reduceType.ToString("G"));
            info.AddValue("caseSensitive", m_caseSensitive);
            info.AddValue("noPrefix", m_noPrefix);
            info.AddValue("number", m_number);
            info.AddValue("definition", m_definition);
            info.AddValue("description", m_description);
            info.AddValue("representations", m_representations);
            // The physical quantity is written as part of the object graph and restored as a
            // separate object.
            info.AddValue("physicalQuantity", m_physicalQuantity);
        }

        #region ICloneable Members
        /// <summary>
        /// Gets a new UnitInfo as a clone of this UnitInfo
        /// </summary>
        /// <returns>UnitInfo clone</returns>
        public virtual object Clone()
        {
            // Goes through the copy constructor, which copies the arrays and shares the physical
            // quantity.
            return new UnitInfo(this);
        }
        #endregion


        /// <summary>
        /// Indicates whether the specified object represents the same unit info
        /// </summary>
        /// <param name="obj">Object to compare to the UnitInfo</param>
        /// <returns>true or false</returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            UnitInfo info = obj as UnitInfo;
            if (info == null)
            {
                return false;
            }

            // Equality covers Name, Type, effective ReduceType, CaseSensitive, NoPrefix, Number
            // (exact), Definition and Representations. Description, PhysicalQuantity and
            // Parameters are ignored.
            if (this.Name != info.Name)
            {
                return false;
            }
            if (this.Type != info.Type)
            {
                return false;
            }
            // Compares effective values: an unset reduce type equals an explicit one that matches
            // Type.
            if (this.ReduceType != info.ReduceType)
            {
                return false;
            }
            if (this.CaseSensitive != info.CaseSensitive)
            {
                return false;
            }
            if (this.NoPrefix != info.NoPrefix)
            {
                return false;
            }
            if (this.Number != info.Number)
            {
                return false;
            }
            if (this.Definition != info.Definition)
            {
                return false;
            }

            // I has representations?
            if (this.Representations != null)
            {
                if (info.Representations != null)
                {
                    // Both have representations. Check equality

                    if (this.Representations.Length != info.Representations.Length)
                    {
                        return false;
                    }

                    // Order-independent check: {"MHz","Megahertz"} matches {"Megahertz","MHz"}.
                    // Each entry of this array counts at most once.
                    int matchcount = 0;
                    for (int i = 0; i < this.Representations.Length; i++)
                    {
                        for (int j = 0; j < info.Representations.Length; j++)
                        {
                            if (this.Representations[i] == info.Representations[j])
                            {
                                matchcount++;
                                break;
                            }
                        }
                    }
                    if (matchcount != info.Representations.Length)
                    {
                        return false;
                    }
                }
                else
                {
                    // Null and non-null representation arrays never match, even when the non-null
                    // array is empty.
                    return false;
                }
            }
            else
            {
                if (info.Representations != null)
                {
                    return false;
                }
            }

            return true;
        }


        /// <summary>
        /// Generates a hash code
        /// </summary>
        /// <returns>Returns a code to be used for this ogject in hash tables</returns>
        public override int GetHashCode()
        {
            // Hashes Definition, or Name when there is no definition. Equals compares both, so
            // equal objects get equal hashes.
            if (m_definition == null)
            {
                return m_name.GetHashCode();
            }
            else
            {
                return m_definition.GetHashCode();
            }
        }

        /// <summary>
        /// Returns a string representation of this UnitInfo
        /// </summary>
        /// <returns>The name of the UnitInfo</returns>
        public override string ToString()
        {
            return this.Name;
        }
		#endregion




		#region Constructors
		/// <summary>
		/// Initiates a new object of a <b>UnitInfo</b>. This constructor is primarily for internal testing purposes
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="type">Type</param>
		/// <param name="number">Number</param>
		/// <param name="definition">Definition</param>
		/// <param name="physicalQuantityId">PhysicalQuantityId</param>
		public UnitInfo(string name, UnitType type, double number, string definition, string physicalQuantityId)
        {
            // Reduce type stays None, so ReduceType reports Type. CaseSensitive is true, NoPrefix
            // is false and there are no representations.
            m_name = name;
            m_type = type;
            m_caseSensitive = true;
            m_noPrefix = false;
            m_definition = definition;
            m_number = number;

            // A null id means no physical quantity. An id missing from the factory table throws an
            // ArgumentOutOfRangeException-style error instead of leaving the quantity null.
            if (physicalQuantityId != null)
            {
                m_physicalQuantity = UnitFactory.PhysicalQuantityTableStatic[physicalQuantityId];
                if (m_physicalQuantity == null)
                {
                    throw ErrorUtility.ArgumentRange("physicalQuantityId", "{0} - PhysicalQuantityId: '{1}' does not denote a known physical quantity", "UnitInfo constructor", physicalQuantityId);
                }
            }
            // The generated description embeds the name, e.g. "Unit: m".
            m_description = string.Format("Unit: {0}", name);
            m_representations = null;
        }

		/// <summary>
		/// Initiates a new object of a <b>UnitInfo</b>. This constructor is primarily for internal testing purposes
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="type">Type</param>
		/// <param name="caseSensitive">CaseSensitive</param>
		/// <param name="noPrefix">NoPrefix</param>
		/// <param name="number">Number</param>
		/// <param name="definition">Definition</param>
		/// <param name="representations">Representations</param>
		/// <param name="description">Description</param>
		/// <param name="physicalQuantity">PhysicalQuantity</param>
		public UnitInfo(string name, UnitType type, bool caseSensitive, bool noPrefix, double number, string definition, string[] representations, string description, IPhysicalQuantity physicalQuantity)
            : this(name, type, caseSensitive, noPrefix, number, definition, representations, description, physicalQuantity, null)
        {
        }

		/// <summary>
		/// Initiates a new object of a <b>UnitInfo</b>. This constructor is primarily for internal testing purposes
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="type">Type</param>
		/// <param name="caseSensitive">CaseSensitive</param>
		/// <param name="noPrefix">NoPrefix</param>
		/// <param name="number">Number</param>
		/// <param name="definition">Definition</param>
		/// <param name="representations">Representations</param>
		/// <param name="description">Description</param>
		/// <param name="physicalQuantity">PhysicalQuantity</param>
		/// <param name="parameters">Parameters</param>
		public UnitInfo(string name, UnitType type, bool caseSensitive, bool noPrefix, double number, string definition, string[] representations, string description, IPhysicalQuantity physicalQuantity, ParseParameters [] parameters)
        {
            // Arrays and the physical quantity are stored as passed, and reduce type stays None.
            m_name = name;
            m_type = type;
            m_caseSensitive = caseSensitive;
            m_noPrefix = noPrefix;
            m_number = number;
            m_definition = definition;
            m_physicalQuantity = physicalQuantity;
            m_description = description;
            m_representations = representations;
            m_parameters = parameters;
        }

		/// <summary>
		/// Initiates a new object of a <b>UnitInfo</b>. This constructor is primarily for internal testing purposes
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="type">Type</param>
		/// <param name="reduceType">ReduceType</param>
		/// <param name="caseSensitive">CaseSensitive</param>
		/// <param name="noPrefix">NoPrefix</param>
		/// <param name="number">Number</param>
		/// <param name="definition">Definition</param>
		/// <param name="representations">Representations</param>
		/// <param name="description">Description</param>
		/// <param name="physicalQuantity">PhysicalQuantity</param>
		/// <param name="parameters">Parameters</param>
		public UnitInfo(string name, UnitType type, UnitType reduceType, bool caseSensitive, bool noPrefix, double number, string definition, string[] representations, string description, IPhysicalQuantity physicalQuantity, ParseParameters[] parameters)
            : this(name, type, caseSensitive, noPrefix, number, definition, representations, description, physicalQuantity, parameters)
        {
            // Runs after the chained constructor. Passing None here keeps the fallback to Type.
            m_reduceType = reduceType;
        }

        /// <summary>
        /// Initiates a new instance of a <b>UnitInfo</b> as a clone of 'UnitInfo'
        /// </summary>
        /// <param name="info">UnitInfo to clone</param>
        public UnitInfo(UnitInfo info)
        {
            // The copy goes through the internal setters, so copying a UnitInfo whose name is null
            // or empty throws.
            this.Name = info.Name;
            this.Type = info.Type;
            // The source getter returns the effective reduce type, so the copy stores Type
            // explicitly where the source had None. Equals still treats both as equal.
            this.ReduceType = info.ReduceType;
            this.CaseSensitive = info.CaseSensitive;
            this.NoPrefix = info.NoPrefix;
            this.Number = info.Number;
            this.Definition = info.Definition;
            this.Description = info.Description;
            this.PhysicalQuantity = info.PhysicalQuantity;

            string[] representations = info.Representations;
            if (representations != null)
            {
                // Shallow array copies: the copy gets its own arrays, but their elements are
                // copied as Array.Clone copies them.
                this.Representations = (string[])representations.Clone();
            }
            ParseParameters[] parameters = info.Parameters;
            if (parameters != null)
            {
                this.Parameters = (ParseParameters[])parameters.Clone();
            }
        }

        /// <summary>
        /// Used internally to deserialize the UnitInfo object. Constructor is <b>protected</b> (private)
        /// because readonlypublic objects must be handled by the <b>UnitInfo</b>.
        /// </summary>
        /// <param name="info">SerializationInfo</param>
        /// <param name="context">StreamingContext</param>
        protected UnitInfo(SerializationInfo info, StreamingContext context)
        {
            int dataVersion;
            try
            {
                // Data without a readable "Version" entry is treated as version 1.
                dataVersion = int.Parse(info.GetString("Version"), CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                dataVersion = 1;	// Version control too low
            }

            int datastructureVersion = int.Parse(m_version, CultureInfo.InvariantCulture);

            if ((1 <= dataVersion))
            {
                m_name = info.GetString("name");
                // Case-insensitive parse of the enum name written by GetObjectData.
                m_type = (UnitType)Enum.Parse(typeof(UnitType), info.GetString("type"), true);
                m_caseSensitive = info.GetBoolean("caseSensitive");
                m_noPrefix = info.GetBoolean("noPrefix");
                m_number = info.GetDouble("number");
                m_definition = info.GetString("definition");
                m_description = info.GetString("description");
                m_representations = (string[])info.GetValue("representations", typeof(string[]));
                m_physicalQuantity = (IPhysicalQuantity)info.GetValue("physicalQuantity", typeof(IPhysicalQuantity));

                // Temporary hack - a unit_type other is recorded - this should be resolved eventually
                if (m_type == UnitType.Other)
                {
                    if (m_name == "sr")
                    {
                        m_type = UnitType.SIDerived;
                    }
                }            
            }
            // Version 1 data has no reduceType entry, which leaves it None so ReduceType reports
            // Type.
            if (2 <= dataVersion)
            {
                m_reduceType = (UnitType)Enum.Parse(typeof(UnitType), info.GetString("reduceType"), true);
            }
        }
		#endregion
	}
} 
