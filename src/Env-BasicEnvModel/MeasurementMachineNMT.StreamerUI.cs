/*
 * Connects the NMT measurement machine's streamer to the output parameters shown in the GUI. A
 * background loop in OnUpdateStreamerUI sleeps two seconds before each pass. On each pass it
 * copies connection and message counters out of the shared StreamerInfo under its locks, publishes
 * them, and pushes a pending resource info report to NoiseAcquisition once its stopwatch passes 15
 * seconds. Disk service requests run as asynchronous pairs: PauseStreamer and ResumeStreamer start
 * the streamer operation, and StreamerPausedCallBack and StreamerResumedCallBack turn the result
 * into ServiceState, the 0x4 bit of NMTStatus and a localized ServiceMessage. Socket errors during
 * connection attempts are written to ConnectResponse, DataStatusClear resets the data status
 * outputs, and Dispose stops the helpers and closes the streamer.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Reflection;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.DebugTraces;
using PRIROLOR.Platform.Utility;
using NMTStreamer;
using Timer = System.Timers.Timer;
using System.Timers;
using Microsoft.Win32;
using String = System.String;
using BKThread = PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// NMT (Noise Monitoring Terminal) specific measurement machine
    /// </summary>
    internal partial class MeasurementMachineNMT : MeasurementMachineBase, IDatasourceNotification, IStreamerNotification, IConnectionInfo
    {
        /// <summary>
        /// Holds the state shared between the streamer notification handlers and the UI update
        /// loop. The volatile flags are read without a lock. The counters, connection times and
        /// pending resource report are read in OnUpdateStreamerUI under StreamerUILock,
        /// MessageIOLock or LastEnmResourceInfoReportLock, so writers need to take the same lock
        /// for the reader to see a consistent set.
        /// </summary>
        private class StreamerInfo
        {
            /// <summary>
            /// Tested by OnUpdateStreamerUI before it copies MessagesIn and MessagesOut; while it
            /// is false the message count outputs are left as they are.
            /// </summary>
            public volatile bool MessageIOChange;

            public object MessageIOLock;

            public int MessagesOut;
            public int MessagesIn;

            public int ConnectionCount;
            /// <summary>
            /// Time of connections that have already ended; the loop adds ConnectionStart.Elapsed
            /// to it only while Connected is true.
            /// </summary>
            public TimeSpan ConnectionTimeTotal;

            public volatile bool Connected;

            /// <summary>
            /// Its elapsed time is the denominator of ConnectionTimePercentage.
            /// </summary>
            public Stopwatch StreamerStart;
            public Stopwatch ConnectionStart;

            public BKThread StreamerUIThread;
            /// <summary>
            /// Ends the OnUpdateStreamerUI loop after its current pass; volatile so the loop sees a
            /// write made on another thread.
            /// </summary>
            public volatile bool StreamerUIThreadStop;
            public object StreamerUILock;

            public string GuiGeneralYes;
            public string GuiGeneralNo;
            public string GuiGeneralPaused;

            public StreamerInfo()
            {
                StreamerStart = new Stopwatch();
                ConnectionStart = new Stopwatch();
                MessageIOLock = new object();
                MessagesIn = 0;
                MessagesOut = 0;
                MessageIOChange = false;
                Connected = false;
                StreamerUILock = new object();
                ConnectionTimeTotal = TimeSpan.Zero;
                StreamerUIThreadStop = false;
                StreamerUIThread = null;
                // Field initializers run before the constructor body, so this assignment replaces
                // the null given at the field declaration and the lock object exists before
                // OnUpdateStreamerUI locks on it.
                LastEnmResourceInfoReportLock = new object();
                LastEnmResourceInfoReport = null;
                CurrentSetupId = new Guid();
                ResourceInfoReportSetupId = new Guid();
                ResourceInfoReportChange = new Stopwatch();
            }
            public object LastEnmResourceInfoReportLock = null;
            /// <summary>
            /// Report waiting to be pushed; OnUpdateStreamerUI sends it to NoiseAcquisition and
            /// then sets it back to null.
            /// </summary>
            public EnmResourceInfoReport LastEnmResourceInfoReport = null;
            /// <summary>
            /// Compared with 15000 ms by OnUpdateStreamerUI to decide when the pending report is
            /// pushed; after a push it is stopped, not reset.
            /// </summary>
            public Stopwatch ResourceInfoReportChange;
            public Guid CurrentSetupId;
            /// <summary>
            /// Copied into the report's MeasurementSetupId just before the push, then set to
            /// Guid.Empty.
            /// </summary>
            public Guid ResourceInfoReportSetupId;
        }

        #region IConnectionInfo Members

        /// <summary>
        /// Notification of exceptions from streamer on attempts to connect to server
        /// </summary>
        /// <param name="attempts">Number of attempts</param>
        /// <param name="ErrorCode">Windows socket error code</param>
        void IConnectionInfo.WindowsSocket2ErrorCode(uint attempts, int ErrorCode)
        {            
            //GUI may not have loaded yet
            if (model.Localization == null)
                return;

            //No error
            if (ErrorCode == 0)
                return;

            //Indicate that communication is in progress - note than we dont actually know 100% that its going to connect.
            IParameter tmp = outputParameters["ConnectResponse"];

            // If there is no ConnectResponse output, the notification does nothing.
            if (tmp != null)
            {                
                // Computed once from the attempt count and appended to every message in the
                // switch.
                string indicator = InProgressIndicator(attempts);

                switch (ErrorCode)
                {
                    //WSAENETDOWN
                    case 10050:
                        tmp.ValueString = model.Localization.GetString("GUI.Upgrade.SocketError_NetworkIsDown") + indicator;
                        break;

                    //WSAENETUNREACH
                    case 10051:                    
                        tmp.ValueString = model.Localization.GetString("GUI.Upgrade.SocketError_NetworkUnreachable") + indicator;
                        break;

                    //WSAETIMEDOUT
                    case 10060:
                        tmp.ValueString = model.Localization.GetString("GUI.Upgrade.SocketError_ConnectionTimedOut") + indicator;
                        break;

                    //WSAECONNREFUSED
                    case 10061:                    
                        tmp.ValueString = model.Localization.GetString("GUI.Upgrade.SocketError_ConnectionRefused") + indicator;
                        break;

                    //WSAEHOSTUNREACH
                    case 10065:
                        tmp.ValueString = model.Localization.GetString("GUI.Upgrade.SocketError_NoRouteToHost") + indicator;
                        break;

                    //WSAHOST_NOT_FOUND
                    case 11001:                    
                        tmp.ValueString = model.Localization.GetString("GUI.Upgrade.SocketError_HostNotFound") + indicator;
                        break;

                    // Codes without their own text are shown through the
                    // GUI.ConnectResponseErrorCode format string, with the decimal error code as
                    // format argument 0.
                    default:                                
                        tmp.ValueString = string.Format(model.Localization.GetString("GUI.ConnectResponseErrorCode"),ErrorCode.ToString()) + indicator;
                        break;
                }                
            }
        }        

        #endregion

        /// <summary>
        /// Resets data status counters
        /// </summary>
        public void DataStatusClear()
        {
            // Only for NMT            
            if (m_StreamerManager == null) return;

            //Get the current time
            DateTime time = DateTime.UtcNow;

            //Createa daretime zone parameter
            IParameter clearTime = outputParameters["NMTDataStatusClearTime"];

            // Without the clear time output nothing is reset.
            if (clearTime == null) return;

            // The same UTC instant is stored here and later passed as ticks to the upload status
            // queries, so both refer to one clear time.
            clearTime.Value = new DateTimeZone(time);

            //Loop through all DataStatus parameters, to set the as undefined
            FieldInfo[] dataStatusTypeItems = typeof(NMTDataStatusType).GetFields(BindingFlags.Static | BindingFlags.Public);
            // GetFields with Public and Static returns the enum's members by reflection. Each
            // member name other than Unknown is used as the key of an output parameter.
            for (int i = 0; i < dataStatusTypeItems.Length; i++)
            {
                if (dataStatusTypeItems[i].Name!="Unknown")
                {
                    IParameter p = outputParameters[dataStatusTypeItems[i].Name];

                    // A member without a matching output ends the whole method, so the later
                    // members and the sound file pass below are not processed.
                    if (p == null) return;

                    // The sound file pass below tests this Undefined flag before writing its
                    // marker.
                    p.Undefined = true;
                }
            }

            //Update outputs for soundfiles 
            foreach (NMTStreamer.EnmNoiseTypes e in NMTStreamer.EnmReportBase.AllTypes)
            {
                // Each noise type is mapped to its data status member, whose name is the same
                // output key used in the loop above.
                var par = outputParameters[NMTDataStatusTypeHelper.ToDataStatusType(e).ToString()];

                if (par != null)
                {
                    // The result of GetMeasurementStatus is stored in upload and the result of
                    // GetUploadStatus in status; both queries use the clear time.
                    bool upload = m_StreamerManager.MeasurementUploadStatus.GetMeasurementStatus(time.Ticks,e);
                    bool status = m_StreamerManager.MeasurementUploadStatus.GetUploadStatus(time.Ticks,e);

                    // Only outputs cleared above are written. When both queries return true the
                    // text is *-/-, when only GetMeasurementStatus does it is -/-, and otherwise
                    // the output stays undefined.
                    if (par.Undefined)
                    {
                        if (upload && status)
                            par.ValueString= "*-/-";
                        else if (upload)
                            par.ValueString = "-/-";                       
                    }
                }
            }
        }

        /// <summary>
        /// Exposes the slow display buffer that Dispose releases.
        /// </summary>
        public DisplayBufferBase SlowDisplayBuffer
        {
            get { return slowDisplayBuffer; }
        }


        /// <summary>
        /// Updates number of connections and connection time
        /// </summary>
        private void OnUpdateStreamerUI()
        {
            // Clearing the stop flag at entry lets the loop run again after an earlier stop. The
            // loop ends when another thread sets the flag or when there are no output parameters.
            m_StreamerInfo.StreamerUIThreadStop = false;

            while (m_StreamerInfo.StreamerUIThreadStop==false)
            {
                //Wait for a while
                BKThread.Sleep(2000);

                // An empty output parameter set ends the thread.
                if (outputParameters.Count==0)
                    return;

                //Update streamer statistics
                int connctionCount = 0;
                // Stays zero unless Connected is true, so after a disconnect the current
                // connection time shows zero.
                TimeSpan connectionTimeCurrent = TimeSpan.Zero;
                TimeSpan connectionTimeTotal;
                TimeSpan utcTotalTime;
                // All values are copied under the lock so that the current time, the total and the
                // streamer time come from one moment; the outputs are written outside the lock.
                lock (m_StreamerInfo.StreamerUILock)
                {                                        
                    if (m_StreamerInfo.Connected)              
                        connectionTimeCurrent = m_StreamerInfo.ConnectionStart.Elapsed;

                    connectionTimeTotal = m_StreamerInfo.ConnectionTimeTotal + connectionTimeCurrent;
                    utcTotalTime = m_StreamerInfo.StreamerStart.Elapsed;
                    connctionCount = m_StreamerInfo.ConnectionCount;
                }

                //Send number of connections
                outputParameters["ConnectionCount"].ValueInt32 = connctionCount;

                //Send current connection time
                outputParameters["ConnectionTime"].Value = connectionTimeCurrent;

                //Send connected part of the total streamer time
                double connectionRatio = connectionTimeTotal.TotalSeconds / utcTotalTime.TotalSeconds;
                // Example: 30 minutes of ended connections plus 10 minutes of the current one,
                // over 80 minutes since StreamerStart, gives 0.5, shown as 50%. Math.Round rounds
                // halves to even, so 62.5 shows as 62%.
                outputParameters["ConnectionTimePercentage"].ValueString = Math.Round(100d * connectionRatio).ToString() + "%";
                
                //Update message statistics
                if (m_StreamerInfo.MessageIOChange)
                {
                    // Message counts are published only when MessageIOChange is set.
                    int messageCountIn = 0;
                    int messageCountOut = 0;
                    // Both counts are read under MessageIOLock so that the incoming and outgoing
                    // values belong to the same update.
                    lock (m_StreamerInfo.MessageIOLock)
                    {
                        messageCountIn = m_StreamerInfo.MessagesIn;
                        messageCountOut = m_StreamerInfo.MessagesOut;
                    }

                    outputParameters["IncomingMessageCount"].ValueInt32 = messageCountIn;
                    outputParameters["OutgoingMessageCount"].ValueInt32 = messageCountOut;
                }

                // The report is pushed only when one is stored and its stopwatch shows more than
                // 15000 ms. For example, a report whose stopwatch reads 16 s is sent on this pass,
                // while one at 14 s waits at least one more two second pass.
                lock (m_StreamerInfo.LastEnmResourceInfoReportLock)
                {
                    if (m_StreamerInfo.LastEnmResourceInfoReport != null)
                    {
                        if (m_StreamerInfo.ResourceInfoReportChange.ElapsedMilliseconds > 15000)
                        {   
                            // The setup id is stamped on the report when it is pushed, not when it
                            // was stored.
                            m_StreamerInfo.LastEnmResourceInfoReport.MeasurementSetupId = m_StreamerInfo.ResourceInfoReportSetupId;
                            // Without a NoiseAcquisition the report is still cleared below, so it
                            // is dropped.
                            if (NoiseAcquisition != null)
                            {
                                NoiseAcquisition.PushData(m_StreamerInfo.LastEnmResourceInfoReport);
                            }

                            //Reset report
                            m_StreamerInfo.LastEnmResourceInfoReport = null;
                            // Stop keeps the elapsed value; the stopwatch is not reset here.
                            m_StreamerInfo.ResourceInfoReportChange.Stop();
                            m_StreamerInfo.ResourceInfoReportSetupId = Guid.Empty;
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Starts an asynchronous pause of the streamer's disk use. The outputs set here are
        /// provisional, and StreamerPausedCallBack sets the final state from the result.
        /// </summary>
        public void        PauseStreamer()
        {
            if (m_StreamerManager != null)
            {
                // ServiceState already shows Paused while the pause request is still running.
                outputParameters["ServiceState"].Value = NMTServiceStates.Paused;
                // Bit 0x4 is set from the pause request until a path sets Init (Ready) or
                // Success. The OR and AND-NOT keep the other status bits. Pausing (missing media)
                // paths leave the bit set.
                outputParameters["NMTStatus"].ValueInt32 |= 0x4;
                outputParameters["ServiceMessage"].ValueString = model.Localization.GetString("GUI.NMT.Service.WaitForStreamerPause");
                // StreamerPausedCallBack is passed as the completion handler and receives the
                // PauseResumeErrorCode.
                m_StreamerManager.BeginPauseDiskUsage(StreamerPausedCallBack);                
            }
            else
            {
                // With no streamer there is nothing to pause, so the outputs go back to Init.
                outputParameters["ServiceState"].Value = NMTServiceStates.Init;
                outputParameters["NMTStatus"].ValueInt32 &= ~0x4;
                outputParameters["ServiceMessage"].ValueString = model.Localization.GetString("GUI.NMT.Service.NoStreamer");
            }           
        }

        /// <summary>
        /// Starts an asynchronous resume whose result arrives in StreamerResumedCallBack; unlike
        /// PauseStreamer, this needs m_StreamerManager to be non-null.
        /// </summary>
        public void        ResumeStreamer()
        {
            outputParameters["ServiceMessage"].ValueString = model.Localization.GetString("GUI.NMT.Service.WaitForStreamerResume");
            m_StreamerManager.BeginResumeDiskOperations(StreamerResumedCallBack);
        }

        /// <summary>
        /// Turns the pause result into the service outputs.
        /// </summary>
        public void     StreamerPausedCallBack(PauseResumeErrorCode errorCode)
        {
            switch (errorCode)
            {
                case PauseResumeErrorCode.Success:
                    // Recording is disabled before the disk is dismounted.
                    nmtSoundRecordingBlock.Disable(); 
                    // Any Dismount return other than 1 counts as a failure. ServiceState becomes
                    // DismountFailed and a resume is started, and that resume's Success callback
                    // sees DismountFailed and reports it with state Init.
                    if (DiskToolsWrapper.Dismount(model.CurrentDevice.StorageDevice.DevicePath)!=1)
                    {
                        outputParameters["ServiceState"].Value = NMTServiceStates.DismountFailed;                        
                        ResumeStreamer();                        
                    }                    
                    else
                    {//Ready to Remove                        
                        outputParameters["ServiceState"].Value = NMTServiceStates.Paused;
                        outputParameters["NMTStatus"].ValueInt32 |= 0x4;
                        outputParameters["ServiceMessage"].ValueString = model.Localization.GetString("GUI.NMT.Service.RemoveDisk");
                    }
                    break;

                // These errors end the callback with an InvalidProgramException.
                case PauseResumeErrorCode.ErrorIncorrectDisk:
                case PauseResumeErrorCode.ErrorSetupMissing:
                case PauseResumeErrorCode.ErrorDatastoreMissing:
                case PauseResumeErrorCode.ErrorFatal:
                    throw new InvalidProgramException("Fatal error pausing streamer");                                        

                // With auto connect on, the outputs return to Init with the 0x4 bit cleared and
                // the AutoConnectOn message.
                case PauseResumeErrorCode.ErrorAutoConnectOn:
                    outputParameters["ServiceState"].Value = NMTServiceStates.Init;
                    outputParameters["NMTStatus"].ValueInt32 &= ~0x4;
                    outputParameters["ServiceMessage"].ValueString = model.Localization.GetString("GUI.NMT.Service.AutoConnectOn");
                    break;

                // Other codes leave the Paused state and the 0x4 bit that PauseStreamer set.
                default:
                    break;
            }
        }

        /// <summary>
        /// Turns the resume result into the service outputs; the Success branch picks its message
        /// from the ServiceState left by the earlier step.
        /// </summary>
        public void StreamerResumedCallBack(PauseResumeErrorCode errorCode)
        {
            switch (errorCode)
            {
                case PauseResumeErrorCode.Success:
                    // Recording is enabled again, reversing the Disable in StreamerPausedCallBack.
                    nmtSoundRecordingBlock.Enable(); 
                    // Pausing (missing media) is left by an earlier resume that failed on the disk contents,
                    // so a successful retry reports the media as rediscovered instead of plain
                    // Ready.
                    if ((NMTServiceStates)outputParameters["ServiceState"].Value == NMTServiceStates.Pausing)
                    {
                        outputParameters["ServiceState"].Value = NMTServiceStates.Success;                                                
                        outputParameters["NMTStatus"].ValueInt32 &= ~0x4;
                        outputParameters["ServiceMessage"].ValueString = model.Localization.GetString("GUI.NMT.Service.Success");
                        
                    }
                    else if ((NMTServiceStates)outputParameters["ServiceState"].Value == NMTServiceStates.DismountFailed)
                    {
                        // StreamerPausedCallBack sets DismountFailed before it calls
                        // ResumeStreamer, so the resume completes with the dismount failure as its
                        // message.
                        outputParameters["ServiceState"].Value = NMTServiceStates.Init;
                        outputParameters["NMTStatus"].ValueInt32 &= ~0x4;
                        outputParameters["ServiceMessage"].ValueString = model.Localization.GetString("GUI.NMT.Service.DismountFailed");
                    }
                    else
                    {
                        // Any other earlier state, such as Paused after the disk was removed, ends
                        // in Init with the Ready message.
                        outputParameters["ServiceState"].Value = NMTServiceStates.Init;
                        outputParameters["NMTStatus"].ValueInt32 &= ~0x4;
                        outputParameters["ServiceMessage"].ValueString = model.Localization.GetString("GUI.NMT.Service.Ready");
                    }
                   
                    break;

                // Here AutoConnectOn is treated as fatal, unlike in the pause callback, where it
                // returns to Init.
                case PauseResumeErrorCode.ErrorFatal:
                case PauseResumeErrorCode.ErrorAutoConnectOn:
                    throw new InvalidProgramException("Fatal error resuming streamer");                    
                    
                // The three disk content errors set Pausing, which the Success branch above checks
                // on a later successful resume.
                case PauseResumeErrorCode.ErrorDatastoreMissing:
                    outputParameters["ServiceState"].Value = NMTServiceStates.Pausing;
                    outputParameters["ServiceMessage"].ValueString = model.Localization.GetString("GUI.NMT.Service.DatastoreMissing");
                    break;

                case PauseResumeErrorCode.ErrorIncorrectDisk:
                    outputParameters["ServiceState"].Value = NMTServiceStates.Pausing;
                    outputParameters["ServiceMessage"].ValueString = model.Localization.GetString("GUI.NMT.Service.IncorrectDisk");
                    break;
                case PauseResumeErrorCode.ErrorSetupMissing:
                    outputParameters["ServiceState"].Value = NMTServiceStates.Pausing;
                    outputParameters["ServiceMessage"].ValueString = model.Localization.GetString("GUI.NMT.Service.SetupMissing");
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Release all resources
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The cleanup runs only once, and base.Dispose is reached only inside this check.
            if (!disposed)
            {
                if (disposing)
                {
                    // Stop wind screen auto detect tread
                    windScreenAutoDetectRunning = false;
                    // Join blocks until the thread exits, so the running flag is cleared first.
                    if (windScreenAutoDetectThread != null)
                    {
                        windScreenAutoDetectThread.Join();
                        windScreenAutoDetectThread = null;
                    }

                    if (slowDisplayBuffer != null) slowDisplayBuffer.Dispose();
                    if (fastDisplayBuffer != null) fastDisplayBuffer.Dispose();

                    if (oneMinuteData != null) oneMinuteData.Dispose();
                    if (variableMinuteData != null) variableMinuteData.Dispose();                    
                    if (oneHourData != null) oneHourData.Dispose();
                    if (cicData != null) cicData.Dispose();
                    if (timeSynchronization != null) timeSynchronization.Dispose();
                    if (nmtSoundRecordingBlock != null) nmtSoundRecordingBlock.Dispose();
                    if (weatherData != null) weatherData.Dispose();
                    if (alarmData!=null) alarmData.Dispose();
                    if (watchdog != null) watchdog.Dispose();

                    // Unsubscribing stops the state machine from calling UpdateState on this
                    // disposed instance.
                    if (stateMachine != null) stateMachine.MeasurementControl -= UpdateState;

                    //Re-enable parameters that were locked during the measurement
                    systemParameters["ProjectPrefixSelector"].Enabled = true;
                    systemParameters["ProjectPrefix"].Enabled = true;
                    systemParameters["MultiUser"].Enabled = true;
                    systemParameters["TurnOffAfter"].Enabled = true;

                    // Restore and enable the automatic calibration reminder
                    outputParameters["AutomaticCalibrationReminder"].Value = automaticCalibrationReminder;
                    outputParameters["AutomaticCalibrationReminder"].Enabled = true;
                    
                    //Close streamer
                    CloseStreamer(false);                    
                }
                // base.Dispose runs for both values of disposing, after the managed cleanup above
                // when disposing is true.
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Receives the resource info reports pushed by OnUpdateStreamerUI; while it is null those
        /// reports are discarded.
        /// </summary>
        public INoiseAcquisition NoiseAcquisition
        {
            get
            {
                return m_NoiseAcquisition;
            }
            set
            {
                m_NoiseAcquisition = value;
            }
        }

        public GpsHandler GpsHandler
        {
            get { return gpsHandler; }
        }

        public WeatherHandler WeatherHandler
        {
            get { return weatherHandler; ; }
        }

        public UtilityBoardHandler UtilityBoardHandler
        {
            get { return utilityBoardHandler; }
        }

        /// <summary>
        /// Setting a different value logs the change and calls PushEnmResourceInfoReport; setting
        /// the current value does nothing.
        /// </summary>
        public EnmResourceInfoReport.GPSType GPSType
        {
            get
            {
                return m_gpsType;
            }
            set
            {
                if (m_gpsType != value)
                {
                    DebugPrint.Trace(string.Format("GPS Type change {0}=>{1}", m_gpsType, value), false);
                    m_gpsType = value;
                    PushEnmResourceInfoReport();
                }
            }
        }

        /// <summary>
        /// Uses the same change check, trace and report push as GPSType.
        /// </summary>
        public EnmResourceInfoReport.WeatherStationType WeatherStationType
        {
            get
            {
                return m_weatherStationType;
            }
            set
            {
                if (m_weatherStationType != value)
                {
                    DebugPrint.Trace(string.Format("Weather Station Type change {0}=>{1}", m_weatherStationType, value), false);
                    m_weatherStationType = value;
                    PushEnmResourceInfoReport();
                }
            }
        }
    }
}
