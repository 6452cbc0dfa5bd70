/*
 * Defines the common shape of every report object, plus static tables that classify report kinds.
 * Each derived class passes its noise type to this constructor, which stores it before the derived
 * constructor validates it; the derived class then supplies ToByteArray and the begin and end
 * ticks. The static members answer per-type questions: resend order, whether a type is a single
 * real-time reading, minutes gathered per collection, and a true or false IncludeTimeEnd flag. The
 * real-time types appear only in IsRealtime, so CollectMinutes and IncludeTimeEnd throw for them.
 */
using System;

namespace NMTStreamer
{
    /// <summary>
    /// Represents a PNexLTM report with header.
    /// </summary>
    public abstract class EnmReportBase
    {
        /// <summary>
        /// Set once in the constructor and read through GetEnmNoiseType; the hourly report's
        /// serializer branches on it.
        /// </summary>
        protected EnmNoiseTypes m_EnmNoiseTypes;
        /// <summary>
        /// Nothing is checked here; each derived constructor decides which types it accepts and
        /// throws for the rest.
        /// </summary>
        public EnmReportBase(EnmNoiseTypes ent)
        {
            m_EnmNoiseTypes = ent;
        }

        
        /// <summary>
        /// The XmlPFormat ONE _MINUTE_REPORT_TYPE binary object.
        /// </summary>
        public abstract Byte[] ToByteArray();
        /// <summary>
        /// Data collection begin.
        /// </summary>
        public abstract long TimeBegin();
        /// <summary>
        /// Data collection end
        /// </summary>
        public abstract long TimeEnd();

        /// <summary>
        /// Noise report type.
        /// </summary>
        public EnmNoiseTypes GetEnmNoiseType
        {
            get { return m_EnmNoiseTypes; }
        }

