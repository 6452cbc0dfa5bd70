/*
 * Shows and edits the calibration details of the transducer on the active calibration channel. It
 * has read-only panels for calibration time, deviations, transducer id and maximum input level, an
 * editable sensitivity panel, a link to the calibration history page, and three calibrator
 * parameters: serial number, type and reference level. Each time the view is entered, or a watched
 * channel or transducer parameter changes, the code reads the calibration channel and its input
 * socket. From these it looks up the transducer in the transducer database, picks that
 * transducer's selected calibrator and rebuilds the list of calibrator types. Edits to the
 * calibrator parameters are written back to the calibrator object or change which calibrator is
 * selected. Units for the reference level and the LCZF outputs follow the current transducer's
 * sensitivity unit and family.
 */
namespace PRIROLOR.BasicEnv.Application {
	using System;
	using System.ComponentModel;
	using System.Xml;
	using System.Collections;
	using System.Drawing;
	using System.Windows.Forms;
	using Presentation = PRIROLOR.BasicEnv.Presentation;
	using Platform = PRIROLOR.Platform.Utility;
	using Hardware = PRIROLOR.BasicEnv.Hardware;

	/// <summary>
	/// Owns the detail panels in `controllers` and the three calibrator parameters in
	/// `CalibratorCollection`; the `my*` fields cache the transducer, calibrator and setup last
	/// looked up for the active channel.
	/// </summary>
	public class CalibrationDetailsViewController : ViewController {

		/// <summary>
		/// Values are positions in `CalibratorCollection`, so their order must match the order of
		/// the `Add` calls in `CreateCalibratorParameters`: serial number 0, type 1, reference
		/// level 2.
		/// </summary>
		private enum CalibratorParameters {
			SerialNo,
			Type,
			ReferenceLevel
		};
		/// <summary>
		/// These four constants index `parameterNames` and `parameters`, and `UpdateValue` switches
		/// on the same indices.
		/// </summary>
		private const int calibrationChannel = 0;
		private const int transducerId = 1;
		private const int transducerIdCh2 = 2;
		private const int channelUsed = 3;

		/// <summary>
		/// Held as the base type but cast to `CalibrationPageController` wherever the page's open
		/// state or user state is read.
		/// </summary>
		private PageController pageController;
		private IPersistentDataTransducerDatabase myDatabase;
		private IPersistentDataCalibrator myCalibrator;
		private IPersistentDataCalibrationSetup myCalibrationSetup;
		private IPersistentDataTransducer myTransducer;
		private Hardware.InputEnum myInput;


		/// <summary>
		/// Holds only the three calibrator parameters created here, so `Dispose` can unhook,
		/// unlocalize and dispose exactly those.
		/// </summary>
		private ArrayList CalibratorCollection;

