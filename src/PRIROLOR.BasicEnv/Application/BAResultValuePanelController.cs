/*
 * Drives one result value panel bound to two parameters: slot 0 holds the displayed value, and
 * slot 1 holds an integer that picks which single-value rating is shown. It can be built from a
 * parameter name, or from an XML "ValuePanel" element, where the panel row (11, 12 or 13) picks
 * the parameter pair. The Update methods take a parameter slot index and refresh the panel's name,
 * text, value, unit or undefined state. The value's number format depends on the setup's task,
 * standard and reference-curve increment. Initialize disconnects before it connects again, so it
 * can be called repeatedly.
 */
namespace PRIROLOR.BasicEnv.Application
{
	using System;
	using System.Collections;
	using System.Reflection;
	using System.Xml;

	using PRIROLOR.BasicEnv.Calculations;
	using PRIROLOR.BasicEnv.DebugTraces;
	using PRIROLOR.BasicEnv.Presentation;
	using PRIROLOR.Platform.Utility;

	public class BAResultValuePanelController : ParameterController, ILocalizable
	{
		#region Private Data

		private CppValuePanel panel;
		/// <summary>
		/// Set only by the XML constructor; it tells Dispose that the NoOfDecimals handler was
		/// attached and must be removed.
		/// </summary>
		private bool connectedDateTimeFormat;
		/// <summary>
		/// True after Initialize has connected, so a later Initialize disconnects first instead of
		/// connecting twice.
		/// </summary>
		private bool connected;

		#endregion

		#region Construction

		public BAResultValuePanelController(
			IModel			model, 
			CppControl		parent, 
			DynamicForm		form,
			CppValuePanel.PanelSizes panelSize,
			string			parameterName)
			: base(model, parent, form)
		{
			panel = new CppValuePanel(parent, true);

			panel.PanelSize = panelSize;
			panel.ElementClass = ElementClass.ValuePanel;
			
			// The setter's null check on parameters means no UpdateValue runs here, because
			// parameters are not created yet.
			NoOfDecimals = 1;
			parent.CppControls.Add(panel);

			parameterNames = new string[2];
			parameters = new IParameter[2];

			parameterNames[0] = parameterName;
			// Any name other than the VP1 or VP2 rating maps to the VP3 selection parameter.
			if(parameterName == "ReductionRatingVP1")
				parameterNames[1] = "SelectedReductionRatingParameterVP1";
			else if(parameterName == "ReductionRatingVP2")
				parameterNames[1] = "SelectedReductionRatingParameterVP2";
			else
				parameterNames[1] = "SelectedReductionRatingParameterVP3";

			// The click handler is attached only when the label can be active; the same condition
			// is used in the XML constructor.
			if(panel.ParamLabel.ActivePossible)
				panel.ParamLabel.Click += new EventHandler(labelParam_Click);
				
			model.Localization.Localize(this, "");
		}

		public BAResultValuePanelController(
			IModel			model, 
			CppControl		parent, 
			DynamicForm		form,
			BKXmlTextReader	xmlReader)
			: base(model, parent, form)
		{
			panel = new CppValuePanel(parent);

			panel.PanelSize = CppValuePanel.PanelSizes.Normal;
			panel.ElementClass = ElementClass.ValuePanel;
			
			NoOfDecimals = 1;
			parent.CppControls.Add(panel);
			// The panel must already exist here, because ParseElement writes its location and
			// reads its row.
			ParseObject(xmlReader, "ValuePanel");

			if(panel.ParamLabel.ActivePossible)
				panel.ParamLabel.Click += new EventHandler(labelParam_Click);

			connectedDateTimeFormat = true;
			GetParameter("NoOfDecimals").AfterChange += new ParameterEventHandler(NoOfDecimals_AfterChange);

			model.Localization.Localize(this, "");
		}

		#endregion

		#region Public Methods

		internal void Initialize(
			IModel		model,
			int			column, 
			int			row,
			int			noOfDecimals)
		{
			if(connected)
			{
				Disconnect();
				connected = false;
			}

			this.model = model;

			NoOfDecimals = noOfDecimals;

			panel.Column = column;
			panel.Row = row;
			// Position is relative to the parent's grid: 15 pixels per column and one line height
			// per row; e.g. panel column 5 in parent column 2 gives x = 45.
			panel.Location = new System.Drawing.Point(15 * (panel.Column - ((CppControl)parent).Column), CppControlStyle.LineHeight * (panel.Row - ((CppControl)parent).Row));
			Connect();

			// Assigning PanelSize to itself runs the property setter again after Connect.
			panel.PanelSize = panel.PanelSize;

			connected = true;
		}

