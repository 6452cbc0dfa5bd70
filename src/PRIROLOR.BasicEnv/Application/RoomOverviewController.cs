/*
 * Binds a room-overview screen to the model. It builds a map of sources and receivers, a toolbar
 * with frequency and result controls, and a scrollable measurement table, then keeps all three in
 * step with parameter and persistent-data changes. Parameter changes arrive through UpdateValue
 * and UpdateValueDomain, keyed by the slot each name holds in parameterNames, and several slots
 * chain into others: frequency, map mode and function changes all end in a slot 0 value refresh.
 * Clicks on the map, list and toolbar are mostly posted to the form dispatcher. Menus record a
 * dropdownReason that SelectedItem later uses to route the chosen item, while inputRelation and
 * inputSourceReceiver carry the clicked item from the click to the menu action.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Controller for one room overview. Each instance takes a sequential ID from a static counter
	/// and creates the overview, toolbar panel and measurement list, adding them to the parent
	/// control.
	/// </summary>
	public class RoomOverviewController : ParameterController, ILocalizable
	{
		//connects the data part to the CppRoomOverview

		public RoomOverviewController(IModel model, CppControl parent, DynamicForm form, ArrayList parameterGroups, ArrayList selectionCollections, ViewController viewController, BKXmlTextReader xmlReader) :
			base(model, parent, form)
		{
			// Stays false until construction ends. UpdateValue slot 3 checks it before rebuilding
			// the relation list, and Dispose checks it before unhooking the NoOfDecimals handler
			// that is attached at the very end.
			isConnected = false;

			// Count is static, so IDs number the instances in creation order across the whole
			// process, starting at 1.
			++Count;
			ID = Count;

			this.parameterGroups = parameterGroups;
			this.selectionCollections = selectionCollections;
			this.viewController = viewController;
			// This runs the overridden setter while measurementList and toolBarPanel are still
			// null, so it only stores the base value and refreshes nothing.
			NoOfDecimals = 1;

			// The overview and toolbar must exist before ParseObject below, because ParseElement
			// positions both from the XML Location element.
			overview = new CppRoomOverview(parent);
			parent.CppControls.Add(overview);
			overview.ElementClass = ElementClass.RoomOverview;

			toolBarPanel = new CppToolBarPanel(parent, CppToolBarPanel.ToolBarPanelType.overview);
			parent.CppControls.Add(toolBarPanel);
			toolBarPanel.ElementClass = ElementClass.ToolBarPanel;

			// Detached again in Dispose. Handlers receive every persistent-data change and copy
			// what they need before touching controls.
			model.PersistentData.Changed += PersistentData_Changed;

			// Reads the RoomOverview element. Only its Location child is used, and any other tag
			// is discarded by ParseElement.
			ParseObject(xmlReader, "RoomOverview");

			// Scans every parameter group: the internal RT display group becomes
			// availableParameters, and any group whose name equals groupName is flagged InUse.
			int count = parameterGroups.Count;
			for(int i = 0 ; i < count ; ++i) {
				if(((UserInterfaceParameterCollection)parameterGroups[i]).Name=="_INTERNAL_ Overview RTDisplay Parameters") {
					availableParameters = (UserInterfaceParameterCollection)parameterGroups[i];
				}
				if(((UserInterfaceParameterCollection)parameterGroups[i]).Name==groupName) {
					((UserInterfaceParameterCollection)parameterGroups[i]).InUse = true;
				}
			}

			// The template type decides which events are wired and how the parameter slots are
			// laid out further down.
			templateTypeName = model.TemplateModel.TemplateTypeName;

			// Only RT templates get a clickable map with add-source and add-receiver buttons and
			// the RT result label. Other templates never measure all positions.
			if(templateTypeName == "RT") {
				overview.MeasureAllPositions = MeasureAllPos;
				overview.SourceClick += overview_SourceReceiverClick;
				overview.ReceiverClick += overview_SourceReceiverClick;
				overview.RelationClick += overview_RelationClick;
				overview.RelationSmileyClick += RelationSmiley_Click;
				toolBarPanel.AddSourceButton.Click += AddSourceButton_Click;
				toolBarPanel.AddReceiverButton.Click += AddReceiverButton_Click;
				toolBarPanel.ParameterLabel.Click += RTOverviewParameterLabel_Click;
			}
			else {
				overview.MeasureAllPositions = false;
			}
			// Frequency stepping, frequency selection and the status smiley are wired for every
			// template.
			toolBarPanel.PreviousFrequencyButton.Click += PreviousFrequencyButton_Click;
			toolBarPanel.FrequencySelector.Click += FrequencySelector_Click;
			toolBarPanel.NextFrequencyButton.Click += NextFrequencyButton_Click;
			toolBarPanel.CurrentSmiley.Click += CurrentSmiley_Click;

			measurementList = new CppMeasurementList(parent);
			// The list is nine text lines tall. Its width of 240 minus one column leaves a strip
			// for the scrollbar, which is placed at that x offset below.
			measurementList.HeightWidth(9*CppControlStyle.LineHeight, 240-CppControlStyle.ColumnWidth); 
			// Converts grid units to pixels relative to the parent. For example, an overview two
			// columns right of the parent sits at 2*ColumnWidth.
			measurementList.Location = new System.Drawing.Point(
				CppControlStyle.ColumnWidth*(overview.Column - parent.Column), CppControlStyle.LineHeight*(overview.Row - parent.Row));
			measurementList.Row = overview.Row;
			measurementList.ElementClass = ElementClass.MeasurementList;
			measurementList.SetHasTotal(false);
			parent.CppControls.Add(measurementList);

			// Fills the map from the current function of the working project. It needs overview to
			// exist and uses the localized undefined text.
			InitializeOverview();

			// Thirteen slots. Each UpdateValue index refers to the same slot here and in
			// parameters. A slot whose parameter stays null is ignored by UpdateValue and
			// UpdateValueDomain.
			noOfParameters = 13;
			parameterNames = new string[noOfParameters];
			parameters = new IParameter[noOfParameters];

			// BA and DUALCHBA blank slots 1, 3, 4, 7 and 8, which are RT-only, and add BAFunction
			// in slot 9. DUALCHBA also fills the channel slots 10–12. Slots 3 and 4 for BA are
			// renamed later by UpdateValue case 9.
			switch(templateTypeName) {
				case "BA" : 
					// deIndices and reIndices are the slots released by DeConnect and restored by
					// ReConnect.
					deIndices = new int[]{0,2,3,4,9};
					reIndices = new int[]{0,2,9};
					parameterNames[1] = noParameterName;
					parameterNames[3] = noParameterName;
					parameterNames[4] = noParameterName;
					parameterNames[7] = noParameterName;
					parameterNames[8] = noParameterName;
					parameterNames[9] = "BAFunction";
					break;
				case "DUALCHBA" :
					deIndices = new int[]{0,2,3,4,9};
					reIndices = new int[]{0,2,9};
					parameterNames[1] = noParameterName;
					parameterNames[3] = noParameterName;
					parameterNames[4] = noParameterName;
					parameterNames[7] = noParameterName;
					parameterNames[8] = noParameterName;
					parameterNames[9] = "BAFunction";
					parameterNames[10] = "SelectedLevelParameter";
					parameterNames[11] = "SelectedChannelParameter";
					parameterNames[12] = "SelectedRTDualChParameter";
					break;
				// RT uses slots 1, 3, 4, 7 and 8 for view mode, map mode, relation selection,
				// measure-all-positions and positions per source. Slots 9–12 stay unnamed.
				case "RT" :
					deIndices = new int[]{0,2};
					reIndices = new int[]{0,2};
					parameterNames[1] = "ViewMode";
					parameterNames[3] = "MapBased";
					parameterNames[4] = "RelationSelector";
					parameterNames[7] = "MeasAllPos";
					parameterNames[8] = "NoPosPerSource";
					break;

				default:
					// Any other template type throws here, after the overview, toolbar and list
					// have already been added to the parent.
					throw new InvalidOperationException("Invalid temp. type: " + templateTypeName);
			}
			// Slots common to all templates: relation data, frequency, selected result and decimal
			// separator.
			parameterNames[0] = "RelationsLoaded";
			parameterNames[2] = "FrequencySelector";
			parameterNames[5] = "SelectedOverviewParameter";
			parameterNames[6] = "DecimalPoint";

			// Connect runs only after every slot name is set.
			Connect();
			// Localization calls back into Localize, which sets map prefixes and builds the
			// measurement list through UpdateValueDomain(4).
			model.Localization.Localize(this, "");
			// The view controller's scrollbar drives the measurement list. It matches the list's
			// height and sits at its right edge at the same y.
			viewController.Scrollable = measurementList;
			viewController.theScrollBar.Height = 9*CppControlStyle.LineHeight;
			viewController.theScrollBar.Visible = true;
			viewController.theScrollBar.Location = new System.Drawing.Point(240*1-CppControlStyle.ColumnWidth, measurementList.Location.Y);

			//intercepting the NoOfDecimals parameter to see if it changes (on resume,
			//the parameter is sent before the controller is created)
			GetParameter("NoOfDecimals").AfterChange += NoOfDecimals_AfterChange;		

			// From here on, UpdateValue slot 3 may rebuild the list and Dispose will unhook
			// NoOfDecimals.
			isConnected = true;
			lm = model.Localization;
		}

		/// <summary>
		/// List clicks are not handled on the raising thread. They are queued to the form
		/// dispatcher with the click details.
		/// </summary>
		void measurementList_MeasurementClick(object sender, EventArgs e)
		{
			form.Dispatcher.PutCallback(Dispatched_measurementList_MeasurementClick, e);
		}

		void Dispatched_measurementList_MeasurementClick(object e)
		{
			// Which part of the row was clicked decides the action: exclude checkbox, name, smiley
			// or annotation mark.
			CppMeasurementList.MeasurementClickEventArgs evtargs = (CppMeasurementList.MeasurementClickEventArgs)e;
			switch(evtargs.Part) {
				case CppMeasurementList.MeasurementClickParts.Excluded : 
					IPersistentDataRelation r = CurrentFunction.Relations[(string)evtargs.Arg]; 
					// Only stored relations that have data and are not temporary can be toggled.
					// The toggle itself is dispatched, so it happens after this handler returns.
					if(r != null && r.HasData && !r.Temporary) {
						form.Dispatcher.PutCallback(DispatchedExclude, r ,true, true);
						// In traffic mode the toggle is mirrored to the same relation in the
						// paired level function. Excluding S1R1 under L1 also toggles S1R1 under
						// L2.
						if(IsTraffic) {
							if(CurrentFunction.Name == "L1" || CurrentFunction.Name == "L2") {
								string complFuncName = CurrentFunction.Name == "L1" ? "L2" : "L1";
								IPersistentDataFunctionProject pj = (IPersistentDataFunctionProject)GetParameter("WorkingProject").Value;
								r = pj.Functions[complFuncName].Relations[(string)evtargs.Arg];
								form.Dispatcher.PutCallback(DispatchedExclude, r ,true, false);
							}
						}
					}
					break;
				case CppMeasurementList.MeasurementClickParts.Name : //list clicked, but not on a checkbox
					// When the row's argument differs from its displayed name, the argument is the
					// relation key, so it is used instead of the name.
					if(evtargs.Name != evtargs.Arg as string) {
						inputRelation = evtargs.Arg as string;
					}
					else {
						inputRelation = evtargs.Name;
					}
					// The menu opens only in map mode or for a relation that exists. Its y is the
					// list's top plus 20 pixels per row, so row 3 gives Y + 60.
					if(IsMapBased || CurrentFunction.Relations[inputRelation] != null) {
						ShowMeasurementMenu(new Point(20, measurementList.GlobalLocation.Y + 20 * evtargs.line));
					}
					break;
				case CppMeasurementList.MeasurementClickParts.Smiley :
					inputRelation = evtargs.Name;
					DoShowAnnotations(inputRelation);
					break;
				// Looks up the status for the clicked relation at the current frequency and shows
				// it under a header built from the active result's localized name.
				case CppMeasurementList.MeasurementClickParts.Annotation : 
					inputRelation = evtargs.Name;
					uint status = 0;
					short value = GetValueAndStatus(inputRelation, out status);
					string paramName = NameOfParameter();
					string header = SmileyHeader(paramName, "");

					ShowMeasStatusPanel(new Point(210, measurementList.GlobalLocation.Y + 20 * evtargs.line), status, header, 
						true);
					break;
			}
		}

		/// <summary>
		/// Flips the flag, so two dispatched calls on one relation restore its original state.
		/// </summary>
		void DispatchedExclude(object arg)
		{
			IPersistentDataRelation r = (IPersistentDataRelation)arg;
			r.Excluded = !r.Excluded;
		}
		
		/// <summary>
		/// Builds the relation menu. Activate and Annotations are always present, and Cut and Paste
		/// are added only when allowed, so the list holds 2 to 4 entries.
		/// </summary>
		void ShowMeasurementMenu(System.Drawing.Point location)
		{

			bool isBAConcurrentPlaybackEnabled = false;
			// With the BA function set to L1andL2, cut and paste are never offered.
			if(templateTypeName == "BA" ||  templateTypeName == "DUALCHBA") {
				BACalculation.SuppFunc currentBAFunction = (BACalculation.SuppFunc)model.SetupParameters["BAFunction"].Value;
				isBAConcurrentPlaybackEnabled = (BACalculation.SuppFunc.L1andL2 == currentBAFunction);
			}

			bool canActivateCut = ! isBAConcurrentPlaybackEnabled && IsMapBased && (CurrentFunction.Relations[inputRelation] != null);
			// Paste needs map mode, a non-empty clipboard, and the same function that was current
			// when Cut was last offered.
			bool canHandlePasteFromClipboard = ! isBAConcurrentPlaybackEnabled && IsMapBased && !form.ClipBoard.Empty && sourceFunction == Function;
			int numberOfDropDownItems = 2; //Activate + Annotations
			if(canActivateCut) ++numberOfDropDownItems;
			if(canHandlePasteFromClipboard) ++numberOfDropDownItems;

			CppDropDownList.DropDownContents dropDownContents = new CppDropDownList.DropDownContents(numberOfDropDownItems);
			dropDownContents.Indentation = null;
			ILocalizationManager lm = model.Localization; 
			int itemIndex = 0;
			dropDownContents.SelectionNames[itemIndex] = lm.GetString("GUI.DropDownList.Activate"); 
			dropDownContents.SelectionObjects[itemIndex++] = new EventHandler(ActivateRelation);
			dropDownContents.SelectionNames[itemIndex] = lm.GetString("GUI.DropDownList.Annotations"); 
			dropDownContents.SelectionObjects[itemIndex++] = new EventHandler(ShowAnnotations);
			if(canActivateCut) {
				// Recorded whenever Cut is offered. This is the value the Paste check above
				// compares against.
				sourceFunction = Function;
				dropDownContents.SelectionNames[itemIndex] = lm.GetString("GUI.DropDownList.Cut"); 
				dropDownContents.SelectionObjects[itemIndex++] = new EventHandler(Cut);
			}
			if(canHandlePasteFromClipboard) {
				dropDownContents.SelectionNames[itemIndex] = lm.GetString("GUI.DropDownList.Paste"); 
				dropDownContents.SelectionObjects[itemIndex++] = new EventHandler(Paste);

			}
			ShowDropDownList(dropDownContents, location, false);

			// 7 equals RoomOverviewControllerEventArgs.OverviewParameter. SelectedItem therefore
			// invokes the chosen handler, and Dispatched_ShowAnnotations uses inputRelation rather
			// than inputSourceReceiver.
			dropdownReason = 7;
		}

		/// <summary>
		/// Adds one panel per source and one per receiver of the current function, at grid
		/// positions parsed from their "column,row" location strings. It sets the undefined text
		/// first so the new panels can use it.
		/// </summary>
		void InitializeOverview()
		{
			undefValueText = model.Localization.GetString("GUI.Undefined");
			overview.UndefinedText = undefValueText;
			toolBarPanel.UndefinedText = undefValueText;

			int row, column;
			//add source and receiver panels to the overview
			foreach(IPersistentDataSource source in CurrentFunction.Sources) {
				ParseLocation(source.Location, out column, out row);
				overview.AddSource(source.Name, column, row, source.HasAnnotations, source.Name);
			}
			foreach(IPersistentDataReceiver receiver in CurrentFunction.Receivers) {
				ParseLocation(receiver.Location, out column, out row);
				overview.AddReceiver(receiver.Name, column, row, receiver.HasAnnotations, receiver.Name, receiver.Source);
			}
		}

		/// <summary>
		/// Splits the location at the comma and parses both fields with the invariant culture, so
		/// the user's locale does not change the result. A missing comma or a non-numeric field
		/// throws.
		/// </summary>
		void ParseLocation(string location, out int row, out int column)
		{
			char[] chars = new char[]{ ',' };
			string[] locationStrings = location.Split(chars);
			column = int.Parse(locationStrings[0], System.Globalization.CultureInfo.InvariantCulture);
			row = int.Parse(locationStrings[1], System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The spectrum and status arrays are flattened relation-major. With five frequencies,
		/// relation index 1 at frequency index 3 reads element 1*5+3 = 8. The relation order comes
		/// from the spectrum parameter's UserObject.
		/// </summary>
		short GetValueAndStatus(string relation, out uint status)
		{
			status = 0;
			if(spectrumParameter!=null && spectrumParameter.UserObject != null && statusParameter != null && spectrumParameter.UserObject is string[]) {

				string[] relations = (string[])spectrumParameter.UserObject;
				int relationIdx = -1;
				for(int i = 0 ; i < relations.Length ; ++i) {
					if(relations[i] == relation) {
						relationIdx = i;
						break;
					}
				}
				int numberOfFrequencies;
				int frequencyIdx = CurrentFrequency(out numberOfFrequencies);

				// short.MinValue marks "no value". Callers test value > short.MinValue before
				// formatting, and status stays 0 in that case.
				if(relationIdx != -1 && frequencyIdx != -1 && statusParameter != null && ! statusParameter.Undefined) {
					status = (uint)((int[])statusParameter.Value)[relationIdx * numberOfFrequencies + frequencyIdx];
					return ((short[])spectrumParameter.Value)[relationIdx * numberOfFrequencies + frequencyIdx];
				}
			}
			return short.MinValue;
		}

		/// <summary>
		/// Same lookup as GetValueAndStatus without the status. It also returns short.MinValue when
		/// the spectrum has one element or fewer.
		/// </summary>
		short GetValue(string relation)
		{
			if(spectrumParameter!=null && spectrumParameter.UserObject != null && spectrumParameter.UserObject is string[]) {

				string[] relations = (string[])spectrumParameter.UserObject;
				int relationIdx = -1;
				for(int i = 0 ; i < relations.Length ; ++i) {
					if(relations[i] == relation) {
						relationIdx = i;
						break;
					}
				}
				int numberOfFrequencies;
				int frequencyIdx = CurrentFrequency(out numberOfFrequencies);
				short[] spectrum = (short[])spectrumParameter.Value; 

				if(spectrum.Length > 1 && relationIdx != -1 && frequencyIdx != -1) {
					return spectrum[relationIdx * numberOfFrequencies + frequencyIdx];
				}
			}

			return short.MinValue;
		}

		/// <summary>
		/// Takes the relation order from the status parameter's own UserObject and returns status 0
		/// when the relation or frequency is not found.
		/// </summary>
		uint GetStatus(string relation)
		{
			if(statusParameter!=null && statusParameter.UserObject != null) {

				string[] relations = (string[])statusParameter.UserObject;
				int relationIdx = -1;
				for(int i = 0 ; i < relations.Length ; ++i) {
					if(relations[i] == relation) {
						relationIdx = i;
						break;
					}
				}
				int numberOfFrequencies;
				int frequencyIdx = CurrentFrequency(out numberOfFrequencies);

				if(relationIdx != -1 && frequencyIdx != -1) {
					return (uint)((int[])statusParameter.Value)[relationIdx * numberOfFrequencies + frequencyIdx];
				}
			}

			return 0;
		}

		/// <summary>
		/// Reacts to a change in one slot. Several cases call UpdateValue or UpdateValueDomain for
		/// other slots, so the order of refreshes below matters.
		/// </summary>
		public override void UpdateValue(int index)
		{
			IParameter param = parameters[index];
			if( param == null) return;

			// Dual-channel mode picks which relation (SxRy or SzRy) feeds the toolbar and which
			// results the labels offer.
			bool isRTDualChEnabled = ChannelUsed.BothChannels == (ChannelUsed)model.SetupParameters["ChannelUsed"].Value;

			// RT templates have no BAFunction setup parameter and always behave as T2
			// (reverberation).
			BACalculation.SuppFunc currentFunction = BACalculation.SuppFunc.T2;
			if("RT" != templateTypeName) {
				currentFunction = (BACalculation.SuppFunc)model.SetupParameters["BAFunction"].Value;
			}

			switch(index) {
				case 0: //relations or relation
					currentStatus = 0;
					CppExternal.StatusCategory statusCategory = CppExternal.StatusCategory.green;
					short value = short.MinValue;
					// T2 values are shown in seconds, and every other function in dB.
					string uom = (BACalculation.SuppFunc.T2 == currentFunction) ? " s" : " dB";

					// The map values are cleared first unless a frequency change (slot 2) asked to
					// keep them for this one pass. The flag is then set again for the next call.
					if(resetValues && IsMapBased) {
						overview.ResetValues();
					}
					// Shares this lock with the list rebuild in UpdateValueDomain(4), so values
					// are not written into a list that is being cleared.
					lock(measurementList) {
						resetValues = true;
						IPersistentDataRelationCollection rs = CurrentFunction.Relations; //implicit loop to limit the number of measurement list invokes
						for(int i = 0, n = rs.Count ; i < n ; ++i) {
							uint status = 0;
							CppExternal.StatusCategory relationStatusCategory = CppExternal.StatusCategory.green;
							short relationValue = short.MinValue;

							IPersistentDataRelation r = rs[i];
							// Relations without data leave both the list and the toolbar untouched
							// here.
							if(r.HasData) {
								relationValue = GetValueAndStatus(r.Name, out status);
								relationStatusCategory = EvaluateRTStatus(status);
								if(!r.Temporary) {
									string strValue = undefValueText;
									// Raw values are hundredths. T2 uses two decimals cut to five
									// characters: 250 gives "2.50" and 12345 gives "123.4". Other
									// functions use NoOfDecimals, so -4567 with one decimal gives
									// "-45.7".
									if(relationValue > short.MinValue) {
										if(Function == BACalculation.SuppFunc.T2.ToString()) { //rt
											float val = ((float)relationValue)/100;
											strValue = val.ToString("f2");
											
											if(strValue.Length > 5) {
												strValue = strValue.Remove(5,strValue.Length-5);
											}
										}
										else {
											string format = "f" + NoOfDecimals.ToString();
											strValue = ((float)relationValue/100).ToString(format);
										}
									}
									// The map shows values only for RT in map mode. The list row
									// is updated in every template.
									if(templateTypeName == "RT" && IsMapBased) {
										overview.SetValue(rs[i].Name, strValue, relationStatusCategory);
									}
									measurementList.SetMeasurementValue(rs[i].Name, strValue + uom, relationStatusCategory, rs[i].Name);
									measurementList.SetMeasurementExcluded(rs[i].Name, rs[i].Excluded || !rs[i].HasData);
								}
								else {
									// Temporary relations are the live measurement and feed the
									// toolbar instead of the list. In dual-channel mode only SxRy
									// (channel 1, or T20/T30) or SzRy (channel 2 variants) is
									// taken.
									bool updateToolbarPanel = false;
									if(isRTDualChEnabled && (BACalculation.SuppFunc.L1andL2 != currentFunction)) {
										switch(currentFunction) {
											case BACalculation.SuppFunc.L1 :
											case BACalculation.SuppFunc.L2 :
											case BACalculation.SuppFunc.B2 :
												switch((ChannelUsed)model.SetupParameters["SelectedChannelParameter"].Value) {
													case ChannelUsed.Channel1 :
														if(rs[i].Name == "SxRy") {
															updateToolbarPanel = true;
														}
														break;
													case ChannelUsed.Channel2 :
														if(rs[i].Name == "SzRy") {
															updateToolbarPanel = true;
														}
														break;
												}
												break;
											case BACalculation.SuppFunc.T2 :
												switch((RTDualOverviewParameter)model.SetupParameters["SelectedRTDualChParameter"].Value) {
													case RTDualOverviewParameter.T20 : 
													case RTDualOverviewParameter.T30 : 
														if(rs[i].Name == "SxRy") {
															updateToolbarPanel = true;
														}
														break;
													case RTDualOverviewParameter.T20Ch2 : 
													case RTDualOverviewParameter.T30Ch2 : 
														if(rs[i].Name == "SzRy") {
															updateToolbarPanel = true;
														}
														break;
												}
												break;
										}

									}
									else {
										updateToolbarPanel = true;
									}

									if(updateToolbarPanel) {
										value = relationValue;
										currentStatus = status;
										statusCategory = relationStatusCategory;
									}
								}
							}
						}
						// Shows the last matching temporary relation's value, or short.MinValue
						// with a green status when none matched.
						toolBarPanel.SetValue(value, statusCategory);
					}
					break;
				case 1 : //view mode;
					// BA templates always show the table and hide the map and its source and
					// receiver buttons.
					if("BA" == templateTypeName || "DUALCHBA" == templateTypeName) {
						measurementList.Visible = true;
						overview.Visible = false;
						toolBarPanel.SRButtons = false;
						return;
					}

					// RT in map mode switches between map and table by ViewMode, showing the
					// scrollbar only with the table. Outside map mode nothing changes here.
					if(IsMapBased) {
						ViewMode viewMode = (ViewMode)param.Value;
						switch(viewMode) {
							case ViewMode.Map : 
								measurementList.Visible = false;
								overview.Visible = true;
								toolBarPanel.SRButtons = true;
								if(viewController.theScrollBar != null) {
									viewController.theScrollBar.Visible = false;
								}
								break;
							case ViewMode.Table : 
								measurementList.Visible = true;
								overview.Visible = false;
								toolBarPanel.SRButtons = false;
								if(viewController.theScrollBar != null) {
									viewController.theScrollBar.Visible = true;
								}
								break;
						}
						toolBarPanel.HideReceiverButton = ! MeasureAllPos;
						return;
					}
					break;
				case 2 : //frequency selector
					// The decimal point in the frequency text is replaced by the current
					// separator, so "31.5" becomes "31,5" when the separator is a comma.
					if(param.Undefined) {
						toolBarPanel.FrequencySelector.Text = undefValueText;
					}
					else {
						toolBarPanel.FrequencySelector.Text = param.Text().Replace(".", separator);
					}
					// Keeps the map values through the slot 0 refresh that follows.
					resetValues = false;
					UpdateValue(0);
					break;
				case 3 : //mapbased
					// RT map mode reapplies the view mode and source/receiver/measurement
					// prefixes. Leaving map mode forces the table and empties it.
					if(templateTypeName == "RT") {
						if(IsMapBased) {
							UpdateValue(1);
							GetSourceReceiverPrefixes(model.Localization);
							overview.SetPrefixes(sourcePrefix, receiverPrefix, measurementPrefix);
						}
						else {
							measurementList.Visible = true;
							if(viewController.theScrollBar != null) {
								viewController.theScrollBar.Visible = true;
							}
							overview.Visible = false;
							toolBarPanel.SRButtons = false;
							measurementList.Clear();
						}
						return;
					}
					else if(isConnected) {
						UpdateValueDomain(4);
						UpdateValue(4);
					}
					break;
				case 4 : //relation selector
					if(!param.Undefined) {
						if(IsMapBased) {
							// In BA map mode the selector's name must contain the current function
							// name. RT always takes it.
							if(param.Name.IndexOf(Function) >= 0 || templateTypeName == "RT") {
								// Splits the selected relation into source and receiver parts and
								// highlights both on the map.
								string relation = GetSourceReceiverNames(param.ValueString, out sourcePrefix, out receiverPrefix);
								overview.ActivateSource(sourcePrefix);
								overview.ActivateReceiver(receiverPrefix);

								if(param.ValueString != "") {
									measurementList.SetCurrentMeasurement(relation, true);
								}
							}
						}
						else {
							if(param.ValueString != "") {
								// The placeholder names SxRy and SzRy are shown in the list under
								// their stored measurement name.
								string relation = ((param.ValueString == "SxRy" || param.ValueString == "SzRy") && CurrentFunction != null && CurrentFunction.Relations.Count > 0) ? CurrentFunction.Relations[param.ValueString].MeasurementName : param.ValueString;
								measurementList.SetCurrentMeasurement(relation, true);
							}
						}
					}
					break;
				case 5 : 
				case 12:
					// Only for T2. "Ch2" is stripped from the chosen result, so T30Ch2 binds
					// T30RelationSpectrum and T30RelationStatus before the values are refreshed.
					if(BACalculation.SuppFunc.T2 == currentFunction) {
						string rtResult = param.Value.ToString().Replace("Ch2", "");
						spectrumParameter = GetParameter(rtResult + "RelationSpectrum");
						statusParameter = GetParameter(rtResult + "RelationStatus");
						toolBarPanel.ParameterLabel.Text = param.Text();
						UpdateValue(0);
					}
					break;
				case 6 : //separator
					// Also rewrites the frequency text with the new separator, or the undefined
					// text when no frequency is set.
					separator = parameters[index].ValueString;
					IParameter param2 = GetParameter("FrequencySelector");
					if(param2.Undefined) {
						toolBarPanel.FrequencySelector.Text = undefValueText;
						break;
					}
					toolBarPanel.FrequencySelector.Text = param2.Text().Replace(".", separator);
					break;
				case 7 :
					// RT map mode only. The map is rebuilt on the form thread, because the change
					// can arrive from another thread.
					if(templateTypeName == "RT" && IsMapBased) {
						bool measureAllPos = (MeasAllPos)parameters[index].Value == MeasAllPos.on;
						overview.MeasureAllPositions = measureAllPos;
						// Controller commands from PC doesn't update the GUI buttons -> to make "m"-key remote work
						toolBarPanel.HideReceiverButton = !measureAllPos;

						if(form.InvokeRequired) {
							form.Invoke(new DelegateInitializeOverview(InitializeOverviewDelegate));
						}
						else {
							InitializeOverviewDelegate();
						}

					}
					break;
				case 8 :
					if(templateTypeName == "RT" && IsMapBased) {
						if(index == 8) {
							// The positions-per-source count is given to the map before it is
							// rebuilt, so the rebuild uses the new count.
							overview.NoPositionsPerSource = parameters[index].ValueInt32;
						}

						if(form.InvokeRequired) {
							form.Invoke(new DelegateInitializeOverview(InitializeOverviewDelegate));
						}
						else {
							InitializeOverviewDelegate();
						}
					}
					break;
				case 9 :
					// All label handlers and both AfterChange hooks are removed first, so after
					// the switch exactly one label handler is attached. Removing a handler that
					// was not attached has no effect.
					if(parameters[3] != null) parameters[3].AfterChange -= Parameter_AfterChange;
					if(parameters[4] != null) parameters[4].AfterChange -= Parameter_AfterChange;
					toolBarPanel.ParameterLabel.Click -= RTOverviewParameterLabel_Click;
					toolBarPanel.ParameterLabel.Click -= LevelOverviewParameterLabel_Click;
					toolBarPanel.ParameterLabel.Click -= ChannelParameterLabel_Click;
					toolBarPanel.ParameterLabel.Click -= RTDualOverviewParameterLabel_Click;
					currentFunction = (BACalculation.SuppFunc)param.Value;
					switch(currentFunction) {
						case BACalculation.SuppFunc.L1 :
						case BACalculation.SuppFunc.L2 :
						case BACalculation.SuppFunc.L1andL2 :
							// Level functions use LevelPlannedMeas and T2 uses ReverbPlannedMeas
							// in slot 3. The selector in slot 4 is whatever
							// GetRelationSelectorParameter returns.
							parameterNames[3] = "LevelPlannedMeas";
							break;
						case BACalculation.SuppFunc.T2 :
							parameterNames[3] = "ReverbPlannedMeas";
							break;
					}
					parameters[3] = GetParameter(parameterNames[3]);
					parameterNames[4] = GetRelationSelectorParameter().Name;
					parameters[4] = GetParameter(parameterNames[4]);
					// Runs slot 3 before the AfterChange hooks are re-added, which rebuilds the
					// list for the new function when connected.
					UpdateValue(3);

					parameters[3].AfterChange += Parameter_AfterChange;
					parameters[4].AfterChange += Parameter_AfterChange;

					// T2 takes its spectrum from the dual (slot 12) or single (slot 5) result
					// choice. L1andL2 takes it from the level choice in slot 10.
					if(BACalculation.SuppFunc.T2 == currentFunction) {
						toolBarPanel.ParameterLabelIsVisible = true;
						toolBarPanel.UnitText = "s";
						if(isRTDualChEnabled) {
							toolBarPanel.ParameterLabel.Click += RTDualOverviewParameterLabel_Click;
							UpdateValue(12);
						}
						else {
							toolBarPanel.ParameterLabel.Click += RTOverviewParameterLabel_Click;
							UpdateValue(5);
						}
					}
					else if(currentFunction == BACalculation.SuppFunc.L1andL2) {
						toolBarPanel.ParameterLabelIsVisible = true;
						toolBarPanel.UnitText = "dB";
						toolBarPanel.ParameterLabel.Click += LevelOverviewParameterLabel_Click;
						UpdateValue(10);
					}
					else {
						// Single level functions show the label only in dual-channel mode, with
						// the channel choice from slot 11, and bind for example L1RelationSpectrum
						// directly.
						if(isRTDualChEnabled) {
							toolBarPanel.ParameterLabelIsVisible = true;
							toolBarPanel.ParameterLabel.Click += ChannelParameterLabel_Click;
							if(parameters[11] != null) {
								toolBarPanel.ParameterLabel.Text = parameters[11].Text();
							}
						}
						else {
							toolBarPanel.ParameterLabelIsVisible = false;
						}
						toolBarPanel.UnitText = "dB";
						spectrumParameter = GetParameter(currentFunction.ToString() + "RelationSpectrum");
						statusParameter = GetParameter(currentFunction.ToString() + "RelationStatus");
						UpdateValue(0);
					}
					break;
				case 10 : 
					// Only in L1andL2 mode. The chosen level function names the spectrum and
					// status parameters, and the list is rebuilt before values are refreshed.
					if(BACalculation.SuppFunc.L1andL2 == currentFunction) {
						BACalculation.SuppFunc levelFunction = (BACalculation.SuppFunc)param.Value;
						spectrumParameter = GetParameter(levelFunction.ToString() + "RelationSpectrum");
						statusParameter = GetParameter(levelFunction.ToString() + "RelationStatus");
						toolBarPanel.ParameterLabel.Text = param.Text();
						UpdateValueDomain(4);
						UpdateValue(0);
					}
					break;
				case 11 :
					// The channel label applies to dual-channel single-level functions, not to
					// L1andL2 or T2.
					if(isRTDualChEnabled && (BACalculation.SuppFunc.L1andL2 != currentFunction) &&  (BACalculation.SuppFunc.T2 != currentFunction)) {
						toolBarPanel.ParameterLabel.Text = param.Text();
						UpdateValue(0);
					}
					break;
			}
		}

		/// <summary>
		/// Rebuild order matters: clear the panels, re-add them, reselect the current relation,
		/// then refill the values.
		/// </summary>
		void InitializeOverviewDelegate()
		{
			overview.Clear();
			InitializeOverview();
			UpdateValue(4);
			UpdateValue(0);
		}

		/// <summary>
		/// Splits a relation name at its first 'R', so "S2R5" gives "S2" and "R5". An empty
		/// relation gives empty parts. The SxRy and SzRy placeholders are first mapped to their
		/// measurement name.
		/// </summary>
		internal string GetSourceReceiverNames(string relation, out string sourceName, out string receiverName)
		{
			string relationName = relation;
			if(relation == "") {
				sourceName = "";
				receiverName = "";
			}
			else {
				relationName = ((relation == "SxRy" || relation == "SzRy") && CurrentFunction != null && CurrentFunction.Relations.Count > 0) ? CurrentFunction.Relations[relation].MeasurementName : relation;

				sourceName = relationName.Substring(0, relation.IndexOf('R'));
				receiverName = relationName.Substring(relation.IndexOf('R'));
			}
			return relationName;
		}

		/// <summary>
		/// Reacts to a change in a slot's allowed values. Slot 2 only redraws the frequency text,
		/// and slot 4 rebuilds the measurement list.
		/// </summary>
		public override void UpdateValueDomain(int index)
		{
			IParameter param = parameters[index];
			if(param == null) {
				return;
			}
			switch (index)
			{				
				case 2:
					UpdateValue(2);
					break;
				case 4 :
					int count = param.ValueDomain.List.Count;
					
					// The click handler is detached during the rebuild and attached once
					// afterwards, so repeated rebuilds leave exactly one subscription.
					measurementList.MeasurementClick -= measurementList_MeasurementClick;

					lock(measurementList) {
						measurementList.Clear();
						for(int i = 0 ; i < count ; ++i) {
							string relation = (string)param.ValueDomain.List[i].Value;
							// Empty entries in the selector's list are skipped, but they still
							// count toward the enabled test below.
							if(relation != "")	{
								IPersistentDataRelation r = CurrentFunction.Relations[relation];
								string strValue = undefValueText;
								string uom = (Function == BACalculation.SuppFunc.T2.ToString()) ? " s" : " dB";
								// A stored relation is listed with its value and status. A
								// temporary one is listed only in table mode, under its
								// measurement name. A name without a relation gets a placeholder
								// marked excluded, with no annotations.
								if(r!=null) {
									CppExternal.StatusCategory statusCategory = CppExternal.StatusCategory.green;
									if( ! r.Temporary) {
										uint status = 0;
										if(r.HasData) {
											short value = GetValueAndStatus(r.Name, out status);
											if(value > short.MinValue) {
												if(Function == BACalculation.SuppFunc.T2.ToString()) {
													float val = ((float)value)/100;
													strValue = val.ToString("f2");

													if(strValue.Length > 5) {
														strValue = strValue.Remove(5,strValue.Length-5);
													}
												}
												else {
													string format = "f" + NoOfDecimals.ToString();
													strValue = ((float)value/100).ToString(format);
												}
											}
											statusCategory = EvaluateRTStatus(status);
										}
										measurementList.AddMeasurement(relation, 
											LocalSourceReceiverName(relation), 
											strValue + uom,
											statusCategory, 
											r.HasAnnotations, true, r.Excluded || !r.HasData,
											r.Name);
									}
									else if(!IsMapBased){
										measurementList.AddMeasurement(r.MeasurementName, 
											LocalSourceReceiverName(r.MeasurementName), 
											strValue + uom,
											statusCategory, 
											false, true, r.Excluded || !r.HasData,
											r.Name);
									}
								}
								else {
									measurementList.AddMeasurement(relation, 
										LocalSourceReceiverName(relation), 
										strValue + uom,
										CppExternal.StatusCategory.green, 
										false, false, true, relation);
								}
							}
						}
					}
					// The list is enabled only when the selector offers at least one value.
					measurementList.Enabled = count > 0;
					measurementList.MeasurementClick += measurementList_MeasurementClick;
					break;
				case 3:
					break;
			}
		}

		/// <summary>
		/// True when the MeasAllPos parameter is on. It is read fresh on each call.
		/// </summary>
		bool MeasureAllPos {
			get {
				return (MeasAllPos)GetParameter("MeasAllPos").Value == MeasAllPos.on;
			}
		}

		/// <summary>
		/// Resolves the working project's function named by Function, or null when no project is
		/// loaded.
		/// </summary>
		IPersistentDataFunction CurrentFunction {
			get {
				IPersistentDataFunctionProject project = (IPersistentDataFunctionProject)GetParameter("WorkingProject").Value;
				if(project != null) {
					return project.Functions[Function];
				}
				return null;
			}
		}

		/// <summary>
		/// The map passes the relation name as sender. It is stored before dispatching so the menu
		/// actions can use it.
		/// </summary>
		void overview_RelationClick(object sender, EventArgs e)
		{
			inputRelation = (string)sender;
			form.Dispatcher.PutCallback(Dispatched_overview_RelationClick, e);
		}

		void Dispatched_overview_RelationClick(object e)
		{
			// The mouse coordinates become the menu position.
			int x = ((MouseEventArgs)e).X;
			int y = ((MouseEventArgs)e).Y;
			
			ShowMeasurementMenu(new System.Drawing.Point(x, y));
		}

		/// <summary>
		/// The smiley's parent panel text is the relation name. The header uses the localized name
		/// of the parameter selected in SelectedOverviewParameter.
		/// </summary>
		void RelationSmiley_Click(object sender, EventArgs e)
		{
			uint status = 0;
			CppPanel p = (CppPanel)((CppControl)sender).Parent;
			string label = p.Text;
			short value = GetValueAndStatus(label, out status);

			IParameter param = GetParameter("SelectedOverviewParameter");
			string paramName = param.ValueString;
			param = GetParameter(paramName);
			string header = SmileyHeader(param.LocalName, "");

			ShowMeasStatusPanel((CppControl)sender, status, header, true);

		}

		void ShowDetails(object sender, EventArgs e)
		{
			CloseAll();
		}

		/// <summary>
		/// Requests the clicked relation through the relation selector parameter via the
		/// dispatcher.
		/// </summary>
		void ActivateRelation(object sender, EventArgs e)
		{
			CloseAll();
			IParameter param = GetRelationSelectorParameter();
			form.Dispatcher.PutParameter(param, inputRelation);
		}

		void AddSourceButton_Click(object sender, EventArgs e)
		{
			((CppControl)sender).IsActive = true;

			// In setup-locked mode only an information box is shown and no command is sent.
			if(model.SetupParameters["SetupLockedMode"].ValueBoolean) {
				ShowMessageBox(model.Localization.GetString("GUI.General.LockSetupInfo"), PopUpSeverity.Information);
				return;
			}

			form.Dispatcher.PutCommand("AddSource");

		}

		void AddReceiverButton_Click(object sender, EventArgs e)
		{
			((CppControl)sender).IsActive = true;

			if(model.SetupParameters["SetupLockedMode"].ValueBoolean) {
				ShowMessageBox(model.Localization.GetString("GUI.General.LockSetupInfo"), PopUpSeverity.Information);
				return;
			}

			form.Dispatcher.PutCommand("AddReceiver");

		}

		void ChannelParameterLabel_Click(object sender, EventArgs e)
		{
			// Each label handler stores its reason so SelectedItem knows which slot receives the
			// chosen enum value.
			dropdownReason = RoomOverviewControllerEventArgs.ChannelParameter;
			HandleEnumSetup(((CppControl)sender).GlobalLocation, model.SetupParameters["SelectedChannelParameter"], true);
		}

		void LevelOverviewParameterLabel_Click(object sender, EventArgs e)
		{
			dropdownReason = RoomOverviewControllerEventArgs.LevelOverviewParameter;
			HandleEnumSetup(((CppControl)sender).GlobalLocation, model.SetupParameters["SelectedLevelParameter"], true);
		}

		void RTOverviewParameterLabel_Click(object sender, EventArgs e)
		{
			dropdownReason = RoomOverviewControllerEventArgs.RTOverviewParameter;
			HandleEnumSetup(((CppControl)sender).GlobalLocation, model.SetupParameters["SelectedOverviewParameter"], true);
		}

		void RTDualOverviewParameterLabel_Click(object sender, EventArgs e)
		{
			dropdownReason = RoomOverviewControllerEventArgs.RTDualOverviewParameter;
			HandleEnumSetup(((CppControl)sender).GlobalLocation, model.SetupParameters["SelectedRTDualChParameter"], true);
		}

		void PreviousFrequencyButton_Click(object sender, EventArgs e)
		{
			((CppControl)sender).IsActive = true;

			form.Dispatcher.PutCommand("PreviousFrequency");
		}

		void FrequencySelector_Click(object sender, EventArgs e)
		{
			((CppControl)sender).IsActive = true;

			Point location;
			Point clickLocation = toolBarPanel.FrequencySelector.GlobalLocation;
			// The enum drop-down opens at the right edge of the frequency selector, level with its
			// top.
			location = new Point(clickLocation.X + toolBarPanel.FrequencySelector.Width, toolBarPanel.FrequencySelector.GlobalLocation.Y);
			dropdownReason = RoomOverviewControllerEventArgs.FrequencySelector;
			HandleEnumSetup(location, GetParameter("FrequencySelector"), true);
		}

		void NextFrequencyButton_Click(object sender, EventArgs e)
		{
			((CppControl)sender).IsActive = true;

			form.Dispatcher.PutCommand("NextFrequency");
		}

		void CurrentSmiley_Click(object sender, EventArgs e)
		{
			((CppControl)sender).IsActive = true;

			// Uses currentStatus, the status saved by the last slot 0 refresh, rather than
			// querying again.
			string paramName = NameOfParameter();
			string header = SmileyHeader(paramName, "");

			ShowMeasStatusPanel((CppControl)sender, currentStatus, header, true);
		}

		void overview_SourceReceiverClick(object sender, EventArgs e)
		{
			// The sender is a node name, looked up first among sources and then among receivers.
			CppRoomOverview.ClickParts physicalPos = ((CppRoomOverview.ClickEventArgs)e).Part;
			inputSourceReceiver = CurrentFunction.Sources[(string)sender];
			if(inputSourceReceiver == null) {
				inputSourceReceiver = CurrentFunction.Receivers[(string)sender];
			}

			// A click on the annotation mark opens annotations directly, and any other part opens
			// the node menu at that panel.
			if(physicalPos == CppRoomOverview.ClickParts.Annotation) {
				DoShowAnnotations(inputSourceReceiver);
				return;
			}

			if(inputSourceReceiver is IPersistentDataSource) {
				CppControl s = overview.GetSource(inputSourceReceiver.Name);
				ShowMenu(s.GlobalLocation);
			}
			else {
				CppControl r = overview.GetReceiver(inputSourceReceiver.Name);
				ShowMenu(r.GlobalLocation);
			}
		}

		/// <summary>
		/// Move is offered only while the map is visible. Delete is offered only for the last
		/// source or receiver, and only when there are two or more: with sources S1, S2 and S3,
		/// only S3 can be deleted.
		/// </summary>
		void ShowMenu(Point location)
		{
			int dropDownListSize = 2;
			if(overview.Visible) {
				++dropDownListSize;
			}

			bool canDelete = false;
			IPersistentDataSource s = inputSourceReceiver as IPersistentDataSource;
			IPersistentDataReceiver r = inputSourceReceiver as IPersistentDataReceiver;
			if((s != null) && (CurrentFunction.Sources.Count > 1) && (CurrentFunction.Sources[CurrentFunction.Sources.Count-1] == s)) {
				canDelete = true;
			}
			else if((r != null) && (CurrentFunction.Receivers.Count > 1) && (CurrentFunction.Receivers[CurrentFunction.Receivers.Count-1] == r)) {
				canDelete = true;
			}
			if(canDelete) {
				++dropDownListSize;
			}
			
			CppDropDownList.DropDownContents menuContents = new CppDropDownList.DropDownContents(dropDownListSize);
			menuContents.Indentation = null;
			
			//set the menu items
			ILocalizationManager lm = model.Localization; 
			
			int index = 0;
			if(overview.Visible) {
				menuContents.SelectionNames[index] = lm.GetString("GUI.DropDownList.Move"); 
				menuContents.SelectionObjects[index++] = new EventHandler(Move);
			}
			menuContents.SelectionNames[index] = lm.GetString("GUI.DropDownList.Activate"); 
			menuContents.SelectionObjects[index++] = new EventHandler(Activate);
			menuContents.SelectionNames[index] = lm.GetString("GUI.DropDownList.Annotations"); 
			menuContents.SelectionObjects[index++] = new EventHandler(ShowAnnotations);
			if(canDelete) {
				menuContents.SelectionNames[index] = lm.GetString("GUI.DropDownList.Delete"); 
				menuContents.SelectionObjects[index++] = new EventHandler(Delete);
			}
			
			ShowDropDownList(menuContents, location, false);
			
			// The Measurement reason makes SelectedItem invoke the chosen handler and makes
			// ShowAnnotations use inputSourceReceiver.
			dropdownReason = RoomOverviewControllerEventArgs.Measurement;
		}

		/// <summary>
		/// Returns the localized name of the result shown. For T2 it is the selected RT result,
		/// with "Ch2" stripped in dual mode; for L1andL2 it is Leq or Leq-Ch2 by the level choice;
		/// otherwise it is Leq. Unknown template types throw.
		/// </summary>
		protected override string NameOfParameter()
		{
			string paramName;
			BACalculation.SuppFunc currentFunction;
			switch(model.TemplateModel.TemplateTypeName) {
				case "BA" : 
				case "DUALCHBA" : 
					currentFunction = (BACalculation.SuppFunc)model.SetupParameters["BAFunction"].Value;
					break;
				case "RT" : 
					currentFunction = BACalculation.SuppFunc.T2;
					break;
				default : 
					throw new InvalidOperationException("Illegal call from " + model.TemplateModel.TemplateTypeName);
			}

			if( currentFunction == BACalculation.SuppFunc.T2 ) {
				bool isRTDualChEnabled = ChannelUsed.BothChannels == (ChannelUsed)model.SetupParameters["ChannelUsed"].Value;
				if(isRTDualChEnabled) {
					paramName = GetParameter("SelectedRTDualChParameter").Value.ToString().Replace("Ch2", "");
				}
				else {
					paramName = GetParameter("SelectedOverviewParameter").Value.ToString();
				}
				paramName = GetParameter(paramName).LocalName;
			}
			else if(currentFunction == BACalculation.SuppFunc.L1andL2) {
				IParameter levelChannelParameter = model.SetupParameters["SelectedLevelParameter"];
				if((BACalculation.SuppFunc)levelChannelParameter.Value == BACalculation.SuppFunc.L1) {
					paramName = model.OutputParameters["Leq"].LocalName;
				}
				else {
					paramName = model.OutputParameters["Leq-Ch2"].LocalName;
				}
			}
			else {
				paramName = model.OutputParameters["Leq"].LocalName;
			}
			return paramName;
		}

		protected override void SelectedItem(bool ok)
		{
			// The base handling runs first. Nothing here happens when the selection is cancelled.
			base.SelectedItem(ok);
			if(ok) {
				RoomOverviewControllerEventArgs args = new RoomOverviewControllerEventArgs();
				args.dropdownReason = dropdownReason;
				switch(dropdownReason) {
					// Menu reasons invoke the stored EventHandler with args carrying the reason,
					// which the annotation path reads.
					case RoomOverviewControllerEventArgs.Measurement :
						if(dropDownSelectedObject != null) {
							((EventHandler)dropDownSelectedObject).Invoke(this, args);
						}
						return;
					case RoomOverviewControllerEventArgs.OverviewParameter :
						if(dropDownSelectedObject != null) {
							((EventHandler)dropDownSelectedObject).Invoke(this, args);
						}
						return;
					// Enum reasons send the chosen value to the matching slot (5, 10, 11 or 12)
					// through the dispatcher, then close the drop-down.
					case RoomOverviewControllerEventArgs.RTOverviewParameter :
						if(dropDownSelectedItem != null) {
							RTSingOverviewParameter result = (RTSingOverviewParameter)dropDownSelectedObject;
							form.Dispatcher.PutParameter(parameters[5], result);
						}
						Closed();
						return;
					case RoomOverviewControllerEventArgs.LevelOverviewParameter :
						if(dropDownSelectedItem != null) {
							BACalculation.SuppFunc result = (BACalculation.SuppFunc)dropDownSelectedObject;
							form.Dispatcher.PutParameter(parameters[10], result);
						}
						Closed();
						return;
					case RoomOverviewControllerEventArgs.ChannelParameter :
						if(dropDownSelectedItem != null) {
							ChannelUsed result = (ChannelUsed)dropDownSelectedObject;
							form.Dispatcher.PutParameter(parameters[11], result);
						}
						Closed();
						return;
					case RoomOverviewControllerEventArgs.RTDualOverviewParameter :
						if(dropDownSelectedItem != null) {
							RTDualOverviewParameter result = (RTDualOverviewParameter)dropDownSelectedObject;
							form.Dispatcher.PutParameter(parameters[12], result);
						}
						Closed();
						return;
					default : 
						Closed();
						return;
				}
			}

		}

		void Activate(object sender, EventArgs e)
		{
			form.Dispatcher.PutCallback(Dispatched_Activate, e);
		}
		
		/// <summary>
		/// Builds a relation name from the clicked node and current selection and puts it into the
		/// relation selector.
		/// </summary>
		void Dispatched_Activate(object e)
		{
			CloseAll();
			IParameter relationSelector = GetRelationSelectorParameter();
			string relationSelectorValueString = relationSelector.ValueString;
			string sourceName, receiverName;
			GetSourceReceiverNames(relationSelectorValueString, out sourceName, out receiverName);

			if(inputSourceReceiver is IPersistentDataSource) {
				// Without measure-all-positions, a source activates the first listed relation
				// containing its name, for example "S2R1" for S2.
				if(!MeasureAllPos) {
					IValueDomainExplicitList vd = (IValueDomainExplicitList)relationSelector.ValueDomain.Elements[0];
					for(int i = 0 ; i < vd.ListValues.Length ; ++i) {
						if(((string)vd.ListValues[i]).IndexOf(inputSourceReceiver.Name) != -1) {
							form.Dispatcher.PutParameter(relationSelector, (string)vd.ListValues[i]);
							return;
						}
					}
				}
				else {
					// With measure-all-positions, the current receiver is kept: with S1R2
					// selected, clicking S3 requests S3R2.
					form.Dispatcher.PutParameter(relationSelector, inputSourceReceiver.Name + receiverName);
				}
			}
			else {
				if(!MeasureAllPos) {
					// A receiver pairs with its owning source without measure-all-positions (R3 of
					// S1 gives "S1R3"), or with the currently selected source otherwise.
					form.Dispatcher.PutParameter(relationSelector, ((IPersistentDataReceiver)inputSourceReceiver).Source + inputSourceReceiver.Name);
				}
				else {
					form.Dispatcher.PutParameter(relationSelector, sourceName + inputSourceReceiver.Name);
				}
			}
		}

		/// <summary>
		/// Opens the move panel as a modal control with a status message. The new position is
		/// applied when the panel closes.
		/// </summary>
		void Move(object sender, EventArgs e)
		{
			CloseAll();
			form.OnStatusMessageBegin(model.Localization.GetString("GUI.ReverberationTime.MoveMessage"));

			overview.MovePanel.Visible = true;
			overview.MovePanel.Initialize();
			form.AddModalControl(overview.MovePanel);
			overview.MovePanel.Closing += MovePanelClosed;
		}

		protected virtual void MovePanelClosed(bool ok)
		{
			if(ok) {
				int x, y, column, row;

				Point clickLocation = overview.MovePanel.ClickLocation;
				x = clickLocation.X;
				y = clickLocation.Y;

				// Pixels become grid cells. If ColumnWidth were 20, x = 150 gives column 7, offset
				// by the parent's column. Columns past 12 are stored as 12. Rows are offset by the
				// parent's row plus 2.
				column = x / CppControlStyle.ColumnWidth; 
				column = column > 12  ? 12 : column + ((CppControl)parent).Column;
				row = y / CppControlStyle.LineHeight + ((CppControl)parent).Row + 2;

				// Writes the new "column,row" location to the node, in the format ParseLocation
				// reads.
				inputSourceReceiver.Location = column.ToString() + "," + row.ToString();
			}
			form.OnStatusMessageEnd(null);
			// The Closing handler is removed so the next Move attaches it exactly once. The status
			// message and modal control are cleared whether or not the move was confirmed.
			overview.MovePanel.Closing -= MovePanelClosed;
			overview.MovePanel.Visible = false;
			form.RemoveModalControl(overview.MovePanel);
		}

		void ShowAnnotations(object sender, EventArgs e)
		{
			form.Dispatcher.PutCallback(Dispatched_ShowAnnotations, e);
		}
		
		void Dispatched_ShowAnnotations(object e)
		{
			CloseAll();
			
			// The reason decides the target: a node for the node menu, or a relation name for the
			// relation menu.
			switch(((RoomOverviewControllerEventArgs)e).dropdownReason) {
				case RoomOverviewControllerEventArgs.Measurement :
					DoShowAnnotations(inputSourceReceiver);
					break;
				case RoomOverviewControllerEventArgs.OverviewParameter :
					DoShowAnnotations(inputRelation);
					break;
			}
		}

		/// <summary>
		/// Accepts either a source/receiver node or a relation name. A missing relation is created
		/// empty first, so annotations have something to attach to.
		/// </summary>
		void DoShowAnnotations(object container)
		{
			AnnotationPageEnterEventArgs evtargs = new AnnotationPageEnterEventArgs();
			
			if(container is IPersistentDataSourceReceiverNode) {
				evtargs.container = (IPersistentDataSourceReceiverNode)container; 
			}
			else {
				string relation = (string)container;
				IPersistentDataRelation r = CurrentFunction.Relations[relation];
				if(r == null) {
					r = CurrentFunction.CreateRelationBegin(relation);
					r.MeasurementName = relation;
					r.CreateRelationEnd();
				}
				evtargs.container = r; 
			}

			evtargs.ExitPreviousPage = false;

			applicationController.EnterAnnotationsPage(evtargs);
		}

		void Delete(object sender, EventArgs e)
		{
			CloseAll();
			// Deletion is refused while any relation whose name contains the node's name has data.
			foreach(IPersistentDataRelation r in CurrentFunction.Relations) {
				if(r.Name.IndexOf(inputSourceReceiver.Name) != -1 && r.HasData) {
					ShowMessageBox(model.Localization.GetString("GUI.Explorer.DeleteDenied"), PopUpButtons.YesAndNo, PopUpSeverity.Error, null);
					return;
				}
			}
			// With measure-all-positions only the clicked node is deleted. Otherwise the owning
			// source and all its receivers go, and the confirmation lists them, for example "R1,
			// R2, S1".
			if(MeasureAllPos) {
				ShowMessageBox(String.Format(model.Localization.GetString("GUI.Explorer.DeleteConfirm"), 
					LocalSourceReceiverName(inputSourceReceiver.Name)), PopUpButtons.YesAndNo, PopUpSeverity.Error, OnDelAnswered);
			}
			else {
				string names = String.Empty;
				
				IPersistentDataSource source = inputSourceReceiver as IPersistentDataSource;
				if(source == null) {
					source = CurrentFunction.Sources[((IPersistentDataReceiver)inputSourceReceiver).Source];
				}
				for(int i = 0 ; i < CurrentFunction.Receivers.Count ; ++i) {
					if(CurrentFunction.Receivers[i].Source == source.Name) {
						names += LocalSourceReceiverName(CurrentFunction.Receivers[i].Name) + ", ";
					}
				}
				names += LocalSourceReceiverName(source.Name);
				ShowMessageBox(String.Format(model.Localization.GetString("GUI.Explorer.DeleteConfirm"), 
					names), PopUpButtons.YesAndNo, PopUpSeverity.Error, OnDelAnswered);
			}
		}

		void OnDelAnswered(PopUpAnswer answer)
		{
			if(answer == PopUpAnswer.Yes) {
				if(MeasureAllPos) {
					inputSourceReceiver.Delete();
				}
				else {
					IPersistentDataSource source = inputSourceReceiver as IPersistentDataSource;
					if(source == null) {
						source = CurrentFunction.Sources[((IPersistentDataReceiver)inputSourceReceiver).Source];
					}
					// The index is stepped back after each deletion so the receiver that moves
					// into slot i is checked too. The source is deleted only after its receivers.
					for(int i = 0 ; i < CurrentFunction.Receivers.Count ; ++i) {
						if(CurrentFunction.Receivers[i].Source == source.Name) {
							CurrentFunction.Receivers[i].Delete();
							--i;
						}
					}
					source.Delete();
				}
			}
		}

		/// <summary>
		/// Cuts the selected relation of the current function onto the form clipboard, together
		/// with its project.
		/// </summary>
		void Cut(object sender, EventArgs e)
		{
			CloseAll();
			IPersistentDataFunctionProject project = (IPersistentDataFunctionProject)GetParameter("WorkingProject").Value;
			form.ClipBoard.Cut(project.Functions[Function].Relations[inputRelation], project);
		}

		void Paste(object sender, EventArgs e)
		{
			CloseAll();
			IPersistentDataRelation targetRelation = CurrentFunction.Relations[inputRelation];
			// Pasting a relation over a target that already has data or annotations asks for
			// confirmation first. Otherwise the paste is dispatched directly.
			if(form.ClipBoard.Top is IPersistentDataRelation && targetRelation != null) {
				if(targetRelation.HasData || targetRelation.HasAnnotations) {
					ShowMessageBox(String.Format(model.Localization.GetString("GUI.Explorer.PasteConfirm"), 
						LocalSourceReceiverName(inputRelation)), PopUpButtons.YesAndNo, PopUpSeverity.Error, OnPasteAnswered);
					return;
				}
			}
			form.Dispatcher.PutCallback(DispatchedPaste, inputRelation, true, false);
		}

		void OnPasteAnswered(PopUpAnswer answer)
		{
			if(answer == PopUpAnswer.Yes) {
				form.Dispatcher.PutCallback(DispatchedPaste, inputRelation, true, false);
			}
		}

		void DispatchedPaste(object arg)
		{
			string errorMessage = null;
			bool paste_successful = true;
			try {
				IPersistentDataRelation r = CurrentFunction.Relations[inputRelation];

				// An annotation pasted onto a relation that does not exist yet creates that
				// relation first. Other content goes to the relation, or to the bare name when
				// none exists.
				if(form.ClipBoard.Top is IPersistentDataAnnotation && r == null) {
					if(r == null) {
						r = CurrentFunction.CreateRelationBegin(inputRelation);
						r.MeasurementName = inputRelation;
						r.CreateRelationEnd();
					}
				}

				form.ClipBoard.Paste(r == null ? (object)inputRelation : r, model.Localization);
			}
			catch(Exception e) {
				paste_successful = false;
				errorMessage = e.Message;
			}
			finally 
			{
				if ( ! paste_successful) {
					ShowMessageBox(errorMessage, PopUpButtons.YesAndNo, PopUpSeverity.Error, null);
				}
				form.ClipBoard.Clear();
			}
		}

		delegate void DelegateInitializeOverview();

		delegate void DelegateInvokePD_changed(PersistentDataObjectType objectType, object changedObject, object eventType, string oldFullPath, object userObject, SourceReceiverInfo sourceReceiverInfo, RelationInfo relationInfo);
		void InvokePD_changed(PersistentDataObjectType objectType, object changedObject, object eventType, string oldFullPath, object userObject, SourceReceiverInfo sourceReceiverInfo, RelationInfo relationInfo)
		{
			pd_changedDoIt(objectType, changedObject, eventType, oldFullPath, userObject, sourceReceiverInfo, relationInfo);
		}
		/// <summary>
		/// Copies the changed node's or relation's fields into value structs on the raising thread,
		/// then applies them on the form thread, invoking it when needed.
		/// </summary>
		protected void PersistentData_Changed(PersistentDataObjectType objectType, object changedObject, object eventType, string oldFullPath, object userObject)
		{
			IPersistentDataSourceReceiverNode sr = changedObject as IPersistentDataSourceReceiverNode;
			SourceReceiverInfo sourceReceiverInfo = new SourceReceiverInfo();
			if(sr != null) {
				sourceReceiverInfo = new SourceReceiverInfo(
					sr.Name,
					sr.Location,
					sr.HasAnnotations,
					sr.Temporary);
				if(sr is IPersistentDataReceiver) {
					sourceReceiverInfo.owningSource = ((IPersistentDataReceiver)sr).Source;
				}
			}

			IPersistentDataRelation relation = changedObject as IPersistentDataRelation;
			RelationInfo relationInfo = new RelationInfo();
			if(relation != null) {
				// The key matches the list rows: the relation name in map mode, the measurement
				// name otherwise.
				relationInfo = new RelationInfo(
					IsMapBased ? relation.Name : relation.MeasurementName,
					relation.Excluded,
					relation.Temporary,
					relation.HasData,
					relation.HasAnnotations,
					relation.Name);
			}

			if(form.InvokeRequired) {
				form.Invoke(new DelegateInvokePD_changed(InvokePD_changed), new object[]{objectType, changedObject, eventType, oldFullPath, userObject, sourceReceiverInfo, relationInfo});
			}
			else {
				pd_changedDoIt(objectType, changedObject, eventType, oldFullPath, userObject, sourceReceiverInfo, relationInfo);
			}
		}

		/// <summary>
		/// Applies a persistent-data change to the map or list using only the copied values plus
		/// the event kind.
		/// </summary>
		private void pd_changedDoIt(PersistentDataObjectType objectType, object changedObject, object eventType, string oldFullPath, object userObject, SourceReceiverInfo sourceReceiverInfo, RelationInfo relationInfo)
		{
			switch(objectType) {
				case PersistentDataObjectType.Project:
					switch((PersistentDataProjectEventType)eventType) {
						case PersistentDataProjectEventType.RelationDeleted :	
							// Takes the last segment after the final backslash of the old path, so
							// "A\B\S1" yields "S1".
							string funcName = oldFullPath.Substring(oldFullPath.LastIndexOf("\\")+1);
							overview.RemoveSource(funcName);
							break;
						case PersistentDataProjectEventType.Renamed :
							funcName = oldFullPath.Substring(oldFullPath.LastIndexOf("\\")+1);
							overview.RemoveReceiver(funcName);
							break;
					}
					break;
				case PersistentDataObjectType.Source:
					switch((PersistentDataSourceEventType)eventType) {
						case PersistentDataSourceEventType.Created:
							IPersistentDataSource source = (IPersistentDataSource)changedObject;
							int newColumn, newRow;
							// New and moved nodes are placed at their parsed "column,row"
							// location, and receivers keep their owning source.
							ParseLocation(sourceReceiverInfo.location, out newColumn, out newRow);
							overview.AddSource(sourceReceiverInfo.name, newColumn, newRow, sourceReceiverInfo.nodeHasAnnotations, sourceReceiverInfo.name);
							break;
						case PersistentDataSourceEventType.LocationChanged :
							source = (IPersistentDataSource)changedObject;
							int column, row;
							ParseLocation(sourceReceiverInfo.location, out column, out row);
							overview.MoveSource(sourceReceiverInfo.name, column, row);
							break;
						case PersistentDataSourceEventType.AnnotationAdded :
						case PersistentDataSourceEventType.AnnotationDeleted	:
							overview.SourceHasAnnotations(sourceReceiverInfo.name, sourceReceiverInfo.nodeHasAnnotations);
							break;
						case PersistentDataSourceEventType.Temporary:
							overview.SetTemporarySource(sourceReceiverInfo.name, sourceReceiverInfo.temporary);
							break;
					}
					break;
				case PersistentDataObjectType.Receiver:
					switch((PersistentDataReceiverEventType)eventType) {
						case PersistentDataReceiverEventType.Created:
							IPersistentDataReceiver receiver = (IPersistentDataReceiver)changedObject;
							int newColumn, newRow;
							ParseLocation(sourceReceiverInfo.location, out newColumn, out newRow);
							overview.AddReceiver(sourceReceiverInfo.name, newColumn, newRow, sourceReceiverInfo.nodeHasAnnotations, sourceReceiverInfo.name, sourceReceiverInfo.owningSource);
							break;
						case PersistentDataReceiverEventType.LocationChanged :
							int column, row;
							ParseLocation(sourceReceiverInfo.location, out column, out row);
							overview.MoveReceiver(sourceReceiverInfo.name, column, row);
							break;
						case PersistentDataReceiverEventType.AnnotationAdded :
						case PersistentDataReceiverEventType.AnnotationDeleted:
							overview.ReceiverHasAnnotations(sourceReceiverInfo.name, sourceReceiverInfo.nodeHasAnnotations);
							break;
						case PersistentDataReceiverEventType.Temporary:
							overview.SetTemporaryReceiver(sourceReceiverInfo.name, sourceReceiverInfo.temporary);
							break;
					}
					break;
				case PersistentDataObjectType.Relation :
					switch((PersistentDataRelationEventType)eventType) {
						case PersistentDataRelationEventType.Excluded :
							// Uses the same greying rule as the list rebuild: excluded or without
							// data.
							measurementList.SetMeasurementExcluded(relationInfo.Name, relationInfo.Excluded || !relationInfo.HasData);
							break;
						case PersistentDataRelationEventType.AnnotationAdded :
						case PersistentDataRelationEventType.AnnotationDeleted :
							measurementList.SetMeasurementAnnotations(relationInfo.Name, relationInfo.HasAnnotations);
							break;
					}
					break;
			}
		}

		/// <summary>
		/// Overridden so a decimal change also reformats the list and map values and updates the
		/// toolbar once those controls exist.
		/// </summary>
		public override int NoOfDecimals { //also used to change the overview values
			get {
				return base.NoOfDecimals;
			}
			set {
				base.NoOfDecimals = value;
				if(measurementList != null) {
					UpdateValue(0);
				}
				if(toolBarPanel!=null) {
					toolBarPanel.NoOfDecimals = value;
				}
			}
		}

		/// <summary>
		/// Runs once. Every handler attached in the constructor, UpdateValue and UpdateValueDomain
		/// is detached under a lock before the overview is removed from the parent and disposed.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(!disposed) {
				try {
					lock(this) {
						if(disposing) {
							// The NoOfDecimals hook exists only if the constructor reached its
							// end.
							if(isConnected) {
								GetParameter("NoOfDecimals").AfterChange -= NoOfDecimals_AfterChange;
							}

							measurementList.MeasurementClick -= measurementList_MeasurementClick;
							model.PersistentData.Changed -= PersistentData_Changed;
							model.Localization.RemoveAutoLocalization(this, "");
							if(templateTypeName == "RT") {
								overview.SourceClick -= overview_SourceReceiverClick;
								overview.ReceiverClick -= overview_SourceReceiverClick;
								overview.RelationClick -= overview_RelationClick;
								toolBarPanel.AddSourceButton.Click -= AddSourceButton_Click;
								toolBarPanel.AddReceiverButton.Click -= AddReceiverButton_Click;
							}
							toolBarPanel.ParameterLabel.Click -= RTOverviewParameterLabel_Click;
							toolBarPanel.ParameterLabel.Click -= LevelOverviewParameterLabel_Click;
							toolBarPanel.ParameterLabel.Click -= ChannelParameterLabel_Click;
							toolBarPanel.ParameterLabel.Click -= RTDualOverviewParameterLabel_Click;
							toolBarPanel.PreviousFrequencyButton.Click -= PreviousFrequencyButton_Click;
							toolBarPanel.FrequencySelector.Click -= FrequencySelector_Click;
							toolBarPanel.NextFrequencyButton.Click -= NextFrequencyButton_Click;
							toolBarPanel.CurrentSmiley.Click -= CurrentSmiley_Click;
							Disconnect();

							((CppControl)parent).CppControls.Remove(overview);
							overview.Dispose();
						}
					}
				}
				finally {
					// The base dispose runs even if unhooking throws.
					base.Dispose(disposing);
				}
			}
		}

		/// <summary>
		/// Hides the view-mode selector and releases only the template's deIndices slots. ReConnect
		/// reverses both steps in the opposite order.
		/// </summary>
		public override void DeConnect()
		{
			GetParameter("ShowViewModeSelector").ValueBoolean = false;
			Disconnect(deIndices);
		}

		public override void ReConnect()
		{
			Connect(reIndices);
			GetParameter("ShowViewModeSelector").ValueBoolean = true;
		}

		/// <summary>
		/// Only Location is used: it places the overview, and the toolbar one row above it in the
		/// same column, in pixels relative to the parent.
		/// </summary>
		protected override void ParseElement(BKXmlTextReader xmlReader)
		{
			string tag = xmlReader.Name;
			switch(tag) {
				case "Location" :
					xmlReader.Read();
					if(xmlReader.NodeType == XmlNodeType.Text) {
						string location = xmlReader.Value;
						ParseLocation(location, overview, parent);
						toolBarPanel.Row = overview.Row - 1;
						toolBarPanel.Column = overview.Column;
						toolBarPanel.Location = new System.Drawing.Point(
							CppControlStyle.ColumnWidth * (toolBarPanel.Column - ((CppControl)parent).Column), CppControlStyle.LineHeight*(toolBarPanel.Row - ((CppControl)parent).Row));
					}
					break;
				default:
					DiscardTag(xmlReader, tag);
					break;
			}
		}
		
		/// <summary>
		/// Writes the overview's grid position as "column,row" inside RoomOverview/Location, the
		/// form ParseElement reads back.
		/// </summary>
		public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
		{
			xmlTextWriter.WriteStartElement("RoomOverview");
			xmlTextWriter.WriteStartElement("Location");
			xmlTextWriter.WriteString(overview.Column.ToString() + "," + overview.Row.ToString());
			xmlTextWriter.WriteEndElement();
			xmlTextWriter.WriteEndElement();
		}

		/// <summary>
		/// Called on language change. It refreshes the source/receiver prefixes, the map labels in
		/// map mode, and the whole measurement list.
		/// </summary>
		public bool Localize(ILocalizationManager lm, System.Reflection.Assembly assembly, string contextName, string componentName)
		{
			GetSourceReceiverPrefixes(lm);
			if(IsMapBased) {
				overview.SetPrefixes(sourcePrefix, receiverPrefix, measurementPrefix);
			}
			UpdateValueDomain(4);

			return true;
		}

		CppMeasurementList measurementList;
		CppRoomOverview overview;
		CppToolBarPanel toolBarPanel;

		/// <summary>
		/// The node last clicked on the map, used by the later Move, Activate, Delete and
		/// Annotations actions.
		/// </summary>
		IPersistentDataSourceReceiverNode inputSourceReceiver;
		ViewController viewController;
		ILocalizationManager lm;

		/// <summary>
		/// Slots released on DeConnect and restored on ReConnect, chosen per template in the
		/// constructor.
		/// </summary>
		int[] deIndices;
		int[] reIndices;

		/// <summary>
		/// Relation key from the last list or map click, used by the relation menu actions and the
		/// paste callbacks.
		/// </summary>
		string inputRelation;
		/// <summary>
		/// Function current when Cut was last offered. Paste is offered only in the same function.
		/// </summary>
		string sourceFunction;
		string templateTypeName;
		/// <summary>
		/// Status of the relation shown in the toolbar, kept for the toolbar smiley.
		/// </summary>
		uint currentStatus;

		/// <summary>
		/// Parameters holding the flattened spectrum values and statuses for the current result.
		/// They are rebound by slots 5, 9, 10 and 12.
		/// </summary>
		IParameter spectrumParameter;
		IParameter statusParameter;

		string undefValueText;

		static int Count;
		int ID;
		protected bool isConnected;

		/// <summary>
		/// Cleared by a frequency change so the next slot 0 refresh skips resetting map values.
		/// </summary>
		private bool resetValues = true;

		private string groupName = "";
		/// <summary>
		/// Decimal separator used for the frequency text, replaced from slot 6.
		/// </summary>
		private string separator = ".";

		/// <summary>
		/// Relation fields copied on the raising thread so the form thread works from stable
		/// values.
		/// </summary>
		private struct RelationInfo
		{
			public string MeasurementName;
			public bool Excluded;
			public bool Temporary;
			public bool HasData;
			public bool HasAnnotations;
			public string Name;

			public RelationInfo(string MeasurementName, bool Excluded, bool Temporary, bool HasData, bool HasAnnotations, string Name)
			{
				this.MeasurementName = MeasurementName;
				this.Excluded = Excluded;
				this.Temporary = Temporary;
				this.HasData = HasData;
				this.HasAnnotations = HasAnnotations;
				this.Name = Name;
			}
		}

		/// <summary>
		/// Node fields copied on the raising thread. owningSource stays empty for sources and is
		/// set for receivers.
		/// </summary>
		private struct SourceReceiverInfo
		{
			public string name;
			public string location;
			public bool nodeHasAnnotations;
			public bool temporary;
			public string owningSource;

			public SourceReceiverInfo(string name, string location, bool nodeHasAnnotations, bool temporary)
			{
				this.name = name;
				this.location = location;
				this.nodeHasAnnotations = nodeHasAnnotations;
				this.temporary = temporary;
				owningSource = "";
			}
		}
	}

	/// <summary>
	/// Carries the drop-down reason into menu handlers. The constants are the reason codes
	/// SelectedItem switches on; ShowMeasurementMenu sets the literal 7, which is
	/// OverviewParameter.
	/// </summary>
	public class RoomOverviewControllerEventArgs : EventArgs
	{
		public int dropdownReason;
		public const int FrequencySelector = 1;
		public const int LevelOverviewParameter = 2;
		public const int Measurement = 6;
		public const int OverviewParameter = 7;
		public const int ChannelParameter = 8;
		public const int RTOverviewParameter = 9;
		public const int RTDualOverviewParameter = 10;
	}
}
