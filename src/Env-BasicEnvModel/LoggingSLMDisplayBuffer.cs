using System;
using System.Collections;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Storage;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// Display buffer of the logged broadband values. At the end of each logging period (the
	/// frontend sends ResetLogging) the values of the logging function blocks are stored in the
	/// "-Profile" time histories with the start time of the period, and the saved ones are written
	/// as one record to the logging recording of the project.
	/// </summary>
	public class LoggingSLMDisplayBuffer : DisplayBufferBase
	{
		/// <summary>
		/// Input selectors 0...22; derived buffers continue the numbering from 23.
		/// </summary>
		public enum MeasurementInputSelector
		{
			Lspl = 0,
			LTeq,
			Lmax,
			Lmin,
			Lpeak,
			LIeq,
			Leq,
			LE,
			OLPct,
			Statistics,
			Linst,
			LAIeq_LAeq,
			LCeq_LAeq,
			LTeq_LAeq,
			Weather,
			LAeqdT,
			StartDateTime,
			noOfMeasurementInputSelectors = 23
		}

		protected bool running;
		protected DateTimeZone startDateTimeZone;
		protected DateTimeZone stopDateTimeZone;
		private TimeSpan periodTime = TimeSpan.FromSeconds(1);
		private FrontendBase frontend;

		private short[] lsplInput;
		private short[] lTeqInput;
		private short[] lmaxInput;
		private short[] lminInput;
		private short[] lpeakInput;
		private short[] linstInput;
		private int[] statisticsInput;
		private short[] lAIeq_LAeqInput;
		private short[] lCeq_LAeqInput;
		private short[] lTeq_LAeqInput;
		private short[] lAeqdTInput;
		private LeqAveragerInOut leqAveragerInputs;
		private WeatherAveragerInOut weatherAveragerInputs;

		public short[] LsplInput { set { lsplInput = value; } }
		public short[] LTeqInput { set { lTeqInput = value; } }
		public short[] LmaxInput { set { lmaxInput = value; } }
		public short[] LminInput { set { lminInput = value; } }
		public short[] LpeakInput { set { lpeakInput = value; } }
		public short[] LinstInput { set { linstInput = value; } }
		public int[] StatisticsInput { set { statisticsInput = value; } }
		public short[] LAIeq_LAeqInput { set { lAIeq_LAeqInput = value; } }
		public short[] LCeq_LAeqInput { set { lCeq_LAeqInput = value; } }
		public short[] LTeq_LAeqInput { set { lTeq_LAeqInput = value; } }
		public short[] LAeqdTInput { set { lAeqdTInput = value; } }
		public LeqAveragerInOut LeqAveragerInputs { set { leqAveragerInputs = value; } }
		public WeatherAveragerInOut WeatherAveragerInputs { set { weatherAveragerInputs = value; } }

		/// <summary>
		/// Start of the logging period being measured.
		/// </summary>
		public DateTimeZone StartDateTimeZone
		{
			get { return startDateTimeZone; }
		}

		/// <summary>
		/// End of the last logging period stored.
		/// </summary>
		public DateTimeZone StopDateTimeZone
		{
			get { return stopDateTimeZone; }
		}

		/// <summary>
		/// Creates the outputs of the logged broadband values (the "-Profile" members of the groups).
		/// </summary>
		/// <param name="outputParameters">the output parameters.</param>
		/// <param name="measurementsSupported">true if measurements are supported.</param>
		/// <param name="statisticsLogged">true to log the statistics (LAN) too.</param>
		public static ArrayList CreateMeasurementOutputs(IParameterCollection outputParameters, bool measurementsSupported, bool statisticsLogged)
		{
			return CreateMeasurementOutputs(outputParameters, measurementsSupported, statisticsLogged, OutputParameterGroupIndex.Logged);
		}

		/// <summary>
		/// Creates the outputs of the broadband values for the given member of the groups.
		/// </summary>
		internal static ArrayList CreateMeasurementOutputs(IParameterCollection outputParameters, bool measurementsSupported, bool statisticsLogged, OutputParameterGroupIndex groupIndex)
		{
			ArrayList list = new ArrayList();
			Add(list, groupIndex, outputParameters, "LAFTeq-Group", (int)MeasurementInputSelector.LTeq, 0, 0, DetectorType.Fast, EParameterType.Tm5, EParameterGroup.Special, measurementsSupported);
			string[] maxNames = { "LACFmax", "LACSmax", "LACImax", "LCZFmax", "LCZSmax", "LCZImax" };
			string[] minNames = { "LACFmin", "LACSmin", "LACImin", "LCZFmin", "LCZSmin", "LCZImin" };
			DetectorType[] detectors = { DetectorType.Fast, DetectorType.Slow, DetectorType.Impulse, DetectorType.Fast, DetectorType.Slow, DetectorType.Impulse };
			for (int i = 0; i < maxNames.Length; i++)
			{
				Add(list, groupIndex, outputParameters, maxNames[i] + "-Group", (int)MeasurementInputSelector.Lmax, i, 0, detectors[i], EParameterType.maxmax, EParameterGroup.Lmax, measurementsSupported);
			}
			for (int i = 0; i < minNames.Length; i++)
			{
				Add(list, groupIndex, outputParameters, minNames[i] + "-Group", (int)MeasurementInputSelector.Lmin, i, 0, detectors[i], EParameterType.minmin, EParameterGroup.Lmin, measurementsSupported);
			}
			Add(list, groupIndex, outputParameters, "LACZpeak-Group", (int)MeasurementInputSelector.Lpeak, 0, 0, DetectorType.Peak, EParameterType.pkmax, EParameterGroup.Lpeak, measurementsSupported);
			Add(list, groupIndex, outputParameters, "LACIeq-Group", (int)MeasurementInputSelector.LIeq, 0, 0, DetectorType.ILeq, EParameterType.Im, EParameterGroup.Special, measurementsSupported);
			Add(list, groupIndex, outputParameters, "LCZIeq-Group", (int)MeasurementInputSelector.LIeq, 1, 0, DetectorType.ILeq, EParameterType.Im, EParameterGroup.Special, measurementsSupported);
			Add(list, groupIndex, outputParameters, "LACeq-Group", (int)MeasurementInputSelector.Leq, 0, 0, DetectorType.Leq, EParameterType.eq, EParameterGroup.Leq, measurementsSupported);
			Add(list, groupIndex, outputParameters, "LCZeq-Group", (int)MeasurementInputSelector.Leq, 1, 0, DetectorType.Leq, EParameterType.eq, EParameterGroup.Leq, measurementsSupported);
			Add(list, groupIndex, outputParameters, "LACE-Group", (int)MeasurementInputSelector.LE, 0, 0, DetectorType.Leq, EParameterType.eq, EParameterGroup.Leq, measurementsSupported);
			Add(list, groupIndex, outputParameters, "LCZE-Group", (int)MeasurementInputSelector.LE, 1, 0, DetectorType.Leq, EParameterType.eq, EParameterGroup.Leq, measurementsSupported);
			Add(list, groupIndex, outputParameters, "LAIeq-LAeq-Group", (int)MeasurementInputSelector.LAIeq_LAeq, 0, 0, DetectorType.Leq, EParameterType.eq, EParameterGroup.Special, measurementsSupported);
			Add(list, groupIndex, outputParameters, "LCeq-LAeq-Group", (int)MeasurementInputSelector.LCeq_LAeq, 0, 0, DetectorType.Leq, EParameterType.eq, EParameterGroup.Leq, measurementsSupported);
			Add(list, groupIndex, outputParameters, "LAFTeq-LAeq-Group", (int)MeasurementInputSelector.LTeq_LAeq, 0, 0, DetectorType.Leq, EParameterType.eq, EParameterGroup.Special, measurementsSupported);
			Add(list, groupIndex, outputParameters, "OLpct-Group", (int)MeasurementInputSelector.OLPct, 0, 0, DetectorType.None, EParameterType.Other, EParameterGroup.HouseKeeping, measurementsSupported);
			if (statisticsLogged)
			{
				Add(list, groupIndex, outputParameters, "LAN-Group", (int)MeasurementInputSelector.Statistics, 0, PostProcessing.noLevelCountersPlusExtras, DetectorType.Fast, EParameterType.N, EParameterGroup.LN, measurementsSupported);
			}
			string[] weatherNames = { "WindDirectionAverage", "WindDirectionMin", "WindDirectionMax", "WindSpeedAverage", "WindSpeedMin", "WindSpeedMax",
									  "TemperatureAverage", "HumidityAverage", "PressureAverage", "RainGaugeAverage" };
			for (int i = 0; i < weatherNames.Length; i++)
			{
				Add(list, groupIndex, outputParameters, weatherNames[i] + "-Group", (int)MeasurementInputSelector.Weather, i, 0, DetectorType.None, EParameterType.None, EParameterGroup.EnvInst, measurementsSupported);
			}
			Add(list, groupIndex, outputParameters, "LAeqdT-Group", (int)MeasurementInputSelector.LAeqdT, 0, 0, DetectorType.Leq, EParameterType.eq, EParameterGroup.Leq, measurementsSupported);
			// The start of each period: the machine's window of the shown range follows its last entry (not a broadband value, so never saved as a signal)
			Add(list, groupIndex, outputParameters, "StartDateTime-Group", (int)MeasurementInputSelector.StartDateTime, 0, 0, DetectorType.None, EParameterType.None, EParameterGroup.HouseKeeping, measurementsSupported, AnalysisType.Unknown);
			return list;
		}

		internal static void Add(ArrayList list, OutputParameterGroupIndex groupIndex, IParameterCollection outputParameters, string groupName, int selector, int signal, int count,
			DetectorType detector, EParameterType type, EParameterGroup group, bool measurementsSupported, AnalysisType analysis = AnalysisType.BroadBand)
		{
			// Groups without a member at this index are not logged by this template.
			IParameterArray groupParameter = outputParameters[groupName] as IParameterArray;
			if (groupParameter == null || groupParameter[(int)groupIndex] == null)
			{
				return;
			}
			string name = groupName.Substring(0, groupName.Length - BasicEnvModel.GroupNameSuffix.Length);
			string resultName = outputParameters[name + BasicEnvModel.ResultNameSuffix] != null ? name + BasicEnvModel.ResultNameSuffix : null;
			list.Add(new MeasurementOutput(outputParameters, groupName, resultName, groupIndex,
				selector, signal, count, analysis, detector, type, group, EDisplayType.BroadBandSlow,
				name, null, null, 1, measurementsSupported, TChannels.Ch1));
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public LoggingSLMDisplayBuffer(IMeasurementMachine measurementMachine, ITemplateModelSupport model, FrontendBase frontend, IParameterCollection outputParameters)
			: base(measurementMachine, model, "LoggingSLMDisplayBuffer")
		{
			this.frontend = frontend;
			this.startDateTimeZone = new DateTimeZone();
			this.stopDateTimeZone = new DateTimeZone(startDateTimeZone);
			IParameterArray updateFinishedGroup = model.OutputParameters["UpdateFinished-Group"] as IParameterArray;
			if (updateFinishedGroup != null)
			{
				this.updateFinished = updateFinishedGroup[(int)GroupIndex];
			}
		}

		/// <summary>
		/// The member of the groups this buffer writes.
		/// </summary>
		protected virtual OutputParameterGroupIndex GroupIndex
		{
			get { return OutputParameterGroupIndex.Logged; }
		}

		/// <summary>
		/// The command of the frontend that ends a period.
		/// </summary>
		protected virtual CommandType PeriodEndCommand
		{
			get { return CommandType.ResetLogging; }
		}

		/// <summary>
		/// Sets the length of the logging period of the profiles.
		/// </summary>
		/// <param name="timeSpan">the logging period.</param>
		public void ProfilePeriodTime(TimeSpan timeSpan)
		{
			this.periodTime = timeSpan;
			if (measurementOutputs != null)
			{
				for (int i = 0; i < measurementOutputs.Length; i++)
				{
					measurementOutputs[i].PeriodTime(timeSpan);
				}
			}
		}

		/// <summary>
		/// Stores the values of the running logging period before the measurement is saved.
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
						running = true;
						break;
					case CommandType.Continue:
						startDateTimeZone = new DateTimeZone(DateTime.UtcNow);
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
					case CommandType.AxisDescriptor:
						axisDescriptor = (AxisDescriptor)(((DescriptorBase)data).Clone());
						ForceAxisDescriptorUpdate();
						break;
					default:
						// End of a period: store it and start the next one.
						if (command == PeriodEndCommand && running)
						{
							EndOfPeriod();
						}
						break;
				}
			}
			finally
			{
				criticalSectionupdateParameters.Leave();
			}
		}

		/// <summary>
		/// Stores the values of the period that ended and writes them to the logging recording.
		/// </summary>
		private void EndOfPeriod()
		{
			// Reset until UpdateParameters has published this period, so a pause waiting for the
			// buffer is not released by the signal of the period before.
			updateDoneEvent.Reset();
			DateTime now = DateTime.UtcNow;
			stopDateTimeZone = new DateTimeZone(now, startDateTimeZone.TimeZone, startDateTimeZone.UseDaylightSaving);
			for (int i = 0, n = measurementOutputs == null ? 0 : measurementOutputs.Length; i < n; i++)
			{
				Compute(measurementOutputs[i]);
			}
			WriteRecord(CurrentRecording(), measurementOutputs, startDateTimeZone.DateTime);
			startDateTimeZone = new DateTimeZone(stopDateTimeZone);
			OnNewData();
		}

		/// <summary>
		/// Publishes the stored periods; while live, raises this buffer's UpdateFinished member, from which the
		/// machine moves the current logging time and the loaded range to the last period.
		/// </summary>
		protected internal override void UpdateParameters()
		{
			base.UpdateParameters();
			if (!freezeMode && updateFinished != null)
			{
				updateFinished.Value = true;
			}
		}

		/// <summary>
		/// The recording the logged values are written to.
		/// </summary>
		protected virtual IStorageOpenRecording CurrentRecording()
		{
			MeasurementMachineLoggingSLM machine = measurementMachine as MeasurementMachineLoggingSLM;
			return machine == null ? null : machine.CurrentLoggingRecording;
		}

		/// <summary>
		/// Writes the saved outputs as one record of the recording, stamped with the start of the
		/// period. The first record sets the start time of the recording.
		/// </summary>
		internal static void WriteRecord(IStorageOpenRecording recording, MeasurementOutput[] outputs, DateTime periodStart)
		{
			if (recording == null || outputs == null)
			{
				return;
			}
			bool anySaved = false;
			for (int i = 0; i < outputs.Length; i++)
			{
				anySaved |= outputs[i].Save;
			}
			if (!anySaved)
			{
				return;
			}
			lock (recording)
			{
				if (recording.StartTime == DateTime.MinValue)
				{
					recording.StartTime = periodStart;
					recording.CreateEnd();
					recording.Rewind();   // written and, for the views, read back while it is written: both in random-access mode
				}
				recording.SetTime(BKDateTime.FromSeconds((periodStart - recording.StartTime).TotalSeconds));
				for (int i = 0; i < outputs.Length; i++)
				{
					if (outputs[i].Save)
					{
						outputs[i].Write();
					}
				}
				recording.CloseRecord();
			}
		}

		/// <summary>
		/// Puts the value of the input selected by the output into the output, stamped with the
		/// start of the logging period.
		/// </summary>
		protected override void Compute(MeasurementOutput mo)
		{
			DateTimeZone time = startDateTimeZone;
			switch ((MeasurementInputSelector)mo.SignalGroup)
			{
				case MeasurementInputSelector.Lspl:
					SetLevel(mo, lsplInput, time);
					break;
				case MeasurementInputSelector.LTeq:
					SetLevel(mo, lTeqInput, time);
					break;
				case MeasurementInputSelector.Lmax:
					SetLevel(mo, lmaxInput, time);
					break;
				case MeasurementInputSelector.Lmin:
					SetLevel(mo, lminInput, time);
					break;
				case MeasurementInputSelector.Lpeak:
					SetLevel(mo, lpeakInput, time);
					break;
				case MeasurementInputSelector.Linst:
					SetLevel(mo, linstInput, time);
					break;
				case MeasurementInputSelector.LAIeq_LAeq:
					SetLevel(mo, lAIeq_LAeqInput, time);
					break;
				case MeasurementInputSelector.LCeq_LAeq:
					SetLevel(mo, lCeq_LAeqInput, time);
					break;
				case MeasurementInputSelector.LTeq_LAeq:
					SetLevel(mo, lTeq_LAeqInput, time);
					break;
				case MeasurementInputSelector.LAeqdT:
					SetLevel(mo, lAeqdTInput, time);
					break;
				case MeasurementInputSelector.StartDateTime:
					mo.SetDateTimeZoneValue(time, time);
					break;
				case MeasurementInputSelector.Leq:
					SetLevel(mo, leqAveragerInputs == null ? null : leqAveragerInputs.leq, time);
					break;
				case MeasurementInputSelector.LIeq:
					SetLevel(mo, leqAveragerInputs == null ? null : leqAveragerInputs.lim, time);
					break;
				case MeasurementInputSelector.LE:
					SetLevel(mo, leqAveragerInputs == null ? null : leqAveragerInputs.lE, time);
					break;
				case MeasurementInputSelector.OLPct:
					SetLevel(mo, leqAveragerInputs == null ? null : leqAveragerInputs.oLPct, time);
					break;
				case MeasurementInputSelector.Statistics:
					if (statisticsInput != null)
					{
						mo.SetInt32(statisticsInput, mo.Count, time);
					}
					break;
				case MeasurementInputSelector.Weather:
					if (weatherAveragerInputs != null)
					{
						SetWeather(mo, time);
					}
					break;
				default:
					break;
			}
		}

		private static void SetLevel(MeasurementOutput mo, short[] input, DateTimeZone time)
		{
			if (input != null && mo.Signal < input.Length)
			{
				mo.SetDB100(input[mo.Signal], time);
			}
		}

		private void SetWeather(MeasurementOutput mo, DateTimeZone time)
		{
			switch (mo.Signal)
			{
				case 0: mo.SetInt16(weatherAveragerInputs.windDirectionAverage, time); break;
				case 1: mo.SetInt16(weatherAveragerInputs.windDirectionMin, time); break;
				case 2: mo.SetInt16(weatherAveragerInputs.windDirectionMax, time); break;
				case 3: mo.SetDouble(weatherAveragerInputs.windSpeedAverage, time); break;
				case 4: mo.SetDouble(weatherAveragerInputs.windSpeedMin, time); break;
				case 5: mo.SetDouble(weatherAveragerInputs.windSpeedMax, time); break;
				case 6: mo.SetDouble(weatherAveragerInputs.temperatureAverage, time); break;
				case 7: mo.SetDouble(weatherAveragerInputs.humidityAverage, time); break;
				case 8: mo.SetDouble(weatherAveragerInputs.pressureAverage, time); break;
				case 9: mo.SetDouble(weatherAveragerInputs.rainGaugeAverage, time); break;
			}
		}
	}
}
