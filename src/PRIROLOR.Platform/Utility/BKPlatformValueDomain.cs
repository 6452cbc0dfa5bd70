/*
 * Represents a value domain element bounded by an optional minimum and maximum, each inclusive or
 * exclusive, along with the record collection that exposes its values as a list. Setting Min or
 * Max checks the type, the data-type range and the ordering, then stores the converted value and
 * drops the cached value array. List, Size and Localize rebuild that array on demand through
 * GenerateList and GetSize. Localize fills an index-to-text cache that List prefers over formatted
 * values. ValueDomainListCollection holds ValueDomainListRecord items, serializes them as a
 * version, a count and numbered records, and is walked by its nested enumerator.
 */
namespace PRIROLOR.Platform.Utility
{
	using System;
	using System.Xml;
	using System.Xml.XPath;
	using System.Reflection;
	using System.Resources;
	using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
	using System.Globalization;
    using System.Runtime.InteropServices;
    using System.Runtime.Serialization;
    using System.Security.Permissions;
	using PRIROLOR.Platform.Tools;

    [ClassInterface(ClassInterfaceType.None)]
    [Guid("997CA7D1-794E-4d33-8048-5F2BE5A5C08C")]
    [ProgId("BKPlatform.ValueDomainInterval")]
	[Serializable()]
	public class ValueDomainInterval : ValueDomainElement,
        IValueDomainInterval
	{
		/// <summary>
		/// Lower bound, stored already converted to the domain's data type; null means the interval
		/// has no lower bound, which makes Size -1 and leaves no list to generate.
		/// </summary>
		private object min;
		private bool minInclusive;
		/// <summary>
		/// Upper bound, converted the same way as min; null means no upper bound.
		/// </summary>
		private object max;
		private bool maxInclusive;

		// Caches - not serializued
		private object[] listValues;
        /// <summary>
        /// Maps a list index to its localized text, filled by Localize and read by List; keyed by
        /// position in listValues, not by value.
        /// </summary>
        private Dictionary<int, string> listTexts;

		public virtual object Min
		{
			get
			{
				return min;
			}
			set
			{
				// Bounds can only be set once the base element has its value domain, because every
				// check below reads valueDomain.DataType.
				if (!IsObjectInitialised())
				{
					throw new InvalidOperationException("The ValueDomainInterval object has not been properly initialised");
				}

				// A null value skips all checks and clears the lower bound.
				if(null != value)
				{
					// Setting Min to a non-null value.
					if (!ParameterUtil.IsValueAssignable(valueDomain.DataType, value))
					{
						// Invalid data type.
						throw new ArgumentOutOfRangeException("Min", 
							String.Format("ValueDomainInterval.Min - value '{0}' is not valid for parameter data type: {1}", value.ToString(), valueDomain.DataType));
					}

					// Assignability is checked first, so the range check only sees values the data
					// type can hold.
					if (!ParameterUtil.IsValueInDataTypeRange(valueDomain.DataType, value))
					{
						throw new ArgumentException("Min value must be in the range of data type: " + valueDomain.DataType.ToString());
					}

					// The incoming value is converted before it is compared with the stored max;
					// for example, with max 10, a Min of 11 compares as greater than zero and is
					// rejected, while 10 is accepted.
					if (null != max && ParameterUtil.Compare(valueDomain.DataType, ParameterUtil.ValueToDataType(valueDomain.DataType, value), max, "ValueDomainInterval.Min") > 0)
					{
						throw new ArgumentException(
							String.Format("Min value: '{0}' must be smaller than or equal to the current Max property: {1}", value, max));
					}
				}
				// The value is stored in converted form so that later casts in GenerateList and
				// GetSize match the data type.
				min = ParameterUtil.ValueToDataType(valueDomain.DataType, value);
				// Drops the generated list so that the next List, Size or Localize call rebuilds
				// it from the new bound.
				listValues = null;
			}
		}
		
        // Default is true
		public virtual bool MinInclusive
		{
			get
			{
				return minInclusive;
			}
			set
			{
				// The cache is cleared only on an actual change, so setting the same flag again
				// keeps the generated list.
				if(minInclusive != value)
				{
					minInclusive = value;
					listValues = null;
				}
			}
		}

		public virtual object Max
		{
			get
			{
				return max;
			}
			set
			{
				if (!IsObjectInitialised())
				{
					throw new InvalidOperationException("The ValueDomainInterval object has not been properly initialised");
				}

				if (null != value)
				{
					// Setting Max to a non-null value.
					if (!ParameterUtil.IsValueAssignable(valueDomain.DataType, value))
					{
						// Invalid data type.
						throw new ArgumentOutOfRangeException("Max", 
							String.Format("ValueDomainInterval.Max - value '{0}' is not valid for parameter data type: {1}", value.ToString(), valueDomain.DataType));
					}

					if (!ParameterUtil.IsValueInDataTypeRange(valueDomain.DataType, value))
					{
						throw new ArgumentException("Max value must be in the range of data type: " + valueDomain.DataType.ToString());
					}

					// The argument order is mirrored from Min: a stored min greater than the new
					// max gives a positive result and throws; min equal to max is allowed.
					if (null != min && ParameterUtil.Compare(valueDomain.DataType, min, ParameterUtil.ValueToDataType(valueDomain.DataType, value), "ValueDomainInterval.Max") > 0)
					{
						throw new ArgumentException(
							String.Format("Max value: '{0}' must be greater than or equal to the current Min property: {1}", value, min));
					}
				}
				// As with Min, a null here clears the upper bound and the list cache is dropped.
				max = ParameterUtil.ValueToDataType(valueDomain.DataType, value);
				listValues = null;
			}
		}
		
		public virtual bool MaxInclusive
		{
			get
			{
				return maxInclusive;
			}
			set
			{
				if (maxInclusive != value)
				{
					maxInclusive = value;
					listValues = null;
				}
			}
		}

		public override IValueDomainListCollection List
		{
			get
			{
                // The continuous flag is set for floating-point data types, which have no finite
                // list of values.
                if (Continuous)
                {
                    throw new NotSupportedException("The complete list of values for a continuous value domain interval cannot be retrieved");
                }

                // GenerateList leaves listValues null when a bound is missing or when the data
                // type yields no list, so the loop below relies on both bounds being set for a
                // listable type.
                if (listValues == null)
                {
					GenerateList();
				}

				// Convert the values into a <see cref="ValueDomainListCollection"/>.
				ValueDomainListCollection collection = new ValueDomainListCollection();
				// A new collection is built on each call, so callers can change the result without
				// touching the cached array.
				for (int x = listValues.Length, i = 0; i < x; i++)
				{
					ValueDomainListRecord rec = new ValueDomainListRecord();
					rec.Value = listValues[i];

					// Text may have been cached with <see cref="Localize"> call.
					string text = null;
                    // Localized text cached at the same index takes precedence; a missing entry
                    // leaves text null and falls through to formatting.
                    if (listTexts != null)
                    {
                        listTexts.TryGetValue(i, out text);
                    }
                    if (text == null)
                    {
						// Without a localized entry, the text comes from the value domain's Format
						// through Text.
						text = Text(listValues[i]);
                    }
                    rec.Text = text;
					collection.Add(rec);
				}
				return collection;
			}
		}

		public override  int Size
		{
			get
			{
				// Set size to -1 (if undefined), or size based on Max and Min.
				GetSize();
				// GetSize is called for its side effect of writing the base size field, which
				// base.Size then reports; its return value is not used here.
				return base.Size;
			}
		}

		#region Externally visible methods
		public override bool Exist(object value)
		{
			// Membership checks depend on valueDomain for the data type, so they need the same
			// initialisation as the bound setters.
			if (!IsObjectInitialised())
			{
				throw new InvalidOperationException("The ValueDomainInterval object has not been properly initialised");
			}

			// Ensure value is of correct type and within the range.
			if(!ParameterUtil.IsValueInDataTypeRange(valueDomain.DataType, value))
			{
				return false;
			}

			// Compare(min, value) is at least zero when value does not exceed min; for example,
			// with min 1, a value of 0 fails, and a value of 1 fails only when minInclusive is
			// false.
			if(null != min)
			{
				int mincomp = ParameterUtil.Compare(valueDomain.DataType, min, value, "ValueDomainInterval.Min");
				// A strictly smaller value always fails; an equal value fails only for an
				// exclusive bound.
				if (mincomp >= 0)
				{
					if ((mincomp > 0) || !minInclusive)
					{
						return false;
					}
				}
			}
			// A null max leaves the interval open upwards, so only the lower test applies.
			if(null != max)
			{
				int maxcomp = ParameterUtil.Compare(valueDomain.DataType, max, value, "ValueDomainInterval.Max");
				// Compare(max, value) is at most zero when value is at least max; with max 5
				// exclusive, a value of 5 gives 0 and is rejected, while 4 gives a positive result
				// and passes.
				if (maxcomp <= 0)
				{
					if ((maxcomp < 0) || !maxInclusive)
					{
						return false;
					}
				}
			}
			return true;		
		}

		public override bool Exist(string text)
		{
            // There is no parseable text values for interval settings.
			return false;
		}

		public override string Text(object value)
		{
            if (value == null)
            {
                throw new ArgumentNullException("value", "Value to be converted into text cannot be 'null'");
            }
			// Formatting is delegated to the owning value domain, so the text follows its
			// formatting of the data type.
			return valueDomain.Format(value);
		}

		public override object Value(string text)
		{
			throw new NotSupportedException("Not implemented yet");
		}

		public override bool Validate(object value)
		{
			return Exist(value);
		}


		public override bool Validate(object value, out string message)
		{
			message = "";
			// No reason text is produced; the message is always empty, and the result equals
			// Exist.
			return Exist(value);
		}
		#endregion

		#region Implementation of ICloneable/ISerializable
		// ICloneable
		public override object Clone()
		{
			// The copy constructor sends the bounds back through the property setters, so the copy
			// runs the same validation.
			return new ValueDomainInterval(this);
		}

		// ISerializable
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// Bounds and flags are written after the base data under fixed names that the
			// SerializationInfo constructor reads back.
			info.AddValue("Min", min);
			info.AddValue("MinInclusive", minInclusive);
			info.AddValue("Max", max);
			info.AddValue("MaxInclusive", maxInclusive);
		}

