using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using CytaRix.Logging;
using FenreTor.Apps.LoggingServiceConsumer;
using Newtonsoft.Json.Linq;
using Servers;

/// <summary>The servers stand-in on a free port with its own logging folder, and a client's folders beside it.</summary>
public sealed class StandIn : IDisposable
{
    public const string Customer = "DEMO-1234";
    public const string User = "0701234567";

    public readonly string Root = Path.Combine(Path.GetTempPath(), "logsvc-" + Guid.NewGuid().ToString("N"));
    public readonly StandInServer Server;
    public string LogDir => Path.Combine(Root, "logs");
    public string CrashDir => Path.Combine(Root, "logs", "Crash");
    public string Received => Path.Combine(Root, "received", Customer, User);

    public StandIn(long maxFileBytes = 52428800)
    {
        Directory.CreateDirectory(LogDir);
        JObject data = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json")));
        data["logging"]["folder"] = Path.Combine(Root, "received");
        data["logging"]["maxFileBytes"] = maxFileBytes;
        string dataFile = Path.Combine(Root, "data.json");
        File.WriteAllText(dataFile, data.ToString());

        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Server = StandInServer.Create(port, dataFile).Start();
    }

    public LoggingServiceClient Client(LoggingServiceClient.LogFilesSent sent, DateTime latestLogSend, string dbFilePath = "")
    {
        return new LoggingServiceClient(sent, NullLogger.Instance, LogDir, CrashDir, "se.vendor.PelmeRia2.android", "2.1",
            Customer, "Pixel", "Android 13", User, latestLogSend, Server.BaseUrl + "QALoggingService/LoggingService.svc", dbFilePath);
    }

    /// <summary>Writes a file whose creation time (under Mono the earlier of change and write time) lies the given days back.</summary>
    public string Log(string name, string text, int daysBack)
    {
        string path = Path.Combine(LogDir, name);
        File.WriteAllText(path, text);
        File.SetLastWriteTime(path, DateTime.Now.AddDays(-daysBack));
        return path;
    }

    /// <summary>The client's worker thread, which ends when it sees Stop.</summary>
    public static Thread Worker(LoggingServiceClient client)
    {
        return (Thread)typeof(LoggingServiceClient).GetField("threadLoggingService", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client);
    }

    /// <summary>Waits for the condition without holding a test thread (a pass of the client comes a minute after its start).</summary>
    public static async Task<bool> Until(Func<bool> condition, int seconds)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (!condition() && DateTime.Now < end)
            await Task.Delay(100);
        return condition();
    }

    public void Dispose()
    {
        Server.Dispose();
        try { Directory.Delete(Root, true); } catch (IOException) { }
    }
}
