using System;
using System.Collections;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Storage;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// Enhanced logging SLM measurement machine: the report (period) recording.
	/// </summary>
	internal partial class MeasurementMachineEnhancedLoggingSLM : MeasurementMachineLoggingSLM, IMeasurementMachine
	{
		/// <summary>
		/// Returns false and leaves openRecording null when the folder has no report (period)
		/// recording; otherwise the recording is opened read-only and its groups are bound to the
		/// output parameters.
		/// </summary>
		public bool OpenThePeriodLoggingRecording(IStorageFolder projectFolder, out IStorageOpenRecording openRecording)
		{
			openRecording = null;
			IStorageRecording storageRecording = projectFolder.GetRecording(LoggingSLMModel.PeriodLoggingDataName);
			if (storageRecording == null)
			{
				return false;
			}
			openRecording = (IStorageOpenRecording)storageRecording.Open(System.IO.FileAccess.Read);
			openRecording.Rewind();

			GetRecordedParameters(openRecording);
			return true;
		}

		/// <summary>
		/// <para>
		/// Loads logged data using loggedDataAdmin.LoadLive().
		/// </para>
		/// <para>
		/// LoggedDataBuffer is bipartite for profile recordings, one with 1 sample per measurement and one with 100 samples.
		/// Today only 100 samples is expected to be used.
		/// LiveDataAdmin.load() is for now therefore not called with with intervalParts == 1, in case enhancedLogging.LeqOption == 0.
		/// </para>
		/// </summary>
		/// <returns>
		/// This function return false if no profile recording is stored in current gross part of buffer.
		/// Otherwise return true.
		/// </returns>
		public bool LoadPeriodLiveData()
		{
			//Don't load if last measurement is not saved
			if (openReportLoggingRecording[currentReportLoggingRecording] == null || openReportLoggingRecording[currentReportLoggingRecording].StartTime == DateTime.MinValue)
				return false;

			//Protect beginning and end of period loading activity for possible updates from ReportLoggingDisplayBuffer.
			if (reportLoggingDisplayBuffer != null)
				reportLoggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();//Enter a critical section

			// The outputs are split by time history capacity, because each group is loaded with a
			// different number of samples per interval: 1 or 100.
			ArrayList oneSampleWithData = new ArrayList();
			ArrayList fourHundredSamples100ms = new ArrayList();

			bool measurementLoaded = false;
			bool allMarkersLoaded = true;

			try
			{
				for (int i = 0; i < enhancedLoggingMeasurementOutputs.Length; i++)
				{
					IParameterTimeHistory p = enhancedLoggingMeasurementOutputs[i].ParameterTimeHistory;
					if (p != null)
					{
						// A capacity of 100 counts only when the parameter is in use. Any other
						// capacity joins the one-sample group only if it is 1 or the result
						// parameter is in use.
						if(p.Capacity == 100 && enhancedLoggingMeasurementOutputs[i].ParameterInUse)
						{

							fourHundredSamples100ms.Add(enhancedLoggingMeasurementOutputs[i]);
						}
						else
							if((p.Capacity == 1 || enhancedLoggingMeasurementOutputs[i].ResultParameterInUse))
						{
							oneSampleWithData.Add(enhancedLoggingMeasurementOutputs[i]);
						}
					}
				}
				///////////////
				//Load using LiveData functionality
				MeasurementOutput[] wo;
				/////////////////////////////////////
				//Do it for one sample with data
				/////////////////////////////////////
				if (oneSampleWithData.Count > 0)
				{
					wo = (MeasurementOutput[]) oneSampleWithData.ToArray(typeof (MeasurementOutput));
					// When both groups exist, the second LoadLive call overwrites
					// measurementLoaded and allMarkersLoaded. The result then reflects the
					// 100-sample load only.
					measurementLoaded = loggedDataAdmin.LoadLive(openReportLoggingRecording[currentReportLoggingRecording], wo, enhancedLoggedDataBuffer, 1, OutputParameterGroupIndex.Report, paramStartDateTimeProfileReport, paramStopDateTimeProfileReport,
						paramElapsedTimeProfileReport, paramPersistentOverloadProfileReport, out allMarkersLoaded);
				}

				/////////////////////////////////////
				//Do it for 400 samples 100ms
				/////////////////////////////////////
				if (fourHundredSamples100ms.Count > 0)
				{
					wo = (MeasurementOutput[]) fourHundredSamples100ms.ToArray(typeof (MeasurementOutput));
					measurementLoaded = loggedDataAdmin.LoadLive(openReportLoggingRecording[currentReportLoggingRecording], wo, enhancedLoggedDataBuffer, 100, OutputParameterGroupIndex.Report, paramStartDateTimeProfileReport, paramStopDateTimeProfileReport, 
						paramElapsedTimeProfileReport, paramPersistentOverloadProfileReport, out allMarkersLoaded);
					// MarkersLoaded is written only when there is a 100-sample group. Otherwise it
					// keeps its earlier value.
					model.SetupParameters["MarkersLoaded"].ValueBoolean = allMarkersLoaded;
				}

				/////////////////////////////////////
				//Trigger to reporter
				/////////////////////////////////////
				if (measurementLoaded)
					model.OutputParameters["UpdateFinished-Report"].ValueBoolean = true;

				// Returning inside the try still runs the finally, which leaves the critical
				// section. Enter and Leave use the same null check, so they stay paired.
				return measurementLoaded;

			}
			finally
			{
				if (reportLoggingDisplayBuffer != null)
					reportLoggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();//Leave a critical section
			}
		}
	}
}
