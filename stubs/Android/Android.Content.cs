// Stand-in for Android.Content, Android.Content.PM and Android.Content.Res: Context (the device's
// app context is StandIn.DeviceContext), Intent, shared preferences kept in files, the package
// manager answering from the app's manifest, resources from the app's Resources/ folder.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;

namespace Android.Content
{
    public abstract partial class Context : Java.Lang.Object
    {
        public const string AlarmService = "alarm";
        public const string AudioService = "audio";
        public const string ConnectivityService = "connectivity";
        public const string LayoutInflaterService = "layout_inflater";
        public const string LocationService = "location";
        public const string NotificationService = "notification";
        public const string PowerService = "power";
        public const string TelephonyService = "phone";
        public const string VibratorService = "vibrator";
        public const string WifiService = "wifi";

        public abstract Context ApplicationContext { get; }

        public abstract ApplicationInfo ApplicationInfo { get; }

        public abstract ContentResolver ContentResolver { get; }

        public abstract Java.IO.File FilesDir { get; }

        public abstract PackageManager PackageManager { get; }

        public abstract string PackageName { get; }

        public abstract Resources Resources { get; }

        public abstract Java.IO.File[] GetExternalCacheDirs();

        public abstract Java.IO.File GetExternalFilesDir(string type);

        public abstract ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode);

        public abstract Java.Lang.Object GetSystemService(string name);

        public abstract void StartActivity(Intent intent);

        public string GetString(int resId)
        {
            return Resources.GetString(resId);
        }

