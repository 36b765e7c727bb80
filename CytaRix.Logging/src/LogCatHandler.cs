/*
 * Runs the logcat command through the Java runtime and returns its output as one string. The
 * requested level becomes a one-letter logcat priority that filters every tag, and the timestamp
 * limits output to entries from that time onward. Any failure, or a level outside the enum, gives
 * null instead of text.
 */
using System;
using Java.IO;
using Java.Lang;
using System.Text;

namespace CytaRix.Logging
{
    public class LogCatHandler
    {
        public enum LogLevel
        {
            Verbose,
            Debug,
            Info,
            Warning,
            Error,
            Fatal,
            Silent
        }

        /// <summary>
        /// Reads the logcat from the system
        /// </summary>
        /// <param name="readFrom">The time to read the log from.</param>
        /// <param name="logLevel">The minimum log level to read.</param>
        /// <returns>The logcat output, or null if it could not be read</returns>
        public static string ReadLogcat(DateTime readFrom, LogLevel logLevel = LogLevel.Info)
        {
            try
            {
                string cmdLineLogLevel;
                // Each level maps to its logcat priority letter, e.g. Warning becomes "W". An
                // undefined value cast to LogLevel falls to default and returns null without
                // starting a process.
                switch (logLevel)
                {
                    case LogLevel.Verbose:
                        cmdLineLogLevel = "V";
                        break;
                    case LogLevel.Debug:
                        cmdLineLogLevel = "D";
                        break;
                    case LogLevel.Info:
                        cmdLineLogLevel = "I";
                        break;
                    case LogLevel.Warning:
                        cmdLineLogLevel = "W";
                        break;
                    case LogLevel.Error:
                        cmdLineLogLevel = "E";
                        break;
                    case LogLevel.Fatal:
                        cmdLineLogLevel = "F";
                        break;
                    case LogLevel.Silent:
                        cmdLineLogLevel = "S";
                        break;
                    default:
                        return null;
                }
                Runtime r = Runtime.GetRuntime();
                // "-d" makes logcat dump the buffer and exit, so the read loop below can end. "*:"
                // plus the letter applies that minimum priority to all tags, e.g. "*:W". The time
                // carries month and day but no year.
                Java.Lang.Process p = r.Exec(new string[] { "logcat", "-d", "-t", readFrom.ToString("MM-dd HH:mm:ss.fff"), "*:" + cmdLineLogLevel});
                InputStreamReader ir = new InputStreamReader(p.InputStream);
                BufferedReader br = new BufferedReader(ir);
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                string line;
                // ReadLine returns null once the process output ends, and each line is kept with a
                // line break.
                while ((line = br.ReadLine()) != null)
                {
                    sb.AppendLine(line);
                }

                var result = sb.ToString();

                br.Close();
                ir.Close();
                p.Destroy();

                return result;
            }
            catch
            {
                // Any exception, including failure to start the process or to read its output, is
                // reported to the caller as null.
                return null;
            }
        }
    }
}
