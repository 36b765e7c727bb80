/*
 * Runs a background worker that uploads crash reports, log files and memory dumps to the SOAP
 * logging service. The constructor stores the settings and then calls Start, so every field is set
 * before the thread reads it. The thread sends each crash *.log file once at startup. After that
 * it wakes once a minute, or at once when Stop is called, to send earlier days' logs, to answer
 * any server request for today's logs and the database file, and to upload *.hprof dumps. Each
 * file is zipped on its own in a per-thread temp folder before upload, and the latest-sent mark is
 * handed back through the callback.
 */
using System;
using System.IO;
using System.Linq;
using CytaRix.Logging;
using ICSharpCode.SharpZipLib.Zip;

namespace FenreTor.Apps.LoggingServiceConsumer
{
    using System.Threading;

    public class LoggingServiceClient
    {
        #region [ API definitions ]

        /// <summary>
        /// Receives the latest-sent mark after every daily pass, once a minute. When nothing was
        /// sent, it receives the unchanged value.
        /// </summary>
        public delegate void LogFilesSent(DateTime dtLatestLogDate);

        /// <summary>
        /// The worker's managed thread id is appended to this name, giving one temp folder per
        /// thread.
        /// </summary>
        private const string LogFileTempDir = "LoggingServiceClientTemp";

        #endregion

        #region [ Public methods ]

        /// <summary>
        /// latestLogSendLocal is the lower bound, in local time, for daily sending: only logs
        /// created strictly after it and before today's midnight are sent. An empty customUrl keeps
        /// the proxy's default endpoint.
        /// </summary>
        public LoggingServiceClient(LogFilesSent logFilesSentCallback, ILogger logger, string logFilesPath, string crashFilesPath,
            string applicationPackage, string applicationVersion, string customerKey,
            string deviceName, string osVersion, string vehicleOrUser,
            DateTime latestLogSendLocal, string customUrl = "", string dbFilePath = "")
        {
            this.logger = logger;
            this.logFilesSentCallback = logFilesSentCallback;
            this.crashFilesPath = crashFilesPath;
            this.logFilesPath = logFilesPath;
            this.applicationPackage = applicationPackage;
            this.applicationVersion = applicationVersion;
            this.customerKey = customerKey;
            this.deviceName = deviceName;
            this.osVersion = osVersion;
            this.vehicleOrUser = vehicleOrUser;
            this.latestLogSendLocal = latestLogSendLocal;
            this.customUrl = customUrl;
            this.dbFilePath = dbFilePath;
            // Going one day back with a zero interval makes the first loop pass call the server
            // for requests at once, since about 1440 minutes is greater than 0.
            this.latestRequestCheckLocal = DateTime.Now.AddDays(-1);
            this.minutesToNextCheck = 0;
            Start();
        }

        /// <summary>
        /// Only signals the stop event. The thread ends when it next returns from its wait.
        /// </summary>
        ~LoggingServiceClient()
        {
            Stop();
        }

        /// <summary>
        /// A new proxy is built for each operation, and every caller disposes it with using.
        /// </summary>
        private LoggingService GetLoggingService()
        {
            var service = new LoggingService();
            if (!string.IsNullOrEmpty(this.customUrl))
            {
                service.Url = this.customUrl;
            }
            return service;
        }

        public void Start()
        {
            // As a background thread, it does not keep the process alive on its own.
            threadLoggingService = new Thread(LoggingServiceThread) { Name = "LoggingServiceClient.MainThread", IsBackground = true };
            threadLoggingService.Start();
        }

        public void Stop()
        {
            // A ManualResetEvent stays signaled once set, so a thread started later by Start
            // leaves at its first wait.
            eventStopThread.Set();
        }

        public void SetVehicleOrUser(string vehicleOrUser)
        {
            // The worker reads this field for each submission, so the new value applies from the
            // next request.
            this.vehicleOrUser = vehicleOrUser;
        }

        #endregion

        #region [ Service thread ]

        private Thread threadLoggingService;
        private ManualResetEvent eventStopThread = new ManualResetEvent(false);
        private LogFilesSent logFilesSentCallback;
        private ILogger logger;
        private string crashFilesPath;
        private string logFilesPath;
        private string applicationPackage;
        private string applicationVersion;
        private string customerKey;
        private string deviceName;
        private string osVersion;
        private string vehicleOrUser;
        private DateTime latestLogSendLocal;
        private DateTime latestRequestCheckLocal;
        private int minutesToNextCheck;
        private string customUrl;
        private string dbFilePath;

