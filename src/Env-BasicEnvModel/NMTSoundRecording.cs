/*
 * Turns a periodic timer tick into queued jobs that open, write, finish or delete WAV sound files.
 * CommandHandler sets the sound clock on Start and runs Compute on each Timer3 compute. Compute is
 * a small state machine: while enabled and not Off, it starts a file when trigger[0] is Trigged,
 * then queues one WriteFile slice per tick until a stop trigger or the duration limit. Compute,
 * DeleteSound, Enable and Disable share one critical section.
 */
using System;
using System.Windows.Forms;
using System.IO;
using PRIROLOR.BasicEnv.Application;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	public class NMTSoundRecording : IDisposable
	{
		NMTSoundRecordingConsumer m_consumer;
		WriteStatistics m_writeStatistics;

		/// <summary>
		/// Read from trigger[0]. Trigged starts a file when idle. While recording, Stopped writes
		/// one last slice then finishes, StoppedByEvent finishes at once, StoppedNoFile deletes the
		/// file, and any other value keeps recording.
		/// </summary>
		public enum SoundTriggerType
		{
			Idle, Trigged, StoppedNoFile, Stopped, StoppedByEvent
		}

    const string channelModeInformation = "SQ0";

		/// <summary>
		/// Keeps the caller's array itself, so the reset to Idle in DeleteSound is visible to the
		/// caller. It must be set before a tick runs with a mode other than Off.
		/// </summary>
		public SoundTriggerType[] Trigger
		{
			set
			{
				trigger = value;
			}
		}

		public NMTSoundRecordingInOut Outputs
		{
			get
			{
				return outputs;
			}
		}

		public NMTSoundRecordingMode RecordingMode
		{
			set
			{
				recordingMode = value;
			}
		}

		/// <summary>
		/// Recording length in seconds, checked as duration * samplesPerSecond slices; capped at
		/// 180 with no lower bound.
		/// </summary>
		public int Duration
		{
			set
			{
				duration = value;
				duration = Math.Min( duration, 180);
			}
		}

		public double TransducerSensitivity
		{
			set
			{
				transducerSensitivity = value;
			}
		}

    public string TransducerName
    {
      set
      {
        transducerName = value;
      }
    }

    public bool EnableBKChunk
		{
			set
			{
				enableBKChunk = value;
			}
		}

		public int SamplesPerSecond
		{
			set
			{
				samplesPerSecond = value;
				// Integer division gives the slice length: 2 gives 500 and 3 gives 333. soundClock
				// also advances by this amount on each Compute.
				timeInterval = 1000 / samplesPerSecond;
			}
		}

    private CriticalSection criticalSection = new CriticalSection();
    public void Disable()
    {
      criticalSection.Enter();
      disabled = true;
      // The DeleteFile job is queued while the old consumer still exists, before that consumer is
      // disposed.
      DeleteSound();
      if (m_consumer != null)
      {
        ((IDisposable)m_consumer).Dispose();
        m_consumer = null;
      }
      criticalSection.Leave();
    }

    public void Enable()
    {
      criticalSection.Enter();
      disabled = false;
      m_consumer = new NMTSoundRecordingConsumer(this.model.TemplateModel, this.frontEnd, m_writeStatistics);
      criticalSection.Leave();
    }

    IModel model;
    IMeasurementMachine measurementMachine;
    FrontendBase frontEnd;

    double transducerSensitivity;
    string transducerName;
    bool enableBKChunk;

    DateTime recordingStartDateTime;

    long startTime;
    long stopTime;
    int timeInterval;
    int samplesPerSecond;
    SoundTriggerType[] trigger;
    NMTSoundRecordingMode recordingMode;
    int duration;
    int durationCount;
    bool idle;
    long soundClock;
    bool disabled;
    NMTSoundRecordingInOut outputs;

    public NMTSoundRecording(IModel model, IMeasurementMachine measurementMachine, FrontendBase frontEnd)
    {
      this.model = model;
      this.measurementMachine = measurementMachine;
      this.frontEnd = frontEnd;

      // Off mode makes Compute do nothing until RecordingMode is set. The defaults of 2 slices per
      // second and 10 seconds give 20 slices per file.
      recordingMode = NMTSoundRecordingMode.Off;

      transducerSensitivity = 0.05;
      transducerName = "";
      enableBKChunk = true;

      outputs = new NMTSoundRecordingInOut();
      outputs.filePath = null;
      samplesPerSecond = 2;
      timeInterval = 1000 / samplesPerSecond;
      duration = 10;
      durationCount = 0;
      idle = true;
      disabled = false;

      m_writeStatistics = new WriteStatistics();
      m_consumer = new NMTSoundRecordingConsumer(this.model.TemplateModel, frontEnd, m_writeStatistics);
    }

		/// <summary>
		/// Start must carry the starting clock as a boxed long. Compute data must be a
		/// FrontendBase.Timers value, and only Timer3 drives recording.
		/// </summary>
		public void CommandHandler( CommandType command, Object data)
		{
			switch (command)
			{
				case CommandType.Start:
					soundClock = (long)data;
					break;
				case CommandType.Compute:
					if ((FrontendBase.Timers)data == FrontendBase.Timers.Timer3)
						Compute();
					break;
			}
		}

		void Compute()
		{
      criticalSection.Enter();
      try
      {
			if (!disabled && recordingMode != NMTSoundRecordingMode.Off)
			{
				if (idle)
				{
					if (trigger[0] == SoundTriggerType.Trigged)
					{
						String directory = model.CurrentDevice.StorageDevice.DevicePath + "\\Sound";
						if (!Directory.Exists(directory))
							Directory.CreateDirectory(directory);

            recordingStartDateTime = ((MeasurementMachineNMT)measurementMachine).CurrentTime;
            String subdirectory =  directory + "\\" + String.Format("{0:yyyyMMdd}", recordingStartDateTime);
						if (!Directory.Exists(subdirectory))
							Directory.CreateDirectory(subdirectory);
						outputs.filePath = subdirectory + "\\" + String.Format("{0:HHmmss}", recordingStartDateTime) + ".wav";

						m_consumer.AddJob( new NMTSoundRecordingJob( NMTSoundRecordingJobType.OpenFile, soundClock, soundClock, 
							outputs.filePath, null, 0, null, 0));

						startTime = soundClock;
						stopTime = startTime + timeInterval;
						durationCount = 0;
						idle = false;
						model.StartSoundRecordingIcon();
            RecordSound();
          
					}
				}
				else
				{
					switch (trigger[0])
					{
						case SoundTriggerType.Stopped:
							RecordSound();
							StopSound();
							break;

						case SoundTriggerType.StoppedByEvent:
							StopSound();
							break;

						case SoundTriggerType.StoppedNoFile:
							DeleteSound();
							break;

						default:
							RecordSound();
							// With the defaults, the stop happens on the tick that queues the 20th
							// slice, since 20 >= 10 * 2.
							if (durationCount >= duration * samplesPerSecond)
							{
								StopSound();
							}
							break;
					}
				}
			}
      }
      finally
      {
        criticalSection.Leave();
      }
      
      // Runs outside the lock on every Timer3 tick, even when disabled or Off. This keeps the
      // clock moving between recordings.
      soundClock += timeInterval;
		}

		private void RecordSound()
		{
			m_consumer.AddJob( new NMTSoundRecordingJob( NMTSoundRecordingJobType.WriteFile, startTime, stopTime, 
				outputs.filePath, null, 0, null, 0));

			startTime = stopTime;
			stopTime = startTime + timeInterval;
			durationCount++;
		}

		void StopSound()
		{
      int bkChunkSize;
      byte[] bkChunk = SoundRecordingBlock.BKChunk(out bkChunkSize, this.model, this.frontEnd, enableBKChunk, 
        transducerSensitivity, transducerName, channelModeInformation, recordingStartDateTime);

      int bkExChunkSize;
      byte[] bkExChunk = SoundRecordingBlock.BKExChunk(out bkExChunkSize, this.model, enableBKChunk);

      // FlushFile is queued before StopFile. The BK and BKEx chunks travel on the StopFile job.
      m_consumer.AddJob( new NMTSoundRecordingJob( NMTSoundRecordingJobType.FlushFile, soundClock, soundClock, 
				outputs.filePath, null, 0, null, 0));
      m_consumer.AddJob( new NMTSoundRecordingJob( NMTSoundRecordingJobType.StopFile, soundClock, soundClock, 
				outputs.filePath, bkChunk, bkChunkSize, bkExChunk, bkExChunkSize));

			// Gives the length in 100-nanosecond ticks: 20 slices at 2 per second give 10000000 *
			// 20 / 2 = 100000000, which is 10 seconds.
			outputs.timeDuration = 10000000L * durationCount / samplesPerSecond;
			// trigger[0] is left as it is here, so if it still reads Trigged, the next tick starts
			// a new file.
			idle = true;
			model.StopSoundRecordingIcon();
		}

		/// <summary>
		/// Acts only while a file is in progress. Resetting trigger[0] keeps Compute from starting
		/// again until the trigger is set to Trigged once more.
		/// </summary>
		public void DeleteSound()
		{
      criticalSection.Enter();
			if (!idle)
			{
				m_consumer.AddJob( new NMTSoundRecordingJob( NMTSoundRecordingJobType.DeleteFile, soundClock, soundClock, 
					outputs.filePath, null, 0, null, 0));

				idle = true;
				trigger[0] = SoundTriggerType.Idle;
				outputs.filePath = null;
				model.StopSoundRecordingIcon();
			}
      criticalSection.Leave();
		}

    ~NMTSoundRecording()
    {
      Dispose(false);
    }

    public void Dispose()
    {
      GC.SuppressFinalize(this);
      Dispose(true);
    }

    protected bool disposed = false; // To detect redundant calls

    protected virtual void Dispose(bool disposing)
    {
      // Check to see if Dispose has already been called.
      lock (this)
      {
        if (!this.disposed)
        {
          if (m_consumer != null)
          {
            ((IDisposable)m_consumer).Dispose();
            m_consumer = null;
          }
          disposed = true;
        }
      }
    }

	}
}
