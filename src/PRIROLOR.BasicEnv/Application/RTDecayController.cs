/*
 * Drives a reverberation-decay graph view and two toolbar panels, one per curve, from model
 * parameters. The outer controller builds a twelve-entry parameter name table. Entries 4–9 are
 * derived from the two selection parameters, and UpdateValue sends each change to the panel
 * readouts, status smileys and regression overlay. Two nested GraphController instances share the
 * same view; each follows one decay array parameter plus FrequencySelector and redraws its own
 * curve slot. A selection change rewires entries 4–9 through ConnectAllParameters, then
 * ConnectGraphParameters tells each graph which decay parameter to follow.
 */
namespace PRIROLOR.BasicEnv.Application
{
	using System;
	using System.Collections;
	using System.Xml;
	using System.Drawing;
	using PRIROLOR.Platform.Utility;
	using PRIROLOR.BasicEnv.Presentation;
	using static PRIROLOR.BasicEnv.Presentation.CppExternal;

	/// <summary>
	/// Controller class which is responsible for telling the GUI affairs 
	/// regarding the RT-curve. The GraphController class is the concrete controller
	/// to the GUI.
	/// </summary>
	public class RTDecayController : ParameterController
	{
		#region Private Members

		/// <summary>
		/// View shared with both nested graph controllers; created by the XML constructor, added to
		/// the parent's control list, then removed and disposed in Dispose.
		/// </summary>
		protected CppRTDecayView decay;
		/// <summary>
		/// Graph 0 follows entry 4 (reference selection) and graph 1 follows entry 7 (selected RT);
		/// ConnectGraphParameters and the toolbar wiring depend on this order.
		/// </summary>
		protected ArrayList graphs					= new ArrayList();
		/// <summary>
		/// Parallel to graphs: panel i belongs to graph i, and the two lists are walked together in
		/// Dispose.
		/// </summary>
		protected ArrayList toolBarPanels			= new ArrayList();

		/// <summary>
		/// Set only after Connect in the constructor, so selection updates for entries 10 and 11
		/// fired during that first Connect do not rewire anything; Dispose also checks it before
		/// unhooking the NoOfDecimals handler.
		/// </summary>
		protected bool connectedToParameters;
		/// <summary>
		/// Incremented once per GraphController created, so it ends at 2; the checks &gt; 0 and
		/// &gt; 1 guard access to toolBarPanels[0] and toolBarPanels[1].
		/// </summary>
		protected int graphNumber;
		/// <summary>
		/// Compared against each parameter group name in the constructor; a group with a matching
		/// name is marked InUse.
		/// </summary>
		protected string groupName					= "";
		/// <summary>
		/// Raw status words for the current frequency: currentStatus1 comes from entry 5 (panel 0),
		/// currentStatus0 from entry 8 (panel 1), and CurrentSmiley_Click passes the matching one
		/// to the status panel.
		/// </summary>
		private uint currentStatus0;
		private uint currentStatus1;

		/// <summary>
		/// Table entries handed to the base Disconnect(int[]) and Connect(int[]) by DeConnect and
		/// ReConnect; entries 0–2 and the decay values 4 and 7 are not in the list.
		/// </summary>
		int[] indices;

		string templateTypeName;
		/// <summary>
		/// Taken from entry 1; frequency labels swap "." for it, so "1.25" is shown as "1,25" when
		/// the separator is ",".
		/// </summary>
		private string separator					= ".";

		#endregion

		/// <summary>
		/// Only records the template type: the view, graphs, panels and parameter table stay empty
		/// for an instance built this way.
		/// </summary>
		public RTDecayController(IModel model, CppControl parent, DynamicForm form, short dummy)
			: base(model, parent, form)
		{
			templateTypeName			= model.TemplateModel.TemplateTypeName;
		}

