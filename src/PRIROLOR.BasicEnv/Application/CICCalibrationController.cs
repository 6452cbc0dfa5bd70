/*
 * Drives the CIC calibration view of a calibration page. It lays out a column of read-only setup
 * panels for the CIC reference level, reference time zone, current level, time zone, deviation
 * from reference and status, plus a calibration button and, on the Type2270 only, an editable
 * channel selector. The panels are bound to system parameters whose names carry the selected
 * channel's suffix, and they are rebound on OnEnter and UpdateValue. While the view is entered, a
 * change of the output CalibrationChannel value is copied into the setup ChannelUsed parameter,
 * which EnableCICButton reads to decide whether calibration is possible. Child panel controllers
 * are connected, disconnected and disposed together with this controller.
 */
namespace PRIROLOR.BasicEnv.Application
{
	using System;
	using System.Drawing;
    using System.Reflection;
    using System.Windows.Forms;
	using System.Resources;
	using System.Xml;
	
    using PRIROLOR.BasicEnv.Hardware;
    using PRIROLOR.Platform.Utility;

    public class CICCalibrationController : ViewController
	{
		#region CICCalibrationController constants

		/// <summary>
		/// This constant defines the transducer channel in question
		/// </summary>
		private const int calibrationChannel = 0;

        #endregion

        #region CICCalibrationController member variables
        /// <summary>
        /// Owning page. OnEnter and OnExit cast it to CalibrationPageController and use the result
        /// directly, so those calls assume it is that type.
        /// </summary>
        private PageController pageController;
		private PRIROLOR.BasicEnv.Presentation.CppLabel calibrationCICButton;
		
		private SetupPanelController setupPanelDeviationFromRef;
		private SetupPanelController setupPanelCICStatus;
		private SetupPanelController setupPanelCICReferenceLevel;
		private SetupPanelController setupPanelCICReferenceTimeZone;
		private SetupPanelController setupPanelCICLevel;
		private SetupPanelController setupPanelCICTimeZone;
        /// <summary>
        /// Created only for Type2270 and stays null on other instrument types.
        /// </summary>
        private SetupPanelController setupPanelCalibrationChannel;

		#endregion

		#region CICCalibrationController constructor

