/*
 * Builds a measurement task from a Task XML element and can write it back in the same shape. The
 * XML constructors call ParseObject, and each child element reaches ParseElement. There, LocalName
 * creates one display group per EParameterGroup value when groups are enabled, ParameterGroup and
 * ParameterSelection elements add explicit groups and selections, and page elements construct the
 * page controllers. When the Measurement element is reached, AddSelectionGroups appends
 * template-specific groups and selections, replacing same-named ones, before the measurement page
 * is built. The parameterGroups and selectionCollections lists are shared state: the same list
 * objects go to the page controllers and to ParameterSelection, so groups must be parsed before
 * the pages that use them.
 */
using System;
using System.Xml;
using System.Collections;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Owns the page controllers of one task and the two lists of display groups and selections
    /// they share. The parent form is passed to the base constructor twice, and ParseElement casts
    /// parent back to DynamicForm each time it builds a page. A task is built either from XML,
    /// where the layout decides which pages exist, or without XML, where only a default measurement
    /// page and explorer page are made.
    /// </summary>
    public class TaskController : Controller
    {
        /// <summary>
        /// True only for tasks built by the internal-task constructor, which opens the measurement
        /// page itself instead of taking a start page from the caller. Apart from the InternalTask
        /// property, which can also change it later, this class does not read the flag.
        /// </summary>
        private bool internalTask = false;
        /// <summary>
        /// Backing field of Name. It is set from a Name element, or from the translated text of a
        /// LocalName key, and the Name setter also copies the value into the base class's taskName,
        /// so the two stay equal whenever the property is used.
        /// </summary>
        private string name = null;
        /// <summary>
        /// Text of the first child of a Status element, for example the TaskStatusType value. It
        /// stays null when the layout has no Status element, and BKXmlSerialize then writes no
        /// Status element at all, so a task without a status type round-trips unchanged.
        /// </summary>
        private string statusPanelType = null;

        /// <summary>
        /// Turns true as soon as any page element has been parsed: Measurement, Setup, Calibration,
        /// SICalibration, SIResult, BAResult or NMTDataStatus. From then on a ParameterGroup
        /// element throws InvalidOperationException, because the pages built so far already hold
        /// the group list.
        /// </summary>
        private bool pageLoaded = false;
        /// <summary>
        /// Whether this task uses display groups. It starts true on every constructor path and is
        /// turned off only by a ParameterGroups element whose text is "no". When false, neither the
        /// EParameterGroup set nor the template groups are built, although explicit ParameterGroup
        /// elements are still read and added.
        /// </summary>
        private bool paramGroups = true;

        /// <summary>
        /// Plain task title handed to the measurement page when that page is constructed. The XML
        /// constructors store it before parsing for this reason. The Title setter replaces it and
        /// clears localTitle at the same time.
        /// </summary>
        private string title = null;
        /// <summary>
        /// Localization key of the title, passed together with title to the measurement page. It
        /// becomes null after the Title setter runs, so a title set from code is shown as given and
        /// not translated.
        /// </summary>
        private string localTitle = null;

        /// <summary>
        /// Localization key of the task, read from the LocalName element. When it is non-null,
        /// BKXmlSerialize writes LocalName with this key instead of Name, so the name is translated
        /// again on the next load. TaskLocalName reads and writes this field directly.
        /// </summary>
        private string xmlTag = null;

        /// <summary>
        /// Holds either a CalibrationPageController or an SICalibrationPageController, depending on
        /// which element the layout contains. If both elements appear, the one parsed last replaces
        /// the first in this field. EnterCalibrationPage tests the runtime type to decide whether
        /// the probe-pair check applies.
        /// </summary>
        private PageController calibrationPageController = null;

        /// <summary>
        /// Internal so other classes in the assembly can reach the measurement page. After an XML
        /// constructor it stays null when the layout has no Measurement element, while the XML-less
        /// constructor always creates one. Title and LocalTitle read through this field.
        /// </summary>
        internal MeasurementPageController measurementPageController = null;
        /// <summary>
        /// Created from a Setup element. EnterSetupPage, Connect, Disconnect, Dispose and
        /// BKXmlSerialize all check it for null, so a task without a Setup element simply has no
        /// setup page.
        /// </summary>
        private SetupPageController setupPageController = null;
        /// <summary>
        /// Set from either an SIResult or a BAResult element, whichever is parsed last, and also
        /// published as applicationController.ResultPageController. Dispose clears that application
        /// reference together with this field.
        /// </summary>
        private PageController resultPageController = null;
        /// <summary>
        /// Created from an NMTDataStatus element and published to applicationController.
        /// BKXmlSerialize writes it between the calibration history page and the viewer page.
        /// </summary>
        private NMTDataStatusPageController dataStatusPageController = null;

        /// <summary>
        /// Static, so one value is shared by all task instances. Each XML constructor clears it
        /// before parsing, and the LocalName case sets it to the task's key, so during parsing it
        /// tells other code which task is being built. This class does not clear it afterwards, and
        /// the XML-less constructor does not touch it.
        /// </summary>
        public static string CreatingTask = "";

        /// <summary>
        /// Holds UserInterfaceParameterCollection objects appended as elements are parsed: the
        /// EParameterGroup set when LocalName is read with groups enabled, each explicit
        /// ParameterGroup, and the template groups when Measurement is read. A template group that
        /// replaces an earlier one goes to the end. Page controllers and ParameterSelection receive
        /// this same list object.
        /// </summary>
        ArrayList parameterGroups = new ArrayList();                // Collections of UserInterfaceParameters
        /// <summary>
        /// Holds ParameterSelection objects from ParameterSelection elements, followed by template
        /// selections. BKXmlSerialize writes them all except those whose collection name contains
        /// "_INTERNAL_ ", and Dispose sets the field to null without disposing the entries.
        /// </summary>
        ArrayList selectionCollections = new ArrayList();           // Collection of collection selections

        /// <summary>
        /// Pairs a UserInterfaceParameterCollection with the parameter names it was built from, so
        /// that a group read from XML or from a template can be written back as a ParameterGroup
        /// element. The collection's serializor field points back to this wrapper, and
        /// TaskController.BKXmlSerialize uses that link to find which groups to save. Setting
        /// Serialize to false makes the wrapper write nothing.
        /// </summary>
        internal class SerializableParameterCollection : SerializableObject
        {
            /// <summary>
            /// Display collection built from the resolved names. The parsing constructor adds each
            /// distinct parameter once, and for an array parameter it adds the chosen element
            /// rather than the array itself.
            /// </summary>
            UserInterfaceParameterCollection collection;
            /// <summary>
            /// Names exactly as read from Parameter elements or taken from an existing collection,
            /// including any "[n]" suffix and any duplicates. BKXmlSerialize writes from
            /// collection, not from this list, so the two can differ in the saved file.
            /// </summary>
            ArrayList parameterNames;
            /// <summary>
            /// Display name of the group. When a LocalName element is parsed, it becomes the
            /// translated text of that key, and the constructor copies it into collection.Name.
            /// </summary>
            string name;
            /// <summary>
            /// Needed while parsing, because ParseElement translates LocalName keys through
            /// model.Localization, and in the constructor to look up output, setup and system
            /// parameters by name.
            /// </summary>
            IModel model;
            /// <summary>
            /// Localization key from LocalName, or null for a group defined only by Name. It
            /// decides whether BKXmlSerialize writes LocalName or Name, and the parsing constructor
            /// copies it into collection.LocalName.
            /// </summary>
            private string XMLTag;

            /// <summary>
            /// Starts true and changes only through the Serialize setter. When false,
            /// BKXmlSerialize writes nothing for this group, so it is left out of the saved task.
            /// </summary>
            bool serialize = true;

            #region Life cycle
            /// <summary>
            /// Reads a ParameterGroup element and then turns each name into a parameter. After
            /// ParseObject, name, XMLTag and parameterNames hold the element's content; the loop
            /// then resolves each name, picks an array element where needed, and adds it to
            /// collection unless it is already there. A group with no Parameter elements yields an
            /// empty collection. A non-numeric index inside brackets makes int.Parse throw, and
            /// that exception leaves this constructor.
            /// </summary>
            public SerializableParameterCollection(IModel model,BKXmlTextReader xmlReader, DynamicForm form)
            {
                // The model must be set before ParseObject, because the LocalName case of
                // ParseElement translates through model.Localization while the element is still
                // being parsed.
                this.model = model;
                // Reads the element named ParameterGroup; its Name, LocalName and Parameter
                // children fill name, XMLTag and parameterNames through ParseElement.
                ParseObject(xmlReader, "ParameterGroup");
                // ParseElement creates the list only when it meets a Parameter element, so a group
                // without parameters reaches this point with null and gets an empty list, which
                // makes the loop below run zero times.
                if (parameterNames == null)
                    parameterNames = new ArrayList();

                collection = new UserInterfaceParameterCollection(model);
                // Name gets the display text and LocalName gets the key. For a Name-only group
                // XMLTag is null, so the collection's LocalName is null as well.
                collection.Name = name;                
                collection.LocalName = XMLTag;
                // A name is looked up in this order: outputs, setup, system, preferences, GUI. The
                // first match wins, so a name that exists in several sources binds to the earlier
                // one.
                for (int i = 0, count = parameterNames.Count; i < count; i++)
                {
                    string parameterName = (string)parameterNames[i];
                    // index stays null and iindex stays 0 when the name has no brackets; the array
                    // step below tests index against null to fall back to element 0.
                    string index = null;
                    int iindex = 0;

                    // A name of the form "Name[3]" picks element 3 of an array parameter.
                    // Everything after the first '[' up to the last character is parsed as the
                    // index, so "X[3]" gives 3.
                    if (parameterName.IndexOf('[') != -1 && parameterName.IndexOf(']') != -1)
                    {
                        // For "Levels[12]" this gives {"Levels", "12]"}; the last character of the
                        // second piece is then dropped, leaving "12". Only the text between the
                        // first '[' and the next '[' is used, so "A[1][2]" reads index 1. Both a
                        // '[' and a ']' must appear somewhere in the name for this branch to run.
                        string[] tmp = parameterName.Split(new char[] { '[' });

                        // From here on parameterName holds the bare name, so every lookup and the
                        // headline and dummy branches see the name without its bracket part.
                        parameterName = tmp[0];
                        index = tmp[1].Substring(0, tmp[1].Length - 1);
                        // int.Parse throws FormatException when the text is not a number. For
                        // example "a]b[c" passes the bracket test, splits into {"a]b", "c"}, and
                        // leaves an empty index, which throws; the exception is not caught here.
                        iindex = int.Parse(index);
                    }

                    // Output parameters are searched first. The chain relies on each source's name
                    // indexer giving null for an unknown name, which is what lets the lookup fall
                    // through to the next source.
                    IParameter parameter = model.OutputParameters[parameterName];
                    if (parameter == null)
                        parameter = model.SetupParameters[parameterName];
                    if (parameter == null)
                        parameter = model.SystemParameters[parameterName];                
                    // Preferences and GUI parameters belong to the form rather than the model,
                    // which is why this constructor needs the form as well as the model.
                    if( parameter == null )
                        parameter = form.PreferencesParameters[parameterName];
                    if (parameter == null)
                        parameter = form.GUIParameters[parameterName];

                    // A name that is not found anywhere never leaves the list without a parameter.
                    // A "_HEADLINE_" name becomes a headline entry, and any other unknown name
                    // becomes a dummy entry.
                    if (parameter == null)
                    {
                        // Headline names are recognized only by this prefix, and the whole name,
                        // prefix included, is passed on. The returned object is then handled like
                        // a parameter that was found.
                        if( parameterName.StartsWith("_HEADLINE_") )
                            parameter = form.GUIParameters.AddHeadlineParameter(parameterName);                               
                        else
                            parameter = form.GUIParameters.AddDummyParameter(parameterName);
                    }
                        
                    // An array parameter named without an index is shown as element 0.
                    if (parameter is IParameterArray)
                    {
                        // The index is used only when the resolved parameter is an array. A
                        // bracketed name that resolves to a plain parameter keeps that parameter
                        // and the index is ignored. The element added here is what BKXmlSerialize
                        // later writes, by its own Name, not by the bracketed text read from the
                        // file.
                        if (index != null)
                            parameter = ((IParameterArray)parameter)[iindex];
                        else
                            parameter = ((IParameterArray)parameter)[0];
                    }

                    // A name listed twice is added to the collection only once. However, it stays
                    // twice in parameterNames.
                    if( !collection.Exist(parameter) )
                        collection.Add(parameter);
                }
            }

            /// <summary>
            /// This constructor wraps an existing collection. Its name list is taken from the
            /// parameters currently in that collection.
            /// </summary>
            public SerializableParameterCollection(IModel model,SetupViewController.ParameterGroup parameterGroup,DynamicForm form,
                UserInterfaceParameterCollection col)
            {
                this.model = model;
                // The group name is translated once here and XMLTag stays null, so BKXmlSerialize
                // saves this group under the translated text in a Name element rather than under a
                // key.
                name = model.Localization.GetString(parameterGroup.name);                
                // parameterNames is always null at this point in a new object, so this check only
                // creates the list.
                if (parameterNames == null)
                    parameterNames = new ArrayList();

                // Names are copied in the collection's current order. Changes made to col
                // directly, rather than through AddParameter or RemoveParameter, are not reflected
                // in parameterNames afterwards.
                foreach (IParameter parameter in col)
                {
                    parameterNames.Add(parameter.Name);
                }

                // The wrapper keeps the caller's collection object itself, so AddParameter and
                // RemoveParameter change that same collection. Its Name and LocalName are left as
                // the caller set them.
                collection = col;
            }
        
            /// <summary>
            /// The name list and the collection are updated together so that the saved list keeps
            /// matching the display.
            /// </summary>
            public void AddParameter(IParameter parameter)
            {
                // Unlike the parsing constructor, this performs no Exist check before adding, so
                // adding the same parameter twice puts its name twice into parameterNames.
                parameterNames.Add(parameter.Name);
                collection.Add(parameter);
            }

            public void RemoveParameter(IParameter parameter)
            {
                // ArrayList.Remove drops only the first entry equal to the name, so a name listed
                // twice keeps one copy in parameterNames.
                parameterNames.Remove(parameter.Name);
                collection.Remove(parameter);
            }

            #endregion
            #region Properties
            /// <summary>
            /// Read by TaskController, which sets collection.serializor back to this wrapper and
            /// adds the collection to its shared group list.
            /// </summary>
            public UserInterfaceParameterCollection Collection
            {
                get
                {
                    return collection;
                }
            }
            /// <summary>
            /// Write-only. Setting it to false stops BKXmlSerialize from emitting this group.
            /// </summary>
            public bool Serialize
            {
                set
                {
                    serialize = value;
                }
            }
            #endregion

            #region Serialization            
            /// <summary>
            /// Parsing "LocalName" overwrites any earlier "Name" with the localized text. Elements
            /// other than Name, LocalName and Parameter are ignored.
            /// </summary>
            protected override void ParseElement(BKXmlTextReader xmlReader)
            {
                // The local variable shadows the field called name; the Name case therefore writes
                // through this.name.
                string name = xmlReader.Name;
                switch (name)
                {
                    case "Name":
                        // A Name that follows LocalName in the same group replaces the translated
                        // text, while XMLTag keeps the key, so the key is still what gets saved.
                        this.name = ParseNode(xmlReader);
                        break;
                    case "LocalName":
                        XMLTag = ParseNode(xmlReader);
                        this.name = model.Localization.GetString(XMLTag);
                        break;                        
                    case "Parameter":
                        // The list is created on the first Parameter element; later Parameter
                        // elements append to it in document order.
                        if (parameterNames == null)
                            parameterNames = new ArrayList();

                        // The raw text is stored unchanged, including any "[n]" suffix; resolving
                        // happens in the constructor after parsing has finished.
                        parameterNames.Add(ParseNode(xmlReader));
                        break;
                }
            }

            /// <summary>
            /// Writes one ParameterGroup element holding either LocalName or Name, then one
            /// Parameter element per collection entry, in collection order.
            /// </summary>
            public override void BKXmlSerialize(System.Xml.XmlTextWriter xmlTextWriter)
            {
                // When serialize is false, the group is left out of the saved file entirely.
                if (serialize)
                {
                    xmlTextWriter.WriteStartElement("ParameterGroup");

                    // A localized group is saved by its key, so it is translated again when it is
                    // loaded. A group without a key is saved by its display name, which is already
                    // translated.
                    if (XMLTag != null)
                    {
                        xmlTextWriter.WriteStartElement("LocalName");
                        xmlTextWriter.WriteString(XMLTag);
                        xmlTextWriter.WriteEndElement();
                    }
                    else
                    {
                        xmlTextWriter.WriteStartElement("Name");
                        xmlTextWriter.WriteString(name);    // Already localized.
                        xmlTextWriter.WriteEndElement();
                    }
                    // Entries come from collection, so names that were dropped as duplicates
                    // during parsing are not written again, and parameters added through
                    // AddParameter are included.
                    for (int i = 0, count = collection.Count; i < count; i++)
                    {
                        xmlTextWriter.WriteStartElement("Parameter");
                        // The names written are taken from the live collection by position, not
                        // from the parsed text.
                        xmlTextWriter.WriteString(collection[i].Name);
                        xmlTextWriter.WriteEndElement();
                    }
                    xmlTextWriter.WriteEndElement();
                }
            }
            #endregion            
        } // End of SerializableParameterCollection

        #region Life cycle

        /// <summary>
        /// This builds a task from its XML and then opens the requested start page. Safe mode is
        /// cleared after parsing. Other start page values open nothing.
        /// </summary>
        public TaskController(IModel model, DynamicForm parent, 
            string title, string localTitle, BKXmlTextReader xmlReader, PageEnterArgs args, StartPageEnum startPage)
            : base(model, parent, parent)
        {
            // title and localTitle must be stored before ParseObject, because the Measurement case
            // passes them to the measurement page controller during parsing.
            this.title = title;
            this.localTitle = localTitle;
            // This constructor builds a user task: internalTask is false and paramGroups starts
            // true, so only a ParameterGroups element in the XML can turn groups off.
            internalTask = false;
            paramGroups = true;
            // Cleared before parsing; the LocalName case then sets it to this task's key.
            TaskController.CreatingTask = "";

            // Each child of the Task element is handled by ParseElement, which builds the groups
            // and constructs the pages found in the layout.
            ParseObject(xmlReader, "Task");

            // applicationController can be null, in which case the SetSafeMode call is skipped.
            if (applicationController != null)
                applicationController.SetSafeMode(false);

            // Only these three values open a page. For MeasurementPage the caller's args object is
            // changed, so the caller sees ReplaceMeasurementPage set to true after the call.
            switch (startPage)
            {
                case StartPageEnum.MeasurementPage:
                    // ReplaceMeasurementPage is forced on the caller's args. This assumes the
                    // layout defined a Measurement element; if it did not, the measurement page
                    // controller is null here.
                    args.ReplaceMeasurementPage = true;
                    measurementPageController.OnEnter(args);
                    break;
                case StartPageEnum.ViewerPage:
                    // The viewer page is taken from the application controller, not from this
                    // task's layout, so it does not depend on which page elements the task
                    // defined.
                    applicationController.ViewerPageController.OnEnter(args);
                    break;
                case StartPageEnum.SetupPage:
                    // EnterSetupPage does nothing when the layout had no Setup element, so this
                    // start page can silently open nothing.
                    EnterSetupPage(args);
                    break;
            }
        }
        /// <summary>
        /// This constructor is for internal tasks. It parses the XML and always opens the
        /// measurement page, exiting the previous page and replacing it.
        /// </summary>
        public TaskController(IModel model, DynamicForm parent
            , string title, string localTitle, BKXmlTextReader xmlReader)            
            : base(model, parent, parent)
        {
            this.title = title;
            this.localTitle = localTitle;
            // Marks the task as internal. Otherwise the setup matches the first constructor:
            // paramGroups starts true and CreatingTask is cleared before parsing.
            internalTask = true;
            paramGroups = true;
            TaskController.CreatingTask = "";

            ParseObject(xmlReader, "Task");

            if (applicationController != null)
                applicationController.SetSafeMode(false);
            // A fresh args object is built here instead of taking one from the caller.
            // EnterMeasurementPage checks for null, so a layout without a Measurement element
            // opens nothing.
            PageEnterArgs args = new PageEnterArgs();
            args.ExitPreviousPage = true;
            args.ReplaceMeasurementPage = true;
            EnterMeasurementPage(args);
        }

        /// <summary>
        /// This constructor builds a task without any XML. It creates only a default measurement
        /// page and explorer page, and it turns safe mode on, where the XML constructors turn it
        /// off.
        /// </summary>
        public TaskController(IModel model, DynamicForm parent, string title, string localTitle)
            : base(model, parent, parent)
        {
            this.title = title;
            this.localTitle = localTitle;

            // paramGroups keeps its initial true and CreatingTask is not changed. No group is
            // created, so parameterGroups and selectionCollections stay empty for this task.
            internalTask = false;
            // The title panel's standard task labels are reset because this task has no layout to
            // supply them.
            parent.TitlePanel.StdTaskLabelsInUse = 0;
            // This overload of the measurement page constructor receives no group lists and no XML
            // reader.
            measurementPageController = new MeasurementPageController(model, parent
                , title, localTitle);
            if (applicationController != null)
            {
                // Any explorer page the application controller already held is replaced with a new
                // one built with a null third argument.
                applicationController.ExplorerPageController = new ExplorerPageController(model, parent, null);
                applicationController.SetSafeMode(true);
            }
            // Entered with PageEnterArgs.Empty; unlike the internal-task constructor, no
            // ExitPreviousPage or ReplaceMeasurementPage flag is set.
            measurementPageController.OnEnter(PageEnterArgs.Empty);
        }

        #endregion

        #region Properties
        /// <summary>
        /// Read and written by other classes in the assembly. BKXmlSerialize writes a Status
        /// element only when the value is non-null.
        /// </summary>
        internal string StatusPanelType
        {
            get { return statusPanelType; }
            set { statusPanelType = value; }
        }

        /// <summary>
        /// Reading the title goes to the measurement page. Setting it stores a plain title and
        /// drops the localized key, so the new text is not translated.
        /// </summary>
        public string Title
        {
            get { return measurementPageController.Title; }
            set {
                title = value;
                localTitle = null;
                measurementPageController.Title = title;
            }
        }
        public string LocalTitle
        {
            get { return measurementPageController.LocalTitle; }
        }
        #endregion

        #region Internal support
        /// <summary>
        /// This builds the extra display groups and selections for the current template type. The
        /// template is taken from the current template, or from the current project when there is
        /// no template. If neither exists, nothing is added. A template type may match several
        /// blocks below, and their entries are added in the order the blocks appear.
        /// </summary>
        private void AddSelectionGroups()
        {
            // Each counter is also the next free index in its array, so after the blocks run it
            // equals the number of strings to parse in the loops at the end.
            int parameterGroupCount = 0;
            int parameterCollectionCount = 0;
            // At most 52 entries fit in each list. The DUALCHBA type adds the most groups: 34 from
            // its own block, 22 from the BA block and 3 from the RT block, 59 in total. Any type
            // that adds more than 52 overflows the array.
            string[] parameterGroupList = new string[52];
            string[] parameterCollectionList = new string[52];

            // The template type is read from the current template first, and from the current
            // project only when there is no template.
            IPersistentDataTemplate iTmpl = model.CurrentTemplate;
            IPersistentDataProject iProject = model.CurrentProject;
            // When neither object exists, TemplateType stays empty and the whole block below is
            // skipped, leaving both counters at zero so nothing is added.
            string TemplateType = "";
            if (iTmpl != null)
                TemplateType = iTmpl.TemplateTypeName;
            else if (iProject != null)
                TemplateType = iProject.TemplateTypeName;

            if (iTmpl != null || iProject != null)
            {
                // This block gives the SLM types the same set of groups twice, once as the special
                // selection and once as the normal selection.
                if ((TemplateType == "SLM") || (TemplateType == "SLMLight"))
                {
                    // SLM and SLMLight add two selections and no groups here, so every group these
                    // selections name has to be in parameterGroups already, from the
                    // EParameterGroup set or from the task file.
                    parameterCollectionList[parameterCollectionCount++] =
                    @"<ParameterSelection>
                      <Selectable>Special Display Parameters</Selectable>
                      <Selection>GUI.ParameterGroups.Leq</Selection>
                      <Selection>GUI.ParameterGroups.Lpeak</Selection>
                      <Selection>GUI.ParameterGroups.Lmax</Selection>
                      <Selection>GUI.ParameterGroups.Lmin</Selection>
                      <Selection>GUI.ParameterGroups.LN</Selection>
                      <Selection>GUI.ParameterGroups.OccHealthISOEU</Selection>
                      <Selection>GUI.ParameterGroups.OccHealthUS</Selection>
                      <Selection>GUI.ParameterGroups.HouseKeeping</Selection>
                      <Selection>GUI.ParameterGroups.Special</Selection>
                      <Selection>GUI.ParameterGroups.Weather</Selection>
                      <Selection>GUI.ParameterGroups.EnvInst</Selection>
                      <Selection>GUI.ParameterGroups.Lp</Selection>
                      <Selection>GUI.ParameterGroups.LSPL</Selection>
                    </ParameterSelection>";
                    // The two SLM selections differ only in their Selectable text;
                    // ParameterSelection gets the same list of group keys for both.
                    parameterCollectionList[parameterCollectionCount++] =
                    @"<ParameterSelection>
                      <Selectable>Normal Display Parameters</Selectable>
                      <Selection>GUI.ParameterGroups.Leq</Selection>
                      <Selection>GUI.ParameterGroups.Lpeak</Selection>
                      <Selection>GUI.ParameterGroups.Lmax</Selection>
                      <Selection>GUI.ParameterGroups.Lmin</Selection>
                      <Selection>GUI.ParameterGroups.LN</Selection>
                      <Selection>GUI.ParameterGroups.OccHealthISOEU</Selection>
                      <Selection>GUI.ParameterGroups.OccHealthUS</Selection>
                      <Selection>GUI.ParameterGroups.HouseKeeping</Selection>
                      <Selection>GUI.ParameterGroups.Special</Selection>
                      <Selection>GUI.ParameterGroups.Weather</Selection>
                      <Selection>GUI.ParameterGroups.EnvInst</Selection>
                      <Selection>GUI.ParameterGroups.Lp</Selection>
                      <Selection>GUI.ParameterGroups.LSPL</Selection>
                      </ParameterSelection>";
                }
                // CPB types get the SLM set plus the tone and noise groups. A tone selection can
                // still fail to resolve when no tone group is defined for the template.
                if ((TemplateType == "CPB") || (TemplateType == "CPBLight1_1") || (TemplateType == "CPBLight1_3"))
                {
                    // This block adds two selections and no groups. The type-specific blocks
                    // further down add the CPB selection and the Noise, Overlays and optional tone
                    // groups for these three types.
                    parameterCollectionList[parameterCollectionCount++] =
                    @"<ParameterSelection>
                      <Selectable>Special Display Parameters</Selectable>
                      <Selection>GUI.ParameterGroups.Leq</Selection>
                      <Selection>GUI.ParameterGroups.Lpeak</Selection>
                      <Selection>GUI.ParameterGroups.Lmax</Selection>
                      <Selection>GUI.ParameterGroups.Lmin</Selection>
                      <Selection>GUI.ParameterGroups.LN</Selection>
                      <Selection>GUI.ParameterGroups.OccHealthISOEU</Selection>
                      <Selection>GUI.ParameterGroups.OccHealthUS</Selection>
                      <Selection>GUI.ParameterGroups.HouseKeeping</Selection>
                      <Selection>GUI.ParameterGroups.Special</Selection>
                      <Selection>GUI.ParameterGroups.Weather</Selection>
                      <Selection>GUI.ParameterGroups.EnvInst</Selection>
                      <Selection>GUI.ParameterGroups.Lp</Selection>
                      <Selection>GUI.ParameterGroups.LSPL</Selection>
                      <Selection>GUI.ParameterGroups.CPBToneParameters</Selection>
                      <Selection>GUI.ParameterGroups.Noise</Selection>
                    </ParameterSelection>";
                    // For plain CPB the totals are three selections and two groups, or three
                    // groups with a tone license; CPBLight1_1 gets three selections and two
                    // groups.
                    parameterCollectionList[parameterCollectionCount++] =
                    @"<ParameterSelection>
                      <Selectable>Normal Display Parameters</Selectable>
                      <Selection>GUI.ParameterGroups.Leq</Selection>
                      <Selection>GUI.ParameterGroups.Lpeak</Selection>
                      <Selection>GUI.ParameterGroups.Lmax</Selection>
                      <Selection>GUI.ParameterGroups.Lmin</Selection>
                      <Selection>GUI.ParameterGroups.LN</Selection>
                      <Selection>GUI.ParameterGroups.OccHealthISOEU</Selection>
                      <Selection>GUI.ParameterGroups.OccHealthUS</Selection>
                      <Selection>GUI.ParameterGroups.HouseKeeping</Selection>
                      <Selection>GUI.ParameterGroups.Special</Selection>
                      <Selection>GUI.ParameterGroups.Weather</Selection>
                      <Selection>GUI.ParameterGroups.EnvInst</Selection>
                      <Selection>GUI.ParameterGroups.Lp</Selection>
                      <Selection>GUI.ParameterGroups.LSPL</Selection>
                      <Selection>GUI.ParameterGroups.CPBToneParameters</Selection>
                      <Selection>GUI.ParameterGroups.Noise</Selection>
                      </ParameterSelection>";
                }
                // Logging types display the Result and Profile variants of the broadband groups in
                // place of the live ones.
                if ((TemplateType == "LoggingSLM") || (TemplateType == "LoggingSLM-M") || (TemplateType == "LoggingSLMLight"))
                {
                    // Logging types add four selections and one group in this block, so
                    // LoggingSLM, LoggingSLM-M and LoggingSLMLight end with exactly these counts.
                    parameterCollectionList[parameterCollectionCount++] =
                     @"<ParameterSelection>
                      <Selectable>Special Display Parameters</Selectable>
                      <Selection>GUI.ParameterGroups.LeqResult</Selection>
                      <Selection>GUI.ParameterGroups.LpeakResult</Selection>
                      <Selection>GUI.ParameterGroups.LmaxResult</Selection>
                      <Selection>GUI.ParameterGroups.LminResult</Selection>
                      <Selection>GUI.ParameterGroups.LNResult</Selection>
                      <Selection>GUI.ParameterGroups.OccHealthISOEUResult</Selection>
                      <Selection>GUI.ParameterGroups.OccHealthUSResult</Selection>
                      <Selection>GUI.ParameterGroups.HouseKeepingResult</Selection>
                      <Selection>GUI.ParameterGroups.SpecialResult</Selection>
                      <Selection>GUI.ParameterGroups.WeatherResult</Selection>
                      <Selection>GUI.ParameterGroups.EnvInst</Selection>
                      <Selection>GUI.ParameterGroups.Lp</Selection>
                      <Selection>GUI.ParameterGroups.LSPL</Selection>
                    </ParameterSelection>";
                    parameterCollectionList[parameterCollectionCount++] =
                    @"<ParameterSelection>
                      <Selectable>Normal Display Parameters</Selectable>
                      <Selection>GUI.ParameterGroups.LeqResult</Selection>
                      <Selection>GUI.ParameterGroups.LpeakResult</Selection>
                      <Selection>GUI.ParameterGroups.LmaxResult</Selection>
                      <Selection>GUI.ParameterGroups.LminResult</Selection>
                      <Selection>GUI.ParameterGroups.LNResult</Selection>
                      <Selection>GUI.ParameterGroups.OccHealthISOEUResult</Selection>
                      <Selection>GUI.ParameterGroups.OccHealthUSResult</Selection>
                      <Selection>GUI.ParameterGroups.HouseKeepingResult</Selection>
                      <Selection>GUI.ParameterGroups.SpecialResult</Selection>
                      <Selection>GUI.ParameterGroups.WeatherResult</Selection>
                      <Selection>GUI.ParameterGroups.EnvInst</Selection>
                      <Selection>GUI.ParameterGroups.Lp</Selection>
                      <Selection>GUI.ParameterGroups.LSPL</Selection>
                    </ParameterSelection>";
                    // The Logging Broadband and Profile Display selections list the same first six
                    // profile groups; the broadband one also lists WeatherProfile and
                    // HouseKeepingProfile.
                    parameterCollectionList[parameterCollectionCount++] =
                    @"<ParameterSelection>
                      <Selectable>Logging Broadband Parameters</Selectable>
                      <Selection>GUI.ParameterGroups.LeqProfile</Selection>
                      <Selection>GUI.ParameterGroups.LpeakProfile</Selection>
                      <Selection>GUI.ParameterGroups.LmaxProfile</Selection>
                      <Selection>GUI.ParameterGroups.LminProfile</Selection>
                      <Selection>GUI.ParameterGroups.OccHealthUSProfile</Selection>
                      <Selection>GUI.ParameterGroups.SpecialProfile</Selection>
                      <Selection>GUI.ParameterGroups.WeatherProfile</Selection>
                      <Selection>GUI.ParameterGroups.HouseKeepingProfile</Selection>
                    </ParameterSelection>";
                    parameterCollectionList[parameterCollectionCount++] =
                    @"<ParameterSelection>
                      <Selectable>Profile Display Parameters</Selectable>
                      <Selection>GUI.ParameterGroups.LeqProfile</Selection>
                      <Selection>GUI.ParameterGroups.LpeakProfile</Selection>
                      <Selection>GUI.ParameterGroups.LmaxProfile</Selection>
                      <Selection>GUI.ParameterGroups.LminProfile</Selection>
                      <Selection>GUI.ParameterGroups.OccHealthUSProfile</Selection>
                      <Selection>GUI.ParameterGroups.SpecialProfile</Selection>
                    </ParameterSelection>";
                    // This group is defined by Name only, with no LocalName. It is therefore saved
                    // back under that fixed English name.
                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                      <Name>Fast Profile Display Parameters</Name>
                      <Parameter>LAeq100ms</Parameter>
                      <Parameter>LAF100ms</Parameter>
                      <Parameter>LAS100ms</Parameter>
                      </ParameterGroup>";
                }
                // The enhanced logging SLM type is included here, so it gets the CPB tone and
                // noise selections even though it is not a CPB template.
                if ((TemplateType == "LoggingCPB") || (TemplateType == "EnhancedLoggingCPB") ||
                    (TemplateType == "EnhancedLoggingSLM") || (TemplateType == "LoggingCPBLight1_1") ||
                    (TemplateType == "LoggingCPBLight1_3") || (TemplateType == "LoggingCPB-M1_3"))
                {
                    // This block gives the logging CPB family and the two enhanced types four
                    // selections and one Fast Profile group, the same counts as the logging SLM
                    // block.
                    parameterCollectionList[parameterCollectionCount++] =
                    @"<ParameterSelection>
                      <Selectable>Special Display Parameters</Selectable>
                      <Selection>GUI.ParameterGroups.LeqResult</Selection>
                      <Selection>GUI.ParameterGroups.LpeakResult</Selection>
                      <Selection>GUI.ParameterGroups.LmaxResult</Selection>
                      <Selection>GUI.ParameterGroups.LminResult</Selection>
                      <Selection>GUI.ParameterGroups.LNResult</Selection>
                      <Selection>GUI.ParameterGroups.OccHealthISOEUResult</Selection>
                      <Selection>GUI.ParameterGroups.OccHealthUSResult</Selection>
                      <Selection>GUI.ParameterGroups.HouseKeepingResult</Selection>
                      <Selection>GUI.ParameterGroups.SpecialResult</Selection>
                      <Selection>GUI.ParameterGroups.WeatherResult</Selection>
                      <Selection>GUI.ParameterGroups.EnvInst</Selection>
                      <Selection>GUI.ParameterGroups.Lp</Selection>
                      <Selection>GUI.ParameterGroups.LSPL</Selection>
                      <Selection>GUI.ParameterGroups.CPBToneParameters</Selection>
                      <Selection>GUI.ParameterGroups.Noise</Selection>
                    </ParameterSelection>";
                    parameterCollectionList[parameterCollectionCount++] =
                    @"<ParameterSelection>
                      <Selectable>Normal Display Parameters</Selectable>
                      <Selection>GUI.ParameterGroups.LeqResult</Selection>
                      <Selection>GUI.ParameterGroups.LpeakResult</Selection>
                      <Selection>GUI.ParameterGroups.LmaxResult</Selection>
                      <Selection>GUI.ParameterGroups.LminResult</Selection>
                      <Selection>GUI.ParameterGroups.LNResult</Selection>
                      <Selection>GUI.ParameterGroups.OccHealthISOEUResult</Selection>
                      <Selection>GUI.ParameterGroups.OccHealthUSResult</Selection>
                      <Selection>GUI.ParameterGroups.HouseKeepingResult</Selection>
                      <Selection>GUI.ParameterGroups.SpecialResult</Selection>
                      <Selection>GUI.ParameterGroups.WeatherResult</Selection>
                      <Selection>GUI.ParameterGroups.EnvInst</Selection>
                      <Selection>GUI.ParameterGroups.Lp</Selection>
                      <Selection>GUI.ParameterGroups.LSPL</Selection>
                      <Selection>GUI.ParameterGroups.CPBToneParameters</Selection>
                      <Selection>GUI.ParameterGroups.Noise</Selection>
                    </ParameterSelection>";
                    parameterCollectionList[parameterCollectionCount++] =
                    @"<ParameterSelection>
                      <Selectable>Logging Broadband Parameters</Selectable>
                      <Selection>GUI.ParameterGroups.LeqProfile</Selection>
                      <Selection>GUI.ParameterGroups.LpeakProfile</Selection>
                      <Selection>GUI.ParameterGroups.LmaxProfile</Selection>
                      <Selection>GUI.ParameterGroups.LminProfile</Selection>
                      <Selection>GUI.ParameterGroups.OccHealthUSProfile</Selection>
                      <Selection>GUI.ParameterGroups.SpecialProfile</Selection>
                      <Selection>GUI.ParameterGroups.WeatherProfile</Selection>
                      <Selection>GUI.ParameterGroups.HouseKeepingProfile</Selection>
                    </ParameterSelection>";
                    parameterCollectionList[parameterCollectionCount++] =
                    @"<ParameterSelection>
                      <Selectable>Profile Display Parameters</Selectable>
                      <Selection>GUI.ParameterGroups.LeqProfile</Selection>
                      <Selection>GUI.ParameterGroups.LpeakProfile</Selection>
                      <Selection>GUI.ParameterGroups.LmaxProfile</Selection>
                      <Selection>GUI.ParameterGroups.LminProfile</Selection>
                      <Selection>GUI.ParameterGroups.OccHealthUSProfile</Selection>
                      <Selection>GUI.ParameterGroups.SpecialProfile</Selection>
                    </ParameterSelection>";
                    // Same Name-only group as in the logging SLM block. No template type reaches
                    // both blocks, so it is added at most once per task.
                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                      <Name>Fast Profile Display Parameters</Name>
                      <Parameter>LAeq100ms</Parameter>
                      <Parameter>LAF100ms</Parameter>
                      <Parameter>LAS100ms</Parameter>
                      </ParameterGroup>";
                }
                // Enhanced types also go through the logging block above, so they get report
                // selections in addition to the logging set.
                if ((TemplateType == "EnhancedLoggingCPB") || (TemplateType == "EnhancedLoggingSLM"))
                {
                    // EnhancedLoggingSLM ends with five selections and three groups.
                    // EnhancedLoggingCPB also enters the LoggingCPB block below and ends with six
                    // selections and five or six group strings.
                    parameterCollectionList[parameterCollectionCount++] =
                    @"<ParameterSelection>
                      <Selectable>Report Display Parameters</Selectable> 
                      <Selection>GUI.ParameterGroups.LeqReport</Selection> 
                      <Selection>GUI.ParameterGroups.LpeakReport</Selection> 
                      <Selection>GUI.ParameterGroups.LmaxReport</Selection> 
                      <Selection>GUI.ParameterGroups.LminReport</Selection> 
                      <Selection>GUI.ParameterGroups.OccHealthUSReport</Selection> 
                      <Selection>GUI.ParameterGroups.SpecialReport</Selection>
                    </ParameterSelection>";

                    // For EnhancedLoggingCPB this Noise group and the Overlays group below are
                    // added again by the LoggingCPB block. The loop that parses these strings
                    // replaces by name, so the later copy replaces this one in parameterGroups.
                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                            <Name>GUI.ParameterGroups.Noise</Name>
                            <LocalName>GUI.ParameterGroups.Noise</LocalName>                         
                            <Parameter>NC</Parameter>
                            <Parameter>NCDecisiveBand</Parameter>                            
                            <Parameter>NR</Parameter>
                            <Parameter>NRDecisiveBand</Parameter>                            
                            <Parameter>RC</Parameter>                            
                            <Parameter>RCCriteria</Parameter>                            
                            <Parameter>NCB</Parameter>                            
                            <Parameter>NCBCriteria</Parameter> 
                            <Parameter>Loudness</Parameter>
                            <Parameter>Loudness_Level</Parameter>          
                        </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                            <Name>GUI.ParameterGroups.Overlays</Name>
                            <LocalName>GUI.ParameterGroups.Overlays</LocalName>
                            <Parameter>NC_Curve</Parameter>                        
                            <Parameter>NR_Curve</Parameter>
                            <Parameter>RC_Reference</Parameter>  
                            <Parameter>RC_Rumbly</Parameter>
                            <Parameter>RC_Hissy</Parameter>
                            <Parameter>RC_RV1</Parameter>
                            <Parameter>RC_RV2</Parameter>
                            <Parameter>NCB_Reference</Parameter>
                            <Parameter>NCB_Rumbly</Parameter>
                            <Parameter>NCB_Hissy</Parameter>
                            <Parameter>NCB_RV1</Parameter>
                            <Parameter>NCB_RV2</Parameter>             
                        </ParameterGroup>";
                }
                // Only plain CPB lists the CpbLN group. The light CPB selections below omit it.
                if (TemplateType == "CPB")
                {
                    // This selection names CpbLN and Overlays. Overlays is added as a group in
                    // this block, while the Cpb level groups have to come from elsewhere.
                    parameterCollectionList[parameterCollectionCount++] =
                    @"<ParameterSelection>
                            <Selectable>CPB</Selectable>
                            <Selection>GUI.ParameterGroups.CpbLeq</Selection>
                            <Selection>GUI.ParameterGroups.CpbLmax</Selection>
                            <Selection>GUI.ParameterGroups.CpbLmin</Selection>
                            <Selection>GUI.ParameterGroups.CpbLp</Selection>
                            <Selection>GUI.ParameterGroups.CpbLN</Selection>
                            <Selection>GUI.ParameterGroups.Overlays</Selection>   
                         </ParameterSelection>";
                    // The tone group is added only when a tone assessment license exists. Without
                    // the license, any selection that names CPBToneParameters refers to a group
                    // that was never defined.
                    if (IsToneAssessmentLicenseAvailable())
                    {
                        // For plain CPB this makes the group count two or three, depending on what
                        // IsToneAssessmentLicenseAvailable returns.
                        parameterGroupList[parameterGroupCount++] =
                        @"<ParameterGroup>
                            <Name>GUI.ParameterGroups.CPBToneParameters</Name>
                            <LocalName>GUI.ParameterGroups.CPBToneParameters</LocalName>
                            <Parameter>AdjustmentKt</Parameter>                            
                            <Parameter>CPBToneStandard</Parameter>           
                        </ParameterGroup>";
                    } parameterGroupList[parameterGroupCount++] =
                   @"<ParameterGroup>
                            <Name>GUI.ParameterGroups.Overlays</Name>
                            <LocalName>GUI.ParameterGroups.Overlays</LocalName>
                            <Parameter>NC_Curve</Parameter>                        
                            <Parameter>NR_Curve</Parameter>
                            <Parameter>RC_Reference</Parameter>  
                            <Parameter>RC_Rumbly</Parameter>
                            <Parameter>RC_Hissy</Parameter>
                            <Parameter>RC_RV1</Parameter>
                            <Parameter>RC_RV2</Parameter>
                            <Parameter>NCB_Reference</Parameter>
                            <Parameter>NCB_Rumbly</Parameter>
                            <Parameter>NCB_Hissy</Parameter>
                            <Parameter>NCB_RV1</Parameter>
                            <Parameter>NCB_RV2</Parameter>             
                        </ParameterGroup>";


                    // Noise is added after Overlays here; the order of the list entries is the
                    // order in which the groups are appended to parameterGroups.
                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                            <Name>GUI.ParameterGroups.Noise</Name>
                            <LocalName>GUI.ParameterGroups.Noise</LocalName>                            
                            <Parameter>NC</Parameter>
                            <Parameter>NCDecisiveBand</Parameter>                            
                            <Parameter>NR</Parameter>
                            <Parameter>NRDecisiveBand</Parameter>                            
                            <Parameter>RC</Parameter>                            
                            <Parameter>RCCriteria</Parameter>                            
                            <Parameter>NCB</Parameter>                            
                            <Parameter>NCBCriteria</Parameter> 
                            <Parameter>Loudness</Parameter>
                            <Parameter>Loudness_Level</Parameter>          
                        </ParameterGroup>";
                }
                // Light CPB types reach both this block and the general CPB block above, giving
                // three selections and two groups, plus the tone group for CPBLight1_3 when the
                // license check passes.
                if ((TemplateType == "CPBLight1_1") || (TemplateType == "CPBLight1_3"))
                {
                    parameterCollectionList[parameterCollectionCount++] =
                    @"<ParameterSelection>
                        <Selectable>CPB</Selectable>
                        <Selection>GUI.ParameterGroups.CpbLeq</Selection>
                        <Selection>GUI.ParameterGroups.CpbLmax</Selection>
                        <Selection>GUI.ParameterGroups.CpbLmin</Selection>
                        <Selection>GUI.ParameterGroups.CpbLp</Selection>                        
                        <Selection>GUI.ParameterGroups.Overlays</Selection>   
                     </ParameterSelection>";
                    // For light CPB, tone parameters are offered only with 1/3-octave templates.
                    if (TemplateType == "CPBLight1_3")
                    {
                        // The license is checked only after the type test, so CPBLight1_1 never
                        // calls IsToneAssessmentLicenseAvailable.
                        if (IsToneAssessmentLicenseAvailable())
                        {
                            parameterGroupList[parameterGroupCount++] =
                            @"<ParameterGroup>
                            <Name>GUI.ParameterGroups.CPBToneParameters</Name>
                            <LocalName>GUI.ParameterGroups.CPBToneParameters</LocalName>
                            <Parameter>AdjustmentKt</Parameter>                            
                            <Parameter>CPBToneStandard</Parameter>           
                        </ParameterGroup>";
                        }
                    }
                    parameterGroupList[parameterGroupCount++] =
                   @"<ParameterGroup>
                            <Name>GUI.ParameterGroups.Overlays</Name>
                            <LocalName>GUI.ParameterGroups.Overlays</LocalName>
                            <Parameter>NC_Curve</Parameter>                        
                            <Parameter>NR_Curve</Parameter>
                            <Parameter>RC_Reference</Parameter>  
                            <Parameter>RC_Rumbly</Parameter>
                            <Parameter>RC_Hissy</Parameter>
                            <Parameter>RC_RV1</Parameter>
                            <Parameter>RC_RV2</Parameter>
                            <Parameter>NCB_Reference</Parameter>
                            <Parameter>NCB_Rumbly</Parameter>
                            <Parameter>NCB_Hissy</Parameter>
                            <Parameter>NCB_RV1</Parameter>
                            <Parameter>NCB_RV2</Parameter>             
                        </ParameterGroup>";

                    // The Selection element inside a group is ignored by the group parser, which
                    // reads only Name, LocalName and Parameter.
                    parameterGroupList[parameterGroupCount++] =
                   @"<ParameterGroup>
                            <Name>GUI.ParameterGroups.Noise</Name>
                            <LocalName>GUI.ParameterGroups.Noise</LocalName>
                            <Selection>GUI.ParameterGroups.Noise</Selection>                          
                            <Parameter>NC</Parameter>
                            <Parameter>NCDecisiveBand</Parameter>                            
                            <Parameter>NR</Parameter>
                            <Parameter>NRDecisiveBand</Parameter>                            
                            <Parameter>RC</Parameter>                            
                            <Parameter>RCCriteria</Parameter>                            
                            <Parameter>NCB</Parameter>                            
                            <Parameter>NCBCriteria</Parameter> 
                            <Parameter>Loudness</Parameter>
                            <Parameter>Loudness_Level</Parameter>          
                        </ParameterGroup>";
                }
                // LoggingCPB and EnhancedLoggingCPB share this block; LoggingCPB therefore ends
                // with five selections and three or four groups.
                if (TemplateType == "LoggingCPB" || TemplateType == "EnhancedLoggingCPB")
                {
                    parameterCollectionList[parameterCollectionCount++] =
                    @"<ParameterSelection>
                            <Selectable>CPB</Selectable> 
                            <Selection>GUI.ParameterGroups.CpbLeqResult</Selection> 
                            <Selection>GUI.ParameterGroups.CpbLmaxResult</Selection> 
                            <Selection>GUI.ParameterGroups.CpbLminResult</Selection> 
                            <Selection>GUI.ParameterGroups.CpbLp</Selection> 
                            <Selection>GUI.ParameterGroups.CpbLNResult</Selection> 
                            <Selection>GUI.ParameterGroups.Overlays</Selection> 
                        </ParameterSelection>";
                    // This tone group carries a Selection element, which the group parser ignores,
                    // so it parses to the same group as the tone groups in the other blocks.
                    if (IsToneAssessmentLicenseAvailable())
                    {
                        parameterGroupList[parameterGroupCount++] =
                        @"<ParameterGroup>
                            <Name>GUI.ParameterGroups.CPBToneParameters</Name>
                            <LocalName>GUI.ParameterGroups.CPBToneParameters</LocalName>
                            <Selection>GUI.ParameterGroups.CPBToneParameters</Selection>
                            <Parameter>AdjustmentKt</Parameter>                            
                            <Parameter>CPBToneStandard</Parameter>           
                        </ParameterGroup>";
                    }


                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                        <Name>GUI.ParameterGroups.Overlays</Name>
                        <LocalName>GUI.ParameterGroups.Overlays</LocalName>
                        <Parameter>NC_Curve</Parameter>                        
                        <Parameter>NR_Curve</Parameter>
                        <Parameter>RC_Reference</Parameter>  
                        <Parameter>RC_Rumbly</Parameter>
                        <Parameter>RC_Hissy</Parameter>
                        <Parameter>RC_RV1</Parameter>
                        <Parameter>RC_RV2</Parameter>
                        <Parameter>NCB_Reference</Parameter>
                        <Parameter>NCB_Rumbly</Parameter>
                        <Parameter>NCB_Hissy</Parameter>
                        <Parameter>NCB_RV1</Parameter>
                        <Parameter>NCB_RV2</Parameter>             
                    </ParameterGroup>";

                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                        <Name>GUI.ParameterGroups.Noise</Name>
                        <LocalName>GUI.ParameterGroups.Noise</LocalName>
                        <Selection>GUI.ParameterGroups.Noise</Selection>                          
                        <Parameter>NC</Parameter>
                        <Parameter>NCDecisiveBand</Parameter>                            
                        <Parameter>NR</Parameter>
                        <Parameter>NRDecisiveBand</Parameter>                            
                        <Parameter>RC</Parameter>                            
                        <Parameter>RCCriteria</Parameter>                            
                        <Parameter>NCB</Parameter>                            
                        <Parameter>NCBCriteria</Parameter> 
                        <Parameter>Loudness</Parameter>
                        <Parameter>Loudness_Level</Parameter>          
                    </ParameterGroup>";
                }
                // The light logging CPB selection leaves out CpbLNResult, as the light CPB
                // selection above leaves out CpbLN.
                if (TemplateType == "LoggingCPBLight1_1" || TemplateType == "LoggingCPBLight1_3")
                {
                    // String.Format receives no arguments here, so the text is used as it is. Any
                    // brace in this text would cause a format error.
                    parameterCollectionList[parameterCollectionCount++] =
                String.Format(@"<ParameterSelection>
                        <Selectable>CPB</Selectable> 
                        <Selection>GUI.ParameterGroups.CpbLeqResult</Selection> 
                        <Selection>GUI.ParameterGroups.CpbLmaxResult</Selection> 
                        <Selection>GUI.ParameterGroups.CpbLminResult</Selection> 
                        <Selection>GUI.ParameterGroups.CpbLp</Selection>
                        <Selection>GUI.ParameterGroups.Overlays</Selection>
                     </ParameterSelection>");
                    // LoggingCPBLight1_1 therefore ends with five selections and three groups, and
                    // LoggingCPBLight1_3 with three or four.
                    if (TemplateType == "LoggingCPBLight1_3")
                    {
                        if (IsToneAssessmentLicenseAvailable())
                        {
                            parameterGroupList[parameterGroupCount++] =
                            @"<ParameterGroup>
                            <Name>GUI.ParameterGroups.CPBToneParameters</Name>
                            <LocalName>GUI.ParameterGroups.CPBToneParameters</LocalName>
                            <Parameter>AdjustmentKt</Parameter>                            
                            <Parameter>CPBToneStandard</Parameter>           
                        </ParameterGroup>";
                        }
                    }
                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                            <Name>GUI.ParameterGroups.Noise</Name>
                            <LocalName>GUI.ParameterGroups.Noise</LocalName>
                            <Selection>GUI.ParameterGroups.Noise</Selection>                          
                            <Parameter>NC</Parameter>
                            <Parameter>NCDecisiveBand</Parameter>                            
                            <Parameter>NR</Parameter>
                            <Parameter>NRDecisiveBand</Parameter>                            
                            <Parameter>RC</Parameter>                            
                            <Parameter>RCCriteria</Parameter>                            
                            <Parameter>NCB</Parameter>                            
                            <Parameter>NCBCriteria</Parameter> 
                            <Parameter>Loudness</Parameter>
                            <Parameter>Loudness_Level</Parameter>          
                        </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                            <Name>GUI.ParameterGroups.Overlays</Name>
                            <LocalName>GUI.ParameterGroups.Overlays</LocalName>
                            <Parameter>NC_Curve</Parameter>                        
                            <Parameter>NR_Curve</Parameter>
                            <Parameter>RC_Reference</Parameter>  
                            <Parameter>RC_Rumbly</Parameter>
                            <Parameter>RC_Hissy</Parameter>
                            <Parameter>RC_RV1</Parameter>
                            <Parameter>RC_RV2</Parameter>
                            <Parameter>NCB_Reference</Parameter>
                            <Parameter>NCB_Rumbly</Parameter>
                            <Parameter>NCB_Hissy</Parameter>
                            <Parameter>NCB_RV1</Parameter>
                            <Parameter>NCB_RV2</Parameter>             
                        </ParameterGroup>";
                }
                // LoggingCPB-M1_3 adds its tone group last, after Noise and Overlays, and ends
                // with five selections and three or four groups.
                if (TemplateType == "LoggingCPB-M1_3")
                {
                    parameterCollectionList[parameterCollectionCount++] =
                    String.Format(@"<ParameterSelection>
                        <Selectable>CPB</Selectable> 
                        <Selection>GUI.ParameterGroups.CpbLeqResult</Selection> 
                        <Selection>GUI.ParameterGroups.CpbLmaxResult</Selection> 
                        <Selection>GUI.ParameterGroups.CpbLminResult</Selection> 
                        <Selection>GUI.ParameterGroups.CpbLp</Selection> 
                        <Selection>GUI.ParameterGroups.Overlays</Selection>
                     </ParameterSelection>");
                    parameterGroupList[parameterGroupCount++] =
                   @"<ParameterGroup>
                            <Name>GUI.ParameterGroups.Noise</Name>
                            <LocalName>GUI.ParameterGroups.Noise</LocalName>
                            <Selection>GUI.ParameterGroups.Noise</Selection>                           
                            <Parameter>NC</Parameter>
                            <Parameter>NCDecisiveBand</Parameter>                            
                            <Parameter>NR</Parameter>
                            <Parameter>NRDecisiveBand</Parameter>                            
                            <Parameter>RC</Parameter>                            
                            <Parameter>RCCriteria</Parameter>                            
                            <Parameter>NCB</Parameter>                            
                            <Parameter>NCBCriteria</Parameter> 
                            <Parameter>Loudness</Parameter>
                            <Parameter>Loudness_Level</Parameter>          
                        </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                            <Name>GUI.ParameterGroups.Overlays</Name>
                            <LocalName>GUI.ParameterGroups.Overlays</LocalName>
                            <Parameter>NC_Curve</Parameter>                        
                            <Parameter>NR_Curve</Parameter>
                            <Parameter>RC_Reference</Parameter>  
                            <Parameter>RC_Rumbly</Parameter>
                            <Parameter>RC_Hissy</Parameter>
                            <Parameter>RC_RV1</Parameter>
                            <Parameter>RC_RV2</Parameter>
                            <Parameter>NCB_Reference</Parameter>
                            <Parameter>NCB_Rumbly</Parameter>
                            <Parameter>NCB_Hissy</Parameter>
                            <Parameter>NCB_RV1</Parameter>
                            <Parameter>NCB_RV2</Parameter>             
                        </ParameterGroup>";
                    if (IsToneAssessmentLicenseAvailable())
                    {
                        parameterGroupList[parameterGroupCount++] =
                        @"<ParameterGroup>
                            <Name>GUI.ParameterGroups.CPBToneParameters</Name>
                            <LocalName>GUI.ParameterGroups.CPBToneParameters</LocalName>
                            <Selection>GUI.ParameterGroups.CPBToneParameters</Selection>
                            <Parameter>AdjustmentKt</Parameter>                            
                            <Parameter>CPBToneStandard</Parameter>           
                        </ParameterGroup>";
                    }
                }
                // Names starting with "_INTERNAL_ " mark groups that the display uses but that are
                // never saved back.
                if (TemplateType == "RT")
                {
                    // RT adds three groups and one selection. The three internal groups have no
                    // LocalName, so the "_INTERNAL_ " marker stays in their final Name, which is
                    // what BKXmlSerialize tests.
                    parameterGroupList[parameterGroupCount++] =
                      @"<ParameterGroup>  
                            <Name>_INTERNAL_ Overview RTDisplay Parameters</Name>
                            <Parameter>T20RelationSpectrum</Parameter>
                            <Parameter>T30RelationSpectrum</Parameter>
                            <Parameter>EDTRelationSpectrum</Parameter>
                          </ParameterGroup>";
                    // The Spectrum and Decay groups list the same six parameters under different
                    // names.
                    parameterGroupList[parameterGroupCount++] =
                      @"<ParameterGroup>  
                            <Name>_INTERNAL_ Spectrum RTDisplay Parameters</Name>
                            <Parameter>T20</Parameter>
                            <Parameter>T30</Parameter>
                            <Parameter>EDT</Parameter>
                	        <Parameter>T20RoomAverage</Parameter>
                	        <Parameter>T30RoomAverage</Parameter>
                	        <Parameter>EDTRoomAverage</Parameter>
                          </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] =
                      @"<ParameterGroup>  
                            <Name>_INTERNAL_ Decay RTDisplay Parameters</Name>
                            <Parameter>T20</Parameter>
                            <Parameter>T30</Parameter>
                            <Parameter>EDT</Parameter>
                	        <Parameter>T20RoomAverage</Parameter>
                	        <Parameter>T30RoomAverage</Parameter>
                	        <Parameter>EDTRoomAverage</Parameter>
                          </ParameterGroup>";
                    // The only RT selection. It names the ReverberationTime group, which no block
                    // here adds, so that group has to come from the EParameterGroup set or from
                    // the task file.
                    parameterCollectionList[parameterCollectionCount++] =
                      @"<ParameterSelection>
                          <Selectable>Normal Display Parameters</Selectable>
                          <Selection>GUI.ParameterGroups.Lp</Selection>
                          <Selection>GUI.ParameterGroups.ReverberationTime</Selection>
                          <Selection>GUI.ParameterGroups.EnvInst</Selection>
                        </ParameterSelection>";
                }
                // FFT adds twelve groups and three selections, the largest set after the BA and
                // DUALCHBA types.
                if (TemplateType == "FFT")
                {
                    parameterGroupList[parameterGroupCount++] =
                        @"<ParameterGroup>
                            <Name>_INTERNAL_ FFT Display Parameters</Name>
                            <Parameter>Proc_FFT</Parameter>
                            <Parameter>Proc_MAX</Parameter>
                            <Parameter>Proc_RefSpectrum</Parameter>
                            </ParameterGroup>";
                    // Each keyed FFT group uses its key as both Name and LocalName. Since
                    // LocalName is parsed second, the final name is the translated text, and the
                    // key is what gets saved.
                    parameterGroupList[parameterGroupCount++] = @"<ParameterGroup>
                              <Name>GUI.FFTAnalyzer.General</Name>
                              <LocalName>GUI.FFTAnalyzer.General</LocalName>
                              <Parameter>CurrentAverageNumber</Parameter>
                              <Parameter>CurrentAverageTime</Parameter>
                              <Parameter>TotalAveragingTimeDisplay</Parameter>
                              <Parameter>ElapsedTime</Parameter>
                              <Parameter>StartDateTime</Parameter>
                              <Parameter>StopDateTime</Parameter>
                              <Parameter>OLpct</Parameter>
                        </ParameterGroup>";
                    // FrequencySettings, MeasuredParameters and the other keyed FFT groups are
                    // named in the first two FFT selections below.
                    parameterGroupList[parameterGroupCount++] = @"<ParameterGroup>
                            <Name>GUI.FFTAnalyzer.FrequencySettings</Name>
                            <LocalName>GUI.FFTAnalyzer.FrequencySettings</LocalName>
                            <Parameter>Lines</Parameter>
                            <Parameter>Span</Parameter>
                            <Parameter>CentreFrequency</Parameter>
                            <Parameter>RecordLengthDisplay</Parameter>
                            <Parameter>NoiseBandwidthDisplay</Parameter>      
                            <Parameter>WindowType</Parameter>
                        </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] = @"<ParameterGroup>
                            <Name>GUI.FFTAnalyzer.MeasuredParameters</Name>
                            <LocalName>GUI.FFTAnalyzer.MeasuredParameters</LocalName>
                            <Parameter>TOTAL_FFT</Parameter>
                            <Parameter>TOTAL_MAX</Parameter>
                            <Parameter>TOTAL_REF</Parameter>
                            <Parameter>Proc_IRPM</Parameter>
                            <Parameter>Proc_LRPM</Parameter>
                        </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] = @"<ParameterGroup>
                            <Name>GUI.FFTAnalyzer.BroadbandSpecial</Name>
                            <LocalName>GUI.FFTAnalyzer.BroadbandSpecial</LocalName>
                            <Parameter>LAFTeq</Parameter>
                            <Parameter>LACIeq</Parameter>
                            <Parameter>LCZIeq</Parameter>
                            <Parameter>LACF</Parameter>
                            <Parameter>LCZF</Parameter>
                        </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] = @"<ParameterGroup>
                            <Name>GUI.FFTAnalyzer.ToneParameters</Name>
                            <LocalName>GUI.FFTAnalyzer.ToneParameters</LocalName>
                            <Parameter>Adjustment</Parameter>
                            <Parameter>Lta</Parameter>
                            <Parameter>Lpn</Parameter>   
                            <Parameter>Lpti</Parameter>   
                            <Parameter>SCB-ECB</Parameter>   
                            <Parameter>CFCB</Parameter>   
                            <Parameter>Lpt</Parameter>
                            <Parameter>ToneStandard</Parameter>           
                        </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] = @"<ParameterGroup>
                            <Name>GUI.FFTAnalyzer.BroadBandParameters</Name>
                            <LocalName>GUI.FFTAnalyzer.BroadBandParameters</LocalName>
                            <Parameter>LACeq</Parameter>
                            <Parameter>LCZeq</Parameter>   
                            <Parameter>LACZpeak</Parameter>   
                            <Parameter>LACFmax</Parameter>   
                            <Parameter>LCZFmax</Parameter>   
                            <Parameter>LACFmin</Parameter>
                            <Parameter>LCZFmin</Parameter>
                        </ParameterGroup>";
                    // This group has sixteen parameters: ten numbered results, four further
                    // tolerance results and two exceedance entries.
                    parameterGroupList[parameterGroupCount++] = @"<ParameterGroup>
                            <Name>GUI.FFTAnalyzer.ToleranceResultParameters</Name>
                            <LocalName>GUI.FFTAnalyzer.ToleranceResultParameters</LocalName>
                            <Parameter>ToleranceResult1</Parameter>
                            <Parameter>ToleranceResult2</Parameter>   
                            <Parameter>ToleranceResult3</Parameter>   
                            <Parameter>ToleranceResult4</Parameter>   
                            <Parameter>ToleranceResult5</Parameter>   
                            <Parameter>ToleranceResult6</Parameter>
                            <Parameter>ToleranceResult7</Parameter>
                            <Parameter>ToleranceResult8</Parameter>
                            <Parameter>ToleranceResult9</Parameter>
                            <Parameter>ToleranceResult10</Parameter>
                            <Parameter>ToleranceResultLACeq</Parameter>
                            <Parameter>ToleranceResultLACF</Parameter>
                            <Parameter>ToleranceResultRPM</Parameter>
                            <Parameter>ToleranceResultInstRPM</Parameter>
                            <Parameter>Momentory_Exceedence</Parameter>
                            <Parameter>Tolerance_Persistent_Exceedence</Parameter>
                        </ParameterGroup>";
                    // TotalRMS, MaxRMS, WindowRPM and WindowLAF each hold ten numbered entries, 1
                    // to 10, and are the four groups gathered by the ToleranceDeltaSumParameters
                    // selection below.
                    parameterGroupList[parameterGroupCount++] = @"<ParameterGroup>
                            <Name>GUI.FFTAnalyzer.TotalRMS</Name>
                            <LocalName>GUI.FFTAnalyzer.TotalRMS</LocalName>
                            <Parameter>TOTAL_RMS1</Parameter>
                            <Parameter>TOTAL_RMS2</Parameter>   
                            <Parameter>TOTAL_RMS3</Parameter>   
                            <Parameter>TOTAL_RMS4</Parameter>   
                            <Parameter>TOTAL_RMS5</Parameter>   
                            <Parameter>TOTAL_RMS6</Parameter>
                            <Parameter>TOTAL_RMS7</Parameter>
                            <Parameter>TOTAL_RMS8</Parameter>
                            <Parameter>TOTAL_RMS9</Parameter>
                            <Parameter>TOTAL_RMS10</Parameter>
                        </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] = @"<ParameterGroup>
                            <Name>GUI.FFTAnalyzer.MaxRMS</Name>
                            <LocalName>GUI.FFTAnalyzer.MaxRMS</LocalName>
                            <Parameter>MAX_RMS1</Parameter>
                            <Parameter>MAX_RMS2</Parameter>   
                            <Parameter>MAX_RMS3</Parameter>   
                            <Parameter>MAX_RMS4</Parameter>   
                            <Parameter>MAX_RMS5</Parameter>   
                            <Parameter>MAX_RMS6</Parameter>
                            <Parameter>MAX_RMS7</Parameter>
                            <Parameter>MAX_RMS8</Parameter>
                            <Parameter>MAX_RMS9</Parameter>
                            <Parameter>MAX_RMS10</Parameter>
                        </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] = @"<ParameterGroup>
                            <Name>GUI.FFTAnalyzer.WindowRPM</Name>
                            <LocalName>GUI.FFTAnalyzer.WindowRPM</LocalName>
                            <Parameter>TW_RPM1</Parameter>
                            <Parameter>TW_RPM2</Parameter>   
                            <Parameter>TW_RPM3</Parameter>   
                            <Parameter>TW_RPM4</Parameter>   
                            <Parameter>TW_RPM5</Parameter>   
                            <Parameter>TW_RPM6</Parameter>
                            <Parameter>TW_RPM7</Parameter>
                            <Parameter>TW_RPM8</Parameter>
                            <Parameter>TW_RPM9</Parameter>
                            <Parameter>TW_RPM10</Parameter>
                        </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] = @"<ParameterGroup>
                            <Name>GUI.FFTAnalyzer.WindowLAF</Name>
                            <LocalName>GUI.FFTAnalyzer.WindowLAF</LocalName>
                            <Parameter>TW_LAF1</Parameter>
                            <Parameter>TW_LAF2</Parameter>   
                            <Parameter>TW_LAF3</Parameter>   
                            <Parameter>TW_LAF4</Parameter>   
                            <Parameter>TW_LAF5</Parameter>   
                            <Parameter>TW_LAF6</Parameter>
                            <Parameter>TW_LAF7</Parameter>
                            <Parameter>TW_LAF8</Parameter>
                            <Parameter>TW_LAF9</Parameter>
                            <Parameter>TW_LAF10</Parameter>
                        </ParameterGroup>";

                   // Two FFT selections list ToleranceDeltaSumParameters, but that name is defined
                   // only as a selectable further down and not as a group. This is why a failure
                   // while building an FFT selection does not stop the loop.
                   parameterCollectionList[parameterCollectionCount++] = @"<ParameterSelection>
                            <Selectable>ValuePanelParameterGroup</Selectable>
                            <Selection>GUI.FFTAnalyzer.General</Selection>
                            <Selection>GUI.FFTAnalyzer.FrequencySettings</Selection>
                            <Selection>GUI.FFTAnalyzer.MeasuredParameters</Selection>
                            <Selection>GUI.FFTAnalyzer.BroadBandParameters</Selection>
                            <Selection>GUI.FFTAnalyzer.BroadbandSpecial</Selection>
                            <Selection>GUI.ParameterGroups.Weather</Selection>
                            <Selection>GUI.ParameterGroups.EnvInst</Selection>
                            <Selection>GUI.FFTAnalyzer.ToneParameters</Selection>
                            <Selection>GUI.FFTAnalyzer.ToleranceResultParameters</Selection>
                            <Selection>GUI.FFTAnalyzer.ToleranceDeltaSumParameters</Selection>
                        </ParameterSelection>";
                   // Same Selection list as the previous selection; only the Selectable text
                   // differs.
                   parameterCollectionList[parameterCollectionCount++] = @"<ParameterSelection>
                                <Selectable>ToleranceResultParameterGroup</Selectable>
                                <Selection>GUI.FFTAnalyzer.General</Selection>
                                <Selection>GUI.FFTAnalyzer.FrequencySettings</Selection>
                                <Selection>GUI.FFTAnalyzer.MeasuredParameters</Selection>
                                <Selection>GUI.FFTAnalyzer.BroadBandParameters</Selection>
                                <Selection>GUI.FFTAnalyzer.BroadbandSpecial</Selection>
                                <Selection>GUI.ParameterGroups.Weather</Selection>
                                <Selection>GUI.ParameterGroups.EnvInst</Selection>
                                <Selection>GUI.FFTAnalyzer.ToneParameters</Selection>
                                <Selection>GUI.FFTAnalyzer.ToleranceResultParameters</Selection>
                                <Selection>GUI.FFTAnalyzer.ToleranceDeltaSumParameters</Selection>
                                </ParameterSelection>";
                    // This third selection carries the ToleranceDeltaSumParameters key as its
                    // Selectable text and groups the four numbered RMS, RPM and LAF groups added
                    // above.
                    parameterCollectionList[parameterCollectionCount++] = @"<ParameterSelection>
                                <Selectable>GUI.FFTAnalyzer.ToleranceDeltaSumParameters</Selectable>
                                <Selection>GUI.FFTAnalyzer.TotalRMS</Selection>
                                <Selection>GUI.FFTAnalyzer.MaxRMS</Selection>
                                <Selection>GUI.FFTAnalyzer.WindowRPM</Selection>
                                <Selection>GUI.FFTAnalyzer.WindowLAF</Selection>
                                </ParameterSelection>";
                }

                // DUALCHBA also matches the BA blocks that follow, so it receives both the
                // two-channel and the single-channel groups.
                if (TemplateType == "DUALCHBA")
                {
                    // DUALCHBA adds one selection and 26 groups in this block, then one selection
                    // and 23 groups in the BA block and 3 reverberation groups, 52 groups in
                    // total. That exactly fills parameterGroupList, so one more group on this path
                    // would go past the end of the array.
                    parameterCollectionList[parameterCollectionCount++] =
                            @"<ParameterSelection>
                        <Selectable>BABBBothCh</Selectable>
                        <Selection>GUI.ParameterGroups.Lp</Selection>
                        <Selection>GUI.ParameterGroups.EnvInst</Selection>
                      </ParameterSelection>";
                    // The number suffix on these groups runs from 1 to 10. Each step adds one more
                    // source row S1 through S10.
                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                        <Name>BACPBL1L2BothCh</Name>
                        <Parameter>CPBLACZF(100ms)</Parameter>
                        <Parameter>Leq</Parameter>
                        <Parameter>CPBLACZF(100ms)-Ch2</Parameter>
                        <Parameter>Leq-Ch2</Parameter>
                        <Parameter>L1RoomAverage</Parameter>
                        <Parameter>L2RoomAverage</Parameter>
                        <Parameter>B2RoomAverage</Parameter>
                        <Parameter>L1L2RoomAverage</Parameter>
                        <Parameter>L2B2RoomAverage</Parameter>
                    </ParameterGroup>";
                    // OneFunc leaves out Leq-Ch2 but otherwise matches the L1L2 two-channel group.
                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                        <Name>BACPBOneFuncBothCh</Name>
                        <Parameter>CPBLACZF(100ms)</Parameter>
                        <Parameter>Leq</Parameter>
                        <Parameter>CPBLACZF(100ms)-Ch2</Parameter>
                        <Parameter>L1RoomAverage</Parameter>
                        <Parameter>L2RoomAverage</Parameter>
                        <Parameter>B2RoomAverage</Parameter>
                        <Parameter>L1L2RoomAverage</Parameter>
                        <Parameter>L2B2RoomAverage</Parameter>
                    </ParameterGroup>";
                    // The traffic groups list Dtr and B2RoomAverage; the two-channel variant also
                    // carries both channel levels and DLeq.
                    parameterGroupList[parameterGroupCount++] =
                   @"<ParameterGroup>
                        <Name>BACPBTrafficBothCh</Name>
                        <Parameter>CPBLACZF(100ms)</Parameter>
                        <Parameter>Leq</Parameter>
                        <Parameter>CPBLACZF(100ms)-Ch2</Parameter>
                        <Parameter>Leq-Ch2</Parameter>
                        <Parameter>DLeq</Parameter>
                        <Parameter>Dtr</Parameter>
                        <Parameter>B2RoomAverage</Parameter>                        
                    </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] =
                   @"<ParameterGroup>
                        <Name>BACPBTraffic</Name>
                        <Parameter>CPBLACZF(100ms)</Parameter>
                        <Parameter>Leq</Parameter>
                        <Parameter>Dtr</Parameter>
                        <Parameter>B2RoomAverage</Parameter>                        
                    </ParameterGroup>";
                    // With one source the group uses the L1 and L2 room averages; from two sources
                    // on, the averages are replaced by per-source rows.
                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                        <Name>BACPBBothChNoOfSrc1</Name>
                        <Parameter>CPBLACZF(100ms)</Parameter>
                        <Parameter>Leq</Parameter>
                        <Parameter>CPBLACZF(100ms)-Ch2</Parameter>
                        <Parameter>Leq-Ch2</Parameter>
                        <Parameter>L1RoomAverage</Parameter>
                        <Parameter>L2RoomAverage</Parameter>
                        <Parameter>B2RoomAverage</Parameter>
                        <Parameter>L1L2RoomAverage</Parameter>                        
                    </ParameterGroup>";
                    // For N sources from two on, the group has 4 + 3N + 1 entries, so NoOfSrc2 has
                    // 11 and NoOfSrc10 has 35.
                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                        <Name>BACPBBothChNoOfSrc2</Name>
                        <Parameter>CPBLACZF(100ms)</Parameter>
                        <Parameter>Leq</Parameter>
                        <Parameter>CPBLACZF(100ms)-Ch2</Parameter>
                        <Parameter>Leq-Ch2</Parameter>
                        <Parameter>S1L1</Parameter>
                        <Parameter>S2L1</Parameter>
                        <Parameter>S1L2</Parameter>
                        <Parameter>S2L2</Parameter>
                        <Parameter>B2RoomAverage</Parameter>
                        <Parameter>S1L1L2</Parameter>
                        <Parameter>S2L1L2</Parameter>
                    </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                        <Name>BACPBBothChNoOfSrc3</Name>
                        <Parameter>CPBLACZF(100ms)</Parameter>
                        <Parameter>Leq</Parameter>
                        <Parameter>CPBLACZF(100ms)-Ch2</Parameter>
                        <Parameter>Leq-Ch2</Parameter>                        
                        <Parameter>S1L1</Parameter>
                        <Parameter>S2L1</Parameter>
                        <Parameter>S3L1</Parameter>
                        <Parameter>S1L2</Parameter>
                        <Parameter>S2L2</Parameter>
                        <Parameter>S3L2</Parameter>
                        <Parameter>B2RoomAverage</Parameter>
                        <Parameter>S1L1L2</Parameter>
                        <Parameter>S2L1L2</Parameter>
                        <Parameter>S3L1L2</Parameter>
                    </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                        <Name>BACPBBothChNoOfSrc4</Name>
                        <Parameter>CPBLACZF(100ms)</Parameter>
                        <Parameter>Leq</Parameter>
                        <Parameter>CPBLACZF(100ms)-Ch2</Parameter>
                        <Parameter>Leq-Ch2</Parameter>
                        <Parameter>S1L1</Parameter>
                        <Parameter>S2L1</Parameter>
                        <Parameter>S3L1</Parameter>
                        <Parameter>S4L1</Parameter>
                        <Parameter>S1L2</Parameter>
                        <Parameter>S2L2</Parameter>
                        <Parameter>S3L2</Parameter>
                        <Parameter>S4L2</Parameter>
                        <Parameter>B2RoomAverage</Parameter>
                        <Parameter>S1L1L2</Parameter>
                        <Parameter>S2L1L2</Parameter>
                        <Parameter>S3L1L2</Parameter>
                        <Parameter>S4L1L2</Parameter>
                    </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                        <Name>BACPBBothChNoOfSrc5</Name>
                        <Parameter>CPBLACZF(100ms)</Parameter>
                        <Parameter>Leq</Parameter>
                        <Parameter>CPBLACZF(100ms)-Ch2</Parameter>
                        <Parameter>Leq-Ch2</Parameter>
                        <Parameter>S1L1</Parameter>
                        <Parameter>S2L1</Parameter>
                        <Parameter>S3L1</Parameter>
                        <Parameter>S4L1</Parameter>
                        <Parameter>S5L1</Parameter>
                        <Parameter>S1L2</Parameter>
                        <Parameter>S2L2</Parameter>
                        <Parameter>S3L2</Parameter>
                        <Parameter>S4L2</Parameter>
                        <Parameter>S5L2</Parameter>
                        <Parameter>B2RoomAverage</Parameter>
                        <Parameter>S1L1L2</Parameter>
                        <Parameter>S2L1L2</Parameter>
                        <Parameter>S3L1L2</Parameter>
                        <Parameter>S4L1L2</Parameter>
                        <Parameter>S5L1L2</Parameter>
                    </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                        <Name>BACPBBothChNoOfSrc6</Name>
                        <Parameter>CPBLACZF(100ms)</Parameter>
                        <Parameter>Leq</Parameter>
                        <Parameter>CPBLACZF(100ms)-Ch2</Parameter>
                        <Parameter>Leq-Ch2</Parameter>
                        <Parameter>S1L1</Parameter>
                        <Parameter>S2L1</Parameter>
                        <Parameter>S3L1</Parameter>
                        <Parameter>S4L1</Parameter>
                        <Parameter>S5L1</Parameter>
                        <Parameter>S6L1</Parameter>
                        <Parameter>S1L2</Parameter>
                        <Parameter>S2L2</Parameter>
                        <Parameter>S3L2</Parameter>
                        <Parameter>S4L2</Parameter>
                        <Parameter>S5L2</Parameter>
                        <Parameter>S6L2</Parameter>
                        <Parameter>B2RoomAverage</Parameter>
                        <Parameter>S1L1L2</Parameter>
                        <Parameter>S2L1L2</Parameter>
                        <Parameter>S3L1L2</Parameter>
                        <Parameter>S4L1L2</Parameter>
                        <Parameter>S5L1L2</Parameter>
                        <Parameter>S6L1L2</Parameter>
                    </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                        <Name>BACPBBothChNoOfSrc7</Name>
                        <Parameter>CPBLACZF(100ms)</Parameter>
                        <Parameter>Leq</Parameter>
                        <Parameter>CPBLACZF(100ms)-Ch2</Parameter>
                        <Parameter>Leq-Ch2</Parameter>
                        <Parameter>S1L1</Parameter>
                        <Parameter>S2L1</Parameter>
                        <Parameter>S3L1</Parameter>
                        <Parameter>S4L1</Parameter>
                        <Parameter>S5L1</Parameter>
                        <Parameter>S6L1</Parameter>
                        <Parameter>S7L1</Parameter>
                        <Parameter>S1L2</Parameter>
                        <Parameter>S2L2</Parameter>
                        <Parameter>S3L2</Parameter>
                        <Parameter>S4L2</Parameter>
                        <Parameter>S5L2</Parameter>
                        <Parameter>S6L2</Parameter>
                        <Parameter>S7L2</Parameter>
                        <Parameter>B2RoomAverage</Parameter>
                        <Parameter>S1L1L2</Parameter>
                        <Parameter>S2L1L2</Parameter>
                        <Parameter>S3L1L2</Parameter>
                        <Parameter>S4L1L2</Parameter>
                        <Parameter>S5L1L2</Parameter>
                        <Parameter>S6L1L2</Parameter>
                        <Parameter>S7L1L2</Parameter>
                    </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                        <Name>BACPBBothChNoOfSrc8</Name>
                        <Parameter>CPBLACZF(100ms)</Parameter>
                        <Parameter>Leq</Parameter>
                        <Parameter>CPBLACZF(100ms)-Ch2</Parameter>
                        <Parameter>Leq-Ch2</Parameter>
                        <Parameter>S1L1</Parameter>
                        <Parameter>S2L1</Parameter>
                        <Parameter>S3L1</Parameter>
                        <Parameter>S4L1</Parameter>
                        <Parameter>S5L1</Parameter>
                        <Parameter>S6L1</Parameter>
                        <Parameter>S7L1</Parameter>
                        <Parameter>S8L1</Parameter>
                        <Parameter>S1L2</Parameter>
                        <Parameter>S2L2</Parameter>
                        <Parameter>S3L2</Parameter>
                        <Parameter>S4L2</Parameter>
                        <Parameter>S5L2</Parameter>
                        <Parameter>S6L2</Parameter>
                        <Parameter>S7L2</Parameter>
                        <Parameter>S8L2</Parameter>
                        <Parameter>B2RoomAverage</Parameter>
                        <Parameter>S1L1L2</Parameter>
                        <Parameter>S2L1L2</Parameter>
                        <Parameter>S3L1L2</Parameter>
                        <Parameter>S4L1L2</Parameter>
                        <Parameter>S5L1L2</Parameter>
                        <Parameter>S6L1L2</Parameter>
                        <Parameter>S7L1L2</Parameter>
                        <Parameter>S8L1L2</Parameter>
                    </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                        <Name>BACPBBothChNoOfSrc9</Name>
                        <Parameter>CPBLACZF(100ms)</Parameter>
                        <Parameter>Leq</Parameter>
                        <Parameter>CPBLACZF(100ms)-Ch2</Parameter>
                        <Parameter>Leq-Ch2</Parameter>
                        <Parameter>S1L1</Parameter>
                        <Parameter>S2L1</Parameter>
                        <Parameter>S3L1</Parameter>
                        <Parameter>S4L1</Parameter>
                        <Parameter>S5L1</Parameter>
                        <Parameter>S6L1</Parameter>
                        <Parameter>S7L1</Parameter>
                        <Parameter>S8L1</Parameter>
                        <Parameter>S9L1</Parameter>
                        <Parameter>S1L2</Parameter>
                        <Parameter>S2L2</Parameter>
                        <Parameter>S3L2</Parameter>
                        <Parameter>S4L2</Parameter>
                        <Parameter>S5L2</Parameter>
                        <Parameter>S6L2</Parameter>
                        <Parameter>S7L2</Parameter>
                        <Parameter>S8L2</Parameter>
                        <Parameter>S9L2</Parameter>
                        <Parameter>B2RoomAverage</Parameter>
                        <Parameter>S1L1L2</Parameter>
                        <Parameter>S2L1L2</Parameter>
                        <Parameter>S3L1L2</Parameter>
                        <Parameter>S4L1L2</Parameter>
                        <Parameter>S5L1L2</Parameter>
                        <Parameter>S6L1L2</Parameter>
                        <Parameter>S7L1L2</Parameter>
                        <Parameter>S8L1L2</Parameter>
                        <Parameter>S9L1L2</Parameter>
                    </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                        <Name>BACPBBothChNoOfSrc10</Name>
                        <Parameter>CPBLACZF(100ms)</Parameter>
                        <Parameter>Leq</Parameter>
                        <Parameter>CPBLACZF(100ms)-Ch2</Parameter>
                        <Parameter>Leq-Ch2</Parameter>
                        <Parameter>S1L1</Parameter>
                        <Parameter>S2L1</Parameter>
                        <Parameter>S3L1</Parameter>
                        <Parameter>S4L1</Parameter>
                        <Parameter>S5L1</Parameter>
                        <Parameter>S6L1</Parameter>
                        <Parameter>S7L1</Parameter>
                        <Parameter>S8L1</Parameter>
                        <Parameter>S9L1</Parameter>
                        <Parameter>S10L1</Parameter>
                        <Parameter>S1L2</Parameter>
                        <Parameter>S2L2</Parameter>
                        <Parameter>S3L2</Parameter>
                        <Parameter>S4L2</Parameter>
                        <Parameter>S5L2</Parameter>
                        <Parameter>S6L2</Parameter>
                        <Parameter>S7L2</Parameter>
                        <Parameter>S8L2</Parameter>
                        <Parameter>S9L2</Parameter>
                        <Parameter>S10L2</Parameter>
                        <Parameter>B2RoomAverage</Parameter>
                        <Parameter>S1L1L2</Parameter>
                        <Parameter>S2L1L2</Parameter>
                        <Parameter>S3L1L2</Parameter>
                        <Parameter>S4L1L2</Parameter>
                        <Parameter>S5L1L2</Parameter>
                        <Parameter>S6L1L2</Parameter>
                        <Parameter>S7L1L2</Parameter>
                        <Parameter>S8L1L2</Parameter>
                        <Parameter>S9L1L2</Parameter>
                        <Parameter>S10L1L2</Parameter>
                    </ParameterGroup>";
                    // The broadband two-channel group has the same text as the BABBBothCh
                    // selection's Selectable added at the top of this block.
                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                        <Name>BABBBothCh</Name>
                        <Parameter>LCZF</Parameter>
                        <Parameter>LCZF-Ch2</Parameter>
                        <Parameter>LACF</Parameter>
                        <Parameter>LACF-Ch2</Parameter>
                    </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                        <Name>BACPBImpactBothCh</Name>
                        <Parameter>CPBLACZF(100ms)</Parameter>
                        <Parameter>CPBLACZF(100ms)-Ch2</Parameter>
                        <Parameter>Leq</Parameter>
                        <Parameter>L2RoomAverage</Parameter>
                        <Parameter>B2RoomAverage</Parameter>
                        <Parameter>L2B2RoomAverage</Parameter>
                    </ParameterGroup>";
                    // With one source the impact group uses L2RoomAverage instead of a per-source
                    // row.
                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                        <Name>BACPBImpactBothChNoOfSrc1</Name>
                        <Parameter>CPBLACZF(100ms)</Parameter>
                        <Parameter>CPBLACZF(100ms)-Ch2</Parameter>
                        <Parameter>Leq</Parameter>
                        <Parameter>L2RoomAverage</Parameter>
                        <Parameter>B2RoomAverage</Parameter>
                    </ParameterGroup>";
                    // Impact groups carry only L2 rows: for N sources from two on, 3 + N + 1
                    // entries, so ImpactBothChNoOfSrc10 has 14.
                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                        <Name>BACPBImpactBothChNoOfSrc2</Name>
                        <Parameter>CPBLACZF(100ms)</Parameter>
                        <Parameter>CPBLACZF(100ms)-Ch2</Parameter>
                        <Parameter>Leq</Parameter>
                        <Parameter>S1L2</Parameter>
                        <Parameter>S2L2</Parameter>
                        <Parameter>B2RoomAverage</Parameter>
                    </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                        <Name>BACPBImpactBothChNoOfSrc3</Name>
                        <Parameter>CPBLACZF(100ms)</Parameter>
                        <Parameter>CPBLACZF(100ms)-Ch2</Parameter>
                        <Parameter>Leq</Parameter>
                        <Parameter>S1L2</Parameter>
                        <Parameter>S2L2</Parameter>
                        <Parameter>S3L2</Parameter>
                        <Parameter>B2RoomAverage</Parameter>
                    </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                        <Name>BACPBImpactBothChNoOfSrc4</Name>
                        <Parameter>CPBLACZF(100ms)</Parameter>
                        <Parameter>CPBLACZF(100ms)-Ch2</Parameter>
                        <Parameter>Leq</Parameter>
                        <Parameter>S1L2</Parameter>
                        <Parameter>S2L2</Parameter>
                        <Parameter>S3L2</Parameter>
                        <Parameter>S4L2</Parameter>
                        <Parameter>B2RoomAverage</Parameter>
                    </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                        <Name>BACPBImpactBothChNoOfSrc5</Name>
                        <Parameter>CPBLACZF(100ms)</Parameter>
                        <Parameter>CPBLACZF(100ms)-Ch2</Parameter>
                        <Parameter>Leq</Parameter>
                        <Parameter>S1L2</Parameter>
                        <Parameter>S2L2</Parameter>
                        <Parameter>S3L2</Parameter>
                        <Parameter>S4L2</Parameter>
                        <Parameter>S5L2</Parameter>                        
                        <Parameter>B2RoomAverage</Parameter>                        
                    </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                        <Name>BACPBImpactBothChNoOfSrc6</Name>
                        <Parameter>CPBLACZF(100ms)</Parameter>
                        <Parameter>CPBLACZF(100ms)-Ch2</Parameter>
                        <Parameter>Leq</Parameter>
                        <Parameter>S1L2</Parameter>
                        <Parameter>S2L2</Parameter>
                        <Parameter>S3L2</Parameter>
                        <Parameter>S4L2</Parameter>
                        <Parameter>S5L2</Parameter>
                        <Parameter>S6L2</Parameter>                        
                        <Parameter>B2RoomAverage</Parameter>                        
                    </ParameterGroup>";                  
                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                        <Name>BACPBImpactBothChNoOfSrc7</Name>
                        <Parameter>CPBLACZF(100ms)</Parameter>
                        <Parameter>CPBLACZF(100ms)-Ch2</Parameter>
                        <Parameter>Leq</Parameter>
                        <Parameter>S1L2</Parameter>
                        <Parameter>S2L2</Parameter>
                        <Parameter>S3L2</Parameter>
                        <Parameter>S4L2</Parameter>
                        <Parameter>S5L2</Parameter>
                        <Parameter>S6L2</Parameter>
                        <Parameter>S7L2</Parameter>
                        <Parameter>B2RoomAverage</Parameter>                        
                    </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                        <Name>BACPBImpactBothChNoOfSrc8</Name>
                        <Parameter>CPBLACZF(100ms)</Parameter>
                        <Parameter>CPBLACZF(100ms)-Ch2</Parameter>
                        <Parameter>Leq</Parameter>
                        <Parameter>S1L2</Parameter>
                        <Parameter>S2L2</Parameter>
                        <Parameter>S3L2</Parameter>
                        <Parameter>S4L2</Parameter>
                        <Parameter>S5L2</Parameter>
                        <Parameter>S6L2</Parameter>
                        <Parameter>S7L2</Parameter>
                        <Parameter>S8L2</Parameter>
                        <Parameter>B2RoomAverage</Parameter>                        
                    </ParameterGroup>";   
                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                        <Name>BACPBImpactBothChNoOfSrc9</Name>
                        <Parameter>CPBLACZF(100ms)</Parameter>
                        <Parameter>CPBLACZF(100ms)-Ch2</Parameter>
                        <Parameter>Leq</Parameter>
                        <Parameter>S1L2</Parameter>
                        <Parameter>S2L2</Parameter>
                        <Parameter>S3L2</Parameter>
                        <Parameter>S4L2</Parameter>
                        <Parameter>S5L2</Parameter>
                        <Parameter>S6L2</Parameter>
                        <Parameter>S7L2</Parameter>
                        <Parameter>S8L2</Parameter>
                        <Parameter>S9L2</Parameter>
                        <Parameter>B2RoomAverage</Parameter>                        
                    </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                        <Name>BACPBImpactBothChNoOfSrc10</Name>
                        <Parameter>CPBLACZF(100ms)</Parameter>
                        <Parameter>CPBLACZF(100ms)-Ch2</Parameter>
                        <Parameter>Leq</Parameter>
                        <Parameter>S1L2</Parameter>
                        <Parameter>S2L2</Parameter>
                        <Parameter>S3L2</Parameter>
                        <Parameter>S4L2</Parameter>
                        <Parameter>S5L2</Parameter>
                        <Parameter>S6L2</Parameter>
                        <Parameter>S7L2</Parameter>
                        <Parameter>S8L2</Parameter>
                        <Parameter>S9L2</Parameter>
                        <Parameter>S10L2</Parameter>
                        <Parameter>B2RoomAverage</Parameter>                        
                    </ParameterGroup>";
                }
                // BA reaches only this block and the reverberation block below, giving one
                // selection and 26 groups; DUALCHBA reaches them too, after its own block.
                if (TemplateType == "BA" || TemplateType == "DUALCHBA")
                {
                    parameterCollectionList[parameterCollectionCount++] =
                            @"<ParameterSelection>
                        <Selectable>BABB</Selectable>
                        <Selection>GUI.ParameterGroups.Lp</Selection>
                        <Selection>GUI.ParameterGroups.EnvInst</Selection>
                      </ParameterSelection>";
                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                        <Name>BABB</Name>
                        <Parameter>LCZF</Parameter>
                        <Parameter>LACF</Parameter>
                    </ParameterGroup>";
                    // The single-channel groups mirror the two-channel ones without the -Ch2
                    // entries.
                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                        <Name>BACPB</Name>
                        <Parameter>CPBLACZF(100ms)</Parameter>
                        <Parameter>Leq</Parameter>
                        <Parameter>L1RoomAverage</Parameter>
                        <Parameter>L2RoomAverage</Parameter>
                        <Parameter>B2RoomAverage</Parameter>
                        <Parameter>L1L2RoomAverage</Parameter>
                        <Parameter>L2B2RoomAverage</Parameter>
                    </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                        <Name>BACPBNoOfSrc1</Name>
                        <Parameter>CPBLACZF(100ms)</Parameter>
                        <Parameter>Leq</Parameter>
                        <Parameter>L1RoomAverage</Parameter>
                        <Parameter>L2RoomAverage</Parameter>
                        <Parameter>B2RoomAverage</Parameter>
                        <Parameter>L1L2RoomAverage</Parameter>                        
                    </ParameterGroup>";
                    // For N sources from two on, 2 + 3N + 1 entries, so NoOfSrc2 has 9 and
                    // NoOfSrc10 has 33.
                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                        <Name>BACPBNoOfSrc2</Name>
                        <Parameter>CPBLACZF(100ms)</Parameter>
                        <Parameter>Leq</Parameter>
                        <Parameter>S1L1</Parameter>
                        <Parameter>S2L1</Parameter>
                        <Parameter>S1L2</Parameter>
                        <Parameter>S2L2</Parameter>
                        <Parameter>B2RoomAverage</Parameter>
                        <Parameter>S1L1L2</Parameter>
                        <Parameter>S2L1L2</Parameter>
                    </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                        <Name>BACPBNoOfSrc3</Name>
                        <Parameter>CPBLACZF(100ms)</Parameter>
                        <Parameter>Leq</Parameter>
                        <Parameter>S1L1</Parameter>
                        <Parameter>S2L1</Parameter>
                        <Parameter>S3L1</Parameter>
                        <Parameter>S1L2</Parameter>
                        <Parameter>S2L2</Parameter>
                        <Parameter>S3L2</Parameter>
                        <Parameter>B2RoomAverage</Parameter>
                        <Parameter>S1L1L2</Parameter>
                        <Parameter>S2L1L2</Parameter>
                        <Parameter>S3L1L2</Parameter>
                    </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                        <Name>BACPBNoOfSrc4</Name>
                        <Parameter>CPBLACZF(100ms)</Parameter>
                        <Parameter>Leq</Parameter>
                        <Parameter>S1L1</Parameter>
                        <Parameter>S2L1</Parameter>
                        <Parameter>S3L1</Parameter>
                        <Parameter>S4L1</Parameter>
                        <Parameter>S1L2</Parameter>
                        <Parameter>S2L2</Parameter>
                        <Parameter>S3L2</Parameter>
                        <Parameter>S4L2</Parameter>
                        <Parameter>B2RoomAverage</Parameter>
                        <Parameter>S1L1L2</Parameter>
                        <Parameter>S2L1L2</Parameter>
                        <Parameter>S3L1L2</Parameter>
                        <Parameter>S4L1L2</Parameter>
                    </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                        <Name>BACPBNoOfSrc5</Name>
                        <Parameter>CPBLACZF(100ms)</Parameter>
                        <Parameter>Leq</Parameter>
                        <Parameter>S1L1</Parameter>
                        <Parameter>S2L1</Parameter>
                        <Parameter>S3L1</Parameter>
                        <Parameter>S4L1</Parameter>
                        <Parameter>S5L1</Parameter>
                        <Parameter>S1L2</Parameter>
                        <Parameter>S2L2</Parameter>
                        <Parameter>S3L2</Parameter>
                        <Parameter>S4L2</Parameter>
                        <Parameter>S5L2</Parameter>
                        <Parameter>B2RoomAverage</Parameter>
                        <Parameter>S1L1L2</Parameter>
                        <Parameter>S2L1L2</Parameter>
                        <Parameter>S3L1L2</Parameter>
                        <Parameter>S4L1L2</Parameter>
                        <Parameter>S5L1L2</Parameter>
                    </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                        <Name>BACPBNoOfSrc6</Name>
                        <Parameter>CPBLACZF(100ms)</Parameter>
                        <Parameter>Leq</Parameter>
                        <Parameter>S1L1</Parameter>
                        <Parameter>S2L1</Parameter>
                        <Parameter>S3L1</Parameter>
                        <Parameter>S4L1</Parameter>
                        <Parameter>S5L1</Parameter>
                        <Parameter>S6L1</Parameter>
                        <Parameter>S1L2</Parameter>
                        <Parameter>S2L2</Parameter>
                        <Parameter>S3L2</Parameter>
                        <Parameter>S4L2</Parameter>
                        <Parameter>S5L2</Parameter>
                        <Parameter>S6L2</Parameter>
                        <Parameter>B2RoomAverage</Parameter>
                        <Parameter>S1L1L2</Parameter>
                        <Parameter>S2L1L2</Parameter>
                        <Parameter>S3L1L2</Parameter>
                        <Parameter>S4L1L2</Parameter>
                        <Parameter>S5L1L2</Parameter>
                        <Parameter>S6L1L2</Parameter>
                    </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                        <Name>BACPBNoOfSrc7</Name>
                        <Parameter>CPBLACZF(100ms)</Parameter>
                        <Parameter>Leq</Parameter>
                        <Parameter>S1L1</Parameter>
                        <Parameter>S2L1</Parameter>
                        <Parameter>S3L1</Parameter>
                        <Parameter>S4L1</Parameter>
                        <Parameter>S5L1</Parameter>
                        <Parameter>S6L1</Parameter>
                        <Parameter>S7L1</Parameter>
                        <Parameter>S1L2</Parameter>
                        <Parameter>S2L2</Parameter>
                        <Parameter>S3L2</Parameter>
                        <Parameter>S4L2</Parameter>
                        <Parameter>S5L2</Parameter>
                        <Parameter>S6L2</Parameter>
                        <Parameter>S7L2</Parameter>
                        <Parameter>B2RoomAverage</Parameter>
                        <Parameter>S1L1L2</Parameter>
                        <Parameter>S2L1L2</Parameter>
                        <Parameter>S3L1L2</Parameter>
                        <Parameter>S4L1L2</Parameter>
                        <Parameter>S5L1L2</Parameter>
                        <Parameter>S6L1L2</Parameter>
                        <Parameter>S7L1L2</Parameter>
                    </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                        <Name>BACPBNoOfSrc8</Name>
                        <Parameter>CPBLACZF(100ms)</Parameter>
                        <Parameter>Leq</Parameter>
                        <Parameter>S1L1</Parameter>
                        <Parameter>S2L1</Parameter>
                        <Parameter>S3L1</Parameter>
                        <Parameter>S4L1</Parameter>
                        <Parameter>S5L1</Parameter>
                        <Parameter>S6L1</Parameter>
                        <Parameter>S7L1</Parameter>
                        <Parameter>S8L1</Parameter>
                        <Parameter>S1L2</Parameter>
                        <Parameter>S2L2</Parameter>
                        <Parameter>S3L2</Parameter>
                        <Parameter>S4L2</Parameter>
                        <Parameter>S5L2</Parameter>
                        <Parameter>S6L2</Parameter>
                        <Parameter>S7L2</Parameter>
                        <Parameter>S8L2</Parameter>
                        <Parameter>B2RoomAverage</Parameter>
                        <Parameter>S1L1L2</Parameter>
                        <Parameter>S2L1L2</Parameter>
                        <Parameter>S3L1L2</Parameter>
                        <Parameter>S4L1L2</Parameter>
                        <Parameter>S5L1L2</Parameter>
                        <Parameter>S6L1L2</Parameter>
                        <Parameter>S7L1L2</Parameter>
                        <Parameter>S8L1L2</Parameter>
                    </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                        <Name>BACPBNoOfSrc9</Name>
                        <Parameter>CPBLACZF(100ms)</Parameter>
                        <Parameter>Leq</Parameter>
                        <Parameter>S1L1</Parameter>
                        <Parameter>S2L1</Parameter>
                        <Parameter>S3L1</Parameter>
                        <Parameter>S4L1</Parameter>
                        <Parameter>S5L1</Parameter>
                        <Parameter>S6L1</Parameter>
                        <Parameter>S7L1</Parameter>
                        <Parameter>S8L1</Parameter>
                        <Parameter>S9L1</Parameter>
                        <Parameter>S1L2</Parameter>
                        <Parameter>S2L2</Parameter>
                        <Parameter>S3L2</Parameter>
                        <Parameter>S4L2</Parameter>
                        <Parameter>S5L2</Parameter>
                        <Parameter>S6L2</Parameter>
                        <Parameter>S7L2</Parameter>
                        <Parameter>S8L2</Parameter>
                        <Parameter>S9L2</Parameter>
                        <Parameter>B2RoomAverage</Parameter>
                        <Parameter>S1L1L2</Parameter>
                        <Parameter>S2L1L2</Parameter>
                        <Parameter>S3L1L2</Parameter>
                        <Parameter>S4L1L2</Parameter>
                        <Parameter>S5L1L2</Parameter>
                        <Parameter>S6L1L2</Parameter>
                        <Parameter>S7L1L2</Parameter>
                        <Parameter>S8L1L2</Parameter>
                        <Parameter>S9L1L2</Parameter>
                    </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                        <Name>BACPBNoOfSrc10</Name>
                        <Parameter>CPBLACZF(100ms)</Parameter>
                        <Parameter>Leq</Parameter>
                        <Parameter>S1L1</Parameter>
                        <Parameter>S2L1</Parameter>
                        <Parameter>S3L1</Parameter>
                        <Parameter>S4L1</Parameter>
                        <Parameter>S5L1</Parameter>
                        <Parameter>S6L1</Parameter>
                        <Parameter>S7L1</Parameter>
                        <Parameter>S8L1</Parameter>
                        <Parameter>S9L1</Parameter>
                        <Parameter>S10L1</Parameter>
                        <Parameter>S1L2</Parameter>
                        <Parameter>S2L2</Parameter>
                        <Parameter>S3L2</Parameter>
                        <Parameter>S4L2</Parameter>
                        <Parameter>S5L2</Parameter>
                        <Parameter>S6L2</Parameter>
                        <Parameter>S7L2</Parameter>
                        <Parameter>S8L2</Parameter>
                        <Parameter>S9L2</Parameter>
                        <Parameter>S10L2</Parameter>
                        <Parameter>B2RoomAverage</Parameter>
                        <Parameter>S1L1L2</Parameter>
                        <Parameter>S2L1L2</Parameter>
                        <Parameter>S3L1L2</Parameter>
                        <Parameter>S4L1L2</Parameter>
                        <Parameter>S5L1L2</Parameter>
                        <Parameter>S6L1L2</Parameter>
                        <Parameter>S7L1L2</Parameter>
                        <Parameter>S8L1L2</Parameter>
                        <Parameter>S9L1L2</Parameter>
                        <Parameter>S10L1L2</Parameter>
                    </ParameterGroup>";
                    // Single-channel impact groups have 2 + N + 1 entries from two sources on, so
                    // BACPBImpactNoOfSrc10 has 13.
                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                        <Name>BACPBImpact</Name>
                        <Parameter>CPBLACZF(100ms)</Parameter>
                        <Parameter>Leq</Parameter>
                        <Parameter>L2RoomAverage</Parameter>
                        <Parameter>B2RoomAverage</Parameter>
                        <Parameter>L2B2RoomAverage</Parameter>
                    </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                        <Name>BACPBImpactNoOfSrc1</Name>
                        <Parameter>CPBLACZF(100ms)</Parameter>
                        <Parameter>Leq</Parameter>
                        <Parameter>L2RoomAverage</Parameter>
                        <Parameter>B2RoomAverage</Parameter>
                    </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                        <Name>BACPBImpactNoOfSrc2</Name>
                        <Parameter>CPBLACZF(100ms)</Parameter>
                        <Parameter>Leq</Parameter>
                        <Parameter>S1L2</Parameter>
                        <Parameter>S2L2</Parameter>
                        <Parameter>B2RoomAverage</Parameter>
                    </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                        <Name>BACPBImpactNoOfSrc3</Name>
                        <Parameter>CPBLACZF(100ms)</Parameter>
                        <Parameter>Leq</Parameter>
                        <Parameter>S1L2</Parameter>
                        <Parameter>S2L2</Parameter>
                        <Parameter>S3L2</Parameter>
                        <Parameter>B2RoomAverage</Parameter>
                    </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                        <Name>BACPBImpactNoOfSrc4</Name>
                        <Parameter>CPBLACZF(100ms)</Parameter>
                        <Parameter>Leq</Parameter>
                        <Parameter>S1L2</Parameter>
                        <Parameter>S2L2</Parameter>
                        <Parameter>S3L2</Parameter>
                        <Parameter>S4L2</Parameter>
                        <Parameter>B2RoomAverage</Parameter>
                    </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                        <Name>BACPBImpactNoOfSrc5</Name>
                        <Parameter>CPBLACZF(100ms)</Parameter>
                        <Parameter>Leq</Parameter>
                        <Parameter>S1L2</Parameter>
                        <Parameter>S2L2</Parameter>
                        <Parameter>S3L2</Parameter>
                        <Parameter>S4L2</Parameter>
                        <Parameter>S5L2</Parameter>                        
                        <Parameter>B2RoomAverage</Parameter>                        
                    </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                        <Name>BACPBImpactNoOfSrc6</Name>
                        <Parameter>CPBLACZF(100ms)</Parameter>
                        <Parameter>Leq</Parameter>
                        <Parameter>S1L2</Parameter>
                        <Parameter>S2L2</Parameter>
                        <Parameter>S3L2</Parameter>
                        <Parameter>S4L2</Parameter>
                        <Parameter>S5L2</Parameter>
                        <Parameter>S6L2</Parameter>                        
                        <Parameter>B2RoomAverage</Parameter>                        
                    </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                        <Name>BACPBImpactNoOfSrc7</Name>
                        <Parameter>CPBLACZF(100ms)</Parameter>
                        <Parameter>Leq</Parameter>
                        <Parameter>S1L2</Parameter>
                        <Parameter>S2L2</Parameter>
                        <Parameter>S3L2</Parameter>
                        <Parameter>S4L2</Parameter>
                        <Parameter>S5L2</Parameter>
                        <Parameter>S6L2</Parameter>
                        <Parameter>S7L2</Parameter>
                        <Parameter>B2RoomAverage</Parameter>                        
                    </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                        <Name>BACPBImpactNoOfSrc8</Name>
                        <Parameter>CPBLACZF(100ms)</Parameter>
                        <Parameter>Leq</Parameter>
                        <Parameter>S1L2</Parameter>
                        <Parameter>S2L2</Parameter>
                        <Parameter>S3L2</Parameter>
                        <Parameter>S4L2</Parameter>
                        <Parameter>S5L2</Parameter>
                        <Parameter>S6L2</Parameter>
                        <Parameter>S7L2</Parameter>
                        <Parameter>S8L2</Parameter>
                        <Parameter>B2RoomAverage</Parameter>                        
                    </ParameterGroup>";                    
                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                        <Name>BACPBImpactNoOfSrc9</Name>
                        <Parameter>CPBLACZF(100ms)</Parameter>
                        <Parameter>Leq</Parameter>
                        <Parameter>S1L2</Parameter>
                        <Parameter>S2L2</Parameter>
                        <Parameter>S3L2</Parameter>
                        <Parameter>S4L2</Parameter>
                        <Parameter>S5L2</Parameter>
                        <Parameter>S6L2</Parameter>
                        <Parameter>S7L2</Parameter>
                        <Parameter>S8L2</Parameter>
                        <Parameter>S9L2</Parameter>
                        <Parameter>B2RoomAverage</Parameter>                        
                    </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] =
                    @"<ParameterGroup>
                        <Name>BACPBImpactNoOfSrc10</Name>
                        <Parameter>CPBLACZF(100ms)</Parameter>
                        <Parameter>Leq</Parameter>
                        <Parameter>S1L2</Parameter>
                        <Parameter>S2L2</Parameter>
                        <Parameter>S3L2</Parameter>
                        <Parameter>S4L2</Parameter>
                        <Parameter>S5L2</Parameter>
                        <Parameter>S6L2</Parameter>
                        <Parameter>S7L2</Parameter>
                        <Parameter>S8L2</Parameter>
                        <Parameter>S9L2</Parameter>
                        <Parameter>S10L2</Parameter>
                        <Parameter>B2RoomAverage</Parameter>                        
                    </ParameterGroup>";
                }
                // BA reverberation groups reuse the RT group names but leave out EDT. When a task
                // uses both, the group added last replaces the earlier one.
                if (TemplateType == "BA" || TemplateType == "DUALCHBA")
                {
                    // RT and the BA types are separate template types, so a given task gets either
                    // the RT set of these names or this set, not both.
                    parameterGroupList[parameterGroupCount++] =
                      @"<ParameterGroup>  
                            <Name>_INTERNAL_ Overview RTDisplay Parameters</Name>
                            <Parameter>T20RelationSpectrum</Parameter>
                            <Parameter>T30RelationSpectrum</Parameter>                            
                          </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] =
                      @"<ParameterGroup>  
                            <Name>_INTERNAL_ Spectrum RTDisplay Parameters</Name>
                            <Parameter>T20</Parameter>
                            <Parameter>T30</Parameter>
                            <Parameter>T20RoomAverage</Parameter>
                	        <Parameter>T30RoomAverage</Parameter>                	        
                          </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] =
                      @"<ParameterGroup>  
                            <Name>_INTERNAL_ Decay RTDisplay Parameters</Name>
                            <Parameter>T20</Parameter>
                            <Parameter>T30</Parameter>
                            <Parameter>T20RoomAverage</Parameter>
                	        <Parameter>T30RoomAverage</Parameter>                	        
                          </ParameterGroup>";
                }
                // The sound intensity groups use a short Name and keep the localized key in
                // LocalName. Because LocalName is parsed after Name, the localized text ends up as
                // the final name.
                if (TemplateType == "SI")
                {
                    // SI adds four selections and ten groups. The two CPB selections refer only to
                    // SI CPB groups added below.
                    parameterCollectionList[parameterCollectionCount++] =
                            @"<ParameterSelection>
                                  <Selectable>Normal Display Parameters</Selectable>
                                  <Selection>GUI.ParameterGroups.SIAvg</Selection>
                                  <Selection>GUI.ParameterGroups.SIInstantaneous</Selection>
                                  <Selection>GUI.ParameterGroups.HouseKeeping</Selection>
                                  <Selection>GUI.ParameterGroups.EnvInst</Selection>
                                </ParameterSelection>";
                    parameterCollectionList[parameterCollectionCount++] =
                            @"<ParameterSelection>
                                  <Selectable>Result Display Parameters</Selectable>
                                  <Selection>GUI.ParameterGroups.SISegment</Selection>
                                  <Selection>GUI.ParameterGroups.SISurface</Selection>
                                  <Selection>GUI.ParameterGroups.SITotal</Selection>
                                  <Selection>GUI.ParameterGroups.HouseKeeping</Selection>
                                </ParameterSelection>";
                    parameterCollectionList[parameterCollectionCount++] =
                            @"<ParameterSelection>
                                  <Selectable>CPB</Selectable>
                                  <Selection>GUI.ParameterGroups.SICpbAvg</Selection>
                                  <Selection>GUI.ParameterGroups.SICpbInstantaneous</Selection>
                                </ParameterSelection>";
                    // The CPBPower selection mirrors the Result selection for the CPB groups:
                    // segment, surface and total.
                    parameterCollectionList[parameterCollectionCount++] =
                            @"<ParameterSelection>
                                  <Selectable>CPBPower</Selectable>
                                  <Selection>GUI.ParameterGroups.SICpbSegment</Selection>
                                  <Selection>GUI.ParameterGroups.SICpbSurface</Selection>
                                  <Selection>GUI.ParameterGroups.SICpbTotal</Selection>
                                </ParameterSelection>";
                    parameterGroupList[parameterGroupCount++] = @"<ParameterGroup>
                              <Name>SIAvg</Name>
                              <LocalName>GUI.ParameterGroups.SIAvg</LocalName>
                              <Parameter>IntensityLAeq</Parameter>
                              <Parameter>PressureLAeq</Parameter>
                              <Parameter>PIIndexLAeq</Parameter>
                              <Parameter>IntensityLZeq</Parameter>
                              <Parameter>PressureLZeq</Parameter>
                              <Parameter>PIIndexLZeq</Parameter>
                             </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] = @"<ParameterGroup>
                              <Name>SIInstantaneous</Name>
                              <LocalName>GUI.ParameterGroups.SIInstantaneous</LocalName>
                              <Parameter>IntensityAInst</Parameter>
                              <Parameter>PressureAInst</Parameter>
                              <Parameter>PIIndexAInst</Parameter>
                              <Parameter>IntensityZInst</Parameter>
                              <Parameter>PressureZInst</Parameter>
                              <Parameter>PIIndexZInst</Parameter>
                             </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] = @"<ParameterGroup>
                              <Name>SISegment</Name>
                              <LocalName>GUI.ParameterGroups.SISegment</LocalName>
                              <Parameter>SoundPowerLAeq</Parameter>
                              <Parameter>IntensityLAeq</Parameter>
                              <Parameter>PressureLAeq</Parameter>
                              <Parameter>PIIndexLAeq</Parameter>
                              <Parameter>SoundPowerLZeq</Parameter>
                              <Parameter>IntensityLZeq</Parameter>
                              <Parameter>PressureLZeq</Parameter>
                              <Parameter>PIIndexLZeq</Parameter>
                             </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] = @"<ParameterGroup>
                              <Name>SISurface</Name>
                              <LocalName>GUI.ParameterGroups.SISurface</LocalName>
                              <Parameter>SoundPowerSurfaceLAeq</Parameter>
                              <Parameter>IntensitySurfaceLAeq</Parameter>
                              <Parameter>PressureSurfaceLAeq</Parameter>
                              <Parameter>PIIndexSurfaceLAeq</Parameter>
                              <Parameter>SoundPowerSurfaceLZeq</Parameter>
                              <Parameter>IntensitySurfaceLZeq</Parameter>
                              <Parameter>PressureSurfaceLZeq</Parameter>
                              <Parameter>PIIndexSurfaceLZeq</Parameter>
                             </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] = @"<ParameterGroup>
                              <Name>SITotal</Name>
                              <LocalName>GUI.ParameterGroups.SITotal</LocalName>
                              <Parameter>SoundPowerAllLAeq</Parameter>
                              <Parameter>IntensityAllLAeq</Parameter>
                              <Parameter>PressureAllLAeq</Parameter>
                              <Parameter>PIIndexAllLAeq</Parameter>
                              <Parameter>SoundPowerAllLZeq</Parameter>
                              <Parameter>IntensityAllLZeq</Parameter>
                              <Parameter>PressureAllLZeq</Parameter>
                              <Parameter>PIIndexAllLZeq</Parameter>
                              <Parameter>FieldNonUniformityA</Parameter>
                             </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] = @"<ParameterGroup>
                              <Name>SICpbAvg</Name>
                              <LocalName>GUI.ParameterGroups.SICpbAvg</LocalName>
                              <Parameter>IntensityCPBLAeq</Parameter>
                              <Parameter>PressureCPBLAeq</Parameter>
                              <Parameter>IntensityCPBLZeq</Parameter>
                              <Parameter>PressureCPBLZeq</Parameter>
                              <Parameter>PIIndexCPBLeq</Parameter>
                              <Parameter>DynamicCapabilityCPB</Parameter>
                              <Parameter>ScanDifferenceCPB</Parameter>
                              <Parameter>RepeatabilityLimitCPB</Parameter>
                             </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] = @"<ParameterGroup>
                              <Name>SICpbInstantaneous</Name>
                              <LocalName>GUI.ParameterGroups.SICpbInstantaneous</LocalName>
                              <Parameter>IntensityCPBAInst100ms</Parameter>
                              <Parameter>PressureCPBAInst100ms</Parameter>
                              <Parameter>IntensityCPBZInst100ms</Parameter>
                              <Parameter>PressureCPBZInst100ms</Parameter>
                              <Parameter>PIIndexCPBInst100ms</Parameter>
                             </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] = @"<ParameterGroup>
                              <Name>SICpbSegment</Name>
                              <LocalName>GUI.ParameterGroups.SICpbSegment</LocalName>
                              <Parameter>SoundPowerCPBLAeq</Parameter>
                              <Parameter>IntensityCPBLAeq</Parameter>
                              <Parameter>PressureCPBLAeq</Parameter>
                              <Parameter>SoundPowerCPBLZeq</Parameter>
                              <Parameter>IntensityCPBLZeq</Parameter>
                              <Parameter>PressureCPBLZeq</Parameter>
                              <Parameter>PIIndexCPBLeq</Parameter>
                              <Parameter>DynamicCapabilityCPB</Parameter>
                              <Parameter>ScanDifferenceCPB</Parameter>
                              <Parameter>RepeatabilityLimitCPB</Parameter>
                             </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] = @"<ParameterGroup>
                              <Name>SICpbSurface</Name>
                              <LocalName>GUI.ParameterGroups.SICpbSurface</LocalName>
                              <Parameter>SoundPowerSurfaceCPBLAeq</Parameter>
                              <Parameter>IntensitySurfaceCPBLAeq</Parameter>
                              <Parameter>PressureSurfaceCPBLAeq</Parameter>
                              <Parameter>SoundPowerSurfaceCPBLZeq</Parameter>
                              <Parameter>IntensitySurfaceCPBLZeq</Parameter>
                              <Parameter>PressureSurfaceCPBLZeq</Parameter>
                              <Parameter>PIIndexSurfaceCPBLeq</Parameter>
                              <Parameter>DynamicCapabilitySurfaceCPB</Parameter>
                             </ParameterGroup>";
                    parameterGroupList[parameterGroupCount++] = @"<ParameterGroup>
                              <Name>SICpbTotal</Name>
                              <LocalName>GUI.ParameterGroups.SICpbTotal</LocalName>
                              <Parameter>SoundPowerAllCPBLAeq</Parameter>
                              <Parameter>IntensityAllCPBLAeq</Parameter>
                              <Parameter>PressureAllCPBLAeq</Parameter>
                              <Parameter>SoundPowerAllCPBLZeq</Parameter>
                              <Parameter>IntensityAllCPBLZeq</Parameter>
                              <Parameter>PressureAllCPBLZeq</Parameter>
                              <Parameter>PIIndexAllCPBLeq</Parameter>
                              <Parameter>DynamicCapabilityAllCPB</Parameter>
                              <Parameter>FieldNonUniformityCPB</Parameter>
                              <Parameter>FieldNonUniformityLimitCPB</Parameter>
                              <Parameter>ExtNoiseCPB</Parameter>
                              <Parameter>ConvergenceIndexCPB</Parameter>
                              <Parameter>ConvergenceIndexLimitCPB</Parameter>
                             </ParameterGroup>";
                }
            }
            for (int i = 0; i < parameterGroupCount; i++)
            {
                // Each template group is parsed through the same XML path as a group read from the
                // task file. Because of this, names in the "Name[3]" form and unknown parameters
                // are handled the same way in both cases.
                SerializableParameterCollection spc = new SerializableParameterCollection(model,  GetXmlReader(parameterGroupList[i]), form);
                // Linking serializor makes template groups savable: BKXmlSerialize writes them
                // back unless their name holds "_INTERNAL_ " or they are not InUse. On the next
                // load they arrive as ParameterGroup elements and are replaced here again by name.
                spc.Collection.serializor = spc;
                // A template group replaces any earlier group with the same localized name, and
                // the earlier group is disposed. Only the first match is removed, so a template
                // group never creates a duplicate.
                for (int j = 0; j < parameterGroups.Count; j++)
                {
                    UserInterfaceParameterCollection ui = (UserInterfaceParameterCollection)parameterGroups[j];
                    // Duplicates within the template list also replace each other, because each
                    // group is appended before the next one is checked. EnhancedLoggingCPB's
                    // second Noise and Overlays groups replace its first ones this way.
                    if (spc.Collection.Name == ui.Name)
                    {
                        parameterGroups.Remove(ui);
                        // The replaced collection is disposed here; the selections built below see
                        // only the list after all group replacements.
                        ui.Dispose();
                        ui = null;
                        break;
                    }
                }
                // The replacement is added at the end of the list, not at the position of the
                // group it replaced.
                parameterGroups.Add(spc.Collection);
            }
            for (int i = 0; i < parameterCollectionCount; i++)
            {
                ParameterSelection ps = null;
                try
                {
                    // A selection refers to groups by name, so all groups have to be added before
                    // the first selection is built.
                    ps = new ParameterSelection(GetXmlReader(parameterCollectionList[i]), parameterGroups,model);
                }
                catch (System.InvalidOperationException)
                {
                    // A selection that cannot be built is skipped and the rest are still added.
                    continue;
                }
                // A template selection replaces an earlier selection whose collection has the same
                // name. Only the first match is removed.
                for (int j = 0; j < selectionCollections.Count; j++)
                {
                    ParameterSelection sp = (ParameterSelection)selectionCollections[j];
                    // Selections are matched on their collection name. Unlike groups, a replaced
                    // selection is removed without any dispose call.
                    if (sp.collection.Name == ps.collection.Name)
                    {
                        selectionCollections.Remove(sp);
                        break;
                    }
                }
                // The new selection is appended at the end, after the selections read from the
                // task file.
                selectionCollections.Add(ps);
            }
        }
        #endregion
        #region Controller
        /// <summary>
        /// Connects the base first, then each page that the layout created. The null checks are
        /// needed because each page exists only if its element appeared in the task.
        /// </summary>
        public override void Connect()
        {
            base.Connect();
            if (setupPageController != null)
                setupPageController.Connect();
            if (measurementPageController != null)
                measurementPageController.Connect();
            if (calibrationPageController != null)
                calibrationPageController.Connect();
            if (dataStatusPageController != null)
                dataStatusPageController.Connect();
        }


        /// <summary>
        /// Child pages are disconnected before the base class, which is the reverse of Connect. The
        /// result page is disconnected here, but it is never connected in Connect.
        /// </summary>
        public override void Disconnect()
        {
            // Setup, measurement, calibration, result and data status pages are disconnected in
            // that order, each only if it exists.
            if (setupPageController != null)
                setupPageController.Disconnect();
            if (measurementPageController != null)
                measurementPageController.Disconnect();
            if (calibrationPageController != null)
                calibrationPageController.Disconnect();
            if (resultPageController != null)
                resultPageController.Disconnect();

            if (dataStatusPageController != null)
                dataStatusPageController.Disconnect();
            base.Disconnect();
        }

        #endregion
        #region Internal pages
        /// <summary>
        /// Opens the setup page with the caller's args; without a Setup element it does nothing.
        /// </summary>
        public void EnterSetupPage(PageEnterArgs e)
        {
            if (setupPageController != null)
                setupPageController.OnEnter(e);
        }

        /// <summary>
        /// Opens the measurement page with PageEnterArgs.Empty; the overload below takes the
        /// caller's args instead.
        /// </summary>
        public void EnterMeasurementPage()
        {
            if (measurementPageController != null)
                measurementPageController.OnEnter(PageEnterArgs.Empty);
        }

        public void EnterMeasurementPage(PageEnterArgs args)
        {
            if (measurementPageController != null)
                measurementPageController.OnEnter(args);
        }

        /// <summary>
        /// Calls OnExit on the measurement page; nothing happens when there is none.
        /// </summary>
        public void ExitMeasurementPage()
        {
            if (measurementPageController != null)
                measurementPageController.OnExit();
        }

        /// <summary>
        /// Opens the calibration page only after a chain of checks. Each refusal except the missing
        /// transducer database shows a warning, and every refusal returns without entering. When
        /// model is null, nothing happens at all.
        /// </summary>
        public void EnterCalibrationPage(PageEnterArgs e)
        {
            // Entering calibration a second time while it is already the current page does
            // nothing.
            if (PageController.CurrentPageController == calibrationPageController)
                return;

            if (model != null)
            {
                // This assumes the model always has a "MeasState" output whose value casts to
                // States.
                States measState = (States)model.OutputParameters["MeasState"].Value;
                // measState is reused below for the unsaved-measurement test, so it is read once
                // for both checks.
                switch (measState)
                {
                    // Every running, paused or transitional state blocks calibration. The user has
                    // to stop the measurement first.
                    case States.Running://If measurement is running or paused
                    case States.Paused:
                    case States.wfpause:
                    case States.WaitForTrigger:
                    case States.wfstore:
                    case States.BuildUp:
                    case States.wfpauseStore:
                        // The warning text comes from a localization key; returning here means the
                        // probe and unsaved checks do not run.
                        ShowMessageBox(model.Localization.GetString("GUI.StopMeasBeforeCalibration"),
                            PopUpButtons.Ok, PopUpSeverity.Warning, null);
                        return;
                    default:
                        break;
                }
                // Sound intensity calibration also needs a database of transducers, and the
                // transducers on the two channels must form a probe pair. If there is no database,
                // the call returns without any message.
                if (calibrationPageController is SICalibrationPageController)
                {
                    IPersistentDataTransducerDatabase db = model.PersistentData.TransducerDatabase;
                    if (db == null) return;
                    // The Ch1 and Ch2 transducers are read as a pair, and Model.IsProbe decides
                    // whether they belong together.
                    IPersistentDataTransducer ch0Transducer = model.GetCurrentTransducer(TChannels.Ch1);
                    IPersistentDataTransducer ch1Transducer = model.GetCurrentTransducer(TChannels.Ch2);
                    if (!Model.IsProbe(ch0Transducer, ch1Transducer))
                    {
                        ShowMessageBox(model.Localization.GetString("GUI.SelectMicrophonePairBeforeCalibration"),
                            PopUpButtons.Ok, PopUpSeverity.Warning, null);
                        return;
                    }
                }

                // A measurement in any state other than closed, preview or stopped that has
                // recorded time is treated as unsaved, and calibration is refused. A measurement
                // with zero elapsed time is not treated this way.
                TimeSpan zeroTime = new TimeSpan(0);
                // The running and paused states have already returned above, so this test only
                // acts on the remaining states. For example, a Stopped measurement with five
                // minutes of elapsed time passes, and so does any state with zero elapsed time.
                if ((measState != States.Stored) && (measState != States.Halted) && (measState != States.Stopped) && (model.OutputParameters["ElapsedTime"].ValueTimeSpan > zeroTime))
                {
                    ShowMessageBox(model.Localization.GetString("GUI.SaveMeasBeforeCalibration"),
                            PopUpButtons.Ok, PopUpSeverity.Warning, null);
                    return;
                }

                // If the layout has neither a "Calibration" nor an "SICalibration" element, the
                // checks above still run, but no page opens.
                if (calibrationPageController != null)
                    calibrationPageController.OnEnter(e);
            }
        }

        #endregion

        #region External pages
        #endregion
        #region Dispose
        /// <summary>
        /// Disposal runs only once. The base class is always disposed, even if releasing a child
        /// throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // disposed is tested, not set, in this method; the release work runs only while it is
            // false.
            if (!disposed)
            {
                try
                {
                    lock (this)
                    {
                        // With disposing false, only the base Dispose in the finally block runs.
                        if (disposing)
                        {
                            // Every page this task owns is disposed and set to null. Later calls
                            // that check for null then do nothing.
                            if (measurementPageController != null)
                            {
                                measurementPageController.Dispose();
                                measurementPageController = null;
                            }
                            if (setupPageController != null)
                            {
                                setupPageController.Dispose();
                                setupPageController = null;
                            }

                            if (calibrationPageController != null)
                            {
                                calibrationPageController.Dispose();
                                calibrationPageController = null;
                            }

                            if (resultPageController != null)
                            {
                                resultPageController.Dispose();
                                resultPageController = null;
                            }
                            if (dataStatusPageController != null)
                            {
                                dataStatusPageController.Dispose();
                                dataStatusPageController = null;
                            }
                            // Explicitly release the controller references.                        
                            if (parameterGroups != null)
                            {
                                // Each group in the list is disposed, including the
                                // EParameterGroup set and the template groups, and each slot is
                                // cleared before the list itself is dropped.
                                for (int i = 0; i < parameterGroups.Count; i++)
                                {
                                    ((UserInterfaceParameterCollection)parameterGroups[i]).Dispose();
                                    parameterGroups[i] = null;
                                }
                                parameterGroups = null;
                            }
                            // The application-wide references to this task's result page and data
                            // status page are cleared, so they do not outlive the task.
                            applicationController.ResultPageController = null;
                            applicationController.NMTDataStatusPageController = null;
                            // Selections are dropped without a Dispose call; only the group
                            // collections above are disposed.
                            selectionCollections = null;
                        }
                    }
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
        }
        #endregion
        #region Serialization
        /// <summary>
        /// Creates one group per EParameterGroup value that passes the mask test, in the order
        /// BKEnum.GetValues returns them. It runs from the LocalName case, so a second LocalName
        /// element would append the whole set again.
        /// </summary>
        private void CreateParameterGroups()
        {
            Array values = BKEnum.GetValues(typeof(EParameterGroup));
            for (int i = 0, count = values.Length; i < count; i++)
            {
                EParameterGroup group = (EParameterGroup)values.GetValue(i);
                switch (group)
                {
                    // None and Result never get a collection of their own.
                    case EParameterGroup.None:
                        continue;
                    case EParameterGroup.ResultMask:
                        continue;
                    default:
                        // Only values whose low 24 bits are non-zero get a collection. Values that
                        // use only the upper bits are skipped. For example, 0x01000000 produces no
                        // group, while 0x01000002 does.
                        if (((int)group & 0xFFFFFF) != 0)
                            CreateParameterGroup(group);
                        break;
                }
            }
        }

        /// <summary>
        /// Builds a group for one EParameterGroup value from the model's output parameters and
        /// appends it to parameterGroups. A value with no tagged parameters still produces an empty
        /// group.
        /// </summary>
        private void CreateParameterGroup(EParameterGroup group)
        {
            UserInterfaceParameterCollection col = new UserInterfaceParameterCollection(model);
            // The untranslated key is kept in LocalName, and the translated text goes into Name.
            // Group lookups and the duplicate check in AddSelectionGroups compare on Name.
            col.LocalName = "GUI.ParameterGroups." + group.ToString();
            // For the value Special the key is "GUI.ParameterGroups.Special", and Name gets that
            // key's translated text.
            col.Name = model.Localization.GetString(col.LocalName);

            // The group is filled from output parameters whose UserObject names this group. The
            // parameters keep the order of model.OutputParameters.
            for (int i = 0, count = model.OutputParameters.Count; i < count; i++)
            {
                IParameter p = model.OutputParameters[i];
                // Only parameters whose UserObject is a UserObject can join a group; the others
                // are skipped.
                if (p.UserObject != null && (p.UserObject is UserObject))
                {
                    if (((UserObject)p.UserObject).ParameterGroup == group)
                    {
                        // Report variants of the dose and TWA parameters are excluded from the
                        // general group, so only the other parameters tagged as GeneralGroup are
                        // shown there.
                        if (group == EParameterGroup.Special)
                        {
                            if (p.Name != "TWA-Report" &&
                                p.Name != "TWAv-Report" &&
                                p.Name != "DoseAFSQ-Report" &&
                                p.Name != "PROJDoseAFSQ-Report")                                                        
                                col.Add(p);                                                        
                        }
                        else
                            col.Add(p);
                    }
                    
                }
            }

            // Collections created here have no serializor, so BKXmlSerialize skips them.
            parameterGroups.Add(col);
        }

        /// <summary>
        /// Handles one child of the Task element at a time. The order of elements matters:
        /// ParameterGroups before LocalName, LocalName before the pages, and explicit groups before
        /// any page element.
        /// </summary>
        protected override void ParseElement(BKXmlTextReader xmlReader)
        {
            string name = xmlReader.Name;
            switch (name)
            {
                case "ParameterGroups":
                    string lst = ParseNode(xmlReader);

                    // Any value other than "no", in any letter case, turns parameter groups on, so
                    // "No" and "NO" disable them while "false" or an empty value leaves them
                    // enabled. The flag must be read before "LocalName" and "Measurement", because
                    // both of those cases check it to decide whether to build groups.
                    paramGroups = lst.ToLower() == "no" ? false : true;
                    break;
                case "Name":
                    // A task with Name but no LocalName never calls CreateParameterGroups, so it
                    // has only explicit and template groups, and xmlTag stays null so it is saved
                    // with Name.
                    Name = ParseNode(xmlReader);
                    break;
                case "LocalName":
                    // This case does more than set the name. When groups are enabled, it builds
                    // one group for each EParameterGroup value, and that set must exist before the
                    // page elements later in the task are parsed. The local tag is also published
                    // through CreatingTask so other code can see which task is being built.
                    xmlTag = ParseNode(xmlReader);
                    // The name shown is the translated text of the key; BKXmlSerialize saves the
                    // key, not this text.
                    Name = model.Localization.GetString(xmlTag);
                    if (paramGroups)
                        CreateParameterGroups();

                    TaskController.CreatingTask = xmlTag;
                    break;
                case "Measurement":
                    // The template-specific groups and selections are appended only now, when the
                    // measurement page is reached. They then replace any groups of the same name
                    // that were read earlier in the task. The collections are complete at this
                    // point, just before they are passed to the measurement page controller.
                    if (paramGroups)
                        AddSelectionGroups();
                    // A second Measurement element runs AddSelectionGroups again; the replacement
                    // by name keeps the groups unique, and a new controller takes the field.
                    pageLoaded = true;
                    // The measurement page receives the group and selection lists after the
                    // template groups and selections have been added to them.
                    measurementPageController = new MeasurementPageController(
                        model, (DynamicForm)parent, title, localTitle, parameterGroups
                        , selectionCollections, xmlReader);
                    break;
                case "Setup":
                    pageLoaded = true;
                    // A Setup element parsed before Measurement gets the list objects while they
                    // do not yet contain template groups or template selections.
                    setupPageController = new SetupPageController(model, (DynamicForm)parent, parameterGroups, selectionCollections,
                        xmlReader);
                    break;
                case "Calibration":
                    pageLoaded = true;
                    // Calibration and SICalibration share one field; the element parsed last
                    // decides which controller EnterCalibrationPage uses.
                    calibrationPageController = new CalibrationPageController(model, (DynamicForm)parent, parameterGroups, xmlReader);
                    break;
                case "SICalibration":
                    pageLoaded = true;
                    calibrationPageController = new SICalibrationPageController(model, (DynamicForm)parent, parameterGroups, xmlReader);
                    break;
                case "SIResult":
                    pageLoaded = true;
                    // The SI result page gets both lists; the BA result page below gets neither.
                    resultPageController = new SIResultPageController(model, (DynamicForm)parent, xmlReader, parameterGroups, 
                        selectionCollections);
                    // Publishing it lets application-level code reach the result page; Dispose
                    // clears this reference again.
                    applicationController.ResultPageController = resultPageController;
                    break;
                case "BAResult":
                    pageLoaded = true;
                    resultPageController = new BAResultPageController(model, (DynamicForm)parent, xmlReader);
                    applicationController.ResultPageController = resultPageController;
                    break;
                case "NMTDataStatus":
                    pageLoaded = true;
                    // The data status page gets the group list but no selections.
                    dataStatusPageController = new NMTDataStatusPageController(model, (DynamicForm)parent, xmlReader, parameterGroups);
                    applicationController.NMTDataStatusPageController = dataStatusPageController;
                    break;
                // Explicit groups must appear before any page element. Pages receive the shared
                // parameterGroups list when they are constructed, so a group read after a page has
                // loaded is rejected as an invalid layout.
                case "ParameterGroup":
                    if (pageLoaded)
                        throw new System.InvalidOperationException("Illegal XML format");
                    // form is passed so that names not found in the model can resolve through the
                    // form's preferences and GUI parameters, or be added there as headline or
                    // dummy entries.
                    SerializableParameterCollection col = new SerializableParameterCollection(model,
                         xmlReader, form);

                    // The collection keeps a back-reference to its wrapper. When the task is
                    // saved, only collections that have this reference are written back as
                    // ParameterGroup elements.
                    col.Collection.serializor = col;

                    // Explicit groups are appended in document order after whatever is already in
                    // the list, for example after the EParameterGroup set when LocalName came
                    // first.
                    parameterGroups.Add(col.Collection);
                    break;
                case "ParameterSelection":
                    try
                    {
                        // A selection that refers to groups which do not exist is dropped without
                        // any error, and parsing continues.
                        ParameterSelection ps = new ParameterSelection(xmlReader, parameterGroups,model);
                        selectionCollections.Add(ps);
                    }
                    catch
                    {                        
                    }
                    break;
                case "Status":
                    // The reader steps past the Status start tag so that ParseNode reads the first
                    // child, such as TaskStatusType. The rest of the element is then discarded.
                    xmlReader.Read();
                    // Only this first child is read; in the layout BKXmlSerialize writes, that
                    // child is TaskStatusType.
                    statusPanelType = ParseNode(xmlReader);

                    DiscardTag(xmlReader, name);
                    break;
                default:
                    // Unknown elements are skipped, so a layout with extra elements still loads.
                    DiscardTag(xmlReader, name);
                    break;
            }
        }

        /// <summary>
        /// Writes the task in an order that ParseElement accepts on load: the ParameterGroups flag
        /// first, then LocalName or Name, Status, groups, selections and finally the page
        /// controllers. Writing groups before any page keeps a reloaded file from hitting the
        /// ParameterGroup-after-page exception.
        /// </summary>
        public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
        {
            xmlTextWriter.WriteStartElement("Task");

            xmlTextWriter.WriteStartElement("ParameterGroups");
            // Written as "yes" or "no"; on load only "no", in any letter case, turns groups off.
            xmlTextWriter.WriteString(paramGroups ? "yes" : "no");
            xmlTextWriter.WriteEndElement();

            // A task with a key is saved by its key so that the name is translated on load;
            // otherwise the current Name text is written.
            if (xmlTag != null)
            {
                xmlTextWriter.WriteStartElement("LocalName");
                xmlTextWriter.WriteString(xmlTag);
                xmlTextWriter.WriteEndElement();
            }
            else
            {
                xmlTextWriter.WriteStartElement("Name");
                xmlTextWriter.WriteString(Name);
                xmlTextWriter.WriteEndElement();
            }
            // Status wraps a single TaskStatusType child, the shape the Status case reads back.
            if (statusPanelType != null)
            {
                xmlTextWriter.WriteStartElement("Status");
                xmlTextWriter.WriteStartElement("TaskStatusType");
                xmlTextWriter.WriteString(statusPanelType);
                xmlTextWriter.WriteEndElement();
                xmlTextWriter.WriteEndElement();
            }
            for (int i = 0, count = parameterGroups.Count; i < count; i++)
            {
                // A group is written only if it came from XML or from a template (it has a
                // serializor), its name does not contain "_INTERNAL_ ", and it is in use. Groups
                // built from EParameterGroup have no serializor, so they are never saved; they are
                // rebuilt on load instead.
                if (((UserInterfaceParameterCollection)parameterGroups[i]).serializor != null &&
                    ((UserInterfaceParameterCollection)parameterGroups[i]).Name.IndexOf("_INTERNAL_ ") == -1 &&
                    ((UserInterfaceParameterCollection)parameterGroups[i]).InUse)
                {
                    ((SerializableParameterCollection)(((UserInterfaceParameterCollection)parameterGroups[i]).serializor))
                        .BKXmlSerialize(xmlTextWriter);
                }
            }
            for (int i = 0, count = selectionCollections.Count; i < count; i++)
            {
                // Selections whose collection name contains "_INTERNAL_ " are runtime-only and are
                // left out of the saved layout.
                if (((ParameterSelection)selectionCollections[i]).collection.Name.IndexOf("_INTERNAL_ ") == -1)
                {
                    ((ParameterSelection)selectionCollections[i]).BKXmlSerialize(xmlTextWriter);
                }
            }
            // Controllers are written in a fixed order: transducers, calibration, preferences,
            // explorer, annotation, notes, calibration history, data status, viewer, setup,
            // measurement, result, help. Page elements are parsed in the order they appear, so
            // changing this order changes the order of the saved file.
            if (applicationController.TransducersPageController != null)
                applicationController.TransducersPageController.BKXmlSerialize(xmlTextWriter);
            // The task's own calibration page is written among the application pages, after
            // transducers and before preferences.
            if (calibrationPageController != null)
                calibrationPageController.BKXmlSerialize(xmlTextWriter);
            if (applicationController.PreferencesPageController != null)
                applicationController.PreferencesPageController.BKXmlSerialize(xmlTextWriter);
            if (applicationController.ExplorerPageController != null)
                applicationController.ExplorerPageController.BKXmlSerialize(xmlTextWriter);
            if (applicationController.AnnotationPageController != null)
                applicationController.AnnotationPageController.BKXmlSerialize(xmlTextWriter);
            if (applicationController.NotesPageController != null)
                applicationController.NotesPageController.BKXmlSerialize(xmlTextWriter);
            if (applicationController.CalibrationHistoryPageController != null)
                applicationController.CalibrationHistoryPageController.BKXmlSerialize(xmlTextWriter);
            if (dataStatusPageController != null)
                dataStatusPageController.BKXmlSerialize(xmlTextWriter);
            if (applicationController.ViewerPageController != null)
                applicationController.ViewerPageController.BKXmlSerialize(xmlTextWriter);
            if (setupPageController != null)
                setupPageController.BKXmlSerialize(xmlTextWriter);
            // Setup is written before Measurement, so on reload the setup page is constructed
            // before AddSelectionGroups runs.
            if (measurementPageController != null)
                measurementPageController.BKXmlSerialize(xmlTextWriter);
            if (resultPageController != null)
                resultPageController.BKXmlSerialize(xmlTextWriter);
            if (applicationController.HelpPageController != null)
                applicationController.HelpPageController.BKXmlSerialize(xmlTextWriter);
            // Closes the Task element opened at the start of this method.
            xmlTextWriter.WriteEndElement();
        }
        #endregion
        #region Properties
        ///<summary>Read/Write the task name.</summary>    
        public string Name
        {
            get
            {
                return name;
            }
            // Setting the name also updates the task name used by the base class.
            set
            {
                name = value;
                
                taskName = value;
            }
        }

        /// <summary>
        /// Sets only the key. Name is not translated again, but BKXmlSerialize now writes LocalName
        /// with this key instead of Name; setting it to null switches back to writing Name.
        /// </summary>
        public string TaskLocalName
        {
            set
            {
                xmlTag = value;
            }
            get
            {
                return xmlTag;
            }
        }

        /// <summary>
        /// Reads and writes internalTask; the internal-task constructor is the one place in this
        /// class that sets it to true.
        /// </summary>
        public bool InternalTask
        {
            get
            {
                return internalTask;
            }
            set
            {
                internalTask = value;
            }
        }

        #endregion
    }
}
