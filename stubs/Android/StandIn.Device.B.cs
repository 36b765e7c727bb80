// Stand-in for the Android device: the system services and state of the parts beside the core (alarms, notifications,
// sound, power, vibrator, started services, pending intents, the push relay, the Play Store), made on first use and
// forgotten when the device is reset; a killed app loses its services, players and wake locks.
namespace StandIn
{
	public static partial class Device
	{
		static partial void CreateSystemService(string name, ref Java.Lang.Object service)
		{
			switch (name) {
				case Android.Content.Context.AlarmService:
					service = new Android.App.AlarmManager();
					break;
				case Android.Content.Context.AudioService:
					service = new Android.Media.AudioManager();
					break;
				case Android.Content.Context.NotificationService:
					service = new Android.App.NotificationManager();
					break;
				case Android.Content.Context.PowerService:
					service = new Android.OS.PowerManager();
					break;
				case Android.Content.Context.VibratorService:
					service = new DeviceVibrator();
					break;
			}
		}

		static partial void OnAppKilled()
		{
			Services.Forget();
			Sound.Forget();
		}

		/// <summary>The parts' state as the device's screen and status bar show it.</summary>
		internal static void DescribeParts(System.Text.StringBuilder sb)
		{
			foreach (var n in Notifications.Posted)
				sb.AppendLine("notification " + n);
			foreach (var s in Sound.Playing)
				sb.AppendLine("sound playing: " + s);
			if (Sound.Vibrating)
				sb.AppendLine("vibrating");
			foreach (var w in Sound.WakeLocks)
				sb.AppendLine("wake lock held: " + w);
			foreach (var s in Services.Running)
				sb.AppendLine("service running: " + s);
			foreach (var a in Alarms.Pending)
				sb.AppendLine("alarm " + a);
			if (PlayStore.UpdateFlowShowing)
				sb.AppendLine("Play Store: update screen showing");
		}

		static partial void OnReset()
		{
			PushRelay.Stop();
			Alarms.Forget();
			Android.App.PendingIntent.Forget();
			Services.Forget();
			Sound.Forget();
			PlayStore.Reset();
		}
	}
}