		private SetupPanelController setupPanelCalibrationTime;
		private SetupPanelController setupPanelCalibrationSensitivity;
		private SetupPanelController setupPanelCalibrationDeviationFromLast;
		private SetupPanelController setupPanelCalibrationDeviationFromInitial;
		private SetupPanelController setupPanelMaxInputLevel;
		private SetupPanelController setupPanelTransducerId;

		
		/// <summary>
		/// Builds the panels top to bottom: detail panels on rows 3 to 8, the history link on row
		/// 9, then the calibrator type, level and serial number on rows 11, 12 and 13.
		/// </summary>
		public CalibrationDetailsViewController(IModel model, DynamicForm parent, PageController pageController) : base(model, parent) {

			this.pageController = pageController;

			theViewPanel.Location = new Point(0, 60);
			theViewPanel.Row = 3;

			LocalName = "GUI.Calibration.DetailsView";

			// An instrument type not listed here leaves `LocalHelp` as the base class set it.
			switch (model.InstrumentType) {
				case InstrumentTypes.Type2270:
					LocalHelp = "Help2270.CalibrationDetailsView";
					break;

				case InstrumentTypes.Type2250:
					LocalHelp = "Help.CalibrationDetailsView";
					break;

				case InstrumentTypes.Type2250Light:
					LocalHelp = "HelpLight.CalibrationDetailsView";
					break;

				case InstrumentTypes.Type2250MatronLight:
					LocalHelp = "HelpMatronLight.CalibrationDetailsView";
					break;
			}

			setupPanelCalibrationTime = new SetupPanelController(model, theViewPanel, form, 3, 0, "CalibrationTime");
			controllers.Add(setupPanelCalibrationTime);
			// `controllers[controllers.Count-1]` is the panel just added on the line above, so
			// each block works on its own panel.
			theViewPanel.CppControls.Add(((SetupPanelController) controllers[controllers.Count-1]).panel);
			((SetupPanelController) controllers[controllers.Count-1]).ReadOnly = true;

			setupPanelCalibrationSensitivity = new SensitivityPanelController(model, theViewPanel, form, 4, 0, "CalibrationSensitivity");
			controllers.Add(setupPanelCalibrationSensitivity);
			theViewPanel.CppControls.Add(((SensitivityPanelController) controllers[controllers.Count-1]).panel);
			((SetupPanelController) controllers[controllers.Count-1]).ReadOnly = false;

			setupPanelCalibrationDeviationFromLast = new SetupPanelController(model, theViewPanel, form, 5, 0, "CalibrationDeviationFromLast");
			controllers.Add(setupPanelCalibrationDeviationFromLast);
			theViewPanel.CppControls.Add(((SetupPanelController) controllers[controllers.Count-1]).panel);
			((SetupPanelController) controllers[controllers.Count-1]).NoOfDecimals = 2;
			((SetupPanelController) controllers[controllers.Count-1]).ReadOnly = true;

			setupPanelCalibrationDeviationFromInitial = new SetupPanelController(model, theViewPanel, form, 6, 0, "CalibrationDeviationFromInitial");
			controllers.Add(setupPanelCalibrationDeviationFromInitial);
			theViewPanel.CppControls.Add(((SetupPanelController) controllers[controllers.Count-1]).panel);
			((SetupPanelController) controllers[controllers.Count-1]).NoOfDecimals = 2;
			((SetupPanelController) controllers[controllers.Count-1]).ReadOnly = true;

			setupPanelTransducerId = new SetupPanelController(model, theViewPanel, form, 7, 0, "TransducerId");
			controllers.Add(setupPanelTransducerId);
			theViewPanel.CppControls.Add(((SetupPanelController) controllers[controllers.Count-1]).panel);
			((SetupPanelController) controllers[controllers.Count-1]).ReadOnly = true;

			setupPanelMaxInputLevel = new SetupPanelController(model, theViewPanel, form, 8, 0, "MaxInputLevel");
			controllers.Add(setupPanelMaxInputLevel);
			theViewPanel.CppControls.Add(((SetupPanelController) controllers[controllers.Count-1]).panel);
			((SetupPanelController) controllers[controllers.Count-1]).ReadOnly = true;

			// Clicking this link runs `DoEnterCalibrationHistoryPage`, which opens the history for
			// the transducer on the active channel.
			SetupLinkController setupLink = new SetupLinkController(model, theViewPanel, form, 9, 0, "GUI.Calibration.CalibrationHistoryLink",
				new EventHandler(this.DoEnterCalibrationHistoryPage));
			controllers.Add(setupLink);
			setupLink.label.Size = new Size(130, Presentation.CppControlStyle.LineHeight);

			theViewPanel.CppControls.Add(((SetupLinkController) controllers[controllers.Count-1]).label);

			parameterNames = new string[4];
			parameters = new Platform.IParameter[4];
			parameterNames[calibrationChannel] = "CalibrationChannel";
			parameterNames[transducerId] = "TransducerId";
			// The channel 2 transducer id is watched under its own name, formed by appending the
			// channel 2 suffix to "TransducerId".
			parameterNames[transducerIdCh2] = "TransducerId" + Model.ChannelName(Hardware.TChannels.Ch2);
			parameterNames[channelUsed] = "ChannelUsed";

			// Must run after the panel blocks above, because it appends three more controllers
			// whose positions `SetupChangesLocked` relies on.
			CreateCalibratorParameters();

			InitActiveElementManager();

			Controller.viewName = "";
		}

