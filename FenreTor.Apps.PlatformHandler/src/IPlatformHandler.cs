/*
 * Declares what each platform implementation provides to shared app code: logger injection,
 * storage directories, device and OS details, GPS receivers, connectivity checks, dialogs,
 * progress indicators, date and time pickers, typed key-value settings and UI-thread dispatch.
 * Dialog and picker methods that yield a choice return void and pass the result to an Action
 * callback, so callers continue inside that callback rather than after the call. Those methods
 * come in overload pairs, one with a DialogTheme parameter and one without. Settings are written
 * through typed setters and read through getters of the same type.
 */
using System;
using System.Collections.Generic;
using CytaRix.Logging;
using CytaRix.GIS.GPS;


namespace FenreTor.Apps.PlatformHandler
{

    public interface IPlatformHandler
    {		
        /// <summary>
        /// Write-only property; SetLogger takes the same ILogger through a method call instead.
        /// </summary>
        ILogger Logger { set; }
        void SetLogger(ILogger logger);
        Platform Platform { get; }
        ImageUtils ImageUtils { get; }
        /// <summary>
        /// useExternalIfAvailable defaults to false when omitted.
        /// </summary>
        string GetDataDirectory(bool useExternalIfAvailable = false);
        [Obsolete("Android version is Deprecated. It uses GetDataDirectory internally since scoped storage changes in Android 11")]
        string GetPublicDataDirectory();
        string GetExternalDataDirectory();
        string GetPhotoDirectory();
        string GetDownloadsDirectory();
        string GetDocumentsDirectory();
        string GetDeviceName();
        string GetDeviceIMEI();
        string GetOSVersion();
        void CloseApplication();

		/// <summary>
		/// allowNetworkPosition defaults to true when omitted.
		/// </summary>
		GPSReceiver CreateGPSReceiver(bool allowNetworkPosition = true);
		GPSReceiver CreateGPSReceiverFromGPX(gpxType file);

        string GetConnectionTypeAndSignalStrength();
        bool   HasInternetConnection();

		/// <summary>
		/// This overload has no DialogTheme; the next one adds it just before the callback. The
		/// callback receives a single eDialogResponse.
		/// </summary>
		void   ShowMessageNonBlocking(string title, string message, string positiveButtonText, string negativeButtonText, string neutralButtonText, bool allowBackButton, eDialogIcons dialogIcon, Action<eDialogResponse> actionButtonClicked);		
		void   ShowMessageNonBlocking(string title, string message, string positiveButtonText, string negativeButtonText, string neutralButtonText, bool allowBackButton, eDialogIcons dialogIcon, DialogTheme theme, Action<eDialogResponse> actionButtonClicked);		
		void   CloseMessageNonBlocking();

        void   ShowEditBoxNonBlocking(string title, string defaultText, string positiveButtonText, string negativeButtonText, bool multiLine, bool allowBackButton, bool numeric, Action<eDialogResponse, string> actionTextInput);        
        void   ShowEditBoxNonBlocking(string title, string defaultText, string positiveButtonText, string negativeButtonText, bool multiLine, bool allowBackButton, bool numeric, DialogTheme theme, Action<eDialogResponse, string> actionTextInput);        

        /// <summary>
        /// Adds neutralButtonText to the two overloads above; the callback gets the response and a
        /// string.
        /// </summary>
        void   ShowEditBoxNonBlocking(string title, string defaultText, string positiveButtonText, string negativeButtonText, string neutralButtonText, bool multiLine, bool allowBackButton, bool numeric, Action<eDialogResponse, string> actionTextInput);
        void   ShowEditBoxNonBlocking(string title, string defaultText, string positiveButtonText, string negativeButtonText, string neutralButtonText, bool multiLine, bool allowBackButton, bool numeric, DialogTheme theme, Action<eDialogResponse, string> actionTextInput);

