/*
 * Runs on the device that OnDevice starts. The first test feeds location fixes and changes the
 * permission and provider state, watching AndroidGPSReceiver's open and connected flags and the
 * readings it raises. The second test writes device log lines and reads them back through
 * LogCatHandler, filtered by time and level.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Locations;
using CytaRix.GIS.GPS;
using CytaRix.Logging;
using StandIn;
using Xunit;

namespace FenreTor.Apps.PlatformHandler.Tests
{
    public class DeviceReceiverAndLogcatTests : OnDevice
    {
        [Fact]
        public void AndroidReceiverPassesTheDevicesFixes()
        {
            var receiver = new AndroidGPSReceiver(Application.Context, true);
            var readings = new List<GPSReading>();
            receiver.GPSDataReceived += (r, reading) => readings.Add(reading);
            // Without the location permission the receiver cannot open.
            receiver.Open();
            Assert.False(receiver.IsOpen);

            // The permission is granted through a device setting. The network fix is fed before
            // the second Open.
            Device.SetSetting("permission.android.permission.ACCESS_FINE_LOCATION", "granted");
            Device.FeedLocation(LocationManager.NetworkProvider, 59.0, 18.0, accuracy: 300);
            receiver.Open();
            Assert.True(receiver.IsOpen && receiver.IsConnected);
            // The fix fed before Open is passed on once Open succeeds, as the single network-based
            // reading.
            Assert.Equal(GPSReading.GPSFixQuality.NetworkBased, Assert.Single(readings).FixQuality);

            Device.FeedLocation(LocationManager.GpsProvider, 59.3, 18.1, accuracy: 10, speed: 10, bearing: 90);
            Device.FeedLocation(LocationManager.GpsProvider, 59.4, 18.2, accuracy: 500);
            Device.FeedLocation(LocationManager.NetworkProvider, 59.5, 18.3, accuracy: 50);
            // WaitIdle lets the device deliver the fed fixes before they are counted.
            Device.WaitIdle();
            // Only the accurate GPS fix passes: too coarse fixes are dropped, network fixes wait
            // while GPS works.
            Assert.Equal(2, readings.Count);
            Assert.Equal(GPSReading.GPSFixQuality.GPSFix, readings[1].FixQuality);
            // A speed of 10 m/s is reported as 36 km/h (10 × 3.6), and the bearing of 90 becomes
            // the heading.
            Assert.Equal(36, readings[1].SpeedKmH, 3);
            Assert.Equal(90, readings[1].Heading, 3);

            // Turning the GPS provider off disconnects the receiver, while it stays open until
            // Close.
            Device.SetLocationProviderEnabled(LocationManager.GpsProvider, false);
            Device.WaitIdle();
            Assert.False(receiver.IsConnected);
            receiver.Close();
            Assert.False(receiver.IsOpen);
        }

        [Fact]
        public void LogcatReaderReadsTheDeviceLogSinceATime()
        {
            Device.Log('I', "Before", "old line");
            // The sleep puts the old line clearly before `since`, so the time filter can be seen
            // to drop it.
            System.Threading.Thread.Sleep(20);
            DateTime since = DateTime.Now;
            Device.Log('I', "Session", "logged in");
            Device.Log('E', "Session", "server not reached");

            string warnings = LogCatHandler.ReadLogcat(since, LogCatHandler.LogLevel.Warning);
            Assert.Contains("E Session : server not reached", warnings);
            Assert.DoesNotContain("logged in", warnings);
            Assert.DoesNotContain("old line", LogCatHandler.ReadLogcat(since, LogCatHandler.LogLevel.Verbose));
            // A level outside the enum gives null instead of log text.
            Assert.Null(LogCatHandler.ReadLogcat(since, (LogCatHandler.LogLevel)99));
        }
    }
}