		/// <summary>
		/// RTController constructs a RTController instance.
		/// It is the constructor which XmlParser.cs uses sending parameters from 
		/// a input xml file. 
		/// </summary>
		/// <param name="model"></param> Reference to Environment model is needed.
		/// <param name="parent"></param> Reference to the CppControl.
		/// <param name="form"></param> Reference to the Dynamic Form.
		/// <param name="xmlReader"></param> Reference to BKXmlTextReader.
		public RTDecayController(IModel model, CppControl parent, DynamicForm form, ArrayList parameterGroups,
			ArrayList selectionCollections, BKXmlTextReader xmlReader) : base(model, parent, form) 
		{
			this.parameterGroups		= parameterGroups;
			this.selectionCollections	= selectionCollections;
			// Runs before the view exists, so the NoOfDecimals override finds decay null and does
			// not forward this value to the view.
			NoOfDecimals				= 1;

			// The view must exist before ParseObject, because the Location and Range elements are
			// applied to it.
			decay						= new CppRTDecayView(parent);
			parent.CppControls.Add(decay);
			decay.ElementClass			= ElementClass.Decay;
			templateTypeName			= model.TemplateModel.TemplateTypeName;

			// Only the ten-argument constructor sets this list.
			indices						= new int[] { 3, 5, 6, 8, 9, 10, 11};

			// The RT and BA/DUALCHBA branches build the same table; any other template type leaves
			// the table untouched here.
			if (templateTypeName == "RT")
			{
				string stringA			= GetParameter("SelectedRTRefParameter").ValueString;
				// A selection ending in "Room" is mapped to its averaged form, e.g. "XRoom"
				// becomes "XRoomAverage"; SelectedItem strips "Average" again before writing a
				// choice back.
				if (stringA.EndsWith("Room"))
					stringA				+= "Average";
				string stringB			= GetParameter("SelectedRTParameter").ValueString;
				if (stringB.EndsWith("Room"))
					stringB				+= "Average";

				// Layout: 0 full scale, 1 decimal point, 2 placeholder, 3 frequency, 4–6 reference
				// decay/status/regression, 7–9 selected decay/status/regression, 10–11 the two
				// selection parameters themselves.
				parameterNames			= new string[12];
				parameters				= new PRIROLOR.Platform.Utility.IParameter[12];
				parameterNames[0]		= "GuiFullScale";
				parameterNames[1]		= "DecimalPoint";
				parameterNames[2]		= noParameterName;
				parameterNames[3]		= "FrequencySelector";
				parameterNames[4]		= stringA;
				// Companion names are derived from the decay name in entry 4 with the given
				// suffix; entries 8 and 9 do the same from entry 7.
				parameterNames[5]		= this.GetParameterName(parameterNames[4], "Status");
				parameterNames[6]		= this.GetParameterName(parameterNames[4], "Regression");
				parameterNames[7]		= stringB;
				parameterNames[8]		= this.GetParameterName(parameterNames[7], "Status");
				parameterNames[9]		= this.GetParameterName(parameterNames[7], "Regression");
				parameterNames[10]		= "SelectedRTRefParameter";
				parameterNames[11]		= "SelectedRTParameter";
			}
			else if (templateTypeName == "BA" || templateTypeName == "DUALCHBA") 
			{
				//Channel A
				string stringA			= GetParameter("SelectedRTRefParameter").ValueString;
				if(stringA.EndsWith("Room"))
					stringA				+= "Average";

				//Channel B
				string stringB			= GetParameter("SelectedRTParameter").ValueString;
				if(stringB.EndsWith("Room"))
					stringB				+= "Average";

				parameterNames			= new string[12];
				parameters				= new PRIROLOR.Platform.Utility.IParameter[12];
				parameterNames[0]		= "GuiFullScale";
				parameterNames[1]		= "DecimalPoint";
				parameterNames[2]		= noParameterName;
				parameterNames[3]		= "FrequencySelector";
				parameterNames[4]		= stringA; //Channel A 
				parameterNames[5]		= this.GetParameterName(parameterNames[4], "Status");
				parameterNames[6]		= this.GetParameterName(parameterNames[4], "Regression");
				parameterNames[7]		= stringB; //Channel B 
				parameterNames[8]		= this.GetParameterName(parameterNames[7], "Status");
				parameterNames[9]		= this.GetParameterName(parameterNames[7], "Regression");
				parameterNames[10]		= "SelectedRTRefParameter";
				parameterNames[11]		= "SelectedRTParameter";
			}

			allowMultiRegistration		= true;

			// Reads the "RTDecay" element, so that ParseElement can set the view's location and
			// range; the panels placed below use decay.Row and decay.Column, so this must come
			// first.
			ParseObject(xmlReader, "RTDecay");

			// Create graphs in reverse order, enabling the legend of the primary graph to
			// shadow the legend of the secondary.
			graphs.Add(new GraphController(
				model, parent, form, this.decay, parameterGroups, selectionCollections, xmlReader, graphNumber++));
			// Second graph gets slot 1, leaving graphNumber at 2.
			graphs.Add(new GraphController(
				model, parent, form, this.decay, parameterGroups, selectionCollections, xmlReader, graphNumber++));

			int graphCount				= graphs.Count;
			// Panel i is placed i rows below the view in the same column; the pixel location
			// converts grid units relative to the parent, using LineHeight - 1 per row.
			for (int i = 0; i < graphCount; ++i)
			{
				// Toolbarpanel and legend/emot for graph
				string name = ((0 == i) ? "DECAYLEGENDSEC" : "DECAYLEGENDPRI");
				CppToolBarPanel tb = new CppToolBarPanel(
					parent, CppToolBarPanel.ToolBarPanelType.decay, name);
				parent.CppControls.Add(tb);
				tb.ElementClass			= ElementClass.ToolBarPanel;
				tb.Row					= decay.Row + i;
				tb.Column				= decay.Column;
				tb.Location = new Point(CppControlStyle.ColumnWidth * (tb.Column - parent.Column),
					(CppControlStyle.LineHeight - 1) * (tb.Row - parent.Row));

				// Panel 0's label edits entry 10 and panel 1's label edits entry 11. The
				// previous/next buttons share handlers because there is a single
				// FrequencySelector.
				if (i == 0)
				{
					tb.ParameterLabel.Click += new EventHandler(RTRefParameterLabel_Click);
					tb.FrequencySelector.Click += new EventHandler(FrequencySelector0_Click);
				}
				else
				{
					tb.ParameterLabel.Click += new EventHandler(RTParameterLabel_Click);
					tb.FrequencySelector.Click += new EventHandler(FrequencySelector1_Click);
				}
				tb.PreviousFrequencyButton.Click += new EventHandler(PreviousFrequencyButton_Click);
				tb.NextFrequencyButton.Click += new EventHandler(NextFrequencyButton_Click);
				tb.CurrentSmiley.Click += new EventHandler(CurrentSmiley_Click);

				// Raised above the view so the legend panel stays visible on top of the graph
				// area.
				tb.BringToFront();
				toolBarPanels.Add(tb);
			}

			int groupCount = parameterGroups.Count;
			// If several groups share the internal name, the last one found becomes
			// availableParameters.
			for (int i = 0; i < groupCount; ++i)
			{
				if(((UserInterfaceParameterCollection)parameterGroups[i]).Name == "_INTERNAL_ Decay RTDisplay Parameters")
				{
					availableParameters	= (UserInterfaceParameterCollection)parameterGroups[i];
				}

				if(((UserInterfaceParameterCollection)parameterGroups[i]).Name == groupName)
				{
					((UserInterfaceParameterCollection)parameterGroups[i]).InUse = true;
				}
			}

			decay.YaxisClick						+= new EventHandler(yAxis_Click);

			// Binds the base parameters, then each graph's own two parameters.
			Connect();

			connectedToParameters					= true;

			// Points each graph at the decay parameter matching entries 4 and 7, now that those
			// names are final.
			ConnectGraphParameters(); 

			// These two parameters are hooked directly because NoOfDecimals is not in the table,
			// and the view also needs DecimalPoint changes besides UpdateValue case 1.
			GetParameter("NoOfDecimals").AfterChange	+=new ParameterEventHandler(NoOfDecimals_AfterChange);
			GetParameter("DecimalPoint").AfterChange	+=new ParameterEventHandler(DecimalSeparator_AfterChange);
		}

		/// <summary>
		/// Forwards to the base only, so the graphs stay connected, unlike Disconnect().
		/// </summary>
		public void Disconnect(short dummy)
		{
			base.Disconnect();
		}

