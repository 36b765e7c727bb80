using System;

namespace CytaRix.Logging
{
    /// <summary>
    /// Interface for a log dispatcher listener.
    /// </summary>
    public interface ILogDispatcherListener
    {
        /// <summary>
        /// Called when a message should be logged.
        /// </summary>
        /// <param name="entry">Information about the log message.</param>
        void OnLogMessage(LogEntry entry);

        /// <summary>
        /// Called when an objects should be logged.
        /// </summary>
        /// <param name="entry">Information about the log message.</param>
        /// <param name="obj">The object.</param>
        void OnLogObject(LogEntry entry, object obj);

        /// <summary>
        /// Called when an exception should be logged.
        /// </summary>
        /// <param name="entry">Information about the log message.</param>
        /// <param name="exception">The exception.</param>
        void OnLogException(LogEntry entry, Exception exception);
    }
}
