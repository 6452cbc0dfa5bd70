/*
 * Stores setting values and setting containers as elements and attributes of an XML document, with
 * one element per setting path under a top node that carries the storage format version. Assigning
 * XmlDocument or XmlNode must come first: it reads the top node's Version, builds the
 * path-to-element table that every lookup uses, and raises the service's before and after change
 * events. Load and GetValue mangle a setting's full name, resolve it through that table and turn
 * the Type, Value or Value0..n with Length, Undefined and Unit attributes back into a value handed
 * to the settings service. Save writes the format version on first use, creates missing container
 * and setting elements parent first, registers them in the table and rewrites the attributes from
 * the service's current value. Element names escape '_', '{', '}' and space reversibly, and
 * UnmangleName turns child element names back into member names.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Xml;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using System.Globalization;

using PRIROLOR.Platform.Utility.DotNETExtensions.System;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Reflection;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization;

namespace PRIROLOR.Platform.Utility
    {
	// Class: SettingsStorageProviderXML
	//---------------------------------------------------------------------
	[ComVisible(false)]
	public class SettingsStorageProviderXML : ISettingsStorageProvider
		{
		// Constants
		//------------------------------------------------------------
		public const string XmlDocumentStorageIdentification = "XmlDocument";

		// implementation
		//-------------------------------------------------------------
		private static readonly string escapeString = "_";
		/// <summary>
		/// Characters that MangleName escapes, paired by index with addStrings: invalidStrings[i]
		/// becomes escapeString + addStrings[i]. '_' must stay first so that the escapes added for
		/// the later entries are not escaped again.
		/// </summary>
		private static readonly string[] invalidStrings = new string[] {"_", "{", "}", " "};
		/// <summary>
		/// Suffixes after the escape character, in the same order as invalidStrings; UnmangleName
		/// tries them in this order to find which character an escape stands for.
		/// </summary>
		private static readonly string[] addStrings = new string[] {"_", "Z", "Y", "X"};

        // common stuff

        private SettingsService		settingsService;
		private string				name;
        private string				storageIdentification;
        private bool				canRead;
        private bool				canWrite;

        // XmlDocument specific stuff 

        private XmlDocument			xmlDocument;
        /// <summary>
        /// Element whose Version attribute holds the format version; lookups treat paths as
        /// relative to it, and new top-level elements are appended to it.
        /// </summary>
        private XmlNode				xmlTopNode;
        /// <summary>
        /// False after each document or node is assigned, so the first Save writes the format
        /// version onto the top node; SaveTopNode sets it to true.
        /// </summary>
        private bool				xmlTopNodeSaved;
        /// <summary>
        /// Maps element paths relative to the top node, such as "Display/Font_XSize", to their
        /// XmlNode. It is filled by ReadXmlElements and extended whenever SaveSetting or
        /// SelectContainerNode create an element, so lookups never search the document itself.
        /// </summary>
        private Hashtable			xmlElements;

        // Implementation
	    //------------------------------------------------------------
        private	System.Version		currentVersion;                               
        /// <summary>
        /// Format version written by SaveTopNode and returned by Version; it is separate from
        /// currentVersion, which is whatever the assigned document declares.
        /// </summary>
        private static readonly System.Version   formatVersion = new System.Version(1, 0);

		// Constructor SettingsStorageProviderXML
		// ------------------------------------------------------------
		public SettingsStorageProviderXML(
			SettingsService settingsService,
			string name
			)
			{
			if(settingsService == null)
				{
				throw new ArgumentNullException("settingsService", "SettingsStorageProviderXML constructor - the 'settingsService' must not be 'null'");
				}

			if(name == null || name.Length == 0)
				{
				throw new ArgumentNullException("name", "SettingsStorageProviderXML constructor - the 'name' must not be 'null' or blank");
				}

			this.settingsService = settingsService;
			this.name = name;
			this.storageIdentification = string.Empty;

			// StorageVersion therefore returns null until a document or node is assigned.
			this.currentVersion = null ;                            // must be 'null' to force reading

			this.canRead  = true;
			this.canWrite = true;
			}

		// Property: CanRead
		// -------------------------------------------------------------
		public virtual bool CanRead
			{
			get 
				{
				return this.canRead;
				}
				
			set 
				{
				this.canRead = value;
				}
			}

		// Property: CanWrite
		// -------------------------------------------------------------
		public virtual bool CanWrite
			{
			get 
				{
				return this.canWrite;
				}
				
			set 
				{
				this.canWrite = value;
				}
			}

		// Property: Name
		// -------------------------------------------------------------
		public virtual string Name
			{
			get 
				{
				return this.name;
				}
			}

		// Property: StorageIdentification
		// -------------------------------------------------------------
		public virtual string StorageIdentification
			{
			get 
				{
				return this.storageIdentification;
				}
			}

		// Property: StorageVersion
		// -------------------------------------------------------------
		public virtual System.Version StorageVersion 
			{
			get 
				{
				// No document has been assigned yet. Assigning null yields 0.0 instead.
				if(this.currentVersion == null)
					{
					return null;
					}

				// A copy is returned so callers cannot change the version held here.
				return (System.Version) this.currentVersion.Clone();
				}
			}

		// Property: Version
		// -------------------------------------------------------------
		public virtual System.Version Version
			{
			get 
				{
				// Returned as a copy so the shared static instance stays unchanged.
				return (System.Version) SettingsStorageProviderXML.formatVersion.Clone();
				}
			}

		// Method GetValue
		// ------------------------------------------------------------
		public virtual bool GetValue(string fullName, Type type, out object value, out bool undefined, out string unitText)
			{
			if(fullName == null || fullName.Length == 0)
				{
				throw new ArgumentException("SettingsStorageProviderXML.GetValue - 'fullName' must not be 'null' or blank");
				}

			value = null;
			undefined = false ;
			unitText = null ;

			bool ret ;

			// select the element

			string elementName = this.MangleName(this.xmlTopNode.Name + fullName);

			// A null result means no element exists for this name, which is reported as false with
			// value null and undefined false.
			XmlNode xmlNode = this.SelectSingleNode(elementName);
			if(xmlNode == null)
				{
				return false;
				}

			// The presence of a Container attribute, whatever its value, decides between reading
			// member names and reading a value.
			XmlAttribute containerAttribute = xmlNode.Attributes["Container"];
			if(containerAttribute == null)
				{
				// read value

				ret = this.ReadSettingValue(fullName, type, out value, out undefined, out unitText);
				}
			else
				{
				// read setting container value

				ret = this.ReadSettingContainerValue(fullName, out value);

				// For containers, the result is undefined only when no element was found; if the
				// element is not marked as a container, ReadSettingContainerValue throws instead.
				undefined = !ret;
				}

			return ret;
			}

		// Method Load
		// ------------------------------------------------------------
		public virtual bool Load(ISetting setting)
			{
			// A document or node must be assigned first; loading relies on xmlTopNode and
			// xmlElements, which are set together with it.
			if(this.xmlDocument == null)
				{
				throw new InvalidOperationException("SettingsStorageProviderXML.Load - no 'XmlDocument' to read from");
				}

			if(setting == null)
				{
				throw new ArgumentNullException("setting", "SettingsStorageProviderXML.Load - 'setting' must not be 'null'");
				}

			bool ret;

			// A container is loaded as its list of member names; any other setting is loaded as a
			// value.
			ISettingContainer settingAsContainer = setting as ISettingContainer;
			if(settingAsContainer != null)
				{
				// reference

				ret = this.LoadSettingContainer(settingAsContainer);
				}
			else
				{
				// value

				ret = this.LoadSetting(setting);
				}

			return ret;
			}

		// Method Save
		// ------------------------------------------------------------
		public virtual void Save(ISetting setting)
			{
			if(this.xmlDocument == null)
				{
				throw new InvalidOperationException("SettingsStorageProviderXML.Save - no 'XmlDocument' to save into");
				}

			// Each Save writes the format version on first use. While CanWrite is false,
			// SaveTopNode leaves the flag unset, so the write is attempted again on later saves.
			if(!this.xmlTopNodeSaved)
				{
				this.SaveTopNode();
				}

			// Both branches create any missing parent container elements before writing their own
			// element.
			ISettingContainer settingAsContainer = setting as ISettingContainer;
			if(settingAsContainer != null)
				{
				// reference

				this.SaveSettingContainer(settingAsContainer);
				}
			else
				{
				// value

				this.SaveSetting(setting);
				}
			}

		// Property: XmlDocument
		// -------------------------------------------------------------
		public virtual XmlDocument XmlDocument
			{
			get 
				{
				return this.xmlDocument;
				}
				
			set 
				{
				// event

				if(value != null)
					{
					// A handler may veto the change; the provider then keeps its current document,
					// node, table and version. Assigning null raises no events.
					if(!this.settingsService.RaiseBeforeChange(SettingAction.Load, this))
						{
						return;
						}
					}

				// value

				this.storageIdentification = XmlDocumentStorageIdentification ;
				// Null detaches the document: lookups are no longer possible and StorageVersion
				// reports 0.0.
				if(value == null)
					{
					// no xmlDocument

					this.xmlDocument = null;
					this.xmlTopNode = null;
					this.xmlElements = null;

					this.currentVersion = new System.Version(0, 0);
					}
				else
					{
					this.xmlDocument = value;
					// The root element is taken as the top node, so an XML declaration or a comment
					// before it is skipped.
					this.xmlTopNode = this.xmlDocument.DocumentElement;
					if(this.xmlTopNode == null)
						{
						throw new ArgumentException("SettingsStorageProviderXML.XmlDocument - 'XmlDocument' value does not contain any elements");
						}

					// A document whose root has no Version attribute is rejected. The document
					// field has already been replaced at this point, and no AfterChange event is
					// raised.
					XmlAttribute xmlVersionAttribute = this.xmlTopNode.Attributes["Version"];
					if(xmlVersionAttribute == null)
						{
						throw new ArgumentException("SettingsStorageProviderXML.XmlDocument - top node of 'XmlDocument' has not 'Version' attribute");
						}

					// The version found in the document is kept as StorageVersion; SaveTopNode
					// later overwrites the attribute with formatVersion.
					this.currentVersion = SettingsStorageSupport.StringToVersion(xmlVersionAttribute.Value);

					// read XmlElements

					this.xmlElements = new Hashtable();
					// The name-to-node table is rebuilt for each assigned document. Elements
					// created later are added to it when they are created.
					this.ReadXmlElements(this.xmlTopNode, this.xmlTopNode, string.Empty);

					// Set only after the table is complete, so the next Save stamps the format
					// version onto this top node.
					this.xmlTopNodeSaved = false;

					// event

					this.settingsService.RaiseAfterChange(SettingAction.Load, this);
					}
				}
			}

		// Property: XmlNode
		// -------------------------------------------------------------
		public virtual XmlNode XmlNode
			{
			get 
				{
				return this.xmlTopNode;
				}
				
			set 
				{
				// event

				if(value != null)
					{
					// Works like the XmlDocument setter, but any element can serve as the top
					// node, so settings can live in a subtree of a larger document.
					if(!this.settingsService.RaiseBeforeChange(SettingAction.Load, this))
						{
						return;
						}
					}

				// value

				this.storageIdentification = XmlDocumentStorageIdentification ;
				if(value == null)
					{
					// no xmlDocument

					this.xmlDocument = null;
					this.xmlTopNode = null;
					this.xmlElements = null;

					this.currentVersion = new System.Version(0, 0);
					}
				else
					{
					this.xmlTopNode = value;
					// The owning document is needed to create new elements and attributes; a node
					// without one, such as an XmlDocument passed as a node, is rejected.
					this.xmlDocument = value.OwnerDocument;
					if(this.xmlDocument == null)
						{
						throw new ArgumentException("SettingsStorageProviderXML.XmlNode - 'XmlNode' is not part of a XmlDocument");
						}

					XmlAttribute xmlVersionAttribute = this.xmlTopNode.Attributes["Version"];
					if(xmlVersionAttribute == null)
						{
						throw new ArgumentException("SettingsStorageProviderXML.XmlDocument - top node of 'XmlDocument' has not 'Version' attribute");
						}

					this.currentVersion = SettingsStorageSupport.StringToVersion(xmlVersionAttribute.Value);

					// read XmlElements

					this.xmlElements = new Hashtable();
					// Paths are built relative to the given node, so elements outside its subtree
					// are never found.
					this.ReadXmlElements(this.xmlTopNode, this.xmlTopNode, string.Empty);

					this.xmlTopNodeSaved = false;

					// event

					this.settingsService.RaiseAfterChange(SettingAction.Load, this);
					}
				}
			}

		// Method: LoadSetting
		// ------------------------------------------------------------
		protected virtual bool LoadSetting(ISetting setting)
			{
			if(this.xmlDocument == null)
				{
				throw new InvalidOperationException("SettingsStorageProviderXML.LoadSetting - no 'XmlDocument' to read from");
				}

			if(setting == null)
				{
				throw new ArgumentNullException("setting", "SettingsStorageProviderXML.LoadSetting - 'setting' must not be 'null'");
				}

			// select the element

			string elementName = this.MangleName(this.xmlTopNode.Name + setting.FullName);

			// A missing element leaves the setting untouched and returns false, so the service can
			// keep its default.
			XmlNode xmlNode = this.SelectSingleNode(elementName);
			if(xmlNode == null)
				{
				return false;
				}

			// check type

			XmlAttribute xmlType = xmlNode.Attributes["Type"];
			// Type, Version and either Value, Length or Undefined are required; a missing one
			// throws SerializationException instead of returning false.
			if(xmlType == null)
				{
				throw new SerializationException(
					string.Format(
						CultureInfo.InvariantCulture,
						"SettingsStorageProviderXML.LoadSetting - No 'Type' attribute found for element: '{0}'", 
						xmlNode.Name
						)
					);
				}

			// The stored type string is converted to the Type that the raw strings are converted
			// into.
			Type settingType = SettingsStorageSupport.StringToType(xmlType.Value);

			// get version (currently not used)

			XmlAttribute versionAttribute = xmlNode.Attributes["Version"];
			// The version is required and parsed but not compared with the setting's version.
			if(versionAttribute == null)
				{
				throw new SerializationException(
					string.Format(
						CultureInfo.InvariantCulture,
						"SettingsStorageProviderXML.LoadSetting - No 'Version' attribute found for element: '{0}'", 
						xmlNode.Name
						)
					);
				}

			System.Version settingVersion = SettingsStorageSupport.StringToVersion(versionAttribute.Value);

			// read out values

			object value = null;
			bool undefined = true;
			string unitText = null ;

			// An Undefined attribute takes priority; Value and Length are not read when it is
			// present. Without it, the value counts as defined.
			XmlAttribute undefinedAttribute = xmlNode.Attributes["Undefined"];
			if(undefinedAttribute == null)
				{
				undefined = false;

				// Length marks an array stored as Value0..Value(n-1); for example Length="2" reads
				// Value0 and Value1 into a two-element string array.
				XmlAttribute xmlLengthAttribute = xmlNode.Attributes["Length"];
				if(xmlLengthAttribute == null)
					{
					XmlAttribute xmlValueAttribute = xmlNode.Attributes["Value"];
					if(xmlValueAttribute == null) 
						{
						throw new SerializationException(
							string.Format(
								CultureInfo.InvariantCulture,
								"SettingsStorageProviderXML.LoadSetting - No 'Value' or 'Undefined' attribute found for element: '{0}'", 
								xmlNode.Name
								)
							);
						}

					// get value

					value = SettingsStorageSupport.StorageToValue(xmlValueAttribute.Value, ParameterUtil.typeString, settingType, setting);
					}
				else
					{
					// get value

					int length = SettingsStorageSupport.StringToInt32(xmlLengthAttribute.Value);
					string[] rawValueArray = new string[length];

					for(int i=0; i<length; i++) 
						{
						XmlAttribute xmlValueAttribute = xmlNode.Attributes["Value" + i.ToString()];
						rawValueArray[i] = xmlValueAttribute.Value;
						}

					// The raw strings are converted together, with the setting passed along for
					// the conversion.
					value = SettingsStorageSupport.StorageToValue(rawValueArray, ParameterUtil.typeString, settingType, setting);
					}
				}
			else
				{
				// The attribute text decides the flag, so Undefined="False" yields a defined
				// setting whose value stays null.
				undefined = SettingsStorageSupport.StringToBoolean(undefinedAttribute.Value);
				}

			// read out 'UnitText'

			XmlAttribute unitAttribute = xmlNode.Attributes["Unit"];
			if(unitAttribute != null) 
				{
				unitText = unitAttribute.Value;
				}

			// set value

			((ISettingsAdministrationService) this.settingsService).SetValue(setting, value, undefined, unitText);

			// True means an element was found and its value was passed to the service, whether
			// defined or undefined.
			return true;
			}

		// Method: LoadSettingContainer
		// ------------------------------------------------------------
		protected virtual bool LoadSettingContainer(ISettingContainer settingContainer)
			{
			if(this.xmlDocument == null)
				{
				throw new InvalidOperationException("SettingsStorageProviderXML.LoadSettingContainer - no 'XmlDocument' to read from");
				}

			if(settingContainer == null)
				{
				throw new ArgumentNullException("settingContainer", "SettingsStorageProviderXML.LoadSettingContainer - 'settingContainer' must not be 'null'");
				}

			// select the element

			string elementName = this.MangleName(this.xmlTopNode.Name + settingContainer.FullName);

			XmlNode xmlNode = this.SelectSingleNode(elementName);
			if(xmlNode == null)
				{
				return false;
				}

			// check container

			XmlAttribute xmlContainer = xmlNode.Attributes["Container"];
			if(xmlContainer == null)
				{
				throw new SerializationException(
					string.Format(
						CultureInfo.InvariantCulture,
						"SettingsStorageProviderXML.LoadSettingContainer - No 'Container' attribute found for element: '{0}'", 
						xmlNode.Name
						)
					);
				}

			// The element must carry Container with a true value; a setting element with a Type is
			// rejected here.
			bool isContainer = SettingsStorageSupport.StringToBoolean(xmlContainer.Value);
			if(!isContainer)
				{
				throw new SerializationException(
					string.Format(
						CultureInfo.InvariantCulture,
						"SettingsStorageProviderXML.LoadSettingContainer - The 'Container' element: '{0}' must be marked using 'Container=\"True\"'", 
						xmlNode.Name
						)
					);
				}

			// get version (currently not used)

			XmlAttribute versionAttribute = xmlNode.Attributes["Version"];
			if(versionAttribute == null)
				{
				throw new SerializationException(
					string.Format(
						CultureInfo.InvariantCulture,
						"SettingsStorageProviderXML.LoadSettingContainer - No 'Version' attribute found for element: '{0}'", 
						xmlNode.Name
						)
					);
				}

			System.Version settingVersion = SettingsStorageSupport.StringToVersion(versionAttribute.Value);

			// recursively load reference members

			ArrayList memberNameList = new ArrayList();
			// Each child node of the container element names one member; names are unmangled, so
			// an element "Font_XSize" gives the member "Font Size". A child name with an unknown
			// escape throws ArgumentException.
			foreach(XmlNode memberNode in xmlNode) 
				{				
				memberNameList.Add(this.UnmangleName(memberNode.Name));
				}

			((ISettingsAdministrationService) this.settingsService).SetNames(settingContainer, (string[]) memberNameList.ToArray(ParameterUtil.typeString));

			return true;
			}

		// Method: ReadXmlElements
		// ------------------------------------------------------------
		private void ReadXmlElements(XmlNode topNode, XmlNode node, string parentName) 
			{
			// The top node is passed through every recursive call so that the root itself gets an
			// empty path and no table entry.
			if(topNode == null)
				{
				throw new ArgumentNullException("topNode", "SettingsStorageProviderXML.ReadXmlElements - argument 'topNode' must not be 'null'");
				}

			// Called with null, for example for a missing node, the method returns without adding
			// anything.
			if(node == null)
				{
				return;
				}

			// check if root

			string name;

			// Children of the top node get their bare name; deeper nodes are joined with '/': a
			// <Font> under <Display> under the top node becomes "Display/Font".
			if(topNode == node)
				{
				// topnode
				name = string.Empty;
				}
			else
				{
				// recurse into non-topnode

				name = (parentName.Length > 0 ? parentName + "/" : parentName) + node.Name;
				}

			// add node to table

			if(topNode != node)
				{
				// Every child node, element or not, is entered under its Name. Hashtable.Add
				// throws ArgumentException when two nodes produce the same path, such as two
				// sibling elements with equal names.
				this.xmlElements.Add(name, node);
				}

			// recurse to same level children

			foreach(XmlNode childNode in node.ChildNodes)
				{
				// The recursion goes depth first in document order, covering the whole subtree.
				this.ReadXmlElements(topNode, childNode, name);
				}
			}

		// Method: MangleName
		// ------------------------------------------------------------
		private string MangleName(string elementName)
			{
			// mangle error string
			if(elementName == null)
				{
				return null ;
				}

			// Empty input returns empty, and null returns null, before any replacement.
			if(elementName.Length == 0)
				{
				return string.Empty ;
				}

			string mangledName = elementName;
		
			int count = invalidStrings.Length;
			for(int i=0 ; i<count ; i++)
				{
				// Replacements run in array order. Example: "a b_c" becomes "a b__c" after the
				// first pass and "a_Xb__c" after the space pass; '/' is left alone, so path
				// separators survive.
				mangledName = mangledName.Replace(invalidStrings[i], escapeString + addStrings[i]);
				}
						
			// return result
			return mangledName;
			}

		// Method: ReadSettingContainerValue
		// ------------------------------------------------------------
		protected virtual bool ReadSettingContainerValue(string fullName, out object value)
			{
			if(this.xmlDocument == null)
				{
				throw new InvalidOperationException("SettingsStorageProviderXML.ReadSettingContainerValue - no 'XmlDocument' to read from");
				}

			if(fullName == null || fullName.Length == 0)
				{
				throw new ArgumentException("SettingsStorageProviderXML.ReadSettingContainerValue - 'fullName' must not be 'null' or blank");
				}

			// Value stays null when no element is found or when an exception is thrown.
			value = null;

			// select the element

			string elementName = this.MangleName(this.xmlTopNode.Name + fullName);

			XmlNode xmlNode = this.SelectSingleNode(elementName);
			if(xmlNode == null)
				{
				return false;
				}

			// check container

			XmlAttribute xmlContainer = xmlNode.Attributes["Container"];
			if(xmlContainer == null)
				{
				throw new SerializationException(
					string.Format(
						CultureInfo.InvariantCulture,
						"SettingsStorageProviderXML.ReadSettingContainerValue - No 'Container' attribute found for element: '{0}'", 
						xmlNode.Name
						)
					);
				}

			bool isContainer = SettingsStorageSupport.StringToBoolean(xmlContainer.Value);
			if(!isContainer)
				{
				throw new SerializationException(
					string.Format(
						CultureInfo.InvariantCulture,
						"SettingsStorageProviderXML.ReadSettingContainerValue - The 'Container' element: '{0}' must be marked using 'Container=\"True\"'", 
						xmlNode.Name
						)
					);
				}

			// read member names

			ArrayList memberNameList = new ArrayList();
			foreach(XmlNode memberNode in xmlNode) 
				{				
				memberNameList.Add(this.UnmangleName(memberNode.Name));
				}

			// Members come back as a string array in document order, including any non-element
			// children.
			value = (string[]) memberNameList.ToArray(ParameterUtil.typeString);

			return true;
			}

		// Method: ReadSettingValue
		// ------------------------------------------------------------
		protected virtual bool ReadSettingValue(string fullName, Type settingType, out object value, out bool undefined, out string unitText)
			{
			if(this.xmlDocument == null)
				{
				throw new InvalidOperationException("SettingsStorageProviderXML.ReadSettingValue - no 'XmlDocument' to read from");
				}

			if(fullName == null || fullName.Length == 0)
				{
				throw new ArgumentException("SettingsStorageProviderXML.GetValue - 'fullName' must not be 'null' or blank");
				}

			// init out parameters

			value = null;
			undefined = true;
			unitText = null ;

			// select the element

			string elementName = this.MangleName(this.xmlTopNode.Name + fullName);

			XmlNode xmlNode = this.SelectSingleNode(elementName);
			if(xmlNode == null)
				{
				return false;
				}

			// check/get type

			XmlAttribute xmlTypeAttribute = xmlNode.Attributes["Type"];
			if(xmlTypeAttribute == null)
				{
				throw new SerializationException(
					string.Format(
						CultureInfo.InvariantCulture,
						"SettingsStorageProviderXML.ReadSettingValue - No 'Type' attribute found for element: '{0}'", 
						xmlNode.Name
						)
					);
				}

			// When the stored type string converts to null, the caller's type is used instead, so
			// an element can be read without a resolvable Type value.
			Type attributeType = SettingsStorageSupport.StringToType(xmlTypeAttribute.Value);
			if(attributeType == null)
				{
				attributeType = settingType;
				}

			// init out parameters

			value = null;
			undefined = true;
			unitText = null ;

			// read out values

			XmlAttribute xmlUndefinedAttribute = xmlNode.Attributes["Undefined"];
			// Same attribute rules as LoadSetting, but the value is returned to the caller instead
			// of being set on a setting.
			if(xmlUndefinedAttribute == null)
				{
				undefined = false;

				XmlAttribute xmlLengthAttribute = xmlNode.Attributes["Length"];
				if(xmlLengthAttribute == null)
					{
					XmlAttribute xmlValueAttribute = xmlNode.Attributes["Value"];
					if(xmlValueAttribute == null) 
						{
						throw new SerializationException(
							string.Format(
								CultureInfo.InvariantCulture,
								"SettingsStorageProviderXML.LoadSetting - No 'Value' or 'Undefined' attribute found for element: '{0}'", 
								xmlNode.Name
								)
							);
						}

					// get value

					value = SettingsStorageSupport.StorageToValue(xmlValueAttribute.Value, ParameterUtil.typeString, attributeType, 0);
					}
				else
					{
					// get value

					int length = SettingsStorageSupport.StringToInt32(xmlLengthAttribute.Value);
					string[] rawValueArray = new string[length];

					for(int i=0; i<length; i++) 
						{
						XmlAttribute xmlValueAttribute = xmlNode.Attributes["Value" + i.ToString()];
						rawValueArray[i] = xmlValueAttribute.Value;
						}

					// The raw strings of Value0..Value(n-1) are converted into the resolved type
					// in one call.
					value = SettingsStorageSupport.StorageToValue(rawValueArray, ParameterUtil.typeString, attributeType, 1);
					}
				}
			else
				{
				undefined = SettingsStorageSupport.StringToBoolean(xmlUndefinedAttribute.Value);
				}

			// read out 'UnitText'

			XmlAttribute xmlUnitAttribute = xmlNode.Attributes["Unit"];
			if(xmlUnitAttribute != null) 
				{
				unitText = xmlUnitAttribute.Value;
				}
				
			return true;
			}

		// Method: SaveSetting
		// ------------------------------------------------------------
		protected virtual void SaveSetting(ISetting setting)
			{
			if(this.xmlDocument == null)
				{
				throw new InvalidOperationException("SettingsStorageProviderXML.Save - no 'XmlDocument' to save into");
				}

			if(setting == null)
				{
				throw new ArgumentNullException("setting", "SettingsStorageProviderXML.SaveSetting - 'setting' must not be 'null'");
				}

			// save container

			ISettingContainer parentContainer = setting.Container;
			// Parent container elements are created or updated first, from the outermost one
			// inward, so the parent element exists before this element is appended.
			if(parentContainer != null)
				{
				this.SaveSettingContainer(parentContainer);
				}

			// get value

			object value;
			bool undefined;
			string unitText;
			
			((ISettingsAdministrationService) this.settingsService).GetValue(setting, out value, out undefined, out unitText);

			// select element

			XmlNode xmlNode = this.SelectSingleNode(this.MangleName(this.xmlTopNode.Name + setting.FullName));

			// get all attributes

			XmlAttribute xmlTypeAttribu      = null;
			XmlAttribute xmlVersionAttribute = null;
			XmlAttribute xmlUnknwonAttribute = null;
			XmlAttribute xmlValueAttribute   = null;
			XmlAttribute xmlLengthAttribute  = null;
			XmlAttribute xmlUnitAttribute    = null;

			// Existing attributes are collected first so that the later steps only create the
			// missing ones and remove the ones no longer needed.
			if(xmlNode != null) 
				{
				xmlTypeAttribu      = xmlNode.Attributes["Type"];
				xmlVersionAttribute = xmlNode.Attributes["Version"];
				xmlUnknwonAttribute = xmlNode.Attributes["Undefined"];
				xmlValueAttribute   = xmlNode.Attributes["Value"];
				xmlLengthAttribute  = xmlNode.Attributes["Length"];
				xmlUnitAttribute    = xmlNode.Attributes["Unit"];
				}

			
			// create missing element

			if(xmlNode == null) 
				{
				// get parent

				XmlNode parentNode = null;

				// With a parent container, the new element goes under the container's element;
				// otherwise it goes directly under the top node.
				if(parentContainer != null)
					{
					parentNode = this.SelectContainerNode(parentContainer, true);
					}
				else
					{
					parentNode = this.xmlTopNode;
					}

				// create element

				xmlNode = this.xmlDocument.CreateElement(this.MangleName(setting.SimpleName));
				// Only the setting's simple name, mangled, becomes the element name; the path
				// comes from where it is appended.
				parentNode.AppendChild(xmlNode);
				// The element is registered under the same relative path that SelectSingleNode
				// computes, so later loads and saves find it without rebuilding the table.
				this.xmlElements[this.RelativeElementName(this.MangleName(this.xmlTopNode.Name + setting.FullName))] = xmlNode;
				}
				
			// create missing attributes

			if(xmlTypeAttribu == null) 
				{
				xmlTypeAttribu = this.xmlDocument.CreateAttribute("Type");
				xmlNode.Attributes.Append(xmlTypeAttribu);
				}
				
			if(xmlVersionAttribute == null) 
				{
				xmlVersionAttribute = this.xmlDocument.CreateAttribute("Version");
				xmlNode.Attributes.Append(xmlVersionAttribute);
				}
				
			// handle undefined

			if(undefined)
				{
				// undefined

				if(xmlUnknwonAttribute == null) 
					{
					// An undefined value is written as an Undefined attribute only; every Value,
					// ValueN and Length attribute is removed so that a later load cannot read a
					// stale value.
					xmlUnknwonAttribute = this.xmlDocument.CreateAttribute("Undefined");
					xmlNode.Attributes.Append(xmlUnknwonAttribute);
					}

				// remove all value attributes

				if(xmlLengthAttribute != null) 
					{
					int attributeCount = SettingsStorageSupport.StringToInt32(xmlLengthAttribute.Value);
					for(int i=0 ; i<attributeCount ; i++)
						{
						XmlAttribute attribute = xmlNode.Attributes["Value" + i.ToString()];
						if(attribute != null)
							{
							xmlNode.Attributes.Remove(attribute);
							}
						}
					
					xmlNode.Attributes.Remove(xmlLengthAttribute);
					}

				if(xmlValueAttribute != null) 
					{
					xmlNode.Attributes.Remove(xmlValueAttribute);
					xmlValueAttribute = null;
					}
				}
			else if(xmlUnknwonAttribute != null)
				{
				// defined -> remove undefined

				xmlNode.Attributes.Remove(xmlUnknwonAttribute);
				xmlUnknwonAttribute = null;
				}

			// The Unit attribute is created here but filled in at the end; an empty or null unit
			// text removes it.
			if(unitText != null && unitText.Length > 0)
				{
				if(xmlUnitAttribute == null) 
					{
					xmlUnitAttribute = this.xmlDocument.CreateAttribute("Unit");
					xmlNode.Attributes.Append(xmlUnitAttribute);
					}
				}
			else if(xmlUnitAttribute != null)
				{
				// remove 'Unit' attribute

				xmlNode.Attributes.Remove(xmlUnitAttribute);
				xmlUnitAttribute = null;
				}

			// write type an version

			xmlTypeAttribu.Value      = SettingsStorageSupport.TypeToString(setting.Type) ;
			xmlVersionAttribute.Value = SettingsStorageSupport.VersionToString(setting.Version);

			// Type and Version are always rewritten; after that, only one of Undefined, Value, or
			// Length with ValueN is written.
			if(undefined)
				{
				xmlUnknwonAttribute.Value = SettingsStorageSupport.BooleanToString(undefined);
				}
			else 
				{
				object convertedValue = SettingsStorageSupport.ValueToStorage(setting, ParameterUtil.typeString);

				// A single string is stored in Value, and any array attributes left from an
				// earlier save are removed, using the old Length to know how many ValueN to drop.
				if(convertedValue is string)
					{
					// single value

					if(xmlValueAttribute == null) 
						{
						xmlValueAttribute = this.xmlDocument.CreateAttribute("Value");
						xmlNode.Attributes.Append(xmlValueAttribute);
						}

					xmlValueAttribute.Value = (string) convertedValue ;

					// remove all value attributes

					if(xmlLengthAttribute != null) 
						{
						int attributeCount = SettingsStorageSupport.StringToInt32(xmlLengthAttribute.Value);
						for(int i=0 ; i<attributeCount ; i++)
							{
							XmlAttribute attribute = xmlNode.Attributes["Value" + i.ToString()];
							if(attribute != null)
								{
								xmlNode.Attributes.Remove(attribute);
								}
							}

						xmlNode.Attributes.Remove(xmlLengthAttribute);
						}
					}
				else if(convertedValue is object[]) 
					{
					// array of value

					string[] valueArray = (string[]) convertedValue;

					// Switching to an array drops a single Value attribute left from an earlier
					// save.
					if(xmlValueAttribute != null) 
						{
						xmlNode.Attributes.Remove(xmlValueAttribute);
						}

					// attributeCount is the old number of ValueN attributes, valueCount the new
					// one. Example: old Length="3" and two new values overwrite Value0 and Value1,
					// remove Value2 and store Length="2".
					int attributeCount = 0;
					int valueCount = valueArray.Length;
						
					if(xmlLengthAttribute != null) 
						{
						attributeCount = SettingsStorageSupport.StringToInt32(xmlLengthAttribute.Value);
						}
					else 
						{
						xmlLengthAttribute = this.xmlDocument.CreateAttribute("Length");
						xmlNode.Attributes.Append(xmlLengthAttribute);
						}
				
					// create or set all needed elements
						
					for(int i=0 ; i<valueCount ; i++)
						{
						// Existing ValueN attributes are reused in place; only missing ones are
						// appended.
						XmlAttribute attribute = xmlNode.Attributes["Value" + i.ToString()];
						if(attribute == null)
							{
							// create	
							attribute = this.xmlDocument.CreateAttribute("Value" + i.ToString());
							xmlNode.Attributes.Append(attribute);
							}

						// set values
						attribute.Value = valueArray[i];
						}
						
					// remove not needed attributes
					for(int i=valueCount; i<attributeCount; i++)
						{
						XmlAttribute attribute = xmlNode.Attributes["Value" + i.ToString()];
						if(attribute != null)
							{
							xmlNode.Attributes.Remove(attribute);
							}
						}
						
					// save length
					xmlLengthAttribute.Value = SettingsStorageSupport.Int32ToString(valueCount);
					}
				}
				
			// write UnitText

			if(unitText != null && unitText.Length > 0)
				{
				xmlUnitAttribute.Value = unitText ;
				}
				
			// set state

			if(undefined)
				{
				((ISettingsAdministrationService) this.settingsService).SetValueIsSaved(setting, null, undefined);
				}
			else
				{
				((ISettingsAdministrationService) this.settingsService).SetValueIsSaved(setting, setting.Value, undefined);
				}
			}

		// Method: SaveSettingContainer
		// ------------------------------------------------------------
		protected virtual void SaveSettingContainer(ISettingContainer settingContainer)
			{
			if(this.xmlDocument == null)
				{
				throw new InvalidOperationException("SettingsStorageProviderXML.SaveSettingContainer - no 'XmlDocument' to read from");
				}

			if(settingContainer == null)
				{
				throw new ArgumentNullException("setting", "SettingsStorageProviderXML.SaveSettingContainer - 'settingContainer' must not be 'null'");
				}

			// save container

			ISettingContainer parentContainer = settingContainer.Container;
			if(parentContainer != null)
				{
				this.SaveSettingContainer(parentContainer);
				}

			// select element

			XmlNode xmlNode = this.SelectContainerNode(settingContainer, true);
			// Creation is requested, so null does not occur here for a found or created node; the
			// check turns that case into an exception.
			if(xmlNode == null) 
				{
				throw new InvalidOperationException(
					string.Format(
						CultureInfo.InvariantCulture,
						"SettingsStorageProviderXML.SaveSettingContainer - could not create XmlNode for 'setting' container: '{0}'", 
						settingContainer.FullName
						)
					);
				}

			// container attribu

			XmlAttribute xmlContainerAttribute = xmlNode.Attributes["Container"];
			if(xmlContainerAttribute == null) 
				{
				xmlContainerAttribute = this.xmlDocument.CreateAttribute("Container");
				xmlNode.Attributes.Append(xmlContainerAttribute);
				}

			// The Container and Version attributes are written again on each save, so an element
			// created by SaveSetting or found in the document is marked as a container afterwards.
			xmlContainerAttribute.Value = SettingsStorageSupport.BooleanToString(true);

			// version attribute

			XmlAttribute xmlVersionAttribute = xmlNode.Attributes["Version"];
			if(xmlVersionAttribute == null) 
				{
				xmlVersionAttribute = this.xmlDocument.CreateAttribute("Version");
				xmlNode.Attributes.Append(xmlVersionAttribute);
				}

			xmlVersionAttribute.Value = SettingsStorageSupport.VersionToString(settingContainer.Version);
			}

		// Method: SaveTopNode
		// ------------------------------------------------------------
		private void SaveTopNode()
			{
			if(this.xmlDocument == null)
				{
				throw new InvalidOperationException("SettingsStorageProviderXML.SaveTopNode - no 'XmlDocument' to save into");
				}

			// When writing is disabled, the format version is not stamped, and the flag stays
			// false.
			if(!this.canWrite)
				{
				return;
				}

			if(this.xmlTopNodeSaved)
				{
				return;
				}

			XmlAttribute xmlFormatVersionAttribute = this.xmlTopNode.Attributes["Version"];
			if(xmlFormatVersionAttribute	== null)
				{
				xmlFormatVersionAttribute = this.xmlDocument.CreateAttribute("Version");
				this.xmlTopNode.Attributes.Append(xmlFormatVersionAttribute);
				}

			// Overwrites whatever version the document declared with the provider's format
			// version.
			xmlFormatVersionAttribute.Value = SettingsStorageSupport.VersionToString(SettingsStorageProviderXML.formatVersion);

			this.xmlTopNodeSaved = true;
			}

		// Method: SelectSingleNode
		// ------------------------------------------------------------
		private XmlNode SelectSingleNode(string elementName)
			{
			// all elements must be in dictionary
			if(elementName == null || elementName.Length == 0)
				{
				throw new ArgumentException("SettingsStorageProviderXML.SelectSingleNode - the 'elementName' must not be 'null' or blank");
				}

			// Converts the full mangled name to the table key by stripping the top node name and a
			// leading '/'.
			elementName = this.RelativeElementName(elementName);
			
			// A name equal to the top node name alone addresses the top node, which has no table
			// entry.
			if(elementName.Length == 0)
				{
				// root -> return topnode

				return this.xmlTopNode;
				}

			// Unknown paths yield null from the Hashtable, which callers treat as a missing
			// element.
			return (XmlNode) this.xmlElements[elementName];
			}

		// Method: RelativeElementName
		// ------------------------------------------------------------
		private string RelativeElementName(string elementName)
			{
			// A name starting with '/' is kept as it is, with its slash. Otherwise the top node
			// name is removed from the front. Example: top node "Settings" and
			// "Settings/Display/Font_XSize" give "Display/Font_XSize"; "SettingsDisplay" gives
			// "Display".
			if(elementName.IndexOf('/') !=0)
				{
				// not explicit rooted element (not start with '/')

				if(elementName.IndexOf(this.xmlTopNode.Name) == 0)
					{
					// remove rootless element

					elementName = elementName.Substring(this.xmlTopNode.Name.Length);
					}

				// Only one leading separator is removed, and only after the prefix has been
				// stripped.
				if(elementName.Length > 0 && elementName[0] == '/')
					{
					// remove seperator

					elementName = elementName.Substring(1);
					}
				}

			return elementName;
			}

		// Method: SelectContainerNode
		// ------------------------------------------------------------
		private XmlNode SelectContainerNode(ISettingContainer settingContainer, bool createIfNotExist)
			{
			if(this.xmlDocument == null)
				{
				throw new InvalidOperationException("SettingsStorageProviderXML.SelectContainerNode - no 'XmlDocument' to save into");
				}

			if(settingContainer == null)
				{
				throw new ArgumentNullException("SettingsStorageProviderXML.SelectContainerNode - the 'settingContainer' must not be 'null'");
				}

			// select node

			string elementName = this.MangleName(this.xmlTopNode.Name + settingContainer.FullName);

			XmlNode xmlNode = this.SelectSingleNode(elementName);
			// A node created below is added to xmlElements, so a later lookup for the same path
			// finds it.
			if(xmlNode == null)
				{
				// Without creation, a missing container returns null and the document is left
				// unchanged.
				if(createIfNotExist)
					{
					// create node

					XmlNode parentNode ;

					// Ancestors are resolved recursively, each created if missing, so a deep
					// container builds its whole element chain from the top down.
					if(settingContainer.Container != null)
						{
						// not top level container

						parentNode = this.SelectContainerNode(settingContainer.Container, true);
						}
					else
						{
						// top level container -> parent is root

						parentNode = this.xmlTopNode;
						}

					// create node elements

					xmlNode = this.xmlDocument.CreateElement(this.MangleName(settingContainer.SimpleName));
					parentNode.AppendChild(xmlNode);
					// Registered under the relative path so that SelectSingleNode finds the
					// element later in this session.
					this.xmlElements[this.RelativeElementName(elementName)] = xmlNode;

					// create 'Container' attribute

					XmlAttribute xmlContainerAttribute = this.xmlDocument.CreateAttribute("Container");
					xmlContainerAttribute.Value = SettingsStorageSupport.BooleanToString(true);
					xmlNode.Attributes.Append(xmlContainerAttribute);

					// create 'Version' attribute

					XmlAttribute xmlVersionAttribute = this.xmlDocument.CreateAttribute("Version");
					xmlVersionAttribute.Value = SettingsStorageSupport.VersionToString(settingContainer.Version);
					xmlNode.Attributes.Append(xmlVersionAttribute);
					}
				}

			return xmlNode;
			}

		// Method: UnmangleName
		// ------------------------------------------------------------
		private string UnmangleName(string mangledName)
			{
			// unmangle error string
			if(mangledName == null)
				{
				return null ;
				}

			if(mangledName.Length == 0)
				{
				return string.Empty ;
				}

			// unmangle

			StringBuilder unmangledName = new StringBuilder();

			// look for potential unmangling

			int startIndex = 0;
			// Text between escapes is copied unchanged; each '_' must be followed by one of the
			// addStrings.
			int index = mangledName.IndexOf(escapeString, startIndex);
			while(index >= 0)
				{
				// append not escaped prefix part

				unmangledName.Append(mangledName.Substring(startIndex, index - startIndex));

				// unmangle

				int count;
				string found = string.Empty;

				// Suffixes are tried in array order with a case-sensitive comparison; "_Z" yields
				// '{' while "_z" matches none and throws.
				for(count = 0; count < addStrings.Length; count++)
					{
					found = addStrings[count];
					if(string.Compare(
						mangledName.Substring(index + 1, found.Length),
						found, 
						false, // case sensitive
						CultureInfo.InvariantCulture
						) == 0)
						{
						// found -> append unmangled char

						unmangledName.Append(invalidStrings[count]);
						break ;
						}
					}

				// No suffix matched, so the name was not produced by MangleName.
				if(count >= addStrings.Length)
					{
					// unmangled string not found -> invalid mangledname -> raise error

					throw new ArgumentException(
						string.Format(
						CultureInfo.InvariantCulture,
						"SettingsStorageProviderXML.UnmangleName - xml element name: '{0}' cannot be 'unmangled' to a 'setting' name", 
						mangledName
						)
						);
					}

				// prepare next search

				startIndex = index + found.Length + 1 ;
				// The search continues after the escape and its suffix, so in "a__c" the second
				// '_' counts as the suffix and is not read as a new escape.
				index = mangledName.IndexOf(escapeString, startIndex);
				}

			// append unmangled remaining name part

			if(startIndex < mangledName.Length)
				{
				// append not escaped suffix

				unmangledName.Append(mangledName.Substring(startIndex));
				}

			// return result

			return unmangledName.ToString();
			}
		}
	}
