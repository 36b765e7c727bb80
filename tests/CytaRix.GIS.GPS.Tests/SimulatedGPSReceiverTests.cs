/*
 * Checks the routes the simulated receiver plays: a straight line cut into equal steps, a circle,
 * a point list and a GPX track. After its last point, each route is played again from the start. A
 * receiver that is closed and reopened starts from the beginning. Each test collects a fixed
 * number of readings through the shared helpers and compares positions to nine decimals.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using CytaRix.GIS;
using Xunit;
using static CytaRix.GIS.GPS.Tests.Readings;

namespace CytaRix.GIS.GPS.Tests
{
	public class SimulatedGPSReceiverTests
	{
		static Coordinate C(double ns, double ew) { return new Coordinate(ns, ew, RefsysType.WGS84); }

		[Fact]
		public void LineGoesFromStartToEndInStepsThenStartsOver()
		{
			// Four steps from 59.0,18.0 to 59.004,18.008 give five points, each 0.001 north and
			// 0.002 east of the last; the sixth reading is back at the start.
			var g = Take(new SimulatedGPSReceiver(C(59.0, 18.0), C(59.004, 18.008), 4, 0.01), 6);
			for (int i = 0; i <= 4; i++)
				AssertAt(59.0 + 0.001 * i, 18.0 + 0.002 * i, g[i]);
			AssertAt(59.0, 18.0, g[5]);
			// The first reading carries no speed; from the second on the speed is positive.
			Assert.Null(g[0].SpeedKmHNullable);
			Assert.True(g[1].SpeedKmHNullable > 0);
			Assert.Equal(GPSReading.GPSFixQuality.GPSFix, g[1].FixQuality);
		}

		[Fact]
		public void CircleGoesRoundTheCentre()
		{
			// With radius 0.01 degrees and four steps, the points lie north, east, south and west
			// of the centre, then repeat.
			var g = Take(new SimulatedGPSReceiver(C(59.0, 18.0), 0.01, 4, 0.01), 5);
			AssertAt(59.01, 18.0, g[0]);
			AssertAt(59.0, 18.01, g[1]);
			AssertAt(58.99, 18.0, g[2]);
			AssertAt(59.0, 17.99, g[3]);
			AssertAt(59.01, 18.0, g[4]);
		}

		[Fact]
		public void PointListIsPlayedInOrder()
		{
			var g = Take(new SimulatedGPSReceiver(new List<Coordinate> { C(59.0, 18.0), C(59.1, 18.1), C(59.2, 18.0) }, 0.01), 4);
			AssertAt(59.0, 18.0, g[0]);
			AssertAt(59.1, 18.1, g[1]);
			AssertAt(59.2, 18.0, g[2]);
			AssertAt(59.0, 18.0, g[3]);
		}

		[Fact]
		public void GpxFileWithTwoSegmentsIsPlayedPointByPoint()
		{
			var xml = new StringBuilder("<?xml version=\"1.0\"?><gpx version=\"1.1\" creator=\"test\" xmlns=\"http://www.topografix.com/GPX/1/1\"><trk><name>t</name>");
			for (int s = 0; s < 2; s++) {
				xml.Append("<trkseg>");
				for (int p = 0; p < 5; p++)
					xml.AppendFormat("<trkpt lat=\"{0}.{1}\" lon=\"18.{1}\"><ele>5</ele></trkpt>", 59 + s, p);
				xml.Append("</trkseg>");
			}
			xml.Append("</trk></gpx>");
			string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(dir);
			gpxType gpx;
			try {
				string file = Path.Combine(dir, "track.gpx");
				File.WriteAllText(file, xml.ToString());
				using (var stream = File.OpenRead(file))
					gpx = (gpxType)new XmlSerializer(typeof(gpxType)).Deserialize(stream);
			} finally {
				Directory.Delete(dir, true);
			}

			var g = Take(new SimulatedGPSReceiver(gpx, 0.01), 11);
			for (int i = 0; i < 10; i++)
				AssertAt(59 + i / 5 + 0.1 * (i % 5), 18.0 + 0.1 * (i % 5), g[i]);
			AssertAt(59.0, 18.0, g[10]);
		}

		[Fact]
		public void CloseStopsTheSimulationSoReopeningStartsOneFresh()
		{
			var receiver = new SimulatedGPSReceiver(C(59.0, 18.0), C(59.1, 18.0), 100, 0.1);
			var received = new BlockingCollection<GPSReading>();
			receiver.GPSDataReceived += (r, g) => received.Add(g);
			receiver.Open();
			Next(received, 1);
			receiver.Close();
			receiver.Open();
			// The three readings after reopening begin at 59.0 again, so the simulation does not
			// resume where it stopped.
			var again = Next(received, 3);
			receiver.Close();
			for (int i = 0; i < 3; i++)
				AssertAt(59.0 + 0.001 * i, 18.0, again[i]);
		}
	}
}
