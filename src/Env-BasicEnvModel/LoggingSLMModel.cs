/*
 * Runs the broadband logging template: it owns the setup parameter groups, builds the output
 * parameters, picks a measurement machine and stores setups and projects. The constructor connects
 * every group to the model's shared setup collection. It then creates the save and no-save output
 * parameters, the machine, the post processing objects and the commands that drive the machine, in
 * that order. SaveSetup and the instance LoadSetup write and read nearly the same group list.
 * SaveToProject turns the temporary project holding the logged recordings into a project of the
 * current job.
 */
namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	using System;

	using PRIROLOR.Platform.Utility;
	using PRIROLOR.BasicEnv.Hardware;
	using PRIROLOR.BasicEnv.Storage;
	using PRIROLOR.BasicEnv.DebugTraces;

	/// <summary>
	/// LoggingSLMModel, class to handle 2250/2270 broadband logging measurements.
	/// Base of the logging CPB, light, Matron light and enhanced logging models.
	/// </summary>
	public class LoggingSLMModel : SLMModelBase, IBasicEnvTemplateModel
	{
		#region public:

		#region names of output parameters
		/// <summary>
		/// Output names come in pairs, an "X-Group" with its "X-Report" member. The CIC entries and
		/// the Lday to Lnight entries instead have a plain name, a group and an "X-Result" member.
		/// </summary>
		public const string ACZPeaksLimitGroupName = "ACZPeaksLimit-Group";
		public const string ACZPeaksLimitReportName = "ACZPeaksLimit-Report";
		public const string ACZPeaksLowerGroupName = "ACZPeaksLower-Group";
		public const string ACZPeaksLowerReportName = "ACZPeaksLower-Report";
		public const string ACZPeaksUpperGroupName = "ACZPeaksUpper-Group";
		public const string ACZPeaksUpperReportName = "ACZPeaksUpper-Report";
		public const string CPBLACZFmaxGroupName = "CPBLACZFmax-Group";
		public const string CPBLACZFmaxReportName = "CPBLACZFmax-Report";
		public const string CPBLACZFminGroupName = "CPBLACZFmin-Group";
		public const string CPBLACZFminReportName = "CPBLACZFmin-Report";
		public const string CPBLACZSmaxGroupName = "CPBLACZSmax-Group";
		public const string CPBLACZSmaxReportName = "CPBLACZSmax-Report";
		public const string CPBLACZSminGroupName = "CPBLACZSmin-Group";
		public const string CPBLACZSminReportName = "CPBLACZSmin-Report";
		public const string CPBLACZeqGroupName = "CPBLACZeq-Group";
		public const string CPBLACZeqReportName = "CPBLACZeq-Report";
		public const string DoseAFSQGroupName = "DoseAFSQ-Group";
		public const string DoseAFSQReportName = "DoseAFSQ-Report";
		public const string DoseAGroupName = "DoseA-Group";
		public const string DoseAReportName = "DoseA-Report";
		public const string EAGroupName = "EA-Group";
		public const string EAReportName = "EA-Report";
		public const string ElapsedTimeGroupName = "ElapsedTime-Group";
		public const string ElapsedTimeReportName = "ElapsedTime-Report";
		public const string FourthCICBackgroundLevelAfterGroupName = "FourthCICBackgroundLevelAfter-Group";
		public const string FourthCICBackgroundLevelAfterName = "FourthCICBackgroundLevelAfter";
		public const string FourthCICBackgroundLevelAfterResultName = "FourthCICBackgroundLevelAfter-Result";
		public const string FourthCICBackgroundLevelBeforeGroupName = "FourthCICBackgroundLevelBefore-Group";
		public const string FourthCICBackgroundLevelBeforeName = "FourthCICBackgroundLevelBefore";
		public const string FourthCICBackgroundLevelBeforeResultName = "FourthCICBackgroundLevelBefore-Result";
		public const string FourthCICDeviationFromReferenceGroupName = "FourthCICDeviationFromReference-Group";
		public const string FourthCICDeviationFromReferenceName = "FourthCICDeviationFromReference";
		public const string FourthCICDeviationFromReferenceResultName = "FourthCICDeviationFromReference-Result";
		public const string FourthCICGeneratorLevelGroupName = "FourthCICGeneratorLevel-Group";
		public const string FourthCICGeneratorLevelName = "FourthCICGeneratorLevel";
		public const string FourthCICGeneratorLevelResultName = "FourthCICGeneratorLevel-Result";
		public const string FourthCICLevelGroupName = "FourthCICLevel-Group";
		public const string FourthCICLevelName = "FourthCICLevel";
		public const string FourthCICLevelResultName = "FourthCICLevel-Result";
		public const string FourthCICMeasureLevelGroupName = "FourthCICMeasureLevel-Group";
		public const string FourthCICMeasureLevelName = "FourthCICMeasureLevel";
		public const string FourthCICMeasureLevelResultName = "FourthCICMeasureLevel-Result";
		public const string FourthCICStatusGroupName = "FourthCICStatus-Group";
		public const string FourthCICStatusName = "FourthCICStatus";
		public const string FourthCICStatusResultName = "FourthCICStatus-Result";
		public const string FourthCICTimeZoneGroupName = "FourthCICTimeZone-Group";
		public const string FourthCICTimeZoneName = "FourthCICTimeZone";
		public const string FourthCICTimeZoneResultName = "FourthCICTimeZone-Result";
		public const string HumidityAverageGroupName = "HumidityAverage-Group";
		public const string HumidityAverageReportName = "HumidityAverage-Report";
		public const string LACEGroupName = "LACE-Group";
		public const string LACEReportName = "LACE-Report";
		public const string LACFmaxGroupName = "LACFmax-Group";
		public const string LACFmaxReportName = "LACFmax-Report";
		public const string LACFminGroupName = "LACFmin-Group";
		public const string LACFminReportName = "LACFmin-Report";
		public const string LACIeqGroupName = "LACIeq-Group";
		public const string LACIeqReportName = "LACIeq-Report";
		public const string LACImaxGroupName = "LACImax-Group";
		public const string LACImaxReportName = "LACImax-Report";
		public const string LACIminGroupName = "LACImin-Group";
		public const string LACIminReportName = "LACImin-Report";
		public const string LACSmaxGroupName = "LACSmax-Group";
		public const string LACSmaxReportName = "LACSmax-Report";
		public const string LACSminGroupName = "LACSmin-Group";
		public const string LACSminReportName = "LACSmin-Report";
		public const string LACZpeakGroupName = "LACZpeak-Group";
		public const string LACZpeakReportName = "LACZpeak-Report";
		public const string LACeqGroupName = "LACeq-Group";
		public const string LACeqReportName = "LACeq-Report";
		public const string LAFSavQGroupName = "LAFSavQ-Group";
		public const string LAFSavQReportName = "LAFSavQ-Report";
		public const string LAFTeqGroupName = "LAFTeq-Group";
		public const string LAFTeqLAeqGroupName = "LAFTeq-LAeq-Group";
		public const string LAFTeqLAeqReportName = "LAFTeq-LAeq-Report";
		public const string LAFTeqReportName = "LAFTeq-Report";
		public const string LAIeqLAeqGroupName = "LAIeq-LAeq-Group";
		public const string LAIeqLAeqReportName = "LAIeq-LAeq-Report";
		public const string LANCPBGroupName = "LANCPB-Group";
		public const string LANCPBReportName = "LANCPB-Report";
		public const string LANGroupName = "LAN-Group";
		public const string LANReportName = "LAN-Report";
		public const string LCZEGroupName = "LCZE-Group";
		public const string LCZEReportName = "LCZE-Report";
		public const string LCZFmaxGroupName = "LCZFmax-Group";
		public const string LCZFmaxReportName = "LCZFmax-Report";
		public const string LCZFminGroupName = "LCZFmin-Group";
		public const string LCZFminReportName = "LCZFmin-Report";
		public const string LCZIeqGroupName = "LCZIeq-Group";
		public const string LCZIeqReportName = "LCZIeq-Report";
		public const string LCZImaxGroupName = "LCZImax-Group";
		public const string LCZImaxReportName = "LCZImax-Report";
		public const string LCZIminGroupName = "LCZImin-Group";
		public const string LCZIminReportName = "LCZImin-Report";
		public const string LCZSmaxGroupName = "LCZSmax-Group";
		public const string LCZSmaxReportName = "LCZSmax-Report";
		public const string LCZSminGroupName = "LCZSmin-Group";
		public const string LCZSminReportName = "LCZSmin-Report";
		public const string LCZeqGroupName = "LCZeq-Group";
		public const string LCZeqReportName = "LCZeq-Report";
		public const string LCeqLAeqGroupName = "LCeq-LAeq-Group";
		public const string LCeqLAeqReportName = "LCeq-LAeq-Report";
		public const string LdayGroupName = "Lday-Group";
		public const string LdayName = "Lday";
		public const string LdayResultName = "Lday-Result";
		public const string LdenGroupName = "Lden-Group";
		public const string LdenName = "Lden";
		public const string LdenResultName = "Lden-Result";
		public const string LdnGroupName = "Ldn-Group";
		public const string LdnName = "Ldn";
		public const string LdnResultName = "Ldn-Result";
		public const string LeveningGroupName = "Levening-Group";
		public const string LeveningName = "Levening";
		public const string LeveningResultName = "Levening-Result";
		public const string LnightGroupName = "Lnight-Group";
		public const string LnightName = "Lnight";
		public const string LnightResultName = "Lnight-Result";
		public const string MaxLAeqdTGroupName = "MaxLAeqdT-Group";
		public const string MaxLAeqdTReportName = "MaxLAeqdT-Report";
		public const string OLpctGroupName = "OLpct-Group";
		public const string OLpctReportName = "OLpct-Report";
		public const string PROJDoseAFSQGroupName = "PROJDoseAFSQ-Group";
		public const string PROJDoseAFSQReportName = "PROJDoseAFSQ-Report";
		public const string PROJDoseAGroupName = "PROJDoseA-Group";
		public const string PROJDoseAReportName = "PROJDoseA-Report";
		public const string PersistentOverloadGroupName = "PersistentOverload-Group";
		public const string PersistentOverloadReportName = "PersistentOverload-Report";
		public const string PressureAverageGroupName = "PressureAverage-Group";
		public const string PressureAverageReportName = "PressureAverage-Report";
		public const string RainGaugeAverageGroupName = "RainGaugeAverage-Group";
		public const string RainGaugeAverageReportName = "RainGaugeAverage-Report";
		public const string StartDateTimeGroupName = "StartDateTime-Group";
		public const string StartDateTimeReportName = "StartDateTime-Report";
		public const string StopDateTimeGroupName = "StopDateTime-Group";
		public const string StopDateTimeReportName = "StopDateTime-Report";
		public const string TACZpeakGroupName = "TACZpeak-Group";
		public const string TACZpeakReportName = "TACZpeak-Report";
		public const string TWAGroupName = "TWA-Group";
		public const string TWAReportName = "TWA-Report";
		public const string TWAvGroupName = "TWAv-Group";
		public const string TWAvReportName = "TWAv-Report";
		public const string TemperatureAverageGroupName = "TemperatureAverage-Group";
		public const string TemperatureAverageReportName = "TemperatureAverage-Report";
		public const string ThirdCICBackgroundLevelAfterGroupName = "ThirdCICBackgroundLevelAfter-Group";
		public const string ThirdCICBackgroundLevelAfterName = "ThirdCICBackgroundLevelAfter";
		public const string ThirdCICBackgroundLevelAfterResultName = "ThirdCICBackgroundLevelAfter-Result";
		public const string ThirdCICBackgroundLevelBeforeGroupName = "ThirdCICBackgroundLevelBefore-Group";
		public const string ThirdCICBackgroundLevelBeforeName = "ThirdCICBackgroundLevelBefore";
		public const string ThirdCICBackgroundLevelBeforeResultName = "ThirdCICBackgroundLevelBefore-Result";
		public const string ThirdCICDeviationFromReferenceGroupName = "ThirdCICDeviationFromReference-Group";
		public const string ThirdCICDeviationFromReferenceName = "ThirdCICDeviationFromReference";
		public const string ThirdCICDeviationFromReferenceResultName = "ThirdCICDeviationFromReference-Result";
		public const string ThirdCICGeneratorLevelGroupName = "ThirdCICGeneratorLevel-Group";
		public const string ThirdCICGeneratorLevelName = "ThirdCICGeneratorLevel";
		public const string ThirdCICGeneratorLevelResultName = "ThirdCICGeneratorLevel-Result";
		public const string ThirdCICLevelGroupName = "ThirdCICLevel-Group";
		public const string ThirdCICLevelName = "ThirdCICLevel";
		public const string ThirdCICLevelResultName = "ThirdCICLevel-Result";
		public const string ThirdCICMeasureLevelGroupName = "ThirdCICMeasureLevel-Group";
		public const string ThirdCICMeasureLevelName = "ThirdCICMeasureLevel";
		public const string ThirdCICMeasureLevelResultName = "ThirdCICMeasureLevel-Result";
		public const string ThirdCICStatusGroupName = "ThirdCICStatus-Group";
		public const string ThirdCICStatusName = "ThirdCICStatus";
		public const string ThirdCICStatusResultName = "ThirdCICStatus-Result";
		public const string ThirdCICTimeZoneGroupName = "ThirdCICTimeZone-Group";
		public const string ThirdCICTimeZoneName = "ThirdCICTimeZone";
		public const string ThirdCICTimeZoneResultName = "ThirdCICTimeZone-Result";
		public const string WindDirectionAverageGroupName = "WindDirectionAverage-Group";
		public const string WindDirectionAverageReportName = "WindDirectionAverage-Report";
		public const string WindDirectionMaxGroupName = "WindDirectionMax-Group";
		public const string WindDirectionMaxReportName = "WindDirectionMax-Report";
		public const string WindDirectionMinGroupName = "WindDirectionMin-Group";
		public const string WindDirectionMinReportName = "WindDirectionMin-Report";
		public const string WindSpeedAverageGroupName = "WindSpeedAverage-Group";
		public const string WindSpeedAverageReportName = "WindSpeedAverage-Report";
		public const string WindSpeedMaxGroupName = "WindSpeedMax-Group";
		public const string WindSpeedMaxReportName = "WindSpeedMax-Report";
		public const string WindSpeedMinGroupName = "WindSpeedMin-Group";
		public const string WindSpeedMinReportName = "WindSpeedMin-Report";

		/// <summary>
		/// Name of the marker file kept in the project folder.
		/// </summary>
		public const string MarkerFileName = "MarkerFile.dat";

		/// <summary>
		/// Names of the recordings in the project folder: the total data, the logged data, the
		/// fast (100 ms) logged data and the report (period) data of the enhanced logging.
		/// </summary>
		public const string DataName = "Data";
		/// <summary>
		/// ProjectData opens the Data, LoggingData and FastLoggingData recordings by these names,
		/// and SaveTotalParameterRecording writes into Data.
		/// </summary>
		public const string LoggingDataName = "LoggingData";
		public const string FastLoggingDataName = "FastLoggingData";
		public const string PeriodLoggingDataName = "PeriodLoggingData";

		/// <summary>
		/// Names of the UpdateFinished group and its report member.
		/// </summary>
		public static class UpdateFinished
		{
			/// <summary>
			/// CreateExtraNoSaveParameters creates this group with a Logged member, a Fast member
			/// and a Result member.
			/// </summary>
			public const string NameGroup = "UpdateFinished-Group";
			public const string NameReport = "UpdateFinished-Report";
		}

		/// <summary>
		/// Broadband groups that are logged (one "-Profile" member per logging period and one "-Result").
		/// </summary>
		internal static readonly string[] LoggedGroupNames = new string[] {
			"LAFTeq", "LACFmax", "LACSmax", "LACImax", "LCZFmax", "LCZSmax", "LCZImax",
			"LACFmin", "LACSmin", "LACImin", "LCZFmin", "LCZSmin", "LCZImin",
			"LACZpeak", "TACZpeak", "LACIeq", "LCZIeq", "LACeq", "LCZeq", "LACE", "LCZE",
			"LAIeq-LAeq", "LCeq-LAeq", "LAFTeq-LAeq", "OLpct", "LAFSavQ",
			"TWA", "TWAv", "EA", "DoseA", "DoseAFSQ", "PROJDoseA", "PROJDoseAFSQ",
			"ACZPeaksLimit", "ACZPeaksUpper", "ACZPeaksLower",
			"WindDirectionAverage", "WindDirectionMin", "WindDirectionMax",
			"WindSpeedAverage", "WindSpeedMin", "WindSpeedMax",
			"TemperatureAverage", "HumidityAverage", "PressureAverage", "RainGaugeAverage",
			"MaxLAeqdT" };

		#endregion

		#region markers

		/// <summary>
		/// Description of one marker type of the logging templates: the time history output parameter
		/// holding the markers, the setup parameter holding its name and its id in the marker file.
		/// </summary>
		public class MarkerDescription
		{
			/// <summary>
			/// Index must equal the description's position in MarkerDescriptions. The table keeps 0
			/// to 8 in order, and a new entry must follow the same rule.
			/// </summary>
			private readonly int index;
			private readonly string name;
			/// <summary>
			/// Null for the three annotation entries, which is exactly what IsAnnotation tests.
			/// </summary>
			private readonly string setupName;
			private readonly EMarkerIds id;
			private readonly EMarkerTypes type;
			private readonly PersistentDataAnnotationType annotationType;

			/// <summary>
			/// Internal, so descriptions can only be made inside this assembly, as the fixed table
			/// below does.
			/// </summary>
			internal MarkerDescription(int index, string name, string setupName, EMarkerIds id, EMarkerTypes type, PersistentDataAnnotationType annotationType)
			{
				this.index = index;
				this.name = name;
				this.setupName = setupName;
				this.id = id;
				this.type = type;
				this.annotationType = annotationType;
			}

			/// <summary>Position in MarkerDescriptions.</summary>
			public int Index { get { return index; } }
			/// <summary>Name of the output (time history) parameter.</summary>
			public string Name { get { return name; } }
			/// <summary>Name of the setup parameter holding the marker name (null for annotations).</summary>
			public string SetupName { get { return setupName; } }
			/// <summary>Id used in the marker file.</summary>
			public EMarkerIds Id { get { return id; } }
			/// <summary>Kind of marker.</summary>
			public EMarkerTypes Type { get { return type; } }
			/// <summary>Annotation kept with the marker, None if no annotation.</summary>
			public PersistentDataAnnotationType AnnotationType { get { return annotationType; } }
			/// <summary>True for annotation markers, which have no setup name.</summary>
			public bool IsAnnotation { get { return setupName == null; } }
		}

		/// <summary>
		/// The marker types of the logging templates.
		/// </summary>
		public static readonly MarkerDescription[] MarkerDescriptions = new MarkerDescription[] {
			new MarkerDescription(0, "Marker1", LoggingMarkerParameterGroup.Marker1Name, EMarkerIds.ExcludeId, EMarkerTypes.Exclude, PersistentDataAnnotationType.None),
			new MarkerDescription(1, "Marker2", LoggingMarkerParameterGroup.Marker2Name, EMarkerIds.EventId, EMarkerTypes.Event, PersistentDataAnnotationType.None),
			new MarkerDescription(2, "Marker3", LoggingMarkerParameterGroup.Marker3Name, EMarkerIds.Marker3Id, EMarkerTypes.UserDefined, PersistentDataAnnotationType.None),
			new MarkerDescription(3, "Marker4", LoggingMarkerParameterGroup.Marker4Name, EMarkerIds.Marker4Id, EMarkerTypes.UserDefined, PersistentDataAnnotationType.None),
			new MarkerDescription(4, "Marker5", LoggingMarkerParameterGroup.Marker5Name, EMarkerIds.Marker5Id, EMarkerTypes.UserDefined, PersistentDataAnnotationType.None),
			new MarkerDescription(5, "Marker6", LoggingMarkerParameterGroup.Marker6Name, EMarkerIds.SoundId, EMarkerTypes.SoundRecording, PersistentDataAnnotationType.SoundRec),
			new MarkerDescription(6, "VoiceAnnotation", null, EMarkerIds.VoiceId, EMarkerTypes.Annotation, PersistentDataAnnotationType.Sound),
			new MarkerDescription(7, "TextAnnotation", null, EMarkerIds.TextId, EMarkerTypes.Annotation, PersistentDataAnnotationType.Text),
			new MarkerDescription(8, "ImageAnnotation", null, EMarkerIds.ImageId, EMarkerTypes.Annotation, PersistentDataAnnotationType.Image)
		};

		/// <summary>
		/// Number of marker types.
		/// </summary>
		public static int NbrMarkerDescriptions
		{
			// 9 with the table as written: six markers and three annotations.
			get { return MarkerDescriptions.Length; }
		}

		/// <summary>
		/// Find the marker description by the name of its output parameter, null if none.
		/// </summary>
		public static MarkerDescription MarkerDescriptionByName(string name)
		{
			// A linear search that returns the first match; the output names in the table are all
			// distinct. A null name never matches, because every Name in the table is set.
			foreach (MarkerDescription description in MarkerDescriptions)
			{
				if (description.Name == name)
				{
					return description;
				}
			}
			return null;
		}

		/// <summary>
		/// Find the marker description by the name of its setup parameter, null if none.
		/// </summary>
		public static MarkerDescription MarkerDescriptionBySetupName(string setupName)
		{
			foreach (MarkerDescription description in MarkerDescriptions)
			{
				// The null test keeps annotations out: without it, a null setupName would match
				// VoiceAnnotation, the first entry with no setup name.
				if (description.SetupName != null && description.SetupName == setupName)
				{
					return description;
				}
			}
			return null;
		}

		/// <summary>
		/// Find the marker description by its marker file id, null if none.
		/// </summary>
		public static MarkerDescription MarkerDescriptionById(int id)
		{
			foreach (MarkerDescription description in MarkerDescriptions)
			{
				// Compares the enum as an int, so a raw id read from the marker file can be passed
				// straight in; an id not in the table gives null.
				if ((int)description.Id == id)
				{
					return description;
				}
			}
			return null;
		}

		#endregion

		/// <summary>
		/// Logging setup parameter group.
		/// </summary>
		protected LoggingSetupParameterGroup loggingSetupParameterGroup;
		/// <summary>
		/// Logging setup parameters that are not saved.
		/// </summary>
		protected LoggingSetupNoSaveParameterGroup loggingSetupNoSaveParameterGroup;
		/// <summary>
		/// Marker names.
		/// </summary>
		protected LoggingMarkerParameterGroup loggingMarkerParameterGroup;
		/// <summary>
		/// Logging SLM setup parameter group.
		/// </summary>
		protected LoggingSLMSetupParameterGroup loggingSlmSetupParameterGroup;
		/// <summary>
		/// Internal level trigger setup parameter group.
		/// </summary>
		protected InternalLevelTriggerSetupParameterGroup internalLevelTriggerSetupParameterGroup;
		/// <summary>
		/// Post processing of the logged data.
		/// </summary>
		protected PostProcessing loggingPostProcessing;

		#region construction etc.:

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="model">the model.</param>
		/// <param name="measurementsSupported">flags if measurements are supported, meaning that instrument
		/// has no licencing for frontend.
		/// If false postprocessing is only supported if an existing project file is loaded from disk.</param>
		public LoggingSLMModel(ITemplateModelSupport model, bool measurementsSupported) :
			base(model, BasicEnvTemplateModel.LoggingSLM, measurementsSupported)
		{
			// Every group is created and connected to the model's setup collection before any
			// output parameter exists. The internal level trigger uses index 0, which gives the
			// plain names that the setup view lists.
			ILocalizationManager lm = model.Localization;
			setupParameterGroup = new SetupParameterGroup(lm);
			setupParameterGroup.ConnectTo(this.model.SetupParameters);

			// The live model passes true to these group constructors; the static LoadSetup passes
			// false for its throwaway groups.
			slmParameterGroup = new SLMParameterGroup(lm, true);
			slmParameterGroup.ConnectTo(this.model.SetupParameters);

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

			// There is one input group per channel, and both connect to the same setup collection.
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

			// The timing covers parameter creation, machine creation and command registration, up
			// to the End call.
			ModelPerformance.Start(ModelPerformanceType.LoggingSLMModelCreate);

			IParameterCollection outputParameters = model.OutputParameters;
			// Save parameters are created before the machine, which receives the output collection
			// they have just been added to.
			this.saveParameters = new ParameterCollection();
			CreateSaveParameters(model, saveParameters, outputParameters);

			noSaveParameters = new ParameterCollection();
			CreateNoSaveParameters(model, noSaveParameters, outputParameters);

			// Calls this class's hiding version, which creates the trigger input voltage group
			// with its total and result.
			CreateTriggerInputVoltageNoSaveParameter(model, noSaveParameters, outputParameters);

			if (measurementsSupported)
			{
				// measurementsSupported picks between the measuring machine and
				// NoMeasurementMachineLoggingSLM; all later code reaches either one through
				// measurementMachine.
				measurementMachine = new MeasurementMachineLoggingSLM(model, this, outputParameters, measurementsSupported);
			}
			else
			{
				measurementMachine = new NoMeasurementMachineLoggingSLM(model, this, outputParameters);
			}
			// One post processing object works over the Total group index and one over Logged, and
			// each adds its own no-save parameters.
			postProcessing = new PostProcessing(model, true, OutputParameterGroupIndex.Total);
			loggingPostProcessing = new PostProcessing(model, true, OutputParameterGroupIndex.Logged);
			postProcessing.CreateNoSaveParameters(model, noSaveParameters, outputParameters);
			loggingPostProcessing.CreateNoSaveParameters(model, noSaveParameters, outputParameters);

			// Both channels' full scale levels share one handler; the Ch2 name is the Ch1 name
			// plus Model.ChannelName(TChannels.Ch2). Dispose removes both.
			outputParameters["FullScaleLevel"].AfterChange += new ParameterEventHandler(FullScaleLevelAfterChangeHandler);
			outputParameters["FullScaleLevel" + Model.ChannelName(TChannels.Ch2)].AfterChange += new ParameterEventHandler(FullScaleLevelAfterChangeHandler);

			// Created before the exposure and reference time handlers are attached, since those
			// handlers write into it.
			postProcessingOccHealth = new PostProcessingOccHealth(model, true, OutputParameterGroupIndex.Total);
			postProcessingOccHealth.CreateNoSaveParameters(model, noSaveParameters, outputParameters);
			model.SetupParameters["ExposureTime"].AfterChange += new ParameterEventHandler(ExposureTimeAfterChangeHandler);
			model.SetupParameters["ReferenceTime"].AfterChange += new ParameterEventHandler(ReferenceTimeAfterChangeHandler);

			// Initialize runs once all parameters and handlers exist and before any command can
			// reach the machine.
			measurementMachine.Initialize();

			// All commands share the one machine created above.
			model.Commands.Add(new StartCommand(model, measurementMachine));
			model.Commands.Add(new StopCommand(model, measurementMachine));
			model.Commands.Add(new ContinueCommand(model, measurementMachine));
			model.Commands.Add(new PauseContinueCommand(model, measurementMachine));
			model.Commands.Add(new PauseCommand(model, measurementMachine));
			model.Commands.Add(new ResetCommand(model, measurementMachine));
			model.Commands.Add(new BackEraseCommand(model, measurementMachine));
			model.Commands.Add(new EventCommand(model, measurementMachine));
			model.Commands.Add(new SoundDragSelectCommand(model, measurementMachine));
			model.Commands.Add(new NextMarkerCommand(model, measurementMachine));
			model.Commands.Add(new PreviousMarkerCommand(model, measurementMachine));
			model.Commands.Add(new MatronSwitchCommand(model, measurementMachine));
			UseWatchDog = true;

			ModelPerformance.End(ModelPerformanceType.LoggingSLMModelCreate);
		}

		/// <summary>
		/// Constructor used by the derived logging models (they create their own groups and machine).
		/// </summary>
		/// <param name="model">the model.</param>
		/// <param name="templateModelType">the template model type.</param>
		/// <param name="measurementsSupported">flags if measurements are supported.</param>
		internal LoggingSLMModel(ITemplateModelSupport model, BasicEnvTemplateModel templateModelType, bool measurementsSupported)
			: base(model, templateModelType, measurementsSupported)
		{
		}

		/// <summary>
		/// Post processing of the logged data.
		/// </summary>
		public override PostProcessing LoggingPostProcessing
		{
			// A derived model built through the internal constructor must assign
			// loggingPostProcessing itself, or this returns null.
			get { return loggingPostProcessing; }
		}

		#endregion construction etc.

		#region Disposal

		/// <summary>
		/// Dispose method.
		/// </summary>
		/// <param name="disposing">true if also managed resources should be disposed.</param>
		protected override void Dispose(bool disposing)
		{
			// The whole body runs only while disposed is still false, so a second Dispose does
			// nothing here.
			if (!disposed)
			{
				if (disposing)
				{
					// The machine is disposed only if it implements IDisposable, and the reference
					// is cleared either way.
					if (measurementMachine is IDisposable)
					{
						((IDisposable)measurementMachine).Dispose();
					}
					measurementMachine = null;

					// Only the Ch1 lookup is null-checked. Removing a newly created delegate works
					// because delegates compare equal by target and method.
					IParameter fullScale = model.OutputParameters["FullScaleLevel"];
					if (fullScale != null)
					{
						fullScale.AfterChange -= new ParameterEventHandler(FullScaleLevelAfterChangeHandler);
						model.OutputParameters["FullScaleLevel" + Model.ChannelName(TChannels.Ch2)].AfterChange -= new ParameterEventHandler(FullScaleLevelAfterChangeHandler);
					}
					model.SetupParameters["ExposureTime"].AfterChange -= new ParameterEventHandler(ExposureTimeAfterChangeHandler);
					model.SetupParameters["ReferenceTime"].AfterChange -= new ParameterEventHandler(ReferenceTimeAfterChangeHandler);

					// Each post processing object is disposed and its field cleared, so these
					// blocks are skipped if reached again.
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
					DisposeParameterGroup(loggingSetupParameterGroup);
					loggingSetupParameterGroup = null;
					DisposeParameterGroup(loggingSetupNoSaveParameterGroup);
					loggingSetupNoSaveParameterGroup = null;
					DisposeParameterGroup(loggingMarkerParameterGroup);
					loggingMarkerParameterGroup = null;
					DisposeParameterGroup(loggingSlmSetupParameterGroup);
					loggingSlmSetupParameterGroup = null;
					DisposeParameterGroup(internalLevelTriggerSetupParameterGroup);
					internalLevelTriggerSetupParameterGroup = null;
				}
				// Base cleanup runs on both the disposing path and the finalizer path.
				base.Dispose(disposing);
			}
		}

		#endregion Disposal

		#region model handling

		/// <summary>
		/// Save the current set-up.
		/// </summary>
		/// <param name="storageFolder">Storage folder to use for the setup.</param>
		/// <param name="saveTemplate">true to save a template (transducers are not saved).</param>
		public override void SaveSetup(IStorageFolder storageFolder, bool saveTemplate)
		{
			IStorageSetup setupFile = null;
			IStorageOpenSetup stream = null;
			try
			{
				// An existing setup of the same name is deleted first, with its sub-nodes. An
				// IOException from the delete is swallowed and CreateSetup is still tried.
				setupFile = storageFolder.GetSetup(SetupName);
				if (setupFile != null)
				{
					try
					{
						setupFile.Delete(true); // also delete any sub-nodes
					}
					catch (System.IO.IOException)
					{
					}
				}

				setupFile = storageFolder.CreateSetup(SetupName);
				// If CreateBegin does not return an IStorageOpenSetup, stream is null and the
				// first AddGroup throws; the catch below wraps that.
				stream = setupFile.CreateBegin() as IStorageOpenSetup;

				// The instance LoadSetup lists the same groups in the same order without this
				// system save group, which only the static LoadSetup reads.
				stream.AddGroup(model.SystemSaveParameterGroup);
				stream.AddGroup(setupParameterGroup);
				stream.AddGroup(slmParameterGroup);
				stream.AddGroup(loggingSetupParameterGroup);
				stream.AddGroup(loggingMarkerParameterGroup);
				stream.AddGroup(loggingSlmSetupParameterGroup);
				stream.AddGroup(internalLevelTriggerSetupParameterGroup);
				stream.AddGroup(inputParameterGroup);
				stream.AddGroup(inputParameterGroupCh2);
				stream.AddGroup(outputParameterGroup);
				stream.AddGroup(statisticsParameterGroup);
				// Templates leave out both transducer groups; project setups include them.
				if (!saveTemplate)
				{
					stream.AddGroup(model.TransducerParameterGroup);
					stream.AddGroup(model.TransducerParameterGroupCh2);
				}
				stream.AddGroup(soundRecordingParameterGroup);
				stream.AddGroup(triggerInputSetupParameterGroup);
				stream.AddGroup(occHealthSetupParameterGroup);

				// CreateEnd closes the group list before the data is written.
				stream.CreateEnd();
				stream.WriteToStorageSetup();
			}
			catch (Exception exc)
			{
				// Any failure is rethrown as InvalidOperationException naming the file, or
				// SetupName when the setup was never obtained.
				string info = string.Format("Could not write set-up to file: {0}", setupFile != null ? setupFile.FullPath : SetupName);
				DebugPrint.Trace(info);
				throw new InvalidOperationException(info, exc);
			}
			finally
			{
				if (stream != null)
				{
					// The stream is closed whether or not writing succeeded.
					stream.Close();
				}
				stream = null;
				setupFile = null;
			}
		}

		/// <summary>
		/// Saves the total results to the data recording of the temporary project that holds the
		/// logging recordings: the save parameters that are neither a time history (the profiles and
		/// markers, kept in the logging recordings and the marker file) nor the result of a logged
		/// period.
		/// </summary>
		public override void SaveTotalParameterRecording()
		{
			// Time histories are left out by type. Names ending in ResultNameSuffix are left out
			// by the name test, even when they are not time histories.
			IParameterCollection totalParameters = new ParameterCollection();
			for (int i = 0; i < saveParameters.Count; i++)
			{
				if (!(saveParameters[i] is IParameterTimeHistory) && !saveParameters[i].Name.EndsWith(ResultNameSuffix))
				{
					totalParameters.Add(saveParameters[i]);
				}
			}
			IStorageFolder storageFolder = model.TemporaryProject.StorageFolder;
			// The Data recording is reused if present and created otherwise.
			IStorageRecording recording = storageFolder.GetRecording(DataName);
			if (recording == null)
			{
				recording = storageFolder.CreateRecording(DataName);
			}
			using (ParameterRecording parameterRecording = new ParameterRecording(model, false, recording, totalParameters))
			{
				// Writes the filtered parameters once; the using block disposes the writer
				// afterwards.
				parameterRecording.Write(null);
			}
		}

		/// <summary>
		/// Saves the measurement: the temporary project that holds the logging recordings becomes
		/// the project of the job, with the setup.
		/// </summary>
		public override bool SaveToProject(bool shutdown, out bool moveAnnotations)
		{
			// moveAnnotations is true on every path.
			moveAnnotations = true;
			// When the machine cannot store and a project exists, that project only gets its setup
			// and model saved again and is marked clean. With no project, the user gets NoFunction
			// feedback, except during shutdown, and false is returned.
			if (measurementMachine.CantStore)
			{
				if (model.CurrentProject != null)
				{
					SaveSetup(model.CurrentProject.StorageFolder, false);
					model.SaveModelToProject();
					model.SystemParameters[SystemParameterGroup.ProjectDirtyName].SetValue(false);
					return true;
				}
				if (!shutdown)
				{
					measurementMachine.GUIFeedBack(FeedBack.NoFunction);
				}
				return false;
			}

			ModelPerformance.Start(ModelPerformanceType.ModelSaveProject);
			// Store runs before the job and the temporary project are checked, so a missing job
			// throws after the machine has already stored.
			measurementMachine.Store();
			IPersistentDataJob job = model.CurrentJob;
			IPersistentDataProject temporaryProject = model.TemporaryProject;
			if (job == null || temporaryProject == null)
			{
				throw new InvalidOperationException("LoggingSLMModel.SaveToProject - no current job or no logged data");
			}
			// The recordings are written completely and closed before their folder moves into the job.
			SaveTotalParameterRecording();
			((MeasurementMachineLoggingSLM)measurementMachine).CloseRecordings();
			// The temporary project is moved under the name held in the ProjectName system
			// parameter.
			string projectName = model.SystemParameters[SystemParameterGroup.ProjectNameName].ValueString;
			IPersistentDataProject existingProject = job.GetProject(projectName);
			// An invalid project of the same name is deleted first; a valid one is left for
			// MoveTo.
			if (existingProject != null && !existingProject.IsValid)
			{
				existingProject.Delete();
			}
			IPersistentDataProject project = (IPersistentDataProject)temporaryProject.MoveTo(job, projectName);
			// The moved project becomes current before the setup, the GPS annotation and the model
			// are saved into its folder.
			model.CurrentProject = project;
			SaveSetup(project.StorageFolder, false);
			SaveGpsAnnotation(project);
			model.SaveModelToProject();
			model.SystemParameters[SystemParameterGroup.ProjectDirtyName].SetValue(false);
			// DataStored and currentProjectIsSaved are set only at the end of a successful save.
			measurementMachine.DataStored();
			currentProjectIsSaved = true;
			ModelPerformance.End(ModelPerformanceType.ModelSaveProject);
			return true;
		}

		/// <summary>
		/// Saves the setup into the template, without the transducer groups.
		/// </summary>
		public override bool SaveToTemplate(IPersistentDataTemplate template)
		{
			// A null template is an error; passing saveTemplate true keeps the transducer groups
			// out of the template.
			if (template == null)
			{
				throw new InvalidOperationException("LoggingSLMModel.SaveToTemplate - no template specified");
			}
			SaveSetup(template.StorageFolder, true);
			return true;
		}

		/// <summary>
		/// Adds the UI file of the current template to the temporary project, so the logged
		/// project opens with the views it was measured with.
		/// </summary>
		public override bool AddUITemplateToTemporaryProject()
		{
			IPersistentDataTemplate template = model.CurrentTemplate;
			IStorageFolder projectStorage = model.TemporaryProject.StorageFolder;
			// Nothing is copied, and false is returned, when there is no current template or the
			// temporary project already holds a file with the UI file's name.
			if (template == null || projectStorage.GetFile(template.UI.Name) != null)
			{
				return false;
			}
			template.UI.CopyTo(projectStorage);
			return true;
		}

		/// <summary>
		/// The data sets of the current project: the total data, the logged and the fast logged
		/// recordings and the marker file.
		/// </summary>
		public override IProjectData[] ProjectData
		{
			get
			{
				// A current project is required. Missing recordings or a missing marker file are
				// passed on as null entries, since the Get calls return null when the item is
				// absent.
				IPersistentDataProject project = model.CurrentProject;
				if (project == null)
				{
					throw new InvalidOperationException("LoggingSLMModel.Project - cannot retrieve data sets - no current project");
				}

				IStorageFolder storage = project.StorageFolder;
				IStorageSetup storageSetup = storage.GetSetup(SetupName);
				IStorageRecording storageDataRecording = storage.GetRecording(DataName);
				IStorageRecording[] storageRecordings = new IStorageRecording[] {
					storageDataRecording,
					storage.GetRecording(LoggingDataName),
					storage.GetRecording(FastLoggingDataName)
				};
				IStorageFile storageMarkers = storage.GetFile(MarkerFileName);
				// A single data set: the project's template type name, the Data recording as the
				// main recording, the three recordings as its list, the setup and the marker file.
				return new IProjectData[] { new ProjectData2(project.TemplateTypeName, storageDataRecording, storageSetup, storageRecordings, storageMarkers) };
			}
		}

		/// <summary>
		/// Retrieve info about setup parameter group.
		/// </summary>
		public override string SetupParameterGroups()
		{
			return SetupParameterGroups(model.InstrumentType);
		}

		/// <summary>
		/// Retrieve info about setup parameter nodes.
		/// </summary>
		public override string SetupParameterNodes()
		{
			return SetupParameterNodes(model.InstrumentType);
		}

		/// <summary>
		/// Retrieve info about setup parameter group.
		/// </summary>
		/// <param name="instrumentType">type of instrument.</param>
		public static string SetupParameterGroups(InstrumentTypes instrumentType)
		{
			// Each ParameterGroup Name here is referenced by a Node in SetupParameterNodes. Each
			// Parameter must be the name of a setup parameter, e.g. ILTrigger and StartLevel from
			// the index 0 trigger group. The text is the same for every instrumentType.
			return @"<groups>        
            <ParameterGroup>
                <Name>_INTERNAL_ Input Full</Name>
                <Parameter>_HEADLINE_Input</Parameter>
                <Parameter>ChannelUsed</Parameter>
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
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ Statistics Full</Name>
                <Parameter>StatisticsBase</Parameter>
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
            </groups>";
		}

		/// <summary>
		/// Retrieve info about setup parameter nodes.
		/// </summary>
		/// <param name="instrumentType">type of instrument.</param>
		public static string SetupParameterNodes(InstrumentTypes instrumentType)
		{
			// Every ParameterGroup named in a Node must exist under that exact name in
			// SetupParameterGroups. The BBParameter configuration draws its choices from the
			// _INTERNAL_ Trigger Parameters group.
			return @"<View>
                <LocalName>GUI.LoggingSLM.SetupFullView</LocalName>
                <Node>
                    <LocalName>GUI.LoggingSLM.Input</LocalName>
                    <ParameterGroup>_INTERNAL_ Input Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.LoggingSLM.FrequencyWeightings</LocalName>
                    <ParameterGroup>_INTERNAL_ Frequency Weightings Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.LoggingSLM.Statistics</LocalName>
                    <ParameterGroup>_INTERNAL_ Statistics Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.LoggingSLM.MeasurementControl</LocalName>
                    <ParameterGroup>_INTERNAL_ Measurement Control Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.LoggingSLM.LoggedBroadBand</LocalName>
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
                    <LocalName>GUI.LoggingSLM.Markers</LocalName>
                    <ParameterGroup>_INTERNAL_ Markers</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.LoggingSLM.InternalLevelTrigger</LocalName>
                    <ParameterGroup>_INTERNAL_ InternalLevelTrigger Full</ParameterGroup>
                    <ParameterConfiguration>
                        <ParameterGroup>_INTERNAL_ Trigger Parameters</ParameterGroup>
                        <Parameter>BBParameter</Parameter>
                    </ParameterConfiguration>
                </Node>
                <Node>
                    <LocalName>GUI.LoggingSLM.SoundRecording</LocalName>
                    <ParameterGroup>_INTERNAL_ SoundRecording Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.LoggingSLM.Output</LocalName>
                    <ParameterGroup>_INTERNAL_ OutputSockets Full</ParameterGroup>
                </Node>
                <Node>
                    <LocalName>GUI.LoggingSLM.OccHealth</LocalName>
                    <ParameterGroup>_INTERNAL_ OccupationalHealth Full</ParameterGroup>
                </Node>
                <LocalHelp>Help2270.LoggingSetupView</LocalHelp>
            </View>";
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
			// Returns a new array on every call, so RequiredLicense can extend the result without
			// touching a shared copy; instrumentType does not change it.
			return new string[] { "BZ7224|BZ7225", "BZ7222" };
		}

		/// <summary>
		/// Licenses needed by the template with its current setup.
		/// </summary>
		public override string[] RequiredLicense
		{
			get
			{
				string[] rl = DefaultRequiredLicense(model.InstrumentType);
				IParameter mode = this.soundRecordingParameterGroup.Parameters["SoundRecordingMode"];
				// When SoundRecordingMode is missing or Off, no sound recording license is added.
				if (mode != null && (SoundRecordingMode)mode.Value != SoundRecordingMode.Off)
				{
					rl = AddSoundRecording(rl);
				}
				return rl;
			}
		}

		#endregion model handling

		#endregion public:

		#region private/internal:

		/// <summary>
		/// Load specific setup.
		/// </summary>
		/// <param name="setupFile">the set-up to load.</param>
		/// <param name="suspend">true when a running measurement shall not be affected.</param>
		/// <param name="loadTransducer">flags if also loading transducer data.</param>
		protected override void LoadSetup(IStorageSetup setupFile, bool suspend, bool loadTransducer)
		{
			IStorageOpenSetup stream = null;

			// The null check comes before the machine is stopped, so a null file leaves the
			// measurement untouched.
			if (setupFile == null)
			{
				throw new ArgumentNullException("SetupFile", "BasicEnvModel.LoadSetup - a setup file must be specified");
			}
			// The wind screen parameters are disconnected and the machine is stopped and
			// reinitialized before any value changes. LoadingSetup then stays true until the
			// finally block.
			this.measurementMachine.DisconnectWindScreenParameters();
			this.measurementMachine.Stop();
			this.measurementMachine.ReInitialize(suspend);
			this.LoadingSetup = true;

			// Transducer data is loaded first only when a running measurement is to be kept and
			// measurements are supported.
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
				// On an open failure the finally block below is never reached, so the wind screen
				// link and LoadingSetup are restored here before rethrowing.
				string info = string.Format("Could not open setup file: {0}", setupFile.FullPath);
				DebugPrint.Trace(info);
				this.measurementMachine.ConnectWindScreenParameters();
				this.LoadingSetup = false;
				throw new InvalidOperationException(info, exc);
			}

			// These are the groups SaveSetup writes, in the same order, without the system save
			// group; the transducer groups are added only when loadTransducer is set.
			stream.AddGroup(setupParameterGroup);
			stream.AddGroup(slmParameterGroup);
			stream.AddGroup(loggingSetupParameterGroup);
			stream.AddGroup(loggingMarkerParameterGroup);
			stream.AddGroup(loggingSlmSetupParameterGroup);
			stream.AddGroup(internalLevelTriggerSetupParameterGroup);
			stream.AddGroup(inputParameterGroup);
			stream.AddGroup(inputParameterGroupCh2);
			stream.AddGroup(outputParameterGroup);
			stream.AddGroup(statisticsParameterGroup);
			stream.AddGroup(soundRecordingParameterGroup);
			stream.AddGroup(triggerInputSetupParameterGroup);
			stream.AddGroup(occHealthSetupParameterGroup);
			if (loadTransducer)
			{
				stream.AddGroup(model.TransducerParameterGroup);
				stream.AddGroup(model.TransducerParameterGroupCh2);
			}
			try
			{
				stream.ReadFromStorageSetup();
			}
			catch (Exception exc)
			{
				string info = string.Format("Could not read set-up from file: {0}", setupFile.FullPath);
				DebugPrint.Trace(info);
				throw new InvalidOperationException(info, exc);
			}
			finally
			{
				// Runs after success and failure alike. It clears LoadingSetup, closes the stream
				// and fits the sensitivity output units of both channels to the physical unit. It
				// then reconnects the wind screen parameters and recomputes full scale for both
				// channels.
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
		protected override void LoadSetup(IStorageSetup setupFile, IParameterCollection systemParameters, IParameterCollection setupParameters)
		{
			// Passes the model's localization and instrument type to the static version.
			LoadSetup(model.Localization, model.InstrumentType, setupFile, systemParameters, setupParameters);
		}

		/// <summary>
		/// Load set-up from file.
		/// </summary>
		public static void LoadSetup(ILocalizationManager lm, InstrumentTypes instrumentType, IStorageSetup setupFile,
									 IParameterCollection systemParameters, IParameterCollection setupParameters)
		{
			System.Collections.ArrayList tmpParameterGroups;
			// The loaded group list is dropped.
			LoadSetup(lm, instrumentType, setupFile, systemParameters, setupParameters, out tmpParameterGroups);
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
			// Reads a setup into the given collections without a model instance. Every group is
			// created fresh, connected and added to the stream. The system save and transducer
			// groups connect to systemParameters, the rest to setupParameters.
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

			// These throwaway groups pass false where the live model passes true.
			SystemSaveParameterGroup systemSaveParameterGroup = new SystemSaveParameterGroup(lm, false);
			systemSaveParameterGroup.ConnectTo(systemParameters);
			stream.AddGroup(systemSaveParameterGroup);

			SetupParameterGroup setupParameterGroup = new SetupParameterGroup(lm);
			setupParameterGroup.ConnectTo(setupParameters);
			stream.AddGroup(setupParameterGroup);

			SLMParameterGroup slmParameterGroup = new SLMParameterGroup(lm, false);
			slmParameterGroup.ConnectTo(setupParameters);
			stream.AddGroup(slmParameterGroup);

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

			// parameterGroups is the stream's own group list, in the order the groups were added
			// above.
			parameterGroups = stream.Groups;

			try
			{
				stream.ReadFromStorageSetup();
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

				// In this version the physical unit is taken from the setup collection passed in.
				BasicEnvModel.AdjustSesitivityUnitOutput(setupParameters["PhysicalUnit"],
														 systemParameters["TransducerNominalSensitivity"],
														 systemParameters["CalibrationSensitivity"]);
				BasicEnvModel.AdjustSesitivityUnitOutput(setupParameters["PhysicalUnit"],
														 systemParameters["TransducerNominalSensitivity" + Model.ChannelName(TChannels.Ch2)],
														 systemParameters["CalibrationSensitivity" + Model.ChannelName(TChannels.Ch2)]);
			}
			// Reached only when reading succeeded, since the catch rethrows; every temporary group
			// then has its automatic localization removed.
			systemSaveParameterGroup.RemoveAutoLocalization();
			setupParameterGroup.RemoveAutoLocalization();
			slmParameterGroup.RemoveAutoLocalization();
			loggingSetupParameterGroup.RemoveAutoLocalization();
			loggingMarkerParameterGroup.RemoveAutoLocalization();
			loggingSlmSetupParameterGroup.RemoveAutoLocalization();
			internalLevelTriggerSetupParameterGroup.RemoveAutoLocalization();
			inputParameterGroup.RemoveAutoLocalization();
			inputParameterGroupCh2.RemoveAutoLocalization();
			outputParameterGroup.RemoveAutoLocalization();
			statisticsParameterGroup.RemoveAutoLocalization();
			transducerParameterGroup.RemoveAutoLocalization();
			transducerParameterGroupCh2.RemoveAutoLocalization();
			soundRecordingParameterGroup.RemoveAutoLocalization();
			triggerInputSetupParameterGroup.RemoveAutoLocalization();
			occHealthSetupParameterGroup.RemoveAutoLocalization();
		}

		/// <summary>
		/// Register the template type.
		/// </summary>
		protected override void RegisterTemplateType()
		{
			// The type, name and version come from the static properties below, and the
			// description text adds an entry of model.VersionInformation.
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
				// Type full name plus assembly full name: the assembly-qualified form that
				// Type.GetType accepts.
				Type type = typeof(LoggingSLMModel);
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
				return "LoggingSLM";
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
		/// Create save parameters: the SLM parameters followed by the logging ones.
		/// </summary>
		/// <param name="model">the model to use.</param>
		/// <param name="parameters">the model parameter collection.</param>
		/// <param name="outputParameters">the output parameter collection to create parameter within.</param>
		public static new void CreateSaveParameters(ITemplateModelSupport model, IParameterCollection parameters, IParameterCollection outputParameters)
		{
			// The base save parameters must come first, because the extra ones look up groups and
			// total parameters that the base created.
			SLMModelBase.CreateSaveParameters(model, parameters, outputParameters);
			CreateExtraSaveParameters(model, parameters, outputParameters);
		}

		/// <summary>
		/// Create the logging save parameters: a "-Profile" time history (one value per logging
		/// period) and a "-Result" for every logged broadband group, the time and overload
		/// profiles and the marker time histories.
		/// </summary>
		public static void CreateExtraSaveParameters(ITemplateModelSupport model, IParameterCollection parameters, IParameterCollection outputParameters)
		{
			foreach (string name in LoggedGroupNames)
			{
				string groupName = name + GroupNameSuffix;
				// A logged name whose group the base did not create is skipped entirely.
				if (outputParameters[groupName] == null)
				{
					continue;
				}
				IParameter total = outputParameters[name];
				// The profile and the result copy the total parameter's data type and units; with
				// no total they fall back to Int16 stored in dB100 and shown in dB.
				ParameterDataType dataType = total != null ? total.DataType : ParameterDataType.Int16;
				IUnit unit = total != null ? total.Unit : ModelUnits.UnitdB100;
				IUnit unitOutput = total != null ? total.UnitOutput : ModelUnits.UnitdB;
				CreateAddToGroupOutputParameter(model, parameters, outputParameters, groupName, name + ProfileNameSuffix,
					OutputParameterGroupIndex.Logged, 0, dataType, unit, unitOutput, true);
				// The result is created only if no parameter of that name exists yet, so a result
				// the base already made is not added twice.
				if (outputParameters[name + ResultNameSuffix] == null)
				{
					IParameter result = CreateAddResultOutputParameter(model, parameters, outputParameters, groupName, name + ResultNameSuffix,
						0, dataType, unit, unitOutput);
					AddUserObjectInfo(result, name + ResultNameSuffix, null, null);
				}
			}

			// Statistics (level distribution) of each logging period
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "LAN-Group", "LAN-Profile",
				OutputParameterGroupIndex.Logged, PostProcessing.noLevelCountersPlusExtras, ParameterDataType.Int32, null, null, true);

			// Time, duration and overload of each logging period (logged and fast logged)
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "StartDateTime-Group", "StartDateTime-Profile",
				OutputParameterGroupIndex.Logged, 0, ParameterDataType.DateTimeZone, null, null, true);
			// Start time, stop time, elapsed time and overload each get a Logged profile and a
			// Fast profile; only elapsed time and overload also get a result.
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "StartDateTime-Group", "StartDateTime-ProfileFast",
				OutputParameterGroupIndex.Fast, 0, ParameterDataType.DateTimeZone, null, null, true);
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "StopDateTime-Group", "StopDateTime-Profile",
				OutputParameterGroupIndex.Logged, 0, ParameterDataType.DateTimeZone, null, null, true);
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "StopDateTime-Group", "StopDateTime-ProfileFast",
				OutputParameterGroupIndex.Fast, 0, ParameterDataType.DateTimeZone, null, null, true);
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "ElapsedTime-Group", "ElapsedTime-Profile",
				OutputParameterGroupIndex.Logged, 0, ParameterDataType.TimeSpan, ModelUnits.UnitSecond, null, true);
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "ElapsedTime-Group", "ElapsedTime-ProfileFast",
				OutputParameterGroupIndex.Fast, 0, ParameterDataType.TimeSpan, ModelUnits.UnitSecond, null, true);
			CreateAddResultOutputParameter(model, parameters, outputParameters, "ElapsedTime-Group", "ElapsedTime-Result",
				0, ParameterDataType.TimeSpan, ModelUnits.UnitSecond, null);
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "PersistentOverload-Group", "PersistentOverload-Profile",
				OutputParameterGroupIndex.Logged, 0, ParameterDataType.Boolean, null, null, true);
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "PersistentOverload-Group", "PersistentOverload-ProfileFast",
				OutputParameterGroupIndex.Fast, 0, ParameterDataType.Boolean, null, null, true);
			// An undefined overload result reads as false.
			CreateAddResultOutputParameter(model, parameters, outputParameters, "PersistentOverload-Group", "PersistentOverload-Result",
				0, ParameterDataType.Boolean, null, null).UndefinedValue = false;

			// Fast (100 ms) logged values
			string[] fastNames = { "LAeq100ms", "LAF100ms", "LAS100ms" };
			for (int i = 0; i < fastNames.Length; i++)
			{
				// The 100 ms values are plain output parameters in no group, added to both the
				// save list and the output collection.
				IParameter fast = CreateOutputParameter(model.Localization, fastNames[i], 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true, 1, null);
				parameters.Add(fast);
				outputParameters.Add(fast);
			}

			// Markers and annotations: one time history per marker type
			for (int i = 0; i < MarkerDescriptions.Length; i++)
			{
				IParameter marker = CreateAddSimpleOutputParameter(model.Localization, parameters, outputParameters, MarkerDescriptions[i].Name,
					0, ParameterDataType.Marker, null, null, true);
				// Every marker type, annotations included, gets one Marker time history named
				// after its description.
				marker.AlwaysUpdate = true;
			}
		}

		/// <summary>
		/// Create no save parameters: the SLM ones followed by the logging ones.
		/// </summary>
		/// <param name="model">the model to use.</param>
		/// <param name="parameters">the model parameter collection.</param>
		/// <param name="outputParameters">the output parameter collection to create parameter within.</param>
		public static new void CreateNoSaveParameters(ITemplateModelSupport model, IParameterCollection parameters, IParameterCollection outputParameters)
		{
			// Uses SLMModel's no-save set rather than SLMModelBase's, then adds the logging ones.
			SLMModel.CreateNoSaveParameters(model, parameters, outputParameters);
			CreateExtraNoSaveParameters(model, parameters, outputParameters);
		}

		/// <summary>
		/// Create the logging no save parameters: the UpdateFinished members of the logged data,
		/// the logging overview and the logged LAeqdT.
		/// </summary>
		public static void CreateExtraNoSaveParameters(ITemplateModelSupport model, IParameterCollection parameters, IParameterCollection outputParameters)
		{
			// Update of the logged and fast logged data finished
			IParameter updateFinished = CreateAddToGroupOutputParameter(model, parameters, outputParameters, UpdateFinished.NameGroup, "UpdateFinished-Logged",
				OutputParameterGroupIndex.Logged, 0, ParameterDataType.Boolean, null, null);
			// Each of the three UpdateFinished members starts false and reads false while
			// undefined.
			updateFinished.UndefinedValue = false;
			updateFinished.Value = false;
			updateFinished.AlwaysUpdate = true;
			updateFinished = CreateAddToGroupOutputParameter(model, parameters, outputParameters, UpdateFinished.NameGroup, "UpdateFinished-Fast",
				OutputParameterGroupIndex.Fast, 0, ParameterDataType.Boolean, null, null);
			updateFinished.UndefinedValue = false;
			updateFinished.Value = false;
			updateFinished.AlwaysUpdate = true;
			updateFinished = CreateAddResultOutputParameter(model, parameters, outputParameters, UpdateFinished.NameGroup, "UpdateFinished-Result",
				0, ParameterDataType.Boolean, null, null);
			updateFinished.UndefinedValue = false;
			updateFinished.Value = false;
			updateFinished.AlwaysUpdate = true;

			// Overview of the whole logged measurement
			CreateAddGroupOutputParameter(model, outputParameters, "LoggingOverview-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
			// LoggingOverview is an Int16 array of LoggingOverview.dataLength values, stored in
			// dB100 and shown in dB.
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "LoggingOverview-Group", "LoggingOverview",
				OutputParameterGroupIndex.Total, (int)LoggingOverview.dataLength, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);

			// Results of the first and second daily checks (CIC), as the machine writes them
			foreach (string cic in new string[] { "FirstCIC", "SecondCIC" })
			{
				// Each check gets one status group, one time zone group and six level groups: 2
				// checks × 8 = 16 groups, e.g. "SecondCICMeasureLevel-Group".
				CreateAddGroupOutputParameter(model, outputParameters, cic + "Status-Group", null, null);
				IParameter status = CreateAddToGroupOutputParameter(model, parameters, outputParameters, cic + "Status-Group", cic + "Status",
					OutputParameterGroupIndex.Total, 0, ParameterDataType.Enum, null, null, false, 100, typeof(CICStatusInformation));
				// An unset status reads as CICStatusInformation.Undefined, and an unset time zone
				// reads as the default CIC reference zone.
				status.UndefinedValue = CICStatusInformation.Undefined;
				CreateAddGroupOutputParameter(model, outputParameters, cic + "TimeZone-Group", null, null);
				CreateAddToGroupOutputParameter(model, parameters, outputParameters, cic + "TimeZone-Group", cic + "TimeZone",
					OutputParameterGroupIndex.Total, 0, ParameterDataType.DateTimeZone, null, null).UndefinedValue = PersistentDataCICCalibration.CICDefaultReferenceTimeZone;
				foreach (string level in new string[] { "Level", "BackgroundLevelBefore", "MeasureLevel", "GeneratorLevel", "BackgroundLevelAfter", "DeviationFromReference" })
				{
					CreateAddGroupOutputParameter(model, outputParameters, cic + level + "-Group", ModelUnits.UnitdB100, ModelUnits.UnitdB);
					CreateAddToGroupOutputParameter(model, parameters, outputParameters, cic + level + "-Group", cic + level,
						OutputParameterGroupIndex.Total, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
				}
			}

			// LAeq of the LAeqdT periods, logged
			CreateAddToGroupOutputParameter(model, parameters, outputParameters, "LAeqdT-Group", "LAeqdT-Profile",
				OutputParameterGroupIndex.Logged, 0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB, true, 1);
			// LAeqdT gets a Logged profile and a result, both Int16 in dB100.
			CreateAddResultOutputParameter(model, parameters, outputParameters, "LAeqdT-Group", "LAeqdT-Result",
				0, ParameterDataType.Int16, ModelUnits.UnitdB100, ModelUnits.UnitdB);
		}

		/// <summary>
		/// Creates the trigger input voltage no-save parameter of the logging templates: the voltage
		/// as the total member of its group, with the group's result.
		/// </summary>
		public static new void CreateTriggerInputVoltageNoSaveParameter(ITemplateModelSupport model, IParameterCollection parameters, IParameterCollection outputParameters)
		{
			// The group is created before the total member and the result are added to it.
			CreateAddGroupOutputParameter(model, outputParameters, "TriggerInputVoltage-Group", ModelUnits.UnitV, ModelUnits.UnitV);
			// The created parameter's UserObject is then cast to UserObject, and its parameter
			// group is set to include EnvInst.
			IParameter par = CreateAddToGroupOutputParameter(model, parameters, outputParameters, "TriggerInputVoltage-Group", "TriggerInputVoltage",
				OutputParameterGroupIndex.Total, 0, ParameterDataType.Double, ModelUnits.UnitV, ModelUnits.UnitV);
			((UserObject)par.UserObject).ParameterGroup = EParameterGroup.None | EParameterGroup.EnvInst;
			AddUserObjectInfo(par, par.Name, 1);
			CreateAddResultOutputParameter(model, parameters, outputParameters, "TriggerInputVoltage-Group", "TriggerInputVoltage-Result",
				0, ParameterDataType.Double, ModelUnits.UnitV, ModelUnits.UnitV);
		}

		/// <summary>
		/// Exposure time for occupational health measurements has changed.
		/// </summary>
		protected override void ExposureTimeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter p = sender as IParameter;
			// Senders that are not parameters are ignored. Only a change of the value part is
			// forwarded, cast to TimeSpan, to the occupational health post processing.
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
		protected override void ReferenceTimeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter p = sender as IParameter;
			// Forwards the reference time the same way the exposure time handler forwards the
			// exposure time.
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

		#endregion private/internal:
	}
}
