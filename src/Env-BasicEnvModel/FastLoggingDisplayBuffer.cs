using System;
using System.Collections;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Storage;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// Display buffer of the fast (100 ms) logged values LAeq, LAF and LAS. On every 100 ms tick of
	/// a running measurement the values are stored in their time histories and the saved ones are
	/// written as one record to the fast logging recording of the project.
	/// </summary>
	public class FastLoggingDisplayBuffer : DisplayBufferBase
	{
		/// <summary>
		/// Input selectors of the fast logged values.
		/// </summary>
		public enum MeasurementInputSelector
		{
			Leq100ms = 0,
			Linst100ms,
			noOfMeasurementInputSelectors
		}

		/// <summary>
		/// Period of the fast logged values.
		/// </summary>
		private static readonly TimeSpan fastPeriod = TimeSpan.FromMilliseconds(100);

		private bool running;
		private DateTimeZone startDateTimeZone;
		private DateTimeZone stopDateTimeZone;
		private short[] linst100msInput;
		private short[] leq100msInput;
		private bool[] overloadInput;

		public short[] Linst100msInput { set { linst100msInput = value; } }
		public short[] Leq100msInput { set { leq100msInput = value; } }
		public bool[] OverloadInput { set { overloadInput = value; } }

		/// <summary>
		/// Start of the measurement (or of the last continue).
		/// </summary>
		public DateTimeZone StartDateTimeZone
		{
			get { return startDateTimeZone; }
		}

		/// <summary>
		/// Time of the last fast logged value.
		/// </summary>
		public DateTimeZone StopDateTimeZone
		{
			get { return stopDateTimeZone; }
		}

		/// <summary>
		/// Creates the outputs of the fast logged values.
		/// </summary>
		public static ArrayList CreateMeasurementOutputs(IParameterCollection outputParameters, bool measurementsSupported)
		{
			ArrayList list = new ArrayList();
			Add(list, outputParameters, "LAeq100ms", MeasurementInputSelector.Leq100ms, 0, DetectorType.Leq, EParameterType.eq, EParameterGroup.Leq, measurementsSupported);
			Add(list, outputParameters, "LAF100ms", MeasurementInputSelector.Linst100ms, 0, DetectorType.Fast, EParameterType.Inst, EParameterGroup.Lp, measurementsSupported);
			Add(list, outputParameters, "LAS100ms", MeasurementInputSelector.Linst100ms, 1, DetectorType.Slow, EParameterType.Inst, EParameterGroup.Lp, measurementsSupported);
			return list;
		}

		private static void Add(ArrayList list, IParameterCollection outputParameters, string name, MeasurementInputSelector selector, int signal,
			DetectorType detector, EParameterType type, EParameterGroup group, bool measurementsSupported)
		{
			if (outputParameters[name] == null)
			{
				return;
			}
			list.Add(new MeasurementOutput(outputParameters, name, null, OutputParameterGroupIndex.None,
				(int)selector, signal, 0, AnalysisType.BroadBand, detector, type, group, EDisplayType.BroadBandFast,
				name, null, null, measurementsSupported, TChannels.Ch1));
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public FastLoggingDisplayBuffer(IMeasurementMachine measurementMachine, ITemplateModelSupport model, FrontendBase frontend, IParameterCollection outputParameters)
			: base(measurementMachine, model, "FastLoggingDisplayBuffer")
		{
			this.startDateTimeZone = new DateTimeZone();
			this.stopDateTimeZone = new DateTimeZone(startDateTimeZone);
			IParameterArray updateFinishedGroup = model.OutputParameters["UpdateFinished-Group"] as IParameterArray;
			if (updateFinishedGroup != null)
			{
				this.updateFinished = updateFinishedGroup[(int)OutputParameterGroupIndex.Fast];
			}
		}

		/// <summary>
		/// Sets the period of the fast logged time histories.
		/// </summary>
		public void ProfilePeriodTime(TimeSpan timeSpan)
		{
			if (measurementOutputs != null)
			{
				for (int i = 0; i < measurementOutputs.Length; i++)
				{
					measurementOutputs[i].PeriodTime(timeSpan);
				}
			}
		}

		/// <summary>
		/// Stores the values computed so far before the measurement is saved.
		/// </summary>
		public void PrepareForSave()
		{
			try
			{
				criticalSectionupdateParameters.Enter();
				UpdateParameters();
			}
			finally
			{
				criticalSectionupdateParameters.Leave();
			}
		}

		/// <summary>
		/// Handles the commands of the frontend.
		/// </summary>
		public override void CommandHandler(CommandType command, object data)
		{
			try
			{
				criticalSectionupdateParameters.Enter();
				switch (command)
				{
					case CommandType.Start:
						if (!SuspendUpdate)
						{
							ResetParameters();
						}
						startDateTimeZone = new DateTimeZone(DateTime.UtcNow);
						stopDateTimeZone = new DateTimeZone(startDateTimeZone);
						running = true;
						break;
					case CommandType.Continue:
						stopDateTimeZone = new DateTimeZone(DateTime.UtcNow, stopDateTimeZone.TimeZone, stopDateTimeZone.UseDaylightSaving);
						running = true;
						break;
					case CommandType.Stop:
					case CommandType.BufferOverrun:
						running = false;
						break;
					case CommandType.Reset:
						running = false;
						ResetParameters();
						break;
					case CommandType.Compute:
						// The fast values come with the 100 ms timer.
						if (running && (FrontendBase.Timers)data == FrontendBase.Timers.Timer2)
						{
							Compute();
						}
						break;
					default:
						break;
				}
			}
			finally
			{
				criticalSectionupdateParameters.Leave();
			}
		}

		/// <summary>
		/// Stores the values of this 100 ms period and writes them to the fast logging recording.
		/// </summary>
		private void Compute()
		{
			// Reset until UpdateParameters has published this period, as in EndOfPeriod of the logging buffer.
			updateDoneEvent.Reset();
			DateTimeZone time = new DateTimeZone(stopDateTimeZone);
			for (int i = 0, n = measurementOutputs == null ? 0 : measurementOutputs.Length; i < n; i++)
			{
				Compute(measurementOutputs[i], time);
			}
			MeasurementMachineLoggingSLM machine = measurementMachine as MeasurementMachineLoggingSLM;
			LoggingSLMDisplayBuffer.WriteRecord(machine == null ? null : machine.CurrentFastLoggingRecording, measurementOutputs, time.DateTime);
			stopDateTimeZone = new DateTimeZone(time.DateTime + fastPeriod, time.TimeZone, time.UseDaylightSaving);
			OnNewData();
		}

		private void Compute(MeasurementOutput mo, DateTimeZone time)
		{
			short[] input = null;
			switch ((MeasurementInputSelector)mo.SignalGroup)
			{
				case MeasurementInputSelector.Leq100ms:
					input = leq100msInput;
					break;
				case MeasurementInputSelector.Linst100ms:
					input = linst100msInput;
					break;
				default:
					Compute(mo);
					return;
			}
			if (input != null && mo.Signal < input.Length)
			{
				mo.SetDB100(input[mo.Signal], time);
			}
		}
	}
}
