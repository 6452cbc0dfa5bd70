/*
 * Gives compass feedback as headphone tones between measurements. On each Compute command for
 * Timer2, while running with aural feedback on and no measurement active, it plays a 100 ms tone
 * whose pitch follows the CompassDirection output parameter. Start and Continue mark a measurement
 * as active and suppress tones, and Stop and Reset end that state. The Running setter prepares or
 * silences the headphone generator, and a one-shot timer switches each tone off.
 */
using System;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Application;
using System.Threading;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Loosely based on ultility board
    /// </summary>
    public class SIAuralFeedbackCompass : IDisposable
    {
        const int firstPeriodCount = 20;
        /// <summary>
        /// The tone values are frequencies in hertz.
        /// </summary>
        private enum Tone { A3 = 220, A4 = 440, E5 = 660, E6 = 1320, A6 = 1760 };
        protected bool disposed;
        private MeasurementMachineBase measurementMachine;
        private FrontendBase frontend;
        private IModel model;
        private IParameter compassDirectionParameter;

        private bool running;
        private bool measuring;
        private bool auralFeedback;
        private float toneLevel;
        private Timer timer1;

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
                // Setting ToneLevel also sends it to the frontend at once.
                frontend.Settings.ToneGeneratorLevel = toneLevel;
            }
        }
        
        public bool Running
        {
            set
            {
                // While a measurement is active, changes to Running are ignored entirely and the
                // previous running state stays.
                if (measuring)
                    return;

                running = value;

                if (running)
                {
                    // Starting silences the output, applies the stored tone level and sets the
                    // decay; stopping silences the output and sets a different decay.
                    frontend.Settings.HeadphoneGeneratorOutputGain = 0;
                    frontend.Settings.ToneGeneratorLevel = toneLevel;
                    frontend.Settings.HeadphoneGeneratorOutputDecay = 0x434C;
                }
                else
                {
                    frontend.Settings.HeadphoneGeneratorOutputGain = 0;
                    frontend.Settings.HeadphoneGeneratorOutputDecay = 0x7FFFFF;
                }
            }
        }

        /// <summary>
        /// Instrument
        /// </summary>
        public SIAuralFeedbackCompass( MeasurementMachineBase measurementMachine, FrontendBase frontend, IModel model )
        {
            this.measurementMachine = measurementMachine;
            this.frontend = frontend;
            this.model = model;
            this.compassDirectionParameter = model.OutputParameters["CompassDirection"];

            // The generator is routed to the headphones with zero gain, so nothing sounds until
            // DoTone runs.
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
                    measuring = true;
                    break;
                case CommandType.Stop:
                    measuring = false;
                    break;
                case CommandType.Continue:
                    measuring = true;
                    break;
                case CommandType.Reset:
                    measuring = false;
                    break;
                case CommandType.Compute:
                    // Only Compute commands tagged Timer2 lead to a tone; other timers and any
                    // command not listed are ignored.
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
            if ( this.running && this.auralFeedback && !this.measuring)
            {
                int frequency = (int)Tone.E5;

                // E5 is 660 Hz, and a true CompassDirection doubles it to 1320 Hz, the E6 value.
                if (compassDirectionParameter.ValueBoolean)
                {
                    frequency *= 2;
                }
                DoTone(frequency);
            }
        }
        
        /// <summary>
        /// DoTone
        /// </summary>
        public void DoTone(int frequency)
        {
            frontend.Settings.GeneratorFrequency = (float)frequency;
            // Full gain starts the tone, and a one-shot timer after 100 ms sets the gain back to
            // 0, so each tone lasts about 100 ms.
            frontend.Settings.HeadphoneGeneratorOutputGain = 0x7FFFFF;
            timer1 = new Timer(new TimerCallback(this.TimerHandler1), null, 100, Timeout.Infinite);
        }

        /// <summary>
        /// TimerHandler1
        /// </summary>
        /// <param name="stateInfo"></param>
        private void TimerHandler1(object stateInfo)
        {
            // Runs on a timer thread and only silences the output; the frequency is left as set.
            frontend.Settings.HeadphoneGeneratorOutputGain = 0x00;
        }


        #region IDISPOSABLE

        /// <summary>
        /// Destructor
        /// </summary>
        ~SIAuralFeedbackCompass()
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
            // Under the instance lock, the timer is disposed and the references cleared once; the
            // disposed flag blocks repeats.
            lock (this)
            {
                if (!disposed)
                {
                    if (timer1 != null)
                    {
                        timer1.Dispose();
                        timer1 = null;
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