        /// <summary>
        /// The array order is the resend priority, with index 0 first. It holds 52 types, the same
        /// set that CollectMinutes and IncludeTimeEnd handle, and excludes the real-time types.
        /// </summary>
        private static EnmNoiseTypes[] m_AllTypesResendPriority = {   //Resend by priority
                        EnmNoiseTypes.SETUP_RESULT_TYPE, //Re-send immediately
                        EnmNoiseTypes.RESOURCE_INFORMATION_TYPE,           //Get newest resource information first
                        //One minute, short, event reports
                        EnmNoiseTypes.ONE_HOUR_REPORT_TYPE,
                        EnmNoiseTypes.ONE_HOUR_REPORT_SWP27_TYPE,
                        EnmNoiseTypes.SHORT_REPORT_TYPE,
                        EnmNoiseTypes.SHORT_REPORT_SWP27_TYPE,
                        EnmNoiseTypes.EVENT_HALF_SECOND_REPORT_TYPE,
                        EnmNoiseTypes.EVENT_HALF_SECOND_REPORT_SWP27_TYPE,
                        EnmNoiseTypes.EVENT_SPECTRA_REPORT_TYPE,
                        EnmNoiseTypes.EVENT_SPECTRA_REPORT_SWP27_TYPE,
                        EnmNoiseTypes.LEQ_HALF_SECOND_REPORT_TYPE,
                        EnmNoiseTypes.LEQ2_HALF_SECOND_REPORT_TYPE,
                        EnmNoiseTypes.LEQ_ONE_SECOND_REPORT_TYPE,
                        EnmNoiseTypes.LEQ2_ONE_SECOND_REPORT_TYPE,
                        EnmNoiseTypes.SPL_HALF_SECOND_REPORT_TYPE,
                        EnmNoiseTypes.SPL2_HALF_SECOND_REPORT_TYPE,
                        EnmNoiseTypes.SPL_ONE_SECOND_REPORT_TYPE,
                        EnmNoiseTypes.SPL2_ONE_SECOND_REPORT_TYPE,
                        EnmNoiseTypes.LPEAK_HALF_SECOND_REPORT_TYPE,
                        EnmNoiseTypes.LPEAK_ONE_SECOND_REPORT_TYPE,
                        EnmNoiseTypes.LIEQ_HALF_SECOND_REPORT_TYPE,
                        EnmNoiseTypes.LIEQ_ONE_SECOND_REPORT_TYPE,
                        EnmNoiseTypes.WIND_ONE_SECOND_REPORT_TYPE,
                        EnmNoiseTypes.THIRD_OCTAVE_SPECTRA_HALF_SECOND_REPORT_TYPE,
                        EnmNoiseTypes.THIRD_OCTAVE_SPECTRA_ONE_SECOND_REPORT_TYPE,
                        EnmNoiseTypes.OCTAVE_SPECTRA_HALF_SECOND_REPORT_TYPE,
                        EnmNoiseTypes.OCTAVE_SPECTRA_ONE_SECOND_REPORT_TYPE,
                        EnmNoiseTypes.WEATHER_WIND_SPEED_REPORT_TYPE,
                        EnmNoiseTypes.WEATHER_WIND_DIRECTION_REPORT_TYPE,
                        EnmNoiseTypes.WEATHER_TEMPERATURE_REPORT_TYPE,
                        EnmNoiseTypes.WEATHER_HUMIDITY_REPORT_TYPE,
                        EnmNoiseTypes.WEATHER_PRESSURE_REPORT_TYPE,
                        EnmNoiseTypes.WEATHER_RAIN_GAUGE_REPORT_TYPE,
                        EnmNoiseTypes.WEATHER_INTERNAL_TEMPERATURE_REPORT_TYPE,
                        EnmNoiseTypes.WEATHER_EXTERNAL_POWER_REPORT_TYPE,
                        EnmNoiseTypes.ROUTER_POWER_ALARM_REPORT_TYPE,
                        EnmNoiseTypes.TEMPERATURE_ALARM_REPORT_TYPE,
                        EnmNoiseTypes.BATTERY_ALARM_REPORT_TYPE,
                        EnmNoiseTypes.POWER_ALARM_REPORT_TYPE,
                        EnmNoiseTypes.DOOR_ALARM_REPORT_TYPE,
                        EnmNoiseTypes.START_ALARM_REPORT_TYPE,
                        EnmNoiseTypes.GPS_REPORT_TYPE,
                        EnmNoiseTypes.ONE_HOUR_HEALTH_REPORT_TYPE,
                        EnmNoiseTypes.TIMESYNC_REPORT_TYPE,
                        EnmNoiseTypes.CALIBRATION_REPORT_TYPE,
                        EnmNoiseTypes.ACTUATOR_REPORT_TYPE,
                        EnmNoiseTypes.PNL_HALF_SECOND_REPORT_TYPE,
                        EnmNoiseTypes.PNL_ONE_SECOND_REPORT_TYPE,
                        EnmNoiseTypes.PNLT_HALF_SECOND_REPORT_TYPE,
                        EnmNoiseTypes.PNLT_ONE_SECOND_REPORT_TYPE,
                        EnmNoiseTypes.EVENT_FILE_REPORT_TYPE,
                        EnmNoiseTypes.SHORT_FILE_REPORT_TYPE
                                };

        /// <summary>
        /// Returns the array itself, not a copy, so a caller that writes into it changes the order
        /// for every later caller.
        /// </summary>
        public static EnmNoiseTypes[] AllTypes
        {
            get { return m_AllTypesResendPriority; }
        }

        /// <summary>
        /// True only for the six REALTIME_* values, the types EnmRealtimeLevel accepts; every other
        /// value, including undefined ones, falls through to false.
        /// </summary>
        public static Boolean IsRealtime(EnmNoiseTypes type)
        {
            switch (type)
            {
                case EnmNoiseTypes.REALTIME_LEQ:
                case EnmNoiseTypes.REALTIME_SPL:
                case EnmNoiseTypes.REALTIME_LPEAK:
                case EnmNoiseTypes.REALTIME_LEQ2:
                case EnmNoiseTypes.REALTIME_SPL2:
                case EnmNoiseTypes.REALTIME_LIEQ:

                    return true;
            }
            return false;
        }