        private void LoggingServiceThread()
        {
            try
            {
                SendCrashLog();
            }
            catch (Exception ex)
            {
                logger.LogException(LogSeverity.Error, "Failed to send crash log", ex);
            }

            try
            {
                while (true)
                {
                    // WaitAny returns index 0 when the stop event is set and
                    // WaitHandle.WaitTimeout after 60,000 ms. A Stop therefore ends the wait at
                    // once, while otherwise the three steps below run about once a minute.
                    bool stop = (0 == WaitHandle.WaitAny(new WaitHandle[] { eventStopThread }, 1000 * 60));
                    // An exception in one step skips the rest of that pass, but the loop goes on
                    // to the next minute.
                    try
                    {
                        if (stop)
                        {
                            threadLoggingService = null;
                            break;
                        }
                        else
                        {
                            SendLogFilesDaily();
                            SendLogFilesOnRequest();
                            SendMemoryDumpFiles();                            
                        }
                    }
                    catch (Exception) { }
                }
            }
            catch (Exception)
            {
                // Restarting runs this method again from the top on a new thread, so any crash
                // files still present are sent again.
                Thread.Sleep(5000);
                threadLoggingService = null;
                Start();
            }
        }

        #endregion

        #region [ Send files ]

        /// <summary>
        /// Each crash file is sent as its whole text and deleted only when the service answers OK,
        /// so failed files stay for the next thread start. An exception from the service or the
        /// file system ends the loop, and the caller logs it.
        /// </summary>
        private void SendCrashLog()
        {
            using (var loggingService = GetLoggingService())
            {
                foreach (var crashFile in Directory.EnumerateFiles(crashFilesPath, "*.log"))
                {
                    var stackTrace = File.ReadAllText(crashFile);

                    // TimestampUtcSpecified must be true, because otherwise XmlSerializer leaves
                    // the TimestampUtc element out of the request.
                    var crashReport = new CrashReportSubmission()
                    {
                        App = applicationPackage,
                        AppVersion = applicationVersion,
                        CustomerCode = customerKey,
                        Device = deviceName,
                        OS = osVersion,
                        StackTrace = stackTrace,
                        TimestampUtc = File.GetCreationTimeUtc(crashFile),
                        TimestampUtcSpecified = true,
                        User = vehicleOrUser
                    };

                    var result = loggingService.SubmitCrashReport(crashReport);
                    if (result.Code == ResponseStatus._Code.OK)
                    {
                        File.Delete(crashFile);
                    }
                }
            }
        }

        /// <summary>
        /// Example: the mark is day 3 at 10:00 and today is day 5. Logs from day 2, from day 3 at
        /// 14:00 and from day 4 at 08:00 exist. Day 2 is skipped, and day 3 is sent before day 4.
        /// If both succeed, the mark becomes day 5 at 00:00. If day 4 fails, the mark stays at day
        /// 3 at 14:00. If no file qualifies, hasSentLogs stays false and the mark is unchanged.
        /// </summary>
        private void SendLogFilesDaily()
        {
            var maxDate = this.latestLogSendLocal;
            var today = DateTime.Now.Date;
            var hasSentLogs = false;
            // Oldest first, stopping at the first failure, so the mark never passes a log that
            // was not sent.
            foreach (var fileName in Directory.EnumerateFiles(logFilesPath, "*.log").OrderBy(File.GetCreationTime))
            {
                var fileDate = File.GetCreationTime(fileName);
                // Both bounds are strict. A file created exactly at the mark is not sent again,
                // and today's files wait until tomorrow, when today's midnight is below them.
                if (fileDate > latestLogSendLocal && fileDate < today)
                {
                    DateTime sentDate;
                    hasSentLogs = SendLogFile(fileName, out sentDate);
                    if (!hasSentLogs) break;
                    maxDate = sentDate;
                }
            }

            /// If we have sent all logs succesfully the latest log date moves to today; after a
            /// failure it stays at the last log sent before it, so the failed one is sent again
            if (hasSentLogs) maxDate = today;

            this.latestLogSendLocal = maxDate;
            logFilesSentCallback(maxDate);
        }

        /// <summary>
        /// Memory dump must be performed using the Android Debug Bridge. Make sure that the ADB tool is using
        /// the same JDL as xamarin. 
        /// adb shell am dumpheap -n [PID] /data/anr/dump.hprof
        /// </summary>
        private void SendMemoryDumpFiles()
        {
            // A dump of up to 30 << 20 bytes (31,457,280) is zipped and deleted only after an OK.
            // A failed one is tried again every minute. Larger dumps are deleted without being
            // sent.
            foreach (var fileName in Directory.EnumerateFiles(logFilesPath, "*.hprof"))
            {
                if (new FileInfo(fileName).Length < (30 << 20))
                {

                    DateTime time;
                    if (SendLogFile(fileName, out time))
                    {
                        File.Delete(fileName);
                    }
                }
                else
                {
                    logger.LogMessage(LogSeverity.Info,
                        "The memory dump file is larger than 30MB and will not be sent.");
                    File.Delete(fileName);
                }
            }
        }

