  /*
   * Drives the calibration page. The constructor reads its settings from XML, builds the view
   * controllers in the order that the calibrationViews values index, and adds a status panel to
   * the parent form's main panel. The parameters array holds the calibration state at index 0 and
   * the measurement state at index 1. UpdateValue uses them to refresh the status text and the
   * bar-graph channels, and to re-derive the LCZF output units while the page is open. A fresh
   * entry saves the four LCZF units and turns calibration mode on. Exit stops the procedure that
   * the user state shows, restores those units and turns the mode off.
   */
  using System;
using System.Collections;using PRIROLOR.Platform.Utility;
  using PRIROLOR.BasicEnv.Hardware;
  using PRIROLOR.Platform.Utility;
  using PRIROLOR.BasicEnv.Presentation;
  using System.Xml;
  namespace PRIROLOR.BasicEnv.Application
{
 
  /// <summary>
  /// The constructor must add the views to viewList in calibrationViews order, because UserState
  /// and UpdateBarGraphState cast viewList entries by those index values.
  /// </summary>
  public class SICalibrationPageController:PageController
  {
      /// <summary>
      /// calibrationViews
      /// </summary>
    public enum calibrationViews
    {
        /// <summary>
        /// BasicCalibrationView
        /// </summary>
        BasicCalibrationView = 0, 
        /// <summary>
        /// PhaseCalibrationView
        /// </summary>
        PhaseCalibrationView = 1, 
        /// <summary>
        /// DetailedCalibrationView
        /// </summary>
        DetailedCalibrationView = 2, 
        /// <summary>
        /// FieldCheckCalibrationView
        /// </summary>
        FieldCheckCalibrationView = 3, 
        /// <summary>
        /// AccreditedCalibrationView
        /// </summary>
        AccreditedCalibrationView = 4, 
    };
      /// <summary>
      /// userStates
      /// </summary>
    public enum userStates
    {
        /// <summary>
        /// Enter
        /// </summary>
        Enter, 
        /// <summary>
        /// Calibrating
        /// </summary>
        Calibrating, 
        /// <summary>
        /// PhaseCalibrating
        /// </summary>
        PhaseCalibrating, 
        /// <summary>
        /// PResIVerify
        /// </summary>
        PResIVerify, 
        /// <summary>
        /// Done
        /// </summary>
        Done, 
        /// <summary>
        /// Wait
        /// </summary>
        Wait, 
        /// <summary>
        /// WaitPhase1
        /// </summary>
        WaitPhase1, 
        /// <summary>
        /// WaitPhase2
        /// </summary>
        WaitPhase2, 
        /// <summary>
        /// FieldCheck
        /// </summary>
        FieldCheck, 
    };

    
    /// <summary>
    /// userState
    /// </summary>
    private userStates userState;
      /// <summary>
      /// UserState
      /// </summary>
    public userStates UserState
    {
        get { return userState; }
        set
        {
            // Setting the state it already has changes nothing, and the views' SetupChangesLocked
            // flags keep their current values.
            if (userState != value)
            {
                userState = value;
                int count = viewList.Count;
                bool locked = false;
                // Setup changes are locked only in Calibrating and Wait. Every other state unlocks
                // them, including PhaseCalibrating and WaitPhase1/2.
                if ((value == userStates.Calibrating) ||
                    (value == userStates.Wait))
                    locked = true;
                // Each index is matched against the view enum so that each entry is cast to its
                // own controller type. The field-check view at index 3, and any later entry, match
                // no case and are never locked. If viewList is empty, the loop does nothing.
                for (int i = 0; i < count; i++)
                    switch (i)
                    {
                        case (int)calibrationViews.BasicCalibrationView:
                            ((SICalibrationViewController)viewList[i]).SetupChangesLocked = locked;
                            break;
                        case (int)calibrationViews.PhaseCalibrationView:
                            ((SIPhaseCalibrationViewController)viewList[i]).SetupChangesLocked = locked;
                            break;
                        case (int)calibrationViews.DetailedCalibrationView:
                            ((SICalibrationDetailsViewController)viewList[i]).SetupChangesLocked = locked;
                            break;
                    }
            }
        }
    }


    /// <summary>
    /// calibrationStatusPanel
    /// </summary>
    public CppCalibrationStatusPanel calibrationStatusPanel;

