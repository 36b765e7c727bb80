using System;
using System.Linq;


namespace CytaRix.GIS.GPS
{
    /// <summary>
    /// This class is used to filter GPS readings so that a reading is only passed on when it differs
    /// enough from the last passed-on reading, in time, speed, heading, position or distance from the
    /// position extrapolated from the two last passed-on readings.
    /// </summary>
    public class PositionFilter
    {
        /// <summary>
        /// If position check is used, this indicates the acceptable amount of seconds between two GPSreadings
        /// Use null for not using this check
        /// </summary>
        public double? AllowedTimeDiffSeconds { get; set; }
        /// <summary>
        /// If position check is used, this indicates the acceptable amount of distance in meters between two GPSreadings
        /// Use null for not using this check
        /// </summary>
        public double? AllowedPositionDiffMeters { get; set; }
        /// <summary>
        /// If speed check is used, this indicates the acceptable difference in speed between two GPSreadings
        /// Use null for not using this check
        /// </summary>
        public double? AllowedSpeedDiffKmH { get; set; }
        /// <summary>
        /// If heading check is used, this indicates the acceptable difference in heading between two GPSreadings
        /// Use null for not using this check
        /// </summary>
        public double? AllowedHeadingDiff { get; set; }
        /// <summary>
        /// If extrapolated position is used, this indicates the acceptable difference in meters between the extrapolated and actual GPSreading
        /// Use null for not using this check
        /// </summary>

        public double? AllowedExtrapolatedPositionDiffMeters { get; set; }

        /// <summary>
        /// Last input GPS reading.
        /// </summary>
        public GPSReading LastInputReading { get; private set; }
        /// <summary>
        /// Last output GPS reading, can be the same as the last input reading.
        /// </summary>
        public GPSReading LastOutputReading { get; private set; }
        /// <summary>
        /// Previous to Last output GPS reading, this is the  reading that has been passed out before the last output reading and used for extraolated position checking
        /// </summary>
        public GPSReading PreviousToLastOutputReading { get; private set; }

        /// <summary>
        /// Filter out GPS readings that don't differ enough from the last output reading.
        /// </summary>
        /// <param name="inputReading">The new GPS reading.</param>
        /// <param name="forceOutput">If true, the GPS reading is always output.</param>
        /// <returns>Returns the input reading if it is passed on, otherwise null.</returns>
        public GPSReading FilterPosition(GPSReading inputReading, bool forceOutput)
        {
            GPSReading outputReading = null;

            // Distance checks assume WGS84, so any other reference system is rejected instead of
            // compared.
            if (inputReading == null || inputReading.Coordinate == null || inputReading.Coordinate.Refsys != RefsysType.WGS84) {
                throw new ArgumentException("Invalid GPS reading parameter.", "inputReading");
            }

            // The first reading after a reset, or a forced one, is always passed on without any
            // checks.
            if (forceOutput || LastOutputReading == null)   //  First try after a reset
            {
                outputReading = inputReading;
            }
            else
            {
                if (AllowedTimeDiffSeconds != null)
                {
                    // The reading passes if it is the first one with a timestamp, or if it is more
                    // than AllowedTimeDiffSeconds after the last output. The speed and heading
                    // checks use the same pattern.
                    if ((LastOutputReading.TimeStampSpecified == false && inputReading.TimeStampSpecified==true) ||
                        (LastOutputReading.TimeStampSpecified == true && inputReading.TimeStampSpecified == true) &&
                        ((inputReading.TimeStampGMTNullable.Value - LastOutputReading.TimeStampGMTNullable.Value).TotalSeconds > AllowedTimeDiffSeconds.Value))
                    {
                        outputReading = inputReading;
                        LastInputReading = inputReading;
                        PreviousToLastOutputReading = LastOutputReading;
                        LastOutputReading = inputReading;
                        return outputReading;
                    }
                }

                if (AllowedSpeedDiffKmH!= null)
                {
                    if ((LastOutputReading.SpeedSpecified == false && inputReading.SpeedSpecified == true) ||
                        (LastOutputReading.SpeedSpecified == true && inputReading.SpeedSpecified == true) &&
                        (Math.Abs (inputReading.SpeedKmHNullable.Value - LastOutputReading.SpeedKmHNullable.Value) > AllowedSpeedDiffKmH.Value))
                    {
                        outputReading = inputReading;
                        LastInputReading = inputReading;
                        PreviousToLastOutputReading = LastOutputReading;
                        LastOutputReading = inputReading;
                        return outputReading;
                    }
                }

                if (AllowedHeadingDiff!=null)
                {
                    // HeadingDiff wraps at 360, so 350 and 10 differ by 20, not 340.
                    if ((LastOutputReading.HeadingSpecified == false && inputReading.HeadingSpecified == true) ||
                        (LastOutputReading.HeadingSpecified == true && inputReading.HeadingSpecified == true) &&
                        (HeadingDiff (inputReading.HeadingNullable.Value ,LastOutputReading.HeadingNullable.Value )> AllowedHeadingDiff.Value))
                    {
                        outputReading = inputReading;
                        LastInputReading = inputReading;
                        PreviousToLastOutputReading = LastOutputReading;
                        LastOutputReading = inputReading;
                        return outputReading;
                    }
                }

                if (AllowedPositionDiffMeters != null)
                {
                    // Squared distances are compared to avoid a square root. For example, a 10 m
                    // limit is compared as 100.
                    if (inputReading.Coordinate.SimpleDistanceToSquared(
                        LastOutputReading.Coordinate) > AllowedPositionDiffMeters.Value * AllowedPositionDiffMeters.Value)
                    {
                        outputReading = inputReading;
                        LastInputReading = inputReading;
                        PreviousToLastOutputReading = LastOutputReading;
                        LastOutputReading = inputReading;
                        return outputReading;
                    }

                }
                
                if  (AllowedExtrapolatedPositionDiffMeters !=null)
                {
                    double tPositionOnExtension;
                    // With only one earlier output there is no line to extrapolate, so the reading
                    // is always passed on.
                    if ((PreviousToLastOutputReading == null) || 
                        (inputReading.Coordinate.DistanceSquaredToLineLatLong(PreviousToLastOutputReading.Coordinate, LastOutputReading.Coordinate, out tPositionOnExtension,true,false)
                        > AllowedExtrapolatedPositionDiffMeters.Value *  AllowedExtrapolatedPositionDiffMeters.Value))
                    {

                        outputReading = inputReading;
                        LastInputReading = inputReading;
                        PreviousToLastOutputReading = LastOutputReading;
                        LastOutputReading = inputReading;
                        return outputReading;
                    }
                }
            }

            // Reached only when no check passed, or no check is set; outputReading is then still
            // null, and only LastInputReading changes.
            LastInputReading = inputReading;
            if (outputReading != null)
            {
                PreviousToLastOutputReading = LastOutputReading;
                LastOutputReading = outputReading;
                
                
            }
            return outputReading;
        }

        private double HeadingDiff (double heading1, double heading2) {
            double diff = Math.Abs(heading1 - heading2);

            if (diff <= 180)
            {
                return diff;
            }
            else
            {
                return (360 - diff);
            }
            
        }
    }
}
