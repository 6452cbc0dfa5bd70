/*
 * Turns the outputs of two state machines, one for scans and one for temporal variability, into
 * frontend commands (pause, start, continue, stop, reset, back-erase), feedback values, setup
 * flags and the state of the current surface segment. The Unlock flag is raised around most
 * frontend commands and lowered straight after, and the three display buffers and siScanAverager
 * are shared between cases. Storing and the pause/reset after autoranging run on background
 * threads so the transition handler returns first. The remaining members attach unit-conversion
 * objects to level parameters and react to range and spacer edits: range edits are mirrored to the
 * other channel and spacer edits recompute the residual index.
 */
using System;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Application.BasicEnv // DO NOT CHANGE NAMESPACE: The MeasurementMachine of pluginboards access members below
{
	internal partial class MeasurementMachineSI : MeasurementMachineBase
	{
		/// <summary>
		/// Transition handler for the scan machine. Every handled output ends by publishing
		/// stateMachine.CurrentState to "MeasurementMachine", while an output with no case throws
		/// before anything is published.
		/// </summary>
		protected void UpdateStateScan(object o, SIStateMachine.TransitionArgsBase args)
		{

			// The cast expects scan-machine transition args; args of any other type throw
			// InvalidCastException here.
			SIScanStateMachine.StateOutputs e = ((SIScanStateMachine.TransitionArgs)args).stateOutputs;
			switch (e)
			{
				case SIScanStateMachine.StateOutputs.NoFunction:
					{
						outputParameters["FeedBack"].Value = default(FeedBack);
						break;
					}
				case SIScanStateMachine.StateOutputs.Start:
					{
						// Averaged data is marked unavailable before the frontend is paused.
						// Unlock is raised only around the pause, so the reset that follows runs
						// with it lowered.
						setupParameters["SIAverageDataAvailable"].ValueBoolean = false;
						Unlock = true;
						frontend.Pause();   //VS2015 prepared: ReactiveStateMachine.Simulink
						Unlock = false;

						frontend.Reset();
						break;
					}
				case SIScanStateMachine.StateOutputs.StartAfterInternalCalib:
					{
						// The residual index is recomputed from the current bandwidth and spacer
						// before recording starts, so outputs use the current setup.
						outputParameters["FeedBack"].Value = (FeedBack.Recording);
						UpdateResidualPIIndex();
						Unlock = true;
						frontend.Start();
						Unlock = false;
						break;
					}
				case SIScanStateMachine.StateOutputs.PauseScan1:
					{
						outputParameters["FeedBack"].Value = FeedBack.Pause;
						// PauseScan1 and PauseScan2 differ only in the FirstScan flag given to the
						// averager: true here and false in PauseScan2.
						siScanAverager.FirstScan = true;
						Unlock = true;
						frontend.Pause();   //VS2015 prepared: ReactiveStateMachine.Simulink
						Unlock = false;
						if (TotalSurface.CurrentSurface != null)
							TotalSurface.CurrentSurface.State = SegmentState.Paused;
						break;
					}
				case SIScanStateMachine.StateOutputs.PauseScan2:
					{
						outputParameters["FeedBack"].Value = FeedBack.Pause;
						siScanAverager.FirstScan = false;
						Unlock = true;
						frontend.Pause();   //VS2015 prepared: ReactiveStateMachine.Simulink
						Unlock = false;
						if (TotalSurface.CurrentSurface != null)
							TotalSurface.CurrentSurface.State = SegmentState.Paused;
						break;
					}

				case SIScanStateMachine.StateOutputs.PauseStop:
					{
						// Pause and stop are issued inside one Unlock window. All three display
						// buffers are then cleared, so a later Continue sees ElapsedTime 0 and
						// starts afresh.
						Unlock = true;
						frontend.Pause();   //VS2015 prepared: ReactiveStateMachine.Simulink
						frontend.Stop();
						Unlock = false;
						fastDisplayBuffer.ResetParameters();
						slowDisplayBuffer.ResetParameters();
						instDisplayBuffer.ResetParameters();
						if (TotalSurface.CurrentSurface != null)
							TotalSurface.CurrentSurface.State = SegmentState.None;
						break;
					}
				case SIScanStateMachine.StateOutputs.Continue:
					{
						setupParameters["SIAverageDataAvailable"].ValueBoolean = true;
						// ElapsedTime 0 in the slow buffer means nothing has been recorded, so
						// recording starts fresh with Recording feedback. Any other value, for
						// example 12, resumes with Continue feedback and keeps the existing
						// averages.
						if (slowDisplayBuffer.ElapsedTime == 0)
						{
							UpdateResidualPIIndex();
							outputParameters["FeedBack"].Value = (FeedBack.Recording);
							Unlock = true;
							frontend.Start();
							Unlock = false;
						}
						else
						{
							outputParameters["FeedBack"].Value = FeedBack.Continue;
							Unlock = true;
							frontend.Continue();
							Unlock = false;
						}
						if (TotalSurface.CurrentSurface != null)
                            TotalSurface.CurrentSurface.State = SegmentState.Running;
						break;
					}
				case SIScanStateMachine.StateOutputs.StartScan2:
					{
						// Starts the second scan and marks the segment Running. The averager's
						// FirstScan flag is not touched here.
						outputParameters["FeedBack"].Value = (FeedBack.Recording);
						Unlock = true;
						frontend.Start();
						Unlock = false;
						if (TotalSurface.CurrentSurface != null)
							TotalSurface.CurrentSurface.State = SegmentState.Running;
						break;
					}

				case SIScanStateMachine.StateOutputs.Stop:
					{
						Unlock = true;
						// The segment is set to None while Unlock is already raised, before the
						// frontend is stopped. The display buffers are cleared only after Unlock
						// is lowered.
						if (TotalSurface.CurrentSurface != null)
							TotalSurface.CurrentSurface.State = SegmentState.None;
						frontend.Stop();
						Unlock = false;
						fastDisplayBuffer.ResetParameters();
						slowDisplayBuffer.ResetParameters();
						instDisplayBuffer.ResetParameters();
						break;
					}

				case SIScanStateMachine.StateOutputs.Reset:
					{
						// Clears averaged data, reports Reset and puts peak weighting back to Z
						// before the frontend reset, which runs without Unlock.
						setupParameters["SIAverageDataAvailable"].ValueBoolean = false;
						outputParameters["FeedBack"].Value = (FeedBack.Reset);
						setupParameters["PeakFreqWeight"].Value = (FreqWeight.Z);
						frontend.Reset();
						if (TotalSurface.CurrentSurface != null)
							TotalSurface.CurrentSurface.State = SegmentState.None;
						break;
					}
				case SIScanStateMachine.StateOutputs.ResetStart:
					{
						// Pause, reset and start run in this order. Unlock is raised separately
						// for the pause and for the start, with the reset between them unwrapped.
						UpdateResidualPIIndex();
						outputParameters["FeedBack"].Value = (FeedBack.Start);
						Unlock = true;
						frontend.Pause();   //VS2015 prepared: ReactiveStateMachine.Simulink
						Unlock = false;
						frontend.Reset();

						Unlock = true;
						frontend.Start();
						Unlock = false;

						break;
					}
				case SIScanStateMachine.StateOutputs.ResetStartFromStored:
					{
						UpdateResidualPIIndex();
						// Unlike ResetStart, this case marks averaged data as available and resets
						// without pausing first.
						setupParameters["SIAverageDataAvailable"].ValueBoolean = true;
						outputParameters["FeedBack"].Value = (FeedBack.Start);

						frontend.Reset();
						Unlock = true;
						frontend.Start();
						Unlock = false;
						break;
					}
				case SIScanStateMachine.StateOutputs.BackErase:
					{
						// After the back-erase, ElapsedTime 0 means nothing is left, so averaged
						// data is marked unavailable and the segment cleared to None. Otherwise
						// the segment stays Paused.
						outputParameters["FeedBack"].Value = (FeedBack.BackEraseSI);
						frontend.BackErase();
						if (slowDisplayBuffer.ElapsedTime == 0)
						{
							setupParameters["SIAverageDataAvailable"].ValueBoolean = false;

							if (TotalSurface.CurrentSurface != null)
								TotalSurface.CurrentSurface.State = SegmentState.None;
						}
						else
						{
							if (TotalSurface.CurrentSurface != null)
								TotalSurface.CurrentSurface.State = SegmentState.Paused;
						}
						break;
					}
				case SIScanStateMachine.StateOutputs.PauseBackErase:
					{
						// Same decision as BackErase, but the frontend is paused under Unlock
						// before erasing.
						outputParameters["FeedBack"].Value = FeedBack.PauseBackErase;
						Unlock = true;
						frontend.Pause();   //VS2015 prepared: ReactiveStateMachine.Simulink
						Unlock = false;
						frontend.BackErase();
						if (slowDisplayBuffer.ElapsedTime == 0)
						{
							setupParameters["SIAverageDataAvailable"].ValueBoolean = false;

							if (TotalSurface.CurrentSurface != null)
								TotalSurface.CurrentSurface.State = SegmentState.None;
						}
						else
						{
							if (TotalSurface.CurrentSurface != null)
								TotalSurface.CurrentSurface.State = SegmentState.Paused;
						}
						break;
					}
				case SIScanStateMachine.StateOutputs.PresetPause:
					{
						outputParameters["FeedBack"].Value = FeedBack.PresetPause;
						// PresetPause and PresetPause2 differ only in FirstScan, and neither
						// issues a frontend command.
						siScanAverager.FirstScan=true;
						if (TotalSurface.CurrentSurface != null)
							TotalSurface.CurrentSurface.State = SegmentState.Paused;
						break;
					}
				case SIScanStateMachine.StateOutputs.PresetPause2:
					{
						outputParameters["FeedBack"].Value = FeedBack.PresetPause;
						siScanAverager.FirstScan=false;
						if (TotalSurface.CurrentSurface != null)
							TotalSurface.CurrentSurface.State = SegmentState.Paused;
						break;
					}
				case SIScanStateMachine.StateOutputs.PresetTimeReachedStore:
					{
						// Saving runs on its own thread, so this handler returns and publishes the
						// state without waiting for the save.
						StartThreadStore();
						break;
					}
				case SIScanStateMachine.StateOutputs.BufferOverrunInFrontend:
					{
						// Only the feedback changes on an overrun; the frontend gets no command
						// from this case.
						outputParameters["FeedBack"].Value = FeedBack.Pause;
						break;
					}
				case SIScanStateMachine.StateOutputs.StoreMeasFromPaused: // Not relevant for SI
					{
						// Clears averaged-data availability and reports Store, without touching
						// the frontend.
						setupParameters["SIAverageDataAvailable"].ValueBoolean = false;
						outputParameters["FeedBack"].Value = FeedBack.Store;
						break;
					}
				case SIScanStateMachine.StateOutputs.DiskRemovedFromStored:
				case SIScanStateMachine.StateOutputs.DiskRemovedFromPaused:
					{
						// Both disk-removed outputs share one reset, issued under Unlock.
						Unlock = true;
						frontend.Reset();
						Unlock = false;
						break;
					}
				case SIScanStateMachine.StateOutputs.DiskRemovedFromRunning:
					{
						// From running, the frontend is paused before the reset, inside the same
						// Unlock window.
						Unlock = true;
						frontend.Pause();   //VS2015 prepared: ReactiveStateMachine.Simulink
						frontend.Reset();
						Unlock = false;
						break;
					}
				case SIScanStateMachine.StateOutputs.Autorange:
					{
						// Both input gains are forced to 30, the value
						// RangeSettingAfterChangeHandler uses for RangeSetting.Low. The frontend
						// is paused only if not already paused, then started, and the autoranger
						// is flagged last so it sees the running frontend.
						setupParameters["SIAverageDataAvailable"].ValueBoolean = false;
						TChannels[] inputChannels = { TChannels.Ch1, TChannels.Ch2 };
						foreach (TChannels channel in inputChannels)
						{
							frontend.Settings.SetInputgain(channel, 30);
						}
						Unlock = true;
						if (!frontend.IsPaused)
						{
							frontend.Pause();   //VS2015 prepared: ReactiveStateMachine.Simulink
						}
						frontend.Start();
						Unlock = false;
						siAutoranger.StartAutorange = true;
						break;
					}
				case SIScanStateMachine.StateOutputs.AutorangeDone:
					{
						// The pause, reset and range read-back happen later on another thread in
						// DoPauseReset, which publishes the state again when it finishes.
						ThreadFrontendPauseReset(); // Thread manager change
						break;
					}
				case SIScanStateMachine.StateOutputs.PresetTimeReached:
					{
						break;
					}
				default:
					throw new Exception("Unknown output from measurement state machine:" + e.ToString());
			}
			// Runs after every handled case, including those that issue no frontend command.
			outputParameters["MeasurementMachine"].SetValue(stateMachine.CurrentState);
		}

		/// <summary>
		/// Transition handler for the temporal-variability machine. TVShortAvgTime is enabled on
		/// every output, and only the four cases that start recording disable it again.
		/// </summary>
		protected void UpdateStateTempVar(object o, SIStateMachine.TransitionArgsBase args)
		{
			setupParameters["TVShortAvgTime"].Enabled = true;

			SITempVarStateMachine.StateOutputs e = ((SITempVarStateMachine.TransitionArgs)args).stateOutputs;
			switch (e)
			{
				case SITempVarStateMachine.StateOutputs.NoFunction:
					{
						outputParameters["FeedBack"].Value = default(FeedBack);
						break;
					}
				case SITempVarStateMachine.StateOutputs.Start:
					{
						Unlock = true;
						frontend.Pause();   //VS2015 prepared: ReactiveStateMachine.Simulink
						Unlock = false;

						frontend.Reset();
						// TempVarInputs depends on the bool returned by LoadTemporalVariability:
						// true gives reset, false gives start.
						if (((SIModel)templateModel).LoadTemporalVariability())
						{
							setupParameters["TempVarInputs"].Value = TVinputs.reset;
						}
						else
						{
							setupParameters["TempVarInputs"].Value = TVinputs.start;
						}
						break;
					}
				case SITempVarStateMachine.StateOutputs.Pause:
					{
						Unlock = true;
						frontend.Pause();   //VS2015 prepared: ReactiveStateMachine.Simulink
						Unlock = false;
						break;
					}
				case SITempVarStateMachine.StateOutputs.StartAfterInternalCalib:
					{
						setupParameters["TVShortAvgTime"].Enabled = false;
						outputParameters["FeedBack"].Value = FeedBack.Recording;
						UpdateResidualPIIndex();
						Unlock = true;
						frontend.Start();
						Unlock = false;
						setupParameters["TempVarInputs"].Value = TVinputs.start;
						break;
					}
				case SITempVarStateMachine.StateOutputs.PauseStop:
					{
						// The temporal-variability data is reloaded inside the Unlock window after
						// the stop, and its bool result is ignored.
						Unlock = true;
						frontend.Pause();   //VS2015 prepared: ReactiveStateMachine.Simulink
						frontend.Stop();
						((SIModel)templateModel).LoadTemporalVariability();
						Unlock = false;
						if (TotalSurface.CurrentSurface != null)
							TotalSurface.CurrentSurface.State = SegmentState.None;
						break;
					}
				case SITempVarStateMachine.StateOutputs.PauseStart:
					{
						setupParameters["TVShortAvgTime"].Enabled = false;
						outputParameters["FeedBack"].Value = (FeedBack.Recording);
						UpdateResidualPIIndex();
						Unlock = true;
						frontend.Start();
						Unlock = false;
						setupParameters["TempVarInputs"].Value = TVinputs.start;
						break;
					}
				case SITempVarStateMachine.StateOutputs.Stop:
					{
						// Here the reload happens after Unlock is lowered, unlike PauseStop.
						Unlock = true;
						frontend.Stop();
						Unlock = false;
						((SIModel)templateModel).LoadTemporalVariability();
						if (TotalSurface.CurrentSurface != null)
							TotalSurface.CurrentSurface.State = SegmentState.None;
						break;
					}

				case SITempVarStateMachine.StateOutputs.Reset:
					{
						// Reports Reset, restores Z weighting and sets TempVarInputs to start.
						// Unlike the scan Reset, averaged-data availability is left unchanged.
						outputParameters["FeedBack"].Value = (FeedBack.Reset);
						setupParameters["PeakFreqWeight"].Value = (FreqWeight.Z);
						frontend.Reset();

						if (TotalSurface.CurrentSurface != null)
							TotalSurface.CurrentSurface.State = SegmentState.None;
						setupParameters["TempVarInputs"].Value = TVinputs.start;
						break;
					}
				case SITempVarStateMachine.StateOutputs.ResetStart:
					{
						// Same pause, reset and start order as the scan ResetStart, with
						// TVShortAvgTime locked and TempVarInputs set to start.
						setupParameters["TVShortAvgTime"].Enabled = false;
						outputParameters["FeedBack"].Value = (FeedBack.Start);
						UpdateResidualPIIndex();
						Unlock = true;
						frontend.Pause();   //VS2015 prepared: ReactiveStateMachine.Simulink
						Unlock = false;
						frontend.Reset();
						Unlock = true;
						frontend.Start();
						Unlock = false;
						setupParameters["TempVarInputs"].Value = TVinputs.start;

						break;
					}
				case SITempVarStateMachine.StateOutputs.ResetStartFromStored:
					{
						// Resets without pausing first, then starts under Unlock.
						setupParameters["TVShortAvgTime"].Enabled = false;
						outputParameters["FeedBack"].Value = (FeedBack.Start);
						UpdateResidualPIIndex();
						frontend.Reset();
						Unlock = true;
						frontend.Start();
						Unlock = false;
						setupParameters["TempVarInputs"].Value = TVinputs.start;
						break;
					}
				case SITempVarStateMachine.StateOutputs.PresetPause:
					{
						// Only the feedback changes. No FirstScan flag or segment state is set,
						// unlike the scan variant.
						outputParameters["FeedBack"].Value = FeedBack.PresetPause;

						break;
					}
				case SITempVarStateMachine.StateOutputs.PresetTimeReachedStore:
					{
						// The store thread is started first, so TempVarInputs becomes presetTimExp
						// while the save may still be running.
						StartThreadStoreTemporalVariability();
						setupParameters["TempVarInputs"].Value = TVinputs.presetTimExp;
						break;
					}
				case SITempVarStateMachine.StateOutputs.BufferOverrunInFrontend:
					{
						outputParameters["FeedBack"].Value = FeedBack.Pause;
						break;
					}
				case SITempVarStateMachine.StateOutputs.DiskRemovedFromStored:
				case SITempVarStateMachine.StateOutputs.DiskRemovedFromPaused:
					{
						Unlock = true;
						frontend.Reset();
						Unlock = false;
						break;
					}
				case SITempVarStateMachine.StateOutputs.DiskRemovedFromRunning:
					{
						Unlock = true;
						frontend.Pause();   //VS2015 prepared: ReactiveStateMachine.Simulink
						frontend.Reset();
						Unlock = false;
						break;
					}
				case SITempVarStateMachine.StateOutputs.Autorange:
					{
						// Same gain and start sequence as the scan Autorange, but averaged-data
						// availability is not cleared.
						TChannels[] inputChannels = { TChannels.Ch1, TChannels.Ch2 };
						foreach (TChannels channel in inputChannels)
						{
							frontend.Settings.SetInputgain(channel, 30);
						}
						Unlock = true;
						if (!frontend.IsPaused)
						{
							frontend.Pause();   //VS2015 prepared: ReactiveStateMachine.Simulink
						}
						frontend.Start();
						Unlock = false;
						siAutoranger.StartAutorange = true;
						break;
					}
				case SITempVarStateMachine.StateOutputs.AutorangeDone:
					{
						ThreadFrontendPauseReset(); // Thread manager change
						break;
					}
				default:
					throw new Exception("Unknown output from measurement state machine:" + e.ToString());
			}
			outputParameters["MeasurementMachine"].SetValue(stateMachine.CurrentState);
		}

		/// <summary>
		/// Runs DoStoreTemporalVariability on a thread named "TVDoStore". The quantum is applied
		/// only after Start, once the thread exists.
		/// </summary>
		private void StartThreadStoreTemporalVariability() // Called when tempVar PresetTime reached
		{
			var thread = new PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread(DoStoreTemporalVariability);
			thread.Name = "TVDoStore";
			thread.Start();
			thread.SetThreadQuantum(0); ; // add/Resume 0-ms thread quantum on thread
		}

		/// <summary>
		/// Requires templateModel to be an SIModel; any other type throws here on the store thread.
		/// </summary>
		private void DoStoreTemporalVariability()
		{
			((SIModel)templateModel).SaveTemporalVariability();
		}

		/// <summary>
		/// Bandwidth Octaves selects the octave residual table, and any other bandwidth selects the
		/// third-octave table. The chosen table is corrected for the current spacer and written to
		/// ResidualPIIndexCPB. Both handlers call this before each start.
		/// </summary>
		public void UpdateResidualPIIndex()
		{
			if ((CpbBandwidth)setupParameters["CPBBandwidth"].Value == CpbBandwidth.Octaves)
				outputParameters["ResidualPIIndexCPB"].Value = PersistentDataMicrophonePartTransducer.CorrectionFrom6mm((short[])systemParameters["PressureResidualIntensityIndexOctaves"].Value, setupParameters["Spacer"].ValueDouble);
			else outputParameters["ResidualPIIndexCPB"].Value = PersistentDataMicrophonePartTransducer.CorrectionFrom6mm((short[])systemParameters["PressureResidualIntensityIndexThirdOctave"].Value, setupParameters["Spacer"].ValueDouble);
		}

		/// <summary>
		/// Same pattern as the store threads, but the thread is unnamed.
		/// </summary>
		private void ThreadFrontendPauseReset()
		{
			var thread = new PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread(DoPauseReset);
			thread.Start();
			thread.SetThreadQuantum(0); ; // add/Resume 0-ms thread quantum on thread
		}

		private void DoPauseReset()
		{
			// Enter and Leave bracket the whole body, including the state publish, because this
			// runs outside the transition handler.
			Enter();
			Unlock = true;
			frontend.Pause();
			frontend.Reset();
			Unlock = false;
            foreach (TChannels channel in new TChannels[] { TChannels.Ch1, TChannels.Ch2 })
            {
                UpdateFullScale(channel);
                // Gain 0 reads back as High and any other gain as Low, the reverse of the Low→30,
                // High→0 mapping in RangeSettingAfterChangeHandler. For example, if autoranging
                // leaves Ch1 at 30, Ch1 becomes Low.
                setupParameters["RangeSetting" + Model.ChannelName(channel)].Value = (frontend.Settings.GetInputgain(channel) == 0) ? RangeSetting.High : RangeSetting.Low;
            }
			outputParameters["MeasurementMachine"].SetValue(stateMachine.CurrentState);
			Leave();
		}

		/// <summary>
		/// Triggered by PresetTimeReachedStore in the scan handler.
		/// </summary>
		private void StartThreadStore() // Called when Main PresetTime reached
		{
			var thread = new PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread(DoStore);
			thread.Start();
			thread.SetThreadQuantum(0); ; // add/Resume 0-ms thread quantum on thread
		}

		/// <summary>
		/// Calls SaveProject with false on the background thread, without Enter or Leave.
		/// </summary>
		private void DoStore()
		{
			model.SaveProject(false);
		}

		/// <summary>
		/// Does nothing unless measurements are supported. The parameter list is built once, on the
		/// first call, and reused, and each parameter gets the transducer family of its channel
		/// with SI physical units.
		/// </summary>
		protected override void UpdateUnitOutputUserobject()
		{
			if (measurementsSupported)
			{
				TInput family1 = (TInput)model.GetCurrentTransducer(TChannels.Ch1).Family;
				TInput family2 = (TInput)model.GetCurrentTransducer(TChannels.Ch2).Family;
				// LCZF-Ch2 is added only when the model defines it, so single-channel models get
				// five entries instead of six.
				if (unitParameters == null)
				{
					unitParameters = new ParameterCollection(); // add if needed
					unitParameters.Add(model.SetupParameters["MaxPeakRecordingLevel"]);
					unitParameters.Add(model.SetupParameters["MaxInputLevel"]);
					unitParameters.Add(model.SetupParameters["MaxPeakRecordingLevel" + Model.ChannelName(TChannels.Ch2)]);
					unitParameters.Add(model.SetupParameters["MaxInputLevel" + Model.ChannelName(TChannels.Ch2)]);
					unitParameters.Add(model.OutputParameters["LCZF"]);
					IParameter parameter = model.OutputParameters["LCZF-Ch2"];
					if (parameter != null)
						unitParameters.Add(parameter); // only on dual-channel systems
				}
				foreach (IParameter end in unitParameters)
				{
					// now add the events
					TInput family = TInput.Microphone;
					// Names not listed keep TInput.Microphone as their family.
					switch (end.Name)
					{
						// Ch1 names take family1 and "-Ch2" names take family2.
						case "MaxPeakRecordingLevel":
						case "MaxInputLevel":
						case "LCZF":
							family = family1;
							break;
						case "MaxPeakRecordingLevel-Ch2":
						case "MaxInputLevel-Ch2":
						case "LCZF-Ch2":
							family = family2;
							break;
					}
					// A user object is created only where one is missing, then the next checks
					// fill in both new and existing objects. An existing object of another type
					// would throw at the cast.
					if (end.Unit != null && end.Unit.UserObject == null)
						end.Unit.UserObject = new UnitUserObjectForUnitConversion();
					if (end.UnitOutput != null && end.UnitOutput.UserObject == null)
						end.UnitOutput.UserObject = new UnitUserObjectForUnitConversion();
					if (end.Unit != null && end.Unit.UserObject != null)
					{
						((UnitUserObjectForUnitConversion)end.Unit.UserObject).TInput = family;
						// Unit is meant for gui-views
						((UnitUserObjectForUnitConversion)end.Unit.UserObject).PhysicalUnitType = PhysicalUnit.SI;
					}
					if (end.UnitOutput != null && end.UnitOutput.UserObject != null)
					{
						((UnitUserObjectForUnitConversion)end.UnitOutput.UserObject).TInput = family;
						// UnitOutput is meant for outputs, which are antecedents to PhysicalUnits.
						((UnitUserObjectForUnitConversion)end.UnitOutput.UserObject).PhysicalUnitType = PhysicalUnit.SI;
					}
				}
				// These are the output-side MaxInputLevel parameters, separate from the setup-side
				// ones in unitParameters, so they are configured here directly. This parameter is
				// dereferenced without a null check.
				IParameter parameter1 = model.OutputParameters["MaxInputLevel"]; // P&I
				if (parameter1.Unit != null && parameter1.Unit.UserObject == null)
					parameter1.Unit.UserObject = new UnitUserObjectForUnitConversion();
				if (parameter1.UnitOutput != null && parameter1.UnitOutput.UserObject == null)
					parameter1.UnitOutput.UserObject = new UnitUserObjectForUnitConversion();
				if (parameter1.Unit != null && parameter1.Unit.UserObject != null)
				{
					((UnitUserObjectForUnitConversion)parameter1.Unit.UserObject).TInput = family1;
					// Unit is meant for gui-views
					((UnitUserObjectForUnitConversion)parameter1.Unit.UserObject).PhysicalUnitType = PhysicalUnit.SI;
				}
				if (parameter1.UnitOutput != null && parameter1.UnitOutput.UserObject != null)
				{
					((UnitUserObjectForUnitConversion)parameter1.UnitOutput.UserObject).TInput = family1;
					// UnitOutput is meant for outputs, which are antecedents to PhysicalUnits.
					((UnitUserObjectForUnitConversion)parameter1.UnitOutput.UserObject).PhysicalUnitType = PhysicalUnit.SI;
				}
				// Same treatment for the Ch2 output level, using the Ch2 family.
				parameter1 = model.OutputParameters["MaxInputLevel" + Model.ChannelName(TChannels.Ch2)];
				if (parameter1.Unit != null && parameter1.Unit.UserObject == null)
					parameter1.Unit.UserObject = new UnitUserObjectForUnitConversion();
				if (parameter1.UnitOutput != null && parameter1.UnitOutput.UserObject == null)
					parameter1.UnitOutput.UserObject = new UnitUserObjectForUnitConversion();
				if (parameter1.Unit != null && parameter1.Unit.UserObject != null)
				{
					((UnitUserObjectForUnitConversion)parameter1.Unit.UserObject).TInput = family2;
					// Unit is meant for gui-views
					((UnitUserObjectForUnitConversion)parameter1.Unit.UserObject).PhysicalUnitType = PhysicalUnit.SI;
				}
				if (parameter1.UnitOutput != null && parameter1.UnitOutput.UserObject != null)
				{
					((UnitUserObjectForUnitConversion)parameter1.UnitOutput.UserObject).TInput = family2;
					// UnitOutput is meant for outputs, which are antecedents to PhysicalUnits.
					((UnitUserObjectForUnitConversion)parameter1.UnitOutput.UserObject).PhysicalUnitType = PhysicalUnit.SI;
				}
			}
		}

		/// <summary>
		/// Ignores senders that are not parameters. Low maps to gain 30 and anything else to 0, and
		/// the value is copied to the other channel's RangeSetting so both channels keep the same
		/// range.
		/// </summary>
		protected virtual void RangeSettingAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter par = sender as IParameter;
			if (par == null)
				return;
			TChannels channel = Model.GetChannel(par.Name);
			RangeSetting rangeSetting = (RangeSetting)par.Value;
			int inputGain = rangeSetting == RangeSetting.Low ? 30 : 0;
			// A channel other than Ch1 or Ch2 copies nothing but still reaches the handling below.
			switch (channel)
			{
				case TChannels.Ch1:
					setupParameters["RangeSetting"+Model.ChannelName(TChannels.Ch2)].Value = (RangeSetting)par.Value;
					break;
				case TChannels.Ch2:
					setupParameters["RangeSetting"+Model.ChannelName(TChannels.Ch1)].Value = (RangeSetting)par.Value;
					break;
			}
			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.Undefined:
					{
						// Frontend and averager gains are applied only in BothChannels mode with
						// measurements supported. The after-change actions and unsaved-changes
						// flag run in every Value or Undefined case.
						if ((ChannelUsed)setupParameters["ChannelUsed"].Value == ChannelUsed.BothChannels && measurementsSupported)
						{
							SetFrontendInputGain(channel, inputGain);
							siLeqAverager.RangeSetting = inputGain;
							siInstantaneous.RangeSetting = inputGain;
						}
						ActionsAfterChange();
						SetupParameterChanged(true); // sets hasUnsavedChanges to true
						break;
					}
				case ParameterChange.Enabled:
					{
						// On an Enabled change, the gain is pushed only when the parameter becomes
						// enabled; averagers and the unsaved flag are left alone.
						if (measurementsSupported)
							if ((ChannelUsed)setupParameters["ChannelUsed"].Value == ChannelUsed.BothChannels)
								if (par.Enabled)
								{
									SetFrontendInputGain(channel, inputGain);
								}
						break;
					}

			}
		}
        /// <summary>
        /// Recomputes ResidualPIIndexCPB like UpdateResidualPIIndex, but from the new spacer value
        /// carried by the parameter.
        /// </summary>
        protected virtual void SpacerAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter par = sender as IParameter;
            if (par == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    {
                        // DisplayBufferBase.Bandwidth respons to CompletedSeconds and GetCurrentAverage functions giving PressureResidualIntensityIndexXXXX significance
                        if ((CpbBandwidth)setupParameters["CPBBandwidth"].Value == CpbBandwidth.Octaves)
                            outputParameters["ResidualPIIndexCPB"].Value = PersistentDataMicrophonePartTransducer.CorrectionFrom6mm((short[])systemParameters["PressureResidualIntensityIndexOctaves"].Value, par.ValueDouble);
                        else outputParameters["ResidualPIIndexCPB"].Value = PersistentDataMicrophonePartTransducer.CorrectionFrom6mm((short[])systemParameters["PressureResidualIntensityIndexThirdOctave"].Value, par.ValueDouble);
                        // The spacer reaches the frontend settings only when measurements are
                        // supported, and the settings must be SettingsSI or the cast throws.
                        if (measurementsSupported)
                        {
                            ((SettingsSI)frontend.Settings).Spacer = par.ValueDouble;
                        }
                        // Icons, after-change actions and the unsaved flag are refreshed for every
                        // Value or Undefined change; other change parts are ignored.
                        SetGuiTransducerIcons();
                        ActionsAfterChange();
                        SetupParameterChanged(true); // sets hasUnsavedChanges to true
                        break;
                    }

            }
        }

    }
}