		// IBKXmlSerializable
		public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
		{
			base.BKXmlSerialize(xmlTextWriter);
			// Note that the call to base class serialises the Version tag
			BKXmlSerializationUtil.WriteElementWithType(xmlTextWriter, "Min", min);
			BKXmlSerializationUtil.WriteElement(xmlTextWriter, "MinInclusive", minInclusive);
			BKXmlSerializationUtil.WriteElementWithType(xmlTextWriter, "Max", max);
			BKXmlSerializationUtil.WriteElement(xmlTextWriter, "MaxInclusive", maxInclusive);
		}
		#endregion

		#region Implementation IValueDomain - ILocalizable
        public override bool Localize(ILocalizationManager lm, Assembly assembly, string contextName, string componentName)
		{
			// A failed base localization is passed on, and the list texts are left alone.
			if (!base.Localize(lm, assembly, contextName, componentName))
			{
				return false;
			}
			// With localization disabled, the call still counts as a success and no list texts are
			// fetched.
			if (!EnableLocalization)
			{
				return true;
			}

			// Well defined interval required for definition of a list
			int size = this.Size;

			// Validate that the list is of size 
			if(size < 0 || size > valueDomain.MaxListSize)
			{
				// The <see cref="ValueDomainInterval> has either not properly defined min/max, or the 
				// generated szie is too big to process into list.
				return true;
			}

			// The size check above has passed, so both bounds are set and the list can be
			// generated for the listable types.
			if (listValues == null)
			{
				GenerateList();
			}

            // The existing dictionary is reused, so texts from earlier calls stay unless the same
            // index is looked up again and found.
            if (listTexts == null)
            {
                listTexts = new Dictionary<int, string>();
            }

            CultureInfo invariant = CultureInfo.InvariantCulture;

            // The data-type tests are taken once before the loop, because they decide which
            // resource key form each value uses.
            ParameterDataType dataType = valueDomain.DataType;
            bool isStringDataType = dataType == ParameterDataType.String;
            bool isBooleanDataType = dataType == ParameterDataType.Boolean;
            bool isIntegralDataType = ParameterUtil.IsIntegralDataType(dataType);

			// Iterate over list values
			for (int i = 0; i < size; i++)
			{
				string text = null;
                string resourceName = null;

				object val = listValues[i];

                if (isStringDataType)
                {
					// Key for string datatype is component name and value
					resourceName = componentName + "." + (string)val;
				}
                else if (isBooleanDataType)
                {
					// Key is component name and value
					resourceName = componentName + "." + ((bool)val).ToString(invariant);
				}
                else if (isIntegralDataType)
				{
					// Key is component name and "Value" and value
					resourceName = componentName + ".Value" + Convert.ToInt64(val).ToString(invariant);  // CLS compliance fix
				}

				// Only typed keys are looked up here; for example, component "Comp" with Int32
				// value 5 looks up "Comp.Value5".
				if(resourceName != null)
				{
                    text = resourceName;
					text = lm.GetString(assembly, contextName, text, null, null);
				}

                // The positional key is the fallback: index 2 of component "Comp" looks up
                // "Comp.Entry2" when no value-based text was found.
                if (text == null)
                {
					// Second key is component name and index of value to get text for (compact names).
					resourceName = componentName + ".Entry" + i.ToString();
					text = lm.GetString(assembly, contextName, resourceName, null, null);
				}

                // Cache the translated text.
                if (text != null)
                {
                    // Only found texts are stored, so List formats the value itself for indexes
                    // that have no entry.
                    listTexts[i] = text;
                }

				// Trace
				if (resourceName != null && parameterLocalizeTrace.TraceVerbose)
				{
					Debug.Trace("Parameter: '{0}'; Resource: '{1}'='{2}'",
						valueDomain.Parameter != null ? valueDomain.Parameter.Name : "<Unknown>",
						resourceName,
						text != null ? text : "<Null>");
				}
			}

			return true;

		}
		#endregion

