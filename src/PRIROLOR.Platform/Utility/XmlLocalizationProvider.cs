/*
 * Loads per-assembly, per-language XML localization files from a semicolon-separated list of
 * directories and answers string and font lookups from them. Each lookup maps the resource name to
 * XML-safe characters, then fetches the cached document for the assembly and language. On first
 * use that document is loaded, its Import elements are expanded and same-named siblings are
 * merged. The dotted name is then walked below /Localization/Resources. The UI language is kept as
 * a specific culture name and changed through the UILanguage setter, which raises a cancellable
 * changing event and then a changed event. Supported languages are discovered lazily from file and
 * folder names and cached until the search directories change.
 */
namespace PRIROLOR.Platform.Utility
{
    using PRIROLOR.Platform.Tools;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Xml;

    /// <summary>
    /// The capability flags declared here match the members below: string lookup and
    /// language-change events are on, while auto-save, caching, image and menu localization are
    /// off, which fits AutoSaveUnknown and Caching reporting false.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None), Guid("CF1F6ABF-1F19-4143-9DEB-A184E8FCC7DB"), Capability("CanLocalizeString", true), Capability("CanGenerateUILanguageChange", true), Capability("CanLocalizeAutoSave", false), Capability("CanLocalizeCache", false), Capability("CanLocalizeImage", false), Capability("CanLocalizeMenu", false)]
    public class XmlLocalizationProvider : ILocalizationProvider, ICapability
    {
        /// <summary>
        /// Lookup, load and import messages are only built when the matching trace level is
        /// enabled, so the string formatting costs nothing otherwise.
        /// </summary>
        private static Logger m_logger = Logger.Create(typeof(XmlLocalizationProvider));
        public const string ImportElement = "Import";
        public const string LocalizationNameSpace = "http://www.oblavel.com/Platform/Utility/Localization";
        public const string LocalizationElement = "Localization";
        public const string ResourcesElement = "Resources";
        public const string XmlResourcePrefix = "/Localization/Resources";
        public const string XmlFileExtension = ".xml";
        /// <summary>
        /// Per-language descriptor file that sits next to a language's XML file inside a language
        /// subfolder; GetSupportedUILanguages reads it into the language info when present.
        /// </summary>
        public const string ExtraLanguageFileExtension = ".language.xml";
        /// <summary>
        /// Fixed to this class rather than GetType(), so IsCapableOf answers from the attributes on
        /// XmlLocalizationProvider even when called on a subclass.
        /// </summary>
        private static Type thisType = typeof(XmlLocalizationProvider);
        /// <summary>
        /// Matches a backslash followed by n, r, t or another backslash, the only escape sequences
        /// GetXmlResource turns into control characters; any other backslash pair is left as
        /// written.
        /// </summary>
        private static Regex regularEscapedChars = new Regex(@"\\n|\\r|\\t|\\\\");

        private string name;
        private string description;
        /// <summary>
        /// Semicolon-separated list of directories searched for localization files, starting as the
        /// application base directory.
        /// </summary>
        private string resourceIdentification;
        private ILocalizationManager lm;
        private CultureInfo uiCulture;
        private string uiLanguage;
        /// <summary>
        /// Keyed by "AssemblyName/language"; a null value is stored when no file was found, so a
        /// missing language is not searched for again on later lookups.
        /// </summary>
        private Dictionary<string, System.Xml.XmlDocument> m_xmlDocuments;
        /// <summary>
        /// Keyed by the exact font description string as written in the XML, so descriptions that
        /// differ only in spacing or case get separate Font instances.
        /// </summary>
        private Hashtable fonts;
        /// <summary>
        /// Null means the list has not been built yet or was invalidated by a new
        /// ResourceIdentification; the SupportedUILanguages getter rebuilds it on demand.
        /// </summary>
        private ILocalizableLanguageInfoCollection supportedUILanguages;

        public event LocalizationUILanguageChangingEventHandler UILanguageChanging;

        public event EventHandler UILanguageChanged;

        /// <summary>
        /// Assigns the field directly instead of going through the LocalizationManager setter, so
        /// the UI language stays at the current thread culture and no change events are raised
        /// during construction.
        /// </summary>
        public XmlLocalizationProvider(ILocalizationManager lm)
        {
            this.Initialize();
            this.lm = lm;
        }

        /// <summary>
        /// Does nothing, so loaded documents, cached fonts and the language list survive a call to
        /// Clear.
        /// </summary>
        public virtual void Clear()
        {
        }

        public virtual bool IsCapableOf(string capability)
        {
            return Capability.IsCapableOf(thisType, capability);
        }

        /// <summary>
        /// Uses the provider's current UI language; see the five-argument overload for how the font
        /// is found.
        /// </summary>
        public virtual bool GetFont(Assembly assembly, string contextName, string resourceName, out Font font)
        {
            return this.GetFont(assembly, contextName, resourceName, this.uiLanguage, out font);
        }

        /// <summary>
        /// Looks for a Font attribute on the resource's node and, when none is found, retries with
        /// the last dotted part removed, then with an empty name that resolves to the Resources
        /// element itself. For "Form1.Button1.Text" the tries are "Form1.Button1.Text",
        /// "Form1.Button1", "Form1" and "", and false is returned once the empty name also has no
        /// Font attribute. A missing document returns false without any fallback.
        /// </summary>
        public virtual bool GetFont(Assembly assembly, string contextName, string resourceName, string uiLanguageName, out Font font)
        {
            font = null;
            System.Xml.XmlDocument xmlDocument = this.GetXmlDocument(assembly, contextName, uiLanguageName);
            if (xmlDocument == null)
            {
                return false;
            }
            resourceName = this.MapResourceName(resourceName);
            string data = null;
            // GetXmlResourceNode returns the deepest element it could match, so for a name whose
            // trailing parts match nothing this reads the Font attribute of an ancestor element.
            XmlNode xmlResourceNode = this.GetXmlResourceNode(xmlDocument, resourceName);
            if (xmlResourceNode != null)
            {
                XmlAttribute attribute = xmlResourceNode.Attributes["Font"];
                if (attribute != null)
                {
                    data = attribute.Value;
                }
            }
            if (data != null)
            {
                // A description that is present but malformed throws from GetCreateFont instead of
                // falling back to a parent element.
                font = this.GetCreateFont(data);
                return (font != null);
            }
            int index = resourceName.LastIndexOf('.');
            if (index >= 0)
            {
                return this.GetFont(assembly, contextName, resourceName.Substring(0, index), uiLanguageName, out font);
            }
            if (resourceName.Length > 0)
            {
                return this.GetFont(assembly, contextName, "", uiLanguageName, out font);
            }
            font = null;
            return false;
        }