		/// <summary>
		/// Connect connects the controller to relevant
		/// parameters in the model.
		/// </summary>
		public override void Connect()
		{
			// Base first, then graphs, matching the constructor's order.
			base.Connect();

			for(int i = 0 ; i < graphs.Count ; ++i)
			{
				((GraphController)graphs[i]).Connect();
			}
		}

		/// <summary>
		/// Disconnect disconnects the controller from the model data.
		/// </summary>
		public override void Disconnect()
		{
			base.Disconnect();

			for(int i = 0 ; i < graphs.Count ; ++i)
			{
				((GraphController)graphs[i]).Disconnect();
			}
		}

		/// <summary>
		/// Order is the reverse of ReConnect: graphs are detached first, then the listed outer
		/// entries.
		/// </summary>
		public override void DeConnect()
		{
			for(int i = 0 ; i < graphs.Count ; ++i)
			{
				((GraphController)graphs[i]).DeConnect();
			}
			base.Disconnect(indices);
		}
		public override void ReConnect()
		{
			// Outer entries are reattached before the graphs.
			Connect(indices);
			for(int i = 0 ; i < graphs.Count ; ++i)
			{
				((GraphController)graphs[i]).ReConnect();
			}
		}

		public IParameter MainParameter(int graph)
		{
			// graph must be 0 or 1; any other index throws from the ArrayList.
			return ((GraphController)graphs[graph]).MainParameter;
		}

		/// <summary>
		/// Min gets and sets the minimum Y value of the RToY axes.
		/// </summary>
		public short Min 
		{
			get
			{
				return decay.YMinValue;
			}
			set
			{
				decay.YMinValue		= value;
			}
		}

		/// <summary>
		/// Max gets and sets the maximum Y value of the RToY axes.
		/// </summary>
		public short Max 
		{
			get
			{
				return decay.YMaxValue;
			}
			set
			{
				decay.YMaxValue		= value;
			}
		}

		/// <summary>
		/// Gets or sets the number of decimals.
		/// </summary>
		public override int NoOfDecimals 
		{
			get 
			{
				return base.NoOfDecimals;
			}
			set 
			{
				base.NoOfDecimals	= value;
				// Guards the call made from the constructor before the view exists.
				if (decay != null) 
				{
					decay.NoOfDecimals	= NoOfDecimals;
				}
			}
		}

		#region IDisposable Members

		protected override void Dispose(bool disposing)
		{
			if(!disposed)
			{
				try
				{
					lock (this)
					{
						if (disposing)
						{
							// DecimalPoint and the y-axis click are unhooked unconditionally, but
							// NoOfDecimals is unhooked only when the constructor reached the point
							// of hooking it.
							if (connectedToParameters)
							{
								GetParameter("NoOfDecimals").AfterChange	-=new ParameterEventHandler(NoOfDecimals_AfterChange);
							}
							GetParameter("DecimalPoint").AfterChange	-= new ParameterEventHandler(DecimalSeparator_AfterChange);
							decay.YaxisClick							-= new EventHandler(yAxis_Click);

							// Mirrors the constructor's wiring: the per-panel label and frequency
							// handlers depend on the index, as they did when hooked.
							int count = graphs.Count;
							for(int i = 0 ; i < count ; ++i)
							{
								((GraphController) graphs[i]).Dispose();
								CppToolBarPanel tb = (CppToolBarPanel)toolBarPanels[i];
								if (i == 0)
								{
									tb.ParameterLabel.Click -= new EventHandler(RTRefParameterLabel_Click);
									tb.FrequencySelector.Click -= new EventHandler(FrequencySelector0_Click);
								}
								else
								{
									tb.ParameterLabel.Click -= new EventHandler(RTParameterLabel_Click);
									tb.FrequencySelector.Click -= new EventHandler(FrequencySelector1_Click);
								}
								tb.PreviousFrequencyButton.Click -= new EventHandler(PreviousFrequencyButton_Click);
								tb.NextFrequencyButton.Click -= new EventHandler(NextFrequencyButton_Click);
								tb.CurrentSmiley.Click -= new EventHandler(CurrentSmiley_Click);
							}

							// Detaches the base parameters and each graph's parameters after the
							// event handlers are gone.
							Disconnect();

							// Releases every graph and panel and clears both lists, so later
							// index-based updates find nothing to use.
							for(int i = 0 ; i < count ; ++i)
							{
								((GraphController) graphs[i]).Dispose();
								graphs[i] = null;

								((CppToolBarPanel)toolBarPanels[i]).Dispose();
								toolBarPanels[i] = null;
							}
							graphs.Clear();
							toolBarPanels.Clear();

							((CppControl)this.parent).CppControls.Remove(decay);

							if(decay != null)
							{
								decay.Dispose();
								decay = null;
							}
						}
					}
				}
				finally
				{
					// Runs even if unhooking throws, so the base always releases its own
					// resources.
					base.Dispose(disposing);
				}
			}
		}
		#endregion

		/// <summary>
		/// UpdateName is the method used when updating the name of a parameter.
		/// </summary>
		/// <param name="index"></param> The index of the parameter.
		public override void UpdateName(int index)
		{
			// Entries with no bound parameter are skipped.
			if (parameters[index] == null) 
			{
				return;
			}

			switch(index)
			{
				// Only the two decay entries label a panel: entry 4 for panel 0, entry 7 for panel
				// 1, each only once that panel exists.
				case 4:	// RT/BA/DUALCHBA
					if(graphNumber > 0) 
					{
						((CppToolBarPanel)toolBarPanels[0]).ParameterLabel.Text = parameters[index].LocalName;
					}
					break;
				case 7:	// RT/BA/DUALCHBA
					if(graphNumber > 1) 
					{
						((CppToolBarPanel)toolBarPanels[1]).ParameterLabel.Text = parameters[index].LocalName;
					}
					break;
			}
		}

