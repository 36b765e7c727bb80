/*
 * Provides the Android side of a platform abstraction. It resolves storage folders, reports device
 * and network facts, builds GPS receivers, shows dialogs through AlertDialogFragment and stores
 * typed settings in one shared preferences file. The constructor puts the connectivity, telephony
 * and Wi-Fi managers into static fields and registers a signal-strength listener whose static
 * handler writes the last reported strength into a static field, so every instance shares that
 * state and the newest construction wins. The Show, Update and Close dialog methods return at once
 * when ActiveActivity is null; otherwise they post their work to the UI thread and log failures
 * instead of throwing. Set Logger, or call SetLogger, before use, because the catch blocks call it
 * with no null check.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Icu.Util;
using Android.Media;
using Android.Net;
using Android.Net.Wifi;
using Android.OS;
using Android.Provider;
using Android.Text;
using Android.Telephony;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using CytaRix.GIS.GPS;
using CytaRix.Logging;

using File = Java.IO.File;

namespace FenreTor.Apps.PlatformHandler
{
    public class PlatformHandler : IPlatformHandler
    {
        /// <summary>
        /// Optional subfolder that GetDownloadsDirectory and GetDocumentsDirectory append. It is
        /// null when the single-argument constructor is used, and then those getters return the
        /// bare public folder.
        /// </summary>
        private string appFolderName;
        /// <summary>
        /// Optional subfolder that GetPhotoDirectory appends to the DCIM path. A null or empty
        /// value leaves the DCIM path unchanged.
        /// </summary>
        private string galleryFolderName;

        /// <summary>
        /// Drawable resource ids that ShowMessageNonBlocking picks for eDialogIcons.ALERT and
        /// eDialogIcons.INFO.
        /// </summary>
        private readonly int alertIconResId = Resource.Drawable.warning_yellow_36;
        private readonly int infoIconResId = Resource.Drawable.info_blue_36;

        /// <summary>
        /// Activity that dialogs attach to and run on. The constructor sets it only when the given
        /// context is a FragmentActivity; otherwise it stays null and the dialog methods do nothing
        /// until a caller assigns one.
        /// </summary>
        public FragmentActivity ActiveActivity { get; set; }
        /// <summary>
        /// Only settable from outside. This setter reaches this class alone, while SetLogger also
        /// hands the logger to the shared ImageUtils.
        /// </summary>
        public ILogger Logger { private get; set; }
        [Obsolete("The icons are now set and contained internally in PlatformHandler")]
        public int AlertIconResourceId { get; set; }
        [Obsolete("The icons are now set and contained internally in PlatformHandler")]
        public int InfoIconResourceId { get; set; }

        public Platform Platform
        {
            get
            {
                return Platform.Android;
            }
        }

        /// <summary>
        /// Returns the static instance made by the most recent constructor call, so all handlers
        /// return the same object.
        /// </summary>
        public ImageUtils ImageUtils
        {
            get
            {
                return imageUtils;
            }
        }

        /// <summary>
        /// Backing store for every Set*Config, Get*Config and RemoveConfig call. It is opened once
        /// per instance, always on the same named file.
        /// </summary>
        private ISharedPreferences sharedPreferences;
        private object objNotificationLock = new object();
        static ImageUtils imageUtils;

        /// <summary>
        /// These are static, so a new instance can find and unregister the previous listener, and
        /// each constructor overwrites all of them for every instance.
        /// </summary>
        static TelephonyManager telephonyManager;
        static WifiManager wifiManager;
        static ConnectivityManager connectivityManager;
        static GsmSignalStrengthListener signalStrengthListener;
        /// <summary>
        /// Last strength the listener reported. It is null until the first callback, and
        /// GetConnectionTypeAndSignalStrength then falls back to scanning the cell info.
        /// </summary>
        static SignalStrength signalStrength;

        /// <summary>
        /// Context given to the constructor. GetDataDirectory uses it directly, while AppContext
        /// uses it only when no activity is set.
        /// </summary>
        Context context;
        /// <summary>
        /// Tracks ActiveActivity: after ActiveActivity is reassigned, the new activity's
        /// application context is returned. With no activity it falls back to the constructor's
        /// context, which may itself be an activity or an application.
        /// </summary>
        Context AppContext
        {
            get
            {
                if (ActiveActivity != null)
                {
                    return ActiveActivity.ApplicationContext;
                }
                else
                {
                    return context;
                }
            }
        }

        /// <summary>
        /// Set once from the build fingerprint. When true, HasInternetConnection reports true
        /// without running its ping.
        /// </summary>
        private bool emulator;

        public PlatformHandler(Context context)
        {
            // A plain Context, such as an Application, gives null here, so dialogs stay disabled
            // until ActiveActivity is set.
            ActiveActivity = context as FragmentActivity;
            this.context = context;

            // Preferences always come from the application context, so every instance reads and
            // writes the same "FenreTor.AndroidSettings" file, whichever context was passed in.
            sharedPreferences = Application.Context.GetSharedPreferences("FenreTor.AndroidSettings", FileCreationMode.Private);

            // Overwrites the static manager that GetConnectionTypeAndSignalStrength uses for every
            // instance.
            connectivityManager = (ConnectivityManager)AppContext.GetSystemService(Context.ConnectivityService);

            telephonyManager = (TelephonyManager)Application.Context.GetSystemService(Context.TelephonyService);

            wifiManager = (WifiManager)Application.Context.GetSystemService(Context.WifiService);

            // The listener of an earlier instance is unregistered before this one replaces it.
            if (signalStrengthListener != null)
                telephonyManager.Listen(signalStrengthListener, PhoneStateListenerFlags.None);

            signalStrengthListener = new GsmSignalStrengthListener();

            telephonyManager.Listen(signalStrengthListener, PhoneStateListenerFlags.SignalStrengths);

            // The handler is static, so it updates the shared signalStrength field no matter which
            // instance attached it.
            signalStrengthListener.SignalStrengthChanged += SignalStrengthListener_SignalStrengthChanged;

            // Replaces the shared ImageUtils returned by every instance. A logger given through
            // SetLogger on an earlier instance went to the old object, so call SetLogger after the
            // latest construction.
            imageUtils = new ImageUtils();

            var marker = Build.Fingerprint;
            // A null or empty fingerprint counts as a real device. Any fingerprint containing the
            // lowercase text "emulator" counts as an emulator.
            emulator = (!string.IsNullOrEmpty(marker) && marker.Contains("emulator"));
        }

        /// <summary>
        /// Runs all service setup in the chained constructor first, then stores the folder names
        /// used by the directory getters.
        /// </summary>
        public PlatformHandler(Context context, string appFolderName, string galleryFolderName) : this(context)
        {
            this.appFolderName = appFolderName;
            this.galleryFolderName = galleryFolderName;
        }

        /// <summary>
        /// The finalizer only detaches the static event handler. The telephony listener registered
        /// in the constructor stays registered until a later instance replaces it.
        /// </summary>
        ~PlatformHandler()
        {
            signalStrengthListener.SignalStrengthChanged -= SignalStrengthListener_SignalStrengthChanged;
        }

        private static void SignalStrengthListener_SignalStrengthChanged(SignalStrength strength)
        {
            signalStrength = strength;
        }

        /// <summary>
        /// Sets the logger in both places it is read, this handler and the static ImageUtils.
        /// </summary>
        public void SetLogger(ILogger logger)
        {
            Logger = logger;
            imageUtils.Logger = logger;
        }

        /// <summary>
        /// With useExternalIfAvailable set and external media mounted, this returns the
        /// app-specific external files folder, or null if Android reports none. In every other case
        /// it returns the internal files folder. Both come from the constructor's context, not from
        /// ActiveActivity.
        /// </summary>
        public string GetDataDirectory(bool useExternalIfAvailable = false)
        {
            if (useExternalIfAvailable && Android.OS.Environment.ExternalStorageState == Android.OS.Environment.MediaMounted)
            {
                return context.GetExternalFilesDir(null)?.AbsolutePath;
            }
            else
            {
                return context.FilesDir.AbsolutePath;
            }
        }

        [Obsolete("Uses GetDataDirectory internally since scoped storage changes in Android 11")]
        public string GetPublicDataDirectory()
        {
            // Forwards with useExternalIfAvailable false, so the result is always the internal
            // files folder.
            return GetDataDirectory();
        }

        public string GetExternalDataDirectory()
        {
            // Still falls back to the internal files folder when external media is not mounted.
            return GetDataDirectory(true);
        }

        /// <summary>
        /// None of the public-folder getters creates the folder they return, so callers must create
        /// it before writing into it.
        /// </summary>
        public string GetPhotoDirectory()
        {
            string resultString = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDcim)?.AbsolutePath;

            if (!string.IsNullOrEmpty(galleryFolderName))
            {
                // The subfolder is joined with a plain slash. For example, a DCIM path ending in
                // "DCIM" and a galleryFolderName of "Photos" give a path ending in "DCIM/Photos".
                resultString = resultString + "/" + galleryFolderName;
            }

            return resultString;
        }

        public string GetDownloadsDirectory()
        {
            string resultString = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads)?.AbsolutePath;

            if (!string.IsNullOrEmpty(appFolderName))
            {
                // Same slash join as GetPhotoDirectory, but driven by appFolderName.
                resultString = resultString + "/" + appFolderName;
            }

            return resultString;
        }

        public string GetDocumentsDirectory()
        {
            string resultString = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDocuments)?.AbsolutePath;

            if (!string.IsNullOrEmpty(appFolderName))
            {
                // Path.Combine inserts the separator itself. For example, a Documents path plus
                // appFolderName "App" gives the Documents path followed by "/App".
                resultString = System.IO.Path.Combine(resultString, appFolderName);
            }

            return resultString;
        }

        public string GetDeviceName()
        {
            return Android.OS.Build.Model;
        }

        /// <summary>
        /// From API 26 (O) this reads Imei, and on earlier versions DeviceId. Any exception, such
        /// as the SecurityException Android throws without phone-state permission, is logged and
        /// turns into an empty string.
        /// </summary>
        public string GetDeviceIMEI()
        {
            try
            {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                    return telephonyManager.Imei;
                else
                    return telephonyManager.DeviceId;
            }
            catch (Exception ex)
            {
                Logger.LogException(LogSeverity.Error, "Couldn't get device IMEI", ex);

                return "";
            }
        }

        public string GetOSVersion()
        {
            return string.Format("Android: {0}", Build.VERSION.SdkInt);
        }

        public CytaRix.GIS.GPS.GPSReceiver CreateGPSReceiver(bool allowNetworkPosition = true)
        {
            try
            {
                // allowNetworkPosition true selects GPS plus network positions and false GPS alone.
                // The cast assumes the factory returns an AndroidGPSReceiver. If it does not, the
                // exception is caught and null is returned.
                CytaRix.GIS.GPS.GPSReceiver result = GPSReceiverFactory.CreateGPSReceiver(allowNetworkPosition ? GPSType.ANDROID_GPS_AND_NETWORK : GPSType.ANDROID_GPS, AppContext);

                ((AndroidGPSReceiver)result).MaxAccuracyMeters = 50;

                return result;
            }
            catch (Exception ex)
            {
                Logger.LogException(LogSeverity.Error, "Failed to create GPS receiver.", ex);
                // Null is the failure signal, so callers must check the receiver before using it.
                return null;
            }
        }

        public CytaRix.GIS.GPS.GPSReceiver CreateGPSReceiverFromGPX(gpxType file)
        {
            // Plays the GPX track back at one position a second, a GPS receiver's usual rate.
            return new SimulatedGPSReceiver(file, 1);
        }

        /// <summary>
        /// Gets a string (in the id) of the connection type and the internet signal strength.
        /// </summary>
        public string GetConnectionTypeAndSignalStrength()
        {
            // From API 23 (M) this asks the active network's capabilities whether they carry the
            // transport, and no active network counts as false. Below that it judges by the legacy
            // ActiveNetworkInfo type: Cellular means any active type except Wi-Fi, Bluetooth or
            // Ethernet, Wi-Fi means exactly Wi-Fi, and any other transport is false.
            Func<TransportType, bool> IsConnectionType = (transportType) =>
            {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                {
                    return connectivityManager.GetNetworkCapabilities(connectivityManager.ActiveNetwork)?.HasTransport(transportType) ?? false;
                }
                else
                {
                    switch (transportType)
                    {
                        case TransportType.Cellular:
                            return
                                connectivityManager.ActiveNetworkInfo != null &&
                                connectivityManager.ActiveNetworkInfo?.Type != ConnectivityType.Wifi &&
                                connectivityManager.ActiveNetworkInfo?.Type != ConnectivityType.Bluetooth &&
                                connectivityManager.ActiveNetworkInfo?.Type != ConnectivityType.Ethernet;
                        case TransportType.Wifi:
                            return
                                connectivityManager.ActiveNetworkInfo?.Type == ConnectivityType.Wifi;
                        default:
                            return false;
                    }
                }
            };

            // From API 24 (N) this reads DataNetworkType, and on earlier versions NetworkType.
            Func<NetworkType> GetNetworkType = () =>
            {
                return Build.VERSION.SdkInt >= BuildVersionCodes.N ? telephonyManager.DataNetworkType : telephonyManager.NetworkType;
            };

            string connectionType;
            int? strengthValue;
            string connectionStrength;
            int wifiStrength;

            try
            {
                // Stays null when no level can be found, and the message then says Unknown.
                strengthValue = null;

                // Wi-Fi is tested first, so a network that reports both Wi-Fi and cellular
                // transport is described as Wi-Fi.
                if (IsConnectionType(TransportType.Wifi))
                {
                    connectionType = "Wi-Fi";

                    // RSSI is in dBm and is bucketed into levels 0 to 4. Above -60 gives 4, -67 to
                    // -60 gives 3, -70 to -68 gives 2, -80 to -71 gives 1, and below -80 gives 0.
                    // Example: -65 is not above -60 but is at least -67, so the level is 3.
                    wifiStrength = wifiManager.ConnectionInfo.Rssi;

                    if (wifiStrength > -60)
                        strengthValue = 4;
                    else if (wifiStrength >= -67)
                        strengthValue = 3;
                    else if (wifiStrength >= -70)
                        strengthValue = 2;
                    else if (wifiStrength >= -80)
                        strengthValue = 1;
                    else
                        strengthValue = 0;
                }
                else if (IsConnectionType(TransportType.Cellular))
                {
                    // Maps the radio technology to a label. Network types not listed in the switch
                    // fall to Unknown.
                    switch (GetNetworkType())
                    {
                        case NetworkType.Gprs:
                            connectionType = "Gprs";
                            break;
                        case NetworkType.Edge:
                            connectionType = "Edge";
                            break;
                        case NetworkType.Cdma:
                        case NetworkType.Iden:
                        case NetworkType.OneXrtt:
                            connectionType = "2G";
                            break;
                        case NetworkType.Evdo0:
                        case NetworkType.EvdoA:
                        case NetworkType.EvdoB:
                        case NetworkType.Ehrpd:
                        case NetworkType.Hsdpa:
                        case NetworkType.Hsupa:
                        case NetworkType.Hspa:
                        case NetworkType.Hspap:
                        case NetworkType.Umts:
                            connectionType = "3G";
                            break;
                        case NetworkType.Lte:
                            connectionType = "4G";
                            break;
                        default:
                            connectionType = "Unknown";
                            break;
                    }

                    // Before the listener's first callback, the level comes from registered LTE
                    // cells in AllCellInfo. If several match, the last one wins; if none match,
                    // strengthValue stays null.
                    if (signalStrength == null)
                    {
                        foreach (Android.Telephony.CellInfo info in telephonyManager.AllCellInfo)
                        {
                            if (info.IsRegistered && info is CellInfoLte lteInfo)
                            {
                                CellSignalStrengthLte lte = lteInfo.CellSignalStrength;
                                strengthValue = lte.Level;
                            }
                        }
                    }
                    else
                    {
                        // SignalStrength.Level already uses the 0 to 4 scale that the switch below
                        // expects.
                        strengthValue = signalStrength.Level;
                    }
                }
                else
                {
                    connectionType = "No connection";
                }

                // Levels outside 0 to 4 also map to Unknown. Example: Wi-Fi at -65 dBm ends as
                // "Connection Wi-Fi with Good (3) signal strength."
                if (strengthValue.HasValue)
                {
                    switch (strengthValue.Value)
                    {
                        case 4:
                            connectionStrength = $"Very Good ({strengthValue})";
                            break;

                        case 3:
                            connectionStrength = $"Good ({strengthValue})";
                            break;

                        case 2:
                            connectionStrength = $"Decent ({strengthValue})";
                            break;

                        case 1:
                            connectionStrength = $"Bad ({strengthValue})";
                            break;

                        case 0:
                            connectionStrength = $"Very bad ({strengthValue})";
                            break;

                        default:
                            connectionStrength = "Unknown";
                            break;
                    }
                }
                else
                {
                    connectionStrength = "Unknown";
                }

                return $"Connection {connectionType} with {connectionStrength} signal strength.";
            }
            catch (Exception ex)
            {
                Logger.LogException(LogSeverity.Error, "Couldn't get connection type/signal strength", ex);

                // Any exception in the steps above gives this fixed text instead of a partial
                // description.
                return "Connection Unknown";
            }
        }

        /// <summary>
        /// Emulators skip the check. Otherwise this runs a shell ping of one packet to a fixed
        /// public host and returns true only when the exit code is 0. WaitFor blocks the calling
        /// thread until the ping ends, so avoid calling it on the UI thread.
        /// </summary>
        public bool HasInternetConnection()
        {
            if (emulator)
            {
                return true;
            }

            var runtime = Java.Lang.Runtime.GetRuntime();

            try
            {
                return (runtime.Exec("/system/bin/ping -c 1 8.8.8.8").WaitFor() == 0);
            }
            catch (Java.IO.IOException ex)
            {
                Logger.LogException(LogSeverity.Error, "Couldn't get internet connectivity", ex);
            }
            catch (Java.Lang.InterruptedException ex)
            {
                Logger.LogException(LogSeverity.Error, "Couldn't get internet connectivity", ex);
            }

            return false;
        }

        public void ShowMessageNonBlocking(string title, string message, string positiveButtonText,
            string negativeButtonText, string neutralButtonText, bool allowBackButton, eDialogIcons dialogIcon,
            Action<eDialogResponse> actionButtonClicked
            )
        {
            // The overloads without a theme parameter all follow this pattern: they forward their
            // arguments with DialogTheme.Default.
            ShowMessageNonBlocking(title, message, positiveButtonText, negativeButtonText, neutralButtonText, allowBackButton, dialogIcon, DialogTheme.Default, actionButtonClicked);
        }

 		public void ShowMessageNonBlocking(string title, string message, string positiveButtonText, string negativeButtonText, string neutralButtonText,
			bool allowBackButton, eDialogIcons dialogIcon, DialogTheme theme, Action<eDialogResponse> actionButtonClicked)
        {
            // Without an activity the call is dropped silently and actionButtonClicked never runs.
            if(ActiveActivity == null)
                return;

            // The dialog is built on the UI thread. The caller returns at once, and the user's
            // choice reaches actionButtonClicked later.
            ActiveActivity.RunOnUiThread(() =>
            {
                try
                {
                    // -1 is passed for any eDialogIcons value other than ALERT or INFO.
                    int dlgIcon = -1;

                    switch (dialogIcon)
                    {
                        case eDialogIcons.ALERT:
                            dlgIcon = alertIconResId;
                            break;
                        case eDialogIcons.INFO:
                            dlgIcon = infoIconResId;
                            break;
                        default:
                            dlgIcon = -1;
                            break;
                    }

                    AlertDialogFragment.ShowMessageBox(ActiveActivity, title, message, positiveButtonText, negativeButtonText, neutralButtonText, allowBackButton, dlgIcon, theme, actionButtonClicked);
                }
                catch (Exception ex)
                {
                    Logger.LogException(LogSeverity.Error, "ShowMessageNonBlocking failed.", ex);
                }
            });
        }

        /// <summary>
        /// Posted to the UI thread like the show call, so a close issued after a show from the same
        /// thread runs after that show.
        /// </summary>
        public void CloseMessageNonBlocking()
        {
            if (ActiveActivity == null)
                return;

            ActiveActivity.RunOnUiThread(() =>
            {
                try
                {
                    AlertDialogFragment.CloseMessageBox(ActiveActivity);
                }
                catch (Exception ex)
                {
                    Logger.LogException(LogSeverity.Error, "CloseMessageNonBlocking failed.", ex);
                }
            });
        }

        public void ShowEditBoxNonBlocking(string title, string defaultText, string positiveButtonText, string negativeButtonText,
            bool multiLine, bool allowBackButton, bool numeric, Action<eDialogResponse, string> actionTextInput)
        {
            // Passes null as the neutral button text.
            ShowEditBoxNonBlocking(title, defaultText, positiveButtonText, negativeButtonText, null,
                multiLine, allowBackButton, numeric, DialogTheme.Default, actionTextInput);
        }

        public void ShowEditBoxNonBlocking(string title, string defaultText, string positiveButtonText, string negativeButtonText,
            bool multiLine, bool allowBackButton, bool numeric, DialogTheme theme, Action<eDialogResponse, string> actionTextInput)
        {
            ShowEditBoxNonBlocking(title, defaultText, positiveButtonText, negativeButtonText, null,
                multiLine, allowBackButton, numeric, theme, actionTextInput);
        }

        /// <summary>
        /// Displays a EditBox non-blocking.
        /// </summary>
        /// <param name="actionTextInput">Passes the dialog result and the text that was typed.</param>
        public void ShowEditBoxNonBlocking(string title, string defaultText, string positiveButtonText, string negativeButtonText, string neutralButtonText,
            bool multiLine, bool allowBackButton, bool numeric, Action<eDialogResponse, string> actionTextInput)
        {
            ShowEditBoxNonBlocking(title, defaultText, positiveButtonText, negativeButtonText, neutralButtonText,
                multiLine, allowBackButton, numeric, DialogTheme.Default, actionTextInput);
        }

		public void ShowEditBoxNonBlocking(string title, string defaultText, string positiveButtonText, string negativeButtonText, string neutralButtonText,
			bool multiLine, bool allowBackButton, bool numeric, DialogTheme theme, Action<eDialogResponse, string> actionTextInput)

		{
			// Without an activity the request is dropped and actionTextInput is never called.
			if(ActiveActivity == null)
				return;

            ActiveActivity.RunOnUiThread(() =>
            {
                try
                {
                    AlertDialogFragment.ShowEditBox(ActiveActivity, title, defaultText, positiveButtonText, negativeButtonText, neutralButtonText,
                        multiLine, allowBackButton, numeric, theme, actionTextInput);
                }
                catch (Exception ex)
                {
                    Logger.LogException(LogSeverity.Error, "ShowEditBoxNonBlocking failed.", ex);
                }
            });
        }

        public void ShowSingleChoice(string title, string[] items, int selectedIndex,
            string positiveButtonText, string negativeButtonText, bool allowBackButton, bool selectionCausesClose,
            Action<eDialogResponse, int> actionSelectedIndex)
        {
            ShowSingleChoice(title, items, selectedIndex, positiveButtonText, negativeButtonText, allowBackButton, selectionCausesClose,
                DialogTheme.Default, actionSelectedIndex);
        }

		public void ShowSingleChoice(string title, string[] items, int selectedIndex,
			string positiveButtonText, string negativeButtonText, bool allowBackButton, bool selectionCausesClose,
			DialogTheme theme, Action<eDialogResponse, int> actionSelectedIndex)
		{
			// Without an activity the request is dropped and actionSelectedIndex is never called.
			if(ActiveActivity == null)
				return;

            ActiveActivity.RunOnUiThread(() =>
            {
                try
                {
                    AlertDialogFragment.ShowSingleChoice(ActiveActivity, title, items, selectedIndex, positiveButtonText, negativeButtonText, allowBackButton, selectionCausesClose, 
                        theme, actionSelectedIndex);
                }
                catch (Exception ex)
                {
                    Logger.LogException(LogSeverity.Error, "ShowSingleChoice failed.", ex);
                }
            });
        }

        public void ShowMultiChoice(string title, string[] items, int[] preselectedIndexes,
            string positiveButtonText, string negativeButtonText, bool allowBackButton,
            Action<eDialogResponse, List<int>> actionSelectedItems)
        {
            ShowMultiChoice(title, items, preselectedIndexes,
            positiveButtonText, negativeButtonText, allowBackButton, DialogTheme.Default, actionSelectedItems);
        }

		public void ShowMultiChoice(string title, string[] items, int[] preselectedIndexes,
			string positiveButtonText, string negativeButtonText, bool allowBackButton, DialogTheme theme,
			Action<eDialogResponse, List<int>> actionSelectedItems)
		{
			// Without an activity the request is dropped and actionSelectedItems is never called.
			if(ActiveActivity == null)
				return;

            ActiveActivity.RunOnUiThread(() =>
            {
                try
                {
                    AlertDialogFragment.ShowMultiChoice(ActiveActivity, title, items, preselectedIndexes, positiveButtonText, negativeButtonText, allowBackButton, 
                        theme, actionSelectedItems);
                }
                catch (Exception ex)
                {
                    Logger.LogException(LogSeverity.Error, "ShowMultiChoice failed.", ex);
                }
            });
        }

		public void ShowListDialog(string title, string[] items, string positiveButtonText, string negativeButtonText, bool allowBackButton, bool selectionCausesClose,
			Action<eDialogResponse, int> actionSelectedIndex)
		{
			ShowListDialog(title, items, positiveButtonText, negativeButtonText, allowBackButton, selectionCausesClose, DialogTheme.Default, actionSelectedIndex);
		}

		public void ShowListDialog(string title, string[] items, string positiveButtonText, string negativeButtonText, bool allowBackButton, bool selectionCausesClose,
				  DialogTheme theme, Action<eDialogResponse, int> actionSelectedIndex)
        {
            if (ActiveActivity == null)
                return;

            ActiveActivity.RunOnUiThread(() =>
            {
                try
                {
                    AlertDialogFragment.ShowListDialog(ActiveActivity, title, items, positiveButtonText, negativeButtonText, allowBackButton, selectionCausesClose, 
                        theme, actionSelectedIndex);
                }
                catch (Exception ex)
                {
                    Logger.LogException(LogSeverity.Error, "ShowListDialog failed.", ex);
                }
            });
        }

        /// <summary>
        /// A short toast rather than a dialog, so there is no callback and nothing to close.
        /// </summary>
        public void ShowQuickMessageNonBlocking(string message)
        {
            if (ActiveActivity == null)
                return;

            ActiveActivity.RunOnUiThread(() =>
            {
                try
                {
                    Toast.MakeText(ActiveActivity, message, ToastLength.Short).Show();
                }
                catch (Exception ex)
                {
                    Logger.LogException(LogSeverity.Error, "Failed to show quick message", ex);
                }
            });
        }

		/// <summary>
		/// Show, Update and Close for the progress bar are each posted in call order. An update
		/// issued after the show from the same thread therefore reaches the bar that the show
		/// created.
		/// </summary>
		public void ShowProgressBarDialog(string message, DialogTheme theme = DialogTheme.Default)
		{
			if(ActiveActivity == null)
				return;

            ActiveActivity.RunOnUiThread(() =>
            {
                try
                {
                    AlertDialogFragment.ShowProgressBar(ActiveActivity, message, theme);
                }
                catch (Exception ex)
                {
                    Logger.LogException(LogSeverity.Error, "Failed to show progress bar dialog", ex);
                }
            });
        }

        public void UpdateProgressBarDialog(int progress)
        {
            if (ActiveActivity == null)
                return;

            ActiveActivity.RunOnUiThread(() =>
            {
                try
                {
                    AlertDialogFragment.UpdateProgressBar(ActiveActivity, progress);
                }
                catch (Exception ex)
                {
                    Logger.LogException(LogSeverity.Error, "Failed to update progress bar dialog", ex);
                }
            });
        }

        public void CloseProgressBarDialog()
        {
            if (ActiveActivity == null)
                return;

            ActiveActivity.RunOnUiThread(() =>
            {
                try
                {
                    AlertDialogFragment.CloseProgressBar(ActiveActivity);
                }
                catch (Exception ex)
                {
                    Logger.LogException(LogSeverity.Error, "Failed to close progress bar dialog", ex);
                }
            });
        }

        public void ShowProgressMessage(string message, DialogTheme theme = DialogTheme.Default)
        { 
            if (ActiveActivity == null)
                return;

            // Logged on the calling thread before posting, so the log entry appears even if
            // showing then fails.
            Logger.Debug("Showing progress message: " + message);

            ActiveActivity.RunOnUiThread(() =>
            {
                try
                {
                    AlertDialogFragment.ShowProgressMessage(ActiveActivity, message, theme);
                }
                catch (Exception ex)
                {
                    Logger.LogException(LogSeverity.Error, "Failed to show ProgressMessage.", ex);
                }
            });
        }

        /// <summary>
        /// Asks AlertDialogFragment directly on the calling thread, without posting to the UI
        /// thread, and returns its answer.
        /// </summary>
        public bool ProgressMessageVisible()
        {
            return AlertDialogFragment.ProgressMessageVisible(ActiveActivity);
        }

        public void UpdateProgressMessage(string message)
        {
            if (ActiveActivity == null)
                return;

            ActiveActivity.RunOnUiThread(() =>
            {
                try
                {
                    AlertDialogFragment.UpdateProgressMessage(ActiveActivity, message);
                }
                catch (Exception ex)
                {
                    Logger.LogException(LogSeverity.Error, "Failed to update progress message dialog", ex);
                }
            });
        }

        public void CloseProgressMessage()
        {
            if (ActiveActivity == null)
                return;

            Logger.Debug("Closing progress message.");

            ActiveActivity.RunOnUiThread(() =>
            {
                try
                {
                    AlertDialogFragment.CloseProgressMessage(ActiveActivity);
                }
                catch (Exception ex)
                {
                    Logger.LogException(LogSeverity.Error, "Failed to hide ProgressDialog (2).", ex);
                }
            });
        }

        /// <summary>
        /// Displays a DatePicker non-blocking.
        /// </summary>
        public void ShowDatePicker(string title, DateTime initialDate, Action<DateTime> actionSelectedDate)
        {
            ShowDatePicker(title, initialDate, DialogTheme.Default, actionSelectedDate);
        }

		  public void ShowDatePicker(string title, DateTime initialDate, DialogTheme theme, Action<DateTime> actionSelectedDate)
        {
            if (ActiveActivity == null)
                return;

            ActiveActivity.RunOnUiThread(() =>
            {
                try
                {
                    AlertDialogFragment.ShowDatePicker(ActiveActivity, title, initialDate, theme, actionSelectedDate);
                }
                catch (Exception ex)
                {
                    Logger.LogException(LogSeverity.Error, "Failed to show DatePicker.", ex);
                }
            });
        }

        /// <summary>
        /// Displays a TimePicker non-blocking.
        /// </summary>
        public void ShowTimePicker(string title, DateTime initialTime, Action<DateTime> actionSelectedTime)
        {
            ShowTimePicker(title, initialTime, DialogTheme.Default, actionSelectedTime);
        }

		public void ShowTimePicker(string title, DateTime initialTime, DialogTheme theme, Action<DateTime> actionSelectedTime)
		{
            if (ActiveActivity == null)
                return;

            ActiveActivity.RunOnUiThread(() =>
            {
                try
                {
                    AlertDialogFragment.ShowTimePicker(ActiveActivity, title, initialTime, theme, actionSelectedTime);
                }
                catch (Exception ex)
                {
                    Logger.LogException(LogSeverity.Error, "Failed to show TimePicker.", ex);
                }
            });
        }

        /// <summary>
        /// Opens the given package file with a view intent and then finishes the active activity.
        /// From API 24 (N), sharing a file URI with another app is refused, so a FileProvider
        /// content URI under the package name plus ".provider" is used and read permission is
        /// granted. That provider must be declared for the file's folder. Earlier versions pass the
        /// file URI directly.
        /// </summary>
        public void RunUpdateProcedure(string filePathToUpdate)
        {
            try
            {
                Intent intent = new Intent(Intent.ActionView);

                if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
                {
                    Android.Net.Uri update = FileProvider.GetUriForFile(AppContext, Application.Context.ApplicationInfo.PackageName + ".provider", new File(filePathToUpdate));

                    intent.SetDataAndType(update, "application/vnd.android.package-archive");
                    intent.AddFlags(ActivityFlags.GrantReadUriPermission);
                }
                else
                {
                    intent.SetDataAndType(Android.Net.Uri.FromFile(new File(filePathToUpdate)), "application/vnd.android.package-archive");
                }

                // If StartActivity throws, Finish is skipped, the error is logged and the activity
                // stays open.
                ActiveActivity.StartActivity(intent);
                ActiveActivity.Finish();
            }
            catch (Exception ex)
            {
                Logger.LogException(LogSeverity.Error, "Failed to run update procedure.", ex);
            }
        }

        /// <summary>
        /// A null value removes the key instead of storing it, so a later GetStringConfig returns
        /// the caller's default.
        /// </summary>
        public void SetStringConfig(string key, string value)
		{
			if(value == null)
			{
				RemoveConfig(key);

				return;
			}

			try
			{
				ISharedPreferencesEditor editor = sharedPreferences.Edit();

				editor.PutString(key, value);
				// Commit writes synchronously on the calling thread, so the value is on disk when
				// this method returns.
				editor.Commit();
			}
			catch (Exception ex)
			{
				Logger.LogException(LogSeverity.Error, "Failed to store setting. Key " + key + ".", ex);
			}
		}

		public void SetIntConfig(string key, int value)
		{
			try
			{
				ISharedPreferencesEditor editor = sharedPreferences.Edit();

				editor.PutInt(key, value);
				editor.Commit();
			}
			catch (Exception ex)
			{
				Logger.LogException(LogSeverity.Error, "Failed to store setting. Key " + key + ".", ex);
			}

		}

		public void SetLongConfig(string key, long value)
		{
			try
			{
				ISharedPreferencesEditor editor = sharedPreferences.Edit();

				editor.PutLong(key, value);
				editor.Commit();
			}
			catch (Exception ex)
			{
				Logger.LogException(LogSeverity.Error, "Failed to store setting. Key " + key + ".", ex);
			}
		}

		/// <summary>
		/// Stores DateTime.Ticks as a long. Kind is not kept, so a UTC value reads back with Kind
		/// Unspecified.
		/// </summary>
		public void SetDateTimeConfig(string key, DateTime value)
		{
			try
			{
				ISharedPreferencesEditor editor = sharedPreferences.Edit();

				editor.PutLong(key, value.Ticks);
				editor.Commit();
			}
			catch (Exception ex)
			{
				Logger.LogException(LogSeverity.Error, "Failed to store setting. Key " + key + ".", ex);
			}
		}

		public void SetBoolConfig(string key, bool value)
		{
			try
			{
				ISharedPreferencesEditor editor = sharedPreferences.Edit();

				editor.PutBoolean(key, value);
				editor.Commit();
			}
			catch (Exception ex)
			{
				Logger.LogException(LogSeverity.Error, "Failed to store setting. Key " + key + ".", ex);
			}
		}

		public void SetFloatConfig(string key, float value)
		{
			try
			{
				ISharedPreferencesEditor editor = sharedPreferences.Edit();

				editor.PutFloat(key, value);
				editor.Commit();
			}
			catch (Exception ex)
			{
				Logger.LogException(LogSeverity.Error, "Failed to store setting. Key " + key + ".", ex);
			}
		}

		/// <summary>
		/// Removing a key that is absent changes nothing. Afterwards every Get*Config for the key
		/// returns the caller's default.
		/// </summary>
		public void RemoveConfig(string key)
		{
			try
			{
				ISharedPreferencesEditor editor = sharedPreferences.Edit();

				editor.Remove(key);
				editor.Commit();
			}
			catch (Exception ex)
			{
				Logger.LogException(LogSeverity.Error, "Failed to remove setting. Key " + key + ".", ex);
			}
		}

		/// <summary>
		/// Requires ActiveActivity to be set. There is no check or catch here, and action runs on
		/// the UI thread.
		/// </summary>
		public void RunOnUiThread(Action action)
		{
			ActiveActivity.RunOnUiThread(action);
		}

		/// <summary>
		/// Reading a key that was stored with another type throws inside SharedPreferences. Each
		/// getter logs that as a warning and returns defaultValue.
		/// </summary>
		public string GetStringConfig(string key, string defaultValue)
		{
			string result = defaultValue;

			try
			{
				result = sharedPreferences.GetString(key, defaultValue);
			}
			catch(Exception ex)
			{
				Logger.LogException(LogSeverity.Warning, "could not get shared string preference: " + key, ex);
			}

			return result;
		}

		public int GetIntConfig(string key, int defaultValue)
		{
			int result = defaultValue;

			try
			{
				result = sharedPreferences.GetInt(key, defaultValue);
			}
			catch(Exception ex)
			{
				Logger.LogException(LogSeverity.Warning, "could not get shared int preference: " + key, ex);
			}

			return result;
		}
		 public long GetLongConfig(string key, long defaultValue)
		 {
			long result = defaultValue;

			try
			{
				result = sharedPreferences.GetLong(key, defaultValue);
			}
			catch (Exception ex)
			{
				Logger.LogException(LogSeverity.Warning, "could not get shared long preference: " + key, ex);
			}

			return result;
		 }

		/// <summary>
		/// Reads the tick count written by SetDateTimeConfig. A missing key falls back to
		/// defaultValue.Ticks, which rebuilds an equal DateTime with Kind Unspecified. A stored
		/// long outside the DateTime tick range, for example one written by SetLongConfig under the
		/// same key, makes the constructor throw, and defaultValue is returned.
		/// </summary>
		public DateTime GetDateTimeConfig(string key, DateTime defaultValue)
		{
			DateTime result = defaultValue;

			try
			{
                 result = new DateTime(sharedPreferences.GetLong(key, defaultValue.Ticks));
			}
			catch (Exception ex)
			{
				Logger.LogException(LogSeverity.Warning, "could not get shared datetime preference: " + key, ex);
			}

            return result; 
        }

		public bool GetBoolConfig(string key, bool defaultValue)
		{
			bool result = defaultValue;

			try
			{
				result = sharedPreferences.GetBoolean(key, defaultValue);
			}
			catch (Exception ex)
			{
				Logger.LogException(LogSeverity.Warning, "could not get shared bool preference: " + key, ex);
			}

			return result;
		}

		public float GetFloatConfig(string key, float defaultValue)
		{
			float result = defaultValue;

			try
			{
				result = sharedPreferences.GetFloat(key, defaultValue);
			}
			catch (Exception ex)
			{
				Logger.LogException(LogSeverity.Warning, "could not get shared float preference: " + key, ex);
			}

			return result;
		}

		/// <summary>
		/// Ends the process at once, without finishing activities. Settings written by the
		/// Set*Config methods are already on disk because they use Commit.
		/// </summary>
		public void CloseApplication()
		{
			Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
		}
	}
}
