/*
 * Accumulates one-minute records into periods whose length Duration sets in seconds. At the end of
 * each period it derives leq, leq2, lieq, lmax, lmin and five LN values for the configured
 * percentages from the summed doses and the merged level distribution. CommandHandler resets on
 * Start and calls Compute on each Timer3 tick. Compute adds a minute whenever the
 * OneMinuteDataInOut input reports endOfData, aligns the first minute to a local-time period
 * boundary, and raises endOfData and a sound trigger once the period is full. OneMinuteInputs must
 * be set before Compute runs.
 */
namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    #region using

    using System;
    using PRIROLOR.BasicEnv.Calculations;
    using PRIROLOR.Platform.Data;
    using CommandType = PRIROLOR.BasicEnv.Application.CommandType;

	#endregion

	/// <summary>
	/// VariableMinuteData
    /// </summary>
	public class VariableMinuteData : IDisposable
	{
        #region Constants

        /// <summary>
        /// The limit gap divided by the class width, (14000 - 3000) / 100 = 110, equals noClasses.
        /// This is why FullScaleLevel keeps the gap at 11000.
        /// </summary>
        private const short classWidth = 100;
		private const int noClasses = 110;

        #endregion

        #region constructor/destructor/dispose

        /// <summary>
        /// Initializes a new instance of the VariableMinuteData class.
        /// </summary>
        /// <param name="measurementMachine">measurementMachine</param>
		public VariableMinuteData(IMeasurementMachine measurementMachine)
		{
            this.measurementMachine = measurementMachine;
			this.frequencyWeighting = (FreqWeight) 0;
			this.timeWeighting = (TimeWeight) 0;
			this.WeightingIndex();
			// The default of 120 seconds means two minutes, since Compute completes when
			// countMinutes reaches duration / 60.
			this.duration = 120;
			this.lnPercentages = new short[5];
			this.underRangeLimit = 3000;
			this.overRangeLimit = 14000;
			this.distribution = new int[noClasses];
			this.outputs = new VariableMinuteDataInOut();
			this.outputs.lnPercentages[0] = 1.0f;
			this.outputs.lnPercentages[1] = 10.0f;
			this.outputs.lnPercentages[2] = 50.0f;
			this.outputs.lnPercentages[3] = 90.0f;
			this.outputs.lnPercentages[4] = 99.0f;
            this.SetLNPercentages();
            this.Reset();
		}

		// the finalizer will be called if Dispose isn't called.
		~VariableMinuteData()
		{
			// call Dispose argument disposing = false to cleanup our unmanaged stuff
			Dispose(false);
		}

		/// <summary>
		/// Dispose
		/// </summary>
		public void Dispose()
		{
			GC.SuppressFinalize(this);		// we don't need the finalizer to run.
			Dispose(true);					// call Dispose with disposing = true to free managed resources
		}

		/// <summary>
		/// Dispose
		/// </summary>
		/// <param name="disposing">disposing</param>
		protected virtual void Dispose(bool disposing)
		{
			lock (this)
			{
				if (!disposed)
				{
					if (disposing)
					{
						this.oneMinuteInputs = null;
						this.frontEnd = null;
                        this.measurementMachine = null;
                    }

					disposed = true;
				}
			}
		}

		#endregion

		#region Variables

		protected bool disposed = false;

        private IMeasurementMachine measurementMachine;
        private FrontendBase frontEnd;
		private FreqWeight frequencyWeighting;
		private TimeWeight timeWeighting;
		private int weightingIndex;
		private int duration;
		private int countMinutes;
		private int leqDoseCount;
		private double leqDose;
		private double leq2Dose;
		private double lieqDose;
		private short underRangeLimit;
		private short overRangeLimit;
		private short[] lnPercentages;
		private int underRangeCounter;
		private int overRangeCounter;
		private int totalCounter;
		private int[] distribution;
		private OneMinuteDataInOut oneMinuteInputs;
		private VariableMinuteDataInOut outputs;

		#endregion

		#region Propertys

		/// <summary>
		/// OneMinuteInputs
		/// </summary>
		public OneMinuteDataInOut OneMinuteInputs
		{
			set
			{
				this.oneMinuteInputs = value;
			}
		}

		/// <summary>
		/// Outputs
		/// </summary>
		public VariableMinuteDataInOut Outputs
		{
			get
			{
				return this.outputs;
			}
		}


		/// <summary>
		/// LNPercentages
		/// </summary>
		public float[] LNPercentages
		{
			set
			{
				// Copies exactly five entries. A shorter value array throws
				// IndexOutOfRangeException, and extra entries are ignored.
				for (int i = 0; i < this.outputs.lnPercentages.Length; i++)
				{
                    this.outputs.lnPercentages[i] = value[i];
                }

                this.SetLNPercentages();
			}
		}

		/// <summary>
		/// FullScaleLevel
		/// </summary>
		public short FullScaleLevel
		{
			set
			{
				this.overRangeLimit = value;
				// Keeps the range 11000 wide to match 110 classes of width 100. The defaults 14000
				// and 3000 follow the same rule.
				this.underRangeLimit = (short)(this.overRangeLimit - 11000);
			}
		}

		/// <summary>
		/// FrontEnd
		/// </summary>
		public FrontendBase FrontEnd
		{
			set
			{
				this.frontEnd = value;
			}
		}

		/// <summary>
		/// FrequencyWeighting
		/// </summary>
		public FreqWeight FrequencyWeighting
		{
			set
			{
				this.frequencyWeighting = value;
				this.WeightingIndex();
			}
		}

		/// <summary>
		/// TimeWeighting
		/// </summary>
		public TimeWeight TimeWeighting
		{
			set
			{
				this.timeWeighting = value;
				this.WeightingIndex();
			}
		}

		/// <summary>
		/// Duration
		/// </summary>
		public short Duration
		{
			set
			{
				// Zero and negative values are ignored, and the previous duration is kept.
				if (value > 0)
				{
					this.duration = value;
				}
			}
		}
		#endregion

		#region public function
		/// <summary>
        /// CommandHandler
        /// </summary>
        /// <param name="command">command</param>
        /// <param name="data">data</param>
		public void CommandHandler(CommandType command, Object data)
		{
			switch (command)
			{
				case CommandType.Start:
					this.Reset();
                    break;
				case CommandType.Compute:
                    if (((FrontendBase.Timers) data) == FrontendBase.Timers.Timer3)
					{
						this.Compute();
					}
					break;
			}
		}

		/// <summary>
		/// Reset
		/// </summary>
		public void Reset()
		{
			this.countMinutes = 0;
			this.leqDose = 0.0;
			this.leq2Dose = 0.0;
            this.lieqDose = 0.0;
            this.leqDoseCount = 0;
			// These start values let the first minute's Math.Max and Math.Min replace lmax and
			// lmin. Mid-period, leq and lieq read as Int16.MinValue.
			this.outputs.leq = Int16.MinValue;
            this.outputs.lieq = Int16.MinValue;
            this.outputs.lmax = Int16.MinValue;
			this.outputs.lmin = Int16.MaxValue;
			this.underRangeCounter = 0;
			this.overRangeCounter = 0;
			this.totalCounter = 0;

			for (int i = 0; i < this.distribution.Length; i++)
			{
				this.distribution[i] = 0;
			}

            for (int i = 0; i < this.outputs.lnValues.Length; i++)
            {
                this.outputs.lnValues[i] = Int16.MinValue;
            }

            this.outputs.endOfData = false;
        }

		#endregion

		#region private function
		/// <summary>
		/// Compute
		/// </summary>
		private void Compute()
		{
            // The trigger is Idle on every tick except two: the one that clears a finished period
            // sets Trigged, and the one that completes a period sets Stopped. The first period
            // after construction or Start therefore gets no Trigged.
            this.outputs.soundTrigger[0] = NMTSoundRecording.SoundTriggerType.Idle;

			// Reset
			if (this.outputs.endOfData == true)
			{
				this.Reset();

				// Start Sound Recording
                this.outputs.soundTrigger[0] = NMTSoundRecording.SoundTriggerType.Trigged;
            }

			if (this.oneMinuteInputs.endOfData == true)
			{
				// Set start index
				if (this.countMinutes == 0)
				{
                    // The whole local-UTC difference is used, hours included, so periods longer
                    // than an hour align to local boundaries too.
                    long timeZoneOffset = (long)Math.Round((((MeasurementMachineNMT) this.measurementMachine).CurrentLocalTime -
                                           ((MeasurementMachineNMT) this.measurementMachine).CurrentTime).TotalMinutes)*
                                          TimeSpan.TicksPerMinute;
                    // Floors the local start time to a multiple of duration seconds and converts
                    // it back to UTC. E.g. duration 900, offset +60 minutes and a start at 10:07
                    // UTC give local 11:07, floored to 11:00, i.e. 10:00 UTC. stopTime is then
                    // 10:15 and countMinutes starts at 7.
                    long ticks = (this.oneMinuteInputs.startTime.Ticks + timeZoneOffset)/
						(TimeSpan.TicksPerSecond*this.duration);
					ticks *= TimeSpan.TicksPerSecond * this.duration;
                    ticks -= timeZoneOffset;
                    // startTime keeps the actual first minute, which may lie after the aligned
                    // boundary, while stopTime is the aligned period end.
                    this.outputs.startTime = this.oneMinuteInputs.startTime;
                    this.outputs.stopTime = new System.DateTime(ticks) + new TimeSpan(TimeSpan.TicksPerSecond*this.duration);
                    // Counting the minutes already past the boundary makes a period started
                    // mid-way still end at the boundary. In the example above it completes after 8
                    // real minutes.
                    this.countMinutes = (int) ((this.oneMinuteInputs.startTime.Ticks - ticks)/TimeSpan.TicksPerMinute);
				}

				// Doses are summed and divided only by the total leqDoseCount at the end, so the
				// result is an average over all samples rather than over minutes.
				this.leqDose += this.oneMinuteInputs.leqDose;
				this.leq2Dose += this.oneMinuteInputs.leq2Dose;
				this.lieqDose += this.oneMinuteInputs.lieqDose;
                this.leqDoseCount += this.oneMinuteInputs.leqDoseCount;
				this.outputs.lmax = Math.Max(this.oneMinuteInputs.lmax, this.outputs.lmax);
				this.outputs.lmin = Math.Min(this.oneMinuteInputs.lmin, this.outputs.lmin);

				for (int i = 0; i < noClasses; i++)
				{
					this.distribution[i] += this.oneMinuteInputs.statistics[i];
				}

				this.totalCounter += this.oneMinuteInputs.statistics[noClasses];
				this.underRangeCounter += this.oneMinuteInputs.statistics[noClasses + 1];
				this.overRangeCounter += this.oneMinuteInputs.statistics[noClasses + 2];
				this.countMinutes++;
			}

			// Integer division: a duration of 120 needs 2 minutes, and 90 needs just 1.
			if (this.countMinutes == (this.duration / 60))
			{
				this.outputs.leq = 0;
				this.outputs.lieq = 0;
                
				// Calculate VariableMinuteDataInOut
				if (this.leqDoseCount != 0)
				{
					// The mean dose per sample goes through DB100.TodB100, is divided by 10 and
					// rounded. When no samples arrived, leq and lieq stay 0.
					this.outputs.leq = (short) Math.Round(DB100.TodB100(this.leqDose / this.leqDoseCount) / 10.0);
					this.outputs.leq2 = (short) Math.Round(DB100.TodB100(this.leq2Dose / this.leqDoseCount) / 10.0);
					this.outputs.lieq = (short) Math.Round(DB100.TodB100(this.lieqDose / this.leqDoseCount) / 10.0);
				}

				// lmax and lmin are tracked on the input scale and divided by 10 only here.
				// Math.Round rounds halves to even, so 845 becomes 84 and 855 becomes 86.
				this.outputs.lmax = (short) Math.Round(this.outputs.lmax / 10.0);
				this.outputs.lmin = (short) Math.Round(this.outputs.lmin / 10.0);
				this.CalculateLNValues();

				// Stop logging "Sound signal level analyses"
				this.outputs.soundTrigger[0] = NMTSoundRecording.SoundTriggerType.Stopped;
				this.outputs.endOfData = true;
            }
		}

		/// <summary>
		/// SetLNPercentages
		/// </summary>
		private void SetLNPercentages()
		{
			for (int i = 0; i < this.outputs.lnPercentages.Length; i++)
			{
				// Stores hundredths of a percent, e.g. 90.0 becomes 9000 and 0.5 becomes 50.
				this.lnPercentages[i] = (short) Math.Round(this.outputs.lnPercentages[i] * 100.0f);
			}
		}

		/// <summary>
		/// CalculateLNValues
		/// </summary>
		private void CalculateLNValues() 
		{
			// Under-range counts join the lowest class and over-range counts the highest. Both
			// counters are zeroed before the call, so LnValues receives 0 for them.
			this.distribution[0] += this.underRangeCounter;
			this.underRangeCounter = 0;
			this.distribution[this.distribution.Length - 1] += this.overRangeCounter;
			this.overRangeCounter = 0;

			short[] lnValue = PRIROLOR.BasicEnv.Calculations.Statistics.LnValues(this.lnPercentages, this.distribution, 0, this.distribution.Length, 
				this.totalCounter, this.underRangeCounter, this.overRangeCounter, this.underRangeLimit, this.overRangeLimit, classWidth);

            for (int i = 0; i < lnValue.Length; i++)
            {
                // Int16.MinValue from LnValues is reported as 0; every other value is divided by
                // 10 and rounded.
                if (lnValue[i] == Int16.MinValue)
                {
                    this.outputs.lnValues[i] = 0;
                }
                else
                {
                    this.outputs.lnValues[i] = (short)Math.Round(lnValue[i] / 10.0);
                }
            }
		}

		/// <summary>
		/// WeightingIndex
		/// </summary>
		private void WeightingIndex()
		{
			// Packs both weightings into one number, e.g. frequency 1 and time 2 give 5. Distinct
			// pairs stay distinct only while the time weighting value is 0 to 2.
			this.weightingIndex = 3 * (int) this.frequencyWeighting + (int) this.timeWeighting;
		}
		#endregion
	}
}
