/*
 * Writes values of each supported type into an ArchiveMFC, then reads them back in the same order
 * from a second ArchiveMFC built on GetBytes, and checks the byte layout of string lengths, dates
 * and booleans. The archive holds no field tags, so every Deserialize call must mirror its
 * Serialize call in type and order; one mismatch shifts every later read. SerializedString builds
 * a UTF-8 archive to show that a string's length prefix counts encoded bytes, not characters.
 */
using System;
using CytaRix.Serialization;
using Xunit;

public class ArchiveMFCTests
{
    /// <summary>
    /// Nested type that writes itself field by field through the archive's own calls, so
    /// DeserializeArray&lt;Stop&gt; can rebuild each element; Deserialize must read Name then
    /// Visited, the order Serialize writes them.
    /// </summary>
    public class Stop : IArchiveMFCSerializable
    {
        public string Name;
        public bool Visited;
        public void Serialize(ArchiveMFC archive) { archive.SerializeString(Name); archive.SerializeBoolean(Visited); }
        public void Deserialize(ArchiveMFC archive) { Name = archive.DeserializeString(); Visited = archive.DeserializeBoolean(); }
    }

    [Fact]
    public void EveryTypeRoundTrips()
    {
        DateTime when = new DateTime(2024, 3, 5, 13, 2, 7);
        ArchiveMFC writer = new ArchiveMFC();
        writer.SerializeByte(200);
        writer.SerializeInt(-7);
        writer.SerializeShort(-3);
        writer.SerializeUShort(65000);
        writer.SerializeUInt(4000000000);
        writer.SerializeLong(-9000000000);
        writer.SerializeDouble(1.25);
        writer.SerializeBoolean(true);
        writer.SerializeBoolean(false);
        // A null bool comes back as null, not false, so the nullable form must record null apart
        // from the true and false that SerializeBoolean writes.
        writer.SerializeNullableBool(null);
        writer.SerializeDateTime(when);
        // With status nul the given date is not kept: it reads back as
        // ArchiveMFC.DateTimeMinValue, and the status comes back as nul.
        writer.SerializeDateTime(when, ArchiveMFC.DateTimeStatus.nul);
        writer.SerializeDateTimeSpan(TimeSpan.FromHours(36));
        writer.SerializeString("Åre");
        writer.SerializeString(new string('ö', 300));
        // A null string reads back as an empty string, so null and empty cannot be told apart
        // after a round trip.
        writer.SerializeString(null);
        writer.SerializeIntArray(new[] { 1, 2 });
        writer.SerializeDoubleArray(new[] { 0.5 });
        writer.SerializeStringArray(new[] { "Göteborg", "x" });
        writer.SerializeLongArray(new long[] { 5 });
        writer.SerializeArray(new[] { new Stop { Name = "Malmö", Visited = true } });
        // Trailing marker: reading 12345 and then finding HasMoreData false shows that every
        // earlier read took exactly the bytes that were written.
        writer.SerializeInt(12345);

        ArchiveMFC reader = new ArchiveMFC(writer.GetBytes());
        Assert.Equal(200, reader.DeserializeByte());
        Assert.Equal(-7, reader.DeserializeInt());
        Assert.Equal(-3, reader.DeserializeShort());
        Assert.Equal(65000, reader.DeserializeUShort());
        Assert.Equal(4000000000, reader.DeserializeUInt());
        Assert.Equal(-9000000000, reader.DeserializeLong());
        Assert.Equal(1.25, reader.DeserializeDouble());
        Assert.True(reader.DeserializeBoolean());
        Assert.False(reader.DeserializeBoolean());
        Assert.Null(reader.DeserializeNullableBool());
        Assert.Equal(when, reader.DeserializeDateTime());
        ArchiveMFC.DateTimeStatus status;
        Assert.Equal(ArchiveMFC.DateTimeMinValue, reader.DeserializeDateTime(out status));
        Assert.Equal(ArchiveMFC.DateTimeStatus.nul, status);
        Assert.Equal(TimeSpan.FromHours(36), reader.DeserializeDateTimeSpan());
        Assert.Equal("Åre", reader.DeserializeString());
        Assert.Equal(new string('ö', 300), reader.DeserializeString());
        Assert.Equal("", reader.DeserializeString());
        Assert.Equal(new[] { 1, 2 }, reader.DeserializeIntArray());
        Assert.Equal(new[] { 0.5 }, reader.DeserializeDoubleArray());
        Assert.Equal(new[] { "Göteborg", "x" }, reader.DeserializeStringArray());
        Assert.Equal(new long[] { 5 }, reader.DeserializeLongArray());
        Stop stop = reader.DeserializeArray<Stop>()[0];
        Assert.Equal("Malmö", stop.Name);
        Assert.True(stop.Visited);
        Assert.Equal(12345, reader.DeserializeInt());
        Assert.False(reader.HasMoreData);
    }

