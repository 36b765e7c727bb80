/*
 * Decides, for each received reading, whether the position should be logged. It tries four
 * triggers in order and stops at the first that fires: a turn past the threshold, standing still
 * longer than the threshold, accumulated distance past the threshold, or too long since the last
 * logged reading. The base PosLogStrategy supplies the latest, previous and last logged readings,
 * and OnGPSReadingLogged resets the per-log state after each log. Both overrides take the same
 * lock, so counters are never read mid-reset. The out reason carries the measure from the last
 * check that set it.
 */
using System;

namespace CytaRix.GIS.GPS
{
    /// <summary>
    /// Logs on stationary threshold, turn threshold and distance traveled threshold
    /// </summary>
    public class BluetexLikePosLogStrategy : PosLogStrategy
    {
        private double                  distanceTraveledSinceLastPosLog = 0;
        private DateTime?               stationaryStartTimeUTC = null;
        /// <summary>
        /// Reference heading for the wider turn check: the first reading received, then each logged
        /// reading.
        /// </summary>
        private GPSReading              gpsReadingHeadingCheck = null;

        private double? 			    SpeedStationaryThreshold { get; set; }
        private int 				    StationaryTimeThreshold { get; set; }
        private int 				    TurnDegreesThreshold { get; set; }
        private int 				    DistanceTraveledThreshold { get; set; }
        /// <summary>
        /// Seconds without a log after which a reading is logged anyway.
        /// </summary>
        private int                     ForcePositionThreshold { get; set; }

		private readonly object             propertyLock = new object();

        private DateTime latestGPSLoggedUTC = DateTime.MinValue;

		public BluetexLikePosLogStrategy(double? speedStationaryThreshold, int stationaryTimeThreshold, int turnDegreesThreshold, int distanceTraveledThreshold, int forcePositionThreshold)
        {
			SpeedStationaryThreshold = speedStationaryThreshold;
			StationaryTimeThreshold = stationaryTimeThreshold;
			TurnDegreesThreshold = turnDegreesThreshold;
			DistanceTraveledThreshold = distanceTraveledThreshold;
            ForcePositionThreshold = forcePositionThreshold;
            distanceTraveledSinceLastPosLog = 0;
			stationaryStartTimeUTC = null;
			gpsReadingHeadingCheck = null;
        }

        protected override bool OnGPSReadingReceived(out string reason)
        {
            lock (propertyLock)
            {
                reason = "?";
                var gpsReading = LatestGPSReadingReceived.GPSReading;
                var prevGpsReading = PrevGPSReadingReceived?.GPSReading;
                var timeReceivedUTC = LatestGPSReadingReceived.TimeReceivedUTC;

                if (gpsReadingHeadingCheck == null)
                    gpsReadingHeadingCheck = gpsReading;

                var retVal = false;
                double dGDiff;

                //
                // Heading
                //
                if(gpsReading.HeadingSpecified && prevGpsReading != null && prevGpsReading.HeadingSpecified)
                {
					// GetHeadingDiff folds any difference into 0 to 180 degrees. With threshold
					// 20: previous 10° and now 25° gives 15, so no log from this check. If the
					// last logged heading was 350°, then |25 − 350| = 325 becomes 35, which beats
					// 20 × 1.5 = 30 and logs.
					dGDiff = GetHeadingDiff(prevGpsReading.HeadingNullable.Value, gpsReading.HeadingNullable.Value);
					retVal = dGDiff > TurnDegreesThreshold;
					reason = $"dG: {dGDiff} °";

                    // The reference check catches slow turns spread over many readings; it is
                    // skipped when the reference is this very reading.
                    if (!retVal && gpsReadingHeadingCheck != gpsReading)
                    {
                        if (gpsReadingHeadingCheck.HeadingSpecified)
                        {
                            dGDiff = GetHeadingDiff(gpsReadingHeadingCheck.HeadingNullable.Value, gpsReading.HeadingNullable.Value);
                            reason = $"dG: {dGDiff} °";
                            retVal = dGDiff > TurnDegreesThreshold * 1.5;
                        }
                    }
                }

                if (!retVal)
                {
                    //
                    // Stand still
                    //
                    if (SpeedStationaryThreshold.HasValue && gpsReading.SpeedSpecified)
                    {
                        // A NoFix reading also counts as stationary. The first slow reading starts
                        // the timer and a fast one clears it; readings without speed, or a null
                        // threshold, leave the timer untouched.
                        if (gpsReading.SpeedKmHNullable.Value < SpeedStationaryThreshold.Value
                            || gpsReading.FixQuality == GPSReading.GPSFixQuality.NoFix)
                        {
                            if (stationaryStartTimeUTC.HasValue)
                            {
                                // Check stationary time (has to have been un-moved for a time period)
                                var stationaryTime = (int) (timeReceivedUTC - stationaryStartTimeUTC.Value).TotalSeconds;
                                // Fires once the elapsed whole seconds exceed the threshold. With
                                // 60 and the timer started at 12:00:00, 12:01:00.5 truncates to 60
                                // and does not log, while 12:01:01 does.
                                if (stationaryTime > StationaryTimeThreshold)
                                {
                                    LogInfo(
                                        $"Unit has been stationary for more than {stationaryTime.ToString()} seconds. Logging position.");
                                    reason = $"dT: {stationaryTime} s";
                                    retVal = true;
                                }
                            }
                            else
                                stationaryStartTimeUTC = timeReceivedUTC;
                        }
                        else
                            stationaryStartTimeUTC = null;
                    }
                }

                if (!retVal && prevGpsReading != null)
                {
                    //Note: Had a lot of problem with unexpected high traveled distances
                    var distanceTraveled = prevGpsReading.Coordinate.SimpleDistanceTo(gpsReading.Coordinate);
                    distanceTraveledSinceLastPosLog += distanceTraveled;
                    reason = $"dS: {distanceTraveledSinceLastPosLog} m";

                    retVal = distanceTraveledSinceLastPosLog > DistanceTraveledThreshold;
                }

                // Applies only after a first log, since latestGPSLoggedUTC is set only in
                // OnGPSReadingLogged.
                if (!retVal && LatestGPSReadingLogged != null)
                {
                    // Check if position needs to be forced
                    var timeSinceLastLog = (int) (timeReceivedUTC - latestGPSLoggedUTC).TotalSeconds;
                    if (timeSinceLastLog > ForcePositionThreshold)
                    {
                        reason = $"dT(forced): {ForcePositionThreshold} s";
                        retVal = true;
                    }
                }
                
                return retVal;
            }
        }

        /// <summary>
        /// Runs after a reading is logged. It clears the stationary timer and the distance sum, and
        /// makes the logged reading both the new heading reference and the start of the force
        /// timer.
        /// </summary>
        protected override void OnGPSReadingLogged()
        {
            lock (propertyLock)
            {
                stationaryStartTimeUTC = null;
                distanceTraveledSinceLastPosLog = 0;
                gpsReadingHeadingCheck = LatestGPSReadingLogged.GPSReading;
                latestGPSLoggedUTC = LatestGPSReadingLogged.TimeReceivedUTC;
            }
        }

        private static double GetHeadingDiff(double heading1, double heading2)
        {
            var dHeadingDiff = System.Math.Abs(heading2 - heading1);
            if (dHeadingDiff <= 180)
                return dHeadingDiff;
            return 360 - dHeadingDiff;
        }
    }
}
