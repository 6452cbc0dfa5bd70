/*
 * One building block of a value domain; the interval, list, explicit list, stepped list and
 * function interfaces all extend it. It owns list records, tests whether a value or text exists,
 * finds values, converts between text and value, and validates the same primitive types as
 * IValueDomain.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    [GuidAttribute("EAB23B7C-E2FE-4326-AE0D-E2373FAE849A")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IValueDomainElement
    {
        bool Continuous { get; set; }
        bool EnableLocalization { get; set; }
        IValueDomainListCollection List { get; }
        string Name { get; set; }
        int Size { get; }
        /// <summary>
        /// Settable link back to the owning IValueDomain.
        /// </summary>
        IValueDomain ValueDomain { get; set; }
        bool Exist(object value);
        bool Exist(string text);
        object Find(object value);
        /// <summary>
        /// This overload adds a ParameterAdjust argument taking Up, Down or Nearest.
        /// </summary>
        object Find(object value, ParameterAdjust adjust);
        object Find(string text);
        void SetupElement();
        string Text(object value);
        object Value(string text);
        bool Validate(object value);
        bool Validate(object value, out string message);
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
