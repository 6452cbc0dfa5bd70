/*
 * Builds and runs a calibration details view with a column of setup panels: calibration time,
 * per-channel sensitivities and transducer IDs, history links, max input level, and three
 * calibrator panels (serial number, type, reference level). OnEnter drives the main path: it sets
 * measurement units, asks the dispatcher to initialize, then Initialize picks the channel-1
 * transducer for the current input socket and loads its calibrators into the type list. The
 * MyCalibrator setter pushes the selected calibrator's serial number and reference level into the
 * panels. Edits flow back through myParameter_AfterChange into the persistent calibrator. The
 * controllers list and CalibratorCollection are indexed by position, so the order in which items
 * are added is relied on later.
 */
using System;
using System.Collections;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Presentation;
using System.Diagnostics;
using System.Drawing;
using System.Xml;

namespace PRIROLOR.BasicEnv.Application
{
	public class SICalibrationDetailsViewController : ViewController 
	{
		#region Constants
		/// <summary>
		/// Indices passed to UpdateValue; they also index parameterNames, so 0 stands for channel
		/// 1's TransducerId parameter and 1 for channel 2's.
		/// </summary>
		const int transducerIdCh1 = 0;
		const int transducerIdCh2 = 1;
		#endregion
		#region Variable Declarations
		private PageController pageController;
		/// <summary>
		/// Set by Initialize, not by the constructor, so UpdateValue and the parameter handlers
		/// rely on OnEnter having run first.
		/// </summary>
		private IPersistentDataTransducerDatabase myDatabase;
		private IPersistentDataCalibrator myCalibrator;
		private IPersistentDataCalibrationSetup myCalibrationSetup;
		private IPersistentDataTransducer myTransducer;
		private InputEnum myInput;
		/// <summary>
		/// Holds the three calibrator parameters in the order SerialNo, Type, ReferenceLevel, which
		/// matches CalibratorParameters; every lookup by that enum depends on
		/// CreateCalibratorParameters adding them in the same order.
		/// </summary>
		private ArrayList CalibratorCollection;
		private SetupPanelController setupPanelCalibrationTime;
		private SetupPanelController setupPanelCalibrationSensitivityCh1;
		private SetupPanelController setupPanelCalibrationSensitivityCh2;
		private SetupPanelController setupPanelTransducerId1;
		private SetupPanelController setupPanelTransducerId2;
		/// <summary>
		/// Guards OnEnter and OnExit so that repeated enter or exit calls do nothing.
		/// </summary>
		private bool active = false;
		private enum CalibratorParameters : int { SerialNo = 0, Type = 1, ReferenceLevel = 2 };
		#endregion

