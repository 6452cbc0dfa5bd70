/*
 * Specializes the CPB logging measurement machine for a reduced band analysis. It pins the CPB
 * bandwidth to whole octaves and disables it, and it rejects turning on extended low frequency. It
 * trims the trigger input and sound recording option lists and creates four display buffers plus
 * two CPB max/min and Leq averager pairs, one live and one for logging. Each Connect method reads
 * fields filled by the matching Create method, so creation must come first. Recordings are opened,
 * created or loaded into the array slots chosen by currentFastLoggingRecording and
 * currentLoggingRecording, and frontend commands are fanned out to every block and buffer.
 */
using System;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Storage;


namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
  /// <summary>
  /// MeasurementMachineLoggingCPBLight
  /// </summary>
  internal class MeasurementMachineLoggingCPBLight1_1 : MeasurementMachineLoggingCPB
  {
    #region construction and destruction
    /// <summary>
    /// Passes every argument straight to the base constructor and adds no state of its own.
    /// </summary>
    public MeasurementMachineLoggingCPBLight1_1( ITemplateModelSupport model, IBasicEnvTemplateModel templateModel, IParameterCollection outputParameters, bool measurementsSupported ):
      base( model, templateModel, outputParameters, measurementsSupported )
    {
    }
    #endregion

    public override void DisconnectSetupParameterEventHandlers()
    {
       // Detaching is left entirely to the base class's internal routine.
       base.InternalDisconnectSetupParameterEventHandlers();
    }

    #region event handler
    /// <summary>
    /// Changes from senders that are not IParameter, and changes to any part other than Value, pass
    /// through without being checked.
    /// </summary>
    protected override void CpbBandwidthBeforeChangeHandler( object sender, ParameterBeforeChangeEventArgs eventArgs )
    {
      IParameter param = sender as IParameter;
      if ( param == null )
        return;
      ParameterChange part = eventArgs.Part;
      if ( ParameterChange.Value != part )
        return;
      // Only the whole-octave (native) CPB bandwidth is accepted. Any other value makes the change fail, which
      // keeps the bandwidth fixed on this reduced band analysis.
      if( ( DSPCpbBandwidth ) eventArgs.NewValue != DSPCpbBandwidth.Octaves )
        eventArgs.Fail = true;
    }

    /// <summary>
    /// Switching extended low frequency on is always refused. Switching it off only succeeds once
    /// the user confirms a setup change.
    /// </summary>
    protected override void ExtendedLowFrequencyBeforeChangeHandler( object sender, ParameterBeforeChangeEventArgs eventArgs )
    {
      IParameter param = sender as IParameter;
      if ( param == null )
        return;
      ParameterChange part = eventArgs.Part;
      if ( ParameterChange.Value != part )
        return;

       // NewValue must be a boxed bool here, or the cast throws.
       if ((bool)eventArgs.NewValue ==true)
       {
         eventArgs.Fail = true;
         return;
       }
       // When the user confirms, ActionsBeforeChange runs and the change is left to proceed. When
       // the user declines, the change is failed.
       if ( this.ConfirmChange( ConfirmedChange.Setup ) == true )
       {
         ActionsBeforeChange();
         return;
       }
       else
       {
        eventArgs.Fail = true;
       }
    }

    #endregion

    protected override void InitializeTriggerInputSetupParameters()
    {
      // Only generation G4 and later hardware gets the trigger input parameter enabled and
      // trimmed. Older generations leave it untouched.
      if( model.SlmGeneration >= PRIROLOR.BasicEnv.Hardware.SlmGeneration.G4 )
      {
        this.setupParameters[ "TriggerInputType" ].Enabled = true;
        
        // TriggerInputType default value = NoTriggerInput
        this.setupParameters[ "TriggerInputType" ].Value = TriggerInputType.None;

        // No measurements trigger when not supported
        if( measurementsSupported == true )
        {
          // When measurements are not supported, the parameter keeps its full list and is only
          // enabled and set to None.
          IParameter triggerInputList = this.setupParameters[ "TriggerInputType" ];
          // remove ExternalTriggerRisingEdge
          ValueDomainListRecord record = triggerInputList.List[ 4 ];
          // Index 4 is removed before index 3, so index 3 still points at the original fourth
          // entry. Removing 3 first would shift the old entry 4 down into slot 3.
          triggerInputList.List.Remove( record );
          // remove ExternalTriggerFallingEdge
          record = triggerInputList.List[ 3 ];
          triggerInputList.List.Remove( record );

          // This runs after the two removals, but index 1 lies below both removed slots, so it
          // still names the original entry 1.
          if (this.frontend.Settings.MatronSupported == false)
          {
                triggerInputList = this.setupParameters["TriggerInputType"];
                record = triggerInputList.List[1];
                triggerInputList.List.Remove(record);
          }

        }
      }
    }

    // Opens recordings and creates annotation container in current project
    public override void OpenRecordings()
    {
      // The current project must implement IPersistentDataAnnotationContainer or the cast throws.
      // Its storage folder is the root for both recordings.
      IStorageFolder rootFolder = ( ( IPersistentDataAnnotationContainer ) model.CurrentProject ).StorageFolder;
      // The out arguments write straight into the array slots picked by the current indexes,
      // replacing whatever reference those slots held.
      OpenTheFastLoggingRecording( rootFolder, out openFastLoggingRecording[ currentFastLoggingRecording ] );
      OpenTheLoggingRecording( rootFolder, out openLoggingRecording[ currentLoggingRecording ] );

      // Open new marker file
      OpenMarkerFile( model.CurrentProject, "MarkerFile.dat" );

      // Open new profile annotations
      templateModel.ProfileAnnotationContainers[ (int)templateModel.CurrentProfileAnnotationContainer]= new PersistentDataProfileAnnotationContainer( model.CurrentProject, "ProfileAnnotations", 0 );
    }

    // Creates recordings and annotation container in temporary project
    protected override void CreateTemporaryProjectAndRecordings()
    {
      // The temporary project is always a new and unsaved project
      templateModel.CurrentProjectIsSaved = false;

      // The setup is written into the temporary project's storage folder before any recording is
      // created there.
      templateModel.SaveSetup((( IPersistentDataAnnotationContainer ) model.TemporaryProject).StorageFolder, false);

      templateModel.AddUITemplateToTemporaryProject();

      // Unlike OpenTheFastLoggingRecording, the Create methods take no folder, so where they place
      // the recording is decided inside them.
      CreateFastLoggingRecording( out openFastLoggingRecording[ currentFastLoggingRecording ] );
      CreateLoggingRecording( out openLoggingRecording[ currentLoggingRecording ] );

      // Create new marker file
      CreateMarkerFile( model.TemporaryProject, "MarkerFile.dat" );

      // Create new profile annotations
      templateModel.ProfileAnnotationContainers[ ( int ) templateModel.CurrentProfileAnnotationContainer ]
          = new PersistentDataProfileAnnotationContainer( model.TemporaryProject, "ProfileAnnotations", 0 );
    }

    // Opens temporary project
    public override bool LoadRecordings( IPersistentDataProject project )
    {
      // Freeze mode is switched on before anything is opened, so the loaded data is shown frozen.
      setupParameters[ "FreezeMode" ].ValueBoolean = true;

      if( MeasurementMachineBase.traceParameterUsage.TraceInfo )
      {
        TraceOutputParameterUsage( "LoadRecordings Start" );
      }
      IStorageFolder rootFolder = ( ( IPersistentDataAnnotationContainer ) project ).StorageFolder;

      int i;
      // Walks every output parameter and clears SaveSignal on each MeasurementOutput reached
      // through its UserObject. Parameters without a UserObject, or whose UserObject holds no
      // MeasurementOutput, are skipped.
      for( i = 0; i < outputParameters.Count; ++i )
      {
        UserObject userObject = outputParameters[ i ].UserObject as UserObject;

        if( userObject != null )
        {
          MeasurementOutput output = userObject.MeasurementOutput as MeasurementOutput;

          if( output != null )
          {
            output.SaveSignal = null;
          }
        }
      }
      OpenTheFastLoggingRecording( rootFolder, out openFastLoggingRecording[ currentFastLoggingRecording ] );
      // Only the logging recording's result is kept. It becomes this method's return value, while
      // the fast logging open result is discarded.
      bool loggingBlocked = OpenTheLoggingRecording( rootFolder, out openLoggingRecording[ currentLoggingRecording ] );

      // Open marker file
      OpenMarkerFile( project, "MarkerFile.dat" );

      // Open profile annotations
      templateModel.ProfileAnnotationContainers[(int)templateModel.CurrentProfileAnnotationContainer] = new PersistentDataProfileAnnotationContainer( project, "ProfileAnnotations", 0 );

      long loggingBeginTimeInTicks;
      long loggingEndTimeInTicks;

      // GetTimes returns the begin and end as tick offsets. Adding them to the recording's
      // StartTime gives absolute times. For example, a begin offset of zero makes loggingBegin
      // equal StartTime.
      openLoggingRecording[ currentLoggingRecording ].GetTimes( out loggingBeginTimeInTicks, out loggingEndTimeInTicks );

      DateTime loggingBegin = openLoggingRecording[ currentLoggingRecording ].StartTime + new BKTimeSpan( loggingBeginTimeInTicks ).TimeSpan;
      DateTime loggingEnd = openLoggingRecording[ currentLoggingRecording ].StartTime + new BKTimeSpan( loggingEndTimeInTicks ).TimeSpan;

      // MinValue and MaxValue make the load windows span the whole time range, which is the same
      // reset the Reset command applies.
      loadLoggingTimeBegin = DateTime.MinValue;
      loadLoggingTimeEnd = DateTime.MaxValue;

      loadFastLoggingTimeBegin = DateTime.MinValue;
      loadFastLoggingTimeEnd = DateTime.MaxValue;

      // Both the logging cursor and the fast logging cursor start at the first logged time.
      loadCurrentLoggingTime = loggingBegin;

      loadCurrentFastLoggingTime = loggingBegin;

      freezeTime = DateTime.MinValue;


      // Convert UTC time to user date-time
      IParameter startDateTimeParam = outputParameters["StartDateTime"];
      // The StartDateTime output parameter's Value must be a DateTimeZone. Its time zone, together
      // with the daylight flag from ValueBoolean, is applied to the load cursor before it is
      // stored in the setup parameter.
      BKTimeZone timeZone = ( ( DateTimeZone ) startDateTimeParam.Value ).TimeZone;
      bool inDaylightSavings = startDateTimeParam.ValueBoolean;
      DateTimeZone tempTime = new DateTimeZone( loadCurrentLoggingTime, timeZone, inDaylightSavings );
      setupParameters[ "CurrentLoggingTime-Set" ].Value = tempTime;

      // If the measurement input mode is read only, overwrite the setup parameter with the logging time of the recording
      if( resultSelector == OutputParameterGroupIndex.Total )
        setupParameters[ "CurrentLoggingTime-Set" ].Value = outputParameters[ "StartDateTime" ].Value;
           
      if( MeasurementMachineBase.traceParameterUsage.TraceInfo )
      {
        TraceOutputParameterUsage( "LoadRecordings End" );
      }
      // Returns the flag from OpenTheLoggingRecording, so the caller learns whether logging is
      // blocked.
      return loggingBlocked;
    }

    protected override void AdjustSoundRecordingSetupParameters()
    {
      // Adjust SoundRecordingMode setup parameter
      IParameter p = setupParameters[ "SoundRecordingMode" ];
      ValueDomainListRecord record = null;
      // A post recording offset of 1 is applied whenever these setup parameters are adjusted.
      soundRecordingBlock.PostRecordingOffset = 1;

      // Remove Standard Audio, Standard Audio until Alarm Ended and Standard Audio until Alarm Ended and OffsetTime
      record = p.List[ 9 ];
      // Removal goes from high to low index (9, 8, 6, 5), so each index still names the entry at
      // its original position. Entry 7 is kept.
      p.List.Remove( record );
      record = p.List[ 8 ];
      p.List.Remove( record );
      record = p.List[ 6 ];
      p.List.Remove( record );

      record = p.List[ 5 ];
      p.List.Remove( record );
      // Before G4 a fifth entry, index 4, is removed as well. On G4 and later it stays.
      if( model.SlmGeneration < PRIROLOR.BasicEnv.Hardware.SlmGeneration.G4 )
      {
        record = p.List[ 4 ];
        p.List.Remove( record );
      }

      // The value is reset to Off so that it cannot remain on a mode that was just removed.
      p.Value = SoundRecordingMode.Off;

      // Adjust SoundRecordingFrequencyWeighting setup parameter
      p = setupParameters[ "SoundRecordingFrequencyWeighting" ];
      // Only the first Input entry is removed. The break also stops the loop from skipping the
      // element that shifts into the freed index.
      for( int i = 0; i < p.List.Count; ++i )
      {
        if( ( FreqWeight ) p.List[ i ].Value == FreqWeight.Input )
        {
          record = p.List[ i ];
          p.List.Remove( record );
          break;
        }
      }
    }

    protected override string[] TaiSILSetFrequencyList()
    {
      CpbBandwidth cpbBw = (CpbBandwidth)this.setupParameters["CPBBandwidth"].Value;
      // The returned list is the same for every bandwidth value read above: it is
      // CPBParameterGroup.LightFrequencyList.
      return CPBParameterGroup.LightFrequencyList;
    }

    public override void InitializeExtraSetupParameters()
    {
      // The bandwidth is pinned to Octaves, then made disabled and inactive, before the base
      // routine runs. This matches the Octaves-only rule in CpbBandwidthBeforeChangeHandler.
      setupParameters[ "CPBBandwidth"].Value = DSPCpbBandwidth.Octaves;
      setupParameters[ "CPBBandwidth"].Enabled = false;
      setupParameters[ "CPBBandwidth" ].Active = false;
      base.InternalInitializeExtraSetupParameters();
    }

    public override void InitializeExtraSetupParameterEvents()
    {
      // Event wiring is left wholly to the base class's internal routine.
      base.InternalInitializeExtraSetupParameterEvents();
    }


    public override void CreateSetMeasurementOutputs( bool measurementsSupported )
    {
      // Each buffer type builds its own output array from the shared output parameters. The arrays
      // are kept in fields, and a buffer gets its array only if that buffer already exists.
      slowMeasurementOutputs = (MeasurementOutput[])LoggingCPBLightSlowDisplayBuffer.CreateMeasurementOutputs( outputParameters, measurementsSupported ).ToArray( typeof( MeasurementOutput ) );

      if( slowDisplayBuffer != null )
      {
        slowDisplayBuffer.MeasurementOutputs = slowMeasurementOutputs;
      }

      fastMeasurementOutputs = (MeasurementOutput[])CPBFastDisplayBuffer.CreateMeasurementOutputs( outputParameters, measurementsSupported ).ToArray( typeof( MeasurementOutput ) );

      if( fastDisplayBuffer != null )
      {
        fastDisplayBuffer.MeasurementOutputs = fastMeasurementOutputs;
      }

      loggingMeasurementOutputs = ( MeasurementOutput[] ) LoggingCPBLightDisplayBuffer.CreateMeasurementOutputs( this.outputParameters, measurementsSupported ).ToArray( typeof( MeasurementOutput ) );

      if( this.loggingDisplayBuffer != null )
      {
        this.loggingDisplayBuffer.MeasurementOutputs = this.loggingMeasurementOutputs;
      }

      fastLoggingMeasurementOutputs = ( MeasurementOutput[] ) FastLoggingDisplayBuffer.CreateMeasurementOutputs( this.outputParameters, measurementsSupported ).ToArray( typeof( MeasurementOutput ) );

      if( this.fastLoggingDisplayBuffer != null )
      {
        this.fastLoggingDisplayBuffer.MeasurementOutputs = this.fastLoggingMeasurementOutputs;
      }

      FreqWeight freqWeightCPB;
      BroadBandFreqWeight freqWeightBroadband;
      FreqWeight freqWeightPeak;

      // With measurements supported, the weightings come from the frontend settings. Without them,
      // fixed AC broadband and A weighting for peak and CPB are used.
      if ( measurementsSupported == true )
      {
        freqWeightBroadband = frontend.Settings.BroadBandFreqWeight;
        freqWeightPeak = frontend.Settings.PeakFreqWeight;
        freqWeightCPB = frontend.Settings.CpbFreqWeight;
      }
      else
      {
        freqWeightBroadband = BroadBandFreqWeight.AC;
        freqWeightPeak = FreqWeight.A;
        freqWeightCPB = FreqWeight.A;
      }
      // The slow, fast and logging outputs get broadband, peak and CPB weighting.
      DisplayBufferBase.SetBroadBandFreqWeight( this.model, this.slowMeasurementOutputs, freqWeightBroadband );
      DisplayBufferBase.SetPeakFreqWeight( this.model, this.slowMeasurementOutputs, freqWeightPeak );
      DisplayBufferBase.SetCPBFreqWeight( this.model, this.slowMeasurementOutputs, freqWeightCPB );

      DisplayBufferBase.SetBroadBandFreqWeight( this.model, this.fastMeasurementOutputs, freqWeightBroadband );
      DisplayBufferBase.SetPeakFreqWeight( this.model, this.fastMeasurementOutputs, freqWeightPeak );
      DisplayBufferBase.SetCPBFreqWeight( this.model, this.fastMeasurementOutputs, freqWeightCPB );

      DisplayBufferBase.SetBroadBandFreqWeight( this.model, this.loggingMeasurementOutputs, freqWeightBroadband );
      DisplayBufferBase.SetPeakFreqWeight( this.model, this.loggingMeasurementOutputs, freqWeightPeak );
      DisplayBufferBase.SetCPBFreqWeight( this.model, this.loggingMeasurementOutputs, freqWeightCPB );

      // The fast logging outputs only get broadband weighting.
      DisplayBufferBase.SetBroadBandFreqWeight( this.model, this.fastLoggingMeasurementOutputs, freqWeightBroadband );
    }

    protected override void CreateDisplayBuffers()
    {
      CreateCPBLoggingLightDisplayBuffers();
    }

    protected void CreateCPBLoggingLightDisplayBuffers()
    {
      // Each buffer receives this machine as its first argument. The later Connect methods cast
      // these fields back to these exact types.
      this.slowDisplayBuffer = new LoggingCPBLightSlowDisplayBuffer( this, this.model, this.frontend, this.outputParameters, this.templateModel );
      this.fastDisplayBuffer = new CPBFastDisplayBuffer( this, this.model, this.outputParameters );
      this.loggingDisplayBuffer = new LoggingCPBLightDisplayBuffer( this, this.model, this.frontend, this.outputParameters );
      this.fastLoggingDisplayBuffer = new FastLoggingDisplayBuffer( this, this.model, this.frontend, this.outputParameters );
    }

    protected override void CreateFunctionBlocks()
    {
      this.CreateSLMFunctionBlocks();
      // Steps run in this order: live SLM blocks, then their setup, then the live CPB pair, then
      // the logging side.
      SetupSLMFunctionBlocks();
      CreateCPBLightFunctionBlocks();

      this.CreateLoggingSLMFunctionBlocks();
      CreateLoggingInternalTriggerLevel();
      // This must follow CreateCPBLightFunctionBlocks, because it writes to leqAveragerCpb and
      // would fail on a null field.
      CreateLoggingCPBLightFunctionBlocks();
    }

    protected void CreateCPBLightFunctionBlocks()
    {
      maxMinCpb = new MaxMinCpb();
      leqAveragerCpb = new LeqAveragerCpb();

      maxMinCpb.IgnoreBackErase = true;
      leqAveragerCpb.IgnoreBackErase = true;
      // Total is set on the live Leq averager only; the logging averager leaves it at its default.
      leqAveragerCpb.Total = true;
    }

    protected void CreateLoggingCPBLightFunctionBlocks()
    {
      maxMinCpbLogging = new MaxMinCpb();
      leqAveragerCpbLogging = new LeqAveragerCpb();

      maxMinCpbLogging.IgnoreBackErase = true;
      leqAveragerCpbLogging.IgnoreBackErase = true;

      // CpbFreqWeight is only set here and not via FrequencyWeightingCPB command. BroadBand freq weighting is triggered through command. 
      leqAveragerCpb.FreqWeightCPB = frontend.Settings.CpbFreqWeight;
      // Both averagers take their CPB weighting from the frontend settings at the moment they are
      // created.
      leqAveragerCpbLogging.FreqWeightCPB = frontend.Settings.CpbFreqWeight;
    }

    protected override void ConnectDisplayBuffersToFrontend()
    {
      ConnectCPBLoggingLightDisplayBuffersToFrontend();
    }

    protected void ConnectCPBLoggingLightDisplayBuffersToFrontend()
    {
      // get the offered frontend outputs CPB
      OutputsCPB frontEndOutputs = ( OutputsCPB ) this.frontend.Outputs;
      CPBFastDisplayBuffer fastDisplayBuffer2 = ( CPBFastDisplayBuffer ) this.fastDisplayBuffer;
      fastDisplayBuffer2.LinstInput = frontEndOutputs.LInstOutput[ 1 ];
      fastDisplayBuffer2.LCPBinstInput = frontEndOutputs.CpbLInstOutput[ 1 ];

      // attach outputs to input
      this.fastLoggingDisplayBuffer.Linst100msInput = frontEndOutputs.LInstOutput[ 1 ];
      this.fastLoggingDisplayBuffer.Leq100msInput = frontEndOutputs.Leq100msOutput[ 1 ];
      // The fast logging buffer reads instantaneous level, 100 ms Leq and 100 ms overload.
      this.fastLoggingDisplayBuffer.OverloadInput = frontEndOutputs.Overload100msOutput[1];

      // get the offered frontend outputs CPB
      LoggingCPBLightSlowDisplayBuffer displayBuffer2 = ( LoggingCPBLightSlowDisplayBuffer ) this.slowDisplayBuffer;
      displayBuffer2.Lpeak1sInput = frontEndOutputs.LpkOutput[ 1 ];
      displayBuffer2.LinstInput = frontEndOutputs.LInstOutput[ 1 ];
      // LsplInput is fed from the frontend's LMaxOutput.
      displayBuffer2.LsplInput = frontEndOutputs.LMaxOutput[ 1 ];

      // get the offered frontend outputs CPB
      LoggingCPBLightDisplayBuffer loggingDisplayBuffer2 = ( LoggingCPBLightDisplayBuffer ) this.loggingDisplayBuffer;
      loggingDisplayBuffer2.LinstInput = frontEndOutputs.LInstOutput[ 1 ];
      loggingDisplayBuffer2.LsplInput = frontEndOutputs.LMaxOutput[ 1 ];
    }

    protected override void ConnectFunctionBlocksToFrontend()
    {
      // Live blocks are connected and CIC set up first, then the internal trigger level, then the
      // logging side mirrors the same sequence.
      ConnectSLMFunctionBlocksToFrontend();
      this.SetupCICSLMFunctionBlocks();
      SetupCICInternalTriggerLevel();
      ConnectCPBLightFunctionBlocksToFrontend();

      ConnectSLMLoggingFunctionBlocksToFrontend();
      ConnectLoggingInternalTriggerLevelToFrontend();
      ConnectCPBLoggingLightFunctionBlocksToFrontend();
    }

    protected void ConnectCPBLightFunctionBlocksToFrontend()
    {
      // Get the offered frontend outputs CPB
      OutputsCPB frontEndOutputs = ( OutputsCPB ) this.frontend.Outputs;

      // Max and min come straight from the frontend, not from another block.
      maxMinCpb.CpbMaxInput = frontEndOutputs.CpbMaxOutput[ 1 ];
      maxMinCpb.CpbMinInput = frontEndOutputs.CpbMinOutput[ 1 ];

      leqAveragerCpb.LeqCpbInput = frontEndOutputs.CpbLeqOutput[ 1 ];

      // CpbFreqWeight is only set here and not via FrequencyWeightingCPB command. BroadBand freq weighting is triggered through command. 
      leqAveragerCpb.FreqWeightCPB = frontend.Settings.CpbFreqWeight;

      // Set parameter to indicate that CIC is running
      maxMinCpb.AutomaticCicRunning = this.calibration.AutomaticCICRunning;
      leqAveragerCpb.AutomaticCicRunning = this.calibration.AutomaticCICRunning;
    }

    /// <summary>
    /// The logging pair gets the same CPB sources and weighting as the live pair, but no CIC
    /// running state.
    /// </summary>
    protected void ConnectCPBLoggingLightFunctionBlocksToFrontend()
    {
      // Get the offered frontend outputs CPB
      OutputsCPB frontEndOutputs = ( OutputsCPB ) this.frontend.Outputs;

      // connect the max-min blocks
      maxMinCpbLogging.CpbMaxInput = frontEndOutputs.CpbMaxOutput[ 1 ];
      maxMinCpbLogging.CpbMinInput = frontEndOutputs.CpbMinOutput[ 1 ];

      // connect the leqAverager block
      leqAveragerCpbLogging.LeqCpbInput = frontEndOutputs.CpbLeqOutput[ 1 ];

      // CpbFreqWeight is only set here and not via FrequencyWeightingCPB command. BroadBand freq weighting is triggered through command. 
      leqAveragerCpbLogging.FreqWeightCPB = frontend.Settings.CpbFreqWeight;
    }

    protected override void ConnectDisplayBuffersToFunctionBlocks()
    {
      ConnectSLMDisplayBuffersToFunctionBlocks();
      ConnectCPBLightDisplayBuffersToFunctionBlocks();

      ConnectSLMLoggingDisplayBuffersToFunctionBlocks();
      ConnectCPBLoggingLightDisplayBuffersToFunctionBlocks();
    }

    /// <summary>
    /// Besides CPB max, min and Leq, the slow buffer takes four band-derived results (SIL, PSIL,
    /// SIL3, TaiSIL) from the live Leq averager.
    /// </summary>
    protected void ConnectCPBLightDisplayBuffersToFunctionBlocks()
    {
      LoggingCPBLightSlowDisplayBuffer displayBufferCPBLight = ( LoggingCPBLightSlowDisplayBuffer ) this.slowDisplayBuffer;
      displayBufferCPBLight.LmaxCpbInput = this.maxMinCpb.CpbMaxOutput;
      displayBufferCPBLight.LminCpbInput = this.maxMinCpb.CpbMinOutput;

      displayBufferCPBLight.LeqCpbInput = this.leqAveragerCpb.LeqCpbOutput;

      displayBufferCPBLight.LeqSILInput = this.leqAveragerCpb.LeqSILOutput;
      displayBufferCPBLight.LeqPSILInput = this.leqAveragerCpb.LeqPSILOutput;
      displayBufferCPBLight.LeqSIL3Input = this.leqAveragerCpb.LeqSIL3Output;
      displayBufferCPBLight.LeqTaiSILInput = this.leqAveragerCpb.LeqTaiSILOutput;
    }

    /// <summary>
    /// Same wiring as the live buffer, but fed from the logging pair, so logged values do not
    /// depend on the live blocks.
    /// </summary>
    protected void ConnectCPBLoggingLightDisplayBuffersToFunctionBlocks()
    {
      LoggingCPBLightDisplayBuffer displayBufferCPBLight = ( LoggingCPBLightDisplayBuffer ) this.loggingDisplayBuffer;
      displayBufferCPBLight.LmaxCpbInput = this.maxMinCpbLogging.CpbMaxOutput;
      displayBufferCPBLight.LminCpbInput = this.maxMinCpbLogging.CpbMinOutput;

      displayBufferCPBLight.LeqCpbInput = this.leqAveragerCpbLogging.LeqCpbOutput;

      displayBufferCPBLight.LeqSILInput = this.leqAveragerCpbLogging.LeqSILOutput;
      displayBufferCPBLight.LeqPSILInput = this.leqAveragerCpbLogging.LeqPSILOutput;
      displayBufferCPBLight.LeqSIL3Input = this.leqAveragerCpbLogging.LeqSIL3Output;
      displayBufferCPBLight.LeqTaiSILInput = this.leqAveragerCpbLogging.LeqTaiSILOutput;
    }
    public override bool ToneLicense
    {
      // Always false for this machine.
      get {  return false; } 
    }
 

    protected override void frontend_ExecuteCommand( CommandType commandType, object data )
    {
      // Calibration and the logging blocks receive every command except None.
      if( commandType != CommandType.None )
      {
        calibration.CommandHandler( commandType, data );
        taktMaxLogging.CommandHandler( commandType, data );
        maxMinPeakLogging.CommandHandler( commandType, data );
        leqAveragerLogging.CommandHandler( commandType, data );
        weatherAveragerLogging.CommandHandler( commandType, data );
        statisticsLogging.CommandHandler( commandType, data );
        maxMinCpbLogging.CommandHandler( commandType, data );
        leqAveragerCpbLogging.CommandHandler( commandType, data );
        leqDifferencesLogging.CommandHandler( commandType, data );
      }

      // The watchdog, when present, receives every command, None included.
      if( watchdog != null )
      {
        watchdog.CommandHandler( commandType, data );
      }

      switch( commandType )
      {
        // The live blocks skip both None and ResetTotalPeriodEarlyWarning, while the logging
        // blocks above do receive the early warning reset.
        case CommandType.ResetTotalPeriodEarlyWarning:
          break;
        case CommandType.None:
          break;
        default:
          taktMax.CommandHandler( commandType, data );
          maxMinPeak.CommandHandler( commandType, data );
          leqAverager.CommandHandler( commandType, data );
          movingLAeq.CommandHandler(commandType, data);
          weatherAverager.CommandHandler( commandType, data );
          gpsData.CommandHandler( commandType, data );
          statistics.CommandHandler( commandType, data );
          maxMinCpb.CommandHandler( commandType, data );
          leqAveragerCpb.CommandHandler( commandType, data );
          leqDifferences.CommandHandler( commandType, data );
          internalLevelTrigger.CommandHandler( commandType, data );

          soundRecordingBlock.CommandHandler( commandType, data );

          loggingOverview.CommandHandler( commandType, data );

          break;
      }

    // All four display buffers get every command, and only after the function blocks have handled
    // it.
    loggingDisplayBuffer.CommandHandler( commandType, data );
    fastLoggingDisplayBuffer.CommandHandler( commandType, data );

    fastDisplayBuffer.CommandHandler( commandType, data );
    slowDisplayBuffer.CommandHandler( commandType, data );

      // handle logging parameters that need access to the recordings
      if( commandType == CommandType.Reset )
      {
        // Reset restores the unrestricted load windows and clears the freeze time, undoing what
        // LoadRecordings set.
        this.loadLoggingTimeBegin = DateTime.MinValue;
        this.loadLoggingTimeEnd = DateTime.MaxValue;

        this.loadFastLoggingTimeBegin = DateTime.MinValue;
        this.loadFastLoggingTimeEnd = DateTime.MaxValue;

        // Fix for FastLoggingMeasurementsScene indexing after first OnDataInput
        currentFastLoggingTimeDirty = true;

        freezeTime = DateTime.MinValue;
        
      }

      // Reset the CIC parameters
      if( commandType == CommandType.Start )
      {
        // SuspendUpdate controls both internal auto CIC FB and ResetCicParameters
        // If it was suspened, the CIC has already been run, so no need to reset it again
        if( !this.slowDisplayBuffer.SuspendUpdate )
        {
          this.ResetCICParameters( "First" );
          this.ResetCICParameters( "Second" );
        }
        ResetLAeqdTResult();
      }
    }
  }
}
