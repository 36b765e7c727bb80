/*
 * An ILogger that writes every entry straight to log files through a LogEntryFileWriter, with no
 * severity filtering. All convenience overloads build a LogEntry and end in one of the three
 * LogEntry-based methods. Each of those writes the entry and then may stop in the debugger. File
 * naming, daily rollover and the retention period are set once in the constructor.
 */
using System;
using System.Diagnostics;

namespace CytaRix.Logging
{
    public class LogFile : ILogger
    {
        /// <summary>
        /// Off by default; in debug builds, when on, a written entry whose severity value is at
        /// least Error's stops the debugger.
        /// </summary>
        public bool BreakInDebugIsEnabled{ get; set; }

        private LogEntryFileWriter logEntryFileWriter;

        /// <summary>
        /// Shorter constructors default to an empty prefix and suffix, a new file each day, and 14
        /// days of retention.
        /// </summary>
        public LogFile(string strDirectory, int iDaysToKeepLogFiles = 14) : this(strDirectory, "", "", true, iDaysToKeepLogFiles)
        {
        }

        public LogFile(string strDirectory, string strFileNamePrefix, int iDaysToKeepLogFiles = 14) : this(strDirectory, strFileNamePrefix, "", true, iDaysToKeepLogFiles)
        {
        }

        public LogFile(string strDirectory, string strFileNamePrefix, string strFileNameSuffix, int iDaysToKeepLogFiles = 14) : this(strDirectory, strFileNamePrefix, strFileNameSuffix, true, iDaysToKeepLogFiles)
        {
        }

        public LogFile(string strDirectory, string strFileNamePrefix, string strFileNameSuffix, bool bCreateNewFileForEachDay, int iDaysToKeepLogFiles = 14)
        {
            // All constructors end here; the writer is kept for the object's lifetime and is only
            // closed through Close.
            logEntryFileWriter = new LogEntryFileWriter(strDirectory, strFileNamePrefix, strFileNameSuffix, bCreateNewFileForEachDay, iDaysToKeepLogFiles);
            BreakInDebugIsEnabled = false;
        }

        public void Close()
        {
            // This class never calls Close by itself.
            logEntryFileWriter.Close();
        }

        public void LogMessage(LogSeverity severity, string strMessage)
        {
            LogMessage(new LogEntry(strMessage, severity));
        }

        public void LogObject(LogSeverity severity, string strMessage, object obj)
        {
            LogObject(new LogEntry(strMessage, severity), obj);
        }

        /// <summary>
        /// Logs the object with an empty message, so the file gets the header and the object's text
        /// but no message line.
        /// </summary>
        public void LogObject(LogSeverity severity, object obj)
        {
            LogObject(new LogEntry(string.Empty, severity), obj);
        }

        /// <summary>
        /// Exception overloads without a severity use Error and an empty message.
        /// </summary>
        public void LogException(Exception exception)
        {
            LogException(LogSeverity.Error, string.Empty, exception);
        }

        public void LogException(string message, Exception exception)
        {
            LogException(LogSeverity.Error, message, exception);
        }

        public void LogException(LogSeverity severity, string strMessage, Exception exception)
        {
            LogException(new LogEntry(strMessage, severity), exception);
        }
        
        public void LogException(LogSeverity severity, Exception exception)
        {
            LogException(new LogEntry(string.Empty, severity), exception);
        }

        public void LogMessage(LogEntry entry)
        {
            // Every entry is written regardless of severity; only the debugger break depends on
            // it.
            logEntryFileWriter.LogMessage(entry);
            BreakInDebug(entry);
        }

        public void LogObject(LogEntry entry, object obj)
        {
            logEntryFileWriter.LogObject(entry, obj);
            BreakInDebug(entry);
        }

        public void LogException(LogEntry entry, Exception exception)
        {
            // The writer converts the exception to text and writes it below the message.
            logEntryFileWriter.LogException(entry, exception);
            BreakInDebug(entry);
        }

        /// <summary>
        /// Conditional("DEBUG") removes calls from callers compiled without DEBUG, so release
        /// builds never break here.
        /// </summary>
        [Conditional("DEBUG")]
        private void BreakInDebug(LogEntry entry)
        {
            if(BreakInDebugIsEnabled && entry.Severity.Value >= LogSeverity.Error.Value)
                Debugger.Break();
        }

        public void Trace(string strMessage, params object[] aFormatObjects)
        {
            // The formatted text becomes the message of a Trace entry; the other leveled helpers
            // follow the same steps with their own severity.
            string strFormattedMessage = LogUtils.TryFormatText(strMessage, aFormatObjects);

            LogMessage(new LogEntry(strFormattedMessage, LogSeverity.Trace));
        }

        public void Debug(string strMessage, params object[] aFormatObjects)
        {
            string strFormattedMessage = LogUtils.TryFormatText(strMessage, aFormatObjects);

            LogMessage(new LogEntry(strFormattedMessage, LogSeverity.Debug));
        }


        public void BigInfo(string strMessage, params object[] aFormatObjects)
        {
            string strFormattedMessage = LogUtils.TryFormatText(strMessage, aFormatObjects);

            LogMessage(new LogEntry(strFormattedMessage, LogSeverity.BigInfo));
        }

        public void Info(string strMessage, params object[] aFormatObjects)
        {
            string strFormattedMessage = LogUtils.TryFormatText(strMessage, aFormatObjects);

            LogMessage(new LogEntry(strFormattedMessage, LogSeverity.Info));
        }

        public void Warn(string strMessage, params object[] aFormatObjects)
        {
            string strFormattedMessage = LogUtils.TryFormatText(strMessage, aFormatObjects);

            LogMessage(new LogEntry(strFormattedMessage, LogSeverity.Warning));
        }

        public void Error(string strMessage, params object[] aFormatObjects)
        {
            string strFormattedMessage = LogUtils.TryFormatText(strMessage, aFormatObjects);

            LogMessage(new LogEntry(strFormattedMessage, LogSeverity.Error));
        }

        public void Critical(string strMessage, params object[] aFormatObjects)
        {
            string strFormattedMessage = LogUtils.TryFormatText(strMessage, aFormatObjects);

            LogMessage(new LogEntry(strFormattedMessage, LogSeverity.Critical));
        }
    }
}
