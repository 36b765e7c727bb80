/*
 * Fans each log entry out to any number of registered listeners, each with its own severity rule
 * and optional message decorator. Listeners are kept in a dictionary, and registration,
 * archive-day changes and every notification all lock that same dictionary, so deliveries are
 * serialized across threads. Each listener that passes ShouldNotify gets its own decorated copy of
 * the entry. An exception thrown by a listener call is swallowed, so the remaining listeners still
 * receive the entry. After delivery an optional debugger break runs for Error-level entries.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace CytaRix.Logging
{
    public class LogDispatcher : ILogger
    {
        /// <summary>
        /// Same switch as in the other loggers: debug builds break after delivering an entry whose
        /// severity value is at least Error's.
        /// </summary>
        public bool BreakInDebugIsEnabled { get; set; }

        /// <summary>
        /// Keyed by listener, so a listener is registered at most once and carries one preferences
        /// object.
        /// </summary>
        private Dictionary<ILogDispatcherListener, LogDispatcherListenerPreferences> listeners;

        public LogDispatcher()
        {
            BreakInDebugIsEnabled = false;

            listeners = new Dictionary<ILogDispatcherListener, LogDispatcherListenerPreferences>();
        }

        /// <summary>
        /// Only file listeners accept archive days, and other listener types are skipped. This loop
        /// takes the lock that AddListener and RemoveListener use.
        /// </summary>
        public void SetArchiveDays(TimeSpan tsArchiveDays)
        {
            lock(listeners)
            {
                foreach (ILogDispatcherListener listener in listeners.Keys)
                {
                    LogFileLogDispatcherListener fileListener = listener as LogFileLogDispatcherListener;
                    if(fileListener != null)
                        fileListener.SetArchiveDays(tsArchiveDays);
                }
            }
        }

        public void AddListener(ILogDispatcherListener listener, LogDispatcherListenerPreferences preferences)
        {
            lock(listeners)
            {
                // The indexer replaces the preferences of a listener already present instead of
                // adding a second registration.
                listeners[listener] = preferences;
            }
        }

        public void RemoveListener(ILogDispatcherListener listener)
        {
            lock(listeners)
            {
                // Removing an unknown listener does nothing; the listener is not closed here, so
                // its owner must close it.
                listeners.Remove(listener);
            }
        }

        private bool ShouldNotify(LogEntry entry, LogDispatcherListenerPreferences preferences)
        {
            // Example: with SeverityLevel Warning and OnlySpecifiedSeverity set, only Warning
            // entries pass; without it, any entry that the >= operator defined on LogSeverity
            // ranks at or above Warning passes.
            if(preferences.OnlySpecifiedSeverity)
                return preferences.SeverityLevel == entry.Severity;
            else
                return entry.Severity >= preferences.SeverityLevel;
        }

        private LogEntry CreateCustomizedLogEntry(LogEntry entry, LogDispatcherListenerPreferences preferences)
        {
            // Decorate returns a new entry, so one listener's decorator never alters the message
            // that another listener or the caller sees.
            if(preferences.MessageDecorator != null)
                return entry.Decorate(preferences.MessageDecorator);

            return entry;
        }

        private void NotifyOnLogMessage(LogEntry entry)
        {
            // The lock is held while listeners run, so a slow listener delays every other logging
            // thread until it returns.
            lock(listeners)
            {
                foreach(KeyValuePair<ILogDispatcherListener, LogDispatcherListenerPreferences> pair in listeners)
                {
                    LogDispatcherListenerPreferences listenerPrefs = pair.Value;

                    if(ShouldNotify(entry, listenerPrefs))
                    {
                        // Built inside the loop because each listener may have a different
                        // decorator.
                        LogEntry newEntry = CreateCustomizedLogEntry(entry, listenerPrefs);

                        ILogDispatcherListener listener = pair.Key;
                        // Only the listener call is inside the try; a failing listener is skipped
                        // silently and the loop continues with the next one.
                        try
                        {
                            listener.OnLogMessage(newEntry);
                        }
                        catch(Exception)
                        {
                        }
                    }
                }
            }
        }

        private void NotifyOnLogObject(LogEntry entry, object obj)
        {
            lock(listeners)
            {
                foreach(KeyValuePair<ILogDispatcherListener, LogDispatcherListenerPreferences> pair in listeners)
                {
                    LogDispatcherListenerPreferences listenerPrefs = pair.Value;

                    // Object entries follow the same severity and decoration rules, and the same
                    // object reference is passed to every chosen listener.
                    if(ShouldNotify(entry, listenerPrefs))
                    {
                        LogEntry newEntry = CreateCustomizedLogEntry(entry, listenerPrefs);

                        ILogDispatcherListener listener = pair.Key;
                        try
                        {
                            listener.OnLogObject(newEntry, obj);
                        }
                        catch(Exception)
                        {
                        }
                    }
                }
            }
        }

        private void NotifyOnLogException(LogEntry entry, Exception exception)
        {
            lock(listeners)
            {
                foreach(KeyValuePair<ILogDispatcherListener, LogDispatcherListenerPreferences> pair in listeners)
                {
                    LogDispatcherListenerPreferences listenerPrefs = pair.Value;

                    // Exception entries follow the same rules, and every chosen listener receives
                    // the same exception instance.
                    if(ShouldNotify(entry, listenerPrefs))
                    {
                        LogEntry newEntry = CreateCustomizedLogEntry(entry, listenerPrefs);

                        ILogDispatcherListener listener = pair.Key;
                        try
                        {
                            listener.OnLogException(newEntry, exception);
                        }
                        catch(Exception)
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Calls are compiled out of callers built without DEBUG; in debug builds this runs once
        /// per logged entry, after all listeners were notified.
        /// </summary>
        [Conditional("DEBUG")]
        private void BreakInDebug(LogEntry entry)
        {
            if(BreakInDebugIsEnabled && entry.Severity.Value >= LogSeverity.Error.Value)
                Debugger.Break();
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
        /// Overloads without a severity log the exception as Error with an empty message.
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
            NotifyOnLogMessage(entry);
            // Breaking happens even when no listener accepted the entry, because it depends only
            // on the flag and the severity.
            BreakInDebug(entry);
        }

        public void LogObject(LogEntry entry, object obj)
        {
            NotifyOnLogObject(entry, obj);
            BreakInDebug(entry);
        }

        public void LogException(LogEntry entry, Exception exception)
        {
            NotifyOnLogException(entry, exception);
            BreakInDebug(entry);
        }

        public void Trace(string strMessage, params object[] aFormatObjects)
        {
            // Leveled helpers format the text with LogUtils.TryFormatText and then dispatch it as
            // a message entry of the matching severity.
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