		/// <summary>
		/// Each panel is appended to controllers and its control to theViewPanel.CppControls; the
		/// last-added controller is reached through controllers.Count-1. The resulting positions (1
		/// and 4 sensitivity, 8 to 10 calibrator panels) are hard-coded in SetupChangesLocked.
		/// </summary>
		public SICalibrationDetailsViewController(IModel model, DynamicForm parent, PageController pageController)
			: base(model, parent)
		{
			this.pageController = pageController;

			theViewPanel.Location = new Point(0,60);
			theViewPanel.Row = 3;

			LocalName = "GUI.Calibration.DetailsView";
			LocalHelp = "Help2270.SICalibrationDetailsView";

			setupPanelCalibrationTime = new SetupPanelController(model, theViewPanel, form, 3, 0, "CalibrationTime") ;
			controllers.Add(setupPanelCalibrationTime) ;
			theViewPanel.CppControls.Add(((SetupPanelController)controllers[controllers.Count-1]).panel) ;
			((SetupPanelController)controllers[controllers.Count-1]).ReadOnly = true;


            // Channel names are appended to parameter keys, e.g. "CalibrationSensitivity" + name1,
            // to address per-channel parameters.
            string name1 = Model.ChannelName(TChannels.Ch1);
            string name2 = Model.ChannelName(TChannels.Ch2);

			// Sensitivity panels are left editable, unlike the time, transducer ID and max input
			// panels.
			setupPanelCalibrationSensitivityCh1 = new SensitivityPanelController(model, theViewPanel, form, 4, 0, "CalibrationSensitivity" + name1) ;
			controllers.Add(setupPanelCalibrationSensitivityCh1) ;
			theViewPanel.CppControls.Add(((SensitivityPanelController)controllers[controllers.Count-1]).panel) ;
			((SetupPanelController)controllers[controllers.Count-1]).ReadOnly = false;


            setupPanelTransducerId1 = new SetupPanelController(model, theViewPanel, form, 5, 0, "TransducerId");
            controllers.Add(setupPanelTransducerId1);
            theViewPanel.CppControls.Add(((SetupPanelController)controllers[controllers.Count - 1]).panel);
            ((SetupPanelController)controllers[controllers.Count - 1]).ReadOnly = true;
			

			// The link label is widened to 160 pixels at the standard line height so the link text
			// fits.
			SetupLinkController calibrationHistoryCh1 = new SetupLinkController(model, theViewPanel, form, 6, 0, "GUI.Calibration.CalibrationHistoryLinkPart1",
				new EventHandler(this.DoEnterCalibrationHistoryPagePart1));
			controllers.Add(calibrationHistoryCh1);
			calibrationHistoryCh1.label.Size = new Size(160, CppControlStyle.LineHeight);
			theViewPanel.CppControls.Add(((SetupLinkController)controllers[controllers.Count - 1]).label);

			setupPanelCalibrationSensitivityCh2 = new SensitivityPanelController(model, theViewPanel, form, 7, 0, "CalibrationSensitivity" + name2) ;
			controllers.Add(setupPanelCalibrationSensitivityCh2) ;
			theViewPanel.CppControls.Add(((SensitivityPanelController)controllers[controllers.Count-1]).panel) ;
			((SetupPanelController)controllers[controllers.Count-1]).ReadOnly = false;


            setupPanelTransducerId2 = new SetupPanelController(model, theViewPanel, form, 8, 0, "TransducerId");
            controllers.Add(setupPanelTransducerId2);
            theViewPanel.CppControls.Add(((SetupPanelController)controllers[controllers.Count - 1]).panel);
            ((SetupPanelController)controllers[controllers.Count - 1]).ReadOnly = true;
			
			SetupLinkController calibrationHistoryCh2 = new SetupLinkController(model, theViewPanel, form, 9, 0, "GUI.Calibration.CalibrationHistoryLinkPart2",
				new EventHandler(this.DoEnterCalibrationHistoryPagePart2));
			controllers.Add(calibrationHistoryCh2);
			calibrationHistoryCh2.label.Size = new Size(160, CppControlStyle.LineHeight);
			theViewPanel.CppControls.Add(((SetupLinkController)controllers[controllers.Count - 1]).label);

            controllers.Add(new SetupPanelController(model, theViewPanel, form, 10, 0, "MaxInputLevel"));            
			theViewPanel.CppControls.Add(((SetupPanelController)controllers[controllers.Count-1]).panel) ;
			((SetupPanelController)controllers[controllers.Count-1]).ReadOnly = true;

            // Consulted by UpdateValue to find which channel an index refers to.
            parameterNames = new String[2];
            parameterNames[0] = "TransducerId" + name1;
            parameterNames[1] = "TransducerId" + name2;
            
            // Must run before InitActiveElementManager so the calibrator panels exist when the
            // active elements are set up.
            CreateCalibratorParameters() ;
			InitActiveElementManager() ;

            // An empty string leads to more focus.
            Controller.viewName = "";
		}

