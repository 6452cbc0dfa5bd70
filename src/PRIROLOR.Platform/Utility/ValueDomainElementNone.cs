using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace PRIROLOR.Platform.Utility
{

/// <summary>
/// This class implements the value domain for no possible parameter values.
/// </summary>
[Serializable]
[ClassInterface(ClassInterfaceType.None)]
[ProgId("BKPlatform.ValueDomainElementNone")]
[Guid("FDA1C825-54FF-4c60-A4B8-371DA0B046B9")]
public class ValueDomainElementNone: ValueDomainExplicitList, IValueDomainElement
{
    /// <summary>
    /// All values allowed for this parameter.
    /// </summary>
    public override IValueDomainListCollection List
    {
        // Always an empty collection, so this element never offers a value and never needs
        // initialising.
        get
        {
			ValueDomainListCollection res = new ValueDomainListCollection();

			// This parameter can never have any values
			return res;
        }
    }

	/// <summary>
	/// Check if the given value exists.
	/// </summary>
	/// <param name="value">Value to be checked</param>
	/// <returns>
	/// Boolean value "true" if the value exists
	/// </returns>
	public override bool Exist(object value)
	{
		return false;
	}

	/// <summary>
	/// Check if the given text exists.
	/// </summary>
	/// <param name="text">Value to be checked</param>
	/// <returns>
	/// Boolean value "true" if the given text exists
	/// </returns>
	public override bool Exist(string text)
	{
		return false;
	}




	/// <summary>
	/// Obtain the textual representation of the current parameter value.
	/// The text is read from the explicit list or formatted if such text is not available.
	/// This implementation always returns an empty string.
	/// </summary>
	/// <param name="value">Parameter value</param>
	/// <returns>Empty string</returns>
	public override string Text(object value)
	{
		// Empty text instead of formatting, because no value belongs to this domain.
		return "";
	}

    /// <summary>
    /// The function is part of the service interface and should not and will not be used
    /// in this context. Use the "Text(object value)" function instead.
    /// </summary>
    /// <param name="text"></param>
    /// <returns>value interpreted from the given text, in this case always NULL</returns>
    public override object Value(string text)
    {
		// No text maps to a value here, so this never throws, unlike the base class.
		return null;
    }

	/// <summary>
	/// Validate the current value.
	/// </summary>
	/// <param name="value">Value to be validated</param>
	/// <returns>Boolean value indicating whether the value is valid or not</returns>
    public override bool Validate(object value)
    {
        return false;
	}

	/// <summary>
	/// Validate the current value.
	/// </summary>
	/// <param name="value">Value to be validated</param>
	/// <param name="message">Descriptive text explaining 'result'</param>
	/// <returns>Boolean value indicating whether the value is valid or not</returns>
	public override bool Validate(object value, out string message)
	{
		// Unlike the base class, this gives a reason, since every value is rejected.
		message="No valid values at all";
		return false;
	}



	/// <summary>
	/// Clones the current value domain element
	/// </summary>
	/// <returns>Object as clone of current element</returns>
	public override System.Object Clone()
	{
		return new ValueDomainElementNone(this);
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
	/// Compare the given object with the current one.
	/// </summary>
	/// <param name="obj">Object to be compared</param>
	/// <returns>Boolean value "true" indicating if the given object is the same, "false" if not</returns>
    public override bool Equals(Object obj)
	{
        // Compare base classes
        if (!base.Equals(obj))
            return false;

		// The cast only checks the type; there is no further state to compare.
		ValueDomainElementNone cmpVDEN = (ValueDomainElementNone) obj;

		// Lists are equal, objects totally equal
		return true;
	}

	/// <summary>
	/// Generate hash code
	/// </summary>
	/// <returns></returns>
    public override int GetHashCode()
    {
        return base.GetHashCode();
    }


	/// <summary>
	/// Default constructor.
	/// </summary>
	public ValueDomainElementNone(): base()
	{
		// No limits!
		this.continuous = false;
		// Size is forced to 0 after the base constructor, so any loop over size does nothing.
		this.size = 0;
	}

	/// <summary>
	/// Create the value domain element.
	/// </summary>
	/// <param name="valueDomain"></param>
	/// <param name="name"></param>
	public ValueDomainElementNone(IValueDomain valueDomain, String name): base (valueDomain, name, new object[0])
	{
		// No limits!
		this.continuous = false;
		// The base constructor sets up an empty list; setting size again keeps the element empty
		// in any case.
		this.size = 0;
	}

	/// <summary>
	/// Copy constructor.
	/// </summary>
	/// <param name="element"></param>
	public ValueDomainElementNone(ValueDomainElementNone element): base(element)
	{
		this.continuous = false;
		// The copy keeps the copied arrays, but size 0 still hides them from every lookup.
		this.size = 0;
	}


	/// <summary>
	/// Re-create the value domain from serialisation info.
	/// </summary>
	/// <param name="info">Serialisation information</param>
	/// <param name="context">Streaming context</param>
	public ValueDomainElementNone(System.Runtime.Serialization.SerializationInfo info, 
		System.Runtime.Serialization.StreamingContext context): base (info, context)
	{
		this.continuous = false;
		// Serialised arrays may not be empty, but size 0 keeps the element empty.
		this.size = 0;
	}

	/// <summary>
	/// Create the value domain from an XML document.
	/// </summary>
	/// <param name="xmlReader"></param>
	public ValueDomainElementNone(BKXmlTextReader xmlReader): base(xmlReader)
	{
		this.continuous = false;
		this.size = 0;
	}
}

}
