/*
 * Drives a toolbar panel that shows one value taken from a measured spectrum at a frequency
 * cursor, together with a status indicator and a direction flag. The cursor is the
 * SIFrequencySelector setup parameter. Its position in the value list is either a spectral line
 * or, one and two steps past the last line, a request for the ACWeighted or CZWeighted broadband
 * value, and the controller swaps its output parameter to match. Parameter changes arrive through
 * UpdateValue, which dispatches on the parameter name. UpdateSelectedParameter puts the cursor
 * parameter into slot spIndex and resolves the broadband parameters through each parameter's
 * UserObject. UpdateDisplayedValue is the common sink that reads the value, an optional breakpoint
 * and a status word and pushes them to the panel, while toolbar clicks become dispatcher commands,
 * a dropdown or a status panel.
 */
namespace PRIROLOR.BasicEnv.Application
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Reflection;
    using System.Xml;
    using PRIROLOR.BasicEnv.Presentation;
    using static PRIROLOR.BasicEnv.Presentation.CppExternal;
    using PRIROLOR.Platform.Data;
    using EventHandler = System.EventHandler;
    using PRIROLOR.Platform.Utility;

    #region Class Documentation
    /// <summary>
    /// SIViewController is a subclass of the ParameterController class. It 
    /// connects parameters and CppControls within the CppControl tree.
    /// </summary>
    #endregion

    public class SIViewController : ParameterController, ILocalizable
    {
        #region Fields

        /// <summary>
        /// spIndex is the slot in parameters and parameterNames that holds the cursor parameter
        /// attached by UpdateSelectedParameter. The constructor fills slots 0 to 5, so
        /// noOfParameters must be at least 6.
        /// </summary>
        protected const int
            spIndex                = 5,
            lastIndexSIViewController = 5;

        /// <summary>
        /// selectedParameterName holds the name of the chosen measurement. outputParameter is the
        /// parameter currently shown, and it is swapped when the cursor moves between spectrum and
        /// broadband positions.
        /// </summary>
        protected IParameter
            selectedParameterName,
            outputParameter;

        protected CppToolBarPanel
            toolBarPanel;

        /// <summary>
        /// These are the broadband parameters named by the selected parameter's UserObject,
        /// replaced by their own cursor parameters where one exists. They are read when
        /// parameterType is ACWeighted or CZWeighted.
        /// </summary>
        protected IParameter
            parameterBroadBandAC,
            parameterBroadBandCZ,
            parameterFrequencySelector;

        /// <summary>
        /// isPositive and wasPositive hold the current and previous direction taken from bit 0x1000
        /// of the breakpoint value. doUpdate lets UpdateValue send cursor-slot changes straight to
        /// the display.
        /// </summary>
        protected bool
            doUpdate,
            isPositive,
            wasPositive;

        /// <summary>
        /// cursorIndex is the cursor position in the frequency selector list, and spectralLines is
        /// the number of spectral lines that the position is compared against. noOfDecimals is the
        /// last value pushed to the panel.
        /// </summary>
        protected int
            cursorIndex,
            spectralLines,
            noOfDecimals;

        /// <summary>
        /// These flags are reset and then set on every pass of SIFrequencySelectorUpdate or the
        /// NoOfDecimals case, so they only describe the most recent update.
        /// </summary>
        protected bool
            cursorIndexChanged,
            spectralLinesChanged,
            noOfDecimalsChanged;

        protected string
            parameterName;

        /// <summary>
        /// This is the decimal separator used when showing the frequency text. It is replaced by
        /// the DecimalPoint parameter's value string, and every "." in the selector text is swapped
        /// for it.
        /// </summary>
        protected string
            separator = ".";

        /// <summary>
        /// indices are the slots released by DeConnect: the frequency selector (4) and the cursor
        /// parameter (spIndex).
        /// </summary>
        protected int[]
            indices;

        /// <summary>
        /// parameterType decides how UpdateDisplayedValue and the smiley handler read values: per
        /// spectral line or from a broadband parameter. It starts as Spectrum.
        /// </summary>
        protected ParameterType
            parameterType = ParameterType.Spectrum;

        /// <summary>
        /// This is the localized text shown whenever the frequency selector is undefined.
        /// SetSIFrequencyValue also compares against it to detect that case.
        /// </summary>
        protected string
            undefValueText;

        #endregion
    
        #region Constructor

        #region SIViewController
        public SIViewController(
            IModel model, CppControl parent, DynamicForm form, int noOfParameters, string name)
                : base(model, parent, form, name)
        {
            // These reads run before the panel is built. spectralLines starts as the length of the
            // FrequencySelector value list, which is the same source that
            // SIFrequencySelectorUpdate uses later.
            this.parameterFrequencySelector =
                model.SetupParameters["SIFrequencySelector"];
            this.spectralLines =
                model.SetupParameters["FrequencySelector"].ValueDomain.ListSize;
            this.undefValueText =
                model.Localization.GetString("GUI.Undefined");

            // The panel is created here, initialised with the same value that UpdateDisplayedValue
            // passes for a null or undefined parameter, wired to the five click handlers and added
            // to the parent's controls. Dispose removes each handler again before disposing the
            // panel.
            this.toolBarPanel = new CppToolBarPanel(
                parent, CppToolBarPanel.ToolBarPanelType.surface);
            this.toolBarPanel.ElementClass = ElementClass.ToolBarPanel;
            this.toolBarPanel.ParameterLabelIsVisible = true;
            this.toolBarPanel.UnitText = "dB";
            this.toolBarPanel.SetValue(unchecked((short) 0x8000));
            this.toolBarPanel.ParameterLabel.Click +=
                new EventHandler(this.tbpParamLabel_Click);
            this.toolBarPanel.PreviousFrequencyButton.Click +=
                new EventHandler(this.tbpPrevFrequency_Click);
            this.toolBarPanel.FrequencySelector.Click +=
                new EventHandler(this.tbpFrequencySelector_Click);
            this.toolBarPanel.NextFrequencyButton.Click +=
                new EventHandler(this.tbpNextFrequency_Click);
            this.toolBarPanel.CurrentSmiley.Click +=
                new EventHandler(this.tbpSmiley_Click);
            this.toolBarPanel.UndefinedText = this.undefValueText;

            this.toolBarPanel.Location = new System.Drawing.Point(0, 0);
            // The panel is placed in row 3, column 0 of the parent's layout, at local origin (0,
            // 0).
            this.toolBarPanel.Row = 3;
            this.toolBarPanel.Column = 0;

            parent.CppControls.Add(this.toolBarPanel);

            this.noOfParameters = 
                noOfParameters;

            // Both arrays are sized from noOfParameters. Index 5 is written below, so any smaller
            // count throws here.
            this.parameterNames = new string[noOfParameters];
            this.parameters     = new IParameter[noOfParameters];

            // The slot order matters: indices refers to slot 4 as SIFrequencySelector and spIndex
            // refers to slot 5.
            this.parameterNames[0] = "BroadBandFreqWeight";
            this.parameterNames[1] = "CPBBandwidth";
            this.parameterNames[2] = "DecimalPoint";
            this.parameterNames[3] = "NoOfDecimals";
            this.parameterNames[4] = "SIFrequencySelector";
            // The cursor slot starts empty and is filled only when UpdateSelectedParameter finds a
            // cursor parameter.
            this.parameterNames[5] = noParameterName;

            this.indices = new int[] {4, 5};

            //********************************
            model.Localization.Localize(this, "");
            //********************************
        }
        #endregion

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Runs once, guarded by disposed, and holds the instance lock while it releases the
        /// subscriptions this class owns. base.Dispose runs in the finally block, so it still runs
        /// if detaching throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                try
                {
                    lock (this)
                    {
                        if (disposing)
                        {
                            // The afterChange handler is detached whenever a cursor parameter is
                            // attached. The slot is then reset so later updates find no
                            // parameter.
                            if (this.parameters[spIndex] != null)
                            {
                                this.parameters[spIndex].AfterChange -=
                                    this.afterChange;
                                this.parameters[spIndex] = null;
                                this.parameterNames[spIndex] = noParameterName;
                            }

                            this.parameterFrequencySelector = null;

                            if (this.toolBarPanel != null)
                            {
                                // Removing a newly created EventHandler works because delegates
                                // with the same target and method compare equal. Each handler
                                // added in the constructor is removed here before the panel is
                                // disposed.
                                this.toolBarPanel.ParameterLabel.Click -=
                                    new EventHandler(this.tbpParamLabel_Click);
                                this.toolBarPanel.PreviousFrequencyButton.Click -=
                                    new EventHandler(this.tbpPrevFrequency_Click);
                                this.toolBarPanel.FrequencySelector.Click -=
                                    new EventHandler(this.tbpFrequencySelector_Click);
                                this.toolBarPanel.NextFrequencyButton.Click -=
                                    new EventHandler(this.tbpNextFrequency_Click);
                                this.toolBarPanel.CurrentSmiley.Click -=
                                    new EventHandler(this.tbpSmiley_Click);
                                this.toolBarPanel.Dispose();
                                this.toolBarPanel = null;
                            }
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

        #region ParameterController Members

        /// <summary>
        /// DeConnect releases only the frequency selector and cursor slots plus the selected and
        /// output parameter events. Disconnect instead removes the events first and then lets the
        /// base class release everything.
        /// </summary>
        public override void DeConnect()
        {
            this.Disconnect(this.indices);
            this.UnadviseParameters();
        }

        public override void Disconnect()
        {
            this.UnadviseParameters();
            base.Disconnect();
        }

        /// <summary>
        /// Only the selected and output parameter events are re-subscribed here. Slots released by
        /// DeConnect are not touched here.
        /// </summary>
        public override void ReConnect()
        {
            this.AdviseParameters();
        }

        /// <summary>
        /// Refreshes the frequency text and recomputes cursorIndex, spectralLines and parameterType
        /// from the selector. It then redraws the cursor slot. An undefined selector only sets the
        /// undefined text and leaves all state unchanged.
        /// </summary>
        protected virtual void SIFrequencySelectorUpdate(IParameter parameter)
        {
            int newCursorIndex;
            int newSpectralLines;

            if (parameter.Undefined)
            {
                this.toolBarPanel.FrequencySelector.Text = this.undefValueText;
                return;
            }

            this.toolBarPanel.FrequencySelector.Text = 
                parameter.Text().Replace(".", this.separator);

            // CursorToIndex throws InvalidOperationException when the selector value is not in its
            // own list. That exception propagates out of this method and out of UpdateValue.
            newCursorIndex = CursorToIndex();
            newSpectralLines = model.SetupParameters["FrequencySelector"].ValueDomain.ListSize;

            this.cursorIndexChanged = false;
            this.spectralLinesChanged = false;

            if (newCursorIndex != this.cursorIndex)
            {
                this.cursorIndexChanged = true;
            }

            if (newSpectralLines != this.spectralLines)
            {
                this.spectralLinesChanged = true;
            }

            if (this.cursorIndexChanged || this.spectralLinesChanged)
            {
                this.cursorIndex = newCursorIndex;
                this.spectralLines = newSpectralLines;

                // This classifies the position against the line count. With spectralLines 31,
                // positions 0 to 30 are Spectrum, 31 is ACWeighted and 32 is CZWeighted, and any
                // other value such as 33 also falls to Spectrum.
                if (this.cursorIndex - this.spectralLines == 0)
                {
                    this.parameterType = ParameterType.ACWeighted;
                }
                else if (this.cursorIndex - this.spectralLines == 1)
                {
                    this.parameterType = ParameterType.CZWeighted;
                }
                else
                {
                    this.parameterType = ParameterType.Spectrum;
                }
            }

            // The display is redrawn even when nothing changed, so a new separator or a selector
            // text change is always followed by a fresh value.
            this.UpdateDisplayedValue(this.parameters[spIndex]);
        }

        /// <summary>
        /// Dispatches a changed parameter slot by parameter name. A null slot is ignored. The
        /// cursor slot bypasses the switch only while doUpdate is set, and otherwise falls through
        /// to the name switch like any other slot.
        /// </summary>
        public override void UpdateValue(int index)
        {
            IParameter parameter = 
                this.parameters[index];

            if (parameter == null)
            {
                return;
            }
            
            if (index == spIndex && this.doUpdate)
            {
                this.UpdateDisplayedValue(parameter);
                return;
            }
                     
            switch (parameter.Name)
            {
                // A change of frequency weighting is handled as if the selector itself had
                // changed.
                case "BroadBandFreqWeight":
                    this.UpdateValue("SIFrequencySelector");
                    break;

                case "DecimalPoint":
                    // The text is rebuilt only when the separator really changes. An undefined
                    // selector shows the undefined text instead.
                    if(this.separator == parameter.ValueString)
                    {
                        break;
                    }

                    this.separator = parameter.ValueString;
                    IParameter SIfreqSelector = GetParameter("SIFrequencySelector");

                    if(SIfreqSelector.Undefined)
                    {
                        this.toolBarPanel.FrequencySelector.Text = this.undefValueText;
                        break;
                    }

                    this.toolBarPanel.FrequencySelector.Text = 
                        SIfreqSelector.Text().Replace(".", this.separator);
                    break;
                
                case "NoOfDecimals":
                    // noOfDecimalsChanged is cleared first, so it reports only whether this call
                    // changed the panel's decimals.
                    this.noOfDecimalsChanged = false;

                    if (this.noOfDecimals != parameter.ValueInt32)
                    {
                        this.noOfDecimals = parameter.ValueInt32;
                        this.toolBarPanel.NoOfDecimals = this.noOfDecimals;
                        this.noOfDecimalsChanged = true;
                    }
                    break;

                // The order is required. OnSIFrequencySelectorChange compares the new type with
                // the parameterType still held from before. If SIFrequencySelectorUpdate ran
                // first, the types would already match and the output parameter would never be
                // swapped.
                case "SIFrequencySelector":
                    this.OnSIFrequencySelectorChange();
                    this.SIFrequencySelectorUpdate(parameter);
                    break;

                // The bandwidth itself is not read. The line count is taken from the axis
                // descriptor of PressureCPBZInst100ms and stored only when that descriptor exists.
                // This affects ValidData and the type comparisons until SIFrequencySelectorUpdate
                // next reads the list size.
                case "CPBBandwidth":
                    parameter =
                        this.GetParameter("PressureCPBZInst100ms");

                    AxisDescriptor freqDescr =
                        (AxisDescriptor) parameter.Descriptors[AxisDescriptor.DescriptorType];

                    if (freqDescr != null)
                    {
                        if (this.spectralLines != freqDescr.Count)
                        {
                            this.spectralLines = freqDescr.Count;
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Subscribes only when a defined selected-name parameter exists, and the output parameter
        /// is hooked only inside that branch. Each handler is removed before it is added, so
        /// calling this repeatedly never leaves duplicate subscriptions.
        /// </summary>
        protected virtual void AdviseParameters()
        {
            if (this.selectedParameterName != null &&
                !this.selectedParameterName.Undefined)
            {
                this.selectedParameterName.BeforeChange -=
                    new ParameterBeforeChangeEventHandler(
                        this.SelectedParameterName_BeforeChange);
                this.selectedParameterName.BeforeChange +=
                    new ParameterBeforeChangeEventHandler(
                        this.SelectedParameterName_BeforeChange);
                this.selectedParameterName.AfterChange -=
                    new ParameterEventHandler(
                        this.SelectedParameterName_AfterChange);
                this.selectedParameterName.AfterChange +=
                    new ParameterEventHandler(
                        this.SelectedParameterName_AfterChange);

                if (this.outputParameter != null)
                {
                    this.outputParameter.AfterChange -= 
                        new ParameterEventHandler(
                        this.OutputParameter_AfterChange);
                    this.outputParameter.AfterChange +=
                        new ParameterEventHandler(
                        this.OutputParameter_AfterChange);
                }
            }
        }

        /// <summary>
        /// Unlike AdviseParameters, this removes handlers even when the selected name is undefined.
        /// Removing a handler that was never added has no effect.
        /// </summary>
        protected virtual void UnadviseParameters()
        {
            if (this.selectedParameterName != null)
            {
                this.selectedParameterName.BeforeChange -= 
                    new ParameterBeforeChangeEventHandler(
                    this.SelectedParameterName_BeforeChange);
                this.selectedParameterName.AfterChange -=
                    new ParameterEventHandler(
                    this.SelectedParameterName_AfterChange);
            }

            if (this.outputParameter != null)
            {
                this.outputParameter.AfterChange -= 
                    new ParameterEventHandler(
                    this.OutputParameter_AfterChange);
            }
        }

        /// <summary>
        /// The old output parameter is dropped before the name changes, so updates to it can no
        /// longer reach the display between BeforeChange and AfterChange.
        /// </summary>
        protected virtual void SelectedParameterName_BeforeChange(
            Object sender, ParameterBeforeChangeEventArgs e)
        {
            if (this.outputParameter != null)
            {
                this.outputParameter.AfterChange -= 
                    new ParameterEventHandler(
                    this.OutputParameter_AfterChange);
                this.outputParameter = null;
            }
        }

        protected virtual void SelectedParameterName_AfterChange(
            Object sender, ParameterEventArgs e)
        {
            // The new output parameter is looked up by the selected name's value string and
            // subscribed with the same remove-then-add pattern.
            this.outputParameter = model.OutputParameters[
                this.selectedParameterName.ValueString];

            if (this.outputParameter != null)
            {
                this.outputParameter.AfterChange -= 
                    new ParameterEventHandler(
                    this.OutputParameter_AfterChange);
                this.outputParameter.AfterChange +=
                    new ParameterEventHandler(
                    this.OutputParameter_AfterChange);
            }
        }

        protected virtual void OutputParameter_AfterChange(
            Object sender, ParameterEventArgs e)
        {
            if (this.outputParameter != null)
            {
                this.UpdateDisplayedValue(this.outputParameter);
            }
        }

        /// <summary>
        /// Maps the parameterName chosen for the view to the output parameter for the cursor's new
        /// type. It returns early when no name is set or when the type is unchanged. Here
        /// spectralLines is a local copy of the list size that shadows the field.
        /// </summary>
        protected virtual void OnSIFrequencySelectorChange()
        {
            if (this.parameterName == null)
            {
                return;
            }

            int tmpCursorIndex = CursorToIndex();
            int spectralLines = 
                model.SetupParameters["FrequencySelector"].ValueDomain.ListSize;
            ParameterType tmpType = ParameterType.Undefined;

            if (tmpCursorIndex - spectralLines == 0)
            {
                tmpType = ParameterType.ACWeighted;
            }
            else if (tmpCursorIndex - spectralLines == 1)
            {
                tmpType = ParameterType.CZWeighted;
            }
            else
            {
                tmpType = ParameterType.Spectrum;
            }

            if (tmpType == this.parameterType)
            {
                return;
            }

            // The current output subscription is dropped before the lookup. If the lookup below
            // yields null, the view is left with no output parameter and parameterType keeps its
            // old value.
            if (this.outputParameter != null)
            {
                this.outputParameter.AfterChange -= 
                    new ParameterEventHandler(
                    this.OutputParameter_AfterChange);
                this.outputParameter = null;
            }

            switch (this.parameterName)
            {
                #region Pressure
                // Each pair of spectrum names shares one mapping: Spectrum keeps the parameter
                // itself, and ACWeighted and CZWeighted switch to the matching LAeq and LZeq
                // broadband outputs.
                case "PressureCPBLZeq":
                case "PressureCPBLAeq":
                    switch (tmpType)
                    {
                        case ParameterType.Spectrum:
                            this.outputParameter = model.OutputParameters[this.parameterName];
                            break;
                        case ParameterType.ACWeighted:
                            this.outputParameter = model.OutputParameters["PressureLAeq"];
                            break;
                        case ParameterType.CZWeighted:
                            this.outputParameter = model.OutputParameters["PressureLZeq"];
                            break;
                    }
                    break;

                case "PressureSurfaceCPBLZeq":
                case "PressureSurfaceCPBLAeq":
                    switch (tmpType)
                    {
                        case ParameterType.Spectrum:
                            this.outputParameter = model.OutputParameters[this.parameterName];
                            break;
                        case ParameterType.ACWeighted:
                            this.outputParameter = model.OutputParameters["PressureSurfaceLAeq"];
                            break;
                        case ParameterType.CZWeighted:
                            this.outputParameter = model.OutputParameters["PressureSurfaceLZeq"];
                            break;
                    }
                    break;

                case "PressureAllCPBLZeq":
                case "PressureAllCPBLAeq":
                    switch (tmpType)
                    {
                        case ParameterType.Spectrum:
                            this.outputParameter = model.OutputParameters[this.parameterName];
                            break;
                        case ParameterType.ACWeighted:
                            this.outputParameter = model.OutputParameters["PressureAllLAeq"];
                            break;
                        case ParameterType.CZWeighted:
                            this.outputParameter = model.OutputParameters["PressureAllLZeq"];
                            break;
                    }
                    break;
                #endregion

                #region Intensity
                case "IntensityCPBLZeq":
                case "IntensityCPBLAeq":
                    switch (tmpType)
                    {
                        case ParameterType.Spectrum:
                            this.outputParameter = model.OutputParameters[this.parameterName];
                            break;
                        case ParameterType.ACWeighted:
                            this.outputParameter = model.OutputParameters["IntensityLAeq"];
                            break;
                        case ParameterType.CZWeighted:
                            this.outputParameter = model.OutputParameters["IntensityLZeq"];
                            break;
                    }
                    break;

                case "IntensitySurfaceCPBLZeq":
                case "IntensitySurfaceCPBLAeq":
                    switch (tmpType)
                    {
                        case ParameterType.Spectrum:
                            this.outputParameter = model.OutputParameters[this.parameterName];
                            break;
                        case ParameterType.ACWeighted:
                            this.outputParameter = model.OutputParameters["IntensitySurfaceLAeq"];
                            break;
                        case ParameterType.CZWeighted:
                            this.outputParameter = model.OutputParameters["IntensitySurfaceLZeq"];
                            break;
                    }
                    break;

                case "IntensityAllCPBLZeq":
                case "IntensityAllCPBLAeq":
                    switch (tmpType)
                    {
                        case ParameterType.Spectrum:
                            this.outputParameter = model.OutputParameters[this.parameterName];
                            break;
                        case ParameterType.ACWeighted:
                            this.outputParameter = model.OutputParameters["IntensityAllLAeq"];
                            break;
                        case ParameterType.CZWeighted:
                            this.outputParameter = model.OutputParameters["IntensityAllLZeq"];
                            break;
                    }
                    break;
                #endregion

                #region Sound Power
                case "SoundPowerCPBLZeq":
                case "SoundPowerCPBLAeq":
                    switch (tmpType)
                    {
                        case ParameterType.Spectrum:
                            this.outputParameter = model.OutputParameters[this.parameterName];
                            break;
                        case ParameterType.ACWeighted:
                            this.outputParameter = model.OutputParameters["SoundPowerLAeq"];
                            break;
                        case ParameterType.CZWeighted:
                            this.outputParameter = model.OutputParameters["SoundPowerLZeq"];
                            break;
                    }
                    break;

                case "SoundPowerSurfaceCPBLZeq":
                case "SoundPowerSurfaceCPBLAeq":
                    switch (tmpType)
                    {
                        case ParameterType.Spectrum:
                            this.outputParameter = model.OutputParameters[this.parameterName];
                            break;
                        case ParameterType.ACWeighted:
                            this.outputParameter = model.OutputParameters["SoundPowerSurfaceLAeq"];
                            break;
                        case ParameterType.CZWeighted:
                            this.outputParameter = model.OutputParameters["SoundPowerSurfaceLZeq"];
                            break;
                    }
                    break;

                case "SoundPowerAllCPBLZeq":
                case "SoundPowerAllCPBLAeq":
                    switch (tmpType)
                    {
                        case ParameterType.Spectrum:
                            this.outputParameter = model.OutputParameters[this.parameterName];
                            break;
                        case ParameterType.ACWeighted:
                            this.outputParameter = model.OutputParameters["SoundPowerAllLAeq"];
                            break;
                        case ParameterType.CZWeighted:
                            this.outputParameter = model.OutputParameters["SoundPowerAllLZeq"];
                            break;
                    }
                    break;
                #endregion

                #region PI Index
                case "PIIndexCPBLeq":
                    switch (tmpType)
                    {
                        case ParameterType.Spectrum:
                            this.outputParameter = model.OutputParameters[this.parameterName];
                            break;
                        case ParameterType.ACWeighted:
                            this.outputParameter = model.OutputParameters["PIIndexLAeq"];
                            break;
                        case ParameterType.CZWeighted:
                            this.outputParameter = model.OutputParameters["PIIndexLZeq"];
                            break;
                    }
                    break;

                case "PIIndexSurfaceCPBLeq":
                    switch (tmpType)
                    {
                        case ParameterType.Spectrum:
                            this.outputParameter = model.OutputParameters[this.parameterName];
                            break;
                        case ParameterType.ACWeighted:
                            this.outputParameter = model.OutputParameters["PIIndexSurfaceLAeq"];
                            break;
                        case ParameterType.CZWeighted:
                            this.outputParameter = model.OutputParameters["PIIndexSurfaceLZeq"];
                            break;
                    }
                    break;

                case "PIIndexAllCPBLeq":
                    switch (tmpType)
                    {
                        case ParameterType.Spectrum:
                            this.outputParameter = model.OutputParameters[this.parameterName];
                            break;
                        case ParameterType.ACWeighted:
                            this.outputParameter = model.OutputParameters["PIIndexAllLAeq"];
                            break;
                        case ParameterType.CZWeighted:
                            this.outputParameter = model.OutputParameters["PIIndexAllLZeq"];
                            break;
                    }
                    break;
                #endregion

                // An unlisted name has a counterpart only for Spectrum. For ACWeighted or
                // CZWeighted, outputParameter stays null, so neither the type nor the subscription
                // changes.
                default:
                    switch (tmpType)
                    {
                        case ParameterType.Spectrum:
                            this.outputParameter = model.OutputParameters[this.parameterName];
                            break;
                    }
                    break;
            }

            // parameterType is committed only together with a found output parameter, so a failed
            // lookup can be retried on the next selector change.
            if (this.outputParameter != null)
            {
                this.parameterType = tmpType;

                this.outputParameter.AfterChange -= 
                    new ParameterEventHandler(
                    this.OutputParameter_AfterChange);
                this.outputParameter.AfterChange +=
                    new ParameterEventHandler(
                    this.OutputParameter_AfterChange);
            }
        }

        /// <summary>
        /// Resolves the selection to its referenced parameter, then fills the cursor slot and the
        /// broadband parameters from that parameter's UserObject. It labels the panel and redraws
        /// the display. It returns the selected value string, or "" when the parameter is null or
        /// undefined, in which case the label is cleared and the display is redrawn from whatever
        /// the cursor slot holds.
        /// </summary>
        protected string UpdateSelectedParameter(
            IParameter parameter, string currentParameterName)
        {
            string
                localName = "",
                valueString = "";
            UserObject
                userObj = null;

            if (parameter != null && !parameter.Undefined)
            {
                IParameter refParameter =
                    GetParameter(parameter.ValueString);

                if (refParameter != null)
                {
                    IParameter cursorParameter =
                        this.FindCursorParameter(refParameter, out userObj);

                    // CompassViewController displays the referenced parameter itself rather than
                    // its cursor parameter.
                    if (this is CompassViewController)
                    {
                        cursorParameter = refParameter;
                    }

                    if (cursorParameter != null)
                    {
                        // The previous cursor parameter is released before the new one is
                        // subscribed, so only one parameter feeds afterChange at a time. The extra
                        // remove on the new parameter prevents a double subscription when it is
                        // the same object.
                        if (this.parameters[spIndex] != null)
                        {
                            this.parameters[spIndex].AfterChange -=
                                this.afterChange;
                            this.parameters[spIndex] = null;
                        }

                        cursorParameter.AfterChange -= afterChange;
                        cursorParameter.AfterChange += afterChange;

                        this.parameterNames[spIndex] = cursorParameter.Name;
                        this.parameters[spIndex] = cursorParameter;
                    }
                    else
                    {
                        this.parameterNames[spIndex] = noParameterName;
                        this.parameters[spIndex] = null;
                    }

                    // When the UserObject is null, parameterBroadBandAC and parameterBroadBandCZ
                    // keep their values from the previous selection.
                    if (userObj != null)
                    {
                        this.parameterBroadBandAC =
                            this.GetParameter(userObj.BroadBandParameterAC);
                        this.parameterBroadBandCZ =
                            this.GetParameter(userObj.BroadBandParameterCZ);

                        if (!(this is CompassViewController))
                        {
                            UserObject
                                subUserObj;
                            IParameter
                                subParameter;

                            // Outside CompassViewController each broadband parameter is replaced
                            // by its own cursor parameter when one exists. Otherwise the broadband
                            // parameter named by the UserObject is kept.
                            subParameter = FindCursorParameter(
                                parameterBroadBandAC, out subUserObj);
                            if (subParameter != null)
                            {
                                parameterBroadBandAC = subParameter;
                            }

                            subParameter = FindCursorParameter(
                                parameterBroadBandCZ, out subUserObj);
                            if (subParameter != null)
                            {
                                parameterBroadBandCZ = subParameter;
                            }
                        }
                    }
                }

                if (refParameter != null)
                {
                    localName = refParameter.LocalName;
                }
                valueString = parameter.ValueString;
            }

            currentParameterName = valueString;

            this.toolBarPanel.ParameterLabelIsVisible = true;
            this.toolBarPanel.ParameterLabel.Text = localName;
            this.UpdateDisplayedValue(this.parameters[spIndex]);

            return valueString;
        }

        /// <summary>
        /// Accepts either one short per spectral line or two per line. In the two-per-line layout
        /// the second half holds the breakpoints, so with 31 lines a length of 31 or 62 passes and
        /// any other length fails.
        /// </summary>
        private bool ValidData(short[] values)
        {
            if (values.Length == this.spectralLines)
            {
                return true;
            }
            else if (values.Length == this.spectralLines * 2)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Pushes one value to the panel. In Spectrum mode it reads the value at cursorIndex, the
        /// breakpoint and the status. In ACWeighted or CZWeighted mode it reads the matching
        /// broadband parameter. A null or undefined parameter shows the same value used at
        /// construction, with status none.
        /// </summary>
        protected virtual void UpdateDisplayedValue(
            IParameter parameter)
        {
            if (parameter == null || parameter.Undefined)
            {
                this.toolBarPanel.SetValue(unchecked((short) 0x8000), StatusCategory.none);
            }
            else
            {
                #region all local vars
                // 999 marks that no breakpoint was read, and only a two-part array or a broadband
                // array replaces it. value keeps its initial short if neither branch assigns one,
                // for example in Spectrum mode when cursorIndex is not below spectralLines.
                short
                    si_stat = 0,
                    value = unchecked((short) 0x8000),
                    breakpoint = 999;
                StatusCategory
                    statCateg = StatusCategory.none;
                IParameter
                    statParameter = null,
                    broadBandParameter = null;
                #endregion

                switch (this.parameterType)
                {
                    case ParameterType.Spectrum:
                        if (this.cursorIndex < this.spectralLines)
                        {
                            short[] values = (short[]) parameter.Value;

                            // When the array length does not fit the line count, the method
                            // returns without touching the panel, so the previous value stays
                            // visible.
                            if (!this.ValidData(values))
                            {
                                return;
                            }

                            value = values[this.cursorIndex];

                            if (this.spectralLines < values.Length)
                            {
                                breakpoint = values[
                                    this.spectralLines + this.cursorIndex];
                            }

                            statParameter = this.SIStatusParameter(parameter);

                            if (statParameter != null &&
                                !statParameter.Undefined)
                            {
                                si_stat = ((short[]) statParameter.
                                    Value)[this.cursorIndex];
                            }

                            // AddExcludedBands can change the status word for the cursor's band
                            // before the status is evaluated.
                            this.AddExcludedBands(ref si_stat, cursorIndex);
                        }
                        break;

                    case ParameterType.ACWeighted:
                    case ParameterType.CZWeighted:
                        if (this.parameterType == ParameterType.ACWeighted)
                        {
                            broadBandParameter = this.parameterBroadBandAC;
                        }
                        else
                        {
                            broadBandParameter = this.parameterBroadBandCZ;
                        }
                        break;
                }

                if (broadBandParameter != null && 
                    !broadBandParameter.Undefined)
                {
                    // A rank-0 broadband parameter gives only a value, with no breakpoint or
                    // status, so the panel uses the two-argument SetValue with status from a zero
                    // word. An array gives the value at [0] and the breakpoint at [1], and the
                    // status is taken from its status parameter.
                    if (broadBandParameter.Rank == 0)
                    {
                        value = broadBandParameter.ValueInt16;
                    }
                    else
                    {
                        value = ((short[]) 
                            broadBandParameter.Value)[0];
                        breakpoint = ((short[]) 
                            broadBandParameter.Value)[1];
                        statParameter = 
                            this.SIStatusParameter(broadBandParameter);

                        if (statParameter != null &&
                            !statParameter.Undefined)
                        {
                            si_stat = statParameter.ValueInt16;
                        }
                    }
                }

                statCateg = this.EvaluateSIStatus((ushort)si_stat);

                // Only when a breakpoint was read is the direction updated. The direction is
                // positive when bit 0x1000 is clear. It is written to the CompassDirection output
                // parameter, shown on the panel and passed to FinishUpdateDisplayedValue.
                if (breakpoint != 999)
                {
                    this.wasPositive = this.isPositive;
                    this.isPositive = (breakpoint & 0x1000) == 0x0;

                    model.OutputParameters["CompassDirection"].ValueBoolean =
                        this.isPositive;

                    this.toolBarPanel.SetValue(
                        value, this.isPositive, statCateg);
                    this.FinishUpdateDisplayedValue(value);
                }
                else
                {
                    this.toolBarPanel.SetValue(value, statCateg);
                }
            }
        }

        /// <summary>
        /// This hook is empty here. It is called only after a breakpoint was read, with the value
        /// just shown.
        /// </summary>
        protected virtual void FinishUpdateDisplayedValue(
            short currentCursorValue)
        {
        }

        #region FindCursorParameter
        /// <summary>
        /// Follows a parameter's UserObject to the parameter named as its cursor. It returns null
        /// and a null userObject for a null parameter, and a null cursor when there is no
        /// UserObject. The cast throws if UserObject holds another type.
        /// </summary>
        protected IParameter FindCursorParameter(
            IParameter parameter, out UserObject userObject)
        {
            userObject = null;

            if (parameter == null)
            {
                return null;
            }

            IParameter cursorParameter = null;

            userObject = (UserObject) parameter.UserObject;
            
            if (userObject != null)
            {
                cursorParameter = this.GetParameter(userObject.CursorParameter);
            }

            return cursorParameter;
        }

        #endregion

        #region CursorToIndex

        /// <summary>
        /// Returns the position of the current value of the
        /// parameterFrequencySelector in its value domain list.
        /// </summary>
        /// <returns>index of the current frequency selector value</returns>
        protected int CursorToIndex()
        {
            // Linear search comparing the selector's value string with each list item's string
            // form, where the first match wins. For example, a value equal to item 3's string
            // returns 3.
            int result = -1;
            IValueDomainListCollection list = this.parameterFrequencySelector.ValueDomain.List;

            for(int i = 0; i < list.Count; i++)
            {
                if (this.parameterFrequencySelector.ValueString == list[i].Value.ToString())
                {
                    result = i;
                    break;
                }
            }

            if (result < 0)
            {
                throw new InvalidOperationException("SIViewController.CursorToIndex: value and domain mismatch!");
            }

            return result;
        }

        /// <summary>
        /// Returns the value at the given position in the value domain
        /// list of the parameterFrequencySelector.
        /// </summary>
        /// <param name="index">position in the value domain list</param>
        /// <returns>A string with the value at the given position.</returns>
        protected string IndexToCursor(int index)
        {
            string result = "";
            IValueDomainListCollection list = this.parameterFrequencySelector.ValueDomain.List;

            // The index must lie in 0 to Count - 1. For example, index 3 returns item 3's string,
            // and -1 or Count throws ArgumentOutOfRangeException.
            if ((index > - 1) && (index < list.Count))
            {
                result = list[index].Value.ToString();
            }
            else
            {
                throw new ArgumentOutOfRangeException("SIViewController.IndexToCursor: index = " + index);
            }

            return result;
        }

        #endregion

        #region Toolbar Event Handling
        /// <summary>
        /// This is empty here. The label click has no effect unless a subclass overrides it.
        /// </summary>
        protected virtual void tbpParamLabel_Click(Object sender, EventArgs e)
        {
        }

        protected void tbpPrevFrequency_Click(Object sender, EventArgs e)
        {
            ((CppControl)sender).IsActive = true;
            // The previous and next buttons do not move the cursor themselves. They queue a
            // command with the frequency selector parameter, and the resulting change returns
            // through UpdateValue.
            form.Dispatcher.PutCommand("PreviousFrequency",
                this.parameterFrequencySelector, true);
        }

        protected void tbpFrequencySelector_Click(Object sender, EventArgs e)
        {
            ((CppControl)sender).IsActive = true;

            Point currentLocation = 
                this.toolBarPanel.FrequencySelector.GlobalLocation;

            // The dropdown is anchored at the right edge of the selector control, level with its
            // top, in global coordinates.
            Point

            labelPoint = new Point(currentLocation.X +
                this.toolBarPanel.FrequencySelector.Width,
                this.toolBarPanel.FrequencySelector.GlobalLocation.Y);

            this.dropdownReason = 1;

            this.HandleEnumSetup(labelPoint, this.parameterFrequencySelector, true);
        }

        protected void tbpNextFrequency_Click(Object sender, EventArgs e)
        {
            ((CppControl)sender).IsActive = true;
            form.Dispatcher.PutCommand("NextFrequency",
                this.parameterFrequencySelector, true);
        }

        /// <summary>
        /// Computes the status word for the current cursor the same way UpdateDisplayedValue does,
        /// without the value or the ValidData check, and opens the status panel under a header
        /// built from the cursor parameter's name. The sender must be a CppButton. Nothing happens
        /// while the cursor slot is empty.
        /// </summary>
        protected void tbpSmiley_Click(Object sender, EventArgs e)
        {
            ((CppControl)sender).IsActive = true;

            IParameter parameter = this.parameters == null ? 
                null : this.parameters[spIndex];

            if (parameter == null)
            {
                return;
            }

            short si_stat = 0;
            IParameter statParam = null;

            switch (this.parameterType)
            {
                case ParameterType.Spectrum:
                    statParam = SIStatusParameter(parameter);

                    if(statParam != null && !statParam.Undefined)
                    {
                        si_stat = ((short[])statParam.Value)[cursorIndex];
                    }

                    this.AddExcludedBands(ref si_stat, this.cursorIndex);
                    break;

                case ParameterType.ACWeighted:
                case ParameterType.CZWeighted:
                    IParameter broadBandParam = null;

                    if (this.parameterType == ParameterType.ACWeighted)
                    {
                        broadBandParam = this.parameterBroadBandAC;
                    }
                    else
                    {
                        broadBandParam = this.parameterBroadBandCZ;
                    }
                    
                    // Unlike UpdateDisplayedValue, the broadband status is read here whatever the
                    // broadband parameter's rank.
                    if (broadBandParam != null && !broadBandParam.Undefined)
                    {
                        statParam = this.SIStatusParameter(broadBandParam);

                        if (statParam != null && !statParam.Undefined)
                        {
                            si_stat = statParam.ValueInt16;
                        }
                    }
                    break;
            }

            string header = SmileyHeader(parameter.LocalName,
                this.parameterFrequencySelector.Name);

            this.ShowMeasStatusPanel(
                (CppControl) (CppButton) sender, (ushort) si_stat, header, true);
        }
        #endregion

        /// <summary>
        /// Finds currentValue and the first entry of FrequencyListO inside FrequencyList. For
        /// ThirdOctaves it converts the position to an index into FrequencyListO and rewrites
        /// currentValue with that entry. Other bandwidths return the raw position unchanged. It
        /// returns -1 for the undefined text, and when a value is missing the raw result is
        /// returned without conversion.
        /// </summary>
        internal int SetSIFrequencyValue(
            CpbBandwidth bandwidth, ref string currentValue)
        {
            if(currentValue == this.undefValueText)
            {
                return -1;
            }

            int index;
            int FreqFirstIndex = -1;
            int freqIndex = -1;

            string freqFirst = SINoSaveParameterGroup.FrequencyListO[0]; 

            string[] ExtFreqList = SINoSaveParameterGroup.FrequencyList;
                
            // The scan stops at the index where both positions are known. index ends below Length
            // only if both were found, and that condition gates the conversion.
            for( index = 0; index < ExtFreqList.Length; index++ )
            {
                if(currentValue == ExtFreqList[index])
                {
                    freqIndex = index;
                }
                    
                if(freqFirst == ExtFreqList[index])
                {
                    FreqFirstIndex = index;
                }

                if(FreqFirstIndex > -1 && freqIndex > -1)
                {
                    break;
                }
            }

            if(index < ExtFreqList.Length)
            {
                if(bandwidth == CpbBandwidth.ThirdOctaves)
                {
                    // The position is shifted by the offset of the list's first entry and then
                    // divided by 3. With FreqFirstIndex 0 and freqIndex 5, (5 + 1) / 3 = 2. With
                    // FreqFirstIndex 2 and freqIndex 7, (7 + 2) / 3 - 1 = 2. With FreqFirstIndex 1
                    // and freqIndex 7, 7 / 3 = 2.
                    switch(FreqFirstIndex)
                    {
                        case 0:
                            freqIndex++;
                            break;
                        case 2:
                            freqIndex += 2;
                            break;
                    }

                    freqIndex = freqIndex / 3 - (FreqFirstIndex == 2 ? 1 : 0);
                    currentValue = SINoSaveParameterGroup.FrequencyListO[freqIndex];
                }
            }

            return freqIndex;
        }

        #endregion

        /// <summary>
        /// This controller reads nothing from XML and writes nothing to it. Both overrides are
        /// empty.
        /// </summary>
        protected override void ParseElement(BKXmlTextReader xmlReader)
        {
        }

        public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
        {
        }

        #region ILocalizable Members

        /// <summary>
        /// Localize does no work here and always reports success.
        /// </summary>
        public virtual bool Localize(ILocalizationManager lm, Assembly assembly, string contextName, string componentName)
        {
            return true;
        }

        #endregion
    }
}
