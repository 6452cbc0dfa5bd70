/*
 * Drives the building-acoustics status panel. It maps a fixed list of parameter names to slots,
 * reacts to each parameter change by name, and turns measurement status values into smiley states
 * on the relation and project indicators. ActivateStatusPanel fills parameterNames for the chosen
 * panel type and then reconnects; UpdateValue receives a slot index into parameters. The shared
 * fields relStatus and projStatus hold the combined status behind the two smileys and are reset to
 * zero on activation or on undefined input. ConnectEH and DisconnectEH attach and detach click
 * handlers under one lock, and the standard and task labels open a drop-down of their parameter's
 * allowed values.
 */
namespace PRIROLOR.BasicEnv.Application
{
  using System;
  using System.Diagnostics;
  using PRIROLOR.Platform.Utility;
  using PRIROLOR.BasicEnv.Hardware;
  using PRIROLOR.BasicEnv.Calculations;
  using PRIROLOR.BasicEnv.Presentation;
  using static PRIROLOR.BasicEnv.Presentation.CppExternal;
  using PRIROLOR.BasicEnv.DebugTraces;

  public class BAStatusPanelController : StatusPanelController, ILocalizable
  {
    /// <summary>
    /// Passes model, parent, form and type to the base controller, then replaces the result label
    /// caption with the localized building-acoustics text.
    /// </summary>
    public BAStatusPanelController (IModel model, CppStatusPanel parent, DynamicForm form, BKXmlTextReader xmlReader, string type) : base (model, parent, form, type)
    {
      statusPanel.ResultLabel.Text = model.Localization.GetString ("GUI.BuildingAcoustics.Result");
    }

    #region Overrides

    /// <summary>
    /// The disposed flag makes a repeated call do nothing here. Handlers are detached only on an
    /// explicit dispose, and the finally block still lets the base class dispose if detaching
    /// throws.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (!disposed)
      {
        try
        {
          if (disposing)
          {
            DisconnectEH ();
          }
        }
        finally
        {
          base.Dispose (disposing);
        }
      }
    }
    