		#region UpdateValue
		/// <summary>
		/// Any of the four watched parameters triggers the same refresh: look up the transducer for
		/// the calibration channel, select its calibrator, rebuild the calibrator type list, then
		/// refresh the units and transducer panels.
		/// </summary>
		public override void UpdateValue(int index) {
			switch(index) {
				case calibrationChannel:
				case transducerId:
				case transducerIdCh2:
				case channelUsed:

					// Filter illegal changes
					if(index != channelUsed) {
						// For the calibration channel and the two transducer ids, the channel is
						// taken from the parameter's name; if the model rejects that channel,
						// nothing is refreshed.
						if(!model.ValidChannelUsed(Model.GetChannel(parameterNames[index]))) {
							return;
						}
					}

					// Update calibrator parameters
					myDatabase = model.PersistentData.TransducerDatabase;

					ChannelUsed currentChannel = (ChannelUsed) model.OutputParameters["CalibrationChannel"].Value;
					Hardware.TChannels activeChannel = Hardware.TChannels.Ch1;

					// If the calibration channel is neither Channel1 nor Channel2, `myInput` keeps
					// its previous value and the lookup falls back to Ch1.
					switch (currentChannel) {
						case ChannelUsed.Channel1:
							myInput = (Hardware.InputEnum) model.SetupParameters["Input"].Value;
							activeChannel = Hardware.TChannels.Ch1;
							break;

						case ChannelUsed.Channel2:
							myInput = (Hardware.InputEnum) model.SetupParameters["Input" + Model.ChannelName(Hardware.TChannels.Ch2)].Value;
							activeChannel = Hardware.TChannels.Ch2;
							break;
						}

					// Only RearSocket selects the rear socket transducer; every other input value
					// selects the top socket transducer.
					switch (myInput) {
						case Hardware.InputEnum.RearSocket:
							myTransducer = myDatabase.GetRearSocketTransducer(activeChannel, UseProbe());
							break;
							
						default:
							myTransducer = myDatabase.GetTopSocketTransducer(activeChannel, UseProbe());
							break;
					}
					
					myCalibrationSetup = myDatabase.CalibrationSetup;

					myCalibrator = myCalibrationSetup.SelectedCalibrator(myTransducer);

					// Update the CalibratorType valuedomain
					Platform.IParameter parameter = (Platform.IParameter) CalibratorCollection[(int)CalibratorParameters.Type];
					// The list is cleared and refilled, so the type choices offered are only the
					// calibrators held for the current transducer.
					parameter.ValueDomain.List.Clear();

					IPersistentDataCalibratorCollection theCalibrators = myCalibrationSetup.TransducerCalibrators(myTransducer);
					for(int index1 = 0; index1 < theCalibrators.Count; index1++) {
						Platform.ValueDomainListRecord record = new Platform.ValueDomainListRecord();;
						record.Value = theCalibrators[index1].CalibratorType;
						// The text comes from a localization key built from the enum name; for
						// example, Type4231 looks up "CalibrationCalibratorType.Enum.Type4231".
						record.Text = model.Localization.GetString("CalibrationCalibratorType.Enum." + theCalibrators[index1].CalibratorType.ToString());
						parameter.ValueDomain.List.Add(record);
					}

					// Both refreshes return at once unless the calibration page is open.
					UpdateUnitOfCalibrationParameters();
					UpdateTransducerParameters();
					
					break;

				default:
					break;
			}
		}
		#endregion

