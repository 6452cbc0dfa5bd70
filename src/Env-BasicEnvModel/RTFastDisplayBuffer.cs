using System;
using System.Collections;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Buffer which handles data in for displaying in reverberation time.
    /// </summary>
    public class RTFastDisplayBuffer: DisplayBufferBase, IDisposable
    {
        /// <summary>
        /// Values double as signal-group numbers stored in each MeasurementOutput, and Compute
        /// switches on them, so renumbering breaks routing of inputs to outputs.
        /// </summary>
        public enum MeasurementInputSelector
        {
            Linst = 0,
            LCPBinst = 1,
            /// <summary>
            /// Count of selectors; it is not a signal group and matches no case in Compute.
            /// </summary>
            noOfMeasurementInputSelectors
        }
        /// <summary>
        /// LInst from FE. Used for WB.
        /// </summary>
        private Int16[] linstInput;

        /// <summary>
        /// Cpb LInst's from FE.
        /// </summary>
        Int16[,] lCPBinstInput;
        /// <summary>
        /// Number of data-processing ticks between CPB updates; DSPBandwidth rewrites it, so it
        /// stays 10 until that setter runs.
        /// </summary>
        int lInstUpdatesPerSec = 10;
        private int CPBLACZFInst1SecCounter;
        private int CPBLACZSInst1SecCounter;
        /// <summary>
        /// Kept only to pick the update rate; Compute does not read it.
        /// </summary>
        private DSPCpbBandwidth dSPCpbBandwidth;
        /// <summary>
        /// WB Linst data.
        /// </summary>
        public Int16[] LinstInput
        {
            set
            {
                linstInput = value;
            }
        }

        /// <summary>
        /// Cpb Linst data.
        /// </summary>
        public Int16[,] LCPBinstInput
        {
            set
            {
                lCPBinstInput = value;
            }
        }

        /// <summary>
        /// Setting the bandwidth restarts both CPB throttle counters so the first update after a
        /// change waits a full period at the new rate.
        /// </summary>
        public DSPCpbBandwidth DSPBandwidth
        {
            set
            {
                dSPCpbBandwidth = value;
                CPBLACZFInst1SecCounter = 0;
                CPBLACZSInst1SecCounter = 0;
                // 1/3-octave bandwidths, or any reverberation-time template, refresh CPB every 5
                // ticks; 1/1-octave bandwidths every 10. Any other bandwidth keeps the previous
                // rate.
                if (dSPCpbBandwidth == DSPCpbBandwidth.ThirdOctaves || dSPCpbBandwidth == DSPCpbBandwidth.ExtendedLowThirdOctaves
                    || (model.TemplateModel is ReverberationTimeModel))
                {
                    lInstUpdatesPerSec = 5;
                }
                else if (dSPCpbBandwidth == DSPCpbBandwidth.Octaves || dSPCpbBandwidth == DSPCpbBandwidth.ExtendedLowOctaves)
                {
                    lInstUpdatesPerSec = 10;
                }
            }
        }

        /// <summary>
        /// Builds the outputs this buffer fills: two wideband instantaneous levels from the Linst
        /// group and two CPB band vectors from the LCPBinst group.
        /// </summary>
        public static ArrayList CreateMeasurementOutputs(IParameterCollection outputParameters, bool measurementsSupported)
        {
            ArrayList list = new ArrayList();

            list.Add(new MeasurementOutput(outputParameters,
                "LACF(100ms)", // Name
                null, // Resource name
                OutputParameterGroupIndex.None, // OutputParameterGroupIndex
                (int)MeasurementInputSelector.Linst, //Signal Group
                0, // signal
                0, // Count
                AnalysisType.BroadBand, // Analysis Type
                DetectorType.Fast, //detector type
                EParameterType.Inst, // Parameter type
                EParameterGroup.None, // Parameter group in which to include this output parameter. DataMemory etc.
                EDisplayType.BroadBandFast, // Display type
                "LACF", //name in output dialog
                null, // Relates To
                null, // enumerator indication name
                1, // Count per instance
                measurementsSupported,
                PRIROLOR.BasicEnv.Hardware.TChannels.Ch1)); // Channel


            // Signal 3 selects element 3 of the wideband Linst array, where the first output uses
            // element 0.
            list.Add(new MeasurementOutput(outputParameters,
                "LCZF(100ms)", // Name
                null, // Resource name
                OutputParameterGroupIndex.None, // OutputParameterGroupIndex
                (int)MeasurementInputSelector.Linst, //Signal Group
                3, // signal
                0, // Count
                AnalysisType.BroadBand, // Analysis Type
                DetectorType.Fast, //detector type
                EParameterType.Inst, // Parameter type
                EParameterGroup.None, // Parameter group in which to include this output parameter. DataMemory etc.
                EDisplayType.BroadBandFast, // Display type
                "LCZF", //name in output dialog
                null, // relates to parameter name
                null, // enumerator indication name
                1, // Count per instance
                measurementsSupported,
                PRIROLOR.BasicEnv.Hardware.TChannels.Ch1)); // Channel

            // The 100 ms CPB spectrum is published in the CPB Lp parameter group.
            list.Add(new MeasurementOutput(outputParameters,
                "CPBLACZF(100ms)", // Name
                null, // Resource name
                OutputParameterGroupIndex.None, // OutputParameterGroupIndex
                (int)MeasurementInputSelector.LCPBinst, //Signal Group
                0, // signal
                MeasurementDataLengths.CPBSpectrumLength, // Count
                AnalysisType.CPB, // Analysis Type
                DetectorType.Fast, //detector type
                EParameterType.Inst, // Parameter type
                EParameterGroup.CpbLp, // Parameter group in which to include this output parameter. DataMemory etc.
                EDisplayType.CPBFast, // Display type
                "CPBLACZF", // name in output dialog
                "LACF(100ms)", // Relates To
                "LCZF(100ms)", // enumerator indication name
                1, // Count per instance
                measurementsSupported,
                PRIROLOR.BasicEnv.Hardware.TChannels.Ch1)); // Channel

            // Same CPB source as above, but published in the measurement data group under the
            // display name itself.
            list.Add(new MeasurementOutput(outputParameters,
                "CPBLACZF", // Name
                null, // Resource name
                OutputParameterGroupIndex.None, // OutputParameterGroupIndex
                (int)MeasurementInputSelector.LCPBinst, //Signal Group
                0, // signal
                MeasurementDataLengths.CPBSpectrumLength, // Count
                AnalysisType.CPB, // Analysis Type
                DetectorType.Fast, //detector type
                EParameterType.Inst, // Parameter type
                EParameterGroup.None, // Parameter group in which to include this output parameter. DataMemory etc.
                EDisplayType.CPBFast, // Display type
                "CPBLACZF", // name in output dialog
                null, // Relates To
                null, // enumerator indication name
                1, // Count per instance
                measurementsSupported,
                PRIROLOR.BasicEnv.Hardware.TChannels.Ch1)); // Channel
            return list;
        }

        public RTFastDisplayBuffer(IMeasurementMachine measurementMachine,
            PRIROLOR.BasicEnv.Application.ITemplateModelSupport model, IParameterCollection outputParameters)
            : base(measurementMachine, model, "RTFastDisplayBuffer")
        {
        }

        /// <summary>
        /// Holds the same critical section as CommandHandler, so parameters are not rebuilt while
        /// Compute is filling them.
        /// </summary>
        protected internal override void UpdateParameters()
        {
            try
            {
                criticalSectionupdateParameters.Enter();
                base.UpdateParameters();
            }
            finally { criticalSectionupdateParameters.Leave(); }
        }

        /// <summary>
        /// Perform FastDisplayBuffer commands
        /// </summary>
        /// <param name="command"></param>
        /// <param name="data"></param>
        public override void CommandHandler(CommandType command, object data)
        {
            // Leave runs in finally, so the unknown-command exception does not leave the section
            // entered.
            criticalSectionupdateParameters.Enter();
            try
            {
            switch (command)
            {
                case CommandType.Start:
                case CommandType.None:
                case CommandType.BufferOverrun:
                case CommandType.ResetPeriodReport:
                case CommandType.Stop:
                case CommandType.Continue:
                case CommandType.ResetLogging:
                case CommandType.BackErase:
                    break;
                case CommandType.Reset:
                    // Skipped while updates are suspended so displayed values are not cleared
                    // during that time.
                    if (!SuspendUpdate)
                        ResetParameters();
                    break;
                case CommandType.AxisDescriptor:
                    // Stored as a clone so later changes to the sender's descriptor do not reach
                    // the parameters.
                    axisDescriptor = (AxisDescriptor)((AxisDescriptor)data).Clone();
                    ForceAxisDescriptorUpdate();
                    break;
                case CommandType.Compute:
                    // Only the data-processing timer drives display updates; other timer ticks are
                    // ignored.
                    if ((FrontendBase.Timers)data == FrontendBase.Timers.Timer2)
                    {
                        Compute();
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException("FastDisplayBuffer: Unknown command:" + command);
            }
            }
            finally { criticalSectionupdateParameters.Leave(); }
        }

        /// <summary>
        /// Updates the axis for Cpb-Signals 
        /// </summary>
        protected override void ForceAxisDescriptorUpdate()
        {
            // With no descriptor received yet, CPB outputs keep their current vector count and
            // axis.
            if (axisDescriptor != null)
            {
                int newVectorCount = axisDescriptor.Count;
                int len = measurementOutputs.Length;
                for (int i = 0; i < len; i++)
                {
                    MeasurementOutput measurementOutput = measurementOutputs[i];
                    //Check item for Cpb parameter.
                    if (measurementOutput.IsCpb)
                    {
                        // Set parameter count of measurement output item
                        measurementOutput.VectorCount = newVectorCount;
                        //Replace the current axis descriptor of the parameter with new one
                        IDescriptor axisDescriptorL =
                            measurementOutput.Parameter.Descriptors[(long)AxisDescriptor.DescriptorType,
                            axisDescriptor.Category];
                        // Any descriptor of the same category is removed first so each CPB
                        // parameter holds only one axis descriptor per category.
                        if (axisDescriptorL != null)
                        {
                            measurementOutput.Parameter.Descriptors.Remove(axisDescriptorL);
                        }
                        measurementOutput.Parameter.Descriptors.Add(axisDescriptor);
                    }
                }
            }
        }

        /// <summary>
        /// Called once per data-processing tick under the critical section; the input arrays must
        /// already be set, as they are read without null checks.
        /// </summary>
        private void Compute()
        {
            int len = measurementOutputs.Length;
            for (int i = 0; i < len; i++)
            {
                MeasurementOutput measurementOutput = measurementOutputs[i];
                switch (measurementOutput.SignalGroup)
                {
                    case (int)MeasurementInputSelector.LCPBinst:
                        // The CPB outputs are throttled by separate counters; with a rate of 5 the
                        // band vector refreshes on ticks 5, 10, 15 and so on.
                        if (measurementOutput.Parameter.Name == "CPBLACZF")
                        {
                            CPBLACZFInst1SecCounter++;
                            // This break leaves only the switch, so the loop goes on to the next
                            // output.
                            if (CPBLACZFInst1SecCounter < lInstUpdatesPerSec)
                                break;

                            measurementOutput.SetDB100(lCPBinstInput, measurementOutput.Signal, measurementOutput.Count);
                            CPBLACZFInst1SecCounter = 0;
                        }
                        else if (measurementOutput.Parameter.Name == "CPBLACZS")
                        {
                            CPBLACZSInst1SecCounter++;
                            if (CPBLACZSInst1SecCounter < lInstUpdatesPerSec)
                                break;

                            measurementOutput.SetDB100(lCPBinstInput, measurementOutput.Signal, measurementOutput.Count);
                            CPBLACZSInst1SecCounter = 0;
                        }
                        else
                        {
                            // CPB outputs with any other name refresh on every tick.
                            measurementOutput.SetDB100(lCPBinstInput, measurementOutput.Signal,
                                measurementOutput.Count);
                        }
                        break;
                    case (int)MeasurementInputSelector.Linst:
                        // Signal is used as an index into the wideband array, so it must be below
                        // that array's length.
                        measurementOutput.SetDB100(linstInput[measurementOutput.Signal]);
                        break;
                }
            }
            // Raised once per tick after all outputs are set, including when the CPB outputs were
            // held back.
            OnNewData();
        }
    }
}