    /// <summary>
    /// userCancel
    /// </summary>
    public bool userCancel = false;
    /// <summary>
    /// isCalibrationPageOpen
    /// </summary>
    private bool isCalibrationPageOpen = false;
      /// <summary>
      /// IsCalibrationPageOpen
      /// </summary>
    public bool IsCalibrationPageOpen
    {
        get { return isCalibrationPageOpen; }
    }
    /// <summary>
    /// These four fields hold the LCZF and LCZF(100ms) output units of both channels as they were
    /// on a fresh entry. ExitCalibrationPage puts them back after UpdateUnitOfCalibrationParameters
    /// has replaced them.
    /// </summary>
    private IUnit Ch1savedLZFUnitOutput;
    private IUnit Ch2savedLZFUnitOutput;
    private IUnit Ch1savedLZF100UnitOutput;
    private IUnit Ch2savedLZF100UnitOutput;
      /// <summary>
      /// SICalibrationPageController
      /// </summary>
      /// <param name="model"></param>
      /// <param name="parent"></param>
      /// <param name="parameterGroups"></param>
      /// <param name="xmlReader"></param>
    public SICalibrationPageController(IModel model, DynamicForm parent, ArrayList parameterGroups, BKXmlTextReader xmlReader)
      : base(model, parent)
    {
      ILocalizationManager ml = model.Localization;
        


      // Parsing has to come before the views are built, because it sets type, and type decides
      // whether any views are created.
      if (xmlReader != null)
         ParseObject(xmlReader, "SICalibration");

      // ParseElement turns any parsed Type into "Standard", so with a reader the four views are
      // always built. With a null reader, type keeps the value it had before this constructor ran.
      if (this.type == "Standard")
      {
        viewList.Add(new SICalibrationViewController(model, parent, this));
        viewList.Add(new SIPhaseCalibrationViewController(model, parent, this));
       
        viewList.Add(new SICalibrationDetailsViewController(model, parent, this));
        viewList.Add(new SIFieldCheckCalibrationViewController(model, parent, this));
      }


      // The panel is registered with the form's main panel and with this page's own cppControls.
      // Dispose later removes it from the main panel and disposes it.
      this.calibrationStatusPanel = new CppCalibrationStatusPanel(parent.mainPanel);
      this.calibrationStatusPanel.ElementClass = ElementClass.Status;
      parent.MainPanel.CppControls.Add(this.calibrationStatusPanel);

      cppControls.Add(calibrationStatusPanel);
      InitViewController();
      Enter += EnterCalibrationPage;
      Exit += ExitCalibrationPage;
      // This goes through the Visible override below, so the status panel starts hidden together
      // with the page.
      Visible = false;

      this.LocalTitle = "GUI.CALIBRATION";
      ConnectToLocalization();


    // Names pair with parameters by index. Index 0 is read by UpdateUIState and
    // UpdateBarGraphState, and index 1 is the only index that UpdateValue treats specially. Entry
    // 0 must be filled before either of those reads it.
    this.parameterNames = new string[2];
    this.parameters = new IParameter[2];

    this.parameterNames[0] = "CalibrationState";
    this.parameterNames[1] = "MeasState";

      Controller.pageName = "";
     }

      /// <summary>
      /// UpdateValue
      /// </summary>
      /// <param name="index"></param>
    public override void UpdateValue(int index)
    {
     // Every update, for either index, first refreshes the status text and the bar-graph channels.
     // Only index 1 (MeasState), and only while the page is open, also re-derives the LCZF units.
     // An update for index 0 skips that step.
     UpdateUIState();
            UpdateBarGraphState();
     switch (index)
     {
       case 1 :
         if (isCalibrationPageOpen)
            UpdateUnitOfCalibrationParameters();
         break;
     }
     }
        public void UpdateUIState()
        {
            // For any state except Stopped, the state's text replaces the panel message. On
            // Stopped, the last message stays shown.
            CalibrationState calibrationState = (CalibrationState)parameters[0].Value;
         if (calibrationState != CalibrationState.Stopped)
           this.calibrationStatusPanel.Message = parameters[0].Text();
        }

