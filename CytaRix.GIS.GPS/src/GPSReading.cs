/*
 * Holds one position fix: coordinate, fix quality, timestamp, heading, speed in km/h, satellite
 * count and accuracy, with each optional value kept nullable. Values are set only through the
 * constructors and exposed read-only, so a modifier such as a heading filter builds a new instance
 * instead of changing one. The Nullable accessors return null for missing data. The obsolete plain
 * accessors substitute 0 or DateTime.MinValue, and the Specified properties report whether a real
 * value exists.
 */
using System;
using CytaRix.Reflection;

namespace CytaRix.GIS.GPS
{
	public class GPSReading
	{
		[DumpAttribute]
		private DateTime? dtTimeStampGMT;

		[DumpObject]
		private Coordinate coordinate;

		[DumpAttribute]
		private double? dfHeading;

		[DumpAttribute]
		private double? dfSpeedKmH;

		[DumpAttribute]
		private int? iNoOfSatellites;

		[DumpAttribute]
		private readonly GPSFixQuality fixQuality;

		[DumpAttribute]
		private float? fAccuracyMeters;

		/// <summary>
		/// The Android receiver assigns GPSFix to fixes from the GPS provider and NetworkBased to
		/// all others.
		/// </summary>
		public enum GPSFixQuality
		{
			NoFix,
			GPSFix,
			DGPSFix,
			NetworkBased,
		}

		/// <summary>
		/// Shared instance with every value null, including its Coordinate.
		/// </summary>
		[DumpIgnore]
		public static readonly GPSReading Empty = new GPSReading(null, GPSFixQuality.NoFix, dtTimeStampGMT:null, dfHeading:null, dfSpeedKmH:null, iNoOfSatellites:null);

		public GPSReading(Coordinate coordinate, GPSFixQuality fixQuality, DateTime? dtTimeStampGMT, double? dfHeading, double? dfSpeedKmH, int? iNoOfSatellites, float? fAccuracyMeters)
		{
			this.dtTimeStampGMT = dtTimeStampGMT;
			this.coordinate = coordinate;
			this.dfHeading = dfHeading;
			this.dfSpeedKmH = dfSpeedKmH;
			this.iNoOfSatellites = iNoOfSatellites;
			this.fixQuality = fixQuality;
			this.fAccuracyMeters = fAccuracyMeters;
		}

		/// <summary>
		/// Leaves accuracy unspecified.
		/// </summary>
		public GPSReading(Coordinate coordinate, GPSFixQuality fixQuality, DateTime? dtTimeStampGMT, double? dfHeading, double? dfSpeedKmH, int? iNoOfSatellites) : this(coordinate, fixQuality, dtTimeStampGMT, dfHeading, dfSpeedKmH, iNoOfSatellites, null)
		{
			
		}

		/// <summary>
		/// Copies every field from another reading, including its read-only fix quality.
		/// </summary>
		public GPSReading(GPSReading gpsReading)
		{
			this.dtTimeStampGMT = gpsReading.dtTimeStampGMT;
			this.coordinate = gpsReading.coordinate;
			this.dfHeading = gpsReading.dfHeading;
			this.dfSpeedKmH = gpsReading.dfSpeedKmH;
			this.iNoOfSatellites = gpsReading.iNoOfSatellites;
			this.fixQuality = gpsReading.fixQuality;
			this.fAccuracyMeters = gpsReading.fAccuracyMeters;
		}

		[DumpIgnore]
		public DateTime? TimeStampGMTNullable => dtTimeStampGMT;

		[DumpIgnore]
		[Obsolete("Use TimeStampGMTNullable to avoid accidentally getting DateTime.MinValue")]
		public DateTime TimeStampGMT
		{
			get
			{
				if (TimeStampSpecified)
					return dtTimeStampGMT.Value;
				return DateTime.MinValue;
			}
		}

		[DumpIgnore]
		public bool TimeStampSpecified => dtTimeStampGMT.HasValue;

		[DumpIgnore]
		public Coordinate Coordinate => coordinate;

		[DumpIgnore]
		public double? HeadingNullable => dfHeading;

		[DumpIgnore]
		[Obsolete("Use HeadingNullable to avoid accidentally getting 0.0")]
		public double Heading
		{
			get
			{
				if (HeadingSpecified)
					return dfHeading.Value;
				return 0.0f;
			}
		}

		[DumpIgnore]
		public bool HeadingSpecified => dfHeading.HasValue;

		[DumpIgnore]
		public double? SpeedKmHNullable => dfSpeedKmH;

		[DumpIgnore]
		[Obsolete("Use SpeedKmHNullable to avoid accidentally getting 0.0")]
		public double SpeedKmH
		{
			get
			{
				if(dfSpeedKmH.HasValue)
					return dfSpeedKmH.Value;
				return 0.0f;
			}
		}

		[DumpIgnore]
		public bool SpeedSpecified => dfSpeedKmH.HasValue;

		[DumpIgnore]
		public int? NoOfSatellitesNullable => iNoOfSatellites;

		[DumpIgnore]
		[Obsolete("Use NoOfSatellitesNullable to avoid accidentally getting 0")]
		public int NoOfSatellites
		{
			get
			{
				if (NoOfSatellitesSpecified)
					return iNoOfSatellites.Value;
				return 0;
			}
		}

		[DumpIgnore]
		public bool NoOfSatellitesSpecified => iNoOfSatellites.HasValue;

		[DumpIgnore]
		public GPSFixQuality FixQuality => fixQuality;

		[DumpIgnore]
		public float? AccuracyMetersNullable => fAccuracyMeters;

		[DumpIgnore]
		[Obsolete("Use AccuracyMetersNullable to avoid accidentally getting 0f")]
		public float AccuracyMeters
		{
			get
			{
				if(AccuracyMetersSpecified) return fAccuracyMeters.Value;
				return 0;
			}
		}

		[DumpIgnore]
		public bool AccuracyMetersSpecified => fAccuracyMeters.HasValue;
	}
}
