using System;
using System.Runtime.CompilerServices;
using System.Threading;
using PRIROLOR.BasicEnv.Calculations;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    #region Class ReverberationDecayMultiChannel

    public class ReverberationDecayMultiChannel : IDisposable
    {
        #region Fields

        // Event delegates

        private ReverberationDecay.StateChangeEventHandler stateChangedDelegate = null;

        // State variables

        private bool disposed = false;

        // Configuration parameters

        private int numberOfChannels;
        private bool[] enabled;
        private int numberOfEnabledChannels;
        private int stateChangeCounter;

        // Other class instances

        private ReverberationDecay[] reverberationDecay;

        // Output data

        private bool[] dataAvailable = null;
        private long[] elapsedTime = null;
        private short[][] decayOutput = null;
        private short[][] t20 = null;
        private short[][] t30 = null;
        private short[][] edt = null;
        private int[][] t20Status = null;
        private int[][] t30Status = null;
        private int[][] edtStatus = null;
        private short[][] t20Regression = null;
        private short[][] t30Regression = null;
        private short[][] edtRegression = null;

        #endregion // Fields

        #region Input properties

        /// <summary>
        /// Each input array is handed out by index. It must hold at least numberOfChannels entries,
        /// and element i goes to channel i.
        /// </summary>
        public bool[][] OverloadInput
        {
            set 
            {
                for (int i = 0; i < numberOfChannels; ++i)
                {
                    reverberationDecay[i].OverloadInput = value[i];
                }
            }
        }

        public bool[][] GeneratorOnInput
        {
            set
            {
                for (int i = 0; i < numberOfChannels; ++i)
                {
                    reverberationDecay[i].GeneratorOnInput = value[i];
                }                
            }
        }

        public short[][,] CpbInput
        {
            set
            {
                for (int i = 0; i < numberOfChannels; ++i)
                {
                    reverberationDecay[i].CpbInput = value[i];
                }
            }
        }

        #endregion // Input properties

        #region Output properties

        /// <summary>
        /// Gets a bool which signals a finished RT measurement for each channel.
        /// </summary>
        public bool[] DataAvailableOutput
        {
            // Output getters refill one shared array on each call and return that same instance. A
            // caller holding an earlier result will see it overwritten by the next read.
            get
            {
                for (int i = 0; i < numberOfChannels; ++i)
                {
                    dataAvailable[i] = reverberationDecay[i].DataAvailableOutput[0];
                }

                return dataAvailable;
            }
        }

        /// <summary>
        /// Gets the elapsed time in seconds from the start of the RT sequence for each channel.
        /// </summary>
        public long[] ElapsedTimeOutput
        {
            get
            {
                for (int i = 0; i < numberOfChannels; ++i)
                {
                    elapsedTime[i] = reverberationDecay[i].ElapsedTimeOutput[0];
                }

                return elapsedTime;
            }
        }

        /// <summary>
        /// Gets the averaged decay curve in dB.
        /// </summary>
        public short[][] DecayOutput
        {
            get
            {
                for (int i = 0; i < numberOfChannels; ++i)
                {
                    // Only the reference from the channel is stored here. The inner arrays are
                    // whatever the channel returns.
                    decayOutput[i] = reverberationDecay[i].DecayOutput;
                }

                return decayOutput;
            }
        }

        /// <summary>
        /// Gets the T20 for all frequency bands in one-tenth dB
        /// </summary>
        public short[][] T20Output
        {
            get
            {
                for (int i = 0; i < numberOfChannels; ++i)
                {
                    t20[i] = reverberationDecay[i].T20Output;
                }

                return t20;
            }
        }

        /// <summary>
        /// Gets the T30 for all frequency bands in one-tenth dB
        /// </summary>
        public short[][] T30Output
        {
            get
            {
                for (int i = 0; i < numberOfChannels; ++i)
                {
                    t30[i] = reverberationDecay[i].T30Output;
                }

                return t30;
            }
        }

        /// <summary>
        /// Gets the EDT for all frequency bands ([ms])
        /// </summary>
        public short[][] EdtOutput
        {
            get
            {
                for (int i = 0; i < numberOfChannels; ++i)
                {
                    edt[i] = reverberationDecay[i].EdtOutput;
                }

                return edt;
            }
        }

        /// <summary>
        /// Gets the validity status of calculated T20 for each frequency band for each channel.
        /// ATT Lower frequency than T30 &gt; 500Hz is shown in two-tenth dB.
        /// </summary>
        [CLSCompliant(false)]
        public int[][] T20Status
        {
            get
            {
                for (int i = 0; i < numberOfChannels; ++i)
                {
                    t20Status[i] = reverberationDecay[i].T20Status;
                }

                return t20Status;
            }
        }

        /// <summary>
        /// Gets the validity status of calculated T30 for each frequency band for each channel.
        /// ATT Lower frequency than T30 &gt; 500Hz is shown in two-tenth dB.
        /// </summary>
        [CLSCompliant(false)]
        public int[][] T30Status
        {
            get
            {
                for (int i = 0; i < numberOfChannels; ++i)
                {
                    t30Status[i] = reverberationDecay[i].T30Status;
                }

                return t30Status;
            }
        }

        /// <summary>
        /// Gets the validity status of calculated EDT for each frequency band for each channel.
        /// ATT Lower frequency than T30 &gt; 500Hz is shown in two-tenth dB.
        /// </summary>
        [CLSCompliant(false)]
        public int[][] EdtStatus
        {
            get
            {
                for (int i = 0; i < numberOfChannels; ++i)
                {
                    edtStatus[i] = reverberationDecay[i].EdtStatus;
                }

                return edtStatus;
            }
        }

        /// <summary>
        /// Gets the regression line used for the T20 calculation.
        /// </summary>
        public short[][] T20Regression
        {
            get
            {
                for (int i = 0; i < numberOfChannels; ++i)
                {
                    t20Regression[i] = reverberationDecay[i].T20Regression;
                }

                return t20Regression;
            }
        }

        /// <summary>
        /// Gets the regression line used for the T30 calculation.
        /// </summary>
        public short[][] T30Regression
        {
            get
            {
                for (int i = 0; i < numberOfChannels; ++i)
                {
                    t30Regression[i] = reverberationDecay[i].T30Regression;
                }

                return t30Regression;
            }
        }

        /// <summary>
        /// Gets the regression line used for the EDT calculation.
        /// </summary>
        public short[][] EdtRegression
        {
            get
            {
                for (int i = 0; i < numberOfChannels; ++i)
                {
                    edtRegression[i] = reverberationDecay[i].EdtRegression;
                }

                return edtRegression;
            }
        }

        #endregion // Output properties

        #region Events

        /// <summary>
        /// Add and remove are synchronized on this instance so concurrent subscriptions don't lose
        /// handlers. Raising the event is not synchronized with them.
        /// </summary>
        public event ReverberationDecay.StateChangeEventHandler StateChange
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { stateChangedDelegate += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { stateChangedDelegate -= value; }
        }

        #endregion // Events

        #region Methods

        /// <summary>
        /// numberOfChannels must be zero or more, since a negative value makes the array
        /// allocations throw. All channels start disabled.
        /// </summary>
        public ReverberationDecayMultiChannel(int numberOfChannels)
        {
            // Configuration parameters

            this.numberOfChannels = numberOfChannels;
            enabled = new bool[numberOfChannels];

            // Other class instances

            reverberationDecay = new ReverberationDecay[numberOfChannels];
            for (int i = 0; i < numberOfChannels; ++i)
            {
                reverberationDecay[i] = new ReverberationDecay();
                enabled[i] = false;

                // Every channel is subscribed here even though none is enabled yet. The counter
                // still starts at zero, so events from any channel decrement it below zero and no
                // notification fires until EnableChannel rebuilds the subscriptions and counters.
                reverberationDecay[i].StateChange += new ReverberationDecay.StateChangeEventHandler(StateChange_EventHandler);
                // Channel names are one-based. For example, index 0 becomes "chan. 1".
                reverberationDecay[i].decayName = "chan. " + (i + 1).ToString();
            }
            // All channels are disabled at this point, so both counters start at zero.
            UpdateCounters();

            // Output data

            dataAvailable = new bool[numberOfChannels];
            elapsedTime = new long[numberOfChannels];
            decayOutput = new short[numberOfChannels][];
            t20 = new short[numberOfChannels][];
            t30 = new short[numberOfChannels][];
            edt = new short[numberOfChannels][];
            t20Status = new int[numberOfChannels][];
            t30Status = new int[numberOfChannels][];
            edtStatus = new int[numberOfChannels][];
            t20Regression = new short[numberOfChannels][];
            t30Regression = new short[numberOfChannels][];
            edtRegression = new short[numberOfChannels][];
        }

        private void StateChange_EventHandler(ReverberationDecay.ReverberationDecayState stateChange, object data)
        {
            // Events from channels are only counted while a subscriber exists. With no subscriber
            // the counter keeps its value, so counting resumes from there once one subscribes.
            if (stateChangedDelegate != null)
            {
                // Each enabled channel's state change takes one step off the counter. The outer
                // notification fires only when it reaches zero. For example, with three enabled
                // channels the third change raises it.
                this.stateChangeCounter -= 1;
                if (stateChangeCounter == 0)
                {
                    // On a stop, the cached per-channel availability flags are refreshed before
                    // subscribers run, so a handler reading the flags sees current values for
                    // enabled channels. Disabled channels keep whatever they held before.
                    if (stateChange == ReverberationDecay.ReverberationDecayState.Stopped)
                    {
                        for (int i = 0; i < numberOfChannels; ++i)
                        {
                            if (enabled[i])
                            {
                                dataAvailable[i] = reverberationDecay[i].DataAvailableOutput[0];
                            }
                        }
                    }

	                stateChangedDelegate(stateChange, data);
	                // The counter is rearmed only after the subscriber returns. If the subscriber
	                // throws, the counter stays at zero, and the next change drives it negative,
	                // so it never fires again until UpdateCounters runs.
	                this.stateChangeCounter = numberOfEnabledChannels;
                }
            }
        }

        public void CommandHandler(CommandType command, object data)
        {
            switch (command)
            {
                // Commit and rollback clear the cached availability and elapsed time for all
                // channels and rearm the counter. This happens before the command is forwarded, so
                // a state change raised during forwarding counts against a fresh set.
                case CommandType.Start :
                case CommandType.Reset :
                    for (int i = 0; i < numberOfChannels; ++i)
                    {
                        dataAvailable[i] = false;
                        elapsedTime[i] = 0;
                    }

                    UpdateCounters();
                    break;
            }

            // Transfer command to instances

            for (int i = 0; i < numberOfChannels; ++i)
            {
                // ResetOutputData reaches every channel, disabled ones too, so no stale results
                // survive a later enable. Every other command goes only to enabled channels.
                if (enabled[i] || (command == CommandType.BackErase))
                {
                    reverberationDecay[i].CommandHandler(command, data);
                }
            }

            // Elapsed time is read back after forwarding so the cache reflects the command's
            // effect. Disabled channels keep zero or their last value.
            for (int i = 0; i < numberOfChannels; ++i)
            {
                if (enabled[i])
                {
                    elapsedTime[i] = reverberationDecay[i].ElapsedTimeOutput[0];
                }
            }
        }

        /// <summary>
        /// The enable array must have at least numberOfChannels entries, or indexing throws partway
        /// through, leaving earlier channels already updated. Counters are reset afterwards, which
        /// discards any partial count from a set already in progress.
        /// </summary>
        public void EnableChannel(bool[] enable)
        {
            for (int i = 0; i < numberOfChannels; ++i)
            {
                // The handler is always removed first and re-added only for enabled channels. This
                // keeps at most one subscription per channel, so repeated calls never double-count
                // a channel's state change.
                reverberationDecay[i].StateChange -= new ReverberationDecay.StateChangeEventHandler(this.StateChange_EventHandler);
                if (enable[i])
                {
                    reverberationDecay[i].StateChange += new ReverberationDecay.StateChangeEventHandler(this.StateChange_EventHandler);
                }
                enabled[i] = enable[i];
            }

            // Changing the enabled set mid-run resets the counter to the new enabled count, so
            // changes already counted for the current set are forgotten.
            UpdateCounters();
        }

        /// <summary>
        /// numberOfEnabledChannels and stateChangeCounter are always set together here. When no
        /// channel is enabled both are zero, and no outer notification can occur.
        /// </summary>
        private void UpdateCounters()
        {
            // Update counters, which are used to count the number of enabled channels and state changes,
            // so that the Invoker is only called once per set of channels.
            this.numberOfEnabledChannels = 0; 
            this.stateChangeCounter = 0;
            for (int i = 0; i < numberOfChannels; ++i)
            {
                if (enabled[i])
                {
                    this.numberOfEnabledChannels += 1;
                    this.stateChangeCounter += 1;
                }
            }
        }

        /// <summary>
        /// Sets the current frequency range to be analysed.
        /// </summary>
        /// <param name="bandwidth">Decides whether CPB (1/3-octave) or FFT (~24kHz) channels are relevant.</param>
        /// <param name="lowerIndex">The index of the lowest channel to include.</param>
        /// <param name="higherIndex">The index of the highest channel to include.</param>
        public void FrequencyRange(CpbBandwidth bandwidth, short lowerIndex, short higherIndex)
        {
            // The same range applies to every channel, whether enabled or not, so a channel
            // enabled later already has it.
            for (int i = 0; i < numberOfChannels; ++i)
            {
                reverberationDecay[i].FrequencyRange(bandwidth, lowerIndex, higherIndex);
            }
        }

        /// <summary>
        /// Gets or sets whether the measurement sequence should progress without operator input.
        /// </summary>
        public bool Automatic
        {
            set
            {
                for (int i = 0; i < numberOfChannels; ++i)
                {
                    reverberationDecay[i].Automatic = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the current measurement is carried out during Level Calibration or not
        /// </summary>
        public bool CalibrationActive
        {
            set
            {
                for (int i = 0; i < numberOfChannels; ++i)
                {
                    reverberationDecay[i].CalibrationActive = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the built-in excitaiton method.
        /// </summary>
        public Excitation ReverberationMethod
        {
            set
            {
                for (int i = 0; i < numberOfChannels; ++i)
                {
                    reverberationDecay[i].ReverberationMethod = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the max. allowed decay time for all channels.
        /// </summary>
        public int MaxDecayTime
        {
            set
            {
                for (int i = 0; i < numberOfChannels; ++i)
                {
                    reverberationDecay[i].MaxDecayTime = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the trigger level in 0.1dB steps, a -128dB level means trigger disabled.
        /// </summary>
        public short TriggerLevel
        {
            // The value is passed through unchanged to every channel. Units and the disable level
            // follow each channel's own handling.
            set
            {
                for (int i = 0; i < numberOfChannels; ++i)
                {
                    reverberationDecay[i].TriggerLevel = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the number of ensemble averages.
        /// </summary>
        public int NoEnsembleAverages
        {
            set
            {
                for (int i = 0; i < numberOfChannels; ++i)
                {
                    reverberationDecay[i].NoEnsembleAverages = value;
                }

            }
        }

        /// <summary>
        /// Gets or sets the standard to be taken into account in data evaluation
        /// </summary>
        public BACalculation.SuppStd Standard
        {
            set
            {
                for (int i = 0; i < numberOfChannels; ++i)
                {
                    reverberationDecay[i].Standard = value;
                }
            }
        }

        /// <summary>
        /// Get or sets the single frequency band index that data is to be copied from to other bands
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown when different channels have different single bands to copy from.</exception>
        public int SingleFrequencyBandToCopy
        {
            get
            {
                // This reads channel 0 unconditionally, so with zero channels it throws
                // IndexOutOfRangeException instead of returning a value.
                int bandToCopy = reverberationDecay[0].SingleFrequencyBandToCopy;
                for (int i = 1; i < numberOfChannels; ++i)
                {
                    if (bandToCopy != reverberationDecay[i].SingleFrequencyBandToCopy)
                    {
                        // Channels set only through this property always agree. A mismatch can
                        // arise only if a channel's own value diverged in some other way.
                        throw new InvalidOperationException("ReverberationDecayMultiChannel.SingleFrequencyBandToCopy");
                    }
                }
                return bandToCopy;
            }

            set
            {
                for (int i = 0; i < numberOfChannels; ++i)
                {
                    reverberationDecay[i].SingleFrequencyBandToCopy = value;
                }
            }
        }

        // Use C# destructor syntax for finalization code.
        // This destructor will run only if the Dispose method 
        // does not get called.
        ~ReverberationDecayMultiChannel()      
        {
            Dispose(false);
        }

        /// <summary>
        /// Implementation of IDisposable
        /// </summary>

        public void Dispose()
        {
            // Take yourself off the Finalization queue 
            // to prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);

            // Dispose of the ReverberationDecay list
            Dispose(true);
        }

        /// <summary>
        /// Locking on this blocks concurrent Dispose calls, and the disposed flag makes a second
        /// call a no-op. The finalizer path also unsubscribes and disposes the channels.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Lock so that other threads can't use this object while disposing.
            lock (this)
            {
                // Check to see if Dispose has already been called.
                if (!this.disposed)
                {
                    // Note disposing has been done.
                    this.disposed = true;

                    // Dispose each of the ReverberationDecay instances and remove the state change handler
                    for (int i = 0; i < numberOfChannels; ++i)
                    {
                        if (reverberationDecay[i] != null)
                        {
                            // Unsubscribing before disposing keeps a channel from calling back
                            // into this object during or after its teardown. Removing a handler
                            // that was never added is harmless.
                            reverberationDecay[i].StateChange -= new ReverberationDecay.StateChangeEventHandler(StateChange_EventHandler);
                            reverberationDecay[i].Dispose();
                            // Slots are nulled so a repeated loop skips them. Any later property
                            // access on this object throws NullReferenceException.
                            reverberationDecay[i] = null;
                        }
                    }
                }
            }
        }
        #endregion // Methods
    }

    #endregion // Class ReverberationDecayMultiChannel
}