		#region Initialize
		/// <summary>
		/// Does the same transducer, calibrator and type list lookup as `UpdateValue`. It then also
		/// pushes the selected calibrator's type, units, serial number and level into the three
		/// calibrator parameters.
		/// </summary>
		public void Initialize() {
			// Update calibrator parameters
			myDatabase = model.PersistentData.TransducerDatabase;

			ChannelUsed currentChannel = (ChannelUsed) model.OutputParameters["CalibrationChannel"].Value;
			Hardware.TChannels activeChannel = Hardware.TChannels.Ch1;

			switch (currentChannel) {
				case ChannelUsed.Channel1:
					myInput = (Hardware.InputEnum) model.SetupParameters["Input"].Value;
					activeChannel = Hardware.TChannels.Ch1;
					break;

				case ChannelUsed.Channel2:
					myInput = (Hardware.InputEnum) model.SetupParameters["Input" + Model.ChannelName(Hardware.TChannels.Ch2)].Value;
					activeChannel = Hardware.TChannels.Ch2;
					break;
			}

			switch (myInput) {
				case Hardware.InputEnum.RearSocket:
					myTransducer = myDatabase.GetRearSocketTransducer(activeChannel, UseProbe());
					break;
							
				default:
					myTransducer = myDatabase.GetTopSocketTransducer(activeChannel, UseProbe());
					break;
			}

			myCalibrationSetup = myDatabase.CalibrationSetup;

			myCalibrator = myCalibrationSetup.SelectedCalibrator(myTransducer);

			// Update the CalibratorType valuedomain
			Platform.IParameter parameter = (Platform.IParameter) CalibratorCollection[(int)CalibratorParameters.Type];
			parameter.ValueDomain.List.Clear();

			IPersistentDataCalibratorCollection theCalibrators = myCalibrationSetup.TransducerCalibrators(myTransducer);
			for(int index = 0; index < theCalibrators.Count; index++) {
				Platform.ValueDomainListRecord record = new Platform.ValueDomainListRecord();;
				record.Value = theCalibrators[index].CalibratorType;
				record.Text = model.Localization.GetString("CalibrationCalibratorType.Enum." + theCalibrators[index].CalibratorType.ToString());
				parameter.ValueDomain.List.Add(record);
			}

			// Do update if necessary
			PersistentDataCalibratorType calibratorType = myCalibrator.CalibratorType;
			Platform.IUnit unit = GetCalibrationLevelUnit(calibratorType);

			// When the selected type has a unit, both unit bindings are first set to null and then
			// assigned again below; with Custom or Type4294 the unit is null and this reset is
			// skipped.
			if (unit != null) {
				((Platform.IParameter)CalibratorCollection[(int) CalibratorParameters.ReferenceLevel]).Unit = null; // Delete the old binding...
				((Platform.IParameter)CalibratorCollection[(int) CalibratorParameters.ReferenceLevel]).UnitOutput = null; // Delete the old binding...
			}

			((Platform.IParameter)CalibratorCollection[(int) CalibratorParameters.ReferenceLevel]).UnitOutput = GetCalibrationLevelUnitOutput(calibratorType);
			((Platform.IParameter)CalibratorCollection[(int) CalibratorParameters.ReferenceLevel]).Unit = GetCalibrationLevelUnit(calibratorType);
			((Platform.IParameter)CalibratorCollection[(int) CalibratorParameters.Type]).SetValue(calibratorType);

			// Assigning through the property, not the field, copies the calibrator's serial number
			// and reference level into the parameters.
			MyCalibrator = myCalibrationSetup.SelectedCalibrator(myTransducer);
		}
		#endregion
		/// <summary>
		/// True only when the template type name is exactly "SI"; the flag is passed to every
		/// transducer lookup in this class.
		/// </summary>
		private bool UseProbe(){
			if ( this.model.TemplateModel.TemplateTypeName == "SI")
				return true;
			return false;
		}

		#region Calibrator
		/// <summary>
		/// The field is set before any parameter is touched, so a value change raised by the
		/// `SetValue` calls below lands in the new calibrator.
		/// </summary>
		public IPersistentDataCalibrator MyCalibrator {
			set {
				myCalibrator = value;

				// Set controller
				string ret = myCalibrator.SerialNo;
				((Platform.IParameter)CalibratorCollection[(int) CalibratorParameters.SerialNo]).SetValue(ret);

				// The level is read now but written only if the auto-detect checks below do not
				// return first.
				double val = myCalibrator.ReferenceLevel;
				Platform.IParameter parameter = (Platform.IParameter)CalibratorCollection[(int) CalibratorParameters.ReferenceLevel];

				ChannelUsed currentChannel = (ChannelUsed) model.OutputParameters["CalibrationChannel"].Value;
				Hardware.TChannels theChannel = Hardware.TChannels.Ch1;

				switch (currentChannel) {
					case ChannelUsed.Channel1:
						theChannel = Hardware.TChannels.Ch1;
						break;

					case ChannelUsed.Channel2:
						theChannel = Hardware.TChannels.Ch2;
						break;
				}

				// With auto-detect on and a microphone or accelerometer on the active channel, the
				// level shows as undefined and disabled, and the stored level is not pushed into
				// the parameter.
				if (myCalibrator.UseAutoDetect && (model.GetCurrentTransducer(theChannel)).Family == Hardware.FamilyEnum.Microphone) {
					parameter.Undefined = true;
					parameter.Enabled = false;
					return;
				}

				if (myCalibrator.UseAutoDetect && (model.GetCurrentTransducer(theChannel)).Family == Hardware.FamilyEnum.Accelerometer) {
					parameter.Undefined = true;
					parameter.Enabled = false;
					return;
				}

				// In every other case, including auto-detect with another transducer family, the
				// level is enabled and shows the calibrator's value.
				parameter.Undefined = false;
				parameter.Enabled = true;
				parameter.SetValue(val);
			}
		}

