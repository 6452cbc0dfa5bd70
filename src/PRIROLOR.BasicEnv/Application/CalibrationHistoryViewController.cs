/*
 * Fills a tree view with the calibration history of the transducer handed over on page entry: one
 * node per calibration showing its date and its deviation, and leaves for the time, sensitivity,
 * preamplifier, user, input, type, calibrator and comment. The preamplifier, calibrator and
 * comment leaves each carry a string parameter. Clicking one of those leaves opens string editing,
 * and the parameter's AfterChange handler writes the new text back into the calibration record and
 * into that leaf. While the page is shown it listens to the transducer database and rebuilds the
 * list when a relation is created. ClearPage, called on exit, removes these subscriptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Drawing;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Presentation;

namespace PRIROLOR.BasicEnv.Application {
	public class CalibrationHistoryViewController : ViewController {

		/// <summary>
		/// Kept so the Changed subscription made in InitializePage can be removed in ClearPage and
		/// Dispose.
		/// </summary>
		private IPersistentDataTransducerDatabase myDatabase;
		private IPersistentDataTransducer myTransducer;
		private CppTreeView2 myTreeView;
		private CppCalibrationHistoryStatusPanel myStatusPanel;
		/// <summary>
		/// Holds every parameter made by CreateDummyParameter, so their AfterChange handlers can be
		/// removed; it is null until the first leaf is built and is reset to null on each clear.
		/// </summary>
		private ArrayList EditableParametersCollection;

		/// <summary>
		/// Locates an editable value: `index` selects the calibration record, while `node` and
		/// `leaf` give the tree position to refresh after an edit.
		/// </summary>
		private class DummyParameterArgs {
			public DummyParameterArgs(int index, DummyParameterTypes type, int node, int leaf) {
				this.index = index;
				this.type = type;
				this.node = node;
				this.leaf = leaf;
			}

			public int index, node, leaf;
			public DummyParameterTypes type;
		}

		private enum DummyParameterTypes {
			PreamplifierSerialNo,
			CalibratorSerialNo,
			Comment
		}

		public CalibrationHistoryViewController(IModel model, DynamicForm parent, CppCalibrationHistoryStatusPanel statusPanel, string type) : base(model, parent) {

			myStatusPanel = statusPanel;
			myStatusPanel.ElementClass = ElementClass.Status;
			cppControls.Add(statusPanel);

			// A help key is set only for the "Standard" type and the four listed instrument types;
			// in every other case LocalHelp is left as it is.
			if (type == "Standard") {
				switch (model.InstrumentType) {
					case InstrumentTypes.Type2250:
						LocalHelp = "Help.CalibrationHistory";
						break;
					case InstrumentTypes.Type2270:
						LocalHelp = "Help2270.CalibrationHistory";
						break;
					case InstrumentTypes.Type2250Light:
						LocalHelp = "HelpLight.CalibrationHistory";
						break;
					case InstrumentTypes.Type2250MatronLight:
						LocalHelp = "HelpMatronLight.CalibrationHistory";
						break;
				}
			}

			theViewPanel.Location = new System.Drawing.Point(0, 80);
			myTreeView = new CppTreeView2(theViewPanel);
			myTreeView.Size = new Size(theViewPanel.Width - 15, theViewPanel.Height);
			myTreeView.Location = new Point(0, 0);
			myTreeView.Column = 0;
			myTreeView.Row = 4;
			myTreeView.ElementClass = ElementClass.TreeView;
			theViewPanel.CppControls.Add(myTreeView);
			myTreeView.LeafClick += new EventHandler(treeView_LeafClick);
			cppControls.Add(myTreeView);

			Scrollable = myTreeView;
			InitActiveElementManager();

			Controller.viewName = "";
		}

		protected override void Dispose(bool disposing) {
			if (!disposed) {
				try {
					lock(this) {
						if (disposing) {
							if (EditableParametersCollection != null) {
								// `i` holds the count, read once; `j` walks the list.
								for (int i = EditableParametersCollection.Count, j = 0; j < i; j++) {
									((IParameter)EditableParametersCollection[j]).AfterChange -= new ParameterEventHandler(myParameter_AfterChange);
								}
								EditableParametersCollection = null;
							}
							myTreeView.LeafClick -= new EventHandler(treeView_LeafClick);

							// Stays null if the page was never entered.
							if (myDatabase != null) {
								myDatabase.PersistentData.Changed -= new PersistentDataChangedEventHandler(PersistentData_Changed);
							}
								
							theViewPanel.CppControls.Remove(myTreeView);
							myTreeView.Dispose();
							myTreeView = null;
						}
					}
				} finally {
					base.Dispose(disposing);
				}
			}
		}

		protected override void ParseElement(BKXmlTextReader xmlReader) {
		}

		public override void OnEnter(PageEnterArgs e) {
			// When returning to this page (BackPage), the current transducer and tree are kept;
			// otherwise the arguments must be CalibrationHistoryEventArgs, or the cast throws.
			if (!e.BackPage) {
				myTransducer = ((CalibrationHistoryEventArgs)e).theTransducer;
				InitializePage();
			}
			base.OnEnter();

			theViewPanel.BringToFront();
			myStatusPanel.BringToFront();
		}

		public override void OnExit() {
			// Only removes subscriptions; the tree keeps its nodes until the next InitializePage
			// clears it.
			ClearPage();
			base.OnExit();
		}

		private void InitializePage() {

			myDatabase = model.PersistentData.TransducerDatabase;
			// Each call adds one subscription, so every path that calls this again first calls
			// ClearPage to avoid handling each change twice.
			myDatabase.PersistentData.Changed += new PersistentDataChangedEventHandler(PersistentData_Changed);
			
			myStatusPanel.ValueText = myTransducer.FriendlyName;

			ChannelUsed tempChannelUsed = (ChannelUsed)(model.OutputParameters["CalibrationChannel"].Value);
	
			TChannels tempChannel = TChannels.Ch1;
			InputEnum tempInput = InputEnum.Unknown;

			// Channel1 uses the "Input" setting with Ch1, and BothChannels uses the
			// channel-suffixed setting with Ch2. Any other value leaves the input Unknown, which
			// matches neither test below, so the panel shows "not connected".
			switch(tempChannelUsed) {
				case ChannelUsed.Channel1:
					tempChannel = TChannels.Ch1;
					tempInput = (InputEnum)model.SetupParameters["Input"].Value;
					break;
				case ChannelUsed.BothChannels:
					tempChannel = TChannels.Ch2;
					tempInput = (InputEnum)model.SetupParameters["Input" + Model.ChannelName(tempChannel)].Value;
					break;
			}

			// The transducer counts as connected only if it sits in the socket that the selected
			// input actually uses: the rear socket for Direct and the top socket for TopSocket.
			if ((myTransducer.Equals(myDatabase.GetRearSocketTransducer(tempChannel, UseProbe())) && tempInput == InputEnum.Direct) ||
				(myTransducer.Equals(myDatabase.GetTopSocketTransducer(tempChannel, UseProbe())) && tempInput == InputEnum.TopSocket)) {
				
				myStatusPanel.InfoText = model.Localization.GetString("GUI.CalibrationHistory.ConnectedTo") + " " + model.SetupParameters["Input" + Model.ChannelName(tempChannel)].Text();
			} else {
				myStatusPanel.InfoText = model.Localization.GetString("GUI.CalibrationHistory.NotConnected");
			}

			myTreeView.Clear();
			
			if (myTransducer != null) {
				if (myTransducer.CalibrationHistory != null) {

					// Shows at most the first 20 records; for example, 35 calibrations give 20
					// nodes, and 7 give 7.
					int count = (myTransducer.CalibrationHistory.Calibrations.Count > 20) ? 20 : myTransducer.CalibrationHistory.Calibrations.Count;
					for (int i=0; i<count; i++) {

						// Node i is filled by SetNodeText(i, ...), which relies on the Clear above
						// so that node positions match calibration indexes.
						myTreeView.AddNode("");

						string node ="";
						// Check and phase calibrations are dated by their phase calibration
						// timestamp, and all others by CalibrationTimeZone. The same choice is
						// repeated for the Time leaf below.
						if ((myTransducer.CalibrationHistory.Calibrations[i].CalibrationType == PersistentDataCalibrationType.Check)       ||
							(myTransducer.CalibrationHistory.Calibrations[i].CalibrationType == PersistentDataCalibrationType.PhaseCheck)       ||
							(myTransducer.CalibrationHistory.Calibrations[i].CalibrationType == PersistentDataCalibrationType.PhaseVerify)) {
							node = form.PreferencesParameters.DateTimeFormat.Format(myTransducer.CalibrationHistory.Calibrations[i].PhaseCalibrationTimeZone, true);
						} else {
							node = form.PreferencesParameters.DateTimeFormat.Format(myTransducer.CalibrationHistory.Calibrations[i].CalibrationTimeZone, true);
						}

						// A NaN deviation shows as the localized "undefined" text followed by "
						// dB"; otherwise it has two decimals, for example 0.127 becomes "0.13 dB".
						string sensitivity = model.Localization.GetString("GUI.Undefined");
						if (!Double.IsNaN(myTransducer.CalibrationHistory.Calibrations[i].DeviationFromInitial)) {
							sensitivity = myTransducer.CalibrationHistory.Calibrations[i].DeviationFromInitial.ToString("0.00");
						}

						myTreeView.SetNodeText(i, node, sensitivity + " dB");

						if ((myTransducer.CalibrationHistory.Calibrations[i].CalibrationType == PersistentDataCalibrationType.Check)       ||
							(myTransducer.CalibrationHistory.Calibrations[i].CalibrationType == PersistentDataCalibrationType.PhaseCheck)       ||
							(myTransducer.CalibrationHistory.Calibrations[i].CalibrationType == PersistentDataCalibrationType.PhaseVerify)) {
							myTreeView.AddLeaf(model.Localization.GetString("GUI.CalibrationHistory.Time"), form.PreferencesParameters.DateTimeFormat.Format(myTransducer.CalibrationHistory.Calibrations[i].PhaseCalibrationTimeZone, false), null);
						} else {
							myTreeView.AddLeaf(model.Localization.GetString("GUI.CalibrationHistory.Time"), form.PreferencesParameters.DateTimeFormat.Format(myTransducer.CalibrationHistory.Calibrations[i].CalibrationTimeZone, false), null);
						}

						// A fresh parameter per calibration converts the stored sensitivity from
						// its storage unit (Unit) to the display unit (UnitOutput).
						IParameter sensitivityParameter = ParameterFactory.CreateScalarParameter("TransducerNominalSensitivity", ParameterDataType.Double);
						sensitivityParameter.UnitOutput = null;
						sensitivityParameter.Unit       = null;
	
						switch(myTransducer.SensitivityUnit) {
							case SensitivityUnitEnum.V_Pa:
								sensitivityParameter.UnitOutput = ModelUnits.UnitmVPerPa;
								sensitivityParameter.Unit       = ModelUnits.UnitVPerPa;
								break;
							case SensitivityUnitEnum.V_ms2:
								sensitivityParameter.Unit = ModelUnits.UnitVPermPers2;
								IParameter physicalParameter = model.SystemParameters["PhysicalUnit"];
								// For V/(m/s²) transducers, the display unit depends on the
								// system's physical unit setting: mV/(m/s²) for SI, mV/g
								// otherwise.
								if ((PhysicalUnit)physicalParameter.Value == PhysicalUnit.SI) {
									sensitivityParameter.UnitOutput = ModelUnits.UnitmVPermPers2;
								} else {
									sensitivityParameter.UnitOutput = ModelUnits.UnitmVPerg;
								}
								break;
							case SensitivityUnitEnum.V_V:
								sensitivityParameter.UnitOutput = ModelUnits.UnitVPerV;
								sensitivityParameter.Unit       = ModelUnits.UnitVPerV;
								break;
						}
	
						sensitivityParameter.SetValue(myTransducer.CalibrationHistory.Calibrations[i].Sensitivity);
						myTreeView.AddLeaf(model.Localization.GetString("GUI.CalibrationHistory.Sensitivity"), sensitivityParameter.Text("f1") + " " + sensitivityParameter.UnitOutput.UnitText, null);

						// The leaf numbers given to DummyParameterArgs (2, 6 and 7) must match the
						// order of the AddLeaf calls: Time 0, Sensitivity 1, PreAmplifier 2, User
						// 3, Input 4, Type 5, Calibrator 6, Comment 7. Reordering the leaves would
						// make edits update the wrong line.
						myTreeView.AddLeaf(model.Localization.GetString("GUI.CalibrationHistory.PreAmplifier"), myTransducer.CalibrationHistory.Calibrations[i].PreampSerialNo, CreateDummyParameter(new DummyParameterArgs(i, DummyParameterTypes.PreamplifierSerialNo, i, 2)));

					
						myTreeView.AddLeaf(model.Localization.GetString("GUI.CalibrationHistory.User"), myTransducer.CalibrationHistory.Calibrations[i].User, null);
						// The enum value's name forms the localization key, so each Input and
						// CalibrationType value needs an "…Enum.<name>" string.
						myTreeView.AddLeaf(model.Localization.GetString("GUI.CalibrationHistory.Input"), model.Localization.GetString("Input.Enum." + (myTransducer.CalibrationHistory.Calibrations[i].Input).ToString()), null);
						myTreeView.AddLeaf(model.Localization.GetString("GUI.CalibrationHistory.Type"), model.Localization.GetString("CalibrationType.Enum." + (myTransducer.CalibrationHistory.Calibrations[i].CalibrationType).ToString()), null);
						myTreeView.AddLeaf(model.Localization.GetString("GUI.CalibrationHistory.Calibrator"), myTransducer.CalibrationHistory.Calibrations[i].CalibratorSerialNo, CreateDummyParameter(new DummyParameterArgs(i, DummyParameterTypes.CalibratorSerialNo, i, 6)));
						myTreeView.AddLeaf(model.Localization.GetString("GUI.CalibrationHistory.Comment"), myTransducer.CalibrationHistory.Calibrations[i].Comment, CreateDummyParameter(new DummyParameterArgs(i, DummyParameterTypes.Comment, i, 7)));
					}
				}
			}

			StyleManager.theManager.UpdateStyle(theViewPanel.CppControls);
			return;
		}

		private bool UseProbe() {
			// A probe is used only when the template type name is exactly "SI".
			if (model.TemplateModel.TemplateTypeName == "SI") {
				return true;
			} else {
				return false;
			}
		}

		private void ClearPage() {
			if (EditableParametersCollection != null) {
				for (int i = EditableParametersCollection.Count, j = 0; j < i; j++) {
					((IParameter)EditableParametersCollection[j]).AfterChange-= new ParameterEventHandler(myParameter_AfterChange);
				}
				EditableParametersCollection = null;
			}
			if (myDatabase != null) {
				myDatabase.PersistentData.Changed -= new PersistentDataChangedEventHandler(PersistentData_Changed);
			}
		}

		private IParameter CreateDummyParameter(DummyParameterArgs args) {
			
			// Created lazily on the first editable leaf.
			if (EditableParametersCollection == null) {
				EditableParametersCollection = new ArrayList();
			}

			IParameter dummyParameter = ParameterFactory.CreateScalarParameter("DummyParameter", ParameterDataType.String);

			switch(args.type) {
				case DummyParameterTypes.CalibratorSerialNo:
					dummyParameter.SetValue(myTransducer.CalibrationHistory.Calibrations[args.index].CalibratorSerialNo);
					break;
				case DummyParameterTypes.PreamplifierSerialNo:
					dummyParameter.SetValue(myTransducer.CalibrationHistory.Calibrations[args.index].PreampSerialNo);
					break;
				case DummyParameterTypes.Comment:
					dummyParameter.SetValue(myTransducer.CalibrationHistory.Calibrations[args.index].Comment);
					break;
			}

			dummyParameter.AfterChange+= new ParameterEventHandler(myParameter_AfterChange);
			// The args travel with the parameter so that myParameter_AfterChange knows which
			// record and which leaf to update.
			dummyParameter.UserObject = args;

			EditableParametersCollection.Add(dummyParameter);

			return dummyParameter;
		}

		private void treeView_LeafClick(object sender, EventArgs e) {
			
			CppTreeView2.LeafClickEventArgs eventArgs = (CppTreeView2.LeafClickEventArgs)e;
			if (eventArgs.disabledLeaf) {
				return;
			}

			IParameter tempParameter = (IParameter)((CppTreeView2.LeafClickEventArgs)e).UserObject;
			int line = ((CppTreeView2.LeafClickEventArgs)e).Line - myTreeView.Scroll;
			if (tempParameter != null) {
				// Only string parameters with no value list get free-text editing. Leaves added
				// with a null object, such as Time or User, do nothing when clicked.
				if (tempParameter is IParameterString && tempParameter.ValueDomain.List.Count == 0) {
					HandleStringSetup(new Point(0, myTreeView.GlobalLocation.Y + CppControlStyle.LineHeight * line), tempParameter);
				}
			}
		}

		private void myParameter_AfterChange(object sender, ParameterEventArgs eventArgs) {

			IParameter theParameter = (IParameter)sender;
			DummyParameterArgs args = (DummyParameterArgs)theParameter.UserObject;

			ParameterChange theParameterChange = eventArgs.Part;
			// Only value changes are written back; other parts of a parameter change are ignored.
			if (ParameterChange.Value == theParameterChange) {
				switch(args.type) {
					case DummyParameterTypes.CalibratorSerialNo:
						myTransducer.CalibrationHistory.Calibrations[args.index].CalibratorSerialNo = theParameter.ValueString;
						myTreeView.SetLeafText(args.node, args.leaf, model.Localization.GetString("GUI.CalibrationHistory.Calibrator"), theParameter.ValueString);
						break;
					case DummyParameterTypes.PreamplifierSerialNo:
						myTransducer.CalibrationHistory.Calibrations[args.index].PreampSerialNo = theParameter.ValueString;
						myTreeView.SetLeafText(args.node, args.leaf, model.Localization.GetString("GUI.CalibrationHistory.PreAmplifier"), theParameter.ValueString);
						break;
					case DummyParameterTypes.Comment:
						myTransducer.CalibrationHistory.Calibrations[args.index].Comment = theParameter.ValueString;
						myTreeView.SetLeafText(args.node, args.leaf, model.Localization.GetString("GUI.CalibrationHistory.Comment"), theParameter.ValueString);
						break;
				}
			}			
		}

		public override void BKXmlSerialize(System.Xml.XmlTextWriter xmlTextWriter) {
		}

		/// <summary>
		/// Only a Created event on a relation triggers a rebuild. ClearPage runs first so that the
		/// database subscription and the edit handlers are not doubled.
		/// </summary>
		private void PersistentData_Changed(PersistentDataObjectType objectType, object changedObject, object eventType, string oldFullPath, object userObject) {
			switch(objectType) {

				case PersistentDataObjectType.Relation:
					if ((PersistentDataCalibrationEventType)eventType == PersistentDataCalibrationEventType.Created) {
						ClearPage();
						InitializePage();
					}
					break;
			}
		}
	}
}