		#region Implementation of the well known methods object.Equals(Object obj) and object.GetHashCode()
		public override bool Equals(object obj)
		{
			// Equals base class Name and DomainType
		    if (!base.Equals(obj))
			{
				return false;
			}
			// Now we can cast it to this of its derived type
			ValueDomainInterval AnObject = (ValueDomainInterval)obj;

			// We can compare all properties
			if (!Object.Equals(min, AnObject.min))
			{
				return false;
			}
			if (minInclusive != AnObject.minInclusive)
			{
				return false;
			}
			if (!Object.Equals(max, AnObject.max))
			{
				return false;
			}
			if (maxInclusive != AnObject.maxInclusive)
			{
				return false;
			}
			return true;
		}

		public override int GetHashCode()
		{
			// Only the base state is hashed, so intervals that differ only in bounds or flags get
			// the same hash code.
			return base.GetHashCode();
		}
        #endregion

        #region Constructors for ValueDomainInterval
        /// <summary>Initializes a new instance of the <see cref="PRIROLOR.Platform.Utility.ValueDomainInterval"/> class.
        ///    </summary>
        public ValueDomainInterval() :
			base()
		{
			min = null;
			minInclusive = true;
			max = null;
			maxInclusive = true;
			listValues = null;
            // Floating-point types are continuous, so List is not supported for them. Without a
            // value domain yet, the element stays non-continuous.
            this.continuous = valueDomain != null && ParameterUtil.IsFloatingPointDataType(valueDomain.DataType);
        }

