/*
 * Drives one value panel on a dynamic form: it builds the panel variant the template type asks
 * for, reads location, size, parameter and parameter group from XML, and shows the main
 * parameter's value as text, unit and status. The panel connects to one main parameter and may
 * also connect helper parameters: ResultSelector, BAFunction or a status parameter. How the value
 * is shown depends on the data type and the panel size. Drop-down selections, form tone events and
 * cursor events all re-attach the panel through ConnectToParameter. Static fields keep the last
 * shown label names and the previous active labels, and every instance shares them. A static
 * creation counter makes the first and second panels subscribe to different form events.
 * BKXmlSerialize writes back the same elements that ParseElement reads.
 */
namespace PRIROLOR.BasicEnv.Application {
    using System;
    using System.Collections;
    using System.Drawing;
    using System.Text;
    using System.Xml;
    using PRIROLOR.BasicEnv.DebugTraces;
    using PRIROLOR.BasicEnv.Presentation;
    using PRIROLOR.Platform.Utility;
    using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;
    
    /// <summary>
    /// Implements ILocalizable so that the constructors can register the instance with
    /// model.Localization; Localize below then refreshes the value and the selection collection
    /// names.
    /// </summary>
    public class ValuePanelController : ParameterController, ILocalizable
    {
        /// <summary>
        /// Name of the parameter last shown on a panel at row 13, recorded by UpdateValue and
        /// SelectedItem; it is static, so all controllers share one value, which the first-panel
        /// tone and cursor handlers read.
        /// </summary>
        private static string currLabelonFirstPanel;

        /// <summary>
        /// Name of the parameter last shown on a panel at row 11; only form_CPBToneSelectedInViewer
        /// reads it.
        /// </summary>
        private static string labelOnFirstPanelInViewer;

        /// <summary>
        /// Name of the parameter last shown on a panel at row 14; form_CursorChangedUpdatePanel2
        /// reads it to decide what to restore.
        /// </summary>
        private static string labelOnSecondPanel;

        /// <summary>
        /// Static backing field of PreviousActiveLabel: the parameter that a first-panel tone or
        /// cursor event replaced, kept so a later event can switch back to it.
        /// </summary>
        private static IParameter previousActiveLabel;

        /// <summary>
        /// Static backing field of PreviousActiveLabelPanel2, the second-panel counterpart of
        /// previousActiveLabel.
        /// </summary>
        private static IParameter previousActiveLabelPanel2;

        /// <summary>
        /// Counts panels built through CreateValuePanel across all instances; the values 1 and 2
        /// decide which form events the new controller subscribes to, and Dispose sets it back to
        /// 0.
        /// </summary>
        private static int panelCount;

        private static int viewerPanelCount;

        /// <summary>
        /// The panel this controller owns; every constructor adds it to parent.CppControls, and
        /// Dispose removes it from there and disposes it.
        /// </summary>
        private CppValuePanel panel;

        /// <summary>
        /// Group name from the XML ParameterGroup element; CreateValuePanel uses it to mark the
        /// matching group InUse for DUALCHBA, and BKXmlSerialize writes it back only when it is
        /// non-empty.
        /// </summary>
        private string parameterGroup;

        /// <summary>
        /// True after Initialize has connected, so a second Initialize disconnects first and the
        /// parameter handlers are not attached twice.
        /// </summary>
        private bool connected;

        /// <summary>
        /// Reusable builder for the general TimeSpan format in UpdateValue; it is created on first
        /// use with capacity 16 and cleared on later calls.
        /// </summary>
        private StringBuilder strB;

        /// <summary>
        /// Set only by the XML-based constructors, which subscribe to DateTimeFormat and
        /// NoOfDecimals; Dispose unsubscribes only when it is true.
        /// </summary>
        private bool connectedDateTimeFormat;

        /// <summary>
        /// DUALCHBA group named BABBBothCh; UpdateValue index 2 makes it availableParameters while
        /// ChannelUsed is BothChannels.
        /// </summary>
        private UserInterfaceParameterCollection availableParametersBABBBothCh;

        /// <summary>
        /// DUALCHBA group named BABB, used as availableParameters for any other ChannelUsed value;
        /// Dispose disposes both groups.
        /// </summary>
        private UserInterfaceParameterCollection availableParametersBABB;

        /// <summary>
        /// Set by the simple constructor before parsing; ParseElement then skips the ResultSelector
        /// and DUALCHBA layouts and connects only the main parameter.
        /// </summary>
        private bool simplePanel;

        /// <summary>
        /// When true, the general TimeSpan format adds a tenths digit and the DateTimeZone format
        /// is asked for fractions; UpdateValue index 1 sets it from ResultSelector, and Initialize
        /// clears it in its single-parameter case.
        /// </summary>
        private bool showFractionOfSecondInCursorTime;

        /// <summary>
        /// Builds a panel of a fixed size without XML; with RT it creates the panel with a true
        /// second argument and handles its smiley click; it never touches panelCount, so it
        /// subscribes to no form tone or cursor events.
        /// </summary>
        public ValuePanelController(IModel model, CppControl parent, DynamicForm form, CppValuePanel.PanelSizes panelSize, bool RT)
            : base(model, parent, form)
        {
            if (RT) {
                panel = new CppValuePanel(parent, true);
                panel.SmileyClick += new EventHandler(panel_SmileyClick);
            } else {
                panel = new CppValuePanel(parent);
            }
            // The PanelSize setter also rebuilds the size-dependent filter table, so it runs only
            // after the panel exists.
            PanelSize = panelSize;
            panel.ElementClass = ElementClass.ValuePanel;
            // Setting decimals here does not render anything yet, because the override only
            // updates once parameters[0] exists.
            NoOfDecimals = 1;
            parent.CppControls.Add(panel);
            // This constructor counts into viewerPanelCount rather than panelCount, so the event
            // wiring order in CreateValuePanel stays unaffected.
            viewerPanelCount++;
            // The label click that opens the parameter choice is wired only when the label allows
            // activation; otherwise the parameter cannot be changed from the panel.
            if (panel.ParamLabel.ActivePossible) {
                panel.ParamLabel.Click += new EventHandler(this.labelParam_Click);
            }
            model.Localization.Localize(this, "");
        }

        /// <summary>
        /// XML-based constructor; all setup happens in CreateValuePanel.
        /// </summary>
        public ValuePanelController(IModel model, CppControl parent, DynamicForm form, ArrayList parameterGroups,
                                    ArrayList selectionCollections, BKXmlTextReader xmlReader)
            : base(model, parent, form)
        {
            CreateValuePanel(model, parent, form, parameterGroups, selectionCollections, xmlReader);
        }

        /// <summary>
        /// The same as the previous constructor, except that it passes a name to the base
        /// controller.
        /// </summary>
        public ValuePanelController(IModel model, CppControl parent, DynamicForm form, ArrayList parameterGroups,
                                    ArrayList selectionCollections, BKXmlTextReader xmlReader, string name)
            : base(model, parent, form, name)
        {
            CreateValuePanel(model, parent, form, parameterGroups, selectionCollections, xmlReader);
        }

