using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace CytaRix.Logging
{
    /// <summary>
    /// Access point for receiving ILogger instances.
    /// </summary>
    public static class LoggerManager
    {
        #region Properties
        
        /// <summary>
        /// Gets or sets the factory.
        /// </summary>
        /// <value>The factory.</value>
        public static ILoggerFactory Factory { get; set; }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Returns a logger for the requested class determining the name from the calling method.
        /// </summary>
        /// <returns>Logger.</returns>
        public static ILogger GetCurrentClassLogger()
        {
            // GetCallerClassFullName skips this method and itself, which is why the call has to be
            // made directly from here.
            return GetLogger(GetCallerClassFullName());
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Gets the full type name of the calling class.
        /// </summary>
        /// <returns>The full type name of the calling class.</returns>
        private static string GetCallerClassFullName()
        {
            Type callerType;
            string strFullClassName;
            // Frame 0 is GetCallerClassFullName and frame 1 is GetCurrentClassLogger, so the
            // search starts at frame 2, the caller.
            int iFrameToCheck = 2;
            do
            {
                StackFrame sf = new StackFrame(iFrameToCheck, false);
                System.Reflection.MethodBase mb = sf.GetMethod();
                callerType = mb.DeclaringType;
                // Methods with no declaring type, such as dynamic methods, report the method name
                // instead.
                if (callerType == null)
                {
                    strFullClassName = mb.Name;
                    break;
                }
                iFrameToCheck++;
                strFullClassName = callerType.FullName;
            } while (callerType.Module.Name.Equals("mscorlib.dll", StringComparison.OrdinalIgnoreCase));
            return strFullClassName;
        }

        #endregion Private Methods

        #region Factory methods

        /// <see cref="CytaRix.Logging.ILoggerFactory.GetLogger" />
        public static ILogger GetLogger(string loggerName)
        {
            var factory = Factory;
            // With no factory set, logging is silently discarded instead of throwing.
            return factory != null ? factory.GetLogger(loggerName) : NullLogger.Instance;
        }

        #endregion Factory methods
    }

}
