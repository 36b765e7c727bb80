/*
 * Decides, for each GPS reading received, whether the position should be logged, and returns a
 * short reason string. Accelerometer change comes first: a still unit returns early and logs only
 * once it has stayed still past a time threshold. A moving unit is then checked for heading change
 * since the previous reading and since the last logged reading, and finally for distance
 * travelled. OnGPSReadingLogged clears the accumulated distance, stillness and accelerometer
 * history and makes the logged reading the new heading reference.
 */
using System;
using System.Linq;
using CytaRix.GIS;

namespace CytaRix.GIS.GPS
{
    public class AccelerometerPosLogStrategy : PosLogStrategy
    {
        /// <summary>
        /// Running sum of SimpleDistanceTo between consecutive readings; the reason string labels
        /// it metres and it is compared strictly against iDistanceTraveledThreshold.
        /// </summary>
        private double dfDistanceTraveledSinceLastPosLog;

        /// <summary>
        /// Time of the first still reading in the current run of still readings; null while moving
        /// and after a log.
        /// </summary>
        private DateTime? dtStationaryStartTimeUTC;

        private DateTime? dtLastPosLogTimeUTC;

        /// <summary>
        /// Once true, the first moving reading that reaches the distance step forces a log with
        /// reason "Moving!".
        /// </summary>
        private bool bHasBeenStationary;

        private double dfAccelerometerDiffFirst;

        private double dfAccelerometerDiffSecond;

        /// <summary>
        /// All three axes at -1 mean no sample has been stored yet, so the next call only records a
        /// baseline.
        /// </summary>
        private double prevAccX;

        private double prevAccY;

        private double prevAccZ;

        private double dfSpeedStationaryThreshold;

        private double dfSpeedVariationStationaryThreshold;

        private double dfAccelerometerVariationStationaryThreshold;

        private int iStationaryTimeThreshold;

        private int iTurnDegreesThreshold;

        private int iDistanceTraveledThreshold;

        /// <summary>
        /// Heading of the last logged reading, or of the first reading seen; it catches slow turns
        /// that never exceed the threshold between two consecutive readings.
        /// </summary>
        private GPSReading gpsReadingHeadingCheck;

        public AccelerometerPosLogStrategy(double dfSpeedStationaryThreshold,
                                           double dfSpeedVariationStationaryThreshold,
                                           double dfAccelerometerVariationThreshold,
                                           int iStationaryTimeThreshold,
                                           int iTurnDegreesThreshold,
                                           int iDistanceTraveledThreshold)
        {
            this.dfSpeedStationaryThreshold = dfSpeedStationaryThreshold;
            this.dfSpeedVariationStationaryThreshold = dfSpeedVariationStationaryThreshold;
            this.dfAccelerometerVariationStationaryThreshold = dfAccelerometerVariationThreshold;
            this.iStationaryTimeThreshold = iStationaryTimeThreshold;
            this.iTurnDegreesThreshold = iTurnDegreesThreshold;
            this.iDistanceTraveledThreshold = iDistanceTraveledThreshold;
            this.dfDistanceTraveledSinceLastPosLog = 0;
            this.dfAccelerometerDiffFirst = 0;
            this.dfAccelerometerDiffSecond = 0;
            this.dtStationaryStartTimeUTC = null;
            this.gpsReadingHeadingCheck = null;
            this.bHasBeenStationary = false;
            this.dtLastPosLogTimeUTC = DateTime.Now;

            this.prevAccX = -1;
            this.prevAccY = -1;
            this.prevAccZ = -1;
           
        }

