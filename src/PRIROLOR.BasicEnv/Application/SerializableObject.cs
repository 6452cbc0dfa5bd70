/*
 * Base for objects read back from XML one element at a time. ParseObject keeps reading nodes,
 * hands each start element to the subclass's ParseElement, and stops at the end element named
 * elementString. ParseNode reads one text value or returns "Undefined"; in that case it sets
 * skipRead so that ParseObject reuses the node just read instead of stepping past it.
 */
using System.Xml;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;



namespace PRIROLOR.BasicEnv.Application
{
	public abstract class SerializableObject: PRIROLOR.Platform.Utility.IBKXmlSerializable
	{
		public abstract void BKXmlSerialize(System.Xml.XmlTextWriter xmlTextWriter);
		protected abstract void ParseElement(BKXmlTextReader xmlReader);
		private bool skipRead = false;


		protected SerializableObject ()
		{
		}	
		
		
		
		protected virtual void ParseObject(BKXmlTextReader xmlReader, string elementString)
		{
			bool endParse = false;
			
			while (endParse == false)
			{
                if (skipRead == false)
                {
				    xmlReader.Read();
				}
				skipRead = false;
				
				switch (xmlReader.NodeType)
				{
					case XmlNodeType.Element:
						string name = xmlReader.Name;
						ParseElement(xmlReader);
						
						// When ParseElement left the reader on a node with another name, that node
						// is tested against elementString here, because the next Read would step
						// past it.
						if (name != xmlReader.Name)
						{
							endParse = (xmlReader.Name == elementString);
						}
						break;
						
					case XmlNodeType.EndElement:
						endParse = (xmlReader.Name==elementString);
						break;
				} 
			}
		}		



		protected string ParseNode(BKXmlTextReader xmlReader)
		{
			xmlReader.Read();	

			if (xmlReader.NodeType == XmlNodeType.Text)
			{
				return xmlReader.Value;
			}					
				
			skipRead = true;	
			return "Undefined";
		}
	}
}
