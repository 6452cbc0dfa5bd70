using System;

using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Application.BasicEnv;
using System.Collections;

using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
  /// <summary>
  /// Class for Reverberation time measurements in 2270 basic env
  /// </summary>
  public partial class MeasurementMachineBA : MeasurementMachineBase, IMeasurementMachine
  {
    #region UpdatePersistentOverload(), handles overload storage in Leq measurement
    protected virtual void UpdatePersistentOverload_AfterChange( object sender, ParameterEventArgs eventArgs )
    {
        IParameter result = sender as IParameter;
        if ( result == null ) return;
        
        switch ( eventArgs.Part )
        {
            case ParameterChange.Value:
                // Only the overload bit of the first element of the int array is used. Any other
                // part of the change is ignored.
                outputParameters[ "PersistentOverload" ].ValueBoolean = ( ( ( (int[])result.Value )[ 0 ] & CalculationSupport.OVERLOADED ) != 0 );
                break;
        }
    }
    #endregion

    #region frontend_ExecuteCommand(), frontend commands should accessed from user code (GUI)
    protected override void frontend_ExecuteCommand( CommandType command, object data )
    {
      // While frontend commands are disabled, every command is dropped.
      if ( frontendCommandEnabled )
      {
        reverberationDecay.CommandHandler( command, data);
        cpbRangeAdjust.CommandHandler( command, data);
        leqAveragerCpb.CommandHandler( command, data);
        soundRecordingBlock.CommandHandler( command, data);            
        calibration.CommandHandler( command, data);
        gpsData.CommandHandler(command, data);

        // UnlockDataBuffers is not passed to the display buffers or the state block. Every other
        // command reaches all blocks.
        if ( command != CommandType.None )
        {
          baDisplayBuffer.CommandHandler( command, data );
          baFastDisplayBuffer.CommandHandler( command, data );
          baStateFunctionBlock.CommandHandler( command, data );
        }
      }
    }
    #endregion

    #region BADecay_StateChange(), change the measurement state in stateMachine depending on state in reverberationDecay
    /// <summary>
    /// Change the measurement state in stateMachine depending on state in reverberationDecay
    /// </summary>
    /// <param name="stateChange"></param>
    /// <param name="data"></param>
    public void BADecay_StateChange( ReverberationDecay.ReverberationDecayState stateChange, object data )
    {
      switch ( stateChange )
      {
        case ReverberationDecay.ReverberationDecayState.Stopped:
          // When the decay stops, the display buffer inputs are set again from the decay block,
          // the same wiring Initialize sets up.
          baDisplayBuffer.DecayInput = reverberationDecay.DecayOutput;
          baDisplayBuffer.T20Input = reverberationDecay.T20Output;
          baDisplayBuffer.T30Input = reverberationDecay.T30Output;
          baDisplayBuffer.T20StatusInput = reverberationDecay.T20Status;
          baDisplayBuffer.T30StatusInput = reverberationDecay.T30Status;
          baDisplayBuffer.T20RegressionInput = reverberationDecay.T20Regression;
          baDisplayBuffer.T30RegressionInput = reverberationDecay.T30Regression;
          
          // Only in T2 does a finished decay mark the state block as done.
          if(((BACalculation.SuppFunc)model.SetupParameters["BAFunction"].Value) == BACalculation.SuppFunc.T2)
            baStateFunctionBlock.MeasurementDone = true;
          break;
        case ReverberationDecay.ReverberationDecayState.Activated:
          // Each excitation type reacts to its own event only: impulse to Activated and continuous
          // to NextEnsemble.
          if ( ( Excitation )setupParameters["Excitation"].Value == Excitation.Impulsive )
          {
            stateMachine.DoTransition( BAMeasurementStateMachine.StateTransitions.Trigged );
          }
          break;
        case ReverberationDecay.ReverberationDecayState.NextEnsemble:
          if ((Excitation)setupParameters["Excitation"].Value == Excitation.InterruptedNoise)
          {
            stateMachine.DoTransition(BAMeasurementStateMachine.StateTransitions.EscapeTimeReached);
          }
          break;
      }
    }
    #endregion

    #region bufferOverrunInFrontend(), action to take if the recording buffers have been overrun
    protected override void bufferOverrunInFrontend()
    {
      // The project is saved before the error is shown, so the save does not depend on the dialog
      // being answered.
      model.SaveProject( false );
      model.QueryUser(model.Localization.GetString( "GUI.BufferOverrun" ), PopUpButtons.Ok, PopUpSeverity.Error );
    }
    #endregion

    #region WindScreenAutoDetectThread()
    /// <summary>
    /// Periodic task body.
    /// Wait in suitable chunks until the warning period
    /// has elapsed or WindScreenAutoDetectRunning == false.
    /// </summary>
    protected override void WindScreenAutoDetectThread()
    {
      int correctionsDisabledInMilliseconds = 3;
      int backOffTimeInSeconds = 30;

      // Both values count sleeps of WarningPeriodMs each, not units of time. A check normally runs
      // after 3 sleeps, and after 30 when the prompt was declined or suspended. With a
      // WarningPeriodMs of 1000 that is 3 s or 30 s.
      int howLongToSleep = correctionsDisabledInMilliseconds;
      int hasElapsed = WarningPeriodMs;

      int j;

      WindScreenCorrection nominal = WindScreenCorrection.NoCorrection;
      WindScreenCorrection detected = WindScreenCorrection.NoCorrection;
      IParameter timeRemaining = outputParameters[ "TimeRemaining" ];
      timeRemaining.Undefined = true;

      while ( windScreenAutoDetectRunning )
      {
        for ( j = 0; j < howLongToSleep; j++ )
        {
          Thread.Sleep( hasElapsed );
          TimeSpan ts = TimeRemaining();
          // A negative remaining time is shown as undefined rather than as a negative span.
          if ( ts.TotalSeconds < 0.0 )
          {
            timeRemaining.Undefined = true;
          }
          else
          {
            timeRemaining.ValueTimeSpan = ts;
          }
          // The stop flag is checked after every sleep, so after the flag is cleared the thread
          // returns within about one WarningPeriodMs, unless it is waiting in the confirmation
          // dialog.
          if ( !windScreenAutoDetectRunning )
          {
            return;
          }
        }

        // The back-off lasts one cycle only. The next pass goes back to the short count unless it
        // is raised again below.
        howLongToSleep = correctionsDisabledInMilliseconds;

        // Enter the critical section.
        Enter();

        // Get several conditions.
        bool calibActive = calibration.CalibrationActive;
        bool correctionChanged = false;
        bool detectionChanged = false;

        try
        {
          // The windscreen is checked only while not measuring. In any other state both changed
          // flags stay false, so no prompt is raised in that cycle.
          if ( ( stateMachine.CurrentState == States.Stopped ) ||
            ( stateMachine.CurrentState == States.Stored ) ||
            ( stateMachine.CurrentState == States.Halted ) )
          {

            // Detect windscreen, results are in xxxxChanged and detected.
            CheckWindScreen( out detected, out correctionChanged, out nominal, out detectionChanged );
          }
          // Leave the critical section 
          // - don't want to be caught when entering the user dialog
          // after a power off and on (HD349819)
          if ( !calibActive )
          {
            if ( correctionChanged || detectionChanged )
            {
              // When updates are suspended the prompt is skipped and the check backs off instead
              // of asking again on the next short cycle.
              if ( WindscreenSuspendUpdate )
              {
                howLongToSleep = backOffTimeInSeconds;
              }
              else
              {
                // The lock is released before the confirmation dialog so that other callers of
                // Enter, such as CantStore and HasStored, are not held up while the user answers.
                // The Enter after the dialog restores the count, so the Leave in the finally block
                // stays balanced on every path.
                Leave();

                if ( ConfirmWindScreenCorrection() )
                {
                  // The detected value goes to the general setting and the nominal value to the
                  // left-channel setting.
                  model.SetupParameters[ "WindScreenCorrection" ].Value = detected;
                  model.SetupParameters[ "WindScreenCorrection" + Model.ChannelName( TChannels.Ch1 ) ].Value = nominal;
                }
                else
                {
                  howLongToSleep = backOffTimeInSeconds;
                }

                Enter();
              }
            }
          }
        }
        finally
        {
          Leave();
        }
      }
    }
    #endregion WindScreenAutoDetectThread
    
    #region Dispose disabling registered events
    protected override void Dispose( bool disposing )
    {
      if ( !disposed )
      {
        if ( disposing )
        {
          // Reset the working project Value to allow containers to be deleted
          model.SetupParameters[ "WorkingProject" ].Value = null;

          if ( stateMachine != null )
          {
            // In Reset the front-end is not stopped. Otherwise it gets 500 ms after Stop before
            // the handlers are detached and the blocks fed by its outputs are disposed.
            if (stateMachine.CurrentState != States.Halted)
            {
              frontend.Stop();
              Thread.Sleep(500);
            }
            stateMachine.BALeqMeasurementStateMachine.MeasurementControl -= UpdateStateLeq;
            stateMachine.BARTImpulseMeasurementStateMachine.MeasurementControl -=UpdateStateRTImpulse;
            stateMachine.BARTInterruptedMeasurementStateMachine.MeasurementControl -=UpdateStateRTInterrupted;
          }

          // The flag is cleared before Join so the loop can exit. Join then waits for at most one
          // sleep, or for an open confirmation dialog to be answered.
          windScreenAutoDetectRunning = false;
          if ( windScreenAutoDetectThread != null )
          {
            windScreenAutoDetectThread.Join();
            windScreenAutoDetectThread = null;
          }

          if ( baDisplayBuffer != null )
          {
            baDisplayBuffer.Dispose();
            baDisplayBuffer = null;
          }

          if ( baFastDisplayBuffer != null )
          {
            baFastDisplayBuffer.Dispose();
            baFastDisplayBuffer = null;
          }

          if ( reverberationDecay != null )
          {
            // The handler is detached before Dispose so that a late state change no longer reaches
            // this machine.
            reverberationDecay.StateChange -= BADecay_StateChange;
            reverberationDecay.Dispose();
          }

          if ( cpbRangeAdjust != null )
          {
            cpbRangeAdjust.Dispose();
            cpbRangeAdjust = null;
          }

          if ( leqAveragerCpb != null )
          {
            leqAveragerCpb.Dispose();
            leqAveragerCpb = null;
          }

          if (soundRecordingBlock != null)
          {
            soundRecordingBlock.Dispose();
            soundRecordingBlock = null;
          }

          L1Parameters = null;
          L2Parameters = null;
          T2Parameters = null;
          B2Parameters = null;
        }

        // The disposed guard means the base class is disposed only on the first call.
        base.Dispose( disposing );
      }
    }
    #endregion

    #region CantStore
    /// <summary>
    /// Calculate if the realtime measurment is enabled
    /// </summary>
    public override bool CantStore
    {
      get
      {
        Enter();
        try
        {
          // Calibration blocks storing in every function and state.
          if (calibration.CalibrationActive)
          {
            return true;
          }

          if (((BACalculation.SuppFunc)model.SetupParameters["BAFunction"].Value) == BACalculation.SuppFunc.T2)
          {
            // In T2 only Stopped and Paused allow storing, and elapsed time is not considered.
            return (stateMachine.CurrentState != States.Stopped && stateMachine.CurrentState != States.Paused);
          }
          else
          {
            // Outside T2 there is nothing to store while the display buffer has no elapsed time,
            // even when stopped or paused. Loading never counts as unable to store. Stopped with 0
            // elapsed gives true, and Loading gives false in any case.
            return ((stateMachine.CurrentState != States.Stopped && stateMachine.CurrentState != States.Paused) || DisplayBufferElapsedTime == 0)
                      && (stateMachine.CurrentState != States.wfstore);
          }
        }
        finally
        {
          Leave();
        }
      }
    }
    #endregion

    #region DataInFunction(), check for stored data in the function
    /// <summary>
    /// Checks the Relation-objects in a project funktion. If any Has-flag is true, then the function contains data
    /// </summary>
    /// <param name="function"></param>
    /// <returns></returns>
    private bool DataInFunction( IPersistentDataFunction function )
    {
      IPersistentDataRelationCollection relations = function.Relations;
      if ( relations != null )
      {
        int noOfRelations = relations.Count;
        for ( int i = 0; i < noOfRelations; i++ )
        {          
          // Temporary relations count as data here, so unsaved measurements also block a change.
          if ((relations[i].HasData) || ( relations[i].Temporary ))
          {   
            return true;
          }
        }
      }
      return false;
    }
    #endregion

    #region DataInFunction(), check for stored data for specific SrRyCy in the project
    /// <summary>
    /// Checks the project for data in the function function for SrRyCy 
    /// </summary>
    /// <param name="function">Function 'T2','L1','L2','B2' to serach data in</param>
    /// <param name="highSrc">Returns highes number for Source if data is present</param>
    /// <param name="highPos">Return highes number for Position if data is present</param>
    /// <returns>true if data is present</returns>
    private bool DataInFunction( BACalculation.SuppFunc function, out int highSrc, out int highPos )
    {
      bool dataPresent = false;
      char[] splitChars = {'S','R'};
      int highestSource = -1;
      int highestPos = -1;

      //get the entire measurment project and event. 
      IPersistentDataFunctionProject project = ( IPersistentDataFunctionProject )model.SetupParameters[ "WorkingProject" ].Value;      
      if (project != null)
      {        
        IPersistentDataRelationCollection relations = project.Functions[function.ToString()].Relations;
        if (relations != null)
        {
          // Only the highest numbers are kept, so the scan order does not affect the result.
          for (int j = (relations.Count - 1); j >= 0; j--)
          {
            if (relations[j].HasData)
            {
              // A measurement name is split at 'S' and 'R'. For example, "S2R3" gives "", "2" and
              // "3", so the source is 2 and the position is 3. A name without a numbered source and
              // position (such as "Pos 07") is skipped.
              String[] sermeas = relations[j].MeasurementName.Split(splitChars);
              int src;
              int pos;
              if (sermeas.Length < 3 || !int.TryParse(sermeas[1], out src) || !int.TryParse(sermeas[2], out pos))
              {
                continue;
              }
              if (src > highestSource)
              {
                highestSource = src;
              }
              if (pos > highestPos)
              {
                highestPos = pos;
              }
              dataPresent = true;
            }
          }
        }
      }
      // Both outputs stay -1 when there is no project or no relation with data.
      highSrc = highestSource;
      highPos = highestPos;
      return dataPresent;
    }
    #endregion

    #region DataInProject(), check for data in the ensemble
    /// <summary>
    /// checks if the function and position of the ensamble has been measured previously
    /// </summary>
    /// <param name="parameter">parameter of the present measurement</param>
    /// <returns>true, if present pos and function are measured previously</returns>
    public bool DataInProject( IParameter parameter )
    {
      // Create a list with the supplementary functions
      ArrayList functions = new ArrayList();

      // Add any funciton that contains the parameter. (More than one is possible)
      string paraName = parameter.Name;
      // One parameter can belong to several functions. Each one is checked, with L1 mapped to
      // SFunc, L2 to SFuncB, T2 to T2 and B2 to DecayCurves.
      if ( L1Parameters[ paraName ] != null )
      {
        functions.Add( BACalculation.SuppFunc.L1.ToString() );
      }
      if ( L2Parameters[ paraName ] != null )
      {
        functions.Add( BACalculation.SuppFunc.L2.ToString() );
      }
      if ( T2Parameters[ paraName ] != null )
      {
        functions.Add( BACalculation.SuppFunc.T2.ToString() );
      }
      if ( B2Parameters[ paraName ] != null )
      {
        functions.Add( BACalculation.SuppFunc.B2.ToString() );
      }

      // Get the working project and check if the function has data
      IPersistentDataFunctionProject project = model.SetupParameters[ "WorkingProject" ].Value as IPersistentDataFunctionProject;

      if ( project != null )
      {
        int noOfSuppFunctions = functions.Count;
        for ( int i = 0; i < noOfSuppFunctions; i++ )
        {
          if ( DataInFunction( project.Functions[ ( string )functions[ i ] ] ) )
          {
            return true;
          }
        }
      }
      // Without a working project nothing is reported as measured, so the change is allowed.
      return false;
    }
    #endregion

    #region SavedDataInProject
    public bool SavedDataInProject( out bool unsavedData )
    {
      // The out value is set before the scan because the scan can return early.
      unsavedData = false;
      IPersistentDataFunctionProject project = model.SetupParameters["WorkingProject"].Value as IPersistentDataFunctionProject;

      if (project != null)
      {
        BACalculation.SuppFunc currentSuppFunction = currentFunction;
        if (currentSuppFunction == BACalculation.SuppFunc.L1andL2)
        {
          // When setting up to store a double-ended RT measurement, the saved data
          // will be in the L2 function
          currentSuppFunction = BACalculation.SuppFunc.L2;
        }

        // An "SxRy" relation in the current function is taken as unsaved data, whether or not the
        // scan below finds saved data.
        IPersistentDataRelation containerSetup = project.Functions[currentSuppFunction.ToString()].Relations["SxRy"];
        if ((containerSetup != null))
        {
          unsavedData = true;
        }

        int noOfFunctions = project.Functions.Count;
        for (int i = 0; i < noOfFunctions; i++)
        {
          IPersistentDataRelationEnumerator iterator = project.Functions[i].Relations.GetEnumerator();
          while (iterator.MoveNext())
          {
            IPersistentDataRelation relation = iterator.Current;
            // Only relations that hold data and are not temporary count as saved.
            if (relation.HasData && !relation.Temporary)
            {
              return true;
            }
          }
        }
      }
      return false;
    }
    #endregion

    #region SavedDataInProject(string function), checks the saved data for the measurement and for unsaved data
    public bool SavedDataInProject(string function)
    {
      IPersistentDataFunctionProject project = model.SetupParameters["WorkingProject"].Value as IPersistentDataFunctionProject;

      if (project != null)
      {
        IPersistentDataRelationEnumerator iterator = project.Functions[function].Relations.GetEnumerator();
        while (iterator.MoveNext())
        {
          IPersistentDataRelation relation = iterator.Current;
          if (relation.HasData && !relation.Temporary)
          {
            return true;
          }
        }
      }
      return false;
    }
    #endregion SavedDataInProject(string function)

    #region UnsavedDataInProject
    public bool UnsavedDataInProject
    {
      get
      {
        IPersistentDataFunctionProject project = model.SetupParameters["WorkingProject"].Value as IPersistentDataFunctionProject;

        if (project != null)
        {
          int noOfFunctions = project.Functions.Count;
          for (int i = 0; i < noOfFunctions; i++)
          {
            IPersistentDataRelationEnumerator iterator = project.Functions[i].Relations.GetEnumerator();
            while (iterator.MoveNext())
            {
              IPersistentDataRelation relation = iterator.Current;
              // Any temporary relation in any function counts as unsaved, whether it holds data or
              // not.
              if (relation.Temporary)
              {
                return true;
              }
            }
          }
        }
        return false;
      }
    }
    #endregion

    #region SoundCpuInstantaneousLoad
    public override float SoundCpuInstantaneousLoad
    {
      get
      {
        return ( ( soundRecordingBlock == null ) ? 0.0f : soundRecordingBlock.CpuInstantaneousLoad );
      }
    }
    #endregion

    /// <summary>
    /// The percentage of the CPU time that was used last 100 ms
    /// by the task that produces the values for the display buffer.
    /// </summary>
    public override float DisplayBufferCpuInstantaneousLoad
    {
      get
      {
        // If either buffer is missing, for example before Initialize or after Dispose, 0 is
        // reported. Otherwise the two loads are added, so 30 and 25 give 55.
        if ( ( baDisplayBuffer == null ) || ( baFastDisplayBuffer == null ) )
        {
          return 0.0f;
        }

        return baDisplayBuffer.CpuInstantaneousLoad + baFastDisplayBuffer.CpuInstantaneousLoad;
      }
    }

    /// <summary>
    /// The percentage of the CPU time that was used last 100 ms by the task that handles the front-end.
    /// </summary>
    public override float FrontendCpuInstantaneousLoad { get { return frontend.CpuInstantaneousLoad; } }

    /// <summary>
    /// Front-end name.
    /// </summary>
    public override string FrontendName { get { return frontend.Name; } }

    #region HasStored
    /// <summary>
    /// from IMeasurmentMachine - RTDataStored().
    /// If true, the displayed realtime-measurement is stored. If false, the measurement is not stored.
    /// </summary>
    public override bool HasStored
    {
      get
      {
        Enter();
        bool ret = (this.stateMachine.CurrentState == States.Stored);
        Leave();
        return ret;
      }
    }
    #endregion HasStored

    #region Test signal
    public override bool TestSignal
    {
      get { return frontend.Settings.TestSignal; }
      set { frontend.Settings.TestSignal = value; }
    }
    #endregion

    #region BackErase
    public override void BackErase()
    {
      outputParameters[ "FeedBack" ].Value = FeedBack.NoFunction;
    }
    #endregion

    #region CriticalSetupChangeAllowed(parameter)
    /// <summary>
    /// Check if any of the setups are marked as measured. Can change the function
    /// and position there, otherwise not.
    /// </summary>
    /// <returns>False if the measurement has been measured.</returns>
    private bool CriticalSetupChangeAllowed( IParameter parameter )
    {
      // During initialization every setup change is allowed without a check.
      if ( Init ) return true;

      // Only prompt a warning for possible loss of data, if the 
      // parameter affects saved data.
      if ( DataInProject( parameter ) )
      {
        string str = model.Localization.GetString( "GUI.Warning.CannotChangeSetup" );
        model.QueryUser( str, PopUpButtons.Ok, PopUpSeverity.Warning );
        return false;
      }
      return true;
    }
    #endregion CriticalSetupChangeAllowed

    #region ConfirmChange - Activates measuring function and erases current measurement
    /// <summary>
    /// This function is called when a delicate change need to awaits a user confirmation.
    /// </summary>
    /// <param name="change">Type of change to be confirmed</param>
    /// <returns>true if change to be continued</returns>
    public override bool ConfirmChange( ConfirmedChange change )
    {
      switch ( change )
      {
        case ConfirmedChange.CurrentDeviceRemoved: // Restart the front-end.
          Enter();
          try
          {
            // A front-end error is handled through the DiskRemoved transition under the lock, and
            // is always confirmed.
            stateMachine.DoTransition( BAMeasurementStateMachine.StateTransitions.DiskRemoved );
          }
          finally
          {
            Leave();
          }
          return true;

        case ConfirmedChange.CurrentDevice:  // Same as Input module type
          if ( IsMeasuring() )
          {
            string deviceStr = model.Localization.GetString( "GUI.Warning.NoDeviceChangeWhenMeasuring" );
            model.ShowMessage( deviceStr, PopUpSeverity.Warning );
            return false;
          }
          IPersistentDataFunctionProject currentProject = null;
          // The saved current project is remembered if there is one. Otherwise the temporary
          // project is remembered.
          IPersistentDataFunctionProject curest = model.CurrentProject as IPersistentDataFunctionProject;
          if ( curest != null )
            currentProject = curest;
          else
            currentProject = model.TemporaryProject as IPersistentDataFunctionProject;
          changedFromProject = currentProject;
          return true;


        // Only set the job name if not in measurements
        case ConfirmedChange.CurrentJob:
          if ( IsMeasuring() )
          {
            string jobStr = model.Localization.GetString( "GUI.Warning.NoJobChangeWhenMeasuring" );
            model.ShowMessage( jobStr, PopUpSeverity.Warning );
            return false;
          }
          // If stopped or storing, job name set will discard the temporary measurements
          return true;

        case ConfirmedChange.CurrentJobSameDevice:  // Same as new file (R0WB7R)
          {
            // Temporary projects are deleted before TemporaryProject is read, and CurrentProject
            // is cleared before the working project is switched.
            model.DeleteTemporaryProjects();

            // Create new temporary project for creating the new temporary relation
            IPersistentDataFunctionProject tempProject = model.TemporaryProject as IPersistentDataFunctionProject;
            model.CurrentProject = null;
            model.SetupParameters["WorkingProject"].Value = tempProject;

            // Setting the value of the Selector triggers the CreateRelation functions
            // which creates a new temporary relation
            IParameter relationSelector = ( ( BAModel )templateModel ).UpdateRelationSelectorValueDomain();
            if ( relationSelector == null ) return false; // Add (R0WB7R): Return false, if no selector

            // This takes the first element of the domain as an explicit list and selects its first
            // value. The cast throws if the domain has another form.
            IValueDomainExplicitList vd = ( IValueDomainExplicitList )relationSelector.ValueDomain.Elements[0];
            relationSelector.Value = vd.ListValues[0];

            LoadRelationParametersAll();

            return true;
          }

        case ConfirmedChange.Project: // Same as back to (R0WB7Y)
        case ConfirmedChange.Template:
          // Opening a project or changing the function may go ahead after a Yes. Source and
          // position changes below are refused without a choice.
          if ( SetupChangeWarningNeeded() )
          {
            string str = model.Localization.GetString( "GUI.Warning.ResetCurrentMeasurement" );
            PopUpAnswer answer = model.QueryUser( str, PopUpButtons.YesAndNo, PopUpSeverity.Warning );
            if ( answer == PopUpAnswer.No ) return false;
          }
          // The setup ( F= ) has a flag to ensure that the function is not changed after 
          // the relation has been activated. According to the HD, if the user confirm the change dialog the action
          // should be performed. If the flag is set before this warning dialog then the change of the setup parameter
          // will be blocked for all BA-applications. This is now compesesated for in the wfEnvMessageReceiver and the
          // F parameter in the 2270 app is prevented from changing when entering the Installation menu.
          else if ( model.CurrentProject != null && change == ConfirmedChange.Project && systemParameters[ "ProjectDirty" ].ValueBoolean && templateModel.CurrentProjectIsSaved )
          {
            // Save any stopped measurements when leaving a project
            if ( stateMachine.CurrentState == States.Stopped ||
              stateMachine.CurrentState == States.Stored )
            {
                model.SaveProject( false );
            }
          }
          return true;


        // Erases setup, configuration, event and data in the current
        // temporary or saved setup, configuration or event if the position or source are changed
        case ConfirmedChange.CurrentTransducer:
        case ConfirmedChange.Save:
          if ( SetupChangeWarningNeeded() )
          {
            string position = model.Localization.GetString( "GUI.Warning.NoChangeWhenUnsavedData" );
            model.ShowMessage( position, PopUpSeverity.Warning, 5 );
            return false;
          }
          // Without a warning, the result depends on whether the temporary relation could be found
          // and deleted.
          return FindAndDeleteTemporaryRelation( false );

        // Do not allow power off while measuring or with unsaved data
        case ConfirmedChange.PowerOff:
          string powerOffKey = null;
          // A long measurement takes priority. After that, anything still storable counts as
          // unsaved data. Power-off is allowed only when neither applies.
          if ( HasBeenMeasuringForLongPeriod() )
          {
            powerOffKey = "GUI.Warning.NoPowerOffWhenMeasuring";
          }
          else if ( !CantStore )
          {
            powerOffKey = "GUI.Warning.NoPowerOffWhenUnsavedData";
          }
          else
          {
            return true;
          }
          string powerOffStr = model.Localization.GetString( powerOffKey );
          model.ShowMessage( powerOffStr, PopUpSeverity.Warning );
          return false;

        // Do not allow the settings to be changed while measuring
        case ConfirmedChange.DateTime:
        case ConfirmedChange.TimeZone:
          if ( HasBeenMeasuringForLongPeriod() )
          {
            string translation = "";
            switch ( change )
            {
              case ConfirmedChange.DateTime:
                translation = "GUI.Warning.NoDateTimeChangeWhenMeasuring";
                break;
              case ConfirmedChange.TimeZone:
                translation = "GUI.Warning.NoTimeZoneChangeWhenMeasuring";
                break;
            }
            string str = model.Localization.GetString( translation );
            model.ShowMessage( str, PopUpSeverity.Warning );

            return false;
          }
          return true;

        case ConfirmedChange.AutoSuspend:
          // A timer-driven autostart always refuses standby. Otherwise standby is allowed only in
          // Stopped, Storing or Ready.
          if ( autoStarter != null )
          {
            if ( autoStarter.RunByTimer )
            {
              return false;
            }
          }
          
          return ( stateMachine.CurrentState == States.Stopped ) ||
            ( stateMachine.CurrentState == States.Stored ) ||
            ( stateMachine.CurrentState == States.Halted );

        // A setup change the machine itself makes (ChannelUsed from the function's input) goes ahead.
        case ConfirmedChange.Setup:
          return true;

        default:
          // Any change not listed here is refused.
          return false;
      }
    }
    #endregion ConfirmChange

    #region CreateSetMeasurementOutputs()
    /// <summary>
    /// Recreate one after a language change.
    /// </summary>
    public override void CreateSetMeasurementOutputs( bool measurementsSupported )
    {
      slowMeasurementOutputs = ( MeasurementOutput[] )BADisplayBuffer.CreateMeasurementOutputs( templateModel.TemplateModelType, outputParameters, measurementsSupported ).ToArray( typeof( MeasurementOutput ) );
      fastMeasurementOutputs = ( MeasurementOutput[] )BAFastDisplayBuffer.CreateMeasurementOutputs( outputParameters, measurementsSupported ).ToArray( typeof( MeasurementOutput ) );

      // The buffers may not exist yet, for example when measurements are not supported. The output
      // arrays are then kept and only weighted.
      if ( baDisplayBuffer != null )
      {
        baDisplayBuffer.MeasurementOutputs = slowMeasurementOutputs;
      }
      if ( baFastDisplayBuffer != null )
      {
        baFastDisplayBuffer.MeasurementOutputs = fastMeasurementOutputs;
      }

      BroadBandFreqWeight broadBandFreqWeight;
      FreqWeight peakFreqWeight;

      // Without measurement support every weighting is set to Z instead of being read from the
      // front-end settings.
      if ( measurementsSupported )
      {
        broadBandFreqWeight = frontend.Settings.BroadBandFreqWeight;
        peakFreqWeight = frontend.Settings.PeakFreqWeight;
      }
      else
      {
        broadBandFreqWeight = BroadBandFreqWeight.ZZ;
        peakFreqWeight = FreqWeight.Z;
      }

      DisplayBufferBase.SetBroadBandFreqWeight( model, slowMeasurementOutputs, broadBandFreqWeight );
      DisplayBufferBase.SetPeakFreqWeight( model, slowMeasurementOutputs, peakFreqWeight );

      DisplayBufferBase.SetBroadBandFreqWeight( model, fastMeasurementOutputs, broadBandFreqWeight );
      DisplayBufferBase.SetPeakFreqWeight( model, fastMeasurementOutputs, peakFreqWeight );

      FreqWeight cpbFreqWeight;

      if ( measurementsSupported )
      {
        cpbFreqWeight = frontend.Settings.CpbFreqWeight;
      }
      else
      {
        cpbFreqWeight = FreqWeight.Z;
      }

      DisplayBufferBase.SetCPBFreqWeight( model, slowMeasurementOutputs, cpbFreqWeight );
      DisplayBufferBase.SetCPBFreqWeight( model, fastMeasurementOutputs, cpbFreqWeight );
    }
    #endregion CreateSetMeasurementOutputs

    #region DataStored
    /// <summary>
    /// Called when the data is actually written to disk.
    /// </summary>
    public override void DataStored()
    {
      Enter();
      // During calibration, store results are ignored so the measurement state machine does not
      // move.
      if(calibration.CalibrationActive)
      {
        Leave();
        return;
      }
      stateMachine.DoTransition( BAMeasurementStateMachine.StateTransitions.HasStoredData );
      Leave();
    }
    #endregion DataStored

    #region DataNotStored
    /// <summary>
    /// Called when the data actually cannot be stored (for example, invalid SrRyCy),
    /// and the data becomes invalidated
    /// </summary>
    public override void DataNotStored()
    {
      Enter();
      if(calibration.CalibrationActive)
      {
        Leave();
        return;
      }
      stateMachine.DoTransition( BAMeasurementStateMachine.StateTransitions.HasNotStoredData );
      Leave();
    }
    #endregion DataNotStored

    #region Initialize
    public override void Initialize( bool createFuntionBlocks )
    {
      if ( measurementsSupported )
      {
        if ( createFuntionBlocks )
        {
          InitializeSerialPorts();
          // The display buffers are created before CreateSetMeasurementOutputs so that the new
          // outputs are assigned to them.
          baDisplayBuffer = new BADisplayBuffer( this, model, frontend, outputParameters );
          baFastDisplayBuffer = new BAFastDisplayBuffer( this, model, outputParameters );
          CreateSetMeasurementOutputs( true );

          reverberationDecay = new ReverberationDecay();
          cpbRangeAdjust = new CPBRangeAdjust();
          leqAveragerCpb = new LeqAveragerCpb();

          baStateFunctionBlock = new BAStateFunctionBlock( this, frontend, model );

          soundRecordingBlock = new SoundRecordingBlock( (Model)model, this, frontend );

          calibration = new Calibration( frontend );

          OutputsRT outputs = ( OutputsRT )frontend.Outputs;
          
          //******* Fast display buffer ************
          baFastDisplayBuffer.LinstInput = outputs.LInstOutput[1];
          baFastDisplayBuffer.LCPBinstInput = cpbRangeAdjust.CpbInstOutput;

          //******* Slow display buffer ************
          baDisplayBuffer.LeqInput = leqAveragerCpb.LeqCpbOutput;
          baDisplayBuffer.LeqStatusInput = leqAveragerCpb.LeqCpbStatusOutput;

          //******* Fast display buffer ************
          cpbRangeAdjust.CpbInstInput = outputs.CpbLInstOutput[1];
          
          reverberationDecay.CpbInput = outputs.CpbLeqOutput[1];
          reverberationDecay.GeneratorOnInput = outputs.NoiseGeneratorOutput[1];

          //******* Slow display buffer ************
          cpbRangeAdjust.CpbLeqInput = outputs.CpbLeqOutput[1];
          
          leqAveragerCpb.LeqCpbInput = cpbRangeAdjust.CpbLeqOutput;
          leqAveragerCpb.OverloadInput = outputs.OverloadOutput[1];

          baDisplayBuffer.DataAvailableInput = reverberationDecay.DataAvailableOutput;

          reverberationDecay.OverloadInput = outputs.FastOverloadOutput[1];
          
          baDisplayBuffer.OverloadInput = outputs.OverloadOutput[1];
          baDisplayBuffer.CalibrationStateInput = calibration.CurrentCalibStateOutput;

          baDisplayBuffer.ElapsedTimeInputLeq = leqAveragerCpb.ElapsedTimeOutput;
          baDisplayBuffer.ElapsedTimeInputRT = reverberationDecay.ElapsedTimeOutput;

          baDisplayBuffer.DecayInput = reverberationDecay.DecayOutput;
          baDisplayBuffer.T20Input = reverberationDecay.T20Output;
          baDisplayBuffer.T30Input = reverberationDecay.T30Output;
          baDisplayBuffer.T20StatusInput = reverberationDecay.T20Status;
          baDisplayBuffer.T30StatusInput = reverberationDecay.T30Status;
          baDisplayBuffer.T20RegressionInput = reverberationDecay.T20Regression;
          baDisplayBuffer.T30RegressionInput = reverberationDecay.T30Regression;

          baDisplayBuffer.LinstInput = outputs.LInstOutput[1];

          baDisplayBuffer.GpsDataInputs = gpsData.Outputs;

          // The state handler is attached after the decay outputs are wired, and
          // frontend.Initialize runs last.
          reverberationDecay.StateChange += new ReverberationDecay.StateChangeEventHandler( BADecay_StateChange );
          
          calibration.Leq100msInput = outputs.CalibrationLeq100msOutput[1];
          calibration.LeqCpbInput = outputs.CpbLeqOutput[1];
          calibration.NoOfInputSamplesPerSec = 5;
          frontend.Initialize();

          awaitChangesToSetup = (short)0;
        }
      }

      // This runs even when no blocks were created. The BA setup steps below depend on the setup
      // parameters it initializes.
      base.Initialize( false ); // Includes call to InitializeSetupParameters();

      currentTask = (BACalculation.SuppTask)setupParameters["BATask"].Value;
      currentStandard = (BACalculation.SuppStd)setupParameters["BAStandard"].Value;
      UpdateValueDomainResultSpectrum();
      AdjustFrequencyRange( AdjustFreqType.SetBandwidth );
      
      InitializeBASetupParameters();
      InitializeBASetupParameterEvents();
    } // End Initialize
    #endregion Initialize

  }
}
