/*
 * Drives the FFT status panel's tone generator controls and its tolerance and tone-status
 * indicators from model parameter changes. ActivateStatusPanel attaches the click handlers, sets
 * the initial visibility and lists 28 parameter names before reconnecting. After that, UpdateValue
 * is called with a parameter index and switches on that parameter's name, passing names it doesn't
 * handle to the base class. Clicking the generator button builds a four-entry drop-down, and the
 * chosen entry comes back through SelectedItem, which switches the generator, steps the gain
 * within its limits or closes the list. The on/off state lives in the ToneAtCursorStatus
 * parameter, and writes to the momentary exceedence indicator are serialized with lock(this).
 */
using System;
using System.Text;
using System.Drawing;
using System.Xml.Schema;
using System.Threading;

using PRIROLOR.Platform;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Calculations;

namespace PRIROLOR.BasicEnv.Application
{
  public class FFTStatusPanelController : StatusPanelController, ILocalizable
  {
    private const double gainValueUpperLimit =  10.0; //dbV   
    private const double gainValueLowerLimit =  -70.0;//dbV   
    /// <summary>
    /// Holds the tone generator drop-down contents; SelectedItem rewrites entry 0 in place so the
    /// same slot toggles between On and Off.
    /// </summary>
    private CppDropDownList contentToneList;
    /// <summary>
    /// Dispose clears the running flag and then joins this thread if one is set; the polling loop
    /// checks that flag on every 350 ms pass.
    /// </summary>
    private PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread toleranceExceedenceThread;
    private bool toleranceExceedenceThreadRunning;
    /// <summary>
    /// Last value read by the ToneGeneratorOn getter; the setter doesn't update it, so it reflects
    /// the parameter only as of the latest read.
    /// </summary>
    private bool toneGeneratorOn;
    /// <summary>
    /// Cached gain, refreshed by UpdateValue on "Gain" and by the gain steps; SelectedItem tests
    /// this cached value against the limits before re-reading the live parameter.
    /// </summary>
    private float gainValue;
    private Point location;

    /// <summary>
    /// Creates the drop-down owned by this panel's status panel with empty contents;
    /// ShowDropdownToneGenerator fills them each time the list opens.
    /// </summary>
    public FFTStatusPanelController(IModel model,
                                    CppStatusPanel parent,
                                    DynamicForm form,
                                    BKXmlTextReader xmlReader,
                                    String type)
      : base(model, parent, form, type)
    {
      contentToneList = new CppDropDownList(this.statusPanel);
      contentToneList.contentTone = new CppDropDownList.DropDownContents(); 
    }

