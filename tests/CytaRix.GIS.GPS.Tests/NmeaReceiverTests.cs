/*
 * Runs NMEAGPSParser on a fixed GGA and RMC sentence and on copies edited to break one field. Then
 * runs TextParsingGPSReceiver, fed through a fake communicator or through queued text, and checks
 * the readings it raises, its connection and coverage state, its interval throttling and its
 * position timeout.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using Xunit;
using static CytaRix.GIS.GPS.Tests.Readings;

namespace CytaRix.GIS.GPS.Tests
{
	public class NmeaReceiverTests
	{
		/// <summary>
		/// Latitude and longitude are given as degrees and minutes: 4807.038 N gives 48 + 7.038/60
		/// = 48.1173, and 01131.000 E gives 11 + 31/60. The RMC copy uses S and W, which must come
		/// out negative.
		/// </summary>
		const string GGA = "$GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*47";
		const string RMC = "$GPRMC,123519,A,4807.038,S,01131.000,W,022.4,084.4,230394,003.1,W*6A";

		[Fact]
		public void ParsesGgaAndRmc()
		{
			var parser = new NMEAGPSParser();

			GPSReading gga = parser.Parse(GGA);
			AssertAt(48.1173, 11.0 + 31.0 / 60.0, gga);
			Assert.Equal(GPSReading.GPSFixQuality.GPSFix, gga.FixQuality);
			Assert.Equal(8, gga.NoOfSatellitesNullable);
			Assert.Equal(new TimeSpan(12, 35, 19), gga.TimeStampGMTNullable.Value.TimeOfDay);
			Assert.Null(gga.SpeedKmHNullable);

			GPSReading rmc = parser.Parse(RMC);
			AssertAt(-48.1173, -(11.0 + 31.0 / 60.0), rmc);
			Assert.Equal(GPSReading.GPSFixQuality.GPSFix, rmc.FixQuality);
			// RMC speed is in knots, so 22.4 × 1.852 = 41.4848 km/h. Its date 230394 gets the
			// two-digit year 94 placed in the current century.
			Assert.Equal(22.4 * 1.852, rmc.SpeedKmHNullable.Value, 9);
			Assert.Equal(84.4, rmc.HeadingNullable);
			Assert.Equal(new DateTime(DateTime.Now.Year / 100 * 100 + 94, 3, 23, 12, 35, 19), rmc.TimeStampGMTNullable);
		}

		[Fact]
		public void GgaTimeGoesOnTheUtcDateInAnyLocalZone()
		{
			string tz = Environment.GetEnvironmentVariable("TZ");
			// Etc zone names invert the sign. Etc/GMT+12 is UTC−12, which before noon UTC is still
			// the previous day. Etc/GMT-14 is UTC+14, which from noon UTC is already the next day.
			Environment.SetEnvironmentVariable("TZ", DateTime.UtcNow.Hour < 12 ? "Etc/GMT+12" : "Etc/GMT-14");   // local date differs from UTC date
			// TimeZoneInfo caches the local zone, so the cache is cleared here for the new TZ to
			// take effect. It is cleared again after TZ is restored, so later tests see the
			// machine's own zone.
			TimeZoneInfo.ClearCachedData();
			try {
				Assert.Equal(DateTime.UtcNow.Date, new NMEAGPSParser().Parse(GGA).TimeStampGMTNullable.Value.Date);
			} finally {
				Environment.SetEnvironmentVariable("TZ", tz);
				TimeZoneInfo.ClearCachedData();
			}
		}

		[Fact]
		public void RejectsSentencesItCannotUse()
		{
			var parser = new NMEAGPSParser();
			Assert.Null(parser.Parse("$GPGSV,2,1,08,01,40,083,46,02,17,308,41*75"));          // unknown type
			Assert.Null(new NMEAGPSParser(NMEAGPSParser.NMEAType.GPGGA).Parse(RMC));              // type not accepted
			Assert.Null(parser.Parse("$GPGGA,123519,4807.038,N,01131.000"));                     // too few fields
			Assert.Null(parser.Parse(GGA.Replace(",N,", ",X,")));                                 // bad hemisphere
			Assert.Null(parser.Parse(GGA.Replace("4807.038", "9107.038")));                       // latitude out of range
			Assert.Null(parser.Parse(GGA.Replace(",08,", ",,")));                                 // no satellite count
			Assert.Null(parser.Parse(RMC.Replace("230394", "233394")));                           // no such month
			// An RMC with status V is still parsed, as a NoFix reading, and GGA fix quality 2
			// gives DGPSFix.
			Assert.Equal(GPSReading.GPSFixQuality.NoFix, parser.Parse(RMC.Replace(",A,", ",V,")).FixQuality);
			Assert.Equal(GPSReading.GPSFixQuality.DGPSFix, parser.Parse(GGA.Replace(",1,08,", ",2,08,")).FixQuality);
		}

		/// <summary>
		/// Records the listener and the open state so the test can push sentences and connection
		/// changes as if they came from a device. SendData always fails.
		/// </summary>
		class Communicator : IGPSCommunicator
		{
			public IGPSCommunicatorListener Listener;
			public bool Opened;
			public void SetListener(IGPSCommunicatorListener listener) { Listener = listener; }
			public bool Open() { Opened = true; return true; }
			public void Close() { Opened = false; }
			public bool SendData(string strData) { return false; }
		}

		[Fact]
		public void TextStreamReceiverTurnsSentencesIntoReadings()
		{
			var communicator = new Communicator();
			// The first parser accepts only GPRMC sentences and the second any type it knows. The
			// GSV sentence gives no reading, so two readings are expected: the GGA one with its
			// satellite count first, then the RMC one.
			var receiver = new TextParsingGPSReceiver(communicator, new NMEAGPSParser(NMEAGPSParser.NMEAType.GPRMC), new NMEAGPSParser());
			var received = new BlockingCollection<GPSReading>();
			receiver.GPSDataReceived += (r, g) => received.Add(g);

			receiver.Open();
			Assert.True(communicator.Opened);
			Assert.True(receiver.IsConnected);
			communicator.Listener.GPSCommunicator_DataReceived("$GPGSV,2,1,08,01,40,083,46,02,17,308,41*75");
			communicator.Listener.GPSCommunicator_DataReceived(GGA);
			communicator.Listener.GPSCommunicator_DataReceived(RMC);

			var readings = Next(received, 2);
			Assert.Equal(8, readings[0].NoOfSatellitesNullable);
			Assert.Equal(84.4, readings[1].HeadingNullable);
			Assert.True(receiver.IsWorking);
			Assert.Equal(84.4, receiver.CurrentReading.HeadingNullable);

			communicator.Listener.GPSCommunicator_GPSConnectionStateChanged(false);
			Assert.False(receiver.IsConnected);
			Assert.False(receiver.IsWorking);
			receiver.Close();
			Assert.False(communicator.Opened);
		}

		[Fact]
		public void DgpsReadingIsKeptAsLatestValid()
		{
			// No communicator is given, so text is fed in through EnqueueExternalData. A DGPS fix
			// must count as valid just as a plain GPS fix does.
			var receiver = new TextParsingGPSReceiver(null, new NMEAGPSParser());
			receiver.EnqueueExternalData(GGA.Replace(",1,08,", ",2,08,"));
			Take(receiver, 1);
			Assert.Equal(GPSReading.GPSFixQuality.DGPSFix, receiver.LatestValidReading.FixQuality);
		}

		[Fact]
		public void MinPositionIntervalSendsFirstAtOnceAndOnlyTheNewestOfTheWindow()
		{
			var receiver = new TextParsingGPSReceiver(null, new NMEAGPSParser());
			receiver.MinPositionInterval = 500;
			int unfiltered = 0;
			receiver.GPSDataReceivedUnfiltered += (r, g) => Interlocked.Increment(ref unfiltered);
			var received = new BlockingCollection<GPSReading>();
			var watch = new Stopwatch();
			// Starting a Stopwatch that is already running does nothing, so it measures from the
			// first delivery onward.
			receiver.GPSDataReceived += (r, g) => { received.Add(g); watch.Start(); };
			receiver.EnqueueExternalData(GGA);
			receiver.EnqueueExternalData(GGA.Replace(",08,", ",09,"));
			receiver.EnqueueExternalData(GGA.Replace(",08,", ",10,"));

			receiver.Open();
			var readings = Next(received, 2);
			long windowMs = watch.ElapsedMilliseconds;
			// The 9-satellite reading, superseded within the 500 ms window, must never be
			// delivered. The second delivery carries 10 and no third arrives within 800 ms, yet
			// the unfiltered event saw all three.
			Assert.False(received.TryTake(out _, 800));
			receiver.Close();

			Assert.Equal(8, readings[0].NoOfSatellitesNullable);
			Assert.Equal(10, readings[1].NoOfSatellitesNullable);
			Assert.InRange(windowMs, 400, 5000);
			Assert.Equal(3, unfiltered);
		}

		[Fact]
		public void CoverageEndsWhenNoReadingComesWithinTheTimeout()
		{
			var receiver = new TextParsingGPSReceiver(null, new NMEAGPSParser());
			receiver.PositionTimeoutMilliseconds = 300;
			var states = new BlockingCollection<bool>();
			// With a 300 ms timeout, the expected states are: not working on connect, working when
			// the reading arrives, and not working again once no further reading has come. The
			// receiver stays connected throughout.
			receiver.GPSStateChanged += r => states.Add(r.IsWorking);
			receiver.Open();
			receiver.EnqueueExternalData(GGA);

			bool working;
			Assert.True(states.TryTake(out working, 5000));   // connected, no coverage yet
			Assert.False(working);
			Assert.True(states.TryTake(out working, 5000));   // reading arrived
			Assert.True(working);
			var watch = Stopwatch.StartNew();
			Assert.True(states.TryTake(out working, 5000));   // timeout
			Assert.False(working);
			Assert.InRange(watch.ElapsedMilliseconds, 200, 5000);
			Assert.True(receiver.IsConnected);
			receiver.Close();
		}
	}
}