        /// <summary>
        /// Only indices 0 and 1 have an effect; any other index falls through the switch unchanged.
        /// </summary>
        public override void UpdateValue(int index)
		{
			switch (index) 
			{
				case transducerIdCh1:
				case transducerIdCh2:

                    // Leaves everything untouched when the named parameter's channel is not a
                    // valid channel in use.
                    if (!model.ValidChannelUsed(Model.GetChannel(parameterNames[index])))
                    {
                        return;
                    }

					myInput = (InputEnum)model.SetupParameters["Input"].Value;
					// The transducer is looked up on channel 1 for both indices; Direct input
					// selects the rear-socket transducer and any other input the top-socket one.
					myTransducer = (myInput == InputEnum.Direct)
						? myDatabase.GetRearSocketTransducer(TChannels.Ch1, UseProbe())
						: myDatabase.GetTopSocketTransducer(TChannels.Ch1, UseProbe());
					IParameter calibratorTypeParameter = (IParameter) CalibratorCollection[(int)CalibratorParameters.Type];
					// Kill old enums
					calibratorTypeParameter.ValueDomain.List.Clear();
					IPersistentDataCalibratorCollection currentCalibrators = myCalibrationSetup.TransducerCalibrators(myTransducer);
					for ( int i=0; i < currentCalibrators.Count; i++ )
					{
						ValueDomainListRecord record = new ValueDomainListRecord();
						record.Value = currentCalibrators[i].CalibratorType;
						// Display text comes from a localization key built from the enum name,
						// e.g. "CalibrationCalibratorType.Enum.Type4231".
						record.Text = model.Localization.GetString("CalibrationCalibratorType.Enum." + currentCalibrators[i].CalibratorType.ToString());
						calibratorTypeParameter.ValueDomain.List.Add(record);
					}

					UpdateUnitOfCalibrationParameters() ;
					UpdateTransducerParameters() ;
					break;
			}
		}
		/// <summary>
		/// Loads the database, chooses the channel-1 transducer for the current input, rebuilds the
		/// calibrator type list, sets the reference-level units for the selected calibrator's type
		/// and finally pushes that calibrator's values through the MyCalibrator setter.
		/// </summary>
		public void Initialize()
		{
			myDatabase = model.PersistentData.TransducerDatabase;
			TChannels idOfChannelToCalibrate = TChannels.Ch1;
			myInput = (InputEnum)model.SetupParameters["Input"].Value;

            switch (myInput)
            {

                case InputEnum.Direct:
                    myTransducer = myDatabase.GetRearSocketTransducer(idOfChannelToCalibrate, UseProbe());
                    break;
                default:
                    myTransducer = myDatabase.GetTopSocketTransducer(idOfChannelToCalibrate, UseProbe());
                    break;
			}


			myCalibrationSetup = myDatabase.CalibrationSetup;
			// The calibrator is read here so its type can drive the units below; the MyCalibrator
			// assignment at the end then fills the serial number and level panels.
			myCalibrator = myCalibrationSetup.SelectedCalibrator(myTransducer);
            // Update calibration parameters
            IParameter calibratorTypeParameter = (IParameter)CalibratorCollection[(int)CalibratorParameters.Type];
            // Kill old enums
            calibratorTypeParameter.ValueDomain.List.Clear();
            IPersistentDataCalibratorCollection currentCalibrators = myCalibrationSetup.TransducerCalibrators(myTransducer);
            for (int i = 0; i < currentCalibrators.Count; i++)
            {
                ValueDomainListRecord record = new ValueDomainListRecord();
                record.Value = currentCalibrators[i].CalibratorType;
                record.Text = model.Localization.GetString("CalibrationCalibratorType.Enum." + currentCalibrators[i].CalibratorType.ToString());
                calibratorTypeParameter.ValueDomain.List.Add(record);
            }

			PersistentDataCalibratorType type = myCalibrator.CalibratorType;

            // The units set just below come from GetCalibrationLevelUnitOutput and
            // GetCalibrationLevelUnit; for a Custom calibrator both are null, so the level is
            // shown without a unit.
            if (GetCalibrationLevelUnit(type) != null)
            {
                ((IParameter)CalibratorCollection[(int)CalibratorParameters.ReferenceLevel]).Unit = null;
                ((IParameter)CalibratorCollection[(int)CalibratorParameters.ReferenceLevel]).UnitOutput = null;
            }
            
            ((IParameter)CalibratorCollection[(int)CalibratorParameters.ReferenceLevel]).UnitOutput = GetCalibrationLevelUnitOutput(type);
			((IParameter)CalibratorCollection[(int)CalibratorParameters.ReferenceLevel]).Unit = GetCalibrationLevelUnit(type);
			((IParameter)CalibratorCollection[(int)CalibratorParameters.Type]).SetValue(type);
			MyCalibrator = myCalibrationSetup.SelectedCalibrator(myTransducer) ;

		}
        /// <summary>
        /// True only when the active template type name is exactly "SI"; this flag is passed to
        /// every transducer lookup in this class.
        /// </summary>
        private bool UseProbe()
        {
            if (model.TemplateModel.TemplateTypeName == "SI")
            {
                return true;
            }

            return false;
        }
		/// <summary>
		/// Assigning stores the calibrator and copies its serial number and reference level into
		/// the panel parameters, so the panels always show the calibrator last assigned.
		/// </summary>
		public IPersistentDataCalibrator MyCalibrator
		{
			set
			{
				myCalibrator = value;
				string serialNo = myCalibrator.SerialNo;
				((IParameter)CalibratorCollection[(int)CalibratorParameters.SerialNo]).SetValue(serialNo);
				double refLevel = myCalibrator.ReferenceLevel;
				IParameter refLevelParameter = (IParameter) CalibratorCollection[(int)CalibratorParameters.ReferenceLevel];

				// Yes, this channel is okay...
                // We should check current transducer...
				TChannels idOfChannelToCalibrate = TChannels.Ch1;

                // With auto-detect on and a microphone or auxiliary transducer on channel 1, the
                // level is shown as undefined and cannot be edited; every other case, including
                // auto-detect with an accelerometer, shows the stored level and allows editing.
                if (myCalibrator.UseAutoDetect && model.GetCurrentTransducer(idOfChannelToCalibrate).Family == Hardware.FamilyEnum.Microphone)
                {
                    // A bit ugly, but I see no other way to manipulate PV panels
                    refLevelParameter.Undefined = true;
                    refLevelParameter.Enabled = false;
                }
                else if (myCalibrator.UseAutoDetect && model.GetCurrentTransducer(idOfChannelToCalibrate).Family == Hardware.FamilyEnum.Auxiliary)
                {
                    // A bit ugly, but I see no other way to manipulate PV panels
                    refLevelParameter.Undefined = true;
                    refLevelParameter.Enabled = false;
                }
				else
				{
					refLevelParameter.Undefined = false;
					refLevelParameter.Enabled = true;
					refLevelParameter.SetValue(refLevel);
				}
	
			}
		}
		/// <summary>
		/// Creates the serial number, type and level parameters in that order, wires each to
		/// myParameter_AfterChange and adds a panel for each. Their rows (13, 11, 12) set the
		/// on-screen order, which differs from the list order.
		/// </summary>
		private void CreateCalibratorParameters()
		{

            CalibratorCollection = new ArrayList();

			// Create serial number parameter
			IParameter myParameter = ParameterFactory.CreateScalarParameter("CalibrationCalibratorSerialNo", ParameterDataType.String);
			model.Localization.Localize(myParameter, myParameter.Name);
			myParameter.AfterChange += new ParameterEventHandler(this.myParameter_AfterChange);
			controllers.Add(new SetupPanelController(model, theViewPanel, form, 13, 0, myParameter) ); 
			theViewPanel.CppControls.Add(((SetupPanelController)controllers[controllers.Count-1]).panel) ;
			CalibratorCollection.Add(myParameter);     
			
			// Create calibrator type parameter
			myParameter = ParameterFactory.CreateScalarParameter("CalibrationCalibratorType", ParameterDataType.Enum,
				new object[]{PersistentDataCalibratorType.Custom, PersistentDataCalibratorType.Type4231, PersistentDataCalibratorType.Type3541, PersistentDataCalibratorType.Type4297, PersistentDataCalibratorType.Type4294});
			model.Localization.Localize(myParameter, myParameter.Name);
			myParameter.AfterChange += new ParameterEventHandler(this.myParameter_AfterChange);
			controllers.Add(new SetupPanelController(model, theViewPanel, form, 11, 0, myParameter) ); 
			theViewPanel.CppControls.Add(((SetupPanelController)controllers[controllers.Count-1]).panel) ;
			CalibratorCollection.Add(myParameter); 

			// Create calibrator level parameter
			PersistentDataCalibratorType type = (PersistentDataCalibratorType) myParameter.Value;
			myParameter = ParameterFactory.CreateScalarParameter("CalibrationCalibratorLevel", ParameterDataType.Double);
			myParameter.UnitOutput = GetCalibrationLevelUnitOutput(type);
			myParameter.Unit = GetCalibrationLevelUnit(type);
			model.Localization.Localize(myParameter, myParameter.Name);
			myParameter.AfterChange += new ParameterEventHandler(this.myParameter_AfterChange);
			SetupPanelController calibratorLevelPanel =  new SetupPanelController(model, theViewPanel, form, 12, 0, myParameter) ;
			// Shows the reference level with two decimals.
			calibratorLevelPanel.NoOfDecimals = 2;
			controllers.Add(calibratorLevelPanel) ;
			theViewPanel.CppControls.Add(calibratorLevelPanel.panel);
			CalibratorCollection.Add(myParameter); 
		}
		/// <summary>
		/// Ignores every change other than a value change, then writes the new value back to the
		/// current calibrator according to the parameter's name.
		/// </summary>
		private void myParameter_AfterChange(object sender, ParameterEventArgs eventArgs)
		{
			IParameter senderParameter = (IParameter) sender;
			ParameterChange change = eventArgs.Part;
			if ( change != ParameterChange.Value )
				return;

			switch ( senderParameter.Name )
			{
				case "CalibrationCalibratorSerialNo":
					myCalibrator.SerialNo = senderParameter.ValueString;
					break;

				case "CalibrationCalibratorType":
					// Selects the stored calibrator of the chosen type for this transducer, then
					// reassigns MyCalibrator from the selection so the serial number and level
					// panels show the new calibrator.
					myCalibrationSetup.SelectCalibrator(myCalibrationSetup.Calibrators[myTransducer, (PersistentDataCalibratorType) senderParameter.Value]) ;
					MyCalibrator = myCalibrationSetup.SelectedCalibrator(model.GetCurrentTransducer(TChannels.Ch1));

					// Queues a dispatcher command after the selection is made.
					form.Dispatcher.PutCommand ( "SetCalibratorType" ) ;

					((IParameter)CalibratorCollection[(int)CalibratorParameters.ReferenceLevel]).UnitOutput = GetCalibrationLevelUnitOutput((PersistentDataCalibratorType) senderParameter.Value);
					((IParameter)CalibratorCollection[(int)CalibratorParameters.ReferenceLevel]).Unit = GetCalibrationLevelUnit((PersistentDataCalibratorType) senderParameter.Value);

					break;

				case "CalibrationCalibratorLevel":
					// The value is unboxed as double, matching the Double data type the level
					// parameter was created with.
					myCalibrator.ReferenceLevel = (double) senderParameter.Value;
					break;

			}
		}