		/// <summary>
		/// Creates the three calibrator parameters. Each one is localized, subscribed to
		/// `myParameter_AfterChange`, wrapped in a panel and added to `controllers` and
		/// `CalibratorCollection`, in the order the enum expects.
		/// </summary>
		private void CreateCalibratorParameters() {
			CalibratorCollection = new ArrayList();

			Platform.IParameter parameter;

			parameter = Platform.ParameterFactory.CreateScalarParameter("CalibrationCalibratorSerialNo", Platform.ParameterDataType.String);
			model.Localization.Localize(parameter, parameter.Name);
			parameter.AfterChange += new Platform.ParameterEventHandler(myParameter_AfterChange);
			controllers.Add(new SetupPanelController(model, theViewPanel, form, 13, 0, parameter));
			theViewPanel.CppControls.Add(((SetupPanelController) controllers[controllers.Count-1]).panel);
			CalibratorCollection.Add(parameter);

			parameter = Platform.ParameterFactory.CreateScalarParameter("CalibrationCalibratorType", Platform.ParameterDataType.Enum, new object[] {
					PersistentDataCalibratorType.Custom,
					PersistentDataCalibratorType.Type4231,
					PersistentDataCalibratorType.Type4294,
					PersistentDataCalibratorType.Type3541,
					PersistentDataCalibratorType.Type4297 });
			model.Localization.Localize(parameter, parameter.Name);
			parameter.AfterChange += new Platform.ParameterEventHandler(myParameter_AfterChange);
			controllers.Add(new SetupPanelController(model, theViewPanel, form, 11, 0, parameter));
			theViewPanel.CppControls.Add(((SetupPanelController) controllers[controllers.Count-1]).panel);
			CalibratorCollection.Add(parameter);

			// The type parameter's starting value, whatever the factory gives it, sets the level's
			// first units; `Initialize` replaces them with the selected calibrator's type.
			PersistentDataCalibratorType type = (PersistentDataCalibratorType) parameter.Value;
			parameter = Platform.ParameterFactory.CreateScalarParameter("CalibrationCalibratorLevel", Platform.ParameterDataType.Single);
			parameter.UnitOutput = GetCalibrationLevelUnitOutput(type);
			parameter.Unit = GetCalibrationLevelUnit(type);
			model.Localization.Localize(parameter, parameter.Name);
			parameter.AfterChange += new Platform.ParameterEventHandler(myParameter_AfterChange);
			SetupPanelController controller = new SetupPanelController(model, theViewPanel, form, 12, 0, parameter);
			controller.NoOfDecimals = 2;
			controllers.Add(controller);
			theViewPanel.CppControls.Add(controller.panel);
			CalibratorCollection.Add(parameter);
		}

		/// <summary>
		/// Writes user edits back to the model: serial number and level go into `myCalibrator`, and
		/// a type change selects another calibrator for `myTransducer`.
		/// </summary>
		private void myParameter_AfterChange(object sender, Platform.ParameterEventArgs eventArgs) {

			Platform.IParameter theSender = (Platform.IParameter) sender;
			Platform.ParameterChange theChange = eventArgs.Part;

			// Filter events
			if(theChange != Platform.ParameterChange.Value) {
				return;
			}

			switch(theSender.Name) {
				case "CalibrationCalibratorSerialNo":
					myCalibrator.SerialNo = theSender.ValueString;
					break;

				case "CalibrationCalibratorType":
					// The calibrator of the chosen type for the current transducer becomes the
					// selected one. It is then reloaded through `MyCalibrator`, so the serial
					// number and level panels show that calibrator's data.
					myCalibrationSetup.SelectCalibrator(myCalibrationSetup.Calibrators[myTransducer, (PersistentDataCalibratorType)theSender.Value]);
					MyCalibrator = myCalibrationSetup.SelectedCalibrator(myTransducer);

					((Platform.IParameter)CalibratorCollection[(int)CalibratorParameters.ReferenceLevel]).UnitOutput = GetCalibrationLevelUnitOutput((PersistentDataCalibratorType)theSender.Value);
					((Platform.IParameter)CalibratorCollection[(int)CalibratorParameters.ReferenceLevel]).Unit = GetCalibrationLevelUnit((PersistentDataCalibratorType)theSender.Value);
					break;

				case "CalibrationCalibratorLevel":
					// The level parameter is created as Single but its value is read here as a
					// double.
					myCalibrator.ReferenceLevel = (double)theSender.Value;
					break;

				default:
					break;
			}
		}