        /// <summary>
        /// Shared setup for the XML constructors, in this order: choose the panel variant, set the
        /// default size, attach the panel to the parent, count it and subscribe the form events.
        /// Then ParseObject fills size, parameter names and the group from XML. DUALCHBA group
        /// lookup, label click, preference hooks and localization follow, and those later steps
        /// rely on what parsing set.
        /// </summary>
        private void CreateValuePanel(IModel model, CppControl parent, DynamicForm form, ArrayList parameterGroups,
                                     ArrayList selectionCollections, BKXmlTextReader xmlReader) 
        {
            this.parameterGroups = parameterGroups;
            this.selectionCollections = selectionCollections;
            // RT and SI templates get panel variants with a smiley, and the SI variant passes a
            // third true argument; both handle SmileyClick, and every other template gets the
            // plain panel.
            if (model.TemplateModel.TemplateTypeName ==  "RT") 
            {
                panel = new CppValuePanel(parent, true);
                panel.SmileyClick += new EventHandler(panel_SmileyClick);
            } 
            else if (model.TemplateModel.TemplateTypeName == "SI") 
            {
                panel = new CppValuePanel(parent, true, true);
                panel.SmileyClick += new EventHandler(panel_SmileyClick);
            } 
            else 
            {
                panel = new CppValuePanel(parent);
            }

            // Normal is only the default; a Size element read by ParseObject below can replace it.
            PanelSize = CppValuePanel.PanelSizes.Normal;

            // Display adjusted tolerance parameter in RED/BOLD text
            if (model.TemplateModel.TemplateTypeName == "FFT") {
                panel.ElementClass = ElementClass.ToleranceValuePanel;
            } else {
                panel.ElementClass = ElementClass.ValuePanel;
            }
            NoOfDecimals = 1;
            parent.CppControls.Add(panel);

            // Example: on an FFT form the first panel gets form_CursorChanged and the second gets
            // form_CursorChangedUpdatePanel2; a third panel matches neither count and subscribes
            // to no tone or cursor event.
            panelCount++;

            if (panelCount == 1) {
                // The first panel reacts to tone cursors only on FFT, and to CPB tone clicks only
                // on the CPB and CPBLight1_3 templates.
                if (model.TemplateModel.TemplateTypeName == "FFT") {
                    form.toneCursorSelected += new DynamicForm.CursorEventHandler(this.form_CursorChanged);
                }
                if (model.TemplateModel.TemplateTypeName == "CPB" || model.TemplateModel.TemplateTypeName == "CPBLight1_3") {
                    form.toneClicked += new DynamicForm.CPBToneEventHandler(this.form_CPBToneSelected);
                }
            } else if (panelCount == 2) {
                // The second panel always follows tone cursor changes, and additionally CPB tone
                // clicks on the four logging templates listed.
                form.toneCursorSelected += new DynamicForm.CursorEventHandler(this.form_CursorChangedUpdatePanel2);
                if (model.TemplateModel.TemplateTypeName == "LoggingCPB" || model.TemplateModel.TemplateTypeName == "EnhancedLoggingCPB" ||
                    model.TemplateModel.TemplateTypeName == "LoggingCPB-M1_3" || model.TemplateModel.TemplateTypeName == "LoggingCPBLight1_3") {
                    form.toneClicked += new DynamicForm.CPBToneEventHandler(this.form_CPBToneSelected);
                }
            }
            
            // ParseObject feeds each child element of ValuePanel to ParseElement, which sizes
            // parameterNames and parameters to 1, 2 or 3 entries depending on template and
            // simplePanel.
            ParseObject(xmlReader, "ValuePanel");

            // Alarm Balanced Tuner, depending on channel selection we need to change availableparameters
            if (model.TemplateModel.TemplateTypeName == "DUALCHBA") {
                // Every group is scanned with exact name matches, so if names repeat, the last
                // matching group wins; the group named by parameterGroup is also marked InUse.
                for (int i = 0, iCount = parameterGroups.Count; i < iCount; i++) {
                    if (((UserInterfaceParameterCollection)parameterGroups[i]).Name == "BABBBothCh") {
                        availableParametersBABBBothCh = (UserInterfaceParameterCollection)parameterGroups[i];
                    }
                    if (((UserInterfaceParameterCollection)parameterGroups[i]).Name == "BABB") {
                        availableParametersBABB = (UserInterfaceParameterCollection)parameterGroups[i];
                    }
                    if (((UserInterfaceParameterCollection)parameterGroups[i]).Name == parameterGroup) {
                        ((UserInterfaceParameterCollection)parameterGroups[i]).InUse = true;
                    }
                }
            }

            // The same label-click rule as the sized constructor.
            if (panel.ParamLabel.ActivePossible) {
                panel.ParamLabel.Click += new EventHandler(this.labelParam_Click);
            }
            // Recorded before subscribing so that Dispose knows these two handlers exist and must
            // be removed.
            connectedDateTimeFormat = true;
            // Changing the date format or the decimal count re-renders the shown value;
            // GetParameter is called again in Dispose to remove the handlers.
            GetParameter("DateTimeFormat").AfterChange += new ParameterEventHandler(DateTimeFormat_AfterChange);
            GetParameter("NoOfDecimals").AfterChange += new ParameterEventHandler(NoOfDecimals_AfterChange);
            model.Localization.Localize(this, "");
        }

        //For simple presentation of parameters in special applications 
        public ValuePanelController(IModel model, CppControl parent, DynamicForm form, ArrayList parameterGroups,
                                    ArrayList selectionCollections, BKXmlTextReader xmlReader, bool simplePanel)
            : base(model, parent, form) {
            // A simple panel has no groups or selection collections, so Localize skips collection
            // renaming and the DUALCHBA lookup does not run.
            this.parameterGroups = null;
            this.selectionCollections = null;
            // Always the plain panel, whatever the template is, and panelCount stays unchanged, so
            // no tone or cursor events are wired.
            panel = new CppValuePanel(parent);

            PanelSize = CppValuePanel.PanelSizes.Normal;
            panel.ElementClass = ElementClass.ValuePanel;
            NoOfDecimals = 1;
            parent.CppControls.Add(panel);

            // It must be set before ParseObject, because ParseElement reads it to choose the
            // single-parameter layout.
            this.simplePanel = simplePanel;
            ParseObject(xmlReader, "ValuePanel");

            if (panel.ParamLabel.ActivePossible) {
                panel.ParamLabel.Click += new EventHandler(labelParam_Click);
            }
            connectedDateTimeFormat = true;
            GetParameter("DateTimeFormat").AfterChange += new ParameterEventHandler(DateTimeFormat_AfterChange);
            GetParameter("NoOfDecimals").AfterChange += new ParameterEventHandler(NoOfDecimals_AfterChange);
            model.Localization.Localize(this, "");
        }

        /// <summary>
        /// Write-only size setter: it applies the size to the panel and resets the inherited filter
        /// settings. Normal filters nothing. Any other size hides date/time entries in selection
        /// groups and builds a table of parameter names, each used as both key and value.
        /// </summary>
        private CppValuePanel.PanelSizes PanelSize {
            set {
                panel.PanelSize = value;
                if (value == CppValuePanel.PanelSizes.Normal) {
                    // Normal size offers every parameter, so the name filter is dropped entirely.
                    filterOutDateTimesInSelectionGroups = false;
                    filterOutParameters = null;
                } else {
                    filterOutDateTimesInSelectionGroups = true;
                    filterOutParameters = new Hashtable();
                    filterOutParameters.Add("EA", "EA");
                    filterOutParameters.Add("DoseA", "DoseA");
                    filterOutParameters.Add("DoseAFSQ", "DoseAFSQ");
                    filterOutParameters.Add("PROJDoseA", "PROJDoseA");
                    filterOutParameters.Add("PROJDoseAFSQ", "PROJDoseAFSQ");
                    filterOutParameters.Add("ACZPeaksLimit", "ACZPeaksLimit");
                    filterOutParameters.Add("ACZPeaksUpper", "ACZPeaksUpper");
                    filterOutParameters.Add("ACZPeaksLower", "ACZPeaksLower");
                    filterOutParameters.Add("EA-Result", "EA-Result");
                    filterOutParameters.Add("DoseA-Result", "DoseA-Result");
                    filterOutParameters.Add("DoseAFSQ-Result", "DoseAFSQ-Result");
                    filterOutParameters.Add("PROJDoseA-Result", "PROJDoseA-Result");
                    filterOutParameters.Add("PROJDoseAFSQ-Result", "PROJDoseAFSQ-Result");
                    filterOutParameters.Add("ACZPeaksLimit-Result", "ACZPeaksLimit-Result");
                    filterOutParameters.Add("ACZPeaksUpper-Result", "ACZPeaksUpper-Result");
                    filterOutParameters.Add("ACZPeaksLower-Result", "ACZPeaksLower-Result");
                    filterOutParameters.Add("CPBToneStandard", "CPBToneStandard");
                    filterOutParameters.Add("NRDecisiveBand", "NRDecisiveBand");
                    filterOutParameters.Add("NCDecisiveBand", "NCDecisiveBand");
                    filterOutParameters.Add("RCCriteria", "RCCriteria");
                    filterOutParameters.Add("NCBCriteria", "NCBCriteria");
                    filterOutParameters.Add("FirstCICStatus-Result", "FirstCICStatus-Result");
                    filterOutParameters.Add("FirstCICDeviationFromReference-Result", "FirstCICDeviationFromReference-Result");
                    filterOutParameters.Add("SecondCICStatus-Result", "SecondCICStatus-Result");
                    filterOutParameters.Add("SecondCICDeviationFromReference-Result", "SecondCICDeviationFromReference-Result");
                    filterOutParameters.Add("ThirdCICStatus-Result", "ThirdCICStatus-Result");
                    filterOutParameters.Add("ThirdCICDeviationFromReference-Result", "ThirdCICDeviationFromReference-Result");
                    filterOutParameters.Add("FourthCICStatus-Result", "FourthCICStatus-Result");
                    filterOutParameters.Add("FourthCICDeviationFromReference-Result", "FourthCICDeviationFromReference-Result");
                    // Example: Large filters the 29 names above, while any other non-Normal size
                    // also hides the pressure average and GPS names, which makes 32.
                    if (value != CppValuePanel.PanelSizes.Large) {
                        filterOutParameters.Add("PressureAverage", "PressureAverage");
                        filterOutParameters.Add("PressureAverage-Result", "PressureAverage-Result");
                        filterOutParameters.Add("GPSDataInst", "GPSDataInst");
                    }
                }
            }
        }

        /// <summary>
        /// Opens the measurement status panel for the main parameter, but only while the smiley is
        /// in use and a main parameter is connected; the sender must be a CppButton, because it is
        /// cast to one.
        /// </summary>
        private void panel_SmileyClick(object sender, EventArgs e) {
            if (panel.SmileyInUse && parameters[0] != null) {
                IParameter SIStatus = null;
                ushort status;
                // A status parameter found by SIStatusParameter is read as a 16-bit value; without
                // one, the CEPR mapping below picks a 32-bit status parameter by name.
                if ((SIStatus = SIStatusParameter(parameters[0])) != null) {
                    status = (ushort)SIStatus.ValueInt16;
                    ShowMeasStatusPanel((CppControl)(CppButton)sender, status, parameters[0].LocalName, true);
                } else {
                    // Names outside the switch keep status 0, and that 0 is what the status panel
                    // receives.
                    uint status2 = 0;
                    switch (parameters[0].Name) { // Special case CEPR statusparameters are named different
                        case "T20Average":
                            status2 = (uint)GetParameter("T20StatusAverage").ValueInt32;
                            break;
                        case "T30Average":
                            status2 = (uint)GetParameter("T30StatusAverage").ValueInt32;
                            break;
                        case "EDTAverage":
                            status2 = (uint)GetParameter("EDTStatusAverage").ValueInt32;
                            break;
                        case "T20RoomAverageAverage":
                            status2 = (uint)GetParameter("T20RoomAverageStatusAverage").ValueInt32;
                            break;
                        case "T30RoomAverageAverage":
                            status2 = (uint)GetParameter("T30RoomAverageStatusAverage").ValueInt32;
                            break;
                        case "EDTRoomAverageAverage":
                            status2 = (uint)GetParameter("EDTRoomAverageStatusAverage").ValueInt32;
                            break;
                    }
                    ShowMeasStatusPanel((CppControl)(CppButton)sender, status2, parameters[0].LocalName, true);
                }
            }
        }