		public ValueDomainInterval(IValueDomain valueDomain, string name, object min, bool minInclusive, object max, bool maxInclusive) :
			base(valueDomain, name, false)
		{
			// Use properties (which performs type checking etc.).
			Min = min;
			MinInclusive = minInclusive;
			// Max is assigned after Min, so its setter checks the new Max against the Min just
			// stored; when min is above max, this line throws ArgumentException.
			Max = max;
			MaxInclusive = maxInclusive;
            // The continuous flag is set last, from the domain passed in, and it decides whether
            // List may be used.
            this.continuous = ParameterUtil.IsFloatingPointDataType(valueDomain.DataType);
        }

		/// <summary>Create a new copy of the item (deep copy not shallow).
		/// </summary>
		public ValueDomainInterval(ValueDomainInterval element) :
			base(element)
		{
			// Use properties (which performs type checking etc.).
			Min = element.Min;
			MinInclusive = element.MinInclusive;
			Max = element.Max;
			MaxInclusive = element.MaxInclusive;
            continuous = ParameterUtil.IsFloatingPointDataType(valueDomain.DataType);
        }

        /// <summary>
        /// .NET Deserialization support
        /// </summary>
		public ValueDomainInterval(SerializationInfo info, StreamingContext context) :
			base(info, context)
		{
			// Deserialized fields are assigned directly, so the setter checks for type, range and
			// ordering are not run here.
			min =				info.GetValue("Min", ParameterUtil.typeObject);
			minInclusive =		info.GetBoolean("MinInclusive");
			max =				info.GetValue("Max", ParameterUtil.typeObject);
			maxInclusive =		info.GetBoolean("MaxInclusive");
			// Don't persist derived lists
			listValues = null;
            continuous = ParameterUtil.IsFloatingPointDataType(valueDomain.DataType);
        }
        
        
        /// <summary>
        /// IBKXmlSerializable deserialization support
        /// </summary>
		public ValueDomainInterval(BKXmlTextReader xmlReader) :
			base(xmlReader)
		{
			// The elements are read in the same order BKXmlSerialize writes them: Min,
			// MinInclusive, Max, MaxInclusive.
			min =				BKXmlSerializationUtil.ReadElementWithType(xmlReader, "Min");
			minInclusive =		BKXmlSerializationUtil.ReadElementBoolean(xmlReader, "MinInclusive");
			max =				BKXmlSerializationUtil.ReadElementWithType(xmlReader, "Max");
			maxInclusive =		BKXmlSerializationUtil.ReadElementBoolean(xmlReader, "MaxInclusive");

			// Don't persist derived lists
			listValues = null;
        }
        
