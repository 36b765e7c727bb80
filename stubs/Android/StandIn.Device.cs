// Stand-in for the Android device itself: its folder (files, shared prefs, storage, device.settings),
// the one UI thread, the activity stack, and the screen (dialogs, toasts, opened intents, permission
// prompts, the log) that a host program or a test reads and acts on as the device's user.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;

namespace StandIn
{
    public static partial class Device
    {
        static readonly object sync = new object();
        static readonly Dictionary<string, string> settings = new Dictionary<string, string>();
        static readonly List<Assembly> assemblies = new List<Assembly>();
        static readonly List<Activity> activities = new List<Activity>();
        static readonly List<Dialog> dialogs = new List<Dialog>();
        static readonly List<KeyValuePair<DateTime, string>> toasts = new List<KeyValuePair<DateTime, string>>();
        static readonly List<OpenedIntent> opened = new List<OpenedIntent>();
        static readonly List<PermissionPrompt> prompts = new List<PermissionPrompt>();
        static readonly List<Exception> crashes = new List<Exception>();
        static readonly List<LogEntry> log = new List<LogEntry>();
        static readonly Dictionary<string, Java.Lang.Object> services = new Dictionary<string, Java.Lang.Object>();
        static readonly Queue<Action> queue = new Queue<Action>();
        static Thread ui;
        static bool busy;
        static bool stopping;

        /// <summary>The device folder (device.settings, data, shared_prefs, sdcard ...).</summary>
        public static string Folder { get; private set; }

        internal static Application App { get; private set; }

        internal static Manifest Package { get; private set; } = new Manifest(null);

        internal static Stopwatch Uptime { get; } = Stopwatch.StartNew();

        internal static int Pid
        {
            get { return System.Diagnostics.Process.GetCurrentProcess().Id; }
        }

        /// <summary>Switches the device on with its folder; reads device.settings (key=value lines) there.</summary>
        public static void Start(string folder)
        {
            Reset();
            Folder = Path.GetFullPath(folder);
            Directory.CreateDirectory(Folder);
            string file = Path.Combine(Folder, "device.settings");
            if (File.Exists(file))
                foreach (var line in File.ReadAllLines(file))
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0 && !line.TrimStart().StartsWith("#"))
                        settings[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            Uptime.Restart();
            stopping = false;
            ui = new Thread(Loop) { Name = "main", IsBackground = true };
            ui.Start();
            App = new Application();
            App.AttachBaseContext(new DeviceContext());
            Networking.Install();
            Log('I', "StandIn", "Device started in " + Folder);
        }

        /// <summary>Switches the device off and forgets everything it held (for tests).</summary>
        public static void Reset()
        {
            Thread old = ui;
            if (old != null)
            {
                lock (queue)
                {
                    stopping = true;
                    Monitor.PulseAll(queue);
                }
                if (old != Thread.CurrentThread)
                    old.Join(5000);
            }
            lock (queue)
                queue.Clear();
            ui = null;
            lock (sync)
            {
                settings.Clear();
                assemblies.Clear();
                activities.Clear();
                dialogs.Clear();
                toasts.Clear();
                opened.Clear();
                prompts.Clear();
                front = null;
                crashes.Clear();
                log.Clear();
                services.Clear();
            }
            lock (snackbars)
                snackbars.Clear();
            SharedPreferencesImpl.Forget();
            Package = new Manifest(null);
            ResourceTable.Refresh();
            App = null;
            Folder = null;
            OnReset();
        }

        /// <summary>Further state of the device's parts (services, notifications ...) to forget.</summary>
        static partial void OnReset();

        public static string Setting(string key, string defaultValue)
        {
            lock (sync)
            {
                string v;
                return settings.TryGetValue(key, out v) ? v : defaultValue;
            }
        }

        internal static Dictionary<string, string> SettingsStartingWith(string prefix)
        {
            lock (sync)
                return settings.Where(kv => kv.Key.StartsWith(prefix)).ToDictionary(kv => kv.Key.Substring(prefix.Length), kv => kv.Value);
        }