        /// <summary>
        /// Maps a report type to the number of minutes gathered per collection. slmGeneration
        /// matters only for the per-second level and spectra groups, where 4 selects the longer
        /// span. For example, LEQ_ONE_SECOND_REPORT_TYPE gives 30 for generation 4 and 15 for any
        /// other value.
        /// </summary>
        public static int CollectMinutes(EnmNoiseTypes type, int slmGeneration)
        {
            // Every case assigns a nonzero value and the default throws, so Ret is never 0 when
            // the modulus below runs; 60 % 0 would throw DivideByZeroException.
            int Ret = 0;
            switch (type)
            {
                case EnmNoiseTypes.SETUP_RESULT_TYPE:
                case EnmNoiseTypes.ONE_HOUR_REPORT_TYPE:
                case EnmNoiseTypes.ONE_HOUR_HEALTH_REPORT_TYPE:
                case EnmNoiseTypes.SHORT_REPORT_TYPE:
                case EnmNoiseTypes.EVENT_SPECTRA_REPORT_TYPE:
                case EnmNoiseTypes.GPS_REPORT_TYPE:
                case EnmNoiseTypes.EVENT_HALF_SECOND_REPORT_TYPE:
                case EnmNoiseTypes.CALIBRATION_REPORT_TYPE:
                case EnmNoiseTypes.ACTUATOR_REPORT_TYPE:
                case EnmNoiseTypes.ROUTER_POWER_ALARM_REPORT_TYPE:
                case EnmNoiseTypes.TEMPERATURE_ALARM_REPORT_TYPE:
                case EnmNoiseTypes.BATTERY_ALARM_REPORT_TYPE:
                case EnmNoiseTypes.POWER_ALARM_REPORT_TYPE:
                case EnmNoiseTypes.DOOR_ALARM_REPORT_TYPE:
                case EnmNoiseTypes.TIMESYNC_REPORT_TYPE:
                case EnmNoiseTypes.EVENT_FILE_REPORT_TYPE:
                case EnmNoiseTypes.SHORT_FILE_REPORT_TYPE:
                case EnmNoiseTypes.RESOURCE_INFORMATION_TYPE:
                case EnmNoiseTypes.EVENT_HALF_SECOND_REPORT_SWP27_TYPE:
                case EnmNoiseTypes.EVENT_SPECTRA_REPORT_SWP27_TYPE:
                case EnmNoiseTypes.START_ALARM_REPORT_TYPE:
                case EnmNoiseTypes.ONE_HOUR_REPORT_SWP27_TYPE:
                    //Event, 30 minute and one hour reports
                    //All internet transfers begin by requesting 30 minutes of data unless an alarm occures or 
                    //they are requested by the wattcher

                    Ret = 1;
                    break;
                // Weather series and SHORT_REPORT_SWP27_TYPE gather 60 minutes per collection,
                // while SHORT_REPORT_TYPE is in the one-minute group above.
                case EnmNoiseTypes.WEATHER_WIND_SPEED_REPORT_TYPE:
                case EnmNoiseTypes.WEATHER_WIND_DIRECTION_REPORT_TYPE:
                case EnmNoiseTypes.WEATHER_TEMPERATURE_REPORT_TYPE:
                case EnmNoiseTypes.WEATHER_HUMIDITY_REPORT_TYPE:
                case EnmNoiseTypes.WEATHER_PRESSURE_REPORT_TYPE:
                case EnmNoiseTypes.WEATHER_RAIN_GAUGE_REPORT_TYPE:
                case EnmNoiseTypes.WEATHER_INTERNAL_TEMPERATURE_REPORT_TYPE:
                case EnmNoiseTypes.WEATHER_EXTERNAL_POWER_REPORT_TYPE:
                case EnmNoiseTypes.SHORT_REPORT_SWP27_TYPE:
                    //Weather and data reports
                    Ret = 60;
                    break;
                case EnmNoiseTypes.LPEAK_HALF_SECOND_REPORT_TYPE:
                case EnmNoiseTypes.LPEAK_ONE_SECOND_REPORT_TYPE:
                case EnmNoiseTypes.WIND_ONE_SECOND_REPORT_TYPE:
                case EnmNoiseTypes.LEQ2_HALF_SECOND_REPORT_TYPE:
                case EnmNoiseTypes.SPL2_HALF_SECOND_REPORT_TYPE:
                case EnmNoiseTypes.LEQ2_ONE_SECOND_REPORT_TYPE:
                case EnmNoiseTypes.SPL2_ONE_SECOND_REPORT_TYPE:
                case EnmNoiseTypes.PNL_HALF_SECOND_REPORT_TYPE:
                case EnmNoiseTypes.PNLT_HALF_SECOND_REPORT_TYPE:
                case EnmNoiseTypes.LEQ_HALF_SECOND_REPORT_TYPE:
                case EnmNoiseTypes.SPL_HALF_SECOND_REPORT_TYPE:
                case EnmNoiseTypes.PNL_ONE_SECOND_REPORT_TYPE:
                case EnmNoiseTypes.PNLT_ONE_SECOND_REPORT_TYPE:
                case EnmNoiseTypes.LEQ_ONE_SECOND_REPORT_TYPE:
                case EnmNoiseTypes.SPL_ONE_SECOND_REPORT_TYPE:
                case EnmNoiseTypes.LIEQ_HALF_SECOND_REPORT_TYPE:
                case EnmNoiseTypes.LIEQ_ONE_SECOND_REPORT_TYPE:
                    // Generation 4 gives 30 minutes, two collections per hour; any other
                    // generation gives 15 minutes, four per hour.
                    Ret = (slmGeneration == 4) ? 30 : 15;
                    break;
                //Spectra
                case EnmNoiseTypes.THIRD_OCTAVE_SPECTRA_HALF_SECOND_REPORT_TYPE:
                case EnmNoiseTypes.OCTAVE_SPECTRA_HALF_SECOND_REPORT_TYPE:
                case EnmNoiseTypes.THIRD_OCTAVE_SPECTRA_ONE_SECOND_REPORT_TYPE:
                case EnmNoiseTypes.OCTAVE_SPECTRA_ONE_SECOND_REPORT_TYPE:
                    // Spectra use shorter spans: 15 minutes for generation 4, otherwise 5, which
                    // is 12 collections per hour.
                    Ret = (slmGeneration == 4) ? 15 : 5;
                    break;
                default:
                    throw new ArgumentException("EnmNoiseTypes");
            }
            // Requires the span to divide an hour evenly so that collections tile each hour. Every
            // value assigned above (1, 5, 15, 30, 60) passes, so this throws only if a case is
            // changed to a value such as 7.
            if (60 % Ret != 0)
            {
                throw new ArgumentException("CollectMinutes. Invalid value.");
            }
            return Ret;
        }