		/// <summary>
		/// UpdateValue is the method used when updating the value of a parameter.
		/// </summary>
		/// <param name="index"></param> The index of the parameter.
		public override void UpdateValue(int index)
		{
			IParameter parameter			= parameters[index];
		
			switch(index)
			{
				case 0:
					if(parameter != null) 
					{
						short newValue	= parameters[index].ValueInt16;

						// The view is written only when the value changes.
						if(decay.FullScale != newValue)
						{
							decay.FullScale = newValue;
						}
					}
					break;
				case 1: 
					if(parameter != null) 
					{
						// A new separator relabels both panels at once; the frequency is read by
						// name rather than from entry 3.
						separator		= parameters[index].ValueString;

						IParameter freqSel = GetParameter("FrequencySelector");
						if(freqSel.Undefined) 
						{
							for(int g = 0 ; g < graphNumber ; ++g)
							{
								((CppToolBarPanel)toolBarPanels[g]).FrequencySelector.Text = 
									model.Localization.GetString("GUI.Undefined");
							}
						}
						else 
						{
							for(int g = 0 ; g < graphNumber ; ++g)
							{
								((CppToolBarPanel)toolBarPanels[g]).FrequencySelector.Text = 
									freqSel.Text().Replace(".", separator);
							}
						}
					}
					break;
				// One FrequencySelector serves both panels, so both labels change together.
				case 3:// FrequencySelector
					if (parameter==null || parameter.Undefined) 
					{
						for(int g = 0 ; g < graphNumber ; ++g)
						{
							((CppToolBarPanel)toolBarPanels[g]).FrequencySelector.Text = 
								model.Localization.GetString("GUI.Undefined");
						}
					}
					else 
					{
						for(int g = 0 ; g < graphNumber ; ++g)
						{
							((CppToolBarPanel)toolBarPanels[g]).FrequencySelector.Text = 
								parameter.Text().Replace(".", separator);
						}
					}

					// Decay, status and regression arrays are indexed by frequency, so every
					// dependent entry is re-read for the new one.
					if (graphNumber > 0) 
					{
						UpdateValue(4);
						UpdateValue(5);
						UpdateValue(6);
					}
					if (graphNumber > 1) 
					{
						UpdateValue(7);
						UpdateValue(8);
						UpdateValue(9);
					}

					break;
				case 4: // RTDecay
				{
					// CurrentFrequency returns -1 when no frequency applies; in that case, or when
					// the data is undefined, short.MinValue is shown instead of a value.
					int freqIndex = CurrentFrequency();
					if(parameter != null && !parameter.Undefined && freqIndex != -1)
					{
						((CppToolBarPanel)toolBarPanels[0]).SetValue(
							((short[])parameter.Value)[freqIndex]);
					}
					else 
					{
						((CppToolBarPanel)toolBarPanels[0]).SetValue(short.MinValue);
					}
					break;
				}
				case 5:// Status
				{
					int freqIndex = CurrentFrequency();
					if(parameter != null && !parameter.Undefined && freqIndex != -1)
					{
						// The stored int is reinterpreted as unsigned, e.g. -1 becomes 4294967295,
						// before EvaluateRTStatus maps it to a smiley category.
						currentStatus1 = (uint)((int[])parameter.Value)[freqIndex];
						StatusCategory newStatus = EvaluateRTStatus(currentStatus1);
				
						((CppToolBarPanel)toolBarPanels[0]).CurrentSmiley.SetSmiley(newStatus, false);
					}
					else 
					{
						((CppToolBarPanel)toolBarPanels[0]).CurrentSmiley.SetSmiley(
							StatusCategory.none, false);
					}
					break;
				}
				// Same as case 4, but for panel 1 and only when the second graph exists.
				case 7: // RTDecay
				{
					if(graphNumber > 1) 
					{
						int freqIndex = CurrentFrequency();
						if(parameter != null && !parameter.Undefined && freqIndex != -1)
						{
							((CppToolBarPanel)toolBarPanels[1]).SetValue(
								((short[])parameter.Value)[freqIndex]);
						}
						else 
						{
							((CppToolBarPanel)toolBarPanels[1]).SetValue(short.MinValue);
						}
					}
					break;
				}
				case 8:// Status
				{
					if(graphNumber > 1) 
					{
						int freqIndex = CurrentFrequency();
						if(parameter != null && !parameter.Undefined && freqIndex != -1)
						{
							currentStatus0 = (uint)((int[])parameter.Value)[freqIndex];
							StatusCategory newStatus = EvaluateRTStatus(currentStatus0);
				
							((CppToolBarPanel)toolBarPanels[1]).CurrentSmiley.SetSmiley(newStatus, false);
						}
						else 
						{
							((CppToolBarPanel)toolBarPanels[1]).CurrentSmiley.SetSmiley(
								StatusCategory.none, false);
						}
					}
					break;
				}
				// Only entry 9, the selected RT regression, drives the overlay; entry 4's
				// companion entry 6 has no case here.
				case 9:// Regression
				{
					if (graphNumber > 1) 
					{
						int freqIndex = CurrentFrequency();
						if(parameter != null && !parameter.Undefined && freqIndex != -1)
						{
							// Six shorts per frequency: correlation, xStart, xStop, yStart, yStop,
							// curvature; for frequency 2 the block is values[12..17].
							int size = 6; // Size of the control tupple
							int start = size * freqIndex;
							short[] values = (short[])parameter.Value;	
							short xStart = values[start+1];
							short xStop = values[start+2];
							short yStart = values[start+3];
							short yStop = values[start+4];
							short curvature = values[start+5];
							string curvatureText;
							// short.MinValue marks a missing value and gives empty text.
							if (curvature > short.MinValue) 
							{
								// Formats with one decimal and group separators; zero is shown as
								// "0".
								curvatureText = curvature.ToString("##,##0.0;-#,##0.0;0");
							}
							else
							{
								curvatureText = "";
							}

							short intValA = values[start+0];
							double valueA = 0;
							string correlationText = "";
							if(intValA > short.MinValue) 
							{
								// Correlation is stored in tenths, so 975 becomes 97.5.
								valueA = intValA/10.0;
								correlationText = valueA.ToString("##,##0.0;-#,##0.0;0");
							}
							else
							{
								correlationText = "";
							}
							// Left-pads the shorter text with spaces until both have the same
							// length, e.g. "3.0" next to "97.5" becomes " 3.0".
							if(correlationText.Length > curvatureText.Length)
							{
								while(correlationText.Length > curvatureText.Length) 
								{
									curvatureText = " " + curvatureText;
								}
							}
							else 
							{
								while(curvatureText.Length > correlationText.Length) 
								{
									correlationText = " " + correlationText;
								}
							}
							String percent = model.Localization.GetString("GUI.Graph.PerCent");
							String curve = model.Localization.GetString("GUI.Graph.Curvature");
							curvatureText = curve + curvatureText + " " + percent;

							// The view receives an empty correlation text; only the curvature line
							// is shown.
							correlationText = "";

							decay.SetRegressionValues(correlationText, xStart, xStop, yStart,	yStop, curvatureText);
							// Values are stored first and then cleared when the line is off, so
							// the overlay stays hidden.
							if (!decay.RegressionLineOn) 
							{
								decay.ResetRegressionValues();
							}
						}
						else
						{
							decay.ResetRegressionValues();
						}
					}
					break;
				}
				case 10: // SelectedRTRefParameter
					// Ignored before the constructor finishes connecting, and while no graph
					// exists.
					if (parameter != null && connectedToParameters && graphNumber > 0)
					{
						string stringA = parameter.ValueString;
						if(stringA.EndsWith("Room"))
						{
							stringA += "Average";
						}

						// Rebuilds the reference names the way the constructor does, then rebinds
						// entries 4–6 and graph 0.
						parameterNames[4]		= stringA;
						parameterNames[5]		= this.GetParameterName(parameterNames[4], "Status");
						parameterNames[6]		= this.GetParameterName(parameterNames[4], "Regression");
						ConnectAllParameters(parameter.ValueString);
					}
					break;
				case 11: // SelectedRTParameter
					// Needs the second graph, since entries 7–9 feed panel 1.
					if (parameter != null && connectedToParameters && graphNumber > 1)
					{
						string stringA = parameter.ValueString;
						if(stringA.EndsWith("Room"))
						{
							stringA += "Average";
						}

						parameterNames[7]		= stringA;
						parameterNames[8]		= this.GetParameterName(parameterNames[7], "Status");
						parameterNames[9]		= this.GetParameterName(parameterNames[7], "Regression");
						ConnectAllParameters(parameter.ValueString);
					}
					break;
			}
		}

