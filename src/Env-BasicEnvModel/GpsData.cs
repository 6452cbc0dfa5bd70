using System;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// The lattitude, longitude, altitude and position data from the gps.
    /// </summary>
    public class GpsData : IDisposable
    {
        protected Boolean disposed = false;
        private GpsHandler gpsHandler;
        private Boolean running;

        double latitude;
        double longitude;
        double altitude;
        double positionError;

        /// <summary>
        /// Holds the position for the plug-ins. While running, it keeps the fix with the smallest
        /// position error since the last reset; while stopped, it keeps the latest fix.
        /// </summary>
        private GpsDataInOut outputs;

        /// <summary>
        /// Output to the plug-ins
        /// </summary>
        public GpsDataInOut Outputs
        {
            get { return outputs; }
        }

        /// <summary>
        /// Constructor of the GpsData class
        /// </summary>
        /// <param name="gpsHandler">reception of the Gps frames</param>
        public GpsData(GpsHandler gpsHandler)
        {
            this.gpsHandler = gpsHandler;
            outputs = new GpsDataInOut();
            Reset();
        }


        /// <summary>
        /// To enter into a measurement machine
        /// </summary>
        /// <param name="command">command for the measurement machine</param>
        /// <param name="data">use only with the Timer interrupt</param>
        public void CommandHandler(CommandType command, Object data)
        {
            // A Gps timer tick computes whether or not the machine is running, so the
            // instantaneous strings keep updating after Stop.
            switch (command)
            {
                case CommandType.Start:
                    Reset();
                    running = true;
                    break;
                case CommandType.Continue:
                    running = true;
                    break;
                case CommandType.Stop:
                    running = false;
                    break;
                case CommandType.Reset:
                    Reset();
                    running = false;
                    break;
                case CommandType.Compute:
                    // data must be a boxed FrontendBase.Timers here, or the cast throws.
                    if (FrontendBase.Timers.Timer3 == (FrontendBase.Timers)data)
                    {
                        Compute();
                    }
                    break;
            }
        }

        /// <summary>
        /// Calculate all parameters of the gpsData
        /// (Latitude, longitude, altitude and position error)
        /// </summary>
        private void Compute()
        {
            // On a failed parse only the display strings change; the stored position and error
            // stay as they were.
            if (gpsHandler.ParseGpsDataSimple ())
            {
                latitude = gpsHandler.LatitudeDecimalDegrees;
                longitude = gpsHandler.LongitudeDecimalDegrees;
                altitude = gpsHandler.Altitude;
                positionError = gpsHandler.PositionError;

                // Uses six decimals, with the sign turned into a hemisphere letter: -33.5 becomes
                // "33.500000S". The decimal separator follows the current culture. The leading
                // space on the longitude lets the two strings be shown side by side.
                String format = "f6";
                if (latitude >= 0)
                {
                    outputs.latitudeInst = latitude.ToString(format) + "N";
                }
                else
                {
                    outputs.latitudeInst = Math.Abs(latitude).ToString(format) + "S";
                }
                if (longitude >= 0)
                {
                    outputs.longitudeInst = " " + longitude.ToString(format) + "E";
                }
                else
                {
                    outputs.longitudeInst = " " + Math.Abs(longitude).ToString(format) + "W";
                }
                
            }
            else
            {
                outputs.latitudeInst = "---";
                outputs.longitudeInst = "---";
                return;
            }
            if ( true == running )
            {
                // Using <= lets an equally good later fix replace the stored one. After Reset the
                // limit is 1000, so while running, a fix reporting an error above 1000 is never
                // stored.
                if (positionError <= outputs.positionError)
                {
                    outputs.latitude = latitude;
                    outputs.longitude = longitude;
                    outputs.altitude = altitude;
                    outputs.positionError = positionError;
                }
            }
            else
            {
                // When stopped, every fix overwrites the outputs, so the best fix kept during the
                // run is replaced at the first Gps tick after Stop.
                outputs.latitude = latitude;
                outputs.longitude = longitude;
                outputs.altitude = altitude;
                outputs.positionError = positionError;
            }
          
         }

        /// <summary>
        /// Reset the gpsData parameters
        /// </summary>
        private void Reset()
        {
            // Double.MinValue marks that there is no position yet, and 1000 is the error ceiling
            // for the first stored fix. The reset text "- - -" differs from the "---" shown after
            // a failed parse.
            latitude = Double.MinValue;
            longitude = Double.MinValue;
            altitude = Double.MinValue;
            positionError = 1000;

            outputs.latitude = Double.MinValue;
            outputs.longitude = Double.MinValue;
            outputs.altitude = Double.MinValue;
            outputs.positionError = 1000;

            outputs.latitudeInst = "- - -";
            outputs.longitudeInst = "- - -";
            // The handler's counters are cleared on every StartNew and Reset.
            gpsHandler.DataCount = 0;
            gpsHandler.DataValidCount = 0;

            gpsHandler.ResetAll();
        }


        #region IDisposable Members

        /// <summary>
        /// Dispose method of this object
        /// </summary>
        ~GpsData()
        {
            Dispose(false);
        }

        /// <summary>
        /// Dispose method of this object
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }
        /// <summary>
        /// Dispose method of this object
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            lock (this)
            {
                if (false == disposed)
                {
                    if (disposing)
                    {
                        gpsHandler = null;
                    }
                    disposed = true;
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// This class defines the inputs and the outputs of the GPSData class
    /// </summary>
    public class GpsDataInOut
    {
        /// <summary>
        /// Calculation of the position
        /// </summary>
        public double latitude;
        /// <summary>
        /// Calculation of the position
        /// </summary>
        public double longitude;
        /// <summary>
        /// Calculation of the position
        /// </summary>
        public double altitude;
        /// <summary>
        /// Calculation of the position
        /// </summary>
        public double positionError;
        /// <summary>
        /// The instantaneous latitude value with the letter (NS)
        /// </summary>
        public string latitudeInst;
        /// <summary>
        /// The instantaneous longitude value with the letter (WE)
        /// </summary>
        public string longitudeInst;
    }
}