		public override int NoOfDecimals
		{
			get
			{
				return base.NoOfDecimals;
			}
			set
			{
				base.NoOfDecimals = value;
				// Guards against calls made before the parameters are bound, such as the one in
				// the constructors.
				if(parameters != null && parameters[0] != null)
					UpdateValue(0);
			}
		}

		public IParameter MainParameter
		{
			get
			{
				return parameters[0];
			}
		}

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
							if(connectedDateTimeFormat)
							{
								// Uses a new delegate of the same method and target, which matches
								// the one added in the XML constructor, so it removes that
								// handler.
								GetParameter("NoOfDecimals").AfterChange -= new ParameterEventHandler(NoOfDecimals_AfterChange);
							}
							
							panel.ParamLabel.Click -= new EventHandler(labelParam_Click);
							model.Localization.RemoveAutoLocalization(this, "");

							((CppControl)parent).CppControls.Remove(panel);
							panel.Dispose();
							panel = null;
						}
					}
				}
				finally
				{
					// Runs in finally so base cleanup still happens if unhooking or panel disposal
					// throws.
					base.Dispose(disposing);
				}
			}
		}

		public override void UpdateName(int index)
		{
			IParameter par = parameters[index];
			
			if(par == null)
				return;
			
			try
			{
				// Only slot 0 sets the name here; the label for slot 1 is written by UpdateValue
				// case 1.
				if(index == 0)
					panel.ParamText = par.LocalName;
			}
			catch
			{
				string ErrorString = "BAResultValuePanelController.UpdateName: Parameter " + par.Name;
				DebugPrint.Trace(ErrorString, true);
				// Development builds rethrow as InvalidOperationException; other builds only trace
				// the failure.
				if(isDevelopmentBuild)
					throw new InvalidOperationException(ErrorString);
			}
		}

		public override void UpdateText(int index)
		{
			IParameter par = parameters[index];
			
			if(par == null)
				return;
			
			try
			{
				switch(index)
				{
					case 0:
						// Only the SpectrumLimit parameter shows plain text; other slot 0
						// parameters leave the value text unchanged.
						if(par.Name == "SpectrumLimit")
							panel.ValueText = par.Text();
						break;
				}
			}
			catch
			{
				string ErrorString = "BAResultValuePanelController.UpdateText: Parameter " + par.Name;
				DebugPrint.Trace(ErrorString, true);
				if(isDevelopmentBuild)
					throw new InvalidOperationException(ErrorString);
			}
		}

		public override void UpdateValue(int index)
		{
			IParameter par = parameters[index];
			string formatStr = null;
			string versionCode = null;

			int infoIndex;

			// Read outside the try, so a failure reading BATask is not caught by the handler
			// below.
			BACalculation.SuppTask supp_task = (BACalculation.SuppTask)model.SetupParameters["BATask"].Value;

			try
			{
				switch(index)
				{
					case 0:
						// An undefined or disabled value shows short.MinValue with no status in
						// smiley mode, or otherwise the localized "GUI.Undefined" text.
						if(par == null || par.Undefined || !par.Enabled)
						{
							if(panel.SmileyInUse)
							{
								panel.SetValueAndStatus(short.MinValue,
									CppExternal.StatusCategory.none);
							}
							else
								panel.ValueText = model.Localization.GetString("GUI.Undefined");
						}
						else if(par.DataType == ParameterDataType.Int16)
						{
							if(panel.SmileyInUse)
							{
								CppExternal.StatusCategory dummy;
								dummy = CppExternal.StatusCategory.none;
								panel.SetValueAndStatus(par.ValueInt16, dummy);
							}
							else
							{
								// short.MinValue is treated as an undefined value.
								if(par.ValueInt16 == short.MinValue)
									panel.ValueText = model.Localization.GetString("GUI.Undefined");
								else
								{
									// The selection in slot 1 is cast to the enum of the current
									// task, and its name decides the format; for any other task
									// versionCode stays null and the else branch runs.
									infoIndex = parameters[1].ValueInt32;
									formatStr = "f0";
									switch(supp_task)
									{
										case BACalculation.SuppTask.Airborne:
											versionCode = ((BACalculation.Airb_SingleVal)infoIndex).ToString();
											break;
										case BACalculation.SuppTask.Facade:
											versionCode = ((BACalculation.Facade_SingleVal)infoIndex).ToString();
											break;
										case BACalculation.SuppTask.Impact:
											versionCode = ((BACalculation.Impact_SingleVal)infoIndex).ToString();
											break;
									}
									if(versionCode == "SumUnfDev")
									{
										// E.g. NoOfDecimals 2 gives "f2" for the SumUnfDev rating.
										formatStr = "f" + NoOfDecimals.ToString();
									}
									else
									{
										IParameter std = model.SetupParameters["BAStandard"];
										
										// For SS and ISO the format stays "f0"; other standards
										// use "f1" for OneDB and "f0" for OneTenthDB, and any
										// other increment keeps "f0".
										if( (BACalculation.SuppStd)std.Value != BACalculation.SuppStd.SS &&
											(BACalculation.SuppStd)std.Value != BACalculation.SuppStd.ISO )
										{
											IParameter increment = model.SetupParameters["ReferenceCurveIncrement"];
											switch((ReferenceCurveIncrement)increment.Value)
											{
												case ReferenceCurveIncrement.OneDB:
													formatStr = "f1";
													break;
												case ReferenceCurveIncrement.OneTenthDB:
													formatStr = "f0";
													break;
											}
										}
									}
									panel.ValueText = par.Text(formatStr);
								}
							}
						}
						break;

					case 1:
						// Slot 1 changes the label, not the value: the selection's enum name picks
						// the localized "BASingleValues.<name>" string shown as the panel's
						// parameter text.
						infoIndex = par.ValueInt32;
						formatStr = "f0";
						switch(supp_task)
						{
							case BACalculation.SuppTask.Airborne:
								versionCode = ((BACalculation.Airb_SingleVal)infoIndex).ToString();
								break;
							case BACalculation.SuppTask.Facade:
								versionCode = ((BACalculation.Facade_SingleVal)infoIndex).ToString();
								break;
							case BACalculation.SuppTask.Impact:
								versionCode = ((BACalculation.Impact_SingleVal)infoIndex).ToString();
								break;
						}
						panel.ParamText = model.Localization.GetString("BASingleValues." + versionCode);
						break;
				}
			}
			catch
			{
				string ErrorString = "BAResultValuePanelController.UpdateValue: Parameter " + par.Name;
				DebugPrint.Trace(ErrorString, true);
				if(isDevelopmentBuild)
					throw new InvalidOperationException(ErrorString);
			}
		}

		public override void UpdateUnit(int index)
		{
			IParameter par = parameters[index];
			
			if(par == null)
				return;
			
			try
			{
				switch(index)
				{
					case 0:
						// Boolean, Single and Int32 parameters show no unit; other types show
						// UnitOutput's text, or nothing when UnitOutput is null.
						if( par.DataType == ParameterDataType.Boolean
							||  par.DataType == ParameterDataType.Single
							|| par.DataType == ParameterDataType.Int32)
							panel.UnitText = "";
						else if(par.UnitOutput != null)
							panel.UnitText = par.UnitOutput.UnitText;
						else
							panel.UnitText = "";
						// Refreshes the value after the unit is written.
						UpdateValue(index);
						break;
				}
			}
			catch
			{
				string ErrorString = "BAResultValuePanelController.UpdateUnit: Parameter " + par.Name;
				DebugPrint.Trace(ErrorString, true);
				if(isDevelopmentBuild)
					throw new InvalidOperationException(ErrorString);
			}
		}

		public override void UpdateEnabled(int index)
		{
			IParameter par = parameters[index];

			try
			{
				switch(index)
				{
					case 0:
						// Only writes the undefined text; when the parameter becomes enabled
						// again, the panel keeps its text until the next value update.
						if(par == null || par.Undefined || !par.Enabled)
							panel.ValueText = model.Localization.GetString("GUI.Undefined");
						break;
				}
			}
			catch
			{
				string ErrorString = "BAResultValuePanelController.UpdateEnable: Parameter " + par.Name;
				DebugPrint.Trace(ErrorString, true);
				if(isDevelopmentBuild)
					throw new InvalidOperationException(ErrorString);
			}
		}

		public void labelParam_Click(object sender, EventArgs e)
		{
			CppControl control = (CppControl)sender;
			// The label's row picks the rating selection parameter, using the same 11–13 mapping
			// as ParseElement; any other row does nothing.
			switch(control.Row)
			{
				case 11:
					HandleEnumSetup(control.GlobalLocation, GetParameter("SelectedReductionRatingParameterVP1"));
					break;


				case 12:
					HandleEnumSetup(control.GlobalLocation, GetParameter("SelectedReductionRatingParameterVP2"));
					break;

				case 13:
					HandleEnumSetup(control.GlobalLocation, GetParameter("SelectedReductionRatingParameterVP3"));
					break;

				default:
					break;
			}
		}

		#endregion

		#region Base Overrides

		public override void Connect()
		{
			// Turns off the smiley and tolerance displays before the base class wires the
			// parameters.
			panel.SmileyInUse = false;

			panel.ToleranceParamValueVisible = false;
			panel.ToleranceParamValueSet = false;

			base.Connect();
		}

		protected override void SelectedItem(bool ok)
		{
			base.SelectedItem(ok);
		}

		#endregion

		#region XML I/O
		
		protected override void ParseElement(BKXmlTextReader xmlReader)
		{
			switch(xmlReader.Name)
			{
				case "Location":
					xmlReader.Read();
					// A Location element without text content is ignored.
					if(xmlReader.NodeType != XmlNodeType.Text)
						break;
					string val = xmlReader.Value;
					ParseLocation(val, panel, parent);
					break;

				case "Parameter":
					xmlReader.Read();
					if(xmlReader.NodeType != XmlNodeType.Text)
						break;
					
					// The element's text is not used; the names come from the panel row, which
					// requires Location to come before Parameter in the XML. Rows other than 11–13
					// leave both names null.
					parameterNames = new string[2];
					parameters = new IParameter[2];

					if(panel.Row == 11)
					{
						parameterNames[0] = "ReductionRatingVP1";
						parameterNames[1] = "SelectedReductionRatingParameterVP1";
					}
					else if(panel.Row == 12)
					{
						parameterNames[0] = "ReductionRatingVP2";
						parameterNames[1] = "SelectedReductionRatingParameterVP2";
					}
					else if(panel.Row == 13)
					{
						parameterNames[0] = "ReductionRatingVP3";
						parameterNames[1] = "SelectedReductionRatingParameterVP3";
					}
					break;

				default:
					// Unknown elements are skipped whole.
					DiscardTag(xmlReader, xmlReader.Name);
					break;
			}
		}

		public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
		{
			xmlTextWriter.WriteStartElement("ValuePanel");

			// Location
			xmlTextWriter.WriteStartElement("Location");
			// Written as "column,row", e.g. "5,12", which the Location case parses back.
			xmlTextWriter.WriteString(panel.Column.ToString() + "," + panel.Row.ToString());
			xmlTextWriter.WriteEndElement();

			// Parameter
			xmlTextWriter.WriteStartElement("Parameter");
			// Writes the resolved name of slot 0; on reading, ParseElement derives the names from
			// the row instead.
			xmlTextWriter.WriteString(GetParameter(parameterNames[0]).Name);
			xmlTextWriter.WriteEndElement();
							
			xmlTextWriter.WriteEndElement();
		}

		#endregion
		#region ILocalizable implementation
		#region Public Methods

		public bool Localize(ILocalizationManager lm, Assembly assembly, string contextName, string componentName)
		{
			// Rewrites the value so the localized undefined text follows the current language.
			if(parameters != null && parameters[0] != null)
				UpdateValue(0);

			if(selectionCollections == null)
				return true;

			int cnt = selectionCollections.Count;
			for(int j = 0; j < cnt; j++)
			{
				ParameterSelection par = (ParameterSelection) selectionCollections[j];
				ArrayList selCol = par.selectionCollections;
				int cnt2 = selCol.Count;
				for(int i = 0; i < cnt2; i++)
				{
					UserInterfaceParameterCollection upColl = (UserInterfaceParameterCollection)par.selectionCollections[i];
					if(upColl.LocalName != null)
					{
						// Each selection entry with a LocalName gets its display name from the
						// localization manager; entries without one keep their name.
						upColl.Name = model.Localization.GetString(upColl.LocalName);
					}
				}
			}
			return true;
		}

		#endregion

		#endregion
	}
}