		/// <summary>
		/// RTRefParameterLabel_Click initiates a drop down list and visualizes it
		/// whenever it is called.
		/// </summary>
		/// <param name="sender"></param> The control which originates the event.
		/// <param name="e"></param> The event.
		private void RTRefParameterLabel_Click(object sender, EventArgs e)
		{
			CppControl actControl = (CppControl)sender;
			actControl.IsActive = true;

			int priorIndex = 0;

			// Builds the list from entry 10 and sets priorIndex to the current choice; reason 3
			// tells SelectedItem to write the result into entry 10.
			CppDropDownList.DropDownContents contents = 
				ExtractCurrentChannel(parameters[10], false, ref priorIndex, false);

			dropdownReason = 3;
			ShowDropDownList(contents, actControl.GlobalLocation, false, true, priorIndex);
		}

		/// <summary>
		/// RTParameterLabel_Click initiates a drop down list and visualizes it
		/// whenever it is called.
		/// </summary>
		/// <param name="sender"></param> The control which originates the event.
		/// <param name="e"></param> The event.
		private void RTParameterLabel_Click(object sender, EventArgs e)
		{
			CppControl actControl = (CppControl)sender;
			actControl.IsActive = true;

			int priorIndex = 0;

			CppDropDownList.DropDownContents contents = 
				ExtractCurrentChannel(parameters[11], false, ref priorIndex, false);

			// Reason 2 sends the chosen item to entry 11.
			dropdownReason = 2;
			ShowDropDownList(contents, actControl.GlobalLocation,
				false, true, priorIndex);
		}

		/// <summary>
		/// PreviousFrequencyButton_Click initiates a Dispatcher command 
		/// which sets the previous FrequencySelector parameter.
		/// </summary>
		/// <param name="sender"></param> The control which originates the event.
		/// <param name="e"></param> The event.
		private void PreviousFrequencyButton_Click(object sender, EventArgs e)
		{
			((CppControl)sender).IsActive	= true;
			// The frequency itself is stepped by the dispatcher; the label changes later through
			// UpdateValue case 3.
			form.Dispatcher.PutCommand("PreviousFrequency");
		}

		/// <summary>
		/// FrequencySelector_Click initiates the FrequencySelectors parameterdialog 
		/// and visualizes it whenever it is called.
		/// </summary>
		/// <param name="sender"></param> The control which originates the event.
		/// <param name="e"></param> The event.
		private void FrequencySelector0_Click(object sender, EventArgs e)
		{
			((CppControl)sender).IsActive			= true;
			CppToolBarPanel tb = (CppToolBarPanel)toolBarPanels[0];
			// The dialog opens just right of panel 0's frequency label; both panels edit the same
			// parameter.
			Point newLocation		= new Point(
				tb.FrequencySelector.GlobalLocation.X + tb.FrequencySelector.Width,
				tb.FrequencySelector.GlobalLocation.Y);

			HandleEnumSetup(newLocation, GetParameter("FrequencySelector"), true);
		}

		/// <summary>
		/// FrequencySelector_Click initiates the FrequencySelectors parameterdialog 
		/// and visualizes it whenever it is called.
		/// </summary>
		/// <param name="sender"></param> The control which originates the event.
		/// <param name="e"></param> The event.
		private void FrequencySelector1_Click(object sender, EventArgs e)
		{
			((CppControl)sender).IsActive			= true;
			CppToolBarPanel tb = (CppToolBarPanel)toolBarPanels[1];
			Point newLocation		= new Point(
				tb.FrequencySelector.GlobalLocation.X + tb.FrequencySelector.Width,
				tb.FrequencySelector.GlobalLocation.Y);

			HandleEnumSetup(newLocation, GetParameter("FrequencySelector"), true);
		}
		/// <summary>
		/// NextFrequencyButton_Click initiates a Dispatcher command 
		/// which sets the next FrequencySelector parameter.
		/// </summary>
		/// <param name="sender"></param> The control which originates the event.
		/// <param name="e"></param> The event.
		private void NextFrequencyButton_Click(object sender, EventArgs e)
		{
			((CppControl)sender).IsActive	= true;
			form.Dispatcher.PutCommand("NextFrequency");
		}

