/*
 * Plays a looping alarm sound at the maximum music volume, vibrates in a repeating pattern and
 * turns the screen on while the service runs. OnCreate builds the media player, vibrator and wake
 * lock once per service instance. OnStart starts all three, and OnDestroy stops and releases them,
 * so the alarm continues until the service is stopped.
 */
using System;

using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;

namespace PelmeRia.General
{
    [Service(Enabled = true)]
    public class AlarmService : Service
    {
        private MediaPlayer mediaPlayer;
        private PowerManager.WakeLock wakeLock;
        private Vibrator vibrator;

        public override Android.OS.IBinder OnBind(Intent intent)
        {
            // Returning null means the service cannot be bound; it can only be started and
            // stopped.
            return null;
        }

        public override void OnCreate()
        {
            AudioManager audioManager = (AudioManager)this.GetSystemService(Context.AudioService);

            // go to max volume on use
            audioManager.SetStreamVolume(Stream.Music, audioManager.GetStreamMaxVolume(Stream.Music), 0);
            mediaPlayer = MediaPlayer.Create(this, Resource.Raw.MaxAlarm);
            // Looping keeps the sound repeating until OnDestroy stops the player.
            mediaPlayer.Looping = true;
            mediaPlayer.SetVolume(1, 1);

            vibrator = (Vibrator)this.GetSystemService(Context.VibratorService);

            PowerManager powerManager = (PowerManager)this.GetSystemService(Context.PowerService);
            // ScreenBright with AcquireCausesWakeup turns the screen on when OnStart acquires the
            // lock, and it stays held until OnDestroy releases it.
            wakeLock = powerManager.NewWakeLock(WakeLockFlags.ScreenBright | WakeLockFlags.AcquireCausesWakeup, GetString(Resource.String.tag_wakelock));
        }

        public override void OnDestroy()
        {
            mediaPlayer.Stop();
            mediaPlayer.Release();
            wakeLock.Release();
            vibrator.Cancel();
        }

        public override void OnStart(Intent intent, int startid)
        {
            mediaPlayer.Start();
            wakeLock.Acquire();

            // The values are milliseconds: wait 0, vibrate 500, then pause 500, so the device
            // buzzes every second until Cancel in OnDestroy.
            long[] pattern = { 0, 500, 500 };
            vibrator.Vibrate(pattern, 0); // 0 = repeat pattern from first value

        }
    }
}
