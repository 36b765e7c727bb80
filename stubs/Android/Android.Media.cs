// Stand-in for the device's sound, vibration and power parts: Android.Media (AudioManager, AudioAttributes, MediaPlayer)
// and Android.OS (Vibrator, PowerManager and its wake locks). There is no sound card: each part
// keeps its state (volumes, ringer mode, what plays, vibrates, holds the screen on), which the device shows
// (StandIn.Sound). Volumes and modes start from the device's settings (audio.volume.<stream>, audio.ringer); do not
// disturb is the setting zen_mode.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Android.Media
{
	public enum Stream
	{
		VoiceCall = 0,
		System = 1,
		Ring = 2,
		Music = 3,
		Alarm = 4,
		Notification = 5,
	}

	public enum RingerMode
	{
		Silent = 0,
		Vibrate = 1,
		Normal = 2,
	}

	[Flags]
	public enum VolumeNotificationFlags
	{
		None = 0,
		ShowUi = 1,
		PlaySound = 4,
	}

	public enum AudioUsageKind
	{
		Unknown = 0,
		Media = 1,
		Alarm = 4,
		Notification = 5,
	}

	public partial class AudioAttributes : Java.Lang.Object
	{
		internal AudioUsageKind Usage;

		AudioAttributes()
		{
		}

		public partial class Builder : Java.Lang.Object
		{
			AudioUsageKind usage;

			public Builder()
			{
			}

			public virtual Builder SetUsage(AudioUsageKind usage)
			{
				this.usage = usage;
				return this;
			}

			public virtual AudioAttributes Build()
			{
				return new AudioAttributes { Usage = usage };
			}
		}
	}

	public partial class AudioManager : Java.Lang.Object
	{
		readonly object sync = new object();
		readonly Dictionary<Stream, int> volumes = new Dictionary<Stream, int>();
		RingerMode ringerMode;

		internal AudioManager()
		{
			foreach (Stream s in Enum.GetValues(typeof(Stream))) {
				int v;
				volumes[s] = int.TryParse(StandIn.Device.Setting("audio.volume." + s.ToString().ToLowerInvariant(), ""), out v) ? Math.Min(v, Max(s)) : Max(s) / 2;
			}
			RingerMode mode;
			ringerMode = Enum.TryParse(StandIn.Device.Setting("audio.ringer", "Normal"), true, out mode) ? mode : RingerMode.Normal;
		}

		static int Max(Stream stream)
		{
			switch (stream) {
				case Stream.Music: return 15;
				case Stream.VoiceCall: return 5;
				default: return 7;
			}
		}

		public virtual int GetStreamMaxVolume(Stream streamType)
		{
			return Max(streamType);
		}

		public virtual int GetStreamVolume(Stream streamType)
		{
			lock (sync)
				return volumes[streamType];
		}

		public virtual void SetStreamVolume(Stream streamType, int index, VolumeNotificationFlags flags)
		{
			lock (sync)
				volumes[streamType] = Math.Max(0, Math.Min(index, Max(streamType)));
			StandIn.Device.Log('I', "AudioService", "volume of " + streamType + " set to " + GetStreamVolume(streamType));
		}

		/// <summary>While do not disturb is on, only an app with do-not-disturb access may change the ringer mode.</summary>
		public virtual RingerMode RingerMode
		{
			get {
				lock (sync)
					return ringerMode;
			}
			set {
				if (StandIn.Device.Setting("zen_mode", "0") != "0" && StandIn.Device.Setting("notifications.policy_access", "false") != "true")
					throw new Java.Lang.SecurityException("Not allowed to change Do Not Disturb state");
				lock (sync)
					ringerMode = value;
				StandIn.Device.Log('I', "AudioService", "ringer mode set to " + value);
			}
		}
	}

	/// <summary>A player that keeps its state (Android's MediaPlayer state machine); no sound comes out.</summary>
	public partial class MediaPlayer : Java.Lang.Object
	{
		internal enum State { Idle, Initialized, Prepared, Started, Stopped, PlaybackCompleted, End }

		internal State state;
		internal string source;
		internal Stream stream = Stream.Music;
		internal float leftVolume = 1, rightVolume = 1;

		public MediaPlayer()
		{
			StandIn.Sound.Add(this);
		}

		/// <summary>A prepared player for one of the app's raw resources; null when the app has no such sound.</summary>
		public static MediaPlayer Create(Context context, int resid)
		{
			try {
				var name = StandIn.ResourceTable.NameOf(resid);
				if (name.Key != "raw" || StandIn.ResourceTable.FindFile("raw", name.Value) == null)
					return null;
			}
			catch (Java.Lang.RuntimeException) {
				return null;
			}
			var player = new MediaPlayer();
			player.source = "android.resource://" + context.PackageName + "/" + resid;
			player.state = State.Prepared;
			return player;
		}

		public virtual bool Looping { get; set; }

		/// <summary>Raised on the UI thread when a play that does not loop has ended.</summary>
		public event EventHandler Completion;

		/// <summary>Playing now: started and looping (a single play of a sound ends at once, there being no sound card).</summary>
		public virtual bool IsPlaying
		{
			get { return state == State.Started; }
		}

		void Require(string call, params State[] allowed)
		{
			if (!allowed.Contains(state))
				throw new Java.Lang.IllegalStateException(call + " called in state " + state);
		}

		public virtual void SetDataSource(Context context, Android.Net.Uri uri)
		{
			Require("setDataSource", State.Idle);
			source = uri.ToString();
			state = State.Initialized;
		}

		public virtual void SetAudioStreamType(Stream streamtype)
		{
			stream = streamtype;
		}

		public virtual void Prepare()
		{
			Require("prepare", State.Initialized, State.Stopped);
			state = State.Prepared;
		}

		public virtual void SetVolume(float leftVolume, float rightVolume)
		{
			this.leftVolume = leftVolume;
			this.rightVolume = rightVolume;
		}

		public virtual void Start()
		{
			Require("start", State.Prepared, State.Started, State.PlaybackCompleted);
			state = Looping ? State.Started : State.PlaybackCompleted;
			StandIn.Device.Log('I', "MediaPlayer", (Looping ? "playing in a loop " : "played ") + source + " on " + stream);
			if (!Looping)
				StandIn.Device.Post(() => Completion?.Invoke(this, EventArgs.Empty));
		}

		public virtual void Stop()
		{
			Require("stop", State.Prepared, State.Started, State.Stopped, State.PlaybackCompleted);
			if (state == State.Started)
				StandIn.Device.Log('I', "MediaPlayer", "stopped " + source);
			state = State.Stopped;
		}

		public virtual void Release()
		{
			state = State.End;
			StandIn.Sound.Remove(this);
		}
	}
}