		public CICCalibrationController(IModel model, DynamicForm parent, PageController pageController)
			: base(model, parent)
		{
			this.pageController = pageController;
			// The panel Row of 3 is also the base row that InitializeParameters subtracts when
			// placing the button, so it must be set before that call.
			theViewPanel.Location = new Point(0, 60);
			theViewPanel.Row = 3;
            LocalName = "GUI.Calibration.CIC";

			// Any instrument type not listed here leaves LocalHelp unchanged.
			switch (model.InstrumentType)
			{
				case InstrumentTypes.Type2250:
					LocalHelp = "Help.CICCalibration";
					break;

				case InstrumentTypes.Type2270:
					LocalHelp = "Help2270.CICCalibration";
					break;

				case InstrumentTypes.Type2250Light:
					LocalHelp = "HelpLight.CICCalibration";
					break;

				case InstrumentTypes.Type2250MatronLight:
					LocalHelp = "HelpMatronLight.CICCalibration";
					break;
			}

            // GUI item 3
            //IR100155
            // Supposed to be R/O: ref level, ref time zone
			setupPanelCICReferenceLevel = new SetupPanelController(model, theViewPanel, form, 3, 0, "CICReferenceLevel");
			// Each panel is added to controllers and shown on the view in this fixed order.
			// SetupChangesLocked finds the channel selector by its position in that order, so
			// reordering or inserting panels changes which panel it locks.
			controllers.Add(setupPanelCICReferenceLevel);
			// controllers[controllers.Count-1] is the panel added on the line above.
			theViewPanel.CppControls.Add(((SetupPanelController)controllers[controllers.Count-1]).panel);
			((SetupPanelController)controllers[controllers.Count-1]).ReadOnly=true;
			((SetupPanelController)controllers[controllers.Count-1]).NoOfDecimals=2;
            // End Item 3


            // GUI item 4
			setupPanelCICReferenceTimeZone = new SetupPanelController(model, theViewPanel, form, 4, 0, "CICReferenceTimeZone");
			controllers.Add(setupPanelCICReferenceTimeZone);
			theViewPanel.CppControls.Add(((SetupPanelController)controllers[controllers.Count-1]).panel);
			((SetupPanelController)controllers[controllers.Count-1]).ReadOnly=true;
            // End item 4



            // GUI item 5 
			//IR100155
			//Supposed to be R/O
			setupPanelCICLevel = new SetupPanelController(model, theViewPanel, form, 5, 0, "CICLevel");
			controllers.Add(setupPanelCICLevel);
			theViewPanel.CppControls.Add(((SetupPanelController)controllers[controllers.Count-1]).panel);
			((SetupPanelController)controllers[controllers.Count-1]).ReadOnly=true;
			((SetupPanelController)controllers[controllers.Count-1]).NoOfDecimals=2;
            // End item 5


            // GUI item 6
            setupPanelCICTimeZone = new SetupPanelController(model, theViewPanel, form, 6, 0, "CICTimeZone");
			controllers.Add(setupPanelCICTimeZone);
			theViewPanel.CppControls.Add(((SetupPanelController)controllers[controllers.Count-1]).panel);
			((SetupPanelController)controllers[controllers.Count-1]).ReadOnly=true;
            // End item 6
 
            // GUI item 7
			setupPanelDeviationFromRef = new SetupPanelController(model, theViewPanel, form, 7, 0, "CICDeviationFromReference");
			controllers.Add(setupPanelDeviationFromRef);
			theViewPanel.CppControls.Add(((SetupPanelController)controllers[controllers.Count-1]).panel);
			((SetupPanelController)controllers[controllers.Count-1]).ReadOnly=true;
			((SetupPanelController)controllers[controllers.Count-1]).NoOfDecimals=2;
			// End item 7


			// GUI item 8 
			setupPanelCICStatus = new SetupPanelController(model, theViewPanel, form, 8, 0, "CICStatus");
			controllers.Add(setupPanelCICStatus);
			theViewPanel.CppControls.Add(((SetupPanelController)controllers[controllers.Count-1]).panel);
			((SetupPanelController)controllers[controllers.Count-1]).ReadOnly=true;
            // End item 8

            if (model.InstrumentType == InstrumentTypes.Type2270)
            {
                // GUI item 9
                setupPanelCalibrationChannel = new SetupPanelController(model, theViewPanel, form, 9, 0, "CalibrationChannel");
                // This is the only editable panel in the view. On other instrument types no
                // selector exists, and this controller never writes ChannelUsed.
                controllers.Add(setupPanelCalibrationChannel);
                theViewPanel.CppControls.Add(((SetupPanelController)controllers[controllers.Count - 1]).panel);
                ((SetupPanelController)controllers[controllers.Count - 1]).ReadOnly = false;
            }

            // Subscribed once for the controller's lifetime and removed in Dispose, unlike the
            // CalibrationChannel handler, which is tied to OnEnter and OnExit.
            model.SystemParameters["DateTimeFormat"].AfterChange += new ParameterEventHandler(DateTimerFormatAfterChangeHandler);

			Controller.viewName="";
			// The two arrays have one slot each and are paired by index, so parameterNames[0] goes
			// with parameters[0].
			parameterNames=new string[1];
			parameters = new IParameter[1];
			parameterNames[0]="CalibrationChannel";
            // The button is created after theViewPanel.Row is set, because its vertical position
            // is computed from that row.
            InitializeParameters();
			InitActiveElementManager();
			model.Localization.Localize(this,"");
			Visible=false;
		}

		/// <summary>
		/// A handler for the parameter AfterChange event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="eventArgs"></param>
		private void myParameter_AfterChange(object sender, ParameterEventArgs eventArgs)
		{
			IParameter param = (IParameter)sender;
            
            ParameterChange parameterChange = eventArgs.Part;
            // Only changes to the value itself are handled, and other parts of a parameter change
            // are ignored.
            if (parameterChange != ParameterChange.Value)
                return;

			switch (param.Name)
			{
				case "CalibrationChannel":	
					if (model.InstrumentType == InstrumentTypes.Type2270)
                    {
                        // Forwards the output channel selection into the setup ChannelUsed
                        // parameter, which is what EnableCICButton reads.
                        model.SetupParameters["ChannelUsed"].Value =  model.OutputParameters["CalibrationChannel"].Value;
                    } break;
			}
		}

		#endregion



