using System;

namespace CytaRix.Logging
{
    /// <summary>
    /// Interface for logging to some log mechanism. It has three main concepts; Logging a message, an object or an exception.
    /// Use of the severity overloads is encouraged for performance reasons. Each named method just calls one of Log... with its severity
    /// e.g. Error(message) means LogMessage(LogSeverity.Error, message).
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Logs a message.
        /// </summary>
        /// <param name="severity">Severity.</param>
        /// <param name="strMessage">Message.</param>
        void LogMessage(LogSeverity severity, string strMessage);

        /// <summary>
        /// Logs a prepared log entry with a message. The recommended approach for for number of logged parameters &gt; 2.
        /// </summary>
        /// <remarks>
        /// Recommended for number of log parameters &gt; 2 for better performance in the usual working settings
        /// where the logging is per default disabled for trace and enabled at runtime for other levels.
        /// </remarks>
        /// <param name="entry">Log event entry.</param>
        void LogMessage(LogEntry entry);

        /// <summary>
        /// Logs an object. The object is usually serialized.
        /// The string format for this object is none, a string is not rendered in any special way.
        /// </summary>
        /// <param name="severity">Severity.</param>
        /// <param name="strMessage">Message.</param>
        /// <param name="obj">Object.</param>
        void LogObject(LogSeverity severity, string strMessage, object obj);

        /// <summary>
        /// Logs an object. The object is usually serialized.
        /// </summary>
        /// <param name="severity">Severity.</param>
        /// <param name="obj">Object.</param>
        void LogObject(LogSeverity severity, object obj);
        
        /// <summary>
        /// Logs an object. Recommended for number of log parameters &gt; 2 for better performance in the usual working settings
        /// where the logging is per default disabled for trace and enabled at runtime for other levels.
        /// The object is usually serialized.
        /// </summary>
        /// <remarks>
        /// Recommended for number of log parameters &gt; 2 for better performance in the usual working settings
        /// where the logging is per default disabled for trace and enabled at runtime for other levels.
        /// </remarks>
        /// <param name="entry">Log event entry.</param>
        /// <param name="obj">Object.</param>
        void LogObject(LogEntry entry, object obj);

        /// <summary>
        /// Logs an exception with its severity.
        /// </summary>
        /// <param name="exception">The exception.</param>
        void LogException(Exception exception);

        /// <summary>
        /// Logs an exception with its severity as an error.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="exception">The exception.</param>
        void LogException(string message, Exception exception);

        /// <summary>
        /// Logs an exception with a separate severity.
        /// </summary>
        /// <param name="severity">Severity.</param>
        /// <param name="strMessage">Message.</param>
        /// <param name="exception">The exception.</param>
        void LogException(LogSeverity severity, string strMessage, Exception exception);

        /// <summary>
        /// Logs an exception with a separate severity but no message.
        /// </summary>
        /// <param name="severity">Severity.</param>
        /// <param name="exception">The exception.</param>
        void LogException(LogSeverity severity, Exception exception);
 
        /// <summary>
        /// Logs an exception with a separate severity but no message. The recommended approach for for number of logged parameters &gt; 2.
        /// </summary>
        /// <remarks>
        /// Recommended for number of log parameters &gt; 2 for better performance in the usual working settings
        /// where the logging is per default disabled for trace and enabled at runtime for other levels.
        /// </remarks>
        /// <param name="entry">Log event entry.</param>
        /// <param name="exception">The exception.</param>
        void LogException(LogEntry entry, Exception exception);

        /// <summary>
        /// Logs a message a trace message, equivalent to LogMessage(LogSeverity.Trace, strMessage, aFormatObjects).
        /// </summary>
        /// <param name="strMessage">Message.</param>
        /// <param name="aFormatObjects">Formatting objects.</param>
        void Trace(string strMessage, params object[] aFormatObjects);

        /// <summary>
        /// Logs a message a debug message, equivalent to LogMessage(LogSeverity.Debug, strMessage, aFormatObjects).
        /// </summary>
        /// <param name="strMessage">Message.</param>
        /// <param name="aFormatObjects">Formatting objects.</param>
        void Debug(string strMessage, params object[] aFormatObjects);
        
        /// <summary>
        /// Logs a message a big info message, equivalent to LogMessage(LogSeverity.BigInfo, strMessage, aFormatObjects).
        /// </summary>
        /// <param name="strMessage">Message.</param>
        /// <param name="aFormatObjects">Formatting objects.</param>
        void BigInfo(string strMessage, params object[] aFormatObjects);

        /// <summary>
        /// Logs a message a info message, equivalent to LogMessage(LogSeverity.Info, strMessage, aFormatObjects).
        /// </summary>
        /// <param name="strMessage">Message.</param>
        /// <param name="aFormatObjects">Formatting objects.</param>
        void Info(string strMessage, params object[] aFormatObjects);
        
        /// <summary>
        /// Logs a message a warning message, equivalent to LogMessage(LogSeverity.Warning, strMessage, aFormatObjects).
        /// </summary>
        /// <param name="strMessage">Message.</param>
        /// <param name="aFormatObjects">Formatting objects.</param>
        void Warn(string strMessage, params object[] aFormatObjects);
        
        /// <summary>
        /// Logs a message an error message, equivalent to LogMessage(LogSeverity.Error, strMessage, aFormatObjects).
        /// </summary>
        /// <param name="strMessage">Message.</param>
        /// <param name="aFormatObjects">Formatting objects.</param>
        void Error(string strMessage, params object[] aFormatObjects);

        /// <summary>
        /// Logs a message an critical message, equivalent to LogMessage(LogSeverity.Critical, strMessage, aFormatObjects).
        /// </summary>
        /// <param name="strMessage">Message.</param>
        /// <param name="aFormatObjects">Formatting objects.</param>
        void Critical(string strMessage, params object[] aFormatObjects);
    }
}