        /// <summary>
        /// Looks up the string in the document for the provider's current UI language. Verbose
        /// tracing logs every request and its result, while info tracing logs only misses. Returns
        /// true exactly when a text value was found.
        /// </summary>
        public virtual bool GetString(Assembly assembly, string contextName, string resourceName, out string localizedResource)
        {
            System.Xml.XmlDocument xmlDocument = this.GetXmlDocument(assembly, contextName, this.uiLanguage);
            resourceName = this.MapResourceName(resourceName);
            localizedResource = this.GetXmlResource(xmlDocument, resourceName);
            if (m_logger.TraceVerbose)
            {
                m_logger.Log("{0} - requested string resource: '{1}', got: '{2}'", new object[] { "XmlLocalizationProvider.GetString", resourceName, (localizedResource != null) ? localizedResource : "<Nothing>" });
            }
            else if ((localizedResource == null) && m_logger.TraceInfo)
            {
                m_logger.Log("{0} - requested string resource: '{1}', got: '<Nothing>'", new object[] { "XmlLocalizationProvider.GetString", resourceName });
            }
            return (localizedResource != null);
        }

        /// <summary>
        /// Same as the previous overload but reads the document for the given language name, which
        /// is used as written in the cache key and file name without being normalized to a specific
        /// culture.
        /// </summary>
        public virtual bool GetString(Assembly assembly, string contextName, string resourceName, string uiLanguageName, out string localizedResource)
        {
            System.Xml.XmlDocument xmlDocument = this.GetXmlDocument(assembly, contextName, uiLanguageName);
            resourceName = this.MapResourceName(resourceName);
            localizedResource = this.GetXmlResource(xmlDocument, resourceName);
            if (m_logger.TraceVerbose)
            {
                m_logger.Log("{0} - requested string resource: '{1}', got: '{2}'", new object[] { "XmlLocalizationProvider.GetString", resourceName, (localizedResource != null) ? localizedResource : "<Nothing>" });
            }
            else if ((localizedResource == null) && m_logger.TraceInfo)
            {
                m_logger.Log("{0} - requested string resource: '{1}', got: '<Nothing>'", new object[] { "XmlLocalizationProvider.GetString", resourceName });
            }
            return (localizedResource != null);
        }

        /// <summary>
        /// Looks up the string in the current UI language and falls back to defaultValue on a miss,
        /// so the result is true whenever either the resource or a non-null default exists. Info
        /// tracing only logs the fallback when a non-null default is actually used.
        /// </summary>
        public virtual bool GetString(Assembly assembly, string contextName, string resourceName, string uiLanguageNameForDefault, string defaultValue, out string localizedResource)
        {
            System.Xml.XmlDocument xmlDocument = this.GetXmlDocument(assembly, contextName, this.uiLanguage);
            resourceName = this.MapResourceName(resourceName);
            localizedResource = this.GetXmlResource(xmlDocument, resourceName);
            if (m_logger.TraceVerbose)
            {
                m_logger.Log("{0} - requested string resource: '{1}', got: '{2}'", new object[] { "XmlLocalizationProvider.GetString", resourceName, (localizedResource != null) ? localizedResource : ("<Default>=" + ((defaultValue != null) ? defaultValue : "<Null>")) });
            }
            else if (((localizedResource == null) && (defaultValue != null)) && m_logger.TraceInfo)
            {
                m_logger.Log("{0} - requested string resource: '{1}', got: '<Default>={2}'", new object[] { "XmlLocalizationProvider.GetString", resourceName, defaultValue });
            }
            if (localizedResource == null)
            {
                localizedResource = defaultValue;
            }
            return (localizedResource != null);
        }

        /// <summary>
        /// Same as the previous overload but reads the document for the explicitly given language
        /// before falling back to defaultValue.
        /// </summary>
        public virtual bool GetString(Assembly assembly, string contextName, string resourceName, string uiLanguageName, string uiLanguageNameForDefault, string defaultValue, out string localizedResource)
        {
            System.Xml.XmlDocument xmlDocument = this.GetXmlDocument(assembly, contextName, uiLanguageName);
            resourceName = this.MapResourceName(resourceName);
            localizedResource = this.GetXmlResource(xmlDocument, resourceName);
            if (m_logger.TraceVerbose)
            {
                m_logger.Log("{0} - requested string resource: '{1}', got: '{2}'", new object[] { "XmlLocalizationProvider.GetString", resourceName, (localizedResource != null) ? localizedResource : ("<Default>=" + ((defaultValue != null) ? defaultValue : "<Null>")) });
            }
            else if (((localizedResource == null) && (defaultValue != null)) && m_logger.TraceInfo)
            {
                m_logger.Log("{0} - requested string resource: '{1}', got: '<Default>={2}'", new object[] { "XmlLocalizationProvider.GetString", resourceName, defaultValue });
            }
            if (localizedResource == null)
            {
                localizedResource = defaultValue;
            }
            return (localizedResource != null);
        }

        /// <summary>
        /// Returns true when a handler set Cancel, which makes the UILanguage setter keep the old
        /// language. A handler exception is logged and rethrown wrapped in
        /// InvalidOperationException; because the setter has not yet stored the new culture, the
        /// language stays unchanged in that case too.
        /// </summary>
        protected virtual bool OnUILanguageChanging(string newUILanguage)
        {
            // Copies the delegate into a local so a handler unsubscribing on another thread
            // between the null check and the call cannot leave a null delegate to invoke.
            LocalizationUILanguageChangingEventHandler uILanguageChanging = this.UILanguageChanging;
            if (uILanguageChanging != null)
            {
                LocalizationUILanguageChangingEventArgs e = new LocalizationUILanguageChangingEventArgs(newUILanguage);
                try
                {
                    uILanguageChanging(this, e);
                }
                catch (Exception exception)
                {
                    if (m_logger.TraceError)
                    {
                        m_logger.Log("{0} - error received from event handler\r\n{1}", new object[] { "XmlLocalizationProvider.OnUILanguageChanging", LocalizationErrorUtility.GetCompleteExceptionAndStackTraceMessage(exception, "    ") });
                    }
                    throw new InvalidOperationException(string.Format("{0} - Error invoking event handlers", "XmlLocalizationProvider.OnUILanguageChanging"), exception);
                }
                return e.Cancel;
            }
            return false;
        }

