using System;

namespace CytaRix.Logging
{
    /// <summary>
    /// Filter that discards log entries with a severity lower than a minimum allowed severity.
    /// </summary>
    public class SeverityLogFilter : ILogFilter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SeverityLogFilter" /> class.
        /// </summary>
        /// <param name="severityMinAllowed">The minimum allowed severity.</param>
        public SeverityLogFilter(LogSeverity severityMinAllowed)
        {
            MinAllowedSeverity = severityMinAllowed;
        }

        /// <summary>
        /// Gets or sets the min allowed severity, log entries with lower severity are discarded.
        /// </summary>
        /// <value>The min allowed severity.</value>
        public LogSeverity MinAllowedSeverity { get; set; }

        /// <see cref="CytaRix.Logging.ILogFilter.AllowLogMessage" />
        public bool AllowLogMessage(LogEntry entry)
        {
            // Uses LogSeverity's >=, so an entry at exactly the minimum passes; a null severity or
            // minimum throws.
            return (entry.Severity >= MinAllowedSeverity);
        }

        /// <see cref="CytaRix.Logging.ILogFilter.AllowLogException" />
        public bool AllowLogException(LogEntry entry, Exception exception)
        {
            return (entry.Severity >= MinAllowedSeverity);
        }

        /// <see cref="CytaRix.Logging.ILogFilter.AllowLogObject" />
        public bool AllowLogObject(LogEntry entry, object obj)
        {
            return (entry.Severity >= MinAllowedSeverity);
        }
    }
}
