/*
 * Runs a background thread that periodically prunes log files in one directory, either by age or
 * by count. Every CheckInterval milliseconds it lists the top-level files that match the prefix
 * and extension. It then deletes those last written before now minus the age limit or, when no age
 * limit is set, the oldest files beyond the allowed count. StartMonitorLogFiles creates the
 * thread, StopMonitorLogFiles signals the event it waits on, and deletion results are reported
 * through Logger.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;

namespace CytaRix.Logging
{
    public class LogFilesMonitor
    {
        /// <summary>
        /// Milliseconds between checks; the first check happens one interval after the thread
        /// starts.
        /// </summary>
        private int  iCheckInterval = 5 * 1000;

        private int     iAllowedNumberOfLogFiles;
        /// <summary>
        /// A positive age selects age mode; zero selects count mode, which uses
        /// iAllowedNumberOfLogFiles.
        /// </summary>
        private TimeSpan  tsDeleteLogFileAge;

        private string   strLogFilePreFix;
        private string   strLogFilePostFix;
        private string   strLogFileDirectory;

        private ILogger logger = NullLogger.Instance;

        private Thread                 threadMonitor;
        private ManualResetEvent       mreStopMonitor;
        private IComparer<FileInfo>    comparerFileLastWriteTime;

        public LogFilesMonitor(int allowedNumberOfLogFiles, string logFilePrefix, string logFilePostFix, string logFileDirectory)
        {
            iAllowedNumberOfLogFiles = allowedNumberOfLogFiles;
            tsDeleteLogFileAge = new TimeSpan(0);

            this.strLogFilePreFix    = logFilePrefix;
            this.strLogFilePostFix   = logFilePostFix;
            this.strLogFileDirectory = logFileDirectory;

            comparerFileLastWriteTime = new FileInfoLastModifiedComparer();
        }

        /// <summary>
        /// Sets the allowed count to 0, so if the age is later set to zero the count rule deletes
        /// every matching file.
        /// </summary>
        public LogFilesMonitor(TimeSpan tsDeleteLogFileAge, string logFilePrefix, string logFilePostFix, string logFileDirectory)
        {
            iAllowedNumberOfLogFiles = 0;
            this.tsDeleteLogFileAge = tsDeleteLogFileAge;

            this.strLogFilePreFix    = logFilePrefix;
            this.strLogFilePostFix   = logFilePostFix;
            this.strLogFileDirectory = logFileDirectory;

            comparerFileLastWriteTime = new FileInfoLastModifiedComparer();
        }

        public void SetDeleteLogFileAge(TimeSpan tsDeleteLogFileAge)
        {
            this.tsDeleteLogFileAge = tsDeleteLogFileAge;
        }

        /// <summary>
        /// Starts the log files monitor thread.
        /// This methods creates and starts the thread.
        /// If the thread is already running it will be stopped and a new thread will be started.
        /// </summary>
        public void StartMonitorLogFiles()
        {
            if(threadMonitor != null && mreStopMonitor != null)
            {
                mreStopMonitor.Set();
            }

            // A fresh event is created so the new thread does not see the signal just sent to the
            // old one.
            mreStopMonitor = new ManualResetEvent(false);

            threadMonitor = new Thread(StartMonitorThread);
            // Background, so the thread does not keep the process alive.
            threadMonitor.IsBackground = true;
            threadMonitor.Name = "LogFilesMonitor.StartMonitorThread";
            threadMonitor.Start();
        }

        /// <summary>
        /// Stops the monitor thread if the thread is running
        /// </summary>
        public void StopMonitorLogFiles()
        {
            // Before the first start there is no event and the call does nothing.
            if(mreStopMonitor != null)
            {
                mreStopMonitor.Set();
            }
        }

        private void StartMonitorThread()
        {
            try
            {
                // WaitOne returns true once the stop event is set, which ends the loop; otherwise
                // it times out and a check runs.
                while(!mreStopMonitor.WaitOne(iCheckInterval, false))
                {
                    if(Directory.Exists(strLogFileDirectory))
                    {
                        // Example: prefix "app" and postfix "log" give the pattern "app*.log", so
                        // the postfix is given without its dot.
                        string[] strLogFilenames = Directory.GetFiles(strLogFileDirectory, strLogFilePreFix + "*." + strLogFilePostFix, SearchOption.TopDirectoryOnly);

                        FileInfo[] logFileFileInfos = ConvertToFileInfo(strLogFilenames);

                        if(tsDeleteLogFileAge.Ticks > 0)
                        {
                            //
                            // Delete log file if log file age is older than the specified filter age
                            //

                            DateTime dateNow = DateTime.Now;
                            DateTime deleteLogFileDateMin = dateNow - tsDeleteLogFileAge;

                            for(int i=0; i<logFileFileInfos.Length; i++)
                            {
                                if(logFileFileInfos[i].LastWriteTime < deleteLogFileDateMin)
                                {
                                    DeleteLogFile(logFileFileInfos[i]);
                                }
                            }
                        }
                        else
                        {
                            //
                            // Delete log files if to many logfiles exists
                            //

                            int iMaxAllowedLogFiles = iAllowedNumberOfLogFiles;

                            // Example: 10 matching files with 7 allowed gives 3 to delete; with 5
                            // files the result is clamped to 0.
                            int iToDelete = Math.Max(0, strLogFilenames.Length - iMaxAllowedLogFiles);

                            if(iToDelete > 0)
                            {
                                // Sort the files by date. Remove oldest files.
                                Array.Sort(logFileFileInfos, comparerFileLastWriteTime);

                                // The comparer sorts oldest first, so the first iToDelete entries
                                // are the oldest files.
                                for(int i = 0; i < iToDelete; i++)
                                {
                                    DeleteLogFile(logFileFileInfos[i]);
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                //
                // If an error occurred, restart the monitor thread 
                //

                StartMonitorLogFiles();
            }
        }

        /// <summary>
        /// Failures are logged at error level and do not stop the loop, so the file is considered
        /// again on the next check.
        /// </summary>
        private void DeleteLogFile(FileInfo fileInfo)
        {
            try
            {
                File.Delete(fileInfo.FullName);
                logger.LogMessage(LogSeverity.Debug, "Removed old logfile: " + fileInfo.Name);
            }
            catch(Exception exception)
            {
                Logger.Error("Could not remove old logfile: " + fileInfo.Name + ", Error: " + exception);
            }
        }

        /// <summary>
        /// Keeps the order of the names, with one FileInfo for each.
        /// </summary>
        private FileInfo[] ConvertToFileInfo(string[] fileNames)
        {
            FileInfo[] fileInfos = new FileInfo[fileNames.Length];

            int i = 0;
            foreach(string strFilename in fileNames)
            {
                fileInfos[i] = new FileInfo(strFilename);
                i++;
            }

            return fileInfos;
        }

        /// <summary>
        /// A new value takes effect at the next wait of the running loop.
        /// </summary>
        public int CheckInterval
        {
            get { return iCheckInterval; }
            set { iCheckInterval = value; }
        }

        public ILogger Logger
        {
            get { return logger; }
            set { logger = value; }
        }
    }

    /// <summary>
    /// Orders files by LastWriteTime ascending, oldest first; equal times compare as 0.
    /// </summary>
    public class FileInfoLastModifiedComparer : IComparer<FileInfo>
    {
        public int Compare(FileInfo x, FileInfo y)
        {
            return DateTime.Compare(x.LastWriteTime, y.LastWriteTime);
        }
    }
}
