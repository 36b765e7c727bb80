/*
 * Checks PlatformHandler against the device. It covers typed settings written by one handler and
 * read by another, the update intent, and paths and device info built from the device folder and
 * settings. It also covers network state, GPS receiver creation and closing the app. A setting
 * changed through Device.SetSetting shows up on the next handler call, as the asserts after each
 * change show.
 */
using System;
using System.IO;
using CytaRix.GIS.GPS;
using StandIn;
using Xunit;

namespace FenreTor.Apps.PlatformHandler.Tests
{
    public class PlatformTests : OnDevice
    {
        [Fact]
        public void SettingsAreStoredTyped()
        {
            // A leap day one second before midnight shows that the stored value keeps both the day
            // and the seconds.
            var when = new DateTime(2024, 2, 29, 23, 59, 58);
            Handler.SetStringConfig("driver", "Anna");
            Handler.SetIntConfig("group", 4);
            // 1L << 40 is 1,099,511,627,776, which is beyond the int range, so only a long can
            // hold it.
            Handler.SetLongConfig("vehicle", 1L << 40);
            Handler.SetDateTimeConfig("login", when);
            Handler.SetBoolConfig("quick", true);
            Handler.SetFloatConfig("volume", 0.5f);
            Handler.SetStringConfig("token", "t");
            // Storing null removes the value, so the read below returns its default.
            Handler.SetStringConfig("token", null);

            // A second handler reads the same file.
            var other = new PlatformHandler(Activity);
            Assert.Equal("Anna", other.GetStringConfig("driver", null));
            Assert.Equal(4, other.GetIntConfig("group", 0));
            Assert.Equal(1L << 40, other.GetLongConfig("vehicle", 0));
            Assert.Equal(when, other.GetDateTimeConfig("login", DateTime.MinValue));
            Assert.True(other.GetBoolConfig("quick", false));
            Assert.Equal(0.5f, other.GetFloatConfig("volume", 0));
            Assert.Equal("none", other.GetStringConfig("token", "none"));
            // A key of another type gives the default.
            Assert.Equal(-1, Handler.GetIntConfig("driver", -1));
        }

        [Fact]
        public void UpdateHandsTheApkToTheInstaller()
        {
            string apk = Path.Combine(Handler.GetDataDirectory(), "update.apk");
            File.WriteAllText(apk, "apk");
            Handler.RunUpdateProcedure(apk);
            Device.WaitIdle();

            // The installer is handed the APK through the provider URI, with flag 0x1 granting
            // read access to it. Afterwards the app has no activities left.
            Assert.Equal("Intent { act=android.intent.action.VIEW dat=content://" + Package + ".provider/files/update.apk typ=application/vnd.android.package-archive flg=0x1 }",
                Assert.Single(Device.OpenedIntents).ToString());
            Assert.Empty(Device.Activities);
        }

        [Fact]
        public void DeviceInfoAndPathsComeFromTheDevice()
        {
            Assert.Equal(Path.Combine(Folder, "data", Package, "files"), Handler.GetDataDirectory());
            Assert.Equal(Path.Combine(Folder, "sdcard", "Android", "data", Package, "files"), Handler.GetExternalDataDirectory());
            // The photo and download paths end in "/" plus the folder names given in OnDevice,
            // while the documents path uses Path.Combine.
            Assert.Equal(Path.Combine(Folder, "sdcard", "DCIM") + "/Photos", Handler.GetPhotoDirectory());
            Assert.Equal(Path.Combine(Folder, "sdcard", "Download") + "/App", Handler.GetDownloadsDirectory());
            Assert.Equal(Path.Combine(Folder, "sdcard", "Documents", "App"), Handler.GetDocumentsDirectory());
            Assert.Equal("Pixel 7", Handler.GetDeviceName());
            Assert.Equal("Android: 33", Handler.GetOSVersion());
            // The IMEI needs the phone-state permission; without it the answer is empty.
            Assert.Equal("", Handler.GetDeviceIMEI());
            Device.SetSetting("permission.android.permission.READ_PHONE_STATE", "granted");
            Assert.Equal("356938035643809", Handler.GetDeviceIMEI());
        }

        [Fact]
        public void NetworkStateIsReadFromTheDevice()
        {
            // A finalized handler detaches the newest handler's signal listener, so the earlier tests' handlers are
            // finalized before this test's own.
            GC.Collect();
            // WaitForPendingFinalizers blocks until those finalizers have run.
            GC.WaitForPendingFinalizers();
            var handler = new PlatformHandler(Activity);
            Device.SetSetting("wifi.rssi", "-65");
            // A Wi-Fi RSSI of -65 is rated Good (3).
            Assert.Equal("Connection Wi-Fi with Good (3) signal strength.", handler.GetConnectionTypeAndSignalStrength());
            Device.SetSetting("net.type", "cellular");
            Device.SetSetting("net.mobile", "lte");
            Device.SetSignal(2, true);
            Device.WaitIdle();
            Assert.Equal("Connection 4G with Decent (2) signal strength.", handler.GetConnectionTypeAndSignalStrength());
            Device.SetSetting("net.type", "none");
            // With no network, the strength is reported as Unknown.
            Assert.Equal("Connection No connection with Unknown signal strength.", handler.GetConnectionTypeAndSignalStrength());

            // The ping goes to this machine (ping.host); a host that does not resolve is a failed ping.
            Assert.True(handler.HasInternetConnection());
            Device.SetSetting("ping.host", "no-such-host.invalid");
            Assert.False(handler.HasInternetConnection());
        }

        [Fact]
        public void GpsReceiversAreCreated()
        {
            var native = Assert.IsType<AndroidGPSReceiver>(Handler.CreateGPSReceiver(true));
            Assert.True(native.UseNetworkLocations);
            // A receiver made by CreateGPSReceiver accepts fixes up to 50 meters.
            Assert.Equal(50, native.MaxAccuracyMeters);
            Assert.False(((AndroidGPSReceiver)Handler.CreateGPSReceiver(false)).UseNetworkLocations);
            // A GPX track with a single point is enough to get a simulated receiver.
            Assert.IsType<SimulatedGPSReceiver>(Handler.CreateGPSReceiverFromGPX(new gpxType { trk = new[] { new trkType { trkseg = new[] { new trksegType { trkpt = new[] { new wptType { lat = 59.3m, lon = 18.1m } } } } } } }));
        }

        [Fact]
        public void CloseApplicationEndsTheApp()
        {
            Handler.CloseApplication();
            // Closing the application finishes all of its activities.
            Assert.Empty(Device.Activities);
        }
    }
}
