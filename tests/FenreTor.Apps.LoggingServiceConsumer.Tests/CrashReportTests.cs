/*
 * Checks that an unhandled exception is written to a crash file in the crash folder, and that a
 * client started afterwards sends it to the service and then deletes it. The StandIn fixture
 * provides the folders and the client, and StandIn.Until polls a condition for a bounded time.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using FenreTor.Apps.LoggingServiceConsumer;
using Xunit;

public class CrashReportTests
{
    [Fact]
    public async Task CrashIsLoggedThenReportedAtStart()
    {
        using (StandIn standIn = new StandIn())
        {
            UnhandledCrashLogger crashLogger = new UnhandledCrashLogger(standIn.CrashDir);
            crashLogger.LogUnhandledException(new InvalidOperationException("first"));
            // The report checked below holds text from both logged exceptions: "first" from this
            // crash and the inner message from this one.
            crashLogger.LogUnhandledException(new ArgumentException("second", new Exception("inner")));
            string crashFile = Path.Combine(standIn.CrashDir, "LatestCrash.log");
            Assert.Contains("Exception: second", File.ReadAllText(crashFile));

            // The callback ignores mark updates, because this test only looks at the crash report.
            LoggingServiceClient client = standIn.Client(date => { }, DateTime.Now);
            // The crash file disappearing is the sign that the report went through. The bounded
            // wait lets a failure end the test instead of hanging it.
            bool deleted = await StandIn.Until(() => !File.Exists(crashFile), 20);
            // The client is stopped before the asserts, so a failing assert still leaves no client
            // running.
            client.Stop();

            Assert.True(deleted);
            string report = File.ReadAllText(Assert.Single(Directory.GetFiles(standIn.Received, "crash-*.txt")));
            Assert.Contains("App: se.vendor.PelmeRia2.android 2.1", report);
            Assert.Contains("Exception: first", report);
            Assert.Contains(" Inner exception: inner", report);
        }
    }
}
