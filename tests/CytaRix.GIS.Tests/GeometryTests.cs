/*
 * Exercises the geometry and coordinate layer: distances in metres for degree and grid
 * coordinates, and nearest-point search. It also covers point-in-polygon tests, line crossing,
 * well-known-text output, and a binary archive round trip with its version and error handling.
 * Geometries take east-west first and north-south second, while Coordinate takes north-south
 * first, so the literals swap order between the two.
 */
using System;
using Color = System.Drawing.Color;
using System.IO;
using System.Linq;
using CytaRix.GIS;
using CytaRix.GIS.Geometry;
using CytaRix.Serialization;
using Xunit;

public class GeometryTests
{
    const double M = 111317; // metres per degree of latitude

    /// <summary>
    /// Takes flat east-west, north-south pairs; an odd trailing value is dropped by the integer
    /// halving.
    /// </summary>
    static LineString Line(params double[] ewNs)
    {
        return new LineString { Points = Enumerable.Range(0, ewNs.Length / 2).Select(i => new Point(ewNs[2 * i], ewNs[2 * i + 1])).ToArray() };
    }

    [Fact]
    public void ProximityFindsCoordinatesNearALineAndTheClosestPoint()
    {
        var road = Line(12.0, 57.0, 12.01, 57.0);
        // The coordinate lies 50 metres north of the segment's midpoint, so a 60 m limit includes
        // it and 40 m does not.
        var nearMiddle = new Coordinate(57.0 + 50 / M, 12.005, RefsysType.WGS84);

        Assert.True(road.IsWithinDistance(nearMiddle, 60));
        Assert.False(road.IsWithinDistance(nearMiddle, 40));

        var collection = new GeometryCollection { Geometries = new Geometry[] { new Point(13.0, 58.0), road } };
        double? distance;
        // The query lies 0.001 degrees east of the line's end, so that end is closer than the
        // far-off point.
        var closest = collection.GetClosestPoint(new Coordinate(57.0, 12.011, RefsysType.WGS84), out distance);
        Assert.Equal(12.01, closest.EW);
        Assert.InRange(distance.Value, 59, 62); // 0.001 degrees of longitude at 57N
    }

    [Fact]
    public void CoordinateDistancesAreInMetresForDegreesAndGrids()
    {
        var a = new Coordinate(57.0, 12.0, RefsysType.WGS84);
        Assert.Equal(M, a.DistanceFrom(new Coordinate(58.0, 12.0, RefsysType.WGS84)), 3);
        // One degree of longitude at 60N gives half of M, since cos 60 is 0.5.
        Assert.Equal(M / 2, new Coordinate(60.0, 12.0, RefsysType.WGS84).SimpleDistanceTo(new Coordinate(60.0, 13.0, RefsysType.WGS84)), 3);
        // Grid coordinates are in metres, so offsets of 30 and 40 give 50 by Pythagoras.
        Assert.Equal(50, new Coordinate(6400000, 1300000, RefsysType.REFSYS_RT90).DistanceFrom(new Coordinate(6400030, 1300040, RefsysType.REFSYS_RT90)), 6);
        // The two extra constructor arguments carry a zone, which the Point then exposes.
        var gridPoint = new Point(new Coordinate(6400000, 1300000, RefsysType.REFSYS_RT90, "34", null));
        Assert.True(gridPoint.IsWithinDistance(new Coordinate(6400030, 1300040, RefsysType.REFSYS_RT90), 50));
        Assert.Equal("34", gridPoint.Zone);

        // A coordinate beyond the end of a segment is measured to that end, at position 1.
        double pos;
        var c0 = new Coordinate(0, 0, RefsysType.WGS84);
        var c1 = new Coordinate(0, 0.001, RefsysType.WGS84);
        Assert.Equal(M * 0.001, new Coordinate(0, 0.002, RefsysType.WGS84).DistanceFromLine(c0, c1, out pos), 3);
        Assert.Equal(1, pos);
        // A coordinate 0.001 degrees north of the segment's midpoint projects at position 0.5, and
        // its squared distance is (0.001 M) squared.
        Assert.Equal(M * M * 1e-6, new Coordinate(0.001, 0.0005, RefsysType.WGS84).DistanceSquaredToLineLatLong(c0, c1, out pos, false, false), 3);
        Assert.Equal(0.5, pos, 9);

        // AngleTo gives the bearing of this coordinate seen from the other, so minus 180 is the heading onwards.
        Assert.Equal(180, a.AngleTo(new Coordinate(57.001, 12.0, RefsysType.WGS84)), 9);
        Assert.Equal(270, a.AngleTo(new Coordinate(57.0, 12.001, RefsysType.WGS84)), 9);
        // 5730.5 reads as 57 degrees and 30.5 minutes, that is 57 + 30.5 / 60.
        Assert.Equal(57.508333, Coordinate.ConvertDegreesAndMinutesToDegrees(5730.5), 6);
        Assert.Equal(RefsysType.REFSYS_LATLONG, RefsysType.WGS84);
    }

