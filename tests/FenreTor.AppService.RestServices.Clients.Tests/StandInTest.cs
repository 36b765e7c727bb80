/*
 * Base for the client tests: each test instance owns one server, one LogDispatcher and one Logged
 * list, and Dispose stops the server when the test ends. Subclasses reach the server through
 * Client, send it text commands through Operator and read the client log lines from Logged. The
 * listener is registered at Trace severity, so every entry the clients log reaches Logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using CytaRix.Logging;
using Servers;

/// <summary>Starts the server stand-in on a free port for each test and gathers what the clients log.</summary>
public abstract class StandInTest : IDisposable, ILogDispatcherListener
{
    protected readonly StandInServer Server;
    protected readonly LogDispatcher Logger = new LogDispatcher();
    protected readonly List<string> Logged = new List<string>();

    protected StandInTest()
    {
        // Binding port 0 lets the operating system pick a free port; the probe is stopped to
        // release that port before the server starts on the same number.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Server = StandInServer.Create(port).Start();
        Logger.AddListener(this, new LogDispatcherListenerPreferences(LogSeverity.Trace));
    }

    /// <summary>Points a client at the stand-in for a vehicle, as the app does.</summary>
    protected T Client<T>(T client, string vehicle = "P1")
    {
        // Reflection lets one helper serve every client type that has a SetServiceUrl method and a
        // settable CurrentVehicleNumber property.
        typeof(T).GetMethod("SetServiceUrl").Invoke(client, new object[] { Server.BaseUrl });
        typeof(T).GetProperty("CurrentVehicleNumber").SetValue(client, vehicle);
        return client;
    }

    protected string Operator(string command)
    {
        var output = new StringWriter();
        // Command writes its reply into the given writer, and that reply is returned as text.
        Server.Command(command, output);
        return output.ToString();
    }

    public void Dispose() => Server.Dispose();

    /// <summary>
    /// Each listener method takes the lock on Logged, so adds from concurrent log calls don't
    /// interleave in the list.
    /// </summary>
    public void OnLogMessage(LogEntry entry) { lock (Logged) Logged.Add(entry.Message); }
    public void OnLogObject(LogEntry entry, object obj) { lock (Logged) Logged.Add(entry.Message); }
    public void OnLogException(LogEntry entry, Exception exception) { lock (Logged) Logged.Add(entry.Message + " " + exception.Message); }
}
