/*
 * Shows the state of the app's notification, do-not-disturb, unused-app-restriction and
 * battery-optimization settings. Each appears as a checkbox icon, a text and a button that opens
 * the matching system settings screen. OnCreate only finds the views and wires the buttons.
 * UpdateGUI reads the current state and runs in every OnResume, so returning from a settings
 * screen refreshes the page. The unused-app-restriction status arrives asynchronously through
 * UnusedPermissionsListener, which calls ShowUnusedAppRestrictionsStatus on the main thread; rows
 * for settings the device's Android version lacks are hidden.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using AndroidX.Core.App;
using AndroidX.Core.Content;

using Google.Common.Util.Concurrent;

using Java.Util.Concurrent;

using Object = Java.Lang.Object;

using PelmeRia.General;

namespace PelmeRia.GUI
{
    [Activity]
    public class ActivityPermissions : ActivityBase
    {
        /// <summary>
        /// Id of the notification channel whose importance and do-not-disturb bypass are checked in
        /// UpdateGUI.
        /// </summary>
        const string NotificationChannelId = "ZalvenexNotificationChannel";
        /// <summary>
        /// Status values compared with the int delivered by the unused-app-restriction future; any
        /// other value except these two is shown as restrictions on.
        /// </summary>
        internal const int UnusedAppRestrictionsFeatureNotAvailable = 1;
        internal const int UnusedAppRestrictionsDisabled = 2;

        /// <summary>
        /// Each setting has a text, a status icon and a button. The icon shows a check mark when
        /// the setting is in the state the app asks for.
        /// </summary>
        TextView tvPermissionNotifications;
        ImageView ivPermissionNotifications;
        Button btnChangeNotificationPermissions;

        TextView tvPermissionDoNotDisturbChange;
        ImageView ivPermissionStatusDoNotDisturbChange;
        Button btnPermissionDoNotDisturbChange;

        TextView tvPermissionDoNotDisturbExclusion;
        ImageView ivPermissionStatusDoNotDisturbExclusion;
        Button btnPermissionDoNotDisturbExclusion;

        TextView tvRemoveUnusedPermissions;
        ImageView ivRemoveUnusedPermissions;
        Button btnChangeRemoveUnusedPermissions;

        ImageView ivBatteryOptimized;
        TextView tvBatteryOptimized;
        Button btnChangeBatteryOptimized;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.permissions);
            Title = Strings.Permissions;

            tvPermissionNotifications = FindViewById<TextView>(Resource.Id.tvPermissionNotifications);
            ivPermissionNotifications = FindViewById<ImageView>(Resource.Id.ivPermissionNotifications);
            btnChangeNotificationPermissions = FindViewById<Button>(Resource.Id.btnChangeNotificationPermissions);
            btnChangeNotificationPermissions.Click += BtnChangeNotificationPermissions_Click;

            tvPermissionDoNotDisturbChange = FindViewById<TextView>(Resource.Id.tvPermissionDoNotDisturbChange);
            ivPermissionStatusDoNotDisturbChange = FindViewById<ImageView>(Resource.Id.ivPermissionDoNotDisturbChange);
            btnPermissionDoNotDisturbChange = FindViewById<Button>(Resource.Id.btnChangeStatusDoNotDisturbChange);
            btnPermissionDoNotDisturbChange.Click += BtnPermissionDoNotDisturbChange_Click;

            tvPermissionDoNotDisturbExclusion = FindViewById<TextView>(Resource.Id.tvPermissionDoNotDisturbExclusion);
            ivPermissionStatusDoNotDisturbExclusion = FindViewById<ImageView>(Resource.Id.ivPermissionDoNotDisturbExclusion);
            btnPermissionDoNotDisturbExclusion = FindViewById<Button>(Resource.Id.btnChangeStatusDoNotDisturbExclusion);
            btnPermissionDoNotDisturbExclusion.Click += BtnPermissionDoNotDisturbExclusion_Click;

            tvRemoveUnusedPermissions = FindViewById<TextView>(Resource.Id.tvRemoveUnusedPermissions);
            ivRemoveUnusedPermissions = FindViewById<ImageView>(Resource.Id.ivRemoveUnusedPermissions);
            btnChangeRemoveUnusedPermissions = FindViewById<Button>(Resource.Id.btnChangeRemoveUnusedPermissions);
            btnChangeRemoveUnusedPermissions.Click += BtnChangeRemoveUnusedPermissions_Click;

            ivBatteryOptimized = FindViewById<ImageView>(Resource.Id.ivBatteryOptimized);
            tvBatteryOptimized = FindViewById<TextView>(Resource.Id.tvBatteryOptimized);
            btnChangeBatteryOptimized = FindViewById<Button>(Resource.Id.btnChangeBatteryOptimized);
            btnChangeBatteryOptimized.Click += BtnChangeBatteryOptimized_Click;

            SupportActionBar!.SetDisplayHomeAsUpEnabled(true);
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Refreshes every status each time the screen comes to the front, including after a
            // settings screen opened from here is closed.
            UpdateGUI();
        }

        void BtnChangeNotificationPermissions_Click(object sender, EventArgs e)
        {
            // Opens the system notification settings for the package named by
            // Session.ApplicationPackageName.
            Intent intent = new Intent("android.settings.APP_NOTIFICATION_SETTINGS");
            intent.PutExtra("android.provider.extra.APP_PACKAGE", Session.ApplicationPackageName);
            StartActivityForResult(intent, 1);
        }

        void BtnPermissionDoNotDisturbExclusion_Click(object sender, EventArgs e)
        {
            try
            {
                // If no activity handles this action, the exception is logged and nothing else
                // happens.
                StartActivityForResult(new Intent("android.settings.ZEN_MODE_PRIORITY_SETTINGS"), 1);
            }
            catch (ActivityNotFoundException)
            {
                Session.LogInfo("No activity can handle intent for zen mode prio settings.");
            }
        }

        void BtnPermissionDoNotDisturbChange_Click(object sender, EventArgs e)
        {
            Intent intent = new Intent(Android.Provider.Settings.ActionNotificationPolicyAccessSettings);
            StartActivity(intent);
        }

        void BtnChangeRemoveUnusedPermissions_Click(object sender, EventArgs e)
        {
            // IntentCompat builds the intent for the unused-app-restriction screen that suits the
            // device.
            Intent intent = IntentCompat.CreateManageUnusedAppRestrictionsIntent(this, Session.ApplicationPackageName);
            StartActivityForResult(intent, 1);
        }

        void BtnChangeBatteryOptimized_Click(object sender, EventArgs e)
        {
            // The package: URI names this app's own package, so the system request is about this
            // app only.
            Intent intent = new Intent(Android.Provider.Settings.ActionRequestIgnoreBatteryOptimizations, Android.Net.Uri.Parse("package:" + this.PackageName));
            StartActivityForResult(intent, 1);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The up arrow closes this screen; the base handler still runs afterwards.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
            }

            return base.OnOptionsItemSelected(item);
        }

        void UpdateGUI()
        {
            Android.App.NotificationManager notificationManager = (Android.App.NotificationManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.NotificationService);
            // Both checks must pass for a check mark: notifications enabled for the app and, from
            // Android O on, a channel importance other than None.
            bool bNotificationsAllowed = true;
    
            if (notificationManager.AreNotificationsEnabled())
            {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    // If the channel does not exist, the null-conditional yields null, which is
                    // not None, so notifications still count as allowed.
                    bNotificationsAllowed = notificationManager.GetNotificationChannel(NotificationChannelId)?.Importance != NotificationImportance.None;
                }
            }
            else
            {
                bNotificationsAllowed = false;
            }

            ivPermissionNotifications.SetImageResource(bNotificationsAllowed ? Resource.Drawable.icon_checkbox_mark : Resource.Drawable.icon_checkbox);
            tvPermissionNotifications.Text = string.Format(Strings.NotificationsAreX, bNotificationsAllowed ? Strings.On : Strings.Off);

            // Notification policy access exists only from Android M on; older devices hide the
            // whole row.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                ivPermissionStatusDoNotDisturbChange.SetImageResource(notificationManager.IsNotificationPolicyAccessGranted ? Resource.Drawable.icon_checkbox_mark : Resource.Drawable.icon_checkbox);
                tvPermissionDoNotDisturbChange.Text = Strings.ChangeDnD + " - " + (notificationManager.IsNotificationPolicyAccessGranted ? Strings.Allowed : Strings.NotAllowed);
            }
            else
            {
                ivPermissionStatusDoNotDisturbChange.Visibility = ViewStates.Gone;
                tvPermissionDoNotDisturbChange.Visibility = ViewStates.Gone;
                btnPermissionDoNotDisturbChange.Visibility = ViewStates.Gone;
            }

            // Notification channels exist only from Android O on; below that, the row is hidden.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                // A channel not found cannot bypass do not disturb.
                bool bCanBypassDnd = notificationManager.GetNotificationChannel(NotificationChannelId)?.CanBypassDnd() == true;
                ivPermissionStatusDoNotDisturbExclusion.SetImageResource(bCanBypassDnd ? Resource.Drawable.icon_checkbox_mark : Resource.Drawable.icon_checkbox);
            }
            else
            {
                ivPermissionStatusDoNotDisturbExclusion.Visibility = ViewStates.Gone;
                tvPermissionDoNotDisturbExclusion.Visibility = ViewStates.Gone;
                btnPermissionDoNotDisturbExclusion.Visibility = ViewStates.Gone;
            }

            // Removal of unused
            IListenableFuture future = PackageManagerCompat.GetUnusedAppRestrictionsStatus(this);
            // The listener runs once the status is known and hands it to ShowUnusedAppRestrictionsStatus
            // on the main thread.
            future.AddListener(new UnusedPermissionsListener(future, ShowUnusedAppRestrictionsStatus), ContextCompat.GetMainExecutor(this));

            // Battery
            PowerManager powerManager = (PowerManager)GetSystemService(PowerService);

            // A check mark means the app is exempt from battery optimization; the text then says
            // optimization is Off and the button is hidden, since nothing is left to request.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                ivBatteryOptimized.SetImageResource(powerManager.IsIgnoringBatteryOptimizations(Session.ApplicationPackageName) ? Resource.Drawable.icon_checkbox_mark : Resource.Drawable.icon_checkbox);
                tvBatteryOptimized.Text = string.Format(Strings.BatteryOptimizationIsX, powerManager.IsIgnoringBatteryOptimizations(Session.ApplicationPackageName) ? Strings.Off : Strings.On);
                btnChangeBatteryOptimized.Visibility = powerManager.IsIgnoringBatteryOptimizations(Session.ApplicationPackageName) ? ViewStates.Gone : ViewStates.Visible;
            }
            else
            {
                ivBatteryOptimized.Visibility = ViewStates.Gone;
                tvBatteryOptimized.Visibility = ViewStates.Gone;
                btnChangeBatteryOptimized.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Receives the status from UnusedPermissionsListener on the main thread, after UpdateGUI
        /// has already returned.
        /// </summary>
        private void ShowUnusedAppRestrictionsStatus(int appRestrictionsStatus)
        {
            if (appRestrictionsStatus == UnusedAppRestrictionsFeatureNotAvailable)
            {
                //This device does not support these restrictions
                ivRemoveUnusedPermissions.Visibility = ViewStates.Gone;
                tvRemoveUnusedPermissions.Visibility = ViewStates.Gone;
                btnChangeRemoveUnusedPermissions.Visibility = ViewStates.Gone;
            }
            else
            {
                // Example: a status of UnusedAppRestrictionsDisabled shows a check mark and "Off";
                // any other value except UnusedAppRestrictionsFeatureNotAvailable shows an empty
                // box and "On".
                ivRemoveUnusedPermissions.SetImageResource(appRestrictionsStatus == UnusedAppRestrictionsDisabled ? Resource.Drawable.icon_checkbox_mark : Resource.Drawable.icon_checkbox);
                tvRemoveUnusedPermissions.Text = string.Format(Strings.AutomaticRemovalOfPermissionsIsX, appRestrictionsStatus == UnusedAppRestrictionsDisabled ? Strings.Off : Strings.On);
            }
        }
    }

    /// <summary>
    /// Runnable that carries the status of a finished future to a callback; added as the future's
    /// listener, it runs only once the status is known, so reading it does not block.
    /// </summary>
    public class UnusedPermissionsListener : Object, Java.Lang.IRunnable
    {
        /// <summary>
        /// The future that is read in Run, and the action its result is passed to.
        /// </summary>
        IListenableFuture future;
        Action<int> callback;
        public UnusedPermissionsListener(IListenableFuture future, Action<int> callback)
        {
            this.future = future;
            this.callback = callback;
        }
        public void Run()
        {
            // The Java result is cast to int for the callback; if the future finished with an
            // error, Get throws instead of returning.
            callback.Invoke((int)future.Get());
        }
    }

}