    [Fact]
    public void PolygonContainsInsideCoordinatesAndLinesIntersect()
    {
        var square = new Polygon(new[] { new Point(0, 0), new Point(10, 0), new Point(10, 10), new Point(0, 10) });

        Assert.True(square.IsInside(new Coordinate(5, 5, RefsysType.WGS84)));
        Assert.False(square.IsInside(new Coordinate(15, 5, RefsysType.WGS84)));
        // A coordinate inside the polygon counts as within distance zero of it.
        Assert.True(square.IsWithinDistance(new Coordinate(5, 5, RefsysType.WGS84), 0));

        Point2D crossing;
        Assert.True(new Line(new Point2D(0, 0), new Point2D(10, 10)).Intersects(new Line(new Point2D(0, 10), new Point2D(10, 0)), out crossing));
        // The diagonals of the 10 by 10 square cross at its centre.
        Assert.Equal(new Point2D(5, 5), crossing);
    }

    [Fact]
    public void LineAngleIsInMetresAwayFromLongitudeZero()
    {
        var east = new Line(new Point2D(18.0, 60.0), new Point2D(18.018, 60.0));
        var north = new Line(new Point2D(18.0, 60.0), new Point2D(18.0, 60.009));

        // The east and north segments meet at a right angle, returned in radians.
        Assert.Equal(Math.PI / 2, east.AngleTo(north), 9);
    }

    [Fact]
    public void PointInPolygonAndIntersectionRules()
    {
        var area = new Area();
        foreach (var p in new[] { new Point2D(0, 0), new Point2D(10, 0), new Point2D(10, 10), new Point2D(0, 10) })
            area.AddPoint(p.X, p.Y);

        Assert.True(area.Inside(new Point2D(5, 10 - 1e-9)));
        Assert.True(area.Inside(new Point2D(3, 10)));      // level with the top vertices, which are nudged up
        Assert.False(area.Inside(new Point2D(-1, 5)));
        // An area with no points contains nothing.
        Assert.False(new Area().Inside(new Point2D(0, 0)));
        // A line passing through with both ends outside still intersects.
        Assert.True(area.Intersects(new Line(new Point2D(-5, 5), new Point2D(15, 5))));
        Assert.False(area.Intersects(new Line(new Point2D(-5, 20), new Point2D(15, 20))));

        // Segments that only touch at an end point count as intersecting; parallel ones do not.
        Assert.True(new Line(new Point2D(0, 0), new Point2D(5, 0)).Intersects(new Line(new Point2D(5, 0), new Point2D(5, 5))));
        Assert.False(new Line(new Point2D(0, 0), new Point2D(5, 0)).Intersects(new Line(new Point2D(0, 1), new Point2D(5, 1))));
    }

    [Fact]
    public void GeometriesWriteWkt()
    {
        var triangle = new Polygon(new[] { new Point(0, 0), new Point(1, 0), new Point(0, 1) });
        var collection = new GeometryCollection { Geometries = new Geometry[] { new Point(12.5, 57.25), Line(1, 2, 3, 4), triangle } };

        // WKT uses seven decimals and a comma without a space between collection members; the
        // polygon ring is closed by repeating its first point.
        Assert.Equal("GEOMETRYCOLLECTION (POINT (12.5000000 57.2500000),LINESTRING (1.0000000 2.0000000, 3.0000000 4.0000000),"
            + "POLYGON ((0.0000000 0.0000000, 1.0000000 0.0000000, 0.0000000 1.0000000, 0.0000000 0.0000000)))", collection.GetWKT());
        // A line string with a single point produces no WKT.
        Assert.Null(Line(1, 2).GetWKT());
        // The point 12.5, 57.25 is matched by a coordinate holding the same values in north-south,
        // east-west order.
        Assert.True(collection.HasWKTMatch(new Coordinate(57.25, 12.5, RefsysType.WGS84)));
        Assert.False(collection.HasWKTMatch(new Coordinate(0, 99, RefsysType.WGS84)));
    }

