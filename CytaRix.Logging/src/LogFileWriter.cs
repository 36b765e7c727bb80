using System;
using System.Globalization;
using System.IO;

namespace CytaRix.Logging
{
    /// <summary>
    /// Used for writing to a log file with syncronized access.
    /// </summary>
    internal class LogFileWriter
    {
        #region Members

        /// <summary>
        /// The log file extension.
        /// </summary>
        private const string LOG_FILE_EXTENSION = "log";

        /// <summary>
        /// The stream writer.
        /// </summary>
        private StreamWriter streamWriter;

        /// <summary>
        /// The directory.
        /// </summary>
        private string strDirectory;

        /// <summary>
        /// The file name prefix.
        /// </summary>
        private string strFileNamePrefix;

        /// <summary>
        /// The file name suffix.
        /// </summary>
        private string strFileNameSuffix;

        /// <summary>
        /// The current file date.
        /// </summary>
        private DateTime dtCurrentFileDate;

        /// <summary>
        /// If to create a new file for each day.
        /// </summary>
        private bool bCreateNewFileForEachDay;

        /// <summary>
        /// The LogFilesMonitor
        /// </summary>
        private LogFilesMonitor logFilesMonitor;

        /// <summary>
        /// The write lock object, for synchroising writes.
        /// </summary>
        private object objWriteLock;

        #endregion Members

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="LogFileWriter" /> class.
        /// </summary>
        /// <param name="strDirectory">The directory.</param>
        /// <param name="strFileNamePrefix">The file name prefix.</param>
        /// <param name="strFileNameSuffix">The file name suffix.</param>
        /// <param name="bCreateNewFileForEachDay">
        /// If to create a new file for each day.
        /// </param>
        /// <param name="iDaysToKeepLogFiles">
        /// Log files older than this many days are deleted, values below 1 use the default of 14 days.
        /// </param>
        public LogFileWriter(string strDirectory, string strFileNamePrefix, string strFileNameSuffix,
            bool bCreateNewFileForEachDay, int iDaysToKeepLogFiles=14)
        {
            // The writer starts closed; OpenFile at the end of the constructor sets it, and a
            // failed open leaves it null so each write retries.
            this.streamWriter = null;
            this.strDirectory = strDirectory;
            this.strFileNamePrefix = strFileNamePrefix;
            this.strFileNameSuffix = strFileNameSuffix;
            this.bCreateNewFileForEachDay = bCreateNewFileForEachDay;

            // Creates the directory before the monitor and the first open, which both need it to
            // exist; an existing directory is left as it is.
            Directory.CreateDirectory(strDirectory);

            // Zero or negative retention would delete every file at once, so such values fall back
            // to 14 days.
            if (iDaysToKeepLogFiles < 1)
            {
                iDaysToKeepLogFiles = 14; // Default
            }
            // The monitor is given the prefix and extension but not the suffix, so writers sharing
            // a prefix in one directory share the same cleanup rule.
            this.logFilesMonitor = new LogFilesMonitor(new TimeSpan(iDaysToKeepLogFiles, 0, 0, 0),
                strFileNamePrefix, LOG_FILE_EXTENSION, strDirectory);
            // Checks for old files once a minute (60000 ms).
            this.logFilesMonitor.CheckInterval = 60000;
            this.logFilesMonitor.StartMonitorLogFiles();

            // The lock object is created before OpenFile so it exists before any method can use
            // it.
            this.objWriteLock = new object();
            OpenFile();
        }

        #endregion Constructor

        #region Public methods

        /// <summary>
        /// Changes the retention age while running; as in the constructor, a zero or negative age
        /// falls back to 14 days.
        /// </summary>
        public void SetArchiveDays(TimeSpan tsArchiveDays)
        {
            if (tsArchiveDays <= TimeSpan.Zero)
            {
                tsArchiveDays = new TimeSpan(14, 0, 0, 0); // Default
            }
            this.logFilesMonitor.SetDeleteLogFileAge(tsArchiveDays);
        }

