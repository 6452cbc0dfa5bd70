/*
 * Drives a two-graph sound-intensity spectrum display. The outer controller creates a
 * CppSISpectrumView and builds its graph controllers, either from "Graph" and "TVGraph" XML
 * elements or directly with fixed main parameters. It then hands every graph the same
 * frequency-selector parameter. The outer controller watches setup parameters by name (weights,
 * full scale, bandwidth, excluded bands, selected parameter, temporal-variability inputs) and
 * forwards their effects to the graphs. Each SIGraphController connects a nine-slot set of
 * spectrum, broadband, cursor and status parameters and renders them slot by slot. Drop-down
 * selections come back through SelectedItem, and dropdownReason tells which menu produced them.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.BasicEnv.DebugTraces;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Data;
using EventHandler = System.EventHandler;
using PRIROLOR.BasicEnv.Calculations;
using System.Xml;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Summary description for SISpectrumController.
    /// </summary>
    public class SISpectrumController :BaseSpectrumController
    {
        #region Protected Classes
        /// <summary>
        /// Renders one graph of the shared spectrum view, identified by graphNumber. Graph 0 also
        /// tracks cursor moves and publishes its selection through a setup parameter. Other graphs
        /// connect their new parameter directly. UpdateValue dispatches on the slot layout that
        /// ConnectAllParameters builds.
        /// </summary>
        protected class SIGraphController : BaseGraphController
        {
            #region Private Variables
            /// <summary>
            /// Serializes AdjustXAxis, so the view's line count, first value, bandwidth and cursor
            /// handler are changed together and never interleave.
            /// </summary>
            private object   lockXAxix = new object();
            /// <summary>
            /// Frequency selector shared with the outer controller, which sets it through
            /// FrequencyParameter. CursorIndex_Changed writes it and AdjustXAxis reads it, so it
            /// must be set before either runs.
            /// </summary>
            private IParameter freqParam   = null;
            /// <summary>
            /// Remembered by BandwidthChanged. While it stays null, bandwidth changes do not touch
            /// the x axis.
            /// </summary>
            private PageController       pageCtrl      = null;
            /// <summary>
            /// Non-null only when the measurement-page constructor receives a
            /// MeasurementViewController. It chooses between SelectedParameter and
            /// SelectedParameterResult and decides whether SwitchDataAvailable is hooked.
            /// </summary>
            private MeasurementViewController measViewCtrl = null;
            /// <summary>
            /// Set only by the calibration/viewer constructor. When present, SelectedItem stores
            /// string selections in the per-graph calibration setup parameters instead of
            /// connecting directly.
            /// </summary>
            private ViewerSIDataController viewSIDataCtrl = null;
            /// <summary>
            /// Only the temporal-variability constructor assigns SITask.SP. The other constructors
            /// leave the enum's default value, which SelectedItem tests against SP.
            /// </summary>
            private SITask   task;
            #endregion

            #region Constructor
            /// <summary>Constructor for SI measurement page.</summary>
            /// <param name="model"></param>Model reference
            /// <param name="parent"></param>Parent control
            /// <param name="form"></param>Dynamic form reference
            /// <param name="parameterGroups"></param>
            /// <param name="selectionCollections"></param>
            /// <param name="xmlReader"></param>XML reader
            /// <param name="Spectrum"></param>CppSpectrumView object reference
            /// <param name="graphNumber"></param>Graph number
            public SIGraphController(IModel model, object parent, DynamicForm form, ArrayList parameterGroups,
                                       ArrayList selectionCollections, BKXmlTextReader xmlReader, CppSpectrumView Spectrum,
                                       int graphNumber, ViewController viewController)
                : base(model, parent, form, parameterGroups, selectionCollections, xmlReader, Spectrum, graphNumber)
            {
                // Measurement and results page graph built from XML. The view controller type
                // decides which setup parameter graph 0 writes its selection to.
                measViewCtrl = null;
                if (viewController != null && viewController is MeasurementViewController)
                {
                    measViewCtrl = viewController as MeasurementViewController;
                }
                // Graph 0 publishes its current selection to the setup parameter that the outer
                // controller lists in slot 8. The outer UpdateValue answers these names by calling
                // SetNewGraphParameter on graph 0.
                if (graphNumber == 0)
                {
                    if (measViewCtrl != null)
                    {
                        model.SetupParameters["SelectedParameter"].ValueString = selectedParameterName;
                    }
                    else
                    {
                        model.SetupParameters["SelectedParameterResult"].ValueString = selectedParameterName;
                    }

                }
                // The click is bound to the base class handler, not to the ParameterLabel_Click
                // override further down.
                Spectrum.GetParameterLabel(graphNumber).Click += new System.EventHandler(base.ParameterLabel_Click);
                if (graphNumber == 0)
                {
                    // Only graph 0 listens to cursor moves, so each move writes the shared
                    // frequency selector once, even though two graphs are shown.
                    Spectrum.CursorIndexChanged += new System.EventHandler(this.CursorIndex_Changed);
                }

                // The automatic switch between averaged and instantaneous data applies only on the
                // measurement page, and only if the flag parameter exists. Dispose removes the
                // handler under the same condition.
                if (measViewCtrl != null && model.SetupParameters["SIAverageDataAvailable"] != null)
                {
                    model.SetupParameters["SIAverageDataAvailable"].
                        AfterChange += new PRIROLOR.Platform.Utility.ParameterEventHandler(SwitchDataAvailable);
                }
            }

            /// <summary>Constructor for SI results calibration page.</summary>
            /// <param name="model"></param>Model reference
            /// <param name="parent"></param>Parent control
            /// <param name="form"></param>Dynamic form reference
            /// <param name="parameterGroups"></param>
            /// <param name="selectionCollections"></param>
            /// <param name="xmlReader"></param>XML reader
            /// <param name="Spectrum"></param>CppSpectrumView object reference
            /// <param name="graphNumber"></param>Graph number
            public SIGraphController(IModel model, object parent, DynamicForm form,
                                       CppSpectrumView Spectrum, int graphNumber, ViewController viewController)
                : base(model, parent, form, Spectrum, graphNumber)
            {
                
                // Calibration and viewer graph built without XML. The outer controller assigns
                // MainParameterName and AvailableParameters after construction.
                if (viewController != null && viewController is ViewerSIDataController)
                {
                    viewSIDataCtrl = viewController as ViewerSIDataController;
                }
                else
                {
                    viewSIDataCtrl = null;
                }
                // Unlike the XML constructor, this binds the override, so label clicks open the
                // parameter list with None suppressed.
                Spectrum.GetParameterLabel(graphNumber).Click += new System.EventHandler(ParameterLabel_Click);
                if (graphNumber == 0)
                {
                  Spectrum.CursorIndexChanged += new EventHandler(CursorIndex_Changed);
                }

            }

            /// <summary>Constructor for the temporal variability graph.</summary>
            /// <param name="model"></param>
            /// <param name="parent"></param>
            /// <param name="form"></param>
            /// <param name="parameterGroups"></param>
            /// <param name="selectionCollections"></param>
            /// <param name="xmlReader"></param>
            /// <param name="Spectrum"></param>
            /// <param name="graphNumber"></param>
            public SIGraphController(IModel model, object parent, DynamicForm form, ArrayList parameterGroups,
                           ArrayList selectionCollections, BKXmlTextReader xmlReader, CppSpectrumView Spectrum,
                           int graphNumber)
                : base(model, parent, form, parameterGroups, selectionCollections, xmlReader, Spectrum, graphNumber)
            {
                // Temporal-variability graph. Marking it SP makes SelectedItem adjust the y axis
                // for temporal-variability parameters and always connect the selection directly.
                measViewCtrl = null;
                task = SITask.SP;
                if (graphNumber == 0)
                {
                    Spectrum.CursorIndexChanged += new System.EventHandler(this.CursorIndex_Changed);
                }
            
            }
            #endregion

            #region Destructors
            /// <summary>
            /// Dispose
            /// </summary>
            /// <param name="disposing"></param>Dispose everything if true.  Otherwise just unmanaged resources.
            protected override void Dispose(bool disposing)
            {
                // Handlers are detached under lock(this), the same lock ConnectAllParameters and
                // Parameter_AfterChange take, so teardown cannot interleave with a reconnection.
                // base.Dispose runs in finally even if detaching throws.
                if (!disposed)
                {
                    try
                    {
                        lock (this)
                        {
                            if (disposing)
                            {
                                if (measViewCtrl != null &&
                                    model.SetupParameters["SIAverageDataAvailable"] != null)
                                { model.SetupParameters["SIAverageDataAvailable"].AfterChange -= new ParameterEventHandler(this.SwitchDataAvailable); }
                                 Spectrum.CursorIndexChanged -= new EventHandler(CursorIndex_Changed);
                                 Spectrum.GetParameterLabel(graphNumber).Click -= new EventHandler(this.ParameterLabel_Click);
                                 measViewCtrl = null;
                                 pageCtrl = null;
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
    
            #region Public Properties
            /// <summary>
            /// Hides the base property with the SI view type. The cast relies on the outer
            /// CreateSpectrumView having created a CppSISpectrumView.
            /// </summary>
            private new CppSISpectrumView Spectrum
            {
                get    { return (CppSISpectrumView) spectrum; }
            }
            #endregion

            #region Evenet Handler Functions

            /// <summary>
            /// Swaps the graph between averaged (Leq) and instantaneous 100 ms variants when the
            /// data-available flag changes. Example: the graph shows PressureCPBLZeq and the flag
            /// turns false, so the new name is PressureCPBZInst100ms. Turning true maps it back.
            /// Names not in either table pass through unchanged.
            /// </summary>
            private void SwitchDataAvailable(object sender, ParameterEventArgs eventArgs)
            {
                const bool aTrue = true;
                // Changes that only touch access rights are ignored; the switch below acts only on
                // value changes.
                if (eventArgs.Part == ParameterChange.Access)
                {
                    return;
                }

                // Nothing is connected yet, so there is no current parameter to swap.
                if (parameters == null)
                {
                    return;
                }

                IParameter param = (IParameter)sender;
                // Slot 0 is the main spectrum parameter, so its name decides the variant to switch
                // to.
                string paraName = parameterNames[0];
                string newParaName = paraName;

                if (eventArgs.Part == ParameterChange.Value)
                {
                    if (!param.ValueBoolean) // no average data available
                    {
                        switch (paraName)
                        {
                            case "PressureCPBLZeq": newParaName = "PressureCPBZInst100ms";break;
                            case "PressureCPBLAeq": newParaName = "PressureCPBAInst100ms";break;
                            case "IntensityCPBLZeq": newParaName = "IntensityCPBZInst100ms";break;
                            case "IntensityCPBLAeq": newParaName = "IntensityCPBAInst100ms";break;
                            case "PIIndexCPBLeq": newParaName = "PIIndexCPBInst100ms";break;
                        }
                    }
                    else if (param.ValueBoolean == aTrue) // average data available
                    {
                        switch (paraName)
                        {
                            case "PressureCPBZInst100ms": newParaName = "PressureCPBLZeq";break;
                            case "PressureCPBAInst100ms": newParaName = "PressureCPBLAeq";break;
                            case "IntensityCPBZInst100ms": newParaName = "IntensityCPBLZeq";break;
                            case "IntensityCPBAInst100ms": newParaName = "IntensityCPBLAeq"; break;
                            case "PIIndexCPBInst100ms": newParaName = "PIIndexCPBLeq"; break;
                        }
                    }

                    // Graph 0 goes through the setup parameter, so the outer controller performs
                    // the connection. Other graphs connect immediately.
                    if (graphNumber == 0)
                    {
                        model.SetupParameters["SelectedParameter"].ValueString = newParaName;
                    }
                    else
                    {
                        SetNewGraphParameter(GetParameter(newParaName));
                    }
                }
            }


            /// <summary>
            /// Derives the view's bandwidth from the parameter's axis descriptor: a Delta of 1
            /// means one-third octave, any other Delta means octave. Without a descriptor, the view
            /// is left unchanged. The view is reconfigured only when line count, first value or
            /// bandwidth differ. Example: Count 30 and Delta 1 against a view holding 10 octave
            /// lines causes a reconfiguration.
            /// </summary>
            private void AdjustXAxis(IParameter parameter)
            {
                lock (lockXAxix)
                {

                CppSpectrumView.AllBandWidths newBandwidth = CppSpectrumView.AllBandWidths.EquidistantFrequency;
                AxisDescriptor axis = (AxisDescriptor)parameter.Descriptors[AxisDescriptor.DescriptorType];
                if (axis != null)
                {
                    if (axis.Delta == 1)
                    {
                        newBandwidth = CppSpectrumView.AllBandWidths.OneThird;
                    }
                    else
                    {
                        newBandwidth = CppSpectrumView.AllBandWidths.OctaveBand;
                    }

                    if (((CppSpectrumView)Spectrum).NoSpectralLines != axis.Count
                        || ((CppSpectrumView)Spectrum).FirstValue != axis.FirstValue
                        || ((CppSpectrumView)Spectrum).Bandwidth != newBandwidth)
                    {
                        // Graph 0's cursor handler is detached while the axis is rebuilt, so
                        // cursor changes made by the reconfiguration are not written back to the
                        // frequency selector. The cursor is then restored from
                        // freqParam.ValueString, which is read without a null check.
                        if (graphNumber == 0)
                        {
                            ((CppSpectrumView)Spectrum).CursorIndexChanged -= new System.EventHandler(this.CursorIndex_Changed);
                        }

                        ((CppSpectrumView)Spectrum).NoSpectralLines = axis.Count;
                        ((CppSpectrumView)Spectrum).FirstValue = axis.FirstValue;
                        ((CppSpectrumView)Spectrum).Bandwidth = newBandwidth;
                        ((CppSpectrumView)Spectrum).CursorFrequency = freqParam.ValueString;

                        if (graphNumber == 0)
                        {
                            ((CppSpectrumView)Spectrum).CursorIndexChanged += new System.EventHandler(this.CursorIndex_Changed);
                        }
                    }
                }
                }
            }
            /// <summary>
            /// A null argument reuses the page controller stored earlier; the outer controller
            /// passes null when CPBBandwidth changes. Until InitializeController supplies a page
            /// controller, this does nothing. The axis always comes from PressureCPBZInst100ms's
            /// descriptor, whatever the graph shows.
            /// </summary>
            internal void BandwidthChanged(PageController pageController)
            {
                if (pageController != null)
                {
                    pageCtrl = pageController;
                }
                if (pageCtrl != null)
                {
                    IParameter param = GetParameter("PressureCPBZInst100ms");
                    AdjustXAxis(param);
                }
            }
            /// <summary>
            /// Maps the cursor index to the entry at that position in the frequency selector's
            /// explicit value list. Events without cursor arguments yield -1 and are ignored. So
            /// are positions past the list, which are the broadband columns. The parameter is
            /// written only when its value differs from the chosen entry.
            /// </summary>
            internal void CursorIndex_Changed(object sender, System.EventArgs e)
            {
                int position = ((e != null) && (e is CppSpectrumView.CursorIndexEventArgs))
                               ?
                               ((CppSpectrumView.CursorIndexEventArgs)e).cursorPosition
                               : -1;
                if ((position >= 0) && (freqParam != null))
                {
                    object[] freqs = ((IValueDomainExplicitList)freqParam.ValueDomain.Elements[0]).ListValues;
                    if ((position < freqs.Length) && (freqParam.Value != freqs[position]))
                    {
                        freqParam.Value = freqs[position];
                    }
                }
            }

            /// <summary>
            /// Slot 6 is the spectrum status. Re-running it merges the current excluded bands into
            /// the status display, which is why excluded-band changes call this.
            /// </summary>
            internal void ForceUpdate()
            {
                UpdateValue(6);
            }
            internal void FrequencyParameter(IParameter freqParameter)
            {
                freqParam = freqParameter;
            }

            /// <summary>
            /// dropdownReason 2 tells SelectedItem that the chosen object is an IParameter rather
            /// than a name. The None entry is suppressed, and the list opens with slot 0 as the
            /// current parameter.
            /// </summary>
            protected override void ParameterLabel_Click(object sender, System.EventArgs e)
            {
                CppControl cppSender = (CppControl)sender;
                cppSender.IsActive = true;
                if (availableParameters != null)
                {
                    allowNoneParameter = false;
                    dropdownReason = 2;
                    ShowParameters(cppSender.GlobalLocation, 0, parameters[0]);
                }
            
            }


            /// <summary>
            /// The smiley event reaches every graph, and each graph acts only when the event's
            /// graphNumber matches its own. Positions below NoSpectralLines index the band status
            /// array, with excluded bands merged in. Positions at or beyond it address broadband
            /// columns. Example: with 30 lines, cursor 30 reads parameters[1] and cursor 31 reads
            /// parameters[2].
            /// </summary>
            protected override void SpectrumSmiley_Click(object sender, System.EventArgs e)
            {
                ((CppControl)sender).IsActive = true;
                if (((CppSpectrumView.SmileyClickEventArgs)e).graphNumber == graphNumber)
                {
                    IParameter param = MainParameter;
                    if (param == null || param.Undefined)
                    {
                        return;
                    }
                    int cursorPos = ((CppSpectrumView.SmileyClickEventArgs)e).cursorPosition;

                    int noOfSpectralLines = ((CppSpectrumView)Spectrum).NoSpectralLines;
                    short status = 0;
                    IParameter statusParam = null;
                    if (cursorPos < noOfSpectralLines)
                    {
                        statusParam = SIStatusParameter(param);
                        if (statusParam != null && !statusParam.Undefined)
                        {
                            status = ((short[])statusParam.Value)[cursorPos];
                        }
                        AddExcludedBands(ref status, cursorPos);
                    }
                    else
                    {
                        IParameter broadbandParam = (parameters != null)? parameters[cursorPos - noOfSpectralLines + 1]: null;
                        if (broadbandParam != null && !broadbandParam.Undefined)
                        {
                            statusParam = SIStatusParameter(broadbandParam);
                            if (statusParam != null && !statusParam.Undefined)
                            {
                                status = statusParam.ValueInt16;
                            }
                        }
                    }

                    // freqParam is dereferenced here, so the frequency selector must have been set
                    // before any smiley click.
                    string header = SmileyHeader(param.LocalName, freqParam.Name);
                    ShowMeasStatusPanel((CppControl)sender, (ushort)status, header, true);
                }
            }
            /// <summary>
            /// Handles both command entries and parameter picks. A parameter arrives as an
            /// IParameter when dropdownReason is 2 (label click), and as a name string otherwise.
            /// </summary>
            protected override void SelectedItem(bool ok)
            {
                base.SelectedItem(ok, (short)0);
                if (!ok)
                {
                    // User used the ESC key.
                    return;
                }
                // Command entries run their delegate, and no parameter is connected.
                if (dropDownSelectedObject != null && dropDownSelectedObject is ParameterController.Command)
                {
                    ParameterController.Command command  = (ParameterController.Command) dropDownSelectedObject;
                    if (command != null)
                    {
                        command();
                    }
                }
                else
                {
                    IParameter newParameter = null;
                    if (dropDownSelectedObject != null)
                    {
                        if (dropdownReason == 2)
                        {
                            newParameter = (IParameter)dropDownSelectedObject;

                            // In the TV task, TemporalVariabilityCPB pins the y axis to the 0–100
                            // range. Any other temporal-variability name leaves the axis as it is,
                            // and non-temporal-variability names restore it. Outside TV, graph 0
                            // does not connect here; it publishes through the setup parameter at
                            // the end instead.
                            if (task == SITask.SP)
                            {
                                if (newParameter.Name.Contains("TemporalVariability"))
                                {
                                    // assumption that csound calibration, graph0 contains temporalvariability this enforces vertical limit
                                    if (newParameter.Name == "TemporalVariabilityCPB")
                                    { Spectrum.AdjustYAxis(100, 0); }
                                }
                                else
                                {
                                    Spectrum.RestoreYAxis();
                                }
                                SetNewGraphParameter(newParameter);
                            }
                            else if (graphNumber > 0)
                            {
                                SetNewGraphParameter(newParameter);
                            }


                            CloseAll();
                        }
                        else
                        {
                            // Name path: the string is resolved through GetParameter before the
                            // same TV, viewer and graph-number rules apply.
                            newParameter = GetParameter((string)dropDownSelectedObject);

                            if (task == SITask.SP)
                            {
                                if (newParameter.Name.Contains("TemporalVariability"))
                                {
                                    // assumption that csound calibration, graph0 contains temporalvariability this enforces vertical limit
                                    if (newParameter.Name == "TemporalVariabilityCPB")
                                    { Spectrum.AdjustYAxis(100,0); }
                                }
                                else
                                {
                                    Spectrum.RestoreYAxis();
                                }
                                SetNewGraphParameter(newParameter);
                            }
                            else if (viewSIDataCtrl != null)
                            {
                                if (graphNumber == 0)
                                {
                                    model.SetupParameters["SelectedCalibrationParameterGraph0"].Value = newParameter.Name;
                                }
                                else
                                {
                                    model.SetupParameters["SelectedCalibrationParameterGraph1"].Value = newParameter.Name;
                                }
                            } 
                            else if (graphNumber > 0)
                            {
                                SetNewGraphParameter(newParameter);
                            }

                            Closed();
                        }
                    }
                    else
                    {
                        // No selected object means the None entry. Graphs after the first connect
                        // it directly, which disables the graph.
                        newParameter = form.GUIParameters[noParameterName];
                        if (graphNumber > 0)
                        {
                            ConnectAllParameters(newParameter.Name);
                        }

                        Closed();
                    }
                    // Outside TV, graph 0 always publishes its new parameter name. In the viewer,
                    // this write comes on top of the calibration setup parameter written above.
                    if (graphNumber == 0 && task !=  SITask.SP)
                    {
                        if (measViewCtrl != null)
                        {
                            model.SetupParameters["SelectedParameter"].ValueString = newParameter.Name;
                        }
                        else
                        {
                            model.SetupParameters["SelectedParameterResult"].ValueString = newParameter.Name;
                        }
                    }
                }
            }

            /// <summary>
            /// Reports the switch to the available-parameter collection, with the collection's last
            /// entry as the previous parameter, and then connects. Unless the parameter is None,
            /// availableParameters must be non-null and non-empty.
            /// </summary>
            public void SetNewGraphParameter(IParameter newParameter)
            {
                if (newParameter.Name != noParameterName)
                {
                    availableParameters.OnParameterChanged(availableParameters[availableParameters.Count - 1], newParameter);
                }

                ConnectAllParameters(newParameter.Name);
            }

            /// <summary>
            /// Reset graph
            /// </summary>
            protected override void ResetGraph()
            {
                // Clears the label and graph. It also nulls parameterNames, so ReConnect does
                // nothing until a new connection sets names again.
                Spectrum.GetParameterLabel(graphNumber).Text = model.Localization.GetString("GUI.Graph.None");
                Spectrum.ResetGraph(graphNumber);
                parameterNames = null;
            }
            /// <summary>
            /// Reconnect to the last connected parameter
            /// </summary>
            public override void ReConnect()
            {
                // Rebuilds the full nine-slot set from the name in slot 0.
                if (parameterNames != null && parameterNames.Length > 0)
                {
                    ConnectAllParameters(parameterNames[0]);
                }
            }
            /// <summary>
            /// Connect to a certain parameter, with all necessary parameters
            /// </summary>
            /// <param name="parameter"></param>Name of the parameter
            public void ConnectAllParameters(string parameter)
            {
                // Unknown names are ignored and leave the current connection in place.
                IParameter param = GetParameter(parameter);
                if (param == null)
                {
                    return;
                }

                // Runs under lock(this), shared with Parameter_AfterChange and Dispose, so updates
                // never see a half-built slot array.
                lock (this)
                {
                selectedParameterName = param.Name;
                // Graph 1 mirrors its selection into the GraphOneParameter output parameter.
                if (graphNumber == 1)
                {
                    model.OutputParameters["GraphOneParameter"].SetValue
                        (selectedParameterName);
                }

                // None connects a single slot with the graph disabled. UpdateValue then ignores
                // slots 1–8 because the array has length 1.
                if (selectedParameterName == noParameterName)
                {
                    noOfParameters = 1;
                    IParameter[] paramList = new IParameter[noOfParameters];
                    paramList[0] = param;

                    ResetGraph();
                    Spectrum.DisableGraph(graphNumber);
                    ConnectToParameter(paramList);
                }
                else
                {
                    ResetGraph();
                    Spectrum.DisableGraph(graphNumber);
                    Spectrum.EnableGraph(graphNumber);

                    // Slot layout: 0–2 are the spectrum, broadband AC and broadband CZ. Slots 3–5
                    // are their cursor parameters, and slots 6–8 their status parameters. Example:
                    // for i = 1, the AC broadband goes to slot 1, its cursor to slot 4 and its
                    // status to slot 7.
                    noOfParameters = 9;
                    IParameter[] parameterList = new IParameter[noOfParameters];

                    for (int i = 0; i < 3; i++)
                    {
                        switch (i)
                        {
                            case 0:
                                parameterList[i] = param;
                                break;

                            case 1:
                                // The parameter's UserObject must be a UserObject; the cast throws
                                // otherwise. The broadband names it supplies may resolve to null.
                                parameterList[i] = GetParameter(((UserObject)param.UserObject).BroadBandParameterAC);
                                break;

                            case 2:
                                parameterList[i] = GetParameter(((UserObject)param.UserObject).BroadBandParameterCZ);
                                break;
                        }

                        // Cursor and Status are available
                        if (parameterList[i] != null) 
                        {
                            parameterList[i + 3] = GetParameter(((UserObject)parameterList[i].UserObject).CursorParameter);
                            // The main spectrum falls back to itself as cursor parameter when no
                            // cursor parameter is found.
                            if ((i == 0) && (parameterList[i + 3] == null)) //sometime X is absent in parameter-collection  -- is the same as param
                            { parameterList[i + 3] = param; }
                            parameterList[i + 6] = SIStatusParameter(parameterList[i]);
                        }
                        else
                        {

                            // A missing broadband leaves its cursor and status slots empty, and
                            // UpdateValue then resets those displays.
                            parameterList[ i + 3] = null;
                            parameterList[ i + 6] = null;
                        }
                    }

                    ConnectToParameter(parameterList);
                    // Pushes the status slot again so excluded bands are merged right after
                    // connecting.
                    ForceUpdate();
                }

                }
            }
            /// <summary>
            /// Update Name of the Parameter
            /// </summary>
            /// <param name="index"></param>Index of the parameter
            public override void UpdateName(int index)
            {
                // Only slot 0 names the graph label. Failures are traced, and they are rethrown as
                // InvalidOperationException only in development builds.
                IParameter thisParameter = parameters[index];
                if (thisParameter == null)
                {
                    return;
                }
                try
                {
                    if (index == 0)
                    {
                        Spectrum.GetParameterLabel(graphNumber).Text = thisParameter.LocalName;
                    }
                }
                catch
                {
                    string text = "GCtrl." + UN + colon + thisParameter.Name;
                    DebugPrint.Trace(text, true);
                    if (isDevelopmentBuild)
                    {
                        throw new InvalidOperationException(text);
                    }
                }
            }

            /// <summary>
            /// Update the Value
            /// </summary>
            /// <param name="index"></param>Index of the parameter
            public override void UpdateValue(int index)
            {
                // Indices past the array are ignored; this covers the one-slot None connection.
                if (parameters == null || index >= parameters.Length)
                {
                    return;
                }
                IParameter parameter = parameters[index];
                try
                {
                    switch (index)
                    {
                        case 0:
                            AdjustXAxis(parameter);
                            UpdateSpectrum(parameter);
                            break;

                        case 1:
                        case 2:
                            // Slot 1 becomes broadband 0 (AC), and slot 2 becomes broadband 1
                            // (CZ).
                            int broadBandNo = index - 1;
                            UpdateBroadband(parameter, broadBandNo);
                            break;

                        case 3:
                            // The spectrum cursor value is a short array; an unavailable cursor
                            // resets the graph's cursor readout.
                            if (parameter != null && !parameter.Undefined && parameter.Enabled)
                            {
                                Spectrum.SetSpectrumCursorValue((short[])parameter.Value, graphNumber);
                            }
                            else
                            {
                                Spectrum.ResetCursorValues(graphNumber);
                            }
                            break;
                        case 4:
                        case 5:
                            // Slots 4 and 5 map to broadband 0 and 1. An IntensityCPB cursor holds
                            // two shorts and passes both; other types pass one boxed short.
                            int index5Id = index - 4;
                            if (parameter != null && !parameter.Undefined && parameter.Enabled)
                            {
                                if (((UserObject)parameter.UserObject).DisplayType ==  EDisplayType.IntensityCPB)
                                {
                                    Spectrum.SetBroadBandCursorValue(((short[]) parameter.Value)[0], ((short[]) parameter.Value)[1], index5Id, graphNumber);
                                }
                                else
                                {
                                    Spectrum.SetBroadBandCursorValue((short)parameter.Value, index5Id, graphNumber);
                                }
                            }
                            else
                            {
                                Spectrum.ResetBroadBandCursorValue(graphNumber, index5Id);
                            }
                            break;
                        case 6:
                            UpdateSpectrumStatus(parameter);
                            break;

                        case 7:
                        case 8:
                            int broadBandStatusNo = index - 7;
                            UpdateBroadbandStatus(parameter, broadBandStatusNo);
                            break;
                    }
                }
                catch
                {
                    string text = "GCtrl." + UV + colon + ((parameter != null) ? parameter.Name : index.ToString());
                    DebugPrint.Trace(text, true);
                    if (isDevelopmentBuild)
                    {
                        throw new InvalidOperationException(text);
                    }
                }
            }

            /// <summary>
            /// Update Spectrum.
            /// </summary>
            /// <param name="parameter"></param>
            protected void UpdateSpectrum(IParameter parameter)
            {
                // Undefined or disabled parameters clear the graph instead of drawing stale
                // values.
                if (parameter != null && !parameter.Undefined && parameter.Enabled)
                {
                    // IntensityBroadBand values pack the band values in the first half and the
                    // status words in the second half. An odd length cannot be split and throws.
                    // Example: length 60 gives 30 bands, and band i's error flag comes from
                    // element i + 30.
                    bool isDoubleArray = (parameter.UserObject != null) ? ((UserObject)parameter.UserObject).DisplayType == EDisplayType.IntensityBroadBand : false;

                    short [] realValue = (short [])parameter.Value;
                    int count = realValue.Length;
                    if (isDoubleArray)
                    {
                        if ((count % 2) != 0)
                        {
                            throw new System.InvalidProgramException("SISpectrumController: UpdateSpectrum!");
                        }
                        count = count / 2;
                    }

                    bool[] status = new bool[count];
                    short[] value = new short[count];
                    for (int i = 0; i < count; i++)
                    {
                        value[i] = realValue[i];
                        if (isDoubleArray)
                        {
                            // 512 is bit 9; when it is set, the band is flagged as an SI error.
                            status[i] = ((realValue[i + count] & ((ushort)512 /* SI error bit */)) == 0) ? false : true;
                        }
                    }

                    if (isDoubleArray)
                    {
                        Spectrum.SetSpectrumValue(value, status, graphNumber);
                    }
                    else
                    {
                        ((CppSpectrumView)Spectrum).SetSpectrumValue(value, graphNumber);
                    }
                }
                else
                {
                    ((CppSpectrumView)Spectrum).ResetSpectrumValues(graphNumber);
                }

            }

            /// <summary>
            /// Update Spectrum Staus
            /// </summary>
            /// <param name="parameter"></param>
            protected void UpdateSpectrumStatus(IParameter parameter)
            {
                // Copies the status array. When the parameter is unavailable, a single zero entry
                // is used instead. Excluded bands are merged in before the status words are mapped
                // to display categories.
                short[] spectrumStatus = null;
                if (parameter != null && !parameter.Undefined && parameter.Enabled)
                {
                    short[] status = (short[])parameter.Value;
                    int count = status.Length;
                    spectrumStatus = new short[count];
                    for (int i = 0; i < count; i++)
                    {
                        spectrumStatus[i] = status[i];
                    }
                }
                else
                {
                    spectrumStatus = new short[1];
                    spectrumStatus[0] = 0;
                }

                AddExcludedBands(ref spectrumStatus);

                CppExternal.StatusCategory[] resultStatus = EvaluateSIStatus(spectrumStatus);
                ((CppSpectrumView)Spectrum).SetSpectrumStatusValue(resultStatus, graphNumber);
            }
            /// <summary>
            /// An IntensityCPB broadband holds [amplitude, status], and the error flag comes from
            /// bit 9 (512) of the status. Other types hold a single Int16 and carry no error flag.
            /// </summary>
            protected void UpdateBroadband(IParameter parameter, int bbNo)
            {
                if (parameter != null && !parameter.Undefined && parameter.Enabled)
                {
                    if (((UserObject)parameter.UserObject).DisplayType == EDisplayType.IntensityCPB)
                    {
                        short[] amp_phase = (short[])parameter.Value;
                        ushort status = (ushort)amp_phase[1];
                        bool error = ((status & ((ushort)512 /* SI error bit */)) == ((ushort)512 /* SI error bit */)) ? true : false;
                        Spectrum.SetBroadBandValue(amp_phase[0], bbNo, error, graphNumber);
                    }
                    else
                    {
                        ((CppSpectrumView)Spectrum).SetBroadBandValue(parameter.ValueInt16, bbNo, graphNumber);
                    }
                }
                else
                {
                    ((CppSpectrumView)Spectrum).ResetBroadBandValue(graphNumber, bbNo);
                }

            }

            protected void UpdateBroadbandStatus(IParameter parameter, int bbNo)
            {
                // The status shows none when the parameter is unavailable.
                CppExternal.StatusCategory status = CppExternal.StatusCategory.none;
                if (parameter != null && !parameter.Undefined && parameter.Enabled)
                {
                    status = EvaluateSIStatus((ushort)parameter.ValueInt16);
                }
                Spectrum.SetBBStatusValue(status, bbNo, graphNumber);
            }
 
            /// <summary>
            /// Update Unit String
            /// </summary>
            /// <param name="index"></param>
            public override void UpdateUnit(int index)
            {
                // Only slot 0 sets the unit string; empty unit text clears it.
                IParameter thisParameter = parameters[index];
                if (thisParameter == null)
                {
                    return;
                }
                try
                {
                    if (index == 0 && thisParameter.UnitOutput.UnitText != "")
                    {
                        spectrum.UnitString = thisParameter.UnitOutput.UnitText;
                    }
                    else if (index == 0 && thisParameter.UnitOutput.UnitText == "")
                    {
                        spectrum.UnitString = "";
                    }
                }
                catch
                {
                    string text = "BGCtrl." + UU + colon + thisParameter.Name;
                    DebugPrint.Trace(text, true);
                    if (isDevelopmentBuild)
                    {
                        throw new InvalidOperationException(text);
                    }
                }
            }
            /// <summary>
            /// Parse an element inside a graph controller.
            /// </summary>
            /// <param name="xmlReader"></param>
            protected override void ParseElement(BKXmlTextReader xmlReader)
            {
                // Parameter text replaces parameterNames with one entry. ParameterGroup text
                // selects the group with that name as availableParameters and marks it in use; if
                // several groups share the name, the last one wins. Other tags are discarded.
                string aTag = xmlReader.Name;
                switch (aTag)
                {
                    case "Parameter":
                        xmlReader.Read();
                        if (xmlReader.NodeType == System.Xml.XmlNodeType.Text)
                        {
                            parameterNames = new string[1];
                            parameterNames[0] = xmlReader.Value;
                        }
                        break;
                    case "ParameterGroup":
                        xmlReader.Read();
                        if (xmlReader.NodeType == System.Xml.XmlNodeType.Text)
                        {
                            groupName = xmlReader.Value;
                            int count = parameterGroups.Count;
                            for (int i = 0; i < count; i++)
                            {
                                if (((UserInterfaceParameterCollection)parameterGroups[i]).Name == groupName)
                                {
                                    availableParameters = (UserInterfaceParameterCollection)parameterGroups[i];
                                    availableParameters.InUse = true;
                                }
                            }
                        }
                        break;
                    default:
                        DiscardTag(xmlReader, aTag);
                        break;
                }
            }
 
            protected override void Parameter_AfterChange(object sender, ParameterEventArgs eventArgs)
            {
                // Serializes parameter updates with ConnectAllParameters and Dispose through
                // lock(this).
                lock (this)
                {
                    base.Parameter_AfterChange(sender, eventArgs);
                }
            }

            #endregion
        }

        /// <summary>
        /// State machine for the temporal-variability task. Input reset leads to Inst, start to Avg
        /// and presetTimExp to Result; other inputs keep the state. Each state change assigns a
        /// parameter pair from the TVGroup collection to the two graphs. Construction throws when
        /// no parameter group is named TVGroup.
        /// </summary>
        protected class TVShowStates
        {
            private enum states
            {
                Init,
                Inst,
                Avg,
                Result
            }

            /// <summary>
            /// Starts at Init, which no input leads to, so the first mapped input always triggers
            /// an action.
            /// </summary>
            private SISpectrumController.TVShowStates.states currState;
            private UserInterfaceParameterCollection paramCollection;
            private CppSISpectrumView siSpectrum;
            private SIGraphController graph1;
            private SIGraphController graph2;

            public TVShowStates(System.Collections.ArrayList parameterGroups,
                                      CppSISpectrumView spectrum,
                                      SIGraphController one, SIGraphController two)
            {
                currState = states.Init;
                if (parameterGroups != null && parameterGroups.Count > 0)
                {

                    // The loop keeps paramCollection non-null only when a group named TVGroup is
                    // found.
                    for (int i = 0; i < parameterGroups.Count; i++)
                     {
                        paramCollection = (UserInterfaceParameterCollection)parameterGroups[i];
                        if (paramCollection.Name == "TVGroup")
                        {
                            break;
                        }
                        paramCollection = null;
                    }
                   if (paramCollection != null)
                    {
                        siSpectrum = spectrum;
                        graph1 = one;
                        graph2 = two;
                        return;
                    }
                }

                throw new System.InvalidProgramException("TV-Task: TVShowStates cannot be created!");

            }

            /// <summary>
            /// Drops all references. The outer Dispose also discards tvShow, so no state change
            /// reaches this instance afterwards.
            /// </summary>
            public void DisposeTV()
            {
                paramCollection = null;
                siSpectrum = null;
                graph1 = null;
                graph2 = null;
            }
            public void StateChange(TVinputs newInput)
            {
                currState = DoStateChange(newInput);
            }


            /// <summary>
            /// The switch and the action run under lock(this). DoAction runs only on a real state
            /// change, so repeating the same input, such as start twice, does not reconnect the
            /// graphs.
            /// </summary>
            private TVShowStates.states  DoStateChange(TVinputs newInput)
            {
                states newState = currState;

                lock(this)
                { 
                    switch  (newInput)
                    {
                        case TVinputs.reset:
                            newState = states.Inst;
                            break;
                        case TVinputs.start:
                            newState = states.Avg;
                            break;
                        case TVinputs.presetTimExp:
                            newState = states.Result;
                            break;
                    }

                    if ( currState != newState)
                    {
                        DoAction(newState);
                    }
                 }
                return newState;
            }

            /// <summary>
            /// Inst and Avg restore the y axis, and Result pins it to 0–100 for the variability
            /// values. The scan stops once both names are found. A name missing from TVGroup leaves
            /// that graph untouched.
            /// </summary>
            private void DoAction(states  newState)
            {
                bool graph1Ok = false;
                bool graph2Ok = false;
                IParameter para1 = null;
                IParameter para2 = null;
                string name1 = "";
                string name2 = "";
                switch  (newState)
                {
                    case states.Inst:
                        siSpectrum.RestoreYAxis();
                        name1 = "IntensityCPBZInst100ms";
                        name2 = "PressureCPBZInst100ms";
                        break;
                    case states.Avg:
                        siSpectrum.RestoreYAxis();
                        name1 = "IntensityCPBLZeq";
                        name2 = "PressureCPBLZeq";
                        break;
                     case states.Result:
                        siSpectrum.AdjustYAxis(100, 0);
                        name1 = "TemporalVariabilityCPB";
                        name2 = "TemporalVariabilityLimitCPB";
                        break;
                }

                foreach (IParameter par in paramCollection)
                {
                    if (name1 == par.Name)
                    {
                        para1 = par;
                        graph1Ok = true;
                    }
                    if (name2 == par.Name)
                    {
                        para2 = par;
                        graph2Ok = true;
                    }
                   if ( graph1Ok)
                   {
                         if (graph2Ok)
                         {
                             break;
                         }
                   }
                }

                if (para1 !=null)
                    {
                        graph1.SetNewGraphParameter(para1);
                    }
                 if (para2 !=null)
                    {
                        graph2.SetNewGraphParameter(para2);
                    }
            }
        }

        #endregion

