/*
 * Turns log entries into blocks of text lines and hands each block to a LogFileWriter in a single
 * WriteLines call. Message, object and exception entries all end in WriteLogEntry.
 */
using System;
using System.Collections.Generic;

namespace CytaRix.Logging
{
    internal class LogEntryFileWriter
    {
        private LogFileWriter logFileWriter;

        public LogEntryFileWriter(string strDirectory, string strFileNamePrefix, string strFileNameSuffix, bool bCreateNewFileForEachDay, int iDaysToKeepLogFiles = 14)
        {
            logFileWriter = new LogFileWriter(strDirectory, strFileNamePrefix, strFileNameSuffix, bCreateNewFileForEachDay, iDaysToKeepLogFiles);
        }

        private void WriteLogEntry(LogEntry logEntry, object obj)
        {
            List<string> lines = new List<string>();

            // The header line holds an invariant-culture timestamp to the millisecond, the
            // severity text and the thread info.
            lines.Add(string.Format("[{0}] [{1}] [Thread: {2}]", 
                logEntry.TimeCreated.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture),
                logEntry.Severity.ToString(),
                logEntry.ThreadInfo));

            // An empty message adds no line; an attached object adds its ToString text, and the
            // final blank line separates entries in the file.
            if(logEntry.Message != "")
                lines.Add(logEntry.Message);

            if(obj != null)
                lines.Add(obj.ToString());

            lines.Add("");

            logFileWriter.WriteLines(lines.ToArray());
        }

        public void Close()
        {
            logFileWriter.Close();
        }

        public void LogMessage(LogEntry logEntry)
        {
            WriteLogEntry(logEntry, null);
        }

        public void LogObject(LogEntry logEntry, object obj)
        {
            WriteLogEntry(logEntry, obj);
        }

        public void LogException(LogEntry logEntry, Exception exception)
        {
            // The exception is converted to text first and then written like an attached object.
            WriteLogEntry(logEntry, LogUtils.ExceptionToText(exception));
        }

        internal void SetArchiveDays(TimeSpan tsArchiveDays)
        {
            logFileWriter.SetArchiveDays(tsArchiveDays);
        }
    }
}
