/*
 * Models an ordered run of points with an optional color. Bounds are minima and maxima over the
 * points, or 0 when there are none. IsWithinDistance tests each pair of neighbouring points as a
 * line in lat/long, GetClosestEndPoint looks only at the first and last point, and GetClosestPoint
 * looks at every vertex, all through the Point methods. Serialize writes version 2 with a point
 * count, the points and a packed color, and Deserialize reads versions 1 and up.
 */
using CytaRix.Serialization;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;

namespace CytaRix.GIS.Geometry
{
    /// <summary>
    /// Class for List of coordinates FRom To
    /// </summary>
    public class LineString : Geometry
    {
        /// <summary>
        /// Gets and sets the list of points in the linestring
        /// </summary>
        public Point[] Points { get; set; }
        /// <summary>
        /// Gets and sets the color of the linestring
        /// </summary>
        public Color Color { get; set; }
        /// <summary>
        /// Serialize this instance to archive
        /// </summary>
        /// <param name="archive">The archive to store data in</param>
        public override void Serialize(ArchiveMFC archive)
        {
            // Layout: short version, int point count, each point, then the packed color.
            archive.SerializeShort(2); //Version
            archive.SerializeInt(Points.Length);
            foreach (var point in Points)
            {
                point.Serialize(archive);
            }
            // Packs the color as blue in bits 16–23, green in 8–15 and red in 0–7, dropping alpha;
            // -1 marks no color. R 0x10, G 0x20, B 0x30 gives 0x302010 (3153936).
            archive.SerializeInt(!Color.IsEmpty ? Color.B << 16 | Color.G << 8 | Color.R : -1);
        }
        /// <summary>
        /// Deserialize data in archive to this instance
        /// </summary>
        /// <param name="archive">The archive that holds the data</param>
        public override void Deserialize(ArchiveMFC archive)
        {
            // Version 1 archives hold only the points, because the color field exists from version
            // 2; for version 1, Color keeps its current value.
            var version = archive.DeserializeShort();
            if (version >= 1)
            {
                int pointsCount = archive.DeserializeInt();
                // A negative count cannot be valid and stops the read.
                if (pointsCount < 0)
                    throw new InvalidDataException("Invalid point count in archive");
                var points = new List<Point>();
                for (int i = 0; i < pointsCount; i++)
                {
                    // Checked before each point, so a count larger than the data ends in
                    // EndOfStreamException.
                    if (!archive.HasMoreData)
                        throw new EndOfStreamException();
                    points.Add(archive.Deserialize<Point>());
                }
                Points = points.ToArray();
            }
            if (version >= 2)
            {
                int value = archive.DeserializeInt();
                // Reverses the packing of Serialize with alpha set to 255: 3153936 gives R 0x10, G
                // 0x20, B 0x30.
                if (value >= 0)
                    Color = Color.FromArgb(255, value & 0xFF, value >> 8 & 0xFF, value >> 16 & 0xFF);
                else
                    Color = Color.Empty;
            }
        }
        /// <summary>
        /// Gets the NS maximum
        /// </summary>
        public override double NSMax
        {
            get
            {
                // Null or empty Points report 0.
                if (Points == null || Points.Length == 0)
                    return 0;
                return Points.Max(p => p.NS);
            }
        }

        /// <summary>
        /// Gets the NS minimum
        /// </summary>
        public override double NSMin
        {
            get
            {
                if (Points == null || Points.Length == 0)
                    return 0;
                return Points.Min(p => p.NS);
            }
        }

        /// <summary>
        /// Gets the EW maximum
        /// </summary>
        public override double EWMax
        {
            get
            {
                if (Points == null || Points.Length == 0)
                    return 0;
                return Points.Max(p => p.EW);
            }
        }

