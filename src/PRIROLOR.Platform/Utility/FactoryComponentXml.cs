/*
 * Holds the component registrations in memory as one XML document, reads it from a registration
 * file and writes it back. The data is a tree: categories, then assemblies, then types, then
 * extra-information entries. LoadComponentRegistrations finds the file in the documents folder (or
 * a fallback), prefers the V2 file, and fills the category collection through the LoadCategories,
 * LoadAssemblies, LoadTypes and LoadTypeExtraInformations readers. A format 1.0 file is then
 * rebuilt in memory as 2.0. The Add and Remove methods find nodes by XPath through the namespace
 * manager, which only LoadComponentRegistrations creates, so it must run before them. Load and
 * Write take m_lock; the other methods do not.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Reflection;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using PRIROLOR.Platform.Tools;

namespace PRIROLOR.Platform.Utility
    {
    // this class has only internal methods, but is being used from 3'rd party
    // stuff calling our .Net V1.1 API, that is also OK/works
    [ComVisibleAttribute(false)]
    internal
    class FactoryComponentXml
        {
        // object to handle locking/synchronization
        private Object m_lock = new Object();
        private const string XmlProcessingInstructionName = "xml";
        private const string XmlProcessingInstruction = "version=\"1.0\" encoding=\"utf-8\"";

        // key elements
        private const string XmlTopElementName = "Factory";
        /// <summary>
        /// Not an element name: it is the value given to the root element's Name attribute by
        /// CreateEmptyRegistrationXml.
        /// </summary>
        private const string XmlTopAttributeName = "Components";
        /// <summary>
        /// Root attribute read by LoadComponentRegistrations to choose the V1 or V2 reader; its
        /// major.minor text ("1.0" or "2.0") decides the branch.
        /// </summary>
        private const string XmlVersionFormatAttributeName = "VersionFormat";

        private const string XmlNameAttributeName = "Name";

        /// <summary>
        /// Written as an ordinary attribute on the new root element, carrying the same URI the root
        /// element is created with.
        /// </summary>
        private const string XmlNamespaceAttributeName = "xmlns";
        /// <summary>
        /// The V1 and V2 namespace URIs are bound to the XPath prefixes "factoryV1" and "factoryV2"
        /// in m_namespaceManager; every lookup XPath uses one of these prefixes.
        /// </summary>
        private const string XmlNamespaceAttributeV1 = "http://schemas.vendor.example/2008/PRIROLOR.Platform.Utility.FactoryComponents.xsd";
        private const string XmlNamespaceAttributeV2 = "http://schemas.vendor.example/2008/PRIROLOR.Platform.Utility.FactoryComponentsV2.xsd";

        private const string XmlCategoryElementName = "Category";
        /// <summary>
        /// The V1 layout stores Modified as an attribute, the V2 layout as a child element of the
        /// same name; the V1 and V2 builders differ mainly in this choice.
        /// </summary>
        private const string XmlModifiedAttributeName = "Modified";
        private const string XmlVersionAttributeName = "Version";
        private const string XmlIdAttributeName = "Id";
        private const string XmlModifiedElementName = "Modified";

        // develop host application elements
        private const string XmlAssemblyElementName = "Assembly";
        /// <summary>
        /// V1 layout: assembly data is kept in attributes with these names.
        /// </summary>
        private const string XmlAssemblyNameAttributeName = "AssemblyName";
        private const string XmlAssemblyVersionAttributeName = "AssemblyVersion";
        private const string XmlAssemblyFileNameAttributeName = "AssemblyFileName";

        /// <summary>
        /// V2 layout: the same assembly data is kept in child elements instead, while Name and
        /// Version stay attributes so XPath predicates can match on them.
        /// </summary>
        private const string XmlAssemblyNameElementName = "AssemblyName";
        private const string XmlAssemblyVersionElementName = "AssemblyVersion";
        private const string XmlAssemblyFileNameElementName = "AssemblyFileName";

        private const string XmlTypeElementName = "Type";
        private const string XmlTypeNameAttributeName = "TypeName";

        private const string XmlTypeNameElementName = "TypeName";
        private const string XmlTypePersistNameElementName = "PersistName";
        private const string XmlTypePersistTextElementName = "PersistText";
        private const string XmlTypeExtraInformationElementName = "ExtraInformation";

        /// <summary>
        /// The live registration tree; LoadComponentRegistrations replaces this object outright
        /// when it upgrades a 1.0 file, so a reference taken earlier then points at the discarded
        /// document.
        /// </summary>
        private XmlDocument m_registrationXml;
        /// <summary>
        /// Created only in LoadComponentRegistrations; until then it is null and no prefixed XPath
        /// lookup can resolve.
        /// </summary>
        private XmlNamespaceManager m_namespaceManager;
        /// <summary>
        /// Format that new documents are written in; ToString(2) keeps major and minor only, so the
        /// text form is "2.0", the key used by every version switch.
        /// </summary>
        private static readonly Version XmlFormatVersionCurrent = new Version (2, 0, 0, 0);
        /// <summary>
        /// Because this is "2.0", the Add dispatchers always reach their V2 builders and the
        /// registration file name resolves to the V2 file.
        /// </summary>
        private static readonly string XmlFormatVersionCurrentText = XmlFormatVersionCurrent.ToString (2);
        private static Logger m_logger = Logger.Create (typeof(FactoryComponentXml));

        /// <summary>
        /// Cached on first successful resolution; later resolutions only compare against it and
        /// warn, never overwrite it.
        /// </summary>
        private String m_pathRegistrationDirectory;
        /// <summary>
        /// Resolved once, for the version passed on the first call (the current format from the
        /// constructor), so it names the V2 file.
        /// </summary>
        private String m_pathRegistrationFileName;
        /// <summary>
        /// Format version read from the loaded file; set to the current version after an upgrade.
        /// </summary>
        private Version m_currentXmlVersion;

        public
        FactoryComponentXml ()
            {
            // Starts with an empty document; nothing is read until LoadComponentRegistrations is
            // called.
            m_registrationXml = new XmlDocument ();
            // Only caches the registration directory and file name; create: false means no
            // directory is made here.
            GetCheckRegistrationFile (XmlFormatVersionCurrentText, create: false);
            }

        public
        XmlDocument RegistrationXml
            {
            // Exposes the live document, not a copy; changes made through it are what
            // WriteComponentRegistrations saves.
            get { return m_registrationXml; }
            }

        public XmlNode AddAssemblyXml (IFactoryComponentAssembly assembly)
            {
            XmlNode xmlNode = null;

            // The switch is on the constant format text, not on the loaded file's version, so new
            // nodes are always built in the current layout.
            switch (XmlFormatVersionCurrentText)
                {
                case "1.0":
                    xmlNode = AddAssemblyXmlV1 (assembly);
                    break;

                case "2.0":
                    xmlNode = AddAssemblyXmlV2 (assembly);
                    break;

                // Reached only if the current format constant names a version without a builder.
                default:
                    throw ErrorUtility.InvalidOperation ("{0} - unknown format version: '{1}'",
                        "FactoryComponentXml.AddAssemblyXml",
                        XmlFormatVersionCurrent.ToString (2));
                }

            return xmlNode;
            }

        public XmlNode AddCategoryXml (IFactoryComponentCategory category)
            {
            XmlNode xmlNode = null;

            switch (XmlFormatVersionCurrentText)
                {
                case "1.0":
                    xmlNode = AddCategoryXmlV1 (category);
                    break;

                case "2.0":
                    xmlNode = AddCategoryXmlV2 (category);
                    break;

                default:
                    throw ErrorUtility.InvalidOperation ("{0} - unknown format version: '{1}'",
                        "FactoryComponentXml.AddCategoryXml",
                        XmlFormatVersionCurrent.ToString (2));
                }

            return xmlNode;
            }

        public XmlNode AddTypeXml (IFactoryComponentType type)
            {
            XmlNode xmlNode = null;

            switch (XmlFormatVersionCurrentText)
                {
                case "1.0":
                    xmlNode = AddTypeXmlV1 (type);
                    break;

                case "2.0":
                    xmlNode = AddTypeXmlV2 (type);
                    break;

                default:
                    throw ErrorUtility.InvalidOperation ("{0} - unknown format version: '{1}'",
                        "FactoryComponentXml.AddTypeXml",
                        XmlFormatVersionCurrent.ToString (2));
                }

            return xmlNode;
            }

        public XmlNode AddTypeExtraInformationXml (IFactoryComponentType type,
                                            IFactoryComponentTypeExtraInformation extraInformation)
            {
            XmlNode xmlNode = null;
            // Only 2.0 has a builder because the V1 layout has no extra-information entries.
            switch (XmlFormatVersionCurrentText)
            {
                case "2.0":
                    xmlNode = AddTypeExtraInformationXmlV2 (type, extraInformation);
                    break;

                default:
                    throw ErrorUtility.InvalidOperation ("{0} - unknown format version: '{1}'",
                        "FactoryComponentXml.AddTypeExtraInformationXml",
                        XmlFormatVersionCurrent.ToString (2));
            }

            return xmlNode;
            }

        public void CreateEmptyRegistrationXml ()
            {
            // we only create an empty Xml registration if there are no nodes
            if (m_registrationXml.ChildNodes.Count > 0) return;

            // The flag is required by the helper's signature but ignored here; a new root is
            // always new.
            bool modified = false;
            // create platform components root element
            XmlElement factoryElement = m_registrationXml.CreateElement (XmlTopElementName, XmlNamespaceAttributeV2);
            // Root attributes: VersionFormat "2.0" lets a later load pick the V2 reader, Name is
            // "Components", and xmlns repeats the V2 namespace.
            AddAttributeRegistrationXml (factoryElement, XmlVersionFormatAttributeName, XmlFormatVersionCurrentText, ref modified);
            AddAttributeRegistrationXml (factoryElement, XmlNameAttributeName, XmlTopAttributeName, ref modified);
            AddAttributeRegistrationXml (factoryElement, XmlNamespaceAttributeName, XmlNamespaceAttributeV2, ref modified);
            // Appending makes this the DocumentElement that category builders attach to and that
            // LoadComponentRegistrations reads the VersionFormat from.
            m_registrationXml.AppendChild (factoryElement);
            }

        /// <summary>
        /// Resolves a special folder to a path and hands it to the string overload; any failure,
        /// including in GetFolderPath itself, is logged and gives null, which tells
        /// GetCheckRegistrationFilename to try the next location.
        /// </summary>
        public string GetCheckDirectoryCommon (Environment.SpecialFolder folder, string subDirectory, bool create)
            {
            String directory = null;
            try
                {
                directory = Environment.GetFolderPath (folder);
                // The string overload does its own catching, so the handlers below mainly cover
                // GetFolderPath failures.
                return GetCheckDirectoryCommon (directory, subDirectory, create);
                }
            catch (UnauthorizedAccessException error)
                {
                m_logger.LogIf (TraceLevel.Error,
                    "FactoryComponentXml.GetCheckDirectoryCommon - not authorized to create directory: '{0}' - error: '{1}'",
                    directory ?? String.Empty, error.Message);
                }
            catch (System.Security.SecurityException error)
                {
                m_logger.LogIf (TraceLevel.Error,
                    "FactoryComponentXml.GetCheckDirectoryCommon - security error creating directory: '{0}' - error: '{1}'",
                    directory ?? String.Empty, error.Message);
                }
            catch (Exception error)
                {
                m_logger.LogIf (TraceLevel.Error,
                    "FactoryComponentXml.GetCheckDirectoryCommon - general (serious) error creating directory: '{0}' - error: '{1}'",
                    directory ?? String.Empty, error.Message);
                }
            return null;
            }

        /// <summary>
        /// Returns the directory (with subDirectory appended when given), or null for an empty
        /// input or any error. With create false the path is returned without checking that it
        /// exists; with create true a missing directory is created first.
        /// </summary>
        public string GetCheckDirectoryCommon (string directory, string subDirectory, bool create)
            {
            if (String.IsNullOrEmpty (directory))
                return null;
            try
                {
                // An empty subDirectory leaves the path unchanged, which is how every call in this
                // class uses it.
                if (!String.IsNullOrEmpty (subDirectory))
                    {
                    directory = Path.Combine (directory, subDirectory);
                    }
                if (create)
                    {
                    // if directory does not exist, create it
                    if (!Directory.Exists (directory))
                        {
                        Directory.CreateDirectory (directory);
                        }
                    }
                // directory created or exists already
                return directory;
                }
            catch (UnauthorizedAccessException error)
                {
                m_logger.LogIf (TraceLevel.Error,
                    "FactoryComponentXml.GetCheckDirectoryCommon - not authorized to create directory: '{0}' - error: '{1}'",
                    directory, error.Message);
                }
            catch (System.Security.SecurityException error)
                {
                m_logger.LogIf (TraceLevel.Error,
                    "FactoryComponentXml.GetCheckDirectoryCommon - security error creating directory: '{0}' - error: '{1}'",
                    directory, error.Message);
                }
            catch (Exception error)
                {
                m_logger.LogIf (TraceLevel.Error,
                    "FactoryComponentXml.GetCheckDirectoryCommon - general (serious) error creating directory: '{0}' - error: '{1}'",
                    directory, error.Message);
                }
            // Null after a logged exception; callers treat null as "location unknown".
            return null;
            }

        /// <summary>
        /// Fills the cached file name once and, with create true, makes sure the cached directory
        /// exists; an empty version throws before anything is resolved.
        /// </summary>
        public void GetCheckRegistrationFile (string version, bool create)
            {
            if (String.IsNullOrEmpty (version)) throw ErrorUtility.NullBlankString (
                    "version",
                    "FactoryComponentCategoryCollection.GetCheckRegistrationFile");

            // Once both fields are set this does nothing, so a later call with another version
            // does not change the cached file name.
            if (m_pathRegistrationDirectory == null || m_pathRegistrationFileName == null)
                {
                m_pathRegistrationFileName = GetCheckRegistrationFilename (version, create);
                }
            // Only WriteComponentRegistrations passes create true, so directories are created only
            // when a file is about to be written.
            if (create)
                {
                if (!Directory.Exists (m_pathRegistrationDirectory))
                    {
                    Directory.CreateDirectory (m_pathRegistrationDirectory);
                    }
                }
            }

        /// <summary>
        /// Picks the registration directory and maps a version to a file name inside it: "1.0"
        /// gives PlatformComponents.xml and "2.0" gives PlatformComponentsV2.xml. For example, a
        /// cached directory D:\Docs with "2.0" yields D:\Docs\PlatformComponentsV2.xml. Any other
        /// version throws, but only when a directory was found; otherwise null is returned.
        /// </summary>
        public string GetCheckRegistrationFilename (string version, bool create)
            {
            if (String.IsNullOrEmpty (version)) throw ErrorUtility.NullBlankString (
                    "version",
                    "FactoryComponentCategoryCollection.GetCheckRegistrationFilename");

            String directory = null;

            // we check the following directories in sequence to check for the registration file
            // the user's documents folder
            // \Windows
            // \
            directory = GetCheckDirectoryCommon (Environment.SpecialFolder.Personal,
                                String.Empty, create);

            // The fallbacks run with create false, so the Windows and root paths are returned as
            // they are and not checked or made.
            if (directory == null) directory = GetCheckDirectoryCommon (@"\Windows",
                                                String.Empty,
                                                create: false);

            // Only reached if the Windows path also came back null.
            if (directory == null) directory = GetCheckDirectoryCommon (@"\",
                                                String.Empty, create: false);

            // When a directory is already cached, the newly found one is only compared
            // (case-insensitively) and the cached one is still used for the returned name.
            if (m_pathRegistrationDirectory != null)
                {
                if (String.Compare (directory, m_pathRegistrationDirectory,
                        StringComparison.InvariantCultureIgnoreCase) != 0)
                    {
                    // we warn about different registration file locations
                    m_logger.LogIf (TraceLevel.Warning,
                        "{0} - Two different directories ('{1}' and '{2}') has been determined for the location of the Platform Component Registration file",
                            "FactoryComponentCategoryCollection.GetCheckRegistrationFilename",
                            m_pathRegistrationDirectory, directory);
                    }
                }
            else
                {
                // The first non-null or null result is stored; a stored null lets the next call
                // try again.
                m_pathRegistrationDirectory = directory;
                }

            if (m_pathRegistrationDirectory != null)
                {
                switch (version)
                    {
                    case "1.0":
                    return Path.Combine (m_pathRegistrationDirectory, "PlatformComponents.xml");

                    case "2.0":
                    return Path.Combine (m_pathRegistrationDirectory, "PlatformComponentsV2.xml");

                    default:
                    throw ErrorUtility.ArgumentRange (
                        "version",
                        "{0} - Unknown version: '{1}'",
                        "FactoryComponentCategoryCollection.GetCheckRegistrationFilename", version);
                    }
                }
            // No directory could be determined, so there is no file name for any version.
            return null;
            }

        public void LoadComponentRegistrations (FactoryComponentCategoryCollection categories)
            {
            // Holds m_lock for the whole load so it cannot interleave with
            // WriteComponentRegistrations.
            lock (m_lock)
                {
                // we check/make sure the registration file directory exists
                GetCheckRegistrationFile (XmlFormatVersionCurrentText, create: false);
                // we maybe opening an old version file
                String registrationFileNameVersion1 = GetCheckRegistrationFilename ("1.0", false);
                // Both candidate names share the cached directory and differ only in file name.
                String registrationFileNameVersion2 = GetCheckRegistrationFilename ("2.0", false);

                // With no location at all the document and namespace manager are left as they
                // were, and nothing is loaded into the collection.
                if (registrationFileNameVersion1 == null && registrationFileNameVersion2 == null)
                    {
                    m_logger.LogIf (TraceLevel.Error,
                        "{0} - Cannot determine the location of the: '{1}' file to read component registrations from",
                        "FactoryComponentCategoryCollection.LoadComponentRegistrations",
                        "PlatformComponentsV2.xml");
                    return;
                    }

                // File.Exists returns false for a null path, so a missing name counts as a missing
                // file. With neither file present, an empty 2.0 root is made, which the version
                // check below reads back as 2.0.
                if (!File.Exists (registrationFileNameVersion1) && !File.Exists (registrationFileNameVersion2))
                    {
                    CreateEmptyRegistrationXml ();
                    }
                else
                    {
                    String registrationFileName = String.Empty;
                    // The V2 file wins when both exist; the V1 file is read only when it is the
                    // only one.
                    if (File.Exists (registrationFileNameVersion2))
                        {
                        registrationFileName = registrationFileNameVersion2;
                        }
                    else if (File.Exists (registrationFileNameVersion1))
                        {
                        registrationFileName = registrationFileNameVersion1;
                        }
                    using (XmlTextReader xmlReader = new XmlTextReader (registrationFileName))
                        {
                        // With no resolver, external DTDs and entities named in the file are not
                        // fetched.
                        xmlReader.XmlResolver = null;
                        // Load replaces the whole content of the current document with the file's
                        // content.
                        m_registrationXml.Load (xmlReader);
                        }
                    }
                // Built on the current document's name table; the prefix is bound below once the
                // format is known.
                m_namespaceManager = new XmlNamespaceManager (m_registrationXml.NameTable);

                // we check Xml format version
                XmlNode ndHead     = m_registrationXml.DocumentElement;
                // The root must carry VersionFormat, otherwise the else branch throws.
                XmlAttribute atVer = ndHead.Attributes[XmlVersionFormatAttributeName];
                if (atVer != null)
                    {
                    // Version parsing throws on malformed text, and ToString(2) needs at least
                    // major and minor. For example "2.0.1" becomes "2.0" and selects the V2
                    // reader.
                    m_currentXmlVersion = new Version (atVer.Value);
                    // Binding exactly one prefix means only the matching reader's XPath
                    // expressions resolve.
                    switch (m_currentXmlVersion.ToString (2))
                        {
                        case "1.0":
                            m_namespaceManager.AddNamespace ("factoryV1", XmlNamespaceAttributeV1);
                            LoadCategoriesV1 (categories);
                            break;

                        case "2.0":
                            m_namespaceManager.AddNamespace ("factoryV2", XmlNamespaceAttributeV2);
                            LoadCategoriesV2 (categories);
                            break;

                        default:
                            throw ErrorUtility.InvalidOperation (
                                "{0} - Unknown format version: '{1}' of component registration file: '{2}'",
                                "FactoryComponentCategoryCollection.LoadComponentRegistrations",
                                atVer.Value, Path.GetFileName (m_pathRegistrationFileName));
                        }
                    }
                else
                    {
                    throw ErrorUtility.InvalidOperation (
                        "{0} - Invalid XML format for component registration file: '{1}' - no Format Version specified",
                        "FactoryComponentCategoryCollection.LoadComponentRegistrations",
                        Path.GetFileName (m_pathRegistrationFileName));
                    }

                // A 1.0 file has now filled the collections through the V1 readers. The document
                // is rebuilt from those collections in the 2.0 layout, in memory only, until
                // WriteComponentRegistrations saves it to the V2 file name.
                if (m_currentXmlVersion.ToString (2) != XmlFormatVersionCurrentText)
                    {
                    // we upgrade the loaded version to the new version
                    m_registrationXml = new XmlDocument ();
                    // Prefix rebinding so the factoryV2 lookups made by the V2 builders below
                    // resolve.
                    m_namespaceManager.RemoveNamespace ("factoryV1", XmlNamespaceAttributeV1);
                    m_namespaceManager.AddNamespace ("factoryV2", XmlNamespaceAttributeV2);
                    CreateEmptyRegistrationXml ();
                    // Categories are added first, then their assemblies, then types; each builder
                    // would also create missing parents itself. No extra-information nodes are
                    // added here, and the V1 readers create none.
                    foreach (IFactoryComponentCategory category in categories)
                        {
                        AddCategoryXmlV2 (category);
                        foreach (IFactoryComponentAssembly assembly in category.ComponentAssemblies)
                            {
                            AddAssemblyXmlV2 (assembly);
                            }
                        foreach (IFactoryComponentType type in category.ComponentTypes)
                            {
                            AddTypeXmlV2 (type);
                            }
                        }
                    // Records the upgrade so later logic sees the document as current.
                    m_currentXmlVersion = XmlFormatVersionCurrent;
                    }
                }
            }

        public void RemoveAssemblyXml (IFactoryComponentAssembly assembly)
            {
            // Matches by category name, assembly Name and the four-part Version; ToString(4)
            // throws unless all four version components are defined. The path is absolute and uses
            // the factoryV2 prefix, so it finds only V2-layout nodes.
            string xPath = string.Format (
                CultureInfo.InvariantCulture,
                "/factoryV2:Factory/factoryV2:Category[@Name=\"{0}\"]/factoryV2:Assembly[@Name=\"{1}\"][@Version=\"{2}\"]",
                assembly.Category.Name, assembly.Name, assembly.Version.ToString (4));

            XmlNode assemblyXml = m_registrationXml.SelectSingleNode (xPath, m_namespaceManager);
            if (assemblyXml != null)
                {
                // A missing node is a no-op; removing detaches the whole element, including any
                // Type children under it.
                assemblyXml.ParentNode.RemoveChild (assemblyXml);
                }
            }

        public void RemoveCategoryXml (IFactoryComponentCategory category)
            {
            // Removing a category detaches all of its assemblies, types and extra-information
            // entries with it.
            string xPath = string.Format (
                CultureInfo.InvariantCulture,
                "/factoryV2:Factory/factoryV2:Category[@Name=\"{0}\"]",
                category.Name);

            XmlNode categoryXml = m_registrationXml.SelectSingleNode (xPath, m_namespaceManager);
            if (categoryXml != null)
                {
                categoryXml.ParentNode.RemoveChild (categoryXml);
                }
            }

        /// <summary>
        /// A type is matched under its assembly by name and version.
        /// </summary>
        public void RemoveTypeXml (IFactoryComponentType type)
            {
            // Placeholders: {0} category, {1} assembly name, {4} assembly version, {2} type name,
            // {3} type version; both versions must have four components for ToString(4).
            string xPath = string.Format (
                CultureInfo.InvariantCulture,
                "/factoryV2:Factory/factoryV2:Category[@Name=\"{0}\"]/factoryV2:Assembly[@Name=\"{1}\"][@Version=\"{4}\"]/factoryV2:Type[@Name=\"{2}\"][@Version=\"{3}\"]",
                type.Category.Name, type.ComponentAssembly.Name, type.Name, type.Version.ToString (4), type.ComponentAssembly.Version.ToString (4));

            XmlNode typeXml = m_registrationXml.SelectSingleNode (xPath, m_namespaceManager);
            if (typeXml != null)
                {
                typeXml.ParentNode.RemoveChild (typeXml);
                }
            }

        public void RemoveTypeExtraInformationXml (IFactoryComponentTypeExtraInformation extraInformation)
            {
            IFactoryComponentType type = extraInformation.ComponentType;
            // Same path as the type lookup plus the Id predicate: {4} is the Id and {5} the
            // assembly version. The type is taken from extraInformation.ComponentType.
            string xPath = string.Format (
                CultureInfo.InvariantCulture,
                "/factoryV2:Factory/factoryV2:Category[@Name=\"{0}\"]/factoryV2:Assembly[@Name=\"{1}\"][@Version=\"{5}\"]/factoryV2:Type[@Name=\"{2}\"][@Version=\"{3}\"]/factoryV2:ExtraInformation[@Id=\"{4}\"]",
                type.Category.Name, type.ComponentAssembly.Name, type.Name, type.Version.ToString (4), extraInformation.Id, type.ComponentAssembly.Version.ToString (4));

            XmlNode extraInformationXml = m_registrationXml.SelectSingleNode (xPath, m_namespaceManager);
            if (extraInformationXml != null)
                extraInformationXml.ParentNode.RemoveChild (extraInformationXml);
            }

        public void WriteComponentRegistrations (IFactoryComponentCategoryCollection categories)
            {
            // The collection is only null-checked; what gets written is m_registrationXml, so
            // changes must already have been applied through the Add and Remove methods.
            if (categories == null) throw ErrorUtility.NullArgument (
                                        "categories",
                                        "FactoryComponentCategoryCollection.WriteComponentRegistrations");

            lock (m_lock)
                {
                // create: true makes the registration directory if it does not exist yet.
                GetCheckRegistrationFile (XmlFormatVersionCurrentText, create:true);
                // No resolvable location: log and skip the write, leaving any existing file
                // untouched.
                if (m_pathRegistrationFileName == null)
                    {
                    m_logger.LogIf (TraceLevel.Error,
                        "{0} - Cannot determine the location of the: '{1}' file to write component registrations into",
                        "FactoryComponentCategoryCollection.WriteComponentRegistrations",
                        "PlatformComponentsV2.xml");
                    return;
                    }

                // true makes the encoder emit a UTF-8 byte order mark at the start of the file.
                UTF8Encoding utf8 = new UTF8Encoding (true);
                // The writer creates or overwrites the file at the cached path, which is the V2
                // file name.
                using (XmlTextWriter xmlWriter = new XmlTextWriter (m_pathRegistrationFileName, utf8))
                    {
                    // Indented output keeps the file readable; it does not change what is read
                    // back except for whitespace.
                    xmlWriter.Formatting = Formatting.Indented;
                    m_registrationXml.Save (xmlWriter);
                    }
                }
            }

        /// <summary>
        /// Finds or creates the V1-layout assembly node and brings its attributes up to date. A
        /// missing node gets its category through the dispatcher and is created in the V2
        /// namespace. Modified is re-stamped only when a data attribute was added or changed, so
        /// re-adding an unchanged assembly leaves the stamp alone.
        /// </summary>
        public
        XmlNode AddAssemblyXmlV1 (IFactoryComponentAssembly assembly)
            {
            bool modified = false;

            XmlNode assemblyElement = GetAssemblyXmlNode (assembly, "V1");
            if (assemblyElement == null)
                {
                // Goes through the dispatcher, so the parent category is found or built by the
                // current-format builder.
                XmlNode categoryElement = AddCategoryXml (assembly.Category);

                assemblyElement = m_registrationXml.CreateElement (XmlAssemblyElementName, XmlNamespaceAttributeV2);
                categoryElement.AppendChild (assemblyElement);
                AddAttributeRegistrationXml (assemblyElement, XmlModifiedAttributeName, GetCurrentDateTimeText (), ref modified);
                }

            // Reset so the creation stamp does not count; after this, modified reflects only the
            // attributes below. A new node still ends up true because all of them are added fresh.
            modified = false;
            AddAttributeRegistrationXml (assemblyElement, XmlNameAttributeName, assembly.Name, ref modified);
            AddAttributeRegistrationXml (assemblyElement, XmlVersionAttributeName, assembly.Version.ToString (4), ref modified);
            AddAttributeRegistrationXml (assemblyElement, XmlAssemblyNameAttributeName, assembly.AssemblyName, ref modified);
            AddAttributeRegistrationXml (assemblyElement, XmlAssemblyVersionAttributeName, assembly.AssemblyVersion.ToString (4), ref modified);
            // A null file name is stored as an empty string.
            AddAttributeRegistrationXml (assemblyElement, XmlAssemblyFileNameAttributeName, assembly.AssemblyFileName??String.Empty, ref modified);
            if (modified)
                {
                AddAttributeRegistrationXml (assemblyElement, XmlModifiedAttributeName, GetCurrentDateTimeText (), ref modified);
                }
            return assemblyElement;
            }

        /// <summary>
        /// V2 counterpart of AddAssemblyXmlV1: Name and Version stay attributes for the XPath match
        /// in GetAssemblyXmlNode, while the remaining data and the Modified stamp are child
        /// elements.
        /// </summary>
        public
        XmlNode AddAssemblyXmlV2 (IFactoryComponentAssembly assembly)
            {
            bool modified = false;

            // "V2" selects the factoryV2 prefix, so this only finds nodes loaded or built in the
            // V2 layout.
            XmlNode assemblyElement = GetAssemblyXmlNode (assembly, "V2");
            if (assemblyElement == null)
                {
                XmlNode categoryElement = AddCategoryXml (assembly.Category);

                assemblyElement = m_registrationXml.CreateElement (XmlAssemblyElementName, XmlNamespaceAttributeV2);
                categoryElement.AppendChild (assemblyElement);
                AddElementRegistrationXml (assemblyElement, XmlModifiedElementName, GetCurrentDateTimeText (), ref modified);
                }

            modified = false;
            // Changing an assembly's Name or Version here would stop later lookups with the old
            // values from matching this node.
            AddAttributeRegistrationXml (assemblyElement, XmlNameAttributeName, assembly.Name, ref modified);
            AddAttributeRegistrationXml (assemblyElement, XmlVersionAttributeName, assembly.Version.ToString (4), ref modified);
            AddElementRegistrationXml (assemblyElement, XmlAssemblyNameElementName, assembly.AssemblyName, ref modified);
            AddElementRegistrationXml (assemblyElement, XmlAssemblyVersionElementName, assembly.AssemblyVersion.ToString (4), ref modified);
            AddElementRegistrationXml (assemblyElement, XmlAssemblyFileNameElementName, assembly.AssemblyFileName??String.Empty, ref modified);
            if (modified)
                {
                AddElementRegistrationXml (assemblyElement, XmlModifiedElementName, GetCurrentDateTimeText (), ref modified);
                }
            return assemblyElement;
            }

        /// <summary>
        /// Finds or creates the V1-layout category node; its only data is the Name attribute, and
        /// Modified is re-stamped only when Name was added or changed.
        /// </summary>
        public
        XmlNode AddCategoryXmlV1 (IFactoryComponentCategory category)
            {
            bool modified = false;

            XmlNode categoryElement = GetCategoryXmlNode (category, "V1");
            if (categoryElement == null)
                {
                categoryElement = m_registrationXml.CreateElement (XmlCategoryElementName, XmlNamespaceAttributeV2);
                // Appended under DocumentElement, so a root must exist first, from a load or from
                // CreateEmptyRegistrationXml.
                m_registrationXml.DocumentElement.AppendChild (categoryElement);
                AddAttributeRegistrationXml (categoryElement, XmlModifiedAttributeName, GetCurrentDateTimeText (), ref modified);
                }

            modified = false;
            AddAttributeRegistrationXml (categoryElement, XmlNameAttributeName, category.Name, ref modified);
            if (modified)
                {
                AddAttributeRegistrationXml (categoryElement, XmlModifiedAttributeName, GetCurrentDateTimeText (), ref modified);
                }
            return categoryElement;
            }

        /// <summary>
        /// V2 counterpart: the Modified stamp is a child element and Name stays an attribute for
        /// the XPath match in GetCategoryXmlNode.
        /// </summary>
        public
        XmlNode AddCategoryXmlV2 (IFactoryComponentCategory category)
            {
            bool modified = false;

            // A category found here is matched on Name, so the Name update below can only set it
            // on a newly created node.
            XmlNode categoryElement = GetCategoryXmlNode (category, "V2");
            if (categoryElement == null)
                {
                categoryElement = m_registrationXml.CreateElement (XmlCategoryElementName, XmlNamespaceAttributeV2);
                m_registrationXml.DocumentElement.AppendChild (categoryElement);
                AddElementRegistrationXml (categoryElement, XmlModifiedElementName, GetCurrentDateTimeText (), ref modified);
                }

            modified = false;
            AddAttributeRegistrationXml (categoryElement, XmlNameAttributeName, category.Name, ref modified);
            if (modified)
                {
                AddElementRegistrationXml (categoryElement, XmlModifiedElementName, GetCurrentDateTimeText (), ref modified);
                }
            return categoryElement;
            }

        /// <summary>
        /// Finds or creates the V1-layout type node under its assembly, and keeps Name, Version,
        /// TypeName and the assembly's AssemblyName as attributes, re-stamping Modified only on a
        /// change.
        /// </summary>
        public
        XmlNode AddTypeXmlV1 (IFactoryComponentType type)
            {
            bool modified = false;

            XmlNode typeElement = GetTypeXmlNode (type, "V1");
            if (typeElement == null)
                {
                // Builds or finds the parent assembly through the dispatcher, which in turn makes
                // sure its category exists.
                XmlNode assemblyElement = AddAssemblyXml (type.ComponentAssembly);

                typeElement = m_registrationXml.CreateElement (XmlTypeElementName, XmlNamespaceAttributeV2);
                assemblyElement.AppendChild (typeElement);
                AddAttributeRegistrationXml (typeElement, XmlModifiedAttributeName, GetCurrentDateTimeText (), ref modified);
                }

            modified = false;
            AddAttributeRegistrationXml (typeElement, XmlNameAttributeName, type.Name, ref modified);
            AddAttributeRegistrationXml (typeElement, XmlVersionAttributeName, type.Version.ToString (4), ref modified);
            AddAttributeRegistrationXml (typeElement, XmlTypeNameAttributeName, type.TypeName, ref modified);
            AddAttributeRegistrationXml (typeElement, XmlAssemblyNameAttributeName, type.ComponentAssembly.AssemblyName, ref modified);
            if (modified)
                {
                AddAttributeRegistrationXml (typeElement, XmlModifiedAttributeName, GetCurrentDateTimeText (), ref modified);
                }
            return typeElement;
            }

        /// <summary>
        /// V2 type builder: finds the node by Name and Version under its assembly, or creates it
        /// together with its missing parents, then syncs TypeName and AssemblyName as child
        /// elements and adds persist data when present.
        /// </summary>
        public
        XmlNode AddTypeXmlV2 (IFactoryComponentType type)
            {
            bool modified = false;

            // The lookup goes through the category and assembly nodes, so a type is matched only
            // within the right category and assembly version.
            XmlNode typeElement = GetTypeXmlNode (type, "V2");
            if (typeElement == null)
                {
                XmlNode assemblyElement = AddAssemblyXml (type.ComponentAssembly);

                typeElement = m_registrationXml.CreateElement (XmlTypeElementName, XmlNamespaceAttributeV2);
                assemblyElement.AppendChild (typeElement);
                AddElementRegistrationXml (typeElement, XmlModifiedElementName, GetCurrentDateTimeText (), ref modified);
                }

            modified = false;
            AddAttributeRegistrationXml (typeElement, XmlNameAttributeName, type.Name, ref modified);
            AddAttributeRegistrationXml (typeElement, XmlVersionAttributeName, type.Version.ToString (4), ref modified);
            // The AssemblyName element is written for reference; LoadTypesV2 does not read it
            // back.
            AddElementRegistrationXml (typeElement, XmlTypeNameElementName, type.TypeName, ref modified);
            AddElementRegistrationXml (typeElement, XmlAssemblyNameElementName, type.ComponentAssembly.AssemblyName, ref modified);

            // Requires the concrete FactoryComponentType; any other implementation of the
            // interface throws InvalidCastException here.
            FactoryComponentType factoryComponentType = (FactoryComponentType)type;
            // Persist data is written only when the name is non-empty and the text non-null.
            // Elements written earlier are not removed when these later become empty.
            if ((!String.IsNullOrEmpty (factoryComponentType.PersistName)) && (factoryComponentType.PersistText != null))
                {
                AddElementRegistrationXml (typeElement, XmlTypePersistNameElementName, factoryComponentType.PersistName, ref modified);
                AddElementRegistrationXml (typeElement, XmlTypePersistTextElementName, factoryComponentType.PersistText, ref modified);
                }

            if (modified)
                {
                AddElementRegistrationXml (typeElement, XmlModifiedElementName, GetCurrentDateTimeText (), ref modified);
                }
            return typeElement;
            }

        /// <summary>
        /// Finds or creates an ExtraInformation node, identified by Id, under its type, then syncs
        /// the persist name and text as child elements. Lookup uses extraInformation.ComponentType
        /// while creation uses type, so both must refer to the same type.
        /// </summary>
        public XmlNode AddTypeExtraInformationXmlV2 (IFactoryComponentType type,
                                                     IFactoryComponentTypeExtraInformation extraInformation)
            {
            bool modified = false;

            // Only the V2 layout has these nodes, so the lookup is always by the factoryV2 prefix.
            XmlNode typeExtraInformationElement = GetTypeExtraInformationXmlNode (extraInformation, "V2");
            if (typeExtraInformationElement == null)
                {
                // Through the dispatcher, which builds the type and, if needed, its assembly and
                // category.
                XmlNode typeElement = AddTypeXml (type);

                typeExtraInformationElement = m_registrationXml.CreateElement (XmlTypeExtraInformationElementName, XmlNamespaceAttributeV2);
                typeElement.AppendChild (typeExtraInformationElement);
                AddElementRegistrationXml (typeExtraInformationElement, XmlModifiedElementName, GetCurrentDateTimeText (), ref modified);
                }

            // Reset so only the data syncs below decide whether Modified is re-stamped.
            modified = false;
            AddAttributeRegistrationXml (typeExtraInformationElement, XmlIdAttributeName, extraInformation.Id, ref modified);
            // Requires the concrete FactoryComponentTypeExtraInformation to reach PersistName and
            // PersistText.
            FactoryComponentTypeExtraInformation factoryComponentTypeExtraInformation = (FactoryComponentTypeExtraInformation)extraInformation;
            AddElementRegistrationXml (typeExtraInformationElement, XmlTypePersistNameElementName, factoryComponentTypeExtraInformation.PersistName, ref modified);
            AddElementRegistrationXml (typeExtraInformationElement, XmlTypePersistTextElementName, factoryComponentTypeExtraInformation.PersistText, ref modified);

            if (modified)
                {
                AddElementRegistrationXml (typeExtraInformationElement, XmlModifiedElementName, GetCurrentDateTimeText (), ref modified);
                }
            return typeExtraInformationElement;
            }

        private XmlAttribute AddAttributeRegistrationXml (XmlNode node, string name, string value, ref bool modified)
            {
            XmlAttribute attribute = node.Attributes[name];
            // New attributes are created without a namespace, matching the unprefixed @Name,
            // @Version and @Id predicates in the XPath lookups.
            if (attribute == null)
                {
                attribute = m_registrationXml.CreateAttribute (name);
                node.Attributes.Append (attribute);
                modified = true;
                }
            // Equal values leave the node and flag untouched, so repeated calls with the same data
            // report no change.
            if (attribute.Value != value)
                {
                attribute.Value = value;
                modified = true;
                }
            return attribute;
            }

        /// <summary>
        /// Ensures parentNode has a child element named name holding one text node with value,
        /// creating either if missing and flagging any addition or change. Returns the element, not
        /// the text node.
        /// </summary>
        private XmlNode AddElementRegistrationXml (XmlNode parentNode, string name, string value, ref bool modified)
            {
            XmlNode element = null;
            // Matches by qualified Name; V2 elements carry no prefix, so this is the plain element
            // name, and the first match is used.
            foreach (XmlNode childNode in parentNode.ChildNodes)
                {
                if (childNode.Name == name)
                    {
                    element = childNode;
                    break;
                    }
                }
            if (element == null)
                {
                // Created in the V2 namespace, so the new child inherits the root's default
                // namespace and is written without a prefix.
                element = m_registrationXml.CreateElement (name, XmlNamespaceAttributeV2);
                parentNode.AppendChild (element);
                modified = true;
                }

            XmlNode textNode = null;
            foreach ( XmlNode childNode in element.ChildNodes )
                {
                if (childNode.NodeType == XmlNodeType.Text)
                    {
                    // there is only one text subelement in an element
                    textNode = childNode;
                    break;
                    }
                }
            // A new text node already holds value, so the comparison below does not flag it a
            // second time.
            if (textNode == null)
                {
                textNode = m_registrationXml.CreateTextNode (value);
                element.AppendChild (textNode);
                modified = true;
                }
            // Replaces the text in place; other child nodes of the element are left as they are.
            if (textNode.Value != value)
                {
                textNode.Value = value;
                modified = true;
                }
            return element;
            }

        /// <summary>
        /// Reads the text of the first child element with this name. It returns null when the
        /// element is missing or has no text child; for example an empty PersistName element reads
        /// as null.
        /// </summary>
        private string GetElementValueRegistrationXml (XmlNode parentNode, string name)
            {
            XmlNode element = null;
            foreach (XmlNode childNode in parentNode.ChildNodes)
                {
                if (childNode.Name == name)
                    {
                    element = childNode;
                    break;
                    }
                }
            // The readers rely on this null for optional elements, but a null AssemblyVersion
            // makes the Version constructor in LoadAssembliesV2 throw.
            if (element == null)
                {
                return null;
                }

            foreach (XmlNode childNode in element.ChildNodes)
                {
                if (childNode.NodeType == XmlNodeType.Text)
                    {
                    // there is only one text subelement in an element
                    return childNode.Value;
                    }
                }
            return null;
            }

        /// <summary>
        /// version is the prefix suffix "V1" or "V2", not a format number. The assembly is searched
        /// only inside its category's node and is null when that category is missing.
        /// </summary>
        public XmlNode GetAssemblyXmlNode (IFactoryComponentAssembly assembly, string version)
            {
            XmlNode categoryXmlNode = GetCategoryXmlNode (assembly.Category, version);
            if (categoryXmlNode == null)
                {
                return null;
                }

            string xPath = string.Format(
                CultureInfo.InvariantCulture,
                "factory{2}:Assembly[@Name=\"{0}\"][@Version=\"{1}\"]",
                assembly.Name, assembly.Version.ToString (4), version);

            return (categoryXmlNode.SelectSingleNode (xPath, m_namespaceManager));
            }

        /// <summary>
        /// Returns null when the document has no root yet, so the builders know to create the
        /// category.
        /// </summary>
        public XmlNode GetCategoryXmlNode (IFactoryComponentCategory category, string version)
            {
            XmlNode factoryXmlNode = m_registrationXml.DocumentElement;
            if (factoryXmlNode == null)
                {
                return null;
                }

            // Absolute path from the root; for example, category "Readers" with "V2" gives
            // /factoryV2:Factory/factoryV2:Category[@Name="Readers"].
            string xPath = string.Format(
                CultureInfo.InvariantCulture,
                "/factory{2}:{0}/factory{2}:Category[@Name=\"{1}\"]",
                XmlTopElementName, category.Name, version);

            return (m_registrationXml.SelectSingleNode (xPath, m_namespaceManager));
            }

        /// <summary>
        /// Third step of the lookup chain (category, then assembly, then type); null at any step
        /// means the type is not registered in that layout.
        /// </summary>
        public XmlNode GetTypeXmlNode (IFactoryComponentType type, string version)
            {
            XmlNode assemblyXmlNode = GetAssemblyXmlNode (type.ComponentAssembly, version);
            if (assemblyXmlNode == null)
                {
                return null;
                }

            string xPath = string.Format(
                CultureInfo.InvariantCulture,
                "factory{2}:Type[@Name=\"{0}\"][@Version=\"{1}\"]",
                type.Name, type.Version.ToString (4), version);

            return (assemblyXmlNode.SelectSingleNode (xPath, m_namespaceManager));
            }

        /// <summary>
        /// Last step of the chain: finds the ExtraInformation child with a matching Id under the
        /// type node, or null when the type or the entry is missing.
        /// </summary>
        public XmlNode GetTypeExtraInformationXmlNode (IFactoryComponentTypeExtraInformation extraInformation, string version)
            {
            XmlNode typeXmlNode = GetTypeXmlNode (extraInformation.ComponentType, version);
            if (typeXmlNode == null)
                {
                return null;
                }

            string xPath = string.Format (
                CultureInfo.InvariantCulture,
                "factory{1}:ExtraInformation[@Id=\"{0}\"]",
                extraInformation.Id, version);

            return (typeXmlNode.SelectSingleNode (xPath, m_namespaceManager));
            }

        /// <summary>
        /// Local time in the "O" round-trip format, which includes the local UTC offset and
        /// fractional seconds and does not vary with culture.
        /// </summary>
        private string GetCurrentDateTimeText ()
            {
            return string.Format (CultureInfo.InvariantCulture, "{0:O}", DateTime.Now);
            }

        /// <summary>
        /// Receives the Category node from LoadCategoriesV1 and creates one assembly per V1
        /// Assembly child, then loads that assembly's types.
        /// </summary>
        private void LoadAssembliesV1 (XmlNode assemblyNode, IFactoryComponentCategory category)
            {
            string xPath = string.Format (CultureInfo.InvariantCulture, "factoryV1:Assembly");
            XmlNodeList elementList = assemblyNode.SelectNodes(xPath, m_namespaceManager);
            foreach (XmlNode nodeAssembly in elementList)
                {
                // All five attributes are required: a missing one fails at .Value, and a malformed
                // version fails in the Version constructor.
                string assemblyComponentName   = nodeAssembly.Attributes[XmlNameAttributeName].Value;
                Version assemblyComponentVersion = new Version (nodeAssembly.Attributes[XmlVersionAttributeName].Value);
                string assemblyName             = nodeAssembly.Attributes[XmlAssemblyNameAttributeName].Value;
                Version assemblyVersion          = new Version (nodeAssembly.Attributes[XmlAssemblyVersionAttributeName].Value);
                string assemblyFileName         = nodeAssembly.Attributes[XmlAssemblyFileNameAttributeName].Value;

                // The cast to the concrete collection is needed to reach its Create method.
                FactoryComponentAssemblyCollection ass = (FactoryComponentAssemblyCollection)category.ComponentAssemblies;
                IFactoryComponentAssembly iAssembly = ass.Create (assemblyComponentVersion,
                    assemblyComponentName, assemblyName, assemblyVersion, assemblyFileName);

                // Types are read from under this assembly's node and linked to the assembly just
                // created.
                LoadTypesV1 (nodeAssembly, iAssembly);
                }
            }

        /// <summary>
        /// V2 counterpart: Name and Version come from attributes, the other assembly data from
        /// child elements through GetElementValueRegistrationXml.
        /// </summary>
        private void LoadAssembliesV2 (XmlNode assemblyNode, IFactoryComponentCategory category)
            {
            string xPath = string.Format (CultureInfo.InvariantCulture, "factoryV2:Assembly");
            XmlNodeList elementList = assemblyNode.SelectNodes(xPath, m_namespaceManager);
            foreach (XmlNode nodeAssembly in elementList)
                {
                string assemblyComponentName   = nodeAssembly.Attributes[XmlNameAttributeName].Value;
                Version assemblyComponentVersion = new Version (nodeAssembly.Attributes[XmlVersionAttributeName].Value);
                // A missing AssemblyName or AssemblyFileName element yields null and is passed on
                // to Create as null.
                string  assemblyName             = GetElementValueRegistrationXml (nodeAssembly, XmlAssemblyNameElementName);
                // AssemblyVersion must be present and parseable, because a null or malformed text
                // makes the Version constructor throw.
                Version assemblyVersion          = new Version (GetElementValueRegistrationXml (nodeAssembly, XmlAssemblyVersionElementName));
                string  assemblyFileName         = GetElementValueRegistrationXml (nodeAssembly, XmlAssemblyFileNameElementName);

                FactoryComponentAssemblyCollection ass = (FactoryComponentAssemblyCollection)category.ComponentAssemblies;
                IFactoryComponentAssembly iAssembly = ass.Create (assemblyComponentVersion,
                    assemblyComponentName, assemblyName, assemblyVersion, assemblyFileName);

                LoadTypesV2 (nodeAssembly, iAssembly);
                }
            }

        /// <summary>
        /// Entry point of the V1 read: selects every Category under the root through the factoryV1
        /// prefix and, for each, creates a category from its Name attribute and loads its
        /// assemblies.
        /// </summary>
        private void LoadCategoriesV1 (FactoryComponentCategoryCollection categories)
            {
            string xPath = string.Format (CultureInfo.InvariantCulture, "/factoryV1:{0}/factoryV1:Category", XmlTopElementName);
            XmlNodeList elementList = m_registrationXml.SelectNodes (xPath, m_namespaceManager);
            foreach (XmlNode nodeCategory in elementList)
                {
                // Name is required; a Category without it fails at .Value.
                IFactoryComponentCategory iCategory = categories.Create (nodeCategory.Attributes[XmlNameAttributeName].Value);
                LoadAssembliesV1 (nodeCategory, iCategory);
                }
            }

        /// <summary>
        /// Entry point of the V2 read, with the same walk as LoadCategoriesV1 but through the
        /// factoryV2 prefix and the V2 assembly reader.
        /// </summary>
        private void LoadCategoriesV2 (FactoryComponentCategoryCollection categories)
            {
            string xPath = string.Format (CultureInfo.InvariantCulture, "/factoryV2:{0}/factoryV2:Category", XmlTopElementName);
            XmlNodeList elementList = m_registrationXml.SelectNodes(xPath, m_namespaceManager);
            foreach (XmlNode nodeCategory in elementList)
                {
                IFactoryComponentCategory iCategory = categories.Create(nodeCategory.Attributes[XmlNameAttributeName].Value);
                LoadAssembliesV2 (nodeCategory, iCategory);
                }
            }

        // we are not exposing this method on the System.Xml level as this means internal plug-in
        // properties, and means we will be strict about how we expect it to be called
        public void LoadTypesV1 (XmlNode typeNode, IFactoryComponentAssembly componentAssembly)
            {
            // Selects the V1 Type children of the given assembly node and creates one component
            // type for each from its attributes.
            string xPath = string.Format (CultureInfo.InvariantCulture, "factoryV1:Type");
            XmlNodeList elementList = typeNode.SelectNodes(xPath, m_namespaceManager);
            foreach (XmlNode nodeType in elementList)
                {
                string typeComponentName         = nodeType.Attributes[XmlNameAttributeName].Value;
                Version typeComponentVersion     = new Version (nodeType.Attributes[XmlVersionAttributeName].Value);
                string typeTypeName              = nodeType.Attributes[XmlTypeNameAttributeName].Value;
                string typeAssemblyName          = nodeType.Attributes[XmlAssemblyNameAttributeName].Value;

                // Types are held in the category's collection, with each type linked to its
                // assembly through the Create argument.
                FactoryComponentTypeCollection typ = (FactoryComponentTypeCollection)componentAssembly.Category.ComponentTypes;
                // nobody is using the persist attributes yet - so nulls here
                typ.Create (componentAssembly, typeComponentVersion, typeComponentName,
                    typeTypeName, null, null);
                }
            }

        // we are not exposing this method on the System.Xml level as this means internal plug-in
        // properties, and means we will be strict about how we expect it to be called
        public
        void LoadTypesV2 (XmlNode assemblyNode, IFactoryComponentAssembly componentAssembly)
            {
            // Selects the V2 Type children of the assembly node; each type's extra-information
            // entries are loaded right after it is created.
            string xPath = string.Format (CultureInfo.InvariantCulture, "factoryV2:Type");
            XmlNodeList elementList = assemblyNode.SelectNodes(xPath, m_namespaceManager);
            foreach (XmlNode nodeType in elementList)
                {
                // there is more than one level of name/version...
                string  typeComponentName     = nodeType.Attributes[XmlNameAttributeName].Value;
                Version typeComponentVersion  = new Version (nodeType.Attributes[XmlVersionAttributeName].Value);
                // TypeName, PersistName and PersistText are read as element text and are null when
                // missing.
                string  typeTypeName          = GetElementValueRegistrationXml (nodeType, XmlTypeNameElementName);
                string  typePersistName       = GetElementValueRegistrationXml (nodeType, XmlTypePersistNameElementName);
                string  typePersistText       = GetElementValueRegistrationXml (nodeType, XmlTypePersistTextElementName);

                // The type collection belongs to the category, not the assembly; the assembly is
                // passed to Create to link the two.
                FactoryComponentTypeCollection typ = (FactoryComponentTypeCollection)componentAssembly.Category.ComponentTypes;
                IFactoryComponentType type = typ.Create (componentAssembly, typeComponentVersion, typeComponentName,
                    typeTypeName, typePersistName, typePersistText);
                // Needs the type just created so the entries are added to its own collection.
                LoadTypeExtraInformationsV2 (nodeType, type);
                }
            }

        /// <summary>
        /// Creates one extra-information entry per ExtraInformation child of the type node, keyed
        /// by its Id attribute, with persist name and text read from child elements.
        /// </summary>
        public void LoadTypeExtraInformationsV2 (XmlNode typeNode, IFactoryComponentType componentType)
            {
            string xPath = string.Format (CultureInfo.InvariantCulture, "factoryV2:ExtraInformation");
            XmlNodeList elementList = typeNode.SelectNodes(xPath, m_namespaceManager);
            foreach (XmlNode nodeExtraInformation in elementList)
                {
                // Id is required and fails at .Value if missing; the persist values may come back
                // null.
                string  id                      = nodeExtraInformation.Attributes[XmlIdAttributeName].Value;
                string  typePersistName         = GetElementValueRegistrationXml (nodeExtraInformation, XmlTypePersistNameElementName);
                string  typePersistText         = GetElementValueRegistrationXml (nodeExtraInformation, XmlTypePersistTextElementName);

                FactoryComponentTypeExtraInformationCollection typ =
                    (FactoryComponentTypeExtraInformationCollection)componentType.ExtraInformations;

                // The cast to the concrete collection is needed to reach Create; entries are added
                // in document order.
                typ.Create (id, typePersistName, typePersistText);
                }
            }
        }
    }
