/*
 * Records which parameter group is selectable and which groups are selected, and writes and reads
 * that choice as a ParameterSelection XML element. One constructor selects every given group
 * directly, while another restores the choice by parsing XML and resolving each stored name
 * against the supplied group list. Selectable is matched by Name, and Selection by LocalName when
 * the group has one or by Name otherwise. Serialization writes the same kind of name back, so with
 * the same group list a written selection parses to the same groups.
 */
using System;
using System.Collections;
using System.Xml;

using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
	public class ParameterSelection : SerializableObject 
	{
		private string selectable;
		private string selection;
		public ArrayList selectionCollections;
		private ArrayList parameterGroups;
		public UserInterfaceParameterCollection collection;
		[CLSCompliant(false)]
		private IModel model;
		/// <summary>
		/// When false, BKXmlSerialize writes nothing at all; only the write-only Serialize property
		/// changes it.
		/// </summary>
		private bool serialize = true;

		public ParameterSelection( UserInterfaceParameterCollection collection, ArrayList parameterGroups, IModel model)
		{
			this.parameterGroups = parameterGroups;
			this.selectionCollections = new ArrayList();
			this.model = model;
			this.collection = collection;
			int count = parameterGroups.Count;
			for ( int i = 0; i < count ; i++)
				selectionCollections.Add((UserInterfaceParameterCollection)parameterGroups[i]);
		}

		public ParameterSelection(BKXmlTextReader xmlReader, ArrayList parameterGroups, IModel model)
		{
			// parameterGroups must be assigned before ParseObject, since ParseElement looks up
			// every parsed name in it.
			this.parameterGroups = parameterGroups;
			this.selectionCollections = new ArrayList();
			this.model = model;

			ParseObject(xmlReader, "ParameterSelection");
		}

		public ParameterSelection()
		{
		}

		public bool Serialize
		{
			set {serialize = value;}
		}

		#region SerializableObject methods
		protected override void ParseElement(BKXmlTextReader xmlReader)
		{
			string tag = xmlReader.Name;
			int count;
			switch (tag)
			{
				// Takes the first group whose Name equals the text; an unknown name throws, and
				// the found group is marked InUse.
				case "Selectable":
					bool found = false;
					int index = 0;
					selectable = ParseNode(xmlReader);
					count = parameterGroups.Count;
					for (int i = 0 ; i < count ; i++)
					{
						if (((UserInterfaceParameterCollection)parameterGroups[i]).Name == selectable)
						{
							found = true;
							index = i;
							break;
						}
					}
					if (!found)
						throw new InvalidOperationException(string.Format("{0} not found", selectable));
					this.collection = (UserInterfaceParameterCollection)parameterGroups[index];
					this.collection.InUse = true;
					break;
				// Adds at most one group per Selection element: the first whose LocalName (or
				// Name, if unlocalized) matches. A name with no match is skipped without error.
				case "Selection":
					selection = ParseNode(xmlReader);
					count = parameterGroups.Count;
					found = false;
					for (int i = 0 ; i < count ; i++)
					{
						if (((UserInterfaceParameterCollection)parameterGroups[i]).LocalName != null)
						{
							if (((UserInterfaceParameterCollection)parameterGroups[i]).LocalName == selection)
								found = true;
						}
						else// name is not localized
						{
							if (((UserInterfaceParameterCollection)parameterGroups[i]).Name == selection)
								found = true;
						}
						if (found)
						{
							this.selectionCollections.Add((UserInterfaceParameterCollection)parameterGroups[i]);
							break;
						}
					}
					break;
			}
		}
		#endregion

		public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
		{
			if (serialize)
			{
				xmlTextWriter.WriteStartElement("ParameterSelection");
				xmlTextWriter.WriteStartElement("Selectable");
				// selectable is set only by parsing, so an object built from a group collection
				// writes the Name of that collection instead.
				xmlTextWriter.WriteString(selectable == null && collection != null ? collection.Name : selectable);
				xmlTextWriter.WriteEndElement();
				// Writes one Selection element per selected group, preferring LocalName so that
				// ParseElement's matching rule finds the group again.
				int count = selectionCollections.Count;
				for (int i = 0 ; i < count ; i++)
				{
					xmlTextWriter.WriteStartElement("Selection");
					if (((UserInterfaceParameterCollection)selectionCollections[i]).LocalName != null)
					{
						xmlTextWriter.WriteString(((UserInterfaceParameterCollection)selectionCollections[i]).LocalName);
					}
					else// name is not localized
					{
						xmlTextWriter.WriteString(((UserInterfaceParameterCollection)selectionCollections[i]).Name);
					}
					xmlTextWriter.WriteEndElement();
				}
					
				xmlTextWriter.WriteEndElement();
			}
		}
	}
}