        public string GetText(int resId)
        {
            return Resources.GetString(resId);
        }
    }

    public partial class ContextWrapper : Context
    {
        Context mBase;

        public ContextWrapper(Context @base)
        {
            mBase = @base;
        }

        internal void AttachBaseContext(Context @base)
        {
            mBase = @base;
        }

        public virtual Context BaseContext
        {
            get { return mBase; }
        }

        public override Context ApplicationContext
        {
            get { return mBase.ApplicationContext; }
        }

        public override ApplicationInfo ApplicationInfo
        {
            get { return mBase.ApplicationInfo; }
        }

        public override ContentResolver ContentResolver
        {
            get { return mBase.ContentResolver; }
        }

        public override Java.IO.File FilesDir
        {
            get { return mBase.FilesDir; }
        }

        public override PackageManager PackageManager
        {
            get { return mBase.PackageManager; }
        }

        public override string PackageName
        {
            get { return mBase.PackageName; }
        }

        public override Resources Resources
        {
            get { return mBase.Resources; }
        }

        public override Java.IO.File[] GetExternalCacheDirs()
        {
            return mBase.GetExternalCacheDirs();
        }

        public override Java.IO.File GetExternalFilesDir(string type)
        {
            return mBase.GetExternalFilesDir(type);
        }

        public override ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            return mBase.GetSharedPreferences(name, mode);
        }

        public override Java.Lang.Object GetSystemService(string name)
        {
            return mBase.GetSystemService(name);
        }

        public override void StartActivity(Intent intent)
        {
            mBase.StartActivity(intent);
        }
    }

    public enum FileCreationMode
    {
        Private = 0,
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 1,
        ClearTask = 32768,
        NewTask = 268435456,
    }

    public sealed partial class ComponentName : Java.Lang.Object
    {
        public ComponentName(string pkg, string cls)
        {
            PackageName = pkg;
            ClassName = cls;
        }

        internal string PackageName { get; }

        internal string ClassName { get; }

        public override string ToString()
        {
            return "ComponentInfo{" + PackageName + "/" + ClassName + "}";
        }
    }

    /// <summary>What to start: an app class (Component) or an action for the device to open.</summary>
    public partial class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        internal const string ActionChooser = "android.intent.action.CHOOSER";
        internal const string ExtraIntent = "android.intent.extra.INTENT";
        internal const string ExtraTitle = "android.intent.extra.TITLE";

        internal Bundle extras;

        public Intent()
        {
        }

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        internal string Action { get; set; }

        internal Android.Net.Uri Data { get; set; }

        internal string MimeType { get; set; }

        internal Type Component { get; set; }

        internal ActivityFlags Flags { get; set; }

        public virtual Bundle Extras
        {
            get { return extras == null ? null : new Bundle(extras); }
        }

        Bundle Put(string name, object value)
        {
            if (extras == null)
                extras = new Bundle();
            extras.values[name] = value;
            return extras;
        }

        public virtual Intent PutExtra(string name, IParcelable value)
        {
            Put(name, value);
            return this;
        }

        public virtual Intent PutExtra(string name, bool value)
        {
            Put(name, value);
            return this;
        }

        public virtual Intent PutExtra(string name, int value)
        {
            Put(name, value);
            return this;
        }

        public virtual Intent PutExtra(string name, string value)
        {
            Put(name, value);
            return this;
        }

        public virtual Intent PutExtra(string name, string[] value)
        {
            Put(name, value);
            return this;
        }

        public virtual Intent PutExtras(Bundle extras)
        {
            if (extras != null)
                foreach (var kv in extras.values)
                    Put(kv.Key, kv.Value);
            return this;
        }

        public virtual Intent PutExtras(Intent src)
        {
            return PutExtras(src.extras);
        }

        public virtual bool GetBooleanExtra(string name, bool defaultValue)
        {
            return extras == null ? defaultValue : extras.Get(name, defaultValue);
        }

        public virtual int GetIntExtra(string name, int defaultValue)
        {
            return extras == null ? defaultValue : extras.Get(name, defaultValue);
        }

        public virtual string GetStringExtra(string name)
        {
            return extras == null ? null : extras.Get<string>(name, null);
        }

        public virtual Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public virtual Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public virtual Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetClass(Context packageContext, Type type)
        {
            Component = type;
            return this;
        }

        public virtual Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            MimeType = type;
            return this;
        }

        public virtual Intent SetType(string type)
        {
            MimeType = type;
            return this;
        }

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.PutExtra(ExtraIntent, target);
            // In this stub the title is always put, even when it is null, and the target's URI
            // grant flags are not copied onto the chooser. Android adds the title only when it is
            // non-null and carries the target's read and write grant flags over to the chooser.
            chooser.PutExtra(ExtraTitle, title);
            return chooser;
        }

        /// <summary>The app's own class, or the device when it has something to open the action
        /// with (every action, unless device.settings says intent.&lt;action&gt;=none).</summary>
        public virtual ComponentName ResolveActivity(PackageManager pm)
        {
            if (Component != null)
                return new ComponentName(StandIn.Device.Package.Name, Component.FullName);
            if (Action == null || StandIn.Device.Setting("intent." + Action, "") == "none")
                return null;
            return new ComponentName("device", Action);
        }

        public override string ToString()
        {
            var parts = new List<string>();
            if (Action != null)
                parts.Add("act=" + Action);
            if (Data != null)
                parts.Add("dat=" + Data);
            if (MimeType != null)
                parts.Add("typ=" + MimeType);
            if (Flags != 0)
                parts.Add("flg=0x" + ((int)Flags).ToString("x"));
            if (Component != null)
                parts.Add("cmp=" + Component.FullName);
            if (extras != null)
                parts.Add("(has extras: " + string.Join(", ", extras.values.Select(kv => kv.Key + "=" + (kv.Value is string[] ? "[" + string.Join(", ", (string[])kv.Value) + "]" : kv.Value))) + ")");
            return "Intent { " + string.Join(" ", parts) + " }";
        }
    }

    public partial class ActivityNotFoundException : Android.Util.AndroidRuntimeException
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }

    public partial interface IDialogInterface : Android.Runtime.IJavaObject
    {
        void Cancel();

        void Dismiss();
    }

    public enum DialogButtonType
    {
        Positive = -1,
        Negative = -2,
        Neutral = -3,
    }

    public partial class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }

    public partial class DialogMultiChoiceClickEventArgs : DialogClickEventArgs
    {
        public DialogMultiChoiceClickEventArgs(int which, bool isChecked) : base(which)
        {
            IsChecked = isChecked;
        }

        public bool IsChecked { get; }
    }

    public partial interface ISharedPreferences : Android.Runtime.IJavaObject
    {
        ISharedPreferencesEditor Edit();

        bool GetBoolean(string key, bool defValue);

        float GetFloat(string key, float defValue);

        int GetInt(string key, int defValue);

        long GetLong(string key, long defValue);

        string GetString(string key, string defValue);
    }

    public partial interface ISharedPreferencesEditor : Android.Runtime.IJavaObject
    {
        bool Commit();

        ISharedPreferencesEditor PutBoolean(string key, bool value);

        ISharedPreferencesEditor PutFloat(string key, float value);

        ISharedPreferencesEditor PutInt(string key, int value);

        ISharedPreferencesEditor PutLong(string key, long value);

        ISharedPreferencesEditor PutString(string key, string value);

        ISharedPreferencesEditor Remove(string key);
    }

    /// <summary>Content uris the device knows: the app's FileProvider files (content://&lt;authority&gt;/files/...).</summary>
    public abstract partial class ContentResolver : Java.Lang.Object
    {
        public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            string path = StandIn.DeviceContentResolver.FileOf(uri);
            // A missing file gives a null cursor in this stub, unlike Android's FileProvider,
            // which still answers with a row whose size is 0.
            if (path == null || !System.IO.File.Exists(path))
                return null;
            var info = new System.IO.FileInfo(path);
            var columns = projection ?? new[] { "_display_name", "_size" };
            // A requested column other than _display_name and _size stays in the cursor with a
            // null value here, whereas Android's FileProvider leaves such columns out of the
            // cursor.
            var row = columns.Select(c => c == "_display_name" ? info.Name : c == "_size" ? (object)info.Length : null).ToArray();
            return new StandIn.RowsCursor(columns, new List<object[]> { row });
        }
    }
}

