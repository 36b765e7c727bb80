/*
 * Holds one log record: the message, severity, an optional event id, and the creation time and
 * thread captured at construction. Properties have private setters, so the only change after
 * construction goes through Decorate, which returns a changed copy.
 */
using System;
using System.Threading;

namespace CytaRix.Logging
{
    public class LogEntry
    {
        public LogEntry(string strMessage, LogSeverity severity, int? iEventId)
        {
            TimeCreated = DateTime.Now;

            Message     = strMessage;
            Severity    = severity;

            EventId = iEventId;

            // Gives the managed thread id, plus the name in parentheses when it is set and not
            // empty, e.g. "7 (Worker)" or just "7".
            ThreadInfo = string.Format("{0}{1}",
                Thread.CurrentThread.ManagedThreadId,
                (Thread.CurrentThread.Name != null && Thread.CurrentThread.Name != "" ? " (" + Thread.CurrentThread.Name + ")" : ""));
        }

        public LogEntry(string strMessage, LogSeverity severity) : this(strMessage, severity, null)
        {
        }

        /// <summary>
        /// Copies the captured time and thread instead of reading them again, so a copy made on
        /// another thread still reports the original's values.
        /// </summary>
        public LogEntry(LogEntry entry)
        {
            TimeCreated = entry.TimeCreated;

            Message     = entry.Message;
            Severity    = entry.Severity;

            EventId = entry.EventId;

            ThreadInfo = entry.ThreadInfo;
        }

        public DateTime TimeCreated
        { 
            get; 
            private set;
        }

        public string Message
        {
            get;
            private set;
        }

        public LogSeverity Severity
        {
            get;
            private set;
        }

        public string ThreadInfo
        {
            get;
            private set;
        }

        public int? EventId
        {
            get;
            private set;
        }

        public LogEntry Decorate(ILogMessageDecorator decorator)
        {
            LogEntry newEntry = new LogEntry(this);
            newEntry.Message = decorator.Decorate(this.Message);

            return newEntry;
        }
    }
}