    [Fact]
    public void WktOfGridCoordinatesHasNoGroupSeparators()
    {
        var grid = new GeometryCollection { Geometries = new Geometry[] { new Point(1628000, 6580000), Line(1628000, 6580000, 1628010, 6580000),
            new Polygon(new[] { new Point(1628000, 6580000), new Point(1628010, 6580000), new Point(1628000, 6580010) }) } };

        Assert.Equal("GEOMETRYCOLLECTION (POINT (1628000.0000000 6580000.0000000),LINESTRING (1628000.0000000 6580000.0000000, 1628010.0000000 6580000.0000000),"
            + "POLYGON ((1628000.0000000 6580000.0000000, 1628010.0000000 6580000.0000000, 1628000.0000000 6580010.0000000, 1628000.0000000 6580000.0000000)))", grid.GetWKT());
    }

    [Fact]
    public void GeometryCollectionArchiveRoundTrip()
    {
        var point = new Point(12.5, 57.25) { Altitude = 30.5, CoordSys = RefsysType.WGS84, Zone = "33", HeadId = 7, Color = Color.FromArgb(1, 2, 3) };
        var line = Line(1, 2, 3, 4);
        line.Color = Color.FromArgb(10, 20, 30);
        var triangle = new Polygon(new[] { new Point(0, 0), new Point(1, 0), new Point(0, 1) });
        var collection = new GeometryCollection { Geometries = new Geometry[] { point, line, triangle, new GeometryCollection { Geometries = new[] { new Point(5, 6) } } } };

        // The collection, including its nested collection, is serialized to bytes and read back
        // into a new one.
        var copy = new ArchiveMFC(ArchiveMFC.SerializedBytes(collection)).Deserialize<GeometryCollection>();

        Assert.Equal(collection.GetWKT(), copy.GetWKT());
        var p = (Point)copy.Geometries.First();
        // Altitude, reference system, zone, head id and colour all survive; colour is compared by
        // ARGB value.
        Assert.Equal(new object[] { 30.5, RefsysType.WGS84, "33", 7, Color.FromArgb(1, 2, 3).ToArgb() }, new object[] { p.Altitude, p.CoordSys, p.Zone, p.HeadId, p.Color.ToArgb() });
        Assert.Equal(Color.FromArgb(10, 20, 30), ((LineString)copy.Geometries.ElementAt(1)).Color);
        // A polygon given no colour reads back with an empty colour.
        Assert.True(((Polygon)copy.Geometries.ElementAt(2)).Color.IsEmpty);
    }

    [Fact]
    public void ArchiveReadingRules()
    {
        // Version 1 of a line has no colour.
        var v1 = new ArchiveMFC();
        // A short 1 as version and an int count of one come before the single point, with no
        // colour after it.
        v1.SerializeShort(1);
        v1.SerializeInt(1);
        new Point(1, 2).Serialize(v1);
        var line = new ArchiveMFC(v1.GetBytes()).Deserialize<LineString>();
        Assert.Equal("POINT (1.0000000 2.0000000)", line.Points.Single().GetWKT());
        Assert.True(line.Color.IsEmpty);

        var bytes = ArchiveMFC.SerializedBytes(Line(1, 2, 3, 4));
        // Cutting the bytes to six leaves the read short and raises EndOfStreamException.
        Assert.Throws<EndOfStreamException>(() => new ArchiveMFC(bytes.Take(6).ToArray()).Deserialize<LineString>());
        // Writing -1 into the four bytes after the two-byte version gives a negative count, which
        // is rejected as invalid data.
        BitConverter.GetBytes(-1).CopyTo(bytes, 2);
        Assert.Throws<InvalidDataException>(() => new ArchiveMFC(bytes).Deserialize<LineString>());
    }
}
