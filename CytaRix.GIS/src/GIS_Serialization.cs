/*
 * Converts Coordinate values to and from shapes made only of properties, for serialization.
 * CoordinateSerializable copies one coordinate's four values. CoordinateCollectionSerializable
 * stores a sequence as parallel NS and EW arrays with one shared Refsys and Valid flag. Each
 * GetCoordinate(s) method rebuilds Coordinate objects from the stored values.
 */
using CytaRix.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CytaRix.GIS
{
    public class CoordinateSerializable
    {
        public double NS { get; set; }
        public double EW { get; set; }
        public RefsysType Refsys { get; set; }
        public bool Valid { get; set; }

        public CoordinateSerializable() { }
        public CoordinateSerializable(Coordinate coordinate)
        {
            NS = coordinate.NS;
            EW = coordinate.EW;
            Refsys = coordinate.Refsys;
            Valid = coordinate.Valid;
        }

        public Coordinate GetCoordinate()
        {
            return new Coordinate(NS, EW, Refsys, Valid);
        }
    }

    public class CoordinateCollectionSerializable : JSONSerializableBase
    {
        public double[] NS { get; set; }
        public double[] EW { get; set; }
        public RefsysType Refsys { get; set; }
        public bool Valid { get; set; }

        public CoordinateCollectionSerializable() { }
        public CoordinateCollectionSerializable(IEnumerable<Coordinate> coordinates)
        {
            NS = coordinates.Select(c => c.NS).ToArray();
            EW = coordinates.Select(c => c.EW).ToArray();
            // Refsys and Valid come from the first coordinate only; an empty sequence gives
            // REFSYS_NONE and false.
            Refsys = coordinates.FirstOrDefault()?.Refsys ?? RefsysType.REFSYS_NONE;
            Valid = coordinates.FirstOrDefault()?.Valid ?? false;
        }

        public IEnumerable<Coordinate> GetCoordinates()
        {
            var list = new List<Coordinate>();
            // The count is taken from NS, so EW must hold at least as many entries.
            for(var i = 0; i < NS.Count(); i++)
            {
                list.Add(new Coordinate(NS[i], EW[i], Refsys, Valid));
            }
            return list;
        }
    }
}
