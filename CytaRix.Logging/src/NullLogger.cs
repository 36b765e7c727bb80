using System;

namespace CytaRix.Logging
{
    /// <summary>
    /// Null implementation of ILogger, any output is ignored.
    /// </summary>
    public sealed class NullLogger : ILogger
    {
        #region Singleton instance

        /// <summary>
        /// Singleton instance.
        /// </summary>
        public static readonly NullLogger Instance = new NullLogger();

        /// <summary>
        /// Initializes a new instance of the <see cref="NullLogger" /> class.
        /// </summary>
        private NullLogger()
        {
        }

        #endregion Singleton instance

        #region ILogger Members

        /// <see cref="CytaRix.Logging.ILogger.LogMessage(LogSeverity, string)" />
        public void LogMessage(LogSeverity severity, string strMessage)
        {
        }

        /// <see cref="CytaRix.Logging.ILogger.LogObject(LogSeverity, string, object)" />
        public void LogObject(LogSeverity severity, string strMessage, object obj)
        {
        }

        /// <see cref="CytaRix.Logging.ILogger.LogObject(LogSeverity, object)" />
        public void LogObject(LogSeverity severity, object obj)
        {
        }

        /// <see cref="CytaRix.Logging.ILogger.LogException(Exception)" />
        public void LogException(Exception exception)
        {
            // These overloads only forward to the empty full overload, so both calls do nothing.
            LogException(LogSeverity.Error, string.Empty, exception);
        }

        /// <see cref="CytaRix.Logging.ILogger.LogException(string, System.Exception)" />
        public void LogException(string message, Exception exception)
        {
            LogException(LogSeverity.Error, message, exception);
        }

        /// <see cref="CytaRix.Logging.ILogger.LogException(LogSeverity, string, Exception)" />
        public void LogException(LogSeverity severity, string strMessage, Exception exception)
        {
        }

        /// <see cref="CytaRix.Logging.ILogger.LogException(LogSeverity, Exception)" />
        public void LogException(LogSeverity severity, Exception exception)
        {
        }

        /// <see cref="CytaRix.Logging.ILogger.LogMessage(LogEntry)" />
        public void LogMessage(LogEntry entry)
        {
        }

        /// <see cref="CytaRix.Logging.ILogger.LogObject(LogEntry, object)" />
        public void LogObject(LogEntry entry, object obj)
        {
        }

        /// <see cref="CytaRix.Logging.ILogger.LogException(LogEntry, Exception)" />
        public void LogException(LogEntry entry, Exception exception)
        {
        }

        /// <see cref="CytaRix.Logging.ILogger.Trace" />
        public void Trace(string strMessage, params object[] aFormatObjects)
        {
        }

        /// <see cref="CytaRix.Logging.ILogger.Debug" />
        public void Debug(string strMessage, params object[] aFormatObjects)
        {
        }

        /// <see cref="CytaRix.Logging.ILogger.BigInfo" />
        public void BigInfo(string strMessage, params object[] aFormatObjects)
        {
        }

        /// <see cref="CytaRix.Logging.ILogger.Info" />
        public void Info(string strMessage, params object[] aFormatObjects)
        {
        }

        /// <see cref="CytaRix.Logging.ILogger.Warn" />
        public void Warn(string strMessage, params object[] aFormatObjects)
        {
        }

        /// <see cref="CytaRix.Logging.ILogger.Error" />
        public void Error(string strMessage, params object[] aFormatObjects)
        {
        }

        /// <see cref="CytaRix.Logging.ILogger.Critical" />
        public void Critical(string strMessage, params object[] aFormatObjects)
        {
        }

        #endregion ILogger Members
    }

}
