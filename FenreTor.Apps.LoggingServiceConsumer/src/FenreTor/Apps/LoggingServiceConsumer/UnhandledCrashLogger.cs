/*
 * Writes the text of an unhandled exception to LatestCrash.log in the crash folder. The client's
 * crash upload reads *.log files from that folder and deletes each one once it has been sent.
 */
using System;
using System.IO;
using CytaRix.Logging;

namespace FenreTor.Apps.LoggingServiceConsumer
{
    public class UnhandledCrashLogger
    {
        private string filePath;

        public UnhandledCrashLogger(string crashFilesPath)
        {
            if (!String.IsNullOrEmpty(crashFilesPath) && !Directory.Exists(crashFilesPath))
            {
                try
                {
                    Directory.CreateDirectory(crashFilesPath);
                }
                catch { }
            }

            var fileName = "LatestCrash.log";
            filePath = Path.Combine(crashFilesPath, fileName);
        }

        public void LogUnhandledException(Exception exception)
        {
            var crashText = LogUtils.ExceptionToText(exception);

            try
            {
                // Appending gathers several crashes into one file until that file is sent; write
                // errors are swallowed.
                File.AppendAllText(filePath, crashText);
            }
            catch { }
        }
    }
}