		/// <summary>
		/// CurrentSmiley_Click initiates the measurement status panel and visualizes it
		/// whenever it is called.
		/// </summary>
		/// <param name="sender"></param> The control which originates the event.
		/// <param name="e"></param> The event.
		private void CurrentSmiley_Click(object sender, EventArgs e)
		{
			((CppControl)sender).IsActive = true;
			// The panel owning the clicked smiley is found through the button's parent.
			CppToolBarPanel parent = 
				(CppToolBarPanel)((CppButton)sender).Parent;
			string headerName = 
				SmileyHeader(parent.ParameterLabel.Text, "");
			bool isPrimary = false;
			// The panel counts as primary when one of its child controls has image name
			// "DECAYLEGENDPRI", the name given to panel 1; that panel shows currentStatus0 (entry
			// 8), the other currentStatus1 (entry 5).
			foreach (CppControl c in parent.CppControls) 
			{
				if (c.ImageName == "DECAYLEGENDPRI") 
				{
					isPrimary = true;
					break;
				}
			}
			uint status = (isPrimary) ? currentStatus0 : currentStatus1;
			ShowMeasStatusPanel(
				(CppControl)sender, status, headerName, true);
		}

		/// <summary>
		/// yAxis_Click initiates a drop down list and visualizes it
		/// whenever it is called.
		/// </summary>
		/// <param name="sender"></param> The control which originates the event.
		/// <param name="e"></param> The event.
		protected void yAxis_Click(object sender, EventArgs e)
		{
			// Fixed menu of eight entries; entry 6 toggles between on and off depending on the
			// view's current regression-line state.
			int noOfChoices = 8;

			string[] labels = new string[noOfChoices];
			object[] contents = new object[noOfChoices];
			bool[] mark = new bool[noOfChoices];
			// -1 leaves no entry preselected; the all-false mark array means no entry shows a
			// submenu.
			int priorIndex = -1;
			dropdownReason = 5;
			
			labels[0]	= model.Localization.GetString("GUI.Graph.AutoZoom");
			contents[0] = "AutoZoom";

			labels[1]	= model.Localization.GetString("GUI.Graph.ZoomIn");
			contents[1] = "ZoomIn";
			
			labels[2]	= model.Localization.GetString("GUI.Graph.ZoomOut");
			contents[2] = "ZoomOut";
			
			labels[3]	= model.Localization.GetString("GUI.Graph.AutoScale");
			contents[3] = "AutoScale";
			
			labels[4]	= model.Localization.GetString("GUI.Graph.ScaleUp");
			contents[4] = "ScaleUp";
			
			labels[5]	= model.Localization.GetString("GUI.Graph.ScaleDown");
			contents[5] = "ScaleDown";
			
			if (decay.RegressionLineOn) 
			{
				labels[6]	= model.Localization.GetString("GUI.Graph.RegressionLineOff");
				contents[6] = "RegressionLineOff";
			} 
			else 
			{
				labels[6]	= model.Localization.GetString("GUI.Graph.RegressionLineOn");
				contents[6] = "RegressionLineOn";
			}

			labels[7]	= model.Localization.GetString("GUI.Graph.Close");
			contents[7] = "Close";

			CppDropDownList.DropDownContents dynamicDropDown = new CppDropDownList.DropDownContents();
			dynamicDropDown.Indentation				= null;
			dynamicDropDown.SelectionNames			= labels;
			dynamicDropDown.SelectionObjects		= contents;
			dynamicDropDown.PriorIndex				= priorIndex;
			dynamicDropDown.SubMenuIndication		= mark;

			Point newLocation				= new Point(
				((CppControl)sender).GlobalLocation.X + ((CppControl)sender).Width,
				((CppControl)sender).GlobalLocation.Y + ((CppControl)sender).Height);
			// Snaps Y down to the line grid, e.g. with LineHeight 20 a Y of 107 becomes 100.
			newLocation.Y					= 
				newLocation.Y - newLocation.Y % CppControlStyle.LineHeight;

			ShowDropDownList(dynamicDropDown, newLocation, true);
		}

		protected void DecimalSeparator_AfterChange(object sender, EventArgs e)
		{
			decay.DecimalSeparator = GetParameter("DecimalPoint").ValueString;
		}

		/// <summary>
		/// Passes the result to the base only, skipping the handling in the override below.
		/// </summary>
		protected void SelectedItem(bool ok, short dummy) 
		{
			base.SelectedItem(ok);
		}

		/// <summary>
		/// SelectedItem handles the drop down result.
		/// </summary>
		/// <param name="ok"></param> Has the operator pressed ok, or has he dismissed the dialog.
		protected override void SelectedItem(bool ok)
		{
			// The base runs first; dropdownReason, set by whichever click handler opened the list,
			// chooses the action.
			base.SelectedItem(ok);

			if(ok)
			{
				switch(dropdownReason)
				{
					case 2:
					{
						// Removes the "Average" added for room selections, e.g. "XRoomAverage" is
						// stored as "XRoom"; every occurrence in the string is removed.
						string bareRef	= ((String)dropDownSelectedObject).Replace(
							"Average", "");
						form.Dispatcher.PutParameter(parameters[11], bareRef);
						Closed();
						break;
					}
					case 3:
					{
						string bareRef	= ((String)dropDownSelectedObject).Replace(
							"Average", "");
						form.Dispatcher.PutParameter(parameters[10], bareRef);
						Closed();
						break;
					}
					case 5:
					{
						// The view performs the step; auto and regression-toggle choices close the
						// list, while zoom and scale steps keep it open for repeated clicks.
						string result	= (string)dropDownSelectedObject;
						if(result == "Close") 
						{
							Closed();
						}
						else
						{
							decay.yAxisOperations(result);
							if(result == "AutoZoom"
								|| result == "AutoScale"
								|| result == "RegressionLineOff"
								|| result == "RegressionLineOn") 
							{
								Closed();
							}
						}
						break;
					}
				}
			}
		}

