using System;
using System.Text;

namespace CytaRix.Logging
{
    /// <summary>
    /// Helper methods when logging events.
    /// </summary>
    public class LogUtils
    {
        #region Public methods

        /// <summary>
        /// Renders an exception and its inner exceptions to a string.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <returns>The string.</returns>
        public static string ExceptionToText(Exception exception)
        {
            StringBuilder strb = new StringBuilder();
            // The first level has an empty prefix and is labelled "Exception:"; each inner level
            // adds one space.
            ExceptionToText(exception, "", ref strb);
            return strb.ToString();
        }

        /// <summary>
        /// Tries to format the string by calling string.Format, if an exception happens then the
        /// unformatted string is returned.
        /// </summary>
        /// <param name="strMessage">The message.</param>
        /// <param name="aFormatObjects">Objects to format.</param>
        /// <returns>The formatted string or the plain string if formatting failed.</returns>
        public static string TryFormatText(string strMessage, params object[] aFormatObjects)
        {
            // This throws an exception if the number of aFormattingObjects differ from the number of {} in the input string.
            string strLogMsg = strMessage;
            try
            {
                strLogMsg = String.Format(strMessage, aFormatObjects);
            }
            catch (Exception)
            {
            }
            return strLogMsg;
        }

        /// <summary>
        /// Renders an exception and its inner exceptions to a string.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="separator">The separator string to use between messages.</param>
        /// <returns>The string.</returns>
        public static string ExceptionMessagesToText(Exception exception, string separator)
        {
            // The innermost message comes last, and empty messages are skipped so no separator is
            // doubled, for example "Outer; Inner" with separator "; ".
            string strMessage = ((exception.InnerException != null) ? ExceptionMessagesToText(exception.InnerException, separator) : "");

            if (strMessage == "")
            {
                return exception.Message;
            }
            if (exception.Message == "")
            {
                return strMessage;
            }
            return exception.Message + separator + strMessage;
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Renders an exception and its inner exceptions to a StringBuilder.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="strPrefix">The prefix string.</param>
        /// <param name="strb">The StringBuilder.</param>
        private static void ExceptionToText(Exception exception, string strPrefix, ref StringBuilder strb)
        {
            strb.Append(strPrefix);
            strb.Append((strPrefix == "") ? "Exception: " : "Inner exception: ");
            strb.AppendLine(exception.Message);
            if (exception.StackTrace != null)
            {
                strb.Append(strPrefix);
                // Each stack trace line gets the prefix so inner exceptions stay indented.
                strb.AppendLine(exception.StackTrace.Replace(Environment.NewLine, Environment.NewLine + strPrefix));
            }
            if (exception.InnerException != null)
            {
                ExceptionToText(exception.InnerException, strPrefix + " ", ref strb);
            }
        }

        #endregion Private methods
    }
}
