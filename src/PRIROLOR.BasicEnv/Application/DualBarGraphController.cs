/*
 * Controls a two-channel bar graph panel, either on a calibration page (built with two explicit
 * parameter names and a grid position) or on a monitoring page (built from "DualBarGraph" XML).
 * Connect fills further slots of the 12-entry parameter arrays with each channel's cursor
 * parameter and shared setup parameters before the base connection. UpdateValue, UpdateUnit and
 * UpdateName then route each slot index to the matching graph property. The calibration flag
 * decides where the unit text comes from and how SI and absolute display are chosen from the
 * transducer family. ConvertDbToAbs answers the graph's conversion event by rewriting its values
 * in place through a scaling object fetched from the model.
 */
using System;
using System.Collections;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Presentation;
using System.Drawing;
using System.Xml;
using PRIROLOR.BasicEnv.DebugTraces;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Application;


namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// DualBarGraphController manages the monitoring view with two bar graphs.
	/// Must not used in normal mode.
	/// </summary>
	public class DualBarGraphController: ParameterController
	{
		/// <summary>
		/// Owned panel, added to the parent's controls in both constructors and removed and
		/// disposed in Dispose.
		/// </summary>
		CppDualBarGraphPanel graph;
		/// <summary>
		/// True only for the calibration constructor. It selects where the unit text comes from and
		/// whether absolute display follows the transducer family.
		/// </summary>
		bool isCalibrationPage;
        /// <summary>
        /// A disabled channel shows a zero bar and the undefined text instead of its parameter
        /// values.
        /// </summary>
        bool ch1Enabled = true;
        bool ch2Enabled = true;

		/// <summary>
		/// Initializes a new instance of the DualBarGraphController for the calibration page with two parameters.
		/// </summary>
		/// <param name="model"></param>
		/// <param name="parent"></param>
		/// <param name="form"></param>
		/// <param name="column"></param>
		/// <param name="row"></param>
		/// <param name="parameterName0"></param>
		/// <param name="parameterName1"></param>
		public DualBarGraphController(IModel model,
            CppControl parent, 
			DynamicForm form,
            int column, int row,
			string parameterName0,
			string parameterName1):base(model, parent, form)
		{
            NoOfDecimals = 1;
            graph = new CppDualBarGraphPanel(parent);
            parent.CppControls.Add(graph);
            graph.Column = column;
            graph.Row = row;
            graph.ElementClass = ElementClass.DualBarGraph; 
            // The position is 15 pixels per column and 20 per row, relative to the parent's grid
            // cell. For example, column 4 and row 3 in a parent at column 2, row 1 gives (30, 40).
            graph.Location = new Point(15 *(graph.Column-parent.Column), 20 * (graph.Row-parent.Row));
			// Twelve slots, one for each index used by Connect and UpdateValue. Only the two
			// channel slots are filled here; Connect fills the rest.
			parameterNames = new string[12];
			parameters = new IParameter[12];
			parameterNames[(int)ChNames.Ch1] = parameterName0;
			parameterNames[(int)ChNames.Ch2] = parameterName1;
			isCalibrationPage = true;
			graph.ConvertDbToEngg += new EventHandler(ConvertDbToAbs);
		}

        /// <summary>
        /// Initializes a new instance of the DualBarGraphController for the monitoring page with two parameter groups.
        /// </summary>
        /// <param name="model"></param>
        /// <param name="parent"></param>
        /// <param name="form"></param>
        /// <param name="parameterGroups"></param>
        /// <param name="xmlReader"></param>
        public DualBarGraphController(IModel model,
            CppControl parent,
            DynamicForm form,
            ArrayList parameterGroups,
            BKXmlTextReader xmlReader)
            : base(model, parent, form)
		{
            // Set before the panel exists. The NoOfDecimals setter tolerates this because it skips
            // the refresh while parameters is null.
            NoOfDecimals = 1;
            this.parameterGroups = parameterGroups;
			
            graph = new CppDualBarGraphPanel(parent);
			graph.ElementClass=ElementClass.DualBarGraph; 
            parent.CppControls.Add(graph);
            // The parameter arrays are only created in ParseElement, when the XML has a
            // "Parameter" text. Slot 0 then holds the saved name.
            ParseObject(xmlReader, "DualBarGraph");
            
            isCalibrationPage = false;
            graph.ConvertDbToEngg += new EventHandler(ConvertDbToAbs);
            // The monitoring page starts in SI (non-absolute) display. On the calibration page the
            // transducer family sets this later in UpdateValue.
            graph.IsAbsoluteValue = false;
		}

        /// <summary>
        /// Gets / Sets if the bars gets the value in Absolute or SI unit.
        /// </summary>
        public bool AbsoluteDisplay
        {
            // Ch1ValueText and Ch2ValueText formatting in UpdateValue depends on this flag, so
            // changing it only takes effect on the next cursor update.
            get { return graph.IsAbsoluteValue; }
            set { graph.IsAbsoluteValue = value; }
        }

        /// <summary>
        /// Gets / Sets the interval between units (ticks).
        /// </summary>
        public short TicksSpacing
        {
            get { return graph.TicksSpacing; }
            set { graph.TicksSpacing = value; }
        }

        /// <summary>
        ///  Gets/Sets the total range of the bar graph (Max-Min).
        /// </summary>
        public int TotalRange
        {
            get { return graph.TotalRange; }
            set { graph.TotalRange = value; }
        }

        /// <summary>
        ///  Gets/Sets the total units that make up the range.
        /// </summary>
        public short NoOfTicks
        {
            get { return graph.NoOfTicks; }
            set { graph.NoOfTicks = value; }
        }

        /// <summary>
        /// Channel 1 Full scale value without unit.
        /// </summary>
        public short Ch1FullScale
        {
            set { graph.Ch1FullScale = value; }
        }

        /// <summary>
        /// Channel 2 Full scale value without unit.
        /// </summary>
        public short Ch2FullScale
        {
            set { graph.Ch2FullScale = value; }
        }

        /// <summary>
        /// Max value of the channel.
        /// </summary>
        public short Ch1MaxValue
        {
            set { graph.Ch1MaxValue = value; }
        }

        /// <summary>
        /// Max value of the channel.
        /// </summary>
        public short Ch2MaxValue
        {
            set { graph.Ch2MaxValue = value; }
        }

        /// <summary>
        /// Range for Channel 1.
        /// </summary>
        public bool Ch1Enabled
        {
            // Read by UpdateValue on each update. Changing it does not redraw until the channel's
            // next update.
            set { ch1Enabled = value; }
            get { return ch1Enabled; }
        }

        /// <summary>
        /// Range for Channel 2.
        /// </summary>
        public bool Ch2Enabled
        {
            set { ch2Enabled = value; }
            get { return ch2Enabled; }
        }

        /// <summary>
        /// Channel 1 value text
        /// </summary>
        public string Ch1ValueText
        {
            set { graph.Ch1ValueText=value; }
        }

        /// <summary>
        /// Channel 2 value text
        /// </summary>
        public string Ch2ValueText
        {
            set { graph.Ch2ValueText = value; }
        }

		/// <summary>
		/// Connect and register the parameters to get updated for the value,unit name.
		/// </summary>
        public override void Connect()
        {
            // Connect the parameters
            IParameter parameter = GetParameter(parameterNames[(int)ChNames.Ch1]);
            // Get bar values parameters
            if (parameter != null)
                parameterNames[(int)ChNames.Ch1Cursor] = ((UserObject)parameter.UserObject).CursorParameter;
            else
                parameterNames[(int)ChNames.Ch1Cursor] = "";

            // A channel parameter that does not resolve gives an empty cursor name for its cursor
            // slot, and UpdateValue then shows the undefined text for that channel.
            parameter = GetParameter(parameterNames[(int)ChNames.Ch2]);
            if (parameter != null)
                parameterNames[(int)ChNames.Ch2Cursor] = ((UserObject)parameter.UserObject).CursorParameter;
            else
                parameterNames[(int)ChNames.Ch2Cursor] = "";

            // These slots always bind to the same setup parameters, whatever the two channel
            // parameters are.
            parameterNames[(int)ChNames.FullScale] = "GuiFullScale";
            parameterNames[(int)ChNames.MicType] = "MicrophoneType";
            parameterNames[(int)ChNames.NbOfDecimals] = "NoOfDecimals";
            parameterNames[(int)ChNames.PhysicalUnit] = "PhysicalUnit";
            parameterNames[(int)ChNames.Family] = "TransducerFamily";
            // The per-channel variants use channel 2's name suffix; their updates are skipped when
            // that channel is not in use.
            parameterNames[(int)ChNames.ChannelMicType] = "MicrophoneType" + Model.ChannelName(TChannels.Ch2);
            parameterNames[(int)ChNames.ChannelFamily] = "TransducerFamily" + Model.ChannelName(TChannels.Ch2);
            parameterNames[(int)ChNames.ChannelUsed] = "ChannelUsed";
            // The names must be complete before the base connects them, which is why the base call
            // comes last.
            base.Connect();
        }
        public override void Disconnect()
        {
            base.Disconnect();
        }

        /// <summary>
        /// A new precision redraws slots 0 and 1 at once, so displayed text follows it. UpdateValue
        /// writes this property when the NoOfDecimals parameter changes.
        /// </summary>
        public override int NoOfDecimals
        {
            get { return base.NoOfDecimals; }
            set
            {
                base.NoOfDecimals = value;
                if (parameters != null)
                {
                    if (parameters[0] != null)
                        UpdateValue(0);
                    if (parameters[1] != null)
                        UpdateValue(1);
                }
            }
        }
		/// <summary>
		/// Clean up resources used by the object
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(!disposed)
			{
				try
				{
					lock(this)
					{
						if(disposing)
						{
							// Unhooks the converter, disconnects the parameters and takes the
							// panel off the parent before disposing it. base.Dispose runs in
							// finally even if one of these steps throws.
							if((graph.ConvertDbToEngg != null) && (graph.ConvertDbToEngg.GetInvocationList().Length>0))
							{
								graph.ConvertDbToEngg -= new EventHandler(ConvertDbToAbs);
							}
							Disconnect();
                            ((CppControl)parent).CppControls.Remove(graph);
							graph.Dispose();
							graph = null;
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
		/// Update the unit for the parameter in index.
		/// </summary>
		/// <param name="index"></param>
		public override void UpdateUnit(int index)
		{
			// The graph has one shared unit label, so whichever qualifying slot updates last sets
			// it for both channels.
			IParameter param = parameters[index];
			if(param == null)
				return;
			try
			{
				switch(index)
				{
					case (int)ChNames.Ch1:
					{
						// Off the calibration page, the unit comes from the channel parameter
						// itself.
						if(isCalibrationPage == false)
							graph.UnitString = param.UnitOutput.UnitText;
						break;
					}
					case (int)ChNames.Ch2:
					{
						if(isCalibrationPage == false)
							graph.UnitString = param.UnitOutput.UnitText;
						break;
					}
					case (int)ChNames.Ch1Cursor:
					{
						if(isCalibrationPage == true)
						{
							// On the calibration page, the unit comes from the cursor parameter,
							// and that channel's text is refreshed so value and unit agree.
							graph.UnitString = param.UnitOutput.UnitText;
                            UpdateValue(index);
						}
						break;
					}
					case (int)ChNames.Ch2Cursor:
					{
						if(isCalibrationPage == true)
						{
							graph.UnitString = param.UnitOutput.UnitText;
                            UpdateValue(index);
						}
						break;
					}
					default:
						break;
				}
			}
			catch
			{
				// Failures are traced and swallowed, except in development builds, where they are
				// raised as InvalidOperationException.
				String traceString = "DualBarGraphController.UpdateUnit: Parameter " + param.Name;
				DebugPrint.Trace(traceString,true);
				if(isDevelopmentBuild)
					throw new InvalidOperationException(traceString);
			}
        }

        /// <summary>
        /// Update the graph parameter text to get updated with new language.
        /// </summary>
        /// <param name="index"></param>
        public override void UpdateName(int index)
        {
            // Only the two channel slots have a label, so language changes on other slots are
            // ignored.
            IParameter param = parameters[index];
            if (param == null)
                return;
            try
            {
                switch (index)
                {
                    case (int)ChNames.Ch1:
                        {
                            graph.Ch1ParamText = param.LocalName;
                            break;
                        }
                    case (int)ChNames.Ch2:
                        {
                            graph.Ch2ParamText = param.LocalName;
                            break;
                        }
                    default:
                        break;
                }
            }
            catch
            {
                String traceString = "DualBarGraphController.UpdateName: Parameter " + param.Name;
                DebugPrint.Trace(traceString, true);
                if (isDevelopmentBuild)
                    throw new InvalidOperationException(traceString);
            }
        }
		/// <summary>
		///	Communicates value of Parameter with the model for updation
		///	bar graph and Digital Reading.
		/// </summary>
		/// <param name="index"></param>
		public override void UpdateValue(int index)
		{
			IParameter param = parameters[index];
            // Cursor slots go on even with no parameter, so their text can be reset to the
            // undefined string; every other empty slot is skipped.
            if ((param == null) && (index != (int)ChNames.Ch1Cursor) && (index != (int)ChNames.Ch2Cursor))
                return;
            ChannelUsed channel = ChannelUsed.Channel1;
            PhysicalUnit unit;
            try
            {
                switch (index)
                {
                    case (int)ChNames.Ch1: //Ch1
                        if (Ch1Enabled)
                        {
                            // An undefined value leaves the bar at its previous value rather than
                            // zeroing it; only a disabled channel forces 0.
                            if (param.Undefined == false)
                            {
                                graph.Ch1Value = param.ValueInt16;
                            }
                        }
                        else
                        {
                            graph.Ch1Value = (short)0;
                        }
                        break;
                    case (int)ChNames.Ch2: //Ch2, 
                        if (Ch2Enabled)
                        {
                            if (param.Undefined == false)
                            {
                                graph.Ch2Value = param.ValueInt16;
                            }
                        }
                        else
                        {
                            graph.Ch2Value = (short)0;
                        }
                        break;
                    case (int)ChNames.Ch1Cursor: //Ch1Cursor
                        if ((Ch1Enabled) && (param != null) && (param.Undefined == false))
                        {
                            if (graph.IsAbsoluteValue == false)
                            {
                                // SI display uses a fixed-point .NET format string. With
                                // NoOfDecimals 1 the format is "f1", so a value of 12.345 shows as
                                // "12.3".
                                string format = "f" + NoOfDecimals.ToString();
                                graph.Ch1ValueText = param.Text(format);
                            }
                            else
                            {
                                UnitsPrefix unitsPrefix = new UnitsPrefix();
                                // Absolute display parses the parameter's text into a double with
                                // numberFormatInfo, then formats it in engineering notation with a
                                // unit prefix at the current precision.
                                string temp = unitsPrefix.ValueToPrefixUnitsCursorValue(double.Parse(param.Text(), numberFormatInfo), unitsPrefix.precision,
                                    FormatType.Eng, NoOfDecimals);
                                graph.Ch1ValueText = temp;
                            }
                        }
                        else
                            graph.Ch1ValueText = model.Localization.GetString("GUI.Undefined");
                        break;
                    case (int)ChNames.Ch2Cursor: //Ch2Cursor
                        if ((Ch2Enabled) && (param != null) && (param.Undefined == false))
                        {
                            if (graph.IsAbsoluteValue == false)
                            {
                                string format = "f" + NoOfDecimals.ToString();
                                graph.Ch2ValueText = param.Text(format);
                            }
                            else
                            {
                                UnitsPrefix unitsPrefix = new UnitsPrefix();
                                string temp = unitsPrefix.ValueToPrefixUnitsCursorValue(double.Parse(param.Text(), numberFormatInfo), unitsPrefix.precision,
                                    FormatType.Eng, NoOfDecimals);
                                graph.Ch2ValueText = temp;
                            }
                        }
                        else
                            graph.Ch2ValueText = model.Localization.GetString("GUI.Undefined");
                        break;
                    case (int)ChNames.FullScale: //FullScale
                        // One full-scale value is applied to both channels.
                        graph.Ch1FullScale = param.ValueInt16;
                        graph.Ch2FullScale = param.ValueInt16;

                        break;
                    case (int)ChNames.MicType:
                    case (int)ChNames.ChannelMicType:
                        // A change for a channel that is not in use is ignored.
                        if (!model.ValidChannelUsed(Model.GetChannel(param.Name)))
                            return;
                        if (isCalibrationPage == true)
                            graph.IsAbsoluteValue = false;
                        // Full scale is reapplied from its own slot, when connected, after the
                        // microphone type changes.
                        if (parameters[(int)ChNames.FullScale] != null)
                        {
                            graph.Ch1FullScale = parameters[(int)ChNames.FullScale].ValueInt16;
                            graph.Ch2FullScale = parameters[(int)ChNames.FullScale].ValueInt16;
                        }
                        break;
                    case (int)ChNames.NbOfDecimals:
                        // Assigning the property, not the base field, redraws slots 0 and 1 with
                        // the new precision.
                        NoOfDecimals = param.ValueInt32;
                        break;
                    case (int)ChNames.PhysicalUnit:
                        // SI is the default. It is turned off only on the calibration page when a
                        // selected channel has a microphone and the unit parameter is USUK.
                        graph.IsSI = true;
                        if (isCalibrationPage == true)
                        {
                            channel = (ChannelUsed)model.SetupParameters["ChannelUsed"].Value;
                            bool selectedIsAcoustic = false;
                            switch (channel)
                            {
                                case ChannelUsed.Channel1:
                                    if (model.GetCurrentTransducer(TChannels.Ch1).Family == Hardware.FamilyEnum.Microphone)
                                        selectedIsAcoustic = true;
                                    break;
                                case ChannelUsed.Channel2:
                                    if (model.GetCurrentTransducer(TChannels.Ch2).Family == Hardware.FamilyEnum.Microphone)
                                        selectedIsAcoustic = true;
                                    break;
                                // With both channels in use, a microphone on either one is enough.
                                case ChannelUsed.BothChannels:
                                    if (model.GetCurrentTransducer(TChannels.Ch1).Family == Hardware.FamilyEnum.Microphone)
                                        selectedIsAcoustic = true;
                                    if (model.GetCurrentTransducer(TChannels.Ch2).Family == Hardware.FamilyEnum.Microphone)
                                        selectedIsAcoustic = true;
                                    break;
                            }
                            if (selectedIsAcoustic)
                            {
                                unit = (PhysicalUnit)param.Value;
                                if (unit == PhysicalUnit.USUK)
                                    graph.IsSI = false;
                            }
                        }
                        if (parameters[(int)ChNames.FullScale] != null)
                        {
                            graph.Ch1FullScale = parameters[(int)ChNames.FullScale].ValueInt16;
                            graph.Ch2FullScale = parameters[(int)ChNames.FullScale].ValueInt16;
                        }
                        break;
                    case (int)ChNames.Family: //TransducerFamily
                    case (int)ChNames.ChannelUsed:
                    case (int)ChNames.ChannelFamily:
                        // The ChannelUsed slot itself is never skipped by the channel-validity
                        // check; the family slots are skipped for unused channels.
                        if (!model.ValidChannelUsed(Model.GetChannel(param.Name)) && index!=(int)ChNames.ChannelUsed)
                            return;

                        if (isCalibrationPage)
                        {
                            channel = (ChannelUsed)model.SetupParameters["ChannelUsed"].Value;
                            bool selectedIsAcoustic = false;
                            switch (channel)
                            {
                                case ChannelUsed.Channel1: 
                                    if (model.GetCurrentTransducer(TChannels.Ch1).Family == Hardware.FamilyEnum.Accelerometer)
                                        selectedIsAcoustic = true;
                                    break;
                                case ChannelUsed.Channel2:
                                    if (model.GetCurrentTransducer(TChannels.Ch2).Family == Hardware.FamilyEnum.Accelerometer)
                                        selectedIsAcoustic = true;
                                    break;
                                case ChannelUsed.BothChannels:
                                    if (model.GetCurrentTransducer(TChannels.Ch1).Family == Hardware.FamilyEnum.Accelerometer)
                                        selectedIsAcoustic = true;
                                    if(model.GetCurrentTransducer(TChannels.Ch2).Family==Hardware.FamilyEnum.Accelerometer)
                                        selectedIsAcoustic = true; 
                                   break;
                            }

                            // On the calibration page, an accelerometer on any selected channel
                            // gives SI (non-absolute) display. Otherwise, for example with
                            // microphones only, the graph shows absolute values.
                            if (selectedIsAcoustic)
                                graph.IsAbsoluteValue = false;
                            else
                                graph.IsAbsoluteValue = true;
                        }
                        // Full scale is reapplied after the family or channel changes, so the bars
                        // rescale immediately.
                        if (parameters[(int)ChNames.FullScale] != null)
                        {
                            graph.Ch1FullScale = parameters[(int)ChNames.FullScale].ValueInt16;
                            graph.Ch2FullScale = parameters[(int)ChNames.FullScale].ValueInt16;
                        }
                        break;
                    default:
                        break;
                }
            }
            catch
            {
                String traceString = "DualBarGraphController.UpdateValue: Parameter " + param.Name;
                DebugPrint.Trace(traceString, true);
                if (isDevelopmentBuild)
                    throw new InvalidOperationException(traceString);
            }
        }

        /// <summary>
        /// Channel 1 Text Field which updates the parameter name.
        /// </summary>
        public string Ch1ParameterLocalName
        {
            get { return graph.Ch1LabelParam.Text; }
            set { graph.Ch1LabelParam.Text = value; }
        }

        /// <summary>
        /// Channel 2 Text Field which updates the parameter name.
        /// </summary>
        public string Ch2ParameterLocalName
        {
            get { return graph.Ch2LabelParam.Text; }
            set { graph.Ch2LabelParam.Text = value; }
        }
        /// <summary>
        /// Update of units for the graph
        /// </summary>
        /// <param name="unitString"></param>
        public void UpdateUnit(string unitString)
        {
            graph.UnitString = unitString;
        }

        /// <summary>
        /// Set/Get the name of the parameter1
        /// </summary>
        public string MainParameter1
        {
            set
            {
                // A name that does not resolve stores an empty name with a null parameter, and the
                // whole name array is then reconnected.
                parameters[0] = GetParameter(value);
                if (parameters[0] != null)
                    parameterNames[0] = value;
                else
                    parameterNames[0]="";
                ConnectToParameter(parameterNames); 
            }
            get
            {
                return parameterNames[0];
            }
        }

        /// <summary>
        /// Set/Get the name of the parameter2
        /// </summary>
        public string MainParameter2
        {
            set
            {
                parameters[1] = GetParameter(value);
                if (parameters[1] != null)
                    parameterNames[1] = value;
                else
                    parameterNames[1] = "";
                ConnectToParameter(parameterNames); 
            }
            get
            {
                return parameterNames[1];
            }
        }
        /// <summary>
        /// Callers must deregister with the same delegate instance they registered, or the handler
        /// stays attached to the label.
        /// </summary>
        public void Ch1RegisterLabelClick(EventHandler e)
        {
            graph.Ch1LabelParam.Click += e; 
        }

        public void Ch2RegisterLabelClick(EventHandler e)
        {
            graph.Ch2LabelParam.Click += e;
        }

        public void Ch1DeregisterLabelClick(EventHandler e)
        {
            graph.Ch1LabelParam.Click -= e;
        }

        public void Ch2DeregisterLabelClick(EventHandler e)
        {
            graph.Ch2LabelParam.Click -= e;
        }

		/// <summary>
		/// Handler for Convert event, by which range's abs value is retrieved from
		/// backup setup.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ConvertDbToAbs(object sender, EventArgs e)
		{
			// The values are rewritten in place in the array carried by the event arguments.
			// Entries equal to Int16.MinValue are left as they are. If the model holds no scaling
			// object under this key, nothing is converted.
			double[] appValues = ((ConvertValuesArgs)e).Values;
			int arrayLenght=appValues.Length;           
            VibrationUnitConversionScaled vUnitScaling = (VibrationUnitConversionScaled)model.RetriveValue("VUCS_PRIMARY_KEY");

			for(int i=0; i<arrayLenght; i++)
			{
				if(appValues[i] != Int16.MinValue)
				{
                    if (vUnitScaling != null)
                    {
                        if (isCalibrationPage) // backup order of unit conversion
                            appValues[i] = vUnitScaling.GetAbsValueInAcc(appValues[i]);
                        else
                            appValues[i] = vUnitScaling.GetAbsValue(appValues[i]);
                    }
				}
			}
		}

		#region IPersistable Members
        /// <summary>
        /// Get the values of tags for the xml tag.
        /// </summary>
        /// <param name="xmlReader"></param>
        protected override void ParseElement(BKXmlTextReader xmlReader) 
        {
            // Only "Location" and "Parameter" are read; any other tag is passed to DiscardTag.
            String tag = xmlReader.Name;
            switch (tag)
            {
                case "Location":
                    xmlReader.Read();
                    if (xmlReader.NodeType == XmlNodeType.Text)
                    {
                        String str = xmlReader.Value;
                        // The Location text is "column,row", as written by BKXmlSerialize.
                        // ParseLocation applies it to the panel relative to the parent.
                        ParseLocation(str, graph, parent);
                    }
                    break;
                case "Parameter":
                    xmlReader.Read();
                    if (xmlReader.NodeType == XmlNodeType.Text)
                    {
                        // Each "Parameter" element starts new 12-slot arrays, so only the last one
                        // read survives.
                        parameterNames = new string[12];
                        parameters = new IParameter[12];
                        parameterNames[0] = xmlReader.Value;
                    }
                    break;
                default:
                    DiscardTag(xmlReader, tag);
                    break;
            }
        }

        /// <summary>
        ///  Save the xml tag with its attributes.
        /// </summary>
        /// <param name="xmlTextWriter"></param>
        public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
        {
            // The element name matches the tag passed to ParseObject in the monitoring
            // constructor, so a saved graph can be read back.
            xmlTextWriter.WriteStartElement("DualBarGraph");
            xmlTextWriter.WriteStartElement("Location");
            xmlTextWriter.WriteString(graph.Column.ToString() + "," + graph.Row.ToString());
            xmlTextWriter.WriteEndElement();
            xmlTextWriter.WriteStartElement("Parameter");
            // Saves the resolved name of slot 0, or the stored name when it does not resolve;
            // the Location text is "column,row", matching ParseLocation.
            IParameter parameter0 = GetParameter(parameterNames[0]);
            xmlTextWriter.WriteString(parameter0 != null ? parameter0.Name : parameterNames[0]);
            xmlTextWriter.WriteEndElement();
            xmlTextWriter.WriteEndElement();
        }
		#endregion
	}
}
