/*
 * Reads Play's update info and either prompts for an in-app update or goes straight to the
 * activity whose intent it was given. ActivitySplash builds it with the update manager, itself,
 * the update request code, the intent for the list and the allowed update type, and these stored
 * values drive every later step. Each path that opens the target uses StartActivityForResult with
 * code 600, which ActivitySplash answers by rerunning its checks.
 */
using Android.App;
using Android.Content;
using AndroidX.AppCompat.App;
using Com.Google.Android.Play.Core.Appupdate;
using Com.Google.Android.Play.Core.Tasks;
using PelmeRia;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;


namespace MobiWinActionTreeApp.GUI
{
    /// <summary>
    /// Class <c>AppUpdateSuccessListener</c> is responsible for listening success of getting app update info from Google Play
    /// </summary>
    public class AppUpdateSuccessListener : Java.Lang.Object, IOnSuccessListener
    {

        private readonly IAppUpdateManager appUpdateManager;
        private readonly Activity mainActivity;
        private readonly int updateRequest;
        private readonly int appUpdateType;
        private readonly Android.Content.Intent intent;

        public AppUpdateSuccessListener(IAppUpdateManager appUpdateManager, Activity mainActivity, int updateRequest, Android.Content.Intent intent, int appUpdateType)
        {
            this.appUpdateManager = appUpdateManager;
            this.mainActivity = mainActivity;
            this.updateRequest = updateRequest;
            this.intent = intent;
            this.appUpdateType = appUpdateType;
        }

        /// <summary>
        /// Handle the response for application update info
        /// </summary>
        public void OnSuccess(Java.Lang.Object p0)
        {
            // Any result other than AppUpdateInfo is ignored, and nothing is started.
            if (!(p0 is AppUpdateInfo info))
            {
                return;
            }

            // The prompt appears only when an update is available or a developer-triggered update
            // is already running, and Play also allows the configured type. For example, an
            // available update that does not allow that type skips the prompt and reaches the
            // final else, which opens the target.
            if ((info.UpdateAvailability() == UpdateAvailability.UpdateAvailable || info.UpdateAvailability() == UpdateAvailability.DeveloperTriggeredUpdateInProgress)
                && info.IsUpdateTypeAllowed(appUpdateType))
            {
                var alert = new AlertDialog.Builder(mainActivity).Create();
                alert.SetMessage(Strings.NewUpdateAvailableQuestion);
                // With cancelling turned off, the user has to choose one of the two buttons.
                alert.SetCancelable(false);
                alert.SetButton((int)DialogButtonType.Positive, Strings.Update, (o, args) =>
                {
                    // The result of the update flow comes back to mainActivity's OnActivityResult
                    // under updateRequest.
                    appUpdateManager.StartUpdateFlowForResult(info, appUpdateType, mainActivity, updateRequest);
                });
                alert.SetButton((int)DialogButtonType.Negative, Strings.NoThanks, (o, args) =>
                {
                    mainActivity.StartActivityForResult(intent, 600);
                });
                alert.Show();
            }
            else if (info.UpdateAvailability() == UpdateAvailability.UpdateNotAvailable
                    || info.UpdateAvailability() == UpdateAvailability.Unknown)
            {
                // This branch and the final else both open the target in the same way.
                mainActivity.StartActivityForResult(intent, 600);
            }
            else
            {
                mainActivity.StartActivityForResult(intent, 600);
            }
        }

        /// <summary>
        /// Send a request to restart application
        /// </summary>
        private void LaunchRestartDialog(IAppUpdateManager appUpdateManager)
        {
            var alert = new AlertDialog.Builder(mainActivity).Create();
            alert.SetMessage("Application successfully updated! You need to restart the app in order to use this new features");
            alert.SetCancelable(false);
            alert.SetButton((int)DialogButtonType.Positive, "Restart", (o, args) =>
            {
                appUpdateManager.CompleteUpdate();
                mainActivity.StartActivityForResult(intent, 600);
            });
            alert.Show();
        }
    }
}
