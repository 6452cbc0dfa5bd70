/*
 * Feeds instantaneous sound-intensity results, bar-graph levels and GPS strings into a fixed set
 * of measurement outputs. CreateMeasurementOutputs tags each output with an input group and a
 * signal number, and the write-only properties supply the input objects. CommandHandler runs every
 * command under the update lock: axis changes resize the CPB outputs, and Timer2 compute ticks
 * copy each output's selected value and raise OnNewData. UpdateParameters publishes the latched
 * overload and underrange flags under the same lock.
 */
using System;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;
using TPart = PRIROLOR.BasicEnv.Application.EParameterGroup;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	public class SIInstDisplayBuffer: DisplayBufferBase
	{
		/// <summary>
		/// Each output's SignalGroup is one of these values, and Compute casts it back to choose
		/// the input source; no output is created with the final count member.
		/// </summary>
		public enum MeasurementInputSelector
		{
			Linst,
			LinstCpb,
			LinstBarGraphCh1,
			LinstBarGraphCh2,
			EnvInst,
			noOfMeasurementInputSelectors
		}

		/// <summary>
		/// Kind of measurement an output holds; its value is the buffer size passed to each output.
		/// </summary>
		protected enum MeasurementType
		{
			BroadBand = 1
		}

		/// <summary>
		/// Latched by Compute and published by UpdateParameters; while their input is null they
		/// keep their last value.
		/// </summary>
		private bool momentaryOverload;
		private bool momentaryUnderrange;
		private IParameter momentaryOverloadParameter;
		private IParameter momentaryUnderrangeParameter;

		/// <summary>
		/// Compute reads element 0 of rows 0 and 1, so a non-null array needs at least two rows,
		/// each with at least one element.
		/// </summary>
		private bool[][] overloadInput;
		private SIInstantaneousInOut siInstantaneousInputs;
		private FrontendBase frontend;
		private GpsDataInOut gpsDataInputs;
		/// <summary>
		/// Indexed by output.Signal, and only index 3 is read, so each array needs at least four
		/// elements.
		/// </summary>
		private short[] lInstBarGraphInputCh1;
		private short[] lInstBarGraphInputCh2;

		#region Init
		/// <summary>
		/// Compute dereferences the intensity, bar-graph and GPS inputs without a null check
		/// whenever an output of that group exists, so all of them must be set before the first
		/// Timer2 compute.
		/// </summary>
		public short[] LInstBarGraphInputCh1{ set{ lInstBarGraphInputCh1 = value;}}
		public short[]LInstBarGraphInputCh2{ set{ lInstBarGraphInputCh2 = value;}}
		public bool[][] OverloadInput{ set{ overloadInput = value;}}
		public SIInstantaneousInOut SIInstantaneousInputs{ set{ siInstantaneousInputs = value;}}
		public GpsDataInOut GpsDataInputs{ set{ gpsDataInputs = value;}}
		#endregion//Init

		#region CreateMeasurementOutputs
		/// <summary>
		/// Builds 15 outputs, all BroadBand-sized and mostly on channel 1. The selector and the
		/// signal number that follows it form the pair Compute switches on, so reordering or
		/// renumbering here needs a matching change in Compute.
		/// </summary>
		public static System.Collections.ArrayList CreateMeasurementOutputs( IParameterCollection outputParameters, bool measurementsSupported)
		{
			System.Collections.ArrayList measurements = new System.Collections.ArrayList();

			// Linst signals 0 to 5 map in Compute to pressureZ, pressureA, intensityZ, intensityA,
			// piIndexZ and piIndexA; signals 2 to 5 are written as arrays.
			measurements.Add( new MeasurementOutput(outputParameters, "PressureZInst", null, 
				OutputParameterGroupIndex.None, 
				(int)MeasurementInputSelector.Linst, 0, 0,
				AnalysisType.BroadBand, DetectorType.Fast, 
				EParameterType.eq, TPart.SIInstantaneous | TPart.SIInstantaneous, 
				EDisplayType.IntensityBroadBand, "PressureZInst", null, null, 
				(int)MeasurementType.BroadBand, measurementsSupported, TChannels.Ch1 ));
			measurements.Add( new MeasurementOutput(outputParameters, "PressureAInst", null, 
				OutputParameterGroupIndex.None, 
				(int)MeasurementInputSelector.Linst, 1, 0,
				AnalysisType.BroadBand, DetectorType.Fast, 
				EParameterType.eq, TPart.SIInstantaneous | TPart.SIInstantaneous, 
				EDisplayType.IntensityBroadBand, "PressureAInst", null, null, 
				(int)MeasurementType.BroadBand, measurementsSupported, TChannels.Ch1 ));

			measurements.Add( new MeasurementOutput(outputParameters, "IntensityZInst", null, 
				OutputParameterGroupIndex.None, 
				(int)MeasurementInputSelector.Linst, 2, 2,
				AnalysisType.IntensityBroadBand, DetectorType.Fast,
				EParameterType.eq, TPart.SIInstantaneous | TPart.SIInstantaneous, 
				EDisplayType.IntensityBroadBand, "IntensityZInst", null, null, 
				(int)MeasurementType.BroadBand, measurementsSupported, TChannels.Ch1 ));
			measurements.Add( new MeasurementOutput(outputParameters, "IntensityAInst", null, 
				OutputParameterGroupIndex.None, 
				(int)MeasurementInputSelector.Linst, 3, 2,
				AnalysisType.IntensityBroadBand, DetectorType.Fast,
				EParameterType.eq, TPart.SIInstantaneous | TPart.SIInstantaneous, 
				EDisplayType.IntensityBroadBand, "IntensityAInst", null, null, 
				(int)MeasurementType.BroadBand, measurementsSupported, TChannels.Ch1 ));

			measurements.Add( new MeasurementOutput(outputParameters, "PIIndexZInst", null, 
				OutputParameterGroupIndex.None, 
				(int)MeasurementInputSelector.Linst, 4, 2,
				AnalysisType.IntensityBroadBand, DetectorType.Fast,
				EParameterType.eq, TPart.SIInstantaneous | TPart.SIInstantaneous, 
				EDisplayType.IntensityBroadBand, "PIIndexInst", null, null,
				(int)MeasurementType.BroadBand, measurementsSupported, TChannels.Ch1 ));
			measurements.Add( new MeasurementOutput(outputParameters, "PIIndexAInst", null, 
				OutputParameterGroupIndex.None, 
				(int)MeasurementInputSelector.Linst, 5, 2,
				AnalysisType.IntensityBroadBand, DetectorType.Fast,
				EParameterType.eq, TPart.SIInstantaneous | TPart.SIInstantaneous, 
				EDisplayType.IntensityBroadBand, "PIIndexInst", null, null,
				(int)MeasurementType.BroadBand, measurementsSupported, TChannels.Ch1 ));

			// Pressure CPB outputs use AnalysisType.CPB, while intensity and PI CPB outputs use
			// IntensityCpb; ForceAxisDescriptorUpdate sizes each output by that type.
			measurements.Add( new MeasurementOutput(outputParameters, "PressureCPBZInst", null, 
				OutputParameterGroupIndex.None, 
				(int)MeasurementInputSelector.LinstCpb, 0, 36,
				AnalysisType.CPB, DetectorType.Fast, 
				EParameterType.eq, 0, 
				EDisplayType.IntensityCPB, "PressureCPBZInst", "PressureAInst", "PressureZInst", 
				(int)MeasurementType.BroadBand, measurementsSupported, TChannels.Ch1 ));
			measurements.Add( new MeasurementOutput(outputParameters, "PressureCPBAInst", null, 
				OutputParameterGroupIndex.None, 
				(int)MeasurementInputSelector.LinstCpb, 1, 36,
				AnalysisType.CPB, DetectorType.Fast, 
				EParameterType.eq, 0, 
				EDisplayType.IntensityCPB, "PressureCPBAInst", "PressureAInst", "PressureZInst", 
				(int)MeasurementType.BroadBand, measurementsSupported, TChannels.Ch1 ));
			measurements.Add( new MeasurementOutput(outputParameters, "IntensityCPBZInst", null, 
				OutputParameterGroupIndex.None, 
				(int)MeasurementInputSelector.LinstCpb, 2, 36,
				AnalysisType.IntensityCpb, DetectorType.Fast, 
				EParameterType.eq, 0, 
				EDisplayType.IntensityCPB, "IntensityCPBZInst", "IntensityAInst", "IntensityZInst", 
				(int)MeasurementType.BroadBand, measurementsSupported, TChannels.Ch1 ));
			measurements.Add( new MeasurementOutput(outputParameters, "IntensityCPBAInst", null, 
				OutputParameterGroupIndex.None, 
				(int)MeasurementInputSelector.LinstCpb, 3, 36,
				AnalysisType.IntensityCpb, DetectorType.Fast, 
				EParameterType.eq, 0, 
				EDisplayType.IntensityCPB, "IntensityCPBAInst", "IntensityAInst", "IntensityZInst", 
				(int)MeasurementType.BroadBand, measurementsSupported, TChannels.Ch1 ));
			measurements.Add( new MeasurementOutput(outputParameters, "PIIndexCPBInst", null, 
				OutputParameterGroupIndex.None, 
				(int)MeasurementInputSelector.LinstCpb, 4, 36,
				AnalysisType.IntensityCpb, DetectorType.Fast, 
				EParameterType.eq, 0, 
				EDisplayType.IntensityCPB, "PIIndexCPBInst", "PIIndexAInst", "PIIndexZInst", 
				(int)MeasurementType.BroadBand, measurementsSupported, TChannels.Ch1 ));

			// Signal 3 is also the index into the bar-graph array; Compute handles no other signal
			// for these two groups.
			measurements.Add( new MeasurementOutput(outputParameters, "LCZF", null, 
				OutputParameterGroupIndex.None, 
				(int)MeasurementInputSelector.LinstBarGraphCh1, 3, 0,
				AnalysisType.BroadBand, DetectorType.Fast,
				EParameterType.Inst, 0, 
				EDisplayType.IntensityBroadBand, "LCZF", null, null, 
				(int)MeasurementType.BroadBand, measurementsSupported, TChannels.Ch1 ));
			measurements.Add( new MeasurementOutput(outputParameters, "LCZF-Ch2", null, 
				OutputParameterGroupIndex.None, 
				(int)MeasurementInputSelector.LinstBarGraphCh2, 3, 0,
				AnalysisType.BroadBand, DetectorType.Fast,
				EParameterType.Inst, 0, 
				EDisplayType.IntensityBroadBand, "LCZF-Ch2", null, null,
				(int)MeasurementType.BroadBand, measurementsSupported, TChannels.Ch2 ));

			// These outputs carry no detector or parameter type and are filled with strings
			// through SetString.
			measurements.Add( new MeasurementOutput(outputParameters, "GPSLatitudeInst", null, 
				OutputParameterGroupIndex.None, 
				(int)MeasurementInputSelector.EnvInst, 0, 0,
				AnalysisType.BroadBand, DetectorType.None,
				EParameterType.None, TPart.EnvInst | TPart.EnvInst, EDisplayType.Weather, "GPSLatitudeInst", null, null, 
				(int)MeasurementType.BroadBand, measurementsSupported, TChannels.Ch1 ));
			measurements.Add( new MeasurementOutput(outputParameters, "GPSLongitudeInst", null, 
				OutputParameterGroupIndex.None, 
				(int)MeasurementInputSelector.EnvInst, 1, 0,
				AnalysisType.BroadBand, DetectorType.None,
				EParameterType.None, TPart.EnvInst | TPart.EnvInst, EDisplayType.Weather, "GPSLongitudeInst", null, null, 
				(int)MeasurementType.BroadBand, measurementsSupported, TChannels.Ch1 ));


			return measurements;
		}
		#endregion//CreateMeasurementOutputs

		/// <summary>
		/// Does nothing until an AxisDescriptor command has supplied a descriptor. With 27 bands,
		/// CPB outputs get VectorCount 27 and IntensityCpb outputs 54. The doubled count matches
		/// the intensity CPB arrays in SIInstantaneousInOut, whose second half holds per-band
		/// direction values.
		/// </summary>
		protected override void ForceAxisDescriptorUpdate()
		{
			if (axisDescriptor != null)
			{
				int noOfBands = axisDescriptor.Count;
				int count = measurementOutputs.Length;
				for ( int i = 0; i < count; i ++) 
				{
					MeasurementOutput measurement = (MeasurementOutput) measurementOutputs[i];
					if (measurement.AnalysisType == AnalysisType.IntensityCpb)
					{
						measurement.VectorCount = 2 * noOfBands;
						// Any descriptor of the axis type is removed first so that the shared
						// axisDescriptor takes its place on the parameter.
						IDescriptor axis = measurement.Parameter.Descriptors[AxisDescriptor.DescriptorType];
						if (axis != null)
						{
							measurement.Parameter.Descriptors.Remove(axis);
						}
						measurement.Parameter.Descriptors.Add(axisDescriptor);
					}
					if (measurement.AnalysisType == AnalysisType.CPB)
					{
						measurement.VectorCount = noOfBands;
						IDescriptor axis = measurement.Parameter.Descriptors[AxisDescriptor.DescriptorType];
						if (axis != null)
						{
							measurement.Parameter.Descriptors.Remove(axis);
						}
						measurement.Parameter.Descriptors.Add(axisDescriptor);
					}
				}
				// Runs the reset override below, which also marks both momentary flags undefined
				// after the sizes change.
				ResetParameters();
			}
		}
		


	#region Constructor
		/// <summary>
		/// Both momentary parameters start undefined with false as their undefined value. The model
		/// must be an IModel whose "UpdateFinished-Group" is an IParameterArray; otherwise the cast
		/// throws or par is null and indexing it throws.
		/// </summary>
		[CLSCompliant(false)]
		public SIInstDisplayBuffer(IMeasurementMachine measurementMachine, ITemplateModelSupport model, FrontendBase frontend, IParameterCollection outputParameters, IBasicEnvTemplateModel templateModel): base(measurementMachine, model, "SIInstDisplayBuffer")
		{
			this.frontend = frontend;
			momentaryOverloadParameter = outputParameters["MomentaryOverload"];
			momentaryOverloadParameter.Undefined = true;
			momentaryOverloadParameter.UndefinedValue = false;

			momentaryUnderrangeParameter = outputParameters["MomentaryUnderrange"];
			momentaryUnderrangeParameter.Undefined = true;
			momentaryUnderrangeParameter.UndefinedValue = false;

			IParameterArray par =  ((IModel)model).OutputParameters["UpdateFinished-Group"] as IParameterArray; 
			updateFinished = par[0];
		}
		#endregion//Constructor
	
		#region Commands
		public override void CommandHandler(CommandType command, object data)
		{
			// Every command runs under the update lock, so Compute and the axis changes never
			// overlap UpdateParameters. The section is left even when a command throws.
			criticalSectionupdateParameters.Enter();
			try
			{
			switch (command)
			{
				case CommandType.Reset:
					// A suspended update skips both the reset and the update-finished signal.
					if (!this.SuspendUpdate)
					{
						ResetParameters();
						updateFinished.Value = true;
					}
					break;

				case CommandType.AxisDescriptor:
					// Keeps its own clone rather than the caller's object, then resizes the CPB
					// outputs at once.
					axisDescriptor = (AxisDescriptor)((AxisDescriptor)data).Clone();
					ForceAxisDescriptorUpdate();
					break;

				case CommandType.Compute:
					// data must be a boxed FrontendBase.Timers, or the cast throws; only Timer2
					// ticks compute.
					if ((FrontendBase.Timers)data == FrontendBase.Timers.Timer2)
					{
						Compute();
					}
					break;

				// These commands are accepted and ignored; any other value throws, so a new
				// CommandType needs a case here.
				case CommandType.Continue:
				case CommandType.Start:
				case CommandType.Stop:
				case CommandType.BackErase:
				case CommandType.BufferOverrun:
				case CommandType.ResetLogging:
				case CommandType.ResetPeriodReport:
				case CommandType.ResetTotalPeriod:
				case CommandType.ResetTotalPeriodEarlyWarning:
					break;

				default:
					throw new System.ArgumentOutOfRangeException("SIInstDisplayBuffer: Unknown command:"+command);
			}	
			}
			finally
			{
				criticalSectionupdateParameters.Leave();
			}
		}

		protected void  Compute()
		{
			if (overloadInput != null)
			{
				// Overload is true if element 0 of either of the first two rows is set.
				momentaryOverload = overloadInput[0][0] || overloadInput[1][0];
			}

			if ( siInstantaneousInputs != null)
			{
				momentaryUnderrange = siInstantaneousInputs.underrange;
			}

			for (int i = 0; i < measurementOutputs.Length; i ++)
			{
				MeasurementOutput output = (MeasurementOutput)measurementOutputs[i];
				// A signal number without a case leaves that output's value unchanged for this
				// tick.
				switch ((MeasurementInputSelector) output.SignalGroup)
				{
					case MeasurementInputSelector.Linst:
					{
						switch (output.Signal) 
						{
							case 0: 
								output.SetDB100(siInstantaneousInputs.pressureZ);
								break;
							case 1: 
								output.SetDB100(siInstantaneousInputs.pressureA);
								break;
							case 2: 
								// The broadband intensity and PI arrays hold two elements each, so
								// output.Count limits how many are copied.
								output.SetDB100(siInstantaneousInputs.intensityZ, output.Count);
								break;
							case 3: 
								output.SetDB100(siInstantaneousInputs.intensityA,output.Count);
								break;
							case 4: 
								output.SetDB100(siInstantaneousInputs.piIndexZ, output.Count);
								break;
							case 5: 
								output.SetDB100(siInstantaneousInputs.piIndexA, output.Count);
								break;					
						}
						break;
					}
					case MeasurementInputSelector.LinstCpb:
					{
						switch (output.Signal) 
						{
							case 0: 
								output.SetDB100(siInstantaneousInputs.pressureCpbZ, output.Count);
								break;
							case 1: 
								output.SetDB100(siInstantaneousInputs.pressureCpbA, output.Count);
								break;
							case 2: 
								output.SetDB100(siInstantaneousInputs.intensityCpbZ, output.Count);
								break;
							case 3: 
								output.SetDB100(siInstantaneousInputs.intensityCpbA,output.Count);
								break;
							case 4: 
								output.SetDB100(siInstantaneousInputs.piIndexCpb, output.Count);
								break;
						}
						break;
					}
					case MeasurementInputSelector.LinstBarGraphCh1:
					{
						switch (output.Signal) 
						{
							case 3: 
								// output.Signal is always 3 here, so element 3 of the channel's
								// array is written.
								output.SetDB100(lInstBarGraphInputCh1[output.Signal]);
								break;
						}
						break;
					}	
					case MeasurementInputSelector.LinstBarGraphCh2:
					{
						switch (output.Signal) 
						{
							case 3: 
								output.SetDB100(lInstBarGraphInputCh2[output.Signal]);
								break;
						}
						break;
					}
					case MeasurementInputSelector.EnvInst: 
					{
						switch (output.Signal) 
						{
							case 0: 
								output.SetString(gpsDataInputs.latitudeInst);
								break;
							case 1: 
								output.SetString(gpsDataInputs.longitudeInst);
								break;
						}
						break;
					}
	
				}
			}

			// Raised once, after every output has been refreshed, rather than per output.
			OnNewData();

		}//Compute

		/// <summary>
		/// Besides the base reset, marks both momentary flags undefined, so the false undefined
		/// value set in the constructor shows until UpdateParameters writes real values.
		/// </summary>
		protected internal override void ResetParameters()
		{
			base.ResetParameters ();
			this.momentaryOverloadParameter.Undefined = true;
			this.momentaryUnderrangeParameter.Undefined = true;
		}

		/// <summary>
		/// Takes the same lock as CommandHandler, so the flags and output values are published as
		/// one consistent set and never mid-Compute.
		/// </summary>
		protected internal override void UpdateParameters()
		{
			try
			{
				criticalSectionupdateParameters.Enter();
				base.UpdateParameters();
				momentaryOverloadParameter.SetValue(momentaryOverload);
				momentaryUnderrangeParameter.SetValue(momentaryUnderrange);
			}
			finally
			{
				criticalSectionupdateParameters.Leave();
			}
		}

	}//SIInstDisplayBuffer
		#endregion//Commands
}
