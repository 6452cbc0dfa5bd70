/*
 * A named formatter that turns a value into text with a format string and reads input text back
 * with a ParameterAdjust. It also reports which format strings it supports.
 */
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    [ComVisible(false)]
    public interface IValueFormat
    {
        string Name { get; set; }

        INamedFormatCollection NamedFormats { get; }

        object Parent { get; set; }

        string Format(object value, string fmt);

        /// <summary>
        /// Besides the result object, this returns both the formatted text and the formatted value
        /// through out parameters.
        /// </summary>
        object FormatInput(string text, string fmt, ParameterAdjust adjust, out string formattedText, out string formattedValue);

        bool SupportsFormatString(string fmt);
    }
}
