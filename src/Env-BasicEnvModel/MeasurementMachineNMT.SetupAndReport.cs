/*
 * Turns setup documents that arrive through the streamer's datasource notifications into settings
 * on the NMT measurement machine. It also keeps the streamer-facing output parameters up to date.
 * IDatasourceNotification.Setup parses the XML into newSetupInfo under newSetupInfoLock and sets
 * newSetup. ApplySetup, which ThreadApplySetup can run on its own thread, copies that pending
 * setup into setupInfo while the state machine is halted. It then pushes the values into setup
 * parameters, data blocks, the sound recording block and the frontend. The other callbacks record
 * connection, time-sync and data-status information in outputParameters and m_StreamerInfo, each
 * shared field being changed under its own lock.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml;
using Microsoft.Win32;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.DebugTraces;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.Platform;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;

using NMTStreamer;
using System.Diagnostics;
using System.IO;
using System.Xml.Xsl;
using PRIROLOR.Platform.Utility.Win32;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	internal partial class MeasurementMachineNMT : MeasurementMachineBase, IDatasourceNotification, IStreamerNotification, IConnectionInfo
	{
		/// <summary>
		/// Cast to EnmNoiseTypes as the first argument of the report built in
		/// CreateEnmResourceInfoReport.
		/// </summary>
		private const int ResourceInfoReportNoiseType = 29;

		/// <summary>
		/// Copies one event level into eventData and into the matching setup parameters so the data
		/// block and the parameter view hold the same values. The index must lie within
		/// setupInfo.eventLevels.
		/// </summary>
		private void ApplyEventSetup( int index )
		{
			eventData.Setl = setupInfo.eventLevels[index].setl;
			eventData.MinDuration = setupInfo.eventLevels[index].minDuration;
			eventData.MaxDuration = setupInfo.eventLevels[index].maxDuration;
			eventData.EndDuration = setupInfo.eventLevels[index].endDuration;
			eventData.TriggerType = setupInfo.eventLevels[index].triggerType;

			setupParameters["EventTriggerLevel"].Value = setupInfo.eventLevels[index].setl;
			setupParameters["EventMinDuration"].Value = setupInfo.eventLevels[index].minDuration;
			setupParameters["EventMaxDuration"].Value = setupInfo.eventLevels[index].maxDuration;
			setupParameters["EventEndDuration"].Value = setupInfo.eventLevels[index].endDuration;
			setupParameters["EventTriggerType"].Value = setupInfo.eventLevels[index].triggerType;
		}


		/// <summary>
		/// Starts ApplySetup on a named thread of the platform's thread wrapper, so the caller does
		/// not wait for the setup to be applied. The quantum is set only after Start, so the thread
		/// may already be running by then.
		/// </summary>
		private void ThreadApplySetup()
		{
			PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread td = new PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread( ApplySetup );
			td.Name = "NMT ApplySetup";
			td.Start();
			td.SetThreadQuantum( 0 );
		}

		/// <summary>
		/// Applies the pending setup between Enter and Leave with the state machine halted. The
		/// finally block restarts the state machine and calls Leave whether the body succeeds or
		/// throws.
		/// </summary>
		private void ApplySetup()
		{
			DebugPrint.Trace( "ApplySetup: starting...");
			try
			{
				this.Enter();
				this.stateMachine.DoTransition( NMTMeasurementStateMachine.StateTransitions.Halt );
				// Server-controlled parameters are made writable for the writes below, and the
				// call near the end of the try block turns this off again.
				this.EnableServerControlledParameters( true );

				// Same lock that Setup holds while it builds newSetupInfo, so Update never sees a
				// partly parsed setup.
				lock ( newSetupInfoLock )
				{
					setupInfo.Update( newSetupInfo );
				}

				// CIC Times

				TimeSpan timeZoneBias = new TimeSpan( 0, BKTimeZone.CurrentTimeZone.Bias, 0 );
				// Marks all four CIC slots undefined first, so slots beyond noCicTimes do not keep
				// a time from an earlier setup.
				for ( int i=0; i<4/*CICTIMES*/; i++ )
					setupParameters["NMTCicTimes" + i.ToString()].Undefined = true;
				for ( int i=0; i<setupInfo.noCicTimes; i++ )
				{
					// Shifts each CIC time by the time zone bias in minutes and wraps it once into
					// 0..24 h. 23:30 with a bias of +60 gives 24:30, shown as 00:30. 00:30 with
					// -60 gives -00:30, shown as 23:30.
					TimeSpan t = setupInfo.cicTimes[i] + timeZoneBias;
					if ( t >= new TimeSpan(24, 0, 0))
						t -= new TimeSpan(24, 0, 0);
					else if ( t < new TimeSpan(0,0,0))
						t += new TimeSpan(24, 0, 0);
					setupParameters["NMTCicTimes" + i.ToString()].Value = t;
				}

				setupParameters["BroadBandFreqWeight"].Value = setupInfo.broadBandFreqWeight;
				setupParameters["PeakFreqWeight"].Value = setupInfo.peakFreqWeight;
				setupParameters["CPBBandwidth"].Value = setupInfo.cpbBandwidth;

				if ( setupInfo.microphone )
				{
					#region Find Microphone transducer

					// Two passes: i finds the first microphone of the required type, and j
					// searches from i for one that also has the required serial number. Example:
					// [type X serial 1, accelerometer, type X serial 2] with serial 2 gives i=0,
					// j=2.
					IPersistentDataTransducerCollection transducers = model.PersistentData.TransducerDatabase.Transducers;
					int i = 0;
					for ( ; i < transducers.Count; i++ )
					{
						if ( (transducers[i] is IPersistentDataMicrophoneTransducer)
							&& (((IPersistentDataMicrophoneTransducer)transducers[i]).MicrophoneType == setupInfo.microphoneType) )
						{
							break;
						}

					}
					int j;
					for ( j=i; j < transducers.Count; j++ )
					{
						if ( (transducers[j] is IPersistentDataMicrophoneTransducer)
							&& (((IPersistentDataMicrophoneTransducer)transducers[j]).MicrophoneType == setupInfo.microphoneType)
							&& (transducers[j].SerialNo == setupInfo.microphoneSerialNumber) )
						{
							break;
						}
					}
					// No serial match falls back to the first microphone of the right type. With
					// serial 3 in the example, j reaches Count and becomes 0.
					if ( (j == transducers.Count) && (i < transducers.Count) )
					{
						j = i;
					}
					// When no microphone of the type exists, TransducerId, SoundField and
					// WindScreenCorrection all keep their earlier values.
					if ( j != transducers.Count )
					{
						systemParameters["TransducerId"].Value = transducers[j].Id;
						setupParameters["SoundField"].Value = setupInfo.soundField;
						setupParameters["WindScreenCorrection"].Value = setupInfo.windscreenCorrection;
					}

					#endregion
				}
				else
				{
					#region Find Accelerometer transducer

					// Takes the first transducer of the accelerometer family, without checking
					// serial numbers. If there is none, TransducerId keeps its earlier value.
					IPersistentDataTransducerCollection transducers = model.PersistentData.TransducerDatabase.Transducers;
					int i=0;
					for ( ; i < transducers.Count; i++ )
					{
						if ( (transducers[i].Family == FamilyEnum.Accelerometer) )
						{
							break;
						}
					}
					if ( i != transducers.Count )
					{
						systemParameters["TransducerId"].Value = transducers[i].Id;
					}

					#endregion
				}

				frontend.Settings.Actuator = setupInfo.actuator;

				((NMTDisplayBuffer)slowDisplayBuffer).TimeWeighting = setupInfo.timeWeight;
				((NMTDisplayBuffer)slowDisplayBuffer).RecordingMode = setupInfo.recordingMode;

				oneMinuteData.TimeWeighting = setupInfo.timeWeight;
				oneMinuteData.IndicateCalibration = setupInfo.indicateCalibration;

				variableMinuteData.Duration = setupInfo.variableMinuteDataDuration;
				variableMinuteData.LNPercentages = setupInfo.variableMinuteDataLnPercentages;
				variableMinuteData.TimeWeighting = setupInfo.timeWeight;
				setupParameters["ShortReportDuration"].Value = setupInfo.variableMinuteDataDuration;

				oneHourData.TimeWeighting = setupInfo.timeWeight;

				setupData.SetupAvailable = true;

				eventData.TimeWeighting = setupInfo.timeWeight;

				cicData.TimeWeighting = setupInfo.timeWeight;

				// The recording mode picks which block's soundTrigger output starts recordings and
				// how long each one lasts.
				nmtSoundRecordingBlock.RecordingMode = setupInfo.recordingMode;
				if ( setupInfo.recordingMode == NMTSoundRecordingMode.EventReport )
				{
					nmtSoundRecordingBlock.Trigger = eventData.Outputs.soundTrigger;
					nmtSoundRecordingBlock.Duration = setupInfo.eventRecordingLength;
					if ( m_StreamerManager != null )
					{
						// DatastoreRetention is in seconds and is divided into whole days,
						// truncating. 172800 gives 2, and anything under 86400 gives 0.
						m_StreamerManager.SoundFileRetention = (uint)(systemParameters["DatastoreRetention"].ValueInt32 / (24 * 3600));
						m_StreamerManager.ContinuousRecordingMode(false);
					}
				}
				else if ( setupInfo.recordingMode == NMTSoundRecordingMode.ShortReport )
				{
					nmtSoundRecordingBlock.Trigger = variableMinuteData.Outputs.soundTrigger;
					nmtSoundRecordingBlock.Duration = setupInfo.shortRecordingLength;
					if ( m_StreamerManager != null )
					{
						m_StreamerManager.SoundFileRetention = (uint)(systemParameters["DatastoreRetention"].ValueInt32 / (24 * 3600));
						m_StreamerManager.ContinuousRecordingMode(false);
					}
				}
				else if ( setupInfo.recordingMode == NMTSoundRecordingMode.Continuous )
				{
					nmtSoundRecordingBlock.Trigger = continuousSoundRecordingControl.Outputs.soundTrigger;
					nmtSoundRecordingBlock.Duration = 60;	// seconds (ignored in continuous timeMode)
					if ( m_StreamerManager != null )
					{
						// Continuous recording uses a fixed retention of 3 instead of the
						// datastore value.
						m_StreamerManager.SoundFileRetention = 3;
						m_StreamerManager.ContinuousRecordingMode(true);
					}
				}
				setupParameters["NMTSoundRecordingMode"].Value = setupInfo.recordingMode;

				IParameter maxLevelParameter = setupParameters["MaxPeakRecordingLevel"];
				// Picks one of eight list entries spaced 10 apart from List[0]. With List[0]=140
				// and a level of 118, floor(2.2)=2 selects List[2]. Levels above List[0] clamp to
				// index 0 and very low levels clamp to index 7, so the list needs at least eight
				// entries.
				int ids = (int)Math.Floor( ((double)maxLevelParameter.List[0].Value - setupInfo.peakRecordingLevel) / 10 );
				ids = Math.Max( 0, ids );
				ids = Math.Min( 7, ids );
				maxLevelParameter.Value = maxLevelParameter.List[ids].Value;

				// Compressed sample rate config
				if ( setupInfo.recordingQuality == NMTSoundRecordingQuality.Listening )
				{
					// Continuous mode never reaches this branch, because Setup forces it to
					// Analysis, so continuous recording always runs at 48 kHz with AGC.
					setupParameters["SoundSampleFrequency"].Value = SoundSampleFrequency.SF8kHz;
					// Here the max level parameter is disabled. The Analysis branch below leaves
					// its Enabled state as it is.
					setupParameters["SoundRecordingAutomaticGainControl"].Value = AutomaticGainControlType.Off;
					maxLevelParameter.Enabled = false;
				}
				else
				{
					setupParameters["SoundSampleFrequency"].Value = SoundSampleFrequency.SF48kHz;
					setupParameters["SoundRecordingAutomaticGainControl"].Value = AutomaticGainControlType.On;

				}
				setupParameters["NMTSoundRecordingQuality"].Value = setupInfo.recordingQuality;

				weatherData.Duration = (short)setupInfo.weatherInterval;


				// Half-second mode gives 2 samples per second. The same rate goes to every block
				// that counts samples, so their intervals stay aligned.
				samplesPerSecond = setupInfo.halfSecond ? 2 : 1;
				oneMinuteData.SamplesPerSecond = samplesPerSecond;
				cicData.SamplesPerSecond = samplesPerSecond;
                // The frontend interval on the next line is WarningPeriodMs divided by this rate.
                // A 1000 ms period would become 500 ms in half-second mode.
                eventData.SamplesPerSecond = samplesPerSecond;
				nmtSoundRecordingBlock.SamplesPerSecond = samplesPerSecond;
				nmtLeqAverager.SamplesPerSecond = samplesPerSecond;
                nmtMax.SamplesPerSecond = samplesPerSecond;

				// Change frontend time interval
                 ((FrontendNMT)frontend).SetTimeInterval(WarningPeriodMs / samplesPerSecond);

				eventData.AllEventSpectra = setupInfo.completeEventSpectra;

				// The time zone is written only when the name resolves, the parameter exists and
				// the index really differs. An unknown name leaves the current zone in place.
				if ( setupInfo.timeZone != null )
				{
					BKTimeZone timeZone = BKTimeZone.GetTimeZoneByName( setupInfo.timeZone );
					IParameter timezoneParam = model.SystemParameters["TimeZone"];
					if ( timeZone != null && timezoneParam != null )
					{
						if ( timezoneParam.ValueInt32 != timeZone.Index )
						{
							// This operation clears current data and recalculates internal variables
							// so it should be performed before outputs are updated with setup data.
							timezoneParam.ValueInt32 = timeZone.Index;
						}
					}
				}

				// These three outputs are the ones that Setup marks undefined when it receives no
				// document.
				DataStatusClear();
				outputParameters["SetupUpdate"].Value = new DateTimeZone( DateTime.UtcNow );
				outputParameters["SetupBegin"].Value = new DateTimeZone( setupInfo.timeStart );
				outputParameters["SetupEnd"].Value = new DateTimeZone( setupInfo.timeEnd );

				// Recording is enabled only after its trigger, duration and format have all been
				// set above.
				nmtSoundRecordingBlock.Enable();

				EnableServerControlledParameters( false );
			}
			catch ( Exception ex )
			{
				// The exception is logged and rethrown. The finally block still runs, but the
				// trace and SaveTemplate below are skipped.
				DebugPrint.Trace( "ApplySetup: " + ex.ToString() );
				throw ex;
			}
			finally
			{
				this.stateMachine.DoTransition( NMTMeasurementStateMachine.StateTransitions.Start );
				Leave();
			}

			DebugPrint.Trace ( "ApplySetup: completed" );
			// Reached only after a successful apply.
			model.Commands["SaveTemplate"].Execute();
		}

		/// <summary>
		/// Values are stored as hundredths in a short, so 130.25 becomes 13025, and values above
		/// 327.67 do not fit. The null checks allow the setter to be used before the data blocks
		/// exist.
		/// </summary>
		public double FullScaleLevel
		{
			set
			{
				if ( oneMinuteData != null )
				{
					oneMinuteData.FullScaleLevel = (short)(value * 100.0);
				}
				if ( variableMinuteData != null )
				{
					variableMinuteData.FullScaleLevel = (short)(value * 100.0);
				}
			}
		}

		/// <summary>
		/// A frontend buffer overrun resets the machine and passes the given reason text.
		/// </summary>
		protected override void bufferOverrunInFrontend()
		{
			Reset( "Buffer overrun in DSP thread");
		}

		#region IStreamerNotification Members

		/// <summary>
		/// The stopwatch restarts and the connection count rises under StreamerUILock. The count is
		/// copied out so that the output parameter is written after the lock is released.
		/// </summary>
		void IStreamerNotification.OnConnect( ISendMessage sm )
		{
			int count = 0;
			IParameter param;
			lock ( m_StreamerInfo.StreamerUILock )
			{
				m_StreamerInfo.ConnectionStart.Reset();
				m_StreamerInfo.ConnectionStart.Start();

				m_StreamerInfo.ConnectionCount++;
				count = m_StreamerInfo.ConnectionCount;

				m_StreamerInfo.Connected = true;
			}

			param = this.outputParameters["ConnectionCount"];
			if ( param != null )
			{
				param.ValueInt32 = count;
			}
	
			param = this.outputParameters["ConnectionTime"];
			if ( param != null )
			{
				// The shown connection time starts again from zero for each new session.
				param.Value = TimeSpan.Zero;
			}
		}

		/// <summary>
		/// ConnectResponse is cleared, and this session's elapsed time is added to
		/// ConnectionTimeTotal, which accumulates over all sessions.
		/// </summary>
		void IStreamerNotification.OnDisconnect()
		{
			IParameter param = this.outputParameters["ConnectResponse"];
			if ( param != null )
			{
				param.Undefined = true;
			}

			lock ( m_StreamerInfo.StreamerUILock )
			{
				m_StreamerInfo.ConnectionStart.Stop();
				m_StreamerInfo.ConnectionTimeTotal += m_StreamerInfo.ConnectionStart.Elapsed;

				m_StreamerInfo.Connected = false;
			}
		}

		/// <summary>
		/// Incoming streamer messages are accepted and ignored.
		/// </summary>
		void IStreamerNotification.OnMessage( uint idEndPoint, uint idMessage, byte[] payload )
		{
		}

		#endregion

		#region IDatasourceNotification Members

		/// <summary>
		/// Only records that a sync happened and its latency, ignoring TimeBegin and Deviation. The
		/// flag stays set until it is cleared through NewTimeSynchronization.
		/// </summary>
		void IDatasourceNotification.TimeSync( long TimeBegin, long Deviation, uint Latency )
		{
			DebugPrint.Trace( "Windows Time changed by NMTStreamer", false );
			this.newTimeSynchronization = true;
			this.newTimeSynchronizationLatency = Latency;
		}

		/// <summary>
		/// Lets a reader poll the sync flag and reset it to false once it has handled the sync.
		/// </summary>
		public bool NewTimeSynchronization
		{
			get
			{
				return this.newTimeSynchronization;
			}
			set
			{
				this.newTimeSynchronization = value;
			}
		}

		public uint NewTimeSynchronizationLatency
		{
			get
			{
				return this.newTimeSynchronizationLatency;
			}
		}

		void IDatasourceNotification.ResendStatus( ResendStatus_type status )
		{
			IParameter param = this.outputParameters["ResendStatus"];
			if ( param != null )
			{
				param.SetValue( status );
			}
		}

		void IDatasourceNotification.LastCommit ()
		{
			IParameter param = this.outputParameters["LastCommit"];
			if ( param != null )
			{
				param.Value = new DateTimeZone( DateTime.UtcNow );
			}
		}

		/// <summary>
		/// timeBegin is read as UTC ticks. The value 0 means there is no next setup, and the
		/// parameter is then made undefined.
		/// </summary>
		void IDatasourceNotification.NextSetup( long timeBegin )
		{
			IParameter param = this.outputParameters["NextSetupBegin"];
			if ( param != null )
			{
				if ( timeBegin != 0 )
				{
					param.Value = new DateTimeZone( new DateTime( timeBegin, DateTimeKind.Utc ) );
				}
				else
				{
					param.Undefined = true;
				}
			}
		}

		/// <summary>
		/// Maps the ChannelUsed setup parameter to one channel. BothChannels and any other value
		/// throw NotSupportedException, which CreateEnmResourceInfoReport logs and rethrows.
		/// </summary>
		private TChannels GetUsedChannel()
		{
			TChannels usedChannel;
			switch ((ChannelUsed)model.SetupParameters["ChannelUsed"].Value)
			{
				case ChannelUsed.Channel1:
					{
						usedChannel = TChannels.Ch1;
						break;
					}

				case ChannelUsed.Channel2:
					{
						usedChannel = TChannels.Ch2;
						break;
					}

				case ChannelUsed.BothChannels:
					{
						throw new NotSupportedException();
					}

				default:
					{
						throw new NotSupportedException();
					}
			}

			return usedChannel;
		}

		// Now this function creates one structure for all channels
		protected EnmResourceInfoReport CreateEnmResourceInfoReport(Guid setupId)
		{
			// Gathers the transducer on the used channel, the frontend's sound field and
			// windscreen settings, the sensitivity, and the hardware and software versions into
			// one report. Any exception is logged and rethrown.
			try
			{
				TChannels usedChannel = this.GetUsedChannel();

				IPersistentDataTransducer currentPersistentDataTransducer = this.model.GetCurrentTransducer( usedChannel );

				MicrophoneType microphoneType = MicrophoneType.Unknown;

				// With no transducer, or one that is not a microphone, microphoneType stays
				// Unknown and the correction filter stays Uncompensated.
				if
				(
					(currentPersistentDataTransducer != null) &&
					(currentPersistentDataTransducer is IPersistentDataMicrophoneTransducer)
				)
				{
					microphoneType = ((IPersistentDataMicrophoneTransducer)currentPersistentDataTransducer).MicrophoneType;
				}

				SoundField soundField = this.frontend.Settings.GetSoundField(usedChannel);

				WindScreenCorrection windScreenCorrection = this.frontend.Settings.GetWindScreenCorrection(usedChannel);

				EnmResourceInfoReport.CorrectionFilterType correctionFilterType = EnmResourceInfoReport.CorrectionFilterType.Uncompensated;

				// Only the 4189 depends on both windscreen and sound field. Combinations not
				// listed, such as 4189 without windscreen in a diffuse field, report Uncompensated.
				if ( MicrophoneType.M4189 == microphoneType )
				{
					if ( WindScreenCorrection.NoCorrection == windScreenCorrection )
					{
						if ( SoundField.FreeField == soundField )
						{
							correctionFilterType = EnmResourceInfoReport.CorrectionFilterType.Uncompensated;
						}
					}
					else if ( WindScreenCorrection.UA0237 == windScreenCorrection ||
							  WindScreenCorrection.UA1650 == windScreenCorrection )
					{
						if ( SoundField.FreeField == soundField )
						{
							correctionFilterType = EnmResourceInfoReport.CorrectionFilterType.Type4189_Frontal_Windscreen_UA_0237;
						}
						else if ( SoundField.DifuseField == soundField )
						{
							correctionFilterType = EnmResourceInfoReport.CorrectionFilterType.Type4189_Random_Windscreen_UA_0237;
						}
					}
				}
				else if ( MicrophoneType.M4950 == microphoneType )
				{
					// For the 4950, both sound fields end as Uncompensated, the same as the
					// starting value.
					if ( SoundField.FreeField == soundField )
					{
						correctionFilterType = EnmResourceInfoReport.CorrectionFilterType.Uncompensated;
					}
					else if ( SoundField.DifuseField == soundField )
					{
						correctionFilterType = EnmResourceInfoReport.CorrectionFilterType.Uncompensated;
					}
				}

				EnmResourceInfoReport.TransducerInputType transducerInputType = EnmResourceInfoReport.TransducerInputType.Unspecified;

				string strChannelName = PRIROLOR.BasicEnv.Application.Model.ChannelName( usedChannel );

				InputEnum input = (InputEnum)this.model.SetupParameters["Input" + strChannelName].Value;

				// The switch has only a default case, so transducerInputType is always Unspecified
				// whatever the input parameter holds.
				switch ( input )
				{
					default:
					{
						transducerInputType = EnmResourceInfoReport.TransducerInputType.Unspecified;
						break;
					}
				}

				EnmResourceInfoReport.TransducerType selectedTransducerType = EnmResourceInfoReport.TransducerType.Unknown;

				FamilyEnum family = ( currentPersistentDataTransducer != null ) ? currentPersistentDataTransducer.Family : default( FamilyEnum );

				// A missing transducer gives Unknown. The family switch then maps only microphones
				// and accelerometers, and every other family gives Unknown.
				if ( currentPersistentDataTransducer == null )
				{
					selectedTransducerType = EnmResourceInfoReport.TransducerType.Unknown;
				}
				else
				{
					switch ( family )
					{
						case FamilyEnum.Microphone:
						{
							selectedTransducerType = EnmResourceInfoReport.TransducerType.Microphone;
							break;
						}
						case FamilyEnum.Accelerometer:
						{
							selectedTransducerType = EnmResourceInfoReport.TransducerType.Accelerometer;
							break;
						}

						default:
						{
							selectedTransducerType = EnmResourceInfoReport.TransducerType.Unknown;
							break;
						}
					}
				}

				// Only the major and minor hardware numbers are sent, and the report's last two
				// hardware fields are zero.
				ushort hardwarMajorVersion = (ushort)this.model.PersistentData.SystemInfo.HardwareVersion.MajorVersion;
				ushort hardwarMinorVersion = (ushort)this.model.PersistentData.SystemInfo.HardwareVersion.MinorVersion;

				// The channel's sensitivity is scaled by 1000, so 0.05 becomes 50.
				float sensitivity = 1000.0f * this.model.SetupParameters["Sensitivity" + strChannelName].ValueSingle;

				VersionInfo vi = new VersionInfo();
				// Software version fields are passed in the order Major, Minor, Revision, Build.
				EnmResourceInfoReport enmResourceInfoReport = new EnmResourceInfoReport(
					(EnmNoiseTypes)ResourceInfoReportNoiseType,
					DateTime.UtcNow.Ticks,
					setupId ,
					new ushort[4] { hardwarMajorVersion, hardwarMinorVersion, 0, 0},
					new ushort [4] { (ushort)vi.GetVersion.Major, (ushort)vi.GetVersion.Minor, (ushort)vi.GetVersion.Revision, (ushort)vi.GetVersion.Build},
					selectedTransducerType,
					transducerInputType,
					correctionFilterType,
					sensitivity,
					this.m_weatherStationType,
					m_gpsType
				);

				return enmResourceInfoReport;
			}
			catch (Exception ex)
			{
				PRIROLOR.Platform.Utility.Win32.Kernel.NKDbgPrintfW( "CreateEnmResourceInfoReport: " + ex.ToString() + "\r\n" );
				throw ex;
			}
		}

		/// <summary>
		/// A null document means no setup. It optionally pushes a resource report and clears the
		/// setup outputs. Otherwise the XML is parsed into newSetupInfo and newSetup is set, and
		/// the values are applied only later by ApplySetup.
		/// </summary>
		void IDatasourceNotification.Setup( Guid setupId, long timeBegin, long timeEnd, byte[] document, bool ForceResourceInfoReport )
		{
			try
			{
				// Set on every call, with or without a document.
				this.m_IsSetupNotified = true;
				if ( document == null )
				{
					if ( ForceResourceInfoReport )
					{
						this.PushEnmResourceInfoReport();
					}
					outputParameters["SetupUpdate"].Undefined = true;
					outputParameters["SetupBegin"].Undefined = true;
					outputParameters["SetupEnd"].Undefined = true;
				}
				else
				{
					// Both setup ids are updated together under the report lock, so readers see
					// them change at the same time.
					lock ( m_StreamerInfo.LastEnmResourceInfoReportLock )
					{
						m_StreamerInfo.CurrentSetupId = setupId;
						m_StreamerInfo.ResourceInfoReportSetupId = setupId;
					}

					XmlDocument setupDocument;
					using ( MemoryStream rdr = new MemoryStream( document.Length ) )
					{
						rdr.Write( document, 0, document.Length );
						rdr.Position = 0;
						setupDocument = new XmlDocument();
						// With no resolver, the parser does not fetch any external DTDs or
						// entities named in the document.
						setupDocument.XmlResolver = null;
						setupDocument.Load( rdr );
					}

					// Only the children of the first TerminalSetup element are parsed. Without
					// one, Item(0) returns null and the ChildNodes access throws, which is logged
					// and rethrown below.
					XmlNodeList nodeList = setupDocument.GetElementsByTagName( "TerminalSetup" );
					XmlNodeList setupNodes = nodeList.Item( 0 ).ChildNodes;

					lock ( newSetupInfoLock )
					{
						newSetupInfo = new SetupInfo();

						// Passed by ref so ParseSetupNode can carry this counter from one node to
						// the next.
						int eventIndex = 0;
						foreach ( XmlNode n in setupNodes )
						{
							newSetupInfo.ParseSetupNode( n, ref eventIndex );						
						}

						// Mapping from backward compatible frequency weight combination parameters (setupInfo) to new NMT frequency weight parameter (setupParameters)

						if ( NMTSoundRecordingMode.Continuous == newSetupInfo.recordingMode )
						{
							// Ignore this parameter and assume uncompressed PCM sample stream for correct handling of continuous samples saved
							// and transmission of batch witout any time gaps in between
							newSetupInfo.recordingQuality = NMTSoundRecordingQuality.Analysis;
						}
						// -1 means no second weighting was given, so broadBandFreqWeight keeps
						// whatever parsing set. A pair is mapped regardless of order. C with Z
						// gives CZ, and Z with C also gives CZ. A first weighting outside these
						// four cases changes nothing.
						if ( (int)newSetupInfo.freqWeight2 != -1 )
						{
							switch ( (FreqWeight)newSetupInfo.freqWeight )
							{
								case FreqWeight.A:
									if ( newSetupInfo.freqWeight2 == FreqWeight.Z )
										newSetupInfo.broadBandFreqWeight = BroadBandFreqWeight.AZ;
									else
										newSetupInfo.broadBandFreqWeight = BroadBandFreqWeight.AC;
									break;
								case FreqWeight.B:
									if ( newSetupInfo.freqWeight2 == FreqWeight.Z )
										newSetupInfo.broadBandFreqWeight = BroadBandFreqWeight.BZ;
									else
										newSetupInfo.broadBandFreqWeight = BroadBandFreqWeight.BC;
									break;
								case FreqWeight.C:
									if ( newSetupInfo.freqWeight2 == FreqWeight.A )
										newSetupInfo.broadBandFreqWeight = BroadBandFreqWeight.AC;
									else
										newSetupInfo.broadBandFreqWeight = BroadBandFreqWeight.CZ;
									break;
								case FreqWeight.Z:
									if ( newSetupInfo.freqWeight2 == FreqWeight.A )
										newSetupInfo.broadBandFreqWeight = BroadBandFreqWeight.AZ;
									else
										newSetupInfo.broadBandFreqWeight = BroadBandFreqWeight.CZ;
									break;
							}
						}

						// Both times are taken as UTC ticks.
						newSetupInfo.timeStart = new DateTimeZone( new DateTime( timeBegin, DateTimeKind.Utc ) );
						newSetupInfo.timeEnd = new DateTimeZone( new DateTime( timeEnd, DateTimeKind.Utc ) );
					}

					// Set only after newSetupInfo is complete and the lock is released.
					newSetup = true;
				}
			}
			catch ( Exception ex )
			{
				PRIROLOR.Platform.Utility.Win32.Kernel.NKDbgPrintfW( "IDatasourceNotification.Setup: " + ex.ToString() + "\r\n" );
				if ( ex.InnerException != null )
				{
					PRIROLOR.Platform.Utility.Win32.Kernel.NKDbgPrintfW( "IDatasourceNotification.Setup:" + ex.InnerException.ToString() + "\r\n" );
				}
				throw ex;
			}
		}


		void IDatasourceNotification.DatastoreActivity( DatastoreActivity_type state, int count, int max )
		{
		}

		/// <summary>
		/// Updates a counter string of the form "[*]committed/saved", where "-" counts as zero and
		/// a leading * marks the send flag. "*3/-" with committed 2, saved 1 and send false becomes
		/// "5/1". Undefined parameters and strings without exactly two parts stay unchanged, and
		/// parse errors are swallowed.
		/// </summary>
		void IDatasourceNotification.DataStatus( EnmNoiseTypes type, int committed, int saved, bool send )
		{
			try
			{
				IParameter param = outputParameters[NMTDataStatusTypeHelper.ToDataStatusType(type).ToString()];
				if ( param == null )
					return;

				// Do not update, if undefined
				if ( param.Undefined )
					return;

				// Parse old value
				string oldValue = param.ValueString;
				string oldclean = oldValue.TrimStart( '*' );
				string[] oldvals = oldclean.Split( '/' );
				if ( oldvals.Length != 2 )
					return;

				int committedCount = 0;
				if ( oldvals[0] != "-" )
				{
					committedCount = int.Parse( oldvals[0] );
				}
				committedCount += committed;

				int savedCount = 0;
				if ( oldvals[1] != "-" )
				{
					savedCount = int.Parse( oldvals[1] );
				}
				savedCount += saved;

				param.ValueString = (send?"*":"") + committedCount.ToString() + "/" + savedCount.ToString();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Sound recording can be switched on or off directly from the datasource, outside
		/// ApplySetup.
		/// </summary>
		void IDatasourceNotification.EnableSoundRecording( bool bEnable )
		{
			if ( bEnable )
			{
				nmtSoundRecordingBlock.Enable();
			}
			else
			{
				nmtSoundRecordingBlock.Disable();
			}
		}

		#endregion

		#region IConnectionInfo Members

		/// <summary>
		/// Until the response contains "200 OK", a spinner character chosen by the attempt count is
		/// appended. Attempt 5 adds " /".
		/// </summary>
		void IConnectionInfo.HttpResponse( uint attempts, string response )
		{
			IParameter param = this.outputParameters["ConnectResponse"];
			string inProgress = InProgressIndicator( attempts );
			if ( param != null )
			{
				param.ValueString = response.Contains("200 OK") ? response : response + inProgress;
			}
		}

		/// <summary>
		/// The counts are stored as int, so values above int.MaxValue become negative.
		/// MessageIOChange is set under the same lock so a reader can tell that new counts are
		/// there.
		/// </summary>
		void IConnectionInfo.MessageCountIO( uint MessagesIn, uint MessagesOut )
		{
			lock (m_StreamerInfo.MessageIOLock)
			{
				m_StreamerInfo.MessagesIn = (int)MessagesIn;
				m_StreamerInfo.MessagesOut = (int)MessagesOut;
				m_StreamerInfo.MessageIOChange = true;
			}
		}

		/// <summary>
		/// A round trip of 42 is shown as "42ms".
		/// </summary>
		void IConnectionInfo.KeepAliveRoundTrip( int Time_ms )
		{
			IParameter param = this.outputParameters["RoundTrip"];
			if ( param != null )
			{
				param.ValueString = Time_ms.ToString() + "ms";
			}
		}

		/// <summary>
		/// attempts % 4 cycles through |, /, -, \ on successive attempts. The default case cannot
		/// be reached.
		/// </summary>
		private string InProgressIndicator( uint attempts )
		{
			string result;
			switch ( attempts % 4 )
			{
				case 0:
					result = " |";
					break;
				case 1:
					result = " /";
					break;
				case 2:
					result = " -";
					break;
				case 3:
					result = " \\";
					break;
				default:
					result = "";
					break;
			}
			return result;
		}
		#endregion

	}
}
