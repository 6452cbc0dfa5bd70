/*
 * Converts fast-rate level arrays from the measurement engine into dB values on a fixed set of
 * two-channel display outputs. CreateMeasurementOutputs defines eight outputs for this buffer.
 * CommandHandler receives engine commands and, on a Timer2 Compute command, walks the outputs and
 * copies values from the arrays assigned through LinstInput and LCPBinstInput. The per-channel CPB
 * outputs named CPBLACZF and CPBLACZS are throttled by tick counters whose period is set by the
 * DSPBandwidth setter. Both input arrays must be assigned before the first Compute, and command
 * handling and parameter updates are serialized by one shared critical section.
 */
using System;
using System.Collections;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Application.BasicEnv;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// Output buffer for BA
	/// </summary>
	public class BAFastDisplayBufferDualCh : DisplayBufferBase, IDisposable
	{
		/// <summary>
		/// Compute casts each output's SignalGroup to this enum. Linst (0) reads linstInput and
		/// LCPBinst (1) reads lCPBinstInput, and any other value matches no case, so that output is
		/// skipped.
		/// </summary>
		public enum MeasurementInputSelector { Linst, LCPBinst, noOfMeasurementInputSelectors };

		/// <summary>
		/// Indexed [channel][signal], with one value per broadband signal.
		/// </summary>
		private short[][] linstInput;
		/// <summary>
		/// One 2-D array per channel, which SetDB100 receives whole together with the output's
		/// Signal and Count.
		/// </summary>
		private short[][,] lCPBinstInput;
		
		/// <summary>
		/// The number of Compute ticks between updates of a throttled CPB output. It stays at 10
		/// until DSPBandwidth is set.
		/// </summary>
		private int lInstUpdatesPerSec = 10;

		/// <summary>
		/// Each counter counts the Compute ticks since its output last updated. All four are zeroed
		/// in the constructor and on every bandwidth change.
		/// </summary>
		private int CPBLACZFInst1SecCounter;
		private int CPBLACZSInst1SecCounter;
		private int CPBLACZFInstCh21SecCounter;
		private int CPBLACZSInstCh21SecCounter;
		private DSPCpbBandwidth dSPCpbBandwidth;

		public short[][] LinstInput { set { linstInput = value; } }
	    public short[][,] LCPBinstInput 
		{set {lCPBinstInput = value;} }

		/// <summary>
		/// Changing the bandwidth restarts all throttle counters. Third-octave bands, or any
		/// bandwidth under a BAModel template, give 5 ticks per update, and octave bands give 10.
		/// Any other bandwidth keeps the previous rate. The check reads model, so a model must be
		/// present when this is set.
		/// </summary>
		public DSPCpbBandwidth DSPBandwidth {
			set {
				dSPCpbBandwidth = value;
				CPBLACZFInst1SecCounter = 0;
				CPBLACZSInst1SecCounter = 0;
				CPBLACZFInstCh21SecCounter = 0;
				CPBLACZSInstCh21SecCounter = 0;

				if( dSPCpbBandwidth == DSPCpbBandwidth.ThirdOctaves ||
					dSPCpbBandwidth == DSPCpbBandwidth.ExtendedLowThirdOctaves ||
					model.TemplateModel is BAModel )
					lInstUpdatesPerSec = 5;
				else if( dSPCpbBandwidth == DSPCpbBandwidth.Octaves ||
					dSPCpbBandwidth == DSPCpbBandwidth.ExtendedLowOctaves )
					lInstUpdatesPerSec = 10;
			}
		}
		
		/// <summary>
		/// The order matters: LACF outputs come first, then LCZF, then the CPB outputs. The
		/// "(100ms)" CPB outputs name the LACF and LCZF parameters of their own channel as
		/// companions, so keep these entries in this order when adding new ones.
		/// </summary>
		public static ArrayList CreateMeasurementOutputs(IParameterCollection outputParameters,
			bool measurementsSupported)
		{
			ArrayList m = new ArrayList();
		        
			//NOTE: LACF-parameter MUST come bevore LCZF and after they MUST computate CPBLACZF(maskroutinen)!

			// Fast output
			m.Add(
				// lInst
				new MeasurementOutput( outputParameters, "LACF(100ms)", null, OutputParameterGroupIndex.None, 0, 0, 0, 
					AnalysisType.BroadBand, DetectorType.Fast, 
					EParameterType.Inst, EParameterGroup.None, 
					EDisplayType.BroadBandFast, "LACF", null, null, 1,
					measurementsSupported, TChannels.Ch1));

			m.Add(
				// lInst
				new MeasurementOutput( outputParameters, "LACF(100ms)-Ch2", null, OutputParameterGroupIndex.None, 0, 0, 0, 
					AnalysisType.BroadBand, DetectorType.Fast, 
					EParameterType.Inst, EParameterGroup.None, 
					EDisplayType.BroadBandFast, "LACF-Ch2", null, null, 1,
					measurementsSupported, TChannels.Ch2));

			m.Add(
				// lInst
				new MeasurementOutput( outputParameters, "LCZF(100ms)", null, OutputParameterGroupIndex.None, 0, 3, 0, 
					AnalysisType.BroadBand, DetectorType.Fast, 
					EParameterType.Inst, EParameterGroup.None, 
					EDisplayType.BroadBandFast, "LCZF", null, null, 1,
					measurementsSupported, TChannels.Ch1));

			m.Add(
				// lInst
				new MeasurementOutput( outputParameters, "LCZF(100ms)-Ch2", null, OutputParameterGroupIndex.None, 0, 3, 0, 
					AnalysisType.BroadBand, DetectorType.Fast, 
					EParameterType.Inst, EParameterGroup.None, 
					EDisplayType.BroadBandFast, "LCZF-Ch2", null, null, 1,
					measurementsSupported, TChannels.Ch2));
			
			m.Add(
				// CPBLACZF
				new MeasurementOutput( outputParameters, "CPBLACZF(100ms)", null, OutputParameterGroupIndex.None, 1, 0, 36, 
					AnalysisType.CPB, DetectorType.Fast, 
					EParameterType.Inst, EParameterGroup.CpbLp, 
					EDisplayType.CPBFast, "CPBLACZF", "LACF(100ms)", "LCZF(100ms)", 1,
					measurementsSupported, TChannels.Ch1));

			m.Add(
				// CPBLACZF
				new MeasurementOutput( outputParameters, "CPBLACZF(100ms)-Ch2", null, OutputParameterGroupIndex.None, 1, 0, 36, 
					AnalysisType.CPB, DetectorType.Fast, 
					EParameterType.Inst, EParameterGroup.CpbLp, 
					EDisplayType.CPBFast, "CPBLACZF-Ch2", "LACF(100ms)-Ch2", "LCZF(100ms)-Ch2", 1,
					measurementsSupported, TChannels.Ch2));

			m.Add(
				// CPBLACZF
				new MeasurementOutput( outputParameters, "CPBLACZF", null, OutputParameterGroupIndex.None, 1, 0, 36, 
					AnalysisType.CPB, DetectorType.Fast, 
					EParameterType.Inst, EParameterGroup.None, 
					EDisplayType.CPBFast, "CPBLACZF", null, null, 1,
					measurementsSupported, TChannels.Ch1));

			m.Add(
				// CPBLACZF
				new MeasurementOutput( outputParameters, "CPBLACZF-Ch2", null, OutputParameterGroupIndex.None, 1, 0, 36, 
					AnalysisType.CPB, DetectorType.Fast, 
					EParameterType.Inst, EParameterGroup.None, 
					EDisplayType.CPBFast, "CPBLACZF-Ch2", null, null, 1,
					measurementsSupported, TChannels.Ch2));

			return m;
		}

		/// <summary>
		/// The counters start at zero. The input arrays stay null until the engine assigns them.
		/// </summary>
		public BAFastDisplayBufferDualCh( IMeasurementMachine measurementMachine, ITemplateModelSupport model,
			IParameterCollection outputParameters) 
			: base(measurementMachine, model, "BARTFastDisplayBuffer")
		{
			CPBLACZFInst1SecCounter = 0;
			CPBLACZSInst1SecCounter = 0;
			CPBLACZFInstCh21SecCounter = 0;
			CPBLACZSInstCh21SecCounter = 0;
		}

		protected internal override void UpdateParameters()
		{
			try
			{
				// Holds the lock shared with CommandHandler, so a parameter update never
				// interleaves with a Compute or Reset.
				criticalSectionupdateParameters.Enter();
				base.UpdateParameters();
			}
			finally
			{
				criticalSectionupdateParameters.Leave();
			}
		}


		/// <summary>
		/// Runs every command under the shared lock. Lifecycle commands and the erase and
		/// reset-logging commands are accepted as no-ops, and any unlisted command throws.
		/// </summary>
		public override void CommandHandler(CommandType command, object data)
		{
			criticalSectionupdateParameters.Enter();
			try
			{
				switch( command ) {
					case CommandType.None:
					case CommandType.Start:
					case CommandType.Stop:
					case CommandType.BufferOverrun:
					case CommandType.Continue:
						break;
					case CommandType.AxisDescriptor:
						// The stored descriptor is applied to the CPB outputs straight away by
						// ForceAxisDescriptorUpdate.
						axisDescriptor = (AxisDescriptor) (((AxisDescriptor)data).Clone());
						ForceAxisDescriptorUpdate();
						break;
					case CommandType.Reset:
						// Reset is ignored while updates are suspended.
						if( !SuspendUpdate )
							ResetParameters();
						break;
					case CommandType.Compute:
						// Only Timer2 ticks compute. The data must be a FrontendBase.Timers value,
						// or the cast throws.
						if( (FrontendBase.Timers)data == FrontendBase.Timers.Timer2 )
							Compute();
						break;
					case CommandType.BackErase:
						break;
					case CommandType.ResetLogging:
						break;
					case CommandType.ResetPeriodReport:
						break;
					case CommandType.ResetTotalPeriod:
						break;
					default:
						throw new ArgumentOutOfRangeException( "FastDisplayBuffer: Unknown command:" + command);
				}
			}
			finally
			{
				criticalSectionupdateParameters.Leave();
			}
		}

		/// <summary>
		/// Sets display names. With both channels in use, the two "(100ms)" CPB outputs become
		/// LZF-Ch1 and LZF-Ch2. Otherwise both are named LZF. Every other output keeps its
		/// parameter name.
		/// </summary>
		public void SetLocalParameterNames( ChannelUsed channel )
		{
			int count = measurementOutputs.Length;
			for( int i=0; i < count; i++ ) {
				MeasurementOutput m = measurementOutputs[i];
				string name = m.Parameter.Name;
				
				if (channel==ChannelUsed.BothChannels)
				{
					if (name=="CPBLACZF(100ms)")
					name=name.Replace("CPBLACZF(100ms)","LZF-Ch1");
					if (name=="CPBLACZF(100ms)-Ch2")
					name=name.Replace("CPBLACZF(100ms)-Ch2","LZF-Ch2");
				}
				else
				{
					if (name=="CPBLACZF(100ms)" || name=="CPBLACZF(100ms)-Ch2")
					name="LZF";
				}
				
				((BasicEnvUserObject)((UserObject)m.Parameter.UserObject).SpecificUserObject).BaseLocalName = name;
				model.Localization.Localize(m.Parameter, name);
			}
		}

		/// <summary>
		/// For each CPB output, sets the vector length to the axis bin count and swaps the previous
		/// descriptor of the same type and category for the current one. With no stored descriptor,
		/// nothing changes.
		/// </summary>
		protected override void ForceAxisDescriptorUpdate() 
		{
			if( axisDescriptor != null ) {
				int count = axisDescriptor.Count;
				int outCount = measurementOutputs.Length;
				
				for( int i=0; i < outCount; i++) 
				{
					MeasurementOutput m = measurementOutputs[i];
					
					if (m.IsCpb) 
					{
						m.VectorCount = count;
						IDescriptor resizeDesc =
							m.Parameter.Descriptors[ AxisDescriptor.DescriptorType,
							axisDescriptor.Category];
						if (resizeDesc != null) {
							m.Parameter.Descriptors.Remove(resizeDesc);
						}
						m.Parameter.Descriptors.Add(axisDescriptor);
					}
				}
			}
		}

		/// <summary>
		/// Called only from CommandHandler with the lock held. Each output is refreshed from the
		/// current input arrays.
		/// </summary>
		private void Compute()
		{
			int count = measurementOutputs.Length;
			for( int i=0; i < count; i++ ) 
			{
				MeasurementOutput outp = measurementOutputs[i];
				switch( (MeasurementInputSelector) outp.SignalGroup ) 
				{
					case MeasurementInputSelector.LCPBinst:
						
						// The match is on the exact name, so the "(100ms)" CPB outputs fall to the
						// final else and update on every tick.
						if( outp.Parameter.Name == "CPBLACZF" )
						{
							// With a rate of 5, this output updates on ticks 5, 10, 15 and so on,
							// and the counter resets after each update.
							CPBLACZFInst1SecCounter++;
							if( CPBLACZFInst1SecCounter < lInstUpdatesPerSec )
								break;

							// lCPBinstInput must hold an entry at the index of this output's
							// channel.
							outp.SetDB100( lCPBinstInput[(int)outp.Channel]
								, outp.Signal, outp.Count );
							CPBLACZFInst1SecCounter = 0;
						}
						else if( outp.Parameter.Name == "CPBLACZF-Ch2" )
						{
							CPBLACZFInstCh21SecCounter++;
							if( CPBLACZFInstCh21SecCounter < lInstUpdatesPerSec )
								break;

							outp.SetDB100( lCPBinstInput[(int)outp.Channel]
								, outp.Signal, outp.Count );
							CPBLACZFInstCh21SecCounter = 0;
						}

						else if( outp.Parameter.Name == "CPBLACZS" )
						{
							CPBLACZSInst1SecCounter++;
							if( CPBLACZSInst1SecCounter < lInstUpdatesPerSec )
								break;

							outp.SetDB100( lCPBinstInput[(int)outp.Channel]
								, outp.Signal, outp.Count );
							CPBLACZSInst1SecCounter = 0;
						}
						else if( outp.Parameter.Name == "CPBLACZS-Ch2" )
						{
							CPBLACZSInstCh21SecCounter++;
							if( CPBLACZSInstCh21SecCounter < lInstUpdatesPerSec )
								break;

							outp.SetDB100( lCPBinstInput[(int)outp.Channel]
								, outp.Signal, outp.Count );
							CPBLACZSInstCh21SecCounter = 0;
						}

						else
							outp.SetDB100( lCPBinstInput[(int)outp.Channel]
								, outp.Signal, outp.Count );
						break;
					case MeasurementInputSelector.Linst:
						// Broadband outputs are never throttled.
						outp.SetDB100( linstInput[(int)outp.Channel][outp.Signal] );
						break;
				}
			}
			// Raised once per Compute, even when every throttled output skipped this tick.
			OnNewData();
		}	
	}
}