        /// <summary>
        /// Closes the log file writer, needs to be done before deletion.
        /// </summary>
        public void Close()
        {
            // Taken under the write lock so a close cannot run in the middle of a write.
            lock (this.objWriteLock)
            {
                this.logFilesMonitor.StopMonitorLogFiles();
                CloseFile();
            }
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Opens the log file.
        /// </summary>
        /// <returns>If the operation was successfull.</returns>
        private bool OpenFile()
        {
            // The date is taken when the file opens and later compared against the clock to decide
            // when to roll over.
            dtCurrentFileDate = DateTime.Now;
            // With prefix "app" and no suffix, a file opened on 5 March 2024 is
            // "app2024-03-05.log"; the invariant culture keeps the digits fixed.
            string strFilePath = Path.Combine(strDirectory,
                String.Format("{0}{1}{2}.{3}", 
                strFileNamePrefix, dtCurrentFileDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), strFileNameSuffix, LOG_FILE_EXTENSION));
            try
            {
                // Append mode continues an existing file for the same day, and FileShare.Read lets
                // other readers open it while it is being written.
                streamWriter = new StreamWriter(
                    new FileStream(strFilePath, FileMode.Append, FileAccess.Write, FileShare.Read));
                return true;
            }
            catch (Exception)
            {
                // A null writer marks the file as closed, so the next write tries to open it
                // again.
                streamWriter = null;
                return false;
            }
        }

        /// <summary>
        /// Closes the log file.
        /// </summary>
        private void CloseFile()
        {
            if (streamWriter != null)
            {
                try
                {
                    // Errors during close are ignored because the writer is dropped either way.
                    streamWriter.Close();
                }
                catch { }
                streamWriter = null;
            }
        }

        /// <summary>
        /// Verifies that the file is open and its date is the current date if
        /// bCreateNewFileForEachDay is true, else it closes the file and opens a new one.
        /// </summary>
        /// <returns>If file is open.</returns>
        private bool VerifyFileIsOpenAndCurrent()
        {
            if (streamWriter == null)
            {
                return OpenFile();
            }

            DateTime dtNow = DateTime.Now;
            // Only the calendar date is compared, so the file rolls over at the first write after
            // local midnight, not exactly at midnight.
            if (bCreateNewFileForEachDay &&
                (dtNow.Year != dtCurrentFileDate.Year || dtNow.Month != dtCurrentFileDate.Month ||
                 dtNow.Day != dtCurrentFileDate.Day))
            {
                // The old file is closed before the new one opens; if the open fails the writer
                // stays null and the line is dropped.
                CloseFile();
                return OpenFile();
            }
            return true;
        }

        #endregion Private methods

        #region Public methods

        /// <summary>
        /// Writes a line to the log file.
        /// </summary>
        /// <param name="strLine">The text line.</param>
        public void WriteLine(string strLine)
        {
            lock (this.objWriteLock)
            {
                if (VerifyFileIsOpenAndCurrent())
                {
                    try
                    {
                        streamWriter.WriteLine(strLine);
                        streamWriter.Flush();
                    }
                    catch
                    {
                        // After a failed write the file is closed so the next write reopens it;
                        // the failed line is lost.
                        CloseFile();
                    }
                }
            }
        }

        /// <summary>
        /// Writes a set of lines to the log file.
        /// </summary>
        /// <param name="aStrLines">The lines.</param>
        public void WriteLines(string[] aStrLines)
        {
            lock (this.objWriteLock)
            {
                if (VerifyFileIsOpenAndCurrent())
                {
                    try
                    {
                        // All lines are written before one flush, and the lock keeps them together
                        // in the file with no other thread's lines in between.
                        for (int i = 0; i < aStrLines.Length; i++)
                        {
                            streamWriter.WriteLine(aStrLines[i]);
                        }
                        streamWriter.Flush();
                    }
                    catch
                    {
                        CloseFile();
                    }
                }
            }
        }

        #endregion Public methods
    }
}
