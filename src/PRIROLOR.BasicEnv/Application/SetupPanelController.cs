/*
 * Shows one parameter as a label-and-value row on a setup panel, opens a type-specific editor when
 * the value label is clicked, and reads or writes its layout as XML. SetupPanelController keeps
 * the parameter in slot 0 of single-slot arrays. The base class calls UpdateName, UpdateValue,
 * UpdateUnit and UpdateEnabled, which redraw the row from that parameter.
 * SensitivityPanelController holds back a typed value until the user confirms it in a message box.
 * SIAccreditedCalibrationController builds a fixed page from four of these rows and two text
 * labels, and passes connect, disconnect and dispose calls on to each row.
 */
using System;
using System.Xml;
using System.Collections;
using System.Drawing;
using System.Reflection;

using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{

    /// <summary>
    /// Controller for a setup panel showing a single parameter.
    /// </summary>
    public class SetupPanelController : ParameterController, ILocalizable
    {

        /// <summary>
        /// Internal so the owning view can add it to its own control list, as InitializeParameters
        /// does. Each constructor creates it and Dispose sets it to null, so no update method may
        /// run after Dispose.
        /// </summary>
        internal CppSetupPanel                  panel;

        /// <summary>
        /// Written only by RefreshEnumList, as the size of the value-domain list it last read.
        /// </summary>
        private int                             noOfSettings;
        private bool                            readOnly;
        /// <summary>
        /// Set only by Initialize. It lets a second Initialize call disconnect from the old
        /// parameter before binding the new one.
        /// </summary>
        protected bool                          connected;
        private bool                            fullDateTimeSetup = false;

        /// <summary>
        /// Drop-down contents rebuilt by RefreshEnumList. They are replaced by a fresh one-entry
        /// instance while the parameter is undefined.
        /// </summary>
        private CppDropDownList.DropDownContents contents = new CppDropDownList.DropDownContents();




        /// <summary>
        /// XML-driven constructor. The parameter slot is created when ParseElement meets a
        /// "Parameter" element, and the position comes from a "Location" element.
        /// </summary>
        public SetupPanelController(IModel model, CppControl parent, DynamicForm form, ArrayList parameterGroups, BKXmlTextReader xmlReader)
            : base(model, parent, form)
        {
            panel                           = new CppSetupPanel(parent);

            // The click handler is attached only when the label can become active. The ReadOnly
            // setter later adds or removes the same handler.
            if (panel.LabelValue.ActivePossible)
                panel.LabelValue.Click      += new EventHandler(LabelClick);            

            // Every constructor starts at a width of 240. PanelWidth can change it afterwards.
            panel.Width                     = 240;
            panel.ElementClass              = ElementClass.Form;

            // Add to parent's element list. Will be removed when panel is disposed.
            parent.CppControls.Add(panel);

            // Must run after the panel exists, because the Location and Parameter elements write
            // straight into panel.
            ParseObject(xmlReader, "SetupPanel");

            // Registers this object with the localization manager. Dispose undoes this with
            // RemoveAutoLocalization.
            model.Localization.Localize(this, "");
        }



        /// <summary>
        /// Constructor for a parameter that has already been resolved. Both the object and its name
        /// go into slot 0.
        /// </summary>
        public SetupPanelController(IModel model, CppControl parent, DynamicForm form, int row, int column, IParameter parameter)
            : base(model, parent, form)
        {
            panel                           = new CppSetupPanel(parent);

            if (panel.LabelValue.ActivePossible)
                panel.LabelValue.Click      += new EventHandler(LabelClick);

            panel.Width                     = 240;
            panel.Column                    = column;
            panel.Row                       = row;
            // The position is relative to the parent in grid units: 15 pixels per column and one
            // line height per row. For example, row 5 inside a parent at row 3, with equal
            // columns, gives (0, 2 × LineHeight).
            panel.Location                  = new Point(15 * (panel.Column - parent.Column), (CppControlStyle.LineHeight * (panel.Row - parent.Row)));
            panel.ElementClass              = ElementClass.Form;

            // Every update method reads slot 0, so one-element arrays are enough.
            this.parameterNames             = new string[1];            
            this.parameters                 = new IParameter[1];   
            parameters[0]                   = parameter;
            parameterNames[0]               = parameter.Name;

            model.Localization.Localize(this, "");
        }

        /// <summary>
        /// Constructor that takes only a name. parameters[0] stays null here, and UpdateValue
        /// returns early while that slot is null.
        /// </summary>
        public SetupPanelController(IModel model, CppControl parent, DynamicForm form, int row, int column, string parameterName)
            : base(model, parent, form)
        {
            panel = new CppSetupPanel(parent);

            if (panel.LabelValue.ActivePossible)
                panel.LabelValue.Click += new EventHandler(LabelClick);

            panel.Width = 240;
            panel.Column = column;
            panel.Row = row;
            panel.Location = new Point(15 * (panel.Column - parent.Column), (CppControlStyle.LineHeight * (panel.Row - parent.Row)));
            panel.ElementClass = ElementClass.Form;

            this.parameterNames = new string[1];
            this.parameters = new IParameter[1];
            this.parameterNames[0] = parameterName;

            model.Localization.Localize(this, "");
        }

        /// <summary>
        /// Rebinds this row to another parameter and model. The name and the object are both
        /// replaced before Connect subscribes to the new parameter.
        /// </summary>
        public virtual void Initialize(IModel model, IParameter parameter)
        {
            // Only a connection made through Initialize is undone here, because connected is set
            // nowhere else.
            if (connected)
            {
                Disconnect();
                connected = false;
            }

            this.model = model;
            this.parameterNames = new string[1];
            this.parameters = new IParameter[1];
            this.parameterNames[0] = parameter.Name;
            this.parameters[0] = parameter;

            Connect();
            connected = true;
        }


        /// <summary>
        /// Switches the value label between clickable and inert. The click handler and
        /// ActivePossible are always changed together.
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                return readOnly;
            }
            set
            {
                // Without this equality check, setting false twice would attach LabelClick twice,
                // and one click would then open two editors.
                if (readOnly != value)
                { 
                    readOnly = value;

                    if (value)
                    {
                        // Removal works with a new delegate instance because delegates compare
                        // equal when their target and method match.
                        panel.LabelValue.Click -= new EventHandler(LabelClick);
                        panel.LabelValue.ActivePossible = false;
                    }
                    else
                    {
                        panel.LabelValue.Click += new EventHandler(LabelClick);
                        panel.LabelValue.ActivePossible = true;
                    }
                }
            }
        }

        public int PanelWidth
        {
            set
            {
                panel.Width             =   value;
            }
        }

        /// <summary>
        /// The setter redraws the value at once with the new precision, but only once a parameter
        /// is bound.
        /// </summary>
        public override int NoOfDecimals
        {
            get
            {
                return base.NoOfDecimals;
            }
            set
            {
                base.NoOfDecimals = value;
                // Guards the name-only constructor, where slot 0 is still null.
                if (parameters != null && parameters[0] != null)
                {
                    UpdateValue(0);
                }
            }
        }

        // the Dispose method

        protected override void Dispose(bool disposing)
        // Only disposes graphical resources, business resources are deallocated when owner is deallocated
        {  
            // A second Dispose call returns here, so the handler removal and the panel disposal
            // run only once.
            if (disposed)
		        return;

            try
            {
                lock (this)
                {
                    if (disposing)
                    {
                        // The handler is removed before the panel is disposed, so a late click
                        // cannot reach a disposed controller.
                        panel.LabelValue.Click -= new EventHandler(LabelClick);

                        ((CppControl)parent).CppControls.Remove(panel);
                        panel.Dispose();
                        panel = null;

                        parent                      = null;

                        model.Localization.RemoveAutoLocalization(this, "");
                    }
                }
            }
            finally
            {
                // In finally, so the base disposal still runs when removing the panel or its
                // localization throws.
                base.Dispose(disposing);
            }
        }


        // the Connect method

        public override void Connect()
        {
            // base.Connect runs first, and only then is the enum list built from the current
            // value.
            base.Connect();

            if (parameters[0].DataType == ParameterDataType.Enum)
            {
                RefreshEnumList();
            }
        }


        public bool FullDateTimeSetup
        {
            get
            {
                return fullDateTimeSetup;
            }
            set 
            { 
                fullDateTimeSetup = value;
            }
        }

        /// <summary>
        /// Fills contents from the parameter's value domain: entry texts become names and entry
        /// values become objects. PriorIndex marks the entry equal to the current value, or stays
        /// -1 if none matches. For example, with a list {Off, On} and the value On, PriorIndex is
        /// 1. Every submenu flag stays false.
        /// </summary>
        private void RefreshEnumList()
        {
            IParameter parameter    =   this.parameters[0];

            if (parameter.Undefined)
            {
                // An undefined parameter gets a fresh one-entry contents and skips the list scan.
                contents            =   new CppDropDownList.DropDownContents(1);
                return;
            }

            // Object parameters leave contents as they are.
            if (parameter.DataType == ParameterDataType.Object)
                return;

            IValueDomainListCollection  list        =   parameter.ValueDomain.List;

            int                         priorIndex  =   -1;                                            
            noOfSettings                            =   list.Count;
            string[]                    names       =   new string[noOfSettings];
            object[]                    objects     =   new object[noOfSettings];
            bool[]                      submenu     =   new bool[noOfSettings];        

            for (int i = 0; i < noOfSettings; i++)
            {
                string text         = list[i].Text;
                object value        = list[i].Value;

                names[i]            = text;        
                objects[i]          = value;    

                // When several entries equal the value, the last match wins, because the loop does
                // not stop.
                if (value.Equals(parameter.Value))
                {
                    priorIndex      = i;
                }
            }

            contents.SelectionNames         = names;        
            contents.SelectionObjects       = objects;    
            contents.PriorIndex             = priorIndex;        
            contents.SubMenuIndication      = submenu;
        }




    	/// <summary>
    	/// Only slot 0 has a label, so other indexes change nothing.
    	/// </summary>
    	public override void UpdateName(int index)
		{
            IParameter parameter            =   parameters[index];

            if (index == 0)
                panel.ParamText             =   parameter.LocalName; 
		}


        /// <summary>
        /// Turns the parameter in slot 0 into the value text. The order of checks is: undefined,
        /// then names starting with "CalibrationSensitivity", then doubles whose unit takes a
        /// prefix, then a format chosen by data type. Lists that may have changed are refreshed
        /// afterwards.
        /// </summary>
        public override void UpdateValue(int index)
        {
            IParameter parameter            =   parameters[index];
            if (parameter == null)
                return;

            string result                   =   "";
            // For example, NoOfDecimals 2 gives "f2", which shows 3.14159 as "3.14".
            string fFormat                  =   "f" + NoOfDecimals.ToString();

            switch (index)
            {
                case 0:
                    {
                        if (parameter.Undefined)
                        {
                            // This one parameter shows an auto-detect text instead of the generic
                            // undefined text.
                            if (parameter.Name == "CalibrationCalibratorLevel")
                            {
                                result      =    model.Localization.GetString("GUI.Calibration.AutoDetect");
                            }
                            else
                            {
                                result      =   model.Localization.GetString("GUI.Undefined");
                            }
                        }
                        else
                        {
                            if (parameter.Name.StartsWith("CalibrationSensitivity"))
                            {
                                if ((parameter.Unit != null) && (parameter.UnitOutput != null))
                                {
                                    // The value is formatted to fFormat, parsed back and formatted
                                    // again with numberFormatInfo. With f2, 50.126 becomes
                                    // "50.13". If Unit or UnitOutput is null, result stays "" and
                                    // the unit string is left unchanged.
                                    double d        =   Double.Parse(parameter.Text(fFormat), numberFormatInfo);
                                    result          =   d.ToString(fFormat, numberFormatInfo);
                                    
                                    panel.UnitString =  parameter.UnitOutput.UnitText;                                  
                                }
                            }
                            else
                            {
                                string prefixString = "";
                                // Engineering-prefix path: only for double parameters whose output
                                // unit text passes IsAffixSupported.
                                if ((parameters[index] is  IParameterDouble) && (parameters[index].UnitOutput != null) && (IsAffixSupported(parameters[index].UnitOutput.UnitText)))
                                {
                                    UnitsPrefix up      = new UnitsPrefix();
                                    string prefix       = "";
                                    string unitString   = panel.UnitString;
                                    // The same parsed value is used for both the prefix and the
                                    // scaled number, so the shown digits and the prefixed unit
                                    // match each other.
                                    prefix              = up.AppendUnit(Double.Parse(parameters[index].Text(), numberFormatInfo), up.precision, FormatType.Eng);
                                    // This overwrites the unit string that UpdateUnit set, with
                                    // the prefix in front of the unit text.
                                    panel.UnitString    = prefix + parameters[index].UnitOutput.UnitText;
                                    prefixString        = up.ValueToPrefixUnitsValue(Double.Parse(parameters[index].Text(), numberFormatInfo), up.precision, FormatType.Eng).ToString(fFormat, numberFormatInfo);
                                    result              = prefixString; 
                                }
                                else
                                {                                    
                                    switch (parameter.DataType)
                                    {               
                                        case ParameterDataType.Single:
                                            // Single values always show one decimal, whatever
                                            // NoOfDecimals is.
                                            result              =   parameter.Text("0.0");
                                            break;
                                        case ParameterDataType.Double:
                                            result              =   parameter.Text(fFormat);
                                            break;
                                        case ParameterDataType.DateTime:
                                            // The local date and the local time come from the
                                            // user's preferred format and are joined by one space.
                                            result              =   form.PreferencesParameters.DateTimeFormat.FormatLocalDate(parameter.ValueDateTime) + ' ' +
                                                                    form.PreferencesParameters.DateTimeFormat.FormatLocalTime(parameter.ValueDateTime, false);
                                            break;
                                        case ParameterDataType.DateTimeZone:
                                            result              =   form.PreferencesParameters.DateTimeFormat.Format((DateTimeZone)(parameter.Value), false);
                                            break;
                                        default:
                                            result              =   parameter.Text();
                                            break;
                                    }
                                }                                
                            }
                        }


                        // Every path through case 0 reaches this line, including the empty result
                        // of the sensitivity branch.
                        panel.ValueText     =   result;

                        // Refresh the enumeration list

                        ParameterDataType pdt   =   parameter.DataType;
                        // The list is rebuilt for enums, for booleans and for strings that have a
                        // list of choices, so the drop-down's prior index follows the new value.
                        if (pdt == ParameterDataType.Enum || (pdt == ParameterDataType.String && parameters[index].ValueDomain.List.Count > 0)
                            || pdt == ParameterDataType.Boolean)
                        {
                            RefreshEnumList();
                        }
                    }
                    break;

                default:
                    break;                
            }
        }

        /// <summary>
        /// Sets the unit label from the output unit, or clears it when there is no unit text.
        /// </summary>
        public override void UpdateUnit(int index)
        {
            IParameter parameter            =   parameters[index];

            switch (index)
            {
                case 0:
                    {
                        if (parameter.UnitOutput != null && parameter.UnitOutput.UnitText != null)
                            panel.UnitString = parameter.UnitOutput.UnitText;
                        else
                            panel.UnitString = "";

                        // The value is redrawn after the unit because the prefix path in
                        // UpdateValue writes the unit string again. Calling it first would leave a
                        // unit without its prefix.
                        UpdateValue(index);
                    }
                    break;

                default:
                    break;
            }        
        }


        /// <summary>
        /// Enables or disables the whole row from the parameter's Enabled flag.
        /// </summary>
        public override void UpdateEnabled(int index)
        {
            IParameter  parameter       =   parameters[index];

            switch (index)
            {
                case 0:
                    {
                        panel.Enabled   =   parameter.Enabled; 
                    }
                    break;

                default:
                    break;
            }        
        }


        /// <summary>
        /// Opens the editor that fits the parameter's data type. Most editors open at the label's
        /// right edge, at the label's global X plus its width. For example, X 100 and width 120
        /// give 220.
        /// </summary>
        private void LabelClick(object sender, EventArgs e)
        {
            IParameter parameter        =   parameters[0];
            CppControl control          =   (CppControl)sender;
            Point location              =   control.GlobalLocation;
            // The label is marked active before an editor is opened.
            control.IsActive            =   true;

            switch (parameter.DataType)
            {
                case ParameterDataType.Single:
                case ParameterDataType.Double:
                    location            =   new Point(location.X + control.Width, location.Y);
                    // numberRoundDigits is passed on, so subclasses such as
                    // SensitivityPanelController can change the rounding.
                    HandleDoubleSingleSetup(location, parameter, numberRoundDigits);
                    break;

                case ParameterDataType.String:
                    {
                        // A string with no list of choices gets the free-text editor at the left
                        // edge. A string with choices gets the drop-down editor.
                        if (parameter.ValueDomain.List.Count == 0)
                        {
                            HandleStringSetup(new Point(0, location.Y), parameter);             
                        }
                        else
                        {
                            int                 width   =   control.Width;
                            location                    =   new Point(location.X + width, location.Y);
                            HandleEnumSetup(location, parameter);               
                        }
                    }
                    break;

                case ParameterDataType.TimeSpan:
                    location            =   new Point(location.X + control.Width, location.Y);
                    HandleTimeSpanSetup(location, parameter);                               
                    break;

                case ParameterDataType.DateTime:
                    location            =   new Point(location.X + control.Width, location.Y);
                    // FullDateTimeSetup chooses the full date-time editor instead of the plain
                    // one.
                    if (fullDateTimeSetup)
                    {
                        // hospital mode sets the datetime and not the datetimezone, datetimezone will be calculated in firmware
                        HandleFullDateTimeSetup(location, parameter);
                    }
                    else
                    {
                        HandleDateTimeSetup(location, parameter);
                    }                
                    break;

                case ParameterDataType.DateTimeZone:
                    location            =   new Point(location.X + control.Width, location.Y);
                    HandleDateTimeZoneSetup(location, parameter);                           
                    break;

                case ParameterDataType.Object:
                    {
                        int                 width   = control.Width;
                        location                    = new Point(location.X + width, location.Y);
                        HandleObjectSetup(location, parameter);  
                    }
                    break;

                case ParameterDataType.Int16:
                case ParameterDataType.Int32:
                    location            =   new Point(location.X + control.Width, location.Y);
                    HandleIntegerSetup(location, parameter); 
                    break;

                // Enum, Boolean and any other type not listed above get the drop-down editor.
                default:
                    location            =   new Point(location.X + control.Width, location.Y);
                    HandleEnumSetup(location, parameter); 
                    break;
            }
        }

        // the ParseElement method

        protected override void ParseElement(BKXmlTextReader xmlReader)
        {
            // Dispatches on the element name. ParseObject calls this for each child of
            // "SetupPanel".
            string tag      = xmlReader.Name;
            string valueStr;

            switch (tag)
            {
                case "Location":
                    // Read moves to the element's content. An empty element produces no text node,
                    // so it changes nothing.
                    xmlReader.Read();
                    if (xmlReader.NodeType == XmlNodeType.Text)
                    {
                        valueStr                    = xmlReader.Value;
                        base.ParseLocation(valueStr, panel, parent);
                    }
                    break;

                case "Parameter":
                    xmlReader.Read();
                    if (xmlReader.NodeType == XmlNodeType.Text)
                    {
                        // Fresh one-slot arrays are made here. The label shows the raw parameter
                        // name until UpdateName replaces it with the local name.
                        parameterNames              = new string[1];
                        parameters                  = new IParameter[1];
                        parameterNames[0]           = xmlReader.Value;
                        panel.ParamText             = parameterNames[0];
                    }
                    break;

                default:
                    // Unknown elements are skipped with their content, so the reader stays in step
                    // with the rest of the XML.
                    DiscardTag(xmlReader, tag);
                    break;
            }
        }

        // the BKXmlSerialize method is intended to write XML objects

        public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
        {
            // Writes the same structure that the XML constructor reads. For example, column 3, row
            // 5 and parameter X give
            // <SetupPanel><Location>3,5</Location><Parameter>X</Parameter></SetupPanel>.
            xmlTextWriter.WriteStartElement("SetupPanel");

            xmlTextWriter.WriteStartElement("Location");
            xmlTextWriter.WriteString(panel.Column.ToString() + "," + panel.Row.ToString());
            xmlTextWriter.WriteEndElement();

            xmlTextWriter.WriteStartElement("Parameter");
            // The name is taken from the resolved parameter, not from the stored string.
            xmlTextWriter.WriteString(GetParameter(parameterNames[0]).Name);
            xmlTextWriter.WriteEndElement();

            xmlTextWriter.WriteEndElement();
        }

        /// <summary>
        /// Redraws the value so that localized texts, such as the undefined text and the date
        /// formats, follow a language change.
        /// </summary>
        public bool Localize(ILocalizationManager lm, Assembly assembly, string contextName, string componentName)
        {
            UpdateValue(0);
            return true;
        }
    }

    /// <summary>
    /// A setup row whose edits need confirming. An entered value is stored and a confirmation box
    /// is shown, and only an Ok answer assigns it.
    /// </summary>
    public class SensitivityPanelController : SetupPanelController
    {
        private float   inputFloatValue;
        private double  inputDoubleValue;

        public SensitivityPanelController(IModel model, CppControl parent, DynamicForm form, int row, int column, string parameterName)
            : base(model, parent, form, row, column, parameterName)
        {
            // Two decimals are shown. numberRoundDigits 5 is what LabelClick passes to the numeric
            // editor.
            base.NoOfDecimals       =   2;
            numberRoundDigits       =   5;
        }

        /// <summary>
        /// Repeats the base class's null check before delegating, so it adds no other behavior.
        /// </summary>
        public override void UpdateValue(int index)
        {
            IParameter parameter = parameters[index];
            if (parameter == null)
                return;
            base.UpdateValue(index);
        }

        /// <summary>
        /// Instead of assigning, this keeps the input and asks for confirmation. Only the last
        /// value entered is kept.
        /// </summary>
        protected override void AssignSingleParameter(IParameter parameter, float inputValue)
        {
            string message = model.Localization.GetString("GUI.Calibration.ManualCalibration");
            inputFloatValue = inputValue;
            ShowMessageBox (message, PopUpButtons.OkAndCancel, PopUpSeverity.Information, OnManualSensitivityConfirm);
        }

        protected override void AssignDoubleParameter(IParameter parameter, double inputValue)
        {
            string message = model.Localization.GetString("GUI.Calibration.ManualCalibration");
            inputDoubleValue = inputValue;
            ShowMessageBox (message, PopUpButtons.OkAndCancel, PopUpSeverity.Information, OnManualSensitivityConfirm);
        }

        /// <summary>
        /// On Ok, the stored value that matches the parameter's data type is assigned.
        /// CalibrationType is then set to External. On any other answer nothing is assigned.
        /// </summary>
        protected void OnManualSensitivityConfirm( PopUpAnswer answer )
        {
            if ( answer == PopUpAnswer.Ok )
            {
                if(parameters[0].DataType == ParameterDataType.Double)
                    base.AssignDoubleParameter(parameters[0], inputDoubleValue);
                else if (parameters[0].DataType == ParameterDataType.Single)
                    base.AssignSingleParameter(parameters[0], inputFloatValue);
                
                // CalibrationType is changed only after a confirmed assignment, never on cancel.
                IParameter p = model.SystemParameters["CalibrationType"];
                p.SetValue(PersistentDataCalibrationType.External);
            }
        }
    }







    /// <summary>
    /// A view of calibration reminder settings: an explanatory label, four SetupPanelController
    /// rows and a contact label. It reformats the two date rows when the date-time format parameter
    /// changes.
    /// </summary>
    public class SIAccreditedCalibrationController : ViewController
    {
        private PageController      pageController;
        private CppMultiLineLabel   accredited;
		private CppMultiLineLabel   contact;


        public SIAccreditedCalibrationController(IModel model, DynamicForm parent, PageController pageController)
            : base (model, parent)
        {
            this.pageController         =   pageController;
            // The panel starts at row 3. The child rows at rows 5 to 8 therefore sit 2 to 5 line
            // heights below its top.
            theViewPanel.Location       =   new Point(0, 60);
            theViewPanel.Row            =   3;
            LocalName                   =   "GUI.Calibration.Reminder";
			// The help key depends on the instrument type. Types not listed keep the base class's
			// LocalHelp.
			switch (model.InstrumentType)
			{
				case InstrumentTypes.Type2270:
					LocalHelp					=   "Help2270.AccreditedCalibration";
					break;
				case InstrumentTypes.Type2250:
					LocalHelp					=   "Help.AccreditedCalibration";
					break;
				case InstrumentTypes.Type2250Light:
					LocalHelp					=   "HelpLight.AccreditedCalibration";
					break;
                case InstrumentTypes.Type2250MatronLight:
					LocalHelp					=   "HelpMatronLight.AccreditedCalibration";
					break;
			}

            // The controls are built before the active-element manager is set up and before
            // localization runs, so both see them.
            InitializeParameters();
            InitActiveElementManager();
            model.Localization.Localize(this, "");
            Visible                     =   false;

            // Keeps the date rows in step with the format preference. Dispose removes this
            // handler.
            model.SystemParameters["DateTimeFormat"].AfterChange  +=  new ParameterEventHandler(DateTimerFormatAfterChangeHandler);
            Controller.viewName         =   "";
        }


        /// <summary>
        /// Builds the fixed layout. The order of controllers matters: index 0 is NextCalibration
        /// and index 1 is LastCalibration, and DateTimerFormatAfterChangeHandler uses those
        /// indexes.
        /// </summary>
        private void InitializeParameters()
        {   
            accredited                          =   new CppMultiLineLabel(theViewPanel);
            // The top label covers two lines at the panel's origin, the full 240-pixel width.
            accredited.Bounds                   =   new Rectangle(0, 0, 240, CppControlStyle.LineHeight * 2);
            accredited.ElementClass             =   ElementClass.Form;
            accredited.Text                     =   model.Localization.GetString("GUI.Calibration.CalibrationAccredited");
            theViewPanel.CppControls.Add(accredited);

            SetupPanelController lastHospital   =   new SetupPanelController(model, theViewPanel, form, 5, 0, "NextCalibration");                                                       
            controllers.Add(lastHospital);
            // The row/column constructor does not add the panel to its parent, so it is added
            // here. NextCalibration is then made read-only.
            theViewPanel.CppControls.Add(((SetupPanelController)controllers[controllers.Count-1]).panel);
            ((SetupPanelController)controllers[controllers.Count-1]).ReadOnly   =   true;

            lastHospital                        =   new SetupPanelController(model, theViewPanel, form, 6, 0, "LastCalibration");                 
            // This row edits the full date and time, so the full editor opens on click.
            lastHospital.FullDateTimeSetup      =   true;                          //special setup to set the seconds based on PC timer.
            controllers.Add(lastHospital);
            theViewPanel.CppControls.Add(((SetupPanelController)controllers[controllers.Count-1]).panel);

            controllers.Add(new SetupPanelController(model, theViewPanel, form, 7, 0, "CalibrationInterval"));    
            theViewPanel.CppControls.Add(((SetupPanelController)controllers[controllers.Count-1]).panel);

            controllers.Add(new SetupPanelController(model, theViewPanel, form, 8, 0, "AutomaticCalibrationReminder"));
            theViewPanel.CppControls.Add(((SetupPanelController)controllers[controllers.Count-1]).panel);


            contact                             =   new CppMultiLineLabel(theViewPanel);
            contact.Bounds                      =   new Rectangle(0, CppControlStyle.LineHeight * 8, 240, CppControlStyle.LineHeight * 3);
            contact.ElementClass                =   ElementClass.Form;
            contact.Text                        =   model.Localization.GetString("GUI.Calibration.CalibrationAccreditedContact");
            theViewPanel.CppControls.Add(contact);

        }        

        public void          Initialize() { }


        /// <summary>
        /// When the format parameter's value or value domain changes, its string is copied into
        /// both calibration output parameters. The two rows are then redrawn so they use it.
        /// </summary>
        protected void DateTimerFormatAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.ValueDomain:
                    {
                        // Senders that are not IParameter were already rejected above, so
                        // ValueString is safe to read here.
                        model.OutputParameters["LastCalibration"].FormatOutput  =   parameter.ValueString;
                        model.OutputParameters["NextCalibration"].FormatOutput  =   parameter.ValueString;
                        ((SetupPanelController)controllers[1]).UpdateValue(0);
                        ((SetupPanelController)controllers[0]).UpdateValue(0);
                    }
                    break;
            }
        }




        public override void OnEnter()
        {
            base.OnEnter();
            // A page state of Done is reset to Enter on every entry. The page then refreshes its
            // UI state.
            if (((SICalibrationPageController)pageController).UserState == SICalibrationPageController.userStates.Done)
            {
                ((SICalibrationPageController)pageController).UserState =   SICalibrationPageController.userStates.Enter;
            }
            ((SICalibrationPageController)pageController).UpdateUIState();
        }

        public override void OnExit()
        {
            base.OnExit();
        }
        
        public override bool Localize(ILocalizationManager lm, Assembly assembly, string contextName, string componentName)
        {
            // The labels are read only when controllers exist, that is, after InitializeParameters
            // has run.
            if (this.controllers.Count > 0) 
            {
                accredited.Text             =   model.Localization.GetString("GUI.Calibration.CalibrationAccredited");
				contact.Text				=   model.Localization.GetString("GUI.Calibration.CalibrationAccreditedContact");
            } 
            return base.Localize(lm, assembly, contextName, contextName);
        }

        protected override void Dispose(bool disposing)
        {  
            // Repeated Dispose calls return here, which stops the rows from being disposed twice.
            if (disposed)
		        return;

            try
            {
		        lock (this) 
                {
                    if (disposing) 
                    {
                        // Every child row is disposed first, then the format handler and
                        // localization are removed. Disconnect runs last.
                        int n   =   this.controllers.Count;
                        for (int i = 0; i < n;i++)
                        {
                           ((Controller)(this.controllers[i])).Dispose();                    
                        }
                        model.SystemParameters["DateTimeFormat"].AfterChange  -=  new ParameterEventHandler(DateTimerFormatAfterChangeHandler);

                        model.Localization.RemoveAutoLocalization(this, "");
                        Disconnect();
                    }
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Each child row is disconnected before the view's own base disconnect.
        /// </summary>
        public override void Disconnect() 
        {
            int n       =   this.controllers.Count; 

            for (int i = 0; i < n; i++)
            {
                ((Controller)(this.controllers[i])).Disconnect();
            }
            base.Disconnect();            
        }


        /// <summary>
        /// Each child row is connected before the base connect, the same order that Disconnect
        /// uses.
        /// </summary>
        public override void Connect() 
        {
            int n       =   this.controllers.Count;

            for (int i = 0; i < n; i++)
            {
                ((Controller)(this.controllers[i])).Connect();
            }

            base.Connect(); 
        }


        /// <summary>
        /// This view has no XML form: parsing ignores every element.
        /// </summary>
        protected override void ParseElement(BKXmlTextReader xmlReader)
        {
            return;
        }

        /// <summary>
        /// Nothing is written, which matches the empty ParseElement.
        /// </summary>
        public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
        {
            return;
        }
    }
}
