/*
 * Buffers one measurement's input arrays (levels, reverberation decay with T20/T30 results,
 * calibration info and GPS strings) and copies them into measurement outputs, then publishes those
 * outputs as parameters. The arrays arrive by reference through the write-only properties.
 * CreateMeasurementOutputs defines each output by a signal group and a signal index, and Compute
 * uses that pair to pick the array to read. CommandHandler runs Compute on Timer3 ticks and sets
 * the running and start flags that UpdateParameters later reads. Both methods hold
 * criticalSectionupdateParameters, and elapsedTime with the stop time is guarded separately by
 * criticalSectionElapsedTime. The Function setter picks whether Leq or RTDecay outputs are
 * processed, so it should run before data is computed.
 */
using System;
using System.Collections;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Data;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.BasicEnv.Application;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// Building-acoustics display buffer; its state is filled in by the input setters and
	/// CommandHandler, and read out through UpdateParameters and ElapsedTime.
	/// </summary>
	public class BADisplayBuffer : DisplayBufferBase
	{
		/// <summary>
		/// The integer value of each member is stored as a MeasurementOutput's SignalGroup, and
		/// Compute casts it back to route the output to an input array.
		/// </summary>
		public enum MeasurementInputSelector
		{
			RTDecay = 0,
			Linst = 1,
			Leq = 2,
			Info = 3,
			/// <summary>
			/// When functionType is None, neither skip test in Compute matches, so both Leq and
			/// RTDecay outputs are processed.
			/// </summary>
			None = 4,
			EnvInst = 5,
			noOfMeasurementInputSelectors = 6
		}
		/// <summary>
		/// Each input field holds the array reference passed to its setter, so Compute reads
		/// whatever the supplier has last written into that array.
		/// </summary>
		short[] linstInput;
		short[,]		leqInput;
		int[]			leqStatusInput;
		/// <summary>
		/// Only element 0 is used: it gates the RTDecay outputs and is cleared by Compute once the
		/// last RT signal has been copied.
		/// </summary>
		bool[]			dataAvailable;
		short[]			decayInput, t20, t30;
		int[]			t20Status, t30Status;
		short[]			t20Regression, t30Regression;
		short[]			calibrationStateInput;
		long[]			elapsedTimeInputLeq, elapsedTimeInputRT;
		bool[]			overloadInput;
		/// <summary>
		/// Milliseconds: Compute adds it with AddMilliseconds, and UpdateParameters converts it to
		/// ticks by multiplying by 10000.
		/// </summary>
		long			elapsedTime;
		bool			momentaryOverload;
		CalibrationState 	calibrationState;
		/// <summary>
		/// Set by a Start command and consumed by the next Compute, which then snapshots the
		/// frontend start time only once per start.
		/// </summary>
		private bool		executeStart;
		private bool		running;
		DateTimeZone		stopDateTimeZone;
		DateTimeZone		startDateTimeZone;
        IParameter			elapsedTimeParameter;
		IParameter			momentaryOverloadParameter;
		IParameter			startDateTimeParameter;
		IParameter			stopDateTimeParameter;
		IParameter			calibrationStateParameter;
		/// <summary>
		/// Guards elapsedTime and stopDateTimeZone between Compute, UpdateParameters and the
		/// ElapsedTime getter.
		/// </summary>
		CriticalSection		criticalSectionElapsedTime;
		FrontendBase		frontend;
		/// <summary>
		/// Derived only by the Function setter; until that runs it keeps the enum default 0, which
		/// is RTDecay.
		/// </summary>
		MeasurementInputSelector functionType;
		private GpsDataInOut gpsDataInputs;
		public	short[] LinstInput { set { linstInput = value; } }
		public	short[,] LeqInput { set { leqInput = value; } }
		public	int[] LeqStatusInput { set { leqStatusInput = value; } }
		public	bool[] DataAvailableInput { set { dataAvailable = value; } }
		public	short[] DecayInput { set { decayInput = value; } }
		public	short[] T20Input { set { t20 = value; } }
		public	short[] T30Input { set { t30 = value; } }
		[CLSCompliant(false)]
		public	int[] T20StatusInput { set { t20Status = value; } }
		[CLSCompliant(false)]
		public	int[] T30StatusInput { set { t30Status = value; } }
		public	short[] T20RegressionInput { set { t20Regression = value; } }
		public	short[] T30RegressionInput { set { t30Regression = value; } }
		public	long[] ElapsedTimeInputLeq { set { elapsedTimeInputLeq = value; } }
		public	long[] ElapsedTimeInputRT { set { elapsedTimeInputRT = value; } }
		public	bool[] OverloadInput { set { overloadInput = value; } }
		public	short[] CalibrationStateInput { set { calibrationStateInput = value; } }
		public GpsDataInOut GpsDataInputs { set { gpsDataInputs = value; } }

		/// <summary>
		/// Builds the fixed output list, where the fourth argument after the names is the signal
		/// group and the next is the signal index. For example, T30 is group RTDecay with signal 2,
		/// so Compute fills it from t30. Compute only recognises the signal numbers used here, so
		/// new outputs need matching cases there.
		/// </summary>
		public static ArrayList CreateMeasurementOutputs(BasicEnvTemplateModel templateModelType, IParameterCollection outputParameters, bool measurementsSupported)
		{
			ArrayList al = new ArrayList();
			// Leq and LeqStatus are signals 0 and 1 of the Leq group, fed from leqInput and
			// leqStatusInput.
			al.Add(new MeasurementOutput(outputParameters, "Leq", "Leq",OutputParameterGroupIndex.None,(int)MeasurementInputSelector.Leq,0,1,AnalysisType.BuildingAcoustics, DetectorType.None, EParameterType.None, EParameterGroup.None,EDisplayType.CPBSlow,"Leq",null,null,1,measurementsSupported,TChannels.Ch1));
			al.Add(new MeasurementOutput(outputParameters, "LeqStatus", "LeqStatus",OutputParameterGroupIndex.None,(int)MeasurementInputSelector.Leq,1,1,AnalysisType.BuildingAcoustics, DetectorType.None, EParameterType.None, EParameterGroup.None,EDisplayType.CPBSlow,null,null,null,1,measurementsSupported,TChannels.Ch1));
			// RTDecay signals 0 to 6 map in order to decay, T20, T30, their status arrays and
			// their regression arrays. T30Regression (signal 6) is added last, which matters
			// because Compute clears dataAvailable after it.
			al.Add(new MeasurementOutput(outputParameters, "ReverberationDecay", "ReverberationDecay-Result",OutputParameterGroupIndex.None,(int)MeasurementInputSelector.RTDecay,0,1,AnalysisType.BuildingAcoustics, DetectorType.None, EParameterType.None, EParameterGroup.None,EDisplayType.CPBSlow,null,null,null,1,measurementsSupported,TChannels.Ch1));
			al.Add(new MeasurementOutput(outputParameters, "T20", "T20-Result",OutputParameterGroupIndex.None,(int)MeasurementInputSelector.RTDecay,1,1,AnalysisType.BuildingAcoustics, DetectorType.None, EParameterType.None, EParameterGroup.None,EDisplayType.CPBSlow,"T20",null,null,1,measurementsSupported,TChannels.Ch1));
			al.Add(new MeasurementOutput(outputParameters, "T30", "T30-Result",OutputParameterGroupIndex.None,(int)MeasurementInputSelector.RTDecay,2,1,AnalysisType.BuildingAcoustics, DetectorType.None, EParameterType.None, EParameterGroup.None,EDisplayType.CPBSlow,"T30",null,null,1,measurementsSupported,TChannels.Ch1));
			al.Add(new MeasurementOutput(outputParameters, "T20Status", "T20Status-Result",OutputParameterGroupIndex.None,(int)MeasurementInputSelector.RTDecay,3,1,AnalysisType.BuildingAcoustics, DetectorType.None, EParameterType.None, EParameterGroup.None,EDisplayType.CPBSlow,null,null,null,1,measurementsSupported,TChannels.Ch1));
			al.Add(new MeasurementOutput(outputParameters, "T30Status", "T30Status-Result",OutputParameterGroupIndex.None,(int)MeasurementInputSelector.RTDecay,4,1,AnalysisType.BuildingAcoustics, DetectorType.None, EParameterType.None, EParameterGroup.None,EDisplayType.CPBSlow,null,null,null,1,measurementsSupported,TChannels.Ch1));
			al.Add(new MeasurementOutput(outputParameters, "T20Regression", "T20Regression-Result",OutputParameterGroupIndex.None,(int)MeasurementInputSelector.RTDecay,5,1,AnalysisType.BuildingAcoustics, DetectorType.None, EParameterType.None, EParameterGroup.None,EDisplayType.CPBSlow,null,null,null,1,measurementsSupported,TChannels.Ch1));
			al.Add(new MeasurementOutput(outputParameters, "T30Regression", "T30Regression-Result",OutputParameterGroupIndex.None,(int)MeasurementInputSelector.RTDecay,6,1,AnalysisType.BuildingAcoustics, DetectorType.None, EParameterType.None, EParameterGroup.None,EDisplayType.CPBSlow,null,null,null,1,measurementsSupported,TChannels.Ch1));
			// Linst signals index linstInput directly: LACF reads element 0 and LCZF reads element
			// 3, so the array must hold at least four values.
			al.Add(new MeasurementOutput(outputParameters, "LACF",null,OutputParameterGroupIndex.None,
										 (int)MeasurementInputSelector.Linst,
										 0,
										 0,
					AnalysisType.BroadBand, DetectorType.Fast, EParameterType.Inst,EParameterGroup.Lp,EDisplayType.BroadBandSlow,"LACF",null,null,1,measurementsSupported,TChannels.Ch1));
			al.Add(new MeasurementOutput(outputParameters, "LCZF",null,OutputParameterGroupIndex.None,
										 (int)MeasurementInputSelector.Linst,
										 3,
										 0,
					AnalysisType.BroadBand, DetectorType.Fast, EParameterType.Inst,EParameterGroup.Lp,EDisplayType.BroadBandSlow,"LCZF",null,null,1,measurementsSupported,TChannels.Ch1));
			//Should not be reset when the device is reset, so not putting them in the Group...
			al.Add(new MeasurementOutput(outputParameters, "CalibrationSensitivity",null,OutputParameterGroupIndex.None,
						(int)MeasurementInputSelector.Info,
						0,
						0,
						AnalysisType.Unknown, DetectorType.None, EParameterType.None, EParameterGroup.None,EDisplayType.BroadBandSlow,"CalibrationSensitivity",null,null,1,measurementsSupported,TChannels.Ch1));
			al.Add(new MeasurementOutput(outputParameters, "TransducerSerialNo",null,OutputParameterGroupIndex.None,
						(int)MeasurementInputSelector.Info,
						1,
						0,
						AnalysisType.Unknown, DetectorType.None, EParameterType.None, EParameterGroup.None,EDisplayType.BroadBandSlow,"TransducerSerialNo",null,null,1,measurementsSupported,TChannels.Ch1));
			al.Add(new MeasurementOutput(outputParameters, "CalibrationTime",null,OutputParameterGroupIndex.None,
						(int)MeasurementInputSelector.Info,
						2,
						0,
						AnalysisType.Unknown, DetectorType.None, EParameterType.None, EParameterGroup.None,EDisplayType.BroadBandSlow,"CalibrationTime",null,null,1,measurementsSupported,TChannels.Ch1));
			al.Add(new MeasurementOutput(outputParameters, "TransducerPreampSerialNo",null,OutputParameterGroupIndex.None,
						(int)MeasurementInputSelector.Info,
						3,
						0,
						AnalysisType.Unknown, DetectorType.None, EParameterType.None, EParameterGroup.None,EDisplayType.BroadBandSlow,"TransducerPreampSerialNo",null,null,1,measurementsSupported,TChannels.Ch1));


			// EnvInst signals 0 and 1 take the latitude and longitude strings from gpsDataInputs.
			al.Add(new MeasurementOutput(outputParameters, "GPSLatitudeInst",null,OutputParameterGroupIndex.None,
				(int)MeasurementInputSelector.EnvInst,
				0,
				0,
				AnalysisType.BroadBand, DetectorType.None, EParameterType.None, EParameterGroup.EnvInst,EDisplayType.Weather,"GPSLatitudeInst",null,null,1,measurementsSupported,TChannels.Ch1));
			al.Add(new MeasurementOutput(outputParameters, "GPSLongitudeInst",null,OutputParameterGroupIndex.None,
				(int)MeasurementInputSelector.EnvInst,
				1,
				0,
				AnalysisType.BroadBand, DetectorType.None, EParameterType.None, EParameterGroup.EnvInst,EDisplayType.Weather,"GPSLongitudeInst",null,null,1,measurementsSupported,TChannels.Ch1));

			return al;
		}

		/// <summary>
		/// Defaults to T2, which matches the RTDecay default of functionType even before the
		/// Function setter runs.
		/// </summary>
		BACalculation.SuppFunc			function = BACalculation.SuppFunc.T2;

		/// <summary>
		/// Marks the time and overload outputs undefined until the first update while running. It
		/// also resets the shared calibration state to Stopped and takes the first element of the
		/// update-finished group as the completion flag.
		/// </summary>
		public BADisplayBuffer(IMeasurementMachine measurementMachine, ITemplateModelSupport model, FrontendBase frontend, IParameterCollection outputParameters): base(measurementMachine, model,"BARTDisplayBuffer")
		{
			this.frontend = frontend;
			stopDateTimeZone = new DateTimeZone();
			// The start value is built from the stop value, so both begin equal until a Start
			// command snapshots the frontend start time.
			startDateTimeZone = new DateTimeZone(stopDateTimeZone);
			elapsedTimeParameter = outputParameters["ElapsedTime"];
			elapsedTimeParameter.Undefined = true;
			startDateTimeParameter = outputParameters["StartDateTime"];
			startDateTimeParameter.Undefined = true;
			stopDateTimeParameter = outputParameters["StopDateTime"];
			stopDateTimeParameter.Undefined = true;
			momentaryOverloadParameter = outputParameters["MomentaryOverload"];
			momentaryOverloadParameter.Undefined = true;
			// An undefined momentary overload reads as false.
			momentaryOverloadParameter.UndefinedValue = false;
			calibrationStateParameter = model.SystemParameters["CalibrationState"];
			calibrationStateParameter.SetValue(CalibrationState.Stopped);
			calibrationStateParameter.Undefined = false;
			criticalSectionElapsedTime = new CriticalSection();
			IParameterArray arr = model.OutputParameters["UpdateFinished-Group"] as IParameterArray;
			updateFinished = arr[0];
		}

		/// <summary>
		/// Applies a command while holding the same lock as UpdateParameters, so a Compute
		/// triggered here and a parameter publish never interleave.
		/// </summary>
		public override void CommandHandler(CommandType command, Object data)
		{
			criticalSectionupdateParameters.Enter();
			try
			{
			switch (command)
			{
				case CommandType.Start:
					// Start sets both flags, while Continue only resumes publishing and keeps the
					// previous start time.
					executeStart = true;
					running = true;
					break;
				case CommandType.Continue:
					running = true;
					break;
				case CommandType.Stop:
				// A buffer overrun stops publishing the same way an explicit Stop does.
				case CommandType.BufferOverrun:
					running = false;
					break;
				// Reset re-reads the elapsed time from the input that matches functionType, clears
				// the saved parameters and signals that the update is finished. With functionType
				// None, elapsedTime keeps its last value.
				case CommandType.Reset:
					running = false;
					if (functionType == MeasurementInputSelector.Leq)
					{
						elapsedTime = elapsedTimeInputLeq[0];
					}
					else if ((functionType == MeasurementInputSelector.RTDecay))
					{
						elapsedTime = elapsedTimeInputRT[0];
					}
					ResetParameters();
					updateFinished.Value=true;
					break;
				case CommandType.AxisDescriptor:
					// for Hydra (REQ-H-5-KP), if axis was changed in other TM, BA ABSENT should be included in calculations (data axis descriptor forced to be updated). In other cases, no matter which axis is calculated
					AxisDescriptor ad = (AxisDescriptor)((AxisDescriptor)data).Clone();
					// Only building-acoustics outputs get the new axis descriptor; the data is
					// expected to be an AxisDescriptor.
					ForceAxisDescriptorUpdate(ad);
					break;
				case CommandType.Compute:
					// Compute runs only on Timer3 ticks; other timers are ignored.
					if ((FrontendBase.Timers)data != FrontendBase.Timers.Timer3)
						break;
					Compute();
					break;
				case CommandType.ResetLogging:
				case CommandType.ResetPeriodReport:
				case CommandType.BackErase:
				case CommandType.ResetTotalPeriod:
				case CommandType.ResetTotalPeriodEarlyWarning:
					// These commands are accepted but have no effect on this buffer.
					break;
				default:
					// Any other command throws, and the finally block still releases the lock.
					throw new ArgumentOutOfRangeException("BARTDisplayBuffer: Unknown command:"+command);
			}
			}
			finally
			{
				criticalSectionupdateParameters.Leave();
			}
		}

		/// <summary>
		/// Replaces any descriptor of the same type and category with the given one, and adds it
		/// even when none was present. A null descriptor leaves every output unchanged.
		/// </summary>
		private void ForceAxisDescriptorUpdate(AxisDescriptor axisDescriptor)
		{
			if (axisDescriptor == null)
				return;
			int noOfMeasurementOutputs = measurementOutputs.Length;
			for (int i = 0; i < noOfMeasurementOutputs; i++)
			{
				MeasurementOutput measurementOutput = measurementOutputs[i];
				if (measurementOutput.IsBuildingAcoustics)
				{
					// for Hydra (REQ-H-5-KP), if axis was changed in other TM, BA ABSENT should be included in calculations (data axis descriptor forced to be updated).
					IDescriptor descriptor=measurementOutput.Parameter.Descriptors[AxisDescriptor.DescriptorType,axisDescriptor.Category];
					if (descriptor != null)
						measurementOutput.Parameter.Descriptors.Remove(descriptor);
					measurementOutput.Parameter.Descriptors.Add(axisDescriptor);
				}			
			}
		}

		/// <summary>
		/// Copies the current inputs into the measurement outputs in two passes, then updates the
		/// stop time, calibration state and overload. It is called from CommandHandler while
		/// criticalSectionupdateParameters is held.
		/// </summary>
		public void Compute()
		{
			// The event is set again at the end of UpdateParameters, so anyone waiting on it waits
			// for the update after this computation.
			updateDoneEvent.Reset();
			if (executeStart)
			{
				startDateTimeZone = new DateTimeZone(frontend.startDateTime);
				stopDateTimeZone = new DateTimeZone(startDateTimeZone);
				executeStart = false;
			}	

            int noOfMeasurementOutputs = measurementOutputs.Length;
			for (int i = 0; i < noOfMeasurementOutputs; i++)
			{
				MeasurementOutput measurementOutput = measurementOutputs[i];
				// Outputs of the group not selected by Function are skipped and keep their
				// previous values.
				if (measurementOutput.SignalGroup == (int)MeasurementInputSelector.RTDecay && functionType == MeasurementInputSelector.Leq)
					continue;
				else if (measurementOutput.SignalGroup == (int)MeasurementInputSelector.Leq && functionType == MeasurementInputSelector.RTDecay)
					continue;
				switch ((MeasurementInputSelector)measurementOutput.SignalGroup)
				{
						case MeasurementInputSelector.Leq:
							switch (measurementOutput.Signal)
							{
							case 0:
									// The vector is one row of the two-dimensional array, so its
									// length is the row length. For example, a 2 x 10 array gives 10.
									measurementOutput.VectorCount=leqInput.GetLength(1);
									// Signal is 0 here, so the first row of leqInput is copied.
									measurementOutput.SetDB100(leqInput, measurementOutput.Signal, measurementOutput.Count);
									break;
							case 1:
									measurementOutput.VectorCount=leqStatusInput.Length;
									measurementOutput.SetInt32(leqStatusInput, measurementOutput.Count);
									break;

							}
							break;
						case MeasurementInputSelector.RTDecay:
							// Without new decay data, every RT output is skipped and keeps its
							// last values.
							if (dataAvailable[0] == false)
								continue;
							switch (measurementOutput.Signal)
							{
							case 0:
								measurementOutput.VectorCount=decayInput.Length;
								measurementOutput.SetDB100(decayInput,measurementOutput.Count);
								break;
							case 1:
								measurementOutput.VectorCount=t20.Length;
								measurementOutput.SetDB100(t20,measurementOutput.Count);
								break;
							case 2:
								measurementOutput.VectorCount=t30.Length;
								measurementOutput.SetDB100(t30,measurementOutput.Count);
								break;
							case 3:
								measurementOutput.VectorCount=t20Status.Length;
								measurementOutput.SetInt32(t20Status,measurementOutput.Count);
								break;
							case 4:
								measurementOutput.VectorCount=t30Status.Length;
								measurementOutput.SetInt32(t30Status,measurementOutput.Count);
								break;
							case 5:
								measurementOutput.VectorCount=t20Regression.Length;
								measurementOutput.SetDB100(t20Regression,measurementOutput.Count);
								break;
							case 6:
								measurementOutput.VectorCount=t30Regression.Length;
								measurementOutput.SetDB100(t30Regression,measurementOutput.Count);
								// Clearing the flag here works because T30Regression is the last
								// RT output in the list. An RT output placed after it would see
								// false and be skipped until the next data arrives.
								dataAvailable[0] = false;
								break;
							}
							break;
						case MeasurementInputSelector.Info:
						{
							// The channel name is appended to each system parameter name to select
							// the per-channel calibration value.
							String parameterName = Model.ChannelName((PRIROLOR.BasicEnv.Hardware.TChannels)measurementOutput.Channel);
							switch(measurementOutput.Signal)
							{
								case 0:
									measurementOutput.SetDouble(model.SystemParameters["CalibrationSensitivity" + parameterName].ValueDouble);
									break;
								case 1:
									measurementOutput.SetString(model.SystemParameters["TransducerSerialNo" + parameterName].ValueString);
									break;
								case 2:
									// When the calibration time is undefined, the output keeps
									// whatever value it already had.
									if (!model.SystemParameters["CalibrationTime" + parameterName].Undefined) measurementOutput.SetDateTimeZoneValue((DateTimeZone)model.SystemParameters["CalibrationTime" + parameterName].Value);
									break;
								case 3:
									measurementOutput.SetString((model.SystemParameters["TransducerPreampSerialNo" + parameterName]).ValueString);
									break;
								
								case 4:
									measurementOutput.SetDouble(model.SystemParameters["CalibrationSensitivity" + parameterName].ValueDouble);
									break;
								case 5:
									measurementOutput.SetString(model.SystemParameters["TransducerSerialNo" + parameterName].ValueString);
									break;
								case 6:
									if (!model.SystemParameters["CalibrationTime" + parameterName].Undefined) measurementOutput.SetDateTimeZoneValue((DateTimeZone)model.SystemParameters["CalibrationTime" + parameterName].Value);
									break;
								case 7:
									measurementOutput.SetString((model.SystemParameters["TransducerPreampSerialNo" + parameterName]).ValueString);
									break;
							}
						}
							break;
				}
			}

			// The second pass handles the instantaneous groups every time, regardless of
			// functionType or dataAvailable.
			for (int i = 0; i < measurementOutputs.Length; i++)
			{
				MeasurementOutput measurementOutput = measurementOutputs[i];
				switch ((MeasurementInputSelector)measurementOutput.SignalGroup)
				{
					case MeasurementInputSelector.Linst:
						// Signal is used directly as the index into linstInput.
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

			criticalSectionElapsedTime.Enter();
			// The stop time is recomputed from the start time plus the elapsed time, not
			// accumulated. For example, a start of 10:00:00 with elapsedTime 90000 gives a stop of
			// 10:01:30.
			stopDateTimeZone.DateTime = startDateTimeZone.DateTime;
			if (functionType == MeasurementInputSelector.Leq)
			{
				elapsedTime=elapsedTimeInputLeq[0];
			}
			else if (functionType == MeasurementInputSelector.RTDecay)
			{
				elapsedTime=elapsedTimeInputRT[0];
			}
			stopDateTimeZone.DateTime=stopDateTimeZone.DateTime.AddMilliseconds((double)elapsedTime);
			criticalSectionElapsedTime.Leave();

			// Only element 0 of the calibration and overload inputs is read.
			calibrationState = (CalibrationState)calibrationStateInput[0];
			momentaryOverload = overloadInput[0];

			OnNewData();
		}

		
		/// <summary>
		/// Momentary overload is always cleared. The saved parameters and PersistentOverload are
		/// cleared only when a template model is attached.
		/// </summary>
		protected internal override void ResetParameters()
		{
			momentaryOverloadParameter.Undefined = true;
			if (model.TemplateModel == null)
				return;
			// Every parameter in the model's SaveParametersAll list becomes undefined.
			foreach (IParameter p in ((BAModel)model.TemplateModel).SaveParametersAll)
				p.Undefined = true;
			model.OutputParameters["PersistentOverload"].ValueBoolean = false;
		}

		/// <summary>
		/// Publishes the instantaneous outputs and the momentary overload on every call. The base
		/// outputs, start and stop times and elapsed time are published only while running.
		/// </summary>
		protected internal override void UpdateParameters()
		{
           try
            {
                criticalSectionupdateParameters.Enter();
                {
                    int noOfMeasurementOutputs = measurementOutputs.Length;
                    for (int i = 0; i < noOfMeasurementOutputs; i++)
                    {
                        MeasurementOutput measurementOutput = measurementOutputs[i];
                        // Only Linst and EnvInst outputs are pushed here; the others are left to
                        // base.UpdateParameters while running.
                        if (measurementOutput.SignalGroup == (int)MeasurementInputSelector.Linst ||
                            measurementOutput.SignalGroup == (int)MeasurementInputSelector.EnvInst)
                        {
                            measurementOutput.UpdateParameter(true);
                        }
                    }
                    momentaryOverloadParameter.SetValue(momentaryOverload);
                    if (running)
                    {
                        base.UpdateParameters();
                        DateTime sdTime = stopDateTimeZone.DateTime;
                        // A MinValue date is treated as no time known, so the parameter is marked
                        // undefined instead of showing that date.
                        if (sdTime.Equals(DateTime.MinValue))
                            stopDateTimeParameter.Undefined = true;
                        else
                        {
                            // One parameter carries three values: the date and time, the time-zone
                            // index and the daylight-saving flag.
                            stopDateTimeParameter.ValueDateTime = stopDateTimeZone.DateTime;
                            stopDateTimeParameter.ValueInt32 = stopDateTimeZone.TimeZone.Index;
                            stopDateTimeParameter.ValueBoolean = stopDateTimeZone.UseDaylightSaving;
                        }
                        if (startDateTimeZone.DateTime.Equals(DateTime.MinValue))
                            startDateTimeParameter.Undefined = true;
                        else
                        {
                            startDateTimeParameter.ValueDateTime = startDateTimeZone.DateTime;
                            startDateTimeParameter.ValueInt32 = startDateTimeZone.TimeZone.Index;
                            startDateTimeParameter.ValueBoolean = startDateTimeZone.UseDaylightSaving;
                        }
                        // elapsedTime is read under its lock because Compute writes it under the
                        // same lock.
                        criticalSectionElapsedTime.Enter();
                        // Converts milliseconds to 100-nanosecond ticks: 1500 ms times 10000 gives
                        // 15,000,000 ticks, which is 1.5 s.
                        TimeSpan time = new TimeSpan(elapsedTime * 10000L);
                        criticalSectionElapsedTime.Leave();
                        elapsedTimeParameter.ValueTimeSpan = time;
                    }
                }
            }
            finally
            {
                // These steps run even if an update step throws, so waiters on updateDoneEvent are
                // always released. The calibration state is set after the lock has been released.
                criticalSectionupdateParameters.Leave();
                calibrationStateParameter.SetValue(calibrationState);
                updateFinished.Value = true;
                updateDoneEvent.Set();
            }
        }

		/// <summary>
		/// Reads under the same lock that Compute uses to write the value.
		/// </summary>
		public override long ElapsedTime
		{
			get
			{
				criticalSectionElapsedTime.Enter();
				long et = elapsedTime;
				criticalSectionElapsedTime.Leave();
				return et;
			}
		}

		/// <summary>
		/// L1, L2 and B2 select the Leq outputs, T2 selects the RTDecay outputs, and any other
		/// value selects None. The setter then renames the outputs that contain Leq.
		/// </summary>
		public BACalculation.SuppFunc Function
		{
			set
			{
				function = value;
				if (function == BACalculation.SuppFunc.L1 ||
					function == BACalculation.SuppFunc.L2 ||
					function == BACalculation.SuppFunc.B2)
				{
					functionType = MeasurementInputSelector.Leq;
				}
				else if (function == BACalculation.SuppFunc.T2)
				{
					functionType = MeasurementInputSelector.RTDecay;
				}
				else
				{
					functionType = MeasurementInputSelector.None;
				}
				SetLocalParameterNames();
			}
		}

		/// <summary>
		/// Re-localizes every output, replacing "Leq" in its name with the function followed by
		/// "Pos". For example, with L1 the name LeqStatus becomes L1PosStatus. The new name is
		/// built from Parameter.Name rather than the stored local name, so repeated calls do not
		/// stack prefixes.
		/// </summary>
		public void SetLocalParameterNames()
		{
			int noOfMeasurementOutputs = measurementOutputs.Length;
			for (int i = 0; i < noOfMeasurementOutputs; i++)
			{
				MeasurementOutput measurementOutput = measurementOutputs[i];
				String parName = measurementOutput.Parameter.Name;

				if (parName.IndexOf("Leq") > -1)
				{
					parName=parName.Replace("Leq",function.ToString() + "Pos");
				}
				// The localization registered under the old base local name is removed before that
				// name is overwritten and the parameter is localized again.
				model.Localization.RemoveAutoLocalization(measurementOutput.Parameter,
					((BasicEnvUserObject)((UserObject)measurementOutput.Parameter.UserObject).SpecificUserObject).BaseLocalName);
				((BasicEnvUserObject)((UserObject)measurementOutput.Parameter.UserObject).SpecificUserObject).BaseLocalName = parName;
				model.Localization.Localize(measurementOutput.Parameter, parName); 
			}
		}

	}
}
