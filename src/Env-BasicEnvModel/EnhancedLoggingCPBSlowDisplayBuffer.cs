/*
 * Extends the logging CPB slow display buffer with five broadband Leq results: Lday, Levening,
 * Lnight, Lden and Ldn. CreateMeasurementOutputs builds the base output list and appends one
 * output for each result, all tagged with the Leqden selector. Compute then checks each output's
 * SignalGroup: Leqden outputs read from leqdenInput, and all others go to the base computation.
 */
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Hardware;
using System.Collections;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    public class EnhancedLoggingCPBSlowDisplayBuffer : LoggingCPBSlowDisplayBuffer
    {
        /// <summary>
        /// Compute compares an output's SignalGroup with Leqden (45). The count member,
        /// noOfMeasurementInputSelectors, is one past Leqden.
        /// </summary>
        public enum MeasurementInputSelector
        {
            Leqden                       = 45,
            noOfMeasurementInputSelectors = 46,
        };

        /// <summary>
        /// Appends five outputs to the base list. All share the Total group, the Leqden selector,
        /// broadband Leq detection, slow display and Ch1. Only the names and the number after the
        /// selector differ, running from 0 for Lday to 4 for Ldn.
        /// </summary>
        public static System.Collections.ArrayList CreateMeasurementOutputs(IParameterCollection outputParameters, bool measurementsSupported, bool useTriggerInputVoltage)
        {
            // The base outputs come first, so the five Leqden outputs sit at the end of the list.
            System.Collections.ArrayList arrayList = LoggingCPBSlowDisplayBuffer.CreateMeasurementOutputs(outputParameters, measurementsSupported, useTriggerInputVoltage);
            arrayList.Add(new MeasurementOutput(outputParameters, "Lday-Group", "Lday-Result", OutputParameterGroupIndex.Total, (int)MeasurementInputSelector.Leqden, 0, 0, AnalysisType.BroadBand, DetectorType.Leq, EParameterType.eq, EParameterGroup.Leq, EDisplayType.BroadBandSlow, "Lday", null, null, 1, measurementsSupported, TChannels.Ch1));
            arrayList.Add(new MeasurementOutput(outputParameters, "Levening-Group", "Levening-Result", OutputParameterGroupIndex.Total, (int)MeasurementInputSelector.Leqden, 1, 0, AnalysisType.BroadBand, DetectorType.Leq, EParameterType.eq, EParameterGroup.Leq, EDisplayType.BroadBandSlow, "Levening", null, null, 1, measurementsSupported, TChannels.Ch1));
            arrayList.Add(new MeasurementOutput(outputParameters, "Lnight-Group", "Lnight-Result", OutputParameterGroupIndex.Total, (int)MeasurementInputSelector.Leqden, 2, 0, AnalysisType.BroadBand, DetectorType.Leq, EParameterType.eq, EParameterGroup.Leq, EDisplayType.BroadBandSlow, "Lnight", null, null, 1, measurementsSupported, TChannels.Ch1));
            arrayList.Add(new MeasurementOutput(outputParameters, "Lden-Group", "Lden-Result", OutputParameterGroupIndex.Total, (int)MeasurementInputSelector.Leqden, 3, 0, AnalysisType.BroadBand, DetectorType.Leq, EParameterType.eq, EParameterGroup.Leq, EDisplayType.BroadBandSlow, "Lden", null, null, 1, measurementsSupported, TChannels.Ch1));
            arrayList.Add(new MeasurementOutput(outputParameters, "Ldn-Group", "Ldn-Result", OutputParameterGroupIndex.Total, (int)MeasurementInputSelector.Leqden, 4, 0, AnalysisType.BroadBand, DetectorType.Leq, EParameterType.eq, EParameterGroup.Leq, EDisplayType.BroadBandSlow, "Ldn", null, null, 1, measurementsSupported, TChannels.Ch1));
            return arrayList;
        }

        /// <summary>
        /// Passes every argument to the base and keeps no state of its own.
        /// </summary>
        public EnhancedLoggingCPBSlowDisplayBuffer(IMeasurementMachine measurementMachine, ITemplateModelSupport model, FrontendBase frontend, IParameterCollection outputParameters, IBasicEnvTemplateModel templateModel)
            : base(measurementMachine, model, frontend, outputParameters, templateModel)
        {
        }

        /// <summary>
        /// For a Leqden output, mo.Signal indexes leqdenInput, so Signal 3 reads leqdenInput[3].
        /// </summary>
        protected override void Compute(MeasurementOutput mo)
        {
            MeasurementInputSelector tChannels = (MeasurementInputSelector)mo.SignalGroup;
            if (tChannels == MeasurementInputSelector.Leqden)
            {
                mo.SetDB100(this.leqdenInput[mo.Signal]);
                // Returning here keeps base.Compute from handling the Leqden outputs as well.
                return;
            }
            base.Compute(mo);
        }
    }
}