        /// <summary>
        /// Raised after the new culture and name have been stored, so a handler exception surfaces
        /// as InvalidOperationException to the caller while the language change itself has already
        /// taken effect.
        /// </summary>
        protected virtual void OnUILanguageChanged()
        {
            EventHandler uILanguageChanged = this.UILanguageChanged;
            if (this.UILanguageChanged != null)
            {
                try
                {
                    uILanguageChanged(this, EventArgs.Empty);
                }
                catch (Exception exception)
                {
                    if (m_logger.TraceError)
                    {
                        m_logger.Log("{0} - error received from event handler\r\n{1}", new object[] { "XmlLocalizationProvider.OnUILanguageChanging", LocalizationErrorUtility.GetCompleteExceptionAndStackTraceMessage(exception, "    ") });
                    }
                    throw new InvalidOperationException(string.Format("{0} - Error invoking event handlers", "XmlLocalizationProvider.OnUILanguageChanging"), exception);
                }
            }
        }

        /// <summary>
        /// Builds a Font from a comma-separated description: the first part is the family name,
        /// recognised style words are OR-ed together case-insensitively, and any other part is read
        /// as the size, with 10 used when none is given. For "Tahoma, 9.5 pt, Bold, Italic" the
        /// result is Tahoma at 9.5 with Bold and Italic. Created fonts are cached and returned for
        /// later requests with the same text.
        /// </summary>
        private Font GetCreateFont(string fontDescription)
        {
            if (fontDescription == null)
            {
                throw new ArgumentNullException("fontDescription", "XmlLocalizationProvider.GetCreateFont - the font description must not be 'null'");
            }
            Font font = (Font) this.fonts[fontDescription];
            if (font == null)
            {
                string[] parts = fontDescription.Trim().Split(new char[] { ',' });
                if (parts.Length == 0)
                {
                    throw new ArgumentException(string.Format("XmlLocalizationProvider.GetCreateFont - invalid font description: '{0}'", fontDescription));
                }
                string familyName = parts[0].Trim();
                FontStyle style = FontStyle.Regular;
                float emSize = 10f;
                for (int i = 1; i < parts.Length; i++)
                {
                    // A later size part overwrites an earlier one, and a part that is neither a
                    // style word nor a number makes the whole description invalid.
                    string part = parts[i].Trim();
                    switch (part.ToUpper(CultureInfo.InvariantCulture))
                    {
                        case "BOLD":
                            style |= FontStyle.Bold;
                            continue;

                        case "ITALIC":
                            style |= FontStyle.Italic;
                            continue;

                        case "STRIKEOUT":
                            style |= FontStyle.Strikeout;
                            continue;

                        case "UNDERLINE":
                            style |= FontStyle.Underline;
                            continue;
                    }
                    try
                    {
                        // Only text before the first space is parsed, so "12 pt" gives 12 but
                        // "12pt" fails to parse and throws.
                        int index = part.IndexOf(' ');
                        if (index > 0)
                        {
                            part = part.Substring(0, index);
                        }
                        // Parsed with the invariant culture, so the decimal separator is always a
                        // dot regardless of the UI language.
                        emSize = float.Parse(part, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent, CultureInfo.InvariantCulture);
                    }
                    catch (Exception exception)
                    {
                        throw new ArgumentException(string.Format("XmlLocalizationProvider.GetCreateFont - invalid font size in font description: '{0}' - error: {1}", fontDescription, exception.Message), exception);
                    }
                }
                font = new Font(familyName, emSize, style);
                this.fonts.Add(fontDescription, font);
            }
            return font;
        }

        /// <summary>
        /// Returns the merged localization document for an assembly and language, loading it on
        /// first request under a lock so concurrent first lookups do not load the same file twice.
        /// The context name plays no part in the cache key or file choice. When no file is found,
        /// null is cached and every later lookup for that pair returns null without touching the
        /// disk.
        /// </summary>
        private XmlDocument GetXmlDocument(Assembly assembly, string contextName, string language)
        {
            string key = assembly.GetName().Name + "/" + language;
            lock (this.m_xmlDocuments)
            {
                XmlDocument document;
                if (!this.m_xmlDocuments.TryGetValue(key, out document))
                {
                    document = null;
                    string xmlLocalizationFileName = this.GetXmlLocalizationFileName(assembly, language);
                    if ((xmlLocalizationFileName != null) && File.Exists(xmlLocalizationFileName))
                    {
                        if (m_logger.TraceInfo)
                        {
                            m_logger.Log("{0} - Loading language: '{1}' from file: '{2}'", new object[] { "XmlLocalizationProvider.GetXmlDocument", language, xmlLocalizationFileName });
                        }
                        using (XmlTextReader reader = new XmlTextReader(xmlLocalizationFileName))
                        {
                            reader.WhitespaceHandling = WhitespaceHandling.None;
                            // With no resolver, no external DTDs or entities are fetched while the
                            // localization file is loaded.
                            reader.XmlResolver = null;
                            document = new System.Xml.XmlDocument();
                            document.Load(reader);
                        }
                        // Imports are expanded before merging, so imported elements that share a
                        // name with elements already in the file are folded into the first of them
                        // by MergeXmlNodes.
                        this.LoadImports(document);
                        this.MergeXmlNodes(document);
                        if (m_logger.TraceVerbose)
                        {
                            using (MemoryStream stream = new MemoryStream())
                            {
                                using (XmlTextWriter writer = new XmlTextWriter(stream, new UTF8Encoding(false)))
                                {
                                    document.WriteTo(writer);
                                    writer.Flush();
                                    stream.Position = 0L;
                                    // GetBuffer returns the stream's whole internal array, which
                                    // can be longer than the written data, so decoding is bounded
                                    // by stream.Length.
                                    byte[] buffer = stream.GetBuffer();
                                    string text = new UTF8Encoding(false).GetString(buffer, 0, (int) stream.Length);
                                    m_logger.Log("{0} - Resulting localization Xml Document for file: '{1}'\r\n\r\n{2}", new object[] { "XmlLocalizationProvider.GetXmlDocument", xmlLocalizationFileName, text });
                                }
                            }
                        }
                    }
                    this.m_xmlDocuments.Add(key, document);
                }
                return document;
            }
        }

