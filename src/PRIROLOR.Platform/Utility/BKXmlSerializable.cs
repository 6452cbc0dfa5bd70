/*
 * Declares COM-visible dual interfaces for writing an object as XML and for reading XML back into
 * an existing object, plus delegate shapes for per-type write and read hooks.
 */
using System.Xml;
namespace PRIROLOR.Platform.Utility
{
    [System.Runtime.InteropServices.GuidAttribute("0B791E93-ADC3-493b-AB3B-1A3B0D0EF615")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
    public interface IBKXmlSerializable
    {
        void BKXmlSerialize(System.Xml.XmlTextWriter xmlTextWriter);
    }
    [System.Runtime.InteropServices.GuidAttribute("17B3D630-400A-4d6b-99A3-67A8BDDDB9F4")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
    public interface IBKXmlDeserializableInPlace
    {
        /// <summary>
        /// Returns nothing, so the implementing object must fill its own state from the reader.
        /// </summary>
        void BKXmlDeserializeInPlace(BKXmlTextReader xmlTextReader);
    }
    /// <summary>
    /// Returns an object, so unlike the in-place interface it can hand back a new value.
    /// </summary>
    public delegate object BKXmlDeserializeTypeDelegate(BKXmlTextReader reader, string name, object content);
    public delegate void BKXmlSerializeTypeDelegate(XmlTextWriter writer, string name, object value);
}
