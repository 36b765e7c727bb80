/*
 * Groups any number of geometries into one geometry. Its bounds are the minimum or maximum over
 * all children, and the distance queries ask each child in turn and keep the nearest answer.
 * Serialize writes version 2: the count, then a type tag and the child for each entry. Deserialize
 * reads either that layout or the older version 1, which has no count and runs until the archive
 * has no more data. GetBoundingBox and GetWKT build new output from the children without changing
 * them.
 */
using CytaRix.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CytaRix.GIS.Geometry
{
    /// <summary>
    /// Class for list of geometries
    /// </summary>
    public class GeometryCollection : Geometry
    {
        /// <summary>
        /// Starts empty; the Geometries setter replaces it with a new list.
        /// </summary>
        private List<Geometry> geometries = new List<Geometry>();
        /// <summary>
        /// Gets or sets the array of geometries
        /// </summary>
        public IEnumerable<Geometry> Geometries
        {
            get
            {
                // Hands out the internal list itself, not a copy.
                return geometries;
            }
            set
            {
                // Copies the given sequence, so later changes to the source do not reach this
                // collection; a null value makes the List constructor throw ArgumentNullException.
                geometries = new List<Geometry>(value);
            }
        }
        /// <summary>
        /// Gets a boolean value indicating whether this collection contains any elements
        /// </summary>
        public bool HasGeometries
        {
            get
            {
                // With a null list the comparison is null > 0, which is false.
                return geometries?.Count > 0;
            }
        }
        public void Add(Geometry geometry)
        {
            geometries.Add(geometry);
        }
        /// <summary>
        /// Serialize geometry collection to archive
        /// </summary>
        /// <param name="archive">The archive that holds the data</param>
        public override void Serialize(ArchiveMFC archive)
        {
            archive.SerializeShort(2); //Version
            // The count lets the version-2 reader loop a fixed number of times instead of reading
            // to the end of the archive.
            archive.SerializeInt(geometries.Count);
            foreach (var geometry in geometries)
            {
                // The type tag tells Deserialize which concrete class to create before reading the
                // child.
                archive.SerializeInt((int)geometry.GeometryType);
                archive.Serialize(geometry);
            }
        }

        /// <summary>
        /// Deserialize data from archive to this istance
        /// </summary>
        /// <param name="archive"></param>
        public override void Deserialize(ArchiveMFC archive)
        {
            var version = archive.DeserializeShort();
            // Version 1 has no count, so it reads entries until the archive has no more data,
            // consuming everything after this point. Only Point and LineString entries are kept.
            if (version == 1)
            {
                // This local list hides the field; the field is replaced only by the setter call
                // below.
                List<Geometry> geometries = new List<Geometry>();
                while (archive.HasMoreData)
                {
                    var type = (Geometry.Type)archive.DeserializeInt();
                    switch (type)
                    {
                        case Type.Point:
                            var point = new Point();
                            point.Deserialize(archive);
                            geometries.Add(point);
                            break;
                        case Type.LineString:
                            var linestring = new LineString();
                            linestring.Deserialize(archive);
                            geometries.Add(linestring);
                            break;
                        case Type.Collection:
                            break;
                        case Type.Polygon:
                            break;
                    }
                }
                this.Geometries = geometries.ToArray();
            }
            // Version 2 reads the stored count and also rebuilds nested collections and polygons,
            // recursing through this method for nesting. Any other version leaves the current
            // children unchanged.
            if (version == 2)
            {
                List<Geometry> geometries = new List<Geometry>();
                var count = archive.DeserializeInt();
                for (int i = 0; i < count; i++)
                {
                    var type = (Geometry.Type)archive.DeserializeInt();
                    switch (type)
                    {
                        case Type.Point:
                            var point = new Point();
                            point.Deserialize(archive);
                            geometries.Add(point);
                            break;
                        case Type.LineString:
                            var linestring = new LineString();
                            linestring.Deserialize(archive);
                            geometries.Add(linestring);
                            break;
                        case Type.Collection:
                            GeometryCollection geometryCollection = new GeometryCollection();
                            geometryCollection.Deserialize(archive);
                            geometries.Add(geometryCollection);
                            break;
                        case Type.Polygon:
                            Polygon polygon = new Polygon();
                            polygon.Deserialize(archive);
                            geometries.Add(polygon);
                            break;
                    }
                }
                this.Geometries = geometries.ToArray();
            }
        }
        /// <summary>
        /// Gets the NS maximum of the coordinates
        /// </summary>
        public override double NSMax
        {
            get
            {
                // An empty collection reports 0 for every bound.
                if (geometries == null || geometries.Count == 0)
                    return 0;
                // Each child's bound is computed the same way, so nested collections resolve
                // recursively; a child without points reports 0 and still takes part.
                return geometries.Max(g => g.NSMax);
            }
        }
        /// <summary>
        /// Gets the NS minimum of the coordinates
        /// </summary>
        public override double NSMin
        {
            get
            {
                if (geometries == null || geometries.Count == 0)
                    return 0;
                return geometries.Min(g => g.NSMin);
            }
        }
        /// <summary>
        /// Gets the EW maximum of the coordinates
        /// </summary>
        public override double EWMax
        {
            get
            {
                if (geometries == null || geometries.Count == 0)
                    return 0;
                return geometries.Max(g => g.EWMax);
            }
        }
        /// <summary>
        /// Gets the EW minimum of the coordinates
        /// </summary>
        public override double EWMin
        {
            get
            {
                if (geometries == null || geometries.Count == 0)
                    return 0;
                return geometries.Min(g => g.EWMin);
            }
        }
        /// <summary>
        /// Gets the geometry type
        /// </summary>
        public override Geometry.Type GeometryType
        {
            get
            {
                return Geometry.Type.Collection;
            }
        }

        public override bool IsWithinDistance(Coordinate coord, int maxDistanceMeters)
        {
            if (geometries == null)
                return false;
            return geometries.Any(g => g.IsWithinDistance(coord, maxDistanceMeters));
        }

        /// <summary>
        /// Gets the first coordinate of the first geometry in the collection
        /// </summary>
        /// <returns></returns>
        public override Coordinate GetFirstCoordinate()
        {
            if (geometries == null || geometries.Count == 0)
                return null;
            return geometries[0].GetFirstCoordinate();
        }

        /// <summary>
        /// While no distance is held, each child's answer is taken as is. After that, a child
        /// replaces the best only when its coordinate and distance are non-null and strictly
        /// smaller. Distances 5, null, 3 end with 3; an empty collection returns null with a null
        /// distance.
        /// </summary>
        public override Coordinate GetClosestEndPoint(Coordinate coord, out double? distanceToCoordinate)
        {
            distanceToCoordinate = null;
            Coordinate point = null;
            double? returnDistance = 0;
            foreach (var geometry in Geometries)
            {
                var coordinate = geometry.GetClosestEndPoint(coord, out returnDistance);
                if (distanceToCoordinate.HasValue)
                {
                    if (coordinate != null && returnDistance.HasValue && distanceToCoordinate > returnDistance)
                    {
                        distanceToCoordinate = returnDistance;
                        point = coordinate;
                    }
                }
                else
                {
                    distanceToCoordinate = returnDistance;
                    point = coordinate;
                }
            }
            return point;
        }

        /// <summary>
        /// Same selection as GetClosestEndPoint but on each child's closest point. A null distance
        /// compares false with &lt;, so it never replaces a held distance, and ties keep the
        /// earlier child.
        /// </summary>
        public override Coordinate GetClosestPoint(Coordinate coord, out double? distanceToCoordinate)
        {
            Coordinate returnCoordinate = null;
            distanceToCoordinate = null;
            if (Geometries == null)
                return null;
            foreach (var geometry in Geometries)
            {
                double? distance;
                Coordinate coordinate = geometry.GetClosestPoint(coord, out distance);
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

        public GeometryCollection GetBoundingBox()
        {
            // Each extreme is taken over both bounds of every child; Min and Max need at least one
            // child and throw InvalidOperationException on an empty list.
            var minX = geometries.Min(e => new List<double>() { e.EWMax, e.EWMin }.Min());
            var maxX = geometries.Max(e => new List<double>() { e.EWMax, e.EWMin }.Max());
            var minY = geometries.Min(e => new List<double>() { e.NSMax, e.NSMin }.Min());
            var maxY = geometries.Max(e => new List<double>() { e.NSMax, e.NSMin }.Max());
            // Returns four corner points, starting top right and going clockwise when NS grows
            // upward; the top edge uses this collection's NSMax.
            return new GeometryCollection()
            {
                Geometries = new List<Geometry>  //Must be drawn backwards, dont ask me why
                {
                    new Point() { EW = maxX, NS = NSMax },
                    new Point() { EW = maxX, NS = minY },
                    new Point() { EW = minX, NS = minY },
                    new Point() { EW = minX, NS = NSMax },
                }
            };
        }

        /// <summary>
        /// Joins the children's WKT with bare commas: a point and a line give GEOMETRYCOLLECTION
        /// (POINT (...),LINESTRING (...)).
        /// </summary>
        public override string GetWKT()
        {
            int count = 0;
            StringBuilder sb = new StringBuilder();
            sb.Append("GEOMETRYCOLLECTION (");
            foreach (var geometry in Geometries)
            {
                // The counter only decides whether a separator goes before the child.
                if (count == 0)
                    sb.Append(geometry.GetWKT());
                else
                    sb.Append("," + geometry.GetWKT());
                count++;
            }
            sb.Append(")");
            return sb.ToString();
        }
    }
}
