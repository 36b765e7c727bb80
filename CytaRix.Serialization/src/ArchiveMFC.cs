/*
 * Reads and writes a flat binary stream of numbers, strings, dates, arrays and
 * IArchiveMFCSerializable objects, all held in one growable byte buffer. Every Serialize call
 * appends its bytes after the written data through AddRange or Resize. Every Deserialize call
 * takes bytes from a separate read cursor through GetBytes, so one instance can be filled and then
 * read back. Values carry no type tags, so a reader must call the Deserialize methods in the same
 * order and with the same types the writer used. Numbers go through BitConverter, so their byte
 * order follows the running machine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CytaRix.Serialization
{
    /// <summary>
    /// Types implement this pair to write and read their own fields through a shared archive.
    /// Deserialize must consume exactly the bytes Serialize wrote, or every later read is
    /// misaligned.
    /// </summary>
    public interface IArchiveMFCSerializable
    {
        void Serialize(ArchiveMFC archive);
        void Deserialize(ArchiveMFC archive);
    }

    public partial class ArchiveMFC
    {
        /// <summary>
        /// Written as a four-byte int ahead of each date; only valid makes the day count that
        /// follows meaningful.
        /// </summary>
        public enum DateTimeStatus
        {
            error = -1,
            valid = 0,
            invalid = 1,
            nul = 2
        }
        public enum DateTimeSpanStatus
        {
            valid = 0,
            invalid = 1,
            nul = 2
        }

        /// <summary>
        /// Zero point for dates: a date is stored as the fractional days elapsed since this value,
        /// so a moment one and a half days later is stored as 1.5.
        /// </summary>
        public static readonly DateTime DateTimeMinValue = new DateTime(1899, 12, 30);

        #region Attributes
        /// <summary>
        /// Read cursor: index of the next byte GetBytes hands out; it never passes m_iLengthData.
        /// </summary>
        private int m_iCurIndex = 0;
        /// <summary>
        /// Count of bytes written so far; m_data can be longer because Resize grows it in steps.
        /// </summary>
        private int m_iLengthData = 0;
        private byte[] m_data = new byte[0];

        public Encoding StringEncoding
        {
            get { return m_stringEncoding; }
            set { m_stringEncoding = value; }
        }

        /// <summary>
        /// Used both to write and to read strings, so both sides must set the same encoding for the
        /// stored byte counts and the text to agree.
        /// </summary>
        private Encoding m_stringEncoding = Encoding.Default;
        #endregion
        #region Operators

        /// <summary>
        /// Smallest number of bytes Resize adds each time the buffer grows.
        /// </summary>
        const int SIZE_INCREASE = 2000;

        public ArchiveMFC() { }
        /// <summary>
        /// Loads existing bytes so that the Deserialize methods can read them from the start.
        /// </summary>
        public ArchiveMFC(byte[] abyData)
        {
            SetArchiveData(abyData);
        }

        /// <summary>
        /// Appends after any bytes already written and leaves the read cursor where it is.
        /// </summary>
        public void SetArchiveData(byte[] abyData)
        {
            this.AddRange(abyData);
        }

        public void SerializeByte(byte byValue)
        {
            this.Resize(this.m_iLengthData + 1);
            this.m_data[m_iLengthData] = byValue;
            m_iLengthData++;
        }

        public void SerializeBytes(byte[] abyData)
        {
            AddRange(abyData);
        }

        public byte DeserializeByte()
        {
            return GetBytes(1)[0];
        }

        public void SerializeInt(int iValue)
        {
            AddRange(BitConverter.GetBytes(iValue));
        }

        public int DeserializeInt()
        {
            return BitConverter.ToInt32(GetBytes(4), 0);
        }

        public void SerializeShort(short nValue)
        {
            AddRange(BitConverter.GetBytes(nValue));
        }

        public short DeserializeShort()
        {
            return BitConverter.ToInt16(GetBytes(2), 0);
        }

        public void SerializeUShort(ushort unValue)
        {
            AddRange(BitConverter.GetBytes(unValue));
        }

        public ushort DeserializeUShort()
        {
            return BitConverter.ToUInt16(GetBytes(2), 0);
        }


        public void SerializeUInt(uint uiValue)
        {
            AddRange(BitConverter.GetBytes(uiValue));
        }

        public uint DeserializeUInt()
        {
            return BitConverter.ToUInt32(GetBytes(4), 0);
        }

        public void SerializeDouble(double dfValue)
        {
            AddRange(BitConverter.GetBytes(dfValue));
        }

        public double DeserializeDouble()
        {
            return BitConverter.ToDouble(GetBytes(8), 0);
        }

        /// <summary>
        /// Booleans take four bytes, not one: 1 for true and 0 for false.
        /// </summary>
        public void SerializeBoolean(bool bValue)
        {
            SerializeInt(bValue ? 1 : 0);
        }

        public bool DeserializeBoolean()
        {
            // Any stored value other than 1, such as 2 or -1, reads back as false.
            return DeserializeInt() == 1;
        }

        public void SerializeNullableBool(bool? bValue)
        {
            // Three states in one int: -1 for null, 1 for true, 0 for false.
            SerializeInt(bValue.HasValue ? (bValue.Value ? 1 : 0) : -1);
        }

        public bool? DeserializeNullableBool()
        {
            int iTemp = DeserializeInt();
            // Every value of -1 or below is null, 1 is true and anything else is false.
            return iTemp <= -1 ? (bool?)null : (iTemp == 1);
        }

        public void SerializeDateTime(DateTime dtDate)
        {
            SerializeDateTime(dtDate, DateTimeStatus.valid);
        }
        /// <summary>
        /// Writes a four-byte status and then an eight-byte day count. Statuses other than valid
        /// still write a day count of 0, so every record is 12 bytes and the reader stays aligned.
        /// </summary>
        public void SerializeDateTime(DateTime dtDate, DateTimeStatus dtsStatus)
        {
            SerializeInt((int)dtsStatus);

            if (dtsStatus == DateTimeStatus.valid)
            {
                SerializeDouble((dtDate - DateTimeMinValue).TotalDays);
            }
            else
            {
                SerializeDouble(0);
            }
        }
        public DateTime DeserializeDateTime()
        {
            ArchiveMFC.DateTimeStatus dummy;
            return DeserializeDateTime(out dummy);
        }
        /// <summary>
        /// If reading the status throws, it stays error. The day count is always read afterwards,
        /// and any status other than valid returns DateTimeMinValue instead of a computed date.
        /// </summary>
        public DateTime DeserializeDateTime(out DateTimeStatus dtsStatus)
        {
            dtsStatus = DateTimeStatus.error;

            try
            {
                dtsStatus = (DateTimeStatus)DeserializeInt();
            }
            catch
            {
            }

            double dfResult = DeserializeDouble();

            return (dtsStatus == DateTimeStatus.valid) ? DateTimeMinValue.AddDays(dfResult) : DateTimeMinValue;
        }
        public void SerializeDateTimeSpan(TimeSpan tsTime)
        {
            SerializeDateTimeSpan(tsTime, ArchiveMFC.DateTimeSpanStatus.valid);
        }
        /// <summary>
        /// Same 12-byte layout as dates, but the span's total days are stored with no zero point,
        /// so 36 hours becomes 1.5.
        /// </summary>
        public void SerializeDateTimeSpan(TimeSpan tsTime, DateTimeSpanStatus dtsStatus)
        {
            SerializeInt((int)dtsStatus);

            if (dtsStatus == DateTimeSpanStatus.valid)
            {
                SerializeDouble(tsTime.TotalDays);
            }
            else
            {
                SerializeDouble(0);
            }
        }
        public TimeSpan DeserializeDateTimeSpan()
        {
            DateTimeSpanStatus dummy;
            return DeserializeDateTimeSpan(out dummy);
        }
        /// <summary>
        /// The status stays invalid if its read throws; any status other than valid returns
        /// TimeSpan.Zero after the double is still read.
        /// </summary>
        public TimeSpan DeserializeDateTimeSpan(out DateTimeSpanStatus dtsStatus)
        {
            dtsStatus = DateTimeSpanStatus.invalid;

            try
            {
                dtsStatus = (DateTimeSpanStatus)DeserializeInt();
            }
            catch
            {
            }

            double dfResult = DeserializeDouble();

            return (dtsStatus == DateTimeSpanStatus.valid) ? TimeSpan.FromDays(dfResult) : TimeSpan.Zero;
        }

        /// <summary>
        /// Null is written as an empty string, so it reads back as empty rather than null.
        /// </summary>
        public void SerializeString(string strString)
        {
            if (strString == null) strString = "";

            // The prefix holds the byte count of the encoded string, which the reader reads back.
            byte[] abyString = StringEncoding.GetBytes(strString);
            int iLength = abyString.Length;

            // The length prefix grows in tiers. Under 255 bytes it takes one byte. From 255 to
            // 65534 it takes a 255 marker byte plus a ushort. At 65535 or more it adds a 65535
            // ushort marker plus a uint. A 300-byte string therefore starts with 255 and then the
            // ushort 300.
            if (iLength < 255)
            {
                SerializeByte((byte)iLength);
            }
            else
            {
                SerializeByte(255);

                if (iLength < 65535)
                {
                    SerializeUShort((ushort)iLength);
                }
                else
                {
                    SerializeUShort(65535);
                    SerializeUInt((uint)iLength);
                }
            }

            AddRange(abyString);
        }

        public string DeserializeString()
        {
            // Mirrors the tiered prefix: the byte 255 and the ushort 65535 are markers, not
            // lengths, and tell the reader to fetch the next wider field.
            int iLength = DeserializeByte();
            if (iLength == 255)
            {
                iLength = DeserializeUShort();
                if (iLength == 65535)
                {
                    iLength = (int)DeserializeUInt();
                }
            }

            // A zero length skips GetBytes and returns an empty string.
            return (iLength > 0) ? StringEncoding.GetString(GetBytes(iLength), 0, iLength) : "";
        }

        /// <summary>
        /// Enumerates the sequence once through ToArray, writes it as an int array and returns the
        /// same sequence object.
        /// </summary>
        public IEnumerable<int> SerializeEnumerable(IEnumerable<int> enumerable)
        {
            SerializeIntArray(enumerable.ToArray());
            return enumerable;
        }

        public void SerializeIntArray(int[] ai)
        {
            // A null array is written as length 0, so it reads back as an empty array rather than
            // null.
            int iArrayLength = ai == null ? 0 : ai.Length;

            SerializeInt(iArrayLength);

            for (int i = 0; i < iArrayLength; i++)
            {
                this.SerializeInt(ai[i]);
            }
        }

        public int[] DeserializeIntArray()
        {
            int iArrayLength = this.DeserializeInt();
            // Rejects a negative count, or one that cannot fit in the unread bytes, before the
            // array is allocated.
            CheckArrayLength(iArrayLength, sizeof(int));
            int[] aiResult = new int[iArrayLength];

            for (int i = 0; i < iArrayLength; i++)
            {
                aiResult[i] = this.DeserializeInt();
            }

            return aiResult;
        }

        public void SerializeDoubleArray(double[] ad)
        {
            int iArrayLength = ad == null ? 0 : ad.Length;

            SerializeInt(iArrayLength);

            for (int i = 0; i < iArrayLength; i++)
            {
                this.SerializeDouble(ad[i]);
            }
        }

        public double[] DeserializeDoubleArray()
        {
            int iArrayLength = this.DeserializeInt();
            CheckArrayLength(iArrayLength, sizeof(double));
            double[] adResult = new double[iArrayLength];

            for (int i = 0; i < iArrayLength; i++)
            {
                adResult[i] = this.DeserializeDouble();
            }

            return adResult;
        }

        public void SerializeStringArray(string[] astr)
        {
            int iArrayLength = astr == null ? 0 : astr.Length;

            SerializeInt(iArrayLength);

            for (int i = 0; i < iArrayLength; i++)
            {
                this.SerializeString(astr[i]);
            }
        }

        public string[] DeserializeStringArray()
        {
            int iArrayLength = this.DeserializeInt();
            // Each string needs at least its one-byte length prefix, so 1 is the smallest element
            // size to check against.
            CheckArrayLength(iArrayLength, 1);
            string[] astrResult = new string[iArrayLength];

            for (int i = 0; i < iArrayLength; i++)
            {
                astrResult[i] = this.DeserializeString();
            }

            return astrResult;
        }

        public void SerializeArray<T>(T[] array) where T : IArchiveMFCSerializable
        {
            int iArrayLength = array == null ? 0 : array.Length;

            SerializeInt(iArrayLength);

            for (int i = 0; i < iArrayLength; i++)
            {
                array[i].Serialize(this);
            }
        }

        public T[] DeserializeArray<T>() where T : IArchiveMFCSerializable, new()
        {
            int iArrayLength = this.DeserializeInt();
            // Element size 0 skips the upper-bound check because an object may write any number of
            // bytes; only a negative count is rejected.
            CheckArrayLength(iArrayLength, 0);
            List<T> lstResult = new List<T>();

            for (int i = 0; i < iArrayLength; i++)
            {
                T tElem = new T();
                tElem.Deserialize(this);
                lstResult.Add(tElem);
            }

            return lstResult.ToArray();
        }

        public void Serialize<T>(T obj) where T : IArchiveMFCSerializable
        {
            obj.Serialize(this);
        }

        public T Deserialize<T>() where T : IArchiveMFCSerializable, new()
        {
            T obj = new T();
            obj.Deserialize(this);
            return obj;
        }

        /// <summary>
        /// A fresh archive has its read cursor at 0, so GetBytes returns every byte the object
        /// wrote.
        /// </summary>
        public static byte[] SerializedBytes<T>(T obj) where T : IArchiveMFCSerializable
        {
            ArchiveMFC archive = new ArchiveMFC();
            obj.Serialize(archive);
            return archive.GetBytes();
        }

        public void SerializeLong(long value)
        {
            AddRange(BitConverter.GetBytes(value));
        }

        public long DeserializeLong()
        {
            return BitConverter.ToInt64(GetBytes(8), 0);
        }

        public void SerializeLongArray(long[] values)
        {
            int iArrayLength = values == null ? 0 : values.Length;

            // Unlike the other arrays, the count is written as an eight-byte long, and
            // DeserializeLongArray reads it back the same way.
            SerializeLong(iArrayLength);

            for (int i = 0; i < iArrayLength; i++)
            {
                this.SerializeLong(values[i]);
            }
        }

        public long[] DeserializeLongArray()
        {
            long lArrayLength = this.DeserializeLong();
            CheckArrayLength(lArrayLength, sizeof(long));
            long[] aResult = new long[lArrayLength];

            for (int i = 0; i < lArrayLength; i++)
            {
                aResult[i] = this.DeserializeLong();
            }

            return aResult;
        }

        /// <summary>
        /// Copies the full written length starting at the read cursor, so it succeeds only while
        /// nothing has been read, and it moves the cursor to the end.
        /// </summary>
        public byte[] GetBytes() { return GetBytes(m_iLengthData); }

        /// <summary>
        /// Returns the unread bytes and consumes them.
        /// </summary>
        public byte[] GetRemainingBytes() { return GetBytes(m_iLengthData - m_iCurIndex); }

        /// <summary>
        /// Every read goes through here: it copies iBytes from the cursor and advances the cursor,
        /// and throws when fewer bytes remain. With 10 bytes written and 8 already read, a request
        /// for 4 throws.
        /// </summary>
        private byte[] GetBytes(int iBytes)
        {
            if (iBytes < 0 || iBytes > this.m_iLengthData - m_iCurIndex)
            {
                throw new ArgumentOutOfRangeException(nameof(iBytes));
            }

            byte[] abyResult = new byte[iBytes];

            Array.Copy(m_data, m_iCurIndex, abyResult, 0, iBytes);
            m_iCurIndex += iBytes;

            return abyResult;
        }

        private void CheckArrayLength(long lCount, int iMinElementSize)
        {
            // Integer division gives the largest count that could still fit: with 10 unread bytes
            // and int elements, 10 / 4 allows at most 2.
            if (lCount < 0 || (iMinElementSize > 0 && lCount > (this.m_iLengthData - m_iCurIndex) / iMinElementSize))
            {
                throw new ArgumentOutOfRangeException(nameof(lCount));
            }
        }

        /// <summary>
        /// Grows the buffer first, then copies at the end of the written data; the read cursor is
        /// not touched.
        /// </summary>
        private void AddRange(byte[] abyData)
        {
            this.Resize(this.m_iLengthData + abyData.Length);

            abyData.CopyTo(this.m_data, this.m_iLengthData);

            this.m_iLengthData += abyData.Length;
        }

        private void Resize(int iNewSize)
        {
            // Returns early only while the capacity is strictly larger, so a request equal to the
            // capacity still grows the buffer.
            if (iNewSize < this.m_data.Length)
            {
                return;
            }

            // Grows by at least SIZE_INCREASE: from an empty buffer, adding 4 bytes allocates
            // 2000, while adding 5000 allocates exactly 5000.
            int iNewLength = (iNewSize > this.m_data.Length + SIZE_INCREASE) ? iNewSize : (this.m_data.Length + SIZE_INCREASE);

            byte[] abyTemp = new byte[iNewLength];

            this.m_data.CopyTo(abyTemp, 0);

            this.m_data = abyTemp;
        }
        #endregion
        #region Properties
        /// <summary>
        /// True while written bytes remain past the read cursor.
        /// </summary>
        public bool HasMoreData { get { return m_iLengthData > m_iCurIndex; } }
        #endregion
    }
}
