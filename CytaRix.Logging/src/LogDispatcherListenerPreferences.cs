/*
 * Immutable per-listener settings that LogDispatcher reads to decide whether a listener gets an
 * entry and how its message is decorated.
 */
namespace CytaRix.Logging
{
    public class LogDispatcherListenerPreferences
    {
        private LogSeverity severityLevel;
        /// <summary>
        /// When true the listener receives only entries of exactly severityLevel; when false, it
        /// receives entries at or above that level.
        /// </summary>
        private bool        bOnlySpecifiedSeverity;
        /// <summary>
        /// Null means entries reach the listener undecorated.
        /// </summary>
        private ILogMessageDecorator messageDecorator;

        public LogDispatcherListenerPreferences(LogSeverity severityLevel, bool bOnlySpecifiedSeverity, ILogMessageDecorator messageDecorator)
        {
            this.severityLevel          = severityLevel;
            this.bOnlySpecifiedSeverity = bOnlySpecifiedSeverity;
            this.messageDecorator       = messageDecorator;
        }

        /// <summary>
        /// The shorthand constructors default to the threshold rule (false) and no decorator.
        /// </summary>
        public LogDispatcherListenerPreferences(LogSeverity severityLevel) : this(severityLevel, false, null)
        {
        }

        public LogDispatcherListenerPreferences(LogSeverity severityLevel, bool bOnlySpecifiedSeverity) : this(severityLevel, bOnlySpecifiedSeverity, null)
        {
        }

        public LogDispatcherListenerPreferences(LogSeverity severityLevel, ILogMessageDecorator messageDecorator) : this(severityLevel, false, messageDecorator)
        {
        }

        public LogSeverity SeverityLevel
        {
            get { return severityLevel; }
        }

        public bool OnlySpecifiedSeverity
        {
            get { return bOnlySpecifiedSeverity; }
        }

        public ILogMessageDecorator MessageDecorator
        {
            get { return messageDecorator; }
        }
    }
}