		protected override void ConnectAllParameters(string parameter)
		{
			lock (this)
			{
				// With graphNumber 1 the loop covers entries 4–6, with 2 it covers 4–9, and with 0
				// none.
				for (int i = 4; ((graphNumber > 0 && i < 7) 
					|| (graphNumber > 1 && i < 10)); ++i)
				{
					// Only entries already bound are rebound; the old handler is removed first so
					// each parameter carries one handler from this controller.
					if(parameters[i] != null)
					{
						parameters[i].AfterChange -= 
							new ParameterEventHandler(Parameter_AfterChange);
						parameters[i] = GetParameter(parameterNames[i]);
						parameters[i].AfterChange +=
							new ParameterEventHandler(Parameter_AfterChange);

						UpdateName(i);
						UpdateValue(i);
						UpdateUnit(i);
						UpdateEnabled(i);
					}
				}
				// Graphs switch to the decay parameter for the new names.
				ConnectGraphParameters(); 
			}
		}

		private void ConnectGraphParameters() 
		{
			// Graph 0 takes its name from entry 4 and graph 1 from entry 7.
			int gCount = graphs.Count;
			for (int i = 0; i < gCount; ++i) 
			{
				int paramIdx = (0 == i) ? 4 : 7;
				((GraphController)graphs[i]).UpdateGraphParameter(i, parameterNames[paramIdx]);
			}
		}

		/// <summary>
		/// ParseElement parsers the input to the controller made from a Xml-file.
		/// </summary>
		/// <param name="xmlReader"></param> The reader containing the xml-code which is 
		/// to be parsed. 
		protected override void ParseElement(BKXmlTextReader xmlReader)
		{
			string elementName			= xmlReader.Name;
			string value;
			switch(elementName)
			{
				case "Location":
				{
					// Advances to the element's content; a non-text node ends parsing of this
					// element without applying anything.
					xmlReader.Read();
					if (xmlReader.NodeType != XmlNodeType.Text) 
					{
						return;
					}
					value				= xmlReader.Value;
					ParseLocation(value, decay, parent);
					break;
				}
				case "Range":
				{
					xmlReader.Read();
					if (xmlReader.NodeType != XmlNodeType.Text) 
					{
						return;
					}
					value				= xmlReader.Value;
					ParseRange(value, decay);
					break;
				}
				default:
				{
					// Any other element is skipped by DiscardTag.
					DiscardTag(xmlReader, elementName);
					break;
				}
			}
		}

		public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
		{
			xmlTextWriter.WriteStartElement("RTDecay");
				xmlTextWriter.WriteStartElement("Location");
					// Writes the location as "column,row".
					xmlTextWriter.WriteString(decay.Column.ToString()+","+decay.Row.ToString());
				xmlTextWriter.WriteEndElement();
				xmlTextWriter.WriteStartElement("Range");
					// Range is written in units of 100 with integer division, e.g. a YMinValue of
					// 2550 is written as 25.
					short minValue = (short)(decay.YMinValue/100);
					short maxValue = (short)(decay.YMaxValue/100);
					xmlTextWriter.WriteString(minValue.ToString()+","+maxValue.ToString()); 
				xmlTextWriter.WriteEndElement();
			xmlTextWriter.WriteEndElement();
		}

		#region RTDecayController GraphController

		/// <summary>
		/// GraphController is a followercontroller to RTDecayController.
		/// </summary>
		protected class GraphController : ParameterController
		{
			#region Private Members
			
			/// <summary>
			/// Borrowed from the outer controller; Dispose only drops the reference, and the outer
			/// controller disposes the view.
			/// </summary>
			private CppRTDecayView decayView;
			/// <summary>
			/// Curve slot in the shared view, 0 or 1, used by SetValues and ResetGraph.
			/// </summary>
			protected int graphNumber;
			/// <summary>
			/// Set by Initialize so a repeated call disconnects the earlier binding first.
			/// </summary>
			protected bool connected;
			private string templateTypeName;
			
			protected string groupName					= "";
			#endregion
			public GraphController(IModel model, object parent, DynamicForm form) 
				: base(model, parent, form)
			{
				templateTypeName						= model.TemplateModel.TemplateTypeName;
			}

			/// <summary>
			/// Entry 0 is the decay array; it starts as the placeholder until UpdateGraphParameter
			/// names it. Entry 1 is FrequencySelector, so a frequency change redraws the curve.
			/// </summary>
			public GraphController(IModel model, object parent, DynamicForm form,
				CppRTDecayView decay, ArrayList parameterGroups, ArrayList selectionCollections,
				BKXmlTextReader xmlReader, int graphNumber) : base(model, parent, form)
			{
				templateTypeName		= model.TemplateModel.TemplateTypeName;
				decayView				= decay;
				this.parameterGroups	= parameterGroups;
				this.selectionCollections= selectionCollections;
				this.graphNumber		= graphNumber;
				allowMultiRegistration  = true;

				const int size			= 2;

				parameterNames			= new string[size];
				parameters				= new PRIROLOR.Platform.Utility.IParameter[size];

				parameterNames[0]		= noParameterName;
				parameterNames[1]		= "FrequencySelector";
				Connect();
			}

			/// <summary>
			/// Disconnects if an earlier call connected, then replaces model, groups, slot and
			/// available parameters; it neither reconnects nor reloads the graph.
			/// </summary>
			internal void Initialize(IModel model,
				ArrayList parameterGroups, int graphNumber, UserInterfaceParameterCollection availableParameters,
				IParameter parameter)
			{
				if (connected)
				{
					Disconnect();
					connected = false;
				}

				this.model			= model;
				this.parameterGroups	= parameterGroups;
				this.graphNumber		= graphNumber;
				this.availableParameters= availableParameters;

				connected			= true;
			}

			#region IDisposable Members

