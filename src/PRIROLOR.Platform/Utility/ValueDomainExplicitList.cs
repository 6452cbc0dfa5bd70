using System;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Reflection;
using System.Globalization;
using System.Xml;

namespace PRIROLOR.Platform.Utility
{
/// <summary>
/// This class implements the value domain that has an explicit list
/// of all possible values.
/// </summary>
[Serializable]
[ClassInterface(ClassInterfaceType.None)]
[ProgId("BKPlatform.ValueDomainExplicitList")]
[Guid("4267C829-F4E5-4954-B72A-DA634234764C")]
public class ValueDomainExplicitList: ValueDomainElement, IValueDomainExplicitList
{
	/// <summary>
	/// The minimum value within the list (lowest value)
	/// </summary>
	[System.CLSCompliant(false)]
    protected object
			min;

	/// <summary>
	/// The maximum value within the list (highest value)
	/// </summary>
	[System.CLSCompliant(false)]
	protected object
			max;

	/// <summary>
	/// The list of texts within this element.
	/// </summary>
	[System.CLSCompliant(false)]
	protected string[] listTexts;

	/// <summary>
	/// The list of values within this element.
	/// </summary>
	[System.CLSCompliant(false)]
	protected object[] listValues;

    /// <summary>
    ///  An explicit list is never continuous
    /// </summary>
	public override bool Continuous
	{
		// Reads as false always; only assigning true is rejected, so setting false stays a silent
		// no-op for callers that set it generically.
		get { return false; }
		set
        {
			if (value)
				throw new ArgumentOutOfRangeException("Continuous", "ValueDomainExplicitList.Continuous - an explicit list cannot be continuous");
		}
	}

    /// <summary>
    /// All values allowed for this parameter.
    /// </summary>
    public override IValueDomainListCollection List
    {
        get
        {
			if (!IsObjectInitialised())
				throw new InvalidOperationException("ValueDomainExplicitList.List - The ValueDomainExplicitList object has not been properly initialised");

			// This is the collection that we'll return, build it here!
			ValueDomainListCollection res = new ValueDomainListCollection();

			// Builds a fresh collection on every get, so changes made to the returned records
			// never reach listValues or listTexts.
			for(int tu=0; tu < size; tu++)
            {
				// A null entry in listTexts means no own text, so the text falls back to
				// Text(value), which formats the value through the value domain.
				ValueDomainListRecord r = new ValueDomainListRecord();
				// Get the value
				r.Value = listValues[tu];
				// Determine the text
				if (listTexts[tu] != null)
					r.Text = listTexts[tu];
				else
					r.Text = Text(listValues[tu]);
				// Add the record
				res.Add(r);
			}
			return res;

        }
    }
	/// <summary>
	/// Check if the given value exists in the explicit list of possible values.
	/// </summary>
	/// <param name="value">Value to be checked</param>
	/// <returns>
	/// Boolean value "true" if the given value exists in the list of possible values
	/// </returns>
	public override bool Exist(object value)
	{
		if (! IsObjectInitialised())
			throw new InvalidOperationException("The ValueDomainExplicitList object has not been properly initialised");

		// For integer data types the validation is easy: simply range check
		if (! ParameterUtil.IsValueInDataTypeRange(valueDomain.DataType, value))
			return false;

		// For explicit list we simply compare every list value with the given value
		for(int i=0; i < size; i++)
		{
			// Uses the list value's Equals, so a boxed value of another numeric type than the
			// stored one does not match even when the numbers are the same.
			if (listValues[i].Equals(value))
				// Value has been found
				return true;
		}
		// Value doesn't exist
		return false;
	}

	/// <summary>
	/// Check if the given value exists in the explicit list of possible values.
	/// </summary>
	/// <param name="text">Value to be checked</param>
	/// <returns>
	/// Always "false"
	/// </returns>
	public override bool Exist(string text)
	{
		return false;
	}