        /// <summary>
        /// Points an existing controller at another model and parameter without rebuilding the
        /// panel; it disconnects first if it is already connected, then reconnects with the new
        /// arrays.
        /// </summary>
        internal void Initialize(IModel model, ArrayList parameterGroups, ArrayList selectionCollections,
                                         UserInterfaceParameterCollection availableParameters,
                                         int column, int row, IParameter parameter, int noOfDecimals) {
            if (connected) {
                Disconnect();
                connected = false;
            }
            this.model = null;
            this.model = model;
            this.parameterGroups = parameterGroups;
            this.selectionCollections = selectionCollections;
            this.availableParameters = availableParameters;
            NoOfDecimals = noOfDecimals;
            panel.Column = column;
            panel.Row = row;
            // The position is relative to the parent: 15 per column and one line height per row.
            // Example: panel column 5 with parent column 2 gives x = 45.
            panel.Location = new Point(15 * (panel.Column - ((CppControl)parent).Column), CppControlStyle.LineHeight * (panel.Row - ((CppControl)parent).Row));
            // These are the same array shapes as ParseElement: with ResultSelector there are 2
            // entries; with DUALCHBA there are 3, with a placeholder at index 1 and BAFunction at
            // 2; otherwise there is 1 entry.
            if (model.SetupParameters["ResultSelector"] != null) {
                parameterNames = new string[2];
                parameters = new IParameter[2];
                parameterNames[0] = parameter.Name;
                parameterNames[1] = "ResultSelector";
            } else if(model.TemplateModel.TemplateTypeName == "DUALCHBA") {
                parameterNames = new string[3];
                parameters = new IParameter[3];
                parameterNames[0] = parameter.Name;
                parameterNames[1] = noParameterName;
                parameterNames[2] = "BAFunction";
            } else {
                // Only the single-parameter case clears the fraction flag; the ResultSelector case
                // gets it back from UpdateValue index 1.
                showFractionOfSecondInCursorTime = false;
                parameterNames = new string[1];
                parameters = new IParameter[1];
                parameterNames[0] = parameter.Name;
            }
            // Connect may still rewrite parameterNames, for the CEPR status pairing or for
            // filtered tolerance names, before the base class connects.
            Connect();
            // Assigning the panel its current size again makes it reapply its size-dependent
            // layout now that the new parameter is connected.
            panel.PanelSize = panel.PanelSize; // font size fix
            connected = true;
        }

        /// <summary>
        /// Stores the decimal count in the base class and re-renders the main value right away; the
        /// guard lets constructors set it before any parameter exists.
        /// </summary>
        public override int NoOfDecimals {
            get {
                return base.NoOfDecimals;
            }
            set {
                base.NoOfDecimals = value;
                if (parameters != null && parameters[0] != null) {
                    UpdateValue(0);
                }
            }
        }

        /// <summary>
        /// Date and time text depends on the preference format, so the main value is rendered
        /// again.
        /// </summary>
        private void DateTimeFormat_AfterChange(object sender, ParameterEventArgs e) {
            UpdateValue(0);
        }

        /// <summary>
        /// Returns the connected main parameter; it throws NullReferenceException if the controller
        /// has no parameters array yet.
        /// </summary>
        public IParameter MainParameter {
            get {
                return parameters[0];
            }
        }

        /// <summary>
        /// Handles CPB tone clicks while the viewer is closed. A tone option click remembers the
        /// current first-panel parameter and shows AdjustmentKt. Any other click restores the
        /// remembered parameter if AdjustmentKt is showing, and otherwise reconnects the current
        /// one. Example: the panel shows X, a tone option click switches it to AdjustmentKt, and
        /// the next plain click brings back X.
        /// </summary>
        internal void form_CPBToneSelected(object sender, DynamicForm.ToneArgs e) {
            string paramName = "AdjustmentKt";
            bool isToneOptionClicked = e.isToneOptionClicked;
            if (!form.IsViewerOpen && parameters != null) {
                IParameter[] prevParameters = new IParameter[1];
                if (isToneOptionClicked) {
                    // The setter also copies the value to form.ActiveFFTValueLabel.
                    PreviousActiveLabel = GetParameter(currLabelonFirstPanel);
                    if (currLabelonFirstPanel == paramName) {
                        paramName = currLabelonFirstPanel;
                    }
                } else if (currLabelonFirstPanel == paramName && PreviousActiveLabel != null) {
                    paramName = PreviousActiveLabel.Name;
                } else {
                    paramName = currLabelonFirstPanel;
                }
                prevParameters[0] = GetParameter(paramName);
                // The collection is told about the old and new parameter before the panel
                // reconnects to the new one.
                availableParameters.OnParameterChanged(parameters[0], prevParameters[0]);
                ConnectToParameter(prevParameters);
                CloseAll();
            }
        }

        /// <summary>
        /// Viewer-open counterpart of form_CPBToneSelected; it uses the row-11 label instead of the
        /// row-13 one.
        /// </summary>
        internal void form_CPBToneSelectedInViewer(object sender, DynamicForm.ToneArgs e) {
            string paramName = "AdjustmentKt";
            bool isToneOptionClicked = e.isToneOptionClicked;
            if (form.IsViewerOpen && parameters != null) {
                IParameter[] prevParameters = new IParameter[1];
                if (isToneOptionClicked) {
                    PreviousActiveLabel = GetParameter(labelOnFirstPanelInViewer);
                    if (labelOnFirstPanelInViewer == paramName) {
                        paramName = labelOnFirstPanelInViewer;
                    }
                } else if (labelOnFirstPanelInViewer == paramName && PreviousActiveLabel != null) {
                    paramName = PreviousActiveLabel.Name;
                } else {
                    paramName = labelOnFirstPanelInViewer;
                }
                prevParameters[0] = GetParameter(paramName);
                availableParameters.OnParameterChanged(parameters[0], prevParameters[0]);
                ConnectToParameter(prevParameters);
                CloseAll();
            }
        }

        /// <summary>
        /// Second-panel cursor handler while the viewer is closed. When a tone is selected, it
        /// remembers the row-14 parameter and shows Lpt. When the tone is cleared, it restores the
        /// remembered parameter if Lpt is showing, and otherwise reconnects the current one. The
        /// form's active drop-down index is saved first and written back afterwards, so it is
        /// unchanged by the swap.
        /// </summary>
        internal void form_CursorChangedUpdatePanel2(object sender, DynamicForm.CursorArgs e) {
            string paramName = "Lpt";
            bool isToneSelected = e.isToneSelected;
            if (!form.IsViewerOpen) {
                int idd = form.ActiveDropDown;
                if (isToneSelected) {
                    IParameter[] prevParameters = new IParameter[1];
                    PreviousActiveLabelPanel2 = GetParameter(labelOnSecondPanel);
                    // Both branches end on Lpt, because the else case is reached only when the
                    // label already is Lpt.
                    if (labelOnSecondPanel != "Lpt") {
                        prevParameters[0] = GetParameter(paramName);
                    } else {
                        prevParameters[0] = GetParameter(labelOnSecondPanel);
                    }
                    // Here the first entry of availableParameters, not parameters[0], is reported
                    // as the parameter being replaced.
                    availableParameters.OnParameterChanged(availableParameters[0], prevParameters[0]);
                    ConnectToParameter(prevParameters);
                    CloseAll();
                } else {
                    IParameter[] prevParameters = new IParameter[1];
                    if (paramName == labelOnSecondPanel) {
                        // The remembered parameter is static and shared, so it holds whatever any
                        // instance stored last.
                        prevParameters[0] = PreviousActiveLabelPanel2;
                    } else {
                        prevParameters[0] = GetParameter(labelOnSecondPanel);
                    }
                    availableParameters.OnParameterChanged(availableParameters[0], prevParameters[0]);
                    ConnectToParameter(prevParameters);
                    CloseAll();
                }
                form.ActiveDropDown = idd;
            }
        }


        /// <summary>
        /// First-panel cursor handler: the same switch-and-restore scheme as
        /// form_CursorChangedUpdatePanel2, using Adjustment, the row-13 label and
        /// PreviousActiveLabel.
        /// </summary>
        internal void form_CursorChanged(object sender, DynamicForm.CursorArgs e) {
            string paramName = "Adjustment";
            bool isToneSelected = e.isToneSelected;
            if (!form.IsViewerOpen) {
                //display panel in DynamicForm
                int idd = form.ActiveDropDown;
                if (isToneSelected) {
                    IParameter[] prevParameters = new IParameter[1];
                    PreviousActiveLabel = GetParameter(currLabelonFirstPanel);
                    if (currLabelonFirstPanel != "Adjustment") {
                        prevParameters[0] = GetParameter(paramName);
                    } else {
                        prevParameters[0] = GetParameter(currLabelonFirstPanel);
                    }
                    availableParameters.OnParameterChanged(availableParameters[0], prevParameters[0]);
                    ConnectToParameter(prevParameters);
                    CloseAll();
                } else {
                    IParameter[] prevParameters = new IParameter[1];
                    if (paramName == currLabelonFirstPanel) {
                        prevParameters[0] = PreviousActiveLabel;
                    } else {
                        prevParameters[0] = GetParameter(currLabelonFirstPanel);
                    }
                    availableParameters.OnParameterChanged(availableParameters[0], prevParameters[0]);
                    ConnectToParameter(prevParameters);
                    CloseAll();
                }
                form.ActiveDropDown = idd;
            }
        }

