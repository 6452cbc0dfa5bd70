/*
 * Feeds a fast display buffer from front-end inputs. CreateMeasurementOutputs builds a list of
 * broadband level outputs and environment outputs. On each accepted timer tick, Compute copies
 * current values from the injected level array and the weather and GPS objects into the buffer's
 * outputs, then calls OnNewData. Each output's SignalGroup picks the source and its Signal picks
 * the element or field. UpdateParameters and CommandHandler take criticalSectionupdateParameters,
 * so command handling and parameter updates do not interleave.
 */
using System;
using System.Collections;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    public class FFTFastDisplayBuffer : DisplayBufferBase
    {
        /// <summary>
        /// Values line up with the SignalGroup numbers used in CreateMeasurementOutputs: 0 for the
        /// level entries and 1 for the weather and GPS entries. noOfMeasurementInputSelectors
        /// equals 2, the count of real selectors.
        /// </summary>
        public enum MeasurementInputSelector : int
        {
            Linst = 0,
            EnvInst = 1,

            noOfMeasurementInputSelectors
        }

        /// <summary>
        /// Looked up once in the constructor under "Raw_IRPM". It is written in UpdateParameters
        /// and marked undefined in ResetParameters.
        /// </summary>
        private IParameter IrpmParameter;
        /// <summary>
        /// Only element 0 is read, so this must hold at least one value before UpdateParameters
        /// runs.
        /// </summary>
        short[] instRPM;

        // Inputs from the FE/FPGA
        // LAF,LAS,LAFmax,LASmax, LAeq, [LZ]
        short[] linstInput;

        // Environment measurements - WeatherAverager module
        WeatherAveragerInOut weatherAveragerInputs;
        // Environment measurements - GPS module
        GpsDataInOut gpsDataInputs;

        #region Properties

        /// <summary>
        /// Compute indexes this array with output.Signal. The level outputs built here use 0, 1, 3
        /// and 4, so the array needs at least five elements.
        /// </summary>
        public short[] LinstInput
        {
            get { return linstInput; }
            set { linstInput = value; }
        }

        /// <summary>
        /// Write-only. Compute reads windDirectionInst and windSpeedInst from this object on every
        /// tick that has an environment output.
        /// </summary>
        public WeatherAveragerInOut WeatherAveragerInputs
        {
            set { weatherAveragerInputs = value; }
        }

        /// <summary>
        /// Write-only. Compute reads latitudeInst and longitudeInst as strings.
        /// </summary>
        public GpsDataInOut GpsDataInputs
        {
            set { gpsDataInputs = value; }
        }

        public short[] IRPMInput
        {
              get {return instRPM;}
              set {instRPM = value;}

        }
        #endregion
        #region Constructor

        /// <summary>
        /// In every entry, the fifth argument (0 or 1) matches a MeasurementInputSelector value,
        /// and the sixth matches the index or case that Compute reads. LCZF and LACF each appear
        /// under two names, both reading the same element (3 and 0).
        /// </summary>
        public static ArrayList CreateMeasurementOutputs(IParameterCollection outputParameters,bool measurementsSupported)
        {
            ArrayList outputs = new ArrayList();

            // Element 3 of the level array; the "(100ms)" entry further down uses the same
            // element.
            outputs.Add(new MeasurementOutput(outputParameters, "LCZF", null, (OutputParameterGroupIndex)(-1), 0, 3, 0, AnalysisType.Unknown,
                DetectorType.Fast, EParameterType.Inst,
                EParameterGroup.None, EDisplayType.BroadBandFast,
                "LCZF", null, null, 1, measurementsSupported, TChannels.Ch1));
            outputs.Add(new MeasurementOutput(outputParameters, "LACF(100ms)", null, (OutputParameterGroupIndex)(-1), 0, 0, 0, AnalysisType.Unknown,
                DetectorType.Fast, EParameterType.Inst,
                EParameterGroup.None, EDisplayType.BroadBandFast,
                "LACF", null, null, 1, measurementsSupported, TChannels.Ch1));
            outputs.Add(new MeasurementOutput(outputParameters, "LACS(100ms)", null, (OutputParameterGroupIndex)(-1), 0, 1, 0, AnalysisType.Unknown,
                DetectorType.Slow, EParameterType.Inst,
                EParameterGroup.None, EDisplayType.BroadBandFast,
                "LACS", null, null, 1, measurementsSupported, TChannels.Ch1));
            outputs.Add(new MeasurementOutput(outputParameters, "LCZF(100ms)", null, (OutputParameterGroupIndex)(-1), 0, 3, 0, AnalysisType.Unknown,
                DetectorType.Fast, EParameterType.Inst,
                EParameterGroup.None, EDisplayType.BroadBandFast,
                "LCZF", null, null, 1, measurementsSupported, TChannels.Ch1));
            outputs.Add(new MeasurementOutput(outputParameters, "LCZS(100ms)", null, (OutputParameterGroupIndex)(-1), 0, 4, 0, AnalysisType.Unknown,
                DetectorType.Slow, EParameterType.Inst,
                EParameterGroup.None, EDisplayType.BroadBandFast,
                "LCZS", null, null, 1, measurementsSupported, TChannels.Ch1));
            outputs.Add(new MeasurementOutput(outputParameters, "LACF", null, (OutputParameterGroupIndex)(-1), 0, 0, 0, AnalysisType.Unknown,
                DetectorType.Fast, EParameterType.Inst,
                EParameterGroup.None, EDisplayType.BroadBandFast,
                "LACF", null, null, 1, measurementsSupported, TChannels.Ch1));

            // Environmental data 
            outputs.Add(new MeasurementOutput(outputParameters, "WindDirectionInst", null, (OutputParameterGroupIndex)(-1), 1, 0, 0, AnalysisType.Unknown,
                DetectorType.None, EParameterType.None,
                EParameterGroup.EnvInst, EDisplayType.Weather,
                "WindDirectionInst", null, null, 1, measurementsSupported, TChannels.Ch1));
            outputs.Add(new MeasurementOutput(outputParameters, "WindSpeedInst", null, (OutputParameterGroupIndex)(-1), 1, 1, 0, AnalysisType.Unknown,
                DetectorType.None, EParameterType.None,
                EParameterGroup.EnvInst, EDisplayType.Weather,
                "WindSpeedInst", null, null, 1, measurementsSupported, TChannels.Ch1));
            // Latitude and longitude stay strings end to end: Compute passes them through
            // SetString without conversion.
            outputs.Add(new MeasurementOutput(outputParameters, "GPSLatitudeInst", null, (OutputParameterGroupIndex)(-1), 1, 2, 0, AnalysisType.Unknown,
                DetectorType.None, EParameterType.None,
                EParameterGroup.EnvInst, EDisplayType.Weather,
                "GPSLatitudeInst", null, null, 1, measurementsSupported, TChannels.Ch1));
            outputs.Add(new MeasurementOutput(outputParameters, "GPSLongitudeInst", null, (OutputParameterGroupIndex)(-1), 1, 3, 0, AnalysisType.Unknown,
                DetectorType.None, EParameterType.None,
                EParameterGroup.EnvInst, EDisplayType.Weather,
                "GPSLongitudeInst", null, null, 1, measurementsSupported, TChannels.Ch1));
            return outputs;
        }

        /// <summary>
        /// The base is registered under the name "FFTFastDisplayBuffer". The IRPM parameter is
        /// cached here, so later updates do not repeat the name lookup.
        /// </summary>
        public FFTFastDisplayBuffer(IMeasurementMachine measurementMachine, ITemplateModelSupport model, IParameterCollection outputParameters)
            : base(measurementMachine, model, "FFTFastDisplayBuffer")
        {
            IrpmParameter = outputParameters["Raw_IRPM"];
        }

        #endregion


        #region Private and protected methods

        /// <summary>
        /// Called by FE. This method must update the parameters of the concrete type.
        /// </summary>
        protected internal override void UpdateParameters()
        {
            try
            {
                criticalSectionupdateParameters.Enter();
                // The base update runs first, and the IRPM value is written afterwards under the
                // same lock.
                base.UpdateParameters();
                // Only the first sample is published, widened to double; for example, instRPM[0] =
                // 1500 becomes 1500.0.
                IrpmParameter.SetValue((double)instRPM[0]);
            }
            finally { criticalSectionupdateParameters.Leave(); }
        }



        public override void CommandHandler(CommandType command, object data)
        {
            // Held for the whole switch and left in finally, also when an unknown command throws.
            criticalSectionupdateParameters.Enter();
            try
            {
            switch (command)
            {
                case CommandType.Reset:
                    // Skipped while SuspendUpdate is set; ResetParameters checks the same flag
                    // again.
                    if (!SuspendUpdate) ResetParameters();
                    break;

                case CommandType.Compute:
                    // Only Timer2 (100 ms) and Timer0 drive this buffer. Other timer values are
                    // ignored.
                    if ((FrontendBase.Timers)data == FrontendBase.Timers.Timer2 || (FrontendBase.Timers)data == FrontendBase.Timers.Timer0)
                        Compute();
                    break;

                // All commands listed down to BufferOverrun are accepted as no-ops. Any command
                // not listed reaches the default branch and throws.
                case CommandType.None:
                case CommandType.Start:
                case CommandType.Stop:
                    /* These two cases are ignored for fast display */
                case CommandType.AxisDescriptor:
                    /* This is not needed as all the string output groups are comman - only PSDMode and AcousticUnit differs */
                case CommandType.Continue: 
                case CommandType.BackErase: // gets called after the device is configure (either started or stopped) only for funcitonal test modules      
                case CommandType.ResetLogging:
                case CommandType.BufferOverrun:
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
        /// Fast ticks has occured. Read inputs and calculate. 
        /// </summary>
        void Compute()
        {
            
            // The index to the input dependes on the group of the measurement outputs
            MeasurementOutput output;
            // The length is read once before the loop, since the output array is not changed while
            // it runs.
            for (int i = 0, maxiOutput = measurementOutputs.Length; i < maxiOutput; i++)
            {
                output = measurementOutputs[i];
                // The integer group is cast to the selector enum. Groups other than 0 or 1 fall to
                // default and leave the output unchanged.
                switch ((MeasurementInputSelector)output.SignalGroup)
                {
                    case MeasurementInputSelector.Linst:
                        // The raw short is handed to SetDB100 unconverted; for example, the LCZS
                        // output with Signal 4 reads linstInput[4].
                        output.SetDB100(linstInput[output.Signal]);
                        break;
                    case MeasurementInputSelector.EnvInst:
                        // Signals 0 and 1 come from the weather data and 2 and 3 from GPS. Any
                        // other signal falls through the inner switch and writes nothing.
                        switch (output.Signal)
                        {
                            case 0: output.SetInt16(weatherAveragerInputs.windDirectionInst); break;
                            case 1: output.SetDouble(weatherAveragerInputs.windSpeedInst); break;
                            case 2: output.SetString(gpsDataInputs.latitudeInst); break;
                            case 3: output.SetString(gpsDataInputs.longitudeInst); break;
                        }
                        break;
                    default:
                        // no action - will not happen
                        break;

                }

            }
            // Called once per tick after every output has been written, including when the output
            // array is empty.
            OnNewData();
        }

        protected internal override void ResetParameters()
        {
            // While updates are suspended, neither the base parameters nor the IRPM parameter are
            // reset.
            if (!SuspendUpdate)
            {
                base.ResetParameters();
                // Cleared after the base reset, which only handles the base's own parameters;
                // IrpmParameter is held by this class alone.
                IrpmParameter.Undefined = true;
            }
        }


        #endregion




    }
}