        /// <summary>Changes a setting of the device (and writes device.settings).</summary>
        public static void SetSetting(string key, string value)
        {
            lock (sync)
            {
                settings[key] = value;
                if (Folder != null)
                    File.WriteAllLines(Path.Combine(Folder, "device.settings"), settings.Select(kv => kv.Key + "=" + kv.Value));
            }
            if (key.StartsWith("address."))
                Networking.Install();
        }

        /// <summary>A folder under the device folder, created when missing.</summary>
        internal static string Dir(string sub)
        {
            string path = Path.Combine(Folder, sub);
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>An assembly of the app: its Resource classes, its Resources/ folder and
        /// AndroidManifest.xml beside it.</summary>
        public static void RegisterAssembly(Assembly assembly)
        {
            lock (sync)
            {
                if (assemblies.Contains(assembly))
                    return;
                assemblies.Add(assembly);
            }
            string dir = DirOf(assembly);
            string manifest = Path.Combine(dir, "AndroidManifest.xml");
            if (File.Exists(manifest))
                Package = new Manifest(manifest);
            foreach (var name in assembly.GetReferencedAssemblies())
            {
                // Libraries beside the app bring their resources too (aapt merges them).
                if (!File.Exists(Path.Combine(dir, name.Name + ".dll")))
                    continue;
                Assembly library = Assembly.Load(name);
                if (library != typeof(Device).Assembly && ResourceTable.TypesOf(library).Any(t => t.Name == "Resource" && !t.IsNested))
                    RegisterAssembly(library);
            }
            ResourceTable.Refresh();
        }

        /// <summary>The folder an assembly was built into (not a test runner's shadow copy).</summary>
        internal static string DirOf(Assembly assembly)
        {
            return Path.GetDirectoryName(new Uri(assembly.CodeBase).LocalPath);
        }

        internal static IList<Assembly> Assemblies
        {
            get
            {
                lock (sync)
                    return assemblies.ToList();
            }
        }

        /// <summary>Registers the app and starts its launcher activity ([Activity(MainLauncher = true)]).</summary>
        public static void Launch(Assembly app)
        {
            RegisterAssembly(app);
            PushRelay.StartInstalled();
            Type launcher = app.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            if (launcher == null)
                throw new InvalidOperationException("No [Activity(MainLauncher = true)] in " + app.GetName().Name);
            var intent = new Intent(App, launcher);
            intent.AddFlags(ActivityFlags.NewTask);
            StartActivity(null, intent, -1);
            WaitIdle();
        }

        // ---------------------------------------------------------------- UI thread

        public static bool IsUiThread
        {
            get { return Thread.CurrentThread == ui; }
        }

        /// <summary>Queues the action on the UI thread.</summary>
        public static void Post(Action action)
        {
            lock (queue)
            {
                queue.Enqueue(action);
                Monitor.PulseAll(queue);
            }
        }

        /// <summary>Runs the action on the UI thread and waits for it; its exception is thrown here.</summary>
        public static void RunOnUi(Action action)
        {
            if (IsUiThread)
            {
                action();
                return;
            }
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        error = ExceptionDispatchInfo.Capture(e);
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
            error?.Throw();
        }

        public static T RunOnUi<T>(Func<T> func)
        {
            T result = default(T);
            RunOnUi(() => { result = func(); });
            return result;
        }

        /// <summary>Waits until the UI thread has run everything queued (false on timeout).</summary>
        public static bool WaitIdle(int timeoutMilliseconds = 10000)
        {
            if (IsUiThread)
                return true;
            var watch = Stopwatch.StartNew();
            lock (queue)
            {
                while (queue.Count > 0 || busy)
                {
                    int left = timeoutMilliseconds - (int)watch.ElapsedMilliseconds;
                    if (left <= 0 || ui == null)
                        return false;
                    Monitor.Wait(queue, left);
                }
            }
            return true;
        }

        static void Loop()
        {
            while (true)
            {
                Action action;
                lock (queue)
                {
                    busy = false;
                    Monitor.PulseAll(queue);
                    while (queue.Count == 0 && !stopping)
                        Monitor.Wait(queue);
                    if (stopping)
                        return;
                    action = queue.Dequeue();
                    busy = true;
                }
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Crash(e);
                }
            }
        }

