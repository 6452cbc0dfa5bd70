#region Using directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.COM;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;

#endregion

namespace PRIROLOR.Platform.Utility
{
	#region Unit

	/// <summary>
	/// Represents a Unit and provides read-only access to the associated properties.
	/// This class provides methods to manipulate the Unit to modify it's various properties.
	/// </summary>
	[Serializable]
	[ComDefaultInterface(typeof (IUnitCOM))]
	[ProgId("BKPlatform.Unit")]
	[Guid("4737F209-78C5-4acc-8E27-C76D5565DFE0")]
	[ClassInterface(ClassInterfaceType.None)]
	public class Unit: IUnit, IUnitCOM, ICloneable, ISerializable, IBKXmlSerializable
	{
		#region Class Properties.

		protected const string m_version = "1";
		protected static System.Text.RegularExpressions.Regex m_regexFloating;

		/// <summary>
		/// String representation of the Unit
		/// </summary>
		private string m_text;
		/// <summary>
		/// String representation of units part except the number
		/// </summary>
		private string m_unitText;
		/// <summary>
		/// Numerical representation of the Unit
		/// </summary>
		private double m_number;
		/// <summary>
		/// The cultureInfo used to format the Unit
		/// </summary>
		private System.Globalization.CultureInfo m_cultureInfo;
		/// <summary>
		/// ArrayList of string representation of units part except the number
		/// </summary>
		private ArrayList m_parts;
		/// <summary>
		/// Array of SIExponents
		/// </summary>
		internal double[] m_siExponents;
		/// <summary>
		/// SI Scale Factor
		/// </summary>
		internal double m_siScaleFactor;
		/// <summary>
		/// A user object that can be attached to a Unit
		/// </summary>
		private object m_userObject;
		/// <summary>
		/// Indicates if the Unit can be modified
		/// </summary>
		private bool m_readOnly;
		/// <summary>
		/// The IPhysicalQuantity associated with the Unit (if null there will be an attempt to resolve when needed)
		/// </summary>
		private IPhysicalQuantity m_physicalQuantity;
		/// <summary>
		/// The reference value, used with values modified with PowerOf10 Logarithmic units
		/// </summary>
		private IUnit m_reference;
		internal PhysicalQuantityExponents m_physicalQuantityExponents;

		#endregion

		#region Class Methods (Public)

		/// <summary>
		/// Creates a copy of the Unit
		/// </summary>
		/// <returns>A copy of the Unit</returns>
		public virtual object Clone()
		{
			return new Unit(this);
		}

		/// <summary>
		/// Adds all serializable data with the <see cref="SerializationInfo"/> object
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/> object to put the serialized data into</param>
		/// <param name="context">Specifies the source and the destination for the serialization stream</param>
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Version", m_version);
			info.AddValue("Number", NumberInternal);
			info.AddValue("UnitText", UnitTextInternal);
			info.AddValue("ReadOnly", m_readOnly);
		}

		/// <summary>
		/// Creates a string containing the serialized representation of the Unit
		/// </summary>
		/// <returns>A string with the seralized representation of the Unit</returns>
		public string ToSerializedString()
		{
			string serializedString;
			// The order of the fields is fixed, because FromSerializedString reads them by index.
			// 0 is "IUnit", 1 is the version, 2 the number, 3 the unit text, 4 ReadOnly, 5 the
			// physical quantity id, 6 to 8 the reference number, text and ReadOnly, 9 the
			// reference's physical quantity and 10 the exponents.
			string firstPartString = string.Format(CultureInfo.InvariantCulture, "IUnit;{0};", new object[] {m_version});
			// "R" keeps a round-trippable number, so parsing it back yields the same double.
			string secondPartString = string.Format(CultureInfo.InvariantCulture, "{0:R};{1};{2};", new object[] {NumberInternal, UnitTextInternal, m_readOnly});
			// An empty field keeps the index of every later field, so an absent physical quantity
			// still leaves the reference fields at 6 to 8.
			string thirdPartString = ";";
			string fourthPartString = ";";
			// Three empty fields stand in for the reference number, text and ReadOnly when there
			// is no reference.
			string fifthPartString = ";;;";

			if (m_physicalQuantity != null)
				thirdPartString = string.Format(CultureInfo.InvariantCulture, "{0};", m_physicalQuantity.Id);

			if (m_reference != null)
			{
				fifthPartString = string.Format(CultureInfo.InvariantCulture, "{0:R};{1};{2};", ((Unit)Reference).NumberInternal, ((Unit)Reference).UnitTextInternal, Reference.ReadOnly);
				if (((Unit)m_reference).m_physicalQuantity != null)
					fourthPartString = string.Format(CultureInfo.InvariantCulture, "{0};", ((Unit)m_reference).m_physicalQuantity.ToString());
			}


			// The fifth part is joined before the fourth, so the reference fields land at indexes
			// 6 to 8 and the reference's physical quantity at index 9, as FromSerializedString
			// expects.
			serializedString = firstPartString + secondPartString + thirdPartString + fifthPartString + fourthPartString;

			// The exponents go to index 10 only when the mode is on; the reader treats a missing
			// or empty index 10 as no exponents.
			if (UnitFactory.CalculateAndUsePhysicalQuantityExponents && m_physicalQuantityExponents != null)
			{
				serializedString += m_physicalQuantityExponents.ToSerializedString();
			}
			// The closing separator makes the exponents field end in ';' even when it is empty.
			serializedString += ';';

			//Replace local number decimal separator skaber problemer, hvis der skal konverteres til en anden language version
			serializedString = serializedString.Replace(",", ".");


			return serializedString;
		}

		/// <summary>
		/// Constructs the Unit based on the serialized string.
		/// </summary>
		/// <param name="serializedString">The serialized string.</param>
		public void FromSerializedString(string serializedString)
		{
			string[] unitParts = serializedString.Split(';');
			// The current thread's culture is used to turn the invariant '.' back into the local
			// decimal separator below.
			m_cultureInfo = Thread.CurrentThread.CurrentCulture;
			// Every field is reset first, so nothing from an earlier state survives a partial or
			// empty string.
			this.m_physicalQuantity = null;

			this.m_text = string.Empty;
			this.m_number = 1.0;
			this.m_unitText = string.Empty;
			this.m_parts = null;
			this.m_siExponents = null;
			this.m_siScaleFactor = 1.0;
			this.m_reference = null;
			this.m_physicalQuantityExponents = null;


			// String.Split always returns at least one element, so this branch cannot be taken; an
			// empty string goes to the next check instead.
			if (unitParts.Length == 0)
			{
				return;
			}

			// A string without ';' is not in the serialized format and is parsed as plain unit
			// text.
			if (unitParts.Length == 1)
			{
				// If first and only part is empty, then Unit is empty
				//
				if (string.IsNullOrEmpty(unitParts[0]))
				{
					return;
				}

				// The full unit-string is set as the Text
				//
				this.TextInternal = serializedString.Replace(".", this.m_cultureInfo.NumberFormat.NumberDecimalSeparator);
				return;
			}

			string unitType = unitParts[0];
			string unitVersion = unitParts[1];
			// The type and the version must match exactly; any other version is rejected rather
			// than read.
			if (unitType != "IUnit")
			{
				throw new ArgumentException("The serializedString \"" + serializedString + "\" is not a valid serialized unit string", "serializedString");
			}
			if (unitVersion != m_version)
			{
				throw new ArgumentException("The serializedString \"" + serializedString + "\" version is not supported", "serializedString");
			}
		    try
		    {
                // The physical quantity must be set before the unit text, because the
                // PhysicalQuantity setter throws once SI exponents and unit text exist.
                if (!string.IsNullOrEmpty(unitParts[5])) PhysicalQuantity = UnitFactory.PhysicalQuantityTableStatic[unitParts[5]];
		    }
		    catch (Exception exception)
		    {
				throw new ArgumentException("The physical quantity, of the serialized unit string, was not valid", exception);
		    }

			// NumberInternal throws if the current number is 0; the reset above set it to 1, so
			// this assignment is allowed.
			NumberInternal = double.Parse(unitParts[2], CultureInfo.InvariantCulture);
			// Setting the unit text multiplies the number already set by any number inside the
			// text. The number is therefore set first, and its value is kept when the text holds
			// none.
			UnitTextInternal = unitParts[3].Replace(CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator, this.m_cultureInfo.NumberFormat.NumberDecimalSeparator);
			// ReadOnly is set last, so the setters above are not blocked by it.
			ReadOnly = bool.Parse(unitParts[4]);

			// set references if nessersary
			//
			try
			{
				// A reference is rebuilt only when its number and ReadOnly fields are both
				// present; index 9 supplies its physical quantity.
				if (Reference == null && !string.IsNullOrEmpty(unitParts[6]) && !string.IsNullOrEmpty(unitParts[8]))
				{
					Unit temp = new Unit();
                    // Here too the physical quantity is set before the reference's unit text.
                    temp.PhysicalQuantity = UnitFactory.PhysicalQuantityTableStatic[unitParts[9]];
					temp.NumberInternal = double.Parse(unitParts[6], CultureInfo.InvariantCulture);
					temp.UnitTextInternal = unitParts[7].Replace(CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator, this.m_cultureInfo.NumberFormat.NumberDecimalSeparator);
					temp.ReadOnly = bool.Parse(unitParts[8]);
					// The Reference setter rebuilds this unit's text so that it includes the
					// reference.
					Reference = temp;
				}
			}
			catch (Exception exception)
			{
				throw new ArgumentException("The reference value, of the serialized unit string, was not valid", exception);
			}


		    // Older strings may stop before index 10; the exponents are optional.
		    if (unitParts.Length >= 11 && (!string.IsNullOrEmpty(unitParts[10])))
		    {
                m_physicalQuantityExponents = PhysicalQuantityExponentsFactory.FromSerializedString(unitParts[10], m_cultureInfo);
            }
		}

		public bool IsSerializedString(string serializedString)
		{
			// Only the type tag in field 0 is checked; the version and the other fields are not
			// checked here.
			string[] unitParts = serializedString.Split(';');
			if (unitParts.Length < 2)
			{
				return false;
			}
			string unitType = unitParts[0];

			if (unitType == "IUnit")
			{
			    return true;
			}
		    return false;
		}


