using System.Collections;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// To read the parameter groups of a xml serialized file
	/// </summary>
	internal class ReadGroups : SerializableObject
	{
		// needed to pin up the result
		private ArrayList parameterGroups = null;
		//needed to pin up result parameterselections
		private ArrayList selectionCollections = null;

		private IModel model = null;
		private DynamicForm form = null;

		/// <summary>
		///  Constructor to parse the parameter groups from xml
		/// </summary>
		/// <param name="model">The model</param>
		/// <param name="form">	The form</param>
		/// <param name="xmlReader">The xml reader</param>
		/// <param name="parameterGroups">
		/// The list with the parameter groups
		/// </param>
		public ReadGroups(IModel model, DynamicForm form, PRIROLOR.Platform.Utility.BKXmlTextReader xmlReader, ArrayList parameterGroups, ArrayList selectionCollections)
		{
			this.parameterGroups = parameterGroups;
			this.selectionCollections = selectionCollections;
			this.form = form;
			this.model = model;
			// Parsing runs inside the constructor and fills the two lists passed in; the caller
			// owns them and sees the results.
			ParseObject(xmlReader, "groups");
		}

		protected override void ParseElement(PRIROLOR.Platform.Utility.BKXmlTextReader xmlReader)
		{
			string name = xmlReader.Name;
            switch (name)
			{
				case "ParameterGroup":
					// parse group
					TaskController.SerializableParameterCollection spc = new TaskController.SerializableParameterCollection(model, xmlReader, form);

					// The collection keeps a link back to its serializer, and Serialize is
					// switched off so it is not written out again.
					spc.Collection.serializor = spc;
					
					spc.Serialize = false;

					// Check if parameter is already in list
					int size = parameterGroups.Count;
					bool found = false;
					// To compare the short name if and only if long name represented internal names.
					string collectionShortName = spc.Collection.Name;
					string collectionLongName = spc.Collection.LocalName;

					for (int i = 0; i < size; i++)
					{
						string listShortName = ((UserInterfaceParameterCollection)parameterGroups[i]).Name;
						string listLongName = ((UserInterfaceParameterCollection)parameterGroups[i]).LocalName;

						// Groups match on Name; if both have a LocalName, these must match too. A
						// match just sets InUse on the entry already in the list and drops the new
						// one.
						if (listShortName == collectionShortName)
						{ 
							found = true; 
							// When both LocalNames are set and differ, the group counts as new and
							// is added even though its Name is already in the list.
							if (listLongName != null	&& collectionLongName != null &&
								collectionLongName != listLongName)
							{
								found = false;
								break;
							}

							((UserInterfaceParameterCollection)parameterGroups[i]).InUse = true;
							break;
						}
					}

					// Already in list => continue
					if (found) break;

					// add it to list
					parameterGroups.Add(spc.Collection);
	
					break;
				case "ParameterSelection":						
					ParameterSelection currentSelection = new ParameterSelection(xmlReader, parameterGroups, model);

					currentSelection.Serialize =false;
					
					// if found and selection has same internal name and same external name, don't add it
					int count = selectionCollections.Count;
					// The name is misleading: true means a duplicate was found and the selection
					// is skipped; false means it is added.
					bool safeToAdd = false;
					string selectionShortName = currentSelection.collection.Name;
				    string selectionLocalName = currentSelection.collection.LocalName;
				
					for(int i = 0 ; i < count ; i++ )
					{
						string listShortName = ((ParameterSelection)selectionCollections[i]).collection.Name;
						string listLongName = ((ParameterSelection)selectionCollections[i]).collection.LocalName;
		
						if (listShortName == selectionShortName) 
						{ 
							safeToAdd = true; 
							// Same rule as for groups: equal Name and no LocalName conflict means
							// duplicate.
							if(listLongName != null && selectionLocalName != null &&
								listLongName != selectionLocalName)
							{
								safeToAdd = false;
								break;
							}
							break;
						}
					}
				
					if (safeToAdd == false) 
                        selectionCollections.Add(currentSelection);

					break;
			}
		}

		public override void BKXmlSerialize(System.Xml.XmlTextWriter xmlTextWriter)
		{
			//stub
		}
	}
}
