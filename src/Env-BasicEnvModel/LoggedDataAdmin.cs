/*
 * Loads logged measurement values and markers from an open recording into the time histories of
 * measurement outputs, either as a live window or for a chosen span. LoadLive works out a window
 * that ends at the start-time profile's last saved record and holds at most capacity records, then
 * calls the multi-output Load. Both Load overloads pass the reading to LoadLoggingData, which
 * seeks the recording, fills a shared LoggedDataBuffer one record at a time and merges the result
 * into each eligible history. After that they call LoadMarkerData when the marker file's entry
 * count is small enough. Four special profile parameters (start, stop, elapsed time and overload)
 * are matched by reference and take their values from data descriptors instead of saved signals.
 * MarkerFile must be assigned before any Load call, because its entry count is read with no null
 * check.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;

using PRIROLOR.Platform;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;
using PRIROLOR.Platform.Data;
using Trace = PRIROLOR.Platform.Tools.Debug;
using TraceSwitch = PRIROLOR.Platform.Tools.Debug.TraceSwitch;

using PRIROLOR.BasicEnv;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Storage;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Holds the model's output and setup parameter collections, the template model and the marker
    /// file, and remembers the last marker span loaded so that repeated identical marker loads can
    /// be traced. The public load methods are virtual. The reading and merging of records lives in
    /// the two private loaders, which every public path ends in.
    /// </summary>
    public class LoggedDataAdmin
    {
        /// <summary>
        /// The marker count limit for a span. Above it, markersLoaded is false and no markers are
        /// read.
        /// </summary>
        private const int maxNumberOfMarkersToLoad = 5000;  // max allowed because of how WPF controls work
        
        /// <summary>
        /// The marker file that both Load overloads ask for an entry count and that LoadMarkerData
        /// reads markers from. The setter stores any value, including null. A null file makes Load
        /// throw when it calls EntryCount, before LoadMarkerData's own null check is reached.
        /// </summary>
        public IPersistentDataMarkerFile MarkerFile 
        {
            get
            {
                return markerFile;
            }

            set
            {
                markerFile = value;
            }
        }

        #region Logging
        /// <summary>
        /// Day-month-year with five fractional-second digits, used for every DateTime written to
        /// the trace so that entries from different methods line up.
        /// </summary>
        protected const string DateTimeFormatTrace = "dd-MM-yyyy HH:mm:ss.fffff";
        /// <summary>
        /// The span passed to the previous LoadMarkerData call, compared with each new call to
        /// detect repeats. Both start at the value new DateTime() gives, which is
        /// DateTime.MinValue.
        /// </summary>
        DateTime previousStartTime = new DateTime();
        DateTime previousEndTime = new DateTime();
        /// <summary>
        /// The number of consecutive LoadMarkerData calls for the same span after the first. It
        /// drops back to 0 as soon as a different span is requested.
        /// </summary>
        int count = 0;

        /// <summary>
        /// Trace switches are static, so their levels are shared by every instance of the class and
        /// are set once for the process by name.
        /// </summary>
        protected static TraceSwitch dumpData = new TraceSwitch("DumpData", "Trace for recording data when project loaded");

        /// <summary>
        /// Gates the info and verbose tracing in LoadLive and LoadLoggingData. Each method reads
        /// the two levels into locals once at entry and tests those locals afterwards.
        /// </summary>
        protected static TraceSwitch loggingData = new TraceSwitch("LoggingData", "Trace for Logging Data");
        protected static TraceSwitch loggingMarker = new TraceSwitch("LoggingMarker", "Trace for Marker Logging");
        #endregion

        #region LoadLive
        /// <summary>
        /// Loads the most recent span that fits the start-time profile's capacity, then updates
        /// each loaded output from its new end time. It always returns true. markersLoaded reports
        /// whether the marker count was small enough to load.
        /// </summary>
        public virtual bool LoadLive(
            IStorageOpenRecording openRecording,
            MeasurementOutput[] measurementOutputs,
            LoggedDataBuffer dataBuffer,
            int recordsToBeLoaded,
            OutputParameterGroupIndex groupIndex,
            IParameterTimeHistory paramStartDateTimeProfile,
            IParameterTimeHistory paramStopDateTimeProfile,
            IParameterTimeHistory paramElapsedTimeProfile,
            IParameterTimeHistory paramOverloadProfile,
            out bool markersLoaded
        )
        {
            // The four profile parameters are compared by reference to pick out special outputs,
            // so none may be null.
            if (paramStartDateTimeProfile == null || paramStopDateTimeProfile == null || paramElapsedTimeProfile == null || paramOverloadProfile == null)
            {
                throw new ArgumentNullException("param[StartDateTime/StopDateTime/ElapsedTime/Overload]Profile", "MeasurementMachineLogging.LoadLive - One or more of the four special parameters for profiles of StartDateTime, StopDateTime, ElapsedTime, and Overload was 'null'");
            }

            // Both Invalid and 0 are rejected as group indices.
            if ((groupIndex == OutputParameterGroupIndex.None) || (groupIndex == 0))
            {
                throw new ArgumentException(string.Format("MeasurementMachineLogging.LoadLive - 'groupIndex' argument is invalid, value: {0}", groupIndex.ToString()));
            }

            // Taking the levels once keeps the tracing of a whole call consistent, even if the
            // switch level is changed while the load runs.
            bool loggingDataTraceInfo = loggingData.TraceInfo;
            bool loggingDataTraceVerbose = loggingData.TraceVerbose;

            // measurementOutputs must not be null. Its length bounds the update loop that runs
            // after the load.
            int nLoadOutputs = measurementOutputs.Length;

            // Get 1) 'startTime' and 2) 'endTime' for the other two parameters
            IParameterTimeHistory paramStartDateTime = paramStartDateTimeProfile;
            // The start-time profile's UserObject must be a UserObject whose MeasurementOutput is
            // a MeasurementOutput, otherwise the casts throw. That output's saved records supply
            // the live end time.
            MeasurementOutput measurementOutputStartDateTime = (MeasurementOutput)((UserObject)paramStartDateTime.UserObject).MeasurementOutput;
            // The period and capacity of the start-time profile set the window length for every
            // output, not just for the start-time profile.
            TimeSpan period = paramStartDateTime.Period;

            // Compute number of entries
            int capacity = paramStartDateTime.Capacity;
            // The recording's start is the earliest time the window may begin.
            DateTime recordingStartTime = openRecording.StartTime;

            // startTime is first the lower bound of the removal range below. It is then clamped to
            // the recording start and moved later if the span would hold more than capacity
            // records.
            DateTime startTime = DateTime.MinValue;


            #region Remove entries based on Period and number of records to show
            // For periods above one second, every output's history is emptied from
            // DateTime.MinValue onward, which clears it fully before the live window is reloaded.
            if (period.TotalSeconds > 1.0)
            {
                int nRemovals_i = measurementOutputs.Length;
                // Each output whose history is non-null and holds entries is cleared. Outputs with
                // no history or with an empty history are skipped.
                for (int nRemovals = 0; nRemovals < nRemovals_i; ++nRemovals)
                {
                    IParameterTimeHistory removals_timeHistory = measurementOutputs[nRemovals].ParameterTimeHistory;

                    if (removals_timeHistory != null)
                    {
                        // Remove is only called on a history that has entries, so empty histories
                        // are never touched.
                        if (removals_timeHistory.NumberEntries > 0)
                        {
                            removals_timeHistory.Remove(startTime, DateTime.MaxValue);
                        }
                    }
                }
            }
            #endregion

            // SaveIndex is used as an index into DataRecords with no bounds check, so the saved
            // record at that index must exist.
            int saveSignalLastEntryIndex = measurementOutputStartDateTime.SaveIndex;
            MeasurementOutput.DataRecordBase[] dataRecords = measurementOutputStartDateTime.DataRecords;
            // The live window ends at the start-time profile's most recently saved record.
            DateTime endTime = dataRecords[saveSignalLastEntryIndex].timeHistoryDateTimeZone.DateTime;

            // The trace shows the raw start, which is still DateTime.MinValue at this point,
            // before the clamping below.
            if (loggingDataTraceInfo)
            {
                Trace.Trace("LoadLive - MeasurementOutput - SaveIndex: {0}, DataRecords[SaveIndex].DateTime: {1}", measurementOutputStartDateTime.SaveIndex, dataRecords[saveSignalLastEntryIndex].timeHistoryDateTimeZone.DateTime.ToString(DateTimeFormatTrace));
                Trace.Trace("    From Time (UTC): {0}, To Time (UTC): {1}", startTime.ToString(DateTimeFormatTrace), endTime.ToString(DateTimeFormatTrace));
            }

            // The window never starts before the recording does.
            if (startTime < recordingStartTime)
            {
                startTime = recordingStartTime;
            }
            // Trim the entries to remove to match the number of records to show
            double totalTimeRecords = (endTime - startTime).TotalSeconds;
            // The window is limited to capacity - 1 periods, so capacity records fit. For capacity
            // 100 and a 60 s period that is 99 × 60 = 5940 s, and the start becomes the end time
            // minus 99 minutes.
            double timeRecordsToRemove = (capacity - 1) * period.TotalSeconds;
            // Only a span longer than capacity - 1 periods is shortened. For capacity 100 and a 60
            // s period, a recording that began 30 minutes before the end time gives 1800 s, which
            // is under 5940 s, so the window keeps the recording start as its beginning.
            if (totalTimeRecords > timeRecordsToRemove)
            {
                // The shift is computed in ticks, as (capacity - 1) times period.Ticks, so the
                // window start is an exact whole number of periods before the end time.
                startTime = endTime - new TimeSpan((capacity - 1) * period.Ticks);
            }
            // Load debugging-data because of Live-Display
            Load(openRecording, measurementOutputs, dataBuffer, recordsToBeLoaded, groupIndex, startTime, endTime, paramStartDateTimeProfile, paramStopDateTimeProfile, paramElapsedTimeProfile, paramOverloadProfile, out markersLoaded);

            // After the load, each eligible output is advanced from its last loaded time. This
            // loop uses the same Save, profile and InUse tests as the loader, without the
            // SaveSignal check.
            for (int nEntry = 0; nEntry < nLoadOutputs; ++nEntry)
            {
                MeasurementOutput measurementOutput = measurementOutputs[nEntry];

                IParameterTimeHistory paramMeasurementOutputTimeHistory = measurementOutput.ParameterTimeHistory;
                // Outputs without a time history take no part in the load or the update.
                if (paramMeasurementOutputTimeHistory != null)
                {
                    // Only outputs that are saved, or that are one of the four special profiles,
                    // and are in use, are brought up to date after the load.
                    if ((measurementOutput.Save == true) || (paramMeasurementOutputTimeHistory == paramStartDateTimeProfile)
                        || (paramMeasurementOutputTimeHistory == paramStopDateTimeProfile)
                        || (paramMeasurementOutputTimeHistory == paramElapsedTimeProfile)
                        || (paramMeasurementOutputTimeHistory == paramOverloadProfile)
                        )
                    {
                        // Outputs that are not in use are skipped even when they are saved or are
                        // one of the special profiles.
                        if (measurementOutput.InUse == true)
                        {
                            DateTime endLoadTime;
                            // A history emptied by the load has no EndTime. DateTime.MinValue is
                            // then passed, so the update starts from the earliest time.
                            if (paramMeasurementOutputTimeHistory.EndTime != null)
                            {
                                // EndTime is the time of the history's last entry after the load,
                                // so the update continues from the newest record just read.
                                endLoadTime = paramMeasurementOutputTimeHistory.EndTime.DateTime;
                            }
                            else
                            {
                                // This is the opposite choice to the single-output Load, which
                                // passes DateTime.MaxValue when the history is empty.
                                endLoadTime = DateTime.MinValue;
                            }

                            // This runs after Load so the update continues from the last loaded
                            // time instead of repeating it.
                            measurementOutput.UpdateParameter(true, endLoadTime);

                            // The trace compares the end time before and after UpdateParameter,
                            // which shows how far the update moved the history forward.
                            if (loggingDataTraceInfo)
                            {
                                // EndTime is read again after the update because UpdateParameter
                                // may have appended entries.
                                DateTime currentEndTime = (paramMeasurementOutputTimeHistory.EndTime != null) ? paramMeasurementOutputTimeHistory.EndTime.DateTime : DateTime.MinValue;

                                Trace.Trace("LoadLive - MeasurementOutput.UpdateParameter: {0}, Before UpdateParameter, Last Time: {1}, After UpdateParameter, Last Time: {2}",
                                    paramMeasurementOutputTimeHistory.Name, endLoadTime.ToString(DateTimeFormatTrace), currentEndTime.ToString(DateTimeFormatTrace));
                            }
                        }
                    }
                }
            }
            // The result does not show whether LoadLoggingData found any data. A failed seek or an
            // empty span still returns true, with the histories left empty.
            return true;
        }
        #endregion

        #region Load
        /// <summary>
        /// Loads the span for all given outputs, using the first output's parameter as the
        /// reference for period and tracing. Markers are loaded only when the span holds no more
        /// than maxNumberOfMarkersToLoad entries and recordsToBeLoaded is 100.
        /// </summary>
        public virtual bool Load(
            IStorageOpenRecording openRecording, 
            MeasurementOutput[] measurementOutputs, 
            LoggedDataBuffer dataBuffer, 
            int recordsToBeLoaded, 
            OutputParameterGroupIndex groupIndex, 
            DateTime startLoadTime, 
            DateTime endLoadTime, 
            IParameterTimeHistory paramStartDateTimeProfile, 
            IParameterTimeHistory paramStopDateTimeProfile, 
            IParameterTimeHistory paramElapsedTimeProfile, 
            IParameterTimeHistory paramOverloadProfile, 
            out bool markersLoaded
            )
        {
            // The same checks as in LoadLive are made here because Load can also be called
            // directly, without going through LoadLive.
            if (paramStartDateTimeProfile == null || paramStopDateTimeProfile == null || paramElapsedTimeProfile == null || paramOverloadProfile == null)
            {
                throw new ArgumentNullException("param[StartDateTime/StopDateTime/ElapsedTime/Overload]-Profile", "MeasurementMachineLogging.Load - One or more of the four special parameters for profiles of StartDateTime, StopDateTime, ElapsedTime, and Overload was 'null'");
            }

            if ((groupIndex == OutputParameterGroupIndex.None) || (groupIndex == 0))
            {
                throw new ArgumentException(string.Format("MeasurementMachineLogging.Load - 'groupIndex' argument is invalid, value: {0}", groupIndex.ToString()));
            }

            DateTime recordingStartTime = openRecording.StartTime;
            // The first output must exist and its Parameter must be a time history. An empty array
            // throws here.
            IParameterTimeHistory firstParamTimeHistory = (IParameterTimeHistory)measurementOutputs[0].Parameter;
            // The whole array is passed on, and LoadLoggingData picks the outputs that qualify.
            // Its result is ignored, so the marker count and marker load below run even when no
            // data was loaded.
            LoadLoggingData(openRecording, measurementOutputs, dataBuffer, recordsToBeLoaded, firstParamTimeHistory, startLoadTime, endLoadTime, paramStartDateTimeProfile, paramStopDateTimeProfile, paramElapsedTimeProfile, paramOverloadProfile);

            // markersLoaded is set from the count alone, even when the marker load itself is
            // skipped because recordsToBeLoaded is not 100.
            markersLoaded = markerFile.EntryCount(startLoadTime, endLoadTime) <= maxNumberOfMarkersToLoad ? true : false;
            // Both conditions must hold. With a count within the limit and recordsToBeLoaded at
            // 50, markersLoaded is reported as true but no markers are read.
            if (markersLoaded && recordsToBeLoaded == 100)      // don't load markers for debugging-data
            {
                // LoadMarkerData replaces the content of every marker-type history that has an
                // output parameter, using the markers stored between the two times.
                LoadMarkerData(startLoadTime, endLoadTime);
            }
            // true is returned on every path that does not throw, whatever the data and marker
            // loads found.
            return true;
        }

        /// <summary>
        /// Loads the span for the single output bound to paramTimeHistory. Markers load only when
        /// requested, within the count limit, and with recordsToBeLoaded at 100. The output is then
        /// updated unless freeze mode is on.
        /// </summary>
        public virtual bool Load(
            IStorageOpenRecording openRecording, 
            IParameterTimeHistory paramTimeHistory, 
            MeasurementOutput[] measurementOutputs, 
            LoggedDataBuffer dataBuffer, 
            int recordsToBeLoaded, 
            OutputParameterGroupIndex groupIndex, 
            DateTime startLoadTime, 
            DateTime endLoadTime, 
            bool loadMarkers, 
            IParameterTimeHistory paramStartDateTimeProfile, 
            IParameterTimeHistory paramStopDateTimeProfile, 
            IParameterTimeHistory paramElapsedTimeProfile, 
            IParameterTimeHistory paramOverloadProfile, 
            out bool markersLoaded
            )
        {
            // The four profiles are not null-checked in this overload. A null profile matches no
            // history in LoadLoggingData's reference comparisons, so it only means that no output
            // is treated as that profile.
            if (paramTimeHistory == null)
            {
                throw new ArgumentNullException("paramTimeHistory", "MeasurementMachineLogging.Load - argument 'paramTimeHistory' must not be 'null'");
            }

            if ((groupIndex == OutputParameterGroupIndex.None) || (groupIndex == 0))
            {
                throw new ArgumentException(string.Format("MeasurementMachineLogging.Load - 'groupIndex' argument is invalid, value: {0}", groupIndex.ToString()));
            }

            // The parameter's UserObject must be a UserObject that refers to a MeasurementOutput,
            // otherwise this cast throws before the null check.
            MeasurementOutput measurementOutput = (MeasurementOutput)((UserObject)paramTimeHistory.UserObject).MeasurementOutput;
            // A UserObject whose MeasurementOutput is null gets past the cast and is rejected here
            // with the parameter's name.
            if (measurementOutput == null)
            {
                throw new ArgumentException(string.Format("MeasurementMachineLogging.Load - profile parameter '{0}' is not associated with a 'MeasurementOutput'", paramTimeHistory.Name));
            }

            // A one-element array makes this output buffer slot 0 in LoadLoggingData, so its
            // records are read and merged on their own.
            var tmpOutputs = new MeasurementOutput[] { measurementOutput };

            // paramTimeHistory is the reference parameter. Its period labels the timing sections
            // and serves as the fallback stop offset and elapsed time for records without a
            // log-period descriptor change.
            LoadLoggingData(openRecording, tmpOutputs, dataBuffer, recordsToBeLoaded, paramTimeHistory, startLoadTime, endLoadTime, paramStartDateTimeProfile, paramStopDateTimeProfile, paramElapsedTimeProfile, paramOverloadProfile);

            // The count is taken even when loadMarkers is false, so the caller always learns
            // whether the span is small enough for markers.
            markersLoaded = markerFile.EntryCount(startLoadTime, endLoadTime) <= maxNumberOfMarkersToLoad ? true : false;
            if (markersLoaded)
            {
                // Markers are read only when the caller asks for them and a full load of 100
                // records was requested.
                if (loadMarkers && recordsToBeLoaded == 100)    // don't load markers for debugging-data
                {
                    LoadMarkerData(startLoadTime, endLoadTime);
                }
            }

            // In freeze mode the loaded history is left as is. Otherwise the output is updated
            // from its last loaded time, or from DateTime.MaxValue when nothing was loaded.
            IParameter paramFreezeMode = setupParameters["FreezeMode"];
            // setupParameters must contain a FreezeMode parameter, since its ValueBoolean is read
            // without a null check.
            if (!paramFreezeMode.ValueBoolean)
            {
                // An empty history gives DateTime.MaxValue, which differs from LoadLive's
                // DateTime.MinValue for the same case.
                DateTime endUpdateTime = paramTimeHistory.EndTime != null ? paramTimeHistory.EndTime.DateTime : DateTime.MaxValue;
                // The update runs after the load so that it starts from the loaded end time
                // instead of overwriting the records just inserted.
                measurementOutput.UpdateParameter(true, endUpdateTime);
            }
            // The result is true on every path that does not throw, as in the other overload.
            return true;
        }
        #endregion

        #region Construction/Destruction

        /// <summary>
        /// The constructor takes the output and setup parameter collections from model and keeps
        /// templateModel for annotation lookups. It does not set the marker file, which must be
        /// assigned through MarkerFile before any load.
        /// </summary>
        public LoggedDataAdmin(ITemplateModelSupport model, IBasicEnvTemplateModel templateModel, IMeasurementMachine measurementMachine)
        {
            this.model = model;
            this.templateModel = templateModel;
            // Output parameters are looked up by name later, for StartDateTime and for each marker
            // type's history.
            outputParameters = model.OutputParameters;
            // Setup parameters are read for FreezeMode in the single-output Load.
            setupParameters = model.SetupParameters;

            int nMarkers = 3; // real-time markers
            if (templateModel.TemplateModelType == BasicEnvTemplateModel.EnhancedLoggingCPB)
            {
                ++nMarkers;
            }

        }

        #endregion

        #region Implementation

        /// <summary>
        /// The model the two collections were taken from, kept for subclasses.
        /// </summary>
        protected ITemplateModelSupport model;
        /// <summary>
        /// Supplies the profile annotation containers and the current container used when a marker
        /// type carries an annotation.
        /// </summary>
        protected IBasicEnvTemplateModel templateModel;

        /// <summary>
        /// The StartDateTime output and the marker-type histories are looked up here by name.
        /// </summary>
        protected IParameterCollection outputParameters;
        /// <summary>
        /// The source of the FreezeMode parameter.
        /// </summary>
        protected IParameterCollection setupParameters;

        /// <summary>
        /// The CLSCompliant(false) attribute marks this protected field as outside the Common
        /// Language Specification. The field is the backing store of MarkerFile.
        /// </summary>
        [CLSCompliant(false)]
        protected IPersistentDataMarkerFile markerFile;

        #endregion

        #region Mesurement & Marker Logging

        /// <summary>
        /// Loads Logging data from a storagefile. Loading limits the number of data records
        /// to the selected 'data resolution'.
        /// </summary>
        /// <param name="openRecording">The recording to load from</param>
        /// <param name="loadMeasurementOutputs">The measurement-outputs to read data from</param>
        /// <param name="firstParamTimeHistory">Reference Parameter</param>
        /// <param name="startLoadTime">start time to load from</param>
        /// <param name="endLoadTime">end time to load to</param>
        /// <returns>false, in case of error</returns>
        private bool LoadLoggingData(
            IStorageOpenRecording openRecording, 
            MeasurementOutput[] loadMeasurementOutputs, 
            LoggedDataBuffer dataBuffer, 
            int recordsToBeLoaded, 
            IParameterTimeHistory firstParamTimeHistory, 
            DateTime startLoadTime, 
            DateTime endLoadTime, 
            IParameterTimeHistory paramStartDateTimeProfile, 
            IParameterTimeHistory paramStopDateTimeProfile, 
            IParameterTimeHistory paramElapsedTimeProfile, 
            IParameterTimeHistory paramOverloadProfile
            )
        {
            // Read from DataStore
            bool loggingDataTraceInfo = loggingData.TraceInfo;
            // Verbose tracing dumps every record read and every history entry, before and after
            // loading.
            bool loggingDataTraceVerbose = loggingData.TraceVerbose;


            // An inverted span loads nothing. Callers that ignore the result still go on to the
            // marker step.
            if (startLoadTime > endLoadTime)
            {
                // An inverted span is reported only at info level and returns before the recording
                // is seeked or any history is changed.
                if (loggingDataTraceInfo)
                {
                    Trace.Trace("LoadLoggingData - Start Load time is greater than End Load time - nothing to load");
                }
                return false;
            }

            // Record times are stored as offsets from this start, and loaded times are rebuilt
            // from it.
            DateTime recordingStartTime = openRecording.StartTime;

            // This period labels the timing sections and is the fallback for the stop and
            // elapsed-time profiles. The update pass later reassigns it per output for the gap
            // trace.
            TimeSpan firstParamPeriod = firstParamTimeHistory.Period;
            // The period string is appended to each ModelPerformance section name, so timings for
            // different resolutions are kept apart. A 60 s period gives "LoadLoggingData Seek
            // 00:01:00".
            string firstParamPeriodString = firstParamPeriod.ToString();

            // outputParameters must contain StartDateTime with a DateTimeZone value. Both the cast
            // and the ValueBoolean read happen without checks.
            IParameter paramOutputStartDateTime = outputParameters["StartDateTime"];
            // Loaded record times take the time zone and UTC mode of the StartDateTime output, so
            // they display the same way as live values.
            BKTimeZone dateTimeTimeZone = ((DateTimeZone)paramOutputStartDateTime.Value).TimeZone;
            // The StartDateTime parameter's Boolean value is taken as the UTC mode of the loaded
            // times.
            bool dateTimeUtcMode = paramOutputStartDateTime.ValueBoolean;

            // dateTimeZone only starts at startLoadTime. The read loop overwrites its DateTime for
            // every record before it is stored.
            DateTimeZone dateTimeZone = new DateTimeZone(startLoadTime, dateTimeTimeZone, dateTimeUtcMode);

            // Calculate the seek times relative to the recording start time
            long seekStartTime = 0;
            long seekEndTime = 0;
            // Seek times are high-resolution offsets from the recording start. A time before the
            // recording start leaves its offset at 0, the recording's beginning.
            if (startLoadTime >= recordingStartTime)
            {
                // The offset passes through seconds as a double and BKTimeSpan.FromSeconds, giving
                // the tick unit that SeekTime and GetTime use. new BKTimeSpan(readTime) turns it
                // back into a TimeSpan during the read.
                var diff = startLoadTime - recordingStartTime;
                var secs = diff.TotalSeconds;
                var ticks = BKTimeSpan.FromSeconds(secs);
                seekStartTime = (long)ticks;
            }

            // An end before the recording start gives an end offset of 0, so only records stored
            // at offset 0 can be read.
            if (endLoadTime >= recordingStartTime)
            {
                var diff = endLoadTime - recordingStartTime;
                var secs = diff.TotalSeconds;
                var ticks = BKTimeSpan.FromSeconds(secs);
                seekEndTime = (long)ticks;
            }

            if (loggingDataTraceInfo)
            {
                Trace.Trace("LoadLoggingData - Recording Start Time: {0}, data Start Time (HR ticks): {1}, data End Time (HR ticks): {2}", recordingStartTime.ToString(DateTimeFormatTrace), seekStartTime, seekEndTime);
            }
            // Each ModelPerformance.Start is paired with an End, including on the early return
            // after a failed seek.
            ModelPerformance.Start("LoadLoggingData Seek " + firstParamPeriodString);
            // A true result from SeekTime is treated as finding no data at the start time, and the
            // load ends with false.
            bool seekResult = openRecording.SeekTime(seekStartTime, true);
            // SeekTime is asked for the start offset. A span that starts before the recording
            // still seeks to offset 0.
            if (seekResult == true)
            {
                if (loggingDataTraceInfo)
                {
                    Trace.Trace("LoadLoggingData - No data found at time (UTC): {0}", startLoadTime.ToString(DateTimeFormatTrace));
                }
                // The open timing section is closed before returning, so it is not left running.
                ModelPerformance.End("LoadLoggingData Seek " + firstParamPeriodString);
                return false;
            }
            // After a successful seek the recording is positioned at the first record to read.
            ModelPerformance.End("LoadLoggingData Seek " + firstParamPeriodString);

            // Allocate
            ModelPerformance.Start("LoadLoggingData Allocate " + firstParamPeriodString);
            // The count of outputs sets the number of buffer slots and bounds all three passes.
            int nLoadOutputs = loadMeasurementOutputs.Length;

            // The buffer holds one slot per output in the load set. The slot index nLoad must
            // match the output's position in loadMeasurementOutputs in all later loops.
            dataBuffer.Allocate(nLoadOutputs);

            // In the first pass, each eligible output gets a typed buffer sized to its history's
            // capacity, and then its history is emptied.
            for (int nLoad = 0; nLoad < nLoadOutputs; ++nLoad)
            {
                MeasurementOutput loadMeasurementOutputsEntry = loadMeasurementOutputs[nLoad];

                IParameterTimeHistory paramMeasurementOutputTimeHistory = loadMeasurementOutputsEntry.ParameterTimeHistory;
                if (paramMeasurementOutputTimeHistory != null)
                {
                    // The same eligibility test appears in all three passes and must stay
                    // identical, otherwise a slot written in one pass would be skipped or
                    // unallocated in another. Special profiles qualify without a SaveSignal
                    // because their values come from descriptors.
                    if (
                            (
                                ((loadMeasurementOutputsEntry.Save == true) && (loadMeasurementOutputsEntry.SaveSignal != null)) 
                                || 
                                (
                                    (paramMeasurementOutputTimeHistory == paramStartDateTimeProfile) 
                                    || (paramMeasurementOutputTimeHistory == paramStopDateTimeProfile) 
                                    || (paramMeasurementOutputTimeHistory == paramElapsedTimeProfile) 
                                    || (paramMeasurementOutputTimeHistory == paramOverloadProfile)
                                )
                            )
                            && (loadMeasurementOutputsEntry.InUse == true)
                        )
                    {
                        // The history's capacity is passed to AllocateData as the record count for
                        // this slot.
                        int nParamCapacity = paramMeasurementOutputTimeHistory.Capacity;

                        // The data type and rank decide which typed record array in the buffer
                        // this slot uses, and whether an element buffer is needed.
                        int paramRank = paramMeasurementOutputTimeHistory.Rank;
                        int elementSize = 0;
                        if (paramRank > 0)
                        {
                            // Vector outputs size their element buffer from the first dimension of
                            // the saved signal's group. A rank above 0 therefore requires
                            // SaveSignal, which special profiles may lack.
                            elementSize = loadMeasurementOutputsEntry.SaveSignal.SignalGroup.Dimensions[0];
                        }
                        // Rank 0 outputs pass an element size of 0.
                        dataBuffer.AllocateData(nLoad, paramMeasurementOutputTimeHistory.DataType, paramRank, nParamCapacity, elementSize);

                        #region Logging - 'LoadLoggingData - Before loading parameter: Name of parameter, Number Entries: x' we traverse the 'history'
                        // The dump covers Boolean, Int16, Int32, Double, DateTimeZone and TimeSpan
                        // scalars, plus Int16 and Int32 vectors. String, Object and Array entries
                        // are skipped.
                        if (loggingDataTraceVerbose)
                        {
                            int nNumberEntries = paramMeasurementOutputTimeHistory.NumberEntries;

                            Trace.Trace("LoadLoggingData - Before loading parameter: {0}, Number Entries: {1}", paramMeasurementOutputTimeHistory.Name, nNumberEntries);
                            // An empty history prints "No entries" instead of records.
                            if (nNumberEntries > 0)
                            {
                                // Values(n) is read for n from 0 to NumberEntries - 1, in the
                                // history's own order.
                                for (int nPeriod = 0; nPeriod < nNumberEntries; ++nPeriod)
                                {
                                    ITimeHistoryRecord val = paramMeasurementOutputTimeHistory.Values(nPeriod);

                                    switch (paramMeasurementOutputTimeHistory.DataType)
                                    {
                                        case ParameterDataType.String:
                                            break;

                                        case ParameterDataType.Object:
                                            break;

                                        case ParameterDataType.Array:
                                            break;

                                        case ParameterDataType.Boolean:
                                            if (paramMeasurementOutputTimeHistory.Rank == 0)
                                            {
                                                Trace.Trace("    Time: {0}, Value: {1}", val.Time.DateTime.ToString(DateTimeFormatTrace), val.ValueBoolean);
                                            }
                                            break;

                                        case ParameterDataType.Int16:
                                            if (paramMeasurementOutputTimeHistory.Rank == 0)
                                            {
                                                Trace.Trace("    Time: {0}, Value: {1}", val.Time.DateTime.ToString(DateTimeFormatTrace), val.ValueInt16);
                                            }
                                            else if (paramMeasurementOutputTimeHistory.Rank == 1)
                                            {
                                                // Vector elements are joined with a trailing
                                                // semicolon each, so values 1, 2 and 3 print as
                                                // "1;2;3;".
                                                string valueString = "";
                                                short[] int16Values = (short[])val.Value;
                                                foreach (short int16Value in int16Values)
                                                {
                                                    valueString += string.Format("{0};", int16Value);
                                                }
                                                Trace.Trace("    Time: {0}, Value: {1}", val.Time.DateTime.ToString(DateTimeFormatTrace), valueString);
                                            }
                                            break;

                                        case ParameterDataType.Int32:
                                            if (paramMeasurementOutputTimeHistory.Rank == 0)
                                            {
                                                Trace.Trace("    Time: {0}, Value: {1}", val.Time.DateTime.ToString(DateTimeFormatTrace), val.ValueInt32);
                                            }
                                            else if (paramMeasurementOutputTimeHistory.Rank == 1)
                                            {
                                                string valueString = "";
                                                int[] int32Values = (int[])val.Value;
                                                foreach (int int32Value in int32Values)
                                                {
                                                    valueString += string.Format("{0};", int32Value);
                                                }
                                                Trace.Trace("    Time: {0}, Value: {1}", val.Time.DateTime.ToString(DateTimeFormatTrace), valueString);
                                            }
                                            break;

                                        case ParameterDataType.Double:
                                            if (paramMeasurementOutputTimeHistory.Rank == 0)
                                            {
                                                Trace.Trace("    Time: {0}, Value: {1}", val.Time.DateTime.ToString(DateTimeFormatTrace), val.ValueDouble);
                                            }
                                            break;

                                        case ParameterDataType.DateTimeZone:
                                            if (paramMeasurementOutputTimeHistory.Rank == 0)
                                            {
                                                Trace.Trace("    Time: {0}, Value: {1}", val.Time.DateTime.ToString(DateTimeFormatTrace), val.ValueDateTimeZone.DateTime.ToString(DateTimeFormatTrace));
                                            }
                                            break;

                                        case ParameterDataType.TimeSpan:
                                            if (paramMeasurementOutputTimeHistory.Rank == 0)
                                            {
                                                Trace.Trace("    Time: {0}, Value: {1}", val.Time.DateTime.ToString(DateTimeFormatTrace), val.ValueTimeSpan.ToString());
                                            }
                                            break;

                                        default:
                                            break;
                                    }
                                }
                            }
                            else
                            {
                                // This branch also runs at verbose level, so every history in the
                                // load set is listed even when it is empty.
                                Trace.Trace("    No entries");
                            }
                        }
                        #endregion

                        // The history is emptied before reading. Insertion later refills it from
                        // the buffer, so the parameter is empty if the read finds no records.
                        paramMeasurementOutputTimeHistory.Remove(DateTime.MinValue, DateTime.MaxValue);
                    }
                }
            }
            ModelPerformance.End("LoadLoggingData Allocate " + firstParamPeriodString);

            // Read ...
            ModelPerformance.Start("LoadLoggingData Read " + firstParamPeriodString);

            // val1 is built from dateTimeZone, so DateTimeZone values carry the same zone and UTC
            // mode as the record times.
            DateTimeZone val1 = new DateTimeZone(dateTimeZone);
            long readTime = 0;
            bool readDataBreak = false;
            // GetTime returns the current record's offset and whether a break in the data comes
            // before it. The flag is copied into each record's DataBreak.
            openRecording.GetTime(out readTime, out readDataBreak);

            // nCount is both the number of records read and the slot index that the current record
            // is written to in every output's buffer.
            int nCount = 0;
            // Reading stops at the end seek time or after recordsToBeLoaded records, whichever
            // comes first. The record count bounds the buffer slots indexed by nCount.
            while ((readTime <= seekEndTime) && (nCount < recordsToBeLoaded))
            {
                // Record times are built from the recording start plus the stored high-resolution
                // offset. The same dateTimeZone object is assigned to every record's Time in this
                // pass.
                dateTimeZone.DateTime = recordingStartTime + (new BKTimeSpan(readTime)).TimeSpan;
                // The trace shows the rebuilt time next to the raw offset, so the offset
                // conversion can be checked.
                if (loggingDataTraceVerbose)
                {
                    Trace.Trace("    Data Time: {0}, data Time (HR ticks): {1}", dateTimeZone.DateTime.ToString(DateTimeFormatTrace), readTime);
                }

                // Changed data descriptors are fetched at most once per record and only when a
                // special profile needs them. They are reset for each record so that a change
                // stays tied to the record it came with.
                IDataDescriptorCollection dataDescriptors = null;
                EnvLogPeriodDescriptor envLogPeriodDescriptor = null;
                EnvOverloadDescriptor envOverloadDescriptor = null;

                // For each record, every eligible output stores one value in slot nCount of its
                // buffer.
                for (int nLoad = 0; nLoad < nLoadOutputs; ++nLoad)
                {
                    MeasurementOutput loadMeasurementOutputsEntry = loadMeasurementOutputs[nLoad];

                    IParameterTimeHistory paramMeasurementOutputTimeHistory = loadMeasurementOutputsEntry.ParameterTimeHistory;
                    if (paramMeasurementOutputTimeHistory != null)
                    {
                        // The same test as in the allocation pass. Only outputs that got a buffer
                        // there are written here.
                        if (
                                (
                                    ((loadMeasurementOutputsEntry.Save == true) && (loadMeasurementOutputsEntry.SaveSignal != null))
                                    ||
                                    (
                                        (paramMeasurementOutputTimeHistory == paramStartDateTimeProfile)
                                        || (paramMeasurementOutputTimeHistory == paramStopDateTimeProfile) 
                                        || (paramMeasurementOutputTimeHistory == paramElapsedTimeProfile)
                                        || (paramMeasurementOutputTimeHistory == paramOverloadProfile)
                                    )
                                ) 
                                && (loadMeasurementOutputsEntry.InUse == true)
                            )
                        {
                            #region Read logged parameters
                            // String, Object and Array outputs, and any type not listed, store
                            // nothing, so their buffer slots are left as they were.
                            switch (paramMeasurementOutputTimeHistory.DataType)
                            {
                                case ParameterDataType.String:
                                    break;

                                case ParameterDataType.Object:
                                    break;

                                case ParameterDataType.Array:
                                    break;

                                case ParameterDataType.Boolean:
                                    if (paramMeasurementOutputTimeHistory.Rank == 0)
                                    {
                                        bool valueBoolean;
                                        // The overload profile is read from a descriptor and not
                                        // from a signal, so it needs no SaveSignal.
                                        if (paramMeasurementOutputTimeHistory == paramOverloadProfile)
                                        {
                                            // Special case: see if EnvOverloadDescriptor have changes
                                            if (envOverloadDescriptor == null)
                                            {
                                                // The descriptor collection is indexed by four keys.
                                                // The result is cast explicitly, so an entry of
                                                // another type under that key would throw.
                                                if (dataDescriptors == null)
                                                {
                                                    dataDescriptors = openRecording.GetChangedDataDescriptors();
                                                }
                                                // When the overload descriptor has no change at this
                                                // record, overload is loaded as false.
                                                envOverloadDescriptor = (EnvOverloadDescriptor)dataDescriptors[632331735896623940L, 0, 0, 0];
                                            }

                                            // The descriptor is looked up only once per record. A
                                            // null result leaves it null, so the lookup is
                                            // repeated for each later output that asks.
                                            if (envOverloadDescriptor != null)
                                            {
                                                valueBoolean = envOverloadDescriptor.Overload;
                                            }
                                            else
                                            {
                                                valueBoolean = false;
                                            }
                                        }
                                        else
                                        {
                                            short valueInt16;
                                            // Every other Boolean output must have a SaveSignal,
                                            // which the eligibility test guarantees for saved
                                            // outputs.
                                            openRecording.GetSignalValue(loadMeasurementOutputsEntry.SaveSignal, out valueInt16);
                                            // Boolean signals are stored as 16-bit values. Only 1
                                            // reads as true, and any other value reads as false.
                                            valueBoolean = valueInt16 == 1;
                                        }

                                        if (loggingDataTraceVerbose)
                                        {
                                            Trace.Trace("    Load parameter: {0}, time (UTC): {1}, Value: {2}", paramMeasurementOutputTimeHistory.Name, dateTimeZone.DateTime.ToString(DateTimeFormatTrace), valueBoolean);
                                        }

                                        // Buffer slots survive between calls. An empty slot gets a
                                        // new record, and a filled one is overwritten in place, so
                                        // repeated loads reuse the same record objects.
                                        ITimeHistoryRecordBoolean mMeasurementDataBooleanRecord = dataBuffer.RecordsBoolean[nLoad][nCount];
                                        if (mMeasurementDataBooleanRecord == null)
                                        {
                                            // A new record is defined, carries the read's
                                            // data-break flag and has no UserObject.
                                            dataBuffer.RecordsBoolean[nLoad][nCount] = new TimeHistoryRecordBooleanUser(dateTimeZone, valueBoolean, false, readDataBreak, null);
                                        }
                                        else
                                        {
                                            // A reused record has every field reset, so nothing
                                            // from an earlier load stays on it.
                                            mMeasurementDataBooleanRecord.Time = dateTimeZone;
                                            mMeasurementDataBooleanRecord.ValueBoolean = valueBoolean;
                                            mMeasurementDataBooleanRecord.Undefined = false;
                                            mMeasurementDataBooleanRecord.DataBreak = readDataBreak;
                                            mMeasurementDataBooleanRecord.UserObject = null;
                                        }
                                    }
                                    break;

                                case ParameterDataType.Int16:
                                    if (paramMeasurementOutputTimeHistory.Rank == 0)
                                    {
                                        short valueInt16;
                                        openRecording.GetSignalValue(loadMeasurementOutputsEntry.SaveSignal, out valueInt16);
                                        if (loggingDataTraceVerbose)
                                        {
                                            Trace.Trace("    Load parameter: {0}, time (UTC): {1}, Value: {2}", paramMeasurementOutputTimeHistory.Name, dateTimeZone.DateTime.ToString(DateTimeFormatTrace), valueInt16);
                                        }

                                        // Int16 scalars follow the same create-or-overwrite
                                        // pattern as Boolean, with the value read straight from
                                        // the saved signal.
                                        var mMeasurementDataInt16Record = dataBuffer.RecordsInt16[nLoad][nCount];
                                        if (mMeasurementDataInt16Record == null)
                                        {
                                            dataBuffer.RecordsInt16[nLoad][nCount] = new TimeHistoryRecordInt16User(dateTimeZone, valueInt16, false, readDataBreak, null);
                                        }
                                        else
                                        {
                                            mMeasurementDataInt16Record.Time = dateTimeZone;
                                            mMeasurementDataInt16Record.ValueInt16 = valueInt16;
                                            mMeasurementDataInt16Record.Undefined = false;
                                            mMeasurementDataInt16Record.DataBreak = readDataBreak;
                                            mMeasurementDataInt16Record.UserObject = null;
                                        }
                                    }
                                    else if (paramMeasurementOutputTimeHistory.Rank == 1)
                                    {
                                        // Vector values are read into a buffer held per output.
                                        // The record's Value is set to that same array.
                                        openRecording.GetSignalValue(loadMeasurementOutputsEntry.SaveSignal, ref dataBuffer.DataVectorInt16[nLoad]);
                                        // The vector is traced from the buffer it was just read
                                        // into.
                                        if (loggingDataTraceVerbose)
                                        {
                                            string valueString = "";
                                            short[] int16Values = dataBuffer.DataVectorInt16[nLoad];
                                            foreach (short int16Value in int16Values)
                                            {
                                                valueString += string.Format("{0};", int16Value);
                                            }
                                            Trace.Trace("    Load parameter: {0}, time (UTC): {1}, Value: {2}", paramMeasurementOutputTimeHistory.Name, dateTimeZone.DateTime.ToString(DateTimeFormatTrace), valueString);
                                        }

                                        // Whether new or reused, the record's Value is set to the
                                        // per-output array in DataVectorInt16.
                                        ITimeHistoryRecordVectorInt16 mMeasurementDataVectorInt16Record = dataBuffer.RecordsVectorInt16[nLoad][nCount];
                                        if (mMeasurementDataVectorInt16Record == null)
                                        {
                                            // A new vector record is created with the output's
                                            // shared vector buffer as its value.
                                            dataBuffer.RecordsVectorInt16[nLoad][nCount] = new TimeHistoryRecordVectorInt16User(dateTimeZone, dataBuffer.DataVectorInt16[nLoad], false, readDataBreak, null);
                                        }
                                        else
                                        {
                                            mMeasurementDataVectorInt16Record.Time = dateTimeZone;
                                            mMeasurementDataVectorInt16Record.Value = dataBuffer.DataVectorInt16[nLoad];
                                            mMeasurementDataVectorInt16Record.Undefined = false;
                                            mMeasurementDataVectorInt16Record.DataBreak = readDataBreak;
                                            mMeasurementDataVectorInt16Record.UserObject = null;
                                        }
                                    }
                                    break;

                                case ParameterDataType.Int32:
                                    if (paramMeasurementOutputTimeHistory.Rank == 0)
                                    {
                                        int valueInt32;
                                        // Int32 scalars are read straight from the saved signal.
                                        openRecording.GetSignalValue(loadMeasurementOutputsEntry.SaveSignal, out valueInt32);
                                        if (loggingDataTraceVerbose)
                                        {
                                            Trace.Trace("    Load parameter: {0}, time (UTC): {1}, Value: {2}", paramMeasurementOutputTimeHistory.Name, dateTimeZone.DateTime.ToString(DateTimeFormatTrace), valueInt32);
                                        }

                                        ITimeHistoryRecordInt32 mMeasurementDataInt32Record = dataBuffer.RecordsInt32[nLoad][nCount];
                                        if (mMeasurementDataInt32Record == null)
                                        {
                                            dataBuffer.RecordsInt32[nLoad][nCount] = new TimeHistoryRecordInt32User(dateTimeZone, valueInt32, false, readDataBreak, null);
                                        }
                                        else
                                        {
                                            mMeasurementDataInt32Record.Time = dateTimeZone;
                                            mMeasurementDataInt32Record.ValueInt32 = valueInt32;
                                            mMeasurementDataInt32Record.Undefined = false;
                                            mMeasurementDataInt32Record.DataBreak = readDataBreak;
                                            mMeasurementDataInt32Record.UserObject = null;
                                        }
                                    }
                                    else if (paramMeasurementOutputTimeHistory.Rank == 1)
                                    {
                                        // GetSignalValue fills the per-output array in
                                        // DataVectorInt32 passed by ref.
                                        openRecording.GetSignalValue(loadMeasurementOutputsEntry.SaveSignal, ref dataBuffer.DataVectorInt32[nLoad]);
                                        if (loggingDataTraceVerbose)
                                        {
                                            string valueString = "";
                                            int[] int32Values = dataBuffer.DataVectorInt32[nLoad];
                                            foreach (int int32Value in int32Values)
                                            {
                                                valueString += string.Format("{0};", int32Value);
                                            }
                                            Trace.Trace("    Load parameter: {0}, time (UTC): {1}, Value: {2}", paramMeasurementOutputTimeHistory.Name, dateTimeZone.DateTime.ToString(DateTimeFormatTrace), valueString);
                                        }

                                        // Int32 vector records follow the same create-or-overwrite
                                        // pattern as the Int16 vectors.
                                        ITimeHistoryRecordVectorInt32 mMeasurementDataVectorInt32Record = dataBuffer.RecordsVectorInt32[nLoad][nCount];
                                        if (mMeasurementDataVectorInt32Record == null)
                                        {
                                            dataBuffer.RecordsVectorInt32[nLoad][nCount] = new TimeHistoryRecordVectorInt32User(dateTimeZone, dataBuffer.DataVectorInt32[nLoad], false, readDataBreak, null);
                                        }
                                        else
                                        {
                                            mMeasurementDataVectorInt32Record.Time = dateTimeZone;
                                            mMeasurementDataVectorInt32Record.Value = dataBuffer.DataVectorInt32[nLoad];
                                            mMeasurementDataVectorInt32Record.Undefined = false;
                                            mMeasurementDataVectorInt32Record.DataBreak = readDataBreak;
                                            mMeasurementDataVectorInt32Record.UserObject = null;
                                        }
                                    }
                                    break;

                                case ParameterDataType.Double:
                                    if (paramMeasurementOutputTimeHistory.Rank == 0)
                                    {
                                        double valueDouble;
                                        // Double scalars are read straight from the saved signal
                                        // and stored like the other scalars.
                                        openRecording.GetSignalValue(loadMeasurementOutputsEntry.SaveSignal, out valueDouble);
                                        if (loggingDataTraceVerbose)
                                        {
                                            Trace.Trace("    Load parameter: {0}, time (UTC): {1}, Value: {2}", paramMeasurementOutputTimeHistory.Name, dateTimeZone.DateTime.ToString(DateTimeFormatTrace), valueDouble);
                                        }

                                        ITimeHistoryRecordDouble mMeasurementDataDoubleRecord = dataBuffer.RecordsDouble[nLoad][nCount];
                                        if (mMeasurementDataDoubleRecord == null)
                                        {
                                            dataBuffer.RecordsDouble[nLoad][nCount] = new TimeHistoryRecordDoubleUser(dateTimeZone, valueDouble, false, readDataBreak, null);
                                        }
                                        else
                                        {
                                            mMeasurementDataDoubleRecord.Time = dateTimeZone;
                                            mMeasurementDataDoubleRecord.ValueDouble = valueDouble;
                                            mMeasurementDataDoubleRecord.Undefined = false;
                                            mMeasurementDataDoubleRecord.DataBreak = readDataBreak;
                                            mMeasurementDataDoubleRecord.UserObject = null;
                                        }
                                    }
                                    break;

                                case ParameterDataType.DateTimeZone:
                                    if (paramMeasurementOutputTimeHistory.Rank == 0)
                                    {
                                        // The start and stop profiles are filled from the
                                        // log-period descriptor. Any other DateTimeZone output is
                                        // read from its saved signal.
                                        if ((paramMeasurementOutputTimeHistory == paramStartDateTimeProfile) || (paramMeasurementOutputTimeHistory == paramStopDateTimeProfile))
                                        {
                                            // Special case: use EnvLogPeriodDescriptor
                                            DateTime loadDateTime = DateTime.MinValue;
                                            // The descriptor is looked up once per record and then
                                            // shared by the start, stop and elapsed-time profiles.
                                            if (envLogPeriodDescriptor == null)
                                            {
                                                if (dataDescriptors == null)
                                                {
                                                    dataDescriptors = openRecording.GetChangedDataDescriptors();
                                                }
                                                // The start and stop profiles come from the
                                                // log-period descriptor when it changed at this
                                                // record. Otherwise the start falls back to the
                                                // record time, and the stop to the record time plus
                                                // the reference period.
                                                envLogPeriodDescriptor = (EnvLogPeriodDescriptor)dataDescriptors[632304250450000000L, 0, 0, 0];
                                            }

                                            // A changed descriptor gives the recorded log-period
                                            // start. Without one, the record's own time is used.
                                            if (paramMeasurementOutputTimeHistory == paramStartDateTimeProfile)
                                            {
                                                if (envLogPeriodDescriptor != null)
                                                {
                                                    loadDateTime = envLogPeriodDescriptor.StartTime;
                                                }
                                                else
                                                {
                                                    loadDateTime = dateTimeZone.DateTime;
                                                }
                                            }
                                            else if (paramMeasurementOutputTimeHistory == paramStopDateTimeProfile)
                                            {
                                                // A changed descriptor gives the recorded log-period
                                                // stop.
                                                if (envLogPeriodDescriptor != null)
                                                {
                                                    loadDateTime = envLogPeriodDescriptor.StopTime;
                                                }
                                                else
                                                {
                                                    // The fallback stop time is one period after the
                                                    // record time. For a 60 s period and a record at
                                                    // 10:00:00, the stop is 10:01:00.
                                                    loadDateTime = dateTimeZone.DateTime + firstParamPeriod;
                                                }
                                            }
                                            else
                                            {
                                                throw new InvalidOperationException(string.Format("MeasurementMachineLogging.LoadLoggingData - Unknown DateTimeZone parameter: {0} to load from logged data", paramMeasurementOutputTimeHistory.Name));
                                            }

                                            if (loggingDataTraceVerbose)
                                            {
                                                Trace.Trace("    Load parameter: {0}, time (UTC): {1}, DateTime (UTC): {2}", paramMeasurementOutputTimeHistory.Name, dateTimeZone.DateTime.ToString(DateTimeFormatTrace), loadDateTime.ToString(DateTimeFormatTrace));
                                            }

                                            // val1 is one DateTimeZone object reused for every
                                            // record in this pass, with only its DateTime changed.
                                            val1.DateTime = loadDateTime;
                                            // Every DateTimeZone record written in this pass is
                                            // given val1 as its value.
                                            ITimeHistoryRecordDateTimeZone mMeasurementDataDateTimeZoneRecord = dataBuffer.RecordsDateTimeZone[nLoad][nCount];
                                            if (mMeasurementDataDateTimeZoneRecord == null)
                                            {
                                                // New records for the start and stop profiles are
                                                // always marked defined, even if the descriptor time
                                                // is DateTime.MinValue.
                                                dataBuffer.RecordsDateTimeZone[nLoad][nCount] = new TimeHistoryRecordDateTimeZoneUser(dateTimeZone, val1, false, readDataBreak, null);
                                            }
                                            else
                                            {
                                                mMeasurementDataDateTimeZoneRecord.Time = dateTimeZone;
                                                mMeasurementDataDateTimeZoneRecord.ValueDateTimeZone = val1;
                                                mMeasurementDataDateTimeZoneRecord.Undefined = false;
                                                mMeasurementDataDateTimeZoneRecord.DataBreak = readDataBreak;
                                                mMeasurementDataDateTimeZoneRecord.UserObject = null;
                                            }
                                        }
                                        else
                                        {
                                            // DateTimeZone outputs other than the two profiles
                                            // must have a SaveSignal to read from.
                                            DateTimeZone mLoadDateTimeZoneValue;
                                            openRecording.GetSignalValue(loadMeasurementOutputsEntry.SaveSignal, out mLoadDateTimeZoneValue);
                                            if (loggingDataTraceVerbose)
                                            {
                                                Trace.Trace("    Load parameter: {0}, time (UTC): {1}, DateTime (UTC): {2}", paramMeasurementOutputTimeHistory.Name, dateTimeZone.DateTime.ToString(DateTimeFormatTrace), mLoadDateTimeZoneValue.DateTime.ToString(DateTimeFormatTrace));
                                            }

                                            // Only the DateTime of the stored value is kept. The
                                            // zone and UTC mode come from val1, which were taken
                                            // from StartDateTime.
                                            val1.DateTime = mLoadDateTimeZoneValue.DateTime;
                                            ITimeHistoryRecordDateTimeZone mMeasurementDataDateTimeZoneRecord = dataBuffer.RecordsDateTimeZone[nLoad][nCount];
                                            if (mMeasurementDataDateTimeZoneRecord == null)
                                            {
                                                // A newly created record is marked undefined when
                                                // the stored time is DateTime.MinValue. A reused
                                                // record is always set to defined.
                                                var undefined = val1.DateTime == DateTime.MinValue ? true : false;
                                                dataBuffer.RecordsDateTimeZone[nLoad][nCount] = new TimeHistoryRecordDateTimeZoneUser(dateTimeZone, val1, undefined, readDataBreak, null);
                                            }
                                            else
                                            {
                                                mMeasurementDataDateTimeZoneRecord.Time = dateTimeZone;
                                                mMeasurementDataDateTimeZoneRecord.ValueDateTimeZone = val1;
                                                mMeasurementDataDateTimeZoneRecord.Undefined = false;
                                                mMeasurementDataDateTimeZoneRecord.DataBreak = readDataBreak;
                                                mMeasurementDataDateTimeZoneRecord.UserObject = null;
                                            }
                                        }
                                    }
                                    break;

                                case ParameterDataType.TimeSpan:
                                    if (paramMeasurementOutputTimeHistory.Rank == 0)
                                    {
                                        // The log-period descriptor is fetched here in the same
                                        // way as for the start and stop profiles, before the
                                        // parameter's identity is checked.
                                        if (envLogPeriodDescriptor == null)
                                        {
                                            if (dataDescriptors == null)
                                            {
                                                dataDescriptors = openRecording.GetChangedDataDescriptors();
                                            }
                                            envLogPeriodDescriptor = (EnvLogPeriodDescriptor)dataDescriptors[632304250450000000L, 0, 0, 0];
                                        }

                                        TimeSpan mLoadTimeSpan;
                                        // The elapsed-time profile is the only TimeSpan parameter
                                        // that can be loaded. Any other TimeSpan parameter in the
                                        // load set throws.
                                        if (paramMeasurementOutputTimeHistory == paramElapsedTimeProfile)
                                        {
                                            if (envLogPeriodDescriptor != null)
                                            {
                                                mLoadTimeSpan = envLogPeriodDescriptor.ElapsedTime;
                                            }
                                            else
                                            {
                                                // When the descriptor has no change at this record,
                                                // the elapsed time falls back to the reference
                                                // period.
                                                mLoadTimeSpan = firstParamPeriod;
                                            }
                                        }
                                        else
                                        {
                                            throw new InvalidOperationException(string.Format("MeasurementMachineLogging.LoadLoggingData - Unknown TimeSpan parameter: {0} to load from logged data", paramMeasurementOutputTimeHistory.Name));
                                        }

                                        if (loggingDataTraceVerbose)
                                        {
                                            Trace.Trace("    {0}, time (UTC): {1}, TimeSpan: {2}", paramMeasurementOutputTimeHistory.Name, dateTimeZone.DateTime.ToString(DateTimeFormatTrace), mLoadTimeSpan.ToString());
                                        }

                                        // The elapsed-time record follows the same
                                        // create-or-overwrite pattern as the other types.
                                        ITimeHistoryRecordTimeSpan mMeasurementDataTimeSpanRecord = dataBuffer.RecordsTimeSpan[nLoad][nCount];
                                        if (mMeasurementDataTimeSpanRecord == null)
                                        {
                                            dataBuffer.RecordsTimeSpan[nLoad][nCount] = new TimeHistoryRecordTimeSpanUser(dateTimeZone, mLoadTimeSpan, false, readDataBreak, null);
                                        }
                                        else
                                        {
                                            mMeasurementDataTimeSpanRecord.Time = dateTimeZone;
                                            mMeasurementDataTimeSpanRecord.ValueTimeSpan = mLoadTimeSpan;
                                            mMeasurementDataTimeSpanRecord.Undefined = false;
                                            mMeasurementDataTimeSpanRecord.DataBreak = readDataBreak;
                                            mMeasurementDataTimeSpanRecord.UserObject = null;
                                        }
                                    }
                                    break;

                                default:
                                    break;
                            }
                            #endregion
                        }
                    }
                }

                // The count is raised once per stored record, even when no output produced a value
                // for it. This keeps the buffer indices of all outputs aligned on the same record.
                ++nCount;

                // NextRecord returning true is taken as having no further record. The loop ends
                // before GetTime would read past the data.
                if ((readTime > seekEndTime) || (openRecording.NextRecord() == true))
                {
                    // At this point the current record has already been counted, so a recording
                    // that ends after five records leaves nCount at 5.
                    break;
                }
                // The next record's offset and break flag are read here. The while condition then
                // stops the loop once the offset passes the end or nCount reaches
                // recordsToBeLoaded.
                openRecording.GetTime(out readTime, out readDataBreak);
            }
            // The read timing section closes before the empty check, so it is recorded even when
            // nothing was read.
            ModelPerformance.End("LoadLoggingData Read " + firstParamPeriodString);
            // No record was read. The histories were already emptied above, so they stay empty.
            if (nCount == 0)
            {
                if (loggingDataTraceInfo)
                {
                    Trace.Trace("LoadLoggingData - No data found in data file");
                }
                // false is returned with the histories empty, since the first pass cleared them
                // before reading.
                return false;
            }

            ModelPerformance.Start("LoadLoggingData Update Params " + firstParamPeriodString);

            // Update parameters with loaded data
            for (int nLoad = 0; nLoad < nLoadOutputs; ++nLoad)
            {
                // In the third pass, each eligible output's buffered records are merged into its
                // history.
                MeasurementOutput loadMeasurementOutputsEntry = loadMeasurementOutputs[nLoad];

                IParameterTimeHistory paramMeasurementOutputTimeHistory = loadMeasurementOutputsEntry.ParameterTimeHistory;

                if (paramMeasurementOutputTimeHistory != null)
                {
                    // The same test as in the two passes before, so only slots filled during the
                    // read are merged.
                    if (
                            (
                                ((loadMeasurementOutputsEntry.Save == true) && (loadMeasurementOutputsEntry.SaveSignal != null))
                                ||
                                (
                                    (paramMeasurementOutputTimeHistory == paramStartDateTimeProfile)
                                    || (paramMeasurementOutputTimeHistory == paramStopDateTimeProfile)
                                    || (paramMeasurementOutputTimeHistory == paramElapsedTimeProfile)
                                    || (paramMeasurementOutputTimeHistory == paramOverloadProfile)
                                )
                            )
                            && (loadMeasurementOutputsEntry.InUse == true)
                        )
                    {
                        // The period is taken per output so the gap check in the trace compares
                        // each history against its own spacing.
                        firstParamPeriod = paramMeasurementOutputTimeHistory.Period;

                        // The insert range is valuesToRemove through valuesToLoad, inclusive, in
                        // this output's buffer slot. It starts as the full range read, 0 through
                        // nCount - 1.
                        int valuesToRemove = 0;
                        // This is the index of the last record read, not a count. The buffer slots
                        // 0..nCount-1 hold this pass's records. Slots beyond them may still hold
                        // records from an earlier call.
                        int valuesToLoad = nCount - 1;
                        // The overlap trimming only applies when the history still holds entries.
                        // Otherwise all records read are inserted as they are.
                        if (paramMeasurementOutputTimeHistory.NumberEntries > 0)
                        {
                            // A buffer array is only picked when the history still holds entries,
                            // which happens when something other than this loader put them there
                            // after the clearing in the first pass.
                            ITimeHistoryRecord[] mMeasurementOutputsArray = null;
                            switch (paramMeasurementOutputTimeHistory.DataType)
                            {
                                case ParameterDataType.Boolean:
                                    if (paramMeasurementOutputTimeHistory.Rank == 0)
                                    {
                                        // Each data type and rank maps to the same typed record
                                        // array that the read pass filled for this slot.
                                        mMeasurementOutputsArray = dataBuffer.RecordsBoolean[nLoad];
                                    }
                                    break;

                                case ParameterDataType.Int16:
                                    if (paramMeasurementOutputTimeHistory.Rank == 0)
                                    {
                                        mMeasurementOutputsArray = dataBuffer.RecordsInt16[nLoad];
                                    }
                                    else if (paramMeasurementOutputTimeHistory.Rank == 1)
                                    {
                                        mMeasurementOutputsArray = dataBuffer.RecordsVectorInt16[nLoad];
                                    }
                                    break;

                                case ParameterDataType.Int32:
                                    if (paramMeasurementOutputTimeHistory.Rank == 0)
                                    {
                                        mMeasurementOutputsArray = dataBuffer.RecordsInt32[nLoad];
                                    }
                                    else if (paramMeasurementOutputTimeHistory.Rank == 1)
                                    {
                                        mMeasurementOutputsArray = dataBuffer.RecordsVectorInt32[nLoad];
                                    }
                                    break;

                                case ParameterDataType.Double:
                                    if (paramMeasurementOutputTimeHistory.Rank == 0)
                                    {
                                        mMeasurementOutputsArray = dataBuffer.RecordsDouble[nLoad];
                                    }
                                    break;

                                case ParameterDataType.DateTimeZone:
                                    if (paramMeasurementOutputTimeHistory.Rank == 0)
                                    {
                                        mMeasurementOutputsArray = dataBuffer.RecordsDateTimeZone[nLoad];
                                    }
                                    break;

                                case ParameterDataType.TimeSpan:
                                    if (paramMeasurementOutputTimeHistory.Rank == 0)
                                    {
                                        mMeasurementOutputsArray = dataBuffer.RecordsTimeSpan[nLoad];
                                    }
                                    break;

                                default:
                                    // Unlike the read switch, an unhandled data type throws here,
                                    // because an output with no matching buffer cannot be merged.
                                    throw new InvalidOperationException(string.Format("MeasurementMachineLogging.LoadLoggingData - unhandled parameter data type: {0}", paramMeasurementOutputTimeHistory.DataType.ToString()));
                            }

                            // StartTime and EndTime are read without a null check. This relies on
                            // NumberEntries being above zero, as tested above.
                            DateTime measurementOutputsStartTime = paramMeasurementOutputTimeHistory.StartTime.DateTime;
                            DateTime measurementOutputsEndTime = paramMeasurementOutputTimeHistory.EndTime.DateTime;
                            // The first read record is at slot 0, because valuesToRemove is still
                            // 0 here.
                            DateTime newArrayStartTime = mMeasurementOutputsArray[valuesToRemove].Time.DateTime;
                            // When the spans do not touch, as with history 10:00–10:10 and read
                            // records 10:30–10:40, the full range 0 through nCount - 1 is inserted
                            // unchanged.
                            DateTime newArrayEndTime = mMeasurementOutputsArray[valuesToLoad].Time.DateTime;
                            // The two spans overlap unless one ends before the other begins. With
                            // history 10:00–10:10 and read records 10:05–10:20, they overlap, so
                            // only the read records whose time lies outside the history span are
                            // kept for insertion.
                            if (!((measurementOutputsStartTime > newArrayEndTime) || (newArrayStartTime > measurementOutputsEndTime)))
                            {
                                // The overlap trace shows both spans, so it can be seen how the
                                // kept range was chosen.
                                if (loggingDataTraceInfo)
                                {
                                    Trace.Trace(string.Format("LoadLoggingData - Parameter: {0}, Overlap between data read and current parameter content", paramMeasurementOutputTimeHistory.Name));
                                    Trace.Trace(string.Format("    Parameter Start Time: {0}, Parameter End Time: {1}, Data Start Time: {2}, Data End Time: {3}",
                                        measurementOutputsStartTime.ToString(DateTimeFormatTrace), measurementOutputsEndTime.ToString(DateTimeFormatTrace), newArrayStartTime.ToString(DateTimeFormatTrace), newArrayEndTime.ToString(DateTimeFormatTrace)));
                                }

                                // If only one record was read and it overlaps the history, it is
                                // already shown. Setting the start past the end makes the insert
                                // count below zero, so nothing is inserted.
                                if (valuesToRemove == valuesToLoad)
                                {
                                    valuesToRemove = valuesToLoad + 1;
                                }
                                else
                                {
                                    // The two indices mark the first and last read records that
                                    // lie outside the history span. Anything between them is kept,
                                    // even a record that falls inside the span.
                                    int mRemoveStartItem = valuesToRemove;
                                    int mRemoveEndItem = valuesToLoad;  // inclusive...
                                    // This stays false when every read record lies inside the
                                    // history span.
                                    bool foundDifferenceStart = false;
                                    // This scans forward for the first read record whose time
                                    // falls outside the current history span. Records before it
                                    // duplicate entries the history already has.
                                    for (int nRemove = valuesToRemove; nRemove <= valuesToLoad; ++nRemove)
                                    {
                                        DateTime mEntryTime = mMeasurementOutputsArray[nRemove].Time.DateTime;
                                        if ((mEntryTime < measurementOutputsStartTime) || (mEntryTime > measurementOutputsEndTime))
                                        {
                                            mRemoveStartItem = nRemove;
                                            foundDifferenceStart = true;
                                            break;
                                        }
                                    }
                                    if (foundDifferenceStart == true)
                                    {
                                        // find difference end...
                                        for (int mRemoveEnd = valuesToLoad; mRemoveEnd >= mRemoveStartItem; --mRemoveEnd)
                                        {
                                            DateTime mEntryTime = mMeasurementOutputsArray[mRemoveEnd].Time.DateTime;
                                            if ((mEntryTime < measurementOutputsStartTime) || (mEntryTime > measurementOutputsEndTime))
                                            {
                                                mRemoveEndItem = mRemoveEnd;
                                                break;
                                            }
                                        }

                                        // With read records 09:50 to 10:05 against history
                                        // 10:00–10:10, the forward scan stops at slot 0 and the
                                        // backward scan at slot 9 (09:59), so slots 0 to 9 are
                                        // kept.
                                        valuesToRemove = mRemoveStartItem;
                                        valuesToLoad = mRemoveEndItem;  // actually starts at the point of first different time, and ends on last different time
                                    }
                                    else
                                    {
                                        // Every read record lies inside the current history span.
                                        // As in the single-record case, the range is left empty so
                                        // nothing is inserted.
                                        valuesToRemove = valuesToLoad + 1;
                                    }

                                    if (loggingDataTraceInfo)
                                    {

                                        // For an empty range the trace prints a start one above
                                        // the end, such as from 5 to 4.
                                        Trace.Trace("    Inserting records read from index: {0} to index: {1}", valuesToRemove, valuesToLoad);
                                    }

                                    // in case we found some difference...
                                    if (valuesToRemove > 0)
                                    {
                                        // The kept records are moved down so that they begin at
                                        // slot 0, because the insert below takes its count from
                                        // the front of the array. For the range 6 to 15, slot 6
                                        // moves to 0 and slot 15 to 9. A range that already starts
                                        // at 0 is not moved.
                                        for (int nLoad2 = valuesToRemove; nLoad2 <= valuesToLoad; ++nLoad2)
                                        {
                                            // Only Time and Value are copied. Undefined, DataBreak
                                            // and UserObject stay as they were on the target slot.
                                            mMeasurementOutputsArray[nLoad2 - valuesToRemove].Time = mMeasurementOutputsArray[nLoad2].Time;
                                            mMeasurementOutputsArray[nLoad2 - valuesToRemove].Value = mMeasurementOutputsArray[nLoad2].Value;
                                        }
                                    }
                                }
                            }
                        }

                        // This is the number of records inserted from the front of the buffer.
                        // With 5 records read and nothing removed, the count is 4 - 0 + 1 = 5.
                        // With a kept range of 2..3 it is 2. After an empty range such as 5..4 it
                        // is 0.
                        int valueToLoad = valuesToLoad - valuesToRemove + 1; // in case we got nothing and the new array of one item
                        // A count of zero or less means every read record was already in the
                        // history, so that history is left as it was.
                        if (valueToLoad > 0)
                        {
                            // The insert switch uses the same type and rank mapping as the
                            // selection switch above. A rank other than 0 or 1 inserts nothing.
                            switch (paramMeasurementOutputTimeHistory.DataType)
                            {
                                case ParameterDataType.Boolean:
                                    if (paramMeasurementOutputTimeHistory.Rank == 0)
                                    {
                                        // The count passed covers the records at the front of the
                                        // slot, after any move.
                                        paramMeasurementOutputTimeHistory.Insert(dataBuffer.RecordsBoolean[nLoad], valueToLoad);
                                    }
                                    break;

                                case ParameterDataType.Int16:
                                    if (paramMeasurementOutputTimeHistory.Rank == 0)
                                    {
                                        paramMeasurementOutputTimeHistory.Insert(dataBuffer.RecordsInt16[nLoad], valueToLoad);
                                    }
                                    else if (paramMeasurementOutputTimeHistory.Rank == 1)
                                    {
                                        paramMeasurementOutputTimeHistory.Insert(dataBuffer.RecordsVectorInt16[nLoad], valueToLoad);
                                    }
                                    break;

                                case ParameterDataType.Int32:
                                    if (paramMeasurementOutputTimeHistory.Rank == 0)
                                    {
                                        paramMeasurementOutputTimeHistory.Insert(dataBuffer.RecordsInt32[nLoad], valueToLoad);
                                    }
                                    else if (paramMeasurementOutputTimeHistory.Rank == 1)
                                    {
                                        paramMeasurementOutputTimeHistory.Insert(dataBuffer.RecordsVectorInt32[nLoad], valueToLoad);
                                    }
                                    break;

                                case ParameterDataType.Double:
                                    if (paramMeasurementOutputTimeHistory.Rank == 0)
                                    {
                                        paramMeasurementOutputTimeHistory.Insert(dataBuffer.RecordsDouble[nLoad], valueToLoad);
                                    }
                                    break;

                                case ParameterDataType.DateTimeZone:
                                    if (paramMeasurementOutputTimeHistory.Rank == 0)
                                    {
                                        paramMeasurementOutputTimeHistory.Insert(dataBuffer.RecordsDateTimeZone[nLoad], valueToLoad);
                                    }
                                    break;

                                case ParameterDataType.TimeSpan:
                                    if (paramMeasurementOutputTimeHistory.Rank == 0)
                                    {
                                        paramMeasurementOutputTimeHistory.Insert(dataBuffer.RecordsTimeSpan[nLoad], valueToLoad);
                                    }
                                    break;

                                default:
                                    throw new InvalidOperationException(string.Format("MeasurementMachineLogging.LoadLoggingData - unhandled parameter data type: {0}", paramMeasurementOutputTimeHistory.DataType.ToString()));
                            }

                            #region Logging 'LoadLoggingData - After loading parameter: Name of parameter' it's the 'history' (the main container) we traverse
                            // The info trace reports the history's span and count after the merge,
                            // then checks the spacing of neighbouring entries.
                            if (loggingDataTraceInfo)
                            {
                                int nNumberEntries = paramMeasurementOutputTimeHistory.NumberEntries;

                                Trace.Trace("LoadLoggingData - After loading parameter: {0}", paramMeasurementOutputTimeHistory.Name);
                                if (nNumberEntries > 0)
                                {
                                    // StartTime and EndTime are read here only when NumberEntries
                                    // is above zero.
                                    Trace.Trace("    Parameter.StartTime: {0}, EndTime: {1}, NumberEntries: {2}",
                                        paramMeasurementOutputTimeHistory.StartTime.DateTime.ToString(DateTimeFormatTrace), paramMeasurementOutputTimeHistory.EndTime.DateTime.ToString(DateTimeFormatTrace), paramMeasurementOutputTimeHistory.NumberEntries);

                                    // Neighbours are compared in pairs, starting from the second
                                    // entry. With a 60 s period, entries at 10:00 and 10:02 are
                                    // reported as 120 s apart against 60 s expected.
                                    for (int nCheck = 1; nCheck < nNumberEntries; ++nCheck)
                                    {
                                        ITimeHistoryRecord mPreviousTimeRecord = paramMeasurementOutputTimeHistory.Values(nCheck - 1);
                                        ITimeHistoryRecord mCheckTimeRecord = paramMeasurementOutputTimeHistory.Values(nCheck);
                                        // The trace reports neighbours that are not exactly one
                                        // period apart. These include gaps and overlaps left by
                                        // the merge.
                                        if ((mPreviousTimeRecord.Time.DateTime + firstParamPeriod) != mCheckTimeRecord.Time.DateTime)
                                        {
                                            Trace.Trace("    Record # {0}, Time: {1} and record # {2}, Time: {3} has time difference: {4} s (expected: {5} s)", nCheck - 1, mPreviousTimeRecord.Time.DateTime.ToString(DateTimeFormatTrace), nCheck, mCheckTimeRecord.Time.DateTime.ToString(DateTimeFormatTrace),
                                                (mCheckTimeRecord.Time.DateTime - mPreviousTimeRecord.Time.DateTime).TotalSeconds, firstParamPeriod.TotalSeconds);
                                        }
                                    }
                                }
                                else
                                {
                                    Trace.Trace("    No entries");
                                }
                            }
                            #endregion

                            #region Logging - 'LoadLoggingData - After loading parameter: Name of parameter, Number entries: x' it's the 'history' (the main container) we traverse
                            // The verbose dump lists every entry after the merge, in the same
                            // format as the dump taken before loading.
                            if (loggingDataTraceVerbose)
                            {
                                int nNumberEntries = paramMeasurementOutputTimeHistory.NumberEntries;
                                Trace.Trace("LoadLoggingData - After loading parameter: {0}, Number entries: {1}", paramMeasurementOutputTimeHistory.Name, nNumberEntries);
                                if (nNumberEntries > 0)
                                {
                                    for (int nPeriod = 0; nPeriod < nNumberEntries; ++nPeriod)
                                    {
                                        ITimeHistoryRecord val = paramMeasurementOutputTimeHistory.Values(nPeriod);
                                        switch (paramMeasurementOutputTimeHistory.DataType)
                                        {
                                            case ParameterDataType.String:
                                                break;

                                            case ParameterDataType.Object:
                                                break;

                                            case ParameterDataType.Array:
                                                break;

                                            case ParameterDataType.Boolean:
                                                if (paramMeasurementOutputTimeHistory.Rank == 0)
                                                {
                                                    Trace.Trace("    Time: {0}, Value: {1}", val.Time.DateTime.ToString(DateTimeFormatTrace), val.ValueBoolean);
                                                }
                                                break;

                                            case ParameterDataType.Int16:
                                                if (paramMeasurementOutputTimeHistory.Rank == 0)
                                                {
                                                    Trace.Trace("    Time: {0}, Value: {1}", val.Time.DateTime.ToString(DateTimeFormatTrace), val.ValueInt16);
                                                }
                                                else if (paramMeasurementOutputTimeHistory.Rank == 1)
                                                {
                                                    string valueString = "";
                                                    short[] int16Values = (short[])val.Value;
                                                    foreach (short int16Value in int16Values)
                                                    {
                                                        valueString += string.Format("{0};", int16Value);
                                                    }
                                                    Trace.Trace("    Time: {0}, Value: {1}", val.Time.DateTime.ToString(DateTimeFormatTrace), valueString);
                                                }
                                                break;

                                            case ParameterDataType.Int32:
                                                if (paramMeasurementOutputTimeHistory.Rank == 0)
                                                {
                                                    Trace.Trace("    Time: {0}, Value: {1}", val.Time.DateTime.ToString(DateTimeFormatTrace), val.ValueInt32);
                                                }
                                                else if (paramMeasurementOutputTimeHistory.Rank == 1)
                                                {
                                                    string valueString = "";
                                                    int[] int32Values = (int[])val.Value;
                                                    foreach (int int32Value in int32Values)
                                                    {
                                                        valueString += string.Format("{0};", int32Value);
                                                    }
                                                    Trace.Trace("    Time: {0}, Value: {1}", val.Time.DateTime.ToString(DateTimeFormatTrace), valueString);
                                                }
                                                break;

                                            case ParameterDataType.Double:
                                                if (paramMeasurementOutputTimeHistory.Rank == 0)
                                                {
                                                    Trace.Trace("    Time: {0}, Value: {1}", val.Time.DateTime.ToString(DateTimeFormatTrace), val.ValueDouble);
                                                }
                                                break;

                                            case ParameterDataType.DateTimeZone:
                                                if (paramMeasurementOutputTimeHistory.Rank == 0)
                                                {
                                                    Trace.Trace("    Time: {0}, Value: {1}", val.Time.DateTime.ToString(DateTimeFormatTrace), val.ValueDateTimeZone.DateTime.ToString(DateTimeFormatTrace));
                                                }
                                                break;

                                            case ParameterDataType.TimeSpan:
                                                if (paramMeasurementOutputTimeHistory.Rank == 0)
                                                {
                                                    Trace.Trace("    Time: {0}, Value: {1}", val.Time.DateTime.ToString(DateTimeFormatTrace), val.ValueTimeSpan.ToString());
                                                }
                                                break;

                                            default:
                                                break;
                                        }
                                    }
                                }
                                else
                                {
                                    Trace.Trace("    No entries");
                                }
                            }
                            #endregion
                        }
                    }
                }
            }
            // The update timing section closes once every output has been merged.
            ModelPerformance.End("LoadLoggingData Update Params " + firstParamPeriodString);
            // true means records were read and merged, even if some outputs had every read record
            // already present and inserted nothing.
            return true;
        }

        /// <summary>
        /// Replaces each marker type's history with the markers stored for the span. Returns false
        /// when there is no marker file or no markers, and true otherwise.
        /// </summary>
        private bool LoadMarkerData(DateTime startLoadTime, DateTime endLoadTime)
        {
            // Repeated loads of the same span are counted. From the third identical call in a row
            // a trace line is written.
            if ((startLoadTime == previousStartTime) && (endLoadTime == previousEndTime))
            {
                // The first call for a span leaves count at 0, the second raises it to 1, and the
                // third raises it to 2, which is the first value traced.
                ++count;
            }
            else
            {
                count = 0;
            }

            // Repeats are only traced, never refused, so the load below still runs every time.
            if (count > 1)
            {
                Trace.Trace("LoadMarkerData called [{0}] times for the same time period!!!", count);
            }
            // The span is recorded before the null check on the marker file, so repeated calls are
            // counted even when there is no file.
            previousEndTime = endLoadTime;
            previousStartTime = startLoadTime;

            // Without a marker file nothing is read and the marker histories keep their current
            // content.
            if (markerFile == null)
            {
                return false;
            }

            // Marker types are indexed by their position in MarkerDescriptions, and every per-type
            // array below has this many entries.
            int nMarkerDescriptions = LoggingSLMModel.NbrMarkerDescriptions;
            int[] measurementEventOutputInsert =  null;
            // One record array per marker type is built inside the lock and inserted into the
            // parameters after the lock is released.
            TimeHistoryRecordMarkerUser[][] mLoadArray = null;

            // Read from Storage
            lock (markerFile)
            {
                // The lock on markerFile covers reading the markers and building their records. It
                // ends before any parameter is changed.
                ModelPerformance.Start("LoadMarkerData Read");
                // GetMarkers returns the markers stored between the two times. An empty array is
                // taken as no markers.
                Marker[] mMarkers = markerFile.GetMarkers(startLoadTime, endLoadTime);
                ModelPerformance.End("LoadMarkerData Read");

                // When no markers are found, the marker histories are left unchanged rather than
                // cleared.
                if (mMarkers.Length < 1)
                {
                    // Returning from inside the lock statement releases the lock.
                    return false;
                }

                else
                {
                    // Allocation is timed separately from the read, so the two costs can be told
                    // apart.
                    ModelPerformance.Start("LoadMarkerData Allocate");
                    if (measurementEventOutputInsert == null || measurementEventOutputInsert.Length != nMarkerDescriptions)
                    {
                        measurementEventOutputInsert = new int[nMarkerDescriptions];
                    }

                    if ((mLoadArray == null) || (mLoadArray.Length != nMarkerDescriptions))
                    {
                        mLoadArray = new TimeHistoryRecordMarkerUser[nMarkerDescriptions][];
                    }
                    // The per-type buffers start at each parameter's capacity and are indexed by
                    // description position.
                    for (int i = 0; i < nMarkerDescriptions; ++i)
                    {
                        // MarkerDescriptions must have at least NbrMarkerDescriptions entries,
                        // since it is indexed from 0 up to that count.
                        string s = LoggingSLMModel.MarkerDescriptions[i].Name;
                        IParameterTimeHistory paramLoggingMarkerType = (IParameterTimeHistory)outputParameters[s];
                        // A marker type without an output parameter gets no buffer and keeps a
                        // count of 0, so the insert phase skips it.
                        if (paramLoggingMarkerType != null)
                        {
                            int nParamCapacity = paramLoggingMarkerType.Capacity;
                            int mPeriod = paramLoggingMarkerType.NumberEntries;

                            // Each type's insert count starts at 0 for this load.
                            measurementEventOutputInsert[i] = 0;

                            if (mLoadArray[i] == null || mLoadArray[i].Length != nParamCapacity)
                            {
                                mLoadArray[i] = new TimeHistoryRecordMarkerUser[nParamCapacity];
                            }
                        }
                    }
                    ModelPerformance.End("LoadMarkerData Allocate");

                    // StartDateTime provides the zone and UTC mode that marker times are shown
                    // with.
                    IParameter paramOutputStartDateTime = outputParameters["StartDateTime"];
                    // mMarkerDateTimeZone and mEndTimeDateTimeZone are each created once and
                    // reused for every marker in the loop below.
                    DateTimeZone mMarkerDateTimeZone = new DateTimeZone((DateTimeZone)paramOutputStartDateTime.Value);
                    DateTimeZone mEndTimeDateTimeZone = new DateTimeZone(mMarkerDateTimeZone);
                    DateTime mMarkerStartTime = DateTime.MinValue;
                    DateTime mMarkerEndTime;

                    foreach (var mMarker in mMarkers)
                    {
                        // Null entries in the marker array are skipped.
                        if (mMarker != null)
                        {
                            // Markers of an unknown type are skipped.
                            LoggingSLMModel.MarkerDescription loggingMarkerType = LoggingSLMModel.MarkerDescriptionById(mMarker.TypeID);

                            if (loggingMarkerType != null)
                            {
                                mMarkerStartTime = mMarker.StartTime;
                                mMarkerEndTime = mMarker.EndTime;
                                IParameterTimeHistory paramLoggingMarkerType;

                                // The parameter for a known marker type is used with no null
                                // check, so every type that MarkerDescriptionById returns must
                                // have an output parameter.
                                paramLoggingMarkerType = (IParameterTimeHistory)outputParameters[loggingMarkerType.Name];
                                int nParamCapacity = paramLoggingMarkerType.Capacity;

                                // The description's Index must equal its position in
                                // MarkerDescriptions, because the counts and arrays are indexed by
                                // that position.
                                int loggingMarkerTypeIndex = loggingMarkerType.Index;

                                // All records share the two DateTimeZone objects. Their DateTime
                                // is overwritten for every marker.
                                mMarkerDateTimeZone.DateTime = mMarker.StartTime;
                                // The marker's end time is kept next to its start in the marker
                                // value. The record's own Time is the start.
                                mEndTimeDateTimeZone.DateTime = mMarker.EndTime;

                                IParameterMarkerData mMarkerValue = new ParameterMarkerData(mMarkerDateTimeZone, mEndTimeDateTimeZone);

                                // The annotation stays null for marker types whose AnnotationType
                                // is None.
                                object mMarkerAnnotation = null;
                                if (loggingMarkerType.AnnotationType != PersistentDataAnnotationType.None)
                                {
                                    // Annotations are looked up only for marker types that carry
                                    // one, using the template's current annotation container.
                                    mMarkerAnnotation = templateModel.ProfileAnnotationContainers[templateModel.CurrentProfileAnnotationContainer].GetAnnotation(mMarker.Value, loggingMarkerType.AnnotationType);
                                }
                                // The buffer grows by one capacity when full. With capacity 100
                                // and 100 markers stored, it grows to 200.
                                if (measurementEventOutputInsert[loggingMarkerTypeIndex] >= mLoadArray[loggingMarkerTypeIndex].Length)
                                {
                                    // Array.Copy moves the records already stored, so their order
                                    // is kept in the larger buffer.
                                    TimeHistoryRecordMarkerUser[] mExpandArray = new TimeHistoryRecordMarkerUser[measurementEventOutputInsert[loggingMarkerTypeIndex] + nParamCapacity];
                                    Array.Copy(mLoadArray[loggingMarkerTypeIndex], 0, mExpandArray, 0, measurementEventOutputInsert[loggingMarkerTypeIndex]);
                                    mLoadArray[loggingMarkerTypeIndex] = mExpandArray;
                                }
                                // Records are stored in the order GetMarkers returned them, one
                                // per marker of this type.
                                mLoadArray[loggingMarkerTypeIndex][measurementEventOutputInsert[loggingMarkerTypeIndex]] = new TimeHistoryRecordMarkerUser(mMarkerDateTimeZone, mMarkerValue, false, false, mMarkerAnnotation);
                                // After the loop, each count holds the number of markers stored
                                // for that type in the span.
                                measurementEventOutputInsert[loggingMarkerTypeIndex]++;
                            }
                        }
                    }
                }
            }

            // In the second phase, outside the lock, each marker type's history is cleared and
            // refilled in description order.
            int nMarkerDescriptions_i = nMarkerDescriptions;
            for (int nMarkerDescription = 0; nMarkerDescription < nMarkerDescriptions_i; ++nMarkerDescription)
            {
                // Types are looked up by name again, so a type without an output parameter is
                // skipped here as it was during allocation.
                string s = LoggingSLMModel.MarkerDescriptions[nMarkerDescription].Name;
                IParameterTimeHistory paramLoggingMarkerType = (IParameterTimeHistory)outputParameters[s];
                if (paramLoggingMarkerType != null)
                {
                    // The assignment needs no cast, so a time history can be used as an
                    // IParameterLock. Lock and Unlock are both called with true.
                    IParameterLock paramAsParameterLock = paramLoggingMarkerType;
                    // The parameter is locked while it is cleared and refilled, and the finally
                    // block unlocks it on every path, including the continue for types with no
                    // markers.
                    paramAsParameterLock.Lock(true);
                    // The try block makes sure the matching Unlock runs even if Remove or Insert
                    // throws.
                    try
                    {
                        // Capacity decides below whether the markers fit into one insert call.
                        int nParamCapacity = paramLoggingMarkerType.Capacity;
                        int mParamNumberEntries = paramLoggingMarkerType.NumberEntries;
                        if (mParamNumberEntries != 0)
                        {
                            // Existing markers of each type are cleared before the new set is
                            // inserted. A type with no markers in the span therefore ends up
                            // empty.
                            paramLoggingMarkerType.Remove(DateTime.MinValue, DateTime.MaxValue);
                        }

                        // In C#, a continue inside a try block still runs the finally block, so
                        // the parameter is unlocked.
                        if (measurementEventOutputInsert[nMarkerDescription] == 0)
                        {
                            continue;
                        }

                        // Up to capacity, markers are inserted in one call. The rest are inserted
                        // one at a time.
                        if (measurementEventOutputInsert[nMarkerDescription] <= nParamCapacity)
                        {
                            // When the markers fit, they go in with one call covering the first
                            // count entries of the type's buffer.
                            paramLoggingMarkerType.Insert(mLoadArray[nMarkerDescription], measurementEventOutputInsert[nMarkerDescription]);
                        }
                        else
                        {
                            // With capacity 100 and 130 markers, this call inserts the first 100,
                            // and the loop below inserts the other 30 one at a time.
                            paramLoggingMarkerType.Insert(mLoadArray[nMarkerDescription], nParamCapacity);
                            TimeHistoryRecordMarkerUser[] mSampleArray = new TimeHistoryRecordMarkerUser[1];
                            // One one-element array is reused for each remaining marker, taken in
                            // buffer order from index capacity upward.
                            for (int nError = nParamCapacity; nError < measurementEventOutputInsert[nMarkerDescription]; ++nError)
                            {
                                mSampleArray[0] = mLoadArray[nMarkerDescription][nError];
                                paramLoggingMarkerType.Insert(mSampleArray, 1);
                            }
                        }
                    }
                    finally
                    {
                        // Unlock is called on every path through the try block, matching the Lock
                        // above.
                        paramAsParameterLock.Unlock(true);
                    }
                }
            }
            // true is returned once markers were found, even when every marker found was null or
            // of an unknown type.
            return true;
        }
        #endregion
    }
}