        private void UpdateBarGraphState()
        {
            CalibrationState calibrationstate = (CalibrationState)parameters[0].Value;
          
            // The LevelDetect/LevelStable states for 3541, 4231 and custom all select Channel1.
            // Any other state, Stopped included, selects BothChannels. This relies on a
            // SICalibrationViewController being at index 0.
            if (calibrationstate == CalibrationState.LevelDetect3541Ch1Ch2 || calibrationstate == CalibrationState.LevelStable3541Ch1Ch2)
            {
                ((SICalibrationViewController)(
                    this.viewList[(int)calibrationViews.BasicCalibrationView])).SetActiveBarGraphChannels(
                    ChannelUsed.Channel1);
            }

            else if (calibrationstate == CalibrationState.LevelDetect4231Ch2 ||
                     calibrationstate == CalibrationState.LevelStable4231Ch2 ||
                     calibrationstate == CalibrationState.LevelDetectCustomCh1 ||
                     calibrationstate == CalibrationState.LevelStableCustomCh1)
            {
                ((SICalibrationViewController)(
                    this.viewList[(int) calibrationViews.BasicCalibrationView]))
                    .SetActiveBarGraphChannels(ChannelUsed.Channel1);
            }

            else
            {
                ((SICalibrationViewController)(
                    this.viewList[(int) calibrationViews.BasicCalibrationView]))
                    .SetActiveBarGraphChannels(ChannelUsed.BothChannels);
            }
        }


        public override bool Visible
        {
            get
            {
                return base.Visible;
            }

            // The status panel's visibility always follows the page's visibility.
            set
            {
                base.Visible = value;
                calibrationStatusPanel.Visible = value;
            }
        }
        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing"></param>
    protected override void Dispose (bool disposing)
    {
        // Once disposed is set, later calls skip this class's cleanup.
        if (!disposed)
        {
        // Dispose of objects only if disposing is true
        // and this has not yet been disposed.
                try
                {
            lock (this)
            {
                    // Event unhooking and panel removal happen only on an explicit dispose
                    // (disposing true), and under a lock on this instance.
                    if (disposing)
                    {
                        // This undoes the hooks made by the constructor and by
                        // EnterCalibrationPage, so the form no longer calls into a disposed page.
                        this.Enter -= this.EnterCalibrationPage;
                        this.Exit -= this.ExitCalibrationPage;

                        ((DynamicForm)this.parent).PauseContinueKeyPressed -= this.PauseContinue;
                        ((DynamicForm)this.parent).ResetKeyPressed -= this.Reset;
                        ((DynamicForm)this.parent).SaveKeyPressed -= this.Save;
                        ((DynamicForm)this.parent).BackEraseKeyPressed -= this.BackErase;

                        this.form.ViewTabPanel.Selected -= this.ViewTabPanel_Selected;
                        ((DynamicForm)this.parent).MainPanel.CppControls.Remove(this.calibrationStatusPanel);
                        this.calibrationStatusPanel.Dispose();
                    }
            }
                }
                finally
                {
                    // In the finally block, base cleanup still runs if the unhooking above throws.
                    base.Dispose(disposing);
                }
        }
    }

    /// <summary>
    /// For each channel, picks a unit from that channel's current transducer family and sets it as
    /// the output unit of the channel's LCZF and LCZF(100ms) parameters.
    /// </summary>
    private void UpdateUnitOfCalibrationParameters()
    {
        IUnit calibrationLegalMeasurementUnit = null;
      IParameter LCZF0 = null;
        IParameter LCZF100_0 = null;

      // The loop runs while the channel's integer value is below 2 and looks up the transducer
      // separately for each channel, so the two channels can end up with different units.
      for (TChannels channel = TChannels.Ch1; (int)channel < 2; channel++)
      {
        Hardware.FamilyEnum transducerFamily = model.GetCurrentTransducer(channel).Family;
        // Auxiliary (direct) inputs calibrate in volts and accelerometers in m/s². Every other
        // family, the probe's microphones too, falls back to dB.
        if (transducerFamily == Hardware.FamilyEnum.Auxiliary)
        {
            calibrationLegalMeasurementUnit = ModelUnits.UnitV;
        }
        else if (transducerFamily == Hardware.FamilyEnum.Accelerometer)//Accelerometer
        {
            calibrationLegalMeasurementUnit = ModelUnits.UnitmPers2;
        }
        else if (transducerFamily == Hardware.FamilyEnum.Unknown)//Default
        {
        {
            calibrationLegalMeasurementUnit = ModelUnits.UnitdB;
        }
        }
        else
        {
            calibrationLegalMeasurementUnit = ModelUnits.UnitdB;
        }


        // Output parameter names are the prefix "LCZF" or "LCZF(100ms)" followed by the channel
        // name, the same keys used on enter and exit.
        LCZF0 = model.OutputParameters["LCZF" + Model.ChannelName(channel)];
        LCZF100_0 = model.OutputParameters["LCZF(100ms)" + Model.ChannelName(channel)];


        object tempUserObject;

        // The old unit's UserObject is read before the swap and written onto the new unit
        // afterwards, so it survives the change of unit.
        tempUserObject = LCZF0.UnitOutput.UserObject;
        LCZF0.UnitOutput = calibrationLegalMeasurementUnit;
        LCZF0.UnitOutput.UserObject = tempUserObject;

        tempUserObject = LCZF100_0.UnitOutput.UserObject;
        LCZF100_0.UnitOutput = calibrationLegalMeasurementUnit;
        LCZF100_0.UnitOutput.UserObject = tempUserObject;
      }
    }

