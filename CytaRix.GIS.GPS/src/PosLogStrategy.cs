using System;
using System.Linq;
using CytaRix.Logging;
using CytaRix.GIS;

namespace CytaRix.GIS.GPS {
    /// <summary>
    /// Base class for strategies for logging GPS readings. A strategy class determines
    /// what circumstances cause new GPS readings to be logged. This could e.g. be
    /// GPS readings from time to time; or when the car turns.
    /// The derived class overrides the OnGPSReadingReceived method. There it determines
    /// whether the new GPS reading should be logged or not, by returning True or False.
    /// </summary>
    public abstract class PosLogStrategy {
        /// <summary>
        /// When a log strategy sets an acceptable GPS reading as logged by calling SetGPSReadingLogged,
        /// this information is stored here.
        /// </summary>
        protected class GPSReadingContext {
            public GPSReading GPSReading { get; set; }
            public DateTime TimeReceivedUTC { get; set; }
        }
        /// <summary>
        /// Last GPS reading set as logged with the SetGPSReadingLogged method.
        /// </summary>
        protected GPSReadingContext LatestGPSReadingLogged { get; private set; }
        /// <summary>
        /// The latest GPS reading verified for whether it is suitable, regardless of whether it gets logged
        /// or not by the log strategy.
        /// </summary>
        protected GPSReadingContext LatestGPSReadingReceived { get; private set; }
        /// <summary>
        /// GPS reading set as logged with the SetGPSReadingLogged method before LatestGPSReadingLogged.
        /// </summary>
        protected GPSReadingContext PrevGPSReadingLogged { get; private set; }
        /// <summary>
        /// GPS reading verified before LatestGPSReadingReceived.
        /// </summary>
        protected GPSReadingContext PrevGPSReadingReceived { get; private set; }
        /// <summary>
        /// Last accelerometer X reading.
        /// </summary>
        protected double LastAccX { get; private set; }
        /// <summary>
        /// Last accelerometer Y reading.
        /// </summary>
        protected double LastAccY { get; private set; }
        /// <summary>
        /// Last accelerometer Z reading.
        /// </summary>
        protected double LastAccZ { get; private set; }

        #region Constructor
        /// <summary>
        /// Initializes the strategy.
        /// </summary>
        public PosLogStrategy() {
            LatestGPSReadingLogged = null;
            LatestGPSReadingReceived = null;
            PrevGPSReadingLogged = null;
            PrevGPSReadingReceived = null;
            Logger = NullLogger.Instance;
        }
        #endregion
        public ILogger Logger { protected get; set; }
        protected void LogInfo(string strMsg) {
            Logger.Info(strMsg);
        }
        /// <summary>
        /// Call to inform the strategy that a new GPS reading has been received.
        /// Override the OnGPSReadingReceived method (not this) to add custom behaviour.
        /// </summary>
        /// <param name="gpsReading">The new GPS reading.</param>
        /// <param name="dtTimeReceivedUTC">The timestamp on when the GPS reading was received, in UTC time.</param>
        /// <param name="strReason">When this method returns, contains the reason why the GPS reading
        /// was logged (null if not logged). Set in the overridden
        /// OnGPSReadingReceived method.</param>
        /// <param name="accX">Accelerometer X axis reading.</param>
        /// <param name="accY">Accelerometer Y axis reading.</param>
        /// <param name="accZ">Accelerometer Z axis reading.</param>
        /// <returns>True if the new GPS position should be logged by the caller,
        /// False if not. Call the SetGPSReadingLogged to inform the method of
        /// when a GPS reading has actually been logged.</returns>
        public bool GPSReadingReceived(GPSReading gpsReading, DateTime dtTimeReceivedUTC,
                out string strReason,
                double accX = 0, double accY = 0, double accZ = 0) {
            // Both slots move forward by one before the derived strategy is asked, so
            // OnGPSReadingReceived can compare the newest reading with the one before it.
            PrevGPSReadingReceived = LatestGPSReadingReceived;
            LatestGPSReadingReceived = new GPSReadingContext { GPSReading = gpsReading, TimeReceivedUTC = dtTimeReceivedUTC };
            LastAccX = accX;
            LastAccY = accY;
            LastAccZ = accZ;
            return OnGPSReadingReceived(out strReason);
        }
        /// <summary>
        /// Needs to be set when a GPS reading has actually been logged
        /// somewhere by the caller. This is needed for determining logging strategy.
        /// The GPSReading will be stored, and compared to future positions as
        /// per the specific logging strategy.
        /// </summary>
        /// <param name="gpsReading">GPS reading just logged.</param>
        public void SetGPSReadingLogged(GPSReading gpsReading, DateTime dtTimeReceivedUTC) {
            // Logged history is kept apart from received history, and it changes only when the
            // caller confirms a write.
            PrevGPSReadingLogged = LatestGPSReadingLogged;
            LatestGPSReadingLogged = new GPSReadingContext { GPSReading = gpsReading, TimeReceivedUTC = dtTimeReceivedUTC };
            OnGPSReadingLogged();
        }
        /// <summary>
        /// Override this method to implement custom behaviour for the log strategy.
        /// </summary>
        /// <param name="strReason">When this method returns, contains the reason why the GPS reading
        /// was logged (null if not logged).</param>
        protected abstract bool OnGPSReadingReceived(out string strReason);
        /// <summary>
        /// Override this to do something when a reading has been logged. 
        /// The method is called after the logged reading has been stored.
        /// </summary>
        protected virtual void OnGPSReadingLogged() {
        }
    }
}