			protected override void Dispose(bool disposing)
			{
				if(!disposed)
				{
					try
					{
						if (disposing) 
						{
							if(decayView != null) 
							{
								decayView = null;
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


			protected virtual void DecimalPointAfterChangeHandler(object sender,
				ParameterEventArgs eventArgs) 
			{
				IParameter parameter		= sender as IParameter;
				if (parameter == null) 
				{
					return;
				}
				ParameterChange pc			= eventArgs.Part;
			}

			/// <summary>
			/// The decay array bound to entry 0, or null when no table exists.
			/// </summary>
			public IParameter MainParameter
			{
				get
				{
					if (parameters != null) 
					{
						return parameters[0];
					}
					return null;
				}
			}

			public void UpdateGraphParameter(int graphNo, string paramName) 
			{
				// Averaged room selections use the averaged decay only when ensemble averaging is
				// on; otherwise the graph gets the placeholder and ends up empty.
				if (paramName.EndsWith("RoomAverage")) 
				{
					IParameter paramEA = null;
					switch (templateTypeName) 
					{
						case "RT":
							paramEA = GetParameter
								("EnsembleAveraging");
							break;
						case "BA":
						case "DUALCHBA":
							paramEA = GetParameter
								("EnsembleAveraging");
							break;
					}
					if((EnsembleAveraging)paramEA.Value == EnsembleAveraging.on)
					{
						parameterNames[0]	= "ReverberationDecayRoomAverage";
					}
					else 
					{
						parameterNames[0]	= noParameterName;
					}
				}
				else if (paramName == noParameterName) 
				{
					parameterNames[0]		= paramName;
				}
				else 
				{
					// Other names map to "ReverberationDecay"; BA/DUALCHBA keep the channel suffix
					// from "-Ch", e.g. "X-Ch2" becomes "ReverberationDecay-Ch2". Other template
					// types keep the previous name.
					switch (templateTypeName) 
					{
						case "RT":
							parameterNames[0]		= "ReverberationDecay";
						break;
						case "BA":
						case "DUALCHBA":
							{
								string chSuff = "";
								int pos = paramName.IndexOf("-Ch");
								if (pos >= 0) 
								{
									chSuff = paramName.Substring(pos);
								}
								parameterNames[0]		= "ReverberationDecay" + chSuff;
							}
							break;
					}
				}

				GraphParameterReConnect(graphNo);
			}

			public override void UpdateUnit(int index)
			{
			}

			/// <summary>
			/// UpdateValue is the method used when updating the value of a parameter
			/// in this sub-controller.
			/// </summary>
			/// <param name="index"></param>
			public override void UpdateValue(int index)
			{
				// A new decay array or a new frequency both lead to a full redraw.
				IParameter parameter			= parameters[index];
				
				switch(index)
				{
					case 0:
					case 1:
						ReloadGraph();
						break;
				}
			}

			public override void UpdateText(int index)
			{
			}

			private void GraphParameterReConnect(int graphNo) 
			{
				// Rebinding happens only when entry 0 is already bound; the handler is moved from
				// the old parameter to the new one.
				if(parameters[0] != null)
				{
					parameters[0].AfterChange -= 
						new ParameterEventHandler(Parameter_AfterChange);
					parameters[0] = GetParameter(parameterNames[0]);
					parameters[0].AfterChange +=
						new ParameterEventHandler(Parameter_AfterChange);

					ReloadGraph();
				}

			}

			/// <summary>
			/// Sets new RTDecay values visible for the graph, or resets the 
			/// graph if data is out of names range. This method is called when
			/// the type of center RTDecay changes, or when the parameter it connects to
			/// deliver new data.
			/// </summary>
			private void ReloadGraph() 
			{
				// Header: [0] version (only 0 is read), [1] header length, [3] x step, [4] number
				// of frequency blocks, [6] points per curve; the blocks follow the header.
				IParameter parameter = parameters[0];
				bool resetGraph = true;

				if (parameter != null && !parameter.Undefined) 
				{
					short[] bAverage = (short[])parameter.Value;
					int sizeOverall = bAverage.Length;
					// At least two values are needed to read the version and header length.
					if (sizeOverall >= 2) 
					{
						// version control
						short version = bAverage[0];
						if (version == 0) 
						{
							int versionSize = bAverage[1];
							if (sizeOverall >= versionSize) 
							{
								int n = bAverage[6];
								if (n != 0) 
								{	// Not all values are not-available.
									int stat		= bAverage[4];
									// Each frequency block has equal length, e.g. 110 values with
									// a 10-value header and 4 blocks gives 25 per block, and
									// frequency 2 starts at 10 + 25 * 2 = 60.
									int variantSize	= (sizeOverall - versionSize) / stat;

									short[]   y = new short[n];
									DateTime[] x = new DateTime[n];
									int dx = bAverage[3];

									int selectedParameter = CurrentFrequency();
									// A frequency of -1 or beyond the block count leaves
									// resetGraph set.
									if (0 <= selectedParameter && selectedParameter < stat) 
									{
										int versionStart	= versionSize + variantSize * selectedParameter;
										for (int i = 0; i < n; ++i) 
										{
											// Ticks are 100 ns, so i * dx * 10000 ticks is i * dx
											// milliseconds, e.g. dx 5 puts point 3 at 15 ms.
											x[i]			= new System.DateTime(i * dx * 10000L);
											y[i]			= bAverage[i + versionStart];
										}
										decayView.SetValues(graphNumber, x, y, dx);
										resetGraph = false;
									}
								} 
							}
						}
					}
				}
				// Any failed check above clears this graph's curve rather than leaving old data
				// visible.
				if (resetGraph) 
				{
					decayView.ResetGraph(graphNumber);
				}
			}

			/// <summary>
			/// ParseElement parsers the input to the controller made from a Xml-file.
			/// </summary>
			/// <param name="xmlReader"></param> The reader containing the xml-code which is 
			/// to be parsed. 
			protected override  void ParseElement(BKXmlTextReader xmlReader)
			{
			}
			public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
			{
				// Writes an empty Graph element, since the graph has no settings of its own to
				// save.
				xmlTextWriter.WriteStartElement("Graph");
				xmlTextWriter.WriteEndElement();
			}
		}
		#endregion
	}
}
