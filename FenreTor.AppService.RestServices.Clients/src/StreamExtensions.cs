/*
 * Copies one stream into another in fixed-size chunks, reporting the running total of bytes
 * written after each chunk. It is used for progress display during downloads.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace FenreTor.AppService.RestServices.Clients
{
    public static class StreamExtensions
    {
        public static async Task CopyToAsync(this Stream source, Stream destination, int bufferSize, IProgress<long> progress = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (source == null)
            {
                throw new System.ArgumentNullException(nameof(source));
            }

            if (!source.CanRead)
            {
                throw new System.ArgumentException("Has to be readable", nameof(source));
            }

            if (destination == null)
            {
                throw new System.ArgumentNullException(nameof(destination));
            }

            if (!destination.CanWrite)
            {
                throw new System.ArgumentException("Has to be writable", nameof(destination));
            }

            if (bufferSize < 0)
            {
                throw new System.ArgumentOutOfRangeException(nameof(bufferSize));
            }


            var buffer = new byte[bufferSize];
            long totalBytesRead = 0;
            int bytesRead;
            // ReadAsync returns 0 only at end of stream, which ends the loop;
            // ConfigureAwait(false) keeps the continuations off the caller's context.
            while ((bytesRead = await source.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false)) != 0)
            {
                await destination.WriteAsync(buffer, 0, bytesRead, cancellationToken).ConfigureAwait(false);
                totalBytesRead += bytesRead;
                // The totals are cumulative: chunks of 81920, 81920 and 1000 bytes report 81920,
                // 163840 and 164840.
                progress?.Report(totalBytesRead);
            }
        }
    }
}