        /// <summary>An exception out of the app's code on the UI thread: the app's handlers see it;
        /// unhandled, the app dies as on a phone.</summary>
        static void Crash(Exception e)
        {
            if (Android.Runtime.AndroidEnvironment.Raise(e))
            {
                Log('W', "mono-rt", "Exception handled by the app: " + e.Message);
                return;
            }
            Log('E', "AndroidRuntime", "FATAL EXCEPTION: main\n" + e);
            lock (sync)
                crashes.Add(e);
            var handler = Java.Lang.Thread.DefaultUncaughtExceptionHandler;
            if (handler != null)
            {
                try
                {
                    handler.UncaughtException(new Java.Lang.Thread(ui), e as Java.Lang.Throwable ?? new Java.Lang.Throwable(e.Message, e));
                }
                catch (Exception inner)
                {
                    Log('E', "AndroidRuntime", "Error in the uncaught exception handler: " + inner);
                }
            }
            KillApp();
        }

        /// <summary>Exceptions that ended the app.</summary>
        public static IList<Exception> Crashes
        {
            get
            {
                lock (sync)
                    return crashes.ToList();
            }
        }

        /// <summary>The app's process ends: its activities and dialogs are gone at once.</summary>
        public static void KillApp()
        {
            lock (sync)
            {
                activities.Clear();
                dialogs.Clear();
            }
            Log('I', "ActivityManager", "Process " + Package.Name + " (pid " + Pid + ") has died");
            OnAppKilled();
        }

        static partial void OnAppKilled();

        // ---------------------------------------------------------------- system services

        internal static Java.Lang.Object GetSystemService(string name)
        {
            if (name == Context.LayoutInflaterService)
                return LayoutInflater.From(App);
            lock (sync)
            {
                Java.Lang.Object service;
                if (!services.TryGetValue(name, out service))
                {
                    CreateCoreService(name, ref service);
                    if (service == null)
                        CreateSystemService(name, ref service);
                    if (service != null)
                        services[name] = service;
                }
                return service;
            }
        }

        /// <summary>The device's system services by name (Context.LocationService ...); one each.</summary>
        static partial void CreateCoreService(string name, ref Java.Lang.Object service);

        static partial void CreateSystemService(string name, ref Java.Lang.Object service);

        // ---------------------------------------------------------------- log

        internal class LogEntry
        {
            internal DateTime Time;
            internal int Tid;
            internal char Level;
            internal string Tag;
            internal string Message;

            public override string ToString()
            {
                return Time.ToString("MM-dd HH:mm:ss.fff") + " " + Pid.ToString().PadLeft(5) + " " + Tid.ToString().PadLeft(5) + " " + Level + " " + Tag.PadRight(8) + ": " + Message;
            }
        }

        /// <summary>Writes a line to the device's log (level V, D, I, W, E, F).</summary>
        public static void Log(char level, string tag, string message)
        {
            lock (sync)
                log.Add(new LogEntry { Time = DateTime.Now, Tid = Thread.CurrentThread.ManagedThreadId, Level = level, Tag = tag, Message = message });
        }

        /// <summary>The device's log in logcat's threadtime format.</summary>
        public static IList<string> LogLines
        {
            get
            {
                lock (sync)
                    return log.Select(e => e.ToString()).ToList();
            }
        }

        internal static List<LogEntry> LogSince(DateTime since)
        {
            lock (sync)
                return log.Where(e => e.Time >= since).ToList();
        }

        // ---------------------------------------------------------------- screen state