		/// <summary>
		/// Gives the unit the reference level is held in. Custom and Type4294 return null, so the
		/// level has no unit. Other types follow the sensitivity unit of the transducer on the
		/// calibration channel: V/Pa gives dB, V/(m/s²) gives m/s², V/V gives V, and anything else
		/// gives dB.
		/// </summary>
		private Platform.IUnit GetCalibrationLevelUnit(PersistentDataCalibratorType type) {
			if (type == PersistentDataCalibratorType.Custom) {
				return null; // Arbitrary unit
			}

			if (type == PersistentDataCalibratorType.Type4294) {
				return null;
			}

			Platform.IUnit unit = null;

			ChannelUsed currentChannel = (ChannelUsed) model.OutputParameters["CalibrationChannel"].Value;
			Hardware.TChannels theChannel = Hardware.TChannels.Ch1;

			switch (currentChannel) {
				case ChannelUsed.Channel1:
					theChannel = Hardware.TChannels.Ch1;
					break;

				case ChannelUsed.Channel2:
					theChannel = Hardware.TChannels.Ch2;
					break;
			}

			switch ((model.GetCurrentTransducer(theChannel)).SensitivityUnit) {
				case SensitivityUnitEnum.V_Pa:
					unit = ModelUnits.UnitdB;
					break;

				case SensitivityUnitEnum.V_ms2:
					unit = ModelUnits.UnitmPers2;
					break;

				case SensitivityUnitEnum.V_V:
					unit = ModelUnits.UnitV;
					break;

				default:
					unit = ModelUnits.UnitdB;
					break;
			}
			return unit;
		}

		/// <summary>
		/// Same choice as `GetCalibrationLevelUnit`, except for the acceleration case. There the
		/// system PhysicalUnit decides between m/s² for SI and g for other settings. For example,
		/// an accelerometer with a non-SI setting gets Unit m/s² but UnitOutput g.
		/// </summary>
		private Platform.IUnit GetCalibrationLevelUnitOutput(PersistentDataCalibratorType type) {
			if (type == PersistentDataCalibratorType.Custom) {
				return null; // Arbitrary unit
			}

			if (type == PersistentDataCalibratorType.Type4294) {
				return null;
			}

			Platform.IUnit unit = null;

			ChannelUsed currentChannel = (ChannelUsed) model.OutputParameters["CalibrationChannel"].Value;
			Hardware.TChannels theChannel = Hardware.TChannels.Ch1;

			Platform.IParameter parameter;

			switch (currentChannel) {
				case ChannelUsed.Channel1:
					theChannel = Hardware.TChannels.Ch1;
					break;

				case ChannelUsed.Channel2:
					theChannel = Hardware.TChannels.Ch2;
					break;
			}

			switch ((model.GetCurrentTransducer(theChannel)).SensitivityUnit) {
				case SensitivityUnitEnum.V_Pa:
					unit = ModelUnits.UnitdB;
					break;

				case SensitivityUnitEnum.V_ms2:
					parameter = model.SystemParameters["PhysicalUnit"];
					if((PhysicalUnit)parameter.Value == PhysicalUnit.SI) {
						unit = ModelUnits.UnitmPers2;
					} else {
						unit = ModelUnits.Unitg;
					}
					break;

				case SensitivityUnitEnum.V_V:
					unit = ModelUnits.UnitV;
					break;

				default:
					unit = ModelUnits.UnitdB;
					break;
			}
			return unit;
		}
		#endregion	

		/// <summary>
		/// Sets the output unit of the LCZF and LCZF(100ms) parameters from the family of the
		/// transducer on the calibration channel. It does nothing unless the calibration page is
		/// open.
		/// </summary>
		private void UpdateUnitOfCalibrationParameters() {
			if(!((CalibrationPageController) pageController).IsCalibrationPageOpen) {
				return;
			}

			ChannelUsed currentChannel = (ChannelUsed) model.OutputParameters["CalibrationChannel"].Value;
			Hardware.TChannels theChannel = Hardware.TChannels.Ch1;

			// Get valid channel used
			switch (currentChannel) {
				case ChannelUsed.Channel1:
					theChannel = Hardware.TChannels.Ch1;
					break;

				case ChannelUsed.Channel2:
					theChannel = Hardware.TChannels.Ch2;
					break;
			}
			// Update unit
			Platform.IUnit unit = null;
			Hardware.FamilyEnum family = (model.GetCurrentTransducer(theChannel)).Family;
			// An accelerometer gets V; a microphone and any other family get dB.
			if(family == Hardware.FamilyEnum.Accelerometer) {
				unit = ModelUnits.UnitV;
			}
			else if(family == Hardware.FamilyEnum.Accelerometer) {
				unit = ModelUnits.UnitmPers2;
			}
			else if(family == Hardware.FamilyEnum.Microphone) {
				unit = ModelUnits.UnitdB;
			}
			else {
				unit = ModelUnits.UnitdB;							// Unknown
			}

			Platform.IParameter lczfParameter = null;
			Platform.IParameter lczf100msParameter = null;
			lczfParameter = model.OutputParameters["LCZF"];
			lczf100msParameter = model.OutputParameters["LCZF(100ms)"];

			// Only in the FFT template is an accelerometer switched to m/s² or g, following
			// PhysicalUnit; other families keep the unit chosen above.
			if(model.TemplateModel.TemplateTypeName == "FFT") {
				Platform.IParameter parameter = model.SystemParameters["PhysicalUnit"];
				if(family == Hardware.FamilyEnum.Accelerometer && parameter != null) {
					if((PhysicalUnit)parameter.Value == PhysicalUnit.SI) {
						unit = ModelUnits.UnitmPers2;
					} else {
						unit = ModelUnits.Unitg;
					}
				}
			}

			object userObject;
			// The old unit's `UserObject` is saved before the unit is swapped, then set on the new
			// unit, so that value travels with the parameter.
			userObject = lczfParameter.UnitOutput.UserObject;
			lczfParameter.UnitOutput = unit;
			lczfParameter.UnitOutput.UserObject = userObject;
			
			userObject = lczf100msParameter.UnitOutput.UserObject;
			lczf100msParameter.UnitOutput = unit;
			lczf100msParameter.UnitOutput.UserObject = userObject;
		}