		/// <summary>
		/// Creates the CIC calibration button
		/// </summary>
		private void InitializeParameters()
		{
            //IR100156
            //Create the calibration button
            calibrationCICButton = new PRIROLOR.BasicEnv.Presentation.CppLabel(theViewPanel);
            calibrationCICButton.Row = 11;
            calibrationCICButton.Column = 7;
            calibrationCICButton.TextAlign = PRIROLOR.BasicEnv.Presentation.CppTextAlign.MiddleCenter;
            // With button Row 11 and panel Row 3, the top edge is 20 * (11 - 3) = 160 pixels, so
            // each row is 20 pixels high relative to the panel.
            calibrationCICButton.Location = new Point(63, 20 * (calibrationCICButton.Row - theViewPanel.Row));
            calibrationCICButton.Size = new Size(114, 40);
            calibrationCICButton.ElementClass = ElementClass.Button;
            //IR100203 Rev 10: The CIC calibration button was not colapsed in active element mode
            calibrationCICButton.ActivePossible = true;
            calibrationCICButton.Border = PRIROLOR.BasicEnv.Presentation.BorderStyle.BorderAll;
            theViewPanel.CppControls.Add(calibrationCICButton);
		}


		/// <summary>
		/// This method reads the information for the selected calibration channel
		/// and connects it to the setup panels
		/// </summary>
		private void UpdateTransducerParameters()
		{
			//IR100156
			string channelUsed = String.Empty;
            // The selection is read from the output parameters here, while EnableCICButton reads
            // the setup ChannelUsed parameter.
            ChannelUsed channelName = (ChannelUsed)model.OutputParameters["CalibrationChannel"].Value;
            // This local starts at Ch1, so any channel value other than Channel2 ends up as Ch1.
            TChannels calibrationChannel = TChannels.Ch1;
            switch (channelName)
            {
                case ChannelUsed.Channel1:
                    calibrationChannel = TChannels.Ch1;
                    break;

                case ChannelUsed.Channel2:
                    calibrationChannel = TChannels.Ch2;
                    break;
            }

            // The channel name is the suffix appended to each per-channel system parameter name
            // below.
            channelUsed = Model.ChannelName(calibrationChannel);

			// Rebinding all six read-only panels makes them show the selected channel's values,
			// while the channel selector keeps its own binding.
			setupPanelCICReferenceLevel.Initialize(model, model.SystemParameters["CICReferenceLevel" + channelUsed]);
			setupPanelCICReferenceTimeZone.Initialize(model, model.SystemParameters["CICReferenceTimeZone" + channelUsed]);
			setupPanelCICLevel.Initialize(model, model.SystemParameters["CICLevel" + channelUsed]);
			setupPanelCICTimeZone.Initialize(model, model.SystemParameters["CICTimeZone" + channelUsed]);
			setupPanelCICStatus.Initialize(model, model.SystemParameters["CICStatus" + channelUsed]);
			setupPanelDeviationFromRef.Initialize(model, model.SystemParameters["CICDeviationFromReference" + channelUsed]);			
			

		}

		/// <summary>
        /// Locks or unlocks the calibration channel panel</summary>
		public bool SetupChangesLocked 
		{
			set 
			{
				// Only the Type2270 has the selector panel, so on other types setting this
				// property does nothing.
				if (model.InstrumentType == InstrumentTypes.Type2270)
					(controllers[6] as SetupPanelController).ReadOnly = value;
			}
		}

		#region Implementation of ViewController
		
		public void Initialize()
		{
			
		}
        protected void DateTimerFormatAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            // Non-parameter senders are ignored.
            IParameter param = sender as IParameter;
            if (param == null)
                return;

            ParameterChange parameterChange = eventArgs.Part;
            if (parameterChange != ParameterChange.Value)
                return;
        }  
		
		public override void OnEnter()
		{
            // Subscribed on every entry and removed in OnExit, so channel changes are forwarded
            // only while the view is entered.
            model.OutputParameters["CalibrationChannel"].AfterChange += new ParameterEventHandler(myParameter_AfterChange);
            
            base.OnEnter();
			// A calibration left in the Done state returns to Enter when the view is reopened,
			// before the page refreshes its UI state.
			if ((pageController as CalibrationPageController).UserState == CalibrationPageController.userStates.Done)
				(pageController as CalibrationPageController).UserState = CalibrationPageController.userStates.Enter;
			(pageController as CalibrationPageController).UpdateUIState();
			// Rebinding happens last so the panels reflect the channel selection current on entry.
			UpdateTransducerParameters();
		}

