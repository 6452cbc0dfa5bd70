/*
 * Turns instantaneous broadband levels and CPB band levels into display outputs for the BA model's
 * fast display, on top of DisplayBufferBase. The caller supplies the two input arrays through
 * write-only properties; each Timer2 Compute command then copies the values into every measurement
 * output through SetDB100 and raises OnNewData. The outputs named CPBLACZF or CPBLACZS refresh
 * only on every Nth Compute, where N comes from the CPB bandwidth setter. CommandHandler and
 * UpdateParameters hold the same critical section, so command handling never overlaps a base
 * parameter update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.Platform.Data;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// This class implements fast display (Lxxx100ms, Ayyy100ms) measurement results computation for the BA model
    /// </summary>
    public class BAFastDisplayBuffer : DisplayBufferBase
    {
        /// <summary>
        /// Each output's SignalGroup holds one of these values, and Compute switches on it to pick
        /// the input array; noOfMeasurementInputSelectors is a count of the selectors and is not an
        /// input.
        /// </summary>
        public enum MeasurementInputSelector
        {
            Linst = 0,
            LCPBinst = 1,

            noOfMeasurementInputSelectors
        }

        /// <summary>
        /// Broadband instantaneous levels, one short per signal, indexed by each Linst output's
        /// Signal; it must be set before the first Timer2 Compute.
        /// </summary>
        short[] linstInput;
        public short[] LinstInput
        {
            set { linstInput = value; }
        }

        /// <summary>
        /// CPB instantaneous levels; Compute passes the whole array to SetDB100 with each output's
        /// Signal and Count, and it must be set before the first Timer2 Compute.
        /// </summary>
        short[,] lCPBinstInput;
        public short[,] LCPBinstInput
        {
            set { lCPBinstInput = value; }
        }
        
        /// <summary>
        /// Number of Compute calls between refreshes of the throttled CPB outputs; with 10,
        /// CPBLACZF refreshes on the 10th, 20th, ... call.
        /// </summary>
        int lInstUpdatesPerSec = 10;

        /// <summary>
        /// Per-output tick counters for the throttled CPB outputs, zeroed at construction and on
        /// every bandwidth change.
        /// </summary>
        int CPBLACZFInst1SecCounter;
        int CPBLACZSInst1SecCounter;
        DSPCpbBandwidth dSPCpbBandwidth;
        public DSPCpbBandwidth DSPBandwidth
        {
            set
            {
                dSPCpbBandwidth = value;
                // Zeroing here makes the first refresh after a bandwidth change come a full
                // interval later.
                CPBLACZFInst1SecCounter = 0;
                CPBLACZSInst1SecCounter = 0;
                // Third-octave bands, or any bandwidth when the template model is a BAModel, give
                // 5 (a refresh every 5th Compute). Plain or extended octaves give 10. Any other
                // bandwidth leaves the previous value in place.
                if (dSPCpbBandwidth == DSPCpbBandwidth.ThirdOctaves            ||
                    dSPCpbBandwidth == DSPCpbBandwidth.ExtendedLowThirdOctaves ||
                    model.TemplateModel is BAModel)
                {
                    lInstUpdatesPerSec = 5;
                }
                else if (dSPCpbBandwidth == DSPCpbBandwidth.Octaves     ||
                         dSPCpbBandwidth == DSPCpbBandwidth.ExtendedLowOctaves)
                {
                    lInstUpdatesPerSec = 10;
                }
            }
        }

        /// <summary>
        /// Construct <see cref="BAFastDisplayBuffer"/> objet
        /// </summary>
        /// <param name="measurementMachine"> the measurement machine object</param>
        /// <param name="model"> the model object</param>
        /// <param name="outputParameters"> the model output parameters</param>
        public BAFastDisplayBuffer(IMeasurementMachine measurementMachine, ITemplateModelSupport model, IParameterCollection outputParameters)
            : base( measurementMachine, model, "BARTFastDisplayBuffer")
        {
            // Throttled outputs first refresh on the lInstUpdatesPerSec-th Compute after
            // construction.
            CPBLACZFInst1SecCounter          = 0;
            CPBLACZSInst1SecCounter          = 0;
        }

        /// <summary>
        /// Create and initialise configuration of the DB measurement outputs into the output parameter list 
        /// </summary>
        /// <param name="outputParameters">the output parameter list</param>
        /// <param name="measurementsSupported">flag which defines the availavility of the measurement functions</param>
        public static ArrayList CreateMeasurementOutputs( IParameterCollection outputParameters,
                                                          bool measurementsSupported)
        {
            // Builds four output definitions: two broadband ones fed from Linst and two CPB ones
            // fed from LCPBinst. The caller owns the returned list.
            ArrayList outputs = new ArrayList();

            // instantaneous-measurement
            outputs.Add(new MeasurementOutput(outputParameters, "LACF(100ms)", null,
                                              OutputParameterGroupIndex.None,
                                              (int)MeasurementInputSelector.Linst, 0, 0, AnalysisType.BroadBand,
                                              DetectorType.Fast, EParameterType.Inst, EParameterGroup.None, 
                                              EDisplayType.BroadBandFast, "LACF", null, null, 1, measurementsSupported, TChannels.Ch1));

            // Same as LACF(100ms) except for the argument 3 in place of 0, and its own names.
            outputs.Add(new MeasurementOutput(outputParameters, "LCZF(100ms)", null,
                                              OutputParameterGroupIndex.None,
                                              (int)MeasurementInputSelector.Linst, 3, 0, AnalysisType.BroadBand,
                                              DetectorType.Fast, EParameterType.Inst, EParameterGroup.None, 
                                              EDisplayType.BroadBandFast, "LCZF", null, null, 1, measurementsSupported, TChannels.Ch1));

            // This CPB output also passes the two broadband output names, LACF(100ms) and
            // LCZF(100ms). Because its name is not exactly "CPBLACZF", Compute refreshes it on
            // every call.
            outputs.Add(new MeasurementOutput(outputParameters, "CPBLACZF(100ms)", null,
                                              OutputParameterGroupIndex.None,
                                              (int)MeasurementInputSelector.LCPBinst, 0,
                                              36, AnalysisType.CPB, DetectorType.Fast,
                                              EParameterType.Inst, EParameterGroup.CpbLp, EDisplayType.CPBFast,
                                              "CPBLACZF", "LACF(100ms)", "LCZF(100ms)", 1,
                                              measurementsSupported, TChannels.Ch1));

            // This output's name is the one Compute matches for throttling, so it refreshes only
            // every lInstUpdatesPerSec calls. No CPBLACZS output is created here.
            outputs.Add(new MeasurementOutput(outputParameters, "CPBLACZF", null, OutputParameterGroupIndex.None,
                                              (int)MeasurementInputSelector.LCPBinst, 0, 36,
                                              AnalysisType.CPB, DetectorType.Fast, EParameterType.Inst,
                                              EParameterGroup.None, EDisplayType.CPBFast, "CPBLACZF",
                                              null, null, 1, measurementsSupported, TChannels.Ch1)); // fast instantaneous

            return outputs;
        }

        #region BaseClass overloading

        /// <summary>
        /// Runs the base update under the lock that CommandHandler holds, so parameters are not
        /// read while Compute or Reset is rewriting them.
        /// </summary>
        protected internal override void UpdateParameters()
        {
            try
            {
                criticalSectionupdateParameters.Enter();

                base.UpdateParameters();
            }
            finally
            {
                criticalSectionupdateParameters.Leave();
            }
        }

        public override void CommandHandler(CommandType command, object data)
        {
            // The lock is held for the whole dispatch, including Compute and the descriptor
            // replacement.
            criticalSectionupdateParameters.Enter();
            try
            {
            switch (command)
            {
                case CommandType.AxisDescriptor:
                    {
                        // Stores a clone rather than the caller's object, then pushes it to every
                        // CPB output right away.
                        axisDescriptor = (AxisDescriptor)((AxisDescriptor)data).Clone();
                        ForceAxisDescriptorUpdate();
                    }
                    break;
                case CommandType.Reset:
                    {
                        // While SuspendUpdate is set, Reset is ignored and the current values
                        // stay.
                        if (!SuspendUpdate)
                        {
                            ResetParameters();
                        }
                    }
                    break;
                case CommandType.Compute:
                    {
                        //Compute instant parameters only in master context.
                        if ((FrontendBase.Timers)data == FrontendBase.Timers.Timer2)
                        {
                            Compute();
                        }
                    }
                    break;
                // These commands are accepted with no effect. Any command not listed here or above
                // falls through to the exception.
                case CommandType.Start:
                case CommandType.Stop:
                case CommandType.BufferOverrun:
                case CommandType.Continue:
                case CommandType.BackErase:
                case CommandType.ResetLogging:
                case CommandType.ResetPeriodReport:
                case CommandType.ResetTotalPeriod:
                case CommandType.ResetTotalPeriodEarlyWarning:
                    break;

                default:
                    throw new ArgumentOutOfRangeException("FastDisplayBuffer: Unknown command:" + command);
            }
            }
            finally
            {
                criticalSectionupdateParameters.Leave();
            }
        }


        /// <summary>
        /// For each CPB output, sets VectorCount to the descriptor's count and replaces any
        /// descriptor of the same type and category with the stored one. Each CPB parameter ends
        /// with one such descriptor. Non-CPB outputs and a null descriptor are left alone.
        /// </summary>
        protected override void ForceAxisDescriptorUpdate()
        {
            if (axisDescriptor != null)
            {
                Int32 vectorCount = axisDescriptor.Count;

                int outputsCount = measurementOutputs.Length;
                for (int i = 0; i < outputsCount; ++i)
                {
                    MeasurementOutput mo = measurementOutputs[i];
                    if (mo.IsCpb == true)
                    {
                        mo.VectorCount = vectorCount;
                        IDescriptor desc = mo.Parameter.Descriptors[AxisDescriptor.DescriptorType,
                                                                     axisDescriptor.Category];
                        if (desc != null)
                        {
                            mo.Parameter.Descriptors.Remove(desc); // remove not updated axis descriptor
                        }
                        mo.Parameter.Descriptors.Add(axisDescriptor); // add new upddated axis descriptor
                    }
                }
            }
        }

        #endregion


        #region Private methods

        /// <summary>
        /// Visits every output in order and writes the level picked by its selector. Outputs with
        /// any other selector value are skipped.
        /// </summary>
        private void Compute()
        {
            int signalsCount = measurementOutputs.Length;
            for (int vectorIndex = 0; vectorIndex < signalsCount; ++vectorIndex)
            {
                MeasurementOutput measurementOutput = measurementOutputs[vectorIndex];
                switch ((MeasurementInputSelector)measurementOutput.SignalGroup)
                {
                    case MeasurementInputSelector.LCPBinst:
                        if (measurementOutput.Parameter.Name == "CPBLACZF")
                        {
                            CPBLACZFInst1SecCounter++;
                            // With lInstUpdatesPerSec 5, the counter reaches 5 on the fifth call,
                            // the values are written, and the count restarts from 0.
                            if (CPBLACZFInst1SecCounter >= lInstUpdatesPerSec)
                            {
                                measurementOutput.SetDB100(lCPBinstInput,
                                                           measurementOutput.Signal,
                                                           measurementOutput.Count);
                                CPBLACZFInst1SecCounter = 0;
                            }
                        }
                        else if (measurementOutput.Parameter.Name == "CPBLACZS")
                        {
                            // Same throttling with its own counter. It applies only if some output
                            // carries this name.
                            CPBLACZSInst1SecCounter++;
                            if (CPBLACZSInst1SecCounter >= lInstUpdatesPerSec)
                            {
                                measurementOutput.SetDB100(lCPBinstInput,
                                                           measurementOutput.Signal,
                                                           measurementOutput.Count);
                                CPBLACZSInst1SecCounter = 0;
                            }
                        }
                        else
                        {
                            // CPB outputs with other names, such as CPBLACZF(100ms), are written
                            // on every Compute.
                            measurementOutput.SetDB100(lCPBinstInput,
                                                       measurementOutput.Signal,
                                                       measurementOutput.Count);
                        }
                        break;
                    case MeasurementInputSelector.Linst:
                        // Each broadband output takes the single value at its Signal index.
                        measurementOutput.SetDB100(linstInput[measurementOutput.Signal]);
                        break;
                }
            }
            // Raised after the full pass, even when the throttled outputs kept their old values
            // this time.
            OnNewData();
        }

        #endregion

    }
}
