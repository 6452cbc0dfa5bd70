/*
 * Holds one annotation's name, type, description and value strings. An annotation is built either
 * from given values or by reading the child elements of an enclosing XML element, and it is
 * written back as those same child elements. The value constructor and any setter that changes a
 * field set a dirty flag, and reading or serializing clears it.
 */
namespace PRIROLOR.Platform.Storage
{
	using System.Xml;
	using PRIROLOR.Platform.Utility;

	public class DiskAnnotation  : IStorageAnnotation, IBKXmlSerializable
	{
		private string name;
		private string type;
		private string description;
		private string val;
		private bool isDirty;

		public DiskAnnotation(string name, string type, string description, string val)
		{
			this.name = name;
			this.type = type;
			this.description = description;
			this.val = val;

			// mark it dirty
			isDirty = true;
		}

		public DiskAnnotation(BKXmlTextReader xmlTextReader)
		{
			// The reader must already sit on the enclosing start element; the loop stops when that
			// element's end tag brings nest back to zero, which leaves the reader on that end tag.
			int nest = 1; // the top level has already been read
			while (nest > 0 && xmlTextReader.Read()) {
				// identify the type of line
				switch(xmlTextReader.NodeType) {
				case XmlNodeType.Element:
					if (!xmlTextReader.IsEmptyElement)
						nest += 1;

					switch(xmlTextReader.Name) {

					case "Name":	xmlTextReader.Read();
									if (xmlTextReader.NodeType == XmlNodeType.Text)
										name = xmlTextReader.Value;
									break;

					case "Type":	xmlTextReader.Read();
									if (xmlTextReader.NodeType == XmlNodeType.Text)
										type = xmlTextReader.Value;
									break;

					case "Description":	xmlTextReader.Read();
										if (xmlTextReader.NodeType == XmlNodeType.Text)
											description = xmlTextReader.Value;
										break;

					case "Value":	xmlTextReader.Read();
									if (xmlTextReader.NodeType == XmlNodeType.Text)
										val = xmlTextReader.Value;
										break;

					default:
						break;
					}

					// For an element with no text, such as <Name></Name>, the inner Read lands on
					// its end tag, so nest is lowered here; otherwise the loop would run past the
					// enclosing element.
					if (xmlTextReader.NodeType == XmlNodeType.EndElement)
						nest -= 1;

					break;

				case XmlNodeType.EndElement:
					nest -= 1;
					break;

				default:
					break;
				}
			}

			// mark it clean
			isDirty = false;
		}

		/// <summary>
		/// Writes only child elements, so the enclosing element must be opened and closed around
		/// this call; Name is always written, and the other three only when they are non-null.
		/// </summary>
		public void BKXmlSerialize(XmlTextWriter xmlWriter)
		{
			// write the new node
			xmlWriter.WriteStartElement("Name");
			xmlWriter.WriteString(name);
			xmlWriter.WriteEndElement();
			if (type != null) {
				xmlWriter.WriteStartElement("Type");
				xmlWriter.WriteString(type);
				xmlWriter.WriteEndElement();
			}
			if (description != null) {
				xmlWriter.WriteStartElement("Description");
				xmlWriter.WriteString(description);
				xmlWriter.WriteEndElement();
			}
			if (val != null) {
				xmlWriter.WriteStartElement("Value");
				xmlWriter.WriteString(val);
				xmlWriter.WriteEndElement();
			}

			isDirty = false;
		}

		// ***************************************************************************
		// Accessors for IStorageAnnotation
		// ***************************************************************************
		public string Name {
			get {
				return name;
			}

			set {
				// The flag is set only on an actual change; setting a field back to its saved
				// value does not clear it.
				if (name != value)
					isDirty = true;
				name = value;
			}
		}

		public string Type {
			get {
				return type;
			}

			set {
				if (type != value)
					isDirty = true;
				type = value;
			}
		}

		public string Description {
			get {
				return description;
			}

			set {
				if (description != value)
					isDirty = true;
				description = value;
			}
		}

		public string Value {
			get {
				return val;
			}

			set {
				if (val != value)
					isDirty = true;
				val = value;
			}
		}

		public bool Dirty {
			get {
				return isDirty;
			}
		}
	}
}
