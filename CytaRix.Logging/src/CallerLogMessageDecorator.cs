/*
 * Prefixes log messages with the first stack frame that does not belong to a logging type, so each
 * message names the code that called the logger. The ignore list built in the constructor removes
 * the decorator, the log entry and every logger from that search.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace CytaRix.Logging
{
    public class CallerLogMessageDecorator : ILogMessageDecorator
    {
        private  List<Type> TypesToIgnore { get; set; }

        public CallerLogMessageDecorator() : this(new List<Type>()) { }

        public CallerLogMessageDecorator(List<Type> extraTypesToIgnore)
        {
            TypesToIgnore = new List<Type>();

            // Matching uses IsAssignableFrom, so a listed type also hides its subclasses and
            // implementers, and duplicates are harmless.
            TypesToIgnore.AddRange(extraTypesToIgnore);

            TypesToIgnore.Add(typeof(ILogger));
            TypesToIgnore.Add(typeof(ILogMessageDecorator));
            TypesToIgnore.Add(typeof(LogEntry));
        }

        public string Decorate(string message)
        {
            return ExecutingMethodPath + ": " + message;
        }

        private string ExecutingMethodPath
        {
            get
            {
                // Frames run innermost first, so once the logging frames are skipped the first
                // remaining frame is the caller; if every frame is skipped the result is
                // "Unknown".
                string strCallerMethodPath = new StackTrace()
                    .GetFrames()                       // get method calls (frames)
                    .Where(frame => !TypesToIgnore.Any(type => type.IsAssignableFrom(frame.GetMethod().DeclaringType)))

                    .Select(frame => GetTypeAndMethod(frame.GetMethod()) + GetLineAndColumnNumberIfAny(frame) )
                    
                    .FirstOrDefault();

                if(strCallerMethodPath != null)
                    return strCallerMethodPath;

                return "Unknown";
            }
        }

        private string GetTypeAndMethod(MethodBase method)
        {
            return method.DeclaringType?.FullName + "." + method.Name;
        }

        private string GetLineAndColumnNumberIfAny(StackFrame frame)
        {
            string strLineAndColumn = "";
            if(frame.GetFileColumnNumber() > 0 && frame.GetFileLineNumber() > 0)
                strLineAndColumn = string.Format(" ({0},{1})", frame.GetFileLineNumber(), frame.GetFileColumnNumber());

            return strLineAndColumn;
        }
    }
}