        /// <summary>
        /// Returns true only when the service answers OK. A zip failure returns false without
        /// calling the service. Exceptions are logged and give false. The file is never deleted
        /// here. On success, fileCreationTime is the local creation time, which matches the local
        /// mark kept by SendLogFilesDaily. Otherwise it stays DateTime.MinValue. The request itself
        /// carries the UTC creation time.
        /// </summary>
        private bool SendLogFile(string filePath, out DateTime fileCreationTime)
        {
            fileCreationTime = DateTime.MinValue;

            var fileWasSentSuccessfully = false;
            using (var loggingService = GetLoggingService())
            {
                try
                {
                    byte[] zipFileData;
                    string zipFileName;
                    if (ZipLogFile(filePath, out zipFileData, out zipFileName))
                    {
                        var logFile = new LogFileSubmission()
                        {
                            App = applicationPackage,
                            AppVersion = applicationVersion,
                            CustomerCode = customerKey,
                            Device = deviceName,
                            OS = osVersion,
                            User = vehicleOrUser,
                            FileData = zipFileData,
                            FileDate = File.GetCreationTimeUtc(filePath),
                            FileDateSpecified = true,
                            FileName = zipFileName
                        };

                        var response = loggingService.SubmitLogFile(logFile);

                        if (response.Code == ResponseStatus._Code.OK)
                        {
                            fileWasSentSuccessfully = true;
                            logger.LogMessage(LogSeverity.Info, "Log file " + filePath + " was sent to server.");
                            fileCreationTime = File.GetCreationTime(filePath);
                        }
                        else
                        {
                            logger.LogMessage(LogSeverity.Error, string.Format("Could not send log file {0}. The service responded with: {1} - {2}", filePath, response.Code, response.Text));
                            fileWasSentSuccessfully = false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.LogException(LogSeverity.Error, "Could not send log file", ex);
                }

                return fileWasSentSuccessfully;
            }
        }

        /// <summary>
        /// Asks the server only when more than minutesToNextCheck minutes have passed since the
        /// last check. Example: with an interval of 15 and a loop that wakes about every minute,
        /// the call happens on roughly the 16th minute.
        /// </summary>
        private void SendLogFilesOnRequest()
        {
            using (var loggingService = GetLoggingService())
            {
                var dtNow = DateTime.Now;
                var minutesSinceLastCheck = dtNow.Subtract(latestRequestCheckLocal).TotalMinutes;
                if (minutesSinceLastCheck > minutesToNextCheck)
                {
                    // The check time is stored before the call, so a call that throws still waits
                    // a full interval before the next try.
                    latestRequestCheckLocal = DateTime.Now;
                    var response = loggingService.CheckAwaitingLogFileRequest(customerKey, vehicleOrUser);
                    if (response.HasExistingReqeust)
                    {
                        // Only files created on today's date are sent. Results are ignored here:
                        // files are neither deleted nor counted toward the daily mark.
                        foreach (var fileName in Directory.EnumerateFiles(logFilesPath, "*.log"))
                        {
                            var fileDate = File.GetCreationTime(fileName).Date;
                            // Reading the clock for each file means that crossing midnight during
                            // the loop changes which date matches.
                            dtNow = DateTime.Now;
                            if (fileDate == dtNow.Date)
                            {
                                DateTime maxDate;
                                SendLogFile(fileName, out maxDate);
                            }
                        }

                        // Also send the database of this client (if we got a path to)
                        if (!String.IsNullOrEmpty(this.dbFilePath))
                        {
                            DateTime maxDate;
                            SendLogFile(this.dbFilePath, out maxDate);
                        }
                    }
                    // When the response leaves the interval out, the previous interval stays in
                    // force.
                    if (response.PollingFrequencyMinutesSpecified)
                    {
                        minutesToNextCheck = response.PollingFrequencyMinutes;
                    }

                }
            }
        }

        /// <summary>
        /// Runs on the caller's thread. It sends only the first file, in name order, that was
        /// created today or later, and returns that result without trying the others. It returns
        /// false when no such file exists. The daily mark is not changed.
        /// </summary>
        public bool SendCurrentLogFile()
        {
            var today = DateTime.Now.Date;
            var fileWasSentSuccessfully = false;
            using (var loggingService = GetLoggingService())
            {
                foreach (var fileName in Directory.EnumerateFiles(logFilesPath, "*.log").OrderBy(f => f))
                {
                    var fileDate = File.GetCreationTime(fileName);
                    if (fileDate >= today)
                    {
                        try
                        {
                            byte[] zipFileData;
                            string zipFileName;
                            if (ZipLogFile(fileName, out zipFileData, out zipFileName))
                            {
                                var logFile = new LogFileSubmission()
                                {
                                    App = applicationPackage,
                                    AppVersion = applicationVersion,
                                    CustomerCode = customerKey,
                                    Device = deviceName,
                                    OS = osVersion,
                                    User = vehicleOrUser,
                                    FileData = zipFileData,
                                    FileDate = File.GetCreationTimeUtc(fileName),
                                    FileDateSpecified = true,
                                    FileName = zipFileName
                                };

                                var response = loggingService.SubmitLogFile(logFile);
                                if (response.Code == ResponseStatus._Code.OK)
                                {
                                    fileWasSentSuccessfully = true;
                                }
                                else
                                {
                                    fileWasSentSuccessfully = false;
                                }
                            }

                            // Returning inside the loop ends the whole method after the first
                            // matching file, whatever the result.
                            return fileWasSentSuccessfully;
                        }
                        catch (Exception ex)
                        {
                            logger.LogException(LogSeverity.Error, "Could not send log file", ex);
                            return fileWasSentSuccessfully;
                        }
                    }
                }

                return fileWasSentSuccessfully;
            }
        }

        /// <summary>
        /// Copies the raw UTF-16 code units, two bytes per char; for example, "abc" gives 6 bytes.
        /// </summary>
        private static byte[] GetBytes(string str)
        {
            var bytes = new byte[str.Length * sizeof(char)];
            Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
            return bytes;
        }

        /// <summary>
        /// Copies the log into the temp folder, zips the copy as one entry named like the log,
        /// reads the whole zip into memory and deletes the folder. For example, "app.log" gives
        /// "app.zip". On any exception it logs and returns false with null data and an empty name.
        /// </summary>
        private bool ZipLogFile(string logFilePath, out byte[] zipFileData, out string zipFileName)
        {
            try
            {
                // Before zipping the log file we'll place it in a temporary directory. This is mainly to circumvent
                // a problem with the authentication in the .NET 4.0
                // One folder per thread, so the worker and a caller of SendCurrentLogFile don't
                // wipe each other's files.
                var tempDir = Path.Combine(Path.GetDirectoryName(logFilePath), LogFileTempDir + Thread.CurrentThread.ManagedThreadId);
                // The folder name is fixed for the thread, so anything left from an earlier call
                // is wiped before use.
                if (Directory.Exists(tempDir)) Directory.Delete(tempDir, true);
                Directory.CreateDirectory(tempDir);

                var logFileName = Path.GetFileName(logFilePath);
                var tempFilePath = Path.Combine(tempDir, logFileName);
                File.Copy(logFilePath, tempFilePath, true);

                var zipFilePath = Path.Combine(tempDir, Path.GetFileNameWithoutExtension(logFilePath)) + ".zip";

                using (var fsOut = new FileStream(zipFilePath, FileMode.Create))
                using (var zipStream = new ZipOutputStream(fsOut))
                {
                    zipStream.SetLevel(9);   // compression level 0-9, where 9 is highest compression, the files are 18 times as large when not compressed.

                    var fileInfo = new FileInfo(logFilePath);
                    var entry = new ZipEntry(logFileName);
                    zipStream.PutNextEntry(entry);

                    // Instead of compressing the entire file in one pass, we'll iterate it in parts
                    byte[] buffer = new byte[4096];
                    using (FileStream fsIn = File.OpenRead(tempFilePath))
                    {
                        int sourceBytes;
                        // The last Read returns 0, and writing 0 bytes does nothing, so the loop
                        // ends after the data runs out.
                        do
                        {
                            sourceBytes = fsIn.Read(buffer, 0, buffer.Length);
                            zipStream.Write(buffer, 0, sourceBytes);
                        } while (sourceBytes > 0);
                        // Closing the zip stream completes the archive, so the bytes read below
                        // form a whole zip file. The using blocks then dispose streams that are
                        // already closed.
                        zipStream.Close();
                        fsOut.Close();
                        fsIn.Close();

                        zipFileData = File.ReadAllBytes(zipFilePath);
                        zipFileName = Path.GetFileName(zipFilePath);
                    }
                }

                try
                {
                    // A failed cleanup is ignored, because the next call on the same thread
                    // deletes the folder before use.
                    Directory.Delete(tempDir, true);
                }
                catch { }

                return true;
            }
            catch (Exception ex)
            {
                logger.LogException(LogSeverity.Error, "Could not zip log file", ex);
                zipFileData = null;
                zipFileName = String.Empty;
                return false;
            }
        }

        #endregion
    }
}
