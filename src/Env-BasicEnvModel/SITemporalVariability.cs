/*
 * Computes a temporal variability figure for each band from a stream of Cpb intensity levels.
 * CommandHandler drives it. AxisDescriptor sets the band count, even when the module is disabled.
 * Start resets the sums and attaches the axis descriptor to the TemporalVariabilityCPB output.
 * Each Timer3 Compute adds one linear sample per band to a period dose; every Period calls that
 * dose goes into a sum and a sum of squares. Stop turns these into a coefficient of variation in
 * percent, stored as shorts, where -32768 means no result and 32767 means too few periods.
 */
using System;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Data;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// This class calculates temporal variability.
    /// </summary>
    public class SITemporalVariability : IDisposable
    {
        /// <summary>
        /// Fixed length of the accumulator arrays. noBands starts at this value, but the axis
        /// descriptor's count replaces it.
        /// </summary>
        private const int maxNoSpectralLines = 27;

        #region Member variables

        protected bool disposed = false;

        private IMeasurementMachine measurementMachine;
        private IModel model;
        private int noBands;
        private bool running = false;
        private bool enabled = false;
        /// <summary>
        /// Compute calls in the current period; it wraps to zero when it reaches periodTime.
        /// </summary>
        private int count = 0;
        /// <summary>
        /// Completed periods, which is n in the mean and sample standard deviation.
        /// </summary>
        private int countSum = 0;
        /// <summary>
        /// Compute calls per period. It must be positive while running, because Compute reduces
        /// count modulo this value.
        /// </summary>
        private int periodTime;

        private AxisDescriptor axisDescriptor;
        /// <summary>
        /// Linear intensity summed over the current period for each band; cleared when the period
        /// closes.
        /// </summary>
        private double[] intensityDoseCpb = new double[maxNoSpectralLines];
        private double[] intensitySumCpb = new double[maxNoSpectralLines];
        private double[] intensitySum2Cpb = new double[maxNoSpectralLines];
        private short[] temporalVariability = new short[maxNoSpectralLines];
        private IParameter tempVarParameter;

        /// <summary>
        /// Only row 0 is read, one column per band, and each value is converted with
        /// DB100.FromdB100 before summing.
        /// </summary>
        private short[,] intensityCpbLeqInput;
        private SITemporalVariabilityInOut outputs;

        #endregion

        #region Properties
        /// <summary>
        /// Input from intensity filter
        /// </summary>
        public short[,] IntensityCpbLeqInput
        {
            set { intensityCpbLeqInput = value; }
        }

        public SITemporalVariabilityInOut Outputs
        {
            get { return outputs; }
        }

        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        public int Period
        {
            get { return periodTime; }
            set { periodTime = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Brief constructor
        /// </summary>
        /// <param name="measurementMachine">Reference to the measurement-machine</param>
        public SITemporalVariability(IMeasurementMachine measurementMachine, IModel model)
		{
            this.measurementMachine = measurementMachine;
            this.model = model;

            noBands = maxNoSpectralLines;
            
            tempVarParameter = model.OutputParameters["TemporalVariabilityCPB"];
            outputs = new SITemporalVariabilityInOut(maxNoSpectralLines);

            Reset();
		}

		#endregion
		#region Methods

        /// <summary>
        /// Command Handler. Control of the activitities.
        /// </summary>
        /// <param name="command">Command to be handled.</param>
        public void CommandHandler(CommandType command, object data)
        {
            // When disabled, every command except AxisDescriptor is ignored, so the band layout
            // can be set before the module is enabled.
            if (!enabled && command != CommandType.AxisDescriptor)
            {
                return;
            }

            IDescriptor descriptor;
            switch (command)
            {
                case CommandType.Start:
                    running = true;

                    // Before each run, replaces the descriptor at index 13 with the current axis
                    // descriptor; if that slot is empty, only the add happens.
                    descriptor = tempVarParameter.Descriptors[13];
                    if (descriptor != null)
                    {
                        tempVarParameter.Descriptors.Remove(descriptor);
                    }
                    tempVarParameter.Descriptors.Add(axisDescriptor);

                    Reset();
                    break;

                case CommandType.Reset:
                    running = false;
                    Reset();
                    break;

                case CommandType.Stop:
                    running = false;
                    CalculateTemporalVariability();
                    break;

                case CommandType.AxisDescriptor:
                    axisDescriptor = (AxisDescriptor)data;
                    noBands = axisDescriptor.Count;
                    // Only the result array is resized to the new count; the accumulator arrays
                    // keep maxNoSpectralLines entries.
                    temporalVariability = new short[noBands];
                    break;

                case CommandType.Compute:
                    if ((FrontendBase.Timers)data == FrontendBase.Timers.Timer3)
                    {
                        Compute();
                    }
                    break;
            }
        }

        /// <summary>
        /// Resets values for calculations.
        /// </summary>
        public void Reset()
        {
            // Sets every result to -32768, the no-result marker, clears all accumulators and
            // publishes the cleared array at once.
            for (int iBins = 0; iBins < noBands; iBins++)
            {
                temporalVariability[iBins] = -32768;
                intensityDoseCpb[iBins] = 0.0;
                intensitySumCpb[iBins] = 0.0;
                intensitySum2Cpb[iBins] = 0.0;
            }
            count = 0;
            countSum = 0;
            tempVarParameter.Value = temporalVariability;
        }

        /// <summary>
        /// Main handling to calculate. 
        /// </summary>
        private void Compute()
        {
            // Samples that arrive before Start, or after Stop or Reset, are dropped.
            if (running)
            {
                CalculateDose();
                count++;
                // Example with periodTime 4: calls 1 to 4 add to the dose, the fourth call moves
                // the dose into the sums, and count wraps to 0.
                if (count == periodTime)
                {
                    CalculateSum();
                }
                count %= periodTime;
            }
        }

        private void CalculateDose()
        {
        	for(int iBins=0; iBins<noBands; iBins++)
            {
        		intensityDoseCpb[iBins] += DB100.FromdB100(intensityCpbLeqInput[0, iBins]);
        	}
        }

        /// <summary>
        /// A partial period still in intensityDoseCpb at Stop is left out, since only completed
        /// periods reach these sums.
        /// </summary>
        private void CalculateSum()
        {
            for (int iBins = 0; iBins < noBands; iBins++)
            {
                intensitySumCpb[iBins] += intensityDoseCpb[iBins];
                intensitySum2Cpb[iBins] += intensityDoseCpb[iBins] * intensityDoseCpb[iBins];
                intensityDoseCpb[iBins] = 0.0;
            }
            countSum++;
        }

        private void CalculateTemporalVariability()
        {
            // A sample standard deviation needs at least two periods, so with zero or one period
            // every band reports 32767.
            if (countSum <= 1)
            {
                for (int iBins = 0; iBins < noBands; iBins++)
                {
                    temporalVariability[iBins] = 32767;
                }
            }
            else
            {
			    for (int iBins=0; iBins<noBands; iBins++) 
                {
                    Double meanIntensity = intensitySumCpb[iBins] / countSum;
                    // Computes 100 times sqrt((sumSq - n*mean^2)/(n-1)) divided by the absolute
                    // mean. For example, doses 2 and 4 give mean 3 and sum of squares 20, so the
                    // variance is (20-18)/1 = 2 and the result is 100*1.414/3, about 47.
                    Double variability = 100 / Math.Abs(meanIntensity) * Math.Sqrt((intensitySum2Cpb[iBins] - countSum * meanIntensity * meanIntensity) / (countSum - 1));
                    // A zero mean gives infinity or NaN, and both fail this comparison, so they
                    // are stored as -32768 just like values above 32767.
                    temporalVariability[iBins] = (variability <= 32767) ? (short)Math.Round(variability) : (short)(-32768);
			    }
            }

            tempVarParameter.Value = temporalVariability;
            // Runs after the output parameter holds the new results, so post-processing reads the
            // updated values through the model.
            SIPostProcessing.UpdateTemporalVariability(model);
        }

		#endregion

        #region IDisposable
        ~SITemporalVariability()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            this.Dispose(true);
        }
        /// <summary>
        /// Only the measurement machine reference is released; the model and parameter references
        /// stay.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            lock (this)
            {
                if (!this.disposed)
                {
                    measurementMachine = null;
                    this.disposed = true;
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// SITemporalVariabilityInOut class.
    /// Exchange object for the temporal variability module.
    /// </summary>
    public class SITemporalVariabilityInOut
    {
        public SITemporalVariabilityInOut(int noSpectralLines)
        {
        }
    }
}