        /// <summary>
        /// selectedIndex sets the starting selection; the callback reports the response and an int.
        /// </summary>
        void   ShowSingleChoice(string title, string[] astrItems, int selectedIndex, string positiveButtonText, string negativeButtonText, bool allowBackButton, bool selectionCausesClose, Action<eDialogResponse, int> actionSelectedIndex);
        void   ShowSingleChoice(string title, string[] astrItems, int selectedIndex, string positiveButtonText, string negativeButtonText, bool allowBackButton, bool selectionCausesClose, DialogTheme theme , Action<eDialogResponse, int> actionSelectedIndex);
	  
        /// <summary>
        /// Pre-selection arrives as int[], but the chosen items come back as a List&lt;int&gt;
        /// together with the response.
        /// </summary>
        void   ShowMultiChoice(string title, string[] items, int[] preSelectedIndexes, string positiveButtonText, string negativeButtonText, bool allowBackButton, Action<eDialogResponse, List<int>> actionSelectedItems);
        void   ShowMultiChoice(string title, string[] items, int[] preSelectedIndexes, string positiveButtonText, string negativeButtonText, bool allowBackButton, DialogTheme theme , Action<eDialogResponse, List<int>> actionSelectedItems);

        /// <summary>
        /// Unlike ShowSingleChoice, this takes no starting index.
        /// </summary>
        void ShowListDialog(string title, string[] astrItems, string positiveButtonText, string negativeButtonText, bool allowBackButton, bool selectionCausesClose, Action<eDialogResponse, int> actionSelectedIndex);
        void ShowListDialog(string title, string[] astrItems, string positiveButtonText, string negativeButtonText, bool allowBackButton, bool selectionCausesClose, DialogTheme theme,Action<eDialogResponse, int> actionSelectedIndex);

        void   ShowQuickMessageNonBlocking(string message);
        /// <summary>
        /// Here the theme is an optional parameter defaulting to DialogTheme.Default, rather than a
        /// separate overload.
        /// </summary>
        void ShowProgressBarDialog(string message, DialogTheme theme = DialogTheme.Default);
        void   UpdateProgressBarDialog(int progress);
        void   CloseProgressBarDialog();


        void   ShowProgressMessage(string message, DialogTheme theme = DialogTheme.Default);
        /// <summary>
        /// Returns a bool that callers can check before showing, updating or closing the progress
        /// message.
        /// </summary>
        bool   ProgressMessageVisible();
        void   CloseProgressMessage();

        /// <summary>
        /// Picker callbacks receive only a DateTime, with no eDialogResponse.
        /// </summary>
        void ShowDatePicker(string title, DateTime initialDate, Action<DateTime> actionSelectedDate);
        void ShowDatePicker(string title, DateTime initialDate, DialogTheme theme, Action<DateTime> actionSelectedDate);
        void ShowTimePicker(string title, DateTime initialTime, Action<DateTime> actionSelectedTime);
        void ShowTimePicker(string title, DateTime initialTime, DialogTheme theme,  Action<DateTime> actionSelectedTime);
		void RunUpdateProcedure(string filePathToUpdate);

		/// <summary>
		/// Each setter pairs with the getter of the same type below, using the same string key.
		/// </summary>
		void SetStringConfig(string key, string value);
		void SetIntConfig(string key, int value);
		void SetLongConfig(string key, long value);
		void SetDateTimeConfig(string key, DateTime value);
		void SetBoolConfig(string key, bool value);
		void SetFloatConfig(string key, float value);

		/// <summary>
		/// Each getter takes a defaultValue of its own type.
		/// </summary>
		string   GetStringConfig (string key, string defaultValue);
		int      GetIntConfig    (string key, int    defaultValue);
		long     GetLongConfig   (string key, long   defaultValue);
		DateTime GetDateTimeConfig(string key, DateTime defaultValue);
		bool     GetBoolConfig   (string key, bool   defaultValue);
		float    GetFloatConfig  (string key, float  defaultValue);
		void     RemoveConfig    (string key);
        void RunOnUiThread(Action action);
        void UpdateProgressMessage(string message);
    }
}