        /// <summary>
        /// Returns true or false for the same 52 types listed in AllTypes and throws
        /// ArgumentException for anything else, including the real-time types. The minute series
        /// built by EnmOneMinuteReport, EnmOneSecondWind and EnmSpectraReport all return false;
        /// their TimeEnd is the start of the last sample, 59 or 59.5 seconds after TimeBegin.
        /// </summary>
        public static Boolean IncludeTimeEnd(EnmNoiseTypes type)
        {
            switch (type)
            {
                case EnmNoiseTypes.ONE_HOUR_REPORT_TYPE:
                case EnmNoiseTypes.SHORT_REPORT_TYPE:
                case EnmNoiseTypes.EVENT_SPECTRA_REPORT_TYPE:
                case EnmNoiseTypes.GPS_REPORT_TYPE:
                case EnmNoiseTypes.EVENT_HALF_SECOND_REPORT_TYPE:
                case EnmNoiseTypes.EVENT_FILE_REPORT_TYPE:
                case EnmNoiseTypes.SHORT_FILE_REPORT_TYPE:
                //Weather and data reports
                case EnmNoiseTypes.WEATHER_WIND_SPEED_REPORT_TYPE:
                case EnmNoiseTypes.WEATHER_WIND_DIRECTION_REPORT_TYPE:
                case EnmNoiseTypes.WEATHER_TEMPERATURE_REPORT_TYPE:
                case EnmNoiseTypes.WEATHER_HUMIDITY_REPORT_TYPE:
                case EnmNoiseTypes.WEATHER_PRESSURE_REPORT_TYPE:
                case EnmNoiseTypes.WEATHER_RAIN_GAUGE_REPORT_TYPE:
                case EnmNoiseTypes.WEATHER_INTERNAL_TEMPERATURE_REPORT_TYPE:
                case EnmNoiseTypes.WEATHER_EXTERNAL_POWER_REPORT_TYPE:
                case EnmNoiseTypes.EVENT_HALF_SECOND_REPORT_SWP27_TYPE:
                case EnmNoiseTypes.EVENT_SPECTRA_REPORT_SWP27_TYPE:
                case EnmNoiseTypes.SHORT_REPORT_SWP27_TYPE:
                case EnmNoiseTypes.ONE_HOUR_REPORT_SWP27_TYPE:
                    return true;

                // Setup, health, calibration, actuator, time sync, resource and alarm reports
                // return false, as do all per-second level, wind and spectra series.
                case EnmNoiseTypes.SETUP_RESULT_TYPE:
                case EnmNoiseTypes.ONE_HOUR_HEALTH_REPORT_TYPE:
                case EnmNoiseTypes.CALIBRATION_REPORT_TYPE:
                case EnmNoiseTypes.ACTUATOR_REPORT_TYPE:
                case EnmNoiseTypes.ROUTER_POWER_ALARM_REPORT_TYPE:
                case EnmNoiseTypes.TEMPERATURE_ALARM_REPORT_TYPE:
                case EnmNoiseTypes.BATTERY_ALARM_REPORT_TYPE:
                case EnmNoiseTypes.POWER_ALARM_REPORT_TYPE:
                case EnmNoiseTypes.DOOR_ALARM_REPORT_TYPE:
                case EnmNoiseTypes.TIMESYNC_REPORT_TYPE:
                case EnmNoiseTypes.LPEAK_HALF_SECOND_REPORT_TYPE:
                case EnmNoiseTypes.RESOURCE_INFORMATION_TYPE:
                case EnmNoiseTypes.LPEAK_ONE_SECOND_REPORT_TYPE:
                case EnmNoiseTypes.WIND_ONE_SECOND_REPORT_TYPE:
                case EnmNoiseTypes.THIRD_OCTAVE_SPECTRA_HALF_SECOND_REPORT_TYPE:
                case EnmNoiseTypes.LEQ2_HALF_SECOND_REPORT_TYPE:
                case EnmNoiseTypes.SPL2_HALF_SECOND_REPORT_TYPE:
                case EnmNoiseTypes.LEQ2_ONE_SECOND_REPORT_TYPE:
                case EnmNoiseTypes.SPL2_ONE_SECOND_REPORT_TYPE:
                case EnmNoiseTypes.OCTAVE_SPECTRA_HALF_SECOND_REPORT_TYPE:
                case EnmNoiseTypes.PNL_HALF_SECOND_REPORT_TYPE:
                case EnmNoiseTypes.PNLT_HALF_SECOND_REPORT_TYPE:
                case EnmNoiseTypes.LEQ_HALF_SECOND_REPORT_TYPE:
                case EnmNoiseTypes.SPL_HALF_SECOND_REPORT_TYPE:
                case EnmNoiseTypes.PNL_ONE_SECOND_REPORT_TYPE:
                case EnmNoiseTypes.PNLT_ONE_SECOND_REPORT_TYPE:
                case EnmNoiseTypes.LEQ_ONE_SECOND_REPORT_TYPE:
                case EnmNoiseTypes.SPL_ONE_SECOND_REPORT_TYPE:
                case EnmNoiseTypes.THIRD_OCTAVE_SPECTRA_ONE_SECOND_REPORT_TYPE:
                case EnmNoiseTypes.START_ALARM_REPORT_TYPE:
                case EnmNoiseTypes.OCTAVE_SPECTRA_ONE_SECOND_REPORT_TYPE:
                case EnmNoiseTypes.LIEQ_HALF_SECOND_REPORT_TYPE:
                case EnmNoiseTypes.LIEQ_ONE_SECOND_REPORT_TYPE:
                    return false;
                // A value in neither list throws, so a new type must be placed in one of them
                // before it is used.
                default:
                    throw new ArgumentException("EnmNoiseTypes");
            }
        }
    }
}