    /// <summary>
    /// The function tries to find a value in the explicit list closes to the given value.
    /// </summary>
    /// <param name="value">Value</param>
    /// <param name="adjust">Which direction to search i.e. UP, DOWN etc.</param>
    /// <returns>
    /// Closest value (if successful) otherwise null.
    /// </returns>
	public override object Find(object value, ParameterAdjust adjust)
	{
		if (! IsObjectInitialised())
			throw new InvalidOperationException("The ValueDomainExplicitList object has not been properly initialised");

		// Get the data type
		ParameterDataType dataType = valueDomain.DataType;

		// For integer data types the searching is easy: simply check the range
		if (! ParameterUtil.IsValueInDataTypeRange(dataType, value))
			return null;

		// Only numeric types have a distance; for any other type, or when no adjustment is asked,
		// the search is an exact match through Find(value).
		if (adjust == ParameterAdjust.None || 
			(! ParameterUtil.IsFloatingPointDataType(dataType) && ! ParameterUtil.IsIntegralDataType(dataType)))
			// For enums, string, boolean (easy types): simply search the value
			return Find(value);

		// Assume that the value hasn't been found
		object result = null;

		// Set once a candidate on the preferred side is taken; after that, candidates on the other
		// side are ignored even if they lie closer.
		bool bUpBeforeDown = false;

		// Starts at Double.MaxValue so the first candidate with a finite distance always wins; if
		// every distance is NaN the result stays null.
		double dist, 
			min = System.Double.MaxValue;

		int comp = 0;

		// Go thru all items in the list and check whether the value has been found
		for(int i=0; i < size; i++)
		{
			object o = listValues[i];

			// Is this value same as the given value?
			if (o.Equals(value))
				return o;

			// Consider the given adjust parameter, we want to find the lasrgest
			// value within the range or the closest value
			switch(adjust)
			{
				case ParameterAdjust.Up:
					// For UP a list value at or below the given value is preferred. Example: list
					// {10, 20, 30}, value 25 gives 20; value 5 gives 10, the nearest from the
					// other side.
					comp = ParameterUtil.Compare(dataType, o, value, "Find");
					if (comp <= 0)
					{
						// Candiate is found
						dist = Math.Abs(ParameterUtil.Distance(dataType, o, value));
						if (dist < min || !bUpBeforeDown)
						{
							// The new result is better then the current one
							result = o;
							min = dist;
							// Setting the to TRUE a flag that a value greater than 
							// the given value has been already found.
							// Also all other non-values have to be ignored!
							bUpBeforeDown = true;
						}
					}
					else
					{
						// Only if the value not has been found
						if (! bUpBeforeDown)
						{
							// Candiate is found
							dist = Math.Abs(ParameterUtil.Distance(dataType, o, value));
							if (dist < min)
							{
								// The new result is better then the current one
								result = o;
								min = dist;
							}
						}
					}
					break;
				case ParameterAdjust.Down:
					// For DOWN a list value at or above the given value is preferred. Example:
					// list {10, 20, 30}, value 25 gives 30; value 35 gives 30.
					comp = ParameterUtil.Compare(dataType, o, value,"Find");
					if (comp >= 0)
					{
						// Candiate is found
						dist = Math.Abs(ParameterUtil.Distance(dataType, o, value));
						if (dist < min || !bUpBeforeDown)
						{
							// The new result is better then the current one
							result = o;
							min = dist;
							// Setting the to TRUE a flag that a value lower than 
							// the given value has been already found.
							// Also all other non-values have to be ignored!
							bUpBeforeDown = true;
						}
					}
					else
					{
						// Only if the value not has been found
						if (! bUpBeforeDown)
						{
							// Candiate is found
							dist = Math.Abs(ParameterUtil.Distance(dataType, o, value));
							if (dist < min)
							{
								// The new result is better then the current one
								result = o;
								min = dist;
							}
						}
					}
					break;
				case ParameterAdjust.Nearest:
					// NEAREST ignores direction; on equal distance the earlier list entry is kept
					// because the test is strictly less than.
					dist = Math.Abs(ParameterUtil.Distance(dataType, o, value));
					if (dist < min)
					{
						result = o;
						min = dist;
					}
					break;
			}
		}
		// Null when the list is empty or when no distance was finite.
		return result;
	}

