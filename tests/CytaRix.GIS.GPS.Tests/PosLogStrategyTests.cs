using System;
using Xunit;
using static CytaRix.GIS.GPS.Tests.Readings;

namespace CytaRix.GIS.GPS.Tests
{
	public class PosLogStrategyTests
	{
		static readonly DateTime T0 = new DateTime(2024, 1, 1, 12, 0, 0, DateTimeKind.Utc);

		/// <summary>Offers the reading at T0 + seconds, logs it when the strategy says so, and returns the reason (null if not logged).</summary>
		static string Offer(PosLogStrategy s, GPSReading g, double seconds, double acc = 0)
		{
			string reason;
			if (!s.GPSReadingReceived(g, T0.AddSeconds(seconds), out reason, 0, 0, acc))
				return null;
			s.SetGPSReadingLogged(g, T0.AddSeconds(seconds));
			return reason;
		}

		[Fact]
		public void DebugLogsEveryInterval()
		{
			var s = new DebugPosLogStrategy(10);
			Assert.Equal("dT: 10 s", Offer(s, At(59, 18), 0));
			Assert.Null(Offer(s, At(59, 18), 10));
			Assert.Equal("dT: 10 s", Offer(s, At(59, 18), 11));
		}

		[Fact]
		public void TimeIntervalWidensWhenSlowOrWithoutFixAndAgainWhenStationary()
		{
			var s = new TimeIntervalPosLogStrategy(20, 60, 10, 30, 120);
			s.SetGPSReadingLogged(At(59, 18), T0);   // the clock starts at T0, not now
			Assert.Equal("dT: 10 s", Offer(s, At(59, 18, speed: 50), 11));
			Assert.Null(Offer(s, At(59, 18, speed: 50, fix: GPSReading.GPSFixQuality.NoFix), 31));
			Assert.Equal("dT: 30 s", Offer(s, At(59, 18, speed: 5), 42));
			Assert.Null(Offer(s, At(59, 18, speed: 5), 142));       // slow for more than 60 s since 11
			Assert.Equal("dT: 120 s", Offer(s, At(59, 18, speed: 5), 163));
		}

		[Fact]
		public void BluetexLikeLogsOnTurnStandstillDistanceAndForce()
		{
			var s = new BluetexLikePosLogStrategy(5, 30, 30, 100, 300);
			Assert.Null(Offer(s, At(59.0, 18.0, 0, 50), 0));
			Assert.Equal("dG: 40 °", Offer(s, At(59.0001, 18.0, 40, 50), 1));          // sharp turn
			Assert.Null(Offer(s, At(59.0002, 18.0, 65, 50), 2));
			Assert.Equal("dG: 50 °", Offer(s, At(59.0003, 18.0, 90, 50), 3));          // gradual turn, 1.5 x 30
			Assert.Null(Offer(s, At(59.0003, 18.0, 90, 2), 4));
			Assert.Null(Offer(s, At(59.0003, 18.0, 90, 50, fix: GPSReading.GPSFixQuality.NoFix), 20));
			Assert.Equal("dT: 31 s", Offer(s, At(59.0003, 18.0, 90, 2), 35));          // stationary
			Assert.Null(Offer(s, At(59.0008, 18.0, 90, 50), 36));                       // ~56 m
			Assert.StartsWith("dS: 111", Offer(s, At(59.0013, 18.0, 90, 50), 37));     // ~111 m in all
			Assert.Null(Offer(s, At(59.0013, 18.0, 90, 50), 337));
			Assert.Equal("dT(forced): 300 s", Offer(s, At(59.0013, 18.0, 90, 50), 338));
		}

		[Fact]
		public void AccelerometerLogsOnTurnStillnessAndMovingOff()
		{
			var s = new AccelerometerPosLogStrategy(5, 2, 0.5, 30, 30, 100);
			Assert.Null(Offer(s, At(59.0, 18.0, 0), 0, 9.8));                            // first sample
			Assert.Null(Offer(s, At(59.0001, 18.0, 0), 1, 11.8));                        // moving, ~11 m
			Assert.StartsWith("dG: 45", Offer(s, At(59.0002, 18.0, 45), 2, 11.8)); // turn
			Assert.Null(Offer(s, At(59.0002, 18.0, 45), 3, 11.8));                       // still
			Assert.StartsWith("dT: 37 s", Offer(s, At(59.0002, 18.0, 45), 40, 11.8));   // still too long
			Assert.Null(Offer(s, At(59.0002, 18.0, 45), 41, 11.8));
			Assert.StartsWith("Moving!", Offer(s, At(59.0003, 18.0, 45), 42, 9.8));     // moves off
			Assert.Null(Offer(s, At(59.0008, 18.0, 45), 43, 11.8));
			Assert.StartsWith("dS: 111", Offer(s, At(59.0013, 18.0, 45), 44, 9.8));    // distance
			Assert.Null(Offer(s, At(59.0014, 18.0, 45), 45, 10.8));                      // first change after a log is moving
			Assert.Null(Offer(s, At(59.0015, 18.0, 45), 46, 9.8));                       // so ~11 m more does not log
		}
	}
}
