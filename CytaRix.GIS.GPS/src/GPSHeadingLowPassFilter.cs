namespace CytaRix.GIS.GPS
{
	/// <summary>
	/// Low pass filter heading adjustment.
	/// Changes heading negligible when not moving.
	/// If no position update within a threshold, use last stable heading.
	/// </summary>
	public class GPSHeadingLowPassFilter : IGPSReadingModifier
	{
		/// <summary>
		/// The unadjusted latest set heading. Used for reset when change in position exceeds threshold.
		/// </summary>
		private double? LastUnadjustedHeading { get; set; }

		/// <summary>
		/// The latest unadjusted position. Used to evaluate if movement has occurred
		/// </summary>
		private Coordinate LastUnadjustedCoordinate { get; set; }

		/// <summary>
		/// Gets or sets the speed threshold in km/h. 
		/// Below this threshold, the low pass filter is activated (no heading changes)
		/// </summary>
		/// <value>The speed.</value>
		public double? Speed { get; set; }

		/// <summary>
		/// The factor the accuracy is multiplied with to get the min. distance change.
		/// If two successive positions has smaller distance than this value, the last stable heading is kept.
		/// </summary>
		/// <value>The accuracy factor.</value>
		public double? AccuracyFactor { get; set; }

		/// <summary>
		/// Gets or sets the accuracy constant.
		/// The constant added to the AccuracyFactor * Accuracy (meter) to get a minimum movement range.
		/// If two successive positions has smaller distance than this value, the last stable heading is kept.
		/// </summary>
		/// <value>The constant.</value>
		public double? AccuracyConstant { get; set; }

		/// <summary>
		/// Modifies the passed in reading.
		/// </summary>
		/// <param name="gpsReading">The reading.</param>
		public GPSReading Modify(GPSReading gpsReading)
		{
			var retVal = gpsReading;

			// Reuses the stored heading only when there is a previous point, speed is below Speed
			// (or Speed is unset, or speed is missing, which counts as 0), and the move is under
			// factor times accuracy plus constant, e.g. 2 × 10 m + 5 m = 25 m. Unset factor,
			// accuracy or constant count as 0, so with none set the move must be under 0 m and the
			// heading is never held.
			if (LastUnadjustedCoordinate != null
				&& (!Speed.HasValue || gpsReading.SpeedKmHNullable.GetValueOrDefault() < Speed.Value)
				&& LastUnadjustedCoordinate.SimpleDistanceTo(gpsReading.Coordinate) < (AccuracyFactor.GetValueOrDefault() * gpsReading.AccuracyMetersNullable.GetValueOrDefault() + AccuracyConstant.GetValueOrDefault()))
			{
				// Copies every field except heading. The stored point is not updated, so slow
				// drift keeps adding up against the last point that was accepted.
				retVal = new GPSReading(gpsReading.Coordinate, gpsReading.FixQuality, gpsReading.TimeStampGMTNullable, LastUnadjustedHeading, gpsReading.SpeedKmHNullable, gpsReading.NoOfSatellitesNullable, gpsReading.AccuracyMetersNullable);
			}
			else
			{
				LastUnadjustedHeading = gpsReading.HeadingNullable;
				LastUnadjustedCoordinate = gpsReading.Coordinate;
			}

			return retVal;
		}
	}
}