	/// <summary>
	/// Check if the given value is in valid.
	/// </summary>
	/// <param name="value">Value to be checked</param>
	/// <returns>Boolean value "true" indicating if the value is valid or "false" otherwise</returns>
    public override bool Validate(object value)
    {
        return Exist(value);
    }

	/// <summary>
	/// Validate the current value.
	/// </summary>
	/// <param name="value">Value to be validated</param>
	/// <param name="message">Descriptive text explaining 'result'</param>
	/// <returns>Boolean value indicating whether the value is valid or not</returns>
    public override bool Validate(object value, out string message)
    {
        // Never produces a message; callers get an empty string whether or not the value is valid.
        message = "";
        return Exist(value);
    }

	/// <summary>
	/// Setup the element, needs to be overriden by specific elements
	/// such as continuous, discrete etc.
	/// </summary>
	/// <remarks>
	/// Please note, this should be overriden by subclasses, such as continuous
	/// or discrete services
	/// </remarks>
	public override void SetupElement()
	{
		SetupList();
	}
	
	/// <summary>
	/// Obtain the textual representation of the current parameter value.
	/// The text is read from the explicit list or formatted if such text is not available.
	/// </summary>
	/// <param name="value">Parameter value</param>
	/// <returns>Textual representation of the given value</returns>
	public override string Text(object value)
	{
		if (value == null)
			throw new ArgumentNullException("value", "Value to be converted into text cannot be 'null'");

		if (! ParameterUtil.IsValueInDataTypeRange(valueDomain.DataType, value))
			return null;

		for(int i=0; i < size; i++)
		{
			// NOTE, need to test == here? (i.e. exact equivalence) or test if equal, this matches
			// one supplied value to the available values in list
			if (ParameterUtil.Compare(valueDomain.DataType, listValues[i], value, "ValueDomainExplicit.Text") == 0)
			{
				// A matching entry without its own text leaves the loop and falls through to
				// generic formatting instead of looking for a later match.
				if (listTexts[i] == null) break;
				return listTexts[i];
			}
		}
		// Return generic representation
		return valueDomain.Format(value);
	}

    /// <summary>
    /// The function is part of the service interface and should not and will not be used
    /// in this context. Use the "Text(object value)" function instead.
    /// </summary>
    /// <param name="text"></param>
    /// <returns>value interpreted from the given text</returns>
    public override object Value(string text)
    {
        // Converting text back to a value is not offered by this list; use Find or ListValue.
        throw new NotSupportedException("Not implemented yet");
    }

	/// <summary>
	/// Minimum value within element.
	/// </summary>
    public virtual object Min
    {
        get { return min; }
        set
        {
            if (!IsObjectInitialised())
                throw new InvalidOperationException("The ValueDomainExplicitList object has not been properly initialised");

            // The bounds follow from the list contents, set by SetupList; change ListValues to
            // change them.
            throw new InvalidOperationException("ValueDomainExplicitList.Min - cannot set minimum value for an explicit list");
        }
    }

	/// <summary>
	/// Maximum value within element.
	/// </summary>
    public virtual object Max
    {
        get { return max; }
        set
        {
            if (!IsObjectInitialised())
                throw new InvalidOperationException("The ValueDomainExplicitList object has not been properly initialised");

            throw new InvalidOperationException("ValueDomainExplicitList.Max - cannot set maximum value for an explicit list");
        }
    }

	/// <summary>
	/// Text associated with value in list.
	/// </summary>
	/// <param name="index"></param>
	/// <returns></returns>
    public virtual string ListText(int index)
    {
        // Valid indexes run from 0 to size - 1; the message states size as the upper bound.
        if (index < 0 || index >= size)
            throw new ArgumentOutOfRangeException("index", $"ValueDomainExplicitList.ListText - index: {index} is invalid, valid values are from: {0} to {size}");

        if (listTexts[index] != null)
            return listTexts[index];

        return valueDomain.Format(listValues[index]);
    }