        /// <summary>
        /// Viewer-open version of form_CursorChanged; it swaps the parameter in the same way, but
        /// without notifying availableParameters.
        /// </summary>
        internal void fftViewer_CursorChanged(object sender, DynamicForm.CursorArgs e) {
            string paramName = "Adjustment";
            bool isToneSelected = e.isToneSelected;
            if (form.IsViewerOpen) {
                //display panel in Special viewer
                int idd = form.ActiveDropDown;
                if (isToneSelected) {
                    IParameter[] prevParameters = new IParameter[1];
                    PreviousActiveLabel = GetParameter(currLabelonFirstPanel);
                    if (currLabelonFirstPanel != "Adjustment") {
                        prevParameters[0] = GetParameter(paramName);
                    } else {
                        prevParameters[0] = GetParameter(currLabelonFirstPanel);
                    }
                    ConnectToParameter(prevParameters);
                    CloseAll();
                } else {
                    IParameter[] prevParameters = new IParameter[1];
                    if (paramName == currLabelonFirstPanel) {
                        prevParameters[0] = PreviousActiveLabel;
                    } else {
                        prevParameters[0] = GetParameter(currLabelonFirstPanel);
                    }
                    ConnectToParameter(prevParameters);
                    CloseAll();
                }
                form.ActiveDropDown = idd;
            }
        }

        /// <summary>
        /// Backed by a static field, so all instances see the same previous label; the setter also
        /// writes form.ActiveFFTValueLabel.
        /// </summary>
        public IParameter PreviousActiveLabel {
            get { return previousActiveLabel; }
            set {
                previousActiveLabel = value;
                form.ActiveFFTValueLabel = value;
            }
        }

        /// <summary>
        /// Writes the same form property as PreviousActiveLabel, so form.ActiveFFTValueLabel holds
        /// whichever of the two was set last.
        /// </summary>
        public IParameter PreviousActiveLabelPanel2 {
            get { return previousActiveLabelPanel2; }
            set {
                previousActiveLabelPanel2 = value;
                form.ActiveFFTValueLabel = value;
            }
        }

