using CytaRix.Serialization;
using System.Drawing;
using System.Globalization;
using System.Linq;

namespace CytaRix.GIS.Geometry
{
    /// <summary>
    /// Class for description of a coordinate
    /// </summary>
    public class Point : Geometry
    {
        /// <summary>
        /// Gets and sets the coordinate on the X axis
        /// </summary>
        public double EW { get; set; }
        /// <summary>
        /// Gets and sets the coordinate on the Y axiz
        /// </summary>
        public double NS { get; set; }
        /// <summary>
        /// Gets and sets the height of the point if any
        /// </summary>
        public double? Altitude { get; set; }
        /// <summary>
        /// Gets and sets the header ID of the point
        /// </summary>
        public int HeadId { get; set; }
        /// <summary>
        /// Gets and sets the coordinate system of the point
        /// </summary>
        public RefsysType CoordSys { get; set; }
        /// <summary>
        /// Gets and sets the zone of the point
        /// </summary>
        public string Zone { get; set; }
        /// <summary>
        /// Gets and sets the color of the point
        /// </summary>
        public Color Color { get; set; }
        /// <summary>
        /// Create new point instance
        /// </summary>
        public Point()
        {

        }
        /// <summary>
        /// Create new point instance from EW and NS
        /// </summary>
        /// <param name="ew">East-west coordinate</param>
        /// <param name="ns">North-south coordinate</param>
        public Point(double ew, double ns): this()
        {
            this.EW = ew;
            this.NS = ns;
        }

        /// <summary>
        /// Create new point instance from GIS.Coordinate
        /// </summary>
        /// <param name="coord">Coordinate</param>
        public Point(Coordinate coord): this(coord.EW, coord.NS)
        {
            this.Altitude = coord.Z;
            this.CoordSys = coord.Refsys;
            this.Zone = coord.Zone;
        }
        /// <summary>
        /// Serialize this instance to archive
        /// </summary>
        /// <param name="archive">The archive to store data in</param>
        public override void Serialize(ArchiveMFC archive)
        {
            // The field order here must match Deserialize exactly, because the archive has no
            // field tags or version.
            archive.SerializeDouble(EW);
            archive.SerializeDouble(NS);

            archive.SerializeInt((int)CoordSys);

            archive.SerializeInt(HeadId);
            archive.SerializeString(Zone);

            // A presence flag comes before each optional field, so the reader knows whether a
            // value follows.
            archive.SerializeBoolean(Altitude.HasValue);
            if (Altitude.HasValue)
                archive.SerializeDouble(Altitude.Value);

            archive.SerializeBoolean(!Color.IsEmpty);
            if (!Color.IsEmpty)
                archive.SerializeInt(Color.ToArgb());
        }
        /// <summary>
        /// Deserialize data in archive to this instance
        /// </summary>
        /// <param name="archive">The archive that holds the data</param>
        public override void Deserialize(ArchiveMFC archive)
        {
            EW = archive.DeserializeDouble();
            NS = archive.DeserializeDouble();

            CoordSys = (RefsysType)archive.DeserializeInt();

            HeadId = archive.DeserializeInt();
            Zone = archive.DeserializeString();
            if (archive.DeserializeBoolean())
                Altitude = archive.DeserializeDouble();
            else
                Altitude = null;
            if (archive.DeserializeBoolean())
                Color = Color.FromArgb(archive.DeserializeInt());
            else
                Color = Color.Empty;
        }
        /// <summary>
        /// Gets the NS maximum
        /// </summary>
        public override double NSMax
        {
            get
            {
                return this.NS;
            }
        }

        /// <summary>
        /// Gets the NS minimum
        /// </summary>
        public override double NSMin
        {
            get
            {
                return this.NS;
            }
        }

        /// <summary>
        /// Gets the EW maximum
        /// </summary>
        public override double EWMax
        {
            get
            {
                return this.EW;
            }
        }

        /// <summary>
        /// Gets the EW minimum
        /// </summary>
        public override double EWMin
        {
            get
            {
                return this.EW;
            }
        }

        /// <summary>
        /// Gets the geometry type
        /// </summary>
        public override Geometry.Type GeometryType
        {
            get
            {
                return Geometry.Type.Point;
            }
        }

        public override Coordinate GetClosestEndPoint(Coordinate coord, out double? distanceToCoordinate)
        {
            // The out distance and the result both come from GetCoordinate. CoordSys and Zone are
            // used as stored.
            distanceToCoordinate = this.GetCoordinate().DistanceFrom(coord);
            return this.GetFirstCoordinate();
        }

        public override Coordinate GetClosestPoint(Coordinate coord, out double? distanceToCoordinate)
        {
            distanceToCoordinate = this.GetCoordinate().DistanceFrom(coord);
            return this.GetFirstCoordinate();
        }
        /// <summary>
        /// Gets the first coordinate of the geometry
        /// </summary>
        /// <returns></returns>
        public override Coordinate GetFirstCoordinate()
        {
            return this.GetCoordinate();
        }
        /// <summary>
        /// Gets value for wether coordinate is within DistanceFromLine
        /// </summary>
        /// <param name="coord"></param>
        /// <param name="maxDistanceMeters"></param>
        /// <returns></returns>
        public override bool IsWithinDistance(Coordinate coord, int maxDistanceMeters)
        {
            return this.GetCoordinate().IsWithinDistance(coord, maxDistanceMeters);
        }
        /// <summary>
        /// Convert this instance to Coordinate
        /// </summary>
        /// <returns>Coordinate</returns>
        public Coordinate GetCoordinate()
        {
            // Note the argument order: NS comes before EW, the reverse of this class's own
            // constructor.
            return new Coordinate(this.NS, this.EW, this.CoordSys, this.Zone, this.Altitude);
        }

        public override string GetWKT()
        {
            return "POINT (" + this.EW.ToString("F7", CultureInfo.InvariantCulture) + " " + this.NS.ToString("F7", CultureInfo.InvariantCulture) + ")";
        }
    }
}
