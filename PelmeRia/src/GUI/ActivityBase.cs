/*
 * Base activity that tracks whether its screen is in front, switches the session's background
 * timer as activities pause and resume, and sends unhandled managed exceptions to log files.
 * OnCreate installs the crash handlers and asks Firebase for the instance id; the token arrives
 * later in OnSuccess and is stored on the session.
 */
using System;
using System.IO;
using Android.App;
using Android.Gms.Tasks;
using Android.OS;
using Android.Runtime;
using AndroidX.AppCompat.App;
using CytaRix.Logging;
using PelmeRia.General;
using FenreTor.Apps.LoggingServiceConsumer;
using Firebase.Iid;
using Java.Interop;
using Java.Lang;
using FenreTor.Apps.PlatformHandler;

namespace PelmeRia.GUI
{
	public abstract class ActivityBase : AppCompatActivity, IOnSuccessListener
	{
		public bool IsVisible { get; set; }

		protected override void OnPause ()
		{
			IsVisible = false;
            
            // Pausing starts the background timer. The resume of this or any other ActivityBase
            // stops it again, so moving between activities does not leave it running.
            Session.StartBackgroundTimer();
            
			base.OnPause ();
		}

		protected override void OnResume ()
		{
			IsVisible = true;

			// The session's platform handler is given this activity as the active one; this is
			// skipped while no handler exists yet.
			if (Session.PlatformHandler != null)
			{
				((PlatformHandler)Session.PlatformHandler).ActiveActivity = this;
			}

            Session.StopBackgroundTimer();
            
            Session.InBackground = false;
            
            base.OnResume ();
		}

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			// Each activity creation replaces the process-wide Java default handler with a new
			// instance.
			Thread.DefaultUncaughtExceptionHandler = new UnhandledExceptionHandler ();
			AndroidEnvironment.UnhandledExceptionRaiser += this.AndroidEnvironment_UnhandledExceptionRaiser;

			var instanceIdResult = FirebaseInstanceId.Instance.GetInstanceId();
			instanceIdResult?.AddOnSuccessListener(this);
            
		}

		protected override void OnDestroy ()
		{
			// Unsubscribing keeps the static event from holding this destroyed activity and
			// calling its handler.
			AndroidEnvironment.UnhandledExceptionRaiser -= this.AndroidEnvironment_UnhandledExceptionRaiser;
			base.OnDestroy ();
		}

		private void AndroidEnvironment_UnhandledExceptionRaiser (object sender, RaiseThrowableEventArgs e)
		{
			ILogger logger;
			LogDispatcher tempLogDispatcher = null;
			LogFileLogDispatcherListener tempListener = null;
			UnhandledCrashLogger crashLogger;
			
			// Before the session is set up, its loggers are not used. A temporary dispatcher
			// writes Info and above to files under the app's LogFiles directory, and crash files
			// go to its Crash subfolder.
			if (!Session.Initialized)
			{
				string logDirectoryPath = Path.Combine (Android.App.Application.Context.FilesDir.AbsolutePath, "LogFiles");

				tempLogDispatcher = new LogDispatcher ();
				Directory.CreateDirectory (logDirectoryPath);
				// The file listener keeps 14 days of log files.
				tempListener = new LogFileLogDispatcherListener (logDirectoryPath, 14);
				tempLogDispatcher.AddListener (tempListener, new LogDispatcherListenerPreferences (LogSeverity.Info));

				logger = tempLogDispatcher;

				logger.LogMessage (LogSeverity.Info, "No session in UnhandledExcpetionRaiser. Using temporary logger");
				crashLogger = new UnhandledCrashLogger (Path.Combine (logDirectoryPath, "Crash"));
			}
			else
			{
				logger = Session.Logger;
				crashLogger = Session.CrashLogger;
			}

			logger.LogException (LogSeverity.Critical, "AndroidEnvironment_UnhandledExceptionRaiser", e.Exception);

			crashLogger.LogUnhandledException (e.Exception);
		}

		// Firebase
		public void OnSuccess (Java.Lang.Object result)
		{
			// The token is read by calling the Java getToken method through reflection on the
			// result object.
			string newToken = result.Class.GetMethod ("getToken").Invoke (result)
								 .ToString ();

			if (!string.IsNullOrEmpty (newToken))
			{
				Session.LastFirebaseToken = newToken;

				// Before the session is initialized the token is only stored; registration is
				// triggered from here only when the session is already initialized.
				if (Session.Initialized)
				{
					Session.HandleFirebaseRegistration();
				}
			}
		}
	}
}
