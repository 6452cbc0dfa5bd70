/*
 * Maps a report type from the NMTStreamer EnmNoiseTypes enumeration onto a NMTDataStatusType
 * category using one static switch. The mapping is many-to-one: the plain and SWP27 variants of a
 * report share a category, as do the half-second and one-second variants of a measurement. The
 * method keeps no state and needs no call order. Any value the switch does not list comes back as
 * Unknown.
 */
using System;
using NMTStreamer;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// The class has no fields, so callers use the static method without needing an instance.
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
            // Each case returns at once, so no case falls through. Because the mapping is
            // many-to-one, the result cannot be turned back into a single EnmNoiseTypes value.
            switch (ent)
            {
                // The plain and SWP27 one-hour types share a category, so code keyed on the status
                // type treats them the same. For example, ONE_HOUR_REPORT_SWP27_TYPE yields
                // OneHourReport.
                case EnmNoiseTypes.ONE_HOUR_REPORT_TYPE: return NMTDataStatusType.OneHourReport;
                case EnmNoiseTypes.ONE_HOUR_REPORT_SWP27_TYPE: return NMTDataStatusType.OneHourReport;
                case EnmNoiseTypes.SHORT_REPORT_TYPE: return NMTDataStatusType.ShortReport;
                case EnmNoiseTypes.SHORT_REPORT_SWP27_TYPE: return NMTDataStatusType.ShortReport;
                // The four event types (half-second or spectra, each plain or SWP27) all yield
                // NoiseEventReport. The file-based event type below is kept apart from them.
                case EnmNoiseTypes.EVENT_HALF_SECOND_REPORT_TYPE: return NMTDataStatusType.NoiseEventReport;
                case EnmNoiseTypes.EVENT_SPECTRA_REPORT_TYPE: return NMTDataStatusType.NoiseEventReport;
                case EnmNoiseTypes.EVENT_HALF_SECOND_REPORT_SWP27_TYPE: return NMTDataStatusType.NoiseEventReport;
                case EnmNoiseTypes.EVENT_SPECTRA_REPORT_SWP27_TYPE: return NMTDataStatusType.NoiseEventReport;
                // Both file report types get their own categories, separate from NoiseEventReport
                // and ShortReport.
                case EnmNoiseTypes.EVENT_FILE_REPORT_TYPE: return NMTDataStatusType.NoiseEventFileReport;
                case EnmNoiseTypes.SHORT_FILE_REPORT_TYPE: return NMTDataStatusType.ShortFileReport;
                // The GPS and weather entries map one-to-one, each onto its own category.
                case EnmNoiseTypes.GPS_REPORT_TYPE: return NMTDataStatusType.GpsReport;
                case EnmNoiseTypes.WEATHER_WIND_SPEED_REPORT_TYPE: return NMTDataStatusType.WeatherWindSpeedReport;
                case EnmNoiseTypes.WEATHER_WIND_DIRECTION_REPORT_TYPE: return NMTDataStatusType.WeatherWindDirectionReport;
                case EnmNoiseTypes.WEATHER_TEMPERATURE_REPORT_TYPE: return NMTDataStatusType.WeatherTemperatureReport;
                case EnmNoiseTypes.WEATHER_HUMIDITY_REPORT_TYPE: return NMTDataStatusType.WeatherHumidityReport;
                case EnmNoiseTypes.WEATHER_PRESSURE_REPORT_TYPE: return NMTDataStatusType.WeatherPressureReport;
                case EnmNoiseTypes.WEATHER_RAIN_GAUGE_REPORT_TYPE: return NMTDataStatusType.WeatherRainGaugeReport;
                case EnmNoiseTypes.WEATHER_INTERNAL_TEMPERATURE_REPORT_TYPE: return NMTDataStatusType.WeatherInternalTemperatureReport;
                case EnmNoiseTypes.WEATHER_EXTERNAL_POWER_REPORT_TYPE: return NMTDataStatusType.WeatherExternalPowerReport;
                case EnmNoiseTypes.SETUP_RESULT_TYPE: return NMTDataStatusType.SetupResult;
                // The target name differs from the source name here, so a search for a calibration
                // category by name will not find CICReport.
                case EnmNoiseTypes.CALIBRATION_REPORT_TYPE: return NMTDataStatusType.CICReport;
                case EnmNoiseTypes.ACTUATOR_REPORT_TYPE: return NMTDataStatusType.ActuatorReport;
                // The alarm entries map one-to-one. RouterpowerAlarmReport is used with the casing
                // it is declared with.
                case EnmNoiseTypes.ROUTER_POWER_ALARM_REPORT_TYPE: return NMTDataStatusType.RouterpowerAlarmReport;
                case EnmNoiseTypes.TEMPERATURE_ALARM_REPORT_TYPE: return NMTDataStatusType.TemperatureAlarmReport;
                case EnmNoiseTypes.BATTERY_ALARM_REPORT_TYPE: return NMTDataStatusType.BatteryAlarmReport;
                case EnmNoiseTypes.POWER_ALARM_REPORT_TYPE: return NMTDataStatusType.PowerAlarmReport;
                case EnmNoiseTypes.DOOR_ALARM_REPORT_TYPE: return NMTDataStatusType.DoorAlarmReport;
                case EnmNoiseTypes.START_ALARM_REPORT_TYPE: return NMTDataStatusType.StartAlarmReport;
                case EnmNoiseTypes.RESOURCE_INFORMATION_TYPE: return NMTDataStatusType.ResourceInformation;
                case EnmNoiseTypes.TIMESYNC_REPORT_TYPE: return NMTDataStatusType.TimesyncReport;
                // Half-second and one-second Leq share OneMinuteLeqReport, and Leq2 shares
                // OneMinuteLeq2Report, so the interval is dropped from the category. For example,
                // LEQ_ONE_SECOND_REPORT_TYPE gives OneMinuteLeqReport.
                case EnmNoiseTypes.LEQ_HALF_SECOND_REPORT_TYPE: return NMTDataStatusType.OneMinuteLeqReport;
                case EnmNoiseTypes.LEQ2_HALF_SECOND_REPORT_TYPE: return NMTDataStatusType.OneMinuteLeq2Report;
                case EnmNoiseTypes.LEQ_ONE_SECOND_REPORT_TYPE: return NMTDataStatusType.OneMinuteLeqReport;
                case EnmNoiseTypes.LEQ2_ONE_SECOND_REPORT_TYPE: return NMTDataStatusType.OneMinuteLeq2Report;
                // SPL and SPL2 follow the same pattern: the channel is kept apart, but the two
                // intervals merge.
                case EnmNoiseTypes.SPL_HALF_SECOND_REPORT_TYPE: return NMTDataStatusType.OneMinuteSplReport;
                case EnmNoiseTypes.SPL2_HALF_SECOND_REPORT_TYPE: return NMTDataStatusType.OneMinuteSpl2Report;
                case EnmNoiseTypes.SPL_ONE_SECOND_REPORT_TYPE: return NMTDataStatusType.OneMinuteSplReport;
                case EnmNoiseTypes.SPL2_ONE_SECOND_REPORT_TYPE: return NMTDataStatusType.OneMinuteSpl2Report;
                // Lpeak and LIeq each have one category covering both intervals, and neither has a
                // second-channel entry mapped here.
                case EnmNoiseTypes.LPEAK_HALF_SECOND_REPORT_TYPE: return NMTDataStatusType.OneMinuteLpeakReport;
                case EnmNoiseTypes.LPEAK_ONE_SECOND_REPORT_TYPE: return NMTDataStatusType.OneMinuteLpeakReport;
                case EnmNoiseTypes.LIEQ_HALF_SECOND_REPORT_TYPE: return NMTDataStatusType.OneMinuteLIeqReport;
                case EnmNoiseTypes.LIEQ_ONE_SECOND_REPORT_TYPE: return NMTDataStatusType.OneMinuteLIeqReport;
                // Third-octave and octave spectra, at either interval, all yield
                // OneMinuteSpectraReport, so the band resolution is not kept in the category.
                case EnmNoiseTypes.THIRD_OCTAVE_SPECTRA_HALF_SECOND_REPORT_TYPE: return NMTDataStatusType.OneMinuteSpectraReport;
                case EnmNoiseTypes.THIRD_OCTAVE_SPECTRA_ONE_SECOND_REPORT_TYPE: return NMTDataStatusType.OneMinuteSpectraReport;
                case EnmNoiseTypes.OCTAVE_SPECTRA_HALF_SECOND_REPORT_TYPE: return NMTDataStatusType.OneMinuteSpectraReport;
                case EnmNoiseTypes.OCTAVE_SPECTRA_ONE_SECOND_REPORT_TYPE: return NMTDataStatusType.OneMinuteSpectraReport;
                // PNL and PNLT stay separate from each other, while each one's two intervals
                // merge.
                case EnmNoiseTypes.PNL_HALF_SECOND_REPORT_TYPE: return NMTDataStatusType.OneMinutePnlReport;
                case EnmNoiseTypes.PNL_ONE_SECOND_REPORT_TYPE: return NMTDataStatusType.OneMinutePnlReport;
                case EnmNoiseTypes.PNLT_HALF_SECOND_REPORT_TYPE: return NMTDataStatusType.OneMinutePnltReport;
                case EnmNoiseTypes.PNLT_ONE_SECOND_REPORT_TYPE: return NMTDataStatusType.OneMinutePnltReport;
                case EnmNoiseTypes.ONE_HOUR_HEALTH_REPORT_TYPE: return NMTDataStatusType.HealthReport;
                // Wind has only a one-second entry in this switch, which maps to
                // OneMinuteWindReport.
                case EnmNoiseTypes.WIND_ONE_SECOND_REPORT_TYPE: return NMTDataStatusType.OneMinuteWindReport;
                // An enum value with no case, including an integer cast to EnmNoiseTypes that
                // names no member, returns Unknown instead of throwing, so callers must test for
                // Unknown themselves.
                default: return NMTDataStatusType.Unknown;
            }
        }
    }
}
