namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	using System;
	
	using PRIROLOR.Platform.Utility;
	using PRIROLOR.BasicEnv.Hardware;
	using PRIROLOR.BasicEnv.Storage;
	#if _precompiler
	using DeclsToConst;
	#endif
    using PRIROLOR.BasicEnv.DebugTraces;

	/// <summary>
	/// LoggingCPBModel, class to handle 2270 Logging measurements.
	/// </summary>
	public class LoggingCPBModel : LoggingSLMModel, IBasicEnvTemplateModel
	{
		#region public:

		/// <summary>
		/// Logging CPB setup parameter group.
		/// </summary>
		protected LoggingCPBSetupParameterGroup loggingCpbSetupParameterGroup;

		#region construction etc.:

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="model">the model.</param>
		/// <param name="measurementsSupported">flags if measurements are supported, meaning that instrument
		/// has no licencing for frontend.
		/// If false postprocessing is only supported if an existing project file is loaded from disk.</param>
		public LoggingCPBModel(ITemplateModelSupport model, bool measurementsSupported) : 
			base(model, BasicEnvTemplateModel.LoggingCPB, measurementsSupported)
		{
            ILocalizationManager lm = model.Localization;
			setupParameterGroup = new SetupParameterGroup(lm);
			setupParameterGroup.ConnectTo(this.model.SetupParameters);

			slmParameterGroup = new SLMParameterGroup(lm, true);
			slmParameterGroup.ConnectTo(this.model.SetupParameters);

			cpbParameterGroup = new CPBParameterGroup(lm, true);
			cpbParameterGroup.ConnectTo(this.model.SetupParameters);

			loggingSetupParameterGroup = new LoggingSetupParameterGroup(lm);
			loggingSetupParameterGroup.ConnectTo(model.SetupParameters);

			loggingSetupNoSaveParameterGroup = new LoggingSetupNoSaveParameterGroup(lm, model.SetupParameters);
			loggingSetupNoSaveParameterGroup.ConnectTo(model.SetupParameters);

			loggingMarkerParameterGroup = new LoggingMarkerParameterGroup(lm);
			loggingMarkerParameterGroup.ConnectTo(model.SetupParameters);

			loggingSlmSetupParameterGroup = new LoggingSLMSetupParameterGroup(lm);
			loggingSlmSetupParameterGroup.ConnectTo(model.SetupParameters);

			internalLevelTriggerSetupParameterGroup = new InternalLevelTriggerSetupParameterGroup(lm, 0);
			internalLevelTriggerSetupParameterGroup.ConnectTo(model.SetupParameters);

			loggingCpbSetupParameterGroup = new LoggingCPBSetupParameterGroup(lm);
			loggingCpbSetupParameterGroup.ConnectTo(model.SetupParameters);

			inputParameterGroup = new InputParameterGroup(lm, true, model.InstrumentType, TChannels.Ch1);
			inputParameterGroup.ConnectTo(this.model.SetupParameters);

			inputParameterGroupCh2 = new InputParameterGroup(lm, true, model.InstrumentType, TChannels.Ch2);
			inputParameterGroupCh2.ConnectTo(this.model.SetupParameters);

			outputParameterGroup = new OutputParameterGroup(lm, true);
			outputParameterGroup.ConnectTo(this.model.SetupParameters);

			statisticsParameterGroup = new StatisticsParameterGroup(lm, true);
			statisticsParameterGroup.ConnectTo(this.model.SetupParameters);

			soundRecordingParameterGroup = new SoundRecordingSetupParameterGroup(lm, true, model.InstrumentType);
			soundRecordingParameterGroup.ConnectTo(this.model.SetupParameters);

			triggerInputSetupParameterGroup = new TriggerInputSetupParameterGroup(lm);
			triggerInputSetupParameterGroup.ConnectTo(model.SetupParameters);

			occHealthSetupParameterGroup = new OccupationalHealthSetupParameterGroup(lm);
			occHealthSetupParameterGroup.ConnectTo(model.SetupParameters);

            cpbTAParameterGroup = new CPBTAParameterGroup(lm, model.InstrumentType);
            cpbTAParameterGroup.ConnectTo(model.SetupParameters);

            noiseParameterGroup = new NoiseParameterGroup(lm);
			noiseParameterGroup.ConnectTo(this.model.SetupParameters);

			ModelPerformance.Start(ModelPerformanceType.LoggingCPBModelCreate);

			IParameterCollection outputParameters = model.OutputParameters;
			this.saveParameters = new ParameterCollection();
			CreateSaveParameters(model, saveParameters, outputParameters);

			noSaveParameters = new ParameterCollection();
            CreateNoSaveParameters(model, noSaveParameters, outputParameters);

			CreateTriggerInputVoltageNoSaveParameter(model, noSaveParameters, outputParameters);

			if(measurementsSupported)
			{
				measurementMachine = new MeasurementMachineLoggingCPB(model, this, outputParameters, measurementsSupported);
            }
            else
            {
				measurementMachine = new NoMeasurementMachineLoggingCPB(model, this, outputParameters);
			}
			postProcessing = new PostProcessingCpb(model, true, OutputParameterGroupIndex.Total);
			loggingPostProcessing = new PostProcessingCpb(model, true, OutputParameterGroupIndex.Logged);
			((PostProcessingCpb)postProcessing).CreateNoSaveParameters(model, noSaveParameters, outputParameters);
            ((PostProcessingCpb)loggingPostProcessing).CreateNoSaveParameters(model, noSaveParameters, outputParameters);
            
            outputParameters["FullScaleLevel"].AfterChange += new ParameterEventHandler(FullScaleLevelAfterChangeHandler);
            outputParameters["FullScaleLevel" + Model.ChannelName(TChannels.Ch2)].AfterChange += new ParameterEventHandler(FullScaleLevelAfterChangeHandler);

            postProcessingOccHealth = new PostProcessingOccHealth(model, true, OutputParameterGroupIndex.Total);
            postProcessingOccHealth.CreateNoSaveParameters(model, noSaveParameters, outputParameters);
            model.SetupParameters["ExposureTime"].AfterChange += new ParameterEventHandler(ExposureTimeAfterChangeHandler);
            model.SetupParameters["ReferenceTime"].AfterChange += new ParameterEventHandler(ReferenceTimeAfterChangeHandler);

            lockParamNames = new string[1];
            lockParamNames[0] = "CPBBandwidth";
            for (short i = 0; i < lockParamNames.Length; i++)
            {
                model.SetupParameters[lockParamNames[i]].BeforeChange += new ParameterBeforeChangeEventHandler(LockSetupParametersBeforeChangeHandler);
            }

            measurementMachine.Initialize();

            postProcessingNoise = new PostProcessingNoise(model, true, measurementMachine);


			model.Commands.Add(new StartCommand(model, measurementMachine));
			model.Commands.Add(new StopCommand(model, measurementMachine));
			model.Commands.Add(new ContinueCommand(model, measurementMachine));
			model.Commands.Add(new PauseContinueCommand(model, measurementMachine));
			model.Commands.Add(new PauseCommand(model, measurementMachine));
			model.Commands.Add( new ResetCommand(model, measurementMachine)   );
			model.Commands.Add(new BackEraseCommand(model, measurementMachine));
			model.Commands.Add(new EventCommand(model, measurementMachine));
			model.Commands.Add(new SoundDragSelectCommand(model, measurementMachine));
			model.Commands.Add(new NextMarkerCommand(model, measurementMachine));
			model.Commands.Add(new PreviousMarkerCommand(model, measurementMachine));
			model.Commands.Add(new MatronSwitchCommand(model, measurementMachine));
            UseWatchDog = true;

			ModelPerformance.End(ModelPerformanceType.LoggingCPBModelCreate);
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="model">the model.</param>
		/// <param name="templateModelType">the template model type.</param>
		/// <param name="measurementsSupported">flags if measurements are supported, meaning that instrument
		/// has no licencing for frontend.
		/// If false postprocessing is only supported if an existing project file is loaded from disk.</param>
		internal LoggingCPBModel(ITemplateModelSupport model, BasicEnvTemplateModel templateModelType, bool measurementsSupported) 
			: base(model, templateModelType, measurementsSupported)
		{
		}
                
        /// <summary>
        /// Return the found post processingNoise parameters.
        /// </summary>
        public override PostProcessingNoise PostProcessingNoise 
        {
            get
            {
                return postProcessingNoise;
            }
        }

		#endregion construction etc.

        #region Disposal

        /// <summary>
        /// Dispose method.
        /// </summary>
        /// <param name="disposing">true if also managed resources should be disposed.</param>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (measurementMachine is IDisposable)
                    {
                        ((IDisposable)measurementMachine).Dispose();
                    }
                    measurementMachine = null;

                    model.OutputParameters["FullScaleLevel"].AfterChange -= new ParameterEventHandler(FullScaleLevelAfterChangeHandler);
                    model.OutputParameters["FullScaleLevel" + Model.ChannelName(TChannels.Ch2)].AfterChange -= new ParameterEventHandler(FullScaleLevelAfterChangeHandler);

                    model.SetupParameters["ExposureTime"].AfterChange -= new ParameterEventHandler(ExposureTimeAfterChangeHandler);
                    model.SetupParameters["ReferenceTime"].AfterChange -= new ParameterEventHandler(ReferenceTimeAfterChangeHandler);
                    if (lockParamNames != null)
                    {
                        for (short i = 0; i < lockParamNames.Length; i++)
                        {
                            model.SetupParameters[lockParamNames[i]].BeforeChange -= new ParameterBeforeChangeEventHandler(LockSetupParametersBeforeChangeHandler);
                        }
                    }

                    if (postProcessing != null)
                    {
                        postProcessing.Dispose();
                        postProcessing = null;
                    }
                    if (loggingPostProcessing != null)
                    {
                        loggingPostProcessing.Dispose();
                        loggingPostProcessing = null;
                    }
                    if (postProcessingOccHealth != null)
                    {
                        postProcessingOccHealth.Dispose();
                        postProcessingOccHealth = null;
                    }
                    if (postProcessingNoise != null)
                    {
                        postProcessingNoise.Dispose();
                        postProcessingNoise = null;
                    }
                    DisposeParameterGroup(loggingCpbSetupParameterGroup);
                    loggingCpbSetupParameterGroup = null;
                    if (cpbTAParameterGroup != null)
                    {
                        DisposeParameterGroup(cpbTAParameterGroup);
                        cpbTAParameterGroup = null;
                    }
                }
                base.Dispose(disposing);
            }
        }
        #endregion Disposal

        #region model handling

        /// <summary>
        /// Save the current set-up and extra template information (only used by application 
		/// template in Basic Environment).
        /// </summary>
        /// <param name="storageFolder">Storage folder to use for the setup.</param>
        /// <param name="saveTemplate">specify if to save the current transducers and compare setups or not,
        /// true to save template, false to not save.</param>
        public override void SaveSetup(IStorageFolder storageFolder, bool saveTemplate)
        {
            IStorageSetup setupFile = null;
            IStorageOpenSetup stream = null;
            try
            {
                setupFile = storageFolder.GetSetup(SetupName);
                if(setupFile != null)
                {
                    try
                    {
                        setupFile.Delete(true); // also delete any sub-nodes
                    }
                    catch(System.IO.IOException)
                    {
                    }
                }

                setupFile = storageFolder.CreateSetup(SetupName);
                stream = setupFile.CreateBegin() as IStorageOpenSetup;

                stream.AddGroup(model.SystemSaveParameterGroup);
                // add extra specific parameter groups to be stored
                stream.AddGroup(setupParameterGroup);
                stream.AddGroup(slmParameterGroup);
                stream.AddGroup(cpbParameterGroup);
                stream.AddGroup(loggingSetupParameterGroup);
                stream.AddGroup(loggingMarkerParameterGroup);
                stream.AddGroup(loggingSlmSetupParameterGroup);
                stream.AddGroup(internalLevelTriggerSetupParameterGroup);
                stream.AddGroup(loggingCpbSetupParameterGroup);
                stream.AddGroup(inputParameterGroup);
                stream.AddGroup(inputParameterGroupCh2);
                stream.AddGroup(outputParameterGroup);
                stream.AddGroup(statisticsParameterGroup);
                if(!saveTemplate)
                {
                    stream.AddGroup(model.TransducerParameterGroup);
                    stream.AddGroup(model.TransducerParameterGroupCh2);
                }
                stream.AddGroup(soundRecordingParameterGroup);
                stream.AddGroup(triggerInputSetupParameterGroup);
                stream.AddGroup(occHealthSetupParameterGroup);
                if(cpbTAParameterGroup != null)
                {
                    stream.AddGroup(cpbTAParameterGroup);
                }

                stream.CreateEnd();
                stream.WriteToStorageSetup();
            }
            catch (Exception exc)
            { 
                string info = string.Format("Could not write set-up to file: {0}", setupFile != null ? setupFile.FullPath : SetupName);
                DebugPrint.Trace(info);
                throw new InvalidOperationException(info, exc);
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
                stream = null;
                setupFile = null;
            }
        }

        /// <summary>
        /// Load from project information.
        /// </summary>
        /// <param name="project">the project with the data to read from.</param>
        /// <param name="loadTransducer">flags if also loading transducers.</param>
        /// <returns>true if transducer changed, false if not.</returns>
        public override bool LoadFromProject(IPersistentDataProject project, bool loadTransducer)
        {
            ToneProcessing toneProc = ((MeasurementMachineLoggingCPB)this.measurementMachine).toneProc;
            bool result = base.LoadFromProject(project, loadTransducer);
            postProcessing.ReCalculate(null);
            ((PostProcessingCpb)postProcessing).ReCalculate(null);
            ((MeasurementMachineLoggingCPB)this.measurementMachine).TaiSILSetFrequencyNames();
            if (toneProc != null)
            {
                toneProc.CheckForToneAssessmentLicense();
            }            
            if ((((MeasurementMachineLoggingCPB)this.measurementMachine).ToneLicense == false) && (model.SetupParameters["ToneOptionSelected"] != null))
            {
                model.SetupParameters["ToneOptionSelected"].Value = false;
            }

            model.OutputParameters["MomentaryOverload"].ValueBoolean = false;

            return result;
        }

        /// <summary>
        /// Load setup and context information from a application template.
        /// </summary>
        /// <param name="template">the template with the data to read from.</param>
        /// <returns>true if transducers changed, false if transducer data loaded is unchanged.</returns>
        public override bool LoadFromTemplate(IPersistentDataTemplate template)
        {
            bool result = false;
            
            result = base.LoadFromTemplate(template);
            ((MeasurementMachineLoggingCPB)this.measurementMachine).TaiSILSetFrequencyNames();
            ToneProcessing toneProc = ((MeasurementMachineLoggingCPB)this.measurementMachine).toneProc;
            if (this.measurementsSupported && (toneProc != null))
            {
                toneProc.IsCPBDisplayMsgBox = true;
                toneProc.CheckForToneAssessmentLicense();
                toneProc.cpbTAParamEnableDisable.Update();
            }
            else if ((((MeasurementMachineLoggingCPB)this.measurementMachine).ToneLicense == false) && (model.SetupParameters["ToneOptionSelected"] != null))
            {
                model.SetupParameters["ToneOptionSelected"].Value = false;
            }            
            return result;
        }

        /// <summary>
        /// reCalculates Post Processing Data that are based on Loggings and starts update mechanism.
        /// </summary>
        /// <param name="save">flags if data shall be saved to storage.</param>
        public override void PostProcessingResumeUpdate(bool save)
        {
            base.PostProcessingResumeUpdate(save);
            base.PostProcessingResumeUpdate(save);
        }

        /// <summary>
        /// Suspend update mechanism for Post Processing data that are based on Loggings.
        /// </summary>
        public override void PostProcessingSuspendUpdate()
        {
            base.PostProcessingSuspendUpdate();
            base.PostProcessingSuspendUpdate();
        }

        /// <summary>
        /// Read data from current project about the set-up and result.            
        /// </summary>
        public override IProjectData[] ProjectData
        {
            get
            {
                IPersistentDataProject project = model.CurrentProject;
                if (project == null)
                {
                    throw new InvalidOperationException("LoggingCPBModel.Project - cannot retrieve data sets - no current project");
                }

                IStorageFolder storage = project.StorageFolder;
                IStorageSetup storageSetup = storage.GetSetup(SetupName);
                IStorageRecording storageDataRecording = storage.GetRecording("Data");
                IStorageRecording[] storageRecordings = new IStorageRecording[] { 
                    storageDataRecording,                                                                         
                    storage.GetRecording("LoggingData"),
                    storage.GetRecording("FastLoggingData")                        
                };
                IStorageFile storageMarkers = storage.GetFile(MarkerFileName);
                return new IProjectData[] { new ProjectData2(project.TemplateTypeName, storageDataRecording, storageSetup, storageRecordings, storageMarkers) };
            }
        }

        /// <summary>
        /// Retrieve info about setup parameter group.
        /// </summary>
        /// <returns>string about setup parameter group.</returns>
        public override string SetupParameterGroups()
        {
            return SetupParameterGroups(model.InstrumentType);
        }

        /// <summary>
        /// Retrieve info about setup parameter nodes.
        /// </summary>
        /// <returns>string about setup parameter nodes.</returns>
        public override string SetupParameterNodes()
        {
            return SetupParameterNodes(model.InstrumentType);
        }

        /// <summary>
        /// Retrieve info about setup parameter group.
        /// </summary>
        /// <param name="instrumentType">type of instrument.</param>
        /// <returns>string about setup parameter group.</returns>
        public static string SetupParameterGroups(InstrumentTypes instrumentType)
        {
            string parameterGroups;

            if (instrumentType == InstrumentTypes.Type2270)
            {
                parameterGroups = @"<groups>        
            <ParameterGroup>
                <Name>_INTERNAL_ Input Full</Name>
                <Parameter>_HEADLINE_Input</Parameter>
                <Parameter>ChannelUsed</Parameter>
                <Parameter>CPBLoudness</Parameter>
                <Parameter>ExtendedLowFrequency</Parameter>
                <Parameter>TriggerInputType</Parameter>
                <Parameter>_HEADLINE_InputCh1</Parameter>
                <Parameter>Input</Parameter>
                <Parameter>TransducerId</Parameter>
                <Parameter>SoundField</Parameter>
                <Parameter>WindScreenAutoDetect</Parameter>
                <Parameter>WindScreenCorrection</Parameter>
                <Parameter>_HEADLINE_InputCh2</Parameter>
                <Parameter>Input-Ch2</Parameter>
                <Parameter>TransducerId-Ch2</Parameter>
                <Parameter>SoundField-Ch2</Parameter>
                <Parameter>WindScreenAutoDetect-Ch2</Parameter>
                <Parameter>WindScreenCorrection-Ch2</Parameter>
          </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ Frequency Weightings Full</Name>
                <Parameter>BroadBandFreqWeight</Parameter>
                <Parameter>PeakFreqWeight</Parameter>
                <Parameter>CpbFreqWeight</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ BandWidth Full</Name>
                <Parameter>CPBBandwidth</Parameter>
                <Parameter>LACZeqLowerFrequency</Parameter>
                <Parameter>LACZeqHigherFrequency</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ Statistics Full</Name>
                <Parameter>StatisticsBase</Parameter>
                <Parameter>StatisticsBaseCpb</Parameter>
                <Parameter>StatisticsPercentile1</Parameter>
                <Parameter>StatisticsPercentile2</Parameter>
                <Parameter>StatisticsPercentile3</Parameter>
                <Parameter>StatisticsPercentile4</Parameter>
                <Parameter>StatisticsPercentile5</Parameter>
                <Parameter>StatisticsPercentile6</Parameter>
                <Parameter>StatisticsPercentile7</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ Measurement Control Full</Name>
                <Parameter>TotalLoggingTimespan</Parameter>
                <Parameter>LoggingPeriodTimespan-Logged</Parameter>
                <Parameter>SyncLoggingPeriodsWithClock</Parameter>
                <Parameter>LAeqdTPeriodTime</Parameter>
                <Parameter>CICCheck</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ Logged Broadband Parameters</Name>
                <Parameter>_HEADLINE_LoggedBroadband100ms</Parameter>
                <Parameter>Leq100msLogged</Parameter>
                <Parameter>Inst100msLoggedFast</Parameter>
                <Parameter>Inst100msLoggedSlow</Parameter>
                <Parameter>_HEADLINE_LoggedBroadband</Parameter>
                <Parameter>FullStatisticsLogged</Parameter>
                <Parameter>BroadbandLoggingSelector</Parameter>
                <!--<Parameter>LAeqTrendPeriods</Parameter>-->
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ Logged CPB Parameters</Name>
		        <Parameter>StatisticsCpbLoggingSelector</Parameter>
                <Parameter>CpbLoggingSelector</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ Markers</Name>
                <Parameter>Marker1Name</Parameter>
                <Parameter>Marker2Name</Parameter>
                <Parameter>Marker3Name</Parameter>
                <Parameter>Marker4Name</Parameter>
                <Parameter>Marker5Name</Parameter>
                <Parameter>Marker6Name</Parameter>
                <Parameter>PreMarkerTime</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ OutputSockets Full</Name>
                <Parameter>AuxOutput</Parameter>
                <Parameter>AuxOutputGainInput</Parameter>
                <Parameter>AuxDCOutputLevel</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ InternalLevelTrigger Full</Name>
                <Parameter>ILTrigger</Parameter>
				<Parameter>LevelSlope</Parameter>
				<Parameter>StartLevel</Parameter>
				<Parameter>StartDuration</Parameter>
				<Parameter>StopLevel</Parameter>
				<Parameter>StopDuration</Parameter>
			</ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ Trigger Parameters</Name>
                <Parameter>LACeq</Parameter>
                <Parameter>LACZpeak</Parameter>
                <Parameter>LCZeq</Parameter>
                <Parameter>LACFmax</Parameter>
                <Parameter>LACFmin</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <LocalName>GUI.ParameterGroups.InternalLeq</LocalName>
                <Parameter>LACeq</Parameter>
                <Parameter>LCZeq</Parameter>
                <Parameter>LAeqdT</Parameter>
            </ParameterGroup>
            <ParameterSelection>
                <Selectable>_INTERNAL_ Trigger Parameters</Selectable>
                <Selection>GUI.ParameterGroups.InternalLeq</Selection>
                <Selection>GUI.ParameterGroups.OccHealthUSProfile</Selection>
                <Selection>GUI.ParameterGroups.Lpeak</Selection>
                <Selection>GUI.ParameterGroups.Lmax</Selection>
                <Selection>GUI.ParameterGroups.Lmin</Selection>
                <Selection>GUI.ParameterGroups.LSPL</Selection> 
            </ParameterSelection>
            <ParameterGroup>
                <Name>_INTERNAL_ SoundRecording Full</Name>
                <Parameter>SoundRecordingMode</Parameter>
                <Parameter>SoundSampleFrequency</Parameter>
                <Parameter>SoundRecordingFrequencyWeighting</Parameter>
                <Parameter>SoundRecordingAutomaticGainControl</Parameter>
                <Parameter>SoundBitsPerSample</Parameter>
                <Parameter>MaxPeakRecordingLevel</Parameter>
                <Parameter>MaxPeakRecordingLevel-Ch2</Parameter>
                <Parameter>PreRecordingTime</Parameter>
                <Parameter>PostRecordingTime</Parameter>
				<Parameter>LimitedRecordingTime</Parameter>
                <Parameter>MinimumRecordingTime</Parameter>
                <Parameter>MaximumRecordingTime</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ OccupationalHealth Full</Name>
                    <Parameter>ExposureTime</Parameter>
                    <Parameter>ReferenceTime</Parameter>
                    <Parameter>ThresholdLevel</Parameter>
                    <Parameter>CriterionLevel</Parameter>
                    <Parameter>PeaksOverLevel</Parameter>
                    <Parameter>ExchangeRate</Parameter>
                    <Parameter>TimeWeightingUS</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ CPB Tone Assessment Full</Name>
                <Parameter>CPBToneAssessmentStatus</Parameter>
                <Parameter>CPBToneStandard</Parameter>
                <Parameter>ToneAdjustment</Parameter>
                <Parameter>ISOLowMidFrequency</Parameter>
                <Parameter>ISOMidHighFrequency</Parameter>
                <Parameter>ISOLowBandCriteria</Parameter>
                <Parameter>ISOMidBandCriteria</Parameter>
                <Parameter>ISOHighBandCriteria</Parameter>
                <Parameter>CPBToneDMStandard</Parameter>
            </ParameterGroup>
            </groups>";
            }
            else
            {
            parameterGroups = @"<groups>        
            <ParameterGroup>
            <Name>_INTERNAL_ Input Full</Name>
                <Parameter>Input</Parameter>
                <Parameter>TransducerId</Parameter>
                <Parameter>SoundField</Parameter>
                <Parameter>CPBLoudness</Parameter>
                <Parameter>WindScreenAutoDetect</Parameter>
                <Parameter>WindScreenCorrection</Parameter>
                <Parameter>ExtendedLowFrequency</Parameter>
                <Parameter>TriggerInputType</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ Frequency Weightings Full</Name>
                <Parameter>BroadBandFreqWeight</Parameter>
                <Parameter>PeakFreqWeight</Parameter>
                <Parameter>CpbFreqWeight</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ BandWidth Full</Name>
                <Parameter>CPBBandwidth</Parameter>
                <Parameter>LACZeqLowerFrequency</Parameter>
                <Parameter>LACZeqHigherFrequency</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ Statistics Full</Name>
                <Parameter>StatisticsBase</Parameter>
                <Parameter>StatisticsBaseCpb</Parameter>
                <Parameter>StatisticsPercentile1</Parameter>
                <Parameter>StatisticsPercentile2</Parameter>
                <Parameter>StatisticsPercentile3</Parameter>
                <Parameter>StatisticsPercentile4</Parameter>
                <Parameter>StatisticsPercentile5</Parameter>
                <Parameter>StatisticsPercentile6</Parameter>
                <Parameter>StatisticsPercentile7</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ Measurement Control Full</Name>
                <Parameter>TotalLoggingTimespan</Parameter>
                <Parameter>LoggingPeriodTimespan-Logged</Parameter>
                <Parameter>SyncLoggingPeriodsWithClock</Parameter>
                <Parameter>LAeqdTPeriodTime</Parameter>
                <Parameter>CICCheck</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ Logged Broadband Parameters</Name>
                <Parameter>_HEADLINE_LoggedBroadband100ms</Parameter>
                <Parameter>Leq100msLogged</Parameter>
                <Parameter>Inst100msLoggedFast</Parameter>
                <Parameter>Inst100msLoggedSlow</Parameter>
                <Parameter>_HEADLINE_LoggedBroadband</Parameter>
                <Parameter>FullStatisticsLogged</Parameter>
                <Parameter>BroadbandLoggingSelector</Parameter>
                <!--<Parameter>LAeqTrendPeriods</Parameter>-->
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ Logged CPB Parameters</Name>
		        <Parameter>StatisticsCpbLoggingSelector</Parameter>
                <Parameter>CpbLoggingSelector</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ Markers</Name>
                <Parameter>Marker1Name</Parameter>
                <Parameter>Marker2Name</Parameter>
                <Parameter>Marker3Name</Parameter>
                <Parameter>Marker4Name</Parameter>
                <Parameter>Marker5Name</Parameter>
                <Parameter>Marker6Name</Parameter>
                <Parameter>PreMarkerTime</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ OutputSockets Full</Name>
                <Parameter>AuxOutput</Parameter>
                <Parameter>AuxOutputGainInput</Parameter>
                <Parameter>AuxDCOutputLevel</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ InternalLevelTrigger Full</Name>
                <Parameter>ILTrigger</Parameter>
				<Parameter>LevelSlope</Parameter>
				<Parameter>StartLevel</Parameter>
				<Parameter>StartDuration</Parameter>
				<Parameter>StopLevel</Parameter>
				<Parameter>StopDuration</Parameter>
			</ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ Trigger Parameters</Name>
                <Parameter>LACeq</Parameter>
                <Parameter>LACZpeak</Parameter>
                <Parameter>LCZeq</Parameter>
                <Parameter>LACFmax</Parameter>
                <Parameter>LACFmin</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <LocalName>GUI.ParameterGroups.InternalLeq</LocalName>
                <Parameter>LACeq</Parameter>
                <Parameter>LCZeq</Parameter>
                <Parameter>LAeqdT</Parameter>
            </ParameterGroup>
            <ParameterSelection>
                <Selectable>_INTERNAL_ Trigger Parameters</Selectable>
                <Selection>GUI.ParameterGroups.InternalLeq</Selection>
                <Selection>GUI.ParameterGroups.OccHealthUSProfile</Selection>
                <Selection>GUI.ParameterGroups.Lpeak</Selection>
                <Selection>GUI.ParameterGroups.Lmax</Selection>
                <Selection>GUI.ParameterGroups.Lmin</Selection>
                <Selection>GUI.ParameterGroups.LSPL</Selection> 
            </ParameterSelection>
            <ParameterGroup>
                <Name>_INTERNAL_ SoundRecording Full</Name>
                <Parameter>SoundRecordingMode</Parameter>
                <Parameter>SoundSampleFrequency</Parameter>
                <Parameter>SoundRecordingFrequencyWeighting</Parameter>
                <Parameter>SoundRecordingAutomaticGainControl</Parameter>
                <Parameter>SoundBitsPerSample</Parameter>
                <Parameter>MaxPeakRecordingLevel</Parameter>
                <Parameter>PreRecordingTime</Parameter>
                <Parameter>PostRecordingTime</Parameter>
				<Parameter>LimitedRecordingTime</Parameter>
                <Parameter>MinimumRecordingTime</Parameter>
                <Parameter>MaximumRecordingTime</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ OccupationalHealth Full</Name>
                    <Parameter>ExposureTime</Parameter>
                    <Parameter>ReferenceTime</Parameter>
                    <Parameter>ThresholdLevel</Parameter>
                    <Parameter>CriterionLevel</Parameter>
                    <Parameter>PeaksOverLevel</Parameter>
                    <Parameter>ExchangeRate</Parameter>
                    <Parameter>TimeWeightingUS</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ CPB Tone Assessment Full</Name>
                <Parameter>CPBToneAssessmentStatus</Parameter>
                <Parameter>CPBToneStandard</Parameter>
                <Parameter>ToneAdjustment</Parameter>
                <Parameter>ISOLowMidFrequency</Parameter>
                <Parameter>ISOMidHighFrequency</Parameter>
                <Parameter>ISOLowBandCriteria</Parameter>
                <Parameter>ISOMidBandCriteria</Parameter>
                <Parameter>ISOHighBandCriteria</Parameter>
                <Parameter>CPBToneDMStandard</Parameter>
            </ParameterGroup>
            </groups>";
            }
            return parameterGroups;
        }

        /// <summary>
        /// Retrieve info about setup parameter nodes.
        /// </summary>
        /// <param name="instrumentType">type of instrument.</param>
        /// <returns>string about setup parameter nodes.</returns>
        public static string SetupParameterNodes(InstrumentTypes instrumentType)
        {
            string parameterNodes;

            if (instrumentType == InstrumentTypes.Type2270)
            {
                parameterNodes = @"<View>
                <LocalName>GUI.LoggingCPB.SetupFullView</LocalName>
                <Node>
                    <LocalName>GUI.LoggingCPB.Input</LocalName>
                    <ParameterGroup>_INTERNAL_ Input Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.FrequencyAnalyzer.FrequencyWeightings</LocalName>
                    <ParameterGroup>_INTERNAL_ Frequency Weightings Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.FrequencyAnalyzer.BandWidth</LocalName>
                    <ParameterGroup>_INTERNAL_ BandWidth Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.LoggingCPB.Statistics</LocalName>
                    <ParameterGroup>_INTERNAL_ Statistics Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.LoggingCPB.MeasurementControl</LocalName>
                    <ParameterGroup>_INTERNAL_ Measurement Control Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.LoggingCPB.LoggedBroadBand</LocalName>
                    <ParameterGroup>_INTERNAL_ Logged Broadband Parameters</ParameterGroup>
                    <ParameterConfiguration>
                        <ParameterGroup>Logging Broadband Parameters</ParameterGroup>
                        <Parameter>BroadbandLoggingParameter1</Parameter>
                        <Parameter>BroadbandLoggingParameter2</Parameter>
                        <Parameter>BroadbandLoggingParameter3</Parameter>
                        <Parameter>BroadbandLoggingParameter4</Parameter>
                        <Parameter>BroadbandLoggingParameter5</Parameter>
                        <Parameter>BroadbandLoggingParameter6</Parameter>
                        <Parameter>BroadbandLoggingParameter7</Parameter>
                        <Parameter>BroadbandLoggingParameter8</Parameter>
                        <Parameter>BroadbandLoggingParameter9</Parameter>
                        <Parameter>BroadbandLoggingParameter10</Parameter>
                    </ParameterConfiguration>
                </Node>
                <Node>
                    <LocalName>GUI.LoggingCPB.LoggedCPB</LocalName>
                    <ParameterGroup>_INTERNAL_ Logged CPB Parameters</ParameterGroup>
                    <ParameterConfiguration>
                        <ParameterGroup>Logging CPB Parameters</ParameterGroup>
                        <Parameter>CpbLoggingParameter1</Parameter>
                        <Parameter>CpbLoggingParameter2</Parameter>
                        <Parameter>CpbLoggingParameter3</Parameter>
                    </ParameterConfiguration>
                </Node>
                <Node>
                    <LocalName>GUI.LoggingCPB.Markers</LocalName>
                    <ParameterGroup>_INTERNAL_ Markers</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.LoggingCPB.InternalLevelTrigger</LocalName>
                    <ParameterGroup>_INTERNAL_ InternalLevelTrigger Full</ParameterGroup>
                    <ParameterConfiguration>
                        <ParameterGroup>_INTERNAL_ Trigger Parameters</ParameterGroup>
                        <Parameter>BBParameter</Parameter>
                    </ParameterConfiguration>
                </Node>
                <Node>
                    <LocalName>GUI.LoggingCPB.SoundRecording</LocalName>
                    <ParameterGroup>_INTERNAL_ SoundRecording Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.LoggingCPB.Output</LocalName>
                    <ParameterGroup>_INTERNAL_ OutputSockets Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.LoggingCPB.OccHealth</LocalName>
                    <ParameterGroup>_INTERNAL_ OccupationalHealth Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.FrequencyAnalyzer.CPBToneAssessment</LocalName>
                    <ParameterGroup>_INTERNAL_ CPB Tone Assessment Full</ParameterGroup>
                 </Node>
                <LocalHelp>Help2270.LoggingSetupView</LocalHelp>
            </View>";
            }
            else
            {
                parameterNodes = @"<View>
                <LocalName>GUI.LoggingCPB.SetupFullView</LocalName>
                <Node>
                    <LocalName>GUI.LoggingCPB.Input</LocalName>
                    <ParameterGroup>_INTERNAL_ Input Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.FrequencyAnalyzer.FrequencyWeightings</LocalName>
                    <ParameterGroup>_INTERNAL_ Frequency Weightings Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.FrequencyAnalyzer.BandWidth</LocalName>
                    <ParameterGroup>_INTERNAL_ BandWidth Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.LoggingCPB.Statistics</LocalName>
                    <ParameterGroup>_INTERNAL_ Statistics Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.LoggingCPB.MeasurementControl</LocalName>
                    <ParameterGroup>_INTERNAL_ Measurement Control Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.LoggingCPB.LoggedBroadBand</LocalName>
                    <ParameterGroup>_INTERNAL_ Logged Broadband Parameters</ParameterGroup>
                    <ParameterConfiguration>
                        <ParameterGroup>Logging Broadband Parameters</ParameterGroup>
                        <Parameter>BroadbandLoggingParameter1</Parameter>
                        <Parameter>BroadbandLoggingParameter2</Parameter>
                        <Parameter>BroadbandLoggingParameter3</Parameter>
                        <Parameter>BroadbandLoggingParameter4</Parameter>
                        <Parameter>BroadbandLoggingParameter5</Parameter>
                        <Parameter>BroadbandLoggingParameter6</Parameter>
                        <Parameter>BroadbandLoggingParameter7</Parameter>
                        <Parameter>BroadbandLoggingParameter8</Parameter>
                        <Parameter>BroadbandLoggingParameter9</Parameter>
                        <Parameter>BroadbandLoggingParameter10</Parameter>
                    </ParameterConfiguration>
                </Node>
                <Node>
                    <LocalName>GUI.LoggingCPB.LoggedCPB</LocalName>
                    <ParameterGroup>_INTERNAL_ Logged CPB Parameters</ParameterGroup>
                    <ParameterConfiguration>
                        <ParameterGroup>Logging CPB Parameters</ParameterGroup>
                        <Parameter>CpbLoggingParameter1</Parameter>
                        <Parameter>CpbLoggingParameter2</Parameter>
                        <Parameter>CpbLoggingParameter3</Parameter>
                    </ParameterConfiguration>
                </Node>
                <Node>
                    <LocalName>GUI.LoggingCPB.Markers</LocalName>
                    <ParameterGroup>_INTERNAL_ Markers</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.LoggingCPB.InternalLevelTrigger</LocalName>
                    <ParameterGroup>_INTERNAL_ InternalLevelTrigger Full</ParameterGroup>
                    <ParameterConfiguration>
                        <ParameterGroup>_INTERNAL_ Trigger Parameters</ParameterGroup>
                        <Parameter>BBParameter</Parameter>
                    </ParameterConfiguration>
                </Node>
                <Node>
                    <LocalName>GUI.LoggingCPB.SoundRecording</LocalName>
                    <ParameterGroup>_INTERNAL_ SoundRecording Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.LoggingCPB.Output</LocalName>
                    <ParameterGroup>_INTERNAL_ OutputSockets Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.LoggingCPB.OccHealth</LocalName>
                    <ParameterGroup>_INTERNAL_ OccupationalHealth Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.FrequencyAnalyzer.CPBToneAssessment</LocalName>
                    <ParameterGroup>_INTERNAL_ CPB Tone Assessment Full</ParameterGroup>
                 </Node>
                <LocalHelp>Help.LoggingSetupView</LocalHelp>
            </View>";
            }
            return parameterNodes;
        }
        /// <summary>
        /// Return frontend name for this model
        /// </summary>
        public override string UsingFrontend
        {
            get
            {
                return "FrontendLogging";
            }
        }

        /// <summary>
        /// Required License defintions.
        /// </summary>
        /// <param name="instrumentType">type of instrument.</param>
        /// <returns>string array with alternative license strings.</returns>
        public static string[] DefaultRequiredLicense(InstrumentTypes instrumentType)
        {
            string[] rl = null;

            rl = new string[] {"BZ7224|BZ7225", 
                               "BZ7223", 
                               "BZ7222"};

            return rl;
        }

        /// <summary>
        /// Retrieve information about licenses needed to be part of an active template 
		/// with the ability to create, edit and save setups.
        /// </summary>
        public override string[] RequiredLicense
        {
            get
            {
                string[] rl = null;
                rl = DefaultRequiredLicense(model.InstrumentType);

                if (((SoundRecordingSetupParameterGroup)this.soundRecordingParameterGroup).Parameters["SoundRecordingMode"] != null)
                {
                    if ((SoundRecordingMode)((SoundRecordingSetupParameterGroup)this.soundRecordingParameterGroup).Parameters["SoundRecordingMode"].Value != SoundRecordingMode.Off)
                    {
                        rl = AddSoundRecording(rl);
                    }
                }

                if (cpbTAParameterGroup != null)
                {
                    if ((cpbTAParameterGroup.Parameters["CPBToneAssessmentStatus"] != null) && ((CPBToneAssessmentState)cpbTAParameterGroup.Parameters["CPBToneAssessmentStatus"].Value != CPBToneAssessmentState.Off) && (this.measurementMachine != null) && (((MeasurementMachineLoggingCPB)this.measurementMachine).ToneLicense == true))
                    {
                        rl = AddToneAssessment(rl);
                    }
                }
                return rl;
            }
        }

        #endregion model handling

        #endregion public:

		#region private/internal:
        #region model handling

        /// <summary>
        /// Load specific setup.
        /// </summary>
        /// <param name="setupFile">the set-up to load.</param>
        /// <param name="suspend">Flags if setup loading shall affect instrument running measurement.
        /// When true the instrument shall not affect measurement, shall true to only update display.</param>
        /// <param name="loadTransducer">flags if also loading transducer data.</param>
        protected override void LoadSetup(IStorageSetup setupFile, bool suspend, bool loadTransducer)
        {
            IStorageOpenSetup stream = null;

            if (setupFile == null)
            {
                throw new ArgumentNullException("SetupFile", "BasicEnvModel.LoadSetup - a setup file must be specified");
            }
            this.measurementMachine.DisconnectWindScreenParameters();
            this.measurementMachine.Stop();
            this.measurementMachine.ReInitialize(suspend);
            this.LoadingSetup = true;

            if (suspend && this.measurementsSupported)
            {
                LoadTransducerSetup(setupFile);
            }

            bool openned = false;
            try
            {
                stream = setupFile.Open(System.IO.FileAccess.Read) as IStorageOpenSetup;
                openned = true;
            }
            catch (System.Exception exc)
            {
                string info = string.Format("Could not open setup file: {0}", setupFile.FullPath);
                DebugPrint.Trace(info);
                this.measurementMachine.ConnectWindScreenParameters();   // something went wrong and measurement will not be affected, reconnect now.
                this.LoadingSetup = false;
                throw new InvalidOperationException(info, exc);
            }

            stream.AddGroup(setupParameterGroup);
            stream.AddGroup(slmParameterGroup);
            stream.AddGroup(cpbParameterGroup);
            stream.AddGroup(loggingSetupParameterGroup);
            stream.AddGroup(loggingMarkerParameterGroup);
            stream.AddGroup(loggingSlmSetupParameterGroup);
            stream.AddGroup(internalLevelTriggerSetupParameterGroup);
            stream.AddGroup(loggingCpbSetupParameterGroup);
            stream.AddGroup(inputParameterGroup);
            stream.AddGroup(inputParameterGroupCh2);
            stream.AddGroup(outputParameterGroup);
            stream.AddGroup(statisticsParameterGroup);
            stream.AddGroup(soundRecordingParameterGroup);
            stream.AddGroup(triggerInputSetupParameterGroup);
            stream.AddGroup(occHealthSetupParameterGroup);
            if (cpbTAParameterGroup != null)
            {
                stream.AddGroup(cpbTAParameterGroup);
            }
            if (loadTransducer)
            {
                stream.AddGroup(model.TransducerParameterGroup);
                stream.AddGroup(model.TransducerParameterGroupCh2);
            }
            try
            {
                DisableFrequencyLimitsParameters(this.model.SetupParameters);
                stream.ReadFromStorageSetup();
                EnableFrequencyLimitsParameters(this.model.SetupParameters);
            }
            catch (Exception exc)
            {
                string info = string.Format("Could not read set-up from file: {0}", setupFile.FullPath);
                DebugPrint.Trace(info);
                throw new InvalidOperationException(info, exc);
            }
            finally
            {
                this.LoadingSetup = false;
                if (openned)
                {
                    stream.Close();
                }

                BasicEnvModel.AdjustSesitivityUnitOutput(model.SystemParameters["PhysicalUnit"],
                                                         model.SystemParameters["TransducerNominalSensitivity"],
                                                         model.SystemParameters["CalibrationSensitivity"]);
                BasicEnvModel.AdjustSesitivityUnitOutput(model.SystemParameters["PhysicalUnit"],
                                                         model.SystemParameters["TransducerNominalSensitivity" + Model.ChannelName(TChannels.Ch2)],
                                                         model.SystemParameters["CalibrationSensitivity" + Model.ChannelName(TChannels.Ch2)]);

                this.measurementMachine.ConnectWindScreenParameters();
                measurementMachine.UpdateFullScale(TChannels.Ch1);
                measurementMachine.UpdateFullScale(TChannels.Ch2);
            }
        }

        /// <summary>
        /// Load set-up from file into the given parameter collections.
        /// </summary>
        /// <param name="setupFile">the set-up to load from.</param>
        /// <param name="systemParameters">System parameter collection for model.</param>
        /// <param name="setupParameters">Setup parameter collection for model.</param>
        protected override void LoadSetup(IStorageSetup setupFile, IParameterCollection systemParameters, IParameterCollection setupParameters)
        {
            ILocalizationManager lm = model.Localization;
            LoadSetup(lm, model.InstrumentType, setupFile, systemParameters, setupParameters);
        }

        /// <summary>
        /// Load set-up from file.
        /// </summary>
        /// <param name="lm">the localization manager used.</param>
        /// <param name="instrumentType">type of instrument.</param>
        /// <param name="setupFile">the set-up to load from.</param>
        /// <param name="systemParameters">System parameter collection for model.</param>
        /// <param name="setupParameters">Setup parameter collection for model.</param>
        public static void LoadSetup(ILocalizationManager lm, InstrumentTypes instrumentType, IStorageSetup setupFile, 
                                     IParameterCollection systemParameters, IParameterCollection setupParameters)
        {
            System.Collections.ArrayList tmpParameterGroups;
            LoadSetup(lm, instrumentType, setupFile,
                          systemParameters, setupParameters, out tmpParameterGroups);
        }

        /// <summary>
        /// Load set-up from file.
        /// </summary>
        /// <param name="lm">the localization manager used.</param>
        /// <param name="instrumentType">type of instrument.</param>
        /// <param name="setupFile">the set-up to load from.</param>
        /// <param name="systemParameters">System parameter collection for model.</param>
        /// <param name="setupParameters">Setup parameter collection for model.</param>
        /// <param name="parameterGroups">the parameter groups loaded from setup file.</param>
        public static void LoadSetup(ILocalizationManager lm, InstrumentTypes instrumentType, IStorageSetup setupFile, IParameterCollection systemParameters, IParameterCollection setupParameters, out System.Collections.ArrayList parameterGroups)
        {
            IStorageOpenSetup stream = null;
            if (setupFile == null)
            {
                throw new ArgumentNullException("setupFile", "BasicEnvModel.LoadSetup - a setup file must be specified");
            }

            bool openned = false;
            try
            {
                stream = setupFile.Open(System.IO.FileAccess.Read) as IStorageOpenSetup;
                openned = true;
            }
            catch (System.Exception exc)
            {
                string info = string.Format("Could not open setup file: {0}", setupFile.FullPath);
                DebugPrint.Trace(info);
                throw new InvalidOperationException(info, exc);
            }

            SystemSaveParameterGroup systemSaveParameterGroup = new SystemSaveParameterGroup(lm, false);
            systemSaveParameterGroup.ConnectTo(systemParameters);
            stream.AddGroup(systemSaveParameterGroup);

            SetupParameterGroup setupParameterGroup = new SetupParameterGroup(lm);
            setupParameterGroup.ConnectTo(setupParameters);
            stream.AddGroup(setupParameterGroup);

            SLMParameterGroup slmParameterGroup = new SLMParameterGroup(lm, false);
            slmParameterGroup.ConnectTo(setupParameters);
            stream.AddGroup(slmParameterGroup);

            CPBParameterGroup cpbParameterGroup = new CPBParameterGroup(lm, false);
            cpbParameterGroup.ConnectTo(setupParameters);
            stream.AddGroup(cpbParameterGroup);

            LoggingSetupParameterGroup loggingSetupParameterGroup = new LoggingSetupParameterGroup(lm);
            loggingSetupParameterGroup.ConnectTo(setupParameters);
            stream.AddGroup(loggingSetupParameterGroup);

            LoggingMarkerParameterGroup loggingMarkerParameterGroup = new LoggingMarkerParameterGroup(lm);
            loggingMarkerParameterGroup.ConnectTo(setupParameters);
            stream.AddGroup(loggingMarkerParameterGroup);

            LoggingSLMSetupParameterGroup loggingSlmSetupParameterGroup = new LoggingSLMSetupParameterGroup(lm);
            loggingSlmSetupParameterGroup.ConnectTo(setupParameters);
            stream.AddGroup(loggingSlmSetupParameterGroup);

            InternalLevelTriggerSetupParameterGroup internalLevelTriggerSetupParameterGroup = new InternalLevelTriggerSetupParameterGroup(lm, 0);
            internalLevelTriggerSetupParameterGroup.ConnectTo(setupParameters);
            stream.AddGroup(internalLevelTriggerSetupParameterGroup);

            LoggingCPBSetupParameterGroup loggingCpbSetupParameterGroup = new LoggingCPBSetupParameterGroup(lm);
            loggingCpbSetupParameterGroup.ConnectTo(setupParameters);
            stream.AddGroup(loggingCpbSetupParameterGroup);

            InputParameterGroup inputParameterGroup = new InputParameterGroup(lm, false, instrumentType, TChannels.Ch1);
            inputParameterGroup.ConnectTo(setupParameters);
            stream.AddGroup(inputParameterGroup);

            InputParameterGroup inputParameterGroupCh2 = new InputParameterGroup(lm, false, instrumentType, TChannels.Ch2);
            inputParameterGroupCh2.ConnectTo(setupParameters);
            stream.AddGroup(inputParameterGroupCh2);

            OutputParameterGroup outputParameterGroup = new OutputParameterGroup(lm, false);
            outputParameterGroup.ConnectTo(setupParameters);
            stream.AddGroup(outputParameterGroup);

            StatisticsParameterGroup statisticsParameterGroup = new StatisticsParameterGroup(lm, false);
            statisticsParameterGroup.ConnectTo(setupParameters);
            stream.AddGroup(statisticsParameterGroup);

            TransducerParameterGroup transducerParameterGroup = new TransducerParameterGroup(lm, false, instrumentType, TChannels.Ch1);
            transducerParameterGroup.ConnectTo(systemParameters);
            stream.AddGroup(transducerParameterGroup);

            TransducerParameterGroup transducerParameterGroupCh2 = new TransducerParameterGroup(lm, false, instrumentType, TChannels.Ch2);
            transducerParameterGroupCh2.ConnectTo(systemParameters);
            stream.AddGroup(transducerParameterGroupCh2);

            SoundRecordingSetupParameterGroup soundRecordingParameterGroup = new SoundRecordingSetupParameterGroup(lm, false, instrumentType);
            soundRecordingParameterGroup.ConnectTo(setupParameters);
            stream.AddGroup(soundRecordingParameterGroup);

            TriggerInputSetupParameterGroup triggerInputSetupParameterGroup = new TriggerInputSetupParameterGroup(lm);
            triggerInputSetupParameterGroup.ConnectTo(setupParameters);
            stream.AddGroup(triggerInputSetupParameterGroup);

            OccupationalHealthSetupParameterGroup occHealthSetupParameterGroup = new OccupationalHealthSetupParameterGroup(lm);
            occHealthSetupParameterGroup.ConnectTo(setupParameters);
            stream.AddGroup(occHealthSetupParameterGroup);

            CPBTAParameterGroup cpbTAParameterGroup = new CPBTAParameterGroup(lm, instrumentType);
            cpbTAParameterGroup.ConnectTo(setupParameters);
            stream.AddGroup(cpbTAParameterGroup);

            NoiseParameterGroup noiseParameterGroup = new NoiseParameterGroup(lm);
            noiseParameterGroup.ConnectTo(setupParameters);
            stream.AddGroup(noiseParameterGroup);

            parameterGroups = stream.Groups;

            try
            {
                DisableFrequencyLimitsParameters(setupParameters);
                stream.ReadFromStorageSetup();
                EnableFrequencyLimitsParameters(setupParameters);
            }
            catch (System.Exception exc)
            {
                string info = string.Format("Could not read set-up from file: {0}", setupFile.FullPath);
                DebugPrint.Trace(info);
                throw new InvalidOperationException(info, exc);
            }
            finally
            {
                if (openned)
                {
                    stream.Close();
                }

                BasicEnvModel.AdjustSesitivityUnitOutput(setupParameters["PhysicalUnit"],
                                                         systemParameters["TransducerNominalSensitivity"],
                                                         systemParameters["CalibrationSensitivity"]);
                BasicEnvModel.AdjustSesitivityUnitOutput(setupParameters["PhysicalUnit"],
                                                         systemParameters["TransducerNominalSensitivity" + Model.ChannelName(TChannels.Ch2)],
                                                         systemParameters["CalibrationSensitivity" + Model.ChannelName(TChannels.Ch2)]);
            }
            systemSaveParameterGroup.RemoveAutoLocalization();
            setupParameterGroup.RemoveAutoLocalization();
            slmParameterGroup.RemoveAutoLocalization();
            cpbParameterGroup.RemoveAutoLocalization();
            loggingSetupParameterGroup.RemoveAutoLocalization();
            loggingMarkerParameterGroup.RemoveAutoLocalization();
            loggingSlmSetupParameterGroup.RemoveAutoLocalization();
            internalLevelTriggerSetupParameterGroup.RemoveAutoLocalization();
            ((LoggingCPBSetupParameterGroup)loggingCpbSetupParameterGroup).RemoveAutoLocalization();
            inputParameterGroup.RemoveAutoLocalization();
            inputParameterGroupCh2.RemoveAutoLocalization();
            outputParameterGroup.RemoveAutoLocalization();
            statisticsParameterGroup.RemoveAutoLocalization();
            transducerParameterGroup.RemoveAutoLocalization();
            transducerParameterGroupCh2.RemoveAutoLocalization();
            soundRecordingParameterGroup.RemoveAutoLocalization();
            triggerInputSetupParameterGroup.RemoveAutoLocalization();
            occHealthSetupParameterGroup.RemoveAutoLocalization();
            cpbTAParameterGroup.RemoveAutoLocalization();
            noiseParameterGroup.RemoveAutoLocalization();
        }
        
        /// <summary>
        /// Register the template type.
        /// </summary>
        protected override void RegisterTemplateType()
		{
			templateType = TemplateModelTemplateType;
			templateTypeName = TemplateModelTemplateTypeName;
			templateTypeVersion = TemplateModelTemplateTypeVersion;
			applicationDescription = "BZ7224 Version " + model.VersionInformation["BZ7224"];
		}
		
        /// <summary>
        /// Return the name of model for this template model type.
        /// </summary>
		internal static string TemplateModelTemplateType
		{
			get
			{
				Type type = typeof(LoggingCPBModel);
				return type.FullName + ", " + type.Assembly.FullName;
			}
		}

        /// <summary>
        /// Return the template name for this template model type.
        /// </summary>
		internal static string TemplateModelTemplateTypeName
		{
			get
			{
                return "LoggingCPB";
            }
		}

        /// <summary>
        /// Return the template model type version for this template model type.
        /// </summary>
        internal static string TemplateModelTemplateTypeVersion
		{
			get
			{
				return "1.0";
			}
		}

        /// <summary>
        /// Create extra save parameters.
        /// </summary>
        /// <param name="model">the model to use.</param>
        /// <param name="parameters">the model parameter collection.</param>
        /// <param name="outputParameters">the output parameter collection to create parameter within.</param>
        public static new void CreateExtraSaveParameters(ITemplateModelSupport model, IParameterCollection parameters, IParameterCollection outputParameters)
        {
            BasicEnvModel.CreateAddGroupOutputParameter(model, outputParameters, "CPBLACZFmax-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, "CPBLACZFmax-Group", "CPBLACZFmax", OutputParameterGroupIndex.Total, 36, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.CreateAddGroupOutputParameter(model, outputParameters, "CPBLACZSmax-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, "CPBLACZSmax-Group", "CPBLACZSmax", OutputParameterGroupIndex.Total, 36, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.CreateAddGroupOutputParameter(model, outputParameters, "CPBLACZFmin-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, "CPBLACZFmin-Group", "CPBLACZFmin", OutputParameterGroupIndex.Total, 36, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.CreateAddGroupOutputParameter(model, outputParameters, "CPBLACZSmin-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, "CPBLACZSmin-Group", "CPBLACZSmin", OutputParameterGroupIndex.Total, 36, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.CreateAddGroupOutputParameter(model, outputParameters, "CPBLACZeq-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, "CPBLACZeq-Group", "CPBLACZeq", OutputParameterGroupIndex.Total, 36, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.CreateAddGroupOutputParameter(model, outputParameters, "CPBSIL-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, "CPBSIL-Group", "CPBSIL", OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.CreateAddGroupOutputParameter(model, outputParameters, "CPBPSIL-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, "CPBPSIL-Group", "CPBPSIL", OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.CreateAddGroupOutputParameter(model, outputParameters, "CPBSIL3-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, "CPBSIL3-Group", "CPBSIL3", OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.CreateAddGroupOutputParameter(model, outputParameters, "CPBTaiSIL-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, "CPBTaiSIL-Group", "CPBTaiSIL", OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            switch (model.InstrumentType)
            {
                case InstrumentTypes.Type2270:
                case InstrumentTypes.Type2250:
                case InstrumentTypes.Type2250Light:
                    BasicEnvModel.CreateAddGroupOutputParameter(model, outputParameters, "LANCPB-Group", null, null);
                    BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, 
                                                                  "LANCPB-Group", "LANCPB", 
                                                                  OutputParameterGroupIndex.Total, 
                                                                  PostProcessingCpb.noLevelCountersPlusExtras * 36, 
                                                                  ParameterDataType.Int32, null, null);
                    break;
                default:
                break;
            }
			
        }

        /// <summary>
        /// Create save parameters.
        /// </summary>
        /// <param name="model">the model to use.</param>
        /// <param name="parameters">the model parameter collection.</param>
        /// <param name="outputParameters">the output parameter collection to create parameter within.</param>
        public static new void CreateSaveParameters(ITemplateModelSupport model, IParameterCollection parameters, IParameterCollection outputParameters)
        {
            LoggingSLMModel.CreateSaveParameters(model, parameters, outputParameters);
			// extra save parameters inserted here
            CreateExtraSaveParameters(model, parameters, outputParameters);
        }

        /// <summary>
        /// Create extra no save parameters.
        /// </summary>
        /// <param name="model">the model to use.</param>
        /// <param name="parameters">the model parameter collection.</param>
        /// <param name="outputParameters">the output parameter collection to create parameter within.</param>
        public static new void CreateExtraNoSaveParameters(ITemplateModelSupport model, IParameterCollection parameters, IParameterCollection outputParameters)
        {
            BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "CPBLACZF(100ms)", 36, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "CPBLACZS(100ms)", 36, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "CPBLACZF", 36, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, "CPBLACZS", 36, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);

            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, "CPBLACZFmax-Group", "CPBLACZFmax-Profile", OutputParameterGroupIndex.Logged, 36, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, "CPBLACZSmax-Group", "CPBLACZSmax-Profile", OutputParameterGroupIndex.Logged, 36, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);
            IParameter result = BasicEnvModel.CreateAddResultOutputParameter(model, parameters, outputParameters, "CPBLACZFmax-Group", "CPBLACZFmax-Result", 36, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.AddUserObjectInfo(result, "CPBLACZFmax-Result", "LACFmax-Result", "LCZFmax-Result");
            result = BasicEnvModel.CreateAddResultOutputParameter(model, parameters, outputParameters, "CPBLACZSmax-Group", "CPBLACZSmax-Result", 36, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.AddUserObjectInfo(result, "CPBLACZSmax-Result", "LACSmax-Result", "LCZSmax-Result");
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, "CPBLACZFmin-Group", "CPBLACZFmin-Profile", OutputParameterGroupIndex.Logged, 36, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, "CPBLACZSmin-Group", "CPBLACZSmin-Profile", OutputParameterGroupIndex.Logged, 36, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);
            result = BasicEnvModel.CreateAddResultOutputParameter(model, parameters, outputParameters, "CPBLACZFmin-Group", "CPBLACZFmin-Result", 36, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.AddUserObjectInfo(result, "CPBLACZFmin-Result", "LACFmin-Result", "LCZFmin-Result");
            result = BasicEnvModel.CreateAddResultOutputParameter(model, parameters, outputParameters, "CPBLACZSmin-Group", "CPBLACZSmin-Result", 36, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.AddUserObjectInfo(result, "CPBLACZSmin-Result", "LACSmin-Result", "LCZSmin-Result");
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, "CPBLACZeq-Group", "CPBLACZeq-Profile", OutputParameterGroupIndex.Logged, 36, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);
            result = BasicEnvModel.CreateAddResultOutputParameter(model, parameters, outputParameters, "CPBLACZeq-Group", "CPBLACZeq-Result", 36, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.AddUserObjectInfo(result, "CPBLACZeq-Result", "LACeq-Result", "LCZeq-Result");
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, "CPBSIL-Group", "CPBSIL-Profile", OutputParameterGroupIndex.Logged, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);
            result = BasicEnvModel.CreateAddResultOutputParameter(model, parameters, outputParameters, "CPBSIL-Group", "CPBSIL-Result", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.AddUserObjectInfo(result, "CPBSIL-Result", null, null);
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, "CPBPSIL-Group", "CPBPSIL-Profile", OutputParameterGroupIndex.Logged, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);
            result = BasicEnvModel.CreateAddResultOutputParameter(model, parameters, outputParameters, "CPBPSIL-Group", "CPBPSIL-Result", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.AddUserObjectInfo(result, "CPBPSIL-Result", null, null);
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, "CPBSIL3-Group", "CPBSIL3-Profile", OutputParameterGroupIndex.Logged, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);
            result = BasicEnvModel.CreateAddResultOutputParameter(model, parameters, outputParameters, "CPBSIL3-Group", "CPBSIL3-Result", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.AddUserObjectInfo(result, "CPBSIL3-Result", null, null);
            BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, "CPBTaiSIL-Group", "CPBTaiSIL-Profile", OutputParameterGroupIndex.Logged, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true);
            result = BasicEnvModel.CreateAddResultOutputParameter(model, parameters, outputParameters, "CPBTaiSIL-Group", "CPBTaiSIL-Result", 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
            BasicEnvModel.AddUserObjectInfo(result, "CPBTaiSIL-Result", null, null);
            BasicEnvModel.CreateNoSaveNoiseParameters(model.Localization, parameters, outputParameters);
            switch (model.InstrumentType)
            {
                case InstrumentTypes.Type2270:
                case InstrumentTypes.Type2250:
                case InstrumentTypes.Type2250Light:
                    BasicEnvModel.CreateAddToGroupOutputParameter(model, parameters, outputParameters, 
                                                                  "LANCPB-Group", "LANCPB-Profile",
                                                                  OutputParameterGroupIndex.Logged,
                                                                  PostProcessingCpb.noLevelCountersPlusExtras * 36, 
                                                                  ParameterDataType.Int32,
                                                                  null, null, 
                                                                  true, 1);
                    break;
                default:
                break;
            }
        }

        /// <summary>
        /// Create no save parameters.
        /// </summary>
        /// <param name="model">the model to use.</param>
        /// <param name="parameters">the model parameter collection.</param>
        /// <param name="outputParameters">the output parameter collection to create parameter within.</param>
        public static new void CreateNoSaveParameters(ITemplateModelSupport model, IParameterCollection parameters, IParameterCollection outputParameters)
        {
            LoggingSLMModel.CreateNoSaveParameters(model, parameters, outputParameters);			
			// extra load parameters inserted here
            CreateExtraNoSaveParameters(model, parameters, outputParameters);
		}

        /// <summary>
        /// Exposure time for occupational health measurements has changed.
        /// </summary>
        /// <param name="sender">sender of event.</param>
        /// <param name="eventArgs">eventargs.</param>
        protected override void ExposureTimeAfterChangeHandler(object sender,
                                                               ParameterEventArgs eventArgs)
        {
            IParameter p = sender as IParameter;
            if (p == null)
            {
                return;
            }
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    this.postProcessingOccHealth.ExposureTime = (TimeSpan)p.Value;
                break;
            }
        }
        /// <summary>
        /// Reference time for occupational health measurements has changed.
        /// </summary>
        /// <param name="sender">sender of event.</param>
        /// <param name="eventArgs">eventargs.</param>
        protected override void ReferenceTimeAfterChangeHandler(object sender,
                                                               ParameterEventArgs eventArgs)
        {
            IParameter p = sender as IParameter;
            if (p == null)
            {
                return;
            }
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    this.postProcessingOccHealth.ReferenceTime = (TimeSpan)p.Value;
                break;
            }
        }

        #endregion model handling
        #endregion private/internal:
    }
}
