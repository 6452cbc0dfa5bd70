/*
 * Declares the 100 ms sound intensity outputs: broadband pressure, intensity and PI index in Z and
 * A weighting, their CPB spectra, and one bar-graph level per channel. Each entry binds an output
 * name to a selector of the inherited instantaneous inputs plus a signal index. In this way the
 * data the base buffer receives is published under these names. The list is built fresh on each
 * call. The constructor only forwards to the base.
 */
using System;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;
using TPart = PRIROLOR.BasicEnv.Application.EParameterGroup;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// The 100 ms sound intensity values and bar graphs. It shows the same instantaneous inputs as
	/// SIInstDisplayBuffer, under the 100 ms output names.
	/// </summary>
	public class SIFastDisplayBuffer : SIInstDisplayBuffer
	{
		/// <summary>
		/// Marked not CLS-compliant. The base receives null for its third and fifth arguments, so
		/// this buffer never supplies either.
		/// </summary>
		[CLSCompliant(false)]
		public SIFastDisplayBuffer(IMeasurementMachine measurementMachine, ITemplateModelSupport model, IParameterCollection outputParameters)
			: base(measurementMachine, model, null, outputParameters, null)
		{
		}

		/// <summary>
		/// Hides the base builder with new. A caller gets this list only through
		/// SIFastDisplayBuffer.CreateMeasurementOutputs, and no base outputs are included.
		/// </summary>
		public static new System.Collections.ArrayList CreateMeasurementOutputs(IParameterCollection outputParameters, bool measurementsSupported)
		{
			System.Collections.ArrayList measurements = new System.Collections.ArrayList();

			// Broadband entries use the Linst selector with signal indices 0 to 5, in the order
			// pressure Z, pressure A, intensity Z, intensity A, PI index Z and PI index A.
			// Changing that order moves values between outputs.
			measurements.Add( new MeasurementOutput(outputParameters, "PressureZInst100ms", null, 
				OutputParameterGroupIndex.None, 
				(int)MeasurementInputSelector.Linst, 0, 0,
				AnalysisType.BroadBand, DetectorType.Fast, 
				EParameterType.eq, TPart.SIInstantaneous | TPart.SIInstantaneous, 
				EDisplayType.IntensityBroadBand, "PressureZInst100ms", null, null, 
				(int)MeasurementType.BroadBand, measurementsSupported, TChannels.Ch1 ));
			measurements.Add( new MeasurementOutput(outputParameters, "PressureAInst100ms", null, 
				OutputParameterGroupIndex.None, 
				(int)MeasurementInputSelector.Linst, 1, 0,
				AnalysisType.BroadBand, DetectorType.Fast, 
				EParameterType.eq, TPart.SIInstantaneous | TPart.SIInstantaneous, 
				EDisplayType.IntensityBroadBand, "PressureAInst100ms", null, null, 
				(int)MeasurementType.BroadBand, measurementsSupported, TChannels.Ch1 ));
			// Intensity and PI index switch to AnalysisType.IntensityBroadBand and take 2 in the
			// argument after the signal index, where pressure takes 0.
			measurements.Add( new MeasurementOutput(outputParameters, "IntensityZInst100ms", null, 
				OutputParameterGroupIndex.None, 
				(int)MeasurementInputSelector.Linst, 2, 2,
				AnalysisType.IntensityBroadBand, DetectorType.Fast,
				EParameterType.eq, TPart.SIInstantaneous | TPart.SIInstantaneous, 
				EDisplayType.IntensityBroadBand, "IntensityZInst100ms", null, null, 
				(int)MeasurementType.BroadBand, measurementsSupported, TChannels.Ch1 ));
			measurements.Add( new MeasurementOutput(outputParameters, "IntensityAInst100ms", null, 
				OutputParameterGroupIndex.None, 
				(int)MeasurementInputSelector.Linst, 3, 2,
				AnalysisType.IntensityBroadBand, DetectorType.Fast,
				EParameterType.eq, TPart.SIInstantaneous | TPart.SIInstantaneous, 
				EDisplayType.IntensityBroadBand, "IntensityAInst100ms", null, null, 
				(int)MeasurementType.BroadBand, measurementsSupported, TChannels.Ch1 ));
			measurements.Add( new MeasurementOutput(outputParameters, "PIIndexZInst100ms", null, 
				OutputParameterGroupIndex.None, 
				(int)MeasurementInputSelector.Linst, 4, 2,
				AnalysisType.IntensityBroadBand, DetectorType.Fast,
				EParameterType.eq, TPart.SIInstantaneous | TPart.SIInstantaneous, 
				EDisplayType.IntensityBroadBand, "PIIndexInst100ms", null, null,
				(int)MeasurementType.BroadBand, measurementsSupported, TChannels.Ch1 ));
			measurements.Add( new MeasurementOutput(outputParameters, "PIIndexAInst100ms", null, 
				OutputParameterGroupIndex.None, 
				(int)MeasurementInputSelector.Linst, 5, 2,
				AnalysisType.IntensityBroadBand, DetectorType.Fast,
				EParameterType.eq, TPart.SIInstantaneous | TPart.SIInstantaneous, 
				EDisplayType.IntensityBroadBand, "PIIndexInst100ms", null, null,
				(int)MeasurementType.BroadBand, measurementsSupported, TChannels.Ch1 ));
			// CPB entries use the LinstCpb selector with indices 0 to 4 and pass 36 after the
			// index. The two trailing names refer to the A and Z broadband outputs declared above,
			// so renaming one of those means changing it here too.
			measurements.Add( new MeasurementOutput(outputParameters, "PressureCPBZInst100ms", null, 
				OutputParameterGroupIndex.None, 
				(int)MeasurementInputSelector.LinstCpb, 0, 36,
				AnalysisType.CPB, DetectorType.Fast, 
				EParameterType.eq, 0, 
				EDisplayType.IntensityCPB, "PressureCPBZInst100ms", "PressureAInst100ms", "PressureZInst100ms", 
				(int)MeasurementType.BroadBand, measurementsSupported, TChannels.Ch1 ));
			measurements.Add( new MeasurementOutput(outputParameters, "PressureCPBAInst100ms", null, 
				OutputParameterGroupIndex.None, 
				(int)MeasurementInputSelector.LinstCpb, 1, 36,
				AnalysisType.CPB, DetectorType.Fast, 
				EParameterType.eq, 0, 
				EDisplayType.IntensityCPB, "PressureCPBAInst100ms", "PressureAInst100ms", "PressureZInst100ms", 
				(int)MeasurementType.BroadBand, measurementsSupported, TChannels.Ch1 ));
			measurements.Add( new MeasurementOutput(outputParameters, "IntensityCPBZInst100ms", null, 
				OutputParameterGroupIndex.None, 
				(int)MeasurementInputSelector.LinstCpb, 2, 36,
				AnalysisType.IntensityCpb, DetectorType.Fast, 
				EParameterType.eq, 0, 
				EDisplayType.IntensityCPB, "IntensityCPBZInst100ms", "IntensityAInst100ms", "IntensityZInst100ms", 
				(int)MeasurementType.BroadBand, measurementsSupported, TChannels.Ch1 ));
			measurements.Add( new MeasurementOutput(outputParameters, "IntensityCPBAInst100ms", null, 
				OutputParameterGroupIndex.None, 
				(int)MeasurementInputSelector.LinstCpb, 3, 36,
				AnalysisType.IntensityCpb, DetectorType.Fast, 
				EParameterType.eq, 0, 
				EDisplayType.IntensityCPB, "IntensityCPBAInst100ms", "IntensityAInst100ms", "IntensityZInst100ms", 
				(int)MeasurementType.BroadBand, measurementsSupported, TChannels.Ch1 ));
			// The single PI index spectrum has no Z or A suffix and uses index 4, the last
			// LinstCpb slot in this list.
			measurements.Add( new MeasurementOutput(outputParameters, "PIIndexCPBInst100ms", null, 
				OutputParameterGroupIndex.None, 
				(int)MeasurementInputSelector.LinstCpb, 4, 36,
				AnalysisType.IntensityCpb, DetectorType.Fast, 
				EParameterType.eq, 0, 
				EDisplayType.IntensityCPB, "PIIndexCPBInst100ms", "PIIndexAInst100ms", "PIIndexZInst100ms", 
				(int)MeasurementType.BroadBand, measurementsSupported, TChannels.Ch1 ));
			// Bar graphs have their own selector per channel, both at signal index 3 with
			// EParameterType.Inst. The output name and the TChannels value mark the channel.
			measurements.Add( new MeasurementOutput(outputParameters, "LCZF(100ms)", null, 
				OutputParameterGroupIndex.None, 
				(int)MeasurementInputSelector.LinstBarGraphCh1, 3, 0,
				AnalysisType.BroadBand, DetectorType.Fast,
				EParameterType.Inst, 0, 
				EDisplayType.IntensityBroadBand, "LCZF(100ms)", null, null, 
				(int)MeasurementType.BroadBand, measurementsSupported, TChannels.Ch1 ));
			// The Ch2 bar graph is listed for every instrument. Like every other entry, it passes
			// on measurementsSupported.
			measurements.Add( new MeasurementOutput(outputParameters, "LCZF(100ms)-Ch2", null, 
				OutputParameterGroupIndex.None, 
				(int)MeasurementInputSelector.LinstBarGraphCh2, 3, 0,
				AnalysisType.BroadBand, DetectorType.Fast,
				EParameterType.Inst, 0, 
				EDisplayType.IntensityBroadBand, "LCZF(100ms)-Ch2", null, null,
				(int)MeasurementType.BroadBand, measurementsSupported, TChannels.Ch2 ));

			return measurements;
		}
	}
}