    /// <summary>
    /// Looks up the parameter in the given slot and dispatches on its name; names not handled here
    /// fall through to the base controller. Several cases re-enter through the name-based
    /// UpdateValue overload to refresh dependent parameters. Any exception is traced and, in
    /// development builds, rethrown wrapped with the parameter name.
    /// </summary>
    public override void UpdateValue (int index)
    {
      IParameter par = parameters[index];
      // An empty slot is ignored.
      if (par == null) 
        return;

      string paramName = par.Name;

      try 
      {
        switch (paramName)
        {
          case "BAFunction" :
          {
            string fun = par.Text ();
            statusPanel.FunctionText = fun;
            // A function change also refreshes the relation selector parameter that
            // GetRelationSelectorParameter returns.
            UpdateValue (GetRelationSelectorParameter().Name);
            // Refreshes the room-average statuses tied to the new function. For L1, B2 and L1andL2
            // the name is built from the function text, so text L1 gives L1RoomAverageStatus. T2
            // refreshes both reverberation averages, and L2 refreshes both level averages.
            switch ((BACalculation.SuppFunc) par.Value)
            {
              case BACalculation.SuppFunc.L1 :
              case BACalculation.SuppFunc.B2 :
              case BACalculation.SuppFunc.L1andL2   :
                UpdateValue (fun + "RoomAverageStatus"); 
                break;
              case BACalculation.SuppFunc.T2 :
                UpdateValue ("T20RoomAverageStatus");
                UpdateValue ("T30RoomAverageStatus");
                break;
              case BACalculation.SuppFunc.L2 :
                UpdateValue ("L1RoomAverageStatus");
                UpdateValue ("L2RoomAverageStatus");
                break;
            }
          } 
            break;
          case "B2RoomAverageStatus" :
            // The B2 average only drives the project smiley while B2 is the active function.
            if (par == null || Function != "B2") 
              return;

            // An undefined average clears the project status and shows no smiley.
            if (par.Undefined)
            {
              projStatus = 0;
              statusPanel.ProjectSmiley.SetSmiley (StatusCategory.none, false);
            }
            else
            {
              // TotalStatus reduces the parameter to status bits, which EvaluateRTStatus grades
              // into a smiley category.
              projStatus = TotalStatus (par);
              StatusCategory result = EvaluateRTStatus(projStatus);
              statusPanel.ProjectSmiley.SetSmiley (result, false);
            }
            break;
          case "L1RoomAverageStatus" :
            if (par == null || Function != "L1") 
              return;

            if (par.Undefined)
            {
              projStatus = 0;
              statusPanel.ProjectSmiley.SetSmiley (StatusCategory.none, false);
            }
            else
            {
              projStatus = TotalStatus (par);
              // In the L2 function the project smiley reflects both rooms, so the L2 average bits
              // are OR-ed in. For example, statuses 1 and 4 combine to 5, keeping both conditions.
              if (BACalculation.SuppFunc.L2 == (BACalculation.SuppFunc) model.SetupParameters["BAFunction"].Value)
              {
                projStatus |= TotalStatus (GetParameter ("L2RoomAverageStatus"));
              }
          
              StatusCategory result = EvaluateRTStatus (projStatus);
              statusPanel.ProjectSmiley.SetSmiley (result, false);
            }
            break;
          case "L2RoomAverageStatus" :
            // Mirrors the L1 case; in the L2 function the L1 average bits are OR-ed in.
            if (par == null || Function != "L2") 
              return;

            if (par.Undefined)
            {
              projStatus = 0;
              statusPanel.ProjectSmiley.SetSmiley (StatusCategory.none, false);
            }
            else
            {
              projStatus = TotalStatus (par);
              if (BACalculation.SuppFunc.L2 == (BACalculation.SuppFunc) model.SetupParameters["BAFunction"].Value)
              {
                projStatus |= TotalStatus (GetParameter ("L1RoomAverageStatus"));
              }
          
              StatusCategory result = EvaluateRTStatus (projStatus);
              statusPanel.ProjectSmiley.SetSmiley (result, false);
            }
            break;
          case "LeqStatus" :
          case "LeqStatus-Ch2" :
            // Level status does not drive the relation smiley in the T2 function; the
            // reverberation status cases handle it there.
            if (Function == "T2")
              break;
            // In L2, an update on either channel recomputes relStatus from both channels' Leq
            // status, each only if defined. The other channel's name is picked by swapping the
            // suffix.
            if (BACalculation.SuppFunc.L2 == (BACalculation.SuppFunc) model.SetupParameters["BAFunction"].Value)
            {
              IParameter incompleatStatus = GetParameter ("LeqStatus" == paramName ? "LeqStatus-Ch2" : "LeqStatus");
              relStatus = 0;
              if (!par.Undefined)
                relStatus |= TotalStatus (par);

              if (!incompleatStatus.Undefined)
                relStatus |= TotalStatus (incompleatStatus);
            }
            else if ("LeqStatus-Ch2" == paramName)
            {
              return;
            }
            else
            {
              if (!par.Undefined)
                relStatus = TotalStatus (par);
              else
                relStatus = 0;
            }
            // Level results are graded with EvaluateBAStatus rather than the reverberation grading
            // used in the other cases.
            StatusCategory result2 = EvaluateBAStatus (relStatus);
            statusPanel.RelationSmiley.SetSmiley (result2, false);
            break;
          case "RelationSelectorL1" :
          case "RelationSelectorL2" :
          case "RelationSelectorB2" :
          case "RelationSelectorT2" :
            // Each function's selector refreshes the relation text using its own name.
            UpdateRelationText (par.Name);
            break;
          case "SelectedRTParameter" :
            // The first three characters of the selected reverberation parameter name the statuses
            // to refresh. For example, a value starting T30 refreshes T30Status and
            // T30RoomAverageStatus. A value shorter than three characters throws and is reported
            // by the catch below.
            UpdateValue (GetParameter ("SelectedRTParameter").ValueString.Substring (0, 3) + "Status");
            UpdateValue (GetParameter ("SelectedRTParameter").ValueString.Substring (0, 3) + "RoomAverageStatus");
            break;
          case "T20Status" :
          case "T30Status" :
          case "T20Status-Ch2" :
          case "T30Status-Ch2" :
          {
            string rtParameter = GetParameter ("SelectedRTParameter").ValueString;
            // Builds the status name for the selected parameter, with the channel suffix that
            // ChannelName derives from it. Only an update of that exact parameter instance changes
            // the relation smiley; other T20 or T30 status updates are ignored.
            rtParameter = rtParameter.Substring (0, 3) + "Status" + Model.ChannelName(rtParameter);
            IParameter rt = GetParameter (rtParameter);
            if (rt != par)
              break;

            // Relation status is cleared outside the T2 function or when the selected status is
            // undefined.
            if (rt.Undefined || Function != "T2") 
            {
              relStatus = 0;
              statusPanel.RelationSmiley.SetSmiley (StatusCategory.none, false);
            }
            else
            {
              relStatus = TotalStatus (rt);
              StatusCategory smiley = EvaluateRTStatus (relStatus);
              statusPanel.RelationSmiley.SetSmiley (smiley, false);
            }
          }
            break;
          case "T20RoomAverageStatus" :
          case "T30RoomAverageStatus" :
            // Only the room average matching the selected reverberation parameter drives the
            // project smiley, and only in the T2 function.
            string raStatus = GetParameter ("SelectedRTParameter").ValueString;
            raStatus = raStatus.Substring (0, 3) + "RoomAverageStatus";
            IParameter roomAverage = GetParameter (raStatus);
            if (roomAverage != par || Function != "T2")
              break;

            if (roomAverage.Undefined)
            {
              projStatus = 0;
              statusPanel.ProjectSmiley.SetSmiley (StatusCategory.none, false);
            }
            else
            {
              projStatus = TotalStatus (roomAverage);
              StatusCategory result = EvaluateRTStatus (projStatus);
              statusPanel.ProjectSmiley.SetSmiley (result, false);
            }
            break;
          case "ProgressIndicator" :
            // While the boolean is true, the form's progress indicator is shown on top of other
            // controls.
            if (par.ValueBoolean)
            {
              form.ProgressIndicator.Visible = true;
              form.ProgressIndicator.BringToFront();
            }
            else
              form.ProgressIndicator.Visible = false;
            break;
          case "BAStandard" :
            {
              // An undefined standard leaves the title panel text unchanged.
              if (par.Undefined)
                break;
              string stdText = par.Text ();
              form.TitlePanel.StandardText = stdText;
            }
            break;
          case "BATask" :
            {
              // An undefined task leaves the title panel text unchanged.
              if (par.Undefined)
                break;
              string taskText = par.Text ();
              form.TitlePanel.TaskText = taskText;
            }
          break;
          default:
            base.UpdateValue (index);
            break;
        }
      }
      catch (Exception ex)
      {
        // par is non-null here because a null slot returns before the try.
        string msg = "BAStatusPanelController.UpdateValue: Parameter " + par.Name + "\n";
        DebugPrint.Trace (msg + ex.Message, true);
        // Outside development builds, the error is only traced and this update is dropped.
        if (isDevelopmentBuild)
          throw new InvalidOperationException (msg + ex.Message);
      }
    }

