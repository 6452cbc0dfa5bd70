using System;
using System.IO;
using System.Threading;
using System.Runtime.CompilerServices;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.DebugTraces;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Reads the DSP result stream of a front end on its own thread and hands each block to
	/// NewMeasurementData of the derived splitter. The thread starts reading when getDataEvent is
	/// set, that is after the front end has attached its handlers. While a block is decoded the
	/// front end's lock is held (OnRunning true/false on this thread), so the handlers run in step
	/// with the measurement state machine.
	/// </summary>
	internal abstract class SplitterBase : IDisposable
	{
		/// <summary>
		/// Capacity of buffer in shorts, two per id/value record.
		/// </summary>
		protected const int dataBufferSize = 16384;
		protected short[] buffer;
		protected IFrontendWrapper setupInterface;
		private FrontendBase frontend;

		/// <summary>
		/// DSP time in ms of the latest timer3 header, advanced by dspTimeInterval per header.
		/// </summary>
		protected long dspTime;
		protected long dspTimeInterval = FrontendBase.ms1000;

		internal bool BufferOverrun;
		internal bool BufferOverrunDataFinished;

		/// <summary>
		/// Load in percent above which the splitter reports busy, and below which it reports not
		/// busy again.
		/// </summary>
		internal float BusyBufferLimitWarning;
		internal float BusyBufferLimit;
		private float cpuInstantaneousLoad;
		private bool busy;

		private FreqWeight freqWeightL1 = FreqWeight.A;
		private FreqWeight freqWeightL2 = FreqWeight.C;
		private FreqWeight freqWeightR1 = FreqWeight.A;
		private FreqWeight freqWeightR2 = FreqWeight.C;
		private FreqWeight cPBFreqWeightL = FreqWeight.Z;
		private FreqWeight cPBFreqWeightR = FreqWeight.Z;
		private FreqWeight peakFreqWeightL = FreqWeight.C;
		private FreqWeight peakFreqWeightR = FreqWeight.C;
		private StatisticsBase statisticsBase = StatisticsBase.LAF;

		/// <summary>
		/// Handler arrays, rebuilt on every add and remove and never null, so the derived
		/// splitters can walk them without a check.
		/// </summary>
		protected Delegate[] onTimer0HeaderEventHandlers = new Delegate[0];
		protected Delegate[] onTimer1HeaderEventHandlers = new Delegate[0];
		protected Delegate[] onTimer2HeaderEventHandlers = new Delegate[0];
		protected Delegate[] onTimer3HeaderEventHandlers = new Delegate[0];
		protected Delegate[] onTimerFFTHeaderEventHandlers = new Delegate[0];
		protected Delegate[] onTimer0FooterEventHandlers = new Delegate[0];
		protected Delegate[] onTimer1FooterEventHandlers = new Delegate[0];
		protected Delegate[] onTimer2FooterEventHandlers = new Delegate[0];
		protected Delegate[] onTimer3FooterEventHandlers = new Delegate[0];
		protected Delegate[] onTimerFFTFooterEventHandlers = new Delegate[0];
		protected Delegate[] onStopFooterEventHandlers = new Delegate[0];
		protected Delegate[] onBufferOverrunEventHandlers = new Delegate[0];
		private Running onRunning;
		private Busy onBusy;

		/// <summary>
		/// Set by the front end when its handlers are attached; the thread reads nothing before.
		/// </summary>
		internal ManualResetEvent getDataEvent;
		private Thread thread;
		private volatile bool stop;
		private string simulatorFileName;
		private bool writeToSimulatorFile;
		private bool disposed;

		protected SplitterBase()
		{
			buffer = new short[dataBufferSize];
			getDataEvent = new ManualResetEvent(false);
			thread = new Thread(new ThreadStart(Run));
			thread.Name = "Splitter";
			thread.IsBackground = true;
			thread.Start();
		}

		/// <summary>
		/// Decodes length shorts of buffer. Setting length to 0 tells that nothing is left.
		/// </summary>
		protected abstract void NewMeasurementData(ref int length, ref bool failed);

		private void Run()
		{
			getDataEvent.WaitOne();
			int length;
			bool failed;
			DateTime last = DateTime.UtcNow;
			while (!stop)
			{
				setupInterface.WaitForNewData(out length, out failed);
				if (failed || stop)
					break;
				if (length <= 0)
					continue;

				DateTime begin = DateTime.UtcNow;
				try
				{
					length = dataBufferSize;
					setupInterface.ReadDspResult(buffer, ref length);
				}
				catch
				{
					BufferOverrun = true;
					DebugPrint.Trace("FrontEnd BufferOverrun");
				}
				if (length <= 0)
					continue;
				if (writeToSimulatorFile)
					WriteSimulatorFile(length);

				if (onRunning != null)
					onRunning(true);
				try
				{
					NewMeasurementData(ref length, ref failed);
				}
				catch (Exception e)
				{
					DebugPrint.Trace("Splitter: " + e.Message);
				}
				finally
				{
					if (onRunning != null)
						onRunning(false);
				}
				UpdateLoad(begin, last);
				last = begin;
			}
		}

		/// <summary>
		/// The load is the share of the time between two blocks spent decoding the latter.
		/// </summary>
		private void UpdateLoad(DateTime begin, DateTime last)
		{
			double period = (begin - last).TotalMilliseconds;
			double work = (DateTime.UtcNow - begin).TotalMilliseconds;
			if (period <= 0)
				return;
			cpuInstantaneousLoad = (float)(100.0 * work / period);
			if (!busy && cpuInstantaneousLoad > BusyBufferLimitWarning)
			{
				busy = true;
				if (onBusy != null)
					onBusy(true);
			}
			else if (busy && cpuInstantaneousLoad < BusyBufferLimit)
			{
				busy = false;
				if (onBusy != null)
					onBusy(false);
			}
		}

		/// <summary>
		/// Appends the block just read to SimulatorFileName as 16-bit words, the format the front
		/// end simulator replays.
		/// </summary>
		private void WriteSimulatorFile(int length)
		{
			using (BinaryWriter writer = new BinaryWriter(File.Open(simulatorFileName, FileMode.Append, FileAccess.Write)))
			{
				for (int i = 0; i < length; i++)
					writer.Write(buffer[i]);
			}
		}

		internal string SimulatorFileName
		{
			get { return simulatorFileName; }
			set { simulatorFileName = value; }
		}

		internal bool WriteToSimulatorFile
		{
			get { return writeToSimulatorFile; }
			set { writeToSimulatorFile = value; }
		}

		internal float CpuInstantaneousLoad
		{
			get { return cpuInstantaneousLoad; }
		}

		internal IFrontendWrapper SetupInterface
		{
			get { return setupInterface; }
			set { setupInterface = value; }
		}

		internal FrontendBase Frontend
		{
			get { return frontend; }
			set { frontend = value; }
		}

		internal long DSPTime
		{
			get { return dspTime; }
		}

		internal long DSPTimeInterval
		{
			get { return dspTimeInterval; }
			set { dspTimeInterval = value; }
		}

		internal StatisticsBase StatisticsBase
		{
			get { return statisticsBase; }
			set { statisticsBase = value; }
		}

		internal FreqWeight FreqWeightL1 { get { return freqWeightL1; } set { freqWeightL1 = value; } }
		internal FreqWeight FreqWeightL2 { get { return freqWeightL2; } set { freqWeightL2 = value; } }
		internal FreqWeight FreqWeightR1 { get { return freqWeightR1; } set { freqWeightR1 = value; } }
		internal FreqWeight FreqWeightR2 { get { return freqWeightR2; } set { freqWeightR2 = value; } }
		internal FreqWeight CPBFreqWeightL { get { return cPBFreqWeightL; } set { cPBFreqWeightL = value; } }
		internal FreqWeight CPBFreqWeightR { get { return cPBFreqWeightR; } set { cPBFreqWeightR = value; } }
		internal FreqWeight PeakFreqWeightL { get { return peakFreqWeightL; } set { peakFreqWeightL = value; } }
		internal FreqWeight PeakFreqWeightR { get { return peakFreqWeightR; } set { peakFreqWeightR = value; } }

		#region Events

		private static Delegate[] Add(Delegate[] handlers, Delegate value)
		{
			return Delegate.Combine(Delegate.Combine(handlers), value).GetInvocationList();
		}

		private static Delegate[] Remove(Delegate[] handlers, Delegate value)
		{
			Delegate d = Delegate.Remove(Delegate.Combine(handlers), value);
			return d == null ? new Delegate[0] : d.GetInvocationList();
		}

		public event HeaderHandler OnTimer0Header
		{
			[MethodImpl(MethodImplOptions.Synchronized)] add { onTimer0HeaderEventHandlers = Add(onTimer0HeaderEventHandlers, value); }
			[MethodImpl(MethodImplOptions.Synchronized)] remove { onTimer0HeaderEventHandlers = Remove(onTimer0HeaderEventHandlers, value); }
		}
		public event HeaderHandler OnTimer1Header
		{
			[MethodImpl(MethodImplOptions.Synchronized)] add { onTimer1HeaderEventHandlers = Add(onTimer1HeaderEventHandlers, value); }
			[MethodImpl(MethodImplOptions.Synchronized)] remove { onTimer1HeaderEventHandlers = Remove(onTimer1HeaderEventHandlers, value); }
		}
		public event HeaderHandler OnTimer2Header
		{
			[MethodImpl(MethodImplOptions.Synchronized)] add { onTimer2HeaderEventHandlers = Add(onTimer2HeaderEventHandlers, value); }
			[MethodImpl(MethodImplOptions.Synchronized)] remove { onTimer2HeaderEventHandlers = Remove(onTimer2HeaderEventHandlers, value); }
		}
		public event HeaderHandler OnTimer3Header
		{
			[MethodImpl(MethodImplOptions.Synchronized)] add { onTimer3HeaderEventHandlers = Add(onTimer3HeaderEventHandlers, value); }
			[MethodImpl(MethodImplOptions.Synchronized)] remove { onTimer3HeaderEventHandlers = Remove(onTimer3HeaderEventHandlers, value); }
		}
		public event HeaderHandler OnTimerFFTHeader
		{
			[MethodImpl(MethodImplOptions.Synchronized)] add { onTimerFFTHeaderEventHandlers = Add(onTimerFFTHeaderEventHandlers, value); }
			[MethodImpl(MethodImplOptions.Synchronized)] remove { onTimerFFTHeaderEventHandlers = Remove(onTimerFFTHeaderEventHandlers, value); }
		}
		public event FooterHandler OnTimer0Footer
		{
			[MethodImpl(MethodImplOptions.Synchronized)] add { onTimer0FooterEventHandlers = Add(onTimer0FooterEventHandlers, value); }
			[MethodImpl(MethodImplOptions.Synchronized)] remove { onTimer0FooterEventHandlers = Remove(onTimer0FooterEventHandlers, value); }
		}
		public event FooterHandler OnTimer1Footer
		{
			[MethodImpl(MethodImplOptions.Synchronized)] add { onTimer1FooterEventHandlers = Add(onTimer1FooterEventHandlers, value); }
			[MethodImpl(MethodImplOptions.Synchronized)] remove { onTimer1FooterEventHandlers = Remove(onTimer1FooterEventHandlers, value); }
		}
		public event FooterHandler OnTimer2Footer
		{
			[MethodImpl(MethodImplOptions.Synchronized)] add { onTimer2FooterEventHandlers = Add(onTimer2FooterEventHandlers, value); }
			[MethodImpl(MethodImplOptions.Synchronized)] remove { onTimer2FooterEventHandlers = Remove(onTimer2FooterEventHandlers, value); }
		}
		public event FooterHandler OnTimer3Footer
		{
			[MethodImpl(MethodImplOptions.Synchronized)] add { onTimer3FooterEventHandlers = Add(onTimer3FooterEventHandlers, value); }
			[MethodImpl(MethodImplOptions.Synchronized)] remove { onTimer3FooterEventHandlers = Remove(onTimer3FooterEventHandlers, value); }
		}
		public event FooterHandler OnTimerFFTFooter
		{
			[MethodImpl(MethodImplOptions.Synchronized)] add { onTimerFFTFooterEventHandlers = Add(onTimerFFTFooterEventHandlers, value); }
			[MethodImpl(MethodImplOptions.Synchronized)] remove { onTimerFFTFooterEventHandlers = Remove(onTimerFFTFooterEventHandlers, value); }
		}
		public event FooterHandler OnStopFooter
		{
			[MethodImpl(MethodImplOptions.Synchronized)] add { onStopFooterEventHandlers = Add(onStopFooterEventHandlers, value); }
			[MethodImpl(MethodImplOptions.Synchronized)] remove { onStopFooterEventHandlers = Remove(onStopFooterEventHandlers, value); }
		}
		public event BufferOverrunHandler OnBufferOverrun
		{
			[MethodImpl(MethodImplOptions.Synchronized)] add { onBufferOverrunEventHandlers = Add(onBufferOverrunEventHandlers, value); }
			[MethodImpl(MethodImplOptions.Synchronized)] remove { onBufferOverrunEventHandlers = Remove(onBufferOverrunEventHandlers, value); }
		}
		public event Running OnRunning
		{
			[MethodImpl(MethodImplOptions.Synchronized)] add { onRunning += value; }
			[MethodImpl(MethodImplOptions.Synchronized)] remove { onRunning -= value; }
		}
		public event Busy OnBusy
		{
			[MethodImpl(MethodImplOptions.Synchronized)] add { onBusy += value; }
			[MethodImpl(MethodImplOptions.Synchronized)] remove { onBusy -= value; }
		}

		#endregion

		#region IDisposable

		~SplitterBase()
		{
			Dispose(false);
		}

		public virtual void Dispose()
		{
			GC.SuppressFinalize(this);
			Dispose(true);
		}

		/// <summary>
		/// Ends the thread: the wrapper's wait is stopped and a thread still waiting for the start
		/// is released.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing && !disposed)
			{
				disposed = true;
				stop = true;
				if (setupInterface != null)
					setupInterface.StopWaitForNewData();
				getDataEvent.Set();
			}
		}

		#endregion
	}
}
