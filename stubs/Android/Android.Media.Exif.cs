// Stand-in for Android.Media.ExifInterface and Orientation: the EXIF block (APP1) of a JPEG file read
// and written by the stand-in itself (libgdiplus keeps no EXIF when saving), for the tags the code
// uses: DateTime and Orientation (IFD0), GPSLatitude and GPSLongitude (GPS IFD).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Android.Media
{
    /// <summary>
    /// Android's enum also has Undefined, Normal and the flip and transpose values; only these
    /// three are defined here.
    /// </summary>
    public enum Orientation
    {
        Rotate180 = 3,
        Rotate90 = 6,
        Rotate270 = 8,
    }

    public partial class ExifInterface : Java.Lang.Object
    {
        public const int OrientationNormal = 1;
        public const string TagDateTime = "DateTime";
        public const string TagGpsLatitude = "GPSLatitude";
        public const string TagGpsLongitude = "GPSLongitude";
        public const string TagOrientation = "Orientation";

        const int Ascii = 2, Short = 3, Long = 4, Rational = 5;
        const ushort GpsPointer = 0x8825;

        /// <summary>Known tags: name, in the GPS IFD or IFD0, number, type.</summary>
        static readonly Dictionary<string, Tuple<bool, ushort, int>> tags = new Dictionary<string, Tuple<bool, ushort, int>>
        {
            { TagDateTime, Tuple.Create(false, (ushort)0x0132, Ascii) },
            { TagOrientation, Tuple.Create(false, (ushort)0x0112, Short) },
            { TagGpsLatitude, Tuple.Create(true, (ushort)0x0002, Rational) },
            { TagGpsLongitude, Tuple.Create(true, (ushort)0x0004, Rational) },
        };

        readonly string filename;
        readonly Dictionary<string, string> attributes = new Dictionary<string, string>();

        public ExifInterface(string filename)
        {
            if (filename == null)
                throw new Java.Lang.NullPointerException("filename cannot be null");
            this.filename = filename;
            byte[] data;
            try
            {
                data = File.ReadAllBytes(filename);
            }
            catch (IOException e)
            {
                throw new Java.IO.IOException(filename + ": open failed: " + e.Message);
            }
            Read(data);
        }

        public ExifInterface(System.IO.Stream inputStream)
        {
            var ms = new MemoryStream();
            inputStream.CopyTo(ms);
            Read(ms.ToArray());
        }

        public virtual string GetAttribute(string tag)
        {
            string v;
            return attributes.TryGetValue(tag, out v) ? v : null;
        }

        public virtual int GetAttributeInt(string tag, int defaultValue)
        {
            string v = GetAttribute(tag);
            int i;
            return v != null && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : defaultValue;
        }

        public virtual void SetAttribute(string tag, string value)
        {
            if (value == null)
                attributes.Remove(tag);
            else
                attributes[tag] = value;
        }

        /// <summary>Writes the tags into the file's EXIF block (replacing the old one).</summary>
        public virtual void SaveAttributes()
        {
            if (filename == null)
                throw new Java.IO.IOException("ExifInterface does not support saving attributes for the current input.");
            byte[] data = File.ReadAllBytes(filename);
            if (data.Length < 4 || data[0] != 0xFF || data[1] != 0xD8)
                throw new Java.IO.IOException("ExifInterface only supports saving attributes on JPEG formats.");
            var output = new MemoryStream();
            output.Write(data, 0, 2);
            byte[] app1 = Build();
            if (app1 != null)
            {
                output.WriteByte(0xFF);
                output.WriteByte(0xE1);
                output.WriteByte((byte)((app1.Length + 2) >> 8));
                output.WriteByte((byte)(app1.Length + 2));
                output.Write(app1, 0, app1.Length);
            }
            int pos = 2;
            while (pos + 4 <= data.Length && data[pos] == 0xFF && data[pos + 1] != 0xDA)
            {
                int len = (data[pos + 2] << 8) | data[pos + 3];
                if (!IsExif(data, pos))
                    output.Write(data, pos, len + 2);
                pos += len + 2;
            }
            output.Write(data, pos, data.Length - pos);
            File.WriteAllBytes(filename, output.ToArray());
        }

        static bool IsExif(byte[] data, int pos)
        {
            return data[pos + 1] == 0xE1 && pos + 10 <= data.Length && Encoding.ASCII.GetString(data, pos + 4, 6) == "Exif\0\0";
        }

        /// <summary>
        /// Only JPEG input is parsed: any other file gives no attributes and raises no error,
        /// whereas Android also reads several other image and raw formats.
        /// </summary>
        void Read(byte[] data)
        {
            if (data.Length < 2 || data[0] != 0xFF || data[1] != 0xD8)
                return;
            int pos = 2;
            while (pos + 4 <= data.Length && data[pos] == 0xFF && data[pos + 1] != 0xDA)
            {
                int len = (data[pos + 2] << 8) | data[pos + 3];
                if (IsExif(data, pos))
                {
                    ReadTiff(data, pos + 10, len - 8);
                    return;
                }
                pos += len + 2;
            }
        }

        void ReadTiff(byte[] data, int start, int length)
        {
            bool little = data[start] == (byte)'I';
            Func<int, int> u16 = o => little ? data[start + o] | (data[start + o + 1] << 8) : (data[start + o] << 8) | data[start + o + 1];
            Func<int, uint> u32 = o => little
                ? (uint)(data[start + o] | (data[start + o + 1] << 8) | (data[start + o + 2] << 16) | (data[start + o + 3] << 24))
                : (uint)((data[start + o] << 24) | (data[start + o + 1] << 16) | (data[start + o + 2] << 8) | data[start + o + 3]);
            Action<int, bool> readIfd = null;
            readIfd = (offset, gps) =>
            {
                int count = u16(offset);
                for (int i = 0; i < count; i++)
                {
                    int e = offset + 2 + i * 12;
                    ushort id = (ushort)u16(e);
                    int type = u16(e + 2);
                    int n = (int)u32(e + 4);
                    if (!gps && id == GpsPointer)
                    {
                        readIfd((int)u32(e + 8), true);
                        continue;
                    }
                    var known = tags.FirstOrDefault(t => t.Value.Item1 == gps && t.Value.Item2 == id);
                    if (known.Key == null)
                        continue;
                    int size = type == Ascii ? n : type == Short ? 2 * n : type == Long ? 4 * n : 8 * n;
                    int at = size <= 4 ? e + 8 : (int)u32(e + 8);
                    if (at + size > length)
                        continue;
                    string value;
                    if (type == Ascii)
                        value = Encoding.ASCII.GetString(data, start + at, n).TrimEnd('\0');
                    else if (type == Short)
                        value = string.Join(",", Enumerable.Range(0, n).Select(k => u16(at + 2 * k).ToString(CultureInfo.InvariantCulture)));
                    else if (type == Long)
                        value = string.Join(",", Enumerable.Range(0, n).Select(k => u32(at + 4 * k).ToString(CultureInfo.InvariantCulture)));
                    else
                        value = string.Join(",", Enumerable.Range(0, n).Select(k => u32(at + 8 * k) + "/" + u32(at + 8 * k + 4)));
                    attributes[known.Key] = value;
                }
            };
            readIfd((int)u32(4), false);
        }

        /// <summary>The APP1 payload: "Exif\0\0", a little-endian TIFF with IFD0 and, when needed, the
        /// GPS IFD.</summary>
        byte[] Build()
        {
            // Only the four tags of the table are written, so saving drops every other EXIF tag
            // the file held and any other tag given to SetAttribute, whereas Android keeps the
            // tags it read.
            var main = tags.Where(t => !t.Value.Item1 && attributes.ContainsKey(t.Key)).OrderBy(t => t.Value.Item2).ToList();
            var gps = tags.Where(t => t.Value.Item1 && attributes.ContainsKey(t.Key)).OrderBy(t => t.Value.Item2).ToList();
            if (main.Count == 0 && gps.Count == 0)
                return null;
            var tiff = new List<byte>();
            Action<int> w16 = v => { tiff.Add((byte)v); tiff.Add((byte)(v >> 8)); };
            Action<uint> w32 = v => { w16((int)(v & 0xFFFF)); w16((int)(v >> 16)); };
            tiff.AddRange(new byte[] { (byte)'I', (byte)'I', 42, 0 });
            w32(8);
            int mainCount = main.Count + (gps.Count > 0 ? 1 : 0);
            int mainSize = 2 + 12 * mainCount + 4;
            var extra = new List<byte>();
            int extraStart = 8 + mainSize;
            Func<string, int, byte[]> encode = (value, type) =>
            {
                if (type == Ascii)
                    return Encoding.ASCII.GetBytes(value + "\0");
                if (type == Short)
                    return value.Split(',').SelectMany(v => BitConverter.GetBytes(ushort.Parse(v.Trim(), CultureInfo.InvariantCulture))).ToArray();
                return value.Split(',').SelectMany(r =>
                {
                    string[] parts = r.Trim().Split('/');
                    return BitConverter.GetBytes(uint.Parse(parts[0], CultureInfo.InvariantCulture)).Concat(BitConverter.GetBytes(parts.Length > 1 ? uint.Parse(parts[1], CultureInfo.InvariantCulture) : 1u));
                }).ToArray();
            };
            var ifd0 = new List<byte[]>();
            foreach (var t in main)
            {
                byte[] bytes = encode(attributes[t.Key], t.Value.Item3);
                ifd0.Add(Entry(t.Value.Item2, t.Value.Item3, bytes, extraStart, extra));
            }
            if (gps.Count > 0)
            {
                ifd0.Add(null);
            }
            int gpsStart = extraStart + extra.Count;
            var gpsEntries = new List<byte[]>();
            var gpsExtra = new List<byte>();
            int gpsExtraStart = gpsStart + 2 + 12 * gps.Count + 4;
            foreach (var t in gps)
                gpsEntries.Add(Entry(t.Value.Item2, t.Value.Item3, encode(attributes[t.Key], t.Value.Item3), gpsExtraStart, gpsExtra));
            w16(mainCount);
            foreach (var e in ifd0)
                tiff.AddRange(e ?? Entry(GpsPointer, Long, BitConverter.GetBytes((uint)gpsStart), 0, null));
            w32(0);
            tiff.AddRange(extra);
            if (gps.Count > 0)
            {
                w16(gps.Count);
                foreach (var e in gpsEntries)
                    tiff.AddRange(e);
                w32(0);
                tiff.AddRange(gpsExtra);
            }
            return Encoding.ASCII.GetBytes("Exif\0\0").Concat(tiff).ToArray();
        }

        /// <summary>A 12-byte IFD entry; values over 4 bytes go to the data area (word aligned).</summary>
        static byte[] Entry(ushort id, int type, byte[] bytes, int areaOffset, List<byte> area)
        {
            int count = type == Ascii ? bytes.Length : type == Short ? bytes.Length / 2 : type == Long ? bytes.Length / 4 : bytes.Length / 8;
            var e = new List<byte>();
            e.AddRange(BitConverter.GetBytes(id));
            e.AddRange(BitConverter.GetBytes((ushort)type));
            e.AddRange(BitConverter.GetBytes((uint)count));
            if (bytes.Length <= 4)
                e.AddRange(bytes.Concat(new byte[4 - bytes.Length]));
            else
            {
                e.AddRange(BitConverter.GetBytes((uint)(areaOffset + area.Count)));
                area.AddRange(bytes);
                if (area.Count % 2 == 1)
                    area.Add(0);
            }
            return e.ToArray();
        }
    }
}
