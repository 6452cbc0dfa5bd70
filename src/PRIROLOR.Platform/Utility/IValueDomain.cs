/*
 * Defines the valid values of a parameter from a data type, a collection of domain elements, list
 * views, units and formats. It converts between text and value, finds values, and validates
 * through overloads for each common primitive type, each with a variant that also returns a
 * message.
 */
using System;
using System.Runtime.InteropServices;
using PRIROLOR.Platform.Presentation;

namespace PRIROLOR.Platform.Utility
{
    [GuidAttribute("A0BB1E5B-E372-4735-AD08-6218283A0788")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IValueDomain
    {
        bool AnyValueIsValid { get; set; }
        ParameterDataType DataType { get; set; }
        IValueDomainElementCollection Elements { get; }
        bool EnableLocalization { get; set; }
        string FormatOutput { get; set; }
        string FormatInput { get; set; }
        /// <summary>
        /// List and ListSorted are two views of the same record type; ListSize is read-only while
        /// MaxListSize is settable.
        /// </summary>
        IValueDomainListCollection List { get; }
        int ListSize { get; }
        IValueDomainListCollection ListSorted { get; }
        int MaxListSize { get; set; }
        INamedFormatCollection NamedFormats { get; }
        IParameter Parameter { get; set; }
        int SizeOfDataType { get; }
        Type Type { get; set; }
        IUnit Unit { get; set; }
        IUnit UnitOutput { get; set; }
        IValueFormatCollection ValueFormats { get; }

        void ClearCache();
        object Find(object value);
        /// <summary>
        /// One Format form takes an explicit format string; FormatOutput and FormatInput hold the
        /// domain's own settable format strings.
        /// </summary>
        string Format(object value);
        string Format(string format, object value);
        /// <summary>
        /// Text and Value convert in opposite directions, from object to text and from text to
        /// object.
        /// </summary>
        string Text(object value);
        object Value(string text);
        bool Validate(object value);
        bool Validate(object value, out string message);
        /// <summary>
        /// The typed overloads take primitives directly, so callers avoid boxing them into the
        /// object overload.
        /// </summary>
        bool Validate(bool value);
        bool Validate(bool value, out string message);
        bool Validate(Int16 value);
        bool Validate(Int16 value, out string message);
        bool Validate(Int32 value);
        bool Validate(Int32 value, out string message);
        bool Validate(Int64 value);
        bool Validate(Int64 value, out string message);
        bool Validate(float value);
        bool Validate(float value, out string message);
        bool Validate(double value);
        bool Validate(double value, out string message);
        bool Validate(string value);
        bool Validate(string value, out string message);
    }
}