    /// <summary>
    /// Detaches handlers first so repeated activation does not attach them twice. It then resets
    /// both status values and smileys, rebuilds the slot name table for the given type, reconnects
    /// handlers and finally calls the application controller's ReConnect.
    /// </summary>
    internal override void ActivateStatusPanel(string type) 
    {
      DisconnectEH ();

      relStatus = 0;
      statusPanel.RelationSmiley.SetSmiley (StatusCategory.none, false);
      projStatus = 0;
      statusPanel.ProjectSmiley.SetSmiley (StatusCategory.none, false);
      // The generator handler is removed before being added, so it stays attached once across
      // activations. DisconnectEH removes it, but ConnectEH does not add it.
      statusPanel.GeneratorButton.Click -= new EventHandler (GeneratorButton_Click);
      statusPanel.SmileyToneStatusIndication.Visible = false;
      statusPanel.GeneratorButton.Click += new EventHandler (GeneratorButton_Click);

      //Do not handle generator now as overview (status panel) is always visible 
      statusPanel.MakeGeneratorVisible = false;

      UpdateLineTwo();
      this.type = type;
      statusPanel.Type = type;
      // Basic mode uses slots 0 to 33. Any other type gets 42 slots, of which 34 to 41 are named
      // only for DualChBuildingAcoustics.
      noOfParameters = type == "BasicBuildingAcoustics" ? 34 : 42;
      parameterNames = new string [noOfParameters];
      parameters = new IParameter [noOfParameters];

      // Slot positions matter outside this table: Label_Click uses 31 for BAStandard and 32 for
      // BATask, so reordering entries must keep those indices in step.
      this.parameterNames[0] = ("MomentaryOverload");
      this.parameterNames[1] = ("L2RoomAverageStatus");
      this.parameterNames[2]= ("MeasState");
      this.parameterNames[3] = ("ElapsedTime");
      this.parameterNames[4] = ("ProjectDirty");
      this.parameterNames[5] = ("ProjectName");
      this.parameterNames[6] = ("Job");
      this.parameterNames[7] = ("FeedBack");
      // Channel-specific names append the suffix Model.ChannelName returns for that channel.
      this.parameterNames[8]  = ("TransducerIcon") + Model.ChannelName (TChannels.Ch1);
      this.parameterNames[9]  = ("IsCalibrated");
      this.parameterNames[10] = ("TransducerId");
      this.parameterNames[11] = ("CalibrationState");
      this.parameterNames[12] = ("Device");
      this.parameterNames[13] = ("Input");
      this.parameterNames[14] = ("ChannelUsed");
      this.parameterNames[15] = ("AuxOutput");
      this.parameterNames[16] = ("BAFunction");
      this.parameterNames[17] = ("NoiseGenerator");
      this.parameterNames[18] = ("RelationSelectorL1");
      this.parameterNames[19] = ("RelationSelectorL2");
      this.parameterNames[20] = ("RelationSelectorB2");
      this.parameterNames[21] = ("RelationSelectorT2");
      this.parameterNames[22] = ("SelectedRTParameter");
      this.parameterNames[23] = ("T20Status");
      this.parameterNames[24] = ("T30Status");
      this.parameterNames[25] = ("T20RoomAverageStatus");
      this.parameterNames[26] = ("T30RoomAverageStatus");
      this.parameterNames[27] = ("B2RoomAverageStatus");
      this.parameterNames[28] = ("L1RoomAverageStatus");
      this.parameterNames[29] = ("LeqStatus");
      this.parameterNames[30] = ("ProgressIndicator");
      this.parameterNames[31] = ("BAStandard");
      this.parameterNames[32] = ("BATask");
      this.parameterNames[33] = ("TransducerIcon") + Model.ChannelName (TChannels.Ch2);

      if (type == "DualChBuildingAcoustics")
      {
        this.parameterNames[ 34] = ("MomentaryOverloadDualCh");
        this.parameterNames[ 35] = ("MomentaryUnderrangeDualCh");
        this.parameterNames[ 36] = ("LeqStatus-Ch2");
        this.parameterNames[ 37] = ("T20Status-Ch2");
        this.parameterNames[ 38] = ("T30Status-Ch2");
        this.parameterNames[ 39] = ("IsCalibrated") + Model.ChannelName (TChannels.Ch2);
        this.parameterNames[ 40] = ("TransducerId") + Model.ChannelName (TChannels.Ch2);
        this.parameterNames[ 41] = ("Input") + Model.ChannelName (TChannels.Ch2);
      }
      ConnectEH();
      applicationController.ReConnect (2);
    }

