using System;
using System.Reflection;
using System.Globalization;
using System.Xml;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.ComponentModel;


namespace PRIROLOR.Platform.Utility
{
/// <summary>
/// This class implements the value domain that has an explicit list
/// of all possible values. This service is intended for integer parameters.
/// </summary>
[Serializable]
[ClassInterface(ClassInterfaceType.None)]
[ProgId("BKPlatform.ValueDomainElementList")]
[Guid("3C72EBC9-161E-4a50-989C-9C19C0AE4F7E")]
public class ValueDomainEnumList: ValueDomainExplicitList
{
    /// <summary>
    /// Private list storing all possible values as "Int64" numbers
    /// </summary>
    protected long[] listLongValues;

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
			throw new InvalidOperationException("The ValueDomainEnumList object has not been properly initialised");

		// For integer data types the validation is easy: simply range check
		if (! ParameterUtil.IsValueInDataTypeRange(valueDomain.DataType, value))
			return false;
		// Simply convert the value into long and compare against all defined
		// values (as longs) that avoids using Compare
		long longValue = ParameterUtil.ValueToInt64(value);
		for(int i=0; i < size; i++)
		{
			// Compares as Int64, so the same number in a boxed int and in an enum matches, unlike
			// Equals in the base class.
			if (listLongValues[i] == longValue)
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
	/// The function checks whether the given value exists in the explicit
	/// list of possible values.
	/// </summary>
	/// <param name="value">Value to be verifed</param>
	/// <returns>Value read from explicit list or 'null' if value doesn't exist</returns>
	public override object Find(object value)
	{
		if (! IsObjectInitialised())
			throw new InvalidOperationException("The ValueDomainEnumList object has not been properly initialised");

		// For integer data types the searching is easy: simply check the range
		if (! ParameterUtil.IsValueInDataTypeRange(valueDomain.DataType, value))
			return null;
		// Simply convert the value into long and compare against all defined values (as longs)
		long longValue = ParameterUtil.ValueToInt64(value);
		for(int i=0; i < size; i++)
		{
			// Returns the stored list object, not the argument, so the caller gets the list's own
			// type.
			if (listLongValues[i] == longValue)
				// Value has been found
				return listValues[i];
		}
		// Value not found
		return null;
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

		// Check whether the type is correct
		if (! ParameterUtil.IsValueInDataTypeRange(valueDomain.DataType, value))
			return null;

		long longValue = ParameterUtil.ValueToInt64(value);
		for(int i=0; i < size; i++)
		{
			if (listLongValues[i] == longValue)
			{
				// A matching entry without its own text falls through to generic formatting.
				if (listTexts[i] == null) break;
				return listTexts[i];
			}
		}
		// Return generic representation
		return valueDomain.Format(value);
	}

	/// <summary>
	/// Clones the current value domain element
	/// </summary>
	/// <returns>Object as clone of current element</returns>
	public override System.Object Clone()
	{
		return new ValueDomainEnumList(this);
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
	}

	/// <summary>
	/// Performs PRIROLOR specific XML serialization
	/// </summary>
	/// <param name="xmlTextWriter">The XML text writer to serialize</param>
	public override void BKXmlSerialize(System.Xml.XmlTextWriter xmlTextWriter)
	{
		base.BKXmlSerialize(xmlTextWriter);
	}

	/// <summary>
	/// Translate the list of texts into natural language
	/// </summary>
	/// <param name="lm">Localization manager</param>
	/// <param name="assembly">Current assembly or 'null' for automatic match</param>
	/// <param name="contextName">Context name; this is most optional</param>
	/// <param name="componentName">Component type to be localized. The resource ID is from that and the list value</param>
	/// <returns>Boolean value indiating if the service could be localized or not.</returns>
	public override bool Localize(ILocalizationManager lm, Assembly assembly, string contextName, string componentName)
	{
		// Check the base class's services first
		if (!base.Localize(lm,assembly,contextName,componentName))
			return false;
		
		int count = this.Size;
		if (count < 0 || count > valueDomain.MaxListSize)
			return true;

		// The resource name is the component name and the value in general format. Example: value
		// 3 gives "Component.3". No ".Value" prefix and no Entry fallback here.
		for (int i=0, l=listValues.Length; i < l; i++)
		{
			// Resource name from the list value
			string text_value = String.Format(CultureInfo.InvariantCulture,"{0:G}", listValues[i]);
			string resName = componentName + "." + text_value;
			// Runs after the base Localize, so a text found here replaces one set by the base.
			string text = lm.GetString(assembly, contextName, resName, null, null );
			
			// If the some text was found replace the default text supplied
			if (text != null)
				listTexts[i] = text;
            
			// Also trace?
			if (parameterLocalizeTrace.TraceVerbose)
                PRIROLOR.Platform.Tools.Debug.Trace( "Parameter: '{0}'; Resource: '{1}'='{2}'",
					valueDomain.Parameter != null ? valueDomain.Parameter.Name : "<Unknown>",
					resName,
					text != null ? text : "<Null>");
		}
		return true;
	}

    /// <summary>
    /// Returns whether the given data type is allowed for a
    /// specific value domain element.
    /// </summary>
    /// <param name="dataType">Value domain data type</param>
    /// <returns>Boolean value indicating whether the data type is allowed</returns>
    public static bool IsDataTypeValid(ParameterDataType dataType)
    {
        // Only the enum data type is allowed for enum lists
        switch (dataType)
        {
            case ParameterDataType.Enum :
                // Only ENUM is accepted; integer types must use the general explicit list.
                return true;
            default :
                return false;
        }
    }


	/// <summary>
	/// Default constructor for the serialisation.
	/// </summary>
	public ValueDomainEnumList()
	{
		this.size = 0;
		this.min = null;	
		this.max = null;
		this.listValues = null;
		this.continuous = false;
	}

	/// <summary>
	/// Create the value domain element.
	/// </summary>
	/// <param name="valueDomain"></param>
	/// <param name="name"></param>
	/// <param name="values"></param>
    public ValueDomainEnumList(IValueDomain valueDomain, String name, 
		[CLSCompliant(false)] Object[] values): base (valueDomain, name, values)
    {

		// Also actually check that the creation of the list is specific corresponding to
		// the value domain type.
		if (values == null)
			throw new ArgumentNullException("values", "ValueDomainEnumList constructor - the list of values cannot be 'null'");

		// Check that the data type is valid for such list
		if (! IsDataTypeValid(valueDomain.DataType))
			throw new ArgumentOutOfRangeException("DataType", "The data type for an enum list must be 'Enum'");
	}

	/// <summary>
	/// Copy constructor.
	/// </summary>
	/// <param name="element"></param>
	public ValueDomainEnumList(ValueDomainEnumList element): base(element)
	{
	}

	/// <summary>
	/// Re-create the value domain from serialisation info.
	/// </summary>
	/// <param name="info">Serialisation information</param>
	/// <param name="context">Streaming context</param>
	public ValueDomainEnumList(System.Runtime.Serialization.SerializationInfo info, 
		System.Runtime.Serialization.StreamingContext context): base (info, context)
	{
	}

	/// <summary>
	/// Create the value domain from an XML document.
	/// </summary>
	/// <param name="xmlReader"></param>
	public ValueDomainEnumList(BKXmlTextReader xmlReader): base(xmlReader) 
	{
	}


	/// <summary>
	/// Setup the integer explict list.
	/// </summary>
	protected override void SetupList()
	{
		if (listValues == null)
			return;

		size = listValues.Length;
		// Create an long list to allow a (probably) faster lookup
		listLongValues = new long[size];
		// Setup minimum and maximum
		min = null;
		max = null;

		for(int i=0; i < size; i++)
		{
			// Convert.ToInt64 throws for values that are not numeric or do not fit in Int64, such
			// as a UInt64 above Int64.MaxValue.
			long longValue = listLongValues[i] = Convert.ToInt64(listValues[i]);

			if (i==0)
				this.min = this.max = listValues[i];
			else 
			{
				// Bounds keep the original list objects, compared by their Int64 value, so Min and
				// Max return values of the list's own type.
				if (Convert.ToInt64(this.min) > longValue) this.min = listValues[i];
				if (Convert.ToInt64(this.max) < longValue) this.max = listValues[i];
			}
		}
	}
}  // class
} // namespace
