// Stand-in for the Android device's user: the actions a person at the phone takes beyond single taps and
// typing (rows of lists, spinner items, views found by their text, the home key and the app's icon, the
// answer on a settings screen the device opened for the app) and time passing at once on the device's
// clock. The device host (stubs/Device) and the app's tests act through these.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Views;
using Android.Widget;

namespace StandIn
{
    public static partial class Device
    {
        /// <summary>The shown views with that id name, in screen order (each row of a list has its own).</summary>
        public static IList<View> FindViews(string idName)
        {
            return RunOnUi(() => Screens().SelectMany(v => All(v)).Where(v => v.idName == idName && v.IsShown).ToList());
        }

        static IEnumerable<View> All(View v)
        {
            yield return v;
            var g = v as ViewGroup;
            if (g != null)
                foreach (var c in g.children.ToList())
                    foreach (var d in All(c))
                        yield return d;
        }

        /// <summary>Taps the index-th shown view with that id name (0 the first).</summary>
        public static void Tap(string idName, int index)
        {
            IList<View> views = FindViews(idName);
            if (index >= views.Count)
                throw new InvalidOperationException("No view '" + idName + "' number " + index + " on the screen");
            Tap(views[index]);
        }

        /// <summary>Taps the shown text (a preference, a tab, a row): the view showing it, or the nearest
        /// parent that takes taps.</summary>
        public static void TapText(string text)
        {
            View target = RunOnUi(() =>
            {
                var shown = Screens().SelectMany(v => All(v)).FirstOrDefault(v => v is TextView && v.IsShown && ((TextView)v).Text == text);
                if (shown == null)
                    throw new InvalidOperationException("No text \"" + text + "\" on the screen");
                for (View v = shown; v != null; v = v.Parent as View)
                    if (Taps(v))
                        return v;
                throw new InvalidOperationException("Nothing takes a tap on \"" + text + "\"");
            });
            Tap(target);
        }

        static bool Taps(View v)
        {
            var click = typeof(View).GetField("Click", BindingFlags.Instance | BindingFlags.NonPublic);
            return click.GetValue(v) != null;
        }

        /// <summary>Taps row n (0 the first) of a list (ListView or RecyclerView).</summary>
        public static void TapRow(string listIdName, int position)
        {
            var list = Require(listIdName) as ViewGroup;
            View row = RunOnUi(() => list != null && position < list.children.Count ? list.children[position] : null);
            if (row == null)
                throw new InvalidOperationException("No row " + position + " in '" + listIdName + "'");
            Tap(row);
        }

        /// <summary>Picks item n (0 the first) of a spinner: opens its list and taps the item.</summary>
        public static void Pick(string spinnerIdName, int position)
        {
            Tap(spinnerIdName);
            PickItem(position);
        }

        /// <summary>The home key: the app goes to the background (its top activity is paused and stopped).</summary>
        public static void Home()
        {
            RunOnUi(() =>
            {
                Activity top = TopActivity;
                if (front == null && top != null && top.state == ActivityState.Resumed)
                {
                    top.PerformWindowFocusChanged(false);
                    top.PerformPause();
                    top.PerformStop();
                }
            });
            WaitIdle();
        }

        /// <summary>The app's icon: its activities come back to the front; when none is left, the launcher
        /// activity starts again.</summary>
        public static void OpenApp()
        {
            Assembly app = Assemblies.FirstOrDefault(a => a.GetTypes().Any(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true));
            if (TopActivity == null)
            {
                Launch(app);
                return;
            }
            RunOnUi(() =>
            {
                Activity top = TopActivity;
                if (front != null || top.state == ActivityState.Resumed)
                    return;
                if (top.state == ActivityState.Stopped)
                    top.PerformStart();
                top.PerformResume();
                top.PerformWindowFocusChanged(true);
            });
            WaitIdle();
        }

        /// <summary>The user answers the settings screen the device opened for the app: allowing sets what that
        /// screen stands for (battery exemption, do-not-disturb access, the channels passing do not disturb,
        /// notifications on, unused-app restrictions off); then back to the app with Ok (allowed) or Canceled.</summary>
        public static void AnswerOpened(bool allow)
        {
            string action = RunOnUi(() =>
            {
                if (front == null)
                    throw new InvalidOperationException("The device shows no screen of its own");
                return front.Intent.Action;
            });
            if (allow)
                switch (action)
                {
                    case "android.settings.REQUEST_IGNORE_BATTERY_OPTIMIZATIONS":
                        SetSetting("battery.ignore_optimizations", "true");
                        break;
                    case "android.settings.NOTIFICATION_POLICY_ACCESS_SETTINGS":
                        SetSetting("notifications.policy_access", "true");
                        break;
                    case "android.settings.ZEN_MODE_PRIORITY_SETTINGS":
                        var manager = (NotificationManager)GetSystemService(Android.Content.Context.NotificationService);
                        foreach (var channel in manager.Channels)
                            channel.SetBypassDnd(true);
                        break;
                    case "android.settings.APP_NOTIFICATION_SETTINGS":
                        SetSetting("permission.android.permission.POST_NOTIFICATIONS", "granted");
                        SetSetting("notifications.enabled", "true");
                        break;
                    case "android.intent.action.AUTO_REVOKE_PERMISSIONS":
                        SetSetting("unused_app_restrictions", "2");
                        break;
                }
            ReturnFromOpened(allow ? Result.Ok : Result.Canceled);
        }

        /// <summary>Time let pass at once on the device's elapsed-time clock, in milliseconds.</summary>
        internal static long TimePassed;

        /// <summary>Lets time pass at once on the device's elapsed-time clock (as while it sleeps): the alarms due
        /// by then fire.</summary>
        public static void PassTime(TimeSpan time)
        {
            Interlocked.Add(ref TimePassed, (long)time.TotalMilliseconds);
            Alarms.Wake();
            WaitIdle();
        }
    }

    public static partial class Alarms
    {
        internal static void Wake()
        {
            lock (sync)
                Monitor.PulseAll(sync);
        }
    }
}
