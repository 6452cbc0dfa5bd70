using System;
using System.Collections;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
using System.Xml;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;

using PRIROLOR.Platform.Utility;

namespace PRIROLOR.Platform.Utility
{
	#region ValueDomain
	
	/// <summary>
	/// Represents a value domain for a parameter. The value domain defines the range of values for a
	/// parameter. For example the value domain of a parameter could specify that it is an enumeration
	/// containing the values A, B, or C. The ValueDomain class specifies the range of values, but
	/// it does not store the value of the parameter itself.
	/// </summary>
	/// <remarks>
	/// <para>The value domain of a parameter can be defined in two ways, either as a pre-existing domain,
	/// for which there exists a .NET type (for example int16), or as a userdefined domain composed
	/// of ValueDomainElements. The pre-existing domains are: Bool, byte, Int16, Int32, Int64, single,
	/// double, multistring, string, char, and Object. In this case the ValueDomain is 
	/// self determining as it can determine its range by enquiring from the .NET objects about
	/// their ranges.
	/// </para>
	/// <para>In the case of a domain composed of elements, the range must be explicitly defined by sending 
	/// the ValueDomainElement objects to the ValueDomain. The value domain element contains a RawFormat and
	/// an MMIFormat definition, and may or may not contain text descriptions and units.
	///	</para>
	///	<para>The ValueDomain class is able to handle localization of text messages. The framework provides ILocalizable
	/// interface to manage localization. The owner of the ValueDomain (typically Parameter) should set EnableLocalization to 'true'
	/// if the domain should be localized. If EnableLocalization is 'false', the ValueDomain will not localize its messages. It is
	/// important that EnableLocalization is 'true' only when a translation file for the domain is defined. Defining the translation
	/// file is a separate task of defining the component tree for the component, which owns this ValueDomain.</para>
	/// <para> It is important that the Localize() method of ValueDomain is called only when
	/// all value domain objects are already initialized with some value. The usual practice is to initialize all components with langid=English
	/// (for example) and recursively build the component tree and setup the parameter/value domain data for all components of the tree.
	/// After the tree has been built once, call Localize(). The ComponentRootObject and ComponentTree provide the
	/// necessary mechanism for localizing the tree's components.
	/// The language id may and should be configured by a separate component, for example, a GUI system.
	/// After the language has changed, call Localize() to change the localized ValueDomain messages properly.
	/// Note that the Localize() method only localizes and does not guarantee that the ValueDomain messages conform
	/// to the meaning of the new language id. Setting the same value that existed before Localize() was called should
	/// always succeed. If the value does not conform to the new language id, the translation mechanism may or may not catch this error and
	/// the value may change or get 'undefined' after setting it afterwards.
	/// </para></remarks>
	[Serializable]
	[ProgId("BKPlatform.ValueDomain")]
	[Guid("F6E952E1-6C49-4b82-AFB5-3118CD361446")]
	
	[ClassInterface(ClassInterfaceType.None)]
	public class ValueDomain: IValueDomain, ICloneable, ISerializable, IBKXmlSerializable, ILocalizable
	{
		#region ctors

		private int m_maxListSize = DefaultMaxListSize;

		/// <summary>
		/// The default constructor of ValueDomain.
		/// </summary>
		public ValueDomain()
		{
			// DataType starts as None, which lets the DataType setter accept its one assignment
			// later.
			m_dataType = ParameterDataType.None;
			m_formatOutput = "";
			m_namedFormatOutput = null;
			m_valueFormatOutput = null;
			m_unitOutput = null;
			m_formatInput = "";
			m_parameter = null;
			m_type = null;
			m_anyValueIsValid = false;
			m_unit = null;
			m_elements = null;
			m_valueFormats = new ValueFormatCollection();
			m_list = null;
			m_unitConversion = null;
			// Localization is enabled by default, matching what the deserializers assume for
			// streams older than version 4.
			EnableLocalization = true;
		}

		/// <summary>
		/// A special constructor used in mainly in PRIROLOR DAQ/MMI framework
		/// </summary>
		/// <param name="dataType">the data type</param>
		/// <exception cref="ArgumentOutOfRangeException">thrown if the 'dataType' is not understood</exception>
		public ValueDomain(ParameterDataType dataType): this()
		{
			// DataType is assigned first so that the property's None check rejects
			// ParameterDataType.None before the type lookup.
			DataType = dataType;
			m_type = ParameterUtil.TypeOfDataType(dataType);
			// A null type means ParameterUtil does not know this data type. The constructor
			// refuses it rather than leaving a domain that IsObjectInitialised would report as
			// uninitialised.
			if (m_type == null)
				throw new System.ArgumentOutOfRangeException("dataType", string.Format("Invalid parameter data type: {0} supplied to 'ValueDomain' constructor", dataType.ToString()));
		}

		/// <summary>
		/// A special copy constructor for ValueDomain.
		/// </summary>
		/// <param name="domain"></param>
		public ValueDomain(ValueDomain domain)
		{
			DataType = domain.DataType;
			Parameter = domain.Parameter;
			m_anyValueIsValid = domain.AnyValueIsValid;
			m_type = domain.Type;
			if (domain.Unit != null)
			{
				// Units are deep-copied so that the copy does not share unit objects with the
				// source. A unit that cannot be cloned makes the copy fail instead of being
				// shared.
				ICloneable cloneableUnit = domain.Unit as ICloneable;
				if (cloneableUnit != null)
					m_unit = (IUnit)cloneableUnit.Clone();
				else
					throw new System.InvalidOperationException("ValueDomain.Copy Constructor - The Unit object must support ICloneable");
			}
			else
				m_unit = null;
			if (domain.UnitOutput != null)
			{
				ICloneable cloneableUnit = domain.UnitOutput as ICloneable;
				if (cloneableUnit != null)
					m_unitOutput = (IUnit)cloneableUnit.Clone();
				else
					throw new System.InvalidOperationException("ValueDomain.Copy Constructor - The Unit object must support ICloneable");
			}
			else
				m_unitOutput = null;
			// The source field is tested rather than the Elements property, so copying a domain
			// without elements does not create an empty collection on the source.
			if (domain.m_elements != null)
			{
				m_elements = (IValueDomainElementCollection)((ICloneable)domain.Elements).Clone();
				m_elements.AfterAdd += new ValueDomainElementCollectionEventHandler(ValueDomainElementCollection_AfterAdd);
				m_elements.AfterRemove += new ValueDomainElementCollectionEventHandler(ValueDomainElementCollection_AfterRemove);
			}
			else
				m_elements = null;
			m_valueFormats = (IValueFormatCollection)((ICloneable)domain.ValueFormats).Clone();
			FormatOutput = domain.FormatOutput;
			FormatInput = domain.FormatInput;
			EnableLocalization = domain.EnableLocalization;
			m_list = null;
			m_unitConversion = null;
			// The conversion is resolved again from the copied units. It is not taken from the
			// source.
			GetUnitConversion();
		}

