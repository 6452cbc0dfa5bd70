using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
using System.Globalization;

using PRIROLOR.Platform.Tools;
using PRIROLOR.Platform.Utility.COM;


namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// Represents a Physical Quantity as defined by one input phrase in the UnitDefinition.xml file
	/// </summary>
	[Serializable]
	[ClassInterface(ClassInterfaceType.None)]	// No class interface is generated. The user has to support an as explicit interface
	[ComVisible(true)]	// TypeLibrary contains type
	[ProgId("BKPlatform.PhysicalQuantity")]
	[GuidAttribute("C4B78B70-7993-49c2-BF05-52B5CB98A037")]	// Class id from IDL file
	[ComDefaultInterfaceAttribute(typeof(IPhysicalQuantityCOM))]
	public class PhysicalQuantity
		: IPhysicalQuantity, IPhysicalQuantityCOM, ISerializable
	{
		#region PhysicalQuantity constants
		/// <summary>
		/// The Length of the exponents vector defining a physical quantity
		/// </summary>
		public const int VectorLength = 7;

		#endregion

		#region PhysicalQuantity private fields
		/// <summary>
		/// The version is written as the "Version" entry. The restoring constructor decides what to
		/// read by which entry names are present, not by this number.
		/// </summary>
		private const string	m_version = "1";

		private string m_id;
		private string m_name;
		/// <summary>
		/// Always holds VectorLength (7) values once set, in the dimension order given on
		/// Exponents. The parameterless constructor leaves it null until the Exponents setter runs.
		/// </summary>
		private double[] m_exponents;

		// Lazy initiation
		private string	m_standardUnitText;
		/// <summary>
		/// Built from m_standardUnitText on first access and never serialized. A restored instance
		/// rebuilds it on demand.
		/// </summary>
		private IUnit	m_standardUnit;
		/// <summary>
		/// Cached SI-basic parts of the standard unit, filled on first access of StandardUnitParts.
		/// </summary>
		private ArrayList	m_standardUnitParts;

		// Optional fields:
		private string	m_description;
		/// <summary>
		/// Optional values. Both constructors and deserialization default them to None, false and
		/// an empty reference text.
		/// </summary>
		private PhysicalQuantityCharacteristics	m_characteristics;
		private bool	m_isAbsolute;
		private string	m_defaultReferenceValueText;
		// Lazy initiation
		private IUnit	m_defaultReferenceValue;
		#endregion

		#region Properties

		/// <summary>
		/// Gets a localized description of the condition - Optional
		/// </summary>
		public virtual string Description
		{
			get { return m_description; }
		}

		/// <summary>
		/// Gets or internally sets the Exponents of this physical quantity. The exponents are the
		/// exponents of the basic dimensions: length, mass, time, electric current, temperature, amount
		/// of substance and the luminous. The exponents need not be integer valued
		/// </summary>
		public virtual double[] Exponents
		{
			// Returns a copy, so callers cannot change the stored exponents. This requires the
			// exponents to have been set.
			get { return (double[])m_exponents.Clone(); }
			internal set
			{
				if (value == null)
				{
					throw new ArgumentNullException("The exponents must not be 'null'");
				}

				if (value.Length != VectorLength)
				{
					throw new ArgumentException("PhysicalQuantity: Exponents must have length " + VectorLength);
				}
				// Stores a copy, so later changes to the caller's array do not reach this
				// instance.
				m_exponents = (double[])value.Clone();
			}
		}

		/// <summary>
		/// Gets or internally sets the Id of this physical quantity
		/// </summary>
		public virtual string Id
		{
			get { return m_id; }
			internal set
			{
				// Rejects both null and the empty string, so "" is never accepted through this
				// setter.
				if (string.IsNullOrEmpty(value))
				{
					throw ErrorUtility.NullBlankString("id", "PhysicalQuantity.Id (set)");
				}
				m_id = value;
			}
		}



		/// <summary>
		/// Gets whether the physical quantity is 'dimensionless'; all exponents are 0
		/// </summary>
		public bool IsDimensionless
		{
			get
			{
				// Exact comparison: an exponent of 1e-20 already makes the quantity dimensional,
				// while -0.0 counts as zero.
				for (int i = 0; i < m_exponents.Length; i++)
				{
					if (m_exponents[i] != 0.0)
					{
						return false;
					}
				}
				return true;
			}
		}

		/// <summary>
		/// Gets whether the physical quantity is defined as Absolute or as a difference (Absolute - Absolute)
		/// </summary>
		/// <remarks> Implements HRES9. Example: Xs-Bg/Bg
		/// This attribute defines whether a pysical quantity is
		/// absolute (can be null) or determines a difference between two absolute physical quantities (can
		/// be negative).</remarks>
		public bool IsAbsolute
		{
			get { return m_isAbsolute; }
		}

		/// <summary>
		/// Gets the characteristics of this physical quantity - Optional
		/// </summary>
		public PhysicalQuantityCharacteristics Characteristics
		{
			get { return m_characteristics; }
		}

		/// <summary>
		/// Gets the default reference value of this physical quantity (if any). The value is created from its
		/// input string when it is first accessed
		/// </summary>
		public IUnit DefaultReferenceValue
		{
			get
			{
				// A null or empty text means there is no reference value and the property returns
				// null. Otherwise the unit is parsed once against this quantity and then reused.
				if (m_defaultReferenceValue == null && !string.IsNullOrEmpty(m_defaultReferenceValueText))
				{
					m_defaultReferenceValue = UnitFactory.Factory.CreateUnit(m_defaultReferenceValueText, this);
				}
				return m_defaultReferenceValue;
			}
		}

		/// <summary>
		/// Gets or internally sets the Name of this physical quantity. Does not need to be unique
		/// </summary>
		public virtual string Name
		{
			get { return m_name; }
			internal set
			{
				if (string.IsNullOrEmpty(value))
				{
					throw ErrorUtility.NullBlankString("name", "PhysicalQuantity.Name (set)");
				}
				m_name = value; 
			}
		}


		/// <summary>
		/// Gets the standard unit of this physical quantity. This 'StandardUnit' is a string expression
		/// defining an (SI - not necessarily) unit for all physical quantities with these exponents, e.g. for
		/// physical quantity 'Acceleration' the physical quantity has the same exponents as 'm/s²' etc.
		/// This input string is parsed to give an Unit object
		/// </summary>
		public IUnit StandardUnit
		{
			get
			{
				if (m_standardUnit == null)
				{
					// Parsed once and cached. Later calls return the same object even if another
					// caller holds it.
					m_standardUnit = UnitFactory.Factory.CreateUnit(m_standardUnitText, this);
				}
				return m_standardUnit;
			}
		}

		/// <summary>
		/// The standard unit for this physical quantity expressed by means of SI-basic units
		/// </summary>
		public virtual ArrayList StandardUnitParts
		{
			get
			{
				if (m_standardUnitParts == null)
				{
					// Normalizes to SI basic units with no prefix reduction. The resulting parts
					// are cached, so they reflect the standard unit as of the first call.
					IUnit unit = StandardUnit.Normalize(UnitType.SIBasic, UnitPrefixReduction.None, null, false);
					m_standardUnitParts = unit.UnitParts;
				}
				return m_standardUnitParts;
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Checks whether the exponents are 'equal'. This implementation requires a bitwise check (no tolerance)
		/// </summary>
		/// <param name="compareExponents">The exponents to be tested for equality with the physical quantity</param>
		/// <returns>true or false</returns>
		public bool ExponentsEquals(double[] compareExponents)
		{
			// Two null vectors count as equal; a null vector never equals a non-null one.
			if (compareExponents == null)
			{
				if (m_exponents == null)
				{
					return true;
				}
				return false;
			}

			if (m_exponents == null)
			{
				return false;
			}
			// Both vectors must have exactly VectorLength entries. A length-7 vector against a
			// length-6 one is unequal without comparing values.
			if (!(m_exponents.Length == compareExponents.Length) || compareExponents.Length != VectorLength)
			{
				return false;
			}

			// No tolerance: 0.5 and 0.5000001 are different exponents.
			for (int i = 0; i < VectorLength; i++)
			{
				if (m_exponents[i] != compareExponents[i])
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Used internally for serialization of the PhysicalQuantity object. Populates a passed SerializationInfo object
		/// with the data necessary to serialize this <b>PhysicalQuantity</b> object
		/// </summary>
		/// <param name="info">SerializationInfo</param>
		/// <param name="context">StreamingContext</param>
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Version", m_version);

			info.AddValue("id", m_id);
			info.AddValue("name", m_name);
			// The exponents array is written as a whole and read back as double[] by the restoring
			// constructor.
			info.AddValue("exponents", m_exponents);
			info.AddValue("standardUnitText", m_standardUnitText);
			// The parsed unit is never written. The key is kept with a null value, and the unit is
			// rebuilt from standardUnitText after restore.
			info.AddValue("standardUnit", null);
			info.AddValue("description", m_description);

			// Optional fields:
			info.AddValue("isAbsolute", m_isAbsolute);
			// Written as the enum value and read back with the same type by the restoring
			// constructor.
			info.AddValue("characteristics", m_characteristics);
			info.AddValue("defaultReferenceValueText", m_defaultReferenceValueText);
		}

		#region COM IPhysicalQuantityCOM Interface Members

		/// <summary>
		/// Gets the standard unit of this physical quantity. This 'StandardUnit' is a string expression
		/// defining an (SI - not necessarily) unit for all physical quantities with these exponents, e.g. for
		/// physical quantity 'Acceleration' the physical quantity has the same exponents as 'm/s²' etc.
		/// This input string is parsed to give an Unit object
		/// </summary>
		IUnitCOM IPhysicalQuantityCOM.StandardUnit
		{
			// The cast requires the unit returned by the factory to also implement IUnitCOM;
			// otherwise an InvalidCastException is raised.
			get { return (IUnitCOM)this.StandardUnit; }
		}

		#endregion

		/// <summary>
		/// Serves as a hash function for a particular type
		/// </summary>
		/// <returns>Returns a value to be used for this ogject in hash tables</returns>
		public override int GetHashCode()
		{
			unchecked
			{
				int hash = (m_id != null) ? m_id.GetHashCode() : 0;
				hash = hash * 31 + ((m_name != null) ? m_name.GetHashCode() : 0);
				if (m_exponents != null)
				{
					foreach (double e in m_exponents)
					{
						hash = hash * 31 + (e == 0.0 ? 0.0 : e).GetHashCode();
					}
				}
				return hash;
			}
		}

		/// <summary>
		/// Indicates whether the specified object represents the same PhysicalQuantity
		/// </summary>
		/// <param name="obj">Object to compare to this PhysicalQuantity</param>
		/// <returns>true or false</returns>
		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			// Any PhysicalQuantity or subclass is compared. Id, Name and exponents must match
			// exactly.
			PhysicalQuantity pq = obj as PhysicalQuantity;
			if (pq == null)
			{
				return false;
			}

			if (m_id != pq.Id)
			{
				return false;
			}
			if (m_name != pq.Name)
			{
				return false;
			}
			// The other side's Exponents getter returns a copy, so this comparison cannot alter
			// it.
			if (!ExponentsEquals(pq.Exponents))
			{
				return false;
			}
			// The description only matters when both sides have one: "" against "Speed" still
			// compares equal. IsAbsolute, characteristics and unit texts are not compared.
			if (!string.IsNullOrEmpty(m_description) && !string.IsNullOrEmpty(pq.Description))
			{
				if (m_description != pq.Description)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Returns a string representation of this PhysicalQuantity
		/// </summary>
		/// <returns>The name of the PhysicalQuantity</returns>
		public override string ToString()
		{
			// Returns the name, which is empty for an instance from the parameterless constructor.
			return this.Name;
		}
		#endregion

		#region Constructors

		/// <summary>
		/// Initiates a new instance of a PhysicalQuantity
		/// </summary>
		public PhysicalQuantity()
		{
			// Leaves exponents and standard unit text null. Exponents, IsDimensionless and
			// StandardUnit need them assigned before use.
			m_id = string.Empty;
			m_name = string.Empty;
			m_exponents = null;
			m_standardUnit = null;
			m_description = string.Empty;
			m_characteristics = PhysicalQuantityCharacteristics.None;
			m_isAbsolute = false;
			m_defaultReferenceValue = null;
			m_defaultReferenceValueText = string.Empty;
		}

		/// <summary>
		/// Initiates a new object of a <b>PhysicalQuantity</b>.
		/// </summary>
		/// <param name="id">Id - required</param>
		/// <param name="name">Name - required</param>
		/// <param name="exponents">Exponents</param>
		/// <param name="standardUnitText">Standard unit text</param>
		/// <param name="description">Description</param>
		public PhysicalQuantity(string id, string name, double[] exponents, string standardUnitText, string description)
		{
			// Exponents must be non-null with length 7, and the standard unit text must be
			// non-null, because StandardUnit parses that text later.
			if (exponents == null)
			{
				throw ErrorUtility.NullArgument("exponents", "PhysicalQuantity Constructor");
			}

			if (exponents.Length != PhysicalQuantity.VectorLength)
			{
				throw ErrorUtility.Argument("exponents", "{0} - Exponents must be an Array of length: '{1}' (actual length is: '{2}')",
					"PhysicalQuantity Constructor", PhysicalQuantity.VectorLength, exponents.Length);
			}

			if (standardUnitText == null)
			{
				throw ErrorUtility.NullArgument("standardUnitText", "PhysicalQuantity Constructor");
			}

			m_id = id;
			m_name = name;
			m_exponents = exponents;		
			m_standardUnitText = standardUnitText;

			m_description = description;
			m_isAbsolute = false;
			m_characteristics = PhysicalQuantityCharacteristics.None;
			// Defaults: not absolute, no characteristics, and an empty reference text, which
			// DefaultReferenceValue treats as "no reference value".
			m_defaultReferenceValueText = string.Empty;
			m_defaultReferenceValue = null;
		}

		/// <summary>
		/// Initiates a new object of a <b>PhysicalQuantity</b>.
		/// </summary>
		/// <param name="id">Id - required</param>
		/// <param name="name">Name - required</param>
		/// <param name="exponents">Exponents</param>
		/// <param name="standardUnitText">Standard unit string</param>
		/// <param name="description">Description</param>
		/// <param name="isAbsolute">IsAbsolute</param>
		/// <param name="characteristics">Characteristics</param>
		/// <param name="defaultReferenceValueText">DefaiultReferenceValue</param>
		public PhysicalQuantity(string id,
			string name,
			double[] exponents,
			string standardUnitText,
			string description,
			bool isAbsolute,
			PhysicalQuantityCharacteristics characteristics,
			string defaultReferenceValueText)
			: this(id, name, exponents, standardUnitText, description)
		{
			// The chained constructor has already validated exponents and unit text. These
			// optional values then replace its defaults, and a null reference text behaves like an
			// empty one.
			m_isAbsolute = isAbsolute;
			m_characteristics = characteristics;
			m_defaultReferenceValueText = defaultReferenceValueText;
		}

		/// <summary>
		/// Used internally to deserialize the PhysicalQuantity object. Constructor is protected (private)
		/// because readonlypublic objects must be handled by the 'PhysicalQuantityTable'
		/// </summary>
		/// <param name="info">SerializationInfo</param>
		/// <param name="context">StreamingContext</param>
		protected PhysicalQuantity(SerializationInfo info, StreamingContext context)
		{
			// Entry names are collected first so optional entries can be tested before reading.
			// Getting a missing name from SerializationInfo throws a SerializationException.
			List<string> names = new List<string>();
			foreach (SerializationEntry se in info)
			{
				names.Add(se.Name);
			}

			int datastructureVersion = int.Parse(m_version, CultureInfo.InvariantCulture);
			if (names.Contains("Version"))
			{
				int dataVersion = int.Parse(info.GetString("Version"), CultureInfo.InvariantCulture);
			}
		


			// Required entries: data without id, name, exponents or standardUnitText fails to
			// load.
			m_id = info.GetString("id");
			m_name = info.GetString("name");
			m_exponents = (double[])info.GetValue("exponents", typeof(double[]));
			// The cached unit, its parts and the reference value stay null here and are rebuilt on
			// first access.
			m_standardUnitText = info.GetString("standardUnitText");
			// The StandardUnit is created when it is accessed (lazy initiation)

			if (names.Contains("description"))
			{
				// Each optional entry falls back to the constructor default, so data written
				// without it still loads.
				m_description = info.GetString("description");
			}
			else
			{
				m_description = string.Empty;
			}

			if (names.Contains("isAbsolute"))
			{
				m_isAbsolute = info.GetBoolean("isAbsolute");
			}
			else
			{
				m_isAbsolute = false;
			}

			if (names.Contains("characteristics"))
			{
				m_characteristics = (PhysicalQuantityCharacteristics)info.GetValue("characteristics", typeof(PhysicalQuantityCharacteristics));
			}
			else
			{
				m_characteristics = PhysicalQuantityCharacteristics.None;
			}

			if (names.Contains("defaultReferenceValueText"))
			{
				m_defaultReferenceValueText = info.GetString("defaultReferenceValueText");
			}
			else
			{
				m_defaultReferenceValueText = string.Empty;
			}
		}

		#endregion
	}
}
