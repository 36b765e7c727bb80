/*
 * Plays a looping sound on the notification stream while the service runs, and raises the ringer
 * mode and volume so it is heard. OnCreate prepares the player once. Each start command raises the
 * settings and starts playback, and OnDestroy stops the player and puts the settings back.
 */
using System;
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Preferences;
using Android.Runtime;
using PelmeRia.General;
using Uri = Android.Net.Uri;

namespace PelmeRia.Services
{
	[Service]
	public class SoundService : Service
	{
		private MediaPlayer soundPlayerNewAssignment;
		private int originalNotificationVolume = -1;
		private RingerMode originalRingerMode = RingerMode.Normal;
		/// <summary>
		/// Returning null means the service can only be started and stopped, never bound.
		/// </summary>
		public override IBinder OnBind (Intent intent)
		{
			return null;
		}

		public override void OnCreate ()
		{
			base.OnCreate ();
            
			var sharedPrefs = PreferenceManager.GetDefaultSharedPreferences (BaseContext);

			Uri ringtoneToPlay;

			// The useDefaultRingtone preference defaults to true, which picks the app's bundled
			// raw sound. Otherwise the stored ringtone uri is used, falling back to the system
			// ringtone setting.
			if (sharedPrefs.GetBoolean ("useDefaultRingtone", defValue: true))
			{
				ringtoneToPlay = Uri.Parse (string.Format ("android.resource://{0}/{1}", PackageName, Resource.Raw.cool));
			}
			else
			{
				ringtoneToPlay = Uri.Parse (sharedPrefs.GetString ("ringtone", "content://settings/system/ringtone"));
			}

			soundPlayerNewAssignment = new MediaPlayer ();
			soundPlayerNewAssignment.SetDataSource (this, ringtoneToPlay);
			soundPlayerNewAssignment.SetAudioStreamType (Stream.Notification);
			soundPlayerNewAssignment.Looping = true;
			// Prepare runs synchronously, so the player is ready when OnStartCommand calls Start.
			soundPlayerNewAssignment.Prepare ();
		}

		[return: GeneratedEnum]
		public override StartCommandResult OnStartCommand (Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
		{
			var notificationManager = Application.Context.GetSystemService (NotificationService) as Android.App.NotificationManager;

            // Without notification policy access on Android M and later, changing the ringer mode
            // can fail in do not disturb. This is only logged, and the method goes on.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M && !notificationManager.IsNotificationPolicyAccessGranted)
			{
                Session.LogInfo ("User has not allowed do not disturb permissions on Android M+. Cannot raise volume if phone is in do not disturb mode.");
            }

			AudioManager mAudioManager = (AudioManager)GetSystemService (AudioService);

			// Captured on the first start only, before the ringer mode or volume is changed, so
			// OnDestroy can put back the driver's own level and mode.
			if (originalNotificationVolume == -1)
			{
				originalNotificationVolume = mAudioManager.GetStreamVolume (Stream.Notification);
				originalRingerMode = mAudioManager.RingerMode;
			}

			try
			{
				mAudioManager.RingerMode = RingerMode.Normal;
			}
			catch (Exception)
			{
                Session.LogInfo ("Phone is in do not disturb mode, can not change to normal ringer mode.");
            }

			// The target is 60% of the stream maximum, rounded: a maximum of 7 gives 4.2, so 4.
			// The volume is only raised, never lowered, so an original volume of 5 stays as it is.
			int targetVolume = (int)Math.Round (mAudioManager.GetStreamMaxVolume (Stream.Notification) * 0.6);

			if (targetVolume > originalNotificationVolume)
			{
                Session.LogInfo ($"Setting notification volume to 60% of max which is: {targetVolume}. User had volume {originalNotificationVolume} before");
                mAudioManager.SetStreamVolume (Stream.Notification, targetVolume, VolumeNotificationFlags.PlaySound);
            }

			soundPlayerNewAssignment.Start ();
			// NotSticky: if the system kills the service, it is not restarted to replay the sound.
			return StartCommandResult.NotSticky;
		}

		public override void OnDestroy ()
		{
			soundPlayerNewAssignment.Stop ();
			soundPlayerNewAssignment.Release ();
			StopSelf ();

            Session.LogInfo ($"Trying to set users notification volume back to remembered value (if > -1) {originalNotificationVolume}");

            // -1 means no start command saved the settings, so there is nothing to restore.
            if (originalNotificationVolume != -1)
			{
				AudioManager mAudioManager = (AudioManager)GetSystemService (AudioService);

                mAudioManager.SetStreamVolume (Stream.Notification, originalNotificationVolume, VolumeNotificationFlags.None);
				try
				{
					mAudioManager.RingerMode = originalRingerMode;
				}
				catch (Exception)
				{
					Session.LogInfo ("Phone is in do not disturb mode, can not set the ringer mode back.");
				}
			}

			base.OnDestroy ();
		}
	}
}
