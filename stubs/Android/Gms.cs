// Stand-in for Google Play services' client parts (Android.Gms.Common availability check, Android.Gms.Tasks).
// Play services are present on the device unless its setting "gms.status" names a ConnectionResult code.
using System;
using Android.Content;

namespace Android.Gms.Common
{
	public partial class ConnectionResult : Java.Lang.Object
	{
		public const int Success = 0;
		public const int ServiceMissing = 1;
		public const int ServiceVersionUpdateRequired = 2;
		public const int ServiceDisabled = 3;
		public const int ServiceInvalid = 9;
	}

	public partial class GoogleApiAvailability : Java.Lang.Object
	{
		static readonly GoogleApiAvailability instance = new GoogleApiAvailability();

		public static GoogleApiAvailability Instance { get { return instance; } }

		/// <summary>
		/// The context is ignored. The answer is the device setting gms.status (0 when unset), and
		/// a non-numeric value gives ServiceInvalid, whereas Play services checks the device
		/// itself.
		/// </summary>
		public virtual int IsGooglePlayServicesAvailable(Context context)
		{
			int status;
			return int.TryParse(StandIn.Device.Setting("gms.status", "0"), out status) ? status : ConnectionResult.ServiceInvalid;
		}

		/// <summary>Missing, outdated and disabled services can be put right by the user; an invalid one cannot.</summary>
		public bool IsUserResolvableError(int errorCode)
		{
			return errorCode == ConnectionResult.ServiceMissing || errorCode == ConnectionResult.ServiceVersionUpdateRequired || errorCode == ConnectionResult.ServiceDisabled;
		}

		public string GetErrorString(int errorCode)
		{
			switch (errorCode) {
				case ConnectionResult.Success: return "SUCCESS";
				case ConnectionResult.ServiceMissing: return "SERVICE_MISSING";
				case ConnectionResult.ServiceVersionUpdateRequired: return "SERVICE_VERSION_UPDATE_REQUIRED";
				case ConnectionResult.ServiceDisabled: return "SERVICE_DISABLED";
				case ConnectionResult.ServiceInvalid: return "SERVICE_INVALID";
				default: return "UNKNOWN_ERROR_CODE(" + errorCode + ")";
			}
		}
	}
}

namespace Android.Gms.Tasks
{
	public partial interface IOnSuccessListener
	{
		void OnSuccess(Java.Lang.Object result);
	}

	/// <summary>A task whose result comes from a worker; success listeners run on the UI thread once it is there.</summary>
	public abstract partial class Task : Java.Lang.Object
	{
		public abstract Task AddOnSuccessListener(IOnSuccessListener listener);
	}

	internal sealed class WorkerTask : Task
	{
		readonly object sync = new object();
		readonly System.Collections.Generic.List<IOnSuccessListener> listeners = new System.Collections.Generic.List<IOnSuccessListener>();
		bool done;
		bool succeeded;
		Java.Lang.Object result;

		internal WorkerTask(Func<Java.Lang.Object> work)
		{
			var thread = new System.Threading.Thread(() => {
				Java.Lang.Object value = null;
				bool ok;
				try {
					value = work();
					ok = true;
				}
				catch (Exception ex) {
					// A failure is only logged. Unlike a Play services Task, this one does not
					// keep the exception for later reading.
					StandIn.Device.Log('I', "Tasks", "task failed: " + ex.Message);
					ok = false;
				}
				IOnSuccessListener[] waiting;
				lock (sync) {
					done = true;
					succeeded = ok;
					result = value;
					waiting = listeners.ToArray();
					listeners.Clear();
				}
				if (ok) {
					foreach (var listener in waiting)
						StandIn.Device.Post(() => listener.OnSuccess(value));
				}
			});
			thread.IsBackground = true;
			thread.Name = "Tasks worker";
			thread.Start();
		}

		public override Task AddOnSuccessListener(IOnSuccessListener listener)
		{
			lock (sync) {
				if (!done) {
					listeners.Add(listener);
					return this;
				}
			}
			if (succeeded) {
				var value = result;
				StandIn.Device.Post(() => listener.OnSuccess(value));
			}
			return this;
		}
	}
}