		/// <summary>
		/// Raise this when a field is added to GetObjectData and BKXmlSerialize, and read the new
		/// field under a matching version check in both deserializing constructors.
		/// </summary>
		protected const string SerializationVersion = "4";

		/// <summary>
		/// A deserializing constructor for ValueDomain.
		/// </summary>
		public ValueDomain(SerializationInfo info, StreamingContext context)
		{
			// Versions are cumulative. Version 1 carries the core fields, 2 adds AnyValueIsValid,
			// 3 adds MaxListSize and 4 adds EnableLocalization. A missing field falls back to the
			// same default the default constructor uses.
			string version = info.GetString("Version");
			int verNumber = Int32.Parse(version);
			if (verNumber >= 1)
			{
				m_dataType = (ParameterDataType)info.GetInt32("DataType");
				m_formatOutput = info.GetString("FormatOutput");
				m_formatInput = info.GetString("FormatInput");
				m_unit = (IUnit)info.GetValue("Unit", typeof(IUnit));
				m_unitOutput = (IUnit)info.GetValue("UnitOutput", typeof(IUnit));
				m_type = ParameterUtil.TypeOfDataType(m_dataType);
				m_elements = (IValueDomainElementCollection)info.GetValue("Elements", typeof(IValueDomainElementCollection));
				// Elements come back without a link to their owning domain. Each is re-attached
				// and set up before DetermineType walks their lists.
				if (m_elements != null)
				{
					int count = m_elements.Count;
					for (int i = 0; i < count; i++)
					{
						IValueDomainElement de = m_elements[i];
						de.ValueDomain = this;
						de.SetupElement();
					}
				}
				m_valueFormats = (IValueFormatCollection)info.GetValue("ValueFormats", typeof(IValueFormatCollection));
				if (m_formatOutput != null)
					FormatOutput = m_formatOutput;
				// Older streams may hold an Enum domain whose type resolved only to System.Object,
				// so the common enum type is worked out again from the restored elements.
				if (m_dataType == ParameterDataType.Enum) // Maintain backwards compatibility
					DetermineType();
			}
			if (verNumber >= 2)
				m_anyValueIsValid = info.GetBoolean("AnyValueIsValid");
			else
				m_anyValueIsValid = false;
			if (verNumber >= 3)
				m_maxListSize = info.GetInt32("MaxListSize");
			else
				m_maxListSize = DefaultMaxListSize;
			if (verNumber >= 4)
				EnableLocalization = info.GetBoolean("EnableLocalization");
			else
				EnableLocalization = true;
			// The list cache is never persisted. It is rebuilt on demand from the restored
			// elements.
			m_list = null;
			// The unit conversion is not stored either. It is looked up from the restored units,
			// possibly from the shared cache.
			GetUnitConversion();
		}

		/// <summary>
		/// A deserializing constructor for ValueDomain. Recommended deserializing method.
		/// </summary>
		public ValueDomain(BKXmlTextReader xmlReader)
		{
			// Fields are read in exactly the order BKXmlSerialize writes them, so the two methods
			// must change together. Each higher version only appends fields, and the defaults
			// below are used when an older stream lacks them.
			string version = BKXmlSerializationUtil.ReadElementString(xmlReader, "Version");
			int verNumber = Int32.Parse(version);
			if (verNumber >= 1)
			{
				m_dataType = (ParameterDataType)BKXmlSerializationUtil.ReadElementInt32(xmlReader, "DataType");
				m_formatOutput = BKXmlSerializationUtil.ReadElementStringWithNull(xmlReader, "FormatOutput");
				m_formatInput = BKXmlSerializationUtil.ReadElementStringWithNull(xmlReader, "FormatInput");
				m_unit = (IUnit)BKXmlSerializationUtil.ReadElementWithType(xmlReader, "Unit");
				m_unitOutput = (IUnit)BKXmlSerializationUtil.ReadElementWithType(xmlReader, "UnitOutput");
				m_type = ParameterUtil.TypeOfDataType(m_dataType);
				m_elements = (IValueDomainElementCollection)BKXmlSerializationUtil.ReadElementWithType(xmlReader, "Elements");
				int count = -1;
				if (m_elements != null)
				{
					count = m_elements.Count;
					for (int i = 0; i < count; i++)
					{
						IValueDomainElement de = m_elements[i];
						de.ValueDomain = this;
						de.SetupElement();
					}
				}
				m_valueFormats = (IValueFormatCollection)BKXmlSerializationUtil.ReadElementWithType(xmlReader, "ValueFormats");
				// An empty collection is written as null by BKXmlSerialize, so it is restored here
				// as an empty collection. Later code enumerates m_valueFormats without checking
				// for null.
				if (m_valueFormats == null)
					m_valueFormats = new ValueFormatCollection();
				// Runs after the elements have been attached and set up, because DetermineType
				// reads their List values.
				if (m_dataType == ParameterDataType.Enum) // Maintain backwards compatibility
					DetermineType();
				// Value formats read from XML are given this domain as their Parent again.
				count = m_valueFormats.Count;
				for (int i = 0; i < count; i ++)
					m_valueFormats[i].Parent = this;
				if (m_formatOutput != null)
					FormatOutput = m_formatOutput;
				GetUnitConversion();
			}
			if (verNumber >= 2)
				m_anyValueIsValid = BKXmlSerializationUtil.ReadElementBoolean(xmlReader, "AnyValueIsValid");
			else
				m_anyValueIsValid = false;
			if (verNumber >= 3)
				m_maxListSize = BKXmlSerializationUtil.ReadElementInt32(xmlReader, "MaxListSize");
			else
				m_maxListSize = DefaultMaxListSize;
			if (verNumber >= 4)
				EnableLocalization = BKXmlSerializationUtil.ReadElementBoolean(xmlReader, "EnableLocalization");
			else
				EnableLocalization = true;
			m_list = null;
		}
				
		#endregion
		#region public: methods

		/// <summary>
		/// Clones the ValueDomain object.
		/// </summary>
		/// <returns>a new ValueDomain containing the identical information as the ValueDomain being cloned.</returns>
		/// <remarks>This method does not make any assumption whether the ValueDomain is initialised or not.
		/// It will clone the ValueDomain regardless of it defined or not.</remarks>
		public virtual object Clone()
		{
			return new ValueDomain(this);
		}

