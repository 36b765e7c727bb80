// Stand-in for the Android device's side of an app's Context: its files and storage under the device
// folder, shared preferences kept in files (Android's XML format), the package manager answering
// from the app's AndroidManifest.xml, content uris of the app's FileProvider, and the address
// mapping (device.settings "address.<fixed prefix>=<stand-in prefix>") for the app's HTTP.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Database;

namespace StandIn
{
    /// <summary>The app's base context on the device.</summary>
    internal sealed partial class DeviceContext : Context
    {
        readonly Resources resources = new Resources();
        readonly DevicePackageManager packageManager = new DevicePackageManager();
        readonly DeviceContentResolver contentResolver = new DeviceContentResolver();

        public override Context ApplicationContext
        {
            get { return Device.App; }
        }

        public override ApplicationInfo ApplicationInfo
        {
            // A new object is built on each call with only the package name and uid set. The uid
            // comes from the setting app.uid, and a non-numeric value throws FormatException.
            get { return new ApplicationInfo { PackageName = PackageName, Uid = int.Parse(Device.Setting("app.uid", "10100")) }; }
        }

        public override ContentResolver ContentResolver
        {
            get { return contentResolver; }
        }

        public override Java.IO.File FilesDir
        {
            get { return new Java.IO.File(Device.Dir(Path.Combine("data", PackageName, "files"))); }
        }

        public override PackageManager PackageManager
        {
            get { return packageManager; }
        }

        public override string PackageName
        {
            get { return Device.Package.Name; }
        }

        public override Resources Resources
        {
            get { return resources; }
        }

        /// <summary>One cache dir per storage volume: the sdcard, then each name in storage.volumes.</summary>
        public override Java.IO.File[] GetExternalCacheDirs()
        {
            var dirs = new List<Java.IO.File> { new Java.IO.File(Device.Dir(Path.Combine("sdcard", "Android", "data", PackageName, "cache"))) };
            foreach (var volume in Device.Setting("storage.volumes", "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                dirs.Add(new Java.IO.File(Device.Dir(Path.Combine("storage", volume.Trim(), "Android", "data", PackageName, "cache"))));
            return dirs.ToArray();
        }

        public override Java.IO.File GetExternalFilesDir(string type)
        {
            if (Android.OS.Environment.ExternalStorageState != Android.OS.Environment.MediaMounted)
                return null;
            string path = Path.Combine("sdcard", "Android", "data", PackageName, "files");
            return new Java.IO.File(Device.Dir(type == null ? path : Path.Combine(path, type)));
        }

        public override ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            // The mode is ignored, whereas newer Android versions throw for the world-readable and
            // world-writable modes.
            return SharedPreferencesImpl.Get(name);
        }

        public override Java.Lang.Object GetSystemService(string name)
        {
            return Device.GetSystemService(name);
        }

        public override void StartActivity(Intent intent)
        {
            Device.StartActivity(null, intent, -1);
        }
    }

    /// <summary>The app's package as its AndroidManifest.xml declares it.</summary>
    internal sealed class Manifest
    {
        const string AndroidNs = "http://schemas.android.com/apk/res/android";

        internal Manifest(string file)
        {
            if (file == null)
                return;
            var doc = new XmlDocument();
            doc.Load(file);
            XmlElement m = doc.DocumentElement;
            Name = m.GetAttribute("package");
            VersionCode = int.Parse(m.GetAttribute("versionCode", AndroidNs));
            VersionName = m.GetAttribute("versionName", AndroidNs);
            foreach (XmlElement p in m.GetElementsByTagName("provider"))
                Authorities.Add(p.GetAttribute("authorities", AndroidNs).Replace("${applicationId}", Name));
        }

        internal string Name { get; } = "";

        internal int VersionCode { get; }

        internal string VersionName { get; }

        internal List<string> Authorities { get; } = new List<string>();
    }

    internal sealed class DevicePackageManager : PackageManager
    {
        /// <summary>
        /// Only the app's own package is known and the flags are ignored, so any other name throws,
        /// even one that is installed on a real device.
        /// </summary>
        public override PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != Device.Package.Name)
                throw new NameNotFoundException(packageName);
            return new PackageInfo { VersionCode = Device.Package.VersionCode, VersionName = Device.Package.VersionName };
        }

