using System;

namespace CytaRix.GIS
{
    /// <summary>
    /// A position in a reference system. For lat/long systems (and REFSYS_NONE) NS and EW are
    /// decimal degrees; for the grid systems they are metres. Distances are always in metres.
    /// </summary>
    public class Coordinate
    {
        public Coordinate(double ns, double ew, RefsysType refsys) : this(ns, ew, refsys, null, null)
        {
        }

        public Coordinate(double ns, double ew, RefsysType refsys, string zone, double? z)
        {
            NS = ns;
            EW = ew;
            Refsys = refsys;
            Zone = zone;
            Z = z;
            Valid = true;
        }

        public Coordinate(double ns, double ew, RefsysType refsys, bool valid) : this(ns, ew, refsys, null, null)
        {
            Valid = valid;
        }

        public double NS { get; private set; }
        public double EW { get; private set; }
        public RefsysType Refsys { get; private set; }
        public bool Valid { get; private set; }
        public string Zone { get; private set; }
        public double? Z { get; private set; }

        private Point2D Point { get { return new Point2D(EW, NS); } }

        /// <summary>
        /// Grid systems (RT90, local grids, ETRS89 TM, SWEREF99) hold metres; the rest hold degrees.
        /// </summary>
        private bool IsGrid
        {
            get { return (Refsys >= RefsysType.REFSYS_RT90_75_GON_V && Refsys <= RefsysType.REFSYS_HUNG) || Refsys >= RefsysType.REFSYS_ETRS89_TM_32; }
        }

        /// <summary>
        /// Great-circle distance in metres (planar for grid systems).
        /// </summary>
        public double DistanceFrom(Coordinate coord)
        {
            if (IsGrid)
                return Point.DistanceTo(coord.Point);
            double lat1 = NS * Math.PI / 180.0;
            double lat2 = coord.NS * Math.PI / 180.0;
            double sinLat = Math.Sin((lat2 - lat1) / 2);
            double sinLon = Math.Sin((coord.EW - EW) * Math.PI / 180.0 / 2);
            double a = sinLat * sinLat + Math.Cos(lat1) * Math.Cos(lat2) * sinLon * sinLon;
            return 2 * Math.Asin(Math.Min(1.0, Math.Sqrt(a))) * Point2D.GetApproxMetersPerLatitude() * 180.0 / Math.PI;
        }

        public bool IsWithinDistance(Coordinate coord, int maxDistanceMeters)
        {
            return DistanceFrom(coord) <= maxDistanceMeters;
        }

        /// <summary>
        /// Distance in metres from this coordinate to the segment c0-c1; pos is 0 at c0 and 1 at c1.
        /// </summary>
        public double DistanceFromLine(Coordinate c0, Coordinate c1, out double pos)
        {
            if (IsGrid)
                return Math.Sqrt(Point.DistanceSquaredToLine(c0.Point, c1.Point, out pos));
            return Math.Sqrt(DistanceSquaredToLineLatLong(c0, c1, out pos, false, false));
        }

        /// <summary>
        /// Flat-earth distance in metres, good for short distances.
        /// </summary>
        public double SimpleDistanceTo(Coordinate coord)
        {
            return Math.Sqrt(SimpleDistanceToSquared(coord));
        }

        public double SimpleDistanceToSquared(Coordinate coord)
        {
            if (IsGrid)
                return Point.DistanceSquaredTo(coord.Point);
            return Point.DistanceSquaredToLatLong(coord.Point);
        }

        /// <summary>
        /// Square metres from this coordinate (lat/long) to the line c0-c1, see Point2D.DistanceSquaredToLineLatLong.
        /// </summary>
        public double DistanceSquaredToLineLatLong(Coordinate c0, Coordinate c1, out double t, bool bExtrapolateLineForwards, bool bExtrapolateLineBackwards)
        {
            return Point.DistanceSquaredToLineLatLong(c0.Point, c1.Point, out t, bExtrapolateLineForwards, bExtrapolateLineBackwards);
        }

        /// <summary>
        /// Compass bearing in degrees 0-360 (0 north, 90 east) of this coordinate as seen from coord.
        /// </summary>
        public double AngleTo(Coordinate coord)
        {
            double dx = EW - coord.EW;
            double dy = NS - coord.NS;
            if (!IsGrid)
                dx *= Math.Cos((NS + coord.NS) / 2 * Math.PI / 180.0);
            double angle = Math.Atan2(dx, dy) * 180.0 / Math.PI;
            if (angle < 0)
                angle += 360;
            return angle;
        }

        /// <summary>
        /// NMEA ddmm.mmmm to decimal degrees: 5730.5 gives 57.508333.
        /// </summary>
        public static double ConvertDegreesAndMinutesToDegrees(double degreesAndMinutes)
        {
            double degrees = Math.Truncate(degreesAndMinutes / 100);
            return degrees + (degreesAndMinutes - degrees * 100) / 60.0;
        }
    }
}
