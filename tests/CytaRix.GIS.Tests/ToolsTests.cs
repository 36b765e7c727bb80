/*
 * Tests the convex hull and its simplification, the spreading of coincident points, and lookup in
 * tab-separated HP files. It also tests a chunked binary reader that refills its buffer. The
 * file-based tests write temporary files and remove them in finally blocks, so a failing assertion
 * leaves nothing behind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CytaRix.GIS;
using CytaRix.GIS.Geometry;
using Xunit;

public class ToolsTests
{
    /// <summary>
    /// Takes values as east-west, north-south pairs.
    /// </summary>
    static List<Point> Points(params double[] ewNs)
    {
        return Enumerable.Range(0, ewNs.Length / 2).Select(i => new Point(ewNs[2 * i], ewNs[2 * i + 1])).ToList();
    }

    static string Ring(Polygon polygon)
    {
        // Prints each ring point as EW,NS, separated by spaces, so a whole ring can be compared as
        // one string.
        return string.Join(" ", polygon.Points.Select(p => p.EW + "," + p.NS));
    }

    [Fact]
    public void SimplifiedConvexHullKeepsCornersAndDropsNearlyStraightVertices()
    {
        // Nine hull vertices around one inner point; (40,-0.5) and (40,100.5) lie half a unit off straight edges.
        var points = Points(0, 0, 40, -0.5, 80, 0, 100, 40, 100, 60, 80, 100, 40, 100.5, 0, 100, -15, 50, 50, 50);

        // With tolerance 1 the two half-unit bulges are removed and the inner 50,50 is not on the
        // hull; the ring starts and closes at the lowest east-west point, -15,50.
        Assert.Equal("-15,50 0,0 80,0 100,40 100,60 80,100 0,100 -15,50", Ring(ConvexHull.GetSimplifiedConvexHull(points, 1)));
    }

    [Fact]
    public void ConvexHullRules()
    {
        // Collinear and inner points are dropped; the ring starts at the lowest EW and is closed.
        Assert.Equal("0,0 10,0 10,10 0,10 0,0", Ring(ConvexHull.GetConvexHull(Points(5, 0, 0, 0, 10, 10, 0, 10, 10, 0, 3, 4))));
        // Simplification that leaves fewer than three points gives back the input.
        var flat = Points(0, 0, 5, 0.1, 10, 0);
        // The very same list instance comes back, not a copy.
        Assert.Same(flat, ConvexHull.SimplifyPolygon(flat, 1));
        // The default tolerance is a tenth of the larger extent (20 here): 3 off an edge goes, 30 off stays.
        Assert.Equal("0,0 200,0 200,50 100,80 0,50 0,0", Ring(ConvexHull.GetSimplifiedConvexHull(Points(0, 0, 100, -3, 200, 0, 200, 50, 100, 80, 0, 50))));
    }

    [Fact]
    public void PointSpacerSpreadsCoincidentPointsAroundTheirMean()
    {
        var points = new[] { new Point2D(12.0, 57.0), new Point2D(12.0, 57.0), new Point2D(12.0, 57.0), new Point2D(13.0, 57.0) };

        // The three equal points must end up at least 10 apart by lat-long distance and keep their
        // mean, while the distinct fourth point stays where it is.
        PointSpacer.MakeSpace(points, true, 10);

        for (int i = 0; i < 3; i++)
            for (int j = i + 1; j < 3; j++)
                Assert.True(points[i].DistanceToLatLong(points[j]) >= 10);
        Assert.Equal(12.0, points.Take(3).Average(p => p.X), 9);
        Assert.Equal(57.0, points.Take(3).Average(p => p.Y), 9);
        Assert.Equal(new Point2D(13.0, 57.0), points[3]);
    }

    [Fact]
    public void HPFileLookupByRoadIdAndByRoadAndMeter()
    {
        string path = Path.GetTempFileName();
        try
        {
            // After the title line, version 2 rows hold id, mun, road, hp, start and end, tab
            // separated; 100,4 uses a decimal comma.
            File.WriteAllText(path, "HP File\t2\r\nid\tmun\troad\thp\tstart\tend\r\n101\t0180\tE4\t12\t100,4\t300\r\n102\t0180\tE4\t12\t600\t300\r\n");
            var handler = new HPDataHandler();

            Assert.True(handler.ReadHPFile(path));
            // A start of 100,4 reads as metre 100.
            Assert.Equal(100, handler.GetHPData(101).MeterFromHPStart);
            // Road E 4 finds the row stored as E4, and metre 200 lies in row 101's range of 100 to
            // 300.
            Assert.Equal(101, handler.GetHPData("0180", "E 4", "12", 200).Single().RoadMapId);
            // Row 102 runs from 600 down to 300, and metre 600 matches it alone.
            Assert.Equal(102, handler.GetHPData("0180", "E4", "12", 600).Single().RoadMapId);
            // Metre 300, the end of both rows, matches neither, while a start of 600 did match;
            // with no match the result is null.
            Assert.Null(handler.GetHPData("0180", "E4", "12", 300));
            Assert.Equal(200, HPDataHandler.DistanceFromHP(50, handler.GetHPData(101), 25));
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void HPFileRules()
    {
        string path = Path.GetTempFileName();
        try
        {
            // Version 1 rows have no mun column, and lookups then use an empty mun.
            File.WriteAllText(path, "HP File\t1\r\nheader\r\n7\tE4\t12\t0\t50\r\n");
            var handler = new HPDataHandler();
            Assert.True(handler.ReadHPFile(path));
            Assert.Equal(7, handler.GetHPData("", "E4", "12", 0).Single().RoadMapId);

            // An unsupported version, a wrong title and a non-numeric version each make reading
            // fail.
            foreach (var header in new[] { "HP File\t3", "HP Files\t2", "HP File\tx" })
            {
                string other = Path.GetTempFileName();
                File.WriteAllText(other, header + "\r\nheader\r\n");
                Assert.False(new HPDataHandler().ReadHPFile(other));
                File.Delete(other);
            }
            Assert.False(new HPDataHandler().ReadHPFile(path + ".missing"));
            Assert.Throws<ArgumentException>(() => HPDataHandler.DistanceFromHP(0, handler.GetHPData(7), 1));
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void ChunkReaderReadsRecordsAcrossBufferRefills()
    {
        string path = Path.GetTempFileName();
        try
        {
            const int records = 100000; // 12-byte records, 1.2 MB: refills split a record
            using (var writer = new BinaryWriter(File.Create(path)))
                for (int i = 0; i < records; i++)
                {
                    writer.Write(i);
                    writer.Write((long)i * 3);
                }

            using (var stream = File.OpenRead(path))
            using (var chunks = new ChunkReader(stream))
                for (int i = 0; i < records; i++)
                {
                    // A reader is taken for every record, and each 12-byte record must come out
                    // whole even where a refill splits it.
                    var reader = chunks.GetBinaryReader();
                    Assert.Equal(i, reader.ReadInt32());
                    Assert.Equal((long)i * 3, reader.ReadInt64());
                }
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void ChunkReaderKeepsUnreadBytesAtTheEndOfTheFile()
    {
        string path = Path.GetTempFileName();
        try
        {
            File.WriteAllBytes(path, Enumerable.Range(0, 100).Select(i => (byte)i).ToArray());
            using (var stream = File.OpenRead(path))
            using (var chunks = new ChunkReader(stream))
            {
                // After ten bytes are read, a second reader is taken and left unread; the third
                // still starts at byte 10, so taking a reader does not skip unread bytes.
                chunks.GetBinaryReader().ReadBytes(10);
                chunks.GetBinaryReader();
                var reader = chunks.GetBinaryReader();
                Assert.Equal(10, reader.ReadByte());
                // Asking for 200 bytes returns only the 89 left in the 100-byte file.
                Assert.Equal(89, reader.ReadBytes(200).Length);
            }
        }
        finally
        {
            File.Delete(path);
        }
    }
}