    [Fact]
    public void LayoutOfLengthsDatesAndBools()
    {
        ArchiveMFC archive = new ArchiveMFC();
        archive.SerializeString(new string('a', 300));
        archive.SerializeDateTime(new DateTime(1900, 1, 1, 12, 0, 0));
        archive.SerializeBoolean(true);
        byte[] bytes = archive.GetBytes();

        // A 300-character string starts with a 0xFF byte and then the length as a little-endian
        // 16-bit count; 300 is 0x012C, which gives 0x2C, 0x01.
        Assert.Equal(new byte[] { 0xFF, 0x2C, 0x01 }, new[] { bytes[0], bytes[1], bytes[2] });
        // 3 prefix bytes, 300 one-byte characters, 12 bytes for the date (a 4-byte status plus an
        // 8-byte double) and 4 bytes for the boolean make 319.
        Assert.Equal(3 + 300 + 12 + 4, bytes.Length);
        // A valid date stores status 0 at offset 303, right after the string.
        Assert.Equal(0, BitConverter.ToInt32(bytes, 303));
        // The date is stored as a double that counts whole days, with the time of day as the
        // fraction, so noon adds 0.5.
        Assert.Equal(2.5, BitConverter.ToDouble(bytes, 307));
        // A boolean takes a full 4-byte int, 1 for true.
        Assert.Equal(1, BitConverter.ToInt32(bytes, 315));

        // In UTF-8 the Å takes two bytes, so the prefix for the three-character text is 4, the
        // byte count.
        Assert.Equal(new byte[] { 4, 0xC3, 0x85, (byte)'r', (byte)'e' }, SerializedString("Åre"));
        // The 4-byte buffer holds only a count of 1000 and no elements, so reading the array
        // throws ArgumentOutOfRangeException.
        Assert.Throws<ArgumentOutOfRangeException>(() => new ArchiveMFC(BitConverter.GetBytes(1000)).DeserializeIntArray());
    }

    [Fact]
    public void ReadsStopAtTheEndOfTheData()
    {
        // One int of data in a buffer grown to 2,000 bytes.
        Assert.Throws<ArgumentOutOfRangeException>(() => new ArchiveMFC(BitConverter.GetBytes(10)).DeserializeDouble());
        // The same single int read as an array count asks for 10 ints that were never written,
        // which must throw even though the buffer is larger than the data.
        Assert.Throws<ArgumentOutOfRangeException>(() => new ArchiveMFC(BitConverter.GetBytes(10)).DeserializeIntArray());
    }

    private static byte[] SerializedString(string text)
    {
        // StringEncoding is set in the initializer, before anything is written, so both the prefix
        // and the bytes follow UTF-8.
        ArchiveMFC archive = new ArchiveMFC { StringEncoding = System.Text.Encoding.UTF8 };
        archive.SerializeString(text);
        return archive.GetBytes();
    }
}
