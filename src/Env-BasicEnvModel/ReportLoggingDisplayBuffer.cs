/*
 * Extends the broadband report buffer with the band spectra, speech interference levels and band
 * statistics of a report period. The owner hands over the input arrays through write-only
 * properties. Compute then switches on each output's signal group and writes that value stamped
 * with the start time. Any group this class does not know is passed on to the base class.
 */
using System;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// Display buffer of the report values of the enhanced logging CPB template: the broadband
	/// report values plus the band spectra, the speech interference levels and the band statistics.
	/// </summary>
	public class ReportLoggingDisplayBuffer : ReportLoggingSLMDisplayBuffer
	{
		/// <summary>
		/// Input selectors added to those of the broadband report buffer.
		/// </summary>
		public new enum MeasurementInputSelector
		{
			/// <summary>
			/// Numbering starts at 40, above the base selectors, because Compute casts SignalGroup
			/// to this enum and hands every unmatched value to the base. Overlapping values would
			/// hide base outputs.
			/// </summary>
			LmaxCpb = 40,
			LminCpb,
			LeqCpb,
			LeqSIL,
			LeqPSIL,
			LeqSIL3,
			LeqTaiSIL,
			StatisticsCpb,
			noOfMeasurementInputSelectors
		}

		/// <summary>
		/// Each input stays null until its setter runs, and until then Compute writes nothing for
		/// that selector.
		/// </summary>
		private short[,] lmaxCpbInput;
		private short[,] lminCpbInput;
		private short[,] leqCpbInput;
		private short[] leqSILInput;
		private short[] leqPSILInput;
		private short[] leqSIL3Input;
		private short[] leqTaiSILInput;
		private int[] statisticsInputCpb;

		public short[,] LmaxCpbInput { set { lmaxCpbInput = value; } }
		public short[,] LminCpbInput { set { lminCpbInput = value; } }
		public short[,] LeqCpbInput { set { leqCpbInput = value; } }
		public short[] LeqSILInput { set { leqSILInput = value; } }
		public short[] LeqPSILInput { set { leqPSILInput = value; } }
		public short[] LeqSIL3Input { set { leqSIL3Input = value; } }
		public short[] LeqTaiSILInput { set { leqTaiSILInput = value; } }
		public int[] StatisticsInputCpb { set { statisticsInputCpb = value; } }

		/// <summary>
		/// Constructor
		/// </summary>
		public ReportLoggingDisplayBuffer(IMeasurementMachine measurementMachine, ITemplateModelSupport model, FrontendBase frontend, IParameterCollection outputParameters)
			: base(measurementMachine, model, frontend, outputParameters)
		{
		}

		protected override void Compute(MeasurementOutput mo)
		{
			DateTimeZone time = startDateTimeZone;
			switch ((MeasurementInputSelector)mo.SignalGroup)
			{
				case MeasurementInputSelector.LmaxCpb:
					SetBands(mo, lmaxCpbInput, time);
					break;
				case MeasurementInputSelector.LminCpb:
					SetBands(mo, lminCpbInput, time);
					break;
				case MeasurementInputSelector.LeqCpb:
					SetBands(mo, leqCpbInput, time);
					break;
				case MeasurementInputSelector.LeqSIL:
					SetLevel(mo, leqSILInput, time);
					break;
				case MeasurementInputSelector.LeqPSIL:
					SetLevel(mo, leqPSILInput, time);
					break;
				case MeasurementInputSelector.LeqSIL3:
					SetLevel(mo, leqSIL3Input, time);
					break;
				case MeasurementInputSelector.LeqTaiSIL:
					SetLevel(mo, leqTaiSILInput, time);
					break;
				case MeasurementInputSelector.StatisticsCpb:
					// Unlike the other groups, the statistics are written as one whole array sized
					// by mo.Count rather than indexed by mo.Signal.
					if (statisticsInputCpb != null)
					{
						mo.SetInt32(statisticsInputCpb, mo.Count, time);
					}
					break;
				default:
					base.Compute(mo);
					break;
			}
		}

		private static void SetBands(MeasurementOutput mo, short[,] input, DateTimeZone time)
		{
			// Row mo.Signal must exist in the first dimension. With a [3, n] input, signal 3 is
			// skipped and no value is set.
			if (input != null && mo.Signal < input.GetLength(0))
			{
				mo.SetDB100(input, mo.Signal, mo.Count, time);
			}
		}

		private static void SetLevel(MeasurementOutput mo, short[] input, DateTimeZone time)
		{
			// mo.Signal picks one level from the array, and an index at or past the end writes
			// nothing.
			if (input != null && mo.Signal < input.Length)
			{
				mo.SetDB100(input[mo.Signal], time);
			}
		}
	}
}
