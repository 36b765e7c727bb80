/*
 * Receives Firebase push messages and keeps the screen awake while it logs each one and passes it
 * to NotificationManager. A single static wake lock is shared by all messages. It is created
 * lazily under syncObject, acquired for each message and released in finally. The log entry
 * contains the send time, the message type, the data pairs and the do-not-disturb state. It goes
 * to Session when Session is initialized; otherwise a temporary file logger is built and closed
 * for that message. A second service stores refreshed Firebase tokens in Session and re-registers
 * them when a session exists.
 */
using System;
using System.IO;
using System.Text;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using CytaRix.Logging;
using Firebase.Messaging;

using PelmeRia.GUI;

namespace PelmeRia.General
{
    [Service(Exported = true)]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class ZalvenexFirebaseMessagingService : FirebaseMessagingService
    {
        // Guards both the lazy creation of the shared wake lock and its release, since messages
        // can arrive concurrently.
        private static readonly object syncObject = new object();
        // Static, so every message uses the same lock; Android wake locks are reference counted by
        // default, so each Acquire is balanced by the Release in finally.
        private static PowerManager.WakeLock wakeLock;

        public override void OnMessageReceived(RemoteMessage message)
        {
            lock (syncObject)
            {
                if (wakeLock == null)
                {
                    // We need these properties to keep processing the notification if the driver press the off button on the device
                    PowerManager powerManager = PowerManager.FromContext(this);
                    wakeLock = powerManager.NewWakeLock(WakeLockFlags.ScreenBright | WakeLockFlags.AcquireCausesWakeup, "ZalvenexWakeLock");
                }
            }
            wakeLock.Acquire();

            try
            {
                StringBuilder sbMessageContent = new StringBuilder();
                // SentTime counts milliseconds from the Unix epoch, so adding them to the epoch
                // gives the UTC send time; for example, a SentTime of 90000 yields the epoch plus
                // 1 minute 30 seconds.
                DateTime dtSentUtc = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Unspecified).AddMilliseconds(message.SentTime);
                sbMessageContent.AppendLine("Time sent UTC: " + dtSentUtc.ToString("yyyy-MM-dd HH:mm:ss"));
                sbMessageContent.AppendLine("Type: " + message.MessageType);
                if (message.Data != null)
                {
                    sbMessageContent.AppendLine("Data:");
                    foreach (string strKey in message.Data.Keys)
                    {
                        sbMessageContent.AppendLine(strKey + " = " + message.Data[strKey]);
                    }
                }

                string strWarning = "";
                try
                {
                    // A zen_mode of 0 is reported as not in do not disturb, and any other value as
                    // in it. If the setting cannot be read, GetInt throws, and the catch records
                    // the error text so logging still goes ahead.
                    int zenMode = Settings.Global.GetInt(ContentResolver, "zen_mode");
                    strWarning = "Device in do not disturb: " + (zenMode == 0 ? "no" : "yes");
                }
                catch (Exception e)
                {
                    strWarning = "Could not determine if device is in do not disturb mode: " + e.Message;
                }

                if (Session.Initialized)
                {
                    Session.LogInfo(string.Format("Google Firebase message received, contents: {0}. {1}", sbMessageContent.ToString(), strWarning));
                }
                else
                {
                    // Without a session there is no shared logger, so a file logger is built under
                    // FilesDir/LogFiles for this single message and closed right after writing.
                    string logDirectory = Path.Combine(this.FilesDir.AbsolutePath, "LogFiles");

                    LogDispatcher logDispatcher = new LogDispatcher();
                    Directory.CreateDirectory(logDirectory);
                    LogFileLogDispatcherListener logFileListener = new LogFileLogDispatcherListener(logDirectory, 14);
                    logDispatcher.AddListener(logFileListener, new LogDispatcherListenerPreferences(LogSeverity.Info));
                    logDispatcher.LogMessage(LogSeverity.Info, string.Format("Google Firebase message received, no session, contents: {0}. {1}", sbMessageContent.ToString(), strWarning));
                    logFileListener.Close();
                }

                // Handling runs inside the try, so the wake lock is released even if
                // NotificationManager throws.
                HandleMessage(message);
            }
            finally
            {
                lock (syncObject)
                {
                    if (wakeLock != null)
                    {
                        wakeLock.Release();
                    }
                }
            }
        }

        private void HandleMessage(RemoteMessage message)
        {
            NotificationManager.Instance.HandleFirebaseNotification(message, false);
        }
    }

    // We need a ID service handler to be able to handle token registration refresh
    [Service(Exported = true)]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class ZalvenexFirebaseIDService : Firebase.Iid.FirebaseInstanceIdService
    {
        public override void OnTokenRefresh()
        {
            // The token is stored even without a session; registration with the server only
            // happens now if a session is already initialized.
            Session.LastFirebaseToken = Firebase.Iid.FirebaseInstanceId.Instance.Token;
            if (Session.Initialized)
            {
                Session.HandleFirebaseRegistration();
            }
        }
    }
}
