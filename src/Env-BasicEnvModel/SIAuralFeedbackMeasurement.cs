/*
 * Plays headphone beeps that pace a measurement and signal input overload. Start and Continue
 * reset the tick count and ready the generator. Each Compute command for Timer2 then plays one
 * tone while running with aural feedback on, and Stop or Reset play a low A3 tone and silence the
 * output. Normal ticks give A4, with E5 on every fifth tick and both an octave higher once
 * firstPeriodCount ticks have passed. Overload on either input gives a two-part E5-then-E6 signal
 * built from chained one-shot timers.
 */
using System;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Application;
using System.Threading;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Loosly based on ultility board
    /// </summary>
    public class SIAuralFeedbackMeasurement : IDisposable
    {
        protected bool disposed;
        private MeasurementMachineBase measurementMachine;
        private FrontendBase frontend;

        private bool running;
        private bool auralFeedback;
        private bool overload;
        private int count;
        private float toneLevel;
        private Timer timer1, timer2, timer3;
        /// <summary>
        /// Set through OverloadInput; Compute reads element [0] of the first two rows, so the array
        /// must hold at least two non-empty rows before a measurement runs.
        /// </summary>
        private bool[][] overloadInput;

        private enum Tone { A3 = 220, A4 = 440, E5 = 660, E6 = 1320, A6 = 1760 };

        public bool[][] OverloadInput { set { overloadInput = value; } }

        public bool AuralFeedback
        {
            set { auralFeedback = value; }
        }

        public float ToneLevel
        {
            get
            {
                return toneLevel;
            }
            set
            {
                toneLevel = value;
                frontend.Settings.ToneGeneratorLevel = toneLevel;
            }
        }

        /// <summary>
        /// Number of ticks played at the base pitch before the tones double; it is 20 unless
        /// FirstPeriodCount is set.
        /// </summary>
        private int firstPeriodCount = 20;

        public int FirstPeriodCount
        {
            set
            {
                firstPeriodCount = value;
            }
        }

        /// <summary>
        /// Instrument
        /// </summary>
        public SIAuralFeedbackMeasurement( MeasurementMachineBase measurementMachine, FrontendBase frontend )
        {
            this.measurementMachine = measurementMachine;
            this.frontend = frontend;
            count = 0;
            frontend.Settings.GeneratorSignalInHeadphone = true;
            frontend.Settings.HeadphoneGeneratorOutputGain = 0;
            this.toneLevel = 0;
            this.auralFeedback = true; // Default is On
        }
        
        /// <summary>
        /// Handler for commands. We generate a number of sine tones during the measurement
        /// </summary>
        public void CommandHandler(CommandType command, object data)
        {
            switch (command)
            {
                case CommandType.Start:
                    this.running = true;
                    // Start and Continue both restart count at 0, so the first-period pitch comes
                    // back after a pause.
                    count = 0;
                    frontend.Settings.HeadphoneGeneratorOutputGain = 0;
                    frontend.Settings.ToneGeneratorLevel = toneLevel;
                    frontend.Settings.HeadphoneGeneratorOutputDecay = 0x434C;
                    break;
                case CommandType.Stop:
                    this.running = false;
                    // DoTone plays A3 only when aural feedback is on, and the gain is set to 0
                    // right after.
                    DoTone((int)Tone.A3);
                    frontend.Settings.HeadphoneGeneratorOutputGain = 0;
                    break;
                case CommandType.Continue:
                    this.running = true;
                    count = 0;
                    frontend.Settings.HeadphoneGeneratorOutputGain = 0;
                    frontend.Settings.ToneGeneratorLevel = toneLevel;
                    frontend.Settings.HeadphoneGeneratorOutputDecay = 0x434C;
                    break;
                case CommandType.Reset:
                    this.running = false;
                    DoTone((int)Tone.A3);
                    frontend.Settings.HeadphoneGeneratorOutputGain = 0;
                    // Reset also sets the decay to 0x7FFFFF, while Stop leaves the decay as it
                    // was.
                    frontend.Settings.HeadphoneGeneratorOutputDecay = 0x7FFFFF;
                    break;
                case CommandType.Compute:
                    if ((FrontendBase.Timers)data == FrontendBase.Timers.Timer2)
                    {
                        this.Compute();
                    }
                    break;
            }
        }

        /// <summary>
        /// Compute
        /// </summary>
        private void Compute()
        {
            if ( this.running && this.auralFeedback )
            {
                // Overload on either of the two inputs takes precedence over the normal tick tone.
                overload = overloadInput[0][0] || overloadInput[1][0]; ;

                if (overload)
                {
                    this.DoDoubleTone();
                }
                else
                {
                    // With firstPeriodCount 20, counts 0 to 3 play 440 Hz and count 4 plays 660
                    // Hz, a pattern that repeats every 5 ticks; from count 20 on, the same pattern
                    // doubles to 880 and 1320 Hz.
                    int frequency = (count % 5) == 4 ? (int)Tone.E5 : (int)Tone.A4;
                    frequency = count < firstPeriodCount ? frequency : frequency * 2;
                    DoTone(frequency);
                }
                // The count advances on overload ticks too, so those ticks use up places in the
                // pattern.
                count++;
            }
        }
        
        /// <summary>
        /// DoTone
        /// </summary>
        public void DoTone(int frequency)
        {
            // Unlike Compute, DoTone checks only auralFeedback, so callers such as the Stop
            // handler can use it while not running.
            if (auralFeedback)
            {
                frontend.Settings.GeneratorFrequency = (float)frequency;
                frontend.Settings.HeadphoneGeneratorOutputGain = 0x7FFFFF;
                timer1 = new Timer(new TimerCallback(this.TimerHandler1), null, 100, Timeout.Infinite);
            }
        }

        /// <summary>
        /// DoDoubleTone
        /// </summary>
        private void DoDoubleTone()
        {
            // Overload signal: E5 for 50 ms, then silence for 450 ms set by timer3, then E6 for 50
            // ms ended by timer1, about 550 ms in all.
            frontend.Settings.GeneratorFrequency = (float)Tone.E5;
            frontend.Settings.HeadphoneGeneratorOutputGain = 0x7FFFFF;
            timer2 = new Timer(new TimerCallback(this.TimerHandler2), null, 50, Timeout.Infinite);
        }
        
        /// <summary>
        /// TimerHandler1
        /// </summary>
        /// <param name="stateInfo"></param>
        private void TimerHandler1(object stateInfo)
        {
            frontend.Settings.HeadphoneGeneratorOutputGain = 0x00;
        }

        /// <summary>
        /// TimerHandler2
        /// </summary>
        /// <param name="stateInfo"></param>
        private void TimerHandler2(object stateInfo)
        {
            // Ends the first tone, then schedules the second one 450 ms later.
            frontend.Settings.HeadphoneGeneratorOutputGain = 0x00;
            timer3 = new Timer(new TimerCallback(this.TimerHandler3), null, 450, Timeout.Infinite);
        }

        /// <summary>
        /// TimerHandler3
        /// </summary>
        /// <param name="stateInfo"></param>
        private void TimerHandler3(object stateInfo)
        {
            // The second tone uses timer1 with a 50 ms delay, so it stops through the same handler
            // as normal tones.
            frontend.Settings.GeneratorFrequency = (float)Tone.E6;
            frontend.Settings.HeadphoneGeneratorOutputGain = 0x7FFFFF;
            timer1 = new Timer(new TimerCallback(this.TimerHandler1), null, 50, Timeout.Infinite);
        }

        #region IDISPOSABLE

        /// <summary>
        /// Destructor
        /// </summary>
        ~SIAuralFeedbackMeasurement()
        {
            Dispose(false);
        }

        /// <summary>
        /// Dispose method. Assumes inheritance.
        /// </summary>
        public void Dispose()
        {
            // call the dispose method with "true" - will dispose all the managed resources
            GC.SuppressFinalize(this); // class was disposed 
            Dispose(true);
        }

        /// <summary>
        /// Dispose method for the class
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Under the instance lock, all three timers are disposed and the references cleared
            // once, and the disposed flag blocks repeats.
            lock (this)
            {
                if (!disposed)
                {
                    if (timer1 != null)
                    {
                        timer1.Dispose();
                        timer1 = null;
                    }
                    if (timer2 != null)
                    {
                        timer2.Dispose();
                        timer2 = null;
                    }
                    if (timer3 != null)
                    {
                        timer3.Dispose();
                        timer3 = null;
                    }

                    // free the instance variables here
                    measurementMachine = null;
                    frontend = null;
                    disposed = true;
                }
            }
        }
        #endregion
    }
}
