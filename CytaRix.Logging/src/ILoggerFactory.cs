namespace CytaRix.Logging
{
    /// <summary>
    /// Factory for getting ILogger instances. This is useful if you want to
    /// differentiate ILogger instances e.g. per class. Method <see cref="LoggerManager.GetCurrentClassLogger" />.
    /// 
    /// See <see cref="LoggerFactory" /> for a simple implementation that always returns the same instance of ILogger.
    /// </summary>
    public interface ILoggerFactory
    {
        /// <summary>
        /// Gets an ILogger based on the name.
        /// </summary>
        /// <param name="loggerName">Name of the logger.</param>
        /// <returns>An ILogger.</returns>
        ILogger GetLogger(string loggerName);
    }

}