        public static IList<Activity> Activities
        {
            get
            {
                lock (sync)
                    return activities.ToList();
            }
        }

        public static Activity TopActivity
        {
            get
            {
                lock (sync)
                    return activities.LastOrDefault();
            }
        }

        /// <summary>The dialogs showing, the last one on top.</summary>
        public static IList<Dialog> Dialogs
        {
            get
            {
                lock (sync)
                    return dialogs.ToList();
            }
        }

        /// <summary>Every toast the app showed, oldest first.</summary>
        public static IList<string> Toasts
        {
            get
            {
                lock (sync)
                    return toasts.Select(t => t.Value).ToList();
            }
        }

        /// <summary>Toasts still on the screen (a short toast stays 2 seconds).</summary>
        internal static IList<string> ToastsShowing
        {
            get
            {
                lock (sync)
                    return toasts.Where(t => (DateTime.UtcNow - t.Key).TotalMilliseconds < 2000).Select(t => t.Value).ToList();
            }
        }

        internal class OpenedIntent
        {
            internal Intent Intent;
            internal Activity Requester;
            internal int RequestCode;
        }

        /// <summary>Intents the app asked the device to open (views, settings screens, shares).</summary>
        public static IList<Intent> OpenedIntents
        {
            get
            {
                lock (sync)
                    return opened.Select(o => o.Intent).ToList();
            }
        }

        internal class PermissionPrompt
        {
            internal Activity Activity;
            internal string[] Permissions;
            internal int RequestCode;
        }

        /// <summary>Permissions the app asks the user for, not yet answered.</summary>
        public static IList<string> PendingPermissions
        {
            get
            {
                lock (sync)
                    return prompts.SelectMany(p => p.Permissions).ToList();
            }
        }

        public static void ShowToast(string text)
        {
            lock (sync)
                toasts.Add(new KeyValuePair<DateTime, string>(DateTime.UtcNow, text));
            Log('I', "Toast", text);
        }

        /// <summary>A dialog takes the window focus from its activity, which gets it back when its
        /// last dialog closes.</summary>
        internal static void AddDialog(Dialog d)
        {
            lock (sync)
                dialogs.Add(d);
            Log('I', "WindowManager", "Dialog shown: " + d.title);
            var a = d.context as Activity;
            if (a != null)
                Post(() =>
                {
                    if (a.state == Android.App.ActivityState.Resumed)
                        a.PerformWindowFocusChanged(false);
                });
        }

        internal static void RemoveDialog(Dialog d)
        {
            lock (sync)
                dialogs.Remove(d);
            var a = d.context as Activity;
            if (a != null)
                Post(() =>
                {
                    if (a.state == Android.App.ActivityState.Resumed && a == TopActivity && front == null && !Dialogs.Any(x => x.context == a))
                        a.PerformWindowFocusChanged(true);
                });
        }

        internal static void AskPermissions(Activity activity, string[] permissions, int requestCode)
        {
            lock (sync)
                prompts.Add(new PermissionPrompt { Activity = activity, Permissions = permissions, RequestCode = requestCode });
            Log('I', "PermissionController", "Asking for " + string.Join(", ", permissions));
        }

        internal static bool IsGranted(string permission)
        {
            // A permission counts as granted only when its permission.<name> setting is "granted",
            // and the app's manifest is never consulted. On Android, normal permissions such as
            // INTERNET are granted at install without a prompt, and a permission the app does not
            // declare is never granted.
            return Setting("permission." + permission, "") == "granted";
        }

        // ---------------------------------------------------------------- activities