		/// <summary>
		/// Implements the <see cref="System.Runtime.Serialization.ISerializable">ISerializable</see> interface.
		/// </summary>
		/// <param name="info">the serialization info object</param>
		/// <param name="context">the serialization stream context</param>
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Serialization needs at least a DataType other than None and a resolved Type, because
			// the readers rebuild Type from DataType.
			if (!IsObjectInitialised())
				throw new InvalidOperationException("ValueDomain.GetObjectData - The ValueDomain object has not been properly initialised, and cannot be serialized");
			info.AddValue("Version", SerializationVersion);
			info.AddValue("DataType", (int)m_dataType);
			info.AddValue("FormatOutput", FormatOutput);
			info.AddValue("FormatInput", FormatInput);
			info.AddValue("Unit", m_unit);
			info.AddValue("UnitOutput", m_unitOutput);
			info.AddValue("Elements", m_elements);
			info.AddValue("ValueFormats", m_valueFormats);
			info.AddValue("AnyValueIsValid", m_anyValueIsValid);
			info.AddValue("MaxListSize", m_maxListSize);
			info.AddValue("EnableLocalization", EnableLocalization);
		}

		/// <summary>
		/// Serializes the ValueDomain into an XML writer. Recommended serialization method.
		/// </summary>
		/// <param name="xmlTextWriter">the XML writer</param>
		public virtual void BKXmlSerialize(XmlTextWriter xmlTextWriter)
		{
			if (!IsObjectInitialised())
				throw new InvalidOperationException("ValueDomain.BKXmlSerialize - The ValueDomain object has not been properly initialised, and cannot be serialized");
			BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Version", SerializationVersion);
			BKXmlSerializationUtil.WriteElement(xmlTextWriter, "DataType", (int)m_dataType);
			BKXmlSerializationUtil.WriteElementWithNull(xmlTextWriter, "FormatOutput", FormatOutput);
			BKXmlSerializationUtil.WriteElementWithNull(xmlTextWriter, "FormatInput", FormatInput);
			BKXmlSerializationUtil.WriteElementWithType(xmlTextWriter, "Unit", m_unit);
			BKXmlSerializationUtil.WriteElementWithType(xmlTextWriter, "UnitOutput", m_unitOutput);
			// An empty element collection is written as null, so the XML reader brings it back as
			// null rather than as an empty collection.
			BKXmlSerializationUtil.WriteElementWithType(xmlTextWriter, "Elements", (m_elements == null) || (m_elements.Count == 0) ? null : m_elements);
			BKXmlSerializationUtil.WriteElementWithType(xmlTextWriter, "ValueFormats", (m_valueFormats.Count == 0) ? null : m_valueFormats);
			BKXmlSerializationUtil.WriteElement(xmlTextWriter, "AnyValueIsValid", m_anyValueIsValid);
			BKXmlSerializationUtil.WriteElement(xmlTextWriter, "MaxListSize", m_maxListSize);
			BKXmlSerializationUtil.WriteElement(xmlTextWriter, "EnableLocalization", EnableLocalization);
		}

		/// <summary>
		/// Implements the ILocalizableComponent interface.
		/// </summary>
		public virtual bool Localize(ILocalizationManager lm, Assembly assembly, string contextName, string componentName)
		{
			// With localization disabled, this reports success without touching any element.
			if (!EnableLocalization)
				return true;
			if (m_elements != null)
			{
				int count = m_elements.Count;
				for (int i = 0; i < count; i ++)
				{
					IValueDomainElement dve = m_elements[i];
					// Each element is localized under the component name extended by ".<element
					// name>". The first failure stops the loop, so later elements keep their old
					// texts and the list cache is left as it was.
					if (!((ILocalizable)dve).Localize(lm, assembly, contextName, componentName + "." + dve.Name))
						return false;
				}
			}
			// The cached list holds texts from before translation. Clearing it makes List and
			// ListSorted show the translated texts.
			m_list = null;
			return true;
		}

