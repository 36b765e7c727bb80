/*
 * Checks, one threshold at a time, which readings PositionFilter passes on (non-null) and which it
 * drops (null), then checks that GPSHeadingLowPassFilter keeps the previous heading while the
 * vehicle is slow and near and takes the new one when fast or far.
 */
using System;
using CytaRix.GIS;
using Xunit;
using static CytaRix.GIS.GPS.Tests.Readings;

namespace CytaRix.GIS.GPS.Tests
{
	public class FilterTests
	{
		[Fact]
		public void PositionFilterPassesOnlyReadingsThatDifferEnough()
		{
			// Only the 50 m position limit and the 30 degree heading limit are set. 0.0001 degrees
			// of latitude is about 11 m, so the next two readings differ from the first by heading
			// alone.
			var f = new PositionFilter { AllowedPositionDiffMeters = 50, AllowedHeadingDiff = 30 };
			Assert.NotNull(f.FilterPosition(At(59.0, 18.0, 0), false));      // first after reset
			Assert.Null(f.FilterPosition(At(59.0001, 18.0, 350), false));    // ~11 m, 10 degrees across north
			Assert.NotNull(f.FilterPosition(At(59.0001, 18.0, 40), false));  // turned 40 degrees
			Assert.NotNull(f.FilterPosition(At(59.001, 18.0, 40), false));   // moved ~100 m
			// This reading has the same place and heading as the one just passed, so it is
			// dropped. Passing true as the second argument forces it through.
			Assert.Null(f.FilterPosition(At(59.001, 18.0, 40), false));
			Assert.NotNull(f.FilterPosition(At(59.001, 18.0, 40), true));    // forced
		}

		[Fact]
		public void PositionFilterTimeSpeedAndExtrapolationChecks()
		{
			var t0 = new DateTime(2024, 1, 1, 12, 0, 0);
			var time = new PositionFilter { AllowedTimeDiffSeconds = 10 };
			Assert.NotNull(time.FilterPosition(At(59, 18, time: t0), false));
			// A reading exactly 10 s after the passed one is dropped and one 11 s after passes, so
			// the difference must exceed the limit, not just reach it.
			Assert.Null(time.FilterPosition(At(59, 18, time: t0.AddSeconds(10)), false));
			Assert.NotNull(time.FilterPosition(At(59, 18, time: t0.AddSeconds(11)), false));

			var speed = new PositionFilter { AllowedSpeedDiffKmH = 10 };
			Assert.NotNull(speed.FilterPosition(At(59, 18, speed: 50), false));
			Assert.Null(speed.FilterPosition(At(59, 18, speed: 58), false));
			// 61 differs by 3 from the dropped 58 but by 11 from the passed 50. It passes, so the
			// comparison is against the last passed reading.
			Assert.NotNull(speed.FilterPosition(At(59, 18, speed: 61), false));

			// A line needs two passed readings. 0.001 degrees of longitude at latitude 59 is about
			// 111 km × cos 59° ≈ 57 m, well beyond the 20 m limit.
			var line = new PositionFilter { AllowedExtrapolatedPositionDiffMeters = 20 };
			Assert.NotNull(line.FilterPosition(At(59.0, 18.0), false));
			Assert.NotNull(line.FilterPosition(At(59.001, 18.0), false));    // no line yet
			Assert.Null(line.FilterPosition(At(59.002, 18.0), false));       // on the line, further on
			Assert.NotNull(line.FilterPosition(At(59.003, 18.001), false));  // ~57 m beside it
			// The 59.002 reading was dropped, so the reading before last is 59.001.
			Assert.Equal(59.003, line.LastOutputReading.Coordinate.NS);
			Assert.Equal(59.001, line.PreviousToLastOutputReading.Coordinate.NS);

			Assert.Throws<ArgumentException>(() => line.FilterPosition(
				new GPSReading(new Coordinate(6000000, 1500000, RefsysType.REFSYS_RT90), GPSReading.GPSFixQuality.GPSFix, null, null, null, null), false));
		}

		[Fact]
		public void HeadingLowPassKeepsHeadingWhileSlowAndClose()
		{
			var f = new GPSHeadingLowPassFilter { Speed = 10, AccuracyFactor = 2, AccuracyConstant = 5 };
			Assert.Equal(90, f.Modify(At(59.0, 18.0, 90, 20, accuracy: 10)).HeadingNullable);
			Assert.Equal(90, f.Modify(At(59.0001, 18.0, 200, 3, accuracy: 10)).HeadingNullable);   // ~11 m < 2*10+5
			Assert.Equal(200, f.Modify(At(59.0001, 18.0, 200, 30, accuracy: 10)).HeadingNullable); // fast
			Assert.Equal(270, f.Modify(At(59.0011, 18.0, 270, 3, accuracy: 10)).HeadingNullable);  // ~111 m away
		}
	}
}
