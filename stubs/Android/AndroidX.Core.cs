// Stand-in for AndroidX.Core (ContextCompat, ActivityCompat permission prompts, FileProvider content
// uris, IntentCompat, PackageManagerCompat), AndroidX.Collection.LruCache, Material's Snackbar (shown
// on the device's screen) and Guava's ListenableFuture.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.Views;
using Java.Util.Concurrent;

namespace AndroidX.Core.Content
{
    public partial class ContextCompat : Java.Lang.Object
    {
        /// <summary>Granted (0) when the device's user granted it, else Denied (-1).</summary>
        public static int CheckSelfPermission(Context context, string permission)
        {
            return (int)(StandIn.Device.IsGranted(permission) ? Permission.Granted : Permission.Denied);
        }

        public static int GetColor(Context context, int id)
        {
            return StandIn.ResourceTable.GetColor(id);
        }

        public static Drawable GetDrawable(Context context, int id)
        {
            return new Drawable(StandIn.ResourceTable.NameOf(id).Value);
        }

        /// <summary>Runs the commands on the UI thread.</summary>
        public static IExecutor GetMainExecutor(Context context)
        {
            return new StandIn.MainExecutor();
        }
    }

    /// <summary>content:// uris for the app's files under the authorities its manifest declares.</summary>
    public partial class FileProvider : Java.Lang.Object
    {
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            if (!StandIn.Device.Package.Authorities.Contains(authority))
                throw new Java.Lang.IllegalArgumentException("Couldn't find meta-data for provider with authority " + authority);
            return Android.Net.Uri.Parse(StandIn.DeviceContentResolver.UriOf(authority, file.AbsolutePath));
        }
    }

    public partial class IntentCompat : Java.Lang.Object
    {
        internal const string ActionAutoRevokePermissions = "android.intent.action.AUTO_REVOKE_PERMISSIONS";

        public static Intent CreateManageUnusedAppRestrictionsIntent(Context context, string packageName)
        {
            return new Intent(ActionAutoRevokePermissions, Android.Net.Uri.Parse("package:" + packageName));
        }
    }

    /// <summary>Whether the device may take unused apps' permissions away: device.settings
    /// unused_app_restrictions (0 error, 1 not available, 2 disabled, 3-5 enabled).</summary>
    public partial class PackageManagerCompat : Java.Lang.Object
    {
        public static Google.Common.Util.Concurrent.IListenableFuture GetUnusedAppRestrictionsStatus(Context context)
        {
            // The future is already done when returned, holding the device setting or 5 when it is
            // unset, so any listener runs through its executor as soon as it is added.
            return new StandIn.DoneFuture(new Java.Lang.Boxed(int.Parse(StandIn.Device.Setting("unused_app_restrictions", "5"))));
        }
    }
}

namespace AndroidX.Core.App
{
    public partial class ActivityCompat : AndroidX.Core.Content.ContextCompat
    {
        /// <summary>Asks the device's user (Device.PendingPermissions / AnswerPermissions); when all are
        /// granted already the answer comes at once.</summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            if (permissions.All(StandIn.Device.IsGranted))
            {
                var results = permissions.Select(p => Permission.Granted).ToArray();
                StandIn.Device.Post(() => activity.OnRequestPermissionsResult(requestCode, permissions, results));
                return;
            }
            StandIn.Device.AskPermissions(activity, permissions, requestCode);
        }
    }
}

namespace AndroidX.Collection
{
    public partial class LruCache : Java.Lang.Object
    {
        readonly int maxSize;

        public LruCache(int maxSize)
        {
            if (maxSize <= 0)
                throw new Java.Lang.IllegalArgumentException("maxSize <= 0");
            this.maxSize = maxSize;
        }

        protected virtual int SizeOf(Java.Lang.Object key, Java.Lang.Object value)
        {
            return 1;
        }
    }
}

namespace Google.Android.Material.Snackbar
{
    /// <summary>A message at the bottom of the screen (Device.Snackbars) with one action button;
    /// short and long ones go away by themselves.</summary>
    public partial class Snackbar : Java.Lang.Object
    {
        public const int LengthIndefinite = -2;
        public const int LengthLong = 0;
        public const int LengthShort = -1;

        internal readonly string text;
        readonly int duration;
        internal string actionText;

        Snackbar(View view, string text, int duration)
        {
            this.text = text;
            this.duration = duration;
        }

        public static Snackbar Make(View view, string text, int duration)
        {
            // The view is ignored, while Material searches up from it for a parent to attach the
            // bar to.
            return new Snackbar(view, text, duration);
        }

        public Snackbar SetAction(string text, Action<View> clickHandler)
        {
            // The click handler is dropped and never called, unlike Material, which calls it when
            // the action is tapped and then dismisses the bar.
            actionText = text;
            return this;
        }

        public virtual void Show()
        {
            StandIn.Device.ShowSnackbar(this);
            if (duration != LengthIndefinite)
            {
                var timer = new System.Threading.Timer(_ => StandIn.Device.Post(Dismiss));
                // Any duration other than indefinite or long lasts 1500 ms, so a custom length in
                // milliseconds, which Material honors, acts as short here.
                timer.Change(duration == LengthLong ? 2750 : 1500, System.Threading.Timeout.Infinite);
            }
        }

        public virtual void Dismiss()
        {
            StandIn.Device.HideSnackbar(this);
        }
    }
}

namespace Google.Common.Util.Concurrent
{
    public partial interface IListenableFuture : IFuture
    {
        void AddListener(Java.Lang.IRunnable listener, IExecutor executor);
    }
}

namespace StandIn
{
    internal sealed class MainExecutor : Java.Lang.Object, IExecutor
    {
        public void Execute(Java.Lang.IRunnable command)
        {
            Device.Post(command.Run);
        }
    }

    /// <summary>A future that already holds its value.</summary>
    internal sealed class DoneFuture : Java.Lang.Object, Google.Common.Util.Concurrent.IListenableFuture
    {
        readonly Java.Lang.Object value;

        internal DoneFuture(Java.Lang.Object value)
        {
            this.value = value;
        }

        public Java.Lang.Object Get()
        {
            return value;
        }

        public void AddListener(Java.Lang.IRunnable listener, IExecutor executor)
        {
            executor.Execute(listener);
        }
    }

    public static partial class Device
    {
        static readonly List<Google.Android.Material.Snackbar.Snackbar> snackbars = new List<Google.Android.Material.Snackbar.Snackbar>();

        /// <summary>Snackbar texts on the screen.</summary>
        public static IList<string> Snackbars
        {
            get
            {
                lock (snackbars)
                    return snackbars.Select(s => s.text).ToList();
            }
        }

        internal static void ShowSnackbar(Google.Android.Material.Snackbar.Snackbar s)
        {
            lock (snackbars)
            {
                snackbars.Clear();
                snackbars.Add(s);
            }
            Log('I', "Snackbar", s.text);
        }

        internal static void HideSnackbar(Google.Android.Material.Snackbar.Snackbar s)
        {
            lock (snackbars)
                snackbars.Remove(s);
        }
    }
}
