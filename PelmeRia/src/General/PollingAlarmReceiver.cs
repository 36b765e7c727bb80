/*
 * A background intent service that polls the server for a called-out or aborted assignment and
 * posts an alarm notification when one needs it. It has two paths. Without an initialized session
 * and a validated driver, it rebuilds a file logger and a CalloutServiceClient from stored
 * configuration. With a session, it uses the session client and also reconciles the local
 * assignment queue with the server queue. Both paths set alarmAssignment and logger, which the
 * shared tail uses to log the result and, for an Unknown status, to post a sound notification
 * while holding a wake lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Media;
using Android.OS;
using Android.Provider;
using CytaRix.Logging;
using PelmeRia.Data;
using PelmeRia.GUI;
using FenreTor.Apps.PlatformHandler;

namespace PelmeRia.General
{
    // http://developer.xamarin.com/guides/android/platform_features/intro_to_services/
    // http://developer.android.com/guides/components/intents-filters.html
    [Service(Exported = true)]
    [IntentFilter(new[] { "se.cytarix.PelmeRia.android.PollingAlarmReceiver" })]
    public class PollingAlarmReceiver : IntentService
    {
        // IntentService runs this on a worker thread, so the blocking server calls below do not
        // block the UI thread.
        protected override void OnHandleIntent(Intent intent)
        {
            Assignment alarmAssignment;
            ILogger logger;
            // Both stay null on the session path; the final null check closes the listener only
            // when it was created here.
            LogDispatcher logDispatcher = null;
            LogFileLogDispatcherListener logFileListener = null;
            if (!Session.Initialized || !Session.DriverValidated)
            {
                PlatformHandler platformHandler = new PlatformHandler(Application.Context);
                string strPackageName = this.PackageName;
                PackageManager pm = this.PackageManager;
                pm.GetPackageInfo(strPackageName, 0);

                string logDirectory = Path.Combine(platformHandler.GetDataDirectory(false), "LogFiles");

                logDispatcher = new LogDispatcher();
                Directory.CreateDirectory(logDirectory);
                logFileListener = new LogFileLogDispatcherListener(logDirectory, 14);
                logDispatcher.AddListener(logFileListener, new LogDispatcherListenerPreferences(LogSeverity.Info));
                platformHandler.SetLogger(logDispatcher);

                logDispatcher.LogMessage(LogSeverity.Info, "Polling server for assignment updates in background...");

                string strORMServiceLocation = platformHandler.GetStringConfig("spServiceLocation", "");
                string strCustomerKey = platformHandler.GetStringConfig("spCustomerKey", "");
                // -1 is the default that marks a driver id never saved; the check below treats it
                // as not logged in.
                int iDriverId = platformHandler.GetIntConfig("spDriverId", -1);


                // Any missing setting means there was never a login, so there is nothing to poll.
                // The listener is closed before the early return because the normal close at the
                // end is skipped.
                if (string.IsNullOrEmpty(strORMServiceLocation) || string.IsNullOrEmpty(strCustomerKey) || iDriverId == -1)
                {
                    logDispatcher.LogMessage(LogSeverity.Info, "The app was never connected and logged in! Cannot poll status from PollingAlarmReceiver.");
                    logFileListener.Close();
                    return;
                }

                // If we do not have a session we need to make a new call to the server manually in stead of using the session assignment client and callout client
                CalloutServiceClient calloutServiceClient = new CalloutServiceClient(strCustomerKey, strPackageName, (int)platformHandler.Platform,
                    strORMServiceLocation, logDispatcher);

                alarmAssignment = calloutServiceClient.GetCalledOutOrAbortedAssignment(iDriverId, true, true);

                // Pointing logger at the temporary dispatcher makes the shared tail write to the
                // same log file.
                logger = logDispatcher;
            }
            else
            {
                Session.LogInfo("Polling server for assignment updates in background...");

                alarmAssignment = Session.CalloutServiceClient.GetCalledOutOrAbortedAssignment(Session.Driver.DriverId, true, true);

                // If this driver is also assigned to any other assignment that the driver hasn't been removed from, these need to be handled too.... if there was any
                List<Assignment> serverQueue = Session.CalloutServiceClient.GetQueuedAssignmentsForDriver(Session.Driver.DriverId);

                // Check if we should remove any assignments or add any assignment to our local queue
                List<Assignment> localQueue = Session.AssignmentRepository.GetQueuedAssignments();
                // Deletes each local queued assignment whose id is not in the server queue; if the
                // server returned null, every local entry is deleted. Example: local {1,2,3} and
                // server {2,3,4} deletes 1.
                foreach (Assignment localAssignment in localQueue)
                {
                    // If this local assignment didn't exist in the server queue, remove it
                    if (serverQueue != null && serverQueue.Select(q => q.AssignmentId).Contains(localAssignment.AssignmentId))
                    { }
                    else
                    {
                        Session.AssignmentRepository.Delete(localAssignment.AssignmentId);
                        Session.LogInfo(string.Format("Removing assignment id={0}. Was not found in server queue", localAssignment.AssignmentId));
                    }
                }
                if (serverQueue != null)
                {
                    // Adds server assignments missing from localQueue, skipping the session's
                    // current assignment so it is not queued again. In the example, 4 is added
                    // unless it is current. localQueue still holds the deleted ids, but those were
                    // never in the server queue, so the filter is unaffected.
                    foreach (Assignment serverAssignment in serverQueue.Where(a => localQueue.
                        Select(q => q.AssignmentId).
                        Contains(a.AssignmentId) == false))
                    {
                        if ((Session.CurrentAssignment == null) || (serverAssignment.AssignmentId != Session.CurrentAssignment.AssignmentId))
                        {
                            Session.AssignmentRepository.Add(serverAssignment);
                            Session.LogInfo(string.Format("Added assignment id={0}. Was not found in local queue", serverAssignment.AssignmentId));
                        }
                    }
                }
              
                // The session's logger is used for the rest of the method, so nothing needs
                // closing on this path.
                logger = Session.Logger;

            }

            // if we do have an assignment, check its status
            if (alarmAssignment != null)
            {
                logger.LogMessage(LogSeverity.Info,
                   string.Format("Back ground polling returned an assignment update: [Id: {0}, ReponseCode: {1}, Status: {2}].",
                   alarmAssignment.AssignmentId.ToString(),
                   alarmAssignment.ResponseCode,
                   alarmAssignment.Status.ToString()));

                // If the assignment is called out, we always sound an alarm...
                if (alarmAssignment.Status == Assignment.AssignmentStatus.Unknown)
                {   
                    // The notification title is the Callout string, and the body is
                    // CalloutNotification followed by ": " and CalloutNotificationText.
                    string strCalloutMessage = Application.Context.GetString(Resource.String.Callout);
                    string strCalloutNotification = Application.Context.GetString(Resource.String.CalloutNotification) + ": " +
                                                    Application.Context.GetString(Resource.String.CalloutNotificationText);
                    
                    Context currentContext = Application.Context;

                    Intent viewIntent = new Intent(currentContext, typeof(NewAssignmentsActivity));
                    viewIntent.PutExtra("from_notification", true);
                    // Tapping the notification opens NewAssignmentsActivity with from_notification
                    // set to true. UpdateCurrent refreshes the extras of an existing pending
                    // intent with request code 0, and Immutable stops them being changed by
                    // whoever fires it.
                    PendingIntent pendingIntent = PendingIntent.GetActivity(currentContext, 0, viewIntent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

                    // An android.resource URI that names the MaxAlarm raw resource by its numeric
                    // id, so the notification plays the same sound as AlarmService.
                    Android.Net.Uri soundUri = Android.Net.Uri.Parse("android.resource://" + Application.Context.PackageName + "/" + Resource.Raw.MaxAlarm.ToString());

                    PowerManager powerManager = (PowerManager)Application.Context.GetSystemService(Context.PowerService);
                    PowerManager.WakeLock wakeLock = powerManager.NewWakeLock(WakeLockFlags.ScreenBright | WakeLockFlags.AcquireCausesWakeup, "ZalvenexWakeLock");

                    // The screen is woken only for the duration of the CreateNotification call.
                    wakeLock.Acquire();

                    Session.CreateNotification(pendingIntent, strCalloutNotification, strCalloutMessage, soundUri, true, "");

                    wakeLock.Release();
                }

                // ...if it is not called out, then something else might have happened
                else
                {
                    // Statuses other than Unknown are logged only; no notification is posted.
                    logger.LogMessage(LogSeverity.Info, string.Format("Status  ({0}) for background polled assignment update, is not a status that requires an alarm.", alarmAssignment.StatusValue));
                }
            }

            // Only the no-session path created a file listener, so only that path has one to close
            // here.
            if (logFileListener != null)
            {
                logFileListener.Close(); 
            }
        }
    }
}
