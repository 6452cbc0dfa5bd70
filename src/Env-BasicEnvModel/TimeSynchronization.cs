/*
 * Measures how far the machine's CurrentTime has drifted from the system UTC clock and then resets
 * it. CommandHandler drives it: Start stamps CurrentTime with UtcNow, and each Timer3 Compute
 * first clears any result left from the previous tick. When the OneHourDataInOut input reports
 * endOfData and the machine flags a new synchronization, Compute records deviation, latency and
 * start time, raises endOfData and moves CurrentTime to now. OneHourDataInputs must be set before
 * the first Compute, and the machine must be a MeasurementMachineNMT or the casts throw.
 */
namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	#region using

	using System;
	using PRIROLOR.Platform.Data;
	using CommandType = PRIROLOR.BasicEnv.Application.CommandType;
	using PRIROLOR.BasicEnv.DebugTraces;

	#endregion

    /// <summary>
    /// TimeSynchronization
    /// </summary>
    public class TimeSynchronization : IDisposable
    {
        #region constructor/destructor/dispose

        /// <summary>
		/// Initializes a new instance of the TimeSynchronization class.
        /// </summary>
        /// <param name="measurementMachine">measurementMachine</param>
        public TimeSynchronization(IMeasurementMachine measurementMachine)
        {
            this.measurementMachine = measurementMachine;
            this.outputs = new TimeSynchronizationInOut();
        }

		// the finalizer will be called if Dispose isn't called.
        ~TimeSynchronization()
        {
            // call Dispose argument disposing = false to cleanup our unmanaged stuff
            Dispose(false);
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);          // we don't need the finalizer to run.
            Dispose(true);                      // call Dispose with disposing = true to free managed resources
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
						this.oneHourDataInputs = null;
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
        private OneHourDataInOut oneHourDataInputs;
        private TimeSynchronizationInOut outputs;

        #endregion

        #region Propertys

		/// <summary>
        /// OneHourDataInputs
        /// </summary>
        public OneHourDataInOut OneHourDataInputs
        {
            set
            {
                this.oneHourDataInputs = value;
            }
        }

		/// <summary>
		/// Outputs
		/// </summary>
		public TimeSynchronizationInOut Outputs
		{
			get
			{
				return this.outputs;
			}
		}
		#endregion

        #region public Function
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
					((MeasurementMachineNMT) this.measurementMachine).CurrentTime = System.DateTime.UtcNow;
					break;
				case CommandType.Compute:
                    // data is unboxed to FrontendBase.Timers, so it must carry that enum value;
                    // ticks of other timers are ignored.
                    if (((FrontendBase.Timers) data) == FrontendBase.Timers.Timer3)
					{
						this.Compute();
					}
					break;
			}
		}

		#endregion

		#region Functions

		/// <summary>
        /// Compute
        /// </summary>
        private void Compute()
        {
            // Reset
            if (this.outputs.endOfData == true)
            {
                // endOfData stays true for exactly one Compute cycle, because the next Timer3 tick
                // clears it before anything else. Consumers must read Outputs between ticks.
                this.Reset();
            }

            // Both conditions are needed. NewTimeSynchronization is cleared below, so one request
            // yields one result.
            if (this.oneHourDataInputs.endOfData == true &&
                ((MeasurementMachineNMT) this.measurementMachine).NewTimeSynchronization == true)
            {
                MeasurementMachineNMT measurementMachine = (MeasurementMachineNMT) this.measurementMachine;
                DateTime oldTime = measurementMachine.CurrentTime;
                DateTime newTime = System.DateTime.UtcNow;
                // Difference in 100 ns ticks, e.g. CurrentTime 12:00:00.000 and UtcNow
                // 12:00:00.250 give 2,500,000. A machine clock ahead of UTC gives a negative
                // value.
                this.outputs.deviation = newTime.Ticks - measurementMachine.CurrentTime.Ticks;
                this.outputs.latency = (int) measurementMachine.NewTimeSynchronizationLatency;
                // The result is stamped with the stop time of the input that triggered it, not
                // with UtcNow.
                this.outputs.startTime = this.oneHourDataInputs.stopTime;
                this.outputs.endOfData = true;
                // CurrentTime is moved only after the deviation has been taken against its old
                // value.
                measurementMachine.CurrentTime = newTime;
                measurementMachine.NewTimeSynchronization = false;
                DebugPrint.Trace(string.Format("TimeSynchronization Compute CurrentTime change from {0:yyyy-MM-dd HH:mm:ss} to UtcNow", oldTime), false);
            }
        }

		/// <summary>
		/// Reset
		/// </summary>
		public void Reset()
		{
			this.outputs.endOfData = false;
		}
		#endregion
    }
}
