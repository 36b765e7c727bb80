/*
 * Shows the driver's current assignment and moves it through its states from button presses. When
 * the view is created, the fragment makes sure the shared Session exists, subscribes to its
 * repository, retrieval and send events, and binds the views. OnResume then does one of three
 * things: it builds the UI, it retries the login, or it checks do not disturb access. UpdateData
 * reads the assignment, where a pending queued offer takes precedence over the stored current one,
 * and uses its Status to pick which button group is visible; a new assignment starts a sound
 * service and a 500 ms blink timer. Button handlers change the status and call
 * Session.UpdateAndSendCurrentAssignment, and the outcome comes back through the AssignmentSent
 * and AssignmentRetreived handlers. An offline login arms a static 30 second retry timer, which a
 * later online login or a failed login stops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Compression;
using System.Threading;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using Android.Views;
using Android.Widget;

using static Android.Views.View;
using Android.Graphics;
using PelmeRia.Data;
using PelmeRia.General;

using PelmeRia.Services;
using CytaRix.Logging;
using Android.Graphics.Drawables;

using FenreTor.AppService.RestServices;

using AndroidX.Fragment.App;
using AndroidX.Core.Content;
using ZalvenexWin.Droid;

namespace PelmeRia.GUI
{
    /// <summary>
    /// Main fragment of assignmets activity.
    /// </summary>
    /// <remarks>Displays the current assignment and its most recent state.</remarks>
    public class FragmentNewAssignment : AndroidX.Fragment.App.Fragment
    {
        #region Member Variables (11)
		
        // Notification
        private Timer timerNewAssignmentBlink;
        /// <summary>
        /// Counts blink ticks. Even values paint the highlighted background with white text, and
        /// odd values restore the plain background with black text. It is never reset, so the phase
        /// in which a new blink starts depends on how many ticks earlier blinks ran.
        /// </summary>
        private int iBrightnessCounter = 0;
        /// <summary>
        /// Set from outside this fragment. When true, OnResume shows the getting-assignment
        /// message, and a successful online login skips Session.FinishActiveAssignment. It is
        /// cleared every time the new-assignment notification stops, including the stop that
        /// StartNewAssignmentNotification performs first.
        /// </summary>
        public bool StartedFromNotification { get; set; }

        // Main Views
        private LinearLayout llAssignment;
        /// <summary>
        /// Shown in place of llAssignment when there is no current assignment, or when its status
        /// falls into the default case of UpdateData.
        /// </summary>
        private LinearLayout llNoAssignment;
        private RelativeLayout rlBottom;
        /// <summary>
        /// Visible only while an action button group can be shown. It is hidden for Finished,
        /// AbortedByServer and self callout assignments.
        /// </summary>
        private LinearLayout llButtonBorder;

        // Assignment Views    
        private TextView tvRouteLabel;
        private TextView tvRouteName;
        private TextView tvTimeStamp;
        private TextView tvStatusLabel;
        private TextView tvStatus;
        private TextView tvActionLabel;
        private TextView tvAction;
        /// <summary>
        /// UpdateData fills this with the assignment's ScenarioName, while the spinner handler
        /// fills it with the selected assignment's Action.
        /// </summary>
        private TextView tvAssignmentStatus;

        private TextView tvDateLabel;
        /// <summary>
        /// Shows the assignment note with escaped newlines turned into real ones. It switches
        /// between single-line and full display through imageViewExpandNote.
        /// </summary>
        private TextView tvNote;
        private RelativeLayout rlNewButtons;
        private RelativeLayout rlAcceptedButtons;
        private RelativeLayout rlStartedButtons;
        /// <summary>
        /// Bound to the finished buttons layout. It is shown only for Finished and AbortedByServer
        /// assignments, which are the two cases that hide every action button group.
        /// </summary>
        private RelativeLayout rlPastAssignments;

        /// <summary>
        /// Arrow that toggles tvNote between one line and its full text. Its icon must stay in step
        /// with bNoteExpanded, because each click decides what to do from the flag alone.
        /// </summary>
        ImageView imageViewExpandNote;
        LinearLayout layoutAssignmentHeader;

        public bool HasFocus { get; set; }

        // Last Assignment Spinner
        private Spinner spinnerLastAssignment;
        /// <summary>
        /// True while the note shows all of its lines. It starts true at view creation, to match
        /// the expand-less icon that is set there.
        /// </summary>
        bool bNoteExpanded;

        /// <summary>
        /// Text views that the blink recolors together. tvNote and tvAssignmentStatus are not in
        /// the list, so they keep their color while the fields flash.
        /// </summary>
        private List<TextView> lstTextViews;

        // What we need to change the blinking background color
        private LinearLayout layoutAssignmentFields;
        /// <summary>
        /// Kept as a field because UpdateData switches its label between plain accept and
        /// accept-into-queue each time a new assignment is shown.
        /// </summary>
        private Button buttonAcceptNew;
        #endregion

        #region Member Functions (16)

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        /// <summary>
        /// Dynamically add view to fragment.
        /// </summary>
        /// <param name="inflater">Android view inflater.</param>
        /// <param name="container">Android view parent container.</param>
        /// <param name="savedInstanceState">Android bundle.</param>
        /// <returns>View to be displayed.</returns>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Inflated without a parent and without attaching it. Returning the view lets the
            // fragment framework add it to the container.
            View view = inflater.Inflate(Resource.Layout.FragmentNewAssignment, null);
            // A blink timer left over from an earlier view would drive views that no longer exist,
            // so it is stopped and creation starts with none.
            timerNewAssignmentBlink?.Dispose();
            timerNewAssignmentBlink = null;

            // Passing true keeps the activity from being asked to build its queue fragment a
            // second time while this view is being created. The event subscriptions made here are
            // removed in OnDestroyView, so each created view adds exactly one set of handlers to
            // the Session.
            SetCallBacksAndInitSessionIfNeeded(true);

            // Main
            llAssignment = (LinearLayout)view.FindViewById(Resource.Id.LinearLayoutAssignment);
            layoutAssignmentFields = (LinearLayout)view.FindViewById(Resource.Id.LinearLayoutAssignmentFields);
            llNoAssignment = (LinearLayout)view.FindViewById(Resource.Id.LinearLayoutNoAssignment);
            llButtonBorder = (LinearLayout)view.FindViewById(Resource.Id.LinearLayoutButtonBorder);
            rlBottom = (RelativeLayout)view.FindViewById(Resource.Id.RelativeLayoutBottom);

            // Assignment
            tvRouteLabel = (TextView)view.FindViewById(Resource.Id.TextViewRouteLabel);
            tvRouteName = (TextView)view.FindViewById(Resource.Id.TextViewRouteName);
            tvTimeStamp = (TextView)view.FindViewById(Resource.Id.TextViewTimeStamp);
            tvAssignmentStatus = (TextView)view.FindViewById(Resource.Id.TextViewAssignmentStatus);
            tvActionLabel = (TextView)view.FindViewById(Resource.Id.TextViewActionLabel);
            tvAction = (TextView)view.FindViewById(Resource.Id.TextViewAction);

            tvStatusLabel = (TextView)view.FindViewById(Resource.Id.TextViewStatusLabel);
            tvStatus = (TextView)view.FindViewById(Resource.Id.TextViewStatus);

            tvDateLabel = (TextView)view.FindViewById(Resource.Id.TextViewTimeStampLabel);

            tvNote = (TextView)view.FindViewById(Resource.Id.TextViewNote);
            imageViewExpandNote = (ImageView)view.FindViewById(Resource.Id.ImageViewExpandNote);
            // Each created view attaches its own click handler. The handler toggles the note state
            // kept in bNoteExpanded.
            imageViewExpandNote.Click += ImageViewExpandNote_Click;
            layoutAssignmentHeader = (LinearLayout)view.FindViewById(Resource.Id.LinearLayoutAssignmentHeader);

            // Last Assignment Spinner
            spinnerLastAssignment = view.FindViewById<Spinner>(Resource.Id.SpinnerLastAssignment);
            // The selection handler uses the selected position as an index into
            // latestAssignmentCollection. It only changes the screen when no assignment is active.
            spinnerLastAssignment.ItemSelected += SpinnerLastAssignment_ItemSelected;

            spinnerLastAssignment.Visibility = ViewStates.Gone;

            // Only these labels and values take part in the white/black flashing of a new
            // assignment.
            lstTextViews = new List<TextView>()
            {
                tvRouteLabel,
                tvRouteName,
                tvTimeStamp,
                tvActionLabel,
                tvAction,

                tvStatusLabel,
                tvStatus,
                tvDateLabel
            };

            // Buttons
            rlNewButtons = (RelativeLayout)view.FindViewById(Resource.Id.RelativeLayoutButtonsNew);
            buttonAcceptNew = (Button)view.FindViewById(Resource.Id.ButtonAcceptNew);
            rlAcceptedButtons = (RelativeLayout)view.FindViewById(Resource.Id.RelativeLayoutButtonsAccepted);
            rlStartedButtons = (RelativeLayout)view.FindViewById(Resource.Id.RelativeLayoutButtonsStarted);
            rlPastAssignments = (RelativeLayout)view.FindViewById(Resource.Id.RelativeLayoutButtonsFinished);

            // Accept and reject ask for confirmation first. Start and finish change the status
            // immediately, with no dialog.
            buttonAcceptNew.Click += OnButtonAcceptNewClick;
            view.FindViewById<Button>(Resource.Id.ButtonRejectNew).Click += OnButtonRejectNewClick;
            view.FindViewById<Button>(Resource.Id.ButtonStartAccepted).Click += OnButtonStartAcceptedClick;
            view.FindViewById<Button>(Resource.Id.ButtonFinishStarted).Click += OnButtonFinishStartedClick;

            // The note starts fully expanded. The icon and bNoteExpanded are set together so that
            // the first click collapses the note and shows the expand-more arrow.
            imageViewExpandNote.SetImageResource(Resource.Drawable.ic_expand_less);
            bNoteExpanded = true;

            return view;
        }

        /// <summary>
        /// Gets called whenever the app reopens.
        /// </summary>
        /// <remarks>E.g. after being switched to another app.</remarks>
        public override void OnResume()
        {
            base.OnResume();

            // Logged on every resume so that the log records whether a notification opened the
            // app.
            Session.Logger?.LogMessage(LogSeverity.Info,
                "App " + (StartedFromNotification ? "was" : "was not") + " resumed from notfication");

            // Any sound left from an earlier new-assignment alert stops whenever the fragment
            // comes back to the foreground. The sound starts again only when UpdateData next shows
            // an assignment whose status is Unknown.
            Activity.StopService(new Intent(Android.App.Application.Context, typeof(SoundService)));

            // The three branches are exclusive. A resume before the UI was ever initialized builds
            // it and logs in if needed; a later resume with no validated driver retries the login;
            // otherwise only the two do not disturb checks run. guiInitialized becomes true only
            // inside UpdateData, and only after a pass with a validated driver.
            if (!guiInitialized)
            {
                InitUi();
            }
            else if (!Session.DriverValidated)
            {
                TryLogin();
            }
            else
            {
                CheckDnDSettings();
                CheckDnDNotificationExclusionSettings();
            }

            // Placed after the branches so that it runs on every path. It is a non-blocking notice
            // and does not wait for the assignment to arrive.
            if (Session.AssignmentUpdate?.Status == PelmeRia.General.NotificationManager.AssignmentUpdateStatus.NewAssignment ||
                StartedFromNotification)
            {
                Session.PlatformHandler.ShowQuickMessageNonBlocking(Strings.GettingAssignment);
            }
        }
        public override void OnDestroyView()
        {
            // The base class tears down its view before the subscriptions are removed. No handler
            // here touches the fragment's views directly except through UpdateData and the blink
            // code.
            base.OnDestroyView();

            // Detaches exactly what SetCallBacksAndInitSessionIfNeeded attached, because the
            // Session outlives this view and would otherwise keep calling into a fragment whose
            // views are gone.
            Session.AssignmentRepository.AssignmentsUpdated -= AssignmentRepository_AssignmentsUpdated;
            Session.AssignmentRetreived -= Session_AssignmentRetreived;
            Session.AssignmentSent -= Session_AssignmentSent;

            // The retry timer is static and shared, so destroying the view also cancels a login
            // retry that any instance armed.
            StopDriverLoginRetryTimer();
        }

        /// <summary>
        /// Create Session and/or set callbacks
        /// </summary>
        private void SetCallBacksAndInitSessionIfNeeded(bool fromFragmentViewCreation = false)
        {
            // The Session is created only once per process. The platform handler wraps the
            // activity, and the package name, version name and version code come from the package
            // manager. Later calls only subscribe again.
            if (!Session.Initialized)
            {
                FenreTor.Apps.PlatformHandler.PlatformHandler platformHandler =
                    new FenreTor.Apps.PlatformHandler.PlatformHandler(Activity);

                PackageInfo pInfo =
                    Activity.PackageManager.GetPackageInfo(Activity.PackageName, 0);

                // Initialization must happen before the event subscriptions below, since they read
                // Session.AssignmentRepository.
                Session.Init(platformHandler, Activity.PackageName, pInfo.VersionName, pInfo.VersionCode);
            }

            // Set Telephony Manager in QueueActivity
            ((NewAssignmentsActivity)Activity).SetOnCallListener();

            // Each += adds another handler. The matching -= in OnDestroyView keeps the count at
            // one per view, and calling this twice without a destroy in between would deliver
            // every event twice.
            Session.AssignmentRepository.AssignmentsUpdated += AssignmentRepository_AssignmentsUpdated;
            Session.AssignmentRetreived += Session_AssignmentRetreived;
            Session.AssignmentSent += Session_AssignmentSent;

            // Read from config each time, with true as the default when the key is missing. InitUi
            // uses it to decide whether Session.CheckForUpdate runs.
            autoUpdateEnabled = Session.PlatformHandler.GetBoolConfig("spAutoUpdate", true);

            // If the ui is intialized by this fragment no need to do it again, that could cause duplicated subfragments
            if (!fromFragmentViewCreation)
            {
                ((NewAssignmentsActivity)Activity).InitializeQueueFragment();
            }

        }

        /// <summary>
        /// Handles the result of sending an assignment to the server.
        /// </summary>
        private void Session_AssignmentSent(bool success, bool forQueue)
        {
            // Closes the progress message that the accept, reject and finish handlers show before
            // they send. The result is then reported.
            Session.PlatformHandler.CloseProgressMessage();

            // A queued send always shows the queued notice, even when it failed. In that case the
            // failure dialog follows right after it.
            if (forQueue)
            {
                Session.PlatformHandler.ShowQuickMessageNonBlocking(Strings.AssignmentQueued);
            }
            if (!success)
            {
                // The empty callback means the dialog only informs the user; no response changes
                // any state.
                Session.PlatformHandler.ShowMessageNonBlocking(
                    null, Strings.CouldNotSend, Strings.ButtonOK,
                    null, null, true, FenreTor.Apps.PlatformHandler.eDialogIcons.ALERT,
                    (FenreTor.Apps.PlatformHandler.eDialogResponse response) =>
                    {
                    });
            }
        }

        /// <summary>
        /// Guards that stop a second copy of the same question from stacking on top of an open one.
        /// Each is cleared inside its own dialog callback on any response.
        /// </summary>
        bool currentlyDisplayingDoNotDisturbPermissionDialog = false;
        bool currentlyDisplayingDoNotDisturbNotificationExclusionPermissionDialog = false;
        /// <summary>
        /// Returns false only when it opens the question dialog. It returns true when access is
        /// already granted, the platform is older than API 23, the dialog is already showing, or
        /// the user declined before. Answering no stores IgnoreDoNotDisturbQuestion so the question
        /// is never asked again, and answering yes opens the system notification policy access
        /// screen.
        /// </summary>
        private bool CheckDnDSettings()
        {
            Android.App.NotificationManager notificationManager = Android.App.Application.Context.GetSystemService(Context.NotificationService) as Android.App.NotificationManager;

            bool permissionOK = true;

            // The SDK check comes first, so the short-circuit never reads
            // IsNotificationPolicyAccessGranted on platforms below API 23, where that member does
            // not exist.
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.M &&
                !notificationManager.IsNotificationPolicyAccessGranted &&
                !currentlyDisplayingDoNotDisturbPermissionDialog &&
                !Session.PlatformHandler.GetBoolConfig("IgnoreDoNotDisturbQuestion", false))
            {
                Session.LogInfo("Asking user to allow Do not disturb permission");

                // Set before the dialog is shown, so that a resume while it is still open skips
                // the check instead of opening a second dialog.
                currentlyDisplayingDoNotDisturbPermissionDialog = true;
                permissionOK = false;

                Session.PlatformHandler.ShowMessageNonBlocking(
                    Strings.AppName, Strings.AllowDoNotDisturb, Strings.ButtonYes, Strings.ButtonNo,
                    null, false, FenreTor.Apps.PlatformHandler.eDialogIcons.QUESTION,
                    (FenreTor.Apps.PlatformHandler.eDialogResponse response) =>
                    {
                        currentlyDisplayingDoNotDisturbPermissionDialog = false;
                        if (response == FenreTor.Apps.PlatformHandler.eDialogResponse.POSITIVE)
                        {
                            Intent intent = new Intent(Android.Provider.Settings.ActionNotificationPolicyAccessSettings);
                            StartActivity(intent);
                        }
                        else if (response == FenreTor.Apps.PlatformHandler.eDialogResponse.NEGATIVE)
                        {
                            Session.LogInfo("User denied allow Do not disturb permission");
                            Session.PlatformHandler.SetBoolConfig("IgnoreDoNotDisturbQuestion", true);
                        }

                    });
            }
            return permissionOK;
        }

        /// <summary>
        /// Follows the same pattern as CheckDnDSettings, but for whether the app's notification
        /// channel may bypass do not disturb. Declining stores
        /// IgnoreDoNotDisturbNotificationQuestion, and the return value is false only when the
        /// dialog was opened.
        /// </summary>
        private bool CheckDnDNotificationExclusionSettings()
        {
            Android.App.NotificationManager notificationManager = Android.App.Application.Context.GetSystemService(Context.NotificationService) as Android.App.NotificationManager;

            bool permissionOk = true;

            // Channels exist only from API 26. A channel that has not been created yet cannot
            // bypass do not disturb either.
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O &&
                notificationManager.GetNotificationChannel("ZalvenexNotificationChannel")?.CanBypassDnd() != true &&
                !currentlyDisplayingDoNotDisturbNotificationExclusionPermissionDialog &&
                !Session.PlatformHandler.GetBoolConfig("IgnoreDoNotDisturbNotificationQuestion", false))
            {
                // The flag is raised before ShowMessageNonBlocking, so the check cannot open the
                // same dialog twice.
                permissionOk = false;
                currentlyDisplayingDoNotDisturbNotificationExclusionPermissionDialog = true;

                Session.PlatformHandler.ShowMessageNonBlocking(
                    Strings.AppName, Strings.AllowNotificationExclusionDnD, Strings.ButtonYes, Strings.ButtonNo,
                    null, false, FenreTor.Apps.PlatformHandler.eDialogIcons.QUESTION,
                    (FenreTor.Apps.PlatformHandler.eDialogResponse response) =>
                    {
                        currentlyDisplayingDoNotDisturbNotificationExclusionPermissionDialog = false;
                        if (response == FenreTor.Apps.PlatformHandler.eDialogResponse.POSITIVE)
                        {
                            // Some devices have no screen for the zen mode priority settings
                            // action, and StartActivity then throws ActivityNotFoundException.
                            // That is only logged, and the ignore flag stays unset, so the
                            // question can come back on a later resume.
                            try
                            {
                                Intent intent = new Intent(Android.Provider.Settings.ActionZenModePrioritySettings);
                                StartActivity(intent);
                            }
                            catch (ActivityNotFoundException)
                            {
                                Session.LogInfo("No activity can handle intent for zen mode prio settings.");
                            }
                        }
                        else if (response == FenreTor.Apps.PlatformHandler.eDialogResponse.NEGATIVE)
                        {
                            Session.LogInfo("User denied zen mode prio settings.");
                            Session.PlatformHandler.SetBoolConfig("IgnoreDoNotDisturbNotificationQuestion", true);
                        }
                    });
            }
            return permissionOk;
        }

        /// <summary>
        /// Handles the result of retrieving the assignment from the server.
        /// </summary>
        /// <param name="success">Whether the assignment was retrieved.</param>
        /// <param name="mismatchWithPushedAssignment">Whether the assignment on the server did not match the pushed one.</param>
        private void Session_AssignmentRetreived(bool success, bool mismatchWithPushedAssignment = false)
        {
            // The progress message is closed whether retrieval succeeded or failed. Success needs
            // nothing more here, because the repository update event refreshes the view.
            Session.PlatformHandler.CloseProgressMessage();
            if (!success)
            {
                // On failure the blink and the sound stop, because there is no confirmed new
                // assignment left to alert about.
                StopNewAssignmentNotification();

                // A mismatch between the pushed assignment and the one on the server gets its own
                // message. Every other failure gets the generic could-not-get text.
                var message = mismatchWithPushedAssignment ?
                    Strings.AssignmentOnServerDidntMatchPushedAssignment :
                    Strings.FailedToGetCurrentAssignment;

                Session.PlatformHandler.ShowMessageNonBlocking(
                    null, message, Strings.ButtonOK,
                    null, null, true, FenreTor.Apps.PlatformHandler.eDialogIcons.ALERT,
                    (FenreTor.Apps.PlatformHandler.eDialogResponse r) =>
                    {
                    });
            }
        }

        /// <summary>
        /// Handle click event on expand note button.
        /// </summary>
        /// <param name="sender">Sender of OnClick request.</param>
        /// <param name="e">Event arguments belonging to OnClick request.</param>
        private void ImageViewExpandNote_Click(object sender, System.EventArgs e)
        {
            // Collapsing puts the note in single-line mode with the expand-more icon. Expanding
            // restores multi-line text with the expand-less icon, and the flag flips after either
            // branch.
            if (bNoteExpanded)
            {
                tvNote.SetSingleLine(true);
                imageViewExpandNote.SetImageResource(Resource.Drawable.ic_expand_more);
            }
            else
            {
                tvNote.SetSingleLine(false);
                imageViewExpandNote.SetImageResource(Resource.Drawable.ic_expand_less);
            }
            bNoteExpanded = !bNoteExpanded;
        }

        /// <summary>
        /// Handle OnUpdate event raised by lightweight polling.
        /// </summary>
        private void AssignmentRepository_AssignmentsUpdated()
        {
            // UpdateData posts its work to the UI thread itself, so this handler can be raised
            // from any thread.
            Session.LogInfo("Update triggered from db update");
            UpdateData();
        }

        /// <summary>
        /// False until UpdateData completes a pass with a validated driver. While it stays false,
        /// every resume goes through InitUi.
        /// </summary>
        private bool guiInitialized = false;
        /// <summary>
        /// Loaded in SetCallBacksAndInitSessionIfNeeded. InitUi reads it to decide whether to check
        /// for a new app version.
        /// </summary>
        private bool autoUpdateEnabled = false;
        /// <summary>
        /// Shows the assignment for a validated driver and starts polling. Otherwise it hides the
        /// assignment and on-call sections and starts a login.
        /// </summary>
        private void InitUi()
        {
            ((NewAssignmentsActivity)Activity).LayoutOnCallStatus.Visibility = ViewStates.Gone;
            // For a validated driver, the call-out progress bar is shown and the on-call layout is
            // hidden until the on-call data is refreshed.
            if (Session.DriverValidated)
            {
                ((NewAssignmentsActivity)Activity).ProgressBarCallOutStatus.Visibility = ViewStates.Visible;
                Session.LogInfo("Update triggered from resume");

                UpdateData();

                // An update check runs only when auto update is enabled and no assignment is
                // active.
                if (autoUpdateEnabled &&
                    !Session.HasActiveAssignment)
                {
                    Session.CheckForUpdate();
                }

                // Start polling
                Session.PollForAssignmentUpdate();
                // Both polls start on every InitUi for a validated driver. A successful online
                // login starts them again.
                Session.PollForOnCallVehicleUpdate();

                // Scheduled here and again after each successful login, offline or online.
                Session.SchedulePushNotificationEnabledVerification();
                return;
            }

            // Not validated:
            // Hide the ui for assignment and on call status tab section to prevent user access
            llAssignment.Visibility = ViewStates.Gone;
            ((NewAssignmentsActivity)Activity).LayoutOnCallStatus.Visibility = ViewStates.Gone;

            // The assignment layout stays hidden here. UpdateData makes it visible again after a
            // successful login, when it finds an assignment.
            TryLogin();
        }

        /// <summary>
        /// Static, so a single retry timer and its lock are shared by every instance of this
        /// fragment. A new instance that arms a retry replaces one armed by an old instance.
        /// </summary>
        static object objLoginDriverTimerLock = new object();
        static Timer timerLoginDriver = null;
        /// <summary>
        /// Replaces any pending timer with one that fires once after 30 * 1000 = 30000 ms.
        /// Timeout.Infinite as the period means no repeat, so the next retry is armed only when
        /// another offline login result comes in.
        /// </summary>
        private void StartDriverLoginRetryTimer()
        {
            lock (objLoginDriverTimerLock)
            {
                StopDriverLoginRetryTimer();
                // Try again after 30 seconds
                timerLoginDriver = new Timer(new TimerCallback(DriverLoginCallback), null, 30 * 1000, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Does nothing when no timer is pending. The lock keeps a start and a stop on another
        /// thread from interleaving on the static field.
        /// </summary>
        public void StopDriverLoginRetryTimer()
        {
            lock (objLoginDriverTimerLock)
            {
                if (timerLoginDriver != null)
                {
                    timerLoginDriver.Dispose();
                    timerLoginDriver = null;
                }
            }
        }

        /// <summary>
        /// Retries the driver login.
        /// </summary>
        private void DriverLoginCallback(object objState)
        {
            // Runs on a thread pool thread. The login result comes back through
            // Session_DriverLoginCompleted, which moves its work onto the UI thread.
            Session.BeginDriverLogin(Session_DriverLoginCompleted, null);
        }

        /// <summary>
        /// Starts the driver login, or prompts for login if it cannot be started.
        /// </summary>
        private void TryLogin()
        {
            // True means the attempt has started, and its completion will close this progress
            // message. False means it could not begin, so the login screen opens instead.
            if (Session.BeginDriverLogin(Session_DriverLoginCompleted, null))
            {
                Session.PlatformHandler.ShowProgressMessage(Resources.GetString(Resource.String.Loading),
                    FenreTor.Apps.PlatformHandler.DialogTheme.KnownSituation);
            }
            else
            {
                PromptForLogin();
                return;
            }
        }

        void PromptForLogin()
        {
            // StartActivity is wrapped in RunOnUiThread, so callers may reach this from any
            // thread.
            Activity.RunOnUiThread(
                new Action(() =>
                {
                    // Fire the login activity
                    Intent intent = new Intent();
                    intent.SetClass(Activity, typeof(ActivityLogin));
                    StartActivity(intent);
                }));
        }


        /// <summary>
        /// Update GUI elements to current assignemnt.
        /// </summary>
        private void UpdateData()
        {
            // All view work goes through RunOnUiThread, so event handlers on other threads can
            // call this. Nothing is shown until the driver is validated, and in that case
            // guiInitialized also stays false.
            Activity.RunOnUiThread(
                new Action(() =>
                {
                    try
                    {
                        if (Session.DriverValidated)
                        {
                            // Call UpdateTabViews in Parent Activity
                            ((NewAssignmentsActivity)Activity).UpdateTabViews();

                            Assignment currentAssignment;
                            // A pending offer to queue takes precedence over the stored current
                            // assignment. Only when there is no offer is the current assignment
                            // reloaded from the database first, so Session.CurrentAssignment
                            // reflects the stored state.
                            if (Session.NewAssignmentForQueue == null)
                            {
                                Session.LoadCurrentAssignmentFromDB();
                                currentAssignment = Session.CurrentAssignment;
                            }
                            else
                            {
                                currentAssignment = Session.NewAssignmentForQueue;
                            }

                            if (currentAssignment != null)
                            {
                                Session.LogInfo("Current assignment has status " + currentAssignment.Status);

                                llAssignment.Visibility = ViewStates.Visible;
                                llNoAssignment.Visibility = ViewStates.Gone;

                                // Black is set first on every pass, because only the
                                // AbortedByServer case turns the status text red.
                                tvStatus.SetTextColor(Color.Black);
                                // Each handled status sets the date label, a timestamp from the
                                // matching date field, the status text, and which button group is
                                // visible. Any other status value goes to the default case, which
                                // hides the assignment area entirely.
                                switch (currentAssignment.Status)
                                {
                                    case (Assignment.AssignmentStatus.Unknown):
                                        tvDateLabel.SetText(Resource.String.GUI_AssingnmentState_New);
                                        // Shown as year-month-day with 24-hour time and seconds. A
                                        // new assignment is dated by AssignedDate, while accepted
                                        // and started ones use AcceptedDate.
                                        tvTimeStamp.Text = currentAssignment.AssignedDate.Value.ToString("yyyy-MM-dd HH:mm:ss");
                                        tvStatus.SetText(Resource.String.GUI_AssingnmentState_NewFull);

                                        rlNewButtons.Visibility = ViewStates.Visible;

                                        // The plain accept label is set first and then replaced
                                        // when a queued offer is shown. That way a view that
                                        // showed a queue offer earlier does not keep the queue
                                        // label.
                                        buttonAcceptNew.SetText(Resource.String.GUI_ButtonAccept);
                                        if (Session.NewAssignmentForQueue != null)
                                        {
                                            buttonAcceptNew.SetText(Resource.String.GUI_ButtonAcceptQueue);
                                        }
                                        rlAcceptedButtons.Visibility = ViewStates.Gone;
                                        rlStartedButtons.Visibility = ViewStates.Gone;
                                        llButtonBorder.Visibility = ViewStates.Visible;
                                        layoutAssignmentHeader.Visibility = ViewStates.Visible;
                                        rlPastAssignments.Visibility = ViewStates.Gone;

                                        ((NewAssignmentsActivity)Activity).HasSetSimulation = false;

                                        // StartNewAssignmentNotification stops any earlier blink
                                        // first, so repeated updates of the same new assignment
                                        // keep a single timer running.
                                        StartNewAssignmentNotification();
                                        break;
                                    case (Assignment.AssignmentStatus.Accepted):
                                        tvDateLabel.SetText(Resource.String.GUI_AssignmentStateAcceptedWithDate);
                                        tvTimeStamp.Text = currentAssignment.AcceptedDate.Value.ToString("yyyy-MM-dd HH:mm:ss");
                                        tvStatus.SetText(Resource.String.GUI_AssingnmentStateFull_Active);

                                        rlNewButtons.Visibility = ViewStates.Gone;
                                        rlAcceptedButtons.Visibility = ViewStates.Visible;
                                        rlStartedButtons.Visibility = ViewStates.Gone;
                                        llButtonBorder.Visibility = ViewStates.Visible;
                                        layoutAssignmentHeader.Visibility = ViewStates.Visible;

                                        rlPastAssignments.Visibility = ViewStates.Gone;

                                        break;
                                    case (Assignment.AssignmentStatus.Started):
                                        // Started shows the same accepted-with-date label and
                                        // AcceptedDate as Accepted. Only the status text and the
                                        // visible button group tell the two apart.
                                        tvDateLabel.SetText(Resource.String.GUI_AssignmentStateAcceptedWithDate);
                                        tvTimeStamp.Text = currentAssignment.AcceptedDate.Value.ToString("yyyy-MM-dd HH:mm:ss");
                                        tvStatus.SetText(Resource.String.GUI_AssingnmentState_Started);

                                        rlNewButtons.Visibility = ViewStates.Gone;
                                        rlAcceptedButtons.Visibility = ViewStates.Gone;
                                        rlStartedButtons.Visibility = ViewStates.Visible;
                                        llButtonBorder.Visibility = ViewStates.Visible;
                                        layoutAssignmentHeader.Visibility = ViewStates.Visible;

                                        rlPastAssignments.Visibility = ViewStates.Gone;

                                        break;
                                    case (Assignment.AssignmentStatus.Finished):
                                        tvDateLabel.SetText(Resource.String.GUI_AssignmentStateFinishedWithDate);
                                        tvTimeStamp.Text = currentAssignment.FinishedDate.Value.ToString("yyyy-MM-dd HH:mm:ss");
                                        tvStatus.SetText(Resource.String.GUI_AssingnmentState_Finished);

                                        rlNewButtons.Visibility = ViewStates.Gone;
                                        rlAcceptedButtons.Visibility = ViewStates.Gone;
                                        rlStartedButtons.Visibility = ViewStates.Gone;
                                        // Finished and AbortedByServer hide every action button
                                        // group, the border and the header, and show the past
                                        // assignments group instead.
                                        llButtonBorder.Visibility = ViewStates.Gone;
                                        layoutAssignmentHeader.Visibility = ViewStates.Gone;

                                        rlPastAssignments.Visibility = ViewStates.Visible;

                                        break;

                                    case (Assignment.AssignmentStatus.AbortedByServer):
                                        tvDateLabel.SetText(Resource.String.GUI_AssignmentStateAbortedWithDate);
                                        tvTimeStamp.Text = currentAssignment.FinishedDate.Value.ToString("yyyy-MM-dd HH:mm:ss");
                                        tvStatus.SetText(Resource.String.GUI_AssignmentStateAbortedWithDate);

                                        rlNewButtons.Visibility = ViewStates.Gone;
                                        rlAcceptedButtons.Visibility = ViewStates.Gone;
                                        rlStartedButtons.Visibility = ViewStates.Gone;
                                        llButtonBorder.Visibility = ViewStates.Gone;

                                        // The only case that paints the status red. The reset to
                                        // black before the switch undoes it on the next pass.
                                        tvStatus.SetTextColor(Color.Red);

                                        layoutAssignmentHeader.Visibility = ViewStates.Gone;

                                        rlPastAssignments.Visibility = ViewStates.Visible;

                                        break;
                                    default:
                                        // An unhandled status is logged with its value, and the
                                        // no-assignment layout is shown in place of a partly
                                        // filled view.
                                        Session.LogError("Some mistranslation with status occured, trying to prevent the so-called standard image from occuring. Unresolved status is: " + currentAssignment.Status.ToString());
                                        llAssignment.Visibility = ViewStates.Gone;
                                        llNoAssignment.Visibility = ViewStates.Visible;
                                        llAssignment.Invalidate();
                                        llNoAssignment.Invalidate();
                                        break;
                                }
                                // These fields are filled after the switch for every status,
                                // including the default case, where they stay hidden.
                                tvAssignmentStatus.Text = currentAssignment.ScenarioName;
                                tvRouteName.Text = currentAssignment.RouteName;
                                // Example: RouteName R1 with NumMaintenanceObjects 3 is shown as
                                // "R1 + 3 " followed by the lowercased maintenance objects string.
                                // A count of zero leaves the route name as it is.
                                if (currentAssignment.NumMaintenanceObjects > 0)
                                {
                                    tvRouteName.Text += string.Format(" + {0} {1}", currentAssignment.NumMaintenanceObjects,
                                        Strings.MaintenanceObjects.ToLower());
                                }

                                tvAction.Text = currentAssignment.Action;
                                // Stored notes contain a literal backslash followed by n, and
                                // Replace turns each one into the platform newline. A null note
                                // passes null through the ?. operator.
                                tvNote.Text = currentAssignment.Note?.Replace("\\n", System.Environment.NewLine);
                                // This runs after the switch, so for a self callout it overrides
                                // whatever button group the status turned on, and it adds the
                                // handling hint to the note.
                                if (currentAssignment.SelfCallout)
                                {
                                    // If it is a self callout and there is no active assignment, 
                                    // do not show the action buttons for the callout!
                                    rlNewButtons.Visibility = ViewStates.Gone;
                                    rlAcceptedButtons.Visibility = ViewStates.Gone;
                                    rlStartedButtons.Visibility = ViewStates.Gone;
                                    llButtonBorder.Visibility = ViewStates.Gone;

                                    tvNote.Text += " " + Strings.SelfCalloutHandleCombo;
                                }

                                // The queue is read on every pass. The dialog callback uses the
                                // list captured here, so changes made while the dialog is open are
                                // not seen.
                                List<Assignment> queuedAssignments = Session.AssignmentRepository.GetQueuedAssignments();
                                if (currentAssignment.Status == Assignment.AssignmentStatus.Finished ||
                                    currentAssignment.Status == Assignment.AssignmentStatus.AbortedByServer)
                                {
                                    // askedToActivateQueued makes the queue question appear once
                                    // per finished or aborted assignment. Any other status resets
                                    // it, so the next finish asks again.
                                    if (!askedToActivateQueued &&
                                        queuedAssignments.Count > 0)
                                    {
                                        askedToActivateQueued = true;

                                        Session.PlatformHandler.ShowMessageNonBlocking(
                                            Strings.AcceptQueue, Strings.AcceptFirstInQueue,
                                            Strings.ButtonYes, Strings.ButtonNo, null, false, FenreTor.Apps.PlatformHandler.eDialogIcons.QUESTION,
                                            (FenreTor.Apps.PlatformHandler.eDialogResponse action) =>
                                            {
                                                if (action == FenreTor.Apps.PlatformHandler.eDialogResponse.POSITIVE)
                                                {
                                                    // The first queued entry becomes Accepted and
                                                    // active, is saved to the repository, is made
                                                    // current, and is then sent. Answering no leaves the
                                                    // queue untouched.
                                                    queuedAssignments[0].Status = Assignment.AssignmentStatus.Accepted;
                                                    queuedAssignments[0].IsActive = true;
                                                    Session.AssignmentRepository.Update(queuedAssignments[0]);

                                                    Session.CurrentAssignment = queuedAssignments[0];

                                                    Session.UpdateAndSendCurrentAssignment();
                                                }
                                            });
                                    }
                                }
                                else
                                {
                                    // Reset whenever the shown assignment is not finished or
                                    // aborted, so the question is ready for the next time one
                                    // ends.
                                    askedToActivateQueued = false;
                                }
                            }
                            else
                            {
                                // With no assignment, only the empty-state layout is shown. The
                                // action buttons keep whatever visibility they had, but they sit
                                // inside the hidden assignment layout.
                                Session.LogInfo("No current assignment was found in database.");

                                llAssignment.Visibility = ViewStates.Gone;
                                llNoAssignment.Visibility = ViewStates.Visible;
                            }
                            // Both layouts are invalidated after every pass, so their visibility
                            // changes are redrawn.
                            llAssignment.Invalidate();
                            llNoAssignment.Invalidate();

                            // Set only here, after a full pass with a validated driver. Until then
                            // OnResume keeps routing through InitUi.
                            guiInitialized = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // The exception text is appended to the log message, and the exception is
                        // rethrown, so the failure still surfaces from the UI thread callback.
                        Session.LogError("Could not update data in main view / fragment new assignment" + ex.ToString());
                        throw;
                    }
                }));
        }

        /// <summary>
        /// Indexed by the spinner's selected position. A position outside the list is caught in the
        /// spinner handler, and every field then shows "-".
        /// </summary>
        List<Assignment> latestAssignmentCollection = new List<Assignment>();

        /// <summary>
        /// Parses the hex string for each view on every call. The blink passes the #RRGGBB forms
        /// #FFFFFF for white and #000000 for black.
        /// </summary>
        private void SetAllTextColors(string hexColor)
        {
            foreach (var textView in lstTextViews)
            {
                textView.SetTextColor(Color.ParseColor(hexColor));
            }
        }


        private void SpinnerLastAssignment_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            // Reacts only when no assignment is active, so browsing past assignments never
            // replaces an active job on screen. A null CurrentAssignment counts as inactive.
            if (!(Session.CurrentAssignment?.IsActive ?? false))
            {
                Session.LogInfo("Spinner select");
                Assignment selectedAssignment = null;

                try
                {
                    // A position outside the list throws. The exception is logged as a warning and
                    // selectedAssignment stays null, so every field below falls back to "-" and
                    // the status becomes Unknown.
                    selectedAssignment = latestAssignmentCollection[spinnerLastAssignment.SelectedItemPosition];
                }
                catch (Exception ex)
                {
                    Session.Logger.LogException(LogSeverity.Warning, "Could not read selected  assignment.", ex);
                }

                tvTimeStamp.Text = selectedAssignment?.FinishedDate.Value.ToString("yyyy-MM-dd HH:mm:ss") ?? "-";
                tvRouteName.Text = selectedAssignment?.RouteName ?? "-";
                if (selectedAssignment?.NumMaintenanceObjects > 0)
                {
                    tvRouteName.Text += string.Format(" + {0} {1}", selectedAssignment.NumMaintenanceObjects,
                        Strings.MaintenanceObjects.ToLower());
                }
                // Both the date label and the status show the status string. AbortedByServer
                // switches the status text to red, and any other status sets it back to black.
                Assignment.AssignmentStatus status = selectedAssignment?.Status ?? Assignment.AssignmentStatus.Unknown;
                tvDateLabel.Text = status.StatusString();
                tvStatus.Text = status.StatusString();

                if (status == Assignment.AssignmentStatus.AbortedByServer)
                {
                    tvStatus.SetTextColor(Color.Red);
                }
                else
                {
                    tvStatus.SetTextColor(Color.Black);
                }

                tvAction.Text = selectedAssignment?.Action ?? "-";
                tvNote.Text = selectedAssignment?.Note ?? "-";
                tvAssignmentStatus.Text = selectedAssignment?.Action ?? "-";
            }
        }

        /// <summary>
        /// Handles the result of a driver login.
        /// </summary>
        /// <param name="loggedIn">Whether the driver is logged in.</param>
        /// <param name="offlineLogin">Whether the login was done without a connection.</param>
        private void Session_DriverLoginCompleted(bool loggedIn, bool offlineLogin)
        {
            // Activity?. skips the whole handler when the fragment is no longer attached, since
            // the login result can arrive after the view is gone. The work itself runs on the UI
            // thread.
            Activity?.RunOnUiThread(
                new Action(() =>
                {
                    // Closes the progress message that TryLogin showed, on success and on failure
                    // alike.
                    Session.PlatformHandler.CloseProgressMessage();

                    if (loggedIn)
                    {
                        // In case of no connection while upgrading install
                        if (offlineLogin)
                        {
                            ((NewAssignmentsActivity)Activity).ProgressBarCallOutStatus.Visibility = ViewStates.Gone;
                            ((NewAssignmentsActivity)Activity).LayoutOnCallStatus.Visibility = ViewStates.Visible;
                            ((NewAssignmentsActivity)Activity).UpdateOnCallStatusOffline();

                            // For an offline login, the on-call status is shown from local data,
                            // any new-assignment alert stops, and a retry is armed for 30 seconds
                            // later. A later online success stops that timer.
                            StopNewAssignmentNotification();
                            StartDriverLoginRetryTimer();
                        }
                        else
                        {
                            // Send client version on login
                            Session.SendAppVersion();

                            // An online login cancels any pending offline retry, so no further
                            // login attempts follow.
                            StopDriverLoginRetryTimer();

                            ((NewAssignmentsActivity)Activity).ProgressBarCallOutStatus.Visibility = ViewStates.Visible;
                            ((NewAssignmentsActivity)Activity).LayoutOnCallStatus.Visibility = ViewStates.Gone;

                            // Check for call to be made
                            Session.PollForOnCallVehicleUpdate();

                            Session.LogInfo("Polling for assignment update due to log in.");
                            // Polling starts again after each online login, alongside the on-call
                            // vehicle poll above.
                            Session.PollForAssignmentUpdate();

                            if (!StartedFromNotification)
                            {
                                // This is a valid case where the AAA rejects an assignment on the track and then the assignment
                                // would throw an error
                                Session.FinishActiveAssignment();
                            }
                        }

                        // Runs for both offline and online logins.
                        Session.SchedulePushNotificationEnabledVerification();

                        // Refreshes the view after either kind of login. UpdateData shows nothing
                        // unless Session.DriverValidated is true.
                        UpdateData();
                    }
                    else
                    {
                        // A failed login stops any pending retry before the login screen opens, so
                        // the timer cannot start another attempt behind it.
                        StopDriverLoginRetryTimer();
                        PromptForLogin();
                        return;
                    }
                }));
        }

        private void StartNewAssignmentNotification()
        {
            // Stopping first disposes any existing blink timer and restores normal colors, so at
            // most one blink timer runs. It also clears StartedFromNotification.
            StopNewAssignmentNotification();

            // The sound service is stopped again by StopNewAssignmentNotification and by OnResume.
            Activity.StartService(new Intent(Android.App.Application.Context, typeof(SoundService)));


            // The first tick comes after 500 ms and then every 500 ms. Each tick flips the
            // highlight, so one full on-off cycle takes 1 second.
            timerNewAssignmentBlink = new Timer(new TimerCallback(NewAssignmentBlinkTimerCallback), null, 500, 500);

            ((NewAssignmentsActivity)Activity).SetActiveTab(TabPosition.Assignment);
        }

        /// <summary>
        /// Stops the blinking and the sound of a new assignment notification.
        /// </summary>
        private void StopNewAssignmentNotification()
        {
            // Disposing the timer stops new ticks. Setting it to null lets OnCreateView and the
            // next start tell that no blink is running.
            if (timerNewAssignmentBlink != null)
            {
                timerNewAssignmentBlink.Dispose();
                timerNewAssignmentBlink = null;
            }
            // Colors and backgrounds are restored on the UI thread. When the fragment has no
            // Activity, both the restore and the service stop are skipped, but
            // StartedFromNotification is still cleared.
            Activity?.RunOnUiThread(
                new Action(() =>
                {
                    layoutAssignmentFields.Background = ContextCompat.GetDrawable(Activity, Resource.Drawable.border_bottom);
                    rlNewButtons.Background = ContextCompat.GetDrawable(Activity, Resource.Drawable.border_bottom);
                    SetAllTextColors("#000000");
                    layoutAssignmentFields.Invalidate();
                    rlNewButtons.Invalidate();
                }));
            Activity?.StopService(new Intent(Android.App.Application.Context, typeof(SoundService)));

            StartedFromNotification = false;
        }

        /// <summary>
        /// Stops the queue activation question from repeating on every UpdateData pass while the
        /// same assignment stays finished or aborted.
        /// </summary>
        bool askedToActivateQueued = false;

        /// <summary>
        /// Runs on a timer thread and posts each tick to the UI thread, where views may be touched.
        /// </summary>
        private void NewAssignmentBlinkTimerCallback(Object objState)
        {
            Activity?.RunOnUiThread(new Action(() =>
            {
                // With no bound field layout, the blink ends instead of touching views.
                if (layoutAssignmentFields == null)
                {
                    StopNewAssignmentNotification();
                    return;
                }

                // Blinking continues only while an assignment is active and either still has
                // status Unknown or a queue offer is pending. Any other state, such as after an
                // accept or a reject, ends the blink on the next tick.
                if (Session.HasActiveAssignment &&
                    (Session.CurrentAssignment.Status == Assignment.AssignmentStatus.Unknown ||
                    Session.NewAssignmentForQueue != null))
                {
                    // Example: counter 0 highlights, 1 restores, 2 highlights again, so the parity
                    // of the counter picks the color.
                    if ((iBrightnessCounter % 2) == 0)
                    {
                        layoutAssignmentFields.Background = ContextCompat.GetDrawable(Activity, Resource.Drawable.border_bottom_highlighted);
                        rlNewButtons.Background = ContextCompat.GetDrawable(Activity, Resource.Drawable.border_bottom_highlighted);
                        SetAllTextColors("#FFFFFF");
                    }
                    else
                    {
                        layoutAssignmentFields.Background = ContextCompat.GetDrawable(Activity, Resource.Drawable.border_bottom);
                        rlNewButtons.Background = ContextCompat.GetDrawable(Activity, Resource.Drawable.border_bottom);
                        SetAllTextColors("#000000");
                    }

                    layoutAssignmentFields.Invalidate();
                    rlNewButtons.Invalidate();

                    // Incremented only on ticks that actually drew something, so the alternation
                    // is not skipped.
                    iBrightnessCounter++;
                }
                else
                {
                    StopNewAssignmentNotification();
                }
            }));
        }

        /// <summary>
        /// Accept an assignment and send accepted state to server.
        /// </summary>
        /// <param name="button">Button control that is clicked.</param>
        /// <param name="ev">Click event.</param>
        public void OnButtonAcceptNewClick(object button, System.EventArgs ev)
        {
            //Get Current Assignment confirm
            var alertBuilder = new AlertDialog.Builder(Activity);

            // Quick mode takes precedence over the queue message, so an accept in quick mode shows
            // the quick accept text even for a queued offer.
            if (Session.PlatformHandler.GetBoolConfig("spQuickMode", false))
            {
                alertBuilder.SetMessage(
                 Activity.Resources.GetString(
                     Session.PlatformHandler.GetBoolConfig("spQuickMode", false) ? Resource.String.GUI_DialogAcceptAssignmentQuick : Resource.String.GUI_DialogAcceptAssignment));
            }
            else if (Session.NewAssignmentForQueue != null)
            {
                // A queued offer gets its own confirmation text. The positive handler then stores
                // it as AcceptedEnqueued.
                alertBuilder.SetMessage(Activity.Resources.GetString(Resource.String.GUI_DialogAcceptQueue));
            }
            else
            {
                alertBuilder.SetMessage(Activity.Resources.GetString(Resource.String.GUI_DialogAcceptAssignment));
            }

            // Not cancelable, so the dialog closes only through its buttons.
            alertBuilder.SetCancelable(false);
            alertBuilder.SetPositiveButton(Activity.Resources.GetString(Resource.String.GUI_ButtonYes), (sender, e) =>
            {
                Assignment currentAssignment;
                // Picks the same assignment that UpdateData displayed: the queued offer when there
                // is one, otherwise the current assignment.
                if (Session.NewAssignmentForQueue == null)
                {
                    currentAssignment = Session.CurrentAssignment;
                }
                else
                {
                    currentAssignment = Session.NewAssignmentForQueue;
                }

                if (currentAssignment != null)
                {
                    //If quick mode is on, we do a fast finish. 
                    if (Session.PlatformHandler.GetBoolConfig("spQuickMode", false))
                    {
                        Session.LogInfo(string.Format("User accepted assignment (QuickMode active, finish immediately) {0}", currentAssignment.AssignmentId));
                        // Quick mode turns an accept directly into Finished and inactive, with
                        // FinishedDate set to now. AcceptedDate below is set in both modes.
                        currentAssignment.Status = Assignment.AssignmentStatus.Finished;
                        currentAssignment.FinishedDate = DateTime.Now;
                        currentAssignment.IsActive = false;
                    }
                    else
                    {
                        Session.LogInfo(string.Format("User accepted assignment {0}", currentAssignment.AssignmentId));
                        // An accepted queued offer becomes AcceptedEnqueued instead of replacing the
                        // current job's Accepted state.
                        currentAssignment.Status = Session.NewAssignmentForQueue == null ? Assignment.AssignmentStatus.Accepted : Assignment.AssignmentStatus.AcceptedEnqueued;
                    }
                    // Set for both the quick and the normal path, so a quick-finished assignment
                    // carries matching accepted and finished times.
                    currentAssignment.AcceptedDate = DateTime.Now;

                    // Shown before the send. Session_AssignmentSent closes it when the result
                    // comes back.
                    Session.PlatformHandler.ShowProgressMessage(Strings.SendingAssignment, FenreTor.Apps.PlatformHandler.DialogTheme.KnownSituation);

                    // Sends through the Session whichever assignment was changed above. The result
                    // comes back through Session_AssignmentSent.
                    Session.UpdateAndSendCurrentAssignment();
                }
                else
                {
                    Session.Logger.LogMessage(LogSeverity.Warning, "Tried to accept an assignment without having a current working assignment");
                }

                //Stop beeping
                Activity.StopService(new Intent(Activity, typeof(AlarmService)));

            });
            alertBuilder.SetNegativeButton(Activity.Resources.GetString(Resource.String.GUI_ButtonNo), (sender, e) =>
            {
                var senderDialog = sender as Dialog;      // This will be null in case source of event 
                senderDialog.Cancel();   // is user dismissing the dialog without clicking
            }); // a button, so we can test this.

            // The builder only collects settings. Create and Show produce the dialog whose buttons
            // are then resized.
            AlertDialog dialog = alertBuilder.Create();
            dialog.Show();

            // Has to run after Show, because an AlertDialog's buttons only exist once it is shown.
            SpaceButtonsForDialog(dialog);
        }

        /// <summary>
        /// Reject an assignment and send denied state to server.
        /// </summary>
        /// <param name="button">Button control that is clicked.</param>
        /// <param name="ev">Click event.</param>
        public void OnButtonRejectNewClick(object button, System.EventArgs ev)
        {
            //Get Current Assignment confirm
            var alertBuilder = new AlertDialog.Builder(Activity);
            // Unlike accept, rejection uses one message for current and queued offers alike.
            alertBuilder.SetMessage(Activity.Resources.GetString(Resource.String.GUI_DialogDenyAssignment));
            alertBuilder.SetCancelable(false);
            alertBuilder.SetPositiveButton(Activity.Resources.GetString(Resource.String.GUI_ButtonYes), (sender, e) =>
            {
                // A queued offer is the one rejected, as Session sends it before the current one.
                Assignment currentAssignment = Session.NewAssignmentForQueue ?? Session.CurrentAssignment;
                // With no assignment to reject, only a warning is logged, and the sound service is
                // still stopped below.
                if (currentAssignment != null)
                {
                    Session.LogInfo(string.Format("User rejected assignment {0}", currentAssignment.AssignmentId));
                    // Marked Denied and inactive. The progress message waits for the send result
                    // in Session_AssignmentSent.
                    currentAssignment.Status = Assignment.AssignmentStatus.Denied;
                    currentAssignment.IsActive = false;

                    Session.PlatformHandler.ShowProgressMessage(Strings.SendingAssignment, FenreTor.Apps.PlatformHandler.DialogTheme.KnownSituation);

                    // Sends the changed assignment, whose result closes the progress message shown
                    // above.
                    Session.UpdateAndSendCurrentAssignment();
                }
                else
                {
                    Session.Logger.LogMessage(LogSeverity.Warning, "Tried to reject an assignment without having a current assignment");
                }


                //Stop beeping
                Activity.StopService(new Intent(Activity, typeof(AlarmService)));

            });
            alertBuilder.SetNegativeButton(Activity.Resources.GetString(Resource.String.GUI_ButtonNo), (sender, e) =>
            {
                var senderDialog = sender as Dialog;      // This will be null in case source of event 
                senderDialog.Cancel();   // is user dismissing the dialog without clicking
            }); // a button, so we can test this.

            AlertDialog dialog = alertBuilder.Create();
            dialog.Show();

            SpaceButtonsForDialog(dialog);
        }

        /// <summary>
        /// Set an accepted assignment to start state and send to server.
        /// </summary>
        /// <param name="button">Button control that is clicked.</param>
        /// <param name="ev">Click event.</param>
        public void OnButtonStartAcceptedClick(object button, System.EventArgs ev)
        {
            // Always acts on Session.CurrentAssignment and never on a queued offer. No progress
            // message is shown, and IsActive is left unchanged.
            Session.LogInfo(string.Format("User started assignment {0}", Session.CurrentAssignment.AssignmentId));
            Session.CurrentAssignment.Status = Assignment.AssignmentStatus.Started;

            // The send result still goes through Session_AssignmentSent, which closes a progress
            // message even though none was opened here.
            Session.UpdateAndSendCurrentAssignment();
        }

        /// <summary>
        /// Sets a started assignment to finish state and sends to server.
        /// </summary>
        /// <param name="button">Button control that is clicked.</param>
        /// <param name="ev">Click event.</param>
        public void OnButtonFinishStartedClick(object button, System.EventArgs ev)
        {
            // Acts on Session.CurrentAssignment, which UpdateData shows with the started buttons.
            Session.LogInfo(string.Format("User finished assignment {0}", Session.CurrentAssignment.AssignmentId));

            // Finished, dated now, and inactive, which matches what UpdateData expects when it
            // shows the past assignments group.
            Session.CurrentAssignment.Status = Assignment.AssignmentStatus.Finished;
            Session.CurrentAssignment.FinishedDate = DateTime.Now;
            Session.CurrentAssignment.IsActive = false;

            Session.PlatformHandler.ShowProgressMessage(Strings.SendingAssignment, FenreTor.Apps.PlatformHandler.DialogTheme.KnownSituation);

            // The send is started before the vido check, so the assignment goes out whatever that
            // setting is.
            Session.UpdateAndSendCurrentAssignment();

            // Launch vido Activity depending on config key
            if (Session.PlatformHandler.GetBoolConfig("vido", false))
            {
                // When vido is enabled, the progress message is closed early because another
                // activity opens. The send result still arrives later through
                // Session_AssignmentSent.
                Session.PlatformHandler.CloseProgressMessage();

                // Just adding a short delay before launching the Vido Activity to ensure the assignment is uploaded beforehand
                Thread.Sleep(500);

                Intent intent = new Intent();
                intent.SetClass(Activity, typeof(ActivityVido));
                // The vido activity opens only when the vido config key is true. The default when
                // the key is missing is false.
                StartActivity(intent);
            }
        }

        #region Dialog handling

        /// <summary>
        /// Makes the two dialog buttons share the button row equally, and removes the spacer
        /// between them.
        /// </summary>
        private void SpaceButtonsForDialog(AlertDialog alert)
        {
            // The positive button's layout params are cast to LinearLayout.LayoutParams, which
            // requires the button bar to be a LinearLayout.
            Button alertButtonOK = alert.GetButton((int)DialogButtonType.Positive);

            LinearLayout.LayoutParams alertButtonOKParams = (LinearLayout.LayoutParams)alertButtonOK.LayoutParameters;
            alertButtonOKParams.Weight = 1; // a lower value like 0.6f does not center text anymore on smart phones, but on tabs
            // A width of 0 lets the weight alone decide the size, so two buttons with weight 1
            // each take half the row.
            alertButtonOKParams.Width = 0;
            alertButtonOK.LayoutParameters = alertButtonOKParams;

            // The negative button gets the same weight and width as the positive one.
            Button alertButtonCancel = alert.GetButton((int)DialogButtonType.Negative);

            LinearLayout.LayoutParams alertButtonCancelParams = (LinearLayout.LayoutParams)alertButtonCancel.LayoutParameters;
            alertButtonCancelParams.Weight = 1; // a lower value like 0.6f does not center text anymore on smart phones, but on tabs
            alertButtonCancelParams.Width = 0;
            alertButtonCancel.LayoutParameters = alertButtonCancelParams;

            LinearLayout linLayout = (LinearLayout)alertButtonOK.Parent;
            // The child at index 1 is taken to be the spacer between the buttons and is hidden,
            // which depends on the order in which the platform lays out the button bar.
            View viewBetweenButtons = linLayout.GetChildAt(1);
            viewBetweenButtons.Visibility = ViewStates.Gone;
        }

        #endregion Dialog handling

        #endregion Member Functions
    }
}