        /// <summary>The store that installed the app: device.settings "installer" (none when not set).</summary>
        public override string GetInstallerPackageName(string packageName)
        {
            if (packageName != Device.Package.Name)
                throw new Java.Lang.IllegalArgumentException("Unknown package: " + packageName);
            return Device.Setting("installer", null);
        }
    }

    /// <summary>
    /// Derives from AndroidRuntimeException, whereas Android's PackageManager.NameNotFoundException
    /// derives from AndroidException, so a catch written for one does not catch the other.
    /// </summary>
    internal sealed class NameNotFoundException : Android.Util.AndroidRuntimeException
    {
        internal NameNotFoundException(string name) : base(name)
        {
        }
    }

    /// <summary>content://&lt;authority&gt;/&lt;root&gt;/&lt;path&gt; of the app's FileProvider, with the
    /// roots "files" (files dir), "external" (sdcard), "cache".</summary>
    internal sealed class DeviceContentResolver : ContentResolver
    {
        internal static string UriOf(string authority, string path)
        {
            // GetFullPath does not resolve symbolic links, whereas FileProvider compares canonical
            // paths, so a path reached through a link can fail here even though it works on
            // Android.
            string full = Path.GetFullPath(path);
            foreach (var root in Roots())
                if (full.StartsWith(root.Value + Path.DirectorySeparatorChar))
                    return "content://" + authority + "/" + root.Key + "/" + string.Join("/", full.Substring(root.Value.Length + 1).Split(Path.DirectorySeparatorChar).Select(Uri.EscapeDataString));
            throw new Java.Lang.IllegalArgumentException("Failed to find configured root that contains " + full);
        }

        internal static string FileOf(Android.Net.Uri uri)
        {
            var u = new Uri(uri.ToString());
            if (u.Scheme == "file")
                return u.LocalPath;
            if (u.Scheme != "content" || !Device.Package.Authorities.Contains(u.Host))
                return null;
            string[] parts = u.AbsolutePath.TrimStart('/').Split('/');
            string root;
            if (!Roots().TryGetValue(parts[0], out root))
                return null;
            return Path.Combine(new[] { root }.Concat(parts.Skip(1).Select(Uri.UnescapeDataString)).ToArray());
        }

        static Dictionary<string, string> Roots()
        {
            // The roots are fixed and built fresh on each call, whereas Android's FileProvider
            // takes its root names and folders from the paths XML named in the manifest.
            return new Dictionary<string, string>
            {
                { "files", Device.Dir(Path.Combine("data", Device.Package.Name, "files")) },
                { "cache", Device.Dir(Path.Combine("data", Device.Package.Name, "cache")) },
                { "external", Device.Dir("sdcard") },
            };
        }
    }

    /// <summary>Rows of values (a content query's answer).</summary>
    internal sealed class RowsCursor : Java.Lang.Object, ICursor
    {
        readonly string[] columns;
        readonly List<object[]> rows;
        int position = -1;

        internal RowsCursor(string[] columns, List<object[]> rows)
        {
            this.columns = columns;
            this.rows = rows;
        }

        public int Count
        {
            get { return rows.Count; }
        }

        public void Close()
        {
        }

        public int GetColumnIndex(string columnName)
        {
            return Array.IndexOf(columns, columnName);
        }

        public int GetInt(int columnIndex)
        {
            // Reading before MoveToFirst (position -1) or past the last row throws
            // ArgumentOutOfRangeException, whereas Android's cursor throws
            // CursorIndexOutOfBoundsException.
            return Convert.ToInt32(rows[position][columnIndex]);
        }

        public long GetLong(int columnIndex)
        {
            return Convert.ToInt64(rows[position][columnIndex]);
        }

        public string GetString(int columnIndex)
        {
            return Convert.ToString(rows[position][columnIndex], CultureInfo.InvariantCulture);
        }

        public bool MoveToFirst()
        {
            position = 0;
            return rows.Count > 0;
        }

        public bool MoveToNext()
        {
            return ++position < rows.Count;
        }
    }

    /// <summary>A preferences file under &lt;device&gt;/data/&lt;package&gt;/shared_prefs/&lt;name&gt;.xml;
    /// one instance per name, as on Android.</summary>
    internal sealed class SharedPreferencesImpl : Java.Lang.Object, ISharedPreferences
    {
        static readonly Dictionary<string, SharedPreferencesImpl> open = new Dictionary<string, SharedPreferencesImpl>();
        readonly string file;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        internal static SharedPreferencesImpl Get(string name)
        {
            lock (open)
            {
                SharedPreferencesImpl p;
                if (!open.TryGetValue(name, out p))
                    open[name] = p = new SharedPreferencesImpl(Path.Combine(Device.Dir(Path.Combine("data", Device.Package.Name, "shared_prefs")), name + ".xml"));
                return p;
            }
        }

        internal static void Forget()
        {
            lock (open)
                open.Clear();
        }

        SharedPreferencesImpl(string file)
        {
            this.file = file;
            if (!File.Exists(file))
                return;
            var doc = new XmlDocument();
            doc.Load(file);
            foreach (XmlElement e in doc.DocumentElement.ChildNodes.OfType<XmlElement>())
            {
                string name = e.GetAttribute("name");
                string v = e.GetAttribute("value");
                // Elements other than these five are skipped on load, including the set element
                // that Android writes for string sets.
                switch (e.Name)
                {
                    case "string":
                        values[name] = e.InnerText;
                        break;
                    case "int":
                        values[name] = int.Parse(v, CultureInfo.InvariantCulture);
                        break;
                    case "long":
                        values[name] = long.Parse(v, CultureInfo.InvariantCulture);
                        break;
                    case "float":
                        values[name] = float.Parse(v, CultureInfo.InvariantCulture);
                        break;
                    case "boolean":
                        values[name] = bool.Parse(v);
                        break;
                }
            }
        }

        T Get<T>(string key, T defValue)
        {
            lock (values)
            {
                object v;
                // A stored value of another type throws InvalidCastException, whereas Android
                // throws ClassCastException.
                return values.TryGetValue(key, out v) ? (T)v : defValue;
            }
        }

        public bool GetBoolean(string key, bool defValue)
        {
            return Get(key, defValue);
        }

        public float GetFloat(string key, float defValue)
        {
            return Get(key, defValue);
        }

        public int GetInt(string key, int defValue)
        {
            return Get(key, defValue);
        }

        public long GetLong(string key, long defValue)
        {
            return Get(key, defValue);
        }

        public string GetString(string key, string defValue)
        {
            return Get(key, defValue);
        }

        public ISharedPreferencesEditor Edit()
        {
            return new Editor(this);
        }

        void Write()
        {
            var doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", "yes"));
            XmlElement map = doc.CreateElement("map");
            doc.AppendChild(map);
            foreach (var kv in values.OrderBy(kv => kv.Key))
            {
                string type = kv.Value is string ? "string" : kv.Value is int ? "int" : kv.Value is long ? "long" : kv.Value is float ? "float" : "boolean";
                XmlElement e = doc.CreateElement(type);
                e.SetAttribute("name", kv.Key);
                if (kv.Value is string)
                    e.InnerText = (string)kv.Value;
                else
                    e.SetAttribute("value", kv.Value is bool ? ((bool)kv.Value ? "true" : "false") : Convert.ToString(kv.Value, CultureInfo.InvariantCulture));
                map.AppendChild(e);
            }
            doc.Save(file);
        }

        sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferencesImpl prefs;
            readonly Dictionary<string, object> changes = new Dictionary<string, object>();
            static readonly object removed = new object();

            internal Editor(SharedPreferencesImpl prefs)
            {
                this.prefs = prefs;
            }

            ISharedPreferencesEditor Put(string key, object value)
            {
                changes[key] = value;
                return this;
            }

            public ISharedPreferencesEditor PutBoolean(string key, bool value)
            {
                return Put(key, value);
            }

            public ISharedPreferencesEditor PutFloat(string key, float value)
            {
                return Put(key, value);
            }

            public ISharedPreferencesEditor PutInt(string key, int value)
            {
                return Put(key, value);
            }

            public ISharedPreferencesEditor PutLong(string key, long value)
            {
                return Put(key, value);
            }

            public ISharedPreferencesEditor PutString(string key, string value)
            {
                return Put(key, value ?? removed);
            }

            public ISharedPreferencesEditor Remove(string key)
            {
                return Put(key, removed);
            }

            public bool Commit()
            {
                lock (prefs.values)
                {
                    foreach (var kv in changes)
                    {
                        if (kv.Value == removed)
                            prefs.values.Remove(kv.Key);
                        else
                            prefs.values[kv.Key] = kv.Value;
                    }
                    changes.Clear();
                    prefs.Write();
                }
                // Always true. A failed save throws from Write instead of returning false, as
                // Android's commit does.
                return true;
            }
        }
    }

    /// <summary>The app's HTTP (SOAP clients, WebClient, HttpClient) to an address that
    /// device.settings maps (address.&lt;prefix&gt;=&lt;target prefix&gt;) goes to the target instead.</summary>
    internal static class Networking
    {
        static readonly HashSet<string> registered = new HashSet<string>();

        internal static void Install()
        {
            foreach (var key in Settings().Keys)
                lock (registered)
                    if (registered.Add(key))
                        WebRequest.RegisterPrefix(key, new Mapper());
            lock (registered)
                if (forwarder == null)
                    StartForwarder();
        }

        static TcpListener forwarder;

        static string Map(string s)
        {
            foreach (var kv in Settings().OrderByDescending(kv => kv.Key.Length))
                if (s.StartsWith(kv.Key, StringComparison.OrdinalIgnoreCase))
                    return kv.Value + s.Substring(kv.Key.Length);
            return s;
        }

        /// <summary>HttpClient goes by the http_proxy setting, not by WebRequest's prefixes: a local
        /// forwarder takes its requests, maps their address and hands them on.</summary>
        static void StartForwarder()
        {
            forwarder = new TcpListener(IPAddress.Loopback, 0);
            forwarder.Start();
            System.Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + ((IPEndPoint)forwarder.LocalEndpoint).Port);
            System.Environment.SetEnvironmentVariable("no_proxy", "127.0.0.1,localhost");
            new Thread(() =>
            {
                while (true)
                {
                    var client = forwarder.AcceptTcpClient();
                    ThreadPool.QueueUserWorkItem(_ => Forward(client));
                }
            }) { IsBackground = true, Name = "http forwarder" }.Start();
        }

        static void Forward(TcpClient client)
        {
            using (client)
            {
                try
                {
                    var fromApp = client.GetStream();
                    var head = new StringBuilder();
                    while (!head.ToString().EndsWith("\r\n\r\n"))
                    {
                        int b = fromApp.ReadByte();
                        if (b < 0)
                            return;
                        head.Append((char)b);
                    }
                    var lines = head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    var request = lines[0].Split(' ');
                    var uri = new Uri(Map(request[1]));
                    var outHead = new StringBuilder(request[0] + " " + uri.PathAndQuery + " " + request[2] + "\r\n");
                    foreach (var line in lines.Skip(1))
                        if (!line.StartsWith("Host:", StringComparison.OrdinalIgnoreCase) && !line.StartsWith("Connection:", StringComparison.OrdinalIgnoreCase)
                            && !line.StartsWith("Proxy-Connection:", StringComparison.OrdinalIgnoreCase))
                            outHead.Append(line + "\r\n");
                    outHead.Append("Host: " + uri.Authority + "\r\nConnection: close\r\n\r\n");
                    using (var server = new TcpClient(uri.Host, uri.Port))
                    {
                        var toServer = server.GetStream();
                        var bytes = Encoding.ASCII.GetBytes(outHead.ToString());
                        toServer.Write(bytes, 0, bytes.Length);
                        new Thread(() => { try { fromApp.CopyTo(toServer); } catch (Exception) { } }) { IsBackground = true }.Start();
                        toServer.CopyTo(fromApp);
                    }
                }
                catch (Exception e)
                {
                    Device.Log('W', "StandIn", "forwarder: " + e.Message);
                }
            }
        }

        static Dictionary<string, string> Settings()
        {
            return Device.SettingsStartingWith("address.");
        }

        sealed class Mapper : IWebRequestCreate
        {
            public WebRequest Create(Uri uri)
            {
                return WebRequest.CreateDefault(new Uri(Map(uri.AbsoluteUri)));
            }
        }
    }
}
