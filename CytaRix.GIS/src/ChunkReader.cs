/*
 * Reads a FileStream through a 1 MiB memory buffer exposed as one BinaryReader. Callers get the
 * reader from GetBinaryReader before each read; it predicts the next read's size from the previous
 * advance and refills the buffer when that may overrun.
 */
using System;
using System.IO;
using System.Linq;

namespace CytaRix.GIS
{
    public class ChunkReader : IDisposable
    {
        readonly FileStream _fileStream;

        BinaryReader _binaryReader;
        MemoryStream _memoryStream;
        byte[] _memoryBytes;

        long last;
        /// <summary>
        /// Bytes read since the previous call; null forces a refill, since null comparisons are
        /// false.
        /// </summary>
        int? expected;

        public BinaryReader GetBinaryReader()
        {
            expected = _binaryReader.BaseStream.Position == last ? null : (int?)(_binaryReader.BaseStream.Position - last);
            var remain = _binaryReader.BaseStream.Length - _binaryReader.BaseStream.Position;
            last = _binaryReader.BaseStream.Position;

            // Example: position 1048500 and last 1048400 give expected 100 and remain 76, so it
            // refills.
            if (remain > 0 && expected <= remain)
                return _binaryReader;

            // The unread tail moves to the buffer start; the file fills the rest.
            var unreadBytes = _binaryReader.BaseStream.Position > 0 ? _memoryBytes.Skip((int)_binaryReader.BaseStream.Position).ToArray() : Enumerable.Empty<byte>();

            var i = -1;
            foreach (var b in unreadBytes)
            {
                i++;
                _memoryBytes[i] = b;
            }

            var position = i + 1;
            var leftCount = _memoryBytes.Length - position;
            var bytesRead = _fileStream.Read(_memoryBytes, position, leftCount);

            // Near the file end the buffer is trimmed to the valid bytes, so the reader's Length
            // stops at real data.
            if (bytesRead < leftCount)
            {
                _memoryBytes = bytesRead > 0 ? _memoryBytes.Take(position + bytesRead).ToArray() : unreadBytes.ToArray();

                _memoryStream.Dispose();
                _memoryStream = new MemoryStream(_memoryBytes);
                _binaryReader.Dispose();
                _binaryReader = new BinaryReader(_memoryStream);
            }

            _memoryStream.Position = 0;
            last = 0;
            return _binaryReader;
        }

        public ChunkReader(FileStream fileStream)
        {
            _fileStream = fileStream;
            last = 0;
            _memoryBytes = new byte[1048576];
            _memoryStream = new MemoryStream(_memoryBytes);
            _binaryReader = new BinaryReader(_memoryStream);
        }

        public void Dispose()
        {
            _memoryStream.Dispose();
            _binaryReader.Dispose();
        }
    }
}
