/*
 * Shows today's log file in a scrolling text view and lets the user mail it through a chooser. The
 * log directory comes from the platform handler's data directory. In both paths the file picked is
 * the first one whose creation date is today, and failures are logged rather than thrown.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using CytaRix.Logging;
using PelmeRia.General;
using System.IO;
using System.Linq;
using Android.App;

namespace PelmeRia.GUI
{
	[Android.App.Activity (Label = "Log")]
	public class ActivityLogFile : ActivityBase
	{
		TextView textViewLog;
		ScrollView scrollViewLogFile;
		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			SetContentView (Resource.Layout.ActivityLogFile);

			SupportActionBar.SetDisplayHomeAsUpEnabled (true);

			string logDirectoryPath = Path.Combine (Session.PlatformHandler.GetDataDirectory(), "LogFiles");
			textViewLog = FindViewById<TextView> (Resource.Id.textViewLog);
			scrollViewLogFile = FindViewById<ScrollView> (Resource.Id.scrollViewLogFile);

			try
			{
				if (Directory.Exists (logDirectoryPath))
				{
					// First throws when no file was created today; the catch below logs that and
					// the view stays empty.
					var logFile = new DirectoryInfo (logDirectoryPath).GetFiles ().First(file => file.CreationTime.Date == DateTime.Now.Date);

					// App cannot write to previous log file, must create a new one
					logFile = logFile.CopyTo (Path.Combine (logDirectoryPath, Guid.NewGuid().ToString() + ".tmp"));
					
					using (var fr = new StreamReader (logFile.FullName))
					{
						textViewLog.Text = fr.ReadToEnd ();
						fr.Close ();

						// The scroll is posted so it runs after the view has laid out the new
						// text, which leaves the newest entries in view.
						scrollViewLogFile.Post (() =>
						{
							scrollViewLogFile.FullScroll (FocusSearchDirection.Down);
						});
					}
					logFile.Delete ();
				}
			}
			catch (Exception ee)
			{
				Session.Logger.LogException (LogSeverity.Error, "Failed to read log file", ee);
			}
		}

		public override bool OnCreateOptionsMenu (IMenu menu)
		{
			MenuInflater.Inflate (Resource.Menu.activity_log_file_options, menu);
			return true;
		}

		protected override void OnResume ()
		{
			
			base.OnResume ();
		}

		public override void OnBackPressed ()
		{
			base.OnBackPressed ();
		}
		public override bool OnOptionsItemSelected (IMenuItem item)
		{
			switch (item.ItemId)
			{
				// The up arrow in the action bar just closes the activity.
				case Android.Resource.Id.Home:

					Finish ();
					break;

				case Resource.Id.send:
					
					Intent emailIntent = new Intent (Intent.ActionSend);
					emailIntent.SetType ("text/html");
					emailIntent.PutExtra (Intent.ExtraEmail, new string[] { "support@vendor.example" });
					// The subject carries the session driver's name and mobile number.
					emailIntent.PutExtra (Intent.ExtraSubject, "Loggfil för " + Session.Driver.DriverName + " " + Session.Driver.MobilePhoneNo);
					try
					{
						string logDirectoryPath = Path.Combine (Session.PlatformHandler.GetDataDirectory (), "LogFiles");

						DirectoryInfo info = new DirectoryInfo (logDirectoryPath);

						if (info.Exists)
						{
							var file = info.GetFiles().First(@file => @file.CreationTime.Date == DateTime.Now.Date);

							Android.Net.Uri uri;

							if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.N)
							{
								uri = FileProvider.GetUriForFile(this, Android.App.Application.Context.ApplicationInfo.PackageName + ".provider", new Java.IO.File(file.FullName));
								// The mail app may read the content uri only with this grant.
								emailIntent.AddFlags(ActivityFlags.GrantReadUriPermission);
							}
							else
							{
								uri = Android.Net.Uri.FromFile(new Java.IO.File(file.FullName));
							}
							
							emailIntent.PutExtra (Intent.ExtraStream, uri);
							StartActivity (Intent.CreateChooser (emailIntent, "Send Email"));
						}
					}
					catch (Exception ee)
					{
						// The failure is shown to the user without blocking and is also logged.
						Session.PlatformHandler.ShowQuickMessageNonBlocking (Strings.FailedSendingLogFile);
						Session.Logger.LogException (LogSeverity.Error, "Failed to send log file by mail", ee);
					}

					break;

			}

			// Both handled cases still fall through to the base implementation for the result.
			return base.OnOptionsItemSelected (item);
		}
	}
}