		/// <summary>
		/// Returns null for Custom; otherwise picks a unit from channel 1's current transducer
		/// sensitivity unit: V/Pa gives dB, V/(m/s²) gives m/s², V/V gives V, and anything else
		/// falls back to dB.
		/// </summary>
		private IUnit GetCalibrationLevelUnit(PersistentDataCalibratorType type)
		{
			if (type == PersistentDataCalibratorType.Custom)
				return null;
			IUnit unit;
            switch (model.GetCurrentTransducer(TChannels.Ch1).SensitivityUnit)
            {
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
		/// Same mapping as GetCalibrationLevelUnit except for V/(m/s²): there the PhysicalUnit
		/// system setting decides, giving m/s² for SI and g otherwise. For example, an
		/// accelerometer with non-SI units gets m/s² from the other method and g from this one.
		/// </summary>
		private IUnit GetCalibrationLevelUnitOutput(PersistentDataCalibratorType type)
		{
			if (type == PersistentDataCalibratorType.Custom)
				return null;
			IUnit unit;
            switch (model.GetCurrentTransducer(TChannels.Ch1).SensitivityUnit)
            {
                case SensitivityUnitEnum.V_Pa:
                    unit = ModelUnits.UnitdB;
                    break;
                case SensitivityUnitEnum.V_ms2:
                    IParameter physUnit = model.SystemParameters["PhysicalUnit"];
                    if ((PhysicalUnit)physUnit.Value == PhysicalUnit.SI)
                    {
                        unit = ModelUnits.UnitmPers2;
                    }
                    else
                    {
                        unit = ModelUnits.Unitg;
                    }
                    break;
                case  SensitivityUnitEnum.V_V:
                    unit = ModelUnits.UnitV;
                    break;
                default:
                    unit = ModelUnits.UnitdB;
                    break;
            }
			return unit;
		}
		/// <summary>
		/// Sets the output unit of the LCZF readings from the family of the transducer on the
		/// calibration channel: accelerometer gives V, auxiliary gives m/s², and microphone or any
		/// other family gives dB.
		/// </summary>
		private void UpdateUnitOfCalibrationParameters()
		{
			// Only update unit of calibration parameters if the calibration page is open
			if (!((SICalibrationPageController)pageController).IsCalibrationPageOpen )
				return;

			ChannelUsed channelUsed = (ChannelUsed) model.OutputParameters["CalibrationChannel"].Value;
			TChannels idOfChannelToCalibrate = TChannels.Ch1;
            
            // Any value other than Channel1 or Channel2 keeps channel 1.
            switch (channelUsed)
			{
				case ChannelUsed.Channel1: 
					idOfChannelToCalibrate = TChannels.Ch1; 
					break;
				case ChannelUsed.Channel2: 
					idOfChannelToCalibrate = TChannels.Ch2; 
					break;
			}
			IUnit unit = null;
			Hardware.FamilyEnum family = model.GetCurrentTransducer(idOfChannelToCalibrate).Family;
			if (family == Hardware.FamilyEnum.Accelerometer)
			{
				unit = ModelUnits.UnitV;
			}
            else if (family == Hardware.FamilyEnum.Auxiliary)
            {
                unit = ModelUnits.UnitmPers2;
            }
			else if (family == Hardware.FamilyEnum.Microphone)
			{
				unit = ModelUnits.UnitdB; 
			}
			else
			{
				unit = ModelUnits.UnitdB; 
				Debug.WriteLine("SetIndication");
			}

            IParameter parameter1 = model.OutputParameters["LCZF"];
            IParameter parameter2 = model.OutputParameters["LCZF(100ms)"];
            // Only the FFT template overrides the auxiliary unit, choosing m/s² or g from
            // PhysicalUnit; if that system parameter is missing, m/s² stays.
            if (model.TemplateModel.TemplateTypeName == "FFT")
            {
                // Vector units
                IParameter param = model.SystemParameters["PhysicalUnit"];
                if (family == Hardware.FamilyEnum.Auxiliary)
                {   
                    if (param != null)
                    {
                        PhysicalUnit physUnit = (PhysicalUnit) param.Value;
                        
                        if (physUnit == PhysicalUnit.SI)
                        {
                            unit = ModelUnits.UnitmPers2;
                        }
                        else
                        {
                            unit = ModelUnits.Unitg;
                        }
                    }
                }
            }
            // The UserObject of the old output unit is kept and attached to the new unit after the
            // swap, once for each of the two readings.
            object toSave = parameter1.UnitOutput.UserObject;
            parameter1.UnitOutput = unit;
            // Just temporary...
            parameter1.UnitOutput.UserObject = toSave;
                // Just temporary...
            toSave = parameter2.UnitOutput.UserObject;
            parameter2.UnitOutput = unit;
            parameter2.UnitOutput.UserObject = toSave;
		}
		/// <summary>
		/// Rebinds the time, sensitivity and transducer ID panels to the system parameters of the
		/// current channels; nothing happens while the calibration page is closed.
		/// </summary>
		private void UpdateTransducerParameters() 
		{
			// Only update calibration time and current sensitivity if the calibration page is open
			if (!((SICalibrationPageController)pageController).IsCalibrationPageOpen )
				return;

            string name1 = Model.ChannelName(TChannels.Ch1);
            string name2 = Model.ChannelName(TChannels.Ch2);
            
            setupPanelCalibrationTime.Initialize(model, model.SystemParameters["CalibrationTime" + name1]);
			setupPanelCalibrationSensitivityCh1.Initialize(model, model.SystemParameters["CalibrationSensitivity" + name1]);
			setupPanelCalibrationSensitivityCh2.Initialize(model, model.SystemParameters["CalibrationSensitivity" + name2]);
            if (setupPanelTransducerId1 != null)
            {
                setupPanelTransducerId1.Initialize(model, model.SystemParameters["TransducerId" + name1]); 
			}
            if (setupPanelTransducerId2 != null)
            {
                setupPanelTransducerId2.Initialize(model, model.SystemParameters["TransducerId" + name2]); 
			}
		}
		/// <summary>
		/// The order matters: units are set first, the dispatcher is told to initialize, then
		/// Initialize loads the transducer and calibrator before the transducer panels are rebound
		/// and the page state is updated.
		/// </summary>
		public override void OnEnter()
		{
			if ( active == true )
				return;
			active = true;
			UpdateUnitOfCalibrationParameters() ;
			base.OnEnter();
			form.Dispatcher.PutCommand ( "InitializeCalibrationDetails" ) ;
			Initialize();

			UpdateTransducerParameters() ;
			((SICalibrationPageController)pageController).UserState = SICalibrationPageController.userStates.Enter;
			((SICalibrationPageController)pageController).UpdateUIState();
		}
		/// <summary>
		/// Does nothing unless OnEnter ran; otherwise clears the flag, runs the base exit and
		/// queues the terminate command.
		/// </summary>
		public override void OnExit()
		{
			if ( active == false )
				return;
			active = false;
			base.OnExit();
			form.Dispatcher.PutCommand ( "TerminateCalibrationDetails" ) ;
		}

        /// <summary>
        /// Unhooks, unlocalizes and disposes the calibrator parameters, then disposes every child
        /// controller; base.Dispose runs in finally so it still happens if a step throws.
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
                            if (CalibratorCollection != null)
                            {
                                int n = CalibratorCollection.Count;
                                for (int i = 0; i < n; i++)
                                {
                                    IParameter p = (IParameter)CalibratorCollection[i];
                                    if (p != null)
                                    {
                                        // Removing a newly created delegate works because delegate
                                        // equality compares target and method, so this detaches
                                        // the handler added in CreateCalibratorParameters.
                                        p.AfterChange -= new ParameterEventHandler(this.myParameter_AfterChange);
                                        model.Localization.RemoveAutoLocalization(p, p.Name);
                                        IDisposable disp = p as IDisposable;
                                        disp.Dispose();
                                    }
                                }
                                CalibratorCollection.Clear();
                                CalibratorCollection = null;
                            }
                            int n1 = controllers.Count;
                            for (int i = 0; i < n1; i++)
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
		/// Each child controller is disconnected before the base view; Connect below uses the same
		/// child-first order.
		/// </summary>
		public override void Disconnect() 
		{
    		int n = controllers.Count;
			for (int i=0 ; i<n ; i++)	
				((Controller) controllers[i]).Disconnect();
			base.Disconnect () ;
		}
		public override void Connect() 
		{
			int n = controllers.Count;
			for (int i=0 ; i<n ; i++)	
				((Controller) controllers[i]).Connect();
			base.Connect () ;
		}

		/// <summary>
		/// Opens the calibration history for channel 1's transducer, read from the per-channel
		/// Input parameter: top socket when the input is TopSocket, rear socket otherwise.
		/// </summary>
		private void DoEnterCalibrationHistoryPagePart1(object sender, EventArgs e)
		{
			CalibrationHistoryEventArgs eventArgs;
			IPersistentDataTransducerDatabase database = model.PersistentData.TransducerDatabase;
			InputEnum input = (InputEnum)model.SetupParameters["Input" + Model.ChannelName(TChannels.Ch1)].Value;
            if (input == InputEnum.TopSocket)
            {
                eventArgs = new CalibrationHistoryEventArgs(database.GetTopSocketTransducer(TChannels.Ch1, UseProbe()));
			}
			else
			{
                eventArgs = new CalibrationHistoryEventArgs(database.GetRearSocketTransducer(TChannels.Ch1, UseProbe()));
			}
			eventArgs.ExitPreviousPage = false;
			applicationController.EnterCalibrationHistoryPage(eventArgs);
		}
        /// <summary>
        /// Same as the channel-1 handler but reads channel 2's Input parameter and looks up channel
        /// 2's transducer.
        /// </summary>
        private void DoEnterCalibrationHistoryPagePart2(object sender, EventArgs e)
        {
            CalibrationHistoryEventArgs eventArgs;
            IPersistentDataTransducerDatabase database = model.PersistentData.TransducerDatabase;
            InputEnum input = (InputEnum)model.SetupParameters["Input" + Model.ChannelName(TChannels.Ch2)].Value;
            if (input == InputEnum.TopSocket)
            {
                eventArgs = new CalibrationHistoryEventArgs(database.GetTopSocketTransducer(TChannels.Ch2, UseProbe()));
            }
            else
            {
                eventArgs = new CalibrationHistoryEventArgs(database.GetRearSocketTransducer(TChannels.Ch2, UseProbe()));
            }
            eventArgs.ExitPreviousPage = false;
            applicationController.EnterCalibrationHistoryPage(eventArgs);
        }

		/// <summary>
		/// Sets ReadOnly on the two sensitivity panels and the three calibrator panels together, by
		/// their positions in controllers.
		/// </summary>
		public bool SetupChangesLocked
		{
            set
            {
                // Used to lock parameters not stored in transducer  (calibration of setup)
                // Reference level / Sensitivty for channel.
                // Quite ugly way to do it, but can't see a better method.
                SensitivityPanelController pc = (SensitivityPanelController)controllers[1];
                pc.ReadOnly = value;
                pc = (SensitivityPanelController)controllers[4];
                pc.ReadOnly = value;

                SetupPanelController setupPanel = (SetupPanelController)controllers[8];
                setupPanel.ReadOnly = value;
                setupPanel = (SetupPanelController)controllers[9];
                setupPanel.ReadOnly = value;
                setupPanel = (SetupPanelController)controllers[10];
                setupPanel.ReadOnly = value;

            }
		}
		#region Inherited from IXmlPersistable
		/// <summary>
		/// Reads nothing and writes nothing, so this view keeps no state in XML.
		/// </summary>
		protected override void ParseElement(BKXmlTextReader xmlReader)
		{
		}
		public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
		{
		}
		#endregion
	}
}
