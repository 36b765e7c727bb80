/*
 * Holds the base for the PlatformHandler tests. Each test instance starts a device in its own
 * temporary folder with fixed settings, launches TestActivity and builds a PlatformHandler on it.
 * Dispose resets the device and deletes the folder. Parallel runs are turned off because every
 * test uses the same static Device.
 */
using System;
using System.IO;
using Android.App;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using CytaRix.Logging;
using FenreTor.Apps.PlatformHandler;
using StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FenreTor.Apps.PlatformHandler.Tests
{
    /// <summary>The test app's only screen, hosting 007's dialogs.</summary>
    [Activity(MainLauncher = true)]
    public class TestActivity : AppCompatActivity
    {
    }

    /// <summary>Each test runs on a fresh device (its own folder) with the test app started.</summary>
    public abstract class OnDevice : IDisposable
    {
        protected const string Package = "com.fenretor.platformhandler.tests";
        /// <summary>
        /// A new GUID per instance gives each test, run on its own instance, its own folder.
        /// </summary>
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "device-" + Guid.NewGuid().ToString("N"));
        protected readonly FragmentActivity Activity;
        protected readonly PlatformHandler Handler;

        protected OnDevice()
        {
            Directory.CreateDirectory(Folder);
            // These are the settings the tests read back: the model, the SDK level, the IMEI and
            // the ping host, which is this machine.
            File.WriteAllLines(Path.Combine(Folder, "device.settings"), new[] { "build.model=Pixel 7", "build.sdk=33", "phone.imei=356938035643809", "ping.host=127.0.0.1" });
            Device.Start(Folder);
            Device.Launch(typeof(TestActivity).Assembly);
            Activity = (FragmentActivity)Device.TopActivity;
            // "App" and "Photos" become the names of the Downloads and DCIM subfolders.
            Handler = new PlatformHandler(Activity, "App", "Photos");
            // The null logger keeps the handler's logging out of the tests.
            Handler.SetLogger(NullLogger.Instance);
        }

        public void Dispose()
        {
            Device.Reset();
            Directory.Delete(Folder, true);
        }
    }
}