    private void EnterCalibrationPage(object sender, PageEnterArgs e)
    {
      // Set first, so that MeasState updates from now on re-derive the LCZF units.
      isCalibrationPageOpen = true;

      // The Selected handler is removed here and added again below, so repeated entries never
      // leave it attached twice.
      form.ViewTabPanel.Selected -= this.ViewTabPanel_Selected;
      // A return through the back page keeps the user state, the cancel flag and the units saved
      // by the earlier entry. Only a fresh entry resets them.
      if (e.BackPage == false)
      {
        UserState = userStates.Enter;
        userCancel = false;
        // If either channel has a temporary transducer, a Reset command is queued before
        // calibration mode is switched on.
        if (model.GetCurrentTransducer(TChannels.Ch1).IsTemporaryTransducer ||
            model.GetCurrentTransducer(TChannels.Ch2).IsTemporaryTransducer)
            form.Dispatcher.PutCommand("Reset");
        model.SystemParameters["CalibrationMode"].SetValue(true);

        // The units are saved before this page changes them, so ExitCalibrationPage can restore
        // them.
        Ch1savedLZFUnitOutput = model.OutputParameters["LCZF" + Model.ChannelName(TChannels.Ch1)].UnitOutput;
        Ch1savedLZF100UnitOutput = model.OutputParameters["LCZF(100ms)" + Model.ChannelName(TChannels.Ch1)].UnitOutput;
        Ch2savedLZFUnitOutput = model.OutputParameters["LCZF" + Model.ChannelName(TChannels.Ch2)].UnitOutput;
        Ch2savedLZF100UnitOutput = model.OutputParameters["LCZF(100ms)" + Model.ChannelName(TChannels.Ch2)].UnitOutput;
      }

      // The tabs are refreshed before the Selected handler is hooked again.
      UpdateViewTabs(false);
      form.ViewTabPanel.Selected += new PRIROLOR.BasicEnv.Presentation.CppViewTabPanel.OnSelected(ViewTabPanel_Selected);
      this.form.TitlePanel.ChangeApplicationPossible(false, false);


      this.form.StatusPanel.Visible = false;
      form.ViewTabPanel.Visible = viewList.Count > 1;
      // currentView picks both the selected tab and the view that receives OnEnter. Focus then
      // goes to the title panel's return button.
      form.ViewTabPanel.SelectedIndex = this.currentView;
      ((ViewController)(viewList[currentView])).OnEnter();
      ((ViewController)(viewList[currentView])).activeElementManager.SetActive(form.TitlePanel.ReturnButton);


      this.calibrationStatusPanel.Visible = true;
      this.calibrationStatusPanel.BringToFront();
      // The panel shows the current calibration state text at once, without waiting for an update.
      UpdateUIState();


      // Each key handler is attached only when the event has no subscriber at all. If another
      // subscriber is already attached, this page leaves that key alone.
      if (((DynamicForm)parent).PauseContinueKeyPressed == null)
          ((DynamicForm)parent).PauseContinueKeyPressed += PauseContinue;

      if (((DynamicForm)parent).ResetKeyPressed == null)
          ((DynamicForm)parent).ResetKeyPressed += Reset;

      if (((DynamicForm)parent).SaveKeyPressed == null)
          ((DynamicForm)parent).SaveKeyPressed += Save;

      if (((DynamicForm)parent).BackEraseKeyPressed == null)
          ((DynamicForm)parent).BackEraseKeyPressed += BackErase;

      if (((DynamicForm)parent).EventKeyPressed == null)
          ((DynamicForm)parent).EventKeyPressed += Event;
    }