        /// <summary>
        /// Returns the first text child of the resource's node with escape sequences decoded, or
        /// null when there is no document, name, node or text child. Elements that hold only child
        /// elements therefore give null rather than concatenated text.
        /// </summary>
        private string GetXmlResource(XmlDocument xmlDocument, string resourceName)
        {
            if (xmlDocument == null)
            {
                return null;
            }
            if (resourceName == null)
            {
                return null;
            }
            XmlNode xmlResourceNode = this.GetXmlResourceNode(xmlDocument, resourceName);
            if (xmlResourceNode == null)
            {
                return null;
            }
            if (!xmlResourceNode.HasChildNodes)
            {
                return null;
            }
            XmlNode textNode = null;
            foreach (XmlNode child in xmlResourceNode.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Text)
                {
                    textNode = child;
                    break;
                }
            }
            if (textNode == null)
            {
                return null;
            }
            string input = textNode.Value;
            MatchCollection matches = regularEscapedChars.Matches(input);
            if (matches.Count > 0)
            {
                // Each replacement shortens the string by one character, so offset shifts the
                // later match positions, which were taken on the original text. For "a\nb\\c" the
                // first match at 1 leaves offset -1, so the second match found at 4 is replaced at
                // 3.
                int offset = 0;
                StringBuilder builder = new StringBuilder(input);
                foreach (Match match in matches)
                {
                    Group group = match.Groups[0];
                    string newValue = null;
                    char ch = group.Value[1];
                    switch (ch)
                    {
                        case '\\':
                            newValue = @"\";
                            break;

                        case 'n':
                            newValue = "\n";
                            break;

                        case 'r':
                            newValue = "\r";
                            break;

                        case 't':
                            newValue = "\t";
                            break;

                        default:
                            LocalizationErrorUtility.ThrowInvalidOperation("{0} - Unrecognized escaped character sequence: {1}", new object[] { "XmlLocalizationProvider.GetXmlResource", group.Value });
                            break;
                    }
                    builder.Replace(group.Value, newValue, group.Index + offset, group.Length);
                    offset += newValue.Length - group.Value.Length;
                }
                input = builder.ToString();
            }
            return input;
        }

        /// <summary>
        /// Walks the dotted name down from the Resources element one child at a time. When a part
        /// has no matching child it is kept and joined with the next part by a dot, so element
        /// names that themselves contain dots can still be found. For "A.B.C" with children A and
        /// then "B.C", the lookups are A, B (miss) and "B.C". If the trailing parts never match,
        /// the last matched ancestor is returned rather than null.
        /// </summary>
        private XmlNode GetXmlResourceNode(XmlDocument xmlDocument, string resourceName)
        {
            string[] nameParts = resourceName.Split(new char[] { '.' });
            // A document with no /Localization/Resources element gives null here, which ends the
            // walk immediately.
            XmlNode node = xmlDocument.SelectSingleNode("/Localization/Resources");
            int index = 0;
            string elementName = null;
            while ((node != null) && (index < nameParts.Length))
            {
                if (elementName != null)
                {
                    elementName = elementName + ".";
                }
                else
                {
                    elementName = string.Empty;
                }
                elementName = elementName + nameParts[index++];
                XmlNode childNode = node[elementName];
                if (childNode != null)
                {
                    node = childNode;
                    elementName = null;
                }
            }
            return node;
        }