		/// <summary>
		/// Serializes the Unit with the IBKXmlSerializable interface. Use this method to 
		/// write all the neccesary elements for the Unit
		/// </summary>
		/// <param name="xmlTextWriter">XmlTextWriter used to serlize the object</param>
		public virtual void BKXmlSerialize(System.Xml.XmlTextWriter xmlTextWriter)
		{
			BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Version", m_version);
			BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Number", NumberInternal);
			BKXmlSerializationUtil.WriteElement(xmlTextWriter, "UnitText", UnitTextInternal);
			BKXmlSerializationUtil.WriteElement(xmlTextWriter, "ReadOnly", m_readOnly);
		}

		/// <summary>
		/// Compares this unit to another unit and returns true if they are equal. Two
		/// units are considered equal if they have same number, same units parts and the
		/// same extra properties (i.e. same User Object and the same ReadOnly value)
		/// </summary>
		/// <param name="obj">The object to compare with</param>
		/// <returns>True if this unit is equal to the passed unit.</returns>
		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			IUnit unit = obj as IUnit;
			if (unit == null)
			{
				return false;
			}
			// Any IUnit is passed on to Equals(IUnit), which casts it to Unit.
			return Equals(unit);
		}

		/// <summary>
		/// Calculates a hash code for this Unit.
		/// </summary>
		/// <returns>The hash code for this Unit</returns>
		public override int GetHashCode()
		{
			// XOR ignores order, which matches Equals, where unit parts may come in any order.
			int hashcode = 0;
            ArrayList unitParts = this.UnitParts;
            
            for (int i = 0; i < unitParts.Count; i++)
            {
				hashcode ^= unitParts[i].GetHashCode();
			}

		    // Converting to float lets doubles that differ only in low bits hash alike. Equals
		    // compares numbers within UnitConsts.Precision, but this rounding covers only part of
		    // that tolerance.
		    hashcode ^= System.Convert.ToSingle(NumberInternal).GetHashCode();

			return hashcode;
		}

		/// <summary>
		/// Puts the Unit through a ToString method, and returns it.
		/// </summary>
		/// <returns>The Unit.</returns>
		public override string ToString()
		{
			return ((IUnit)this).Text;
		}

		#endregion

		#region Class Properties

		/// <summary>
		/// Gets or sets the full Unit. The string is formatted with the CultureInfo specified,
		/// by the ICultureInfoProvider: Text can be a series a numbers and
		/// denominators separate by (' ', '.' or '*') for multiplication, '/' for
		/// denominators and '^' for powers. Text can also include an SI prefix
		/// for a simple Unit with no numbers: '(prefix+)unit^exponent'.
		/// </summary>
        [XmlIgnore]
	    public virtual string Text
	    {
            get
            {
                // When exponents are attached, the text is rebuilt from Number and UnitText, which
                // may differ from the stored m_text.
                if (UnitFactory.CalculateAndUsePhysicalQuantityExponents)
                {
                    if (this.m_physicalQuantityExponents != null)
                    {
                        return string.Format(m_cultureInfo.NumberFormat, "{0} {1}", ((IUnit)this).Number, ((IUnit)this).UnitText).Trim();
                    }

                    return PhysicalQuantityExponents.TranslatePowersToLabshopUnitString(this.TextInternal);
                }

                return this.TextInternal;
            }
            set
            {
                this.TextInternal = value;
                // The public setter drops the cached exponents because they no longer match the
                // new text. TextInternal keeps them.
                this.m_physicalQuantityExponents = null;
            }
        }

		protected internal virtual string TextInternal
		{
			get
			{
				return this.m_text;
			}
			set
			{
				// ReadOnly blocks every path that changes the text, including the Labshop
				// translation.
				if (m_readOnly)
				{
					throw ErrorUtility.InvalidOperation("Unit.Text - Unit cannot be changed as it has been marked 'ReadOnly'");
				}

				// The translations are applied in order: first Labshop conversion, then powers.
				// Both run before parsing, and the translated value is what gets stored.
				if ((UnitFactory.Modes & UnitModes.ParseLabshopTranslation) != 0)
				{
					// A Labshop expression must be converted before we can use it
					value = UnitFactory.Factory.TranslateLabshopUnitString(value);
				}
				if ((UnitFactory.Modes & UnitModes.ConstructLabshopUnits) != 0)
				{
					// A Labshop expression must be converted before we can use it
					value = UnitFactory.TranslatePowersToLabshopUnitString(value);
				}

				UnitParser parse = new UnitParser(value, this.m_cultureInfo);

				// m_text holds the trimmed, translated input. ApplyParserResult then fills the
				// number, parts and unit text from it.
				this.m_text = value.Trim(); // Save this
		
				this.ApplyParserResult(parse);
			}
		}

		private void ApplyParserResult(UnitParser parse)
		{
			// On a parse error this throws after m_text has already been replaced, so the object
			// is left with the new text and the old number and parts.
			parse.Parse();
			if (parse.Error)
			{
				throw new InvalidOperationException(String.Format("Unit.ApplyParserResult - The parser result is not valid"));
			}

			this.m_number = parse.Number;
			this.m_parts = parse.UnitParts;
			this.m_unitText = parse.TextNoNumber;

			// Setup ReferenceUnit - m_reference is NOT set
			//
			if (!string.IsNullOrEmpty(parse.ReferenceText))
			{
				Unit referenceUnit = new Unit();

				referenceUnit.m_text = parse.ReferenceText;
				referenceUnit.m_number = parse.ReferenceNumber;
				referenceUnit.m_parts = parse.ReferenceUnitParts;
				referenceUnit.m_unitText = parse.ReferenceTextNoNumber;
				// The reference's SI exponents must be known before this unit's own lookup,
				// because this unit returns early once m_reference is set.
				referenceUnit.FindPhysicalQuantityAndSIExponents();

				m_reference = referenceUnit;
			}

			this.FindPhysicalQuantityAndSIExponents();
		}

		/// <summary>
		/// Gets or sets the string representation of the Unit's Unit (without a Number).
		/// Text is formatted with the CultureInfo given by the ICUltureInfoProvider.
		/// </summary>
		public virtual string UnitText
		{
		    get
		    {
                if (UnitFactory.CalculateAndUsePhysicalQuantityExponents)
                {
                    string unitText;
                    if (this.m_physicalQuantityExponents != null)
                    {
                        // If the exponents cannot give a unit text, the parsed unit text is used
                        // instead.
                        try
                        {
                            unitText = this.m_physicalQuantityExponents.UnitText;
                        }
                        catch
                        {
                            unitText = UnitTextInternal;
                        }
                    }
                    else
                    {
                        unitText = this.UnitTextInternal;
                    }
                    return PhysicalQuantityExponents.TranslatePowersToLabshopUnitString(unitText);
                }

                return this.UnitTextInternal;
            }
		    set
		    {
		        // Changing the unit text drops the cached exponents, as the Text setter does.
		        this.UnitTextInternal = value;
                m_physicalQuantityExponents = null;
            }
		}

		protected internal virtual string UnitTextInternal
		{
			get
			{
				return this.m_unitText;
			}
			set
			{
				if (m_readOnly)
				{
					throw new InvalidOperationException("Unit.UnitText - Unit cannot be changed as it has been marked 'ReadOnly'");
				}
				if ((UnitFactory.Modes & UnitModes.ParseLabshopTranslation) != 0)
				{
					// A Labshop expression must be converted before we can use it
					value = UnitFactory.Factory.TranslateLabshopUnitString(value);
				}
				if ((UnitFactory.Modes & UnitModes.ConstructLabshopUnits) != 0)
				{
					// A Labshop expression must be converted before we can use it
					value = UnitFactory.TranslatePowersToLabshopUnitString(value);
				}




				// Validate expression
				//
				UnitParser parse = new UnitParser(value, this.m_cultureInfo);
				parse.Parse();
				if (parse.Error)
				{
					throw new InvalidOperationException(String.Format("Unit.UnitText - The unit expression '{0}' is not valid", value));
				}

				// Modify number with the number expression from UnitText
				m_number *= parse.Number;

				// The new UnitParts are those from UnitText
				this.m_parts = parse.UnitParts;
				// m_unitText keeps the text without its number, which is already in m_number,
				// while m_parts holds only the parsed parts.
				this.m_unitText = parse.TextNoNumber;

				// The new Text is the Number + the new UnitText
				this.m_text = String.Format(m_cultureInfo.NumberFormat, "{0:g} ", m_number) + this.m_unitText;

				// Setup ReferenceUnit - m_reference is NOT set
				//
				if (!string.IsNullOrEmpty(parse.ReferenceText))
				{
					Unit referenceUnit = new Unit();

					referenceUnit.m_text = parse.ReferenceText;
					referenceUnit.m_number = parse.ReferenceNumber;
					referenceUnit.m_parts = parse.ReferenceUnitParts;
					referenceUnit.m_unitText = parse.ReferenceTextNoNumber;
					referenceUnit.FindPhysicalQuantityAndSIExponents();

					m_reference = referenceUnit;
				}

				// m_reference is set above only when the text carries a reference; an earlier
				// reference is not cleared otherwise.
				this.FindPhysicalQuantityAndSIExponents();
			}
		}

		/// <summary>
		/// Gets or sets the numerical value of the Unit
		/// </summary>
        public virtual double Number
		{
		    get
		    {
                if (UnitFactory.CalculateAndUsePhysicalQuantityExponents)
                {
                    double number;
                    if (this.m_physicalQuantityExponents != null)
                    {
                        try
                        {
                            // If the exponents cannot compute a number, the stored number is used
                            // instead.
                            number = this.m_physicalQuantityExponents.Number(this);
                        }
                        catch
                        {
                            number = this.NumberInternal;
                        }
                    }
                    else
                    {
                        return this.NumberInternal;
                    }
                    return number;
                }
                else
		        {
		            return NumberInternal;
		        }
		    }
		    set
		    {
		        NumberInternal = value;
                // The cached exponents are told about the change, not dropped.
                if (this.m_physicalQuantityExponents != null)
		        {
		            this.m_physicalQuantityExponents.NumberChanged();
		        }
		    }
		}

		protected internal virtual double NumberInternal
		{
			get
			{
				return this.m_number;
			}
			set
			{
				if (m_readOnly)
				{
					throw new InvalidOperationException("Unit.Number - Unit cannot be changed as it has been marked 'ReadOnly'");
				}

				// The old number is a divisor below, so a current number of 0 is refused. Setting
				// the value to 0 is still allowed, but after that the number can never change
				// again.
				if (this.m_number == 0.0)
				{
					throw new ArgumentOutOfRangeException("Unit.Number - Number may not be 0");
				}

				// The scale factor is scaled by the same ratio as the number. For example, 2 mm
				// with a scale factor of 0.002 set to 5 gives 0.002 × 5/2 = 0.005.
				this.m_siScaleFactor *= (value / this.m_number);
				this.m_number = value;

				// The new Text is the Number + the new UnitText
				this.m_text = String.Format(m_cultureInfo.NumberFormat, "{0:g} ", this.m_number) + this.m_unitText;
			}
		}

		/// <summary>
		/// Gets the System.Threading.CultureInfo used when formating the Unit
		/// </summary>
		public virtual System.Globalization.CultureInfo CultureInfo
		{
			get { return this.m_cultureInfo; }
		}

		/// <summary>
		/// Gets an ArrayList containing the UnitParts for the Unit.
		/// Unit parts are stored using the UnitPart struct.
		/// </summary>
        [XmlIgnore]
        public virtual ArrayList UnitParts
		{
			get
			{
				// A copy is returned, so callers cannot change the internal parts list.
				if (this.Parts != null)
					return (ArrayList)this.Parts.Clone();
				else
					return new ArrayList();
			}
		}

        [XmlIgnore]
        public virtual UnitType Type
		{
			get
			{
				UnitType type = UnitType.SIBasic;
				if (this.Parts != null)
				{
					// The type is the highest UnitType among all parts; with no parts it stays
					// Base.
					UnitInfoTable unitTable = UnitFactory.UnitTableStatic;
					IUnitInfo unitInfo;
					foreach (UnitPart part in this.Parts)
					{

						// A part name missing from the table would make unitInfo null here.
						unitInfo = unitTable[part.Name];
						if (type < unitInfo.Type) type = unitInfo.Type;
					}
				}
				return type;
			}
		}

        [XmlIgnore]
        public virtual bool IsSimple
		{
			get
			{
				bool ret = false;
				if (this.Parts != null)
					ret = (this.Parts.Count == 1);
				return ret;
			}
		}

        [XmlIgnore]
        public virtual UnitSIPrefix Prefix
		{
			get
			{
				UnitSIPrefix siPrefix = UnitSIPrefix.none;
				// A prefix is reported only for a single-part unit.
				if (IsSimple == false)
					return siPrefix;

				if ((this.Parts != null) && (this.Parts.Count != 0))
				{
					IUnitPrefixTable prefixTable = UnitFactory.Factory.PrefixTable;
					UnitPart part = (UnitPart)this.Parts[0];
					IUnitPrefix unitPrefix = prefixTable[part.Prefix];
					// Table entries marked NotPrefix yield None even though the text carries them.
					if (unitPrefix.NotPrefix != true)
						siPrefix = (UnitSIPrefix)unitPrefix.Scale;
				}
				return siPrefix;
			}
		}

		/// <summary>
		/// Gets or sets whether or not this Unit supports modification.
		/// </summary>
        public virtual bool ReadOnly
		{
			get
			{
				return this.m_readOnly;
			}
			set
			{
				this.m_readOnly = value;
			}
		}

		public IPhysicalQuantity PhysicalQuantity
		{
			get
			{
				// With a reference set, the physical quantity always comes from the reference.
				if (m_reference != null)		// use Reference if set
					return m_reference.PhysicalQuantity;

				return this.m_physicalQuantity;
			}
			set
			{
				// The physical quantity can only be set while there is no parsed unit text.
				// Otherwise it could disagree with SI exponents that were already checked.
				if (this.m_siExponents != null && !string.IsNullOrEmpty(this.m_unitText))
				{
					throw new InvalidOperationException("Unit.PhysicalQuantity can only be set before the unit text");
				}

				// The reference is kept in step, since the getter reads from it.
				if (m_reference != null)	// set reference as well, if set
					m_reference.PhysicalQuantity = value;

				this.m_physicalQuantity = value;
			}
		}

        #region IUnit Members

        IEnumerable<Pair<IPhysicalQuantity, double>> IUnit.PhysicalQuantityExponents
        {
            get
            {
                if (this.m_physicalQuantityExponents != null)
                {
                    foreach (Pair<IPhysicalQuantity, double> pair in this.m_physicalQuantityExponents.PhysicalQuantityExponentsx)
                    {
                        // Quantities with exponent 0 are skipped.
                        if (pair.Second != 0.0)
                        {
                            yield return pair;
                        }
                    }
                }
                else if (m_physicalQuantity != null)
                    yield return new Pair<IPhysicalQuantity, double>(m_physicalQuantity, 1);
            }
        }

        void IUnit.TryFindFraction()
        {
            m_physicalQuantityExponents = PhysicalQuantityExponents.Construct(this);
        }

        #endregion

	    [XmlIgnore]
	    public virtual double[] SIExponents
		{
			get
			{
			    // A unit with a reference takes its SI exponents from the reference, because its
			    // own lookup returns early.
			    return this.m_reference != null ? this.m_reference.SIExponents
			                                    : this.m_siExponents;
			}
		}

        [XmlIgnore]
        public virtual double SIScaleFactor
		{
			get
			{
				return m_siScaleFactor;
			}
		}

        [XmlIgnore]
        public virtual object UserObject
		{
		    get
		    {
		        return this.m_userObject;
		    }
		    set
		    {
		        this.m_userObject = value;
		    }
		}

		#endregion

		#region Class Methods.

		/// <summary>
        /// Compares with another Unit by looking at the state of their object members
		/// </summary>
		/// <param name="unit">The Unit this Unit needs to be tested for equality</param>
		/// <returns>True if this Units object members match with the units given. Numbers are compared to within UnitConsts.Precision</returns>
		public virtual bool Equals(IUnit unit)
		{
			if (unit == null)
			{
				return false;
			}

			// The numbers are compared by relative difference. If either number is 0 the numbers
			// are not compared at all. For example, 1000 and 1000.0001 differ by 1e-7 relative.
			if (NumberInternal != 0.0 && ((Unit)unit).NumberInternal != 0.0 && System.Math.Abs((NumberInternal - ((Unit)unit).NumberInternal) / System.Math.Max(System.Math.Abs(NumberInternal), System.Math.Abs(((Unit)unit).NumberInternal))) > UnitConsts.Precision)
			{
				return false;
			}

			ArrayList localParts = this.UnitParts;
			ArrayList parts = unit.UnitParts;
			if (localParts.Count != parts.Count)
			{
				return false;
			}

			// Each local part counts once if it matches any other part, so the order of parts does
			// not matter. Duplicates could still be counted more than once.
			int equal = 0;
			for (int i = 0; i < localParts.Count; i++)
			{
				for (int j = 0; j < parts.Count; j++)
				{
					if (localParts[i].Equals(parts[j]))
					{
						equal++;
						break;
					}
				}
			}
			if (equal != parts.Count)
			{
				return false;
			}

			// The user objects are compared by reference, not by Equals.
			if (this.m_userObject != unit.UserObject)
			{
				return false;
			}

			if (this.m_readOnly != unit.ReadOnly)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Tests if a given Unit has the exact same SI units as another.
		/// </summary>
		/// <param name="unit">The Unit to copmare with</param>
		/// <returns>True if units match</returns>
		public virtual bool IsCompatible(IUnit unit)
		{
			if (unit == null)
				return false;

            // Exactly seven SI base exponents are compared, in the order of UnitSIBasic.
            for (int i = 0; i < 7; i++)
            {
                double exponentA = this.SIExponents[i];
                double exponnentB = unit.SIExponents[i];

                // Both exponents 0 count as equal. Otherwise the relative difference keeps the
                // divisor nonzero.
                if (exponentA != 0.0 || exponnentB != 0.0)
                {
                    if (System.Math.Abs((exponentA - exponnentB) / System.Math.Max(System.Math.Abs(exponentA), System.Math.Abs(exponnentB))) > UnitConsts.Precision)
                    {
						return false;
                    }
                }
            }

			return true;
		}

		/// <summary>
		/// Tests if a given Unit has the exact same SI units and scale factor as another.
		/// </summary>
		/// <param name="unit">The Unit to copmare with</param>
		/// <returns>True if units match</returns>
		public virtual bool SIEquals(IUnit unit)
		{
			if (!this.IsCompatible(unit))
				return false;

			double scaleFactorA = this.m_siScaleFactor;
			double scaleFactorB = unit.SIScaleFactor;

		    // The scale factors are compared relatively, like the exponents. Two zero scale
		    // factors count as equal.
		    if (scaleFactorA != 0.0 || scaleFactorB != 0.0)
		    {
		        if (System.Math.Abs((scaleFactorA - scaleFactorB) / System.Math.Max(System.Math.Abs(scaleFactorA), System.Math.Abs(scaleFactorB))) > UnitConsts.Precision)
		        {
		            return false;
		        }
		    }

			return true;
		}


		internal void Normalize(UnitType type, UnitPrefixReduction prefixReduction, string prefixesAllowed, bool extractExponent, out double newNumber, out string newText, out ArrayList newParts)
		{
			// Until now, we have not done anything so we now parse the two Units
			//
			UnitParser unitParse = new UnitParser(this.m_text, this.m_cultureInfo);


			// First we reduce the Unit to type
			//
			ReduceToUnitType(unitParse, type);


			// Then we reduce multiple units and prefixes
			//
			ReduceMultipleUnitsAndPrefixes(unitParse.Number, unitParse.UnitParts, prefixReduction, prefixesAllowed, out newNumber, out newParts);


			// And finally we construct the Unit string
			//
			double referenceNumber = 0.0;
			ArrayList referenceParts = null;
			// The reference is put back into the built text, so the normalized unit still shows
			// its reference.
			if (Reference != null)
			{
				referenceNumber = ((Unit)Reference).NumberInternal;
				referenceParts = Reference.UnitParts;
			}
			newText = unitParse.Construct(extractExponent, true, newNumber, newParts, referenceNumber, referenceParts, false);
		}

		/// <summary>
		/// Returns a new normalized version of this Unit.
		/// Normalization will reduce prefixes, join same units and substitute definitions with lower exponents
		/// until the given type is reached.
		/// </summary>
		/// <param name="type">The type to reduce the Unit to</param>
		/// <param name="prefixReduction">Prefix reduction method</param>
		/// <param name="prefixesAllowed">Prefixes to allow. Null or empty string means all is accepted</param>
		/// <param name="extractExponent">Indicates if exponents should be extracted from compound units to compensate for small non-SI units</param>
		/// <returns>A normalized version of the Unit</returns>
		public virtual IUnit Normalize(UnitType type, UnitPrefixReduction prefixReduction, string prefixesAllowed, bool extractExponent)
		{
			double newNumber;
			string newText;
			ArrayList newParts;

			Normalize(type, prefixReduction, prefixesAllowed, extractExponent, out newNumber, out newText, out newParts);

			// The result keeps this unit's SI exponents, scale factor and reference rather than
			// computing them again.
			Unit normalizedUnit = new Unit(newNumber, newText, this.m_cultureInfo, newParts, this.PhysicalQuantityInternal, this.m_siExponents, this.m_siScaleFactor, this.m_reference);

		    if (UnitFactory.CalculateAndUsePhysicalQuantityExponents && this.m_physicalQuantityExponents != null)
		    {
                normalizedUnit.m_physicalQuantityExponents = this.m_physicalQuantityExponents.Normalize(type, prefixReduction, prefixesAllowed, extractExponent);
		    }
		    return normalizedUnit;
		}

		public virtual IUnit Normalize(UnitType type, UnitPrefixReduction prefixReduction, string prefixesAllowed)
		{
			return this.Normalize(type, prefixReduction, prefixesAllowed, false);
		}

		/// <summary>
		/// Returns a new normalized version of this Unit with default settings
		/// </summary>
		/// <param name="type">The type to reduce the Unit to</param>
		/// <returns>A normalized version of the Unit</returns>
		public virtual IUnit Normalize(UnitType type)
		{
			return this.Normalize(type, UnitPrefixReduction.Important, null);
		}

		/// <summary>
		/// Converts this Unit into the Unit given.
		/// The two Units can contain simple references - eg C (Celsius) can be reduced to K (Kelvin).
		/// Floating point units cannot be converted - eg att^2.dpi can NOT be converted into m^2.
		/// Note that some units cannot be completely converted - eg C (Celsius) can be reduced to K (Kelvin)
		/// but K (Kelvin) cannot be reduced to C (Celsius).
		/// </summary>
		/// <param name="unit">The destination Unit</param>
		/// <returns>The converted unit</returns>
		public virtual IUnit Convert(IUnit unit)
		{
		    Unit result = null;

			if (unit == null)
				throw new ArgumentNullException("unit", "Unit.Convert - The 'unit' argument must not be 'null'");

			// Logarithmic conversion only handles a reference on a simple unit.
			if (Reference != null && ! IsSimple)
				throw new InvalidOperationException("Units containing a reference value can only be converted if they are simple values");

			Unit thisConversionUnit;
			
			// This is a logarithmic unit (eg. log_e^1)
			if (Reference != null && unit.Reference == null)
			{
				double conversionFactor;
				switch (PhysicalQuantity.Characteristics)
				{
					case PhysicalQuantityCharacteristics.Power:
						conversionFactor = System.Math.Pow(10, NumberInternal / 10);
						break;
					case PhysicalQuantityCharacteristics.Amplitude:
						conversionFactor = System.Math.Pow(10, NumberInternal / 20);
						break;
					default:
						throw new InvalidOperationException("The physical quantity (" + PhysicalQuantity.Name + ") for the unit (" + this.TextInternal + ") has no logarithmic characteristics specified and cannot be converted to a linear value.");
				}

				// To compensate for the conversionFactor, we create a new Unit from the normalized parts.
				// This forces the original number to 1 and moving it into the conversionFactor
				//
				Unit thisNormalized = (Unit)this.Reference.Normalize(UnitType.SIBasic, UnitPrefixReduction.None, null);
				UnitParser parse = new UnitParser(m_cultureInfo);
				string textInternal = parse.Construct(false, conversionFactor*thisNormalized.SIScaleFactor, thisNormalized.Parts);
				thisConversionUnit = new Unit(textInternal);
			}
			else
			{
				thisConversionUnit = (Unit)Normalize(UnitType.SIBasic, UnitPrefixReduction.None, null);
			}


			double thisNumber = thisConversionUnit.NumberInternal;
			ArrayList thisParts = thisConversionUnit.Parts;

			Unit referenceUnit;

			// This is a non-logarithmic unit (eg m) and the referenceUnit is logarithmic (eg log_dB^10)
			if (Reference == null && unit.Reference != null)
			{
				referenceUnit = new Unit(((Unit)unit.Reference).TextInternal);
			}
			else
			{
				referenceUnit = new Unit(((Unit)unit).TextInternal);
			}
			

			Unit referenceConversionUnit = (Unit)referenceUnit.Normalize(UnitType.SIBasic, UnitPrefixReduction.None, null);
			double referenceNumber = referenceConversionUnit.NumberInternal;
			ArrayList referenceParts = referenceConversionUnit.Parts;



			// At this the two Units are normalized so we compare them.
			//
			// Check parts. Parts must be identical (i.e. no orimetric and fundamenal mismatch)
			//
			bool equal = true;
			int checkCount = 0;
			foreach (UnitPart referencePart in referenceParts)
			{
				foreach (UnitPart part in thisParts)
				{
					if (part.Name == referencePart.Name)
					{
						// we have a match - now check Exponent
						//
						if (part.Exponent != referencePart.Exponent)
						{
							// Exponent mismatch - no conversion
							//
							equal = false;
							break;
						}
						checkCount++;
						break;
					}

				}
			}

			// Check if we have checked all parts and if no orimetric and fundamenal mismatch
			// 
			equal = (equal && (checkCount == thisParts.Count) && (checkCount == referenceParts.Count));
            if (!equal)
            {
                throw new InvalidOperationException("Unit.Convert - Cannot convert between unit expressions - not compatible");
            }

		    double conversionFactor2;
		    // Case 2 turns the SI ratio into a level. For example, 0.1 W against a 1 mW reference
		    // with PowerOf10 gives 10 × log10(100) = 20.
		    if (this.Reference == null && unit.Reference != null)
		    {
                switch (unit.PhysicalQuantity.Characteristics)
                {
                    case PhysicalQuantityCharacteristics.Power:
                        conversionFactor2 = 10 * System.Math.Log10(this.SIScaleFactor / unit.Reference.SIScaleFactor);
                        break;
                    case PhysicalQuantityCharacteristics.Amplitude:
                        conversionFactor2 = 20 * System.Math.Log10(this.SIScaleFactor / unit.Reference.SIScaleFactor);
                        break;
                    default:
                        throw new InvalidOperationException("The physical quantity (" + PhysicalQuantity.Name + ") for the unit (" + this.TextInternal + ") has no logarithmic characteristics specified and cannot be converted to a linear value.");
                }
                // The level is rounded to four decimals, so tiny floating-point differences do not
                // show in the result.
                conversionFactor2 = System.Math.Round(conversionFactor2, 4);
            }
		    else
		    {
		        // In the linear case, the ratio of the normalized numbers gives the target number.
		        // For example, 1 km as 1000 m converted to m (1) gives 1000.
		        conversionFactor2 = thisNumber/referenceNumber;
		    }

		    // The target text is parsed again, so the result takes the target's parts and any
		    // reference it carries.
		    UnitParser test = new UnitParser(((Unit)unit).TextInternal, m_cultureInfo);
			test.Parse();
			string text = test.Construct(false, conversionFactor2, test.UnitParts); // calculate best unit text repesentaion with respect to referenceNumber
		
            Unit referenceUnitR = null;
            if (!string.IsNullOrEmpty(test.ReferenceText))
            {
                referenceUnitR = new Unit();

                referenceUnitR.m_text = test.ReferenceText;
                referenceUnitR.m_number = test.ReferenceNumber;
                referenceUnitR.m_parts = test.ReferenceUnitParts;
                referenceUnitR.m_unitText = test.ReferenceTextNoNumber;
                referenceUnitR.FindPhysicalQuantityAndSIExponents();
            }

		    // The result keeps this unit's SI exponents, scale factor and physical quantity, not
		    // those of the target.
		    result = new Unit(conversionFactor2, text, m_cultureInfo, test.UnitParts, this.PhysicalQuantityInternal, this.m_siExponents, this.m_siScaleFactor, referenceUnitR);

			return result;
		}

		/// <summary>
		/// Creates a unit conversion description for conversion between this unit and the unit given
		/// and uses this information to create an appropriate unit conversion object
		/// </summary>
		/// <param name="unitTo">Description of unit to convert to</param>
		/// <returns>The appropriate unit conversion object</returns>
		public virtual IUnitConversion Conversion(IUnit unitTo)
		{
			return new UnitConversionScaled((IUnit)this, unitTo);
		}

		/// <summary>
		/// Converts the input number from this unit to SI units
		/// </summary>
		/// <param name="val">Number to convert</param>
		/// <returns>Number in SI units</returns>
		public virtual double ToSI(double val)
		{
			// There is no offset, so this holds only for purely scaled units. For example, 5 in km
			// with a factor of 1000 gives 5000.
			return val*this.m_siScaleFactor;
		}

		/// <summary>
		/// Converts the input number (in SI units) from SI to this unit
		/// </summary>
		/// <param name="val">Number to convert</param>
		/// <returns>Number in this unit</returns>
		public virtual double FromSI(double val)
		{
			// A scale factor of 0 would divide by zero, so it throws instead.
			if (this.m_siScaleFactor != 0.0)
			{
				return val/this.m_siScaleFactor;
			}

			throw new InvalidOperationException("FromSI: Cannot convert from SI when the scale factor is 0");
		}

		/// <summary>
		/// Multiplies this Unit by another Unit, and returns the result
		/// </summary>
		/// <param name="unit">The unit to multiply with</param>
		/// <returns>The product of the two units</returns>
		public virtual IUnit Multiply(IUnit unit)
		{
			string text;
			string unitText = this.UnitTextInternal;
			// A denominator is wrapped in parentheses, so the multiplied unit is not read as part
			// of it. An index of 0 is not treated as a denominator.
			if (unitText.IndexOf('/') > 0)
			{
				text = '(' + unitText + ')' + ' ' + ((Unit)unit).UnitTextInternal;
			}
			else
			{
				text = unitText + ' ' + ((Unit)unit).UnitTextInternal;
			}

			// The numbers multiply. For example, 2 m × 3 s gives 6 with the text "m s".
			double number = this.NumberInternal * ((Unit)unit).NumberInternal;

			Unit newUnit = new Unit(text, number);

            newUnit.m_physicalQuantityExponents = PhysicalQuantityExponentsFactory.Multiply(this, unit, newUnit);
            return newUnit;
		}

		/// <summary>
		/// Divides this Unit by another Unit, and returns the result
		/// </summary>
		/// <param name="unit">The unit to divid with</param>
		/// <returns>The quotinet of the units</returns>
		public virtual IUnit Divide(IUnit unit)
		{
			string text;
			string otherUnitText = ((Unit)unit).UnitTextInternal;

			// A dimensionless dividend becomes the inverse of the divisor. A dimensionless divisor
			// leaves only this unit's text, though the numbers are still divided.
			if (this.IsDimensionless)
				text = ((Unit)unit.Power(-1)).UnitTextInternal;
			else if ( unit.IsDimensionless )
				text = this.UnitTextInternal;
			else if (otherUnitText.IndexOf('/') > 0)
			{
				text = this.UnitTextInternal + ' ' + '/' + ' ' + '(' + otherUnitText + ')';
			}
			else
			{
				text = this.UnitTextInternal + '/' + otherUnitText;
			}

			// Dividing by a number of 0 gives infinity or NaN; there is no check for it here.
			double number = this.NumberInternal / ((Unit)unit).NumberInternal;

			Unit newUnit = new Unit(text, number);

            newUnit.m_physicalQuantityExponents = PhysicalQuantityExponentsFactory.Divide(this, unit, newUnit);
            return newUnit;
		}

		/// <summary>
		/// Raises this Unit to the power specified and returns the result
		/// </summary>
		/// <param name="exponent">The exponent to raise to</param>
		/// <returns>This Units to the power given</returns>
		public virtual IUnit Power(double exponent)
		{
			string text;
			string unitText = this.UnitTextInternal;
			double number;
			// Exponent 0 gives a dimensionless unit with number 1.
			if (exponent == 0.0)
			{
				number = 1.0;
				text = string.Empty;
			}
			else if (exponent == 1.0)
			{
				// Exponent 1 returns this same instance, not a copy, so changes to the result also
				// change this unit.
				return this;
			}
			else
			{
				if( IsDimensionless )
					text = string.Empty;
				else if (unitText.IndexOf('/') > 0 || unitText.IndexOf('·') > 0 || unitText.IndexOf('*') > 0 || unitText.IndexOf('(') > 0 || 
					 unitText.IndexOf('^') > 0 || unitText.IndexOf('¹') > 0 || unitText.IndexOf('²') > 0 || unitText.IndexOf('³') > 0 || unitText.IndexOf(" ") > 0)
				{
					text = '(' + unitText + ')' + '^' + exponent.ToString(m_cultureInfo.NumberFormat);
				}
				else
				{
					text = unitText + '^' + exponent.ToString(m_cultureInfo.NumberFormat);
				}

				// The number is raised as well. For example, 3 m squared gives 9.
				number = System.Math.Pow(this.NumberInternal, exponent);
			}
			Unit newUnit = new Unit(text, number);

            newUnit.m_physicalQuantityExponents = PhysicalQuantityExponentsFactory.Power(this, exponent);
			return newUnit;
		}

		/// <summary>
		/// Returns a new Unit with the square root of this value
		/// </summary>
		/// <returns>New unit with the square root of the value</returns>
		public virtual IUnit Sqrt()
		{
			// Sqrt goes through Power, so the exponent 0.5 is written into the text in this
			// culture's format.
			return Power(1.0 / 2.0);
		}

		/// <summary>
		/// Returns a new Unit with this value raised to the second power
		/// </summary>
		/// <returns>New unit with value raised to second power</returns>
		public virtual IUnit Square()
		{
			return Power(2.0);
		}

		/// <summary>
		/// Returns a string representation of the Unit formatted with the specified cultureInfo.
		/// </summary>
		/// <param name="cultureInfo">The cultureInfo used to format the string</param>
		/// <returns>The Unit contained in a string in the specified cultureInfo format.</returns>
		public virtual string ToString(System.Globalization.CultureInfo cultureInfo)
		{
			if (cultureInfo == null)
				throw new ArgumentNullException("cultureInfo", "Unit.ToString - the 'cultureInfo' argument must not be 'null'");

			// In the unit's own culture, or when no decimal number appears in either text, the
			// stored text is returned as it is.
			if (this.m_cultureInfo != cultureInfo)
			{
				if( m_regexFloating == null )
					m_regexFloating = new System.Text.RegularExpressions.Regex(@"[0-9]+(\.|,|/)[0-9]+");

				string numberOriginal = string.Format(CultureInfo.InvariantCulture, "{0:g}", NumberInternal);
				bool numberMatch = m_regexFloating.Match( m_unitText ).Success;
				bool valueMatch = m_regexFloating.Match( numberOriginal ).Success;

				// A decimal or fraction inside the unit text means the whole text is rebuilt from
				// the parts in the target culture.
				if( numberMatch )
				{
					// In order to accurately make the string representation in a given culture, we must parse the unit
					// We have something special, so we do this and create a new string representation

					UnitParser test = new UnitParser(string.Empty, cultureInfo);
					return test.Construct(false, NumberInternal, this.Parts);
				}

				if( valueMatch )
				{
					// The invariant culture uses "R", so the number parses back exactly; other
					// cultures use "g".
					string format = cultureInfo == CultureInfo.InvariantCulture ? "{0:R} {1}" : "{0:g} {1}";
					return string.Format( cultureInfo, format, NumberInternal, m_unitText );
				}

				return m_text;
			}
			return m_text;
		}

		public bool IsDimensionless
		{
			get {
				// A unit with no SI exponents counts as dimensionless.
				if( m_siExponents == null )
					return true;

				for( int i = 0; i < m_siExponents.Length; i++ )
					if( m_siExponents[i] != 0.0 )
						return false;

				return true;
			}
		}
		#endregion


		/// <summary>
		/// Gets or sets the logarithmic reference of the Unit
		/// </summary>
		public virtual IUnit Reference
		{
			get
			{
				return m_reference;
			}
			set
			{
				// Setting the same reference again does nothing, so the text is not rebuilt.
				if (value == m_reference)
					return;

				m_reference = (Unit) value;

				// The text is rebuilt with or without the reference. Assigning TextInternal parses
				// it again, which checks ReadOnly and may replace m_reference from the parsed
				// text.
				UnitParser parse = new UnitParser(TextInternal, m_cultureInfo);

				if (value == null)
				{
					TextInternal = parse.Construct(false, true, NumberInternal, Parts, 0, null, false);
				}
				else
				{
					TextInternal = parse.Construct(false, true, NumberInternal, Parts, ((Unit) value).NumberInternal, value.UnitParts, false);
				}
			}
		}

		#region IUnitCOM Members

		PRIROLOR.Platform.Utility.COM.IPhysicalQuantityCOM PRIROLOR.Platform.Utility.COM.IUnitCOM.PhysicalQuantity
		{
			get
			{
				return (IPhysicalQuantityCOM) PhysicalQuantity;
			}
			set
			{
				PhysicalQuantity = (IPhysicalQuantity) value;
			}
		}

		#endregion


		#region Constructors

		/// <summary>
		/// Initializes a new instance of the Unit class with no unit
		/// </summary>
		public Unit() : this(String.Empty)
		{
		}

		/// <summary>
		/// Initializes a new instance of the Unit class using the specified text
		/// </summary>
		/// <param name="text">The string to create the Unit from</param>
		public Unit(string text) : this( text, (IPhysicalQuantity)null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the Unit class using the specified text and IPhysicalQuantity
		/// </summary>
		/// <param name="text">The string to create the Unit from</param>
		/// <param name="physicalQuantity">Physical quantity of this Unit</param>
		public Unit(string text, IPhysicalQuantity physicalQuantity) : this( text, physicalQuantity, Thread.CurrentThread.CurrentCulture )
		{
		}

		/// <summary>
		/// Initializes a new instance of the Unit class using the specified text with a reference
		/// </summary>
		/// <param name="text">The string to create the Unit from (e.g. 'C' or 'dB_uW')</param>
		/// <param name="referenceValue">The physical reference value to use</param>
		public Unit(string text, IUnit referenceValue) : this( text )
		{
			// m_reference is set after parsing, so the SI exponent and physical quantity lookup
			// ran as if there were no reference. The text is not rebuilt here.
			this.m_reference = referenceValue;
		}

		/// <summary>
		/// Initializes a new instance of the Unit class using the specified text and CultureInfo
		/// </summary>
		/// <param name="text">The string to create the Unit from</param>
		/// <param name="physicalQuantity">Physical quantity of this Unit</param>
		/// <param name="cultureInfo">The CultureInfo to use when formatting this Unit</param>
		public Unit(string text, IPhysicalQuantity physicalQuantity, System.Globalization.CultureInfo cultureInfo)
		{
			if (cultureInfo == null)
				throw new ArgumentNullException("cultureInfo", "Unit constructor - the 'cultureInfo' argument must not be 'null'");

			this.m_cultureInfo = cultureInfo;
			this.m_physicalQuantity = physicalQuantity;

			this.m_text = string.Empty;
			this.m_number = 1.0;
			this.m_unitText = string.Empty;
			this.m_parts = null;
			this.m_siExponents = null;
			this.m_siScaleFactor = 1.0;
			m_reference = null;

			// An empty text still gets seven zero SI exponents, so IsCompatible and
			// IsDimensionless work on an empty unit.
			if (!String.IsNullOrEmpty(text))
			{
				TextInternal = text;
			}
			else
			{
				m_siExponents = new double[7];
			}
		}

		/// <summary>
		/// Initializes a new instance of the Unit class using the specified number and unit
		/// </summary>
		/// <param name="unitText">The unit to use</param>
		/// <param name="number">The number to use</param>
		public Unit(string unitText, double number) : this( unitText, number, null )
		{
		}

		/// <summary>
		/// Initializes a new instance of the Unit class using the specified number and unit
		/// </summary>
		/// <param name="unitText">The unit to use</param>
		/// <param name="number">The number to use</param>
		/// <param name="physicalQuantity">Physical quantity of this Unit</param>
		public Unit(string unitText, double number, IPhysicalQuantity physicalQuantity) : this( unitText, number, physicalQuantity, Thread.CurrentThread.CurrentCulture )
		{
		}

		/// <summary>
		/// Initializes a new instance of the Unit class using the specified number and unit using the specified CultureInfo
		/// </summary>
		/// <param name="unitText">The unit to use</param>
		/// <param name="number">The number to use</param>
		/// <param name="physicalQuantity">Physical quantity of this Unit</param>
		/// <param name="cultureInfo">The CultureInfo to use when formatting this Unit</param>
		public Unit(string unitText, double number, IPhysicalQuantity physicalQuantity, System.Globalization.CultureInfo cultureInfo)
		{
			if (cultureInfo == null)
				throw new ArgumentNullException("cultureInfo", "Unit constructor - the 'cultureInfo' argument must not be 'null'");

			this.m_cultureInfo = cultureInfo;
			this.m_physicalQuantity = physicalQuantity;
			this.m_text = string.Empty;
			// The number is set before the unit text, which multiplies it by any number in the
			// text. For example, 2 with "100 g" gives 200.
			this.m_number = number;
			this.m_unitText = string.Empty;
			this.m_parts = null;
			this.m_siExponents = null;
			this.m_siScaleFactor = 1.0;

			UnitTextInternal = unitText;
		}

        #endregion

		#region Class Constructors

		/// <summary>
		/// Initializes a new instance of the Unit class from a serialized instance.
		/// Required to suppport ISerializable
		/// </summary>
		/// <param name="info">The SerializationInfo containing the data</param>
		/// <param name="context">Info about the source</param>
		protected Unit(SerializationInfo info, StreamingContext context) : this(string.Empty)
		{
			// Versions up to the current one are accepted; newer ones throw.
			int serializedVersion = int.Parse(info.GetString("Version") , CultureInfo.InvariantCulture);
			
			if( serializedVersion <= int.Parse(m_version, CultureInfo.InvariantCulture) )
			{
                // The number must be set first, because the unit text then multiplies it. The unit
                // is still empty here, so its number is 1 and the setter allows the change.
                NumberInternal = (double)info.GetValue("Number", typeof(double));
                string unitText = (string)info.GetValue("UnitText", typeof(string));

                // A null unit text is read as empty.
                UnitTextInternal = unitText ?? string.Empty;
                // ReadOnly is restored last, so the setters above are not blocked.
                m_readOnly = info.GetBoolean("ReadOnly");
			}
			else
				throw new DotNETExtensions.System.Runtime.Serialization.SerializationException( string.Format( "Cannot .NET de-serialize 'Unit' object - expected maximum version: '{0}', serialized data has version: '{1}'", m_version, serializedVersion ) );
		}

		/// <summary>
		/// IBKXmlReader constructor
		/// Initializes a new instance of the Unit class from a 
		/// serialized instance described by the BKXmlTextReader given
		/// </summary>
		/// <param name="xmlReader">A BKXmlTextReader containing the previously serialized Unit object</param>
		protected Unit(BKXmlTextReader xmlReader) : this(string.Empty)
		{
			string serializedVersion = BKXmlSerializationUtil.ReadElementString( xmlReader, "Version" );
			int serializedVersionInt = int.Parse(serializedVersion, CultureInfo.InvariantCulture);
			if( serializedVersionInt <= int.Parse(m_version, CultureInfo.InvariantCulture) )
			{
                // The same order as the binary constructor: number, then unit text, then ReadOnly.
                NumberInternal = BKXmlSerializationUtil.ReadElementDouble(xmlReader, "Number");
                string unitText = BKXmlSerializationUtil.ReadElementString(xmlReader, "UnitText");
                UnitTextInternal = unitText ?? string.Empty;
                m_readOnly = BKXmlSerializationUtil.ReadElementBoolean(xmlReader, "ReadOnly");
			}
			else
			{
				throw new DotNETExtensions.System.Runtime.Serialization.SerializationException( string.Format( "Cannot IBKXmlSerializable de-serialize 'Unit' object - expected maximum version: '{0}', serialized data has version: '{1}'", m_version, serializedVersionInt ) );	
			}
		}

		internal Unit(double number, string text, System.Globalization.CultureInfo cultureInfo, ArrayList parts, IPhysicalQuantity physicalQuantity, double[] siExponents, double siScaleFactor)
			: this(number, text, cultureInfo, parts, physicalQuantity, siExponents, siScaleFactor, null )
		{
		}

		internal Unit(double number, string text, System.Globalization.CultureInfo cultureInfo, ArrayList parts, IPhysicalQuantity physicalQuantity, double[] siExponents, double siScaleFactor, IUnit reference) : this( string.Empty )
		{
			this.m_cultureInfo = cultureInfo;
			this.m_physicalQuantity = physicalQuantity;
			this.m_number  = number;
			this.m_text = text;
			this.m_parts =  parts;
			this.m_siExponents = null;
			this.m_siScaleFactor = 1.0;
			m_reference = reference;

			// The unit text is split from the number by looking at the first character. It is part
			// of the number if it is a digit, the character with code 189, or a sign.
			System.Globalization.NumberFormatInfo numberFormat = cultureInfo.NumberFormat;
			string positiveSign = numberFormat.PositiveSign;
			string negativeSign = numberFormat.NegativeSign;
                    
			// A sign longer than one character cannot be matched as a single character. A space
			// then stands for "no positive sign", and '-' is used as the negative sign.
			char positiveChar = (positiveSign.Length == 1) ? positiveSign[0] : ' ';
			char negativeChar = (negativeSign.Length == 1) ? negativeSign[0] : '-';

			// An empty text would throw here, because character 0 does not exist.
			char firstChar = text[0];

			if (char.IsDigit(firstChar) || firstChar == (char)189 /*0.5ch*/ || (positiveChar != ' ' && firstChar == positiveChar || firstChar == negativeChar))
			{
				// The unit text is everything after the first space. A number with no space has no
				// unit text.
				int indexOf = text.IndexOf(' ');

				if (indexOf >= 0)
				{
					m_unitText = text.Substring(indexOf).Trim();
				}
				else
				{
					m_unitText = string.Empty;
				}
			}
			else
			{
				m_unitText = text;
			}
									
			if (siExponents != null)
			{
				// A copy is taken, so the caller's array and this unit never share SI exponents.
				m_siExponents =  (double[])siExponents.Clone();
			}
			else
			{
				this.m_siExponents = null;
			}

			// The scale factor is taken as given and not computed from the parts.
			m_siScaleFactor = siScaleFactor;
		}

		/// <summary>
		/// The constructor is "internal" and has to be invoked in a safe and controlled manner.
		/// It should generally only be used by the Unit class itself.
		/// </summary>
		internal Unit(double number, string text, string unitText, ArrayList parts, IPhysicalQuantity physicalQuantity, double[] siExponents, double siScaleFactor) : this( string.Empty )
		{
			// The culture stays the one chosen by this(string.Empty), which is the current
			// thread's culture.
			this.m_physicalQuantity = physicalQuantity;
			this.m_number  = number;
			this.m_text = text;
			this.m_unitText = unitText;
			this.m_parts =  parts;

			if (siExponents != null)
			{
				m_siExponents =  (double[])siExponents.Clone();
			}
			else
			{
				this.m_siExponents = null;
			}

			m_siScaleFactor = siScaleFactor;
		}

		/// <summary>
		/// Copy constructor of the Unit class - Required to suppport ICloneable
		/// </summary>
		public Unit(Unit unit) : this( string.Empty )
		{
            // The physical quantity and the reference are copied before the unit text. The
            // PhysicalQuantity setter throws once text exists, and the reference makes the SI
            // lookup use the reference.
            PhysicalQuantityInternal = unit.PhysicalQuantityInternal;
            Reference = unit.Reference;
			// The copy's number is still 1 at this point, so the unit text sets it to any number
			// inside the text. The next line then sets the exact number.
			UnitTextInternal = unit.UnitTextInternal;
			// ReadOnly is not copied, so the clone can always be changed.
			NumberInternal = unit.NumberInternal;
		    
            m_physicalQuantityExponents = PhysicalQuantityExponentsFactory.Clone(unit);
		}

		#endregion

		#region Operator Overloads

		/// <summary>
		/// Overloads the == operator to test to Units for equality (by calling Equals)
		/// </summary>
		/// <param name="unit1">The first unit to test</param>
		/// <param name="unit2">The second unit to test</param>
		/// <returns>True if unit1 and unit2 are equal</returns>
		public static bool operator == (Unit unit1, Unit unit2)
		{
			// The casts to object avoid calling this operator again when checking for null.
			if ((object)unit1 == null)
			{
				return (object)unit2 == null;
			}
			return unit1.Equals(unit2);
		}

		/// <summary>
		/// Overloads the != operator to test to Units for inequality
		/// </summary>
		/// <param name="unit1">The first unit to test</param>
		/// <param name="unit2">The second unit to test</param>
		/// <returns>True if unit1 and unit2 are not equal</returns>
		public static bool operator != (Unit unit1, Unit unit2)
		{
			return !(unit1 == unit2);
		}

		/// <summary>
		/// Overloads the * operator to multiply one Unit by another
		/// </summary>
		/// <param name="unitLeft">The first unit</param>
		/// <param name="unitRight">The second unit</param>
		/// <returns>The product of unitLeft and unitRight (unitLeft * unitRight)</returns>
		public static Unit operator * (Unit unitLeft, Unit unitRight)
		{
			return (Unit)unitLeft.Multiply(unitRight);
		}

		/// <summary>
		/// Overloads the / operator to divide one Unit by another
		/// </summary>
		/// <param name="unitLeft">The first unit</param>
		/// <param name="unitRight">The second unit</param>
		/// <returns>unitLeft divided by unitRight (unitLeft / unitRight)</returns>
		public static Unit operator / (Unit unitLeft, Unit unitRight)
		{
			return (Unit)unitLeft.Divide(unitRight);
		}

		/// <summary>
		/// Overloads the ^ operator to raise a Unit and a power
		/// </summary>
		/// <param name="unit">The Unit to raise</param>
		/// <param name="exponent">The exponent to raise to</param>
		/// <returns>The Unit raised to the specified exponent (unit ^ exponent)</returns>
		public static Unit operator ^ (Unit unit, double exponent)
		{
			return (Unit)unit.Power(exponent);
		}

		#endregion

		#region private methods

		internal ArrayList Parts
		{
			get
			{
				// The parts are parsed lazily from m_text and cached. An empty text gives an empty
				// list, not null.
				if (null == this.m_parts)
				{
					if (m_text != null && m_text.Length > 0)
					{
						UnitParser parse = new UnitParser(this.m_text, this.m_cultureInfo);
						parse.Parse();
						if (parse.Error)
						{
							throw new InvalidOperationException(string.Format("Unit.Parts - Unit expression '{0}' is not valid", m_text));
						}
						this.m_parts = parse.UnitParts;
					}
					else
					{
						this.m_parts = new ArrayList();
					}
				}
				return this.m_parts;
			}
		}

		/// <summary>
		/// Gets or sets the IPhysicalQuantity for this Unit
		/// </summary>
		private IPhysicalQuantity PhysicalQuantityInternal
		{
			get
			{
				return PhysicalQuantity;
			}
			set
			{
				// Same as the public setter but without the check on the unit text, so internal
				// code can fill in a lookup result after parsing.
				if (m_reference != null)		// set reference as well, if set
					m_reference.PhysicalQuantity = value;
			
				this.m_physicalQuantity = value;
			}
		}
    
		/// <summary>
		/// Called to find the physical quantity of this unit and the exponents
		/// of the basic SI units this unit comprises of.
		/// </summary>
		private void FindPhysicalQuantityAndSIExponents()
		{
            // A unit with a reference takes its exponents and physical quantity from the
            // reference, so nothing is computed here.
            if (m_reference != null)
            {
                return;
            }

			double newNumber;
			string newUnitText;
			ArrayList standardParts;

			// After normalizing down to Derived type, only base units and undefined units should
			// remain. newNumber is the factor to SI.
			Normalize(UnitType.SIBasic, UnitPrefixReduction.None, null, false, out newNumber, out newUnitText, out standardParts);

			// Initialize array
			//
			if (m_siExponents == null)
			{
				m_siExponents = new double[7];
			}
			else
			{
				for (int i = 0; i < 7; i++)
				{
					m_siExponents[i] = 0.0;
				}
			}

			// Find exponents of SI units
			int count = standardParts.Count;
			bool improperUnitsPresent = false;

			for (int i = 0; i < count; i++)
			{
				UnitPart standardPart = (UnitPart)standardParts[i];
				string name = standardPart.Name;
				UnitSIBasic? basicSI = null;

				// Each base unit name sets one slot, at the index given by UnitSIBasic.
				switch (name)
				{
					case "kg":
						basicSI = UnitSIBasic.kg;
						break;
					case "m":
						basicSI = UnitSIBasic.m;
						break;
					case "s":
						basicSI = UnitSIBasic.s;
						break;
					case "A":
						basicSI = UnitSIBasic.A;
						break;
					case "K":
						basicSI = UnitSIBasic.K;
						break;
					case "mol":
						basicSI = UnitSIBasic.mol;
						break;
					case "cd":
						basicSI = UnitSIBasic.cd;
						break;
					default:
						improperUnitsPresent = true;

						// We don't expect this to be defined at this time! we are
						// probably using a bad unit
						IUnitInfo ui = UnitFactory.UnitTableStatic[standardPart.Name];

						// An undefined unit is allowed to stay as its own dimension. A unit with a
						// definition should have been expanded, so finding one here throws.
						if ((ui == null) || !string.IsNullOrEmpty(ui.Definition))
						{
							// Only non-SI units with no definition can make up PhysicalQuantity exponents
							//
							throw ErrorUtility.InvalidOperation("{0} - Non SI unit '{1}' found in unit '{2}' (normalized from '{3}')", 
								"Unit.FindPhysicalQuantityAndSIExponents", name, newUnitText, this.UnitTextInternal);
						}

						break;
				}

				if (basicSI != null)
					m_siExponents[(int)basicSI] = standardPart.Exponent;
			}
			// For example, "km" normalizes to 1000 m, giving a scale factor of 1000.
			m_siScaleFactor = newNumber;


			// If PhysicalQuantity is not set find a matching one, or construct a default
			//
			if (PhysicalQuantityInternal == null)
			{
				// Optimization
				//
				if (m_parts.Count == 1)
				{
					UnitPart part = (UnitPart)m_parts[0];
					if (part.Exponent == 1.0)
					{
						PhysicalQuantityInternal = UnitFactory.UnitTableStatic[part.Name].PhysicalQuantity;
					}
				} 
				else if (count == 0)
				{
					PhysicalQuantityInternal = UnitFactory.PhysicalQuantityTableStatic["Number"];
				} 
				else if (improperUnitsPresent)
				{
					// With undefined units, the SI exponents cannot tell quantities apart. A
					// quantity is matched only when its standard parts equal these parts in both
					// name and exponent.
					foreach (IPhysicalQuantity aPhysicalQuantity in UnitFactory.PhysicalQuantityTableStatic)
					{
						ArrayList aStandardParts = aPhysicalQuantity.StandardUnitParts;
						if (aStandardParts.Count == count)
						{
							// Compare each part of the PhysicalQuantity's StandardUnitParts
							// ..with each part of the standardParts
							int matches = 0;
							for (int i = 0; i < count; i++)
							{
								UnitPart standardPart = (UnitPart)standardParts[i];
					
								for (int j = 0; j < aStandardParts.Count; j++)
								{
									UnitPart aPhysicalQuantityStandardPart = (UnitPart)aStandardParts[j];
									if ((standardPart.Exponent == aPhysicalQuantityStandardPart.Exponent) && standardPart.Equals(aPhysicalQuantityStandardPart))
									{
										matches++;
										break;
									}
								}
							}

							if (matches == count)
							{
								PhysicalQuantityInternal = aPhysicalQuantity;
								break;
							}
						}
					}
				}
				
				if (null == PhysicalQuantityInternal)
				{
					// The final fallback looks up the quantity by the seven SI exponents.
					PhysicalQuantityInternal = UnitFactory.PhysicalQuantityTableStatic[m_siExponents];
				}
			}
			else
			{
				// Make sure PhysicalQuantity and SIExponents match

				if (!PhysicalQuantityInternal.ExponentsEquals(m_siExponents))
				{
					throw ErrorUtility.InvalidOperation("{0} - Physical Quantity '{1}' does not match exponents ({2}, {3}, {4}, {5}, {6}, {7}, {8})",
						"Unit.FindPhysicalQuantityAndSIExponents", PhysicalQuantityInternal.Id,
						m_siExponents[0], m_siExponents[1], m_siExponents[2], m_siExponents[3], m_siExponents[4], m_siExponents[5], m_siExponents[6]);
				}
			}
		}

		/// <summary>
		/// Reduces a given Unit reference to units of the given type. Will always use all units defined in the UnitTable,
		/// and will only reduce Units in types &lt; UnitType.Fundamenal.
		/// </summary>
		/// <param name="parse">The UnitParser</param>
		/// <param name="type">The UnitType to reduce to</param>
		private void ReduceToUnitType(UnitParser parse, UnitType type)
		{
			if (parse == null)
				throw new ArgumentNullException("parse", "Unit.ReduceToUnitType - Argument 'parse' must not be 'null'");

			bool reductionPerformed = false;

			// Each pass expands one level of definitions; the loop runs until no part can be
			// reduced any further.
			do
			{
				// We must re-parse after constructing the string
				//
				parse.Parse();
				if (parse.Error)
				{
					throw new InvalidOperationException(string.Format("Unit.ReduceToUnitType - Unit expression: '{0}' is not valid: {1}", parse.Text, parse.Message));
				}

				ArrayList parts = new ArrayList();
				reductionPerformed = false;

				// Loop through all all parts of the Unit to apply the current ReduceType to.
				//
				foreach (object obj in parse.UnitParts)
				{
					UnitPart part = (UnitPart)obj;

					// Get the UnitInfo object for the unit in the current parse part

					IUnitInfo unitInfo = parse.Units[part.Name];

					// If this unitPart has a ReduceType greater than our given type
					// and it is defined, then it can be reduced, so we  go ahead and do that

					if ((unitInfo.ReduceType > type) && (unitInfo.Definition != null))
					{
						// set flag to indicate we did a reduction pass
						reductionPerformed = true;

						// We have a unit we need to replace to reduce towards type
						// We do that by creating a new IUnit that represents the definition
						// of this unit, then appending the parts into the array of parts

						UnitExpressionPart unitPart = new UnitExpressionPart();
						unitPart.Exponent = part.Exponent;

						// we need to normalize the unit prefix
						IUnitPrefix unitPrefix = parse.Prefixes[part.Prefix];

						// set original number and multiply with all parts
						unitPart.Number = part.Number * System.Math.Pow(unitInfo.Number, part.Exponent);
						if (unitPrefix.Scale != 0)
						{
							unitPart.Number *= System.Math.Pow(10, unitPrefix.Scale * part.Exponent);
						}
						unitPart.Expression = unitInfo.Definition;
				
						// add part to new array
						parts.Add(unitPart);
					}
					else
					{
						// add part to new array
						parts.Add(part);
					}
				}



				// if we indeed did any reductions, we need to recalculate the parse object
				// all over again, potentially until all Units have been reduced
				if (reductionPerformed)
				{
					// The expanded parts are turned back into text and parsed again at the top of
					// the loop.
					parse.Text = parse.Construct(false, parse.Number, parts);
				}
			} while (reductionPerformed); // keep going until we are done
		}

		/// <summary>
		/// Normalizes a Unit string and number. Reduces multiple units with the same name to one using 'unit^exponent' rules, and reduces
		/// prefixes according to the reduction given.
		/// 
		/// </summary>
		/// <param name="number">The original number of the value</param>
		/// <param name="parts">The unit parts of the value</param>
		/// <param name="prefixReduction">The settings for prefix reduction</param>
		/// <param name="prefixesAllowed">List of prefixes allowed. Empty or null string means all allowed</param>
		/// <param name="newParts">The parts of the new Unit</param>
		/// <param name="newNumber">The number of the new Unit</param>
		private void ReduceMultipleUnitsAndPrefixes(double number, ArrayList parts, UnitPrefixReduction prefixReduction, string prefixesAllowed, out double newNumber, out ArrayList newParts)
		{
			IUnitInfoTable unitTable = UnitFactory.Factory.UnitTable;
			UnitPrefixTable prefixTable = UnitFactory.PrefixTableStatic;

			// get prefixReduction map if specified
			//
			ArrayList prefixesAllowedMap = new ArrayList();
			if (prefixesAllowed != null && prefixesAllowed.Length > 0 )
			{
				UnitParser parseAllowed = new UnitParser(prefixesAllowed, m_cultureInfo);
				parseAllowed.Parse();
				if (parseAllowed.Error)
				{
					throw new InvalidOperationException(string.Format("Unit.ReduceMultipleUnitsAndPrefixes - Invalid 'prefixesAllowed' expression: '{0}' - error: {1}", prefixesAllowed, parseAllowed.Message));
				}
				prefixesAllowedMap = parseAllowed.UnitParts;
			}

			Dictionary<string, UnitPart> partMap = new Dictionary<string, UnitPart>();
			List<string> partNames = new List<string>();

			// Parts are merged by unit name. partNames keeps the order of first appearance for the
			// result.
			foreach (UnitPart part in parts)
			{
				IUnitInfo unitInfo = unitTable[part.Name];
				if (unitInfo == null)
				{
					// An unknown unit name throws here rather than later in the prefix lookup.
					throw ErrorUtility.InvalidOperation("{0} - the unit definition: '{1}' is not known", "Unit.ReduceMultipleUnitsAndPrefixes", part.Name);
				}

				if ( ! partMap.ContainsKey(part.Name) )		// new part - simply add
				{
					partMap.Add(part.Name, part);
					partNames.Add(part.Name);

					// check if this part has a different - valid prefix setup
					bool prefixAllowed = false;
					if (prefixesAllowed != null && prefixesAllowed.Length > 0)
					{
						foreach (UnitPart partAllowed in prefixesAllowedMap)
						{
							if (partAllowed.Name == part.Name && partAllowed.Prefix != part.Prefix)
							{
								// Modify existing set to use new prefix
								//
								prefixAllowed = true;
								IUnitPrefix currentPrefix = prefixTable[partAllowed.Prefix];
								IUnitPrefix newPrefix = prefixTable[part.Prefix];
								// The prefix is switched to the allowed one and the number is
								// adjusted to keep the value.
								number /= System.Math.Pow(10, (currentPrefix.Scale - newPrefix.Scale) * part.Exponent);
								UnitPart newPart = partMap[part.Name];
								newPart.Prefix = partAllowed.Prefix;
								partMap[part.Name] = newPart;
							}
						}
					}

					// remove invalid prefix if needed
					if( ! prefixAllowed && prefixReduction == UnitPrefixReduction.None )
					{
						IUnitPrefix newPrefix = prefixTable[part.Prefix];
						if (newPrefix.Scale != 0)
						{
							number /= System.Math.Pow(10, -newPrefix.Scale * part.Exponent);
							UnitPart newPart = partMap[part.Name];
							newPart.Prefix = string.Empty;
							partMap[part.Name] = newPart;
						}
					}
				}
				else		// part already present - update prefix if needed
				{
					UnitPart existingPart = partMap[part.Name];

					IUnitPrefix currentPrefix = prefixTable[existingPart.Prefix];
					IUnitPrefix newPrefix = prefixTable[part.Prefix];

					bool useNewPrefix = true;	// default - replace old prefix with new

					switch( prefixReduction )
					{
						case UnitPrefixReduction.Big:
							useNewPrefix = currentPrefix.Scale < newPrefix.Scale;
							break;
						case UnitPrefixReduction.Small:
							useNewPrefix = currentPrefix.Scale > newPrefix.Scale;
							break;
						case UnitPrefixReduction.None:
							useNewPrefix = false;
							break;
						case UnitPrefixReduction.Important:
						default:
							// Combined keeps the prefix that weighs more, measured as scale times
							// the exponent's size. For example, for m·km: 0 ≤ 3, so km wins, and
							// number 1 becomes 1 × 10^-3, giving 0.001 km².
							useNewPrefix = currentPrefix.Scale*System.Math.Abs(existingPart.Exponent) <= newPrefix.Scale*System.Math.Abs(part.Exponent);
							break;
					}

					// if we always want to keep the old prefix
					if (prefixesAllowed != null && prefixesAllowed.Length > 0)
					{
						foreach (UnitPart partAllowed in prefixesAllowedMap)
						{
							if (partAllowed.Name == part.Name)
							{
								useNewPrefix = false;
								break;
							}
						}
					}

					// set our new prefix
					if (useNewPrefix == false)
					{
						// The new part is moved to the existing prefix. For example, km·m keeping
						// km gives 10^((0-3)·1) = 0.001.
						number *= System.Math.Pow(10, (newPrefix.Scale - currentPrefix.Scale) * part.Exponent);
					}
					else
					{
						// The existing part is moved to the new prefix, using the existing part's
						// exponent.
						number *= System.Math.Pow(10, (currentPrefix.Scale - newPrefix.Scale) * existingPart.Exponent);
						UnitPart newPart = partMap[part.Name];
						newPart.Prefix = part.Prefix;
						partMap[part.Name] = newPart;
					}
					
					// always multiply Exponents
					UnitPart newPart2 = partMap[part.Name];
					// Exponents of the same unit add up. For example, m·m⁻¹ gives 0.
					newPart2.Exponent += part.Exponent;
					partMap[part.Name] = newPart2;
				}
			}


			// return results
			//
			newNumber = number;
			newParts = new ArrayList();

			foreach (string name in partNames)
			{
				UnitPart part = partMap[name];
				// Parts whose exponents cancel to 0 are dropped, so m/m leaves no parts.
				if (part.Exponent != 0.0)
				{
					newParts.Add(part);	
				}
			}
		}

		/// <summary>
		/// Called to find the exponents of the basic SI units
		/// (mass, length, time, electric current, temperature,
		/// amount of substance and luminous intensity) the unit comprises of and the
		/// corresponding scale factor to get from this unit to SI units.
		/// </summary>
		private void ComputeSIExponents()
		{
            // A unit with a reference takes its SI exponents from the reference, so nothing is
            // computed here.
            if (m_reference != null)
            {
                return;
            }
			// Initialize array
			//
			if (m_siExponents == null)
			{
				m_siExponents = new double[7];
			}

			double newNumber;
			string newUnitText;
			ArrayList standardParts;

			Normalize(UnitType.SIBasic, UnitPrefixReduction.None, null, false, out newNumber, out newUnitText, out standardParts);

			int count = standardParts.Count;
			for (int i = 0; i < 7; i++)
			{
				m_siExponents[i] = 0.0;
			}


			for (int i = 0; i < count; i++)
			{
				UnitPart standardPart = (UnitPart)standardParts[i];
				string name = standardPart.Name;
				// The slots are hard-coded in the order kg, m, s, A, K, mol, cd, which must match
				// the index order used by the SI exponent array.
				if (name == "kg")
				{
					m_siExponents[0] = standardPart.Exponent;
				}
				else if (name == "m")
				{
					m_siExponents[1] = standardPart.Exponent;
				}
				else if (name == "s")
				{
					m_siExponents[2] = standardPart.Exponent;
				}
				else if (name == "A")
				{
					m_siExponents[3] = standardPart.Exponent;
				}
				else if (name == "K")
				{
					m_siExponents[4] = standardPart.Exponent;
				}
				else if (name == "mol")
				{
					m_siExponents[5] = standardPart.Exponent;
				}
				else if (name == "cd")
				{
					m_siExponents[6] = standardPart.Exponent;
				}
				else
				{
					// We don't expect this to be defined at this time! we are propably using a bad unit
					IUnitInfo ui = UnitFactory.UnitTableStatic[standardPart.Name];
					// An undefined unit is allowed to stay; a unit with a definition still present
					// throws.
					if (ui == null || !string.IsNullOrEmpty(ui.Definition))
					{
						throw new InvalidOperationException("Non SI unit '" + name + "' found in unit '" + newUnitText + "' (normalized from '" + this.UnitTextInternal + "')");
					}
				}
			}

			// Multply number of all SI scale factor
			m_siScaleFactor = newNumber;

			// Find the PhysicalQuantity of the SI unit
			//
			if (PhysicalQuantityInternal == null)
			{
				// Optimization
				//
				if (m_parts.Count == 1)
				{
					UnitPart part = (UnitPart)m_parts[0];
					if (part.Exponent == 1.0)
					{
						PhysicalQuantityInternal = UnitFactory.UnitTableStatic[part.Name].PhysicalQuantity;
					}
					else
					{
						PhysicalQuantityInternal = UnitFactory.PhysicalQuantityTableStatic[m_siExponents];
					}
				} 
				else if (count == 0)
				{
					PhysicalQuantityInternal = UnitFactory.PhysicalQuantityTableStatic["Number"];
				} 
				else
				{
					PhysicalQuantityInternal = UnitFactory.PhysicalQuantityTableStatic[m_siExponents];
				}
			} 
			else
			{
				// Make sure PhysicalQuantity && SIExponents match
				if (!PhysicalQuantityInternal.ExponentsEquals(m_siExponents))
				{
					throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "ComputeSIExponents: Physical Quantity {0} does not match exponents ({1}, {2}, {3}, {4},{5}, {6},{7})",
						PhysicalQuantityInternal.Id, m_siExponents[0], m_siExponents[1], m_siExponents[2],
						m_siExponents[3], m_siExponents[4], m_siExponents[5], m_siExponents[6]));
				}
			}
		}

		#endregion
	}

	#endregion
}
