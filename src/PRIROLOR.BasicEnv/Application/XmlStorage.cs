/*
 * Captures an XML fragment as a tree of element names and text and writes it back out. Each node
 * lists its text strings and child nodes in document order. A nameless root made by the default
 * constructor only gathers children.
 */
using System;
using System.Xml;
using System.Collections;
using PRIROLOR.Platform.Utility;


namespace PRIROLOR.BasicEnv.Application
{
	internal class XmlStorage
	{
		private	string name = null;
		private ArrayList list = new ArrayList();

		#region Constructor

		public XmlStorage()
		{
			name = null;
		}
		#endregion

		#region Read/Write

		/// <summary>
		/// Expects the reader to be just past the start tag of name and consumes up to its matching
		/// end tag. Example: "&lt;a&gt;x&lt;b&gt;y&lt;/b&gt;&lt;/a&gt;" yields a node holding "x"
		/// and a child b that holds "y".
		/// </summary>
		public XmlStorage(string name, BKXmlTextReader reader)
		{
			this.name = name;
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						// Empty elements such as <c/> are dropped entirely; attributes, comments
						// and whitespace are not kept.
						if (!reader.IsEmptyElement)
						{
							XmlStorage element = new XmlStorage(reader.Name, reader);
							list.Add(element);
						}
						break;
					case XmlNodeType.Text:
						list.Add(reader.Value);
						break;
					case XmlNodeType.Attribute:
						break;
					case XmlNodeType.EndElement:
						return;
				}
			}
		}

		/// <summary>
		/// Appends a child parsed by the recursive constructor, so one root can gather several
		/// fragments.
		/// </summary>
		public void Read(string name, BKXmlTextReader reader)
		{
			XmlStorage xmlStorage = new XmlStorage(name, reader);
			list.Add(xmlStorage);
		}

		public void Write(XmlTextWriter writer)
		{
			// A nameless node writes only its children, so the default-constructed root adds no
			// wrapper element.
			if (this.name != null)
				writer.WriteStartElement(this.name);
			for (int i = list.Count, j = 0; j < i; j ++)
			{
				object o = list[j];
				if (o is string)
					writer.WriteString((string)o);
				else if (o is XmlStorage)
				{
					XmlStorage xmlStorage = (XmlStorage)o;
					xmlStorage.Write(writer);
				}
				else
					throw new InvalidOperationException("XmlStorage: Unknown element type");
			}
			if (this.name != null)
				writer.WriteEndElement();
		}
		#endregion
	}
}
