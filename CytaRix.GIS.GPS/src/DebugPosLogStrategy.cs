/*
 * Logs a position whenever more than StandardLogInterval seconds have passed since the last logged
 * reading, ignoring movement entirely. With 10, after a log at 12:00:00 a reading at 12:00:10 is
 * skipped and one at 12:00:11 is logged. LastPosLogTimeUTC starts at DateTime.MinValue, so the
 * first reading is logged.
 */
using System;

namespace CytaRix.GIS.GPS
{
    public class DebugPosLogStrategy : PosLogStrategy
    {
        private int StandardLogInterval { get; set; }

		private readonly object propertyLock = new object();

        private DateTime LastPosLogTimeUTC { get; set; }

		public DebugPosLogStrategy(int standardLogInterval)
        {
            StandardLogInterval = standardLogInterval;
        }

        public void SetStandardLogInterval(int standardLogInterval)
        {
            lock (propertyLock)
            {
                StandardLogInterval = standardLogInterval;
            }
        }

        protected override bool OnGPSReadingReceived(out string reason)
        {
            lock (propertyLock)
            {
                var stdLogInterval = StandardLogInterval;
                var gpsReading = LatestGPSReadingReceived.GPSReading;
                var timeReceivedUTC = LatestGPSReadingReceived.TimeReceivedUTC;

                reason = $"dT: {stdLogInterval} s";
                return timeReceivedUTC.AddSeconds(-stdLogInterval) > LastPosLogTimeUTC;
            }
        }

        protected override void OnGPSReadingLogged()
        {
            LastPosLogTimeUTC = LatestGPSReadingLogged.TimeReceivedUTC;
        }
    }
}
