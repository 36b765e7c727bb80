using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace CytaRix.Logging
{
    /// <summary>
    /// <para>Class used for logging the performance of some parts of an application. At each measuring interval count, min avg and max is displayed for each activity.</para>
    /// <para>Example output: 2011-08-30 16:18:59: (12,   0  ,   0  ,   0  )   (12,   0  ,   4  ,   1  )   (6 ,   0  ,   7  ,   0  )   (6 ,   46 ,   54 ,   50 )   </para>
    /// <para>Usage: Instantiate a PerformanceLogger class with the parameters, call MarkStartOfActivity and MarkEndOfActivity methods to get the timings. You must call Close at end of application.</para>
    /// </summary>
    public class PerformanceLogger
    {
        #region PerformanceLoggerActivity

        /// <summary>
        /// Class used to measuring an activity, get the min and max and count and average time of that activity.
        /// </summary>
        public class PerformanceLoggerActivity
        {
            #region Data

            /// <summary>
            /// Contains performance data after a measuring period.
            /// </summary>
            public class PerformanceData
            {
                /// <summary>
                /// Gets or sets the minimum time of the activity.
                /// </summary>
                /// <value>The minimum time of the activity.</value>
                public long Min { get; set; }

                /// <summary>
                /// Gets or sets the maximum time of the activity.
                /// </summary>
                /// <value>The maximum time of the activity.</value>
                public long Max { get; set; }

                /// <summary>
                /// Gets or sets the average time of the activity.
                /// </summary>
                /// <value>The average time of the activity.</value>
                public long Average { get; set; }

                /// <summary>
                /// Gets or sets the number of times the activity was performed.
                /// </summary>
                /// <value>The activity count.</value>
                public int Count { get; set; }
            }

            #endregion Data

            #region Constructor

            /// <summary>
            /// Initializes a new instance of the <see cref="PerformanceLoggerActivity" /> class.
            /// </summary>
            /// <param name="strName">The name.</param>
            /// <param name="strDesc">The description.</param>
            public PerformanceLoggerActivity(string strName, string strDesc="")
            {
                this.strName = strName;
                this.strDescription = strDesc;
                // -1 marks that no start has been recorded; stopwatch times are never negative.
                this.lLastStart = -1;
                this.listTimes = new List<long>();
            }

            #endregion Constructor

            #region Fields

            /// <summary>
            /// Gets the activity name.
            /// </summary>
            public string strName { get; private set; }

            /// <summary>
            /// Gets or sets the activity description.
            /// </summary>
            public string strDescription { get; set; }

            /// <summary>
            /// Gets or sets the last start time of an interval, -1 means not set.
            /// </summary>
            public long lLastStart { get; set; }

            /// <summary>
            /// Gets or sets the list of performed times, wiped at each measuring interval.
            /// </summary>
            public List<long> listTimes { get; set; }

            #endregion Fields

            #region Methods

            /// <summary>
            /// Logs the time at the start of a performed activity.
            /// </summary>
            /// <param name="lStartTime">The start time.</param>
            public void LogActivityStart(long lStartTime)
            {
                this.lLastStart = lStartTime;
            }

            /// <summary>
            /// Logs the time at the end of a performed activity.
            /// </summary>
            /// <param name="lEndTime">The end time.</param>
            public void LogActivityEnd(long lEndTime)
            {
                // An end with no start, or a second end, is ignored, so only paired start/end
                // calls count.
                lock (this)
                {
                    if (this.lLastStart >= 0)
                    {
                        // For example, start 1200 ms and end 1250 ms adds 50. A second start
                        // before the end replaces the first one.
                        this.listTimes.Add(lEndTime - this.lLastStart);
                        this.lLastStart = -1;
                    }
                }
            }

            /// <summary>
            /// Gets the timings for this activity, then wipes the lists to make it ready for the next measuring interval.
            /// </summary>
            public PerformanceData GetTimingsAndThenResetData()
            {
                List<long> timingListCopy;
                // Ends logged while this runs are added under the same lock as the copy and the
                // removal, so they stay for the next interval.
                lock (this)
                {
                    timingListCopy = new List<long>(listTimes);
                }
                long lSum = 0;
                // With no samples, min, max and average are all 0 and not the long sentinels.
                long lMin = (timingListCopy.Count == 0) ? 0 : long.MaxValue;
                long lMax = (timingListCopy.Count == 0) ? 0 : long.MinValue;
                foreach (long l in timingListCopy)
                {
                    lSum += l;
                    if (l < lMin)
                    {
                        lMin = l;
                    }
                    if (l > lMax)
                    {
                        lMax = l;
                    }
                }
                // Integer division: samples 3, 4 and 4 give a sum of 11 and an average of 3.
                long lAvg = (timingListCopy.Count == 0) ? 0 : lSum / timingListCopy.Count;

                PerformanceData performanceData = new PerformanceData
                {
                    Count = timingListCopy.Count,
                    Min = lMin,
                    Max = lMax,
                    Average = lAvg
                };

                // Only the copied samples are removed; a start still pending carries over into
                // the next interval.
                lock (this)
                {
                    this.listTimes.RemoveRange(0, timingListCopy.Count);
                }

                return performanceData;
            }

            #endregion Methods
        }

        #endregion PerformanceLoggerActivity

        #region Text formatting constants

        /// <summary>
        /// Prints between each group of activity and min, max and count.
        /// </summary>
        private const string TEXT_SPACING_BETWEEN_GROUPS = "   ";

        /// <summary>
        /// Text format for min, max, count and average statistics.
        /// </summary>
        private const string TEXT_MINMAXAVG_FORMAT = "({0,-4},{1,-5},{2,-5},{3,-5})";

        #endregion Text formatting constants

        #region Constants

        /// <summary>
        /// Prints header each HEADER_INTERVAL line.
        /// </summary>
        private const int HEADER_INTERVAL = 50;
        #endregion

        #region Fields

        /// <summary>
        /// The log file writer.
        /// </summary>
        private LogFileWriter logFileWriter;

        /// <summary>
        /// The list of performance activities.
        /// </summary>
        private Dictionary<string, PerformanceLoggerActivity> dictActivities;

        /// <summary>
        /// Stopwatch used for measuring the time of the activities.
        /// </summary>
        private Stopwatch stopwatch;

        /// <summary>
        /// The timer for event for code execution.
        /// </summary>
        private Timer timer;

        /// <summary>
        /// The performance measuring interval tick count.
        /// </summary>
        private int iMeasuringIntervalTick;
        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PerformanceLogger" />
        /// class.
        /// </summary>
        /// <param name="iMeasuringIntervalSecs">The seconds between each measuring interval.</param>
        /// <param name="strLogFileDirectory">The directory of the log file.</param>
        /// <param name="strLogFilePrefix">The log file name prefix.</param>
        /// <param name="iDaysToKeepLogFiles">
        /// The number of days to keep the performance log files before deleting them, values below 1 use the default of 14 days.
        /// </param>
        public PerformanceLogger(int iMeasuringIntervalSecs, string strLogFileDirectory, string strLogFilePrefix, int iDaysToKeepLogFiles = 30)
        {
            // Always rolls over daily, with no suffix. The default of 30 days here differs from
            // the writer's own default of 14.
            this.logFileWriter = new LogFileWriter(strLogFileDirectory, strLogFilePrefix, "", true, iDaysToKeepLogFiles);
            this.dictActivities = new Dictionary<string, PerformanceLoggerActivity>();
            this.stopwatch = new Stopwatch();
            // All times are elapsed milliseconds from this stopwatch, not wall-clock times.
            this.stopwatch.Start();
            // The first tick comes one full interval after construction. For example, 10 seconds
            // gives 10000 ms for both due time and period. Ticks run on a thread-pool thread.
            this.timer = new Timer(new TimerCallback(MeasuringIntervalTick), null, iMeasuringIntervalSecs * 1000, iMeasuringIntervalSecs * 1000);
            this.iMeasuringIntervalTick = 0;
        }
        #endregion Constructor

        #region Internal implementation

        /// <summary>
        /// Handles the tick event for the performance logger event timer, called each interval of the timer.
        /// </summary>
        /// <param name="state">State</param>
        private void MeasuringIntervalTick(object state)
        {
            List<string> listTextLines = new List<string>();
            // The header goes on the first tick and every 50th after it, and lists the activities
            // known at that time.
            if (this.iMeasuringIntervalTick % HEADER_INTERVAL == 0)
            {
                string strHeader = "";
                string strTimingHeader = "";
                lock (this.dictActivities)
                {
                    foreach (PerformanceLoggerActivity activity in this.dictActivities.Values)
                    {
                        // Names are cut or padded to 24 characters so the columns line up.
                        strHeader += string.Format("{0,-24}{1}", activity.strName.Substring(0, Math.Min(activity.strName.Length, 24)), TEXT_SPACING_BETWEEN_GROUPS);
                        strTimingHeader += string.Format(TEXT_MINMAXAVG_FORMAT + TEXT_SPACING_BETWEEN_GROUPS, "#", "Min", "Max", "Avg", TEXT_SPACING_BETWEEN_GROUPS);
                    }
                }
                listTextLines.Add(string.Format("{0}: {1}", DateTime.Now, strHeader));
                listTextLines.Add(string.Format("{0}: {1}", DateTime.Now, strTimingHeader));
            }

            string strLineToPrint = "";
            List<PerformanceLoggerActivity> tempList;
            // A copy of the values, taken under the lock that adding takes, is iterated so
            // activities added while this runs do not break the loop.
            lock (this.dictActivities)
            {
                tempList = new List<PerformanceLoggerActivity>(this.dictActivities.Values);
            }
            foreach (PerformanceLoggerActivity activity in tempList)
            {
                PerformanceLoggerActivity.PerformanceData performanceData = activity.GetTimingsAndThenResetData();
                strLineToPrint += string.Format(TEXT_MINMAXAVG_FORMAT + TEXT_SPACING_BETWEEN_GROUPS, performanceData.Count, performanceData.Min, performanceData.Max, performanceData.Average, TEXT_SPACING_BETWEEN_GROUPS);
            }
            listTextLines.Add(string.Format("{0}: {1}", DateTime.Now, strLineToPrint));

            logFileWriter.WriteLines(listTextLines.ToArray());
            // The counter wraps at 50 so it never overflows and the header keeps repeating.
            this.iMeasuringIntervalTick = (this.iMeasuringIntervalTick + 1) % HEADER_INTERVAL;
        }
        #endregion

        #region Management Methods

        /// <summary>
        /// Adds an activity to the performance logger.
        /// </summary>
        /// <param name="activity">The activity to add.</param>
        /// <returns>The added activity.</returns>
        public PerformanceLoggerActivity AddActivity(PerformanceLoggerActivity activity)
        {
            // Dictionary.Add throws on a duplicate name. The lock keeps the timer tick from
            // reading the dictionary while it changes.
            lock (this.dictActivities)
            {
                this.dictActivities.Add(activity.strName, activity);
            }
            return activity;
        }

        /// <summary>
        /// Marks the start of an activity.
        /// </summary>
        /// <param name="strActivityName">Name of the activity.</param>
        public void MarkStartOfActivity(string strActivityName)
        {
            PerformanceLoggerActivity activity;
            if (!this.dictActivities.TryGetValue(strActivityName, out activity))
            {
                // An activity is created when it is first started; its column appears from the
                // next header.
                activity = AddActivity(new PerformanceLoggerActivity(strActivityName));
            }
            activity.LogActivityStart(this.stopwatch.ElapsedMilliseconds);
        }

        /// <summary>
        /// Marks the end of an activity.
        /// </summary>
        /// <param name="strActivityName">Name of the activity.</param>
        public void MarkEndOfActivity(string strActivityName)
        {
            PerformanceLoggerActivity activity;
            // Ends for unknown names are ignored.
            if (this.dictActivities.TryGetValue(strActivityName, out activity))
            {
                activity.LogActivityEnd(this.stopwatch.ElapsedMilliseconds);
            }
        }

        /// <summary>
        /// Closes the performance logger, closing any open performance log file, must be called before deleting the performance logger.
        /// </summary>
        public void Close()
        {
            // The timer is stopped first, so no later tick reopens the closed file.
            this.timer.Dispose();
            if (this.logFileWriter != null)
            {
                this.logFileWriter.Close();
            }
        }
        #endregion Management Methods
    }
}
