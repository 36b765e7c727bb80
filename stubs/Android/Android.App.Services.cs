// Stand-in for Android's app components besides activities: Service, IntentService (its intents handled in turn on a
// worker thread), BroadcastReceiver, Context.StartService / StopService. As on a phone, a service's OnCreate,
// OnStartCommand and OnDestroy run on the UI thread, queued after the call that asked for them; a component is found by
// the class an intent names or by the actions of its [IntentFilter], among the app's registered assemblies.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.App
{
	public enum StartCommandResult
	{
		StickyCompatibility = 0,
		Sticky = 1,
		NotSticky = 2,
		RedeliverIntent = 3,
	}

	[Flags]
	public enum StartCommandFlags
	{
		Redelivery = 1,
		Retry = 2,
	}

	public abstract partial class Service : ContextWrapper
	{
		protected Service() : base(null)
		{
		}

		public abstract IBinder OnBind(Intent intent);

		public virtual void OnCreate()
		{
		}

		public virtual void OnStart(Intent intent, int startId)
		{
		}

		public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
		{
			OnStart(intent, startId);
			return StartCommandResult.Sticky;
		}

		public virtual void OnDestroy()
		{
		}

		/// <summary>The app's process is gone: whatever the service runs stops with it.</summary>
		internal virtual void ProcessDied()
		{
		}

		public void StopSelf()
		{
			StandIn.Services.StopSelf(this, -1);
		}

		public void StopSelf(int startId)
		{
			StandIn.Services.StopSelf(this, startId);
		}
	}

	/// <summary>Handles each start's intent in turn on its own worker thread, and stops when none is left.</summary>
	public abstract partial class IntentService : Service
	{
		readonly Queue<KeyValuePair<Intent, int>> pending = new Queue<KeyValuePair<Intent, int>>();
		Thread worker;
		bool quit;

		protected IntentService()
		{
		}

		protected abstract void OnHandleIntent(Intent intent);

		public override IBinder OnBind(Intent intent)
		{
			return null;
		}

		public override void OnCreate()
		{
			base.OnCreate();
			worker = new Thread(Work) { IsBackground = true, Name = "IntentService[" + GetType().Name + "]" };
			worker.Start();
		}

		public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
		{
			lock (pending) {
				pending.Enqueue(new KeyValuePair<Intent, int>(intent, startId));
				Monitor.PulseAll(pending);
			}
			return StartCommandResult.NotSticky;
		}

		public override void OnDestroy()
		{
			OnDestroyWorker();
		}

		internal override void ProcessDied()
		{
			OnDestroyWorker();
		}

		void OnDestroyWorker()
		{
			lock (pending) {
				quit = true;
				Monitor.PulseAll(pending);
			}
		}

		void Work()
		{
			while (true) {
				KeyValuePair<Intent, int> next;
				lock (pending) {
					while (pending.Count == 0 && !quit)
						Monitor.Wait(pending);
					if (quit)
						return;
					next = pending.Dequeue();
				}
				try {
					OnHandleIntent(next.Key);
				}
				catch (Exception e) {
					StandIn.Device.CrashOnWorker(e);
					return;
				}
				StopSelf(next.Value);
			}
		}
	}
}

namespace Android.Content
{
	public abstract partial class BroadcastReceiver : Java.Lang.Object
	{
		protected BroadcastReceiver()
		{
		}

		public abstract void OnReceive(Context context, Intent intent);
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed partial class BroadcastReceiverAttribute : Attribute
	{
		public bool Enabled { get; set; }

		public bool Exported { get; set; }
	}

	public abstract partial class Context
	{
		/// <summary>Starts the app's service the intent names (it must name the class, as from Android 5 on).</summary>
		public ComponentName StartService(Intent service)
		{
			if (service.Component == null)
				throw new Java.Lang.IllegalArgumentException("Service Intent must be explicit: " + service);
			return StandIn.Services.Start(service);
		}

		/// <summary>Stops the service the intent names; true when it was running.</summary>
		public bool StopService(Intent name)
		{
			if (name.Component == null)
				throw new Java.Lang.IllegalArgumentException("Service Intent must be explicit: " + name);
			return StandIn.Services.Stop(name);
		}
	}
}

namespace StandIn
{
	/// <summary>Finds the app's component classes for an intent.</summary>
	internal static class Components
	{
		internal static Type Resolve(Intent intent, Type kind)
		{
			if (intent.Component != null)
				return kind.IsAssignableFrom(intent.Component) ? intent.Component : null;
			if (intent.Action == null)
				return null;
			return Device.Assemblies.SelectMany(Types)
				.FirstOrDefault(t => !t.IsAbstract && kind.IsAssignableFrom(t)
					&& t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions != null && f.Actions.Contains(intent.Action)));
		}