        #endregion

        #region Internals
        protected virtual void GenerateList()
		{
			// only call if we have minimum and max defined.
			if (null == min || null == max)
			{
				// A missing bound leaves no list; callers see listValues still null.
				this.listValues = null;
				// Cannot generate list unless min and max are declared.
				return;
			}

			// An array that already exists is kept until a setter clears it.
			if (listValues != null)
			{
				return; // No work
			}

			//  Generate
			switch (valueDomain.DataType)
			{
				case ParameterDataType.Char:
				{
					char min = (char)this.min;
					char max = (char)this.max;
					// An exclusive lower bound skips the first value by shifting the start by one.
					int exccount = minInclusive ? 0 : 1;
					// The count is span plus one minus each exclusive end; for example, min 3
					// exclusive and max 7 inclusive give 7 - 3 + 1 - 1 - 0 = 4 values: 4, 5, 6, 7.
					size = max - min + 1 - exccount - (maxInclusive ? 0 : 1);
					listValues = new object[size];
					for (int i = 0; i < size; i++)
					{
						listValues[i] = min + exccount + i;
					}
					return;
				}

				case ParameterDataType.Byte:
				{
					byte min = (byte)this.min;
					byte max = (byte)this.max;
					int exccount = minInclusive ? 0 : 1;
					size = max - min + 1 - exccount - (maxInclusive ? 0 : 1);
					listValues = new object[size];
					for (int i = 0; i < size; i++)
					{
						listValues[i] = min + exccount + i;
					}
					return;
				}

				case ParameterDataType.Int16:
				{
					short min = (short)this.min;
					short max = (short)this.max;
					int exccount = minInclusive ? 0 : 1;
					size = max - min + 1 - exccount - (maxInclusive ? 0 : 1);
					listValues = new object[size];
					for (int i = 0; i < size; i++)
					{
						listValues[i] = min + exccount + i;
					}
					return;
				}

				case ParameterDataType.Int32:
				{
					int min = (int)this.min;
					int max = (int)this.max;
					int exccount = minInclusive ? 0 : 1;
					size = max - min + 1 - exccount - (maxInclusive ? 0 : 1);
					listValues = new object[size];
					for (int i = 0; i < size; i++)
					{
						listValues[i] = (int)(min + exccount + i);
					}
					return;
				}

				case ParameterDataType.Int64:
				{
					Int64 min = (Int64)this.min;
					Int64 max = (Int64)this.max;
					int exccount = minInclusive ? 0 : 1;
					// The 64-bit span is cast to int before the adjustments, so the count is an
					// int like the other cases.
					size = (int)(max - min) + 1 - exccount - (maxInclusive ? 0 : 1);
					listValues = new object[size];
					for (int i = 0; i < size; i++)
					{
						listValues[i] = (Int64)(min + exccount + i);
					}
					return;
				}

				case ParameterDataType.Decimal:
				{
					decimal min = (decimal)this.min;
					decimal max = (decimal)this.max;
					int exccount = minInclusive ? 0 : 1;
					// The decimal span is truncated to an int, and the values step by one from
					// min.
					size = (int)(max - min) + 1 - exccount - (maxInclusive ? 0 : 1);
					listValues = new object[size];
					for (int i = 0; i < size; i++)
					{
						listValues[i] = (decimal)(min + exccount + i);
					}
					return;
				}

				case ParameterDataType.Single:
				{
					float min = (float)this.min;
					float max = (float)this.max;
					int exccount = minInclusive ? 0 : 1;
					// The values step by one from min like the integral cases; the same counting
					// rule applies.
					size = (int)(max - min) + 1 - exccount - (maxInclusive ? 0 : 1);
					listValues = new object[size];
					for (int i = 0; i < size; i++)
					{
						listValues[i] = (float)(min + exccount + i);
					}
					return;
				}

				case ParameterDataType.Double:
				{
					double min = (double)this.min;
					double max = (double)this.max;
					int exccount = minInclusive ? 0 : 1;
					size = (int)(max - min) + 1 - exccount - (maxInclusive ? 0 : 1);
					listValues = new object[size];
					for (int i = 0; i < size; i++)
					{
						listValues[i] = (double)(min + exccount + i);
					}
					return;
				}

                // These types produce no list, so listValues stays null.
                case ParameterDataType.String:
                case ParameterDataType.Object:
                case ParameterDataType.Boolean:
				default:
					return;
			}
		}

