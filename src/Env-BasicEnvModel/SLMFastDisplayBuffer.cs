using System;
using System.Collections;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// This class is implementing the shared part of ComputePrepare() for a Integrating/Normal/Exponential profile.
    /// It is used by the following models: SLMInteg, SLMNorm, SLMExpo
    /// </summary>
    public class SLMFastDisplayBuffer : DisplayBufferBase, IDisposable
    {
        /// <summary>
        /// Values of this enum are stored in MeasurementOutput.SignalGroup, and Compute() reads
        /// them back to pick the input array.
        /// </summary>
        public enum MeasurementInputSelector
        {
            Linst = 0,
            /// <summary>
            /// This must stay last. The derived display buffer starts its own selector values here,
            /// so the SignalGroup values of base and derived outputs never overlap.
            /// </summary>
            noOfMeasurementInputSelectors
        }
        #region Data Members
        #endregion
        #region Properties
        short[] linstInput;
        public short[] LinstInput
        {
            set
            {
                // The reference is kept as is. It must be set before the first RT
                // NoiseFloorLevelReady, because Compute() indexes it directly.
                linstInput = value;
            }
        }
        #endregion
        #region Creation/Deletion
        /// <summary>
        /// Creates the measurement requests for the Model.
        /// </summary>
        /// <returns>ArrayList with MeasurementOutputs</returns>
        public static ArrayList CreateMeasurementOutputs(IParameterCollection outputParameters, bool measurementsSupported)
        {
            ArrayList measurementOutputList = new ArrayList();
            // The fifth argument is the index into linstInput. The indices used are 0, 1, 3 and 4,
            // so linstInput needs at least 5 elements.
            measurementOutputList.Add(new MeasurementOutput(outputParameters, "LACF(100ms)", null, OutputParameterGroupIndex.None,
                                                            (int)MeasurementInputSelector.Linst, 0, 0, AnalysisType.BroadBand, DetectorType.Fast,
                                                            EParameterType.Inst, EParameterGroup.None, EDisplayType.BroadBandFast, "LACF", null, null,
                                                            measurementsSupported, TChannels.Ch1));
            measurementOutputList.Add(new MeasurementOutput(outputParameters, "LACS(100ms)", null, OutputParameterGroupIndex.None,
                                                            (int)MeasurementInputSelector.Linst, 1, 0, AnalysisType.BroadBand, DetectorType.Slow,
                                                            EParameterType.Inst, EParameterGroup.None, EDisplayType.BroadBandFast, "LACS", null, null,
                                                            measurementsSupported, TChannels.Ch1));
            measurementOutputList.Add(new MeasurementOutput(outputParameters, "LCZF(100ms)", null, OutputParameterGroupIndex.None,
                                                            (int)MeasurementInputSelector.Linst, 3, 0, AnalysisType.BroadBand, DetectorType.Fast,
                                                            EParameterType.Inst, EParameterGroup.None, EDisplayType.BroadBandFast, "LCZF", null, null,
                                                            measurementsSupported, TChannels.Ch1));
            measurementOutputList.Add(new MeasurementOutput(outputParameters, "LCZS(100ms)", null, OutputParameterGroupIndex.None,
                                                            (int)MeasurementInputSelector.Linst, 4, 0, AnalysisType.BroadBand, DetectorType.Slow,
                                                            EParameterType.Inst, EParameterGroup.None, EDisplayType.BroadBandFast, "LCZS", null, null,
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
        public SLMFastDisplayBuffer(IMeasurementMachine measurementMachine, ITemplateModelSupport model, IParameterCollection outputParameters)
            : base(measurementMachine, model, "SLMFastDisplayBuffer")
        {
        }
        #endregion
        #region Operations
        /// <summary>
        /// Overriden UpdateParameters methode
        /// </summary>
        protected internal override void UpdateParameters()
        {
            try
            {
                // The lock is shared with CommandHandler, so a parameter update cannot interleave
                // with a reset or a compute.
                criticalSectionupdateParameters.Enter();
                base.UpdateParameters();
            }
            finally
            {
                criticalSectionupdateParameters.Leave();
            }
        }

        /// <summary>
        /// Command handler for this class
        /// </summary>
        /// <param name="command">What to do</param>
        /// <param name="data">data to be used.</param>
        public override void CommandHandler(CommandType command, object data)
        {
            criticalSectionupdateParameters.Enter();
            try
            {
            switch (command)
            {
                case CommandType.AxisDescriptor:
                    // A clone is stored rather than the sender's instance, then the axis update is
                    // forced.
                    axisDescriptor = (AxisDescriptor)(((DescriptorBase)data).Clone());
                    ForceAxisDescriptorUpdate();
                    break;

                case CommandType.Reset:
                    // While updates are suspended, the displayed values are kept over a new run.
                    if (!SuspendUpdate)
                        ResetParameters();
                    break;

                case CommandType.Compute:
                    // Only the RT timer drives the display. Notifications from other timers are
                    // ignored.
                    if ((FrontendBase.Timers)data != FrontendBase.Timers.Timer2)
                        break;
                    Compute();
                    break;

                case CommandType.None:
                case CommandType.ResetLogging: case CommandType.ResetPeriodReport: case CommandType.ResetTotalPeriod: case CommandType.ResetTotalPeriodEarlyWarning:
                case CommandType.Start:
                case CommandType.Stop:
                case CommandType.Continue:
                case CommandType.BackErase:
                    // These commands are accepted on purpose and do nothing here. Any command not
                    // listed here throws.
                    break;

                default:
                    throw new ArgumentOutOfRangeException("SLMFastDisplayBuffer: Unknown command:" + command.ToString());
            }
            }
            finally
            {
                criticalSectionupdateParameters.Leave();
            }
        }

        /// <summary>
        /// Calculates the display data for each output signal.
        /// </summary>
        private void Compute()
        {
            int length = (int)measurementOutputs.Length;
            for (int signalNbr = 0; signalNbr < length; signalNbr++)
            {
                MeasurementOutput measurementOutput = measurementOutputs[signalNbr];
                // Each output's SignalGroup decides which input array supplies its value.
                MeasurementInputSelector measurementInputSelector = (MeasurementInputSelector)measurementOutput.SignalGroup;

                // Select which measurement inputs should be used for the current display calculation

                if (measurementInputSelector == MeasurementInputSelector.Linst)
                {
                    // This is a direct 100 ms update on every RT notification, with no decimation.
                    measurementOutput.SetDB100(linstInput[measurementOutput.Signal]);
                }
                else
                {
                    // Groups beyond Linst are handled by the derived class's override.
                    Compute(measurementOutput);
                }
            }
            // This is raised once, after all outputs have been updated.
            OnNewData();
        }
        #endregion
    }
}
