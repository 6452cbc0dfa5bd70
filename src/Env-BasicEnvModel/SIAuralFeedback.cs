/*
 * Turns measurement commands into short beeps on the frontend's signal generator, with the signal
 * routed to the headphone. CommandHandler starts and stops a run, and each DataChanged event for
 * Timer3 calls Compute. Compute picks a tone from the overload flags and a running count. A tone
 * is played by setting generator frequency and level and arming one-shot System.Threading timers
 * that later zero the generator amplitude; the overload signal chains three timers. Dispose
 * releases whichever timers are currently held.
 */
using System;
using System.Threading;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	public class SIAuralFeedback : IDisposable
	{
		private MeasurementMachineBase	measurementMachine			= null;
		private FrontendBase			frontend					= null;
		private Timer					timer1						= null;
		private Timer					timer2						= null;
		private Timer					timer3						= null;
		private bool					running;
		private bool					auralFeedback;
		private bool					overload;
		private int						count;
		/// <summary>
		/// Compute reads entries [0][0] and [1][0], so this must be assigned before a run starts.
		/// Otherwise Compute throws NullReferenceException.
		/// </summary>
		private bool[][]				overloadInput;
		/// <summary>
		/// The level starts at 0, so tones are set at zero level until ToneLevel is assigned.
		/// </summary>
		private float					toneLevel;

		/// <summary>
		/// These values are passed directly as generator frequencies.
		/// </summary>
		public enum Tone {A3 = 220, A4 = 440, E5 = 660, E6 = 1320, A6 = 1760};

		/// <summary>
		/// This is the number of Compute passes after which ordinary tones switch to twice their
		/// frequency.
		/// </summary>
		private const Int32 firstPeriodCount = 20;

		public bool[][]	OverloadInput	{ set { this.overloadInput = value; }}
		public bool		AuralFeedback	{ set { this.auralFeedback = value; }}
		public float	ToneLevel		{ set { this.toneLevel     = value; }}

		// Handle disposed flag.
		protected bool disposed = false;

		public SIAuralFeedback(MeasurementMachineBase measurementMachine, FrontendBase frontend)
		{
			this.measurementMachine = measurementMachine;
			this.frontend           = frontend;

			this.count = 0;

			this.frontend.Settings.GeneratorSignalInHeadphone = true;
			this.frontend.Settings.GeneratorAmplitude         = 0.0f;
			this.toneLevel = 0.0f;

			this.auralFeedback = true;
		}

		public void CommandHandler(CommandType command, object data)
		{
			switch (command)
			{
				case CommandType.StartSpeechInterferenceSensitivitySpeech:
					running = true;
					count = 0;
					frontend.Settings.GeneratorAmplitude = 0.0f;
					break;
				case CommandType.StartSpeechInterferenceSensitivityNoise:
					running = true;
					count = 0;
					frontend.Settings.GeneratorAmplitude = 0.0f;
					break;
				// Both stop commands request a closing A3 tone. DoTone checks only auralFeedback,
				// not running.
				case CommandType.StopSpeechInterferenceSensitivitySpeech:
                case CommandType.StopSpeechInterferenceSensitivityNoise:
					running = false;
					DoTone((int) Tone.A3);
					frontend.Settings.GeneratorAmplitude = 0.0f;
					break;
				case CommandType.DataChanged:
					// data must be a boxed FrontendBase.Timers value here; the unboxing cast fails
					// for any other type.
					if ((FrontendBase.Timers) data == FrontendBase.Timers.Timer3)
					{
						Compute();
					}
					break;
			}
		}

		private void Compute()
		{
			if(running && auralFeedback)
			{
				// Overload check
				overload = overloadInput[0][0] || overloadInput[1][0];

				if(overload)
				{
					DoDoubleTone();
				}
				else
				{
					// Every fifth pass (count 4, 9, 14, ...) uses A4 and the others use E5. From
					// count 20 on, each tone is doubled; for example, count 3 gives 660 and count
					// 24 gives 2 * 440 = 880.
					int tone = (count % 5 == 4) ? (int) Tone.A4 : (int) Tone.E5;

					tone = (count < firstPeriodCount) ? tone : 2 * tone;

					DoTone(tone);
				}

				// The count also advances on overload passes, so the five-pass rhythm continues.
				count++;
			}
		}

		public void DoTone(int frequency)
		{
			if(auralFeedback)
			{
				frontend.Settings.GeneratorFrequency = frequency;
				frontend.Settings.ToneGeneratorLevel = toneLevel;

				// With period Infinite the timer fires once, after 100 ms, and zeroes the
				// amplitude. Its callback runs on a thread-pool thread.
				timer1 = new Timer(new TimerCallback(TimerHandler1), null, 100, Timeout.Infinite);
			}
		}

		/// <summary>
		/// The overload signal sets E5 now, zeroes the amplitude after 50 ms, sets E6 450 ms later,
		/// and zeroes the amplitude again 50 ms after that.
		/// </summary>
		private void DoDoubleTone()
		{
			frontend.Settings.GeneratorFrequency = (int) Tone.E5;
			frontend.Settings.ToneGeneratorLevel = toneLevel;

			timer2 = new Timer(new TimerCallback(TimerHandler2), null, 50, Timeout.Infinite);
		}

		private void TimerHandler1(object stateInfo)
		{
			frontend.Settings.GeneratorAmplitude = 0.0f;
		}

		private void TimerHandler2(object stateInfo)
		{
			frontend.Settings.GeneratorAmplitude = 0.0f;

			timer3 = new Timer(new TimerCallback(TimerHandler3), null, 450, Timeout.Infinite);
		}

		private void TimerHandler3(object stateInfo)
		{
			frontend.Settings.GeneratorFrequency = (int) Tone.E6;
			frontend.Settings.ToneGeneratorLevel = toneLevel;

			timer1 = new Timer(new TimerCallback(TimerHandler1), null, 50, Timeout.Infinite);
		}

		/************************************************************************/
		// Implement IDisposable.
		// Do not make this method virtual.
		// A derived class should not be able to override this method.
		public void Dispose()
		{
			GC.SuppressFinalize(this);
			// Call helper method.
			// Specify true to signal that the call is not from
			// the finalizer.
			Dispose(true);
		}

		~SIAuralFeedback()
		{
			// Call helper method to clean up unmanaged resources.
			Dispose(false);
		}

		/****************************** Utils ******************************/

		// Helper method for Dispose.
		protected virtual void Dispose(bool disposing)
		{
			// The public Dispose and the finalizer both end here and do the same work, because
			// disposing is never consulted. The disposed flag turns repeat calls into no-ops.
			lock(this)
			{
				if(!disposed)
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
					this.measurementMachine = null;
					this.frontend           = null;
					this.disposed = true;
				}
			}
		}
	}
}