        /// <summary>
        /// Builds the language list from two layouts in each search directory: flat files named
        /// "&lt;Assembly&gt;.&lt;language&gt;.xml", and subfolders named after a language that
        /// contain "&lt;Assembly&gt;.&lt;language&gt;.xml". Names that are not valid culture names
        /// are logged and skipped. The first entry seen for a name wins, so earlier directories and
        /// flat files take precedence over subfolders.
        /// </summary>
        private void GetSupportedUILanguages()
        {
            if (this.lm == null)
            {
                LocalizationErrorUtility.ThrowInvalidOperation("{0} - cannot retrieve list of supported UI languages, as 'LocalizationManager' is 'null'", new object[] { "XmlLocalizationProvider.GetSupportedUILanguages" });
            }
            if ((this.resourceIdentification == null) || (this.resourceIdentification.Length == 0))
            {
                LocalizationErrorUtility.ThrowInvalidOperation("{0} - cannot retrieve list of supported UI languages, as 'ResourceIdentification' is 'null' or blank", new object[] { "XmlLocalizationProvider.GetSupportedUILanguages" });
            }
            Assembly assembly = this.lm.Assembly;
            if (assembly == null)
            {
                LocalizationErrorUtility.ThrowInvalidOperation("{0} - cannot retrieve list of supported UI languages, as the 'assembly' retrieved from the 'LocalizationManager' is 'null'", new object[] { "XmlLocalizationProvider.GetSupportedUILanguages" });
            }
            string name = assembly.GetName().Name;
            string extraLanguageFileName = name + ".language.xml";
            LocalizableLanguageInfoCollection infos = new LocalizableLanguageInfoCollection();
            foreach (string directory in this.resourceIdentification.Split(new char[] { ';' }))
            {
                string path = directory;
                // Trailing separators are stripped so that "dir\" and "dir" are treated the same
                // by Directory.Exists and Path.Combine.
                while ((path.Length > 0) && (path[path.Length - 1] == Path.DirectorySeparatorChar))
                {
                    path = path.Substring(0, path.Length - 1);
                }
                if (Directory.Exists(path))
                {
                    foreach (string file in Directory.GetFiles(path, name + ".*.xml"))
                    {
                        CultureInfo culture;
                        string fileName = Path.GetFileName(file);
                        // Cuts the assembly name and its dot from the front and the ".xml" suffix
                        // from the end, so "App.fr-FR.xml" for assembly "App" gives "fr-FR".
                        string language = fileName.Substring(name.Length + 1);
                        language = language.Substring(0, language.Length - ".xml".Length);
                        culture = null;
                        ILocalizableLanguageInfo languageInfo = new LocalizableLanguageInfo();
                        languageInfo.Name = language;
                        try
                        {
                            // CreateSpecificCulture throws ArgumentException for an unknown name,
                            // which leaves culture null so the entry is not added.
                            culture = CultureInfo.CreateSpecificCulture(language);
                            string nativeName = culture.NativeName;
                            string firstLetter = nativeName.Substring(0, 1);
                            // The first letter is upper-cased with the language's own casing
                            // rules, and the simple name is cut before " (". For example a native
                            // name of "français (France)" becomes "Français (France)" with a
                            // simple name of "Français".
                            firstLetter = firstLetter.ToUpper(culture);
                            nativeName = (nativeName.Length > 1) ? (firstLetter + nativeName.Substring(1)) : firstLetter;
                            languageInfo.NativeName = nativeName;
                            int index = nativeName.IndexOf(" (");
                            languageInfo.SimpleNativeName = (index >= 0) ? nativeName.Substring(0, index) : nativeName;
                        }
                        catch (ArgumentException)
                        {
                            if (m_logger.TraceError)
                            {
                                m_logger.Log("{0} - Language: '{1}' isn't a valid language name", new object[] { "XmlLocalizationProvider.GetSupportedUILanguages", language });
                            }
                        }
                        if ((culture != null) && (infos[languageInfo.Name] == null))
                        {
                            infos.Add(languageInfo);
                        }
                    }
                    string[] directories = Directory.GetDirectories(path);
                    int length = directories.Length;
                    for (int i = 0; i < length; i++)
                    {
                        string languageDirectory = directories[i];
                        // The folder's own name is taken as the language name, and the folder only
                        // counts as a language when it holds the matching
                        // "<Assembly>.<language>.xml" file.
                        string languageName = Path.GetFileNameWithoutExtension(languageDirectory);
                        string languageFileName = name + "." + languageName + ".xml";
                        string languageFilePath = Path.Combine(languageDirectory, languageFileName);
                        if (File.Exists(languageFilePath))
                        {
                            CultureInfo languageCulture;
                            string extraLanguageFilePath = Path.Combine(languageDirectory, extraLanguageFileName);
                            languageCulture = null;
                            ILocalizableLanguageInfo directoryLanguageInfo = new LocalizableLanguageInfo();
                            directoryLanguageInfo.Name = languageName;
                            try
                            {
                                languageCulture = CultureInfo.CreateSpecificCulture(languageName);
                                string nativeName = languageCulture.NativeName;
                                string firstLetter = nativeName.Substring(0, 1);
                                firstLetter = firstLetter.ToUpper(languageCulture);
                                nativeName = (nativeName.Length > 1) ? (firstLetter + nativeName.Substring(1)) : firstLetter;
                                directoryLanguageInfo.NativeName = nativeName;
                                int index = nativeName.IndexOf(" (");
                                directoryLanguageInfo.SimpleNativeName = (index >= 0) ? nativeName.Substring(0, index) : nativeName;
                            }
                            catch (ArgumentException)
                            {
                                if (m_logger.TraceError)
                                {
                                    m_logger.Log("{0} - Language: '{1}' isn't a valid language name", new object[] { "XmlLocalizationProvider.GetSupportedUILanguages", languageName });
                                }
                            }
                            if (languageCulture != null)
                            {
                                // The optional descriptor file adds to the language info read from
                                // the folder; its absence is only logged, and the language is
                                // still listed.
                                if (File.Exists(extraLanguageFilePath))
                                {
                                    directoryLanguageInfo.ReadXml(extraLanguageFilePath);
                                }
                                else if (m_logger.TraceInfo)
                                {
                                    m_logger.Log("{0} - no '{1}' file exists for language: '{2}'", new object[] { "XmlLocalizationProvider.GetSupportedUILanguages", ".language.xml", languageName });
                                }
                                if (infos[directoryLanguageInfo.Name] == null)
                                {
                                    infos.Add(directoryLanguageInfo);
                                }
                            }
                        }
                    }
                }
            }
            // Assigned only after both scans finish, so a failure part way through leaves the
            // field null and the next read rebuilds the list from scratch.
            this.supportedUILanguages = infos;
        }

        /// <summary>
        /// Searches each directory for "&lt;Assembly&gt;.&lt;language&gt;.xml" first directly
        /// inside it and then inside its "&lt;language&gt;" subfolder, returning the first existing
        /// path or null. For assembly "App", language "de-DE" and directories "dirA;dirB" the order
        /// is dirA\App.de-DE.xml, dirA\de-DE\App.de-DE.xml, then the same two under dirB.
        /// </summary>
        private string GetXmlLocalizationFileName(Assembly assembly, string language)
        {
            if (assembly == null)
            {
                LocalizationErrorUtility.ThrowNullArgument("assembly", "XmlLocalizationProvider.GetXmlLocalizationFileName");
            }
            if (this.lm == null)
            {
                LocalizationErrorUtility.ThrowInvalidOperation("{0} - cannot retrieve list of supported UI languages, as 'LocalizationManager' is 'null'", new object[] { "XmlLocalizationProvider.GetXmlLocalizationFileName" });
            }
            if ((this.resourceIdentification == null) || (this.resourceIdentification.Length == 0))
            {
                LocalizationErrorUtility.ThrowInvalidOperation("{0} - cannot retrieve list of supported UI languages, as 'ResourceIdentification' is 'null' or blank", new object[] { "XmlLocalizationProvider.GetXmlLocalizationFileName" });
            }
            string name = assembly.GetName().Name;
            foreach (string directory in this.resourceIdentification.Split(new char[] { ';' }))
            {
                string path = directory;
                while ((path.Length > 0) && (path[path.Length - 1] == Path.DirectorySeparatorChar))
                {
                    path = path.Substring(0, path.Length - 1);
                }
                if (Directory.Exists(path))
                {
                    string fileName = name + "." + language + ".xml";
                    string filePath = Path.Combine(path, fileName);
                    if (!File.Exists(filePath))
                    {
                        string languageDirectory = Path.Combine(path, language);
                        filePath = Path.Combine(languageDirectory, fileName);
                        if (!File.Exists(filePath))
                        {
                            continue;
                        }
                    }
                    return filePath;
                }
            }
            return null;
        }

