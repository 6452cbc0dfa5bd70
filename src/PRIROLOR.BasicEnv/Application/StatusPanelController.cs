/*
 * Keeps an instrument's status panel in step with model parameters and with form and model events.
 * Construct stores the panel, and ActivateStatusPanel builds the list of watched parameter names
 * and calls ReConnect(0); after that the handlers are attached, and Dispose later detaches them
 * and joins the two worker threads. UpdateValue receives an index into parameters, switches on
 * that parameter's name, and updates the path text, state image, transducer icons, the
 * uncalibrated flag, the generator button and the CPB smiley. Momentary overload and underrange
 * values start a background thread that keeps the overload label up for a minimum number of 350 ms
 * polls and then hides it under lock(this). The cached project, job and dirty values, the two
 * recording flags and the status fields are shared between the event handlers and the relation,
 * function and smiley click handlers that derived panels attach.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Xml;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;


namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Acts as a ParameterController for the status panel. It reacts to parameter updates through
    /// UpdateValue and to form and model events through the handlers that Construct subscribes. It
    /// is also an ILocalizable, so a culture change can refresh the relation text.
    /// </summary>
    public class StatusPanelController : ParameterController, ILocalizable
    {
        protected const int animationTime = 500;

        /// <summary>
        /// Holds the panel type passed to ActivateStatusPanel, and the same string is copied to
        /// statusPanel.Type. The logging and building-acoustics branches below compare against
        /// statusPanel.Type.
        /// </summary>
        protected string type;
        /// <summary>
        /// project, job and dirty cache the ProjectName, Job and ProjectDirty parameters as
        /// UpdateValue receives them, and UpdateProjectPath builds the path text from all three.
        /// Until the first update arrives they are null or false, and string concatenation treats a
        /// null as empty.
        /// </summary>
        private string project;
        private string job;
        private bool dirty;
        /// <summary>
        /// Voice commentary and sound recording share one RecordingImage. Each stop handler reads
        /// the other flag to decide whether to switch the image back or hide it.
        /// </summary>
        private bool recordingVoice;
        private bool recordingSound;

        protected CppStatusPanel statusPanel;

        /// <summary>
        /// Indexed as generatorImageOffset + 0 for off and generatorImageOffset + 1 for on. Offset
        /// 0 picks entries 0 and 1. Offset 2 picks entries 2 and 3, which hold the same name, so in
        /// that mode the button shows one image whether the generator is on or off.
        /// </summary>
        private readonly string[] generatorImage = new[] { "GENERATOR_OFF", "GENERATOR_ON", "GENERATOR_OFF_TN", "GENERATOR_OFF_TN" };
        /// <summary>
        /// Only UpdateValueAuxOutput sets this, always to 0 or 2. It starts at 0.
        /// </summary>
        private ushort generatorImageOffset;


        /// <summary>
        /// Status value that ProjectSmiley_Click hands to ShowMeasStatusPanel.
        /// </summary>
        protected uint projStatus;
        /// <summary>
        /// The single-channel overload worker and its run flag. Dispose clears the flag and then
        /// joins the thread. A new worker starts only when this field is null or the previous
        /// thread has ended.
        /// </summary>
        protected Thread myThread = null;
        protected bool threadRunning = false;
        /// <summary>
        /// The worker and run flag for the dual-channel overload and underrange display. They
        /// follow the same start and stop rules as myThread.
        /// </summary>
        protected Thread myDualChThread = null;
        protected bool threadDualChRunning = false;

        /// <summary>
        /// Indexes the four counter and flag slots that DualChThread uses.
        /// NumberOfOverloadUnderranges is 4 and sets the size of both arrays.
        /// </summary>
        enum OverloadUnderrange
        {
            OverloadCh1 = 0,
            OverloadCh2,
            UnderrangeCh1,
            UnderrangeCh2,

            NumberOfOverloadUnderranges
        };
        /// <summary>
        /// Per-slot state for DualChThread. A slot's flag is latched and its counter set to 3 when
        /// the slot is first reported. The counter drops by one on each 350 ms poll, and the flag
        /// is cleared only once the counter is at or below zero and the source no longer reports
        /// that slot.
        /// </summary>
        private struct DualChInfo 
        {
            public int[] cnt;
            public bool[] value;
        }
        /// <summary>
        /// Status value that RelationSmiley_Click hands to ShowMeasStatusPanel.
        /// </summary>
        protected uint relStatus;

        protected object lockEH = new object();



        #region Constructor

        /// <summary>
        /// The base constructor runs before Construct, which uses model, form and
        /// applicationController. This overload does not read xmlReader and does the same work as
        /// the overload that takes only the type.
        /// </summary>
        public StatusPanelController(IModel model, CppStatusPanel parent, DynamicForm form, BKXmlTextReader xmlReader, string type) : base(model, parent, form)
        {
            Construct(parent, type);
        }
        public StatusPanelController(IModel model, CppStatusPanel parent, DynamicForm form, string type) : base(model, parent, form)
        {
            Construct(parent, type);
        }
        /// <summary>
        /// Skips Construct. statusPanel therefore stays null, and this class attaches no panel,
        /// form or model handlers.
        /// </summary>
        public StatusPanelController(IModel model, CppStatusPanel parent, DynamicForm form) : base(model, parent, form)
        {
        }
        /// <summary>
        /// statusPanel has to be assigned before ActivateStatusPanel runs, because that method
        /// already reads and changes the panel's controls. Every handler attached here is detached
        /// again in Dispose, in matching order.
        /// </summary>
        private void Construct(CppStatusPanel parent, string type)
        {
            statusPanel = parent;
            statusPanel.ElementClass = ElementClass.Status;

            // ActivateStatusPanel attaches the generator and smiley click handlers itself,
            // depending on the instrument type and template. Those two are therefore not wired
            // below.
            ActivateStatusPanel(type);


            statusPanel.AnnotationsImage.Click += applicationController.AnnotationsImage_Click;
            statusPanel.PathLabel.Click += pathLabel_Click;
            statusPanel.Transducer1Icon.Click += Transducer1Icon_Click;
            statusPanel.Transducer2Icon.Click += Transducer2Icon_Click;
            // The overload label starts hidden. It becomes visible only in the MomentaryOverload
            // branch of UpdateValue or inside DualChThread.
            statusPanel.OverloadLabel.Visible = false;

            form.ExternalLockBegin += form_ExternalLockBegin;
            form.ExternalLockEnd += form_ExternalLockEnd;
            form.RemainingTimeChanged += form_RemainingTimeChanged;
            form.StartedRecording += form_StartedRecording;
            form.StoppedRecording += form_StoppedRecording;
            form.StatusMessageBegin += form_StatusMessageBegin;
            form.StatusMessageEnd += form_StatusMessageEnd;
            model.CultureChanged += model_CultureChanged;
            model.PersistentData.Changed += PersistentData_Changed;
            model.StartingSoundRecordingIcon += form_StartingSoundRecordingIcon;
            model.StoppingSoundRecordingIcon += form_StoppingSoundRecordingIcon;
            // Updates the connected image whenever the InstrumentConnected system parameter's
            // value or its undefined state changes.
            model.SystemParameters["InstrumentConnected"].AfterChange += InstrumentConnectedAfterChangeHandler;

            // Called last, after all subscriptions are in place.
            model.Localization.Localize(this, "");
        }

        #endregion Constructor


        public CppStatusPanel StatusPanel { get { return statusPanel; } }


        #region Event Handlers

        /// <summary>
        /// On a Type2270 the setup page opens on the channel-2 TransducerId parameter. On other
        /// instrument types it opens on plain "TransducerId".
        /// </summary>
        protected void Transducer2Icon_Click(object sender, EventArgs e)
        {
            ((CppControl) sender).IsActive = true;
            // The suffix is empty except on a Type2270.
            var suffix = model.InstrumentType == InstrumentTypes.Type2270 ? Model.ChannelName(TChannels.Ch2) : "";
            applicationController.EnterSetupPage(new SetupPageEnterArgs(GetParameter("TransducerId" + suffix)));
        }

        /// <summary>
        /// Marks the clicked icon active and opens the setup page on the channel-1 TransducerId
        /// parameter.
        /// </summary>
        protected void Transducer1Icon_Click(object sender, EventArgs e)
        {
            ((CppControl)sender).IsActive = true;
            applicationController.EnterSetupPage(new SetupPageEnterArgs(GetParameter("TransducerId" + Model.ChannelName(TChannels.Ch1))));
        }

        /// <summary>
        /// The form sends the message text as the sender, so a sender that is not a string makes
        /// this cast throw.
        /// </summary>
        protected void form_StatusMessageBegin(object sender, EventArgs e)
        {
            statusPanel.BigText((string)sender);
        }

        /// <summary>
        /// Passing null to BigText removes the message that form_StatusMessageBegin put up.
        /// </summary>
        protected void form_StatusMessageEnd(object sender, EventArgs e)
        {
            statusPanel.BigText(null);
        }

        #endregion Event Handlers


        /// <summary>
        /// The disposed check turns a repeated call into a no-op. The managed teardown runs only
        /// when disposing is true, and base.Dispose runs in the finally block even if one of the
        /// detach steps throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                try
                {
                    if (disposing)
                    {
                        // Detaches the two handlers that ActivateStatusPanel may have attached,
                        // along with everything Construct attached.
                        statusPanel.GeneratorButton.Click -= GeneratorButton_Click;
                        statusPanel.SmileyToneStatusIndication.Click -= CPBToneStatusIndication_Click;
                        statusPanel.SmileyToneStatusIndication.Visible = false;
                        statusPanel.AnnotationsImage.Click -= applicationController.AnnotationsImage_Click;
                        statusPanel.PathLabel.Click -= pathLabel_Click;
                        statusPanel.Transducer1Icon.Click -= Transducer1Icon_Click;
                        statusPanel.Transducer2Icon.Click -= Transducer2Icon_Click;
                        statusPanel.LatchedOverload = false;

                        form.ExternalLockBegin -= form_ExternalLockBegin;
                        form.ExternalLockEnd -= form_ExternalLockEnd;
                        form.RemainingTimeChanged -= form_RemainingTimeChanged;
                        form.StartedRecording -= form_StartedRecording;
                        form.StoppedRecording -= form_StoppedRecording;
                        form.StatusMessageBegin -= form_StatusMessageBegin;
                        form.StatusMessageEnd -= form_StatusMessageEnd;
                        model.CultureChanged -= model_CultureChanged;
                        model.PersistentData.Changed -= PersistentData_Changed;
                        model.StartingSoundRecordingIcon -= form_StartingSoundRecordingIcon;
                        model.StoppingSoundRecordingIcon -= form_StoppingSoundRecordingIcon;
                        model.SystemParameters["InstrumentConnected"].AfterChange -= InstrumentConnectedAfterChangeHandler;

                        model.Localization.RemoveAutoLocalization(this, "");

                        // The run flag is cleared before Join, so the worker leaves its loop after
                        // at most one more 350 ms sleep. Join blocks the caller until that
                        // happens.
                        threadRunning = false;

                        if (myThread != null)
                        {
                            myThread.Join();
                            myThread = null;
                        }
                        // The dual-channel worker checks its flag only after each sleep, so this
                        // Join can also take up to one poll interval.
                        threadDualChRunning = false;
                        if (myDualChThread != null)
                        {
                            myDualChThread.Join();
                            myDualChThread = null;
                        }
                    }
                }
                finally
                {
                    // Call base class implementation.
                    base.Dispose(disposing);
                }
            }
        }

        /// <summary>
        /// Builds "device + job + \ + project". A job of exactly one backslash is treated as the
        /// root and is not repeated. For example, device "Card" with job "\" and project "P1" gives
        /// "Card\P1". With job "\Jobs" it gives "Card\Jobs\P1", and a dirty project adds "*" to
        /// give "Card\Jobs\P1*".
        /// </summary>
        protected virtual void UpdateProjectPath()
        {
            string jobS;
            if ("\\" == job)
            {
                jobS = model.CurrentDevice.Name + "\\" + project;
            }
            else
            {
                jobS = model.CurrentDevice.Name + job + "\\" + project;
            }

            if (dirty)
            {
                jobS = jobS + "*";
            }
            // On Type2250 and Type2270 the annotations image is always shown. Other types show it
            // only when a current annotation container exists and reports annotations.
            if( InstrumentTypes.Type2250 == model.InstrumentType ||InstrumentTypes.Type2270 == model.InstrumentType )
            {
                statusPanel.PathText = jobS;
                statusPanel.AnnotationsImage.Visible = true;
                return;
            }

            statusPanel.PathText = jobS;

            IPersistentDataAnnotationContainer container = model.CurrentAnnotationContainer;

            // Short-circuit evaluation keeps a null container from being dereferenced.
            statusPanel.AnnotationsImage.Visible = container != null && container.HasAnnotations;
        }

        /// <summary>
        /// Runs on its own thread. It polls MomentaryOverload every 350 ms and does at least three
        /// polls, so even a short overload keeps the label up for about 1.05 s. A longer overload
        /// keeps it up until the first poll after the parameter turns false, unless Dispose clears
        /// threadRunning first.
        /// </summary>
        private void OverloadThread()
        {
            IParameter meas_state = GetParameter("MomentaryOverload");

            threadRunning = true;

            int cnt = 0;
            // The cnt < 3 term sets the minimum display time, and the parameter term extends it
            // for as long as the overload lasts.
            while ( (cnt < 3 || meas_state.ValueBoolean) && threadRunning)
            {
                cnt++;
                Thread.Sleep(350);
            }
            // Takes the same lock that UpdateValue holds while it checks for a live worker and
            // starts a new one.
            lock (this)
            {
                if ( parameters[0] != null)
                {
                    statusPanel.OverloadLabel.Visible = false;
                }
            }
        }

        /// <summary>
        /// Shows dual-channel overload and underrange on the overload label for as long as either
        /// is reported, plus a hold time. The overload and underrange parameters are read as Int16
        /// values 0 to 3, where 1 sets the Ch1 slot, 2 sets the Ch2 slot and 3 sets both. The local
        /// ch1 tracks underrange and ch2 tracks overload.
        /// </summary>
        private void DualChThread()
        {
            bool ch1 = false;
            bool ch2 = false;
            DualChInfo state = new DualChInfo();

            state.cnt = new int[(int)OverloadUnderrange.NumberOfOverloadUnderranges];
            state.value = new bool[(int)OverloadUnderrange.NumberOfOverloadUnderranges];
            for (int i = 0; i < (int)OverloadUnderrange.NumberOfOverloadUnderranges; i++)
            {
                state.cnt[i] = 0;
                state.value[i] = false;

            }

            // The current label text is saved here and put back when the loop ends. The
            // single-channel display therefore gets its original text again.
            string oldText = statusPanel.OverloadLabel.Text;
            IParameter overload_state = GetParameter("MomentaryOverloadDualCh");
            IParameter underrange_state = GetParameter("MomentaryUnderrangeDualCh");


            statusPanel.OverloadLabel.Visible = true;

            threadDualChRunning = true;
            bool update = false;
            short overload = overload_state.ValueInt16;
            short underrange = underrange_state.ValueInt16;

            // Worked case: overload reads 1 and then 0. In pass 1, OverloadCh1 latches with cnt 3
            // and the label shows "…Overload1"; after the sleep, cnt is 2. Pass 2 reads 0, but cnt
            // is still above zero, so ch2 stays true and the text is unchanged; cnt drops to 1.
            // Pass 3 brings cnt to 0, every counter is now at or below zero and both values are 0,
            // so the loop ends after about 1.05 s.
            while (!update)
            {
                // Values outside 0 to 3 match no case and leave the underrange slots and ch1 as
                // they were.
                switch (underrange)
                {
                    case 0:
                        if (state.cnt[(int)OverloadUnderrange.UnderrangeCh1] <= 0)
                        {
                            state.value[(int)OverloadUnderrange.UnderrangeCh1] = false;
                        }
                        if (state.cnt[(int)OverloadUnderrange.UnderrangeCh2] <= 0)
                        {
                            state.value[(int)OverloadUnderrange.UnderrangeCh2] = false;
                        }
                        // ch1 is cleared only after both underrange slots have run out their hold
                        // counts. The label therefore keeps its last underrange text during the
                        // hold.
                        if (state.cnt[(int)OverloadUnderrange.UnderrangeCh1] <= 0 &&
                            state.cnt[(int)OverloadUnderrange.UnderrangeCh2] <= 0)
                        {
                            ch1 = false;
                        }
                        break;
                    case 1:
                        ch1 = true;

                        // A slot that is already latched keeps its current countdown. If the same
                        // slot keeps being reported, its counter is not reset to 3 on each poll.
                        if (state.value[(int)OverloadUnderrange.UnderrangeCh1] == false)
                        {
                            state.value[(int)OverloadUnderrange.UnderrangeCh1] = true;
                            state.cnt[(int)OverloadUnderrange.UnderrangeCh1] = 3;
                        }
                        if (state.cnt[(int)OverloadUnderrange.UnderrangeCh2] <= 0)
                        {
                            state.value[(int)OverloadUnderrange.UnderrangeCh2] = false;
                        }
                        break;
                    case 2:
                        ch1 = true;

                        if (state.value[(int)OverloadUnderrange.UnderrangeCh2] == false)
                        {
                            state.value[(int)OverloadUnderrange.UnderrangeCh2] = true;
                            state.cnt[(int)OverloadUnderrange.UnderrangeCh2] = 3;
                        }
                        if (state.cnt[(int)OverloadUnderrange.UnderrangeCh1] <= 0)
                        {
                            state.value[(int)OverloadUnderrange.UnderrangeCh1] = false;
                        }
                        break;
                    case 3:
                        ch1 = true;

                        if (state.value[(int)OverloadUnderrange.UnderrangeCh1] == false)
                        {
                            state.value[(int)OverloadUnderrange.UnderrangeCh1] = true;
                            state.cnt[(int)OverloadUnderrange.UnderrangeCh1] = 3;
                        }
                        if (state.value[(int)OverloadUnderrange.UnderrangeCh2] == false)
                        {
                            state.value[(int)OverloadUnderrange.UnderrangeCh2] = true;
                            state.cnt[(int)OverloadUnderrange.UnderrangeCh2] = 3;
                        }
                        break;
                }
                // The same latching rules as the underrange switch, applied to the overload slots
                // and ch2.
                switch (overload)
                {
                    case 0:
                        if (state.cnt[(int)OverloadUnderrange.OverloadCh1] <= 0)
                        {
                            state.value[(int)OverloadUnderrange.OverloadCh1] = false;
                        }
                        if (state.cnt[(int)OverloadUnderrange.OverloadCh2] <= 0)
                        {
                            state.value[(int)OverloadUnderrange.OverloadCh2] = false;
                        }
                        if (state.cnt[(int)OverloadUnderrange.OverloadCh1] <= 0 &&
                            state.cnt[(int)OverloadUnderrange.OverloadCh2] <= 0)
                        {
                            ch2 = false;
                        }
                        break;
                    case 1:
                        ch2 = true;

                        if (state.value[(int)OverloadUnderrange.OverloadCh1] == false)
                        {
                            state.value[(int)OverloadUnderrange.OverloadCh1] = true;
                            state.cnt[(int)OverloadUnderrange.OverloadCh1] = 3;
                        }
                        if (state.cnt[(int)OverloadUnderrange.OverloadCh2] <= 0)
                        {
                            state.value[(int)OverloadUnderrange.OverloadCh2] = false;
                        }
                        break;
                    case 2:
                        ch2 = true;

                        if (state.value[(int)OverloadUnderrange.OverloadCh2] == false)
                        {
                            state.value[(int)OverloadUnderrange.OverloadCh2] = true;
                            state.cnt[(int)OverloadUnderrange.OverloadCh2] = 3;
                        }
                        if (state.cnt[(int)OverloadUnderrange.OverloadCh1] <= 0)
                        {
                            state.value[(int)OverloadUnderrange.OverloadCh1] = false;
                        }
                        break;
                    case 3:
                        ch2 = true;

                        if (state.value[(int)OverloadUnderrange.OverloadCh1] == false)
                        {
                            state.value[(int)OverloadUnderrange.OverloadCh1] = true;
                            state.cnt[(int)OverloadUnderrange.OverloadCh1] = 3;
                        }
                        if (state.value[(int)OverloadUnderrange.OverloadCh2] == false)
                        {
                            state.value[(int)OverloadUnderrange.OverloadCh2] = true;
                            state.cnt[(int)OverloadUnderrange.OverloadCh2] = 3;
                        }
                        break;
                }

                // When both kinds are active, the order of the words in the combined text depends
                // on whether the OverloadCh1 slot is latched.
                if (ch1 && ch2)
                {
                    if (state.value[(int)OverloadUnderrange.OverloadCh1])
                    {
                        statusPanel.OverloadLabel.Text = model.Localization.GetString("GUI.StatusPanel.OverloadUnderrange");
                    }
                    else
                    {
                        statusPanel.OverloadLabel.Text = model.Localization.GetString("GUI.StatusPanel.UnderrangeOverload");
                    }
                }
                else if (ch2)
                {
                    // A zero current value does not change the text during the hold time, so the
                    // last specific text stays up. A nonzero value selects a key that ends in the
                    // number, for example "GUI.StatusPanel.Overload2".
                    if (overload != 0)
                    {
                        statusPanel.OverloadLabel.Text = model.Localization.GetString("GUI.StatusPanel.Overload" + overload);
                    }
                }
                else
                {
                    if (underrange != 0)
                    {
                        statusPanel.OverloadLabel.Text = model.Localization.GetString("GUI.StatusPanel.Underrange" + underrange);
                    }
                }

                Thread.Sleep(350);

                // All four counters are decremented on every pass, including unlatched ones, so
                // those fall below zero. The checks elsewhere use <= 0 or > 0 only, so a negative
                // count behaves the same as zero.
                state.cnt[(int)OverloadUnderrange.OverloadCh1]--;
                state.cnt[(int)OverloadUnderrange.OverloadCh2]--;
                state.cnt[(int)OverloadUnderrange.UnderrangeCh1]--;
                state.cnt[(int)OverloadUnderrange.UnderrangeCh2]--;

                overload = overload_state.ValueInt16;
                underrange = underrange_state.ValueInt16;

                bool counterGreaterZero = state.cnt[(int)OverloadUnderrange.OverloadCh1] > 0 ||
                                          state.cnt[(int)OverloadUnderrange.OverloadCh2] > 0 ||
                                          state.cnt[(int)OverloadUnderrange.UnderrangeCh1] > 0 ||
                                          state.cnt[(int)OverloadUnderrange.UnderrangeCh2] > 0;

                // && binds tighter than ||, so the loop ends either when nothing is reported and
                // no hold time is left, or as soon as Dispose clears threadDualChRunning.
                update = underrange == 0 && overload == 0 && !counterGreaterZero || !threadDualChRunning;
            }
            lock (this)
            {
                statusPanel.OverloadLabel.Visible = false;
                statusPanel.OverloadLabel.Text = oldText;
            }
        }

        /// <summary>
        /// A channel counts as calibrated when its CalibrationType is defined, IsCalibrated is
        /// true, and its current Input setup matches the input stored in the current calibration of
        /// the current transducer. Because &amp;&amp; short-circuits, an undefined CalibrationType
        /// stops the evaluation before the transducer's calibration history is read.
        /// </summary>
        protected void UpdateCalibrated()
        {
            var usedCh = (ChannelUsed)model.SetupParameters["ChannelUsed"].Value;
            var suffix = "";
            var isCalibrated = true;
            switch (usedCh)
            {
                case ChannelUsed.Channel1:
                    suffix = Model.ChannelName(TChannels.Ch1);
                    isCalibrated =
                        !model.SystemParameters["CalibrationType" + suffix].Undefined &&
                        (model.SystemParameters["IsCalibrated" + suffix].ValueBoolean &&
                    (InputEnum) model.SetupParameters["Input" + suffix].Value == model.GetCurrentTransducer(TChannels.Ch1).CalibrationHistory.CurrentCalibration.Input);
                    break;

                case ChannelUsed.Channel2:
                    suffix = Model.ChannelName(TChannels.Ch2);
                    isCalibrated =
                        !model.SystemParameters["CalibrationType" + suffix].Undefined &&
                        (model.SystemParameters["IsCalibrated" + suffix].ValueBoolean &&
                        (InputEnum) model.SetupParameters["Input" + suffix].Value == model.GetCurrentTransducer(TChannels.Ch2).CalibrationHistory.CurrentCalibration.Input);
                    break;

                // With both channels in use, the panel shows calibrated only when both channels
                // pass. Any other ChannelUsed value leaves isCalibrated true.
                case ChannelUsed.BothChannels:
                    suffix = Model.ChannelName(TChannels.Ch1);
                    isCalibrated =
                        !model.SystemParameters["CalibrationType" + suffix].Undefined &&
                        (model.SystemParameters["IsCalibrated" + suffix].ValueBoolean &&
                    (InputEnum) model.SetupParameters["Input" + suffix].Value == model.GetCurrentTransducer(TChannels.Ch1).CalibrationHistory.CurrentCalibration.Input);
                    suffix = Model.ChannelName(TChannels.Ch2);
                    isCalibrated &=
                        !model.SystemParameters["CalibrationType" + suffix].Undefined &&
                        (model.SystemParameters["IsCalibrated" + suffix].ValueBoolean &&
                        (InputEnum) model.SetupParameters["Input" + suffix].Value == model.GetCurrentTransducer(TChannels.Ch2).CalibrationHistory.CurrentCalibration.Input);
                    break;
            }
            // The panel flag is the inverse of the result.
            statusPanel.Uncalibrated = !isCalibrated;
        }


        /// <summary>
        /// The index selects an entry in parameters, and the switch dispatches on that entry's
        /// name. Every name placed in parameterNames needs a case here, because an unmatched name
        /// reaches default and throws InvalidProgramException.
        /// </summary>
        public override void UpdateValue(int index)
        {
            var parameter = parameters[index];

            switch (parameter.Name)
            {
                case "AuxOutput":
                    UpdateValueAuxOutput(parameter);
                    break;

                case "CalibrationState":
                    // Calibration is re-checked only when calibration reaches Stopped, Failed or
                    // Success. Other calibration states are ignored.
                    switch ((CalibrationState)parameter.Value)
                    {
                        case CalibrationState.Stopped:
                        case CalibrationState.Failed:
                        case CalibrationState.Success:
                            UpdateCalibrated();
                            break;
                    }
                    break;

                case "IsCalibrated":
                case "IsCalibrated-Ch2":
                    UpdateCalibrated();
                    break;

                case "CPBStatusIndication":

                    // Outside a CPB template the smiley is always hidden, whatever the value is.
                    if (IsCPBTemplate(model))
                    {
                        if (parameter.Undefined)
                        {
                            statusPanel.SmileyToneStatusIndication.Visible = false;
                            break;
                        }

                        // The value is read from model.OutputParameters by name, not from the
                        // parameter passed in. Both 0 and -32768 hide the smiley.
                        var value = model.OutputParameters["CPBStatusIndication"].ValueInt32;
                        if (0 == value || -32768 == value)
                        {
                            statusPanel.SmileyToneStatusIndication.Visible = false;
                        }
                        else
                        {
                            statusPanel.SmileyToneStatusIndication.Visible = true;
                            // The checks are ordered. The SOUND bit together with interpretation
                            // standard 0 gives the neutral face even if LOW or HIGH is also set.
                            // Example: SOUND plus LOW with standard 0 gives neutral, and the same
                            // bits with standard 1 give unhappy.
                            if ((value & CPBStatusIndicatorBits.SOUND) == CPBStatusIndicatorBits.SOUND &&
                                Convert.ToInt32(model.SetupParameters["CPB_SmileyInterpretationStandard"].Value) == 0)
                                 statusPanel.SmileyToneStatusIndication.ImageName = "SMILEY_NEUTRAL";
                            else if (((value & CPBStatusIndicatorBits.LOW) == CPBStatusIndicatorBits.LOW) || 
                                 ((value & CPBStatusIndicatorBits.HIGH) == CPBStatusIndicatorBits.HIGH))
                                  statusPanel.SmileyToneStatusIndication.ImageName = "SMILEY_UNHAPPY";
                            else if ((value & CPBStatusIndicatorBits.OVERLOAD) == CPBStatusIndicatorBits.OVERLOAD ||
                                     (value & CPBStatusIndicatorBits.DCC_LOW) == CPBStatusIndicatorBits.DCC_LOW ||
                                     (value & CPBStatusIndicatorBits.DCC_ADC_OVERLOAD) == CPBStatusIndicatorBits.DCC_ADC_OVERLOAD)
                                statusPanel.SmileyToneStatusIndication.ImageName = "SMILEY_UNHAPPY";
                            else
                                statusPanel.SmileyToneStatusIndication.ImageName = "SMILEY_NEUTRAL";
                        }

                    }
                    else
                    {
                        statusPanel.SmileyToneStatusIndication.Visible = false;
                    }
                    break;

                case "Device":
                    UpdateProjectPath();
                    break;

                case "ElapsedTime":
                    statusPanel.TimeLabelText = parameter.Text();
                    break;

                case "FeedBack":
                    // Each feedback value is shown once and then reset to NoFeedBack. If that
                    // reset triggers another update, the NoFeedBack check above ends it without
                    // changing the text.
                    if ((FeedBack) parameter.Value == FeedBack.NoFeedBack) break;
                    statusPanel.StateText = parameter.Text();
                    parameter.Value = FeedBack.NoFeedBack;
                    break;
                case "Input":
                case "Input-Ch2":
                    UpdateCalibrated();
                    break;
                case "Job":
                    job = parameter.Text();
                    UpdateProjectPath();
                    break;

                case "MeasState":
                    switch ((States)parameter.Value)
                    {
                        // Stopped, Halted and Running clear LockStateImage before setting the
                        // image and clear the override text. The busy states further down set the
                        // image first and then set LockStateImage and the override text.
                        case States.Stopped:
                            form.StatusPanel.LockStateImage = false;
                            statusPanel.StateImage = CppStatusPanel.State.Stopped;
                            form.StatusPanel.OverrideStateText = "";
                            // On a BasicLogging panel, stopping hides the freeze button. If that
                            // button was active, the active state moves to the time cursor label.
                            if (statusPanel.Type == "BasicLogging")
                            {
                                form.StatusPanel.FreezeButton.Visible = false;
                                if (form.StatusPanel.FreezeButton.IsActive)
                                {
                                    form.StatusPanel.TimeCursorLabel.IsActive = true;
                                }
                            }
                            break;
                        case States.Halted:
                            form.StatusPanel.LockStateImage = false;
                            form.StatusPanel.OverrideStateText = "";
                            statusPanel.StateImage = CppStatusPanel.State.Locked;
                            if (statusPanel.Type == "BasicLogging")
                            {
                                form.StatusPanel.FreezeButton.Visible = false;
                                if (form.StatusPanel.FreezeButton.IsActive)
                                {
                                    form.StatusPanel.TimeCursorLabel.IsActive = true;
                                }
                            }
                            break;
                        case States.Running:
                            form.StatusPanel.LockStateImage = false;
                            statusPanel.StateImage = CppStatusPanel.State.Playing;
                            form.StatusPanel.OverrideStateText = "";
                            if (statusPanel.Type == "BasicLogging")
                            {
                                form.StatusPanel.FreezeButton.Visible = true;
                            }
                            break;
                        // WaitForTrigger and BuildUp show the busy image with the parameter's own
                        // text as the override.
                        case States.WaitForTrigger:
                        case States.BuildUp:
                            form.StatusPanel.StateImage = CppStatusPanel.State.Busy;
                            form.StatusPanel.LockStateImage = true;
                            form.StatusPanel.OverrideStateText = parameter.Text();
                            break;
                        case States.Paused:
                            form.StatusPanel.StateImage = CppStatusPanel.State.Playing;
                            form.StatusPanel.LockStateImage = true;
                            form.StatusPanel.OverrideStateText = parameter.Text();
                            break;
                        case States.wfstore:
                            form.StatusPanel.StateImage = CppStatusPanel.State.Playing;
                            form.StatusPanel.LockStateImage = true;
                            form.StatusPanel.OverrideStateText = parameter.Text();
                            break;
                        case States.wfpause:
                            form.StatusPanel.StateImage = CppStatusPanel.State.Playing;
                            form.StatusPanel.LockStateImage = true;
                            form.StatusPanel.OverrideStateText = parameter.Text();
                            break;
                        // Any state not listed here shows the error image.
                        default:
                            statusPanel.StateImage = CppStatusPanel.State.Error;
                            break;
                    }
                    break;

                case "MomentaryOverload":
                    // The lock pairs with the hide at the end of OverloadThread. When only one
                    // channel is used, a true value starts a worker only if no live one exists. A
                    // false value is ignored, because the worker hides the label itself.
                    lock (this)
                    {
                        if ((ChannelUsed)model.SetupParameters["ChannelUsed"].Value != ChannelUsed.BothChannels)
                        {
                            if (parameter.ValueBoolean)
                            {
                                if (myThread == null || !myThread.IsAlive)
                                {
                                    statusPanel.OverloadLabel.Visible = true;
                                    myThread = new Thread(OverloadThread);
                                    myThread.Name = "StatusPanel";
                                    myThread.Start();
                                }
                            }
                        }
                    }
                    break;

                case "MomentaryOverloadDualCh":
                    lock (this)
                    {
                        // When both channels are used, a nonzero overload or underrange value
                        // starts DualChThread if none is running. One worker handles both
                        // parameters, because it re-reads both on every poll.
                        if (parameter != null && (ChannelUsed)model.SetupParameters["ChannelUsed"].Value == ChannelUsed.BothChannels)
                        {
                            var state = parameter.ValueInt16;
                            if (state != 0)
                            {
                                if (myDualChThread == null || !myDualChThread.IsAlive)
                                {
                                    myDualChThread = new Thread(DualChThread);
                                    myDualChThread.Name = "DualCh";
                                    myDualChThread.Start();
                                }
                            }
                        }
                    }
                    break;

                case "MomentaryUnderrangeDualCh":
                    lock (this)
                    {
                        if (parameter != null && (ChannelUsed)model.SetupParameters["ChannelUsed"].Value == ChannelUsed.BothChannels)
                        {
                            var state = parameter.ValueInt16;
                            if (state != 0)
                            {
                                if (myDualChThread == null || !myDualChThread.IsAlive)
                                {
                                    myDualChThread = new Thread(DualChThread);
                                    myDualChThread.Name = "DualCh";
                                    myDualChThread.Start();
                                }
                            }
                        }
                    }
                    break;

                case "NoiseGenerator":
                    UpdateGeneratorButton();
                    break;

                case "PersistentOverload":

                    // An undefined or missing value leaves the latched overload indicator as it
                    // was.
                    if (!ReferenceEquals(parameter, null) && !parameter.Undefined)
                    {
                        statusPanel.LatchedOverload = parameter.ValueBoolean;
                    }
                    break;

                case "ProjectDirty":
                    dirty = parameter.ValueBoolean;
                    UpdateProjectPath();
                    break;

                case "ProjectName":
                    project = parameter.Text();
                    UpdateProjectPath();
                    break;

                case "TransducerId":
                case "TransducerId-Ch2":
                // A transducer or channel-use change can alter both the calibration check and the
                // generator button. Passing null makes UpdateValueAuxOutput look up AuxOutput
                // itself.
                case "ChannelUsed":
                    UpdateCalibrated();
                    UpdateValueAuxOutput(null);
                    break;

                case "TransducerIcon":
                    // Maps each icon kind to an image name and shows the icon. NotActive hides it,
                    // and enum values not listed here leave the icon unchanged.
                    switch ((TransducerIcon) parameter.Value)
                    {
                        case TransducerIcon.Accelerometer:
                            statusPanel.Transducer1Icon.ImageName = "ACCELEROMETER";
                            statusPanel.Transducer1Icon.Visible = true;
                            break;
                        case TransducerIcon.Direct:
                            statusPanel.Transducer1Icon.ImageName = "DIRECT";
                            statusPanel.Transducer1Icon.Visible = true;
                            break;
                        case TransducerIcon.MicrophoneFreeField:
                            statusPanel.Transducer1Icon.ImageName = "FREEFIELD";
                            statusPanel.Transducer1Icon.Visible = true;
                            break;
                        case TransducerIcon.MicrophoneDiffuseField:
                            statusPanel.Transducer1Icon.ImageName = "DIFFUSEFIELD";
                            statusPanel.Transducer1Icon.Visible = true;
                            break;
                        case TransducerIcon.MicrophoneWindscreenFreeField:
                            statusPanel.Transducer1Icon.ImageName = "WINDSCREENFREEFIELD";
                            statusPanel.Transducer1Icon.Visible = true;
                            break;
                        case TransducerIcon.MicrophoneWindscreenDiffuseField:
                            statusPanel.Transducer1Icon.ImageName = "WINDSCREENDIFFUSEFIELD";
                            statusPanel.Transducer1Icon.Visible = true;
                            break;
                        case TransducerIcon.NotActive:
                            statusPanel.Transducer1Icon.Visible = false;
                            break;
                        case TransducerIcon.UnknownMic:
                            statusPanel.Transducer1Icon.ImageName = "UNKNOWNMIC";
                            statusPanel.Transducer1Icon.Visible = true;
                            break;
                        case TransducerIcon.MicrophonePart1:
                            statusPanel.Transducer1Icon.ImageName = "SI_PROBEPART1";
                            statusPanel.Transducer1Icon.Visible = true;
                            break;
                        case TransducerIcon.MicrophonePart2:
                            statusPanel.Transducer1Icon.ImageName = "SI_PROBEPART2";
                            statusPanel.Transducer1Icon.Visible = true;
                            break;
                        case TransducerIcon.MicrophoneWindscreenPart1:
                            statusPanel.Transducer1Icon.ImageName = "WINDSCREENSI_PROBEPART1";
                            statusPanel.Transducer1Icon.Visible = true;
                            break;
                        case TransducerIcon.MicrophoneWindscreenPart2:
                            statusPanel.Transducer1Icon.ImageName = "WINDSCREENSI_PROBEPART2";
                            statusPanel.Transducer1Icon.Visible = true;
                            break;
                        case TransducerIcon.MicrophonePart1LongSpacer:
                            statusPanel.Transducer1Icon.ImageName = "SI_PROBEPART1LS";
                            statusPanel.Transducer1Icon.Visible = true;
                            break;
                        case TransducerIcon.MicrophonePart2LongSpacer:
                            statusPanel.Transducer1Icon.ImageName = "SI_PROBEPART2LS";
                            statusPanel.Transducer1Icon.Visible = true;
                            break;
                        case TransducerIcon.MicrophoneWindscreenPart1LongSpacer:
                            statusPanel.Transducer1Icon.ImageName = "WINDSCREENSI_PROBEPART1LS";
                            statusPanel.Transducer1Icon.Visible = true;
                            break;
                        case TransducerIcon.MicrophoneWindscreenPart2LongSpacer:
                            statusPanel.Transducer1Icon.ImageName = "WINDSCREENSI_PROBEPART2LS";
                            statusPanel.Transducer1Icon.Visible = true;
                            break;
                        case TransducerIcon.MicrophoneOutdoorFreeField:
                            statusPanel.Transducer1Icon.ImageName = "OUTDOOR_FREEFIELD";
                            statusPanel.Transducer1Icon.Visible = true;
                            break;
                        case TransducerIcon.MicrophoneOutdoorDiffuseField:
                            statusPanel.Transducer1Icon.ImageName = "OUTDOOR_DIFFUSEFIELD";
                            statusPanel.Transducer1Icon.Visible = true;
                            break;
                    }
                    // Line two is laid out only from the channel-1 icon's visibility, but it is
                    // re-run after either icon changes.
                    UpdateLineTwo();
                    break;

                case "TransducerIcon-Ch2":
                    switch ((TransducerIcon) parameter.Value)
                    {
                        case TransducerIcon.Accelerometer:
                            statusPanel.Transducer2Icon.ImageName = "ACCELEROMETER";
                            statusPanel.Transducer2Icon.Visible = true;
                            break;
                        case TransducerIcon.Direct:
                            statusPanel.Transducer2Icon.ImageName = "DIRECT";
                            statusPanel.Transducer2Icon.Visible = true;
                            break;
                        case TransducerIcon.MicrophoneFreeField:
                            statusPanel.Transducer2Icon.ImageName = "FREEFIELD";
                            statusPanel.Transducer2Icon.Visible = true;
                            break;
                        case TransducerIcon.MicrophoneDiffuseField:
                            statusPanel.Transducer2Icon.ImageName = "DIFFUSEFIELD";
                            statusPanel.Transducer2Icon.Visible = true;
                            break;
                        case TransducerIcon.MicrophoneWindscreenFreeField:
                            statusPanel.Transducer2Icon.ImageName = "WINDSCREENFREEFIELD";
                            statusPanel.Transducer2Icon.Visible = true;
                            break;
                        case TransducerIcon.MicrophoneWindscreenDiffuseField:
                            statusPanel.Transducer2Icon.ImageName = "WINDSCREENDIFFUSEFIELD";
                            statusPanel.Transducer2Icon.Visible = true;
                            break;
                        case TransducerIcon.NotActive:
                            statusPanel.Transducer2Icon.Visible = false;
                            break;
                        case TransducerIcon.UnknownMic:
                            statusPanel.Transducer2Icon.ImageName = "UNKNOWNMIC";
                            statusPanel.Transducer2Icon.Visible = true;
                            break;
                        case TransducerIcon.MicrophonePart1:
                            statusPanel.Transducer2Icon.ImageName = "SI_PROBEPART1";
                            statusPanel.Transducer2Icon.Visible = true;
                            break;
                        case TransducerIcon.MicrophonePart2:
                            statusPanel.Transducer2Icon.ImageName = "SI_PROBEPART2";
                            statusPanel.Transducer2Icon.Visible = true;
                            break;
                        case TransducerIcon.MicrophoneWindscreenPart1:
                            statusPanel.Transducer2Icon.ImageName = "WINDSCREENSI_PROBEPART1";
                            statusPanel.Transducer2Icon.Visible = true;
                            break;
                        case TransducerIcon.MicrophoneWindscreenPart2:
                            statusPanel.Transducer2Icon.ImageName = "WINDSCREENSI_PROBEPART2";
                            statusPanel.Transducer2Icon.Visible = true;
                            break;
                        case TransducerIcon.MicrophonePart1LongSpacer:
                            statusPanel.Transducer2Icon.ImageName = "SI_PROBEPART1LS";
                            statusPanel.Transducer2Icon.Visible = true;
                            break;
                        case TransducerIcon.MicrophonePart2LongSpacer:
                            statusPanel.Transducer2Icon.ImageName = "SI_PROBEPART2LS";
                            statusPanel.Transducer2Icon.Visible = true;
                            break;
                        case TransducerIcon.MicrophoneWindscreenPart1LongSpacer:
                            statusPanel.Transducer2Icon.ImageName = "WINDSCREENSI_PROBEPART1LS";
                            statusPanel.Transducer2Icon.Visible = true;
                            break;
                        case TransducerIcon.MicrophoneWindscreenPart2LongSpacer:
                            statusPanel.Transducer2Icon.ImageName = "WINDSCREENSI_PROBEPART2LS";
                            statusPanel.Transducer2Icon.Visible = true;
                            break;
                        case TransducerIcon.MicrophoneOutdoorFreeField:
                            statusPanel.Transducer2Icon.ImageName = "OUTDOOR_FREEFIELD";
                            statusPanel.Transducer2Icon.Visible = true;
                            break;
                        case TransducerIcon.MicrophoneOutdoorDiffuseField:
                            statusPanel.Transducer2Icon.ImageName = "OUTDOOR_DIFFUSEFIELD";
                            statusPanel.Transducer2Icon.Visible = true;
                            break;
                    }
                    UpdateLineTwo();
                    break;
                default:
                    // UV and colon come from the base class, and the message ends with the unknown
                    // parameter name.
                    throw new InvalidProgramException("StatPCtrl." + UV + colon + parameter.Name + "<Unknown>");
            }
        }

        /// <summary>
        /// For example, with offset 0 and the generator on, entry 1 is shown, and with it off,
        /// entry 0 is shown. Nothing changes while NoiseGenerator cannot be found.
        /// </summary>
        private void UpdateGeneratorButton()
        {
            var param = GetParameter("NoiseGenerator");
            if (param != null)
            {
                if (param.ValueBoolean)
                {
                    statusPanel.GeneratorButton.ImageName = generatorImage[generatorImageOffset + 1];
                }
                else
                {
                    statusPanel.GeneratorButton.ImageName = generatorImage[generatorImageOffset];
                }
            }
        }

        /// <summary>
        /// Generator shows the button, enables it and uses offset 0. Input shows it, disables it
        /// and uses offset 2. Any other type hides it. A missing or undefined AuxOutput leaves the
        /// button and offset untouched.
        /// </summary>
        private void UpdateValueAuxOutput(IParameter param)
        {
            if (null == param)
            {
                param = GetParameter("AuxOutput");
            }
            if (null != param && !param.Undefined)
            {
                var auxType = (AUXOutputType) param.Value;
                if (AUXOutputType.Generator == auxType)
                {
                    // Color enables the button again after the external case disabled it.
                    generatorImageOffset = 0;
                    statusPanel.MakeGeneratorVisible = true;
                    statusPanel.GeneratorButton.Enabled = true;
                }
                else if (AUXOutputType.Input == auxType)
                {
                    // The image offset for ExternalNoiseGenerator is 2 for changing of source button to off state.
                    generatorImageOffset = 2;
                    statusPanel.MakeGeneratorVisible = true;
                    statusPanel.GeneratorButton.Enabled = false;
                }
                else
                {
                    generatorImageOffset = 0;
                    statusPanel.MakeGeneratorVisible = false;
                }
                UpdateGeneratorButton();
                // Adjust second line.
                UpdateLineTwo();
            }
        }

        /// <summary>
        /// The icon counts as visible when the TransducerIcon parameter exists and is not
        /// NotActive. That single flag is all AdjustLineTwo receives.
        /// </summary>
        protected void UpdateLineTwo()
        {
            // Adjust second line.
            IParameter transducerIcon1 = GetParameter("TransducerIcon");
            bool transducerIconVisible1 = transducerIcon1 != null && TransducerIcon.NotActive != (TransducerIcon) transducerIcon1.Value;
            statusPanel.AdjustLineTwo(transducerIconVisible1);
        }


        /// <summary>
        /// Each instrument-type branch first removes a click handler and then may add it back, so
        /// calling this more than once never leaves a handler attached twice. Instrument types not
        /// named here keep whatever click handlers they already have.
        /// </summary>
        internal virtual void ActivateStatusPanel(string type)
        {
            if (model.InstrumentType == InstrumentTypes.Type2250 || model.InstrumentType == InstrumentTypes.Type2270)
            {
                statusPanel.GeneratorButton.Click -= GeneratorButton_Click;
                statusPanel.SmileyToneStatusIndication.Click -= CPBToneStatusIndication_Click;
                statusPanel.SmileyToneStatusIndication.Visible = false;
                // The generator click handler is attached in both branches. Only the CPB templates
                // named here also get the smiley click, and other templates hide the generator
                // button.
                if(model.TemplateModel.TemplateTypeName == "CPB" || model.TemplateModel.TemplateTypeName == "CPBLight1_3")
                {
                    statusPanel.SmileyToneStatusIndication.Click += CPBToneStatusIndication_Click;
                    statusPanel.GeneratorButton.Click += GeneratorButton_Click;
                }
                else
                {
                    statusPanel.GeneratorButton.Click += GeneratorButton_Click;
                    statusPanel.MakeGeneratorVisible = false;
                }
                UpdateLineTwo();
            }
            else if( model.InstrumentType == InstrumentTypes.Type2250Light )
            {
                statusPanel.SmileyToneStatusIndication.Click -= CPBToneStatusIndication_Click;
                statusPanel.SmileyToneStatusIndication.Visible = false;
            }
            else if (model.InstrumentType == InstrumentTypes.Type2250MatronLight)
            {
                statusPanel.SmileyToneStatusIndication.Click -= CPBToneStatusIndication_Click;
                statusPanel.SmileyToneStatusIndication.Visible = false;
                // The MatronLight instrument type gets the smiley click only for its two CPB light
                // templates and never gets the generator click here.
                if (model.TemplateModel.TemplateTypeName == "CPBLight1_1" || model.TemplateModel.TemplateTypeName == "CPBLight1_3")
                {
                    statusPanel.SmileyToneStatusIndication.Click += CPBToneStatusIndication_Click;
                }
            }


            this.type = type;
            statusPanel.Type = type;

            // The name list has 21 entries, or 22 for the three CPB template names. The extra slot
            // holds CPBStatusIndication, so the cases in UpdateValue cover every entry.
            noOfParameters = 21;

            if (model.TemplateModel.TemplateTypeName == "CPB" || model.TemplateModel.TemplateTypeName == "CPBLight1_1" || model.TemplateModel.TemplateTypeName == "CPBLight1_3")
                noOfParameters = 22;

            // Both arrays are replaced, so any earlier parameter bindings are dropped.
            // ReConnect(0) is called at the end, once the new names are in place.
            parameterNames = new string[noOfParameters];
            parameters = new IParameter[noOfParameters];

            #region Filling parameterNames

            parameterNames[0] = "Device";
            parameterNames[1] = "Job";
            parameterNames[2] = "ProjectName";
            parameterNames[3] = "ProjectDirty";
            parameterNames[4] = "MeasState";
            parameterNames[5] = "MomentaryOverload";
            parameterNames[6] = "PersistentOverload";
            parameterNames[7] = "ElapsedTime";
            parameterNames[8] = "FeedBack";
            parameterNames[9] = "TransducerIcon" + Model.ChannelName(TChannels.Ch1);
            parameterNames[10] = "TransducerIcon" + Model.ChannelName(TChannels.Ch2);
            parameterNames[11] = "CalibrationState";
            parameterNames[12] = "IsCalibrated";
            parameterNames[13] = "Input";
            parameterNames[14] = "TransducerId";
            parameterNames[15] = "AuxOutput";
            parameterNames[16] = "Input" + Model.ChannelName(TChannels.Ch2);
            parameterNames[17] = "TransducerId" + Model.ChannelName(TChannels.Ch2);
            parameterNames[18] = "ChannelUsed";
            parameterNames[19] = "NoiseGenerator";
            parameterNames[20] = "IsCalibrated" + Model.ChannelName(TChannels.Ch2);

            // only CPB

            if (parameterNames.Length == 22)
                parameterNames[21] = "CPBStatusIndication";



            #endregion Filling parameterNames

            applicationController.ReConnect(0);
        }

        public string Type
        {
            get { return type; }
        }

        /// <summary>
        /// Every XML element passed in is discarded unread, so this controller takes no settings
        /// from its XML.
        /// </summary>
        protected override void ParseElement(BKXmlTextReader xmlReader)
        {
            var tagName = xmlReader.Name;
            DiscardTag(xmlReader, tagName);
        }

        /// <summary>
        /// Writes nothing, so no state from this controller is serialized.
        /// </summary>
        public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
        {
        }


        /// <summary>
        /// Without a current project the explorer opens with default arguments. Otherwise it opens
        /// on the current project.
        /// </summary>
        protected void pathLabel_Click(object sender, EventArgs e)
        {
            ((CppControl)sender).IsActive = true;

            if (ReferenceEquals(model.CurrentProject, null))
            {
                applicationController.EnterExplorerPage(new ExplorerPageEnterEventArgs());
            }
            else
            {
                applicationController.EnterExplorerPage(new ExplorerPageEnterArgs(model.CurrentProject));
            }
        }

        /// <summary>
        /// Handles only OK, and only when no current project is set. Otherwise the user gets a
        /// rename warning with OK and Cancel that takes no action. Name checks run in order:
        /// invalid characters, more than 11 characters, then a name that already exists in the
        /// current job.
        /// </summary>
        protected override void KeyBoardInputPanelClosed(bool ok)
        {
            base.KeyBoardInputPanelClosed(ok);

            if (ok)
            {
                if (ReferenceEquals(model.CurrentProject, null))
                {
                    if( !IsValidName(keyBoardInputPanelString))
                    {
                        // Each rejection warning routes its OK answer to OnMessageBoxAnswered,
                        // which reopens the keyboard with the rejected text so it can be edited.
                        ShowMessageBox(
                            model.Localization.GetString("GUI.Explorer.InvalidCharactersInName"),
                            PopUpButtons.Ok,
                            PopUpSeverity.Warning,
                            OnMessageBoxAnswered);
                    }
                    else if (keyBoardInputPanelString.Length > 11)
                    {
                        ShowMessageBox(model.Localization.GetString("GUI.Explorer.NameTooLong"),
                                       PopUpButtons.Ok,
                                       PopUpSeverity.Warning,
                                       OnMessageBoxAnswered);
                    }
                    else if (model.CurrentJob.GetProject(keyBoardInputPanelString) != null)
                    {
                        ShowMessageBox(model.Localization.GetString("GUI.Explorer.NameExists"),
                                       PopUpButtons.Ok,
                                       PopUpSeverity.Warning,
                                       OnMessageBoxAnswered);
                    }
                    else
                    {
                        var project = model.CurrentProject;
                        if (project != null)
                        {
                            project.Rename(keyBoardInputPanelString);
                        }

                        // For ProjectCounter

                        var prefix = model.SystemParameters["ProjectPrefix"].ValueString;
                        // Names that start with the project prefix move the job's counter past the
                        // number that follows it. For example, prefix "Proj" with name "Proj012"
                        // gives int.Parse("012") = 12 and a counter of 13, and "Proj998" gives 999
                        // % 999 = 0.
                        if (keyBoardInputPanelString.StartsWith(prefix))
                        {
                            try
                            {
                                var jobn = model.CurrentJob;
                                // A suffix that is not a number, such as in "ProjA", makes
                                // int.Parse throw, and the empty catch leaves the counter
                                // unchanged.
                                jobn.ProjectCounter = (int.Parse(keyBoardInputPanelString.Substring(prefix.Length)) + 1) % 999;
                            }
                            catch
                            {
                            }
                        }
                        // The new name is written through the ProjectName parameter, which the
                        // derived panels' lists hold at other indexes than ActivateStatusPanel's.
                        form.Dispatcher.PutParameter(GetParameter("ProjectName"), keyBoardInputPanelString, false, false);
                    }
                }
                else
                {
                    ShowMessageBox(model.Localization.GetString("GUI.Explorer.StatusRename"),
                        PopUpButtons.OkAndCancel, PopUpSeverity.Warning, OnOkOrCancelNoAction);
                }
            }

        }
        /// <summary>
        /// Only an OK answer reopens the keyboard, placed at the path label, with the text that was
        /// rejected.
        /// </summary>
        protected void OnMessageBoxAnswered(PopUpAnswer answer)
        {
            if (answer == PopUpAnswer.Ok) ShowKeyBoardInputPanel(GetParameter("ProjectName"), statusPanel.PathLabel.GlobalLocation, keyBoardInputPanelString);
        }

        /// <summary>
        /// Shows the commentary image and the remaining-time text in front of the other panel
        /// content.
        /// </summary>
        protected void form_StartedRecording(object sender, DynamicForm.StartRecordingEventArgs e)
        {
            statusPanel.RecordingImage.ImageName = "COMMENTARY";
            statusPanel.RecordingImage.Visible = true;
            statusPanel.RecordingTime.Visible = true;
            statusPanel.RecordingTime.BringToFront();
            recordingVoice = true;
        }

        protected void form_StoppedRecording(object sender, EventArgs e)
        {
            // If a sound recording is still running, its image replaces the commentary image
            // instead of being hidden.
            if (recordingSound)
            {
                statusPanel.RecordingImage.ImageName = "SOUNDRECORDING";
            }
            else
            {
                statusPanel.RecordingImage.Visible = false;
            }
            statusPanel.RecordingTime.SendToBack();
            statusPanel.RecordingTime.Visible = false;
            // The path is refreshed so that AnnotationsImage visibility is recomputed once the
            // recording has ended.
            UpdateProjectPath();
            recordingVoice = false;
        }

        /// <summary>
        /// Shows the sound recording image and records that the sound recording is active.
        /// </summary>
        protected void form_StartingSoundRecordingIcon(object sender, EventArgs e)
        {
            statusPanel.RecordingImage.ImageName = "SOUNDRECORDING";
            statusPanel.RecordingImage.Visible = true;
            recordingSound = true;
        }

        protected void form_StoppingSoundRecordingIcon(object sender, EventArgs e)
        {
            // If a voice commentary is still running, its image takes over. Otherwise the shared
            // image is hidden.
            if (recordingVoice)
            {
                statusPanel.RecordingImage.ImageName = "COMMENTARY";
            }
            else
            {
                statusPanel.RecordingImage.Visible = false;
            }
            recordingSound = false;
        }

        // model events

        protected void PersistentData_Changed(
                PersistentDataObjectType objectType,
                object changedObject,
                object eventType,
                string oldFullPath,
                object userObject)
        {
            // Function, job and project changes refresh the path text. A relation refreshes the
            // relation text only when it is created, and other object types and relation events
            // are ignored.
            switch (objectType)
            {
                case PersistentDataObjectType.Function:
                case PersistentDataObjectType.Job:
                case PersistentDataObjectType.Project:
                    UpdateProjectPath();
                    break;
                case PersistentDataObjectType.Relation:
                    if ((PersistentDataRelationEventType) eventType == PersistentDataRelationEventType.Created) 
                    {
                        UpdateRelationText();
                    }
                    break;
            }
        }
        /// <summary>
        /// A sender that is not an IParameter is ignored. A value change uses the sender's value,
        /// an undefined-state change re-reads InstrumentConnected from SystemParameters, and
        /// changes to any other part are ignored.
        /// </summary>
        protected void InstrumentConnectedAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            var param = sender as IParameter;

            if (param == null) return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    statusPanel.ConnectedImage.Visible = param.ValueBoolean;
                    break;
                case ParameterChange.Undefined:
                    statusPanel.ConnectedImage.Visible = model.SystemParameters["InstrumentConnected"].ValueBoolean;
                    break;
            }
        }


        protected void form_RemainingTimeChanged(object sender, DynamicForm.RemainingTimeArgs e)
        {
            // Formats whole seconds as a TimeSpan string. For example, 125 seconds becomes
            // "00:02:05".
            statusPanel.RecordingTimeText = TimeSpan.FromSeconds(e.RemainingSeconds).ToString();
        }


        /// <summary>
        /// Sends the inverse of the current NoiseGenerator value as a command. The button image
        /// changes when the resulting NoiseGenerator update reaches UpdateValue.
        /// </summary>
        protected void GeneratorButton_Click(object sender, EventArgs e)
        {
            ((CppControl)sender).IsActive = true;
            var on = GetParameter("NoiseGenerator").ValueBoolean;
            form.Dispatcher.PutCommand("NoiseGenerator", !on, false);
        }

        protected void CPBToneStatusIndication_Click(object sender, EventArgs e)
        {
            ((CppControl)sender).IsActive = true;
            var parameter = model.OutputParameters["CPBStatusIndication"];
            // In the default unchecked context a negative Int32 wraps around. For example, -32768
            // becomes 4294934528.
            var status = (uint)parameter.ValueInt32;
            ShowMeasStatusPanel((CppControl)sender, status);
        }

        /// <summary>
        /// A culture change rebuilds the localized path text and both labels.
        /// </summary>
        protected void model_CultureChanged(object sender, CultureEventArgs e)
        {
            UpdateProjectPath();
            UpdateResultLabel();
            UpdateDisplayLabel();
        }

        protected virtual void UpdateResultLabel()
        {
            statusPanel.ResultLabel.Text = model.Localization.GetString("GUI.BuildingAcoustics.Result");
        }

        /// <summary>
        /// Left empty here, so a culture change leaves the display label unchanged unless a derived
        /// class overrides this.
        /// </summary>
        protected virtual void UpdateDisplayLabel()
        {
        }


        /// <summary>
        /// Overrides the state text while the project is being changed. form_ExternalLockEnd clears
        /// it again.
        /// </summary>
        protected void form_ExternalLockBegin(object sender, EventArgs e)
        {
            statusPanel.OverrideStateText = model.Localization.GetString("GUI.General.ChangingProject");
        }

        protected void form_ExternalLockEnd(object sender, EventArgs e)
        {
            statusPanel.OverrideStateText = "";
        }

        /// <summary>
        /// Passes the selector's own name, so the name comparison in the overload matches and the
        /// text is rebuilt.
        /// </summary>
        protected void UpdateRelationText()
        {
            UpdateRelationText(GetRelationSelectorParameter().Name);
        }
        /// <summary>
        /// Applies only to the reverberation-time and building-acoustics panel types. An undefined
        /// selector shows the localized "Undefined" text. Otherwise the text is rebuilt only when
        /// name refers to the selector parameter itself.
        /// </summary>
        protected void UpdateRelationText(string name)
        {
            if (statusPanel.Type == "BasicReverberationTime" || statusPanel.Type == "BasicBuildingAcoustics" || statusPanel.Type == "DualChBuildingAcoustics")
            {
                // ReSharper disable once PossibleNullReferenceException
                var parameter = GetRelationSelectorParameter();

                if (parameter.Undefined)
                {
                    statusPanel.RelationSelector.Text = model.Localization.GetString("GUI.Undefined");
                }
                else
                {
                    if (parameter == GetParameter(name))
                    {
                        var project = (IPersistentDataFunctionProject)GetParameter("WorkingProject").Value;
                        var value = parameter.Text();
                        // An empty value skips the relation lookup. A relation found by that name
                        // that is temporary is shown as its measurement name followed by "*".
                        if (value != string.Empty)
                        {
                            var rel = project.Functions[Function].Relations[value];
                            if (rel != null && rel.Temporary)
                            {
                                value = rel.MeasurementName + "*";
                            }
                        }
                        statusPanel.RelationSelector.Text = LocalSourceReceiverName(value);
                    }
                }
            }
        }

        /// <summary>
        /// The title comes from NameOfParameter, which throws for templates other than BA, DUALCHBA
        /// and RT.
        /// </summary>
        protected virtual void RelationSmiley_Click(object sender, EventArgs e)
        {
            ((CppControl)sender).IsActive = true;
            var name = NameOfParameter();
            ShowMeasStatusPanel((CppButton)sender, relStatus, name, true);

        }

        /// <summary>
        /// The relation list opens only while the measurement is Halted, Stopped or in wfpause. In
        /// any other state an information message is shown instead.
        /// </summary>
        protected void RelationSelector_Click(object sender, EventArgs e)
        {
            ((CppControl)sender).IsActive = true;

            var measState = (States)GetParameter("MeasState").Value;
            if (States.Halted == measState || States.Stopped == measState || States.wfpause == measState)
            {
                var project = (IPersistentDataFunctionProject)model.SetupParameters["WorkingProject"].Value;
                var func = project.Functions[Function];
                var relationCount = func.Relations.Count;

                int indexFirst = -1;
                int indexSecond = -1;

                string nameFirst = "";
                string nameSecond = "";

                IPersistentDataRelation rel = null;

                var param = GetRelationSelectorParameter();

                // search first Temp
                var i = 0;
                // Finds the first two temporary relations that have a non-empty measurement name,
                // in list order. For example, with [R1 permanent, R2 temp "M1", R3 temp "", R4
                // temp "M2"], the first is R2 shown as "M1*" and the second is R4 shown as "M2*".
                for (; i < relationCount; i++)
                {
                    rel = func.Relations[i];

                    if (rel.Temporary)
                    {
                        if (rel.MeasurementName != string.Empty)
                        {
                            indexFirst = ModelParameterGroup.ValueDomainIndexString(param, rel.Name);
                            nameFirst = rel.MeasurementName + "*";
                            // Advancing i before the break makes the second search start after the
                            // first match, so the same relation cannot be found twice.
                            i++;
                            break;
                        }
                    }
                }

                // search second Temp
                for (; i < relationCount; i++)
                {
                    rel = func.Relations[i];

                    if (rel.Temporary)
                    {
                        if (rel.MeasurementName != string.Empty)
                        {
                            // If no second match exists, indexSecond stays -1 and nameSecond stays
                            // empty. The same holds for the first pair when there is no match at
                            // all.
                            indexSecond = ModelParameterGroup.ValueDomainIndexString(param, rel.Name);
                            nameSecond = rel.MeasurementName + "*";
                            break;
                        }
                    }
                }
                var pos = statusPanel.RelationSelector.GlobalLocation;
                var posi = new Point(pos.X, statusPanel.RelationSelector.GlobalLocation.Y);
                // Opens the enum popup for the selector parameter at the selector's global
                // position, passing the two temporary entries found above.
                HandleEnumSetup( posi, param, true, indexFirst, nameFirst, indexSecond, nameSecond);
            }
            else
            {
                ShowMessageBox(
                    model.Localization.GetString("GUI.Warning.RelationSelector"),
                    PopUpSeverity.Information);

            }
        }

        protected void NextRelationButton_Click(object sender, EventArgs e)
        {
            ((CppControl)sender).IsActive = true;

            // The same state gate as RelationSelector_Click. In an allowed state the command is
            // sent with no further checks.
            var measState = (States)GetParameter("MeasState").Value;
            if (States.Halted == measState || States.Stopped == measState || States.wfpause == measState)
            {
                form.Dispatcher.PutCommand("NextRelation");
            }
            else
            {
                ShowMessageBox(
                    model.Localization.GetString("GUI.Warning.RelationSelector"),
                    PopUpSeverity.Information);
            }
        }

        protected void PreviousRelationButton_Click(object sender, EventArgs e)
        {
            ((CppControl)sender).IsActive = true;

            var measState = (States)GetParameter("MeasState").Value;
            if (States.Halted == measState || States.Stopped == measState || States.wfpause == measState)
            {
                // The dispatcher performs the move. This handler only applies the same state gate
                // as the next-relation button.
                form.Dispatcher.PutCommand("PreviousRelation");
            }
            else
            {
                ShowMessageBox(
                    model.Localization.GetString("GUI.Warning.RelationSelector"),
                    PopUpSeverity.Information);
            }
        }


        /// <summary>
        /// With BAFunction defined, T2 builds a parameter name from the first three characters of
        /// SelectedRTParameter plus "RoomAverage". For example, "ABCxyz" gives "ABCRoomAverage",
        /// and its LocalName becomes the title. Other functions use the localized enum name.
        /// Without BAFunction, only the "RT" template gets a title, and otherwise the title stays
        /// null.
        /// </summary>
        protected virtual void ProjectSmiley_Click(object sender, EventArgs e)
        {
            ((CppControl)sender).IsActive = true;
            string title = null;
            var function = GetParameter("BAFunction");
            if (function != null && !function.Undefined)
            {
                if (BACalculation.SuppFunc.T2 == (BACalculation.SuppFunc)function.Value)
                {
                    title = GetParameter(GetParameter("SelectedRTParameter").ValueString.Substring(0, 3) + "RoomAverage").LocalName;
                }
                else
                {
                    title = model.Localization.GetString("BAFunction.Enum." + ((Enum)function.Value));
                }
            }
            else if (model.TemplateModel.TemplateTypeName == "RT")
            {
                //rt in BA gui
                title = GetParameter(GetParameter("SelectedRTParameter").ValueString.Substring(0, 3) + "RoomAverage").LocalName;
            }
            ShowMeasStatusPanel((CppButton)sender, projStatus, title, true);
        }

        protected void FunctionLabel_Click(object sender, EventArgs e)
        {
            var control = (CppControl)sender;
            control.IsActive = true;

            // Places the popup at the label's right edge, level with its top.
            var pos = new Point(control.GlobalLocation.X + control.Width, control.GlobalLocation.Y);

                                    
            var param = GetParameter("BAFunction");
            HandleEnumSetup(pos, param, true);
        }


        protected void ResultLabel_Click(object sender, EventArgs e)
        {
            ((CppControl)sender).IsActive = true;

            // Asks the result page to exit the previous page when it is entered. Nothing happens
            // if no result page controller exists.
            var args = new PageEnterArgs();
            args.ExitPreviousPage = true;
            if (null != applicationController.ResultPageController)
            {
                applicationController.ResultPageController.OnEnter(args);
            }
        }

        /// <summary>
        /// ConnectEH and DisconnectEH are empty virtual methods here.
        /// </summary>
        public virtual void ConnectEH()
        {
        }

        public virtual void DisconnectEH()
        {
        }

        /// <summary>
        /// BA and DUALCHBA read the function from setup. RT is fixed to T2, and any other template
        /// throws. T2 uses the LocalName of the parameter named by the first three characters of
        /// SelectedRTParameter, L1andL2 joins the local names of Leq and Leq-Ch2 with "/", and
        /// every other function uses Leq alone.
        /// </summary>
        protected override string NameOfParameter()
        {
            BACalculation.SuppFunc suppF;
            switch (model.TemplateModel.TemplateTypeName)
            {
                case "BA":
                case "DUALCHBA":
                    suppF = (BACalculation.SuppFunc)model.SetupParameters["BAFunction"].Value;
                    break;

                case "RT":
                    suppF = BACalculation.SuppFunc.T2;
                    break;

                default:
                    throw new InvalidOperationException("Illegal call from "
                            + model.TemplateModel.TemplateTypeName);
            }

            if (suppF == BACalculation.SuppFunc.T2)
            {
                // Substring(0, 3) throws if SelectedRTParameter holds fewer than three characters.
                return GetParameter(GetParameter("SelectedRTParameter").ValueString.Substring(0, 3)).LocalName;
            }
            if (suppF == BACalculation.SuppFunc.L1andL2)
            {
                return model.OutputParameters["Leq"].LocalName + "/" + model.OutputParameters["Leq-Ch2"].LocalName;
            }
            return model.OutputParameters["Leq"].LocalName;
        }
        #region ILocalizable Members

        /// <summary>
        /// Fetches the source and receiver prefixes from lm before rebuilding the relation text,
        /// because the text is then formed with LocalSourceReceiverName.
        /// </summary>
        public bool Localize(ILocalizationManager lm, Assembly assembly, string contextName, string componentName)
        {
            GetSourceReceiverPrefixes(lm);
            UpdateRelationText();

            return true; // all strings are set in style
        }

        #endregion ILocalizable Members
    }
}
