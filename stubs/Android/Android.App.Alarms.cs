// Stand-in for Android's PendingIntent and AlarmManager. A PendingIntent is a record the device keeps (one per kind,
// request code, intent target and flags, as Android matches them); sending it starts the activity or service or sends the
// broadcast. Alarms fire on real time: the device's alarm thread sends their PendingIntent when due.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.OS;

namespace Android.App
{
	[Flags]
	public enum PendingIntentFlags
	{
		Immutable = 67108864,
		UpdateCurrent = 134217728,
		CancelCurrent = 268435456,
		NoCreate = 536870912,
		OneShot = 1073741824,
	}

	public sealed partial class PendingIntent : Java.Lang.Object
	{
		internal enum Kind { Activity, Service, Broadcast }

		static readonly object sync = new object();
		static readonly List<PendingIntent> records = new List<PendingIntent>();
		const PendingIntentFlags KeyFlags = ~(PendingIntentFlags.NoCreate | PendingIntentFlags.CancelCurrent | PendingIntentFlags.UpdateCurrent);

		readonly Kind kind;
		readonly int requestCode;
		readonly PendingIntentFlags flags;
		Intent intent;
		bool cancelled;

		PendingIntent(Kind kind, int requestCode, Intent intent, PendingIntentFlags flags)
		{
			this.kind = kind;
			this.requestCode = requestCode;
			this.intent = intent;
			this.flags = flags & KeyFlags;
		}

		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
		{
			return Get(Kind.Activity, requestCode, intent, flags);
		}

		public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
		{
			return Get(Kind.Service, requestCode, intent, flags);
		}

		public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
		{
			return Get(Kind.Broadcast, requestCode, intent, flags);
		}

		/// <summary>
		/// The live record for the same kind, request code, intent (action, data, type, class; not extras) and flags, or
		/// a new one. UpdateCurrent gives the record the new intent's extras, CancelCurrent replaces it.
		/// </summary>
		static PendingIntent Get(Kind kind, int requestCode, Intent intent, PendingIntentFlags flags)
		{
			var copy = new Intent();
			Copy(intent, copy);
			lock (sync) {
				PendingIntent existing = records.FirstOrDefault(p => p.kind == kind && p.requestCode == requestCode && p.flags == (flags & KeyFlags) && SameTarget(p.intent, intent));
				if (existing != null) {
					if ((flags & PendingIntentFlags.CancelCurrent) != 0) {
						existing.cancelled = true;
						records.Remove(existing);
					}
					else {
						if ((flags & PendingIntentFlags.UpdateCurrent) != 0)
							existing.intent.extras = copy.extras;
						return existing;
					}
				}
				if ((flags & PendingIntentFlags.NoCreate) != 0)
					return null;
				var created = new PendingIntent(kind, requestCode, copy, flags);
				records.Add(created);
				return created;
			}
		}

		static void Copy(Intent from, Intent to)
		{
			to.Action = from.Action;
			to.Data = from.Data;
			to.MimeType = from.MimeType;
			to.Component = from.Component;
			to.Flags = from.Flags;
			to.extras = from.extras == null ? null : new Bundle(from.extras);
		}

		static bool SameTarget(Intent a, Intent b)
		{
			return a.Action == b.Action && Equals(a.Data, b.Data) && a.MimeType == b.MimeType && a.Component == b.Component;
		}

		internal bool Cancelled
		{
			get { lock (sync) return cancelled; }
		}

		/// <summary>Starts what the intent names, as the app would have then; a one-shot record is used up.</summary>
		public void Send()
		{
			Intent target;
			lock (sync) {
				if (cancelled)
					throw new CanceledException();
				if ((flags & PendingIntentFlags.OneShot) != 0) {
					cancelled = true;
					records.Remove(this);
				}
				target = new Intent();
				Copy(intent, target);
			}
			switch (kind) {
				case Kind.Activity:
					if (target.Component == null || (target.Flags & ActivityFlags.NewTask) == 0)
						target.AddFlags(ActivityFlags.NewTask);
					StandIn.Device.StartActivity(null, target, -1);
					break;
				case Kind.Service:
					StandIn.Services.Start(target);
					break;
				case Kind.Broadcast:
					StandIn.Broadcasts.Send(target);
					break;
			}
		}

		public override string ToString()
		{
			return "PendingIntent{" + kind + " " + requestCode + " " + intent + "}";
		}

		internal static void Forget()
		{
			lock (sync)
				records.Clear();
		}

		public partial class CanceledException : Android.Util.AndroidRuntimeException
		{
			/// <summary>
			/// Here the exception derives from AndroidRuntimeException, so nothing forces a caller
			/// of Send to handle it; Android's PendingIntent.CanceledException derives from
			/// AndroidException, a checked exception in Java.
			/// </summary>
			public CanceledException() : base("PendingIntent was canceled")
			{
			}
		}
	}

	public enum AlarmType
	{
		RtcWakeup = 0,
		Rtc = 1,
		ElapsedRealtimeWakeup = 2,
		ElapsedRealtime = 3,
	}

	public partial class AlarmManager : Java.Lang.Object
	{
		internal AlarmManager()
		{
		}

