/*
 * Two test classes drive LoggingServiceClient against StandIn's server and folders. The first
 * checks a whole shipping pass. The second checks how the daily mark moves when the service
 * refuses a log. Each test creates files of given ages and starts a client whose callback receives
 * the new mark and stops the client. It then polls with StandIn.Until and compares what reached
 * the Received folder.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using FenreTor.Apps.LoggingServiceConsumer;
using Xunit;

public class LogShippingTests
{
    /// <summary>
    /// One pass of the worker (a minute after start): yesterday's and older logs, today's logs and the database on the
    /// service's request, memory dumps under 30 MB; a Stop during the pass ends the worker.
    /// </summary>
    [Fact]
    public async Task PassShipsDailyRequestedAndDumpFilesThenStops()
    {
        using (StandIn standIn = new StandIn())
        {
            // The last argument sets how many days back the file was created. The mark test later
            // compares the mark against that creation time.
            standIn.Log("old.log", "two days ago", 2);
            standIn.Log("today.log", "this morning", 0);
            standIn.Log("dump.hprof", "small heap", 0);
            // 31 << 20 is 32,505,856 bytes, which is over the 30 MB limit, so this dump must not
            // be sent. SetLength gives the file that size without writing any content.
            using (FileStream big = File.Create(Path.Combine(standIn.LogDir, "big.hprof")))
                big.SetLength(31 << 20);
            string db = Path.Combine(standIn.Root, "app.db");
            File.WriteAllText(db, "database");
            StringWriter said = new StringWriter();
            // The command asks the service for this user's logs, which makes the pass also send
            // today's log and the database. `said` collects the server's reply.
            standIn.Server.Command("logs request " + StandIn.Customer + " " + StandIn.User, said);

            DateTime? mark = null;
            LoggingServiceClient client = null;
            // The callback stops the client from inside the pass, which tests that a Stop during a
            // pass ends the worker. A mark 30 days back makes old.log due.
            client = standIn.Client(date => { mark = date; client.Stop(); }, DateTime.Now.AddDays(-30), db);
            // Worker gives access to the client's thread so its end can be awaited.
            Thread worker = StandIn.Worker(client);
            // The wait is long because the pass only begins a minute after start.
            bool ended = await StandIn.Until(() => !worker.IsAlive, 90);
            // Stops the client even when the wait ran out.
            client.Stop();

            Assert.Equal("log files requested from DEMO-1234 0701234567\n", said.ToString().Replace("\r", ""));
            Assert.True(ended);
            // The new mark is today's date: everything before today counts as sent.
            Assert.Equal(DateTime.Now.Date, mark);
            Assert.Equal("two days ago", File.ReadAllText(Path.Combine(standIn.Received, "old.log")));
            Assert.Equal("this morning", File.ReadAllText(Path.Combine(standIn.Received, "today.log")));
            Assert.Equal("database", File.ReadAllText(Path.Combine(standIn.Received, "app.db")));
            Assert.Equal("small heap", File.ReadAllText(Path.Combine(standIn.Received, "dump.hprof")));
            Assert.False(File.Exists(Path.Combine(standIn.Received, "big.hprof")));
            // No memory dump is left in the log folder, whether it was sent or skipped.
            Assert.Empty(Directory.GetFiles(standIn.LogDir, "*.hprof"));
        }
    }
}

public class DailyMarkTests
{
    /// <summary>The mark moves only past logs the service took: it stays at the last one sent before a refused one.</summary>
    [Fact]
    public async Task MarkStopsBeforeARefusedLog()
    {
        // The argument limits what the service accepts. The 2000-character b.log is over it and is
        // refused.
        using (StandIn standIn = new StandIn(1000))
        {
            string first = standIn.Log("a.log", "three days ago", 3);
            standIn.Log("b.log", new string('x', 2000), 2);
            standIn.Log("c.log", "yesterday", 1);

            DateTime? mark = null;
            LoggingServiceClient client = null;
            // A mark of DateTime.MinValue makes all three logs due.
            client = standIn.Client(date => { mark = date; client.Stop(); }, DateTime.MinValue);
            bool passed = await StandIn.Until(() => mark.HasValue, 90);
            client.Stop();

            Assert.True(passed);
            // The mark stays at a.log's creation time. Received holds only a.log, so nothing after
            // the refused b.log was sent, including c.log.
            Assert.Equal(File.GetCreationTime(first), mark);
            Assert.Equal(new[] { Path.Combine(standIn.Received, "a.log") }, Directory.GetFiles(standIn.Received));
        }
    }
}