	/// <summary>
	/// Value at list index.
	/// </summary>
	/// <param name="index"></param>
	/// <returns></returns>
    public virtual object ListValue(int index)
    {
        if (index < 0 || index >= size)
            throw new ArgumentOutOfRangeException("index", $"ValueDomainExplicitList.ListValue - index: {index} is invalid, valid values are from: {0} to {size}");

        return listValues[index];
    }

    

	/// <summary>
	/// Values within list.
	/// </summary>
	[System.CLSCompliant(false)]
	public virtual object[] ListValues
	{
		get
		{	
			// Returns a shallow copy of the array, so replacing entries in it leaves the list
			// unchanged; change the list through the setter.
			return (object[]) listValues.Clone();
		}
		set
		{
			// Save the state of everything in case: we have to do the onBefore/onAfter check
			ParameterDataType dataType = valueDomain.DataType;

			// The old arrays and bounds are kept so a veto from OnBeforeChange can restore them
			// exactly.
			object[] oldListValues = listValues;
			string[] oldListTexts = listTexts;
			object oldMin = min, oldMax = max;
			int oldSize = this.size;

			// Clear these, since the SetupList doesn't reset them, it tries to calc a range
			min = null;	
			max = null;
			// Cannot assume the texts are still the same size or correct - need to reset them all
			int size = value.Length;
			// This local size hides the size field; the field is updated by SetupList below.
			listValues = new object[size];

			// Now setup and initialise the new one
			for(int k=0; k < size; k++)
			{
				// Each value is checked before it is stored; listValues was already replaced, so
				// the old array and bounds are put back before the exception.
				if (! ParameterUtil.IsValueAssignable(dataType, value[k]))
				{
					this.listValues = oldListValues;
					this.min = oldMin;
					this.max = oldMax;
					throw new ArgumentOutOfRangeException("values", 
						$"ValueDomainExplicitList.ListValues - {k} value '{value[k].ToString()}' is not valid for parameter data type: {dataType}");
				}
				// Cloneable values are copied so the caller's objects can change later without
				// changing the list.
				if (value[k] is System.ICloneable)
					listValues[k] = ((ICloneable)value[k]).Clone();
				else
					listValues[k] = value[k];
			}

			// The texts no longer match the values, clear them so that they are regenerated
			listTexts = new string[size];

			// Update all (min, max)
			SetupList();
			// The value domain may cache a min/max, need to clear it out
			valueDomain.ClearCache();
			// Let the parameter know about the change and keep its current value valid
			IParameter parameter = valueDomain.Parameter;
			if (parameter != null)
			{
				// A true return is a veto: the old list, texts, size and bounds are restored.
				if (((Parameter)parameter).OnBeforeChange(ParameterChange.ValueDomain, valueDomain))
				{
					// Reset the list, with the current one (this reverts to the old one)
					this.listValues = oldListValues;
					this.listTexts = oldListTexts;
					this.size = oldSize;
					this.min = oldMin;
					this.max = oldMax;
				}
				else
				{
					((Parameter)parameter).OnAfterChange(ParameterChange.ValueDomain);

					// It still pays to check the current value, negative test is cheaper
					if (! parameter.Undefined)
					{
						// Only when the parameter's current value no longer validates is it moved
						// to the nearest value of the new list.
						if (!parameter.Validate(parameter.Value))
						{
							if (!this.Validate(parameter.Value))
							{
								// Find the closest value in the new domain (this is sensible by value semantics)
								// Algorithm: Get distance from each list value to the current one, find minimum
								object curVal = parameter.Value;
								double dist, minDist = System.Double.MaxValue;
								// Stays -1 when every distance is NaN; the first list value is
								// then used. With an empty list that index is out of range.
								int minIndex = -1;
								for(int v=0; v < size; v++)
								{
									dist = Math.Abs(ParameterUtil.Distance(dataType, curVal, listValues[v]));

									// Is the candiadte better?
									if (dist < minDist)
									{
										// YES
										minDist = dist;
										minIndex = v;
									}
								}
								// Did we find a candidate? If not may have negative/masked NaN problem
								if (minIndex < 0) minIndex = 0;

								// Set the new value on the parameter
								parameter.SetValue(listValues[minIndex]);
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Array of texts (translated or textual representations) associated 
	/// with each value.
	/// </summary>
	public virtual string[] ListTexts
	{
		get
		{	
			// Returns a copy; editing the returned array does not change the stored texts.
			return (string[]) listTexts.Clone();
		}
		set
		{
			if (value == null)
				throw new ArgumentNullException("ListTexts", "ValueDomainExplicitList.ListTexts - the array of texts must not be 'null'");

			// Save the list in case we have to revert back
			string[] oldListTexts = listTexts;
			// We are re-sizing the array here so no point copying old list
			listTexts = new string[listValues.Length];

			int oldSize, copyNumElements;

			// For strings we copy the list
			for(oldSize=value.Length < listValues.Length ? value.Length : listValues.Length, copyNumElements=0;
				copyNumElements < oldSize; copyNumElements++)
			{
				listTexts[copyNumElements] = value[copyNumElements];
			}
			// The value domain may cache something, need to clear the cache
			valueDomain.ClearCache();
			Parameter parameter = (Parameter) valueDomain.Parameter;
			if (parameter != null)
			{
				// A veto restores the previous texts; the cache has already been cleared either
				// way.
				if (parameter.OnBeforeChange(ParameterChange.ValueDomain, valueDomain))
				{
					listTexts = oldListTexts;
				}
				else
				{
					parameter.OnAfterChange(ParameterChange.ValueDomain);
				}
			}
		}
	}


	/// <summary>
	/// Clones the current value domain element
	/// </summary>
	/// <returns>Object as clone of current element</returns>
	public override System.Object Clone()
	{
		// The copy constructor copies the values deeply and the texts into a new array.
		return new ValueDomainExplicitList(this);
	}


	/// <summary>
	/// Retrieve the current object's properties.
	/// </summary>
	/// <param name="info">Serialisation information</param>
	/// <param name="context">Streaming context</param>
	[System.CLSCompliant(false)]
	public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
	{
		base.GetObjectData(info, context);
		// The names "Values" and "Texts" must match those read back in the serialisation
		// constructor.
		info.AddValue("Values", this.listValues);
		info.AddValue("Texts", this.listTexts);
	}

	/// <summary>
	/// Performs PRIROLOR specific XML serialization
	/// </summary>
	/// <param name="xmlTextWriter">The XML text writer to serialize</param>
	public override void BKXmlSerialize(System.Xml.XmlTextWriter xmlTextWriter)
	{
		base.BKXmlSerialize(xmlTextWriter);
		// Written after the base element, in the same order the XML constructor reads them.
		BKXmlSerializationUtil.WriteElementWithType(xmlTextWriter, "Values", listValues);
		BKXmlSerializationUtil.WriteElementWithType(xmlTextWriter, "Texts", listTexts);
	}

    /// <summary>
    /// Localize
    /// </summary>
    /// <param name="lm"></param>
    /// <param name="assembly"></param>
    /// <param name="contextName"></param>
    /// <param name="componentName"></param>
    /// <returns></returns>
    public override bool Localize(ILocalizationManager lm, Assembly assembly, string contextName, string componentName)
    {
        if (!base.Localize(lm, assembly, contextName, componentName))
            return false;

        if (!EnableLocalization)
            return true;

        int count = this.Size;
        // Lists larger than MaxListSize are left untranslated, but that is still reported as
        // success.
        if (count < 0 || count > valueDomain.MaxListSize)
            return true;

        // The invariant culture keeps resource names the same whatever the current culture is, for
        // example "Value1234" and "True".
        CultureInfo cultureInfo = CultureInfo.InvariantCulture;

        // Determine the type of parameter for which the explicit list is localised
        ParameterDataType dataType = valueDomain.DataType;

        // Determine the special cases
        bool isString = dataType == ParameterDataType.String;
        bool isBool = dataType == ParameterDataType.Boolean;
        bool isInteger = ParameterUtil.IsIntegralDataType(dataType);

        // Loop through all explicit list texts and
        // try to localize them
        for (int i = 0, l = listValues.Length; i < l; i++)
        {
            string text = null, resName = null, listName = null;

            if (isString)
            {
                // Assumes each list value is a string; any other type throws an
                // InvalidCastException here.
                listName = componentName + "." + (string)listValues[i];
            }
            else if (isBool)
            {
                // Assumes each list value is a bool; any other type throws an InvalidCastException
                // here.
                listName = componentName + "." + ((bool)listValues[i]).ToString(cultureInfo);
            }
            else if (isInteger)
            {
                // Generally, integer list values would not make any sense as a resource name.
                // A "Value" prefix is therefore used, the element must be in the
                // form "ComponentName.Value1234".
                listName = componentName + ".Value" + System.Convert.ToInt64(listValues[i]).ToString(cultureInfo);
            }

            if (listName != null)
            {
                resName = listName;
                text = lm.GetString(assembly, contextName, resName, null, null);
            }

            // Generic list index name
            if (text == null)
            {
                // Fallback by position, for example "Component.Entry2"; reordering the list
                // changes which resource each entry gets.
                resName = componentName + ".Entry" + i.ToString();
                text = lm.GetString(assembly, contextName, resName, null, null);
            }

            // If the some text was found replace the default text supplied
            if (text != null)
                listTexts[i] = text;

            // Also trace?
            if (resName != null && parameterLocalizeTrace.TraceVerbose)
                PRIROLOR.Platform.Tools.Debug.Trace("Parameter: '{0}'; Resource: '{1}'='{2}'",
                    valueDomain.Parameter != null ? valueDomain.Parameter.Name : "<Unknown>",
                    resName,
                    text != null ? text : "<Null>");
        }
        return true;
    }


	/// <summary>
	/// Compare the given object with the current one.
	/// </summary>
	/// <param name="obj">Object to be compared</param>
	/// <returns>Boolean value "true" indicating if the given object is the same, "false" if not</returns>
    public override bool Equals(Object obj)
	{
        // Compare base classes
        if (!base.Equals(obj))
            return false;

		// The base comparison has to reject other types first, or this cast throws.
		ValueDomainExplicitList cmpVDEL = (ValueDomainExplicitList) obj;

		// Compare explicit lists of values
		// Compare nulls
		if ((listValues == null) != (cmpVDEL.listValues == null))
			return false;
		// Both are not null compare if the lists are the same
		if (listValues != null && cmpVDEL.listValues != null)
		{
			// Compare sizes
			if (listValues.Length != cmpVDEL.listValues.Length)
				return false;
			// Compare each value
			for(int k=0; k < listValues.Length; k++)
			{
				if (! Object.Equals(listValues[k], cmpVDEL.listValues[k]))
					return false;
			}
		}

		// Compare explicit lists of texts
		// Compare nulls
		if ((listTexts == null) != (cmpVDEL.listTexts == null))
			return false;
		// Both are not null compare if the lists are the same
		if (listTexts != null && cmpVDEL.listTexts != null)
		{
			// Compare sizes
			if (listTexts.Length != cmpVDEL.listTexts.Length)
				return false;
			// Compare each text
			for(int k=0; k < listTexts.Length; k++)
			{
				// String != compares contents, so equal texts in different instances match.
				if (listTexts[k] != cmpVDEL.listTexts[k])
					return false;
			}
		}
		// Lists are equal, objects totally equal
		return true;
	}

	/// <summary>
	/// Generate hash code
	/// </summary>
	/// <returns></returns>
    public override int GetHashCode()
    {
        // Uses only the base state, so elements that differ only in their lists share a hash code,
        // which is consistent with Equals.
        return base.GetHashCode();
    }

	/// <summary>
	/// Default constructor.
	/// </summary>
		public ValueDomainExplicitList()
		{
			this.size = 0;
			this.min = null;	
			this.max = null;
			this.listValues = null;
			this.listTexts = null;
			this.continuous = false;
		}

	/// <summary>
	/// Create the value domain element.
	/// </summary>
	/// <param name="valueDomain"></param>
	/// <param name="name"></param>
	/// <param name="values"></param>
	public ValueDomainExplicitList(IValueDomain valueDomain, String name, 
		[System.CLSCompliant(false)] Object[] values): base (valueDomain, name, false)
    {
        if (values == null)
            throw new ArgumentNullException("values", "ValueDomainExplicitList constructor - the list of values cannot be 'null'");

		this.continuous = false;
        
		// Goes through the ListValues setter, so values are checked and copied, the bounds are set
		// and the parameter is notified.
		this.ListValues = values;
	}

	/// <summary>
	/// Copy constructor.
	/// </summary>
	/// <param name="element"></param>
	public ValueDomainExplicitList(ValueDomainExplicitList element): base(element)
	{
		// Copies through the properties; the bounds are worked out again by SetupList at the end
		// anyway.
		min = element.Min;
		max = element.Max;
		// Make a deep copy

		ParameterDataType dataType = valueDomain.DataType;
		// Assumes the source element has both arrays set; null arrays throw here.
		listValues = new object[element.listValues.Length];
		for(int k=0; k < element.listValues.Length; k++)
		{
			if (! ParameterUtil.IsValueAssignable(dataType, element.listValues[k]))
				throw new ArgumentOutOfRangeException("values", 
					$"ValueDomainExplicitList.ctor - {k} value '{element.listValues[k].ToString()}' is not valid for parameter data type: {dataType}");
			if (element.listValues[k] is ICloneable)
				listValues[k] = ((ICloneable)element.listValues[k]).Clone();
			else
				listValues[k] = element.listValues[k];
		}
		
		listTexts = new string[element.listTexts.Length];
		for(int k=0; k < element.listTexts.Length; k++)
		{
			listTexts[k] = element.listTexts[k];
		}
		SetupList();
	}


	/// <summary>
	/// Re-create the value domain from serialisation info.
	/// </summary>
	/// <param name="info">Serialisation information</param>
	/// <param name="context">Streaming context</param>
	public ValueDomainExplicitList(System.Runtime.Serialization.SerializationInfo info, 
		System.Runtime.Serialization.StreamingContext context): base (info, context)
	{
		// Only the arrays are restored here; size, min and max are not set up again in this
		// constructor.
		this.listValues = (object[]) info.GetValue("Values", ParameterUtil.typeVectorObject);
		this.listTexts	= (string[]) info.GetValue("Texts",  ParameterUtil.typeVectorString);
	}

	/// <summary>
	/// Create the value domain from an XML document.
	/// </summary>
	/// <param name="xmlReader"></param>
	public ValueDomainExplicitList(BKXmlTextReader xmlReader): base(xmlReader)
	{
		this.listValues = (object[])BKXmlSerializationUtil.ReadElementWithType(xmlReader, "Values");
		this.listTexts	= (string[])BKXmlSerializationUtil.ReadElementWithType(xmlReader, "Texts");
	}
	/// <summary>
	/// Setup the explicit list.
	/// </summary>
	protected virtual void SetupList()
	{
		if (listValues == null)
			return;

		// Size always follows the current array length here.
		size = listValues.Length;
		// Setup minimum and maximum
		min = null;
		max = null;

		bool cannotOrder = false;

		for(int i=0; i < size; i++)
		{
			object o = listValues[i];
			if (i==0)
				min = max = o;
			else
			{
				// A comparison that throws ArgumentException marks the type as unordered instead
				// of failing setup.
				try
				{
					if (ParameterUtil.Compare(valueDomain.DataType, min, o, "ValueDomainExplicitList.Min") > 0)
						min = o;
				}
				catch (ArgumentException)
				{
					cannotOrder = true;
				}
				try
				{
					if (ParameterUtil.Compare(valueDomain.DataType, max, o, "ValueDomainExplicitList.Max") < 0)
						max = o;
				}
				catch (ArgumentException)
				{
					cannotOrder = true;
				}
			}
		}
		// If any of the values cannot be compared using ordering (e.g. bitfields)
		// reset the min/max to be the first and last ones
		if (cannotOrder)
		{
			// Without an ordering, the first and last entries stand in as the bounds. Example: {B,
			// A, C} gives min B and max C.
			min = listValues[0];
			max = listValues[size-1];
		}
	}
}

}
