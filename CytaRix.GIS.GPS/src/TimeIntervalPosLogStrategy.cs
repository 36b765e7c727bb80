/*
 * Decides whether each incoming GPS reading should be logged, by checking how long it has been
 * since the last logged reading. When a speed threshold is configured, the required gap grows in
 * two steps. It uses a longer interval once speed drops below the threshold, and a third interval
 * once speed has stayed low for StationaryTimeout seconds. The base class calls
 * OnGPSReadingReceived to ask for a decision, and calls OnGPSReadingLogged after a reading is
 * actually logged, which moves the reference time forward.
 */
using System;
using CytaRix.Logging;

namespace CytaRix.GIS.GPS {
    public class TimeIntervalPosLogStrategy : PosLogStrategy {
        /// <summary>
        /// Guards StandardLogInterval, so SetStandardLogInterval can change it while decisions are
        /// being made.
        /// </summary>
        private readonly object propertyLock = new object();

        private double? SpeedStationaryThreshold { get; set; }
        private int StandardLogInterval { get; set; }
        private int LogIntervalBelowSpeedTH { get; set; }
        private int StationaryTimeout { get; set; }
        private int LogIntervalBelowSpeedTHTimeout { get; set; }

        /// <summary>
        /// Make each of the two info messages appear once per low-speed spell. They are cleared
        /// when speed rises again.
        /// </summary>
        private bool HasLoggedSpeedDip { get; set; }
        private bool HasLoggedTimeout { get; set; }

        private DateTime LastPositionOverSpeedTHTimeUtc { get; set; }
        private DateTime LastPosLogTimeUTC { get; set; }

        public TimeIntervalPosLogStrategy(double speedStationaryThreshold,
                                          int stationaryTimeout,
                                          int standardLogInterval,
                                          int logIntervalBelowSpeedTH,
                                          int logIntervalBelowSpeedTHTimeout) {
            StandardLogInterval = standardLogInterval;
            SpeedStationaryThreshold = speedStationaryThreshold;
            StationaryTimeout = stationaryTimeout;
            LogIntervalBelowSpeedTH = logIntervalBelowSpeedTH;
            LogIntervalBelowSpeedTHTimeout = logIntervalBelowSpeedTHTimeout;

            HasLoggedSpeedDip = false;
            HasLoggedTimeout = false;

            // Both reference times start at construction, so the first reading is logged only
            // after an interval has passed, and the stationary timeout also counts from here.
            LastPositionOverSpeedTHTimeUtc = LastPosLogTimeUTC = DateTime.UtcNow;
        }

        /// <summary>
        /// Leaves SpeedStationaryThreshold null, so the speed logic is skipped and only the
        /// standard interval applies.
        /// </summary>
        public TimeIntervalPosLogStrategy(int standardLogInterval) {
            StandardLogInterval = standardLogInterval;
            LastPositionOverSpeedTHTimeUtc = LastPosLogTimeUTC = DateTime.UtcNow;
        }

        public void SetStandardLogInterval(int standardLogInterval) {
            lock (propertyLock) {
                StandardLogInterval = standardLogInterval;
            }
        }

        protected override bool OnGPSReadingReceived(out string reason) {
            lock (propertyLock) {
                int logIntervalToUse = StandardLogInterval;

                GPSReading gpsReading = LatestGPSReadingReceived.GPSReading;
                DateTime timeReceivedUTC = LatestGPSReadingReceived.TimeReceivedUTC;

                if (SpeedStationaryThreshold != null) {
                    // A missing speed or a NoFix reading counts as stationary, the same as a slow
                    // one.
                    if (gpsReading.SpeedKmHNullable == null ||
                        gpsReading.SpeedKmHNullable.Value < SpeedStationaryThreshold.Value ||
                        gpsReading.FixQuality == GPSReading.GPSFixQuality.NoFix) {

                        if (!HasLoggedSpeedDip) {
                            LogInfo(string.Format("Speed ({0}) is below threshold ({1}). Waiting longer between positions",
                                                  gpsReading.SpeedKmHNullable,
                                                  SpeedStationaryThreshold));
                            HasLoggedSpeedDip = true;
                        }
                        logIntervalToUse = LogIntervalBelowSpeedTH;

                        // Example: with StationaryTimeout 60, a reading received 61 s after the
                        // last fast reading switches to the timeout interval. At exactly 60 s it
                        // does not, because the comparison is strict.
                        if (timeReceivedUTC.AddSeconds(-StationaryTimeout) > LastPositionOverSpeedTHTimeUtc) {
                            if (!HasLoggedTimeout) {
                                LogInfo(
                                    string.Format("Speed has been below threshold for ({0}) s",
                                                  StationaryTimeout)
                                       );
                                HasLoggedTimeout = true;
                            }
                            logIntervalToUse = LogIntervalBelowSpeedTHTimeout;
                        }
                    } else {
                        // Only fast readings with a fix move this mark, so the stationary timer
                        // measures time since the last fast reading.
                        LastPositionOverSpeedTHTimeUtc = timeReceivedUTC;
                        HasLoggedSpeedDip = false;
                        HasLoggedTimeout = false;
                    }
                }

                reason = string.Format("dT: {0} s", logIntervalToUse);

                // Example: with an interval of 10 s and the last log at 12:00:00, a reading
                // received at 12:00:11 returns true, while one received at exactly 12:00:10
                // returns false.
                return timeReceivedUTC.AddSeconds(-logIntervalToUse) > LastPosLogTimeUTC;
            }
        }

        /// <summary>
        /// The gap is measured from the logged reading's receive time, not from when logging
        /// happened.
        /// </summary>
        protected override void OnGPSReadingLogged() {
            LastPosLogTimeUTC = LatestGPSReadingLogged.TimeReceivedUTC;
        }
    }
}
