/*
 * Reports, per start time and report type, whether data was measured or uploaded, and holds
 * settings and Guid ids keyed by Int64.
 */
using System;
using System.Collections.Generic;

namespace NMTStreamer
{
	public interface IMeasurementUploadStatus
	{
		bool GetUploadStatus(Int64 timeBegin, EnmNoiseTypes type);
		bool GetMeasurementStatus(Int64 timeBegin, EnmNoiseTypes type);

		MeasurementUploadSetting GetCurrent();
		void SetStatus(Queue<Setting> settings);

		SortedList<Int64, Guid> GetIds();
	}
}