    private void ExitCalibrationPage(object sender, EventArgs e)
    {
      isCalibrationPageOpen = false;
      // The tab handler and the current view are released before any stop command is queued.
      form.ViewTabPanel.Selected -= this.ViewTabPanel_Selected;
      ((ViewController)(viewList[currentView])).OnExit();

      
        
      // The stop command follows the user state. Calibrating or Wait sends StopCalibration. The
      // four phase states send StopPhaseVerify and then StopPhaseCalibration. FieldCheck sends
      // StopFieldCheck. Enter and Done send no stop command.
      if (userState == userStates.Calibrating || userState == userStates.Wait)
          form.Dispatcher.PutCommand("StopCalibration");
      else if (userState == userStates.PhaseCalibrating || userState == userStates.WaitPhase1 ||
               userState == userStates.PResIVerify || userState == userStates.WaitPhase2)
      {
          form.Dispatcher.PutCommand("StopPhaseVerify");
          form.Dispatcher.PutCommand("StopPhaseCalibration");
      }
        else if (userState == userStates.FieldCheck)
            form.Dispatcher.PutCommand("StopFieldCheck");

      // CalibrationPageExit is queued after any stop command, so the dispatcher receives them in
      // that order.
      form.Dispatcher.PutCommand("CalibrationPageExit");
        model.SystemParameters["CalibrationMode"].SetValue(false);
        // This restores the units saved on the last fresh entry, replacing whatever
        // UpdateUnitOfCalibrationParameters set while the page was open.
        model.OutputParameters["LCZF" + Model.ChannelName(TChannels.Ch1)].UnitOutput = Ch1savedLZFUnitOutput;
        model.OutputParameters["LCZF(100ms)" + Model.ChannelName(TChannels.Ch1)].UnitOutput = Ch1savedLZF100UnitOutput;
        model.OutputParameters["LCZF" + Model.ChannelName(TChannels.Ch2)].UnitOutput = Ch2savedLZFUnitOutput;
        model.OutputParameters["LCZF(100ms)" + Model.ChannelName(TChannels.Ch2)].UnitOutput = Ch2savedLZF100UnitOutput;

        ((DynamicForm)this.parent).PauseContinueKeyPressed -= this.PauseContinue;
        ((DynamicForm)this.parent).ResetKeyPressed -= this.Reset;
        ((DynamicForm)this.parent).SaveKeyPressed -= this.Save;
        ((DynamicForm)this.parent).BackEraseKeyPressed -= this.BackErase;
        ((DynamicForm)this.parent).EventKeyPressed -= this.Event;
    }

    
    /// <summary>
    /// These five key handlers have empty bodies, so a key routed to this page does nothing.
    /// </summary>
    private void PauseContinue(object sender, System.EventArgs e)
    {
    }
    private void Reset(object sender, System.EventArgs e)
    {
    }
    private void Save(object sender, System.EventArgs e)
    {
    }
    private void BackErase(object sender, System.EventArgs e)
    {
    }
    private void Event(object sender, System.EventArgs e)
    {
    }

      /// <summary>
      /// ParseElement
      /// </summary>
      /// <param name="xmlReader"></param>
    protected override void ParseElement(BKXmlTextReader xmlReader)
    {
      // Only the Type element is read. Every other element is discarded.
      string tagName = xmlReader.Name;
      switch (tagName)
      {
        case "Type":
          xmlReader.Read();
          this.type = xmlReader.Value;
          // Any Type text that is not "Standard", including an empty value, is stored as
          // "Standard".
          if (this.type != "Standard")
          {
            this.type = "Standard";
          }
          break;

        default:
          DiscardTag(xmlReader, tagName);
          break;
      }
    }
      /// <summary>
      /// BKXmlSerialize
      /// </summary>
      /// <param name="xmlTextWriter"></param>
    public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
    {
      // This writes the same SICalibration element with a Type child that the constructor parses
      // back through ParseElement.
      xmlTextWriter.WriteStartElement("SICalibration");

      xmlTextWriter.WriteElementString("Type", type);

      xmlTextWriter.WriteEndElement();
    }
  }
}
