/*
 * Runs the phase calibration and verification screen. It builds a spectrum display, a time panel
 * and three buttons, then drives them from the "CalibrationState" parameter. Button clicks post
 * named commands such as "StartPhaseCalibration" to the form's dispatcher. UpdateValue reacts to
 * the resulting state changes by moving the page controller's UserState between Enter,
 * PhaseCalibrating, PResIVerify, WaitPhase1 and WaitPhase2, and by showing, hiding or relabelling
 * buttons. The time panel shows whichever model parameter timeParameters names. OnEnter and OnExit
 * are guarded by the active flag, so the initialize and terminate commands and the saved spectrum
 * Y range are applied once per visit.
 */
using System;
using System.Xml;
using System.Drawing;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Presentation;
using System.Collections.Generic;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Phase calibration / verification
	/// </summary>
	public class SIPhaseCalibrationViewController : ViewController
	{
		/// <summary>
		/// Cast to SICalibrationPageController wherever it is used, so the page controller passed
		/// in must be of that type; its UserState is the state read by the click handlers and
		/// written by UpdateValue.
		/// </summary>
		private PageController pageController;
		/// <summary>
		/// One button whose text and action depend on UserState: stop calibration, stop
		/// verification, or continue and stop. It is hidden whenever the state returns to Enter.
		/// </summary>
		private CppLabel phaseCalibrationButton;
		private CppLabel phaseCorrectionStartButton;
		private CppLabel phaseVerifyStartButton;
		private CppValuePanel valuePanelTime;

		/// <summary>
		/// The model parameter currently shown in valuePanelTime; its AfterChange feeds
		/// selectedParameter_AfterChange, and it is replaced whenever timeParameters changes.
		/// </summary>
		private IParameter selectedParameter;
		/// <summary>
		/// String parameter whose value domain holds two parameter names; its Value selects which
		/// one valuePanelTime displays.
		/// </summary>
		private IParameter timeParameters;
	
		/// <summary>
		/// Spectrum Y range saved in OnEnter and restored in OnExit, because UpdateValue overwrites
		/// it with a fixed range.
		/// </summary>
		private short yMax, yMin;
	     		   
		//add an active variable for indicating active state.
		private bool active = false;
   	   
		
		/// <summary>
		/// Builds the spectrum, time panel and buttons, then declares the parameters this view
		/// watches; pageController is kept for the UserState state machine.
		/// </summary>
		public SIPhaseCalibrationViewController( IModel model, DynamicForm parent,  PageController pageController  )
			: base( model, parent )
		{	
			this.pageController = pageController;
			this.theViewPanel.Location = new Point(0, 60);
			this.theViewPanel.Row = 3;
			
			this.LocalName = "GUI.Calibration.PhaseCalibrationView";
			this.LocalHelp = "Help2270.SIPhaseCalibrationView";

			#region Create View

			Controller controller = null;
			
			// SpectrumController
			controller = new SISpectrumController(model, this.theViewPanel, this.form, true, true, false, this);
			// Added first, so the spectrum controller is controllers[0], the index that
			// UpdateValue, OnEnter and OnExit cast and use.
			this.controllers.Add(controller);
			((SISpectrumController)controller).Spectrum.Row = 3;
			((SISpectrumController)controller).Spectrum.Column = 0;
			((SISpectrumController)controller).ControllerName = "Phase";

			timeParameters = ParameterFactory.CreateScalarParameter("TimeParamSelected", ParameterDataType.String, new object[] {"PhaseCalibrationTime", "ElapsedTime"});
			timeParameters.DefaultValue = "ElapsedTime";
			// Value is set explicitly after DefaultValue, so the panel starts on
			// "PhaseCalibrationTime" rather than the default "ElapsedTime".
			timeParameters.Value = "PhaseCalibrationTime";
			
			valuePanelTime = new CppValuePanel(this.theViewPanel, false);
			valuePanelTime.PanelSize = CppValuePanel.PanelSizes.Normal;
			valuePanelTime.ElementClass = ElementClass.ValuePanel;
			valuePanelTime.ToleranceParamValueVisible = false;
			valuePanelTime.ParamLabel.ActivePossible = true;
			this.theViewPanel.CppControls.Add(valuePanelTime);
			valuePanelTime.Row = 11;
			valuePanelTime.Column = 0;
			// Position comes from the grid cells: x = 15 * (Column - panel Column), y = LineHeight
			// * (Row - panel Row); with Row 11 and panel Row 3 the panel sits 8 line heights below
			// the panel top.
			valuePanelTime.Location = new Point(15 * (valuePanelTime.Column - theViewPanel.Column), CppControlStyle.LineHeight * (valuePanelTime.Row - theViewPanel.Row));			  
			// Clicking the parameter label opens the drop-down that switches between the two time
			// parameters.
			valuePanelTime.ParamLabel.Click += new System.EventHandler(this.valuePanelTime_LabelClick);			
			
			// Resolved after timeParameters.Value is set, so it starts as the
			// "PhaseCalibrationTime" parameter. It is subscribed here so that
			// timeParameters_AfterChange always has a live handler to detach.
			selectedParameter = this.GetParameter(timeParameters.ValueString);
			selectedParameter.AfterChange += new ParameterEventHandler(this.selectedParameter_AfterChange);
			timeParameters.AfterChange += new ParameterEventHandler(this.timeParameters_AfterChange);

			// TAKT ON/OFF "Calibration" Button
			// Border is default so set to unknown	
			phaseCalibrationButton = new CppLabel(this.theViewPanel);
			phaseCalibrationButton.Row = 12;
			phaseCalibrationButton.Column = 0;
			phaseCalibrationButton.TextAlign = CppTextAlign.MiddleCenter;
			// y = 21 * (12 - 3) = 189, one fixed 21-pixel step per row below the panel's row 3.
			phaseCalibrationButton.Location = new Point(55, 21 * (phaseCalibrationButton.Row - this.theViewPanel.Row));		
			phaseCalibrationButton.Size = new Size(130, 30);
			phaseCalibrationButton.ElementClass = ElementClass.Button;
			phaseCalibrationButton.ActivePossible = true;
			phaseCalibrationButton.Border = BorderStyle.BorderNone;
			this.theViewPanel.CppControls.Add(phaseCalibrationButton);
			phaseCalibrationButton.Click += new System.EventHandler(this.phaseCalibrationButton_Click);
			// Starts hidden; UpdateValue shows it only while a calibration or verification is
			// running.
			phaseCalibrationButton.Visible = false;

			// Calibration button
			phaseCorrectionStartButton = new CppLabel(this.theViewPanel);
			phaseCorrectionStartButton.Row = 12;
			phaseCorrectionStartButton.Column = 1;
			phaseCorrectionStartButton.TextAlign = CppTextAlign.MiddleCenter;
			phaseCorrectionStartButton.Location = new Point(2, 21 * (phaseCorrectionStartButton.Row - this.theViewPanel.Row));		
			this.phaseCorrectionStartButton.Size = new Size(116, 30);
			phaseCorrectionStartButton.ElementClass = ElementClass.Button;
			phaseCorrectionStartButton.ActivePossible = true;
			phaseCorrectionStartButton.Border = BorderStyle.BorderNone;
			this.theViewPanel.CppControls.Add(phaseCorrectionStartButton);
			phaseCorrectionStartButton.Click += new System.EventHandler(this.phaseCorrectionStartButton_Click);
			// The start and verify buttons sit side by side at x 2 and 122, each 116 wide. The
			// calibration button at x 55 and 130 wide overlaps them, so UpdateValue shows either
			// that button or this pair.
			phaseCorrectionStartButton.Visible = true;

			// Verify button 
			phaseVerifyStartButton = new CppLabel(this.theViewPanel);
			phaseVerifyStartButton.Row = 12;
			phaseVerifyStartButton.Column = 2;
			phaseVerifyStartButton.TextAlign = CppTextAlign.MiddleCenter;
			phaseVerifyStartButton.Location = new Point(122, 21 * (phaseVerifyStartButton.Row - this.theViewPanel.Row));		
		    this.phaseVerifyStartButton.Size = new Size(116, 30);
			phaseVerifyStartButton.ElementClass = ElementClass.Button;
			phaseVerifyStartButton.ActivePossible = true;
			phaseVerifyStartButton.Border = BorderStyle.BorderNone;
			this.theViewPanel.CppControls.Add(phaseVerifyStartButton);
			phaseVerifyStartButton.Click += new System.EventHandler(this.phaseVerifyStartButton_Click);
			phaseVerifyStartButton.Visible = true;

			#endregion

			// parameters is sized to match parameterNames; UpdateValue reads parameters[index] and
			// acts only on "CalibrationState", so "MeasState" changes update nothing here.
			this.parameterNames = new string[2];
			// valuePanels and buttons
			this.parameterNames[0] = "CalibrationState";
			this.parameterNames[1] = "MeasState";            
            this.parameters = new IParameter[2];

            InitActiveElementManager();
            //following parameters doesn't belong to selected state object.
            Controller.viewName = "";
		}

		/// <summary>
		/// enable calibration and verify button, disable the switch button
		/// </summary>
		protected void EnableCalibrationAndVerifyButtons() {	
			// Restores the idle layout: the stop button is hidden and disabled, and both start
			// buttons are shown, enabled and given their start texts. It is called on every return
			// to the Enter state.
			ILocalizationManager localization = this.model.Localization;

			this.phaseCalibrationButton.Text   = localization.GetString("GUI.Calibration.SIStart");
			this.phaseCalibrationButton.Enabled = false;
			this.phaseCalibrationButton.Visible = false;

			this.phaseCorrectionStartButton.Text = localization.GetString("GUI.Calibration.SIStart");
			this.phaseCorrectionStartButton.Enabled = true;
			this.phaseCorrectionStartButton.Visible = true;

			this.phaseVerifyStartButton.Text = localization.GetString("GUI.Calibration.StartVerify");
			this.phaseVerifyStartButton.Enabled = true;
			this.phaseVerifyStartButton.Visible = true;
		}


		/// <summary>
		/// Formats the selected time parameter into the panel text on value or domain changes; data
		/// types other than date/time and time span leave the text unchanged.
		/// </summary>
		private void selectedParameter_AfterChange(object sender, ParameterEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;
			if (parameter == null)
				return;

			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.ValueDomain:
					switch (parameter.DataType)
					{
						case ParameterDataType.DateTime:
						case ParameterDataType.DateTimeZone:
							this.valuePanelTime.ValueText = form.PreferencesParameters.DateTimeFormat.Format( parameter.ValueDateTime, false );
							break;

						// Produces [d.]hh:mm:ss, because ':' in a custom numeric format is copied
						// literally; 1 day 2 h 3 min 4 s gives "1.02:03:04", and 3 min 4 s gives
						// "00:03:04".
						case ParameterDataType.TimeSpan:
							TimeSpan sp = parameter.ValueTimeSpan;
							System.Text.StringBuilder sb = new System.Text.StringBuilder(null, 16);
							if (sp.Days > 0)
                                sb.Append(sp.Days.ToString() + ".");
							sb.Append(sp.Hours.ToString("00:"));
							sb.Append(sp.Minutes.ToString("00:"));
							sb.Append(sp.Seconds.ToString("00"));
							this.valuePanelTime.ValueText = sb.ToString();
							break;
					}
					break;
			}
		}

		/// <summary>
		/// Handles the closing drop-down list. Nothing happens on cancel or when no object was
		/// chosen.
		/// </summary>
		protected override void SelectedItem( bool ok )
		{
			base.SelectedItem( ok );
			if ( !ok )
				return;

			if ( this.dropDownSelectedObject != null )
			{
				// A nonzero ActiveDropDown closes all lists instead of applying the choice.
				if ( form.ActiveDropDown != 0 )
                    //have pressed the menu button on the key board.   
					CloseAll();
				else
				{
					IParameter parameter;
					parameter = this.GetParameter( (string)this.dropDownSelectedObject );
					// Storing the chosen name raises timeParameters_AfterChange, which rebinds the
					// panel to that parameter.
					this.timeParameters.Value = parameter.Name;

					this.Closed();
				}
			}
		}

		
		/// <summary>
		/// Builds a two-entry drop-down from the two names in timeParameters' value domain. Each
		/// entry shows the parameter's LocalName and returns its Name to SelectedItem.
		/// </summary>
		private void valuePanelTime_LabelClick(object sender, EventArgs e)
		{
			CppControl control = sender as CppControl;			
			control.IsActive = true;
			// The list takes the label's width only at Normal panel size; otherwise 0 is passed.
			int width = 0;
			if ((int)this.valuePanelTime.PanelSize == (int)CppValuePanel.PanelSizes.Normal)
				width = control.Width;

			string[] names = new string[2];
			object[] objs = new object[2];			
			bool[] subs = new bool[2];

			IParameter param = this.GetParameter( (string)this.timeParameters.ValueDomain.List[0].Value );
			names[0] = param.LocalName;		
			objs[0] = param.Name;
			param = this.GetParameter( (string)this.timeParameters.ValueDomain.List[1].Value );
			names[1] = param.LocalName;
			objs[1] = param.Name;
			subs[0] = false;
			subs[1] = false;
			// Highlights the entry matching the current choice: index 1 when the second domain
			// name is selected, else 0.
			int priorIndex = 0;
			if ( (string)objs[1] == this.timeParameters.ValueString )
				priorIndex = 1;

			CppDropDownList.DropDownContents contents = new CppDropDownList.DropDownContents();
			contents.Indentation = null; 
			contents.SelectionNames = names; 
			contents.SelectionObjects = objs; 
			contents.PriorIndex = priorIndex; 
			contents.SubMenuIndication = subs;
            this.ShowDropDownList(contents, control.GlobalLocation, width, true); 
		}

		/// <summary>
		/// Rebinds the panel when the time selection changes. The handler is detached from the old
		/// parameter before the field is replaced, so the old parameter stops writing into the
		/// panel. This handler sets only the label text.
		/// </summary>
		private void timeParameters_AfterChange(object sender, ParameterEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;
			if (parameter == null)
				return;

			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.ValueDomain:
					this.selectedParameter.AfterChange -= new ParameterEventHandler(this.selectedParameter_AfterChange);
					this.selectedParameter = this.GetParameter( parameter.ValueString );
					this.valuePanelTime.ParamText = this.selectedParameter.LocalName;
					this.selectedParameter.AfterChange += new ParameterEventHandler(this.selectedParameter_AfterChange);
					break;
			}
		}
		
			
		/// <summary>
		/// Reacts to a watched parameter by its index; undefined or missing parameters are ignored.
		/// </summary>
		public override void UpdateValue(int index)
		{
			IParameter parameter = this.parameters[index];
			if (parameter == null || parameter.Undefined)
				return;

			ILocalizationManager localization = this.model.Localization;
			switch (parameter.Name)
			{
				case "CalibrationState":
					// Outer switch on the page's UserState, inner on the reported
					// CalibrationState; any pair not listed leaves the UI and state unchanged.
					switch (((SICalibrationPageController)pageController).UserState)
					{
						case SICalibrationPageController.userStates.Enter:
                            switch ((CalibrationState)parameter.Value)
							{
                                case CalibrationState.UserRejectPhase:
                                case CalibrationState.SuccessPhaseVerify:
                                case CalibrationState.SuccessPhaseCalib:
                                // These end states reset the spectrum to a fixed Y range, show
                                // calibration time and restore the start buttons. After a phase
                                // rejection or a finished phase measurement, both start buttons
                                // stay visible but disabled.
                                case CalibrationState.PhaseMeasurementDone:
                                    ((SISpectrumController)this.controllers[0]).Spectrum.YMaxValue = (short)0x0fa0; 
                                    ((SISpectrumController)this.controllers[0]).Spectrum.YMinValue = (short)0;

									this.timeParameters.Value = "PhaseCalibrationTime";

									this.EnableCalibrationAndVerifyButtons();
                                    if ((CalibrationState)parameter.Value == CalibrationState.UserRejectPhase ||
                                        (CalibrationState)parameter.Value == CalibrationState.PhaseMeasurementDone)
                                    {
                                        this.phaseCorrectionStartButton.Enabled = false;
                                        this.phaseVerifyStartButton.Enabled = false;
                                    }

									break;

                                // A running calibration reported while in Enter moves to
                                // PhaseCalibrating, shows the Stop button and switches the panel
                                // to elapsed time.
                                case CalibrationState.InternalPhaseCalibration:
                                case CalibrationState.AcousticPhaseCorrMeas3541:
                                  ((SICalibrationPageController)this.pageController).UserState = SICalibrationPageController.userStates.PhaseCalibrating;
									this.phaseCalibrationButton.Text   = localization.GetString("GUI.Calibration.SIStop");
									this.phaseCalibrationButton.Enabled = true;
									this.phaseCalibrationButton.Visible = true;

                                    this.timeParameters.Value = "ElapsedTime"; 

									this.phaseCorrectionStartButton.Enabled = false;
									this.phaseCorrectionStartButton.Visible = false;
									this.phaseVerifyStartButton.Enabled = false;
									this.phaseVerifyStartButton.Visible = false;
									break;

                                // A running verification moves to PResIVerify with the same
                                // layout, but with the stop-verify text.
                                case CalibrationState.PResISpectrumMeas3541:
                                case CalibrationState.PResISpectrumMeas4297:
                                    ((SICalibrationPageController)this.pageController).UserState = SICalibrationPageController.userStates.PResIVerify;

									this.phaseCalibrationButton.Text   = localization.GetString("GUI.Calibration.StopVerify");
									this.phaseCalibrationButton.Enabled = true;
									this.phaseCalibrationButton.Visible = true;

									this.timeParameters.Value = "ElapsedTime";

									this.phaseCorrectionStartButton.Enabled = false;
									this.phaseCorrectionStartButton.Visible = false;
									this.phaseVerifyStartButton.Enabled = false;
									this.phaseVerifyStartButton.Visible = false;
									break;
							}
							break;

						case SICalibrationPageController.userStates.PhaseCalibrating:
                            switch ((CalibrationState)parameter.Value)
							{
                                case CalibrationState.Stopped:
                                case CalibrationState.SuccessPhaseVerify:
                                case CalibrationState.SuccessPhaseCalib:
                                    ((SICalibrationPageController)this.pageController).UserState = SICalibrationPageController.userStates.Enter;

									this.timeParameters.Value = "PhaseCalibrationTime";

									this.EnableCalibrationAndVerifyButtons();
									break;

                                // When phase correction finishes, verification is started
                                // automatically and the state waits in WaitPhase1 until a spectrum
                                // measurement state arrives.
                                case CalibrationState.PhaseCorrDone3541:
                                case CalibrationState.PhaseCorrDone4297:
                                    form.Dispatcher.PutCommand("StartPhaseVerify");
                                    ((SICalibrationPageController)this.pageController).UserState = SICalibrationPageController.userStates.WaitPhase1;

									break;
							}
							break;

						case SICalibrationPageController.userStates.PResIVerify:
                            switch ((CalibrationState)parameter.Value)
							{
                                // When verification finishes, ContinueCalibration and then
                                // StopPhaseCalibration are posted, userCancel is set and the state
                                // becomes WaitPhase2. The button is disabled so the same commands
                                // cannot be sent again from its click handler.
                                case CalibrationState.PResIDone3541:
                                case CalibrationState.PResIDone4297:
									((SICalibrationPageController)this.pageController).UserState = SICalibrationPageController.userStates.WaitPhase2;
									this.phaseCalibrationButton.Enabled = false;
                                    form.Dispatcher.PutCommand("ContinueCalibration");
                                    form.Dispatcher.PutCommand("StopPhaseCalibration");
									((SICalibrationPageController)this.pageController).userCancel = true;
									break;

                                case CalibrationState.Stopped:
                                    ((SICalibrationPageController)this.pageController).UserState = SICalibrationPageController.userStates.Enter;
									this.timeParameters.Value = "PhaseCalibrationTime";
									this.EnableCalibrationAndVerifyButtons();
									break;
							}
							break;

						case SICalibrationPageController.userStates.WaitPhase1:
							switch ((CalibrationState)parameter.Value)
							{
								// Only the button text changes here; the button was already shown
								// when PhaseCalibrating was entered.
								case CalibrationState.PResISpectrumMeas3541:
								case CalibrationState.PResISpectrumMeas4297:
									((SICalibrationPageController)this.pageController).UserState = SICalibrationPageController.userStates.PResIVerify;

									this.phaseCalibrationButton.Text = localization.GetString("GUI.Calibration.StopVerify");
									break;

								case CalibrationState.Stopped:
									((SICalibrationPageController)this.pageController).UserState = SICalibrationPageController.userStates.Enter;
									this.timeParameters.Value = "PhaseCalibrationTime";

									this.EnableCalibrationAndVerifyButtons();
                                    break;
							}
							break;

						case SICalibrationPageController.userStates.WaitPhase2:
							switch ((CalibrationState)parameter.Value)
							{
								// Any of these final states ends the wait and returns the screen
								// to its idle layout.
								case CalibrationState.Stopped:
								case CalibrationState.UserReject:
								case CalibrationState.MeasurementDone:
								case CalibrationState.SuccessPhaseVerify:
								case CalibrationState.SuccessPhaseCalib:
									((SICalibrationPageController)this.pageController).UserState = SICalibrationPageController.userStates.Enter;
									this.timeParameters.Value = "PhaseCalibrationTime";

									this.EnableCalibrationAndVerifyButtons();
									break;
							}
							break;							
					}
					break;
			}			
		}
		
		/// <summary>
		/// Sends the stop or continue command that matches the current UserState; in Done it opens
		/// the measurement page, and in other states it does nothing.
		/// </summary>
		private void phaseCalibrationButton_Click(object sender, EventArgs e)
		{
			CppControl Control = sender as CppControl;
			Control.IsActive = true;

			switch ( ((SICalibrationPageController)this.pageController).UserState )
			{
				default:
					break;

				case SICalibrationPageController.userStates.PhaseCalibrating:
					form.Dispatcher.PutCommand("StopPhaseCalibration");
					((SICalibrationPageController)this.pageController).userCancel = true;
					break;

				case SICalibrationPageController.userStates.PResIVerify:
                    form.Dispatcher.PutCommand("StopPhaseVerify");
					break;                                                                                

				case SICalibrationPageController.userStates.WaitPhase2:
                    form.Dispatcher.PutCommand("ContinueCalibration");
                    form.Dispatcher.PutCommand("StopPhaseCalibration");
					((SICalibrationPageController)this.pageController).userCancel = true;
					break;

				case SICalibrationPageController.userStates.Done:
					applicationController.OnEnterMeasurementPage();
					break;
			}
		}
		
		private void phaseCorrectionStartButton_Click(object sender, EventArgs e)
		{
			CppControl Control = sender as CppControl;
			Control.IsActive = true;
			switch ( ((SICalibrationPageController)this.pageController).UserState )
			{
				case SICalibrationPageController.userStates.Enter:
                    // Only acts in the Enter state; the two start buttons differ only in the
                    // fourth argument, 1 here and 0 for verify.
                    form.Dispatcher.PutCommand("StartPhaseCalibration", true, true, 1, 0);
					break;
			}
		}

		private void phaseVerifyStartButton_Click(object sender, EventArgs e)
		{
			CppControl Control = sender as CppControl;
			Control.IsActive = true;
			switch ( ((SICalibrationPageController)this.pageController).UserState )
			{
				case SICalibrationPageController.userStates.Enter:
                    form.Dispatcher.PutCommand("StartPhaseCalibration", true, true, 0, 0);
					break;
			}
		}

		/// <summary>
		/// Runs once per visit: posts "InitializePhaseCalibration", saves the spectrum Y range,
		/// forces UserState to Enter and asks the page to refresh its UI.
		/// </summary>
		public override void OnEnter()
		{
			if (this.active)
				return;

			this.active = true;

			base.OnEnter();

            form.Dispatcher.PutCommand("InitializePhaseCalibration");
			
			// Saved here so OnExit can undo the fixed range that UpdateValue applies.
			yMax = ((SISpectrumController)this.controllers[0]).Spectrum.YMaxValue;
			yMin = ((SISpectrumController)this.controllers[0]).Spectrum.YMinValue;

			((SICalibrationPageController)this.pageController).UserState = SICalibrationPageController.userStates.Enter;
		  
			((SICalibrationPageController)this.pageController).UpdateUIState();
		}

		/// <summary>
		/// Mirrors OnEnter: posts "TerminatePhaseCalibration" and restores the saved Y range, but
		/// only if OnEnter ran first.
		/// </summary>
		public override void OnExit()
		{
			if (!this.active)
				return;

			this.active = false;
			base.OnExit();

			form.Dispatcher.PutCommand("TerminatePhaseCalibration");

			((SISpectrumController)this.controllers[0]).Spectrum.YMaxValue = yMax;
			((SISpectrumController)this.controllers[0]).Spectrum.YMinValue = yMin;
		}

		/// <summary>
		/// Disposes child controllers and detaches every handler attached in the constructor.
		/// timeParameters is disposed and nulled because this class created it, while
		/// selectedParameter comes from GetParameter and is only unsubscribed. base.Dispose runs in
		/// finally, so it still runs if cleanup throws.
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
							int count = this.controllers.Count;
							for (int i = 0; i < count; i++)
								((Controller)this.controllers[i]).Dispose();

							this.Disconnect();

							this.valuePanelTime.ParamLabel.Click -= new System.EventHandler(this.valuePanelTime_LabelClick);

							if (this.timeParameters != null)
							{
								this.timeParameters.AfterChange -= new ParameterEventHandler(this.timeParameters_AfterChange);
								IDisposable disposableParameter = this.timeParameters as IDisposable;
								disposableParameter.Dispose();
								this.timeParameters = null;
							}
							if (this.selectedParameter != null)
								this.selectedParameter.AfterChange -= new ParameterEventHandler(this.selectedParameter_AfterChange);

							this.phaseCalibrationButton.Click -= new System.EventHandler(this.phaseCalibrationButton_Click);
							this.theViewPanel.CppControls.Remove(this.phaseCalibrationButton);
							this.phaseCalibrationButton.Dispose();
							this.phaseCalibrationButton = null;

							this.phaseCorrectionStartButton.Click -= new System.EventHandler(this.phaseCorrectionStartButton_Click);
							this.theViewPanel.CppControls.Remove(this.phaseCorrectionStartButton);
							this.phaseCorrectionStartButton.Dispose();
							this.phaseCorrectionStartButton = null;

							this.phaseVerifyStartButton.Click -= new System.EventHandler(this.phaseVerifyStartButton_Click);
							this.theViewPanel.CppControls.Remove(this.phaseVerifyStartButton);
							this.phaseVerifyStartButton.Dispose();
							this.phaseVerifyStartButton = null;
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
		/// Disconnects each child controller before the base, in list order.
		/// </summary>
		public override void Disconnect()
		{
			int count = this.controllers.Count;
			for (int i = 0; i < count; i++)
				((Controller)this.controllers[i]).Disconnect();
			base.Disconnect();
		}
		
		/// <summary>
		/// Connects each child controller before the base, in list order.
		/// </summary>
		public override void Connect()
		{
			int count = this.controllers.Count;
			for (int i = 0; i < count; i++)
				((Controller)this.controllers[i]).Connect();
			base.Connect();
		}

		/// <summary>
        /// Not used anymore with the 2270, since we don't need to lock the Store button
        /// when this state is selected. 
		/// </summary>
		public bool SetupChangesLocked
		{
			// The setter discards the assigned value, so assignments change nothing.
			set
			{
            }
		}

		/// <summary>
		/// No XML elements are read for this view.
		/// </summary>
		protected override void ParseElement(BKXmlTextReader xmlReader)
		{
		}

		/// <summary>
		/// Writes nothing, so this view adds nothing to the saved XML.
		/// </summary>
		public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
		{
		}
	}
}
