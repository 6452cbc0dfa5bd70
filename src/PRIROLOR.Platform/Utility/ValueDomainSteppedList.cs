/*
 * Represents a numeric value domain whose members are never stored but computed on demand from
 * Min, Step and an index under a linear, logarithmic (powers of ten) or exponential (powers of
 * Step) rule, with Max fixing how many members exist. Every setter checks the change against the
 * other two settings through CheckMinMaxStep and then calls SetupList, which recomputes the size
 * field through GetSize and drops any localized texts. GenerateValue and GetIndex dispatch on the
 * value domain's data type to typed overloads. Find estimates an index with GetIndex and scans
 * five positions either side of it. Localize fills listTexts by index, and List, ListText and
 * Equals read it back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Diagnostics;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;


namespace PRIROLOR.Platform.Utility
{
  /// <summary>
  /// The class represents a list of ordered numeric values.  The values are generated
  /// using the following rules:
  ///   - Linear List:
  ///     ListValue(i}) = Min + i * Step,  i=0,...,Size
  ///   - Logarithmic list:
  ///     ListValue(i}) = Min * 10^(i * Step),  i=0,...,Size
  ///   - Exponential list:
  ///     ListValue(i}) = Min * Step^i,  i=0,...,Size
  /// </summary>

  [ProgId("BKPlatform.ValueDomainSteppedList")]
  [ClassInterface(ClassInterfaceType.None)]
  [Guid("40AD52E8-1113-4010-BC9A-A1C80AB48A9F")]
  [Serializable]
  public class ValueDomainSteppedList : ValueDomainElement, IValueDomainSteppedList
  {
    ///////////////////////////////////////////////////////////////////////////
    #region Public static members

    ///  Checks if the specified data type is valid for a  ValueDomainSteppedList object
    public static bool IsDataTypeValid(ParameterDataType dataType)
    {
      // Accepts exactly the eight numeric types that GenerateValue, GetIndex and GetSize have
      // branches for; every other data type, Enum and Boolean included, returns false and is
      // refused by the main constructor.
      switch (dataType)
      {
        case ParameterDataType.Char:
        case ParameterDataType.Byte:
        case ParameterDataType.Int16:
        case ParameterDataType.Int32:
        case ParameterDataType.Int64:
        case ParameterDataType.Decimal:
        case ParameterDataType.Single:
        case ParameterDataType.Double:
          return true;
        default:
          return false;
      }
    }

    #endregion Public static members

    ///////////////////////////////////////////////////////////////////////////

    #region Public methods
    /// <summary>
    /// This constructor does not bind this object to a specific value domain.
    /// Thus, in order for this object to be fully usable, it must be set, by the
    /// client, into the value domain with the IValueDomain::Element property.
    /// </summary>
    public ValueDomainSteppedList() : base()
    {
      // Leaves min, max and step null and size 0, so GetSize and SetupList return early and
      // nothing can be generated until the bounds and step are set.
      listType     = ParameterSteppedList.None;
      min = null;
      max = null;
      size            = 0;
      step = null;
      listType     = ParameterSteppedList.None;
      continuous   = false;

    }

    /// <summary>
    /// Creates a new instance of this object
    /// </summary>
    /// <param name="valueDomain">IValueDomain : the ValueDomain instance to which
    /// this object and the sub-type instance belong</param>
    /// <param name="name">The name of this ValueDomainElement instance</param>
    /// <param name="listType">ParameterSteppedList : the type of the new sepped list instance
    ///              (Linear, Logarithmic, or Exponential)</param>
    /// <param name="min">The min value of the new sepped list instance</param>
    /// <param name="max">The max value of the new sepped list instance</param>
    /// <param name="step">object : the step of the new sepped list instance</param>
    public ValueDomainSteppedList(IValueDomain valueDomain,
                                  string name,
                                  ParameterSteppedList listType,
                                  object min,
                                  object max,
                                  object step)
      : base(valueDomain, name, false)
    {
      // None is refused because every typed GenerateValue overload falls through to 0 for it,
      // GetIndex returns -1 and GetSize leaves size at -1.
      if (listType == ParameterSteppedList.None)
      {
        throw new ArgumentOutOfRangeException("listType",
          "The type of a stepped list must be 'Linear', 'Logarithmic', or 'Exponential'");
      }
      // valueDomain must not be null here since its DataType is read; a non-numeric type is
      // stopped now rather than at the NotSupportedException branches of GenerateValue and
      // GetIndex later.
      if (!ValueDomainSteppedList.IsDataTypeValid(valueDomain.DataType))
      {
        throw new ArgumentOutOfRangeException("DataType",
          "The data type for a stepped list must be a number");
      }

      continuous   = false;
      this.listType = listType;
      // The list type must be set before the step, since the step validation depends on it.
      this.min = min;
      this.max = max;
      // min and max go straight into the fields without the Min and Max setter checks, so this
      // single Step assignment validates the whole triple through CheckMinMaxStep and then calls
      // SetupList, which computes size.
      Step  = step;

    }

    /// <summary>
    /// Creates a new instance of this class that is a copy of an already existing
    /// instance
    /// </summary>
    /// <param name="element">ValueDomainSteppedList: the instance to the copied</param>
    public ValueDomainSteppedList(ValueDomainSteppedList element)
      : base(element)
    {
      listType   = element.ListType;
      min         = element.Min;
      max         = element.Max;
      // Min and Max are copied into the fields unchecked; Step goes through its setter, which
      // validates against the copied bounds and recomputes size. listTexts is not carried over, so
      // the copy formats its texts from values until Localize runs on it.
      Step        = element.Step;

    }

    /// <summary>
    /// Creates a new instance of this class from serialized data
    /// </summary>
    /// <param name="info">SerializationInfo</param>
    /// <param name="context">StreamingContext</param>
    public ValueDomainSteppedList(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      // Fields are restored directly with no validation and no SetupList call, so this constructor
      // does not recompute the size field; the keys and the int form of ListType must match
      // GetObjectData.
      listType = (ParameterSteppedList)info.GetInt32("ListType");
      min      = info.GetValue("Min", ParameterUtil.typeObject);
      max      = info.GetValue("Max", ParameterUtil.typeObject);
      step     = info.GetValue("Step", ParameterUtil.typeObject);
    }

    /// <summary>
    /// Creates a new instance of this class from an Xml stream
    /// </summary>
    /// <param name="xmlReader">BKXmlTextReader. The Xml reader</param>
    public ValueDomainSteppedList(BKXmlTextReader xmlReader)
      : base(xmlReader)
    {
      // Reads ListType, Min, Max and Step in the order BKXmlSerialize writes them; like the
      // serialization constructor it skips validation and SetupList, and listTexts stays null.
      listType = (ParameterSteppedList)BKXmlSerializationUtil.ReadElementInt32(xmlReader, "ListType");
      min      = BKXmlSerializationUtil.ReadElementWithType(xmlReader, "Min");
      max      = BKXmlSerializationUtil.ReadElementWithType(xmlReader, "Max");
      step     = BKXmlSerializationUtil.ReadElementWithType(xmlReader, "Step");
    }


    #endregion Public methods

    ///////////////////////////////////////////////////////////////////////////

    #region Properties

    public override bool Continuous
    {
      get
      {
        // A stepped list is a discrete set, so this is false whatever was assigned.
        return false;
      }

      set
      {
        // Assigning false is accepted and ignored; only true throws.
        if (value)
        {
          throw new ArgumentOutOfRangeException(
            "Continuous",
            "ValueDomainSteppedList.Continuous - a stepped list cannot be continuous");
        }
      }
    }

    public override IValueDomainListCollection List
    {
      get
      {
        // Checked up front because GenerateValue would otherwise throw the same way on the first
        // element.
        if (!IsObjectInitialised())
        {
          throw new InvalidOperationException(
            "ValueDomainSteppedList.List - The ValueDomainSteppedList object has not been properly initialised");
        }

        // A new collection is built on every read, one record per index below the size field, so a
        // changed bound shows up on the next read with nothing to invalidate.
        ValueDomainListCollection list = new ValueDomainListCollection();

        for (int i = 0; i < size; ++i)
        {
          ValueDomainListRecord rec = new ValueDomainListRecord();
          rec.Value = GenerateValue(i);
          string text;
          // Localized texts found by Localize win, keyed by index; an index with no entry falls
          // back to the value domain's formatting of the generated value.
          if ((listTexts != null) && (listTexts.TryGetValue(i, out text)))
          {
						// valid value retrieved
						rec.Text = text;
          }
          else
          {
            rec.Text = Text(rec.Value);
          }
          list.Add(rec);
        }

        return list;
      }
    }

    public override int Size
    {
      get
      {
        // GetSize runs for its effect on the size field before the base property is read; its
        // return value is discarded.
        GetSize();
        return base.Size;
      }
    }

    #endregion Properties

    ///////////////////////////////////////////////////////////////////////////
    #region Methods

    public override bool Exist(object value)
    {
      // With ParameterAdjust.None, Find returns only a value equal to the input, so membership
      // means an exact match within five indexes of the estimated position.
      object formatted = Find(value, ParameterAdjust.None);

      return (formatted != null);
    }

    public override bool Exist(string text)
    {
      // There's no way to reverse-convert a text into a value: so this operation
      //  is not supported yet.
      return false;
    }

    /// <summary>
    /// Returns the value in the domain nearest to the specified one
    /// </summary>
    /// <param name="value">The actual value to operate on </param>
    /// <param name="adjust">Specifies whether or not, in case value is not in the
    ///  domain, an out-of-domain value should not be returned:
    /// ParameterConvention.None    - no adjustement
    /// ParameterConvention.Round   - round to nearest value</param>
    /// <returns>An element's value in a value domain defined set</returns>
    public override object Find(object value, ParameterAdjust adjust)
    {
      if (!IsObjectInitialised())
      {
        throw new InvalidOperationException(
          "The ValueDomainSteppedList object has not been properly initialised");
      }

      ParameterDataType dataType = valueDomain.DataType;

      // A value outside the data type's range cannot be a member, so null is returned before any
      // index arithmetic is done.
      if (!ParameterUtil.IsValueInDataTypeRange(dataType, value))
      {
        return null;
      }
      // IsDataTypeValid limits the main constructor to numeric types; any other data type goes to
      // the one-argument Find.
      if (!ParameterUtil.IsFloatingPointDataType(dataType) &&
          !ParameterUtil.IsIntegralDataType(dataType))
      {
        return Find(value);
      }

      // Start the search from the estimated index of the value
      int vidx = GetIndex(value);
      object formatted;
      // GetIndex clamps every estimate except -1 into 0..size-1, so a non-negative index can be
      // generated directly and an exact hit returns at once. Equals on boxed numbers compares type
      // as well as value, so an Int64 20 never matches a generated Int32 20.
      if (vidx >= 0)
      {
        formatted = GenerateValue(vidx);
        if (formatted.Equals(value))
        {
          return formatted;
        }
      }
      else
      {
        // Only -1 arrives here and is clamped to 0; when size is 0 it becomes -1, endLoop is -1 as
        // well, the loop runs zero times and Find returns null.
        vidx = Math.Min(Math.Max(vidx, 0), size - 1);
      }

      // Limit the search to the neighbourhood of the estimated index
      int startLoop = Math.Max( vidx - 5, 0);
      // The scan covers at most eleven positions, vidx - 5 to vidx + 5, clipped to the list, so an
      // input whose estimate is off by more than five indexes is not found. Example: vidx 2 in a
      // 20-item list scans 0 through 7.
      int endLoop = Math.Min( vidx + 5, size - 1);
      object closest      = null;
      double minDiff      = double.MaxValue;
      double diff;
      // increasing becomes true once a candidate on the side that Up or Down prefers has been
      // kept; from then on candidates on the other side are ignored.
      bool   increasing   = false;  // not resolved yet
      int    compareResult = 0;
      // Example, linear min 0, step 10, input 23: Nearest keeps 20 (distance 3). Up keeps 0, 10
      // and 20 in turn, each at or below 23 and closer, and skips 30 since increasing is set. Down
      // keeps 0, 10 and 20 as fallbacks, then takes 30 (distance 7) because increasing is still
      // false, and 40 (distance 17) is not closer.
      for (int i = startLoop; i <= endLoop; ++i)
      {
        formatted = GenerateValue(i);

        if (formatted.Equals(value))
        {
          return formatted;
        }

        switch (adjust)
        {
          // None never records a candidate, so closest stays null and only the exact-match returns
          // above give a result.
          case ParameterAdjust.None:
            {
              break;
            }
          case ParameterAdjust.Up:
            {
              // A break inside this switch leaves only the switch, so the for loop always moves on
              // to the next index.
              compareResult = ParameterUtil.Compare(dataType,
                                                    formatted,
                                                    value,
                                                    "Find");
              // Up keeps the nearest list value at or below the input; a value above is kept
              // only while none at or below has been seen.
              if (compareResult <= 0)
              {
                // The list value is at or below the value: keep the closest one.
                diff = Math.Abs(ParameterUtil.Distance(dataType, formatted, value));
                // !increasing lets the first value on this side replace a closer value from the
                // other side kept earlier.
                if (diff < minDiff || !increasing)
                {
                  closest = formatted;
                  minDiff = diff;
                  increasing = true;
                }
              }
              else
              {
                // once a matching range has been found, values outside of it are skipped.
                if (increasing)
                  break;

                diff = Math.Abs(ParameterUtil.Distance(dataType, formatted, value));
                if (diff < minDiff)
                {
                  closest = formatted;
                  minDiff = diff;
                }
              }
              break;
            }
          case ParameterAdjust.Down:
            {
              compareResult = ParameterUtil.Compare(dataType,
                                                    formatted,
                                                    value,
                                                    "Find");
              // Down keeps the nearest list value at or above the input; a value below is
              // kept only while none at or above has been seen.
              if (compareResult >= 0)
              {
                // The list value is at or above the value: keep the closest one.
                diff = Math.Abs(ParameterUtil.Distance(dataType, formatted, value));
                // Mirrors the Up branch with the comparison reversed: values at or above the input
                // are preferred.
                if (diff < minDiff || !increasing)
                {
                  closest = formatted;
                  minDiff = diff;
                  increasing = true;
                }
              }
              else
              {
                // once a matching range has been found, values outside of it are skipped.
                if (increasing)
                  break;

                diff = Math.Abs(ParameterUtil.Distance(dataType, formatted, value));
                if (diff < minDiff)
                {
                  closest = formatted;
                  minDiff = diff;
                }
              }
              break;
            }
          case ParameterAdjust.Nearest:
            {
              // Only a strictly smaller distance replaces closest, so on a tie the lower index,
              // met first, is kept.
              diff = Math.Abs(ParameterUtil.Distance(dataType, formatted, value));
              if (diff < minDiff)
              {
                closest = formatted;
                minDiff = diff;
              }
              break;
            }
          default:
            {
              // Debug.Assert only fires in debug builds; otherwise these values record nothing and
              // leave closest null unless an exact match was returned.
              System.Diagnostics.Debug.Assert(false, "The method isn't intended to be used for other values of 'adjust' than currently included handled cases!");
              break;
            }
        }
      }

      // Null when nothing in the scanned window qualifies, for example with None and no exact
      // match.
      return closest;
    }

    public override void SetupElement()
    {
      // Recomputes size and clears localized texts; does nothing while min, max or step is null.
      SetupList();
    }

    public override string Text(object value)
    {
      if (value == null)
      {
								throw new ArgumentNullException("value",
								  "Value to be converted into text cannot be 'null'");
      }

      return valueDomain.Format(value);
    }

    public override object Value(string text)
    {
      throw new NotSupportedException("Not implemented yet");
    }

    public override bool Validate(object value)
    {
      // In the case of a stepped list, "Validate" is the same as "Exist"
      return Exist(value);
    }

    /// <summary>
    /// validates input against this value domain
    /// </summary>
    /// <param name="value">value to be checked</param>
    /// <param name="message">returns an empty string if value is valid, otherwise it returns a message indicating
    ///   why the value is invalid</param>
    /// <returns>True if value is valid, false otherwise</returns>
    public override bool Validate(object value, out string message)
    {
      // message is set to an empty string on every path; the outcome comes from Exist alone.
      message = "";
      return Exist(value);
    }
    #endregion Methods

    #region Properties required from IValueDomainSteppedList

    /// <summary>
    /// Sets/Gets the minimum value for the object
    /// </summary>
    public virtual object Min
    {
      get
      {
        return min;
      }
      set
      {
        // A null value skips every check below and goes straight to ValueToDataType and SetupList.
        if (!IsObjectInitialised())
        {
          throw new InvalidOperationException(
            "The ValueDomainSteppedList object has not been properly initialised");
        }
        else if (value != null)
        {
          // type is used only to build the range error message.
          System.Type type = valueDomain.Type;
          if (!ParameterUtil.IsValueAssignable(valueDomain.DataType, value))
          {
            throw new ArgumentOutOfRangeException("Min",
              string.Format("ValueDomainSteppedList.Min - value '{0}' is not valid for parameter data type: {1}",
              value.ToString(), valueDomain.DataType));
          }

					// Tested after assignability, so a value failing both checks reports the
					// assignability error.
					if ((value as IComparable) == null)
					{
						throw new ArgumentException(
							"Min value must support the IComparable interface");
					}

          if (!ParameterUtil.IsValueInDataTypeRange(valueDomain.DataType, value))
          {
            throw new ArgumentException(
              "Min value must be in the range of data type: " + type.ToString());
          }

          // Checks the proposed Min against the current Max and Step. Example: Max 100 with Step
          // 10 rejects Min 150 because a positive step needs Min <= Max; with Step -10 the same
          // Min passes.
          if (!CheckMinMaxStep(value, max, step))
          {
            throw new ArgumentException(
              "ValueDomainSteppedList.Min - Min value must be smaller than or equal to the current 'Max' property");
          }
        }
        // Stored in the data type's form; SetupList then recomputes size and drops listTexts,
        // whose index keys belonged to the old values.
        min = ParameterUtil.ValueToDataType(valueDomain.DataType, value);
        SetupList();
      }
    }

    /// <summary>
    /// Sets/Gets the maximum value for the object
    /// </summary>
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
          throw new InvalidOperationException(
            "The ValueDomainSteppedList object has not been properly initialised");
        }
        else if (value != null)
        {
          System.Type type = valueDomain.Type;
          if (!ParameterUtil.IsValueAssignable(valueDomain.DataType, value))
          {
            throw new ArgumentOutOfRangeException("Max",
              string.Format("ValueDomainSteppedList.Max - value '{0}' is not valid for parameter data type: {1}",
              value.ToString(), valueDomain.DataType));
          }

					if ((value as IComparable) == null)
					{
						throw new ArgumentException(
							"Max value must support the IComparable interface");
					}

          if (!ParameterUtil.IsValueInDataTypeRange(valueDomain.DataType, value))
          {
            throw new ArgumentException(
              "Min value must be in the range of data type: " + type.ToString());
          }

          // Same rule with the proposed Max: Min 0 and Step 10 reject Max -5.
          if (!CheckMinMaxStep(min, value, step))
          {
            throw new ArgumentException(
              "ValueDomainSteppedList.Max - Max value must be greater than or equal to the current 'Min' property");
          }
        }
        // As with Min: stored converted, then size and localized texts are reset.
        max = ParameterUtil.ValueToDataType(valueDomain.DataType, value);
        SetupList();
      }
    }

    /// <summary>
    /// Returns the formatted text corresponding to the specified record in
    /// the list
    /// </summary>
    /// <param name="index">integer : a zero-based record index</param>
    /// <returns>string</returns>
    public virtual string ListText(int index)
    {
      // Bounds come from the size field, which SetupList refreshes after each accepted setter;
      // valid indexes run 0 to size - 1.
      if ((index < 0) || (index >= size))
      {
        throw new ArgumentOutOfRangeException("index",
          string.Format("ValueDomainSteppedList.ListText - index: {0} is invalid, valid values are from: {1} to {2}",
          index, 0, size));
      }

      string text;
      // Same precedence as List: localized text for the index first, otherwise the formatted
      // generated value.
      if ((listTexts != null) && (listTexts.TryGetValue(index, out text)))
      {
        return text;
      }
      else
      {
        return valueDomain.Format(GenerateValue(index));
      }

    }

    /// <summary>
    /// Returns the in-domain value corresponding to the specified record in
    /// the list
    /// </summary>
    /// <param name="index">integer: a zero-based record index</param>
    /// <returns>object</returns>
    public virtual object ListValue(int index)
    {
      if ((index < 0) || (index >= size))
      {
        throw new ArgumentOutOfRangeException("index",
          string.Format("ValueDomainSteppedList.ListValue - index: {0} is invalid, valid values are from: {1} to {2}",
          index, 0, size));
      }
      // Computed on each call from Min, Step and the index; nothing is stored per element.
      return GenerateValue(index);
    }

    /// <summary>
    /// sets/returns the step value of the Element
    /// </summary>
    public virtual object Step
    {
      get
      {
        return step;
      }
      set
      {
        if (!IsObjectInitialised())
        {
          throw new InvalidOperationException(
            "The ValueDomainSteppedList object has not been properly initialised");
        }
        else if (value != null)
        {
          // Step is checked against the current Min, Max and list type, so set ListType before
          // Step when changing both.
          if (!ParameterUtil.IsValueAssignable(valueDomain.DataType, value))
          {
            throw new ArgumentException(string.Format(
              "Step value: '{0}' is not valid for datatype: {1}", value, valueDomain.DataType.ToString()));
          }
          // CheckMinMaxStep refuses zero; for exponential lists it also refuses a negative step or
          // one, and for every type a step whose sign disagrees with the Min-to-Max direction.
          if (!CheckMinMaxStep(min, max, value))
          {
            throw new ArgumentException(
              string.Format(
                "ValueDomainSteppedList.Step - Step value: '{0}' must be positive if Min < Max, and negative if Min > Max (Min: '{1}', Max: '{2}')",
                value, min, max));
          }
        }
        // After conversion SetupList recomputes size from the new step.
        step = ParameterUtil.ValueToDataType(valueDomain.DataType, value);
        SetupList();
      }
    }
    /// <summary>
    /// Sets/Gets the type of the list as described the ParameterSteppedList
    /// enumerator
    /// </summary>
    public virtual ParameterSteppedList ListType
    {
      get
      {
        return listType;
      }
      set
      {
        // Accepts only values strictly above None and no greater than Exponential in the enum's
        // numeric order.
        if ((value <= ParameterSteppedList.None) || (value > ParameterSteppedList.Exponential))
        {
          throw new ArgumentOutOfRangeException("ListType",
            string.Format(CultureInfo.InvariantCulture,
            "The type of a stepped list must be 'Linear', 'Logarithmic', or 'Exponential' (specified value: '{0}')",
            value));
        }
        // Assigning the current type changes nothing, so listTexts survive; a real change
        // recomputes size and drops localized texts.
        if (listType != value)
        {
          listType = value;
          SetupList();
        }
      }
    }

    #endregion Properties required from IValueDomainSteppedList

    /////////////////////////////////////////////////////////////////////////////
    #region Localization

    public override bool Localize(ILocalizationManager lm,
                                    Assembly assembly,
                                    string contextName,
                                    string componentName)
    {
      // Base localization has to succeed first; its false result is returned as is.
      if (!base.Localize(lm, assembly, contextName, componentName))
      {
        return false;
      }

      // Nothing to localize for a stepped list if localization is disabled
      if (!EnableLocalization)
      {
        return true;
      }

      // Reading Size runs GetSize first, so the count reflects the current settings.
      int numElements = Size;

      // A negative count means the size could not be computed; a count above MaxListSize skips
      // per-item lookups. Both cases still report success.
      if ((numElements < 0) || (numElements > valueDomain.MaxListSize))
      {
        // Huge number of elements: we must not localize the list items
        return true;
      }

      // An existing dictionary is reused, so entries from an earlier run stay unless SetupList
      // cleared it; new finds overwrite by index.
      listTexts = listTexts ?? new Dictionary<int,string>();

      ParameterDataType dataType = valueDomain.DataType;

      // The data type is tested once here to pick the resource key scheme for every item in the
      // loop.
      bool isEnum     = (dataType == ParameterDataType.Enum);
      bool isBool     = (dataType == ParameterDataType.Boolean);
      bool isIntegral = ParameterUtil.IsIntegralDataType(dataType);
      for (int i = 0; i < numElements; ++i)
      {
        string resourceName = null;
        string itemText     = null;
        string keyName      = null;  // Only for tracing

        // Keys are built from the generated value, so lookups follow the current Min, Step and
        // list type.
        object value = GenerateValue(i);

        if (isEnum)
        {
          // An enumerated stepped list object has elements whose text is the element
          // value: Localized texts for these elements may have been placed in the resource
          // file using the following convention:
          //     <name of the parameter>.<value of the Element object>
          resourceName = componentName + "." + (string)value;
        }
        else if (isBool)
        {
          // The invariant culture keeps the key suffix the same whatever the machine's locale.
          resourceName = componentName + "." + ((bool)value).ToString(CultureInfo.InvariantCulture);
        }
        else if (isIntegral)
        {
          // Integral values use <component>.Value<n>; for example a generated 20 looks up
          // <component>.Value20.
          resourceName = componentName + ".Value" + Convert.ToInt64(value).ToString(CultureInfo.InvariantCulture);
        }
        if (resourceName != null)
        {
          keyName = resourceName;
          itemText = lm.GetString(assembly, contextName, keyName, null, null);
        }
        // Falls back to the index-based key when the value key found nothing or no value key was
        // built for this data type.
        if (itemText == null)
        {
          // For all other list types, Localized texts for these elements may have been
          // placed in the resource file using the following convention:
          //   <name of the parameter>.Entry<i> where <i> is a zero-based index
          //   in the list.
          //   For instance, the second item in a DynamicModels.Calculator.BandwidthRbw stepped
          //   list's localized text can be found using: DynamicModels.Calculator.BandwidthRbw.Entry1
          keyName = componentName + ".Entry" + i.ToString();
          itemText = lm.GetString(assembly, contextName, keyName, null, null);
        }

        // Only add an entry into the text list when a localized text was found
        if (itemText != null)
        {
          // Indexes with no text stay absent, so List and ListText format those values instead.
          listTexts[i] = itemText;
        }

        // The trace shows the last key tried, which is the Entry key whenever the value key found
        // nothing.
        if ((keyName != null) && parameterLocalizeTrace.TraceVerbose)
        {
          PRIROLOR.Platform.Tools.Debug.Trace("Parameter: '{0}'; Resource: '{1}'='{2}'",
                                       (valueDomain.Parameter != null) ? valueDomain.Parameter.Name : "<Unknown>",
                                       keyName,
                                       (itemText != null) ? itemText : "<Null>");
        }
      }
      return true;
    }

    #endregion Localization
    /////////////////////////////////////////////////////////////////////////////

    /////////////////////////////////////////////////////////////////////////////
    #region ICloneable Members
    /// <summary>
    /// Creates a copy of this instance.
    /// </summary>
    /// <returns>a copy of this instance</returns>
    public override object Clone()
    {
      // Goes through the copy constructor, so Step is re-validated and localized texts are not
      // copied.
      return new ValueDomainSteppedList(this);
    }

    #endregion ICloneable Members

    /////////////////////////////////////////////////////////////////////////////
    #region ISerializable Members

    /// <summary>
    /// Custom serialization of this objects state
    /// </summary>
    /// <param name="info">SerializationInfo</param>
    /// <param name="context">StreamingContext</param>
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      base.GetObjectData(info, context);

      // ListType is stored as an int to match the GetInt32 read in the serialization constructor;
      // listTexts is not serialized, so localized texts have to be rebuilt after deserialization.
      info.AddValue("ListType", (int)listType);
      info.AddValue("Min", min);
      info.AddValue("Max", max);
      info.AddValue("Step", step);
    }

    #endregion ISerializable Members

    /// <summary>
    /// Writes the Stepped List object to an Xml text writer stream.
    /// </summary>
    /// <param name="xmlTextWriter">XmlTextWriter. The Xml text writer</param>
    public override void BKXmlSerialize(System.Xml.XmlTextWriter xmlTextWriter)
    {
      base.BKXmlSerialize(xmlTextWriter);

      // Element names and order mirror the XML reading constructor; localized texts are not
      // written.
      BKXmlSerializationUtil.WriteElement(xmlTextWriter, "ListType", (int)listType);
      BKXmlSerializationUtil.WriteElementWithType(xmlTextWriter, "Min", min);
      BKXmlSerializationUtil.WriteElementWithType(xmlTextWriter, "Max", max);
      BKXmlSerializationUtil.WriteElementWithType(xmlTextWriter, "Step", step);
    }

    public override bool Equals(object obj)
    {
      if (!base.Equals(obj))
      {
        return false;
      }

      ValueDomainSteppedList letOther = (ValueDomainSteppedList)obj;

      if (listType != letOther.listType)
      {
        return false;
      }

      // Object.Equals on the boxed settings compares type and value, so an Int32 10 and an Int64
      // 10 differ.
      if (!Object.Equals(min, letOther.min))
      {
        return false;
      }

      if (!Object.Equals(max, letOther.max))
      {
        return false;
      }

      if (!Object.Equals(step, letOther.step))
      {
        return false;
      }

      // A localized list and an unlocalized one are unequal even when their settings match.
      if ((listTexts == null) != (letOther.listTexts == null))
      {
        return false;
      }

      if ((listTexts != null) && (letOther.listTexts != null))
      {
        if (listTexts.Count != letOther.listTexts.Count)
        {
          return false;
        }
        // Counts are equal at this point, so finding every key of this dictionary in the other
        // with the same text covers both directions.
        foreach (KeyValuePair<int, string> kvp in listTexts)
        {
          string otherValue;
          if (!letOther.listTexts.TryGetValue(kvp.Key, out otherValue) || (kvp.Value != otherValue))
          {
            return false;
          }
        }
      }

      return true;
    }

    public override int GetHashCode()
    {
      // Hashes base state only; Equals requires base.Equals first, so objects equal here already
      // match on whatever the base compares.
      return base.GetHashCode();
    }

    #region Protected methods
    /// <summary>
    /// Checks a proposed triple where null means not yet set. The step must pass CheckStep; with
    /// both bounds set, a negative step needs min &gt;= max and a positive or null step needs min
    /// &lt;= max. Example: min 10, max 0, step -2 passes; step 2 fails.
    /// </summary>
    protected bool CheckMinMaxStep(
      object  min,
      object  max,
      object  step)
    {
      if (!CheckStep(step))
      {
        return false;
      }

      // With either bound null the pair cannot be ordered yet, so only the step check applies.
      if ((min != null) && (max != null))
      {
        if (step != null)
        {
          if (ParameterUtil.Compare(valueDomain.DataType,
                                    step,
                                    ParameterUtil.ZeroValueForDataType(valueDomain.DataType),
                                    "ValueDomainSteppedList.Step") < 0)
          {
            // A negative step makes the list run downward, so min below max is refused.
            if (ParameterUtil.Compare(valueDomain.DataType, min, max, "ValueDomainSteppedList.Min") < 0)
            {
              return false;
            }
          }
          else if (ParameterUtil.Compare(valueDomain.DataType, min, max, "ValueDomainSteppedList.Min") > 0)
          {
            return false;
          }
        }
        else if (ParameterUtil.Compare(valueDomain.DataType, min, max, "ValueDomainSteppedList.Min") > 0)
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Zero is refused for every list type since it repeats one value and GetSize would divide by
    /// it. Exponential lists also need a positive step other than 1: Step^i with Step 1 never
    /// moves, and GetSize divides by Log(Step), which is 0.
    /// </summary>
    protected bool CheckStep(object step)
    {
      if (step != null)
      {
        if (ParameterUtil.Compare(valueDomain.DataType,
                                  step,
                                  ParameterUtil.ZeroValueForDataType(valueDomain.DataType),
                                  "ValueDomainSteppedList.Step") == 0)
        {
          return false;
        }

        if (listType == ParameterSteppedList.Exponential)
        {
          // Step must be greater than 0
          if (ParameterUtil.Compare(valueDomain.DataType,
                                    step,
                                    ParameterUtil.ZeroValueForDataType(valueDomain.DataType),
                                    "ValueDomainSteppedList.Step") < 0)
          {
            return false;
          }
          // Step must be different than 1
          if (ParameterUtil.Compare(valueDomain.DataType,
                                    step,
                                    ParameterUtil.UnitValueForDataType(valueDomain.DataType),
                                    "ValueDomainSteppedList.Step") == 0)
          {
            return false;
          }
        }
      }

      return true;
    }

    /// <summary>
    /// Dispatches on data type to a typed overload. Each cast unboxes, so min and step must be
    /// boxed as exactly the matching CLR type or an InvalidCastException is thrown. max plays no
    /// part: the index alone bounds the value.
    /// </summary>
    protected virtual object GenerateValue(int index)
    {

      if (!IsObjectInitialised())
      {
        throw new InvalidOperationException(
          "ValueDomainSteppedList.GenerateValue - The ValueDomainSteppedList object has not been properly initialised");
      }

      switch (valueDomain.DataType)
      {
        case ParameterDataType.Char:
          return GenerateValue((char)min, (char)step, index);
        case ParameterDataType.Byte:
          return GenerateValue((byte)min, (byte)step, index);
        case ParameterDataType.Int16:
          return GenerateValue((short)min, (short)step, index);
        case ParameterDataType.Int32:
          return GenerateValue((int)min, (int)step, index);
        case ParameterDataType.Int64:
          return GenerateValue((long)min, (long)step, index);
        case ParameterDataType.Decimal:
          return GenerateValue((decimal)min, (decimal)step, index);
        case ParameterDataType.Single:
          return GenerateValue((float)min, (float)step, index);
        case ParameterDataType.Double:
          return GenerateValue((double)min, (double)step, index);
      }

      // Reached for any data type without a branch above.
      throw new NotSupportedException (
        string.Format(
        "ValueDomainSteppedList.GenerateValue - A stepped list of data type: {0} is not yet supported",
        valueDomain.DataType)
        );

    }

    /// <summary>
    /// Converts value to a common numeric type and estimates its index, then clamps every result
    /// except -1 into 0..size-1. Integer types share the long overload, Decimal keeps decimal, and
    /// Single and Double share the double overload.
    /// </summary>
    protected virtual int GetIndex(object value)
    {
      if (!IsObjectInitialised())
      {
        throw new InvalidOperationException(
          "ValueDomainSteppedList.GetIndex - The ValueDomainSteppedList object has not been properly initialised");
      }
      int vidx = -1;

      switch (valueDomain.DataType)
      {
        case ParameterDataType.Char:
        case ParameterDataType.Byte:
        case ParameterDataType.Int16:
        case ParameterDataType.Int32:
        case ParameterDataType.Int64:
          // Convert.ToInt64 accepts a value boxed as any integer type, unlike the exact-type
          // unboxing in GenerateValue.
          vidx = GetIndex(Convert.ToInt64(value));
          break;
        case ParameterDataType.Decimal:
          vidx = GetIndex(Convert.ToDecimal(value));
          break;
        case ParameterDataType.Single:
        case ParameterDataType.Double:
          vidx = GetIndex(Convert.ToDouble(value));
          break;
        default:
          throw new NotSupportedException(
            string.Format(
            "ValueDomainSteppedList.GenerateValue - A stepped list of data type: {0} is not yet supported",
            valueDomain.DataType)
            );
      }

      // -1 is left as the marker for an index that could not be computed, which Find clamps
      // itself; other negatives become 0 and estimates past the end become size - 1. Example: size
      // 11 and estimate 14 give 10.
      if (vidx != -1)
      {
        if (vidx < 0)
        {
          vidx = 0;
        }
        if (vidx >= size)
        {
          vidx = size - 1;
        }
      }

      return vidx;
    }

    /// <summary>
    /// Counts the values from min to max inclusive, stores the count in size and returns it; a null
    /// bound or step returns -1 without touching size. Each formula adds 1 for the first value plus
    /// 0.001, so a quotient just under a whole number, such as 9.9999, still truncates to 11.
    /// </summary>
    protected virtual int GetSize()
    {

      if ((min == null) || (max == null) || (step == null))
      {
        return -1;
      }

      // Reset first so an unhandled list type such as None leaves -1.
      size = -1;

      switch (valueDomain.DataType)
      {
        case ParameterDataType.Char:
          {
            char    dataMin  = (char)min;
            char    dataMax  = (char)max;
            char    dataStep = (char)step;
            switch (listType)
            {
              case ParameterSteppedList.Linear:
                {
                  // Linear: |max - min| / step + 1. Example: min 0, max 100, step 10 gives 10 +
                  // 1.001, truncated to 11. Abs lets a negative step with min > max count the same
                  // way.
                  size = (int)(Math.Abs((float)(dataMax - dataMin) / (float)dataStep) + 1.001f);
                  break;
                }
              case ParameterSteppedList.Logarithmic:
                {
                  // Logarithmic: log10(max / min) / step + 1. Example: min 1, max 1000, step 1
                  // gives 3 (or a hair under) + 1.001, truncated to 4 values: 1, 10, 100, 1000.
                  size = (int)(Math.Log10((float)dataMax / (float)dataMin) / (float)dataStep + 1.001f);
                  break;
                }
              case ParameterSteppedList.Exponential:
                {
                  // Exponential: ln(max / min) / ln(step) + 1. Example: min 2, max 162, step 3
                  // gives ln 81 / ln 3 = 4, so 5 values: 2, 6, 18, 54, 162.
                  size = (int)((Math.Log((float)dataMax / (float)dataMin) / Math.Log(dataStep)) + 1.001f);
                  break;
                }
            }
          }
          break;
        case ParameterDataType.Byte:
          {
            byte    dataMin  = (byte)min;
            byte    dataMax  = (byte)max;
            byte    dataStep = (byte)step;
            switch (listType)
            {
              case ParameterSteppedList.Linear:
                {
                  size = (int)(Math.Abs((float)(dataMax - dataMin) / (float)dataStep) + 1.001f);
                  break;
                }
              case ParameterSteppedList.Logarithmic:
                {
                  size = (int)(Math.Log10((float)dataMax / (float)dataMin) / (float)dataStep + 1.001f);
                  break;
                }
              case ParameterSteppedList.Exponential:
                {
                  size = (int)((Math.Log((float)dataMax / (float)dataMin) / Math.Log(dataStep)) + 1.001f);
                  break;
                }
            }
          }
          break;
        case ParameterDataType.Int16:
          {
            short   dataMin  = (short)min;
            short   dataMax  = (short)max;
            short   dataStep = (short)step;
            switch (listType)
            {
              case ParameterSteppedList.Linear:
                {
                  size = (int)(Math.Abs((float)(dataMax - dataMin) / (float)dataStep) + 1.001f);
                  break;
                }
              case ParameterSteppedList.Logarithmic:
                {
                  size = (int)(Math.Log10((float)dataMax / (float)dataMin) / (float)dataStep + 1.001f);
                  break;
                }
              case ParameterSteppedList.Exponential:
                {
                  size = (int)((Math.Log((float)dataMax / (float)dataMin) / Math.Log(dataStep)) + 1.001f);
                  break;
                }
            }
          }
          break;
        case ParameterDataType.Int32:
          {
            int     dataMin  = (int)min;
            int     dataMax  = (int)max;
            int     dataStep = (int)step;
            switch (listType)
            {
              case ParameterSteppedList.Linear:
                {
                  size = (int)(Math.Abs((float)(dataMax - dataMin) / (float)dataStep) + 1.001f);
                  break;
                }
              case ParameterSteppedList.Logarithmic:
                {
                  size = (int)(Math.Log10((float)dataMax / (float)dataMin) / (float)dataStep + 1.001f);
                  break;
                }
              case ParameterSteppedList.Exponential:
                {
                  size = (int)((Math.Log((float)dataMax / (float)dataMin) / Math.Log(dataStep)) + 1.001f);
                  break;
                }
            }
          }
          break;
        case ParameterDataType.Int64:
          {
            long    dataMin  = (long)min;
            long    dataMax  = (long)max;
            long    dataStep = (long)step;
            switch (listType)
            {
              case ParameterSteppedList.Linear:
                {
                  size = (int)(Math.Abs((float)(dataMax - dataMin) / (float)dataStep) + 1.001f);
                  break;
                }
              case ParameterSteppedList.Logarithmic:
                {
                  size = (int)(Math.Log10((float)dataMax / (float)dataMin) / (float)dataStep + 1.001f);
                  break;
                }
              case ParameterSteppedList.Exponential:
                {
                  size = (int)((Math.Log((float)dataMax / (float)dataMin) / Math.Log(dataStep)) + 1.001f);
                  break;
                }
            }
          }
          break;
        case ParameterDataType.Decimal:
          {
            decimal dataMin  = (decimal)min;
            decimal dataMax  = (decimal)max;
            decimal dataStep = (decimal)step;
            switch (listType)
            {
              case ParameterSteppedList.Linear:
                {
                  // Decimal is divided and logged through double, since Math has no decimal
                  // logarithm; the same 1.001 margin applies.
                  size = (int)(Math.Abs(Convert.ToDouble(dataMax - dataMin) / Convert.ToDouble(dataStep)) + 1.001f);
                  break;
                }
              case ParameterSteppedList.Logarithmic:
                {
                  size = (int)(Math.Log10(Convert.ToDouble(dataMax) / Convert.ToDouble(dataMin)) /
                               Convert.ToDouble(dataStep) + 1.001f);
                  break;
                }
              case ParameterSteppedList.Exponential:
                {
                  size = (int)((Math.Log(Convert.ToDouble(dataMax) / Convert.ToDouble(dataMin)) /
                               Math.Log(Convert.ToDouble(dataStep))) + 1.001f);
                  break;
                }
            }
          }
          break;
        case ParameterDataType.Single:
          {
            float   dataMin  = (float)min;
            float   dataMax  = (float)max;
            float   dataStep = (float)step;
            switch (listType)
            {
              case ParameterSteppedList.Linear:
                {
                  // Single and Double divide without casts; the rest of the formula matches the
                  // integer branches.
                  size = (int)(Math.Abs((dataMax - dataMin) / dataStep) + 1.001f);
                  break;
                }
              case ParameterSteppedList.Logarithmic:
                {
                  size = (int)(Math.Log10((float)dataMax / (float)dataMin) / dataStep + 1.001f);
                  break;
                }
              case ParameterSteppedList.Exponential:
                {
                  size = (int)((Math.Log((float)dataMax / (float)dataMin) / Math.Log(dataStep)) + 1.001f);
                  break;
                }
            }
          }
          break;
        case ParameterDataType.Double:
          {
            double  dataMin  = (double)min;
            double  dataMax  = (double)max;
            double  dataStep = (double)step;
            switch (listType)
            {
              case ParameterSteppedList.Linear:
                {
                  size = (int)(Math.Abs((dataMax - dataMin) / dataStep) + 1.001f);
                  break;
                }
              case ParameterSteppedList.Logarithmic:
                {
                  size = (int)(Math.Log10(dataMax / dataMin) / dataStep + 1.001f);
                  break;
                }
              case ParameterSteppedList.Exponential:
                {
                  size = (int)((Math.Log(dataMax / dataMin) / Math.Log(dataStep)) + 1.001f);
                  break;
                }
            }
          }
          break;
        default:
          // Reached only for data types with no branch above, none of which IsDataTypeValid lets
          // through the main constructor.
          throw new ArgumentOutOfRangeException("DataType",
            string.Format(CultureInfo.InvariantCulture,
            "ValueDomainSteppedList.GetSize - data type: '{0}' is not supported for a stepped",
            valueDomain.DataType));
      }

      return size;

    }

    /// <summary>
    /// Runs after each accepted change to Min, Max, Step or ListType.
    /// </summary>
    protected virtual void SetupList()
    {
      // An incomplete configuration leaves size and listTexts as they were.
      if ((min == null) || (max == null) || (step == null))
      {
        return;
      }

      GetSize();
      // Old texts were keyed by index to the previous values, so they are dropped; List and
      // ListText format values until Localize runs again.
      listTexts = null;   // Force re-localization
    }

    #endregion Protected methods

    #region Private methods

    /// <summary>
    /// Each typed generator applies the list rule for one index: Linear min + index * step,
    /// Logarithmic min * 10^(index * step), Exponential min * step^index. None falls through to
    /// zero.
    /// </summary>
    private char GenerateValue( char   minValue,   char theStep, int index )
    {
      switch (listType)
      {
        case ParameterSteppedList.Linear:
          // char arithmetic is done in int; Convert.ToChar throws OverflowException when the
          // result leaves 0..65535. Example: 'A' (65) with step 2 at index 3 gives 71, 'G'.
          return Convert.ToChar(minValue + index * theStep);
        case ParameterSteppedList.Logarithmic:
          // The double product is rounded by Convert.ToInt32 before it becomes a char.
          return Convert.ToChar(Convert.ToInt32(minValue * Math.Pow(10, index * theStep)));
        case ParameterSteppedList.Exponential:
          return Convert.ToChar(Convert.ToInt32(minValue * Math.Pow(theStep, index)));
      }
      return (char)0;
    }

    private byte GenerateValue( byte   minValue,   byte theStep, int index )
    {
      switch (listType)
      {
        case ParameterSteppedList.Linear:
          // Convert.ToByte throws OverflowException for sums above 255, for example min 200, step
          // 30, index 2.
          return Convert.ToByte(minValue + index * theStep);
        case ParameterSteppedList.Logarithmic:
          // Convert.ToByte(double) rounds to the nearest integer, ties to even, and throws outside
          // 0..255.
          return Convert.ToByte(minValue * Math.Pow(10, index * theStep));
        case ParameterSteppedList.Exponential:
          return Convert.ToByte(minValue * Math.Pow(theStep, index));
      }
      return 0;
    }

    private short GenerateValue( short   minValue,   short theStep, int index )
    {
      switch (listType)
      {
        case ParameterSteppedList.Linear:
          return Convert.ToInt16(minValue + index * theStep);
        case ParameterSteppedList.Logarithmic:
          return Convert.ToInt16(minValue * Math.Pow(10, index * theStep));
        case ParameterSteppedList.Exponential:
          return Convert.ToInt16(minValue * Math.Pow(theStep, index));
      }
      return 0;
    }

    private int GenerateValue( int   minValue,    int theStep, int index )
    {
      switch (listType)
      {
        case ParameterSteppedList.Linear:
          // Example: min 5, step 3, index 4 gives 17.
          return minValue + index * theStep;
        case ParameterSteppedList.Logarithmic:
          // Convert.ToInt32 rounds the double result; an integer step gives whole powers of ten,
          // for example min 2, step 1, index 3 gives 2000.
          return Convert.ToInt32(minValue * Math.Pow(10, index * theStep));
        case ParameterSteppedList.Exponential:
          return Convert.ToInt32(minValue * Math.Pow(theStep, index));
      }
      return 0;
    }

    private long GenerateValue( long   minValue,   long theStep, int index )
    {
      switch (listType)
      {
        case ParameterSteppedList.Linear:
          return minValue + index * theStep;
        case ParameterSteppedList.Logarithmic:
          return Convert.ToInt64(minValue * Math.Pow(10, index * theStep));
        case ParameterSteppedList.Exponential:
          return Convert.ToInt64(minValue * Math.Pow(theStep, index));
      }
      return 0;
    }

    private decimal GenerateValue( decimal minValue, decimal theStep, int index )
    {
      switch (listType)
      {
        case ParameterSteppedList.Linear:
          return minValue + (decimal)index * theStep;
        case ParameterSteppedList.Logarithmic:
          // Computed in double and converted back, so logarithmic and exponential decimal values
          // have double precision, not decimal precision.
          return Convert.ToDecimal(Convert.ToDouble(minValue) * Math.Pow(10, index * Convert.ToDouble(theStep)));
        case ParameterSteppedList.Exponential:
          return Convert.ToDecimal(System.Convert.ToDouble(minValue) * Math.Pow(Convert.ToDouble(theStep), index));
      }
      return 0;
    }

    private float GenerateValue( float  minValue,  float theStep, int index )
    {
      switch (listType)
      {
        case ParameterSteppedList.Linear:
          return minValue + index * theStep;
        case ParameterSteppedList.Logarithmic:
          return Convert.ToSingle(minValue * Math.Pow(10, index * theStep));
        case ParameterSteppedList.Exponential:
          return Convert.ToSingle(minValue * Math.Pow(theStep, index));
      }
      return 0;
    }

    private double GenerateValue( double minValue, double theStep, int index )
    {
      switch (listType)
      {
        case ParameterSteppedList.Linear:
          return minValue + index * theStep;
        case ParameterSteppedList.Logarithmic:
          // Example: min 1, step 0.5, index 3 gives 10^1.5, about 31.62.
          return minValue * Math.Pow(10, index * theStep);
        case ParameterSteppedList.Exponential:
          // Example: min 2, step 3, index 2 gives 18.
          return minValue * Math.Pow(theStep, index);
      }
      return 0;
    }

    /// <summary>
    /// Inverts the list rule for an integer value. Linear uses long division, which truncates
    /// toward zero: value 27, min 0, step 10 gives 2. The other forms floor the value at min so the
    /// logarithm is never negative, and Convert.ToInt32 rounds the double to the nearest index.
    /// </summary>
    private int GetIndex(long value)
    {
      switch (listType)
      {
        case ParameterSteppedList.Linear:
          return Convert.ToInt32((value - Convert.ToInt64(min)) / Convert.ToInt64(step));
        case ParameterSteppedList.Logarithmic:
          {
            // A value below min maps to index 0 instead of a negative logarithm.
            double tmpValue = Math.Max(value, Convert.ToDouble(min));
            return Convert.ToInt32(Math.Log10(tmpValue / Convert.ToDouble(min)) / Convert.ToDouble(step));
          }
        case ParameterSteppedList.Exponential:
          {
            double tmpValue = Math.Max(value, Convert.ToDouble(min));
            return Convert.ToInt32(Math.Log(tmpValue / Convert.ToDouble(min)) / Math.Log(Convert.ToDouble(step)));
          }
      }
      // -1 for None marks the estimate as unavailable.
      return -1;
    }

    private int GetIndex(decimal value)
    {
      switch (listType)
      {
        case ParameterSteppedList.Linear:
          // Convert.ToInt32(decimal) rounds to nearest, ties to even, unlike the truncating long
          // overload: value 27, min 0, step 10 gives 2.7 and index 3.
          return Convert.ToInt32((value - Convert.ToDecimal(min)) / Convert.ToDecimal(step));
        case ParameterSteppedList.Logarithmic:
          {
            double tmpValue = Math.Max(Convert.ToDouble(value), Convert.ToDouble(min));
            return Convert.ToInt32(Math.Log10(tmpValue / Convert.ToDouble(min)) / Convert.ToDouble(step));
          }
        case ParameterSteppedList.Exponential:
          {
            double tmpValue = Math.Max(Convert.ToDouble(value), Convert.ToDouble(min));
            return Convert.ToInt32(Math.Log(tmpValue / Convert.ToDouble(min)) / Math.Log(Convert.ToDouble(step)));
          }
      }
      return -1;
    }

    private int GetIndex(double value)
    {
      switch (listType)
      {
        case ParameterSteppedList.Linear:
          // Rounds like the decimal overload: 23 with step 10 gives 2.3 and index 2, and 25 gives
          // 2.5, which rounds to the even index 2.
          return Convert.ToInt32((value - Convert.ToDouble(min)) / Convert.ToDouble(step));
        case ParameterSteppedList.Logarithmic:
          {
            double tmpValue = Math.Max(value, Convert.ToDouble(min));
            return Convert.ToInt32(Math.Log10(tmpValue / Convert.ToDouble(min)) / Convert.ToDouble(step));
          }
        case ParameterSteppedList.Exponential:
          {
            double tmpValue = Math.Max(value, Convert.ToDouble(min));
            return Convert.ToInt32(Math.Log(tmpValue / Convert.ToDouble(min)) / Math.Log(Convert.ToDouble(step)));
          }
      }
      return -1;
    }

    /// <summary>
    /// Reports whether values grow with the index: linear by the sign of step, exponential by the
    /// sign of min, and logarithmic by the sign of step, reversed when min is not positive.
    /// </summary>
    private bool IsIncreasing()
    {
      switch (listType)
      {
        case ParameterSteppedList.Linear:
          return ParameterUtil.Compare(valueDomain.DataType,
                                       step,
                                       ParameterUtil.ZeroValueForDataType(valueDomain.DataType),
                                       "ValueDomainSteppedList.IsIncreasing") > 0;
        case ParameterSteppedList.Logarithmic:
          if (ParameterUtil.Compare(valueDomain.DataType,
                                       min,
                                       ParameterUtil.ZeroValueForDataType(valueDomain.DataType),
                                       "ValueDomainSteppedList.IsIncreasing") > 0)
          {
            return ParameterUtil.Compare(valueDomain.DataType,
                                        step,
                                        ParameterUtil.ZeroValueForDataType(valueDomain.DataType),
                                        "ValueDomainSteppedList.IsIncreasing") > 0;
          }
          else
          {
            return ParameterUtil.Compare(valueDomain.DataType,
                                        step,
                                        ParameterUtil.ZeroValueForDataType(valueDomain.DataType),
                                        "ValueDomainSteppedList.IsIncreasing") < 0;
          }
        case ParameterSteppedList.Exponential:
          return ParameterUtil.Compare(valueDomain.DataType,
                                       min,
                                       ParameterUtil.ZeroValueForDataType(valueDomain.DataType),
                                       "ValueDomainSteppedList.IsIncreasing") > 0;
        default:
          return false;
      }
    }

		#endregion Private methods

		/// <summary>
		/// min, max and step hold boxed values of the data type; null means not set yet, which
		/// stops SetupList and GetSize from computing.
		/// </summary>
		private object min;
		private object max;
		/// <summary>
		/// max only bounds the count in GetSize and the direction checks; values are generated from
		/// min and step alone.
		/// </summary>
		private object step;
		/// <summary>
		/// Must be Linear, Logarithmic or Exponential for values to be generated; None makes the
		/// typed generators return 0 and GetIndex return -1.
		/// </summary>
		private ParameterSteppedList listType;
		// Contains the text texts for this value domain's list if they have been
		// localized (See code in "Localize" to see how they are located in the
		// parameter resource file).  For the lists that do not have localized
		// entries, the text entries are missing. In addition, the localized texts
		// may be formatted differently than the expected for this value domain
		// because the author of the resources may not have been aware of
		// a formatting change that occurred in DataTypes (for instance, last minute
		// change of parameter's DataType from Int32 to Byte).
		// NOTE: The index in this container, relates directly
		// to the index in the ValueDomainSteppedList.List collection.
		private Dictionary<int, string> listTexts;
  }
}