    /// <summary>
    /// The disposed flag makes the cleanup run once, and base.Dispose sits in finally so base
    /// cleanup still happens if detaching or joining throws.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (!this.disposed)
      {
        try
        {
          if (disposing)
          {
            this.statusPanel.GeneratorButton.Click -= TonegeneratorButton_Click;
            this.statusPanel.SmileyToneStatusIndication.Click -= ToneStatusIndication_Click;
            this.statusPanel.LimitExceedenceText.Visible = false;
            this.statusPanel.ProjectSmiley.Visible = false;
            this.contentToneList.Dispose();
            // Clearing the flag before Join lets the polling loop leave at its next check instead
            // of waiting for the exceedence to clear.
            toleranceExceedenceThreadRunning = false;
            if (toleranceExceedenceThread != null)
            {
              toleranceExceedenceThread.Join();
              toleranceExceedenceThread = null;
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
    /// Handles a choice from the active drop-down: a Command delegate is invoked and ends the
    /// handling, and any other selection is treated as one of the fixed command strings that
    /// ShowDropdownToneGenerator puts into the object array.
    /// </summary>
    protected override void SelectedItem(bool ok)
    {
      String currentSelection; 

      base.SelectedItem(ok);

      GetParameter("ToneAtCursorStatus");

      if (form.ActiveDropDown!=-1)
      {
        if (form.DropDownLists[form.ActiveDropDown].SelectedObject is ParameterController.Command)
        {
          ParameterController.Command performCommand = (ParameterController.Command)form.DropDownLists[form.ActiveDropDown].SelectedObject;
          if (performCommand != null)
          {
            performCommand();
            return;
          }
        } 
          // Matching uses the untranslated command objects, not the localized display names, so
          // the checks work in any language.
          currentSelection = (String)dropDownSelectedObject;

          string[] commandSelection = currentSelection.Split(new char[] { ' ' });
          string channel = commandSelection[0].ToString();
          // Switching on also rewrites entry 0 to offer Off and pushes its text to the open list,
          // so the next pick of that slot switches back; the Off branch does the reverse.
          if (currentSelection == "Set to On")
          {
            ToneGeneratorOn = true;
            contentToneList.contentTone.SelectionNames[0] = model.Localization.GetString("GUI.FFTSpectrum.Graph.Off");
            contentToneList.contentTone.SelectionObjects[0] = "Set to Off";
            form.DropDownLists[form.ActiveDropDown].ChangedText = contentToneList.contentTone.SelectionNames[0];
          }
          else if (currentSelection == "Set to Off")
          {
            ToneGeneratorOn = false;
            contentToneList.contentTone.SelectionNames[0] = model.Localization.GetString("GUI.FFTSpectrum.Graph.On");
            contentToneList.contentTone.SelectionObjects[0] = "Set to On";
            form.DropDownLists[form.ActiveDropDown].ChangedText = contentToneList.contentTone.SelectionNames[0];
          }
          else if (currentSelection == "GainUp" && ToneGeneratorOn && gainValue < gainValueUpperLimit)
          {
            gainValue = GetParameter("Gain").ValueSingle;
            gainValue = (float)(gainValue + 3.0);
            gainValue = (float)Math.Round(gainValue, 1);

            if (gainValue > gainValueUpperLimit)
            {
              gainValue = (float)(10.0);
            }

            form.Dispatcher.PutParameter(GetParameter("Gain"), gainValue);
          }
          else if (currentSelection == "GainDown" && ToneGeneratorOn && gainValue > gainValueLowerLimit)
          {
            gainValue = GetParameter("Gain").ValueSingle;
            gainValue = (float)(gainValue - 3.0);
            gainValue = (float)Math.Round(gainValue, 1);

            if (gainValue < gainValueLowerLimit)
            {
              gainValue = (float)(-70.0);
            }

            form.Dispatcher.PutParameter(GetParameter("Gain"), gainValue);
          }
          else if (currentSelection == "Close")
          {
            Closed();
          }
      }
    }

    /// <summary>
    /// Builds the four entries afresh on every opening: an On or Off toggle chosen from the current
    /// ToneAtCursorStatus, then GainUp, GainDown and Close. Display names are localized while the
    /// objects are the fixed strings SelectedItem compares, so both arrays must keep the same
    /// order.
    /// </summary>
    protected void ShowDropdownToneGenerator(CppControl sender)
    {
      GetParameter("ToneAtCursorStatus");

      int noOfDropdownItems;
      int idx = 0;
      noOfDropdownItems = 4;
      String[] names = new String[noOfDropdownItems];
      Object[] objs = new Object[noOfDropdownItems];
      int indx;
      indx = -1;

      if (!ToneGeneratorOn)
        {
        names[idx] = model.Localization.GetString("GUI.FFTSpectrum.Graph.On");
        objs[idx] = "Set to On";
        }
        else
        {
        names[idx] = model.Localization.GetString("GUI.FFTSpectrum.Graph.Off");
        objs[idx] = "Set to Off";
        } 

      idx++;
      names[idx] = model.Localization.GetString("GUI.FFTSpectrum.Graph.GainUp");
      objs[idx] = "GainUp";

      idx++;
      names[idx] = model.Localization.GetString("GUI.FFTSpectrum.Graph.GainDown");
      objs[idx] = "GainDown";

      idx++;
      names[idx] = model.Localization.GetString("GUI.FFTSpectrum.Graph.Close");
      objs[idx] =  "Close";

      contentToneList.contentTone.Indentation = null;
      contentToneList.contentTone.SelectionNames = names;
      contentToneList.contentTone.SelectionObjects = objs;
      contentToneList.contentTone.SubMenuIndication = new bool[noOfDropdownItems];
      contentToneList.contentTone.PriorIndex = indx;

      location = new Point(sender.GlobalLocation.X, sender.GlobalLocation.Y);
      // Snaps Y down to the start of its line, e.g. with a line height of 20, a Y of 47 becomes
      // 40.
      location.Y = location.Y - (location.Y % CppControlStyle.LineHeight);

      ShowDropDownList(contentToneList.contentTone, location, true);
    }

    /// <summary>
    /// Marks the button active before opening the list; the sender must be a CppControl or the cast
    /// throws.
    /// </summary>
    protected void TonegeneratorButton_Click(object sender, EventArgs e)
    {
      ((CppControl)sender).IsActive = true;
      ShowDropdownToneGenerator((CppControl)sender);
    }

    /// <summary>
    /// Backed by the ToneAtCursorStatus parameter: the getter re-reads it on every access and
    /// refreshes the field, and the setter writes the On or Off state. The button image follows
    /// when UpdateValue handles ToneAtCursorStatus.
    /// </summary>
    public bool ToneGeneratorOn
    {
      get
      {
        toneGeneratorOn = GetParameter("ToneAtCursorStatus").ValueBoolean;
        return toneGeneratorOn;
      }
      set
      {
        IParameter toneAtCursorStatus = GetParameter("ToneAtCursorStatus");
        if (value)
        {
          toneAtCursorStatus.SetValue(ToneAtCursorState.On);
        }
        else
        {
          toneAtCursorStatus.SetValue(ToneAtCursorState.Off);
        }
      }
    }

    /// <summary>
    /// Sleeps at least three 350 ms passes, because count starts at -1. It then keeps waiting while
    /// the momentary exceedence is neither Passed nor None, and stops early once the running flag
    /// is cleared. Afterwards it switches the momentary indicator off under the same lock
    /// UpdateValue uses.
    /// </summary>
    private void ToleranceExceedenceOverloadThread()
    {
      IParameter overloadMomentaryExceedence = GetParameter("Momentory_Exceedence");

      toleranceExceedenceThreadRunning = true;

      int count = -1;
      while ((count < 2 || (overloadMomentaryExceedence != null && ((ToleranceResult)overloadMomentaryExceedence.Value !=  ToleranceResult.Passed && (ToleranceResult)overloadMomentaryExceedence.Value != ToleranceResult.None))) && toleranceExceedenceThreadRunning)
      {
        count++;
        Thread.Sleep(350);
      }

      lock (this)
      {
        if (overloadMomentaryExceedence != null)
        {
          this.statusPanel.MomentoryLimitExceedence = INDICATOR_STATES.INDICATOR_STATE_OFF;
        }
      }
    }

    /// <summary>
    /// Opens the measurement status panel from the smiley for the current ToneStatusIndicator code,
    /// read as Int32 and reinterpreted as unsigned.
    /// </summary>
    protected void ToneStatusIndication_Click(object sender, EventArgs e)
    {
      ((CppControl)sender).IsActive = true;
      IParameter indicator = model.OutputParameters["ToneStatusIndicator"];
      uint current = (uint)indicator.ValueInt32;
      ShowMeasStatusPanel((CppControl)((CppButton)sender), current);
    }

    /// <summary>
    /// Takes an index into parameters, and that parameter's name picks the case. Names not handled
    /// here go to the base class, while ToneGeneratorFrequency is taken in and dropped.
    /// </summary>
    public override void UpdateValue(int index)
    {
      IParameter parameter = parameters[index];
      string name = parameter.Name;
      int ValueInt;
      ToleranceResult d_us_value;
      ToleranceResult overload_value;
      TChannels currentChannel = TChannels.Ch1;
    switch (name)
    {
      case "Gain":
        gainValue = parameter.ValueSingle;

        // A gain change resets the visible text of entry 0 to Off, but only after the list has
        // been built and while a drop-down is open.
        if (contentToneList.contentTone.SelectionNames != null && form.ActiveDropDown != -1)
        {
          contentToneList.contentTone.SelectionNames[0] = model.Localization.GetString("GUI.FFTSpectrum.Graph.Off");
          form.DropDownLists[form.ActiveDropDown].ChangedText = contentToneList.contentTone.SelectionNames[0];
        }
        break;
      case "IsToneCursorSelected":
        if (!model.OutputParameters["IsToneCursorSelected"].ValueBoolean)
        {
          this.statusPanel.SmileyToneStatusIndication.Visible = false;
        }
        break;
      case "Momentory_Exceedence":
      // The lock keeps this write from interleaving with the polling thread's reset of the same
      // indicator. Passed maps to off, AboveLimit and BelowLimit to the two exceedence states, and
      // BeyondLimits and None to the two overload states; any other value leaves the indicator as
      // it was.
      lock (this)
      {
          d_us_value = (ToleranceResult)parameter.Value;
          switch (d_us_value)
          {
            case ToleranceResult.Passed:
              this.statusPanel.MomentoryLimitExceedence = INDICATOR_STATES.INDICATOR_STATE_OFF;
              break;

            case ToleranceResult.AboveLimit:
              this.statusPanel.MomentoryLimitExceedence = INDICATOR_STATES.INDICATOR_STATE_EXCEEDENCE_MN;
              break;

            case ToleranceResult.BelowLimit:
              this.statusPanel.MomentoryLimitExceedence = INDICATOR_STATES.INDICATOR_STATE_EXCEEDENCE;
              break;

            case ToleranceResult.BeyondLimits:
              this.statusPanel.MomentoryLimitExceedence = INDICATOR_STATES.INDICATOR_STATE_OVERLOAD_MN;
              break;

            case ToleranceResult.None:
              this.statusPanel.MomentoryLimitExceedence = INDICATOR_STATES.INDICATOR_STATE_OVERLOAD;
              break;
          }
        

      }
        break;
      case "Tolerance_Persistent_Exceedence":
      // Same mapping as the momentary case, applied to the persistent indicator.
      lock (this)
      {
          overload_value = (ToleranceResult)parameter.Value;
          switch (overload_value)
          {
            case ToleranceResult.Passed:
              this.statusPanel.PersistentLimitExceedence = INDICATOR_STATES.INDICATOR_STATE_OFF;
              break;

            case ToleranceResult.AboveLimit:
              this.statusPanel.PersistentLimitExceedence = INDICATOR_STATES.INDICATOR_STATE_EXCEEDENCE_MN;
              break;

            case ToleranceResult.BelowLimit:
              this.statusPanel.PersistentLimitExceedence = INDICATOR_STATES.INDICATOR_STATE_EXCEEDENCE;
              break;

            case ToleranceResult.BeyondLimits:
              this.statusPanel.PersistentLimitExceedence = INDICATOR_STATES.INDICATOR_STATE_OVERLOAD_MN;
              break;

            case ToleranceResult.None:
              this.statusPanel.PersistentLimitExceedence = INDICATOR_STATES.INDICATOR_STATE_OVERLOAD;
              break;
          }
        }
        break;
      case "ToneAssessmentStatus":
        // With assessment on, the smiley shows only for a nonzero code with bit 0 clear: codes 0
        // and 5 hide it, code 4 shows it.
        if (parameter.ValueBoolean)
        {
          ValueInt = model.OutputParameters["ToneStatusIndicator"].ValueInt16;
          if ((ValueInt & 1) == 1 || ValueInt == 0)
          {
            this.statusPanel.SmileyToneStatusIndication.Visible = false;
          }
          else
          {
            this.statusPanel.SmileyToneStatusIndication.Visible = true;
          }
        }
        else
        {
          this.statusPanel.SmileyToneStatusIndication.Visible = false;
        }
      break;
       case "ToneAtCursorStatus":
        if (parameter.ValueBoolean)
        {
          statusPanel.GeneratorButton.ImageName = "TONEGENERATORON";
        }
        else
        {
          statusPanel.GeneratorButton.ImageName = "TONEGENERATOROFF";
        }

        break;
      case "ToneStatusIndicator":
        // Channel 1 is assessed for Channel1 and BothChannels; any other ChannelUsed value keeps
        // the Ch1 default.
        ChannelUsed channelUsed2 = (ChannelUsed)model.SetupParameters["ChannelUsed"].Value;
        switch (channelUsed2)
        {
          case ChannelUsed.Channel1:
            currentChannel = TChannels.Ch1;            
            break;
          case ChannelUsed.BothChannels:
            currentChannel = TChannels.Ch1;
            break;
          case ChannelUsed.Channel2:
            currentChannel = TChannels.Ch2;
            break;
        }
        // Nothing changes unless that channel's transducer is a microphone and the tone cursor is
        // selected.
        if (model.GetCurrentTransducer(currentChannel).Family == Hardware.FamilyEnum.Microphone &&
            model.OutputParameters["IsToneCursorSelected"].ValueBoolean)
        {
          if (parameter.ValueInt16 == 0) this.statusPanel.SmileyToneStatusIndication.Visible = false;
          else
          {
            if (GetParameter("ToneAssessmentStatus").ValueBoolean)
            {
              this.statusPanel.SmileyToneStatusIndication.Visible = true;

              IParameter p_ToneStatusIndicator = model.OutputParameters["ToneStatusIndicator"];
              int statusCodeValue = p_ToneStatusIndicator.ValueInt16;

              // With bit 0 set, the unhappy image is chosen but the smiley stays hidden.
              if ((statusCodeValue & 1) == 1)
              {
                this.statusPanel.SmileyToneStatusIndication.ImageName = "SMILEY_UNHAPPY";
                this.statusPanel.SmileyToneStatusIndication.Visible = false;
              }
              else
              {
                // Bit 1 upkeep runs only while the measurement isn't stopped, and each change is
                // written back to the parameter.
                if (States.Stopped != (States)GetParameter("MeasState").Value)
                {
                  TimeSpan elapsedTime = GetParameter("ElapsedTime").ValueTimeSpan;
                  // During a running measurement, bit 1 is set for the first minute unless bit 6
                  // is set. It is cleared once the elapsed time reaches 1.0 minute.
                  if (((statusCodeValue & (1 << 6)) != (1 << 6))
                      && (elapsedTime.TotalMinutes < 1.0))
                  {
                    statusCodeValue = (statusCodeValue | (1 << 1));

                    p_ToneStatusIndicator.SetValue((short)statusCodeValue);
                  }
                  else
                  {
                    TimeSpan currentMeasurementTime = GetParameter("ElapsedTime").ValueTimeSpan;
                    if (currentMeasurementTime.TotalMinutes >= 1.0 && (statusCodeValue & (1 << 1)) != 0)
                    {
                      statusCodeValue = (statusCodeValue & ~(1 << 1));

                      p_ToneStatusIndicator.SetValue((short)statusCodeValue);
                    }
                  }
                }

                // The tone standard picks which status bits mark a bad tone: ToneTooCloseToBorder
                // for ISO and TwinPeaks for DS. Any other standard leaves the mask at 0, and since
                // any code ANDed with 0 equals 0, the first test then holds and the unhappy image
                // is chosen.
                int toneStandardValue = 0;
                IParameter p_ToneStandard = model.SetupParameters["ToneStandard"];
                switch ((ToneStandard)p_ToneStandard.Value)
                {
                  case ToneStandard.ISO:
                    toneStandardValue = (int)StatusCodeIndicators.ToneTooCloseToBorder;
                    break;
                  case ToneStandard.DS:
                    toneStandardValue = (int)StatusCodeIndicators.TwinPeaks;
                    break;
                }

                // Unhappy when every mask bit is set or bit 4 or bit 8 is set, so a code such as
                // 16, with bit 4, is unhappy whatever the standard; otherwise neutral.
                if ((statusCodeValue & toneStandardValue) == toneStandardValue
                    || ((statusCodeValue & (1 << 4)) == (1 << 4))
                    || ((statusCodeValue & (1 << 8)) == (1 << 8)))
                {
                  this.statusPanel.SmileyToneStatusIndication.ImageName = "SMILEY_UNHAPPY";
                }
                else
                {
                  this.statusPanel.SmileyToneStatusIndication.ImageName = "SMILEY_NEUTRAL";
                }
              }
            }
            else
            {
              this.statusPanel.SmileyToneStatusIndication.Visible = false;
            }
          }
        }
        break;
      case "TransducerId":
      case "TransducerId-Ch2":
      case "ChannelUsed":
      {
        // Recomputes calibration, then shows the generator button only if a used channel carries a
        // microphone and the ToneAtCursorStatus setup parameter is enabled; for BothChannels
        // either channel is enough. Otherwise the button and the smiley are both hidden.
        this.UpdateCalibrated();
        ChannelUsed channelUsed = (ChannelUsed)model.SetupParameters["ChannelUsed"].Value;
        bool transducerFamilyApplicable = false;
        switch (channelUsed)
        {
          case ChannelUsed.Channel1:
            if (model.GetCurrentTransducer(TChannels.Ch1).Family == Hardware.FamilyEnum.Microphone)
            {
              transducerFamilyApplicable = true;
            }
            break;
          case ChannelUsed.Channel2:
            if (model.GetCurrentTransducer(TChannels.Ch2).Family == Hardware.FamilyEnum.Microphone)
            {
              transducerFamilyApplicable = true;
            }
            break;
          case ChannelUsed.BothChannels:
            if (model.GetCurrentTransducer(TChannels.Ch1).Family == Hardware.FamilyEnum.Microphone)
            {
              transducerFamilyApplicable = true;
            }
            if (model.GetCurrentTransducer(TChannels.Ch2).Family == Hardware.FamilyEnum.Microphone)
            {
              transducerFamilyApplicable = true;
            }
            break;
        }
        if (transducerFamilyApplicable == true && model.SetupParameters["ToneAtCursorStatus"].Enabled == true)
        {
          this.statusPanel.MakeGeneratorVisible = true;
        }
        else
        {
          this.statusPanel.MakeGeneratorVisible = false;
          this.statusPanel.SmileyToneStatusIndication.Visible = false;
        }
      }
        UpdateLineTwo();
        break;
        // Handled with no action so the value never reaches the base class.
        case "ToneGeneratorFrequency":
        break;
      default:
        base.UpdateValue(index);
        break;
      }//end switch
    }
    
    /// <summary>
    /// Prepares the panel for the given type: wires the handlers, sets the initial visibility,
    /// records the type and the parameter names, then reconnects.
    /// </summary>
    internal override void ActivateStatusPanel(string type)
    {
      //dispose the previous handler if any
      this.statusPanel.GeneratorButton.Click -= TonegeneratorButton_Click;
      this.statusPanel.SmileyToneStatusIndication.Click -= ToneStatusIndication_Click;
      // Because each handler is removed first, calling this again leaves one subscription of each,
      // and removing a handler that isn't attached does nothing.
      this.statusPanel.GeneratorButton.Click += TonegeneratorButton_Click;
      this.statusPanel.SmileyToneStatusIndication.Click += ToneStatusIndication_Click;
      
      // Initial visibility follows only the enabled flag; the microphone check is added when
      // UpdateValue handles a transducer or channel change.
      if (model.SetupParameters["ToneAtCursorStatus"].Enabled == true)
      {
          this.statusPanel.MakeGeneratorVisible = true;
          this.statusPanel.SmileyToneStatusIndication.Visible = true;
      }
      else
      {
          this.statusPanel.MakeGeneratorVisible = false;
          this.statusPanel.SmileyToneStatusIndication.Visible = false;
      }

      UpdateLineTwo();

      this.type = type;
      statusPanel.Type = type;

      // Both arrays are rebuilt from noOfParameters on every activation, replacing the previous
      // list, and ReConnect(0) is called only after they are in place.
      noOfParameters = 28;

      parameterNames = new string[noOfParameters];
      parameters = new IParameter[noOfParameters];
      parameterNames[0] = "MomentaryOverload";
      parameterNames[1] = "PersistentOverload";
      parameterNames[2] = "MeasState";
      parameterNames[3] = "ElapsedTime";
      parameterNames[4] = "ProjectDirty";
      parameterNames[5] = "ProjectName";
      parameterNames[6] = "Job";
      parameterNames[7] = "FeedBack";
      parameterNames[8] = "TransducerIcon" + Model.ChannelName(TChannels.Ch1);
      parameterNames[9] = "TransducerIcon" + Model.ChannelName(TChannels.Ch2);
      parameterNames[10] = "CalibrationState";
      parameterNames[11] = "IsCalibrated";
      parameterNames[12] = "Device";
      parameterNames[13] = "Input";
      parameterNames[14] = "TransducerId";
      parameterNames[15] = "Momentory_Exceedence";
      parameterNames[16] = "Tolerance_Persistent_Exceedence";
      parameterNames[17] = "AuxOutput";
      parameterNames[18] = "Gain";
      parameterNames[19] = "ToneAtCursorStatus";
      parameterNames[20] = "ToneAssessmentStatus";
      parameterNames[21] = "ToneStatusIndicator";
      parameterNames[22] = "ToneGeneratorFrequency";
      parameterNames[23] = "IsToneCursorSelected";
      parameterNames[24] = "Input" + Model.ChannelName(TChannels.Ch2);
      parameterNames[25] = "TransducerId" + Model.ChannelName(TChannels.Ch2);
      parameterNames[26] = "ChannelUsed";
      parameterNames[27] = "IsCalibrated" + Model.ChannelName(TChannels.Ch2);

      applicationController.ReConnect(0);
    }
  }
}
