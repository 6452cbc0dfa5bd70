/*
 * Drives a spectrum view that shows two graphs, each handled by a nested graph controller that
 * connects to seven related parameters (spectrum, two broadband values, three cursor values and a
 * status array) and pushes their values into the view. The outer controller is built from XML,
 * where each Graph element creates one graph controller; after that it reacts to setup parameters
 * by name, so a change of the selected or reference parameter reconnects graph 0 or graph 1. Data
 * availability and the label menus clear or restore each graph's list of selectable parameters. In
 * a non-dB display, clicking a spectrum value opens a number panel; the entry is scaled to
 * hundredths, range-checked and sent back as a manual-data request, and status bit 3 decides
 * whether it replaces or swaps an existing manual value. Serial-measurement icons, cursor and full
 * scale follow their parameters, and both levels write their state back to XML.
 */
using System;
using System.Xml;
using System.Drawing;
using System.Collections;
using PRIROLOR.BasicEnv.DebugTraces;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.Platform.Data;
using EventHandler = System.EventHandler;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Owns the two graph controllers and the shared spectrum view, and routes setup-parameter
	/// changes, label clicks and menu choices to the right graph. Code here assumes graphs[0] and
	/// graphs[1] exist once construction has finished.
	/// </summary>
	public class RTSpectrumController : BaseSpectrumController 
	{
        /// <summary>
        /// Index into the outer parameters array where the constructors and
        /// InitializeSpectrumParameters place "SelectedRTParameter"; the label click handlers,
        /// SelectedItem and Initialize all read that slot through this constant.
        /// </summary>
        private const int selectedRTParameter = 5;
        /// <summary>
        /// Index of "SelectedRTRefParameter" in the outer parameters array, one slot after the
        /// selected parameter; TableExit_AfterChange relies on the same order when it writes table
        /// column i to slot i + 5.
        /// </summary>
        private const int selectedRTRefParameter = 6;
		
		/// <summary>
		/// Controls one graph of the shared spectrum view. ConnectAllParameters fills its
		/// parameters array so that slots 0 to 6 match the cases of UpdateValue. The class also
		/// handles manual editing of a single spectrum value through a number input panel.
		/// </summary>
		protected class RTGraphController : BaseSpectrumController.BaseGraphController
		{
            /// <summary>
            /// Holds the selectable parameter list while it is hidden. ClearAvailableParameters
            /// moves the live list here and RestoreAvailableParameters moves it back, so the list
            /// survives being cleared.
            /// </summary>
            private UserInterfaceParameterCollection availableParametersOld;
            /// <summary>
            /// Text the number panel offers as the value to revert to: the current or manual value
            /// at the clicked frequency, or the localized "GUI.Undefined" text when that value is
            /// -32768.
            /// </summary>
            private string  revertToValueString = string.Empty;
            private string startValueString = string.Empty;
            
            private Point numberInputPanelLocation = new Point();
            private IParameter valueInputParameter;
            /// <summary>
            /// Accepted range for manual input in hundredths, checked in NumberInputPanelClosed: 1
            /// to 10000, shown to the user as 0.01 to 100.00.
            /// </summary>
            private short TMin = 1, TMax = 10000;
            /// <summary>
            /// Request object reused for every manual-data write; frequencyIndex is set on each
            /// value click and read again when the panel closes.
            /// </summary>
            private Calculations.CalculationSupport.ManualData manualDataValue = new PRIROLOR.BasicEnv.Calculations.CalculationSupport.ManualData();
            /// <summary>
            /// Value at the clicked frequency before editing. NumberInputPanelClosed compares the
            /// new entry with it to choose between dropping a manual value and storing a new one.
            /// </summary>
            private short revertValue;
            /// <summary>
            /// Sender of the last ValueClick, kept so the deferred callback, which receives only
            /// the event args, can reach the clicked control.
            /// </summary>
            private object sender1;

            /// <summary>
            /// Raised by UpdateDescriptors when the connected parameter carries an axis descriptor;
            /// the outer controller subscribes and redraws both graphs.
            /// </summary>
            public EventHandler DescriptorChanged;
			
			/// <summary>
			/// XML-driven constructor; the base constructor runs first with the reader, so any
			/// fields it sets are in place before the group scan below.
			/// </summary>
			public RTGraphController(IModel model, object parent, DynamicForm form, ArrayList parameterGroups, ArrayList selectionCollections, BKXmlTextReader xmlReader, CppSpectrumView spectrum, int graphNumber) 
							: base(model, parent, form, parameterGroups, selectionCollections, xmlReader, spectrum, graphNumber) 
			{
				// Finds the internal display-parameter group to use as the selectable list and
				// keeps a second reference in availableParametersOld. It also flags the group
				// whose name equals groupName as in use. With duplicate names, the last match wins
				// for the list.
				for (int i = parameterGroups.Count, j = 0; j < i; j++) 
				{
					if (((UserInterfaceParameterCollection)parameterGroups[j]).Name == "_INTERNAL_ Spectrum RTDisplay Parameters") 
					{
                        availableParameters = ((UserInterfaceParameterCollection)parameterGroups[j]);
                        availableParametersOld = availableParameters;
                    }
                    if (((UserInterfaceParameterCollection)parameterGroups[j]).Name == groupName)
                    {
                        ((UserInterfaceParameterCollection)parameterGroups[j]).InUse = true;
                    }
				}
                 
                // Every graph subscribes to the same spectrum's ValueClick, so each click reaches
                // both graph controllers; the callback filters on graphNumber.
                spectrum.ValueClick += new EventHandler(spectrum_ValueClick);

                // Scratch scalar used only to format and edit one spectrum value: Value is stored
                // in hundredths (Units100) and shown as Units, so a stored 250 is edited as 2.50.
                valueInputParameter = ParameterFactory.CreateScalarParameter("TEMP", DataType.Short);
                valueInputParameter.Unit = ModelUnits.Units100;
                valueInputParameter.UnitOutput = ModelUnits.Units;
			}
			
			/// <summary>
			/// Constructor used when no XML is present; it skips the group scan, so
			/// availableParameters stays as the base leaves it until Initialize runs.
			/// </summary>
			public RTGraphController(IModel model, object parent, DynamicForm form, CppSpectrumView spectrum, int graphNumber) : base(model, parent, form, spectrum, graphNumber)
			{
			    spectrum.ValueClick += new EventHandler(spectrum_ValueClick);

                valueInputParameter = ParameterFactory.CreateScalarParameter("TEMP", DataType.Short);
                valueInputParameter.Unit = ModelUnits.Units100;
                valueInputParameter.UnitOutput = ModelUnits.Units;
			}

            /// <summary>
            /// Hands the base the current availableParameters field rather than the incoming
            /// collection, then repeats the constructor's group scan so the internal group and the
            /// InUse flag are set for graphs built without XML.
            /// </summary>
            internal override void Initialize(ArrayList parameterGroups, UserInterfaceParameterCollection availableParametersNotUsed, IParameter parameter)
            {
                base.Initialize(parameterGroups, availableParameters, parameter);
                
                for (int i = parameterGroups.Count, j = 0; j < i; j++)
                {
                    if (((UserInterfaceParameterCollection)parameterGroups[j]).Name == "_INTERNAL_ Spectrum RTDisplay Parameters") 
                    {
                        availableParameters = ((UserInterfaceParameterCollection)parameterGroups[j]);
                        availableParametersOld = availableParameters;
                    }
                    if (((UserInterfaceParameterCollection)parameterGroups[j]).Name == groupName)
                    {
                        ((UserInterfaceParameterCollection)parameterGroups[j]).InUse = true;
                    }
                }

            }

			/// <summary>
			/// Releases this graph once: handlers and parameter connections go first, then the
			/// hidden parameter list is disposed. base.Dispose sits in finally so it runs even if
			/// unsubscribing throws.
			/// </summary>
			protected override void Dispose(bool disposing)
			{
                if (disposed == false)
                {
                    try
                    {
                        // Se till att det enbart finns en destruktor i taget
                        lock (this)
                        {
                            if (disposing)
                            {
                                // A new delegate for the same instance method compares equal to
                                // the one added in the constructor, so this removes the original
                                // subscription.
                                spectrum.ValueClick -= new EventHandler(spectrum_ValueClick);
                                Disconnect();
                                if (availableParametersOld != null)
                                {
                                    availableParametersOld.Dispose();
                                    availableParametersOld = null;
                                }

                                this.parent = null;
                                this.valueInputParameter = null;
                            }
                        }
                    }
                    finally
                    {
                        base.Dispose(disposing);
                    }
                }
            }
            
            /// <summary>
            /// Reads the status array connected in slot 6 by ConnectAllParameters; frequencyIndex
            /// must lie inside that array. Example: a status of 12 (binary 1100) has bit 3 set, so
            /// the value counts as manual.
            /// </summary>
            private bool IsManuallyModified(int frequencyIndex)
            {
                uint stat = (uint)((int[])parameters[6].Value)[frequencyIndex];
                uint mask = 1;
                mask <<= 3; //Bit 3 shall indicate a manually modified value.  See calc documentation...
                return ((stat & mask) != 0);
            }

            /// <summary>
            /// Runs on the view's event; the real work is queued on the form dispatcher so that it
            /// runs as a dispatcher callback rather than inside the click event.
            /// </summary>
            private void spectrum_ValueClick(object sender, EventArgs e)
            {
                sender1 = sender;
                form.Dispatcher.PutCallback(new CommandDispatcher.CallbackDelegate(spectrum_ValueClickCallback), e, true, true);
            }

            /// <summary>
            /// Prepares and opens the number panel for the clicked frequency. The click location
            /// and active state are set before the graph check, so every graph controller does this
            /// for each click.
            /// </summary>
            private void spectrum_ValueClickCallback(object e)
            {
                CppControl spec = (CppControl)sender1;

                spec.IsActive = true;
                numberInputPanelLocation = new Point(spec.GlobalLocation.X + spec.Width, spec.GlobalLocation.Y);
                // Both graphs receive every click; only the graph whose number matches the clicked
                // graph goes on.
                if (((CppSpectrumView.SmileyClickEventArgs)e).graphNumber != graphNumber)
                    return;

                string functionName = GetRelationSelectorParameter().Text();
                
                IPersistentDataFunctionProject currentProject = (IPersistentDataFunctionProject)model.SetupParameters["WorkingProject"].Value;
                IPersistentDataRelation relation = currentProject.Functions[Function].Relations[functionName];
                // No editing in a dB display, when nothing or an undefined parameter is connected,
                // or when the project's relation for the selected function is temporary and the
                // parameter name lacks "Average".
                if (spectrum.UnitString == "dB" || parameters[0] == null || parameters[0].Name == noParameterName ||
                        parameters[0].Undefined || (parameters[0].Name.IndexOf("Average") == -1 && relation != null && relation.Temporary == true))
                    return;

                int cursorPos = ((CppSpectrumView.SmileyClickEventArgs)e).cursorPosition;
                short actValue = ((short[])parameters[0].Value)[cursorPos];
                // revertValue starts equal to the shown value; for a manual value it is read again
                // after the swap below.
                revertValue = ((short[])parameters[0].Value)[cursorPos];

                // Update local manual input value
                manualDataValue.frequencyIndex = cursorPos;
                // Formats the shown value through the hundredths parameter, so both panel strings
                // start as the current value's text.
                valueInputParameter.Value = actValue;
                revertToValueString = valueInputParameter.Text();
                startValueString = valueInputParameter.Text();
                // Special case if no frequencies selected then no valid value; start at 0.5
                if (valueInputParameter.ValueInt16 == -32768)
                {
                    // For an undefined value the panel offers "Undefined" as the revert text and
                    // starts at 50 hundredths (0.50). The scratch parameter is then reset to the
                    // original -32768.
                    revertToValueString = model.Localization.GetString("GUI.Undefined");
                    valueInputParameter.ValueInt16 = 50;
                    startValueString = valueInputParameter.Text();
                    valueInputParameter.Value = actValue;
                }

                // A manual value at this frequency is shown swapped with its automatic value, so
                // both are needed for the panel.
                bool isManual = IsManuallyModified(manualDataValue.frequencyIndex);
                if (isManual) 
                {
                    // Update manual input value in spectrum
                    IParameter manualdata = model.SetupParameters["ManualData"];
                    // First write asks for a swap with update off. The next read of slot 0 then
                    // takes the manual value as revertValue, and the second write of the same
                    // request swaps back to the automatic value.
                    manualDataValue.function = Calculations.BACalculation.SuppFunc.T2;
                    manualDataValue.name = parameters[0].Name;
                    manualDataValue.newValue = false;       // Swap old for new
                    manualDataValue.swap = true;
                    manualDataValue.update = false;
                    manualdata.Value = manualDataValue;     // Update 

                    // Relies on the manualdata assignment above having already changed the slot 0
                    // value array.
                    revertValue = ((short[])parameters[0].Value)[cursorPos];        // Get the manual value
                    this.valueInputParameter.Value = revertValue;
                    revertToValueString = valueInputParameter.Text();
                    if (valueInputParameter.ValueInt16 == -32768)
                    {
                        revertToValueString = model.Localization.GetString("GUI.Undefined");
                    }

                    this.valueInputParameter.Value = actValue;
                    manualdata.Value = manualDataValue;                     // Back to Auto value...
                }

                // The panel's result arrives in NumberInputPanelClosed through
                // numberInputPanelString.
                ShowNumberInputPanel(this.valueInputParameter, this.numberInputPanelLocation, this.numberFormatInfo,
										this.startValueString, this.revertToValueString);
            }
        
            /// <summary>
            /// Turns the panel text into hundredths, checks the range and queues a ManualData write
            /// whose flags depend on whether a manual value already exists at the edited frequency.
            /// </summary>
            protected override void NumberInputPanelClosed(bool ok)
            {
                base.NumberInputPanelClosed(ok);
                if (ok == true)
                {
                    // Stays -1 when the text cannot be converted, which is below TMin and so leads
                    // to the out-of-range message rather than a write.
                    short sdata = -1;

                    // Choosing the localized "Undefined" text stores -32768 and skips the range
                    // check.
                    if (this.numberInputPanelString == model.Localization.GetString("GUI.Undefined"))
                    {
                        sdata = -32768;
                    }
                    else
                    {
                        try
                        {
                            // Rounds half away from zero before the cast truncates: "0.456" gives
                            // 45.6 + 0.5 = 46.1, stored as 46, and "-1.5" gives -150 - 0.5 =
                            // -150.5, stored as -150.
                            if (numberInputPanelString.Length > 0 && numberInputPanelString[0] == '-')
                            {
                                sdata = (short)(100.0F * Convert.ToSingle(this.numberInputPanelString, this.numberFormatInfo) - 0.5F);
                            }
                            else
                            {
                                sdata = (short)(100.0F * Convert.ToSingle(this.numberInputPanelString, this.numberFormatInfo) + 0.5F);
                            }
                        }
                        catch
                        {
                        }

                        // Negative input and zero always fail here, since TMin is 1.
                        if (sdata < TMin || sdata > TMax)
                        {
                            string message = model.Localization.GetString("GUI.General.NumberOutOfRange") + numberInputPanelString;
                            string tmp = "\n" + model.Localization.GetString("GUI.General.Range") + ": ";
                            message = message + tmp + (TMin / 100.0F).ToString(numberFormatInfo) + " – " + (TMax / 100.0F).ToString(numberFormatInfo);
                            // The Yes/No box hands the answer to ValueOutOfRange, which reopens
                            // the panel on Yes; this method returns without writing.
                            ShowMessageBox(message, PopUpButtons.YesAndNo, PopUpSeverity.Error, new MessageBoxClass.OnAnswered(this.ValueOutOfRange));
                            return;
                        }
                    }

                    IParameter manualdata = model.SetupParameters["ManualData"];
                    bool isManual = IsManuallyModified(manualDataValue.frequencyIndex);
                    // The flag sets below follow the code's own comments: matching revertValue
                    // removes the local value by swapping back, a different value stores a new
                    // manual value, and a frequency with no manual value gets a new value with
                    // swap set.
                    if (isManual)
                    {
                        if (revertValue == sdata)         // Same as original value => remove local value
                        {
                            manualDataValue.newValue = false;
                            manualDataValue.swap = true;
                            manualDataValue.update = true;
                        }
                        else
                        {                               // New manual value
                            manualDataValue.newValue = true;
                            manualDataValue.swap = false;
                            manualDataValue.update = true;
                        }
                    }
                    else
                    {
                        manualDataValue.newValue = true;
                        manualDataValue.swap = true;
                        manualDataValue.update = true;
                    }
                
                    // The function and parameter name are refilled because a request reused from
                    // an earlier click may hold stale fields.
                    manualDataValue.function = Calculations.BACalculation.SuppFunc.T2;
                    manualDataValue.name = parameters[0].Name;          // Curr mode, RT or Lp
                    manualDataValue.value = sdata;          // Update 
                    
                    // Queued through the dispatcher rather than assigned directly as in the click
                    // callback.
                    form.Dispatcher.PutParameter(manualdata, manualDataValue, true, true);
                }
            }

            /// <summary>
            /// Answer handler for the out-of-range message; Yes reopens the panel with the same
            /// start and revert strings, while any other answer leaves the value unchanged.
            /// </summary>
            protected void ValueOutOfRange(PopUpAnswer answer)
            {
                if (answer == PopUpAnswer.Yes)
                {
                    ShowNumberInputPanel(this.valueInputParameter, this.numberInputPanelLocation, this.numberFormatInfo,
                        this.startValueString, this.revertToValueString);
                }
            }

			/// <summary>
			/// Falls back to the hidden list while the live list is cleared, so callers see a list
			/// whenever either field holds one.
			/// </summary>
			public override UserInterfaceParameterCollection AvailableParameters
			{
				get 
				{
                    if (availableParameters != null)
					    return availableParameters;
                    else
                        return availableParametersOld;
				}
			}
			
			public override string MainParameterName
			{			
				get 
				{ 
					return (selectedParameterName); 
				}
				set 
				{ 
					selectedParameterName = value; 
				}
			}

            /// <summary>
            /// Records the new main parameter name; in a dB display only the name is stored and the
            /// graph keeps its current connection.
            /// </summary>
            public void NewMainParameter(string paramName)
            {
                this.selectedParameterName = paramName;
                if (spectrum.UnitString != "dB")
                    ConnectAllParameters(paramName);
            }

            /// <summary>
            /// Puts the hidden list back and reconnects the stored main parameter; after a clear
            /// that parameter is parameterNames[0].
            /// </summary>
            public void RestoreAvailableParameters()
            {
                this.availableParameters = this.availableParametersOld;
                if (this.selectedParameterName != null)
                    ConnectAllParameters(this.selectedParameterName);
            }
            
            /// <summary>
            /// Hides the selectable list and connects the sound-level parameters: graph 0 always,
            /// graph 1 only when both channels are in use, otherwise graph 1 is switched off. The
            /// early return stops a second clear from overwriting the hidden list with null.
            /// </summary>
            public void ClearAvailableParameters()
            {
                if (availableParameters == null)
                    return;
                
                selectedParameterName = this.parameterNames[0];
                availableParametersOld = availableParameters;
                availableParameters = null;

                if (graphNumber == 0)
                    ConnectAllParameters("CPBLACZF(100ms)");
                else
                {
                    if (ChannelUsed.BothChannels == (ChannelUsed)model.SetupParameters["ChannelUsed"].Value)
                        ConnectAllParameters("CPBLACZF(100ms)-Ch2");
                    else
                        SelectOff(); //Connect None
                }
            }

            public override void UpdateUnit(int index)
            {
            }			

            /// <summary>
            /// Raises DescriptorChanged only when the parameter in that slot has a descriptor under
            /// key 13 that casts to AxisDescriptor; the slot must be connected, since Descriptors
            /// is read from it.
            /// </summary>
            public override void UpdateDescriptors(int index)
            {
                AxisDescriptor axis = (AxisDescriptor)parameters[index].Descriptors[13L];
                if (axis != null && DescriptorChanged != null)
                {
                    DescriptorChanged(this, null);
                }
            }

            /// <summary>
            /// Shares the instance lock with ConnectAllParameters, so a value change is not handled
            /// while the graph is being reconnected.
            /// </summary>
            protected override void Parameter_AfterChange(object sender, ParameterEventArgs eventArgs)
            {
                lock (this)
                {
                    base.Parameter_AfterChange(sender, eventArgs);
                }
            }

			/// <summary>
			/// Pushes every connected slot into the view again; the outer controller calls it for
			/// both graphs when an axis descriptor changes.
			/// </summary>
			public void ReDraw()
			{
                for (int i = 0; i < parameters.Length; i++)
                {
                    if (parameters[i] != null)
                        this.UpdateValue(i);
                }
			}

			/// <summary>
			/// Copies one connected slot into the view, using the layout ConnectAllParameters
			/// builds. Undefined, disabled or missing values reset the matching part of the view.
			/// </summary>
			public override void UpdateValue(int index)
			{
				IParameter parameter = this.parameters[index];
				try
				{
					switch (index)
					{	// Uppdaterad information
						case 0:	// spectruminformation
							if (parameter != null)
							{
								// A non-empty unit text that differs from the view's unit switches
								// the weighting labels and the view unit before the x axis is
								// adjusted.
								if (parameter.UnitOutput.UnitText != "" && spectrum.UnitString != parameter.UnitOutput.UnitText)
                                {
                                    UpdateBBWeight(parameter.UnitOutput.UnitText);
                                    spectrum.UnitString = parameter.UnitOutput.UnitText;
                                }
                                XAxisAdjust(parameter, null, null);
							}
							if (parameter != null && parameter.Undefined == false && parameter.Enabled)
								spectrum.SetSpectrumValue((short[])parameter.Value, graphNumber);
							else
								spectrum.ResetSpectrumValues(graphNumber);
							break;
                        case 1:	// Broadbandinformation vikt 1
							if (parameter != null && parameter.Undefined == false && parameter.Enabled)
                                spectrum.SetBroadBandValue((short)parameter.Value, 0, graphNumber);
                            else
                                spectrum.ResetBroadBandValue(graphNumber, 0);
							break;
						case 2:	// Broadbandinformation vikt 2
							if (parameter != null && parameter.Undefined == false && parameter.Enabled)
								spectrum.SetBroadBandValue((short)parameter.Value, 1, graphNumber);
							else
								spectrum.ResetBroadBandValue(graphNumber, 1);
							break;
						case 3:	// Spectrum component value
							if (parameter != null && parameter.Undefined == false && parameter.Enabled)
								spectrum.SetSpectrumCursorValue((short[])parameter.Value, graphNumber);
							else
								spectrum.ResetCursorValues(graphNumber);
							break;
                        case 4:	// BroadbandinformationCursor vikt 1
							if (parameter != null && parameter.Undefined == false && parameter.Enabled)
                                spectrum.SetBroadBandCursorValue((short)parameter.Value, 0, graphNumber);
                            else
                                spectrum.ResetBroadBandCursorValue(graphNumber, 0);
							break;
						case 5:	// BroadbandinformationCursor vikt 2
							if (parameter != null && parameter.Undefined == false && parameter.Enabled)
								spectrum.SetBroadBandCursorValue((short)parameter.Value, 1, graphNumber);
							else
								spectrum.ResetBroadBandCursorValue(graphNumber, 1);
							break;
                        case 6:	// spectrumstatus
							if (parameter != null && parameter.Undefined == false && parameter.Enabled)
							{
								// Converts the status array into per-frequency categories for the
								// view's status icons.
								CppExternal.StatusCategory[] status = EvaluateRTStatus(parameter);
								spectrum.SetSpectrumStatusValue(status, graphNumber);
							}
							else
								spectrum.ResetStatusValues(graphNumber);

							// Refreshes the cursor value after a status change so the cursor
							// readout matches the new status.
							UpdateValue(3);		// Display cursor value
							break;
                    }
                }
                catch
                {
                    // The failing parameter's name, or the slot number when none is connected, is
                    // traced. The exception is rethrown as InvalidOperationException only in
                    // development builds; otherwise it is swallowed.
                    string message = "RTGCtrl." + Controller.UV + Controller.colon + (parameter != null ? parameter.Name : index.ToString());
                    DebugPrint.Trace(message, true);
                    if (isDevelopmentBuild)
                    {
                        throw new InvalidOperationException(message);
                    }
                }
            }

            public override void UpdateText(int index)
            {
            }

            /// <summary>
            /// Shows the broadband weighting letters only in dB units; other units show dashes. A
            /// weighting outside the five listed cases leaves the labels unchanged.
            /// </summary>
            private void UpdateBBWeight(string unit)
            {
                if (unit == "dB")
                {
                    switch ((BroadBandFreqWeight)GetParameter("BroadBandFreqWeight").Value)
                    {
                        case BroadBandFreqWeight.AC: spectrum.SetFreqWeights("A", "C"); break;
                        case BroadBandFreqWeight.AZ: spectrum.SetFreqWeights("A", "Z"); break;
                        case BroadBandFreqWeight.BC: spectrum.SetFreqWeights("B", "C"); break;
                        case BroadBandFreqWeight.BZ: spectrum.SetFreqWeights("B", "Z"); break;
                        case BroadBandFreqWeight.CZ: spectrum.SetFreqWeights("C", "Z"); break;
                    }
                }
                else
                    spectrum.SetFreqWeights("- - -", "- - -");
            }

			/// <summary>
			/// Reads the graph's Parameter element. The saved name, with "Average" removed, is
			/// applied to the selected-parameter setup if its domain accepts it.
			/// </summary>
			protected override void ParseElement(BKXmlTextReader xmlReader)
			{
				string element = xmlReader.Name;
				switch (element)
				{	// Typ av parameter
					case "Parameter" :
                        xmlReader.Read();
                        if (xmlReader.NodeType == XmlNodeType.Text)
                        {
                            parameterNames = new string[1];
                            parameterNames[0] = xmlReader.Value;

                            IParameter parameter = GetSelectedParameter();
                            if (parameter != null)
                            {
                                // In a dB display the no-parameter name is never applied, even
                                // when the domain accepts it.
                                bool success = false;   // If could not set then try to make sensible
                                string val1 = parameterNames[0].Replace("Average", "");
                                if (parameter.ValueDomain.Validate(val1) == true)
                                {
                                    if (!(spectrum.UnitString == "dB" && val1 == noParameterName))
                                    {
                                        parameter.ValueString = val1;
                                        success = true;
                                    }
                                }
                                // On failure the graph keeps the setup's current value as its
                                // name, with "Average" added for names ending in "Room", and
                                // clears its selectable list.
                                if (!success)
                                {
                                    string val = parameter.ValueString;
                                    parameterNames[0] = val;
                                    if (val.EndsWith("Room")) parameterNames[0] += "Average";
                                    ClearAvailableParameters();
                                }
                            }
                        }
						break;
					default:
						DiscardTag(xmlReader, element);
						break;
				}
			}

			/// <summary>
			/// Writes a Graph element with the parameter name and, when set, the parameter group.
			/// </summary>
			public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
			{
				xmlTextWriter.WriteStartElement("Graph");

				// Typ av parameter
				
				xmlTextWriter.WriteStartElement("Parameter");
                bool saved = false;
                IParameter currPar = GetSelectedParameter();
                // The stored name is written only outside dB and only if the domain accepts it
                // without "Average"; otherwise the setup's current value is written, or the
                // no-parameter name when no setup parameter exists.
                if (spectrum.UnitString != "dB" && parameterNames != null && parameterNames.Length > 0 &&
                    currPar != null && currPar.ValueDomain.Validate(parameterNames[0].Replace("Average", "")))
                {
                    xmlTextWriter.WriteString(parameterNames[0]);
                    saved = true;
                }
                if (!saved)
                {
                    if (currPar != null)
                        xmlTextWriter.WriteString(currPar.ValueString);
                    else
                        xmlTextWriter.WriteString(noParameterName);
                }
                xmlTextWriter.WriteEndElement();
				
				// Medelvardesgrupp
				if (groupName != null && groupName.Length > 0)
				{
					xmlTextWriter.WriteStartElement("ParameterGroup");
					xmlTextWriter.WriteString(groupName);
					xmlTextWriter.WriteEndElement();
				}
				xmlTextWriter.WriteEndElement();
			}

            /// <summary>
            /// Maps graph 0 to SelectedRTParameter and graph 1 to SelectedRTRefParameter for the
            /// three known template types; any other template or graph number gives null.
            /// </summary>
            private IParameter GetSelectedParameter()
            {
                IParameter selectedParameter = null;
                if (templateTypeName == "RT")
                {
                    switch (graphNumber)
                    {
                        case 0:
                            selectedParameter = GetParameter("SelectedRTParameter");
                            break;
                        case 1:
                            selectedParameter = GetParameter("SelectedRTRefParameter");
                            break;
                    }
                }

                if (templateTypeName == "BA" || templateTypeName == "DUALCHBA")
                {
                    switch (graphNumber)
                    {
                        case 0:
                            selectedParameter = GetParameter("SelectedRTParameter");
                            break;
                        case 1:
                            selectedParameter = GetParameter("SelectedRTRefParameter");
                            break;
                    }
                }
                return selectedParameter;
            }

            /// <summary>
            /// Connects the form's no-parameter entry, which makes ConnectAllParameters disable
            /// this graph.
            /// </summary>
            public void SelectOff()
			{
				IParameter[] noParameters = new IParameter[1];
				noParameters[0] = form.GUIParameters[noParameterName];
				ConnectAllParameters(noParameters[0].Name);
			}

            /// <summary>
            /// Rebuilds the graph's connections under the instance lock. The no-parameter name
            /// gives a one-slot list and a disabled graph; any other name gives the seven-slot
            /// layout read by UpdateValue.
            /// </summary>
            protected override void ConnectAllParameters(string parameter)
            {
                lock (this)
                {
                    ResetGraph();

                    IParameter p = GetParameter(parameter);
                    // p must exist: an unknown name makes p null and this read throws.
                    if (p.Name == noParameterName)
                    {
                        int numberOfParameters = 1;
                        IParameter[] parameterList = new IParameter[numberOfParameters];
                        parameterList[0] = p;
                        spectrum.DisableGraph(graphNumber);
                        ConnectToParameter(parameterList);
                    }
                    else
                    {
                        spectrum.EnableGraph(graphNumber);
                        int numberOfParameters = 7;
                        IParameter[] parameterList = new IParameter[numberOfParameters];
                        parameterList[0] = p;
                        // Broadband and cursor parameter names come from the main parameter's
                        // UserObject; broadband cursor slots 4 and 5 stay null when their
                        // broadband slot is null.
                        parameterList[1] = GetParameter(((UserObject)parameterList[0].UserObject).BroadBandParameterAC);
                        parameterList[2] = GetParameter(((UserObject)parameterList[0].UserObject).BroadBandParameterCZ);
                        parameterList[3] = GetParameter(((UserObject)parameterList[0].UserObject).CursorParameter);
                        if (parameterList[1] == null)
                            parameterList[4] = null;
                        else
                            parameterList[4] = GetParameter(((UserObject)parameterList[1].UserObject).CursorParameter);
                        if (parameterList[2] == null)
                            parameterList[5] = null;
                        else
                            parameterList[5] = GetParameter(((UserObject)parameterList[2].UserObject).CursorParameter);
                        // The status parameter's name is derived from the main parameter's name
                        // with a "Status" suffix through GetParameterName.
                        parameterList[6] = GetParameter(GetParameterName(parameterList[0].Name, "Status"));
                        ConnectToParameter(parameterList);
                    }
                }
            }
		}

		/// <summary>
		/// XML constructor. ParseObject reads the RTSpectrum element and creates graph controllers
		/// for its Graph elements, so the casts of graphs[0] and graphs[1] below require two Graph
		/// elements in the XML.
		/// </summary>
		public RTSpectrumController(IModel model, CppControl parent, DynamicForm form, ArrayList parameterGroups, 
					ArrayList selectionCollections, bool fixedBB, bool smileys, bool valueEdit, bool xAxisSelectable, BKXmlTextReader xmlReader) 
			: base(model, parent, form, parameterGroups, selectionCollections, fixedBB, smileys, valueEdit, xAxisSelectable)
		{
			spectrum.Bandwidth = CppSpectrumView.AllBandWidths.GUIBW_33;
            spectrum.CursorChanged += new EventHandler(SpectrumCursor_Changed);
            tableType = CppTableView.SpectrumTableType.twoWithStatusIcons;
            ParseObject(xmlReader, "RTSpectrum");
            
            // Init
            if (templateTypeName == "RT")
            {
                // The RT template watches nine setup parameters; slots 5 and 6 must match
                // selectedRTParameter and selectedRTRefParameter.
                noOfParameters = 9;
                parameterNames = new string[noOfParameters];
                parameters = new IParameter[noOfParameters];

                parameterNames[0] = "BroadBandFreqWeight";
                parameterNames[1] = "GuiFullScale";
                parameterNames[2] = "DecimalPoint";
                parameterNames[3] = "RTDataAvailable";
                parameterNames[4] = "FrequencySelector";
                parameterNames[5] = "SelectedRTParameter";
                parameterNames[6] = "SelectedRTRefParameter";
                parameterNames[7] = "ReverbSerialMeasurementIndexes";
                parameterNames[8] = "ReverbMeasurementMode";
                UpdateSerialMeasureIcons();
            }

            if (this.templateTypeName == "BA" || this.templateTypeName == "DUALCHBA")
            {
                // The BA templates add ChannelUsed as a tenth slot, which UpdateValue uses to
                // connect graph 1 to the second channel.
                noOfParameters = 10;
                parameterNames = new string[noOfParameters];
                parameters = new IParameter[noOfParameters];

                parameterNames[0] = "BroadBandFreqWeight";
                parameterNames[1] = "GuiFullScale";
                parameterNames[2] = "DecimalPoint";
                parameterNames[3] = "RTDataAvailable";
                parameterNames[4] = "FrequencySelector";
                parameterNames[5] = "SelectedRTParameter";
                parameterNames[6] = "SelectedRTRefParameter";
                parameterNames[7] = "ReverbSerialMeasurementIndexes";
                parameterNames[8] = "ReverbMeasurementMode";
                parameterNames[9] = "ChannelUsed";
                UpdateSerialMeasureIcons();
            }

			((RTGraphController)graphs[0]).UpdateDisplayRange(lowDispFreq, hghDispFreq, dispRangeOk);
			((RTGraphController)graphs[1]).UpdateDisplayRange(lowDispFreq, hghDispFreq, dispRangeOk);

			// The flag is raised only around Connect and cleared again at once.
			reconnecting = true;
			Connect();
			reconnecting = false;

            //if default function used in project then empty available parameters
            IPersistentDataFunctionProject currentProject = (IPersistentDataFunctionProject)model.SetupParameters["WorkingProject"].Value;
            // A project function with no relations has nothing to pick from, so both graphs start
            // in sound-level mode with their lists cleared.
            if (currentProject.Functions[Function].Relations.Count == 0)
            {
                ((RTGraphController)graphs[0]).ClearAvailableParameters();
                ((RTGraphController)graphs[1]).ClearAvailableParameters();
            }

			((RTGraphController)graphs[0]).DescriptorChanged += new EventHandler(DescriptorChangedEvent);
			((RTGraphController)graphs[1]).DescriptorChanged += new EventHandler(DescriptorChangedEvent);

            indices = new int[] {3, 4};
            spectrum.ActivePossibleXAxis = true;
			
			((CppControl)spectrum.GetParameterLabel(0)).Click += new EventHandler(RTParameterLabel_Click);
			((CppControl)spectrum.GetParameterLabel(1)).Click += new EventHandler(RTRefParameterLabel_Click);
            
		    // Changes to either frequency limit turn off the view's display range through
		    // HigherLower_AfterChange.
		    model.SetupParameters["HigherFrequency"].AfterChange += new ParameterEventHandler(HigherLower_AfterChange);
		    model.SetupParameters["LowerFrequency"].AfterChange += new ParameterEventHandler(HigherLower_AfterChange);
        }

		/// <summary>
		/// Non-XML constructor: it creates exactly two graphs, and graphNumber++ numbers them 0 and
		/// 1.
		/// </summary>
		public RTSpectrumController(IModel model, CppControl parent, DynamicForm form, 
							bool fixedBB, bool smileys, bool valueEdit) : base(model, parent, form, fixedBB, smileys, valueEdit)
		{
			spectrum.ActivePossibleXAxis = true;
			spectrum.Bandwidth = CppSpectrumView.AllBandWidths.GUIBW_33;
            spectrum.CursorChanged += new EventHandler(SpectrumCursor_Changed);

            ((CppControl)spectrum.GetParameterLabel(0)).Click += new EventHandler(RTParameterLabel_Click);
            ((CppControl)spectrum.GetParameterLabel(1)).Click += new EventHandler(RTRefParameterLabel_Click);
            
            tableType = CppTableView.SpectrumTableType.twoWithStatusIcons;
			graphs.Add(new RTGraphController(model, parent, form, spectrum, graphNumber++));
			graphs.Add(new RTGraphController(model, parent, form, spectrum, graphNumber++));
		    ((RTGraphController)graphs[0]).DescriptorChanged += new EventHandler(DescriptorChangedEvent);
			((RTGraphController)graphs[1]).DescriptorChanged += new EventHandler(DescriptorChangedEvent);
		}

		/// <summary>
		/// Maps the controller's Max to the view's upper y limit; RangeRT in the XML sets the same
		/// value in hundredths.
		/// </summary>
		public override short Max
		{
			get
			{
				return spectrum.YMaxValueRT;
			}
			
			set
			{
				spectrum.YMaxValueRT = value;
			}
		}
		
        /// <summary>
        /// Either graph's descriptor change redraws both, since the graphs share one view.
        /// </summary>
        private void DescriptorChangedEvent(object sender, System.EventArgs e)
		{
			((RTGraphController)graphs[0]).ReDraw();
			((RTGraphController)graphs[1]).ReDraw();
		}
		
        /// <summary>
        /// Sets the selected and reference setup parameters from the two given parameters with
        /// "Average" removed, so "XRoomAverage" is stored as "XRoom"; UpdateValue appends "Average"
        /// again for names ending in "Room".
        /// </summary>
        internal override void Initialize(IModel model, int column, int row, int noOfDecimals, 
            ArrayList parameterGroups, ArrayList selectionCollection, IParameter parameter1, IParameter parameter2)
        {
            base.Initialize(model, column, row, noOfDecimals, parameterGroups, selectionCollection, parameter1, parameter2);

            parameters[selectedRTParameter].ValueString = parameter1.Name.Replace("Average", "");
            parameters[selectedRTRefParameter].ValueString = parameter2.Name.Replace("Average", "");
        }
        
        /// <summary>
        /// Sets up seven named slots; both template branches fill the same names, and any other
        /// template leaves them all null.
        /// </summary>
        internal override void InitializeSpectrumParameters()
        {
            noOfParameters = 7;
            parameterNames = new string[noOfParameters];
            parameters = new IParameter[noOfParameters];

            if (templateTypeName == "RT")
            {
                parameterNames[0] = "BroadBandFreqWeight";
                parameterNames[1] = "GuiFullScale";
                parameterNames[2] = "DecimalPoint";
                parameterNames[3] = "RTDataAvailable";
                parameterNames[4] = "FrequencySelector";
                parameterNames[5] = "SelectedRTParameter";
                parameterNames[6] = "SelectedRTRefParameter";
            }

            if (templateTypeName == "BA" || templateTypeName == "DUALCHBA")
            {
                parameterNames[0] = "BroadBandFreqWeight";
                parameterNames[1] = "GuiFullScale";
                parameterNames[2] = "DecimalPoint";
                parameterNames[3] = "RTDataAvailable";
                parameterNames[4] = "FrequencySelector";
                parameterNames[5] = "SelectedRTParameter";
                parameterNames[6] = "SelectedRTRefParameter";
            }
        }
		
		/// <summary>
		/// Removes every handler the XML constructor added, then always calls base.Dispose through
		/// finally. The frequency parameters are checked for null before unsubscribing.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
            if (disposed == false)
            {
                try
                {
                    // Se till att det enbart finns en destruktor i taget
                    lock (this)
                    {
                        if (disposing)
                        {
                            if (model.SetupParameters["HigherFrequency"] != null)
                            {
                                model.SetupParameters["HigherFrequency"].AfterChange -= new ParameterEventHandler(HigherLower_AfterChange);
                            }
                            if (model.SetupParameters["LowerFrequency"] != null)
                            {
                                model.SetupParameters["LowerFrequency"].AfterChange -= new ParameterEventHandler(HigherLower_AfterChange);
                            }
                            spectrum.CursorChanged -= new EventHandler(SpectrumCursor_Changed);

                            ((CppControl)spectrum.GetParameterLabel(0)).Click -= new EventHandler(RTParameterLabel_Click);
                            ((CppControl)spectrum.GetParameterLabel(1)).Click -= new EventHandler(RTRefParameterLabel_Click);

                            ((RTGraphController)graphs[0]).DescriptorChanged -= new EventHandler(DescriptorChangedEvent);
                            ((RTGraphController)graphs[1]).DescriptorChanged -= new EventHandler(DescriptorChangedEvent);
                        }
                    }
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
        }
		
		/// <summary>
		/// Builds the y-axis menu: dB units offer zoom and scale entries, other units offer only
		/// zoom. In the viewer the Table entry is left out, so Close moves up one slot, for example
		/// to index 6 of 7 in dB.
		/// </summary>
		protected override void yAxis_Click(object sender, System.EventArgs e)
		{
            string[] actionNames;
            object[] actionObjects;
            bool[] subMenuIndication;
            int priorIndex = -1;
            int n;
            if (spectrum.UnitString == "dB")
			{	// Zoomningsmenyerna
                n = 8;
                if (isInViewer)n--;
                actionNames = new string[n];
                actionObjects = new object[n];
                subMenuIndication = new bool[n];
                actionNames[0] = model.Localization.GetString("GUI.Graph.AutoZoom");
                actionObjects[0] = "AutoZoom";
                actionNames[1] = model.Localization.GetString("GUI.Graph.ZoomIn");
                actionObjects[1] = "ZoomIn";
                actionNames[2] = model.Localization.GetString("GUI.Graph.ZoomOut");
                actionObjects[2] = "ZoomOut";
                actionNames[3] = model.Localization.GetString("GUI.Graph.AutoScale");
                actionObjects[3] = "AutoScale";
                actionNames[4] = model.Localization.GetString("GUI.Graph.ScaleUp");
                actionObjects[4] = "ScaleUp";
                actionNames[5] = model.Localization.GetString("GUI.Graph.ScaleDown");
                actionObjects[5] = "ScaleDown";
                if (isInViewer)
                {
                    actionNames[6] = model.Localization.GetString("GUI.Graph.Close");
                    actionObjects[6] = "Close";
                }
                else
                {
                    actionNames[6] = model.Localization.GetString("GUI.Graph.Table");
                    actionObjects[6] = "Table";
                    actionNames[7] = model.Localization.GetString("GUI.Graph.Close");
                    actionObjects[7] = "Close";
                }
            }
			else
			{	// Ovriga zoomningsmenyerna
                n = 5;
                if (isInViewer) n--;
                actionNames = new string[n];
                actionObjects = new object[n];
                subMenuIndication = new bool[n];
                actionNames[0] = model.Localization.GetString("GUI.Graph.AutoZoom");
                actionObjects[0] = "AutoZoom";
                actionNames[1] = model.Localization.GetString("GUI.Graph.ZoomIn");
                actionObjects[1] = "ZoomIn";
                actionNames[2] = model.Localization.GetString("GUI.Graph.ZoomOut");
                actionObjects[2] = "ZoomOut";
                if (isInViewer)
                {
                    actionNames[3] = model.Localization.GetString("GUI.Graph.Close");
                    actionObjects[3] = "Close";
                }
                else
                {
                    actionNames[3] = model.Localization.GetString("GUI.Graph.Table");
                    actionObjects[3] = "Table";
                    actionNames[4] = model.Localization.GetString("GUI.Graph.Close");
                    actionObjects[4] = "Close";
                }
            }
            CppDropDownList.DropDownContents ddc = new CppDropDownList.DropDownContents();
            ddc.Indentation = null;
            ddc.SelectionNames = actionNames;
            ddc.SelectionObjects = actionObjects;
            ddc.PriorIndex = priorIndex;
            ddc.SubMenuIndication = subMenuIndication;
			
			Point point = ((CppControl)sender).GlobalLocation;
            Point p = new Point(point.X + ((CppControl)sender).Width, ((CppControl)sender).GlobalLocation.Y + ((CppControl)sender).Height);
            // Snaps the menu's top down to a whole line: with a line height of 20, a Y of 53
            // becomes 40.
            p.Y = p.Y - p.Y % CppControlStyle.LineHeight;
            ShowDropDownList(ddc, p, true);
		}

        /// <summary>
        /// Outside dB units this lists the current channel's parameters for the reference slot. In
        /// dB units it offers the current label text or Reverberation, and marks the choice as the
        /// main selector, which SelectedItem handles the same way for Reverberation.
        /// </summary>
        private void RTRefParameterLabel_Click(object sender, EventArgs e)
		{
			CppControl spec = (CppControl)sender;
			spec.IsActive = true;
            if (spectrum.UnitString != "dB")
            {
                int n3 = 0;
                CppDropDownList.DropDownContents ddc3 = ExtractCurrentChannel(parameters[selectedRTRefParameter], !isInViewer, ref n3, false);
                this.dropdownReason = DropdownReasons.refParamSelector;	// Berakningsmodellens parameterlista
                this.ShowDropDownList(ddc3, spec.GlobalLocation, false, true, n3);
            }
            else
            {
                string currText = spec.Text;
                CppDropDownList.DropDownContents ddc = new CppDropDownList.DropDownContents(2);
                ddc.SelectionNames[0] = currText;
                ddc.SelectionObjects[0] = "Nothing";
                ddc.SelectionNames[1] = model.Localization.GetString("GUI.Graph.Reverberation");
                ddc.SelectionObjects[1] = "Reverberation";
                this.dropdownReason = DropdownReasons.rtParamSelector;
                this.ShowDropDownList(ddc, spec.GlobalLocation, false, true, 0);
            }
		}
		
		/// <summary>
		/// Same menu as the reference label, but writes to the selected-parameter slot outside dB.
		/// </summary>
		private void RTParameterLabel_Click(object sender, EventArgs e)
		{
			CppControl spec = (CppControl)sender;
			spec.IsActive = true;
            if (spectrum.UnitString != "dB")
            {
                int n2 = 0;
                CppDropDownList.DropDownContents ddc2 = ExtractCurrentChannel(parameters[selectedRTParameter], !isInViewer, ref n2, false);
                this.dropdownReason = DropdownReasons.rtParamSelector;	// Berakningsmodellens parameterlista
                this.ShowDropDownList(ddc2, spec.GlobalLocation, false, true, n2);
            }
            else
            {
                string currText = spec.Text;
                CppDropDownList.DropDownContents ddc = new CppDropDownList.DropDownContents(2);
                ddc.SelectionNames[0] = currText;
                ddc.SelectionObjects[0] = "Nothing";
                ddc.SelectionNames[1] = model.Localization.GetString("GUI.Graph.Reverberation");
                ddc.SelectionObjects[1] = "Reverberation";
                this.dropdownReason = DropdownReasons.rtParamSelector;
                this.ShowDropDownList(ddc, spec.GlobalLocation, false, true, 0);
            }
        }

		/// <summary>
		/// Applies a label-menu choice. "SoundLevel" clears and "Reverberation" restores both
		/// graphs' lists, "Nothing" only closes, and any other name is queued to the matching setup
		/// parameter with "Average" removed; other menu reasons go to the base.
		/// </summary>
		protected override void SelectedItem(bool ok)
		{
			SelectedItem(ok, 0);
			if (ok == true)
			{
				switch (dropdownReason)
				{
                    case DropdownReasons.rtParamSelector:
                        {
                            string selectedPar = (string)dropDownSelectedObject;
                            if (selectedPar == "SoundLevel")
                            {
                                ((RTGraphController)graphs[0]).ClearAvailableParameters();
                                ((RTGraphController)graphs[1]).ClearAvailableParameters();
                            }
                            else if (selectedPar == "Reverberation")
                            {
                                ((RTGraphController)graphs[0]).RestoreAvailableParameters();
                                ((RTGraphController)graphs[1]).RestoreAvailableParameters();
                            }
                            else if (selectedPar != "Nothing")
                                form.Dispatcher.PutParameter(parameters[selectedRTParameter], selectedPar.Replace("Average", ""));
                            Closed();
                            break;
                        }
                    case DropdownReasons.refParamSelector:
                        {
                            string selectedPar = (string)dropDownSelectedObject;
                            if (selectedPar == "SoundLevel")
                            {
                                ((RTGraphController)graphs[0]).ClearAvailableParameters();
                                ((RTGraphController)graphs[1]).ClearAvailableParameters();
                            }
                            else if (selectedPar == "Reverberation")
                            {
                                ((RTGraphController)graphs[0]).RestoreAvailableParameters();
                                ((RTGraphController)graphs[1]).RestoreAvailableParameters();
                            }
                            else if (selectedPar != "Nothing")
                                form.Dispatcher.PutParameter(parameters[selectedRTRefParameter], selectedPar.Replace("Average", ""));
                            Closed();
                            break;
                        }
					default:
						base.SelectedItem(ok);
						break;
				}
            }
        }

        /// <summary>
        /// Outside parallel mode, and when the cursor is on a spectral line, this adds a menu entry
        /// that adds or removes the cursor band from the serial list, chosen by whether its entry
        /// is -32768.
        /// </summary>
        protected override void xAxis_Click(object sender, System.EventArgs e)
        {
            string txt = null;
            object retVal = null;

            if (((MeasurementMode)model.SetupParameters["ReverbMeasurementMode"].Value) != MeasurementMode.Parallel)
            {
                int indexEntry = spectrum.Cursor;
                if (indexEntry < spectrum.NoSpectralLines)
                {
                    short[] indices = (short[])model.SetupParameters["ReverbSerialMeasurementIndexes"].Value;
                    if (indices[indexEntry] == -32768)
                        txt = this.model.Localization.GetString("GUI.SerialMeas.AddFreq");
                    else
                        txt = this.model.Localization.GetString("GUI.SerialMeas.RemFreq");
                    retVal = "ToggleBandSerial";
                }
            }
            Point point = new Point(239, ((CppControl)sender).GlobalLocation.Y + ((CppControl)sender).Height);
            point.Y = point.Y - point.Y % CppControlStyle.LineHeight;
            this.xAxisClickAction(point, txt, retVal);
        }

        /// <summary>
        /// Shows serial-measurement icons from the index array; in parallel mode every entry is
        /// shown as -32768, so no band appears selected.
        /// </summary>
        protected void UpdateSerialMeasureIcons()
        {
            short[] indices = (short[])model.SetupParameters["ReverbSerialMeasurementIndexes"].Value;
            IParameter mmode = model.SetupParameters["ReverbMeasurementMode"];
            if (((MeasurementMode)mmode.Value) == MeasurementMode.Parallel)
            {
                short[] allUnselected = new short[indices.Length];
                for(int i = 0; i <indices.Length; i++)
                    allUnselected[i] = -32768;
                indices = allUnselected;
            }
            spectrum.SetSerialMeasureIcons(indices, indices.Length);
            spectrum.Redraw();
        }

        /// <summary>
        /// Toggles the cursor band in the serial list: with the cursor at 3 and FirstValue 10,
        /// -32768 becomes 13, and 13 becomes -32768 again. Nothing is written when the array length
        /// differs from the number of spectral lines.
        /// </summary>
        protected override void UpdateSerialMeasurementIndexes()
        {
            IParameter serPars = model.SetupParameters["ReverbSerialMeasurementIndexes"];
            short[] indices = (short[])serPars.Value;
            short[] nIndices = new short[indices.Length];
            if (nIndices.Length != spectrum.NoSpectralLines)
                return;

            indices.CopyTo(nIndices, 0);
            int indexEntry = spectrum.Cursor;
            nIndices[indexEntry] = (nIndices[indexEntry] == -32768) ?
                (short)(indexEntry + spectrum.FirstValue) : (short)(-32768);
            form.Dispatcher.PutParameter(serPars, nIndices, false, true);
        }

		/// <summary>
		/// Reads the controller's own XML elements; Graph creates the next graph controller and
		/// unknown elements go to the base.
		/// </summary>
		protected override void ParseElement(BKXmlTextReader xmlReader)
		{
			string element = xmlReader.Name;
			switch (element)
			{	// Typ av parameter
				case "Cursor":
					xmlReader.Read();
					if (xmlReader.NodeType != XmlNodeType.Text)
						break;

					spectrum.CursorFrequency = xmlReader.Value;
					IParameter parameter = GetParameter("FrequencySelector");
					// The saved cursor frequency uses the view's decimal separator; it is changed
					// to "." before being checked against and written to FrequencySelector.
					if (parameter.ValueDomain.Validate(spectrum.CursorFrequency.Replace(spectrum.Separator, ".")) == false)
						break;

					parameter.ValueString = spectrum.CursorFrequency.Replace(spectrum.Separator, ".");
					break;
                case "RangeRT":
                    xmlReader.Read();
                    if (xmlReader.NodeType != XmlNodeType.Text)
                        break;

                    string rangeS = xmlReader.Value;
                    // Stores the range in hundredths, truncated: "25" becomes 2500 and "1.239"
                    // becomes 123. float.Parse uses the current culture's number format.
                    short range = (short)(100.0F * float.Parse(rangeS));
                    spectrum.YMaxValueRT = range;
                    break;
				case "Graph":
					graphs.Add(new RTGraphController(model, parent, form, parameterGroups, 
						selectionCollections, xmlReader, spectrum, graphNumber++));
					break;
				default:
					ParseElement(xmlReader, element);
					break;
			}
		}

		public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
		{
			BKXmlSerialize(xmlTextWriter, "RTSpectrum", true);
		}

		/// <summary>
		/// Handles a setup-parameter change by name rather than by slot, so the RT and BA layouts
		/// share one switch; an unconnected slot is ignored.
		/// </summary>
		public override void UpdateValue(int index)
		{
			bool no = true;
            IParameter parameter = parameters[index];
            
            if (parameter == null) return;

            try
			{
				switch (parameter.Name)
				{	// Uppdaterad information
					case "BroadBandFreqWeight":	// Frekvensviktning for breadband
						if (spectrum.UnitString == "dB")
						{
							switch ((BroadBandFreqWeight)parameter.Value)
							{
								case BroadBandFreqWeight.AZ: spectrum.SetFreqWeights("A", "Z"); break;
								case BroadBandFreqWeight.AC: spectrum.SetFreqWeights("A", "C"); break;
								case BroadBandFreqWeight.BZ: spectrum.SetFreqWeights("B", "Z"); break;
								case BroadBandFreqWeight.BC: spectrum.SetFreqWeights("B", "C"); break;
								case BroadBandFreqWeight.CZ: spectrum.SetFreqWeights("C", "Z"); break;
							}
						}
						else
							spectrum.SetFreqWeights("- - -", "- - -");
						break;
					case "GuiFullScale":	// Skalfaktor frekvensplot
						if (parameter.Undefined == true)
							break;
						short fs = parameter.ValueInt16;
                        if (spectrum.FullScale != fs)
                        {
                            spectrum.FullScale = fs;
                        }
						break;
					case "DecimalPoint":	// Decimalavskiljare
						if (parameter.Undefined == true)
							break;
						spectrum.Separator = parameter.ValueString;
						break;
					case "RTDataAvailable":	// Vardeindikering
						// false clears both graphs' lists and true restores them.
						if (parameter.ValueBoolean == false)
                        {
                            ((RTGraphController)graphs[0]).ClearAvailableParameters();
                            ((RTGraphController)graphs[1]).ClearAvailableParameters();
                        }
						else if (parameter.ValueBoolean == no)
                        {
                            ((RTGraphController)graphs[0]).RestoreAvailableParameters();
                            ((RTGraphController)graphs[1]).RestoreAvailableParameters();
                        }
						break;
					case "FrequencySelector":	// Markerad frekvens
						// Moves the cursor to the first frequency name that matches after commas
						// become dots; with no match the cursor is set to the number of
						// frequencies.
						string strValue = parameter.Value.ToString();
						if (strValue == null)
							break;

						string[] freqs = spectrum.FrequencyNames();
						int i = 0;

						for (; i < freqs.Length; i++)
							if (strValue.Replace(",", ".") == freqs[i].ToString().Replace(",", "."))
								break;
							
						spectrum.Cursor = i;
						break;
                    case "SelectedRTParameter":
                        string selParameter = parameter.ValueString;
                        // A name ending in "Room" gets "Average" added before the main graph
                        // reconnects.
                        if (selParameter.EndsWith("Room"))
                            selParameter += "Average";
                        ((RTGraphController)graphs[0]).NewMainParameter(selParameter);
                        break;
                    case "SelectedRTRefParameter":
                        string refParameter = parameter.ValueString;
                        if (refParameter.EndsWith("Room"))
                            refParameter += "Average";
                        ((RTGraphController)graphs[1]).NewMainParameter(refParameter);
                        break;
                    case "ReverbSerialMeasurementIndexes":
                        UpdateSerialMeasureIcons();
                        break;
                    case "ReverbMeasurementMode":
                        UpdateSerialMeasureIcons();
                        break;
                    case "ChannelUsed":
                        // Only dB units use the channel setting; graph 1 then shows the second
                        // channel's sound-level parameter or nothing.
                        if (spectrum.UnitString != "dB") break;
                        if ((ChannelUsed)parameter.Value == ChannelUsed.BothChannels)
                            ((RTGraphController)graphs[1]).ParameterName = "CPBLACZF(100ms)-Ch2";
                        else
                            ((RTGraphController)graphs[1]).ParameterName = noParameterName;
                        break;
				}
			}
			catch
			{
				// Traces the parameter name; the exception is rethrown as
				// InvalidOperationException only in development builds.
				string message = "RTSCtrl." + Controller.UV + Controller.colon + parameter.Name;
				DebugPrint.Trace(message, true);
				if (isDevelopmentBuild)
				{
					throw new InvalidOperationException(message);
				}
			}
		}
		
		/// <summary>
		/// Passes the base's range on to the dispatcher as an AdjustFrequencyDomain command and
		/// returns the same object.
		/// </summary>
		protected override object AdjustDisplayRange()
		{
		    object lowHigh = base.AdjustDisplayRange();
			form.Dispatcher.PutCommand("AdjustFrequencyDomain", lowHigh, false);
			return lowHigh;
		}

        protected override void TableExit_AfterChange(object sender, System.EventArgs e)
        {
            // The handler removes itself, so each table visit applies its result once.
            TableViewController.TableExit -= new System.EventHandler(TableExit_AfterChange);
            tableType = ((TableExitArgs)e).TableType;
            string[] tableParameters = ((TableExitArgs)e).TableParameters;

            int noOfParameters = tableParameters.Length;
            for (int i = 0; i < noOfParameters; i++)
            {
                // Table column i is written to slot i + 5, so column 0 sets SelectedRTParameter
                // and column 1 SelectedRTRefParameter; with status icons only column 0 is applied.
                if (i == 0 || tableType != CppTableView.SpectrumTableType.twoWithStatusIcons)
                {
                    string strValue = tableParameters[i].Replace("Average", "");
                    form.Dispatcher.PutParameter(parameters[i + 5], strValue);
                }
            }
        }

        /// <summary>
        /// A value change of either frequency limit turns off the view's display range; events
        /// without a sender are ignored.
        /// </summary>
        protected void HigherLower_AfterChange(object sender, ParameterEventArgs eventArgs)
        {
            if (sender == null) return;

            lock (this)
            {
                if (eventArgs.Part == ParameterChange.Value)
                {
                    spectrum.DisplayRangeInUse = false;
                }
            }
        }
    }
}
