/*
 * Wraps another ILogger and forwards each entry only when every registered filter accepts it. All
 * convenience overloads build a LogEntry and end in one of the three LogEntry-based methods. Those
 * run the filters in the order they were added and then pass the entry to the wrapped logger. An
 * optional debugger break follows a forwarded entry of Error severity or higher.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;

namespace CytaRix.Logging
{
    public class FilteringLogger : ILogger
    {
        /// <summary>
        /// When true, debug builds stop in the debugger after forwarding an entry whose severity
        /// value is at least Error's; it is off by default.
        /// </summary>
        public bool BreakInDebugIsEnabled { get; set; }

        private ILogger loggerBase;
        private List<ILogFilter> logFilters;

        /// <summary>
        /// Passes a null filter array, which the other constructor turns into an empty list, so
        /// every entry is forwarded.
        /// </summary>
        public FilteringLogger(ILogger loggerBase) : this(loggerBase, null)
        {
        }

        public FilteringLogger(ILogger loggerBase, params ILogFilter[] logFilters)
        {
            BreakInDebugIsEnabled = false;

            this.loggerBase = loggerBase;

            if(logFilters != null)
                this.logFilters = new List<ILogFilter>(logFilters);
            else
                this.logFilters = new List<ILogFilter>();
        }

        /// <summary>
        /// A filter added later is consulted after the existing ones and affects only entries
        /// logged after the call.
        /// </summary>
        public void AddFilter(ILogFilter logFilter)
        {
            logFilters.Add(logFilter);
        }

        public void LogMessage(LogSeverity severity, string strMessage)
        {
            LogMessage(new LogEntry(strMessage, severity));
        }

        public void LogObject(LogSeverity severity, string strMessage, object obj)
        {
            LogObject(new LogEntry(strMessage, severity), obj);
        }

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
            // Filter log entry
            foreach (ILogFilter logFilter in logFilters)
            {
                // The first filter that rejects the entry ends the call: later filters are not
                // asked, nothing is forwarded and no break happens. With no filters the loop is
                // skipped.
                if(!logFilter.AllowLogMessage(entry))
                    return;
            }

            loggerBase.LogMessage(entry);
            // Breaking after the wrapped logger returns means the entry is already written when
            // the debugger stops.
            BreakInDebug(entry);
        }

        public void LogObject(LogEntry entry, object obj)
        {
            // Filter log entry
            foreach (ILogFilter logFilter in logFilters)
            {
                // Object entries use AllowLogObject, so a filter can judge the attached object as
                // well as the entry.
                if(!logFilter.AllowLogObject(entry, obj))
                    return;
            }

            loggerBase.LogObject(entry, obj);
            BreakInDebug(entry);
        }

        public void LogException(LogEntry entry, Exception exception)
        {
            // Filter log entry
            foreach (ILogFilter logFilter in logFilters)
            {
                if(!logFilter.AllowLogException(entry, exception))
                    return;
            }

            loggerBase.LogException(entry, exception);
            BreakInDebug(entry);
        }

        /// <summary>
        /// Conditional("DEBUG") drops every call to this method from callers compiled without the
        /// DEBUG symbol, so the flag has no effect there.
        /// </summary>
        [Conditional("DEBUG")]
        private void BreakInDebug(LogEntry entry)
        {
            if(BreakInDebugIsEnabled && entry.Severity.Value >= LogSeverity.Error.Value)
                Debugger.Break();
        }

        public void Trace(string strMessage, params object[] aFormatObjects)
        {
            // The formatted text becomes the message; all the leveled helpers below differ only in
            // the severity they attach.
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
