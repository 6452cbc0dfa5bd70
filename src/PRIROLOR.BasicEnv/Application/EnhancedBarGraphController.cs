/*
 * Shows one main parameter and its cursor parameter on an enhanced bar graph panel, keeps the
 * panel in step with those parameters, and reads and writes its layout as XML. The constructor
 * builds the panel and adds it to the parent control. It then fetches a scaled vibration unit
 * converter from the model and parses a BarGraph element, which fills slot 0 of the two-slot
 * parameter arrays. Connect and ReconnectMainParameter fill slot 1 with the cursor parameter named
 * by slot 0's user object. UpdateValue draws the bar from slot 0 and writes the value text and
 * unit from slot 1, while most properties pass straight through to the panel.
 */
using System;
using System.Xml;
using System.Text;
using System.Collections;
using System.Globalization;
using System.Windows.Forms;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
	public class EnhancedBarGraphController : ParameterController
	{
		#region Private Fields
		/// <summary>
		/// The panel this controller owns: it is created in the constructor and added to the
		/// parent's control list, then removed, disposed and set to null in Dispose, so members
		/// used after disposal find it null.
		/// </summary>
		private PRIROLOR.BasicEnv.Presentation.CppEnhancedBarGraphPanel graph;
		private bool suspendFullScaleUpdate;
        /// <summary>
        /// Fetched from the model under "VUCS_PRIMARY_KEY" at construction; ConvertDbToAbs checks
        /// it for null and leaves all values unchanged when it is missing.
        /// </summary>
        public VibrationUnitConversionScaled vibrationUnitConversionScaled;
		#endregion
		#region Public Constructor
		/// Constructor
        public EnhancedBarGraphController(IModel model, PRIROLOR.BasicEnv.Presentation.CppControl parent, DynamicForm form, 
            ArrayList parameterGroups, BKXmlTextReader xmlReader) : 
            base(model, parent, form)
		{
            // Set before ParseObject fills the parameter arrays; the setter only refreshes the
            // display once parameters and slot 0 are non-null.
            this.NoOfDecimals = 1;
            this.parameterGroups = parameterGroups;
			graph = new PRIROLOR.BasicEnv.Presentation.CppEnhancedBarGraphPanel(parent);
            vibrationUnitConversionScaled = 
                                (VibrationUnitConversionScaled)model.RetriveValue("VUCS_PRIMARY_KEY");

			//Set the flag for enhanced bar graph
			graph.ElementClass = ElementClass.EnhancedBarGraph;
			// Dispose removes the panel from this same list, so adding and removing must stay
			// paired.
			parent.CppControls.Add(graph);

            // The panel must already exist here, because the Location element is applied to it
            // while parsing; the Parameter element puts the main parameter name in slot 0.
            ParseObject(xmlReader, "BarGraph");
            // The panel raises this event with values to convert, and ConvertDbToAbs rewrites them
            // in place with the scaled converter; Dispose removes this subscription.
            graph.ConvertDbToEngg +=new EventHandler(ConvertDbToAbs);
            // Starts in relative mode, so UpdateValue formats the cursor text with an "f"
            // specifier until AbsoluteDisplay is set to true.
            graph.IsAbsoluteValue = false;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// The properties below read and write the panel's own state; AbsoluteDisplay and
        /// IsXAxisLog also decide how UpdateValue formats the cursor text and whether the bar value
        /// is unit-converted.
        /// </summary>
        public bool AbsoluteDisplay
        {
            get { return graph.IsAbsoluteValue; }
            set { graph.IsAbsoluteValue = value; }
        }

        public int TotalNumberOfBlocks
        {
            get { return graph.TotalNumberOfBlocks; }
            set { graph.TotalNumberOfBlocks = value; }
        }

        public short BlockSpacing
        {
            get { return graph.BlockSpacing; }
            set { graph.BlockSpacing = value; }
        }

        /// <summary>
        /// Besides hooking the click, this puts the x axis in row 4 and marks it activatable;
        /// DeregisterXAxisClick only removes the handler and keeps those settings.
        /// </summary>
        public void RegisterXAxisClick(System.EventHandler e) 
        {
            graph.XAxis.Click += e;
            graph.XAxis.Row = 4;
            graph.XAxis.ActivePossible = true;
        }		

        public void DeregisterXAxisClick(System.EventHandler e)
        {
            graph.XAxis.Click -= e;
        }

        public double TicksSpacingDouble
        {
            get { return graph.TicksSpacingDouble; }
            set { graph.TicksSpacingDouble = value; }	
        }

        public bool IsXAxisLog
        {
            get { return graph.ISXAxisLog; }
            set { graph.ISXAxisLog = value; }	
        }

        public int ZoomInCounterLinear
        {
            get { return graph.ZoomInCounterLinear; }
            set { graph.ZoomInCounterLinear = value; }
        }
	
        public int ZoomInCounterLog
        {
            get { return graph.ZoomInCounterLog; }
            set { graph.ZoomInCounterLog = value; }	
        }

        public int ScaleUpCounter
        {
            get { return graph.ScaleUpCounter; }
            set { graph.ScaleUpCounter = value; }	
        }

        public bool SuspendBarGraphUpdate
        {
            get { return graph.SuspendBarGraphUpdate; }
            set { graph.SuspendBarGraphUpdate = value; }	
        }

        public int ValueIndex 
        {
            get { return graph.ValueIndex; }
            set { graph.ValueIndex = value; }	
        }

        public int RangeIndex 
        {
            get { return graph.RangeIndex; }
            set { graph.RangeIndex = value; }	
        }

        public double TotalRangeDouble 
        {
            get { return graph.TotalRangeDouble; }
            set { graph.TotalRangeDouble = value; }	
        }

        public double InitialRange
        {
            get { return graph.InitialRange; }
            set { graph.InitialRange = value; }	
        }

        public double InitializeMaxValue
        {
            get { return graph.InitializeMaxValue; }
            set { graph.InitializeMaxValue = value; }	
        }

        public double ValueDouble
        {
            get { return graph.ValueDouble; }
            set { graph.ValueDouble = value; }	
        }

        public short NoOfTicks
        {
            get { return graph.NoOfTicks; }
            set { graph.NoOfTicks = value; }	
        }

        public short FullScale
        {
            get { return graph.FullScale; }
            set { SetFullScale(value); }	
        }

        public short MaxValue
        {
            get { return graph.MaxValue; }
            set { graph.MaxValue = value; }	
        }

        public double MaxDeltaSumValue
        {
            get { return graph.MaxDeltaSumValue; }
            set { graph.MaxDeltaSumValue = value; }	
        }

        public double UpperLimitValue
        {
            get { return graph.UpperLimitValue; }
            set { graph.UpperLimitValue = value; }	
        }

        public double LowerLimitValue
        {
            get { return graph.LowerLimitValue; }
            set { graph.LowerLimitValue = value; }	
        }

        public string ValueText
        {
            get { return graph.ValueText; }
            set { graph.ValueText = value; }	
        }

        public double MinValueLog
        {
            get { return graph.MinValueLog; }
            set { graph.MinValueLog = value; }	
        }

        public double MaxValueLog
        {
            get { return graph.MaxValueLog; }
            set { graph.MaxValueLog = value; }	
        }
        #endregion
		#region Public Methods
		/// <summary>
		/// Slot 1 is derived from slot 0 before base.Connect runs, so the connection uses the
		/// cursor parameter that belongs to the current main parameter; when the main parameter is
		/// not found, slot 1 is cleared too.
		/// </summary>
		public override void Connect()
		{
			IParameter par = GetParameter(parameterNames[0]);
			if(par!=null)
			{
				// The cast throws InvalidCastException if the parameter's UserObject is of another
				// type.
				parameterNames[1] = ((UserObject)par.UserObject).CursorParameter;
			}
			else
			{
				parameterNames[1] = "";
			}
			base.Connect ();
		}
		public override void Disconnect()
		{
            base.Disconnect ();	
		}

		/// <summary>
		/// Setting the decimal count refreshes the bar value from slot 0 when slot 0 is set; the
		/// count itself is applied in UpdateValue's slot-1 text formatting.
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
				if (parameters != null)
				{
					if (parameters[0] != null)
					{
						this.UpdateValue(0);
					}
				}
			}
		}
        #endregion
		/// <summary>
		/// Cleanup runs once, guarded by disposed: the conversion handler is detached and
		/// Disconnect runs before the panel leaves the parent's list and is disposed, and
		/// base.Dispose runs in finally even if any of that throws.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!disposed)
			{
				try
				{
					lock (this)
					{
						if (disposing)
						{
                            // A new delegate for the same method and target compares equal to the
                            // one added in the constructor, so this removes that subscription.
                            if (graph.ConvertDbToEngg != null && graph.ConvertDbToEngg.GetInvocationList().Length > 0)
                                {
                                    graph.ConvertDbToEngg -= new EventHandler(this.ConvertDbToAbs);
                                }

							Disconnect();
							((Presentation.CppControl)parent).CppControls.Remove(graph);
							graph.Dispose();
							graph = null;
						}
					}
				}
				finally
				{
					base.Dispose (disposing);
				}
			}
		}

        public string UnitString
        {
            set { graph.UnitString = value; }
        }

		/// <summary>
		/// Only slot 0 sets the panel's unit here; for slot 1 the unit comes from the cursor
		/// parameter through UpdateUnit(string) inside UpdateValue.
		/// </summary>
		public override void UpdateUnit(int index)
		{
			IParameter parameter = parameters[index] as IParameter;
			if (parameter == null)return;
			try
			{
				if(index == 0)
					graph.UnitString = parameter.UnitOutput.UnitText;
			}
			catch
			{
				// Failures are traced; in a development build they are rethrown as
				// InvalidOperationException, and otherwise the panel keeps its previous unit.
				String s = "EnhancedBarGraphController.UpdateUnit: Parameter "+parameter.Name;
				DebugTraces.DebugPrint.Trace(s, true);
                if (isDevelopmentBuild)     //crash in development build
                    throw new System.InvalidOperationException(s);
			}
		}

		/// <summary>
		/// Only slot 0 supplies the label text, taken from the parameter's local name.
		/// </summary>
		public override void UpdateName(int index)
		{
			IParameter parameter = parameters[index] as IParameter;
			if(parameter == null) return;
			try
			{
				if(index == 0)
					graph.ParamText = parameter.LocalName;
			}
			catch
			{
				String s = "EnhancedBarGraphController.UpdateName: Parameter "+parameter.Name;
				DebugTraces.DebugPrint.Trace(s, true);
                if (isDevelopmentBuild)     //crash in development build
                    throw new System.InvalidOperationException(s);
			}
		}
		
		/// <summary>
		/// Slot 0 sets the bar's numeric value, and slot 1 sets the text and unit shown with it. A
		/// missing slot-0 parameter returns with no change, while a missing slot-1 parameter still
		/// goes on so the text can show the localized undefined string.
		/// </summary>
		public override void UpdateValue(int index)
		{
			IParameter parameter = parameters[index] as IParameter;
			if (parameter == null && index != 1) return;
			CultureInfo ct = new CultureInfo(System.Threading.Thread.CurrentThread.CurrentCulture.LCID, true);
			ct.NumberFormat.NumberDecimalSeparator = ".";
			try
			{
				switch(index)
				{
					case 0:
                        // With no output unit text, or on a logarithmic x axis, the raw value is
                        // used; otherwise it is converted from the parameter's own unit into its
                        // output unit.
                        if (parameter.UnitOutput.UnitText.Equals(string.Empty) || this.IsXAxisLog)
                        {
						    graph.ValueDouble = parameter.ValueDouble;
                        }
                        else
                        {
						    graph.ValueDouble = parameter.Unit.Conversion(parameter.UnitOutput).ConvertTo(parameter.ValueDouble);
                        }
						break;
					case 1:
						if(parameter != null && !parameter.Undefined)
						{
							// Replaces the unit that UpdateUnit(0) set from the main parameter
							// with the cursor parameter's output unit.
							UpdateUnit(parameter.UnitOutput.UnitText);			
								if(!graph.IsAbsoluteValue)
								{
                                    // With NoOfDecimals at 1, this passes "f1" to the parameter's
                                    // Text method.
                                    String htmlFormatSpecifier = "f" + NoOfDecimals.ToString();
                                    graph.ValueText = parameter.Text(htmlFormatSpecifier);
								}
								else
								{
                                    // In absolute mode the parameter text is parsed back to a
                                    // number with this controller's numberFormatInfo and
                                    // reformatted in engineering form with a unit prefix, passing
                                    // NoOfDecimals; a parse failure ends in the catch below.
                                    Presentation.UnitsPrefix prefix = new PRIROLOR.BasicEnv.Presentation.UnitsPrefix();
                                    String strBarGraphValue = prefix.ValueToPrefixUnitsCursorValue
                                                                        (Double.Parse(parameter.Text(), this.numberFormatInfo), prefix.precision,
                                                                            Presentation.FormatType.Eng, NoOfDecimals);
                                    graph.ValueText = strBarGraphValue;
								}
						}
						else
						{
							// An undefined or missing cursor parameter shows the localized
							// "GUI.Undefined" text instead of a number.
							graph.ValueText = model.Localization.GetString("GUI.Undefined");
						}
						break;
				default:
						break;

				}
			}
			catch
			{
				String s = "EnhancedBarGraphController.UpdateValue: Parameter "+parameter.Name;
				DebugTraces.DebugPrint.Trace(s, true);
                if (isDevelopmentBuild)     //crash in development build
                    throw new System.InvalidOperationException(s);
			}
		}
		private void SetFullScale(short fullScale)
		{
			graph.FullScale = fullScale;
		}
		
		public void SuspendFullScaleUpdate(bool bSuspendUpdate)
		{
			suspendFullScaleUpdate = bSuspendUpdate;
		}
        
        #region Public Properties
        /// <summary>
        /// Reads and writes the panel's label text directly, without looking up a parameter.
        /// </summary>
        public string ParameterLocalName
        {
            get { return graph.LabelParam.Text; }
            set { graph.LabelParam.Text = value; }
        }

        /// <summary>
        /// Sets the panel's unit text directly; UpdateValue(1) uses it to show the cursor
        /// parameter's unit.
        /// </summary>
        public void UpdateUnit(String unitString)
        {
            graph.UnitString = unitString;
        
        }

        /// <summary>
        /// Reading returns the slot-0 name, which becomes empty after assigning a name that
        /// GetParameter cannot find; assigning reconnects both slots.
        /// </summary>
        public String MainParameter
        {
            get { return parameterNames[0]; }
            set { ReconnectMainParameter(value); }
        }

        /// <summary>
        /// Rebuilds both slots under the same lock Dispose takes. Old AfterChange subscriptions are
        /// removed, slot 0 is looked up by the new name and slot 1 by its cursor parameter, the
        /// handler is attached to each one found, and the display is refreshed. It does nothing
        /// while the parameter array is null or empty.
        /// </summary>
        private void ReconnectMainParameter(String newParameter)
        {
            lock (this) 
            {
                if (parameters == null || parameters.Length == 0) 
                    return;

                // Relies on two-slot arrays, as ParseElement allocates them.
                for (int i = 0; i < 2; i++)
                {
                    if (parameters[i] != null)
                    {
                        parameters[i].AfterChange -= afterChange;
                        parameters[i] = null;
                    }
                }

                parameters[0] = GetParameter(newParameter);
                if (parameters[0] != null)
                {
                    parameterNames[0] = newParameter;                  
                    parameterNames[1] = ((UserObject)parameters[0].UserObject).CursorParameter;
                }
                else
                {
                    parameterNames[0] = String.Empty;                  
                    parameterNames[1] = String.Empty;
                }

                // When no main parameter was found, slot 1 is looked up by the empty name.
                parameters[1] = GetParameter(parameterNames[1]);
                for (int i = 0; i < 2; i++)
                {
                    IParameter parameter = parameters[i];
                    if (parameter != null)
                    {
                        // Hookup the handler for change events to the newly recieved parameters.
                        parameter.AfterChange -= afterChange;
                        // Removing before adding keeps one subscription per parameter: if both
                        // slots held the same parameter, the second pass removes the first handler
                        // and adds it once more, leaving one.
                        parameter.AfterChange += afterChange;
                    }
                }

                // Set the current values for these parameters.
                // This is very important if we want to get uptodate parameter values
                // on the screen.
                for (int i = 0; i < 2; i++)
                {
                    IParameter parameter = parameters[i];
                    if (parameter != null)
                    {
                        // Slot 0 is refreshed before slot 1, so UpdateUnit(0) first sets the main
                        // parameter's unit and then UpdateValue(1) replaces it with the cursor
                        // parameter's unit; UpdateUnit(1) changes nothing.
                        UpdateName(i);
                        UpdateValue(i);
                        UpdateUnit(i);
                        UpdateEnabled(i);
                    }
                }
            }
        }
        #endregion
		#region Public Methods XPath Related
        /// <summary>
        /// Registers specified event handler for the click event.
        /// </summary>
        /// <param name="e">Event handler to be registered for click events on the parameter label.</param>
        /// <returns>None</returns>
        /// <seealso cref="DeregisterLabelClick"/>
        public void RegisterLabelClick(EventHandler e) 
        {
            // Also puts the label in row 3 and marks it activatable; DeregisterLabelClick keeps
            // those settings.
            graph.LabelParam.Click += e;
            graph.LabelParam.Row = 3;
            graph.LabelParam.ActivePossible = true;
        }		

        /// <summary>
        /// Deregisters specified event handler from the click event.
        /// </summary>
        /// <param name="e">Event handler to be deregistered from click events on the parameter label.</param>
        /// <returns>None</returns>
        /// <seealso cref="RegisterLabelClick"/>
        public void DeregisterLabelClick(EventHandler e)
        {
            graph.LabelParam.Click -= e;
        }
		#endregion

        /// <summary>
        /// Rewrites the event's value array in place: each entry not equal to short.MinValue is
        /// replaced by the converter's absolute value, and nothing changes when the converter is
        /// null. The cast throws if the event carries any other EventArgs type.
        /// </summary>
        private void ConvertDbToAbs(object sender, EventArgs e)
        {
            PRIROLOR.BasicEnv.Presentation.ConvertValuesArgs args =
                                (PRIROLOR.BasicEnv.Presentation.ConvertValuesArgs)e;
            double[] values = args.Values;

            int count = values.Length;

            for (int i = 0; i < count; i++)
            {
                if (values[i] != short.MinValue && 
                    vibrationUnitConversionScaled != null)
                    values[i] = vibrationUnitConversionScaled.GetAbsValue(values[i]);
            }
        }

        /// <summary>
        /// Handles one child of BarGraph: Location positions the panel within the parent, Parameter
        /// stores the main parameter name, and any other tag is skipped with DiscardTag.
        /// </summary>
        protected override void ParseElement(PRIROLOR.Platform.Utility.BKXmlTextReader xmlReader)
        {
            string element = xmlReader.Name;
			switch(element)
			{
				case "Location":
					xmlReader.Read();
					if(xmlReader.NodeType != XmlNodeType.Text)
					{
						break;
					}
					String locationStr = xmlReader.Value;
					ParseLocation(locationStr, graph, parent);
					break;
				case "Parameter":
					xmlReader.Read();
					// The two-slot arrays are allocated even when the element has no text, which
					// leaves slot 0 null; slot 1 is filled later by Connect or
					// ReconnectMainParameter.
					parameterNames = new String[2];
					parameters = new IParameter[2];
					if(xmlReader.NodeType != XmlNodeType.Text)
					{
						break;
					}
					parameterNames[0] = xmlReader.Value;
					break;
				default:
					DiscardTag(xmlReader, element);
					break;
			}	
		}

		/// <summary>
		/// Writes the element ParseElement reads back; for example, column 2 and row 5 give a
		/// Location text of "2,5". The parameter is written under its looked-up name, or as "##"
		/// when no parameter matches slot 0.
		/// </summary>
		public override void BKXmlSerialize(System.Xml.XmlTextWriter xmlTextWriter)
		{
			xmlTextWriter.WriteStartElement("BarGraph");
			
			xmlTextWriter.WriteStartElement("Location");
			xmlTextWriter.WriteString(	this.graph.Column.ToString() + "," +
										this.graph.Row.ToString()		);
			xmlTextWriter.WriteEndElement();
			
			xmlTextWriter.WriteStartElement("Parameter");
			String paramString;
			Platform.Utility.IParameter param = GetParameter(parameterNames[0]);
			if(param == null)
				paramString = "##";
			else
				paramString = param.Name;
			xmlTextWriter.WriteString(paramString);
			xmlTextWriter.WriteEndElement();

			xmlTextWriter.WriteEndElement();
		}

        /// <summary>
        /// This and the zoom, scale and redraw methods below pass straight through to the panel.
        /// </summary>
        internal void ZoomInLinear()
        {
            graph.ZoomInLinear();
        }

        internal void ZoomOutLinear()
        {
            graph.ZoomOutLinear();
        }

        internal void ZoomInLog()
        {
            graph.ZoomInLog();
        }

        internal void ZoomOutLog()
        {
            graph.ZoomOutLog();
        }

        internal void ScaleUpLog()
        {
            graph.ScaleUpLog();
        }

        internal void ScaleDownLog()
        {
            graph.ScaleDownLog();
        }

        internal void AutoZoomLog()
        {
            graph.AutoZoomLog();
        }

        internal void AutoZoomLinear()
        {
            graph.AutoZoomLinear();
        }

        internal void Redraw()
        {
            graph.Redraw();
        }
	}
}