        /// <summary>An activity of the app is started on the UI thread; any other intent is handed to
        /// the device, which records it (OpenedIntents), or throws when nothing can open it.</summary>
        internal static void StartActivity(Activity from, Intent intent, int requestCode)
        {
            if (intent.Component == null)
            {
                if (intent.ResolveActivity(App.PackageManager) == null)
                    throw new ActivityNotFoundException("No Activity found to handle " + intent);
                var o = new OpenedIntent { Intent = intent, Requester = requestCode >= 0 ? from : null, RequestCode = requestCode };
                lock (sync)
                    opened.Add(o);
                Log('I', "ActivityTaskManager", "START u0 " + intent + " (opened by the device)");
                Post(() => Cover(o));
                return;
            }
            Post(() => Launch(from, intent, requestCode));
        }

        /// <summary>The screen the device opened for the app, in front of the app's activities.</summary>
        static OpenedIntent front;

        static void Cover(OpenedIntent o)
        {
            front = o;
            Activity top = TopActivity;
            if (top != null && top.state == Android.App.ActivityState.Resumed)
            {
                top.PerformWindowFocusChanged(false);
                top.PerformPause();
                top.PerformStop();
            }
        }

        static void Launch(Activity from, Intent intent, int requestCode)
        {
            front = null;
            Type type = intent.Component;
            var attr = type.GetCustomAttribute<ActivityAttribute>();
            Log('I', "ActivityTaskManager", "START u0 " + intent);
            if ((intent.Flags & ActivityFlags.ClearTask) != 0 && (intent.Flags & ActivityFlags.NewTask) != 0)
                foreach (var old in Activities.AsEnumerable().Reverse())
                    Remove(old);
            Activity top = TopActivity;
            if (attr != null && attr.LaunchMode == LaunchMode.SingleTask)
            {
                Activity existing = Activities.FirstOrDefault(a => a.GetType() == type);
                if (existing != null)
                {
                    foreach (var above in Activities.AsEnumerable().Reverse().TakeWhile(a => a != existing))
                        Remove(above);
                    if (existing.state == Android.App.ActivityState.Resumed)
                    {
                        existing.PerformWindowFocusChanged(false);
                        existing.PerformPause();
                    }
                    existing.PerformNewIntent(intent);
                    if (existing.state == Android.App.ActivityState.Stopped)
                        existing.PerformStart();
                    existing.PerformResume();
                    Focus(existing);
                    return;
                }
            }
            if (top != null && top.state == Android.App.ActivityState.Resumed)
            {
                top.PerformWindowFocusChanged(false);
                top.PerformPause();
            }
            var activity = (Activity)Activator.CreateInstance(type);
            activity.AttachBaseContext(App.BaseContext);
            activity.Intent = intent;
            activity.Title = ResourceTable.Resolve(attr?.Label);
            if (requestCode >= 0)
            {
                activity.caller = from;
                activity.requestCode = requestCode;
            }
            lock (sync)
                activities.Add(activity);
            activity.PerformCreate(null);
            activity.PerformStart();
            activity.PerformResume();
            Focus(activity);
            if (top != null && top.state != Android.App.ActivityState.Destroyed)
            {
                if (top.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
                    Remove(top);
                else if (top.state == Android.App.ActivityState.Paused)
                    top.PerformStop();
            }
        }

        /// <summary>A resumed activity has the window focus unless one of its dialogs has it.</summary>
        static void Focus(Activity a)
        {
            if (!Dialogs.Any(x => x.context == a))
                a.PerformWindowFocusChanged(true);
        }

        /// <summary>The activity leaves the stack; the one below comes back, with the result it asked for.</summary>
        internal static void FinishActivity(Activity a)
        {
            bool wasTop = a == TopActivity;
            if (!Activities.Contains(a))
                return;
            if (a.state == Android.App.ActivityState.Resumed)
            {
                a.PerformWindowFocusChanged(false);
                a.PerformPause();
            }
            lock (sync)
                activities.Remove(a);
            Activity below = TopActivity;
            if (wasTop && below != null)
            {
                if (a.caller != null && a.caller == below)
                    below.PerformActivityResult(a.requestCode, Result.Canceled, null);
                if (below.state == Android.App.ActivityState.Stopped)
                    below.PerformStart();
                if (below.state != Android.App.ActivityState.Resumed)
                {
                    below.PerformResume();
                    Focus(below);
                }
            }
            Remove(a);
        }

        /// <summary>Stops and destroys an activity and closes its dialogs.</summary>
        static void Remove(Activity a)
        {
            a.finishing = true;
            lock (sync)
                activities.Remove(a);
            if (a.state == Android.App.ActivityState.Resumed)
            {
                a.PerformWindowFocusChanged(false);
                a.PerformPause();
            }
            if (a.state == Android.App.ActivityState.Paused || a.state == Android.App.ActivityState.Started)
                a.PerformStop();
            if (a.state != Android.App.ActivityState.Destroyed)
                a.PerformDestroy();
            foreach (var d in Dialogs.Where(d => d.context == a))
                d.Dismiss();
        }

        // ---------------------------------------------------------------- the user's actions

        /// <summary>The back key: cancels the top dialog if it may be cancelled, else goes back in the
        /// top activity.</summary>
        public static void Back()
        {
            RunOnUi(() =>
            {
                if (front != null)
                {
                    ReturnFromOpened(Result.Canceled);
                    return;
                }
                Dialog d = Dialogs.LastOrDefault();
                if (d != null)
                {
                    if (d.cancelable)
                        d.Cancel();
                    return;
                }
                TopActivity?.OnBackPressed();
            });
            WaitIdle();
        }

        /// <summary>The view with that id name (android:id="@+id/name") on the screen: in the top
        /// dialog, else in the top activity.</summary>
        public static View FindView(string idName)
        {
            return RunOnUi(() => Screens().Select(v => Find(v, idName)).FirstOrDefault(v => v != null));
        }

        static IEnumerable<View> Screens()
        {
            foreach (var d in Dialogs.AsEnumerable().Reverse())
            {
                if (d.view != null)
                    yield return d.view;
                if (d.buttonBar != null)
                    yield return d.buttonBar;
            }
            if (TopActivity?.content != null)
                yield return TopActivity.content;
        }

        static View Find(View v, string idName)
        {
            if (v.idName == idName)
                return v;
            var g = v as ViewGroup;
            if (g != null)
                foreach (var c in g.children.ToList())
                {
                    var found = Find(c, idName);
                    if (found != null)
                        return found;
                }
            return null;
        }

        static View Require(string idName)
        {
            View v = FindView(idName);
            if (v == null)
                throw new InvalidOperationException("No view '" + idName + "' on the screen");
            return v;
        }

        /// <summary>Taps a shown, enabled view.</summary>
        public static void Tap(View view)
        {
            RunOnUi(() =>
            {
                if (!view.IsShown || !view.Enabled)
                    throw new InvalidOperationException("The view is not shown or not enabled");
                view.PerformClick();
            });
            WaitIdle();
        }

        public static void Tap(string idName)
        {
            Tap(Require(idName));
        }

        /// <summary>Types text into a field (replacing what it held).</summary>
        public static void Type(View view, string text)
        {
            RunOnUi(() =>
            {
                var t = (TextView)view;
                if (!t.IsShown || !t.Enabled)
                    throw new InvalidOperationException("The field is not shown or not enabled");
                t.Text = text;
                t.SelectionStart = t.SelectionEnd = text.Length;
            });
            WaitIdle();
        }

        public static void Type(string idName, string text)
        {
            Type(Require(idName), text);
        }

        /// <summary>Types text into the (first) field of the top dialog.</summary>
        public static void TypeInDialog(string text)
        {
            Dialog d = TopDialog();
            View field = RunOnUi(() => Fields(d.view).FirstOrDefault());
            if (field == null)
                throw new InvalidOperationException("The dialog has no field");
            Type(field, text);
        }

        static IEnumerable<View> Fields(View v)
        {
            if (v is EditText)
                yield return v;
            var g = v as ViewGroup;
            if (g != null)
                foreach (var c in g.children.ToList())
                    foreach (var f in Fields(c))
                        yield return f;
        }

        static Dialog TopDialog()
        {
            Dialog d = Dialogs.LastOrDefault();
            if (d == null)
                throw new InvalidOperationException("No dialog on the screen");
            return d;
        }

        /// <summary>Presses a button of the top dialog by its text.</summary>
        public static void PressButton(string text)
        {
            Dialog d = TopDialog();
            var b = d.buttons.FirstOrDefault(kv => kv.Value.Text == text);
            if (b.Value == null)
                throw new InvalidOperationException("The dialog has no button '" + text + "'");
            Tap(b.Value.View);
        }

        /// <summary>Taps an item of the top dialog's list.</summary>
        public static void PickItem(int index)
        {
            Dialog d = TopDialog();
            RunOnUi(() => DialogSpec.PickItem(d, index));
            WaitIdle();
        }

        /// <summary>Sets the date picker of the top dialog.</summary>
        public static void SetDate(DateTime date)
        {
            var d = (DatePickerDialog)TopDialog();
            RunOnUi(() =>
            {
                d.year = date.Year;
                d.month = date.Month - 1;
                d.day = date.Day;
            });
        }

        /// <summary>Sets the time picker of the top dialog.</summary>
        public static void SetTime(int hourOfDay, int minute)
        {
            var d = (TimePickerDialog)TopDialog();
            RunOnUi(() =>
            {
                d.hour = hourOfDay;
                d.minute = minute;
            });
        }

        /// <summary>Picks an item of the top activity's options menu (or the action bar's home/up:
        /// Android.Resource.Id.Home).</summary>
        public static void PickMenuItem(int itemId)
        {
            RunOnUi(() =>
            {
                Activity a = TopActivity;
                a.OnPrepareOptionsMenu(a.menu);
                IMenuItem item = a.menu.Find(itemId);
                if (item == null)
                    throw new InvalidOperationException("No menu item " + itemId);
                a.OnOptionsItemSelected(item);
            });
            WaitIdle();
        }

        public static void PickMenuItem(string title)
        {
            int id = RunOnUi(() =>
            {
                Activity a = TopActivity;
                a.OnPrepareOptionsMenu(a.menu);
                var item = a.menu.items.FirstOrDefault(i => i.Title == title && i.Visible && i.Enabled);
                if (item == null)
                    throw new InvalidOperationException("No enabled menu item '" + title + "'");
                return item.ItemId;
            });
            PickMenuItem(id);
        }

        /// <summary>The user answers the oldest permission prompt.</summary>
        public static void AnswerPermissions(bool grant)
        {
            PermissionPrompt p;
            lock (sync)
            {
                p = prompts.FirstOrDefault();
                if (p == null)
                    throw new InvalidOperationException("No permission prompt");
                prompts.Remove(p);
            }
            foreach (var name in p.Permissions)
                SetSetting("permission." + name, grant ? "granted" : "denied");
            var results = p.Permissions.Select(n => IsGranted(n) ? Permission.Granted : Permission.Denied).ToArray();
            RunOnUi(() => p.Activity.OnRequestPermissionsResult(p.RequestCode, p.Permissions, results));
            WaitIdle();
        }

        /// <summary>The user comes back from the screen the device opened for the app (Back gives
        /// Canceled): the app's top activity resumes, getting the result if it asked for one.</summary>
        public static void ReturnFromOpened(Result result)
        {
            RunOnUi(() =>
            {
                OpenedIntent o = front;
                if (o == null)
                    throw new InvalidOperationException("The device shows no screen of its own");
                front = null;
                Activity top = TopActivity;
                if (top == null)
                    return;
                if (o.Requester == top)
                    top.PerformActivityResult(o.RequestCode, result, null);
                if (top.state == Android.App.ActivityState.Stopped)
                    top.PerformStart();
                if (top.state != Android.App.ActivityState.Resumed)
                {
                    top.PerformResume();
                    Focus(top);
                }
            });
            WaitIdle();
        }
    }
}