        /// <summary>
        /// Gets the EW minimum
        /// </summary>
        public override double EWMin
        {
            get
            {
                if (Points == null || Points.Length == 0)
                    return 0;
                return Points.Min(p => p.EW);
            }
        }
        /// <summary>
        /// Gets the geometry type
        /// </summary>
        public override Geometry.Type GeometryType
        {
            get
            {
                return Geometry.Type.LineString;
            }
        }
        /// <summary>
        /// Returns true if the coordinate is within the linestring
        /// </summary>
        /// <param name="coord"></param>
        /// <param name="maxDistanceMeters"></param>
        /// <returns></returns>
        public override bool IsWithinDistance(Coordinate coord, int maxDistanceMeters)
        {
            // An empty line returns false and a single point falls back to Point.IsWithinDistance.
            // Otherwise the result is true as soon as any segment is within maxDistanceMeters.
            if (Points == null || Points.Length == 0)
                return false;
            if (Points.Length > 1)
            {
                for (int i = 0; i < Points.Length - 1; i++)
                {
                    // Segment ends are always built as REFSYS_LATLONG, whatever CoordSys the
                    // points carry; NS is passed before EW.
                    var coord0 = new Coordinate(Points[i].NS, Points[i].EW, RefsysType.REFSYS_LATLONG);
                    var coord1 = new Coordinate(Points[i + 1].NS, Points[i + 1].EW, RefsysType.REFSYS_LATLONG);
                    // The out value from DistanceFromLine is not used.
                    double dummy;
                    if (coord.DistanceFromLine(coord0, coord1, out dummy) <= maxDistanceMeters)
                    {
                        return true;
                    }
                }
                return false;
            }
            else
            {
                return Points[0].IsWithinDistance(coord, maxDistanceMeters);
            }
        }
        /// <summary>
        /// Gets the first coordinate of the geometry
        /// </summary>
        /// <returns></returns>
        public override Coordinate GetFirstCoordinate()
        {
            if (Points == null || Points.Length == 0)
                return null;
            return Points[0].GetFirstCoordinate();
        }
        /// <summary>
        /// Gets the closest coordinate of any of the end points on a linestring
        /// </summary>
        /// <param name="coord"></param>
        /// <returns></returns>
        public override Coordinate GetClosestEndPoint(Coordinate coord, out double? distanceToCoordinate)
        {
            // Only the two ends are compared; interior points never win.
            if (Points == null || Points.Length == 0)
            {
                distanceToCoordinate = null;
                return null;
            }
            if (Points.Length > 1)
            {
                double? distance0, distance1;
                Coordinate p0 = Points[0].GetClosestEndPoint(coord, out distance0);
                Coordinate p1 = Points[Points.Length - 1].GetClosestEndPoint(coord, out distance1);
                if (distance0.HasValue && distance1.HasValue)
                {
                    // On equal distances the first point wins, since the > test fails.
                    if (distance0 > distance1)
                    {
                        distanceToCoordinate = distance1;
                        return p1;
                    }
                    else
                    {
                        distanceToCoordinate = distance0;
                        return p0;
                    }
                }
                else if (distance0.HasValue)
                {
                    distanceToCoordinate = distance0;
                    return p0;
                }
                else if (distance1.HasValue)
                {
                    distanceToCoordinate = distance1;
                    return p1;
                }
                else
                {
                    distanceToCoordinate = null;
                    return null;
                }
            }
            else
            {
                return Points[0].GetClosestEndPoint(coord, out distanceToCoordinate);
            }
        }
        /// <summary>
        /// Finds the nearest vertex only, not the nearest point on a segment. While no distance is
        /// held, a vertex's answer is taken as is; after that, a null distance compares false with
        /// &lt; and never replaces, and ties keep the earlier vertex. Null or empty Points give
        /// null with a null distance.
        /// </summary>
        public override Coordinate GetClosestPoint(Coordinate coord, out double? distanceToCoordinate)
        {
            Coordinate returnCoordinate = null;
            distanceToCoordinate = null;
            if (Points == null)
                return null;
            foreach (var point in Points)
            {
                double? distance;
                Coordinate coordinate = point.GetClosestPoint(coord, out distance);
                if (distanceToCoordinate.HasValue)
                {
                    if (distance < distanceToCoordinate)
                    {
                        returnCoordinate = coordinate;
                        distanceToCoordinate = distance;
                    }
                }
                else
                {
                    returnCoordinate = coordinate;
                    distanceToCoordinate = distance;
                }
            }
            return returnCoordinate;
        }
        /// <summary>
        /// Gets the WKT representation of the geometry
        /// </summary>
        /// <returns></returns>
        public override string GetWKT()
        {
            // A line needs at least two points, so shorter lines give null.
            if (Points == null || Points.Length < 2)
                return null;

            var result = string.Empty;
            foreach (var point in Points)
            {
                // EW comes first as x, then NS, each with seven decimals and a dot: EW 12.5, NS
                // 55.25 gives 12.5000000 55.2500000.
                var wktPoint = point.EW.ToString("F7", CultureInfo.InvariantCulture) + " " + point.NS.ToString("F7", CultureInfo.InvariantCulture);
                // Only the first point finds the result empty, since each formatted point is
                // non-empty.
                if (string.IsNullOrEmpty(result))
                    result = wktPoint;
                else
                    result += ", " + wktPoint;
            }
            return "LINESTRING (" + result + ")";
        }
    }
}
