/*
 * Drives a view panel that shows one chosen overall parameter as a bar graph, with up to four
 * value panels beside it. The constructor maps each OverallParameterGroup index to a parameter
 * name and reads the "FFTOverall" xml, which builds the child controllers. From the graph
 * parameter's name it then binds the matching tolerance parameters and connects. UpdateValue
 * reacts to each parameter index. SetupBarGraphAxis picks the log or linear axis, SetupBarGraph
 * sets ranges and ticks, and the Update*Value helpers push the current numbers. SelectedItem
 * handles the axis menu and changes of parameter. All of them share theBarGraph and the
 * loadDefaultBarGraphSettings flag.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.BasicEnv.DebugTraces;

namespace PRIROLOR.BasicEnv.Application
{	
	/// <summary>
	/// Owns one bar graph controller and its value panels, and keeps the parameters/parameterNames
	/// arrays, indexed by OverallParameterGroup, in step with the parameter the user picks.
	/// </summary>
	public class FFTOverallViewController : ViewController
	{
		
		/// <summary>
		/// Upper bound for the linear zoom-in counter; SelectedItem ignores "ZoomInLinear" once the
		/// counter reaches 38. The log zoom uses its own limit of 19.
		/// </summary>
		private const int MAX_ZOOMIN_COUNTER = 38;

		/// <summary>
		/// Created only in ParseElement when a "BarGraph" element is read. The constructor
		/// dereferences it right after parsing, so the xml must contain that element.
		/// </summary>
		EnhancedBarGraphController theBarGraph;
		private ValuePanelController theValuePanel;
		/// <summary>
		/// Handed to every ValuePanelController built in ParseElement.
		/// </summary>
		private ArrayList collections;
		/// <summary>
		/// True when neither a TOTAL_RMS nor a TOTAL_FFT parameter is selected. The graph then
		/// reads the output parameter named by theBarGraph.MainParameter instead of
		/// parameters[BarGraphParameter].
		/// </summary>
		bool loadDefaultBarGraphSettings;
		/// <summary>
		/// Set once the NoOfDecimals handler is attached; Dispose detaches that handler only when
		/// this is true.
		/// </summary>
		bool connectedToPreferences;
		/// <summary>
		/// True only while SelectedItem runs base.Connect(). It stops UpdateValue's
		/// TransducerFamily/FullScale case from resetting the log bounds and the log zoom counter
		/// during that reconnect.
		/// </summary>
		bool isSelectedItemChanged;

		/// <summary>
		/// Holds at most four panels, filled in xml order; valuePanelIndex counts the filled slots
		/// and bounds the loop in ReConnect.
		/// </summary>
		private ValuePanelController[] valuePanels;
		private short valuePanelIndex;
		
		/// <summary>
		/// Only element [19] (35000) is read, in ConvertDBValues, as the cut-off between dB-scaled
		/// and absolute values.
		/// </summary>
		private int[] yDbRanges = {500,1000,2000,4000,6000,8000,10000,12000,14000,16000,
									  18000,20000,22000,24000,26000,28000,30000,32000,
									  34000,35000};
		/// <summary>
		/// Decades from 1e24 down to 1e-24, in steps of 1000. SetupDirectTransducer takes the first
		/// entry the value is not below, so the value lies in [entry, entry*1000).
		/// </summary>
		private double[] yEnggRanges = {1.0E24,1.0E21,1.0E18,1.0E15,1.0E12,1.0E9,1.0E6,1.0E3,1,0.001,0.000001,
									  0.000000001,0.000000000001,0.000000000000001,0.000000000000000001,
									  0.000000000000000000001,0.000000000000000000000001};
		/// <summary>
		/// 1-2-5 mantissas. The axis maximum is yEnggValues[ValueIndex] * yEnggRanges[RangeIndex],
		/// e.g. 20 * 1e6 = 2e7.
		/// </summary>
		private double[] yEnggValues = {1,2,5,10,20,50,100,200,500};

		/// <summary>
		/// Class constructor.
		/// </summary>
		/// <param name="model">The model</param>
		/// <param name="parent">The parent panel</param>
		/// <param name="form">The single form per view controller</param>
		/// <param name="parameterGroups">The ui parameter group collections</param>
		/// <param name="collections">The measurementResultCollections</param>
		/// <param name="xmlReader">The xml reader</param>
		public FFTOverallViewController(IModel model, 
										CppControl parent, 
										DynamicForm form, 
										ArrayList parameterGroups,
										ArrayList collections, 
										BKXmlTextReader xmlReader) : base(model, form)
		{

			// The parent must be a CppPanel, or this cast throws. The panel gets a fixed height of
			// 240, the form's width, y offset 60 and grid cell row 3, column 0.
			theViewPanel = (CppPanel)parent;
			theViewPanel.HeightWidth(240, form.Width);
			theViewPanel.Location =new Point(0,60);
			theViewPanel.Row = 3;
			theViewPanel.Column = 0;
			this.parameterGroups = parameterGroups;
			this.collections = collections;
			// Both arrays hold Count (14) slots indexed by the OverallParameterGroup constants.
			// Slots that get only a name here stay null in parameters, and UpdateValue ignores a
			// null slot.
			parameterNames = new string[OverallParameterGroup.Count];
			parameters = new IParameter[OverallParameterGroup.Count];
			//Init parameters
			parameterNames[OverallParameterGroup.YaxisDisplay] = "YaxisDisplay";
			parameterNames[OverallParameterGroup.TransducerFamily] = "TransducerFamily";

			parameterNames[OverallParameterGroup.FullScale] = "FullScaleLevel";
			
			parameterNames[OverallParameterGroup.PhysicalUnit] = "PhysicalUnit";
			parameterNames[OverallParameterGroup.SpectrumDisplay] = "SpectrumDisplay";
			parameterNames[OverallParameterGroup.BarGraphZoomInCounterLinear] = "XLViewZoomInCounterLinear";

			// The zoom and scale counters and AxisVoltage are bound straight to setup parameters.
			// This lets UpdateValue see them and restore a saved zoom state when a template or
			// project loads.
			parameters[OverallParameterGroup.BarGraphZoomInCounterLinear] = model.SetupParameters["XLViewZoomInCounterLinear"];
			
			parameterNames[OverallParameterGroup.BarGraphZoomInCounterLog] = "XLViewZoomInCounterLog";
			parameters[OverallParameterGroup.BarGraphZoomInCounterLog] = model.SetupParameters["XLViewZoomInCounterLog"];

			parameterNames[OverallParameterGroup.BarGraphScaleUpCounter] = "XLViewScaleUpCounter";
			parameters[OverallParameterGroup.BarGraphScaleUpCounter] = model.SetupParameters["XLViewScaleUpCounter"];
			
			parameterNames[OverallParameterGroup.AxisVoltage] = "AxisVoltage";
			parameters[OverallParameterGroup.AxisVoltage] = model.SetupParameters["AxisVoltage"];
			
			// valuepanels
			valuePanels = new ValuePanelController[4];

			//Parse xml
			ParseObject(xmlReader, "FFTOverall");
			
			//Create active element manager
			InitActiveElementManager();
			// The title label starts as the active element.
			activeElementManager.ForceActive(form.TitlePanel.TitleLabel);

			viewName = "";
			
			// Restores the log-axis bounds that the zoom and scale handlers in SelectedItem save
			// into these setup parameters.
			theBarGraph.MinValueLog = 
				(double)model.SetupParameters["MinValueLogAxis"].Value;
			theBarGraph.MaxValueLog = 
				(double)model.SetupParameters["MaxValueLogAxis"].Value;
			

			// Branches on the name read from the GraphParameter element. It is null when that
			// element was missing or had no text.
			switch (parameterNames[OverallParameterGroup.BarGraphParameter])
			{
				// With no graph parameter, the name slots become empty strings instead of null and
				// the graph falls back to its default main parameter.
				case null:
					parameterNames[OverallParameterGroup.BarGraphParameter] = "";
					parameterNames[OverallParameterGroup.MaxDeltaSumParameter] = "";
					parameterNames[OverallParameterGroup.UpperLimitParameter] = "";
					parameterNames[OverallParameterGroup.ToleranceValueParameter] = "";
					parameterNames[OverallParameterGroup.LowerLimitParameter] = "";
					
					loadDefaultBarGraphSettings = true;
					break;
			
				// Any other non-null name matches neither branch and changes no state here.
				default : 
					// The digits after the nine-character "TOTAL_RMS" prefix select the companion
					// parameters. For example, "TOTAL_RMS2" gives i = 2 and binds MAX_RMS2,
					// ToleranceWindowUpperLimit2, ToleranceValue2 and ToleranceWindowLowerLimit2.
					if(parameterNames[OverallParameterGroup.BarGraphParameter].Contains("TOTAL_RMS"))
					{
						parameters[OverallParameterGroup.BarGraphParameter] = GetParameter(parameterNames[OverallParameterGroup.BarGraphParameter]);

						short i =
							short.Parse(parameterNames[OverallParameterGroup.BarGraphParameter].Substring(9));

						parameters[OverallParameterGroup.MaxDeltaSumParameter] = 
							model.OutputParameters["MAX_RMS"+i];
					
						parameterNames[OverallParameterGroup.MaxDeltaSumParameter] =
							model.OutputParameters["MAX_RMS"+i].Name;

						parameters[OverallParameterGroup.UpperLimitParameter] = 
							model.SetupParameters["ToleranceWindowUpperLimit"+i];

						parameterNames[OverallParameterGroup.UpperLimitParameter] =
							model.SetupParameters["ToleranceWindowUpperLimit"+i].Name;

						
						
						parameters[OverallParameterGroup.ToleranceValueParameter] =
							model.SetupParameters["ToleranceValue"+i];
						
						parameterNames[OverallParameterGroup.ToleranceValueParameter] =
							model.SetupParameters["ToleranceValue"+i].Name;

						parameters[OverallParameterGroup.LowerLimitParameter] = 
							model.SetupParameters["ToleranceWindowLowerLimit"+i];

						parameterNames[OverallParameterGroup.LowerLimitParameter] =
							model.SetupParameters["ToleranceWindowLowerLimit"+i].Name;
					
						// An empty MainParameter means the graph follows the bound parameter and
						// not a default output parameter.
						theBarGraph.MainParameter = "";
						loadDefaultBarGraphSettings = false;
					}
					else if(parameterNames[OverallParameterGroup.BarGraphParameter].Contains("TOTAL_FFT"))
					{
						// TOTAL_FFT has no tolerance companions. Nulling MaxDeltaSumParameter
						// makes UpdateMaxValue and UpdateUpper/LowerLimitValue skip all their
						// work.
						parameters[OverallParameterGroup.BarGraphParameter] = GetParameter(parameterNames[OverallParameterGroup.BarGraphParameter]);
						parameters[OverallParameterGroup.MaxDeltaSumParameter] = null;
						parameterNames[OverallParameterGroup.MaxDeltaSumParameter] = "";
						parameters[OverallParameterGroup.UpperLimitParameter] = null;
						parameterNames[OverallParameterGroup.UpperLimitParameter] = "";
					

						parameters[OverallParameterGroup.LowerLimitParameter] = null;
						parameterNames[OverallParameterGroup.LowerLimitParameter] = "";

						parameters[OverallParameterGroup.ToleranceValueParameter] = null;
						parameterNames[OverallParameterGroup.ToleranceValueParameter] = "";
					

						theBarGraph.MainParameter = "";
						loadDefaultBarGraphSettings = false;
					}
					break;
			}
			
			
			// Picks the collection named "BarGraphPanelParameterGroup" as availableParameters; if
			// several share the name, the last one wins. Every element must be a
			// UserInterfaceParameterCollection or the cast throws.
			for(int i = 0; i < parameterGroups.Count; i++)
			{
				if(((UserInterfaceParameterCollection)parameterGroups[i]).Name == "BarGraphPanelParameterGroup")
				{
					this.availableParameters = (UserInterfaceParameterCollection)parameterGroups[i];
				}
			}
			
			// Clicks on the value label and on the X axis open menus. Dispose removes these with
			// new delegates for the same methods, which still match because delegate equality
			// compares target and method.
			theBarGraph.RegisterLabelClick(new EventHandler(this.BarGraphLabelParam_Click));
			theBarGraph.RegisterXAxisClick(new EventHandler(this.BarGraphAxis_Click));

			connectedToPreferences = true;
			// The flag is set just before subscribing, so Dispose unsubscribes exactly when this
			// line has run.
			GetParameter("NoOfDecimals").AfterChange += new ParameterEventHandler(NoOfDecimals_AfterChange);

			// Connect comes last so that every child controller exists before it is connected.
			Connect();

		}	
		
		#region properties
		/// <summary>
		/// Show/hide controls
		/// </summary>
		public override bool Visible
		{
			// Reads the base value, which the setter below keeps current through the protected
			// visible field.
			get
			{
				return base.Visible;
			}
			set
			{
				// Sets the field and the panel directly without going through the base setter.
				visible = value;
				theViewPanel.Visible = value;
			}
		}

	
		#endregion

		#region public methods
		/// <summary>
		/// Connect
		/// </summary>
		public override void Connect()
		{
			// Redraw is suspended while children and base connect, so the graph is drawn once at
			// the end and not after every bound update.
			theBarGraph.SuspendBarGraphUpdate = true;
			int valueCount = controllers.Count;
			for (int i = 0; i < valueCount; i++)
			{
				((Controller)controllers[i]).Connect();
			}
			base.Connect();
			
			theBarGraph.SuspendBarGraphUpdate = false;
			theBarGraph.Redraw();

		}


		/// <summary>
		/// Disconnect
		/// </summary>
		public override void Disconnect()
		{
			// Disconnects children before the base, without suspending redraws.
			int valueCount = controllers.Count;
			for (int i = 0; i < valueCount; i++)
			{
				((Controller)controllers[i]).Disconnect();
			}
			base.Disconnect();
		}
		/// <summary>
		/// Reconnects only the value panels that were created; the bar graph and the base are left
		/// as they are.
		/// </summary>
		public override void ReConnect()
		{
			for(int i = 0; i < valuePanelIndex; i++)
			{
				valuePanels[i].ReConnect();
			}

		}
		/// <summary>
		/// Does nothing for this view.
		/// </summary>
		public override void DeConnect()
		{
			
		}

		/// <summary>
		/// Number of decimals
		/// </summary>
		public override int NoOfDecimals
		{
			// Passes straight through to the base value used when formatting the graph text.
			get
			{
				return base.NoOfDecimals;
			}
			set
			{
				base.NoOfDecimals = value;
			}
		}
		#endregion 

		#region	Protected Methods
		/// <summary>
		/// Utility method that parses the element
		/// specific to this this class
		/// </summary>
		/// <param name="xmlReader">
		/// Used to extract the xml data.
		/// </param>
		protected override
			void ParseElement( BKXmlTextReader xmlReader )
		{
			// The current element name picks the handler; unknown elements are skipped with
			// DiscardTag.
			string tmp = xmlReader.Name;
			switch (tmp)
			{

				case "LocalName":
					
					LocalName = ParseNode( xmlReader );
					break;

				case "Name":
					
					Name = ParseNode( xmlReader );
					break;

				case "BarGraph":

					// A second "BarGraph" element would replace theBarGraph, while both
					// controllers stay in controllers.
					theBarGraph = 
						new EnhancedBarGraphController(
						model,
						theViewPanel, 
						form,
						parameterGroups,
						xmlReader);

					controllers.Add( theBarGraph );
					break;

				case "ValuePanel":

					// Each value panel gets the tolerance style and is appended both to
					// controllers, for connect and serialize, and to valuePanels, for ReConnect.
					theValuePanel =
						new ValuePanelController(model, 
						(CppControl)theViewPanel,
						form,
						parameterGroups,
						collections,
						xmlReader);

					theValuePanel.ApplyToleranceStyle(ElementClass.ToleranceValuePanel);
					controllers.Add( theValuePanel );

					valuePanels[valuePanelIndex++] = theValuePanel;
					break;

				case "GraphParameter":
					
					// Moves to the element's content. Only a text node sets the name, so an empty
					// GraphParameter leaves it null and the constructor takes its default branch.
					xmlReader.Read();
					if(xmlReader.NodeType == XmlNodeType.Text)
					{
						parameterNames[OverallParameterGroup.BarGraphParameter] = xmlReader.Value;
					}
					break;


				default:
					DiscardTag( xmlReader, tmp );
					break;

			}
		}

		#endregion

		#region Serialization

		/// <summary>
		/// Converts a dB-scaled value to an absolute one through the conversion object stored in
		/// the model under "VUCS_PRIMARY_KEY". The input is returned unchanged when that object is
		/// absent or the value is -32768.0.
		/// </summary>
		private double ConvertDbToAbs( double value )
		{
			double tmpValue = value;
			VibrationUnitConversionScaled vibrationUnitConversionScaled =
				
				(VibrationUnitConversionScaled)model.RetriveValue("VUCS_PRIMARY_KEY");
			
			// The cast above throws if the stored object is some other type; null passes and only
			// skips the conversion.
			if(value != -32768.0 && vibrationUnitConversionScaled != null)
			{
				tmpValue =  vibrationUnitConversionScaled.GetAbsValue(value);
				
			}
			return tmpValue;

		}

		/// <summary>
		/// Values up to yDbRanges[19] (35000) are treated as dB-scaled and converted; anything
		/// larger is returned as is.
		/// </summary>
		private double ConvertDBValues(double maxValue)
		{
			if(maxValue <= yDbRanges[19])
				return ConvertDbToAbs(maxValue);
			else 
				return maxValue;
		}
		/// <summary>
		/// Derives the linear axis maximum for a direct (Auxiliary) transducer from FullScale.
		/// SetupBarGraph sets FullScale just before calling this.
		/// </summary>
		public void SetupDirectTransducer()
		{
			int rangeIndex = 0, valueIndex = 0;
			double value;
			PRIROLOR.BasicEnv.Presentation.UnitsPrefix unitsPrefix = new UnitsPrefix();
			// Dividing by 100 undoes the factor of 100 applied when FullScale is set from
			// FullScaleLevel.
			value = theBarGraph.FullScale / 100;
			value = ConvertDBValues(value);
			// temp is the value's mantissa in engineering prefix form, rounded through float. It
			// picks the mantissa step, while value itself picks the decade.
			double temp = (float)unitsPrefix.ValueToPrefixUnitsValue(value, unitsPrefix.precision,FormatType.Eng);
			// Finds the first decade the value is not below. For 0.03, the entries 1e24 down to 1
			// are all larger, so rangeIndex stops at 9 (0.001). The break caps it at the last
			// index, 16.
			while (value < yEnggRanges[rangeIndex])
			{
				++rangeIndex;
				if (rangeIndex >= yEnggRanges.Length - 1)
				{
					break;
				}
			}
			// Finds the first mantissa not below temp, capped at index 8 (500). For temp = 30,
			// this gives index 5 (50), so the maximum below is 50 * 0.001 = 0.05.
			while (temp > yEnggValues[valueIndex])
			{
				++valueIndex;
				if (valueIndex >= yEnggValues.Length - 1)
				{
					break;
				}
			}
			value = yEnggValues[valueIndex] * yEnggRanges[rangeIndex];
			theBarGraph.RangeIndex = rangeIndex;
			theBarGraph.ValueIndex = valueIndex;
			// The same rounded value serves as the total range and as the initial maximum.
			theBarGraph.TotalRangeDouble = value;
			theBarGraph.InitializeMaxValue = value;
		}

		

		/// <summary>
		/// Writes nothing when given no writer. Otherwise it writes an FFTOverall element that
		/// ParseElement can read back.
		/// </summary>
		public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
		{
			if (xmlTextWriter != null)
			{
				//Element FFTOverall
				xmlTextWriter.WriteStartElement("FFTOverall");
					
				//GraphParameter
				xmlTextWriter.WriteStartElement("GraphParameter");
				string tmpXmlStoreName;
				IParameter parameter = 
					GetParameter( parameterNames[OverallParameterGroup.BarGraphParameter]);
				// With no graph parameter a single space is stored as the GraphParameter text.
				if (parameter == null)
				{

					tmpXmlStoreName = " ";
				}
				else
				{
					tmpXmlStoreName = parameter.Name;
				}
				xmlTextWriter.WriteString(tmpXmlStoreName);
				xmlTextWriter.WriteEndElement();

				// Children are written in controllers order, the same order in which ParseElement
				// added them.
				for (int t = 0; t < controllers.Count; ++t)
				{
					if (controllers[t] is IBKXmlSerializable)
					{
						((IBKXmlSerializable)controllers[t]).BKXmlSerialize(xmlTextWriter);
					}
				}

				// Closes FFTOverall after all child controllers have written their own elements.
				xmlTextWriter.WriteEndElement();
			}
		}
		#endregion

		#region localization

		/// <summary>
		/// Translations
		/// </summary>
		/// <param name="lm">lm</param>
		/// <param name="assembly">calling assembly</param>
		/// <param name="contextName">contextName</param>
		/// <param name="componentName">componentName</param>
		/// <returns>true if translation is ok</returns>
		public override bool Localize(ILocalizationManager lm, Assembly assembly, string contextName, string componentName)
		{
			// No view-specific text; delegates entirely to the base.
			return base.Localize(lm,assembly,contextName,componentName);
			
			
		}
		#endregion

		#region Update Methods

		/// <summary>
		/// Updates text when they're assigned
		/// </summary>
		/// <param name="index">Parameter index</param>
		public override void UpdateText(int index)
		{
		}

		/// <summary>
		/// Updates values when they are changed
		/// </summary>
		/// <param name="index">Parameter index</param>
		public override void UpdateValue(int index)
		{
			// A slot with no bound parameter is ignored, so only bound indices reach the switch.
			IParameter parameter = parameters[index];

			if (parameter == null)
			{
				return;
			}
			string message;

			try
			{
				switch (index)
				{
                    // SetupBarGraphAxis must run first: SetupBarGraph branches on the IsXAxisLog
                    // and AbsoluteDisplay values it refreshes.
                    case OverallParameterGroup.YaxisDisplay:
                    case OverallParameterGroup.PhysicalUnit:
                        SetupBarGraphAxis();
                        SetupBarGraph();
                        break;

                    // While a template or project loads, a spectrum display that disagrees with
                    // the saved AxisVoltage flag means the saved log bounds do not apply. They are
                    // cleared to double.MinValue in both mismatch cases.
                    case OverallParameterGroup.SpectrumDisplay:
                        if (model.IsLoadingTemplateOrProject)
                        {
                            if (((SpectrumDisplay)model.SetupParameters["SpectrumDisplay"].Value != SpectrumDisplay.Voltage) && (model.SetupParameters["AxisVoltage"].ValueBoolean == true))
                            {
                                theBarGraph.MinValueLog = double.MinValue;
                                theBarGraph.MaxValueLog = double.MinValue;
                            }
                            else if (((SpectrumDisplay)model.SetupParameters["SpectrumDisplay"].Value == SpectrumDisplay.Voltage) && (model.SetupParameters["AxisVoltage"].ValueBoolean == false))
                            {
                                theBarGraph.MinValueLog = double.MinValue;
                                theBarGraph.MaxValueLog = double.MinValue;
                            }
                        }
                        SetupBarGraphAxis();
                        SetupBarGraph();
                        break;
                    case OverallParameterGroup.TransducerFamily:
                    case OverallParameterGroup.FullScale:

                        // A live change of transducer or full scale resets the log bounds and the
                        // log zoom. Loading and the reconnect inside SelectedItem keep them.
                        if (!model.IsLoadingTemplateOrProject && !isSelectedItemChanged)
                        {
                            theBarGraph.MinValueLog = double.MinValue;
                            theBarGraph.MaxValueLog = double.MinValue;
                            theBarGraph.ZoomInCounterLog = (short)0;
                        }
                        SetupBarGraphAxis();
                        SetupBarGraph();
                        break;

					case OverallParameterGroup.BarGraphParameter:

						// The unit is refreshed even when the value is undefined.
						theBarGraph.UpdateUnit(parameter.UnitOutput.UnitText);
						
						// Undefined or double.MinValue shows the localized "GUI.Undefined" text
						// and clears the bar.
						if (parameter.Undefined || parameter.ValueDouble == double.MinValue)
						{
							theBarGraph.ValueText= 
								model.Localization.GetString("GUI.Undefined");
							theBarGraph.ValueDouble = double.MinValue;		
						}
						else
						{
							// Engineering display with a selected parameter reparses the
							// parameter's text with numberFormatInfo and prints it with
							// engineering prefixes. Otherwise fixed-point format is used, e.g.
							// NoOfDecimals 2 gives "f2".
							if(theBarGraph.AbsoluteDisplay && !loadDefaultBarGraphSettings)
							{
								UnitsPrefix unitsPrefix = new UnitsPrefix();

								string res=unitsPrefix.ValueToPrefixUnitsCursorValue(
									double.Parse(parameter.Text(), numberFormatInfo),unitsPrefix.precision,FormatType.Eng,NoOfDecimals);
								theBarGraph.ValueText = res;
							}
							else
							{
								string noOfDec = "f"+NoOfDecimals.ToString();
								theBarGraph.ValueText= parameter.Text(noOfDec);			
							}
							UpdateBarGraphValue();
						}
						theBarGraph.ParameterLocalName = parameter.LocalName;
						break;

					case OverallParameterGroup.MaxDeltaSumParameter:
						
						UpdateMaxValue();
						
						break;

					case OverallParameterGroup.UpperLimitParameter:

						UpdateUpperLimitValue();
						
						break;

					case OverallParameterGroup.LowerLimitParameter:
						
						UpdateLowerLimitValue();
						break;

					// Both limits depend on the ToleranceValue being Peak, so a change here
					// refreshes both.
					case OverallParameterGroup.ToleranceValueParameter:

						UpdateUpperLimitValue();
						UpdateLowerLimitValue();
						break;
					// Saved counters are applied only while a template or project loads. Changes
					// made by the user through the menu already act on the graph in SelectedItem.
					case OverallParameterGroup.BarGraphZoomInCounterLinear:

						if(!parameter.Undefined && model.IsLoadingTemplateOrProject)
						{
							theBarGraph.ZoomInCounterLinear = model.SetupParameters["XLViewZoomInCounterLinear"].ValueInt32;
							SetupBarGraph();
						}
						break;
					
					case OverallParameterGroup.BarGraphZoomInCounterLog:

						if(!parameter.Undefined && model.IsLoadingTemplateOrProject)
						{
							theBarGraph.ZoomInCounterLog = model.SetupParameters["XLViewZoomInCounterLog"].ValueInt32;
							SetupBarGraph();
						}
						break;
					case OverallParameterGroup.BarGraphScaleUpCounter:

						if(!parameter.Undefined && model.IsLoadingTemplateOrProject)
						{
							theBarGraph.ScaleUpCounter = model.SetupParameters["XLViewScaleUpCounter"].ValueInt32;
							SetupBarGraph();
						}
						break;
					
				}
			}
			catch
			{
				// Any failure in the switch is swallowed. Development builds raise it again as an
				// InvalidOperationException naming the parameter.
				message = "FFTOvCtrl." + UV + colon + parameter.Name;
				if (isDevelopmentBuild)
				{
					throw new InvalidOperationException(message);
				}
			}
		}

		/// <summary>
		/// Updates the units
		/// </summary>
		/// <param name="index"></param>
		public override void UpdateUnit(int index)
		{
			// Only the graph parameter has a unit shown on the graph; other indices are ignored.
			IParameter parameter = parameters[index];

			if (parameter == null)
			{
				return;
			}
			try
			{
				switch (index)
				{
					case OverallParameterGroup.BarGraphParameter:

						theBarGraph.UnitString = 
							parameter.UnitOutput.UnitText;
						break;
				}
			}
			catch
			{
				// Failures are traced, then raised again only in development builds.
				string message = "FFTOverAllViewController.UpdateUnit: Parameter " + parameter.Name;
				DebugPrint.Trace(message, true);
	        
				if (isDevelopmentBuild)
				{
					throw new InvalidOperationException(message);
				}

			}
		}

		



		
		
		
		/// <summary>
		/// Sets block, tick and range settings from the transducer family, the display mode and the
		/// axis type, then redraws and refreshes all values. Callers must run SetupBarGraphAxis
		/// first.
		/// </summary>
		private void SetupBarGraph()
		{		

			ChannelUsed channelUsed = 
				(ChannelUsed)model.SetupParameters["ChannelUsed"].Value;

			bool transducerDataAvailable = false;
			bool directTransducerDataAvailable = false;
			// This call also refreshes theBarGraph.AbsoluteDisplay from YaxisDisplay, which the
			// checks below rely on.
			FamilyEnum tFamily = GetTransducerFamily();
			
			// Auxiliary counts as a direct transducer and Accelerometer as a transducer; Unknown
			// sets neither flag, so it gets only the shared block settings.
			switch (tFamily)
			{
				case FamilyEnum.Auxiliary:
					
					directTransducerDataAvailable = true;

					break;

				
				case FamilyEnum.Accelerometer:				
					
					transducerDataAvailable = true;
					
					break;
				
			}

			if(theBarGraph.AbsoluteDisplay && !loadDefaultBarGraphSettings)
			{
				if(theBarGraph.IsXAxisLog)
				{					
					if (directTransducerDataAvailable)
					{
						// Log axis, direct transducer: a 20000 range with ticks every 3334 gives 6
						// intervals for the 7 ticks (6 * 3334 = 20004).
						theBarGraph.TicksSpacingDouble = 3334.0;
						theBarGraph.FullScale = (short)((double)model.OutputParameters["FullScaleLevel"].Value * 100.0);
						theBarGraph.TotalRangeDouble = 20000.0;
						theBarGraph.InitialRange = 20000.0;
					}
					else if(transducerDataAvailable)
					{
						// Log axis, accelerometer: 6 intervals of 5834 span about 35000 (35004).
						theBarGraph.TicksSpacingDouble = 5834.0;
						theBarGraph.TotalRangeDouble = 35000.0;
						theBarGraph.FullScale = 28000;
						theBarGraph.InitialRange = 35000.0;
					}
					theBarGraph.TotalNumberOfBlocks = 42;
					theBarGraph.BlockSpacing = 5;
					theBarGraph.NoOfTicks = 7;
					
				}
				else if(!theBarGraph.IsXAxisLog)
				{
					if (directTransducerDataAvailable)
					{
						// FullScale must be set first because SetupDirectTransducer derives the
						// axis maximum from it.
						theBarGraph.FullScale =
						(short)(model.OutputParameters["FullScaleLevel"].ValueDouble * 100.0);
						
						SetupDirectTransducer();
					}
					else if(transducerDataAvailable)
					{
						// Fixed index pairs that match this class's tables. For example, USUK
						// acceleration is 100 * 1e6 = 1e8, velocity 100 * 1e3 = 1e5 and
						// displacement 100 * 1 = 100. Metric acceleration is 20 * 1e6 = 2e7, and
						// velocity and displacement are 5 * 1e6 = 5e6.
						if((PhysicalUnit)model.SetupParameters["PhysicalUnit"].Value ==
							PhysicalUnit.USUK)
						{ 
							if((SpectrumDisplay)model.SetupParameters["SpectrumDisplay"].Value ==
								SpectrumDisplay.Acceleration)
							{
								theBarGraph.RangeIndex = 6;
								theBarGraph.ValueIndex = 6;
								theBarGraph.InitializeMaxValue = 100000000.0;
								theBarGraph.TotalRangeDouble = 100000000.0;
							}
							else if((SpectrumDisplay)model.SetupParameters["SpectrumDisplay"].Value ==
								SpectrumDisplay.Velocity)
							{
								theBarGraph.ValueIndex = 6;
								theBarGraph.RangeIndex = 7;
								theBarGraph.InitializeMaxValue = 100000.0;
								theBarGraph.TotalRangeDouble = 100000.0;
							}																						
							else if((SpectrumDisplay)model.SetupParameters["SpectrumDisplay"].Value ==
								SpectrumDisplay.Displacement)
							{
								theBarGraph.ValueIndex = 6;
								theBarGraph.RangeIndex = 8;
								theBarGraph.InitializeMaxValue = 100.0;
								theBarGraph.TotalRangeDouble = 100.0;
							}
							
						}
						else
						{	
							if((SpectrumDisplay)model.SetupParameters["SpectrumDisplay"].Value ==
								SpectrumDisplay.Acceleration)
							{
								theBarGraph.RangeIndex = 6;
								theBarGraph.ValueIndex = 4;
								theBarGraph.InitializeMaxValue = 20000000;
								theBarGraph.TotalRangeDouble = 20000000;
							}
							else if((SpectrumDisplay)model.SetupParameters["SpectrumDisplay"].Value ==
								SpectrumDisplay.Velocity)
							{
								theBarGraph.ValueIndex = 2;
								theBarGraph.RangeIndex = 6;
								theBarGraph.InitializeMaxValue = 5000000.0;
								theBarGraph.TotalRangeDouble = 5000000.0;
							}
							else if((SpectrumDisplay)model.SetupParameters["SpectrumDisplay"].Value ==
								SpectrumDisplay.Displacement)
							{
								theBarGraph.ValueIndex = 2;
								theBarGraph.RangeIndex = 6;
								theBarGraph.InitializeMaxValue = 5000000.0;
								theBarGraph.TotalRangeDouble = 5000000.0;
							}
						}
						
					}
					theBarGraph.TotalNumberOfBlocks = 42;
					theBarGraph.BlockSpacing = 5;
					theBarGraph.NoOfTicks = 7;
				}
				// While loading, the saved linear zoom is replayed on the freshly set range.
				if(model.IsLoadingTemplateOrProject)
				{
					AlignLinearAxis();
				}
			}
			// DE Garded Mode
			else
			{
				// This branch covers the non-engineering display and default-parameter mode.
				// AbsoluteDisplay is forced false here even if YaxisDisplay is Engineering.
				theBarGraph.AbsoluteDisplay = false;
				if (transducerDataAvailable)
				{
					// Default mode with an accelerometer and engineering display uses the
					// dedicated settings instead. It returns early, skipping the shared redraw and
					// value refresh at the end of this method.
					if (loadDefaultBarGraphSettings && (YaxisDisplay)parameters[OverallParameterGroup.YaxisDisplay].Value == YaxisDisplay.Engineering)
					{
						ApplySettingsForLAFInEngg();
						theBarGraph.Redraw();
						UpdateLAFBarGraph();
						return;
					}
					// Accelerometer dB scale: 5 intervals of 7000 for 6 ticks span 35000.
					theBarGraph.FullScale = 28000;
					theBarGraph.TicksSpacingDouble = 7000.0;
					theBarGraph.TotalRangeDouble = 35000.0;
				}
				else
				{
					// Other families use FullScaleLevel scaled by 100; 5 intervals of 4000 span
					// 20000.
					theBarGraph.FullScale =
						(short)((double)model.OutputParameters["FullScaleLevel"].Value * 100.0);
					theBarGraph.TicksSpacingDouble = 4000.0;
					theBarGraph.TotalRangeDouble = 20000.0;
				}
				theBarGraph.TotalNumberOfBlocks = 35;
				theBarGraph.BlockSpacing = 6;
				theBarGraph.NoOfTicks = 6;
			}
			
			theBarGraph.Redraw();
			// Value, maximum and limits are refreshed only when a parameter is selected; default
			// mode is handled through UpdateLAFBarGraph.
			if(parameters[OverallParameterGroup.BarGraphParameter] != null)
			{
				
				UpdateBarGraphValue();	
				UpdateMaxValue();
				UpdateUpperLimitValue();
				UpdateLowerLimitValue();
			}
		}

		/// <summary>
		/// Reapplies the stored linear zoom by calling ZoomInLinear once per counted step. The
		/// counter itself is not changed, so the graph must already be at its initial linear range.
		/// </summary>
		private void AlignLinearAxis()
		{
			int tmp =  theBarGraph.ZoomInCounterLinear;
			if(theBarGraph.IsXAxisLog == false)
			{
				while(tmp != 0)
				{
					theBarGraph.ZoomInLinear();
					--tmp;
				}
			}
			// The markers are recomputed afterwards for the zoomed axis.
			if(parameters[OverallParameterGroup.BarGraphParameter] != null)
			{
				
				UpdateBarGraphValue();	
				UpdateMaxValue();
				UpdateUpperLimitValue();
				UpdateLowerLimitValue();
			}
			

		}
		private void SetupBarGraphAxis()
		{
			// Besides returning the family, this refreshes AbsoluteDisplay, which the branches
			// below read.
			FamilyEnum tFamily = GetTransducerFamily();
			
			switch (tFamily)
			{
				case FamilyEnum.Unknown:
					
					// An unknown transducer always gets a linear axis, and that choice is saved to
					// the setup parameter.
					model.SetupParameters["IsXLViewAxisLinear"].SetValue(XLViewAxisType.Linear);
					theBarGraph.IsXAxisLog = false;
									
					break;

				
				case FamilyEnum.Accelerometer:
				case FamilyEnum.Auxiliary:				

					//For garded mode in FFTOverall UI
					if(!theBarGraph.AbsoluteDisplay)
					{
						model.SetupParameters["IsXLViewAxisLinear"].SetValue(XLViewAxisType.Linear);
						theBarGraph.IsXAxisLog = false;							
						break;
					}

					// A stored value of 1 selects the log axis; any other value selects linear.
					if(1 == model.SetupParameters["IsXLViewAxisLinear"].ValueInt32)
					{
						theBarGraph.IsXAxisLog = true;
					}
					else
					{
						theBarGraph.IsXAxisLog = false;
					}
					
					break;	
				
			}
		}

		/// <summary>
		/// Used in default mode for an accelerometer with engineering display: it restores
		/// engineering mode and 42 blocks / 7 ticks, then sets the range for the current axis.
		/// </summary>
		private void ApplySettingsForLAFInEngg()
		{
			theBarGraph.AbsoluteDisplay = true;
			theBarGraph.TotalNumberOfBlocks = 42;
			theBarGraph.BlockSpacing = 5;
			theBarGraph.NoOfTicks = 7;

			if(theBarGraph.IsXAxisLog)
			{
				theBarGraph.TicksSpacingDouble = 5834.0;
				// The current spectrum type is saved so the assignments below can run with
				// Acceleration and the type can be put back afterwards.
				SpectrumDisplay spectrumDisplay = (SpectrumDisplay)model.SetupParameters["SpectrumDisplay"].Value; 

				// Setting conditions
				theBarGraph.vibrationUnitConversionScaled.SpectrumDisplayType = SpectrumDisplay.Acceleration;
				theBarGraph.TotalRangeDouble = 28000.0;
				theBarGraph.FullScale = 28000;
				theBarGraph.InitialRange = 35000.0;
				// Resetting conditions
				theBarGraph.vibrationUnitConversionScaled.SpectrumDisplayType = spectrumDisplay;
			}
			else if((PhysicalUnit)model.SetupParameters["PhysicalUnit"].Value == PhysicalUnit.USUK)
			{
				// The same index pairs as for accelerometer acceleration in SetupBarGraph: 100 *
				// 1e6 = 1e8 for USUK, 20 * 1e6 = 2e7 otherwise.
				theBarGraph.RangeIndex = 6;
				theBarGraph.ValueIndex = 6;
				theBarGraph.InitializeMaxValue = 100000000.0;
				theBarGraph.TotalRangeDouble = 100000000.0;
			}
			else
			{
				theBarGraph.RangeIndex = 6;
				theBarGraph.ValueIndex = 4;
				theBarGraph.InitializeMaxValue = 20000000;
				theBarGraph.TotalRangeDouble = 20000000;
			}

			if(model.IsLoadingTemplateOrProject)
			{
				AlignLinearAxis();
			}
		}

		/// <summary>
		/// As a side effect, this sets AbsoluteDisplay from YaxisDisplay, so every caller sees the
		/// current display mode. With two channels, Auxiliary outranks Accelerometer, which outranks Unknown,
		/// because later checks overwrite earlier ones.
		/// </summary>
		private FamilyEnum GetTransducerFamily()
		{
			ChannelUsed channelUsed = 
				(ChannelUsed)model.SetupParameters["ChannelUsed"].Value;

			// Stays Unknown for ChannelUsed values other than the three cases, and for families
			// other than the three checked.
			FamilyEnum tFamily = FamilyEnum.Unknown;

			

			this.theBarGraph.AbsoluteDisplay =
				(YaxisDisplay)(parameters[OverallParameterGroup.YaxisDisplay].Value) ==
				YaxisDisplay.Engineering ? true : false;

			switch (channelUsed)
			{
				case ChannelUsed.Channel1:

					if (model.GetCurrentTransducer( TChannels.Ch1 ).Family == Hardware.FamilyEnum.Unknown)
					{
						tFamily = FamilyEnum.Unknown;
					}
					if (model.GetCurrentTransducer( TChannels.Ch1 ).Family == Hardware.FamilyEnum.Accelerometer )
					{
						tFamily = FamilyEnum.Accelerometer;
					}
					if (model.GetCurrentTransducer( TChannels.Ch1 ).Family == Hardware.FamilyEnum.Auxiliary)
					{
						tFamily = FamilyEnum.Auxiliary;
					}


					break;

				case ChannelUsed.Channel2:
					
					if(model.GetCurrentTransducer( TChannels.Ch2 ).Family == Hardware.FamilyEnum.Unknown)
					{
						tFamily = FamilyEnum.Unknown;
					}
					if(model.GetCurrentTransducer( TChannels.Ch2 ).Family == Hardware.FamilyEnum.Accelerometer)
					{
						tFamily = FamilyEnum.Accelerometer;
					}
					if(model.GetCurrentTransducer( TChannels.Ch2 ).Family == Hardware.FamilyEnum.Auxiliary )
					{
						tFamily = FamilyEnum.Auxiliary;
					}
					break;

				case ChannelUsed.BothChannels:

					if ((model.GetCurrentTransducer( TChannels.Ch1 ).Family == Hardware.FamilyEnum.Unknown) || 
						(model.GetCurrentTransducer( TChannels.Ch2 ).Family == Hardware.FamilyEnum.Unknown))
					{
						tFamily = FamilyEnum.Unknown;
					}
					if ((model.GetCurrentTransducer( TChannels.Ch1 ).Family == Hardware.FamilyEnum.Accelerometer) || 
						(model.GetCurrentTransducer( TChannels.Ch2 ).Family == Hardware.FamilyEnum.Accelerometer))
					{
						tFamily = FamilyEnum.Accelerometer;
					}
					if ((model.GetCurrentTransducer( TChannels.Ch1 ).Family == Hardware.FamilyEnum.Auxiliary) || 
						(model.GetCurrentTransducer( TChannels.Ch2 ).Family == Hardware.FamilyEnum.Auxiliary))
					{
						tFamily = FamilyEnum.Auxiliary;
					}
					break;
			}

			return tFamily;
		}

		/// <summary>
		/// Chooses the value source from loadDefaultBarGraphSettings. Undefined values clear the
		/// bar; defined ones are scaled to match the axis currently shown.
		/// </summary>
		private void UpdateBarGraphValue()
		{	
			IParameter parameter;
			if(loadDefaultBarGraphSettings)
			{
				parameter = 
					(model.OutputParameters[theBarGraph.MainParameter]);	
			}
			else
			{
				parameter= parameters[OverallParameterGroup.BarGraphParameter];
			}
			
			// Undefined text and double.MinValue are shown whichever source was chosen.
			if (parameter.Undefined || parameter.ValueDouble == double.MinValue)
			{
				theBarGraph.ValueText= 
					model.Localization.GetString("GUI.Undefined");
				theBarGraph.ValueDouble = double.MinValue;		
			}
			else if(loadDefaultBarGraphSettings)
			{
				// Default mode uses its own conversion rules and returns here.
				UpdateLAFBarGraph();
				return;
			}
			else if(parameter.UnitOutput.UnitText.Equals(Unit.dB.ToString()))
			{
				// The parameter itself is in db scale.So no conversion is required.
				theBarGraph.ValueDouble = parameter.ValueDouble * 100.0;
			}
			else if(theBarGraph.IsXAxisLog)
			{
				// A log axis is drawn in dB, so absolute values are converted with the bar graph's
				// conversion object.
				theBarGraph.ValueDouble = theBarGraph.vibrationUnitConversionScaled.ConvertAbsTodBValue(
					parameter.ValueDouble);
			}
			else 
			{	
				theBarGraph.ValueDouble = parameter.ValueDouble;
			}
			
		}

		/// <summary>
		/// Sets the bar from the default main parameter; it does nothing unless
		/// loadDefaultBarGraphSettings is set.
		/// </summary>
		private void UpdateLAFBarGraph()
		{
			IParameter parameter = 
				(model.OutputParameters[theBarGraph.MainParameter]);	
			
			if(loadDefaultBarGraphSettings)
			{
				// dB values and log axes take the raw value; otherwise the value is converted from
				// the parameter's Unit to its output unit.
				if(parameter.UnitOutput.UnitText.Equals(Unit.dB.ToString()) ||
					theBarGraph.IsXAxisLog)
				{
					theBarGraph.ValueDouble = parameter.ValueDouble;	
				}
				else
				{
					theBarGraph.ValueDouble = 
						parameter.Unit.Conversion(
											parameter.UnitOutput).
											ConvertTo(parameter.ValueDouble);
				}
			}
		}
		
		/// <summary>
		/// Shows the maximum marker only for a TOTAL_RMS selection, the only case in which
		/// MaxDeltaSumParameter is bound. It is shown only when that channel's ToleranceCheck is
		/// Off and its ToleranceValue is Peak; otherwise double.MinValue hides it.
		/// </summary>
		private void UpdateMaxValue()
		{
			if (parameters[OverallParameterGroup.MaxDeltaSumParameter] != null)
			{
				
				// Takes the digits after "TOTAL_RMS" in the bound parameter's name, e.g.
				// "TOTAL_RMS3" gives 3, to find the channel's tolerance settings.
				short tempIndex = 
					Int16.Parse(parameters[OverallParameterGroup.BarGraphParameter].Name.ToString().Substring(9));
				

				if((ToleranceCheck)model.SetupParameters["ToleranceCheck"+tempIndex].Value == ToleranceCheck.Off &&
					(ToleranceValue)model.SetupParameters["ToleranceValue"+tempIndex].Value == ToleranceValue.Peak)
				{
					IParameter parameter = 
						parameters[OverallParameterGroup.MaxDeltaSumParameter];

					// Non-engineering display scales by 100 to hundredths, log axis converts to
					// dB, and linear engineering uses the raw value.
					if(!theBarGraph.AbsoluteDisplay)
					{
						theBarGraph.MaxDeltaSumValue = parameter.ValueDouble * 100.0;
					}
					else if(theBarGraph.IsXAxisLog)
					{
						theBarGraph.MaxDeltaSumValue = 
							theBarGraph.vibrationUnitConversionScaled.ConvertAbsTodBValue(parameter.ValueDouble);
					}
					else
					{
						theBarGraph.MaxDeltaSumValue = parameter.ValueDouble;		
					}
				}
				else
				{
					theBarGraph.MaxDeltaSumValue = double.MinValue;		
				}
			}
		}

		/// <summary>
		/// Guarded on MaxDeltaSumParameter like UpdateMaxValue, since the limits are bound in the
		/// same TOTAL_RMS branch. The limit comes from that channel's ToleranceWindowUpperLimit
		/// setup parameter.
		/// </summary>
		private void UpdateUpperLimitValue()
		{
			if (parameters[OverallParameterGroup.MaxDeltaSumParameter] != null)
			{
				
				short tempIndex = 
					Int16.Parse(parameters[OverallParameterGroup.BarGraphParameter].Name.ToString().Substring(9));

				if((ToleranceCheck)model.SetupParameters["ToleranceCheck"+tempIndex].Value == ToleranceCheck.Off &&
					(ToleranceValue)model.SetupParameters["ToleranceValue"+tempIndex].Value == ToleranceValue.Peak)
				{
					IParameter parameter = 
						model.SetupParameters["ToleranceWindowUpperLimit"+tempIndex];
				
					if(!theBarGraph.AbsoluteDisplay)
					{
						theBarGraph.UpperLimitValue = 
							(parameter.ValueDouble * 100.0);		
					}
					else if (theBarGraph.IsXAxisLog)
					{
						// The log path converts the parameter's displayed text rather than
						// ValueDouble; the linear path converts ValueDouble from Unit to the
						// output unit.
						theBarGraph.UpperLimitValue = theBarGraph.vibrationUnitConversionScaled.
							ConvertAbsTodBValue(double.Parse(parameter.Text()));
					}
					else
					{
						theBarGraph.UpperLimitValue = 
							parameter.Unit.Conversion(
							parameter.UnitOutput).
							ConvertTo(parameter.ValueDouble);		
					}
						
				}
				else
					theBarGraph.UpperLimitValue = double.MinValue;		
			}
		}
		
		/// <summary>
		/// Mirrors UpdateUpperLimitValue for the channel's ToleranceWindowLowerLimit, with the same
		/// guard, the same Peak/Off condition and the same scaling per display mode.
		/// </summary>
		private void UpdateLowerLimitValue()
		{
			
			if (parameters[OverallParameterGroup.MaxDeltaSumParameter] != null)
			{
				short tempIndex = 
					Int16.Parse(parameters[OverallParameterGroup.BarGraphParameter].Name.ToString().Substring(9));
				
				if((ToleranceCheck)model.SetupParameters["ToleranceCheck"+tempIndex].Value == ToleranceCheck.Off &&
					(ToleranceValue)model.SetupParameters["ToleranceValue"+tempIndex].Value == ToleranceValue.Peak)
				{
					IParameter parameter = 
						model.SetupParameters["ToleranceWindowLowerLimit"+tempIndex];
						
					if(!theBarGraph.AbsoluteDisplay)
					{
						theBarGraph.LowerLimitValue = 
							(double)(parameter.ValueDouble * 100.0);		
					}
					else if (theBarGraph.IsXAxisLog)
					{
						theBarGraph.LowerLimitValue = theBarGraph.vibrationUnitConversionScaled.
							ConvertAbsTodBValue(double.Parse(parameter.Text()));
					}
					else
					{
						theBarGraph.LowerLimitValue = 
							parameter.Unit.Conversion(
							parameter.UnitOutput).
							ConvertTo(parameter.ValueDouble);		
					}
				}
				else
				theBarGraph.LowerLimitValue = double.MinValue;		
			}
		}
		#endregion

		#region eventhandlers
		/// <summary>
		/// Opens the drop down list starting at the clicked label
		/// </summary>
		public void BarGraphLabelParam_Click(object sender, EventArgs e)
		{
			// The sender must be a CppControl. It is marked active and the parameter list opens at
			// its global position.
			CppControl control = (CppControl)sender;
			control.IsActive = true;
		
			// Index can be 0
			int index = 0;
			
			ShowParameters(control.GlobalLocation, index,parameters[OverallParameterGroup.YaxisDisplay]);
			
		}

		

		private void BarGraphAxis_Click(object sender, EventArgs e)
		{

			// Without a YaxisDisplay parameter the click is ignored.
			IParameter yAxisDisplay = GetParameter("YaxisDisplay");
			if (yAxisDisplay == null)
				return;

			CppControl control = (CppControl)((CppXAxis)sender);
			
			control.IsActive = true;
		
			FamilyEnum tFamily = GetTransducerFamily();
			
			// An auxiliary transducer in default mode gets no axis menu.
			if(tFamily == FamilyEnum.Auxiliary && loadDefaultBarGraphSettings)
				return;
			// If YaxisDisplay is EngineeringUnits then only show the drop
			// down list
			if(YaxisDisplay.Engineering == (YaxisDisplay)yAxisDisplay.Value)
			{
				// To fit the LinearLog drop down list into Barographpanel window
				Point barGraphPoint = new Point(((MouseEventArgs)e).X-10 , ((CppControl)sender).GlobalLocation.Y);
				
				ShowLinearLogBarGraph(barGraphPoint);
			}
				
		}
		
		/// <summary>
		/// Builds the axis menu. Each selectionObjects entry is the key SelectedItem switches on. A
		/// log axis offers Linear, log zoom, scale up/down and Close; a linear axis offers Log,
		/// linear zoom and Close.
		/// </summary>
		private void ShowLinearLogBarGraph( Point location )
		{	
			string[] selections = null;
			object [] selectionObjects = null;
			bool[] subMenuIndicatorArray = null;
			if(theBarGraph.IsXAxisLog)
			{
				// New bool arrays default to false, so no entry shows a submenu mark.
				subMenuIndicatorArray = new bool[6];
				selections = new string[6];
				selectionObjects = new object[6];
				selections[0] = model.Localization.GetString("GUI.FFTSpectrum.Graph.Linear");
				selectionObjects[0]="Linear";
				selections[1] = model.Localization.GetString("GUI.FFTSpectrum.Graph.ZoomIn");
				selectionObjects[1] = "ZoomInLog";
				selections[2] = model.Localization.GetString("GUI.FFTSpectrum.Graph.ZoomOut");
				selectionObjects[2] = "ZoomOutLog";
				selections[3] = model.Localization.GetString("GUI.FFTSpectrum.Graph.ScaleUp");
				selectionObjects[3] = "ScaleUp";
				selections[4] = model.Localization.GetString("GUI.FFTSpectrum.Graph.ScaleDown");
				selectionObjects[4] = "ScaleDown";
				selections[5] = model.Localization.GetString("GUI.FFTSpectrum.Graph.Close");
				selectionObjects[5] = "Close";
			
				
			}
			else // (!theBarGraph.IsXAxisLog)
			{	
				subMenuIndicatorArray = new bool[4];

				selections = new string[4];
				selectionObjects = new object[4];
				selections[0] = model.Localization.GetString("GUI.FFTSpectrum.Graph.Log");
				selectionObjects[0]="Log";
				selections[1] = model.Localization.GetString("GUI.FFTSpectrum.Graph.ZoomIn");
				selectionObjects[1] = "ZoomInLinear";
				selections[2] = model.Localization.GetString("GUI.FFTSpectrum.Graph.ZoomOut");
				selectionObjects[2] = "ZoomOutLinear";
				selections[3] = model.Localization.GetString("GUI.FFTSpectrum.Graph.Close");
				selectionObjects[3] = "Close";

			}

			
										
			CppDropDownList.DropDownContents drpDownContents = new CppDropDownList.DropDownContents();
			drpDownContents.Indentation = null;
			drpDownContents.SelectionNames = selections;

			drpDownContents.SelectionObjects = selectionObjects;
			//Index is not used
			drpDownContents.PriorIndex = -1;
			drpDownContents.SubMenuIndication = subMenuIndicatorArray;
	
			this.ShowDropDownList(drpDownContents, 
				location,
				false
				);

		}

		private void ResetBarGraph()
		{	  
			// double.MinValue leaves the bar empty until the next value update.
			theBarGraph.ValueDouble = double.MinValue;
		}

		#endregion

		#region dropdown
		/// <summary>Adapter for dropdown events</summary>
		/// <param name="ok"><c>true</c> if a selection is done in dropdown. Otherwise <c>false</c>.</param> 
		protected override void SelectedItem(bool ok)
		{
			// The base runs first; a cancelled selection changes nothing here.
			base.SelectedItem(ok);
			if (ok == false)
				return;

			string nextParameter = string.Empty;
			IParameter previousParameter;
			// The selected object is used as a string: either one of the axis menu keys or a
			// parameter name from the list opened by the label click.
			String currentParameter = (string)dropDownSelectedObject;
			
			bool alignLinearAxis = false;
			switch(currentParameter)
			{
				case "Log":
					// Saves the axis choice, recomputes the axis and ranges, and auto-zooms only
					// when a defined value, either the selected one or the default main parameter,
					// exists to zoom to.
					model.SetupParameters["IsXLViewAxisLinear"].SetValue(XLViewAxisType.Log);
					SetupBarGraphAxis();
					ResetBarGraph();
					SetupBarGraph();
					
					if(parameters[OverallParameterGroup.BarGraphParameter] != null &&
						parameters[OverallParameterGroup.BarGraphParameter].ValueDouble != double.MinValue)
					{	
						theBarGraph.AutoZoomLog();
					}
					else if(theBarGraph.MainParameter != "" &&
						model.OutputParameters[theBarGraph.MainParameter].ValueDouble != double.MinValue)
					{
						theBarGraph.AutoZoomLog();
					}
					
					UpdateBarGraphValue();	
					UpdateMaxValue();
					UpdateUpperLimitValue();
					UpdateLowerLimitValue();
					Closed();
					return;

					
				case "Linear":
					// Unlike Log, the linear case always auto-zooms.
					model.SetupParameters["IsXLViewAxisLinear"].SetValue(XLViewAxisType.Linear);
					SetupBarGraphAxis();
					ResetBarGraph();
					SetupBarGraph();
					
					theBarGraph.AutoZoomLinear();

					UpdateBarGraphValue();	
					UpdateMaxValue();
					UpdateUpperLimitValue();
					UpdateLowerLimitValue();
					Closed();
					return;

				case "ZoomInLinear":
					// The counter is capped at 38 and saved before zooming, so a later replay by
					// AlignLinearAxis repeats the same number of steps. These zoom and scale cases
					// return without calling Closed.
					if(theBarGraph.ZoomInCounterLinear < MAX_ZOOMIN_COUNTER)
					{
						ResetBarGraph();
						theBarGraph.ZoomInCounterLinear += 1;
						model.SetupParameters["XLViewZoomInCounterLinear"].SetValue(theBarGraph.ZoomInCounterLinear);
						theBarGraph.ZoomInLinear();
						UpdateBarGraphValue();	
						UpdateMaxValue();
						UpdateUpperLimitValue();
						UpdateLowerLimitValue();
					}
					return;

				case "ZoomOutLinear":
					if(theBarGraph.ZoomInCounterLinear > 0)
					{
						ResetBarGraph();
						theBarGraph.ZoomInCounterLinear -= 1; 
						model.SetupParameters["XLViewZoomInCounterLinear"].SetValue(theBarGraph.ZoomInCounterLinear);
						theBarGraph.ZoomOutLinear();

						UpdateBarGraphValue();	
						UpdateMaxValue();
						UpdateUpperLimitValue();
						UpdateLowerLimitValue();
						
					}
					return;

				case "ZoomInLog":
					// Here ZoomInLog advances the counter itself and the new value is read back.
					// ZoomOutLog below is preceded by an explicit decrement. The new log bounds
					// are saved so the constructor can restore them.
					if(theBarGraph.ZoomInCounterLog < 19)
					{
						ResetBarGraph();
						theBarGraph.ZoomInLog();
						model.SetupParameters["XLViewZoomInCounterLog"].SetValue(theBarGraph.ZoomInCounterLog);
						model.SetupParameters["MaxValueLogAxis"].SetValue(theBarGraph.MaxValueLog);
						model.SetupParameters["MinValueLogAxis"].SetValue(theBarGraph.MinValueLog);
						UpdateBarGraphValue();	
						UpdateMaxValue();
						UpdateUpperLimitValue();
						UpdateLowerLimitValue();
						
					}
					return;
				
				case "ZoomOutLog":
					if(theBarGraph.ZoomInCounterLog > 0)
					{
						ResetBarGraph();
						theBarGraph.ZoomInCounterLog -= 1;
						model.SetupParameters["XLViewZoomInCounterLog"].SetValue(theBarGraph.ZoomInCounterLog);
						theBarGraph.ZoomOutLog();
						model.SetupParameters["MaxValueLogAxis"].SetValue(theBarGraph.MaxValueLog);
						model.SetupParameters["MinValueLogAxis"].SetValue(theBarGraph.MinValueLog);
						UpdateBarGraphValue();	
						UpdateMaxValue();
						UpdateUpperLimitValue();
						UpdateLowerLimitValue();
						
					}
					return;

				case "ScaleUp":
					// Scaling has no limit here; the counter and the resulting log bounds are
					// saved after each step.
					ResetBarGraph();
					theBarGraph.ScaleUpLog();
					model.SetupParameters["XLViewScaleUpCounter"].SetValue(theBarGraph.ScaleUpCounter);
					model.SetupParameters["MaxValueLogAxis"].SetValue(theBarGraph.MaxValueLog);
					model.SetupParameters["MinValueLogAxis"].SetValue(theBarGraph.MinValueLog);
					UpdateBarGraphValue();	
					UpdateMaxValue();
					UpdateUpperLimitValue();
					UpdateLowerLimitValue();
					return;

				case "ScaleDown":
					ResetBarGraph();
					theBarGraph.ScaleDownLog();
					model.SetupParameters["XLViewScaleUpCounter"].SetValue(theBarGraph.ScaleUpCounter);
					model.SetupParameters["MaxValueLogAxis"].SetValue(theBarGraph.MaxValueLog);
					model.SetupParameters["MinValueLogAxis"].SetValue(theBarGraph.MinValueLog);
					UpdateBarGraphValue();	
					UpdateMaxValue();
					UpdateUpperLimitValue();
					UpdateLowerLimitValue();
					return;

				case "Close":
					Closed();
					return;
					
			}
			// The code below runs only for parameter names. The old parameter is kept to tell
			// availableParameters about the switch.
			previousParameter = parameters[OverallParameterGroup.BarGraphParameter];
			// Binds the channel's companions as the constructor does, e.g. "TOTAL_RMS1" binds
			// MAX_RMS1 and ToleranceWindowUpperLimit1. A linear engineering axis is marked for
			// realignment after reconnecting.
			if(currentParameter.Contains("TOTAL_RMS"))
			{	
				parameters[OverallParameterGroup.BarGraphParameter] = GetParameter(currentParameter);
				
				parameterNames[OverallParameterGroup.BarGraphParameter] = currentParameter;
				loadDefaultBarGraphSettings = false;

				short i = 
					short.Parse(currentParameter.Substring(9));

				parameters[OverallParameterGroup.MaxDeltaSumParameter] = 
					model.OutputParameters["MAX_RMS"+i];

				parameterNames[OverallParameterGroup.MaxDeltaSumParameter] =
					model.OutputParameters["MAX_RMS"+i].Name;

				parameters[OverallParameterGroup.UpperLimitParameter] = 
					model.SetupParameters["ToleranceWindowUpperLimit"+i];

				parameterNames[OverallParameterGroup.UpperLimitParameter] =
					model.SetupParameters["ToleranceWindowUpperLimit"+i].Name;

						
						
				parameters[OverallParameterGroup.ToleranceValueParameter] =
					model.SetupParameters["ToleranceValue"+i];
						
				parameterNames[OverallParameterGroup.ToleranceValueParameter] =
					model.SetupParameters["ToleranceValue"+i].Name;

				parameters[OverallParameterGroup.LowerLimitParameter] = 
					model.SetupParameters["ToleranceWindowLowerLimit"+i];

				parameterNames[OverallParameterGroup.LowerLimitParameter] =
					model.SetupParameters["ToleranceWindowLowerLimit"+i].Name;
					
				if(theBarGraph.AbsoluteDisplay &&
					model.SetupParameters["IsXLViewAxisLinear"].ValueInt32 == (int)XLViewAxisType.Linear)
				{
					alignLinearAxis = true;
				}
			}
			else if(currentParameter.Contains("TOTAL_FFT"))
			{
				parameters[OverallParameterGroup.BarGraphParameter] = 
					GetParameter(currentParameter);
				parameterNames[OverallParameterGroup.BarGraphParameter] = currentParameter;
				
			
				parameters[OverallParameterGroup.MaxDeltaSumParameter] = null;
				parameterNames[OverallParameterGroup.MaxDeltaSumParameter] = "";
				parameters[OverallParameterGroup.UpperLimitParameter] = null;
				parameterNames[OverallParameterGroup.UpperLimitParameter] = "";

				parameters[OverallParameterGroup.LowerLimitParameter] = null;
				parameterNames[OverallParameterGroup.LowerLimitParameter] = "";

				parameters[OverallParameterGroup.ToleranceValueParameter] = null;
				parameterNames[OverallParameterGroup.ToleranceValueParameter] = "";
					

				loadDefaultBarGraphSettings = false;

				// The markers are cleared to -32768.0, the value ConvertDbToAbs passes through
				// unconverted.
				theBarGraph.UpperLimitValue = 
					-32768.0;		
				theBarGraph.LowerLimitValue = 
					-32768.0;		
				theBarGraph.MaxDeltaSumValue = 
					-32768.0;		
				if(theBarGraph.AbsoluteDisplay &&
					model.SetupParameters["IsXLViewAxisLinear"].ValueInt32 == (int)XLViewAxisType.Linear)
				{
					alignLinearAxis = true;
				}

			}
			else
			{
				// Any other name switches to default mode and becomes the graph's MainParameter.
				parameters[OverallParameterGroup.BarGraphParameter] = null;
				parameterNames[OverallParameterGroup.BarGraphParameter] = "";
				
				parameters[OverallParameterGroup.MaxDeltaSumParameter] = null;
				parameterNames[OverallParameterGroup.MaxDeltaSumParameter] = "";
				parameters[OverallParameterGroup.UpperLimitParameter] = null;
				parameterNames[OverallParameterGroup.UpperLimitParameter] = "";

				parameters[OverallParameterGroup.LowerLimitParameter] = null;
				parameterNames[OverallParameterGroup.LowerLimitParameter] = "";

				parameters[OverallParameterGroup.ToleranceValueParameter] = null;
				parameterNames[OverallParameterGroup.ToleranceValueParameter] = "";

				nextParameter = currentParameter;
				loadDefaultBarGraphSettings = true;

				theBarGraph.UpperLimitValue = 
					-32768.0;		
				theBarGraph.LowerLimitValue = 
					-32768.0;		
				theBarGraph.MaxDeltaSumValue = 
					-32768.0;		
				if(theBarGraph.AbsoluteDisplay &&
					model.SetupParameters["IsXLViewAxisLinear"].ValueInt32 == (int)XLViewAxisType.Linear)
				{
					alignLinearAxis = true;
				}
			}
			
			
			availableParameters.OnParameterChanged(
				previousParameter, GetParameter(currentParameter));
			
			// Empty for TOTAL_RMS and TOTAL_FFT selections, so the graph follows the bound
			// parameter.
			theBarGraph.MainParameter = nextParameter;
			theBarGraph.SuspendBarGraphUpdate = true;
			
			// The flag is raised only around base.Connect(), which keeps the log zoom state during
			// the reconnect. Redraws stay suspended until the alignment below is done, so the
			// graph is drawn once.
			isSelectedItemChanged = true;
			base.Connect();
			isSelectedItemChanged = false;
			
			if(alignLinearAxis)
			{
				AlignLinearAxis();
			}
			theBarGraph.SuspendBarGraphUpdate = false;
			theBarGraph.Redraw();
			Closed();
		}
		
		#endregion
		/// <summary>
		/// Utility method for disposing the objects of this
		/// actual class.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Runs the cleanup once, guarded by disposed. Managed resources are released only when
			// disposing. base.Dispose runs in finally even if the cleanup throws.
			if (!disposed)
			{
				try
				{
					lock(this)
					{
						if (disposing)
						{	

							if(connectedToPreferences)
								GetParameter("NoOfDecimals").AfterChange -= new ParameterEventHandler(this.NoOfDecimals_AfterChange);
							
							
							cppControls.Clear();
							// New delegates for the same methods match those registered in the
							// constructor, so the handlers are removed.
							theBarGraph.DeregisterLabelClick(
								new EventHandler(BarGraphLabelParam_Click));
							theBarGraph.DeregisterXAxisClick(
								new EventHandler(BarGraphAxis_Click));
							for (int i = 0; i < controllers.Count; i++)
							{
								((Controller)controllers[i]).Dispose();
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
		/// <summary>
		/// This class enumarates the parameter group items for
		/// FFTOverallViewController.
		/// </summary>
		public class OverallParameterGroup
		{
			/// <summary>
			/// Holds only constant indices for the parameters and parameterNames arrays.
			/// </summary>
			public OverallParameterGroup(){}

			public const int YaxisDisplay = 0;
			public const int TransducerFamily = 1;
			public const int BarGraphParameter = 2;
			public const int MaxDeltaSumParameter = 3;
			public const int UpperLimitParameter = 4;
			public const int BarGraphZoomInCounterLinear = 5;
			public const int BarGraphZoomInCounterLog = 6;
			public const int BarGraphScaleUpCounter = 7;
			public const int FullScale = 8;
			public const int SpectrumDisplay = 9;
			public const int PhysicalUnit = 10;
			public const int ToleranceValueParameter = 11;
			public const int AxisVoltage = 12;
			public const int LowerLimitParameter = 13;
			/// <summary>
			/// Sizes both arrays, so it must stay one past the highest index when an index is
			/// added.
			/// </summary>
			public const int Count = 14;
		}
	}
}
