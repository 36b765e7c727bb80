/*
 * Routes incoming push and local alarm notifications about assignments: when the app's current
 * activity is visible (or the caller says to assume so) it raises in-app events, otherwise it
 * posts a system notification and, for assignments, saves the update for later. Firebase message
 * data is copied into an Intent so pushes and tapped notifications go through the same
 * HandleRemoteNotification path. HandleNotification tries the remote payload keys first and falls
 * back to the local type key. Payloads are pipe-separated strings parsed by the helper functions.
 * The single shared instance also holds the PendingIntent of the one simulation alarm that can be
 * scheduled at a time.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Firebase.Messaging;
using PelmeRia.GUI;
using PelmeRia.Services;
using FenreTor.Apps.PlatformHandler;

namespace PelmeRia.General
{
    public class NotificationManager
    {

        # region public properties/delegates/events/enums

        /// <summary>
        /// Raised synchronously on the calling thread, only when the app is treated as visible and
        /// the payload parsed.
        /// </summary>
        public delegate void AssignmentUpdateReceivedHandler(AssignmentUpdate update);
        public event AssignmentUpdateReceivedHandler AssignmentUpdateReceived;

        public delegate void OnCallDriverChangeReceivedHandler(OnCallDriverChange update);
        public event OnCallDriverChangeReceivedHandler OnCallDriverChangeReceived;

        /// <summary>
        /// Raised when a Simulation local notification arrives while the app is visible.
        /// </summary>
        public delegate void AssignmentSimulationRequestEventHandler();
        public event AssignmentSimulationRequestEventHandler AssignmentSimulationRequest;

        /// <summary>
        /// Key of the int extra in local-notification intents; written by
        /// ScheduleSimulationNotification and read with a default of Unknown.
        /// </summary>
        public const string LOCAL_NOTIF_TYPE_KEY = "NotificationType";

        public enum AssignmentUpdateStatus
        {
            Unknown,
            NewAssignment,
            AbortedAssignment
        }

        /// <summary>
        /// Built only by ParseAssignmentUpdateNotification, which always sets ComboVehicle to
        /// false.
        /// </summary>
        public class AssignmentUpdate
        {
            public AssignmentUpdateStatus Status { get; set; } = AssignmentUpdateStatus.Unknown;
            public int AssignmentId { get; set; } = 0;
            public string ResponseCode { get; set; }
            public bool ComboVehicle { get; set; } = false;
        };

        public class OnCallDriverChange
        {
            public int VehicleId { get; set; } = 0;
            public string NewDriver { get; set; }
        };
        
        /// <summary>
        /// Unknown is -1 so that the GetIntExtra default for a missing key cannot be confused with
        /// Simulation's 0.
        /// </summary>
        private enum LocalNotificationType
        {
            Unknown = -1,
            Simulation = 0           // Test
        }

        #endregion
        
        #region private properties/delegates/events/enums

        /// <summary>
        /// Non-null from scheduling until the alarm is cancelled or its Simulation event is raised;
        /// while set, further scheduling is skipped.
        /// </summary>
        private PendingIntent pendingSimulationNotification;

        /// <summary>
        /// Extra keys of remote payloads; the assignment key is checked before the driver-change
        /// key, so a payload carrying both is handled only as an assignment.
        /// </summary>
        private const string REMOTE_NOTIF_ASSIGNMENT_UPDATE_DATA_KEY = "AssignmentUpdateData";
        private const string REMOTE_NOTIF_ONCALL_DRIVER_CHANGE_DATA_KEY = "OnCallDriverChange";

        #endregion

        #region constructor (private...)

        /// <summary>
        /// Eagerly created and, with the private constructor, the only instance, so the simulation
        /// alarm state is process-wide.
        /// </summary>
        public static readonly NotificationManager Instance = new NotificationManager();
        
        private NotificationManager()
        {
            pendingSimulationNotification = null;
        }

        #endregion

        #region public functions


        /// <summary>
        /// Reports the app-wide notification setting.
        /// </summary>
        public bool VerifyRemoteNotificationEnabled()
        {
            return NotificationManagerCompat.From(Application.Context).AreNotificationsEnabled();
                
        }

        /// <summary>
        /// An intent carrying neither a remote key nor a known local type is ignored without
        /// effect.
        /// </summary>
        public void HandleNotification(Intent intent, bool assumeAppIsActive = false)
        {
            if (!HandleRemoteNotification(intent, assumeAppIsActive))
            {
                HandleLocalNotification(intent, assumeAppIsActive);
            }
        }

        /// <summary>
        /// Returns false when the message has no data map; otherwise each data entry becomes a
        /// string extra, e.g. AssignmentUpdateData = "N|42|R7", and the intent only carries them
        /// into HandleRemoteNotification, it is not started.
        /// </summary>
        public bool HandleFirebaseNotification(RemoteMessage message, bool assumeAppIsActive = false)
        {
            if (message.Data == null) return false;

            var sIntent = new Intent(Application.Context, typeof(ZalvenexFirebaseMessagingService));
            foreach (var key in message.Data.Keys)
            {
                sIntent.PutExtra(key, message.Data[key]);
            }

            return HandleRemoteNotification(sIntent, assumeAppIsActive);
        }

        /// <summary>
        /// Returns true whenever one of the two remote keys holds a non-empty value, even when its
        /// payload fails to parse; returns false only when neither key is present.
        /// </summary>
        public bool HandleRemoteNotification(Intent intent, bool assumeAppIsActive = false)
        {
            CytaRix.Logging.LogDispatcher tempDispatcher = null;
            CytaRix.Logging.LogFileLogDispatcherListener tempListener = null;
            CytaRix.Logging.ILogger logger;
            // Without a session a file logger under FilesDir/LogFiles is built for this call, and
            // channels are created on API 26+ because posting a notification there needs an
            // existing channel.
            if (!Session.Initialized)
            {
                // No session yet, so log to a temporary file logger
                string logDirectory = System.IO.Path.Combine(Application.Context.FilesDir.AbsolutePath, "LogFiles");
                tempDispatcher = new CytaRix.Logging.LogDispatcher();
                System.IO.Directory.CreateDirectory(logDirectory);
                tempListener = new CytaRix.Logging.LogFileLogDispatcherListener(logDirectory, 14);
                tempDispatcher.AddListener(tempListener,
                    new CytaRix.Logging.LogDispatcherListenerPreferences(CytaRix.Logging.LogSeverity.Info));
                logger = tempDispatcher;
                logger.LogMessage(CytaRix.Logging.LogSeverity.Info,
                    "No session in HandleRemoteNotification. Using temporary logger");
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    Session.CreateNotificationChannels();
                }
            }
            else
            {
                logger = Session.Logger;
            }
            // Volumes are read only for the log line, to help diagnose missed alert sounds.
            AudioManager audioManager = (AudioManager) Application.Context.GetSystemService(Context.AudioService)!;
            int notificationVolume = audioManager.GetStreamVolume(Stream.Notification);
            int musicVolume = audioManager.GetStreamVolume(Stream.Music);
            logger.LogMessage(CytaRix.Logging.LogSeverity.Info, $"Notification received. Volumes = [Notification: {notificationVolume}, Music: {musicVolume}]");
            
            var sAssignmentUpdateData = intent.GetStringExtra(REMOTE_NOTIF_ASSIGNMENT_UPDATE_DATA_KEY);

            if (!string.IsNullOrEmpty(sAssignmentUpdateData))
            {
                // Null on malformed data; the visible branch then raises nothing and the hidden
                // branch posts nothing.
                AssignmentUpdate pUpdate = ParseAssignmentUpdateNotification(sAssignmentUpdateData);

                // Visibility is read from the platform handler's active activity when it is an
                // ActivityBase (not the splash). If the platform handler is null, the alert path is
                // used instead of the event.
                if (assumeAppIsActive || 
                    (Session.PlatformHandler != null && (((PlatformHandler)Session.PlatformHandler).ActiveActivity as ActivityBase)?.IsVisible == true))
                {
                    // App is active so send update / alert right away
                    logger.LogMessage(CytaRix.Logging.LogSeverity.Info, $"Activity assumed visible. data = {sAssignmentUpdateData}");
                    if (pUpdate != null && this.AssignmentUpdateReceived != null)
                    {
                        this.AssignmentUpdateReceived(pUpdate);
                    }
                }
                else
                {
                    // App is not visible, show notification and then act on notification
                    logger.LogMessage(CytaRix.Logging.LogSeverity.Info, $"Activity not visible, creating notification. Data = {sAssignmentUpdateData}");
                    // The notification is only built when parsing succeeded.
                    // A null pUpdate keeps any earlier saved update.
                    ShowNewAssignmentNotification(intent, true, pUpdate, logger);
                    
                    logger.LogMessage(CytaRix.Logging.LogSeverity.Info, 
                        "Saving assignment update for resume.");
                    // Save assignment update for later processing
                    Session.AssignmentUpdate = pUpdate ?? Session.AssignmentUpdate;
                }

                // The temporary listener is closed on every return path; it is null when a session
                // already existed.
                tempListener?.Close();
                return true;
            }
            else
            {
                // The variable is reused for the driver-change payload, which is read only when
                // the assignment key is absent or empty.
                sAssignmentUpdateData = intent.GetStringExtra(REMOTE_NOTIF_ONCALL_DRIVER_CHANGE_DATA_KEY);
                if (!string.IsNullOrEmpty(sAssignmentUpdateData))
                {
                    if (assumeAppIsActive || 
                        (Session.PlatformHandler != null && (((PlatformHandler)Session.PlatformHandler).ActiveActivity as ActivityBase)?.IsVisible == true))
                    {
                        // don't try to do anything here in the app thread. We'll leave it up to the UI thread
                        OnCallDriverChange pUpdate = ParseOnCallDriverChangeNotification(sAssignmentUpdateData);
                        if (pUpdate != null && this.OnCallDriverChangeReceived != null)
                        {
                            this.OnCallDriverChangeReceived(pUpdate);
                        }
                    }
                    else
                    {
                        // The payload is parsed again inside this call, so a malformed one posts
                        // nothing.
                        ShowOnCallDriverChangeNotification(intent, true);
                    }

                    tempListener?.Close();
                    return true;
                }
            }

            tempListener?.Close();
            return false;
        }

        /// <summary>
        /// Returns true for any type other than Unknown; in the visible branch only Simulation
        /// triggers anything.
        /// </summary>
        public bool HandleLocalNotification(Intent intent, bool assumeAppIsActive = false)
        {
            int notifType = intent.GetIntExtra(LOCAL_NOTIF_TYPE_KEY, (int) LocalNotificationType.Unknown);
            if (notifType != (int) LocalNotificationType.Unknown)
            {
                if (assumeAppIsActive || 
                    (Session.PlatformHandler != null && (((PlatformHandler)Session.PlatformHandler).ActiveActivity as ActivityBase)?.IsVisible == true))
                {
                    // don't try to do anything here in the app thread. We'll leave it up to the UI thread
                    if (notifType == (int) LocalNotificationType.Simulation)
                    {
                        AssignmentSimulationRequest?.Invoke();
                        // Clearing the field lets ScheduleSimulationNotification set a new alarm.
                        pendingSimulationNotification = null;
                    }
                }
                else
                {
                    // Passes the intent so the notification can read the type key and carry it as
                    // an extra.
                    ShowNewAssignmentNotification(intent, false);
                }

                return true;
            }

            return false;
        }
        #endregion

        #region private functions

        /// <summary>
        /// A remote call with a null update and a local call without a known type both return
        /// before anything is posted; an aborted assignment gets the disappearance text, every
        /// other case the same assignment text.
        /// </summary>
        private void ShowNewAssignmentNotification(Intent intent, bool isRemote, AssignmentUpdate update = null, CytaRix.Logging.ILogger logger = null)
        {
            String strBody;

            if (isRemote)
            {
                if (update == null) return;

                strBody = (update.Status == AssignmentUpdateStatus.AbortedAssignment) ?
                    Application.Context.GetString(Resource.String.GB_MensajeDesaparicion) :
                    Application.Context.GetString(Resource.String.GB_MensajeSimulacro2);
            }
            else
            {
                int notifType = intent.GetIntExtra(LOCAL_NOTIF_TYPE_KEY, (int)LocalNotificationType.Unknown);
                if (notifType == (int)LocalNotificationType.Unknown) return;
                strBody = Application.Context.GetString(Resource.String.GB_MensajeSimulacro2);
            }

            // Title is the app title, ": ", then the assignment notice text.
            String strTitle = Application.Context.GetString(Resource.String.app_title_name) + ": " + Application.Context.GetString(Resource.String.GB_AvisoAsignacion);

            var pContext = Application.Context;
            Intent notifIntent = new Intent(pContext, typeof(NewAssignmentsActivity));
            // The incoming extras are carried over so the activity can run the same payload
            // through HandleNotification when the notification is tapped. NewTask|ClearTask starts
            // a fresh task for that activity.
            notifIntent.PutExtras(intent);
            // Marks the launch so the activity can tell it came from a tap.
            notifIntent.PutExtra("from_notification", true);
            notifIntent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
            // Request code 0 with UpdateCurrent means all assignment notifications share one
            // pending intent whose extras are replaced by the latest payload; Immutable is
            // required for pending intents on Android 12 and later.
            var pendingIntent = PendingIntent.GetActivity(
                pContext, 0, notifIntent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

            Session.CreateNotification(pendingIntent, strTitle, strBody, null, true, "");

            // Session.Logger is the fallback; the null-conditional calls keep logging optional.
            if (logger == null)
            {
                logger = Session.Logger;
            }
            logger?.Info("Trying to start SoundService.");
 
            // StartService can throw, for example under Android 8+ background start limits, so the
            // failure is logged and the already posted notification stays.
            try
            {
                Application.Context.StartService(
                    new Intent(Application.Context, typeof(SoundService))
                );
            }
            catch (Exception e)
            {
                logger?.LogException(CytaRix.Logging.LogSeverity.Error, "Could not start sound service", e);
            }

        }

        /// <summary>
        /// Reparses the driver-change payload from the intent and posts nothing if it is malformed;
        /// the new driver text is formatted into the message resource.
        /// </summary>
        private void ShowOnCallDriverChangeNotification(Intent intent, bool isRemote)
        {
            var pUpdate = ParseOnCallDriverChangeNotification(intent.GetStringExtra(REMOTE_NOTIF_ONCALL_DRIVER_CHANGE_DATA_KEY));
            if (pUpdate == null) return;

            String strBody = String.Format(Application.Context.GetString(Resource.String.GB_MensajeCambioConductor), pUpdate.NewDriver);

            String strTitle = Application.Context.GetString(Resource.String.app_title_name) + ": " + Application.Context.GetString(Resource.String.GB_AvisoCambioConductor);

            var pContext = Application.Context;
            Intent notifIntent = new Intent(pContext, typeof(NewAssignmentsActivity));
            // Unlike the assignment path, no launch flags are set here.
            notifIntent.PutExtras(intent);

            // Request code 1 keeps the driver change out of the assignment notification's pending
            // intent, so its extras never replace an assignment's.
            var pendingIntent = PendingIntent.GetActivity(
                pContext, 1, notifIntent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

            Session.CreateNotification(pendingIntent, strTitle, strBody, null, false, "ZalvenexDriverChangeNotification");
        }

        #endregion

        #region simulation notification functions

        /// <summary>
        /// Does nothing while an alarm is already held, so the first requested delay wins; a delay
        /// of 30 gives ElapsedRealtime() + 30000 ms on the wake-up clock, which also counts time
        /// asleep, and the product is computed in int, so delays above 2,147,483 seconds overflow.
        /// </summary>
        public void ScheduleSimulationNotification(int iDelaySeconds)
        {
            if (pendingSimulationNotification == null)
            {
                // The broadcast carries the Simulation type so the receiver's intent can be fed to
                // HandleLocalNotification.
                Intent intent = new Intent(Application.Context, typeof(LocalNotificationBroadcastReceiver));
                intent.PutExtra(LOCAL_NOTIF_TYPE_KEY, (int)LocalNotificationType.Simulation);
                pendingSimulationNotification = PendingIntent.GetBroadcast(
                    Application.Context, 0, intent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
                AlarmManager alarmManager = (AlarmManager)Application.Context.GetSystemService(Context.AlarmService);
                alarmManager.Set(AlarmType.ElapsedRealtimeWakeup,
                    SystemClock.ElapsedRealtime() + (iDelaySeconds * 1000), pendingSimulationNotification);
            }
        }

        /// <summary>
        /// Reads only the in-memory field, so a new process reports false even if an alarm set
        /// earlier is still pending in the system.
        /// </summary>
        public bool HasScheduledSimulationNotification
        {
            get { return (pendingSimulationNotification != null); }
        }

        /// <summary>
        /// Cancels with the same PendingIntent that was scheduled; a no-op when none is held.
        /// </summary>
        public void CancelScheduledSimulationNotification()
        {
            if (HasScheduledSimulationNotification)
            {
                AlarmManager alarmManager = (AlarmManager)Application.Context.GetSystemService(Context.AlarmService);
                alarmManager.Cancel(pendingSimulationNotification);
                pendingSimulationNotification = null;
            }
        }

        #endregion

        #region helper functions

        /// <summary>
        /// Expects exactly "status|id|code": "N|42|R7" gives NewAssignment, id 42, code "R7";
        /// "A|42|R7" gives AbortedAssignment; any other status, a non-integer id or a field count
        /// other than 3 yields null.
        /// </summary>
        private AssignmentUpdate ParseAssignmentUpdateNotification(string notificationData)
        {
            AssignmentUpdate update = new AssignmentUpdate();
            // Empty fields survive the split, so "N|42|" parses with an empty ResponseCode.
            string[] splits = notificationData.Split(new char[] { '|' });
            
            // It's 3 long if it's for a single vehicle, which should always be the case. 
            // Logout updates in Combo environment use 4 params, shift changes are vehicle-specific
            if (splits.Length == 3) {

                if (splits[0] == "N")
                    update.Status = AssignmentUpdateStatus.NewAssignment;
                else if (splits[0] == "A")
                    update.Status = AssignmentUpdateStatus.AbortedAssignment;
                else
                    return null;    // ignore updates of unknown type

                int iID;
                if (int.TryParse(splits[1], out iID))
                    update.AssignmentId = iID;
                else
                    return null;    // ignore updates w/ invalid asignment id

                update.ResponseCode = splits[2];
                update.ComboVehicle = false;

                return update;
            }

            return null;
        }

        /// <summary>
        /// Expects "vehicleId|driver", e.g. "17|X" gives vehicle 17 and driver "X"; extra fields
        /// are ignored, fewer than two or a non-integer id yield null. The input must be non-null,
        /// which callers ensure with their IsNullOrEmpty check before the call.
        /// </summary>
        private OnCallDriverChange ParseOnCallDriverChangeNotification(string notificationData)
        {
            var splits = notificationData.Split(new char[] { '|' });
            if (splits.Length >= 2)
            {
                int iVehicleID;
                if (!int.TryParse(splits[0], out iVehicleID))
                    return null;    // ignore updates w/ invalid vehicle id

                return new OnCallDriverChange()
                {
                    VehicleId = iVehicleID,
                    NewDriver = splits[1]
                };
            }

            return null;
        }

        #endregion

    }
}
