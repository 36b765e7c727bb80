/*
 * Adapts the log-file writer to the dispatcher listener interface, so a LogDispatcher can route
 * entries to files. Each callback writes the entry it is given, which the dispatcher has already
 * filtered and decorated for this listener.
 */
using System;

namespace CytaRix.Logging
{
    public class LogFileLogDispatcherListener : ILogDispatcherListener
    {
        private LogEntryFileWriter logEntryFileWriter;

        /// <summary>
        /// Shorter constructors default to an empty prefix and suffix, a new file each day, and 14
        /// days of retention.
        /// </summary>
        public LogFileLogDispatcherListener(string strDirectory, int iDaysToKeepLogFiles = 14) 
            : this(strDirectory, "", "", true, iDaysToKeepLogFiles)
        {
        }

        public LogFileLogDispatcherListener(string strDirectory, string strFileNamePrefix, int iDaysToKeepLogFiles = 14) 
            : this(strDirectory, strFileNamePrefix, "", true, iDaysToKeepLogFiles)
        {
        }

        public LogFileLogDispatcherListener(string strDirectory, string strFileNamePrefix, string strFileNameSuffix, int iDaysToKeepLogFiles = 14) 
            : this(strDirectory, strFileNamePrefix, strFileNameSuffix, true, iDaysToKeepLogFiles)
        {
        }

        public LogFileLogDispatcherListener(string strDirectory, string strFileNamePrefix, string strFileNameSuffix, bool bCreateNewFileForEachDay, int iDaysToKeepLogFiles = 14)
        {
            logEntryFileWriter = new LogEntryFileWriter(strDirectory, strFileNamePrefix, strFileNameSuffix, bCreateNewFileForEachDay, iDaysToKeepLogFiles);
        }

        /// <summary>
        /// Called by LogDispatcher.SetArchiveDays for every registered file listener.
        /// </summary>
        public void SetArchiveDays(TimeSpan tsArchiveDays)
        {
            logEntryFileWriter.SetArchiveDays(tsArchiveDays);
        }

        /// <summary>
        /// The dispatcher does not call this, so whoever created the listener must close it.
        /// </summary>
        public void Close()
        {
            logEntryFileWriter.Close();
        }

        public void OnLogMessage(LogEntry entry)
        {
            logEntryFileWriter.LogMessage(entry);
        }

        public void OnLogObject(LogEntry entry, object obj)
        {
            logEntryFileWriter.LogObject(entry, obj);
        }

        public void OnLogException(LogEntry entry, Exception exception)
        {
            logEntryFileWriter.LogException(entry, exception);
        }
    }
}