    #endregion

    #region ConnectEH & DisconnectEH

    /// <summary>
    /// Takes lockEH, the same lock DisconnectEH uses, and redraws the project smiley from
    /// projStatus. Calling it twice without DisconnectEH in between would attach each handler
    /// twice.
    /// </summary>
    public override void ConnectEH ()
    {
      lock (lockEH)
      {
        statusPanel.NextRelationButton.Click += new EventHandler (NextRelationButton_Click);
        statusPanel.RelationSelector.Click += new EventHandler (RelationSelector_Click);
        statusPanel.RelationSmiley.Click += new EventHandler (RelationSmiley_Click);
        statusPanel.PreviousRelationButton.Click += new EventHandler (PreviousRelationButton_Click);
        statusPanel.ProjectSmiley.Click += new EventHandler (ProjectSmiley_Click);
        statusPanel.ProjectSmiley.SetSmiley (EvaluateRTStatus (projStatus), false);
        statusPanel.FunctionLabel.Click += new EventHandler(FunctionLabel_Click);
        statusPanel.ResultLabel.Click += new EventHandler(ResultLabel_Click);
        form.TitlePanel.StandardLabel.Click += new EventHandler(StandardLabel_Click);
        form.TitlePanel.TaskLabel.Click += new EventHandler(TaskLabel_Click);
      }
    }

