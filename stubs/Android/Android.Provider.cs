// Stand-in for Android.Provider (MediaStore and Settings constants; Settings.Global read from
// device.settings "global.<name>") and Android.Webkit.MimeTypeMap (the platform's extension table).
using System.Collections.Generic;

namespace Android.Provider
{
    public sealed partial class MediaStore : Java.Lang.Object
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";

        public abstract partial class MediaColumns : Java.Lang.Object
        {
            public const string DisplayName = "_display_name";
        }
    }

    public sealed partial class Settings : Java.Lang.Object
    {
        public const string ActionNotificationPolicyAccessSettings = "android.settings.NOTIFICATION_POLICY_ACCESS_SETTINGS";
        public const string ActionRequestIgnoreBatteryOptimizations = "android.settings.REQUEST_IGNORE_BATTERY_OPTIMIZATIONS";
        public const string ActionZenModePrioritySettings = "android.settings.ZEN_MODE_PRIORITY_SETTINGS";

        public sealed partial class Global : Java.Lang.Object
        {
            /// <summary>A global setting of the device; missing ones throw, as on Android.</summary>
            public static int GetInt(Android.Content.ContentResolver cr, string name)
            {
                string v = StandIn.Device.Setting("global." + name, null);
                if (v == null)
                    throw new SettingNotFoundException(name);
                // A value that is not an integer makes int.Parse throw FormatException here,
                // whereas Android turns it into SettingNotFoundException.
                return int.Parse(v);
            }
        }

        /// <summary>
        /// Android's Settings.SettingNotFoundException is a public checked AndroidException. This
        /// one is internal and derives from AndroidRuntimeException.
        /// </summary>
        internal sealed class SettingNotFoundException : Android.Util.AndroidRuntimeException
        {
            internal SettingNotFoundException(string name) : base(name)
            {
            }
        }
    }
}

namespace Android.Webkit
{
    public partial class MimeTypeMap : Java.Lang.Object
    {
        /// <summary>
        /// Only these extensions are known here. The platform's table holds many more, so other
        /// extensions give null.
        /// </summary>
        static readonly Dictionary<string, string> types = new Dictionary<string, string>
        {
            { "apk", "application/vnd.android.package-archive" },
            { "bmp", "image/bmp" },
            { "csv", "text/comma-separated-values" },
            { "doc", "application/msword" },
            { "docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document" },
            { "gif", "image/gif" },
            { "htm", "text/html" },
            { "html", "text/html" },
            { "jpeg", "image/jpeg" },
            { "jpg", "image/jpeg" },
            { "json", "application/json" },
            { "mp3", "audio/mpeg" },
            { "mp4", "video/mp4" },
            { "ogg", "audio/ogg" },
            { "pdf", "application/pdf" },
            { "png", "image/png" },
            { "txt", "text/plain" },
            { "wav", "audio/x-wav" },
            { "xls", "application/vnd.ms-excel" },
            { "xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" },
            { "xml", "text/xml" },
            { "zip", "application/zip" },
        };

        MimeTypeMap()
        {
        }

        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

        /// <summary>The MIME type of an extension (without the dot), null when unknown.</summary>
        public virtual string GetMimeTypeFromExtension(string extension)
        {
            string type;
            return extension != null && types.TryGetValue(extension.ToLowerInvariant(), out type) ? type : null;
        }
    }
}

namespace Android.Icu.Util
{
    /// <summary>Placeholder: the namespace is imported, none of its types is used.</summary>
    internal static class Placeholder
    {
    }
}