        /// <summary>
        /// Unsubscribes every handler this class can add, disposes the DUALCHBA groups, detaches
        /// and disposes the panel, and resets the shared panelCount; the base Dispose in finally
        /// runs even if this cleanup throws.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (!disposed) {
                try {
                    lock (this) {
                        if (disposing) {
                            // These two handlers exist only when an XML-based constructor
                            // subscribed them, so removal is guarded by the flag set there.
                            if (connectedDateTimeFormat) {
                                GetParameter("DateTimeFormat").AfterChange -= new ParameterEventHandler(DateTimeFormat_AfterChange);
                                GetParameter("NoOfDecimals").AfterChange -= new ParameterEventHandler(NoOfDecimals_AfterChange);
                            }
                            if (availableParametersBABBBothCh != null) {
                                availableParametersBABBBothCh.Dispose();
                                availableParametersBABBBothCh = null;
                            }
                            if (availableParametersBABB != null) {
                                availableParametersBABB.Dispose();
                                availableParametersBABB = null;
                            }
                            // Removing a delegate that was never added has no effect, so all three
                            // form handlers are removed whatever this panel subscribed.
                            form.toneCursorSelected -= new DynamicForm.CursorEventHandler(this.form_CursorChanged);
                            form.toneCursorSelected -= new DynamicForm.CursorEventHandler(this.form_CursorChangedUpdatePanel2);
                            form.toneClicked -= new DynamicForm.CPBToneEventHandler(this.form_CPBToneSelected);
                            panel.ParamLabel.Click -= new EventHandler(labelParam_Click);
                            panel.SmileyClick -= new EventHandler(panel_SmileyClick);
                            model.Localization.RemoveAutoLocalization(this);
                            ((CppControl)parent).CppControls.Remove(panel);
                            panel.Dispose();
                            // Resetting the static counter means the next panel built through
                            // CreateValuePanel counts as the first again and gets the first-panel
                            // event wiring.
                            panelCount = 0;
                            panel = null;
                            parent = null;
                        }
                    }
                } finally {
                    base.Dispose(disposing);
                }
            }
        }

        /// <summary>
        /// Only index 0 has a label, which shows the parameter's localized name. A failure is
        /// traced and, in development builds, raised as InvalidOperationException; otherwise it is
        /// swallowed.
        /// </summary>
        public override void UpdateName(int index) {
            IParameter parameter = parameters[index];
            if (parameter == null) {
                return;
            }
            try {
                switch (index) {
                    case 0:
                        panel.ParamText = parameter.LocalName;
                        break;
                }
            } catch {
                string msg = "ValuePanelController.UpdateName: Parameter " + parameter.Name;
                DebugPrint.Trace(msg, true);
                if (isDevelopmentBuild) {
                    throw new InvalidOperationException(msg);
                }
            }
        }

        /// <summary>
        /// Only ToleranceWindow takes its text through this path; all other values are written by
        /// UpdateValue.
        /// </summary>
        public override void UpdateText(int index) {
            IParameter parameter = parameters[index];
            if (parameter == null) {
                return;
            }
            string msg = "";
            try {
                switch (index) {
                    case 0:
                        if (parameter.Name == "ToleranceWindow") {
                            panel.ValueText = parameter.Text();
                        }
                        break;
                }
            } catch {
                msg = "ValuePanelController.UpdateText: Parameter " + parameter.Name;
                DebugPrint.Trace(msg, true);
                if (isDevelopmentBuild) {
                    throw new InvalidOperationException(msg);
                }
            }
        }

        /// <summary>
        /// Lets callers switch the panel style, such as the tolerance style, after construction.
        /// </summary>
        public void ApplyToleranceStyle(ElementClass newElementClass) {
            panel.ElementClass = newElementClass;
        }

        /// <summary>
        /// Renders one connected entry. Index 0 formats the main value by data type, unit and panel
        /// size. Index 1 reacts to ResultSelector and index 2 to BAFunction. Any exception is
        /// traced and rethrown as InvalidOperationException only in development builds.
        /// </summary>
        public override void UpdateValue(int index) {
            IParameter parameter = parameters[index];
            try {
                switch (index) {
                    case 0:
                        // A missing, undefined or disabled main parameter shows the localized
                        // undefined text. SI groups, recognized by an enum name starting with SI
                        // in any case, use the SI setter instead.
                        if (parameter == null || parameter.Undefined || !parameter.Enabled) {
                            //special SI case to treat Undefined differently
                            bool isSI = false;
                            EParameterGroup parGr = EParameterGroup.None;
                            if (parameter != null && parameter.UserObject != null) {
                                parGr = ((UserObject)parameter.UserObject).ParameterGroup;
                                string nameGrp = parGr.ToString();
                                isSI = nameGrp.Substring(0, 2).ToUpper() == "SI";
                            }
                            if (isSI) {
                                panel.SetSIValueAndStatus(model.Localization.GetString("GUI.Undefined"), -1, CppExternal.StatusCategory.green);
                            } else {
                                panel.ValueText = model.Localization.GetString("GUI.Undefined");
                                if (panel.SmileyInUse) {
                                    // -32768 is short.MinValue, the same value the Int16 branch
                                    // below treats as undefined.
                                    panel.SetValueAndStatus(-32768, CppExternal.StatusCategory.green);
                                }
                            }
                        } else {
                            bool isSI = false;
                            EParameterGroup parGr = EParameterGroup.None;
                            if (parameter.UserObject != null) {
                                parGr = ((UserObject)parameter.UserObject).ParameterGroup;
                                string nameGrp = parGr.ToString();
                                isSI = nameGrp.Substring(0, 2).ToUpper() == "SI";
                            }
                            // SI values are stored as hundredths in Int16. Rank 0 holds the value
                            // alone; rank 1 holds an array with the value and a status word, whose
                            // 4096 bit decides limitOut 1 or 0. Example: 1234 with one decimal
                            // shows 12.3.
                            if (isSI) {
                                // Hack to have SI tolerance status colors in GUI
                                CppExternal.StatusCategory status = CppExternal.StatusCategory.green;
                                short limitOut = -1;
                                string siValue = model.Localization.GetString("GUI.Undefined");

                                // Non-Int16 SI parameters keep the undefined text, limitOut -1 and
                                // green status.
                                if (parameter.DataType == ParameterDataType.Int16) {
                                    short pVal = -32768;
                                    switch (parameter.Rank) {
                                        case 0:
                                            if (!parameter.Undefined) {
                                                pVal = parameter.ValueInt16;
                                            }
                                            break;
                                        case 1:{
                                                if (!parameter.Undefined) {
                                                    pVal = ((short[])parameter.Value)[0];
                                                    short resStat = ((short[])parameter.Value)[1];
                                                    if ((resStat & 4096) == 0)
                                                        limitOut = 0;
                                                    else
                                                        limitOut = 1;
                                                }
                                                break;
                                            }
                                    }
                                    // The value still at -32768 means nothing was read, so the
                                    // undefined text stays.
                                    if (pVal != -32768) {
                                        string format = "f" + NoOfDecimals.ToString();
                                        siValue = (pVal / 100.0f).ToString(format, Thread.CurrentThread.CurrentCulture);

                                        // Parameters in the Mask group keep green status; others
                                        // take it from their SI status parameter when that
                                        // parameter is defined.
                                        if ((int)EParameterGroup.Mask != (int)parGr) {
                                            IParameter SIStatus = SIStatusParameter(parameter);
                                            if ((SIStatus != null) && (!SIStatus.Undefined)) {
                                                status = EvaluateSIStatus((ushort)SIStatus.ValueInt16);
                                            }
                                        }
                                    }
                                }
                                panel.SetSIValueAndStatus(siValue, limitOut, status);
                                // end hack 
                            } else if (parameter.DataType == ParameterDataType.DateTimeZone) {
                                // Zoned times pass the fraction flag, so a Total result selection
                                // can show sub-second time.
                                panel.ValueText = form.PreferencesParameters.DateTimeFormat.Format((DateTimeZone)parameter.Value, false, showFractionOfSecondInCursorTime);
                            } else if (parameter.DataType == ParameterDataType.DateTime) {
                                panel.ValueText = form.PreferencesParameters.DateTimeFormat.Format(parameter.ValueDateTime, false);
                            } else if (parameter.DataType == ParameterDataType.TimeSpan) {
                                // Averaging times show days only when they are nonzero, then
                                // hh:mm:ss.fff. Example: 1 day 2 h 3 min 4 s 5 ms becomes
                                // 1.02:03:04.005.
                                if (parameter.Name == "CurrentAverageTime" || parameter.Name == "TotalAveragingTimeDisplay") {
                                    StringBuilder strB = null;
                                    TimeSpan dT;
                                    dT = parameter.ValueTimeSpan;
                                    if (strB != null) {
                                        strB.Remove(0, strB.Length);
                                    } else {
                                        strB = new StringBuilder(null, 20);
                                    }
                                    if (dT.Days != 0) {
                                        strB.Append(dT.Days.ToString());
                                        strB.Append(".");
                                    }
                                    strB.Append(dT.Hours.ToString("0#"));
                                    strB.Append(":");
                                    strB.Append(dT.Minutes.ToString("0#"));
                                    strB.Append(":");
                                    strB.Append(dT.Seconds.ToString("0#"));
                                    strB.Append(".");
                                    strB.Append(dT.Milliseconds.ToString("00#"));
                                    panel.ValueText = strB.ToString();
                                } else {                                     
                                    // Other time spans use hh:mm:ss with days only when they are
                                    // positive, plus tenths when the fraction flag is set.
                                    // Example: 01:02:03.456 with flag on and decimal point "."
                                    // becomes 01:02:03.4.
                                    TimeSpan currentTime = parameter.ValueTimeSpan;
                                    if (strB == null) {
                                        strB = new StringBuilder(null, 16);
                                    } else {
                                        strB.Remove(0, strB.Length);
                                    }
                                    if (currentTime.Days > 0) {
                                        strB.Append(currentTime.Days.ToString() + '.');
                                    }
                                    strB.Append(currentTime.Hours.ToString("00:"));
                                    strB.Append(currentTime.Minutes.ToString("00:"));
                                    strB.Append(currentTime.Seconds.ToString("00"));
                                    if (showFractionOfSecondInCursorTime) {
                                        strB.Append(model.SystemParameters["DecimalPoint"].ValueString + (currentTime.Milliseconds / 100).ToString());
                                    }
                                    panel.ValueText = strB.ToString();
                                }
                            } else if (parameter.DataType == ParameterDataType.Enum) {
                                // Tolerance result enums show a separate colored field. The three
                                // limit results mark it set and use their own background, Passed
                                // and None take the label background, and other values leave the
                                // field text unchanged.
                                if (parameter.Name.Contains("ToleranceResult") || parameter.Name.Contains("Momentory_Exceedence") || 
                                    parameter.Name.Contains("Tolerance_Persistent_Exceedence")) {
                                    panel.ToleranceParamValueVisible = true;
                                    panel.ToleranceParamValueForeColor = ToleranceValuePanelStyle.toleranceForeColor;
                                    switch ((ToleranceResult)parameter.Value) {
                                        case ToleranceResult.AboveLimit:
                                            panel.ToleranceParamValueText = model.Localization.GetString("ToleranceResult.Enum.AboveLimit");
                                            panel.ToleranceParamValueSet = true;
                                            panel.ToleranceParamValueBackColor = ToleranceValuePanelStyle.aboveLimitColor;
                                            break;
                                        case ToleranceResult.BelowLimit:
                                            panel.ToleranceParamValueText = model.Localization.GetString("ToleranceResult.Enum.BelowLimit");
                                            panel.ToleranceParamValueSet = true;
                                            panel.ToleranceParamValueBackColor = ToleranceValuePanelStyle.belowLimitColor;
                                            break;
                                        case ToleranceResult.BeyondLimits:
                                            panel.ToleranceParamValueText = model.Localization.GetString("ToleranceResult.Enum.BeyondLimits");
                                            panel.ToleranceParamValueSet = true;
                                            panel.ToleranceParamValueBackColor = ToleranceValuePanelStyle.beyondLimitColor;
                                            break;
                                        case ToleranceResult.Passed:
                                            panel.ToleranceParamValueText = model.Localization.GetString("ToleranceResult.Enum.Passed");
                                            panel.ToleranceParamValueBackColor = panel.ParamLabel.BackColor;
                                            break;
                                        case ToleranceResult.None:
                                            panel.ToleranceParamValueText = model.Localization.GetString("ToleranceResult.Enum.None");
                                            panel.ToleranceParamValueBackColor = panel.ParamLabel.BackColor;
                                            break;
                                    }
                                } else {
                                    panel.ValueText = model.Localization.GetString(parameter.ValueInt32.ToString());
                                    // Other enums show the parameter's own text passed through the
                                    // localization lookup.
                                    panel.ValueText = model.Localization.GetString(parameter.Text());
                                }
                            } else if (parameter.DataType == ParameterDataType.Single) {
                                    // float.MinValue marks an undefined single value; otherwise
                                    // decimals follow size: 0 for Normal, 1 for Large,
                                    // NoOfDecimals for any other size.
                                    if (parameter.ValueSingle == float.MinValue) {
                                        panel.ValueText = model.Localization.GetString("GUI.Undefined");
                                    } else {
                                        string format;
                                        if (panel.PanelSize == CppValuePanel.PanelSizes.Normal) {
                                            format = "f0";
                                        } else if (panel.PanelSize == CppValuePanel.PanelSizes.Large) {
                                            format = "f1";
                                        } else {
                                            format = "f" + NoOfDecimals.ToString();
                                        }
                                        panel.ValueText = parameter.Text(format);
                                    }
                            } else if (parameter.DataType == ParameterDataType.Double) {
                                // A ToleranceWindow whose output unit is not % and equals its base
                                // unit is written as undefined here before the chain below runs.
                                if (parameter.Name == "ToleranceWindow" && parameter.UnitOutput.UnitText != "%" && parameter.Unit == parameter.UnitOutput) {
                                    panel.ValueText = model.Localization.GetString("GUI.Undefined");
                                }
                                if (parameter.ValueDouble == double.MinValue) {
                                    panel.ValueText = model.Localization.GetString("GUI.Undefined");
                                } else if (parameter.Name == "NRDecisiveBand" || parameter.Name == "NCDecisiveBand") {
                                    double value = 0.0;
                                    value = parameter.ValueDouble;
                                    string format;
                                    string descrval;
                                    if (value < 0.001) {
                                        descrval = "u";
                                        value *= 1e6;
                                    } else if (value < 1.0) {
                                        descrval = "m";
                                        value *= 1000;
                                    } else if (value < 1000.0) {
                                        descrval = "";
                                    } else if (value < 1.0e6) {
                                        descrval = "k";
                                        value /= 1000;
                                    } else {
                                        descrval = "M";
                                        value /= 1.0e6;
                                    }
                                    format = "f0";
                                    if (panel.PanelSize == CppValuePanel.PanelSizes.Large) {
                                        panel.UnitText = parameter.UnitOutput.UnitText;
                                        panel.ValueText = value.ToString(format) + descrval;
                                    } else {
                                        panel.UnitText = descrval + parameter.UnitOutput.UnitText;
                                        panel.ValueText = value.ToString(format);
                                    }
                                } else if (parameter.UserObject != null && ((UserObject)parameter.UserObject).DisplayType == EDisplayType.Count) {
                                    string format;
                                    if (panel.PanelSize == CppValuePanel.PanelSizes.Normal) {
                                        format = "f0";
                                    } else {
                                        format = "f1";
                                    }
                                    panel.ValueText = parameter.Text(format);
                                } else {
                                    double value = 0.0;
                                    UnitsPrefix up = new UnitsPrefix();
                                    string format = "f0";
                                    // A UserObject asking for other than one digit after the
                                    // decimal has its text parsed and rounded to that many digits;
                                    // the format chosen later does not apply, because the value is
                                    // printed without one.
                                    if ((parameter.UserObject != null) && ((parameter.UserObject is UserObject)) && ((UserObject)parameter.UserObject).DigitsAfterDecimal != 1) { //Decimal numbers in "User.xml."
                                            value = (Double)Math.Round(double.Parse(parameter.Text(), numberFormatInfo), ((UserObject)parameter.UserObject).DigitsAfterDecimal);
                                        } else {
                                        if (panel.PanelSize == CppValuePanel.PanelSizes.Normal) {
                                            format = "f0";
                                        } else if (panel.PanelSize == CppValuePanel.PanelSizes.Large) {
                                            format = "f1";
                                        } else {
                                            // RPM decimals depend on the count of characters
                                            // before the decimal separator. Example: Proc_LRPM
                                            // text 123.456 has 3, so f2 gives 123.46; Proc_IRPM
                                            // and TW_RPM use one decimal fewer, and 5 or more
                                            // characters give f0.
                                            if (parameter.Name == "Proc_LRPM" || parameter.Name == "Proc_IRPM" || parameter.Name.Contains("TW_RPM")) {
                                                char[] toleranceTWRPM = numberFormatInfo.NumberDecimalSeparator.ToCharArray();
                                                string[] printPointTolerance = parameter.Text().Split(toleranceTWRPM);
                                                int printpoint = printPointTolerance[0].Length == 0 ? printPointTolerance[0].Length : printPointTolerance[0].Length;
                                                switch (printpoint) {
                                                    case 1:
                                                        format = (parameter.Name == "Proc_IRPM" || parameter.Name.Contains("TW_RPM")) ? "f3" : "f4";
                                                        break;
                                                    case 2:
                                                        format = (parameter.Name == "Proc_IRPM" || parameter.Name.Contains("TW_RPM")) ? "f2" : "f3";
                                                        break;
                                                    case 3:
                                                        format = (parameter.Name == "Proc_IRPM" || parameter.Name.Contains("TW_RPM")) ? "f1" : "f2";
                                                        break;
                                                    case 4:
                                                        format = (parameter.Name == "Proc_IRPM" || parameter.Name.Contains("TW_RPM")) ? "f0" : "f1";
                                                        break;
                                                    default:
                                                        format = "f0";
                                                        break;
                                                }
                                            } else { 
                                                format = "f" + NoOfDecimals.ToString();
                                            }
                                        }
                                        if (parameter.Name == "ToleranceWindow") {
                                            // The parsed text keeps every digit the parameter
                                            // offers, so the format chosen above alone decides the
                                            // rounding.
                                            value = double.Parse(parameter.Text(), numberFormatInfo);
                                        } else {
                                            value = double.Parse(parameter.Text(), numberFormatInfo); //retrieving the value with maximun decimal digits.
                                        }
                                    }
                                    // Pa²h values use the same prefix steps as the decisive bands,
                                    // but the prefix is always appended to the value text with the
                                    // chosen format.
                                    if (parameter.Unit == ModelUnits.UnitPa2h) {
                                        string descrval;
                                        if (value < 0.001) {
                                            descrval = "u";
                                            value *= 1e6;
                                        } else if (value < 1.0) {
                                            descrval = "m";
                                            value *= 1000;
                                        } else if (value < 1000.0) {
                                            descrval = "";
                                        } else if (value < 1.0e6) {
                                            descrval = "k";
                                            value /= 1000;
                                        } else {
                                            descrval = "M";
                                            value /= 1.0e6;
                                        }
                                        panel.ValueText = value.ToString(format) + descrval;
                                    } else if (parameter.UnitOutput != null && IsAffixSupported(parameter.UnitOutput.UnitText)) {
                                        string unitSuffix = "";
                                        string uVal = "";

                                        if (value != 0) {
                                            uVal = up.AppendUnit(value, up.precision, FormatType.Eng);
                                        }
                                        unitSuffix = parameter.UnitOutput.UnitText;
                                        if (panel.PanelSize == CppValuePanel.PanelSizes.Large) {
                                            panel.UnitText = unitSuffix;
                                            panel.ValueText = up.ValueToPrefixUnitsValue(value, up.precision, FormatType.Eng).ToString() + uVal;
                                        } else {
                                            panel.UnitText = uVal + unitSuffix;
                                            panel.ValueText = up.ValueToPrefixUnitsValue(value, up.precision, FormatType.Eng).ToString();
                                        }
                                    } else if ((parameter.UserObject != null) && ((parameter.UserObject is UserObject)) && ((UserObject)parameter.UserObject).DigitsAfterDecimal != 1) {
                                        panel.ValueText = value.ToString(numberFormatInfo);
                                    } else {
                                        panel.ValueText = value.ToString(format, numberFormatInfo); //change to 1 decimal only in display panel
                                    }
                               }
                            } else if (parameter.DataType == ParameterDataType.Int32) {
                                // int.MinValue marks an undefined Int32 value.
                                if (parameter.ValueInt32 == int.MinValue) {
                                    panel.ValueText = model.Localization.GetString("GUI.Undefined");
                                } else if (parameter.Name == "CurrentAverageNumber") {
                                    panel.ValueText = parameter.Value.ToString();
                                    if ((int)parameter.Value >= model.SetupParameters["NumberOfAverageSpectra"].ValueInt32 && (AveragingType)model.SetupParameters["AveragingType"].Value == AveragingType.Linear) {
                                        panel.ValueText = " >" + parameter.Value.ToString();
                                    }
                                } else {
                                    string format;
                                    // Only hundredth-percent values follow the size-based
                                    // decimals; other Int32 values show whole numbers.
                                    if (parameter.Unit == ModelUnits.UnitPercent100) {
                                        if (panel.PanelSize == CppValuePanel.PanelSizes.Normal) {
                                            format = "f0";
                                        } else if (panel.PanelSize == CppValuePanel.PanelSizes.Large) {
                                            format = "f1";
                                        } else {
                                            format = "f" + NoOfDecimals.ToString();
                                        }
                                    } else {
                                        format = "f0";
                                    }
                                    panel.ValueText = parameter.Text(format);
                                }
                            } else if (parameter.DataType == ParameterDataType.Int16) {
                                // With the smiley in use, the raw Int16 goes to the panel together
                                // with a status taken from the matching CEPR status parameter;
                                // names outside the switch stay green.
                                if (panel.SmileyInUse) {
                                    CppExternal.StatusCategory status = CppExternal.StatusCategory.green;
                                    // Special case CEPR statusparameters are named different
                                    switch (parameters[0].Name) {
                                        case "T20Average":
                                            status = EvaluateRTStatus((uint)GetParameter("T20StatusAverage").ValueInt32);
                                            break;
                                        case "T30Average":
                                            status = EvaluateRTStatus((uint)GetParameter("T30StatusAverage").ValueInt32);
                                            break;
                                        case "EDTAverage":
                                            status = EvaluateRTStatus((uint)GetParameter("EDTStatusAverage").ValueInt32);
                                            break;
                                        case "T20RoomAverageAverage":
                                            status = EvaluateRTStatus((uint)GetParameter("T20RoomAverageStatusAverage").ValueInt32);
                                            break;
                                        case "T30RoomAverageAverage":
                                            status = EvaluateRTStatus((uint)GetParameter("T30RoomAverageStatusAverage").ValueInt32);
                                            break;
                                        case "EDTRoomAverageAverage":
                                            status = EvaluateRTStatus((uint)GetParameter("EDTRoomAverageStatusAverage").ValueInt32);
                                            break;
                                    }
                                    panel.SetValueAndStatus(parameter.ValueInt16, status);
                                } else if (parameter.ValueInt16 == -32768) {
                                    panel.ValueText = model.Localization.GetString("GUI.Undefined");
                                } else  {
                                    string format;
                                    // Hundredth-dB values follow the size-based decimals; other
                                    // Int16 values show whole numbers.
                                    if (parameter.Unit == ModelUnits.UnitdB100) {
                                        if (panel.PanelSize == CppValuePanel.PanelSizes.Normal) {
                                            format = "f0";
                                        } else if (panel.PanelSize == CppValuePanel.PanelSizes.Large) {
                                            format = "f1";
                                        } else {
                                            format = "f" + NoOfDecimals.ToString();
                                        }
                                    } else {
                                        format = "f0";
                                    }
                                    panel.ValueText = parameter.Text(format);
                                    // For affix units the text just written is replaced by the
                                    // prefix-scaled value, with the prefix split between value and
                                    // unit as above.
                                    if (parameter.UnitOutput != null && IsAffixSupported(parameter.UnitOutput.UnitText)) {
                                        double value = 0.0;
                                        UnitsPrefix up = new UnitsPrefix();
                                        value = double.Parse(parameter.Text(), numberFormatInfo);
                                        string unitSuffix = "";
                                        string uVal = "";
                                        
                                        if (value != 0) {
                                            uVal = up.AppendUnit(value, up.precision, FormatType.Eng);
                                        }
                                        unitSuffix = parameter.UnitOutput.UnitText;
                                        if (panel.PanelSize == CppValuePanel.PanelSizes.Large) {
                                            panel.UnitText = unitSuffix;
                                            panel.ValueText = up.ValueToPrefixUnitsValue(value, up.precision, FormatType.Eng).ToString() + uVal;
                                        } else {
                                            panel.UnitText = uVal + unitSuffix;
                                            panel.ValueText = up.ValueToPrefixUnitsValue(value, up.precision, FormatType.Eng).ToString();
                                        }
                                    }
                                }
                            } else if (parameter.DataType == ParameterDataType.String) {
                                panel.ValueText = parameter.ValueString;
                            }
                        }
                        //Save presented label for CursorChanged event
                        if (parameter != null) {
                            switch (panel.Row) {
                                case 11:
                                    labelOnFirstPanelInViewer = parameter.Name;
                                    break;
                                case 13:
                                    currLabelonFirstPanel = parameter.Name;
                                    break;
                                case 14:
                                    labelOnSecondPanel = parameter.Name;
                                    break;
                            }
                        }
                        break;
                    case 1:
                        // ResultSelector set to Total turns the fraction display on; index 0 is
                        // then redrawn so the time format follows at once.
                        if (parameter != null && model.SetupParameters["ResultSelector"] != null) {
                            showFractionOfSecondInCursorTime = (OutputParameterGroupIndex)parameter.Value == OutputParameterGroupIndex.Total;
                        }
                        UpdateValue(0);
                        break;
                    case 2:
                        // BAFunction picks the group that matches ChannelUsed. If the main name is
                        // missing from that group, the text after the first dash is dropped, and
                        // -Ch1 is added when that text was empty. Example: Lx-Ch2 becomes Lx, and
                        // Lx- becomes Lx-Ch1. A name without a dash fails at split[1] and ends in
                        // the catch below.
                        if (parameter != null && !parameter.Undefined && parameter.Enabled) {
                            //Fix Alarm Balanced Tuner
                            if ((ChannelUsed)model.SetupParameters["ChannelUsed"].Value == ChannelUsed.BothChannels) {
                                availableParameters = availableParametersBABBBothCh;
                                } else {
                                availableParameters = availableParametersBABB;
                            }
                            if (!availableParameters.Exist(GetParameter(parameterNames[0]))) {
                                string[] split = parameterNames[0].Split(new Char[] { '-' });
                                string newValue = split[0];
                                string nameValue = split[1];
                                if (nameValue == "") {
                                    newValue = newValue + "-Ch1";
                                }
                                // The AfterChange handler moves from the old parameter to the new
                                // one, so only the new one triggers redraws.
                                parameters[0].AfterChange -= new ParameterEventHandler(this.Parameter_AfterChange);
                                parameterNames[0] = newValue;
                                parameters[0] = GetParameter(parameterNames[0]);
                                parameters[0].AfterChange += new ParameterEventHandler(this.Parameter_AfterChange);
                                UpdateName(0);
                            }
                        }
                        break;
                }
            } catch {
                string errMsgObjPart = "ValPCtrl." + UV + colon + parameter.Name;
                string msg = "ValuePanelController.UpdateValue: Parameter " + errMsgObjPart;
                DebugPrint.Trace(msg, true);
                if (isDevelopmentBuild) {
                    throw new InvalidOperationException(msg);
                }
            }
        }

        /// <summary>
        /// Date and time types show no unit, and other types show the output unit or nothing.
        /// UpdateValue then runs because several value formats rewrite UnitText with a prefix.
        /// </summary>
        public override void UpdateUnit(int index) {
            IParameter parameter = parameters[index];
            if (parameter == null) {
                return;
            }
            string msg = "";
            try {
                switch (index) {
                    case 0:
                        if (parameter.DataType == ParameterDataType.DateTime || parameter.DataType == ParameterDataType.DateTimeZone ||
                            parameter.DataType == ParameterDataType.TimeSpan) {
                            panel.UnitText = "";
                        } else {
                            if (parameter.UnitOutput != null) {
                                panel.UnitText = parameter.UnitOutput.UnitText;
                            } else {
                                panel.UnitText = "";
                            }
                        }
                        UpdateValue(index);
                        break;
                }
            } catch {
                msg = "ValPCtrl." + UU + colon + parameter.Name;
                DebugPrint.Trace(msg, true);
                if (isDevelopmentBuild) {
                    throw new InvalidOperationException(msg);
                }
            }
        }

        /// <summary>
        /// Only marks index 0 as undefined when it is missing, undefined or disabled; becoming
        /// enabled writes nothing here.
        /// </summary>
        public override void UpdateEnabled(int index) {
            IParameter parameter = parameters[index];
            string msg = "";
            try {
                switch (index) {
                    case 0:
                        if (parameter == null || parameter.Undefined || !parameter.Enabled) {
                            panel.ValueText = model.Localization.GetString("GUI.Undefined");
                        }
                        break;
                }
            } catch {
                msg = "ValPCtrl." + UEn + colon + parameter.Name;
                DebugPrint.Trace(msg, true);
                if (isDevelopmentBuild) {
                    throw new InvalidOperationException(msg);
                }
            }
        }

        /// <summary>
        /// Marks the label active and opens the parameter choice at the label's position; the label
        /// width is passed only for Normal panels and 0 otherwise.
        /// </summary>
        public void labelParam_Click(object sender, EventArgs e) {
            CppControl labelParam = (CppControl)sender;
            labelParam.IsActive = true;
            int parameterWidth = 0;
            if (panel.PanelSize == CppValuePanel.PanelSizes.Normal) {
                parameterWidth = labelParam.Width;
            }
            ShowParameters(labelParam.GlobalLocation, parameterWidth, parameters[0]);
        }

        /// <summary>
        /// Adds the CEPR status pairing before the base class connects. A matching name replaces
        /// the arrays with two entries, the name and its status parameter, and turns the smiley on.
        /// Other names turn the smiley off, except on SI templates. Tolerance names that
        /// HasSetupChanged filters are swapped for the no-parameter name.
        /// </summary>
        public override void Connect() {
            string parameter = parameterNames[0];
            string parameterSMstatus = string.Empty;
            switch (parameter) { // Special case CEPR statusparameters are named different
                case "T20Average":
                    parameterSMstatus = "T20StatusAverage";
                    break;
                case "T30Average":
                    parameterSMstatus = "T30StatusAverage";
                    break;
                case "EDTAverage":
                    parameterSMstatus = "EDTStatusAverage";
                    break;
                case "T20RoomAverageAverage":
                    parameterSMstatus = "T20RoomAverageStatusAverage";
                    break;
                case "T30RoomAverageAverage":
                    parameterSMstatus = "T30RoomAverageStatusAverage";
                    break;
                case "EDTRoomAverageAverage":
                    parameterSMstatus = "EDTRoomAverageStatusAverage";
                    break;
            }
            if (parameterSMstatus != string.Empty) {
                panel.SmileyInUse = true;
                // The new two-entry arrays replace any ResultSelector or BAFunction entry set up
                // earlier.
                parameterNames = new string[2];
                parameterNames[0] = parameter;
                parameterNames[1] = parameterSMstatus;
                parameters = new IParameter[2];
            }
            else if (model.TemplateModel.TemplateTypeName != "SI") {
                panel.SmileyInUse = false;
            }

            int length = parameterNames.Length;
            for (int i = 0; i < length; i++) {
                if (HasSetupChanged(parameterNames[i])) {
                    availableParameters.OnParameterChanged(GetParameter(parameterNames[i]), GetParameter(noParameterName));
                    parameterNames[i] = noParameterName;
                }
            }
            //Should be hidden as soon as connected is made it is changed if required
            panel.ToleranceParamValueVisible = false;
            panel.ToleranceParamValueSet = false;
            base.Connect();
        }

        /// <summary>
        /// For FFT only, it derives the band suffix from a tolerance name and reports true when
        /// that band's check is Off or its value is Peak. Example: TOTAL_RMS3 gives 3, so
        /// ToleranceCheck3 and ToleranceValue3 are read; other templates and names give false.
        /// </summary>
        protected bool HasSetupChanged(string param)
        {
            bool result = false;
            if (model.TemplateModel.TemplateTypeName == "FFT") {
                string name = null;
                if (param.Contains("TOTAL_RMS")) {
                    name = param.Substring(9);
                } else if (param.Contains("MAX_RMS")) {
                    name = param.Substring(7);
                } else if (param.Contains("TW_RPM") || param.Contains("TW_LAF")) {
                    name = param.Substring(6);
                }

                if (name != null) {
                    ToleranceCheck toleranceCheckEnabled = ToleranceCheck.On;
                    ToleranceValue toleranceValueResult = ToleranceValue.Sum;
                    toleranceCheckEnabled = (ToleranceCheck)model.SetupParameters["ToleranceCheck" + name].Value;
                    toleranceValueResult = (ToleranceValue)model.SetupParameters["ToleranceValue" + name].Value;

                    if (toleranceCheckEnabled == ToleranceCheck.Off || toleranceValueResult == ToleranceValue.Peak) {
                        result = true;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Applies a confirmed drop-down choice: a Command is run and nothing else happens. Any
        /// other object becomes the new main parameter: it arrives as an IParameter when
        /// ActiveDropDown is nonzero and as a name string otherwise. Helper entries are carried
        /// over, the row label is recorded and the panel reconnects.
        /// </summary>
        protected override void SelectedItem(bool ok) {
            base.SelectedItem(ok);
            if (ok) {
                if (dropDownSelectedObject != null && dropDownSelectedObject is Command) {
                    Command command = (Command)dropDownSelectedObject;
                    if (command != null) {
                        command();
                        return;
                    }
                } else if (dropDownSelectedObject != null) {
                    IParameter[] prevParameters;
                    if (form.ActiveDropDown != 0) {
                        // In this branch only index 1 is copied, and the last entry of
                        // availableParameters is reported as the parameter being replaced, before
                        // CloseAll.
                        prevParameters = new IParameter[parameters.Length];
                        if (parameters.Length > 1) {
                            prevParameters[1] = parameters[1];
                        }
                        prevParameters[0] = (IParameter)dropDownSelectedObject;
                        if (panel.Row == 13 && prevParameters[0] != null) {
                            currLabelonFirstPanel = prevParameters[0].Name;
                        }
                        if (panel.Row == 14 && prevParameters[0] != null) {
                            labelOnSecondPanel = prevParameters[0].Name;
                        }

                        availableParameters.OnParameterChanged(availableParameters[availableParameters.Count - 1], prevParameters[0]);
                        ConnectToParameter(prevParameters);
                        CloseAll();
                    } else {
                        // Here indices 1 and 2 are both kept, the current main parameter is
                        // reported as replaced, and the selection ends with Closed instead of
                        // CloseAll.
                        prevParameters = new IParameter[parameters.Length];
                        prevParameters[0] = GetParameter((string)dropDownSelectedObject);

                        if (parameters.Length > 1) {
                            prevParameters[1] = parameters[1];
                        }
                        
                        if (parameters.Length > 2) {
                            prevParameters[2] = parameters[2];
                        }
                        if (panel.Row == 13 && prevParameters[0] != null) {
                            currLabelonFirstPanel = prevParameters[0].Name;
                        }
                        if (panel.Row == 14 && prevParameters[0] != null) {
                            labelOnSecondPanel = prevParameters[0].Name;
                        }
                        availableParameters.OnParameterChanged(parameters[0], prevParameters[0]);
                        ConnectToParameter(prevParameters);
                        Closed();
                    }
                }
            }
        }

        /// <summary>
        /// Reads one child element of ValuePanel. Location goes through ParseLocation, and Size
        /// maps ExtraLarge to Large and ExtraExtraLarge to Normal while ignoring unknown values.
        /// Parameter builds the array layout, ParameterGroup picks availableParameters, and any
        /// other element is discarded.
        /// </summary>
        protected override void ParseElement(BKXmlTextReader xmlReader) {
            string xmlNodeName = xmlReader.Name;
            switch (xmlNodeName) {
                case "Location":
                    xmlReader.Read();
                    if (xmlReader.NodeType == XmlNodeType.Text) {
                        string parameterLocation = xmlReader.Value;
                        ParseLocation(parameterLocation, panel, parent);
                    }
                    break;
                case "Size":
                    xmlReader.Read();
                    if (xmlReader.NodeType == XmlNodeType.Text) {
                        string parameterSize = xmlReader.Value;
                        switch (parameterSize) {
                            case "Normal":
                                PanelSize = CppValuePanel.PanelSizes.Normal;
                                break;
                            case "Large":
                                PanelSize = CppValuePanel.PanelSizes.Large;
                                break;
                            case "ExtraLarge":
                                PanelSize = CppValuePanel.PanelSizes.Large;
                                break;
                            case "ExtraExtraLarge":
                                PanelSize = CppValuePanel.PanelSizes.Normal;
                                break;
                        }
                    }
                    break;
                case "Parameter":
                    xmlReader.Read();
                    if (xmlReader.NodeType == XmlNodeType.Text) {
                        // This is the same layout choice as in Initialize, but a simple panel
                        // always gets one entry.
                        if (model.SetupParameters["ResultSelector"] != null && !simplePanel) {
                            parameterNames = new string[2];
                            parameters = new IParameter[2];
                            parameterNames[0] = xmlReader.Value;
                            parameterNames[1] = "ResultSelector";
                        } else if (model.TemplateModel.TemplateTypeName == "DUALCHBA" && !simplePanel) {
                            parameterNames = new string[3];
                            parameters = new IParameter[3];
                            parameterNames[0] = xmlReader.Value;
                            parameterNames[1] = noParameterName;
                            parameterNames[2] = "BAFunction";
                        } else {
                            parameterNames = new string[1];
                            parameters = new IParameter[1];
                            parameterNames[0] = xmlReader.Value;
                        }
                    }
                    break;
                case "ParameterGroup":
                    xmlReader.Read();
                    if (xmlReader.NodeType == XmlNodeType.Text) {
                        parameterGroup = xmlReader.Value;
                        // Every group with a matching name becomes availableParameters and is
                        // marked InUse, so with duplicate names the last one wins.
                        for (int parGr = 0, parGrCount = parameterGroups.Count; parGr < parGrCount; parGr++) {
                            if (((UserInterfaceParameterCollection)parameterGroups[parGr]).Name == parameterGroup) {
                                availableParameters = (UserInterfaceParameterCollection)parameterGroups[parGr];
                                availableParameters.InUse = true;
                            }
                        }
                    }
                    break;
                default:
                    DiscardTag(xmlReader, xmlNodeName);
                    break;
            }
        }

        /// <summary>
        /// Writes the elements ParseElement reads: Location as column,row, Size as the enum name,
        /// Parameter as the resolved parameter's name, and ParameterGroup only when set.
        /// </summary>
        public override void BKXmlSerialize(XmlTextWriter xmlTextWriter) {
            xmlTextWriter.WriteStartElement("ValuePanel");
            xmlTextWriter.WriteStartElement("Location");
            xmlTextWriter.WriteString(panel.Column.ToString() + "," + panel.Row.ToString());
            xmlTextWriter.WriteEndElement();
            xmlTextWriter.WriteStartElement("Size");
            xmlTextWriter.WriteString(panel.PanelSize.ToString());
            xmlTextWriter.WriteEndElement();
            xmlTextWriter.WriteStartElement("Parameter");
            xmlTextWriter.WriteString(GetParameter(parameterNames[0]).Name);
            xmlTextWriter.WriteEndElement();
            if (parameterGroup != null && parameterGroup.Length > 0) {
                xmlTextWriter.WriteStartElement("ParameterGroup");
                xmlTextWriter.WriteString(parameterGroup);
                xmlTextWriter.WriteEndElement();
            }
            xmlTextWriter.WriteEndElement();
        }

        /// <summary>
        /// For FFT it rebuilds the filter table over tolerance bands 1 to 10, adding the four
        /// parameter names of each band whose check is Off or whose value is Peak. Example: band 4
        /// Off adds TOTAL_RMS4, MAX_RMS4, TW_RPM4 and TW_LAF4.
        /// </summary>
        protected override void FilterOutputParameters() {
            if (model.TemplateModel.TemplateTypeName == "FFT") {
                if (conditionalFilterParameterList != null) {
                    conditionalFilterParameterList = null;
                }
                conditionalFilterParameterList = new Hashtable();
                // Tolerance parameters are dependent of SetUp Tolerance check, and SetUp Tolerance value (display in client defined window)
                for (short i = 1; i <= 10; i++) {
                    ToleranceCheck toleranceCheckEnabled = (ToleranceCheck)model.SetupParameters["ToleranceCheck" + i].Value;
                    ToleranceValue toleranceValueResult = (ToleranceValue)model.SetupParameters["ToleranceValue" + i].Value;
                    //Filter out band if check is disabled, or if value is short window
                    if (toleranceCheckEnabled == ToleranceCheck.Off || toleranceValueResult == ToleranceValue.Peak) {
                        conditionalFilterParameterList.Add("TOTAL_RMS" + i, "TOTAL_RMS" + i);
                        conditionalFilterParameterList.Add("MAX_RMS" + i, "MAX_RMS" + i);
                        conditionalFilterParameterList.Add("TW_RPM" + i, "TW_RPM" + i);
                        conditionalFilterParameterList.Add("TW_LAF" + i, "TW_LAF" + i);
                    }
                }
            }
        }

        /// <summary>
        /// For FFT the ToleranceDeltaSumParameters group is filtered out unless at least one band
        /// has its check On with value Sum; the scan stops at the first such band.
        /// </summary>
        protected override void FilterOutputParameterGroups() {
            if (model.TemplateModel.TemplateTypeName == "FFT")
            {
                if (conditionalFilterParameterGroupsList != null) {
                    conditionalFilterParameterGroupsList = null;
                }

                //Ensure that at least one tolerance is set to long window, else filter Tolerance parameter after pol
                bool hasResults = false;
                for (short i = 1; i <= 10; i++) {
                    ToleranceCheck toleranceCheckEnabled = (ToleranceCheck)model.SetupParameters["ToleranceCheck" + i].Value;
                    ToleranceValue toleranceValueResult = (ToleranceValue)model.SetupParameters["ToleranceValue" + i].Value;
                    if (toleranceCheckEnabled == ToleranceCheck.On && toleranceValueResult == ToleranceValue.Sum) {
                        hasResults = true;
                        break;
                    }
                }
                if (hasResults) {
                    conditionalFilterParameterGroupsList = null;
                } else {
                    conditionalFilterParameterGroupsList = new Hashtable();
                    conditionalFilterParameterGroupsList.Add("GUI.FFTAnalyzer.ToleranceDeltaSumParameters", "GUI.FFTAnalyzer.ToleranceDeltaSumParameters");
                }
            }
        }

        // Overriden to handle parameter name lookup indexes
        public bool Localize(ILocalizationManager lm, System.Reflection.Assembly assembly, string contextName, string componentName) {
            //localize also contents of parameter selection collections
            if (parameters != null && parameters[0] != null) {
                // Re-renders the main value so localized texts such as the undefined text follow
                // the current language.
                UpdateValue(0);
            }
           // Each selection collection's Name is replaced with the localized string for its
           // LocalName, and collections without a LocalName keep their Name.
           if (selectionCollections != null) {
                for (int i = 0, ic = selectionCollections.Count; i < ic; i++) {
                    ParameterSelection selColl = (ParameterSelection)selectionCollections[i];
                    ArrayList coll = selColl.selectionCollections;
                    for (int j = 0, jc = coll.Count; j < jc; j++) {
                        UserInterfaceParameterCollection par = (UserInterfaceParameterCollection)selColl.selectionCollections[j];
                        if (par.LocalName != null) {
                            par.Name = model.Localization.GetString(par.LocalName);
                        }
                    }
                }
            }
            // Always reports success to the caller.
            return true;
        }
    }
}
