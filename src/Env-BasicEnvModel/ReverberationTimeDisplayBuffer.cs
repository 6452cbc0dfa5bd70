/*
 * Collects reverberation-time results from input arrays, along with level, calibration and GPS
 * values, and publishes them to measurement outputs and output parameters. The owner assigns those
 * arrays through write-only properties. CommandHandler runs under the base class's update lock: it
 * tracks run state from commands and calls Compute on Timer3 ticks. Compute copies the inputs into
 * the outputs, sets the stop time to the start time plus elapsed milliseconds, and calls
 * OnNewData. UpdateParameters, under the same lock, writes overload, start/stop time, elapsed time
 * and calibration state to parameters. Compute resets updateDoneEvent, and it is set again when
 * UpdateParameters finishes or Compute fails.
 */
using System;
using System.Collections;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;


namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// Display buffer for Reverberation Time Measurement.
	/// </summary>
	public class ReverberationTimeDisplayBuffer : DisplayBufferBase
	{
		/// <summary>
		/// Binds to element 0 of the elapsed, start and stop time groups and marks them undefined
		/// until a running update fills them. Momentary overload starts undefined, while
		/// calibration state is set to Stopped and defined at once. The start date holder is built
		/// from the stop one, and Compute rebuilds both the same way after a Start command.
		/// </summary>
		public ReverberationTimeDisplayBuffer(IMeasurementMachine measurementMachine, ITemplateModelSupport model, FrontendBase frontend, IParameterCollection outputParameters)
			: base(measurementMachine, model, "ReverberationTimeDisplayBuffer")
		{
			this.frontend = frontend;

			stopDateTimeZone = new DateTimeZone();
			startDateTimeZone = new DateTimeZone(stopDateTimeZone);

			IParameter parameter;
			IParameterArray parameterArray;

			parameter = outputParameters["ElapsedTime-Group"];
			parameterArray = parameter as IParameterArray;
			elapsedTimeParameter = parameterArray[0];
			elapsedTimeParameter.Undefined = true;

			parameter = outputParameters["StartDateTime-Group"];
			parameterArray = parameter as IParameterArray;
			startDateTimeParameter = parameterArray[0];
			startDateTimeParameter.Undefined = true;

			parameter = outputParameters["StopDateTime-Group"];
			parameterArray = parameter as IParameterArray;
			stopDateTimeParameter = parameterArray[0];
			stopDateTimeParameter.Undefined = true;

			momentaryOverloadParameter = outputParameters["MomentaryOverload"];
			momentaryOverloadParameter.Undefined = true;
			momentaryOverloadParameter.UndefinedValue = false;

			calibrationStateParameter = model.SystemParameters["CalibrationState"];
			calibrationStateParameter.SetValue(CalibrationState.Stopped);
			calibrationStateParameter.Undefined = false;

            criticalSectionElapsedTime = new CriticalSection();

			// The update-finished flag comes from the model's output parameters rather than the
			// outputParameters argument; UpdateParameters and the Reset command set it true.
			IParameterArray updateFinishedArray = model.OutputParameters["UpdateFinished-Group"] as IParameterArray;

			updateFinished = updateFinishedArray[0];
		}

        /// <summary>
        /// Values match the SignalGroup numbers given in CreateMeasurementOutputs: 0 for
        /// reverberation vectors and calibration details, 1 for instantaneous levels, 2 for GPS
        /// strings. Compute casts SignalGroup to this enum to choose the source array.
        /// </summary>
        public enum MeasurementInputSelector
        {
            ReverberationDecay,
            Linst,
            EnvInst,
            noOfMeasurementInputSelectors,
        }

		/// <summary>
		/// Indexed by each Linst output's Signal number, so it needs at least four elements because
		/// LCZF uses signal 3.
		/// </summary>
		public short[] LinstInput
		{
			set { linstInput = value; }
		}

		/// <summary>
		/// Compute treats element 0 as a new-data flag and writes false back into this same array
		/// after consuming it, so the producer must set it again for the next block.
		/// </summary>
		public bool[] DataAvailableInput
		{
			set { dataAvailable = value; }
		}

		public short[] DecayInput
		{
			set { decayInput = value; }
		}

		public short[] T20Input
		{
			set { t20 = value; }
		}

		public short[] T30Input
		{
			set { t30 = value; }
		}

		public short[] EdtInput
		{
			set { edt = value; }
		}

		[CLSCompliant(false)]
		public int[] T20StatusInput
		{
			set { t20Status = value; }
		}

		[CLSCompliant(false)]
		public int[] T30StatusInput
		{
			set { t30Status = value; }
		}

		[CLSCompliant(false)]
		public int[] EdtStatusInput
		{
			set { edtStatus = value; }
		}

		public short[] T20RegressionInput
		{
			set { t20Regression = value; }
		}

		public short[] T30RegressionInput
		{
			set { t30Regression = value; }
		}

		public short[] EdtRegressionInput
		{
			set { edtRegression = value; }
		}

		/// <summary>
		/// Element 0 holds milliseconds since start; Compute adds it to the start time and
		/// UpdateParameters converts it to ticks.
		/// </summary>
		public long[] ElapsedTimeInput
		{
			set { elapsedTimeInput = value; }
		}

		public bool[] OverloadInput
		{
			set { overloadInput = value; }
		}

		public short[] CalibrationStateInput
		{
			set { calibrationStateInput = value; }
		}

		public GpsDataInOut GpsDataInputs
		{
			set { gpsDataInputs = value; }
		}

        /// <summary>
        /// Builds the fixed output list. The pair of numbers after OutputParameterGroupIndex.None
        /// matches the group and signal cases in Compute. Group 0 uses signals 0 to 9 for the decay
        /// curve and the T20/T30/EDT values, statuses and regressions, and 10 to 13 for calibration
        /// details. Group 1 signals 0 and 3 pick linstInput elements, and group 2 signals 0 and 1
        /// give GPS latitude and longitude. An added output needs a matching case in Compute, or
        /// nothing ever sets it.
        /// </summary>
        public static ArrayList CreateMeasurementOutputs(BasicEnvTemplateModel templateModelType, IParameterCollection outputParameters, bool measurementsSupported)
		{
			ArrayList measurementOutputs = new ArrayList();

			measurementOutputs.Add(new MeasurementOutput(outputParameters, "ReverberationDecay", null, OutputParameterGroupIndex.None, 0, 0, 1, AnalysisType.Reverberation, DetectorType.None, EParameterType.None, EParameterGroup.None, EDisplayType.CPBSlow, null, null, null, 1, measurementsSupported, Hardware.TChannels.Ch1));
			measurementOutputs.Add(new MeasurementOutput(outputParameters, "T20", null, OutputParameterGroupIndex.None, 0, 1, 1, AnalysisType.Reverberation, DetectorType.None, EParameterType.None, EParameterGroup.None, EDisplayType.CPBSlow, "T20", null, null, 1, measurementsSupported, Hardware.TChannels.Ch1));
			measurementOutputs.Add(new MeasurementOutput(outputParameters, "T30", null, OutputParameterGroupIndex.None, 0, 2, 1, AnalysisType.Reverberation, DetectorType.None, EParameterType.None, EParameterGroup.None, EDisplayType.CPBSlow, "T30", null, null, 1, measurementsSupported, Hardware.TChannels.Ch1));
			measurementOutputs.Add(new MeasurementOutput(outputParameters, "EDT", null, OutputParameterGroupIndex.None, 0, 3, 1, AnalysisType.Reverberation, DetectorType.None, EParameterType.None, EParameterGroup.None, EDisplayType.CPBSlow, "EDT", null, null, 1, measurementsSupported, Hardware.TChannels.Ch1));
			measurementOutputs.Add(new MeasurementOutput(outputParameters, "T20Status", null, OutputParameterGroupIndex.None, 0, 4, 1, AnalysisType.Reverberation, DetectorType.None, EParameterType.None, EParameterGroup.None, EDisplayType.CPBSlow, null, null, null, 1, measurementsSupported, Hardware.TChannels.Ch1));
			measurementOutputs.Add(new MeasurementOutput(outputParameters, "T30Status", null, OutputParameterGroupIndex.None, 0, 5, 1, AnalysisType.Reverberation, DetectorType.None, EParameterType.None, EParameterGroup.None, EDisplayType.CPBSlow, null, null, null, 1, measurementsSupported, Hardware.TChannels.Ch1));
			measurementOutputs.Add(new MeasurementOutput(outputParameters, "EDTStatus", null, OutputParameterGroupIndex.None, 0, 6, 1, AnalysisType.Reverberation, DetectorType.None, EParameterType.None, EParameterGroup.None, EDisplayType.CPBSlow, null, null, null, 1, measurementsSupported, Hardware.TChannels.Ch1));
			measurementOutputs.Add(new MeasurementOutput(outputParameters, "T20Regression", null, OutputParameterGroupIndex.None, 0, 7, 1, AnalysisType.Reverberation, DetectorType.None, EParameterType.None, EParameterGroup.None, EDisplayType.CPBSlow, null, null, null, 1, measurementsSupported, Hardware.TChannels.Ch1));
			measurementOutputs.Add(new MeasurementOutput(outputParameters, "T30Regression", null, OutputParameterGroupIndex.None, 0, 8, 1, AnalysisType.Reverberation, DetectorType.None, EParameterType.None, EParameterGroup.None, EDisplayType.CPBSlow, null, null, null, 1, measurementsSupported, Hardware.TChannels.Ch1));
			measurementOutputs.Add(new MeasurementOutput(outputParameters, "EDTRegression", null, OutputParameterGroupIndex.None, 0, 9, 1, AnalysisType.Reverberation, DetectorType.None, EParameterType.None, EParameterGroup.None, EDisplayType.CPBSlow, null, null, null, 1, measurementsSupported, Hardware.TChannels.Ch1));
			measurementOutputs.Add(new MeasurementOutput(outputParameters, "LACF", null, OutputParameterGroupIndex.None, 1, 0, 0, AnalysisType.BroadBand, DetectorType.Fast, EParameterType.Inst, EParameterGroup.Lp, EDisplayType.BroadBandSlow, "LACF", measurementsSupported, Hardware.TChannels.Ch1));
			measurementOutputs.Add(new MeasurementOutput(outputParameters, "LCZF", null, OutputParameterGroupIndex.None, 1, 3, 0, AnalysisType.BroadBand, DetectorType.Fast, EParameterType.Inst, EParameterGroup.Lp, EDisplayType.BroadBandSlow, "LCZF", measurementsSupported, Hardware.TChannels.Ch1));
            measurementOutputs.Add(new MeasurementOutput(outputParameters, "CalibrationSensitivity", null, OutputParameterGroupIndex.None, 0, 10, 0, AnalysisType.Unknown, DetectorType.None, EParameterType.None, EParameterGroup.None, EDisplayType.BroadBandSlow, "CalibrationSensitivity", measurementsSupported, Hardware.TChannels.Ch1));
            measurementOutputs.Add(new MeasurementOutput(outputParameters, "TransducerSerialNo", null, OutputParameterGroupIndex.None, 0, 11, 0, AnalysisType.Unknown, DetectorType.None, EParameterType.None, EParameterGroup.None, EDisplayType.BroadBandSlow, "TransducerSerialNo", measurementsSupported, Hardware.TChannels.Ch1));
            measurementOutputs.Add(new MeasurementOutput(outputParameters, "CalibrationTime", null, OutputParameterGroupIndex.None, 0, 12, 0, AnalysisType.Unknown, DetectorType.None, EParameterType.None, EParameterGroup.None, EDisplayType.BroadBandSlow, "CalibrationTime", measurementsSupported, Hardware.TChannels.Ch1));
            measurementOutputs.Add(new MeasurementOutput(outputParameters, "TransducerPreampSerialNo", null, OutputParameterGroupIndex.None, 0, 13, 0, AnalysisType.Unknown, DetectorType.None, EParameterType.None, EParameterGroup.None, EDisplayType.BroadBandSlow, "TransducerPreampSerialNo", measurementsSupported, Hardware.TChannels.Ch1));
            measurementOutputs.Add(new MeasurementOutput(outputParameters, "GPSLatitudeInst", null, OutputParameterGroupIndex.None, 2, 0, 0, AnalysisType.BroadBand, DetectorType.None, EParameterType.None, EParameterGroup.EnvInst, EDisplayType.Weather, "GPSLatitudeInst", measurementsSupported, Hardware.TChannels.Ch1));
            measurementOutputs.Add(new MeasurementOutput(outputParameters, "GPSLongitudeInst", null, OutputParameterGroupIndex.None, 2, 1, 0, AnalysisType.BroadBand, DetectorType.None, EParameterType.None, EParameterGroup.EnvInst, EDisplayType.Weather, "GPSLongitudeInst", measurementsSupported, Hardware.TChannels.Ch1));
			return measurementOutputs;
		}

		/// <summary>
		/// Enters the base class's update lock so that commands and UpdateParameters do not run at
		/// the same time.
		/// </summary>
		public override void CommandHandler(CommandType command, object data)
		{
			criticalSectionupdateParameters.Enter();

			try
			{
			switch (command)
			{
				case CommandType.Start:
					// Start also makes the next Compute take a fresh start time from the frontend.
					executeStart = true;
					running = true;
					break;

				case CommandType.Continue:
				// Continue and period-report reset resume running without touching the start time.
				case CommandType.ResetPeriodReport:
					running = true;
					break;

				case CommandType.BufferOverrun:
				case CommandType.Stop:
				case CommandType.ResetLogging:
					running = false;
					break;

				case CommandType.Reset:
					running = false;
					// Reset stops the run, copies element 0 of the elapsed input, clears the saved
					// parameters and marks the update as finished.
					elapsedTime = elapsedTimeInput[0];
					ResetParameters();
					updateFinished.Value = true;
					break;

				case CommandType.AxisDescriptor:
					// The clone, not the caller's object, is what ForceAxisDescriptorUpdate adds
					// to the outputs.
					AxisDescriptor axisDescriptor = ((AxisDescriptor)data).Clone() as AxisDescriptor;
					ForceAxisDescriptorUpdate(axisDescriptor);
					break;

				case CommandType.Compute:
					// Only Timer3 ticks run Compute; other timers are ignored.
					if ((FrontendBase.Timers)data == FrontendBase.Timers.Timer3)
					{
						try
						{
							this.Compute();
						}
						catch
						{
							// Compute resets updateDoneEvent first, so it is set here before
							// rethrowing and is not left reset when Compute throws.
							updateDoneEvent.Set();
							throw;
						}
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
		/// On every reverberation output, removes any descriptor found under key 13 and the new
		/// descriptor's category before adding the new one. Each output therefore holds one such
		/// descriptor per category instead of accumulating them. A null descriptor leaves all
		/// outputs unchanged.
		/// </summary>
		private void ForceAxisDescriptorUpdate(AxisDescriptor axisDescriptor)
		{
			if (axisDescriptor != null)
			{
				int maxCount = measurementOutputs.Length;

				for (int i = 0; i < maxCount; i++)
				{
					MeasurementOutput measurementOutput = measurementOutputs[i];
					if (measurementOutput.IsReverberation)
					{
						IDescriptor currentAxisDescriptor = measurementOutput.Parameter.Descriptors[13L, axisDescriptor.Category];
						if (currentAxisDescriptor != null)
						{
							measurementOutput.Parameter.Descriptors.Remove(currentAxisDescriptor);
						}
						measurementOutput.Parameter.Descriptors.Add(axisDescriptor);
					}
				}
			}
		}
        
		public void Compute()
		{
			// Reset here and set again by UpdateParameters, or by CommandHandler on failure,
			// marking an update cycle as pending.
			updateDoneEvent.Reset();

			// Done once per Start: the start time comes from the frontend and stop begins equal to
			// it, before elapsed time is added below.
			if (executeStart)
			{
				startDateTimeZone = new DateTimeZone(frontend.startDateTime);
				stopDateTimeZone = new DateTimeZone(startDateTimeZone);
				
				executeStart = false;
			}

			string channelString = "";

			// The channel name is appended to system parameter names for calibration details, so
			// signal 10 reads CalibrationSensitivity followed by the selected channel's name.
			switch ((ChannelUsed)model.SetupParameters["ChannelUsed"].Value)
			{
				case ChannelUsed.Channel1:
					channelString = Model.ChannelName(Hardware.TChannels.Ch1);
					break;

				case ChannelUsed.Channel2:
					channelString = Model.ChannelName(Hardware.TChannels.Ch2);
					break;

				case ChannelUsed.BothChannels:
					throw new NotImplementedException();
			}

			int maxCount = measurementOutputs.Length;
			// Reverberation vectors and calibration details are copied only when the producer has
			// flagged new data. Clearing the flag first means each block is copied once.
			if (dataAvailable[0])
			{
				dataAvailable[0] = false;

				for (int i = 0; i < maxCount; i++)
				{
					MeasurementOutput measurementOutput = measurementOutputs[i];

					switch ((MeasurementInputSelector)measurementOutput.SignalGroup)
					{
						case MeasurementInputSelector.ReverberationDecay:
							switch (measurementOutput.Signal)
							{
								case 0:
									// VectorCount is set from the input length before the copy,
									// and the output's Count is passed as the length argument. The
									// same pattern repeats for each vector signal, with SetInt32
									// used for the status arrays.
									measurementOutput.VectorCount = decayInput.Length;
									measurementOutput.SetDB100(decayInput, measurementOutput.Count);
									break;

								case 1:
									measurementOutput.VectorCount = t20.Length;
									measurementOutput.SetDB100(t20, measurementOutput.Count);
									break;

								case 2:
									measurementOutput.VectorCount = t30.Length;
									measurementOutput.SetDB100(t30, measurementOutput.Count);
									break;

								case 3:
									measurementOutput.VectorCount = edt.Length;
									measurementOutput.SetDB100(edt, measurementOutput.Count);
									break;

								case 4:
									measurementOutput.VectorCount = t20Status.Length;
									measurementOutput.SetInt32(t20Status, measurementOutput.Count);
									break;

								case 5:
									measurementOutput.VectorCount = t30Status.Length;
									measurementOutput.SetInt32(t30Status, measurementOutput.Count);
									break;

								case 6:
									measurementOutput.VectorCount = edtStatus.Length;
									measurementOutput.SetInt32(edtStatus, measurementOutput.Count);
									break;

								case 7:
									measurementOutput.VectorCount = t20Regression.Length;
									measurementOutput.SetDB100(t20Regression, measurementOutput.Count);
									break;

								case 8:
									measurementOutput.VectorCount = t30Regression.Length;
									measurementOutput.SetDB100(t30Regression, measurementOutput.Count);
									break;

								case 9:
									measurementOutput.VectorCount = edtRegression.Length;
									measurementOutput.SetDB100(edtRegression, measurementOutput.Count);
									break;

								case 10:
									// Signals 10 to 13 read the selected channel's calibration
									// values from system parameters instead of input arrays.
									measurementOutput.SetDouble(model.SystemParameters["CalibrationSensitivity" + channelString].ValueDouble);
									break;

								case 11:
									measurementOutput.SetString(model.SystemParameters["TransducerSerialNo" + channelString].ValueString);
									break;

								case 12:
									// An undefined calibration time leaves the output with
									// whatever it held before.
									if (!model.SystemParameters["CalibrationTime" + channelString].Undefined) measurementOutput.SetDateTimeZoneValue((DateTimeZone)model.SystemParameters["CalibrationTime" + channelString].Value);
									break;

								case 13:
									measurementOutput.SetString(model.SystemParameters["TransducerPreampSerialNo" + channelString].ValueString);
									break;
							}
							break;
					}
				}
			}

			// Shared with ElapsedTime and UpdateParameters so that they read elapsedTime as a
			// whole value while it is written here.
			criticalSectionElapsedTime.Enter();

			stopDateTimeZone.DateTime = startDateTimeZone.DateTime;
			// Stop is rebuilt from start each time instead of accumulating. For example, a start
			// of 10:00:00 and an input of 90500 ms give a stop of 10:01:30.5.
			stopDateTimeZone.DateTime = stopDateTimeZone.DateTime.AddMilliseconds(elapsedTimeInput[0]);

			elapsedTime = elapsedTimeInput[0];

			criticalSectionElapsedTime.Leave();

			// Levels and GPS strings are refreshed on every Compute, whether or not new
			// reverberation data arrived.
			for (int i = 0; i < measurementOutputs.Length; i++)
			{
				MeasurementOutput measurementOutput = measurementOutputs[i];

				switch ((MeasurementInputSelector)measurementOutput.SignalGroup)
				{
					case MeasurementInputSelector.Linst:
						// The output's Signal is the index into linstInput, so LACF reads element
						// 0 and LCZF element 3.
						measurementOutput.SetDB100(linstInput[measurementOutput.Signal]);
						break;
					case MeasurementInputSelector.EnvInst:
						switch (measurementOutput.Signal)
						{
							case 0:
                                measurementOutput.SetString(gpsDataInputs.latitudeInst);
								break;
							case 1:
                                measurementOutput.SetString(gpsDataInputs.longitudeInst);
                                break;
                        }
						break;
				}
			}

			// Only element 0 of the calibration and overload inputs is used; UpdateParameters
			// publishes these copies.
			calibrationState = (CalibrationState)calibrationStateInput[0];

			momentaryOverload = overloadInput[0];

			OnNewData();
		}

		/// <summary>
		/// Clears momentary overload first. Without a template model it returns there, leaving
		/// saved parameters and PersistentOverload as they are. Otherwise every saved parameter of
		/// the ReverberationTimeModel becomes undefined and persistent overload is cleared.
		/// </summary>
		protected internal override void ResetParameters()
		{
			momentaryOverloadParameter.Undefined = true;

			if (model.TemplateModel == null)
			{
				return;
			}
			foreach (var parameter in ((ReverberationTimeModel)model.TemplateModel).SaveParameters)
			{
				parameter.Undefined = true;
			}
			model.OutputParameters["PersistentOverload"].ValueBoolean = false;
		}

		/// <summary>
		/// Publishes the values prepared by Compute, under the same lock as CommandHandler. The
		/// finally block releases the lock, sets updateFinished and signals updateDoneEvent even
		/// when a step throws.
		/// </summary>
		protected internal override void UpdateParameters()
		{
			try
			{
				criticalSectionupdateParameters.Enter();

				base.UpdateParameters();

				momentaryOverloadParameter.SetValue(momentaryOverload);

				// Time parameters change only while running, so after Stop they keep their last
				// values.
				if (running)
				{
					DateTime stopDateTime = stopDateTimeZone.DateTime;
					// DateTime.MinValue marks a time not yet set, which is published as undefined.
					if (stopDateTime.Equals(DateTime.MinValue))
					{
						stopDateTimeParameter.Undefined = true;
					}
					else
					{
						// One parameter carries the date, the time zone index and the
						// daylight-saving flag in its DateTime, Int32 and Boolean values.
						stopDateTimeParameter.ValueDateTime = stopDateTimeZone.DateTime;
						stopDateTimeParameter.ValueInt32 = stopDateTimeZone.TimeZone.Index;
						stopDateTimeParameter.ValueBoolean = stopDateTimeZone.UseDaylightSaving;
					}

					if (startDateTimeZone.DateTime.Equals(DateTime.MinValue))
					{
						startDateTimeParameter.Undefined = true;
					}
					else
					{
						startDateTimeParameter.ValueDateTime = startDateTimeZone.DateTime;
						startDateTimeParameter.ValueInt32 = startDateTimeZone.TimeZone.Index;
						startDateTimeParameter.ValueBoolean = startDateTimeZone.UseDaylightSaving;
					}

					criticalSectionElapsedTime.Enter();

					// Converts milliseconds to ticks: one millisecond is 10,000 ticks of 100 ns,
					// so 1500 ms becomes 15,000,000 ticks, or 1.5 s.
					TimeSpan elapsedTimeSpan = new TimeSpan(elapsedTime * 10000);

					criticalSectionElapsedTime.Leave();

					elapsedTimeParameter.ValueTimeSpan = elapsedTimeSpan;
				}

				// Calibration state is published whether or not a measurement is running.
				calibrationStateParameter.SetValue(calibrationState);
			}
			finally // It is important to set the updateFinished and updateDoneEvent even if the updating has failed.
			{
				criticalSectionupdateParameters.Leave();

				updateFinished.Value = true;

				updateDoneEvent.Set();
			}
		}

		/// <summary>
		/// Reads the 64-bit elapsed time under the lock that Compute writes it under, because a
		/// long read is not guaranteed atomic on 32-bit platforms.
		/// </summary>
		public override long ElapsedTime
		{
			get
			{
				criticalSectionElapsedTime.Enter();
				long result = elapsedTime;
				criticalSectionElapsedTime.Leave();

				return result;
			}
		}
		/// <summary>
		/// New-data flag array shared with the producer; Compute clears element 0.
		/// </summary>
		private bool[] dataAvailable;
		private short[] decayInput;
		private short[] t20;
		private short[] t30;
		private short[] edt;
		private int[] t20Status;
		private int[] t30Status;
		private int[] edtStatus;
		private short[] t20Regression;
		private short[] t30Regression;
		private short[] edtRegression;
		private short[] calibrationStateInput;
		private long[] elapsedTimeInput;
		private bool[] overloadInput;
		/// <summary>
		/// Elapsed milliseconds copied from elapsedTimeInput by Compute and by the Reset command.
		/// </summary>
		private long elapsedTime;
		private bool momentaryOverload;
		private CalibrationState calibrationState;
		/// <summary>
		/// Start is taken from the frontend after a Start command; stop is start plus elapsed time,
		/// recomputed on each Compute.
		/// </summary>
		private DateTimeZone stopDateTimeZone;
		private DateTimeZone startDateTimeZone;
		private IParameter elapsedTimeParameter;
		private IParameter momentaryOverloadParameter;
		private IParameter startDateTimeParameter;
		private IParameter stopDateTimeParameter;
		private IParameter calibrationStateParameter;
        /// <summary>
        /// Guards elapsedTime, and the stop time update in Compute, against concurrent reads.
        /// </summary>
        private CriticalSection criticalSectionElapsedTime;
        private FrontendBase frontend;
        private GpsDataInOut gpsDataInputs;
        private short[] linstInput;
		/// <summary>
		/// Set by the Start command and cleared by the first Compute that follows.
		/// </summary>
		private bool executeStart = false;
		/// <summary>
		/// True from Start or Continue until a stop-type command or Reset; gates the time parameter
		/// updates.
		/// </summary>
		private bool running;
	}
}
