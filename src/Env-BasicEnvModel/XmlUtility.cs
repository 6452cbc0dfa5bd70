/*
 * Reads typed values from named attributes of an XmlNode and writes values back as attribute text.
 * Readers convert with System.Convert and writers use each value's ToString, both under the
 * current culture, so numbers written and read under the same culture round-trip. For a missing
 * attribute the collection lookup returns null, so every reader then throws
 * NullReferenceException.
 */
using System;
using System.Xml;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	#region XmlUtility class

	public static class XmlUtility
	{
		#region Members for read

		/// <summary>
		/// The text must be True or False in any letter case, which is what bool.ToString writes.
		/// </summary>
		public static bool GetAttributeBool(XmlNode node, string name)
		{
			return Convert.ToBoolean(node.Attributes[name].Value);
		}

		/// <summary>
		/// This throws OverflowException for numbers outside 0 to 255 and FormatException for text
		/// that is not a number.
		/// </summary>
		public static byte GetAttributeByte(XmlNode node, string name)
		{
			return Convert.ToByte(node.Attributes[name].Value);
		}

		public static char GetAttributeChar(XmlNode node, string name)
		{
			// The attribute text must be exactly one character long.
			return Convert.ToChar(node.Attributes[name].Value);
		}

		public static short GetAttributeShort(XmlNode node, string name)
		{
			return Convert.ToInt16(node.Attributes[name].Value);
		}

		public static int GetAttributeInt(XmlNode node, string name)
		{
			return Convert.ToInt32(node.Attributes[name].Value);
		}

		public static float GetAttributeFloat(XmlNode node, string name)
		{
			// The decimal separator is taken from the current culture, matching the float writer.
			return Convert.ToSingle(node.Attributes[name].Value);
		}

		public static double GetAttributeDouble(XmlNode node, string name)
		{
			return Convert.ToDouble(node.Attributes[name].Value);
		}

		public static string GetAttributeString(XmlNode node, string name)
		{
			return node.Attributes[name].Value;
		}

		#endregion

		#region Members for write

		/// <summary>
		/// The attribute is created by document, which must be the node's owner document, or Append
		/// rejects it. document is passed by ref but never reassigned. If an attribute with this
		/// name already exists on the node, Append replaces it.
		/// </summary>
		public static void CreateAttribute(XmlNode node, string name, bool value, ref XmlDocument document)
		{
			XmlAttribute attribute = document.CreateAttribute(name);
			attribute.Value = value.ToString();
			node.Attributes.Append(attribute);
		}

		public static void CreateAttribute(XmlNode node, string name, byte value, ref XmlDocument document)
		{
			XmlAttribute attribute = document.CreateAttribute(name);
			attribute.Value = value.ToString();
			node.Attributes.Append(attribute);
		}

		public static void CreateAttribute(XmlNode node, string name, char value, ref XmlDocument document)
		{
			XmlAttribute attribute = document.CreateAttribute(name);
			attribute.Value = value.ToString();
			node.Attributes.Append(attribute);
		}

		public static void CreateAttribute(XmlNode node, string name, short value, ref XmlDocument document)
		{
			XmlAttribute attribute = document.CreateAttribute(name);
			attribute.Value = value.ToString();
			node.Attributes.Append(attribute);
		}

		public static void CreateAttribute(XmlNode node, string name, int value, ref XmlDocument document)
		{
			XmlAttribute attribute = document.CreateAttribute(name);
			attribute.Value = value.ToString();
			node.Attributes.Append(attribute);
		}

		public static void CreateAttribute(XmlNode node, string name, long value, ref XmlDocument document)
		{
			XmlAttribute attribute = document.CreateAttribute(name);
			attribute.Value = value.ToString();
			node.Attributes.Append(attribute);
		}

		/// <summary>
		/// ToString uses the current culture's decimal separator, so GetAttributeFloat must read
		/// under that same culture.
		/// </summary>
		public static void CreateAttribute(XmlNode node, string name, float value, ref XmlDocument document)
		{
			XmlAttribute attribute = document.CreateAttribute(name);
			attribute.Value = value.ToString();
			node.Attributes.Append(attribute);
		}

		public static void CreateAttribute(XmlNode node, string name, double value, ref XmlDocument document)
		{
			XmlAttribute attribute = document.CreateAttribute(name);
			attribute.Value = value.ToString();
			node.Attributes.Append(attribute);
		}

		/// <summary>
		/// The text is stored as given, with no conversion, and GetAttributeString returns it
		/// unchanged.
		/// </summary>
		public static void CreateAttribute(XmlNode node, string name, string value, ref XmlDocument document)
		{
			XmlAttribute attribute = document.CreateAttribute(name);
			attribute.Value = value;
			node.Attributes.Append(attribute);
		}

		#endregion
	}

	#endregion
}
