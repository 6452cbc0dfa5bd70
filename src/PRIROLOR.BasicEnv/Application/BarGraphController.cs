/*
 * Binds a bar graph panel to ten model parameters and keeps the panel's value, cursor text, unit,
 * name, full scale and display mode in step with them. One constructor places the graph at a given
 * column and row for the calibration page, with one named parameter and a conversion hook. The
 * other reads the location and parameter name from XML and leaves calibration mode off. Connect
 * fills slots 1 to 9 from the main parameter's cursor name and fixed setup names before the base
 * class connects. UpdateValue, UpdateUnit and UpdateName get a slot index and switch on it, and
 * BKXmlSerialize writes back the location and main parameter name.
 */
using System;
using System.Collections;
using System.Xml;

using PRIROLOR.Platform.Utility;

using PRIROLOR.BasicEnv.DebugTraces;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Presentation;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Slot layout shared by parameterNames and parameters: 0 main value, 1 cursor, 2 full scale, 3
	/// microphone type, 4 decimals, 5 physical unit, 6 transducer family, 7 and 8 the channel 1
	/// variants of 3 and 6, 9 channel used; the Update methods switch on these indices.
	/// </summary>
	public class BarGraphController : ParameterController
    {
		///////////////////////////////////////////////////////////////////////
		// Public Part - Methods and Constructors																						//
		///////////////////////////////////////////////////////////////////////

		#region Methods

        public BarGraphController(IModel model, CppControl parent, DynamicForm form, int column, int row,
                                  string parameterName)
            : base(model, parent, form)
        {
            // Set before the parameter arrays exist, so the overridden setter sees parameters as
            // null and skips the refresh of slot 0.
            NoOfDecimals = 1;
            graph = new CppBarGraphPanel(parent);
            parent.CppControls.Add(graph);

            graph.Column = column;
            graph.Row = row;
            graph.ElementClass = ElementClass.BarGraph;
            // Position is relative to the parent, 15 units per column and 20 per row; for example
            // column 7 and row 4 in a parent at column 5, row 3 gives (30, 20).
            graph.Location = new System.Drawing.Point(15 * (graph.Column - parent.Column), 20 * (graph.Row - parent.Row));

            parameterNames = new string[10]; // store one extra, in case of a cursor parameter
            parameters = new IParameter[10];

            // Only slot 0 is known here; Connect fills slots 1 to 9.
            parameterNames[0] = parameterName;
            // Turns on the calibration-only branches in UpdateUnit and UpdateValue.
            isCalibrationPage = true;

            // A null result leaves the field null, and ConvertDbToAbs then passes values through
            // unchanged.
            vibrationUnitConversionScaled = (VibrationUnitConversionScaled) model.RetriveValue("VUCS_PRIMARY_KEY");
            // Subscribed only by this constructor; Dispose removes the handler for either kind of
            // instance.
            graph.ConvertDbToEngg += ConvertDbToAbs;
        }


        public BarGraphController(IModel model, CppControl parent, DynamicForm form, ArrayList parameterGroups,
                                  BKXmlTextReader xmlReader)
            : base(model, parent, form)
        {
            NoOfDecimals = 1;
            this.parameterGroups = parameterGroups;
            graph = new CppBarGraphPanel(parent);
            graph.ElementClass = ElementClass.BarGraph;
            parent.CppControls.Add(graph);
            // The Parameter element is what creates the parameter arrays and fills slot 0; the
            // Location element positions the graph.
            ParseObject(xmlReader, "BarGraph");
            isCalibrationPage = false;
            // With isCalibrationPage false, UpdateValue never changes this flag, so cursor text
            // always uses the fixed-decimal format.
            graph.IsAbsoluteValue = false;
        }

        public override int NoOfDecimals
        {
            get { return base.NoOfDecimals; }
            // Forwards to the base value, then redraws slot 0 once it is bound, so a change made
            // through slot 4 is shown at once.
            set
            {
                base.NoOfDecimals = value;

                if ((parameters != null) && (parameters[0] != null))
                {
                    UpdateValue(0);
                }
            }
        }

        public override void Connect()
        {
            // The cursor parameter name comes from the main parameter's UserObject, so slot 0 must
            // resolve through GetParameter and carry a UserObject.
            parameterNames[1] = ((UserObject)GetParameter(parameterNames[0]).UserObject).CursorParameter;
            parameterNames[2] = "GuiFullScale";
            parameterNames[3] = "MicrophoneType";
            parameterNames[4] = "NoOfDecimals";
            parameterNames[5] = "PhysicalUnit";
            parameterNames[6] = "TransducerFamily";
            // Slots 7 and 8 append the channel 1 name to the same setup names used in slots 3 and
            // 6.
            parameterNames[7] = "MicrophoneType" + Model.ChannelName(TChannels.Ch1);
            parameterNames[8] = "TransducerFamily" + Model.ChannelName(TChannels.Ch1);
            parameterNames[9] = "ChannelUsed";
            
            // Called last because the base works from the names filled in above.
            base.Connect();
        }

        public override void Disconnect()
        {
            base.Disconnect();
        }

        protected override void Dispose(bool disposing)
        {
            // The disposed flag keeps a second call from removing and disposing the graph again.
            if (disposed == false)
            {
                try
                {
                    lock (this)
                    {
                        if (disposing == true)
                        {
                            // Disconnects before the graph is taken off the parent and released;
                            // graph is then null.
                            Disconnect();
                            ((CppControl)parent).CppControls.Remove(graph);
                            graph.ConvertDbToEngg -= ConvertDbToAbs;
                            graph.Dispose();
                            graph = null;
                        }
                    }
                }
                finally
                {
                    // In finally so base cleanup runs even if removing or disposing the graph
                    // throws.
                    base.Dispose(disposing);
                }
            }
        }

        public override void UpdateUnit(int index)
        {
            IParameter parameter = parameters[index];
            if (parameter == null)
            {
                return;
            }

            try
            {
                // Outside the calibration page the unit comes from the main parameter; on it, only
                // the cursor parameter sets the unit.
                if ((index == 0) && (isCalibrationPage == false))
                {
                    graph.UnitString = parameter.UnitOutput.UnitText;
                }
                if ((index == 1) && (isCalibrationPage == true))
                {
                    graph.UnitString = parameter.UnitOutput.UnitText; // the cursor value
                    // On the calibration page the cursor text is redrawn along with its unit.
                    UpdateValue(index);
                }
            }
            catch
            {
                // Failures are traced, and rethrown as InvalidOperationException only in
                // development builds; the same pattern is used in UpdateName and UpdateValue.
                string message = "BarGraphController.UpdateUnit: Parameter " + parameter.Name;
                DebugPrint.Trace(message, true);

                if (isDevelopmentBuild == true)
                    throw new InvalidOperationException(message);
            }
        }

        public override void UpdateName(int index)
        {
            IParameter parameter = parameters[index];
            if (parameter == null)
            {
                return;
            }

            try
            {
                // Only the main parameter supplies the displayed name; other slots are ignored.
                if ((index == 0))
                {
                    graph.ParamText = parameter.LocalName;
                }
            }
            catch
            {
                string message = "BarGraphController.UpdateName: Parameter " + parameter.Name;
                DebugPrint.Trace(message, true);

                if (isDevelopmentBuild == true)
                    throw new InvalidOperationException(message);
            }
        }

        public override void UpdateValue(int index)
        {
            IParameter parameter = parameters[index];
            // Slot 1 goes on even when unbound so that the graph can show the localized undefined
            // text instead of a value.
            if ((parameter == null) && (index != 1))
            {
                return;
            }

            ChannelUsed channel = 0;
            string txt;
            UnitsPrefix unitsPrefix;
            string separatedString;

            try
            {
                switch (index)
                {
                    case 0:		// Vu parameter
                        graph.Value = parameter.ValueInt16;
                        break;

                    case 1:     // Cursor parameter
                        if ((parameter != null) && (!parameter.Undefined))
                        {
                            // the cursor value
                            if (!graph.IsAbsoluteValue)
                            {
                                // For example, NoOfDecimals 2 gives format "f2".
                                txt = "f" + NoOfDecimals.ToString();
                                graph.ValueText = parameter.Text(txt);
                            }
                            else
                            {
                                // Use a unitsprefix to set the dynamic unit (so it looks like below):

                                // acc. value
                                //  1000     m/s^2
                                //   1,00    m/s^2

                                unitsPrefix = new UnitsPrefix();
                                // The cursor text is parsed with the inherited numberFormatInfo,
                                // then split into value and unit prefix with engineering
                                // formatting at NoOfDecimals.
                                separatedString = unitsPrefix.ValueToPrefixUnitsCursorValue( 
                                                  double.Parse(parameter.Text(), numberFormatInfo), 
                                                  unitsPrefix.precision, FormatType.Eng, NoOfDecimals );

                                graph.ValueText = separatedString;
                            }
                        }
                        else
                        {
                            graph.ValueText = model.Localization.GetString("GUI.Undefined");
                        }
                        break;

                    case 2:     // Full scale parameter
                        graph.FullScale = parameter.ValueInt16;
                        break;

                    case 3:		// Microphone type parameter
                    case 7:     // External microphone
                        // Changes for a channel that is not valid for the current channel use are
                        // ignored.
                        if (!model.ValidChannelUsed(Model.GetChannel(parameter.Name)))
                        {
                            return;
                        }

                        // On the calibration page a microphone type change switches the graph out
                        // of absolute mode.
                        if ( this.isCalibrationPage == true )
                        {
                            graph.IsAbsoluteValue = false;
                        }
                        // Full scale is reapplied from slot 2 whenever that slot is bound; cases
                        // 5, 6, 8 and 9 do the same.
                        if (parameters[2] != null)
                        {
                            graph.FullScale = parameters[2].ValueInt16;
                        }
                        break;

                    case 4:		// No of decimals
                        // Goes through the overridden setter, which also redraws slot 0.
                        NoOfDecimals = parameter.ValueInt32;
                        break;

                    case 5:		// Physical unit parameter
                        // SI is the default; only the calibration page check below can clear it.
                        graph.IsSI = true;

                        if( this.isCalibrationPage == true )
                        {
                            // In this mode (calibration settings page) we want to check in detail
                            // wether Vibration/Db is valid. It's not valid when there is no Acc-transducer
                            // present and the user has set the physical unit to VDB.

                            // Check if Vibration/Db Unit ( VDB ) is valid. That is there is an Acc
                            // transducer present. The display should change from VDB to SI as soon
                            // as the transducer is inserted.

                            channel = (ChannelUsed) model.SetupParameters["ChannelUsed"].Value;
                            
                            // True when any channel in use holds an accelerometer; for
                            // BothChannels either channel is enough, and any other ChannelUsed
                            // value leaves it false.
                            bool vdbIsvalid = false;

                            switch( channel )
                            {
                                case ChannelUsed.Channel1:
                                    if( model.GetCurrentTransducer( TChannels.Ch1 ).Family == Hardware.FamilyEnum.Accelerometer )
                                    {
                                        vdbIsvalid = true;
                                    }
                                    break;
                                        
                                case ChannelUsed.Channel2:
                                    if( model.GetCurrentTransducer( TChannels.Ch2 ).Family == Hardware.FamilyEnum.Accelerometer )
                                    {
                                        vdbIsvalid = true;
                                    }
                                    break;

                                case ChannelUsed.BothChannels:
                                    if( model.GetCurrentTransducer( TChannels.Ch1 ).Family == Hardware.FamilyEnum.Accelerometer )
                                    {
                                        vdbIsvalid = true;
                                    }
                                    if( model.GetCurrentTransducer( TChannels.Ch2 ).Family == Hardware.FamilyEnum.Accelerometer )
                                    {
                                        vdbIsvalid = true;
                                    }
                                    break;
                            }
                            
                            // For example, Channel2 with an accelerometer and unit SI clears IsSI;
                            // with a microphone on Channel2, IsSI stays true.
                            if( vdbIsvalid == true && (PhysicalUnit) parameter.Value == PhysicalUnit.SI )
                            {
                                graph.IsSI = false;
                            }
                        }

                        if (parameters[2] != null)
                        {
                            graph.FullScale = parameters[2].ValueInt16;
                        }

                        break;

                    case 6:		// Transducer family parameter
                    case 8:     // External transducer family 
                    case 9:     // Channel used
                        // The channel validity check is skipped for slot 9, so a change of channel
                        // use always reaches the mode update below.
                        if ((!model.ValidChannelUsed(Model.GetChannel(parameter.Name))) && (index != 9)) // 2 out of 3 is not valid
                        {
                            return;
                        }

                        if (this.isCalibrationPage == true)
                        {
                            channel = (ChannelUsed) model.SetupParameters["ChannelUsed"].Value;

                            // Same channel walk as for slot 5, but looking for a microphone.
                            bool isMicrophone = false;
                            switch (channel)
                            {
                                case ChannelUsed.Channel1:
                                    if (model.GetCurrentTransducer(TChannels.Ch1).Family == Hardware.FamilyEnum.Microphone)
                                    {
                                        isMicrophone = true;
                                    }
                                    break;

                                case ChannelUsed.Channel2:
                                    if (model.GetCurrentTransducer(TChannels.Ch2).Family == Hardware.FamilyEnum.Microphone)
                                    {
                                        isMicrophone = true;
                                    }
                                    break;

                                case ChannelUsed.BothChannels:
                                    if (model.GetCurrentTransducer(TChannels.Ch1).Family == Hardware.FamilyEnum.Microphone)
                                    {
                                        isMicrophone = true;
                                    }
                                    if (model.GetCurrentTransducer(TChannels.Ch2).Family == Hardware.FamilyEnum.Microphone)
                                    {
                                        isMicrophone = true;
                                    }
                                    break;
                            }

                            // Any microphone in use gives non-absolute mode; otherwise absolute
                            // mode is used, for example BothChannels with one microphone gives
                            // non-absolute.
                            if (isMicrophone == true)
                            {
                                graph.IsAbsoluteValue = false;
                            }
                            else
                            {
                                graph.IsAbsoluteValue = true;
                            }
                        }

                        if (parameters[2] != null)
                        {
                            graph.FullScale = parameters[2].ValueInt16;
                        }

                        break;
                }
            }
            catch
            {
                string message = "BarGraphController.UpdateValue: Parameter " + parameter.Name;
                DebugPrint.Trace(message, true);

                if (isDevelopmentBuild == true)
                    throw new InvalidOperationException(message);
            }
        }


		#endregion

        ///////////////////////////////////////////////////////////////////////
        // Private Part - Methods, variables and constructors												//
        ///////////////////////////////////////////////////////////////////////

        #region Private helpers
        private void ConvertDbToAbs(object sender, EventArgs e)
        {
            // Values are converted in place inside the event arguments, so the graph reads back
            // the changed array.
            double[] values = ((ConvertValuesArgs)e).Values;

            int n = values.Length;

            for (int i = 0; i < n; i++)
            {
                // Entries equal to -32768.0 are kept as they are, and nothing is converted when no
                // conversion object was found.
                if ((values[i] != -32768.0) && (vibrationUnitConversionScaled != null))
                    values[i] = vibrationUnitConversionScaled.GetAbsValueInAcc(values[i]);
            }
        }
        #endregion

		#region XML Parseing Mathods
		/// <summary>
		/// Location text is handed to ParseLocation against the parent, Parameter creates fresh
		/// arrays with slot 0 set, and any other tag is discarded.
		/// </summary>
		protected override void ParseElement(BKXmlTextReader xmlReader)
		{
			string tagName = xmlReader.Name;
			switch(tagName)
			{
                case "Location": // Location
                    // Read moves to the element's content; only a text node is used, so an empty
                    // element changes nothing.
                    xmlReader.Read();
                    if (xmlReader.NodeType == XmlNodeType.Text)
                    {
                        string location = xmlReader.Value;
                        ParseLocation(location, graph, parent);
                    }
                    break;
                    
                case "Parameter": // Parameter
                    xmlReader.Read();
                    if (xmlReader.NodeType == XmlNodeType.Text)
                    {
                        // A second Parameter element replaces the arrays and drops any earlier
                        // name.
                        parameterNames = new string[10]; // store one extra, in case of a cursor parameter
                        parameters = new IParameter[10];

                        parameterNames[0] = xmlReader.Value;
                    }
                    break;
                    
                default:
                    DiscardTag(xmlReader, tagName);
                    break;
            }
		}

		/// <summary>
		/// Writes the bar graph's location and parameter name.
		/// </summary>
		/// <param name="xmlTextWriter">The serialized BKXMLStream.</param>
		/// <remarks>
		/// Only the location and parameter name are needed to serialize the bar graph.
		/// </remarks>
		public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
		{
			xmlTextWriter.WriteStartElement("BarGraph");
            xmlTextWriter.WriteStartElement("Location");
            // Writes "column,row", for example "7,3".
            xmlTextWriter.WriteString(graph.Column.ToString() + "," + graph.Row.ToString());
            xmlTextWriter.WriteEndElement();
			xmlTextWriter.WriteStartElement("Parameter");
            // Writes the name resolved through GetParameter rather than the stored text of slot 0.
            xmlTextWriter.WriteString(GetParameter(parameterNames[0]).Name);
			xmlTextWriter.WriteEndElement();
			xmlTextWriter.WriteEndElement();
		}
		#endregion

		///////////////////////////////////////////////////////////////////////
		// Private Part - Methods, variables and constructors												//
		///////////////////////////////////////////////////////////////////////

		#region Private Variables

		private CppBarGraphPanel graph;
        /// <summary>
        /// Set only by the calibration page constructor; stays null for XML-built graphs.
        /// </summary>
        private VibrationUnitConversionScaled vibrationUnitConversionScaled = null;

        /// <summary>
        /// Fixed by the constructor used and never changed afterwards.
        /// </summary>
        bool isCalibrationPage;
		#endregion
	}
}
