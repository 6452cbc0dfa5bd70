/*
 * Holds one annotation's name, type, description and value, and moves them to and from XML child
 * elements of an Annotation element. The caller writes and consumes the enclosing Annotation tag;
 * this class handles only its children. A dirty flag is set on creation from values and by any
 * setter that changes a field. Loading from XML or serializing clears it.
 */
using System;
using System.Xml;

using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Storage
{
	public class DiskAnnotation : IStorageAnnotation, IBKXmlSerializable
	{
		private string name;
		private string type;
		private string description;
		private string val;
		private bool isDirty;

		public DiskAnnotation(string name,string type,string description, string val)
		{
			this.name = name;
			this.type = type;
			this.description = description;
			this.val = val;
			isDirty = true;
		}

		/// <summary>
		/// Construct a DiskAnnotation from an already defined xmlTextReader
		/// </summary>
		/// <param name="xmlTextReader"></param>
		public DiskAnnotation(BKXmlTextReader xmlTextReader)
		{
			// Starts at depth 1 because the reader is expected to sit on the Annotation start tag,
			// and the loop ends after reading its end tag. For example,
			// <Annotation><Name>x</Name></Annotation> goes 1, 2, 1, 0.
			int depth = 1;
			while (depth>0 && xmlTextReader.Read())
			{
				switch(xmlTextReader.NodeType)
				{
					case XmlNodeType.Element:
						if (!xmlTextReader.IsEmptyElement)
							depth++;

						string name = xmlTextReader.Name;
						switch(name)
						{
							case "Name":
								xmlTextReader.Read();
								if (xmlTextReader.NodeType == XmlNodeType.Text)
									this.name = xmlTextReader.Value;
								break;


							case "Type":
								xmlTextReader.Read();
								if (xmlTextReader.NodeType == XmlNodeType.Text)
									this.type = xmlTextReader.Value;
								break;

							case "Description":
								xmlTextReader.Read();
								if (xmlTextReader.NodeType == XmlNodeType.Text)
									this.description = xmlTextReader.Value;
								break;

							case "Value":
								xmlTextReader.Read();
								if (xmlTextReader.NodeType == XmlNodeType.Text)
									this.val = xmlTextReader.Value;
								break;
						}

						// If the element was written as <Name></Name>, the extra Read already
						// landed on its end tag, which the loop will not see again, so depth is
						// lowered here.
						if (xmlTextReader.NodeType == XmlNodeType.EndElement)
							depth--;
						break;

					case XmlNodeType.EndElement:
						depth--;
						break;
					default:
						break;
				}
			}
			isDirty = false;
		}

		public void BKXmlSerialize(XmlTextWriter xmlWriter)
		{
			// Name is always written. Null type, description or value are left out and so read
			// back as null.
			xmlWriter.WriteStartElement("Name");
			xmlWriter.WriteString(name);
			xmlWriter.WriteEndElement();

			if (type != null)
			{
				xmlWriter.WriteStartElement("Type");
				xmlWriter.WriteString(type);
				xmlWriter.WriteEndElement();
			}

			if (description != null)
			{
				xmlWriter.WriteStartElement("Description");
				xmlWriter.WriteString(description);
				xmlWriter.WriteEndElement();
			}

			if (val != null)
			{
				xmlWriter.WriteStartElement("Value");
				xmlWriter.WriteString(val);
				xmlWriter.WriteEndElement();
			}

			isDirty = false;
		}

		public string Name
		{
			get
			{ return name; }
			set
			{ if (name != value)
				isDirty = true;
				name = value; }
		}

		public string Type
		{
			get
			{ return type; }
			set
			{ if (type != value)
				isDirty = true;
				type = value; }
		}

		public string Description
		{
			get
			{ return description; }
			set
			{ if (description != value)
				isDirty = true;
				description = value; }
		}

		public string Value
		{
			get
			{ return val; }
			set
			{ if (val != value)
				isDirty = true;
				val = value; }
		}

		public bool Dirty
		{
			get
			{ return isDirty; }
		}
	}
}
