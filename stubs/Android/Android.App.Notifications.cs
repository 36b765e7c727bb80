// Stand-in for Android's notifications: NotificationManager (channels, posted notifications), Notification,
// NotificationChannel, and AndroidX.Core's NotificationCompat.Builder and NotificationManagerCompat. Posted notifications
// stay on the device (StandIn.Notifications.Posted) until the app cancels them; the device's user can open one, which
// sends its content PendingIntent. Whether the app may post at all is the device user's choice: the notification
// permission (Android 13+) and the settings "notifications.enabled" and "notifications.policy_access".
// Also the placeholder of the namespace AndroidX.Core.Content.Pm, which the app imports.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Media;
using Android.OS;

namespace Android.App
{
	[Flags]
	public enum NotificationFlags
	{
		ShowLights = 1,
		OngoingEvent = 2,
		Insistent = 4,
		OnlyAlertOnce = 8,
		AutoCancel = 16,
		NoClear = 32,
	}

	public enum NotificationImportance
	{
		None = 0,
		Min = 1,
		Low = 2,
		Default = 3,
		High = 4,
		Max = 5,
	}

	public enum NotificationPriority
	{
		Min = -2,
		Low = -1,
		Default = 0,
		High = 1,
		Max = 2,
	}

	public enum NotificationVisibility
	{
		Secret = -1,
		Private = 0,
		Public = 1,
	}

	public partial class Notification : Java.Lang.Object
	{
		public const string CategoryCall = "call";

		internal string ChannelId;
		internal string Title;
		internal string Text;
		internal int SmallIcon;
		internal PendingIntent ContentIntent;
		internal Android.Net.Uri Sound;
		internal long[] Vibrate;
		internal string Category;
		internal long When;
		internal int Priority;
		internal int Color;

		internal Notification()
		{
		}

		public NotificationFlags Flags { get; set; }

		public override string ToString()
		{
			var parts = new List<string>();
			if (ChannelId != null)
				parts.Add("channel " + ChannelId);
			if (Sound != null)
				parts.Add("sound " + Sound);
			if (Vibrate != null)
				parts.Add("vibrate");
			if (Flags != 0)
				parts.Add(Flags.ToString());
			return Title + ": " + Text + (parts.Count > 0 ? " (" + string.Join(", ", parts) + ")" : "");
		}
	}

	public partial class NotificationChannel : Java.Lang.Object
	{
		internal readonly string Id;
		internal string Name;
		internal Android.Net.Uri Sound;
		internal AudioAttributes AudioAttributes;
		internal long[] VibrationPattern;
		internal bool Lights;
		bool bypassDnd;

		public NotificationChannel(string id, string name, NotificationImportance importance)
		{
			Id = id;
			Name = name;
			Importance = importance;
		}

		/// <summary>The channel's importance; the device's user may lower it (to None: the channel is blocked).</summary>
		public NotificationImportance Importance { get; internal set; }

		public int LightColor { get; set; }

		public NotificationVisibility LockscreenVisibility { get; set; }

		public bool CanBypassDnd()
		{
			return bypassDnd;
		}

		public void SetBypassDnd(bool bypassDnd)
		{
			this.bypassDnd = bypassDnd;
		}

		public void EnableLights(bool lights)
		{
			Lights = lights;
		}

		public void SetSound(Android.Net.Uri sound, AudioAttributes audioAttributes)
		{
			Sound = sound;
			AudioAttributes = audioAttributes;
		}

		public void SetVibrationPattern(long[] vibrationPattern)
		{
			VibrationPattern = vibrationPattern;
		}

		public override string ToString()
		{
			return Id + " \"" + Name + "\" importance " + Importance + (bypassDnd ? ", bypasses do not disturb" : "");
		}
	}

	public partial class NotificationManager : Java.Lang.Object
	{
		readonly object sync = new object();
		readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();
		readonly SortedDictionary<int, Notification> posted = new SortedDictionary<int, Notification>();

		internal NotificationManager()
		{
		}

		/// <summary>Off when the user turned the app's notifications off, or (Android 13+) has not granted POST_NOTIFICATIONS.</summary>
		public virtual bool AreNotificationsEnabled()
		{
			if ((int)Build.VERSION.SdkInt >= 33 && !StandIn.Device.IsGranted("android.permission.POST_NOTIFICATIONS"))
				return false;
			return StandIn.Device.Setting("notifications.enabled", "true") == "true";
		}

		/// <summary>Do-not-disturb access, which the user grants the app on the device's settings screen.</summary>
		public virtual bool IsNotificationPolicyAccessGranted
		{
			get { return StandIn.Device.Setting("notifications.policy_access", "false") == "true"; }
		}

		/// <summary>
		/// Creates the channel once; later calls only rename it, as Android keeps the user's choices. Bypassing do not
		/// disturb is kept only when the app has do-not-disturb access at the time.
		/// </summary>
		public virtual void CreateNotificationChannel(NotificationChannel channel)
		{
			lock (sync) {
				NotificationChannel existing;
				if (channels.TryGetValue(channel.Id, out existing)) {
					existing.Name = channel.Name;
					return;
				}
				if (channel.CanBypassDnd() && !IsNotificationPolicyAccessGranted)
					channel.SetBypassDnd(false);
				channels[channel.Id] = channel;
			}
			StandIn.Device.Log('I', "NotificationService", "channel created: " + channel);
		}

		public virtual NotificationChannel GetNotificationChannel(string channelId)
		{
			lock (sync) {
				NotificationChannel channel;
				return channels.TryGetValue(channelId, out channel) ? channel : null;
			}
		}

