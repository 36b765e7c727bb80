/*
 * Keeps the app's global session state in one static class and drives driver login, on-call status
 * and assignment handling around it. Init must run first: it creates the logger, the locks, the
 * local repositories and the portal client, and subscribes to push-notification events. A login
 * runs from BeginDriverLogin through a portal connection (when no CalloutServiceClient exists
 * yet), SetupClients and asynchronous driver validation, and ends in the DriverLoginCompleted
 * callback. Once the driver is on call, timer callbacks and remote notifications fetch assignments
 * on worker threads, merge them into the local database under objAssignmentUpdateLock, and report
 * results through the static events.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Reflection;
using System.Timers;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Android.Media;
using Android.Graphics;
using Android.Net;

using AndroidX.Core.App;
using AndroidX.Core.Content;

using CytaRix.Logging;

using FenreTor.Apps.LoggingServiceConsumer;
using FenreTor.Apps.PlatformHandler;

using FenreTor.AppService.RestServices.Clients;
using FenreTor.AppService.RestServices.VehicleAppInfo;

using PelmeRia.cytarix.webservices.portalservice;
using PelmeRia.Data;

using Firebase.Iid;

using Exception = System.Exception;



namespace PelmeRia.General
{
    public static class Session
    {
        #region Constants and members
        /// <summary>
        /// CreateNotificationChannels registers these channel ids on Android 8.0 and later.
        /// CreateNotification falls back to NotificationChannelId when it gets no channel, so
        /// assignment alerts use the high-importance channel by default.
        /// </summary>
        public const string NotificationChannelId = "ZalvenexNotificationChannel";
        public const string DriverChangeNotificationChannelId = "ZalvenexDriverChangeNotification";
        public const string LOG_FOLDER = "LogFiles";
        public const string CRASH_FOLDER = "Crash";
        /// <summary>
        /// RestartAssignmentPolling uses this value as the period and, when asked for an initial
        /// delay, also as the first due time. With a delay the first poll comes 30000 ms after the
        /// restart; without one it comes at once and then every 30000 ms.
        /// </summary>
        private const Int32 ASSIGNMENT_POLLING_INTERVAL = 30000;        //Intervall in msek. for assignment polling when connected to server
        /// <summary>
        /// The on-call status timer follows the same pattern: RestartUpdateOnCallStatusTimer passes
        /// this as the period and, when bInitialDelay is true, also as the first delay.
        /// </summary>
        private const Int32 UPDATE_ONCALL_STATUS_INTERVAL = 30000;      //Intervall in msek. for polling on call status when connected to server
        public const Int32 TryLoginInterval = 30000;

        /// <summary>
        /// Set only as the last step of Init. HandleNewAssignment checks it through Initialized, so
        /// assignments that arrive before Init has finished are dropped.
        /// </summary>
        private static bool bInitialized = false;

        /// <summary>
        /// Callback for the login in progress. BeginDriverLogin sets it, and it is invoked at most
        /// once, from PortalClient_PortalConnectionResult or from
        /// CalloutServiceClient_DriverValidationCompleted; each of them clears it afterwards.
        /// </summary>
        private static DriverLoginCompletedHandler DriverLoginCompleted;

        /// <summary>
        /// One-shot handler stored by ConnectToPortalAsync. The next portal result that a login in
        /// progress does not take over is passed to it, and then it is cleared.
        /// </summary>
        private static PortalClient.PortalConnectionResultEventHandler portalConnectionResultEventHandler;
        /// <summary>
        /// Makes a second BeginDriverLogin return false while one is running. It is reset when the
        /// login completes, whether the driver was validated online, logged in offline or rejected.
        /// </summary>
        private static bool bDriverLoginInProgress;

        private static System.Threading.Timer timerPollAssignments = null;
        /// <summary>
        /// Init creates both locks, and lock on a null object throws, so any polling or assignment
        /// method needs Init to have run first. objAssignmentUpdateLock serializes changes to
        /// assignment state across the push handler, the polling thread,
        /// UpdateAndSendCurrentAssignment and FinishActiveAssignment. C# locks are re-entrant on
        /// the same thread, so the nested acquisitions inside the polling thread do not block it.
        /// </summary>
        private static object objAssignmentPollingTimerLock;
        private static object objAssignmentUpdateLock;

        /// <summary>
        /// One-shot timer for the push-notification settings check. While it is non-null a check
        /// counts as scheduled, and SchedulePushNotificationEnabledVerification does nothing.
        /// </summary>
        private static System.Threading.Timer timerVerifyPushNotificationEnabled = null;

        private static System.Threading.Timer timerUpdateOnCallStatus = null;
        private static object objUpdateOnCallStatusTimerLock;
        /// <summary>
        /// Backing field of CurrentOnCallVehicle. ValidOfflineDriverLogin writes it directly, which
        /// skips the setter's write of LastVehicleOnCallRegNr to config.
        /// </summary>
        private static Vehicle vehicleOnCall = null;

        private static string logFilesPath;

        /// <summary>
        /// UpdatePollingAlarm uses this alarm service. bPollingAlarmSet records whether the
        /// repeating schedule is active, so each change of on-call state starts or cancels the
        /// schedule once.
        /// </summary>
        private static Android.App.AlarmManager pollingAlarmManager;
        private static Boolean bPollingAlarmSet = false;
        #endregion //Constants and members


        #region Event handlers
        public delegate void DriverLoginCompletedHandler(Boolean loggedIn, Boolean offline);
        /// <summary>
        /// mismatchWithPushedAssignment is true only when the assignment fetched after a push has a
        /// different id or response code from the pushed one.
        /// </summary>
        public delegate void OnAssignmentRetrieveHandler(Boolean success, Boolean mismatchWithPushedAssignment=false);
        public static event OnAssignmentRetrieveHandler AssignmentRetreived;
        public delegate void OnAssignmentSentHandler(Boolean success, Boolean forQueue);
        public static event OnAssignmentSentHandler AssignmentSent;

        /// <summary>
        /// remoteUpdate is non-null only when the change came from a push notification. pollUpdate
        /// is true only when UpdateOnCallStatusCallback detected the change.
        /// </summary>
        public delegate void OnCallVehicleUpdatedHandler(Vehicle vehicle, NotificationManager.OnCallDriverChange remoteUpdate, bool pollUpdate = false);
        public static event OnCallVehicleUpdatedHandler OnCallVehicleUpdated;
        #endregion //Event handlers


        #region Public static properties

        public static LoggingServiceClient LoggingServiceClient { get; private set; }
        public static VehicleAppInfoServiceClient AppInfoRestServiceClient { get; private set; }


        /// <summary>
        /// The new assignment that is waiting in the queue for the current assignment to finish
        /// </summary>
        public static Assignment NewAssignmentForQueue { get; set; }

        /// <summary>
        /// Simplifies setting and getting the vehicle.
        /// </summary>
        private static Vehicle CurrentOnCallVehicle
        {
            get
            {
                return vehicleOnCall;
            }
            // A non-null vehicle also stores its registration number, which offline login uses to
            // restore the vehicle. Setting null leaves the stored number in place, which is why
            // RemoveDriverOnCall clears it separately. The Id -1 placeholder from
            // RestartUpdateOnCallStatusTimer stores an empty number.
            set
            {
                if (value != null)
                {
                    PlatformHandler.SetStringConfig("LastVehicleOnCallRegNr", value.RegNr);
                }
                vehicleOnCall = value;
            }
        }

        /// <summary>
        /// Cached push token. HandleFirebaseRegistration reads a fresh token from
        /// FirebaseInstanceId only while this is null, empty or whitespace.
        /// </summary>
        public static string LastFirebaseToken { get; set; }

        private static bool inBackGround;

        /// <summary>
        /// Init creates this as a one-shot 2000 ms timer. StartBackgroundTimer arms it and
        /// StopBackgroundTimer disarms it, and InBackground becomes true only if it runs out.
        /// </summary>
        private static System.Timers.Timer backgroundTimer;

        private static readonly object backgroundLock = new object();

        public static bool InBackground
        {
            get { return inBackGround; }
            // The lock makes the comparison and the assignment a single step between the timer
            // thread and other callers. Each real transition is logged once, and setting the same
            // value again logs nothing.
            set
            {
                lock (backgroundLock)
                {
                    if (inBackGround != value)
                    {
                        inBackGround = value;
                        if (inBackGround)
                        {
                            Logger?.LogMessage(LogSeverity.Info, "App enters background");
                        }
                        else
                        {
                            Logger?.LogMessage(LogSeverity.Info, "App enters foreground");
                        }
                    }
                }
            }
        }

        #endregion //Public static properties

        #region Initialization
        /// <summary>
        /// The order of steps matters. PlatformHandler and the logger are set before the
        /// repositories, which log database failures through Session.Logger, and before
        /// CopyOldSettings, which reads and writes through PlatformHandler. The locks exist before
        /// any event handler is subscribed.
        /// </summary>
        public static void Init(IPlatformHandler platformHandler, string strPackageName, string strVersionName, int iVersionNumber)
        {
            ApplicationPackageName = strPackageName;

            ApplicationVersionName = strVersionName;

            ApplicationVersionNumber = iVersionNumber;

            PlatformHandler = platformHandler;

            CurrentAssignment = null;

            FiveLatestAssignment = new List<Assignment>();

            timerPollAssignments = null;

            timerUpdateOnCallStatus = null;

            objAssignmentUpdateLock = new Object();
            objAssignmentPollingTimerLock = new Object();
            objUpdateOnCallStatusTimerLock = new Object();

            portalConnectionResultEventHandler = null;
            bDriverLoginInProgress = false;

            timerVerifyPushNotificationEnabled = null;


            logFilesPath = System.IO.Path.Combine(platformHandler.GetDataDirectory(false), LOG_FOLDER);
            LogFileLogDispatcherListener logFileLogDispatcherListener = null;

            LogDispatcher logDispatcher = new LogDispatcher();

            // CreateDirectory creates the log folder only when it is missing, so repeated starts
            // keep the existing files.
            Directory.CreateDirectory(logFilesPath);

            // The log file listener keeps 14 days of log files.
            logFileLogDispatcherListener = new LogFileLogDispatcherListener(logFilesPath, 14);

            logDispatcher.AddListener(logFileLogDispatcherListener, new LogDispatcherListenerPreferences(LogSeverity.Info));

            Session.Logger = logDispatcher;
            platformHandler.SetLogger(Session.Logger);
            // Crash files go to the Crash subfolder of the log folder. SetUpLoggingService later
            // hands the same path to LoggingServiceClient as its error-file folder.
            Session.CrashLogger = new UnhandledCrashLogger(System.IO.Path.Combine(logFilesPath, CRASH_FOLDER));

            // With AutoReset false the timer fires once, 2000 ms after Start, instead of
            // repeating.
            backgroundTimer = new System.Timers.Timer(2000)
            {
                AutoReset = false,
            };
            backgroundTimer.Elapsed += BackgroundTimer_Elapsed;

            // Each repository factory returns null when the database cannot be opened, so these
            // properties may be null after Init.
            AssignmentRepository = CreateAssignmentRepository();

            VehicleRepository = CreateVehicleRepository();

            // The portal events go to the handlers in the portal regions. A connection result
            // continues a login or the portal setup, and the update events drive the download
            // dialog and the install.
            PortalClient = new PortalClient(Session.Logger, true);
            PortalClient.SetUpdateDownloadLocation(platformHandler.GetDataDirectory(false), "update.apk");
            PortalClient.PortalConnectionResult += PortalClient_PortalConnectionResult;
            PortalClient.NewVersionFound += PortalClient_NewVersionFound;
            PortalClient.UpdateBegin += PortalClient_UpdateBegin;
            PortalClient.UpdateProgressChanged += PortalClient_UpdateProgressChanged;
            PortalClient.UpdateFinished += PortalClient_UpdateFinished;


            // Push notifications reach the session through these three
            // NotificationManager.Instance events: simulation requests, assignment updates and
            // on-call driver changes.
            NotificationManager.Instance.AssignmentSimulationRequest += NotificationManager_AssignmentSimulationRequest;
            NotificationManager.Instance.AssignmentUpdateReceived += HandleAssignmentUpdate;
            NotificationManager.Instance.OnCallDriverChangeReceived += NotificationManager_OnCallDriverChangeReceived;

            // No service client exists until a portal result builds one in SetupClients. Until
            // then DriverValidated and CustomerCodeValidated both stay false.
            CalloutServiceClient = null;

            CustomerKey = string.Empty;

            pollingAlarmManager = (AlarmManager)Application.Context.GetSystemService(Context.AlarmService);

            Session.Logger.LogMessage(LogSeverity.Info, string.Format("Program started ({0}) (Device: {1}) (Android version: {2})", System.Reflection.Assembly.GetExecutingAssembly().GetName(), PlatformHandler.GetDeviceName(), PlatformHandler.GetOSVersion()));
            // NotificationChannel exists only from Android 8.0 (API 26). Older versions use no
            // channels, and CreateNotification takes the matching builder path for them.
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                CreateNotificationChannels();
            }

            // The result is not used. The call only shows a resolution dialog or logs an error
            // when Play services are missing.
            IsPlayServicesAvailable();

            CopyOldSettings();

            // A folder from an older layout on external storage is deleted together with its
            // contents. A failure is logged and Init still completes.
            var oldStorageLocation = System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "PelmeRia");
            if (Directory.Exists(oldStorageLocation))
            {
                Logger.Info("Deleting legacy storage location");
                try
                {
                    Directory.Delete(oldStorageLocation, true);
                    Logger.Info("Storage operations complete.");
                }
                catch(Exception e)
                {
                    Logger.LogException("Could not delete old files in legacy storage! (Could be that the user reinstalled the app and the attribute preserveLegacyExternalStorage is therefore false.", e);
                }
            }

            Session.bInitialized = true;
        }

        /// <summary>
        /// Copies values once from the default shared preferences into PlatformHandler config,
        /// guarded by the OldPreferencesCopied flag. Empty strings and the -1 integer defaults are
        /// skipped, so a missing old value never overwrites config. For example, a stored
        /// spDriverId of 0 is copied because 0 &gt; -1. The flag is set only at the end, so if a
        /// call throws midway the copy runs again on the next start.
        /// </summary>
        static void CopyOldSettings()
        {
            if (PlatformHandler.GetBoolConfig("OldPreferencesCopied", false))
            {
                return;
            }
            var settings = PreferenceManager.GetDefaultSharedPreferences(Application.Context);

            string customerKey = settings.GetString("spCustomerKey", string.Empty);
            if(!string.IsNullOrEmpty(customerKey))
            {
                PlatformHandler.SetStringConfig("spCustomerKey", customerKey);
            }

            int driverId = settings.GetInt("spDriverId", -1);
            if (driverId > -1)
            {
                PlatformHandler.SetIntConfig("spDriverId", driverId);
            }

            string driverName = settings.GetString("spDriverName", string.Empty);
            if (!string.IsNullOrEmpty(driverName))
            {
                PlatformHandler.SetStringConfig("spDriverName", driverName);
            }

            string driverMobilePhoneNo = settings.GetString("spDriverMobilePhoneNo", string.Empty);
            if (!string.IsNullOrEmpty(driverMobilePhoneNo))
            {
                PlatformHandler.SetStringConfig("spDriverMobilePhoneNo", driverMobilePhoneNo);
            }

            int driverGroupId = settings.GetInt("spDriverGroupId", -1);
            if (driverGroupId > -1)
            {
                PlatformHandler.SetIntConfig("spDriverGroupId", driverGroupId);
            }
            
            string driverGroupName = settings.GetString("spDriverGroupName", string.Empty);
            if (!string.IsNullOrEmpty(driverGroupName))
            {
                PlatformHandler.SetStringConfig("spDriverGroupName", driverGroupName);
            }
            string lastVehicleOnCallRegNr = settings.GetString("LastVehicleOnCallRegNr", string.Empty);
            if (!string.IsNullOrEmpty(lastVehicleOnCallRegNr))
            {
                PlatformHandler.SetStringConfig("LastVehicleOnCallRegNr", lastVehicleOnCallRegNr);
            }

            PlatformHandler.SetBoolConfig("OldPreferencesCopied", true);
        }

        /// <summary>
        /// The assignment channel's sound comes from preferences. While useDefaultRingtone is true
        /// (the default) it is the bundled raw message sound; otherwise it is the saved ringtone
        /// URI, falling back to the system ringtone setting. Android keeps the sound and importance
        /// of a channel once it has been created, so a later preference change does not alter an
        /// existing channel.
        /// </summary>
        public static void CreateNotificationChannels()
        {
            var preferences = PreferenceManager.GetDefaultSharedPreferences(Application.Context);

            Android.Net.Uri soundUri;
            if (preferences.GetBoolean("useDefaultRingtone", true))
            {
                soundUri = Android.Net.Uri.Parse("android.resource://" + Application.Context.PackageName + "/" + Resource.Raw.message);
            }
            else
            {
                soundUri = Android.Net.Uri.Parse(preferences.GetString("ringtone", "content://settings/system/ringtone"));
            }

            // Usage Notification tells the audio system to play the channel sound as a
            // notification sound.
            var audioAttributes = new AudioAttributes.Builder()
                          .SetUsage(AudioUsageKind.Notification)
                          .Build();


            var notificationManager = (Android.App.NotificationManager)Application.Context.GetSystemService(Context.NotificationService);
            // High importance together with SetBypassDnd asks for assignment alerts to come
            // through with the sound, lights and vibration set below, and the channel is visible
            // on the lock screen.
            var assignmentNotificationChannel = new NotificationChannel(Session.NotificationChannelId, "Zalvenex Notifications", NotificationImportance.High)
            {
                LightColor = new Color(ContextCompat.GetColor(Application.Context, Resource.Color.colorPrimary)),
                LockscreenVisibility = NotificationVisibility.Public,

            };
            assignmentNotificationChannel.SetSound(soundUri, audioAttributes);
            assignmentNotificationChannel.SetVibrationPattern(new long[] { 0, 250, 250, 250 });
            assignmentNotificationChannel.EnableLights(true);
            assignmentNotificationChannel.SetBypassDnd(true);
            notificationManager.CreateNotificationChannel(assignmentNotificationChannel);

            // Driver-change notifications use a low-importance channel with no sound or vibration
            // set, so they appear quietly.
            var driverChangeNotificationChannel = new NotificationChannel(Session.DriverChangeNotificationChannelId, "Zalvenex Driver Change Notifications", NotificationImportance.Low)
            {
                LightColor = new Color(ContextCompat.GetColor(Application.Context, Resource.Color.colorPrimary)),
                LockscreenVisibility = NotificationVisibility.Public,

            };
            driverChangeNotificationChannel.EnableLights(true);
            notificationManager.CreateNotificationChannel(driverChangeNotificationChannel);



        }

        /// <summary>
        /// Builds and posts an ongoing, insistent notification. The notification id is fixed at 1,
        /// so each call replaces the previous notification instead of adding one. On Android 8.0
        /// and later the channel governs sound and vibration, and an empty channel means
        /// NotificationChannelId. On earlier versions the builder's own SetSound and SetVibrate
        /// apply, and a null soundUri sets no sound.
        /// </summary>
        public static void CreateNotification(PendingIntent resultPendingIntent, string title, string message, Android.Net.Uri soundUri = null, bool vibrate = true, string channel = "")
        {
            NotificationCompat.Builder notificationBuilder;

            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                if(string.IsNullOrEmpty(channel))
                {
                    channel = NotificationChannelId;
                }
                notificationBuilder = new NotificationCompat.Builder(Application.Context, channel);
            }
            else
            {
                notificationBuilder = new NotificationCompat.Builder(Application.Context);
            }

            notificationBuilder = notificationBuilder.SetContentIntent(resultPendingIntent)
                                    .SetSmallIcon(Resource.Drawable.icon_callout_notification)
                                    .SetSound(soundUri)
                                    .SetOngoing(true)
                                    .SetContentTitle(title)
                                    .SetContentText(message)
                                    .SetLights(0xFF0000, 800, 500)
                                    .SetPriority((int)NotificationPriority.High)
                                    .SetCategory(Notification.CategoryCall)
                                    .SetWhen(Java.Lang.JavaSystem.CurrentTimeMillis())
                                    .SetColor(new Color(ContextCompat.GetColor(Application.Context, Resource.Color.colorPrimary)));

            // Android reads the array as alternating wait and vibrate times in milliseconds: wait
            // 500 ms, then vibrate for 800 ms.
            if (vibrate)
            {
                notificationBuilder.SetVibrate(new long[] { 500, 800 });
            }

            Notification assignmentReceiptNotification = notificationBuilder.Build();
            // Insistent makes the sound repeat until the notification is cancelled or opened.
            // Together with SetOngoing, the user cannot simply swipe the alert away.
            assignmentReceiptNotification.Flags |= NotificationFlags.Insistent;

            Android.App.NotificationManager assignmentReceiptNotificationManager = Application.Context.GetSystemService(Context.NotificationService) as Android.App.NotificationManager;
            assignmentReceiptNotificationManager.Notify(1, assignmentReceiptNotification);
        }

        /// <summary>
        /// Each repository factory opens its own DatabaseHelper and writable database. Any
        /// exception is logged as Critical and null is returned, so Init is not stopped by it.
        /// </summary>
        private static AssignmentRepository CreateAssignmentRepository()
        {
            AssignmentRepository repo = null;

            try
            {
                var dbHelper = new DatabaseHelper(Android.App.Application.Context, Session.Logger);
                repo = new AndroidAssignmentRepository(dbHelper.WritableDatabase, Session.Logger);
            }
            catch (Exception e)
            {
                Session.Logger.LogException(LogSeverity.Critical, "Failed to open/create database.", e);
                return null;
            }

            return repo;
        }

        private static VehicleRepository CreateVehicleRepository()
        {
            VehicleRepository repo = null;

            try
            {
                var dbHelper = new DatabaseHelper(Android.App.Application.Context, Session.Logger);
                repo = new AndroidVehicleRepository(dbHelper.WritableDatabase, Session.Logger);
            }
            catch (Exception e)
            {
                Session.Logger.LogException(LogSeverity.Critical, "Failed to open/create database.", e);
                return null;
            }

            return repo;
        }

        /// <summary>
        /// Returns true only when Play services report Success. A problem the user can resolve
        /// shows a non-blocking dialog with the platform's error text; any other problem is only
        /// logged.
        /// </summary>
        private static bool IsPlayServicesAvailable()
        {
            int resultCode = Android.Gms.Common.GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(Android.App.Application.Context);
            if (resultCode != Android.Gms.Common.ConnectionResult.Success)
            {
                if (Android.Gms.Common.GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                {
                    PlatformHandler.ShowMessageNonBlocking("Google Play", Android.Gms.Common.GoogleApiAvailability.Instance.GetErrorString(resultCode), Strings.ButtonOK, null, null, true, eDialogIcons.QUESTION, (action) => { });
                }
                else
                {
                    LogError("No google play service available on this device!");
                }
                return false;
            }
            else
            {
                return true;
            }
        }
        #endregion //Initialization

        #region Remote notification handling
        /// <summary>
        /// Acts only while a vehicle is on call. The server is asked again, synchronously, for the
        /// driver's on-call vehicle. The local vehicle is cleared only if the server reports none,
        /// stop stays false, and the pushed vehicle id equals the current one. Restarting the
        /// status timer with a delay moves the next status poll a full interval past this change.
        /// </summary>
        private static void NotificationManager_OnCallDriverChangeReceived(NotificationManager.OnCallDriverChange update)
        {
            if(CurrentOnCallVehicle != null)
            {
                bool stop;
                Vehicle v = CalloutServiceClient.GetOnCallVehicleForDriver(Driver.DriverId, out stop);
                if (v == null && !stop && CurrentOnCallVehicle.Id == update.VehicleId)
                {
                    RestartUpdateOnCallStatusTimer(true);

                    CurrentOnCallVehicle = null;
                    OnCallVehicleUpdated?.Invoke(null, update);
                }
            }
        }
        #endregion //Remote notification handling
        #region Polling timer handling
        public static Boolean Initialized
        {
            get { return bInitialized; }
        }

        /// <summary>
        /// Always replaces the timer. The old one is disposed, and the new one fires either at once
        /// (bInitialDelay false) or after one interval. The lock is re-entrant, so the nested lock
        /// in StopAssignmentPolling does not block.
        /// </summary>
        private static void RestartAssignmentPolling(bool bInitialDelay)
        {
            lock (objAssignmentPollingTimerLock)
            {
                Session.StopAssignmentPolling();
                TimerCallback timerCallback = new TimerCallback(AssignmentPollingCallback);
                timerPollAssignments = new System.Threading.Timer(timerCallback, null, bInitialDelay ? ASSIGNMENT_POLLING_INTERVAL : 0, ASSIGNMENT_POLLING_INTERVAL);
            }
        }

        /// <summary>
        /// Disposing a System.Threading.Timer stops future callbacks, but a callback that is
        /// already running still finishes. The null check makes repeated stops harmless.
        /// </summary>
        public static void StopAssignmentPolling()
        {
            lock (objAssignmentPollingTimerLock)
            {
                if (timerPollAssignments != null)
                {
                    timerPollAssignments.Dispose();
                    timerPollAssignments = null;
                }
            }
        }

        /// <summary>
        /// Without an initial delay, the current vehicle is first replaced by a placeholder with Id
        /// -1 and the poll runs at once. UpdateOnCallStatusCallback compares ids, so any vehicle
        /// the server returns counts as a change. A null answer with stop false also counts,
        /// because the placeholder is non-null, so OnCallVehicleUpdated fires in both cases.
        /// DriverIsOnCall treats the placeholder as not on call because its Id is not above 0.
        /// </summary>
        private static void RestartUpdateOnCallStatusTimer(bool bInitialDelay)
        {
            lock (objUpdateOnCallStatusTimerLock)
            {
                Session.StopUpdateOnCallStatusTimer();
                if (!bInitialDelay)
                {
                    CurrentOnCallVehicle = new Vehicle() { Id = -1, RegNr = string.Empty, Name = string.Empty };
                }
                TimerCallback timerCallback = new TimerCallback(UpdateOnCallStatusCallback);
                timerUpdateOnCallStatus = new System.Threading.Timer(timerCallback, null, bInitialDelay ? UPDATE_ONCALL_STATUS_INTERVAL : 0, UPDATE_ONCALL_STATUS_INTERVAL);
            }
        }

        private static void StopUpdateOnCallStatusTimer()
        {
            lock (objUpdateOnCallStatusTimerLock)
            {
                if (timerUpdateOnCallStatus != null)
                {
                    timerUpdateOnCallStatus.Dispose();
                    timerUpdateOnCallStatus = null;
                }
            }
        }

        /// <summary>
        /// Forces an immediate assignment poll, but only for a validated driver; otherwise nothing
        /// happens and no timer is started.
        /// </summary>
        public static void PollForAssignmentUpdate()
        {
            if (DriverValidated)
            {
                lock (objAssignmentPollingTimerLock)
                {
                    RestartAssignmentPolling(false);
                }
            }
        }

        /// <summary>
        /// Forces an immediate on-call status poll through the placeholder mechanism in
        /// RestartUpdateOnCallStatusTimer, again only for a validated driver.
        /// </summary>
        public static void PollForOnCallVehicleUpdate()
        {
            if (DriverValidated)
            {
                lock (objUpdateOnCallStatusTimerLock)
                {
                    RestartUpdateOnCallStatusTimer(false);
                }
            }
        }
        #endregion //Polling timer handling

        #region Handling assignment updates from notifications
        /// <summary>
        /// The stash in Session.AssignmentUpdate is cleared whether or not it was used, so each
        /// stashed update is handled once. Aborts are applied at once under the lock. A new
        /// assignment is fetched on a worker thread and accepted only if its id and response code
        /// equal the pushed ones.
        /// </summary>
        private static void HandleAssignmentUpdate(NotificationManager.AssignmentUpdate update=null)
        {
            if (DriverValidated)
            {
                lock (objAssignmentUpdateLock)
                {
                    //If no update was received, the assignment was probably fetched before a notification could be received and
                    //the assignment update should then exist in the Session.AssignmentUpdate-field
                    if (update == null)
                    {
                        update = Session.AssignmentUpdate;
                    }
                    Session.AssignmentUpdate = null;

                    if (update != null)
                    {
                        if (update.Status == NotificationManager.AssignmentUpdateStatus.AbortedAssignment)
                        {
                            LogInfo(string.Format("Remote notification: Assignment [{0}, {1}] was aborted by server.", update.AssignmentId.ToString(), update.ResponseCode));
                            HandleAbortedAssignment(update.AssignmentId, update.ResponseCode);
                        }
                        else if (update.Status == NotificationManager.AssignmentUpdateStatus.NewAssignment)
                        {
                            LogInfo(string.Format("Remote notification: New assignment [{0}, {1}].", update.AssignmentId.ToString(), update.ResponseCode));
                            // The fetch blocks on the network, so it runs outside the lock on its
                            // own thread, which takes the lock again for HandleNewAssignment.
                            Thread thread = new Thread(delegate ()
                            {
                                Assignment assignment = Session.CalloutServiceClient.GetCalledOutOrAbortedAssignment(Session.Driver.DriverId, true, false);
                                if (assignment != null)
                                {
                                    LogInfo(string.Format("New assignment polled after remote notification [Id: {0}, ReponseCode: {1}, Status: {2}].", assignment.AssignmentId, assignment.ResponseCode, assignment.Status));
                                    // Example: a push for id 12 with response code "AB" is
                                    // accepted only if the fetched assignment also has id 12 and
                                    // code "AB". Anything else is reported through
                                    // AssignmentRetreived with the mismatch flag set.
                                    if (assignment.AssignmentId == update.AssignmentId && assignment.ResponseCode == update.ResponseCode)
                                    {
                                        lock (objAssignmentUpdateLock)
                                        {
                                            Session.HandleNewAssignment(assignment);
                                        }
                                        // The event is raised after the inner lock is released, so
                                        // its handlers run outside objAssignmentUpdateLock.
                                        AssignmentRetreived?.Invoke(true);
                                    }
                                    else
                                    {
                                        LogError("Pushed assignment didn't match current assignment on server. Push was most likely delivered too late");
                                        AssignmentRetreived?.Invoke(false, true);
                                    }
                                }
                                else
                                {
                                    LogError("Could not fetch the new assignment from server.");
                                    AssignmentRetreived?.Invoke(false);
                                }
                            });
                            thread.Start();
                        }
                        else
                        {
                            LogError("Remote notification with unknown update status.");
                        }

                        // Runs for every non-null update, even one with an unknown status, and
                        // moves the regular poll a full interval past this push.
                        RestartAssignmentPolling(true);
                    }//update != null
                }//lock
            }
        }

        /// <summary>
        /// A local simulation skips the DriverValidated check and the assignment lock.
        /// HandleNewAssignment still ignores it until Init has finished.
        /// </summary>
        private static void NotificationManager_AssignmentSimulationRequest()
        {
            Session.LogInfo("Local notification: Assignment simulation.");
            SimulateNewAssignment();
        }
        #endregion //Handling assignment updates from notifications

        #region Portal client
        /// <summary>
        /// Connect to the app portal.
        /// </summary>
        /// <param name="strCustomerKey">The customer key for the current customer.</param>
        public static void ConnectToPortalAsync(string strCustomerKey, PortalClient.PortalConnectionResultEventHandler portalConnectionResultEventHandler)
        {
            // Only starts the connection. The response arrives in
            // PortalClient_PortalConnectionResult, which passes it to the stored handler unless a
            // login in progress takes it over.
            CustomerKey = strCustomerKey;
            Session.portalConnectionResultEventHandler = portalConnectionResultEventHandler;
            LogInfo("Connecting to app portal...");
            PortalClient.Connect(CustomerKey, ApplicationPackageName, ApplicationVersionNumber);
        }

        public static void CheckForUpdate()
        {
            PortalClient.CheckForUpdate();
        }

        /// <summary>
        /// A null response means the portal gave no answer, and the clients are rebuilt from the
        /// last stored service location (empty if none was stored). A success code, with or without
        /// an update, stores the new service URL, rebuilds the clients and applies the portal
        /// settings. Any other non-null code changes nothing here and goes straight to the handlers
        /// at the end.
        /// </summary>
        private static void PortalClient_PortalConnectionResult(PelmeRia.cytarix.webservices.portalservice.PortalResponse response)
        {
            if (response != null)
            {
                LogInfo("Portal connection result received. ResultCode: " + response.ResultCode.ToString());
                if ((response.ResultCode == eResultCode.SUCCESS_NO_UPDATE) || (response.ResultCode == eResultCode.SUCCESS_NEW_UPDATE))
                {
                    PlatformHandler.SetStringConfig("spServiceLocation", response.ServiceUrl);

                    SetupClients(response.ServiceUrl);
                   
                    // Settings may be null. The sender id is stored only when it is non-blank, so
                    // a blank value keeps the old one, while spQuickMode and vido are always
                    // overwritten. UpdateAndSendCurrentAssignment later reads spQuickMode.
                    var settings = PelmeRiaSettings.SettingsFromConfig(response.Config);
                    if (settings != null)
                    {
                        if (!string.IsNullOrWhiteSpace(settings.GoogleCloudMessagingSenderId))
                        {
                            PlatformHandler.SetStringConfig("spGCMSenderId", settings.GoogleCloudMessagingSenderId);
                        }

                        PlatformHandler.SetBoolConfig("spQuickMode", settings.QuickMode);
                        PlatformHandler.SetBoolConfig("vido", settings.Vido);
                        
                    }

                    // During a login a successful portal result goes on to driver validation.
                    // Completion is then reported from CalloutServiceClient_DriverValidationCompleted,
                    // so the handlers below are skipped; any other code completes the login below.
                    if (bDriverLoginInProgress)
                    {
                        LogInfo("Driver login is in progress, validating driver against server...");
                        PlatformHandler.SetStringConfig("spCustomerKey", CustomerKey);
                        CalloutServiceClient.ValidateDriverAsync(Driver.DriverName, Driver.MobilePhoneNo, Driver.DriverGroup);
                        return;
                    }
                }
            }
            else
            {
                SetupClients(PlatformHandler.GetStringConfig("spServiceLocation", ""));
            }

            // A handler from ConnectToPortalAsync takes precedence, and a pending login is then
            // left as it is. Only without such a handler does a pending login finish here. It is
            // reported as offline, with loggedIn taken from ValidOfflineDriverLogin, and the login
            // flag is reset.
            if (portalConnectionResultEventHandler != null)
            {
                portalConnectionResultEventHandler(response);
                portalConnectionResultEventHandler = null;
            }
            else if (DriverLoginCompleted != null)
            {
                DriverLoginCompleted(ValidOfflineDriverLogin(), true);
                DriverLoginCompleted = null;
                bDriverLoginInProgress = false;
            }

        }


        /// <summary>
        /// Builds a new CalloutServiceClient on every call, replacing any earlier one, with the
        /// current CustomerKey and platform id. It subscribes the validation handler on the new
        /// instance and points the app info client at the same base URL.
        /// </summary>
        private static void SetupClients(string serviceBaseUrl)
        {
            CalloutServiceClient = new CalloutServiceClient(CustomerKey, ApplicationPackageName, (int) PlatformHandler.Platform, serviceBaseUrl, Logger);
            
            CalloutServiceClient.DriverValidationCompleted += CalloutServiceClient_DriverValidationCompleted;

            AppInfoRestServiceClient = new VehicleAppInfoServiceClient(Logger, 30);
            AppInfoRestServiceClient.SetServiceUrl(serviceBaseUrl);
        }

        /// <summary>
        /// Ignored unless a login is in progress. On success the driver info is saved so a later
        /// offline login can rebuild it, then the logging service is restarted and push
        /// registration runs. Driver is set first because both steps read it, and
        /// HandleFirebaseRegistration requires DriverValidated. On failure the stored config is
        /// tried instead: a rejected driver with a complete stored login is still reported as
        /// logged in, with connectionFailed passed through.
        /// </summary>
        private static void CalloutServiceClient_DriverValidationCompleted(bool bValidated, bool connectionFailed, DriverInfo driverInfo)
        {
            if (bDriverLoginInProgress)
            {
                if (bValidated)
                {
                    LogInfo(string .Format("Driver \"{0}\" ({1}) was validated.", driverInfo.DriverName, driverInfo.MobilePhoneNo));
                    Driver = driverInfo;
                    
                    PlatformHandler.SetStringConfig("spDriverName", Driver.DriverName);
                    PlatformHandler.SetStringConfig("spDriverMobilePhoneNo", Driver.MobilePhoneNo);
                    PlatformHandler.SetIntConfig("spDriverGroupId", Driver.DriverGroup.Id);
                    PlatformHandler.SetStringConfig("spDriverGroupName", Driver.DriverGroup.Name);
                    PlatformHandler.SetIntConfig("spDriverId", Driver.DriverId);
                    
                    SetUpLoggingService();

                    HandleFirebaseRegistration();
                }//if (bValidated)
                else
                {
                    LogInfo(string.Format("Driver \"{0}\" ({1}) could not be validated.", driverInfo.DriverName, driverInfo.MobilePhoneNo));
                }

                if (DriverLoginCompleted != null)
                {
                    //It the driver login could not be validated with the server through the portalclient, validate login offline
                    if (!bValidated && ValidOfflineDriverLogin())
                    {
                        bValidated = true;
                    }
                    DriverLoginCompleted(bValidated, connectionFailed);
            
                    DriverLoginCompleted = null;
                }

                bDriverLoginInProgress = false;
            }
        }

        /// <summary>
        /// Any previous client is stopped before it is replaced. The last send time comes from
        /// config and defaults to the start of today when none is stored; LogFilesSentCallback
        /// keeps it current.
        /// </summary>
        private static void SetUpLoggingService()
        {
            if (LoggingServiceClient != null)
            {
                LoggingServiceClient.Stop();
            }

            string errorFilesPath = System.IO.Path.Combine(logFilesPath, CRASH_FOLDER);
            DateTime dLatestSend = PlatformHandler.GetDateTimeConfig("LogFileLatestSendTime", DateTime.Now.Date);
            LoggingServiceClient = new LoggingServiceClient(LogFilesSentCallback, Logger, logFilesPath, errorFilesPath, ApplicationPackageName, ApplicationVersionName, CustomerKey, PlatformHandler.GetDeviceName(), PlatformHandler.GetOSVersion(), Driver.MobilePhoneNo, dLatestSend, "", "");
        }
        #endregion //Portal client

        #region Driver login logout
        /// <summary>
        /// Begin a driver login procedure. If the driver is not validated (all driver info available and connected to a valid company account) then the driver is logged in.
        /// </summary>
        /// <param name="driverLoginCompletedHandler">Event handler for the login completed event.</param>
        /// <returns>Returns true if the driver login procedure could be initiated, which means that driver login is not in progress and that the driver info exist. Otherwise false is returned.</returns>
        public static bool BeginDriverLogin(DriverLoginCompletedHandler driverLoginCompletedHandler, DriverInfo driverInfo = null)
        {
            // Returns false without starting a login when one is already running, no customer key
            // is known, or the driver info is incomplete. Driver is already replaced before the
            // last of these checks, so a false return can still change Driver. When it returns
            // true, the result arrives later through driverLoginCompletedHandler.
            if (bDriverLoginInProgress)
            {
                //Driver login is already in progress.
                return false;
            }

            //If the customer key is not set, fetch it from config (secure storage)
            if (string.IsNullOrEmpty(CustomerKey))
            {
                CustomerKey = PlatformHandler.GetStringConfig("spCustomerKey", string.Empty);
                if (string.IsNullOrEmpty(CustomerKey))
                {
                    //No customer key exist, connect to portal. This driver login attempt will have to end. Driver login procedure can be restarted through BeginDriverLogin when the customer key is set.
                    return false;
                }
            }

            //Get the driver info
            if (driverInfo == null)
            {
                string strDriverName = PlatformHandler.GetStringConfig("spDriverName", string.Empty);
                string strDriverMobilePhoneNo = PlatformHandler.GetStringConfig("spDriverMobilePhoneNo", string.Empty);
                int iDriverGroupId = PlatformHandler.GetIntConfig("spDriverGroupId", -1);
                string strDriverGroupName = PlatformHandler.GetStringConfig("spDriverGroupName", string.Empty);

                // DriverId -1 keeps DriverValidated false until server validation supplies the
                // real driver info.
                Driver = new DriverInfo()
                {
                    DriverName = strDriverName,
                    MobilePhoneNo = strDriverMobilePhoneNo,
                    DriverGroup = new DriverGroup() { Name = strDriverGroupName, Id = iDriverGroupId },
                    DriverId = -1,
                };
            }
            else
            {
                Driver = driverInfo;
            }

            //Verify that the driver info exist, otherwise the driver login procedure can not be initiated
            if (string.IsNullOrEmpty(Driver.DriverName) || string.IsNullOrEmpty(Driver.MobilePhoneNo) || Driver.DriverGroup == null || Driver.DriverGroup.Id <= 0)
            {
                // Example: with no stored group, the group id defaults to -1, fails the Id <= 0
                // test, and the login is refused here.
                return false;
            }

            LogInfo(string.Format("Beginning login for driver \"{0}\" ({1}).", Driver.DriverName, Driver.MobilePhoneNo));

            // The handler and the flag are set only after every check has passed, so a false
            // return leaves no login pending.
            DriverLoginCompleted = driverLoginCompletedHandler;
            bDriverLoginInProgress = true;



            //If the driver has not previously logged in or was in the middle of logging in, the call out service must first be setup by connecting to the app portal.
            //This will verify the customer key againt the server and fetch the url's for the call out web service.
            if (CalloutServiceClient == null)
            {
                // Without a service client, the login continues in
                // PortalClient_PortalConnectionResult, which builds the client and then starts
                // validation itself.
                LogInfo("Not previously connected to app portal. Connecting...");
                PortalClient.Connect(CustomerKey, ApplicationPackageName, ApplicationVersionNumber);
                return true;
            }

            // On this path the key is stored before validation, as on the portal path, so it stays
            // stored even if the server later rejects the driver.
            PlatformHandler.SetStringConfig("spCustomerKey", CustomerKey);
            
            LogInfo("Validating driver against server...");
            CalloutServiceClient.ValidateDriverAsync(Driver.DriverName, Driver.MobilePhoneNo, Driver.DriverGroup);

            return true;
        }

        /// <summary>
        /// Rebuilds the driver from stored config and reports whether the stored login is complete:
        /// customer key, name and phone non-empty, group id above 0 and driver id above -1. Driver
        /// is replaced only when the login is complete. The last on-call vehicle is restored from
        /// the local repository and the check-connection message is shown on every call, whatever
        /// the result.
        /// </summary>
        public static bool ValidOfflineDriverLogin()
        {
            string strCustomerKey = PlatformHandler.GetStringConfig("spCustomerKey", string.Empty);
            int iDriverId = PlatformHandler.GetIntConfig("spDriverId", -1);
            string strDriverName = PlatformHandler.GetStringConfig("spDriverName", string.Empty);
            string strDriverMobilePhoneNo = PlatformHandler.GetStringConfig("spDriverMobilePhoneNo", string.Empty);
            int iDriverGroupId = PlatformHandler.GetIntConfig("spDriverGroupId", -1);
            string strDriverGroupName = PlatformHandler.GetStringConfig("spDriverGroupName", string.Empty);

            bool bValidDriverInfo = (!string.IsNullOrEmpty(strCustomerKey) && !string.IsNullOrEmpty(strDriverName) && !string.IsNullOrEmpty(strDriverMobilePhoneNo) && strDriverGroupName != null && iDriverGroupId > 0 && iDriverId > -1);

            if (bValidDriverInfo)
            {
                Logger.LogMessage(LogSeverity.BigInfo, $"Logging in offline with driver id {iDriverId}.");
                Driver = new DriverInfo()
                {
                    DriverName = strDriverName,
                    MobilePhoneNo = strDriverMobilePhoneNo,
                    DriverGroup = new DriverGroup() { Name = strDriverGroupName, Id = iDriverGroupId },
                    DriverId = iDriverId,
                };
            }

            string lastVehicleOnCallRegNr = PlatformHandler.GetStringConfig("LastVehicleOnCallRegNr", string.Empty);
            
            if (!string.IsNullOrEmpty(lastVehicleOnCallRegNr))
            {
                // Writing the backing field skips the setter, so the stored registration number is
                // not rewritten.
                vehicleOnCall = VehicleRepository.GetVehicleByRegNr(lastVehicleOnCallRegNr);
            }


            PlatformHandler.ShowQuickMessageNonBlocking(Strings.CheckConnection);

            return bValidDriverInfo;
        }

        /// <summary>
        /// Stops assignment polling and wipes the stored login, so ValidOfflineDriverLogin fails
        /// afterwards. Clearing CalloutServiceClient makes DriverValidated and
        /// CustomerCodeValidated false, and the next BeginDriverLogin goes through the portal
        /// again.
        /// </summary>
        public static void DriverLogout()
        {
            if (Driver != null)
            {
                LogInfo(string.Format("Logging out driver \"{0}\" ({1}).", Driver.DriverName, Driver.MobilePhoneNo));
            }

            StopAssignmentPolling();

            PlatformHandler.SetStringConfig("spCustomerKey", string.Empty);
            PlatformHandler.SetIntConfig("spDriverId", -1);
            PlatformHandler.SetStringConfig("spDriverName", string.Empty);
            PlatformHandler.SetStringConfig("spDriverMobilePhoneNo", string.Empty);
            PlatformHandler.SetIntConfig("spDriverGroupId", -1);
            PlatformHandler.SetStringConfig("spDriverGroupName", string.Empty);

            CustomerKey = string.Empty;
            CalloutServiceClient = null;

            if (LoggingServiceClient != null)
            {
                LoggingServiceClient.Stop();
                LoggingServiceClient = null;
            }

            Driver = null;
        }
        #endregion //Driver login logout

        #region On call handling
        /// <summary>
        /// Returns true only for an Ok result that comes with a vehicle. A Denied result sets
        /// vehicleHasAssignment to true and returns false. forceTakeOverAssignment is passed to the
        /// server unchanged.
        /// </summary>
        public static bool PutDriverOnCall(string strVehicleRegNr, out bool vehicleHasAssignment, bool forceTakeOverAssignment = false)
        {
            vehicleHasAssignment = false;
            if (DriverValidated)
            {
                LogInfo(string.Format("Putting driver on-call \"{0}\" ({1}).", Driver.DriverName, strVehicleRegNr));
                ServiceCallResultCode iResultCode = CalloutServiceClient.PutDriverOnCall(Driver.DriverId, strVehicleRegNr, out Vehicle onCallVehicle, forceTakeOverAssignment);
                if (iResultCode == ServiceCallResultCode.Ok && onCallVehicle != null)
                {
                    // The on-call timer restarts with a delay before the new vehicle is set. The
                    // next status poll is then a full interval away and compares against this
                    // vehicle.
                    RestartUpdateOnCallStatusTimer(true);

                    CurrentOnCallVehicle = onCallVehicle;
                    OnCallVehicleUpdated?.Invoke(onCallVehicle, null);


                    // pollNow triggers an immediate alarm, and because a vehicle is now set the
                    // repeating schedule starts too. SendAppVersion has to come after
                    // CurrentOnCallVehicle is set, because it requires DriverIsOnCall.
                    UpdatePollingAlarm(true);
                    SendAppVersion();

                    // An assignment already active on the server for this driver is merged in at
                    // once rather than at the next poll.
                    Assignment a = Session.CalloutServiceClient.GetActiveAssignment(Session.Driver.DriverId);
                    if (a != null)
                    {
                        HandleNewAssignment(a);
                    }
                    return true;
                }
                else if(iResultCode == ServiceCallResultCode.Denied)
                {
                    vehicleHasAssignment = true;
                }
                return false;
            }//if

            return false;
        }

        /// <summary>
        /// Sends only while a real vehicle (Id above 0) is on call. The vehicle number is set on
        /// the client before the request.
        /// </summary>
        public static void SendAppVersion()
        {
            if (DriverIsOnCall(out Vehicle currentOncallVehicle))
            {
                AppInfoRestServiceClient.CurrentVehicleNumber = currentOncallVehicle.Number;
  
                AddAppVersionRequest appVersion = new AddAppVersionRequest()
                {
                    MobileApp = (int)MobileApp.Zalvenex,
                    MobilePlatform = (int)Platform.Android,
                    Version = ApplicationVersionNumber.ToString(),
                    OSVersion = PlatformHandler.GetOSVersion(),
                    Hardware = PlatformHandler.GetDeviceName()
                };

                AppInfoRestServiceClient.AddAppVersion(appVersion);
            }
        }

        /// <summary>
        /// Needs both a validated driver and a real on-call vehicle. The stored registration number
        /// is cleared here because the setter ignores null. UpdatePollingAlarm then cancels the
        /// repeating alarm, since no vehicle remains.
        /// </summary>
        public static bool RemoveDriverOnCall()
        {
            if (DriverValidated && DriverIsOnCall(out Vehicle ocVehicle))
            {
                LogInfo(string.Format("Removing driver from on-call \"{0}\" ({1}).", Driver.DriverName, ocVehicle.RegNr));
                if (CalloutServiceClient.RemoveDriverOnCall(Driver.DriverId, ocVehicle.Id))
                {
                    PlatformHandler.SetStringConfig("LastVehicleOnCallRegNr", string.Empty);
                    RestartUpdateOnCallStatusTimer(true);

                    CurrentOnCallVehicle = null;
                    OnCallVehicleUpdated?.Invoke(null, null);
                    UpdatePollingAlarm(false);
                    return true;
                }
                else
                    return false;
            }//if

            return false;
        }
        #endregion //On call handling

        #region Driver and assignment info
        public static string CustomerKey { get; private set; }

        public static DriverInfo Driver
        {
            get;
            set;
        }

        /// <summary>
        /// True only when a current assignment is loaded and flagged active; an assignment waiting
        /// in the queue does not count.
        /// </summary>
        public static bool HasActiveAssignment
        {
            get
            {
                return (Session.CurrentAssignment != null && Session.CurrentAssignment.IsActive);
            }
        }

        public static Assignment CurrentAssignment { get; set; }

        /// <summary>
        /// Stash for a pushed assignment update, which the next HandleAssignmentUpdate consumes and
        /// clears.
        /// </summary>
        public static NotificationManager.AssignmentUpdate AssignmentUpdate { get; set; }

        /// <summary>
        /// Only a vehicle with Id above 0 counts. Example: null and the Id -1 placeholder both give
        /// false with onCallvehicle set to null, while a vehicle with Id 7 gives true.
        /// </summary>
        public static bool DriverIsOnCall(out Vehicle onCallvehicle)
        {
            if (CurrentOnCallVehicle?.Id > 0)
            {
                onCallvehicle = CurrentOnCallVehicle;
            }
            else
            {
                onCallvehicle = null;
            }
            return (onCallvehicle != null);
        }
        #endregion //Driver and assignment info

        #region Assignment handling

        /// <summary>
        /// Replaces CurrentAssignment with whatever the repository reports as the current
        /// assignment.
        /// </summary>
        public static void LoadCurrentAssignmentFromDB()
        {
            CurrentAssignment = AssignmentRepository.GetCurrentAssignment();
        }

        public static void LoadFiveLatestAssignmentFromDB()
        {
            FiveLatestAssignment = AssignmentRepository.GetFiveLatestAssignment();
        }

        /// <summary>
        /// The lock is held only while the thread is created and started. The server call and the
        /// database update in the thread body run after the lock has been released. The result is
        /// reported through AssignmentSent, with forQueue true for an AcceptedEnqueued status.
        /// </summary>
        public static void UpdateAndSendCurrentAssignment()
        {
            lock (objAssignmentUpdateLock)
            {
                //The assignment (leg) status has changed, update both in local db and server
                Thread thread = new Thread(delegate ()
                {
                    // A queued assignment takes precedence over the current one. It is the one
                    // sent, and it is cleared once it has been sent as accepted and enqueued or as denied.
                    if (CurrentAssignment != null || NewAssignmentForQueue != null)
                    {
                        Assignment assignment;
                        if (NewAssignmentForQueue == null)
                        {
                            assignment = CurrentAssignment;
                        }
                        else
                        {
                            assignment = NewAssignmentForQueue;
                        }

                        Session.LogInfo(string.Format("Updating assignment [Id: {0}, ReponseCode: {1}, Status: {2}] in database.", assignment.AssignmentId.ToString(), assignment.ResponseCode, assignment.Status.ToString()));

                        ServiceCallResultCode iResultCode = ServiceCallResultCode.Ok;
                        if (!assignment.IsSimulation)
                        {
                            Session.LogInfo(string.Format("Sending assignment update [Id: {0}, ReponseCode: {1}, Status: {2}] to server.", assignment.AssignmentId.ToString(), assignment.ResponseCode, assignment.Status.ToString()));

                            // Each status maps to one server call. A status not listed here, such
                            // as Unknown, sends nothing and leaves the code Ok, so only the local
                            // database is updated. Simulated assignments skip the server in the
                            // same way.
                            switch (assignment.Status)
                            {
                                case Assignment.AssignmentStatus.Accepted:
                                case Assignment.AssignmentStatus.AcceptedEnqueued:
                                    if (assignment.Status == Assignment.AssignmentStatus.Accepted)
                                    {
                                        iResultCode = Session.CalloutServiceClient.AcceptAssignment(Session.Driver.DriverId, assignment.AssignmentId, assignment.ResponseCode);
                                    }
                                    else if (assignment.Status == Assignment.AssignmentStatus.AcceptedEnqueued)
                                    {
                                        iResultCode = Session.CalloutServiceClient.AcceptAndEnqueueAssignment(Session.Driver.DriverId, assignment.AssignmentId, assignment.ResponseCode);
                                        NewAssignmentForQueue = null;
                                    }
                                    break;

                                case Assignment.AssignmentStatus.Started:
                                    iResultCode = Session.CalloutServiceClient.StartAssignment(Session.Driver.DriverId, assignment.AssignmentId, assignment.ResponseCode);
                                    break;

                                case Assignment.AssignmentStatus.Finished:
                                    // In quick mode a finish is sent as accept-and-finish in one
                                    // call, and any queued assignment is dropped.
                                    if (PlatformHandler.GetBoolConfig("spQuickMode", false))
                                    {
                                        iResultCode = Session.CalloutServiceClient.AcceptAndFinishAssignment(Session.Driver.DriverId, assignment.AssignmentId, assignment.ResponseCode);
                                        if (NewAssignmentForQueue != null)
                                        {
                                            NewAssignmentForQueue = null;
                                        }
                                    }
                                    else
                                    {
                                        iResultCode = Session.CalloutServiceClient.FinishAssignment(Session.Driver.DriverId, assignment.AssignmentId, assignment.ResponseCode);
                                    }
                                    break;

                                case Assignment.AssignmentStatus.Denied:
                                    iResultCode = Session.CalloutServiceClient.RejectAssignment(Session.Driver.DriverId, assignment.AssignmentId, assignment.ResponseCode);
                                    NewAssignmentForQueue = null;
                                    break;
                            }
                        }

                        // On success the local row is updated. If that update fails, the method
                        // ends without raising AssignmentSent.
                        if (iResultCode == ServiceCallResultCode.Ok)
                        {
                            if (!AssignmentRepository.Update(assignment))
                            {
                                Session.LogError("Could not update assignment in database");
                                return;
                            }
                        }
                        else
                        {
                            Session.LogInfo(string.Format("Could not update assignment at server. Code={0}.", iResultCode.ToString()));
                            //The assignment status update could fail if the Combo user has already updated the assignment. Load it from local DB anyway,...
                            LoadCurrentAssignmentFromDB();
                            //...and the see if it could be an invalid request because the assignment was pushed to be aborted
                            if (iResultCode == ServiceCallResultCode.InvalidRequest)
                            {
                                Assignment serverUpdate = Session.CalloutServiceClient.GetAssignment(assignment.AssignmentId, assignment.ResponseCode);
                                if (serverUpdate != null)
                                {
                                    Session.LogInfo(string.Format("This assignment is {0} on server. Updating local...", serverUpdate.Status));
                                    assignment.Status = serverUpdate.Status;
                                    // Active is derived from the server status. Accepted or
                                    // Started gives active; anything else, for example Finished or
                                    // AbortedByServer, gives inactive.
                                    assignment.IsActive = (assignment.Status == Assignment.AssignmentStatus.Accepted || assignment.Status == Assignment.AssignmentStatus.Started); 
                                    AssignmentRepository.Update(assignment);
                                    Session.LogInfo(string.Format("The local assignment was set to {0} and {1}.", assignment.Status, assignment.IsActive ? "active" : "inactive"));
                                }
                            }
                        }

                        Session.AssignmentSent?.Invoke(iResultCode == ServiceCallResultCode.Ok, assignment.Status == Assignment.AssignmentStatus.AcceptedEnqueued);
                    }//(Session.CurrentAssignment != null)
                    else
                    {
                        Logger.LogMessage(LogSeverity.Info, "Tried to update and send current assignment, but there is no current assignment or new assignment for queue");
                    }
                });//thread


                thread.Start();
            }
        }

        /// <summary>
        /// Built entirely on the device, with id 0, response code "SIM" and IsSimulation true.
        /// UpdateAndSendCurrentAssignment therefore never sends it to the server, and
        /// HandleNewAssignment retires it as soon as a real assignment arrives.
        /// </summary>
        static void SimulateNewAssignment()
        {
            var assignment = new Assignment()
            {
                AssignmentId = 0,
                ResponseCode = "SIM",
                RouteName = Application.Context.GetString(Resource.String.SimulatedRouteName),
                ScenarioName = Application.Context.GetString(Resource.String.SimulatedScenario),
                Action = Application.Context.GetString(Resource.String.SimulatedRouteName),
                Note = Application.Context.GetString(Resource.String.SimulatedAssignmentNote),
                AssignedDate = DateTime.Now,
                AcceptedDate = null,
                FinishedDate = null,
                StatusValue = (int)Assignment.AssignmentStatus.Unknown,
                IsActive = false,
                IsSimulation = true,
                InternalId = -1,
            };
            HandleNewAssignment(assignment);
        }

        /// <summary>
        /// Ignores null or finished assignments, and any assignment before Init completes. An
        /// active assignment the server has finished is closed first. If nothing is still active,
        /// the new assignment is stored and activated unless it is aborted. Otherwise a real,
        /// different assignment is queued when the queue is empty. A duplicate with the same id and
        /// response code, a simulation, or a second assignment for the queue is not stored.
        /// </summary>
        public static void HandleNewAssignment(Assignment assignmentNew)
        {
            if (Session.Initialized && assignmentNew != null && assignmentNew.Status != Assignment.AssignmentStatus.Finished)
            {
                FinishActiveAssignment();

                Session.LogInfo(string.Format("New assignment received: [Id: {0}, ReponseCode: {1}, Route: {2}, Status: {3}].", assignmentNew.AssignmentId.ToString(), assignmentNew.ResponseCode, assignmentNew.RouteName, assignmentNew.Status));

                Assignment assignmentActive = AssignmentRepository.GetActiveAssignment();
                bool bActiveAssignmentExist = (assignmentActive != null);
                // A simulated active assignment always gives way: it is marked finished, and the
                // new assignment is handled as if nothing were active.
                if (bActiveAssignmentExist && assignmentActive.IsSimulation)
                {
                    assignmentActive.IsActive = false;
                    assignmentActive.Status = Assignment.AssignmentStatus.Finished;
                    assignmentActive.FinishedDate = DateTime.Now;
                    AssignmentRepository.Update(assignmentActive);
                    bActiveAssignmentExist = false;
                }

                if (!bActiveAssignmentExist)
                {
                    Session.LogInfo("No active assignment exist. The received assignment will be activated.");
                    if (assignmentNew.Status != Assignment.AssignmentStatus.AbortedByServer)
                    {
                        assignmentNew.IsActive = true;
                    }
                    AssignmentRepository.Add(assignmentNew);
                }
                else
                {
                    if (!assignmentNew.IsSimulation && NewAssignmentForQueue == null)
                    {
                        if ((assignmentActive.AssignmentId != assignmentNew.AssignmentId) || (assignmentActive.ResponseCode != assignmentNew.ResponseCode))
                        {
                            Session.LogInfo(string.Format("A new assignment arrived while an active assignment already exist [Id: {0}]. The new assignment will be queued.", assignmentActive.AssignmentId.ToString()));
                            // A queued assignment is stored inactive with status Unknown. Once its
                            // status is set, UpdateAndSendCurrentAssignment sends it in preference
                            // to CurrentAssignment.
                            assignmentNew.Status = Assignment.AssignmentStatus.Unknown;
                            assignmentNew.IsActive = false;
                            Session.NewAssignmentForQueue = assignmentNew;
                            AssignmentRepository.Add(assignmentNew);
                        }
                    }
                }
            }//if
        }

        /// <summary>
        /// Looks the assignment up locally by id and response code. When found, it is marked
        /// AbortedByServer, inactive and finished now, and the user is told only if the database
        /// update succeeds. Nothing is created for an assignment that is not in the local database.
        /// </summary>
        public static void HandleAbortedAssignment(Int32 assignmentId, String responseCode, Assignment assignment = null)
        {

            Assignment localAssignment = AssignmentRepository.GetAssignment(assignmentId, responseCode, true);
            if (localAssignment != null)
            {
                Session.LogInfo(string.Format("The assignment [Id: {0}, ReponseCode: {1}] will be aborted.", assignmentId.ToString(), responseCode));
                localAssignment.Status = Assignment.AssignmentStatus.AbortedByServer;
                localAssignment.IsActive = false;
                localAssignment.FinishedDate = DateTime.Now;
                if (AssignmentRepository.Update(localAssignment))
                {
                    PlatformHandler.ShowQuickMessageNonBlocking(Application.Context.GetString(Resource.String.assignmentAborted));
                }
            }
            else
            {
                Session.LogInfo(string.Format("Could not load an aborted assignment from database [Id: {0}, ReponseCode: {1}].", assignmentId.ToString(), responseCode));
            }
        }

        /// <summary>
        /// The timer callback only starts a worker thread, so network calls never block the timer
        /// thread. Under the assignment lock the worker takes three steps. It applies a called-out
        /// or aborted assignment from the server, reconciles the current assignment's status with
        /// the server, and then picks up an assignment that the server shows as accepted.
        /// </summary>
        private static void AssignmentPollingCallback(Object objState)
        {
            Thread thread = new Thread(delegate ()
            {
                lock (objAssignmentUpdateLock)
                {
                    Session.LogInfo("Polling server for assignment updates...");

                    //Poll for new assignment or abort instructions
                    Assignment serverUpdate = Session.CalloutServiceClient.GetCalledOutOrAbortedAssignment(Session.Driver.DriverId, true, true);
                    if (serverUpdate != null)
                    {
                        Session.LogInfo(string.Format("Polling returned an assignment update: [Id: {0}, ReponseCode: {1}, Status: {2}].", serverUpdate.AssignmentId.ToString(), serverUpdate.ResponseCode, serverUpdate.Status.ToString()));
                        // The polled status selects the action: AbortedByServer aborts locally,
                        // Unknown is a new call-out, Finished closes the active assignment, and
                        // any other status is only logged.
                        if (serverUpdate.Status == Assignment.AssignmentStatus.AbortedByServer)
                        {
                            HandleAbortedAssignment(serverUpdate.AssignmentId, serverUpdate.ResponseCode, serverUpdate);
                        }
                        else if (serverUpdate.Status == Assignment.AssignmentStatus.Unknown)
                        {
                            HandleNewAssignment(serverUpdate);
                        }
                        else if(serverUpdate.Status == Assignment.AssignmentStatus.Finished)
                        {
                            FinishActiveAssignment();
                        }
                        else
                        {
                            Session.LogError(string.Format("Invalid status ({0}) for polled assignment update.", serverUpdate.StatusValue));
                        }
                    }

                    // Reconciliation needs a loaded current assignment. The server copy is fetched
                    // by id and response code, and nothing happens when the server returns none.
                    if (Session.CurrentAssignment != null)
                    {
                        //Verify that the current local assignment matches the assignment on the server (if not, it means that the driver hasn't updated the assignment state lately or that the one in Combo has been updated)
                        Assignment serverCurrentAssignment = Session.CalloutServiceClient.GetAssignment(Session.CurrentAssignment.AssignmentId, Session.CurrentAssignment.ResponseCode);
                        if (serverCurrentAssignment != null && Session.CurrentAssignment.Status != serverCurrentAssignment.Status)
                        {
                            // A local Accepted against a server AcceptedEnqueued is treated as
                            // matching and left alone.
                            if (Session.CurrentAssignment.Status != Assignment.AssignmentStatus.Accepted || serverCurrentAssignment.Status != Assignment.AssignmentStatus.AcceptedEnqueued)
                            {
                                if (Session.CurrentAssignment.Status != serverCurrentAssignment.Status)
                                {
                                    Session.LogInfo(string.Format("The local assignment ({0}) status ({1}) is different from server status ({2}).", Session.CurrentAssignment.AssignmentId, Session.CurrentAssignment.Status, serverCurrentAssignment.Status));
                                    // A server Started against a local Accepted is copied into the
                                    // local assignment. Every other difference is resolved by
                                    // sending the local status again.
                                    if (serverCurrentAssignment.Status == Assignment.AssignmentStatus.Started && Session.CurrentAssignment.Status == Assignment.AssignmentStatus.Accepted)
                                    {
                                        Session.LogInfo("Assignment was probably started from Combo. Updating local.");
                                        Session.CurrentAssignment.Status = Assignment.AssignmentStatus.Started;
                                        AssignmentRepository.Update(Session.CurrentAssignment);
                                    }
                                    else
                                    {
                                        Session.LogInfo("Sending command again...");
                                        // Example: the local assignment is Finished but the server
                                        // has it as Accepted. Start is sent first, so the server
                                        // moves to Started before the finish is sent again.
                                        if (serverCurrentAssignment.Status == Assignment.AssignmentStatus.Accepted && Session.CurrentAssignment.Status == Assignment.AssignmentStatus.Finished)
                                        {
                                            Session.CalloutServiceClient.StartAssignment(Session.Driver.DriverId, Session.CurrentAssignment.AssignmentId, Session.CurrentAssignment.ResponseCode);
                                        }

                                        // Called while this thread holds the lock. It takes the
                                        // same lock again without blocking and sends from yet
                                        // another thread.
                                        Session.UpdateAndSendCurrentAssignment();
                                    }
                                }
                            }
                        }
                    }

                    //Poll for accepted assignment updates that have changed at the server
                    Assignment acceptedAssignment = Session.CalloutServiceClient.GetAcceptedAssignmentForDriver(Session.Driver.DriverId);
                    if (acceptedAssignment != null)
                    {
                        // With no current assignment, or an inactive one, a server-accepted
                        // assignment is handled as new. If it is the current assignment and still
                        // marked Unknown, it is promoted to Accepted.
                        if ((Session.CurrentAssignment == null) || (!Session.CurrentAssignment.IsActive))
                        {
                            HandleNewAssignment(acceptedAssignment);
                        }
                        else if (Session.CurrentAssignment?.AssignmentId == acceptedAssignment.AssignmentId && Session.CurrentAssignment.Status == Assignment.AssignmentStatus.Unknown)
                        {
                            HandleAcceptedAssignmentUpdateFromServer(acceptedAssignment);
                        }
                    }
                }//lock
            });
            thread.Start();
        }

        /// <summary>
        /// Checks the database's active assignment again and promotes it only if it has the same id
        /// and is still Unknown, copying the server's accepted date.
        /// </summary>
        private static void HandleAcceptedAssignmentUpdateFromServer(Assignment acceptedAssignment)
        {
            lock (objAssignmentUpdateLock)
            {
                Assignment activeAssignment = Session.AssignmentRepository.GetActiveAssignment();
                if (activeAssignment?.AssignmentId == acceptedAssignment.AssignmentId && activeAssignment.Status == Assignment.AssignmentStatus.Unknown)
                {
                    activeAssignment.Status = Assignment.AssignmentStatus.Accepted;
                    activeAssignment.AcceptedDate = acceptedAssignment.AcceptedDate;
                    Session.AssignmentRepository.Update(activeAssignment);
                    Session.CurrentAssignment = activeAssignment;
                }
            }
        }

        /// <summary>
        /// Closes the local active assignment only when the server reports it Finished, and takes
        /// the server's finish date. The user is told only about a recent finish. A finish 10
        /// minutes ago is later than now minus 15 minutes, so CompareTo is positive and the message
        /// shows. A finish 20 minutes ago, or a null date, shows nothing.
        /// </summary>
        public static void FinishActiveAssignment()
        {
            lock (objAssignmentUpdateLock)
            {
                Assignment activeAssignment = AssignmentRepository.GetActiveAssignment();
                if (activeAssignment != null)
                {
                    Assignment serverUpdate = CalloutServiceClient.GetAssignment(activeAssignment.AssignmentId, activeAssignment.ResponseCode);
                    if (serverUpdate?.Status == Assignment.AssignmentStatus.Finished)
                    {
                        activeAssignment.Status = Assignment.AssignmentStatus.Finished;
                        activeAssignment.IsActive = false;
                        activeAssignment.FinishedDate = serverUpdate.FinishedDate;
                        AssignmentRepository.Update(activeAssignment);
                        CurrentAssignment = activeAssignment;

                        if (serverUpdate.FinishedDate?.CompareTo(DateTime.Now.AddMinutes(-15.0)) > 0)
                        {
                            PlatformHandler.ShowQuickMessageNonBlocking(Application.Context.GetString(Resource.String.assignmentFinished));
                        }
                    }
                }
            }
        }
        #endregion //Assignment handling

        #region OnCall vehicle handling
        /// <summary>
        /// Runs on the timer thread. A change is detected when the server returns a vehicle whose
        /// id differs from the current one, or when no vehicle is set. It is also detected when the
        /// server returns none while a vehicle is set and stop is false. With no
        /// CalloutServiceClient the call is skipped, v stays null and stop stays false, so a
        /// vehicle that is set is cleared.
        /// </summary>
        private static void UpdateOnCallStatusCallback(Object state)
        {
            bool bOnCallStatusChanged = false;

            if (Driver == null)
            {
                return;
            }

            bool stop = false;
            Vehicle v = CalloutServiceClient?.GetOnCallVehicleForDriver(Driver.DriverId, out stop);
            if (v != null)
            {
                if (CurrentOnCallVehicle == null || CurrentOnCallVehicle.Id != v.Id)
                {
                    //Driver on call status changed
                    bOnCallStatusChanged = true;

                    //Update database with new vehicle information
                    if (!string.IsNullOrEmpty(v.RegNr))
                    {
                        // Reached only for vehicles with a registration number. The row is updated
                        // when the vehicle already exists and added otherwise.
                        if (VehicleRepository.VehicleExists(v.RegNr))
                        {
                            VehicleRepository.UpdateVehicle(v);
                        }
                        else
                        {
                            VehicleRepository.AddVehicle(v);
                        }
                    }
                }
            }
            else if(CurrentOnCallVehicle != null && !stop)
            {
                bOnCallStatusChanged = true;
            }

            if (bOnCallStatusChanged)
            {
                // The setter stores the new registration number when v is non-null.
                // UpdatePollingAlarm then starts or cancels the repeating alarm to match the new
                // state.
                CurrentOnCallVehicle = v;
                OnCallVehicleUpdated?.Invoke(v, null, true);

                UpdatePollingAlarm(false);
            }
        }

        /// <summary>
        /// With pollNow, a one-shot alarm is set for elapsed time 0, which has already passed, so
        /// it fires at once. The repeating schedule then follows the on-call state through
        /// bPollingAlarmSet. It is cancelled when no vehicle is set, started when one is, and
        /// otherwise left unchanged.
        /// </summary>
        private static void UpdatePollingAlarm(bool pollNow = false)
        {
            if (pollNow)
            {
                var pollNowIntent = PendingIntent.GetService(Application.Context, 0, new Android.Content.Intent("se.cytarix.PelmeRia.android.PollingAlarmReceiver"), PendingIntentFlags.OneShot | PendingIntentFlags.Immutable);
                pollingAlarmManager.Set(AlarmType.ElapsedRealtimeWakeup, 0, pollNowIntent);
            }

            // UpdateCurrent keeps any earlier PendingIntent for the same intent, so Cancel and
            // SetInexactRepeating act on one schedule and a set alarm stays live.
            PendingIntent pendingIntent = PendingIntent.GetService(Application.Context, 0, new Android.Content.Intent("se.cytarix.PelmeRia.android.PollingAlarmReceiver"), PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

            if (bPollingAlarmSet && CurrentOnCallVehicle == null)
            {
                LogInfo("Cancelling current polling alarm schedule");
                pollingAlarmManager.Cancel(pendingIntent);
                bPollingAlarmSet = false;
            }
            if (!bPollingAlarmSet && CurrentOnCallVehicle != null)
            {
                LogInfo("Setting new polling alarm schedule");
                // Repeats every 2 * 60 * 1000 = 120000 ms, which is two minutes, starting now.
                // Because the alarm is inexact, the platform may shift the trigger times, and the
                // wakeup type wakes the device.
                pollingAlarmManager.SetInexactRepeating(AlarmType.ElapsedRealtimeWakeup, SystemClock.ElapsedRealtime(), 2 * 60 * 1000, pendingIntent);
                bPollingAlarmSet = true;
            }

        }



        #endregion //OnCall vehicle handling

        #region Driver info checks
        /// <summary>
        /// True once a customer key is known and SetupClients has built a service client.
        /// </summary>
        public static bool CustomerCodeValidated
        {
            get { return (!string.IsNullOrEmpty(CustomerKey) && CalloutServiceClient != null); }
        }

        /// <summary>
        /// Example: a driver loaded from config before validation has DriverId -1, so this is
        /// false. After server validation returns id 42 it is true, as long as the client exists.
        /// </summary>
        public static bool DriverValidated
        {
            get { return (CalloutServiceClient != null && Driver != null && Driver.DriverId > 0); }
        }
        #endregion //Driver info checks

        #region Callbacks
        /// <summary>
        /// SetUpLoggingService reads the stored time back when it creates the next
        /// LoggingServiceClient.
        /// </summary>
        private static void LogFilesSentCallback(DateTime dtLastSent)
        {
            Session.LogInfo("Log files were sent to server.(" + dtLastSent.ToString() + ")");
            PlatformHandler.SetDateTimeConfig("LogFileLatestSendTime", dtLastSent);
        }
        #endregion //Callbacks

        #region Member properties
        public static IPlatformHandler PlatformHandler
        {
            get;
            private set;
        }
        private static PortalClient PortalClient { get; set; }
        public static CalloutServiceClient CalloutServiceClient { get; private set; }
        public static ILogger Logger { get; private set; }
        public static UnhandledCrashLogger CrashLogger { get; private set; }

        /// <summary>
        /// These helpers do nothing while Logger is null, so they can be called before Init.
        /// </summary>
        public static void LogInfo(string strMsg)
        {
            if(Logger != null)
            {
                Logger.LogMessage(LogSeverity.Info, strMsg);
            }
        }

        public static void LogError(string strMsg)
        {
            if (Logger != null)
            {
                Logger.LogMessage(LogSeverity.Error, strMsg);
            }
        }

        public static void LogException(LogSeverity severity, string strMsg, Exception e)
        {
            if (Logger != null)
            {
                Logger.LogException(severity, strMsg, e);
            }
        }

        public static string ApplicationPackageName
        {
            get;
            private set;
        }

        public static string ApplicationVersionName
        {
            get;
            private set;
        }

        public static int ApplicationVersionNumber
        {
            get;
            private set;
        }

        /// <summary>
        /// The local assignment repository
        /// </summary>
        public static AssignmentRepository AssignmentRepository
        {
            get;
            private set;
        }

        /// <summary>
        /// The local vehicle repository
        /// </summary>
        public static VehicleRepository VehicleRepository
        {
            get;
            private set;
        }

        public static List<Assignment> FiveLatestAssignment
        {
            get;
            private set;
        }
        #endregion //Member properties

        #region Push notification enable verification
        /// <summary>
        /// Schedules one check 10000 ms from now, and only when no check is pending.
        /// </summary>
        public static void SchedulePushNotificationEnabledVerification()
        {
            if (timerVerifyPushNotificationEnabled == null)
            {
                TimerCallback timerCallback = new TimerCallback(PushNotificationEnabledVerificationCallback);
                timerVerifyPushNotificationEnabled = new System.Threading.Timer(timerCallback, null, 10000, Timeout.Infinite);
            }
        }

        /// <summary>
        /// For an unvalidated driver, the check is moved another 10000 ms out, and this repeats
        /// until a driver is validated. After a check has run, the timer is disposed and cleared
        /// only when the user answers the dialog. When notifications are enabled the field stays
        /// set, so no further check is scheduled.
        /// </summary>
        private static void PushNotificationEnabledVerificationCallback(Object objState)
        {
            if (timerVerifyPushNotificationEnabled != null)
            {
                if (DriverValidated)
                {
                    Session.LogInfo("Verifying push notification settings...");
                    PlatformHandler.RunOnUiThread(delegate
                    {
                        if (!NotificationManager.Instance.VerifyRemoteNotificationEnabled())
                        {
                            Session.LogError("Push notifications with alerts and sound is not enabled for the application. Will prompt user.");
                            PlatformHandler.ShowMessageNonBlocking(Application.Context.GetString(Resource.String.pushDisabled), Application.Context.GetString(Resource.String.pushDisabled_Message), Application.Context.GetString(Resource.String.yes), Application.Context.GetString(Resource.String.ios_alert_no), null,
                                                        true, eDialogIcons.QUESTION, delegate (eDialogResponse response)
                                                        {
                                                            timerVerifyPushNotificationEnabled.Dispose();
                                                            timerVerifyPushNotificationEnabled = null;
                                                            if (response == eDialogResponse.POSITIVE)
                                                            {
                                                                // The intent opens the app's notification settings.
                                                                // It carries the package and uid extras as well as
                                                                // the platform's APP_PACKAGE extra. NewTask is
                                                                // needed to start an activity from the application
                                                                // context.
                                                                Android.Content.Intent intent = new Android.Content.Intent();
                                                                intent.SetAction("android.settings.APP_NOTIFICATION_SETTINGS");
                                                                intent.PutExtra("app_package", ApplicationPackageName);
                                                                intent.PutExtra("app_uid", Application.Context.ApplicationInfo.Uid);
                                                                intent.PutExtra("android.provider.extra.APP_PACKAGE", ApplicationPackageName);
                                                                intent.SetFlags(Android.Content.ActivityFlags.NewTask);
                                                                Application.Context.StartActivity(intent);
                                                            }

                                                        });
                        }

                    });
                }
                else
                {
                    timerVerifyPushNotificationEnabled.Change(10000, Timeout.Infinite);
                }
            }
        }
        #endregion //Push notification enable verification

        /// <summary>
        /// Does nothing for an unvalidated driver or when no token is available. The token is sent
        /// asynchronously. A non-Ok reply registers an empty device id and warns the user, a null
        /// reply is logged as a connection problem, and Ok is only logged.
        /// </summary>
        public static void HandleFirebaseRegistration()
        {
            if (DriverValidated)
            {
                if (string.IsNullOrWhiteSpace(LastFirebaseToken))
                {
                    LastFirebaseToken = FirebaseInstanceId.Instance.Token;
                }
                if (!string.IsNullOrWhiteSpace(LastFirebaseToken))
                {
                    Session.LogInfo("Device registered for remote notifications (firebase): " + LastFirebaseToken);

                    CalloutServiceClient.RegisterPushNotificationDeviceIdAsync(Session.Driver.DriverId, LastFirebaseToken, (code) =>
                    {
                        if (code.HasValue && code != PelmeRia.cytarix.webservices.calloutservice.ServiceResponseCode.Ok)
                        {
                            Session.LogInfo("Device not registered for remote notifications (firebase), registering an empty device for the server. This may affect the users success in being called out.");
                            CalloutServiceClient.RegisterPushNotificationDeviceIdAsync(Session.Driver.DriverId, string.Empty, null);
                            PlatformHandler.ShowMessageNonBlocking(Strings.PushRegFailed, Strings.PushRegFailedMessage, Strings.ButtonOK, null, null, true, eDialogIcons.QUESTION, (response) => { });
                        }
                        else if (!code.HasValue)
                        {
                            Session.LogInfo("Device not registered for remote notifications at server. Probably bad internet connection.");
                        }
                        else
                        {
                            Session.LogInfo("Device registered for remote notifications at server.");
                        }
                    });
                }
            }
        }

        #region Portal client event handlers
        /// <summary>
        /// The progress dialog is closed on both outcomes, and the install runs only after a
        /// successful download.
        /// </summary>
        private static void PortalClient_UpdateFinished(bool bSuccess, string strUpdateFilePath)
        {
            PlatformHandler.CloseProgressBarDialog();

            if (bSuccess)
            {
                PlatformHandler.RunUpdateProcedure(strUpdateFilePath);
            }
        }

        private static void PortalClient_UpdateProgressChanged(int iPercentCompleted)
        {
            PlatformHandler.UpdateProgressBarDialog(iPercentCompleted);
        }

        private static void PortalClient_UpdateBegin()
        {
            PlatformHandler.ShowProgressBarDialog(Strings.DownloadingUpdate, DialogTheme.Default);
        }

        /// <summary>
        /// Blocks the calling thread, checking every 100 ms, until the dialog callback sets an
        /// answer. Returns true only for the positive button.
        /// </summary>
        private static bool PortalClient_NewVersionFound(string strNewVersion)
        {
            bool? bUpdate = null;
            PlatformHandler.ShowMessageNonBlocking(Strings.NewVersion, string.Format(Strings.NewUpdateAvailable, strNewVersion), Strings.ButtonYes, Strings.ButtonNo, null,
                                true, eDialogIcons.ALERT, (dialogResponse) => { bUpdate = (dialogResponse == eDialogResponse.POSITIVE); });
            while (!bUpdate.HasValue)
            {
                Thread.Sleep(100);
            }
            return bUpdate.Value;
        }

        #endregion //Portal client event handlers

        /// <summary>
        /// Arms the one-shot timer. If StopBackgroundTimer is called within 2000 ms,
        /// BackgroundTimer_Elapsed never sets InBackground to true. The timer only ever sets
        /// InBackground to true; setting it back to false goes through the setter.
        /// </summary>
        public static void StartBackgroundTimer()
        {
            backgroundTimer?.Start();
        }

        private static void BackgroundTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            InBackground = true;
        }

        public static void StopBackgroundTimer()
        {
            backgroundTimer?.Stop();
        }
    }
}