		public bool EnableCICButton
		{
			get
			{
                // IR100156 Only the selected channel should call and the CalibrationCIC button should only
                //  be enabled if input is single ended and Housing is Normal.
                PRIROLOR.BasicEnv.Hardware.InputEnum input;
                PRIROLOR.BasicEnv.Hardware.FamilyEnum family;
                //IR100156
                string channelUsed = String.Empty;
                // If the value is neither Channel1 nor Channel2, channelUsed stays empty and the
                // unsuffixed Input and TransducerFamily parameters are read.
                ChannelUsed channelName = (ChannelUsed)model.SetupParameters["ChannelUsed"].Value;

                switch (channelName)
                {
                    case ChannelUsed.Channel1:
                        channelUsed = Model.ChannelName(PRIROLOR.BasicEnv.Hardware.TChannels.Ch1);
                        break;

                    case ChannelUsed.Channel2:
                        channelUsed = Model.ChannelName(PRIROLOR.BasicEnv.Hardware.TChannels.Ch2);
                        break;
                }

                input = (PRIROLOR.BasicEnv.Hardware.InputEnum)model.SetupParameters["Input" + channelUsed].Value;
                // For example, with Channel2 selected, input TopSocket and family Microphone the
                // result is true. Any other input, or a non-microphone family, gives false.
                if (input == PRIROLOR.BasicEnv.Hardware.InputEnum.TopSocket)
                {
                    family = (PRIROLOR.BasicEnv.Hardware.FamilyEnum)model.SystemParameters["TransducerFamily" + channelUsed].Value;
                    if (family == PRIROLOR.BasicEnv.Hardware.FamilyEnum.Microphone)
                        return true;
                }
                return false;

			}
		}

        public override void OnExit()
        {
            // Removing a newly created delegate detaches the one added in OnEnter, because
            // delegates compare equal by target and method.
            model.OutputParameters["CalibrationChannel"].AfterChange -= new ParameterEventHandler(myParameter_AfterChange);
			base.OnExit();
			(pageController as CalibrationPageController).UpdateUIState();
		}


       
		
		#region Localization
		
        /// <summary>
        /// get/sets the localization strings for this controller
        /// </summary>
        public override bool Localize(ILocalizationManager lm, Assembly assembly, string contextName, string componentName)
        {
            return base.Localize(lm, assembly, contextName, contextName);
        }

		
		#endregion
		
		#endregion

		#region Disposing
		
		protected override void Dispose(bool disposing)
		{
			// The disposed flag makes repeated Dispose calls do nothing.
			if (!this.disposed)
            {
                try
                {
                    lock (this)
                    {
                        // Child controllers, the event subscription, auto-localization and the
                        // button are released only when disposing is true.
                        if (disposing==true)
                        {
                            // Child panel controllers are disposed before this controller
                            // disconnects, unsubscribes and removes its button.
                            for (int i=0; i<controllers.Count; i++)
                            {
                                ((Controller)controllers[i]).Dispose();
                            }
                                
                            model.SystemParameters["DateTimeFormat"].AfterChange -= new ParameterEventHandler(DateTimerFormatAfterChangeHandler);
                            model.Localization.RemoveAutoLocalization(this, "");
                            Disconnect();
                            calibrationCICButton.Dispose();
                            theViewPanel.CppControls.Remove(calibrationCICButton);
                        }
                    }
                }
                finally
                {
                    // base.Dispose runs in the finally block, so it still executes if releasing
                    // the children throws.
                    base.Dispose(disposing);
                }
			}
		}

		#endregion

		/// <summary>
		/// Gets the CICCalibration button
		/// </summary>
		public PRIROLOR.BasicEnv.Presentation.CppLabel CICCalibrationButton
		{
			get
			{
				return calibrationCICButton;
			}
		}


		#region Connect/Disconnect
		
		public override void Disconnect()
		{
			// Children are disconnected before the base, and Connect uses the same order.
			for (int i=0; i<controllers.Count; i++)
			{
				((Controller)controllers[i]).Disconnect();
			}
			base.Disconnect();
		}
		
		public override void Connect()
		{
			for (int i=0; i<controllers.Count; i++)
			{
				((Controller)controllers[i]).Connect();
			}
			base.Connect();
		}
		
		#endregion
		
		#region UpdateValue

		/// <summary>
		/// After the base update, the panels are rebound so a changed channel selection shows the
		/// matching channel's values.
		/// </summary>
		public override void UpdateValue(int index)
		{
			base.UpdateValue(index);
			UpdateTransducerParameters();
		}
		#endregion

		#region Serialization
		/// <summary>
		/// No elements are parsed by this controller
		/// </summary>
		/// <param name="xmlReader"></param>
		protected override void ParseElement(BKXmlTextReader xmlReader)
		{
		}

		/// <summary>
		/// No elements are written by this controller
		/// </summary>
		/// <param name="xmlTextWriter"></param>
		public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
		{
		}

		#endregion

      
    }
}