        /// <summary>
        /// Returns true when the current reading should be logged; strReason stays "?" when no
        /// check sets it.
        /// </summary>
        protected override bool OnGPSReadingReceived(out string strReason)
        {
            strReason = "?";

            GPSReading gpsReading = this.LatestGPSReadingReceived.GPSReading;
            GPSReading gpsReadingPrev = (this.PrevGPSReadingReceived != null ? this.PrevGPSReadingReceived.GPSReading : null);
            DateTime dtReceivedUTC = this.LatestGPSReadingReceived.TimeReceivedUTC;

            if (this.gpsReadingHeadingCheck == null)
            {
                // First time
                this.gpsReadingHeadingCheck = gpsReading;
            }

            bool bNeedToPosLog = false;
            string strDebug = "";

            if ((!bNeedToPosLog))
            {
                // Accelerometer
                bool bIsStationary = false;
                // On the first accelerometer sample the method stores the axes and returns false,
                // skipping the heading and distance checks for this reading.
                if (prevAccX == -1 && prevAccY == -1 && prevAccZ == -1)
                {
                   
                    //first time
                    prevAccX = LastAccX;
                    prevAccY = LastAccY;
                    prevAccZ = LastAccZ;

                    return false;
                }

                // Change is the sum of absolute per-axis differences, for example (0.10, 0.20,
                // 9.80) to (0.15, 0.18, 9.80) gives 0.05 + 0.02 + 0 = 0.07.
                double AccDiffX = Math.Abs(LastAccX - prevAccX);
                double AccDiffY = Math.Abs(LastAccY - prevAccY);
                double AccDiffZ = Math.Abs(LastAccZ - prevAccZ);
                double AccDifftotal = AccDiffX + AccDiffY + AccDiffZ;
                prevAccX = LastAccX;
                prevAccY = LastAccY;
                prevAccZ = LastAccZ;

                this.dfAccelerometerDiffFirst = this.dfAccelerometerDiffSecond;
                this.dfAccelerometerDiffSecond = AccDifftotal;

                // Stillness looks at the sum of the last two per-reading changes, so one quiet
                // sample between two jolts does not count as stationary. For example, changes of
                // 0.02 and 0.03 sum to 0.05, which is compared with the threshold. Both slots hold
                // 0 until filled, so until then the sum is the latest change alone.
                if (this.dfAccelerometerDiffFirst + this.dfAccelerometerDiffSecond >= this.dfAccelerometerVariationStationaryThreshold)
                {
                    bIsStationary = false;
                    strDebug += " dA(2pos): " + (this.dfAccelerometerDiffFirst + this.dfAccelerometerDiffSecond).ToString("00.00000");
                }
                else
                {
                    bIsStationary = true;
                }

                if (bIsStationary)
                {
                    this.bHasBeenStationary = true;
                    if (this.dtStationaryStartTimeUTC != null)
                    {
                        // Check time
                        int iTimePassedSinceStart = (int)((dtReceivedUTC - this.dtStationaryStartTimeUTC.Value).TotalSeconds);
                        if (iTimePassedSinceStart > this.iStationaryTimeThreshold)
                        {
                            LogInfo(string.Format("Unit has been stationary for more than {0} seconds. Logging position.", iTimePassedSinceStart.ToString() ));
                            strReason = string.Format("dT: {0} s (stationary)", iTimePassedSinceStart);
                            return true;
                        }
                    }
                    else
                    {
                        this.dtStationaryStartTimeUTC = dtReceivedUTC;
                    }
                    // A still reading that has not yet exceeded the time threshold returns false
                    // here, never reaching the heading or distance checks.
                    return bNeedToPosLog;
                }
                else
                {
                    // Any motion restarts the stillness clock, so stillness must be unbroken to
                    // trigger a log.
                    this.dtStationaryStartTimeUTC = null;
                }
                
            }


            // heading
            if ((!bNeedToPosLog) && gpsReading.HeadingSpecified && gpsReadingPrev != null && gpsReadingPrev.HeadingSpecified)
            {
                double dfHeadingDiff = GetHeadingDiff(gpsReadingPrev.HeadingNullable.Value, gpsReading.HeadingNullable.Value);
                bNeedToPosLog = (dfHeadingDiff > this.iTurnDegreesThreshold);
                strReason = string.Format("dG: {0}deg & {1}", dfHeadingDiff.ToString("0.000"), strDebug);
                // The reference is compared by object identity, and the looser 1.5 times threshold
                // applies to drift since the reference, for example 45 degrees when the threshold
                // is 30.
                if (!bNeedToPosLog && (this.gpsReadingHeadingCheck != gpsReading && this.gpsReadingHeadingCheck.HeadingSpecified))
                {
                    dfHeadingDiff = GetHeadingDiff(this.gpsReadingHeadingCheck.HeadingNullable.Value, gpsReading.HeadingNullable.Value);
                    strReason = string.Format("dG: {0}deg & {1}", dfHeadingDiff.ToString("0.000"), strDebug);
                    bNeedToPosLog = (dfHeadingDiff > this.iTurnDegreesThreshold * 1.5);
                }
            }

            // dist
            if ((!bNeedToPosLog) && gpsReadingPrev != null)
            {
                double dfHorizontalDistanceDiff = gpsReadingPrev.Coordinate.SimpleDistanceTo(gpsReading.Coordinate);
                this.dfDistanceTraveledSinceLastPosLog += dfHorizontalDistanceDiff;
                if (this.bHasBeenStationary)
                {
                    strReason = string.Format("Moving! {0}", strDebug);
                }
                else
                {
                    strReason = string.Format("dS: {0}m", this.dfDistanceTraveledSinceLastPosLog);
                }

                // After any stillness, the first moving reading that reaches this step logs at
                // once, whatever the distance.
                bNeedToPosLog = this.bHasBeenStationary || (this.dfDistanceTraveledSinceLastPosLog > this.iDistanceTraveledThreshold);
            }
 
            return bNeedToPosLog;
        }

        /// <summary>
        /// Resets every accumulator so the next decision is measured from the reading just logged.
        /// </summary>
        protected override void OnGPSReadingLogged()
        {
            this.dtLastPosLogTimeUTC = this.LatestGPSReadingLogged.TimeReceivedUTC;
            this.dtStationaryStartTimeUTC = null;
            this.dfDistanceTraveledSinceLastPosLog = 0;
            this.dfAccelerometerDiffFirst = 0;
            this.dfAccelerometerDiffSecond = 0;
            this.bHasBeenStationary = false;
            this.gpsReadingHeadingCheck = this.LatestGPSReadingLogged.GPSReading;
        }

        /// <summary>
        /// Returns the smaller of the two arcs between headings; for 350 and 10 the raw difference
        /// is 340, so the result is 360 - 340 = 20.
        /// </summary>
        private static double GetHeadingDiff(double dfHeading1, double dfHeading2)
        {
            double dfDiff = Math.Abs(dfHeading2 - dfHeading1);

            double dfDiffCorner1 = dfDiff;
            double dfDiffCorner2 = 360 - dfDiff;

            double dfDiffCorner = Math.Min(dfDiffCorner1, dfDiffCorner2);

            return dfDiffCorner;
        }
    }
}