		/// <summary>
		/// Order matters: units are refreshed before the base class runs, and `Initialize` runs
		/// before the transducer panels are rebound. A user state of Done is then reset to Enter
		/// before the page's UI state is refreshed.
		/// </summary>
		public override void OnEnter() {
			UpdateUnitOfCalibrationParameters();
			base.OnEnter();
			Initialize();
			UpdateTransducerParameters();

			if(((CalibrationPageController) pageController).UserState == CalibrationPageController.userStates.Done) {
				((CalibrationPageController) pageController).UserState = CalibrationPageController.userStates.Enter;
			}
			((CalibrationPageController) pageController).UpdateUIState();			
		}

		/// <summary>
		/// Rebinds the detail panels to the per-channel parameters of the active calibration
		/// channel by appending the channel name to each base name. This only happens while the
		/// calibration page is open.
		/// </summary>
		private void UpdateTransducerParameters() {
			if(!((CalibrationPageController) pageController).IsCalibrationPageOpen) {
				return;
			}

			ChannelUsed currentChannel = (ChannelUsed) model.OutputParameters["CalibrationChannel"].Value;
			Hardware.TChannels theChannel = Hardware.TChannels.Ch1;

			// Get valid channel used
			switch (currentChannel) {
				case ChannelUsed.Channel1:
					theChannel = Hardware.TChannels.Ch1;
					break;

				case ChannelUsed.Channel2:
					theChannel = Hardware.TChannels.Ch2;
					break;
			}

			string channelName = Model.ChannelName(theChannel);

			// Time, sensitivity and deviation from last are bound without a null check; the other
			// three panels are checked first.
			setupPanelCalibrationTime.Initialize(model, model.SystemParameters["CalibrationTime" + channelName]);
			setupPanelCalibrationSensitivity.Initialize(model, model.SystemParameters["CalibrationSensitivity" + channelName]);
			setupPanelCalibrationDeviationFromLast.Initialize(model, model.SystemParameters["CalibrationDeviationFromLast" + channelName]);
			if(setupPanelCalibrationDeviationFromInitial != null) {
				setupPanelCalibrationDeviationFromInitial.Initialize(model, model.SystemParameters["CalibrationDeviationFromInitial" + channelName]);
			}
			if(setupPanelTransducerId != null) {
				setupPanelTransducerId.Initialize(model, model.SystemParameters["TransducerId" + channelName]);
			}
			if(setupPanelMaxInputLevel != null) {
				// The maximum input level comes from the setup parameters, while the other panels
				// read system parameters.
				setupPanelMaxInputLevel.Initialize(model, model.SetupParameters["MaxInputLevel" + channelName]);
			}
		}

