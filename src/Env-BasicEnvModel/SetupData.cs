/*
 * Wraps a SetupDataInOut whose only field, endOfData, is written through the write-only
 * SetupAvailable property and read by others through Outputs. The measurement machine reference is
 * stored only so that Dispose can release it.
 */
namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	#region using

	using System;
	using PRIROLOR.Platform.Data;

	#endregion

    /// <summary>
    /// SetupData
    /// </summary>
    public class SetupData : IDisposable
    {
        #region constructor/destructor/dispose

        /// <summary>
		/// Initializes a new instance of the SetupData class.
        /// </summary>
        /// <param name="measurementMachine">measurementMachine</param>
        public SetupData(IMeasurementMachine measurementMachine)
        {
            this.measurementMachine = measurementMachine;
            this.outputs = new SetupDataInOut();
        }

        ~SetupData()
        {
            Dispose(false);
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing">disposing</param>
        protected virtual void Dispose(bool disposing)
        {
			// Locking on this and checking the disposed flag make every Dispose call after the
			// first a no-op. The finalizer path only sets the flag.
			lock (this)
			{
				if (!disposed)
				{
					if (disposing)
					{
						measurementMachine = null;
					}

					disposed = true;
				}
			}
        }

		#endregion

		#region Variables

		protected bool disposed = false;

		private IMeasurementMachine measurementMachine;
        private SetupDataInOut outputs;

        #endregion

        #region Propertys
		/// <summary>
		/// Outputs
		/// </summary>
        public SetupDataInOut Outputs
        {
            get
            {
                return this.outputs;
            }
        }

		/// <summary>
		/// SetupAvailable
		/// </summary>
		public bool SetupAvailable
		{
			set
			{
				// Writes straight into the shared outputs object, so anyone holding Outputs sees
				// the change at once.
				outputs.endOfData = value;
			}
		}
        #endregion
    }
}
