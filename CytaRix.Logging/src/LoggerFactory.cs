using System;

namespace CytaRix.Logging
{
    /// <summary>
    /// Simple factory that always returns the same default logger, its meant to be used if everything
    /// should always be logged to the same instance of ILogger. 
    /// </summary>
    public class LoggerFactory : ILoggerFactory
    {
        #region Properties
        
        /// <summary>
        /// Gets the default logger.
        /// </summary>
        /// <value>The default logger.</value>
        public ILogger DefaultLogger { get; private set; }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="LoggerFactory" /> class.
        /// </summary>
        /// <param name="defaultLogger">Returned for each call to <see cref="GetLogger" />.</param>
        public LoggerFactory(ILogger defaultLogger)
        {
            // A null logger is refused here; NullLogger.Instance is the way to turn logging off.
            if (defaultLogger == null)
            {
                throw new ArgumentNullException("defaultLogger",
                    "\"defaultLogger\" cannot be null. Create a LoggerFactory with NullLogger.Instance as default logger if no logging is desired.");
            }
            this.DefaultLogger = defaultLogger;
        }

        #endregion Constructor

        #region ILoggerFactory Members

        /// <see cref="CytaRix.Logging.ILoggerFactory.GetLogger" />
        public ILogger GetLogger(string loggerName)
        {
            // The logger name is ignored; every caller gets the same instance.
            return DefaultLogger;
        }

        #endregion ILoggerFactory Members
    }
}
