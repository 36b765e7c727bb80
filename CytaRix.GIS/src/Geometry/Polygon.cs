/*
 * Models a closed ring of points with an optional color. The point-list constructor closes the
 * ring by appending a copy of the first point, and most queries first require at least three
 * points. Distance checks treat each pair of neighbouring points as a two-point LineString. A
 * coordinate inside the ring, as decided by IsInside through the Area class, counts as distance
 * zero or as within range. Serialization writes version 1 with a point count, the points and a
 * color packed as in LineString.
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
    /// Class for a closed area of coordinates
    /// </summary>
    public class Polygon : Geometry
    {
        /// <summary>
        /// Leaves Points null; GeometryCollection.Deserialize creates polygons this way before
        /// reading them.
        /// </summary>
        public Polygon()
        {

        }

        public Polygon(IEnumerable<Point> points)
        {
            // Copies the input once, so the caller's sequence is enumerated once and not changed.
            List<Point> pointList = points.ToList();
            if (pointList.Count < 3)
            {
                throw new ArgumentException("Not enough points to construct a polygon");
            }
            Point firstPoint = pointList.First();
            Point lastPoint = pointList.Last();
            // Exact comparison; on a mismatch the closing copy gets only EW and NS, not altitude,
            // zone, system or color. Four square corners become five points.
            if (firstPoint.EW != lastPoint.EW || firstPoint.NS != lastPoint.NS)
            {
                pointList.Add(new Point() { EW = firstPoint.EW, NS = firstPoint.NS });
            }
            Points = pointList.ToArray();
        }
        /// <summary>
        /// Gets and sets the list of points in the polygon
        /// </summary>
        public Point[] Points { get; set; }
        /// <summary>
        /// Gets and sets the color of the polygon
        /// </summary>
        public Color Color { get; set; }
        public override Geometry.Type GeometryType
        {
            get
            {
                return Type.Polygon;
            }
        }
        /// <summary>
        /// Gets the NS maximum
        /// </summary>
        public override double NSMax
        {
            get
            {
                // Fewer than three points report 0 for every bound.
                if (!IsValidPolygon) return 0;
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
                if (!IsValidPolygon) return 0;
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
                if (!IsValidPolygon) return 0;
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
                if (!IsValidPolygon) return 0; 
                return Points.Min(p => p.EW);
            }
        }

        /// <summary>
        /// Each edge's closest end is one of its two vertices, so the result is the nearest vertex.
        /// Only a strictly smaller distance replaces the held one, so ties keep the earlier edge.
        /// </summary>
        public override Coordinate GetClosestEndPoint(Coordinate coord, out double? distanceToCoordinate)
        {
            
            if (!IsValidPolygon)
            {
                distanceToCoordinate = null;
                return null;
            }

            Coordinate point = null;
            distanceToCoordinate = null;
            // Count - 1 edges cover the whole ring only when the last point repeats the first, as
            // the constructor ensures; a ring set through Points without that repeat skips the
            // closing edge.
            for (int i = 0; i < Points.Count() - 1; i++)
            {
                LineString lineString = new LineString();
                lineString.Points = new Point[2] { Points[i], Points[i + 1] };
                double? distance;
                Coordinate p = lineString.GetClosestEndPoint(coord, out distance);
                if (distance.HasValue)
                {
                    if (!distanceToCoordinate.HasValue || distance.Value < distanceToCoordinate.Value)
                    {
                        point = p;
                        distanceToCoordinate = distance;
                    }
                }
            }

            // A coordinate inside the ring reports distance 0 while still returning the nearest
            // vertex.
            if (IsInside(coord))
            {
                distanceToCoordinate = 0;
            }

            return point;
        }

        /// <summary>
        /// Finds the nearest vertex only, chosen as in LineString.GetClosestPoint; the closing
        /// point repeats the first, so it does not change the result.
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

        public override Coordinate GetFirstCoordinate()
        {
            if (Points == null || Points.Length == 0)
                return null;
            return Points[0].GetFirstCoordinate();
        }

        public override bool IsWithinDistance(Coordinate coord, int maxDistanceMeters)
        {
            if (!IsValidPolygon) return false;
            // Being inside counts as within any distance, so the edges are only checked for
            // coordinates outside.
            if (IsInside(coord) == true) return true;

            for (int i = 0; i < Points.Count() - 1; i++)
            {
                LineString lineString = new LineString();
                lineString.Points = new Point[2] { Points[i], Points[i + 1] };
                // Each edge is measured through LineString.IsWithinDistance, which treats its ends
                // as lat/long.
                if (lineString.IsWithinDistance(coord, maxDistanceMeters))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Serialize this instance to archive
        /// </summary>
        /// <param name="archive">The archive to store data in</param>
        public override void Serialize(ArchiveMFC archive)
        {
            // Version 1 layout: short version, int point count, each point, then the packed color,
            // which is always written.
            archive.SerializeShort(1); //Version
            archive.SerializeInt(Points.Length);
            foreach (var point in Points)
            {
                point.Serialize(archive);
            }
            archive.SerializeInt(!Color.IsEmpty ? Color.B << 16 | Color.G << 8 | Color.R : -1);
        }
        /// <summary>
        /// Deserialize data in archive to this instance
        /// </summary>
        /// <param name="archive">The archive that holds the data</param>
        public override void Deserialize(ArchiveMFC archive)
        {
            var version = archive.DeserializeShort();
            // Versions 1 and up read the points and then the color; unlike LineString, version 1
            // already carries the color.
            if (version >= 1)
            {
                int pointsCount = archive.DeserializeInt();
                if (pointsCount < 0)
                    throw new InvalidDataException("Invalid point count in archive");
                var points = new List<Point>();
                for (int i = 0; i < pointsCount; i++)
                {
                    // A count larger than the data ends in EndOfStreamException.
                    if (!archive.HasMoreData)
                        throw new EndOfStreamException();
                    points.Add(archive.Deserialize<Point>());
                }
                Points = points.ToArray();
                int value = archive.DeserializeInt();
                if (value >= 0)
                    Color = Color.FromArgb(255, value & 0xFF, value >> 8 & 0xFF, value >> 16 & 0xFF);
                else
                    Color = Color.Empty;
            }
        }
        /// <summary>
        /// Gets true if this polygon is a valid polygon
        /// </summary>
        private bool IsValidPolygon
        {
            get
            {
                // The closing point is counted too, so three points pass even when the last does
                // not repeat the first.
                if (Points == null || Points.Count() < 3) return false; //Need at least three points to have an area

                return true;
            }
        }
        /// <summary>
        /// Gets true if the coordinate is inside the polygon area
        /// </summary>
        /// <param name="coordinate"></param>
        /// <returns></returns>
        public bool IsInside(Coordinate coordinate)
        {
            if (!IsValidPolygon) return false;
            // Each vertex goes into an Area in order, EW as x and NS as y, and the coordinate is
            // tested the same way.
            var area = new Area();
            foreach (var point in Points)
            {
                area.AddPoint(point.EW, point.NS);
            }
            var inside = area.Inside(new Point2D(coordinate.EW, coordinate.NS));
            return inside;
        }

        public override string GetWKT()
        {
            // Invalid rings give null.
            if (!IsValidPolygon)
                return null;

            var result = string.Empty;
            foreach (var point in Points)
            {
                var wktPoint = point.EW.ToString("F7", CultureInfo.InvariantCulture) + " " + point.NS.ToString("F7", CultureInfo.InvariantCulture);
                if (string.IsNullOrEmpty(result))
                    result = wktPoint;
                else
                    result += ", " + wktPoint;
            }
            // One ring in double parentheses; because Points normally repeats the first point, the
            // ring closes as WKT expects.
            return "POLYGON ((" + result + "))";
        }
    }
}