		#region Dispose
		/// <summary>
		/// Runs only once, guarded by `disposed`. Calibrator parameters are unhooked from
		/// `myParameter_AfterChange` and from automatic localization before they are disposed.
		/// `base.Dispose` sits in `finally`, so it runs even if an earlier step throws.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if(!this.disposed) {
                try {
                    lock (this) {
                        if (disposing) {
                            if (CalibratorCollection != null) {
                                int NoOfParameters = CalibratorCollection.Count;
                                for (int index = 0; index < NoOfParameters; index++) {
                                    Platform.IParameter parameter = (Platform.IParameter)CalibratorCollection[index];
                                    if (parameter != null) {
                                        parameter.AfterChange -= new Platform.ParameterEventHandler(this.myParameter_AfterChange);
                                        model.Localization.RemoveAutoLocalization(parameter, parameter.Name);
                                        IDisposable theParameter = parameter as IDisposable;
                                        theParameter.Dispose();
                                    }
                                }
                                CalibratorCollection.Clear();
                                CalibratorCollection = null;
                            }

                            // Every child controller, including the panels built around the
                            // calibrator parameters, is disposed here rather than by the base
                            // class.
                            int NoOfControllers = controllers.Count;
                            for (int index = 0; index < NoOfControllers; index++) {
                                ((Controller)controllers[index]).Dispose();
                            }

                        }
                    }
                }
                finally {
                    base.Dispose(disposing);
                }
			}
		}
		#endregion

		/// <summary>
		/// Children are disconnected before the base; `Connect` below follows the same
		/// children-first order.
		/// </summary>
		public override void Disconnect() { 
			int NoOfControllers = controllers.Count;
			for (int index = 0; index < NoOfControllers; index++) {
				((Controller)controllers[index]).Disconnect();
			}

			base.Disconnect();
		}
		public override void Connect() { 
			int NoOfControllers = controllers.Count;
			for (int index = 0; index < NoOfControllers; index++) {
				((Controller)controllers[index]).Connect();
			}

			base.Connect();
		}

		private void DoEnterCalibrationHistoryPage(Object sender, EventArgs e) {
			// This local hides the `myDatabase` field, so opening the history page leaves the
			// cached lookup untouched.
			IPersistentDataTransducerDatabase myDatabase = model.PersistentData.TransducerDatabase;

			ChannelUsed channelUsed = (ChannelUsed) model.OutputParameters["CalibrationChannel"].Value;
			Hardware.TChannels activeChannel = Hardware.TChannels.Ch1;
			// Starting with -1 means a channel other than Ch1 or Ch2 falls through to the top
			// socket below.
			Hardware.InputEnum input = (Hardware.InputEnum) (-1);

			// Get valid channel used
			switch (channelUsed) {
				case ChannelUsed.Channel1:
					activeChannel = Hardware.TChannels.Ch1;
					input = (Hardware.InputEnum) model.SetupParameters["Input"].Value;
					break;

				case ChannelUsed.Channel2:
					activeChannel = Hardware.TChannels.Ch2;
					input = (Hardware.InputEnum) model.SetupParameters["Input" + Model.ChannelName(Hardware.TChannels.Ch2)].Value;
					break;
			}

			CalibrationHistoryEventArgs theArgs;
			// As in Initialize, every input other than Rear_Socket selects the top socket
			// transducer.
			if (input != Hardware.InputEnum.RearSocket) {
				theArgs = new CalibrationHistoryEventArgs(myDatabase.GetTopSocketTransducer(activeChannel, UseProbe()));
			} else {
				theArgs = new CalibrationHistoryEventArgs(myDatabase.GetRearSocketTransducer(activeChannel, UseProbe()));
			}
			theArgs.ExitPreviousPage = false; // Do not remove current page!
			// The page receives the transducer looked up just above, not the cached
			// `myTransducer`.
			applicationController.EnterCalibrationHistoryPage(theArgs);
		}

		/// <summary>
		/// Locks or unlocks the editable panels. The indices follow the order of `Add` calls in the
		/// constructor and `CreateCalibratorParameters`: if the list starts empty, 1 is the
		/// sensitivity panel and 7, 8 and 9 are the serial number, type and level panels.
		/// </summary>
		public bool SetupChangesLocked{
			set{
				((SensitivityPanelController)controllers[1]).ReadOnly = value;
				((SetupPanelController)controllers[7]).ReadOnly = value;
				((SetupPanelController)controllers[8]).ReadOnly = value;
				((SetupPanelController)controllers[9]).ReadOnly = value;
			}
		}

	    protected override void ParseElement(Platform.BKXmlTextReader xmlReader) {
			// Dynamic controllers - no action
		}

		public override void BKXmlSerialize(XmlTextWriter xmlTextWriter) {
		    // Dynamic controllers - no action
		}
	}

	#region CalibrationHistoryEventArgs
	/// <summary>
	/// Carries the transducer whose calibration history the history page should show.
	/// </summary>
	public class CalibrationHistoryEventArgs : PageEnterArgs {
		public IPersistentDataTransducer theTransducer;

		public CalibrationHistoryEventArgs (IPersistentDataTransducer transducer) {
			theTransducer = transducer;
		}
	}
	#endregion
}
