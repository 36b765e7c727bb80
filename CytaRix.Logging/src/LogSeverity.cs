namespace CytaRix.Logging
{
    using System;

    /// <summary>
    /// The severity for log entries.
    /// </summary>
    public class LogSeverity
    {
        /// <summary>
        /// Gets the severity list.
        /// </summary>
        public static LogSeverity[] SeverityList
        {
            get
            {
                // A new array on each call, so callers that change it do not change the shared
                // list; it is ordered by rising value.
                return new[]
                    {
                        severityTrace, severityDebug, severityInfo, severityBigInfo, severityWarning, severityError,
                        severityCritical
                    };
            }
        }

        /// <summary>
        /// The values are spaced out so that non-predefined levels, which FromValue accepts, can
        /// sit between them.
        /// </summary>
        private static LogSeverity severityTrace = new LogSeverity(5, "Trace");
        private static LogSeverity severityDebug = new LogSeverity(10, "Debug");
        private static LogSeverity severityInfo = new LogSeverity(20, "Info");
        private static LogSeverity severityBigInfo = new LogSeverity(25, "BigInfo");
        private static LogSeverity severityWarning = new LogSeverity(30, "Warning");
        private static LogSeverity severityError = new LogSeverity(40, "Error");
        private static LogSeverity severityCritical = new LogSeverity(50, "Critical");

        #region Members

        /// <summary>
        /// The value of the severity.
        /// </summary>
        private int iValue;

        /// <summary>
        /// The description of the severity.
        /// </summary>
        private string strDescription;

        #endregion Members

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="LogSeverity" /> class.
        /// </summary>
        private LogSeverity(int iValue, string strDescription)
        {
            this.iValue = iValue;
            this.strDescription = strDescription;
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Gets the Value.
        /// </summary>
        /// <value>The Value.</value>
        public int Value
        {
            get { return iValue; }
        }

        #endregion Properties

        #region Type methods

        /// <see cref="System.Object.ToString" />
        public override string ToString()
        {
            return strDescription;
        }

        /// <summary>
        /// Hashes by value, but Equals is not overridden, so equality is still by reference;
        /// instances made by FromValue with the same number are not equal.
        /// </summary>
        public override int GetHashCode()
        {
            return iValue;
        }

        #endregion Type methods

        #region Predefined

        /// <summary>
        /// Gets the critical severity.
        /// </summary>
        public static LogSeverity Critical
        {
            get { return severityCritical; }
        }

        /// <summary>
        /// Gets the error severity.
        /// </summary>
        public static LogSeverity Error
        {
            get { return severityError; }
        }

        /// <summary>
        /// Gets the warning severity.
        /// </summary>
        public static LogSeverity Warning
        {
            get { return severityWarning; }
        }

        /// <summary>
        /// Gets the BigInfo severity.
        /// </summary>
        public static LogSeverity BigInfo
        {
            get { return severityBigInfo; }
        }

        /// <summary>
        /// Gets the info severity.
        /// </summary>
        public static LogSeverity Info
        {
            get { return severityInfo; }
        }

        /// <summary>
        /// Gets the debug severity.
        /// </summary>
        public static LogSeverity Debug
        {
            get { return severityDebug; }
        }

        /// <summary>
        /// Gets the trace severity.
        /// </summary>
        public static LogSeverity Trace
        {
            get { return severityTrace; }
        }

        #endregion Predefined

        #region Parsing methods

        /// <summary>
        /// Returns the corresponding predefined instance corresponding to the given value or a new instance if not predefined.
        /// </summary>
        /// <param name="iValue">The value.</param>
        /// <returns>LogSeverity corresponding to iValue.</returns>
        public static LogSeverity FromValue(int iValue)
        {
            if (iValue == severityTrace.Value)
            {
                return severityTrace;
            }
            if (iValue == severityDebug.Value)
            {
                return severityDebug;
            }
            if (iValue == severityInfo.Value)
            {
                return severityInfo;
            }
            if (iValue == severityBigInfo.Value)
            {
                return severityBigInfo;
            }
            if (iValue == severityWarning.Value)
            {
                return severityWarning;
            }
            if (iValue == severityError.Value)
            {
                return severityError;
            }
            if (iValue== severityCritical.Value)
            {
                return severityCritical;
            }
            // Unknown values produce a new instance with an empty description on each call, so
            // ToString returns "".
            return new LogSeverity(iValue, ""); // Non default value
        }

        /// <summary>
        /// Returns the corresponding predefined instance corresponding to the given ToString() value or a new instance.
        /// </summary>
        /// <param name="strValue">The value.</param>
        /// <returns>LogSeverity corresponding to strValue.</returns>
        public static LogSeverity FromString(string strValue)
        {
            // The comparison is exact and case-sensitive: "info" does not match "Info".
            if (strValue == severityTrace.strDescription)
            {
                return severityTrace;
            }
            if (strValue == severityDebug.strDescription)
            {
                return severityDebug;
            }
            if (strValue == severityInfo.strDescription)
            {
                return severityInfo;
            }
            if (strValue == severityBigInfo.strDescription)
            {
                return severityBigInfo;
            }
            if (strValue == severityWarning.strDescription)
            {
                return severityWarning;
            }
            if (strValue == severityError.strDescription)
            {
                return severityError;
            }
            if (strValue == severityCritical.strDescription)
            {
                return severityCritical;
            }
            // Unlike FromValue, unknown text gives null, which callers must check.
            return null; // ToString of default name not found.
        }

        #endregion Parsing methods

        #region Comparing operators

        /// <summary>
        /// Only the value is compared; a null on either side throws NullReferenceException.
        /// </summary>
        public static bool operator <=(LogSeverity severity1, LogSeverity severity2)
        {
            return severity1.iValue <= severity2.iValue;
        }

        public static bool operator >=(LogSeverity severity1, LogSeverity severity2)
        {
            return severity1.iValue >= severity2.iValue;
        }

        #endregion Comparing operators
    }
}
