/*
 * Extends a slow-display measurement buffer with logging outputs. The static
 * CreateMeasurementOutputs builds the base output list and appends MeasurementOutput entries
 * tagged with this class's selector values. Compute switches on each output's SignalGroup, handles
 * its own selectors and passes every other value to the base. The logging overview data comes from
 * an array the caller assigns through LoggingOverviewInput, and it must be set before Compute
 * reaches that output. The enhanced subclass continues the selector numbering and adds five Leqden
 * outputs that read from leqdenInput by signal index.
 */
using System;
using System.Collections;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;
namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	//==========================================================================
	/// <summary>
	/// Logging mode specific measurement machine buffer 
	/// </summary>
	public class LoggingSLMSlowDisplayBuffer: SLMSlowDisplayBuffer
	{
		// Input selector for measurement outputs
		public enum MeasurementInputSelector :int
		{
			/// <summary>
			/// Numbering starts at 35, so TriggerInputVoltage is 36 and
			/// noOfMeasurementInputSelectors is 37, the next free value that a subclass can use to
			/// start its own selectors.
			/// </summary>
			LoggingOverview				= 35,
			TriggerInputVoltage,
			noOfMeasurementInputSelectors
		};
		
		/// <summary>
		/// Filled only through the write-only LoggingOverviewInput property, and it stays null
		/// until a caller assigns it.
		/// </summary>
		private Int16[]             loggingOverviewInput;
		private PRIROLOR.Platform.Utility.IParameter loggingOverviewParameter;
    
        //--------------------------------------------------------------------------
		public Int16[] LoggingOverviewInput
		{
			// The property is write-only, so callers provide the array but cannot read it back.
			set { loggingOverviewInput = value; }
		}


		//--------------------------------------------------------------------------
		public static ArrayList CreateMeasurementOutputs( 
			IParameterCollection outputParameters,
			bool measurementsSupported,
			bool UseTriggerInputVoltage
			)
		{
			// The base outputs go in first and the logging outputs are appended after them.
			var list = CreateMeasurementOutputs(outputParameters, measurementsSupported);
            // The overview output spans LoggingOverview.dataLength values, and Compute later
            // passes this length back as mo.Count. It has no result name, unlike the trigger
            // output.
            list.Add(new MeasurementOutput(outputParameters, 
				"LoggingOverview-Group", null,
				default(OutputParameterGroupIndex),
				(int)MeasurementInputSelector.LoggingOverview,
				0,
				(int)LoggingOverview.dataLength,
				(AnalysisType)(-1),
				DetectorType.Leq,
				EParameterType.None,
				EParameterGroup.None,
				(EDisplayType)7,
				null, null, null,
				1,
				measurementsSupported, 
				TChannels.Ch1				
				));
			// The trigger output is added only when the flag is set, and Compute leaves its value
			// unchanged.
			if (UseTriggerInputVoltage)
			{
				// trigger input voltage value
				list.Add(new MeasurementOutput(outputParameters, 
					"TriggerInputVoltage-Group", "TriggerInputVoltage-Result",
					default(OutputParameterGroupIndex),
					(int)MeasurementInputSelector.TriggerInputVoltage,
					0,
					0,
					(AnalysisType)(-1),
					DetectorType.Leq,
					EParameterType.Other,
					EParameterGroup.None,
					(EDisplayType)7,
					null, null, null,
					1,
					measurementsSupported,
					TChannels.Ch1
					));

			}                        

			((UserObject)outputParameters["LACZpeak1s"].UserObject).ParameterGroup = (EParameterGroup)301989893;
			// After the outputs are built, these lines regroup two parameters and point both the
			// MaxLAeqdT group and the parameter at the same result parameter. Each name used must
			// exist in the collection.
			IParameter LAeqT = outputParameters[ "MaxLAeqdT-Result"];
			((UserObject)LAeqT.UserObject).ParameterGroup = (EParameterGroup)301989889;               
			((UserObject)outputParameters[ "MaxLAeqdT-Group"].UserObject).ResultParameter = LAeqT;
			((UserObject)outputParameters[ "MaxLAeqdT" ].UserObject).ResultParameter = LAeqT;
			return list;
		}

		//--------------------------------------------------------------------------
		public LoggingSLMSlowDisplayBuffer( 
			IMeasurementMachine measurementMachine, ITemplateModelSupport model, FrontendBase frontend, 
			IParameterCollection outputParameters,
			IBasicEnvTemplateModel templateModel) :
			base(measurementMachine, model, frontend, outputParameters, templateModel)
		{
			// Fetched once and marked undefined until logging data arrives.
			loggingOverviewParameter = outputParameters[ "LoggingOverview" ];
			loggingOverviewParameter.Undefined = true;
		}

		//--------------------------------------------------------------------------
		protected override void Compute(MeasurementOutput mo)
		{
			// Selector values outside this enum still cast and fall through to the default branch.
			switch ((MeasurementInputSelector)mo.SignalGroup)
			{
				case MeasurementInputSelector.LoggingOverview:
					// The whole array is converted, with the count taken from the output, which
					// was set to dataLength at creation.
					mo.SetDB100(loggingOverviewInput, mo.Count);
					break;
				
				case MeasurementInputSelector.TriggerInputVoltage:
					// There is deliberately no computation here, so this output keeps whatever
					// value it already holds.
					break;                    
				
				default:
					base.Compute(mo);
					break;
			}
		}

		//--------------------------------------------------------------------------
		protected internal override void ResetParameters()
		{
            // While updates are suspended, neither the base reset nor the undefining below
            // happens.
            if (SuspendUpdate)
                return;
            
            base.ResetParameters();
			// Restores the undefined state set in the constructor, after the base reset.
			loggingOverviewParameter.Undefined = true;
		}
	}

	//==========================================================================
	public class EnhancedLoggingSLMSlowDisplayBuffer: LoggingSLMSlowDisplayBuffer
	{
        /// <summary>
        /// Hides the base enum. Leqden takes the base's count (37) and this count becomes 38, so
        /// the two ranges never collide.
        /// </summary>
        public new enum MeasurementInputSelector :int
        {
			Leqden						= (int)LoggingSLMSlowDisplayBuffer.MeasurementInputSelector.noOfMeasurementInputSelectors,
			noOfMeasurementInputSelectors
        };
        
        public static new ArrayList CreateMeasurementOutputs( 
			IParameterCollection outputParameters,
			bool measurementsSupported,
			bool useTriggerInputVoltage
			)
		{
			var list = LoggingSLMSlowDisplayBuffer.CreateMeasurementOutputs(outputParameters, measurementsSupported, useTriggerInputVoltage);
			// The five outputs share the Leqden selector and differ only in their names and in the
			// value after the selector, 0 through 4.
			list.Add(new MeasurementOutput(outputParameters, "Lday-Group", "Lday-Result",
				default(OutputParameterGroupIndex),
				(int)MeasurementInputSelector.Leqden,
				0,
				0,
				AnalysisType.BroadBand,
				DetectorType.Leq,
				EParameterType.eq,
				EParameterGroup.Leq,
				EDisplayType.BroadBandSlow,
				"Lday", null, null,
				1,
				measurementsSupported, 
				TChannels.Ch1));
			list.Add(new MeasurementOutput(outputParameters, "Levening-Group", "Levening-Result",
				default(OutputParameterGroupIndex),
				(int)MeasurementInputSelector.Leqden,
				1,
				0,
				AnalysisType.BroadBand,
				DetectorType.Leq,
				EParameterType.eq,
				EParameterGroup.Leq,
				EDisplayType.BroadBandSlow,
				"Levening", null, null,
				1,
				measurementsSupported, 
				TChannels.Ch1));
			list.Add(new MeasurementOutput(outputParameters, "Lnight-Group", "Lnight-Result",
				default(OutputParameterGroupIndex),
				(int)MeasurementInputSelector.Leqden,
				2,
				0,
				AnalysisType.BroadBand,
				DetectorType.Leq,
				EParameterType.eq,
				EParameterGroup.Leq,
				EDisplayType.BroadBandSlow,
				"Lnight", null, null,
				1,
				measurementsSupported, 
				TChannels.Ch1));
			list.Add(new MeasurementOutput(outputParameters, "Lden-Group", "Lden-Result",
				default(OutputParameterGroupIndex),
				(int)MeasurementInputSelector.Leqden,
				3,
				0,
				AnalysisType.BroadBand,
				DetectorType.Leq,
				EParameterType.eq,
				EParameterGroup.Leq,
				EDisplayType.BroadBandSlow,
				"Lden", null, null,
				1,
				measurementsSupported, 
				TChannels.Ch1));
			list.Add(new MeasurementOutput(outputParameters, "Ldn-Group", "Ldn-Result",
				default(OutputParameterGroupIndex),
				(int)MeasurementInputSelector.Leqden,
				4,
				0,
				AnalysisType.BroadBand,
				DetectorType.Leq,
				EParameterType.eq,
				EParameterGroup.Leq,
				EDisplayType.BroadBandSlow,
				"Ldn", null, null,
				1,
				measurementsSupported, 
				TChannels.Ch1));
			
			return list;
		}

		//--------------------------------------------------------------------------
		public EnhancedLoggingSLMSlowDisplayBuffer( 
			IMeasurementMachine measurementMachine, ITemplateModelSupport model, FrontendBase frontend, 
			IParameterCollection outputParameters,
			IBasicEnvTemplateModel templateModel) :
			base(measurementMachine, model, frontend, outputParameters, templateModel)
		{
		}

		//--------------------------------------------------------------------------
		protected override void Compute(MeasurementOutput mo)
		{
			// LoggingOverview (35) and TriggerInputVoltage (36) are not members here, but they
			// reach the default branch and so the base switch.
			switch ((MeasurementInputSelector)mo.SignalGroup)
			{
				case MeasurementInputSelector.Leqden:
					// A single value is picked from leqdenInput by mo.Signal, unlike the
					// array-based overview.
					mo.SetDB100(leqdenInput[mo.Signal]);
					break;
				
				default:
					base.Compute(mo);
					break;
			}
		}
	}
}