    /// <summary>
    /// Removing a new delegate for the same method on this instance detaches the existing
    /// subscription, and removing one that is not attached does nothing. The project smiley is also
    /// hidden.
    /// </summary>
    public override void DisconnectEH ()
    {
      lock (lockEH)
      {
        statusPanel.GeneratorButton.Click -= new EventHandler (GeneratorButton_Click);
        statusPanel.NextRelationButton.Click -= new EventHandler (NextRelationButton_Click);
        statusPanel.RelationSelector.Click -= new EventHandler (RelationSelector_Click);
        statusPanel.RelationSmiley.Click -= new EventHandler (RelationSmiley_Click);
        statusPanel.PreviousRelationButton.Click -= new EventHandler (PreviousRelationButton_Click);
        statusPanel.ProjectSmiley.Click -= new EventHandler (ProjectSmiley_Click);
        statusPanel.ProjectSmiley.Visible = false;
        statusPanel.FunctionLabel.Click -= new EventHandler(FunctionLabel_Click);
        statusPanel.ResultLabel.Click -= new EventHandler(ResultLabel_Click);
        form.TitlePanel.StandardLabel.Click -= new EventHandler(StandardLabel_Click);
        form.TitlePanel.TaskLabel.Click -= new EventHandler(TaskLabel_Click);
      }
    }

    #endregion

    #region Handle Label click

    /// <summary>
    /// Opens the value list for slot 31, which ActivateStatusPanel names BAStandard.
    /// </summary>
    private void StandardLabel_Click (object sender, EventArgs e)
    {
      Label_Click (sender, 31);
    }

    /// <summary>
    /// Opens the value list for slot 32, which ActivateStatusPanel names BATask.
    /// </summary>
    private void TaskLabel_Click (object sender, EventArgs e)
    {
      Label_Click (sender, 32);
    }

    /// <summary>
    /// Builds drop-down contents from the parameter's value domain: display texts, value objects
    /// and an all-false submenu flag array. The parameter is stored in currentParameter before the
    /// list opens at the clicked control's location and width.
    /// </summary>
    private void Label_Click (object sender, int paramIndex)
    {
      ((CppControl) sender).IsActive = true;

      IParameter param = parameters [paramIndex];

      object priorValue = param.Value;
      IValueDomainListCollection list = param.ValueDomain.List;
      int count = list.Count;
      string[] names = new string [count];
      object[] objects = new object [count];
      bool[] subMenuIndication = new bool [count];
      int priorIndex = 0;

      for (int i = 0; i < count; i++)
      {
        names [i] = list [i].Text;
        objects [i] = list [i].Value;
      
        // Entries are matched by hash code, and because the loop does not break, the last match
        // becomes the preselected entry. If nothing matches, the first entry stays preselected.
        if (objects [i].GetHashCode() == priorValue.GetHashCode())
          priorIndex = i;
      }
      currentParameter = param;
      CppDropDownList.DropDownContents content = new CppDropDownList.DropDownContents();
      content.SelectionNames = names;
      content.SelectionObjects = objects;
      content.SubMenuIndication = subMenuIndication;
      content.PriorIndex = priorIndex;
      CppControl dynamicControl = (CppControl) sender;
      ShowDropDownList (content, dynamicControl.GlobalLocation, dynamicControl.Width, false);
    }

    #endregion

  }
}
