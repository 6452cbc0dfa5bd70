using System;
using System.Collections;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Hardware;


namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    public class CPBFastDisplayBuffer : SLMFastDisplayBuffer, IDisposable
    {
        // Used for the step down to 5 Hz 
        private int lInstUpdatesPerSec = 10;

        /// <summary>
        /// Numbering continues from the base enum, so LCPBinst is 1 and never collides with Linst
        /// (0).
        /// </summary>
        public enum MeasurementInputSelector
        {
            LCPBinst = (int)SLMFastDisplayBuffer.MeasurementInputSelector.noOfMeasurementInputSelectors,
            noOfMeasurementInputSelectors
        }

        #region Data Members
        #endregion

        #region Properties

        /// <summary>
        /// The first index is the row used as mo.Signal: 0 holds fast values and 1 holds slow
        /// values. mo.Count values are read from that row, 36 for these outputs.
        /// </summary>
        short[,] lCPBinstInput;
        public short[,] LCPBinstInput
        {
            set
            {
                lCPBinstInput = value;
            }
        }

        /// <summary>
        /// These count RT readings since the last update of the band spectra without the 100 ms
        /// tag. Each counter belongs to one output name.
        /// </summary>
        int CPBLACZFInst1SecCounter;
        int CPBLACZSInst1SecCounter;

        DSPCpbBandwidth dSPCpbBandwidth;
        public DSPCpbBandwidth DSPBandwidth
        {
            set
            {
                dSPCpbBandwidth = value;
                // The counters restart on a bandwidth change, so the first refresh after it comes
                // a full period later.
                CPBLACZFInst1SecCounter = 0;
                CPBLACZSInst1SecCounter = 0;

                // The reverberation time model always uses 5, whatever the bandwidth.
                if ((dSPCpbBandwidth == DSPCpbBandwidth.ThirdOctaves) ||
                    (dSPCpbBandwidth == DSPCpbBandwidth.Octaves) ||
                    (model.TemplateModel is ReverberationTimeModel))
                {
                    lInstUpdatesPerSec = 5;
                }
                // Any bandwidth not listed here keeps the previous value, which starts at 10.
            }
        }
        #endregion

        #region Creation/Deletion
        /// <summary>
        /// Creates the measurement requests for the Model.
        /// </summary>
        /// <returns>ArrayList with MeasurementOutputs</returns>
        public static new ArrayList CreateMeasurementOutputs(IParameterCollection outputParameters, bool measurementsSupported)
        {
            ArrayList measurementOutputList = SLMFastDisplayBuffer.CreateMeasurementOutputs(outputParameters, measurementsSupported);

            // The "(100ms)" outputs carry the broadband LACF/LCZF or LACS/LCZS names as
            // companions. Their name does not match the exact strings in Compute, so they update
            // on every reading.
            measurementOutputList.Add(new MeasurementOutput(outputParameters, "CPBLACZF(100ms)", null, OutputParameterGroupIndex.None,
                (int)MeasurementInputSelector.LCPBinst, 0, 36, AnalysisType.CPB, DetectorType.Fast,
                EParameterType.Inst, EParameterGroup.CpbLp | EParameterGroup.CpbLp, EDisplayType.CPBFast, "CPBLACZF", "LACF(100ms)", "LCZF(100ms)",
                measurementsSupported, TChannels.Ch1));
            measurementOutputList.Add(new MeasurementOutput(outputParameters, "CPBLACZS(100ms)", null, OutputParameterGroupIndex.None,
                (int)MeasurementInputSelector.LCPBinst, 1, 36, AnalysisType.CPB, DetectorType.Slow,
                EParameterType.Inst, EParameterGroup.CpbLp | EParameterGroup.CpbLp, EDisplayType.CPBFast, "CPBLACZS", "LACS(100ms)", "LCZS(100ms)",
                measurementsSupported, TChannels.Ch1));

            // These have the same data source as the "(100ms)" outputs above, but they are
            // decimated in Compute.
            measurementOutputList.Add(new MeasurementOutput(outputParameters, "CPBLACZF", null, OutputParameterGroupIndex.None,
                (int)MeasurementInputSelector.LCPBinst, 0, 36, AnalysisType.CPB, DetectorType.Fast,
                EParameterType.Inst, EParameterGroup.None, EDisplayType.CPBFast, "CPBLACZF", null, null,
                measurementsSupported, TChannels.Ch1));
            measurementOutputList.Add(new MeasurementOutput(outputParameters, "CPBLACZS", null, OutputParameterGroupIndex.None,
                (int)MeasurementInputSelector.LCPBinst, 1, 36, AnalysisType.CPB, DetectorType.Slow,
                EParameterType.Inst, EParameterGroup.None, EDisplayType.CPBFast, "CPBLACZS", null, null,
                measurementsSupported, TChannels.Ch1));


            return measurementOutputList;
        }

        /// <summary>
        /// Initializes the measurement machine. The instatiating of the machine is not done in the constructor
        /// because the evaluator must know what to measure during the initialization stage.
        /// During construction the measurement outputs have been created and the TemplateModel passes
        /// them to the DisplayBuffer. The DisplayBuffer gives the outputs to the MeasurementMachine.
        /// </summary>
        /// <param name="measurementMachine">The Singleton measurement machine</param>
        /// <param name="model">A reference to the model for access to the time constant.</param>
        /// <param name="outputParameters">A reference to the output parameters</param>
        public CPBFastDisplayBuffer(IMeasurementMachine measurementMachine, ITemplateModelSupport model, IParameterCollection outputParameters)
            : base(measurementMachine, model, outputParameters)
        {
        }

        #endregion

        #region Operations

        /// <summary>
        /// Calculates the display data for each output signal.
        /// </summary>
        protected override void Compute(MeasurementOutput mo)
        {
            // Select which measurement inputs should be used for the current display calculaton
            MeasurementInputSelector measurementInputSelector = (MeasurementInputSelector)mo.SignalGroup;
            if (measurementInputSelector == MeasurementInputSelector.LCPBinst)
            {
                if (mo.Parameter.Name == "CPBLACZF")
                {
                    CPBLACZFInst1SecCounter++;
                    // With lInstUpdatesPerSec = 5, readings 1 to 4 are skipped and the 5th updates
                    // the display and resets the counter. With 10, every 10th reading updates it.
                    if (CPBLACZFInst1SecCounter >= lInstUpdatesPerSec)
                    {
                        mo.SetDB100(lCPBinstInput, mo.Signal, mo.Count);
                        CPBLACZFInst1SecCounter = 0;
                    }
                }
                else if (mo.Parameter.Name == "CPBLACZS")
                {
                    CPBLACZSInst1SecCounter++;
                    if (CPBLACZSInst1SecCounter >= lInstUpdatesPerSec)
                    {
                        mo.SetDB100(lCPBinstInput, mo.Signal, mo.Count);
                        CPBLACZSInst1SecCounter = 0;
                    }
                }
                else
                {
                    // This covers the "(100ms)" variants, which are refreshed on every call.
                    mo.SetDB100(lCPBinstInput, mo.Signal, mo.Count);
                }

            }
            else
            {
                // Selectors that are not CPB fall back to the base class handling.
                base.Compute(mo);
            }
        }
        #endregion
    }
}
