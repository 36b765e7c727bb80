// Stand-in for the device's shell (/system/bin): what Java.Lang.Runtime.Exec runs. It knows
// logcat (the device's log) and ping (to device.settings ping.host, this machine).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;

namespace StandIn
{
    internal static class Shell
    {
        internal static Java.Lang.Process Start(string[] args)
        {
            string program = Path.GetFileName(args[0]);
            switch (program)
            {
                case "logcat":
                    return Logcat(args.Skip(1).ToArray());
                case "ping":
                    return Ping(args.Skip(1).ToArray());
                default:
                    throw new Java.IO.IOException("Cannot run program \"" + args[0] + "\": error=2, No such file or directory");
            }
        }

        /// <summary>logcat -d [-t 'MM-dd HH:mm:ss.fff'] [tag:level ...]: the log since that time, at
        /// or above the level given for * (V D I W E F S).</summary>
        static Java.Lang.Process Logcat(string[] args)
        {
            DateTime since = DateTime.MinValue;
            string levels = "VDIWEF";
            int min = 0;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "-t" && i + 1 < args.Length)
                {
                    var t = DateTime.ParseExact(args[++i], "MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                    since = new DateTime(DateTime.Now.Year, t.Month, t.Day, t.Hour, t.Minute, t.Second, t.Millisecond);
                }
                else if (args[i].StartsWith("*:"))
                    min = args[i].Substring(2) == "S" ? levels.Length : levels.IndexOf(args[i].Substring(2));
            }
            var sb = new StringBuilder();
            foreach (var e in Device.LogSince(since).Where(e => levels.IndexOf(e.Level) >= min))
                sb.Append(e).Append('\n');
            return new ShellProcess(sb.ToString(), 0);
        }

        /// <summary>ping -c N host: an ICMP echo to ping.host when the device setting names one (the
        /// device's network leads there), else to the host; exit 0 when a reply came.</summary>
        static Java.Lang.Process Ping(string[] args)
        {
            string host = Device.Setting("ping.host", args.Last());
            int count = 1;
            int c = Array.IndexOf(args, "-c");
            if (c >= 0 && c + 1 < args.Length)
                count = int.Parse(args[c + 1]);
            var output = new StringBuilder("PING " + host + "\n");
            int replies = 0;
            using (var ping = new System.Net.NetworkInformation.Ping())
                for (int i = 0; i < count; i++)
                {
                    try
                    {
                        PingReply reply = ping.Send(host, 2000);
                        if (reply.Status == IPStatus.Success)
                        {
                            replies++;
                            output.Append("reply from " + reply.Address + ": icmp_seq=" + (i + 1) + " time=" + reply.RoundtripTime + " ms\n");
                        }
                    }
                    catch (Exception e) when (e is PingException || e is System.Net.Sockets.SocketException)
                    {
                        // A host that does not resolve makes Mono throw SocketException: a failed ping, as on a phone.
                        return new ShellProcess("ping: " + host + ": " + (e.InnerException ?? e).Message + "\n", 2);
                    }
                }
            output.Append(count + " packets transmitted, " + replies + " received\n");
            return new ShellProcess(output.ToString(), replies > 0 ? 0 : 1);
        }
    }

    internal sealed class ShellProcess : Java.Lang.Process
    {
        readonly MemoryStream output;
        readonly int exitValue;

        internal ShellProcess(string output, int exitValue)
        {
            this.output = new MemoryStream(Encoding.UTF8.GetBytes(output));
            this.exitValue = exitValue;
        }

        public override Stream InputStream
        {
            get { return output; }
        }

        public override int WaitFor()
        {
            return exitValue;
        }

        public override void Destroy()
        {
        }
    }
}