		static IEnumerable<Type> Types(Assembly assembly)
		{
			try {
				return assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException e) {
				return e.Types.Where(t => t != null);
			}
		}
	}

	/// <summary>The app's started services.</summary>
	public static partial class Services
	{
		sealed class Record
		{
			internal Type Type;
			internal Service Instance;
			internal int LastStartId;
		}

		static readonly object sync = new object();
		static readonly Dictionary<Type, Record> running = new Dictionary<Type, Record>();

		/// <summary>The class names of the services now running.</summary>
		public static IList<string> Running
		{
			get {
				lock (sync)
					return running.Keys.Select(t => t.FullName).ToList();
			}
		}

		internal static ComponentName Start(Intent intent)
		{
			Type type = Components.Resolve(intent, typeof(Service));
			if (type == null) {
				Device.Log('W', "ActivityManager", "Unable to start service " + intent + ": not found");
				return null;
			}
			Record record;
			int startId;
			lock (sync) {
				bool create = !running.TryGetValue(type, out record);
				if (create)
					running[type] = record = new Record { Type = type };
				startId = ++record.LastStartId;
				if (create)
					Device.Post(() => Create(record));
			}
			Device.Post(() => {
				if (record.Instance != null && Current(record))
					record.Instance.OnStartCommand(intent, 0, startId);
			});
			return new ComponentName(Device.Package.Name, type.FullName);
		}

		static void Create(Record record)
		{
			var service = (Service)Activator.CreateInstance(record.Type, true);
			service.AttachBaseContext(Device.App.BaseContext);
			record.Instance = service;
			Device.Log('I', "ActivityManager", "Start service " + record.Type.FullName);
			service.OnCreate();
		}

		static bool Current(Record record)
		{
			lock (sync) {
				Record r;
				return running.TryGetValue(record.Type, out r) && r == record;
			}
		}

		internal static bool Stop(Intent intent)
		{
			Type type = Components.Resolve(intent, typeof(Service));
			return type != null && Stop(type, -1);
		}

		internal static void StopSelf(Service service, int startId)
		{
			Stop(service.GetType(), startId);
		}

		static bool Stop(Type type, int startId)
		{
			Record record;
			lock (sync) {
				if (!running.TryGetValue(type, out record))
					return false;
				if (startId >= 0 && startId != record.LastStartId)
					return false;
				running.Remove(type);
			}
			Device.Post(() => {
				if (record.Instance == null)
					return;
				Device.Log('I', "ActivityManager", "Stop service " + type.FullName);
				record.Instance.OnDestroy();
			});
			return true;
		}

		/// <summary>Services go with the app's process, without their OnDestroy.</summary>
		internal static void Forget()
		{
			List<Record> gone;
			lock (sync) {
				gone = running.Values.ToList();
				running.Clear();
			}
			foreach (var record in gone)
				record.Instance?.ProcessDied();
		}
	}

	/// <summary>Runs a started service's work off the UI thread, then stops that start.</summary>
	internal static class ServiceWorker
	{
		internal static void Run(Service service, int startId, Action work)
		{
			var thread = new Thread(() => {
				try {
					work();
				}
				catch (Exception e) {
					Device.CrashOnWorker(e);
					return;
				}
				service.StopSelf(startId);
			});
			thread.IsBackground = true;
			thread.Name = service.GetType().Name;
			thread.Start();
		}
	}

	/// <summary>Broadcasts to the app's receivers: each named or matching receiver gets OnReceive on the UI thread.</summary>
	public static partial class Broadcasts
	{
		internal static void Send(Intent intent)
		{
			Type type = Components.Resolve(intent, typeof(BroadcastReceiver));
			if (type == null) {
				Device.Log('I', "BroadcastQueue", "No receiver of the app for " + intent);
				return;
			}
			Device.Post(() => {
				var receiver = (BroadcastReceiver)Activator.CreateInstance(type, true);
				receiver.OnReceive(Device.App, intent);
			});
		}
	}

	public static partial class Device
	{
		/// <summary>An exception no one caught on a worker thread of the app's: the app dies, as on a phone.</summary>
		internal static void CrashOnWorker(Exception e)
		{
			Log('E', "AndroidRuntime", "FATAL EXCEPTION: " + Thread.CurrentThread.Name + "\n" + e);
			lock (sync)
				crashes.Add(e);
			KillApp();
		}
	}
}
