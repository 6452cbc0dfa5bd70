using System;
using NMTStreamer;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Stateless helper that maps stream record kinds to data-status categories. Several record
    /// kinds can map to the same category.
    /// </summary>
    public class NMTDataStatusTypeHelper
    {
        /// <summary>
        /// Converts a NMTStreamer.EnmNoiseTypes enum entry into the corresponding
        /// DataStatus type.
        /// </summary>
        [System.CLSCompliantAttribute(false)]
        public static NMTDataStatusType ToDataStatusType(EnmNoiseTypes ent)
        {
            switch (ent)
            {
                // Variant kinds of the same report, marked by a "2" suffix, share one category so
                // status tracking counts them as the same data.
                case EnmNoiseTypes.EXTSTREAM_ONE_HOUR_REPORT: return NMTDataStatusType.OneHourReport;
                case EnmNoiseTypes.EXTSTREAM_ONE_HOUR_REPORT2: return NMTDataStatusType.OneHourReport;
                case EnmNoiseTypes.EXTSTREAM_SHORT_REPORT: return NMTDataStatusType.ShortReport;
                case EnmNoiseTypes.EXTSTREAM_SHORT_REPORT2: return NMTDataStatusType.ShortReport;
                case EnmNoiseTypes.EXTSTREAM_EVENT_TRIGGEREVENT: return NMTDataStatusType.NoiseEventReport;
                // The plain STREAM trigger event is tracked in the same category as the three
                // extended trigger-event variants.
                case EnmNoiseTypes.STREAM_TRIGGEREVENT: return NMTDataStatusType.NoiseEventReport;
                case EnmNoiseTypes.EXTSTREAM_EVENT_TRIGGEREVENT2: return NMTDataStatusType.NoiseEventReport;
                case EnmNoiseTypes.EXTSTREAM_EVENT_TRIGGEREVENT3: return NMTDataStatusType.NoiseEventReport;
                // The raw reports map to file-report categories, not to the event and short report
                // categories of their parsed counterparts.
                case EnmNoiseTypes.EXTSTREAM_RAW_REPORT: return NMTDataStatusType.NoiseEventFileReport;
                case EnmNoiseTypes.EXTSTREAM_SHORT_RAW_REPORT: return NMTDataStatusType.ShortFileReport;
                case EnmNoiseTypes.EXTSTREAM_GPS_REPORT: return NMTDataStatusType.GpsReport;
                case EnmNoiseTypes.EXTSTREAM_WEATHER_WINDSPEED_REPORT: return NMTDataStatusType.WeatherWindSpeedReport;
                case EnmNoiseTypes.EXTSTREAM_WEATHER_WINDDIRECTION_REPORT: return NMTDataStatusType.WeatherWindDirectionReport;
                case EnmNoiseTypes.EXTSTREAM_WEATHER_TEMPERATURE_REPORT: return NMTDataStatusType.WeatherTemperatureReport;
                case EnmNoiseTypes.EXTSTREAM_WEATHER_HUMIDITY_REPORT: return NMTDataStatusType.WeatherHumidityReport;
                case EnmNoiseTypes.EXTSTREAM_WEATHER_PRESSURE_REPORT: return NMTDataStatusType.WeatherPressureReport;
                case EnmNoiseTypes.EXTSTREAM_WEATHER_RAINGAUGE_REPORT: return NMTDataStatusType.WeatherRainGaugeReport;
                case EnmNoiseTypes.EXTSTREAM_WEATHER_INTERNALTEMPERATURE_REPORT: return NMTDataStatusType.WeatherInternalTemperatureReport;
                case EnmNoiseTypes.EXTSTREAM_WEATHER_EXTERNALPOWER_REPORT: return NMTDataStatusType.WeatherExternalPowerReport;
                case EnmNoiseTypes.EXTSTREAM_RESULTS_REPORT: return NMTDataStatusType.SetupResult;
                case EnmNoiseTypes.EXTSTREAM_CIC_REPORT: return NMTDataStatusType.CICReport;
                case EnmNoiseTypes.EXTSTREAM_ACTUATOR_REPORT: return NMTDataStatusType.ActuatorReport;
                case EnmNoiseTypes.EXTSTREAM_ROUTERPOWER_ALARM_REPORT: return NMTDataStatusType.RouterpowerAlarmReport;
                case EnmNoiseTypes.EXTSTREAM_TEMPERATURE_ALARM_REPORT: return NMTDataStatusType.TemperatureAlarmReport;
                case EnmNoiseTypes.EXTSTREAM_BATTERY_ALARM_REPORT: return NMTDataStatusType.BatteryAlarmReport;
                case EnmNoiseTypes.EXTSTREAM_POWER_ALARM_REPORT: return NMTDataStatusType.PowerAlarmReport;
                case EnmNoiseTypes.EXTSTREAM_DOOR_ALARM_REPORT: return NMTDataStatusType.DoorAlarmReport;
                // The initialize alarm is tracked under the StartAlarmReport name, and the results
                // report under SetupResult.
                case EnmNoiseTypes.EXTSTREAM_INITIALIZE_ALARM_REPORT: return NMTDataStatusType.StartAlarmReport;
                case EnmNoiseTypes.EXTSTREAM_RESOURCE_INFORMATION: return NMTDataStatusType.ResourceInformation;
                case EnmNoiseTypes.EXTSTREAM_TIMESYNC_REPORT: return NMTDataStatusType.TimesyncReport;
                // For one-minute Leq the category follows the stream prefix, not the "2" suffix:
                // both EXTSTREAM Leq kinds give OneMinuteLeqReport and both STREAM Leq kinds give
                // OneMinuteLeq2Report. Keep these four cases together so that split stays
                // consistent.
                case EnmNoiseTypes.EXTSTREAM_ONEMINUTE_LEQ_REPORT: return NMTDataStatusType.OneMinuteLeqReport;
                case EnmNoiseTypes.STREAM_ONEMINUTE_LEQ_REPORT: return NMTDataStatusType.OneMinuteLeq2Report;
                case EnmNoiseTypes.EXTSTREAM_ONEMINUTE_LEQ2_REPORT: return NMTDataStatusType.OneMinuteLeqReport;
                case EnmNoiseTypes.STREAM_ONEMINUTE_LEQ2_REPORT: return NMTDataStatusType.OneMinuteLeq2Report;
                // SPL follows the same prefix rule as Leq: EXTSTREAM kinds give OneMinuteSplReport
                // and STREAM kinds give OneMinuteSpl2Report.
                case EnmNoiseTypes.EXTSTREAM_ONEMINUTE_SPL_REPORT: return NMTDataStatusType.OneMinuteSplReport;
                case EnmNoiseTypes.STREAM_ONEMINUTE_SPL_REPORT: return NMTDataStatusType.OneMinuteSpl2Report;
                case EnmNoiseTypes.EXTSTREAM_ONEMINUTE_SPL2_REPORT: return NMTDataStatusType.OneMinuteSplReport;
                case EnmNoiseTypes.STREAM_ONEMINUTE_SPL2_REPORT: return NMTDataStatusType.OneMinuteSpl2Report;
                // From here on, the STREAM and EXTSTREAM variants of a measure share a single
                // category, unlike Leq and SPL above.
                case EnmNoiseTypes.EXTSTREAM_ONEMINUTE_LPEAK_REPORT: return NMTDataStatusType.OneMinuteLpeakReport;
                case EnmNoiseTypes.STREAM_ONEMINUTE_LPEAK_REPORT: return NMTDataStatusType.OneMinuteLpeakReport;
                case EnmNoiseTypes.EXTSTREAM_ONEMINUTE_LIEQ2_REPORT: return NMTDataStatusType.OneMinuteLIeqReport;
                case EnmNoiseTypes.STREAM_ONEMINUTE_LIEQ2_REPORT: return NMTDataStatusType.OneMinuteLIeqReport;
                // All four spectrum kinds, SPL or Leq and either prefix, count as one
                // OneMinuteSpectraReport category, so received spectra are tracked together.
                case EnmNoiseTypes.STREAM_ONEMINUTE_SPL_SPECTRA_REPORT: return NMTDataStatusType.OneMinuteSpectraReport;
                case EnmNoiseTypes.STREAM_ONEMINUTE_LEQ_SPECTRA_REPORT: return NMTDataStatusType.OneMinuteSpectraReport;
                case EnmNoiseTypes.EXTSTREAM_ONEMINUTE_SPL_SPECTRA_REPORT: return NMTDataStatusType.OneMinuteSpectraReport;
                case EnmNoiseTypes.EXTSTREAM_ONEMINUTE_LEQ_SPECTRA_REPORT: return NMTDataStatusType.OneMinuteSpectraReport;
                case EnmNoiseTypes.EXTSTREAM_ONEMINUTE_PNL_REPORT: return NMTDataStatusType.OneMinutePnlReport;
                case EnmNoiseTypes.STREAM_ONEMINUTE_PNL_REPORT: return NMTDataStatusType.OneMinutePnlReport;
                case EnmNoiseTypes.EXTSTREAM_ONEMINUTE_PNLT_REPORT: return NMTDataStatusType.OneMinutePnltReport;
                case EnmNoiseTypes.STREAM_ONEMINUTE_PNLT_REPORT: return NMTDataStatusType.OneMinutePnltReport;
                case EnmNoiseTypes.EXTSTREAM_HEALTH_REPORT: return NMTDataStatusType.HealthReport;
                case EnmNoiseTypes.EXTSTREAM_ONEMINUTE_WIND_REPORT: return NMTDataStatusType.OneMinuteWindReport;
                // Any kind not listed, including members added to EnmNoiseTypes later, falls here
                // without an exception. A new stream kind is tracked as Unknown until a case is
                // added for it.
                default: return NMTDataStatusType.Unknown;
            }
        }
    }
}