		/// <summary>Sets a one-time alarm; an alarm already set with the same PendingIntent is replaced.</summary>
		public virtual void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
		{
			// This stub fires the alarm exactly at its due time, whereas Android from API 19
			// treats the trigger time of Set as inexact and may defer the alarm to batch it with
			// others.
			StandIn.Alarms.Set(type, triggerAtMillis, 0, operation);
		}

		/// <summary>Sets a repeating alarm (the stand-in keeps the interval exactly).</summary>
		public virtual void SetInexactRepeating(AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation)
		{
			StandIn.Alarms.Set(type, triggerAtMillis, intervalMillis, operation);
		}

		public virtual void Cancel(PendingIntent operation)
		{
			StandIn.Alarms.Cancel(operation);
		}
	}
}

namespace StandIn
{
	using Android.App;

	/// <summary>The device's alarms, sent by one alarm thread when their time (on the elapsed-time clock) comes.</summary>
	public static partial class Alarms
	{
		sealed class Alarm
		{
			internal long Due;
			internal long Interval;
			internal PendingIntent Operation;
		}

		static readonly object sync = new object();
		static readonly List<Alarm> alarms = new List<Alarm>();
		static Thread thread;
		static int generation;
		static int firing;

		static long Now { get { return SystemClock.ElapsedRealtime(); } }

		internal static void Set(AlarmType type, long triggerAtMillis, long interval, PendingIntent operation)
		{
			long due = triggerAtMillis;
			// The wakeup and non-wakeup types are treated alike in this stub; on Android a
			// non-wakeup alarm that comes due while the device sleeps is held until the device
			// wakes. An Rtc time is converted to the elapsed-time clock once, here, so a later
			// change of the wall clock does not move the alarm, unlike Android, which reschedules
			// Rtc alarms when the wall clock is changed.
			if (type == AlarmType.Rtc || type == AlarmType.RtcWakeup)
				due = triggerAtMillis - Java.Lang.JavaSystem.CurrentTimeMillis() + Now;
			lock (sync) {
				alarms.RemoveAll(a => a.Operation == operation);
				alarms.Add(new Alarm { Due = due, Interval = interval, Operation = operation });
				Device.Log('V', "AlarmManager", "set " + operation + " in " + (due - Now) + " ms" + (interval > 0 ? ", every " + interval + " ms" : ""));
				if (thread == null) {
					int mine = generation;
					thread = new Thread(() => Run(mine)) { IsBackground = true, Name = "AlarmManager" };
					thread.Start();
				}
				Monitor.PulseAll(sync);
			}
		}

		internal static void Cancel(PendingIntent operation)
		{
			lock (sync) {
				alarms.RemoveAll(a => a.Operation == operation);
				Monitor.PulseAll(sync);
			}
		}

		/// <summary>The alarms set, as "in &lt;ms&gt; [every &lt;ms&gt;]: &lt;PendingIntent&gt;".</summary>
		public static IList<string> Pending
		{
			get {
				lock (sync)
					return alarms.OrderBy(a => a.Due).Select(a => "in " + Math.Max(0, a.Due - Now) + " ms" + (a.Interval > 0 ? " every " + a.Interval + " ms" : "") + ": " + a.Operation).ToList();
			}
		}

		static void Run(int mine)
		{
			while (true) {
				Alarm next;
				lock (sync) {
					while (true) {
						if (mine != generation)
							return;
						next = alarms.OrderBy(a => a.Due).FirstOrDefault();
						long wait = next == null ? Timeout.Infinite : next.Due - Now;
						if (next != null && wait <= 0)
							break;
						Monitor.Wait(sync, wait == Timeout.Infinite ? Timeout.Infinite : (int)Math.Min(wait, int.MaxValue));
					}
					if (next.Interval > 0) {
						while (next.Due <= Now)
							next.Due += next.Interval;
					}
					else {
						alarms.Remove(next);
					}
					firing++;
				}
				try {
					if (next.Operation.Cancelled) {
						Device.Log('W', "AlarmManager", "dropping alarm of a cancelled " + next.Operation);
						lock (sync)
							alarms.Remove(next);
						continue;
					}
					Device.Log('V', "AlarmManager", "firing " + next.Operation);
					next.Operation.Send();
				}
				catch (Exception e) {
					Device.Log('W', "AlarmManager", "sending " + next.Operation + " failed: " + e.Message);
				}
				finally {
					lock (sync) {
						firing--;
						Monitor.PulseAll(sync);
					}
				}
			}
		}

		/// <summary>Waits until the alarms due now have been sent (after the device's clock jumped ahead).</summary>
		internal static void Settle(int timeoutMilliseconds = 5000)
		{
			long now = Now;
			var watch = System.Diagnostics.Stopwatch.StartNew();
			lock (sync) {
				Monitor.PulseAll(sync);
				while (thread != null && (firing > 0 || alarms.Any(a => a.Due <= now))) {
					int left = timeoutMilliseconds - (int)watch.ElapsedMilliseconds;
					if (left <= 0)
						return;
					Monitor.Wait(sync, left);
				}
			}
		}

		internal static void Forget()
		{
			Thread old;
			lock (sync) {
				generation++;
				alarms.Clear();
				old = thread;
				thread = null;
				Monitor.PulseAll(sync);
			}
			if (old != null && old != Thread.CurrentThread)
				old.Join(5000);
		}
	}
}
