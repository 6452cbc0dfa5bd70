/*
 * Drives the status panel for logging measurements: it binds status-panel controls to model
 * parameters, refreshes labels when parameters change, and lets the user step or set a time cursor
 * through the logged results. The constructor starts a background thread that cycles the freeze
 * button through three images while freezeUpdate is set, and Dispose stops that thread by clearing
 * freezeThreadRunning and waiting on freezeThreadExitEvent. ActivateStatusPanel builds the
 * parameter name table, and UpdateValue reads some entries by position (2, 3 and 17), so the order
 * of that table matters. Button and label clicks change FreezeMode through the form's dispatcher
 * or queue callbacks that move CurrentDateTime, and the time cursor input panel freezes the
 * display while it is open.
 */
using System;
using System.Text;
using System.Drawing;
using System.Windows.Forms;

using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Adds logging-specific behaviour on top of StatusPanelController: freeze/live handling,
    /// stepping between logged periods and a time cursor editor.
    /// </summary>
    public class LoggingStatusPanelController : StatusPanelController, ILocalizable
    {
        /// <summary>
        /// Read by the animation thread on every pass; the icon only animates while this is true,
        /// which UpdateValue sets when FreezeMode is false (live).
        /// </summary>
        bool freezeUpdate = false;
        /// <summary>
        /// FreezeMode as it was when the time cursor panel opened, so cancelling the panel can put
        /// the display back to live.
        /// </summary>
        bool wasFrozen = false;
        Thread freezeThread;
        /// <summary>
        /// Set before the animation thread starts. Dispose clears it to make the loop end.
        /// </summary>
        volatile bool freezeThreadRunning = false;
        /// <summary>
        /// Signalled by doFreeze once its loop ends; Dispose blocks on it so the thread has stopped
        /// touching the freeze button before base disposal runs.
        /// </summary>
        System.Threading.AutoResetEvent freezeThreadExitEvent = new System.Threading.AutoResetEvent(false);

        #region Constructor

        //----------------------------------------------------------------------------------
        public LoggingStatusPanelController(IModel model, CppStatusPanel parent, DynamicForm form, BKXmlTextReader xmlReader, String type)
            : base(model, parent, form, type)

            
        {
            // The animation thread starts in the constructor and runs until Dispose, independent
            // of whether the panel is active.
            freezeThread = new Thread(new System.Threading.ThreadStart(this.doFreeze));
            freezeThread.Name = "Freeze/Live Icon";
            // Must be true before Start, otherwise doFreeze could see false and exit at once, and
            // Dispose would then skip the wait.
            freezeThreadRunning = true;
            freezeThread.Start();

            // Every subscription made here is removed in Dispose with a new delegate of the same
            // target and method, which matches under delegate equality.
            statusPanel.FreezeButton.Click += new EventHandler(FreezeButton_Click);
            statusPanel.NextLoggingButton.Click += new EventHandler(NextLoggingButton_Click);
            statusPanel.PreviousLoggingButton.Click += new EventHandler(PreviousLoggingButton_Click);
            statusPanel.SampleLabel.Click += new EventHandler(SampleLabel_Click);
            statusPanel.TimeCursorLabel.Click += new EventHandler(TimeCursorLabel_Click);
            form.CursorActiveWhenUnfrozen += new EventHandler(form_CursorActiveWhenUnfrozen);

        }//------------------------------------------------------------------------------------


        //----------------------------------------------------------------------------------
        protected override void Dispose(bool disposing)
        {
            // Guards against a second Dispose call waiting on an exit event that has already been
            // consumed.
            if (!disposed)
            {
                try
                {
                    if (disposing)
                    {
                        // Detaches handlers first so no click reaches this controller while it is
                        // being torn down.
                        statusPanel.FreezeButton.Click -= new EventHandler(FreezeButton_Click);
                        statusPanel.NextLoggingButton.Click -= new EventHandler(NextLoggingButton_Click);
                        statusPanel.PreviousLoggingButton.Click -= new EventHandler(PreviousLoggingButton_Click);
                        statusPanel.SampleLabel.Click -= new EventHandler(SampleLabel_Click);
                        statusPanel.TimeCursorLabel.Click -= new EventHandler(TimeCursorLabel_Click);
                        form.CursorActiveWhenUnfrozen -= new EventHandler(form_CursorActiveWhenUnfrozen);

                        // Clearing the flag makes doFreeze leave its loop at its next check, so
                        // this wait can last up to one animationTime sleep.
                        if (freezeThreadRunning) 
                        {
                            freezeThreadRunning = false;
                            freezeThreadExitEvent.WaitOne();
                        

                        }
                    }
                }
                finally
                {
                    // In finally so base disposal still runs if unsubscribing or waiting throws.
                    base.Dispose(disposing);
                }
            }

        }//------------------------------------------------------------------------------------

        /// <summary>
        /// Animation loop of the freeze button: each pass advances FREEZEANIMATION1 to 2 to 3, and
        /// any other image name (including 3) goes back to 1, then sleeps animationTime.
        /// </summary>
        private void doFreeze()
        {
            while (freezeThreadRunning)
            {
                if (freezeUpdate)
                {
                    // The current image name is the only animation state, so an image set
                    // elsewhere (for example by UpdateValue) restarts the cycle from that point.
                    switch (form.StatusPanel.FreezeButton.ImageName)
                    {
                        case "FREEZEANIMATION1":
                            form.StatusPanel.FreezeButton.ImageName = "FREEZEANIMATION2";
                            break;
                        case "FREEZEANIMATION2":
                            form.StatusPanel.FreezeButton.ImageName = "FREEZEANIMATION3";
                            break;
                        default:
                            form.StatusPanel.FreezeButton.ImageName = "FREEZEANIMATION1";
                            break;
                    }
                    
                }
                Thread.Sleep(animationTime);
            }
            // Reached only after Dispose clears freezeThreadRunning; releases the Dispose call
            // blocked on this event.
            freezeThreadExitEvent.Set();
        }
        #endregion

        #region Update

        //----------------------------------------------------------------------------------
        public override void UpdateValue(int index)
        {
            // index refers to the parameters array built in ActivateStatusPanel; the switch
            // dispatches on the parameter's name, and names not listed fall through to the base
            // class.
            IParameter parm = parameters[index];
            string name = parm.Name;
            IParameter setup;
            switch (name)
            {
                case "AutoCICCheckOn":
                case "ElapsedTime-Result":
                    // Both the AutoCIC setting and the elapsed time feed the same label, so either
                    // change re-evaluates which one is shown.
                    setup = model.SetupParameters["AutoCICCheckOn"];
                    if ((setup != null) && setup.ValueBoolean)
                    {
                        this.statusPanel.TimeLabel.Text = model.Localization.GetString("GUI.StatusPanel.AutoCIC");
                    }
                    else
                    {
                        // parameters[3] is ElapsedTime-Result in the table built by
                        // ActivateStatusPanel.
                        statusPanel.TimeLabelText = parameters[3].Text();
                    }
                    break;
                case "CurrentLoggingTime-Result":
                    // The time cursor is formatted differently when the result selector is on
                    // Report; this flag is passed on to FormatTime.
                    bool resultsInTabs = ((OutputParameterGroupIndex)GetParameter("ResultSelector").Value == OutputParameterGroupIndex.Report);
                    if (parm.Undefined)
                    {
                        statusPanel.TimeCursorLabel.Text = model.Localization.GetString("GUI.Undefined");
                    }
                    else
                    {
                        statusPanel.TimeCursorLabel.Text = form.PreferencesParameters.DateTimeFormat.FormatTime((DateTimeZone)parm.Value, false, resultsInTabs);
                    }
                    break;
                case "DateFormat":
                    // Date and decimal format changes only affect how times are shown, so both
                    // time labels are re-rendered by name.
                    UpdateValue("CurrentLoggingTime-Result");
                    UpdateValue("ElapsedTime-Result");
                    break;
                case "DecimalPoint":
                    UpdateValue("CurrentLoggingTime-Result");
                    UpdateValue("ElapsedTime-Result");
                    break;
                case "FreezeMode":
                    // FreezeMode true (frozen) stops the animation, false (live) starts it; the
                    // image is reset to the first frame in both cases so the cycle starts cleanly.
                    if (parm.ValueBoolean)
                    {
                        freezeUpdate = false;
                        statusPanel.FreezeButton.ImageName = "FREEZEANIMATION1";
                    }
                    else
                    {
                        freezeUpdate = true;
                        statusPanel.FreezeButton.ImageName = "FREEZEANIMATION1";
                    }
                    break;
                case "PersistentOverload-Result":
                    // An undefined overload result leaves the latched indicator as it was instead
                    // of clearing it.
                    if ((parm != null) && (!parm.Undefined))
                    {
                        statusPanel.LatchedOverload = parm.ValueBoolean;
                    }
                    break;
                case "ResultSelector":
                    if (parm.Undefined)
                    {
                        statusPanel.SampleLabel.Text = model.Localization.GetString("GUI.Undefined");
                    }
                    else
                    {
                       statusPanel. SampleLabel.Text = parm.Text();
                    }
                    // Refreshes the time cursor (17) and elapsed time (3) labels, since their text
                    // depends on the selected result group.
                    UpdateValue(17);
                    UpdateValue(3);
                    // For the Total group there are no periods to step through, so the navigation
                    // buttons are hidden and the time cursor cannot be edited.
                    if ((OutputParameterGroupIndex)parm.Value == OutputParameterGroupIndex.Total)
                    {
                        statusPanel.NextLoggingButton.Visible = false;
                        statusPanel.PreviousLoggingButton.Visible = false;
                        statusPanel.TimeCursorLabel.Enabled = false; 
                    }
                    else
                    {
                        statusPanel.NextLoggingButton.Visible = true;
                        statusPanel.PreviousLoggingButton.Visible = true;
                        statusPanel.TimeCursorLabel.Enabled = true;
                    }
                    break; 
                case "TimeFormat":
                    // A time format change re-renders both time labels by index.
                    UpdateValue(17);
                    UpdateValue(3);
                    break;
                // Both names are in the table but need no label update, so they are kept away from
                // the base handler.
                case "CurrentLoggingTime-Set":
                    break;
                case "StartDateTime-Result":
                    break;

                default:
                    base.UpdateValue(index);
                    break;
            }
        }//------------------------------------------------------------------------------------
        #endregion

        //----------------------------------------------------------------------------------
        internal override void ActivateStatusPanel(String type)
        {
            // For each instrument type the tone indication handler is removed before it is
            // possibly added again, so repeated activation does not attach it twice.
            if (model.InstrumentType == InstrumentTypes.Type2250 || model.InstrumentType == InstrumentTypes.Type2270)
            {
                statusPanel.GeneratorButton.Click -= new EventHandler(GeneratorButton_Click);
                statusPanel.SmileyToneStatusIndication.Click -= new EventHandler(CPBToneStatusIndication_Click);
                statusPanel.SmileyToneStatusIndication.Visible = false;

                // CPB logging templates keep the generator visible and enable the tone indication
                // click; other templates hide the generator.
                if (model.TemplateModel.TemplateTypeName == "LoggingCPB" || model.TemplateModel.TemplateTypeName == "EnhancedLoggingCPB")
                {
                    statusPanel.SmileyToneStatusIndication.Click += new EventHandler(CPBToneStatusIndication_Click);				
					statusPanel.GeneratorButton.Click +=new EventHandler(GeneratorButton_Click);
                }
                else
                {
                    statusPanel.GeneratorButton.Click += new EventHandler(GeneratorButton_Click);
                    statusPanel.MakeGeneratorVisible = false;
                }

                // Only called for the 2250 and 2270 types.
                UpdateLineTwo();

            }
            else if (model.InstrumentType == InstrumentTypes.Type2250Light)
            {
                statusPanel.SmileyToneStatusIndication.Click -= new EventHandler(CPBToneStatusIndication_Click);
                statusPanel.SmileyToneStatusIndication.Visible = false;

                if (model.TemplateModel.TemplateTypeName == "LoggingCPB-M1_3")
                    statusPanel.SmileyToneStatusIndication.Click += new EventHandler(CPBToneStatusIndication_Click);

            }
            else if (model.InstrumentType == InstrumentTypes.Type2250MatronLight)
            {
                statusPanel.SmileyToneStatusIndication.Click -= new EventHandler(CPBToneStatusIndication_Click);
                statusPanel.SmileyToneStatusIndication.Visible = false;
                if (model.TemplateModel.TemplateTypeName == "LoggingCPBLight1_1" || model.TemplateModel.TemplateTypeName == "LoggingCPBLight1_3")
                    statusPanel.SmileyToneStatusIndication.Click += new EventHandler(CPBToneStatusIndication_Click);
            }

            this.type = type;
            statusPanel.Type = type;

            // 29 shared entries, plus one CPB status entry for the CPB logging templates listed
            // below.
            int parmCount = 29;
            if (model.TemplateModel.TemplateTypeName == "LoggingCPB" || 
                model.TemplateModel.TemplateTypeName == "EnhancedLoggingCPB" ||
                model.TemplateModel.TemplateTypeName == "LoggingCPB-M1_3" ||
                model.TemplateModel.TemplateTypeName == "LoggingCPBLight1_1" ||
                model.TemplateModel.TemplateTypeName == "LoggingCPBLight1_3")
            {
                parmCount = 30;
               
            }

            // Fresh arrays on each activation; entry positions must stay fixed because UpdateValue
            // and the click handlers use indices 2, 3 and 17 directly.
            parameterNames = new string[parmCount];
            parameters = new IParameter[parmCount];

			parameterNames[0] = "MomentaryOverload";
			parameterNames[1] = "PersistentOverload-Result";
			parameterNames[2] = "MeasState";
			parameterNames[3] = "ElapsedTime-Result";
			parameterNames[4] = "ProjectDirty";
			parameterNames[5] = "ProjectName";
			parameterNames[6] = "Job";
			parameterNames[7] = "FeedBack";
			// Channel-specific names are built by appending the channel name, such as
			// TransducerIcon plus the Ch1 name.
			parameterNames[8] = "TransducerIcon" + Model.ChannelName(TChannels.Ch1);
            parameterNames[9] = "TransducerIcon" + Model.ChannelName(TChannels.Ch2);
            parameterNames[10] = "CalibrationState";
			parameterNames[11] = "IsCalibrated";
			parameterNames[12] = "Device";
            parameterNames[13] = "Input";
            parameterNames[14] = "TransducerId";
			parameterNames[15] = "FreezeMode";
			parameterNames[16] = "StartDateTime-Result";
			parameterNames[17] = "CurrentLoggingTime-Result";
            parameterNames[18] = "TimeFormat";
			parameterNames[19] = "DateFormat";
			parameterNames[20] = "ResultSelector";
            parameterNames[21] = "DecimalPoint";
			parameterNames[22] = "CurrentLoggingTime-Set";
            parameterNames[23] = "AuxOutput";
            parameterNames[24] = "Input" + Model.ChannelName(TChannels.Ch2);
            parameterNames[25] = "TransducerId" + Model.ChannelName(TChannels.Ch2);
            parameterNames[26] = "ChannelUsed";
            parameterNames[27] = "IsCalibrated" + Model.ChannelName(TChannels.Ch2);
            parameterNames[28] = "AutoCICCheckOn";

            // The length check follows from the template test above, so index 29 is only written
            // when it exists.
            if (parameterNames.Length == 30)
            {
                parameterNames[29] = "CPBStatusIndication";
               
            }
            
            // Runs after the name table is complete.
            applicationController.ReConnect(0);

        }//------------------------------------------------------------------------------------

        //----------------------------------------------------------------------------------
        void form_CursorActiveWhenUnfrozen(object sender, EventArgs e)
        {
            // Marks the freeze button active when the form reports the cursor as active while
            // live.
            statusPanel.FreezeButton.IsActive = true;
            
        }//------------------------------------------------------------------------------------

        #region Click Events

        //----------------------------------------------------------------------------------
        void FreezeButton_Click(object sender, EventArgs e)
        {
            ((CppControl)sender).IsActive = true;
            
            // parameters[2] is MeasState; freeze can only be toggled while a measurement is
            // running, so clicks in any other state only activate the button.
            if ((States)parameters[2].Value == States.Running)
            {
                // Toggles FreezeMode through the dispatcher rather than writing it here; the new
                // value comes back through UpdateValue to change the animation.
                if (GetParameter("FreezeMode").ValueBoolean)
                {
                    this.form.Dispatcher.PutParameter(GetParameter("FreezeMode"), false, false, false);
                }

                else
                {
                    this.form.Dispatcher.PutParameter(GetParameter("FreezeMode"), true, false, false);
                }
            }
        }//------------------------------------------------------------------------------------

        //----------------------------------------------------------------------------------
        void NextLoggingButton_Click(object sender, EventArgs e)
        {
            ((CppControl)sender).IsActive = true;
            // The step is queued on the dispatcher instead of run in the click handler; DoNext
            // does the work.
            form.Dispatcher.PutCallback(DoNext, null, false, true);

        }//------------------------------------------------------------------------------------

        //----------------------------------------------------------------------------------
        void DoNext(object args)
        {
            // Stepping through logged periods only makes sense on a frozen display, so live mode
            // is switched off first.
            if (!GetParameter("FreezeMode").ValueBoolean)
            {
                GetParameter("FreezeMode").SetValue(true);
            }
            try
            {
                // Moves the cursor one logging period forward, e.g. 10:00:00 with a 1 s period
                // gives 10:00:01. If reading the period or the addition throws, the exception is
                // discarded and the assignment is skipped.
                CurrentDateTime = CurrentDateTime.Add(GetParameter("LoggingPeriodTimespan-Result").ValueTimeSpan);
            }
            catch
            {
            }
        }//------------------------------------------------------------------------------------

        //----------------------------------------------------------------------------------
        void PreviousLoggingButton_Click(object sender, EventArgs e)
        {
            ((CppControl)sender).IsActive = true;
            form.Dispatcher.PutCallback(DoPrevious, null, false, true);

        }//------------------------------------------------------------------------------------

        //----------------------------------------------------------------------------------
        void DoPrevious(object args)
        {
            // Same freeze rule as DoNext, since stepping backwards also needs a frozen display.
            if (!GetParameter("FreezeMode").ValueBoolean)
            {
                GetParameter("FreezeMode").SetValue(true);
            }
            try
            {
                // Moves the cursor one logging period back, e.g. 10:00:01 with a 1 s period gives
                // 10:00:00; exceptions are discarded as in DoNext.
                CurrentDateTime = CurrentDateTime.Subtract(GetParameter("LoggingPeriodTimespan-Result").ValueTimeSpan);
            }
            catch { }

        }//------------------------------------------------------------------------------------

        /// <summary>
        /// Dispatcher callback queued by CursorDateTime_Changed; args is the boxed DateTime from
        /// the input panel.
        /// </summary>
        void DoSetCurrentLoggingTime(object args)
        {
            CurrentDateTime = (DateTime)args;
        }   

        //----------------------------------------------------------------------------------
        void SampleLabel_Click(object sender, EventArgs e)
        {
            ((CppControl)sender).IsActive = true;

            Point p;

            // Opens the result selector list 15 pixels to the right of the label, e.g. a label at
            // X 40 and width 60 puts it at X 115.
            Point location = statusPanel.SampleLabel.GlobalLocation;
            
            p = new Point(location.X + statusPanel.SampleLabel.Width + 15, statusPanel.SampleLabel.GlobalLocation.Y);
            
            // true indicates that focuscontrol should not be changed
            HandleEnumSetup(p, GetParameter("ResultSelector"), true);

            
        }//------------------------------------------------------------------------------------

        //----------------------------------------------------------------------------------
        void TimeCursorLabel_Click(object sender, EventArgs e)
        {
            ((CppControl)sender).IsActive = true;

            // Passes the clicked control so the input panel can line up with its vertical
            // position.
            ShowTimeCursorInputPanel((CppControl)sender);
            return;

        }//------------------------------------------------------------------------------------

        //----------------------------------------------------------------------------------
        void ShowTimeCursorInputPanel(CppControl sender)
        {
            // Remembers the live/frozen state so TimeCursorInputPanelClosed can undo the forced
            // freeze on cancel.
            wasFrozen = GetParameter("FreezeMode").ValueBoolean;
            if (!wasFrozen)
            {
                form.Dispatcher.PutParameter(GetParameter("FreezeMode"), true, false, false);
            }

            //append label to the side
            Point loc = new Point(120 + form.DigitalInputPanel.Width / 2, sender.GlobalLocation.Y);

            // Prefills the panel with the current logging time from parameters[17],
            // CurrentLoggingTime-Result.
            string dateTime = this.form.PreferencesParameters.DateTimeFormat.Format((DateTimeZone)parameters[17].Value, false);

            String additionalText = model.CurrentUser.Preferences.DateTimeFormat;
            // The title shows the date/time syntax built from the user's format and date
            // separator.
            form.DigitalInputPanel.TitleString = GetDateTimeSyntax(additionalText, model.CurrentUser.Preferences.DateSeparator);

            form.DigitalInputPanel.Initialize(loc, dateTime, additionalText, true);
            // These handlers are attached for each opening and removed in
            // TimeCursorInputPanelClosed, so each opening has one pair attached.
            form.DigitalInputPanel.Closing += new OnClosing(TimeCursorInputPanelClosed);
            form.DigitalInputPanel.LocalDateTimeChanged += new CppDigitalInputPanel.DateTimeChangedEventHandler(CursorDateTime_Changed);
            form.DigitalInputPanel.Visible = true;
            form.DigitInputPanelActiveElementManager.Start();
            form.DigitalInputPanel.RestoreLastActive();
            // The panel is registered as modal here and unregistered on close.
            this.form.AddModalControl(form.DigitalInputPanel);
            form.DigitalInputPanel.BringToFront();
        }//------------------------------------------------------------------------------------

        //----------------------------------------------------------------------------------
        void TimeCursorInputPanelClosed(bool ok)
        {
            // Cancel restores live mode if the display was live before the panel opened; OK leaves
            // it frozen at the chosen time.
            if (!ok)
            {
                // put back to live if it wasn't live when the cursor was changed
                if (!wasFrozen)
                {
                    this.form.Dispatcher.PutParameter(GetParameter("FreezeMode"), false, false, false);

                }


            }
            // Detaching here keeps a later opening from firing this controller's handlers twice.
            form.DigitalInputPanel.Closing -= new OnClosing(TimeCursorInputPanelClosed);
            form.DigitalInputPanel.LocalDateTimeChanged -= new CppDigitalInputPanel.DateTimeChangedEventHandler(CursorDateTime_Changed);
            form.DigitalInputPanel.Visible = false;
            form.DigitInputPanelActiveElementManager.Stop();
            this.form.RemoveModalControl(form.DigitalInputPanel);
        }//------------------------------------------------------------------------------------

        //----------------------------------------------------------------------------------
        void CursorDateTime_Changed(DateTime localDateTime)
        {
            // Each date/time change from the panel is queued so CurrentDateTime is set by the
            // dispatcher, not inside the panel event.
            form.Dispatcher.PutCallback(DoSetCurrentLoggingTime, localDateTime, false, true);

        }//------------------------------------------------------------------------------------
        #endregion
    }

   
}