		protected virtual int GetSize()
		{
			// Handle case of undefined Min/Max
			if (null == min || null == max)
			{
				// The base size field is also set to -1, so Size reports an undefined interval.
				size = -1;
				return -1;
			}

			// A generated list already holds the exact count, so the switch is skipped.
			if (this.listValues != null)
			{
				// Shortcut
				return this.listValues.Length;
			}

			switch (valueDomain.DataType)
			{
				case ParameterDataType.Char:
				{   
					char min = (char)this.min;
					char max = (char)this.max;
					// The same counting rule as GenerateList: min 'a' and max 'e', both inclusive,
					// give 5.
					size = max - min + 1 - ((minInclusive) ? 0 : 1) - ((maxInclusive) ? 0 : 1);
					break;
				}

				case ParameterDataType.Byte:
				{
					byte min = (byte)this.min;
					byte max = (byte)this.max;
					size = max - min + 1 - ((minInclusive) ? 0 : 1) - ((maxInclusive) ? 0 : 1);
					break;
				}

				case ParameterDataType.Int16:
				{
					short min = (short)this.min;
					short max = (short)this.max;
					size = max - min + 1 - ((minInclusive) ? 0 : 1) - ((maxInclusive) ? 0 : 1);
					break;
				}

				case ParameterDataType.Int32:
				{
					int min = (int)this.min;
					int max = (int)this.max;
					size = max - min + 1 - ((minInclusive) ? 0 : 1) - ((maxInclusive) ? 0 : 1);
					break;
				}

				case ParameterDataType.Int64:
				{
					Int64 min = (Int64)this.min;
					Int64 max = (Int64)this.max;
					// The 64-bit difference is cast to int first; the adjustments are then made in
					// int arithmetic.
					size = (int)(max - min) + 1 - ((minInclusive) ? 0 : 1) - ((maxInclusive) ? 0 : 1);
					break;
				}

				case ParameterDataType.Decimal:
				{
					decimal min = (decimal)this.min;
					decimal max = (decimal)this.max;
					size = (int)(max - min) + 1 - ((minInclusive) ? 0 : 1) - ((maxInclusive) ? 0 : 1);
					break;
				}

				default:
				{
					// Types not listed here, including Single and Double, report -1, so Localize
					// skips them.
					size = -1;
					break;
				}
			}

			return size;
		}
		#endregion
	}

    [ClassInterface(ClassInterfaceType.None)]
    [Guid("95FB23AD-EEDF-47d2-A25B-5304DBDFBE7E")]
    [ProgId("BKPlatform.ValueDomainListCollection")]
    [Serializable()]
    public class ValueDomainListCollection :
        System.Collections.CollectionBase,
        IValueDomainListCollection
    {
        /// <summary>
        /// The version is written first by both serializers and must match exactly when read back,
        /// or the constructors throw.
        /// </summary>
        protected const string version = "1";

        // ICloneable
        public virtual object Clone()
        {
            // The copy holds the same record instances in the same order.
            return new ValueDomainListCollection(this);
        }

        // ISerializable
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Write out the version string
            info.AddValue("Version", version);
            // Write out the record count
            int c = base.InnerList.Count;
            // The count is written before the records so that the reader knows how many numbered
            // entries to fetch.
            info.AddValue("Count", c);

            // Write out the individual list records
            for (int i = 0; i < c; i++)
            {
                // Records are keyed "Record0", "Record1" and so on, matching the loop in the
                // SerializationInfo constructor.
                info.AddValue("Record" + i.ToString(), base.InnerList[i]);
            }
        }

        // IBKXmlSerializable
        public virtual void BKXmlSerialize(XmlTextWriter xmlTextWriter)
        {
            // Write out the version string
            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Version", version);
            // Write out the record count
            int c = base.InnerList.Count;
            BKXmlSerializationUtil.WriteElement(xmlTextWriter, "Count", c);

            // Write out the individual list records
            for (int i = 0; i < c; i++)
            {
                // Each record is written with a known type, so the XML reader can rebuild it as a
                // ValueDomainListRecord without reading its type.
                BKXmlSerializationUtil.WriteElementWithKnownType(xmlTextWriter, "Record" + i.ToString(), 
                    typeof(ValueDomainListRecord), base.InnerList[i]);
            }
        }

        // Equals
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            // An exact type match is required, so a subclass instance never equals a base
            // collection.
            if (obj.GetType() != base.GetType())
            {
                return false;
            }

            // Now we can cast it to this of its derived type
            ValueDomainListCollection AnObject = (ValueDomainListCollection)obj;

            int c = base.InnerList.Count;
            // Unequal counts end the check early; after that, records are compared in order, so
            // the same records in a different order are not equal.
            if (c != ((ValueDomainListCollection)obj).InnerList.Count)
            {
                return false;
            }

            // Invoke the Equals() of each record
            for (int i = 0; i < c; i++)
            {
                // Object.Equals treats two null entries as equal and otherwise calls the record's
                // own Equals.
                if (!Object.Equals(base.InnerList[i], AnObject.InnerList[i]))
                {
                    return false;
                }
            }
            return true;
        }


        // GetHashCode
        public override int GetHashCode()
        {
            // The hash comes from the base object, not from the records.
            return base.GetHashCode();
        }

        // Helper methods - additional functionality
        public virtual bool Exist(ValueDomainListRecord rec)
        {
            int c = base.InnerList.Count;
            for (int i = 0; i < c; i++)
            {
                // rec must not be null, since its Equals is called directly; matching uses the
                // record's Equals, not reference identity.
                if (rec.Equals(base.InnerList[i]))
                {
                    return true;
                }
            }
            return false;
        }

        public virtual int Add(ValueDomainListRecord rec)
        {
            // Writing to InnerList bypasses the CollectionBase insert hooks, and the method
            // returns the new index.
            return base.InnerList.Add(rec);
        }

        public virtual void Remove(ValueDomainListRecord rec)
        {
            base.InnerList.Remove(rec);
        }

        IValueDomainListEnumerator IValueDomainListCollection.GetEnumerator()
        {
            // The explicit interface method returns the typed enumerator over this collection.
            return new ValueDomainListEnumerator(this);
        }

        public virtual ValueDomainListRecord this[int index]
        {
            set
            {
                // The setter stores any value without a type check, while the getter casts to
                // ValueDomainListRecord.
                base.InnerList[index] = value;
            }
            get
            {
                return (ValueDomainListRecord)base.InnerList[index];
            }
        }

        #region Constructors for BKValueDomainListCollection
        // Constructors for BKValueDomainListCollection

        /// <summary>
        /// C# constructor support
        /// </summary>
        public ValueDomainListCollection()
            : base()
        {
        }

        public ValueDomainListCollection(ValueDomainListRecord[] records)
        {
            // The records array must not be null; the records are added in array order.
            int c = records.Length;
            for (int i = 0; i < c; i++)
            {
                Add(records[i]);
            }
        }

        public ValueDomainListCollection(ArrayList records)
        {
            // Each element is cast to ValueDomainListRecord by the foreach, so an element of any
            // other type throws InvalidCastException.
            foreach (ValueDomainListRecord rec in records)
            {
                Add(rec);
            }
        }

        /// <summary>
        /// Create a new copy of the item (deep copy not shallow).
        /// </summary>
        /// <param name="col">The <see cref="PRIROLOR.Platform.Utility.ValueDomainListCollection" /> to 
        /// copy.</param>
        public ValueDomainListCollection(ValueDomainListCollection col)
        {
            // The records are enumerated through the CollectionBase enumerator and added in order.
            foreach (ValueDomainListRecord rec in col)
            {
                Add(rec);
            }
        }

        /// <summary>
        /// .NET Deserialization support
        /// </summary>
        public ValueDomainListCollection(SerializationInfo info, StreamingContext context)
        {
            // The version must equal the constant exactly; on a mismatch, no records are read.
            string version = info.GetString("Version");
            if (version == ValueDomainListCollection.version)
            {
                // Read out the record count
                int c = info.GetInt32("Count");

                // Read out the records
                for (int i = 0; i < c; i++)
                {
                    // Records are read from "Record0" up to Count - 1, which is the order
                    // GetObjectData wrote them.
                    Add((ValueDomainListRecord)info.GetValue("Record" + i.ToString(), typeof(ValueDomainListRecord)));
                }
            }
            else
            {
                // The message reads the stored version again, so it shows the value that was
                // found.
                throw new PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization.SerializationException(
                    String.Format("Cannot .NET de-serialize 'ValueDomainListCollection' object - expected version: {0}, serialized data has version: {1}",
                    ValueDomainListCollection.version, info.GetString("Version"))
                );
            }
        }

        /// <summary>
        /// IBKXmlSerializable deserialization support
        /// </summary>
        public ValueDomainListCollection(BKXmlTextReader xmlReader)
        {
            // The XML reader is read in the written order: Version, Count, then the numbered
            // records.
            string version = BKXmlSerializationUtil.ReadElementString(xmlReader, "Version");
            if (version == ValueDomainListCollection.version)
            {
                // Read out the record count
                int c = BKXmlSerializationUtil.ReadElementInt32(xmlReader, "Count");

                // Read out the records
                for (int i = 0; i < c; i++)
                {
                    // Each record element is read with its known type and added in order, keeping
                    // the written order.
                    Add((ValueDomainListRecord)BKXmlSerializationUtil.ReadElementWithKnownType(xmlReader,
                        "Record" + i.ToString(), typeof(ValueDomainListRecord)));
                }
            }
            else
            {
                throw new PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization.SerializationException(
                    String.Format("Cannot IBKXmlSerializable de-serialize 'ValueDomainListCollection' object - expected version: {0}, serialized data has version: {1}",
                    ValueDomainListCollection.version, version)
                );
            }
        }
        #endregion

        /// <summary>
        /// Used to retrieve RecordSet members from this 'collection'.
        /// </summary>
        [ClassInterface(ClassInterfaceType.None)]
        [Guid("D36B291C-9D04-4ee9-9E2A-67FDC8EF29CE")]
        public class ValueDomainListEnumerator : IValueDomainListEnumerator
        {
            // Members
            private ValueDomainListCollection m_Collection;
            /// <summary>
            /// Starts before the first element, so MoveNext must be called before Current.
            /// </summary>
            private int m_Position = -1;

            // Object.IEnumerator Members
            public object Current
            {
                get
                {
                    // The collection's live InnerList is read, not a snapshot, so changes made
                    // during enumeration show up here.
                    return m_Collection.InnerList[m_Position];
                }
            }

            public bool MoveNext()
            {
                // Position advances only while a next element exists; with three records, it moves
                // to 0, 1 and 2, then returns false.
                if (m_Position < m_Collection.InnerList.Count - 1)
                {
                    m_Position++;
                    return true;
                }
                else
                {
                    return false;
                }
            }

            public void Reset()
            {
                // Reset returns to the state before the first element, as in a new enumerator.
                m_Position = -1;
            }

            // CLS compliant
            ValueDomainListRecord IValueDomainListEnumerator.Current
            {
                get
                {
                    return (ValueDomainListRecord)m_Collection.InnerList[m_Position];
                }
            }

            // Constructor
            internal ValueDomainListEnumerator(ValueDomainListCollection Collection)
            {
                // The enumerator keeps a reference to the collection rather than a copy of its
                // records.
                m_Collection = Collection;
            }
        }
	}
}