#region Private variables
        /// <summary>
        /// Decides which selected-parameter name goes into slot 8, and is passed to graphs created
        /// from Graph elements.
        /// </summary>
        private MeasurementViewController measViewCtrl = null;
        private ViewerSIDataController viewSIDataCtrl = null;
        /// <summary>
        /// Ensures base.Dispose runs only once.
        /// </summary>
        private bool spectrumControllerDisposed;
        /// <summary>
        /// Slot of the excluded-bands parameter, always the last one. It stays null until
        /// CPBBandwidth fills it with "ExcludedBands" or "OctExcludedBands".
        /// </summary>
        private int exclBandsIndex = -1;
        /// <summary>
        /// Cursor frequency read from the XML Cursor element. It is applied once in
        /// InitializeController and then cleared.
        /// </summary>
        private string initialCursorPos = null;
        private IParameter freqParam = null;
        /// <summary>
        /// Created only by the temporal-variability constructor; it stays null otherwise, and
        /// TempVarInputs updates are then ignored.
        /// </summary>
        private TVShowStates tvShow = null;
#endregion

        #region Constructor
        /// ----------------------------------------------------------------
        /// <summary>
        /// This is the main construction of the class.  It builds the
        /// spectrum object and fills in what is unique and possible.
        /// </summary>
        /// ----------------------------------------------------------------
        public SISpectrumController(IModel model, CppControl parent, DynamicForm form, ArrayList parameterGroups,
                                      ArrayList selectionCollections, bool fixedBB, bool smileys, bool valueEdit,
                                      bool xAxisSelectable, ViewController viewController, BKXmlTextReader xmlReader, string name)
            : base(model, parent, form, parameterGroups, selectionCollections, fixedBB, smileys, valueEdit, xAxisSelectable, name)
        {
            // measViewCtrl must be set before ParseObject, because graphs created from Graph
            // elements receive it.
            if (viewController != null && viewController is MeasurementViewController)
            {
                measViewCtrl = viewController as MeasurementViewController;
            }
            else
            {
                measViewCtrl = null;
            }
            viewSIDataCtrl = null;
            if (xmlReader != null)
            {
                ParseObject(xmlReader, "SISpectrum");
            }

            // Graphs exist only after parsing, so the frequency selector is handed out afterwards.
            // SIFrequencySelector must exist, since its Name fills slot 7.
            freqParam = GetParameter("SIFrequencySelector");
            for (int i = 0; i < graphs.Count; i++)
            {
                ((SIGraphController)graphs[i]).FrequencyParameter(freqParam);
            }

            // Slot layout: 0–7 are common settings and the frequency selector. Slot 8 is the
            // selected-parameter name, and slot 9 the excluded-bands slot.
            noOfParameters = 10;
            parameterNames = new string[noOfParameters];
            parameters = new IParameter[noOfParameters];
            parameterNames[0] = "BroadBandFreqWeight";
            parameterNames[1] = "GuiFullScale";
            parameterNames[2] = "DecimalPoint";
            parameterNames[3] = "IsRestoreDefaultAccepted";
            parameterNames[4] = "CPBBandwidth";
            parameterNames[5] = "TransducerFamily";
            parameterNames[6] = "MicrophoneType";
            parameterNames[7] = freqParam.Name;
            if (measViewCtrl != null)
            {
                parameterNames[8] = "SelectedParameter";
            }
            else
            {
                parameterNames[8] = "SelectedParameterResult";
            }
            exclBandsIndex = 9;
            parameterNames[exclBandsIndex] = null;
        }
        protected override void CreateSpectrumView(CppControl parent,
                                                    bool fixedBB, bool smileys, bool valueEdit, bool xAxisSelectable)
        {
            // The Spectrum properties cast this field to CppSISpectrumView, so the view must be of
            // that type.
            spectrum = new CppSISpectrumView(parent, fixedBB, smileys, valueEdit, xAxisSelectable);
        }

        /// ----------------------------------------------------------------
        /// <summary>
        /// This is the main construction of the class.  It builds the
        /// spectrum object and fills in what is unique and possible.
        /// </summary>
        /// ----------------------------------------------------------------
        public SISpectrumController(IModel model, CppControl parent, DynamicForm form, bool fixedBB,
                                      bool smileys, bool valueEdit, string param1, string param2)
            : base(model, parent, form, null, null, fixedBB, smileys, valueEdit, false)
        {
            // Calibration page: two graphs are created directly, and graphNumber++ numbers them 0
            // and 1.
            measViewCtrl = null;
            viewSIDataCtrl = null;
            graphs.Add(new SIGraphController(model, parent, form, Spectrum, graphNumber++, null));
            graphs.Add(new SIGraphController(model, parent, form, Spectrum, graphNumber++, null));
            // Graph 0 defaults to PResIIndexCPB. When no second name is given, graph 1 gets a
            // two-entry pick list and defaults to MinPResIIndexCPB; a given second name comes with
            // no pick list.
            if (param1 == null)
            {
                ((SIGraphController)graphs[0]).MainParameterName = "PResIIndexCPB";
            }
            else
            {
                ((SIGraphController)graphs[0]).MainParameterName = param1;
            }
            if (param2 == null)
            {
                availableParameters = new UserInterfaceParameterCollection(model);
                availableParameters.Add(GetParameter("MinPResIIndexCPB"));
                availableParameters.Add(GetParameter("LastPResIIndexCPB"));
                ((SIGraphController)graphs[1]).AvailableParameters = availableParameters;
                ((SIGraphController)graphs[1]).MainParameterName = "MinPResIIndexCPB";
            }

            else
            {
                ((SIGraphController)graphs[1]).MainParameterName = param2;
            }

            freqParam = GetParameter("FrequencySelector");
            for (int i = 0; i < graphs.Count; i++)
            {
                ((SIGraphController)graphs[i]).FrequencyParameter(freqParam);
            }

            tableType = CppTableView.SpectrumTableType.twoWithoutStatus;

            // Slots 8 and 9 carry the per-graph calibration selections, and slot 10 holds the
            // excluded bands.
            noOfParameters = 11;
            parameterNames = new string[noOfParameters];
            parameters = new IParameter[noOfParameters];
            parameterNames[0] = "BroadBandFreqWeight";
            parameterNames[1] = "GuiFullScale";
            parameterNames[2] = "DecimalPoint";
            parameterNames[3] = "IsRestoreDefaultAccepted";
            parameterNames[4] = "CPBBandwidth";
            parameterNames[5] = "TransducerFamily";
            parameterNames[6] = "MicrophoneType";
            parameterNames[7] = freqParam.Name;
            parameterNames[8] = "SelectedCalibrationParameterGraph0";
            parameterNames[9] = "SelectedCalibrationParameterGraph1";
            exclBandsIndex = 10;
            parameterNames[exclBandsIndex] = null;
        }

        public SISpectrumController(IModel model, CppControl parent, DynamicForm form, bool fixedBB,
                              bool smileys, bool valueEdit, ViewController viewController)
        : base(model, parent, form, null, null, fixedBB, smileys, valueEdit, false)
        {
            // Viewer mode: both graphs share one seven-entry list of averaged parameters and
            // default to sound power LAeq and PI index.
            isInViewer = true;
            measViewCtrl = null;
            if (viewController != null && viewController is ViewerSIDataController)
            {
                viewSIDataCtrl = viewController as ViewerSIDataController;
            }
            else
            {
                viewSIDataCtrl = null;
            }
            graphs.Add(new SIGraphController(model, parent, form, Spectrum, graphNumber++, viewSIDataCtrl));
            graphs.Add(new SIGraphController(model, parent, form, Spectrum, graphNumber++, viewSIDataCtrl));

            availableParameters = new UserInterfaceParameterCollection(model);
            availableParameters.Add(GetParameter("SoundPowerAllCPBLAeq"));
            availableParameters.Add(GetParameter("SoundPowerAllCPBLZeq"));
            availableParameters.Add(GetParameter("PressureAllCPBLAeq"));
            availableParameters.Add(GetParameter("PressureAllCPBLZeq"));
            availableParameters.Add(GetParameter("IntensityAllCPBLAeq"));
            availableParameters.Add(GetParameter("IntensityAllCPBLZeq"));
            availableParameters.Add(GetParameter("PIIndexAllCPBLeq"));

            ((SIGraphController)graphs[0]).AvailableParameters = availableParameters;
            ((SIGraphController)graphs[1]).AvailableParameters = availableParameters;

            ((SIGraphController)graphs[0]).MainParameterName = "SoundPowerAllCPBLAeq";
            ((SIGraphController)graphs[1]).MainParameterName = "PIIndexAllCPBLeq";

            freqParam = GetParameter("FrequencySelector");
               
            for (int i = 0; i < graphs.Count; i++)
            {
                ((SIGraphController)graphs[i]).FrequencyParameter(freqParam);
            }

            tableType = CppTableView.SpectrumTableType.twoWithoutStatus;

            // Same eleven-slot layout as the calibration constructor.
            noOfParameters = 11;
            parameterNames = new string[noOfParameters];
            parameters = new IParameter[noOfParameters];
            parameterNames[0] = "BroadBandFreqWeight";
            parameterNames[1] = "GuiFullScale";
            parameterNames[2] = "DecimalPoint";
            parameterNames[3] = "IsRestoreDefaultAccepted";
            parameterNames[4] = "CPBBandwidth";
            parameterNames[5] = "TransducerFamily";
            parameterNames[6] = "MicrophoneType";
            parameterNames[7] = freqParam.Name;
            parameterNames[8] = "SelectedCalibrationParameterGraph0";
            parameterNames[9] = "SelectedCalibrationParameterGraph1";
            exclBandsIndex = 10;
            parameterNames[exclBandsIndex] = null;

        }
        // ID the SI spectrum is outside the measruement view, at the results-view or the single-page modus 
        public SISpectrumController(IModel model, CppControl parent, DynamicForm form, ArrayList parameterGroups,
                                      ArrayList selectionCollections, BKXmlTextReader xmlReader)
            : base(model, parent, form, parameterGroups, selectionCollections, false, true, false, false)
        {
            // Temporal-variability mode: graphs come from TVGraph elements inside TVSpectrum.
            measViewCtrl = null;
            if (xmlReader != null)
            {
                ParseObject(xmlReader, "TVSpectrum");
            }

            availableParameters = new UserInterfaceParameterCollection(model);

            freqParam = GetParameter("SIFrequencySelector");
            for (int i = 0; i < graphs.Count; i++)
            {
                ((SIGraphController)graphs[i]).FrequencyParameter(freqParam);
            }

            tableType = CppTableView.SpectrumTableType.twoWithoutStatus;
            noOfParameters = 10;
            parameterNames = new string[noOfParameters];
            parameters = new IParameter[noOfParameters];
            parameterNames[0] = "BroadBandFreqWeight";
            parameterNames[1] = "GuiFullScale";
            parameterNames[2] = "DecimalPoint";
            parameterNames[3] = "IsRestoreDefaultAccepted";
            parameterNames[4] = "CPBBandwidth";
            parameterNames[5] = "TransducerFamily";
            parameterNames[6] = "MicrophoneType";
            parameterNames[7] = freqParam.Name;

            // Slot 8 carries the TV inputs that drive tvShow. TVShowStates needs at least two
            // parsed graphs and a TVGroup parameter group, or construction throws.
            parameterNames[8] = "TempVarInputs";
            exclBandsIndex = 9;
            parameterNames[exclBandsIndex] = null;
            tvShow = new TVShowStates(parameterGroups, Spectrum, (SIGraphController)graphs[0],((SIGraphController)graphs[1]));
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Connects temporarily (with reconnecting set) to apply current values, then disconnects
        /// again at the end.
        /// </summary>
        internal override void InitializeController(System.Object anObject)
        {
            reconnecting = true;
            Connect();
            reconnecting = false;
            PageController pageController = anObject as PageController;
            // Hands the page controller to graph 0 for later bandwidth changes and applies the XML
            // cursor once.
            if (pageController != null)
            {
                ((SIGraphController)graphs[0]).BandwidthChanged(pageController);

                if (pageController is MeasurementPageController ||
                        pageController is SIResultPageController ||
                        pageController is ViewerPageController)
                {
                    if (initialCursorPos != null)
                    {
                        Spectrum.CursorFrequency = initialCursorPos;
                        initialCursorPos = null;
                    }

                    ParameterController paramViewCtrl = null;
                    int index = -1;
                    // Walks the page's view controllers from index 0 and stops at the first one
                    // that is not a ParameterController. Surface, total-surface and SI views along
                    // the way get graph 0's parameter list.
                    do
                    {
                        index++;
                        paramViewCtrl = pageController.GetViewController(index) as ParameterController;
                        if (paramViewCtrl != null)
                        {
                            if (paramViewCtrl is SurfaceViewController)
                            {
                                paramViewCtrl.AvailableParameters = AvailableParameters;
                            }
                            if (paramViewCtrl is TotalSurfaceViewController)
                            {
                                paramViewCtrl.AvailableParameters = AvailableParameters;
                            }
                            if (paramViewCtrl is SIViewController)
                            {
                                 paramViewCtrl.AvailableParameters = AvailableParameters;
                            }
                        }
                    } while (paramViewCtrl != null);
                }
            }
            DeConnect();
        }
        #endregion

        #region Destructors
        protected override void Dispose(bool disposing)
        {

            // The TV state machine is released on every call; the base class is disposed only
            // once.
            if (tvShow != null)
            {
                tvShow.DisposeTV();
                tvShow = null;
            }


            if (!spectrumControllerDisposed)
            {
                try
                {
                    lock (this)
                    {
                    }
                }
                finally
                {
                    base.Dispose(disposing);
                    spectrumControllerDisposed = true;
                }
            }
        }
        #endregion

        #region Evenet Handler Functions

        public override void UpdateValue(int index)
        {
            // Dispatches by parameter name rather than slot, because slot positions differ between
            // constructors. Undefined values are skipped.
            IParameter param = parameters[index];
            if (param == null || param.Undefined)
            {
                return;
            }
            try
            {
                switch (param.Name)
                {

                    case "ToneAdjustment":
                        break;

                    case "BroadBandFreqWeight":
                        // Each weighting pair sets the labels of the two broadband columns, for
                        // example AC gives "A" and "C".
                        switch ((BroadBandFreqWeight)param.Value)
                        {
                            case BroadBandFreqWeight.AZ:
                                Spectrum.SetFreqWeights("A", "Z");
                                break;
                            case BroadBandFreqWeight.AC:
                                Spectrum.SetFreqWeights("A", "C");
                                break;
                            case BroadBandFreqWeight.BZ:
                                Spectrum.SetFreqWeights("B", "Z");
                                break;
                            case BroadBandFreqWeight.BC:
                                Spectrum.SetFreqWeights("B", "C");
                                break;
                            case BroadBandFreqWeight.CZ:
                                Spectrum.SetFreqWeights("C", "Z");
                                break;
                        }
                        break;

                    case "DecimalPoint":
                        Spectrum.Separator = param.ValueString;
                        break;


                    case "CPBBandwidth":
                        // The old excluded-bands parameter is disconnected before the slot's name
                        // changes. The axis is adjusted, and then the list matching the bandwidth
                        // is connected. A CpbBandwidth value of 1 selects the octave list.
                        Disconnect(new int[] { exclBandsIndex });
                        if (graphs.Count > 0)
                        {
                            ((SIGraphController)graphs[0]).BandwidthChanged(null);
                        }
                        bool octavebandwidth =  ((CpbBandwidth)1 == (CpbBandwidth)param.Value);
                        parameterNames[exclBandsIndex] = octavebandwidth? "OctExcludedBands": "ExcludedBands";
                        Connect(new int[] { exclBandsIndex });
                        break;

                    case "GuiFullScale":

                        short value = param.ValueInt16;
                        if (Spectrum.FullScale != value)
                        {
                            Spectrum.FullScale = value;
                        }

                        // The view's current y-axis limits are published as output parameters
                        // whenever full scale changes.
                        model.OutputParameters["SIYAxisMax"].SetValue(Max);
                        model.OutputParameters["SIYAxisMin"].SetValue(Min);
                        break;

                    case "IsRestoreDefaultAccepted":
                        // An accepted restore re-sends both graphs' main parameters to the table
                        // when the table view is open. The flag is reset to false afterwards.
                        if (param.ValueBoolean)
                        {
                            if (isTableViewSelected && graphs.Count > 0)
                            {
                                string[] names = new string[]{((SIGraphController)graphs[0]).MainParameterName,
                                                    ((SIGraphController)graphs[1]).MainParameterName};

                                applicationController.UpdateConnectedParameterOnTable(names);
                            }
                            param.SetValue(false);
                        }
                        break;


                    case "SelectedParameter":
                        if (param != null && !param.Undefined && graphs.Count > 0)
                        {
                            ((SIGraphController)graphs[0]).SetNewGraphParameter(GetParameter(param.ValueString));
                        }
                        break;

                    case "SelectedParameterResult":
                        if (param != null && !param.Undefined && graphs.Count > 0)
                        {
                            ((SIGraphController)graphs[0]).SetNewGraphParameter(GetParameter(param.ValueString));
                        }
                        break;

                    case "SelectedCalibrationParameterGraph0":
                        if (param != null && !param.Undefined && graphs.Count > 0)
                        {
                            ((SIGraphController)graphs[0]).ConnectAllParameters(param.ValueString);
                        }
                        break;

                    case "SelectedCalibrationParameterGraph1":
                        if (param != null && !param.Undefined && graphs.Count > 0)
                        {
                            ((SIGraphController)graphs[1]).ConnectAllParameters(param.ValueString);
                        }
                        break;

                    case "FrequencySelector":
                    case "SIFrequencySelector":
                        // Decimal commas are normalized to dots on both sides, so "31,5" matches
                        // "31.5". The cursor moves to the matching list index.
                        string freqLom = param.ValueString.Replace(",", ".");
                        int p = 0;
                        if (freqLom == null) break;

                        object[] valueDomain = ((IValueDomainExplicitList)param.ValueDomain.Elements[0]).ListValues;
                        for (p = 0; p < valueDomain.Length; p++)
                        {
                            if (freqLom == valueDomain[p].ToString().Replace(",", "."))
                            {
                                break;
                            }
                        }

                        int pos = Spectrum.Cursor;
                        if (pos != p)
                        {
                            Spectrum.Cursor = p;
                        }

                        break;

                    case "OctExcludedBands":
                    case "ExcludedBands":

                        // Each graph re-evaluates its spectrum status with the new exclusions.
                        for (int gId = 0; gId < graphs.Count; gId++)
                        {
                            ((SIGraphController)graphs[gId]).ForceUpdate();
                        }
                        break;

                    case "TempVarInputs":
                        if (tvShow!=null)
                        {
                            // The parameter value is passed to the state machine as a TVinputs.
                            TVinputs input = (TVinputs)param.Value;
                            tvShow.StateChange(input );
                        }
                        break;
                    default:
                        break;
                }

            }
            catch
            {
                // Failures are traced, and they are rethrown only in development builds.
                string text = "SpectrumController.UpdateValue: Parameter " + param.Name ;
                DebugPrint.Trace(text, true);
                if (isDevelopmentBuild)
                {
                    throw new InvalidOperationException(text);
                }
            }

        }

        protected override void xAxis_Click(object sender, System.EventArgs e)
        {
            // Positions at or beyond NoSpectralLines are broadband columns, which cannot be
            // excluded.
            int pos = Spectrum.Cursor;
            if (pos >= Spectrum.NoSpectralLines)
            {
                return;
            }

            var cppSender = (CppControl)sender;
            cppSender.IsActive = true;

            const int noOfFrequencyBand = 1;
            CppDropDownList.DropDownContents content = new CppDropDownList.DropDownContents(noOfFrequencyBand);
            content.Indentation = null;
            content.SubMenuIndication = null;

            ILocalizationManager localization = model.Localization;

            // The excluded-bands list is chosen by the same bandwidth rule as the CPBBandwidth
            // case. A missing parameter closes nothing and shows no menu.
            bool octavebandwidth =  ((CpbBandwidth)1 == (CpbBandwidth)model.SetupParameters["CPBBandwidth"].Value);
            IParameter param = octavebandwidth? model.SetupParameters["OctExcludedBands"]:
                                                model.SetupParameters["ExcludedBands"];
            if (param == null)
            {
                return;
            }

            bool[] values = (bool[])param.Value;
            // The single entry offers the opposite of the band's current flag. The selection
            // object carries the fixed string that SelectedItem switches on.
            if (values[pos])
            {
                content.SelectionNames[0] = localization.GetString("GUI.DropDownList.IncludeBand");
                (content.SelectionObjects as object[])[0] = "Include band";
            }
            else
            {
                content.SelectionNames[0] = localization.GetString("GUI.DropDownList.ExcludeBand");
                (content.SelectionObjects as object[])[0] = "Exclude band";
            }

            // The y coordinate is snapped down to a LineHeight multiple. Example: with LineHeight
            // 20, y 147 becomes 140.
            Point point = new Point(239, ((CppControl)sender).GlobalLocation.Y + ((CppControl)sender).Height);
            // force point on next MenuHeight boundry
            point.Y = point.Y - (point.Y % (CppControlStyle.LineHeight));

            bool reSendLatestData = false;
            // Reason 1 marks the include/exclude menu for SelectedItem.
            dropdownReason = 1;
            ShowDropDownList(content, point, reSendLatestData);
        }
        /// <summary>
        /// Opens the table PageView and connects the parameters from both
        /// channels.
        /// </summary>
        /// <param name="exitPreviousPage">
        /// Exits the previous page (true) or just wraps over it (false).
        /// </param>
        protected override void TableEnter(bool exitPreviousPage)
        {
            // The table shows both graphs' main parameters. In the TV task they are not
            // selectable. TableExit is subscribed before the page is entered.
            TablePageEnterArgs args = new TablePageEnterArgs(tableType, 2,
                    spectrum, selectionCollections, ((BaseGraphController)graphs[0]).AvailableParameters);
            args.TableParameters[0] = ((BaseGraphController)graphs[0]).MainParameterName;
            args.TableParameters[1] = ((BaseGraphController)graphs[1]).MainParameterName;
            args.ExitPreviousPage = exitPreviousPage;
            args.SinglePageMode = true;
            if (applicationController.ActiveTask.Name == "TV")
            {
                args.ParametersSelectable = false;
            }
            TableViewController.TableExit += new EventHandler(TableExit_AfterChange);
            try
            {
                applicationController.EnterTablePage(args);
            }
            catch (Exception failedToExecuteMethod)
            {
                string failed = failedToExecuteMethod.Message;
            }
        }

        protected override void SelectedItem(bool ok)
        {
            base.SelectedItem(ok, (short)0);
 
            if (!ok)
            {
                // User used the ESC key.
                return;
            }

            // Reason 1 is the include/exclude menu from xAxis_Click.
            if (dropdownReason == 1)
            {
                int pos = Spectrum.Cursor;
                if (pos > Spectrum.NoSpectralLines)
                {
                    return;
                }

                bool octavebandwidth =  ((CpbBandwidth)1 == (CpbBandwidth)model.SetupParameters["CPBBandwidth"].Value);
                IParameter param = octavebandwidth? model.SetupParameters["OctExcludedBands"]:
                                                    model.SetupParameters["ExcludedBands"];
                if (param == null)
                {
                    return;
                }
                // The flag of the band under the cursor is toggled according to the chosen entry.
                bool[] values = (bool[])param.Value;
                switch ((string)dropDownSelectedObject)
                {
                    case "Exclude band":
                        values[pos] = true;
                        break;

                    case "Include band":
                        values[pos] = false;
                        break;
                }

                // Assigning the array back through Value makes the change go through the
                // parameter's setter.
                param.Value = values;
                CloseDropDownList();
            }
            else
            {
                string action = (string)dropDownSelectedObject;
                switch (action)
                {
                    // Y-axis operations republish the axis limits. AutoZoom and AutoScale close
                    // the menu, while the other operations keep it open for repeated steps.
                    case "ZoomIn":
                    case "ZoomOut":
                    case "AutoZoom":
                    case "AutoScale":
                    case "ScaleUp":
                    case "ScaleDown":
                        Spectrum.yAxisOperations(action);
                        model.OutputParameters["SIYAxisMax"].SetValue(Max);
                        model.OutputParameters["SIYAxisMin"].SetValue(Min);
                        if ((action == "AutoZoom") || (action == "AutoScale"))
                        {
                            Closed();
                            return;
                        }
                        break;
                    default:
                        // Unhandled actions fall back to the base handler.
                        base.SelectedItem(ok);
                        break;
                }
            }
        }
        #endregion

#region Public Properties
        public CppSISpectrumView Spectrum
        {
            get { return (CppSISpectrumView)spectrum; }
        }

        public override UserInterfaceParameterCollection AvailableParameters
        {
            // Always reads graph 0's list; graphs[0] must exist.
            get
            {
                return ((BaseGraphController)graphs[0]).AvailableParameters;
            }
            // Assignments are ignored, so the list can only be changed through the graphs.
            set
            {
            }
        }
#endregion


        #region  Load/Save Functions
        protected override void ParseElement(BKXmlTextReader xmlReader)
        {
            string aTag = xmlReader.Name;
            // The order of Graph and TVGraph elements decides graph numbers, because each one
            // takes the next graphNumber. Unknown tags go to the base parser.
            switch (aTag)
            {
                case "Cursor":
                    xmlReader.Read();
                    if (xmlReader.NodeType == System.Xml.XmlNodeType.Text)
                    {
                        initialCursorPos = xmlReader.Value;
                    }
                    break;
                case "Graph":
                    graphs.Add(new SIGraphController(model, parent, form, parameterGroups, selectionCollections, xmlReader, Spectrum, graphNumber++, measViewCtrl));
                    break;
                case "TVGraph":
                    graphs.Add(new SIGraphController(model, parent, form, parameterGroups, selectionCollections, xmlReader, Spectrum, graphNumber++));
                    break;

                default:
                    ParseElement(xmlReader, aTag);
                    break;
            }
        }
        public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
        {
            // Always written under the SISpectrum element name, including instances parsed from
            // TVSpectrum.
            BKXmlSerialize(xmlTextWriter,"SISpectrum", false);
        }
 #endregion
    }
}
