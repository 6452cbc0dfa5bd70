/*
 * Loads report-period logged data from the currently selected open report recording into the
 * enhanced logging buffer. The three-time overload sorts the enhanced outputs into single-value
 * outputs, which are loaded at one instant, and 100-marker profile outputs, which are loaded over
 * a range. The other overload loads all outputs for one time history in a single call. Both hold
 * the display buffer's parameter-update critical section during the load when that buffer exists,
 * release it in finally, and set "UpdateFinished-Report" only after a successful load.
 */
using System;
using System.Collections;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv {

	internal partial class MeasurementMachineEnhancedLogging:MeasurementMachineLoggingCPB,IMeasurementMachine {
	    protected ReportLoggingDisplayBuffer reportLoggingDisplayBuffer;
		protected MeasurementOutput[] enhancedLoggingMeasurementOutputs;
		LoggedDataBuffer enhancedLoggedDataBuffer;

		/// <summary>
		/// Indexed by currentReportLoggingRecording; a null entry at that index makes both loaders
		/// return false before the critical section is entered.
		/// </summary>
		protected IStorageOpenRecording[] openReportLoggingRecording;
		protected int currentReportLoggingRecording;

		/// <summary>
		/// These four report histories are passed unchanged to each loggedDataAdmin.Load call in
		/// this file.
		/// </summary>
		protected IParameterTimeHistory paramStartDateTimeProfileReport;
		protected IParameterTimeHistory paramStopDateTimeProfileReport;
		protected IParameterTimeHistory paramElapsedTimeProfileReport;
		protected IParameterTimeHistory paramPersistentOverloadProfileReport;

		public bool LoadPeriodLoggedData(DateTime utcLoadTimeBegin,
                                         DateTime utcLoadTimeEnd,
											  DateTime utcLoadTimeCurrent) {
		  	ArrayList alsingle=new ArrayList();
			ArrayList almarkers=new ArrayList();
			MeasurementOutput[] measOutput;
			bool measurementLoaded=false;
			bool allMarkersLoaded=true;

			if(openReportLoggingRecording[currentReportLoggingRecording]==null)
				return false;

			if(reportLoggingDisplayBuffer!=null)
				reportLoggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
			try {
				for(int i=0;i<enhancedLoggingMeasurementOutputs.Length;i++) {
					IParameterTimeHistory timehst=enhancedLoggingMeasurementOutputs[i].ParameterTimeHistory;
					if(timehst==null)
						continue;

					// An in-use 100-capacity output is reloaded only when its history lacks a
					// start or end, the requested range does not cover the stored span, or the
					// current time falls outside that span. Example: with a stored span of
					// 10:00–11:00, a request for 09:30–11:30 with current 10:15 is skipped, but a
					// request for 10:10–11:00 reloads because its begin is later than the stored
					// start.
					if(timehst.Capacity==100 && enhancedLoggingMeasurementOutputs[i].ParameterInUse) {
						if(timehst.StartTime==null || timehst.EndTime==null || utcLoadTimeBegin>(DateTime)timehst.StartTime ||
							utcLoadTimeEnd<(DateTime)timehst.EndTime || utcLoadTimeCurrent<(DateTime)timehst.StartTime ||
							utcLoadTimeCurrent>(DateTime)timehst.EndTime) {

							almarkers.Add(enhancedLoggingMeasurementOutputs[i]);
						}
					}
					else if(timehst.Capacity==1 || enhancedLoggingMeasurementOutputs[i].ResultParameterInUse) {
						alsingle.Add(enhancedLoggingMeasurementOutputs[i]);
					}
				}

				if(alsingle.Count>0) {
					measOutput=(MeasurementOutput[])alsingle.ToArray(typeof(MeasurementOutput));
					// Single outputs are loaded as one marker at the current time, so begin and
					// end are both utcLoadTimeCurrent.
					measurementLoaded=loggedDataAdmin.Load(openReportLoggingRecording[currentReportLoggingRecording],
																		measOutput,
																		enhancedLoggedDataBuffer,
																		1,
																		OutputParameterGroupIndex.Report,
																		utcLoadTimeCurrent,
																		utcLoadTimeCurrent,
																		paramStartDateTimeProfileReport,
																		paramStopDateTimeProfileReport,
																		paramElapsedTimeProfileReport,
																		paramPersistentOverloadProfileReport,
						                                     			out allMarkersLoaded);
				}

				if(almarkers.Count>0) {
					measOutput=(MeasurementOutput[])almarkers.ToArray(typeof(MeasurementOutput));
					// When both lists are non-empty, this load overwrites measurementLoaded and
					// allMarkersLoaded, so the method's result and the MarkersLoaded flag follow
					// the marker load.
					measurementLoaded=loggedDataAdmin.Load(openReportLoggingRecording[currentReportLoggingRecording],
																		measOutput,
																		enhancedLoggedDataBuffer,
																		100,
																		OutputParameterGroupIndex.Report,
																		utcLoadTimeBegin,
																		utcLoadTimeEnd,
																		paramStartDateTimeProfileReport,
																		paramStopDateTimeProfileReport,
																		paramElapsedTimeProfileReport,
																		paramPersistentOverloadProfileReport,
						                                     			out allMarkersLoaded);
					model.SetupParameters["MarkersLoaded"].ValueBoolean=allMarkersLoaded;
				}

				return measurementLoaded;
			}
			finally {
				if(reportLoggingDisplayBuffer!=null)
				 	reportLoggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
				if(measurementLoaded)
					model.OutputParameters["UpdateFinished-Report"].ValueBoolean=true;
			}
		}

		public bool LoadPeriodLoggedData(IParameterTimeHistory paramTimeHistory,DateTime utcLoadTimeBegin,DateTime utcLoadTimeEnd) {
			bool measurementLoaded=false;
			bool allMarkersLoaded;

			if(openReportLoggingRecording[currentReportLoggingRecording]==null)
				return false;

			if(reportLoggingDisplayBuffer!=null)
				reportLoggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
			try {
				int markerscount;
				// Equal begin and end requests a single value; any other range requests 100
				// markers.
				if(utcLoadTimeBegin==utcLoadTimeEnd)
					markerscount=1;
				else
					markerscount=100;

				measurementLoaded=loggedDataAdmin.Load(openReportLoggingRecording[currentReportLoggingRecording],
																	paramTimeHistory,
																	enhancedLoggingMeasurementOutputs,
																	enhancedLoggedDataBuffer,
																	markerscount,
																	OutputParameterGroupIndex.Report,
																	utcLoadTimeBegin,
																	utcLoadTimeEnd,
																	true,
																	paramStartDateTimeProfileReport,
																	paramStopDateTimeProfileReport,
																	paramElapsedTimeProfileReport,
																	paramPersistentOverloadProfileReport,
						                                           out allMarkersLoaded);
				// MarkersLoaded is updated only for range loads, so a single-instant load leaves
				// it unchanged.
				if(utcLoadTimeBegin!=utcLoadTimeEnd)
					model.SetupParameters["MarkersLoaded"].ValueBoolean=allMarkersLoaded;
				return measurementLoaded;
			}
			finally {
				if(reportLoggingDisplayBuffer!=null)
				 	reportLoggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
				if(measurementLoaded)
					outputParameters["UpdateFinished-Report"].ValueBoolean=true;
			}
		}

		/// <summary>
		/// Toggles between two slot indices: 0 gives 1, and any other value, such as 1 or 5, gives
		/// 0.
		/// </summary>
		private int SwapIndex(int index) {
			if(index==0)
				return 1;
			else
				return 0;
		}
	}
}