        private void Initialize()
        {
            this.lm = null;
            this.name = "Xml Localization Provider";
            this.description = "Platform Xml Localization files localization provider";
            this.uiLanguage = CultureInfo.CurrentUICulture.Name;
            this.uiCulture = CultureInfo.CurrentUICulture;
            this.m_xmlDocuments = new Dictionary<string, System.Xml.XmlDocument>();
            this.fonts = new Hashtable();
            this.supportedUILanguages = null;
            // Defaults the search path to the application's base directory, so files deployed next
            // to the executable are found without any configuration.
            this.resourceIdentification = DotNETExtensions.System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
        }

        /// <summary>
        /// Expands one Import element by appending copies of nodes from another file, or from the
        /// same document when no FileName is given, to the Import element's parent. Each attribute
        /// is looked up in the localization namespace first and then unqualified, and an empty
        /// value is treated as absent. Element selects a slash-separated child path under
        /// Resources, XPath selects nodes relative to Resources, and with neither every child of
        /// Resources is copied.
        /// </summary>
        private void LoadImport(XmlDocument xmlDocument, XmlNode xmlImportNode)
        {
            XmlAttribute fileNameAttribute = xmlImportNode.Attributes["FileName", "http://www.oblavel.com/Platform/Utility/Localization"];
            if (fileNameAttribute == null)
            {
                fileNameAttribute = xmlImportNode.Attributes["FileName"];
            }
            XmlAttribute elementAttribute = xmlImportNode.Attributes["Element", "http://www.oblavel.com/Platform/Utility/Localization"];
            if (elementAttribute == null)
            {
                elementAttribute = xmlImportNode.Attributes["Element"];
            }
            XmlAttribute xPathAttribute = xmlImportNode.Attributes["XPath", "http://www.oblavel.com/Platform/Utility/Localization"];
            if (xPathAttribute == null)
            {
                xPathAttribute = xmlImportNode.Attributes["XPath"];
            }
            XmlAttribute namespaceAttribute = xmlImportNode.Attributes["Namespace", "http://www.oblavel.com/Platform/Utility/Localization"];
            if (namespaceAttribute == null)
            {
                namespaceAttribute = xmlImportNode.Attributes["Namespace"];
            }
            XmlAttribute includeChildrenAttribute = xmlImportNode.Attributes["IncludeChildren", "http://www.oblavel.com/Platform/Utility/Localization"];
            if (includeChildrenAttribute == null)
            {
                includeChildrenAttribute = xmlImportNode.Attributes["IncludeChildren"];
            }
            XmlAttribute duplicateAttribute = xmlImportNode.Attributes["Duplicate", "http://www.oblavel.com/Platform/Utility/Localization"];
            if (duplicateAttribute == null)
            {
                duplicateAttribute = xmlImportNode.Attributes["Duplicate"];
            }
            string fileName = (fileNameAttribute != null) ? fileNameAttribute.Value : null;
            if (((fileName != null) && (fileName.Length == 0)))
            {
                fileName = null;
            }
            string element = (elementAttribute != null) ? elementAttribute.Value : null;
            if (((element != null) && (element.Length == 0)))
            {
                element = null;
            }
            string xPath = (xPathAttribute != null) ? xPathAttribute.Value : null;
            if (((xPath != null) && (xPath.Length == 0)))
            {
                xPath = null;
            }
            string namespacePrefix = (namespaceAttribute != null) ? namespaceAttribute.Value : null;
            if (((namespacePrefix != null) && (namespacePrefix.Length == 0)))
            {
                namespacePrefix = null;
            }
            string includeChildren = (includeChildrenAttribute != null) ? includeChildrenAttribute.Value : null;
            if (((includeChildren != null) && (includeChildren.Length == 0)))
            {
                includeChildren = null;
            }
            string duplicate = (duplicateAttribute != null) ? duplicateAttribute.Value : null;
            if (((duplicate != null) && (duplicate.Length == 0)))
            {
                duplicate = null;
            }
            if (fileName != null)
            {
                // A relative name that does not exist as given is tried next to the importing
                // document, using its BaseURI, and then in each search directory in order; the
                // first existing candidate replaces the name.
                if (!(File.Exists(fileName) || (Path.GetPathRoot(fileName).Length != 0)))
                {
                    string candidate = Path.Combine(Path.GetDirectoryName(new Uri(xmlDocument.BaseURI).LocalPath), fileName);
                    if ((!File.Exists(candidate) && (this.resourceIdentification != null)) && (this.resourceIdentification.Length > 0))
                    {
                        foreach (string directory in this.resourceIdentification.Split(new char[] { ';' }))
                        {
                            candidate = Path.Combine(directory, fileName);
                            if (File.Exists(candidate))
                            {
                                break;
                            }
                        }
                    }
                    if (File.Exists(candidate))
                    {
                        fileName = candidate;
                    }
                }
                // Any file name that still does not exist after resolution stops the import with
                // an IOException before any nodes are copied.
                if (!File.Exists(fileName))
                {
                    throw new IOException(string.Format(CultureInfo.InvariantCulture, "{0} - file to import: '{1}' does not exist", new object[] { "XmlLocalizationProvider.LoadImport", fileName }));
                }
            }
            if ((element != null) && (xPath != null))
            {
                LocalizationErrorUtility.ThrowInvalidOperation("{0} - At most one of the 'Element' or 'XPath' attributes must be specified when using '{1}'", new object[] { "XmlLocalizationProvider.LoadImport", "Import" });
            }
            if (((fileName == null) && (element == null)) && (xPath == null))
            {
                LocalizationErrorUtility.ThrowInvalidOperation("{0} - When using '{1}', one of the attributes 'FileName', 'Element', or 'XPath' must be specified", new object[] { "XmlLocalizationProvider.LoadImport", "Import" });
            }
            // IncludeChildren is compared case-insensitively, so "yes" and "NO" are accepted as
            // well.
            if (((includeChildren != null) && (string.Compare(includeChildren, "Yes", true, CultureInfo.InvariantCulture) != 0)) && (string.Compare(includeChildren, "No", true, CultureInfo.InvariantCulture) != 0))
            {
                LocalizationErrorUtility.ThrowInvalidOperation("{0} - The 'IncludeChildren' attribute value must be 'Yes' or 'No', not: '{1}'", new object[] { "XmlLocalizationProvider.LoadImport", includeChildren });
            }
            if (duplicate != null)
            {
                try
                {
                    // Parsed case-insensitively against LocalizationDuplicate only to check the
                    // value; the parsed result is not kept.
                    Enum.Parse(typeof(LocalizationDuplicate), duplicate, true);
                }
                catch (Exception exception)
                {
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "{0} - The 'Duplicate' attribute value must be 'None', 'Keep', or 'Replace', not: '{1}'", new object[] { "XmlLocalizationProvider.LoadImport", duplicate }), exception);
                }
            }
            XmlTextReader reader = null;
            try
            {
                System.Xml.XmlDocument sourceDocument;
                if (fileName == null)
                {
                    sourceDocument = xmlDocument;
                }
                else
                {
                    if (m_logger.TraceInfo)
                    {
                        m_logger.Log("{0} - Loading imported file: '{1}'", new object[] { "XmlLocalizationProvider.LoadImport", fileName });
                    }
                    reader = new XmlTextReader(fileName) {
                        WhitespaceHandling = WhitespaceHandling.None,
                        XmlResolver = null
                    };
                    sourceDocument = new System.Xml.XmlDocument();
                    sourceDocument.Load(reader);
                }
                XmlNamespaceManager manager = new XmlNamespaceManager(sourceDocument.NameTable);
                // The fixed "bkimport" prefix and any prefix named in the Namespace attribute both
                // map to the localization namespace, so XPath expressions in imports can address
                // namespaced nodes with either.
                manager.AddNamespace("bkimport", "http://www.oblavel.com/Platform/Utility/Localization");
                if (namespacePrefix != null)
                {
                    manager.AddNamespace(namespacePrefix, "http://www.oblavel.com/Platform/Utility/Localization");
                }
                XmlNode resourcesNode = sourceDocument.SelectSingleNode("/Localization/Resources", manager);
                if (resourcesNode == null)
                {
                    // This exception is also caught below and wrapped a second time, so callers
                    // see an XmlException whose inner exception carries this message.
                    throw new XmlException(string.Format(CultureInfo.InvariantCulture, "{0} - Invalid format: '{1}' must be the second level node in file: '{2}'", new object[] { "XmlLocalizationProvider.LoadImport", "/Localization/Resources", fileName }));
                }
                if (element != null)
                {
                    string[] elementNames = element.Split(new char[] { '/' });
                    int index = 0;
                    XmlNode elementNode = resourcesNode;
                    while ((elementNode != null) && (index < elementNames.Length))
                    {
                        elementNode = elementNode[elementNames[index++]];
                    }
                    if (elementNode == null)
                    {
                        // A missing element path imports nothing and ends without an error; the
                        // finally block still closes the reader.
                        return;
                    }
                    // ImportNode deep-copies the node into the target document, which is needed
                    // because nodes from another XmlDocument cannot be appended directly; copies
                    // go after the parent's existing children.
                    xmlImportNode.ParentNode.AppendChild(xmlImportNode.OwnerDocument.ImportNode(elementNode, true));
                }
                else if (xPath != null)
                {
                    XmlNodeList list = resourcesNode.SelectNodes(xPath, manager);
                    foreach (XmlNode selectedNode in list)
                    {
                        xmlImportNode.ParentNode.AppendChild(xmlImportNode.OwnerDocument.ImportNode(selectedNode, true));
                    }
                }
                else
                {
                    foreach (XmlNode childNode in resourcesNode.ChildNodes)
                    {
                        xmlImportNode.ParentNode.AppendChild(xmlImportNode.OwnerDocument.ImportNode(childNode, true));
                    }
                }
            }
            catch (Exception exception)
            {
                // Every failure, including XPath errors and load errors, is rethrown as
                // XmlException naming the imported file, which is null in the message when the
                // import reads from the same document.
                throw new XmlException(string.Format(CultureInfo.InvariantCulture, "{0} - Error performing import of XML file: '{1}' - error: {2}", new object[] { "XmlLocalizationProvider.LoadImport", fileName, exception.Message }), exception);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Only Import elements in the localization namespace below the Resources element are
        /// expanded; the "bkimport" prefix is just a local alias for that namespace in the XPath.
        /// </summary>
        private void LoadImports(XmlDocument xmlDocument)
        {
            XmlNamespaceManager manager = new XmlNamespaceManager(xmlDocument.NameTable);
            manager.AddNamespace("bkimport", "http://www.oblavel.com/Platform/Utility/Localization");
            XmlNodeList list = xmlDocument.SelectNodes("/Localization/Resources//bkimport:Import", manager);
            foreach (XmlNode node in list)
            {
                this.LoadImport(xmlDocument, node);
            }
        }

        /// <summary>
        /// Replaces characters that cannot appear in XML element names, or that clash with XPath,
        /// with underscores, so "File/Open Dialog" becomes "File_Open_Dialog". Dots are kept
        /// because GetXmlResourceNode splits on them to walk the hierarchy.
        /// </summary>
        private string MapResourceName(string resourceName)
        {
            StringBuilder builder = new StringBuilder(resourceName);
            builder.Replace(' ', '_');
            builder.Replace('/', '_');
            builder.Replace('\\', '_');
            builder.Replace(':', '_');
            builder.Replace(';', '_');
            builder.Replace('*', '_');
            builder.Replace('?', '_');
            builder.Replace('<', '_');
            builder.Replace('>', '_');
            builder.Replace('&', '_');
            builder.Replace('|', '_');
            builder.Replace('"', '_');
            builder.Replace('{', '_');
            builder.Replace('}', '_');
            builder.Replace('#', '_');
            return builder.ToString();
        }

        /// <summary>
        /// Folds sibling elements with the same name into the first of them, then recurses so the
        /// merged children are merged in turn. For
        /// &lt;Resources&gt;&lt;Form1&gt;&lt;A/&gt;&lt;/Form1&gt;&lt;Form1&gt;&lt;B/&gt;&lt;/Form1&gt;&lt;/Resources&gt;
        /// the result is one Form1 holding A and B. Only child nodes are moved, so attributes on
        /// the later duplicates are not carried over.
        /// </summary>
        private void MergeXmlNodes(XmlNode xmlTopNode)
        {
            if (xmlTopNode != null)
            {
                if ((xmlTopNode.NodeType == XmlNodeType.Element) || (xmlTopNode.NodeType == XmlNodeType.Document))
                {
                    Dictionary<string, List<XmlNode>> dictionary = new Dictionary<string, List<XmlNode>>();
                    foreach (XmlNode child in xmlTopNode.ChildNodes)
                    {
                        List<XmlNode> list = null;
                        if (dictionary.ContainsKey(child.Name))
                        {
                            list = dictionary[child.Name];
                        }
                        else
                        {
                            list = new List<XmlNode>();
                            dictionary.Add(child.Name, list);
                        }
                        list.Add(child);
                    }
                    // Fewer distinct names than children means at least one name repeats, so the
                    // merge pass is skipped for nodes whose children are all unique.
                    if (dictionary.Count < xmlTopNode.ChildNodes.Count)
                    {
                        foreach (KeyValuePair<string, List<XmlNode>> pair in dictionary)
                        {
                            if (pair.Value.Count > 1)
                            {
                                XmlNode firstNode = pair.Value[0];
                                // Comments all share the name "#comment" and are left as they are;
                                // text siblings share "#text", so only the first text node under a
                                // parent is kept.
                                if (firstNode.NodeType != XmlNodeType.Comment)
                                {
                                    for (int i = 1; i < pair.Value.Count; i++)
                                    {
                                        XmlNode duplicateNode = pair.Value[i];
                                        // Children are copied to a list first because AppendChild
                                        // removes each node from its old parent, which would
                                        // change the live ChildNodes collection during the loop.
                                        List<XmlNode> children = new List<XmlNode>();
                                        foreach (XmlNode grandChild in duplicateNode.ChildNodes)
                                        {
                                            children.Add(grandChild);
                                        }
                                        foreach (XmlNode movedChild in children)
                                        {
                                            firstNode.AppendChild(movedChild);
                                        }
                                        xmlTopNode.RemoveChild(duplicateNode);
                                    }
                                }
                            }
                        }
                    }
                    // Recursion runs after this level is merged, so the children of merged
                    // elements are merged with each other as well.
                    foreach (XmlNode childNode in xmlTopNode.ChildNodes)
                    {
                        this.MergeXmlNodes(childNode);
                    }
                }
            }
        }

        public virtual string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                // Null or empty names are rejected, so Name is always non-blank once set.
                if ((value == null) || (value.Length == 0))
                {
                    throw new ArgumentException("XmlLocalizationProvider.Name - Name must be non-blank");
                }
                this.name = value;
            }
        }

        public virtual string Description
        {
            get
            {
                return this.description;
            }
            set
            {
                this.description = value;
            }
        }

        /// <summary>
        /// Setting a non-null manager copies its UI language through the UILanguage setter, which
        /// can raise the changing and changed events.
        /// </summary>
        public virtual ILocalizationManager LocalizationManager
        {
            get
            {
                return this.lm;
            }
            set
            {
                this.lm = value;
                if (this.lm != null)
                {
                    this.UILanguage = this.lm.UILanguage;
                }
            }
        }

        /// <summary>
        /// Changing the search directories drops the cached language list so it is rebuilt from the
        /// new directories on next use; documents already loaded are kept.
        /// </summary>
        public virtual string ResourceIdentification
        {
            get
            {
                return this.resourceIdentification;
            }
            set
            {
                if (this.resourceIdentification != value)
                {
                    this.resourceIdentification = value;
                    this.supportedUILanguages = null;
                }
            }
        }

        /// <summary>
        /// The value is normalized with CreateSpecificCulture, so "en" is stored as a full culture
        /// name such as "en-US", and setting a name that normalizes to the current one raises no
        /// events. An unknown name throws from CreateSpecificCulture before any event is raised.
        /// Handlers of the changing event receive the value as passed, not the normalized name.
        /// </summary>
        public virtual string UILanguage
        {
            get
            {
                return this.uiLanguage;
            }
            set
            {
                CultureInfo info = CultureInfo.CreateSpecificCulture(value);
                if (this.uiLanguage != info.Name)
                {
                    if (!this.OnUILanguageChanging(value))
                    {
                        this.uiCulture = info;
                        this.uiLanguage = this.uiCulture.Name;
                        this.OnUILanguageChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Built lazily on first read and cached until ResourceIdentification changes.
        /// </summary>
        public virtual ILocalizableLanguageInfoCollection SupportedUILanguages
        {
            get
            {
                if (this.supportedUILanguages == null)
                {
                    this.GetSupportedUILanguages();
                }
                return this.supportedUILanguages;
            }
        }

        /// <summary>
        /// Always reports false, and any attempt to set it throws, because this provider cannot
        /// write resource values back to its files.
        /// </summary>
        public virtual bool AutoSaveUnknown
        {
            get
            {
                return false;
            }
            set
            {
                throw new InvalidOperationException("XmlLocalizationProvider.AutoSaveUnknown - .NET standard localization provider cannot save localized resource values");
            }
        }

        /// <summary>
        /// Always reports false and ignores assignments.
        /// </summary>
        public virtual bool Caching
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        /// <summary>
        /// Values allowed in an Import element's Duplicate attribute, matched case-insensitively by
        /// LoadImport.
        /// </summary>
        public enum LocalizationDuplicate
        {
            None,
            Keep,
            Replace
        }
    }
}
