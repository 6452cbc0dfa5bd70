/*
 * Turns live averager, calibration and scan-averager inputs into display output parameters for
 * channel 1. CreateMeasurementOutputs builds the output list, and each output is tagged with a
 * signal group and a signal index. While the running flag is set, Compute uses that pair to pick
 * the input array for each output, and UpdateParameters then publishes overload, elapsed times,
 * remaining time and start/stop date-times. CommandHandler sets and clears the running flag and
 * calls Compute for Start, Stop, BackErase and the Timer3 compute command, all inside
 * criticalSectionupdateParameters. The three input objects and the time-remaining array are set
 * only through write-only properties, and Compute and UpdateParameters read them directly.
 */
using System;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// Display buffer for SI LepqD.
	/// Measurement machine <see cref="MeasurementMachineSI"/>.
	/// Responsible for getting live input data from updates.
	/// Handles timing issues regarding updates.
	/// </summary>
	public class SILeqDisplayBuffer : DisplayBufferBase
	{
		#region Private members

		// Display parameters from measurement machine
		IParameter startDateTimeParameter;
		IParameter stopDateTimeParameter;

		/// <summary>
		/// Written in UpdateParameters from the scan averager's elapsedTimeScan1, which is
		/// converted from milliseconds.
		/// </summary>
		IParameter elapsedTimeParameterScan1;
		IParameter elapsedTimeParameter;
		/// <summary>
		/// Filled from timeRemainingInput[0], read as seconds. A value of -1 leaves it as it was.
		/// </summary>
		IParameter timeRemainingParameter;

		// Handle persistent overload
		bool persistentOverload;
		/// <summary>
		/// persistentOverload holds the latched overload copied in Compute. UpdateParameters writes
		/// it to this parameter, which starts undefined with false as its undefined value.
		/// </summary>
		IParameter persistentOverloadParameter;

		/// <summary>
		/// Compute does nothing unless this is true. Start and Continue set it; Stop, BufferOverrun
		/// and Reset clear it.
		/// </summary>
		bool running;

		// Will reference all inputs for outputParameters, which have SI-part.

		#endregion // Private members

		#region Public members and properties

		SIAveragerInOut siAveragerInputs;
		/// <summary>
		/// Read by Compute, ElapsedTime and UpdateParameters. It supplies the LeqCpb signals 0 and
		/// 1, the overload percent, the latched overload, the measurement time and the elapsed
		/// time.
		/// </summary>
		public SIAveragerInOut SIAveragerInputs
		{
			set { siAveragerInputs = value; }
		}

		/// <summary>
		/// Supplies LeqCpb signals 2 to 5: the field check spectrum and its status, the residual
		/// index spectrum and the IEC compliance status.
		/// </summary>
		SICalibrationInOut siCalibrationInputs;
		public SICalibrationInOut SICalibrationInputs
		{
			set { siCalibrationInputs = value; }
		}

		/// <summary>
		/// Supplies LeqCpb signal 6, Leq signals 0 and 1, and the elapsed time of scan 1.
		/// </summary>
		SIScanAveragerInOut siScanAveragerInputs;
		public SIScanAveragerInOut SIScanAveragerInputs
		{
			set { siScanAveragerInputs = value; }
		}

		/// <summary>
		/// The stop time is always derived as start time plus the measured time, so it is never
		/// read from an input.
		/// </summary>
		DateTimeZone stopDateTimeZone;
		DateTimeZone startDateTimeZone;

		/// <summary>
		/// Only element 0 is read. It holds seconds, and -1 means no value.
		/// </summary>
		int[] timeRemainingInput;
		public int[] TimeRemainingInput
		{
			set { timeRemainingInput = value; }
		}


		#endregion // Public members and properties

		#region Circular references

		/// <summary>
		/// Its startDateTime becomes the start time on each Start command.
		/// </summary>
		FrontendBase frontend;

		#endregion //Circular references

		#region Public methods

		/// <summary>
		/// see <see cref="DisplayBufferBase.ElapsedTime"/>
		/// </summary>
		public override long ElapsedTime { get { return siAveragerInputs.elapsedTime; } }

		/// <summary>
		/// Static method that builds all ten outputs in a fixed order. In each call the two numbers
		/// after the selector are the signal group's signal index and a per-output flag. Compute
		/// matches on the selector and signal index, and ForceAxisDescriptorUpdate sizes the
		/// outputs by AnalysisType.
		/// </summary>
		static public System.Collections.ArrayList CreateMeasurementOutputs(IParameterCollection outputParameters,
			bool measurementsSupported)
		{
			System.Collections.ArrayList measurementOutputsList = new System.Collections.ArrayList();

            // LeqCpb signal 0 is read from pressureCpbZ. Its CPB type gives it one value per axis
            // band.
            measurementOutputsList.Add(new MeasurementOutput(
				outputParameters,
				"PressureCPBLZeq", null,
				OutputParameterGroupIndex.None,
				(int)MeasurementInputSelector.LeqCpb, 0, 1,
                PRIROLOR.Platform.Data.AnalysisType.CPB,
                DetectorType.Leq,
                EParameterType.eq,
				EParameterGroup.SICpbSegment,
				EDisplayType.IntensityCPB,
				"PressureCPBLZeq", // variable name
				"PressureLAeq", // variable name
				"PressureLZeq", // variable name
				1,
				measurementsSupported,
				PRIROLOR.BasicEnv.Hardware.TChannels.Ch1));
            // Its IntensityCpb type makes ForceAxisDescriptorUpdate give it twice the axis count,
            // for example 62 values for 31 bands.
            measurementOutputsList.Add(new MeasurementOutput(
				outputParameters,
                "IntensityCPBLZeq", null,
				OutputParameterGroupIndex.None,
				(int)MeasurementInputSelector.LeqCpb, 1, 1,
                PRIROLOR.Platform.Data.AnalysisType.IntensityCpb,
                DetectorType.Leq,
                EParameterType.eq,
				EParameterGroup.SICpbSegment,
				EDisplayType.IntensityCPB,
				"IntensityCPBLZeq", // variable name
				"IntensityLAeq", // variable name
				"IntensityLZeq", // variable name
				1,
				measurementsSupported,
				PRIROLOR.BasicEnv.Hardware.TChannels.Ch1));
			measurementOutputsList.Add(new MeasurementOutput(
				outputParameters,
                "FieldCheckDifferenceCPB", null,
				OutputParameterGroupIndex.None,
				(int)MeasurementInputSelector.LeqCpb, 2, 1,
                PRIROLOR.Platform.Data.AnalysisType.CPB,
                DetectorType.Leq,
                EParameterType.eq,
				EParameterGroup.None,
				EDisplayType.IntensityCPB,
				null, // variable name
				null, // variable name
				null, // variable name
				1,
				measurementsSupported,
				PRIROLOR.BasicEnv.Hardware.TChannels.Ch1));
			measurementOutputsList.Add(new MeasurementOutput(
				outputParameters,
                "FieldCheckDifferenceStatusCPB", null,
				OutputParameterGroupIndex.None,
				(int)MeasurementInputSelector.LeqCpb, 3, 1,
                PRIROLOR.Platform.Data.AnalysisType.CPB,
                DetectorType.Leq,
                EParameterType.eq,
				EParameterGroup.None,
				EDisplayType.IntensityCPB,
				null, // variable name
				null, // variable name
				null, // variable name
				1,
				measurementsSupported,
				PRIROLOR.BasicEnv.Hardware.TChannels.Ch1));
            // Also of type IntensityCpb, so it is sized at twice the band count like the intensity
            // spectrum.
            measurementOutputsList.Add(new MeasurementOutput(
				outputParameters,
                "PResIIndexCPB", null,
				OutputParameterGroupIndex.None,
				(int)MeasurementInputSelector.LeqCpb, 4, 1,
                PRIROLOR.Platform.Data.AnalysisType.IntensityCpb,
				DetectorType.Leq,
				EParameterType.eq,
				EParameterGroup.None,
				EDisplayType.IntensityCPB,
				null, // variable name
				null, // variable name
				null, // variable name,
				1,
				measurementsSupported,
				PRIROLOR.BasicEnv.Hardware.TChannels.Ch1));
            measurementOutputsList.Add(new MeasurementOutput(
				outputParameters,
                "IECComplianceStatusCPB", null,
				OutputParameterGroupIndex.None,
				(int)MeasurementInputSelector.LeqCpb, 5, 1,
                PRIROLOR.Platform.Data.AnalysisType.CPB,
				DetectorType.Leq,
				EParameterType.eq,
				EParameterGroup.None,
				EDisplayType.IntensityCPB,
				null, // variable name
				null, // variable name
				null,  // variable name
				1,
				measurementsSupported,
				PRIROLOR.BasicEnv.Hardware.TChannels.Ch1));
			measurementOutputsList.Add(new MeasurementOutput(
				outputParameters,
				"ScanDifferenceCPB", null,
				OutputParameterGroupIndex.None,
				(int)MeasurementInputSelector.LeqCpb, 6, 1,
                PRIROLOR.Platform.Data.AnalysisType.CPB,
				DetectorType.Leq,
				EParameterType.eq,
				EParameterGroup.SICpbSegment,
				EDisplayType.IntensityCPB,
				"ScanDifferenceCPB", // variable name
				"ScanDifferenceA", // variable name
				"ScanDifferenceZ", // variable name,
				1,
				measurementsSupported,
				PRIROLOR.BasicEnv.Hardware.TChannels.Ch1));

			// The Leq group carries single values: signal 0 is scanDifferenceZ and signal 1 is
			// scanDifferenceA. Their Unknown analysis type keeps them out of axis resizing.
			measurementOutputsList.Add(new MeasurementOutput(
				outputParameters,
                "ScanDifferenceZ", null,
				OutputParameterGroupIndex.None,
				(int)MeasurementInputSelector.Leq, 0, 0,
                PRIROLOR.Platform.Data.AnalysisType.Unknown,
				DetectorType.Leq,
				EParameterType.eq,
				EParameterGroup.None,
                EDisplayType.IntensityBroadBand,
                "ScanDifferenceZ",
                null,
                null,
				1,
				measurementsSupported,
				PRIROLOR.BasicEnv.Hardware.TChannels.Ch1));
			measurementOutputsList.Add(new MeasurementOutput(
				outputParameters,
				"ScanDifferenceA", null,
				OutputParameterGroupIndex.None,
				(int)MeasurementInputSelector.Leq, 1, 0,
				PRIROLOR.Platform.Data.AnalysisType.Unknown,
				DetectorType.Leq,
				EParameterType.eq,
				EParameterGroup.None,
				EDisplayType.IntensityBroadBand,
				"ScanDifferenceA",
				null,
				null,
				1,
				measurementsSupported,
				PRIROLOR.BasicEnv.Hardware.TChannels.Ch1));
			// Takes its value from overloadPercent. It uses the default detector type because no
			// detector applies to it.
			measurementOutputsList.Add(new MeasurementOutput(
				outputParameters,
                "OLpct", null,
				OutputParameterGroupIndex.None,
				(int)MeasurementInputSelector.OLPct, 0, 0,
				PRIROLOR.Platform.Data.AnalysisType.Unknown,
				default(DetectorType),
                EParameterType.Other,
				EParameterGroup.Special,
				EDisplayType.IntensityBroadBand,
				null, // variable name
				null, // variable name
				null, // variable name,
				1,
				measurementsSupported,
				PRIROLOR.BasicEnv.Hardware.TChannels.Ch1));

			return measurementOutputsList;
		}

		/// <summary>
		/// Does nothing until an axis descriptor has arrived. CPB outputs get one value per axis
		/// entry and IntensityCpb outputs get two per entry, so 31 bands give 31 and 62. Any
		/// earlier descriptor of the same type is removed first, so each parameter keeps a single
		/// axis descriptor.
		/// </summary>
		protected override void ForceAxisDescriptorUpdate()
		{
			if (axisDescriptor != null)
			{
				int vectorCount = axisDescriptor.Count;

				foreach (MeasurementOutput measurementOutput in measurementOutputs)
				{
                    if (measurementOutput.AnalysisType == AnalysisType.IntensityCpb)
					{
					    measurementOutput.VectorCount = 2 * vectorCount;
						

                        // remove old ones
                        var describer = measurementOutput.Parameter.Descriptors[AxisDescriptor.DescriptorType];
                        if (describer != null)
						    measurementOutput.Parameter.Descriptors.Remove(describer);

					    measurementOutput.Parameter.Descriptors.Add(axisDescriptor);
					}
                    if (measurementOutput.AnalysisType == AnalysisType.CPB)
					{
						measurementOutput.VectorCount = vectorCount;
						// remove old ones
                        var describer = measurementOutput.Parameter.Descriptors[AxisDescriptor.DescriptorType];
						if (describer != null)
							measurementOutput.Parameter.Descriptors.Remove(describer);

						measurementOutput.Parameter.Descriptors.Add(axisDescriptor);
					}
				}

				// ResetParameters also clears the overload flag, the start/stop times and the
				// elapsed times, so any axis change wipes the values shown.
				ResetParameters();	// will force update of descriptors
			}
		}

		/// <summary>
		/// Constructor to reference outputParameters
		/// </summary>
		[CLSCompliant(false)]
		public SILeqDisplayBuffer(IMeasurementMachine measurementMachine, ITemplateModelSupport model, 
			FrontendBase frontend, IParameterCollection outputParameters, IBasicEnvTemplateModel templateModel)
			:base(measurementMachine, model, "SILeqDisplayBuffer")
		{
			this.frontend = frontend;

			// Display parameters from measurement machine
			stopDateTimeZone = new DateTimeZone();
			// Both zones are replaced on Start and set to MinValue on reset, so these starting
			// objects only need to be valid.
			startDateTimeZone = new DateTimeZone(stopDateTimeZone);
			
			// Each name must exist in outputParameters, because the indexer result is used without
			// a null check.
			persistentOverloadParameter = outputParameters["PersistentOverload"];
			persistentOverloadParameter.Undefined = true;
			persistentOverloadParameter.UndefinedValue = false;

			startDateTimeParameter = outputParameters["StartDateTime"];
			startDateTimeParameter.Undefined = true;
			stopDateTimeParameter = outputParameters["StopDateTime"];
			stopDateTimeParameter.Undefined = true;

			elapsedTimeParameterScan1 = outputParameters["ElapsedTimeScan1"];
			elapsedTimeParameter = outputParameters["ElapsedTime"];
			timeRemainingParameter = outputParameters["TimeRemaining"];

			// Taken from the model's own output parameters, not from the collection passed in.
			// Reset sets it to true after clearing.
			IParameterArray parameterArray = model.OutputParameters["UpdateFinished-Group"] as IParameterArray;
			updateFinished = parameterArray[0];
		}

		public override void CommandHandler(CommandType command, object data)
		{
		    // The section is left in the finally below, also when a case throws.
		    criticalSectionupdateParameters.Enter();
		    // The try block makes the finally leave the section even when a case throws, including
		    // the exception for an unknown command.
		    try
		    {

			switch (command)
			{
				case CommandType.Start:
					// The stop time starts equal to the start time, and Compute moves it forward
					// by the measured time.
					startDateTimeZone = new DateTimeZone(frontend.startDateTime);
                    stopDateTimeZone  = new DateTimeZone(startDateTimeZone);
                    
                    // Copies the transducer, windscreen, range, spacer and ambient values in
                    // effect at start into segment parameters.
                    UpdateParametersUsedForPostProcessing();
                    
                    running = true;
					break;

				// Sets running around a single Compute, so a back-erase recomputes once whatever
				// the state was before, and leaves the buffer stopped.
				case CommandType.BackErase:
					running = true;
					Compute();
                    running = false;
					break;

				case CommandType.Continue:
					running = true;
					break;

				case CommandType.Stop:
					// Compute runs before running is cleared, so the final values are taken. If
					// the buffer was already stopped, Compute does nothing.
					Compute();
                    running = false;
					break;

				case CommandType.BufferOverrun:
                    // Stops without computing, so the values from the last Compute remain.
                    running = false;
					break;

				case CommandType.Reset:
					// While SuspendUpdate is set, the parameters and updateFinished are left
					// alone, but the buffer still stops.
					if (!SuspendUpdate)
					{
						ResetParameters();
						updateFinished.Value = true;
					}
					running = false;
					break;

				case CommandType.AxisDescriptor:
					/* Dims and axes are watched to handle micswitch.
					 * But since dimsAndAxesWatcher is commented away,
					 * we must instead catch model parameter value change.
					 */
					axisDescriptor = (AxisDescriptor)((AxisDescriptor)data).Clone();
					ForceAxisDescriptorUpdate();
					break;

				case CommandType.Compute:
					// Only Timer3 triggers a Compute; other timers are ignored.
					switch ((FrontendBase.Timers)data)
					{
						case FrontendBase.Timers.Timer3:
							Compute();
							break;
					}
					break;

				// These commands are accepted and ignored. Any command not listed throws.
				case CommandType.None:
				case CommandType.ResetLogging:
				case CommandType.ResetPeriodReport:
				case CommandType.ResetTotalPeriod:
					break;

				default:
					throw new ArgumentOutOfRangeException("SLMSlowDisplayBuffer: Unknown command:" + command);
			}

		    }
		    finally
		    {
            criticalSectionupdateParameters.Leave();
		    }
		}

		/// <summary>
		/// Does nothing when not running. For each output, the signal group picks the input object
		/// and the signal index picks the array. An index with no case is skipped silently.
		/// </summary>
		protected void Compute()
		{
			if (running)
			{
				// If no averager is set, persistentOverload keeps its previous value.
				if(siAveragerInputs != null)
                {
                    persistentOverload = siAveragerInputs.latchedOverload;
                }
				
				for (int i = 0; i < measurementOutputs.Length; i++)
				{
					MeasurementOutput measurementOutput = measurementOutputs[i];
					// data comes from two different machines, containing different numbers of meas signals ..
					// has to be taken into account and may introduce unnecessary complexity...
                    switch ((MeasurementInputSelector)measurementOutput.SignalGroup)
					{
						// Input signals that are updated with leq window-size interval:
						case MeasurementInputSelector.LeqCpb:
							switch (measurementOutput.Signal)
							{
								case 0:
									// Vector signals pass the output's Count, so the length set by
									// ForceAxisDescriptorUpdate decides how much is copied.
									measurementOutput.SetDB100(siAveragerInputs.pressureCpbZ, measurementOutput.Count);
									break;
                                case 1:
                                    measurementOutput.SetDB100(siAveragerInputs.intensityCpbZ, measurementOutput.Count);
                                    break;
								case 2:
                                    measurementOutput.SetDB100(siCalibrationInputs.fieldCheckSpectrum, measurementOutput.Count);
									break;
								case 3:
                                    measurementOutput.SetDB100(siCalibrationInputs.fieldCheckSpectrumStatus, measurementOutput.Count);
									break;
								case 4:
                                    measurementOutput.SetDB100(siCalibrationInputs.PResIIndexSpectrumThirdOctaves, measurementOutput.Count);
									break;
								case 5:
                                    measurementOutput.SetDB100(siCalibrationInputs.IECComplianceStatus, measurementOutput.Count);
									break;
								case 6:
									measurementOutput.SetDB100(siScanAveragerInputs.scanDifferenceCpb, measurementOutput.Count);
									break;
							}
							break;

						// Input signals that are updated in segment integration step:
						case MeasurementInputSelector.OLPct:
							// The overload percent is a single value, so no count is passed.
							measurementOutput.SetDB100(siAveragerInputs.overloadPercent);
							break;

						case MeasurementInputSelector.Leq:
							switch (measurementOutput.Signal)
							{
								case 0:
									measurementOutput.SetDB100(siScanAveragerInputs.scanDifferenceZ);
									break;
								case 1:
									measurementOutput.SetDB100(siScanAveragerInputs.scanDifferenceA);
									break;
							}
							break;
					}
				}
				// Update step parameters.
				// Step size is measured time, not elapsed time.
                stopDateTimeZone.DateTime = startDateTimeZone.DateTime;
                // Recomputed from the start time on each call, not added up. A start of 10:00:00
                // and a measurementTime of 90000 ms give 10:01:30 however often Compute runs.
                stopDateTimeZone.DateTime = stopDateTimeZone.DateTime.AddMilliseconds(siAveragerInputs.measurementTime);
                
                // Called only after all outputs and the stop time have been set.
                OnNewData();
			}
		}

        protected internal override void ResetParameters()
        {
            // Base reset runs first, then the post-processing parameters are updated, then the
            // values local to this buffer are cleared.
            base.ResetParameters();
            SIPostProcessing.UpdateParametersRunning(model);

            // Display parameters from measurement machine
            persistentOverloadParameter.ValueBoolean = false;

            startDateTimeParameter.Undefined = true;
            // MinValue is the marker that UpdateParameters treats as undefined.
            startDateTimeZone.DateTime = DateTime.MinValue;
            stopDateTimeParameter.Undefined = true;
            stopDateTimeZone.DateTime = DateTime.MinValue;

            elapsedTimeParameterScan1.Value = TimeSpan.Zero;
            elapsedTimeParameterScan1.Undefined = true;

            elapsedTimeParameter.Value = TimeSpan.Zero;
            elapsedTimeParameter.Undefined = true;
            timeRemainingParameter.Value = TimeSpan.Zero;
            timeRemainingParameter.Undefined = true;
        }

        /// <summary>
        /// Can be called directly from model when performing mpDataProcessingPause
        /// </summary>
        public void UpdateParametersFromPause()
        {
            // Runs one full compute-and-publish cycle, so paused data reaches the display without
            // changing the running state.
            criticalSectionupdateParameters.Enter();

            UpdateParametersUsedForPostProcessing();
            
            running = true;
            // update the SIResidualPIIndexHandler
            ((MeasurementMachineSI)measurementMachine).UpdateResidualPIIndex();
            Compute();
            running = false;
            UpdateParameters();

            criticalSectionupdateParameters.Leave();
        }
        
		protected internal override void UpdateParameters()
		{
			try
			{
                // Entered inside the try block, and the finally always leaves it and signals
                // updateDoneEvent.
                criticalSectionupdateParameters.Enter();
                
                base.UpdateParameters();
				persistentOverloadParameter.SetValue(persistentOverload);

                SIPostProcessing.UpdateParametersRunning(model);

				// The inputs are in milliseconds. For example, 5000 ms × 10,000 ticks per ms =
				// 50,000,000 ticks, which is 5 seconds.
				TimeSpan ts = new TimeSpan(TimeSpan.TicksPerMillisecond * siScanAveragerInputs.elapsedTimeScan1);
				elapsedTimeParameterScan1.ValueTimeSpan = ts;
				ts = new TimeSpan(TimeSpan.TicksPerMillisecond * siAveragerInputs.elapsedTime );
                elapsedTimeParameter.ValueTimeSpan = ts;

				// -1 means no remaining time, and the previous value stays. For example, 120
				// becomes a span of 2 minutes.
				if (timeRemainingInput[0] != -1)
					timeRemainingParameter.ValueTimeSpan = new TimeSpan(TimeSpan.TicksPerSecond * timeRemainingInput[0]);

				// MinValue, set on reset, makes the parameter undefined. Otherwise the date, time
				// zone index and daylight saving flag are all written to the one parameter through
				// its typed setters.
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
				if (stopDateTimeZone.DateTime.Equals(DateTime.MinValue))
				{
					stopDateTimeParameter.Undefined = true;
				}
				else
				{
					stopDateTimeParameter.ValueDateTime = stopDateTimeZone.DateTime;
					stopDateTimeParameter.ValueInt32 = stopDateTimeZone.TimeZone.Index;
					stopDateTimeParameter.ValueBoolean = stopDateTimeZone.UseDaylightSaving;
				}
			}
			finally
			{
                criticalSectionupdateParameters.Leave();
				// Set in the finally, so anything waiting on it is released even if an update
				// throws.
				updateDoneEvent.Set();
			}
		}


		#endregion // Public methods
		#region Private methods
        /// <summary>
        /// Update the segmented parameters that are used during post processing
        /// </summary>
        private void UpdateParametersUsedForPostProcessing()
        {
            //LepqDPP is using segmented parameters in calculation, which is set in this method.
            
            //(ChannelTransducer1)
            model.OutputParameters["SegmentTransducer1Used"].Value = model.GetCurrentTransducer(PRIROLOR.BasicEnv.Hardware.TChannels.Ch1).FriendlyName;
            // The setup key is built from a prefix and channel 1's name, so each channel has its
            // own windscreen correction and range setting.
            model.OutputParameters["SegmentWindscreenCorrectionCh1"].Value =
                model.SetupParameters["WindScreenCorrection" + PRIROLOR.BasicEnv.Application.Model.ChannelName(PRIROLOR.BasicEnv.Hardware.TChannels.Ch1)].Value;
            //(Range level setting)
            model.OutputParameters["SegmentRangeSettingCh1"].Value =
                model.SetupParameters["RangeSetting" + PRIROLOR.BasicEnv.Application.Model.ChannelName(PRIROLOR.BasicEnv.Hardware.TChannels.Ch1)].Value;
            // Spacer is a single setup value with no channel suffix.
            model.OutputParameters["SegmentSpacer"].Value = model.SetupParameters["Spacer"].Value;

            //(last saved ambient temperature)
            model.OutputParameters["SegmentAmbientTemperature"].Value = model.SystemParameters["AmbientTemperature"].ValueDouble;  
            
            //(last saved ambient pressure)
            model.OutputParameters["SegmentAmbientPressure"].Value = model.SystemParameters["AmbientPressure"].ValueInt32;
        }

        /// <summary>
        /// Values are cast to int when the outputs are built and cast back in Compute.
        /// noOfMeasurementInputSelectors equals the number of members above it.
        /// </summary>
        public enum MeasurementInputSelector
		{
			LeqCpb = 1,
			OLPct = 2,
			Leq = 3,
			noOfMeasurementInputSelectors = 3
		};

		#endregion // Private methods
	}
}
