// Stand-in for Google Play Core's in-app update API (Com.Google.Android.Play.Core.Appupdate, .Install.Model, .Tasks).
// The device's Play Store offers an update to the version code in device.settings play.update (none or 0: no update),
// or to the one a test's own call to StandIn.PlayStore.SetUpdateAvailable sets. An update flow started by the app waits
// for the device's user (StandIn.PlayStore.AnswerUpdateFlow), whose answer comes back to the activity's OnActivityResult.
using System;
using Android.App;
using Android.Content;

namespace Com.Google.Android.Play.Core.Install.Model
{
	public abstract partial class AppUpdateType : Java.Lang.Object
	{
		public const int Flexible = 0;
		public const int Immediate = 1;
	}

	public abstract partial class UpdateAvailability : Java.Lang.Object
	{
		public const int Unknown = 0;
		public const int UpdateNotAvailable = 1;
		public const int UpdateAvailable = 2;
		public const int DeveloperTriggeredUpdateInProgress = 3;
	}
}

namespace Com.Google.Android.Play.Core.Tasks
{
	public partial interface IOnSuccessListener
	{
		void OnSuccess(Java.Lang.Object p0);
	}

	/// <summary>A task that is already complete; success listeners are called on the UI thread.</summary>
	public abstract partial class Task : Java.Lang.Object
	{
		internal Java.Lang.Object Result;

		public virtual Task AddOnSuccessListener(IOnSuccessListener listener)
		{
			var result = Result;
			StandIn.Device.Post(() => listener.OnSuccess(result));
			return this;
		}
	}

	internal sealed class CompletedTask : Task
	{
		internal CompletedTask(Java.Lang.Object result) { Result = result; }
	}
}

namespace Com.Google.Android.Play.Core.Appupdate
{
	using Com.Google.Android.Play.Core.Install.Model;
	using Com.Google.Android.Play.Core.Tasks;

	public abstract partial class AppUpdateInfo : Java.Lang.Object
	{
		public abstract int UpdateAvailability();

		public bool IsUpdateTypeAllowed(int appUpdateType)
		{
			// The stand-in's Play Store allows both flexible and immediate updates of an available version.
			return UpdateAvailability() == Install.Model.UpdateAvailability.UpdateAvailable
				&& (appUpdateType == AppUpdateType.Flexible || appUpdateType == AppUpdateType.Immediate);
		}

		public abstract int AvailableVersionCode();
	}

	internal sealed class StandInAppUpdateInfo : AppUpdateInfo
	{
		readonly int availability;
		readonly int versionCode;

		internal StandInAppUpdateInfo(int availability, int versionCode)
		{
			this.availability = availability;
			this.versionCode = versionCode;
		}

		public override int UpdateAvailability() { return availability; }

		public override int AvailableVersionCode() { return versionCode; }
	}

	public partial interface IAppUpdateManager
	{
		Task AppUpdateInfo { get; }
		Task CompleteUpdate();
		bool StartUpdateFlowForResult(AppUpdateInfo appUpdateInfo, int appUpdateType, Activity activity, int requestCode);
	}

	public static partial class AppUpdateManagerFactory
	{
		public static IAppUpdateManager Create(Context context)
		{
			return new StandInAppUpdateManager();
		}
	}

	internal sealed class StandInAppUpdateManager : Java.Lang.Object, IAppUpdateManager
	{
		public Task AppUpdateInfo
		{
			get {
				int offered = StandIn.PlayStore.OfferedVersionCode;
				int availability = offered > StandIn.PlayStore.InstalledVersionCode ? UpdateAvailability.UpdateAvailable : UpdateAvailability.UpdateNotAvailable;
				return new CompletedTask(new StandInAppUpdateInfo(availability, offered));
			}
		}

		public bool StartUpdateFlowForResult(AppUpdateInfo appUpdateInfo, int appUpdateType, Activity activity, int requestCode)
		{
			if (!appUpdateInfo.IsUpdateTypeAllowed(appUpdateType))
				return false;
			StandIn.PlayStore.StartFlow(activity, requestCode, appUpdateInfo.AvailableVersionCode());
			return true;
		}

		public Task CompleteUpdate()
		{
			return new CompletedTask(null);
		}
	}
}

namespace StandIn
{
	using Com.Google.Android.Play.Core.Appupdate;

	/// <summary>The device's Play Store, as far as the in-app update API reaches it.</summary>
	public static partial class PlayStore
	{
		static readonly object sync = new object();
		static int offeredVersionCode;
		static int installedVersionCode = -1;
		static Activity flowActivity;
		static int flowRequestCode;
		static int flowVersionCode;

		/// <summary>Offers an update to the given version code (a test's own call), in place of device.settings play.update.</summary>
		public static void SetUpdateAvailable(int versionCode)
		{
			lock (sync)
				offeredVersionCode = versionCode;
		}

		internal static int OfferedVersionCode
		{
			get {
				int fromSettings;
				lock (sync)
					if (offeredVersionCode != 0)
						return offeredVersionCode;
				return int.TryParse(Device.Setting("play.update", "0"), out fromSettings) ? fromSettings : 0;
			}
		}

		/// <summary>The version code of the app as installed: the manifest's until the user accepts an update flow.</summary>
		internal static int InstalledVersionCode
		{
			get {
				lock (sync) {
					if (installedVersionCode < 0) {
						var context = Application.Context;
						installedVersionCode = context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionCode;
					}
					return installedVersionCode;
				}
			}
		}

		/// <summary>True while the Play Store's update screen is up, waiting for the device's user.</summary>
		public static bool UpdateFlowShowing { get { lock (sync) return flowActivity != null; } }

		internal static void StartFlow(Activity activity, int requestCode, int versionCode)
		{
			lock (sync) {
				flowActivity = activity;
				flowRequestCode = requestCode;
				flowVersionCode = versionCode;
			}
			Device.Log('I', "PlayStore", "update flow shown for version code " + versionCode);
		}

		/// <summary>
		/// The device's user answers the update screen: accepting installs the offered version (result Ok),
		/// declining leaves the app as it is (result Canceled).
		/// </summary>
		public static void AnswerUpdateFlow(bool accept)
		{
			Activity activity;
			int requestCode;
			lock (sync) {
				activity = flowActivity;
				requestCode = flowRequestCode;
				if (activity == null)
					throw new InvalidOperationException("No update flow is showing");
				flowActivity = null;
				if (accept)
					installedVersionCode = flowVersionCode;
			}
			Device.Log('I', "PlayStore", accept ? "update accepted" : "update declined");
			Device.Post(() => activity.PerformActivityResult(requestCode, accept ? Result.Ok : Result.Canceled, null));
			Device.WaitIdle();
		}

		internal static void Reset()
		{
			lock (sync) {
				offeredVersionCode = 0;
				installedVersionCode = -1;
				flowActivity = null;
			}
		}
	}
}
