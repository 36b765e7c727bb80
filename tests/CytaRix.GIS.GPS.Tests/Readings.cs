/*
 * Builds WGS84 readings and turns a receiver's event-driven output into an ordered list for
 * assertions. Readings raised by the receiver go into a blocking queue. Each one is taken with a
 * five-second wait, so a stalled receiver fails the test instead of hanging it. Positions are
 * compared to nine decimals.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using CytaRix.GIS;
using Xunit;

namespace CytaRix.GIS.GPS.Tests
{
	static class Readings
	{
		public static GPSReading At(double ns, double ew, double? heading = null, double? speed = null, DateTime? time = null, GPSReading.GPSFixQuality fix = GPSReading.GPSFixQuality.GPSFix, float? accuracy = null)
		{
			return new GPSReading(new Coordinate(ns, ew, RefsysType.WGS84), fix, time, heading, speed, null, accuracy);
		}

		/// <summary>Opens the receiver, takes the first count readings it sends, and closes it.</summary>
		public static List<GPSReading> Take(GPSReceiver receiver, int count)
		{
			// The handler may run on another thread, so a thread-safe blocking queue passes
			// readings to the test.
			var received = new BlockingCollection<GPSReading>();
			receiver.GPSDataReceived += (r, g) => received.Add(g);
			receiver.Open();
			try {
				return Next(received, count);
			} finally {
				// Closing in finally stops the receiver even when a reading times out and the
				// assertion throws.
				receiver.Close();
			}
		}

		public static List<GPSReading> Next(BlockingCollection<GPSReading> received, int count)
		{
			var list = new List<GPSReading>();
			for (int i = 0; i < count; i++) {
				GPSReading g;
				Assert.True(received.TryTake(out g, 5000), "reading " + i + " did not come");
				list.Add(g);
			}
			return list;
		}

		public static void AssertAt(double ns, double ew, GPSReading g)
		{
			Assert.Equal(ns, g.Coordinate.NS, 9);
			Assert.Equal(ew, g.Coordinate.EW, 9);
		}
	}
}
