using CytaRix.Serialization;
using System;

namespace CytaRix.GIS.Geometry
{
    /// <summary>
    /// Parentclass for LineString and Point
    /// </summary>
    public abstract class Geometry : IArchiveMFCSerializable
    {
        /// <summary>
        /// Gets the NS maximum
        /// </summary>
        abstract public double NSMax { get; }
        /// <summary>
        /// Gets the NS minimum
        /// </summary>
        abstract public double NSMin { get; }
        /// <summary>
        /// Gets the EW maximum
        /// </summary>
        abstract public double EWMax { get; }
        /// <summary>
        /// Gets the EW minimum
        /// </summary>
        abstract public double EWMin { get; }
        /// <summary>
        /// Gets the geometry type
        /// </summary>
        abstract public Type GeometryType { get; }
        /// <summary>
        /// A enumeration of possible specific Geometry Types
        /// </summary>
        public enum Type
        {
            /// <summary>
            /// These numbers are written as type tags in collection archives, so they must stay
            /// fixed.
            /// </summary>
            Point = 1,
            LineString = 2,
            Polygon = 3,
            Collection = 4
        }

        public abstract bool IsWithinDistance(CytaRix.GIS.Coordinate coord, int maxDistanceMeters);

        public abstract Coordinate GetFirstCoordinate();

        public abstract Coordinate GetClosestEndPoint(Coordinate coord, out double? distanceToCoordinate);

        public abstract Coordinate GetClosestPoint(Coordinate coord, out double? distanceToCoordinate);
        /// <summary>
        /// Serialize this instance to archive
        /// </summary>
        /// <param name="archive">The archive to store data in</param>
        public abstract void Serialize(ArchiveMFC archive);
        /// <summary>
        /// Deserialize data in archive to this instance
        /// </summary>
        /// <param name="archive">The archive that holds the data</param>
        public abstract void Deserialize(ArchiveMFC archive);
        /// <summary>
        /// Gets true if the geometry has a NS, EW coordinate that matches the coordinate
        /// </summary>
        /// <param name="coordinate">The coordinate to match</param>
        /// <returns>True if match</returns>
        public bool HasWKTMatch(Coordinate coordinate)
        {
            // This is exact double equality: both EW and NS must equal one of their bounds.
            if ((Equals(coordinate.EW, EWMin) || Equals(coordinate.EW, EWMax)) && (Equals(coordinate.NS, NSMin) || Equals(coordinate.NS, NSMax)))
            {
                return true;
            }
            return false;
        }

        public abstract string GetWKT();
    }
}
