using System;

namespace CytaRix.Logging
{
    /// <summary>
    /// Interface for filtering messages before they are sent to the log dispatcher listeners.
    /// </summary>
    public interface ILogFilter
    {
        /// <summary>
        /// Called before a message is dispatched to the listeners.
        /// </summary>
        /// <param name="entry">Information about the message.</param>
        /// <returns>If the message is allowed to be logged.</returns>
        bool AllowLogMessage(LogEntry entry);

        /// <summary>
        /// Called before an exception is dispatched to the listeners.
        /// </summary>
        /// <param name="entry">Information about the exception log entry.</param>
        /// <param name="exception">The exception.</param>
        /// <returns>If the exception is allowed to be logged.</returns>
        bool AllowLogException(LogEntry entry, Exception exception);

        /// <summary>
        /// Called before an object is dispatched to the listeners.
        /// </summary>
        /// <param name="entry">Information about the creation of the object.</param>
        /// <param name="obj">The object.</param>
        /// <returns>If the object is allowed to be logged.</returns>
        bool AllowLogObject(LogEntry entry, object obj);
    }
}
