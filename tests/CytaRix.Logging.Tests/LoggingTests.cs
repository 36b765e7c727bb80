/*
 * Tests the logging library end to end: a dispatcher that fans entries out to listeners by
 * severity, a file listener that writes dated log files, and the monitor that deletes old or
 * surplus log files. It also covers filtering and decorating loggers, caller naming and the
 * interval-based performance logger. Each test instance gets its own temporary directory, which
 * the code under test creates when needed and Dispose deletes afterwards. Recorder captures
 * entries as Severity:Message strings so the tests can compare exact sequences.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using CytaRix.Logging;
using Xunit;

public class LoggingTests : IDisposable
{
    private readonly string dir = Path.Combine(Path.GetTempPath(), "logtest-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        if (Directory.Exists(dir))
            Directory.Delete(dir, true);
    }

    /// <summary>
    /// Only the methods taking a LogEntry record anything, so a line appears only when the code
    /// under test passes an entry; the other members do nothing.
    /// </summary>
    private class Recorder : ILogDispatcherListener, ILogger
    {
        public readonly List<string> Lines = new List<string>();
        public void OnLogMessage(LogEntry entry) { Lines.Add(entry.Severity + ":" + entry.Message); }
        public void OnLogObject(LogEntry entry, object obj) { Lines.Add(entry.Severity + ":" + entry.Message + ":" + obj); }
        public void OnLogException(LogEntry entry, Exception exception) { Lines.Add(entry.Severity + ":" + entry.Message + ":" + exception.Message); }
        public void LogMessage(LogSeverity severity, string strMessage) { }
        public void LogMessage(LogEntry entry) { OnLogMessage(entry); }
        public void LogObject(LogSeverity severity, string strMessage, object obj) { }
        public void LogObject(LogSeverity severity, object obj) { }
        public void LogObject(LogEntry entry, object obj) { OnLogObject(entry, obj); }
        public void LogException(Exception exception) { }
        public void LogException(string message, Exception exception) { }
        public void LogException(LogSeverity severity, string strMessage, Exception exception) { }
        public void LogException(LogSeverity severity, Exception exception) { }
        public void LogException(LogEntry entry, Exception exception) { OnLogException(entry, exception); }
        public void Trace(string strMessage, params object[] aFormatObjects) { }
        public void Debug(string strMessage, params object[] aFormatObjects) { }
        public void BigInfo(string strMessage, params object[] aFormatObjects) { }
        public void Info(string strMessage, params object[] aFormatObjects) { }
        public void Warn(string strMessage, params object[] aFormatObjects) { }
        public void Error(string strMessage, params object[] aFormatObjects) { }
        public void Critical(string strMessage, params object[] aFormatObjects) { }
    }

    private class Prefix : ILogMessageDecorator
    {
        public string Decorate(string strMessage) { return "P " + strMessage; }
    }

    private class NameFactory : ILoggerFactory
    {
        public string Name;
        /// <summary>
        /// Records the requested name and returns the no-op logger.
        /// </summary>
        public ILogger GetLogger(string loggerName) { Name = loggerName; return NullLogger.Instance; }
    }

    [Fact]
    public void DispatcherWritesDatedLogFile()
    {
        LogDispatcher dispatcher = new LogDispatcher();
        LogFileLogDispatcherListener listener = new LogFileLogDispatcherListener(dir, "app");
        // Debug is the lowest severity this listener accepts, so the Trace entry below is dropped.
        dispatcher.AddListener(listener, new LogDispatcherListenerPreferences(LogSeverity.Debug));

        dispatcher.Info("started {0}", 42);
        dispatcher.LogException("failed", new InvalidOperationException("boom"));
        dispatcher.Trace("below the level");
        listener.Close();

        // The file name is the base name, then the local date as yyyy-MM-dd, then the .log
        // extension.
        string text = File.ReadAllText(Path.Combine(dir, "app" + DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + ".log"));
        Assert.Contains("[Info]", text);
        Assert.Contains("started 42", text);
        Assert.Contains("[Error]", text);
        Assert.Contains("Exception: boom", text);
        Assert.DoesNotContain("below the level", text);
    }

    [Fact]
    public void ArchiveDaysOfZeroKeepsRecentLogFiles()
    {
        LogDispatcher dispatcher = new LogDispatcher();
        LogFileLogDispatcherListener listener = new LogFileLogDispatcherListener(dir, "app");
        dispatcher.AddListener(listener, new LogDispatcherListenerPreferences(LogSeverity.Debug));
        string yesterday = Path.Combine(dir, "app-yesterday.log");
        File.WriteAllText(yesterday, "x");
        File.SetLastWriteTime(yesterday, DateTime.Now.AddDays(-1));

        // With zero archive days, the monitor runs every 20 ms for 300 ms, and the day-old
        // matching file must still exist afterwards.
        dispatcher.SetArchiveDays(TimeSpan.Zero);
        object monitor = listener;
        // The monitor is private and is reached by reflection through the listener's entry writer
        // and file writer fields, so renaming any of these fields breaks the test.
        foreach (string field in new[] { "logEntryFileWriter", "logFileWriter", "logFilesMonitor" })
            monitor = monitor.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(monitor);
        ((LogFilesMonitor)monitor).CheckInterval = 20;
        ((LogFilesMonitor)monitor).StartMonitorLogFiles();
        Thread.Sleep(300);
        listener.Close();

        Assert.True(File.Exists(yesterday));
    }

    [Fact]
    public void SeverityLevelsExactListenersAndDecorators()
    {
        Assert.True(LogSeverity.Warning >= LogSeverity.Info);
        Assert.False(LogSeverity.Debug >= LogSeverity.Info);
        // FromValue returns the shared instance for a known value; an unknown value such as 33
        // gives a severity whose text is empty.
        Assert.Same(LogSeverity.Error, LogSeverity.FromValue(40));
        Assert.Equal("", LogSeverity.FromValue(33).ToString());
        Assert.Same(LogSeverity.BigInfo, LogSeverity.FromString("BigInfo"));
        // FromString matches case-sensitively, so lowercase info gives null.
        Assert.Null(LogSeverity.FromString("info"));

        LogDispatcher dispatcher = new LogDispatcher();
        Recorder fromWarning = new Recorder(), onlyInfo = new Recorder();
        dispatcher.AddListener(fromWarning, new LogDispatcherListenerPreferences(LogSeverity.Warning, new Prefix()));
        // The true flag makes this listener take Info entries only, not Info and above.
        dispatcher.AddListener(onlyInfo, new LogDispatcherListenerPreferences(LogSeverity.Info, true));

        dispatcher.Debug("d");
        dispatcher.Info("i");
        dispatcher.BigInfo("b");
        dispatcher.Warn("w");
        dispatcher.LogObject(LogSeverity.Critical, "c", 7);

        // The decorator applies per listener, so only the Warning-and-above listener sees the P
        // prefix; BigInfo reaches neither listener.
        Assert.Equal(new[] { "Warning:P w", "Critical:P c:7" }, fromWarning.Lines);
        Assert.Equal(new[] { "Info:i" }, onlyInfo.Lines);
    }

    [Fact]
    public void MonitorDeletesByAgeAndByCount()
    {
        Directory.CreateDirectory(dir);
        string[] names = { "app1.log", "app2.log", "app3.log", "app4.log", "other.log" };
        for (int i = 0; i < names.Length; i++)
        {
            string path = Path.Combine(dir, names[i]);
            File.WriteAllText(path, "x");
            // File i was last written 10 - 3i days ago: 10, 7, 4 and 1 days for app1 to app4, and
            // for other.log two days in the future.
            File.SetLastWriteTime(path, DateTime.Now.AddDays(-10 + 3 * i));
        }

        // With a 5-day limit on files with prefix app and extension log, app1 and app2 go;
        // other.log never matches the prefix.
        LogFilesMonitor byAge = new LogFilesMonitor(TimeSpan.FromDays(5), "app", "log", dir) { CheckInterval = 20 };
        byAge.StartMonitorLogFiles();
        // Waits for the last file expected to go, since the monitor deletes on its own timer.
        WaitUntil(() => !File.Exists(Path.Combine(dir, "app2.log")));
        byAge.StopMonitorLogFiles();
        Assert.Equal(new[] { "app3.log", "app4.log", "other.log" }, FileNames());

        // A count limit of 1 keeps only the newest matching file, app4.
        LogFilesMonitor byCount = new LogFilesMonitor(1, "app", "log", dir) { CheckInterval = 20 };
        byCount.StartMonitorLogFiles();
        WaitUntil(() => !File.Exists(Path.Combine(dir, "app3.log")));
        byCount.StopMonitorLogFiles();
        Assert.Equal(new[] { "app4.log", "other.log" }, FileNames());
    }

    [Fact]
    public void FilteringLoggerPassesOnlyAllowedSeverities()
    {
        Recorder target = new Recorder();
        FilteringLogger logger = new FilteringLogger(target, new SeverityLogFilter(LogSeverity.Info));

        logger.Debug("d");
        logger.Info("i {0}", "x");
        // Trace is below Info, so this LogObject call is filtered out too.
        logger.LogObject(LogSeverity.Trace, "t", 1);
        logger.LogException(new Exception("e"));

        // LogException without a severity arrives as Error with an empty message, which gives
        // Error::e.
        Assert.Equal(new[] { "Info:i x", "Error::e" }, target.Lines);
    }

    [Fact]
    public void CallerDecoratorNamesTheCallingMethod()
    {
        string text = new LogEntry("hello", LogSeverity.Info).Decorate(new CallerLogMessageDecorator()).Message;

        // The decorated message begins with the caller's class and method name and ends with a
        // colon and the text.
        Assert.StartsWith("LoggingTests.CallerDecoratorNamesTheCallingMethod", text);
        Assert.EndsWith(": hello", text);
    }

    [Fact]
    public void LoggerManagerNamesTheCallerClass()
    {
        // With no factory, the manager returns the no-op logger.
        LoggerManager.Factory = null;
        Assert.Same(NullLogger.Instance, LoggerManager.GetCurrentClassLogger());

        NameFactory factory = new NameFactory();
        LoggerManager.Factory = factory;
        LoggerManager.GetCurrentClassLogger();
        LoggerManager.Factory = null;

        // GetCurrentClassLogger passes the calling class's full name to the factory.
        Assert.Equal(typeof(LoggingTests).FullName, factory.Name);
    }

    [Fact]
    public void PerformanceLoggerWritesIntervalStatistics()
    {
        PerformanceLogger.PerformanceLoggerActivity activity = new PerformanceLogger.PerformanceLoggerActivity("a");
        // An end with no start is ignored; the intervals 3, 4 and 4 give count 3, min 3, max 4 and
        // an integer average of 3.
        activity.LogActivityEnd(5);
        activity.LogActivityStart(100); activity.LogActivityEnd(103);
        activity.LogActivityStart(200); activity.LogActivityEnd(204);
        activity.LogActivityStart(300); activity.LogActivityEnd(304);
        PerformanceLogger.PerformanceLoggerActivity.PerformanceData data = activity.GetTimingsAndThenResetData();
        Assert.Equal(new long[] { 3, 3, 4, 3 }, new long[] { data.Count, data.Min, data.Max, data.Average });
        Assert.Equal(0, activity.GetTimingsAndThenResetData().Count);

        PerformanceLogger logger = new PerformanceLogger(1, dir, "perf");
        logger.MarkStartOfActivity("query");
        logger.MarkEndOfActivity("query");
        string path = Path.Combine(dir, "perf" + DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + ".log");
        WaitUntil(() => File.Exists(path) && new FileInfo(path).Length > 0);
        logger.Close();

        long length = new FileInfo(path).Length;
        // Waiting 1.2 seconds after close shows that the file does not grow once the logger is
        // closed.
        Thread.Sleep(1200);
        Assert.Equal(length, new FileInfo(path).Length);

        string text = ReadShared(path);
        Assert.Contains("query", text);
        Assert.Contains("(1   ,", text);
    }

    [Fact]
    public void PerformanceLoggerTicksWhileActivitiesRun()
    {
        PerformanceLogger.PerformanceLoggerActivity activity = new PerformanceLogger.PerformanceLoggerActivity("a");
        // Two million start/end pairs run on another thread while this thread keeps collecting and
        // resetting; the sum must equal the total, so no interval is lost or counted twice between
        // a read and its reset.
        Thread ender = new Thread(() => { for (int i = 0; i < 2000000; i++) { activity.LogActivityStart(i); activity.LogActivityEnd(i + 1); } });
        ender.Start();
        int count = 0;
        while (ender.IsAlive)
            count += activity.GetTimingsAndThenResetData().Count;
        Assert.Equal(2000000, count + activity.GetTimingsAndThenResetData().Count);

        PerformanceLogger logger = new PerformanceLogger(3600, dir, "perf");
        for (int i = 0; i < 1000; i++)
            logger.MarkStartOfActivity("a" + i);
        Thread starter = new Thread(() => { for (int i = 0; i < 100; i++) { logger.MarkStartOfActivity("b" + i); Thread.Sleep(1); } });
        starter.Start();
        // The private timer callback is called directly in a loop while another thread starts new
        // activities, so both run at once; the test passes if neither throws.
        MethodInfo tick = typeof(PerformanceLogger).GetMethod("MeasuringIntervalTick", BindingFlags.NonPublic | BindingFlags.Instance);
        while (starter.IsAlive)
            tick.Invoke(logger, new object[] { null });
        logger.Close();
    }

    private string[] FileNames()
    {
        string[] files = Directory.GetFiles(dir);
        for (int i = 0; i < files.Length; i++)
            files[i] = Path.GetFileName(files[i]);
        // An ordinal sort gives a fixed order to compare with the expected arrays.
        Array.Sort(files, StringComparer.Ordinal);
        return files;
    }

    /// <summary>
    /// Opens the file with ReadWrite sharing so the read succeeds even while a writer still holds
    /// it.
    /// </summary>
    private static string ReadShared(string path)
    {
        using (StreamReader reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            return reader.ReadToEnd();
    }

    private static void WaitUntil(Func<bool> condition)
    {
        // Polls every 25 ms for at most 200 tries, about five seconds, and does not fail on
        // timeout, leaving that to the later assertions; it then pauses 50 ms more.
        for (int i = 0; i < 200 && !condition(); i++)
            Thread.Sleep(25);
        Thread.Sleep(50);
    }
}
