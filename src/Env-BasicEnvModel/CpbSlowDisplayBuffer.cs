/*
 * Extends the base slow display buffer with CPB outputs. CreateMeasurementOutputs appends
 * descriptors for per-band max, min and Leq levels, four broadband SIL-type levels and band
 * statistics to the base list. Compute then fills each descriptor from arrays that the measurement
 * machine hands in through write-only setters. The group number given to each descriptor equals a
 * MeasurementInputSelector value, and that match is how Compute routes it to its array. Each input
 * must be set before Compute reads it.
 */
using System;
using System.Collections;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.Platform.Data;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	public class CPBSlowDisplayBuffer : SLMSlowDisplayBuffer
	{
		/// <summary>
		/// Numbering starts at 35, so each member equals the group number used in
		/// CreateMeasurementOutputs. LeqSIL3 is 42, although its output is registered between PSIL
		/// and TaiSIL.
		/// </summary>
		public enum MeasurementInputSelector
		{
			LmaxCpb = 35,
			LminCpb,
			LeqCpb,
			LeqSIL,
			LeqPSIL,
			LeqTaiSIL,
			StatisticsCpb,
			LeqSIL3,
			noOfMeasurementInputSelectors,
		};

		private int[] statisticsInputCpb;
		/// <summary>
		/// The first index is the row picked by mo.Signal (0 for Fast, 1 for Slow as registered
		/// below); the second index runs over bands.
		/// </summary>
		private short[,] lmaxCpbInput;
		private short[,] lminCpbInput;
		private short[,] leqCpbInput;
		/// <summary>
		/// The broadband arrays are indexed by mo.Signal, and only index 0 is registered.
		/// </summary>
		private short[] leqSILInput;
		private short[] leqPSILInput;
		private short[] leqSIL3Input;
		private short[] leqTaiSILInput;

		#region Output Properties to Measurement Machine
		/// <summary>
		/// These are setters only, so the arrays are held by reference and read during Compute.
		/// </summary>
		public int[] StatisticsInputCpb { set { statisticsInputCpb = value; } }
		public short[,] LmaxCpbInput { set { lmaxCpbInput = value; } }
		public short[,] LminCpbInput { set { lminCpbInput = value; } }
		public short[,] LeqCpbInput { set { leqCpbInput = value; } }
		public short[] LeqSILInput { set { leqSILInput = value; } }
		public short[] LeqPSILInput { set { leqPSILInput = value; } }
		public short[] LeqSIL3Input { set { leqSIL3Input = value; } }
		public short[] LeqTaiSILInput { set { leqTaiSILInput = value; } }
		#endregion

		/// <summary>
		/// This hides the base static method and calls it first, so the base outputs precede the
		/// CPB ones in the returned list.
		/// </summary>
		public static new ArrayList CreateMeasurementOutputs (IParameterCollection outputParameters, bool measurementsSupported)
		{
			ArrayList mos = SLMSlowDisplayBuffer.CreateMeasurementOutputs (outputParameters, measurementsSupported);
			// ********** INDEX OF FIRST CPB MEASUREMENT IS 35 ***********

			mos.Add (new MeasurementOutput (outputParameters, "CPBLACZFmax-Group", null, OutputParameterGroupIndex.Total, 35, 0, (int)CpbBandwidth.MaxNoOfBands, AnalysisType.CPB, DetectorType.Fast, EParameterType.maxmax, EParameterGroup.CpbLmax, EDisplayType.CPBSlow,
				"CPBLACZFmax", "LACFmax", "LCZFmax", 1, measurementsSupported, TChannels.Ch1));
			// The 1 after the group selects the Slow row of the lmax array, where the Fast entry
			// above uses row 0.
			mos.Add (new MeasurementOutput (outputParameters, "CPBLACZSmax-Group", null, OutputParameterGroupIndex.Total, 35, 1, (int)CpbBandwidth.MaxNoOfBands, AnalysisType.CPB, DetectorType.Slow, EParameterType.maxmax, EParameterGroup.CpbLmax, EDisplayType.CPBSlow,
				"CPBLACZSmax", "LACSmax", "LCZSmax", 1, measurementsSupported, TChannels.Ch1));

			mos.Add (new MeasurementOutput (outputParameters, "CPBLACZFmin-Group", null, OutputParameterGroupIndex.Total, 36, 0, (int)CpbBandwidth.MaxNoOfBands, AnalysisType.CPB, DetectorType.Fast, EParameterType.minmin, EParameterGroup.CpbLmin, EDisplayType.CPBSlow,
				"CPBLACZFmin", "LACFmin", "LCZFmin", 1, measurementsSupported, TChannels.Ch1));
			mos.Add (new MeasurementOutput (outputParameters, "CPBLACZSmin-Group", null, OutputParameterGroupIndex.Total, 36, 1, (int)CpbBandwidth.MaxNoOfBands, AnalysisType.CPB, DetectorType.Slow, EParameterType.minmin, EParameterGroup.CpbLmin, EDisplayType.CPBSlow,
				"CPBLACZSmin", "LACSmin", "LCZSmin", 1, measurementsSupported, TChannels.Ch1));

			mos.Add (new MeasurementOutput (outputParameters, "CPBLACZeq-Group", null, OutputParameterGroupIndex.Total, 37, 0, (int)CpbBandwidth.MaxNoOfBands, AnalysisType.CPB, DetectorType.Leq, EParameterType.eq, EParameterGroup.CpbLeq, EDisplayType.CPBSlow,
				"CPBLACZeq", "LACeq", "LCZeq", 1, measurementsSupported, TChannels.Ch1));

			// The count is 0 because Compute reads a single element for broadband groups rather
			// than a band range.
			mos.Add (new MeasurementOutput (outputParameters, "CPBSIL-Group", null, OutputParameterGroupIndex.Total, 38, 0, 0, AnalysisType.BroadBand, DetectorType.Leq, EParameterType.eq, EParameterGroup.Special,
				EDisplayType.CPBSlow,
				"CPBSIL", null, null, 1, measurementsSupported, TChannels.Ch1));
			mos.Add (new MeasurementOutput (outputParameters, "CPBPSIL-Group", null, OutputParameterGroupIndex.Total, 39, 0, 0, AnalysisType.BroadBand, DetectorType.Leq, EParameterType.eq, EParameterGroup.Special,
				EDisplayType.CPBSlow,
				"CPBPSIL", null, null, 1, measurementsSupported, TChannels.Ch1));
			mos.Add (new MeasurementOutput (outputParameters, "CPBSIL3-Group", null, OutputParameterGroupIndex.Total, 42, 0, 0, AnalysisType.BroadBand, DetectorType.Leq, EParameterType.eq, EParameterGroup.Special,
				EDisplayType.CPBSlow,
				"CPBSIL3", null, null, 1, measurementsSupported, TChannels.Ch1));
			mos.Add (new MeasurementOutput (outputParameters, "CPBTaiSIL-Group", null, OutputParameterGroupIndex.Total, 40, 0, 0, AnalysisType.BroadBand, DetectorType.Leq, EParameterType.eq, EParameterGroup.Special,
				EDisplayType.CPBSlow,
				"CPBTaiSIL", null, null, 1, measurementsSupported, TChannels.Ch1));
			// The count is counters-plus-extras times the band count, read from one flat int
			// array.
			mos.Add (new MeasurementOutput (outputParameters, "LANCPB-Group", null, OutputParameterGroupIndex.Total, 41, 0, PostProcessingCpb.noLevelCountersPlusExtras*(int)CpbBandwidth.MaxNoOfBands, AnalysisType.StatisticsCpb, DetectorType.None, EParameterType.None, EParameterGroup.CpbLN, EDisplayType.CPBSlow,
                                                                null, null, null, 1, measurementsSupported, TChannels.Ch1));

			return mos;
		}

		public CPBSlowDisplayBuffer(IMeasurementMachine measurementMachine, ITemplateModelSupport model, FrontendBase frontend, IParameterCollection outputParameters, IBasicEnvTemplateModel templateModel) : base(measurementMachine, model, frontend, outputParameters, templateModel)
		{
		}

    protected override void Compute(MeasurementOutput mo)
		{
			// For example, group 36 with Signal 1 selects LminCpb and copies mo.Count values from
			// row 1 (Slow) of lminCpbInput.
			switch ((MeasurementInputSelector)mo.SignalGroup)
			{ 
				case MeasurementInputSelector.StatisticsCpb: mo.SetInt32(statisticsInputCpb, mo.Count); break;
				case MeasurementInputSelector.LmaxCpb: mo.SetDB100(lmaxCpbInput, mo.Signal, mo.Count); break;
				case MeasurementInputSelector.LminCpb: mo.SetDB100(lminCpbInput, mo.Signal, mo.Count); break;
				case MeasurementInputSelector.LeqCpb: mo.SetDB100(leqCpbInput, mo.Signal, mo.Count); break;
				case MeasurementInputSelector.LeqSIL: mo.SetDB100(leqSILInput[mo.Signal]); break;
				case MeasurementInputSelector.LeqPSIL: mo.SetDB100(leqPSILInput[mo.Signal]); break;
				case MeasurementInputSelector.LeqSIL3: mo.SetDB100(leqSIL3Input[mo.Signal]); break;
				case MeasurementInputSelector.LeqTaiSIL: mo.SetDB100(leqTaiSILInput[mo.Signal]); break;
				// Any group outside this enum, including the base class's own groups, is computed
				// by the base class.
				default: base.Compute(mo); break;
			}
		}
	}
}