namespace Android.Content.PM
{
    public partial class PackageItemInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
    }

    public partial class ApplicationInfo : PackageItemInfo
    {
        public int Uid { get; set; }
    }

    public partial class PackageInfo : Java.Lang.Object
    {
        public int VersionCode { get; set; }

        public string VersionName { get; set; }
    }

    [Flags]
    public enum PackageInfoFlags
    {
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    [Flags]
    public enum ConfigChanges
    {
        Keyboard = 16,
        KeyboardHidden = 32,
        Orientation = 128,
        ScreenSize = 1024,
    }

    public enum LaunchMode
    {
        SingleTask = 2,
    }

    /// <summary>Answers for the app installed on the device (its AndroidManifest.xml).</summary>
    public abstract partial class PackageManager : Java.Lang.Object
    {
        public abstract PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags);

        public abstract string GetInstallerPackageName(string packageName);
    }
}

namespace Android.Content.Res
{
    /// <summary>The app's resources: values from Resources/values/*.xml beside the registered
    /// assemblies, found by the numbers of their Resource classes.</summary>
    public partial class Resources : Java.Lang.Object
    {
        internal Resources()
        {
        }

        public virtual string GetString(int id)
        {
            return StandIn.ResourceTable.GetString(id);
        }

        public virtual string[] GetStringArray(int id)
        {
            return StandIn.ResourceTable.GetArray(id);
        }

        public virtual int[] GetIntArray(int id)
        {
            return StandIn.ResourceTable.GetArray(id).Select(s => int.Parse(s.Trim())).ToArray();
        }
    }

    public partial class ColorStateList : Java.Lang.Object
    {
        internal readonly int color;

        ColorStateList(int color)
        {
            this.color = color;
        }

        public static ColorStateList ValueOf(Android.Graphics.Color color)
        {
            return new ColorStateList(color);
        }
    }
}
