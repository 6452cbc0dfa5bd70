/*
 * Builds the setup and output parameter model for a light sound level meter template, plus a
 * display buffer that logs CPB spectra and speech interference levels. The SLMLightModel
 * constructor creates parameter groups and connects each one to the shared setup parameter
 * collection. It then fills save and no-save output collections, chooses a measurement machine,
 * attaches change handlers, initializes the machine and registers commands bound to it. Static
 * methods return XML strings for the setup groups and for the view nodes that refer to those
 * groups by name, with an extra trigger parameter from generation G4 on. LoggingCPBDisplayBuffer
 * is fed arrays through write-only setters, and while running its Compute copies the chosen data
 * into each MeasurementOutput, passing any other selector to the base class.
 */
using System;
using System.Collections;
using PRIROLOR.Platform.Data;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
	namespace BasicEnv
	{
		/// <summary>
		/// Template model for the light sound level meter variant. The constructor ties parameters,
		/// post-processing and commands to one measurement machine, and Dispose removes the
		/// BeforeChange handlers added for the lock parameters.
		/// </summary>
		public class SLMLightModel : SLMModel, IBasicEnvTemplateModel
		{
            /// <summary>
            /// The order is significant: groups and output parameters are created before the
            /// measurement machine is built, handlers are attached before Initialize is called, and
            /// commands are registered only after the machine is initialized.
            /// </summary>
            public SLMLightModel(ITemplateModelSupport model, bool measurementsSupported)
							: base(model, BasicEnvTemplateModel.SLMLight, measurementsSupported)
            {
				// All parameter groups below share this localization manager.
				ILocalizationManager loc = model.Localization;

                // Every group is connected to the same model.SetupParameters collection, so
                // parameters from all groups are resolved by name in one place, for example
                // "ExposureTime" and "StopMode" further down.
                setupParameterGroup = new SetupParameterGroup(loc);
				setupParameterGroup.ConnectTo(model.SetupParameters);

				slmParameterGroup = new SLMParameterGroup(loc, true);
				slmParameterGroup.ConnectTo(model.SetupParameters);

				// Two input groups are created, one for Ch1 and one for Ch2, and both connect to
				// the same setup collection.
				inputParameterGroup = new InputParameterGroup(loc, true, model.InstrumentType, TChannels.Ch1);
				inputParameterGroup.ConnectTo(model.SetupParameters);

				inputParameterGroupCh2 = new InputParameterGroup(loc, true, model.InstrumentType, TChannels.Ch2);
				inputParameterGroupCh2.ConnectTo(model.SetupParameters);

				outputParameterGroup = new OutputParameterGroup(loc, true);
				outputParameterGroup.ConnectTo(model.SetupParameters);

				statisticsParameterGroup = new StatisticsParameterGroup(loc, true);
				statisticsParameterGroup.ConnectTo(model.SetupParameters);

				soundRecordingParameterGroup = new SoundRecordingSetupParameterGroup(loc, true, model.InstrumentType);
				soundRecordingParameterGroup.ConnectTo(model.SetupParameters);

				triggerInputSetupParameterGroup = new TriggerInputSetupParameterGroup(loc);
				triggerInputSetupParameterGroup.ConnectTo(model.SetupParameters);

				occHealthSetupParameterGroup = new OccupationalHealthSetupParameterGroup(loc);
				occHealthSetupParameterGroup.ConnectTo(model.SetupParameters);

				IParameterCollection outputParameters = model.OutputParameters;

                // Both collections are built from the same outputParameters. saveParameters holds
                // values that are stored, and noSaveParameters collects values from several
                // sources, including the post-processing objects below.
                saveParameters = new ParameterCollection();
				CreateSaveParameters(model, saveParameters, outputParameters);

                noSaveParameters = new ParameterCollection();
                CreateNoSaveParameters(model, noSaveParameters, outputParameters);

                // Only generation G4 and later get the trigger input voltage parameter. This matches
                // TriggerInputType in SetupParameterGroups and the MatronSwitchCommand registered
                // below.
                if (model.SlmGeneration >= SlmGeneration.G4)
                {
                    SLMModelBase.CreateTriggerInputVoltageNoSaveParameter(model, noSaveParameters, outputParameters);
                }

				// With measurementsSupported false, a NoMeasurementMachineSLMLight is used
				// instead. Both are then treated the same way through measurementMachine.
				if (measurementsSupported)
				{
					measurementMachine = new MeasurementMachineSLMLight(model, this, outputParameters, measurementsSupported);
				}
				else
				{
					measurementMachine = new NoMeasurementMachineSLMLight(model, this, outputParameters);
				}

				// Post-processing runs on the Total output group. Its no-save parameters go into
				// the same noSaveParameters collection as above.
				postProcessing = new PostProcessing(model, false, OutputParameterGroupIndex.Total);
				postProcessing.CreateNoSaveParameters(model, noSaveParameters, outputParameters);

				// One handler serves both channels. The Ch2 parameter name is the base name with
				// Model.ChannelName(TChannels.Ch2) appended.
				outputParameters["FullScaleLevel"].AfterChange += new ParameterEventHandler(FullScaleLevelAfterChangeHandler);
				outputParameters["FullScaleLevel" + Model.ChannelName(TChannels.Ch2)].AfterChange += new ParameterEventHandler(FullScaleLevelAfterChangeHandler);

				postProcessingOccHealth = new PostProcessingOccHealth(model, false, OutputParameterGroupIndex.Total);
				postProcessingOccHealth.CreateNoSaveParameters(model, noSaveParameters, outputParameters);

				// These handlers track the occupational health setup values that appear in the
				// OccupationalHealth group of SetupParameterGroups.
				model.SetupParameters["ExposureTime"].AfterChange += new ParameterEventHandler(ExposureTimeAfterChangeHandler);
				model.SetupParameters["ReferenceTime"].AfterChange += new ParameterEventHandler(ReferenceTimeAfterChangeHandler);

				// The names are kept in a field so that Dispose can detach the handler from
				// exactly the same parameters. Both names belong to the Measurement Control group.
				lockParamNames = new string[2];
				lockParamNames[0] = "StopMode";
				lockParamNames[1] = "PresetTimespan";
				for(short i = 0; i < lockParamNames.Length; i++)
				{
					model.SetupParameters[lockParamNames[i]].BeforeChange += new ParameterBeforeChangeEventHandler(LockSetupParametersBeforeChangeHandler);
				}

				// Initialize runs only after every parameter and handler it may depend on has been
				// set up.
				measurementMachine.Initialize();

				// Eight commands are always registered, and all of them act on the same
				// measurementMachine instance.
				model.Commands.Add(new BackEraseCommand(model, measurementMachine));
				model.Commands.Add(new StartCommand(model, measurementMachine));
				model.Commands.Add(new StopCommand(model, measurementMachine));
				model.Commands.Add(new ContinueCommand(model, measurementMachine));
				model.Commands.Add(new PauseContinueCommand(model, measurementMachine));
				model.Commands.Add(new PauseCommand(model, measurementMachine));
				model.Commands.Add(new ResetCommand(model, measurementMachine));
				model.Commands.Add(new EventCommand(model, measurementMachine));

                // The G4 check here matches the one that adds the trigger input voltage parameter
                // and the one that adds TriggerInputType to the setup groups.
                if (model.SlmGeneration >= SlmGeneration.G4)
                {
                    model.Commands.Add(new MatronSwitchCommand(model, measurementMachine));
                }
            }

            /// <summary>
            /// The instance overrides pass the model's generation to the static versions. The
            /// static versions can also be called without a model.
            /// </summary>
            public override string SetupParameterGroups()
            {
                return SetupParameterGroups(model.SlmGeneration);
            }

            public override string SetupParameterNodes()
            {
                return SetupParameterNodes(model.SlmGeneration);
            }

            /// <summary>
            /// Returns one "&lt;groups&gt;" element holding six ParameterGroup entries. Their Name
            /// values must match, character for character, the ParameterGroup references in
            /// SetupParameterNodes.
            /// </summary>
            public static string SetupParameterGroups(SlmGeneration slmGeneration)
            {
                // commonGroups deliberately stops inside the open Input group. parameterGroups
                // starts with trigPar and then the closing tag, so TriggerInputType becomes the
                // last Input parameter on generation G4 and later. Before G4, trigPar is empty and the
                // group ends at WindScreenCorrection.
                string commonGroups =
                    "<ParameterGroup>" +
                        "<Name>_INTERNAL_ Frequency Weightings Full</Name>" +
                        "<Parameter>BroadBandFreqWeight</Parameter>" +
                        "<Parameter>PeakFreqWeight</Parameter>" +
                    "</ParameterGroup>" +
                    "<ParameterGroup>" +
                        "<Name>_INTERNAL_ Measurement Control Full</Name>" +
                        "<Parameter>StopMode</Parameter>" +
                        "<Parameter>PresetTimespan</Parameter>" +
                        "<Parameter>LAeqdTPeriodTime</Parameter>" +
                    "</ParameterGroup>" +
                    "<ParameterGroup>" +
                        "<Name>_INTERNAL_ Statistics Full</Name>" +
                        "<Parameter>StatisticsBase</Parameter>" +
                        "<Parameter>StatisticsPercentile1</Parameter>" +
                        "<Parameter>StatisticsPercentile2</Parameter>" +
                        "<Parameter>StatisticsPercentile3</Parameter>" +
                        "<Parameter>StatisticsPercentile4</Parameter>" +
                        "<Parameter>StatisticsPercentile5</Parameter>" +
                        "<Parameter>StatisticsPercentile6</Parameter>" +
                        "<Parameter>StatisticsPercentile7</Parameter>" +
                    "</ParameterGroup>" +
                    "<ParameterGroup>" +
                    "<Name>_INTERNAL_ Input Full</Name>" +
                        "<Parameter>TransducerId</Parameter>" +
                        "<Parameter>SoundField</Parameter>" +
                        "<Parameter>WindScreenCorrection</Parameter>";

                string trigPar = slmGeneration >= SlmGeneration.G4 ? "<Parameter>TriggerInputType</Parameter>" : "";

                string parameterGroups = trigPar +
                    "</ParameterGroup>" +
                    "<ParameterGroup>" +
                        "<Name>_INTERNAL_ SoundRecording Full</Name>" +
                        "<Parameter>SoundRecordingMode</Parameter>" +
                        "<Parameter>SoundSampleFrequency</Parameter>" +
                        "<Parameter>SoundRecordingFrequencyWeighting</Parameter>" +
                        "<Parameter>SoundRecordingAutomaticGainControl</Parameter>" +
                        "<Parameter>SoundBitsPerSample</Parameter>" +
                        "<Parameter>MaxPeakRecordingLevel</Parameter>" +
                        "<Parameter>PreRecordingTime</Parameter>" +
                        "<Parameter>PostRecordingTime</Parameter>" +
                        "<Parameter>LimitedRecordingTime</Parameter>" +
                        "<Parameter>MinimumRecordingTime</Parameter>" +
                        "<Parameter>MaximumRecordingTime</Parameter>" +
                    "</ParameterGroup>" +
                    "<ParameterGroup>" +
                        "<Name>_INTERNAL_ OccupationalHealth Full</Name>" +
                        "<Parameter>ExposureTime</Parameter>" +
                        "<Parameter>ReferenceTime</Parameter>" +
                        "<Parameter>ThresholdLevel</Parameter>" +
                        "<Parameter>CriterionLevel</Parameter>" +
                        "<Parameter>PeaksOverLevel</Parameter>" +
                        "<Parameter>ExchangeRate</Parameter>" +
                        "<Parameter>TimeWeightingUS</Parameter>" +
                    "</ParameterGroup>";

                // For G4 the result contains
                // "...WindScreenCorrection</Parameter><Parameter>TriggerInputType</Parameter></ParameterGroup>...";
                // before G4, the closing tag follows WindScreenCorrection directly.
                return "<groups>" + commonGroups + parameterGroups + "</groups>";
            }

            /// <summary>
            /// Builds one View whose six nodes each pair a localized GUI name with a group name
            /// from SetupParameterGroups. The node order (Input first) differs from the group
            /// order, and that order is the one this XML presents.
            /// </summary>
            public static string SetupParameterNodes(SlmGeneration slmGeneration)
            {
                string commonNodes = 
                    "<Node>" +
                        "<LocalName>GUI.SoundLevelmeter.Input</LocalName>" +
                        "<ParameterGroup>_INTERNAL_ Input Full</ParameterGroup>" +
                    "</Node>" +
                    "<Node>" +
                        "<LocalName>GUI.SoundLevelmeter.FrequencyWeightings</LocalName>" +
                        "<ParameterGroup>_INTERNAL_ Frequency Weightings Full</ParameterGroup>" +
                    "</Node>" +
                    "<Node>" +
                        "<LocalName>GUI.SoundLevelmeter.Statistics</LocalName>" +
                        "<ParameterGroup>_INTERNAL_ Statistics Full</ParameterGroup>" +
                    "</Node>" +
                    "<Node>" +
                        "<LocalName>GUI.SoundLevelmeter.MeasurementControl</LocalName>" +
                        "<ParameterGroup>_INTERNAL_ Measurement Control Full</ParameterGroup>" +
                    "</Node>" +
                    "<Node>" +
                        "<LocalName>GUI.SoundLevelmeter.SoundRecording</LocalName>" +
                        "<ParameterGroup>_INTERNAL_ SoundRecording Full</ParameterGroup>" +
                    "</Node>" +
                    "<Node>" +
                        "<LocalName>GUI.SoundLevelmeter.OccHealth</LocalName>" +
                        "<ParameterGroup>_INTERNAL_ OccupationalHealth Full</ParameterGroup>" +
                    "</Node>";

                // The node list is wrapped with the view's own localized name and a help key.
                return "<View>" +
                    "<LocalName>GUI.SoundLevelmeterLight.SetupFullView</LocalName>" +
                    commonNodes + 
                    "<LocalHelp>HelpLight.SlmSetupView</LocalHelp>" +
                "</View>";
            }

            /// <summary>
            /// Names the frontend this template works with, as a fixed string.
            /// </summary>
            public override string UsingFrontend
			{
				get
				{
					return "FrontendCPBLight";
				}
            }

			/// <summary>
			/// Each call creates a new one-element array holding the fixed license string, so a
			/// caller that extends the list does not alter later results.
			/// </summary>
			public static string[] DefaultRequiredLicense(InstrumentTypes instrumentType)
			{
				string[] requiredLicense = null;
				requiredLicense = new string[1];
				requiredLicense[0] = "BZ7130";

				return requiredLicense;
			}

			public override string[] RequiredLicense
			{
				get
				{
					// Starts from the default list and extends it only when sound recording is
					// active.
					string[] requiredLicense = DefaultRequiredLicense(model.InstrumentType);
                    // The lookup is checked for null before the cast. Any recording mode other
                    // than Off causes AddSoundRecording to be called.
                    if (soundRecordingParameterGroup.Parameters["SoundRecordingMode"] != null &&
					    (SoundRecordingMode)soundRecordingParameterGroup.Parameters["SoundRecordingMode"].Value != SoundRecordingMode.Off)
					{
						requiredLicense = AddSoundRecording(requiredLicense);
					}

					return requiredLicense;
				}
			}

			/// <summary>
			/// Fills in the four template identity fields. The description combines a fixed prefix
			/// with the version entry that model.VersionInformation holds under the same key.
			/// </summary>
			protected override void RegisterTemplateType()
			{
				templateType = TemplateModelTemplateType;
				templateTypeName = TemplateModelTemplateTypeName;
				templateTypeVersion = TemplateModelTemplateTypeVersion;
				applicationDescription = "BZ7130 Version " + model.VersionInformation["BZ7130"];
			}

			/// <summary>
			/// Used by RegisterTemplateType as the stored template type.
			/// </summary>
			internal static string TemplateModelTemplateType
			{
				get
				{
					// This is the assembly-qualified type name, for example
					// "PRIROLOR.BasicEnv.Application.BasicEnv.SLMLightModel, " followed by the
					// assembly's display name. It changes whenever the namespace, class name or
					// assembly identity changes.
					Type type = typeof(SLMLightModel);
					return type.FullName + ", " + type.Assembly.FullName;
				}
			}

			/// <summary>
			/// The template name and version are fixed strings, independent of the instrument and
			/// its generation.
			/// </summary>
			internal static string TemplateModelTemplateTypeName		{ get { return "SLMLight";	} }
			internal static string TemplateModelTemplateTypeVersion		{ get { return "1.0";		} }

			/// <summary>
			/// The disposed flag guards this work. Only for explicit disposal (disposing true) are
			/// the BeforeChange handlers detached, using the names in lockParamNames. Removing a
			/// newly created delegate works because delegates compare equal when they have the same
			/// target and method.
			/// </summary>
			protected override void Dispose(bool disposing)
			{
				if (!disposed)
				{
					if (disposing)
					{
						if (lockParamNames != null)
						{
							for(short i = 0; i < lockParamNames.Length; i++)
							{
								model.SetupParameters[lockParamNames[i]].BeforeChange -= new ParameterBeforeChangeEventHandler(LockSetupParametersBeforeChangeHandler);
							}
						}
					}

					// The base class always gets the call while disposed is false, including
					// during finalization.
					base.Dispose(disposing);
				}
            }
        }
    }

	namespace BasicEnv
	{
		/// <summary>
		/// A logging display buffer that adds CPB spectrum, CPB statistics and speech interference
		/// outputs to those of its base class.
		/// </summary>
		public class LoggingCPBDisplayBuffer : LoggingSLMDisplayBuffer
		{
			/// <summary>
			/// The "new" modifier hides the base enum of the same name. Compute casts
			/// mo.SignalGroup to this enum, so any value not listed here goes to base.Compute.
			/// noOfMeasurementInputSelectors is one past the highest selector, LeqSIL3 at 30.
			/// </summary>
			public new enum MeasurementInputSelector
			{
                LmaxCpb =							23,
                LminCpb =							24,
                LeqCpb  =							25,
                LeqSIL  =							26,
                LeqPSIL =							27,
                LeqTaiSIL =							28,
                StatisticsCpb =						29,
				LeqSIL3 =							30,
				noOfMeasurementInputSelectors =		31
			}

			/// <summary>
			/// Compute passes these arrays whole to SetDB100, together with mo.Signal and mo.Count.
			/// A field stays null until its setter has been called.
			/// </summary>
			private short[,]	leqCpbInput;
			private short[,]	lmaxCpbInput;
			private short[,]	lminCpbInput;
			/// <summary>
			/// Compute reads one element of these arrays at index mo.Signal.
			/// </summary>
			private short[]		leqSILInput;
			private short[]		leqPSILInput;
			private short[]		leqSIL3Input;
			private short[]		leqTaiSILInput;
			/// <summary>
			/// Compute passes the statistics counters to SetInt32 together with mo.Count.
			/// </summary>
			private int[] statisticsInputCpb;

			/// <summary>
			/// The setters are write-only and store a reference to the caller's array. Later
			/// changes the caller makes to that array are therefore seen by the next Compute.
			/// </summary>
			public short[] LeqSILInput
            {
				set
				{
					leqSILInput = value;
				}
			}
            
			public short[] LeqPSILInput
            {
				set
				{
					this.leqPSILInput = value;
				}
			}

			public short[] LeqSIL3Input
			{
				set
				{
					this.leqSIL3Input = value;
				}
			}

			public short[] LeqTaiSILInput
			{
				set
				{
					this.leqTaiSILInput = value;
				}
			}

			public short[,] LeqCpbInput
			{
				set
				{
					leqCpbInput = value;
				}
			}
            
			public short[,] LmaxCpbInput
			{
				set
				{
					lmaxCpbInput = value;
				}
			}
            
			public short[,] LminCpbInput
			{
				set
				{
					lminCpbInput = value;
				}
			}

			public int[] StatisticsInputCpb
			{
				set
				{
					this.statisticsInputCpb = value;
				}
			}

			/// <summary>
			/// Starts from the base output list (the extra argument is true) and appends ten
			/// outputs: four CPB max/min, one CPB Leq, four speech interference and one CPB
			/// statistics.
			/// </summary>
			public static ArrayList CreateMeasurementOutputs(IParameterCollection outputParameters, bool measurementsSupported)
			{
				ArrayList measurementOutputs = CreateMeasurementOutputs(outputParameters, measurementsSupported, true);

				// The Fast and Slow max outputs have the same LmaxCpb selector and differ in the
				// detector and in the 0 or 1 passed after the selector. Each spans 36 values.
				measurementOutputs.Add(new MeasurementOutput(	outputParameters, "CPBLACZFmax-Group", "CPBLACZFmax-Result",
																OutputParameterGroupIndex.Logged, (int)MeasurementInputSelector.LmaxCpb, 0, 36,
                                                                AnalysisType.CPB, DetectorType.Fast, EParameterType.maxmax, EParameterGroup.CpbLmax, EDisplayType.CPBSlow,
																"CPBLACZFmax-Result", "LACFmax-Result", "LCZFmax-Result", measurementsSupported, TChannels.Ch1));
				measurementOutputs.Add(new MeasurementOutput(	outputParameters, "CPBLACZSmax-Group", "CPBLACZSmax-Result",
																OutputParameterGroupIndex.Logged, (int)MeasurementInputSelector.LmaxCpb, 1, 36,
                                                                AnalysisType.CPB, DetectorType.Slow, EParameterType.maxmax, EParameterGroup.CpbLmax, EDisplayType.CPBSlow,
																"CPBLACZSmax-Result", "LACSmax-Result", "LCZSmax-Result", measurementsSupported, TChannels.Ch1));
				// The min outputs follow the same Fast 0 and Slow 1 pattern, using the LminCpb
				// selector.
				measurementOutputs.Add(new MeasurementOutput(	outputParameters, "CPBLACZFmin-Group", "CPBLACZFmin-Result",
																OutputParameterGroupIndex.Logged, (int)MeasurementInputSelector.LminCpb, 0, 36,
                                                                AnalysisType.CPB, DetectorType.Fast, EParameterType.minmin, EParameterGroup.CpbLmin, EDisplayType.CPBSlow,
																"CPBLACZFmin-Result", "LACFmin-Result", "LCZFmin-Result", measurementsSupported, TChannels.Ch1));
				measurementOutputs.Add(new MeasurementOutput(	outputParameters, "CPBLACZSmin-Group", "CPBLACZSmin-Result",
																OutputParameterGroupIndex.Logged, (int)MeasurementInputSelector.LminCpb, 1, 36,
                                                                AnalysisType.CPB, DetectorType.Slow, EParameterType.minmin, EParameterGroup.CpbLmin, EDisplayType.CPBSlow,
																"CPBLACZSmin-Result", "LACSmin-Result", "LCZSmin-Result", measurementsSupported, TChannels.Ch1));

				measurementOutputs.Add(new MeasurementOutput(	outputParameters, "CPBLACZeq-Group", "CPBLACZeq-Result",
																OutputParameterGroupIndex.Logged, (int)MeasurementInputSelector.LeqCpb, 0, 36,
                                                                AnalysisType.CPB, DetectorType.Leq, EParameterType.eq, EParameterGroup.Leq, EDisplayType.CPBSlow,
																"CPBLACZeq-Result", "LACeq-Result", "LCZeq-Result", measurementsSupported, TChannels.Ch1));

				// The speech interference outputs are broadband and have 0 as both signal and
				// count. Compute writes one value for each of them.
				measurementOutputs.Add(new MeasurementOutput(	outputParameters, "CPBSIL-Group", "CPBSIL-Result",
																OutputParameterGroupIndex.Logged, (int)MeasurementInputSelector.LeqSIL, 0, 0,
                                                                AnalysisType.BroadBand, DetectorType.Leq, EParameterType.eq, EParameterGroup.Special, EDisplayType.CPBSlow,
																"CPBSIL",
																measurementsSupported, TChannels.Ch1));
				measurementOutputs.Add(new MeasurementOutput(	outputParameters, "CPBPSIL-Group", "CPBPSIL-Result",
																OutputParameterGroupIndex.Logged, (int)MeasurementInputSelector.LeqPSIL, 0, 0,
                                                                AnalysisType.BroadBand, DetectorType.Leq, EParameterType.eq, EParameterGroup.Special, EDisplayType.CPBSlow,
																"CPBPSIL",
																measurementsSupported, TChannels.Ch1));
				measurementOutputs.Add(new MeasurementOutput(	outputParameters, "CPBSIL3-Group", "CPBSIL3-Result",
																OutputParameterGroupIndex.Logged, (int)MeasurementInputSelector.LeqSIL3, 0, 0,
																AnalysisType.BroadBand, DetectorType.Leq, EParameterType.eq, EParameterGroup.Special, EDisplayType.CPBSlow,
																"CPBSIL3",
																measurementsSupported, TChannels.Ch1));
				measurementOutputs.Add(new MeasurementOutput(	outputParameters, "CPBTaiSIL-Group", "CPBTaiSIL-Result",
																OutputParameterGroupIndex.Logged, (int)MeasurementInputSelector.LeqTaiSIL, 0, 0,
                                                                AnalysisType.BroadBand, DetectorType.Leq, EParameterType.eq, EParameterGroup.Special, EDisplayType.CPBSlow,
																"CPBTaiSIL",
																measurementsSupported, TChannels.Ch1));

				// This output has no result name and uses the overload without display-name
				// strings. Its count is noLevelCountersPlusExtras times 36, one block of counters
				// for each of the 36 values.
				measurementOutputs.Add(new MeasurementOutput(	outputParameters, "LANCPB-Group", null,
																OutputParameterGroupIndex.Logged, (int)MeasurementInputSelector.StatisticsCpb, 0, PostProcessingCpb.noLevelCountersPlusExtras * 36,
																AnalysisType.StatisticsCpb, DetectorType.Leq, EParameterType.N, EParameterGroup.LN, EDisplayType.CPBSlow,
																measurementsSupported, TChannels.Ch1));

				return measurementOutputs;
			}

			public LoggingCPBDisplayBuffer(IMeasurementMachine measurementMachine, ITemplateModelSupport model, FrontendBase frontend, IParameterCollection outputParameters)
					: base(measurementMachine, model, frontend, outputParameters)
			{
			}

			/// <summary>
			/// Nothing is written while the buffer is not running. Within each case, data is
			/// written only when mo.Save is true, and every write is stamped with
			/// startDateTimeZone.
			/// </summary>
			protected override void Compute(MeasurementOutput mo)
			{
				if (running)
				{
					switch((MeasurementInputSelector)mo.SignalGroup)
					{
						case MeasurementInputSelector.LeqCpb:
							if (mo.Save)
							{
								// The whole Leq spectrum array is handed over, and SetDB100 picks
								// the data using mo.Signal and mo.Count.
								mo.SetDB100(leqCpbInput, mo.Signal, mo.Count, startDateTimeZone);
							}
							break;

						case MeasurementInputSelector.LmaxCpb:
							if (mo.Save)
							{
								mo.SetDB100(lmaxCpbInput, mo.Signal, mo.Count, startDateTimeZone);
							}
							break;

						case MeasurementInputSelector.LminCpb:
							if (mo.Save)
							{
								mo.SetDB100(lminCpbInput, mo.Signal, mo.Count, startDateTimeZone);
							}
							break;

						case MeasurementInputSelector.StatisticsCpb:
							if (mo.Save)
							{
								// The statistics counters are written as 32-bit integers, without
								// a signal index.
								mo.SetInt32(statisticsInputCpb, mo.Count, startDateTimeZone);
							}
							break;

						case MeasurementInputSelector.LeqSIL:
							if (mo.Save)
							{
								// A single value is taken from the array at mo.Signal.
								mo.SetDB100(leqSILInput[mo.Signal], startDateTimeZone);
							}
							break;

						case MeasurementInputSelector.LeqPSIL:
							if (mo.Save)
							{
								mo.SetDB100(leqPSILInput[mo.Signal], startDateTimeZone);
							}
							break;

						case MeasurementInputSelector.LeqSIL3:
							if (mo.Save)
							{
								mo.SetDB100(leqSIL3Input[mo.Signal], startDateTimeZone);
							}
							break;

						case MeasurementInputSelector.LeqTaiSIL:
							if (mo.Save)
							{
								mo.SetDB100(leqTaiSILInput[mo.Signal], startDateTimeZone);
							}
							break;

						default:
							// Selectors defined by the base buffer are handled by base.Compute,
							// which is reached only while running.
							base.Compute(mo);
							break;
					}
				}
			}
        }
    }
}
