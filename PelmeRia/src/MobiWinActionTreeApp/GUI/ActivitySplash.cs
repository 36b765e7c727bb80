/*
 * This launcher screen sets up the shared Session once, then guards entry to the assignment list
 * with three checks in fixed order: exemption from battery optimization, the notification
 * permission on API 33 and later, and an in-app update check. Whenever a check has to open a
 * system dialog, StartNewAssignmentsActivity returns early. The matching callback,
 * OnActivityResult or OnRequestPermissionsResult, then calls it again, so the checks restart from
 * the top. The update check hands off to AppUpdateSuccessListener, which opens the list with
 * request code 600.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using AndroidX.AppCompat.App;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Com.Google.Android.Play.Core.Appupdate;

using FenreTor.Apps.PlatformHandler;

using PelmeRia;
using PelmeRia.GUI;
using PelmeRia.General;

namespace MobiWinActionTreeApp.GUI
{
    [Activity(MainLauncher = true, Label = "@string/app_name", Theme = "@style/Splash", Icon = "@drawable/app_bmsys", NoHistory = true, Name = "com.cytarix.pelmeria.ActivitySplash")]
    public class ActivitySplash : AppCompatActivity
    {        
        private const int RequestUpdate = 4711;
        private const int AppUpdateTypeSupported = AppUpdateType.Immediate;

        private const int ActionIgnoreBatteryOptPermissionRequestCode = 4712;
        /// <summary>
        /// Set only once the battery and permission checks have passed. Because it is static, it
        /// lasts for the whole process, so a later launch of this screen skips every check and the
        /// update prompt.
        /// </summary>
        private static bool activityStarted = false;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Session is filled once per process with the platform handler and this package's name
            // and version, and later launches reuse it.
            if (!Session.Initialized)
            {
                PlatformHandler ph = new PlatformHandler(this);
                Android.Content.PM.PackageInfo pInfo = PackageManager.GetPackageInfo(PackageName, 0);
                Session.Init(ph, PackageName, pInfo.VersionName, pInfo.VersionCode);
            }

            if (activityStarted)
            {
                StartActivity(new Intent(this, typeof(NewAssignmentsActivity)));
            }
            else
            {
                StartNewAssignmentsActivity();
            }
        }        
        

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (requestCode == RequestUpdate)
            {
                switch (resultCode)
                {
                    case Result.Ok:
                        //Do nothing as the user may not have started the update yet.
                        break;

                    // Cancelling or failing the update flow reruns the checks, and these query
                    // Play again, so an update that is still available is offered again before the
                    // list opens.
                    case Result.Canceled:
                        StartNewAssignmentsActivity();
                        break;

                    case Result.FirstUser:
                        StartNewAssignmentsActivity();
                        break;
                }
            }

            // 600 is the code AppUpdateSuccessListener uses to open the list, so when that
            // activity returns, the checks run again.
            if (requestCode == 600)
            {
                StartNewAssignmentsActivity();
            }

            // The settings result itself is not read. The checks ask PowerManager again, so if the
            // app is still not exempt, the dialog is shown again.
            if (requestCode == ActionIgnoreBatteryOptPermissionRequestCode)
            {
                Session.LogInfo("Returning from ignore battery optimization dialog InitUI");
                StartNewAssignmentsActivity();
            }
        }


        #region Check Permissions

        /// <summary>
        /// Below API 33 the list stays empty and this returns true. Otherwise, a missing permission
        /// is requested with code 0 and false is returned, so the caller stops until
        /// OnRequestPermissionsResult resumes it.
        /// </summary>
        private bool CheckPermissions()
        {
            List<string> permissionsNeeded = new List<string>();

            if ((int)Build.VERSION.SdkInt >= 33)
            {
                AddPermission(permissionsNeeded, Manifest.Permission.PostNotifications);
            }
            
            if (permissionsNeeded.Count > 0)
            {
                ActivityCompat.RequestPermissions(this, permissionsNeeded.ToArray(), 0);
                return false;
            }

            return true;
        }


        private void AddPermission(List<string> permissionsList, string permission)
        {
            if (ContextCompat.CheckSelfPermission(this, permission) != (int)Permission.Granted)
                permissionsList.Add(permission);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // A cancelled request delivers empty arrays, which leaves the map empty with nothing
            // denied, so the list opens.
            Dictionary<string, Permission> mapPermissions = new Dictionary<string, Permission>();
            for (int i = 0; i < permissions.Length; i++)
            {
                mapPermissions[permissions[i]] = grantResults[i];
            }

            if(!mapPermissions.Any(m => m.Value == Permission.Denied))
            { 
                StartNewAssignmentsActivity();
                return;
            }
            else
            {

                // After the message is dismissed, only the denied permissions are requested again
                // with code 0, so this callback runs again with that smaller set.
                Session.PlatformHandler.ShowMessageNonBlocking(Strings.AppName, 
                                                               Strings.AllPermissionsNeeded, 
                                                                Strings.ButtonOK, 
                                                                null, 
                                                                null,
                                                                false, 
                                                                FenreTor.Apps.PlatformHandler.eDialogIcons.NONE, 
                                                                (FenreTor.Apps.PlatformHandler.eDialogResponse response) =>
                                                                {
                                                                    ActivityCompat.RequestPermissions(this, mapPermissions.Where(v => v.Value == Permission.Denied).Select(k => k.Key).ToArray(), 0);
                                                                });



            }



        }

        #endregion


        #region Start new activity

        private void StartNewAssignmentsActivity()
        {
            // The battery check comes first, so the permission request is never shown on top of
            // its settings dialog.
            if (!CheckActionIgnoreBatteryOptPermission()) { 
                return;
            }

            if (!CheckPermissions()) { 
                return;
            }

            activityStarted = true;
            // The list opens once Play has answered about an in-app update (AppUpdateSuccessListener).
            IAppUpdateManager appUpdateManager = AppUpdateManagerFactory.Create(this);
            appUpdateManager.AppUpdateInfo.AddOnSuccessListener(new AppUpdateSuccessListener(appUpdateManager, this, RequestUpdate, new Intent(this, typeof(NewAssignmentsActivity)), AppUpdateTypeSupported));
        }

        #endregion


        /// <summary>
        /// Returns false only when the exemption dialog was actually launched. Android older than
        /// M, an app that is already exempt, no handler for the intent, or a failed launch all
        /// return true so startup continues.
        /// </summary>
        private bool CheckActionIgnoreBatteryOptPermission()
        {
            PowerManager powerManager = (PowerManager)GetSystemService(PowerService);
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M && !powerManager.IsIgnoringBatteryOptimizations(PackageName))
            {
                Intent settingsIntent = new Intent(Android.Provider.Settings.ActionRequestIgnoreBatteryOptimizations, Android.Net.Uri.Parse("package:" + PackageName));
                try
                {
                    if (settingsIntent.ResolveActivity(PackageManager) != null)
                    {
                        StartActivityForResult(settingsIntent, ActionIgnoreBatteryOptPermissionRequestCode);
                    }
                    else
                    {
                        Session.LogInfo("No activity can handle intent for battery optimizations.");
                        return true;
                    }
                }
                catch (ActivityNotFoundException ex)
                {
                    Session.LogException(CytaRix.Logging.LogSeverity.Error, "Error when trying to show Battery Optimization settings.", ex);
                    return true;
                }
                return false;
            }
            return true;
        }
    }
}
