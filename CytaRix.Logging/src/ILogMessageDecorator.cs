namespace CytaRix.Logging
{
    /// <summary>
    /// Interface for decorating log message e.g. adding date-time and prefix of result.
    /// </summary>
    public interface ILogMessageDecorator
    {
        /// <summary>
        /// Decorates a log message.
        /// </summary>
        /// <param name="strMessage">Message.</param>
        /// <returns>Decorated message.</returns>
        string Decorate(string strMessage);
    }
}