namespace Android.OS
{
	public abstract partial class Vibrator : Java.Lang.Object
	{
		public abstract void Cancel();

		public abstract void Vibrate(long[] pattern, int repeat);
	}

	[Flags]
	public enum WakeLockFlags
	{
		Partial = 1,
		ScreenDim = 6,
		ScreenBright = 10,
		Full = 26,
		AcquireCausesWakeup = 268435456,
		OnAfterRelease = 536870912,
	}

	public partial class PowerManager : Java.Lang.Object
	{
		internal PowerManager()
		{
		}

		public static PowerManager FromContext(Context context)
		{
			return (PowerManager)context.GetSystemService(Context.PowerService);
		}

		/// <summary>Whether the user has exempted the app from battery optimization (device setting "battery.ignore_optimizations").</summary>
		public bool IsIgnoringBatteryOptimizations(string packageName)
		{
			return packageName == StandIn.Device.Package.Name && StandIn.Device.Setting("battery.ignore_optimizations", "false") == "true";
		}

		public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag)
		{
			return new WakeLock(levelAndFlags, tag);
		}

		/// <summary>A reference-counted wake lock: held from the first Acquire until as many Releases.</summary>
		public partial class WakeLock : Java.Lang.Object
		{
			internal readonly WakeLockFlags Flags;
			internal readonly string Tag;
			int count;

			internal WakeLock(WakeLockFlags flags, string tag)
			{
				Flags = flags;
				Tag = tag;
			}

			internal bool Held
			{
				get { lock (this) return count > 0; }
			}

			public void Acquire()
			{
				lock (this) {
					if (count++ == 0)
						StandIn.Sound.Hold(this, true);
				}
			}

			public void Release()
			{
				lock (this) {
					if (count == 0)
						throw new Java.Lang.RuntimeException("WakeLock under-locked " + Tag);
					if (--count == 0)
						StandIn.Sound.Hold(this, false);
				}
			}
		}
	}
}

namespace StandIn
{
	using Android.Media;
	using Android.OS;

	/// <summary>What the device's speaker, vibrator and screen are doing for the app.</summary>
	public static partial class Sound
	{
		static readonly object sync = new object();
		static readonly List<MediaPlayer> players = new List<MediaPlayer>();
		static readonly List<PowerManager.WakeLock> held = new List<PowerManager.WakeLock>();
		static long[] vibrating;

		internal static void Add(MediaPlayer player)
		{
			lock (sync)
				players.Add(player);
		}

		internal static void Remove(MediaPlayer player)
		{
			lock (sync)
				players.Remove(player);
		}

		internal static void Hold(PowerManager.WakeLock wakeLock, bool hold)
		{
			lock (sync) {
				if (hold)
					held.Add(wakeLock);
				else
					held.Remove(wakeLock);
			}
			Device.Log('V', "PowerManager", (hold ? "acquired" : "released") + " wake lock " + wakeLock.Tag);
		}

		internal static void Vibrate(long[] pattern)
		{
			lock (sync)
				vibrating = pattern;
			Device.Log('I', "Vibrator", pattern == null ? "stopped" : "vibrating " + string.Join(",", pattern));
		}

		/// <summary>The sounds playing in a loop now (their source uris).</summary>
		public static IList<string> Playing
		{
			get {
				lock (sync)
					return players.Where(p => p.IsPlaying).Select(p => p.source).ToList();
			}
		}

		public static bool Vibrating
		{
			get { lock (sync) return vibrating != null; }
		}

		/// <summary>The tags of the wake locks held.</summary>
		public static IList<string> WakeLocks
		{
			get {
				lock (sync)
					return held.Select(w => w.Tag).ToList();
			}
		}

		internal static void Forget()
		{
			lock (sync) {
				players.Clear();
				held.Clear();
				vibrating = null;
			}
		}
	}

	internal sealed class DeviceVibrator : Vibrator
	{
		/// <summary>A pattern with repeat -1 runs once and ends at once (no motor here); with a repeat index it goes on until Cancel.</summary>
		public override void Vibrate(long[] pattern, int repeat)
		{
			Sound.Vibrate(pattern);
			if (repeat < 0)
				Sound.Vibrate(null);
		}

		public override void Cancel()
		{
			Sound.Vibrate(null);
		}
	}
}

namespace Java.Lang
{
	internal partial class SecurityException : RuntimeException
	{
		internal SecurityException(string message) : base(message)
		{
		}
	}
}
