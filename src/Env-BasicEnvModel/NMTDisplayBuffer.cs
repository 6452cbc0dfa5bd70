/*
 * Turns per-channel frontend level arrays and a set of exchanged data modules into display values
 * for measurement outputs and a stream of reports pushed to a noise acquisition object. Setters
 * wire in the inputs, and FrontendInputs keeps only this buffer's channel row of each frontend
 * array. CommandHandler marks the buffer as running and runs Compute on each Timer3 Compute tick.
 * Compute fills the outputs by signal group, pushes realtime levels while no measurement is busy,
 * then pushes one report group for each module whose end-of-data flag is set, and finally calls
 * OnNewData. UpdateParameters copies the overload flags, elapsed time and calibration state into
 * parameters under the base critical section.
 */
using System;
using System.Collections;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Application;
using NMTStreamer;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// Apart from leqAveragerInputs, overloadInput and noiseAcquisition, Compute reads its inputs
	/// without a null check, so the input setters are expected to run before Start and the first
	/// Timer3 tick.
	/// </summary>
	public class NMTDisplayBuffer : DisplayBufferBase
	{
		/// <summary>
		/// The value is stored as SignalGroup in each MeasurementOutput and picks the source array
		/// in Compute. LinstCpb and UtilityBoard have no case there, so outputs in those groups are
		/// never set. noOfMeasurementInputSelectors follows LIeq and is therefore 10, the count of
		/// the named groups.
		/// </summary>
		public enum MeasurementInputSelector
		{
			Linst = 0,
			Leq = 1,
			LinstCpb = 2,
			LeqCpb = 3,
			Lspl = 4,
			Lmax = 5,
			LmaxCpb = 6,
			UtilityBoard = 7,
			Peak = 8,
			LIeq = 9,
			noOfMeasurementInputSelectors
		}

		/// <summary>
		/// Index into the per-channel arrays of OutputsCPB in the FrontendInputs setter.
		/// </summary>
		TChannels				channel;
		FrontendBase			frontEnd;
		/// <summary>
		/// Compute does nothing until a Start command sets this; no code in this class sets it back
		/// to false.
		/// </summary>
		bool					running = false;
		INoiseAcquisition		noiseAcquisition;
		/// <summary>
		/// Cast to int, it selects the row in leqInput and lieqInput for the first realtime levels.
		/// </summary>
		FreqWeight				frequencyWeighting;
		/// <summary>
		/// Holds -1 when there is no second weighting; Compute tests for that value both for
		/// realtime levels and for which one-minute rows are sent.
		/// </summary>
		FreqWeight				frequencyWeighting2;
		/// <summary>
		/// Cast to int, it selects the row of lpeakInput for the realtime peak.
		/// </summary>
		FreqWeight				peakFrequencyWeighting;
		TimeWeight				timeWeighting;
		/// <summary>
		/// True when the axis descriptor has Delta 1, which picks the octave rather than
		/// third-octave spectra report types.
		/// </summary>
		bool					fullOctave = false;
		SetupInfo				setupInfo;

		IParameter				elapsedTimeParameter;
		IParameter				calibrationStateParameter;

		/// <summary>
		/// Element 0 of overloadInput at the last running Compute, published by UpdateParameters.
		/// </summary>
		bool					momentaryOverload;
		/// <summary>
		/// Copied from the averager's latched overload on each running Compute, published by
		/// UpdateParameters.
		/// </summary>
		bool					persistentOverload;
		IParameter				momentaryOverloadParameter;
		IParameter				persistentOverloadParameter;

		/// <summary>
		/// Only element 0 is read, in UpdateParameters, so the array must be set and non-empty
		/// before the first update.
		/// </summary>
		short[]					calibrationStateInput;
		/// <summary>
		/// Levels for this channel, laid out so that signals 0 to 5 match the six Linst outputs
		/// built by CreateMeasurementOutputs.
		/// </summary>
		short[]					linstInput;
		short[]					leqInput;
		short[]					lieqInput;
		/// <summary>
		/// Read both by signal number for the Lspl outputs and through FrontendOutputs.Signalnumber
		/// for the realtime SPL levels.
		/// </summary>
		short[]					lsplInput;
		short[]					lpeakInput;
		/// <summary>
		/// Only element 0 is used, as the momentary overload flag.
		/// </summary>
		bool[]					overloadInput;

		NMTLeqAveragerInOut		leqAveragerInputs;
		NMTMaxInOut				maxInputs;
		OneMinuteDataInOut		oneMinuteInputs;
		VariableMinuteDataInOut	variableMinuteInputs;
		OneHourDataInOut		oneHourInputs;
		CicDataInOut			cicInputs;
		EventDataInOut			eventInputs;
		WeatherDataInOut		weatherInputs;
		SetupDataInOut			setupInputs;
		AlarmDataInOut			alarmInputs;
		NMTSoundRecordingInOut	soundRecordingInputs;
		/// <summary>
		/// ShortReport attaches the sound recording file path to the short report and EventReport
		/// attaches it to the event report; any other mode sends a null path in both.
		/// </summary>
		NMTSoundRecordingMode	recordingMode;
		TimeSynchronizationInOut timeSyncInputs;

		public short[]		CalibrationStateInput			{ set { calibrationStateInput = value; } }
		/// <summary>
		/// Keeps only the arrays at index channel of each OutputsCPB array, so a buffer for one
		/// channel never sees the other channels' rows.
		/// </summary>
		public OutputsCPB FrontendInputs
		{
			set
			{
				linstInput = value.LInstOutput	[(int)channel];
				leqInput = value.LeqOutput		[(int)channel];
				lieqInput = value.LimOutput		[(int)channel];
				lsplInput = value.LMaxOutput	[(int)channel];
				lpeakInput = value.LpkOutput	[(int)channel];
				overloadInput = value.OverloadOutput[(int)channel];
			}
		}

		public NMTLeqAveragerInOut	LeqAveragerInputs	{ set { leqAveragerInputs = value; } }
		public NMTMaxInOut			MaxInputs			{ set { maxInputs = value; } }
		public OneMinuteDataInOut	OneMinuteInputs		{ set { oneMinuteInputs = value; } }
		public VariableMinuteDataInOut VariableMinuteInputs	{ set { variableMinuteInputs = value; } }
		public OneHourDataInOut		OneHourInputs		{ set { oneHourInputs = value; } }
		public CicDataInOut			CicInputs			{ set { cicInputs = value; } }
		public EventDataInOut		EventInputs			{ set { eventInputs = value; } }
		public WeatherDataInOut		WeatherInputs		{ set { weatherInputs = value; } }
		public AlarmDataInOut		AlarmInputs			{ set { alarmInputs = value; } }
		public NMTSoundRecordingInOut SoundRecordingInputs { set { soundRecordingInputs = value; } }
		public SetupDataInOut		SetupInputs			{ set { setupInputs = value; } }
		public TimeSynchronizationInOut TimeSynchronizationInputs	{ set { timeSyncInputs = value; } }

		public PRIROLOR.BasicEnv.Application.FrontendBase	FrontEnd
		{
			set
			{
				frontEnd = value;
			}
		}

		/// <summary>
		/// The value is in milliseconds, as UpdateParameters turns it into a TimeSpan with
		/// TicksPerMillisecond.
		/// </summary>
		public override long ElapsedTime
		{ 
			get { return leqAveragerInputs.elapsedTime; }
		}

		public PRIROLOR.BasicEnv.Application.FreqWeight		FrequencyWeighting		{ set { frequencyWeighting = value; } }
		public PRIROLOR.BasicEnv.Application.FreqWeight		FrequencyWeighting2		{ set { frequencyWeighting2 = value; } }
		public PRIROLOR.BasicEnv.Application.FreqWeight		PeakFrequencyWeighting	{ set { peakFrequencyWeighting = value; } }
		public PRIROLOR.BasicEnv.Application.TimeWeight		TimeWeighting			{ set { timeWeighting = value; } }
		[CLSCompliant(false)]
		public SetupInfo							SetupInfo				{ set { setupInfo = value; } }

		/// <summary>
		/// Builds 26 outputs in a fixed order: six instantaneous levels, six SPL levels, six
		/// maxima, one peak, two Leq, two LIeq and three CPB spectra. Every output uses channel Ch1
		/// and passes measurementsSupported through unchanged. The third and second number after
		/// the selector are Signal and Count: Signal indexes the source array chosen by SignalGroup
		/// in Compute, and Count is 0 for broadband values.
		/// </summary>
		public static ArrayList CreateMeasurementOutputs( PRIROLOR.Platform.Utility.IParameterCollection outputParameters, bool measurementsSupported )
		{
			ArrayList measurementOutputs = new ArrayList();

			// Overall values
			measurementOutputs.Add( new MeasurementOutput( outputParameters, // Parameters
				"LACF", null,												// Name and description
				OutputParameterGroupIndex.None,						// Parameter group
				( int )MeasurementInputSelector.Linst, 0, 0,				// SignalGroup, Signal and Count
				AnalysisType.BroadBand, DetectorType.Fast,					// Analysis and detector type
				EParameterType.Inst, EParameterGroup.Lp,	// SetupParameter and group
				EDisplayType.BroadBandSlow, "LACF", null, null,						// DisplayType, mnemonic and unit
				1, measurementsSupported, TChannels.Ch1 ) );	// Options

			measurementOutputs.Add( new MeasurementOutput( outputParameters, "LACS", null,
				OutputParameterGroupIndex.None,
				( int )MeasurementInputSelector.Linst, 1, 0,
				AnalysisType.BroadBand, DetectorType.Slow,
				EParameterType.Inst, EParameterGroup.Lp,
				EDisplayType.BroadBandSlow, "LACS", null, null,
				1, measurementsSupported, TChannels.Ch1 ) );

			measurementOutputs.Add( new MeasurementOutput( outputParameters, "LACI", null,
				OutputParameterGroupIndex.None,
				( int )MeasurementInputSelector.Linst, 2, 0,
				AnalysisType.BroadBand, DetectorType.Impulse,
				EParameterType.Inst, EParameterGroup.Lp,
				EDisplayType.BroadBandSlow, "LACI", null, null,
				1, measurementsSupported, TChannels.Ch1 ) );

			measurementOutputs.Add( new MeasurementOutput( outputParameters, "LCZF", null,
				OutputParameterGroupIndex.None,
				( int )MeasurementInputSelector.Linst, 3, 0,
				AnalysisType.BroadBand, DetectorType.Fast,
				EParameterType.Inst, EParameterGroup.Lp,
				EDisplayType.BroadBandSlow, "LCZF", null, null,
				1, measurementsSupported, TChannels.Ch1 ) );

			measurementOutputs.Add( new MeasurementOutput( outputParameters, "LCZS", null,
				OutputParameterGroupIndex.None,
				( int )MeasurementInputSelector.Linst, 4, 0,
				AnalysisType.BroadBand, DetectorType.Slow,
				EParameterType.Inst, EParameterGroup.Lp,
				EDisplayType.BroadBandSlow, "LCZS", null, null,
				1, measurementsSupported, TChannels.Ch1 ) );

			measurementOutputs.Add( new MeasurementOutput( outputParameters, "LCZI", null,
				OutputParameterGroupIndex.None,
				( int )MeasurementInputSelector.Linst, 5, 0,
				AnalysisType.BroadBand, DetectorType.Impulse,
				EParameterType.Inst, EParameterGroup.Lp,
				EDisplayType.BroadBandSlow, "LCZI", null, null,
				1, measurementsSupported, TChannels.Ch1 ) );

			// Lspl outputs read lsplInput by Signal in Compute, and use the max parameter type
			// under the LSPL group.
			measurementOutputs.Add( new MeasurementOutput( outputParameters, "LACF(SPL)", null,
				OutputParameterGroupIndex.None,
				( int )MeasurementInputSelector.Lspl, 0, 0,
				AnalysisType.BroadBand, DetectorType.Fast,
				EParameterType.max, EParameterGroup.LSPL,
				EDisplayType.BroadBandSlow, "LACF(SPL)", null, null,
				1, measurementsSupported, TChannels.Ch1 ) );

			measurementOutputs.Add( new MeasurementOutput( outputParameters, "LACS(SPL)", null,
				OutputParameterGroupIndex.None,
				( int )MeasurementInputSelector.Lspl, 1, 0,
				AnalysisType.BroadBand, DetectorType.Slow,
				EParameterType.max, EParameterGroup.LSPL,
				EDisplayType.BroadBandSlow, "LACS(SPL)", null, null,
				1, measurementsSupported, TChannels.Ch1 ) );

			measurementOutputs.Add( new MeasurementOutput( outputParameters, "LACI(SPL)", null,
				OutputParameterGroupIndex.None,
				( int )MeasurementInputSelector.Lspl, 2, 0,
				AnalysisType.BroadBand, DetectorType.Impulse,
				EParameterType.max, EParameterGroup.LSPL,
				EDisplayType.BroadBandSlow, "LACI(SPL)", null, null,
				1, measurementsSupported, TChannels.Ch1 ) );

			measurementOutputs.Add( new MeasurementOutput( outputParameters, "LCZF(SPL)", null,
				OutputParameterGroupIndex.None,
				( int )MeasurementInputSelector.Lspl, 3, 0,
				AnalysisType.BroadBand, DetectorType.Fast,
				EParameterType.max, EParameterGroup.LSPL,
				EDisplayType.BroadBandSlow, "LCZF(SPL)", null, null,
				1, measurementsSupported, TChannels.Ch1 ) );

			measurementOutputs.Add( new MeasurementOutput( outputParameters, "LCZS(SPL)", null,
				OutputParameterGroupIndex.None,
				( int )MeasurementInputSelector.Lspl, 4, 0,
				AnalysisType.BroadBand, DetectorType.Slow,
				EParameterType.max, EParameterGroup.LSPL,
				EDisplayType.BroadBandSlow, "LCZS(SPL)", null, null,
				1, measurementsSupported, TChannels.Ch1 ) );

			measurementOutputs.Add( new MeasurementOutput( outputParameters, "LCZI(SPL)", null,
				OutputParameterGroupIndex.None,
				( int )MeasurementInputSelector.Lspl, 5, 0,
				AnalysisType.BroadBand, DetectorType.Impulse,
				EParameterType.max, EParameterGroup.LSPL,
				EDisplayType.BroadBandSlow, "LCZI(SPL)", null, null,
				1, measurementsSupported, TChannels.Ch1 ) );

			// Lmax outputs read maxInputs.max by Signal instead of a frontend array, so they
			// depend on MaxInputs being set.
			measurementOutputs.Add( new MeasurementOutput( outputParameters, "LACFmax", null,
				OutputParameterGroupIndex.None,
				( int )MeasurementInputSelector.Lmax, 0, 0,
				AnalysisType.BroadBand, DetectorType.Fast,
				EParameterType.maxmax, EParameterGroup.Lmax,
				EDisplayType.BroadBandSlow, "LACFmax", null, null,
				1, measurementsSupported, TChannels.Ch1 ) );

			measurementOutputs.Add( new MeasurementOutput( outputParameters, "LACSmax", null,
				OutputParameterGroupIndex.None,
				( int )MeasurementInputSelector.Lmax, 1, 0,
				AnalysisType.BroadBand, DetectorType.Slow,
				EParameterType.maxmax, EParameterGroup.Lmax,
				EDisplayType.BroadBandSlow, "LACSmax", null, null,
				1, measurementsSupported, TChannels.Ch1 ) );

			measurementOutputs.Add( new MeasurementOutput( outputParameters, "LACImax", null,
				OutputParameterGroupIndex.None,
				( int )MeasurementInputSelector.Lmax, 2, 0,
				AnalysisType.BroadBand, DetectorType.Impulse,
				EParameterType.maxmax, EParameterGroup.Lmax,
				EDisplayType.BroadBandSlow, "LACImax", null, null,
				1, measurementsSupported, TChannels.Ch1 ) );

			measurementOutputs.Add( new MeasurementOutput( outputParameters, "LCZFmax", null,
				OutputParameterGroupIndex.None,
				( int )MeasurementInputSelector.Lmax, 3, 0,
				AnalysisType.BroadBand, DetectorType.Fast,
				EParameterType.maxmax, EParameterGroup.Lmax,
				EDisplayType.BroadBandSlow, "LCZFmax", null, null,
				1, measurementsSupported, TChannels.Ch1 ) );

			measurementOutputs.Add( new MeasurementOutput( outputParameters, "LCZSmax", null,
				OutputParameterGroupIndex.None,
				( int )MeasurementInputSelector.Lmax, 4, 0,
				AnalysisType.BroadBand, DetectorType.Slow,
				EParameterType.maxmax, EParameterGroup.Lmax,
				EDisplayType.BroadBandSlow, "LCZSmax", null, null,
				1, measurementsSupported, TChannels.Ch1 ) );

			measurementOutputs.Add( new MeasurementOutput( outputParameters, "LCZImax", null,
				OutputParameterGroupIndex.None,
				( int )MeasurementInputSelector.Lmax, 5, 0,
				AnalysisType.BroadBand, DetectorType.Impulse,
				EParameterType.maxmax, EParameterGroup.Lmax,
				EDisplayType.BroadBandSlow, "LCZImax", null, null,
				1, measurementsSupported, TChannels.Ch1 ) );

			// The single peak output reads maxInputs.peakMax[0].
			measurementOutputs.Add( new MeasurementOutput( outputParameters, "LACZpeak", null,
				OutputParameterGroupIndex.None,
				( int )MeasurementInputSelector.Peak, 0, 0,
				AnalysisType.BroadBand, DetectorType.Peak,
				EParameterType.pk, EParameterGroup.Lpeak,
				EDisplayType.BroadBandSlow, "LACZpeak", null, null,
				1, measurementsSupported, TChannels.Ch1 )  );

			// Leq outputs read leqAveragerInputs.leq, Signal 0 for the first pair and 1 for the
			// second.
			measurementOutputs.Add( new MeasurementOutput( outputParameters, "LACeq", null,
				OutputParameterGroupIndex.None,
				( int )MeasurementInputSelector.Leq, 0, 0,
				AnalysisType.BroadBand, DetectorType.Leq,
				EParameterType.eq, EParameterGroup.Leq,
				EDisplayType.BroadBandSlow, "LACeq", null, null,
				1, measurementsSupported, TChannels.Ch1 ) );

			measurementOutputs.Add( new MeasurementOutput( outputParameters, "LCZeq", null,
				OutputParameterGroupIndex.None,
				( int )MeasurementInputSelector.Leq, 1, 0,
				AnalysisType.BroadBand, DetectorType.Leq,
				EParameterType.eq, EParameterGroup.Leq,
				EDisplayType.BroadBandSlow, "LCZeq", null, null,
				1, measurementsSupported, TChannels.Ch1 ) );

			// Uses the LIeq group, so it reads leqAveragerInputs.lieq rather than leq, even though
			// its detector type is Leq.
			measurementOutputs.Add( new MeasurementOutput( outputParameters, "LACIeq", null,
				OutputParameterGroupIndex.None,
				( int )MeasurementInputSelector.LIeq, 0, 0,
				AnalysisType.BroadBand, DetectorType.Leq,
				EParameterType.eq, EParameterGroup.Leq,
				EDisplayType.BroadBandSlow, "LACIeq", null, null,
				1, measurementsSupported, TChannels.Ch1 ) );

			measurementOutputs.Add( new MeasurementOutput( outputParameters, "LCZIeq", null,
				OutputParameterGroupIndex.None,
				( int )MeasurementInputSelector.LIeq, 1, 0,
				AnalysisType.BroadBand, DetectorType.Leq,
				EParameterType.eq, EParameterGroup.Leq,
				EDisplayType.BroadBandSlow, "LCZIeq", null, null,
				1, measurementsSupported, TChannels.Ch1 ) );
			
			// Spectrum values
			measurementOutputs.Add( new MeasurementOutput( outputParameters, "CPBLACZeq", null,
				OutputParameterGroupIndex.None,
				( int )MeasurementInputSelector.LeqCpb, 0, 36,
				AnalysisType.CPB, DetectorType.Leq,
				EParameterType.eq, EParameterGroup.CpbLeq,
				EDisplayType.CPBSlow, "CPBLACZeq", "LACeq", "LCZeq",
				1, measurementsSupported, TChannels.Ch1 ) );
			
			// For CPB outputs Compute hands the whole cpbMax array to SetDB100 together with
			// Signal and Count 36. The two extra strings after the mnemonic are the broadband
			// names for this spectrum, LACFmax and LCZFmax here.
			measurementOutputs.Add( new MeasurementOutput( outputParameters, "CPBLACZFmax", null,
				OutputParameterGroupIndex.None,
				( int )MeasurementInputSelector.LmaxCpb, 0, 36,
				AnalysisType.CPB, DetectorType.Fast,
				EParameterType.maxmax, EParameterGroup.CpbLmax,
				EDisplayType.CPBSlow, "CPBLACZFmax", "LACFmax", "LCZFmax",
				1, measurementsSupported, TChannels.Ch1 ) );
			
			// Same as the fast CPB maximum but with Signal 1 and the Slow detector.
			measurementOutputs.Add( new MeasurementOutput( outputParameters, "CPBLACZSmax", null,
				OutputParameterGroupIndex.None,
				( int )MeasurementInputSelector.LmaxCpb, 1, 36,
				AnalysisType.CPB, DetectorType.Slow,
				EParameterType.maxmax, EParameterGroup.CpbLmax,
				EDisplayType.CPBSlow, "CPBLACZSmax", "LACSmax", "LCZSmax",
				1, measurementsSupported, TChannels.Ch1 ) );

			return measurementOutputs;

		}

		/// <summary>
		/// Looks parameters up by name, so "PersistentOverload", "MomentaryOverload" and
		/// "ElapsedTime" must exist in outputParameters and "CalibrationState" in the model's
		/// system parameters. The overload parameters start undefined and show false until a value
		/// is set, while the calibration state starts defined as Stopped. The frontend and template
		/// model arguments are not stored here.
		/// </summary>
		[CLSCompliant(false)]
		public NMTDisplayBuffer( TChannels channel, IMeasurementMachine measurementMachine, ITemplateModelSupport model,
			FrontendBase frontend, IParameterCollection outputParameters, IBasicEnvTemplateModel templateModel,
			INoiseAcquisition noiseAcquisition )
			: base( measurementMachine, model, "NMTDisplayBuffer" )
		{
			this.channel = channel;
			this.noiseAcquisition = noiseAcquisition;

			persistentOverloadParameter			= outputParameters["PersistentOverload"];
			persistentOverloadParameter.Undefined		= true;
			persistentOverloadParameter.UndefinedValue	= false;

			momentaryOverloadParameter			= outputParameters["MomentaryOverload"];
			momentaryOverloadParameter.Undefined		= true;
			momentaryOverloadParameter.UndefinedValue	= false;

			elapsedTimeParameter		= outputParameters["ElapsedTime"];

			calibrationStateParameter	= model.SystemParameters["CalibrationState"];
			calibrationStateParameter.SetValue( CalibrationState.Stopped );
			calibrationStateParameter.Undefined = false;
		}

		/// <summary>
		/// Commands other than Start, AxisDescriptor and Compute are ignored. The casts of data
		/// throw if a caller passes an object of another type.
		/// </summary>
		public override void CommandHandler( CommandType command, object data )
		{
			switch( command )
			{
				case CommandType.Start:
					running = true;
					break;
				case CommandType.AxisDescriptor:
					// Works on a clone, so later changes to the caller's descriptor do not reach
					// this buffer, and the display axis is updated before fullOctave is derived
					// from it.
					axisDescriptor = (AxisDescriptor)((AxisDescriptor)data).Clone();
					ForceAxisDescriptorUpdate();
					// For example Delta 1 gives octave spectra, while Delta 3 gives fullOctave
					// false and third-octave report types.
					fullOctave = axisDescriptor.Delta == 1;
					break;
				case CommandType.Compute:
					// Only the interval timer (Timer3) drives Compute. Other timer ticks are
					// ignored.
					if ( ((FrontendBase.Timers)data) == FrontendBase.Timers.Timer3 )
					{
						Compute();
					}
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// The order is fixed: display values first, then realtime levels, then module reports,
		/// then OnNewData. soundRecordingFilepath is set separately by the short report and event
		/// report blocks, so one block's path never carries over to the other.
		/// </summary>
		protected void Compute()
		{
			if ( running )
			{
				// The overload output is latched, so once overload has occurred
				// it stays true until it is reset
				if ( leqAveragerInputs != null )
				{
					// Skipped while no averager is set, leaving the previous value in place.
					persistentOverload = leqAveragerInputs.latchedOverload;
				}

				if ( overloadInput != null )
				{
					// Skipped while FrontendInputs has not been set.
					momentaryOverload = overloadInput[ 0 ];
				}

				// Each output reads the current value at its Signal index; an index beyond the
				// source array's length throws and stops the rest of Compute for this tick.
				for ( int i = 0; i < measurementOutputs.Length; ++i )
				{
					MeasurementOutput measurementOutput = measurementOutputs[ i ];
					switch ( ( MeasurementInputSelector )measurementOutput.SignalGroup )
					{
						case MeasurementInputSelector.Linst:
						{
							// Linst and Lspl read the live frontend rows, while Lmax, Leq, LIeq,
							// the CPB groups and Peak read the averager and max modules.
							measurementOutput.SetDB100( linstInput[ measurementOutput.Signal ] );
							break;
						}
						case MeasurementInputSelector.Lspl:
						{
							measurementOutput.SetDB100( lsplInput[ measurementOutput.Signal ] );
							break;
						}
						case MeasurementInputSelector.Lmax:
						{
							measurementOutput.SetDB100( maxInputs.max[ measurementOutput.Signal ] );
							break;
						}
						case MeasurementInputSelector.Leq:
						{
							measurementOutput.SetDB100( leqAveragerInputs.leq[ measurementOutput.Signal ] );
							break;
						}
						case MeasurementInputSelector.LIeq:
						{
							measurementOutput.SetDB100( leqAveragerInputs.lieq[ measurementOutput.Signal ] );
							break;
						}
						case MeasurementInputSelector.LeqCpb:
						{
							measurementOutput.SetDB100( leqAveragerInputs.cpbLeq, measurementOutput.Signal, measurementOutput.Count );
							break;
						}
						case MeasurementInputSelector.LmaxCpb:
						{
							measurementOutput.SetDB100( maxInputs.cpbMax, measurementOutput.Signal, measurementOutput.Count );
							break;
						}
						case MeasurementInputSelector.Peak:
						{
							measurementOutput.SetDB100( maxInputs.peakMax[ measurementOutput.Signal ] );
							break;
						}
						default:
						{
							break;
						}
					}
				}

				// Get the resultvalues for the unit's user level display.
				MeasurementMachineNMT machine = ( MeasurementMachineNMT )measurementMachine;
				// Realtime levels are pushed only when a template model exists, no measurement is
				// busy and a noise acquisition object is set.
				if ( model.TemplateModel != null )
				{
					if ( !model.TemplateModel.MeasurementBusy )
					{
						if ( noiseAcquisition != null )
						{
							DateTime time = machine.CurrentTime;

							short sf, sp;
							short limf, limp;
							short peakMax, li;
							// While a calibration runs and the setup asks for it to be shown, all
							// six realtime values are sent as ReportedCicValue in place of
							// measured levels.
							if ( cicInputs.running && setupInfo.indicateCalibration )
							{
								sf = CicData.ReportedCicValue;
								sp = CicData.ReportedCicValue;
								limp = CicData.ReportedCicValue;
								limf = CicData.ReportedCicValue;
								peakMax = CicData.ReportedCicValue;
								li = CicData.ReportedCicValue;
							}
							else
							{
								// Levels below zero are clamped, so -20 goes out as 0 and a
								// negative value never reaches the stream. The weighting cast to
								// int selects the row in leqInput, lpeakInput and lieqInput.
								// Signalnumber maps a weighting with the Fast detector to an index
								// into lsplInput. A second weighting of -1 (none) reads the A row,
								// as OneMinuteData and EventData take A for it.
								FreqWeight realtimeWeighting2 = ( ( int )frequencyWeighting2 == -1 ) ? FreqWeight.A : frequencyWeighting2;
								// Example: a leqInput value of -20 goes out as 0, while 523 goes
								// out unchanged.
								sf = Math.Max( ( short )0, leqInput[ ( int )frequencyWeighting ] );
								sp = Math.Max( ( short )0, leqInput[ ( int )realtimeWeighting2 ] );
								limf = Math.Max( ( short )0, lsplInput[ FrontendOutputs.Signalnumber( frequencyWeighting,
																									  TimeWeight.Fast ) ] );
								limp = Math.Max( ( short )0, lsplInput[ FrontendOutputs.Signalnumber( realtimeWeighting2,
																									  TimeWeight.Fast ) ] );
								peakMax = Math.Max( ( short )0, lpeakInput[ ( int )peakFrequencyWeighting ] );
								li = Math.Max( ( short )0, lieqInput[ ( int )frequencyWeighting ] );
							}

							// Store the realtime LEQ measurement on the noise acquisition object.
							noiseAcquisition.PushData( new NMTStreamer.EnmRealtimeLevel( EnmNoiseTypes.REALTIME_LEQ,
																						 machine.CurrentTime.Ticks, sf ) );
							// Each realtime value is stamped with the machine's current time in
							// ticks, read again for each push.
							noiseAcquisition.PushData( new NMTStreamer.EnmRealtimeLevel( EnmNoiseTypes.REALTIME_LEQ2,
																						 machine.CurrentTime.Ticks, sp ) );
							// Store the realtime SPL measurement on the noise acquisition object.
							noiseAcquisition.PushData( new NMTStreamer.EnmRealtimeLevel( EnmNoiseTypes.REALTIME_SPL,
																						 machine.CurrentTime.Ticks, limf ) );
							noiseAcquisition.PushData( new NMTStreamer.EnmRealtimeLevel( EnmNoiseTypes.REALTIME_SPL2,
																						 machine.CurrentTime.Ticks, limp ) );
							// Store the realtime peak measurement on the noise acquisition object.
							noiseAcquisition.PushData( new NMTStreamer.EnmRealtimeLevel( EnmNoiseTypes.REALTIME_LPEAK,
																						 machine.CurrentTime.Ticks, peakMax ) );
							// Store the realtime impulse measurement on the noise acquisition object.
							noiseAcquisition.PushData( new NMTStreamer.EnmRealtimeLevel( EnmNoiseTypes.REALTIME_LIEQ,
																						 machine.CurrentTime.Ticks, li ) );
						}
					}
				}

				// Handle data stored in 'one minute data exchanged' module
				if ( oneMinuteInputs.endOfData && noiseAcquisition != null )
				{
					// The sample count comes from leqSamples[0].Length, and each per-sample array
					// and the first dimension of cpbLeqSamples are indexed with the same i, so
					// they must be at least as long. cicSamples marks samples taken during a
					// calibration.
					for ( int i = 0; i < ( int )oneMinuteInputs.leqSamples[ 0 ].Length; ++i )
					{
						// Calibration samples are replaced by ReportedCicValue in every sample
						// array, PNL and PNLT included.
						if ( oneMinuteInputs.cicSamples[ i ] )
						{
							oneMinuteInputs.leqSamples[ 0 ][ i ] = CicData.ReportedCicValue;
							oneMinuteInputs.leqSamples[ 1 ][ i ] = CicData.ReportedCicValue;
							oneMinuteInputs.lmaxSamples[ 0 ][ i ] = CicData.ReportedCicValue;
							oneMinuteInputs.lmaxSamples[ 1 ][ i ] = CicData.ReportedCicValue;
							oneMinuteInputs.lpeakSamples[ i ] = CicData.ReportedCicValue;
							oneMinuteInputs.lieqSamples[ 0 ][ i ] = CicData.ReportedCicValue;
							for ( int j = 0; j < oneMinuteInputs.cpbLeqSamples.GetLength( 1 ); ++j )
							{
								oneMinuteInputs.cpbLeqSamples[ i, j ] = CicData.ReportedCicValue;
							}
							oneMinuteInputs.pnlSamples[ i ] = CicData.ReportedCicValue;
							oneMinuteInputs.pnltSamples[ i ] = CicData.ReportedCicValue;
						}
						else
						{
							// Scales the arrays in place, so they hold one dB values afterwards.
							// Math.Round rounds halves to even: 583 gives 58, 585 gives 58 and 595
							// gives 60. pnlSamples and pnltSamples are not scaled here and keep
							// their values.
							oneMinuteInputs.leqSamples[ 0 ][ i ] = ( short )Math.Round( oneMinuteInputs.leqSamples[ 0 ][ i ] / 10.0d ); // tenth of dB -> one dB resolution
							oneMinuteInputs.leqSamples[ 1 ][ i ] = ( short )Math.Round( oneMinuteInputs.leqSamples[ 1 ][ i ] / 10.0d ); // tenth of dB -> one dB resolution
							oneMinuteInputs.lmaxSamples[ 0 ][ i ] = ( short )Math.Round( oneMinuteInputs.lmaxSamples[ 0 ][ i ] / 10.0d ); // tenth of dB -> one dB resolution
							oneMinuteInputs.lmaxSamples[ 1 ][ i ] = ( short )Math.Round( oneMinuteInputs.lmaxSamples[ 1 ][ i ] / 10.0d ); // tenth of dB -> one dB resolution
							oneMinuteInputs.lpeakSamples[ i ] = ( short )Math.Round( oneMinuteInputs.lpeakSamples[ i ] / 10.0d ); // tenth of dB -> one dB resolution
							oneMinuteInputs.lieqSamples[ 0 ][ i ] = ( short )Math.Round( oneMinuteInputs.lieqSamples[ 0 ][ i ] / 10.0d ); // tenth of dB -> one dB resolution
							// Every band of sample i is scaled, for as many bands as the second
							// dimension of cpbLeqSamples holds.
							for ( int j = 0; j < oneMinuteInputs.cpbLeqSamples.GetLength( 1 ); ++j )
							{
								oneMinuteInputs.cpbLeqSamples[ i, j ] = ( short )Math.Round( oneMinuteInputs.cpbLeqSamples[ i, j ] / 10.0d ); // tenth of dB -> one dB resolution
							}
						}
					}
					// The half second and one second branches push the same reports in the same
					// order and differ only in the report types.
					if ( setupInfo.halfSecond )
					{
						// A second weighting of -1 means only one Leq/Lmax pair is sent. With a B
						// or C primary weighting that pair comes from row 1 of the sample arrays
						// under the second types, otherwise from row 0. With two weightings, row 0
						// and row 1 are both sent under separate types.
						if ( ( int )frequencyWeighting2 == -1 )
						{
							if ( frequencyWeighting == FreqWeight.B || frequencyWeighting == FreqWeight.C )
							{
								noiseAcquisition.PushData( new EnmOneMinuteReport( EnmNoiseTypes.LEQ2_HALF_SECOND_REPORT_TYPE,
									oneMinuteInputs.startTime.Ticks, oneMinuteInputs.leqSamples[ 1 ] ) );
								noiseAcquisition.PushData( new EnmOneMinuteReport( EnmNoiseTypes.SPL2_HALF_SECOND_REPORT_TYPE,
									oneMinuteInputs.startTime.Ticks, oneMinuteInputs.lmaxSamples[ 1 ] ) );
							}
							else
							{
								noiseAcquisition.PushData( new EnmOneMinuteReport( EnmNoiseTypes.LEQ_HALF_SECOND_REPORT_TYPE,
									oneMinuteInputs.startTime.Ticks, oneMinuteInputs.leqSamples[ 0 ] ) );
								noiseAcquisition.PushData( new EnmOneMinuteReport( EnmNoiseTypes.SPL_HALF_SECOND_REPORT_TYPE,
									oneMinuteInputs.startTime.Ticks, oneMinuteInputs.lmaxSamples[ 0 ] ) );
							}
						}
						else
						{
							noiseAcquisition.PushData( new EnmOneMinuteReport( EnmNoiseTypes.LEQ_HALF_SECOND_REPORT_TYPE,
								oneMinuteInputs.startTime.Ticks, oneMinuteInputs.leqSamples[ 0 ] ) );
							noiseAcquisition.PushData( new EnmOneMinuteReport( EnmNoiseTypes.SPL_HALF_SECOND_REPORT_TYPE,
								oneMinuteInputs.startTime.Ticks, oneMinuteInputs.lmaxSamples[ 0 ] ) );

							noiseAcquisition.PushData( new EnmOneMinuteReport( EnmNoiseTypes.LEQ2_HALF_SECOND_REPORT_TYPE,
								oneMinuteInputs.startTime.Ticks, oneMinuteInputs.leqSamples[ 1 ] ) );
							noiseAcquisition.PushData( new EnmOneMinuteReport( EnmNoiseTypes.SPL2_HALF_SECOND_REPORT_TYPE,
								oneMinuteInputs.startTime.Ticks, oneMinuteInputs.lmaxSamples[ 1 ] ) );
						}
						noiseAcquisition.PushData( new EnmOneMinuteReport( EnmNoiseTypes.LPEAK_HALF_SECOND_REPORT_TYPE,
							oneMinuteInputs.startTime.Ticks, oneMinuteInputs.lpeakSamples ) );
						noiseAcquisition.PushData( new EnmSpectraReport( ( fullOctave ? EnmNoiseTypes.OCTAVE_SPECTRA_HALF_SECOND_REPORT_TYPE :
							EnmNoiseTypes.THIRD_OCTAVE_SPECTRA_HALF_SECOND_REPORT_TYPE ), oneMinuteInputs.startTime.Ticks, oneMinuteInputs.cpbLeqSamples ) );
						noiseAcquisition.PushData( new EnmPnlPnltReport( EnmNoiseTypes.PNL_HALF_SECOND_REPORT_TYPE,
							oneMinuteInputs.startTime.Ticks, oneMinuteInputs.pnlSamples ) );
						noiseAcquisition.PushData( new EnmPnlPnltReport( EnmNoiseTypes.PNLT_HALF_SECOND_REPORT_TYPE,
							oneMinuteInputs.startTime.Ticks, oneMinuteInputs.pnltSamples ) );
						noiseAcquisition.PushData( new EnmOneMinuteReport( EnmNoiseTypes.LIEQ_HALF_SECOND_REPORT_TYPE,
							oneMinuteInputs.startTime.Ticks, oneMinuteInputs.lieqSamples[ 0 ] ) );
					}
					else
					{
						// Same selection as the half second branch: with no second weighting, B or
						// C sends row 1 under the second types and any other weighting sends row
						// 0.
						if ( ( int )frequencyWeighting2 == -1 )
						{
							if ( frequencyWeighting == FreqWeight.B || frequencyWeighting == FreqWeight.C )
							{
								noiseAcquisition.PushData( new EnmOneMinuteReport( EnmNoiseTypes.LEQ2_ONE_SECOND_REPORT_TYPE,
									oneMinuteInputs.startTime.Ticks, oneMinuteInputs.leqSamples[ 1 ] ) );
								noiseAcquisition.PushData( new EnmOneMinuteReport( EnmNoiseTypes.SPL2_ONE_SECOND_REPORT_TYPE,
									oneMinuteInputs.startTime.Ticks, oneMinuteInputs.lmaxSamples[ 1 ] ) );
							}
							else
							{
								noiseAcquisition.PushData( new EnmOneMinuteReport( EnmNoiseTypes.LEQ_ONE_SECOND_REPORT_TYPE,
									oneMinuteInputs.startTime.Ticks, oneMinuteInputs.leqSamples[ 0 ] ) );
								noiseAcquisition.PushData( new EnmOneMinuteReport( EnmNoiseTypes.SPL_ONE_SECOND_REPORT_TYPE,
									oneMinuteInputs.startTime.Ticks, oneMinuteInputs.lmaxSamples[ 0 ] ) );
							}
						}
						else
						{
							noiseAcquisition.PushData( new EnmOneMinuteReport( EnmNoiseTypes.LEQ_ONE_SECOND_REPORT_TYPE,
								oneMinuteInputs.startTime.Ticks, oneMinuteInputs.leqSamples[ 0 ] ) );
							noiseAcquisition.PushData( new EnmOneMinuteReport( EnmNoiseTypes.SPL_ONE_SECOND_REPORT_TYPE,
								oneMinuteInputs.startTime.Ticks, oneMinuteInputs.lmaxSamples[ 0 ] ) );

							noiseAcquisition.PushData( new EnmOneMinuteReport( EnmNoiseTypes.LEQ2_ONE_SECOND_REPORT_TYPE,
								oneMinuteInputs.startTime.Ticks, oneMinuteInputs.leqSamples[ 1 ] ) );
							noiseAcquisition.PushData( new EnmOneMinuteReport( EnmNoiseTypes.SPL2_ONE_SECOND_REPORT_TYPE,
								oneMinuteInputs.startTime.Ticks, oneMinuteInputs.lmaxSamples[ 1 ] ) );
						}
						noiseAcquisition.PushData( new EnmOneMinuteReport( EnmNoiseTypes.LPEAK_ONE_SECOND_REPORT_TYPE,
							oneMinuteInputs.startTime.Ticks, oneMinuteInputs.lpeakSamples ) );
						noiseAcquisition.PushData( new EnmSpectraReport( ( fullOctave ? EnmNoiseTypes.OCTAVE_SPECTRA_ONE_SECOND_REPORT_TYPE :
							EnmNoiseTypes.THIRD_OCTAVE_SPECTRA_ONE_SECOND_REPORT_TYPE ), oneMinuteInputs.startTime.Ticks, oneMinuteInputs.cpbLeqSamples ) );
						noiseAcquisition.PushData( new EnmPnlPnltReport( EnmNoiseTypes.PNL_ONE_SECOND_REPORT_TYPE,
							oneMinuteInputs.startTime.Ticks, oneMinuteInputs.pnlSamples ) );
						noiseAcquisition.PushData( new EnmPnlPnltReport( EnmNoiseTypes.PNLT_ONE_SECOND_REPORT_TYPE,
							oneMinuteInputs.startTime.Ticks, oneMinuteInputs.pnltSamples ) );
						noiseAcquisition.PushData( new EnmOneMinuteReport( EnmNoiseTypes.LIEQ_ONE_SECOND_REPORT_TYPE,
							oneMinuteInputs.startTime.Ticks, oneMinuteInputs.lieqSamples[ 0 ] ) );
					}

					// One second wind data
					noiseAcquisition.PushData( new EnmOneSecondWind( EnmNoiseTypes.WIND_ONE_SECOND_REPORT_TYPE,
						oneMinuteInputs.startTime.Ticks, oneMinuteInputs.windDirection, oneMinuteInputs.windSpeed ) );
				}

				// Reset for each Compute tick, then set by the short report block and again by the
				// event report block.
				string soundRecordingFilepath = null;

				// Handle data stored in 'variable minute data exchanged' module
				if ( variableMinuteInputs.endOfData && noiseAcquisition != null )
				{
					// The recording path goes with the short report only in ShortReport mode.
					if ( recordingMode == PRIROLOR.BasicEnv.Application.NMTSoundRecordingMode.ShortReport )
					{
						soundRecordingFilepath = soundRecordingInputs.filePath;
					}
					else
					{
						soundRecordingFilepath = null;
					}
					// The stop time is moved back by one sample period: 5,000,000 ticks with half
					// second samples and 10,000,000 ticks with one second samples. The recording
					// end is the block start plus soundRecordingInputs.timeDuration, added
					// directly to the start ticks.
					noiseAcquisition.PushData( new EnmShortReport( setupInfo.shortReportType,
						setupInfo.halfSecond, variableMinuteInputs.startTime.Ticks,
						variableMinuteInputs.stopTime.Ticks - TimeSpan.TicksPerSecond /
						( setupInfo.halfSecond ? 2 : 1 ), variableMinuteInputs.lnPercentages,
						variableMinuteInputs.lnValues, variableMinuteInputs.leq, variableMinuteInputs.lmin,
						variableMinuteInputs.lmax, variableMinuteInputs.lieq, variableMinuteInputs.leq2,
						soundRecordingFilepath, variableMinuteInputs.startTime.Ticks + soundRecordingInputs.timeDuration ) );
				}

				// Handle data stored in 'one hour data exchanged' module
				if ( eventInputs.endOfOneHourData && noiseAcquisition != null )
				{
					// Triggered by the event module's end-of-one-hour flag rather than a flag on
					// oneHourInputs, and the distribution start level is taken from
					// oneMinuteInputs. The stop time is moved back by one sample period as for the
					// short report.
					noiseAcquisition.PushData( new EnmOneHourReport( setupInfo.oneHourReportType,
						setupInfo.halfSecond, oneHourInputs.startTime.Ticks, oneHourInputs.stopTime.Ticks -
						TimeSpan.TicksPerSecond / ( setupInfo.halfSecond ? 2 : 1 ),
						oneHourInputs.distribution, oneHourInputs.overRangePercent,
						oneHourInputs.underRangePercent, oneMinuteInputs.distributionStartLevelOutput,
						oneHourInputs.stdDev, oneHourInputs.lmaxLeq, oneHourInputs.lminLeq, oneHourInputs.lmax,
						oneHourInputs.lmin, oneHourInputs.mean, oneHourInputs.leq, eventInputs.leqBackground,
						eventInputs.leqEvent, oneHourInputs.overload, oneHourInputs.lieq,
						oneHourInputs.leq2 ) );
					// The GPS report is sent only when at least one valid GPS sample was counted
					// in the hour.
					if ( oneHourInputs.gpsDataValidCount > 0 )
					{
						noiseAcquisition.PushData( new EnmGPSReport( EnmNoiseTypes.GPS_REPORT_TYPE, setupInfo.halfSecond,
						oneHourInputs.startTime.Ticks, oneHourInputs.stopTime.Ticks -
						TimeSpan.TicksPerSecond / ( setupInfo.halfSecond ? 2 : 1 ),
						oneHourInputs.longitude, oneHourInputs.latitude, oneHourInputs.altitude,
						oneHourInputs.positionError, oneHourInputs.timeStamp.Ticks, oneHourInputs.gpsDataCount,
						oneHourInputs.gpsDataValidCount, oneHourInputs.longitudeMin, oneHourInputs.longitudeMax,
						oneHourInputs.latitudeMin, oneHourInputs.latitudeMax ) );
					}
					// The health report is sent with every one-hour block, with or without GPS
					// data.
					noiseAcquisition.PushData( new EnmOneHourHealthReport( EnmNoiseTypes.ONE_HOUR_HEALTH_REPORT_TYPE,
						oneHourInputs.startTime.Ticks, oneHourInputs.ubTemperature, oneHourInputs.ubBatteryVoltage,
						oneHourInputs.ubMainsVoltage, oneHourInputs.ubDcVoltage ) );
				}

				// Handle data stored in 'time synchronization data exchanged' module
				if ( timeSyncInputs.endOfData && noiseAcquisition != null )
				{
					// Pushed each time the time synchronization module flags end of data, with the
					// module's deviation and latency as they stand.
					noiseAcquisition.PushData( new EnmTimeSyncReport( EnmNoiseTypes.TIMESYNC_REPORT_TYPE, timeSyncInputs.startTime.Ticks,
						timeSyncInputs.deviation, timeSyncInputs.latency ) );
				}

				// Handle data stored in 'event data exchanged' module
				if ( eventInputs.endOfData && noiseAcquisition != null )
				{
					// The recording path goes with the event report only in EventReport mode.
					if ( recordingMode == PRIROLOR.BasicEnv.Application.NMTSoundRecordingMode.EventReport )
					{
						soundRecordingFilepath = soundRecordingInputs.filePath;
					}
					else
					{
						soundRecordingFilepath = null;
					}
					// The two spectra event types are sent only with one second samples, and any
					// other event type only with half second samples; the other combinations push
					// no event report.
					if ( setupInfo.noiseEventReportType == EnmNoiseTypes.EVENT_SPECTRA_REPORT_TYPE || setupInfo.noiseEventReportType == EnmNoiseTypes.EVENT_SPECTRA_REPORT_SWP27_TYPE )
					{
						if ( !setupInfo.halfSecond )
						{
							// Maps the application's trigger type onto the spectra report's own
							// trigger enumeration.
							NMTStreamer.EnmNoiseEventSpectraReport.TriggerType eventTriggerType = NMTStreamer.EnmNoiseEventSpectraReport.TriggerType.LEQ;
							// Any trigger value not listed keeps the initial LEQ.
							switch ( eventInputs.triggerType )
							{
								case PRIROLOR.BasicEnv.Application.EventTriggerType.Leq:
								{
									eventTriggerType = NMTStreamer.EnmNoiseEventSpectraReport.TriggerType.LEQ;
									break;
								}
								case PRIROLOR.BasicEnv.Application.EventTriggerType.Spl:
								{
									eventTriggerType = NMTStreamer.EnmNoiseEventSpectraReport.TriggerType.SPL;
									break;
								}
								case PRIROLOR.BasicEnv.Application.EventTriggerType.Leq2:
								{
									eventTriggerType =
										NMTStreamer.EnmNoiseEventSpectraReport.TriggerType.LEQ2;
									break;
								}
								case PRIROLOR.BasicEnv.Application.EventTriggerType.Spl2:
								{
									eventTriggerType = NMTStreamer.EnmNoiseEventSpectraReport.TriggerType.SPL2;
									break;
								}
							}
							// The end of the recording is the event start plus
							// soundRecordingInputs.timeDuration, added directly to the start
							// ticks.
							noiseAcquisition.PushData( new EnmNoiseEventSpectraReport( setupInfo.noiseEventReportType,
								eventInputs.startTime.Ticks, eventInputs.stopTime.Ticks, eventInputs.splMaxTime.Ticks,
								eventInputs.splMax, eventInputs.leqMaxTime.Ticks, eventInputs.leqMax, setupInfo.halfSecond,
								eventInputs.minDuration, eventInputs.endDuration, eventInputs.maxDuration,
								eventTriggerType, eventInputs.setl, eventInputs.cpbLeq, eventInputs.epnl,
								eventInputs.t10Duration, eventInputs.sel, eventInputs.selT10, eventInputs.leq,
								eventInputs.leq2, eventInputs.leq2_1,
								eventInputs.noEventLevels, eventInputs.eventLevels,
								eventInputs.windSpeed_centiMeterPrSec, eventInputs.humidity_centiPercent,
								eventInputs.windDirection_centiDeg, eventInputs.temperature_centiCelcius,
								setupInfo.completeEventSpectra, eventInputs.noEventSpectra, eventInputs.eventSpectra,
								soundRecordingFilepath, eventInputs.startTime.Ticks + soundRecordingInputs.timeDuration ) );
						}
					}
					else
					{
						if ( setupInfo.halfSecond )
						{
							// Same mapping as the spectra branch, onto the plain event report's
							// trigger enumeration; unlisted values keep LEQ.
							NMTStreamer.EnmNoiseEventReport.TriggerType eventTriggerType = NMTStreamer.EnmNoiseEventReport.TriggerType.LEQ;
							switch ( eventInputs.triggerType )
							{
								case PRIROLOR.BasicEnv.Application.EventTriggerType.Leq:
								{
									eventTriggerType = NMTStreamer.EnmNoiseEventReport.TriggerType.LEQ;
									break;
								}
								case PRIROLOR.BasicEnv.Application.EventTriggerType.Spl:
								{
									eventTriggerType = NMTStreamer.EnmNoiseEventReport.TriggerType.SPL;
									break;
								}
								case PRIROLOR.BasicEnv.Application.EventTriggerType.Leq2:
								{
									eventTriggerType =
										NMTStreamer.EnmNoiseEventReport.TriggerType.LEQ2;
									break;
								}
								case PRIROLOR.BasicEnv.Application.EventTriggerType.Spl2:
								{
									eventTriggerType = NMTStreamer.EnmNoiseEventReport.TriggerType.SPL2;
									break;
								}
							}
							// The wind speed sent is the event maximum when the setup asks for it,
							// otherwise the event value; the two literal zeros are passed
							// unchanged.
							noiseAcquisition.PushData( new EnmNoiseEventReport( setupInfo.noiseEventReportType,
								eventInputs.startTime.Ticks, eventInputs.stopTime.Ticks,
								eventInputs.splMaxTime.Ticks, eventInputs.splMax,
								eventInputs.leqMaxTime.Ticks, eventInputs.leqMax, 0, eventInputs.noSamples,
								eventInputs.compressionFactor, eventInputs.minDuration,
								eventInputs.endDuration, eventInputs.maxDuration, eventInputs.t10Duration,
								eventInputs.cpbLeq, eventInputs.samples, 0, eventInputs.setl,
								eventInputs.epnl, eventInputs.selT10, eventInputs.sel, eventInputs.leq,
								eventInputs.leq2, eventInputs.leq2_1,
								( setupInfo.eventMaxWindSpeed ? eventInputs.maxWindSpeed_MeterPrSec :
								eventInputs.windSpeed_MeterPrSec ), eventTriggerType, soundRecordingFilepath,
								eventInputs.startTime.Ticks + soundRecordingInputs.timeDuration ) );
						}
					}
				}

				// Handle data stored in 'weather data exchanged' module
				if ( weatherInputs.endOfData && noiseAcquisition != null )
				{
					// Each weather group is sent only when its count is above zero: R1 gives wind
					// speed and direction, R2 temperature, humidity and pressure, R3 rain and R5
					// internal temperature and external power. All use the same stop time moved
					// back by one sample period.
					if ( weatherInputs.weatherCountR1 > 0 )
					{
						noiseAcquisition.PushData( new EnmWeatherReport( EnmNoiseTypes.WEATHER_WIND_SPEED_REPORT_TYPE,
							setupInfo.halfSecond, weatherInputs.startTime.Ticks, weatherInputs.stopTime.Ticks -
							TimeSpan.TicksPerSecond / ( setupInfo.halfSecond ? 2 : 1 ), ( int )weatherInputs.windSpeedMin,
							( int )weatherInputs.windSpeedAverage, ( int )weatherInputs.windSpeedMax ) );
						noiseAcquisition.PushData( new EnmWeatherReport( EnmNoiseTypes.WEATHER_WIND_DIRECTION_REPORT_TYPE,
							setupInfo.halfSecond, weatherInputs.startTime.Ticks, weatherInputs.stopTime.Ticks -
							TimeSpan.TicksPerSecond / ( setupInfo.halfSecond ? 2 : 1 ), ( int )weatherInputs.windDirectionMin,
							( int )weatherInputs.windDirectionAverage, ( int )weatherInputs.windDirectionMax ) );
					}
					if ( weatherInputs.weatherCountR2 > 0 )
					{
						noiseAcquisition.PushData( new EnmWeatherReport( EnmNoiseTypes.WEATHER_TEMPERATURE_REPORT_TYPE,
							setupInfo.halfSecond, weatherInputs.startTime.Ticks, weatherInputs.stopTime.Ticks -
							TimeSpan.TicksPerSecond / ( setupInfo.halfSecond ? 2 : 1 ), ( int )weatherInputs.temperatureMin,
							( int )weatherInputs.temperatureAverage, ( int )weatherInputs.temperatureMax ) );
						noiseAcquisition.PushData( new EnmWeatherReport( EnmNoiseTypes.WEATHER_HUMIDITY_REPORT_TYPE,
							setupInfo.halfSecond, weatherInputs.startTime.Ticks, weatherInputs.stopTime.Ticks -
							TimeSpan.TicksPerSecond / ( setupInfo.halfSecond ? 2 : 1 ), ( int )weatherInputs.humidityMin,
							( int )weatherInputs.humidityAverage, ( int )weatherInputs.humidityMax ) );
						noiseAcquisition.PushData( new EnmWeatherReport( EnmNoiseTypes.WEATHER_PRESSURE_REPORT_TYPE,
							setupInfo.halfSecond, weatherInputs.startTime.Ticks, weatherInputs.stopTime.Ticks -
							TimeSpan.TicksPerSecond / ( setupInfo.halfSecond ? 2 : 1 ), ( int )weatherInputs.pressureMin,
							( int )weatherInputs.pressureAverage, ( int )weatherInputs.pressureMax ) );
					}
					if ( weatherInputs.weatherCountR3 > 0 )
					{
						noiseAcquisition.PushData( new EnmWeatherReport( EnmNoiseTypes.WEATHER_RAIN_GAUGE_REPORT_TYPE,
							setupInfo.halfSecond, weatherInputs.startTime.Ticks, weatherInputs.stopTime.Ticks -
							TimeSpan.TicksPerSecond / ( setupInfo.halfSecond ? 2 : 1 ), ( int )weatherInputs.rainGaugeMin,
							( int )weatherInputs.rainGaugeAverage, ( int )weatherInputs.rainGaugeMax ) );
					}
					if ( weatherInputs.weatherCountR5 > 0 )
					{
						noiseAcquisition.PushData( new EnmWeatherReport( EnmNoiseTypes.WEATHER_INTERNAL_TEMPERATURE_REPORT_TYPE,
							setupInfo.halfSecond, weatherInputs.startTime.Ticks, weatherInputs.stopTime.Ticks -
							TimeSpan.TicksPerSecond / ( setupInfo.halfSecond ? 2 : 1 ), ( int )weatherInputs.internalTemperatureMin,
							( int )weatherInputs.internalTemperatureAverage, ( int )weatherInputs.internalTemperatureMax ) );
						noiseAcquisition.PushData( new EnmWeatherReport( EnmNoiseTypes.WEATHER_EXTERNAL_POWER_REPORT_TYPE,
							setupInfo.halfSecond, weatherInputs.startTime.Ticks, weatherInputs.stopTime.Ticks -
							TimeSpan.TicksPerSecond / ( setupInfo.halfSecond ? 2 : 1 ), ( int )weatherInputs.externalPowerMin,
							( int )weatherInputs.externalPowerAverage, ( int )weatherInputs.externalPowerMax ) );
					}
				}

				// Handle data stored in 'alarm data exchanged' module
				if ( alarmInputs.endOfDoorAlarmData && noiseAcquisition != null )
				{
					// Each alarm is sent when its own end flag is set, stamped with that alarm's
					// time and state.
					noiseAcquisition.PushData( new EnmAlarmReport( EnmNoiseTypes.DOOR_ALARM_REPORT_TYPE,
						alarmInputs.doorAlarmTime.Ticks, alarmInputs.doorOpen ) );
				}
				if ( alarmInputs.endOfMainsAlarmData && noiseAcquisition != null )
				{
					noiseAcquisition.PushData( new EnmAlarmReport( EnmNoiseTypes.POWER_ALARM_REPORT_TYPE,
						alarmInputs.mainsAlarmTime.Ticks, alarmInputs.mainsOn ) );
				}
				if ( alarmInputs.endOfVoltageAlarmData && noiseAcquisition != null )
				{
					// The battery alarm carries the negation of voltageHigh, so a high voltage is
					// reported as false.
					noiseAcquisition.PushData( new EnmAlarmReport( EnmNoiseTypes.BATTERY_ALARM_REPORT_TYPE,
						alarmInputs.voltageAlarmTime.Ticks, !alarmInputs.voltageHigh ) );
				}
				if ( alarmInputs.endOfTemperatureAlarmData && noiseAcquisition != null )
				{
					noiseAcquisition.PushData( new EnmAlarmReport( EnmNoiseTypes.TEMPERATURE_ALARM_REPORT_TYPE,
						alarmInputs.temperatureAlarmTime.Ticks, alarmInputs.temperatureHigh ) );
				}
				if ( alarmInputs.endOfModemPowerAlarmData && noiseAcquisition != null )
				{
					noiseAcquisition.PushData( new EnmAlarmReport( EnmNoiseTypes.ROUTER_POWER_ALARM_REPORT_TYPE,
						alarmInputs.modemPowerAlarmTime.Ticks, alarmInputs.modemPowerOn ) );
				}

				// Handle data stored in 'calibration data exchanged' module
				if ( cicInputs.endOfData && noiseAcquisition != null )
				{
					// An actuator setup sends an actuator report without the calibration level,
					// otherwise a calibration report including cicLevel.
					if ( !setupInfo.actuator )
					{
						noiseAcquisition.PushData( new EnmCalibrationReport( EnmNoiseTypes.CALIBRATION_REPORT_TYPE,
							cicInputs.startTime.Ticks, cicInputs.leqUnder, cicInputs.cicLevel, cicInputs.leqBefore,
							cicInputs.leqAfter ) );
					}
					else
					{
						noiseAcquisition.PushData( new EnmActuatorReport( EnmNoiseTypes.ACTUATOR_REPORT_TYPE,
							cicInputs.startTime.Ticks, cicInputs.leqUnder, cicInputs.leqBefore, cicInputs.leqAfter ) );
					}
				}

				// Handle data stored in 'setup data exchanged' module
				if ( setupInputs.endOfData )
				{
					machine.PushEnmResourceInfoReport();
				}

				// Raised on every running Compute tick, even when no module had data to push.
				OnNewData();
			}
		}

		/// <summary>
		/// Overload parameters become undefined again and show their undefined value false, and the
		/// elapsed time becomes undefined with a zero value.
		/// </summary>
		protected internal override void ResetParameters()
		{
			base.ResetParameters();

			momentaryOverloadParameter.Undefined			= true;
			persistentOverloadParameter.Undefined			= true;
			elapsedTimeParameter.UndefinedValue				= TimeSpan.Zero;
			elapsedTimeParameter.Undefined					= true;
		}

		/// <summary>
		/// The base update and the values here are written under the same critical section, and the
		/// finally block both leaves it and signals updateDoneEvent, even if a read throws.
		/// </summary>
		protected internal override void UpdateParameters()
		{
			try
			{
				criticalSectionupdateParameters.Enter();

				base.UpdateParameters();

				momentaryOverloadParameter.SetValue( momentaryOverload );
				persistentOverloadParameter.SetValue( persistentOverload );
				// Milliseconds to ticks: 1,500 ms times 10,000 gives 15,000,000 ticks, a TimeSpan
				// of 1.5 seconds.
				TimeSpan elapsedTime = new TimeSpan( leqAveragerInputs.elapsedTime * TimeSpan.TicksPerMillisecond );
				elapsedTimeParameter.ValueTimeSpan = elapsedTime;
				calibrationStateParameter.SetValue( calibrationStateInput[ 0 ] );
			}
			finally
			{
				criticalSectionupdateParameters.Leave();
				updateDoneEvent.Set();
			}
		}

		/// <summary>
		/// Replaces the object given to the constructor; with null, Compute pushes no realtime
		/// levels and no module reports, though the setup block still runs.
		/// </summary>
		[CLSCompliant(false)]
		public INoiseAcquisition NoiseAcquisition
		{
			set
			{
				noiseAcquisition = value;
			}
		}

		/// <summary>
		/// Read on each Compute tick, so a change applies to the next short or event report pushed.
		/// </summary>
		public NMTSoundRecordingMode RecordingMode
		{
			set
			{
				recordingMode = value;
			}
		}
	}
}