		/// <summary>Posts (or replaces) the notification with that id, unless the user has blocked the app or the channel.</summary>
		public virtual void Notify(int id, Notification notification)
		{
			if (!AreNotificationsEnabled()) {
				StandIn.Device.Log('W', "NotificationService", "notifications of the app are off, not posted: " + notification);
				return;
			}
			if ((int)Build.VERSION.SdkInt >= 26) {
				NotificationChannel channel = notification.ChannelId == null ? null : GetNotificationChannel(notification.ChannelId);
				if (channel == null) {
					StandIn.Device.Log('E', "NotificationService", "No Channel found for " + notification);
					return;
				}
				if (channel.Importance == NotificationImportance.None) {
					StandIn.Device.Log('W', "NotificationService", "channel " + channel.Id + " is blocked, not posted: " + notification);
					return;
				}
			}
			lock (sync)
				posted[id] = notification;
			StandIn.Device.Log('I', "NotificationService", "posted " + id + ": " + notification);
		}

		public virtual void Cancel(int id)
		{
			lock (sync)
				posted.Remove(id);
		}

		public virtual void CancelAll()
		{
			lock (sync)
				posted.Clear();
			StandIn.Device.Log('I', "NotificationService", "all notifications of the app cancelled");
		}

		internal IList<KeyValuePair<int, Notification>> Posted
		{
			get {
				lock (sync)
					return posted.ToList();
			}
		}

		internal IList<NotificationChannel> Channels
		{
			get {
				lock (sync)
					return channels.Values.ToList();
			}
		}
	}
}

namespace AndroidX.Core.App
{
	using Android.App;

	public partial class NotificationCompat : Java.Lang.Object
	{
		public partial class Builder : Java.Lang.Object
		{
			readonly Notification notification = new Notification();

			public Builder(Android.Content.Context context)
			{
			}

			public Builder(Android.Content.Context context, string channelId)
			{
				notification.ChannelId = channelId;
			}

			public virtual Notification Build()
			{
				return notification;
			}

			public virtual Builder SetCategory(string category)
			{
				notification.Category = category;
				return this;
			}

			public virtual Builder SetColor(int argb)
			{
				notification.Color = argb;
				return this;
			}

			public virtual Builder SetContentIntent(PendingIntent intent)
			{
				notification.ContentIntent = intent;
				return this;
			}

			public Builder SetContentText(string text)
			{
				notification.Text = text;
				return this;
			}

			public Builder SetContentTitle(string title)
			{
				notification.Title = title;
				return this;
			}

			public virtual Builder SetLights(int argb, int onMs, int offMs)
			{
				notification.Flags |= NotificationFlags.ShowLights;
				return this;
			}

			public virtual Builder SetOngoing(bool ongoing)
			{
				if (ongoing)
					notification.Flags |= NotificationFlags.OngoingEvent;
				else
					notification.Flags &= ~NotificationFlags.OngoingEvent;
				return this;
			}

			public virtual Builder SetPriority(int pri)
			{
				notification.Priority = pri;
				return this;
			}

			public virtual Builder SetSmallIcon(int icon)
			{
				notification.SmallIcon = icon;
				return this;
			}

			public virtual Builder SetSound(Android.Net.Uri sound)
			{
				notification.Sound = sound;
				return this;
			}

			public virtual Builder SetVibrate(long[] pattern)
			{
				notification.Vibrate = pattern;
				return this;
			}

			public virtual Builder SetWhen(long when)
			{
				notification.When = when;
				return this;
			}
		}
	}

	public partial class NotificationManagerCompat : Java.Lang.Object
	{
		readonly NotificationManager manager;

		NotificationManagerCompat(NotificationManager manager)
		{
			this.manager = manager;
		}

		public static NotificationManagerCompat From(Android.Content.Context context)
		{
			return new NotificationManagerCompat((NotificationManager)context.GetSystemService(Android.Content.Context.NotificationService));
		}

		public bool AreNotificationsEnabled()
		{
			return manager.AreNotificationsEnabled();
		}
	}
}

namespace StandIn
{
	using Android.App;

	/// <summary>The notifications the app has posted, as the device's user sees and opens them.</summary>
	public static partial class Notifications
	{
		static NotificationManager Manager
		{
			get { return (NotificationManager)Device.GetSystemService(Android.Content.Context.NotificationService); }
		}

		/// <summary>Each posted notification as "&lt;id&gt;: &lt;title&gt;: &lt;text&gt; (details)".</summary>
		public static IList<string> Posted
		{
			get { return Manager.Posted.Select(p => p.Key + ": " + p.Value).ToList(); }
		}

		/// <summary>The user opens the notification with that id: its content intent is sent (an auto-cancel one goes away).</summary>
		public static void Open(int id)
		{
			Notification n = Manager.Posted.Where(p => p.Key == id).Select(p => p.Value).FirstOrDefault();
			if (n == null)
				throw new InvalidOperationException("No notification " + id);
			Device.Log('I', "NotificationService", "opened " + id + ": " + n);
			if ((n.Flags & NotificationFlags.AutoCancel) != 0)
				Manager.Cancel(id);
			n.ContentIntent?.Send();
			Device.WaitIdle();
		}
	}
}

namespace AndroidX.Core.Content.Pm
{
	/// <summary>Placeholder: the namespace is imported by the app, none of its types is used.</summary>
	internal static class Placeholder
	{
	}
}
