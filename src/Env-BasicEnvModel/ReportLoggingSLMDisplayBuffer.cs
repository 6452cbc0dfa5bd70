/*
 * Turns the report-period values of the enhanced logging into measurement outputs.
 * CreateMeasurementOutputs builds the base logging outputs under the Report group index and
 * appends the peak-count, peak-time and maximum LAeqdT groups. At run time the owner fills the
 * input arrays, and Compute writes each value while deferring unknown signal groups to the base.
 * The overrides tie the buffer to the Report group, to the ResetPeriodReport command and to the
 * machine's report recording.
 */
using System;
using System.Collections;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Storage;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// Display buffer of the report values of the enhanced logging: at the end of each report
	/// period (the frontend sends ResetPeriodReport) the values are stored in the "-Report"
	/// members of the groups and the saved ones are written to the report recording.
	/// </summary>
	public class ReportLoggingSLMDisplayBuffer : LoggingSLMDisplayBuffer
	{
		/// <summary>
		/// Input selectors added to those of the logging buffer.
		/// </summary>
		public new enum MeasurementInputSelector
		{
			/// <summary>
			/// Starts at 31 so these selectors follow the base ones, and the CPB subclass continues
			/// from 40. Values must stay distinct across all levels, because Compute falls through
			/// to the base when nothing matches.
			/// </summary>
			PeaksOver = 31,
			PeaksUpperLimit,
			PeaksLowerLimit,
			TimeOfMaxPeak,
			MaxLAeqdT,
			noOfMeasurementInputSelectors
		}

		private int[] peaksOverInput;
		private int[] peaksUpperLimitInput;
		private int[] peaksLowerLimitInput;
		private DateTimeZone[] timeOfMaxPeakInput;
		private short[] maxLAeqdTInput;

		public int[] PeaksOverInput { set { peaksOverInput = value; } }
		public int[] PeaksUpperLimitInput { set { peaksUpperLimitInput = value; } }
		public int[] PeaksLowerLimitInput { set { peaksLowerLimitInput = value; } }
		public DateTimeZone[] TimeOfMaxPeakInput { set { timeOfMaxPeakInput = value; } }
		public short[] MaxLAeqdTInput { set { maxLAeqdTInput = value; } }

		/// <summary>
		/// Creates the outputs of the report values (the "-Report" members of the groups).
		/// </summary>
		public static ArrayList CreateMeasurementOutputs(IParameterCollection outputParameters, bool measurementsSupported)
		{
			OutputParameterGroupIndex index = OutputParameterGroupIndex.Report;
			// The base builder gets the Report index and true. It creates its outputs first, and
			// the five report-only groups are then appended to the same list.
			ArrayList list = LoggingSLMDisplayBuffer.CreateMeasurementOutputs(outputParameters, measurementsSupported, true, index);
			Add(list, index, outputParameters, "ACZPeaksLimit-Group", (int)MeasurementInputSelector.PeaksOver, 0, 0, DetectorType.Peak, EParameterType.pksover, EParameterGroup.OccHealthISOEU, measurementsSupported);
			Add(list, index, outputParameters, "ACZPeaksUpper-Group", (int)MeasurementInputSelector.PeaksUpperLimit, 0, 0, DetectorType.Peak, EParameterType.pkupplim, EParameterGroup.OccHealthISOEU, measurementsSupported);
			Add(list, index, outputParameters, "ACZPeaksLower-Group", (int)MeasurementInputSelector.PeaksLowerLimit, 0, 0, DetectorType.Peak, EParameterType.pklowlim, EParameterGroup.OccHealthISOEU, measurementsSupported);
			Add(list, index, outputParameters, "TACZpeak-Group", (int)MeasurementInputSelector.TimeOfMaxPeak, 0, 0, DetectorType.Peak, EParameterType.pkmax, EParameterGroup.Lpeak, measurementsSupported);
			Add(list, index, outputParameters, "MaxLAeqdT-Group", (int)MeasurementInputSelector.MaxLAeqdT, 0, 0, DetectorType.Leq, EParameterType.eq, EParameterGroup.Leq, measurementsSupported);
			return list;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public ReportLoggingSLMDisplayBuffer(IMeasurementMachine measurementMachine, ITemplateModelSupport model, FrontendBase frontend, IParameterCollection outputParameters)
			: base(measurementMachine, model, frontend, outputParameters)
		{
		}

		protected override OutputParameterGroupIndex GroupIndex
		{
			get { return OutputParameterGroupIndex.Report; }
		}

		protected override CommandType PeriodEndCommand
		{
			get { return CommandType.ResetPeriodReport; }
		}

		protected override IStorageOpenRecording CurrentRecording()
		{
			// The recording comes from whichever machine type is running. The enhanced logging SLM
			// machine is tried first, then the enhanced logging machine, and any other machine
			// gives null.
			MeasurementMachineEnhancedLoggingSLM slm = measurementMachine as MeasurementMachineEnhancedLoggingSLM;
			if (slm != null)
			{
				return slm.CurrentReportLoggingRecording;
			}
			MeasurementMachineEnhancedLogging cpb = measurementMachine as MeasurementMachineEnhancedLogging;
			return cpb == null ? null : cpb.CurrentReportLoggingRecording;
		}

		protected override void Compute(MeasurementOutput mo)
		{
			// Every value written in this pass carries startDateTimeZone, which is read once
			// before the switch.
			DateTimeZone time = startDateTimeZone;
			switch ((MeasurementInputSelector)mo.SignalGroup)
			{
				case MeasurementInputSelector.PeaksOver:
					SetCount(mo, peaksOverInput, time);
					break;
				case MeasurementInputSelector.PeaksUpperLimit:
					SetCount(mo, peaksUpperLimitInput, time);
					break;
				case MeasurementInputSelector.PeaksLowerLimit:
					SetCount(mo, peaksLowerLimitInput, time);
					break;
				case MeasurementInputSelector.TimeOfMaxPeak:
					// A time is written only when the array exists, has a slot mo.Signal and that
					// slot holds a time. A null slot leaves the output unset.
					if (timeOfMaxPeakInput != null && mo.Signal < timeOfMaxPeakInput.Length && timeOfMaxPeakInput[mo.Signal] != null)
					{
						mo.SetDateTimeZoneValue(timeOfMaxPeakInput[mo.Signal], time);
					}
					break;
				case MeasurementInputSelector.MaxLAeqdT:
					if (maxLAeqdTInput != null && mo.Signal < maxLAeqdTInput.Length)
					{
						mo.SetDB100(maxLAeqdTInput[mo.Signal], time);
					}
					break;
				default:
					base.Compute(mo);
					break;
			}
		}

		private static void SetCount(MeasurementOutput mo, int[] input, DateTimeZone time)
		{
			// Shared by the three peak counters: a missing array or an out-of-range signal writes
			// nothing.
			if (input != null && mo.Signal < input.Length)
			{
				mo.SetInt32(input[mo.Signal], time);
			}
		}
	}
}
