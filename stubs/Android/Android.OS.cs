// Stand-in for Android.OS: Bundle, Build (from the device's settings), storage dirs under the device
// folder, Process, SystemClock, IParcelable, IBinder, Message.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Android.OS
{
    public partial interface IParcelable : Android.Runtime.IJavaObject
    {
    }

    public partial interface IBinder : Android.Runtime.IJavaObject
    {
    }

    /// <summary>Key/value map of extras and saved state.</summary>
    public sealed partial class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Bundle()
        {
        }

        internal Bundle(Bundle from)
        {
            if (from != null)
                foreach (var kv in from.values)
                    values[kv.Key] = kv.Value;
        }

        internal T Get<T>(string key, T defaultValue)
        {
            object v;
            return values.TryGetValue(key, out v) && v is T ? (T)v : defaultValue;
        }

        public override string ToString()
        {
            return "Bundle[" + string.Join(", ", System.Linq.Enumerable.Select(values, kv => kv.Key + "=" + kv.Value)) + "]";
        }
    }

    public sealed partial class Message : Java.Lang.Object
    {
    }

    public enum BuildVersionCodes
    {
        M = 23,
        N = 24,
        O = 26,
    }

    /// <summary>The device's build: values from device.settings (build.sdk, build.model, build.fingerprint).</summary>
    public partial class Build : Java.Lang.Object
    {
        public static string Fingerprint
        {
            get { return StandIn.Device.Setting("build.fingerprint", ""); }
        }

        public static string Model
        {
            get { return StandIn.Device.Setting("build.model", ""); }
        }

        public partial class VERSION : Java.Lang.Object
        {
            public static BuildVersionCodes SdkInt
            {
                get { return (BuildVersionCodes)int.Parse(StandIn.Device.Setting("build.sdk", "33")); }
            }
        }
    }

    /// <summary>External storage: the folder "sdcard" in the device folder; its state from the
    /// setting storage.state (mounted unless set otherwise).</summary>
    public partial class Environment : Java.Lang.Object
    {
        public const string MediaMounted = "mounted";

        public static string DirectoryDcim
        {
            get { return "DCIM"; }
        }

        public static string DirectoryDocuments
        {
            get { return "Documents"; }
        }

        public static string DirectoryDownloads
        {
            get { return "Download"; }
        }

        public static Java.IO.File ExternalStorageDirectory
        {
            get { return new Java.IO.File(StandIn.Device.Dir("sdcard")); }
        }

        public static string ExternalStorageState
        {
            get { return StandIn.Device.Setting("storage.state", MediaMounted); }
        }

        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            return new Java.IO.File(StandIn.Device.Dir(System.IO.Path.Combine("sdcard", type)));
        }
    }

    public partial class Process : Java.Lang.Object
    {
        public static int MyPid()
        {
            return StandIn.Device.Pid;
        }

        /// <summary>Killing the app's own process ends the app on the device: every activity and
        /// dialog goes away.</summary>
        public static void KillProcess(int pid)
        {
            if (pid == StandIn.Device.Pid)
                StandIn.Device.KillApp();
        }
    }

    public sealed partial class SystemClock : Java.Lang.Object
    {
        public static long ElapsedRealtime()
        {
            return StandIn.Device.Uptime.ElapsedMilliseconds + StandIn.Device.TimePassed;
        }
    }
}
