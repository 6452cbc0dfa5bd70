/*
 * Defines the numeric codes the streamer shares: result codes for streamer operations, the type
 * codes that label each noise and status report, and the three states the datastore reports
 * through IDatasourceNotification.DatastoreActivity. Report type codes also key the status queries
 * in IMeasurementUploadStatus and the DataStatus notification. Wherever these values are stored or
 * exchanged, the numbers matter more than the names, so existing numbers should not change.
 */
namespace NMTStreamer
{
	/// <summary>
	/// Smallest warning level of technical fault
	/// </summary>
	public enum EnmStreamerErrorCode
	{
		/// <summary>
		/// Only Success is numbered explicitly, and each later member takes the previous value plus
		/// one: Error_OutOfMemory is 1 and Error_FileUploadInProgress is 17. Inserting a member
		/// anywhere but the end renumbers every member after it.
		/// </summary>
		Success = 0,
		Error_OutOfMemory,
		Error_FileZeroByte,
		Error_FileNotRead,
		Error_FileSharingAccessViolation,
		Error_FileNotFound,
		Error_SendFileQueuing,
		Error_UnexpectedMessage,
		Error_UnexpectedMessageId,
		Error_UnexpectedFileLength,
		Error_TimeTooSoon,
		Error_DirectoryNotFound,
		Error_PathTooLong,
		Error_Argument,
		Error_IOException,
		Error_UnexpectedTimeBegin,
		Error_NotContinuousRecordingMode,
		Error_FileUploadInProgress,
	}

	/// <summary>
	/// Enumeration of noise reports
	/// </summary>
	public enum EnmNoiseTypes
	{
		SETUP_RESULT_TYPE = 0,	// do not alter this line in any way.
		ONE_HOUR_REPORT_TYPE = 1,
		ONE_HOUR_HEALTH_REPORT_TYPE = 2,
		SHORT_REPORT_TYPE = 3,
		EVENT_SPECTRA_REPORT_TYPE = 4,
		GPS_REPORT_TYPE = 5,
		EVENT_HALF_SECOND_REPORT_TYPE = 6,
		CALIBRATION_REPORT_TYPE = 7,
		REALTIME_LEQ = 8,
		REALTIME_SPL = 9,
		ACTUATOR_REPORT_TYPE = 10,
		ROUTER_POWER_ALARM_REPORT_TYPE = 11,
		TEMPERATURE_ALARM_REPORT_TYPE = 12,
		BATTERY_ALARM_REPORT_TYPE = 13,
		POWER_ALARM_REPORT_TYPE = 14,
		DOOR_ALARM_REPORT_TYPE = 15,
		TIMESYNC_REPORT_TYPE = 16,
		EVENT_FILE_REPORT_TYPE = 17,
		SHORT_FILE_REPORT_TYPE = 18,
		REALTIME_LPEAK = 19,
		WEATHER_WIND_SPEED_REPORT_TYPE = 20,
		WEATHER_WIND_DIRECTION_REPORT_TYPE=21,
		WEATHER_TEMPERATURE_REPORT_TYPE = 22,
		WEATHER_HUMIDITY_REPORT_TYPE = 23,
		WEATHER_PRESSURE_REPORT_TYPE = 24,
		WEATHER_RAIN_GAUGE_REPORT_TYPE = 25,
		WEATHER_INTERNAL_TEMPERATURE_REPORT_TYPE = 26,
		WEATHER_EXTERNAL_POWER_REPORT_TYPE = 27,
		LPEAK_HALF_SECOND_REPORT_TYPE = 28,
		RESOURCE_INFORMATION_TYPE = 29,
		/// <summary>
		/// The numbering is not contiguous. 30 to 37 are unused before this member, and later gaps
		/// are 40 to 48, 50 to 59, 82 and 89 to 125, so a value inside the range is not necessarily
		/// a defined type.
		/// </summary>
		REALTIME_LEQ2 = 38,
		REALTIME_SPL2 = 39,
		REALTIME_LIEQ = 49,
		LPEAK_ONE_SECOND_REPORT_TYPE = 60,
		WIND_ONE_SECOND_REPORT_TYPE = 61,
		THIRD_OCTAVE_SPECTRA_HALF_SECOND_REPORT_TYPE = 62,
		LEQ2_HALF_SECOND_REPORT_TYPE = 63,
		SPL2_HALF_SECOND_REPORT_TYPE = 64,
		LEQ2_ONE_SECOND_REPORT_TYPE = 65,
		SPL2_ONE_SECOND_REPORT_TYPE = 66,

		// New Types
		OCTAVE_SPECTRA_HALF_SECOND_REPORT_TYPE = 67,
		EVENT_HALF_SECOND_REPORT_SWP27_TYPE = 68,
		EVENT_SPECTRA_REPORT_SWP27_TYPE = 69,
		PNL_HALF_SECOND_REPORT_TYPE = 70,
		PNLT_HALF_SECOND_REPORT_TYPE = 71,
		LEQ_HALF_SECOND_REPORT_TYPE = 72,
		SPL_HALF_SECOND_REPORT_TYPE = 73,
		EVENT_PICTURE_FILE_REPORT_TYPE = 74,
		SHORT_PICTURE_FILE_REPORT_TYPE = 75,
		MOTION_PICTURE_FILE_REPORT_TYPE = 76,
		PNL_ONE_SECOND_REPORT_TYPE = 77,
		PNLT_ONE_SECOND_REPORT_TYPE = 78,
		LEQ_ONE_SECOND_REPORT_TYPE = 79,
		SPL_ONE_SECOND_REPORT_TYPE = 80,
		THIRD_OCTAVE_SPECTRA_ONE_SECOND_REPORT_TYPE = 81,
		START_ALARM_REPORT_TYPE = 83,
		OCTAVE_SPECTRA_ONE_SECOND_REPORT_TYPE = 84,
		SHORT_REPORT_SWP27_TYPE = 85,
		ONE_HOUR_REPORT_SWP27_TYPE = 86,
		LIEQ_HALF_SECOND_REPORT_TYPE = 87,
		LIEQ_ONE_SECOND_REPORT_TYPE = 88,

		RESEND_COMPLETE = 126,
		MAX_TYPE = 127
	}

	public enum DatastoreActivity_type
	{
		Active = 0,
		InActive = 1,
		Paused = 2
	}
}