		/// <summary>
		/// Provides a functionality to compare two ValueDomains
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;
			if (obj.GetType() != this.GetType())
				return false;
			ValueDomain comparee = (ValueDomain)obj;
			if (m_dataType != comparee.m_dataType)
				return false;
			if (!object.Equals(m_type, comparee.m_type))
				return false;
			if (!object.Equals(m_unit, comparee.m_unit))
				return false;
			if (!object.Equals(m_unitOutput, comparee.m_unitOutput))
				return false;
			if (!object.Equals(m_elements, comparee.m_elements))
				return false;
			if (!object.Equals(m_valueFormats, comparee.m_valueFormats))
				return false;
			return true;
		}

		/// <summary>
		/// Public override.
		/// </summary>
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		#endregion

		#region public: properties
		/// <summary>
		/// Controls the behavior of the <see cref="PRIROLOR.Platform.Utility.IValueDomain.Validate">Validate()</see> method
		/// in case the value domain is composed of <see cref="PRIROLOR.Platform.Utility.ValueDomainElementCollection">Elements</see>.
		/// The normal effect is, that the validate method loops over the Elements and calls <see cref="PRIROLOR.Platform.Utility.IValueDomainElement.Validate">Validate()</see>
		/// on each of them until it returns 'true', OR - if no Element validates the value - returns 'false'.
		/// For clarification: 'Validate == true' means, the value is amongst the values defined by at least ONE of the Elements.
		/// However, setting AnyValueIsValid to 'true' will change the behaviour of the Validate method. In this
		/// case Validate will return 'true' if the value is defined by ANY one of the Elements OR if the
		/// value is in the data type range defined by the DataType property. This assumes that the DataType
		/// is a regular __Raw-DataType and not a user/EQUIPMENTspecific DataType or a non-specific object.
		/// </summary>
		public virtual bool AnyValueIsValid
		{
			get
			{
				return m_anyValueIsValid;
			}
			set
			{
				m_anyValueIsValid = value;
			}
		}

		/// <summary>
		/// See <see cref="PRIROLOR.Platform.Utility.IValueDomain.DataType">IValueDomain.DataType</see> for description.
		/// If DataType is not initialised, it cannot be changed.
		/// </summary>
		/// <exception cref="InvalidOperationException">thrown when assigning a new value to the DataType property when it has already been initialised</exception>
		/// <exception cref="ArgumentOutOfRangeException">if the parameter value is 'ParameterDataType.None'</exception>
		public virtual ParameterDataType DataType
		{
			get
			{
				return m_dataType;
			}
			set
			{
				// DataType can be set only once, from None to a real type. A second assignment
				// throws, even with the same value.
				if (value == ParameterDataType.None) 
					throw new System.ArgumentOutOfRangeException("ValueDomain.DataType cannot be 'None'");
				if (m_dataType != ParameterDataType.None) 
					throw new System.InvalidOperationException("ValueDomain.DataType cannot be changed");
				m_dataType = value;
			}
		}

		/// <summary>
		/// See <see cref="PRIROLOR.Platform.Utility.IValueDomain.Elements">IValueDomain.Elements</see> for description.
		/// </summary>
		public virtual IValueDomainElementCollection Elements
		{
			get
			{
				// The collection is created lazily and subscribed to its add and remove events.
				// Elements added through it are linked to this domain and invalidate the caches.
				if (m_elements == null)
				{
					m_elements = new ValueDomainElementCollection();
					m_elements.AfterAdd += new ValueDomainElementCollectionEventHandler(ValueDomainElementCollection_AfterAdd);
					m_elements.AfterRemove += new ValueDomainElementCollectionEventHandler(ValueDomainElementCollection_AfterRemove);
				}
				return m_elements;
			}
		}

		/// <summary>
		/// See <see cref="PRIROLOR.Platform.Utility.ILocalizable.EnableLocalization"/> for description.
		/// </summary>
		public virtual bool EnableLocalization
		{
			get;
			set;
		}

		/// <summary>
		/// See <see cref="PRIROLOR.Platform.Utility.IValueDomain.FormatOutput">IValueDomain.FormatOutput</see> for description.
		/// </summary>
		/// <exception cref="ArgumentNullException">if assigning 'null'</exception>
		public virtual string FormatOutput
		{
			get
			{
				return m_formatOutput;
			}
			set
			{
				if (value == null)
					throw new System.ArgumentNullException("FormatOutput", "Parameter.FormatOutput - a format specification cannot be 'null'");
				// Both cached formatters are cleared first, so a format string that matches
				// nothing leaves Format using plain IFormattable formatting.
				m_namedFormatOutput = null;
				m_valueFormatOutput = null;
				// A named format takes priority over a value format. The value formats are only
				// searched when no named format matches, and the first one that supports the
				// string is used.
				m_namedFormatOutput = NamedFormats[value];
				if (m_namedFormatOutput == null)
				{
					foreach (IValueFormat valueFormat in m_valueFormats)
						if (valueFormat.SupportsFormatString(value))
						{
							m_valueFormatOutput = valueFormat;
							break;
						}
				}
				// The lookup runs against the value formats present at assignment time. Formats
				// added later are not picked up until FormatOutput is set again.
				m_formatOutput = value;
			}
		}

		/// <summary>
		/// See <see cref="PRIROLOR.Platform.Utility.IValueDomain.FormatInput">IValueDomain.FormatInput</see> for description.
		/// </summary>
		/// <exception cref="ArgumentNullException">if assigning 'null'</exception>
		public virtual string FormatInput
		{
			get
			{
				return m_formatInput;
			}
			set
			{
				if (value == null)
					throw new System.ArgumentNullException("FormatInput", "Parameter.FormatInput - a format specification cannot be 'null'");
				m_formatInput = value;
			}
		}

		/// <summary>
		/// See <see cref="PRIROLOR.Platform.Utility.IValueDomain.List">IValueDomain.List</see> for description.
		/// </summary>
		/// <exception cref="InvalidOperationException">if the List cannot be enumerated",
		/// because the number of elements exceeds MaxListSize (or because the List operation is not appropriate) </exception>
		public virtual IValueDomainListCollection List
		{
			get
			{
				if (m_list == null)
				{
					// ListSize is -1 for an infinite domain or when the summed element sizes
					// exceed MaxListSize, so the same check also rejects unbounded domains.
					int size = ListSize;
					if (size < 0 || size > MaxListSize)
						throw ErrorUtility.InvalidOperation("{0} - The maximum size ({1} entries) of 'List' is exceeded - or it is not sensible to generate the full list", "ValueDomain.List (get)", MaxListSize);
					m_list = new ValueDomainListCollection();
					if (m_elements != null)
						for (int e = m_elements.Count, i = 0; i < e; i++)
						{
							// Duplicates are only checked against records added by earlier
							// elements (indexes below countBefore). Equal values within one
							// element's own list are all kept, and the first element to supply a
							// value wins its text.
							int countBefore = m_list.Count;
							IValueDomainListCollection list = m_elements[i].List;
							for (int ee = list.Count, ii = 0; ii < ee; ii++)
							{
								ValueDomainListRecord rec = list[ii];
								bool exists = false;
								for (int j = 0; j < countBefore; j ++)
									if (ParameterUtil.Compare(m_dataType, m_list[j].Value, rec.Value, "ValueDomain.List") == 0)
									{
										exists = true;
										break;
									}
								if (!exists)
									m_list.Add(rec);
							}
						}
				}
				return m_list;
			}
		}

		/// <summary>
		/// Returns the number of unique Value Items amongst all the ValueDomain Elements that belong
		/// to this ValueDomain, or if it is not possible to find the number, because the domain
		/// is infinite, returns a negative number.
		/// The <see cref="PRIROLOR.Platform.Utility.IValueDomain.List"/> may still enumerate the values if the number is smaller than <see cref="PRIROLOR.Platform.Utility.IValueDomain.MaxListSize"/>.
		/// </summary>
		public virtual int ListSize
		{
			get
			{
				// Once the list is built, its real count after removing duplicates is returned.
				// Before that, the sum of element sizes is only an upper bound, because overlaps
				// between elements are counted twice.
				if (m_list != null)
					return m_list.Count;
				// The sum is kept in a long so that several large element sizes cannot overflow
				// int before the MaxListSize check. For example, two elements of 2,000,000,000
				// each give 4,000,000,000, which is above MaxListSize, so the result is -1.
				long ret = 0;
				// This reads Elements rather than m_elements, so asking for the size creates an
				// empty, event-wired collection when there is none. An empty domain gives 0.
				foreach (IValueDomainElement el in Elements)
				{
					int size = el.Size;
					if (size < 0)
						return -1;
					ret += size;
				}
				if (ret > MaxListSize)
					return -1;
				return (int)ret;
			}
		}

		/// <summary>
		/// See <see cref="PRIROLOR.Platform.Utility.IValueDomain.ListSorted">IValueDomain.ListSorted</see> for description.
		/// </summary>
		public virtual IValueDomainListCollection ListSorted
		{
			get
			{
				// The result is rebuilt on every call and not cached. Its order follows the
				// current culture and is not stable across language changes.
				IValueDomainListCollection unsortedList = List;
				int count = unsortedList.Count;
				object[] values = new object[count];
				string[] texts = new string[count];
				int ct = 0;
				foreach (ValueDomainListRecord listRec in unsortedList)
				{
					values[ct] = listRec.Value;
					texts[ct] = listRec.Text;
					ct ++;
				}
				// sort the Text array together with the Value array
				Array.Sort(texts, values, 0, count, new CaseInsensitiveComparer(Thread.CurrentThread.CurrentCulture));
				// form a new array
				ValueDomainListCollection returnedList = new ValueDomainListCollection();
				for (int j = 0; j < count; j ++)
				{
					ValueDomainListRecord valueDomainRecord = new ValueDomainListRecord();
					valueDomainRecord.Value = values[j];
					valueDomainRecord.Text = texts[j];
					returnedList.Add(valueDomainRecord);
				}
				return returnedList;
			}
		}

		public virtual int MaxListSize
		{
			get
			{
				return m_maxListSize;
			}
			set
			{
				if (m_maxListSize == value)
					return;
				// Zero or negative is rejected. Setting the current value again returns early,
				// even when that value is not positive.
				if (value <= 0)
					throw new ArgumentException("ValueDomain.MaxListSize cannot be set to a non-positive value");
				m_maxListSize = value;
			}
		}

		/// <summary>
		/// See <see cref="PRIROLOR.Platform.Utility.IValueDomain.NamedFormats">IValueDomain.NamedFormats</see> for description.
		/// </summary>
		public virtual INamedFormatCollection NamedFormats
		{
			get
			{
				// A new collection is built on every read. Adding to it does not change the
				// domain.
				INamedFormatCollection namedFormats = new NamedFormatCollection();
				foreach (IValueFormat valueFormat in m_valueFormats)
					foreach (INamedFormat namedFormat in valueFormat.NamedFormats)
						namedFormats.Add(namedFormat);
				return namedFormats;
			}
		}

		/// <summary>
		/// See <see cref="PRIROLOR.Platform.Utility.IValueDomain.Parameter">IValueDomain.Parameter</see> for description.
		/// </summary>
		public virtual IParameter Parameter
		{
			get
			{
				return m_parameter;
			}
			set
			{
				m_parameter = value;
			}
		}

		/// <summary>
		/// Query the size of the data type that the value domain represents.
		/// Only applicable for the canonical data types (bool, byte, int16 ... )
		/// </summary>
		public virtual int SizeOfDataType
		{
			get
			{
				return ParameterUtil.SizeOfDataType(m_dataType);
			}
		}

		/// <summary>
		/// See <see cref="PRIROLOR.Platform.Utility.IValueDomain.Type">IValueDomain.Type</see> for description.
		/// </summary>
		/// <exception cref="ArgumentNullException">thrown when assigning a 'null' value to the Type property. The type must be a well defined .NET Type."</exception>
		/// <exception cref="ArgumentException">thrown when DataType != ParameterDataType.DataType_Object."</exception>
		public virtual Type Type
		{
			get
			{
				return m_type;
			}
			set
			{
				if (value == null)
					throw new System.ArgumentNullException("Type", "ValueDomain.Type cannot be 'null'");
				// Type can only be replaced for Object domains. For the other data types it
				// follows DataType.
				if (m_dataType != ParameterDataType.Object)
					throw new System.ArgumentException("ValueDomain.Type can be changed only when the DataType is 'ParameterDataType.Object'");
				m_type = value;
			}
		}

		/// <summary>
		/// See <see cref="PRIROLOR.Platform.Utility.IValueDomain.Unit">IValueDomain.Unit</see> for description.
		/// </summary>
		public virtual IUnit Unit
		{
			get
			{
				return m_unit;
			}
			set
			{
				// Assigning the same unit object does nothing. Any other assignment re-resolves
				// the display conversion.
				if (m_unit == value)
					return;
				m_unit = value;
				GetUnitConversion();
			}
		}

		public virtual IUnit UnitOutput
		{
			get
			{
				return m_unitOutput;
			}
			set
			{
				if (m_unitOutput == value)
					return;
				m_unitOutput = value;
				GetUnitConversion();
			}
		}

		/// <summary>
		/// See <see cref="PRIROLOR.Platform.Utility.IValueDomain.ValueFormats">IValueDomain.ValueFormats</see> for description.
		/// </summary>
		public virtual IValueFormatCollection ValueFormats
		{
			get
			{
				return m_valueFormats;
			}
		}
		#endregion

		#region public: methods that affect and use the list

		/// <summary>
		/// See <see cref="PRIROLOR.Platform.Utility.IValueDomain.ClearCache">IValueDomain.ClearCache</see> for description.
		/// </summary>
		public virtual void ClearCache()
		{
			m_list = null;
			if (m_dataType == ParameterDataType.Enum)
			{
				// m_type is reset to System.Object before DetermineType, because DetermineType
				// only works on a type that is still Object. Without the reset, a type found
				// earlier would stick after elements changed.
				m_type = ParameterUtil.typeObject;
				DetermineType();
			}
		}

		/// <summary>
		/// See <see cref="PRIROLOR.Platform.Utility.IValueDomain.Find">IValueDomain.Find</see> for description.
		/// </summary>
		public virtual object Find(object value)
		{
			if (m_elements != null)
			{
				// With elements, a value that no element finds gives null. Without elements, the
				// value is returned unchanged, since the data type alone defines the domain.
				for (int e = m_elements.Count, i = 0; i < e; i ++)
				{
					object item = m_elements[i].Find(value);
					if (item != null)
						return item;
				}
				return null;
			}
			return value;
		}
		
		/// <summary>
		/// See <see cref="PRIROLOR.Platform.Utility.IValueDomain.Format(object value)">IValueDomain.Format(object)</see> for description.
		/// </summary>
		/// <exception cref="ArgumentNullException">thrown when the double argument is a non-number (NaN).</exception>
		public virtual string Format(object value)
		{
			object outValue = value;
			if (m_unitConversion != null)
				outValue = m_unitConversion.ConvertTo(ParameterUtil.ValueToDouble(value));
			if (m_namedFormatOutput != null)
				return m_namedFormatOutput.ValueFormat.Format(outValue, m_formatOutput);
			if (m_valueFormatOutput != null)
				return m_valueFormatOutput.Format(outValue, m_formatOutput);
			// "Undefined" is only returned when neither cached formatter exists. A cached
			// formatter is handed null as it is.
			if (outValue == null)
				return "Undefined";
			if (outValue is IFormattable)
			{
				if (m_formatOutput != null && m_formatOutput.Length > 0)
					return ((IFormattable)outValue).ToString(m_formatOutput, Thread.CurrentThread.CurrentCulture);
				// An empty FormatOutput means general format "G" under the current thread culture.
				return ((IFormattable)outValue).ToString("G", Thread.CurrentThread.CurrentCulture);
			}
			return String.Format(Thread.CurrentThread.CurrentCulture, "{0}", outValue);
		}

		/// <summary>
		/// See <see cref="PRIROLOR.Platform.Utility.IValueDomain.Format(string format, object value)">IValueDomain.Format(string, object)</see> for description.
		/// </summary>
		/// <exception cref="ArgumentNullException">thrown when the double argument is a non-number (NaN).</exception>
		public virtual string Format(string format, object value)
		{
			if (format == null)
				throw new System.ArgumentNullException("format", "ValueDomain.Format - the format argument must not be 'null'");
			object outValue = value;
			if (m_unitConversion != null)
				outValue = m_unitConversion.ConvertTo(ParameterUtil.ValueToDouble(value));
			// The explicit format argument bypasses any named format, but it is still handed to a
			// value format that matched FormatOutput.
			if (m_valueFormatOutput != null)
				return m_valueFormatOutput.Format(outValue, format);
			if (outValue == null)
				return "Undefined";
			if (outValue is IFormattable)
				return ((IFormattable)outValue).ToString(format, Thread.CurrentThread.CurrentCulture);
			return String.Format(Thread.CurrentThread.CurrentCulture, "{0}", outValue);
		}

		/// <summary>
		/// See <see cref="PRIROLOR.Platform.Utility.IValueDomain.Text">IValueDomain.Text</see> for description.
		/// </summary>
		public virtual string Text(object value)
		{
			if (m_elements != null)
				for (int e = m_elements.Count, i = 0; i < e; i ++)
				{
					IValueDomainElement valueDomain = m_elements[i];
					// The first element that contains the value supplies its text. Values no
					// element knows are formatted with FormatOutput instead.
					if (valueDomain.Exist(value))
						return valueDomain.Text(value);
				}
			return Format(value);
		}

		/// <summary>
		/// See <see cref="PRIROLOR.Platform.Utility.IValueDomain.Value">IValueDomain.Value</see> for description.
		/// </summary>
		public virtual object Value(string text)
		{
			if (m_elements != null)
				for (int e = m_elements.Count, i = 0; i < e; i ++)
				{
					IValueDomainElement valueDomain = m_elements[i];
					if (valueDomain.Exist(text))
						return valueDomain.Value(text);
				}
			// Null means no element knows the text. A domain without elements never maps text back
			// to a value.
			return null;
		}
		#endregion

		#region public: querying validity of a putative value

		/// <summary>
		/// See <see cref="PRIROLOR.Platform.Utility.IValueDomain.Validate">IValueDomain.Validate</see> for description.
		/// </summary>
		/// <param name="value"></param>
		/// <returns>'true' if the value is valid with respect to the value domain.
		///'false' otherwise.</returns>
		public virtual bool Validate(object value)
		{
			// Check if the putative value is of type m_type, or is assignable to type m_type, in the case that it is an object
			if (m_dataType == ParameterDataType.Object && value != null)
			{
				Type putativeType = value.GetType();
				if (!m_type.IsAssignableFrom(putativeType))
					return false;
			}
			if (m_elements != null && m_elements.Count > 0)
			{
				// With AnyValueIsValid, the elements are not consulted at all. The value only has
				// to lie in the range of the data type.
				if (m_anyValueIsValid)
					return ParameterUtil.IsValueInDataTypeRange(m_dataType, value);
				int count = m_elements.Count;
				for (int i = 0; i < count; i++)
				{
					IValueDomainElement valueDomainElement = m_elements[i];
					if (valueDomainElement.Validate(value))
						return true;
				}
				return false;
			}
			// With no elements, or an empty collection, only the data type range decides.
			return ParameterUtil.IsValueInDataTypeRange(m_dataType, value);
		}

		/// <summary>
		/// See <see cref="PRIROLOR.Platform.Utility.IValueDomain.Validate">IValueDomain.Validate</see> for description.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="message"></param>
		/// <returns>'true' if the value is valid with respect to the value domain.
		///'false' otherwise.</returns>
		public virtual bool Validate(object value, out string message)
		{
			// No message is ever produced. The out parameter is always the empty string.
			message = "";
			return Validate(value);
		}

		/// <summary>
		/// See <see cref="PRIROLOR.Platform.Utility.IValueDomain.Validate">IValueDomain.Validate</see> for description.
		/// </summary>
		/// <param name="value"></param>
		/// <returns>'true' if the value is valid with respect to the value domain.
		///'false' otherwise.</returns>
		public virtual bool Validate(bool value)
		{
			if (m_elements != null && m_elements.Count > 0)
			{
				if (m_anyValueIsValid)
					return ParameterUtil.IsValueInDataTypeRange(m_dataType, value);
				int count = m_elements.Count;
				for (int i = 0; i < count; i++)
				{
					IValueDomainElement valueDomainElement = m_elements[i];
					if (valueDomainElement.Validate(value))
						return true;
				}
				return false;
			}
			return ParameterUtil.IsValueInDataTypeRange(m_dataType, value);
		}
		

		/// <summary>
		/// See <see cref="PRIROLOR.Platform.Utility.IValueDomain.Validate">IValueDomain.Validate</see> for description.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="message"></param>
		/// <returns>'true' if the value is valid with respect to the value domain.
		///'false' otherwise.</returns>
		public virtual bool Validate(bool value, out string message)
		{
			message = "";
			return Validate(value);
		}


		/// <summary>
		/// See <see cref="PRIROLOR.Platform.Utility.IValueDomain.Validate">IValueDomain.Validate</see> for description.
		/// </summary>
		/// <param name="value"></param>
		/// <returns>'true' if the value is valid with respect to the value domain.
		///'false' otherwise.</returns>
		public virtual bool Validate(short value)
		{
			if (m_elements != null && m_elements.Count > 0)
			{
				if (m_anyValueIsValid)
					return ParameterUtil.IsValueInDataTypeRange(m_dataType, value);
				int count = m_elements.Count;
				for (int i = 0; i < count; i++)
				{
					IValueDomainElement valueDomainElement = m_elements[i];
					if (valueDomainElement.Validate(value))
						return true;
				}
				return false;
			}
			return ParameterUtil.IsValueInDataTypeRange(m_dataType, value);
		}
		

		/// <summary>
		/// See <see cref="PRIROLOR.Platform.Utility.IValueDomain.Validate">IValueDomain.Validate</see> for description.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="message"></param>
		/// <returns>'true' if the value is valid with respect to the value domain.
		///'false' otherwise.</returns>
		public virtual bool Validate(short value, out string message)
		{
			message = "";
			return Validate(value);
		}


		/// <summary>
		/// See <see cref="PRIROLOR.Platform.Utility.IValueDomain.Validate">IValueDomain.Validate</see> for description.
		/// </summary>
		/// <param name="value"></param>
		/// <returns>'true' if the value is valid with respect to the value domain.
		///'false' otherwise.</returns>
		public virtual bool Validate(int value)
		{
			if (m_elements != null && m_elements.Count > 0)
			{
				if (m_anyValueIsValid)
					return ParameterUtil.IsValueInDataTypeRange(m_dataType, value);
				int count = m_elements.Count;
				for (int i = 0; i < count; i++)
				{
					IValueDomainElement valueDomainElement = m_elements[i];
					if (valueDomainElement.Validate(value))
						return true;
				}
				return false;
			}
			return ParameterUtil.IsValueInDataTypeRange(m_dataType, value);
		}


		/// <summary>
		/// See <see cref="PRIROLOR.Platform.Utility.IValueDomain.Validate">IValueDomain.Validate</see> for description.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="message"></param>
		/// <returns>'true' if the value is valid with respect to the value domain.
		///'false' otherwise.</returns>
		public virtual bool Validate(int value, out string message)
		{
			message = "";
			return Validate(value);
		}


		/// <summary>
		/// See <see cref="PRIROLOR.Platform.Utility.IValueDomain.Validate">IValueDomain.Validate</see> for description.
		/// </summary>
		/// <param name="value"></param>
		/// <returns>'true' if the value is valid with respect to the value domain.
		///'false' otherwise.</returns>
		public virtual bool Validate(long value)
		{
			if (m_elements != null && m_elements.Count > 0)
			{
				if (m_anyValueIsValid)
					return ParameterUtil.IsValueInDataTypeRange(m_dataType, value);
				int count = m_elements.Count;
				for (int i = 0; i < count; i++)
				{
					IValueDomainElement valueDomainElement = m_elements[i];
					if (valueDomainElement.Validate(value))
						return true;
				}
				return false;
			}
			return ParameterUtil.IsValueInDataTypeRange(m_dataType, value);
		}


		/// <summary>
		/// See <see cref="PRIROLOR.Platform.Utility.IValueDomain.Validate">IValueDomain.Validate</see> for description.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="message"></param>
		/// <returns>'true' if the value is valid with respect to the value domain.
		///'false' otherwise.</returns>
		public virtual bool Validate(long value, out string message)
		{
			message = "";
			return Validate(value);
		}


		/// <summary>
		/// See <see cref="PRIROLOR.Platform.Utility.IValueDomain.Validate">IValueDomain.Validate</see> for description.
		/// </summary>
		/// <param name="value"></param>
		/// <returns>'true' if the value is valid with respect to the value domain.
		///'false' otherwise.</returns>
		public virtual bool Validate(float value)
		{
			if (m_elements != null && m_elements.Count > 0)
			{
				if (m_anyValueIsValid)
					return ParameterUtil.IsValueInDataTypeRange(m_dataType, value);
				int count = m_elements.Count;
				for (int i = 0; i < count; i++)
				{
					IValueDomainElement valueDomainElement = m_elements[i];
					if (valueDomainElement.Validate(value))
						return true;
				}
				return false;
			}
			return ParameterUtil.IsValueInDataTypeRange(m_dataType, value);
		}


		/// <summary>
		/// See <see cref="PRIROLOR.Platform.Utility.IValueDomain.Validate">IValueDomain.Validate</see> for description.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="message"></param>
		/// <returns>'true' if the value is valid with respect to the value domain.
		///'false' otherwise.</returns>
		public virtual bool Validate(float value, out string message)
		{
			message = "";
			return Validate(value);
		}


		/// <summary>
		/// See <see cref="PRIROLOR.Platform.Utility.IValueDomain.Validate">IValueDomain.Validate</see> for description.
		/// </summary>
		/// <param name="value"></param>
		/// <returns>'true' if the value is valid with respect to the value domain.
		///'false' otherwise.</returns>
		public virtual bool Validate(double value)
		{
			if (m_elements != null && m_elements.Count > 0)
			{
				if (m_anyValueIsValid)
					return ParameterUtil.IsValueInDataTypeRange(m_dataType, value);
				int count = m_elements.Count;
				for (int i = 0; i < count; i++)
				{
					IValueDomainElement valueDomainElement = m_elements[i];
					if (valueDomainElement.Validate(value))
						return true;
				}
				return false;
			}
			return ParameterUtil.IsValueInDataTypeRange(m_dataType, value);
		}


		/// <summary>
		/// See <see cref="PRIROLOR.Platform.Utility.IValueDomain.Validate">IValueDomain.Validate</see> for description.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="message"></param>
		/// <returns>'true' if the value is valid with respect to the value domain.
		///'false' otherwise.</returns>
		public virtual bool Validate(double value, out string message)
		{
			message = "";
			return Validate(value);
		}


		/// <summary>
		/// See <see cref="PRIROLOR.Platform.Utility.IValueDomain.Validate">IValueDomain.Validate</see> for description.
		/// </summary>
		/// <param name="value"></param>
		/// <returns>'true' if the value is valid with respect to the value domain.
		///'false' otherwise.</returns>
		public virtual bool Validate(string value)
		{
			if (m_elements != null && m_elements.Count > 0)
			{
				if (m_anyValueIsValid)
					return ParameterUtil.IsValueInDataTypeRange(m_dataType, value);
				int count = m_elements.Count;
				for (int i = 0; i < count; i++)
				{
					IValueDomainElement valueDomainElement = m_elements[i];
					if (valueDomainElement.Validate(value))
						return true;
				}
				return false;
			}
			return ParameterUtil.IsValueInDataTypeRange(m_dataType, value);
		}


		/// <summary>
		/// See <see cref="PRIROLOR.Platform.Utility.IValueDomain.Validate">IValueDomain.Validate</see> for description.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="message"></param>
		/// <returns>'true' if the value is valid with respect to the value domain.
		///'false' otherwise.</returns>
		public virtual bool Validate(string value, out string message)
		{
			message = "";
			return  Validate(value);
		}
		#endregion

		#region protected: event handlers

		protected void ValueDomainElementCollection_AfterAdd(object sender, ValueDomainElementCollectionEventArgs e)
		{
			IValueDomainElement element = e.ValueDomainElement;
			// Links the new element to this domain, then drops cached lists and the Enum type so
			// they are rebuilt from the changed elements.
			element.ValueDomain = this;
			ClearCache();
			// The owner is cast to the concrete Parameter class to raise its change notification.
			// An owner of another IParameter type would make the cast throw.
			if (m_parameter != null)
				((Parameter)m_parameter).OnAfterChange(ParameterChange.ValueDomain);
		}

		protected void ValueDomainElementCollection_AfterRemove(object sender, ValueDomainElementCollectionEventArgs e)
		{
			_ = e.ValueDomainElement;
			// Removal clears the same caches and notifies the owner in the same way as adding.
			ClearCache();
			if (m_parameter != null)
				((Parameter)m_parameter).OnAfterChange(ParameterChange.ValueDomain);
		}

		#endregion

		#region protected: some internal helpers

		/// <summary>
		/// Attempts to determine the common type by examining the type of enum of the SpecifiedStatus elements
		/// For example, if the common enum is 'TestEnum', the type will be determined as 'typeof(TestEnum)'. If the single common enum cannot
		/// be determined, the type remains 'System.Object'
		/// </summary>
		protected void DetermineType()
		{
			// Only Enum domains whose type is still System.Object are narrowed. Any other data
			// type, or a type already set, is left alone.
			if (m_elements == null)
				return;
			if (m_dataType == ParameterDataType.Enum)
			{
				if (m_type == ParameterUtil.typeObject)
				{
					// Every non-null value of every element must be of one and the same enum type.
					// A single non-enum value or a second enum type resets commonType to null and
					// ends the scan, so m_type stays System.Object. For example, values
					// {TestEnum.A, TestEnum.B} give typeof(TestEnum), and {TestEnum.A, 3} keep
					// System.Object.
					Type commonType = null;
					int count = m_elements.Count;
					for (int i = 0; i < count; i++)
					{
						IValueDomainElement el = m_elements[i];
						foreach (IValueDomainListRecord rec in el.List)
						{
							object val = rec.Value;
							// Null values say nothing about the type and are skipped. If every
							// value is null, commonType stays null and m_type is unchanged.
							if (val == null)
								continue;
							Type type = val.GetType();
							if (type.IsEnum)
							{
								if (commonType == null)
									commonType = type;
								else
									if (commonType == type)
										continue;
									else
									{
										commonType = null;
										break;
									}
							}
							else
							{
								commonType = null;
								break;
							}
						}
						// A reset inside the inner loop must also stop the outer loop. Otherwise
						// the next element would start a fresh commonType and could hide the
						// conflict.
						if (commonType == null)
							break;
					}
					if (commonType != null)
						m_type = commonType;
				}
			}
		}

		/// <summary>
		/// Rebuilds the cached conversion from m_unit to m_unitOutput; m_unitConversion stays null
		/// when either unit is null, when both refer to the same object, or when the data type
		/// cannot be assigned to Float, and Format then shows the raw value unchanged.
		/// </summary>
		protected void GetUnitConversion()
		{
			m_unitConversion = null;
			// if units are equal, nothing to do
			if (m_unit == null || m_unitOutput == null || m_unit == m_unitOutput)
				return;
			if (!ParameterUtil.IsDataTypeAssignable(ParameterDataType.Double, m_dataType))
				return;
			// The cache is static and shared by every ValueDomain in the process, so a unit pair
			// is asked for its conversion once and then reused by later domains with the same
			// pair. Lookup compares units with Equals.
			int count = m_unitConversionCache.Count;
			for (int i = 0; i < count; i++)
			{
				ValueDomainUnitConversion conv = (ValueDomainUnitConversion)m_unitConversionCache[i];
				if (object.Equals(conv.UnitFrom, m_unit) && object.Equals(conv.UnitTo, m_unitOutput))
				{
					m_unitConversion = conv.UnitConversion;
					break;
				}
			}
			if (m_unitConversion == null)
			{
				// Only reached on a cache miss. The new pair is appended, so the cache grows by
				// one entry for each distinct pair of units ever used.
				m_unitConversion = m_unit.Conversion(m_unitOutput);
				m_unitConversionCache.Add(new ValueDomainUnitConversion(m_unit, m_unitOutput, m_unitConversion));
			}
		}

		private class ValueDomainUnitConversion
		{
			private IUnit unitFrom;

			public IUnit UnitFrom
			{
				get { return unitFrom; }
			}

			private IUnit unitTo;

			public IUnit UnitTo
			{
				get { return unitTo; }
			}

			private IUnitConversion unitConversion;

			public IUnitConversion UnitConversion
			{
				get { return unitConversion; }
			}

			public ValueDomainUnitConversion(IUnit unitFrom, IUnit unitTo, IUnitConversion unitConversion)
			{
				this.unitFrom = unitFrom;
				this.unitTo = unitTo;
				this.unitConversion = unitConversion;
			}
		}

		/// <summary>
		/// This is also the fallback for MaxListSize when a stream older than version 3 is read.
		/// </summary>
		private static int DefaultMaxListSize = 10000;
		private static ArrayList m_unitConversionCache = new ArrayList();

		#endregion

		#region members

		private ParameterDataType m_dataType;		// type value
		private bool m_anyValueIsValid;				// indicates whether any value in the 'Validate' range is permitted by 'Validate'
		private string m_formatOutput;				// a format descriptor
		private INamedFormat m_namedFormatOutput;	// for previously defined formats (held by this object)
		private IValueFormat m_valueFormatOutput;	// for previously defined formats (holt by one of the value formats)
		private IUnit m_unitOutput;					// display unit; if null, the m_unit will be used
		private string m_formatInput;				// a format descriptor
		private IParameter m_parameter;				// the owner of this value domain
		private Type m_type;						// The .NET type enclosed by the value domain
		private IUnit m_unit;						// data unit; constant
		private IValueDomainElementCollection m_elements;
		private IValueFormatCollection m_valueFormats;
		private ValueDomainListCollection m_list;
		private IUnitConversion m_unitConversion;

		#endregion

		#region internal: helper methods

		/// <summary>
		/// This method is used to identify if the ValueDomain is not properly initialised with respect to its data.
		/// A ValueDomain tries to be permissive about initialization and does not issue any initialization/consistency
		/// error messages.
		/// This method is not intended to be used by anyone, except the Host process when actually checking the properly formatted
		/// ViewTree is about to be sent to the SCADA-GUI. Host always sends only an initialised ViewTree to SCADA-GUI.
		/// Also, this should be the primary tool used in implementing ICommitableIViewTree in the IGenericViewTree and other classes
		/// that use ValueDomain. 
		/// </summary>
		/// <returns>'false' if object is not initialised, 'true' otherwise</returns>
		/// <remarks>This method will rarely be used. No exception handling is done, and no complete isConsistent()
		/// functionality is provided. Typically the ValueDomain will be initialised when deserialised and correctly used by
		/// any client. This method merely checks the critical fields of the ValueDomain.
		/// The return value is 'false' if DataType == None or if the type is 'null'
		///
		/// </remarks>
		protected internal virtual bool IsObjectInitialised()
		{
			// Only DataType and Type are checked. Elements, units and formats may be left unset.
			if (m_dataType == ParameterDataType.None)
				return false;
			if (m_type == null)
				return false;
			return true;
		}
		#endregion
	}

	#endregion
}
